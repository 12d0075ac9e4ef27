// Stand-in for the Xi SDK data contracts (Xi.Contracts.Data): the values that travel between an Xi client and an
// Xi server over WCF. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace Xi.Contracts.Data
{
    /// <summary>Names a data type by its .NET type name (LocalId).</summary>
    [DataContract]
    public class TypeId
    {
        [DataMember] public string SchemaType { get; set; }
        [DataMember] public string Namespace { get; set; }
        [DataMember] public string LocalId { get; set; }

        public TypeId() { }
        public TypeId(string schemaType, string nameSpace, string localId) { SchemaType = schemaType; Namespace = nameSpace; LocalId = localId; }
        public TypeId(Type type) : this(null, null, type?.FullName) { }

        public override bool Equals(object obj)
        {
            var t = obj as TypeId;
            return t != null && t.SchemaType == SchemaType && t.LocalId == LocalId;
        }
        public override int GetHashCode() { return (LocalId ?? "").GetHashCode(); }
        public override string ToString() { return LocalId; }
    }

    /// <summary>Identifies an object of a server: resource type (DA, HDA, AE), system and the local id.</summary>
    [DataContract]
    public class InstanceId
    {
        [DataMember] public string ResourceType { get; set; }
        [DataMember] public string System { get; set; }
        [DataMember] public string LocalId { get; set; }

        public InstanceId() { }
        public InstanceId(string resourceType, string system, string localId) { ResourceType = resourceType; System = system; LocalId = localId; }

        /// <summary>The element id is the local id: the name of the object inside its server.</summary>
        public string ElementId { get { return LocalId; } }

        public string FullyQualifiedId
        {
            get { return (ResourceType ?? "") + ":" + (System ?? "") + "/" + (LocalId ?? ""); }
        }

        public bool IsValid() { return !string.IsNullOrEmpty(LocalId); }

        public override bool Equals(object obj) { var i = obj as InstanceId; return i != null && i.FullyQualifiedId == FullyQualifiedId; }
        public override int GetHashCode() { return FullyQualifiedId.GetHashCode(); }
        public override string ToString() { return FullyQualifiedId; }
    }

    /// <summary>A browse path: the root element followed by the names of the branches below it.</summary>
    [DataContract]
    public class ObjectPath
    {
        public const string RootElement = "//";
        [DataMember] public List<string> Elements { get; set; }

        public ObjectPath() { Elements = new List<string>(); }
        public ObjectPath(bool fromRoot) : this() { if (fromRoot) Elements.Add(RootElement); }

        public override string ToString() { return string.Join(".", Elements); }
    }

    [DataContract]
    public class FilterSet
    {
        [DataMember] public List<string> Filters { get; set; }
    }

    [DataContract]
    public class FindCriteria
    {
        [DataMember] public ObjectPath StartingPath { get; set; }
        [DataMember] public FilterSet FilterSet { get; set; }
    }

    [DataContract]
    public class ObjectAttributes
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public InstanceId InstanceId { get; set; }
        [DataMember] public bool IsLeaf { get; set; }
        [DataMember] public bool IsReadable { get; set; }
        [DataMember] public bool IsWritable { get; set; }
        [DataMember] public bool NotAccessible { get; set; }
        [DataMember] public TypeId DataTypeId { get; set; }
        [DataMember] public List<TypeId> Roles { get; set; }
        [DataMember] public uint? FastestScanRate { get; set; }
    }

    [DataContract]
    public class TypeAttributes
    {
        [DataMember] public TypeId TypeId { get; set; }
        [DataMember] public string Name { get; set; }
    }

    public enum ServerState
    {
        Initializing = 0,
        /// <summary>Running and Operational are the same state.</summary>
        Operational = 1,
        Running = 1,
        Suspended = 2,
        Faulted = 3,
        Aborting = 4,
    }

    [DataContract]
    public class ServerStatus
    {
        [DataMember] public string ServerName { get; set; }
        [DataMember] public uint ServerType { get; set; }
        [DataMember] public ServerState ServerState { get; set; }
        [DataMember] public DateTime CurrentTime { get; set; }
        [DataMember] public string Info { get; set; }
    }

    [DataContract]
    public class ServerDetails
    {
        [DataMember] public string VendorInfo { get; set; }
        [DataMember] public string ProductName { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
    }

    [DataContract]
    public class ServerDescription
    {
        [DataMember] public string ServerName { get; set; }
        [DataMember] public string HostName { get; set; }
        [DataMember] public string ServerDiscoveryUrl { get; set; }
        [DataMember] public uint ServerTypes { get; set; }
        [DataMember] public string ServerNamespace { get; set; }
        [DataMember] public string UserInfo { get; set; }
        [DataMember] public ServerDetails ServerDetails { get; set; }
    }

    [DataContract]
    public class EndpointDefinition
    {
        [DataMember] public string EndpointId { get; set; }
        [DataMember] public string BindingName { get; set; }
        [DataMember] public string ContractType { get; set; }
        [DataMember] public string Url { get; set; }
        /// <summary>The server-side description of the endpoint; not sent over the wire.</summary>
        [IgnoreDataMember] public ServiceEndpoint EndpointDescription { get; set; }
    }

    /// <summary>What the discovery service tells about a server: its description and its endpoints.</summary>
    [DataContract]
    public class ServerEntry
    {
        [DataMember] public ServerDescription ServerDescription { get; set; }
        [DataMember] public List<EndpointDefinition> EndpointDefinitions { get; set; }
    }

    [DataContract]
    public class ListAttributes
    {
        [DataMember] public uint ClientId { get; set; }
        [DataMember] public uint ServerId { get; set; }
        [DataMember] public uint ListType { get; set; }
        [DataMember] public uint UpdateRate { get; set; }
        [DataMember] public uint BufferingRate { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public uint ResultCode { get; set; }
        [DataMember] public uint CurrentCount { get; set; }
        [DataMember] public FilterSet FilterSet { get; set; }
    }

    [DataContract]
    public class ModifyListAttrsResult
    {
        [DataMember] public uint? RevisedUpdateRate { get; set; }
        [DataMember] public uint? RevisedBufferingRate { get; set; }
        [DataMember] public uint ResultCode { get; set; }
    }

    [DataContract]
    public class AliasResult
    {
        [DataMember] public uint Result { get; set; }
        [DataMember] public uint ClientAlias { get; set; }
        [DataMember] public uint ServerAlias { get; set; }
        public AliasResult() { }
        public AliasResult(uint result, uint clientAlias, uint serverAlias) { Result = result; ClientAlias = clientAlias; ServerAlias = serverAlias; }
    }

    [DataContract]
    public class AddDataObjectResult : AliasResult
    {
        [DataMember] public TypeId DataTypeId { get; set; }
        [DataMember] public bool IsReadable { get; set; }
        [DataMember] public bool IsWritable { get; set; }
        public AddDataObjectResult() { }
        public AddDataObjectResult(uint result, uint clientAlias, uint serverAlias, TypeId dataTypeId, bool isReadable, bool isWritable)
            : base(result, clientAlias, serverAlias)
        { DataTypeId = dataTypeId; IsReadable = isReadable; IsWritable = isWritable; }
    }

    /// <summary>A data object to add to a list: the client's alias for it and its instance id.</summary>
    [DataContract]
    public class ListInstanceId
    {
        [DataMember] public uint ClientAlias { get; set; }
        [DataMember] public InstanceId ObjectElementId { get; set; }
    }

    /// <summary>Values of list elements: alias, status, timestamp and value for each entry.</summary>
    [DataContract]
    [KnownType(typeof(bool[])), KnownType(typeof(byte[])), KnownType(typeof(short[])), KnownType(typeof(int[])), KnownType(typeof(long[])),
     KnownType(typeof(float[])), KnownType(typeof(double[])), KnownType(typeof(string[])), KnownType(typeof(DateTime[])), KnownType(typeof(object[])),
     KnownType(typeof(ushort[])), KnownType(typeof(uint[])), KnownType(typeof(ulong[])), KnownType(typeof(sbyte[])), KnownType(typeof(decimal[]))]
    public class DataValueArrays
    {
        [DataMember] public uint[] ObjectStatusCodes { get; set; }
        [DataMember] public DateTime[] ObjectTimeStamps { get; set; }
        [DataMember] public object[] ObjectValues { get; set; }

        public DataValueArrays() : this(0, 0, 0) { }
        /// <summary>Only object values are kept; the double and uint counts are accepted for the callers' signature.</summary>
        public DataValueArrays(int doubleCount, int uintCount, int objectCount)
        {
            ObjectStatusCodes = new uint[objectCount];
            ObjectTimeStamps = new DateTime[objectCount];
            ObjectValues = new object[objectCount];
        }

        public int Count { get { return ObjectValues == null ? 0 : ObjectValues.Length; } }
    }

    [DataContract]
    public class DataValueArraysWithAlias : DataValueArrays
    {
        [DataMember] public uint[] ObjectAlias { get; set; }

        public DataValueArraysWithAlias() : this(0, 0, 0) { }
        public DataValueArraysWithAlias(int doubleCount, int uintCount, int objectCount) : base(doubleCount, uintCount, objectCount)
        {
            ObjectAlias = new uint[objectCount];
        }

        public void SetObject(int idx, uint alias, uint statusCode, DateTime timeStamp, object value)
        {
            ObjectAlias[idx] = alias;
            ObjectStatusCodes[idx] = statusCode;
            ObjectTimeStamps[idx] = timeStamp;
            ObjectValues[idx] = value;
        }
    }

    [DataContract]
    public class StandardMib
    {
        [DataMember] public string ServerName { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
    }

    [DataContract] public class CategoryConfiguration { [DataMember] public uint CategoryId { get; set; } [DataMember] public string Name { get; set; } }
    [DataContract] public class DataJournalOptions { [DataMember] public uint MaxCount { get; set; } }
    [DataContract] public class AlarmSummary { [DataMember] public InstanceId EventSourceId { get; set; } }
    [DataContract] public class RequestedString { [DataMember] public uint ResultCode { get; set; } [DataMember] public string String { get; set; } }

    /// <summary>The detail of a fault that an Xi server returns.</summary>
    [DataContract]
    public class XiFault
    {
        [DataMember] public uint ErrorCode { get; set; }
        [DataMember] public string ErrorText { get; set; }
        public XiFault() { }
        public XiFault(uint errorCode, string errorText) { ErrorCode = errorCode; ErrorText = errorText; }
    }

    /// <summary>
    /// Builds Xi status codes: bits 24-31 the status byte (the OPC DA quality: quality bits shifted by two over
    /// the limit bits), bits 16-23 the flags byte, bits 0-15 the additional detail.
    /// </summary>
    public static class XiStatusCode
    {
        public static uint MakeStatusCode(byte statusByte, byte flagsByte, ushort additionalDetail)
        {
            return ((uint)statusByte << 24) | ((uint)flagsByte << 16) | additionalDetail;
        }

        public static byte MakeStatusByte(byte statusBits, byte limitBits)
        {
            return (byte)((statusBits << 2) | (limitBits & 0x03));
        }

        public static byte StatusByte(uint statusCode) { return (byte)(statusCode >> 24); }
    }
}
