using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;
using Resources.Extensions;

namespace Resources
{
    /// <summary>
    /// The core of the computer resource: its state, its servers, the browse and diagnosis
    /// selectors, the network monitor timer, the Resource overrides and the XML form.
    /// The browse, diagnosis, registry and install jobs are in the other EComputer pieces.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Computer")]
    public partial class EComputer : Resource, IXmlSerializable
    {
        #region Definitions
        /// <summary>
        /// The network state of the computer. The zero value is Disconnected.
        /// </summary>
        public enum ComputerState
        {
            Disconnected,
            Active,
            ServerArePresent,
            Connected,
            Running,
            Fail,
            TroubleShooting,
            InActive,
            ResolveFailed,
            NetworkGood
        }

        /// <summary>
        /// Which kinds of servers BrowseSpecific looks for (flags; written as a comma list).
        /// </summary>
        [Flags]
        public enum BrowseType
        {
            None = 0,
            DA = 1,
            AE = 2,
            HDA = 4,
            XMLDA = 8,
            Xi = 16,
            XI = Xi,
            UA = 32,
            SQL = 64,
            CSV = 128,
            MQTT = 256,
            REST = 512,
            UAMethods = 1024,
            Classic = DA | AE | HDA,
            All = DA | AE | HDA | XMLDA | Xi | UA | SQL | CSV | MQTT | REST
        }

        /// <summary>
        /// Which checks DiagnoseConnection runs (flags).
        /// </summary>
        [Flags]
        public enum Diagnosis
        {
            None = 0,
            Ping = 1,
            Port = 2,
            SMB = 4,
            Firewall = 8,
            All = Ping | Port | SMB | Firewall
        }

        /// <summary>
        /// Which registry table SetupInterfaceArray builds.
        /// </summary>
        public enum ArrayType
        {
            OPCInterfaces,
            OpcEnum
        }

        /// <summary>
        /// Round-trip times of the pings to this computer; -1 while there is none.
        /// </summary>
        [Serializable]
        public class PingStatistics
        {
            public long Min { get; private set; } = -1;
            public long Max { get; private set; } = -1;
            public long Last { get; private set; } = -1;
            public int Count { get; private set; }
            public double Average { get; private set; }

            public void Add(long roundtrip)
            {
                Min = Min == -1 ? roundtrip : Math.Min(Min, roundtrip);
                Max = Math.Max(Max, roundtrip);
                Last = roundtrip;
                Average = (Average * Count + roundtrip) / (Count + 1);
                Count++;
            }
        }

        /// <summary>The Windows service of the product's UA server.</summary>
        public const string ExpertServiceName = "OPC Expert Service";
        /// <summary>The folder of the program's own resources (cursors, setup), beside the program.</summary>
        public const string ResourceFolder = "Expert Resources";
        #endregion

        #region Fields
        private ComputerState m_state = ComputerState.Disconnected;
        [NonSerialized]
        private Timer m_monitorTimer;
        private int m_retriesfailure = 3;
        [NonSerialized]
        private List<EServer> _LocalUAPortScanServersFound = new List<EServer>();
        private int _LocalUAPortScanServersLeftToScan = 0;
        #endregion

