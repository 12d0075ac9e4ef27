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

        public LocalSimulationServer()
        {
            File.Delete(Calculations);
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"Tank Simulation\"><Branch Name=\"Plant\" ItemID=\"Plant\">" +
                "<Item Name=\"Temperature\" ItemID=\"Plant.Temperature\" DataType=\"System.Double\" Writeable=\"True\" Value=\"21.5\" /></Branch></SimulationDevice>");
            var creator = new UAServerCreator("Simulation", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());
            m_host = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe \"-l:" + Path.Combine(m_directory, "host.lock") + "\" \"-d:" + Bin + "\" \"" +
                Path.Combine(Bin, "OPC Expert UA Server.exe") + "\" \"" + creator.ExeConfigurationPath + "\"") { UseShellExecute = false });
            // Up once it has loaded the plug-in (its Item ID Map is written) and listens.
            string map = Path.Combine(m_directory, "Simulation Item ID Map.csv");
            Stopwatch watch = Stopwatch.StartNew();
            while (!(File.Exists(map) && Listening()) && !m_host.HasExited && watch.Elapsed < TimeSpan.FromSeconds(60)) Thread.Sleep(200);
            Assert.False(m_host.HasExited, "The UA server host ended.");
        }

        private static bool Listening()
        {
            try { using (new TcpClient("localhost", 4840)) return true; }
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
        /// message a right click sends it, and opens its menu; then the menu's entry is clicked.
        /// </summary>
        internal static void RightClick(MainForm form, Control control, string entry, TreeNode node = null)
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

        static string Value(ListView list)
        {
            int column = list.Columns.Cast<ColumnHeader>().First(c => c.Text == "Value").Index;
            return list.Items[0].SubItems[column].Text;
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

        [Fact]
        public void CallRunsAMethodOfTheServersCalculations()
        {
            using (MainForm form = Start())
            {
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
                    var manager = Field<Dictionary<string, UAServerManager>>(form, "UaServices")[service];
                    Assert.True(WaitFor(() => manager.Running));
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
