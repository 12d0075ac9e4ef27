// Stand-in for the Xi SDK client base (Xi.Client.Base): a client's data lists, their data objects and values.
// Adds, removes, writes and enables are prepared on the objects and sent to the server by the Commit... calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xi.Client.Base.API;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;

namespace Xi.Client.Base
{
    public abstract class XiDataObjectBase : IXiDataObjectBase, IDisposable
    {
        protected XiDataObjectBase(uint clientAlias, InstanceId instanceId) { ClientAlias = clientAlias; InstanceId = instanceId; }
        public uint ClientAlias { get; private set; }
        public uint ServerAlias { get; internal set; }
        public InstanceId InstanceId { get; private set; }
        public TypeId DataTypeId { get; internal set; }
        public uint ResultCodeTransaction { get; internal set; }
        public object Tag { get; set; }
        public bool IsWritable { get; internal set; }
        /// <summary>True once the server holds the object.</summary>
        public bool Committed { get; internal set; }
        public abstract void Dispose();
    }

    public class XiDataObject : XiDataObjectBase, IXiDataObject
    {
        internal XiDataObject(XiList owner, uint clientAlias, InstanceId instanceId, bool enableUpdating) : base(clientAlias, instanceId)
        {
            Owner = owner; WantsUpdating = enableUpdating;
        }
        internal XiList Owner { get; private set; }
        internal bool WantsUpdating { get; private set; }
        internal XiDataValue PendingWrite { get; private set; }
        internal bool PendingRemove { get; private set; }

        public bool Enabled { get; internal set; }
        public uint ResultCodeWrite { get; set; }
        public XiDataValue DataValue { get; internal set; }

        public void PrepWriteValue(XiDataValue value) { PendingWrite = value; }
        public void PrepForRemove() { PendingRemove = true; }
        internal void ClearWrite() { PendingWrite = null; }

        /// <summary>Removes the object from its list (from the server at the list's next commit of removals).</summary>
        public override void Dispose() { PendingRemove = true; if (!Committed) Owner?.Drop(this); }
    }

    public delegate void XiValuesUpdate(object sender, XiDataNotificationData notificationData);

    /// <summary>The data objects whose values changed.</summary>
    public class XiDataNotificationData : EventArgs, IEnumerable<XiDataObject>
    {
        private readonly List<XiDataObject> _objects;
        public XiDataNotificationData(IEnumerable<XiDataObject> objects) { _objects = objects.ToList(); }
        public IEnumerator<XiDataObject> GetEnumerator() { return _objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A list of a context: its attributes and the endpoints it is attached to.</summary>
    public abstract class XiList : IDisposable
    {
        protected readonly XiContext _context;
        private readonly List<IXiEndpointBase> _endpoints = new List<IXiEndpointBase>();

        protected XiList(XiContext context, ListAttributes attributes) { _context = context; ListAttributes = attributes; }

        public ListAttributes ListAttributes { get; protected set; }
        /// <summary>Whatever the owner of the list wants to keep with it.</summary>
        public object Tag { get; set; }
        protected uint ServerId { get { return ListAttributes.ServerId; } }
        public bool Disposed { get; private set; }

        internal bool IsOnEndpoint(IXiEndpointBase endpoint) { lock (_endpoints) return endpoint != null && _endpoints.Contains(endpoint); }
        internal abstract void Drop(XiDataObject dataObject);

        /// <summary>Attaches the list to an open endpoint; a list already attached is left as it is. Returns 0 (S_OK).</summary>
        public uint AddListToEndpoint(IXiEndpointBase endpoint)
        {
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));
            lock (_endpoints) if (_endpoints.Contains(endpoint)) return 0;
            _context.RM.AddListToEndpoint(_context.ContextId, endpoint.EndpointId, ServerId);
            lock (_endpoints) _endpoints.Add(endpoint);
            return 0;
        }

        public uint RemoveListFromEndpoint(IXiEndpointBase endpoint)
        {
            if (endpoint == null) return 0;
            _context.RM.RemoveListFromEndpoint(_context.ContextId, endpoint.EndpointId, ServerId);
            lock (_endpoints) _endpoints.Remove(endpoint);
            return 0;
        }

