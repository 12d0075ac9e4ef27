// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc: the common data types (URL, Specification,
// ResultID, ItemIdentifier, IdentifiedResult, exceptions, requests) with only the members the project calls.
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;

namespace Opc
{
    /// <summary>A server address such as opcda://host/ProgID/{CLSID} or http://host/path.</summary>
    [Serializable]
    public class URL : ICloneable
    {
        public URL() { Scheme = UrlScheme.HTTP; HostName = "localhost"; Port = 0; Path = null; }

        public URL(string url) : this()
        {
            string buffer = url ?? string.Empty;
            int index = buffer.IndexOf("://", StringComparison.Ordinal);
            if (index >= 0)
            {
                Scheme = buffer.Substring(0, index);
                buffer = buffer.Substring(index + 3);
            }
            index = buffer.IndexOfAny(new char[] { '/' });
            string host = index < 0 ? buffer : buffer.Substring(0, index);
            Path = index < 0 ? null : buffer.Substring(index + 1);
            int colon = host.LastIndexOf(':');
            if (colon >= 0 && int.TryParse(host.Substring(colon + 1), out int port))
            {
                Port = port;
                host = host.Substring(0, colon);
            }
            HostName = host;
        }

        public string Scheme { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }

        public override string ToString()
        {
            string host = string.IsNullOrEmpty(HostName) ? "localhost" : HostName;
            if (Port > 0) host += ":" + Port;
            return string.IsNullOrEmpty(Path) ? Scheme + "://" + host : Scheme + "://" + host + "/" + Path;
        }

