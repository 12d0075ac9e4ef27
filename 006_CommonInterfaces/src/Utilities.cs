using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Debugging;
using Microsoft.Win32;

namespace CommonInterfaces
{
    /// <summary>
    /// Shared helpers of the suite: logging to the process log, the catalogue of known OPC
    /// servers, the install arguments of mimic servers, service and network look-ups.
    /// </summary>
    public static class Utilities
    {
        #region Logging

        public static void WriteLog(string message) => LogTrace.WriteInfo(message);

        public static void WriteLog(string format, params object[] args) => LogTrace.WriteInfo(format, args);

        public static void WriteLog(Exception exception) => LogTrace.WriteError(exception);

        public static void WriteError(string message) => LogTrace.WriteError(message);

        public static void WriteError(string format, params object[] args) => LogTrace.WriteError(format, args);

        public static void WriteError(Exception exception) => LogTrace.WriteError(exception);

        public static void WriteImportantInfo(string message) => LogTrace.WriteImportantInfo(message);

        public static void WriteImportantInfo(string format, params object[] args) => LogTrace.WriteImportantInfo(format, args);

        #endregion

        #region Server catalogue

        /// <summary>
        /// Bit flags, so one server can support several specifications; the known-servers file
        /// holds one column per flag, DA 1.0 to Xi.
        /// </summary>
        [Flags]
        public enum ServerType
        {
            DA_1_0 = 1,
            DA_2_0 = 2,
            DA_3_0 = 4,
            DA = DA_1_0 | DA_2_0 | DA_3_0,
            AE = 8,
            HDA_1_0 = 16,
            UA = 32,
            OPC_UA = UA,
            Xi = 64,
            DAXML = 128,
            RestAPI = 256,
            MQTTPublisher = 512,
            HDA = HDA_1_0,
            Historical = HDA_1_0,
            RTFilter = 1024,
            Redundant = 2048,
            OPCX = 4096,
            DA1 = DA_1_0,
            DA2 = DA_2_0,
            DA3 = DA_3_0,
            MQTTSubscriber = 8192,
            CSV = 16384,
            Modbus = 32768,
            SQL = 65536,
            _ALL = DA | AE | HDA | UA | Xi | DAXML | RestAPI | MQTTPublisher | RTFilter | Redundant | OPCX | MQTTSubscriber | CSV | Modbus | SQL,
        }

        /// <summary>The flags of <see cref="ServerType"/> under the name some callers use.</summary>
        public static class ServerTypes
        {
            public const ServerType DA = ServerType.DA;
            public const ServerType AE = ServerType.AE;
            public const ServerType HDA = ServerType.HDA_1_0;
            public const ServerType UA = ServerType.UA;
            public const ServerType Xi = ServerType.Xi;
        }

        /// <summary>How a server is installed on this computer; written as text to its registry key.</summary>
        public enum ServerConnectionType
        {
            PreInstalled,
            Unknown,
            Native,
            Standalone,
            Automation,
            Tunnel,
            MimicDA,
            MimicHDA,
            MimicAE,
            OPC_UA,
            OPCEXPERT_REMOTE_SERVER,
            OPCEXPERT_STOREANDFORWARD_SERVER,
            OPCEXPERT_SOAP_SERVER,
            OPCEXPERT_HISTORICAL_SERVER,
            OPCEXPERT_COFFEESHOP_SERVER,
            Local,
            Dcom,
            CurrentVersion,
            KepServerEx,
        }

        /// <summary>Names of the values under a server's CLSID key (and of the install arguments).</summary>
        public enum ServerInstallationKeys
        {
            ProgId,
            AddressSpacePath,
            ConfigFilePath,
            NodeIdPrefix,
            ConnectionType,
            InstallPath,
            UAServerUrl,
            DataSource,
            SERVER_TYPE,
            PATH,
            CLSID,
            APPID,
            ServerPrimaryUrl,
            ServerReconnectUrl,
            ServerTheoreticalUrl,
            ServerConnectionType,
            Computer,
            Name_on_host,
            ServerName,
            ServerDescription,
            TempFolderPath,
            RemoteMachine,
            ServerConfiguration,
        }

