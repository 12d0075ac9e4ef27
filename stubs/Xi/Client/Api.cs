// Stand-in for the Xi SDK client API (Xi.Client.Base.API): the interfaces of an Xi client's context, lists,
// data objects, endpoints and endpoint discovery. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.ServiceModel.Description;
using Xi.Client.Base;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;

namespace Xi.Client.Base.API
{
    /// <summary>A value with its data type, status code and timestamp.</summary>
    public class XiDataValue
    {
        public XiDataValue(TypeId dataTypeId, uint statusCode, DateTime timeStamp, object value)
        {
            DataTypeId = dataTypeId; StatusCode = statusCode; TimeStamp = timeStamp; Value = value;
        }
        public TypeId DataTypeId { get; set; }
        public uint StatusCode { get; set; }
        public DateTime TimeStamp { get; set; }
        public object Value { get; set; }
    }

    public interface IXiEndpointBase : IDisposable
    {
        string EndpointId { get; }
        string ContractName { get; }
        ServiceEndpoint ServiceEndpoint { get; }
    }

    public interface IXiEndpointDiscovery
    {
        ServerEntry ServerEntry { get; }
        IEnumerable<ServiceEndpoint> ResourceManagementServiceEndpoints { get; }
        IEnumerable<ServiceEndpoint> ReadServiceEndpoints { get; }
        IEnumerable<ServiceEndpoint> WriteServiceEndpoints { get; }
        IEnumerable<ServiceEndpoint> PollServiceEndpoints { get; }
        IEnumerable<ServiceEndpoint> RegisterForCallbackServiceEndpoints { get; }
        ServiceEndpoint GetServiceEndpointByContractAndUrl(string contractName, string url);
        void RankReadWriteSubscribeEndpoints(ServiceEndpoint connectedEndpoint);
    }

    public interface IXiContext : IDisposable
    {
        string ContextId { get; }
        List<ServerStatus> Status();
        IEnumerable<ObjectAttributes> FindObjects(FindCriteria findCriteria, uint numberToReturn);
        IXiDataList NewDataList(uint updateRate, uint bufferingRate, FilterSet filterSet);
        IXiEndpointBase OpenEndpoint(ServiceEndpoint serviceEndpoint, uint keepAliveSkipCount, TimeSpan callbackRate);
        IXiEndpointBase ReadEndpoint { get; }
        IXiEndpointBase WriteEndpoint { get; }
        IXiEndpointBase CallbackEndpoint { get; }
        IXiEndpointBase PollEndpoint { get; }
        void StartPolling(uint pollingPeriod, bool pollAll);
        event XiContextNotification ContextNotify;
    }

    public interface IXiDataObjectBase
    {
        InstanceId InstanceId { get; }
        TypeId DataTypeId { get; }
        uint ResultCodeTransaction { get; }
        object Tag { get; set; }
    }

    public interface IXiDataObject : IXiDataObjectBase, IDisposable
    {
        bool Enabled { get; }
        uint ResultCodeWrite { get; }
        XiDataValue DataValue { get; }
        void PrepWriteValue(XiDataValue value);
        void PrepForRemove();
    }

    public interface IXiDataList : IDisposable
    {
        IXiDataList DataList { get; }
        object Tag { get; set; }
        ListAttributes ListAttributes { get; }
        uint AddListToEndpoint(IXiEndpointBase endpoint);
        uint RemoveListFromEndpoint(IXiEndpointBase endpoint);
        IXiDataObject AddNewDataObjectToList(InstanceId instanceId, bool enableUpdating, ListElementOptions options);
        IEnumerable<IXiDataObjectBase> CommitAddedElementsToServerList();
        IEnumerable<IXiDataObject> ReadData(IEnumerable<IXiDataObject> dataObjects);
        IEnumerable<IXiDataObject> CommitDataObjectWrites();
        IEnumerable<IXiDataObject> CommitRemoveableElements();
        IEnumerable<IXiDataObject> EnableListElementUpdating(bool enableUpdating, IEnumerable<IXiDataObject> dataObjects);
        bool EnableListUpdating(bool enableUpdating);
        uint TouchList();
        ModifyListAttrsResult ModifyListAttributes(uint? updateRate, uint? bufferingRate, FilterSet filterSet);
        event XiValuesUpdate ValuesUpdateEvent;
    }
}
