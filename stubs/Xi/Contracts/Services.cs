// Stand-in for the Xi SDK service contracts (Xi.Contracts): the WCF interfaces between an Xi client and an Xi
// server. Each call names the context that Initiate opened.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Xi.Contracts.Data;

namespace Xi.Contracts
{
    /// <summary>Tells what server listens here and on which endpoints.</summary>
    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IServerDiscovery
    {
        [OperationContract, FaultContract(typeof(XiFault))]
        ServerEntry DiscoverServerInfo();

        /// <summary>The servers this discovery service knows of (itself included).</summary>
        [OperationContract, FaultContract(typeof(XiFault))]
        List<ServerEntry> DiscoverServers();
    }

    /// <summary>Opens and closes contexts, browses, and defines the lists of a context.</summary>
    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IResourceManagement
    {
        [OperationContract, FaultContract(typeof(XiFault))]
        string Initiate(string applicationName, string workstationName, ref uint localeId, ref uint contextTimeout,
            uint contextOptions, out string reInitiateKey);
        [OperationContract, FaultContract(typeof(XiFault))] void Conclude(string contextId);
        [OperationContract, FaultContract(typeof(XiFault))] void ClientKeepAlive(string contextId);
        [OperationContract, FaultContract(typeof(XiFault))] ServerDetails Identify(string contextId);
        [OperationContract, FaultContract(typeof(XiFault))] List<ServerStatus> Status(string contextId);
        [OperationContract, FaultContract(typeof(XiFault))] List<ObjectAttributes> FindObjects(string contextId, FindCriteria findCriteria, uint numberToReturn);
        [OperationContract, FaultContract(typeof(XiFault))] ListAttributes DefineList(string contextId, uint clientListId, uint listType, uint updateRate, uint bufferingRate, FilterSet filterSet);
        [OperationContract, FaultContract(typeof(XiFault))] List<AliasResult> DeleteLists(string contextId, List<uint> listIds);
        [OperationContract, FaultContract(typeof(XiFault))] List<AddDataObjectResult> AddDataObjectsToList(string contextId, uint listId, List<ListInstanceId> dataObjectsToAdd);
        [OperationContract, FaultContract(typeof(XiFault))] List<AliasResult> RemoveDataObjectsFromList(string contextId, uint listId, List<uint> serverAliases);
        [OperationContract, FaultContract(typeof(XiFault))] ModifyListAttrsResult ModifyListAttributes(string contextId, uint listId, uint? updateRate, uint? bufferingRate, FilterSet filterSet);
        [OperationContract, FaultContract(typeof(XiFault))] ListAttributes EnableListUpdating(string contextId, uint listId, bool enableUpdating);
        [OperationContract, FaultContract(typeof(XiFault))] List<AliasResult> EnableListElementUpdating(string contextId, uint listId, bool enableUpdating, List<uint> serverAliases);
        [OperationContract, FaultContract(typeof(XiFault))] uint TouchList(string contextId, uint listId);
        /// <summary>Opens one of the server's endpoints for the context (named by contract name and address).</summary>
        [OperationContract, FaultContract(typeof(XiFault))] EndpointDefinition OpenEndpoint(string contextId, string contractType, string url);
        /// <summary>Attaches a list to an open endpoint: a callback or poll endpoint then carries its changes.</summary>
        [OperationContract, FaultContract(typeof(XiFault))] void AddListToEndpoint(string contextId, string endpointId, uint listId);
        [OperationContract, FaultContract(typeof(XiFault))] void RemoveListFromEndpoint(string contextId, string endpointId, uint listId);
    }

    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IRead
    {
        /// <summary>Reads the listed elements of a list; null or empty reads all of them.</summary>
        [OperationContract, FaultContract(typeof(XiFault))]
        DataValueArraysWithAlias ReadData(string contextId, uint listId, List<uint> serverAliases);
    }

    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IWrite
    {
        /// <summary>Writes the values (ObjectAlias = server alias); returns the failed ones.</summary>
        [OperationContract, FaultContract(typeof(XiFault))]
        List<AliasResult> WriteValues(string contextId, uint listId, DataValueArraysWithAlias writeValues);
    }

    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IPoll
    {
        /// <summary>The changes queued for the list since the last poll.</summary>
        [OperationContract, FaultContract(typeof(XiFault))]
        DataValueArraysWithAlias PollDataChanges(string contextId, uint listId);
    }

    /// <summary>The client side of the callback endpoint.</summary>
    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface ICallback
    {
        [OperationContract(IsOneWay = true)]
        void InformationReport(string contextId, uint listId, DataValueArraysWithAlias updatedValues);
    }

    [ServiceContract(Namespace = "urn:xi/contracts", CallbackContract = typeof(ICallback), SessionMode = SessionMode.Required)]
    public interface IRegisterForCallback
    {
        /// <summary>Data changes of the context's lists go to the calling channel's callback from now on.</summary>
        [OperationContract, FaultContract(typeof(XiFault))]
        void SetCallback(string contextId, TimeSpan keepAliveRate, TimeSpan callbackRate);
    }

    /// <summary>REST read of the changes of one list (the server rewrites its URL per context).</summary>
    [ServiceContract(Namespace = "urn:xi/contracts")]
    public interface IRestRead
    {
        [OperationContract, FaultContract(typeof(XiFault))]
        DataValueArraysWithAlias ReadChanges(string contextId, string listId);
    }
}
