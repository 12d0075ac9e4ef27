/*
 * Drives one settings dialog that edits one of four configurations, picked by WindowType: a
 * tunnel's cached-computer list and connection options, Xi server WCF endpoints, UA server
 * options, or COM server options. The constructor keeps only the tab pages for that type, and
 * LoadSettings copies values into the controls from an ExpertServerOptionsConfiguration, a WCF
 * ServiceModelSectionGroup or a UA ApplicationConfiguration. On OK, CheckArguments validates and
 * SaveSettings writes the control values back into those same objects. For the Xi type it also
 * rebuilds the WCF bindings and endpoints, and then it raises PropertyChanged. The tunnel Test
 * button starts one BackgroundWorker per listed computer. worker_DoWork probes the Expert servers
 * on that host, and worker_RunWorkerCompleted updates the row icon, its message and a shared
 * progress dialog under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using Opc;
using OpcCom;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using static Resources.InterProcess.xmlComputer;
using Xi.Contracts;
using Configuration = System.Configuration.Configuration;
using Xi.Contracts.Data;
using Utilities = CommonInterfaces.Utilities;
using Binding = CommonInterfaces.Interfaces.Binding;
using System.ComponentModel;

namespace UaServerConfiguration
{
    public partial class ServerConfiguration : Form, INotifyPropertyChanged
    {
        /// <summary>
        /// Path of the XML cache of tunnelled computers. AddXiCacheComputers reads it and
        /// SaveXiCacheComputers rewrites it. Both create it with an empty Root element when it is
        /// missing.
        /// </summary>
        static public string CachefileName = DataPool.CachefileName;
        /// <summary>
        /// Used both as a Windows service name, in ExpertComServiceRunning, and as a process name
        /// for Process.GetProcessesByName when the local COM server is killed after a test or a COM
        /// save.
        /// </summary>
        static public string ExpertComServiceName = "OPC Expert Classic Server";

        /// <summary>
        /// Ports placed in the security grid for schemes the WCF config has no binding for.
        /// DefaultTCPPort is also the port of the hidden TcpDiscovery binding when TCP is disabled.
        /// </summary>
        static private int DefaultHTTPPort = 58886;
        static private int DefaultHTTPSPort = 58887;
        static private int DefaultTCPPort = 58888;

        /// <summary>
        /// Fixed row indices of dgv_DataGrid. SetupGrid adds exactly four rows, and SaveSettings
        /// reads each scheme from its row by these numbers, so the two must stay in step.
        /// </summary>
        static private int iNamedpipe = 0;
        static private int iHTTP = 1;
        static private int iHTTPS = 2;
        static private int iTCP = 3;

        /// <summary>
        /// Column indices matching the designer's column order: Enable, Scheme, Port, Security,
        /// Authentication. That is why iSecurity is 3 and iAuthentication is 4.
        /// </summary>
        static private int iEnable = 0;
        static private int iScheme = 1;
        static private int iPort = 2;
        static private int iAuthentication = 4;
        static private int iSecurity = 3;

        /// <summary>
        /// Options object that LoadSettings reads and SaveSettings writes in place, so after OK the
        /// caller sees the edited values in the same instance.
        /// </summary>
        public ExpertServerOptionsConfiguration ServerOptionsConfigFile;
        /// <summary>
        /// Set once in the constructor. It picks the visible tabs and the branch taken in
        /// LoadSettings, SaveSettings and CheckArguments.
        /// </summary>
        private WindowType windowtype;
        /// <summary>
        /// Progress dialog created anew by each Test click and shared by all workers of that run.
        /// The completion handler advances it and closes it.
        /// </summary>
        private CommonInterfaces.Modals.CustomProgressBar m_progressbar;
        /// <summary>
        /// Tunnel binding choice. radiobutton_CheckedChanged keeps it in step with the three
        /// binding radio buttons, and SaveSettings stores its name as the Endpoint option.
        /// </summary>
        private DefaultEndPoint EndpointSelection;
        /// <summary>
        /// WCF service model section edited in place by SaveBindings and SaveEndpoints.
        /// CreateBindings and those methods all assume at least one service in Services.Services.
        /// </summary>
        private ServiceModelSectionGroup WCFSettingsConfigFile;

        /// <summary>
        /// Raised with this form as sender after a successful save path, and with a null sender for
        /// the run-as-service checkbox, so subscribers tell events apart by PropertyName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public WindowType Windowtype
        {
            get { return windowtype; }
        }

        /// <summary>
        /// UA application settings handed to the UA settings dialog. For the UA window type,
        /// SaveSettings takes the endpoint scheme, host, port and path from the first base address
        /// of this object.
        /// </summary>
        public Opc.Ua.ApplicationConfiguration UAServerConfiguration { get; set; }

        /// <summary>
        /// Folder of the running assembly with any "/Expert Resources" segment removed. CodeBase is
        /// a file URI, so it goes through UriBuilder and Uri.UnescapeDataString to become a plain
        /// path first.
        /// </summary>
        private static string ExpertLocation
        {
            get
            {
                string executingAssemblyPathName = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                //remove protocol from path name
                UriBuilder executingAssemblyPathBuilder = new UriBuilder(executingAssemblyPathName);
                string executingAssemblyPath = Uri.UnescapeDataString(executingAssemblyPathBuilder.Path);
                // Removes every occurrence of the segment, so ".../App/Expert Resources/x.dll"
                // becomes ".../App/x.dll" and the directory returned below is ".../App".
                executingAssemblyPath = executingAssemblyPath.Replace("/Expert Resources", "");
                // GetDirectoryName returns null for a root path; the unchanged path is returned in
                // that case.
                return Path.GetDirectoryName(executingAssemblyPath) ?? executingAssemblyPath;
            }
        }

        /// <summary>
        /// Reads and writes the logging combo directly. The combo only has FilterChoices items once
        /// the COM constructor branch has set its DataSource.
        /// </summary>
        public FilterChoices ComLoggingLevel
        {
            get { return (FilterChoices)cb_Com_LoggingLevel.SelectedItem; }
            set { cb_Com_LoggingLevel.SelectedItem = value; }
        }

        public bool ComMonitorDataSourceServer
        {
            get { return cb_ComMonitorDataSourceServer.Checked; }
            set { cb_ComMonitorDataSourceServer.Checked = value; }
        }

        public bool ThrowOnEnumBrowse
        {
            get { return cb_Throwonenumbrowse.Checked; }
            set { cb_Throwonenumbrowse.Checked = value; }
        }


        public bool NoUpdateIfNoValChange
        {
            get { return cb_NoUpdateIfNoValChange.Checked; }
            set { cb_NoUpdateIfNoValChange.Checked = value; }
        }
        
        /// <summary>
        /// Separator text for datapool paths. tb_XiSeparator_LostFocus puts back "-&gt;" whenever
        /// the box is left empty.
        /// </summary>
        public string DatapoolSeparator
        {
            get { return tb_DatapoolSeparator.Text; }
            set { tb_DatapoolSeparator.Text = value; }
        }

        public bool RunUAServerStartSequence
        {
            get { return cb_RunUAServerStartSequence.Checked; }
            set { cb_RunUAServerStartSequence.Checked = value; }
        }

        /// <summary>
        /// Tunnel-style entry point. It passes null for the options, the WCF section, the UA
        /// settings and the separator to the full constructor.
        /// </summary>
        public ServerConfiguration(WindowType Setuptype, List<Utilities.ServerInfo> serverlist)
            : this(Setuptype, null, null, null, null, serverlist)
        {
        }

        /// <summary>
        /// Xi entry point. It supplies the options and the WCF section, which LoadSettings needs to
        /// fill the security grid.
        /// </summary>
        public ServerConfiguration(WindowType Setuptype, ExpertServerOptionsConfiguration options, ServiceModelSectionGroup WCFSettingsConfigFile) 
            : this(Setuptype, options, WCFSettingsConfigFile, null, null, null)
        {
            
        }

        /// <summary>
        /// UA entry point. It takes the options from ExpertConfiguration.ServerOptions and no
        /// separator, so DatapoolSeparator is set to null in the UA branch.
        /// </summary>
        public ServerConfiguration(WindowType Setuptype, Opc.Ua.ApplicationConfiguration uaserversettings)
            : this(Setuptype, ExpertConfiguration.ServerOptions, null, uaserversettings, null, null)
        {
            
        }

        /// <summary>
        /// Entry point with options and a separator but no WCF section. For the Xi window type,
        /// LoadSettings then shows "Could not find configuration file" and skips the grid.
        /// </summary>
        public ServerConfiguration(WindowType Setuptype, ExpertServerOptionsConfiguration options, string separator)
            : this(Setuptype, options, null, null, separator, null)
        {
        }

        /// <summary>
        /// Full constructor that the others chain to. It builds the controls, keeps only the tabs
        /// for Setuptype, sets type-specific sizes and values, then calls LoadSettings and attaches
        /// late event handlers.
        /// </summary>
        public ServerConfiguration(WindowType Setuptype, ExpertServerOptionsConfiguration options, ServiceModelSectionGroup WCFSettingsConfigFile, Opc.Ua.ApplicationConfiguration uaserversettings, string separator, List<Utilities.ServerInfo> serverlist)
        {
            // Must run first, since every control used below is created here.
            InitializeComponent();

            tt_ToolTip.IsBalloon = true;

            windowtype = Setuptype;
            ServerOptionsConfigFile = options;

            // Removes all designer tabs, so the switch below decides which pages appear. Controls
            // on pages that are not added still exist and keep their values.
            tb_Control.TabPages.Clear();
            switch (Setuptype)
            {
                // The tunnel shows only its own tab. The cached computers are listed before
                // LoadSettings runs, using ServerOptionsConfigFile.Port for every row.
                // EndpointSelection starts as AnyAvailable and is replaced by LoadSettings when
                // options exist.
                case WindowType.Tunnel:
                    tb_Control.TabPages.Add(tab_Tunnel);
                    EndpointSelection = DefaultEndPoint.AnyAvailable;
                    Text = "Tunnel Configuration";
                    AddXiCacheComputers();
                    break;
                // The UA type shows the General tab only. The sizes below shrink the tab control
                // and form to fit that page.
                case WindowType.UAConfiguration:
                    tb_Control.TabPages.Add(tab_XiGeneral);
                    tb_Control.Size = new System.Drawing.Size(496, 275);
                    groupBox1.Size = new System.Drawing.Size(482, 147);
                    Size = new System.Drawing.Size(503, 350); 
                    Text = "UA Server Configuration";
                    NoUpdateIfNoValChange = options.NoUpdateIfNoValueChange;
                    DatapoolSeparator = separator;
                    RunUAServerStartSequence = options.RunUAServerStartSequence;
                    var types = GetBrowseTypes();
                    UAServerConfiguration = uaserversettings;
                    break;
                // The Xi type shows General plus the Security grid. The grid is filled later by
                // LoadSettings through SetupGrid.
                case WindowType.XiConfiguration:
                    tb_Control.TabPages.Add(tab_XiGeneral);
                    tb_Control.TabPages.Add(tab_Security);
                    tb_Control.Size = new System.Drawing.Size(496, 220);
                    groupBox1.Size = new System.Drawing.Size(482, 147);
                    Size = new System.Drawing.Size(503, 280); 
                    Text = "Xi Server Configuration";
                    NoUpdateIfNoValChange = options.NoUpdateIfNoValueChange;
                    DatapoolSeparator = separator;
                    break;
                // The COM type shows only the COM options page. The logging combo is bound to
                // every FilterChoices value before a value is selected in it.
                case WindowType.ComConfiguration:
                    tb_Control.TabPages.Add(tab_COMOptions);
                    ServerOptionsConfigFile = options;
                    cb_Com_LoggingLevel.DataSource = Enum.GetValues(typeof(FilterChoices));
                    // The stored logging level is turned into text and parsed back
                    // case-insensitively, so a value such as "error" still matches a FilterChoices
                    // member named "Error".
                    cb_Com_LoggingLevel.SelectedItem = (FilterChoices)Enum.Parse(typeof(FilterChoices), ServerOptionsConfigFile.LoggingLevel.ToString(), true);
                    tb_ComConnectionString.Text = ServerOptionsConfigFile.FullUrl();
                    cb_TreatDeviceReadAsCacheRead.Checked = options.TreatDeviceReadAsCacheRead;
                    cb_Pollitemswhenadding.Checked = options.PollItemsOnAdd;
                    cb_ComConnectType.SelectedItem = ServerOptionsConfigFile.ComServerConnection;
                    break;
            }
            
            // Stored before LoadSettings, which reads this field for the Xi type.
            this.WCFSettingsConfigFile = WCFSettingsConfigFile;
            //create an event to save the separator on field exit, to ensure that we always have some kind of separator
            tb_DatapoolSeparator.LostFocus += tb_XiSeparator_LostFocus;
            // Runs after the type-specific setup, so values from the options object override the
            // designer defaults.
            LoadSettings();
            // SelectionChangeCommitted is raised only for user changes, so the programmatic
            // selections made above do not rewrite the connection string.
            cb_ComConnectType.SelectionChangeCommitted += cb_ComConnectType_SelectedChangedCommitted;
        }

        /// <summary>
        /// Fills the tunnel list from the cache file, creating an empty file first when none
        /// exists. Every Computer element anywhere in the file gives one row.
        /// </summary>
        private void AddXiCacheComputers()
        {
            XDocument xcomputers = null;
            if (!File.Exists(CachefileName))
            {
                xcomputers = new XDocument(new XElement("Root"));
                xcomputers.Save(CachefileName);

            }
            else
                xcomputers = XDocument.Load(CachefileName);

            // Descendants finds Computer elements at any depth. SaveXiCacheComputers looks only at
            // direct children of Root.
            var xcomps = xcomputers.Descendants(ParameterConstants.Computer).ToList();
            List<string> computers = new List<string>();
            foreach (var xComp in xcomps)
            {
                computers.Add(xComp.Attribute(ParameterConstants.Name).Value);
            }
            foreach (var computer in computers)
            {
                // The file stores names only, so every row gets the same port taken from the
                // options object.
                AddToListview(computer, ServerOptionsConfigFile.Port.ToString());
            }
        }

        /// <summary>
        /// Makes the cache file match the list view and returns true if anything was added or
        /// removed. For example, a file holding {A, B} and a list holding {B, C} adds C, removes A
        /// and returns true.
        /// </summary>
        private bool SaveXiCacheComputers()
        {
            XDocument xcomputers = null;
            bool bResults = false;
            if (!File.Exists(CachefileName))
            {
                xcomputers = new XDocument(new XElement("Root"));
                xcomputers.Save(CachefileName);
            }
            else
                xcomputers = XDocument.Load(CachefileName);

            List<string> Computernames = new List<string>();
            // Each row's computer name is in sub-item 1. A name already in the file, compared
            // case-sensitively, is not added again, so duplicate rows produce one element.
            foreach (ListViewItem item in lv_CachedComputers.Items)
            {
                Computernames.Add(item.SubItems[1].Text);
                if (!xcomputers.Root.Elements(ParameterConstants.Computer).Attributes(ParameterConstants.Name).ToList().Exists(x => x.Value == item.SubItems[1].Text))
                {
                    xcomputers.Root.Add(
                    new XElement(ParameterConstants.Computer,
                            new XAttribute(ParameterConstants.Name, item.SubItems[1].Text)));
                    bResults = true;
                }
            }
            // Takes a snapshot list of elements so that removing an element does not disturb this
            // loop.
            var xComputer = xcomputers.Root.Elements(ParameterConstants.Computer).ToList();
            foreach (var item in xComputer)
            {
                // Each element whose name is no longer a row is removed. The lookup removes the
                // first element with that name, and each duplicate is handled on its own pass.
                if (!Computernames.Contains(item.Attribute(ParameterConstants.Name).Value))
                {
                    var name2 = item.Attribute(ParameterConstants.Name).Value;
                    var name = xcomputers.Root.Elements(ParameterConstants.Computer).FirstOrDefault(x => x.Attribute(ParameterConstants.Name).Value == item.Attribute(ParameterConstants.Name).Value);
                    name.Remove();
                    bResults = true;
                }
            }
            // Saved even when nothing changed; the return value alone reports changes.
            xcomputers.Save(CachefileName);
            return bResults;
        }

        /// <summary>
        /// Appends a progress message to the info panel. The message is either the result text of a
        /// ConnectionTestUpdate, which is first passed to CheckStageResult, or a plain string.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string connectiontest = "";

            // SimulateStates reports ConnectionTestUpdate objects. Any other UserState is treated
            // as a string, and a non-string becomes null.
            if (e.UserState is ConnectionTestUpdate)
            {
                var rtv = (ConnectionTestUpdate) e.UserState;
                CheckStageResult(rtv);
                connectiontest = rtv.result;
            }
            else
                connectiontest = e.UserState as string;


            web_ServerInfo.AddToWindow(connectiontest);
        }

        /// <summary>
        /// Workers started by the current Test run. The progress dialog's FormClosed handler
        /// cancels the busy ones.
        /// </summary>
        List<BackgroundWorker> Workers = new List<BackgroundWorker>();
        /// <summary>
        /// Set by a tunnel save to whether the cache file changed; read by the caller after the
        /// dialog closes.
        /// </summary>
        public bool RestartRequired = false;
        public bool SettingsVerified = false;
        /// <summary>
        /// Checked by Disconnect: the Expert server is disconnected only while this is false.
        /// </summary>
        bool brunning = false;

        /// <summary>
        /// Guards WorkersReported and the progress dialog updates in worker_RunWorkerCompleted.
        /// </summary>
        object m_lock = new object();

        /// <summary>
        /// Number of workers that have finished in the current Test run. It is reset to zero on
        /// each click and compared with the list's row count to decide when the dialog closes.
        /// </summary>
        int WorkersReported = 0;

        /// <summary>
        /// Expert COM server found by StartExpertComServer. Disconnect disconnects it.
        /// </summary>
        EServer expertserver = null;

        /// <summary>
        /// Runs once per finished test. It counts the worker, updates that computer's row and the
        /// info panel, advances or closes the progress dialog, and kills the local COM server
        /// process when the tested host is this machine.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (m_lock)
            {
                WorkersReported += 1;
                // e.Result always holds a boxed ConnectionTestSettings for the test tasks, because
                // worker_DoWork assigns it before any early return.
                var conntesttype = (ConnectionTestSettings)e.Result;
                // Finds the row by searching sub-items from index 0 for the host text, so the host
                // column matches even though the first column holds the status glyph.
                var item = lv_CachedComputers.FindItemWithText(conntesttype.host, true, 0);
                // Result stays null when the worker returned at a cancellation check before any
                // connection attempt. Then no description is shown and the row's Tag keeps its
                // earlier message.
                if (conntesttype.Result != null)
                {
                    // On the cancelled path the method returns before updating the progress
                    // dialog, although the worker was already counted above.
                    if (e.Cancelled)
                    {
                        SetIconCharacter(item, Utilities.WingDings.QuestionChar);
                        web_ServerInfo.AddToWindow("Cancelled test for " + conntesttype.host + " computer.");
                        item.Tag = "Cancelled test for " + conntesttype.host + " computer.";
                        return;
                    }
                    web_ServerInfo.AddToWindow(conntesttype.Result.Description);
                    item.Tag = conntesttype.Result.Description;
                }
                // For example, with 3 rows after the second completion the label reads "Testing
                // complete for 2 of 3 computers".
                m_progressbar.SetLabel("Testing complete for " + WorkersReported.ToString() + " of " + lv_CachedComputers.Items.Count.ToString() + " computers");

                // The last worker fills the bar and closes the dialog after a 100 ms pause.
                // Earlier workers each add one step.
                if (WorkersReported == lv_CachedComputers.Items.Count)
                {
                    m_progressbar.SetMax();
                    Thread.Sleep(100);
                    m_progressbar.Close();
                }
                else
                {
                    m_progressbar.IncreaseBar(1);
                }
                // Only an Error-level result gets the fail glyph. Any other level, or no result,
                // gets the checkmark.
                if (conntesttype.Result != null && conntesttype.Result.MessageLevel == ResourceInfo.Level.Error)
                {
                    SetIconCharacter(item, Utilities.WingDings.FailChar);
                }
                else
                {
                    SetIconCharacter(item, Utilities.WingDings.CheckmarkChar);
                }

                // After a test of the local machine, the first process named ExpertComServiceName
                // is killed on a separate thread. The Connect calls in worker_DoWork reach that
                // local COM server for local hosts.
                if (EComputer.IsLocalNameOrIp(conntesttype.host))
                {
                    //we need to kill the com server
                    LogTrace.WriteError("16051202 - Killing the server");
                    new Thread(() => {
                        if (Process.GetProcessesByName(ExpertComServiceName).Count() > 0)
                            Process.GetProcessesByName(ExpertComServiceName).First().Kill();
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. For the Xi and UA tests it builds a ConnectionTestSettings
        /// result. For a local host it first checks that the local Expert COM server accepts a
        /// connection, then connects to the Expert Xi or UA server at host:port and records the
        /// first ResourceInfo message.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var task = (WorkerTask)e.Argument;

            switch (task.task)
            {
                // This task only waits five seconds and leaves e.Result unset.
                case Task.TestCOMServer:
                    Thread.Sleep(5000);
                    break;
                case Task.TestXiServer:
                    ConnectionTestSettings ctsettingsXiservr = (ConnectionTestSettings)task.Parameter;
                    var EcomXiServer = new EComputer(null, ctsettingsXiservr.host);
                    // ConnectionTestSettings is a struct, so e.Result holds a boxed copy. Every
                    // later change to the local must be followed by assigning e.Result again, as
                    // the code below does.
                    e.Result = ctsettingsXiservr;

                    // Cancellation is checked only between steps; a Connect already running is not
                    // interrupted.
                    if ((sender as BackgroundWorker).CancellationPending)
                        return;

                    // The local COM check applies only when the host is this machine. A failed
                    // connection ends the task with the COM server's message as the result.
                    if (EcomXiServer.IsLocal)
                    {
                        string ProgID = "OPC.Expert.Classic.Server";
                        string ClassID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
                        URL Comurl1 = new URL("opcda://" + EcomXiServer.BrowsePath + "/" + ProgID + "/{" + ClassID + "}");
                        Opc.Da.Server COMServer1 = new Opc.Da.Server(new OpcCom.Factory(), Comurl1);
                        COMServer1.sProgId = ProgID;
                        COMServer1.gClsid = new Guid(ClassID);
                        var cpmserver1 = new OPCServer(EcomXiServer, COMServer1);
                        cpmserver1.Connect();

                        if (!cpmserver1.Connected)
                        {
                            ctsettingsXiservr.Result = cpmserver1.ResourceInfo.Dequeue();
                            e.Result = ctsettingsXiservr;
                            break;
                        }
                        cpmserver1.Disconnect();
                    }


                    if ((sender as BackgroundWorker).CancellationPending)
                        return;

                    ServerEntry srventry = new ServerEntry();
                    srventry.ServerDescription = new ServerDescription();
                    srventry.ServerDescription.ServerName = "Expert Xi Server";
                    srventry.ServerDescription.ServerDiscoveryUrl = new UriBuilder("net.tcp", ctsettingsXiservr.host, ctsettingsXiservr.port, XiServer.ExpertXiDiscoveryURL).ToString();
                    var xiserver = new Resources.XiServer(EcomXiServer, srventry);
                    xiserver.Connect();
                    // The first queued ResourceInfo becomes the result whether or not Connect
                    // succeeded. Only a connected server is disconnected afterwards.
                    ctsettingsXiservr.Result = xiserver.ResourceInfo.Dequeue();
                    e.Result = ctsettingsXiservr;
                    if (xiserver.Connected)
                        xiserver.Disconnect();
                    break;
                // The test that btn_Test_Click starts for each row. It has the same steps as the
                // Xi test, but the final check targets the UA server.
                case Task.TestUAServer:
                    ConnectionTestSettings ctsettingsUAServer = (ConnectionTestSettings)task.Parameter;
                    var EcomUAServer = new EComputer(null, ctsettingsUAServer.host);
                    e.Result = ctsettingsUAServer;

                    if ((sender as BackgroundWorker).CancellationPending)
                        return;

                    if (EcomUAServer.IsLocal)
                    {
                        string ProgID = "OPC.Expert.Classic.Server";
                        string ClassID = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";
                        URL Comurl1 = new URL("opcda://" + EcomUAServer.BrowsePath + "/" + ProgID + "/{" + ClassID + "}");
                        Opc.Da.Server COMServer1 = new Opc.Da.Server(new OpcCom.Factory(), Comurl1);
                        COMServer1.sProgId = ProgID;
                        COMServer1.gClsid = new Guid(ClassID);
                        var cpmserver1 = new OPCServer(EcomUAServer, COMServer1);
                        cpmserver1.Connect();

                        if (!cpmserver1.Connected)
                        {
                            ctsettingsUAServer.Result = cpmserver1.ResourceInfo.Dequeue();
                            e.Result = ctsettingsUAServer;
                            break;
                        }
                        cpmserver1.Disconnect();
                    }


                    if ((sender as BackgroundWorker).CancellationPending)
                        return;

                    var uasrv = new UAServer(EcomUAServer, new UriBuilder("opc.tcp", ctsettingsUAServer.host, ctsettingsUAServer.port, "/OpcExpert").ToString());
                    // A connect exception is logged and not rethrown, so the queued ResourceInfo
                    // still becomes the result.
                    try
                    {
                        uasrv.Connect();
                    }
                    catch (Exception)
                    {
                        LogTrace.WriteError("An exception occurred trying to connect to the OPC Expert UA Server on computer: " + EcomUAServer);
                    }
                    ctsettingsUAServer.Result = uasrv.ResourceInfo.Dequeue();
                    e.Result = ctsettingsUAServer;

                    if (uasrv.Connected)
                        uasrv.Disconnect();
                    break;
            }
            
        }

        /// <summary>
        /// Tests every cached computer in parallel. It validates the arguments, resets the
        /// counters, shows a progress dialog on its own thread, and then starts one UA test worker
        /// per row.
        /// </summary>
        private void btn_Test_Click(object sender, EventArgs e)
        {
            if (!CheckArguments())
                return;
            // Reset per run, because worker_RunWorkerCompleted closes the dialog when this count
            // reaches the row count.
            WorkersReported = 0;
            Workers.Clear();
            m_progressbar = new CommonInterfaces.Modals.CustomProgressBar();
            m_progressbar.StatusText = "Done computers 0 of " + lv_CachedComputers.Items.Count.ToString();
            m_progressbar.Text = "Testing connections to specified computers";
            m_progressbar.SetStyle(ProgressBarStyle.Blocks);
            // One bar step per computer; the completion handler advances it.
            m_progressbar.Maximum = lv_CachedComputers.Items.Count;
            // Closing the dialog, by the user or by the last worker, cancels any worker still
            // busy.
            m_progressbar.FormClosed += M_progressbar_FormClosed;
            m_progressbar.SetLocation(Location.X+Width/2, Location.Y + Height / 2);
            m_progressbar.StartPosition = FormStartPosition.Manual;
            // Centres the dialog horizontally on this form and aligns its bottom edge with the
            // form's bottom edge.
            m_progressbar.Location = new System.Drawing.Point(Location.X + (Width - m_progressbar.Width)/2, Location.Y + Height - m_progressbar.Height);
            LogTrace.WriteError("16051201 - Test button click");
            // ShowDialog blocks, so it runs on a separate thread while this thread goes on
            // starting workers.
            var Wait = new Thread(() => { m_progressbar.ShowDialog(); });
            Wait.Start();
            web_ServerInfo.ResetText();
            web_ServerInfo.AddToWindow("Click the \"Test\" button to verify tunnel configuration.");
            try
            {
                // Each row becomes a TestUAServer task. The host is read from sub-item 1 and the
                // port from sub-item 2.
                foreach (ListViewItem item in lv_CachedComputers.Items)
                {
                    ConnectionTestSettings temp = new ConnectionTestSettings();
                    temp.host = item.SubItems[1].Text;
                    // int.Parse throws on a non-numeric port. The catch below then reports it, and
                    // workers already started for earlier rows keep running.
                    temp.port = int.Parse(item.SubItems[2].Text);
                    StartNewWorker(new WorkerTask() { task = Task.TestUAServer,Parameter = temp});
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("An error occurred communicating with the Expert COM Server:\n" + ex);
                btn_Test.Enabled = true;
            }
        }

        /// <summary>
        /// Requests cancellation of busy workers. The workers notice it only at their
        /// CancellationPending checks.
        /// </summary>
        private void M_progressbar_FormClosed(object sender, FormClosedEventArgs e)
        {
            foreach (BackgroundWorker b in Workers)
            {
                if (b.IsBusy)
                   b.CancelAsync();
            }
        }

        /// <summary>
        /// Creates a worker that reports progress, supports cancellation and routes its events to
        /// the handlers above, then starts it with the task as its argument.
        /// </summary>
        private void StartNewWorker(WorkerTask task)
        {
            var  backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.RunWorkerCompleted += worker_RunWorkerCompleted;
            backgroundWorker1.DoWork += worker_DoWork;
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.ProgressChanged += worker_ProgressChanged;
            backgroundWorker1.WorkerSupportsCancellation = true;
            try
            {
                // The worker is recorded only after RunWorkerAsync succeeds, so a failed start
                // never appears in the list that the cancel handler walks.
                backgroundWorker1.RunWorkerAsync(task);
                Workers.Add(backgroundWorker1);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("An error occurred communicating with the Expert COM Server:\n" + ex);
                btn_Test.Enabled = true;
                return;
            }

        }

        /// <summary>
        /// Finds the Expert COM server on localhost, browsing DA servers only if it is not already
        /// known, and connects to it if needed. The server is kept in expertserver.
        /// </summary>
        private void StartExpertComServer()
        {
            var comp = new EComputer(null, "localhost");


            try
            {
                if (comp.Servers.FirstOrDefault(s => s.ProgID == "OPC.Expert.Classic.Server") == null)
                    comp.Browse(EComputer.BrowseType.DA);

                // If the browse still does not list the ProgID, this is null and reading Connected
                // throws. The exception is logged and rethrown below.
                expertserver = comp.Servers.FirstOrDefault(s => s.ProgID == "OPC.Expert.Classic.Server");

                if (!expertserver.Connected)
                    expertserver.Connect();
                
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred starting the COM server:" + ex.ToString());
                throw;
            }
            
            
        }

        /// <summary>
        /// Returns false when no service with ExpertComServiceName is installed; otherwise it
        /// reports whether the service status is Running.
        /// </summary>
        private bool ExpertComServiceRunning()
        {
            ServiceController sc = ServiceController.GetServices().FirstOrDefault(n => n.ServiceName == ExpertComServiceName);
            if (sc == null)
                return false;
            sc.Close();
            return sc.Status == ServiceControllerStatus.Running;

        }

        /// <summary>
        /// Records whether the service is running, then always calls StartExpertComServer, whatever
        /// the result.
        /// </summary>
        private void StartComServer()
        {
            bool bStarted = false;
            if (!(bStarted = ExpertComServiceRunning()))
            {
            }

            StartExpertComServer();
        }

        /// <summary>
        /// Reports a fixed cycle of nine test states through the worker: started, failed and
        /// succeeded for ComServer, Network and XiServer in turn, with five seconds between
        /// reports. One full cycle takes 9 × 5 = 45 seconds.
        /// </summary>
        void SimulateStates(BackgroundWorker worker)
        {
            ConnectionTestUpdate rtv = new ConnectionTestUpdate();
            string strDatapoolTest = "Test ";
            int timeInterval = 5*1000;

            // The loop has no break or return, so only an exception thrown inside it ends the
            // method.
            while (true)
            {
                // Reset at the top of each cycle, so the reported percentages are always 1 to 9.
                int i = 0;
                rtv.result = strDatapoolTest + i++ + " Com: started=true; succeeded=false";
                rtv.Starting = true;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.ComServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " Com: started=false; succeeded=false";
                rtv.Starting = false;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.ComServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " Com: started=false; succeeded=true";
                rtv.Starting = false;
                rtv.Succeeded = true;
                rtv.Stage = TestingStage.ComServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " Network: started=true; succeeded=false";
                rtv.Starting = true;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.Network;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " Network: started=false; succeeded=false";
                rtv.Starting = false;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.Network;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " Network: started=false; succeeded=true";
                rtv.Starting = false;
                rtv.Succeeded = true;
                rtv.Stage = TestingStage.Network;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " XiServer: started=true; succeeded=false";
                rtv.Starting = true;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.XiServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " XiServer: started=false; succeeded=false";
                rtv.Starting = false;
                rtv.Succeeded = false;
                rtv.Stage = TestingStage.XiServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
                rtv.result = strDatapoolTest + i++ + " XiServer: started=false; succeeded=true";
                rtv.Starting = false;
                rtv.Succeeded = true;
                rtv.Stage = TestingStage.XiServer;
                worker.ReportProgress(i, rtv);
                Thread.Sleep(timeInterval);
            }

        }
        
        /// <summary>
        /// Validates only what the current window type saves. On failure it shows a message and
        /// returns false, and btn_OK_Click and btn_Test_Click then stop.
        /// </summary>
        private bool CheckArguments()
        {

            switch (windowtype)
            {
                case WindowType.Tunnel:
                    // User and password are required only when "Specific User" is chosen. The tab
                    // switch brings the empty box into view before focusing it.
                    if (rb_SpecificUser.Checked)
                    {
                        if (string.IsNullOrEmpty(tb_User.Text))
                        {
                            tb_Control.SelectTab(tab_Identity);
                            MessageBox.Show("User cannot be empty.");
                            tb_User.Focus();
                            return false;
                        }
                        else if (string.IsNullOrEmpty(tb_Password.Text))
                        {
                            tb_Control.SelectTab(tab_Identity);
                            MessageBox.Show("Password cannot be empty.");
                            tb_Password.Focus();
                            return false;
                        }
                    }
                    break;
                case WindowType.XiConfiguration:
                    // Only rows whose Enable cell value is true are checked.
                    var enabledrows = dgv_DataGrid.Rows.Cast<DataGridViewRow>().Where(r => r.Cells[iEnable].Value.Equals(true)).ToList();
                    foreach (DataGridViewRow inputrow in enabledrows)
                    {
                        // The named-pipe row is skipped because its port cell holds "N/A", which
                        // int.Parse could not read.
                        if (inputrow.Cells[iScheme].EditedFormattedValue.ToString() != "Named Pipe")
                            if (int.Parse(inputrow.Cells[iPort].Value.ToString()) < 0 || int.Parse(inputrow.Cells[iPort].Value.ToString()) > 65535)
                            {
                                MessageBox.Show("Port number is out of range for the \"" + inputrow.Cells[iScheme].Value.ToString() + "\" scheme." + Environment.NewLine + Environment.NewLine + "Please enter a value between 1 to 65535.");
                                return false;
                            }
                    }
                    break;
                case WindowType.ComConfiguration:
                    // Only absolute strings are accepted, as SaveSettings builds an absolute Uri.
                    if (!Uri.IsWellFormedUriString(tb_ComConnectionString.Text, UriKind.Absolute))
                    {
                        MessageBox.Show("The connection string entered is not a valid connection string." + Environment.NewLine + "The string must be in the format: scheme://hostname:portnumber/url" + Environment.NewLine + "Example:" + Environment.NewLine + "net.tcp://localhost:58888/XiServices/ServerDiscovery");
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns false for each window type and for any other value.
        /// </summary>
        private bool CheckForRestart()
        {
            switch (windowtype)
            {
                    case WindowType.Tunnel:
                    return false;
                    case WindowType.XiConfiguration:
                    return false;
                    case WindowType.UAConfiguration:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns at once if the pipe is not connected. Otherwise it disposes it, polls every 500
        /// ms until IsConnected is false, and then disconnects the Expert server if one is held and
        /// brunning is false. Errors from that last step are logged, not thrown.
        /// </summary>
        private void Disconnect(NamedPipeClientStream Server)
        {
            if (!Server.IsConnected)
                return;
            
            Server.Dispose();
            while (Server.IsConnected)
            {
                Thread.Sleep(500);
            }
            try
            {
                if (!brunning && expertserver != null)
                    expertserver.Disconnect();
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred in the Serverconfiguration:Disconnect method: " + ex.ToString());

            }
        }

        /// <summary>
        /// Writes the controls back into the configuration objects for the current window type,
        /// then raises PropertyChanged. It returns true on every path, including when no
        /// configuration is loaded, so btn_OK_Click closes the dialog in that case too.
        /// </summary>
        private bool SaveSettings()
        {
            bool bRvalue = true;
            switch (windowtype)
            {
                case WindowType.Tunnel:
                    // Returning here skips the PropertyChanged event at the end.
                    if (ServerOptionsConfigFile == null)
                    {
                        MessageBox.Show("There is no configuration file loaded");
                        return bRvalue;
                    }
                    // The tunnel save also stores the General and Identity controls, which are not
                    // shown for this type. They round-trip the values LoadSettings put in them.
                    ServerOptionsConfigFile.DatapoolComputerBrowseType = GetBrowseTypes();
                    ServerOptionsConfigFile.UseStaticCache = cb_usestaticcache.Checked;
                    ServerOptionsConfigFile.ReconnectFailtoAdd = cb_AddItemReconnect.Checked;
                    ServerOptionsConfigFile.RunUAServerStartSequence = cb_RunUAServerStartSequence.Checked;
                    ServerOptionsConfigFile.ConnectOnStart = cb_ConnectOnStart.Checked;
                    ServerOptionsConfigFile.ConnectOnStartDelayTime = (int)nud_ConnectOnStartDelayTime.Value;
                    ServerOptionsConfigFile.SaveCalculations = cb_savecalculations.Checked;
                    ServerOptionsConfigFile.GetPropertiesOnUknownBrowse = cb_GetPropertiesOnUknownBrowse.Checked;
                    // Syncs the cache file with the list. Any added or removed computer marks a
                    // restart as required.
                    RestartRequired = SaveXiCacheComputers();
                    ServerOptionsConfigFile.ReconnectSeconds = (int)nud_ReconnectTime.Value;
                    ServerOptionsConfigFile.Endpoint = EndpointSelection.ToString();
                    // Stores the visible text of the checked radio button, mnemonic ampersand
                    // included (e.g. "Cu&rrent Identity"). LoadSettings matches on that same text.
                    ServerOptionsConfigFile.ConnectAs = gb_ConnectAs.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked).Text;
                    ServerOptionsConfigFile.CallbackAnonymous = rb_CallbackAnonymous.Checked;
                    break;
                case WindowType.XiConfiguration:
                    if (WCFSettingsConfigFile == null)
                    {
                        MessageBox.Show("There is no configuration file loaded");
                        return bRvalue;
                    }
                    //check security setting
                    List<Binding> bindingsforenabledendpoints = new List<Binding>();

                    // The rows are read in fixed order: named pipe, HTTP, HTTPS, TCP.
                    // EditedFormattedValue includes a checkbox or combo change the user has not
                    // committed yet.
                    if (((dgv_DataGrid.Rows[iNamedpipe].Cells[iEnable] as DataGridViewCheckBoxCell).EditedFormattedValue).Equals(true))
                    {
                        Binding newBinding = default(Binding);
                        newBinding.Scheme = EndpointScheme.Net_Pipe;
                        // A pipe has no port; -1 is stored, and SaveBindings uses it for the
                        // net.pipe base address.
                        newBinding.Port = -1;

                        // The combo cells list enum names (set by SetupGrid), so Enum.Parse turns
                        // the displayed text straight back into the enum value.
                        var authentication = (dgv_DataGrid.Rows[iNamedpipe].Cells[iAuthentication] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Credentialtype = (EndpointClientCredentialType)Enum.Parse(typeof(EndpointClientCredentialType), authentication);

                        var securitytype = (dgv_DataGrid.Rows[iNamedpipe].Cells[iSecurity] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Security = (EndpointSecurity)Enum.Parse(typeof(EndpointSecurity), securitytype);

                        bindingsforenabledendpoints.Add(newBinding);
                    }
                    if (((dgv_DataGrid.Rows[iHTTP].Cells[iEnable] as DataGridViewCheckBoxCell).EditedFormattedValue).Equals(true))
                    {
                        Binding newBinding = default(Binding);
                        newBinding.Scheme = EndpointScheme.Http;
                        newBinding.Port = int.Parse(dgv_DataGrid.Rows[iHTTP].Cells[iPort].Value.ToString());

                        var authentication = (dgv_DataGrid.Rows[iHTTP].Cells[iAuthentication] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Credentialtype = (EndpointClientCredentialType)Enum.Parse(typeof(EndpointClientCredentialType), authentication);

                        var securitytype = (dgv_DataGrid.Rows[iHTTP].Cells[iSecurity] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Security = (EndpointSecurity)Enum.Parse(typeof(EndpointSecurity), securitytype);


                        bindingsforenabledendpoints.Add(newBinding);
                    }
                    if (((dgv_DataGrid.Rows[iHTTPS].Cells[iEnable] as DataGridViewCheckBoxCell).EditedFormattedValue).Equals(true))
                    {
                        Binding newBinding = default(Binding);
                        newBinding.Scheme = EndpointScheme.Https;
                        newBinding.Port = int.Parse(dgv_DataGrid.Rows[iHTTPS].Cells[iPort].Value.ToString());

                        var authentication = (dgv_DataGrid.Rows[iHTTPS].Cells[iAuthentication] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Credentialtype = (EndpointClientCredentialType)Enum.Parse(typeof(EndpointClientCredentialType), authentication);

                        var securitytype = (dgv_DataGrid.Rows[iHTTPS].Cells[iSecurity] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Security = (EndpointSecurity)Enum.Parse(typeof(EndpointSecurity), securitytype);

                        bindingsforenabledendpoints.Add(newBinding);
                    }
                    if (((dgv_DataGrid.Rows[iTCP].Cells[iEnable] as DataGridViewCheckBoxCell).EditedFormattedValue).Equals(true))
                    {
                        Binding newBinding = default(Binding);
                        newBinding.Scheme = EndpointScheme.Net_tcp;
                        newBinding.Port = int.Parse(dgv_DataGrid.Rows[iTCP].Cells[iPort].Value.ToString());

                        var authentication = (dgv_DataGrid.Rows[iTCP].Cells[iAuthentication] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Credentialtype = (EndpointClientCredentialType)Enum.Parse(typeof(EndpointClientCredentialType), authentication);

                        var securitytype = (dgv_DataGrid.Rows[iTCP].Cells[iSecurity] as DataGridViewComboBoxCell).EditedFormattedValue as string;
                        newBinding.Security = (EndpointSecurity)Enum.Parse(typeof(EndpointSecurity), securitytype);
                        bindingsforenabledendpoints.Add(newBinding);
                    }
                    // SaveBindings adds the hidden TcpDiscovery binding to this same list. It must
                    // run first so that the filter below leaves that binding out of the user
                    // endpoints, while CreateDiscoveryandMetaEndpoints can find its WCF element.
                    SaveBindings(bindingsforenabledendpoints);
                    //then save the endpoints
                    SaveEndpoints(bindingsforenabledendpoints.Where(e => e.Name != "TcpDiscovery").ToList());

                    //now save the config options
                    ServerOptionsConfigFile.DatapoolComputerBrowseType = GetBrowseTypes();
                    // Only the WCF section is changed in place here; these option values go to the
                    // options object, as in the tunnel branch.
                    ServerOptionsConfigFile.UseStaticCache = cb_usestaticcache.Checked;
                    ServerOptionsConfigFile.ReconnectFailtoAdd = cb_AddItemReconnect.Checked;
                    ServerOptionsConfigFile.ConnectOnStart = cb_ConnectOnStart.Checked;
                    ServerOptionsConfigFile.ConnectOnStartDelayTime = (int)nud_ConnectOnStartDelayTime.Value;
                    ServerOptionsConfigFile.SaveCalculations = cb_savecalculations.Checked;
                    ServerOptionsConfigFile.GetPropertiesOnUknownBrowse = cb_GetPropertiesOnUknownBrowse.Checked;
                    break;
                case WindowType.UAConfiguration:
                    ServerOptionsConfigFile.DatapoolComputerBrowseType = GetBrowseTypes();
                    ServerOptionsConfigFile.UseStaticCache = cb_usestaticcache.Checked;
                    ServerOptionsConfigFile.ReconnectFailtoAdd = cb_AddItemReconnect.Checked;
                    ServerOptionsConfigFile.ConnectOnStart = cb_ConnectOnStart.Checked;
                    ServerOptionsConfigFile.ConnectOnStartDelayTime = (int)nud_ConnectOnStartDelayTime.Value;
                    ServerOptionsConfigFile.SaveCalculations = cb_savecalculations.Checked;
                    ServerOptionsConfigFile.RunUAServerStartSequence = cb_RunUAServerStartSequence.Checked;
                    var uri = new UriBuilder(UAServerConfiguration.ServerConfiguration.BaseAddresses.First());
                    ServerOptionsConfigFile.EndPoint = uri.Scheme;
                    ServerOptionsConfigFile.HostName = uri.Host;
                    ServerOptionsConfigFile.Port = uri.Port;
                    ServerOptionsConfigFile.ServerUrl = uri.Path;
                    ServerOptionsConfigFile.GetPropertiesOnUknownBrowse = cb_GetPropertiesOnUknownBrowse.Checked;

                    break;
                case WindowType.ComConfiguration:
                    List<string> arguments = new List<string>();
                    // CheckArguments has already required an absolute, well-formed URI, so this
                    // constructor gets valid input on the OK path.
                    Uri comurl = new Uri(tb_ComConnectionString.Text);

                    ServerOptionsConfigFile.EndPoint = comurl.Scheme;
                    ServerOptionsConfigFile.HostName = comurl.Host;
                    ServerOptionsConfigFile.Port = comurl.Port;
                    // LocalPath is the unescaped path, so "%20" in the URL is stored as a space.
                    ServerOptionsConfigFile.ServerUrl = comurl.LocalPath;
                    ServerOptionsConfigFile.TreatDeviceReadAsCacheRead = cb_TreatDeviceReadAsCacheRead.Checked;
                    ServerOptionsConfigFile.PollItemsOnAdd = cb_Pollitemswhenadding.Checked;
                    ServerOptionsConfigFile.ComServerConnection = cb_ComConnectType.SelectedItem.ToString();
                    // The box holds seconds and the option holds milliseconds: 300 becomes 300000.
                    ServerOptionsConfigFile.LastContactConnectionTimeout = (int)TimeSpan.FromSeconds((double)nud_Connectiontimeout.Value).TotalMilliseconds;
                    ServerOptionsConfigFile.DisconnectWhenCallbackFail = cb_RemoveCOMConnectionsCallbackFailure.Checked;
                    ServerOptionsConfigFile.CallbackFailAttempts = (int)nud_callbackfailsallowed.Value;
                    ServerOptionsConfigFile.MonitorComDataSourceConnection = cb_ComMonitorDataSourceServer.Checked;
                    ServerOptionsConfigFile.KeepAliveTime = (int)nud_keepalive.Value;
                    var pathtoconfigfile = ServerOptionsConfigFile.FullUrl();
                    // If a process named ExpertComServiceName is running, the first one is killed;
                    // when none is found nothing happens.
                    var expertexe = Process.GetProcessesByName(ExpertComServiceName).FirstOrDefault();
                    expertexe?.Kill();
                    break;
            }
            // A save always raises PropertyChanged with this form as sender and the name
            // "ServerConfigurationChange", for an owner that subscribed to it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ServerConfigurationChange"));

            return bRvalue;
        }

        /// <summary>
        /// Turns ServerType flags into OPC specifications in a fixed order: DA 1.0, 2.0, 3.0, HDA,
        /// AE, UA. For example, DA_2_0 | UA gives [COM_DA_20, UA10], and no flags give an empty
        /// list.
        /// </summary>
        private List<Specification> GetOPCSpecs(Utilities.ServerType type)
        {
            List<Specification> specification = new List<Specification>();
            if (type.IsFlagSet(Utilities.ServerType.DA_1_0))
                specification.Add(Specification.COM_DA_10);
            if (type.IsFlagSet(Utilities.ServerType.DA_2_0))
                specification.Add(Specification.COM_DA_20);
            if (type.IsFlagSet(Utilities.ServerType.DA_3_0))
                specification.Add(Specification.COM_DA_30);
            if (type.IsFlagSet(Utilities.ServerType.HDA_1_0))
                specification.Add(Specification.COM_HDA_10);
            if (type.IsFlagSet(Utilities.ServerType.AE))
                specification.Add(Specification.COM_AE_10);
            if (type.IsFlagSet(Utilities.ServerType.UA))
                specification.Add(Specification.UA10);
            
            return specification;
        }

        /// <summary>
        /// Builds a comma-separated list of the checked BrowseType names, e.g. DA and UA checked
        /// give "DA, UA". LoadBrowseTypes parses that format back.
        /// </summary>
        private string GetBrowseTypes()
        {
            string s_browsetypes = "";

            // The fixed order is DA, HDA, AE, UA, SQL, XI, whatever order the boxes sit in on
            // screen.
            if (cb_XiBrowseDA.Checked) s_browsetypes += EComputer.BrowseType.DA.ToString() + ", ";
            if (cb_XiBrowseHDA.Checked) s_browsetypes += EComputer.BrowseType.HDA.ToString() + ", ";
            if (cb_XiBrowseAandE.Checked) s_browsetypes += EComputer.BrowseType.AE.ToString() + ", ";
            if (cb_XiBrowseUA.Checked) s_browsetypes += EComputer.BrowseType.UA.ToString() + ", ";
            if (cb_XiBrowseSQL.Checked) s_browsetypes += EComputer.BrowseType.SQL.ToString() + ", ";
            if (cb_BrowseXi.Checked) s_browsetypes += EComputer.BrowseType.XI.ToString() + ", ";

            // Drops the trailing ", " after the last name. With nothing checked the result is "".
            if (s_browsetypes != "") s_browsetypes = s_browsetypes.Remove(s_browsetypes.LastIndexOf(", "));

            return s_browsetypes;

        }

        /// <summary>
        /// Sets the six browse checkboxes from the stored flag text. It reads
        /// ServerOptionsConfigFile.DatapoolComputerBrowseType directly, which is the same value
        /// every caller here passes in.
        /// </summary>
        private void LoadBrowseTypes(string sbrowsetypes)
        {
            // An empty string means no server types, so every box is cleared rather than parsed.
            if (ServerOptionsConfigFile.DatapoolComputerBrowseType == "")
            {
                cb_XiBrowseDA.Checked = false;
                cb_XiBrowseHDA.Checked = false;
                cb_XiBrowseAandE.Checked = false;
                cb_BrowseXi.Checked = false;
                cb_XiBrowseUA.Checked = false;
                cb_XiBrowseSQL.Checked = false;
            }
            else
            {
                // Enum.Parse accepts a comma-separated list and ORs the names together, so "DA,
                // UA" becomes DA | UA. The parse ignores case.
                var browsetypes = (EComputer.BrowseType)Enum.Parse(typeof(EComputer.BrowseType), ServerOptionsConfigFile.DatapoolComputerBrowseType, true);

                // Each box is checked only when all bits of its flag are present in the parsed
                // value.
                cb_XiBrowseDA.Checked = ((int)browsetypes & (int)EComputer.BrowseType.DA) == (int)EComputer.BrowseType.DA;
                cb_XiBrowseHDA.Checked = ((int)browsetypes & (int)EComputer.BrowseType.HDA) == (int)EComputer.BrowseType.HDA;
                cb_XiBrowseAandE.Checked = ((int)browsetypes & (int)EComputer.BrowseType.AE) == (int)EComputer.BrowseType.AE;
                cb_BrowseXi.Checked = ((int)browsetypes & (int)EComputer.BrowseType.XI) == (int)EComputer.BrowseType.XI;
                cb_XiBrowseUA.Checked = ((int)browsetypes & (int)EComputer.BrowseType.UA) == (int)EComputer.BrowseType.UA;
                cb_XiBrowseSQL.Checked = ((int)browsetypes & (int)EComputer.BrowseType.SQL) == (int)EComputer.BrowseType.SQL;
            }
        }

        /// <summary>
        /// Copies stored settings into the controls for the current window type. For the tunnel and
        /// Xi types a missing configuration shows a message and leaves the designer defaults in
        /// place.
        /// </summary>
        private void LoadSettings()
        {
            
            switch (windowtype)
            {
                case WindowType.Tunnel:
                    // With no options object, EndpointSelection keeps the AnyAvailable value set
                    // by the constructor.
                    if (ServerOptionsConfigFile == null)
                    {
                        MessageBox.Show("Could not find configuration file");
                        break;
                    }
                    LoadBrowseTypes(ServerOptionsConfigFile.DatapoolComputerBrowseType);
                    cb_usestaticcache.Checked = ServerOptionsConfigFile.UseStaticCache;
                    cb_AddItemReconnect.Checked = ServerOptionsConfigFile.ReconnectFailtoAdd;
                    cb_ConnectOnStart.Checked = ServerOptionsConfigFile.ConnectOnStart;
                    // NumericUpDown.Value throws ArgumentOutOfRangeException for values outside
                    // the control's Minimum to Maximum, so stored numbers must fit the designer
                    // ranges.
                    nud_ConnectOnStartDelayTime.Value = ServerOptionsConfigFile.ConnectOnStartDelayTime;
                    cb_savecalculations.Checked = ServerOptionsConfigFile.SaveCalculations;
                    cb_GetPropertiesOnUknownBrowse.Checked = ServerOptionsConfigFile.GetPropertiesOnUknownBrowse;
                    // Picks the radio button whose text equals the stored value, which
                    // SaveSettings wrote from the same text. An unknown value falls back to the
                    // current identity and is logged.
                    var rb_tun = gb_ConnectAs.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Text == ServerOptionsConfigFile.ConnectAs);
                    if(rb_tun != null)
                        rb_tun.Checked = true;
                    else
                    {
                        rb_Currentidentity.Checked = true;
                        LogTrace.WriteError("Identity option: " + ServerOptionsConfigFile.ConnectAs + " is not valid. Selecting default option of launching user");
                    }
                    // Both callback buttons are set explicitly, so exactly one of them ends up
                    // checked.
                    rb_CallbackAnonymous.Checked = ServerOptionsConfigFile.CallbackAnonymous;
                    rb_CallbackCurrentIdentity.Checked = !ServerOptionsConfigFile.CallbackAnonymous;
                    // The reconnect box allows 0 to 3600 seconds.
                    nud_ReconnectTime.Value = ServerOptionsConfigFile.ReconnectSeconds;
                    // Enum.Parse here is case-sensitive and throws for a name that is not a
                    // DefaultEndPoint member.
                    EndpointSelection = (DefaultEndPoint)Enum.Parse(typeof(DefaultEndPoint), ServerOptionsConfigFile.Endpoint);
                    // Checking a radio button raises radiobutton_CheckedChanged, which sets
                    // EndpointSelection again from the buttons.
                    SetRadioButtons(EndpointSelection);
                    break;
                case WindowType.XiConfiguration:
                    if (WCFSettingsConfigFile == null)
                    {
                        MessageBox.Show("Could not find configuration file");
                        break;
                    }
                    SetupGrid(WCFSettingsConfigFile);
                    LoadBrowseTypes(ServerOptionsConfigFile.DatapoolComputerBrowseType);
                    
                    cb_usestaticcache.Checked = ServerOptionsConfigFile.UseStaticCache;
                    cb_AddItemReconnect.Checked = ServerOptionsConfigFile.ReconnectFailtoAdd;
                    cb_ConnectOnStart.Checked = ServerOptionsConfigFile.ConnectOnStart;
                    nud_ConnectOnStartDelayTime.Value = ServerOptionsConfigFile.ConnectOnStartDelayTime;
                    cb_savecalculations.Checked = ServerOptionsConfigFile.SaveCalculations;
                    cb_GetPropertiesOnUknownBrowse.Checked = ServerOptionsConfigFile.GetPropertiesOnUknownBrowse;
                    break;
                case WindowType.UAConfiguration:
                    LoadBrowseTypes(ServerOptionsConfigFile.DatapoolComputerBrowseType);
                    cb_usestaticcache.Checked = ServerOptionsConfigFile.UseStaticCache;
                    cb_AddItemReconnect.Checked = ServerOptionsConfigFile.ReconnectFailtoAdd;
                    cb_ConnectOnStart.Checked = ServerOptionsConfigFile.ConnectOnStart;
                    nud_ConnectOnStartDelayTime.Value = ServerOptionsConfigFile.ConnectOnStartDelayTime;
                    cb_savecalculations.Checked = ServerOptionsConfigFile.SaveCalculations;
                    
                    cb_GetPropertiesOnUknownBrowse.Checked = ServerOptionsConfigFile.GetPropertiesOnUknownBrowse;
                    // Sets the same browse boxes a second time from the same value, with the same
                    // result as the first call.
                    LoadBrowseTypes(ServerOptionsConfigFile.DatapoolComputerBrowseType);
                    break;
                case WindowType.ComConfiguration:
                    // The COM branch copies connection and monitoring options. The stored timeout
                    // is in milliseconds and is shown in seconds.
                    var arguments = Utilities.GetServiceArguments("OPC Expert Classic Server");

                    cb_ComConnectType.SelectedItem = ServerOptionsConfigFile.ComServerConnection;
                    tb_ComConnectionString.Text = ServerOptionsConfigFile.FullUrl();
                    cb_ComMonitorDataSourceServer.Checked = ServerOptionsConfigFile.MonitorComDataSourceConnection;
                    nud_keepalive.Value = ServerOptionsConfigFile.KeepAliveTime;
                    cb_Throwonenumbrowse.Checked = ServerOptionsConfigFile.ThrowOnEnumBrowse;
                    // For example, 300000 ms is shown as 300 seconds. The box accepts up to 3600.
                    nud_Connectiontimeout.Value = (decimal)TimeSpan.FromMilliseconds(ServerOptionsConfigFile.LastContactConnectionTimeout).TotalSeconds;
                    cb_RemoveCOMConnectionsCallbackFailure.Checked = ServerOptionsConfigFile.DisconnectWhenCallbackFail;
                    // Setting the keep-alive, monitor and callback boxes fires their
                    // CheckedChanged handlers, which enable or disable the dependent number boxes
                    // to match.
                    nud_callbackfailsallowed.Value = ServerOptionsConfigFile.CallbackFailAttempts;
                    break;
            }
            
        }

        /// <summary>
        /// Checks the radio button for a binding choice. None and AnyAvailable both map to "any
        /// binding", and any other value throws.
        /// </summary>
        private void SetRadioButtons(DefaultEndPoint EndpointSelection)
        {
            switch (EndpointSelection)
            {
                // rb_Anybinding starts checked from the designer, so checking it again fires no
                // CheckedChanged, and EndpointSelection stays None until the user picks a button.
                case DefaultEndPoint.None:
                    rb_Anybinding.Checked = true;
                    break;
                case DefaultEndPoint.AnyAvailable:
                    rb_Anybinding.Checked = true;
                    break;
                case DefaultEndPoint.Designated:
                    rb_DesignatedBinding.Checked = true;
                    break;
                case DefaultEndPoint.DesignatedSecureConnection:
                    rb_DesignatedBindingSecurity.Checked = true;
                    break;
                default:
                    throw new NotImplementedException("The security option \"" + EndpointSelection.ToString() + "\" is not implemented by the tunnel.");
            }
        }

        /// <summary>
        /// Fills the four fixed security rows from the WCF bindings. Schemes with no binding get an
        /// unchecked row with default port, "None" authentication and "None" security, so every
        /// scheme always has a row to save.
        /// </summary>
        private void SetupGrid(ServiceModelSectionGroup wcfsettings)
        {
            DataGridViewRow row = new DataGridViewRow();
            // AllowUserToAddRows is false, so there is no placeholder row, and the four rows line
            // up with iNamedpipe to iTCP.
            for (int i = 0; i < 4; i++)
            {
                dgv_DataGrid.Rows.Add();
            }

            // Throws out of SetupGrid, and so out of the constructor, for any WCF security mode or
            // credential type CreateBindings does not map.
            var Bindings = CreateBindings(wcfsettings);
            foreach (var binding in Bindings)
            {
                // If two bindings share a scheme, the later one overwrites that scheme's row.
                switch (binding.Scheme)
                {
                    case EndpointScheme.Net_Pipe:
                        // Inside each case a binding of this scheme exists, so Enable is always
                        // set to true here.
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Net_Pipe);
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iScheme].Value = "Named Pipe";
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iPort].Value = "N/A";
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iPort].ReadOnly = true;

                        ((dgv_DataGrid.Rows[iNamedpipe].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                        // Each combo cell gets its own list of enum names, which SaveSettings
                        // parses back with Enum.Parse. The pipe row offers only None and Transport
                        // security because SaveBindings rejects TransportWithMessageCredential for
                        // a pipe.
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iAuthentication].Value = binding.Credentialtype.ToString();

                        ((dgv_DataGrid.Rows[iNamedpipe].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString() };
                        dgv_DataGrid.Rows[iNamedpipe].Cells[iSecurity].Value = binding.Security.ToString();

                        break;
                    case EndpointScheme.Net_tcp:
                        dgv_DataGrid.Rows[iTCP].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Net_tcp);
                        dgv_DataGrid.Rows[iTCP].Cells[iScheme].Value = "TCP";
                        dgv_DataGrid.Rows[iTCP].Cells[iPort].Value = binding.Port;

                        ((dgv_DataGrid.Rows[iTCP].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                        dgv_DataGrid.Rows[iTCP].Cells[iAuthentication].Value = binding.Credentialtype.ToString();

                        ((dgv_DataGrid.Rows[iTCP].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                        dgv_DataGrid.Rows[iTCP].Cells[iSecurity].Value = binding.Security.ToString();

                        break;
                    case EndpointScheme.Http:
                        dgv_DataGrid.Rows[iHTTP].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Http);
                        dgv_DataGrid.Rows[iHTTP].Cells[iScheme].Value = "HTTP";
                        dgv_DataGrid.Rows[iHTTP].Cells[iPort].Value = binding.Port;

                        ((dgv_DataGrid.Rows[iHTTP].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                        dgv_DataGrid.Rows[iHTTP].Cells[iAuthentication].Value = binding.Credentialtype.ToString();

                        ((dgv_DataGrid.Rows[iHTTP].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                        dgv_DataGrid.Rows[iHTTP].Cells[iSecurity].Value = binding.Security.ToString();

                        break;
                    case EndpointScheme.Https:
                        dgv_DataGrid.Rows[iHTTPS].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Https);
                        dgv_DataGrid.Rows[iHTTPS].Cells[iScheme].Value = "HTTPS";
                        dgv_DataGrid.Rows[iHTTPS].Cells[iPort].Value = binding.Port;

                        ((dgv_DataGrid.Rows[iHTTPS].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                        dgv_DataGrid.Rows[iHTTPS].Cells[iAuthentication].Value = binding.Credentialtype.ToString();

                        ((dgv_DataGrid.Rows[iHTTPS].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                        dgv_DataGrid.Rows[iHTTPS].Cells[iSecurity].Value = binding.Security.ToString();

                        break;
                    // Named-pipe, TCP, HTTP and HTTPS bindings are the only schemes CreateBindings
                    // produces; any other scheme throws here.
                    default:
                        throw new NotSupportedException(binding.Scheme + " is not supported at this time.");

                }
            }

            //Just to make sure there is some options in the datagrid
            if (!Bindings.Exists(b => b.Scheme == EndpointScheme.Net_Pipe))
            {
                // Exists is false in these fallback blocks, so each default row starts unchecked
                // and is saved only if the user enables it.
                dgv_DataGrid.Rows[iNamedpipe].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Net_Pipe);
                dgv_DataGrid.Rows[iNamedpipe].Cells[iScheme].Value = "Named Pipe";
                dgv_DataGrid.Rows[iNamedpipe].Cells[iPort].Value = "N/A";
                dgv_DataGrid.Rows[iNamedpipe].Cells[iPort].ReadOnly = true;

                ((dgv_DataGrid.Rows[iNamedpipe].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                dgv_DataGrid.Rows[iNamedpipe].Cells[iAuthentication].Value = EndpointClientCredentialType.None.ToString(); ;

                ((dgv_DataGrid.Rows[iNamedpipe].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString() };
                dgv_DataGrid.Rows[iNamedpipe].Cells[iSecurity].Value = EndpointSecurity.None.ToString(); ;
            }

            if (!Bindings.Exists(b => b.Scheme == EndpointScheme.Http))
            {
                dgv_DataGrid.Rows[iHTTP].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Http);
                dgv_DataGrid.Rows[iHTTP].Cells[iScheme].Value = "HTTP";
                // The default ports are 58886 for HTTP, 58887 for HTTPS and 58888 for TCP.
                dgv_DataGrid.Rows[iHTTP].Cells[iPort].Value = DefaultHTTPPort;

                ((dgv_DataGrid.Rows[iHTTP].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                dgv_DataGrid.Rows[iHTTP].Cells[iAuthentication].Value = EndpointClientCredentialType.None.ToString();

                ((dgv_DataGrid.Rows[iHTTP].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                dgv_DataGrid.Rows[iHTTP].Cells[iSecurity].Value = EndpointSecurity.None.ToString();
            }

            if (!Bindings.Exists(b => b.Scheme == EndpointScheme.Https))
            {
                dgv_DataGrid.Rows[iHTTPS].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Https);
                dgv_DataGrid.Rows[iHTTPS].Cells[iScheme].Value = "HTTPS";
                dgv_DataGrid.Rows[iHTTPS].Cells[iPort].Value = DefaultHTTPSPort;

                ((dgv_DataGrid.Rows[iHTTPS].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                dgv_DataGrid.Rows[iHTTPS].Cells[iAuthentication].Value = EndpointClientCredentialType.None.ToString();

                ((dgv_DataGrid.Rows[iHTTPS].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                dgv_DataGrid.Rows[iHTTPS].Cells[iSecurity].Value = EndpointSecurity.None.ToString();
            }

            if (!Bindings.Exists(b => b.Scheme == EndpointScheme.Net_tcp))
            {
                dgv_DataGrid.Rows[iTCP].Cells[iEnable].Value = Bindings.Exists(b => b.Scheme == EndpointScheme.Net_tcp);
                dgv_DataGrid.Rows[iTCP].Cells[iScheme].Value = "TCP";
                dgv_DataGrid.Rows[iTCP].Cells[iPort].Value = DefaultTCPPort;

                ((dgv_DataGrid.Rows[iTCP].Cells[iAuthentication] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointClientCredentialType.None.ToString(), EndpointClientCredentialType.Windows.ToString(), EndpointClientCredentialType.X509Certificate.ToString() };
                dgv_DataGrid.Rows[iTCP].Cells[iAuthentication].Value = EndpointClientCredentialType.None.ToString();

                ((dgv_DataGrid.Rows[iTCP].Cells[iSecurity] as DataGridViewComboBoxCell)).DataSource = new List<string> { EndpointSecurity.None.ToString(), EndpointSecurity.Transport.ToString(), EndpointSecurity.TransportWithMessageCredential.ToString() };
                dgv_DataGrid.Rows[iTCP].Cells[iSecurity].Value = EndpointSecurity.None.ToString();
            }
        }

        /// <summary>
        /// Turns the WCF binding elements into Binding values for the grid: one per basicHttp,
        /// wsHttp and named-pipe element, and one per netTcp element except TcpDiscovery. Scheme
        /// comes from the element type, security from its mode and credential type from its
        /// transport settings.
        /// </summary>
        private List<Binding> CreateBindings(ServiceModelSectionGroup wcfsettings)
        {
            List<Binding> bindings = new List<Binding>();

            //first get the endpoints
            Uri nptbaseaddress = null;
            Uri httpbaseaddress = null;
            Uri httpsbaseaddress = null;
            Uri nbpbaseaddress = null;

            // The base addresses come from the first service's host, one per scheme; only the
            // first address of each scheme is used.
            var baseaddress = wcfsettings.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "net.tcp");
            if (baseaddress != null)
            {
                nptbaseaddress = new Uri(baseaddress.BaseAddress);
            }
            baseaddress = wcfsettings.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "http");
            if (baseaddress != null)
            {
                httpbaseaddress = new Uri(baseaddress.BaseAddress);
            }
            baseaddress = wcfsettings.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "https");
            if (baseaddress != null)
            {
                httpsbaseaddress = new Uri(baseaddress.BaseAddress);
            }
            // The net.pipe base address is kept in nbpbaseaddress, while nptbaseaddress holds the
            // net.tcp one.
            baseaddress = wcfsettings.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "net.pipe");
            if (baseaddress != null)
            {
                nbpbaseaddress = new Uri(baseaddress.BaseAddress);
            }

            //now get the bindings
            foreach (BasicHttpBindingElement httpbinding in wcfsettings.Bindings.BasicHttpBinding.Bindings)
            {

                Binding binding = default(Binding);

                binding.Scheme = EndpointScheme.Http;
                // The port is read straight from the http base address found above, so any
                // basicHttpBinding element needs an http base address in the service host.
                binding.Port = httpbaseaddress.Port;
                switch (httpbinding.Security.Mode)
                {
                    case BasicHttpSecurityMode.Message:
                        throw new NotImplementedException(httpbinding.Security.Mode + " is not supported.");
                    case BasicHttpSecurityMode.None:
                        binding.Security = EndpointSecurity.None;
                        break;
                    case BasicHttpSecurityMode.Transport:
                        binding.Security = EndpointSecurity.Transport;
                        break;
                    case BasicHttpSecurityMode.TransportCredentialOnly:
                        throw new NotImplementedException(httpbinding.Security.Mode + " is not supported.");
                    case BasicHttpSecurityMode.TransportWithMessageCredential:
                        binding.Security = EndpointSecurity.TransportWithMessageCredential; ;
                        break;
                    default:
                        throw new NotImplementedException(httpbinding.Security.Mode + " is not supported.");
                }
                // Only the transport credential type decides Credentialtype. This switch and the
                // other message-credential switches below assign nothing.
                switch (httpbinding.Security.Message.ClientCredentialType)
                {
                    case BasicHttpMessageCredentialType.Certificate:
                        break;
                    case BasicHttpMessageCredentialType.UserName:
                        break;
                }
                // Basic, Digest and NTLM credentials throw, which keeps the grid limited to None,
                // Windows and X.509 Certificate.
                switch (httpbinding.Security.Transport.ClientCredentialType)
                {
                    case HttpClientCredentialType.Basic:
                        throw new NotImplementedException(httpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case HttpClientCredentialType.Certificate:
                        binding.Credentialtype = EndpointClientCredentialType.X509Certificate;
                        break;
                    case HttpClientCredentialType.Digest:
                        throw new NotImplementedException(httpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case HttpClientCredentialType.None:
                        binding.Credentialtype = EndpointClientCredentialType.None;
                        break;
                    case HttpClientCredentialType.Ntlm:
                        throw new NotImplementedException(httpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case HttpClientCredentialType.Windows:
                        binding.Credentialtype = EndpointClientCredentialType.Windows;
                        break;
                    default:
                        throw new NotImplementedException(httpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                }

                bindings.Add(binding);
            }

            // Each wsHttpBinding element is shown as the HTTPS row, with its port taken from the
            // https base address.
            foreach (WSHttpBindingElement wshttpbinding in wcfsettings.Bindings.WSHttpBinding.Bindings)
            {
                Binding binding = default(Binding);

                binding.Scheme = EndpointScheme.Https;
                // The code reads the https base address directly, so a wsHttpBinding element needs
                // an https base address.
                binding.Port = httpsbaseaddress.Port;
                switch (wshttpbinding.Security.Mode)
                {
                    case SecurityMode.Message:
                        throw new NotImplementedException(wshttpbinding.Security.Mode + " is not supported.");
                    case SecurityMode.None:
                        binding.Security = EndpointSecurity.None;
                        break;
                    case SecurityMode.Transport:
                        binding.Security = EndpointSecurity.Transport;
                        break;
                    case SecurityMode.TransportWithMessageCredential:
                        binding.Security = EndpointSecurity.TransportWithMessageCredential; ;
                        break;
                    default:
                        throw new NotImplementedException(wshttpbinding.Security.Mode + " is not supported.");
                }
                switch (wshttpbinding.Security.Message.ClientCredentialType)
                {
                    case MessageCredentialType.Certificate:
                        break;
                    case MessageCredentialType.IssuedToken:
                        break;
                    case MessageCredentialType.None:
                        break;
                    case MessageCredentialType.UserName:
                        break;
                    case MessageCredentialType.Windows:
                        break;
                }
                switch (wshttpbinding.Security.Transport.ClientCredentialType)
                {
                    case System.ServiceModel.HttpClientCredentialType.Basic:
                        throw new NotImplementedException(wshttpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case System.ServiceModel.HttpClientCredentialType.Certificate:
                        binding.Credentialtype = EndpointClientCredentialType.X509Certificate;
                        break;
                    case System.ServiceModel.HttpClientCredentialType.Digest:
                        throw new NotImplementedException(wshttpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case System.ServiceModel.HttpClientCredentialType.None:
                        binding.Credentialtype = EndpointClientCredentialType.None;
                        break;
                    case System.ServiceModel.HttpClientCredentialType.Ntlm:
                        throw new NotImplementedException(wshttpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                    case System.ServiceModel.HttpClientCredentialType.Windows:
                        binding.Credentialtype = EndpointClientCredentialType.Windows;
                        break;
                    default:
                        throw new NotImplementedException(wshttpbinding.Security.Transport.ClientCredentialType + " is not supported.");
                }

                bindings.Add(binding);
            }
            // Named-pipe bindings always get None as credential type; only their security mode is
            // mapped.
            foreach (NetNamedPipeBindingElement npbinding in wcfsettings.Bindings.NetNamedPipeBinding.Bindings)
            {
                Binding binding = default(Binding);
                binding.Scheme = EndpointScheme.Net_Pipe;
                // The port is taken from the net.tcp base address found above. SetupGrid shows
                // "N/A" for the pipe row whatever this value is.
                binding.Port = nptbaseaddress.Port;
                binding.Credentialtype = EndpointClientCredentialType.None;
                switch (npbinding.Security.Mode)
                {
                    case NetNamedPipeSecurityMode.None:
                        binding.Security = EndpointSecurity.None;
                        break;
                    case NetNamedPipeSecurityMode.Transport:
                        binding.Security = EndpointSecurity.Transport;
                        break;
                    default:
                        throw new NotImplementedException(npbinding.Security.Mode + " is not supported.");
                }
                switch (npbinding.Security.Transport.ProtectionLevel)
                {
                    case ProtectionLevel.EncryptAndSign:
                        break;
                    case ProtectionLevel.None:
                        break;
                    case ProtectionLevel.Sign:
                        break;
                }

                bindings.Add(binding);
            }

            foreach (NetTcpBindingElement netTcpBinding in wcfsettings.Bindings.NetTcpBinding.Bindings)
            {
                // TcpDiscovery is kept out of the grid. SaveBindings recreates it on every save.
                if (netTcpBinding.Name == "TcpDiscovery")
                    continue;

                Binding binding = default(Binding);
                binding.Scheme = EndpointScheme.Net_tcp;
                // TCP bindings take their port from the net.tcp base address.
                binding.Port = nptbaseaddress.Port;
                switch (netTcpBinding.Security.Mode)
                {
                    case SecurityMode.Message:
                        throw new NotImplementedException(netTcpBinding.Security.Mode + " is not supported.");
                    case SecurityMode.None:
                        binding.Security = EndpointSecurity.None;
                        break;
                    case SecurityMode.Transport:
                        binding.Security = EndpointSecurity.Transport;
                        break;
                    case SecurityMode.TransportWithMessageCredential:
                        binding.Security = EndpointSecurity.TransportWithMessageCredential; ;
                        break;
                    default:
                        throw new NotImplementedException(netTcpBinding.Security.Mode + " is not supported.");
                }
                switch (netTcpBinding.Security.Message.ClientCredentialType)
                {
                    case MessageCredentialType.Certificate:
                        break;
                    case MessageCredentialType.IssuedToken:
                        break;
                    case MessageCredentialType.None:
                        break;
                    case MessageCredentialType.UserName:
                        break;
                    case MessageCredentialType.Windows:

                        break;
                }
                // Any other TCP credential type throws, with the security mode in the message
                // text.
                switch (netTcpBinding.Security.Transport.ClientCredentialType)
                {
                    case TcpClientCredentialType.Certificate:
                        binding.Credentialtype = EndpointClientCredentialType.X509Certificate;
                        break;
                    case TcpClientCredentialType.None:
                        binding.Credentialtype = EndpointClientCredentialType.None;
                        break;
                    case TcpClientCredentialType.Windows:
                        binding.Credentialtype = EndpointClientCredentialType.Windows;
                        break;
                    default:
                        throw new NotImplementedException(netTcpBinding.Security.Mode + " is not supported.");
                }
                bindings.Add(binding);
            }

            // The order follows the binding sections: HTTP, HTTPS, named pipe, then TCP.
            return bindings;
        }

        /// <summary>
        /// Rebuilds the first service's endpoint list: first the metadata and discovery endpoints,
        /// then four endpoints for each binding passed in.
        /// </summary>
        private void SaveEndpoints(List<Binding> bindings)
        {

            var endpoints = WCFSettingsConfigFile.Services.Services[0].Endpoints;
            // Clearing first means endpoints for disabled schemes disappear; SaveBindings has
            // already cleared this list once before.
            endpoints.Clear();
            // Needs the TcpDiscovery binding element that SaveBindings adds, which is why
            // SaveSettings calls SaveBindings first.
            foreach (var endpoint in CreateDiscoveryandMetaEndpoints())
                endpoints.Add(endpoint);

            // For example, with the pipe and TCP rows enabled the list ends with 2 + 4 + 4 = 10
            // endpoints.
            foreach (Binding binding in bindings)
            {
                List<ServiceEndpointElement> endpoint = null;
                switch (binding.Scheme)
                {
                    case EndpointScheme.Net_Pipe:
                        endpoint = CreateEndpoints(binding);
                        endpoint.ForEach(p => endpoints.Add(p));
                        break;
                    case EndpointScheme.Net_tcp:
                        endpoint = CreateEndpoints(binding);
                        endpoint.ForEach(p => endpoints.Add(p));
                        break;
                    case EndpointScheme.Http:
                        endpoint = CreateEndpoints(binding);
                        endpoint.ForEach(p => endpoints.Add(p));
                        break;
                    case EndpointScheme.Https:
                        endpoint = CreateEndpoints(binding);
                        endpoint.ForEach(p => endpoints.Add(p));
                        break;
                }
            }

        }

        /// <summary>
        /// Returns four endpoint elements for one scheme, each referring to the binding by name.
        /// Pipe and TCP endpoints expose ResourceManagement, Read, Write and Callback; HTTP and
        /// HTTPS expose ResourceManagement, Read, Write and Poll.
        /// </summary>
        private List<ServiceEndpointElement> CreateEndpoints(Binding binding)
        {
            List<ServiceEndpointElement> rtvEndpoints = new List<ServiceEndpointElement>();

            switch (binding.Scheme)
            {
                case EndpointScheme.Net_Pipe:
                    ServiceEndpointElement newpipeEndpoint = new ServiceEndpointElement();
                    newpipeEndpoint.Binding = "netNamedPipeBinding";
                    // The addresses are relative, so WCF joins each one to the service's base
                    // address of the same scheme, whose port SaveBindings has just updated.
                    newpipeEndpoint.Address = new Uri("ResourceManagement", UriKind.Relative);
                    newpipeEndpoint.BindingConfiguration = binding.Name;
                    newpipeEndpoint.Contract = "Xi.Contracts.IResourceManagement";
                    newpipeEndpoint.Name = "pipeResMgt";
                    rtvEndpoints.Add(newpipeEndpoint);
                    newpipeEndpoint = new ServiceEndpointElement();
                    newpipeEndpoint.Binding = "netNamedPipeBinding";
                    newpipeEndpoint.Address = new Uri("Read", UriKind.Relative);
                    newpipeEndpoint.BindingConfiguration = binding.Name;
                    newpipeEndpoint.Contract = "Xi.Contracts.IRead";
                    newpipeEndpoint.Name = "pipeRead";
                    rtvEndpoints.Add(newpipeEndpoint);
                    newpipeEndpoint = new ServiceEndpointElement();
                    newpipeEndpoint.Binding = "netNamedPipeBinding";
                    newpipeEndpoint.Address = new Uri("Write", UriKind.Relative);
                    newpipeEndpoint.BindingConfiguration = binding.Name;
                    newpipeEndpoint.Contract = "Xi.Contracts.IWrite";
                    newpipeEndpoint.Name = "pipeWrite";
                    rtvEndpoints.Add(newpipeEndpoint);
                    newpipeEndpoint = new ServiceEndpointElement();
                    newpipeEndpoint.Binding = "netNamedPipeBinding";
                    newpipeEndpoint.Address = new Uri("Callback", UriKind.Relative);
                    newpipeEndpoint.BindingConfiguration = binding.Name;
                    newpipeEndpoint.Contract = "Xi.Contracts.IRegisterForCallback";
                    newpipeEndpoint.Name = "pipeCallback";
                    rtvEndpoints.Add(newpipeEndpoint);
                    break;
                case EndpointScheme.Net_tcp:
                    ServiceEndpointElement newTCPEndpoint = new ServiceEndpointElement();
                    newTCPEndpoint.Binding = "netTcpBinding";
                    newTCPEndpoint.Address = new Uri("ResourceManagement", UriKind.Relative);
                    newTCPEndpoint.BindingConfiguration = binding.Name;
                    newTCPEndpoint.Contract = "Xi.Contracts.IResourceManagement";
                    newTCPEndpoint.Name = "tcpResMgt";
                    rtvEndpoints.Add(newTCPEndpoint);
                    newTCPEndpoint = new ServiceEndpointElement();
                    newTCPEndpoint.Binding = "netTcpBinding";
                    newTCPEndpoint.Address = new Uri("Read", UriKind.Relative);
                    newTCPEndpoint.BindingConfiguration = binding.Name;
                    newTCPEndpoint.Contract = "Xi.Contracts.IRead";
                    newTCPEndpoint.Name = "tcpRead";
                    rtvEndpoints.Add(newTCPEndpoint);
                    newTCPEndpoint = new ServiceEndpointElement();
                    newTCPEndpoint.Binding = "netTcpBinding";
                    newTCPEndpoint.Address = new Uri("Write", UriKind.Relative);
                    newTCPEndpoint.BindingConfiguration = binding.Name;
                    newTCPEndpoint.Contract = "Xi.Contracts.IWrite";
                    newTCPEndpoint.Name = "tcpWrite";
                    rtvEndpoints.Add(newTCPEndpoint);
                    newTCPEndpoint = new ServiceEndpointElement();
                    newTCPEndpoint.Binding = "netTcpBinding";
                    newTCPEndpoint.Address = new Uri("Callback", UriKind.Relative);
                    newTCPEndpoint.BindingConfiguration = binding.Name;
                    newTCPEndpoint.Contract = "Xi.Contracts.IRegisterForCallback";
                    newTCPEndpoint.Name = "tcpCallback";
                    rtvEndpoints.Add(newTCPEndpoint);
                    break;
                // The HTTP endpoints use "BasicHttp"-prefixed addresses and names and the
                // basicHttpBinding type; HTTPS uses wsHttpBinding.
                case EndpointScheme.Http:
                    ServiceEndpointElement newhttpEndpoint = new ServiceEndpointElement();
                    newhttpEndpoint.Binding = "basicHttpBinding";
                    newhttpEndpoint.Address = new Uri("BasicHttpResourceManagement", UriKind.Relative);
                    newhttpEndpoint.BindingConfiguration = binding.Name;
                    newhttpEndpoint.Contract = "Xi.Contracts.IResourceManagement";
                    newhttpEndpoint.Name = "basicHttpResourceManagement";
                    rtvEndpoints.Add(newhttpEndpoint);
                    newhttpEndpoint = new ServiceEndpointElement();
                    newhttpEndpoint.Binding = "basicHttpBinding";
                    newhttpEndpoint.Address = new Uri("BasicHttpRead", UriKind.Relative);
                    newhttpEndpoint.BindingConfiguration = binding.Name;
                    newhttpEndpoint.Contract = "Xi.Contracts.IRead";
                    newhttpEndpoint.Name = "basicHttpRead";
                    rtvEndpoints.Add(newhttpEndpoint);
                    newhttpEndpoint = new ServiceEndpointElement();
                    newhttpEndpoint.Binding = "basicHttpBinding";
                    newhttpEndpoint.Address = new Uri("BasicHttpWrite", UriKind.Relative);
                    newhttpEndpoint.BindingConfiguration = binding.Name;
                    newhttpEndpoint.Contract = "Xi.Contracts.IWrite";
                    newhttpEndpoint.Name = "basicHttpWrite";
                    rtvEndpoints.Add(newhttpEndpoint);
                    newhttpEndpoint = new ServiceEndpointElement();
                    newhttpEndpoint.Binding = "basicHttpBinding";
                    newhttpEndpoint.Address = new Uri("BasicHttpPoll", UriKind.Relative);
                    newhttpEndpoint.BindingConfiguration = binding.Name;
                    newhttpEndpoint.Contract = "Xi.Contracts.IPoll";
                    newhttpEndpoint.Name = "basicHttpPoll";
                    rtvEndpoints.Add(newhttpEndpoint);
                    break;
                case EndpointScheme.Https:
                    ServiceEndpointElement newhttpsEndpoint = new ServiceEndpointElement();
                    newhttpsEndpoint.Binding = "wsHttpBinding";
                    newhttpsEndpoint.Address = new Uri("ResourceManagement", UriKind.Relative);
                    newhttpsEndpoint.BindingConfiguration = binding.Name;
                    newhttpsEndpoint.Contract = "Xi.Contracts.IResourceManagement";
                    newhttpsEndpoint.Name = "wsHttpResMgt";
                    rtvEndpoints.Add(newhttpsEndpoint);
                    newhttpsEndpoint = new ServiceEndpointElement();
                    newhttpsEndpoint.Binding = "wsHttpBinding";
                    newhttpsEndpoint.Address = new Uri("Read", UriKind.Relative);
                    newhttpsEndpoint.BindingConfiguration = binding.Name;
                    newhttpsEndpoint.Contract = "Xi.Contracts.IRead";
                    newhttpsEndpoint.Name = "wsHttpRead";
                    rtvEndpoints.Add(newhttpsEndpoint);
                    newhttpsEndpoint = new ServiceEndpointElement();
                    newhttpsEndpoint.Binding = "wsHttpBinding";
                    newhttpsEndpoint.Address = new Uri("Write", UriKind.Relative);
                    newhttpsEndpoint.BindingConfiguration = binding.Name;
                    newhttpsEndpoint.Contract = "Xi.Contracts.IWrite";
                    newhttpsEndpoint.Name = "wsHttpWrite";
                    rtvEndpoints.Add(newhttpsEndpoint);
                    newhttpsEndpoint = new ServiceEndpointElement();
                    newhttpsEndpoint.Binding = "wsHttpBinding";
                    newhttpsEndpoint.Address = new Uri("Poll", UriKind.Relative);
                    newhttpsEndpoint.BindingConfiguration = binding.Name;
                    newhttpsEndpoint.Contract = "Xi.Contracts.IPoll";
                    newhttpsEndpoint.Name = "wsHttpPoll";
                    rtvEndpoints.Add(newhttpsEndpoint);
                    break;
            }
            
            return rtvEndpoints;
        }

        /// <summary>
        /// Creates the two endpoints added to every saved configuration: a mexTcpBinding metadata
        /// endpoint at "mex", and the Xi server discovery endpoint on the TcpDiscovery binding at
        /// "ServerDiscovery".
        /// </summary>
        List<ServiceEndpointElement> CreateDiscoveryandMetaEndpoints()
        {
            var rtvEndpoints = new List<ServiceEndpointElement>();

            // Found by name among the netTcp binding elements. If SaveBindings had not added it,
            // the null result would make reading discoverybinding.Name below throw.
            var discoverybinding =
                WCFSettingsConfigFile.Bindings.NetTcpBinding.Bindings.OfType<NetTcpBindingElement>()
                    .FirstOrDefault(b => b.Name == "TcpDiscovery");
            var newtcpEndpoint = new ServiceEndpointElement();
            newtcpEndpoint.Binding = "mexTcpBinding";
            newtcpEndpoint.Address = new Uri("mex", UriKind.Relative);
            newtcpEndpoint.Contract = "IMetadataExchange";
            newtcpEndpoint.Name = "metaData";
            rtvEndpoints.Add(newtcpEndpoint);
            newtcpEndpoint = new ServiceEndpointElement();
            newtcpEndpoint.Binding = "netTcpBinding";
            newtcpEndpoint.Address = new Uri("ServerDiscovery", UriKind.Relative);
            newtcpEndpoint.BindingConfiguration = discoverybinding.Name;
            newtcpEndpoint.Contract = "Xi.Contracts.IServerDiscovery";
            newtcpEndpoint.Name = "serverDiscovery";
            rtvEndpoints.Add(newtcpEndpoint);

            return rtvEndpoints;
        }

        /// <summary>
        /// Replaces all four WCF binding collections with elements built from the given Binding
        /// list, adds the hidden TcpDiscovery binding, and moves each scheme's base address to the
        /// chosen port. It changes the caller's list by adding the discovery binding to it.
        /// </summary>
        private void SaveBindings(List<Binding> bindings)
        {
            bool bModify = false;
            // All collections start empty. The name lookups below find only elements added earlier
            // in this same loop, so a binding is modified instead of added only when two entries
            // share a name.
            WCFSettingsConfigFile.Bindings.NetNamedPipeBinding.Bindings.Clear();
            WCFSettingsConfigFile.Bindings.NetTcpBinding.Bindings.Clear();
            WCFSettingsConfigFile.Bindings.BasicHttpBinding.Bindings.Clear();
            WCFSettingsConfigFile.Bindings.WSHttpBinding.Bindings.Clear();
            // Endpoints are cleared here and rebuilt afterwards by SaveEndpoints.
            WCFSettingsConfigFile.Services.Services[0].Endpoints.Clear();
            

            //this is a special TCP binding that we do not show to the user. 
            if (!bindings.Exists(b => b.Name == "TcpDiscovery"))
            {
                // The discovery binding shares the user's TCP port when TCP is enabled, e.g.
                // 60000, and otherwise uses 58888. Either way the net.tcp base address ends up on
                // that port.
                var porttouse = bindings.Exists(b => b.Scheme == EndpointScheme.Net_tcp)
                    ? bindings.First(b => b.Scheme == EndpointScheme.Net_tcp).Port
                    : DefaultTCPPort;
                // Added to the caller's list, so the loop below creates its element, and
                // SaveSettings filters it out by name before building the user endpoints.
                bindings.Add(new Binding(EndpointScheme.Net_tcp, EndpointSecurity.None, EndpointClientCredentialType.None, porttouse,
                    "TcpDiscovery"));
            }


            // Each scheme follows the same steps: find or create the element, map security and
            // credentials, raise the message size limits, add it unless it was modified in place,
            // then update the base address port.
            foreach (Binding newbinding in bindings)
            {
                switch (newbinding.Scheme)
                {
                    case EndpointScheme.Net_Pipe:
                        // FirstOrDefault on a collection cleared above returns null unless an
                        // earlier binding used the same name.
                        var netnamedpipebinding = WCFSettingsConfigFile.Bindings.NetNamedPipeBinding.Bindings.OfType<StandardBindingElement>().FirstOrDefault(b => b.Name == newbinding.Name) as NetNamedPipeBindingElement;
                        if (netnamedpipebinding == null)
                            netnamedpipebinding = new NetNamedPipeBindingElement(newbinding.Name);
                        else
                            bModify = true;

                        switch (newbinding.Security)
                        {
                            case EndpointSecurity.None:
                                netnamedpipebinding.Security.Mode = NetNamedPipeSecurityMode.None;
                                break;
                            case EndpointSecurity.Transport:
                                netnamedpipebinding.Security.Mode = NetNamedPipeSecurityMode.Transport;
                                break;
                            case EndpointSecurity.TransportWithMessageCredential:
                                throw new NotSupportedException(newbinding.Security + " security setting is not valid for a net pipe");
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }

                        // All three credential types pass for a pipe without changing the element;
                        // only the security mode is applied.
                        switch (newbinding.Credentialtype)
                        {
                            case EndpointClientCredentialType.None:
                                break;
                            case EndpointClientCredentialType.Windows:
                                break;
                            case EndpointClientCredentialType.X509Certificate:
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }

                        // int.MaxValue lifts the receive and buffer limits to their largest
                        // values.
                        netnamedpipebinding.MaxReceivedMessageSize = int.MaxValue;
                        netnamedpipebinding.MaxBufferSize = int.MaxValue;


                        // bModify is reset after each binding so the next one starts by assuming a
                        // new element.
                        if (!bModify)
                            WCFSettingsConfigFile.Bindings.NetNamedPipeBinding.Bindings.Add(netnamedpipebinding);

                        bModify = false;

                        //Now we need to check the port number.
                        //we need to update the port number in the base address

                        var baddress1 = WCFSettingsConfigFile.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "net.pipe");
                        //find the baseaddress
                        if (baddress1 != null)
                        {
                            var uri = new Uri(baddress1.BaseAddress);
                            if (uri.Port != newbinding.Port)
                            {
                                uri = new UriBuilder(uri.Scheme, uri.Host, newbinding.Port, uri.AbsolutePath).Uri;
                                baddress1.BaseAddress = uri.AbsoluteUri;
                            }
                        }
                        
                        break;
                    case EndpointScheme.Net_tcp:

                        // With TCP enabled, the user binding and TcpDiscovery both pass through
                        // this branch; they carry the same port, so the second base address update
                        // finds nothing to change.
                        var netTcpBinding = WCFSettingsConfigFile.Bindings.NetTcpBinding.Bindings.OfType<StandardBindingElement>().FirstOrDefault(b => b.Name == newbinding.Name) as NetTcpBindingElement;
                        if (netTcpBinding == null)
                            netTcpBinding = new NetTcpBindingElement(newbinding.Name);
                        else
                            bModify = true;

                        switch (newbinding.Security)
                        {
                            case EndpointSecurity.None:
                                netTcpBinding.Security.Mode = SecurityMode.None;
                                break;
                            case EndpointSecurity.Transport:
                                netTcpBinding.Security.Mode = SecurityMode.Transport;
                                break;
                            case EndpointSecurity.TransportWithMessageCredential:
                                netTcpBinding.Security.Mode = SecurityMode.TransportWithMessageCredential; ;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }
                        switch (newbinding.Credentialtype)
                        {
                            case EndpointClientCredentialType.None:
                                netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                                break;
                            case EndpointClientCredentialType.Windows:
                                netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                                break;
                            case EndpointClientCredentialType.X509Certificate:
                                netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }

                        netTcpBinding.MaxReceivedMessageSize = int.MaxValue;
                        netTcpBinding.MaxBufferSize = int.MaxValue;


                        if (!bModify)
                            WCFSettingsConfigFile.Bindings.NetTcpBinding.Bindings.Add(netTcpBinding);

                        bModify = false;
                        //Now we need to check the port number.
                        //we need to update the port number in the base address

                        var baddress2 = WCFSettingsConfigFile.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "net.tcp");
                        //find the baseaddress
                        if (baddress2 != null)
                        {
                            var uri = new Uri(baddress2.BaseAddress);

                            // A scheme with no base address in the service host keeps its binding,
                            // and no address is changed.
                            if (uri.Port != newbinding.Port)
                            {
                                uri = new UriBuilder(uri.Scheme, uri.Host, newbinding.Port, uri.AbsolutePath).Uri;
                                baddress2.BaseAddress = uri.AbsoluteUri;
                            }
                        }
                        break;
                    case EndpointScheme.Http:
                        // The HTTP row maps to a basicHttpBinding element, named after the
                        // Binding's Name.
                        var httpBinding = WCFSettingsConfigFile.Bindings.BasicHttpBinding.Bindings.OfType<StandardBindingElement>().FirstOrDefault(b => b.Name == newbinding.Name) as BasicHttpBindingElement;
                        if (httpBinding == null)
                            httpBinding = new BasicHttpBindingElement(newbinding.Name);
                        else
                            bModify = true;

                        switch (newbinding.Security)
                        {
                            case EndpointSecurity.None:
                                httpBinding.Security.Mode = BasicHttpSecurityMode.None;
                                break;
                            case EndpointSecurity.Transport:
                                httpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                                break;
                            case EndpointSecurity.TransportWithMessageCredential:
                                httpBinding.Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential; ;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }
                        switch (newbinding.Credentialtype)
                        {
                            case EndpointClientCredentialType.None:
                                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                                break;
                            case EndpointClientCredentialType.Windows:
                                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                                break;
                            case EndpointClientCredentialType.X509Certificate:
                                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }

                        httpBinding.MaxReceivedMessageSize = int.MaxValue;
                        httpBinding.MaxBufferSize = int.MaxValue;
                        if (!bModify)
                            WCFSettingsConfigFile.Bindings.BasicHttpBinding.Bindings.Add(httpBinding);
                        bModify = false;
                        //Now we need to check the port number.
                        //we need to update the port number in the base address

                        var baddress3 = WCFSettingsConfigFile.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "http");
                        //find the baseaddress
                        if (baddress3 != null)
                        {
                            var uri = new Uri(baddress3.BaseAddress);

                            if (uri.Port != newbinding.Port)
                            {
                                uri = new UriBuilder(uri.Scheme, uri.Host, newbinding.Port, uri.AbsolutePath).Uri;
                                baddress3.BaseAddress = uri.AbsoluteUri;
                            }
                        }
                        
                        break;
                    case EndpointScheme.Https:
                        // The HTTPS row maps to a wsHttpBinding element. Only its receive size
                        // limit is raised, and no buffer size is set.
                        var wshttpBinding = WCFSettingsConfigFile.Bindings.WSHttpBinding.Bindings.OfType<StandardBindingElement>().FirstOrDefault(b => b.Name == newbinding.Name) as WSHttpBindingElement;
                        if (wshttpBinding == null)
                            wshttpBinding = new WSHttpBindingElement(newbinding.Name);
                        else
                            bModify = true;

                        switch (newbinding.Security)
                        {
                            case EndpointSecurity.None:
                                wshttpBinding.Security.Mode = SecurityMode.None;
                                break;
                            case EndpointSecurity.Transport:
                                wshttpBinding.Security.Mode = SecurityMode.Transport;
                                break;
                            case EndpointSecurity.TransportWithMessageCredential:
                                wshttpBinding.Security.Mode = SecurityMode.TransportWithMessageCredential; ;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }
                        switch (newbinding.Credentialtype)
                        {
                            case EndpointClientCredentialType.None:
                                wshttpBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.None;
                                break;
                            case EndpointClientCredentialType.Windows:
                                wshttpBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Windows;
                                break;
                            case EndpointClientCredentialType.X509Certificate:
                                wshttpBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                                break;
                            default:
                                throw new NotSupportedException(newbinding.Security + " is not supported by the " + newbinding.Scheme + " binding.");
                        }

                        wshttpBinding.MaxReceivedMessageSize = int.MaxValue;
                        if (!bModify)
                            WCFSettingsConfigFile.Bindings.WSHttpBinding.Bindings.Add(wshttpBinding);
                        bModify = false;

                        //Now we need to check the port number.
                        //we need to update the port number in the base address

                        var baddress4 = WCFSettingsConfigFile.Services.Services[0].Host.BaseAddresses.OfType<BaseAddressElement>().FirstOrDefault(address => new Uri(address.BaseAddress).Scheme.ToLower() == "https");
                        //find the baseaddress
                        if (baddress4 != null)
                        {
                            var uri = new Uri(baddress4.BaseAddress);

                            if (uri.Port != newbinding.Port)
                            {
                                uri = new UriBuilder(uri.Scheme, uri.Host, newbinding.Port, uri.AbsolutePath).Uri;
                                baddress4.BaseAddress = uri.AbsoluteUri;
                            }
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// OK handler: validation or save failure keeps the dialog open; success closes it with
        /// DialogResult.OK, unless the verify-settings box is checked for a tunnel.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (!CheckArguments())
            {
                // btn_OK has no DialogResult of its own, so DialogResult.None keeps the form open.
                DialogResult = DialogResult.None;
                return;
            }


            if (!SaveSettings())
            {
                DialogResult = DialogResult.None;
                return;
            }


            // The verify checkbox is disabled and hidden in the designer; when checked for a
            // tunnel, this branch disables OK and leaves the dialog open.
            if (cb_VerifySettings.Checked && windowtype == WindowType.Tunnel)
            {
                btn_OK.Enabled = false;
            }
            else
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The Cancel button carries DialogResult.Cancel in the designer, which closes the dialog;
        /// nothing is saved.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Every case only breaks, so handling a stage changes no state.
        /// </summary>
        private void CheckStageResult(ConnectionTestUpdate update)
        {

            switch (update.Stage)
            {
                case TestingStage.ComServer:
                    break;
                case TestingStage.Network:
                    break;
                case TestingStage.XiServer:
                    break;
            }
        }

        private void btn_DefaultPort_Click(object sender, EventArgs e)
        {
            
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
           
            if (windowtype == WindowType.Tunnel)
            {
                
            }
        }

        /// <summary>
        /// Lists the DA servers on the entered computer in two parallel combos, ProgID and AppID at
        /// the same index, and selects the first pair. An empty computer name shows a five-second
        /// tooltip instead.
        /// </summary>
        private void btn_CompBrowse_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tb_UAWrappedServerComputer.Text))
            {
                tt_ToolTip.Show("Please enter a valid computer name",tb_UAWrappedServerComputer, 0, -40, 5000);
                return;
            }

            // Both combos are cleared together so their indices stay paired.
            cb_UAWrappedServerProgid.Items.Clear();
            cb_UAWrappedServerGuid.Items.Clear();
            this.Cursor= Cursors.WaitCursor;
            var comp = new EComputer(null, tb_UAWrappedServerComputer.Text);
            // The browse runs on the UI thread under a wait cursor, so the form does not respond
            // until the browse returns.
            List<EServer> da_comServers = comp.Browse(EComputer.BrowseType.DA).Cast<EServer>().ToList();

            foreach (var da_comServer in da_comServers)
            {
                cb_UAWrappedServerProgid.Items.Add(da_comServer.ProgID);
                cb_UAWrappedServerGuid.Items.Add(da_comServer.AppID);
            }
            // Setting the first combo's index raises cb_SelectedIndexChanged, which also sets the
            // other one; the second assignment then repeats the same index.
            if (da_comServers.Count > 0)
            {
                cb_UAWrappedServerProgid.SelectedIndex = 0;
                cb_UAWrappedServerGuid.SelectedIndex = 0;
            }
            this.Cursor = this.DefaultCursor;
        }

       
        /// <summary>
        /// Maps the three binding radio buttons to EndpointSelection. The designer wires all three
        /// to this handler, so it runs for the button being unchecked as well as the one being
        /// checked.
        /// </summary>
        private void radiobutton_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_Anybinding.Checked)
                EndpointSelection = DefaultEndPoint.AnyAvailable;
            else if (rb_DesignatedBinding.Checked)
                EndpointSelection = DefaultEndPoint.Designated;
            else if (rb_DesignatedBindingSecurity.Checked)
                EndpointSelection = DefaultEndPoint.DesignatedSecureConnection;
        }

        /// <summary>
        /// The user and password boxes are usable only while "Specific User" is checked;
        /// rb_SpecificUser starts disabled in the designer.
        /// </summary>
        private void rb_ThisUser_CheckedChanged(object sender, EventArgs e)
        {
            gb_ThisUser.Enabled = rb_SpecificUser.Checked;
        }

        #region Properties of SelectedIndex for ComboBox
        /// <summary>
        /// Raises PropertyChanged with a null sender and the name "InstallService" or
        /// "UninstallService", leaving the service work to the subscriber.
        /// </summary>
        private void cb_runAsService_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_runAsService.Checked)
            {
                PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("InstallService"));
            }
            else
            {
                PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("UninstallService"));
            }
        }
        
        /// <summary>
        /// Keeps the ProgID and GUID combos on the same index. For example, choosing index 2 in
        /// either combo sets both to 2.
        /// </summary>
        void cb_SelectedIndexChanged(object sender, EventArgs e)
        {
            var index = (sender as ComboBox).SelectedIndex;
            // Both handlers are detached while the indices are set, so the assignments do not call
            // this method again; they are attached again afterwards.
            cb_UAWrappedServerGuid.SelectedIndexChanged -= cb_SelectedIndexChanged;
            cb_UAWrappedServerProgid.SelectedIndexChanged -= cb_SelectedIndexChanged;
            cb_UAWrappedServerGuid.SelectedIndex = index;
            cb_UAWrappedServerProgid.SelectedIndex = index;
            cb_UAWrappedServerGuid.SelectedIndexChanged += cb_SelectedIndexChanged;
            cb_UAWrappedServerProgid.SelectedIndexChanged += cb_SelectedIndexChanged;
        }

        /// <summary>
        /// Typing in either combo clears both selections, so a typed value is no longer paired with
        /// a browsed server.
        /// </summary>
        void cb__TextUpdate(object sender, EventArgs e)
        {
            if (cb_UAWrappedServerGuid.SelectedIndex != -1)
                cb_UAWrappedServerGuid.SelectedIndex = -1;
            if (cb_UAWrappedServerProgid.SelectedIndex != -1)
                cb_UAWrappedServerProgid.SelectedIndex = -1;
        }
        #endregion

        /// <summary>
        /// Adds a computer from the add dialog in upper case. No duplicate check is made here;
        /// SaveXiCacheComputers writes a repeated name to the file only once.
        /// </summary>
        private void btn_AddCacheComputer_Click(object sender, EventArgs e)
        {
            Modals.AddCachedComputer addcachedprev = new Modals.AddCachedComputer();
            DialogResult addcacheres = addcachedprev.ShowDialog();
            if (addcacheres == DialogResult.OK)
            {
                // Upper-casing applies only to names added here; names loaded from the cache file
                // keep their stored case.
                AddToListview(addcachedprev.Computer.ToUpper(), addcachedprev.Port.ToString());
            }
        }

        private void btn_RemoveCachedComputer_Click(object sender, EventArgs e)
        {
            RemoveFromListView();
        }

        /// <summary>
        /// Removes every selected row. The Remove button is enabled only for a non-local selection,
        /// through lv_CachedComputers_SelectedIndexChanged.
        /// </summary>
        private void RemoveFromListView()
        {
            ListView.SelectedListViewItemCollection theselectedCollection = lv_CachedComputers.SelectedItems;
            foreach (ListViewItem eachItem in theselectedCollection)
            {
                lv_CachedComputers.Items.Remove(eachItem);
            }
        }

        /// <summary>
        /// Shows a status glyph in the first cell: green checkmark, dark-goldenrod question mark or
        /// red fail mark. The checkmark and fail mark use the WingDings font; any other character
        /// only changes the text.
        /// </summary>
        private void SetIconCharacter(ListViewItem item, string character)
        {
            if (character == Utilities.WingDings.CheckmarkChar)
            {
                item.Font = Utilities.WingDings.WingDingsFont;
                item.ForeColor = System.Drawing.Color.Green;
            }
            else if (character == Utilities.WingDings.QuestionChar)
            {
                // The question mark resets the first cell's style, dropping a WingDings font from
                // an earlier result.
                item.SubItems[0].ResetStyle();
                item.ForeColor = System.Drawing.Color.DarkGoldenrod;
            }
            else if (character == Utilities.WingDings.FailChar)
            {
                item.Font = Utilities.WingDings.WingDingsFont;
                item.ForeColor = System.Drawing.Color.Red;
            }
            // Because AddToListview turns off UseItemStyleForSubItems, these font and colour
            // changes touch only the status cell, not the computer or port cells.
            item.Text = character;

        }
        /// <summary>
        /// Adds a row with an untested status, the computer name in sub-item 1 and the port in
        /// sub-item 2, matching the indices read by the test and save code.
        /// </summary>
        private void AddToListview(string name, string port)
        {
            ListViewItem addcachedcomputer_item = new ListViewItem(Utilities.WingDings.WarningChar);
            // Must be false so the status glyph's font and colour do not spread to the name and
            // port cells.
            addcachedcomputer_item.UseItemStyleForSubItems = false;
            SetIconCharacter(addcachedcomputer_item, Utilities.WingDings.QuestionChar);
            addcachedcomputer_item.SubItems.Add(name);
            addcachedcomputer_item.SubItems.Add(port);
            // Tag holds the message shown when the row is selected; worker_RunWorkerCompleted
            // replaces it with the test result.
            addcachedcomputer_item.Tag = "No test has been run on the " + name + " computer yet.";
            lv_CachedComputers.Items.Add(addcachedcomputer_item);
        }

        /// <summary>
        /// Shows the selected row's Tag message in the info panel. With no selection the panel is
        /// cleared and Remove is disabled.
        /// </summary>
        private void lv_CachedComputers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lv_CachedComputers.SelectedItems.Count > 0)
            {
                string message = lv_CachedComputers.SelectedItems[0].Tag as string;
                web_ServerInfo.ResetText();
                web_ServerInfo.AddToWindow(message);
                // Remove is disabled when the selected computer is this machine, so the local
                // entry cannot be removed with the button.
                btn_RemoveCachedComputer.Enabled = !EComputer.IsLocalNameOrIp(lv_CachedComputers.SelectedItems[0].SubItems[1].Text);
            }
            else
            {
                web_ServerInfo.ResetText();
                btn_RemoveCachedComputer.Enabled = false; 
            }
                

        }

        /// <summary>
        /// If the separator box is empty or only whitespace when it loses focus, "-&gt;" is put
        /// back and a five-second tooltip is shown. Non-blank text is kept untrimmed.
        /// </summary>
        private void tb_XiSeparator_LostFocus(object sender, EventArgs e)
        {
            // The sender is tb_DatapoolSeparator, the only control this handler is attached to.
            if (string.IsNullOrEmpty((sender as TextBox).Text.Trim()))
            {
                tb_DatapoolSeparator.Text = "->";
                tt_ToolTip.Show("Separator can not be empty", tb_DatapoolSeparator, 0, -30, 5000);
            }
        }

        /// <summary>
        /// When the user picks XI or UA, the connection string is replaced by that type's default
        /// Expert discovery URL.
        /// </summary>
        void cb_ComConnectType_SelectedChangedCommitted(object sender, EventArgs e)
        {
            // new Uri throws UriFormatException if the current text is not an absolute URI.
            Uri host = new Uri(tb_ComConnectionString.Text);

            UriBuilder uri;
            if (cb_ComConnectType.SelectedItem.ToString() == "XI")
            {
                var url = XiServer.CreateExpertXiDiscoveryUrl(null);
                uri = new UriBuilder(url);
            }
            else
            {
                var url = UAServer.CreateExpertUADiscoveryUrl(null);
                uri = new UriBuilder(url);
            }

            // The new text comes only from the discovery URL, so any host or port typed earlier is
            // replaced.
            tb_ComConnectionString.Text = uri.ToString();
        }



        /// <summary>
        /// The startup delay box can be changed only while "connect on start" is checked; the group
        /// starts disabled in the designer.
        /// </summary>
        private void cb_ConnectOnStart_CheckedChanged(object sender, EventArgs e)
        {
            gb_ConnectOnStart.Enabled = cb_ConnectOnStart.Checked;
        }

        /// <summary>
        /// The failure count box is enabled only while "remove COM connections on callback failure"
        /// is checked.
        /// </summary>
        void cb_RemoveCOMConnectionsCallbackFailure_CheckedChanged(object sender, EventArgs e)
        {
            nud_callbackfailsallowed.Enabled = (sender as CheckBox).Checked;
        }



        /// <summary>
        /// Opens the UA settings dialog on the same UAServerConfiguration object that SaveSettings
        /// later reads the base address from.
        /// </summary>
        private void Btn_UAsettings_Click(object sender, EventArgs e)
        {
            Modals.UA_Configuration UAconfigDialog = new Modals.UA_Configuration(UAServerConfiguration);

            UAconfigDialog.ShowDialog();
            
        }

        /// <summary>
        /// The keep-alive box is enabled only while monitoring of the data source connection is
        /// checked.
        /// </summary>
        private void cb_ComMonitorDataSourceServer_CheckedChanged(object sender, EventArgs e)
        {

            nud_keepalive.Enabled = cb_ComMonitorDataSourceServer.Checked;

        }

        /// <summary>
        /// Input and output of one connection test. The host and port come from a list row, and
        /// Result is filled with the first message from the connection attempt. Being a struct, it
        /// is copied by value, so worker_DoWork reassigns e.Result after each change.
        /// </summary>
        public struct ConnectionTestSettings
        {
            public string host;
            public int port;
            public string username;
            public string password;
            public DefaultEndPoint defaultbindingtype;
            /// <summary>
            /// Stays null when the test returns at a cancellation check before any connection
            /// attempt.
            /// </summary>
            public ResourceInfo Result;
        }

        /// <summary>
        /// Kind of background test. worker_DoWork handles TestCOMServer, TestXiServer and
        /// TestUAServer; the Test button starts only TestUAServer.
        /// </summary>
        public enum Task
        {
            TestCOMServer = 0,
            TestXiServer = 1,
            TestUAServer = 2,
            TestTunnelledComputer = 3,
        }

        /// <summary>
        /// Which configuration the dialog edits; the constructor's switch maps each value to its
        /// tab pages, title and sizes.
        /// </summary>
        public enum WindowType
        {
            Tunnel = 0,
            XiConfiguration = 1,
            UAConfiguration = 2,
            ComConfiguration = 3,
        }

        /// <summary>
        /// Argument passed to RunWorkerAsync: the task kind plus a parameter that holds a boxed
        /// ConnectionTestSettings for the Xi and UA tests.
        /// </summary>
        public struct WorkerTask
        {
            public Task task;
            public object Parameter;
        }
        
    }
}
