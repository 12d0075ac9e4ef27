// Stand-in for the Xi SDK server base (Xi.Server.Base): the context (session) that a client opens on an Xi server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Xi.Common.Support;
using Xi.Contracts;
using Xi.Contracts.Data;

namespace Xi.Server.Base
{
    /// <summary>What a list needs of its context.</summary>
    public interface IContextBase
    {
        string Id { get; }
        /// <summary>Sends changes to the client's callback; false when the list has no callback to go to.</summary>
        bool ReportDataChanges(DataList list, DataValueArraysWithAlias changes);
    }

    /// <summary>
    /// A client's context: its identity, its lists and its endpoints. A server derives its context from this class
    /// and overrides the handlers (On...) of the calls it offers; a handler left alone answers with a fault.
    /// </summary>
    public abstract class ContextBase<TList> : IContextBase where TList : ListRoot
    {
        public const uint E_NOTSUPPORTED = 0x80004001;

        public string Id { get; protected set; }
        public string ReInitiateKey { get; protected set; }
        public string TransportSessionId { get; protected set; }
        public string ApplicationName { get; protected set; }
        public string WorkstationName { get; protected set; }
        public uint LocaleId { get; protected set; }
        public IIdentity Identity { get; protected set; }
        public TimeSpan ContextTimeout { get; protected set; }
        public DateTime LastAccess { get; internal set; } = DateTime.UtcNow;

        protected uint _NegotiatedContextOptions;
        /// <summary>The lists of this context, keyed by server list id.</summary>
        protected readonly Dictionary<uint, TList> _XiLists = new Dictionary<uint, TList>();
        public readonly object ContextLock = new object();
        public readonly object ContextBrowseLock = new object();

        private uint _lastListId;
        private ICallback _callback;
        private readonly List<EndpointDefinition> _endpoints = new List<EndpointDefinition>();
        private readonly Dictionary<string, EndpointEntry<TList>> _openEndpoints = new Dictionary<string, EndpointEntry<TList>>();
        public EndpointDefinition ResourceManagementEndpoint { get; private set; }

        public uint NegotiatedContextOptions { get { return _NegotiatedContextOptions; } }

        protected uint NewUniqueListId()
        {
            lock (ContextLock) { return ++_lastListId; }
        }

        protected ListAttributes AddXiList(TList list)
        {
            lock (ContextLock) { _XiLists[list.ServerId] = list; }
            return list.ListAttributes;
        }

        public TList GetList(uint listId)
        {
            TList list;
            lock (ContextLock) { _XiLists.TryGetValue(listId, out list); }
            if (list == null) throw FaultHelpers.Create(0x80070057, "Unknown list id " + listId);
            return list;
        }

        /// <summary>Removes the given lists (all of them for null) and tells which ids were unknown.</summary>
        public virtual List<AliasResult> RemoveListsFromContext(List<uint> listIds, out List<TList> removedLists)
        {
            var results = new List<AliasResult>();
            removedLists = new List<TList>();
            lock (ContextLock)
            {
                foreach (uint id in listIds ?? _XiLists.Keys.ToList())
                {
                    TList list;
                    if (_XiLists.TryGetValue(id, out list))
                    {
                        _XiLists.Remove(id);
                        foreach (var ep in _openEndpoints.Values) ep.Lists.Remove(list);
                        list.Dispose();
                        removedLists.Add(list);
                    }
                    else results.Add(new AliasResult(0x80070057, id, id));
                }
            }
            return results;
        }

        public void CreateConnectedResourceManagementEndpoint(EndpointDefinition endpoint)
        {
            ResourceManagementEndpoint = endpoint;
        }

        public void AddEndpointsToContext(List<EndpointDefinition> endpoints)
        {
            lock (ContextLock) { _endpoints.AddRange(endpoints); }
        }

        public List<EndpointDefinition> Endpoints { get { lock (ContextLock) return _endpoints.ToList(); } }

