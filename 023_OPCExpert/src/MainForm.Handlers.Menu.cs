using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CommonInterfaces.Modals;
using Debugging;
using Licensing;
using OPCExpert.Modals;
using Resources;
using Resources.InterProcess;
using Nodes = CommonInterfaces.Interfaces.Nodes;

namespace OPCExpert
{
    /// <summary>
    /// View, Tools and Help menus of the main window, and the menu of the XML archive servers.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region View > Servers

        /// <summary>The "Servers" entry only opens its list of server kinds.</summary>
        private void TSMI_ServersToShow_Click(object sender, EventArgs e)
        {
            TSMI_ServersToShow.ShowDropDown();
        }

        /// <summary>The list of server kinds stays open while kinds are ticked.</summary>
        private void TSMI_ServersToShowDropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) e.Cancel = true;
        }

        /// <summary>
        /// Shows or hides one kind of server in the trees. A kind that is shown again is browsed on
        /// the computers that were already browsed, so its servers appear.
        /// </summary>
        private void ToggleServerView(EComputer.BrowseType type)
        {
            EComputer.BrowseType before = ServerView;
            bool show = (ServerView & type) == 0;
            if (show) ServerView |= type;
            else ServerView &= ~type;
            if (!ShowServers(ServerView))
            {
                ServerView = before;
                return;
            }
            SaveConfigurationFile();
            if (!show || type == EComputer.BrowseType.UAMethods) return;
            foreach (EComputer computer in m_ResourceList.OfType<EComputer>().ToList())
            {
                if (computer.State == EComputer.ComputerState.Disconnected || !(computer.Tag is Nodes nodes) || !nodes.tnLeftTree.IsExpanded)
                    continue;
                bool check_base_state = true;
                computer.BrowseCount = 1;
                BackgroundBrowseSpecific(computer, type, ref check_base_state);
            }
        }

        private void TSMI_ViewAll_Click(object sender, EventArgs e)
        {
            EComputer.BrowseType before = ServerView;
            ServerView = EComputer.BrowseType.All | (ServerView & EComputer.BrowseType.UAMethods);
            if (!ShowServers(ServerView)) { ServerView = before; return; }
            SaveConfigurationFile();
            foreach (EComputer computer in m_ResourceList.OfType<EComputer>().ToList())
            {
                if (computer.State == EComputer.ComputerState.Disconnected || !(computer.Tag is Nodes nodes) || !nodes.tnLeftTree.IsExpanded)
                    continue;
                EComputer.BrowseType missing = EComputer.BrowseType.All & ~before;
                if (missing == 0) continue;
                bool check_base_state = true;
                // One browse per single kind that was hidden (BrowseCount counts the browses).
                List<EComputer.BrowseType> kinds = Enum.GetValues(typeof(EComputer.BrowseType)).Cast<EComputer.BrowseType>()
                    .Where(t => t != EComputer.BrowseType.None && t != EComputer.BrowseType.All && t != EComputer.BrowseType.Classic
                                && t != EComputer.BrowseType.UAMethods && (missing & t) == t).Distinct().ToList();
                computer.BrowseCount = kinds.Count;
                foreach (EComputer.BrowseType type in kinds)
                    BackgroundBrowseSpecific(computer, type, ref check_base_state);
            }
        }

        private void TSMI_ShowCSVServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.CSV);
        private void TSMI_ShowDAServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.DA);
        private void TSMI_ShowHDAServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.HDA);
        private void TSMI_ShowAandEServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.AE);
        private void TSMI_ShowXiServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.Xi);
        private void TSMI_ShowUaServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.UA);
        private void TSMI_ShowUAMethods_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.UAMethods);
        private void TSMI_ShowSQLServer_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.SQL);
        private void TSMI_ShowMQTTServers_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.MQTT);
        private void TSMI_ShowRestApiServer_Click(object sender, EventArgs e) => ToggleServerView(EComputer.BrowseType.REST);

        /// <summary>The "_Properties" topics of MQTT servers are hidden from, or shown in, the trees.</summary>
        private readonly List<KeyValuePair<TreeNode, TreeNode>> m_hidden_mqtt_properties = new List<KeyValuePair<TreeNode, TreeNode>>();

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TSMI_MQTT_PROPERTIES.Checked)
            {
                foreach (KeyValuePair<TreeNode, TreeNode> hidden in m_hidden_mqtt_properties)
                {
                    if (hidden.Key.TreeView == null && hidden.Value.TreeView != null)
                        hidden.Value.Nodes.Add(hidden.Key);
                }
                m_hidden_mqtt_properties.Clear();
                return;
            }
            foreach (EServer server in m_ResourceList.OfType<MqttServerSubscriber>().Cast<EServer>().ToList())
            {
                if (!(server.Tag is Nodes nodes)) continue;
                foreach (TreeNode root in new[] { nodes.tnLeftTree, nodes.tnRightTree })
                {
                    List<TreeNode> found = new List<TreeNode>();
                    CollectPropertyNodes(root, found);
                    foreach (TreeNode node in found)
                    {
                        m_hidden_mqtt_properties.Add(new KeyValuePair<TreeNode, TreeNode>(node, node.Parent));
                        node.Remove();
                    }
                }
            }
        }

        private static void CollectPropertyNodes(TreeNode node, List<TreeNode> found)
        {
            if (node == null) return;
            foreach (TreeNode child in node.Nodes)
            {
                if (child.Text == "_Properties") found.Add(child);
                else CollectPropertyNodes(child, found);
            }
        }

        #endregion

        #region View > Window

        private void debugWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DebugWindow == null || DebugWindow.IsDisposed) DebugWindow = new DebuggingTools.DebugWindow();
            DebugWindow.Show();
            DebugWindow.BringToFront();
        }

        private void groupSpamSubscriptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AvoidSpamSubscriptions = !AvoidSpamSubscriptions;
            groupSpamSubscriptionsToolStripMenuItem.Checked = AvoidSpamSubscriptions;
            WriteEventLog("OPC Expert", AvoidSpamSubscriptions
                ? "Items subscribed in quick succession are now grouped into one subscription call."
                : "Items are now subscribed one at a time.");
        }

        /// <summary>Starts the OPC Expert System Tray assistant unless it already runs.</summary>
        private void systemTrayIconToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (oSystemTrayLock)
            {
                try
                {
                    if (Process.GetProcessesByName("OPC Expert System Tray").Length > 0)
                    {
                        WriteEventLog("OPC Expert", "The system tray icon is already running.");
                        return;
                    }
                    string path = Path.Combine(Program.ResourceFolder, "OPC Expert System Tray.exe");
                    if (!File.Exists(path))
                        path = Program.ExtractResource("OPC_Expert_System_Tray", path, false);
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        WriteEventError("OPC Expert", "\"OPC Expert System Tray.exe\" was not found.");
                        return;
                    }
                    Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) });
                    BRunSystemTray = true;
                    WriteEventLog("OPC Expert", "Started the system tray icon.");
                }
                catch (Exception ex)
                {
                    WriteEventError("OPC Expert", "The system tray icon could not be started: {0}", ex.Message);
                }
            }
        }

        /// <summary>Sets how often (ms) the item lists are redrawn.</summary>
        private void windowRefreshRateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (RequestStringInput input = new RequestStringInput("Window refresh rate in milliseconds (currently " + t_GuiUpdate.Interval + "):"))
            {
                input.Text = "Window Refresh Rate";
                if (input.ShowDialog() != DialogResult.OK) return;
                if (!int.TryParse(input.sUserInput, out int rate) || rate < 10)
                {
                    CustomMessageBox.CustomShowDialog("Enter a number of milliseconds of at least 10.", "Window Refresh Rate");
                    return;
                }
                t_GuiUpdate.Interval = rate;
                ExpertConfiguration.Options.WindowRefreshRate = rate;
                SaveConfigurationFile();
            }
        }

        private void windowSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            windowSizeToolStripMenuItem.ShowDropDown();
        }

        private void positionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            positionToolStripMenuItem.ShowDropDown();
        }

        private Rectangle WorkingArea => Screen.FromControl(this).WorkingArea;

        private void SetWindowBounds(Rectangle bounds)
        {
            WindowState = FormWindowState.Normal;
            Bounds = bounds;
        }

        private void positionAttopOfScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(area.X, area.Y, area.Width, area.Height / 2));
        }

        private void positionAtbottomOfScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(area.X, area.Y + area.Height / 2, area.Width, area.Height - area.Height / 2));
        }

        private void positionAtlleftOfScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(area.X, area.Y, area.Width / 2, area.Height));
        }

        private void positionAtTherightOfScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(area.X + area.Width / 2, area.Y, area.Width - area.Width / 2, area.Height));
        }

        private void centerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            CenterToScreen();
        }

        private void makewideToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(area.X, Math.Max(area.Y, Top), area.Width, Math.Min(Height, area.Height)));
        }

        private void makeShortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Rectangle area = WorkingArea;
            SetWindowBounds(new Rectangle(Left, Top, Width, Math.Max(MinimumSize.Height, area.Height / 3)));
        }

        /// <summary>
        /// Expert Server Setup: starts the Xi server of OPC Expert when it does not run yet, and
        /// shows or hides its "Expert Server" node in the source tree.
        /// </summary>
        private void TSMI_ExpertServer_Click(object sender, EventArgs e)
        {
            if (ExpertXiServer == null || !ExpertXiServer.Initialized)
            {
                new Thread(() =>
                {
                    StartXiServer();
                    if (ExpertXiServer != null && ExpertXiServer.Initialized)
                        BeginInvoke(new MethodInvoker(() => ShowExpertServerNode(true)));
                }) { IsBackground = true }.Start();
                return;
            }
            ShowExpertServerNode(!TSMI_ExpertServer.Checked);
        }

        private void ShowExpertServerNode(bool show)
        {
            tvLeftTree.HideServerNode();
            if (show) tvLeftTree.ShowServerNode();
            TSMI_ExpertServer.Checked = show;
        }

        #endregion

        #region Tools

        /// <summary>Tools &gt; Add Mimic: a mimic of the server selected in the tree.</summary>
        private void addMimicToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!(FocusedTree.SelectedNode?.Tag is EServer))
            {
                CustomMessageBox.CustomShowDialog("Select the OPC server to mimic in the tree first.", "Add Mimic");
                return;
            }
            TSB_AddMimic_Click(sender, e);
        }

        /// <summary>Adds an OPC Expert user account (Settings\UserAccounts.xml).</summary>
        private void accountManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Access_Control_Manager.UserAccountManager accounts = File.Exists(Program.ExpertUserAccountPath)
                    ? Access_Control_Manager.UserAccountManager.Parse(Program.ExpertUserAccountPath)
                    : new Access_Control_Manager.UserAccountManager();
                if (accounts == null) accounts = new Access_Control_Manager.UserAccountManager();
                accounts.FilePath = Program.ExpertUserAccountPath;
                using (AddOPCExpertUserAccount dialog = new AddOPCExpertUserAccount(accounts))
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    accounts.AddAccount(dialog.Username, dialog.Password, dialog.Description);
                    accounts.Save();
                    WriteEventLog("OPC Expert", "Added the user account \"{0}\".", dialog.Username);
                }
            }
            catch (Exception ex)
            {
                WriteEventError("OPC Expert", "The user account could not be added: {0}", ex.Message);
            }
        }

        /// <summary>Historian: the historical (HDA) servers are shown in the trees.</summary>
        private void Historian_Click(object sender, EventArgs e)
        {
            if ((ServerView & EComputer.BrowseType.HDA) == 0)
                ToggleServerView(EComputer.BrowseType.HDA);
        }

        private void SetClientLoggingLevel(FilterChoices level)
        {
            LogTrace.ChangeLoggingLevel(level);
            ExpertConfiguration.Options.LoggingChoice = level.ToString();
            SaveConfigurationFile();
            LoggingLevelHigh.Checked = level == FilterChoices.Debug;
            LoggingLevelMedium.Checked = level == FilterChoices.Warning;
            LoggingLevelLow.Checked = level == FilterChoices.Error;
            LoggingLevelNone.Checked = level == FilterChoices.Off;
            WriteEventLog("OPC Expert", "Logging level set to \"{0}\".", level);
        }

        private void LoggingLevelHigh_Click(object sender, EventArgs e) => SetClientLoggingLevel(FilterChoices.Debug);
        private void LoggingLevelMedium_Click(object sender, EventArgs e) => SetClientLoggingLevel(FilterChoices.Warning);
        private void LoggingLevelLow_Click(object sender, EventArgs e) => SetClientLoggingLevel(FilterChoices.Error);
        private void LoggingLevelNone_Click(object sender, EventArgs e) => SetClientLoggingLevel(FilterChoices.Off);

        /// <summary>The "Recommended Setup" entry only opens its list.</summary>
        private void defaultSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TSMI_recommended_setup.ShowDropDown();
        }

        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunRecommendedSetup(false, Assembly.GetExecutingAssembly().Location);
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ExpertOptions == null || ExpertOptions.IsDisposed)
            {
                ExpertOptions = new ExpertModals.Options();
                ExpertOptions.PropertyChanged += this.OptionsUpdate;
            }
            ExpertOptions.StartPosition = FormStartPosition.CenterParent;
            ExpertOptions.ShowDialog(this);
        }

        /// <summary>
        /// Rescue: the OPC interfaces (OPC Core Components registration) of this computer are
        /// checked and registered again when broken. Undo rescue removes what was registered.
        /// </summary>
        private void rescueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EComputer computer = m_localcomputer ?? new EComputer(null, Environment.MachineName);
            if (computer.CheckOPCInterfaces(out string problem))
            {
                CustomMessageBox.CustomShowDialog("The OPC interfaces of " + computer.UserFriendlyName + " are in order; nothing to rescue.", "Rescue");
                return;
            }
            if (EComputer.RegisterOPCInterfaces())
            {
                if (!ComputersRescued.Contains(computer.BrowsePath)) ComputersRescued.Add(computer.BrowsePath);
                TSMI_undoRescue.Enabled = true;
                WriteEventLog(computer.UserFriendlyName, "Rescued the OPC interfaces of {0} ({1}).", computer.UserFriendlyName, problem);
            }
            else
                WriteEventError(computer.UserFriendlyName, "The OPC interfaces of {0} could not be registered ({1}).", computer.UserFriendlyName, problem);
        }

        private void undoRescueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (string name in ComputersRescued.ToList())
            {
                EComputer computer = m_ResourceList.OfType<EComputer>().FirstOrDefault(c => c.BrowsePath == name) ?? new EComputer(null, name);
                if (computer.UnRegisterOPCInterfaces())
                {
                    ComputersRescued.Remove(name);
                    WriteEventLog(computer.UserFriendlyName, "Undid the rescue of {0}.", computer.UserFriendlyName);
                }
                else
                    WriteEventError(computer.UserFriendlyName, "The rescue of {0} could not be undone.", computer.UserFriendlyName);
            }
            TSMI_undoRescue.Enabled = ComputersRescued.Count > 0;
        }

        /// <summary>Checks the ports of the default port list on the selected computer (or this one).</summary>
        private void portScanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EComputer computer = FocusedTree.SelectedNode?.Tag as EComputer ?? m_localcomputer;
            string host = computer?.BrowsePath ?? Environment.MachineName;
            List<int> ports = (ExpertConfiguration.Options.DefaultPortBrowseList ?? "")
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => int.TryParse(p, out int port) ? port : -1).Where(p => p > 0).ToList();
            if (ports.Count == 0) ports = DefaultMonitorPorts.Keys.Select(p => (int)p).ToList();
            WriteEventLog(host, "Scanning ports {0} on {1}...", string.Join(", ", ports), host);
            new Thread(() =>
            {
                CommonInterfaces.ComputerPortScan scan = new CommonInterfaces.ComputerPortScan(host, ports);
                List<int> open = scan.StartAsyncPortChecks();
                foreach (int port in ports)
                {
                    string name = DefaultMonitorPorts.TryGetValue((ushort)port, out string known) ? " (" + known + ")" : "";
                    if (open.Contains(port))
                        WriteEventLog(host, "Port {0}{1} on {2} is open.", port, name, host);
                    else
                        WriteEventLog(ResourceInfo.Level.Warning, host, "Port {0}{1} on {2} is closed{3}.", port, name, host,
                            scan.dErrorMessages.TryGetValue(port, out string error) ? ": " + error : "");
                }
            }) { IsBackground = true }.Start();
        }

        private void clientToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new Network.Client().Show();
        }

        private void serverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new Network.Server().Show();
        }

        /// <summary>Snapshot of OPC settings of this computer.</summary>
        private void snapshotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<string> computers = new List<string> { Environment.MachineName };
            using (global::Snapshot.DisplaySnapShot snapshot = new global::Snapshot.DisplaySnapShot(computers, false, false, "", true, false))
                snapshot.ShowDialog(this);
        }

        /// <summary>Opens a trend saved by a trend window.</summary>
        private void importTrendToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog opener = new OpenFileDialog())
            {
                opener.Filter = "Trend files (*.xml)|*.xml|All files (*.*)|*.*";
                if (opener.ShowDialog() != DialogResult.OK) return;
                try
                {
                    Resources.Modals.TrendClient trend = new Resources.Modals.TrendClient();
                    using (XmlReader reader = XmlReader.Create(opener.FileName))
                    {
                        reader.MoveToContent();
                        trend.ReadXml(reader);
                    }
                    trend.Text = Path.GetFileNameWithoutExtension(opener.FileName);
                    trend.Show();
                    trend.LoadConfigStart();
                }
                catch (Exception ex)
                {
                    WriteEventError("OPC Expert", "The trend \"{0}\" could not be imported: {1}", opener.FileName, ex.Message);
                }
            }
        }

        /// <summary>Creates (or opens) an MS SQL database for archiving and reports its tables.</summary>
        private void TSMI_CreateSQLDatabase_Click(object sender, EventArgs e)
        {
            using (SQLArchive sqlform = new SQLArchive(SQLArchive.SQLTYPE.MSSQL, false))
            {
                if (sqlform.ShowDialog() != DialogResult.OK || sqlform.m_ChoosenSQLServer == null) return;
                SQLArchiveServer server = new SQLArchiveServer(sqlform.m_ChoosenSQLServer.Parent, sqlform.m_ChoosenSQLServer.SQLServerName,
                    sqlform.m_ChoosenSQLServer.DatabaseName, sqlform.m_ChoosenSQLServer.TableName, false);
                new Thread(() =>
                {
                    try
                    {
                        server.SetAuthentication(sqlform.m_ChoosenSQLServer.GetCredentials(), null);
                        server.Connect();
                        if (server.Connected)
                            WriteEventLog(server.UserFriendlyName, "The database \"{0}\" is ready on {1}.", sqlform.m_ChoosenSQLServer.DatabaseName, sqlform.m_ChoosenSQLServer.SQLServerName);
                        if (server.ResourceInfo.Count > 0) SendMessageToListView(server.ResourceInfo);
                        server.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        WriteEventError(server.UserFriendlyName, "The database could not be created: {0}", ex.Message);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        #endregion

        #region XML archive server menu

        private EXMLServer SelectedXmlServer => FocusedTree.SelectedNode?.Tag as EXMLServer;

        /// <summary>Opens the server's XML archive file.</summary>
        private void TSMI_EditXmlServer_Click(object sender, EventArgs e)
        {
            EXMLServer server = SelectedXmlServer;
            if (server == null) return;
            if (!File.Exists(server.FilePath))
            {
                CustomMessageBox.CustomShowDialog("The archive file \"" + server.FilePath + "\" does not exist yet.", server.UserFriendlyName);
                return;
            }
            Process.Start(new ProcessStartInfo(server.FilePath) { UseShellExecute = true });
        }

        private void TSMI_DeleteXmlServer_Click(object sender, EventArgs e)
        {
            EXMLServer server = SelectedXmlServer;
            if (server == null) return;
            if (CustomMessageBox.CustomShowDialog("Delete the XML archive \"" + server.UserFriendlyName + "\"?", "OPC Expert",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, null, null, 340) != DialogResult.Yes)
                return;
            server.Disconnect();
            DeleteServerFromCache(server);
            DeleteResource(server);
        }

        private void TSMI_EraseAllData_Click(object sender, EventArgs e)
        {
            EXMLServer server = SelectedXmlServer;
            if (server == null) return;
            if (CustomMessageBox.CustomShowDialog("Erase all data archived in \"" + server.FilePath + "\"?", "OPC Expert",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null, null, 340) != DialogResult.Yes)
                return;
            try
            {
                if (File.Exists(server.FilePath)) File.Delete(server.FilePath);
                server.ReInitializeDocument();
                WriteEventLog(server.UserFriendlyName, "Erased the data of \"{0}\".", server.FilePath);
            }
            catch (Exception ex)
            {
                WriteEventError(server.UserFriendlyName, "The data could not be erased: {0}", ex.Message);
            }
        }

        /// <summary>Writes the current values of the archived items to the file now.</summary>
        private void TSMI_TakeDataSnapshot_Click(object sender, EventArgs e)
        {
            EXMLServer server = SelectedXmlServer;
            if (server == null) return;
            if (server.TriggerArchive())
                WriteEventLog(server.UserFriendlyName, "Archived a snapshot of the data to \"{0}\".", server.FilePath);
            else
                WriteEventError(server.UserFriendlyName, "The data snapshot could not be archived.");
        }

        #endregion

        #region Help

        private const string OnlineHelpUrl = "https://productsite.example/support";

        private void TSMI_Help_Click(object sender, EventArgs e)
        {
            TSMI__OnlineHelp_Click(sender, e);
        }

        private void TSMI__OnlineHelp_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(OnlineHelpUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                WriteEventError("OPC Expert", "The online help ({0}) could not be opened: {1}", OnlineHelpUrl, ex.Message);
            }
        }

        private void commandLineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (HTMLForm help = new HTMLForm())
            {
                help.sErrors = "";
                help.ShowDialog(this);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string licence = LicenseManagerStatic.Licensed
                ? "Licensed (" + LicenseManagerStatic.LicenseType + ")" + (LicenseManagerStatic.MaintenanceExpired ? ", annual maintenance expired" : "")
                : "Not licensed (demo mode)";
            CustomMessageBox.CustomShowDialog("OPC Expert v." + Program.Version + Environment.NewLine +
                                              "Licence: " + licence + Environment.NewLine +
                                              "Computer: " + Environment.MachineName + Environment.NewLine +
                                              "Runtime: " + Environment.Version, "About OPC Expert");
        }

        /// <summary>Help &gt; Activation: the licence of this computer; the title follows any change.</summary>
        private void activationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (Activation activation = new Activation())
            {
                activation._RemoveLicence += RemoveLocalLicence;
                // As for a remote server: a key entered is stored and checked, a wrong one is refused.
                if (activation.ShowDialog(this) == DialogResult.OK && activation.HasActivationKey)
                {
                    Licensing.LicenseManager.InformationPack pack = LicenseManagerStatic.Information;
                    pack.Name = activation.NewPack.Name;
                    pack.Company = activation.NewPack.Company;
                    pack.Email = activation.NewPack.Email;
                    pack.Phone = activation.NewPack.Phone;
                    pack.LicenseKey = activation.NewPack.LicenseKey;
                    LicenseManagerStatic.SetActivationInfoStatic(pack);
                    if (LicenseManagerStatic.ForceLicenseCheck(out string reason, out bool reboot))
                        WriteEventLog("Licensing", "Successfully activated OPC Expert on this computer.");
                    else
                        WriteEventError("Licensing", "Did not successfully activate OPC Expert on this computer. {0}", reason);
                }
            }
            SetTitle(LicenseManagerStatic.Licensed, LicenseManagerStatic.MaintenanceExpired, LicenseManagerStatic.LicensedDateExpired,
                string.IsNullOrEmpty(sFullSaveFilePath) ? "" : Path.GetFileName(sFullSaveFilePath));
        }

        /// <summary>Removes the licence key of this computer; true when it is no longer licensed.</summary>
        private bool RemoveLocalLicence()
        {
            Licensing.LicenseManager.InformationPack pack = LicenseManagerStatic.Information;
            pack.LicenseKey = "";
            LicenseManagerStatic.SetActivationInfoStatic(pack);
            LicenseManagerStatic.ForceLicenseCheck(out string info, out bool reboot);
            WriteEventLog("OPC Expert", "The licence of this computer was removed.");
            return !LicenseManagerStatic.Licensed;
        }

        #endregion
    }
}
