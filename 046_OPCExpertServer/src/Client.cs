/*
 * Holds the state of one client of a server that exposes data through Xi contracts, and passes
 * most list, read, write and browse calls to an ExpertDriver built for this client from the data
 * pool. The access properties are fixed so that only data lists can be defined: OnDefineList
 * throws for the three other known list kinds and for any unknown kind. A new list is validated
 * under ContextLock, built, offered to the driver, and added to the context only if the driver
 * accepts it. Incoming value changes arrive at OnDataChange, which finds the list by its group
 * handle and passes the values to it.
 */
using System;
using Xi.Contracts;
using Xi.Contracts.Data;
using Xi.Contracts.Constants;
using Xi.Common.Support;
using System.Collections.Generic;
using Xi.Server.Base;
using System.Security.Principal;

namespace OPCExpertServer
{
    class Client : ContextBase<ListRoot>
    {
        /// <summary>
        /// Fault code that ThrowDisconnectedServerException always raises; the two RPC codes below
        /// are the only results ThrowOnDisconnectedServer turns into it.
        /// </summary>
        private const uint E_NO_SERVER_ACCESS = 0x8777000E;
        private const uint RPC_S_SERVER_UNAVAILABLE = 0x800706BA;
        private const uint RPC_S_CALL_FAILED_DNE = 0x800706BF;

        /// <summary>
        /// Codes compared against the listType argument of OnDefineList.
        /// </summary>
        private const uint ListTypeData = 1;
        private const uint ListTypeJournalData = 2;
        private const uint ListTypeAlarmsAndEvents = 3;
        private const uint ListTypeJournalAlarmsAndEvents = 4;

        ServerWrapper _server;
        public ExpertDriver _expert;

        #region Methods
        #region Server support methods
        /// <summary>
        /// localeId and contextTimeout are passed by ref but only read here. contextTimeout is
        /// taken as milliseconds after a cast to int, so 60000 gives a one-minute ContextTimeout.
        /// </summary>
        internal Client(ServerWrapper server, Resources.InterProcess.DataPool DataPool, string transportSessionId, string applicationName, string workstationName, ref uint localeId, ref uint contextTimeout, uint contextOptions, IIdentity userIdentity)
        {
            _server = server;
            _expert = new ExpertDriver(this, DataPool);

            // Id and ReInitiateKey come from two separate new GUIDs, so one cannot be worked out
            // from the other.
            Id = Guid.NewGuid().ToString();
            ReInitiateKey = Guid.NewGuid().ToString();
            TransportSessionId = transportSessionId;
            ApplicationName = applicationName;
            WorkstationName = workstationName;
            LocaleId = localeId;
            Identity = userIdentity;
            ContextTimeout = new TimeSpan(0, 0, 0, 0, (int)contextTimeout);
            _NegotiatedContextOptions = contextOptions;
        }

        public bool IsAccessibleDataAccess
        {
            get { return true; }
        }

        public bool IsAccessibleAlarmsAndEvents
        {
            get { return false; }
        }

        public bool IsAccessibleJournalDataAccess
        {
            get { return false; }
        }

        public bool IsAccessibleJournalAlarmsAndEvents
        {
            get { return false; }
        }
        #endregion

