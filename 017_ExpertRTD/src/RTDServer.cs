/*
 * Implements an Excel real-time-data server that turns worksheet RTD formulas into OPC UA or OPC
 * DA subscriptions and feeds item values back into cells. Excel calls ConnectData for each topic,
 * which registers the topic in the shared live-item maps and queues the request. A background loop
 * drains that queue, finds or creates computer, server and item objects, and subscribes the items
 * grouped by server and update rate. Server events and cycle timers mark topics as changed and
 * call Excel's UpdateNotify; Excel then pulls only the changed topics through RefreshData, which
 * formats each cell according to its formula's argument text. DisconnectData only drops the topic
 * id, and a garbage-collection loop later removes orphaned topics and, after a ten-second grace,
 * unsubscribes items no topic uses. ServerStart must run first, because it stores Excel's callback
 * and starts the loops that every other path relies on.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Threading;
using ExpertRTD.Properties;
using Licensing;
using LicenseManager = Licensing.LicenseManager;
using System.Linq;
using System.ComponentModel;
using CommonInterfaces;
using Debugging;
using System.IO;
using System.Reflection;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Opc.Ua;
using System.Timers;
using System.Diagnostics;


namespace ExpertRTD
{
    /// <summary>
    /// COM-visible RTD server registered under the ProgID in its attributes; Excel drives it
    /// through ServerStart, ConnectData, RefreshData, DisconnectData, Heartbeat and
    /// ServerTerminate. A topic is one worksheet formula. Several topics share one underlying item
    /// when their unique id (item path plus update rate) matches, and they then differ only in
    /// which attribute of that item they show.
    /// </summary>
    [Guid("A8048C2D-42D0-4B9A-81A8-D1B067A0A673")]
    [ProgId("ExpertRTD")]
    public class ExpertRTD : Microsoft.Office.Interop.Excel.IRtdServer
    {
        #region Vars
        /// <summary>
        /// Maps an update rate in milliseconds to the cycle-history bucket whose timer ticks at
        /// that rate. CycleTimers reaches the same CycleData objects by timer, so the two maps are
        /// always added to and removed from together.
        /// </summary>
        private Dictionary<int, CycleData> CycleIndex = new Dictionary<int, CycleData>();
        /// <summary>
        /// Reverse lookup from a timer to its bucket, needed in UpdateTimer_Elapsed, where only the
        /// sender timer is known.
        /// </summary>
        private Dictionary<System.Timers.Timer, CycleData> CycleTimers = new Dictionary<System.Timers.Timer, CycleData>();
        /// <summary>
        /// For each item browse path, the zero-based cycle indexes requested by topics, one entry
        /// per registered cycle key, so duplicates are allowed. Its maximum decides how many past
        /// samples UpdateTimer_Elapsed keeps for that item.
        /// </summary>
        private Dictionary<string, List<int>> m_ItemCycleMax = new Dictionary<string, List<int>>();
        /// <summary>
        /// Created in the static constructor before the resolve handler is attached, so the handler
        /// never locks on null.
        /// </summary>
        private static object m_resolvelock;        //lock for resolving the assemblies
        /// <summary>
        /// Assigned once from AssemblyDirectory; the resolver looks only for '&lt;name&gt;.dll'
        /// directly inside this folder.
        /// </summary>
        public static string ResourceFolder;        //the location of the resources

        private bool bConnectingData = false;

        /// <summary>
        /// Demo time-out handed to the licensing initializer: one hour, 60 × 60 × 1000 = 3,600,000
        /// milliseconds.
        /// </summary>
        private static int m_iDemoTimeOut;
        /// <summary>
        /// ServerStart assigns this field twice, so after start-up it refers to the thread running
        /// InternalItemsPush rather than the queue loop.
        /// </summary>
        private System.Threading.Thread LoadThread;
        private System.Threading.Thread DisconnectThread;
        /// <summary>
        /// Runs GarbageCollect for as long as bRunning stays true.
        /// </summary>
        private System.Threading.Thread GarbageCollectThread;
        private System.Threading.Thread SystemItemsThread;
        /// <summary>
        /// Set once the demo period has expired without activation; from then on HasRTDHitDemoLimit
        /// refuses every new topic.
        /// </summary>
        private bool BHitDemoPeriod = false;
        private DateTime DisconnectDataTimeStamp = new DateTime();
        //String to represet the UA Expert Seperator signature "->" 
        private string sUAExpertSeperator = "->";
        /// <summary>
        /// Taken from the options file at start-up when one is loaded; otherwise it keeps the comma
        /// set here.
        /// </summary>
        private string sSeparator = ",";
        /// <summary>
        /// Text shown in a cell while its item is still connecting. The ReconnectState handler also
        /// compares against it to tell the first connection attempt from a countdown.
        /// </summary>
        private string InitialMessage = "Connecting to OPC Server...";
        private bool bWaitingForConnection = false;
        /// <summary>
        /// The last array RefreshData handed to Excel. While bHidingUpdates is set it is returned
        /// again, so cells keep their old values during a hidden disconnection.
        /// </summary>
        private object[,] LastDataSent = null;
        /// <summary>
        /// True while a server disconnection is being hidden from Excel for the configured number
        /// of minutes.
        /// </summary>
        private bool bHidingUpdates = false;
        /// <summary>
        /// Server whose connection change started or ended the hidden-disconnection wait.
        /// </summary>
        private EServer CurrentServer = null;
        /// <summary>
        /// Thread sleeping in HideDisconnectionsWait, or null when no wait is running; the
        /// disconnect handler tests it for null to decide whether to start a new wait.
        /// </summary>
        private Thread CheckThread = null;

        private object oQueTopicsLock = new object();
        /// <summary>
        /// Guards _QueItems on its own so ConnectData can enqueue while another thread dequeues.
        /// Code that needs both locks takes oLiveItemsLock first, and ConnectData never holds both
        /// at once.
        /// </summary>
        private object oQueItemsLock = new object();
        /// <summary>
        /// Guards m_LiveItems, m_LiveTopics, m_ItemsIndex, m_Items and m_ItemsLastDeleted, which
        /// must stay consistent with one another.
        /// </summary>
        private object oLiveItemsLock = new object();
        //List of items we are processing
        private  Queue<int> _DisconnnectTopics = new Queue<int>();
        /// <summary>
        /// Topic requests queued by ConnectData and drained by CreateReferences on the loading
        /// thread.
        /// </summary>
        private  Queue<ExcelItem> _QueItems = new Queue<ExcelItem>();
        /// <summary>
        /// Items whose server was not connected when ReadingQue tried them; the ServerConnection
        /// event later subscribes the ones that belong to the server that came up.
        /// </summary>
        private  List<EItem> _ItemsWaitingForServer = new List<EItem>();
        
        //Master Object of tags we are currently processing.
        private  Dictionary<int, RtdItem> m_LiveItems = new Dictionary < int, RtdItem>();
        /// <summary>
        /// Topics Excel currently holds, keyed by topic id, with the formula's argument array.
        /// DisconnectData removes entries only here, and GarbageCollect then removes any live item
        /// whose id is missing from this map.
        /// </summary>
        private  Dictionary<int, System.Array> m_LiveTopics = new Dictionary<int, System.Array>();
        /// <summary>
        /// Unique id (item path plus update rate) to the topic ids that use it. An empty list marks
        /// an item that no formula uses any more.
        /// </summary>
        private  Dictionary<string, List<int>> m_ItemsIndex = new Dictionary<string, List<int>>();
        /// <summary>
        /// Unique id to the shared item object. The value is null from the moment ConnectData
        /// registers the id until ReadQue creates the item.
        /// </summary>
        private Dictionary<string, EItem> m_Items = new Dictionary<string, EItem>();
        /// <summary>
        /// Unique id to the time its last topic was disconnected, or to when the id was first
        /// registered; GarbageCollect waits ten seconds from this time before dropping an unused
        /// item.
        /// </summary>
        private  Dictionary<string, DateTime> m_ItemsLastDeleted = new Dictionary<string, DateTime>();

        /// <summary>
        /// Computers and servers created so far. ReadQue searches it before creating new ones, and
        /// the internal-topic values look up their UA server here.
        /// </summary>
        private List<Resource> m_Resources = new List<Resource>();
                
        /// <summary>
        /// Excel's callback: UpdateNotify asks Excel to call RefreshData, and Disconnect is called
        /// at termination.
        /// </summary>
        private Microsoft.Office.Interop.Excel.IRTDUpdateEvent _rtdUpdateEvent;
        /// <summary>
        /// Loop flag for the loading and garbage-collection threads; set before they start and
        /// cleared by ServerTerminate.
        /// </summary>
        private bool bRunning;

        /// <summary>
        /// The inverse of the show-details option. When set, ConnectData returns null instead of
        /// status text, and RefreshData shows values whatever state a topic is in.
        /// </summary>
        private bool bShowOnlyValue = false;
        /// <summary>
        /// Together with the wait time below, decides whether disconnections are hidden and for how
        /// many minutes; HideDisconnectionsWait multiplies the minutes by 60,000.
        /// </summary>
        private bool bDismissInterrupt = false;
        private int iDismissInterruptWaitTime = 1;
        /// <summary>
        /// Checked first by TellExcelThereIsAnUpdate; while it is false no notification reaches
        /// Excel.
        /// </summary>
        private bool bEnabled = true;
        /// <summary>
        /// Serializes UpdateNotify calls coming from timers, event handlers and the background
        /// loops.
        /// </summary>
        private object oUpdateLock = new object();
        /// <summary>
        /// Counts calls to HasRTDHitDemoLimit and is only written to debug output.
        /// </summary>
        private int icount = 0;

        /// <summary>
        /// Exe configuration opened in ServerStart; only its HasFile flag is used, to decide
        /// whether the settings XML is read.
        /// </summary>
        private static Configuration Manager;
        /// <summary>
        /// Option and critical-settings sections of the settings XML. The critical settings also
        /// supply licence details when the registry has no key.
        /// </summary>
        private static OptionsConfiguration OptionsConfigFile;
        private static CriticalSettingsConfiguration CriticalSettingsConfigFile;

        private DateTime _logginglicence = DateTime.MinValue;
        /// <summary>
        /// Ensures that only one ReadingQue pass runs at a time.
        /// </summary>
        private object oReadingQueLock = new object();
        /// <summary>
        /// Serializes passes of CheckForItemsWaitingForServertoReconnect.
        /// </summary>
        private object oCheckForItemsWaitingForServertoReconnectLock = new object();
        #endregion
        #region Constructor Function
        /// <summary>
        ///     Initializes static members of the <see cref="ExpertRTD"/> class.
        /// </summary>
        static ExpertRTD()
        {
            // The lock has to exist before the resolve handler is attached below, since the
            // runtime may call the handler as soon as it is registered.
            m_resolvelock = new object();
            // Derived once from this assembly's location, so extra assemblies have to sit in the
            // same folder.
            ResourceFolder = AssemblyDirectory;
            m_iDemoTimeOut = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            // From here on, any assembly the runtime fails to find is looked up by
            // ResolveResourcesFromFolder.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveResourcesFromFolder;

        }

        /// <summary>
        /// Resolves the resources from folder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns>Return an assembly based of the name</returns>
        private static Assembly ResolveResourcesFromFolder(object sender, ResolveEventArgs args)
        {
            //get the name of the .dll
            string dllname = "";
            //lock all the resolving incase of a multihtread access.
            lock (m_resolvelock)
            {
                dllname = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");

                // Serializer assemblies are declined with null, so they fail to resolve just as
                // they would without this handler.
                if (dllname.Contains("XmlSerializers"))
                {
                    return null;
                }

                //if the directory doesnt exist, create it
                if (!Directory.Exists(ResourceFolder))
                {
                    // A missing folder is created rather than treated as an error; the file check
                    // below then simply finds nothing.
                    System.IO.Directory.CreateDirectory(ResourceFolder);
                }

                //the start of the file path
                string path = "";

                // Only a file named exactly '<name>.dll' directly in the folder counts; otherwise
                // path stays empty.
                if (File.Exists(ResourceFolder + "/" + dllname + ".dll"))
                {
                    path = ResourceFolder + "/" + dllname + ".dll";
                }

                // Assembly.LoadFrom throws on an empty path or an unreadable file. The catch turns
                // that into null, which tells the runtime the assembly was not resolved.
                try
                {
                    //load the assembly.
                    return Assembly.LoadFrom(path);
                }
                catch (Exception)
                {
                    return null;
                }


            }
        }

        /// <summary>
        /// Directory of this assembly as a local path, taken from its code-base URI.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                // The code base is a file URI; UriBuilder and UnescapeDataString turn it into a
                // path with escapes such as %20 decoded back into spaces.
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // GetDirectoryName returns null for a root path, and in that case the path itself
                // is returned.
                return Path.GetDirectoryName(path) == null ? path : Path.GetDirectoryName(path);
            }
        }
        #endregion

    #region IRtdServer Members
    /// <summary>
    ///   Server Start
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>
    public int ServerStart(Microsoft.Office.Interop.Excel.IRTDUpdateEvent callback)
    {
        int functionReturnValue;
        string CodeBase = "";
        try
        {
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            string codeBase = execAssembly.CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);

            path = path.Replace("OPC Expert.exe", "");
            CodeBase = Path.GetDirectoryName(path) == null ? path : Path.GetDirectoryName(path);
        }
        catch (Exception)
        {
        }

        // A positive result tells Excel the server started. It stays 1 even when the steps below
        // throw, because the catch only logs.
        functionReturnValue = 1;
        // Set before any loop starts, since LoadingValues and GarbageCollect repeat only while it
        // is true.
        bRunning = true;
        try
        {
            // Drops the last 16 characters of the assembly directory to reach a parent folder
            // path. The result is used as a prefix with no separator added, so it must end in one
            // for 'Log Files', the exe name and the 'Settings' folder to land inside that folder.
            string LogFilePath = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 16);
            string OPCExpertpath = AssemblyDirectory.Substring(0, AssemblyDirectory.Length - 16) + "Log Files";
            if (!Directory.Exists(OPCExpertpath))
                System.IO.Directory.CreateDirectory(OPCExpertpath);

            // The trace log lives under '<parent>Log Files/ExpertRTD Logs'.
            string OPCLogfile = Path.Combine(OPCExpertpath, "ExpertRTD Logs");

            bool bconfigfile = false;

            // A failure setting up logging is swallowed so start-up carries on without a log.
            try
            {
                LogTrace.Initialize(OPCLogfile, "ExpertRTD Logs");
            }
            catch (Exception)
            {
            }

            LogTrace.WriteInfo("Entering ServerStart");

            string sOutputPath = OPCLogfile;

            try
            {
                // Opens the host exe's configuration only to learn whether it has a file. When it
                // does, both the options and the critical settings are read from 'Settings/Expert
                // Configuration.xml' under the same parent folder.
                Manager = ConfigurationManager.OpenExeConfiguration(LogFilePath + @"OPC Expert.exe");

                String currentDirectory = System.Environment.CurrentDirectory.ToString();

                if (Manager.HasFile)
                {
                    OptionsConfigFile = LoadOptionsConfiguration(LogFilePath);
                    CriticalSettingsConfigFile = OpenConfigurationFile(LogFilePath);
                }

                // Only the options object decides whether the configured values are applied below;
                // any exception while loading leaves bconfigfile false.
                if (OptionsConfigFile != null)
                    bconfigfile = true;
            }
            catch (Exception)
            {
            }

            if (bconfigfile)
            {
                // The configured word is lower-cased and mapped by SetLoggingLevel; an
                // unrecognised word leaves the level unchanged. Without a configuration only
                // errors are logged.
                SetLoggingLevel(OptionsConfigFile.LoggingChoice.ToLower());
                sSeparator = OptionsConfigFile.ExcelSeparator;
                // Showing only values is the inverse of the show-details option.
                bShowOnlyValue = !OptionsConfigFile.ExcelShowDetails;
                bDismissInterrupt = OptionsConfigFile.ExcelDismissInterrupt;
                iDismissInterruptWaitTime = OptionsConfigFile.ExcelDismissInterruptWaitTime;
            }
            else
                LogTrace.ChangeLoggingLevel(FilterChoices.Error);

            // Stored before any thread starts, because every thread eventually calls
            // TellExcelThereIsAnUpdate, which needs it.
            _rtdUpdateEvent = callback;

            // Initializes licensing and forces a check. The result is only logged here;
            // HasRTDHitDemoLimit consults the licensing state again for each topic.
            IsOPCExpertActivated();
            
            // The workers are background threads, so they never keep the Excel process alive on
            // exit.
            LoadThread = new System.Threading.Thread(LoadingValues);
            LoadThread.IsBackground = true;
            LoadThread.Start();

            GarbageCollectThread = new System.Threading.Thread(GarbageCollect);
            GarbageCollectThread.IsBackground = true;
            GarbageCollectThread.Start();

            
            // InternalItemsPush runs a single pass: it flags the internal topics present at this
            // moment and notifies Excel once.
            LoadThread = new System.Threading.Thread(InternalItemsPush);
            LoadThread.IsBackground = true;
            LoadThread.Start();
        }
        catch (Exception ex)
        {
            LogTrace.WriteError("2013081210 - Caught an error in ServerStat(). Exception: " + ex.Message);
        }

        return functionReturnValue;
    }
    #region Configuration

    /// <summary>
    /// Loads the settings XML from '&lt;folder&gt;/Settings/Expert Configuration.xml' and returns
    /// its critical-settings section. Exceptions propagate to ServerStart's try block, which then
    /// leaves the configuration unset.
    /// </summary>
    private CriticalSettingsConfiguration OpenConfigurationFile(string CurrentDirectory)
    {
        string sSettingsFile = Path.Combine(CurrentDirectory, "Settings", "Expert Configuration.xml");

        var Configuration = ExpertConfiguration.LoadFromFile(sSettingsFile, true);

        var s = Configuration.Settings;

        return s;
    }

    /// <summary>
    /// Reads the same file as OpenConfigurationFile and returns the options section instead; the
    /// parameter is the folder that contains 'Settings'.
    /// </summary>
    private static OptionsConfiguration LoadOptionsConfiguration(string filename)
    {
        string sSettingsFile = Path.Combine(filename, "Settings", "Expert Configuration.xml");

        var Configuration = ExpertConfiguration.LoadFromFile(sSettingsFile, true);

        var s = Configuration.Options;

        return s;
    }

    /// <summary>
    /// Maps configuration words to trace filters: 'none' turns logging off, 'error' and 'low' keep
    /// errors, 'medium' keeps warnings, and 'debug' and 'high' keep everything down to debug. Any
    /// other word leaves the current level as it was.
    /// </summary>
    private void SetLoggingLevel(String sLevel)
    {
        switch (sLevel)
        {
            case "none":
                LogTrace.ChangeLoggingLevel(FilterChoices.Off);
                break;
            case "error":
            case "low":
                LogTrace.ChangeLoggingLevel(FilterChoices.Error);
                break;
            case "medium":
                LogTrace.ChangeLoggingLevel(FilterChoices.Warning);
                break;
            case "debug":
            case "high":
                LogTrace.ChangeLoggingLevel(FilterChoices.Debug);
                break;
        }
    }
    #endregion

    //Loop for processing queued items
    private void LoadingValues()
    {
        // Polls the request queue once a second. When it finds work it waits three more seconds,
        // so requests ConnectData queues in that time are drained in the same ReadingQue pass and
        // grouped by server. The check holds only the queue lock, so ConnectData is never blocked
        // by the wait.
        do
        {
            bool bno = true;
            lock (oQueItemsLock)
            {
                if (_QueItems.Count() != 0)
                    bno = false;
            }

            if (!bno)
            {
                System.Threading.Thread.Sleep(3000);
                ReadingQue();
            }    

            System.Threading.Thread.Sleep(1000);
        } while (bRunning);
    }

    //Pushes internal items, such as "connectionstatus", to Excel
    private void InternalItemsPush()
    {
        // Marks every internal topic, such as a connection status, as changed so the next
        // RefreshData sends it, then notifies Excel if at least one was found. It works on a
        // ToList snapshot of the live items and takes no lock.
        bool bupdete = false;
        foreach (var item in m_LiveItems.ToList().Where(t => t.Value.bInternalItem))
        {
            bupdete = true;
            item.Value.bChanged = true;
        }
        if(bupdete)
            TellExcelThereIsAnUpdate();

        System.Threading.Thread.Sleep(500);
    }

    /// <summary>
    /// Blocks the calling thread until the server reconnects or the attempt is cancelled. The first
    /// wait is iTimeout seconds and later waits use the server's ReconnectTime. For example,
    /// iTimeout 5 gives five one-second sleeps, one Connect attempt and a further second before
    /// Connected is tested again.
    /// </summary>
    public void ReconnectThread(EServer rServer, int iTimeout)
    {
        LogTrace.WriteInfo("15043001 = Reconnecting the server: " + rServer.UserFriendlyName + ". Is already reconnecting: " + rServer.IsReconnecting);

        //if the server is already reconnecting, dont double up
        if (!rServer.IsReconnecting)
        {
            // IsReconnecting serves both as a guard against a second loop for the same server and
            // as the cancel flag checked every second.
            rServer.IsReconnecting = true;

            UInt32 uiFirstReconnectInterval = 0;

            while (!rServer.Connected)
            {
                LogTrace.WriteInfo("15043001 = While Loop Reconnecting the server: " + rServer.UserFriendlyName + ". Is already reconnecting: " + rServer.IsReconnecting);
                // The wait is counted down one second at a time so that clearing IsReconnecting or
                // a disconnected computer ends it within a second. A zero or negative timeout
                // skips the wait and connects at once.
                for (int i = iTimeout; i > 0; i--)
                {
                    if (!rServer.IsReconnecting || rServer.Computer.State == EComputer.ComputerState.Disconnected)
                    {
                        rServer.IsReconnecting = false;
                        return;
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                try
                {
                    LogTrace.WriteInfo("15043001 = Reconnecting the server: " + rServer.UserFriendlyName + " right now. Is already reconnecting: " + rServer.IsReconnecting);
                    // Connect failures are swallowed; the while condition re-reads Connected to
                    // decide whether to try again.
                    rServer.Connect();
                }
                catch (Exception)
                {
                }
                iTimeout = rServer.ReconnectTime;
                System.Threading.Thread.Sleep(1000);
            }

            // Reached only once Connected is true; a cancelled loop returns earlier without
            // setting the state.
            rServer.BState = Resource.BaseState.Reconnected;
            rServer.IsReconnecting = false;
            LogTrace.WriteInfo("15043001 = Done reconnecting the server: " + rServer.UserFriendlyName + ". Is already reconnecting: " + rServer.IsReconnecting);
        }
    }

    /// <summary>
    /// Reacts to property-change events from the servers created in ReadQue. Only
    /// SubscriptionUpdate, ServerConnection and ReconnectState do any work; the other names are
    /// recognised and ignored, and an unknown name is logged. Each working case marks the affected
    /// topics changed under oLiveItemsLock and notifies Excel after releasing it.
    /// </summary>
    private void OPCTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            // For most events the sender is a Resource. For SubscriptionUpdate it is a list of
            // items, so data is null there.
            Resource data = sender as Resource;

            switch (e.PropertyName)
            {
                case "Sent_Failure":
                    break;


                case "ComputerMonitoring":
                    break;

                case "MessageInfo":
                    break;

                case "BaseState":
                    break;

                case "ServerState":
                    break;

                case "DefaultUpdateRate":
                    break;

                case "NetworkGood":
                    break;

                case "NoNetwork":
                    break;

                case "ComputerState":
                    break;

                case "ItemState":
                case "Quality":
                    break;

                case "BridgeState":
                case "BridgeStatus":
                    break;

                case "ExcelDrop":
                    break;

                case "SetFocus":
                    break;

                case "SubscriptionUpdate":
                    lock (oLiveItemsLock)
                    {
                        // Every topic whose item appears in the updated list is marked, so all
                        // topics sharing an item refresh, each formatting its own attribute.
                        var items = sender as List<EItem>;

                        foreach (var val in m_LiveItems)
                        {
                            if (items.Contains(val.Value.m_Item))
                                val.Value.bChanged = true;
                        }
                    }
                    TellExcelThereIsAnUpdate();
                    break;

                case "AddItem":
                    break;

                case "Message":   

                    break;

                case "ServerConnection":
                    {
                        var tempserv = sender as EServer;

                        // Connected: this server's topics return to Subscribed and are redrawn.
                        // Disconnected: they switch to FailedConnecting.
                        if (tempserv.Connected)
                        {
                            lock (oLiveItemsLock)
                            {
                                foreach (var val in m_LiveItems.Where(t => t.Value.m_Item != null && t.Value.m_Item.Server == tempserv))
                                {
                                    val.Value.bChanged = true;

                                    // Topics already in DemoPeriod keep that state so the expiry
                                    // message stays in the cell.
                                    if (val.Value._State != RTDState.DemoPeriod)
                                        val.Value._State = RTDState.Subscribed;

                                }
                                   
                            }

                            //Check if there are items in the queue waiting on the server to connect.

                            Dictionary<int, List<EItem>> dictitems = new Dictionary<int, List<EItem>>();
                            // Items parked by ReadingQue while this server was down are regrouped
                            // by update rate, because SubscribeToItems takes one rate per call and
                            // receives it by reference.
                            foreach (var item in _ItemsWaitingForServer.ToList())
                            {
                                if (item.Server != tempserv)
                                    continue;
                                else
                                {
                                    // For example, waiting items at 1000, 1000 and 500 ms become
                                    // two calls: one with two items at 1000 ms and one with a
                                    // single item at 500 ms.
                                    if (!dictitems.ContainsKey(item.Properties.UpdateRate))
                                    {
                                        dictitems.Add(item.Properties.UpdateRate, new List<EItem>());
                                    }

                                    dictitems[item.Properties.UpdateRate].Add(item);
                                }
                            }

                            foreach (var items in dictitems)
                            {
                                int irate = items.Key;
                                tempserv.SubscribeToItems(items.Value, ref irate);
                            }

                            TellExcelThereIsAnUpdate();
                            LogTrace.WriteInfo("19050220 - " + tempserv.UserFriendlyName + " reconnected and checking for items from Excel waiting to be subscribed");
                            LogTrace.WriteInfo("19050221");
                            // If a hidden-disconnection wait is running, aborting it raises an
                            // exception inside HideDisconnectionsWait. Its catch clears
                            // bHidingUpdates and CheckThread, so live values show now instead of
                            // after the full wait.
                            if (bDismissInterrupt && CheckThread != null)
                            {
                                try
                                {
                                    CheckThread.Abort();
                                    CurrentServer = tempserv;
                                }
                                catch (Exception)
                                {

                                }
                            }

                           
                        }
                        else
                        {
                            // On the first disconnection with hiding enabled, RefreshData starts
                            // replaying LastDataSent and a background wait ends that after the
                            // configured minutes. A further disconnection during the wait does not
                            // restart it.
                            if (bDismissInterrupt && CheckThread == null)
                            {
                                bHidingUpdates = true;
                                CurrentServer = tempserv;
                                CheckThread = new Thread(HideDisconnectionsWait);
                                CheckThread.IsBackground = true;
                                CheckThread.Start();
                            }
                            lock (oLiveItemsLock)
                            {
                                foreach (var val in m_LiveItems.Where(t => t.Value.m_Item != null && t.Value.m_Item.Server == tempserv))
                                {
                                    val.Value.bChanged = true;

                                    // Topics in DemoPeriod keep their state; the rest show the
                                    // failed-connection text on the next refresh.
                                    if (val.Value._State != RTDState.DemoPeriod)
                                        val.Value._State = RTDState.FailedConnecting;
                                }
                            }

                            TellExcelThereIsAnUpdate();
                        }
                    }
                    break;

                case "CalculationServerInputConnected":
                    break;

                case "NameRefresh":
                    break;

                case "ReconnectState":
                    {
                        var _serv = sender as EServer;

                        // Only reconnecting servers matter here. ReconnectingIn of -1 marks the
                        // first attempt, which shows InitialMessage and leaves the state alone;
                        // any other value becomes a countdown such as '7 seconds before
                        // reconnecting to ServerA' with the state set to Reconnecting.
                        if (_serv.IsReconnecting)
                        {
                            string strmessage = _serv.ReconnectingIn == -1 ? InitialMessage : _serv.ReconnectingIn + " seconds before reconnecting to " + data.UserFriendlyName;

                            lock (oLiveItemsLock)
                            {
                                foreach (var val in m_LiveItems.Where(t => t.Value.m_Item != null && t.Value.m_Item.Server == _serv))
                                {
                                    val.Value.bChanged = true;

                                    if (strmessage != InitialMessage && val.Value._State != RTDState.DemoPeriod)
                                        val.Value._State = RTDState.Reconnecting;
                                    val.Value.sMessage = strmessage;
                                }
                            }

                            TellExcelThereIsAnUpdate();
                        }
                    }
                    break;

                default:
                    LogTrace.WriteError("17011801 - The property " + e.PropertyName + " was not handled.");
                    break;
            }
        }
        catch (ObjectDisposedException)
        {

        }
        catch (Exception ex)
        {
            // Disposed objects are ignored silently by the catch above; any other error ends the
            // handler with only this log line.
            LogTrace.WriteError("Caught Form Update exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Sleeps for the configured minutes, for example 2 minutes is 120,000 ms, then lets
    /// RefreshData return live data again and prompts Excel to fetch it. The catch handles the
    /// abort raised when the server reconnects early; it clears the same flags without notifying,
    /// since the connect handler has already notified.
    /// </summary>
    private void HideDisconnectionsWait()
    {
        try
        {
            Thread.Sleep(iDismissInterruptWaitTime * 60000);

            bHidingUpdates = false;
            CheckThread = null;
            TellExcelThereIsAnUpdate();
        }
        catch (Exception)
        {
            bHidingUpdates = false;
            CheckThread = null;
        }
    }

    /// <summary>
    /// Asks Excel to call RefreshData, which then pulls every changed topic at once, so marking
    /// many topics and notifying once is enough. Calls from the many threads that use it are
    /// serialized by oUpdateLock.
    /// </summary>
    private void TellExcelThereIsAnUpdate()
    {
        if (!bEnabled)
            return;

        try
        {
            lock (oUpdateLock)
            {
                this._rtdUpdateEvent.UpdateNotify();
            }
        }
        catch (System.Exception ex)
        {
            // COM errors are dropped without logging, including the code named in the comment
            // below; only non-COM exceptions are written to the log.
            if (ex is COMException)
            {
                COMException cex = ex as COMException;
                if (cex.ErrorCode == -2147417846)
                {
                    // We don't need to send a message because of an excel bug caused by minimizing.
                }
                else
                {
                }
            }
            else
                LogTrace.WriteError("18092610 - Caught an exception trying to tell Excel to update. Exception: " + ex.Message);

        }
    }

    /// <summary>
    /// Server Terminate
    /// </summary>
    public void ServerTerminate()
    {
        // Disconnects the servers that still have live topics, then every server in m_Resources,
        // releases Excel's callback and finally stops the loops. Any exception ends the sequence
        // at the step that threw and is swallowed.
        LogTrace.WriteInfo("Server Terminate");
        try
        {
            lock (oLiveItemsLock)
            {
                foreach (var item in m_LiveItems)
                {
                    if (item.Value.m_Item != null)
                    {
                        // Live topics whose item has not been created yet are skipped by the null
                        // check.
                        if (item.Value.m_Item.Server.Connected)
                        {
                            item.Value.m_Item.Server.Disconnect();
                        }
                    }
                }
            }

          

            foreach (var servers in m_Resources.Where(t => t is EServer))
            {
                ((EServer)servers).Disconnect();
            }

            _rtdUpdateEvent.Disconnect();

            // Clearing the flag lets LoadingValues and GarbageCollect leave their loops after
            // their current sleep.
            this.bRunning = false;


        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Creates a UA server object for the given URL under the computer and adds it to the
    /// computer's server list. Property fetching during browse is turned off, and the computer is
    /// marked Connected, so checks such as ReconnectThread's, which stop on a disconnected
    /// computer, do not give up. Failures are logged and null is returned.
    /// </summary>
    private EServer CreateUAServer(EComputer comp, string sGUID)
    {
        UAServer functionReturnValue = null;

        try
        {
            LogTrace.WriteInfo("Creating the UA Server: " + sGUID);
            functionReturnValue = new UAServer(comp, sGUID);
            comp.Servers.Add(functionReturnValue);

           functionReturnValue.Options.GetPropertiesOnBrowse = false;

            if (comp.State != EComputer.ComputerState.Connected)
                comp.State = EComputer.ComputerState.Connected;

        }
        catch (Exception)
        {
            LogTrace.WriteError("There was an error in create UA server");
        }

        return functionReturnValue;
    }

    private EServer CreateDAServer(EComputer comp, string sProgID)
    {
        OPCServer functionReturnValue = null;
        LogTrace.WriteInfo("18082850 - Entering the create for the DA Server");

        try
        {
            LogTrace.WriteInfo("18082850 - Creating the DA Server - " + sProgID);
            string sGUID = GetGUIDfromProgID(sProgID);

            if (sGUID == "")
            {
                LogTrace.WriteInfo("18083001 - Could not find Guid from progID - " + sProgID);
                // Browsing asks the computer for every DA server it offers, so this fallback costs
                // a round trip to that computer.
                List<EServer> allFoundServers = comp.BrowseSpecific(EComputer.BrowseType.DA);
                LogTrace.WriteInfo("18083001 - Done browseing - " + comp.BrowsePath);
                foreach (var t in allFoundServers)
                {
                    if (t.ProgID == sProgID)
                    {
                        LogTrace.WriteInfo("18083002 - Found server - " + sProgID);
                        functionReturnValue = t as OPCServer;
                        break;
                    }
                }
            }

            if (functionReturnValue == null)
            {
                LogTrace.WriteInfo("18083102 - Entering the create for da server - " + sProgID);
                Opc.URL url = new Opc.URL("opcda://" + comp.BrowsePath + "/" + sProgID + "/{" + sGUID + "}");
                Opc.Server server = new Opc.Server(new OpcCom.Factory(), url);
                server.sProgId = sProgID;
                server.gClsid = new Guid(sGUID);
                functionReturnValue = new OPCServer(comp, server);
            }
            // The computer is marked Connected whichever way the server was found.
            if (comp.State != EComputer.ComputerState.Connected)
                comp.State = EComputer.ComputerState.Connected;

            comp.Servers.Add(functionReturnValue);
        }
        catch (Exception)
        {
            LogTrace.WriteError("There was an error in create DA server");
        }

        return functionReturnValue;
    }


    /// <summary>
    /// This will return the Unique ID for the Excel Item.
    /// </summary>
    /// <param name="strings"></param>
    /// <returns></returns>
    private string GetUniqueID(System.Array strings, ref string sItemArgument, ref int iUpdateRate, ref string sWriteValue, ref bool bItemHadNodeIdAlready, out string sFoundComputer, out string sFoundServer, out string sFoundItem)
    {
        // Two strings form an internal request: the first names it and the second is a computer.
        // For 'connectionstatus' the server URL is built for that computer, with 'localhost'
        // replaced by this machine's name and other names upper-cased, so 'host1' gives 'HOST1'.
        // The id returned is just the first string, so every connection-status topic shares one
        // index entry.
        if (2 == strings.Length)  //RTD(Server,ConnectionStatus,...)
        {
            switch (strings.GetValue(0).ToString().ToLower())
            {
                case "connectionstatus":
                    bool bLocalhost = (strings.GetValue(1).ToString().ToLower() == "localhost") || strings.GetValue(0).ToString().ToLower() == Environment.MachineName;

                    string sComputer = strings.GetValue(1).ToString();

                    if (bLocalhost)
                    {
                        sComputer = Environment.MachineName;
                    }
                    else
                    {
                        sComputer = sComputer.ToUpper();
                    }

                    sFoundComputer = sComputer;
                    sFoundItem = strings.GetValue(0).ToString();
                    sFoundServer = "opc.tcp://" + sComputer + ":57888/OpcExpert";
                    sItemArgument = strings.GetValue(0).ToString().ToLower();
                    break;
                // Any other two-string name fills every output with the first string and leaves
                // the argument untouched.
                default:
                    sFoundComputer = strings.GetValue(0).ToString();
                    sFoundServer = strings.GetValue(0).ToString();
                    sFoundItem = strings.GetValue(0).ToString();
                    break;
            }
            bItemHadNodeIdAlready = false;
            return strings.GetValue(0).ToString();
        }
        else //RTD(Server, Computer, Path and Name, "Value",  UpdateRate, "Write Value")
        {

            // The longer form is server, computer, item path, argument, update rate and an
            // optional value to write. Callers pass only two, five or six strings, and this branch
            // needs at least five.
            string server = strings.GetValue(0).ToString();
            string computer = strings.GetValue(1).ToString();
            string itemid = strings.GetValue(2).ToString();


            switch (strings.GetValue(0).ToString().ToLower())
            {
                default:
                    // TranslatePathToExpert turns the three strings into the item path plus the
                    // computer and server to use, and reports whether the path already held a node
                    // id.
                    sFoundItem = CommonInterfaces.Interfaces.TranslatePathToExpert(server, computer, itemid, sUAExpertSeperator, out sFoundComputer, out sFoundServer, out bItemHadNodeIdAlready);
                    break;
            }

            sItemArgument = strings.GetValue(3).ToString();
            // int.Parse throws on rate text that is not a whole number, and the exception reaches
            // whichever caller asked for the id.
            iUpdateRate = int.Parse(strings.GetValue(4).ToString());

            // Only a six-string request carries a value to write; the others get an empty string.
            sWriteValue = strings.Length == 6 ?  strings.GetValue(5).ToString() : "";


            // The id is the item path followed directly by the rate, so path 'PathA' at 1000 ms
            // gives 'PathA1000'. The argument is not part of it: 'Value' and 'Timestamp' formulas
            // on the same item and rate share one item object, while the same item at 500 ms gets
            // its own.
            string uniqueID = (sFoundItem + iUpdateRate);
            return uniqueID;


        }
    }

    /// <summary>
    /// Returns true with a message when a topic breaks demo limits. After expiry every topic is
    /// refused; while unlicensed, at most 15 unique ids and at most 15 topics per id are allowed.
    /// ConnectData calls this after registering the topic, so there the id is always present and
    /// the counts include the new topic: the 16th id gives 16 &gt; 15 and is refused, as is the
    /// 16th topic on one id. The branch for an unregistered id counts before registration, hence
    /// its &gt; 14.
    /// </summary>
    private bool HasRTDHitDemoLimit(string _UniqueID, ref string _Message)
    {
        icount++;
        bool bHitLimit = false;

        if (BHitDemoPeriod)
        {
            bHitLimit = true;
            _Message = "Demo period expired.";
        }
        else if (!LicenseManagerStatic.Licensed)
        {
            if (m_ItemsIndex.ContainsKey(_UniqueID))
            {
                Debug.WriteLine("test01 - " + m_ItemsIndex.Count + icount);
                if (m_ItemsIndex.Count > 15)
                {
                    bHitLimit = true;
                    _Message = "Reached limit of 15 items in demo mode. Please contact www.maker.example to purchase OPC Expert.";
                }
                else
                {
                    Debug.WriteLine("test02 - " + m_ItemsIndex[_UniqueID].Count + icount);
                    if (m_ItemsIndex[_UniqueID].Count() > 15)
                    {
                        bHitLimit = true;
                        _Message = "Reached limit of 15 attributes per item in demo mode. Please contact www.maker.example to purchase OPC Expert.";
                    }
                }
            }
            else
            {
                Debug.WriteLine("test03 - " + m_ItemsIndex.Count + icount);
                if (m_ItemsIndex.Count > 14)
                {
                    bHitLimit = true;
                    _Message = "Reached limit of 15 items in demo mode. Please contact www.maker.example to purchase OPC Expert.";
                }
            }
        }

        return bHitLimit;
    }

    /// <summary>
    /// Called by Excel when a new topic is requested.
    /// </summary>
    public object ConnectData(int topicId, ref System.Array strings, ref bool newValues)
    {
        // Tells Excel to use the value returned here for the new topic.
        newValues = true;
        string sMessage = "";

        // Joins the arguments with commas for the log line only; the final Remove drops the
        // trailing comma and needs at least one argument.
        string sParameters = "";
        foreach (object s in strings)
            sParameters += s.ToString() + ",";
        sParameters = sParameters.Remove(sParameters.Length - 1, 1);
        LogTrace.WriteInfo("24071901 - ConnectData: " + sParameters);

        // A single 'RTDCheck' argument is a probe answered with true and never registered as a
        // topic.
        if (strings.Length == 1 && strings.GetValue(0).ToString() == "RTDCheck")
            return true;

        // Only two, five or six strings are accepted. Any other count returns an explanatory text,
        // or null when only values are shown, without registering the topic.
        if (strings.Length != 2 && strings.Length != 5 && strings.Length != 6)
        {
            sMessage = "Exactly 5 parameters are required inlcuding the server. Your expression included " + strings.Length + " parameters.";
        }
        else
        {
            bool bFoundItem = false;
            EItem foundItem = null;
            bool bwasnodeid = false;
            string sItemArgument = "";
            int iUpdateRate = -1;
            string sWriteValue = "";
            string sComputer = "";
            string sServer = "";
            string sItemPath = "";
            string uniqueID = GetUniqueID(strings, ref sItemArgument, ref iUpdateRate, ref sWriteValue, ref bwasnodeid, out sComputer, out sServer, out sItemPath);

            // Registers the topic before any subscription exists: m_LiveTopics.Add throws on a
            // repeated topic id, an RtdItem in the Connecting state with no item is stored, and a
            // new unique id gets an empty topic list, a null item and a fresh timestamp. ReadQue
            // later swaps in the real item.
            lock (oLiveItemsLock)
            {
                m_LiveTopics.Add(topicId, strings);

                if (m_Items.ContainsKey(uniqueID))
                {
                    bFoundItem = true;
                    foundItem = m_Items[uniqueID];
                }

                var rtditem = new RtdItem();
                rtditem.m_Item = null;
                rtditem.sArgument = sItemArgument;
                rtditem.sWriteValue = sWriteValue;
                rtditem.sServer = sServer;
                rtditem.sComputer = sComputer;
                rtditem._State = RTDState.Connecting;
                rtditem.iTopic = topicId;
                rtditem.iUpdateRate = iUpdateRate;
                rtditem.sUniqueItemID = uniqueID;

                if (!m_LiveItems.ContainsKey(rtditem.iTopic))
                    m_LiveItems.Add(rtditem.iTopic, rtditem);
                else
                    m_LiveItems[rtditem.iTopic] = rtditem;

                // The timestamp starts the ten-second grace GarbageCollect applies if the id ends
                // up with no topics.
                if (!m_ItemsIndex.ContainsKey(uniqueID))
                {
                    m_ItemsIndex.Add(uniqueID, new List<int>());
                    m_Items.Add(uniqueID, rtditem.m_Item);
                    m_ItemsLastDeleted.Add(uniqueID, DateTime.Now);
                }

                if (!m_ItemsIndex[uniqueID].Contains(rtditem.iTopic))
                {
                    LogTrace.WriteInfo("19052223 - adding " + rtditem.iTopic + " " + uniqueID);
                    m_ItemsIndex[uniqueID].Add(rtditem.iTopic);
                }
            }

            var excelitem = new ExcelItem();
            excelitem.iID = topicId;
            excelitem.sArgument = strings;

            string sDemoMessage = "";
            // Checked after registration so the limits count this topic. A refused topic stays
            // registered but is never queued, so its cell keeps the demo text returned here.
            if (HasRTDHitDemoLimit(uniqueID, ref sDemoMessage))
            {
                LogTrace.WriteError("19062102 - ExpertRTD is not licenced and there is a 15-item limit in demo mode.");
                return "DEMO MODE - 15 item and attribute limit";
            }

            // Queued under the queue lock only after oLiveItemsLock has been released, so this
            // call never holds both locks.
            lock (oQueItemsLock)
            {
                _QueItems.Enqueue(excelitem);
            }

            // A write request gets an already known item attached at once and shown as Subscribed;
            // foundItem may still be null when the id is new. The write itself runs on a
            // background thread that waits for the item, so Excel's call returns straight away.
            if (strings.Length == 6)
            {
                System.Array tempstrings = strings;
                if (m_LiveItems[topicId].m_Item == null)
                {
                    m_LiveItems[topicId].m_Item = foundItem;
                    m_LiveItems[topicId]._State = RTDState.Subscribed;
                }

                Thread writeThread = new Thread(() => WriteValue(tempstrings));
                writeThread.IsBackground = true;
                writeThread.Start();
            }

            // Connection-status topics return the current connection of the matching UA server, or
            // false when none exists yet. They are still queued so CreateReferences can flag them
            // as internal.
            if (strings.Length == 2)
            {
                var serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == sServer && (x as EServer).Computer.BrowsePath == sComputer) as UAServer;
                if (serv == null)
                    return false;
                return serv.Connected;
            }

            // When the item already exists the new cell is seeded with the last value sent to
            // another topic with the same argument. For example, a second 'Value' cell on an item
            // already showing 42 starts at 42 instead of the connecting text.
            if (bFoundItem && foundItem != null)
            {
                object oValue = InitialMessage;
                foreach (int topic in m_ItemsIndex[m_LiveItems[topicId].sUniqueItemID])
                {
                    if (m_LiveItems[topic].sArgument == sItemArgument)
                    {
                        if (m_LiveItems[topic].oLastValueSent != null)
                            oValue = m_LiveItems[topic].oLastValueSent;
                        break;
                    }
                }
                return oValue;
            }

            // Otherwise the cell shows the connecting text until its first refresh.
            sMessage = InitialMessage;
        }

        // With only values shown, status text is suppressed and the cell receives null.
        if (bShowOnlyValue)
            return null;
        return sMessage;
    }

    /// <summary>
    /// Writes the value given in the sixth parameter to the item once it is available.
    /// </summary>
    private void WriteValue(System.Array strings)
    {
        bool bFoundItem = false;
        EItem foundItem = null;
        bool bwasnodeid = false;
        string sComputer = "";
        string sServer = "";
        string sItemPath = "";
        string sItemArgument = "";
        int iUpdateRate = -1;
        string sWriteValue = "";
        bool bRetry = false;
        int iAttempts = 0;

        // Polls every 500 ms until the item exists, is enabled and its server is connected. Each
        // miss counts an attempt and the loop gives up once the count passes 20, after 21 misses
        // and about 10.5 seconds. Once the item is usable, one write attempt is made and the loop
        // ends whether or not it succeeds.
        do
        {
            string uniqueID = GetUniqueID(strings, ref sItemArgument, ref iUpdateRate, ref sWriteValue, ref bwasnodeid, out sComputer, out sServer, out sItemPath);

            lock (oLiveItemsLock)
            {
                if (m_Items.ContainsKey(uniqueID))
                {
                    bFoundItem = true;
                    foundItem = m_Items[uniqueID];
                }
            }

            if (bFoundItem && foundItem != null && foundItem.Enabled && foundItem.Server.Connected)
            {
                // An item whose data type is still unknown has its properties fetched first,
                // because the text is converted to that type; if fetching fails the write is
                // abandoned.
                if (foundItem.Properties.DataType == typeof(EItem.UnknownType))
                {
                    bool bGotProperties = foundItem.Server.GetItemProperties(new List<EItem>() { foundItem }, true);
                    if (!bGotProperties)
                    {
                        LogTrace.WriteError("20061603 - There was a problem trying to get the properties for: " + foundItem.BrowsePath);
                        break;
                    }
                }

                // An empty current value is read once, so an array write can merge into the real
                // contents.
                if (foundItem.Properties.GetValueAsString() == "")
                    foundItem.Server.ReadItems(new List<EItem>() { foundItem });

                bRetry = false;
                try
                {
                    if (strings.Length == 6)
                    {
                        string sValue = sWriteValue;

                        // For an 'Array(n)' argument the n-th element, counted from 1, is replaced
                        // and the whole array is written back. For example, current {1,2,3} with
                        // 'Array(2)' and write value '9' gives '1,9,3'. Unparsable text leaves
                        // TryParse's result at 0, which selects the first element, and an index
                        // past the end changes nothing.
                        if (sItemArgument.ToLower().Contains("array("))
                        {
                            string[] r = sItemArgument.Split('(');
                            int arrayindex = -1;
                            // Dropping the last character removes the closing parenthesis, so '2)'
                            // becomes '2'.
                            if (Int32.TryParse(r[1].Remove(r[1].Length - 1, 1), out arrayindex))
                            {
                                if (arrayindex > 0)
                                    arrayindex--;
                                else
                                    arrayindex = 0;
                            }

                            IEnumerable listData = foundItem.Properties.Value as IEnumerable;
                            // A value that cannot be enumerated throws here; the outer catch logs
                            // it and the write is skipped.
                            if (listData == null)
                                throw new InvalidOperationException("listData mist be enumerable");

                            List<string> values = new List<string>();
                            int i = 0;
                            foreach (object o in listData.OfType<object>())
                            {
                                if (i == arrayindex)
                                    values.Add(sWriteValue);
                                else
                                    values.Add(o.ToString());
                                i++;
                            }
                            sValue = string.Join(",", values.ToArray());
                        }

                        // The text, or the joined array text, is converted to the item's data type
                        // before writing.
                        object oValue = CommonInterfaces.Interfaces.ConvertValueToType(foundItem.Properties.DataType, sValue);

                        try
                        {
                            Write(foundItem, oValue);
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("18082910 - There was a problem trying to write to: " + foundItem.UserFriendlyName + " . Error: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("18092601 - There was a problem in ConnectData for item " + sItemPath + ". Exception: " + ex.Message);
                }
            }
            else
            {
                bRetry = true;
                System.Threading.Thread.Sleep(500);
                iAttempts++;
                if (iAttempts > 20)
                    bRetry = false;
            }
        } while (bRetry);
    }

    /// <summary>
    /// Writes one value through the item's server with the current time as timestamp and a fixed
    /// quality of 192u. Returns the first result, or null when the server returns no list.
    /// </summary>
    private ItemContainer Write(EItem foundItem, object value)
    {
        LogTrace.WriteInfo("24071501 - Writing \"" + value.ToString() + "\" to item: " + foundItem.BrowsePath);
        List<ItemContainer> results = foundItem.Server.WriteItems(new List<ItemContainer>() { new ItemContainer(foundItem, value, 192u, DateTime.Now) });
        return results != null ? results.FirstOrDefault() : null;
    }

    #region Reading Que
    /// <summary>
    /// This function will go through the excel queued items and create the item references
    /// </summary>
    private void ReadingQue()
    {
        // One pass at a time: CreateReferences drains the queue into per-server lists, then each
        // server is connected if needed and its items are subscribed. _OLDServers starts as a
        // second copy of the same lists and is used to compare counts after subscribing.
        lock (oReadingQueLock)
        {
            var _Servers = new Dictionary<EServer, List<EItem>>();
            var _OLDServers = new Dictionary<EServer, List<EItem>>();

            // Both dictionaries come back keyed by server, with each server's items sorted by
            // browse path.
            CreateReferences(ref _Servers, ref _OLDServers);

            try
            {
                foreach (KeyValuePair<EServer, List<EItem>> s in _Servers)
                {
                    try
                    {
                        // A disconnected server gets one Connect. If that fails, endpoints are
                        // rediscovered, the first one becomes the default and Connect is tried
                        // once more; this retry treats the server as a UA server.
                        if (!s.Key.Connected)
                        {
                            LogTrace.WriteInfo("19050303" + s.Key.State.ToString());
                            LogTrace.WriteInfo("15042902 - Server is not connected. Connecting now");
                            s.Key.Connect();
                            if (!s.Key.Connected)
                            {
                                (s.Key as UAServer).DiscoverEndPoints(true);
                                var allendpoints = (s.Key as UAServer).GetEndpoints();
                                (s.Key as UAServer).DefaultEndpoint = new ConfiguredEndpoint(null, allendpoints.FirstOrDefault());

                                s.Key.Connect();
                            }

                            LogTrace.WriteInfo("19050304");

                            if (s.Key.Connected)
                            {
                                LogTrace.WriteInfo("19050305");
                                foreach (EItem i in s.Value)
                                {
                                    // After a successful connect, each item shows the connected
                                    // message until the subscribing steps below overwrite it.
                                    UpdateItem(i, RTDState.FinishedConnecting, i.Properties.Value, false);
                                }
                                TellExcelThereIsAnUpdate();
                            }
                        }

                        // Items are marked Subscribing and Excel is told, then one
                        // SubscribeToItems call is made per distinct update rate, since each call
                        // takes a single rate.
                        if (s.Key.Connected)
                        {
                            LogTrace.WriteInfo("19052205 - Subscribing " + s.Key.GetServerInfo() + s.Value.Count());
                            foreach (EItem i in s.Value)
                            {
                                LogTrace.WriteInfo("19052910 - " + i.BrowsePath + " " + s.Key.UserFriendlyName + " " + s.Key.Computer.BrowsePath);
                                UpdateItem(i, RTDState.Subscribing, i.Properties.Value, false);
                            }
                            TellExcelThereIsAnUpdate();

                            //Update rate is set by the first Excel Calc. 
                            Dictionary<int, List<EItem>> dictitems = new Dictionary<int, List<EItem>>();
                            foreach (EItem i in s.Value)
                            {
                                if (!dictitems.ContainsKey(i.Properties.UpdateRate))
                                    dictitems.Add(i.Properties.UpdateRate, new List<EItem>());
                                dictitems[i.Properties.UpdateRate].Add(i);
                            }

                            foreach (var items in dictitems)
                            {
                                int irate = items.Key;
                                LogTrace.WriteInfo("18082901 - Subscribing to items at a rate of " + irate + " item count: " + items.Value.Count());
                                bool bhj = s.Key.SubscribeToItems(items.Value, ref irate);
                                LogTrace.WriteInfo("18082901.1 - DONE subscribing to items at a rate of " + irate + " item count: " + items.Value.Count());
                            }

                            // If the list now differs in size from its copy, items missing from it
                            // are reported as failed and the rest are judged one by one; otherwise
                            // each item is judged by Enabled.
                            if (s.Value.Count() != _OLDServers[s.Key].Count())
                            {
                                LogTrace.WriteInfo("16060702 - There was an error trying to subscribe to the items");
                                foreach (EItem i in _OLDServers[s.Key])
                                {
                                    if (!s.Value.Contains(i))
                                        UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                                    else
                                    {
                                        if (!i.Enabled)
                                            UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                                        else
                                        {
                                            UpdateItem(i, RTDState.Subscribed, i.Properties.Value, false);
                                        }
                                    }
                                }
                                TellExcelThereIsAnUpdate();
                            }
                            else
                            {
                                foreach (EItem i in s.Value)
                                {
                                    if (!i.Enabled)
                                        UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                                    else
                                    {
                                        // UpdateItem stores this text as the item's value, so it
                                        // stays in the cell until the subscription delivers a real
                                        // value.
                                        if(i.Properties.Value == null)
                                            UpdateItem(i, RTDState.Subscribed, "Waiting for first update", false);
                                        else
                                        {
                                            UpdateItem(i, RTDState.Subscribed, i.Properties.Value, false);
                                        }
                                    }                                       
                                }
                            }
                        }
                        else
                        {
                            // Server still down. On a 64-bit process, a DA server whose latest
                            // resource info carries the error code below gets an explanatory
                            // message instead of being parked for reconnection.
                            LogTrace.WriteInfo("19050306");
                            //Support for 32 Bit Excel to connect to Matrikon OPC Server (Dll only works in 32 bit world)
                            if (IntPtr.Size == 8 && s.Key is OPCServer && s.Key.ResourceInfo.Peek().ErrorCode == 0x8700000B)
                            {
                                LogTrace.WriteInfo("18080701 - The server not connect. running as 64 bit");

                                foreach (EItem i in s.Value)
                                {
                                    UpdateItem(i, RTDState.Reconnecting, "OPC Expert could not connect to OPC server " + s.Key.UserFriendlyName + ".  This is because Excel is running in 64-bit mode, requiring special consideration.  Please contact info@vendor.example,  www.vendor.example, or phone +1-555-0100 for help.", false);
                                }
                                TellExcelThereIsAnUpdate();
                            }
                            else
                            {
                                TellExcelThereIsAnUpdate();

                                foreach (EItem i in s.Value)
                                {
                                    // Parked items are subscribed later by the ServerConnection
                                    // handler once this server reports Connected.
                                    _ItemsWaitingForServer.Add(i);
                                }

                                if (s.Key.State != EServer.ServerState.Disconnected)
                                    s.Key.State = EServer.ServerState.Disconnected;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one server marks only its items as failed; the loop goes
                        // on with the next server.
                        LogTrace.WriteError("16060703 - There was an error trying to subscribe to the items. Exception: " + ex.Message);
                        foreach (EItem i in s.Value)
                        {
                            UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                        }
                        TellExcelThereIsAnUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("18092403 - There was a problem in Reading Que. Exception: " + ex.Message);
            }
            LogTrace.WriteInfo("19050310");
        }
        
    }

    //This will re-subscribe items waiting for the server to reconnect.
    private void CheckForItemsWaitingForServertoReconnect(EServer _Server)
    {
        // Resubscribes the live items of one server that have no subscription yet. If the server
        // is down they get a failure text or the 64-bit message; if it is up they are marked
        // Subscribing, subscribed with one call per update rate, and then marked by their Enabled
        // state.
        lock (oCheckForItemsWaitingForServertoReconnectLock)
        {
            var _ItemsCreate = new List<EItem>();
            var _ItemsOLD = new List<EItem>();

            lock (oLiveItemsLock)
            {
                // The filter reads m_Item.Server for every live item, so every live item must
                // already have an item object.
                foreach (var val in m_LiveItems.Where(t => t.Value.m_Item.Server == _Server))
                {
                    if (val.Value.m_Item.Subscription == null)
                    {
                        _ItemsCreate.Add(val.Value.m_Item);
                        _ItemsOLD.Add(val.Value.m_Item);
                    }
                }
            }

            try
            {
                if (!_Server.Connected)
                {
                    LogTrace.WriteInfo("19050201 - The server is not longer connected");
                    //Support for 32 Bit Excel to connect to Matrikon OPC Server (Dll only works in 32 bit world)
                    if (IntPtr.Size == 8 && _Server is OPCServer && _Server.ResourceInfo.Peek().ErrorCode == 0x8700000B)
                    {
                        LogTrace.WriteInfo("18080701 - The server not connect. running as 64 bit");
                        foreach (EItem i in _ItemsCreate)
                        {
                            UpdateItem(i, RTDState.Reconnecting, "OPC Expert could not connect to OPC server " + _Server.UserFriendlyName + ".  This is because Excel is running in 64-bit mode, requiring special consideration.  Please contact info@vendor.example,  www.vendor.example, or phone +1-555-0100 for help.", false);
                        }
                        TellExcelThereIsAnUpdate();
                    }
                    else
                    {
                        foreach (EItem i in _ItemsCreate)
                        {
                            UpdateItem(i, RTDState.FailedConnecting, "Could not connect to the server.", false);
                        }
                        TellExcelThereIsAnUpdate();

                        if (_Server.State != EServer.ServerState.Disconnected)
                            _Server.State = EServer.ServerState.Disconnected;
                    }
                }
                else
                {
                    foreach (EItem i in _ItemsCreate)
                    {
                        LogTrace.WriteInfo("19052911 - " + i.BrowsePath + " " + i.Server.UserFriendlyName + " " + i.Server.Computer.BrowsePath);
                        UpdateItem(i, RTDState.Subscribing, i.Properties.Value, false);
                    }

                    TellExcelThereIsAnUpdate();

                    //Update rate is set by the first Excel Calc. 
                    Dictionary<int, List<EItem>> dictitems = new Dictionary<int, List<EItem>>();
                    foreach (EItem i in _ItemsCreate)
                    {
                        if (!dictitems.ContainsKey(i.Properties.UpdateRate))
                            dictitems.Add(i.Properties.UpdateRate, new List<EItem>());
                        dictitems[i.Properties.UpdateRate].Add(i);
                    }
                    
                    foreach (var items in dictitems)
                    {
                        int irate = items.Key;
                        LogTrace.WriteInfo("18082901 - Subscribing to items at a rate of " + irate);
                        _Server.SubscribeToItems(items.Value, ref irate);
                    }

                    if (_ItemsCreate.Count() != _ItemsOLD.Count())
                    {
                        LogTrace.WriteInfo("16060702 - There was an error trying to subscribe to the items");
                        foreach (EItem i in _ItemsOLD)
                        {
                            if (!_ItemsCreate.Contains(i))
                                UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                            else
                            {
                                if (!i.Enabled)
                                    UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                                else
                                    UpdateItem(i, RTDState.Subscribed, i.Properties.Value, false);
                            }
                        }
                        TellExcelThereIsAnUpdate();

                    }
                    else
                    {
                        foreach (EItem i in _ItemsCreate)
                        {
                            if (!i.Enabled)
                            {
                                UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                            }
                            else
                            {
                                if (i.Properties.Value == null)
                                    UpdateItem(i, RTDState.Subscribed, "Waiting for first update", false);
                                else
                                    UpdateItem(i, RTDState.Subscribed, i.Properties.Value, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("16060703 - There was an error trying to subscribe to the items. Exception: " + ex.Message);
                foreach (EItem i in _ItemsCreate)
                {
                    UpdateItem(i, RTDState.FailedToSubscribe, "Failed to subscribe to item. Please look at the logfile: " + Debugging.LogTrace.sMainFilePath, false);
                }
            }
        }
    }

    /// <summary>
    /// Drains the whole request queue while holding oLiveItemsLock and takes the queue lock
    /// separately for each dequeue; since ConnectData never holds both, this live-then-queue order
    /// cannot deadlock. Each request is either flagged internal or passed to ReadQue, and a
    /// returned item without a subscription goes into both per-server dictionaries. Excel is
    /// notified once after the lock is released if a reused topic needs redrawing.
    /// </summary>
    private void CreateReferences(ref Dictionary<EServer, List<EItem>> _Servers, ref Dictionary<EServer, List<EItem>> _OLDServers)
    {
        bool bdo = true;
        bool bPushInternalItems = false;


        lock (oLiveItemsLock)
        {
            //lock the whole process to avoid any troubles
            do
            {
                ExcelItem _item = null;
                // Each dequeue holds the queue lock only briefly, so ConnectData can keep adding
                // requests that this same pass may pick up.
                lock (oQueItemsLock)
                {
                    if (_QueItems.Count() != 0)
                        _item = _QueItems.Dequeue();
                }

                if (_item != null)
                {
                    try
                    {
                        bool bConnectionStatus = false;

                        bool bItemHadNodeidAlready = false;
                        string sComputerFound = "";
                        string sServerFound = "";
                        string sItemPath = "";
                        string sItemArgument = "";
                        string sWriteValue = "";
                        int iUpdateRate = -1;
                        string uniqueID = GetUniqueID(_item.sArgument, ref sItemArgument, ref iUpdateRate, ref sWriteValue, ref bItemHadNodeidAlready, out sComputerFound, out sServerFound, out sItemPath);

                        if (sItemArgument == "connectionstatus")
                        {
                            // Every topic under the shared 'connectionstatus' id is flagged
                            // internal, which makes RefreshData send it on every refresh.
                            foreach (var items in m_ItemsIndex[uniqueID])
                            {
                                m_LiveItems[items].bInternalItem = true;
                            }
                        }
                        else
                        {
                            bool bpush;
                            var item = ReadQue(_item, out bpush);

                            if (bpush)
                                bPushInternalItems = true;

                            // ReadQue returns null for items that are already subscribed, so only
                            // new items are grouped for subscription.
                            if (item != null && item.Subscription == null)
                            {
                                if (_Servers.ContainsKey(item.Server))
                                {
                                    _Servers[item.Server].Add(item);
                                }
                                else
                                {
                                    _Servers.Add(item.Server, new List<EItem>() { item });
                                }

                                if (_OLDServers.ContainsKey(item.Server))
                                {
                                    _OLDServers[item.Server].Add(item);
                                }
                                else
                                {
                                    _OLDServers.Add(item.Server, new List<EItem>() { item });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("18092402 - There was a problem in Reading Que. Exception: " + ex.Message);
                    }

                }
                else
                    bdo = false;
            } while (bdo);
        }

        if (bPushInternalItems)
            TellExcelThereIsAnUpdate();

        // Sorting by browse path gives each server its items in a predictable order, and both
        // dictionaries are sorted the same way.
        foreach (var key in _Servers.ToList())
        {
            _Servers[key.Key] = _Servers[key.Key].OrderBy(t => t.BrowsePath).ToList();
        }
        foreach (var key in _OLDServers.ToList())
        {
            _OLDServers[key.Key] = _OLDServers[key.Key].OrderBy(t => t.BrowsePath).ToList();
        }

    }


    /// <summary>
    /// Checking the current qued items that have been brought in from Excel.
    /// </summary>
    private EItem ReadQue(ExcelItem _item, out bool bChangesToPush)
    {
        EItem item = null;
        bChangesToPush = false;

        try
        {
            var strings = _item.sArgument;
            bool bFoundServer = false;
            bool bwasnodeid = false;
            string sComputer = "", sServer = "", sItemPath= "";
            string sItemArgument = "";
            string sWriteValue = "";
            int iUpdateRate = -1;
            string uniqueID = GetUniqueID(_item.sArgument, ref sItemArgument, ref iUpdateRate, ref sWriteValue, ref bwasnodeid, out sComputer, out sServer, out sItemPath);

            LogTrace.WriteInfo("20031601 - Read Item - " + uniqueID);

            bool bsubscribedalready = false;

            // An existing non-null item for the id means another topic already created it. A null
            // entry is the one ConnectData registered and leads to creation below.
            try
            {
                if (m_Items.ContainsKey(uniqueID))
                {
                    item = m_Items[uniqueID];

                    if(item !=null)
                        bsubscribedalready = true;
                    
                }
            }
            catch (Exception)
            {
                LogTrace.WriteInfo("The Item had a problem checking if it is already been subscribed: " + sItemPath);
            }

            
            if (!bsubscribedalready)
            {
                // Computers are matched on browse path ignoring case. A new computer has network
                // monitoring switched off and is kept in m_Resources for later requests.
                var comp = m_Resources.FirstOrDefault(x => x.BrowsePath.ToLower() == sComputer.ToLower() && x is EComputer) as EComputer;
                if (comp == null)
                {
                    LogTrace.WriteInfo("creating the computer: " + sComputer);
                    comp = new EComputer(null, sComputer);
                    comp.AutoMonitorNetwork = false;
                    comp.StopMonitoring();
                    m_Resources.Add(comp);
                }

                //We want to create the items from the item list and server list directly off of the resource list.
                EServer serv = null;
                // Server text starting with 'opc.tcp' means UA; anything else is a DA ProgID. Text
                // shorter than seven characters makes Substring throw, and the outer catch logs it
                // and returns null.
                if (sServer.Substring(0, 7).ToLower() == "opc.tcp")
                {
                    LogTrace.WriteInfo("The server is UA: " + sServer);
                    serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == sServer && (x as EServer).Computer.BrowsePath == sComputer) as UAServer;
                    if (serv == null) serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == sServer && (x as EServer).Computer.BrowsePath == sComputer) as UAServer;

                    if (serv == null && sComputer.ToLower() == Environment.MachineName.ToLower())
                        serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url.ToLower() == sServer.ToLower().Replace(Environment.MachineName.ToLower(), "localhost") && (x as EServer).Computer.BrowsePath == sComputer) as UAServer;

                    if (serv == null && sComputer.ToLower() == Environment.MachineName.ToLower())
                        serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url.ToLower() == sServer.ToLower().Replace(Environment.MachineName.ToLower(), "127.0.0.1") && (x as EServer).Computer.BrowsePath == sComputer) as UAServer;

                    bFoundServer = true;

                    // Before a server is created every known resource is logged, so the log shows
                    // what the match was tried against.
                    if (serv == null)
                    {
                        foreach (var res in m_Resources)
                        {
                            if (res is UAServer)
                                LogTrace.WriteImportantInfo("23120401 - resource found: URL: " + (res as EServer).Url.ToString() + " " + "Computer: " + (res as EServer).Computer.BrowsePath.ToString());
                            else
                                LogTrace.WriteImportantInfo("23120402 - resource found: " + res.GetType().ToString() + " " + "Name: " + res.UserFriendlyName);
                        }

                        LogTrace.WriteInfo("Creating the UA server");
                        serv = CreateUAServer(comp, sServer);
                        if (!m_Resources.Contains(serv))
                        {
                            m_Resources.Add(serv);
                            LogTrace.WriteImportantInfo("23120403 serv: " + sServer + " comp: " + sComputer);
                            LogTrace.WriteImportantInfo("OPCTree_PropertyChanged hookup " + Environment.StackTrace.ToString());
                            // Removing the handler before adding it ensures a server never carries
                            // OPCTree_PropertyChanged twice.
                            serv.PropertyChanged -= OPCTree_PropertyChanged;
                            serv.PropertyChanged += OPCTree_PropertyChanged;
                        }
                    }
                }
                else
                {
                    // DA servers match on ProgID and the computer's browse path, then on the
                    // computer's friendly name.
                    serv = m_Resources.FirstOrDefault(x => x is OPCServer && (x as EServer).ProgID == sServer && (x as EServer).Computer.BrowsePath == sComputer) as OPCServer;
                    if (serv == null) serv = m_Resources.FirstOrDefault(x => x is OPCServer && (x as EServer).ProgID == sServer && (x as EServer).Computer.UserFriendlyName == sComputer) as OPCServer;
                    bFoundServer = false;
                    if (serv == null)
                    {
                        LogTrace.WriteInfo("Creating the UA server");
                        serv = CreateDAServer(comp, sServer);
                        if (serv == null)
                        {
                            LogTrace.WriteError("18092401 - There was a problem trying to create the server. Name " + sServer);
                            // Without a server no item can be made, and the topic keeps the entry
                            // ConnectData gave it.
                            return null;
                        }
                        if (!m_Resources.Contains(serv))
                        {
                            m_Resources.Add(serv);
                            LogTrace.WriteImportantInfo("OPCTree_PropertyChanged hookup " + Environment.StackTrace.ToString());
                            serv.PropertyChanged -= OPCTree_PropertyChanged;
                            serv.PropertyChanged += OPCTree_PropertyChanged;
                        }
                    }
                }

                // bFoundServer only selects the kind of item here: true for a UA server, false for
                // DA.
                if (bFoundServer)
                {
                    LogTrace.WriteInfo("Creating the UA item");
                    // UA and DA items receive the unique id as their Tag. UpdateItem finds an
                    // item's topics through that Tag.
                    item = CreateUAResource(serv as UAServer, sItemPath, bwasnodeid, uniqueID) as EItem;
                }
                else
                {
                    LogTrace.WriteInfo("Creating the DA item");
                    item = CreateDAResource(serv as OPCServer, sItemPath, uniqueID) as EItem;
                }

                // The topic normally exists already from ConnectData, so the else branch below
                // runs and replaces both the null item in m_Items and the RtdItem without an item.
                // The first branch only runs when the topic was removed in between.
                if (item != null)
                {
                    lock (oLiveItemsLock)
                    {
                        
                        var rtditem = new RtdItem();
                        rtditem.m_Item = item;
                        rtditem.sArgument = sItemArgument;
                        rtditem.sWriteValue = sWriteValue;
                        rtditem.sServer = sServer;
                        rtditem.sComputer = sComputer;
                        rtditem._State = RTDState.Connecting;
                        rtditem.iTopic = _item.iID;
                        rtditem.iUpdateRate = iUpdateRate;
                        // The item takes its rate from this formula. The rate is part of the
                        // unique id, so every topic sharing the item asks for the same rate.
                        item.Properties.UpdateRate = iUpdateRate;
                        rtditem.sUniqueItemID = uniqueID;

                        if (!m_LiveItems.ContainsKey(rtditem.iTopic))
                        {
                            m_LiveItems.Add(rtditem.iTopic, rtditem);

                            LogTrace.WriteInfo("19052299 - adding " + rtditem.iTopic + " " + rtditem.m_Item.BrowsePath + " " + rtditem.sServer);

                            if (!m_ItemsIndex.ContainsKey(uniqueID))
                            {
                                m_ItemsIndex.Add(uniqueID, new List<int>());
                                m_Items.Add(uniqueID, rtditem.m_Item);
                                m_ItemsLastDeleted.Add(uniqueID, DateTime.Now);
                            }

                            if (!m_ItemsIndex[uniqueID].Contains(rtditem.iTopic))
                            {
                                LogTrace.WriteInfo("19052291 - adding " + rtditem.iTopic + " " + uniqueID);
                                m_ItemsIndex[uniqueID].Add(rtditem.iTopic);
                            }
                            else
                            {
                                //This shouldn't happen because we are still using the topic ids
                                LogTrace.WriteError("18082212 - This should never happen as the topicIDs should be new. Item: " + sItemPath);
                            }
                        }
                        else
                        {
                            //re-intitate
                            m_Items[uniqueID] = rtditem.m_Item;
                            m_LiveItems[rtditem.iTopic] = rtditem;
                        }
                    }
                }
                else
                {
                    LogTrace.WriteError("15042988 - Could not find item in UA server.");
                }
            }
            else //Already connected
            {
                // Reuse path: the topic gets a Subscribed RtdItem pointing at the existing item,
                // the current value is pushed to all its topics, and null is returned so the item
                // is not subscribed a second time.
                LogTrace.WriteInfo("20031602 - The Item has already been subscribed: " + sItemPath);
                lock (oLiveItemsLock)
                {
                    var rtditem = new RtdItem();
                    rtditem.m_Item = item;
                    rtditem.sArgument = sItemArgument;
                    rtditem.sWriteValue = sWriteValue;
                    rtditem.sServer = sServer;
                    rtditem.sComputer = sComputer;
                    rtditem._State = RTDState.Subscribed;
                    rtditem.iTopic = _item.iID;
                    rtditem.iUpdateRate = iUpdateRate;
                    item.Properties.UpdateRate = iUpdateRate;
                    rtditem.sUniqueItemID = uniqueID;

                    if (!m_LiveItems.ContainsKey(rtditem.iTopic))
                    {
                        m_LiveItems.Add(rtditem.iTopic, rtditem);

                        if (!m_ItemsIndex.ContainsKey(uniqueID))
                        {
                            LogTrace.WriteError("19121701 - The list is out of sync.");
                        }

                        if (!m_ItemsIndex[uniqueID].Contains(rtditem.iTopic))
                        {
                            LogTrace.WriteInfo("19052254 - adding " + rtditem.iTopic + " " + uniqueID);
                            m_ItemsIndex[uniqueID].Add(rtditem.iTopic);
                        }
                        else
                        {
                            //This shouldn't happen because we are still using the topic ids
                            LogTrace.WriteError("18082212 - This should never happen as the topicIDs should be new. Item: " + sItemPath);
                        }
                    }
                    else
                    {
                        //re-intitate
                        m_Items[uniqueID] = rtditem.m_Item;
                        m_LiveItems[rtditem.iTopic] = rtditem;
                        // Re-applies the item's current value to every topic on it so the replaced
                        // topic has something to show at once.
                        UpdateItem(rtditem.m_Item, RTDState.Subscribed, rtditem.m_Item.Properties.Value, false);

                        bChangesToPush = true;
                    }
                }

                // Returning null tells CreateReferences there is nothing new to subscribe.
                item = null;
            }
        }
        catch (Exception ex)
        {
            LogTrace.WriteError("There was an error in connectdata. Error code - 2013081213 -  Exception: " + ex.Message);
        }

        return item;
    }

    /// <summary>
    /// Applies a state and a message to every topic of an item, touching only topics whose RtdItem
    /// points at this very item object, so topics still waiting for their item are skipped. Topics
    /// in DemoPeriod are never changed. The message is also stored as the item's value, so status
    /// text and fresh values both travel through Properties.Value; null is recorded as the text
    /// 'null'.
    /// </summary>
    private void UpdateItem(EItem _item, RTDState _currentstate, object sMessage, bool bSendToExcel)
    {
        lock (oLiveItemsLock)
        {
            // The item's Tag must still be a key of m_ItemsIndex, or this lookup throws.
            var allitems = m_ItemsIndex[_item.Tag.ToString()];

            foreach (var item in allitems)
            {
                RtdItem ritem = m_LiveItems[item];
                if (_item == ritem.m_Item)
                {
                    if (ritem._State != RTDState.DemoPeriod)
                    {
                        ritem._State = _currentstate;
                        ritem.m_Item.Properties.Value = sMessage;
                        ritem.sMessage = sMessage == null ? "null" : sMessage.ToString();
                        ritem.bChanged = true;
                    }
                }
            }
        }


        // Callers usually pass false and notify once after updating many items.
        if (bSendToExcel)
            TellExcelThereIsAnUpdate();

    }

    #endregion

    #region Disconnect Que
    //called by excel when the current connection is no longer active. 
    public void DisconnectData(int topicId)
    {

        // Excel's disconnect only removes the topic from m_LiveTopics and stamps its id. The live
        // item stays until GarbageCollect sees the topic is gone, so no removal work happens on
        // Excel's calling thread.
        lock (oLiveItemsLock)
        {
            m_LiveTopics.Remove(topicId);

            if (m_LiveItems.ContainsKey(topicId))
            {
                if (m_ItemsLastDeleted.ContainsKey(m_LiveItems[topicId].sUniqueItemID))
                {
                    m_ItemsLastDeleted[m_LiveItems[topicId].sUniqueItemID] = DateTime.Now;
                }
                else
                {
                    LogTrace.WriteError("20031102 - m_livesitems should have the unique id");
                }
            }
            else
            {
                LogTrace.WriteError("20031101 - m_livesitems should have the topic id");
            }
        }

    }

    /// <summary>
    /// Removes the given topics, with their cycle and index references, from the live items.
    /// </summary>
    public void RemoveDataFromRTDServer(List<int> ItemsToRemove)
    {
        // GarbageCollect calls this while holding oLiveItemsLock; the method takes no lock of its
        // own.
        try
        {
            bool bRemoved = false;

            foreach (int item in ItemsToRemove)
            {
                if (!m_LiveItems.ContainsKey(item))
                {
                    LogTrace.WriteError("20030904 - There was an error as the topic ID should be found here in removing.");
                }
                else
                {
                    RtdItem liveItem = m_LiveItems[item];

                    //Removing cycle references
                    if (liveItem.CycleInformation != null)
                    {
                        // The cycle key must be rebuilt exactly as GetValueFromRTDItem built it:
                        // browse path, 'Cycle', the index, then either 'Array' with the array
                        // index or the timestamp and quality flags. For example, 'PathA' at cycle
                        // index 2 gives 'PathACycle2FalseFalse', or 'PathACycle2Array3' for an
                        // array element.
                        System.Timers.Timer _Timer = CycleIndex[liveItem.iUpdateRate].UpdateTimer;
                        string sCycleKey;
                        if (liveItem.bArray)
                            sCycleKey = liveItem.m_Item.BrowsePath + "Cycle" + liveItem.CycleIndex + "Array" + liveItem.ArrayIndex;
                        else
                            sCycleKey = liveItem.m_Item.BrowsePath + "Cycle" + liveItem.CycleIndex + liveItem.bTimeStamp.ToString() + liveItem.bQuality.ToString();

                        // CycleTimers and CycleIndex hold the same bucket for this rate, so both
                        // removals act on one dictionary.
                        CycleTimers[_Timer].CycleItems.Remove(sCycleKey);
                        CycleIndex[liveItem.iUpdateRate].CycleItems.Remove(sCycleKey);

                        if (!m_ItemCycleMax.ContainsKey(liveItem.m_Item.BrowsePath))
                        {
                            LogTrace.WriteError("19071501 - Excel error, Cycle max was not found.");
                        }
                        else
                        {
                            // List.Remove drops only one occurrence of this index, so another
                            // topic asking for the same cycle keeps the history long enough.
                            m_ItemCycleMax[liveItem.m_Item.BrowsePath].Remove(liveItem.CycleIndex);
                            if (m_ItemCycleMax[liveItem.m_Item.BrowsePath].Count() == 0)
                            {
                                m_ItemCycleMax.Remove(liveItem.m_Item.BrowsePath);
                            }
                        }

                        // When a rate has no cycle items left, its timer is stopped, removed from
                        // both maps and disposed; a later cycle formula at that rate creates a new
                        // one.
                        if (CycleTimers[_Timer].CycleItems.Count() == 0)
                        {
                            _Timer.Enabled = false;
                            CycleTimers.Remove(_Timer);
                            CycleIndex.Remove(liveItem.iUpdateRate);
                            _Timer.Dispose();
                        }
                    }

                    //Removing index by UniqueID
                    string uniqueID = liveItem.sUniqueItemID;
                    // Removing the topic from its id's list may leave the list empty, which is
                    // what GarbageCollect looks for.
                    if (!m_ItemsIndex.ContainsKey(uniqueID))
                        LogTrace.WriteError("18082402 This should not happen since the main list should be insync with the index.");
                    else
                    {
                        if (m_ItemsIndex[uniqueID].Contains(item))
                        {
                            bool sda = m_ItemsIndex[uniqueID].Remove(item);
                            LogTrace.WriteInfo("20030944 - " + item + " " + sda + " " + (m_ItemsIndex[uniqueID].Count()) + " " + uniqueID);
                            bRemoved = true;
                        }
                        else
                            LogTrace.WriteError("18082403 This should not happen since the main list should be insync with the index.");
                    }

                    //removing item by TopicID
                    LogTrace.WriteInfo("19121655 - Removing item: " + item);
                    // The topic disappears from RefreshData's view only here, after its cycle and
                    // index entries are gone.
                    m_LiveItems.Remove(item);
                }

                if (!bRemoved)
                {
                    LogTrace.WriteError("20010950 - There was an error trying to remove the topcid reference to the item.");
                }
            }
        }
        catch (Exception ex)
        {
            LogTrace.WriteError("2013081216 - Caught an error in DisconnectData(). Exception: " + ex.Message);
        }
    }

    #endregion

    /// <summary>
    /// Removes the items no longer used by Excel and unsubscribes them from their servers.
    /// </summary>
    private void GarbageCollect()
    {
        Dictionary<EServer, List<EItem>> ItemstoRemove; 
        // Every half second, topics Excel has disconnected are removed. Any unique id with no
        // topics whose last disconnect is at least ten seconds old is then dropped from the three
        // id maps, and its item, if one was created, is grouped by server for unsubscribing. A
        // topic for the same id arriving within those ten seconds refills the list, so the item
        // and its subscription are reused instead.
        do
        {
            ItemstoRemove = new Dictionary<EServer, List<EItem>>();
            List<string> indexlist = new List<string>();
            List<int> topicids = new List<int>();
            //remove all the items not being used.
            lock (oLiveItemsLock)
            {
                // Live items whose topic id is no longer in m_LiveTopics are the ones
                // DisconnectData has released.
                var HangingTopics = m_LiveItems.Keys.Except(m_LiveTopics.Keys);
                topicids = HangingTopics.ToList();
                RemoveDataFromRTDServer(topicids);

                foreach (var index in m_ItemsIndex)
                {
                    if (index.Value.Count() == 0)
                    {
                        // For example, a last topic disconnected at 12:00:00 is dropped on the
                        // first pass at or after 12:00:10.
                        if (DateTime.Now - m_ItemsLastDeleted[index.Key] >= new TimeSpan(0, 0, 10))
                        {
                            // A null entry means the item was never created, so only the map
                            // entries need removing.
                            var item = m_Items[index.Key] as EItem;

                            if (item != null)
                            {
                                if (!ItemstoRemove.ContainsKey(item.Server))
                                    ItemstoRemove.Add(item.Server, new List<EItem>());
                                ItemstoRemove[item.Server].Add(item);
                            }

                            indexlist.Add(index.Key);
                        }
                    }
                }

                //Remove every from the index list
                foreach (string key in indexlist)
                {
                    m_ItemsIndex.Remove(key);
                    m_Items.Remove(key);
                    m_ItemsLastDeleted.Remove(key);
                }
            }
            // Unsubscribing runs on its own thread after the lock is released, so slow server
            // calls do not hold up Excel calls that need the lock. A thread is started on every
            // pass, even when there is nothing to remove.
            Thread Threadremove = new Thread(() => UnsubscribeItems(ItemstoRemove));
            Threadremove.IsBackground = true;
            Threadremove.Start();

            System.Threading.Thread.Sleep(500);
            
        } while (bRunning);

    }

    private void UnsubscribeItems(Dictionary<EServer, List<EItem>> ItemstoRemove)
    {
        // Each server receives one unsubscribe call covering all of its unused items.
        foreach (var item in ItemstoRemove)
        {
            item.Key.UnSubscribeToItems(item.Value, true);
        }
    }

    /// <summary>
    /// function thats called by excel to get the most current values for all the requested items.
    /// </summary>
    /// <param name="topicCount"></param>
    /// <returns></returns>
    public System.Array RefreshData(ref int topicCount)
    {
        // While a disconnection is being hidden, Excel gets the previous array again and
        // topicCount is left as passed in.
        if (bHidingUpdates)
        {
            return LastDataSent;
        }
        object[,] retdata = null;

        try
        {
            int itemcount = 0;
            lock (oLiveItemsLock)
            {
                //Count the number of items that have been changed.
                itemcount = 0;
                // The count must use the same test GetValueFromRTDItem uses to write a column,
                // changed or internal; otherwise the array would be too small or keep empty
                // columns.
                foreach (var item in m_LiveItems)
                {
                    if (item.Value.bChanged || item.Value.bInternalItem)
                        itemcount++;
                }

                // Row 0 holds topic ids and row 1 values, one column per topic sent, which is the
                // shape Excel expects from RefreshData.
                retdata = new object[2, itemcount];

                //put the data as objects into one array
                int i = 0;
                foreach (var item in m_LiveItems)
                {
                    // GetValueFromRTDItem fills column i and advances it only for the topics it
                    // sends.
                    GetValueFromRTDItem(item, ref i, ref retdata);                       
                }
            }

            topicCount = itemcount;
        }
        catch (Exception)
        {

        }

        // An exception leaves retdata partly filled or null and topicCount unchanged; whatever was
        // built is still remembered and returned.
        LastDataSent = retdata;

        return retdata;
    }

    /// <summary>
    /// Fills one column for a topic. Internal topics are computed from the matching UA server and
    /// sent every time, since their changed flag is never cleared. Other topics are written only
    /// when changed: with only values shown the value is formatted whatever the state; otherwise
    /// the state picks a status text and only Subscribed formats the value. The argument is parsed
    /// on first use and its meaning stored in the topic's flags, so later refreshes take the
    /// shorter flag branches.
    /// </summary>
    private void GetValueFromRTDItem(KeyValuePair<int, RtdItem> item, ref int index, ref object[,] data)
    {
        if (item.Value.bInternalItem)
        {
            data[0, index] = item.Value.iTopic;

            switch (item.Value.sArgument)
            {
                // True only when the UA server for the topic's URL and computer exists and is
                // connected.
                case "connectionstatus":
                    {
                        var serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == item.Value.sServer && (x as EServer).Computer.BrowsePath == item.Value.sComputer) as UAServer;
                        if(serv == null)
                            data[1, index] = false;
                        else
                        {
                            if (serv.Connected)
                                data[1, index] = true;
                            else
                                data[1, index] = false;
                        }
                    }
                    break;

                // Number of subscriptions on that server, or 0 when no server matches.
                case "subscriptioncount":
                    {
                        var serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == item.Value.sServer && (x as EServer).Computer.BrowsePath == item.Value.sComputer) as UAServer;
                        if (serv != null)
                            data[1, index] = serv.Subscriptions.Count();
                        else
                            data[1, index] = 0;
                    }
                    break;
                // The cell receives an empty string when the server exists and 0 when it does not.
                case "subscriptionnames":
                    {
                        var serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == item.Value.sServer && (x as EServer).Computer.BrowsePath == item.Value.sComputer) as UAServer;
                        if (serv != null)
                        {
                            string sresults = "";
                            foreach (var sub in serv.Subscriptions.Values)
                            {
                                sresults += sub.Name + ",";
                            }
                            data[1, index] = "";
                        }
                        else
                            data[1, index] = 0;
                    }
                    break;

                // Sum of item counts over all of the server's subscriptions; subscriptions holding
                // 3 and 5 items give 8.
                case "itemcount":
                    {
                        var serv = m_Resources.FirstOrDefault(x => x is UAServer && (x as EServer).Url == item.Value.sServer && (x as EServer).Computer.BrowsePath == item.Value.sComputer) as UAServer;

                        if (serv != null)
                        {
                            int ic = 0;
                            foreach (var sub in serv.Subscriptions.Values)
                            {
                                ic += sub.Items.Count;
                            }
                            data[1, index] = ic;
                        }
                        else
                            data[1, index] = 0;
                    }
                    break;

                default:
                    break;
            }
                            
            // Internal topics advance the column but keep bChanged, matching the counting rule in
            // RefreshData.
            index++;
            return;
        }

        //Set the topic id as both an object and an int
        if (item.Value.bChanged)
        {
            data[0, index] = item.Value.iTopic;


            if(bShowOnlyValue)
            {
                // Cycle with array: element ArrayIndex of the history entry CycleIndex steps back,
                // where entry 0 is the newest sample. An index past the history length or past the
                // array's end gives an empty string.
                if(item.Value.CycleInformation != null && item.Value.bArray)
                {
                    if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                    {
                        int sr = 0;
                        if (item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable != null)
                        {
                            var array = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable;
                            bool bFound = false;
                            foreach (var i in array)
                            {
                                if (sr == item.Value.ArrayIndex)
                                {
                                    bFound = true;
                                    data[1, index] = i;
                                    break;
                                }
                                sr++;
                            }
                            if (!bFound)
                            {
                                data[1, index] = "";
                            }
                        }
                        else
                        {
                            data[1, index] = "";
                        }
                    }
                    else
                    {
                        data[1, index] = "";
                    }
                }
                else if(item.Value.CycleInformation != null)
                {
                    // Cycle without array: the stored flags choose timestamp, time text, date
                    // text, quality, quality text, id, name, data type or description of that
                    // history entry, in that order of priority, falling back to its value.
                    if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                    {

                        if (item.Value.bTimeStamp)
                            data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp;
                        else if (item.Value.bTimeText)
                            data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("hh:mm tt");
                        else if (item.Value.bDateText)
                            data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("yyyy-MM-dd");
                        else if (item.Value.bQuality)
                            data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality;
                        else if (item.Value.bQualityText)
                            data[1, index] = new StatusCode(item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality).ToString();
                        else if (item.Value.bID)
                            data[1, index] = item.Value.CycleInformation._Item.GetItemIdentifier();
                        else if (item.Value.bName)
                            data[1, index] = item.Value.CycleInformation._Item.UserFriendlyName;
                        else if (item.Value.bDataType)
                            data[1, index] = item.Value.CycleInformation._Item.Properties.DataType.ToString();
                        else if (item.Value.bDescription)
                            data[1, index] = item.Value.CycleInformation._Item.Properties.Description;
                        else
                            data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value;
                    }
                    else
                    {
                        data[1, index] = "";
                    }
                }
                else if (item.Value.bArray)
                {
                    // Array element by zero-based position in the enumeration, so index 2 of
                    // {10,20,30} gives 30. An out-of-range index or a value that cannot be
                    // enumerated gives an empty string.
                    int sr = 0;
                    if (item.Value.m_Item.Properties.Value as IEnumerable != null)
                    {
                        var array = item.Value.m_Item.Properties.Value as IEnumerable;
                        bool bFound = false;
                        foreach (var i in array)
                        {
                            if(sr == item.Value.ArrayIndex)
                            {
                                bFound = true;
                                data[1, index] = i;
                                break;
                            }
                            sr++;
                        }
                        if (!bFound)
                        {
                            data[1, index] = "";
                        }
                    }
                    else
                    {
                        data[1, index] = "";
                    }
                }
                else if (item.Value.bMatrix)
                {
                    // Matrix element at the flat offset Y × row length + X, where the row length
                    // is Dimensions[0] when flipped and Dimensions[1] otherwise. For example,
                    // Dimensions {3,4} unflipped with X 1 and Y 2 gives 2 × 4 + 1 = 9. X must be
                    // below the row length so it cannot spill into the next row.
                    if (item.Value.bMatrixFlipped)
                    {
                        Matrix arrmat = item.Value.m_Item.Properties.Value as Matrix;
                        int iValue = item.Value.ArrayIndexY * arrmat.Dimensions[0] + item.Value.ArrayIndexX;
                        if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[0])
                            data[1, index] = arrmat.Elements.GetValue(iValue);
                        else
                            data[1, index] = "";
                    }
                    else
                    {
                        Matrix arrmat = item.Value.m_Item.Properties.Value as Matrix;
                        int iValue = item.Value.ArrayIndexY * arrmat.Dimensions[1] + item.Value.ArrayIndexX;
                        if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[1])
                            data[1, index] = arrmat.Elements.GetValue(iValue);
                        else
                            data[1, index] = "";
                    }
                }
                else if (item.Value.bTimeStamp)
                    data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToLocalTime();
                else if (item.Value.bQuality)
                {
                    data[1, index] = item.Value.m_Item.Properties.GetQuality();
                }
                else if (item.Value.bQualityText)
                    data[1, index] = item.Value.m_Item.Properties.StatusCode.ToString();
                else if (item.Value.bTimeText)
                    data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("hh:mm tt");
                else if (item.Value.bDateText)
                    data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("yyyy-MM-dd");
                else if (item.Value.bID)
                    data[1, index] = item.Value.m_Item.GetItemIdentifier();
                else if (item.Value.bName)
                    data[1, index] = item.Value.m_Item.UserFriendlyName;
                else if (item.Value.bDataType)
                    data[1, index] = item.Value.m_Item.Properties.DataType.ToString();
                else if (item.Value.bDescription)
                    data[1, index] = item.Value.m_Item.Properties.Description;
                else if (item.Value.sArgument != null && item.Value.sArgument.Trim() != "" && item.Value.sArgument.Trim().ToLower() != "value")
                {
                    // First refresh with an argument that is not empty and not just 'value': its
                    // comma-separated words, such as 'Timestamp' or 'Cycle(3)', are read into
                    // local flags.
                    string[] sparameters = item.Value.sArgument.Split(',');
                    bool btimestamp = false;
                    bool btimetext = false;
                    bool bdatetext = false;
                    bool bquality = false;
                    bool bqualitytext = false;
                    bool bnodeid = false;
                    bool bname = false;
                    bool bdescription = false;
                    bool bdatatype = false;
                    bool bvalue = false;
                    bool bindextype = false;
                    int arrayindex = 0;


                    foreach (var s in sparameters)
                    {                   
                        // A keyword sets its flag and moves to the next word; anything else falls
                        // through to the cycle and array checks below.
                        switch (s.ToLower().Trim())
                        {
                            case "timestamp":
                                btimestamp = true;
                                continue;
                            case "timetext":
                                btimetext = true;
                                continue;
                            case "datetext":
                                bdatetext = true;
                                continue;
                            case "quality":
                                bquality = true;
                                continue;
                            case "qualitytext":
                                bqualitytext = true;
                                continue;
                            case "nodeid":
                            case "broswepath":
                            case "id":
                            case "itemid":
                                bnodeid = true;
                                continue;
                            case "description":
                                bdescription = true;
                                continue;
                            case "name":
                            case "browsename":
                            case "displayname":
                                bname = true;
                                continue;
                            case "datatype":
                                bdatatype = true;
                                continue;
                            case "value":
                                continue;
                            default:
                                break;
                        }

                        // 'Cycle(n)' counts back from the newest sample starting at 1, so
                        // 'Cycle(3)' stores index 2, and zero or a negative number gives 0.
                        // TryParse writes straight into the topic, and unparsable text leaves it 0
                        // without setting the cycle flag.
                        if (s.ToLower().Contains("cycle("))
                        {
                            string[] r = s.Split('(');
                            if (Int32.TryParse(r[1].Remove(r[1].Length - 1, 1), out item.Value.CycleIndex))
                            {
                                if (item.Value.CycleIndex > 0)
                                    item.Value.CycleIndex--;
                                else
                                    item.Value.CycleIndex = 0;
                                bindextype = true;
                            }
                        }
                        else if (s.ToLower().Contains("array("))
                        {
                            // 'Array(n)' is one-based too: 'Array(4)' selects the fourth element
                            // and stores 3.
                            string[] r = s.Split('(');
                            if (Int32.TryParse(r[1].Remove(r[1].Length - 1, 1), out arrayindex))
                            {
                                if (arrayindex > 0)
                                    arrayindex--;
                                else
                                    arrayindex = 0;
                                bvalue = true;
                            }
                        }
                    }

                    //if there is a cycle, but not an array option
                    if (bindextype && !bvalue)
                    {
                        // A cycle formula joins the bucket for its update rate, creating a timer
                        // that ticks at that rate on first use; the bucket and timer are shared by
                        // every cycle formula at the same rate.
                        ExpertRTD.CycleData _CycleData;
                        if(CycleIndex.ContainsKey(item.Value.iUpdateRate))
                        {
                            _CycleData = CycleTimers[CycleIndex[item.Value.iUpdateRate].UpdateTimer];
                        }
                        else
                        {
                            System.Timers.Timer _Timer = new System.Timers.Timer(item.Value.iUpdateRate);
                            _CycleData = new ExpertRTD.CycleData(_Timer);
                            CycleTimers.Add(_Timer, _CycleData);
                            CycleIndex.Add(item.Value.iUpdateRate, _CycleData);
                            _Timer.Elapsed += UpdateTimer_Elapsed;
                            _Timer.Start();
                        }

                        // The key ties one history list to the item, the cycle index and the
                        // timestamp and quality flags. When the key already exists this topic gets
                        // an empty cell and no history, so its argument is parsed again on the
                        // next refresh.
                        if (!_CycleData.CycleItems.ContainsKey(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + btimestamp.ToString() + bquality.ToString()))
                        {
                            ExpertRTD.CycleItem _CycleItem = new ExpertRTD.CycleItem(item.Value.m_Item, item.Value, item.Value.CycleIndex);
                            _CycleData.CycleItems.Add(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + btimestamp.ToString() + bquality.ToString(), _CycleItem);

                            // The requested index is recorded so the timer keeps at least that
                            // many past samples for this item.
                            if (!m_ItemCycleMax.ContainsKey(item.Value.m_Item.BrowsePath))
                            {
                                m_ItemCycleMax.Add(item.Value.m_Item.BrowsePath, new List<int>() { item.Value.CycleIndex });
                            }
                            else
                            {
                                m_ItemCycleMax[item.Value.m_Item.BrowsePath].Add(item.Value.CycleIndex);
                            }
                         
                            item.Value.CycleInformation = _CycleItem;
                            item.Value.bTimeStamp = btimestamp;
                            item.Value.bDateText = bdatetext;
                            item.Value.bTimeText = btimetext;
                            item.Value.bQuality = bquality;
                            item.Value.bQualityText = bqualitytext;
                            item.Value.bDescription = bdescription;

                            // A new history holds only the sample taken at creation, so only index
                            // 0 has a value at first; deeper cycles stay empty until enough ticks
                            // have passed.
                            if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                            {
                                if (item.Value.bTimeStamp)
                                    data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp;
                                else if (item.Value.bTimeText)
                                    data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("hh:mm tt");
                                else if (item.Value.bDateText)
                                    data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("yyyy-MM-dd");
                                else if (item.Value.bQuality)
                                    data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality;
                                else if (item.Value.bQualityText)
                                    data[1, index] = new StatusCode(item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality).ToString();
                                else if (item.Value.bID)
                                    data[1, index] = item.Value.CycleInformation._Item.GetItemIdentifier();
                                else if (item.Value.bName)
                                    data[1, index] = item.Value.CycleInformation._Item.UserFriendlyName;
                                else if (item.Value.bDataType)
                                    data[1, index] = item.Value.CycleInformation._Item.Properties.DataType.ToString();
                                else if (item.Value.bDescription)
                                    data[1, index] = item.Value.CycleInformation._Item.Properties.Description;
                                else
                                    data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value;
                            }
                            else
                            {
                                data[1, index] = "";
                            }

                        }
                        else
                        {
                            data[1, index] = "";

                        }
                    }
                    else if (!bindextype && bvalue)
                    {
                        // Array without cycle stores the index and the array flag, then reads the
                        // element from the current value.
                        int sr = 0;
                        item.Value.ArrayIndex = arrayindex;
                        item.Value.bArray = true;
                        if (item.Value.m_Item.Properties.Value as IEnumerable != null)
                        {
                            var array = item.Value.m_Item.Properties.Value as IEnumerable;
                            bool bFound = false;
                            foreach (var i in array)
                            {
                                if (sr == arrayindex)
                                {
                                    bFound = true;
                                    data[1, index] = i;
                                    break;
                                }
                                sr++;
                            }
                            if (!bFound)
                            {
                                data[1, index] = "";
                            }
                        }
                        else
                        {
                            data[1, index] = "";
                        }
                    }
                    else if (bindextype && bvalue) 
                    {
                        // Cycle with array uses the same bucket logic, keyed by 'Array' and the
                        // index instead of the flags.
                        ExpertRTD.CycleData _CycleData;
                        if (CycleIndex.ContainsKey(item.Value.iUpdateRate))
                        {
                            _CycleData = CycleTimers[CycleIndex[item.Value.iUpdateRate].UpdateTimer];
                        }
                        else
                        {
                            System.Timers.Timer _Timer = new System.Timers.Timer(item.Value.iUpdateRate);
                            _CycleData = new ExpertRTD.CycleData(_Timer);
                            CycleTimers.Add(_Timer, _CycleData);
                            CycleIndex.Add(item.Value.iUpdateRate, _CycleData);
                            _Timer.Elapsed += UpdateTimer_Elapsed;
                            _Timer.Start();
                        }

                        if (!_CycleData.CycleItems.ContainsKey(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + "Array" + arrayindex))
                        {
                            ExpertRTD.CycleItem _CycleItem = new ExpertRTD.CycleItem(item.Value.m_Item, item.Value, item.Value.CycleIndex);
                            _CycleData.CycleItems.Add(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + "Array" + arrayindex, _CycleItem);

                            if (!m_ItemCycleMax.ContainsKey(item.Value.m_Item.BrowsePath))
                            {
                                m_ItemCycleMax.Add(item.Value.m_Item.BrowsePath, new List<int>() { item.Value.CycleIndex });
                            }
                            else
                            {
                                m_ItemCycleMax[item.Value.m_Item.BrowsePath].Add(item.Value.CycleIndex);
                            }

                            item.Value.CycleInformation = _CycleItem;
                            item.Value.ArrayIndex = arrayindex;
                            item.Value.bArray = true;

                            if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                            {
                                int sr = 0;
                                if (item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable != null)
                                {
                                    var array = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable;
                                    bool bFound = false;
                                    foreach (var i in array)
                                    {
                                        if (sr == item.Value.ArrayIndex)
                                        {
                                            bFound = true;
                                            data[1, index] = i;
                                            break;
                                        }
                                        sr++;
                                    }
                                    if (!bFound)
                                    {
                                        data[1, index] = "";
                                    }
                                }
                                else
                                {
                                    data[1, index] = "";
                                }
                            }
                            else
                            {
                                data[1, index] = "";
                            }


                        }
                        else
                        {
                            data[1, index] = "";
                        }


                    }
                    else if (btimestamp || bquality)
                    {
                        // Single-attribute choices are stored on the topic so later refreshes skip
                        // parsing. Within each pair the first word wins, so 'Timestamp,Quality'
                        // shows only the timestamp.
                        if (btimestamp)
                        {
                            item.Value.bTimeStamp = true;
                            data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToLocalTime();
                        }
                        else if (bquality)
                        {
                            item.Value.bQuality = true;
                            data[1, index] = item.Value.m_Item.Properties.GetQuality();
                        }

                    }
                    else if (btimetext || bdatetext)
                    {
                        if (btimetext)
                        {
                            item.Value.bTimeText = true;
                            data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("hh:mm tt");
                        }
                        else if (bdatetext)
                        {
                            item.Value.bDateText = true;
                            data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("yyyy-MM-dd");
                        }
                    }
                    else if (bname || bqualitytext)
                    {

                        if (bqualitytext)
                        {
                            item.Value.bQualityText = true;
                            data[1, index] = item.Value.m_Item.Properties.StatusCode.ToString();
                        }
                        else if (bname)
                        {
                            item.Value.bName = true;
                            data[1, index] = item.Value.m_Item.UserFriendlyName;
                        }
                    }
                    else if (bnodeid || bdatatype)
                    {

                        if (bnodeid)
                        {
                            item.Value.bID = true;
                            data[1, index] = item.Value.m_Item.GetItemIdentifier();
                        }
                        else if (bdatatype)
                        {
                            item.Value.bDataType = true;
                            data[1, index] = item.Value.m_Item.Properties.DataType.ToString();
                        }
                    }
                    else if (bdescription)
                    {
                        item.Value.bDescription = true;
                        data[1, index] = item.Value.m_Item.Properties.Description;
                    }
                    else
                    {
                        // An argument whose words set no option gives an empty string.
                        data[1, index] = "";
                    }
                }
                else
                {
                    // Plain value: null passes through, a non-string enumerable becomes
                    // comma-joined text such as '1,2,3', empty text passes through, a float is
                    // re-parsed as a double from its text, localized text becomes its string, and
                    // anything else is sent as it is.
                    if (item.Value.m_Item.Properties.Value == null)
                    {
                        data[1, index] = item.Value.m_Item.Properties.Value;
                    }
                    else if (item.Value.m_Item.Properties.Value is IEnumerable && item.Value.m_Item.Properties.Value.GetType() != typeof(string))
                    {
                        IEnumerable array = item.Value.m_Item.Properties.Value as IEnumerable;
                        string sv = "";
                        foreach (var i in array)
                        {
                            sv += i.ToString() + ",";
                        }
                        // A single element '5' leaves '5,' of length 2 and becomes '5'; an empty
                        // enumeration leaves '' and sends an empty string.
                        if (sv.Length >= 2)
                        {
                            sv = sv.Remove(sv.Length - 1, 1);
                            data[1, index] = sv;
                        }
                        else
                        {
                            data[1, index] = "";
                        }
                    }
                    else if (item.Value.m_Item.Properties.Value.ToString() == "")
                    {
                        data[1, index] = item.Value.m_Item.Properties.Value;
                    }
                    else
                    {
                        if (item.Value.m_Item.Properties.DataType == typeof(float))
                        {
                            try
                            {
                                // double.Parse reads the text with the current culture; if it
                                // fails, the original value is sent.
                                data[1, index] = double.Parse(item.Value.m_Item.Properties.Value.ToString());
                            }
                            catch (Exception)
                            {
                                data[1, index] = item.Value.m_Item.Properties.Value;
                            }
                        }
                        else if (item.Value.m_Item.Properties.DataType == typeof(LocalizedText))
                            data[1, index] = item.Value.m_Item.Properties.Value.ToString();
                        else
                            data[1, index] = item.Value.m_Item.Properties.Value;
                    }
                }
            }
            else
            {
                // Without the value-only option, each state other than Subscribed shows a fixed
                // status text or the message stored by UpdateItem.
                switch (item.Value._State)
                {
                    case RTDState.Reconnecting:
                        data[1, index] = item.Value.sMessage;
                        break;

                    case RTDState.DemoPeriod:
                        data[1, index] = item.Value.sMessage;
                        break;

                    case RTDState.Connecting:
                        data[1, index] = InitialMessage;
                        break;

                    case RTDState.LostConnection:
                        data[1, index] = "Lost connection with " + item.Value.m_Item.Server.UserFriendlyName;
                        break;

                    case RTDState.FailedConnecting:
                        data[1, index] = "Failed to connect to " + item.Value.m_Item.Server.UserFriendlyName;
                        break;
                    case RTDState.FinishedConnecting:
                        data[1, index] = "Successfully connected to " + item.Value.m_Item.Server.UserFriendlyName;
                        break;

                    case RTDState.Subscribing:
                        LogTrace.WriteInfo("19053001- adding " + item.Value.iTopic + " " + item.Value.m_Item.BrowsePath + " " + item.Value.sServer);
                        data[1, index] = "Attempting to subscribe to item...";
                        break;

                    case RTDState.FailedToSubscribe:
                        data[1, index] = "There was a problem subscribing " + item.Value.m_Item.UserFriendlyName + ". Please look at the logfile: " + Debugging.LogTrace.sMainFilePath;
                        break;

                    case RTDState.FailedToCreateItem:
                        data[1, index] = "There was a problem creating " + item.Value.m_Item.UserFriendlyName + ". Please look at the logfile: " + Debugging.LogTrace.sMainFilePath;
                        break;

                    case RTDState.Subscribed:
                        // A subscribed topic whose server has dropped shows a lost-connection text
                        // instead of a stale value.
                        if (!item.Value.m_Item.Server.Connected)
                        {
                            data[1, index] = "Lost connection with " + item.Value.m_Item.Server.UserFriendlyName;
                        }
                        else
                        {
                            // These branches follow the value-only ones, but several failures
                            // report a text such as 'Value is not an array' instead of leaving the
                            // cell empty.
                            if (item.Value.CycleInformation != null && item.Value.bArray)
                            {
                                if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                                {
                                    int sr = 0;
                                    if (item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable != null)
                                    {
                                        var array = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable;
                                        bool bFound = false;
                                        foreach (var i in array)
                                        {
                                            if(sr == item.Value.ArrayIndex)
                                            {
                                                bFound = true;
                                                data[1, index] = i;
                                                break;
                                            }
                                            sr++;
                                        }
                                        if (!bFound)
                                        {
                                            data[1, index] = "";
                                        }
                                    }
                                    else
                                    {
                                        data[1, index] = "Value is not an array";
                                    }
                                }
                                else
                                {
                                    data[1, index] = "";
                                }
                            }
                            else if (item.Value.CycleInformation != null)
                            {
                                // Only the timestamp and quality flags are honoured for cycle
                                // history here; any other flag falls back to the sampled value.
                                if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                                {
                                    if (item.Value.bTimeStamp)
                                        data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp;
                                    else if (item.Value.bQuality)
                                        data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality;
                                    else data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value;
                                }
                                else
                                {
                                    data[1, index] = "";
                                }
                            }
                            else if (item.Value.bArray)
                            {
                                int sr = 0;
                                if (item.Value.m_Item.Properties.Value as IEnumerable != null)
                                {
                                    var array = item.Value.m_Item.Properties.Value as IEnumerable;
                                    bool bFound = false;
                                    foreach (var i in array)
                                    {
                                        if (sr == item.Value.ArrayIndex)
                                        {
                                            bFound = true;
                                            data[1, index] = i;
                                            break;
                                        }
                                        sr++;
                                    }
                                    if (!bFound)
                                    {
                                        data[1, index] = "";
                                    }
                                }
                                else
                                {
                                    data[1, index] = "Value is not an array";
                                }
                            }
                            else if (item.Value.bMatrix)
                            {
                                // Here the unflipped layout uses Dimensions[0] as the row length
                                // and the flipped one uses Dimensions[1]. For example, Dimensions
                                // {3,4} unflipped with X 1 and Y 2 gives 2 × 3 + 1 = 7.
                                if (!item.Value.bMatrixFlipped)
                                {
                                    Matrix arrmat = item.Value.m_Item.Properties.Value as Matrix;
                                    int iValue = item.Value.ArrayIndexY * arrmat.Dimensions[0] + item.Value.ArrayIndexX;
                                    if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[0])
                                        data[1, index] = arrmat.Elements.GetValue(iValue);
                                    else
                                        data[1, index] = "Value is outside the bounds of the array";
                                }
                                else
                                {
                                    Matrix arrmat = item.Value.m_Item.Properties.Value as Matrix;
                                    int iValue = item.Value.ArrayIndexY * arrmat.Dimensions[1] + item.Value.ArrayIndexX;
                                    if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[1])
                                        data[1, index] = arrmat.Elements.GetValue(iValue);
                                    else
                                        data[1, index] = "Value is outside the bounds of the array";
                                }
                            }
                            else if (item.Value.bTimeStamp)
                                data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToLocalTime();
                            else if (item.Value.bTimeText)
                                data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("hh:mm tt");
                            else if (item.Value.bDateText)
                                data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("yyyy-MM-dd");
                            else if (item.Value.bQuality)
                            {
                                data[1, index] = item.Value.m_Item.Properties.GetQuality();
                            }
                            else if (item.Value.bQualityText)
                                data[1, index] = item.Value.m_Item.Properties.StatusCode.ToString();
                            else if (item.Value.bID)
                                data[1, index] = item.Value.m_Item.GetItemIdentifier();
                            else if (item.Value.bName)
                                data[1, index] = item.Value.m_Item.UserFriendlyName;
                            else if (item.Value.bDataType)
                                data[1, index] = item.Value.m_Item.Properties.DataType.ToString();
                            else if (item.Value.bDescription)
                                data[1, index] = item.Value.m_Item.Properties.Description;
                            else if (item.Value.sArgument != null && item.Value.sArgument.Trim() != "" && item.Value.sArgument.Trim().ToLower() != "value")
                            {
                                // The same word parsing as in the value-only branch, extended with
                                // two-dimensional indexes and options for zero-based indexes and a
                                // flipped layout.
                                string[] sparameters = item.Value.sArgument.Split(',');
                                bool btimestamp = false;
                                bool btimetext = false;
                                bool bdatetext = false;
                                bool bquality = false;
                                bool bqualitytext = false;
                                bool bnodeid = false;
                                bool bname = false;
                                bool bdescription = false;
                                bool bdatatype = false;
                                bool bindextype = false;
                                bool barraytype = false;
                                bool bmatrixtype = false;
                                int arrayindex = 0;
                                int arrayindexX = 0;
                                int arrayindexY = 0;
                                bool Matrixdimflipped = false;


                                foreach (var s in sparameters)
                                {
                                    switch (s.ToLower().Trim())
                                    {
                                        case "timestamp":
                                            btimestamp = true;
                                            continue;
                                        case "timetext":
                                            btimetext = true;
                                            continue;
                                        case "datetext":
                                            bdatetext = true;
                                            continue;
                                        case "quality":
                                            bquality = true;
                                            continue;
                                        case "qualitytext":
                                            bqualitytext = true;
                                            continue;
                                        case "nodeid":
                                        case "broswepath":
                                        case "id":
                                        case "itemid":
                                            bnodeid = true;
                                            continue;
                                        case "description":
                                            bdescription = true;
                                            continue;
                                        case "name":
                                        case "browsename":
                                        case "displayname":
                                            bname = true;
                                            continue;
                                        case "datatype":
                                            bdatatype = true;
                                            continue;
                                        case "value":
                                            continue;
                                        default:
                                            break;
                                    }

                                    if(s.ToLower().Contains("cycle("))
                                    {
                                        string[] r = s.Split('(');
                                        if (Int32.TryParse(r[1].Remove(r[1].Length - 1, 1), out item.Value.CycleIndex))
                                        {
                                            if (item.Value.CycleIndex > 0)
                                                item.Value.CycleIndex--;
                                            else
                                                item.Value.CycleIndex = 0;
                                            bindextype = true;
                                        }
                                    }
                                    else if(s.ToLower().Contains("array("))
                                    {
                                        // If the first parenthesised group of the whole argument
                                        // holds more than one comma-separated part, the number is
                                        // taken as zero-based; otherwise it is one-based, so
                                        // 'Array(3)' stores 2.
                                        string[] r = s.Split('(');
                                        string[] rf = item.Value.sArgument.Split('(');

                                        string[] bits = rf[1].Split(',');
                                        if (Int32.TryParse(r[1].Remove(r[1].Length - 1, 1), out arrayindex))
                                        {
                                            if(bits.Count() > 1)
                                            {
                                                if (arrayindex > 0)
                                                {
                                                    //ignore
                                                }
                                                else
                                                    arrayindex = 0;
                                            }
                                            else
                                            {
                                                if (arrayindex > 0)
                                                    arrayindex--;
                                                else
                                                    arrayindex = 0;
                                            }
                                            barraytype = true;
                                        }
                                    }
                                    else if (s.ToLower().Contains("array2d("))
                                    {
                                        // 'Array2D(x,y)' reads x and y from the text after the
                                        // first '(' of the whole argument, with the argument's
                                        // last character removed. 'Array2D(2,3)' gives x 2 and y
                                        // 3, stored as 1 and 2 because the form is one-based.
                                        string[] r = s.Split('(');

                                        string[] rf = item.Value.sArgument.Remove(item.Value.sArgument.Length - 1,1).Split('(');

                                        string[] bits = rf[1].Split(',');
                                        if (bits.Count() > 1)
                                        {
                                            // A closing parenthesis left on the second number is
                                            // dropped before parsing.
                                            if(bits[1].Substring(bits[1].Length - 1,1) == ")")
                                                bits[1] = bits[1].Remove(bits[1].Length - 1,1);
                                            if (Int32.TryParse(bits[1], out arrayindexY))
                                            {
                                                if (Int32.TryParse(bits[0], out arrayindexX))
                                                {
                                                    bmatrixtype = true;
                                                    // A third part other than '0' or 'false' keeps both
                                                    // indexes zero-based, with negatives clamped to 0.
                                                    if (bits.Count() > 2 && bits[2].ToString() != "0" && bits[2].ToString().ToLower() != "false")
                                                    {
                                                        if (arrayindexX > 0)
                                                        {
                                                            //ignore
                                                        }
                                                        else
                                                            arrayindexX = 0;

                                                        if (arrayindexY > 0)
                                                        {
                                                            //ignore
                                                        }
                                                        else
                                                            arrayindexY = 0;
                                                    }
                                                    else
                                                    {
                                                        if (arrayindexX > 0)
                                                            arrayindexX--;
                                                        else
                                                            arrayindexX = 0;

                                                        if (arrayindexY > 0)
                                                            arrayindexY--;
                                                        else
                                                            arrayindexY = 0;
                                                    }
                                                    
                                                }


                                            }
                                        }

                                        // A fourth part other than '0' or 'false' selects the
                                        // flipped layout.
                                        if (bits.Count() > 3 && bits[3].ToString() != "0" && bits[3].ToString().ToLower() != "false")
                                        {
                                            Matrixdimflipped = true;
                                        }
                                    }
                                }

                                //if there is a cycle, but not an array option
                                if (bindextype && !barraytype)
                                {
                                    // Cycle registration as in the value-only branch, this time
                                    // storing every attribute flag so later refreshes can format
                                    // the history entry; an existing key gives the text 'should
                                    // not happen'.
                                    ExpertRTD.CycleData _CycleData;
                                    if (CycleIndex.ContainsKey(item.Value.iUpdateRate))
                                    {
                                        _CycleData = CycleTimers[CycleIndex[item.Value.iUpdateRate].UpdateTimer];
                                    }
                                    else
                                    {
                                        System.Timers.Timer _Timer = new System.Timers.Timer(item.Value.iUpdateRate);
                                        _CycleData = new ExpertRTD.CycleData(_Timer);
                                        CycleTimers.Add(_Timer, _CycleData);
                                        CycleIndex.Add(item.Value.iUpdateRate, _CycleData);
                                        _Timer.Elapsed += UpdateTimer_Elapsed;
                                        _Timer.Start();
                                    }

                                    if (!_CycleData.CycleItems.ContainsKey(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + btimestamp.ToString() + bquality.ToString()))
                                    {
                                        ExpertRTD.CycleItem _CycleItem = new ExpertRTD.CycleItem(item.Value.m_Item, item.Value, item.Value.CycleIndex);
                                        _CycleData.CycleItems.Add(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + btimestamp.ToString() + bquality.ToString(), _CycleItem);

                                        if (!m_ItemCycleMax.ContainsKey(item.Value.m_Item.BrowsePath))
                                        {
                                            m_ItemCycleMax.Add(item.Value.m_Item.BrowsePath, new List<int>() { item.Value.CycleIndex });
                                        }
                                        else
                                        {
                                            m_ItemCycleMax[item.Value.m_Item.BrowsePath].Add(item.Value.CycleIndex);
                                        }

                                        item.Value.CycleInformation = _CycleItem;
                                        item.Value.bTimeStamp = btimestamp;
                                        item.Value.bTimeText = btimetext;
                                        item.Value.bDateText = bdatetext;
                                        item.Value.bQuality = bquality;
                                        item.Value.bQualityText = bqualitytext;
                                        item.Value.bID = bnodeid;
                                        item.Value.bName = bname;
                                        item.Value.bDataType = bdatatype;
                                        item.Value.bDescription = bdescription;

                                        if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                                        {
                                            if (item.Value.bTimeStamp)
                                                data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp;
                                            else if (item.Value.bTimeText)
                                                data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("hh:mm tt");
                                            else if (item.Value.bDateText)
                                                data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Timestamp.ToString("yyyy-MM-dd");
                                            else if (item.Value.bQuality)
                                                data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality;
                                            else if (item.Value.bQualityText)
                                                data[1, index] = new StatusCode(item.Value.CycleInformation.Values[item.Value.CycleIndex].Quality).ToString();
                                            else if (item.Value.bID)
                                                data[1, index] = item.Value.CycleInformation._Item.GetItemIdentifier();
                                            else if (item.Value.bName)
                                                data[1, index] = item.Value.CycleInformation._Item.UserFriendlyName;
                                            else if (item.Value.bDataType)
                                                data[1, index] = item.Value.CycleInformation._Item.Properties.DataType.ToString();
                                            else if (item.Value.bDescription)
                                                data[1, index] = item.Value.CycleInformation._Item.Properties.Description;
                                            else
                                                data[1, index] = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value;
                                        }
                                        else
                                        {
                                            data[1, index] = "";
                                        }

                                    }
                                    else
                                    {
                                        data[1, index] = "should not happen";
                                        
                                    }
                                    // This break leaves the state switch; the value is still
                                    // recorded below.
                                    break;
                                    
                                }
                                else if (!bindextype && barraytype)
                                {
                                    // Array element from the current value; an index past the end
                                    // gives 'Index is out of range'.
                                    int sr = 0;
                                    item.Value.ArrayIndex = arrayindex;
                                    item.Value.bArray = true;
                                    if (item.Value.m_Item.Properties.Value as IEnumerable != null)
                                    {
                                        var array = item.Value.m_Item.Properties.Value as IEnumerable;
                                        bool bFound = false;
                                        foreach (var i in array)
                                        {
                                            if (sr == arrayindex)
                                            {
                                                bFound = true;
                                                data[1, index] = i;
                                                break;
                                            }
                                            sr++;
                                        }
                                        if (!bFound)
                                        {
                                            data[1, index] = "Index is out of range";
                                        }
                                    }
                                    else
                                    {
                                        data[1, index] = "Value is not an array";
                                    }
                                }
                                else if (bindextype && barraytype) 
                                {
                                    ExpertRTD.CycleData _CycleData;
                                    if (CycleIndex.ContainsKey(item.Value.iUpdateRate))
                                    {
                                        _CycleData = CycleTimers[CycleIndex[item.Value.iUpdateRate].UpdateTimer];
                                    }
                                    else
                                    {
                                        System.Timers.Timer _Timer = new System.Timers.Timer(item.Value.iUpdateRate);
                                        _CycleData = new ExpertRTD.CycleData(_Timer);
                                        CycleTimers.Add(_Timer, _CycleData);
                                        CycleIndex.Add(item.Value.iUpdateRate, _CycleData);
                                        _Timer.Elapsed += UpdateTimer_Elapsed;
                                        _Timer.Start();
                                    }

                                    if (!_CycleData.CycleItems.ContainsKey(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + "Array" + arrayindex))
                                    {
                                        ExpertRTD.CycleItem _CycleItem = new ExpertRTD.CycleItem(item.Value.m_Item, item.Value, item.Value.CycleIndex);
                                        _CycleData.CycleItems.Add(item.Value.m_Item.BrowsePath + "Cycle" + item.Value.CycleIndex + "Array" + arrayindex, _CycleItem);

                                        if (!m_ItemCycleMax.ContainsKey(item.Value.m_Item.BrowsePath))
                                        {
                                            m_ItemCycleMax.Add(item.Value.m_Item.BrowsePath, new List<int>() { item.Value.CycleIndex });
                                        }
                                        else
                                        {
                                            m_ItemCycleMax[item.Value.m_Item.BrowsePath].Add(item.Value.CycleIndex);
                                        }

                                        item.Value.CycleInformation = _CycleItem;
                                        item.Value.ArrayIndex = arrayindex;
                                        item.Value.bArray = true;

                                        if (item.Value.CycleInformation.Values.Count() > item.Value.CycleIndex)
                                        {
                                            int sr = 0;
                                            if (item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable != null)
                                            {
                                                var array = item.Value.CycleInformation.Values[item.Value.CycleIndex].Value as IEnumerable;
                                                bool bFound = false;
                                                foreach (var i in array)
                                                {
                                                    if (sr == item.Value.ArrayIndex)
                                                    {
                                                        bFound = true;
                                                        data[1, index] = i;
                                                        break;
                                                    }
                                                    sr++;
                                                }
                                                if (!bFound)
                                                {
                                                    data[1, index] = "Index is out of range";
                                                }
                                            }
                                            else
                                            {
                                                data[1, index] = "Value is not an array";
                                            }
                                        }
                                        else
                                        {
                                            data[1, index] = "";
                                        }

                                    }
                                    else
                                    {
                                        data[1, index] = "should not happen";
                                    }
                                }
                                else if (btimestamp || bquality)
                                {
                                    if (btimestamp)
                                    {
                                        item.Value.bTimeStamp = true;
                                        data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToLocalTime();
                                    }
                                    else if (bquality)
                                    {
                                        item.Value.bQuality = true;
                                        data[1, index] = item.Value.m_Item.Properties.GetQuality();
                                    }

                                }
                                else if (btimetext || bdatetext)
                                {
                                    if (btimetext)
                                    {
                                        item.Value.bTimeText = true;
                                        data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("hh:mm tt");
                                    }
                                    else if (bdatetext)
                                    {
                                        item.Value.bDateText = true;
                                        data[1, index] = item.Value.m_Item.Properties.SourceTimestamp.ToString("yyyy-MM-dd");
                                    }
                                }
                                else if (bname || bqualitytext)
                                {

                                    if (bqualitytext)
                                    {
                                        item.Value.bQualityText = true;
                                        data[1, index] = item.Value.m_Item.Properties.StatusCode.ToString();
                                    }
                                    else if (bname)
                                    {
                                        item.Value.bName = true;
                                        data[1, index] = item.Value.m_Item.UserFriendlyName;
                                    }
                                }
                                else if (bnodeid || bdatatype)
                                {

                                    if (bnodeid)
                                    {
                                        item.Value.bID = true;
                                        data[1, index] = item.Value.m_Item.GetItemIdentifier();
                                    }
                                    else if (bdatatype)
                                    {
                                        item.Value.bDataType = true;
                                        data[1, index] = item.Value.m_Item.Properties.DataType.ToString();
                                    }
                                }
                                else if (bdescription)
                                {
                                    item.Value.bDescription = true;
                                    data[1, index] = item.Value.m_Item.Properties.Description;
                                }
                                else if (bmatrixtype)
                                {
                                    // Matrix indexes and layout are stored on the topic, then the
                                    // element is read with the same offset rule as the stored-flag
                                    // branch; a value that is not a Matrix gives an explanatory
                                    // text.
                                    item.Value.ArrayIndexX = arrayindexX;
                                    item.Value.ArrayIndexY = arrayindexY;
                                    item.Value.bMatrix = true;
                                    item.Value.bMatrixFlipped = Matrixdimflipped;

                                    var arrmat = item.Value.m_Item.Properties.Value as Matrix;
                                    if(arrmat == null)
                                        data[1, index] = "The value is not a Matrix";
                                    else
                                    {
                                        if(!Matrixdimflipped)
                                        {
                                            int iValue = arrayindexY * arrmat.Dimensions[0] + arrayindexX;
                                            if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[0])
                                                data[1, index] = arrmat.Elements.GetValue(iValue);
                                            else
                                                data[1, index] = "Value is outside the bounds of the array";
                                        }
                                        else
                                        {
                                            int iValue = arrayindexY * arrmat.Dimensions[1] + arrayindexX;
                                            if (iValue >= 0 && iValue < arrmat.Elements.Length && item.Value.ArrayIndexX < arrmat.Dimensions[1])
                                                data[1, index] = arrmat.Elements.GetValue(iValue);
                                            else
                                                data[1, index] = "Value is outside the bounds of the array";
                                        }
                                    }
                                }
                                else
                                {
                                    // No recognised word: the cell says so instead of staying
                                    // empty.
                                    data[1, index] = "The items argument was not recognized";
                                }
                            }
                            else
                            {
                                if (item.Value.m_Item.Properties.Value == null)
                                {
                                    data[1, index] = item.Value.m_Item.Properties.Value;
                                }
                                else if (item.Value.m_Item.Properties.Value is IEnumerable && item.Value.m_Item.Properties.Value.GetType() != typeof(string))
                                {
                                    IEnumerable array = item.Value.m_Item.Properties.Value as IEnumerable;
                                    string sv = "";
                                    foreach (var i in array)
                                    {
                                        sv += i.ToString() + ",";
                                    }
                                    if (sv.Length >= 2)
                                    {
                                        sv = sv.Remove(sv.Length - 1, 1);
                                        data[1, index] = sv;
                                    }
                                    else
                                    {
                                        data[1, index] = "";
                                    }
                                }
                                else if (item.Value.m_Item.Properties.Value.ToString() == "")
                                {
                                    // Empty text while the item is still Waiting shows the
                                    // connecting text.
                                    if (item.Value.m_Item.State == EItem.ItemState.Waiting)
                                        data[1, index] = InitialMessage;
                                    else
                                        data[1, index] = item.Value.m_Item.Properties.Value;
                                }
                                else
                                {
                                    if (item.Value.m_Item.Properties.DataType == typeof(float))
                                    {
                                        try
                                        {
                                            data[1, index] = double.Parse(item.Value.m_Item.Properties.Value.ToString());
                                        }
                                        catch (Exception)
                                        {
                                            data[1, index] = item.Value.m_Item.Properties.Value;
                                        }
                                    }
                                    else if (item.Value.m_Item.Properties.DataType == typeof(LocalizedText))
                                        data[1, index] = item.Value.m_Item.Properties.Value.ToString();
                                    else if (item.Value.m_Item.Properties.DataType == typeof(Matrix))
                                    {
                                        // Matrix values are flattened to comma-joined elements,
                                        // with nulls left empty, so elements {1,null,3} give
                                        // '1,,3'.
                                        Matrix arrmat = item.Value.m_Item.Properties.Value as Matrix;
                                        string sv = "";
                                        if(arrmat == null)
                                            data[1, index] = "";
                                        else
                                        {
                                            foreach (var i in arrmat.Elements)
                                            {
                                                sv += i?.ToString() + ",";
                                            }
                                         
                                                sv = sv.Remove(sv.Length - 1, 1);
                                                data[1, index] = sv;
                                    
                                        }
                                    }
                                    else
                                        data[1, index] = item.Value.m_Item.Properties.Value;
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            // Remembered so ConnectData can seed a new topic with the same argument on this item.
            item.Value.oLastValueSent = data[1, index];

            index++;
            // Clearing the flag keeps the topic out of the next refresh until something marks it
            // again.
            item.Value.bChanged = false;
        }

       
    }

    /// <summary>
    /// Runs on each tick of a rate's timer. Every cycle item in that bucket gets a sample of the
    /// item's value, local timestamp and quality inserted at the front, so entry 0 is always the
    /// newest. The list grows until its count exceeds the largest cycle index requested for the
    /// item, then the oldest entry is dropped on each insert. Each topic is marked changed, and
    /// Excel is notified once per tick.
    /// </summary>
    private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Ticks from a timer that has already left the map are ignored.
        if (CycleTimers.ContainsKey(sender as System.Timers.Timer))
        {
            var CycleData = CycleTimers[sender as System.Timers.Timer];

            foreach (var val in CycleData.CycleItems)
            {
                // With a largest index of 2, from Cycle(3), the list grows to three entries and
                // then stays at three: 3 is not ≤ 2, so each new sample pushes out the oldest.
                if (val.Value.Values.Count() <= m_ItemCycleMax[val.Value._Item.BrowsePath].Max())
                {
                    val.Value.Values.Insert(0, new CycleValue(val.Value._Item.Properties.Value, val.Value._Item.Properties.SourceTimestamp.ToLocalTime(), val.Value._Item.Properties.GetQuality()));
                }
                else
                {
                    val.Value.Values.Insert(0, new CycleValue(val.Value._Item.Properties.Value, val.Value._Item.Properties.SourceTimestamp.ToLocalTime(), val.Value._Item.Properties.GetQuality()));
                    val.Value.Values.RemoveAt(val.Value.Values.Count() - 1);
                }
                
                val.Value._RtdItem.bChanged = true;
            }

            TellExcelThereIsAnUpdate();
        }

    }

    /// <summary>
    /// One bucket per update rate: the timer that samples at that rate and the cycle items it
    /// feeds, keyed by the composite cycle key.
    /// </summary>
    private class CycleData
    {
        public System.Timers.Timer UpdateTimer;
        public Dictionary<string, CycleItem> CycleItems;

        public CycleData(System.Timers.Timer _UpdateTimer)
        {
            UpdateTimer = _UpdateTimer;
            CycleItems = new Dictionary<string, CycleItem>();
        }
    }

    /// <summary>
    /// One sample taken by a cycle timer: value, local timestamp and quality code.
    /// </summary>
    private class CycleValue
    {
        public object Value;
        public DateTime Timestamp;
        public uint Quality;

        public CycleValue(object _Value, DateTime _Timestamp, uint _Quality)
        {
            Value = _Value;
            Timestamp = _Timestamp;
            Quality = _Quality;
        }
    }

    /// <summary>
    /// History for one cycle key: the item sampled, the topic to mark changed and the samples,
    /// newest first.
    /// </summary>
    private class CycleItem
    {
        public EItem _Item;
        public List<CycleValue> Values = new List<CycleValue>();
        public RtdItem _RtdItem;
        public int iIndex;
        public int iMax;

        public CycleItem(EItem _item, RtdItem _rtdItem, int _iIndex)
        {
            _Item = _item;
            _RtdItem = _rtdItem;
            // One sample is recorded at construction, so the first history entry exists
            // immediately.
            Values.Add(new CycleValue(_item.Properties.Value, _item.Properties.SourceTimestamp.ToLocalTime(), _item.Properties.GetQuality()));
            iIndex = _iIndex;
        }

    }

    /// <summary>
    /// Per-topic state: which item and attribute the formula shows, the connection state and
    /// message, the changed flag read by RefreshData, and the argument flags and indexes filled in
    /// on the first refresh.
    /// </summary>
    private class RtdItem
    {
        public EItem m_Item;
        public string sServer;
        public string sComputer;
        public string sArgument;
        public string sWriteValue;
        /// <summary>
        /// Set by event handlers, timers and UpdateItem; cleared once the topic's value has been
        /// sent.
        /// </summary>
        public bool bChanged;
        public RTDState _State;
        public string sMessage;
        public int iTopic;
        public int iUpdateRate;
        public string sUniqueItemID;
        /// <summary>
        /// Internal topics are computed rather than read from an item, and are sent on every
        /// refresh.
        /// </summary>
        public bool bInternalItem;
        public CycleItem CycleInformation;
        /// <summary>
        /// Cycle and array indexes are stored zero-based; formulas use one-based numbers unless the
        /// zero-based option is given.
        /// </summary>
        public int CycleIndex = 0;
        public int ArrayIndex = 0;
        public int ArrayIndexX = 0;
        public int ArrayIndexY = 0;
        public bool bMatrix = false;
        public bool bMatrixFlipped = false;
        public bool bArray = false;
        public bool bTimeStamp = false;
        public bool bQuality = false;
        public bool bQualityText = false;
        public bool bDateText = false;
        public bool bTimeText = false;
        public bool bID = false;
        public bool bName = false;
        public bool bDescription = false;
        public bool bDataType = false;
        /// <summary>
        /// Last value sent to Excel, used by ConnectData to seed new topics.
        /// </summary>
        public object oLastValueSent;

    }

    /// <summary>
    /// A queued request: the topic id and the argument array Excel passed.
    /// </summary>
    private class ExcelItem
    {
        public int iID;
        public System.Array sArgument;
    }
    #endregion
    #region Heartbeat Implementation
    /// <summary>
    /// heartbeat
    /// </summary>
    /// <returns></returns>
    public int Heartbeat()
    {
        // Had to strip this back as constant unit history listings was clogging up the log file.
        // The RTD server works away on it's own to send updated data on a timed interval.
        LogTrace.WriteInfo("Heart Beat");
        // Returning 1 tells Excel the server is still alive.
        return 1;
    }
    #endregion

    #region Licencing

    /// <summary>
    /// Initializes licensing from the registry or the settings file, then forces a licence check if
    /// that did not already give a licence; the outcome is logged and returned.
    /// </summary>
    private bool IsOPCExpertActivated()
    {
        bool functionReturnValue = false;

        LoadAndInitializeLicensing();

        if (LicenseManagerStatic.Licensed)
        {
            functionReturnValue = true;
        }
        else
        {
            functionReturnValue = false;
        }

        string sMessage = "";
        bool bFailure = false;

        if(!functionReturnValue)
        {
            functionReturnValue = LicenseManagerStatic.ForceLicenseCheck(out sMessage, out bFailure);
        }

        if(!functionReturnValue)
            LogTrace.WriteError("19020104 - ExpertRTD is not licensed.");
        else
            LogTrace.WriteImportantInfo("19020104 - ExpertRTD is licensed.");
        return functionReturnValue;
    }

    /// <summary>
    /// Builds the licence information from the registry. When that has no key, the non-empty key,
    /// company, email, phone and name values from the critical settings are used instead; if no
    /// settings were loaded that object is null, reading it throws into the catch, and
    /// initialization is skipped with a logged message.
    /// </summary>
    private void LoadAndInitializeLicensing()
    {
        try
        {
            LicenseManager.InformationPack p = LicenseManagerStatic.LoadLicensingFromRegistry();
            //Check if empty, look in app config
            if (string.IsNullOrEmpty(p.LicenseKey))
            {
                if(!string.IsNullOrEmpty(CriticalSettingsConfigFile.LicenceKey))
                    p.LicenseKey = CriticalSettingsConfigFile.LicenceKey;
                if (!string.IsNullOrEmpty(CriticalSettingsConfigFile.Company))
                    p.Company = CriticalSettingsConfigFile.Company;
                if (!string.IsNullOrEmpty(CriticalSettingsConfigFile.Email))
                    p.Email = CriticalSettingsConfigFile.Email;
                if (!string.IsNullOrEmpty(CriticalSettingsConfigFile.Phone))
                    p.Phone = CriticalSettingsConfigFile.Phone;
                if (!string.IsNullOrEmpty(CriticalSettingsConfigFile.Name))
                    p.Name = CriticalSettingsConfigFile.Name;
            }

            // The expiry handler is attached before Initialize, so it is in place once the demo
            // timer runs.
            LicenseManagerStatic.DemoExpired += DemoTimer_Expired;
            // Only whether a key is present is logged, never the key itself.
            LogTrace.WriteError("24080670 - Key present: " + (!string.IsNullOrEmpty(p.LicenseKey)).ToString());
            LicenseManagerStatic.Initialize(m_iDemoTimeOut, p, Assembly.GetExecutingAssembly().GetName().Version);
            LogTrace.WriteError("24080671 - Licenced: " + LicenseManagerStatic.Licensed.ToString());
            
        }
        catch (Exception ex)
        {
            LogTrace.WriteError("24080669 - Licenced check failed, Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// On demo expiry a fresh licence check is forced. Only if it still fails are all servers with
    /// live items disconnected, every live topic set to DemoPeriod with the expiry message, Excel
    /// notified, and new topics refused through BHitDemoPeriod. UpdateItem takes oLiveItemsLock
    /// again while it is held here; Monitor locks are re-entrant on the same thread, so this does
    /// not block.
    /// </summary>
    private void DemoTimer_Expired(object sender, EventArgs e)
    {
        LogTrace.WriteError("DemoTimer_Expired");

        String sMessage = "";
        if (!OpcExpertIsActivated(out sMessage))
        {
            LogTrace.WriteError("OPC Expert is not activated. OPC Expert is halting all operations.");
            Dictionary<EServer, List<EItem>> servers = new Dictionary<EServer, List<EItem>>();
            //trash active items
            lock (oLiveItemsLock)
            {
                //lets go through all the live items.
                foreach (var kvp in m_LiveItems)
                {
                    // Grouping by server means each server is disconnected once, however many
                    // topics use it.
                    if (servers.ContainsKey(kvp.Value.m_Item.Server))
                    {
                        servers[kvp.Value.m_Item.Server].Add(kvp.Value.m_Item);
                    }
                    else
                    {
                        servers.Add(kvp.Value.m_Item.Server, new List<EItem>() { kvp.Value.m_Item });
                    }

                }

                if (servers.Count() > 0)
                {
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in servers)
                    {
                        try
                        {
                            kvp.Key.Disconnect();
                        }
                        catch (Exception)
                        {
                            LogTrace.WriteError("18052801 - There was a problem trying to disconnect from the server.");
                        }
                    }
                }

                foreach (KeyValuePair<int, RtdItem> item in m_LiveItems)
                {
                    // UpdateItem never changes a topic already in DemoPeriod, so after this the
                    // message stays fixed.
                    UpdateItem(item.Value.m_Item, RTDState.DemoPeriod, "The demonstration time for OPC Expert expired." + "To purchase and activate OPC Expert, please contact us at www.vendor.example", false);
                }

                TellExcelThereIsAnUpdate();
            }

            BHitDemoPeriod = true;
        }
    }

    #region License Check
    private void LicenseKey_Changed(object sender, LicenseManager.InformationPack information)
    {
    }

    #region OPCExpert Activated
    /// <summary>
    /// Forces a licence check and returns its result, passing back the information text; the
    /// failure flag is discarded.
    /// </summary>
    private bool OpcExpertIsActivated(out String ActivationInformation)
    {
        bool functionReturnValue = false;

        ActivationInformation = "";
        bool LicenseFailure = false;
        functionReturnValue = LicenseManagerStatic.ForceLicenseCheck(out ActivationInformation, out LicenseFailure);
        LogTrace.WriteImportantInfo("24080680" + functionReturnValue.ToString());
        return functionReturnValue;
    }
    #endregion

    #endregion

    #endregion

    #region USEFUL FUNCTIONS


    /// <summary>
    /// Looks the ProgID up in the embedded known-server list and returns the first matching class
    /// id as text, or an empty string, which CreateDAServer treats as not found. The comparison is
    /// exact and case-sensitive.
    /// </summary>
    private String GetGUIDfromProgID(String sProgID)
    {
        String sGUID = "";

        string FileData = global::ExpertRTD.Properties.Resources.OPC_Server_GUIDs;

        var ServerList = Utilities.LoadKnownOPCServers(FileData, null, false);

        foreach (var rt in ServerList)
        {
            if(rt.ProgID == sProgID)
            {
                sGUID = rt.GUID;
                break;
            }
        }

        return sGUID;
    }

    /// <summary>
    /// Converts a numeric status code to its text through the UA StatusCode type.
    /// </summary>
    private String GetQualityDescription(uint code)
    {
        StatusCode o = new StatusCode(code);
        return  o.ToString();
    }

    /// <summary>
    /// Reads the list of known OPC servers; the first line is the header.
    /// </summary>
    public static List<ServerInfo> LoadKnownOPCServers(string sFile)
    {
        List<ServerInfo> ServerList = new List<ServerInfo>();
        bool bHeader = true;
        // Splitting on both '\n' and '\r' leaves empty strings between CRLF pairs, which the
        // filter below skips.
        string[] lines = sFile.Split(new char[] { '\n', '\r' });

        foreach (string line in lines.Where(T => T != ""))
        {
            // Every line, the header included, is parsed, so each needs at least twelve fields:
            // vendor, description, ProgID, GUID, support, then seven '1' or '0' columns for DA1,
            // DA2, DA3, AE, HDA, UA and Xi.
            List<string> fields = CSVLineSplitter(line);
            ServerInfo info = new ServerInfo();
            info.Vendor = fields[0];
            info.Description = fields[1].Replace("\"", string.Empty);
            info.ProgID = fields[2];
            info.GUID = fields[3];
            info.Support = fields[4].Replace("\"", string.Empty);
            // Each '1' ORs in a flag, so '1' in the first three columns gives DA1|DA2|DA3, which
            // equals DA.
            if (fields[5] == "1") info.Type |= ServerType.DA1;
            if (fields[6] == "1") info.Type |= ServerType.DA2;
            if (fields[7] == "1") info.Type |= ServerType.DA3;
            if (fields[8] == "1") info.Type |= ServerType.AE;
            if (fields[9] == "1") info.Type |= ServerType.HDA;
            if (fields[10] == "1") info.Type |= ServerType.UA;
            if (fields[11] == "1") info.Type |= ServerType.Xi;

            // The first non-empty line is the header and is dropped after parsing.
            if (bHeader)
                bHeader = false;
            else
                ServerList.Add(info);
        }

        // The list is returned sorted by description.
        return ServerList.OrderBy(o => o.Description).ToList();
    }

    /// <summary>
    /// Splits a CSV line on commas, leaving commas inside quotes alone.
    /// </summary>
    public static List<string> CSVLineSplitter(string line)
    {
        // Quotes stay in the fields, which is why callers strip them; a,"b,c",d gives a, "b,c" and
        // d. An opening quote with no closing one runs the inner loop past the end of the line and
        // throws.
        List<string> fields = new List<string>();
        int iStart = 0;

        for (int i = 0; i < line.Length; i++)
        {
            if (line[i] == ',')
            {
                fields.Add(line.Substring(iStart, i - iStart));
                iStart = i + 1;
            }

            // On an opening quote the index jumps to the closing quote, so commas between them do
            // not split; the for loop's step then moves past it.
            if (line[i] == '"')
            {
                i++;
                while (line[i] != '"')
                    i++;
            }
        }

        fields.Add(line.Substring(iStart, line.Length - iStart));
        return fields;
    }

    #endregion

    #region Structures BETA Stuff
 

    private enum ExpertRTDItem : int
    {
        ConnectionStatus
    };

    /// <summary>
    /// Topic states, each shown as a status text in RefreshData unless it is Subscribed. DemoPeriod
    /// freezes a topic, because UpdateItem and the event handlers leave it alone.
    /// </summary>
    public enum RTDState : int {Connecting, FailedConnecting, FinishedConnecting, LostConnection, Reconnecting, Subscribing, FailedToSubscribe, FailedToCreateItem, Subscribed, DemoPeriod};

    #endregion

    #region OPC Stuff

    private delegate void delVoidVoid();

    #endregion 

    #region UA Browse Stuff



    /// <summary>
    /// Splits an item id on a separator string and drops empty parts, so 'A-&gt;B-&gt;C' with
    /// '-&gt;' gives A, B and C, and 'A-&gt;-&gt;B' gives A and B; entry and exit are traced.
    /// </summary>
    private List<String> ParseItemID(String ID, String separator)
    {
        LogTrace.WriteMethodLog(true, "ParseItemID:  itemID:" + ID + ", Separator: " + separator);
        
        List<String> _List = new List<String>();
        _List = ID.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList();

        LogTrace.WriteMethodLog(false, "ParseItemID:  itemID:" + ID + ", Separator: " + separator);
        return _List;
    }

    /// <summary>
    /// Builds a UA item for the given id without contacting the server. A null or empty id returns
    /// null.
    /// </summary>
    internal Resource CreateUAResource(EServer xParent, String ItemID, bool bItemIDIncludesNodeId, string sUniqueID)
    {
        LogTrace.WriteMethodLog(true, " CreateResource: " + ItemID);
        if (ItemID == null || ItemID.Length == 0)
            return null;

        UAItem _Item = null;

        //we need to know if this function is directly called from browseserver (allowing for the deeper Path) OR just assigned the NodeID of the item.
        if (!bItemIDIncludesNodeId)
        {
            // A plain id becomes a node id with that text as its identifier in namespace index 2;
            // the id also serves as browse name and display name.
            ReferenceDescription _ItemInformation = new ReferenceDescription()
            {
                NodeId = new ExpandedNodeId(ItemID, 2),
                BrowseName = new QualifiedName(ItemID),
                DisplayName = new LocalizedText(ItemID)
            };
            _Item = new UAItem(xParent, _ItemInformation);
        }
        else
        {
            // An id that already includes a node id is parsed as it stands.
            ReferenceDescription _ItemInformation = new ReferenceDescription()
            {
                NodeId = new ExpandedNodeId(ItemID),
                BrowseName = new QualifiedName(ItemID),
                DisplayName = new LocalizedText(ItemID)
            };
            _Item = new UAItem(xParent, _ItemInformation);
        }

        _Item.Tag = sUniqueID;

        LogTrace.WriteMethodLog(false, " CreateResource: " + ItemID);
        return _Item;
    }

    /// <summary>
    /// Builds a DA item, a leaf with no children, whose item name is the given id. Returns null for
    /// a null or empty id. The item's Tag is set to the unique id, as for UA items.
    /// </summary>
    internal Resource CreateDAResource(EServer xParent, String ItemID, string sUniqueID)
    {
        LogTrace.WriteMethodLog(true, " CreateDAResource: " + ItemID);
        if (ItemID == null || ItemID.Length == 0)
            return null;

        Resource _Item = null;
        // The browse element is built by hand and marked as a leaf item, so no browse of the
        // server is needed.
        Opc.Da.BrowseElement _ItemInformation = new Opc.Da.BrowseElement();
        _ItemInformation.IsItem = true;
        _ItemInformation.HasChildren = false;
        _ItemInformation.ItemName = ItemID;
        _ItemInformation.Name = ItemID;
        
        _Item = new OPCItem(xParent, _ItemInformation);
        _Item.Tag = sUniqueID;
        LogTrace.WriteMethodLog(false, " CreateDAResource: " + ItemID);
        return _Item;
    }



    #endregion

    #region OPC List Info

    #region OPCServer

    /// <summary>
    /// One row of the known-server list.
    /// </summary>
    public struct ServerInfo
    {
        public string Vendor { get; set; }
        public string Description { get; set; }
        public string ProgID { get; set; }
        public string GUID { get; set; }
        public string Support { get; set; }
        public ServerType Type { get; set; }
        public ServerConnectionType InstallType { get; set; }

        /// <summary>
        /// True once a ProgID has been read for the row.
        /// </summary>
        public Boolean Set { get { return !String.IsNullOrEmpty(ProgID); } }
    }


    /// <summary>
    /// Flag values combined with |: DA is 1|2|4 = 7, and _ALL is 639 = 512 + 127, which covers
    /// every flag up to Xi plus SQL but neither Redundant (128) nor CSV (256).
    /// </summary>
    public enum ServerType
    {
        DA1 = 1,
        DA2 = 2,
        DA3 = 4,
        DA = DA1 | DA2 | DA3,
        AE = 8,
        HDA = 16,
        UA = 32,
        Xi = 64,
        Redundant = 128,
        CSV = 256,
        SQL = 512,
        _ALL = 639
    }

    /// <summary>
    /// How a listed server is reached; this is the type of ServerInfo.InstallType.
    /// </summary>
    public enum ServerConnectionType
    {
        PreInstalled = 0,
        [Obsolete("Installing servers via RemoteServer is not supported moving forward")]
        RemoteHost = 1,
        MimicDirect = 2,
        [Obsolete("Xi servers are not supported moving forward")]
        MimicDirectXiServer = 3,
        MimicDirectUAServer = 4,
        Tunneled = 5,
        [Obsolete("MimicDirectFile is not currently supported (CSV Playback)")]
        MimicDirectFile = 6
    }

    #endregion

    #endregion
}
}
