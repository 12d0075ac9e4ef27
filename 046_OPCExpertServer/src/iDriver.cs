/*
 * Declares the operations a data-source driver supplies to the Xi server layer: releasing
 * resources and keep-alive, status and result-code lookup, finding objects and types, MIB access,
 * endpoint security checks, list definition and membership, and reads and writes. Most list
 * operations take the DataList they act on, so driver state is organised per list.
 */
using System.Collections.Generic;
using Xi.Server.Base;
using Xi.Contracts.Data;

namespace OPCExpertServer
{
    internal interface iDriver
    {
        void                                OnReleaseResources();

        List<AlarmSummary>                  OnGetAlarmSummary(InstanceId eventSourceId);
        void                                OnClientKeepAlive();
        List<ServerStatus>                  OnStatus();
        List<RequestedString>               OnLookupResultCodes(List<uint> resultCodes);

        List<ObjectAttributes>              OnFindObjects(FindCriteria findCriteria, uint numberToReturn);
        List<TypeAttributes>                OnFindTypes(FindCriteria findCriteria, uint numberToReturn);
        StandardMib                         OnGetStandardMib();
        DataValueArrays                     OnGetVendorMib(List<InstanceId> vendorMibInstanceIds);
        void                                OnValidateOpenEndpointSecurity(EndpointEntry<ListRoot> endpointEntry);
        
        /// <summary>
        /// Adding and removing both work on the ValueRoot entries of a list. Removal returns a
        /// single uint and takes an AliasResult list alongside the entries.
        /// </summary>
        List<AddDataObjectResult>           OnAddDataObjectsToList(DataList list, List<ValueRoot> dataListEntries);
        List<AliasResult>                   OnEnableListElementUpdating(DataList list, List<DataListValue> datavalues, bool enableUpdating);
        uint                                OnRemoveDataObjectsFromList(DataList list, List<AliasResult> listAliasResult, List<ValueRoot> dataListEntries);

        DataValueArraysWithAlias            OnReadData(DataList list, List<DataListValue> serverAliases);
        /// <summary>
        /// Unlike OnReadData, this returns only a bool and no values.
        /// </summary>
        bool                                OnAsyncReadData(DataList list, List<DataListValue> serverAliases);
        /// <summary>
        /// Writes are keyed by DataListValue instead of by list, so one call is not tied to a
        /// single DataList.
        /// </summary>
        List<AliasResult>                   OnWriteValues(Dictionary<DataListValue, object> writevalues);

        /* List manipulation members */
        uint                                OnTouchList(DataList list);
        bool                                OnDefineList(DataList list, uint updateRate, uint bufferingRate);
        /// <summary>
        /// The rates are nullable so that a caller can change one without giving the other.
        /// </summary>
        ModifyListAttrsResult               OnModifyListAttributes(DataList list, uint? updateRate, uint? bufferingRate, FilterSet filterSet);
        bool                                RemoveListsFromContext(List<ListRoot> removedLists);
    }
}