        public struct ServerInfo
        {
            public string Vendor { get; set; }
            public string Description { get; set; }
            public string ProgID { get; set; }
            public string GUID { get; set; }
            public string Support { get; set; }
            public ServerType Type { get; set; }
            public ServerConnectionType InstallType { get; set; }
            /// <summary>Options a new archive or publisher server is created with.</summary>
            public Dictionary<string, string> NewOptions { get; set; }
            /// <summary>The same options as "key:value" lines.</summary>
            public string Options { get; set; }

            /// <summary>True once a ProgID has been set.</summary>
            public bool Set { get { return !string.IsNullOrEmpty(ProgID); } }

            public override string ToString() => Description ?? ProgID ?? string.Empty;
        }

        /// <summary>
        /// The start arguments of a mimic server: the UA server it reads from, the node it starts
        /// at, its data source and how item ids are prefixed.
        /// </summary>
        [Serializable]
        public struct StartupParams
        {
            public string UAServerUrl { get; set; }
            public string StartID { get; set; }
            public string DataSource { get; set; }
            public ServerConnectionType InstallType { get; set; }
            public string ItemPreID { get; set; }

            public StartupParams(string uaserverurl, string startid, string datasource, ServerConnectionType installtype, string itempreid)
            {
                UAServerUrl = uaserverurl;
                StartID = startid;
                DataSource = datasource;
                InstallType = installtype;
                ItemPreID = itempreid;
            }

            public bool Set { get { return !string.IsNullOrEmpty(StartID); } }

            public string Host
            {
                get { return Uri.TryCreate(UAServerUrl, UriKind.Absolute, out Uri uri) ? uri.Host : UAServerUrl; }
            }

            public bool IsExpertServer { get { return !string.IsNullOrEmpty(UAServerUrl) && Interfaces.IsExpertURL(UAServerUrl); } }
        }

        /// <summary>
        /// The known-servers list shipped beside the program (OPC_Server_GUIDs.csv), or an empty
        /// text when it is not there.
        /// </summary>
        public static string GetKnownServers()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OPC_Server_GUIDs.csv");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>The known servers of this computer, unknown entries included.</summary>
        public static List<ServerInfo> LoadKnownOPCServers()
        {
            return LoadKnownOPCServers(Environment.MachineName, true);
        }

        public static List<ServerInfo> LoadKnownOPCServers(string computer, bool includeunknown)
        {
            return LoadKnownOPCServers(GetKnownServers(), computer, includeunknown);
        }