        #region IXi methods
        /// <summary>
        /// The driver releases its resources first, and then the shared client count goes down by
        /// one for this context.
        /// </summary>
        public override void OnReleaseResources() { _expert.OnReleaseResources(); ServerMain.ClientCountChanged(-1); }
        public override List<AddDataObjectResult> OnAddDataObjectsToList(DataList list, List<ValueRoot> dataListEntries) { return _expert.OnAddDataObjectsToList(list, dataListEntries); }
        public override uint OnRemoveDataObjectsFromList(DataList list, List<AliasResult> listAliasResult, List<ValueRoot> dataListEntries) { return _expert.OnRemoveDataObjectsFromList(list, listAliasResult, dataListEntries); }
        public override List<AliasResult> OnEnableListElementUpdating(DataList list, List<DataListValue> dataValues, bool enableUpdating) { return _expert.OnEnableListElementUpdating(list, dataValues, enableUpdating); }
        public override bool OnEnableListUpdating(DataList list, bool enableUpdating) { return _expert.OnEnableListUpdating(list, enableUpdating); }
        public override ModifyListAttrsResult OnModifyListAttributes(DataList list, uint? updateRate, uint? bufferingRate, FilterSet filterSet) { return _expert.OnModifyListAttributes(list, updateRate, bufferingRate, filterSet); }
        public override DataValueArraysWithAlias OnReadData(DataList list, List<DataListValue> serverAliases) { return _expert.OnReadData(list, serverAliases); }
        /// <summary>
        /// Only the value dictionary reaches the driver; the list argument is not passed on.
        /// </summary>
        public override List<AliasResult> OnWriteValues(DataList list, Dictionary<DataListValue, object> writeValues) { return _expert.OnWriteValues(writeValues); }
        public override uint OnTouchList(DataList list) { return _expert.OnTouchList(list); }

        /// <summary>
        /// Method for a client to reset the LastSeen time to indicate the client is still active.
        /// </summary>
        public override void OnClientKeepAlive()
        {
            // Holding ContextLock keeps the keep-alive from running at the same time as other
            // ContextLock sections, such as the list lookup in OnDataChange and list-type
            // validation in OnDefineList.
            lock (ContextLock)
            {
                _expert.OnClientKeepAlive();
            }
        }

        #region DataAccessUtilitites
        /// <summary>
        /// progId is not used, so every caller gets the same fixed fault and message.
        /// </summary>
        public void ThrowDisconnectedServerException(string progId)
        {
            throw FaultHelpers.Create(E_NO_SERVER_ACCESS, "OPC Expert is not currently accessible.");
        }

        /// <summary>
        /// Any result other than these two RPC codes returns without action, and the caller must
        /// handle it.
        /// </summary>
        public void ThrowOnDisconnectedServer(uint hr, string progId)
        {
            if ((RPC_S_SERVER_UNAVAILABLE == hr) ||
                (RPC_S_CALL_FAILED_DNE == hr))
            {
                ThrowDisconnectedServerException(progId);
            }
        }
        #endregion

        public override List<ServerStatus> OnStatus()
        {
            List<ServerStatus> s = _expert.OnStatus();
            return s;
        }

