using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
using OPCExpert;
using Resources;
using Xunit;

namespace OPCExpert.Tests
{
    /// <summary>
    /// A UA plug-in server on this computer, set up as the client sets one up: UAServerCreator writes the host's
    /// .exe.config for 054's Simulation plug-in on the discovery port the client scans, and the host (045) runs it
    /// under mono-service, as the README starts it.
    /// </summary>
    public sealed class LocalSimulationServer : IDisposable
    {
        public const string Url = "opc.tcp://localhost:4840/Simulation";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "opcexpert-local-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_host;

        /// <summary>The host's calculation file (Add Calculation writes it), in the Settings folder beside its own.</summary>
        private static string Calculations => Path.Combine(Path.GetDirectoryName(Bin.TrimEnd('/')), "Settings", "Simulation Calculations.csv");

        public LocalSimulationServer() : this(Url) { }

        /// <summary>The server on the URL given (its port is waited for).</summary>
        internal LocalSimulationServer(string url)
        {
            File.Delete(Calculations);
            // An alarm calculation, whose condition the host publishes from its start: active while Plant.Trip is 1.
            Resources.InterProcess.CsvCalculationFile.WriteToCSV(Calculations, "TripAlarm", "Alarm(Item(\"Plant.Trip\"))", typeof(bool), 500);
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"Tank Simulation\"><Branch Name=\"Plant\" ItemID=\"Plant\">" +
                "<Item Name=\"Temperature\" ItemID=\"Plant.Temperature\" DataType=\"System.Double\" Writeable=\"True\" Value=\"21.5\" />" +
                "<Item Name=\"Trip\" ItemID=\"Plant.Trip\" DataType=\"System.Int32\" Writeable=\"True\" Value=\"0\" /></Branch></SimulationDevice>");
            var creator = new UAServerCreator("Simulation", url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());
            m_host = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe \"-l:" + Path.Combine(m_directory, "host.lock") + "\" \"-d:" + Bin + "\" \"" +
                Path.Combine(Bin, "OPC Expert UA Server.exe") + "\" \"" + creator.ExeConfigurationPath + "\"") { UseShellExecute = false });
            // Up once it has loaded the plug-in (its Item ID Map is written) and listens.
            string map = Path.Combine(m_directory, "Simulation Item ID Map.csv");
            Stopwatch watch = Stopwatch.StartNew();
            while (!(File.Exists(map) && Listening(new Uri(url).Port)) && !m_host.HasExited && watch.Elapsed < TimeSpan.FromSeconds(60)) Thread.Sleep(200);
            Assert.False(m_host.HasExited, "The UA server host ended.");
        }

        private static bool Listening(int port)
        {
            try { using (new TcpClient("localhost", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            if (!m_host.HasExited) m_host.Kill();
            m_host.WaitForExit(10000);
            File.Delete(Calculations);
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The client's jobs on a UA server found on this computer, through the main window's menus as a user runs them.
    /// </summary>
    public class LocalServerTests : IClassFixture<LocalSimulationServer>
    {
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Pumps the window's messages until the condition holds (at most 30 s).</summary>
        static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30)) { Application.DoEvents(); Thread.Sleep(50); }
            return condition();
        }

        static MainForm Start()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            MainForm form = new MainForm(new[] { "-noprompt" });
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Right-clicks the control (on the node given, else its selected node or row): the control gets the context-menu
        /// message a right click sends it, and opens its menu; then the menu's entry is clicked (or the choice of that
        /// name on the entry's drop-down, as Connect &gt; Refresh).
        /// </summary>
        internal static void RightClick(MainForm form, Control control, string entry, TreeNode node = null, string choice = null)
        {
            ContextMenuStrip menu = Field<ContextMenuStrip>(form, "cmsRightClick");
            control.Focus();
            node = node ?? (control as TreeView)?.SelectedNode;
            Point point = control.PointToScreen(node != null ? node.Bounds.Location + new Size(2, 2) : new Point(10, 10));
            Message message = Message.Create(control.Handle, 0x7B /* WM_CONTEXTMENU */, control.Handle, (IntPtr)((point.Y << 16) | point.X));
            control.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { message });
            Application.DoEvents();
            ToolStripMenuItem item = Field<ToolStripMenuItem>(form, entry);
            // An entry of a submenu (More...) shows once its submenu opens.
            (item.OwnerItem as ToolStripMenuItem)?.ShowDropDown();
            Assert.True(item.Visible, entry + " is not on the menu.");
            if (choice != null)
            {
                item.ShowDropDown();
                item = item.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == choice);
                Assert.True(item.Available, choice + " is not on the menu of " + entry + ".");
            }
            // The open menu takes the focus, as clicking on it does.
            menu.Focus();
            item.PerformClick();
            menu.Close();
            Application.DoEvents();
        }

        /// <summary>Computer &gt; Rebrowse on this computer: the node of the server it finds.</summary>
        static TreeNode Rebrowse(MainForm form)
        {
            TreeView tree = Field<TreeView>(form, "tvLeftTree");
            TreeNode computer = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag is EComputer c && c.IsLocal);
            tree.SelectedNode = computer;
            RightClick(form, tree, "TSMI_Refresh");
            TreeNode server = null;
            Assert.True(WaitFor(() => (server = computer.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag is UAServer s && s.Url.EndsWith(":4840/Simulation"))) != null),
                "Rebrowse did not find the server.");
            // The browse then asks the server for its endpoints and lets it go again.
            Assert.True(WaitFor(() => Shown(form, "endpoints from the Simulation (")));
            // The computer's other browses (DA, MQTT, REST...) may still run: until the last ends, its menu offers only Stop Browsing.
            Assert.True(WaitFor(() => ((EComputer)computer.Tag).BState != Resources.Resource.BaseState.Waiting), "The computer's browse did not end.");
            return server;
        }

        /// <summary>Computer &gt; Rebrowse on this computer: the node of the DA server of that ProgID it finds.</summary>
        static TreeNode RebrowseDa(MainForm form, string progid)
        {
            return Rebrowse(form).Parent.Nodes.Cast<TreeNode>().Single(n => n.Tag is OPCServer s && s.ProgID == progid);
        }

        /// <summary>Right-clicks the tree's selected node and clicks the entry: the modal window that opened, closed.</summary>
        static Form RightClickOpens(MainForm form, TreeView tree, string entry)
        {
            Form dialog = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) => (dialog = dialog ?? Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))?.Close();
                timer.Start();
                RightClick(form, tree, entry);
            }
            return dialog;
        }

        /// <summary>
        /// A DA server found on this computer with nothing of this client's under its class id is one this client did not
        /// install (pre-installed): its menu offers Add Redundant Server, and Add Mimic, which opens the mimic window.
        /// </summary>
        [Fact]
        public void FoundDaServerIsPreInstalledAndOffersAddMimic()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = RebrowseDa(form, ResourceClasses.Drivers.Tests.TestDaServer.ProgID);
                Assert.Equal(CommonInterfaces.Utilities.ServerConnectionType.PreInstalled, ((EServer)tree.SelectedNode.Tag).InstallType);
                Assert.NotNull(RightClickOpens(form, tree, "TSMI_AddMimic"));
                Assert.True(Field<ToolStripMenuItem>(form, "TSMI_AddRedundantServer").Available);
                form.Close();
            }
        }

        /// <summary>
        /// A file opened with an item of a DA server of this computer that this client did not install (pre-installed) writes
        /// that server to the server cache, from which the data pool server lists the computer's servers.
        /// </summary>
        [Fact]
        public void OpenedPreInstalledDaServerIsWrittenToTheServerCache()
        {
            string cache = File.Exists(EComputer.CacheFileName) ? File.ReadAllText(EComputer.CacheFileName) : null, file = Path.GetFullPath("Da-item.csv");
            File.WriteAllLines(file, new[] { "Source Computer,Source ProgID,Source AppID,Source Item ID", "localhost," + ResourceClasses.Drivers.Tests.TestDaServer.ProgID + ",{" + ResourceClasses.Drivers.Tests.TestDaServer.Clsid + "},Tank1.Level" });
            try
            {
                using (MainForm form = Start())
                {
                    Resources.InterProcess.ExpertConfiguration.Options.AutoOpenProject = false;
                    typeof(MainForm).GetMethod("LoadFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { file });
                    // The file's servers are cached before its "Successfully opened" line.
                    Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return Shown(form, "Successfully opened file \"Da-item.csv\""); }, 30000));
                    Assert.Contains(ResourceClasses.Drivers.Tests.TestDaServer.ProgID, File.ReadAllText(EComputer.CacheFileName));
                    form.Close();
                }
            }
            finally
            {
                // The next tests' clients neither open the file (the last one opened) nor find its server cached.
                File.Delete(file);
                if (cache == null) File.Delete(EComputer.CacheFileName); else File.WriteAllText(EComputer.CacheFileName, cache);
            }
        }

        /// <summary>
        /// Update Item Properties on real-time rows of two DA servers of this computer asks each item's own server: each
        /// server reports on its own item.
        /// </summary>
        [Fact]
        public void UpdateItemPropertiesOfItemsOfTwoServersAsksEachItemsServer()
        {
            string cache = File.Exists(EComputer.CacheFileName) ? File.ReadAllText(EComputer.CacheFileName) : null, file = Path.GetFullPath("Da-two-servers.csv");
            File.WriteAllLines(file, new[] { "Source Computer,Source ProgID,Source AppID,Source Item ID",
                "localhost," + ResourceClasses.Drivers.Tests.TestDaServer.ProgID + ",{" + ResourceClasses.Drivers.Tests.TestDaServer.Clsid + "},Plant.Temperature",
                "localhost," + ResourceClasses.Drivers.Tests.TestDaServerB.ProgID + ",{" + ResourceClasses.Drivers.Tests.TestDaServerB.Clsid + "},Plant.Count" });
            try
            {
                using (MainForm form = Start())
                {
                    Resources.InterProcess.ExpertConfiguration.Options.AutoOpenProject = false;
                    typeof(MainForm).GetMethod("LoadFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { file });
                    Assert.True(WaitFor(() => Shown(form, "Successfully opened file \"Da-two-servers.csv\"")));
                    ListView list = Field<ListView>(form, "lvRealTimeItems");
                    Assert.True(WaitFor(() => list.VirtualListSize == 2));
                    list.SelectedIndices.Add(0);
                    list.SelectedIndices.Add(1);
                    RightClick(form, list, "TSMI_UpdateItemProperties");
                    Assert.True(WaitFor(() => Shown(form, "Succesfully updated item properties from item \"Plant.Temperature\"") &&
                        Shown(form, "Succesfully updated item properties from item \"Plant.Count\"")));
                    form.Close();
                }
            }
            finally
            {
                File.Delete(file);
                if (cache == null) File.Delete(EComputer.CacheFileName); else File.WriteAllText(EComputer.CacheFileName, cache);
            }
        }

        /// <summary>
        /// A DA server found on this computer whose class id holds the values the client's mimic installer writes is that
        /// mimic: its menu offers Edit Mimic, which opens the mimic window, and not Add Mimic.
        /// </summary>
        [Fact]
        public void FoundDaServerWithMimicValuesOffersEditMimic()
        {
            string key = @"CLSID\" + new Guid(ResourceClasses.Drivers.Tests.TestDaServerB.Clsid).ToString("B");
            using (Microsoft.Win32.RegistryKey clsid = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(key))
            {
                clsid.SetValue("", "Test DA Server B (mimic)");
                clsid.SetValue("OPCExpert", ResourceClasses.Drivers.Tests.TestDaServerB.ProgID);
                clsid.SetValue("DataSource", "Plant");
                clsid.SetValue("Type", "MimicDA");
                clsid.SetValue("UAURL", "opc.tcp://localhost:57888/OpcExpert");
            }
            try
            {
                using (MainForm form = Start())
                {
                    TreeView tree = Field<TreeView>(form, "tvLeftTree");
                    tree.SelectedNode = RebrowseDa(form, ResourceClasses.Drivers.Tests.TestDaServerB.ProgID);
                    Assert.Equal(CommonInterfaces.Utilities.ServerConnectionType.MimicDA, ((EServer)tree.SelectedNode.Tag).InstallType);
                    Assert.NotNull(RightClickOpens(form, tree, "TSMI_EditMimic"));
                    Assert.False(Field<ToolStripMenuItem>(form, "TSMI_AddMimic").Available);
                    form.Close();
                }
            }
            finally
            {
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(key);
            }
        }

        /// <summary>Expands the node; its child of that name once the browse has put it in the tree.</summary>
        static TreeNode Expand(TreeNode node, string name)
        {
            node.Expand();
            TreeNode child = null;
            Assert.True(WaitFor(() => (child = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == name)) != null), name + " is not under " + node.Text + ".");
            return child;
        }

        /// <summary>Double-clicks the server's Temperature item: its row in the real-time list.</summary>
        static ListViewItem Subscribe(MainForm form)
        {
            TreeView tree = Field<TreeView>(form, "tvLeftTree");
            tree.SelectedNode = Expand(Expand(Expand(Rebrowse(form), "Tank Simulation"), "Plant"), "Temperature");
            typeof(MainForm).GetMethod("tvTreeList_MouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { tree, new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0) });
            ListView list = Field<ListView>(form, "lvRealTimeItems");
            Assert.True(WaitFor(() => list.VirtualListSize == 1 && Value(list) != ""), "The item is not in the list with its value.");
            return list.Items[0];
        }

        /// <summary>A line of the message log that holds the text.</summary>
        static bool Shown(MainForm form, string text)
        {
            return Field<VelraVo.VelraVo>(form, "Messages").ListView.Items.Cast<ListViewItem>().Any(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text.Contains(text)));
        }

        static string Value(ListView list, string column = "Value")
        {
            int index = list.Columns.Cast<ColumnHeader>().First(c => c.Text == column).Index;
            return list.Items[0].SubItems[index].Text;
        }

        [Fact]
        public void RebrowseFindsTheServerAndExpandingShowsItsBranchesAndItems()
        {
            using (MainForm form = Start())
            {
                TreeNode server = Rebrowse(form);
                // The browse hands on what it found.
                Assert.True(WaitFor(() => Shown(form, "for servers of type UA and found ")));
                Assert.False(Shown(form, "for servers of type UA and found 0 servers"));
                TreeNode device = Expand(server, "Tank Simulation");
                Assert.Contains(server.Nodes.Cast<TreeNode>(), n => n.Text == "_Calculations");
                Assert.IsAssignableFrom<UAItem>(Expand(Expand(device, "Plant"), "Temperature").Tag);
                // The browse's end ran on the window too: the trees were let go and the result reported.
                Assert.True(WaitFor(() => Shown(form, "Done Browsing folder \"Plant\"")));
                form.Close();
            }
        }

        /// <summary>Right-click on this computer while its server is selected &gt; Add OPC Server: the computer's menu and dialog.</summary>
        [Fact]
        public void RightClickOnAnotherNodeGivesThatNodesMenu()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Rebrowse(form);
                Form dialog = null;
                // Disposed even when the menu fails, so that it closes no modal window of a later test (File > New's question).
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) => (dialog = dialog ?? Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))?.Close();
                    timer.Start();
                    RightClick(form, tree, "TSMI_AddServer", tree.SelectedNode.Parent);
                }
                Assert.NotNull(dialog);
                form.Close();
            }
        }

        [Fact]
        public void ServerMenuConnectsAndMonitorsAlarmsAndConditions()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Rebrowse(form);
                UAServer server = (UAServer)tree.SelectedNode.Tag;
                // A server an earlier window left connected is connected again: the menu offers Disconnect then.
                if (server.Connected) RightClick(form, tree, "TSMI_Disconnect");
                Assert.True(WaitFor(() => !server.Connected));
                RightClick(form, tree, "TSMI_Connect");
                Assert.True(WaitFor(() => server.Connected));
                RightClick(form, tree, "TSMI_MonitorAlarmsAndConditions");
                // The server's alarm tab, holding the event item the monitor subscribed.
                TabPage page = Field<TabControl>(form, "tabcrtl_ListviewTabs").TabPages.Cast<TabPage>().Single(t => t.Tag == server);
                EItem events = Assert.IsAssignableFrom<EItem>(page.Controls.OfType<ListView>().Single().Tag);
                Assert.Same(server, events.Server);
                // Disconnect: the server lets go, its branches grey, and the worker's end takes the job.
                RightClick(form, tree, "TSMI_Disconnect");
                Assert.True(WaitFor(() => !server.Connected && tree.SelectedNode.Nodes.Cast<TreeNode>().All(n => n.ForeColor == SystemColors.GrayText)));
                Assert.True(WaitFor(() => Shown(form, "Disconnected from Simulation")));
                Assert.False(Shown(form, "is not implemented"));
                form.Close();
            }
        }

        /// <summary>
        /// Right-click &gt; Severity &gt; High on the server's Alarms &amp; Conditions tab: its event item's filter takes High
        /// and the filter is updated on the server.
        /// </summary>
        [Fact]
        public void SeverityHighOnTheAlarmTabSetsHighOnItsFilter()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Rebrowse(form);
                UAServer server = (UAServer)tree.SelectedNode.Tag;
                if (!server.Connected) RightClick(form, tree, "TSMI_Connect");
                Assert.True(WaitFor(() => server.Connected));
                RightClick(form, tree, "TSMI_MonitorAlarmsAndConditions");
                ListView alarms = Field<TabControl>(form, "tabcrtl_ListviewTabs").TabPages.Cast<TabPage>().Single(t => t.Tag == server).Controls.OfType<ListView>().Single();
                UAItem events = Assert.IsAssignableFrom<UAItem>(alarms.Tag);
                alarms.ContextMenuStrip.Show(alarms, new Point(10, 10));
                Field<ToolStripMenuItem>(form, "severityToolStripMenuItem").ShowDropDown();
                Field<ToolStripMenuItem>(form, "severityhighToolStripMenuItem").PerformClick();
                alarms.ContextMenuStrip.Close();
                Assert.Equal(Opc.Ua.EventSeverity.High, events.FilterDefinition.Severity);
                form.Close();
            }
        }

        /// <summary>
        /// Right-click on the server &gt; Monitor OPC UA A&amp;C, then its alarm calculation goes active: the condition's row
        /// shows on the alarm tab; right-click on the row &gt; Acknowledge, with a comment: the row shows it acknowledged.
        /// </summary>
        [Fact]
        public void AlarmShowsOnTheAlarmTabAndAcknowledgeTurnsItAcknowledged()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Rebrowse(form);
                UAServer server = (UAServer)tree.SelectedNode.Tag;
                if (!server.Connected) RightClick(form, tree, "TSMI_Connect");
                Assert.True(WaitFor(() => server.Connected));
                RightClick(form, tree, "TSMI_MonitorAlarmsAndConditions");
                ListView list = Field<TabControl>(form, "tabcrtl_ListviewTabs").TabPages.Cast<TabPage>().Single(t => t.Tag == server).Controls.OfType<ListView>().Single();
                // Another client writes the alarm's input and reads it back, and the host calculates the alarm.
                var computer = new EComputer(null, "localhost");
                var other = new UAServer(computer, LocalSimulationServer.Url);
                computer.Servers.Add(other);
                other.Connect();
                Resource plant = other.Browse(other).Single(r => r.UserFriendlyName == "Tank Simulation").Browse().Single(r => r.UserFriendlyName == "Plant");
                var trip = (EItem)plant.Browse().Single(r => r.UserFriendlyName == "Trip");
                trip.Write(1);
                other.ReadItems(new List<EItem> { trip });
                other.Disconnect();
                Assert.True(WaitFor(() => list.Items.Count == 1 && Value(list, "Active") == "True"), "The alarm's row is not on the tab.");
                Assert.Equal("TripAlarm", Value(list, "Condition"));
                Assert.Equal("False", Value(list, "Acknowledged"));
                list.Items[0].Selected = true;
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form comment = Application.OpenForms.OfType<Modals.StringInput>().FirstOrDefault();
                        if (comment == null) return;
                        timer.Stop();
                        comment.Controls.OfType<TextBox>().Single().Text = "Trip seen";
                        ((Button)comment.AcceptButton).PerformClick();
                    };
                    timer.Start();
                    RightClick(form, list, "acknowledgeToolStripMenuItem");
                }
                Assert.True(WaitFor(() => Value(list, "Acknowledged") == "True" && Value(list, "Comment") == "Trip seen"), "The row does not show the acknowledgement.");
                form.Close();
            }
        }

        /// <summary>
        /// A server dropped on another one: the Redundancy window (run by the host process here, not as a Windows service)
        /// sets up a redundant server that runs the Redundancy plug-in and serves the first server's items.
        /// </summary>
        [Fact]
        public void ServerDroppedOnAnotherSetsUpARedundantServerServingIt()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                // The server is connected, with an item subscribed: its live session goes into no clone.
                Subscribe(form);
                TreeNode simulation = tree.SelectedNode.Parent.Parent.Parent;
                tree.SelectedNode = simulation.Parent.Nodes.Cast<TreeNode>().First(n => n.Tag is UAServer s && s.Url.Contains(":57888/"));
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form window = Application.OpenForms.OfType<Modals.Redundancy>().FirstOrDefault();
                    if (window == null) return;
                    timer.Stop();
                    Field<TextBox>(window, "tb_RedundantServerName").Text = "Redundant Simulation";
                    foreach (string box in new[] { "cb_RunRedundancyasService", "cb_Enableredundancydaserver", "cb_UseTunneledRedundancy" })
                        Field<CheckBox>(window, box).Checked = false;
                    Field<Button>(window, "btn_Apply").PerformClick();
                };
                timer.Start();
                var drop = new DragEventArgs(new DataObject(typeof(TreeNode).ToString(), simulation), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy);
                typeof(MainForm).GetMethod("tvTreeList_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { tree, drop });
                timer.Dispose();
                try
                {
                    Assert.True(WaitFor(() => Shown(form, "Started \"Redundant Simulation\"")));
                    string url = Resources.InterProcess.ExpertConfiguration.Settings.SaveFiles.Single(f => f.ServiceName == "Redundant Simulation").URL;
                    var computer = new EComputer(null, "localhost");
                    var redundant = new UAServer(computer, new UriBuilder(url) { Host = "localhost" }.ToString());
                    computer.Servers.Add(redundant);
                    redundant.Connect();
                    Resource plant = redundant.Browse(redundant).Single(r => r.UserFriendlyName == "Redundant Simulation").Browse()
                        .Single(r => r.UserFriendlyName == "Tank Simulation").Browse().Single(r => r.UserFriendlyName == "Plant");
                    var temperature = (EItem)plant.Browse().Single(r => r.UserFriendlyName == "Temperature");
                    redundant.ReadItems(new List<EItem> { temperature });
                    Assert.NotNull(temperature.Properties.Value);
                    redundant.Disconnect();
                }
                finally
                {
                    typeof(MainForm).GetMethod("UninstallPlugin", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { "Redundant Simulation" });
                }
                form.Close();
            }
        }

        /// <summary>The list follows the server: a value another client writes shows in the subscribed row.</summary>
        [Fact]
        public void SubscribedItemShowsTheServersNewValues()
        {
            using (MainForm form = Start())
            {
                ListView list = Subscribe(form).ListView;
                var computer = new EComputer(null, "localhost");
                var other = new UAServer(computer, LocalSimulationServer.Url);
                computer.Servers.Add(other);
                other.Connect();
                Resource plant = other.Browse(other).Single(r => r.UserFriendlyName == "Tank Simulation").Browse().Single(r => r.UserFriendlyName == "Plant");
                ((EItem)plant.Browse().Single(r => r.UserFriendlyName == "Temperature")).Write(55.5);
                other.Disconnect();
                Assert.True(WaitFor(() => Value(list) == "55.5"));
                form.Close();
            }
        }

        /// <summary>
        /// Right-click on the item's row &gt; Sampling: a value another client writes stays out of the row; then Reporting:
        /// the row follows the server again.
        /// </summary>
        [Fact]
        public void ReportingAfterSamplingMakesTheRowFollowTheServerAgain()
        {
            using (MainForm form = Start())
            {
                ListViewItem row = Subscribe(form);
                ListView list = row.ListView;
                var computer = new EComputer(null, "localhost");
                var other = new UAServer(computer, LocalSimulationServer.Url);
                computer.Servers.Add(other);
                other.Connect();
                Resource plant = other.Browse(other).Single(r => r.UserFriendlyName == "Tank Simulation").Browse().Single(r => r.UserFriendlyName == "Plant");
                var temperature = (EItem)plant.Browse().Single(r => r.UserFriendlyName == "Temperature");
                row.Selected = true;
                RightClick(form, list, "TSMI_Sampling");
                temperature.Write(50.0);
                Assert.False(BridgeCalculationTests.WaitFor(() => Value(list) == "50", 5), "The row follows the server while Sampling.");
                row.Selected = true;
                RightClick(form, list, "TSMI_Reporting");
                temperature.Write(51.0);
                Assert.True(WaitFor(() => Value(list) == "51"), "The row is " + Value(list) + ", not 51.");
                other.Disconnect();
                form.Close();
            }
        }

        /// <summary>View &gt; Servers &gt; OPC UA &gt; Methods, ticked if it is not.</summary>
        static void ShowMethods(MainForm form, bool show)
        {
            ToolStripMenuItem methods = Field<ToolStripMenuItem>(form, "TSMI_ShowUAMethods");
            if (methods.Checked != show) methods.PerformClick();
            Assert.Equal(show, methods.Checked);
        }

        /// <summary>With View &gt; Servers &gt; OPC UA &gt; Methods unticked, expanding the calculations branch shows no method.</summary>
        [Fact]
        public void MethodsUntickedHidesTheServersMethods()
        {
            using (MainForm form = Start())
            {
                ShowMethods(form, false);
                TreeNode calculations = Expand(Rebrowse(form), "_Calculations");
                calculations.Expand();
                Assert.True(WaitFor(() => Shown(form, "Done Browsing folder \"_Calculations\"")));
                Assert.DoesNotContain(calculations.Nodes.Cast<TreeNode>(), n => n.Text == "Add Calculation");
                form.Close();
            }
        }

        /// <summary>
        /// Connect &gt; Refresh on a server added by hand while its host was not running yet (so its endpoints are not known),
        /// once the host runs: the endpoints are fetched, and no error is logged.
        /// </summary>
        [Fact]
        public void RefreshFetchesTheEndpointsWithNoError()
        {
            const string url = "opc.tcp://localhost:62613/Simulation";
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                TreeNode computer = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag is EComputer c && c.IsLocal);
                // Added as Add OPC Server's UA dialog adds a server (its URL for its name, then ManuallyAddServer); its endpoints are asked for in vain.
                var server = new UAServer((EComputer)computer.Tag, new Opc.Ua.ApplicationDescription { ApplicationName = new Opc.Ua.LocalizedText(url), DiscoveryUrls = new Opc.Ua.StringCollection { url } });
                typeof(MainForm).GetMethod("ManuallyAddServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { computer.Tag, server });
                Assert.True(WaitFor(() => Shown(form, "Attempting to get endpoints") && server.BState != Resource.BaseState.Waiting));
                TreeNode node = ((CommonInterfaces.Interfaces.Nodes)server.Tag).tnLeftTree;
                node.EnsureVisible();
                tree.SelectedNode = node;
                try
                {
                    // It is tried again and again until Stop Reconnecting, which offers Connect.
                    if (server.IsReconnecting) RightClick(form, tree, "TSMI_Disconnect");
                    Assert.True(WaitFor(() => !server.IsReconnecting));
                    using (new LocalSimulationServer(url))
                    {
                        RightClick(form, tree, "TSMI_Connect", null, "Refresh");
                        Assert.True(WaitFor(() => server.GetEndpoints().Count > 0 && Shown(form, "Successfully grabbed")));
                        Assert.False(BridgeCalculationTests.WaitFor(() => Shown(form, "An error occurred during a method operation"), 3));
                    }
                }
                finally
                {
                    // Out of the server cache, where the add put it.
                    RightClick(form, tree, "TSMI_RemoveServerFromCache", node);
                }
                form.Close();
            }
        }

        /// <summary>Ping on a computer added by hand whose address does not answer: an error that says why.</summary>
        [Fact]
        public void PingOfAnUnansweredAddressLogsAnErrorWithItsReason()
        {
            using (MainForm form = Start())
            {
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                // Add Computer on the network, its name typed in (one of the reserved .invalid domain, which no computer has; an
                // unanswered IP address is not used: where a network is up, Mono's ping of one waited past its time-out in 2 of 3 .ci/run).
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form input = Application.OpenForms.OfType<Modals.RequestStringInput>().FirstOrDefault(f => f.Visible);
                        if (input == null) return;
                        Field<TextBox>(input, "tb_UserInput").Text = "unanswered.invalid";
                        Field<Button>(input, "btn_ok").PerformClick();
                    };
                    timer.Start();
                    RightClick(form, tree, "TSMI_AddComputer", tree.Nodes.Cast<TreeNode>().Single(n => n.Tag is ENetwork));
                }
                TreeNode computer = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag is EComputer c && string.Equals(c.BrowsePath, "unanswered.invalid", StringComparison.OrdinalIgnoreCase));
                string address = ((EComputer)computer.Tag).BrowsePath;
                tree.SelectedNode = computer;
                try
                {
                    RightClick(form, tree, "TSMI_Diagnostics");
                    ListView log = Field<VelraVo.VelraVo>(form, "Messages").ListView;
                    ListViewItem line = null;
                    Assert.True(WaitFor(() => (line = log.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(t => t.Text.StartsWith("Ping " + address + ": ")))) != null));
                    string text = line.SubItems.Cast<ListViewItem.ListViewSubItem>().Single(t => t.Text.StartsWith("Ping " + address + ": ")).Text;
                    // The reason the ping gives (the name does not resolve).
                    string reason = "";
                    EComputer.Ping(address, ref reason);
                    Assert.Equal("Error", line.SubItems[0].Text);
                    // The list shows each line break of the message as spaces.
                    Assert.Equal(System.Text.RegularExpressions.Regex.Replace("Ping " + address + ": " + reason, @"\s+", " "), System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " "));
                }
                finally
                {
                    RightClick(form, tree, "TSMI_DeleteComputer", computer);
                }
                form.Close();
            }
        }

        [Fact]
        public void CallRunsAMethodOfTheServersCalculations()
        {
            using (MainForm form = Start())
            {
                ShowMethods(form, true);
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Expand(Expand(Rebrowse(form), "_Calculations"), "Add Calculation");
                // The call window is modal: it is filled in and its Call clicked from its own message loop.
                List<string> outputs = null;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form call = Application.OpenForms.OfType<Modals.UAMethodCall>().FirstOrDefault();
                    if (call == null) return;
                    timer.Stop();
                    Field<DataGridView>(call, "dgv_Inputargs").Rows[0].Cells[2].Value = "<CsvCalculationFile><Name>Doubled</Name><DataType>Double</DataType><Formula>2*3</Formula></CsvCalculationFile>";
                    call.Controls.OfType<Button>().Single(b => b.Text == "Call").PerformClick();
                    outputs = Field<ListView>(call, "lv_Outputargs").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();
                    call.Close();
                };
                timer.Start();
                RightClick(form, tree, "TSMI_Call");
                timer.Dispose();
                Assert.Equal(new[] { "Method call was successful. No errors occurred.", "True" }, outputs);
                form.Close();
            }
        }

        /// <summary>Right-click on the item's row &gt; Write: the written value comes back into the row.</summary>
        [Fact]
        public void WriteFromTheListShowsTheNewValue()
        {
            using (MainForm form = Start())
            {
                ListViewItem row = Subscribe(form);
                row.Selected = true;
                RightClick(form, row.ListView, "TSMI_Write");
                Form write = Field<Dictionary<EItem, WriteValue>>(form, "WriteWindowsOpen").Values.Single();
                write.Controls.OfType<TextBox>().Single().Text = "42.25";
                write.Controls.OfType<Button>().Single(b => b.Text == "Write").PerformClick();
                Assert.True(WaitFor(() => Value(row.ListView) == "42.25"));
                write.Close();
                form.Close();
            }
        }

        /// <summary>
        /// Right-click on the server's Plant branch &gt; Create OPC UA Server, the dialog's defaults (but no service) and OK: the window answers
        /// while the new server is set up, and the new server serves the branch's item with the value written to it.
        /// </summary>
        [Fact]
        public void CreateOpcUaServerOnABranchServesItsItemsWhileTheWindowAnswers()
        {
            using (MainForm form = Start())
            {
                // The new server reads the branch through the data pool server ("-installplugin datapool false false").
                MethodInfo install = typeof(MainForm).GetMethod("InstallPlugin", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, null);
                install.Invoke(form, new object[] { "datapool", false, false, "", "" });
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = Expand(Expand(Rebrowse(form), "Tank Simulation"), "Plant");
                string service = null;
                bool answered = false;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.OfType<Modals.AddShortcutServerDialog>().FirstOrDefault();
                    if (dialog == null) return;
                    timer.Stop();
                    service = ((Modals.AddShortcutServerDialog)dialog).ServiceName;
                    // Run by the host process here, not as a Windows service.
                    Field<CheckBox>(dialog, "cb_run_as_service").Checked = false;
                    Field<Button>(dialog, "btn_ok").PerformClick();
                    // Run by the window once the dialog has closed and the set-up has begun.
                    form.BeginInvoke(new System.Action(() => answered = true));
                };
                timer.Start();
                RightClick(form, tree, "TSMI_AddToShortcutServer");
                timer.Dispose();
                try
                {
                    Assert.True(WaitFor(() => answered), "The window did not answer during the set-up.");
                    // The set-up records the server's manager while the window answers.
                    var services = Field<Dictionary<string, UAServerManager>>(form, "UaServices");
                    Assert.True(WaitFor(() => services.ContainsKey(service) && services[service].Running));
                    var manager = services[service];
                    var computer = new EComputer(null, "localhost");
                    var source = new UAServer(computer, LocalSimulationServer.Url);
                    var shortcut = new UAServer(computer, new UriBuilder(manager.ServerCreator.ServerURL) { Host = "localhost" }.ToString());
                    computer.Servers.Add(source);
                    computer.Servers.Add(shortcut);
                    source.Connect();
                    ((EItem)source.Browse(source).Single(r => r.UserFriendlyName == "Tank Simulation").Browse().Single(r => r.UserFriendlyName == "Plant").Browse()
                        .Single(r => r.UserFriendlyName == "Temperature")).Write(33.25);
                    source.Disconnect();
                    Assert.True(WaitFor(() => { try { shortcut.Connect(); } catch (Exception) { } return shortcut.Connected; }), "Nothing serves " + manager.ServerCreator.ServerURL);
                    List<Resource> level = shortcut.Browse(shortcut);
                    while (!level.Any(r => r.UserFriendlyName == "Temperature")) level = ((EBranch)level.First(r => r is EBranch && !r.UserFriendlyName.StartsWith("_"))).Browse();
                    var temperature = (EItem)level.Single(r => r.UserFriendlyName == "Temperature");
                    Assert.True(WaitFor(() => { shortcut.ReadItems(new List<EItem> { temperature }); return Equals(temperature.Properties.Value, 33.25); }),
                        "The new server reads " + temperature.Properties.Value + " (" + temperature.Properties.StatusCode + ")");
                    shortcut.Disconnect();
                }
                finally
                {
                    MethodInfo uninstall = typeof(MainForm).GetMethod("UninstallPlugin", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (service != null) uninstall.Invoke(form, new object[] { service });
                    uninstall.Invoke(form, new object[] { "datapool" });
                }
                form.Close();
            }
        }

        /// <summary>
        /// Right-click on the item's row &gt; HMI on a client with no Rest API server: the Rest API server is set up and runs, and
        /// the window answers. The window runs on a thread of its own here, so that a window that hangs fails the test.
        /// </summary>
        [Fact]
        public void HmiOnARowSetsUpTheRestApiServerWhileTheWindowAnswers()
        {
            MainForm form = null;
            Exception error = null;
            bool clicked = false;
            new Thread(() =>
            {
                try
                {
                    form = Start();
                    ListViewItem row = Subscribe(form);
                    row.Selected = true;
                    clicked = true;
                    RightClick(form, row.ListView, "TSMI_HMI");
                    Application.Run(form);
                }
                catch (Exception ex) { error = ex; form?.Close(); }
            }) { IsBackground = true }.Start();
            // Until the click, this thread answers what the windows of earlier tests (made on it) are asked; then the window is
            // asked every half second: it answers once the Rest API server has started.
            while (error == null && !clicked) { Application.DoEvents(); Thread.Sleep(50); }
            bool started = false;
            for (Stopwatch watch = Stopwatch.StartNew(); error == null && !started && watch.Elapsed < TimeSpan.FromSeconds(120); Thread.Sleep(500))
                form?.BeginInvoke(new System.Action(() => started = Shown(form, "Started \"OPC Expert Rest API UA Server\"")));
            Assert.True(error == null, error?.ToString());
            Assert.True(started, "The Rest API server did not start, or the window did not answer.");
            form.Invoke(new System.Action(() =>
            {
                typeof(MainForm).GetMethod("UninstallPlugin", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { "OPC Expert Rest API UA Server" });
                form.Close();
            }));
        }

        /// <summary>
        /// Subscribe to Mimic Source on an item of a mimic this computer's OPC Expert UA Server serves (its item the data
        /// pool's path of the source's item): the source's item comes into the list at the configured rate.
        /// </summary>
        [Fact]
        public void SubscribeToMimicSourcePutsTheSourceItemInTheList()
        {
            using (MainForm form = Start())
            {
                const string Datapool = "opc.tcp://localhost:57888/OpcExpert";
                EComputer local = null;
                Assert.True(WaitFor(() => (local = (EComputer)typeof(MainForm).GetProperty("m_localcomputer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)) != null));
                var mimic = new UAServer(local, Datapool) { InstallType = CommonInterfaces.Utilities.ServerConnectionType.MimicDA };
                mimic.InstallSettings[CommonInterfaces.Utilities.ServerInstallationKeys.UAServerUrl] = Datapool;
                mimic.InstallSettings[CommonInterfaces.Utilities.ServerInstallationKeys.DataSource] = "";
                var item = new UAItem(mimic, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.ExpandedNodeId(LocalSimulationServer.Url + "->ns=2;s=Plant.Temperature", 2), DisplayName = new Opc.Ua.LocalizedText("Temperature") });
                TreeView tree = Field<TreeView>(form, "tvLeftTree");
                tree.SelectedNode = tree.Nodes[tree.Nodes.Add(new TreeNode("Temperature") { Tag = item })];
                FieldInfo focused = typeof(MainForm).GetField("LastFocused");
                focused.SetValue(form, Enum.Parse(focused.FieldType, "LeftTree"));
                ListView list = Field<ListView>(form, "lvRealTimeItems");
                // A question about the rate is answered No.
                bool asked = false;
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList().ForEach(f => { asked = true; f.DialogResult = DialogResult.No; });
                    timer.Start();
                    typeof(MainForm).GetMethod("TSB_SubcribeFromLocalMimic_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
                    Assert.True(WaitFor(() => list.VirtualListSize == 1 && Value(list) != "" || asked), "The source's item is not in the list with its value.");
                }
                Assert.False(asked, "The client asked about the rate it subscribes at.");
                Assert.Equal(LocalSimulationServer.Url, Field<Dictionary<ListView, List<EItem>>>(form, "m_Listviews")[list].Single().Server.Url);
                form.Close();
            }
        }

        /// <summary>Right-click on the item's row &gt; More... &gt; Delete: the row leaves the list.</summary>
        [Fact]
        public void DeleteFromTheListRemovesTheRow()
        {
            using (MainForm form = Start())
            {
                ListViewItem row = Subscribe(form);
                ListView list = row.ListView;
                row.Selected = true;
                RightClick(form, list, "TSMI_Delete");
                Assert.Equal(0, list.VirtualListSize);
                Assert.True(WaitFor(() => Shown(form, "Removed 1 item(s) from the list; 0 item(s) remain.")));
                form.Close();
            }
        }
    }
}