        #region Properties
        public EWorkGroup Workgroup { get; set; }
        public bool IsLocal { get; private set; }
        public List<EServer> Servers { get; private set; } = new List<EServer>();
        public BrowseType DefaultBrowseType { get; set; } = BrowseType.All;
        /// <summary>The number of BrowseSpecific jobs still running (set and counted down by the caller).</summary>
        public int BrowseCount;
        public EServer.ServerDiscoveryType DiscoverySource { get; set; } = EServer.ServerDiscoveryType.Unknown;
        /// <summary>Port probed by the network monitor (RPC endpoint mapper).</summary>
        public int MonitorPort { get; set; } = 135;
        /// <summary>Milliseconds the monitor waits for the port to answer.</summary>
        public int NetworkRespondRate { get; set; } = 5000;
        /// <summary>Milliseconds between two monitor probes.</summary>
        public int NetworkCheckRate { get; set; } = 10000;
        /// <summary>Failed probes tolerated before the computer is marked Disconnected.</summary>
        public int ConnectionAttempts { get; set; } = 3;
        /// <summary>Reconnect the servers when the computer comes back.</summary>
        public bool ReconnectServers { get; set; } = true;
        public static bool Is64BitLocal() => Environment.Is64BitOperatingSystem;
        public static bool IsAdministrator()
        {
            try
            {
                var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                return new System.Security.Principal.WindowsPrincipal(identity).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (Exception) { return Environment.UserName == "root"; }
        }
        public static bool IsUACActive() => new EComputer().CheckUserAccountControl();
        /// <summary>When the computer object was made (its start of monitoring, shown as uptime).</summary>
        public DateTime StartTime { get; set; } = DateTime.Now;
        /// <summary>True while the network monitor runs.</summary>
        public bool IsMonitoring => m_monitorTimer != null;
        /// <summary>Start the network monitor when the computer is browsed.</summary>
        public bool AutoMonitorNetwork { get; set; } = true;
        /// <summary>The result of the last port probe: 0 connected, 1 refused, 2 other socket error, below 0 timed out.</summary>
        public int MonitorPortResult { get; set; } = 0;
        public PingStatistics PingStats { get; set; } = new PingStatistics();
        /// <summary>The addresses the computer's name resolves to (resolved once).</summary>
        public IPAddress[] IPAddresses => m_ipaddresses ?? (m_ipaddresses = ResolveIPAddresses().ToArray());
        [NonSerialized]
        private IPAddress[] m_ipaddresses;
        public static string MachineName => Environment.MachineName;
        /// <summary>The Server Cache file of the data pool.</summary>
        public static string CacheFileName => Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName;

        /// <summary>
        /// The network state. A change raises "State" and lets the servers follow it.
        /// </summary>
        public ComputerState State
        {
            get => m_state;
            set
            {
                bool changed = m_state != value;
                m_state = value;
                if (changed)
                {
                    OnPropertyChanged(this, new PropertyChangedEventArgs("State"));
                    ChangeComputerState();
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// For XML deserialisation; ReadXml sets the name.
        /// </summary>
        public EComputer() { }

        public EComputer(Resource parent, string browsepath)
        {
            Parent = parent;
            Initialize(browsepath);
        }
        #endregion

        #region Network
        /// <summary>
        /// Resolves the computer's name; the local computer also lists its own interface addresses.
        /// </summary>
        public List<IPAddress> ResolveIPAddresses()
        {
            var result = new List<IPAddress>();
            try { result.AddRange(Dns.GetHostAddresses(string.IsNullOrEmpty(BrowsePath) ? Environment.MachineName : BrowsePath)); }
            catch (Exception e) { LogTrace.WriteWarning("Could not resolve " + BrowsePath + ": " + e.Message); }
            if (IsLocal)
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up))
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                        if (!result.Contains(ua.Address)) result.Add(ua.Address);
            }
            // IPv4 first, loopback last
            return result.OrderBy(a => IPAddress.IsLoopback(a)).ThenBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToList();
        }

        public static bool IsLocalNameOrIp(string nameorip) => Utilities.IsLocalNameOrIp(nameorip);

        /// <summary>
        /// The MAC address of the first running network interface that has one (not loopback), as
        /// twelve hex digits; null when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                .FirstOrDefault();
            return nic?.GetPhysicalAddress().ToString();
        }

        public static bool isLocalWindowsXP()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor >= 1;
        }

