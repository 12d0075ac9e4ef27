// Stands in for the OPC UA .NET stack: the built-in value types (QualifiedName, LocalizedText, StatusCode, Variant,
// DataValue, ExtensionObject, DiagnosticInfo, Uuid) and the type information helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Opc.Ua
{
    public enum BuiltInType : byte
    {
        Null = 0, Boolean = 1, SByte = 2, Byte = 3, Int16 = 4, UInt16 = 5, Int32 = 6, UInt32 = 7, Int64 = 8, UInt64 = 9,
        Float = 10, Double = 11, String = 12, DateTime = 13, Guid = 14, ByteString = 15, XmlElement = 16, NodeId = 17,
        ExpandedNodeId = 18, StatusCode = 19, QualifiedName = 20, LocalizedText = 21, ExtensionObject = 22, DataValue = 23,
        Variant = 24, DiagnosticInfo = 25, Number = 26, Integer = 27, UInteger = 28, Enumeration = 29
    }

    public struct Uuid : IComparable, IFormattable
    {
        private Guid m_guid;
        public static readonly Uuid Empty = new Uuid(Guid.Empty);
        public Uuid(Guid guid) { m_guid = guid; }
        public Uuid(string text) { m_guid = new Guid(text); }
        public string GuidString { get => m_guid.ToString(); set => m_guid = new Guid(value); }
        public static implicit operator Guid(Uuid u) => u.m_guid;
        public static explicit operator Uuid(Guid g) => new Uuid(g);
        public int CompareTo(object obj) => obj is Uuid u ? m_guid.CompareTo(u.m_guid) : obj is Guid g ? m_guid.CompareTo(g) : 1;
        public override string ToString() => m_guid.ToString();
        public string ToString(string format, IFormatProvider formatProvider) => m_guid.ToString(format, formatProvider);
        public override bool Equals(object obj) => obj is Uuid u ? u.m_guid == m_guid : obj is Guid g && g == m_guid;
        public override int GetHashCode() => m_guid.GetHashCode();
    }

    public class QualifiedName : IFormattable, IComparable, IEquatable<QualifiedName>
    {
        public static readonly QualifiedName Null = new QualifiedName();
        public QualifiedName() { }
        public QualifiedName(string name) : this(name, 0) { }
        public QualifiedName(string name, ushort namespaceIndex) { Name = name; NamespaceIndex = namespaceIndex; }
        public QualifiedName(QualifiedName value) { if (value != null) { Name = value.Name; NamespaceIndex = value.NamespaceIndex; } }
        public ushort NamespaceIndex { get; private set; }
        public string Name { get; private set; }
        public static bool IsNull(QualifiedName value) => ReferenceEquals(value, null) || (value.NamespaceIndex == 0 && string.IsNullOrEmpty(value.Name));
        public static QualifiedName Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return Null;
            int colon = text.IndexOf(':');
            if (colon > 0 && ushort.TryParse(text.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out ushort ns))
                return new QualifiedName(text.Substring(colon + 1), ns);
            return new QualifiedName(text);
        }
        public static QualifiedName Create(string name, string namespaceUri, NamespaceTable namespaceTable)
        {
            int index = namespaceTable != null ? namespaceTable.GetIndex(namespaceUri) : -1;
            if (index < 0) throw new ServiceResultException(StatusCodes.BadBrowseNameInvalid, "Namespace not registered: " + namespaceUri);
            return new QualifiedName(name, (ushort)index);
        }
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) => NamespaceIndex != 0 ? NamespaceIndex.ToString(CultureInfo.InvariantCulture) + ":" + Name : Name ?? string.Empty;
        public bool Equals(QualifiedName other) => !ReferenceEquals(other, null) ? other.NamespaceIndex == NamespaceIndex && (other.Name ?? "") == (Name ?? "") : IsNull(this);
        public override bool Equals(object obj) => obj is QualifiedName q ? Equals(q) : obj is string s ? s == ToString() : obj == null && IsNull(this);
        public override int GetHashCode() => (Name ?? "").GetHashCode() ^ NamespaceIndex;
        public int CompareTo(object obj)
        {
            QualifiedName q = obj as QualifiedName;
            if (q == null) return 1;
            return NamespaceIndex != q.NamespaceIndex ? NamespaceIndex.CompareTo(q.NamespaceIndex) : string.CompareOrdinal(Name, q.Name);
        }
        public static bool operator ==(QualifiedName a, QualifiedName b) => ReferenceEquals(a, null) ? IsNull(b) : a.Equals(b);
        public static bool operator !=(QualifiedName a, QualifiedName b) => !(a == b);
        public static implicit operator QualifiedName(string name) => new QualifiedName(name);
    }

    public class QualifiedNameCollection : List<QualifiedName>
    {
        public QualifiedNameCollection() { }
        public QualifiedNameCollection(int capacity) : base(capacity) { }
        public QualifiedNameCollection(IEnumerable<QualifiedName> items) : base(items) { }
    }

    public class LocalizedText : IFormattable, IEquatable<LocalizedText>
    {
        public static readonly LocalizedText Null = new LocalizedText();
        public LocalizedText() { }
        public LocalizedText(string text) { Text = text; }
        public LocalizedText(string locale, string text) { Locale = locale; Text = text; }
        public LocalizedText(string key, string locale, string text) { Key = key; Locale = locale; Text = text; }
        public LocalizedText(LocalizedText value) { if (value != null) { Locale = value.Locale; Text = value.Text; Key = value.Key; } }
        public string Locale { get; private set; }
        public string Text { get; private set; }
        public string Key { get; private set; }
        public static bool IsNullOrEmpty(LocalizedText value) => value == null || string.IsNullOrEmpty(value.Text);
        public override string ToString() => Text ?? string.Empty;
        public string ToString(string format, IFormatProvider formatProvider) => ToString();
        public bool Equals(LocalizedText other) => !ReferenceEquals(other, null) && other.Text == Text && (other.Locale ?? "") == (Locale ?? "");
        public override bool Equals(object obj) => obj is LocalizedText t ? Equals(t) : obj is string s && s == Text;
        public override int GetHashCode() => (Text ?? "").GetHashCode() ^ (Locale ?? "").GetHashCode();
        public static bool operator ==(LocalizedText a, LocalizedText b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(LocalizedText a, LocalizedText b) => !(a == b);
        public static implicit operator LocalizedText(string text) => new LocalizedText(text);
    }

    public class LocalizedTextCollection : List<LocalizedText>
    {
        public LocalizedTextCollection() { }
        public LocalizedTextCollection(IEnumerable<LocalizedText> items) : base(items) { }
    }

    /// <summary>A 32-bit status: severity in the top two bits, sub code in bits 16-29, flag bits below.</summary>
    public struct StatusCode : IComparable, IFormattable, IEquatable<StatusCode>
    {
        private uint m_code;
        public StatusCode(uint code) { m_code = code; }
        public StatusCode(StatusCode code) { m_code = code.m_code; }
        public StatusCode(Exception e, uint defaultCode) { m_code = e is ServiceResultException sre ? sre.StatusCode : defaultCode; }
        public uint Code { get => m_code; set => m_code = value; }
        public uint CodeBits => m_code & 0xFFFF0000;
        public uint FlagBits => m_code & 0x0000FFFF;
        public uint SubCode => m_code & 0x0FFF0000;
        public bool Overflow => (m_code & 0x0080) != 0;
        public LimitBits LimitBits { get => (LimitBits)(m_code & 0x0300); set => m_code = (m_code & ~0x0300u) | ((uint)value & 0x0300); }
        public StatusCode SetFlagBits(uint bits) { m_code = (m_code & 0xFFFF0000) | (bits & 0xFFFF); return this; }
        public StatusCode SetCodeBits(uint bits) { m_code = (bits & 0xFFFF0000) | (m_code & 0xFFFF); return this; }
        public StatusCode SetLimitBits(LimitBits bits) { m_code = (m_code & ~0x0300u) | ((uint)bits & 0x0300); return this; }
        public StatusCode SetOverflow(bool value) { m_code = value ? m_code | 0x0480 : m_code & ~0x0480u; return this; }
        public AggregateBits AggregateBits { get => (AggregateBits)(m_code & 0x001F); set => m_code = (m_code & ~0x001Fu) | ((uint)value & 0x1F); }
        public static bool IsGood(StatusCode code) => (code.m_code & 0xC0000000) == 0;
        public static bool IsNotGood(StatusCode code) => (code.m_code & 0xC0000000) != 0;
        public static bool IsUncertain(StatusCode code) => (code.m_code & 0xC0000000) == 0x40000000;
        public static bool IsNotUncertain(StatusCode code) => (code.m_code & 0xC0000000) != 0x40000000;
        public static bool IsBad(StatusCode code) => (code.m_code & 0x80000000) != 0;
        public static bool IsNotBad(StatusCode code) => (code.m_code & 0x80000000) == 0;
        public static StatusCode Good => new StatusCode(StatusCodes.Good);
        public static StatusCode Bad => new StatusCode(StatusCodes.Bad);
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            string name = StatusCodes.GetBrowseName(m_code & 0xFFFF0000);
            if (string.IsNullOrEmpty(name)) name = string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", m_code & 0xFFFF0000);
            return (m_code & 0xFFFF) != 0 ? string.Format(CultureInfo.InvariantCulture, "{0} [{1:X4}]", name, m_code & 0xFFFF) : name;
        }
        public static string LookupSymbolicId(uint code) => StatusCodes.GetBrowseName(code & 0xFFFF0000);
        public int CompareTo(object obj) => obj is StatusCode s ? m_code.CompareTo(s.m_code) : obj is uint u ? m_code.CompareTo(u) : -1;
        public bool Equals(StatusCode other) => other.m_code == m_code;
        public override bool Equals(object obj) => obj is StatusCode s ? s.m_code == m_code : obj is uint u && u == m_code;
        public override int GetHashCode() => m_code.GetHashCode();
        public static bool operator ==(StatusCode a, StatusCode b) => a.m_code == b.m_code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.m_code != b.m_code;
        public static bool operator ==(StatusCode a, uint b) => a.m_code == b;
        public static bool operator !=(StatusCode a, uint b) => a.m_code != b;
        public static implicit operator StatusCode(uint code) => new StatusCode(code);
        public static explicit operator uint(StatusCode code) => code.m_code;
    }

    public enum LimitBits { None = 0, Low = 0x100, High = 0x200, Constant = 0x300 }

    [Flags]
    public enum AggregateBits { Raw = 0, Calculated = 1, Interpolated = 2, DataSourceMask = 3, Partial = 4, ExtraData = 8, MultipleValues = 16 }

    public class StatusCodeCollection : List<StatusCode>
    {
        public StatusCodeCollection() { }
        public StatusCodeCollection(int capacity) : base(capacity) { }
        public StatusCodeCollection(IEnumerable<StatusCode> items) : base(items) { }
    }

    /// <summary>Describes the type of a value: its built-in type and its rank (-1 scalar, 1 array).</summary>
    public class TypeInfo
    {
        public static readonly TypeInfo Unknown = new TypeInfo();
        public TypeInfo() { BuiltInType = BuiltInType.Null; ValueRank = ValueRanks.Any; }
        public TypeInfo(BuiltInType builtInType, int valueRank) { BuiltInType = builtInType; ValueRank = valueRank; }
        public BuiltInType BuiltInType { get; }
        public int ValueRank { get; }
        public override string ToString() => BuiltInType + (ValueRank >= 0 ? "[]" : "");

        public static class Scalars
        {
            public static readonly TypeInfo Boolean = new TypeInfo(BuiltInType.Boolean, ValueRanks.Scalar);
            public static readonly TypeInfo Int32 = new TypeInfo(BuiltInType.Int32, ValueRanks.Scalar);
            public static readonly TypeInfo UInt32 = new TypeInfo(BuiltInType.UInt32, ValueRanks.Scalar);
            public static readonly TypeInfo Double = new TypeInfo(BuiltInType.Double, ValueRanks.Scalar);
            public static readonly TypeInfo String = new TypeInfo(BuiltInType.String, ValueRanks.Scalar);
            public static readonly TypeInfo DateTime = new TypeInfo(BuiltInType.DateTime, ValueRanks.Scalar);
            public static readonly TypeInfo Variant = new TypeInfo(BuiltInType.Variant, ValueRanks.Scalar);
        }

        private static BuiltInType FromSystemType(Type type)
        {
            if (type == null) return BuiltInType.Null;
            if (type.IsEnum) return BuiltInType.Enumeration;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return BuiltInType.Boolean;
                case TypeCode.SByte: return BuiltInType.SByte;
                case TypeCode.Byte: return BuiltInType.Byte;
                case TypeCode.Int16: return BuiltInType.Int16;
                case TypeCode.UInt16: return BuiltInType.UInt16;
                case TypeCode.Int32: return BuiltInType.Int32;
                case TypeCode.UInt32: return BuiltInType.UInt32;
                case TypeCode.Int64: return BuiltInType.Int64;
                case TypeCode.UInt64: return BuiltInType.UInt64;
                case TypeCode.Single: return BuiltInType.Float;
                case TypeCode.Double: return BuiltInType.Double;
                case TypeCode.Decimal: return BuiltInType.Double;
                case TypeCode.String: return BuiltInType.String;
                case TypeCode.Char: return BuiltInType.String;
                case TypeCode.DateTime: return BuiltInType.DateTime;
            }
            if (type == typeof(Guid) || type == typeof(Uuid)) return BuiltInType.Guid;
            if (type == typeof(byte[])) return BuiltInType.ByteString;
            if (type == typeof(XmlElement)) return BuiltInType.XmlElement;
            if (type == typeof(NodeId)) return BuiltInType.NodeId;
            if (type == typeof(ExpandedNodeId)) return BuiltInType.ExpandedNodeId;
            if (type == typeof(StatusCode)) return BuiltInType.StatusCode;
            if (type == typeof(QualifiedName)) return BuiltInType.QualifiedName;
            if (type == typeof(LocalizedText)) return BuiltInType.LocalizedText;
            if (type == typeof(ExtensionObject) || typeof(IEncodeable).IsAssignableFrom(type)) return BuiltInType.ExtensionObject;
            if (type == typeof(DataValue)) return BuiltInType.DataValue;
            if (type == typeof(Variant) || type == typeof(object)) return BuiltInType.Variant;
            if (type == typeof(DiagnosticInfo)) return BuiltInType.DiagnosticInfo;
            return BuiltInType.Null;
        }

        public static TypeInfo Construct(Type type)
        {
            if (type == null) return Unknown;
            if (type.IsArray && type != typeof(byte[])) return new TypeInfo(FromSystemType(type.GetElementType()), ValueRanks.OneDimension);
            if (type != typeof(string) && typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
                return new TypeInfo(FromSystemType(type.GetGenericArguments()[0]), ValueRanks.OneDimension);
            return new TypeInfo(FromSystemType(type), ValueRanks.Scalar);
        }

        public static TypeInfo Construct(object value) => value == null ? Unknown : value is Variant v ? v.TypeInfo ?? Construct(v.Value) : Construct(value.GetType());

        public static NodeId GetDataTypeId(BuiltInType type)
        {
            if (type == BuiltInType.Null) return NodeId.Null;
            if (type == BuiltInType.Variant) return DataTypeIds.BaseDataType;
            if (type == BuiltInType.ExtensionObject) return DataTypeIds.Structure;
            return new NodeId((uint)type);
        }
        public static NodeId GetDataTypeId(Type type) => GetDataTypeId(Construct(type).BuiltInType);
        public static NodeId GetDataTypeId(object value) => value is Type t ? GetDataTypeId(t) : GetDataTypeId(Construct(value).BuiltInType);
        public static NodeId GetDataTypeId(TypeInfo typeInfo) => GetDataTypeId(typeInfo?.BuiltInType ?? BuiltInType.Null);
        public static int GetValueRank(object value) => Construct(value).ValueRank;
        public static int GetValueRank(Type type) => Construct(type).ValueRank;
        public static BuiltInType GetBuiltInType(NodeId datatypeId)
        {
            if (datatypeId == null || datatypeId.NamespaceIndex != 0 || datatypeId.IdType != IdType.Numeric) return BuiltInType.Null;
            uint id = (uint)datatypeId.Identifier;
            if (id <= (uint)BuiltInType.Enumeration) return (BuiltInType)id;
            if (id == DataTypes.Structure) return BuiltInType.ExtensionObject;
            if (id == DataTypes.BaseDataType) return BuiltInType.Variant;
            if (id == DataTypes.UtcTime) return BuiltInType.DateTime;
            if (id == DataTypes.Duration) return BuiltInType.Double;
            return BuiltInType.Null;
        }
        public static Type GetSystemType(BuiltInType builtInType, int valueRank)
        {
            Type t;
            switch (builtInType)
            {
                case BuiltInType.Boolean: t = typeof(bool); break;
                case BuiltInType.SByte: t = typeof(sbyte); break;
                case BuiltInType.Byte: t = typeof(byte); break;
                case BuiltInType.Int16: t = typeof(short); break;
                case BuiltInType.UInt16: t = typeof(ushort); break;
                case BuiltInType.Int32: case BuiltInType.Enumeration: t = typeof(int); break;
                case BuiltInType.UInt32: t = typeof(uint); break;
                case BuiltInType.Int64: t = typeof(long); break;
                case BuiltInType.UInt64: t = typeof(ulong); break;
                case BuiltInType.Float: t = typeof(float); break;
                case BuiltInType.Double: t = typeof(double); break;
                case BuiltInType.String: t = typeof(string); break;
                case BuiltInType.DateTime: t = typeof(DateTime); break;
                case BuiltInType.Guid: t = typeof(Uuid); break;
                case BuiltInType.ByteString: t = typeof(byte[]); break;
                case BuiltInType.XmlElement: t = typeof(XmlElement); break;
                case BuiltInType.NodeId: t = typeof(NodeId); break;
                case BuiltInType.ExpandedNodeId: t = typeof(ExpandedNodeId); break;
                case BuiltInType.StatusCode: t = typeof(StatusCode); break;
                case BuiltInType.QualifiedName: t = typeof(QualifiedName); break;
                case BuiltInType.LocalizedText: t = typeof(LocalizedText); break;
                case BuiltInType.ExtensionObject: t = typeof(ExtensionObject); break;
                case BuiltInType.DataValue: t = typeof(DataValue); break;
                case BuiltInType.DiagnosticInfo: t = typeof(DiagnosticInfo); break;
                case BuiltInType.Variant: t = typeof(Variant); break;
                default: t = typeof(object); break;
            }
            return valueRank >= 1 ? t.MakeArrayType() : t;
        }
        public static Type GetSystemType(NodeId datatypeId, IEncodeableFactory factory)
        {
            BuiltInType b = GetBuiltInType(datatypeId);
            return b == BuiltInType.Null ? null : GetSystemType(b, ValueRanks.Scalar);
        }
        public static Type GetSystemType(ExpandedNodeId datatypeId, IEncodeableFactory factory) => GetSystemType(datatypeId?.InnerNodeId, factory);
        public static object GetDefaultValue(BuiltInType type)
        {
            Type t = GetSystemType(type, ValueRanks.Scalar);
            if (t == typeof(string)) return null;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
        public static object GetDefaultValue(NodeId dataType, int valueRank) => valueRank >= 0 ? null : GetDefaultValue(GetBuiltInType(dataType));
    }

    /// <summary>Holds any value of a built-in type, or an array of them.</summary>
    public struct Variant : IFormattable, IEquatable<Variant>
    {
        private object m_value;
        private TypeInfo m_typeInfo;
        public static readonly Variant Null = new Variant();
        public Variant(object value) { m_value = value is Variant v ? v.m_value : value; m_typeInfo = value == null ? null : TypeInfo.Construct(m_value); }
        public Variant(object value, TypeInfo typeInfo) { m_value = value; m_typeInfo = typeInfo; }
        public Variant(Variant value) { m_value = value.m_value; m_typeInfo = value.m_typeInfo; }
        public object Value { get => m_value; set { m_value = value; m_typeInfo = TypeInfo.Construct(value); } }
        public TypeInfo TypeInfo => m_typeInfo;
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (m_value == null) return "(null)";
            if (m_value is Array a && !(m_value is byte[]))
            {
                List<string> parts = new List<string>();
                foreach (object o in a) parts.Add(Convert.ToString(o, CultureInfo.InvariantCulture));
                return "{" + string.Join("|", parts) + "}";
            }
            if (m_value is IFormattable f) return f.ToString(format, formatProvider ?? CultureInfo.InvariantCulture);
            return m_value.ToString();
        }
        public bool Equals(Variant other) => Utils.IsEqual(m_value, other.m_value);
        public override bool Equals(object obj) => obj is Variant v ? Equals(v) : Utils.IsEqual(m_value, obj);
        public override int GetHashCode() => m_value?.GetHashCode() ?? 0;
        public static bool operator ==(Variant a, Variant b) => a.Equals(b);
        public static bool operator !=(Variant a, Variant b) => !a.Equals(b);
        public static implicit operator Variant(bool v) => new Variant((object)v);
        public static implicit operator Variant(int v) => new Variant((object)v);
        public static implicit operator Variant(short v) => new Variant((object)v);
        public static implicit operator Variant(ushort v) => new Variant((object)v);
        public static implicit operator Variant(byte v) => new Variant((object)v);
        public static implicit operator Variant(sbyte v) => new Variant((object)v);
        public static implicit operator Variant(ulong v) => new Variant((object)v);
        public static implicit operator Variant(uint v) => new Variant((object)v);
        public static implicit operator Variant(long v) => new Variant((object)v);
        public static implicit operator Variant(double v) => new Variant((object)v);
        public static implicit operator Variant(float v) => new Variant((object)v);
        public static implicit operator Variant(string v) => new Variant((object)v);
        public static implicit operator Variant(DateTime v) => new Variant((object)v);
        public static implicit operator Variant(NodeId v) => new Variant((object)v);
        public static implicit operator Variant(LocalizedText v) => new Variant((object)v);
        public static implicit operator Variant(QualifiedName v) => new Variant((object)v);
        public static implicit operator Variant(StatusCode v) => new Variant((object)v);
        public static implicit operator Variant(byte[] v) => new Variant((object)v);
    }

    public class VariantCollection : List<Variant>
    {
        public VariantCollection() { }
        public VariantCollection(int capacity) : base(capacity) { }
        public VariantCollection(IEnumerable<Variant> items) : base(items) { }
    }

    /// <summary>A value with its status and source/server timestamps.</summary>
    public class DataValue : IFormattable
    {
        private Variant m_value;
        public DataValue() { }
        public DataValue(Variant value) { m_value = value; }
        public DataValue(Variant value, StatusCode statusCode) { m_value = value; StatusCode = statusCode; }
        public DataValue(Variant value, StatusCode statusCode, DateTime sourceTimestamp) : this(value, statusCode) { SourceTimestamp = sourceTimestamp; }
        public DataValue(Variant value, StatusCode statusCode, DateTime sourceTimestamp, DateTime serverTimestamp) : this(value, statusCode, sourceTimestamp) { ServerTimestamp = serverTimestamp; }
        public DataValue(StatusCode statusCode) { StatusCode = statusCode; }
        public DataValue(StatusCode statusCode, DateTime serverTimestamp) { StatusCode = statusCode; ServerTimestamp = serverTimestamp; }
        public DataValue(DataValue value)
        {
            if (value == null) return;
            m_value = value.m_value; StatusCode = value.StatusCode; SourceTimestamp = value.SourceTimestamp; ServerTimestamp = value.ServerTimestamp;
            SourcePicoseconds = value.SourcePicoseconds; ServerPicoseconds = value.ServerPicoseconds;
        }
        public object Value { get => m_value.Value; set => m_value.Value = value; }
        public Variant WrappedValue { get => m_value; set => m_value = value; }
        public StatusCode StatusCode { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public ushort SourcePicoseconds { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public ushort ServerPicoseconds { get; set; }
        public static bool IsGood(DataValue value) => value != null && StatusCode.IsGood(value.StatusCode);
        public static bool IsBad(DataValue value) => value == null || StatusCode.IsBad(value.StatusCode);
        public static bool IsNotBad(DataValue value) => value != null && StatusCode.IsNotBad(value.StatusCode);
        public static bool IsUncertain(DataValue value) => value != null && StatusCode.IsUncertain(value.StatusCode);
        public T GetValue<T>(T defaultValue)
        {
            if (StatusCode.IsBad(StatusCode)) return defaultValue;
            if (Value is T t) return t;
            if (Value is ExtensionObject e && e.Body is T b) return b;
            return defaultValue;
        }
        public object GetValue(Type expectedType)
        {
            object v = Value is ExtensionObject e ? e.Body : Value;
            if (expectedType != null && v != null && !expectedType.IsInstanceOfType(v))
                throw new ServiceResultException(StatusCodes.BadTypeMismatch, "Value " + v.GetType() + " is not of type " + expectedType);
            return v;
        }
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) => m_value.ToString(format, formatProvider);
        public override bool Equals(object obj)
            => obj is DataValue d && d.m_value == m_value && d.StatusCode == StatusCode && d.SourceTimestamp == SourceTimestamp && d.ServerTimestamp == ServerTimestamp;
        public override int GetHashCode() => m_value.GetHashCode() ^ StatusCode.GetHashCode();
    }

    public class DataValueCollection : List<DataValue>
    {
        public DataValueCollection() { }
        public DataValueCollection(int capacity) : base(capacity) { }
        public DataValueCollection(IEnumerable<DataValue> items) : base(items) { }
    }

    public enum ExtensionObjectEncoding { None = 0, Binary = 1, Xml = 2, EncodeableObject = 3, Json = 4 }

    /// <summary>Wraps a structured value (an IEncodeable or its encoded body) with the id of its type.</summary>
    public class ExtensionObject : IFormattable
    {
        public static readonly ExtensionObject Null = new ExtensionObject();
        public ExtensionObject() { TypeId = ExpandedNodeId.Null; }
        public ExtensionObject(object body) { Body = body; TypeId = body is IEncodeable e ? e.TypeId : ExpandedNodeId.Null; }
        public ExtensionObject(ExpandedNodeId typeId) { TypeId = typeId; }
        public ExtensionObject(ExpandedNodeId typeId, object body) { TypeId = typeId; Body = body; }
        public ExtensionObject(ExtensionObject value) { if (value != null) { TypeId = value.TypeId; Body = value.Body; } }
        public ExpandedNodeId TypeId { get; set; }
        public object Body { get; set; }
        public ExtensionObjectEncoding Encoding
            => Body == null ? ExtensionObjectEncoding.None : Body is IEncodeable ? ExtensionObjectEncoding.EncodeableObject : Body is byte[] ? ExtensionObjectEncoding.Binary : Body is XmlElement ? ExtensionObjectEncoding.Xml : ExtensionObjectEncoding.Json;
        public static bool IsNull(ExtensionObject value) => value == null || value.Body == null;
        public static object ToEncodeable(ExtensionObject value) => value?.Body as IEncodeable;
        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) => Body?.ToString() ?? string.Empty;
        public override bool Equals(object obj) => obj is ExtensionObject e && Utils.IsEqual(TypeId, e.TypeId) && Utils.IsEqual(Body, e.Body);
        public override int GetHashCode() => Body?.GetHashCode() ?? 0;
    }

    public class ExtensionObjectCollection : List<ExtensionObject>
    {
        public ExtensionObjectCollection() { }
        public ExtensionObjectCollection(int capacity) : base(capacity) { }
        public ExtensionObjectCollection(IEnumerable<ExtensionObject> items) : base(items) { }
    }

    public class DiagnosticInfo
    {
        public DiagnosticInfo() { SymbolicId = NamespaceUri = Locale = LocalizedText = -1; }
        public DiagnosticInfo(ServiceResult result, DiagnosticsMasks masks, bool serviceLevel, StringTable stringTable) : this()
        {
            if (result == null) return;
            AdditionalInfo = result.AdditionalInfo;
            InnerStatusCode = result.InnerResult?.StatusCode ?? StatusCodes.Good;
        }
        public int SymbolicId { get; set; }
        public int NamespaceUri { get; set; }
        public int Locale { get; set; }
        public int LocalizedText { get; set; }
        public string AdditionalInfo { get; set; }
        public StatusCode InnerStatusCode { get; set; }
        public DiagnosticInfo InnerDiagnosticInfo { get; set; }
        public bool IsNullDiagnosticInfo => SymbolicId == -1 && LocalizedText == -1 && AdditionalInfo == null && InnerDiagnosticInfo == null;
    }

    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
        public DiagnosticInfoCollection() { }
        public DiagnosticInfoCollection(int capacity) : base(capacity) { }
        public DiagnosticInfoCollection(IEnumerable<DiagnosticInfo> items) : base(items) { }
    }

    [Flags]
    public enum DiagnosticsMasks
    {
        None = 0, ServiceSymbolicId = 1, ServiceLocalizedText = 2, ServiceAdditionalInfo = 4, ServiceInnerStatusCode = 8,
        ServiceInnerDiagnostics = 16, ServiceSymbolicIdAndText = 3, ServiceNoInnerStatus = 7, All = 0x3FF,
        OperationSymbolicId = 32, OperationLocalizedText = 64, OperationAdditionalInfo = 128, OperationInnerStatusCode = 256,
        OperationInnerDiagnostics = 512, OperationSymbolicIdAndText = 96, OperationAll = 0x3E0, SymbolicId = 33, SymbolicIdAndText = 99
    }

    /// <summary>A structured value that knows the ids of its type and encodings.</summary>
    public interface IEncodeable
    {
        ExpandedNodeId TypeId { get; }
        ExpandedNodeId BinaryEncodingId { get; }
        ExpandedNodeId XmlEncodingId { get; }
        void Encode(IEncoder encoder);
        void Decode(IDecoder decoder);
        bool IsEqual(IEncodeable encodeable);
    }
    public interface IEncoder { }
    public interface IDecoder { }
    public interface IEncodeableFactory { }

    /// <summary>Maps encodeable type ids to system types.</summary>
    public class EncodeableFactory : IEncodeableFactory
    {
        private readonly Dictionary<ExpandedNodeId, Type> m_types = new Dictionary<ExpandedNodeId, Type>();
        public static EncodeableFactory GlobalFactory { get; } = new EncodeableFactory();
        public void AddEncodeableType(Type systemType)
        {
            if (systemType == null || !typeof(IEncodeable).IsAssignableFrom(systemType) || systemType.IsAbstract) return;
            IEncodeable instance = Activator.CreateInstance(systemType) as IEncodeable;
            if (instance == null) return;
            lock (m_types)
            {
                if (!ExpandedNodeId.IsNullNodeId(instance.TypeId)) m_types[instance.TypeId] = systemType;
                if (!ExpandedNodeId.IsNullNodeId(instance.BinaryEncodingId)) m_types[instance.BinaryEncodingId] = systemType;
                if (!ExpandedNodeId.IsNullNodeId(instance.XmlEncodingId)) m_types[instance.XmlEncodingId] = systemType;
            }
        }
        public void AddEncodeableTypes(System.Reflection.Assembly assembly)
        {
            foreach (Type t in assembly.GetExportedTypes()) AddEncodeableType(t);
        }
        public Type GetSystemType(ExpandedNodeId typeId) { lock (m_types) return typeId != null && m_types.TryGetValue(typeId, out Type t) ? t : null; }
    }
}