        /// <summary>Opens one of the context's endpoints (by contract name) after the server's security check.</summary>
        public EndpointDefinition OpenEndpoint(string contractType, string url)
        {
            EndpointDefinition def;
            lock (ContextLock)
                def = _endpoints.FirstOrDefault(e => e.ContractType == contractType && (url == null || string.Equals(e.Url, url, StringComparison.OrdinalIgnoreCase)))
                      ?? _endpoints.FirstOrDefault(e => e.ContractType == contractType);
            if (def == null) throw FaultHelpers.Create(0x80070057, "This server has no " + contractType + " endpoint");
            var entry = new EndpointEntry<TList>(def);
            OnValidateOpenEndpointSecurity(entry);
            lock (ContextLock) _openEndpoints[def.EndpointId] = entry;
            return def;
        }

        public void AddListToEndpoint(string endpointId, uint listId)
        {
            var list = GetList(listId);
            lock (ContextLock)
            {
                EndpointEntry<TList> entry;
                if (!_openEndpoints.TryGetValue(endpointId, out entry)) throw FaultHelpers.Create(0x80070057, "Endpoint not open: " + endpointId);
                if (!entry.Lists.Contains(list)) entry.Lists.Add(list);
            }
        }

        public void RemoveListFromEndpoint(string endpointId, uint listId)
        {
            lock (ContextLock)
            {
                EndpointEntry<TList> entry;
                if (_openEndpoints.TryGetValue(endpointId, out entry)) entry.Lists.RemoveAll(l => l.ServerId == listId);
            }
        }

        internal void SetCallback(ICallback callback) { _callback = callback; }

        public bool ReportDataChanges(DataList list, DataValueArraysWithAlias changes)
        {
            var callback = _callback;
            bool attached;
            lock (ContextLock) attached = _openEndpoints.Values.Any(e => e.ContractType == typeof(IRegisterForCallback).Name && e.Lists.Contains(list as TList));
            if (callback == null || !attached) return false;
            callback.InformationReport(Id, list.ServerId, changes);
            return true;
        }

        #region Handlers a server overrides
        public abstract void OnReleaseResources();
        public abstract void OnClientKeepAlive();
        public abstract List<ServerStatus> OnStatus();
        public abstract List<ObjectAttributes> OnFindObjects(FindCriteria findCriteria, uint numberToReturn);
        public abstract List<TypeAttributes> OnFindTypes(FindCriteria findCriteria, uint numberToReturn);
        public abstract List<ObjectPath> OnFindRootPaths(ObjectPath objectPath);
        public abstract StandardMib OnGetStandardMib();
        public abstract DataValueArrays OnGetVendorMib(List<InstanceId> vendorMibInstanceIds);
        protected abstract void OnValidateOpenEndpointSecurity(EndpointEntry<TList> endpointEntry);
        public abstract ListAttributes OnDefineList(uint clientId, uint listType, uint updateRate, uint bufferingRate, FilterSet filterSet);

        public virtual List<AddDataObjectResult> OnAddDataObjectsToList(DataList list, List<ValueRoot> dataListEntries) { throw NotSupported("AddDataObjectsToList"); }
        public virtual uint OnRemoveDataObjectsFromList(DataList list, List<AliasResult> listAliasResult, List<ValueRoot> dataListEntries) { throw NotSupported("RemoveDataObjectsFromList"); }
        public virtual List<AliasResult> OnEnableListElementUpdating(DataList list, List<DataListValue> dataValues, bool enableUpdating) { throw NotSupported("EnableListElementUpdating"); }
        public virtual bool OnEnableListUpdating(DataList list, bool enableUpdating) { throw NotSupported("EnableListUpdating"); }
        public virtual ModifyListAttrsResult OnModifyListAttributes(DataList list, uint? updateRate, uint? bufferingRate, FilterSet filterSet) { throw NotSupported("ModifyListAttributes"); }
        public virtual DataValueArraysWithAlias OnReadData(DataList list, List<DataListValue> serverAliases) { throw NotSupported("ReadData"); }
        public virtual List<AliasResult> OnWriteValues(DataList list, Dictionary<DataListValue, object> writeValues) { throw NotSupported("WriteValues"); }
        public virtual uint OnTouchList(DataList list) { throw NotSupported("TouchList"); }

        private static Exception NotSupported(string call) { return FaultHelpers.Create(E_NOTSUPPORTED, call + " is not supported by this server"); }
        #endregion
    }
}
