using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;
using Opc.Ua;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using static CommonInterfaces.Utilities;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// Describes one UA server of the suite: its service name, URL, service directory, type and the
    /// plug-in DLL that the UA server host loads. It writes the files that the host reads when it
    /// starts (the UA XML configuration and the .exe.config whose appSettings name the plug-in), and
    /// installs or removes the server as a Windows service and as a COM mimic server.
    /// </summary>
    public partial class UAServerCreator : INotifyPropertyChanged
    {
        /// <summary>
        /// The kinds of UA server the suite sets up. Custom is a plug-in server.
        /// </summary>
        public enum ServerType
        {
            Custom,
            DataPool,
            Archive,
            Bridge,
            Database,
            DatabaseServer,
            Database_UA_Server,
            Embedded,
            OpcDa,
            PerfMon,
            Proxy,
            Redundancy,
            STORE_FORWARD,
            ServiceMonitor,
            UaforwardarchivebridgeServer,
            UA,
        }

        /// <summary>
        /// File name of the UA server host that runs every plug-in server. It sits beside this assembly.
        /// </summary>
        public static string HostExecutableName { get; set; } = "OPC Expert UA Server.exe";

        public event PropertyChangedEventHandler PropertyChanged;

        private string m_servicedirectory;
        private Dictionary<string, OptionsConfiguration> m_serveroptions;
        private bool m_configurationchanged;
        private bool m_installed = true;

        public UAServerCreator(string serviceName, string url, string serviceDirectory, ServerType type, bool runAsService = false, string pluginDll = null)
        {
            ServiceName = serviceName;
            ServerURL = new Uri(url);
            ServiceDirectory = serviceDirectory ?? serviceName;
            UAServerType = type;
            RunAsService = runAsService;
            Plugindllname = pluginDll ?? GetPluginDll(type);
        }

        /// <summary>
        /// The plug-in that runs a server of the type when its caller names none: the Datapool, the
        /// performance monitor, the redundancy plug-in, or the bridge plug-in, which also runs the
        /// archive, database and store-and-forward servers. A custom server names its own.
        /// </summary>
        public static string GetPluginDll(ServerType type)
        {
            switch (type)
            {
                case ServerType.DataPool: return "DataPool.dll";
                case ServerType.PerfMon: return "PerformanceMonitor.dll";
                case ServerType.Redundancy: return "Redundancy.dll";
                case ServerType.Archive:
                case ServerType.Bridge:
                case ServerType.Database:
                case ServerType.DatabaseServer:
                case ServerType.Database_UA_Server:
                case ServerType.OpcDa:
                case ServerType.Proxy:
                case ServerType.STORE_FORWARD:
                case ServerType.UaforwardarchivebridgeServer: return "Bridge.dll";
                default: return null;
            }
        }

        public string ServiceName { get; set; }
        public Uri ServerURL { get; set; }
        public ServerType UAServerType { get; set; }
        public bool RunAsService { get; set; }
        public bool AutoStart { get; set; }
        public string Plugindllname { get; set; }

        /// <summary>
        /// The folder that holds this server's files. A relative name is taken in the folder of the running program.
        /// </summary>
        public string ServiceDirectory
        {
            get { return m_servicedirectory; }
            set { m_servicedirectory = Path.IsPathRooted(value) ? value : Path.Combine(DataPool.ExcecutableDirectory, value); }
        }

        /// <summary>
        /// Extra appSettings written to the .exe.config, read by the plug-in through its arguments.
        /// </summary>
        public Dictionary<string, string> Arguments { get; set; } = new Dictionary<string, string>();

        public ServerInfo ComServerInfo { get; private set; }

        /// <summary>True when a COM mimic server is set to be installed for this UA server.</summary>
        public bool ComServerInstall { get; set; }

        /// <summary>The UA XML configuration of the server, loaded by <see cref="Initialize"/>.</summary>
        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        /// <summary>The items the server publishes, read from its server file.</summary>
        public DataTransferEngine VirtualServer { get; set; }

        public bool ConfigurationChanged
        {
            get { return m_configurationchanged; }
            set { m_configurationchanged = value; OnPropertyChanged(nameof(ConfigurationChanged)); }
        }

        public string HostExecutablePath => Path.Combine(DataPool.AssemblyDirectory, HostExecutableName);
        public string ExeConfigurationPath => Path.Combine(ServiceDirectory, ServiceName + ".exe.config");
        public string ConfigurationPath => Path.Combine(ServiceDirectory, ServiceName + ".xml");
        /// <summary>The original items of the server (the sources and destinations of its virtual items), keyed by alias.</summary>
        public string ServerCachePath => Path.Combine(ServiceDirectory, "Server Cache.xml");
        /// <summary>The virtual items of the server, which name their original items by alias.</summary>
        public string VirtualItemsPath => Path.Combine(ServiceDirectory, "Server Cache - VirtualItems.xml");
        /// <summary>Where the host's .exe.config of this server is.</summary>
        public string ExeConfigLocation => ExeConfigurationPath;
        public string CredentialsPath => Path.Combine(ServiceDirectory, "ServiceCredentials.xml");
        public string LogDirectory => Path.Combine(DataPool.AssemblyDirectory, "Log Files", ServiceName);

        /// <summary>
        /// True once the .exe.config and the UA configuration are written. Set to false, the files are
        /// written again by the next install.
        /// </summary>
        public bool Installed
        {
            get { return m_installed && File.Exists(ExeConfigurationPath) && File.Exists(ConfigurationPath); }
            set { m_installed = value; }
        }

        /// <summary>
        /// Sets the COM mimic server that presents this UA server to OPC classic clients.
        /// </summary>
        public void SetComServerInfo(ServerInfo info)
        {
            ComServerInfo = info;
            ComServerInstall = info.Set;
        }

        /// <summary>
        /// Loads the UA configuration and the server files when they exist. False when the server files
        /// could not be read.
        /// </summary>
        public bool Initialize()
        {
            if (File.Exists(ConfigurationPath))
            {
                ApplicationConfiguration = ApplicationConfiguration.LoadWithNoValidation(new FileInfo(ConfigurationPath), typeof(ApplicationConfiguration));
            }
            try
            {
                ReLoadFromFile();
                return true;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred loading the items of " + ServiceName + ": " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the server files again: the virtual server with its items linked to the original items
        /// by alias, and the store and forwards of the server.
        /// </summary>
        public void ReLoadFromFile()
        {
            // Without a virtual items file the server starts empty under the service name.
            VirtualServer = File.Exists(VirtualItemsPath) ? global::Cache.CacheFileManager.LoadFile(ServerCachePath, VirtualItemsPath) : null;
            if (VirtualServer == null) VirtualServer = new DataTransferEngine(new EComputer(null, "localhost"), ServiceName);
            LoadStoreAndForwards();
            LoadCachedItems();
        }

        public List<EVirtualItem> GetVirtualItems()
        {
            if (VirtualServer == null) ReLoadFromFile();
            return VirtualServer.FlatItems.Values.Concat(VirtualServer.Calculations.Values).ToList();
        }

        public string ServerOptionsPath => Path.Combine(ServiceDirectory, "ServerOptions.xml");

        /// <summary>
        /// The virtual server and every source and destination server of its items, with their options.
        /// </summary>
        public Dictionary<EServer, OptionsConfiguration> GetAllServerOptions()
        {
            if (VirtualServer == null) ReLoadFromFile();
            var output = new Dictionary<EServer, OptionsConfiguration> { [VirtualServer] = GetServerOptions(VirtualServer) };
            foreach (EVirtualItem item in GetVirtualItems())
            {
                var servers = (item.InputItems ?? Enumerable.Empty<object>()).OfType<EItem>().Select(i => i.Server).Concat(new[] { item.DestinationItem?.Server });
                foreach (EServer server in servers.Where(v => v != null && !output.ContainsKey(v)))
                {
                    output.Add(server, GetServerOptions(server));
                }
            }
            return output;
        }

        /// <summary>
        /// The options of the server, as saved in the service directory; a server with none saved gets
        /// the options it runs with. Changes to the returned options are written by <see cref="SaveServerOptions"/>.
        /// </summary>
        public OptionsConfiguration GetServerOptions(EServer server)
        {
            if (m_serveroptions == null) m_serveroptions = LoadServerOptionsFile();
            string identifier = server.GetIdentifier();
            if (m_serveroptions.TryGetValue(identifier, out OptionsConfiguration saved)) return saved;
            return m_serveroptions[identifier] = new OptionsConfiguration
            {
                SubscriptionRate = server.SubscribeRate,
                ReconnectTime = server.ReconnectTime,
                ServerSleepRate = server.ServerSleepRate,
                ServerRespondRate = server.ServerRespondRate,
                VerifyOnWrite = server.VerifyOnWrite,
                VerifyWriteTime = server.VerifyWriteTime,
            };
        }

        /// <summary>Saves the options of the virtual server and of the servers of its items.</summary>
        public void SaveServerOptions()
        {
            Directory.CreateDirectory(ServiceDirectory);
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("ServerOptions");
            document.AppendChild(root);
            foreach (KeyValuePair<EServer, OptionsConfiguration> server in GetAllServerOptions())
            {
                XmlElement element = document.CreateElement("Server");
                element.SetAttribute("Identifier", server.Key.GetIdentifier());
                XmlDocument options = new XmlDocument();
                options.LoadXml(server.Value.SerializeToXml());
                element.AppendChild(document.ImportNode(options.DocumentElement, true));
                root.AppendChild(element);
            }
            document.Save(ServerOptionsPath);
        }

        private Dictionary<string, OptionsConfiguration> LoadServerOptionsFile()
        {
            var output = new Dictionary<string, OptionsConfiguration>();
            if (!File.Exists(ServerOptionsPath)) return output;
            var document = new XmlDocument();
            document.Load(ServerOptionsPath);
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                OptionsConfiguration options = OptionsConfiguration.LoadFromXml(element.InnerXml);
                if (options != null) output[element.GetAttribute("Identifier")] = options;
            }
            return output;
        }

        /// <summary>
        /// Writes the UA configuration and the .exe.config that the UA server host reads at start.
        /// </summary>
        public bool Install()
        {
            try
            {
                Directory.CreateDirectory(ServiceDirectory);
                Directory.CreateDirectory(LogDirectory);
                // A server installed before keeps its UA configuration (endpoints, security) when installed again.
                if (ApplicationConfiguration == null)
                    ApplicationConfiguration = File.Exists(ConfigurationPath) ? ApplicationConfiguration.LoadWithNoValidation(new FileInfo(ConfigurationPath), typeof(ApplicationConfiguration)) : CreateApplicationConfiguration();
                ApplicationConfiguration.SaveToFile(ConfigurationPath);
                WriteExeConfiguration();
                // Only a server with items of its own gets the server files (their presence marks a bridge or archive setup).
                if (VirtualServer != null && (GetVirtualItems().Count > 0 || File.Exists(VirtualItemsPath))) SaveSetup();
                if (ComServerInstall) InstallComServer();
                // ConfigurationChanged stays set: the client's setup and start steps that follow the install run on it.
                m_installed = true;
                return Installed;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred installing " + ServiceName + ": " + e.ToString());
                return false;
            }
        }

        /// <summary>Removes the service, the COM mimic server and the files that Install wrote.</summary>
        public bool UnInstall()
        {
            if (ServiceInstalled()) UnInstallService();
            if (ComServerInstalled()) UnInstallComServer();
            foreach (string file in new[] { ExeConfigurationPath, ConfigurationPath })
            {
                if (File.Exists(file)) File.Delete(file);
            }
            return !Installed;
        }

        /// <summary>
        /// The UA configuration of a new server: its name, its URL as base address and certificate
        /// stores inside the service directory.
        /// </summary>
        private ApplicationConfiguration CreateApplicationConfiguration()
        {
            string pki = Path.Combine(ServiceDirectory, "pki");
            var configuration = new ApplicationConfiguration
            {
                ApplicationName = ServiceName,
                ApplicationUri = string.Format("urn:{0}:{1}", Utils.GetHostName(), ServiceName.Replace(" ", "")),
                ApplicationType = ApplicationType.Server,
                ServerConfiguration = new ServerConfiguration(),
                ClientConfiguration = new ClientConfiguration(),
            };
            configuration.ServerConfiguration.BaseAddresses.Add(ServerURL.ToString());
            configuration.SecurityConfiguration.ApplicationCertificate.StoreType = CertificateStoreType.Directory;
            configuration.SecurityConfiguration.ApplicationCertificate.StorePath = Path.Combine(pki, "own");
            configuration.SecurityConfiguration.ApplicationCertificate.SubjectName = string.Format("CN={0}, DC={1}", ServiceName, Utils.GetHostName());
            configuration.SecurityConfiguration.TrustedIssuerCertificates.StorePath = Path.Combine(pki, "issuer");
            configuration.SecurityConfiguration.TrustedPeerCertificates.StorePath = Path.Combine(pki, "trusted");
            configuration.SecurityConfiguration.RejectedCertificateStore.StorePath = Path.Combine(pki, "rejected");
            configuration.TraceConfiguration.OutputFilePath = Path.Combine(LogDirectory, "UA Plugin Server.txt");
            return configuration;
        }

        /// <summary>
        /// Writes the appSettings of the host: where the UA configuration and the plug-in are, where
        /// to log, the device name and the extra <see cref="Arguments"/>.
        /// </summary>
        private void WriteExeConfiguration()
        {
            if (!File.Exists(ExeConfigurationPath))
            {
                File.WriteAllText(ExeConfigurationPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + "<configuration>" + Environment.NewLine + "</configuration>");
            }
            System.Configuration.Configuration config = LoadCustomOptionConfiguration();
            var settings = new Dictionary<string, string>
            {
                ["ConfigurationPath"] = ConfigurationPath,
                ["ServiceDirectory"] = ServiceDirectory,
                ["LoggingPath"] = LogDirectory,
                ["LogFolder"] = LogDirectory,
                ["DeviceName"] = ServiceName,
            };
            if (!string.IsNullOrEmpty(Plugindllname))
            {
                settings["PluginPath"] = Path.Combine(ServiceDirectory, Plugindllname);
                settings["PluginFolder"] = ServiceDirectory;
            }
            // the host parses LoggingLevel at start; a level set before is kept
            if (config.AppSettings.Settings["LoggingLevel"] == null) settings["LoggingLevel"] = Debugging.FilterChoices.Error.ToString();
            foreach (KeyValuePair<string, string> argument in Arguments) settings[argument.Key] = argument.Value;
            foreach (KeyValuePair<string, string> setting in settings)
            {
                config.AppSettings.Settings.Remove(setting.Key);
                config.AppSettings.Settings.Add(setting.Key, setting.Value);
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>The host's .exe.config of this server.</summary>
        public System.Configuration.Configuration LoadCustomOptionConfiguration()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ExeConfigurationPath }, ConfigurationUserLevel.None);
        }

        /// <summary>The service command: the host with this server's .exe.config as its argument.</summary>
        public string GetServiceArguments() => "\"" + ExeConfigurationPath + "\"";

        public bool ServiceInstalled() => Utilities.CheckServiceInstallation(ServiceName);

        /// <summary>Installs the host as a Windows service that runs this server.</summary>
        public bool InstallService()
        {
            if (!Installed && !Install()) return false;
            EComputer.AddServiceToRegistry(ServiceName, HostExecutablePath, GetServiceArguments(), AutoStart);
            return ServiceInstalled();
        }

        public bool UnInstallService()
        {
            EComputer.RemoveServiceFromRegistry(ServiceName);
            return !ServiceInstalled();
        }

        /// <summary>Registers the COM mimic server that reads from this UA server.</summary>
        public bool InstallComServer()
        {
            if (!ComServerInfo.Set) return false;
            // EComputer installs a mimic only as a service and throws otherwise: that is a failed install.
            try { return EComputer.InstallMimicServer(RunAsService, ComServerInfo, ServerConnectionType.OPC_UA, "", "", ServerURL.ToString()); }
            catch (NotSupportedException e) { LogTrace.WriteError("Could not install the COM server of " + ServiceName + ": " + e.Message); return false; }
        }

        public bool UnInstallComServer()
        {
            if (!ComServerInfo.Set) return false;
            return EComputer.UninstallMimicServer(RunAsService, "localhost", ComServerInfo, ServerConnectionType.OPC_UA);
        }

        public bool ComServerInstalled()
        {
            if (!ComServerInfo.Set) return false;
            return Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ComServerInfo.ProgID) != null;
        }

        /// <summary>Stores the account the service runs under, encrypted, in the service directory.</summary>
        public void SetUserAccount(string username, string password)
        {
            Directory.CreateDirectory(ServiceDirectory);
            var credentials = new ServerCredentials { Type = ServerCredentials.CredentialType.UsernamePassword, Address = username, Password = password };
            using (var stream = File.Create(CredentialsPath))
            {
                new XmlSerializer(typeof(ServerCredentials)).Serialize(stream, credentials);
            }
        }

        public ServerCredentials LoadServiceCredentials()
        {
            if (!File.Exists(CredentialsPath)) return new ServerCredentials();
            using (var stream = File.OpenRead(CredentialsPath))
            {
                return (ServerCredentials)new XmlSerializer(typeof(ServerCredentials)).Deserialize(stream);
            }
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
