// Stand-in for the Xi SDK server base (Xi.Server.Base): the WCF service of an Xi server. It keeps the contexts,
// answers the Xi contracts and hands each call to the server's handlers and the context's handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using Xi.Common.Support;
using Xi.Contracts;
using Xi.Contracts.Data;

namespace Xi.Server.Base
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public abstract class ServerBase<TContext, TList> : IServerDiscovery, IResourceManagement, IRead, IWrite, IPoll, IRegisterForCallback
        where TContext : ContextBase<TList>
        where TList : ListRoot
    {
        protected static bool _CallbacksSupported;
        protected static bool _PollingSupported;
        public static StandardMib StandardMib = new StandardMib { StartTime = DateTime.UtcNow };
        public static DataValueArrays VendorMib = new DataValueArrays(0, 0, 0);

        private static readonly Dictionary<string, TContext> _contexts = new Dictionary<string, TContext>();

        #region Handlers a server overrides
        protected abstract ServerDetails OnGetServerDetails(TContext context);
        protected abstract void OnSetServerRoles(TContext context);
        protected abstract void OnSetServerMethodsAndFeatures(TContext context);
        protected abstract void OnSetVendorMib(TContext context);
        protected abstract List<uint> OnGetLocaleIds(TContext context, uint serverType);
        protected abstract List<string> OnGetEventFilters(TContext context);
        protected abstract List<CategoryConfiguration> OnGetCategoryConfiguration(TContext context);
        protected abstract DataJournalOptions OnGetDataJournalOptions(TContext context);
        protected abstract List<uint> OnGetEventJournalFilters(TContext context);
        protected abstract List<CategoryConfiguration> OnGetEventJournalCategoryConfiguration(TContext context);
        protected abstract void OnValidateContextSecurity(string applicationName, string workstationName, OperationContext ctx);
        protected abstract IIdentity OnGetPrimaryIdentity(OperationContext ctx);
        public virtual uint OnNegotiateContextOptions(uint requestedContextOptions) { return requestedContextOptions; }
        protected abstract TContext OnInitiate(string applicationName, string workstationName, ref uint localeId, ref uint contextTimeout,
            uint contextOptions, OperationContext ctx, IIdentity userIdentity, List<EndpointDefinition> listEndpointDefinitions, out string reInitiateKey);
        #endregion

        /// <summary>Runs a call and turns any failure that is not already an Xi fault into one.</summary>
        private static T Guard<T>(Func<T> call)
        {
            try { return call(); }
            catch (FaultException) { throw; }
            catch (Exception e) { throw FaultHelpers.Create(FaultHelpers.E_FAIL, e.Message); }
        }

        protected static TContext GetContext(string contextId)
        {
            TContext context;
            lock (_contexts) _contexts.TryGetValue(contextId ?? "", out context);
            if (context == null) throw FaultHelpers.Create(0x80070057, "Unknown or closed context: " + contextId);
            context.LastAccess = DateTime.UtcNow;
            return context;
        }

        private static DataList GetDataList(string contextId, uint listId)
        {
            var list = GetContext(contextId).GetList(listId) as DataList;
            if (list == null) throw FaultHelpers.Create(0x80070057, "List " + listId + " is not a data list");
            return list;
        }

        private static List<DataListValue> Values(DataList list, List<uint> serverAliases, List<AliasResult> unknown)
        {
            var values = new List<DataListValue>();
            lock (list._DictionaryIntegrityLock)
            {
                if (serverAliases == null || serverAliases.Count == 0)
                    return list.Values.OfType<DataListValue>().ToList();
                foreach (uint alias in serverAliases)
                {
                    ValueRoot v;
                    if (list.TryGetValue(alias, out v)) values.Add((DataListValue)v);
                    else unknown?.Add(new AliasResult(0x80070057, 0, alias));
                }
            }
            return values;
        }

        /// <summary>Closes every context (when the server stops).</summary>
        internal static void ConcludeAll()
        {
            List<TContext> all;
            lock (_contexts) { all = _contexts.Values.ToList(); _contexts.Clear(); }
            foreach (var c in all) Conclude(c);
        }

        private static void Conclude(TContext context)
        {
            List<TList> removed;
            context.RemoveListsFromContext(null, out removed);
            context.OnReleaseResources();
        }

        #region IServerDiscovery
        public ServerEntry DiscoverServerInfo() { return ServerRoot._ThisServerEntry; }
        public List<ServerEntry> DiscoverServers() { return new List<ServerEntry> { ServerRoot._ThisServerEntry }; }
        #endregion

        #region IResourceManagement
        public string Initiate(string applicationName, string workstationName, ref uint localeId, ref uint contextTimeout, uint contextOptions, out string reInitiateKey)
        {
            try
            {
                OperationContext ctx = OperationContext.Current;
                OnValidateContextSecurity(applicationName, workstationName, ctx);
                IIdentity identity = OnGetPrimaryIdentity(ctx);
                uint options = OnNegotiateContextOptions(contextOptions);
                TContext context = OnInitiate(applicationName, workstationName, ref localeId, ref contextTimeout, options, ctx, identity,
                    ServerRoot.EndpointDefinitions(), out reInitiateKey);
                OnSetServerRoles(context);
                OnSetServerMethodsAndFeatures(context);
                OnSetVendorMib(context);
                lock (_contexts) _contexts[context.Id] = context;
                return context.Id;
            }
            catch (FaultException) { throw; }
            catch (Exception e) { throw FaultHelpers.Create(FaultHelpers.E_FAIL, e.Message); }
        }

        public void Conclude(string contextId)
        {
            TContext context;
            lock (_contexts) { _contexts.TryGetValue(contextId ?? "", out context); _contexts.Remove(contextId ?? ""); }
            if (context != null) Guard(() => { Conclude(context); return 0; });
        }

        public void ClientKeepAlive(string contextId) { Guard(() => { GetContext(contextId).OnClientKeepAlive(); return 0; }); }
        public ServerDetails Identify(string contextId) { return Guard(() => OnGetServerDetails(GetContext(contextId))); }
        public List<ServerStatus> Status(string contextId) { return Guard(() => GetContext(contextId).OnStatus()); }

        public List<ObjectAttributes> FindObjects(string contextId, FindCriteria findCriteria, uint numberToReturn)
        {
            return Guard(() => GetContext(contextId).OnFindObjects(findCriteria, numberToReturn));
        }

        public ListAttributes DefineList(string contextId, uint clientListId, uint listType, uint updateRate, uint bufferingRate, FilterSet filterSet)
        {
            return Guard(() =>
            {
                var attrs = GetContext(contextId).OnDefineList(clientListId, listType, updateRate, bufferingRate, filterSet);
                if (attrs == null) throw FaultHelpers.Create("The list could not be defined");
                return attrs;
            });
        }

        public List<AliasResult> DeleteLists(string contextId, List<uint> listIds)
        {
            return Guard(() => { List<TList> removed; return GetContext(contextId).RemoveListsFromContext(listIds, out removed); });
        }

        public List<AddDataObjectResult> AddDataObjectsToList(string contextId, uint listId, List<ListInstanceId> dataObjectsToAdd)
        {
            return Guard(() =>
            {
                var context = GetContext(contextId);
                var list = GetDataList(contextId, listId);
                var entries = new List<ValueRoot>();
                lock (list._DictionaryIntegrityLock)
                    foreach (var o in dataObjectsToAdd)
                    {
                        var v = new DataListValue(o.ClientAlias, list.NewServerAlias(), o.ObjectElementId);
                        list.Add(v.ServerAlias, v);
                        entries.Add(v);
                    }
                List<AddDataObjectResult> results;
                try { results = context.OnAddDataObjectsToList(list, entries) ?? new List<AddDataObjectResult>(); }
                catch
                {
                    lock (list._DictionaryIntegrityLock) entries.ForEach(v => list.Remove(v.ServerAlias));
                    throw;
                }
                // Entries the server answered with a failure, or not at all, are not kept.
                lock (list._DictionaryIntegrityLock)
                    foreach (var v in entries)
                    {
                        var r = results.FirstOrDefault(x => x.ServerAlias == v.ServerAlias && x.ClientAlias == v.ClientAlias);
                        if (r == null)
                        {
                            results.Add(new AddDataObjectResult(FaultHelpers.E_FAIL, v.ClientAlias, v.ServerAlias, null, false, false));
                            list.Remove(v.ServerAlias);
                        }
                        else if (!FaultHelpers.Succeeded(r.Result)) list.Remove(v.ServerAlias);
                    }
                return results;
            });
        }

        public List<AliasResult> RemoveDataObjectsFromList(string contextId, uint listId, List<uint> serverAliases)
        {
            return Guard(() =>
            {
                var context = GetContext(contextId);
                var list = GetDataList(contextId, listId);
                var results = new List<AliasResult>();
                var values = Values(list, serverAliases, results);
                context.OnRemoveDataObjectsFromList(list, results, values.Cast<ValueRoot>().ToList());
                lock (list._DictionaryIntegrityLock) values.ForEach(v => list.Remove(v.ServerAlias));
                return results;
            });
        }

        public ModifyListAttrsResult ModifyListAttributes(string contextId, uint listId, uint? updateRate, uint? bufferingRate, FilterSet filterSet)
        {
            return Guard(() =>
            {
                var list = GetDataList(contextId, listId);
                var result = GetContext(contextId).OnModifyListAttributes(list, updateRate, bufferingRate, filterSet) ?? new ModifyListAttrsResult();
                if (result.RevisedUpdateRate.HasValue) list.UpdateRate = result.RevisedUpdateRate.Value;
                else result.RevisedUpdateRate = list.UpdateRate;
                if (result.RevisedBufferingRate.HasValue) list.BufferingRate = result.RevisedBufferingRate.Value;
                if (filterSet != null) list.FilterSet = filterSet;
                return result;
            });
        }

        public ListAttributes EnableListUpdating(string contextId, uint listId, bool enableUpdating)
        {
            return Guard(() =>
            {
                var list = GetDataList(contextId, listId);
                if (GetContext(contextId).OnEnableListUpdating(list, enableUpdating)) list.Enabled = enableUpdating;
                return list.ListAttributes;
            });
        }

        public List<AliasResult> EnableListElementUpdating(string contextId, uint listId, bool enableUpdating, List<uint> serverAliases)
        {
            return Guard(() =>
            {
                var list = GetDataList(contextId, listId);
                var unknown = new List<AliasResult>();
                var values = Values(list, serverAliases, unknown);
                var results = GetContext(contextId).OnEnableListElementUpdating(list, values, enableUpdating) ?? new List<AliasResult>();
                results.AddRange(unknown);
                return results;
            });
        }

        public uint TouchList(string contextId, uint listId)
        {
            return Guard(() => GetContext(contextId).OnTouchList(GetDataList(contextId, listId)));
        }
        #endregion

        #region IRead, IWrite, IPoll, IRegisterForCallback
        public DataValueArraysWithAlias ReadData(string contextId, uint listId, List<uint> serverAliases)
        {
            return Guard(() =>
            {
                var list = GetDataList(contextId, listId);
                var unknown = new List<AliasResult>();
                var values = Values(list, serverAliases, unknown);
                if (unknown.Count > 0) throw FaultHelpers.Create(0x80070057, "Unknown server alias " + unknown[0].ServerAlias);
                return GetContext(contextId).OnReadData(list, values);
            });
        }

        public List<AliasResult> WriteValues(string contextId, uint listId, DataValueArraysWithAlias writeValues)
        {
            return Guard(() =>
            {
                var list = GetDataList(contextId, listId);
                var results = new List<AliasResult>();
                var writes = new Dictionary<DataListValue, object>();
                lock (list._DictionaryIntegrityLock)
                    for (int i = 0; i < writeValues.Count; i++)
                    {
                        ValueRoot v;
                        if (list.TryGetValue(writeValues.ObjectAlias[i], out v)) writes[(DataListValue)v] = writeValues.ObjectValues[i];
                        else results.Add(new AliasResult(0x80070057, 0, writeValues.ObjectAlias[i]));
                    }
                results.AddRange(GetContext(contextId).OnWriteValues(list, writes) ?? new List<AliasResult>());
                return results;
            });
        }

        public DataValueArraysWithAlias PollDataChanges(string contextId, uint listId)
        {
            return Guard(() => GetDataList(contextId, listId).TakeQueuedChanges());
        }

        public void SetCallback(string contextId, TimeSpan keepAliveRate, TimeSpan callbackRate)
        {
            Guard(() => { GetContext(contextId).SetCallback(OperationContext.Current.GetCallbackChannel<ICallback>()); return 0; });
        }

        /// <summary>Opens one of the context's endpoints; the client names it by contract and address.</summary>
        public EndpointDefinition OpenEndpoint(string contextId, string contractType, string url)
        {
            return Guard(() => GetContext(contextId).OpenEndpoint(contractType, url));
        }

        public void AddListToEndpoint(string contextId, string endpointId, uint listId)
        {
            Guard(() => { GetContext(contextId).AddListToEndpoint(endpointId, listId); return 0; });
        }

        public void RemoveListFromEndpoint(string contextId, string endpointId, uint listId)
        {
            Guard(() => { GetContext(contextId).RemoveListFromEndpoint(endpointId, listId); return 0; });
        }
        #endregion
    }
}