        /// <summary>
        /// Reads the known-servers CSV (header line first; Vendor, Description, ProgID, GUID,
        /// Support, then one 0/1 column each for DA 1.0, DA 2.0, DA 3.0, AE, HDA, UA and Xi).
        /// With includeunknown, the servers registered in the registry of a local computer that
        /// the list does not name are added as DA servers.
        /// </summary>
        public static List<ServerInfo> LoadKnownOPCServers(string knownservers, string computer, bool includeunknown = true)
        {
            var list = new List<ServerInfo>();
            ServerType[] columns = { ServerType.DA_1_0, ServerType.DA_2_0, ServerType.DA_3_0, ServerType.AE, ServerType.HDA_1_0, ServerType.UA, ServerType.Xi };
            bool header = true;
            foreach (string line in (knownservers ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (header) { header = false; continue; }
                List<string> fields = CSVLineSplitter(line);
                if (fields.Count < 5) continue;
                var info = new ServerInfo
                {
                    Vendor = fields[0],
                    Description = fields[1].Replace("\"", string.Empty),
                    ProgID = fields[2],
                    GUID = fields[3],
                    Support = fields[4].Replace("\"", string.Empty),
                    InstallType = ServerConnectionType.PreInstalled,
                };
                for (int i = 0; i < columns.Length && i + 5 < fields.Count; i++)
                    if (fields[i + 5].Trim() == "1") info.Type |= columns[i];
                list.Add(info);
            }

            if (includeunknown && IsLocalNameOrIp(computer) && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                try
                {
                    using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey("CLSID"))
                    using (RegistryKey category = Registry.ClassesRoot.OpenSubKey(@"Component Categories\{63D5F432-CFE4-11D1-B2C8-0060083BA1FB}"))
                    {
                        // Servers of the OPC DA component categories that the list does not name.
                        foreach (string guid in clsid?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey key = clsid.OpenSubKey(guid + @"\Implemented Categories"))
                            {
                                if (key == null || !key.GetSubKeyNames().Any(c => c.ToUpper().StartsWith("{63D5F43")))
                                    continue;
                            }
                            string progid = clsid.OpenSubKey(guid + @"\ProgID")?.GetValue(null) as string;
                            if (string.IsNullOrEmpty(progid) || list.Any(s => string.Equals(s.ProgID, progid, StringComparison.OrdinalIgnoreCase)))
                                continue;
                            list.Add(new ServerInfo
                            {
                                ProgID = progid,
                                GUID = guid.Trim('{', '}'),
                                Description = clsid.OpenSubKey(guid)?.GetValue(null) as string ?? progid,
                                Type = ServerType.DA,
                                InstallType = ServerConnectionType.Native,
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e);
                }
            }
            return list.OrderBy(s => s.Description).ToList();
        }

        /// <summary>
        /// Splits a CSV line on commas, leaving commas inside quotes alone.
        /// </summary>
        public static List<string> CSVLineSplitter(string line)
        {
            var fields = new List<string>();
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    quoted = !quoted;
                else if (line[i] == ',' && !quoted)
                {
                    fields.Add(line.Substring(start, i - start));
                    start = i + 1;
                }
            }
            fields.Add(line.Substring(start));
            return fields;
        }

        /// <summary>
        /// "opc.tcp://host:port/Path" becomes "host.port.Path", a text that is a valid ProgID;
        /// any other text is returned unchanged.
        /// </summary>
        public static string ConvertUrlToProgID(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return url;
            string path = uri.AbsolutePath.Trim('/').Replace('/', '.');
            return string.Join(".", new[] { uri.Host, uri.Port > 0 ? uri.Port.ToString() : null, path }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>
        /// The mimic of a server: the same server reached through this computer, under a ProgID
        /// that names the host it runs on and a class id of its own.
        /// </summary>
        public static ServerInfo TransformServerToMimicServer(ServerInfo server, string computer, bool newguid)
        {
            ServerInfo mimic = server;
            string host = IsLocalNameOrIp(computer) ? Environment.MachineName : computer;
            mimic.ProgID = ConvertUrlToProgID(server.ProgID) + "." + host.ToUpper() + ".Mimic";
            mimic.Description = server.Description + " (" + host.ToUpper() + ")";
            if (newguid || string.IsNullOrEmpty(mimic.GUID))
                mimic.GUID = Guid.NewGuid().ToString();
            mimic.InstallType = (server.Type & ServerType.HDA_1_0) != 0 ? ServerConnectionType.MimicHDA
                : (server.Type & ServerType.AE) != 0 ? ServerConnectionType.MimicAE : ServerConnectionType.MimicDA;
            return mimic;
        }

        /// <summary>True when a COM class is registered under the mimic's ProgID.</summary>
        public static bool CheckForMimicServerExists(ServerInfo mimic)
        {
            try
            {
                return !string.IsNullOrEmpty(mimic.ProgID) && Type.GetTypeFromProgID(mimic.ProgID) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the install arguments that the setup wrote under a server's CLSID key. An empty
        /// dictionary means the GUID is in neither registry view. A key with the mimic installer's
        /// OPCExpert marker is read in the installer's form; otherwise, without a ProgId value, the
        /// legacy (WOW6432Node) form is read instead.
        /// </summary>
        public static Dictionary<ServerInstallationKeys, string> GetServerInstallArguments(Guid serverguid)
        {
            var resultInstallArgs = new Dictionary<ServerInstallationKeys, string>();
            RegistryKey regkey = Registry.ClassesRoot;
            RegistryKey subKey = regkey.OpenSubKey(@"CLSID")?.OpenSubKey(serverguid.ToString("B"));
            if (subKey == null)
            {
                regkey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                subKey = regkey.OpenSubKey(@"CLSID")?.OpenSubKey(serverguid.ToString("B"));
            }
            if (subKey != null && subKey.GetValue("OPCExpert") is string)
                AddMimicInstallValues(subKey, resultInstallArgs);
            else if (subKey != null)
            {
                string progid = subKey.GetValue(ServerInstallationKeys.ProgId.ToString()) as string;
                if (progid == null)
                    return GetLegacyServerInstallArguments(serverguid);

                resultInstallArgs.Add(ServerInstallationKeys.ProgId, progid);
                resultInstallArgs.Add(ServerInstallationKeys.AddressSpacePath, subKey.GetValue(ServerInstallationKeys.AddressSpacePath.ToString()) as string);
                resultInstallArgs.Add(ServerInstallationKeys.ConfigFilePath, subKey.GetValue(ServerInstallationKeys.ConfigFilePath.ToString()) as string);
                string nodeIdPrefix = subKey.GetValue(ServerInstallationKeys.NodeIdPrefix.ToString()) as string;
                if (!string.IsNullOrWhiteSpace(nodeIdPrefix))
                    resultInstallArgs.Add(ServerInstallationKeys.NodeIdPrefix, nodeIdPrefix);
                AddInstallValues(subKey, resultInstallArgs, progid, null);
            }
            AddRemoteServer(regkey, serverguid, resultInstallArgs);
            return resultInstallArgs;
        }

        /// <summary>
        /// Reads a server registered under HKCR\WOW6432Node, the 32-bit registration on a 64-bit
        /// system; it always supplies a NodeIdPrefix (ns=2;s= when the key has none).
        /// </summary>
        public static Dictionary<ServerInstallationKeys, string> GetLegacyServerInstallArguments(Guid serverguid)
        {
            var resultInstallArgs = new Dictionary<ServerInstallationKeys, string>();
            RegistryKey regkey = Registry.ClassesRoot;
            RegistryKey subKey = regkey.OpenSubKey("WOW6432Node")?.OpenSubKey("CLSID")?.OpenSubKey(serverguid.ToString("B"));
            if (subKey == null)
            {
                regkey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                subKey = regkey.OpenSubKey("WOW6432Node")?.OpenSubKey("CLSID")?.OpenSubKey(serverguid.ToString("B"));
            }
            string progid = subKey?.GetValue(ServerInstallationKeys.ProgId.ToString()) as string;
            if (progid != null)
            {
                resultInstallArgs.Add(ServerInstallationKeys.InstallPath, subKey.GetValue(ServerInstallationKeys.InstallPath.ToString()) as string);
                resultInstallArgs.Add(ServerInstallationKeys.ConfigFilePath, subKey.GetValue(ServerInstallationKeys.ConfigFilePath.ToString()) as string);
                resultInstallArgs.Add(ServerInstallationKeys.ProgId, progid);
                string nodeIdPrefix = subKey.GetValue(ServerInstallationKeys.NodeIdPrefix.ToString()) as string;
                resultInstallArgs.Add(ServerInstallationKeys.NodeIdPrefix, string.IsNullOrWhiteSpace(nodeIdPrefix) ? @"ns=2;s=" : nodeIdPrefix);
                AddInstallValues(subKey, resultInstallArgs, null, serverguid);
            }
            AddRemoteServer(regkey, serverguid, resultInstallArgs);
            return resultInstallArgs;
        }

        /// <summary>
        /// The connection type (MimicDA when it is missing or not a known name) and the mimic
        /// start values (UAServerUrl, DataSource, SERVER_TYPE, PATH, CLSID, APPID) the key holds.
        /// </summary>
        private static void AddInstallValues(RegistryKey subKey, Dictionary<ServerInstallationKeys, string> args, string fallback, Guid? legacy)
        {
            string text = subKey.GetValue(ServerInstallationKeys.ConnectionType.ToString()) as string ?? fallback;
            if (!Enum.TryParse(text ?? string.Empty, out ServerConnectionType connType) || string.IsNullOrWhiteSpace(text))
            {
                if (legacy != null && !string.IsNullOrWhiteSpace(text))
                    LogTrace.WriteError($"24101701 - Failed to parse connection type of server with GUID {legacy}, flaging server as \"MimicDA\"");
                connType = ServerConnectionType.MimicDA;
            }
            args.Add(ServerInstallationKeys.ConnectionType, connType.ToString());
            foreach (var key in new[] { ServerInstallationKeys.UAServerUrl, ServerInstallationKeys.DataSource, ServerInstallationKeys.SERVER_TYPE,
                ServerInstallationKeys.PATH, ServerInstallationKeys.CLSID, ServerInstallationKeys.APPID })
            {
                if (subKey.GetValue(key.ToString()) is string value)
                    args[key] = value;
            }
        }

        /// <summary>
        /// The values the mimic installer (EComputer.PopulateServerServiceKeyArray) writes under the CLSID key: the
        /// description as the default value, the ProgId subkey, DataSource (the start id), Type (the connection type)
        /// and UAURL, under the names the mimic server (ServerPrimaryUrl … ServerName) and its host read them.
        /// </summary>
        private static void AddMimicInstallValues(RegistryKey subKey, Dictionary<ServerInstallationKeys, string> args)
        {
            string url = subKey.GetValue("UAURL") as string ?? string.Empty;
            string startid = subKey.GetValue("DataSource") as string ?? string.Empty;
            string type = subKey.GetValue("Type") as string ?? ServerConnectionType.MimicDA.ToString();
            args[ServerInstallationKeys.ProgId] = subKey.OpenSubKey("ProgId")?.GetValue("") as string ?? subKey.GetValue("OPCExpert") as string;
            args[ServerInstallationKeys.ServerName] = args[ServerInstallationKeys.ServerDescription] = subKey.GetValue("") as string ?? string.Empty;
            args[ServerInstallationKeys.UAServerUrl] = args[ServerInstallationKeys.ServerPrimaryUrl] = args[ServerInstallationKeys.ServerTheoreticalUrl] = url;
            // The installer writes no second url; the mimic server hands this value on as its start id.
            args[ServerInstallationKeys.DataSource] = args[ServerInstallationKeys.ServerReconnectUrl] = startid;
            args[ServerInstallationKeys.ConnectionType] = args[ServerInstallationKeys.ServerConnectionType] = args[ServerInstallationKeys.ServerConfiguration] = type;
        }

        private static void AddRemoteServer(RegistryKey regkey, Guid serverguid, Dictionary<ServerInstallationKeys, string> args)
        {
            string remoteServer = regkey.OpenSubKey(@"AppID")?.OpenSubKey(serverguid.ToString("B"))?.GetValue("RemoteServerName") as string;
            if (remoteServer != null)
                args[ServerInstallationKeys.RemoteMachine] = remoteServer;
        }

        #endregion

        #region Network

        /// <summary>
        /// True for localhost, ".", this computer's name (short or full) and any address of this
        /// computer, including loopback addresses.
        /// </summary>
        public static bool IsLocalNameOrIp(string nameorip)
        {
            if (string.IsNullOrWhiteSpace(nameorip))
                return true;
            string name = nameorip.Trim();
            if (name == "." || name.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                if (name.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                    || name.Equals(Dns.GetHostEntry(string.Empty).HostName, StringComparison.OrdinalIgnoreCase))
                    return true;

                IPAddress[] addresses = IPAddress.TryParse(name, out IPAddress ip) ? new[] { ip } : Dns.GetHostAddresses(name);
                var local = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address)).ToList();
                return addresses.Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsLocalUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && IsLocalNameOrIp(uri.Host);
        }

        /// <summary>True for an IP address or a host name that resolves.</summary>
        public static bool ValidateComputerorIP(string computer)
        {
            if (string.IsNullOrWhiteSpace(computer))
                return false;
            if (IPAddress.TryParse(computer, out _))
                return true;
            try
            {
                return Dns.GetHostAddresses(computer).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Services

        /// <summary>The installed service of that name (service or display name), or null.</summary>
        public static ServiceController GetServiceReference(string servicename)
        {
            try
            {
                return ServiceController.GetServices().FirstOrDefault(s =>
                    string.Equals(s.ServiceName, servicename, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(s.DisplayName, servicename, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                WriteLog(e);
                return null;
            }
        }

        public static bool CheckServiceInstallation(string servicename) => GetServiceReference(servicename) != null;

        /// <summary>The display name of the service, or the name given when it is not installed.</summary>
        public static string GetServiceUserFriendlyName(string servicename)
        {
            ServiceController sc = GetServiceReference(servicename);
            return sc?.DisplayName ?? servicename;
        }

        /// <summary>
        /// The arguments that follow the executable in the service's ImagePath, or an empty array.
        /// </summary>
        public static string[] GetServiceArguments(string servicename)
        {
            string image = ReadServiceValue(servicename, "ImagePath")?.Trim();
            if (string.IsNullOrEmpty(image))
                return new string[0];
            int end = image.StartsWith("\"") ? image.IndexOf('"', 1) + 1 : image.IndexOf(' ');
            if (end <= 0 || end >= image.Length)
                return new string[0];
            return SplitArguments(image.Substring(end));
        }

        /// <summary>The account the service runs under (ObjectName), or null.</summary>
        public static string GetServiceControllerStartNameFromRegistry(string servicename)
        {
            return ReadServiceValue(servicename, "ObjectName");
        }

        private static string ReadServiceValue(string servicename, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + servicename))
                return key?.GetValue(value) as string;
        }

        private static string[] SplitArguments(string text)
        {
            var args = new List<string>();
            var current = new System.Text.StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') { quoted = !quoted; continue; }
                if (c == ' ' && !quoted)
                {
                    if (current.Length > 0) { args.Add(current.ToString()); current.Clear(); }
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0) args.Add(current.ToString());
            return args.ToArray();
        }

        #endregion

        #region Registry and COM

        /// <summary>One registry value to write: key path, value name, kind and data.</summary>
        public class RegistryKeySet
        {
            public string KeyName { get; set; }
            public string ValueName { get; set; }
            public RegistryValueKind ValueKind { get; set; }
            public object Value { get; set; }

            public RegistryKeySet(string subkey, string name, RegistryValueKind type, object value)
            {
                KeyName = subkey;
                ValueName = name;
                ValueKind = type;
                Value = value;
            }
        }

        public static class RegistryExtensions
        {
            public enum RegistryHiveType
            {
                Registry32 = RegistryView.Registry32,
                Registry64 = RegistryView.Registry64,
            }

            public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryHiveType type)
            {
                return RegistryKey.OpenBaseKey(hive, (RegistryView)type);
            }
        }

        [ComImport]
        [Guid("00000001-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IClassFactory
        {
            [PreserveSig]
            int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

            [PreserveSig]
            int LockServer(bool fLock);
        }

        public static class ComAPI
        {
            public static readonly Guid guidIUnknown = new Guid("00000000-0000-0000-C000-000000000046");

            public enum CLSCTX : uint
            {
                CLSCTX_INPROC_SERVER = 0x1,
                CLSCTX_INPROC_HANDLER = 0x2,
                CLSCTX_LOCAL_SERVER = 0x4,
                CLSCTX_REMOTE_SERVER = 0x10,
            }

            public enum REGCLS : uint
            {
                REGCLS_SINGLEUSE = 0,
                REGCLS_MULTIPLEUSE = 1,
                REGCLS_MULTI_SEPARATE = 2,
                REGCLS_SUSPENDED = 4,
                REGCLS_SURROGATE = 8,
            }

            [DllImport("ole32.dll")]
            public static extern uint CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk,
                uint dwClsContext, uint flags, out uint lpdwRegister);

            [DllImport("ole32.dll")]
            public static extern uint CoRevokeClassObject(uint dwRegister);

            [DllImport("ole32.dll")]
            public static extern int CoQueryClientBlanket(out IntPtr pAuthnSvc, out IntPtr pAuthzSvc, out IntPtr pServerPrincName,
                out IntPtr pAuthnLevel, out IntPtr pImpLevel, out IntPtr pPrivs, out IntPtr pCapabilities);
        }

        #endregion

        #region Display

        /// <summary>The Wingdings marks the lists show for good, failed, unknown and warning states.</summary>
        public static class WingDings
        {
            public static readonly Font WingDingsFont = new Font("Wingdings", 10f, FontStyle.Regular);
            public static readonly Font ArielNarrowFont = new Font("Arial Narrow", 8.25f, FontStyle.Regular);
            public const string CheckmarkChar = "\u00FC";
            public const string FailChar = "\u00FB";
            public const string QuestionChar = "\u0073";
            public const string WarningChar = "\u0054";
            /// <summary>The pointing hand, shown for an item read by manual poll.</summary>
            public const string HandChar = "\u0046";
        }

        /// <summary>A time in milliseconds as "250 ms", "1.5 s", "2 min" or "1 h".</summary>
        public static string TimeToEngineeringUnitDisplay(int milliseconds)
        {
            if (Math.Abs(milliseconds) < 1000)
                return milliseconds + " ms";
            if (Math.Abs(milliseconds) < 60000)
                return (milliseconds / 1000.0).ToString("0.###") + " s";
            if (Math.Abs(milliseconds) < 3600000)
                return (milliseconds / 60000.0).ToString("0.###") + " min";
            return (milliseconds / 3600000.0).ToString("0.###") + " h";
        }

        /// <summary>
        /// The text of an OPC DA quality number ("192" gives "Good"): quality, substatus and limit.
        /// Text that is no number is returned as it is.
        /// </summary>
        public static string GetStatusCodeString(string quality)
        {
            if (!int.TryParse(quality, out int q))
                return quality;
            string major = (q & 0xC0) == 0xC0 ? "Good" : (q & 0xC0) == 0x40 ? "Uncertain" : (q & 0xC0) == 0 ? "Bad" : "Unknown";
            string[] bad = { "", "Config Error", "Not Connected", "Device Failure", "Sensor Failure", "Last Known Value", "Comm Failure", "Out of Service", "Waiting for Initial Data" };
            string[] uncertain = { "", "Last Usable Value", "", "", "Sensor Not Accurate", "Engineering Units Exceeded", "Sub-Normal" };
            string[] good = { "", "", "", "", "", "", "Local Override" };
            int sub = (q >> 2) & 0x0F;
            string[] subs = major == "Good" ? good : major == "Bad" ? bad : uncertain;
            string text = major;
            if (sub < subs.Length && subs[sub] != "")
                text += ", " + subs[sub];
            switch (q & 0x03)
            {
                case 1: text += ", Low Limited"; break;
                case 2: text += ", High Limited"; break;
                case 3: text += ", Constant"; break;
            }
            return text;
        }

        #endregion

        #region Misc

        /// <summary>
        /// A path that starts with "~" is taken as relative to the program's folder.
        /// </summary>
        public static string ConvertTildePath(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("~"))
                return path;
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(1).TrimStart('\\', '/')));
        }

        /// <summary>
        /// The link time in the PE header of the assembly's file, in the target time zone (local
        /// when none is given).
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            var buffer = new byte[2048];
            using (var stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, buffer.Length);
            int offset = BitConverter.ToInt32(buffer, 60);
            int secondsSince1970 = BitConverter.ToInt32(buffer, offset + 8);
            var linkTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970);
            return TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, target ?? TimeZoneInfo.Local);
        }

        /// <summary>The time this computer started.</summary>
        public static DateTime GetComputerUpTime()
        {
            return DateTime.Now - TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
        }

        /// <summary>The operating system of this computer: its name, version and bitness.</summary>
        public class OperatingSystemInfo
        {
            public string sOperatingSystem { get; set; }
            public string VersionNumber { get; set; }
            public string sBit { get; set; }

            public override string ToString()
            {
                return sOperatingSystem + " " + VersionNumber;
            }
        }

        /// <summary>The operating system's caption and version (WMI Win32_OperatingSystem where it is served).</summary>
        public static OperatingSystemInfo GetComputerOperatingSystemVersion()
        {
            OperatingSystemInfo info = new OperatingSystemInfo
            {
                sOperatingSystem = Environment.OSVersion.Platform.ToString(),
                VersionNumber = Environment.OSVersion.Version.ToString(),
                sBit = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"
            };
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        info.sOperatingSystem = Convert.ToString(os["Caption"]);
                        info.VersionNumber = Convert.ToString(os["Version"]);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return info;
        }

        #endregion
    }
}
