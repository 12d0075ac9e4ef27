/*
 * Builds the application's main window and runs its startup sequence. The fields hold the window's
 * state: context-menu items, list-view bookkeeping, locks paired with the dictionaries they guard,
 * open dialogs, known and found servers, options, and many flags. The constructor runs startup in
 * a fixed order. It forces the en-US culture, builds the designer controls, loads a drop cursor
 * from an extracted file and registers the real-time list view. It then handles command-line
 * arguments, loads the data pool UA server and licensing, shows startup warnings, and sets up
 * service monitoring, a watcher on the executable's config file, icons, menus, known servers and a
 * diagnostic timer. Several steps have their own try/catch and only log on failure. An exception
 * anywhere else ends startup early, and the outer catch only logs it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using ExpertModals;
using Expert_Server_Configuration;
using OPCExpert.Modals;
using OPCExpertServer;
using Resources;
using Resources.Modals;

namespace OPCExpert
{
    /// <summary>
    /// Represents the main window of an OPC expert application.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Browser trend dialogs keyed by an integer id. This map is separate from
        /// WebTrendDictionary, which has its own lock object.
        /// </summary>
        private Dictionary<int, BrowserTrend> WebApplicationTrendDialogs { get; set; } = new Dictionary<int, BrowserTrend>();

        /// <summary>
        /// Ports already taken by shortcut servers, kept as a list, so nothing here stops the same
        /// port from being added twice.
        /// </summary>
        private List<int> ShortcutServerPortsUsed { get; set; } = new List<int>();

        /// <summary>
        /// Starts at -1, below any count, while ShortcutServerCount starts at 0.
        /// </summary>
        private int MaximumShortcutServer { get; set; } = -1;
        private int ShortcutServerCount { get; set; } = 0;

        /// <summary>
        /// Shortcut server managers keyed by a string; adding the same key twice with Add would
        /// throw.
        /// </summary>
        private Dictionary<string, UAServerManager> ShortcutServerList { get; set; } = new Dictionary<string, UAServerManager>();        

        /// <summary>
        /// Starts true; the flag for the first REST API browser run.
        /// </summary>
        private bool RestApiFirstBrowserRun { get; set; } = true;
        private List<string> RestApiEndpoints = new List<string>();

        private bool RestApiSnippetHttps { get; set; } = false;

        /// <summary>
        /// Lock object paired by name with DefaultUAManagersLookUp on the next line; any code
        /// touching that dictionary from more than one thread is meant to take it first.
        /// </summary>
        private object m_default_ua_managers_lock = new object();
        private Dictionary<string, UAServerManager> DefaultUAManagersLookUp { get; set; } = new Dictionary<string, UAServerManager>();

        /// <summary>
        /// Static, so the map is shared by every MainForm instance and outlives any one window;
        /// each IJsonTreeViewer source maps to the viewer window showing it.
        /// </summary>
        private static Dictionary<IJsonTreeViewer, JsonTreeViewer> JsonTreeViewers { get; set; } = new Dictionary<IJsonTreeViewer, JsonTreeViewer>();

        /// <summary>
        /// The flag and timeout go with m_subscribe_spam below; the timeout value starts at 400 and
        /// its unit is set by the code that reads it.
        /// </summary>
        private bool AvoidSpamSubscriptions = false;
        private int AvoidSpamSubscriptionsTimeout = 400;
        /// <summary>
        /// Readonly lock guarding m_subscribe_spam, the pending items queued per server;
        /// m_last_subscribe_spam is a System.Timers.Timer, whose Elapsed runs on a thread-pool
        /// thread by default, so the dictionary can be reached off the UI thread.
        /// </summary>
        private readonly object m_subscribe_spam_lock = new object();
        private Dictionary<EServer, List<EItem>> m_subscribe_spam = new Dictionary<EServer, List<EItem>>();

        private object oSystemTrayLock = new object();
        /// <summary>
        /// Starts false until the server setup dialog code changes it.
        /// </summary>
        private bool m_serversetup_dialog_first_call = false;
        /// <summary>
        /// A set, so adding the same CsvEditorDialog instance twice keeps one entry.
        /// </summary>
        private HashSet<CsvEditorDialog> CsvEditorDialogCollection = new HashSet<CsvEditorDialog>();
        /// <summary>
        /// Lock for computer browsing, separate from the other locks so browsing does not block
        /// unrelated work.
        /// </summary>
        private readonly object m_browse_computer_lock = new object();

        #region Menu

        //Context Menu
        private ToolStripMenuItem TSMI_AddComputer = new ToolStripMenuItem();
        /// <summary>
        /// All context-menu items exist from field initialization, before the constructor body
        /// runs, so anything the constructor calls, such as CreateRightClickMenu, can already refer
        /// to them.
        /// </summary>
        private ToolStripMenuItem TSMI_StopBrowsing = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_Diagnostics = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Refresh = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DeleteComputer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Properties = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddServer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_PortScanKnownServers = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ImportServers = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ExportItems = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ImportServersViaMQTT = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_PingMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_StopMonitoring = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_StartMonitoring = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_SpecifyPort = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MonitoringCalcToggle = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_UninstallDAServer = new ToolStripMenuItem();
        /// <summary>
        /// A separator rather than a menu item, placed next to the monitoring calculation toggle.
        /// </summary>
        private ToolStripSeparator TSMI_MonitoringCalcSeparator = new ToolStripSeparator();
        private ToolStripMenuItem TSMI_BrowseDeep = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_BrowseDeepSubfolders = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_BrowseDeepSubfoldersAndItems = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ConnectTest = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Connect = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ClearCredentials = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddMimic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_EditMimic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_FixMimic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_VerifyMimics = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddRedundantServer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RemoveServerFromRegistry = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RemoveServerFromCache = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Disconnect = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Reconnect = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_SubscribeAllEvents = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddItem = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MonitorAlarmsAndConditions = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ArchiveAlarmsAndConditions = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_InitiateFailover = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DAConnectTypeMenu = new ToolStripMenuItem();
        /// <summary>
        /// The four DA connect type entries are siblings under TSMI_DAConnectTypeMenu by name; the
        /// spelling of TSMI_DAConnectTypeStanderd is the identifier that other code uses.
        /// </summary>
        private ToolStripMenuItem TSMI_DAConnectTypeNoBrowse = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DAConnectType100Elements = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DAConnectTypeStanderd = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DAConnectTypeSingleGroup = new ToolStripMenuItem();
        private ToolStripMenuItem ConnectOption = new System.Windows.Forms.ToolStripMenuItem();
        private ToolStripMenuItem BindingOption = new ToolStripMenuItem();
        /// <summary>
        /// The only ContextMenuStrip among these fields; the surrounding entries are items that go
        /// inside menus.
        /// </summary>
        private ContextMenuStrip cms_ConnectOptions = new ContextMenuStrip();
        private ToolStripMenuItem SecurityOption = new ToolStripMenuItem();
        private ToolStripMenuItem PolicyOption = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CreateMqttTopic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RemoveServerFromOPCEnumBrowse = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_OPCExpertAccounts = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ACLAuthorization = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AuthenticationManager = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_UserAccessControl = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MQTT_SubscribeToTopic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MQTT_SubscribeToAllTopics = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MQTT_SubscribeToSpbVTopic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MQTT_UnsubscribeFromTopic = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_MQTT_UnsubscribeToFromAllTopics = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddToShortcutServer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_AddToDAShortcutServer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_InstallServerAsAService = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ServerConfiguration = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CreateSourceMqttBroker = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RunAsAService = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ShowJsonTreeViewer = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApiCommand_MainMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_ItemID_MainMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_MainMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Snippet_MainMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_AsJson_MainMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_StringOpenLocalBrowser = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_StringQRCode = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_ReadMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_WriteMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Url_SubscribeMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Snippet_ReadMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestApi_Snippet_WriteMenu = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestartUAServer = new ToolStripMenuItem();
        /// <summary>
        /// Separator that splits the secure and non-secure REST API snippet entries on the next two
        /// lines.
        /// </summary>
        private ToolStripSeparator TSMI_RestAPISnippetHttpDivider = new ToolStripSeparator();
        private ToolStripMenuItem TSMI_RestAPISnippetHttpSecure = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_RestAPISnippetHttpNonSecure = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ModbusSlaveGenerateCSV = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ModbusSlaveGetSourceItem = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_LoggingLevel = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_LoggingLevel_Off = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_LoggingLevel_Debug = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_LoggingLevel_Warning = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_LoggingLevel_Error = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CSVPlaybackWindow = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CreateSQLItem = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CreateSQLItems = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_More = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_SetAlias = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_ChangeModbusItemTarget = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_DeleteTrigger = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_EnableTrigger = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_DisableTrigger = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_EditTrigger = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_Trigger = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_CreateTrigger = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_Delete = new ToolStripMenuItem();

        private ToolStripMenuItem TSMI_Trend = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_HMI = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Trend_Expert = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Archive = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Remove = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ChangeUpdateRate = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ChangeMaxAge = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_Subscribe = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubscribeToExpertServer = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubscribeToExpertServerHost = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubscribeToExpertServerRemote = new ToolStripMenuItem();
        /// <summary>
        /// The TMSI prefix on these three names is the identifier as written, and handlers must use
        /// it exactly.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem TMSI_SubscribeDirectlyToServer = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TMSI_SubscribeDirectlyToServerHost = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TMSI_SubscribeDirectlyToServerRemote = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubcribeToLocalMimic = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubcribeFromLocalMimic = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SubscribeToLocalDatapool = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_UpdateItemProperties = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Reporting = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Sampling = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Call = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Unsubscribe = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_DeviceRead = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_CacheRead = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_ExportData = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_EditItem = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Synchronize = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_AddToExistingArchive = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_AddToNewArchive = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_CreateCalculation = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_Write = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_NEWCSVServer = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_EditCalculation = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_RemoveCalculation = new ToolStripMenuItem();
        private ToolStripMenuItem TSMI_ActivateLicense = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_SaveSelectedItems = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_InvertSelection = new ToolStripMenuItem();
        private System.Windows.Forms.ToolStripMenuItem TSMI_EditRestApiServerLicensing = new ToolStripMenuItem();
        #endregion

        #region Data Members

        /// <summary>
        /// False until something earlier in startup, such as argument processing, sets it; it is
        /// not read anywhere in the shown code.
        /// </summary>
        private bool bCustomSubscribeFromArguments = false;
        /// <summary>
        /// The text "RTD" used as a label where real-time data server entries are named.
        /// </summary>
        private string sRTDString = "RTD";

        private bool bForceNewfile = false;

        /// <summary>
        /// Each list view is mapped to the items it shows, and the constructor registers
        /// lvRealTimeItems here. Because that list view is virtual, its VirtualListSize has to
        /// match the count of its list here.
        /// </summary>
        private Dictionary<System.Windows.Forms.ListView, List<EItem>> m_Listviews = new Dictionary<System.Windows.Forms.ListView, List<EItem>>();
        /// <summary>
        /// Parallel to m_Listviews: the same ListView key is registered in both, so a lookup in one
        /// expects the key to exist in the other.
        /// </summary>
        private Dictionary<System.Windows.Forms.ListView, ListViewTypes> m_ListType = new Dictionary<ListView, ListViewTypes>();
        /// <summary>
        /// Server tabs mapped to their VelraVo instance, one per tab key.
        /// </summary>
        private Dictionary<ServerTab, VelraVo.VelraVo> m_UAServers = new Dictionary<ServerTab, VelraVo.VelraVo>();
        private UAServerCreator ExpertServerCreator = null;

        /// <summary>
        /// Default CSV field separator "," and decimal mark ".", which match the en-US culture the
        /// constructor forces.
        /// </summary>
        private string ExcelSeparator = ",";
        private string ExcelDecimal = ".";

        /// <summary>
        /// These items are used in RunOpcExpertWithArgsIfExists
        /// So that if there is ever a reason to save items
        /// We will have the items that were loaded from the CSV
        /// So that they can be saved instead of all items in the dictionary.
        /// </summary>
        private Dictionary<string, EItem> _CSVItemBuffer = new Dictionary<string, EItem>();
        #endregion

        #region Items Window Finder

        /// <summary>
        /// Null until the find dialog is first created.
        /// </summary>
        private FindModal m_FindModal = null;

        #endregion                

        #region Web Trend Dictionary

        /// <summary>
        /// Lock for WebTrendDictionary on the next line.
        /// </summary>
        private object TrendDictionaryLock = new object();
        private Dictionary<int, BrowserTrend> WebTrendDictionary = new Dictionary<int, BrowserTrend>();

        #endregion Web Trend Dictionary

        #region Legacy trend code

        /// <summary>
        /// Trend clients keyed by an integer, kept apart from the browser trend dictionaries above.
        /// </summary>
        private Dictionary<int, Resources.Modals.TrendClient> TrendDictionary = new Dictionary<int, Resources.Modals.TrendClient>();
        #endregion

        #region Diagnostics

        /// <summary>
        /// Created and started at the end of the constructor.
        /// </summary>
        private System.Windows.Forms.Timer tmr_DianosticTimer = null;
        #endregion Diagnostics

        private bool bStartMinimized = false;

        /// <summary>
        /// Null at construction; nothing in the constructor assigns it.
        /// </summary>
        private ServerMain ExpertXiServer = null;

        /// <summary>
        /// Typed as object and null here, so users must cast it to whatever they store.
        /// </summary>
        private object AutoAddDatabase = null;
        private List<Image> TunnelIcons = new List<Image>();
        private List<Image> TutorialGifs = new List<Image>();
        private List<string> ComputersRescued = new List<string>();
        /// <summary>
        /// A set, so the same ItemUpdate instance is queued once however many times it is added.
        /// </summary>
        private HashSet<ItemUpdate> ItemUpdateSet = new HashSet<ItemUpdate>();
        /// <summary>
        /// The debug window object is created at field initialization, before the constructor body,
        /// though nothing here shows it.
        /// </summary>
        private DebuggingTools.DebugWindow DebugWindow = new DebuggingTools.DebugWindow();
        private List<Resource> m_ResourceList = new List<Resource>();
        /// <summary>
        /// Servers currently reconnecting, keyed by string; a second reconnect for the same key
        /// finds the existing entry.
        /// </summary>
        private Dictionary<string, EServer> ReconnectingServers = new Dictionary<string, EServer>();
        public string sFullSaveFilePath = null;
        public bool bNewItem = false;
        /// <summary>
        /// Port-to-label table with eight entries; ushort keys bound ports to 0–65535. For example,
        /// a probe of 4840 is labelled "OPC UA TCP" and 58900 "OPC Expert Server".
        /// </summary>
        private Dictionary<ushort, string> DefaultMonitorPorts = new Dictionary<ushort, string>()
        {
            { 80, "HTTP" },
            { 135, "DCOM" },
            { 443, "HTTPS" },
            { 3389, "Remote Desktop" },
            { 4840, "OPC UA TCP" },
            { 4843, "OPC UA TCP TLS/SSL" },
            { 57888, "OPC Expert" },
            { 58900, "OPC Expert Server" }
        };
        private bool BShowUserIsAdministrator = true;
        private bool BRunSystemTray = true;
        private bool BShowDescriptionFirst = false;
        public bool bSaveFileAvailable = false;
        private bool bLoadingFromFile = false;
        /// <summary>
        /// Defaults to DA; the constructor overwrites it from the saved ServerView option when that
        /// option is not null.
        /// </summary>
        private EComputer.BrowseType ServerView = EComputer.BrowseType.DA;
        /// <summary>
        /// Suggestion strings for expression input, empty until filled.
        /// </summary>
        private AutoCompleteStringCollection ExpressionSuggestions = new AutoCompleteStringCollection();

        /// <summary>
        /// The constructor reads this after argument processing and the startup checks. Object
        /// initializers run only after a constructor returns, so only code called earlier in the
        /// constructor can turn it on in time.
        /// </summary>
        public bool CheckNevronLicense { get; set; } = false;

        private Random rnd = new Random();
        /// <summary>
        /// One playback control per server key.
        /// </summary>
        private Dictionary<EServer, UaServerConfiguration.Modals.PlaybackControl> m_Playbackcontrols = new Dictionary<EServer, UaServerConfiguration.Modals.PlaybackControl>();
        /// <summary>
        /// One open write window per item, so a second write request for the same EItem can find
        /// the window already open.
        /// </summary>
        private Dictionary<EItem, WriteValue> WriteWindowsOpen = new Dictionary<EItem, WriteValue>();
        /// <summary>
        /// Lock for _foundServers.
        /// </summary>
        private object _foundServersLock = new object();
        /// <summary>
        /// Lock for the known-server list.
        /// </summary>
        private object oKnownServerLock = new object();
        private object olocktemptest = new object();
        private int iCount = 0;
        private bool m_currently_deep_browsing = false;
        private ToolTip TreeNodeToolTip = new ToolTip();
        /// <summary>
        /// Current alarm states keyed by their OPC UA node id.
        /// </summary>
        private Dictionary<Opc.Ua.NodeId, Opc.Ua.ConditionState> _CurrentAlarms = new Dictionary<Opc.Ua.NodeId, Opc.Ua.ConditionState>();
        private bool uaconfigupdatequeued = false;
        /// <summary>
        /// Placeholder shown before the first callback value arrives.
        /// </summary>
        private string sWaitingforCallback = "Waiting for data from the OPC server's first callback...";
        /// <summary>
        /// Text shown for an item that is read to get its first value.
        /// </summary>
        private string sReadForFirstValue = "Read for first value";
        private object olock = new object();
        private object clicklock = new object();
        private bool bFound = false;
        private bool bExpanding = false;
        /// <summary>
        /// Drag source and last drop target in the tree, both null when no drag is in progress.
        /// </summary>
        private TreeNode SelectedDragNode = null;
        private TreeNode lastDragDestination = null;

        /// <summary>
        /// Starts true; it selects the browser-based trend over the TrendClient kind.
        /// </summary>
        private bool UseBrowserTrend { get; set; } = true;

        /// <summary>
        /// Null until a sound is first loaded for alarm playback; bACAlarmFiring tracks whether
        /// that alarm is active.
        /// </summary>
        private System.Media.SoundPlayer player = null;
        private bool bACAlarmFiring = false;
        /// <summary>
        /// Tree nodes for properties and methods, kept as lists so the same node can appear more
        /// than once.
        /// </summary>
        private List<TreeNode> m_propertiesnodes = new List<TreeNode>();
        private List<TreeNode> m_methodnodes = new List<TreeNode>();
        private int iCounter = 0;
        /// <summary>
        /// One calculations branch node per UA server.
        /// </summary>
        private Dictionary<UAServer, TreeNode> m_calculations_branch_nodes = new Dictionary<UAServer, TreeNode>();
        /// <summary>
        /// Calculation tree nodes grouped by string key; each group is a set, so a node appears at
        /// most once per key.
        /// </summary>
        private Dictionary<string, HashSet<TreeNode>> m_calculation_treenodes_static = new Dictionary<string, HashSet<TreeNode>>();
        /// <summary>
        /// UA server each remote mimic came from, keyed by string.
        /// </summary>
        private Dictionary<string, UAServer> m_remote_mimic_origins = new Dictionary<string, UAServer>();
        private bool bmemory = false;
        private bool bconnecting = false;
        /// <summary>
        /// Null until a memory thread is started.
        /// </summary>
        private System.Threading.Thread Memorythread = null;
        private bool btesting = false;
        private ushort m_value = 0;
        private Random rdn = new Random();
        /// <summary>
        /// Public counter that gives items an order number.
        /// </summary>
        public int _OrderAddedCounter = 0;
        /// <summary>
        /// Set once the client has shut down and closed its log, so that Program.UIThreadException
        /// no longer reports (or logs) exceptions raised after that point.
        /// </summary>
        public static bool SafeShutdown { get; set; }
        /// <summary>Set by the "-embedding" argument: the client was started by COM as a local server.</summary>
        public static bool RunningAsCOMServer = false;
        /// <summary>
        /// Starts false, so service options in the GUI stay off until it is set.
        /// </summary>
        private bool EnableGUIServiceOptions = false;
        /// <summary>Registration cookie of the COM class object (CoRegisterClassObject).</summary>
        private uint _cookie;
        /// <summary>The UA plug-in servers this client installed or found, keyed by service name.</summary>
        private Dictionary<string, UAServerManager> UaServices = new Dictionary<string, UAServerManager>();
        /// <summary>Servers or items copied by Copy server/item, pasted by Paste.</summary>
        private List<Resource> _serverClipboard = null;
        /// <summary>UA servers found by the last discovery/port scan, keyed by identifier.</summary>
        private Dictionary<string, EServer> _foundServers = new Dictionary<string, EServer>();
        /// <summary>
        /// Null until the constructor loads known servers near its end.
        /// </summary>
        private List<CommonInterfaces.Utilities.ServerInfo> _KnownServers = null;
        /// <summary>
        /// Created by the constructor, which then subscribes to its PropertyChanged event.
        /// </summary>
        private ExpertModals.Options ExpertOptions = null;
        /// <summary>
        /// Created in the constructor and pointed at the directory and name of config.FilePath.
        /// </summary>
        private FileSystemWatcher ConfigFileWatcher = null;
        private System.Timers.Timer m_last_subscribe_spam = null;
        /// <summary>This executable's .config file (watched for changes from the constructor).</summary>
        private System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
        /// <summary>
        /// Null until a system-tray WCF client is created.
        /// </summary>
        private LiteInterfaces.WCF.AssistantWcfClient m_system_tray_wcf = null;
        /// <summary>
        /// Assigned in the constructor just after the drop cursor is set up.
        /// </summary>
        private System.Windows.Forms.ToolTip m_ToolTip;
        /// <summary>
        /// Created in the constructor and set on lvRealTimeItems while virtual mode is briefly off.
        /// </summary>
        private UAServerTab.ListViewColumnSorter lvwColumnSorter;
        /// <summary>The installed client service, when it exists (see MonitorServiceState).</summary>
        private ServiceController ExpertService = null;
        /// <summary>
        /// Win32 LoadImage values: IMAGE_CURSOR asks for a cursor, and LR_LOADFROMFILE treats the
        /// name as a file path instead of a module resource.
        /// </summary>
        private const uint IMAGE_CURSOR = 2;
        private const uint LR_LOADFROMFILE = 0x10;
        /// <summary>
        /// The Win32 LoadImage call, with SetLastError on so a failure's code can be read via
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);
        /// <summary>
        /// Designer component container, populated by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Startup runs in a fixed order inside one outer try, so an exception escaping any
        /// unguarded step skips all later steps and is only logged. The form still gets built, but
        /// timers, menus or watchers after that point may be missing. Dialogs along the way can end
        /// the process with Environment.Exit(0). args must be non-null, since its Length is read
        /// directly.
        /// </summary>
        public MainForm(string[] args)
        {
            try
            {
                // Runs first, before the culture change and before the designer controls exist.
                Check35Or48();
                try
                {
                    //154282 Collections could not be edited due to our culture being set to French
                    System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                    // Affects the current thread only, which is the UI thread running the
                    // constructor. Parsing and formatting in later steps use "." as the decimal
                    // mark, whatever the machine's culture.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
                catch
                {
                    // The fallback sets the same en-US culture, so the thread ends up in en-US on
                    // either path.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
                //
                // Required for Windows Form Designer support
                //
                this.InitializeComponent();

                //We need to load the cursor we'll use for dropping in tree1.
                //We need to find the actual location where we were extracted to.

                try
                {
                    // CodeBase is a URI string, so it is turned into a local file path.
                    // UnescapeDataString turns escapes such as %20 back into spaces before the
                    // directory is taken.
                    string sFileLocationString = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                    System.UriBuilder builder = new UriBuilder(sFileLocationString);

                    string sFilePath = Uri.UnescapeDataString(builder.Path);
                    string sFileDirectory = Path.GetDirectoryName(sFilePath);

                    string sFileDirectoryPath = sFileDirectory + "\\";
                    // The cursor file sits in the resource folder under the executable's
                    // directory.
                    string CursorPath = Path.Combine(sFileDirectoryPath, Resources.EComputer.ResourceFolder);

                    // The cursor must be written to disk first because LoadImage below reads it
                    // from that exact path with LR_LOADFROMFILE.
                    Program.ExtractResource("CursorDrop", CursorPath + "\\CursorDrop.cur");

                    //  
                    // Load the cursor into the register  
                    //  
                    IntPtr hCursor = LoadImage((IntPtr)0, CursorPath + @"\CursorDrop.cur", IMAGE_CURSOR, 0, 0, LR_LOADFROMFILE);
                    //  
                    // Create a Cursor object for application's use  
                    //  
                    _DropCursor = new Cursor(hCursor);
                }
                catch (Exception ex)
                {
                    // Logged with code 18101520. The hand cursor is assigned so _DropCursor is
                    // never left unset after an exception here.
                    Debugging.LogTrace.WriteError("18101520 - There was an error trying to create the Drop Cursor. Exception: " + ex.Message);
                    //We can safely ignore this as the PC may not have all the dependent .dlls.
                    _DropCursor = Cursors.Hand;
                }

                // Tool tip used for the form's controls; it is separate from TreeNodeToolTip.
                this.m_ToolTip = new System.Windows.Forms.ToolTip();

                //We will keep track of which items are listed in the realtime item list view.
                //Another list view will have another entry
                this.m_Listviews.Add(this.lvRealTimeItems, new List<EItem>());
                // Registered as the RealTime kind, which matches its entry in m_Listviews.
                this.m_ListType.Add(this.lvRealTimeItems, ListViewTypes.RealTime);
                // The column sorter is created before it is attached to the list view, which
                // happens while virtual mode is off.
                this.lvwColumnSorter = new UAServerTab.ListViewColumnSorter();
                // The list is virtual: the sorter is set with VirtualMode off, as Mono's setter sorts a virtual list and throws.
                this.lvRealTimeItems.VirtualMode = false;
                this.lvRealTimeItems.ListViewItemSorter = this.lvwColumnSorter;
                // Virtual mode goes back on, so rows are requested on demand; the row count is set
                // later from m_Listviews.
                this.lvRealTimeItems.VirtualMode = true;
                // Each tab's Tag holds its list view, so code that has only the tab can reach the
                // list view.
                this.tab_ListViewItems.Tag = this.lvRealTimeItems;
                this.tab_ListViewAEItems.Tag = this.lvAEItems;

                // Arguments are handled before the configuration-driven steps, so flags they set,
                // such as CheckNevronLicense, are in place when those steps read them. An empty
                // array only logs.
                if (args.Length != 0)
                {
                    this.ProcessArguments(args);
                }
                else
                    Debugging.LogTrace.WriteInfo("Arguments are empty");

                // These three checks run in this order after arguments and before the UA server
                // and licensing setup.
                ExcelCheck();
                OPCExpertConversionCheck();
                CheckandForceInstallRtdServer();

                //Check to see if we should be checking for a Nevron license
                if (CheckNevronLicense)
                {
                    // The license object is built and registered with the manager, then marked
                    // locked. Any exception is logged with code 21060911 and startup continues
                    // without the license.
                    try
                    {
                        Nevron.NLicense nevron_license = null;
                        // The key string is passed to the license constructor unchanged.
                        nevron_license = new Nevron.NLicense("NEVRON-LICENSE-KEY-PLACEHOLDER");
                        Nevron.NLicenseManager.Instance.SetLicense(nevron_license);
                        Nevron.NLicenseManager.Instance.LockLicense = true;
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError($"21060911 - Nevron failed to load. Exception: {ex}");
                    }
                }

                // The certificate step runs before the server list is read, inside the same try. A
                // failure in either is logged and startup moves on to CSV logging and the server
                // view.
                try
                {
                    /*
                    ///
                    /// This code looks to create the UA server for us.  This code used to reside in the Load method for OPC Expert
                    /// 
                    */

                    CreateAndVerifyCertificate();

                    // Logs the config file path the server entry is read from.
                    Debugging.LogTrace.WriteImportantInfo(string.Format("Attempting to load \"{0}\" from {1}", "OPC Expert UA Server", config.FilePath));
                    // Takes the first saved entry whose ServerType string exactly equals the enum
                    // name. For example, "DataPool" matches, but "datapool" does not because the
                    // == comparison is case-sensitive. With no match, FirstOrDefault gives null.
                    Resources.InterProcess.FileName server_data = LoadUAServers().Where(f => f.ServerType == UAServerCreator.ServerType.DataPool.ToString()).FirstOrDefault();
                    if (server_data != null)
                    {
                        Debugging.LogTrace.WriteImportantInfo("Successfully loaded \"OPC Expert UA Server\"");

                        //We must use the new override parameter so that we can set the automatic run property as well.
                        UAServerCreator server = new UAServerCreator("OPC Expert UA Server", server_data.URL, server_data.ServiceDirectory, UAServerCreator.ServerType.DataPool, server_data.InstalledAsService)
                        {
                            AutoStart = server_data.AutoStart
                        };
                        // The saved URL, service directory, service flag and AutoStart all come
                        // from the matched entry. AutoStart is set through the initializer.
                        SetupDataPoolServer(server, true, true, true);
                    }
                    else
                    {
                        Debugging.LogTrace.WriteImportantInfo("Unable to load \"OPC Expert UA Server\" from " + config.FilePath);
                        // Nothing saved yet (a fresh install): the default data pool server, neither installed nor saved here.
                        GetServerOptionsSpecific("OPC Expert UA Server", false);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure with the config path and full exception, then continues.
                    Debugging.LogTrace.WriteError($"An error occurred when loading \"{"OPC Expert UA Server"}\" from {config.FilePath}. Error: {ex}");
                }
                

                // CSV logging is set up only when the option is true.
                if (Resources.InterProcess.ExpertConfiguration.Options.InitiateCSVLogging == true)
                    Debugging.LogTrace.InitializeCSV();

                // The saved string is parsed case-insensitively, so "da" and "DA" both give DA. A
                // string naming no member throws ArgumentException, which goes to the outer catch
                // and stops the remaining startup.
                if (Resources.InterProcess.ExpertConfiguration.Options.ServerView != null)
                    this.ServerView = (EComputer.BrowseType)Enum.Parse(typeof(EComputer.BrowseType), Resources.InterProcess.ExpertConfiguration.Options.ServerView, true);
                else
                    this.ServerView = EComputer.BrowseType.DA;

                // At a splitter distance of 25 or less, the bridge menu item is clicked and the
                // splitter is then moved to the full width. The click comes first so its handler
                // runs before the distance is set.
                if (this.spList_Bridge.SplitterDistance <= 25)
                {
                    TSMI_Bridge.PerformClick();
                    this.spList_Bridge.SplitterDistance = this.spList_Bridge.Width;
                }

                //Initialize licensing must occur before most .Visible calls
                LoadAndInitializeLicensing();

                //Must occur after LoadAndInitializeLicensing();
                SetTitle(Licensing.LicenseManagerStatic.Licensed, Licensing.LicenseManagerStatic.MaintenanceExpired, Licensing.LicenseManagerStatic.LicensedDateExpired, "");

                // When licensed, the license type is logged, and for a site client also the host
                // it checks.
                if(Licensing.LicenseManagerStatic.Licensed)
                {
                    Debugging.LogTrace.WriteInfo($"OPC Expert is fully licensed with licensetype: {Licensing.LicenseManagerStatic.LicenseType.ToString()}");
                    if(Licensing.LicenseManagerStatic.LicenseType == Licensing.LicenseManager.eLicenseType.SiteClient)
                    {
                        Debugging.LogTrace.WriteInfo($"Host: {Licensing.LicenseManagerStatic.SiteLicenseHost}");
                    }
                }
                else
                {
                    // Unlicensed site client: the message comes from the manager's last error when
                    // there is one, otherwise a fixed text. The same message is always logged, but
                    // only shown in the message list when the process is interactive.
                    if (Licensing.LicenseManagerStatic.LicenseType == Licensing.LicenseManager.eLicenseType.SiteClient)
                    {
                        Debugging.LogTrace.WriteError($"OPC Expert is set up to check for a site license on host: {Licensing.LicenseManagerStatic.SiteLicenseHost}.  But the license failed to validate");
                    
                        Resources.ResourceInfo error = Licensing.LicenseManagerStatic.GetLastError();
                        string final = "";
                        if(error != null)
                        {
                            final = error.Description;
                        }
                        else
                        {
                            final = "There was a problem checking the site licence key. Please contact LORSATO with this information so we can enhance OPC Expert.";
                        }

                        if (System.Environment.UserInteractive)
                        {
                            // Builds one error entry for the message list. Its error code is 0
                            // when no error object was returned, and its destination is the site
                            // license host.
                            Resources.ResourceInfo ri_serverstop = new Resources.ResourceInfo("N/A", "N/A");
                            ri_serverstop.Source = "OPC Expert";
                            ri_serverstop.MessageLevel = Resources.ResourceInfo.Level.Error;
                            ri_serverstop.ErrorCode = (uint)(error == null ? 0 : error.ErrorCode);
                            ri_serverstop.DestinationComputerName = Licensing.LicenseManagerStatic.SiteLicenseHost;
                            ri_serverstop.Description = final;
                            ri_serverstop.Date = DateTime.Now;
                            // A queue holding the single entry, handed to the list view in one
                            // call.
                            ResourceQueue Messages = new ResourceQueue();
                            Messages.Enqueue(ri_serverstop);
                            SendMessageToListView(Messages);
                        }
                        Debugging.LogTrace.WriteError(final);
                    }
                    else if(Licensing.LicenseManagerStatic.Information.LicenseType == Licensing.LicenseManager.eLicenseType.RestApiSiteServer)
                    {
                        if (System.Environment.UserInteractive)
                        {
                            string final = Licensing.LicensingRestApi.GetProperEndpointDescription(Licensing.LicenseManagerStatic.Information.RestApiServer);
                            WriteEventLog("Licensing", $"{final}");
                        }
                    }
                    // Every unlicensed path ends here, so demo mode is logged whatever the license
                    // type.
                    Debugging.LogTrace.WriteImportantInfo("OPC Expert is not licensed and is currently running in demo mode.");
                }

                // Records the Windows account the process runs under, which matters for the
                // administrator check below.
                Debugging.LogTrace.WriteInfo("Running as: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString());

                // DoubleBuffered is protected on Control, so reflection with NonPublic and
                // Instance is needed to turn it on from outside and reduce redraw flicker.
                this.lvRealTimeItems.GetType().GetProperty("DoubleBuffered",
                    BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.lvRealTimeItems, true, null);

                this.lvRealTimeItems.ShowGroups = false;
                this.lvRealTimeItems.FullRowSelect = true;
                // The virtual row count comes from the list registered earlier. It is 0 unless an
                // earlier step added items.
                this.lvRealTimeItems.VirtualListSize = this.m_Listviews[this.lvRealTimeItems].Count;

                this.tvLeftTree.GetType().GetProperty("DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.tvLeftTree, true, null);

                this.tvRightTree.GetType().GetProperty("DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.tvRightTree, true, null);

                // Panel2 keeps its size when the window is resized, and Panel1 takes the change.
                this.spList_Bridge.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;

                #region Initiate Options

                Debugging.LogTrace.WriteInfo("Initiating options menu");
                // The options object is created and its save extension copied in before handlers
                // are attached, so OptionsUpdate only sees changes made after this point.
                this.ExpertOptions = new ExpertModals.Options();
                this.ExpertOptions.sOpcExpertSaveExt = sOpcExpertSaveExt;
                ExpertOptions.PropertyChanged += this.OptionsUpdate;
                this.ExpertOptions.ServerSetupDialogHandler += this.serversServicesToolStripMenuItem_Click;
                // These are static members of BrowserTrend, so the hooks belong to the type rather
                // than any one dialog and hold a reference to this form.
                ExpertModals.BrowserTrend.WriteEventError += WriteEventLog;
                ExpertModals.BrowserTrend.GetWebServerEndpoint = GetTrendWebServerEndpoint;
                Debugging.LogTrace.WriteInfo("Finished initializing options menu");


                #endregion Initiate Options

                #region Initiate Port Scanner
                // The port scanner is left null.
                this.PortScanModule = null;
                #endregion Init Port Scanner

                Debugging.LogTrace.WriteInfo("Figuring out the Operating System on computer [" + System.Environment.MachineName + "]");
                // OS name, version and bitness are logged one per line.
                OSInfo = CommonInterfaces.Utilities.GetComputerOperatingSystemVersion();
                Debugging.LogTrace.WriteInfo("Operating System is: " + OSInfo.sOperatingSystem);
                Debugging.LogTrace.WriteInfo("Version is: " + OSInfo.VersionNumber);
                Debugging.LogTrace.WriteInfo("Bit: " + OSInfo.sBit);


                #region Check To See If OPC Expert Is Running In Visual Studio With A Modified Configuration

                // The version and location checks run only outside a debugger and when startup
                // warnings are on. Each check can run an update, continue, or end the process.
                if (System.Diagnostics.Debugger.IsAttached == false && Resources.InterProcess.ExpertConfiguration.Options.StartupWarning == true)
                {
                    //Determine the correct OPC Expert Executable name without extension  
                    Assembly assem = Assembly.GetExecutingAssembly();
                    string exename = assem.GetName().Name;
                    string this_file = assem.Location;

                    // The expected path is built from the drive of the running file. For example,
                    // an executable named OPCExpert running from D:\Tools\OPCExpert.exe gives
                    // D:\Program Files\OPCExpert\OPCExpert.exe.
                    string desired_location = Path.Combine(Path.GetPathRoot(this_file), "Program Files", exename, exename + ".exe");

                    // Relative path fragments; a running path that contains either one skips both
                    // warnings.
                    string debug_location = Path.Combine("OPCExpert", "bin", "Debug", exename + ".exe");
                    string release_location = Path.Combine("OPCExpert", "bin", "Release", exename + ".exe");

                    #region Version Check
                    // Warns only when all three hold: the config version differs from the
                    // program's, the path is not a development build path, and the version warning
                    // option is on.
                    if ((Resources.InterProcess.ExpertConfiguration.Options.VersionNumber != Program.Version) //The program and the configuration files are not the same version
                        && !this_file.Contains(debug_location) && !this_file.Contains(release_location) //Fixes false positives for development environments
                        && Resources.InterProcess.ExpertConfiguration.Options.StartupVersionWarning == true) //The User hasn't asked us not to complain...yet
                    {
                        string message = $"OPC Expert detected its configuration files are from a different version. This may cause runtime problems and unintended consequences.\r\n\nDo you want to setup {exename} using recommended settings?\r\n\nClick \"No\" to continue to {exename}.";
                        // Yes runs the update and exits, Cancel exits, and No falls through and
                        // startup continues.
                        DialogResult result = CustomMessageBox.CustomShowDialog(message, exename, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, null, null, 340);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            RunOPCExpertUpdate(this_file);
                            Environment.Exit(0);
                        }

                        if (result == System.Windows.Forms.DialogResult.Cancel)
                        {
                            Environment.Exit(0);
                        }
                    }
                    #endregion Version Check

                    #region Location Check

                    // An exact string comparison with the expected path, so any other path that is
                    // not a development build triggers the warning while the option is on.
                    if ((this_file != desired_location) //We are not running from the default installation location, for application x
                        && !this_file.Contains(debug_location) && !this_file.Contains(release_location) //Fixes false positives for development environments
                        && Resources.InterProcess.ExpertConfiguration.Options.StartupLocationWarning == true) //The User hasn't asked us not to complain...yet
                    {
                        Debugging.LogTrace.WriteWarning("OPC Expert.exe is not located in the program files directory.");
                        string message = $"OPC Expert is not running from its default location of \"{Path.GetDirectoryName(desired_location)}\". This may cause runtime problems and unintended consequences.\r\n\nDo you want to setup {exename} using recommended settings?\r\n\nClick \"No\" to continue to {exename}.";


                        // Same three outcomes as the version dialog: update then exit, exit, or
                        // continue.
                        DialogResult result = CustomMessageBox.CustomShowDialog(message, exename, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, null, null, 340);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            RunOPCExpertUpdate(this_file);
                            Environment.Exit(0);
                        }

                        if (result == System.Windows.Forms.DialogResult.Cancel)
                        {
                            Environment.Exit(0);
                        }
                    }
                    #endregion Location Check
                }
                #endregion region Check To See If OPC Expert Is Running In Visual Studio With A Modified Configuration

                #region Admin Check
                // The error is always logged when not running as administrator. The dialog appears
                // only when both the general and the administrator warning options are on, and
                // Cancel ends the process.
                if (!EComputer.IsAdministrator())
                {
                    Debugging.LogTrace.WriteError("OPC Expert is not running as an administrator.");

                    if (Resources.InterProcess.ExpertConfiguration.Options.StartupWarning == true && Resources.InterProcess.ExpertConfiguration.Options.StartupAdminWarning == true)
                    {
                        DialogResult result = CustomMessageBox.CustomShowDialog("OPC Expert is not running as an administrator. This can cause unexpected failures.", "OPC Expert", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, null, null, 340);
                        if (result == System.Windows.Forms.DialogResult.Cancel)
                        {
                            Environment.Exit(0);
                        }
                    }
                }
                #endregion Admin Check

                #region Check For Service Monitoring
                try
                {
                    // Only an installed service is queried. A running service starts the monitor
                    // thread only when this copy is the one running as the service; otherwise the
                    // result is just logged.
                    if (CommonInterfaces.Utilities.CheckServiceInstallation(Resources.EComputer.ExpertServiceName) == true)
                    {
                        this.ExpertService = CommonInterfaces.Utilities.GetServiceReference(Resources.EComputer.ExpertServiceName);
                        if (this.ExpertService.Status == ServiceControllerStatus.Running)
                        {
                            Debugging.LogTrace.WriteInfo("Service is running");
                            Debugging.LogTrace.WriteInfo("Checking to see if another OPC Expert is running under the service...");
                            if (this.RunningasService == true)
                            {
                                Debugging.LogTrace.WriteInfo("This copy of Expert will run as the service.");
                                //Start monitoring thread.
                                System.Threading.Thread ServiceMonitoring = new System.Threading.Thread(() => MonitorServiceState());
                                // A background thread does not keep the process alive when the
                                // window closes.
                                ServiceMonitoring.IsBackground = true;
                                Debugging.LogTrace.WriteInfo("Starting monitoring of the service");
                                ServiceMonitoring.Start();
                            }
                            else
                            {
                                Debugging.LogTrace.WriteInfo("Detected that expert is already running as a service");
                            }
                        }
                        else
                            Debugging.LogTrace.WriteInfo("Service is not running");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while querying the service is logged, and startup continues.
                    Debugging.LogTrace.WriteError("An error occurred checking for installation of \"OPC Expert Service\"." + Environment.NewLine + "Error is: " + ex.ToString());
                }
                #endregion Check For Service Monitoring

                #region Initiate Configuration File Monitoring

                // Watches only the config file's name in its directory and only last-write
                // changes. Raising events is enabled last, after the handler, path and filter are
                // set. Changed is raised on a thread-pool thread, since no synchronizing object is
                // set.
                ConfigFileWatcher = new FileSystemWatcher();
                Debugging.LogTrace.WriteInfo("Setting up monitoring of configuration file...");
                this.ConfigFileWatcher.Changed += this.ConfigFileWatcher_Changed;
                ConfigFileWatcher.Path = Path.GetDirectoryName(config.FilePath);
                ConfigFileWatcher.Filter = Path.GetFileName(config.FilePath);
                ConfigFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                ConfigFileWatcher.EnableRaisingEvents = true;
                Debugging.LogTrace.WriteInfo("Done setting up monitoring of configuration file...");

                #endregion Initiate Configuration File Monitoring

                #region Load ImageList

                Debugging.LogTrace.WriteInfo("Attempting to loading icons...");
                // Icons load before the image list is given to the message list view below.
                LoadIcons();
                Debugging.LogTrace.WriteInfo("Successfully finished loading icons");

                #endregion Load ImageList

                #region Assign ImageLists
                // The message list takes its small icons from imIcons, loaded just above.
                Messages.ListView.SmallImageList = this.imIcons;
                #endregion Assign ImageLists
                
                // Removing before adding leaves exactly one subscription. Removing a handler that
                // is not attached does nothing.
                TSMI_ServersToShow.DropDown.Closing -= new ToolStripDropDownClosingEventHandler(TSMI_ServersToShowDropDown_Closing);
                TSMI_ServersToShow.DropDown.Closing += new ToolStripDropDownClosingEventHandler(TSMI_ServersToShowDropDown_Closing);

                // Same one-subscription pattern for the recommended setup dropdown.
                TSMI_recommended_setup.DropDown.Closing -= new ToolStripDropDownClosingEventHandler(TSMI_recommended_setup_DropDown_Closing);
                TSMI_recommended_setup.DropDown.Closing += new ToolStripDropDownClosingEventHandler(TSMI_recommended_setup_DropDown_Closing);

                // With a debugger attached, an extra "Override Run..." entry is added. Otherwise
                // the config translation item is disabled and hidden.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    ToolStripMenuItem TSMI_Override_Run = new ToolStripMenuItem("Override Run...");
                    TSMI_Override_Run.Click += new System.EventHandler(this.TSMI_Override_Run_Click);
                    this.runToolStripMenuItem.DropDownItems.Add(TSMI_Override_Run);
                }
                else
                {
                    this.translateConfigFilesToolStripMenuItem.Enabled = false;
                    this.translateConfigFilesToolStripMenuItem.Visible = false;
                }

                // This entry is added under Run in every case, after the debugger-only entry when
                // that one exists.
                ToolStripMenuItem TSMI_Run_Setup_EXE = new ToolStripMenuItem("Run \"OPC Expert Setup\"");
                TSMI_Run_Setup_EXE.Click += new System.EventHandler(this.TSMI_Run_Setup_EXE_Click);
                this.runToolStripMenuItem.DropDownItems.Add(TSMI_Run_Setup_EXE);


                #region Create Context Menu For OPC Computer Tree
                Debugging.LogTrace.WriteInfo("Attempting to create right-click menu...");
                // The menu is built after the icons and the options object exist, so it can use
                // both.
                CreateRightClickMenu();
                Debugging.LogTrace.WriteInfo("Successfully created right-click menu.");
                #endregion Context Menu For OPC Computer Tree
                // The GUI update timer starts only after the menus are built.
                t_GuiUpdate.Enabled = true;

                #region Check For Previously Known Servers
                Debugging.LogTrace.WriteInfo("21100402 - Attempting to load known servers...");
                // Loads only when the list is still null, which is the case unless an earlier step
                // in this constructor filled it.
                if (_KnownServers == null)
                {
                    _KnownServers = CommonInterfaces.Utilities.LoadKnownOPCServers(Environment.MachineName, true);

                }
                Debugging.LogTrace.WriteInfo($"21100402 - Successfully loaded {_KnownServers.Count} known servers");

                #endregion Check For Previously Known Servers

                #region Diagnostics
                // A Windows Forms timer with an 800 ms interval; its ticks run on the UI thread,
                // so the handler can touch controls directly.
                this.tmr_DianosticTimer = new System.Windows.Forms.Timer();
                this.tmr_DianosticTimer.Interval = 800;
                this.tmr_DianosticTimer.Tick += new EventHandler(this.t_DianosticTimer_tick);
                this.tmr_DianosticTimer.Enabled = true;
                #endregion Diagnostics
            }
            catch (Exception ex)
            {
                // Catches whatever escaped the steps above, logs it with code 21061430, and
                // returns a form whose later startup steps never ran.
                Debugging.LogTrace.WriteError($"21061430 - There was an exception trying to start OPC Expert. Exception: {ex}");
            }
        }

    }
}
