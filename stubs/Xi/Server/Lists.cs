// Stand-in for the Xi SDK server base (Xi.Server.Base): the lists of a context and their entries.
using System;
using System.Collections.Generic;
using System.Linq;
using Xi.Contracts.Data;

namespace Xi.Server.Base
{
    /// <summary>An entry of a list: the object it names, the client's and the server's alias, and its last status.</summary>
    public abstract class ValueRoot
    {
        protected ValueRoot(uint clientAlias, uint serverAlias, InstanceId instanceId)
        {
            ClientAlias = clientAlias; ServerAlias = serverAlias; InstanceId = instanceId; UpdatingEnabled = false;
        }
        public uint ClientAlias { get; set; }
        public uint ServerAlias { get; set; }
        public InstanceId InstanceId { get; set; }
        public uint StatusCode { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool UpdatingEnabled { get; set; }
        public uint ResultCode { get; set; }
    }

    /// <summary>An entry of a data list, holding the last value given to it.</summary>
    public class DataListValue : ValueRoot
    {
        public DataListValue(uint clientAlias, uint serverAlias, InstanceId instanceId) : base(clientAlias, serverAlias, instanceId) { }
        public object Value { get; set; }

        public void OnDataChangeObject(uint statusCode, DateTime timeStamp, object value)
        {
            StatusCode = statusCode; TimeStamp = timeStamp; Value = value;
        }
    }

    /// <summary>A list of a context: its entries keyed by server alias, and its attributes.</summary>
    public abstract class ListRoot : Dictionary<uint, ValueRoot>, IDisposable
    {
        /// <summary>Held while the entries are enumerated or changed.</summary>
        public readonly object _DictionaryIntegrityLock = new object();
        private uint _lastAlias;

        protected ListRoot(IContextBase context, uint clientId, uint updateRate, uint bufferingRate, uint listType, uint listId, FilterSet filterSet)
        {
            Context = context; ClientId = clientId; UpdateRate = updateRate; BufferingRate = bufferingRate;
            ListType = listType; ServerId = listId; FilterSet = filterSet;
        }

        public IContextBase Context { get; private set; }
        public uint ClientId { get; private set; }
        public uint ServerId { get; private set; }
        public uint ListType { get; private set; }
        public uint UpdateRate { get; set; }
        public uint BufferingRate { get; set; }
        public FilterSet FilterSet { get; set; }
        public bool Enabled { get; set; }
        public bool Disposed { get; private set; }

        public uint NewServerAlias()
        {
            lock (_DictionaryIntegrityLock) { return ++_lastAlias; }
        }

        public ListAttributes ListAttributes
        {
            get
            {
                return new ListAttributes
                {
                    ClientId = ClientId, ServerId = ServerId, ListType = ListType, UpdateRate = UpdateRate,
                    BufferingRate = BufferingRate, Enabled = Enabled, FilterSet = FilterSet, CurrentCount = (uint)Count
                };
            }
        }

        public virtual void Dispose() { Disposed = true; }

        public override string ToString() { return "List " + ServerId + " (" + UpdateRate + " ms)"; }
    }

    /// <summary>A list of data objects. Changes go to the context's callback, or wait for the next poll.</summary>
    public class DataList : ListRoot
    {
        /// <summary>At most this many changes wait for a poll; the oldest are dropped.</summary>
        public const int MaxQueuedChanges = 10000;
        private readonly Queue<(uint alias, uint status, DateTime time, object value)> _queued = new Queue<(uint, uint, DateTime, object)>();

        public DataList(IContextBase context, uint clientId, uint updateRate, uint bufferingRate, uint listType, uint listId, FilterSet filterSet, StandardMib mib)
            : base(context, clientId, updateRate, bufferingRate, listType, listId, filterSet) { }

        /// <summary>
        /// Hands the changed values on: only entries of this list whose updating is enabled, while the list is enabled.
        /// Slots whose alias names no entry (unset slots) are left out.
        /// </summary>
        public void OnDataChange(uint hrMasterQuality, uint hrMasterError, DataValueArraysWithAlias valueArrays)
        {
            if (valueArrays == null || !Enabled || Disposed) return;
            var keep = new List<int>();
            lock (_DictionaryIntegrityLock)
            {
                for (int i = 0; i < valueArrays.Count; i++)
                {
                    ValueRoot v;
                    if (TryGetValue(valueArrays.ObjectAlias[i], out v) && v.UpdatingEnabled) keep.Add(i);
                }
            }
            if (keep.Count == 0) return;
            var changes = new DataValueArraysWithAlias(0, 0, keep.Count);
            for (int j = 0; j < keep.Count; j++)
            {
                int i = keep[j];
                changes.SetObject(j, valueArrays.ObjectAlias[i], valueArrays.ObjectStatusCodes[i], valueArrays.ObjectTimeStamps[i], valueArrays.ObjectValues[i]);
            }
            if (!Context.ReportDataChanges(this, changes))
            {
                lock (_queued)
                {
                    for (int j = 0; j < changes.Count; j++)
                    {
                        if (_queued.Count >= MaxQueuedChanges) _queued.Dequeue();
                        _queued.Enqueue((changes.ObjectAlias[j], changes.ObjectStatusCodes[j], changes.ObjectTimeStamps[j], changes.ObjectValues[j]));
                    }
                }
            }
        }

        /// <summary>The changes queued since the last poll.</summary>
        public DataValueArraysWithAlias TakeQueuedChanges()
        {
            lock (_queued)
            {
                var result = new DataValueArraysWithAlias(0, 0, _queued.Count);
                int i = 0;
                while (_queued.Count > 0)
                {
                    var c = _queued.Dequeue();
                    result.SetObject(i++, c.alias, c.status, c.time, c.value);
                }
                return result;
            }
        }
    }

    /// <summary>An endpoint that a context opened, with the lists attached to it.</summary>
    public class EndpointEntry<TList> where TList : ListRoot
    {
        public EndpointEntry(EndpointDefinition definition) { EndpointDefinition = definition; }
        public EndpointDefinition EndpointDefinition { get; private set; }
        public string EndpointId { get { return EndpointDefinition.EndpointId; } }
        public string ContractType { get { return EndpointDefinition.ContractType; } }
        public List<TList> Lists { get; } = new List<TList>();
    }
}