        public override bool Equals(object target)
        {
            URL url = target as URL ?? (target is string s ? new URL(s) : null);
            return url != null && string.Equals(ToString(), url.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode() => ToString().ToLowerInvariant().GetHashCode();

        public static bool operator ==(URL a, URL b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(URL a, URL b) => !(a == b);

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The URL schemes of the classic specifications.</summary>
    public class UrlScheme
    {
        public const string HTTP = "http";
        public const string HTTPS = "https";
        public const string DA = "opcda";
        public const string AE = "opcae";
        public const string HDA = "opchda";
        public const string DX = "opcdx";
        public const string BATCH = "opcbatch";
        public const string UA_TCP = "opc.tcp";
    }

    /// <summary>A specification a server implements, identified by its component category id.</summary>
    [Serializable]
    public struct Specification
    {
        public Specification(string id, string description) { ID = id; Description = description; }

        public string ID { get; set; }
        public string Description { get; set; }

        public static readonly Specification COM_AE_10 = new Specification("58E13251-AC87-11d1-84D5-00608CB8A7E9", "Alarms and Event 1.XX");
        public static readonly Specification COM_DA_10 = new Specification("63D5F430-CFE4-11d1-B2C8-0060083BA1FB", "Data Access 1.0a");
        public static readonly Specification COM_DA_20 = new Specification("63D5F432-CFE4-11d1-B2C8-0060083BA1FB", "Data Access 2.XX");
        public static readonly Specification COM_DA_30 = new Specification("CC603642-66D7-48f1-B69A-B625E73652D7", "Data Access 3.00");
        public static readonly Specification COM_HDA_10 = new Specification("7DE5B060-E089-11d2-A5E6-000086339399", "Historical Data Access 1.XX");
        public static readonly Specification XML_DA_10 = new Specification("3098EDA4-A006-48b2-A27F-247453959408", "XML Data Access 1.00");
        public static readonly Specification UA10 = new Specification("EF1A3A68-8D1F-4A4B-9A56-2E2C5C0C5E10", "Unified Architecture 1.0");

        public override bool Equals(object target) => target is Specification s && string.Equals(s.ID, ID, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => (ID ?? string.Empty).ToUpperInvariant().GetHashCode();
        public static bool operator ==(Specification a, Specification b) => a.Equals(b);
        public static bool operator !=(Specification a, Specification b) => !a.Equals(b);
        public override string ToString() => Description;
    }

    /// <summary>Credentials and proxy used when connecting to a server.</summary>
    [Serializable]
    public class ConnectData
    {
        public ConnectData(NetworkCredential credentials) : this(credentials, null) { }
        public ConnectData(NetworkCredential credentials, IWebProxy proxy) { Credentials = credentials; Proxy = proxy; }

        public NetworkCredential Credentials { get; set; }
        public IWebProxy Proxy { get; set; }
        public NetworkCredential GetCredential(Uri uri, string authenticationType) => Credentials;
        public string LicenseKey { get; set; }
        public bool AlwaysUseDCOM { get; set; }
    }

    /// <summary>A result code: the symbolic name and the HRESULT.</summary>
    [Serializable]
    public struct ResultID : ISerializable
    {
        public ResultID(XmlQualifiedName name) { Name = name; Code = -1; }
        public ResultID(long code) { Name = null; Code = unchecked((int)code); }
        public ResultID(int code) { Name = null; Code = code; }
        public ResultID(string name, string ns) { Name = new XmlQualifiedName(name, ns); Code = -1; }
        public ResultID(ResultID resultID, long code) { Name = resultID.Name; Code = unchecked((int)code); }
        private ResultID(string name, int code) { Name = new XmlQualifiedName(name, Namespace.OPC_DATA_ACCESS); Code = code; }
        private ResultID(SerializationInfo info, StreamingContext context)
        {
            string name = info.GetString("NA");
            string ns = info.GetString("NS");
            Name = name == null ? null : new XmlQualifiedName(name, ns);
            Code = info.GetInt32("CO");
        }

        public XmlQualifiedName Name { get; private set; }
        public int Code { get; private set; }

        public bool Succeeded() => Code != -1 ? Code >= 0 : Name != null && Name.Name.StartsWith("S_");
        public bool Failed() => Code != -1 ? Code < 0 : Name != null && Name.Name.StartsWith("E_");

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NA", Name?.Name);
            info.AddValue("NS", Name?.Namespace);
            info.AddValue("CO", Code);
        }

        public override bool Equals(object target)
        {
            if (!(target is ResultID other)) return false;
            if (other.Code != -1 && Code != -1) return other.Code == Code && (other.Name == null || Name == null || other.Name == Name);
            return other.Name == Name;
        }

        public override int GetHashCode() => Name != null ? Name.GetHashCode() : Code;
        public static bool operator ==(ResultID a, ResultID b) => a.Equals(b);
        public static bool operator !=(ResultID a, ResultID b) => !a.Equals(b);

        /// <summary>The HRESULT, where a caller keeps result codes as numbers.</summary>
        public static implicit operator int(ResultID resultID) => resultID.Code;

        public override string ToString()
        {
            if (Name != null && !string.IsNullOrEmpty(Name.Name)) return Name.Name;
            return string.Format("0x{0:X8}", Code);
        }

        public static readonly ResultID S_OK = new ResultID("S_OK", 0x00000000);
        public static readonly ResultID S_FALSE = new ResultID("S_FALSE", 0x00000001);
        public static readonly ResultID E_FAIL = new ResultID("E_FAIL", unchecked((int)0x80004005));
        public static readonly ResultID E_INVALIDARG = new ResultID("E_INVALIDARG", unchecked((int)0x80070057));
        public static readonly ResultID E_TIMEDOUT = new ResultID("E_TIMEDOUT", unchecked((int)0x8004100E));
        public static readonly ResultID E_OUTOFMEMORY = new ResultID("E_OUTOFMEMORY", unchecked((int)0x8007000E));
        public static readonly ResultID E_NETWORK_ERROR = new ResultID("E_NETWORK_ERROR", unchecked((int)0x800706BA));
        public static readonly ResultID E_ACCESS_DENIED = new ResultID("E_ACCESS_DENIED", unchecked((int)0x80070005));
        public static readonly ResultID E_NOTSUPPORTED = new ResultID("E_NOTSUPPORTED", unchecked((int)0x80004001));
        public static readonly ResultID CONNECT_E_NOCONNECTION = new ResultID("CONNECT_E_NOCONNECTION", unchecked((int)0x80040200));

        /// <summary>Data Access result codes.</summary>
        public class Da
        {
            public static readonly ResultID S_DATAQUEUEOVERFLOW = new ResultID("S_DATAQUEUEOVERFLOW", 0x00040404);
            public static readonly ResultID S_UNSUPPORTEDRATE = new ResultID("S_UNSUPPORTEDRATE", 0x0004000D);
            public static readonly ResultID S_CLAMP = new ResultID("S_CLAMP", 0x0004000E);
            public static readonly ResultID E_INVALIDHANDLE = new ResultID("E_INVALIDHANDLE", unchecked((int)0xC0040001));
            public static readonly ResultID E_UNKNOWN_ITEM_NAME = new ResultID("E_UNKNOWN_ITEM_NAME", unchecked((int)0xC0040007));
            public static readonly ResultID E_INVALID_ITEM_NAME = new ResultID("E_INVALID_ITEM_NAME", unchecked((int)0xC0040008));
            public static readonly ResultID E_UNKNOWN_ITEM_PATH = new ResultID("E_UNKNOWN_ITEM_PATH", unchecked((int)0xC004000A));
            public static readonly ResultID E_INVALID_ITEM_PATH = new ResultID("E_INVALID_ITEM_PATH", unchecked((int)0xC004000A));
            public static readonly ResultID E_INVALID_PID = new ResultID("E_INVALID_PID", unchecked((int)0xC0040203));
            public static readonly ResultID E_READONLY = new ResultID("E_READONLY", unchecked((int)0xC0040004));
            public static readonly ResultID E_WRITEONLY = new ResultID("E_WRITEONLY", unchecked((int)0xC0040005));
            public static readonly ResultID E_BADTYPE = new ResultID("E_BADTYPE", unchecked((int)0xC0040004 + 0));
            public static readonly ResultID E_RANGE = new ResultID("E_RANGE", unchecked((int)0xC004000B));
            public static readonly ResultID E_INVALID_FILTER = new ResultID("E_INVALID_FILTER", unchecked((int)0xC0040009));
            public static readonly ResultID E_NO_ITEM_BUFFERING = new ResultID("E_NO_ITEM_BUFFERING", unchecked((int)0xC0040210));
        }

        /// <summary>Historical Data Access result codes.</summary>
        public class Hda
        {
            public static readonly ResultID S_NODATA = new ResultID("S_NODATA", 0x40041002);
            public static readonly ResultID S_MOREDATA = new ResultID("S_MOREDATA", 0x40041003);
            public static readonly ResultID E_MAXEXCEEDED = new ResultID("E_MAXEXCEEDED", unchecked((int)0xC0041001));
            public static readonly ResultID E_NOT_AVAIL = new ResultID("E_NOT_AVAIL", unchecked((int)0xC0041005));
            public static readonly ResultID W_NOFILTER = new ResultID("W_NOFILTER", unchecked((int)0x80041009));
        }

        /// <summary>Alarms and Events result codes.</summary>
        public class Ae
        {
            public static readonly ResultID S_ALREADYACKED = new ResultID("S_ALREADYACKED", 0x00040200);
            public static readonly ResultID E_INVALIDTIME = new ResultID("E_INVALIDTIME", unchecked((int)0xC0040204));
            public static readonly ResultID E_BUSY = new ResultID("E_BUSY", unchecked((int)0xC0040205));
            public static readonly ResultID E_NOINFO = new ResultID("E_NOINFO", unchecked((int)0xC0040206));
        }
    }

    /// <summary>XML namespaces used for the names of result codes.</summary>
    public class Namespace
    {
        public const string OPC_DATA_ACCESS = "http://opcfoundation.org/DataAccess/";
    }

    /// <summary>Raised when a call returns a failed result code.</summary>
    [Serializable]
    public class ResultIDException : ApplicationException
    {
        public ResultIDException(ResultID result) : base(result.ToString()) { Result = result; }
        public ResultIDException(int code) : this(new ResultID(code)) { }
        public ResultIDException(ResultID result, string message) : base(message) { Result = result; }
        public ResultIDException(ResultID result, string message, Exception e) : base(message, e) { Result = result; }
        protected ResultIDException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ResultID Result { get; }
    }

    /// <summary>Raised when a call needs a connected server.</summary>
    [Serializable]
    public class NotConnectedException : ApplicationException
    {
        public NotConnectedException() : base("The remote server is not currently connected.") { }
        public NotConnectedException(string message) : base(message) { }
        public NotConnectedException(string message, Exception e) : base(message, e) { }
        protected NotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Raised when no server can be reached at the URL.</summary>
    [Serializable]
    public class ConnectFailedException : ResultIDException
    {
        public ConnectFailedException() : base(ResultID.E_ACCESS_DENIED, "Could not connect to server.") { }
        public ConnectFailedException(string message) : base(ResultID.E_NETWORK_ERROR, message) { }
        public ConnectFailedException(string message, Exception e) : base(ResultID.E_NETWORK_ERROR, message, e) { }
        protected ConnectFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Raised when a server answers with something that cannot be read.</summary>
    [Serializable]
    public class InvalidResponseException : ApplicationException
    {
        public InvalidResponseException() : base("The response from the server was invalid or incomplete.") { }
        public InvalidResponseException(string message) : base(message) { }
    }

    /// <summary>Names an item (and optional item path) of a server, with the client and server handles.</summary>
    [Serializable]
    public class ItemIdentifier : ICloneable
    {
        public ItemIdentifier() { }
        public ItemIdentifier(string itemName) { ItemName = itemName; }
        public ItemIdentifier(string itemPath, string itemName) { ItemPath = itemPath; ItemName = itemName; }
        public ItemIdentifier(ItemIdentifier itemID)
        {
            if (itemID != null)
            {
                ItemPath = itemID.ItemPath;
                ItemName = itemID.ItemName;
                ClientHandle = itemID.ClientHandle;
                ServerHandle = itemID.ServerHandle;
            }
        }

        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public object ClientHandle { get; set; }
        public object ServerHandle { get; set; }

        public string Key => (ItemPath ?? string.Empty) + "\r\n" + (ItemName ?? string.Empty);

        public virtual object Clone() => MemberwiseClone();

        public override string ToString() => ItemName ?? string.Empty;
    }

    /// <summary>A result code with diagnostic text.</summary>
    public interface IResult
    {
        ResultID ResultID { get; set; }
        string DiagnosticInfo { get; set; }
    }

    /// <summary>An item identifier with the result of an operation on it.</summary>
    [Serializable]
    public class IdentifiedResult : ItemIdentifier, IResult
    {
        public IdentifiedResult() { }
        public IdentifiedResult(ItemIdentifier item) : base(item) { }
        public IdentifiedResult(ItemIdentifier item, ResultID resultID) : base(item) { ResultID = resultID; }
        public IdentifiedResult(string itemName, ResultID resultID) : base(itemName) { ResultID = resultID; }
        public IdentifiedResult(string itemName, ResultID resultID, string diagnosticInfo) : base(itemName) { ResultID = resultID; DiagnosticInfo = diagnosticInfo; }
        public IdentifiedResult(IdentifiedResult item) : base(item) { if (item != null) { ResultID = item.ResultID; DiagnosticInfo = item.DiagnosticInfo; } }

        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
    }

    /// <summary>An asynchronous request in progress.</summary>
    public interface IRequest
    {
        object Handle { get; }
    }

    /// <summary>A plain asynchronous request handed back by a server.</summary>
    [Serializable]
    public class Request : IRequest
    {
        public Request(IServer server, object handle) { Server = server; Handle = handle; }
        public IServer Server { get; }
        public object Handle { get; }
    }

    /// <summary>Where a browse continues when more elements remain.</summary>
    public interface IBrowsePosition : IDisposable, ICloneable { }

    /// <summary>Called when the server announces that it shuts down.</summary>
    public delegate void ServerShutdownEventHandler(string reason);
}
