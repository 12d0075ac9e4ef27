// Stands in for the OPC UA .NET stack: node identifiers (NodeId, ExpandedNodeId) with parsing and formatting in the
// standard text form ("ns=2;s=Name", "i=85", "nsu=uri;g=...", "svr=1;ns=2;i=5").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Opc.Ua
{
    public enum IdType { Numeric = 0, String = 1, Guid = 2, Opaque = 3 }

    public class NodeId : IComparable, IFormattable, IEquatable<NodeId>
    {
        private ushort m_namespaceIndex;
        private IdType m_identifierType;
        private object m_identifier;

        public static readonly NodeId Null = new NodeId();

        public NodeId() { m_identifierType = IdType.Numeric; m_identifier = (uint)0; }
        public NodeId(uint value) : this(value, 0) { }
        public NodeId(uint value, ushort namespaceIndex) { m_namespaceIndex = namespaceIndex; m_identifierType = IdType.Numeric; m_identifier = value; }
        public NodeId(string value, ushort namespaceIndex) { m_namespaceIndex = namespaceIndex; m_identifierType = IdType.String; m_identifier = value; }
        public NodeId(Guid value) : this(value, 0) { }
        public NodeId(Guid value, ushort namespaceIndex) { m_namespaceIndex = namespaceIndex; m_identifierType = IdType.Guid; m_identifier = value; }
        public NodeId(byte[] value) : this(value, 0) { }
        public NodeId(byte[] value, ushort namespaceIndex) { m_namespaceIndex = namespaceIndex; m_identifierType = IdType.Opaque; m_identifier = value != null ? (byte[])value.Clone() : null; }
        public NodeId(string text)
        {
            NodeId id = Parse(text);
            m_namespaceIndex = id.m_namespaceIndex; m_identifierType = id.m_identifierType; m_identifier = id.m_identifier;
        }
        public NodeId(object value, ushort namespaceIndex)
        {
            m_namespaceIndex = namespaceIndex;
            switch (value)
            {
                case uint u: m_identifierType = IdType.Numeric; m_identifier = u; break;
                case int i: m_identifierType = IdType.Numeric; m_identifier = (uint)i; break;
                case string s: m_identifierType = IdType.String; m_identifier = s; break;
                case Guid g: m_identifierType = IdType.Guid; m_identifier = g; break;
                case Uuid g: m_identifierType = IdType.Guid; m_identifier = (Guid)g; break;
                case byte[] b: m_identifierType = IdType.Opaque; m_identifier = b; break;
                case null: m_identifierType = IdType.Numeric; m_identifier = (uint)0; break;
                default: throw new ArgumentException("Identifier type not supported: " + value.GetType(), nameof(value));
            }
        }
        public NodeId(NodeId value)
        {
            if (value == null) { m_identifier = (uint)0; return; }
            m_namespaceIndex = value.m_namespaceIndex; m_identifierType = value.m_identifierType; m_identifier = value.m_identifier;
        }

        public ushort NamespaceIndex => m_namespaceIndex;
        public IdType IdType => m_identifierType;
        public object Identifier => m_identifier;

        public bool IsNullNodeId
        {
            get
            {
                if (m_namespaceIndex != 0) return false;
                switch (m_identifierType)
                {
                    case IdType.Numeric: return m_identifier == null || (uint)m_identifier == 0;
                    case IdType.String: return string.IsNullOrEmpty((string)m_identifier);
                    case IdType.Guid: return m_identifier == null || (Guid)m_identifier == Guid.Empty;
                    default: return m_identifier == null || ((byte[])m_identifier).Length == 0;
                }
            }
        }

        public static bool IsNull(NodeId nodeId) => nodeId == null || nodeId.IsNullNodeId;
        public static bool IsNull(ExpandedNodeId nodeId) => nodeId == null || nodeId.IsNull;

        public static NodeId Create(object identifier, string namespaceUri, NamespaceTable namespaceTable)
        {
            int index = namespaceTable != null ? namespaceTable.GetIndex(namespaceUri) : -1;
            if (index < 0) throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Namespace not registered: " + namespaceUri);
            return new NodeId(identifier, (ushort)index);
        }

        public static NodeId Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return Null;
            ushort ns = 0;
            string rest = text.Trim();
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semi = rest.IndexOf(';');
                if (semi < 0) throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid NodeId: " + text);
                ns = ushort.Parse(rest.Substring(3, semi - 3), CultureInfo.InvariantCulture);
                rest = rest.Substring(semi + 1);
            }
            if (rest.Length < 2 || rest[1] != '=') throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid NodeId: " + text);
            string id = rest.Substring(2);
            switch (rest[0])
            {
                case 'i': return new NodeId(uint.Parse(id, CultureInfo.InvariantCulture), ns);
                case 's': return new NodeId(id, ns);
                case 'g': return new NodeId(new Guid(id), ns);
                case 'b': return new NodeId(Convert.FromBase64String(id), ns);
            }
            throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid NodeId: " + text);
        }

        public static bool TryParse(string text, out NodeId value)
        {
            try { value = Parse(text); return true; } catch (Exception) { value = null; return false; }
        }

        public static NodeId ToNodeId(ExpandedNodeId id, NamespaceTable table) => ExpandedNodeId.ToNodeId(id, table);

        internal string FormatIdentifier()
        {
            switch (m_identifierType)
            {
                case IdType.Numeric: return "i=" + ((uint)m_identifier).ToString(CultureInfo.InvariantCulture);
                case IdType.String: return "s=" + (string)m_identifier;
                case IdType.Guid: return "g=" + ((Guid)m_identifier).ToString();
                default: return "b=" + (m_identifier == null ? "" : Convert.ToBase64String((byte[])m_identifier));
            }
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
            => (m_namespaceIndex != 0 ? "ns=" + m_namespaceIndex.ToString(CultureInfo.InvariantCulture) + ";" : "") + FormatIdentifier();
        public string Format() => ToString();

        public bool Equals(NodeId other)
        {
            if (ReferenceEquals(other, null)) return IsNullNodeId;
            if (ReferenceEquals(this, other)) return true;
            if (IsNullNodeId && other.IsNullNodeId) return true;
            if (m_namespaceIndex != other.m_namespaceIndex || m_identifierType != other.m_identifierType) return false;
            if (m_identifierType == IdType.Opaque)
            {
                byte[] a = (byte[])m_identifier, b = (byte[])other.m_identifier;
                if (a == null || b == null) return a == b;
                if (a.Length != b.Length) return false;
                for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
                return true;
            }
            return Equals(m_identifier, other.m_identifier);
        }

        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case null: return IsNullNodeId;
                case NodeId n: return Equals(n);
                case ExpandedNodeId e: return e.NamespaceUri == null && e.ServerIndex == 0 && Equals(e.InnerNodeId);
                case uint u: return m_namespaceIndex == 0 && m_identifierType == IdType.Numeric && (uint)m_identifier == u;
                case string s: return ToString() == s;
            }
            return false;
        }

        public override int GetHashCode()
        {
            if (IsNullNodeId) return 0;
            int h = m_namespaceIndex * 397 ^ (int)m_identifierType;
            if (m_identifierType == IdType.Opaque)
            {
                foreach (byte b in (byte[])m_identifier) h = h * 31 + b;
                return h;
            }
            return h ^ (m_identifier?.GetHashCode() ?? 0);
        }

        public int CompareTo(object obj)
        {
            NodeId other = obj as NodeId ?? (obj is ExpandedNodeId e ? e.InnerNodeId : null);
            if (other == null) return IsNullNodeId ? 0 : 1;
            if (m_namespaceIndex != other.m_namespaceIndex) return m_namespaceIndex.CompareTo(other.m_namespaceIndex);
            if (m_identifierType != other.m_identifierType) return m_identifierType.CompareTo(other.m_identifierType);
            if (m_identifierType == IdType.Numeric) return ((uint)m_identifier).CompareTo((uint)other.m_identifier);
            return string.CompareOrdinal(FormatIdentifier(), other.FormatIdentifier());
        }

        public static bool operator ==(NodeId a, object b) => ReferenceEquals(a, null) ? (b == null || (b is NodeId n && n.IsNullNodeId)) : a.Equals(b);
        public static bool operator !=(NodeId a, object b) => !(a == b);

        public static implicit operator NodeId(uint value) => new NodeId(value);
        public static implicit operator NodeId(Guid value) => new NodeId(value);
        public static implicit operator NodeId(byte[] value) => new NodeId(value);
        public static implicit operator NodeId(string text) => Parse(text);
    }

    public class ExpandedNodeId : IComparable, IFormattable, IEquatable<ExpandedNodeId>
    {
        private NodeId m_nodeId;
        private string m_namespaceUri;
        private uint m_serverIndex;

        public static readonly ExpandedNodeId Null = new ExpandedNodeId();

        public ExpandedNodeId() { m_nodeId = NodeId.Null; }
        public ExpandedNodeId(NodeId nodeId) { m_nodeId = nodeId ?? NodeId.Null; }
        public ExpandedNodeId(NodeId nodeId, string namespaceUri) : this(nodeId, namespaceUri, 0) { }
        public ExpandedNodeId(NodeId nodeId, string namespaceUri, uint serverIndex)
        {
            m_nodeId = nodeId ?? NodeId.Null;
            m_serverIndex = serverIndex;
            if (!string.IsNullOrEmpty(namespaceUri)) { m_namespaceUri = namespaceUri; m_nodeId = new NodeId(m_nodeId.Identifier, 0); }
        }
        public ExpandedNodeId(ExpandedNodeId value)
        {
            if (value == null) { m_nodeId = NodeId.Null; return; }
            m_nodeId = value.m_nodeId; m_namespaceUri = value.m_namespaceUri; m_serverIndex = value.m_serverIndex;
        }
        public ExpandedNodeId(uint value) : this(new NodeId(value)) { }
        public ExpandedNodeId(uint value, ushort namespaceIndex) : this(new NodeId(value, namespaceIndex)) { }
        public ExpandedNodeId(string value, ushort namespaceIndex) : this(new NodeId(value, namespaceIndex)) { }
        public ExpandedNodeId(object identifier, ushort namespaceIndex, string namespaceUri, uint serverIndex) : this(new NodeId(identifier, namespaceIndex), namespaceUri, serverIndex) { }
        public ExpandedNodeId(string text) { ExpandedNodeId e = Parse(text); m_nodeId = e.m_nodeId; m_namespaceUri = e.m_namespaceUri; m_serverIndex = e.m_serverIndex; }

        public NodeId InnerNodeId => m_nodeId;
        public ushort NamespaceIndex => m_nodeId.NamespaceIndex;
        public IdType IdType => m_nodeId.IdType;
        public object Identifier => m_nodeId.Identifier;
        public string NamespaceUri => m_namespaceUri;
        public uint ServerIndex => m_serverIndex;
        public bool IsAbsolute => m_namespaceUri != null || m_serverIndex > 0;
        public bool IsNull => m_namespaceUri == null && m_serverIndex == 0 && m_nodeId.IsNullNodeId;

        public static bool IsNullNodeId(ExpandedNodeId id) => id == null || id.IsNull;

        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            if (nodeId == null) return null;
            if (nodeId.m_serverIndex != 0) return null;
            if (nodeId.m_namespaceUri == null) return nodeId.m_nodeId;
            int index = namespaceTable != null ? namespaceTable.GetIndex(nodeId.m_namespaceUri) : -1;
            if (index < 0) return null;
            return new NodeId(nodeId.m_nodeId.Identifier, (ushort)index);
        }

        public static ExpandedNodeId Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return Null;
            uint svr = 0; string uri = null; string rest = text.Trim();
            if (rest.StartsWith("svr=", StringComparison.Ordinal))
            {
                int semi = rest.IndexOf(';');
                svr = uint.Parse(rest.Substring(4, semi - 4), CultureInfo.InvariantCulture);
                rest = rest.Substring(semi + 1);
            }
            if (rest.StartsWith("nsu=", StringComparison.Ordinal))
            {
                int semi = rest.IndexOf(';');
                uri = Uri.UnescapeDataString(rest.Substring(4, semi - 4));
                rest = rest.Substring(semi + 1);
            }
            return new ExpandedNodeId(NodeId.Parse(rest), uri, svr);
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            StringBuilder sb = new StringBuilder();
            if (m_serverIndex != 0) sb.Append("svr=").Append(m_serverIndex.ToString(CultureInfo.InvariantCulture)).Append(';');
            if (m_namespaceUri != null) sb.Append("nsu=").Append(m_namespaceUri.Replace("%", "%25").Replace(";", "%3b")).Append(';').Append(m_nodeId.FormatIdentifier());
            else sb.Append(m_nodeId.ToString());
            return sb.ToString();
        }

        public bool Equals(ExpandedNodeId other)
        {
            if (ReferenceEquals(other, null)) return IsNull;
            return m_serverIndex == other.m_serverIndex && m_namespaceUri == other.m_namespaceUri && m_nodeId.Equals(other.m_nodeId);
        }
        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case null: return IsNull;
                case ExpandedNodeId e: return Equals(e);
                case NodeId n: return m_namespaceUri == null && m_serverIndex == 0 && m_nodeId.Equals(n);
            }
            return false;
        }
        public override int GetHashCode() => IsNull ? 0 : m_nodeId.GetHashCode() ^ (m_namespaceUri?.GetHashCode() ?? 0) ^ (int)m_serverIndex;
        public int CompareTo(object obj)
        {
            ExpandedNodeId other = obj as ExpandedNodeId ?? (obj is NodeId n ? new ExpandedNodeId(n) : null);
            if (other == null) return IsNull ? 0 : 1;
            if (m_serverIndex != other.m_serverIndex) return m_serverIndex.CompareTo(other.m_serverIndex);
            int c = string.CompareOrdinal(m_namespaceUri, other.m_namespaceUri);
            return c != 0 ? c : m_nodeId.CompareTo(other.m_nodeId);
        }

        public static bool operator ==(ExpandedNodeId a, object b) => ReferenceEquals(a, null) ? (b == null || (b is ExpandedNodeId e && e.IsNull)) : a.Equals(b);
        public static bool operator !=(ExpandedNodeId a, object b) => !(a == b);

        public static implicit operator ExpandedNodeId(NodeId nodeId) => nodeId == null ? null : new ExpandedNodeId(nodeId);
        public static explicit operator NodeId(ExpandedNodeId value)
        {
            if (value == null) return null;
            if (value.IsAbsolute) throw new InvalidCastException("Cannot cast an absolute ExpandedNodeId to a NodeId. Use ToNodeId instead.");
            return value.m_nodeId;
        }
        public static implicit operator ExpandedNodeId(uint value) => new ExpandedNodeId(new NodeId(value));
        public static implicit operator ExpandedNodeId(string text) => Parse(text);
    }

    public class NodeIdCollection : List<NodeId>
    {
        public NodeIdCollection() { }
        public NodeIdCollection(int capacity) : base(capacity) { }
        public NodeIdCollection(IEnumerable<NodeId> items) : base(items) { }
    }

    public class ExpandedNodeIdCollection : List<ExpandedNodeId>
    {
        public ExpandedNodeIdCollection() { }
        public ExpandedNodeIdCollection(int capacity) : base(capacity) { }
        public ExpandedNodeIdCollection(IEnumerable<ExpandedNodeId> items) : base(items) { }
    }

    /// <summary>A table of namespace (or server) URIs; the position of a URI is its index.</summary>
    public class StringTable
    {
        private readonly List<string> m_strings = new List<string>();
        private readonly object m_lock = new object();
        public StringTable() { }
        public StringTable(IEnumerable<string> strings) { if (strings != null) m_strings.AddRange(strings); }
        public int Count { get { lock (m_lock) return m_strings.Count; } }
        public string GetString(uint index) { lock (m_lock) return index < m_strings.Count ? m_strings[(int)index] : null; }
        public int GetIndex(string value) { lock (m_lock) return value == null ? -1 : m_strings.IndexOf(value); }
        public ushort GetIndexOrAppend(string value)
        {
            lock (m_lock)
            {
                int i = m_strings.IndexOf(value);
                if (i >= 0) return (ushort)i;
                m_strings.Add(value);
                return (ushort)(m_strings.Count - 1);
            }
        }
        public int Append(string value) { lock (m_lock) { m_strings.Add(value); return m_strings.Count - 1; } }
        public string[] ToArray() { lock (m_lock) return m_strings.ToArray(); }
        public void Update(IEnumerable<string> strings) { lock (m_lock) { m_strings.Clear(); m_strings.AddRange(strings); } }
    }

    public class NamespaceTable : StringTable
    {
        public NamespaceTable() { Append(Namespaces.OpcUa); }
        public NamespaceTable(IEnumerable<string> namespaceUris) : base(namespaceUris) { }
    }
}