        /// <summary>
        /// Probes a TCP port of this computer (or of hostname) and waits at most timeout
        /// milliseconds. Returns 0 connected, 1 refused, 2 other socket error, and the negated
        /// timeout when no answer came in time.
        /// </summary>
        public int CheckPort(int PortNumber, int timeout, ref string sError, out bool bConnected, string hostname = null)
        {
            hostname = hostname ?? BrowsePath;
            bool connected = false;
            string error = "";
            int result = -1;
            var probe = Task.Run(() => result = ConnectToPort(PortNumber, ref connected, out error, hostname));
            try
            {
                if (!probe.Wait(timeout))
                {
                    bConnected = false;
                    MonitorPortResult = -timeout;
                    return -timeout;
                }
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
            bConnected = connected;
            sError = error;
            return result;
        }

        /// <summary>
        /// Probes a TCP port of this computer (or of hostname) and waits at most timeout milliseconds; true when it connected.
        /// </summary>
        public bool CheckPort(int PortNumber, int timeout, string hostname = null)
        {
            string error = "";
            CheckPort(PortNumber, timeout, ref error, out bool connected, hostname);
            return connected;
        }

        /// <summary>
        /// Explains a socket error met on a port of this computer.
        /// </summary>
        public string CheckSocketException(SocketException ex, int port)
        {
            switch (ex.SocketErrorCode)
            {
                case SocketError.ConnectionRefused:
                    // PingPort reads a message starting "OPC Expert was able to reach" as reachable with the port closed
                    return "OPC Expert was able to reach the " + UserFriendlyName + " computer, but it refused the connection on port " + port + ": no program listens on that port." + FirewallMessage(true);
                case SocketError.TimedOut:
                    return "The connection to port " + port + " on the " + UserFriendlyName + " computer timed out." + FirewallMessage(false);
                case SocketError.HostNotFound:
                case SocketError.NoData:
                    return "The name " + BrowsePath + " could not be resolved to an address.";
                case SocketError.HostUnreachable:
                case SocketError.NetworkUnreachable:
                    return "The " + UserFriendlyName + " computer cannot be reached on the network." + AddressComment(BrowsePath);
                default:
                    return "Port " + port + " on the " + UserFriendlyName + " computer gave the socket error " + ex.SocketErrorCode + " (" + ex.ErrorCode + "): " + ex.Message;
            }
        }
        #endregion

        #region Registry and OPC files
        /// <summary>
        /// True when the local computer forces network logons to the guest account (Simple File Sharing).
        /// </summary>
        public static bool SimpleFileSharingEnabled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa"))
                    return key != null && Convert.ToInt32(key.GetValue("forceguest", 0)) == 1;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// True when DCOM is enabled on this computer (HKLM\SOFTWARE\Microsoft\Ole EnableDCOM = Y).
        /// </summary>
        public bool DcomAvailableLocal()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Ole"))
                    return key != null && string.Equals(key.GetValue("EnableDCOM", "N") as string, "Y", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// A text for a server's description when this computer lacks the OPC interfaces, else "".
        /// </summary>
        public string CheckEssentialOpcFeatures()
        {
            if (!IsLocal) return "";
            try
            {
                if (CheckOPCInterfaces(out string message)) return "";
                return Environment.NewLine + (string.IsNullOrEmpty(message) ? "The OPC Core Components are missing from the \"General OPC Files\" folder." : message);
            }
            catch (Exception e) { return Environment.NewLine + e.Message; }
        }

        /// <summary>
        /// The registry rows (key path, value name, data) of the OPC interfaces or of OpcEnum.
        /// </summary>
        private static string[,] SetupInterfaceArray(ArrayType type, bool withpath, string computer)
        {
            return type == ArrayType.OpcEnum ? PopulateOpcEnumKeyArray(withpath) : PopulateAllSecondaryOPCFeaturesArray();
        }

        /// <summary>
        /// True when every DLL that the OPC interface rows register is in "General OPC Files".
        /// </summary>
        private static bool CheckOPCFilesExist()
        {
            string[,] rows = PopulateAllSecondaryOPCFeaturesArray();
            bool ok = true;
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                if (rows[i, 0] != null && rows[i, 0].EndsWith("InProcServer32") && rows[i, 1] == "" && !File.Exists(rows[i, 2]))
                {
                    LogTrace.WriteWarning("The OPC file " + rows[i, 2] + " is missing.");
                    ok = false;
                }
            }
            return ok;
        }

        private static List<RegistryKey> OPCServerDAInstalled() => ServersOfCategories(Opc.Specification.COM_DA_10, Opc.Specification.COM_DA_20, Opc.Specification.COM_DA_30);
        private static List<RegistryKey> OPCServerHDAInstalled() => ServersOfCategories(Opc.Specification.COM_HDA_10);
        private static List<RegistryKey> OPCServerAEInstalled() => ServersOfCategories(Opc.Specification.COM_AE_10);

        /// <summary>
        /// The HKCR\CLSID keys whose "Implemented Categories" hold one of the specifications.
        /// </summary>
        private static List<RegistryKey> ServersOfCategories(params Opc.Specification[] specifications)
        {
            var result = new List<RegistryKey>();
            using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey("CLSID"))
            {
                if (clsid == null) return result;
                foreach (string name in clsid.GetSubKeyNames())
                {
                    using (RegistryKey categories = clsid.OpenSubKey(name + @"\Implemented Categories"))
                    {
                        if (categories == null) continue;
                        var names = categories.GetSubKeyNames();
                        if (specifications.Any(spec => names.Any(n => string.Equals(n.Trim('{', '}'), spec.ID.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))))
                            result.Add(clsid.OpenSubKey(name));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits "HKEY_LOCAL_MACHINE\path" into its base key and the path below it.
        /// </summary>
        public static RegistryKey GetBaseKeyFromKeyName(string keyname, out string subkey)
        {
            int index = keyname.IndexOf('\\');
            string root = index < 0 ? keyname : keyname.Substring(0, index);
            subkey = index < 0 ? "" : keyname.Substring(index + 1);
            switch (root.ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT": case "HKCR": return Registry.ClassesRoot;
                case "HKEY_CURRENT_USER": case "HKCU": return Registry.CurrentUser;
                case "HKEY_USERS": case "HKU": return Registry.Users;
                case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
                case "HKEY_LOCAL_MACHINE": case "HKLM": return Registry.LocalMachine;
                default:
                    subkey = keyname;
                    return Registry.LocalMachine;
            }
        }

        /// <summary>
        /// Copies a key with its values and subkeys to another place (and hive); with
        /// deletesource the source key is removed afterwards.
        /// </summary>
        public static bool CopyAndMoveKey(string sourcekey, string destinationkey, RegistryHive sourcehive, RegistryHive destinationhive, bool deletesource)
        {
            try
            {
                using (RegistryKey sourceroot = RegistryKey.OpenBaseKey(sourcehive, RegistryView.Default))
                using (RegistryKey destroot = RegistryKey.OpenBaseKey(destinationhive, RegistryView.Default))
                using (RegistryKey source = sourceroot.OpenSubKey(sourcekey))
                {
                    if (source == null) return false;
                    using (RegistryKey destination = destroot.CreateSubKey(destinationkey))
                        CopyKey(source, destination);
                }
                if (deletesource)
                    using (RegistryKey sourceroot = RegistryKey.OpenBaseKey(sourcehive, RegistryView.Default))
                        sourceroot.DeleteSubKeyTree(sourcekey, false);
                return true;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Could not move the registry key " + sourcekey + ": " + e.Message);
                return false;
            }
        }

        private static void CopyKey(RegistryKey source, RegistryKey destination)
        {
            foreach (string value in source.GetValueNames())
                destination.SetValue(value, source.GetValue(value, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(value));
            foreach (string sub in source.GetSubKeyNames())
                using (RegistryKey s = source.OpenSubKey(sub))
                using (RegistryKey d = destination.CreateSubKey(sub))
                    CopyKey(s, d);
        }

        /// <summary>
        /// The server class written in a "Type" attribute (its class name).
        /// </summary>
        public static Type GetServerType(string typename)
        {
            return typeof(EServer).Assembly.GetTypes().FirstOrDefault(t => t.Name == typename && typeof(EServer).IsAssignableFrom(t));
        }
        #endregion

        #region Browse helpers
        /// <summary>
        /// Runs BrowseSpecific on a worker thread.
        /// </summary>
        public Task<List<EServer>> BrowseSpecificAsync(BrowseType type)
        {
            return Task.Run(() => BrowseSpecific(type));
        }

        /// <summary>
        /// Finds the known server (in Servers) with the identifier of a browsed one.
        /// </summary>
        private bool CheckForCachedServer(EServer server, BrowseType type, out EServer cached)
        {
            string identifier = server.GetIdentifier();
            cached = Servers.ToList().FirstOrDefault(s => s != server && s.GetIdentifier() == identifier && (type == BrowseType.All || s.GetBrowseType() == type));
            return cached != null;
        }

        /// <summary>
        /// Brings what a browse found about a server into the known copy and returns that copy.
        /// </summary>
        private EServer ProgressServerCheck(EServer server)
        {
            if (!CheckForCachedServer(server, BrowseType.All, out EServer cached)) return server;
            if (!string.IsNullOrEmpty(server.Description)) cached.Description = server.Description;
            foreach (var spec in server.Specifications)
                if (!cached.Specifications.Contains(spec)) cached.Specifications.Add(spec);
            if (cached.DiscoverySource == EServer.ServerDiscoveryType.CacheFile || cached.DiscoverySource == EServer.ServerDiscoveryType.Unknown)
                cached.DiscoverySource = server.DiscoverySource;
            return cached;
        }
        #endregion

        #region Monitor
        /// <summary>
        /// Starts the network monitor: a one-shot timer re-armed by each probe.
        /// </summary>
        public void StartMonitoring()
        {
            m_retriesfailure = ConnectionAttempts;
            if (m_monitorTimer == null)
                m_monitorTimer = new Timer(new TimerCallback(Monitor), this, 0, -1);
        }

        public void StopMonitoring()
        {
            m_monitorTimer?.Dispose();
            m_monitorTimer = null;
        }
        #endregion

        #region Resource
        public override List<Resource> Browse()
        {
            Browse(DefaultBrowseType);
            return Servers.Cast<Resource>().ToList();
        }

        /// <summary>
        /// Browses the computer for the given kinds of servers, keeps them in Servers and returns
        /// those found.
        /// </summary>
        public List<Resource> Browse(BrowseType type)
        {
            var found = BrowseSpecific(type);
            foreach (var server in found)
                if (!Servers.Contains(server)) Servers.Add(server);
            Browsed = true;
            if (Servers.Count > 0 && (State == ComputerState.Active || State == ComputerState.Disconnected))
                State = ComputerState.ServerArePresent;
            return found.Cast<Resource>().ToList();
        }

        public override void Delete()
        {
            StopMonitoring();
            foreach (var server in Servers.ToList())
                server.Delete();
            Servers.Clear();
        }

        public override List<Resource> GetChildResources()
        {
            return Servers.Cast<Resource>().ToList();
        }

        public override List<Resource> EnumerateResources()
        {
            var resources = new List<Resource> { this };
            foreach (var server in Servers.ToList())
                resources.AddRange(server.EnumerateResources());
            return resources;
        }

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads &lt;Computer Name="..."&gt; with its &lt;Server Type="..."&gt; elements (each read
        /// by its own server class).
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string name = reader.GetAttribute("Name") ?? reader.GetAttribute("BrowsePath");
            string browsetype = reader.GetAttribute("BrowseType");
            if (!string.IsNullOrEmpty(browsetype) && Enum.TryParse(browsetype, true, out BrowseType bt)) DefaultBrowseType = bt;
            if (int.TryParse(reader.GetAttribute("NetworkRespondRate"), out int respond)) NetworkRespondRate = respond;
            if (!string.IsNullOrEmpty(name)) Initialize(name);
            if (reader.IsEmptyElement) { reader.Read(); return; }
            reader.ReadStartElement();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element) { reader.Read(); continue; }
                var element = (System.Xml.Linq.XElement)System.Xml.Linq.XNode.ReadFrom(reader);
                Type type = element.Name.LocalName == "Server" ? GetServerType((string)element.Attribute("Type")) : null;
                if (type == null) continue;
                try
                {
                    var server = new XmlSerializer(type).Deserialize(System.Xml.Linq.XElement.Parse(element.ToString()).CreateReader()) as EServer;
                    if (server == null) continue;
                    server.Parent = this;
                    server.Computer = this;
                    if (!Servers.Contains(server)) Servers.Add(server);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("Could not read the server " + (string)element.Attribute("Name") + " of " + BrowsePath + ": " + e.Message);
                }
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", BrowsePath);
            writer.WriteAttributeString("BrowseType", DefaultBrowseType.ToString());
            writer.WriteAttributeString("NetworkRespondRate", NetworkRespondRate.ToString());
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            foreach (var server in Servers.ToList())
            {
                try { new XmlSerializer(server.GetType()).Serialize(writer, server, namespaces); }
                catch (Exception e) { LogTrace.WriteError("Could not write the server " + server.UserFriendlyName + " of " + BrowsePath + ": " + e.Message); }
            }
        }
        #endregion
    }
}
