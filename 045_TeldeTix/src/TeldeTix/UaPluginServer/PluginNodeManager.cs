/*
 * Publishes one loaded device plug-in to OPC UA clients as an address space. The address space
 * also holds a "_Calculations" branch with formula items read from a CSV file, and a "_UASystem"
 * branch. CreateAddressSpace reads the exe's appSettings, loads plug-ins from a folder, wraps the
 * first one in a DeviceWrapper, initializes and connects it, and then builds the device root node
 * and both branches under the Objects folder. Nodes below the root are created on demand: Browse,
 * Read, Write, Call and handle lookups ask the device for children by ID and add them as
 * predefined nodes. Monitored items are linked to device items through DataItems, so plug-in data
 * changes and calculation-engine updates can be routed by QueueValue to the right subscribers.
 * History reads, alarm events, method calls and access-control checks are passed on to the plug-in
 * through the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Access_Control_Manager;
using Debugging;
using Opc.Ua;
using Opc.Ua.Server;
using PlugIn;
using PlugIn.Interfaces;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;
using DataChange = PlugIn.DataChange;
using IHistorical = PlugIn.Interfaces.IHistorical;
using HistoricalValues = PlugIn.Interfaces.HistoricalValues;
using IAlarmsConditions = PlugIn.Interfaces.IAlarmsConditions;
using TypeInfo = Opc.Ua.TypeInfo;
using Resources;
using CsvCalculationFile = Resources.InterProcess.CsvCalculationFile;
using Excelxml = Resources.InterProcess.Excelxml;
using RPNCalculator = Resources.InterProcess.RPNCalculator;

namespace TeldeTix.UaPluginServer
{
    /// <summary>
    /// Builds on CustomNodeManager2, which supplies Lock, PredefinedNodes, MonitoredItems,
    /// MonitoredNodes, NamespaceIndex and the default service handling. Most overrides prepare
    /// plug-in state first and then call the base implementation.
    /// </summary>
    public class PluginNodeManager : CustomNodeManager2
    {
        /// <summary>
        /// The engine behind the formula items. It is created in InitializeCalculationEngine. Its
        /// lookups are read throughout this class: InputItemLookup maps a calculation to its
        /// inputs, CalculationIDLookup maps an input to the calculations it feeds, and
        /// ItemFormulasLookup maps an item to its formulas.
        /// </summary>
        private Resources.CalculationEngine CalculationEngine;
        /// <summary>
        /// Object node of the "_Calculations" branch. AddCalculationItem hangs new formula nodes
        /// under it, and IsDeviceNode compares node identifiers against it, so it must be set
        /// before any monitored item is created.
        /// </summary>
        private BaseObjectState calculationnode;
        /// <summary>
        /// Model of the calculations branch. Its Children are keyed by calculation identifier.
        /// Browse, both Read paths and CreateSecurityObject compare incoming IDs with its ItemID to
        /// recognise the branch itself.
        /// </summary>
        private Device.CalculationBranch CalculationBranch;
        /// <summary>
        /// Object node and model of the "_UASystem" branch. AddSystemItems places the Service item
        /// under them.
        /// </summary>
        private BaseObjectState systemnode;
        private Device.CalculationBranch SystemBranch;
        private ApplicationConfiguration m_applicationconfiguration;
        /// <summary>
        /// One-shot timer that runs sessionchecker. The callback re-arms it, so checks run roughly
        /// every 5000 ms without overlapping.
        /// </summary>
        private Timer m_maxsessioncount;
        /// <summary>
        /// Holds the collection most recently built by LoadConfigurationFile. Read(maxAge) looks up
        /// the ReadFromCache switch in it. DeleteAddressSpace clears it to null.
        /// </summary>
        private NameValueCollection m_settings;
        /// <summary>
        /// Setup and runtime log. It is created inside CreateAddressSpace, which is why most other
        /// methods reach it with ?. in case they run earlier or after teardown.
        /// </summary>
        private LogTracker m_connectionlogger;
        /// <summary>
        /// Set only when the device's UACommunicationLogging setting parses as true. Every call
        /// site uses ?., so null simply means this logging is off.
        /// </summary>
        private UACommunicationsLogger m_communication_logger;

        /// <summary>
        /// Raised when the wrapped device fires CommandRequestHandler. RequestEventHandler relays
        /// the event and shields the plug-in from subscriber exceptions.
        /// </summary>
        public EventHandler PluginNodeManagerCommandRequest;

        /// <summary>
        /// Path of the calculations CSV in SettingsDirectory. The file name strips two extensions
        /// from the exe configuration path, so "Server.exe.config" becomes "Server", giving "Server
        /// Calculations.csv".
        /// </summary>
        public string CSVCacheFile
        {
            get
            {
                // A configuration object with no file path falls back to the device's
                // ExecutablePath. That fallback needs m_TheDevice to be set, so it only works once
                // CreateAddressSpace has created the wrapper.
                if (string.IsNullOrEmpty(m_execonfiguration.FilePath))
                {
                    return Path.Combine(SettingsDirectory, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(m_TheDevice.ExecutablePath)) + " Calculations.csv");
                }
                else
                {
                    return Path.Combine(SettingsDirectory, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(m_execonfiguration.FilePath)) + " Calculations.csv");
                }
            }
        }

        /// <summary>
        /// Raised by sessionchecker when sessions are being rejected while the current session
        /// count equals the configured maximum.
        /// </summary>
        public event SessionLimitHit SessionLimit;

        /// <summary>
        /// Folder of the running assembly. CodeBase is a file URI; UriBuilder.Path keeps escapes
        /// such as %20, and UnescapeDataString turns them back into real characters before the
        /// folder is taken.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codebase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codebase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// "Settings" folder next to the assembly's folder. The first GetParent gives the folder
        /// holding the assembly and the second goes one level up, so ".../App/bin/Server.exe"
        /// yields ".../App/Settings".
        /// </summary>
        public static string SettingsDirectory
        {
            get
            {
                string codebase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codebase);
                string path = Uri.UnescapeDataString(uri.Path);
                string directory = Directory.GetParent(path).FullName;
                directory = Directory.GetParent(directory).FullName;
                string settings = Path.Combine(directory, "Settings");
                return settings;
            }
        }

        /// <summary>
        /// The event monitored item captured by SubscribeToAllEvents. The send*Event helpers return
        /// without reporting anything while it is null.
        /// </summary>
        public IEventMonitoredItem systemeventitem { get; private set; }

        /// <summary>
        /// The wrapped plug-in. It is null until the first CreateAddressSpace and again after
        /// DeleteAddressSpace, and almost every other member dereferences it without a check.
        /// </summary>
        private Device.DeviceWrapper m_TheDevice = null;
        /// <summary>
        /// Maps a device item to the IDs of the monitored items that should receive its values. An
        /// input of a calculation is also mapped to the calculation's monitored item IDs, which
        /// QueueValue relies on to trigger recalculation. Callers additionally lock this object
        /// around compound updates.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<IDeviceItem, HashSet<uint>> DataItems = new PlugIn.Helpers.SafeDictionary<IDeviceItem, HashSet<uint>>();
        /// <summary>
        /// Maps an alarm area to the event monitored item IDs recorded for it in SubscribeToEvents.
        /// QueueAreaValue reads this when the plug-in reports a condition update.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<IDeviceChild, HashSet<uint>> DataAreas = new PlugIn.Helpers.SafeDictionary<IDeviceChild, HashSet<uint>>();
        /// <summary>
        /// Placeholder nodes created by CreateNodesAndAddToCache for items reached by ID rather
        /// than by browsing, keyed by server ID. Browse hides them from results, and CreateNodes
        /// deletes and replaces one when a real browse reaches that child.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<string, BaseInstanceState> UndefinedItems = new PlugIn.Helpers.SafeDictionary<string, BaseInstanceState>();
        /// <summary>
        /// Every node made by CreateDeviceItem, keyed by server ID. UpdateNodeDataType,
        /// RemoveCalculationItem and sendAlarmConditionEvent find nodes here.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<string, BaseInstanceState> DefinedItems = new PlugIn.Helpers.SafeDictionary<string, BaseInstanceState>();
        /// <summary>
        /// Maps a UA subscription ID to the device subscription created for it in
        /// CreateMonitoredItems. The delete and monitoring-mode paths look device subscriptions up
        /// here.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<uint, DeviceSubscription> subscriptions = new PlugIn.Helpers.SafeDictionary<uint, DeviceSubscription>();
        private System.Configuration.Configuration m_execonfiguration = null;
        /// <summary>
        /// Namespace index used for item, property and method-argument nodes. Branch, folder and
        /// root nodes use this manager's NamespaceIndex instead.
        /// </summary>
        private ushort ItemNamespaceIndex = 2;
        private Dictionary<int, string> NamespaceIndexes = new Dictionary<int, string>();
        /// <summary>
        /// Read from the UsePluginNameSpace setting. When true, server IDs are whole NodeId strings
        /// (see GetServerID), item node IDs are built from the plug-in's own ID text, and
        /// IsNodeIdInNamespace claims every node that is not built in.
        /// </summary>
        private bool usepluginnamespace = false;

        /// <summary>
        /// The base gets an empty namespace list, and the real namespaces are set afterwards from
        /// the NamespaceArray appSetting. Registering this manager as the NodeIdFactory makes New
        /// hand back IDs that the code has already assigned.
        /// </summary>
        public PluginNodeManager(IServerInternal server, ApplicationConfiguration configuration, System.Configuration.Configuration execonfiguration)
            : base(server, configuration, Array.Empty<string>())
        {
            SystemContext.NodeIdFactory = this;
            m_applicationconfiguration = configuration;
            m_execonfiguration = execonfiguration;

            // LoadConfigurationFile also stores the collection in m_settings as a side effect.
            NameValueCollection settings = LoadConfigurationFile();
            string[] namespaces = ParseNamespaceArray(settings["NamespaceArray"]);
            // TryParse leaves usepluginnamespace false when the setting is missing or is not
            // "true" or "false".
            bool.TryParse(settings["UsePluginNameSpace"], out usepluginnamespace);
            SetNamespaces(namespaces);
        }

        /// <summary>
        /// Splits a comma-separated list and drops empty entries, so "a,,b" yields two namespaces.
        /// A null or empty setting yields a one-element default list, so the manager always
        /// registers at least one namespace.
        /// </summary>
        private string[] ParseNamespaceArray(string concatarray)
        {
            if (string.IsNullOrEmpty(concatarray))
            {
                return new string[] { "TeldeTix" };
            }

            string[] namespaces = concatarray.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return namespaces;
        }

        /// <summary>
        /// Does nothing and does not call the base implementation. Plug-in disconnect and state
        /// reset happen in DeleteAddressSpace instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Every node built here gets its NodeId before AddPredefinedNode, so the factory returns
        /// that ID unchanged instead of generating a new one.
        /// </summary>
        public override NodeId New(ISystemContext context, NodeState node)
        {
            return node.NodeId;
        }

        /// <summary>
        /// Runs under the manager Lock. The order of steps matters: the history capability flag,
        /// then logging, then plug-in load, wrap, arguments, initialize and connect, then event
        /// wiring, the root node, the session timers, and finally both branches, which need the
        /// root's ObjectsFolder reference list to exist.
        /// </summary>
        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                lock (Server.DiagnosticsLock)
                {
                    // Marks the server's default history capabilities as supporting history data
                    // access, under the diagnostics lock that guards those nodes, so clients can
                    // discover that HistoryRead is supported.
                    HistoryServerCapabilitiesState capabilities = Server.DiagnosticsNodeManager.GetDefaultHistoryCapabilities();
                    capabilities.AccessHistoryDataCapability.Value = true;
                }

                NameValueCollection settings = LoadConfigurationFile();

                // Eight characters of a fresh GUID give each manager instance its own logger name
                // and log file name, so two instances do not share a log.
                string loggerid = Guid.NewGuid().ToString().Substring(0, 8);
                m_connectionlogger = Logging.LogManager.GetLogger("Device Setup" + loggerid);
                string loggingpath = settings[ConfigurationSetting.LoggingPath.ToString()];
                m_connectionlogger.Initialize(loggingpath, "UA Plugin Logging." + loggerid);

                string currentuser = "";
                // If the Windows identity lookup throws, the exception message is logged in place
                // of the user name instead of stopping startup.
                try
                {
                    currentuser = WindowsIdentity.GetCurrent().Name;
                }
                catch (Exception theException)
                {
                    m_connectionlogger.WriteInfo("An error occurred retreiving the current user: " + theException.ToString());
                    currentuser = theException.Message;
                }

                // The assembly version is rendered by GetVersion, which turns the build and
                // revision numbers into a build-time stamp.
                Version serverversion = Assembly.GetExecutingAssembly().GetName().Version;
                string version = GetVersion(serverversion);
                m_connectionlogger.WriteInfo("UA Plugin Server Version: " + version);
                m_connectionlogger.WriteInfo("UA Server is running as:   " + currentuser);
                m_connectionlogger.WriteInfo("UA Server executable is running from the folder:   " + Directory.GetCurrentDirectory());
                m_connectionlogger.WriteInfo("UA Server executable is located in the folder:   " + AssemblyDirectory);

                // The full plug-in setup runs only while no wrapper exists. A later call, after
                // the wrapper has been created, only reconnects it if it has dropped.
                if (m_TheDevice == null)
                {
                    m_connectionlogger.WriteInfo("Setting up plugin");
                    m_connectionlogger.WriteInfo("DeviceWrapper Version: " + Assembly.GetAssembly(typeof(IDevice)).GetName().Version?.ToString());

                    string plugindirectory = AssemblyDirectory;
                    string configuredplugin = settings[ConfigurationSetting.PluginPath.ToString()];
                    m_connectionlogger.WriteInfo("Plugin directory or dll specified in config file: " + configuredplugin);
                    // A rooted PluginPath is used as is, and a relative one is resolved against
                    // AssemblyDirectory, so "Plugins" becomes "<AssemblyDirectory>\Plugins". With
                    // no setting, the assembly folder itself is searched.
                    if (!string.IsNullOrEmpty(configuredplugin))
                    {
                        if (Path.IsPathRooted(configuredplugin))
                        {
                            plugindirectory = configuredplugin;
                        }
                        else
                        {
                            plugindirectory = Path.Combine(plugindirectory, configuredplugin);
                        }
                    }
                    m_connectionlogger.WriteInfo("Loading plugins from folder: " + plugindirectory);

                    IDevice plugin;
                    try
                    {
                        // Only the first plug-in returned is used. A loader exception and an empty
                        // result both end in the same ServiceResultException, which aborts
                        // address-space creation.
                        ICollection<IDevice> plugins = PluginLoader.LoadPlugins(plugindirectory);
                        plugin = plugins.FirstOrDefault();
                    }
                    catch (Exception)
                    {
                        m_connectionlogger.WriteError("No plugins were found to load.");
                        throw new ServiceResultException(new FileNotFoundException("No plugins were found to load."), 2156593152u);
                    }

                    if (plugin == null)
                    {
                        m_connectionlogger.WriteError("No plugins were found to load.");
                        throw new ServiceResultException(new FileNotFoundException("No plugins were found to load."), 2156593152u);
                    }

                    AssemblyName pluginassembly = Assembly.GetAssembly(plugin.GetType()).GetName();
                    string pluginversion = GetVersion(pluginassembly.Version);
                    m_connectionlogger.WriteInfo("Found Plugin: " + pluginassembly.Name);
                    m_connectionlogger.WriteInfo("Plugin Version: " + pluginversion);
                    m_connectionlogger.WriteInfo("Creating DeviceWrapper for the plugin");

                    // Without a configuration file path, the path is rebuilt as
                    // "<name>.exe.config" in the assembly folder. The name is the application
                    // configuration's source file name minus one extension, so "Server.Config.xml"
                    // gives "Server.Config.exe.config".
                    string configurationpath = m_execonfiguration.FilePath;
                    if (string.IsNullOrEmpty(configurationpath))
                    {
                        string exename = Path.GetFileNameWithoutExtension(m_applicationconfiguration.SourceFilePath);
                        configurationpath = Path.Combine(AssemblyDirectory, exename + ".exe.config");
                    }

                    m_TheDevice = new Device.DeviceWrapper(plugin, m_connectionlogger, configurationpath, m_applicationconfiguration.SourceFilePath, usepluginnamespace);
                    // Detaching before attaching keeps RequestEventHandler subscribed exactly once
                    // on this wrapper.
                    m_TheDevice.CommandRequestHandler -= RequestEventHandler;
                    m_TheDevice.CommandRequestHandler += RequestEventHandler;
                    m_connectionlogger.WriteInfo("Finished creating DeviceWrapper for the plugin");

                    m_connectionlogger.WriteInfo("Loading Arguments for the plugin");
                    // Hands every appSetting to the plug-in wrapper before Initialize runs.
                    m_TheDevice.LoadArguments(settings);
                    m_connectionlogger.WriteInfo("Finished loading Arguments for the plugin");

                    m_connectionlogger.WriteInfo("Loading UA communications logging for the plugin");
                    string communicationlogging;
                    // Communication logging is switched on only when the device settings hold
                    // UACommunicationLogging and it parses as true. If the key is absent, neither
                    // the ON nor the OFF message is written.
                    if (m_TheDevice.ConfigurationSettings.TryGetValue("UACommunicationLogging", out communicationlogging))
                    {
                        bool loggingon;
                        if (bool.TryParse(communicationlogging, out loggingon) && loggingon)
                        {
                            m_communication_logger = new UACommunicationsLogger(settings[ConfigurationSetting.LoggingPath.ToString()]);
                            m_connectionlogger.WriteImportantInfo("UA communications logging is turned ON");
                        }
                        else
                        {
                            m_connectionlogger.WriteImportantInfo("UA communications logging is turned OFF");
                        }
                    }
                    m_connectionlogger.WriteInfo("Finished loading UA communications logging for the plugin");

                    // The root node ID and the browse level are both the device name. If the
                    // plug-in gives no name, the DeviceName appSetting is used, and if that is
                    // empty too, the plug-in's assembly name is used.
                    if (string.IsNullOrEmpty(m_TheDevice.Name))
                    {
                        string devicename = settings[ConfigurationSetting.DeviceName.ToString()];
                        if (string.IsNullOrEmpty(devicename))
                        {
                            m_TheDevice.Name = pluginassembly.Name;
                        }
                        else
                        {
                            m_TheDevice.Name = devicename;
                        }
                    }

                    m_connectionlogger.WriteInfo("Initializing the plugin");
                    // An exception from Initialize is logged and rethrown, aborting
                    // CreateAddressSpace. A false return is only logged.
                    try
                    {
                        // A plug-in that could not initialize is reported; the host goes on as for every plug-in and connects it.
                        if (!m_TheDevice.Initialize()) m_connectionlogger.WriteError("The plugin " + m_TheDevice.Name + " could not be initialized");
                    }
                    catch (Exception theException)
                    {
                        m_connectionlogger.WriteError("An error occurred initializing the plugin: ");
                        m_connectionlogger.WriteError(theException.ToString());
                        throw;
                    }
                    m_connectionlogger.WriteInfo("Finished initializing the plugin");
                    m_connectionlogger.WriteInfo("The UA Server is running the plugin called: " + m_TheDevice.Name);

                    // Licensing affects only what is logged here; the server goes on to connect in
                    // either case.
                    if (m_TheDevice.Licensed)
                    {
                        m_connectionlogger.WriteInfo("The UA Server running plugin " + m_TheDevice.Name + " is licensed");
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo("The server running plugin " + m_TheDevice.Name + " not licensed. The server is in Demo mode.");
                    }

                    m_connectionlogger.WriteInfo("Connecting the plugin");
                    // An exception from Connect is logged and treated like a false result, so both
                    // reach the ServiceResultException below.
                    bool connected = false;
                    try
                    {
                        connected = m_TheDevice.Connect();
                    }
                    catch (Exception theException)
                    {
                        m_connectionlogger.WriteError("An error occurred connecting to the plugin: " + theException.ToString());
                    }
                    m_connectionlogger.WriteInfo("Finished connecting the plugin");

                    if (connected)
                    {
                        m_connectionlogger.WriteInfo("Device was connected Successfully");
                        // Access-control setup happens only after a successful connect, and any
                        // exception from it is swallowed, so startup continues.
                        try
                        {
                            m_TheDevice.InitializeUserAccessControl();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        m_connectionlogger.WriteError("We were unable to establish a connection to the plugin");
                        throw new ServiceResultException(2156527616u, "Unable to connect to the plugin.");
                    }
                }
                else if (!m_TheDevice.Connected)
                {
                    // On later calls to this method, a dropped connection is retried once, and a
                    // failure aborts with the same exception as the first-time path.
                    if (!m_TheDevice.Connect())
                    {
                        throw new ServiceResultException(2156527616u, "Unable to connect to the plugin.");
                    }
                }

                // Plug-in value changes flow into Device_DataChanged, which feeds calculation
                // inputs and subscribers.
                m_TheDevice.DataChanged += new DataChange(Device_DataChanged);
                // The explicit cast requires the wrapper to implement IAlarmsConditions. Otherwise
                // an InvalidCastException ends address-space creation at this point.
                if (m_TheDevice != null)
                {
                    ((IAlarmsConditions)m_TheDevice).AlarmConditionUpdate += PluginNodeManager_AlarmConditionUpdate;
                }

                // Enum.Parse throws when LoggingLevel is missing or is not a FilterChoices name,
                // so that setting must be present and valid.
                string logginglevel = settings[ConfigurationSetting.LoggingLevel.ToString()];
                m_connectionlogger.WriteInfo("Setting the logginglevel from the configuration file to the level: " + logginglevel);
                FilterChoices level = (FilterChoices)Enum.Parse(typeof(FilterChoices), logginglevel);
                m_connectionlogger.ChangeLoggingLevel(level);

                // The root node uses the device name for both its NodeId and its BrowseName in
                // this manager's namespace. It is linked to the Objects folder in both directions:
                // an inverse reference on the node and a forward reference in externalReferences.
                string nodename = m_TheDevice.Name;
                BaseObjectState devicenode = new BaseObjectState(null);
                devicenode.NodeId = new NodeId(nodename, NamespaceIndex);
                devicenode.BrowseName = new QualifiedName(nodename, NamespaceIndex);
                devicenode.DisplayName = devicenode.BrowseName.Name;
                devicenode.TypeDefinitionId = ObjectTypeIds.BaseObjectType;

                // When no other manager has registered references for the Objects folder yet, the
                // list is created here. AddCalculationBranch and AddSystemBranch then rely on this
                // entry existing.
                IList<IReference> references = null;
                if (!externalReferences.TryGetValue(ObjectIds.ObjectsFolder, out references))
                {
                    references = new List<IReference>();
                    externalReferences[ObjectIds.ObjectsFolder] = references;
                }

                devicenode.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
                references.Add(new NodeStateReference(ReferenceTypeIds.Organizes, false, devicenode.NodeId));
                AddPredefinedNode(SystemContext, devicenode);

                // The first session-limit check runs after 5000 ms; sessionchecker re-arms the
                // timer after each run.
                m_maxsessioncount = new Timer(sessionchecker, null, 5000, Timeout.Infinite);
                // The session manager may not exist yet during server startup, so the
                // SessionActivated hook is attached later from a background wait.
                if (Server.SessionManager == null) StartSessionManagerCreationTimer();

                // The calculation branch is built before the system branch. Both add themselves
                // under the Objects folder entry prepared above.
                InitializeCalculationEngine(externalReferences);
                InitializeSystemItems(externalReferences);
            }
        }

        /// <summary>
        /// async void, so the caller does not wait. A thread-pool task polls every 500 ms until the
        /// server's SessionManager exists, then attaches SessionActivated.
        /// </summary>
        private async void StartSessionManagerCreationTimer()
        {
            await Task.Run(() =>
            {
                while (Server.SessionManager == null) Thread.Sleep(500);
                Server.SessionManager.SessionActivated += SessionManager_SessionActivated;
            });
        }

        /// <summary>
        /// Contains no await, so the polling loop runs on the calling thread, blocking it until the
        /// SessionManager appears.
        /// </summary>
        private async Task HookupEvent()
        {
            while (Server.SessionManager == null) Thread.Sleep(500);
            Server.SessionManager.SessionActivated += SessionManager_SessionActivated;
        }

        /// <summary>
        /// Relays the plug-in's command request to PluginNodeManagerCommandRequest subscribers. A
        /// subscriber exception is logged instead of being passed back into the plug-in.
        /// </summary>
        private void RequestEventHandler(object sender, EventArgs e)
        {
            try
            {
                PluginNodeManagerCommandRequest?.Invoke(sender, e);
            }
            catch (Exception theException)
            {
                LogTrace.WriteError(string.Format("An error occurred when invoking {0}. Error: {1}", nameof(PluginNodeManagerCommandRequest), theException));
            }
        }

        /// <summary>
        /// Order matters. The CSV records are loaded into a fresh engine, and then the branch node
        /// is made. An existing CalculationBranch model is reused when this runs again. Finally
        /// each record becomes an item, because AddCalculationItem needs both calculationnode and
        /// CalculationBranch to be set.
        /// </summary>
        private void InitializeCalculationEngine(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            List<CsvCalculationFile> records = LoadCalculationCSV();
            CalculationEngine = CreateCalculationEngine();
            CalculationEngine.AddRecords(records);

            Device.CalculationBranch calculationbranch = CalculationBranch ?? new Device.CalculationBranch("_Calculations", "_Calculations", m_connectionlogger, m_TheDevice);
            AddCalculationBranch(calculationbranch, externalReferences);

            foreach (CsvCalculationFile record in records)
            {
                AddCalculationItem(record);
            }
        }

        /// <summary>
        /// The system branch model is created anew on each call, and AddSystemItems then adds its
        /// Service item.
        /// </summary>
        private void InitializeSystemItems(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            Device.CalculationBranch systembranch = new Device.CalculationBranch("_UASystem", "_UASystem", m_connectionlogger, m_TheDevice);
            AddSystemBranch(systembranch, externalReferences);
            AddSystemItems();
        }

        /// <summary>
        /// Creates the branch object node under the Objects folder. It expects externalReferences
        /// to already hold an ObjectsFolder list, which CreateAddressSpace guarantees. Any children
        /// the model already has get nodes and are registered in the device's item table before the
        /// fields are set.
        /// </summary>
        private void AddCalculationBranch(Device.CalculationBranch calculationbranch, IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            BaseObjectState branchnode = new BaseObjectState(null);
            branchnode.NodeId = new NodeId(calculationbranch.ItemID, NamespaceIndex);
            branchnode.BrowseName = new QualifiedName(calculationbranch.Name, NamespaceIndex);
            branchnode.DisplayName = branchnode.BrowseName.Name;
            branchnode.TypeDefinitionId = ObjectTypeIds.BaseObjectType;

            IList<IReference> references = null;
            externalReferences.TryGetValue(ObjectIds.ObjectsFolder, out references);
            branchnode.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
            references.Add(new NodeStateReference(ReferenceTypeIds.Organizes, false, branchnode.NodeId));
            AddPredefinedNode(SystemContext, branchnode);

            foreach (KeyValuePair<string, IDeviceChild> child in calculationbranch.Children)
            {
                BaseInstanceState childnode = CreateDeviceItem(branchnode, child.Value, ItemNamespaceIndex);
                // A child that is not an IDeviceItem is stored as null by the as-cast, so the
                // table entry exists but holds no item.
                m_TheDevice.DeviceItems[child.Key] = child.Value as IDeviceItem;
                branchnode.AddChild(childnode);
                AddPredefinedNode(SystemContext, childnode);
            }

            calculationnode = branchnode;
            CalculationBranch = calculationbranch;
            // Registers the branch with the wrapper, so lookups through the device can also reach
            // calculation children.
            m_TheDevice.AddToInternalList(calculationbranch);
        }

        /// <summary>
        /// Same steps as AddCalculationBranch, except that the system branch is not passed to the
        /// wrapper's internal list.
        /// </summary>
        private void AddSystemBranch(Device.CalculationBranch calculationbranch, IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            BaseObjectState branchnode = new BaseObjectState(null);
            branchnode.NodeId = new NodeId(calculationbranch.ItemID, NamespaceIndex);
            branchnode.BrowseName = new QualifiedName(calculationbranch.Name, NamespaceIndex);
            branchnode.DisplayName = branchnode.BrowseName.Name;
            branchnode.TypeDefinitionId = ObjectTypeIds.BaseObjectType;

            IList<IReference> references = null;
            externalReferences.TryGetValue(ObjectIds.ObjectsFolder, out references);
            branchnode.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
            references.Add(new NodeStateReference(ReferenceTypeIds.Organizes, false, branchnode.NodeId));
            AddPredefinedNode(SystemContext, branchnode);

            foreach (KeyValuePair<string, IDeviceChild> child in calculationbranch.Children)
            {
                BaseInstanceState childnode = CreateDeviceItem(branchnode, child.Value, ItemNamespaceIndex);
                m_TheDevice.DeviceItems[child.Key] = child.Value as IDeviceItem;
                branchnode.AddChild(childnode);
                AddPredefinedNode(SystemContext, childnode);
            }

            systemnode = branchnode;
            SystemBranch = calculationbranch;
        }

        /// <summary>
        /// Returns an empty list when the CSV file does not exist or cannot be parsed. A parse
        /// failure is logged with the file name. The resources and calculations outputs of the
        /// loader are not used.
        /// </summary>
        private List<CsvCalculationFile> LoadCalculationCSV()
        {
            List<CsvCalculationFile> records = new List<CsvCalculationFile>();
            if (File.Exists(CSVCacheFile))
            {
                try
                {
                    List<ResourceInfo> resources, calculations;
                    records = Excelxml.LoadCalculationCsvFile(CSVCacheFile, out resources, out calculations);
                }
                catch (Exception theException)
                {
                    m_connectionlogger.WriteError("16101321 - Problem");
                    m_connectionlogger.WriteError("OPC Expert error 12100507 - OPC Expert failed and could not open \"" + Path.GetFileName(CSVCacheFile) + "\".  This file is either corrupt or incorrect type.  The error is: " + Environment.NewLine + theException.ToString());
                }
            }
            return records;
        }

        /// <summary>
        /// Subscribes Calculation_Datachanged to the engine's CalculationUpdate, so timer-driven
        /// results reach items and subscribers.
        /// </summary>
        private Resources.CalculationEngine CreateCalculationEngine()
        {
            Resources.CalculationEngine engine = new Resources.CalculationEngine();
            engine.CalculationUpdate += Calculation_Datachanged;
            return engine;
        }

        /// <summary>
        /// Connect-time access check for an activated session. A denial throws the
        /// ServiceResultException chosen by GetSecurityException, with the session passed in so
        /// certificate-based rejection reasons can be considered.
        /// </summary>
        public void CheckPermissionsConnect(Session session)
        {
            SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Connect, session);
            if (!m_TheDevice.CheckPermissions(security))
            {
                throw GetSecurityException(security, session);
            }
        }

        /// <summary>
        /// The rejection clause decides the status only when the session has a client certificate
        /// and the security object carries no token. In every other case, including all callers
        /// that pass no session such as Browse, Read and Write, the decision falls to
        /// GetIdentityServiceResultException.
        /// </summary>
        private ServiceResultException GetSecurityException(SecurityObject security, Session session = null)
        {
            if (session?.ClientCertificate != null && security.SecurityToken == null)
            {
                switch (security.RejectionClause)
                {
                    case SecurityObject.RejectionType.UserAccount:
                        return new ServiceResultException(2149515264u, security.GetRejectionClauseDescription());
                    case SecurityObject.RejectionType.ApplicationCertificate:
                    case SecurityObject.RejectionType.SecurityEndpoint:
                        return new ServiceResultException(2149056512u, security.GetRejectionClauseDescription());
                    case SecurityObject.RejectionType.UserIdentity:
                    case SecurityObject.RejectionType.UserGroup:
                    case SecurityObject.RejectionType.WindowsUser:
                        return GetIdentityServiceResultException(security);
                    default:
                        // A rejection clause outside the listed cases gets a generic denial
                        // message and is logged as unspecified.
                        m_connectionlogger.WriteInfo("Client application access denied. Reason not specified.");
                        return new ServiceResultException(2149056512u, "The client application is denied access.");
                }
            }
            return GetIdentityServiceResultException(security);
        }

        /// <summary>
        /// Picks the status by identity type. UsernamePassword and the fall-through anonymous case
        /// share one code, and a certificate identity gets the other. Each path logs which identity
        /// was denied.
        /// </summary>
        private ServiceResultException GetIdentityServiceResultException(SecurityObject security)
        {
            switch (security.GetSessionIdentity())
            {
                case SecurityIdentityType.UsernamePassword:
                    m_connectionlogger.WriteInfo("Client Username/Password or Windows-User was denied access");
                    return new ServiceResultException(2149515264u, security.GetRejectionClauseDescription());
                case SecurityIdentityType.Certificate:
                    m_connectionlogger.WriteInfo("Client Identity Certificate was denied access");
                    return new ServiceResultException(2149056512u, security.GetRejectionClauseDescription());
            }

            m_connectionlogger.WriteInfo("Client Identity Anynomous was denied access");
            return new ServiceResultException(2149515264u, security.GetRejectionClauseDescription());
        }

        /// <summary>
        /// Passes session activations to the communication logger when it exists; otherwise nothing
        /// happens.
        /// </summary>
        private void SessionManager_SessionActivated(Session session, SessionEventReason reason)
        {
            m_communication_logger?.Connect(session, reason);
        }

        /// <summary>
        /// Formats Major.Minor.YYMM.DD.HH.MM. Build counts days after the base date in the code,
        /// and Revision counts two-second steps after midnight. So Revision 1830 is 3660 seconds
        /// and ends the string with ".01.01". The year part is not zero-padded.
        /// </summary>
        private string GetVersion(Version assemblyversion)
        {
            string version = "";
            DateTime builddate = new DateTime(2000, 1, 1);
            builddate = builddate.AddDays(assemblyversion.Build);
            DateTime buildtime = builddate.AddSeconds(assemblyversion.Revision * 2);
            version = assemblyversion.Major.ToString() + "." + assemblyversion.Minor.ToString() + "." + (buildtime.Year - 2000).ToString() + buildtime.Month.ToString("00") + "." + buildtime.Day.ToString("00") + "." + buildtime.Hour.ToString("00") + "." + buildtime.Minute.ToString("00");
            return version;
        }

        /// <summary>
        /// Raises SessionLimit only when the server has rejected at least one session and the
        /// current count equals MaxSessionCount. For example, a maximum of 100, 100 current
        /// sessions and 3 rejections raise it. A missing configuration makes the comparison false.
        /// </summary>
        private void sessionchecker(object state)
        {
            IServerInternal server = Server;
            bool rejectedsessions = server != null && server.ServerDiagnostics?.RejectedSessionCount > 0u;

            if (rejectedsessions)
            {
                uint currentsessions = Server.ServerDiagnostics.CurrentSessionCount;
                long? maximumsessions = m_applicationconfiguration?.ServerConfiguration.MaxSessionCount;
                if (currentsessions == maximumsessions)
                {
                    SessionLimit?.Invoke();
                }
            }

            // Re-arming a one-shot timer, instead of using a fixed period, starts the next wait
            // only after this check has finished, so checks never overlap.
            m_maxsessioncount.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Copies every appSettings key and value into a new NameValueCollection on each call,
        /// replacing m_settings with it.
        /// </summary>
        private NameValueCollection LoadConfigurationFile()
        {
            m_settings = new NameValueCollection();
            foreach (System.Configuration.KeyValueConfigurationElement element in m_execonfiguration.AppSettings.Settings)
            {
                m_settings.Add(element.Key, element.Value);
            }
            return m_settings;
        }

        /// <summary>
        /// Handles engine results keyed by formula. For each result, it finds the items whose
        /// formula list contains that key, keeps only calculation items and alarms whose result is
        /// an ItemVQT, and skips results whose value and status match the item. The rest update the
        /// item and are pushed to subscribers through QueueValue.
        /// </summary>
        private void Calculation_Datachanged(Dictionary<string, object> calculations)
        {
            // Engine callbacks can arrive after DeleteAddressSpace has cleared the wrapper; they
            // are dropped then.
            if (m_TheDevice == null) return;

            try
            {
                foreach (KeyValuePair<string, object> calculation in calculations)
                {
                    foreach (KeyValuePair<string, List<string>> formulas in CalculationEngine.ItemFormulasLookup)
                    {
                        // ItemFormulasLookup maps item IDs to formula strings, so a result's key
                        // is matched as a formula and the lookup key is the item to update.
                        if (!formulas.Value.Contains(calculation.Key)) continue;

                        IDeviceItem item;
                        // The item must also be in the wrapper's table; if it has been removed
                        // there, the result is skipped.
                        if (!m_TheDevice.DeviceItems.TryGetValue(formulas.Key, out item))
                        {
                            continue;
                        }

                        if (!(item is Device.CalculationItem) && !(item is AlarmsConditions.CalculationAlarm))
                        {
                            continue;
                        }

                        if (!(calculation.Value is ItemVQT)) continue;
                        ItemVQT vqt = (ItemVQT)calculation.Value;

                        // Value and status together decide whether anything changed. For example,
                        // the same value with a new status is still applied and queued.
                        bool samestatus = item.Properties.StatusCode == vqt.StatusCode;
                        // A null current value cannot call Equals. It is handled apart: the update
                        // is skipped only when the new value is also null and the status is
                        // unchanged.
                        if (item.Properties.Value == null)
                        {
                            item.SetValue(item.Properties.Value);
                            if (samestatus && vqt.Value == null)
                            {
                                continue;
                            }
                        }
                        else if (samestatus && item.Properties.Value.Equals(vqt.Value))
                        {
                            continue;
                        }

                        item.Properties.StatusCode = vqt.StatusCode;
                        item.Properties.SourceTimestamp = vqt.SourceTimeStamp;
                        // The server timestamp is set to the result's source timestamp, not to the
                        // current time.
                        item.Properties.ServerTimestamp = vqt.SourceTimeStamp;
                        item.SetValue(vqt.Value);
                        QueueValue(item);
                    }
                }
            }
            catch (Exception theException)
            {
                // Any failure is logged, and the rest of that callback's results are abandoned.
                m_connectionlogger?.WriteError(theException);
            }
        }

        /// <summary>
        /// Called by the plug-in and by the synchronous Read path. Holding the DataItems lock keeps
        /// delivery from interleaving with the monitored-item bookkeeping in Create and Delete. A
        /// failing item is logged and the loop moves on to the next one.
        /// </summary>
        private void Device_DataChanged(object sender, List<IDeviceItem> ChangedItems)
        {
            lock (DataItems)
            {
                foreach (IDeviceItem item in ChangedItems)
                {
                    try
                    {
                        // Timer-driven formulas keep snapshots of their inputs, and these are
                        // refreshed before any subscriber is notified.
                        SetCalculationEngineFormulaItemVQTs(item);
                        QueueValue(item);
                    }
                    catch (Exception theException)
                    {
                        m_connectionlogger?.WriteError(string.Format("{0}: Item \"{1}\" threw an error. Error: {2}", LogTrace.GetCurrentMethod(1), item.ItemID, theException));
                    }
                }
            }
        }

        /// <summary>
        /// Routes an item's value to every monitored item mapped to it in DataItems. When a
        /// monitored item watches another node, the item is an input: the calculations it feeds are
        /// recomputed and queued recursively. Otherwise the item's DataValues are queued directly.
        /// The node's DataType is refreshed at the end.
        /// </summary>
        private void QueueValue(IDeviceItem deviceitem)
        {
            HashSet<uint> monitoredids;
            // An item nobody monitors returns early, which also skips the DataType refresh.
            if (!DataItems.TryGetValue(deviceitem, out monitoredids)) return;

            foreach (uint monitoredid in monitoredids)
            {
                IDataChangeMonitoredItem monitoreditem;
                if (MonitoredItems.TryGetValue(monitoredid, out monitoreditem))
                {
                    string serverid = GetServerID((monitoreditem as Opc.Ua.Server.MonitoredItem).NodeId);
                    // Example: input "A" feeds "Calc1", and DataItems[A] holds 7, the ID of
                    // Calc1's monitored item. Item 7's node ID gives "Calc1", which differs from
                    // "A", so Calc1 is recomputed and QueueValue(Calc1) delivers it through
                    // DataItems[Calc1].
                    if (serverid != deviceitem.ServerID)
                    {
                        List<IDeviceItem> calculateditems = CalculateCalculations(deviceitem);
                        foreach (IDeviceItem calculateditem in calculateditems)
                        {
                            QueueValue(calculateditem);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Returns one value per buffered update, or a single current value.
                            // Each one is queued with its own status, so a burst of buffered
                            // changes reaches the client in order.
                            List<DataValue> datavalues = GetDataValuesFromItemValue(deviceitem);
                            foreach (DataValue datavalue in datavalues)
                            {
                                Opc.Ua.Server.MonitoredItem item = monitoreditem as Opc.Ua.Server.MonitoredItem;
                                if (item != null)
                                {
                                    item.QueueValue(datavalue, new ServiceResult(datavalue.StatusCode), true);
                                }
                            }
                        }
                        catch (Exception theException)
                        {
                            m_connectionlogger.WriteError(string.Format("An error occurred converting the value from item {0}, value: {1}, Datatype: {2}. Error: {3}", new object[] { deviceitem != null ? deviceitem.ServerID : null, deviceitem.Properties.GetValueAsString(), deviceitem.Properties.DataType, theException }));
                        }
                    }
                }
                else
                {
                    // The monitored item ID is no longer in the manager's collection; this is only
                    // logged.
                    m_connectionlogger.WriteInfo(string.Format("{0} did not contain key \"{1}\"", nameof(MonitoredItems), monitoredid));
                }
            }

            UpdateNodeDataType(deviceitem);
        }

        /// <summary>
        /// With the plug-in namespace, the whole NodeId string is the key, so it includes the
        /// namespace part. Otherwise only the identifier is used, so "ns=2;s=Tank" gives "Tank".
        /// Every dictionary and device lookup in this class uses this form.
        /// </summary>
        private string GetServerID(NodeId item)
        {
            return usepluginnamespace ? item.ToString() : item.Identifier?.ToString();
        }

        /// <summary>
        /// Returns an empty list when the item feeds no calculation. Otherwise, under the engine
        /// lock, it computes each dependent calculation that is present in the device table. It
        /// calls Calculate once per formula listed for that calculation, adding the item each time,
        /// so one formula gives one entry.
        /// </summary>
        private List<IDeviceItem> CalculateCalculations(IDeviceItem deviceitem)
        {
            if (!CalculationEngine.CalculationIDLookup.ContainsKey(deviceitem.ItemID))
            {
                return new List<IDeviceItem>();
            }

            lock (CalculationEngine)
            {
                List<IDeviceItem> calculateditems = new List<IDeviceItem>();
                List<string> calculationids = CalculationEngine.CalculationIDLookup[deviceitem.ItemID];
                foreach (string calculationid in calculationids)
                {
                    IDeviceItem calculationitem;
                    if (!m_TheDevice.DeviceItems.TryGetValue(calculationid, out calculationitem)) continue;

                    foreach (string formula in CalculationEngine.ItemFormulasLookup[calculationitem.ItemID])
                    {
                        Calculate(calculationitem);
                        calculateditems.Add(calculationitem);
                    }
                }
                return calculateditems;
            }
        }

        /// <summary>
        /// Maps a classic quality byte to a UA status. Above 255 is Bad, 192 and up is Good, 64 and
        /// up is Uncertain, and anything lower is Bad. For example, 216 gives Good, 68 gives
        /// Uncertain and 8 gives Bad. The raw quality is then passed to SetFlagBits.
        /// </summary>
        private StatusCode GetStatusCodeFromOPCQuality(uint quality)
        {
            StatusCode statuscode;
            if (quality > 255u) statuscode = new StatusCode(StatusCodes.Bad);
            else if (quality >= Qualities.OPC_QUALITY_GOOD) statuscode = new StatusCode(StatusCodes.Good);
            else if (quality >= Qualities.OPC_QUALITY_UNCERTAIN) statuscode = new StatusCode(StatusCodes.Uncertain);
            else statuscode = new StatusCode(StatusCodes.Bad);

            statuscode.SetFlagBits(quality);
            return statuscode;
        }

        /// <summary>
        /// Supplies the first value of a new or re-enabled monitored item. Unknown items fall back
        /// to the base node value. Calculation items that are not marked slow are recomputed under
        /// the engine lock first, so the client does not start from a stale result.
        /// </summary>
        protected override ServiceResult ReadInitialValue(ISystemContext context, NodeHandle handle, IDataChangeMonitoredItem2 monitoredItem)
        {
            m_connectionlogger?.WriteMethodLog(true, "ReadInitialValue: " + handle?.NodeId?.ToString());

            string serverid = GetServerID(handle.NodeId);
            IDeviceItem item = m_TheDevice.ReturnItem(serverid);
            if (item == null)
            {
                return base.ReadInitialValue(context, handle, monitoredItem);
            }

            if (item is Device.CalculationItem || item is AlarmsConditions.CalculationAlarm)
            {
                if (!CalculationEngine.IsSlowCalculate(item.ItemID))
                {
                    lock (CalculationEngine)
                    {
                        Calculate(item);
                    }
                }
            }

            // A null value also defers to the base node value; otherwise the converted item value
            // is queued to the monitored item.
            if (item.Properties.Value == null)
            {
                base.ReadInitialValue(context, handle, monitoredItem);
            }
            else
            {
                DataValue datavalue = GetDataValueFromItemValue(item);
                ((IDataChangeMonitoredItem)monitoredItem).QueueValue(datavalue, ServiceResult.Good);
            }

            m_connectionlogger?.WriteMethodLog(false, "ReadInitialValue: " + handle?.NodeId?.ToString());
            // Returns a zero status in every path that gets this far, including after the base
            // read.
            return new ServiceResult(0u);
        }

        /// <summary>
        /// Collects the current value, status and timestamps of each input, logging and skipping
        /// any the device cannot return. It evaluates the item's first formula with its data type,
        /// and writes the result into the calculation item.
        /// </summary>
        private void Calculate(IDeviceItem calculationitem)
        {
            Dictionary<string, ItemVQT> inputs = new Dictionary<string, ItemVQT>();
            foreach (string inputid in CalculationEngine.InputItemLookup[calculationitem.ItemID])
            {
                IDeviceItem input = m_TheDevice.ReturnItem(inputid);
                if (input == null)
                {
                    m_connectionlogger.WriteInfo("IDevice.ReturnItem returned NULL when fetching input item \"" + inputid + "\"");
                }
                else
                {
                    inputs[input.ItemID] = new ItemVQT(input.Properties.Value, input.Properties.StatusCode, input.Properties.SourceTimestamp, input.Properties.ServerTimestamp);
                }
            }

            string formula = CalculationEngine.ItemFormulasLookup[calculationitem.ItemID].First();
            ItemVQT result = CalculationEngine.Calculate(inputs, formula, calculationitem.Properties.DataType, false);
            // When the engine returns this particular status, the item keeps its previous value,
            // status and timestamp.
            if (result.StatusCode == 10616832u) return;

            calculationitem.Properties.StatusCode = result.StatusCode;
            calculationitem.Properties.SourceTimestamp = result.SourceTimeStamp;
            calculationitem.SetValue(result.Value);

            if (calculationitem is AlarmsConditions.CalculationAlarm)
            {
                // An alarm fires when its result prints as true.ToString() ("True"). Any other
                // value, such as false or null, raises nothing.
                if (calculationitem.Properties.Value.ToString() == true.ToString())
                {
                    Calculation_Alarm(calculationitem);
                }
            }
        }

        private void Calculation_Alarm(IDeviceItem calculationitem)
        {
            sendAlarmConditionEvent(calculationitem);
        }

        /// <summary>
        /// Under Lock, asks the device for a child and its browse path. It creates nodes level by
        /// level from the root down to the child, and records the child's node in UndefinedItems so
        /// Browse keeps hiding it. Returns null without creating anything when the device does not
        /// know the ID.
        /// </summary>
        private IDeviceChild CreateNodesAndAddToCache(string childID, ChildType nodetype)
        {
            m_connectionlogger?.WriteMethodLog(true, string.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, nodetype));

            lock (Lock)
            {
                PlugIn.ChildReference reference = m_TheDevice.GetChildByID(childID, nodetype);
                IDeviceChild child = reference.TheChild;
                if (child == null)
                {
                    m_connectionlogger?.WriteMethodLog(false, string.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, nodetype));
                    return null;
                }

                // The root node is found by matching predefined node identifiers against the
                // device name, which is how CreateAddressSpace assigned it.
                NodeId devicenodeid = PredefinedNodes.FirstOrDefault(kvp => kvp.Key.Identifier?.ToString() == m_TheDevice.Name).Key;
                NodeHandle handle = GetManagerHandle(SystemContext, devicenodeid, null);

                // Each path level must get a node before its child can be created, so the handle
                // moves one level down after every CreateNodes call.
                foreach (IDeviceChild pathchild in reference.BrowsePath)
                {
                    CreateNodes(handle, new List<IDeviceChild>() { pathchild });
                    BaseInstanceState pathnode = handle.Node.FindChild(SystemContext, new QualifiedName(pathchild.ItemID, ItemNamespaceIndex));
                    handle = GetManagerHandle(SystemContext, pathnode.NodeId, null);
                }

                CreateNodes(handle, new List<IDeviceChild>() { child });

                string serverid = m_TheDevice.ReturnServerItemID(child.ItemID);
                // A node already recorded as a placeholder is not added a second time.
                if (!UndefinedItems.ContainsKey(serverid))
                {
                    UndefinedItems.Add(serverid, handle.Node.FindChild(SystemContext, new QualifiedName(serverid, ItemNamespaceIndex)));
                }

                m_connectionlogger?.WriteMethodLog(false, string.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, nodetype));
                return child;
            }
        }

        /// <summary>
        /// Builds the access-check request for a node. It resolves the item ID and kind, then
        /// collects the resource chain from the item up to the device, and describes the endpoint
        /// and session. The Connect access type returns a smaller object without the resource
        /// chain. Returns null when the node is neither an item nor a branch.
        /// </summary>
        private SecurityObject CreateSecurityObject(UserAccessControlManager.AccessType accesstype, NodeId nodeid, OperationContext context, NodeHandle handle = null, string parent = null)
        {
            string itemid;
            ChildType itemtype = ChildType.Branch;
            // The calculation branch and the device root are taken as branches directly. Any other
            // ID is looked up first as an item, then as a branch.
            string serverid = GetServerID(nodeid);

            if (serverid == CalculationBranch?.ItemID)
            {
                itemid = serverid;
            }
            else if (serverid != m_TheDevice.NodeID)
            {
                string childid = GetServerID(nodeid);
                IDeviceChild child = m_TheDevice.ReturnItem(childid);
                if (child == null)
                {
                    child = m_TheDevice.ReturnBranch(childid);
                }
                if (child == null)
                {
                    return null;
                }
                itemtype = child is IDeviceItem ? ChildType.Item : ChildType.Branch;
                itemid = child.ItemID;
            }
            else
            {
                itemid = serverid;
            }

            // Two parallel descriptions of the same chain: resourceids holds only IDs, and
            // resourcepath pairs each ID with its kind.
            List<string> resourceids = new List<string>();
            List<KeyValuePair<string, string>> resourcepath = new List<KeyValuePair<string, string>>();
            BaseObjectState node = handle?.Node as BaseObjectState;

            // With a node handle, the chain comes from node parents and ends when a parent is null
            // or is not a BaseObjectState. The item itself goes first when the walk did not
            // include it.
            if (node != null)
            {
                for (; node != null; node = (BaseObjectState)node.Parent)
                {
                    resourceids.Add(GetServerID(node.NodeId));
                    resourcepath.Add(new KeyValuePair<string, string>(GetServerID(node.NodeId), string.Empty));
                }

                if (!resourcepath.Any(i => i.Key == itemid))
                {
                    resourceids.Insert(0, itemid);
                    resourcepath.Insert(0, new KeyValuePair<string, string>(itemid, itemtype.ToString()));
                }
            }
            else
            {
                // Without a handle, the chain is built from the device's browse path. That path is
                // walked from the device downward in CreateNodesAndAddToCache, so reading it
                // backwards lists the nearest parent first.
                PlugIn.ChildReference reference = m_TheDevice.GetChildByID(itemid, itemtype);
                resourceids.Add(itemid);
                resourcepath.Add(new KeyValuePair<string, string>(itemid, itemtype.ToString()));

                // Adds the browsing level as the parent when it is not the last step of the browse
                // path. This lets Browse checks on children include the branch being browsed.
                if (!string.IsNullOrEmpty(parent) && reference.BrowsePath.LastOrDefault()?.ItemID != parent)
                {
                    resourceids.Add(parent);
                    resourcepath.Add(new KeyValuePair<string, string>(parent, "branch"));
                }

                // Example: item "T1" with browse path [Area, Line] gives T1, Line, Area, then the
                // device name.
                for (int index = reference.BrowsePath.Count - 1; index >= 0; index--)
                {
                    IDeviceChild pathchild = reference.BrowsePath[index];
                    resourceids.Add(pathchild.ItemID);
                    resourcepath.Add(new KeyValuePair<string, string>(pathchild.ItemID, pathchild.GetType().Name));
                }

                // The device name closes the chain unless the checked item is the device itself.
                if (resourcepath.FirstOrDefault().Key != m_TheDevice.Name)
                {
                    resourcepath.Add(new KeyValuePair<string, string>(m_TheDevice.Name, m_TheDevice.GetType().Name));
                }

                if (resourceids.FirstOrDefault() != m_TheDevice.Name)
                {
                    resourceids.Add(m_TheDevice.Name);
                }
            }

            EndpointDescription endpointdescription = context.ChannelContext.EndpointDescription;
            string endpointurl = endpointdescription.EndpointUrl;
            // Keeps the part after '#' of the security policy URI, so a URI ending in
            // "#Basic256Sha256" gives "Basic256Sha256".
            string securitypolicy = new UriBuilder(endpointdescription.SecurityPolicyUri).Fragment.TrimStart(new char[] { '#' });
            string securitymode = endpointdescription.SecurityMode.ToString();
            // Keeps the last path segment of the transport profile URI, for example
            // "uatcp-uasc-uabinary".
            string transportprofile = endpointdescription.TransportProfileUri?.Split(new char[] { '/' }).LastOrDefault();
            SecurityEndpoint endpoint = new SecurityEndpoint(endpointurl, securitypolicy, securitymode, transportprofile);

            SecurityObject security;
            // Connect checks need the identity token, certificates and session details, but no
            // item or resource path.
            if (accesstype == UserAccessControlManager.AccessType.Connect)
            {
                security = new SecurityObject(accesstype, context.UserIdentity.GetIdentityToken(), context.Session.ClientCertificate.SerialNumber);
                security.IdentityCertificate = (context.Session.IdentityToken as X509IdentityToken)?.Certificate;
                security.Certificate = context.Session.ClientCertificate;
                security.WindowsUsername = WindowsIdentity.GetCurrent().Name;
                security.SessionID = context.Session.Id.Identifier.ToString();
                security.SessionClientDescription = context.Session.SessionDiagnostics.ClientDescription.ApplicationUri;
                security.SessionClientApplicationName = context.Session.SessionDiagnostics.ClientDescription.ApplicationName.Text;
                return security;
            }

            security = new SecurityObject(accesstype, itemid, WindowsIdentity.GetCurrent().Name, context.UserIdentity.DisplayName, context.Session.ClientCertificate, endpoint, context.UserIdentity.GetIdentityToken(), resourceids);
            security.IdentityCertificate = (context.Session.IdentityToken as X509IdentityToken)?.Certificate;
            security.Certificate = context.Session.ClientCertificate;
            security.SessionID = context.Session.Id.Identifier.ToString();
            security.SessionClientDescription = context.Session.SessionDiagnostics.ClientDescription.ApplicationUri;
            security.SessionClientApplicationName = context.Session.SessionDiagnostics.ClientDescription.ApplicationName.Text;
            security.ResourcePath = resourcepath;
            return security;
        }

        /// <summary>
        /// Returns the item for a node from the device's cache. On a miss, it asks the device to
        /// find and create it, logging each step. Returns null when neither step finds it.
        /// </summary>
        private IDeviceChild CreatePluginChild(NodeId nodeid)
        {
            string serverid = GetServerID(nodeid);
            IDeviceChild child = m_TheDevice.ReturnItem(serverid);

            if (child == null)
            {
                m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (CreatePluginChild))", serverid));
                m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");
                child = CreateNodesAndAddToCache(serverid, ChildType.Item) as IDeviceItem;
                if (child == null)
                {
                    m_connectionlogger?.WriteError("The item could not be found in the device: " + serverid);
                    m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");
                    return null;
                }
                m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
            }

            return child;
        }

        /// <summary>
        /// Connect check built from an activated session alone. The client certificate may be null
        /// here, hence the ?. on its serial number.
        /// </summary>
        private SecurityObject CreateSecurityObject(UserAccessControlManager.AccessType accesstype, Session session)
        {
            SecurityObject security = new SecurityObject(accesstype, session.Identity.GetIdentityToken(), session.ClientCertificate?.SerialNumber);
            security.IdentityCertificate = (session.IdentityToken as X509IdentityToken)?.Certificate;
            security.Certificate = session.ClientCertificate;
            security.WindowsUsername = WindowsIdentity.GetCurrent().Name;
            security.SessionID = session.Id.Identifier.ToString();
            security.ActivatedSession = true;
            security.SessionClientDescription = session.SessionDiagnostics.ClientDescription.ApplicationUri;
            security.SessionClientApplicationName = session.SessionDiagnostics.ClientDescription.ApplicationName.Text;
            return security;
        }

        /// <summary>
        /// Deletes one monitored item. The base is called first, then the monitored ID is removed
        /// from the item's set in DataItems and the device is told to remove the item from its
        /// subscription. When the set becomes empty, the item is dropped from DataItems. Failures
        /// are logged and yield a null result.
        /// </summary>
        protected override ServiceResult DeleteMonitoredItem(ServerSystemContext context, IMonitoredItem monitoredItem, NodeHandle handle)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, new object[] { "DeleteMonitoredItem: ", GetServerID(handle?.NodeId) });
                try
                {
                    ServiceResult result = base.DeleteMonitoredItem(context, monitoredItem, handle);

                    DeviceSubscription subscription;
                    subscriptions.TryGetValue(monitoredItem.SubscriptionId, out subscription);
                    IDeviceItem item = m_TheDevice.ReturnItem(GetServerID((monitoredItem as Opc.Ua.Server.MonitoredItem).NodeId));

                    HashSet<uint> monitoredids;
                    lock (DataItems)
                    {
                        DataItems.TryGetValue(item, out monitoredids);
                    }
                    monitoredids?.Remove(monitoredItem.Id);

                    m_TheDevice.RemoveItems(subscription, new List<IDeviceItem>() { item });

                    lock (DataItems)
                    {
                        if (monitoredids?.Count == 0) DataItems.Remove(item);
                    }

                    m_connectionlogger?.WriteMethodLog(false, new object[] { "DeleteMonitoredItem: ", GetServerID(handle?.NodeId) });
                    return result;
                }
                catch (Exception theException)
                {
                    m_connectionlogger?.WriteError("An error occurred in DeleteMonitored: " + theException.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Deletes in bulk after the base call. Device items of this namespace are grouped per
        /// device subscription. For a calculation, its timer loop at the subscription rate is
        /// stopped and its inputs are queued for removal instead of the calculation itself. Then
        /// each group is removed from the device, and an emptied subscription is removed too.
        /// </summary>
        public override void DeleteMonitoredItems(OperationContext context, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, new object[] { "DeleteMonitoredItems: ", monitoredItems.Count });
                try
                {
                    base.DeleteMonitoredItems(context, monitoredItems, processedItems, errors);

                    Dictionary<DeviceSubscription, List<IDeviceItem>> itemstoremove = new Dictionary<DeviceSubscription, List<IDeviceItem>>();
                    for (int index = 0; index < monitoredItems.Count; index++)
                    {
                        NodeId nodeid = (monitoredItems[index] as Opc.Ua.Server.MonitoredItem).NodeId;
                        // Items of other node managers, for example server event items, are
                        // ignored here.
                        if (!IsNodeIdInNamespace(nodeid)) continue;

                        DeviceSubscription subscription;
                        subscriptions.TryGetValue(monitoredItems[index].SubscriptionId, out subscription);
                        // One removal list is kept per device subscription, so each subscription
                        // gets a single RemoveItems call.
                        if (!itemstoremove.ContainsKey(subscription)) itemstoremove.Add(subscription, new List<IDeviceItem>());

                        IDeviceItem item = m_TheDevice.ReturnItem(GetServerID(nodeid));
                        if (item != null)
                        {
                            lock (DataItems)
                            {
                                HashSet<uint> monitoredids;
                                if (DataItems.TryGetValue(item, out monitoredids))
                                {
                                    monitoredids?.Remove(monitoredItems[index].Id);
                                    if (monitoredids?.Count == 0)
                                    {
                                        DataItems.Remove(item);
                                    }
                                }
                            }
                        }

                        // A calculation is not a device item on the plug-in side, so its inputs
                        // are what the device actually removes.
                        if (item is Device.CalculationItem || item is AlarmsConditions.CalculationAlarm)
                        {
                            string formula = CalculationEngine.ItemFormulasLookup[item.ItemID].FirstOrDefault();
                            CalculationEngine.RemoveFromLoop(subscription.UpdateRate, formula);
                            foreach (string inputid in CalculationEngine.InputItemLookup[item.ItemID])
                            {
                                IDeviceItem input = m_TheDevice.ReturnItem(inputid);
                                if (!itemstoremove[subscription].Contains(input)) itemstoremove[subscription].Add(input);
                            }
                        }
                        else if (!itemstoremove[subscription].Contains(item))
                        {
                            itemstoremove[subscription].Add(item);
                        }

                        // The item is marked as handled at its request position.
                        processedItems[index] = true;
                    }

                    foreach (KeyValuePair<DeviceSubscription, List<IDeviceItem>> pair in itemstoremove)
                    {
                        m_connectionlogger.WriteInfo("21122116 - Innersubscription.RemoveItems");
                        if (pair.Key != null)
                        {
                            m_TheDevice.RemoveItems(pair.Key, pair.Value);
                        }
                        // A device subscription left with no items is removed as well.
                        if (pair.Key.Items.Count == 0) m_TheDevice.RemoveSubscription(pair.Key);
                    }

                    m_connectionlogger?.WriteMethodLog(false, new object[] { "DeleteMonitoredItems: ", monitoredItems.Count });
                }
                catch (Exception theException)
                {
                    m_connectionlogger?.WriteError("An error occurred in DeleteMonitoredItems: " + theException.ToString());
                }
            }
        }

        /// <summary>
        /// Adds only method-entry and method-exit logging around the base implementation, under the
        /// same lock as the bulk calls.
        /// </summary>
        protected override ServiceResult CreateMonitoredItem(ServerSystemContext context, NodeHandle handle, uint subscriptionId, double publishingInterval, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequest itemToCreate, ref long globalIdCounter, out MonitoringFilterResult filterResult, out IMonitoredItem monitoredItem)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, new object[] { "CreateMonitoredItem: ", handle.NodeId?.ToString() });
                m_connectionlogger?.WriteMethodLog(false, new object[] { "CreateMonitoredItem: ", handle.NodeId?.ToString() });
                return base.CreateMonitoredItem(context, handle, subscriptionId, publishingInterval, diagnosticsMasks, timestampsToReturn, itemToCreate, ref globalIdCounter, out filterResult, out monitoredItem);
            }
        }

        /// <summary>
        /// Runs under the manager's own lock. It prefetches the requested items in one device call,
        /// classifies each request, lets the base create the UA monitored items, and then
        /// subscribes the collected device items under a device subscription named by the UA
        /// subscription ID. Finally it links each monitored item ID to its device items in
        /// DataItems and switches non-disabled items to Reporting.
        /// </summary>
        public override void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults, IList<IMonitoredItem> monitoredItems, ref long globalIdCounter)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, "CreateMonitoredItems");
                m_communication_logger?.CreateMonitoredItems(context, subscriptionId, publishingInterval, timestampsToReturn, itemsToCreate, errors, filterResults, monitoredItems, globalIdCounter);

                // Working sets: subscribeitems go to the plug-in, monitoreddeviceitems are linked
                // in DataItems, and requestindexes maps an item to the request it answers.
                // calculationinputs lists each calculation's inputs, and the remaining lists
                // collect the items to enable and their errors.
                List<IDeviceItem> subscribeitems = new List<IDeviceItem>();
                List<IDeviceItem> monitoreddeviceitems = new List<IDeviceItem>();
                Dictionary<IDeviceItem, int> requestindexes = new Dictionary<IDeviceItem, int>();
                Dictionary<IDeviceItem, List<IDeviceItem>> calculationinputs = new Dictionary<IDeviceItem, List<IDeviceItem>>();
                List<IMonitoredItem> itemstoenable = new List<IMonitoredItem>();
                IList<bool> processeditems = new List<bool>();
                IList<ServiceResult> enablederrors = new List<ServiceResult>();
                List<int> enabledindexes = new List<int>();
                List<string> requestedids = new List<string>();

                // The root and the calculation branch node are excluded, because they are not
                // device items.
                foreach (MonitoredItemCreateRequest request in itemsToCreate)
                {
                    if (IsNodeIdInNamespace(request.ItemToMonitor.NodeId) && IsDeviceNode(request.ItemToMonitor.NodeId))
                    {
                        requestedids.Add(GetServerID(request.ItemToMonitor.NodeId));
                    }
                }

                // Fetches every requested child in one batch, so the lookups in the next loop hit
                // the cache.
                m_TheDevice.GetChildrenByID(requestedids, ChildType.Item);

                foreach (MonitoredItemCreateRequest request in itemsToCreate)
                {
                    if (!IsNodeIdInNamespace(request.ItemToMonitor.NodeId) || !IsDeviceNode(request.ItemToMonitor.NodeId)) continue;

                    // A request whose item cannot be found is left untouched; the base call then
                    // handles it.
                    IDeviceChild child = CreatePluginChild(request.ItemToMonitor.NodeId);
                    if (child == null)
                    {
                        continue;
                    }

                    string itemid = GetServerID(request.ItemToMonitor.NodeId);
                    if (m_TheDevice.HasAccessControl)
                    {
                        SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Read, request.ItemToMonitor.NodeId, context, null, null);
                        if (!m_TheDevice.CheckPermissions(security))
                        {
                            // A denied request gets its error from the security exception and is
                            // marked Processed, so the base call skips it. The lookup takes the
                            // first request with the same server ID, so among duplicates the first
                            // one carries the error.
                            subscribeitems.Add(null);
                            MonitoredItemCreateRequest denied = itemsToCreate.FirstOrDefault(i => GetServerID(i.ItemToMonitor.NodeId) == itemid);
                            denied.Processed = true;
                            errors[itemsToCreate.IndexOf(denied)] = new ServiceResult(GetSecurityException(security).StatusCode);
                            continue;
                        }
                    }

                    // Methods are not subscribed on the device; a null placeholder stands in their
                    // place.
                    if (child is IDeviceMethod)
                    {
                        subscribeitems.Add(null);
                        continue;
                    }

                    if (child is Device.CalculationItem || child is AlarmsConditions.CalculationAlarm)
                    {
                        // A calculation without inputs produces values only from its timer loop,
                        // so the loop is started and the calculation itself is monitored.
                        if (CalculationEngine.InputItemLookup[child.ItemID].Count == 0)
                        {
                            StartCalculationLoopForDeviceItem(child, publishingInterval);
                            monitoreddeviceitems.Add(child as IDeviceItem);
                        }
                        else
                        {
                            List<string> inputids = CalculationEngine.InputItemLookup[child.ItemID];
                            List<string> timerinputids;
                            // A timer formula uses its timer inputs in place of the parsed inputs.
                            // It also starts its loop and is monitored itself.
                            if (CalculationEngine.TimerInputItemLookup.TryGetValue(child.ItemID, out timerinputids))
                            {
                                inputids = timerinputids;
                                StartCalculationLoopForDeviceItem(child, publishingInterval);
                                monitoreddeviceitems.Add(child as IDeviceItem);
                            }

                            m_TheDevice.GetChildrenByID(inputids, ChildType.Item);
                            foreach (string inputid in inputids)
                            {
                                // Inputs are subscribed on the device, but their request index
                                // points at the calculation's request. So an input's add error
                                // lands on that request, and DataItems links the input to the
                                // calculation's monitored item.
                                IDeviceItem input = CreatePluginChild((NodeId)new ExpandedNodeId(inputid, ItemNamespaceIndex)) as IDeviceItem;
                                if (!subscribeitems.Contains(input)) subscribeitems.Add(input);
                                if (!monitoreddeviceitems.Contains(input)) monitoreddeviceitems.Add(input);
                                if (!requestindexes.ContainsKey(input)) requestindexes[input] = itemsToCreate.IndexOf(request);
                                if (!calculationinputs.ContainsKey(child as IDeviceItem)) calculationinputs[child as IDeviceItem] = new List<IDeviceItem>();
                                calculationinputs[child as IDeviceItem].Add(input);
                                // The calculation is added once per input. The duplicates do no
                                // harm, because DataItems stores HashSets and itemstoenable is
                                // checked with Contains.
                                monitoreddeviceitems.Add(child as IDeviceItem);
                            }
                        }
                    }
                    else if (!(child is Device.CalculationAttribute))
                    {
                        if (child is IDeviceItem)
                        {
                            // An item reached without a node yet gets one first, so the base call
                            // can find a handle for it.
                            if (GetManagerHandle(request.ItemToMonitor.NodeId) == null)
                            {
                                CreateNodesAndAddToCache(itemid, ChildType.Item);
                            }
                            subscribeitems.Add(child as IDeviceItem);
                            monitoreddeviceitems.Add(child as IDeviceItem);
                        }
                        else
                        {
                            // Branches and other non-item children are marked Processed, so the
                            // base call skips them.
                            request.Processed = true;
                        }
                    }

                    if (child is IDeviceItem) requestindexes[child as IDeviceItem] = itemsToCreate.IndexOf(request);
                }

                // The base call fills monitoredItems and errors at the same positions as
                // itemsToCreate, which the requestindexes lookups below depend on.
                base.CreateMonitoredItems(context, subscriptionId, publishingInterval, timestampsToReturn, itemsToCreate, errors, filterResults, monitoredItems, ref globalIdCounter);

                if (subscribeitems.Count > 0)
                {
                    // The interval's text is parsed as an integer. A whole value like 1000 prints
                    // as "1000" and parses, while a fractional one such as 250.5 makes int.Parse
                    // throw.
                    int updaterate = int.Parse(publishingInterval.ToString());
                    // The device may revise the update rate through the ref argument. The
                    // subscription is enabled and filled in one pass.
                    DeviceSubscription subscription = m_TheDevice.AddSubscription(subscriptionId.ToString(), false, ref updaterate);
                    m_TheDevice.EnableSubscription(subscription, true);
                    m_TheDevice.AddItems(subscription, subscribeitems);
                    // The first device subscription stored for a UA subscription ID stays in the
                    // map.
                    if (!subscriptions.ContainsKey(subscriptionId)) subscriptions.Add(subscriptionId, subscription);
                }

                foreach (IDeviceItem deviceitem in monitoreddeviceitems)
                {
                    // The monitored item is found through the request index recorded for the item.
                    IMonitoredItem monitoreditem = monitoredItems[requestindexes[deviceitem]];
                    if (deviceitem == null) continue;
                    if (monitoreditem == null) continue;

                    // A non-zero ResultID means the device rejected the item; that number is
                    // returned as the request's error.
                    if (deviceitem.Properties.ResultID != 0)
                    {
                        m_connectionlogger?.WriteError("The item: " + deviceitem.ItemID + " failed to add with error: " + deviceitem.Properties.ResultID.ToString());
                        errors[requestindexes[deviceitem]] = new ServiceResult((uint)deviceitem.Properties.ResultID);
                    }
                    else
                    {
                        lock (DataItems)
                        {
                            HashSet<uint> monitoredids;
                            DataItems.TryGetValue(deviceitem, out monitoredids);
                            if (monitoredids == null) DataItems.Add(deviceitem, new HashSet<uint>());
                            DataItems[deviceitem].Add(monitoreditem.Id);

                            // A calculation's inputs are also linked to the calculation's
                            // monitored item, so input changes trigger recalculation in
                            // QueueValue.
                            if (deviceitem is Device.CalculationItem || deviceitem is AlarmsConditions.CalculationAlarm)
                            {
                                if (calculationinputs.ContainsKey(deviceitem))
                                {
                                    foreach (IDeviceItem input in calculationinputs[deviceitem])
                                    {
                                        if (!DataItems.ContainsKey(input)) DataItems.Add(input, new HashSet<uint>());
                                        DataItems[input].Add(monitoreditem.Id);
                                    }
                                }
                            }

                            // Items the client did not ask to be disabled are switched to
                            // Reporting through the list overload. That overload also enables them
                            // on the device and queues their initial values.
                            if (monitoreditem.MonitoringMode != MonitoringMode.Disabled)
                            {
                                if (!itemstoenable.Contains(monitoreditem))
                                {
                                    itemstoenable.Add(monitoreditem);
                                    processeditems.Add(false);
                                    enablederrors.Add(null);
                                    enabledindexes.Add(requestindexes[deviceitem]);
                                }
                            }
                        }
                    }
                }

                if (itemstoenable.Count > 0)
                {
                    SetMonitoringMode(context, MonitoringMode.Reporting, itemstoenable, processeditems, enablederrors);
                    // Errors from enabling are copied back to the positions of the original
                    // requests.
                    for (int index = 0; index < enabledindexes.Count; index++) errors[enabledindexes[index]] = enablederrors[index];
                }

                m_connectionlogger?.WriteMethodLog(false, "CreateMonitoredItems");
            }
        }

        /// <summary>
        /// False for the device root and the calculation branch node, true for everything else. It
        /// needs calculationnode to be set.
        /// </summary>
        private bool IsDeviceNode(NodeId nodeId)
        {
            if (nodeId.Identifier.ToString() == m_TheDevice.NodeID) return false;
            else if (nodeId.Identifier.ToString() == calculationnode.NodeId.Identifier.ToString()) return false;
            else return true;
        }

        /// <summary>
        /// Under the manager's own lock. Collects the device items behind the monitored items; for
        /// calculations these are their inputs. Enables or disables them on the device in one call,
        /// then applies the base mode per item and queues an initial value whenever the mode
        /// enables sampling.
        /// </summary>
        public override void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, string.Format("SetMonitoringMode for {0} items.  Setting to: {1}", MonitoredItems.Count, monitoringMode));

                List<IDeviceItem> deviceitems = new List<IDeviceItem>();
                // Both Sampling and Reporting count as enabled on the device; only Disabled turns
                // items off.
                bool enable = monitoringMode == MonitoringMode.Sampling || monitoringMode == MonitoringMode.Reporting;
                uint subscriptionid = 0u;

                for (int index = 0; index < monitoredItems.Count; index++)
                {
                    if (monitoredItems[index] == null) continue;

                    string itemid = GetServerID((monitoredItems[index] as Opc.Ua.Server.MonitoredItem).NodeId);
                    IDeviceItem deviceitem = m_TheDevice.ReturnItem(itemid);
                    // Items unknown to the device get an error at their position and are left out
                    // of the device call.
                    if (deviceitem == null)
                    {
                        errors[index] = new ServiceResult(new StatusCode(2151546880u));
                        continue;
                    }

                    if (deviceitem is Device.CalculationItem || deviceitem is AlarmsConditions.CalculationAlarm)
                    {
                        foreach (string inputid in CalculationEngine.InputItemLookup[deviceitem.ItemID])
                        {
                            IDeviceChild input = CreatePluginChild((NodeId)new ExpandedNodeId(inputid, ItemNamespaceIndex));
                            deviceitems.Add(input as IDeviceItem);
                        }
                    }
                    else
                    {
                        deviceitems.Add(deviceitem);
                    }
                    // The device subscription is taken from the last non-null monitored item and
                    // used for the whole batch.
                    subscriptionid = monitoredItems[index].SubscriptionId;
                }

                DeviceSubscription subscription;
                subscriptions.TryGetValue(subscriptionid, out subscription);
                // A missing device subscription is only logged, and the EnableItems call below
                // still runs.
                if (subscription == null)
                {
                    m_connectionlogger?.WriteError("An error occurred in SetMonitoringMode trying to enable items.  We could not find the device subscription for the monitored items.");
                }

                m_TheDevice.EnableItems(subscription, deviceitems, enable);

                // Gives the base calls a system context tied to this operation's session and user.
                ServerSystemContext systemcontext = SystemContext.Copy(context);
                for (int index = 0; index < monitoredItems.Count; index++)
                {
                    // Items of other node managers (e.g. events of the Server object) are left to them.
                    if (monitoredItems[index] == null || monitoredItems[index].NodeManager != this) continue;

                    processedItems[index] = true;
                    NodeHandle handle = (NodeHandle)monitoredItems[index].ManagerHandle;
                    errors[index] = base.SetMonitoringMode(systemcontext, monitoredItems[index], monitoringMode, handle);
                    if (enable)
                    {
                        ReadInitialValue(systemcontext, handle, monitoredItems[index] as Opc.Ua.Server.MonitoredItem);
                    }
                }

                m_connectionlogger?.WriteMethodLog(false, string.Format("SetMonitoringMode for {0} items.  Setting to: {1}", MonitoredItems.Count, monitoringMode));
            }
        }

        /// <summary>
        /// Single-item form under the same lock. It enables or disables the item on the device,
        /// applies the base mode, and queues an initial value when enabled. Sampling counts as
        /// enabled here as well.
        /// </summary>
        protected override ServiceResult SetMonitoringMode(ServerSystemContext context, IMonitoredItem monitoredItem, MonitoringMode monitoringMode, NodeHandle handle)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, string.Format("SetMonitoringMode for {0} to:{1}", handle?.NodeId?.ToString(), monitoringMode));

                bool enable = monitoringMode != MonitoringMode.Disabled;

                IDeviceItem deviceitem = m_TheDevice.ReturnItem(GetServerID((monitoredItem as Opc.Ua.Server.MonitoredItem).NodeId));
                if (deviceitem == null)
                {
                    return new ServiceResult(new StatusCode(2151546880u));
                }

                // The device subscription comes from the map filled by CreateMonitoredItems.
                DeviceSubscription subscription = subscriptions[monitoredItem.SubscriptionId];
                m_TheDevice.EnableItems(subscription, new List<IDeviceItem>() { deviceitem }, enable);

                ServiceResult result = base.SetMonitoringMode(context, monitoredItem, monitoringMode, handle);
                if (enable) ReadInitialValue(context, handle, monitoredItem as Opc.Ua.Server.MonitoredItem);

                m_connectionlogger?.WriteMethodLog(false, string.Format("SetMonitoringMode for {0} to:{1}", handle?.NodeId?.ToString(), monitoringMode));
                return result;
            }
        }

        /// <summary>
        /// Adds only logging around the base modification, under the manager lock.
        /// </summary>
        protected override ServiceResult ModifyMonitoredItem(ServerSystemContext context, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, IMonitoredItem monitoredItem, MonitoredItemModifyRequest itemToModify, NodeHandle handle, out MonitoringFilterResult filterResult)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, new object[] { "ModifyMonitoredItem: ", handle?.NodeId?.ToString() });
                ServiceResult result = base.ModifyMonitoredItem(context, diagnosticsMasks, timestampsToReturn, monitoredItem, itemToModify, handle, out filterResult);
                m_connectionlogger?.WriteMethodLog(false, new object[] { "ModifyMonitoredItem: ", handle?.NodeId?.ToString() });
                return result;
            }
        }

        /// <summary>
        /// Decides which nodes this manager serves. Alarm area and source identifiers always belong
        /// to the alarm manager. With the plug-in namespace, every node that is not built in is
        /// claimed whatever its namespace index. Otherwise built-in nodes are refused and the base
        /// namespace check decides.
        /// </summary>
        protected override bool IsNodeIdInNamespace(NodeId nodeId)
        {
            string identifier = nodeId.Identifier.ToString();
            // This test comes first, so alarm nodes are refused even when the plug-in namespace
            // would claim everything.
            if (identifier.StartsWith(AlarmsConditions.AlarmConditionServerNodeManager.areaidentifier) || identifier.StartsWith(AlarmsConditions.AlarmConditionServerNodeManager.sourceidentifier)) return false;
            else if (usepluginnamespace && !BuiltInNodeType(nodeId)) return true;
            else if (BuiltInNodeType(nodeId)) return false;
            else if (!base.IsNodeIdInNamespace(nodeId)) return false;
            else return true;
        }

        /// <summary>
        /// A fixed set of numeric identifiers and two string identifiers are treated as not
        /// belonging to the plug-in. Any other identifier returns false.
        /// </summary>
        private bool BuiltInNodeType(NodeId nodeId)
        {
            if (nodeId.IdType == IdType.Numeric)
            {
                switch ((uint)nodeId.Identifier)
                {
                    case 85:
                    case 2830:
                    case 9341:
                    case 9906:
                        return true;
                }
            }

            switch (nodeId.Identifier as string)
            {
                case "4:2":
                case "4:1":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each send helper does nothing until a client has subscribed to all events. It then
        /// reports an event of its own condition type with the Server object as source node and a
        /// fixed source name.
        /// </summary>
        private void sendDialogConditionEvent(string message)
        {
            if (systemeventitem == null) return;

            DialogConditionState dialogevent = new DialogConditionState(null);
            dialogevent.Description = message;
            dialogevent.Initialize(SystemContext, null, (EventSeverity)100, new LocalizedText(message));
            dialogevent.SetChildValue(SystemContext, (QualifiedName)"SourceNode", ObjectIds.Server, false);
            dialogevent.SetChildValue(SystemContext, (QualifiedName)"SourceName", "Internaldialog", false);
            Server.ReportEvent(dialogevent);
        }

        private void sendSimpleEvent(string message)
        {
            if (systemeventitem == null) return;

            BaseEventState simpleevent = new BaseEventState(null);
            simpleevent.Description = message;
            simpleevent.Initialize(SystemContext, null, (EventSeverity)100, new LocalizedText(message));
            simpleevent.SetChildValue(SystemContext, (QualifiedName)"SourceNode", ObjectIds.Server, false);
            simpleevent.SetChildValue(SystemContext, (QualifiedName)"SourceName", "Internaldialog", false);
            Server.ReportEvent(simpleevent);
        }

        /// <summary>
        /// Reports an active alarm for a calculation alarm. The source node is looked up in
        /// DefinedItems by server ID and the message names the item. The severity of 900 sits near
        /// the top of the 1 to 1000 event scale.
        /// </summary>
        private void sendAlarmConditionEvent(IDeviceChild thedevicenode)
        {
            if (systemeventitem == null) return;

            BaseInstanceState sourcenode = DefinedItems[thedevicenode.ServerID];
            string sourcename = thedevicenode.Name;
            AlarmConditionState alarmevent = new AlarmConditionState(null);
            string message = sourcename + " is active!";
            alarmevent.Description = message;
            alarmevent.Initialize(SystemContext, null, (EventSeverity)900, new LocalizedText(message));
            alarmevent.SetChildValue(SystemContext, (QualifiedName)"SourceNode", sourcenode.NodeId, false);
            alarmevent.SetChildValue(SystemContext, (QualifiedName)"SourceName", sourcename, false);
            alarmevent.ActiveState = new TwoStateVariableState(alarmevent);
            Server.ReportEvent(alarmevent);
        }

        private void sendDiscreteConditionEvent(string message)
        {
            if (systemeventitem == null) return;

            DiscreteAlarmState discreteevent = new DiscreteAlarmState(null);
            discreteevent.Description = message;
            discreteevent.Initialize(SystemContext, null, (EventSeverity)900, new LocalizedText(message));
            discreteevent.SetChildValue(SystemContext, (QualifiedName)"SourceNode", ObjectIds.Server, false);
            discreteevent.SetChildValue(SystemContext, (QualifiedName)"SourceName", "Internaldiscrete", false);
            Server.ReportEvent(discreteevent);
        }

        private void sendLimitConditionEvent(string message)
        {
            if (systemeventitem == null) return;

            LimitAlarmState limitevent = new LimitAlarmState(null);
            limitevent.Description = message;
            limitevent.Initialize(SystemContext, null, (EventSeverity)900, new LocalizedText(message));
            limitevent.SetChildValue(SystemContext, (QualifiedName)"SourceNode", ObjectIds.Server, false);
            limitevent.SetChildValue(SystemContext, (QualifiedName)"SourceName", "InternalLimit", false);
            Server.ReportEvent(limitevent);
        }

        /// <summary>
        /// Browse makes nodes for the children before the base call turns them into references.
        /// When access control is on, the browsed level and each returned child are checked, and
        /// denied children are removed. Placeholder nodes created by direct access stay hidden.
        /// </summary>
        public override void Browse(OperationContext context, ref ContinuationPoint continuationPoint, IList<ReferenceDescription> references)
        {
            NodeHandle handle = continuationPoint.NodeToBrowse as NodeHandle;
            string level = handle.NodeId.Identifier?.ToString();
            m_connectionlogger?.WriteMethodLog(true, "Browse level: " + level);
            m_communication_logger?.Browse(context, continuationPoint, references);

            // Nodes of other managers return without adding references, and the base Browse is not
            // called.
            if (!IsNodeIdInNamespace(handle.NodeId)) return;

            // A denied level throws. The whole browse fails instead of returning an empty list.
            if (m_TheDevice.HasAccessControl)
            {
                SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Browse, handle?.NodeId, context, handle, null);
                if (!m_TheDevice.CheckPermissions(security))
                {
                    m_connectionlogger?.WriteError(string.Format("Access Denied browsing level {0}. Returning 0 items", level));
                    throw GetSecurityException(security);
                }
            }

            List<IDeviceChild> children;
            // The root lists the device's top level, and the calculation branch lists its own
            // children. Any other level is a device branch, found in the cache or fetched from the
            // device.
            if (level == m_TheDevice.Name)
            {
                children = m_TheDevice.Browse();
            }
            else if (level == CalculationBranch?.ItemID)
            {
                children = CalculationBranch.Browse();
            }
            else
            {
                IDeviceChild branch = m_TheDevice.ReturnBranch(level);
                if (branch == null)
                {
                    m_connectionlogger?.WriteWarning("Thebranchwas not found in the cache.  Checking device..." + level);
                    branch = CreateNodesAndAddToCache(level, ChildType.Branch);
                }

                // An unknown branch is left to the base browse of whatever nodes already exist.
                if (branch == null)
                {
                    m_connectionlogger?.WriteError("The branch was not found in the device. " + level);
                    base.Browse(context, ref continuationPoint, references);
                    return;
                }

                // Calculation items and their attributes hold their own children, so they browse
                // themselves instead of asking the plug-in.
                if (branch is Device.CalculationItem || branch is AlarmsConditions.CalculationAlarm || branch is Device.CalculationAttribute)
                {
                    children = branch.Browse();
                }
                else
                {
                    children = m_TheDevice.Browse(branch);
                }

                System.Diagnostics.Debug.WriteLine(string.Format("Browsed id: {0} (type: {1}) and found {2} children.", branch.ItemID, branch.Type, children.Count));
            }

            // Nodes must exist before the base browse, because the base only reports nodes that
            // are already predefined.
            CreateNodes(handle, children);
            base.Browse(context, ref continuationPoint, references);

            if (m_TheDevice.HasAccessControl)
            {
                List<ReferenceDescription> deniedreferences = new List<ReferenceDescription>();
                // References are paired with children by position, and only the first
                // min(children, references) of them are checked.
                for (int index = 0; index < children.Count; index++)
                {
                    if (index >= references.Count) continue;

                    SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Browse, (NodeId)references[index].NodeId, context, handle, level);
                    if (!m_TheDevice.CheckPermissions(security))
                    {
                        deniedreferences.Add(references[index]);
                    }
                }

                foreach (ReferenceDescription denied in deniedreferences)
                {
                    references.Remove(denied);
                }
            }

            // Placeholder nodes from direct access are removed from the results by matching their
            // identifier.
            if (UndefinedItems.Count > 0)
            {
                foreach (ReferenceDescription reference in references.ToList())
                {
                    if (UndefinedItems.ContainsKey(reference.NodeId.Identifier.ToString())) references.Remove(reference);
                }
            }

            m_connectionlogger?.WriteMethodLog(false, "Browse level: " + level);
        }

        /// <summary>
        /// The device's own key is its NodeID, which IsDeviceNode and CreateSecurityObject also
        /// compare against.
        /// </summary>
        private string GetServerID(Device.DeviceWrapper device)
        {
            return device.NodeID;
        }

        /// <summary>
        /// Synchronous read path. Each readable device item in this namespace is collected after
        /// its access check, the device is asked to read them, and the results are delivered to
        /// subscribers and calculation snapshots through Device_DataChanged. Then the base read
        /// serves the nodes.
        /// </summary>
        protected override void Read(ServerSystemContext context, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors, List<NodeHandle> nodesToValidate, IDictionary<NodeId, NodeState> cache)
        {
            m_communication_logger?.Read(context, nodesToRead, values, errors, nodesToValidate, cache);

            List<IDeviceItem> readitems = new List<IDeviceItem>();
            foreach (ReadValueId nodetoread in nodesToRead)
            {
                if (!IsNodeIdInNamespace(nodetoread.NodeId)) continue;

                string itemid = GetServerID(nodetoread.NodeId);
                if (m_TheDevice.HasAccessControl)
                {
                    SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Read, nodetoread.NodeId, context.OperationContext, null, null);
                    // A denied node gets its error and is marked Processed, so the base read skips
                    // it.
                    if (!m_TheDevice.CheckPermissions(security))
                    {
                        m_connectionlogger?.WriteError(string.Format("Access Denied reading item {0}.", itemid));
                        readitems.Add(null);
                        ReadValueId denied = nodesToRead.FirstOrDefault(i => GetServerID(i.NodeId) == itemid);
                        denied.Processed = true;
                        errors[nodesToRead.IndexOf(denied)] = new ServiceResult(GetSecurityException(security).StatusCode);
                        continue;
                    }
                }

                IDeviceItem deviceitem = m_TheDevice.ReturnItem(GetServerID(nodetoread.NodeId));
                // Calculation items are redirected to an input that feeds them, taken from
                // CalculationIDLookup.
                if (deviceitem is Device.CalculationItem || deviceitem is AlarmsConditions.CalculationAlarm)
                {
                    string inputid = CalculationEngine.CalculationIDLookup.FirstOrDefault(cal => cal.Value.Contains(deviceitem.ItemID)).Key;
                    deviceitem = m_TheDevice.ReturnItem(inputid);
                }
                else if (deviceitem is Device.CalculationAttribute)
                {
                    continue;
                }
                else if (deviceitem != null)
                {
                    readitems.Add(deviceitem);
                }
            }

            m_TheDevice.ReadItems(readitems);
            Device_DataChanged(null, readitems);
            base.Read(context, nodesToRead, values, errors, nodesToValidate, cache);
        }

        /// <summary>
        /// Read with maxAge. Value reads are grouped by device item (item to request positions) and
        /// DataType reads keep one position per item. Values come from the device when maxAge is 0
        /// and ReadFromCache is not true, and from cached properties otherwise. Calculations are
        /// recomputed from their inputs, and data types the read did not resolve are fetched from
        /// item properties.
        /// </summary>
        public override void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors)
        {
            m_communication_logger?.Read(context, maxAge, nodesToRead, values, errors);

            Dictionary<IDeviceItem, List<int>> valueitems = new Dictionary<IDeviceItem, List<int>>();
            Dictionary<IDeviceItem, int> datatypeitems = new Dictionary<IDeviceItem, int>();

            for (int index = 0; index < nodesToRead.Count; index++)
            {
                ReadValueId nodetoread = nodesToRead[index];
                if (!IsNodeIdInNamespace(nodetoread.NodeId)) continue;
                // Only item nodes are handled here; branch and root nodes are in the manager's
                // other namespace and are left to the base.
                if (nodetoread.NodeId.NamespaceIndex != ItemNamespaceIndex) continue;
                // The calculation branch node carries no value of its own.
                if (nodetoread.NodeId.Identifier.ToString() == CalculationBranch?.ItemID) continue;
                // A method's argument properties hold their own values (GetInputArgumentsForMethod); no device item backs them.
                if (Find(nodetoread.NodeId) is PropertyState<Argument[]>) continue;

                if (nodetoread.AttributeId == Attributes.Value)
                {
                    string itemid = GetServerID(nodetoread.NodeId);
                    if (m_TheDevice.HasAccessControl)
                    {
                        SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Read, nodetoread.NodeId, context, null, null);
                        if (!m_TheDevice.CheckPermissions(security))
                        {
                            m_connectionlogger?.WriteError(string.Format("Access Denied reading item {0}.", itemid));
                            ReadValueId denied = nodesToRead.FirstOrDefault(r => GetServerID(r.NodeId) == itemid);
                            denied.Processed = true;
                            errors[nodesToRead.IndexOf(denied)] = new ServiceResult(GetSecurityException(security).StatusCode);
                            continue;
                        }
                    }

                    IDeviceItem deviceitem = m_TheDevice.ReturnItem(itemid);
                    if (deviceitem == null)
                    {
                        IDeviceChild branch = m_TheDevice.ReturnBranch(itemid);
                        // A known branch has no device value; it is left for the base read.
                        if (branch != null) continue;

                        m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (PluginNodeManager.Read())", itemid));
                        m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");
                        deviceitem = CreateNodesAndAddToCache(itemid, ChildType.Item) as IDeviceItem;
                        if (deviceitem == null)
                        {
                            m_connectionlogger?.WriteError("The item could not be found in the device: " + itemid);
                            m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");
                            continue;
                        }
                        m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                        // An item found only through the device fallback gets a new position list
                        // for this request.
                        valueitems.Add(deviceitem, new List<int> { index });
                    }
                    else if (deviceitem is Device.CalculationItem || deviceitem is AlarmsConditions.CalculationAlarm)
                    {
                        // Reading a calculation reads one of its inputs. CalculateCalculations on
                        // that input then recomputes the calculation, and its value is placed at
                        // this position below.
                        string inputid = CalculationEngine.CalculationIDLookup.FirstOrDefault(cal => cal.Value.Contains(deviceitem.ItemID)).Key;
                        if (inputid != null)
                        {
                            IDeviceItem input = m_TheDevice.ReturnItem(inputid);
                            if (!valueitems.ContainsKey(input)) valueitems[input] = new List<int>();
                            valueitems[input].Add(index);
                        }
                    }
                    else if (deviceitem is Device.CalculationAttribute)
                    {
                        // Calculation attributes, such as the formula text, are served from their
                        // stored property values without a device read.
                        values[index] = GetDataValueFromItemValue(deviceitem);
                    }
                    else
                    {
                        if (!valueitems.ContainsKey(deviceitem)) valueitems[deviceitem] = new List<int>();
                        valueitems[deviceitem].Add(index);
                    }

                    // Marked Processed, so the base read does not overwrite the value filled in
                    // here.
                    nodetoread.Processed = true;
                }
                else if (nodetoread.AttributeId == Attributes.DataType)
                {
                    // DataType reads only gather items here. The node's DataType is rewritten
                    // later from the item's properties, and the base read then returns it.
                    string itemid = GetServerID(nodetoread.NodeId);
                    IDeviceItem deviceitem = m_TheDevice.ReturnItem(itemid);
                    if (deviceitem == null)
                    {
                        IDeviceChild branch = m_TheDevice.ReturnBranch(itemid);
                        if (branch != null) continue;

                        m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (PluginNodeManager.Read())", itemid));
                        m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");
                        deviceitem = CreateNodesAndAddToCache(itemid, ChildType.Item) as IDeviceItem;
                        if (deviceitem == null)
                        {
                            m_connectionlogger?.WriteError("The item could not be found in the device: " + itemid);
                            m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");
                            continue;
                        }
                        m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                        datatypeitems.Add(deviceitem, index);
                    }
                    else if (!datatypeitems.ContainsKey(deviceitem))
                    {
                        datatypeitems[deviceitem] = index;
                    }
                }
            }

            if (valueitems.Count > 0)
            {
                List<IDeviceItem> readitems = new List<IDeviceItem>();
                bool readfromcache = false;
                // GetValues returns null when the key is absent. When present, bool.Parse throws
                // on anything other than true or false.
                if (m_settings.GetValues(ConfigurationSetting.ReadFromCache.ToString()) != null)
                {
                    readfromcache = bool.Parse(m_settings[ConfigurationSetting.ReadFromCache.ToString()]);
                }

                // Example: maxAge 0 with ReadFromCache "false" reads the device, while maxAge 500,
                // or ReadFromCache "true", serves cached properties.
                if (maxAge == 0d && !readfromcache)
                {
                    List<ItemContainer> containers = m_TheDevice.ReadItems(valueitems.Keys.ToList());
                    foreach (ItemContainer container in containers)
                    {
                        readitems.Add(container.Item);
                    }
                }
                else
                {
                    // Cached mode keeps the items exactly as they are in the table.
                    readitems = valueitems.Keys.ToList();
                }

                for (int index = 0; index < readitems.Count; index++)
                {
                    IDeviceItem readitem = readitems[index];
                    if (readitem == null) continue;

                    // Recomputes every calculation fed by this item, so a position asking for a
                    // calculation gets its fresh result instead of the input's value.
                    List<IDeviceItem> calculateditems = CalculateCalculations(readitem);
                    foreach (int position in valueitems[readitem])
                    {
                        if (nodesToRead[position].AttributeId == Attributes.Value)
                        {
                            values[position] = GetDataValueFromItemValue(readitem);
                        }

                        foreach (IDeviceItem calculateditem in calculateditems)
                        {
                            // A position is given a calculation's value when its node's server ID
                            // equals that calculation's ItemID.
                            if (GetServerID(nodesToRead[position].NodeId) == calculateditem.ItemID && nodesToRead[position].AttributeId == Attributes.Value)
                            {
                                values[position] = GetDataValueFromItemValue(calculateditem);
                            }
                        }
                    }

                    // An item whose value and type are both known has had its DataType settled by
                    // this read, so it is not fetched again.
                    if (readitem.Properties.Value != null && readitem.Properties.DataType != null)
                    {
                        datatypeitems.Remove(readitem);
                    }
                    UpdateNodeDataType(readitem);
                }
            }

            if (datatypeitems.Count > 0)
            {
                // Types not resolved by the value read are fetched from item properties in one
                // device call; null entries are skipped.
                List<IDeviceItem> propertyitems = m_TheDevice.GetItemProperties(datatypeitems.Keys.ToList());
                for (int index = 0; index < propertyitems.Count; index++)
                {
                    if (propertyitems[index] == null) continue;
                    UpdateNodeDataType(propertyitems[index]);
                }
            }

            // The base read runs last and fills positions not already marked Processed, including
            // DataType attributes just rewritten.
            base.Read(context, maxAge, nodesToRead, values, errors);
        }

        /// <summary>
        /// Rewrites a node's DataType and ValueRank from the item's .NET type. Items without a node
        /// in DefinedItems are skipped. The node is cast to PropertyState, which the nodes
        /// CreateDeviceItem makes for items are.
        /// </summary>
        private void UpdateNodeDataType(IDeviceItem deviceItem)
        {
            if (!DefinedItems.ContainsKey(deviceItem.ItemID)) return;

            BaseInstanceState node = DefinedItems[deviceItem.ItemID];
            DataValue currentdatatype = new DataValue();
            PredefinedNodes[node.NodeId].ReadAttribute(SystemContext, Attributes.DataType, NumericRange.Empty, null, currentdatatype);

            Type datatype = deviceItem.Properties.DataType;
            // Runs only when the type maps to a UA data type that is not a null NodeId, and the
            // stored attribute is not that same object.
            if (datatype != null && !TypeInfo.GetDataTypeId(datatype).IsNullNodeId && !ReferenceEquals(currentdatatype.Value, TypeInfo.GetDataTypeId(datatype)))
            {
                DataValue datatypevalue = null;
                // decimal is published as Double, matching the DataType CreateDeviceItem gives
                // decimal items.
                if (datatype == typeof(decimal)) datatypevalue = new DataValue(new Variant(DataTypeIds.Double));
                else datatypevalue = new DataValue(new Variant(TypeInfo.GetDataTypeId(datatype)));

                int valuerank = GetValueRank(datatype);
                PredefinedNodes[node.NodeId].WriteAttribute(SystemContext, Attributes.DataType, NumericRange.Empty, datatypevalue);
                NodeState predefinednode = PredefinedNodes[node.NodeId];
                (predefinednode as PropertyState).ValueRank = valuerank;
            }
        }

        /// <summary>
        /// Restores a history continuation point from the session. Returns null when there is no
        /// session or when the stored object is not a HistoryReadRequest.
        /// </summary>
        private HistoryReadRequest LoadContinuationPoint(ServerSystemContext context, byte[] continuationPoint)
        {
            Session session = context.OperationContext.Session;
            if (session == null)
            {
                return null;
            }

            HistoryReadRequest request = session.RestoreHistoryContinuationPoint(continuationPoint) as HistoryReadRequest;
            if (request == null)
            {
                return null;
            }
            return request;
        }

        public override ServiceResult ConditionRefresh(OperationContext context, IList<IEventMonitoredItem> monitoredItems)
        {
            return base.ConditionRefresh(context, monitoredItems);
        }

        /// <summary>
        /// Refused when the device does not implement IAlarmsConditions. On subscribe, the item
        /// becomes systemeventitem, which switches on the send*Event helpers; unsubscribing leaves
        /// the field unchanged.
        /// </summary>
        public override ServiceResult SubscribeToAllEvents(OperationContext context, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            if (!m_TheDevice.SupportsInterface(typeof(IAlarmsConditions)))
            {
                return new ServiceResult(2151481344u);
            }

            if (!unsubscribe)
            {
                systemeventitem = monitoredItem;
            }
            return base.SubscribeToAllEvents(context, subscriptionId, monitoredItem, unsubscribe);
        }

        /// <summary>
        /// Refused when alarms are unsupported. Finds the area behind the monitored node, records
        /// the monitored item ID for that area in DataAreas, tells the plug-in to subscribe or
        /// unsubscribe the area, and then lets the base handle the source.
        /// </summary>
        public override ServiceResult SubscribeToEvents(OperationContext context, object sourceId, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            if (!m_TheDevice.SupportsInterface(typeof(IAlarmsConditions)))
            {
                return new ServiceResult(2151481344u);
            }

            NodeId nodeid = (monitoredItem as Opc.Ua.Server.MonitoredItem).NodeId;
            IDeviceChild area = m_TheDevice.ReturnBranch(GetServerID(nodeid));
            // A node first cached as an item is removed from the device cache and the address
            // space, then recreated as a branch, so that it becomes a folder able to carry events.
            if (area.Type == ChildType.Item)
            {
                m_TheDevice.RemoveChildByID(GetServerID(nodeid));
                NodeState node = FindNodeInAddressSpace(nodeid);
                RemovePredefinedNode(SystemContext, node, new List<LocalReference>());
                CreateNodesAndAddToCache(GetServerID(nodeid), ChildType.Branch);
            }

            lock (DataAreas)
            {
                HashSet<uint> monitoredids;
                DataAreas.TryGetValue(area, out monitoredids);
                if (monitoredids == null) DataAreas.Add(area, new HashSet<uint>());
                DataAreas[area].Add(monitoredItem.Id);
            }

            ((IAlarmsConditions)m_TheDevice).SubscribeToEvents(area, unsubscribe);
            return base.SubscribeToEvents(context, sourceId, subscriptionId, monitoredItem, unsubscribe);
        }

        private void PluginNodeManager_AlarmConditionUpdate(IDeviceChild updatedarea)
        {
            QueueAreaValue(updatedarea);
        }

        /// <summary>
        /// Delivers an updated condition to event subscribers. The area's value holds a
        /// ConditionState whose Handle is an EventFieldList, and ConstructEvent checks its event
        /// type. The list goes to the first event monitored item of the first monitored node; the
        /// recorded ID appears only in the log when no node is monitored.
        /// </summary>
        private void QueueAreaValue(IDeviceChild updatedarea)
        {
            HashSet<uint> monitoredids;
            // Areas nobody subscribed to are ignored.
            if (!DataAreas.TryGetValue(updatedarea, out monitoredids)) return;

            foreach (uint monitoredid in monitoredids)
            {
                if (MonitoredNodes.Count > 0)
                {
                    MonitoredNode2 monitorednode = MonitoredNodes.First().Value;
                    try
                    {
                        if (monitorednode.HasMonitoredItems)
                        {
                            IEventMonitoredItem eventitem = monitorednode.EventMonitoredItems.First();
                            ConditionState condition = (ConditionState)(updatedarea as IAreaFolder).GetValue().Value;
                            EventFieldList eventfields = condition.Handle as EventFieldList;
                            ConstructEvent(eventitem, eventfields, new Dictionary<NodeId, NodeId>());
                            // The field list carries the client handle of the item it is queued
                            // to, so the client can match the notification.
                            eventfields.ClientHandle = (eventitem as Opc.Ua.Server.MonitoredItem).ClientHandle;
                            (eventitem as Opc.Ua.Server.MonitoredItem).QueueEvent(eventfields);
                        }
                    }
                    catch (Exception theException)
                    {
                        m_connectionlogger.WriteError(string.Format("An error occurred converting the value from item {0}, value: {1}, Datatype: {2}. Error: {3}", new object[] { updatedarea != null ? updatedarea.ItemID : null, (updatedarea as IAreaFolder).GetValue().GetValueAsString(), (updatedarea as IAreaFolder).GetValue().DataType, theException }));
                    }
                }
                else
                {
                    m_connectionlogger.WriteInfo(string.Format("{0} did not contain key \"{1}\"", nameof(MonitoredItems), monitoredid));
                }
            }
        }

        /// <summary>
        /// Builds a local event state from a field list. The EventType is expected at position 2 of
        /// the list. Types that are unknown, or whose identifier is not numeric, yield null. The
        /// chosen state class follows the numeric identifier, and BaseEventState covers the rest.
        /// </summary>
        public BaseEventState ConstructEvent(IEventMonitoredItem monitoreditem, EventFieldList notification, Dictionary<NodeId, NodeId> eventTypeMappings)
        {
            NodeId eventtype = FindEventType(notification);
            if (eventtype == null)
            {
                return null;
            }

            NodeId knowntype = null;
            // eventTypeMappings caches types already matched against KnownEventTypes, so repeated
            // types skip the linear search.
            if (!eventTypeMappings.TryGetValue(eventtype, out knowntype))
            {
                for (int index = 0; index < KnownEventTypes.Length; index++)
                {
                    if (KnownEventTypes[index] == eventtype)
                    {
                        knowntype = eventtype;
                        eventTypeMappings.Add(eventtype, eventtype);
                        break;
                    }
                }
            }

            if (knowntype == null)
            {
                return null;
            }

            uint? identifier = knowntype.Identifier as uint?;
            if (!identifier.HasValue)
            {
                return null;
            }

            BaseEventState constructedevent = null;
            switch (identifier.Value)
            {
                case ObjectTypes.ConditionType:
                    constructedevent = new ConditionState(null);
                    break;
                case ObjectTypes.DialogConditionType:
                    constructedevent = new DialogConditionState(null);
                    break;
                case ObjectTypes.AlarmConditionType:
                    constructedevent = new AlarmConditionState(null);
                    break;
                case ObjectTypes.ExclusiveLimitAlarmType:
                    constructedevent = new ExclusiveLimitAlarmState(null);
                    break;
                case ObjectTypes.NonExclusiveLimitAlarmType:
                    constructedevent = new NonExclusiveLimitAlarmState(null);
                    break;
                case ObjectTypes.AuditEventType:
                    constructedevent = new AuditEventState(null);
                    break;
                case ObjectTypes.AuditUpdateMethodEventType:
                    constructedevent = new AuditUpdateMethodEventState(null);
                    break;
                default:
                    constructedevent = new BaseEventState(null);
                    break;
            }

            constructedevent.Initialize(SystemContext, null, (EventSeverity)100, new LocalizedText("hi"));
            constructedevent.SetChildValue(SystemContext, (QualifiedName)"EventType", notification.EventFields[2], false);
            // The original field list is kept as the Handle, which is how a condition's fields are
            // read back in QueueAreaValue.
            constructedevent.Handle = notification;
            return constructedevent;
        }

        /// <summary>
        /// Returns null when field 2 is not a NodeId.
        /// </summary>
        private NodeId FindEventType(EventFieldList notification)
        {
            return notification.EventFields[2].Value as NodeId;
        }

        protected override ServiceResult SubscribeToEvents(ServerSystemContext context, NodeState source, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            return base.SubscribeToEvents(context, source, monitoredItem, unsubscribe);
        }

        /// <summary>
        /// Processed history read, served only for devices implementing IHistorical; otherwise
        /// results stay unset. It validates the aggregate and continuation point of each node, asks
        /// the device for processed values, and converts each returned list either directly or
        /// through the server's aggregate calculators.
        /// </summary>
        protected override void HistoryReadProcessed(ServerSystemContext context, ReadProcessedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        {
            if (!m_TheDevice.SupportsInterface(typeof(IHistorical))) return;

            List<IDeviceItem> deviceitems = new List<IDeviceItem>(nodesToProcess.Count);
            List<int> readindexes = new List<int>(nodesToProcess.Count);
            for (int index = 0; index < nodesToProcess.Count; index++)
            {
                // A node without its own aggregate entry, or with an aggregate the server does not
                // support, gets an error and is not sent to the device.
                if (details.AggregateType.Count <= nodesToProcess[index].Index || !Server.AggregateManager.IsSupported(details.AggregateType[nodesToProcess[index].Index]))
                {
                    errors[nodesToProcess[index].Index] = new ServiceResult(2161442816u);
                    continue;
                }

                // A continuation point that cannot be restored fails that node.
                if (nodesToRead[nodesToProcess[index].Index].ContinuationPoint != null)
                {
                    HistoryReadRequest request = LoadContinuationPoint(context, nodesToRead[nodesToProcess[index].Index].ContinuationPoint);
                    if (request == null)
                    {
                        errors[nodesToProcess[index].Index] = new ServiceResult(2152333312u);
                        continue;
                    }
                }

                // deviceitems and readindexes grow together, so the device's result i maps back to
                // request position readindexes[i].
                IDeviceItem deviceitem = m_TheDevice.ReturnItem(GetServerID(nodesToProcess[index].NodeId));
                deviceitems.Add(deviceitem);
                readindexes.Add(nodesToProcess[index].Index);
            }

            PlugIn.Interfaces.HistoryReadDetails readdetails = default(PlugIn.Interfaces.HistoryReadDetails);
            readdetails.StartTime = details.StartTime;
            readdetails.EndTime = details.EndTime;
            readdetails.ProcessingInterval = details.ProcessingInterval;
            // The device receives one aggregate for the whole batch: the first one, whose
            // identifier must be numeric for int.Parse.
            readdetails.iAggregate = int.Parse(details.AggregateType[0].Identifier.ToString());
            readdetails.UseSlopedExtrapolation = details.AggregateConfiguration.UseSlopedExtrapolation;
            // An open end time is replaced by the current UTC time for the device call.
            if (details.EndTime == DateTime.MinValue) readdetails.EndTime = DateTime.UtcNow;

            bool toomanyvalues = false;
            try
            {
                TimeSpan timespan = details.EndTime - details.StartTime;
                // Example: one day is 86,400,000 ms. At a 1000 ms interval that gives 86,400
                // values, which is allowed; at 500 ms it gives 172,800, which is over 100,000 and
                // refused. An interval under 1 ms truncates to 0, so the division throws and is
                // also refused.
                long valuecount = (long)timespan.TotalMilliseconds / (int)details.ProcessingInterval;
                if (valuecount > 100000L)
                {
                    toomanyvalues = true;
                }
            }
            catch (Exception)
            {
                toomanyvalues = true;
            }

            // When the request is refused, the list stays empty and no results are written.
            List<HistoricalValues> historicalvalues = new List<HistoricalValues>();
            if (!toomanyvalues)
            {
                historicalvalues = m_TheDevice.HistoryReadProcessed(deviceitems, readdetails);
            }

            for (int index = 0; index < historicalvalues.Count; index++)
            {
                int requestindex = readindexes[index];
                HistoryReadResult result = new HistoryReadResult();
                // Every node starts with one default status. An empty update list replaces it
                // below with another.
                result.StatusCode = 10878976u;
                HistoryData historydata = new HistoryData();
                errors[requestindex] = new ServiceResult(10878976u);

                // Only the device whose name equals the fixed string in the code is run through
                // the aggregate calculators; all other devices pass their values through as
                // returned.
                bool passthrough = m_TheDevice.Name != "OPC Expert Archive Server";
                if (historicalvalues[index].Updates.Count == 0)
                {
                    errors[requestindex] = new ServiceResult(10813440u);
                    result.StatusCode = 10813440u;
                }
                else if (passthrough)
                {
                    foreach (ItemContainer container in historicalvalues[index].Updates)
                    {
                        DataValue datavalue = GetDataValueFromItemValue(container);
                        historydata.DataValues.Add(datavalue);
                    }
                }
                else
                {
                    // The aggregate is picked by this node's request position in the aggregate
                    // list.
                    LinkedList<DataValue> processedvalues = RunThroughAggregates(details, nodesToRead[requestindex], details.AggregateType[requestindex], historicalvalues[index]);
                    historydata.DataValues.AddRange(processedvalues);
                }

                if (historydata != null) result.HistoryData = new ExtensionObject(historydata);
                results[requestindex] = result;
            }
        }

        /// <summary>
        /// Cleans the raw updates and then runs them through a server aggregate calculator.
        /// Out-of-order entries carrying either of two special status codes are dropped, and a
        /// closing bound is appended when the last value is good. Values are then fed forward, or
        /// in reverse when EndTime precedes StartTime, and the processed results are collected.
        /// </summary>
        private LinkedList<DataValue> RunThroughAggregates(ReadProcessedDetails details, HistoryReadValueId itemnode, NodeId aggregatenode, HistoricalValues beforeparseshistoricalValues)
        {
            HistoricalValues cleanedvalues = default(HistoricalValues);
            cleanedvalues.Updates = new List<ItemContainer>();
            ItemContainer previous = null;
            // The two offsets added to int.MinValue form the two special status codes checked
            // below.
            int firstcodeoffset = 55;
            int secondcodeoffset = 54;
            StatusCode firststatus = new StatusCode(unchecked((uint)(int.MinValue + firstcodeoffset)));
            StatusCode secondstatus = new StatusCode(unchecked((uint)(int.MinValue + secondcodeoffset)));

            // Each entry is held back as previous and written one step later, when the next entry
            // shows whether it should be kept.
            foreach (ItemContainer current in beforeparseshistoricalValues.Updates)
            {
                bool addprevious = true;
                if (previous != null && current.Value != null && previous.Value != null)
                {
                    if (current.Value.ToString() == previous.Value.ToString() && current.SourceTimeStamp == previous.SourceTimeStamp)
                    {
                        if ((StatusCode)current.StatusCode == firststatus)
                        {
                            current.SourceTimeStamp.AddMilliseconds(details.ProcessingInterval);
                            current.StatusCode = (uint)firststatus;
                        }
                    }
                    else if (current.SourceTimeStamp < previous.SourceTimeStamp)
                    {
                        // When time runs backwards, a previous entry with either special status is
                        // discarded.
                        if ((StatusCode)previous.StatusCode == firststatus)
                        {
                            addprevious = false;
                        }
                        else if ((StatusCode)previous.StatusCode == secondstatus)
                        {
                            addprevious = false;
                        }
                    }
                }

                if (addprevious && previous != null)
                {
                    // A kept entry earlier than the last written one replaces it when the kept
                    // entry has a special status. Example: updates at t=10 (good) and then t=5
                    // (special) end as just the t=5 entry.
                    if (cleanedvalues.Updates.Count > 0 && previous.SourceTimeStamp < cleanedvalues.Updates[cleanedvalues.Updates.Count - 1].SourceTimeStamp)
                    {
                        if ((StatusCode)previous.StatusCode == firststatus)
                        {
                            cleanedvalues.Updates.RemoveAt(cleanedvalues.Updates.Count - 1);
                        }
                        else if ((StatusCode)previous.StatusCode == secondstatus)
                        {
                            cleanedvalues.Updates.RemoveAt(cleanedvalues.Updates.Count - 1);
                        }
                    }
                    cleanedvalues.Updates.Add(previous);
                }

                previous = current;
            }

            // The final held entry goes through the same replacement test, since no later entry
            // follows to decide it.
            if (previous != null)
            {
                if (cleanedvalues.Updates.Count > 0 && previous.SourceTimeStamp < cleanedvalues.Updates[cleanedvalues.Updates.Count - 1].SourceTimeStamp)
                {
                    if ((StatusCode)previous.StatusCode == firststatus)
                    {
                        cleanedvalues.Updates.RemoveAt(cleanedvalues.Updates.Count - 1);
                    }
                    else if ((StatusCode)previous.StatusCode == secondstatus)
                    {
                        cleanedvalues.Updates.RemoveAt(cleanedvalues.Updates.Count - 1);
                    }
                }
                cleanedvalues.Updates.Add(previous);
            }

            if (cleanedvalues.Updates.Count > 0)
            {
                ItemContainer last = cleanedvalues.Updates[cleanedvalues.Updates.Count - 1];
                // A last value with status 0 is repeated 1 ms after EndTime, so the calculator has
                // a bound that closes the final interval.
                if (last.StatusCode == 0u)
                {
                    ItemContainer endbound = new ItemContainer(null, last.Value, last.StatusCode, details.EndTime.AddMilliseconds(1d));
                    cleanedvalues.Updates.Add(endbound);
                }
            }

            // A clone is revised so that the request's own configuration is left as it was.
            AggregateConfiguration configuration = (AggregateConfiguration)details.AggregateConfiguration.Clone();
            ReviseAggregateConfiguration(SystemContext, configuration);

            // Index-range and encoding handling is applied only when the client asked for a range
            // or an encoding.
            bool applyindexrange = itemnode.ParsedIndexRange != NumericRange.Empty || !QualifiedName.IsNull(itemnode.DataEncoding);
            bool reverse = details.EndTime < details.StartTime;
            LinkedList<DataValue> processedvalues = new LinkedList<DataValue>();
            int index = reverse ? cleanedvalues.Updates.Count - 1 : 0;
            IAggregateCalculator calculator = Server.AggregateManager.CreateCalculator(aggregatenode, details.StartTime, details.EndTime, details.ProcessingInterval, true, configuration);

            while (index >= 0 && index < cleanedvalues.Updates.Count)
            {
                // The finally moves the index even when a conversion throws; the exception still
                // leaves the method.
                try
                {
                    DataValue rawvalue = GetDataValueFromItemValue(cleanedvalues.Updates[index]);
                    calculator.QueueRawValue(rawvalue);
                }
                finally
                {
                    if (reverse)
                    {
                        index--;
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            QueueProcessedValues(SystemContext, calculator, itemnode.ParsedIndexRange, itemnode.DataEncoding, applyindexrange, true, processedvalues);
            return processedvalues;
        }

        /// <summary>
        /// Converts each update to a DataValue in order, with no aggregation.
        /// </summary>
        private List<DataValue> RunThroughNOAggregates(ReadProcessedDetails details, HistoryReadValueId itemnode, NodeId aggregatenode, HistoricalValues historicalValues)
        {
            List<DataValue> datavalues = new List<DataValue>();
            int index = 0;
            while (index >= 0 && index < historicalValues.Updates.Count)
            {
                try
                {
                    DataValue datavalue = GetDataValueFromItemValue(historicalValues.Updates[index]);
                    datavalues.Add(datavalue);
                }
                finally
                {
                    index++;
                }
            }
            return datavalues;
        }

        /// <summary>
        /// Drains every processed value the calculator has, including partial ones when
        /// returnPartial is set. A value whose index range or encoding fails becomes null with that
        /// failure status.
        /// </summary>
        private void QueueProcessedValues(ServerSystemContext context, IAggregateCalculator calculator, NumericRange indexRange, QualifiedName dataEncoding, bool applyIndexRangeOrEncoding, bool returnPartial, LinkedList<DataValue> values)
        {
            for (DataValue processedvalue = calculator.GetProcessedValue(returnPartial); processedvalue != null; processedvalue = calculator.GetProcessedValue(returnPartial))
            {
                if (applyIndexRangeOrEncoding)
                {
                    object value = processedvalue.Value;
                    ServiceResult result = BaseVariableState.ApplyIndexRangeAndDataEncoding(context, indexRange, dataEncoding, ref value);
                    if (ServiceResult.IsGood(result))
                    {
                        processedvalue.Value = value;
                    }
                    else
                    {
                        processedvalue.Value = null;
                        processedvalue.StatusCode = result.StatusCode;
                    }
                }
                values.AddLast(processedvalue);
            }
        }

        /// <summary>
        /// When the request asks for server defaults, copies the four default aggregate settings.
        /// The flag is then cleared so the calculator uses these explicit values.
        /// </summary>
        private void ReviseAggregateConfiguration(ServerSystemContext context, AggregateConfiguration configurationToUse)
        {
            if (configurationToUse.UseServerCapabilitiesDefaults)
            {
                AggregateConfiguration defaultconfiguration = Server.AggregateManager.GetDefaultConfiguration(null);
                configurationToUse.UseSlopedExtrapolation = defaultconfiguration.UseSlopedExtrapolation;
                configurationToUse.TreatUncertainAsBad = defaultconfiguration.TreatUncertainAsBad;
                configurationToUse.PercentDataBad = defaultconfiguration.PercentDataBad;
                configurationToUse.PercentDataGood = defaultconfiguration.PercentDataGood;
            }
            configurationToUse.UseServerCapabilitiesDefaults = false;
        }

        /// <summary>
        /// Raw history read for IHistorical devices. Items are collected in nodesToProcess order
        /// and result i goes to that node's request index, so the device must return its lists in
        /// the same order. NumValuesPerNode 0 means no limit, and no continuation points are
        /// produced.
        /// </summary>
        protected override void HistoryReadRawModified(ServerSystemContext context, ReadRawModifiedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        {
            if (!m_TheDevice.SupportsInterface(typeof(IHistorical))) return;

            List<IDeviceItem> deviceitems = new List<IDeviceItem>(nodesToProcess.Count);
            foreach (NodeHandle handle in nodesToProcess)
            {
                IDeviceItem deviceitem = m_TheDevice.ReturnItem(GetServerID(handle.NodeId));
                deviceitems.Add(deviceitem);
            }

            PlugIn.Interfaces.HistoryReadDetails readdetails = default(PlugIn.Interfaces.HistoryReadDetails);
            readdetails.StartTime = details.StartTime;
            readdetails.EndTime = details.EndTime;
            readdetails.ReturnBounds = details.ReturnBounds;
            // An open end time is replaced by the current UTC time.
            if (details.EndTime == DateTime.MinValue) readdetails.EndTime = DateTime.UtcNow;

            List<HistoricalValues> historicalvalues = m_TheDevice.HistoryRead(deviceitems, readdetails);
            for (int index = 0; index < historicalvalues.Count; index++)
            {
                int requestindex = nodesToProcess[index].Index;
                HistoryReadResult result = new HistoryReadResult();
                result.StatusCode = 0u;
                HistoryData historydata = new HistoryData();
                errors[requestindex] = new ServiceResult(10878976u);

                if (historicalvalues[index].Updates.Count == 0)
                {
                    errors[requestindex] = new ServiceResult(10813440u);
                    result.StatusCode = 10813440u;
                }
                else
                {
                    bool limited = details.NumValuesPerNode != 0u;
                    uint valuecount = 0u;
                    foreach (ItemContainer container in historicalvalues[index].Updates)
                    {
                        // Example: a limit of 3 with 5 updates returns 3 values. The fourth check
                        // sees count 3, which is not less than 3, and stops.
                        if (!limited || valuecount++ < details.NumValuesPerNode)
                        {
                            DataValue datavalue = GetDataValueFromItemValue(container);
                            historydata.DataValues.Add(datavalue);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (historydata != null) result.HistoryData = new ExtensionObject(historydata);
                results[requestindex] = result;
            }
        }

        /// <summary>
        /// Forwards writes to the plug-in. Each in-namespace node is access-checked and resolved to
        /// a device item, and its value is wrapped with a classic quality. Calculation items are
        /// updated locally and the rest are written to the device. The device status of each
        /// container becomes the request's result, and the base write updates nodes that succeeded.
        /// Successful non-calculation writes are then copied into the item and sent to subscribers.
        /// </summary>
        public override void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors)
        {
            m_communication_logger?.Write(context, nodesToWrite, errors);

            // writecontainers links each request to its container, containers is the batch sent to
            // the device, and itemcontainers keeps the last container per item.
            Dictionary<WriteValue, ItemContainer> writecontainers = new Dictionary<WriteValue, ItemContainer>();
            List<ItemContainer> containers = new List<ItemContainer>();
            Dictionary<IDeviceItem, ItemContainer> itemcontainers = new Dictionary<IDeviceItem, ItemContainer>();

            foreach (WriteValue nodetowrite in nodesToWrite)
            {
                // Nodes of other managers are left to the base write.
                if (!IsNodeIdInNamespace(nodetowrite.NodeId)) continue;

                string itemid = GetServerID(nodetowrite.NodeId);
                if (m_TheDevice.HasAccessControl)
                {
                    // A denied write gets its error and is marked Processed.
                    SecurityObject security = CreateSecurityObject(UserAccessControlManager.AccessType.Write, nodetowrite.NodeId, context, null, null);
                    if (!m_TheDevice.CheckPermissions(security))
                    {
                        m_connectionlogger?.WriteError(string.Format("Access Denied writing item {0}.", itemid));
                        containers.Add(null);
                        WriteValue denied = nodesToWrite.FirstOrDefault(i => GetServerID(i.NodeId) == itemid);
                        denied.Processed = true;
                        errors[nodesToWrite.IndexOf(denied)] = new ServiceResult(GetSecurityException(security).StatusCode);
                        continue;
                    }
                }

                IDeviceItem deviceitem = m_TheDevice.ReturnItem(itemid);
                if (deviceitem == null)
                {
                    m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (PluginNodeManager.Write())", itemid));
                    m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");
                    deviceitem = CreateNodesAndAddToCache(itemid, ChildType.Item) as IDeviceItem;
                    if (deviceitem == null)
                    {
                        m_connectionlogger?.WriteError("The item could not be found in the device: " + itemid);
                        m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");
                        continue;
                    }
                    m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                }

                // Good maps to 192, Bad to 0 and Uncertain to 64, the GOOD, BAD and UNCERTAIN
                // values in Qualities. Good is flagged as not specified, so only a non-good status
                // passes an explicit quality to the device.
                uint quality = 0u;
                bool qualityspecified = true;
                if (StatusCode.IsGood(nodetowrite.Value.StatusCode))
                {
                    quality = 192u;
                    qualityspecified = false;
                }
                else if (StatusCode.IsBad(nodetowrite.Value.StatusCode))
                {
                    quality = 0u;
                }
                else if (StatusCode.IsUncertain(nodetowrite.Value.StatusCode))
                {
                    quality = 64u;
                }

                // A timestamp counts as specified only when it is not DateTime.MinValue.
                ItemContainer container = new ItemContainer(deviceitem, nodetowrite.Value.Value, quality, nodetowrite.Value.SourceTimestamp, nodetowrite.Value.ServerTimestamp)
                {
                    StatusCode = nodetowrite.Value.StatusCode.Code,
                    QualitySpecified = qualityspecified,
                    SourceTimestampSpecified = nodetowrite.Value.SourceTimestamp != DateTime.MinValue,
                    ServerTimestampSpecified = nodetowrite.Value.ServerTimestamp != DateTime.MinValue
                };
                containers.Add(container);
                writecontainers.Add(nodetowrite, container);
                itemcontainers[deviceitem] = container;
            }

            // Calculation containers are applied here and removed from the list, so the device
            // never receives them.
            containers = WriteToCalculationItems(containers);
            m_TheDevice.WriteItems(containers);

            for (int index = 0; index < nodesToWrite.Count; index++)
            {
                if (!IsNodeIdInNamespace(nodesToWrite[index].NodeId)) continue;

                ItemContainer container;
                // A request of this namespace without a container, because it was denied or its
                // item was not found, gets an error and is marked Processed.
                if (!writecontainers.TryGetValue(nodesToWrite[index], out container))
                {
                    nodesToWrite[index].Processed = true;
                    errors[index] = new ServiceResult(2150891520u);
                }
                else
                {
                    errors[index] = new ServiceResult(container.StatusCode);
                    // A non-zero device status marks the request Processed, so the base write
                    // leaves that node alone.
                    if (container.StatusCode != 0u)
                    {
                        nodesToWrite[index].Processed = true;
                    }
                }
            }

            // The base write updates the node values of the requests still unprocessed.
            base.Write(context, nodesToWrite, errors);

            for (int index = 0; index < nodesToWrite.Count; index++)
            {
                WriteValue nodetowrite = nodesToWrite[index];
                ItemContainer container;
                if (!writecontainers.TryGetValue(nodetowrite, out container)) continue;

                // When the device accepted the write, this specific error from the base write is
                // replaced by a zero status.
                if (errors[index].StatusCode == 2155085824u && container.StatusCode == 0u)
                {
                    errors[index] = new ServiceResult(0u);
                }

                // Calculation items were updated in WriteToCalculationItems and are skipped here.
                if (container.Item is Device.CalculationItem || container.Item is AlarmsConditions.CalculationAlarm)
                {
                    continue;
                }

                if (errors[index].StatusCode != 0u) continue;

                ItemContainer written;
                if (itemcontainers.TryGetValue(container.Item, out written))
                {
                    container.Item.Properties.Value = written.Value;
                    container.Item.Properties.StatusCode = written.StatusCode;
                    // A DateTime.MinValue timestamp in the written container keeps the item's
                    // previous timestamp.
                    container.Item.Properties.SourceTimestamp = written.SourceTimeStamp == DateTime.MinValue ? container.Item.Properties.SourceTimestamp : written.SourceTimeStamp;
                    container.Item.Properties.ServerTimestamp = written.ServerTimeStamp == DateTime.MinValue ? container.Item.Properties.ServerTimestamp : written.ServerTimeStamp;
                }
                // Sends the written value to subscribers without waiting for the plug-in to report
                // a change.
                QueueValue(container.Item);
            }
        }

        /// <summary>
        /// Converts an item's current value to a DataValue stamped with the current server time.
        /// Returns null for a null item. decimal is sent as text, so 1.50m becomes "1.50". Any type
        /// the Variant constructor rejects with a ServiceResultException is also sent as its text.
        /// </summary>
        private DataValue GetDataValueFromItemValue(IDeviceItem item)
        {
            if (item == null) return null;

            StatusCode statuscode = new StatusCode(item.Properties.StatusCode);
            Variant value;
            try
            {
                if (item.Properties.Value is decimal) value = new Variant(item.Properties.Value.ToString());
                else value = new Variant(item.Properties.Value);
            }
            catch (ServiceResultException)
            {
                m_connectionlogger?.WriteWarning("We cannot cast the value of the item: " + item.ItemID + " to a variant type.");
                m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                value = new Variant(item.Properties.Value.ToString());
            }

            DataValue datavalue = new DataValue(value, statuscode, item.Properties.SourceTimestamp, DateTime.UtcNow);
            return datavalue;
        }

        /// <summary>
        /// Returns one DataValue per buffered update, in dequeue order, and empties the buffer.
        /// With no buffered updates, it returns one value from the current properties. Conversion
        /// follows the same decimal and fallback rules as the single-value form, and null values
        /// are allowed.
        /// </summary>
        private List<DataValue> GetDataValuesFromItemValue(IDeviceItem item)
        {
            List<DataValue> datavalues = new List<DataValue>();
            if (item == null)
            {
                return datavalues;
            }

            if (item.Properties.BufferedValues.Count > 0)
            {
                while (item.Properties.BufferedValues.Count > 0)
                {
                    // Dequeue removes each buffered update, so a later caller sees only the
                    // current value.
                    ItemContainer buffered = item.Properties.BufferedValues.Dequeue();
                    StatusCode statuscode = new StatusCode(buffered.StatusCode);
                    Variant value;
                    try
                    {
                        if (buffered.Value is decimal)
                        {
                            value = new Variant(buffered.Value.ToString());
                        }
                        else
                        {
                            value = new Variant(buffered.Value);
                        }
                    }
                    catch (ServiceResultException theException)
                    {
                        m_connectionlogger?.WriteWarning("We cannot cast the value of the item: " + item.ItemID + " to a variant type.");
                        m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                        m_connectionlogger?.WriteError(theException);
                        value = new Variant(buffered.Value?.ToString());
                    }
                    datavalues.Add(new DataValue(value, statuscode, buffered.SourceTimeStamp, DateTime.UtcNow));
                }
            }
            else
            {
                StatusCode statuscode = new StatusCode(item.Properties.StatusCode);
                Variant value;
                try
                {
                    if (item.Properties.Value is decimal)
                    {
                        value = new Variant(item.Properties.Value.ToString());
                    }
                    else
                    {
                        value = new Variant(item.Properties.Value);
                    }
                }
                catch (ServiceResultException theException)
                {
                    m_connectionlogger?.WriteWarning("We cannot cast the value of the item: " + item.ItemID + " to a variant type.");
                    m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                    m_connectionlogger?.WriteError(theException);
                    value = new Variant(item.Properties.Value?.ToString());
                }
                datavalues.Add(new DataValue(value, statuscode, item.Properties.SourceTimestamp, DateTime.UtcNow));
            }

            return datavalues;
        }

        /// <summary>
        /// Converts a history or write container the same way, using the container's own status and
        /// source timestamp.
        /// </summary>
        private DataValue GetDataValueFromItemValue(ItemContainer container)
        {
            StatusCode statuscode = new StatusCode(container.StatusCode);
            Variant value;
            try
            {
                if (container.Value is decimal) value = new Variant(container.Value.ToString());
                else value = new Variant(container.Value);
            }
            catch (ServiceResultException)
            {
                m_connectionlogger?.WriteWarning("We cannot cast the value of the item:  to a variant type.");
                m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                value = new Variant(container.Value.ToString());
            }

            DataValue datavalue = new DataValue(value, statuscode, container.SourceTimeStamp, DateTime.UtcNow);
            return datavalue;
        }

        /// <summary>
        /// Under Lock, adds nodes for device children below an existing predefined parent. It
        /// replaces a placeholder left by direct access and renames a child that already exists.
        /// Otherwise it creates a variable node, together with nodes for the calculations the item
        /// feeds, or a folder. It returns null in every case.
        /// </summary>
        private IList<ReferenceDescription> CreateNodes(NodeHandle parent, List<IDeviceChild> browselist)
        {
            lock (Lock)
            {
                if (browselist.Count == 0) return null;

                // The parent must already be a predefined node; the indexer fails otherwise.
                NodeState parentnode = PredefinedNodes[parent.NodeId];
                foreach (IDeviceChild child in browselist)
                {
                    // A parent that receives branch or area children loses its history
                    // configuration child, if it is a PropertyState.
                    if (child.Type == ChildType.Branch || child.Type == ChildType.Area)
                    {
                        RemoveHistoryFromNode(parentnode);
                    }

                    // Items go into ItemNamespaceIndex; branches and areas go into this manager's
                    // namespace.
                    ushort namespaceindex = child is IDeviceItem ? ItemNamespaceIndex : NamespaceIndex;
                    string serverid = m_TheDevice.ReturnServerItemID(child.ItemID);
                    QualifiedName browsename = new QualifiedName(serverid, namespaceindex);

                    // A placeholder left by direct access is deleted and detached, so the browsed
                    // node can take its place.
                    BaseInstanceState existingnode;
                    UndefinedItems.TryGetValue(serverid, out existingnode);
                    if (existingnode != null)
                    {
                        existingnode.Delete(SystemContext);
                        existingnode.Parent?.RemoveChild(existingnode);
                        UndefinedItems.Remove(serverid);
                    }

                    if ((existingnode = parentnode.FindChild(SystemContext, browsename)) != null)
                    {
                        existingnode.DisplayName = child.Name;
                    }
                    else
                    {
                        BaseInstanceState childnode;
                        if (child is IDeviceItem)
                        {
                            childnode = CreateDeviceItem(parentnode, child, namespaceindex);
                            // Calculations fed by this item are added as siblings, so they are
                            // listed next to their input.
                            List<IDeviceItem> calculationitems = CheckForCalculation(child);
                            if (calculationitems?.Count > 0)
                            {
                                foreach (IDeviceItem calculationitem in calculationitems)
                                {
                                    BaseInstanceState calculationnode = CreateDeviceItem(parentnode, calculationitem, namespaceindex);
                                    parentnode.AddChild(calculationnode);
                                    AddPredefinedNode(SystemContext, calculationnode);
                                }
                            }
                        }
                        else
                        {
                            childnode = new FolderState(parentnode);
                            childnode.NodeId = new NodeId(child.ServerID, namespaceindex);
                            childnode.BrowseName = new QualifiedName(child.ServerID, namespaceindex);
                            childnode.DisplayName = child.Name;
                            // A TypeDefinition of 0 means none was given, so the folder type is
                            // used.
                            childnode.TypeDefinitionId = child.TypeDefinition != 0u ? new NodeId(child.TypeDefinition) : ObjectTypeIds.FolderType;
                            childnode.ReferenceTypeId = ReferenceTypeIds.Organizes;
                            // With alarms supported, folders are linked with HasNotifier and set
                            // to deliver events, so clients can subscribe to events on a folder.
                            if (m_TheDevice.SupportsInterface(typeof(IAlarmsConditions)))
                            {
                                childnode.ReferenceTypeId = ReferenceTypeIds.HasNotifier;
                                (childnode as FolderState).EventNotifier = EventNotifiers.SubscribeToEvents;
                            }
                        }

                        parentnode.AddChild(childnode);
                        AddPredefinedNode(SystemContext, childnode);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Removes the "HA Configuration" child from a PropertyState node; other node kinds are
        /// left as they are.
        /// </summary>
        private void RemoveHistoryFromNode(NodeState parent)
        {
            if (parent is PropertyState)
            {
                BaseInstanceState historyconfiguration = parent.FindChild(SystemContext, (QualifiedName)"HA Configuration");
                parent.RemoveChild(historyconfiguration);
            }
        }

        /// <summary>
        /// Collects the containers of plain calculation items first and then applies them. Removing
        /// from the list inside a foreach over that same list would throw. Returns the same list,
        /// minus those containers, for the device write. CalculationAlarm containers are not
        /// matched and stay in the list.
        /// </summary>
        private List<ItemContainer> WriteToCalculationItems(List<ItemContainer> containers)
        {
            List<ItemContainer> calculationcontainers = new List<ItemContainer>();
            foreach (ItemContainer container in containers)
            {
                if (container?.Item is Device.CalculationItem)
                {
                    calculationcontainers.Add(container);
                }
            }

            m_connectionlogger?.WriteInfo(string.Format("Found {0} calculation item(s).", calculationcontainers.Count));

            foreach (ItemContainer container in calculationcontainers)
            {
                Device.CalculationItem calculationitem = container.Item as Device.CalculationItem;
                if (calculationitem != null)
                {
                    m_connectionlogger?.WriteInfo("Writting to calculation item: \"" + calculationitem.Name + "\"");
                    calculationitem.Properties.StatusCode = container.StatusCode;
                    calculationitem.Properties.SourceTimestamp = container.SourceTimeStamp;
                    calculationitem.Properties.ServerTimestamp = container.ServerTimeStamp;
                    calculationitem.SetValue(container.Value);
                    // Refreshes the formula snapshots, so timer formulas that use this item see
                    // the written value.
                    SetCalculationEngineFormulaItemVQTs(calculationitem);
                }
                containers.Remove(container);
            }

            return containers;
        }

        /// <summary>
        /// Lists the calculations fed by an item. It returns empty unless the item has both a
        /// formula entry and an input entry in the engine, and includes only calculations present
        /// in the device table.
        /// </summary>
        private List<IDeviceItem> CheckForCalculation(IDeviceChild item)
        {
            List<IDeviceItem> calculationitems = new List<IDeviceItem>();
            if (!CalculationEngine.ItemFormulasLookup.ContainsKey(item.ItemID)) return calculationitems;
            if (!CalculationEngine.CalculationIDLookup.ContainsKey(item.ItemID)) return calculationitems;

            List<string> calculationids = CalculationEngine.CalculationIDLookup[item.ItemID];
            foreach (string calculationid in calculationids)
            {
                if (m_TheDevice.DeviceItems.ContainsKey(calculationid)) calculationitems.Add(m_TheDevice.DeviceItems[calculationid]);
            }
            return calculationitems;
        }

        /// <summary>
        /// Builds the node for a device child. Items are PropertyState variables, areas are
        /// objects, and methods get MethodState nodes with argument properties. The access level,
        /// DataType, ValueRank and history configuration follow the item, and the node is recorded
        /// in DefinedItems under the child's server ID.
        /// </summary>
        private BaseInstanceState CreateDeviceItem(NodeState parentnode, IDeviceChild item, ushort namespacetouse)
        {
            BaseInstanceState node = new PropertyState(parentnode);
            string serverid = m_TheDevice.ReturnServerItemID(item.ItemID);

            if (usepluginnamespace)
            {
                try
                {
                    // With the plug-in namespace, the server ID text becomes the NodeId. If that
                    // text is rejected, the catch falls back to the server ID as a string
                    // identifier in the given namespace.
                    node.NodeId = new NodeId(serverid);
                    // Example: "ns=5;s=X" needs index 5. With 2 namespace URIs registered, the
                    // list becomes the 2 existing URIs plus "Namespace2" and "Namespace3".
                    int requirednamespaces = node.NodeId.NamespaceIndex - 1;
                    if (requirednamespaces > NamespaceUris.Count())
                    {
                        List<string> namespaces = new List<string>();
                        string defaultnamespace = "Namespace";
                        for (int index = 0; index < requirednamespaces; index++)
                        {
                            if (NamespaceUris.Count() > index)
                            {
                                namespaces.Add(NamespaceUris.ElementAtOrDefault(index));
                            }
                            else
                            {
                                namespaces.Add(defaultnamespace + index.ToString());
                            }
                        }
                        SetNamespaces(namespaces.ToArray());
                    }
                }
                catch (Exception)
                {
                    node.NodeId = new NodeId(serverid, namespacetouse);
                }
            }
            else
            {
                node.NodeId = new NodeId(serverid, namespacetouse);
            }

            // The BrowseName always uses the supplied namespace, even when the NodeId was parsed
            // into another one.
            node.BrowseName = new QualifiedName(serverid, namespacetouse);
            node.DisplayName = item.Name;
            node.ReferenceTypeId = ReferenceTypeIds.HasProperty;

            if (item.Type == ChildType.Property)
            {
                node.TypeDefinitionId = VariableTypeIds.PropertyType;
            }
            else if (item.Type == ChildType.Area)
            {
                // Areas are replaced by a BaseObjectState whose IDs use the raw ItemID, not the
                // server ID.
                node = new BaseObjectState(parentnode);
                node.NodeId = new NodeId(item.ItemID, namespacetouse);
                node.BrowseName = new QualifiedName(item.ItemID, namespacetouse);
                node.DisplayName = item.Name;
                node.TypeDefinitionId = ObjectTypeIds.BaseObjectType;
            }
            else if (item.Type == ChildType.Method)
            {
                MethodState methodnode = new MethodState(parentnode);
                node = methodnode;
                methodnode.NodeId = new NodeId(item.ItemID, namespacetouse);
                methodnode.BrowseName = new QualifiedName(item.ItemID, namespacetouse);
                methodnode.DisplayName = item.Name;
                methodnode.ReferenceTypeId = ReferenceTypeIds.HasComponent;
                methodnode.TypeDefinitionId = DataTypeIds.MethodNode;
                methodnode.UserExecutable = true;
                // Calls to this method node are routed to onMethodCall, which forwards them to the
                // plug-in.
                methodnode.OnCallMethod = new GenericMethodCalledEventHandler(onMethodCall);
                methodnode.InputArguments = GetInputArgumentsForMethod(methodnode, item);
                methodnode.OutputArguments = GetOutputArgumentsForMethod(methodnode, item);
            }
            else
            {
                node.TypeDefinitionId = VariableTypeIds.DataItemType;
                // History is offered only when the device implements IHistorical and the item is
                // historical or an undefined node. The node then gets HistoryRead access and a "HA
                // Configuration" child.
                if (m_TheDevice.SupportsInterface(typeof(IHistorical)) && (item.Type == ChildType.HistoricalItem || item is PlugIn.UndefinedNode))
                {
                    (node as PropertyState).AccessLevel |= AccessLevels.HistoryRead;
                    (node as PropertyState).UserAccessLevel |= AccessLevels.HistoryRead;

                    HistoricalDataConfigurationState historyconfiguration = new HistoricalDataConfigurationState(node);
                    historyconfiguration.MaxTimeInterval = new PropertyState<double>(historyconfiguration);
                    historyconfiguration.MinTimeInterval = new PropertyState<double>(historyconfiguration);
                    historyconfiguration.StartOfArchive = new PropertyState<DateTime>(historyconfiguration);
                    historyconfiguration.StartOfOnlineArchive = new PropertyState<DateTime>(historyconfiguration);
                    historyconfiguration.Create(SystemContext, null, (QualifiedName)"HA Configuration", null, true);
                    historyconfiguration.SymbolicName = "HA Configuration";
                    historyconfiguration.ReferenceTypeId = ReferenceTypeIds.HasHistoricalConfiguration;
                    node.AddChild(historyconfiguration);
                }
            }

            // Every child that is neither a method nor an area is treated as an IDeviceItem, so
            // its Properties must exist.
            if (item.Type != ChildType.Method && item.Type != ChildType.Area)
            {
                PropertyState variablenode = node as PropertyState;
                IDeviceItem deviceitem = item as IDeviceItem;

                if (deviceitem.Properties.Writeable)
                {
                    variablenode.AccessLevel |= AccessLevels.CurrentReadOrWrite;
                    variablenode.UserAccessLevel |= AccessLevels.CurrentReadOrWrite;
                }
                else
                {
                    // A read-only item has the CurrentWrite bit cleared and any other access bits
                    // left as they were.
                    variablenode.AccessLevel &= unchecked((byte)~AccessLevels.CurrentWrite);
                }

                // decimal maps to Double, matching UpdateNodeDataType, and an unknown type maps to
                // String.
                if (deviceitem.Properties.DataType == typeof(decimal)) variablenode.DataType = DataTypeIds.Double;
                else if (deviceitem.Properties.DataType == null) variablenode.DataType = DataTypeIds.String;
                else variablenode.DataType = TypeInfo.GetDataTypeId(deviceitem.Properties.DataType);

                // Clients are allowed to write the DataType attribute, which UpdateNodeDataType
                // also changes after reads.
                variablenode.WriteMask = AttributeWriteMask.DataType;
                variablenode.ValueRank = GetValueRank(deviceitem.Properties.DataType);
            }

            node.Description = new LocalizedText((item as IDeviceItem)?.Properties.Description == null ? "" : (item as IDeviceItem).Properties.Description);
            // A non-zero TypeDefinition from the plug-in overrides the type chosen above.
            node.TypeDefinitionId = item.TypeDefinition != 0u ? new NodeId(item.TypeDefinition) : node.TypeDefinitionId;
            DefinedItems[serverid] = node;
            return node;
        }

        /// <summary>
        /// Arrays report their rank, so int[] gives 1 and int[,] gives 2. Everything else,
        /// including null, gives -1 (scalar).
        /// </summary>
        private int GetValueRank(Type dataType)
        {
            if (dataType != null && dataType.IsArray)
            {
                return dataType.GetArrayRank();
            }
            return -1;
        }

        /// <summary>
        /// Builds the InputArguments property from the method's input items, one scalar Argument
        /// each with the item's name, type and description. The node ID is
        /// "&lt;ItemID&gt;.InputArguments" in ItemNamespaceIndex, which Read skips because it holds
        /// its own value.
        /// </summary>
        private PropertyState<Argument[]> GetInputArgumentsForMethod(MethodState methodState, IDeviceChild item)
        {
            PropertyState<Argument[]> arguments = new PropertyState<Argument[]>(methodState);
            List<IDeviceItem> inputs = (item as IDeviceMethod).GetInputArguments();

            arguments.DisplayName = "InputArguments";
            arguments.BrowseName = new QualifiedName(item.ItemID + ".InputArguments", ItemNamespaceIndex);
            arguments.Description = "The input arguments for the method";
            arguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            arguments.NodeId = new NodeId(item.ItemID + ".InputArguments", ItemNamespaceIndex);
            arguments.Value = new Argument[inputs.Count];

            for (int index = 0; index < inputs.Count; index++)
            {
                Argument argument = new Argument(inputs[index].Name, TypeInfo.GetDataTypeId(inputs[index].Properties.DataType), -1, inputs[index].Properties.Description);
                arguments.Value[index] = argument;
            }
            return arguments;
        }

        /// <summary>
        /// Output counterpart of GetInputArgumentsForMethod, named
        /// "&lt;ItemID&gt;.OutputArguments".
        /// </summary>
        private PropertyState<Argument[]> GetOutputArgumentsForMethod(MethodState methodState, IDeviceChild item)
        {
            PropertyState<Argument[]> arguments = new PropertyState<Argument[]>(methodState);
            List<IDeviceItem> outputs = (item as IDeviceMethod).GetOutputArguments();

            arguments.DisplayName = "OutputArguments";
            arguments.BrowseName = new QualifiedName(item.ItemID + ".OutputArguments", ItemNamespaceIndex);
            arguments.Description = "The output arguments for the method";
            arguments.ReferenceTypeId = ReferenceTypeIds.HasProperty;
            arguments.NodeId = new NodeId(item.ItemID + ".OutputArguments", ItemNamespaceIndex);
            arguments.Value = new Argument[outputs.Count];

            for (int index = 0; index < outputs.Count; index++)
            {
                Argument argument = new Argument(outputs[index].Name, TypeInfo.GetDataTypeId(outputs[index].Properties.DataType), -1, outputs[index].Properties.Description);
                arguments.Value[index] = argument;
            }
            return arguments;
        }

        protected override ServiceResult Call(ISystemContext context, CallMethodRequest methodToCall, MethodState method, CallMethodResult result)
        {
            return base.Call(context, methodToCall, method, result);
        }

        /// <summary>
        /// Makes sure the plug-in's method nodes exist before the base call looks them up. Any
        /// in-namespace method the device cache does not know is created from the device first.
        /// </summary>
        public override void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors)
        {
            foreach (CallMethodRequest methodtocall in methodsToCall)
            {
                string methodid = GetServerID(methodtocall.MethodId);
                IDeviceMethod devicemethod = m_TheDevice.ReturnItem(methodid) as IDeviceMethod;
                // A method of another namespace (a condition's Acknowledge, Confirm...) is not the plug-in's.
                if (methodid != "3875" && devicemethod == null && IsNodeIdInNamespace(methodtocall.MethodId))
                {
                    CreateNodesAndAddToCache(methodid, ChildType.Method);
                }
            }
            base.Call(context, methodsToCall, results, errors);
        }

        /// <summary>
        /// Runs a method on the plug-in. The method is resolved, using the device fallback if
        /// needed, and unknown methods get an error. Client inputs are copied by position into the
        /// method's argument items, the device is called, and its outputs are copied back by
        /// position. System methods then apply their effects.
        /// </summary>
        protected virtual ServiceResult onMethodCall(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments)
        {
            string methodid = GetServerID(method.NodeId);
            IDeviceMethod devicemethod = m_TheDevice.ReturnItem(methodid) as IDeviceMethod;
            if (devicemethod == null)
            {
                devicemethod = CreateNodesAndAddToCache(methodid, ChildType.Method) as IDeviceMethod;
                if (devicemethod == null)
                {
                    m_connectionlogger?.WriteError("The method ID is unknown: " + methodid);
                    return new ServiceResult(new StatusCode(2150891520u));
                }
            }

            List<IDeviceItem> inputs = devicemethod.GetInputArguments();
            // The client's inputs are matched to the method's argument items by position, so there
            // must be no more of them than argument items.
            for (int index = 0; index < inputArguments.Count; index++)
            {
                inputs[index].SetValue(inputArguments[index]);
            }

            // The cast requires the framework's input list to be a List<object>.
            List<object> outputs = m_TheDevice.CallMethod(devicemethod, (List<object>)inputArguments);
            for (int index = 0; index < outputArguments.Count; index++)
            {
                outputArguments[index] = outputs[index];
            }

            // System methods change calculations or settings locally after the plug-in has run
            // them.
            if (devicemethod is Device.SystemMethod)
            {
                ProcessSystemMethodCall(devicemethod);
            }

            return new ServiceResult(0u);
        }

        /// <summary>
        /// Add and Remove methods re-read the CSV and apply the differences. An Edit applies each
        /// edited record under its old identifier. A settings edit needs nothing here, and any
        /// other system method throws NotImplementedException with its name.
        /// </summary>
        private void ProcessSystemMethodCall(IDeviceMethod devicemethod)
        {
            if (devicemethod is Device.CalculationAdd)
            {
                ReValidateCalculationFile();
            }
            else if (devicemethod is Device.CalculationRemove)
            {
                ReValidateCalculationFile();
            }
            else
            {
                Device.CalculationEdit calculationedit = devicemethod as Device.CalculationEdit;
                if (calculationedit != null)
                {
                    foreach (KeyValuePair<string, CsvCalculationFile> editeditem in calculationedit.EditedItems)
                    {
                        EditCalculationItem(editeditem.Key, editeditem.Value);
                    }
                }
                else
                {
                    if (devicemethod is Device.ServerSettingsEdit)
                    {
                        return;
                    }
                    throw new NotImplementedException(devicemethod?.Name);
                }
            }
        }

        /// <summary>
        /// Compares the engine's records with the current CSV, matching by the Name and Formula
        /// pair. Does nothing when nothing differs; otherwise updates the engine, then adds and
        /// removes calculation items. Example: old {A} and new {A, B} adds only B.
        /// </summary>
        private void ReValidateCalculationFile()
        {
            List<CsvCalculationFile> oldrecords = CalculationEngine.Records;
            List<CsvCalculationFile> newrecords = LoadCalculationCSV();
            List<CsvCalculationFile> removedrecords = FindRecordsRemoved(oldrecords, newrecords);
            List<CsvCalculationFile> addedrecords = FindRecordsAdded(oldrecords, newrecords);

            if (removedrecords.Count == 0 && addedrecords.Count == 0) return;

            CalculationEngine.AddRecords(addedrecords);
            CalculationEngine.RemoveRecords(removedrecords);

            foreach (CsvCalculationFile record in addedrecords)
            {
                AddCalculationItem(record);
            }

            foreach (CsvCalculationFile record in removedrecords)
            {
                RemoveCalculationItem(record);
            }
        }

        /// <summary>
        /// Removes a calculation. It is taken out of the branch, and its subscribers get one last
        /// update with a fixed status code. Then the item and its attribute children leave the
        /// device table, its timer and snapshot entries leave the engine, and its node is removed
        /// from the address space.
        /// </summary>
        private void RemoveCalculationItem(CsvCalculationFile removedrecord)
        {
            string identifier = CsvCalculationFile.GetCalculationIdentifier(removedrecord);
            CalculationBranch.Children.Remove(identifier);

            BaseInstanceState node = DefinedItems[identifier];
            IDeviceItem item = m_TheDevice.DeviceItems[identifier];
            (item as Device.CalculationItem).SetValue(new ItemProperties() { StatusCode = 2151612416u, ServerTimestamp = DateTime.UtcNow, SourceTimestamp = DateTime.UtcNow });
            // Queued before the item is removed from the table, so the final status still reaches
            // subscribers through DataItems.
            QueueValue(item);
            node.RemoveChild(node);

            foreach (KeyValuePair<string, IDeviceChild> child in item.Children)
            {
                m_TheDevice.DeviceItems.Remove(child.Key);
            }
            m_TheDevice.DeviceItems.Remove(identifier);

            if (CalculationEngine.TimerInputItemLookup.ContainsKey(identifier))
            {
                CalculationEngine.TimerInputItemLookup.Remove(identifier);
            }

            IDeviceItem formulaitem;
            if (m_TheDevice.DeviceItems.TryGetValue(identifier + ".Formula", out formulaitem))
            {
                if (CalculationEngine.FormulaItemVQTs.ContainsKey(formulaitem.Properties.GetValueAsString()))
                {
                    CalculationEngine.FormulaItemVQTs.Remove(formulaitem.Properties.GetValueAsString());
                }
            }

            RemovePredefinedNode(SystemContext, node, new List<LocalReference>());
        }

        /// <summary>
        /// Adds the single read-only boolean Service item, initially false, with ID "&lt;branch
        /// ID&gt;.Service", for example "_UASystem.Service". It is registered in the device table,
        /// the branch children and the address space.
        /// </summary>
        private void AddSystemItems()
        {
            ItemProperties properties = new ItemProperties();
            properties.StatusCode = 0u;
            properties.Writeable = false;
            properties.DataType = typeof(bool);
            properties.Value = false;

            Device.SystemItem serviceitem = new Device.SystemItem("Service", SystemBranch.ItemID + ".Service", properties);
            m_TheDevice.DeviceItems.Add(serviceitem.ItemID, serviceitem);
            SystemBranch.Children.Add(serviceitem.ItemID, serviceitem);

            BaseInstanceState servicenode = CreateDeviceItem(systemnode, serviceitem, ItemNamespaceIndex);
            systemnode.AddChild(servicenode);
            AddPredefinedNode(SystemContext, servicenode);
        }

        /// <summary>
        /// Turns a CSV record into a calculation item. Duplicates by identifier are skipped. The
        /// input IDs are parsed from the formula, alarm expressions become CalculationAlarm, and
        /// both dependency lookups are filled. The item and its attribute children go into the
        /// device table, timer state is prepared when the formula needs it, and the item gets a
        /// node under the branch.
        /// </summary>
        private void AddCalculationItem(CsvCalculationFile record)
        {
            string identifier = CsvCalculationFile.GetCalculationIdentifier(record);
            m_connectionlogger.WriteInfo("Attempting to add calculation item with ID: \"" + identifier + "\"");

            if (CalculationBranch.Children.ContainsKey(identifier))
            {
                m_connectionlogger.WriteInfo("Already contains a calculation item with ID: \"" + identifier + "\"");
                return;
            }

            // The type name is resolved as "System."+DataType, ignoring case, so "double" gives
            // System.Double. An unknown name gives null instead of throwing.
            ItemProperties properties = new ItemProperties() { DataType = Type.GetType("System." + record.DataType, false, true), UpdateRate = record.UpdateRate };
            List<string> inputids = EVirtualItem.ReturnItemIDsFromExpression(record.Formula);
            EVirtualItem.ExpressionType expressiontype = EVirtualItem.GetExpressionType(record.Formula);

            IDeviceItem calculationitem;
            if (expressiontype == EVirtualItem.ExpressionType.Alarm)
            {
                calculationitem = new AlarmsConditions.CalculationAlarm(record.Name, identifier, record, properties, expressiontype) { ServerID = identifier };
            }
            else
            {
                calculationitem = new Device.CalculationItem(record.Name, identifier, record, properties, expressiontype) { ServerID = identifier };
            }

            // Example: "C1" using "A" and "B" gives InputItemLookup[C1] = [A, B],
            // CalculationIDLookup[A] = [C1] and CalculationIDLookup[B] = [C1]. Repeated IDs are
            // not added twice.
            CalculationEngine.InputItemLookup[calculationitem.ItemID] = new List<string>();
            foreach (string inputid in inputids)
            {
                CalculationEngine.InputItemLookup[calculationitem.ItemID].Add(inputid);
                if (!CalculationEngine.CalculationIDLookup.ContainsKey(inputid))
                {
                    CalculationEngine.CalculationIDLookup[inputid] = new List<string>();
                }
                if (!CalculationEngine.CalculationIDLookup[inputid].Contains(calculationitem.ItemID))
                {
                    CalculationEngine.CalculationIDLookup[inputid].Add(calculationitem.ItemID);
                }
            }

            // Dictionary.Add throws if an item or child ID is already in the device table.
            m_TheDevice.DeviceItems.Add(calculationitem.ItemID, calculationitem);
            foreach (KeyValuePair<string, IDeviceChild> child in calculationitem.Children)
            {
                m_TheDevice.DeviceItems.Add(child.Key, child.Value as IDeviceItem);
            }

            // Timer formulas get input snapshots that are kept up to date on every data change.
            if (RPNCalculator.RequiresTimer(record.Formula))
            {
                InitializeCalculationItemWithTimer(identifier, record, inputids);
                m_connectionlogger.WriteInfo("Calculation item requires a timer.");
            }

            CalculationBranch.Children.Add(calculationitem.ItemID, calculationitem);
            BaseInstanceState itemnode = CreateDeviceItem(calculationnode, calculationitem, ItemNamespaceIndex);
            calculationnode.AddChild(itemnode);
            AddPredefinedNode(SystemContext, itemnode);
            m_connectionlogger.WriteInfo("Successfully added calculation item with ID: \"" + identifier + "\"");
        }

        /// <summary>
        /// Applies an edited record. A renamed calculation goes through a full CSV revalidation
        /// instead. Otherwise it updates the item's rate and type, its Csv Entry and Formula
        /// attributes, its input lookups, the timer state, the formula and record lookups, and then
        /// recomputes and publishes the item.
        /// </summary>
        private void EditCalculationItem(string original, CsvCalculationFile record)
        {
            if (original != CsvCalculationFile.GetCalculationIdentifier(record.Name))
            {
                ReValidateCalculationFile();
                return;
            }

            string identifier = original;
            // Identifiers that are unknown, or that are not a CalculationItem, are ignored.
            if (!m_TheDevice.DeviceItems.ContainsKey(original)) return;

            IDeviceItem item = m_TheDevice.DeviceItems[original];
            Device.CalculationItem calculationitem = item as Device.CalculationItem;
            if (calculationitem == null) return;

            calculationitem.Properties.UpdateRate = record.UpdateRate;
            calculationitem.Properties.DataType = Type.GetType("System." + record.DataType, false, true);

            string previousformula = string.Empty;

            // The attribute is looked up in the device table first, then among the item's own
            // children.
            IDeviceItem csventry;
            if (m_TheDevice.DeviceItems.TryGetValue(item.ItemID + ".Csv Entry", out csventry))
            {
                (csventry as Device.CalculationAttribute).Properties.Value = record.SerializeToXml();
            }
            else
            {
                IDeviceChild csvchild;
                if (calculationitem.Children.TryGetValue(item.ItemID + ".Csv Entry", out csvchild))
                {
                    (csvchild as Device.CalculationAttribute).Properties.Value = record.SerializeToXml();
                }
            }

            // The old formula text is kept so its timer snapshot can be discarded below.
            IDeviceItem formulaentry;
            if (m_TheDevice.DeviceItems.TryGetValue(item.ItemID + ".Formula", out formulaentry))
            {
                previousformula = formulaentry.Properties.GetValueAsString();
                (formulaentry as Device.CalculationAttribute).Properties.Value = record.Formula;
            }
            else
            {
                IDeviceChild formulachild;
                if (calculationitem.Children.TryGetValue(item.ItemID + ".Formula", out formulachild))
                {
                    previousformula = (formulachild as Device.CalculationAttribute).Properties.GetValueAsString();
                    (formulachild as Device.CalculationAttribute).Properties.Value = record.Formula;
                }
            }

            List<string> inputids = EVirtualItem.ReturnItemIDsFromExpression(record.Formula);
            CalculationEngine.InputItemLookup[identifier] = new List<string>();
            List<string> inputs = CalculationEngine.InputItemLookup[identifier];
            foreach (string inputid in inputids)
            {
                if (!inputs.Contains(inputid))
                {
                    inputs.Add(inputid);
                }
                if (!CalculationEngine.CalculationIDLookup.ContainsKey(inputid))
                {
                    CalculationEngine.CalculationIDLookup[inputid] = new List<string>();
                }
                if (!CalculationEngine.CalculationIDLookup[inputid].Contains(identifier))
                {
                    CalculationEngine.CalculationIDLookup[inputid].Add(identifier);
                }
                // An input that has its own formula entry is given the edited formula.
                if (CalculationEngine.ItemFormulasLookup.ContainsKey(inputid))
                {
                    CalculationEngine.ItemFormulasLookup[inputid] = new List<string>() { record.Formula };
                }
            }

            // For timer formulas, the branch entry is ensured, the old snapshot and timer inputs
            // are discarded, fresh ones are built, and the loop is restarted at the record's
            // update rate when there are inputs.
            if (RPNCalculator.RequiresTimer(record.Formula))
            {
                if (!CalculationBranch.Children.ContainsKey(identifier))
                {
                    CalculationBranch.Children.Add(identifier, item);
                }
                if (!string.IsNullOrEmpty(previousformula) && CalculationEngine.FormulaItemVQTs.ContainsKey(previousformula))
                {
                    CalculationEngine.FormulaItemVQTs.Remove(previousformula);
                }
                if (CalculationEngine.TimerInputItemLookup.ContainsKey(identifier))
                {
                    CalculationEngine.TimerInputItemLookup.Remove(identifier);
                }

                InitializeCalculationItemWithTimer(identifier, record, inputids);

                if (inputids.Any())
                {
                    CalculationEngine.RemoveFromLoop(record.UpdateRate, record.Formula);
                    CalculationEngine.StartCalculateLoop(record.UpdateRate, new List<string>() { record.Formula });
                }
            }

            if (CalculationEngine.ItemFormulasLookup.ContainsKey(item.ItemID))
            {
                CalculationEngine.ItemFormulasLookup[item.ItemID] = new List<string>() { record.Formula };
            }

            // Records are matched by Name; a name not found is appended.
            int recordindex = CalculationEngine.Records.FindIndex(x => x.Name == record.Name);
            if (recordindex >= 0) CalculationEngine.Records[recordindex] = record;
            else CalculationEngine.Records.Add(record);
            CalculationEngine.FormulaCsvLookUp[record.Formula] = record;

            // Recomputes at once, so subscribers see the edited formula's result without waiting
            // for an input change.
            Calculate(calculationitem);
            QueueValue(calculationitem);
        }

        /// <summary>
        /// Prepares a timer formula. With no inputs it does nothing. Otherwise it lists the inputs
        /// under the item in TimerInputItemLookup, and snapshots each input's current value under
        /// the formula in FormulaItemVQTs. Inputs the device cannot return get a default snapshot.
        /// Existing snapshot entries are kept.
        /// </summary>
        private void InitializeCalculationItemWithTimer(string device_identifier, CsvCalculationFile record, List<string> inputs)
        {
            if (!inputs.Any()) return;

            if (!CalculationEngine.FormulaItemVQTs.ContainsKey(record.Formula))
            {
                CalculationEngine.FormulaItemVQTs[record.Formula] = new Dictionary<string, ItemVQT>();
            }
            if (!CalculationEngine.TimerInputItemLookup.ContainsKey(device_identifier))
            {
                CalculationEngine.TimerInputItemLookup[device_identifier] = new List<string>();
            }

            foreach (string inputid in inputs)
            {
                if (!CalculationEngine.TimerInputItemLookup[device_identifier].Contains(inputid))
                {
                    CalculationEngine.TimerInputItemLookup[device_identifier].Add(inputid);
                }

                if (!CalculationEngine.FormulaItemVQTs[record.Formula].ContainsKey(inputid))
                {
                    IDeviceItem input = m_TheDevice.ReturnItem(inputid);
                    if (input == null)
                    {
                        CalculationEngine.FormulaItemVQTs[record.Formula][inputid] = default(ItemVQT);
                    }
                    else
                    {
                        ItemVQT vqt = new ItemVQT(input.Properties.Value, input.Properties.StatusCode, input.Properties.SourceTimestamp, input.Properties.ServerTimestamp);
                        CalculationEngine.FormulaItemVQTs[record.Formula][inputid] = vqt;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the engine's timer loop for an item whose formulas include at least one needing a
        /// timer. The rate is the record's UpdateRate when a CSV record exists, and otherwise the
        /// publishing interval, which int.Parse accepts only for whole numbers.
        /// </summary>
        private void StartCalculationLoopForDeviceItem(IDeviceChild devicechild, double publishingInterval)
        {
            List<string> formulas = CalculationEngine.ItemFormulasLookup[devicechild.ItemID];
            if (formulas.All(i => !RPNCalculator.RequiresTimer(i))) return;

            int rate = int.Parse(publishingInterval.ToString());
            CsvCalculationFile record;
            if (CalculationEngine.IdentifierCsvLookUp.TryGetValue(devicechild.ItemID, out record))
            {
                rate = record.UpdateRate;
            }
            CalculationEngine.StartCalculateLoop(rate, new List<string>(formulas));
        }

        /// <summary>
        /// Refreshes the snapshot of this item in every timer formula that uses it, so the next
        /// timer tick calculates with the latest value.
        /// </summary>
        private void SetCalculationEngineFormulaItemVQTs(IDeviceItem item)
        {
            foreach (KeyValuePair<string, Dictionary<string, ItemVQT>> formulavqts in CalculationEngine.FormulaItemVQTs)
            {
                if (formulavqts.Value.ContainsKey(item.ItemID))
                {
                    formulavqts.Value[item.ItemID] = new ItemVQT(item.Properties.Value, item.Properties.StatusCode, item.Properties.SourceTimestamp, item.Properties.ServerTimestamp);
                }
            }
        }

        /// <summary>
        /// A new record counts as added when no old record has both the same Formula and the same
        /// Name.
        /// </summary>
        private List<CsvCalculationFile> FindRecordsAdded(List<CsvCalculationFile> oldrecords, List<CsvCalculationFile> newrecords)
        {
            List<CsvCalculationFile> addedrecords = new List<CsvCalculationFile>();
            foreach (CsvCalculationFile newrecord in newrecords)
            {
                if (!oldrecords.Exists(r => r.Formula == newrecord.Formula && r.Name == newrecord.Name))
                {
                    addedrecords.Add(newrecord);
                }
            }
            return addedrecords;
        }

        /// <summary>
        /// Mirror of FindRecordsAdded: an old record counts as removed when no new record has both
        /// the same Formula and the same Name.
        /// </summary>
        private List<CsvCalculationFile> FindRecordsRemoved(List<CsvCalculationFile> oldrecords, List<CsvCalculationFile> newrecords)
        {
            List<CsvCalculationFile> removedrecords = new List<CsvCalculationFile>();
            foreach (CsvCalculationFile oldrecord in oldrecords)
            {
                if (!newrecords.Exists(r => r.Formula == oldrecord.Formula && r.Name == oldrecord.Name))
                {
                    removedrecords.Add(oldrecord);
                }
            }
            return removedrecords;
        }

        /// <summary>
        /// Adds one property child per entry under the item. The properties are added to the item
        /// node only and are not registered as predefined nodes here.
        /// </summary>
        private void AddPropertiesToDeviceItem(NodeState item, List<IDeviceChild> properties)
        {
            foreach (IDeviceChild property in properties)
            {
                PropertyState propertynode = new PropertyState(item);
                propertynode.NodeId = new NodeId(property.ItemID, ItemNamespaceIndex);
                propertynode.BrowseName = new QualifiedName(property.ItemID, ItemNamespaceIndex);
                propertynode.DisplayName = property.Name;
                propertynode.TypeDefinitionId = VariableTypeIds.PropertyType;
                item.AddChild(propertynode);
            }
        }

        /// <summary>
        /// Disconnects the plug-in and resets the wrapper, item maps, configuration and settings
        /// under Lock, then stops calculation loops. Any exception is swallowed. With the wrapper
        /// null, a later CreateAddressSpace loads and connects the plug-in again.
        /// </summary>
        public override void DeleteAddressSpace()
        {
            lock (Lock)
            {
                try
                {
                    m_TheDevice?.Disconnect();
                    m_TheDevice = null;
                    DataItems = new PlugIn.Helpers.SafeDictionary<IDeviceItem, HashSet<uint>>();
                    UndefinedItems = new PlugIn.Helpers.SafeDictionary<string, BaseInstanceState>();
                    subscriptions = new PlugIn.Helpers.SafeDictionary<uint, DeviceSubscription>();
                    m_applicationconfiguration = null;
                    m_settings = null;
                    m_connectionlogger.UnInitialize();
                    CalculationEngine?.StopCalculateLoops();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Calls the base first. A count of 1 is read as the last session closing, since the
        /// closing session is still counted, and the plug-in is then told that all sessions have
        /// closed. A plug-in that throws NotImplementedException is logged by name.
        /// </summary>
        public override void SessionClosing(OperationContext context, NodeId sessionId, bool deleteSubscriptions)
        {
            try
            {
                base.SessionClosing(context, sessionId, deleteSubscriptions);
                if (Server.ServerDiagnostics.CurrentSessionCount == 1u)
                {
                    m_TheDevice.AllSessionsClosed();
                }
            }
            catch (NotImplementedException)
            {
                m_connectionlogger?.WriteError(string.Format("Plugin: {0} has not implemented the AllSessionsClosed() method.", m_TheDevice.Name));
            }
            catch (Exception theException)
            {
                m_connectionlogger?.WriteError("SessionClosing: " + theException.ToString());
            }
        }

        /// <summary>
        /// When the base finds no node for an ID in this namespace, the item is created from the
        /// device, if it is not already cached, and the lookup is retried. This lets clients
        /// address items directly without browsing first.
        /// </summary>
        protected override NodeHandle GetManagerHandle(ServerSystemContext context, NodeId nodeId, IDictionary<NodeId, NodeState> cache)
        {
            NodeHandle handle = base.GetManagerHandle(context, nodeId, cache);
            if (handle == null && IsNodeIdInNamespace(nodeId))
            {
                string serverid = GetServerID(nodeId);
                IDeviceChild child = m_TheDevice.ReturnItem(serverid);
                if (child == null) CreateNodesAndAddToCache(serverid, ChildType.Item);
                handle = base.GetManagerHandle(context, nodeId, cache);
            }
            return handle;
        }

        /// <summary>
        /// Same on-demand node creation for the public handle lookup, which CreateMonitoredItems
        /// uses to check whether an item already has a node.
        /// </summary>
        public override object GetManagerHandle(NodeId nodeId)
        {
            object handle = base.GetManagerHandle(nodeId);
            if (handle == null && IsNodeIdInNamespace(nodeId))
            {
                string serverid = GetServerID(nodeId);
                IDeviceChild child = m_TheDevice.ReturnItem(serverid);
                if (child == null) CreateNodesAndAddToCache(serverid, ChildType.Item);
                handle = base.GetManagerHandle(nodeId);
            }
            return handle;
        }

        /// <summary>
        /// The calculation alarms currently held in the calculations branch.
        /// </summary>
        internal List<AlarmsConditions.CalculationAlarm> GetAlarms()
        {
            return CalculationBranch.Children.Values.Where(c => c is AlarmsConditions.CalculationAlarm).Cast<AlarmsConditions.CalculationAlarm>().ToList();
        }

        /// <summary>
        /// Event types ConstructEvent can rebuild. Any other type makes it return null.
        /// </summary>
        public static NodeId[] KnownEventTypes = new NodeId[]
        {
            ObjectTypeIds.BaseEventType,
            ObjectTypeIds.ConditionType,
            ObjectTypeIds.DialogConditionType,
            ObjectTypeIds.AlarmConditionType,
            ObjectTypeIds.ExclusiveLimitAlarmType,
            ObjectTypeIds.NonExclusiveLimitAlarmType,
            ObjectTypeIds.AuditEventType,
            ObjectTypeIds.AuditUpdateMethodEventType
        };

        /// <summary>
        /// Communication log hooks that mirror the manager's services, writing into a "UA
        /// Communication Logs" subfolder with a per-instance name. Browse writes an empty entry,
        /// and the other hooks have empty bodies.
        /// </summary>
        public class UACommunicationsLogger
        {
            private LogTracker m_logger;

            public UACommunicationsLogger(string path)
            {
                string loggerid = Guid.NewGuid().ToString().Substring(0, 8);
                path = Path.Combine(path, "UA Communication Logs");
                m_logger = Logging.LogManager.GetLogger("Device Setup-" + loggerid);
                m_logger.Initialize(path, "UA Plugin Communication Log." + loggerid);
            }

            public void Browse(OperationContext context, ContinuationPoint continuationPoint, IList<ReferenceDescription> references)
            {
                m_logger?.WriteImportantInfo("");
            }

            public void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults, IList<IMonitoredItem> monitoredItems, long globalIdCounter)
            {
            }

            public void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors)
            {
            }

            public void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors)
            {
            }

            public void Read(ServerSystemContext context, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors, List<NodeHandle> nodesToValidate, IDictionary<NodeId, NodeState> cache)
            {
            }

            public void Connect(Session session, SessionEventReason reason)
            {
            }
        }

        /// <summary>
        /// Classic quality byte layout. The two top bits (mask 192) give the quality, mask 252
        /// gives quality plus substatus, and the low two bits (mask 3) give the limit. For example,
        /// 216 &amp; 192 = 192 is good, and 216 &amp; 3 = 0 means the limit is OK.
        /// </summary>
        public static class Qualities
        {
            public const short OPC_QUALITY_MASK = 192;
            public const short OPC_STATUS_MASK = 252;
            public const short OPC_LIMIT_MASK = 3;
            public const short OPC_QUALITY_BAD = 0;
            public const short OPC_QUALITY_UNCERTAIN = 64;
            public const short OPC_QUALITY_GOOD = 192;
            public const short OPC_QUALITY_CONFIG_ERROR = 4;
            public const short OPC_QUALITY_NOT_CONNECTED = 8;
            public const short OPC_QUALITY_DEVICE_FAILURE = 12;
            public const short OPC_QUALITY_SENSOR_FAILURE = 16;
            public const short OPC_QUALITY_LAST_KNOWN = 20;
            public const short OPC_QUALITY_COMM_FAILURE = 24;
            public const short OPC_QUALITY_OUT_OF_SERVICE = 28;
            public const short OPC_QUALITY_WAITING_FOR_INITIAL_DATA = 32;
            public const short OPC_QUALITY_LAST_USABLE = 68;
            public const short OPC_QUALITY_SENSOR_CAL = 80;
            public const short OPC_QUALITY_EGU_EXCEEDED = 84;
            public const short OPC_QUALITY_SUB_NORMAL = 88;
            public const short OPC_QUALITY_LOCAL_OVERRIDE = 216;
            public const short OPC_LIMIT_OK = 0;
            public const short OPC_LIMIT_LOW = 1;
            public const short OPC_LIMIT_HIGH = 2;
            public const short OPC_LIMIT_CONST = 3;
        }

        /// <summary>
        /// Signature of the SessionLimit event; it carries no arguments.
        /// </summary>
        public delegate void SessionLimitHit();
    }
}
