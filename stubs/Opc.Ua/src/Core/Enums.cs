// Stands in for the OPC UA .NET stack: the enumerations of the OPC UA specification (Part 3/4) with their values, the
// abstract bases of filters, history details and notifications, and the simple collections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    [Flags] public enum NodeClass { Unspecified = 0, Object = 1, Variable = 2, Method = 4, ObjectType = 8, VariableType = 16, ReferenceType = 32, DataType = 64, View = 128 }
    public enum BrowseDirection { Forward = 0, Inverse = 1, Both = 2, Invalid = 3 }
    public enum TimestampsToReturn { Source = 0, Server = 1, Both = 2, Neither = 3, Invalid = 4 }
    public enum MonitoringMode { Disabled = 0, Sampling = 1, Reporting = 2 }
    [Flags] public enum BrowseResultMask : uint { None = 0, ReferenceTypeId = 1, IsForward = 2, NodeClass = 4, BrowseName = 8, DisplayName = 16, TypeDefinition = 32, All = 63, ReferenceTypeInfo = 3, TargetInfo = 60 }
    [Flags] public enum AttributeWriteMask : uint
    {
        None = 0, AccessLevel = 1, ArrayDimensions = 2, BrowseName = 4, ContainsNoLoops = 8, DataType = 16, Description = 32, DisplayName = 64,
        EventNotifier = 128, Executable = 256, Historizing = 512, InverseName = 1024, IsAbstract = 2048, MinimumSamplingInterval = 4096,
        NodeClass = 8192, NodeId = 16384, Symmetric = 32768, UserAccessLevel = 65536, UserExecutable = 131072, UserWriteMask = 262144,
        ValueRank = 524288, WriteMask = 1048576, ValueForVariableType = 2097152
    }
    public enum FilterOperator
    {
        Equals = 0, IsNull = 1, GreaterThan = 2, LessThan = 3, GreaterThanOrEqual = 4, LessThanOrEqual = 5, Like = 6, Not = 7, Between = 8,
        InList = 9, And = 10, Or = 11, Cast = 12, InView = 13, OfType = 14, RelatedTo = 15, BitwiseAnd = 16, BitwiseOr = 17
    }
    public enum ApplicationType { Server = 0, Client = 1, ClientAndServer = 2, DiscoveryServer = 3 }
    public enum MessageSecurityMode { Invalid = 0, None = 1, Sign = 2, SignAndEncrypt = 3 }
    public enum UserTokenType { Anonymous = 0, UserName = 1, Certificate = 2, IssuedToken = 3 }
    public enum DataChangeTrigger { Status = 0, StatusValue = 1, StatusValueTimestamp = 2 }
    public enum DeadbandType { None = 0, Absolute = 1, Percent = 2 }
    public enum ServerState { Running = 0, Failed = 1, NoConfiguration = 2, Suspended = 3, Shutdown = 4, Test = 5, CommunicationFault = 6, Unknown = 7 }
    public enum SecurityTokenRequestType { Issue = 0, Renew = 1 }

    public static class SecurityPolicies
    {
        public const string BaseUri = "http://opcfoundation.org/UA/SecurityPolicy#";
        public const string None = BaseUri + "None";
        public const string Basic128Rsa15 = BaseUri + "Basic128Rsa15";
        public const string Basic256 = BaseUri + "Basic256";
        public const string Basic256Sha256 = BaseUri + "Basic256Sha256";
        public const string Aes128_Sha256_RsaOaep = BaseUri + "Aes128_Sha256_RsaOaep";
        public const string Aes256_Sha256_RsaPss = BaseUri + "Aes256_Sha256_RsaPss";
        public static string GetDisplayName(string policyUri)
            => string.IsNullOrEmpty(policyUri) ? null : policyUri.StartsWith(BaseUri, StringComparison.Ordinal) ? policyUri.Substring(BaseUri.Length) : null;
        public static string GetUri(string displayName)
        {
            foreach (string uri in GetDisplayNames().Select(n => BaseUri + n)) if (GetDisplayName(uri) == displayName) return uri;
            return null;
        }
        public static string[] GetDisplayNames() => new[] { "None", "Basic128Rsa15", "Basic256", "Basic256Sha256", "Aes128_Sha256_RsaOaep", "Aes256_Sha256_RsaPss" };
    }

    public static class Profiles
    {
        public const string UaTcpTransport = "http://opcfoundation.org/UA-Profile/Transport/uatcp-uasc-uabinary";
        public const string HttpsBinaryTransport = "http://opcfoundation.org/UA-Profile/Transport/https-uabinary";
    }

    /// <summary>
    /// Encode and Decode do nothing in this stub, and every encoding id is ExpandedNodeId.Null
    /// (this holds for the sibling bases below and for their subclasses, which only override
    /// TypeId). In the OPC UA .NET stack, the generated types write and read their fields and
    /// return their registered ids. IsEqual here is true only for the very same instance, whereas
    /// the stack compares the type and fields.
    /// </summary>
    public abstract class MonitoringFilter : IEncodeable
    {
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public class MonitoringFilterResult : IEncodeable
    {
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public abstract class HistoryReadDetails : IEncodeable
    {
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public abstract class NotificationData : IEncodeable
    {
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public abstract class FilterOperand : IEncodeable
    {
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public class LiteralOperand : FilterOperand
    {
        public LiteralOperand() { }
        public LiteralOperand(object value) { Value = new Variant(value); }
        public Variant Value { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(595u);
    }
    public class ElementOperand : FilterOperand
    {
        public ElementOperand() { }
        public ElementOperand(uint index) { Index = index; }
        public uint Index { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(592u);
    }
    public class AttributeOperand : FilterOperand
    {
        public NodeId NodeId { get; set; } = NodeId.Null;
        public string Alias { get; set; }
        public RelativePath BrowsePath { get; set; } = new RelativePath();
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(598u);
    }
    public partial class SimpleAttributeOperand
    {
        public SimpleAttributeOperand(NodeId typeId, QualifiedName browsePath) : this() { TypeDefinitionId = typeId; BrowsePath = new QualifiedNameCollection { browsePath }; }
        public SimpleAttributeOperand(NodeId typeId, IList<QualifiedName> browsePath) : this() { TypeDefinitionId = typeId; BrowsePath = new QualifiedNameCollection(browsePath); }
    }
    public partial class ContentFilter
    {
        public ContentFilter() { Elements = new ContentFilterElementCollection(); }
        public ContentFilterElementCollection Elements { get; set; }
        public ContentFilterElement Push(FilterOperator op, params object[] operands)
        {
            ContentFilterElement element = new ContentFilterElement { FilterOperator = op };
            foreach (object operand in operands)
            {
                if (operand is FilterOperand fo) element.FilterOperands.Add(new ExtensionObject(fo));
                else if (operand is ContentFilterElement cfe) element.FilterOperands.Add(new ExtensionObject(new ElementOperand((uint)Elements.IndexOf(cfe))));
                else element.FilterOperands.Add(new ExtensionObject(new LiteralOperand(operand)));
            }
            Elements.Insert(0, element);
            // indices of element operands move with the insertion
            foreach (ContentFilterElement e in Elements.Skip(1)) foreach (ExtensionObject x in e.FilterOperands) if (x.Body is ElementOperand eo) eo.Index++;
            return element;
        }
    }
    public partial class ContentFilterElement
    {
        public FilterOperand[] GetOperands() => FilterOperands.Select(x => x.Body as FilterOperand).ToArray();
    }
    public partial class EventFilter
    {
        public void AddSelectClause(NodeId eventTypeId, QualifiedName propertyName) => SelectClauses.Add(new SimpleAttributeOperand(eventTypeId, propertyName));
        public void AddSelectClause(NodeId eventTypeId, string browsePath, uint attributeId)
        {
            SimpleAttributeOperand op = new SimpleAttributeOperand { TypeDefinitionId = eventTypeId, AttributeId = attributeId };
            if (!string.IsNullOrEmpty(browsePath)) foreach (string part in browsePath.Split('/')) op.BrowsePath.Add(QualifiedName.Parse(part));
            SelectClauses.Add(op);
        }
    }
    public partial class HistoryReadResult { }

    public class StringCollection : List<string>
    {
        public StringCollection() { }
        public StringCollection(int capacity) : base(capacity) { }
        public StringCollection(IEnumerable<string> items) : base(items) { }
        public static StringCollection ToStringCollection(IEnumerable<string> items) => items == null ? new StringCollection() : new StringCollection(items);
        public static implicit operator StringCollection(string[] values) => values == null ? new StringCollection() : new StringCollection(values);
    }
    public class ByteStringCollection : List<byte[]>
    {
        public ByteStringCollection() { }
        public ByteStringCollection(IEnumerable<byte[]> items) : base(items) { }
    }
    public class Int32Collection : List<int> { public Int32Collection() { } public Int32Collection(IEnumerable<int> items) : base(items) { } }
    public class UInt32Collection : List<uint>
    {
        public UInt32Collection() { }
        public UInt32Collection(IEnumerable<uint> items) : base(items) { }
        public static implicit operator UInt32Collection(uint[] values) => values == null ? new UInt32Collection() : new UInt32Collection(values);
    }
    public class DateTimeCollection : List<DateTime> { public DateTimeCollection() { } public DateTimeCollection(IEnumerable<DateTime> items) : base(items) { } }
    public class BooleanCollection : List<bool> { public BooleanCollection() { } public BooleanCollection(IEnumerable<bool> items) : base(items) { } }
    public class DoubleCollection : List<double> { public DoubleCollection() { } public DoubleCollection(IEnumerable<double> items) : base(items) { } }
}

namespace Opc.Ua
{
    public partial class MonitoredItemNotification : IEncodeable
    {
        /// <summary>
        /// Only TypeId is given here, with both encoding ids left as Null. Encode and Decode are
        /// empty, unlike the stack, which serializes ClientHandle and Value.
        /// </summary>
        public ExpandedNodeId TypeId => new ExpandedNodeId(806u);
        public ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public void Encode(IEncoder encoder) { }
        public void Decode(IDecoder decoder) { }
        public bool IsEqual(IEncodeable encodeable) => encodeable is MonitoredItemNotification o && o.ClientHandle == ClientHandle && Utils.IsEqual(o.Value, Value);
    }
    public partial class EventFieldList : IEncodeable
    {
        /// <summary>
        /// Only TypeId is given here, with both encoding ids left as Null. Encode and Decode are
        /// empty, unlike the stack, which serializes ClientHandle and EventFields.
        /// </summary>
        public ExpandedNodeId TypeId => new ExpandedNodeId(917u);
        public ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public void Encode(IEncoder encoder) { }
        public void Decode(IDecoder decoder) { }
        public bool IsEqual(IEncodeable encodeable) => encodeable is EventFieldList o && o.ClientHandle == ClientHandle && Utils.IsEqual(o.EventFields.ToArray(), EventFields.ToArray());
    }
}

namespace Opc.Ua
{
    public partial class AggregateConfiguration { public object Clone() => MemberwiseClone(); }
    public static partial class DataTypes
    {
        public static Type GetSystemType(NodeId datatypeId, IEncodeableFactory factory) => TypeInfo.GetSystemType(datatypeId, factory);
        public static Type GetSystemType(ExpandedNodeId datatypeId, IEncodeableFactory factory) => TypeInfo.GetSystemType(datatypeId, factory);
    }
    public partial class NotificationMessage
    {
        public IList<MonitoredItemNotification> GetDataChanges(bool reverse)
        {
            List<MonitoredItemNotification> list = new List<MonitoredItemNotification>();
            foreach (ExtensionObject e in NotificationData) if (e.Body is DataChangeNotification d) list.AddRange(d.MonitoredItems);
            if (reverse) list.Reverse();
            return list;
        }
        public IList<EventFieldList> GetEvents(bool reverse)
        {
            List<EventFieldList> list = new List<EventFieldList>();
            foreach (ExtensionObject e in NotificationData) if (e.Body is EventNotificationList n) list.AddRange(n.Events);
            if (reverse) list.Reverse();
            return list;
        }
    }
}

namespace Opc.Ua
{
    public partial class TimeZoneDataType
    {
        public short Offset { get; set; }
        public bool DaylightSavingInOffset { get; set; }
        public override string ToString() => Offset.ToString() + (DaylightSavingInOffset ? " DST" : "");
    }
    /// <summary>
    /// In this stub this is a plain class that implements no encoding interface. In the stack it is
    /// an encodeable structure that can be written to and read from a message.
    /// </summary>
    public class RolePermissionType
    {
        public NodeId RoleId { get; set; }
        public uint Permissions { get; set; }
    }
    public class RolePermissionTypeCollection : List<RolePermissionType> { }
    public partial class Argument
    {
        public Argument(string name, NodeId dataType, int valueRank, string description) : this() { Name = name; DataType = dataType; ValueRank = valueRank; Description = description; }
    }
}

namespace Opc.Ua.Export
{
    public enum ReleaseStatus { Released = 0, Draft = 1, Deprecated = 2 }
}