        public bool EnableListUpdating(bool enableUpdating)
        {
            ListAttributes = _context.RM.EnableListUpdating(_context.ContextId, ServerId, enableUpdating);
            return ListAttributes.Enabled == enableUpdating;
        }

        public uint TouchList() { return _context.RM.TouchList(_context.ContextId, ServerId); }

        public ModifyListAttrsResult ModifyListAttributes(uint? updateRate, uint? bufferingRate, FilterSet filterSet)
        {
            var result = _context.RM.ModifyListAttributes(_context.ContextId, ServerId, updateRate, bufferingRate, filterSet);
            if (result.RevisedUpdateRate.HasValue) ListAttributes.UpdateRate = result.RevisedUpdateRate.Value;
            if (result.RevisedBufferingRate.HasValue) ListAttributes.BufferingRate = result.RevisedBufferingRate.Value;
            return result;
        }

        /// <summary>Deletes the list on the server.</summary>
        public virtual void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
            _context.Forget((XiDataList)this);
            try { _context.RM.DeleteLists(_context.ContextId, new List<uint> { ServerId }); } catch (Exception) { }
        }
    }

    public abstract class XiDataListBase<T> : XiList where T : XiDataObject
    {
        protected readonly List<T> _objects = new List<T>();
        private uint _lastClientAlias;

        protected XiDataListBase(XiContext context, ListAttributes attributes) : base(context, attributes) { }

        protected abstract T NewObject(uint clientAlias, InstanceId instanceId, bool enableUpdating);

        internal override void Drop(XiDataObject dataObject) { lock (_objects) _objects.Remove((T)dataObject); }

        public IXiDataObject AddNewDataObjectToList(InstanceId instanceId, bool enableUpdating, ListElementOptions options)
        {
            lock (_objects)
            {
                var o = NewObject(++_lastClientAlias, instanceId, enableUpdating);
                _objects.Add(o);
                return o;
            }
        }

        /// <summary>Adds the objects not yet on the server; returns them in the order they were added.</summary>
        public IEnumerable<IXiDataObjectBase> CommitAddedElementsToServerList()
        {
            List<T> pending;
            lock (_objects) pending = _objects.Where(o => !o.Committed && !o.PendingRemove).ToList();
            if (pending.Count == 0) return new List<IXiDataObjectBase>();
            var results = _context.RM.AddDataObjectsToList(_context.ContextId, ServerId,
                pending.Select(o => new ListInstanceId { ClientAlias = o.ClientAlias, ObjectElementId = o.InstanceId }).ToList());
            foreach (var o in pending)
            {
                var r = results.FirstOrDefault(x => x.ClientAlias == o.ClientAlias);
                o.ResultCodeTransaction = r == null ? 0x80004005 : r.Result;
                if (r != null && (r.Result & 0x80000000u) == 0)
                {
                    o.ServerAlias = r.ServerAlias; o.DataTypeId = r.DataTypeId; o.IsWritable = r.IsWritable; o.Committed = true;
                }
                else lock (_objects) _objects.Remove(o);
            }
            var toEnable = pending.Where(o => o.Committed && o.WantsUpdating).Cast<IXiDataObject>().ToList();
            if (toEnable.Count > 0) EnableListElementUpdating(true, toEnable);
            return pending.Cast<IXiDataObjectBase>().ToList();
        }

        /// <summary>Reads the given objects (all of them for null) and puts the values on them.</summary>
        public IEnumerable<IXiDataObject> ReadData(IEnumerable<IXiDataObject> dataObjects)
        {
            var objects = Select(dataObjects);
            if (objects.Count == 0) return objects.Cast<IXiDataObject>().ToList();
            var values = _context.Read.ReadData(_context.ContextId, ServerId, objects.Select(o => o.ServerAlias).ToList());
            Apply(values);
            return objects.Cast<IXiDataObject>().ToList();
        }

        /// <summary>Writes the values prepared on the objects; returns those objects with their write result.</summary>
        public IEnumerable<IXiDataObject> CommitDataObjectWrites()
        {
            List<T> writes;
            lock (_objects) writes = _objects.Where(o => o.PendingWrite != null && o.Committed).ToList();
            if (writes.Count == 0) return new List<IXiDataObject>();
            var values = new DataValueArraysWithAlias(0, 0, writes.Count);
            for (int i = 0; i < writes.Count; i++)
                values.SetObject(i, writes[i].ServerAlias, writes[i].PendingWrite.StatusCode, writes[i].PendingWrite.TimeStamp, writes[i].PendingWrite.Value);
            var failed = _context.Write.WriteValues(_context.ContextId, ServerId, values) ?? new List<AliasResult>();
            foreach (var o in writes)
            {
                var f = failed.FirstOrDefault(x => x.ServerAlias == o.ServerAlias);
                o.ResultCodeWrite = f == null ? 0 : f.Result;
                if (f == null) o.DataValue = o.PendingWrite;
                o.ClearWrite();
            }
            return writes.Cast<IXiDataObject>().ToList();
        }

        /// <summary>Removes the objects prepared for removal from the server and from the list.</summary>
        public IEnumerable<IXiDataObject> CommitRemoveableElements()
        {
            List<T> removes;
            lock (_objects) { removes = _objects.Where(o => o.PendingRemove).ToList(); _objects.RemoveAll(o => o.PendingRemove); }
            var onServer = removes.Where(o => o.Committed).ToList();
            if (onServer.Count > 0)
                _context.RM.RemoveDataObjectsFromList(_context.ContextId, ServerId, onServer.Select(o => o.ServerAlias).ToList());
            onServer.ForEach(o => o.Committed = false);
            return removes.Cast<IXiDataObject>().ToList();
        }

        public IEnumerable<IXiDataObject> EnableListElementUpdating(bool enableUpdating, IEnumerable<IXiDataObject> dataObjects)
        {
            var objects = Select(dataObjects);
            if (objects.Count == 0) return new List<IXiDataObject>();
            var failed = _context.RM.EnableListElementUpdating(_context.ContextId, ServerId, enableUpdating, objects.Select(o => o.ServerAlias).ToList())
                         ?? new List<AliasResult>();
            foreach (var o in objects)
            {
                var f = failed.FirstOrDefault(x => x.ServerAlias == o.ServerAlias);
                if (f == null) o.Enabled = enableUpdating;
                else o.ResultCodeTransaction = f.Result;
            }
            return objects.Cast<IXiDataObject>().ToList();
        }

        private List<T> Select(IEnumerable<IXiDataObject> dataObjects)
        {
            lock (_objects)
                return dataObjects == null ? _objects.Where(o => o.Committed).ToList()
                    : dataObjects.OfType<T>().Where(o => o != null && o.Committed && _objects.Contains(o)).ToList();
        }

        /// <summary>Puts received values on the objects they belong to; returns those objects.</summary>
        protected List<T> Apply(DataValueArraysWithAlias values)
        {
            var changed = new List<T>();
            if (values == null) return changed;
            Dictionary<uint, T> byAlias;
            lock (_objects) byAlias = _objects.Where(o => o.Committed).ToDictionary(o => o.ServerAlias);
            for (int i = 0; i < values.Count; i++)
            {
                T o;
                if (!byAlias.TryGetValue(values.ObjectAlias[i], out o)) continue;
                o.DataValue = new XiDataValue(o.DataTypeId, values.ObjectStatusCodes[i], values.ObjectTimeStamps[i], values.ObjectValues[i]);
                changed.Add(o);
            }
            return changed;
        }
    }

    /// <summary>A list of data objects; ValuesUpdateEvent tells of the values the server sends.</summary>
    public class XiDataList : XiDataListBase<XiDataObject>, IXiDataList
    {
        internal XiDataList(XiContext context, ListAttributes attributes) : base(context, attributes) { }

        public IXiDataList DataList { get { return this; } }

        public event XiValuesUpdate ValuesUpdateEvent;

        protected override XiDataObject NewObject(uint clientAlias, InstanceId instanceId, bool enableUpdating)
        {
            return new XiDataObject(this, clientAlias, instanceId, enableUpdating);
        }

        internal void OnValuesUpdate(DataValueArraysWithAlias values)
        {
            var changed = Apply(values);
            if (changed.Count > 0) ValuesUpdateEvent?.Invoke(this, new XiDataNotificationData(changed));
        }
    }
}
