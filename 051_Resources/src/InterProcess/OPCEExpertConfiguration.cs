/*
 * Keeps one process-wide settings object, serialized to and from XML, behind a static facade. The
 * object has five sections. LoadFromFile deserializes a file with XmlSerializer, replaces the
 * shared instance, remembers the path for the parameterless Save and sets Initialized.
 * LoadFromContent replaces the instance from a string but leaves the path and, on success, the
 * flag untouched. The facade properties read and write straight through to whatever instance is
 * current, so a later load replaces what every caller sees. The section classes are plain property
 * holders whose initializers supply the defaults for any element the XML leaves out.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;

using Debugging;
using CommonInterfaces;

namespace Resources.InterProcess 
{
    public static class ExpertConfiguration
    {
        #region Api
        /// <summary>
        /// Starts as a default instance, so the facade properties return defaults before any load.
        /// Each successful load replaces it whole, and a failed load leaves the previous one in
        /// place.
        /// </summary>
        static ExpertConfiguration.InnerExpertConfiguration m_configuration = new ExpertConfiguration.InnerExpertConfiguration();
        /// <summary>
        /// Callers are recorded by GetHashCode only, so two distinct objects with equal hash codes
        /// count as the same caller. Entries are never removed.
        /// </summary>
        static HashSet<int> m_hashcodes = new HashSet<int>();

        /// <summary>
        /// Set only after a successful LoadFromFile. While it is null, the parameterless Save
        /// writes nothing.
        /// </summary>
        static string m_previous_path = null;
        /// <summary>
        /// Becomes true only through a successful LoadFromFile. A failed file load or a failed
        /// content load sets it back to false.
        /// </summary>
        public static bool Initialized { get; private set; } = false;

        /// <summary>
        /// A setter replaces the section on the current instance only, so the next load discards
        /// the assigned value.
        /// </summary>
        public static CriticalSettingsConfiguration Settings { get => m_configuration.Settings; set => m_configuration.Settings = value; }
        public static OptionsConfiguration Options { get => m_configuration.Options; set => m_configuration.Options = value; }
        public static ExpertServerOptionsConfiguration ServerOptions { get => m_configuration.ServerOptions; set => m_configuration.ServerOptions = value; }
        public static WindowSizesConfiguration WindowSizes { get => m_configuration.WindowSizes; set => m_configuration.WindowSizes = value; }
        public static EmailSettingsConfiguration EmailSettings { get => m_configuration.EmailSettings; set => m_configuration.EmailSettings = value; }
        /// <summary>
        /// Taken from Options.UrlHostScheme in the loaded settings, not from the running machine.
        /// </summary>
        public static string LocalMachineName { get => GetLocalMachineName(); }

        /// <summary>
        /// Exceptions from a malformed or wrongly rooted document propagate to LoadFromContent,
        /// which catches them.
        /// </summary>
        private static ExpertConfiguration.InnerExpertConfiguration LoadFromContentStream(string content)
        {
            var serializer = new XmlSerializer(typeof(ExpertConfiguration.InnerExpertConfiguration));

            using (TextReader reader = new StringReader(content))
            {
                ExpertConfiguration.InnerExpertConfiguration configuration = serializer.Deserialize(reader) as ExpertConfiguration.InnerExpertConfiguration;
                return configuration;
            }
        }
        /// <summary>
        /// The document root must be ExpertConfiguration, as set by XmlRoot on the inner class. A
        /// missing file or bad XML throws to the caller: LoadFromFile catches that, but the
        /// Load*Configuration helpers below do not.
        /// </summary>
        private static ExpertConfiguration.InnerExpertConfiguration Load(string path)
        {
            var serializer = new XmlSerializer(typeof(ExpertConfiguration.InnerExpertConfiguration));

            using (StreamReader reader = new StreamReader(path))
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                ExpertConfiguration.InnerExpertConfiguration configuration = serializer.Deserialize(xmlReader) as ExpertConfiguration.InnerExpertConfiguration;
                return configuration;
            }
        }
        private static string GetLocalMachineName()
        {
            // Yields an empty name when there is no instance, and UrlHostnameCheck treats an empty
            // name as "leave URLs alone".
            if (m_configuration == null) return string.Empty;
            return m_configuration.Options.UrlHostScheme;
        }
        #endregion

        #region Api Members
        public static string UrlHostnameCheck(string url)
        {
            // An empty UrlHostScheme switches the rewrite off and skips the trace line.
            if (string.IsNullOrEmpty(LocalMachineName)) return url;
            // UriBuilder throws UriFormatException on a string it cannot parse, and nothing here
            // catches it.
            var urlBld = new UriBuilder(url);
            if (Utilities.IsLocalNameOrIp(urlBld.Host))
            {
                // Both names are lowered first, so "Alpha" and "alpha" count as equal and no
                // rewrite happens.
                if (LocalMachineName.ToLower() != urlBld.Host.ToLower())
                {
                    return NetworkInformation.ReplaceHost(url, LocalMachineName);
                }
            }

            // Reached only when no rewrite took place; the logged and returned url is the one
            // passed in.
            LogTrace.WriteImportantInfo(string.Concat("Expert Configuration: Hostname Scheme is set to \"", LocalMachineName, "\", URL is modified to \"", url, "\""));

            return url;
        }
        /// <summary>
        /// Returns the path that was written, or null when no file has been loaded yet, so the
        /// caller can tell whether anything was saved.
        /// </summary>
        public static string Save()
        {
            if (!string.IsNullOrEmpty(m_previous_path)) Save(m_previous_path);
            return m_previous_path;
        }
        /// <summary>
        /// The serialized text is reparsed into an XmlDocument and saved from there, overwriting
        /// any file at the path. Exceptions from parsing or writing propagate.
        /// </summary>
        public static void Save(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(SerializeToXml());
            doc.Save(path);
        }
        /// <summary>
        /// Returns null after logging when serialization fails. A null instance is logged with the
        /// current stack trace, then the following call throws and falls into the general catch, so
        /// the result is null.
        /// </summary>
        public static string SerializeToXml()
        {
            try
            {
                if (m_configuration == null)
                {
                    LogTrace.WriteError(typeof(ExpertConfiguration).Name + ", Configuration is null. Trace: " + Environment.StackTrace);
                }

                return m_configuration.SerializeToXml();
            }
            catch (XmlException ex)
            {
                LogTrace.WriteError(string.Format("{0}: {1}", ex.GetType().Name, ex));
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(string.Format("{0}: {1}", ex.GetType().Name, ex));
            }
            return null;
        }
        /// <summary>
        /// True once LoadFromFile(caller, path) has run for an object with the same hash code, even
        /// if that load failed. A null caller throws NullReferenceException.
        /// </summary>
        public static bool HasInitialized(object caller)
        {
            return m_hashcodes.Contains(caller.GetHashCode());
        }
        #endregion

        /// <summary>
        /// The root element name decouples the XML from the nested class name, so files must use
        /// ExpertConfiguration as root.
        /// </summary>
        [XmlRoot(ElementName = "ExpertConfiguration")]
        public class InnerExpertConfiguration
        {
            /// <summary>
            /// Parses the same document shape as LoadFromContentStream but returns a separate
            /// instance without touching the shared one. Parse errors propagate.
            /// </summary>
            public static InnerExpertConfiguration DeserializeFromContent(string xml)
            {
                var serializer = new XmlSerializer(typeof(ExpertConfiguration.InnerExpertConfiguration));

                using (TextReader reader = new StringReader(xml))
                {
                    ExpertConfiguration.InnerExpertConfiguration instance = serializer.Deserialize(reader) as ExpertConfiguration.InnerExpertConfiguration;
                    return instance;
                }
            }

            /// <summary>
            /// The writer is disposed before the builder is read, so all buffered output is flushed
            /// into the string. Because the writer targets a StringBuilder, the XML declaration
            /// states utf-16.
            /// </summary>
            public string SerializeToXml()
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ExpertConfiguration.InnerExpertConfiguration));
                    serializer.Serialize(writer, this);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Each section is created up front, so a document that omits a section element still
            /// yields that section's defaults.
            /// </summary>
            public CriticalSettingsConfiguration Settings { get; set; } = new CriticalSettingsConfiguration();
            public OptionsConfiguration Options { get; set; } = new OptionsConfiguration();
            public ExpertServerOptionsConfiguration ServerOptions { get; set; } = new ExpertServerOptionsConfiguration();
            public WindowSizesConfiguration WindowSizes { get; set; } = new WindowSizesConfiguration();
            public EmailSettingsConfiguration EmailSettings { get; set; } = new EmailSettingsConfiguration();
        }
        /// <summary>
        /// On failure the previous instance is kept and Initialized is cleared. On success neither
        /// Initialized nor the saved path changes, so the parameterless Save still targets the last
        /// loaded file.
        /// </summary>
        public static ExpertConfiguration.InnerExpertConfiguration LoadFromContent(string content)
        {
            try
            {
                m_configuration = LoadFromContentStream(content);
            }
            catch (Exception)
            {
                Initialized = false;
            }

            return m_configuration;
        }
        /// <summary>
        /// Loads at most once per caller hash. Later calls from the same caller return the current
        /// instance without reading the path, even if it names a different file.
        /// </summary>
        public static InnerExpertConfiguration LoadFromFile(object caller, string path)
        {
            if (HasInitialized(caller)) return m_configuration;

            // The caller is recorded before loading, so a caller whose load failed is still
            // treated as initialized on its next call.
            m_hashcodes.Add(caller.GetHashCode());

            return LoadFromFile(path, true);
        }
        /// <summary>
        /// The returned instance is the current one whether or not the load worked. Success must be
        /// checked through Initialized, not through the return value.
        /// </summary>
        public static ExpertConfiguration.InnerExpertConfiguration LoadFromFile(string path, bool force = false)
        {
            try
            {
                LogTrace.WriteImportantInfo("Attempting to load " + typeof(ExpertConfiguration).Name + " from \"" + path + "\"");

                m_configuration = Load(path);
                // Stored only after Load returned, so a failed load keeps the previous path for
                // Save.
                m_previous_path = path;
                Initialized = true;
                
                LogTrace.WriteImportantInfo(typeof(ExpertConfiguration).Name + " was successfully loaded from \"" + m_previous_path + "\"");
            }
            catch (Exception)
            {
                Initialized = false;

                LogTrace.WriteError("Could not load " + typeof(ExpertConfiguration).Name + " from \"" + path + "\"");
            }

            return m_configuration;
        }

        /// <summary>
        /// Each Load*Configuration helper reads the file afresh and returns one section without
        /// changing the shared instance, path or flag. Read and parse errors reach the caller.
        /// </summary>
        public static CriticalSettingsConfiguration LoadCriticalSettingsConfiguration(string path)
        {
            return Load(path).Settings;
        }
        public static OptionsConfiguration LoadOptionsConfiguration(string path)
        {
            return Load(path).Options;
        }
        public static ExpertServerOptionsConfiguration LoadExpertServerOptionsConfiguration(string path)
        {
            return Load(path).ServerOptions;
        }
        public static WindowSizesConfiguration LoadWindowSizesConfiguration(string path)
        {
            return Load(path).WindowSizes;
        }
        public static EmailSettingsConfiguration LoadEmailSettingsConfiguration(string path)
        {
            return Load(path).EmailSettings;
        }
    }

    /// <summary>
    /// Plain settings holder deserialized by XmlSerializer, which needs the public parameterless
    /// constructor below. An element missing from the XML keeps the initializer value shown here.
    /// </summary>
    public class ExpertServerOptionsConfiguration
    {
        public bool MonitorComDataSourceConnection { get; set; } = true;
        public bool ThrowOnEnumBrowse { get; set; } = false; 
        public bool GetPropertiesFromUAServerOnCall { get; set; } = true;
        public string ComServerConnection { get; set; } = "UA";
        public int ReconnectSeconds { get; set; } = 10;
        public Debugging.FilterChoices LoggingLevel { get; set; } = Debugging.FilterChoices.Warning;
        public int LastContactConnectionTimeout { get; set; } = 300000;
        public int CallbackFailAttempts { get; set; } = 3;
        public bool DisconnectWhenCallbackFail { get; set; } = true;
        public string DatapoolComputerBrowseType { get; set; } = "DA, UA, CSV, MQTT, REST, XMLDA";
        public bool TreatDeviceReadAsCacheRead { get; set; } = false;
        public bool PollItemsOnAdd { get; set; } = true;
        public bool UseStaticCache { get; set; } = false;
        public bool ForceRebrowse { get; set; } = true;
        public bool ReconnectFailtoAdd { get; set; } = false;
        public bool ConnectOnStart { get; set; } = false;
        public int ConnectOnStartDelayTime { get; set; } = 0;
        public bool SaveCalculations { get; set; } = false;
        public bool RunUAServerStartSequence { get; set; } = false;
        public bool GetPropertiesOnUknownBrowse { get; set; } = true;
        public bool GetItemPropertiesOnBrowse { get; set; } = false;
        /// <summary>
        /// Built with Path.Combine when the object is created, so the separator follows the running
        /// platform. The path is relative.
        /// </summary>
        public string DataPoolCacheFileName { get; set; } = System.IO.Path.Combine("Settings", "Server Cache.xml");
        public bool UseFullyQualifiedPath { get; set; } = false;
        public bool UseCacheFile { get; set; } = false;
        public bool NoBadQualityOnDisconnect { get; set; } = false;
        public int KeepAliveTime { get; set; } = 5000;
        public bool NoBadQualityOnDisconnectRetry { get; set; } = false;
        public int NoBadQualityOnDisconnectRetryCount { get; set; } = 3;
        public UAServer.UaBrowseType UAServerBrowseType { get; set; } = UAServer.UaBrowseType.Objects;
        public bool AppendItemLocation { get; set; } = false;
        public bool KillProcessOnDisconnect { get; set; } = false;
        public bool KillProcessBeforeConnect { get; set; } = false;
        public bool UseUpdateRateAsSubscriptionName { get; set; } = true;
        public int SubscriptionItemLimit { get; set; } = 0;
        /// <summary>
        /// Address of the server the COM server and the tunnel connect to, in parts: scheme
        /// (EndPoint), host, port and path (ServerUrl). FullUrl joins them.
        /// </summary>
        public string EndPoint { get; set; } = "opc.tcp";
        public string HostName { get; set; } = "localhost";
        public int Port { get; set; } = 57888;
        public string ServerUrl { get; set; } = "/opcexpert";
        public string FullUrl() => EndPoint + "://" + HostName + ":" + Port + ServerUrl;
        /// <summary>
        /// Name of the tunnel's default endpoint choice (CommonInterfaces.Interfaces.DefaultEndPoint).
        /// </summary>
        public string Endpoint { get; set; } = "AnyAvailable";
        /// <summary>
        /// Caption of the identity the tunnel connects as; CallbackAnonymous lets callbacks come
        /// in without credentials.
        /// </summary>
        public string ConnectAs { get; set; } = "Cu&rrent Identity";
        public bool CallbackAnonymous { get; set; } = false;
        public bool NoUpdateIfNoValueChange { get; set; } = false;

        public ExpertServerOptionsConfiguration() { }
    }

    /// <summary>
    /// Can also travel on its own through SerializeToXml and LoadFromXml. In that case the root
    /// element is the type name OptionsConfiguration, not the facade's root.
    /// </summary>
    public class OptionsConfiguration : Resources.InterProcess.IConfiguration
    {
        public bool SaveToHTML { get; set; } = true;
        public bool CompareXML { get; set; } = false;
        public bool CompareBaseLine { get; set; } = false;
        public string CompareXMLPath { get; set; } = "";
        /// <summary>
        /// XmlSerializer leaves a null string out of the output, so this element is absent until a
        /// value is assigned.
        /// </summary>
        public string SnapshotComputers { get; set; } = null;
        public string VersionNumber { get; set; } = "None";
        public string LoggingChoice { get; set; } = "Error";
        /// <summary>
        /// Read by LocalMachineName. The empty default turns off host rewriting in
        /// UrlHostnameCheck.
        /// </summary>
        public string UrlHostScheme { get; set; } = "";
        public string ServerView { get; set; } = "DA, CSV, UA, MQTT, REST, XMLDA";
        public string DefaultPortBrowseList { get; set; } = "80, 135, 443, 3389, 4840, 4843, 57888, 58900";
        public UAServer.UaBrowseType UAServerBrowseType { get; set; } = UAServer.UaBrowseType.Objects;
        public string AuthenticationLevel { get; set; } = "Default";
        public bool UseNewBridging { get; set; } = true;
        public bool UseNewArchiving { get; set; } = true;
        public bool RunStartSequence { get; set; } = false;
        public bool WriteOnlyToWriteable { get; set; } = true;
        public bool InitiateCSVLogging { get; set; } = false;
        public bool GetItemPropertiesOnBrowse { get; set; } = false;
        public bool OPCBrowse20 { get; set; } = false;
        public bool OPCBrowseStrategy { get; set; } = true;
        public bool UAServerUADA { get; set; } = true;
        public bool UAServerUAHA { get; set; } = true;
        public bool CheckPublishError { get; set; } = false;
        public bool GroupEnable { get; set; } = true;
        public string ACAlarmLocation { get; set; } = "";
        public bool ACAlarm { get; set; } = false;
        public int SubscriptionRate { get; set; } = 1000;
        public bool MaximumAgeToggle { get; set; } = true;
        public int MaximumAge { get; set; } = 600000;
        public int PreviousProjects { get; set; } = 9;
        public int NetworkCheckRate { get; set; } = 1000;
        public int NetworkTimeout { get; set; } = 1000;
        public int NetworkFailures { get; set; } = 3;
        public int ServerSleepRate { get; set; } = 5000;
        public bool VerifyOnWrite { get; set; } = false;
        public int VerifyWriteTime { get; set; } = 3;
        public int ServerRespondRate { get; set; } = 2000;
        public bool ExcelShowDetails { get; set; } = true;
        public bool ExcelDismissInterrupt { get; set; } = false;
        public int ExcelDismissInterruptWaitTime { get; set; } = 1;
        public bool ExcelCulture { get; set; } = false;
        public int ExcelCultureChoice { get; set; } = 1033;
        public string ExcelSeparator { get; set; } = ",";
        public string ExcelDecimal { get; set; } = ".";
        public bool EnableLogging { get; set; } = true;
        public bool CSVLogging { get; set; } = true;
        public bool ShowPreviousProjects { get; set; } = true;
        public bool AutoOpenProject { get; set; } = true;
        public int WindowRefreshRate { get; set; } = 100;
        public bool IsToolBarVisable { get; set; } = true;
        public bool AutoReconnectServer { get; set; } = true;
        public int ReconnectTime { get; set; } = 5;
        public bool ServerCallbackReconnect { get; set; } = false;
        public int ServerCallbackReconnectTime { get; set; } = 120;
        public bool ServerMonitor { get; set; } = true;
        public bool HealthCheckerEnabled { get; set; } = false;
        public bool HealthCheckerItemActiveCheck { get; set; } = true;
        public bool HealthCheckerItemEnabledCheck { get; set; } = true;
        public bool HealthCheckerServerConnectionCheck { get; set; } = true;
        public bool HealthCheckerSubscriptionEnabledCheck { get; set; } = true;
        public bool PollServer { get; set; } = false;
        public bool SubscriptionRead { get; set; } = true;
        public bool InitialSyncRead { get; set; } = false;
        public bool NetworkMonitor { get; set; } = false;
        public bool WarnDataTypes { get; set; } = false;
        public bool StartupWarning { get; set; } = true;
        public bool StartupAdminWarning { get; set; } = true;
        public bool StartupVersionWarning { get; set; } = true;
        public bool StartupLocationWarning { get; set; } = true;
        public bool StartupOpenFile { get; set; } = true;
        public bool UseGuiFriendlyName { get; set; } = false;
        /// <summary>
        /// Held as ushort, so an XML value outside 0 to 65535 makes deserialization of the whole
        /// document fail.
        /// </summary>
        public ushort ModbusSlaveDefaultStartAddress { get; set; } = 1000;
        public int ModbusSlaveDefaultStringSize { get; set; } = 20;
        public bool ModbusSlaveAddHeartbeatItems { get; set; } = true;
        public bool ServiceChecked { get; set; } = false;
        public bool DontCheckServiceErrors { get; set; } = false;


        public OptionsConfiguration() { }
        /// <summary>
        /// Errors are logged rather than thrown. The result is whatever reached the builder, which
        /// may be empty or partial, and is never null.
        /// </summary>
        public string SerializeToXml()
        {
            var sb = new StringBuilder();
            try
            {
                using(var writer = XmlWriter.Create(sb))
                {
                    var serializer = new XmlSerializer(typeof(OptionsConfiguration));
                    serializer.Serialize(writer, this);
                }
            }
            catch (XmlException ex)
            {
                LogTrace.WriteError("XML Error occurred: " + ex.ToString());
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("General Exception occurred: " + ex.ToString());
            }
            return sb.ToString();
        }
        /// <summary>
        /// Any failure, including malformed XML or a different root element, yields null instead of
        /// an exception.
        /// </summary>
        public static OptionsConfiguration LoadFromXml(string xmltext)
        {
            var serializer = new XmlSerializer(typeof(OptionsConfiguration));
            try
            {
                using (var reader = XmlReader.Create(new StringReader(xmltext)))
                {
                    OptionsConfiguration conf = serializer.Deserialize(reader) as OptionsConfiguration;
                    return conf;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
    /// <summary>
    /// Plain holder deserialized by XmlSerializer, with initializer values used for missing
    /// elements.
    /// </summary>
    public class WindowSizesConfiguration
    {
        public bool ShowAnimatedWindow { get; set; } = false;
        /// <summary>
        /// Stored as the int value of FormWindowState, so the XML holds a number and not an enum
        /// name.
        /// </summary>
        public int FormState { get; set; } = (int)FormWindowState.Normal;
        public int FormWidth { get; set; } = 1052;
        public int FormHeight { get; set; } = 564;
        public int MessagesWidth { get; set; } = 1024;
        public int MessagesHeight { get; set; } = 107;
        public int Computer { get; set; } = 65;
        public int Server { get; set; } = 75;
        public int ItemID { get; set; } = 80;
        public int Value { get; set; } = 120;
        public int DataType { get; set; } = 86;
        public int TimeStamp { get; set; } = 81;
        public int Quality { get; set; } = 54;
        public int UpdateRate { get; set; } = 84;
        public int MainSplitter { get; set; } = 349;
        public int TopSplitter { get; set; } = 300;
        public int Messages_Source { get; set; } = 0;
        public int Messages_Level { get; set; } = 0;
        public int Message_Date { get; set; } = 125;
        public int Messages_Error { get; set; } = 100;
        public int Messages_Name { get; set; } = 100;
        public int Messages_Description { get; set; } = 600;
        public int Status { get; set; } = 42;
        public int Alarm { get; set; } = 0;
        public int Icon { get; set; } = 40;
        public int BridgeSplitter { get; set; } = 821;
        public int FormLocationX { get; set; } = -1;
        public int FormLocationY { get; set; } = -1;
        public int ItemName { get; set; } = 98;
        public WindowSizesConfiguration() { }
    }
    /// <summary>
    /// SaveFiles has no initializer, so it stays null unless the XML supplies the list. Both
    /// lookups return null in that case.
    /// </summary>
    public class CriticalSettingsConfiguration
    {
        public string LicenceKey { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Name { get; set; } = "";
        public string OPCEx { get; set; } = "";
        public string OPCExLocation { get; set; } = "";
        public string Email { get; set; } = "";
        public string Company { get; set; } = "";
        public string Username { get; set; } = "";
        public List<FileName> SaveFiles { get; set; }

        public CriticalSettingsConfiguration() { }


        /// <summary>
        /// Linear scan returning the first entry whose URL matches by case-sensitive ordinal
        /// equality. A null url matches an entry whose URL is null.
        /// </summary>
        public FileName GetFileName(string url)
        {
            if (SaveFiles == null) return null;
            foreach (var file in SaveFiles)
            {
                if (file.URL == url)
                {
                    return file;
                }
            }
            return null;
        }
        /// <summary>
        /// Same scan as GetFileName, keyed on ServiceName. With duplicate service names only the
        /// first entry is ever found.
        /// </summary>
        public FileName GetFileNameByServiceName(string service_name)
        {
            if (SaveFiles == null) return null;
            foreach (var file in SaveFiles)
            {
                if (file.ServiceName == service_name)
                {
                    return file;
                }
            }
            return null;
        }
        /// <summary>
        /// The out value is the looked-up entry or null, and the return value is just its null
        /// check.
        /// </summary>
        public bool TryGetFileNameByServiceName(string service_name, out FileName file)
        {
            file = GetFileNameByServiceName(service_name);
            return (file != null);
        }
    }
    /// <summary>
    /// Plain holder deserialized by XmlSerializer, with initializer values used for missing
    /// elements.
    /// </summary>
    public class EmailSettingsConfiguration
    {
        public string ServerHost { get; set; } = "smtp-mail.outlook.com";
        public int EmailPort { get; set; } = 587; // 465 for implicit
        public string SendTo { get; set; } = "";
        public string CC { get; set; } = "";
        public string Subject { get; set; } = "<Alias.Name> notification from OPC Expert";
        public string MessageBody { get; set; } = "";
        public string SendFrom { get; set; } = "alerts@notifier.example";
        public bool Credentials { get; set; } = true;
        public bool SSL { get; set; } = true;
        public bool Authentication { get; set; } = true;
        public string SendFromPass { get; set; }

        /// <summary>
        /// The constructor runs before XmlSerializer applies the elements, so a value present in
        /// the XML replaces the one set here.
        /// </summary>
        public EmailSettingsConfiguration() {
            SendFromPass = "<SMTP_PASSWORD>";
        }
    }
    /// <summary>
    /// One SaveFiles entry. CriticalSettingsConfiguration finds it by URL or ServiceName. Apart
    /// from AutoStart, which defaults to false, every member is null or false until set.
    /// </summary>
    public class FileName
    {
        public string File { get; set; }            // store path
        public string URL { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDirectory { get; set; }
        public bool InstalledAsService { get; set; }
        public bool AutoStart { get; set; } = false;
        public string ServerType { get; set; }
        public string DAServerProgID { get; set; }

        public FileName() { }
    }   
}