        /// <summary>
        /// hGroup is the key into _XiLists. The lock is held only for the lookup, so the list's own
        /// OnDataChange runs outside ContextLock. dwTransid is not used.
        /// </summary>
        public void OnDataChange(uint dwTransid, uint hGroup, uint hrMasterquality, uint hrMastererror, DataValueArraysWithAlias valueArrays)
        {
            try
            {
                ListRoot aList = null;
                lock(ContextLock)
                {
                    _XiLists.TryGetValue(hGroup, out aList);
                }

                // Values for an unknown handle, or for a list that is not a DataList, are dropped
                // without notice.
                if(aList != null)
                {
                    DataList dataList = aList as DataList;
                    if (dataList != null)
                    {
                        dataList.OnDataChange(hrMasterquality, hrMastererror, valueArrays);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region IXiBrowse methods
        /// <summary>
        /// Browsing uses ContextBrowseLock, which is separate from ContextLock, so a find call does
        /// not wait on list operations.
        /// </summary>
        public override List<ObjectAttributes> OnFindObjects(FindCriteria findCriteria, uint numberToReturn)
        {
            lock(ContextBrowseLock)
            {
                return _expert.OnFindObjects(findCriteria, numberToReturn);
            }
        }

        /// <summary>
        /// Returns null instead of an empty list, so callers get no type results.
        /// </summary>
        public override List<TypeAttributes> OnFindTypes(FindCriteria findCriteria, uint numberToReturn)
        {
            return null;
        }

        /// <summary>
        /// Returns null, so no root paths are reported for any path.
        /// </summary>
        public override List<ObjectPath> OnFindRootPaths(ObjectPath objectPath)
        {
            return null;
        }

        public override StandardMib OnGetStandardMib()
        {
            return ServerBase<Client, ListRoot>.StandardMib;
        }

        /// <summary>
        /// The requested instance ids are ignored; every call returns the whole shared vendor MIB.
        /// </summary>
        public override DataValueArrays OnGetVendorMib(List<InstanceId> vendorMibInstanceIds)
        {
            return ServerBase<Client, ListRoot>.VendorMib;
        }
        #endregion

        #region Context (lists) methods
        /// <summary>
        /// Empty override, so opening an endpoint adds no security check beyond what the base class
        /// does.
        /// </summary>
        protected override void OnValidateOpenEndpointSecurity(EndpointEntry<ListRoot> endpointEntry) { }
        
        public override ListAttributes OnDefineList(uint clientId, uint listType, uint updateRate, uint bufferingRate, FilterSet filterSet)
        {
            bool validListType = false;
            ListAttributes listAttributes = null;
            ListRoot list = null;
            // The id is taken before validation, so a call that throws still uses up one id.
            uint listId = NewUniqueListId();
            const uint LIST_NUMBER_ERROR = 0x80004005;
            uint resultCode = 0;

            // The lock covers only validation; building the list and registering it with the
            // driver happen after the lock is released.
            lock (ContextLock)
            {
                #region Validate list type
                switch (listType)
                {
                    case ListTypeData:
                        {
                            if (!IsAccessibleDataAccess)
                            {
                                throw FaultHelpers.Create("The wrapped OPC DA server is currently not accessible.");
                            }
                            else
                            {
                                validListType = true;
                            }
                            break;
                        }
                    case ListTypeJournalData:
                        {
                            if (!IsAccessibleJournalDataAccess)
                            {
                                throw FaultHelpers.Create("The wrapped OPC HDA server is currently not accessible.");
                            }
                            break;
                        }
                    case ListTypeAlarmsAndEvents:
                        {
                            if (!IsAccessibleAlarmsAndEvents)
                            {
                                throw FaultHelpers.Create("The wrapped OPC A&E server is currently not accessible.");
                            }
                            break;
                        }
                    case ListTypeJournalAlarmsAndEvents:
                        {
                            if (!IsAccessibleJournalAlarmsAndEvents)
                            {
                                throw FaultHelpers.Create("This server does not support the Journal Event List type.");
                            }
                            break;
                        }
                    // For example, a listType of 5 matches no case and always throws. The
                    // resultCode set here is never returned, so a defined list always reports 0.
                    default:
                        {
                            // Invalid parameter.
                            resultCode = LIST_NUMBER_ERROR;
                            throw FaultHelpers.Create("This server does not support the type of list specified.");
                        }
                }
                #endregion
            }

            if (validListType)
                list = new DataList(this, clientId, updateRate, bufferingRate, listType, listId, filterSet, ServerBase<Client, ListRoot>.StandardMib);

            // The driver can refuse the list. In that case the method returns null and the list is
            // not added to the context.
            if (_expert.OnDefineList(list as DataList, updateRate, bufferingRate))
            {
                listAttributes = AddXiList(list);
                listAttributes.ResultCode = resultCode;
            }

            return listAttributes;
        }
  
        public override List<AliasResult> RemoveListsFromContext(List<uint> listIds, out List<ListRoot> removedLists)
        {
            // The base class removes the lists and fills removedLists first. The driver is then
            // told which lists are gone, so it receives only lists that were actually removed.
            List<AliasResult> aliasResults = base.RemoveListsFromContext(listIds, out removedLists);

            _expert.RemoveListsFromContext(removedLists);

            return aliasResults;
        }
        #endregion
        #endregion
    }
}
