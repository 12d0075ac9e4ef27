using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
using OPCExpert;
using Org.Eclipse.Tahu.Protobuf;
using Resources;
using Xunit;

namespace OPCExpert.Tests
{
    /// <summary>
    /// Archiving from the client, as an operator does it: the two items of a Simulation plug-in server subscribed into
    /// the client's list, right-click Archive on them (TSMI_Archive_Click: the archive choice, then the target's
    /// dialog), then new values written to the items through the client. The archive server's UA host, started by
    /// the archive tab, stores them; the client reads them back through its archive server.
    /// </summary>
    public class ArchiveSetupTests
    {
        const string SimulationUrl = "opc.tcp://localhost:62593/Simulation";
        const string SimulationCache =
@"<SimulationDevice Name=""Archive Simulation"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Temp"" ItemID=""Plant.Temp"" DataType=""System.Double"" Writeable=""True"" Value=""1.5"" />
    <Item Name=""Pressure"" ItemID=""Plant.Pressure"" DataType=""System.Double"" Writeable=""True"" Value=""2.5"" />
  </Branch>
</SimulationDevice>";
        static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

        static object Call(MainForm form, string method, params object[] args) =>
            typeof(MainForm).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(form, args);

        static T Field<T>(object owner, string name) where T : class =>
            (owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner) ??
             owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(owner)) as T;

        static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Application.DoEvents();
                Thread.Sleep(200);
            }
            return condition();
        }

        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        static void Click(Form form, string text) => All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A fresh client archives the two Simulation items to the chosen target, the dialog of which answer fills in;
        /// 42.25 is written to both, and check gets the client, the archive tab and the client's Simulation server.
        /// </summary>
        static void Archive(string choice, Action<Form> answer, Action<MainForm, ServerTab, UAServer, List<EItem>> check)
        {
            Debugging.LogTrace.Initialize(Path.Combine(Folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(Folder);
            string simfolder = Path.Combine(Folder, "Archive Simulation");
            // A fresh client, and none left behind: no saved servers or archive set-up of another run.
            System.Action clean = () =>
            {
                foreach (string file in new[] { "Settings/Expert Configuration.xml", "Settings/Server Cache.xml" }) File.Delete(Path.Combine(Folder, file));
                // The configuration a client of this process loaded before stays when it has no file.
                Resources.InterProcess.ExpertConfiguration.Settings.SaveFiles?.Clear();
                foreach (string folder in new[] { Path.Combine(Folder, "OPC Expert Archive Server"), Path.Combine(Folder, "Expert CSV Files", "History"), simfolder }) if (Directory.Exists(folder)) Directory.Delete(folder, true);
            };
            clean();
            Directory.CreateDirectory(simfolder);
            File.WriteAllText(Path.Combine(simfolder, "SimulationCache.xml"), SimulationCache);

            // "-newfile": the client opens no save file of another run.
            using (MainForm form = new MainForm(new[] { "-noprompt", "-newfile" }))
            {
                form.Show();
                Application.DoEvents();
                var sim = new UAServerCreator("Archive Simulation", SimulationUrl, simfolder, UAServerCreator.ServerType.Custom, false, Path.Combine(Folder, "SimulationPlugin", "Simulation Server.dll"));
                sim.Arguments["SimulationCache"] = Path.Combine(simfolder, "SimulationCache.xml");
                typeof(MainForm).GetMethod("CheckForFileExtraction", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(UAServerCreator) }, null).Invoke(form, new object[] { sim });
                var simmanager = new UAServerManager(sim);
                ServerTab tab = null;
                UAServer server = null;
                try
                {
                    Assert.True(simmanager.Start());
                    Assert.True(WaitFor(() => Field<EComputer>(form, "m_localcomputer") != null, 30));
                    EComputer local = Field<EComputer>(form, "m_localcomputer");
                    server = new UAServer(local, SimulationUrl);
                    local.Servers.Add(server);
                    server.Connect();
                    Resource plant = server.Browse(server).SelectMany(r => r.Browse()).First(r => r.UserFriendlyName == "Plant");
                    List<EItem> items = plant.Browse().OfType<EItem>().ToList();
                    Call(form, "SubscribeItemsAndAddToListView", items, Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate, true);
                    ListView list = Field<ListView>(form, "lvRealTimeItems");
                    Assert.True(WaitFor(() => list.VirtualListSize == 2, 10));
                    // The operator archives items the list shows with their values, whose data type the archive's header
                    // then names (a CSV archive's header is as the client writes it).
                    Assert.True(WaitFor(() => items.All(i => i.Properties.DataType == typeof(double)), 10));
                    list.SelectedIndices.Add(0);
                    list.SelectedIndices.Add(1);
                    FieldInfo focused = typeof(MainForm).GetField("LastFocused");
                    focused.SetValue(form, Enum.Parse(focused.FieldType, "ItemListView"));

                    // The operator's answers, given while each modal dialog is open.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                            {
                                if (!(open is ArchiveChoice)) answer(open);
                                else
                                {
                                    Field<ListBox>(open, "listBox1").SelectedItem = choice;
                                    Click(open, "Next");
                                }
                            }
                        };
                        timer.Start();
                        // The set-up works on the window's thread; a progress window on a thread of its own would run a second
                        // message loop on Mono's one X connection (a crash in Hwnd.AddInvalidArea, or a hang as a list scrolls).
                        bool progress = false;
                        using (new System.Threading.Timer(_ => { try { progress |= Application.OpenForms.OfType<CommonInterfaces.Modals.CustomProgressBar>().Any(f => f.Visible); } catch (InvalidOperationException) { } }, null, 0, 50))
                            Call(form, "TSMI_Archive_Click", form, EventArgs.Empty);
                        Assert.False(progress, "The set-up showed its progress window on a thread of its own");
                    }

                    tab = Field<System.Collections.IDictionary>(form, "m_UAServers").Keys.Cast<ServerTab>().Single(t => t.ArchiveSetup());
                    Assert.True(tab.ServerManager.Connected, "The client is not connected to the archive server its tab started");
                    server.WriteItems(items.Select(i => new ItemContainer(i, 42.25, 0u, DateTime.UtcNow)).ToList());
                    check(form, tab, server, items);
                }
                finally
                {
                    tab?.ServerManager?.Stop();
                    if (server != null && server.Connected) server.Disconnect();
                    simmanager.Stop();
                    form.Close();
                    clean();
                }
            }
        }

        /// <summary>The archive tab's destination items (the archive's items) read back through their archive server.</summary>
        static IEnumerable<object> ReadBack(ServerTab tab, Func<EServer, List<EItem>, IEnumerable<object>> read) =>
            tab.ServerCreator.GetVirtualItems().Select(v => v.DestinationItem).GroupBy(d => d.Server).SelectMany(g => read(g.Key, g.ToList()));

        /// <summary>A data file of the client's CSV archive "History" holds two rows of the value.</summary>
        static bool Recorded(double value)
        {
            string archive = Path.Combine(Folder, "Expert CSV Files", "History", "History");
            return Directory.Exists(archive) && Directory.GetFiles(archive, "*.csv").Any(f => File.ReadLines(f).Count(l => l.Contains("," + value + ",")) == 2);
        }

        [Fact]
        public void CsvArchive_FileFillsWithTheValuesWritten_AndItsHistoryReadsBack()
        {
            Archive("CSV (Excel)", dialog => Click(dialog, "OK"), (form, tab, server, items) =>
            {
                Assert.True(WaitFor(() => Recorded(42.25), 60), "The archive file does not hold the two values written");
                var details = new HistoryReadDetails { StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now.AddMinutes(1) };
                IEnumerable<object> history = ReadBack(tab, (archiveserver, archived) =>
                    ((IHistorical)archiveserver).HistoryReadRaw(archived, details).SelectMany(h => h.Updates).Select(u => u.Value));
                Assert.Equal(new[] { 42.25, 42.25 }, history.Select(Convert.ToDouble));
            });
        }

        /// <summary>A message of the CSV server the archive set up (the one further items are archived to) shows in the message log.</summary>
        [Fact]
        public void CsvArchive_ServerMessagesShowInTheMessageLog()
        {
            Archive("CSV (Excel)", dialog => Click(dialog, "OK"), (form, tab, server, items) =>
            {
                var csv = typeof(MainForm).GetField("AutoAddDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form) as CSVBundleServer;
                csv.CheckException(new Exception("CSV archive test message"), true);
                ListView log = Field<VelraVo.VelraVo>(form, "Messages").ListView;
                Assert.True(WaitFor(() => log.Items.Cast<ListViewItem>().Any(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text.Contains("CSV archive test message"))), 10),
                    "The CSV archive server's message is not in the message log");
            });
        }

        /// <summary>The archive's saved header opened in the client while the server of its items, with its branch, is browsed there.</summary>
        [Fact]
        public void CsvArchive_SavedArchiveOpensWhileItsServerIsBrowsed()
        {
            Archive("CSV (Excel)", dialog => Click(dialog, "OK"), (form, tab, server, items) =>
            {
                Assert.True(WaitFor(() => Recorded(42.25), 60), "The archive file does not hold the two values written");
                var csv = typeof(MainForm).GetField("AutoAddDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form) as CSVBundleServer;
                // The saved header lists also the server's branch, which the client has browsed.
                var header = System.Xml.Linq.XDocument.Load(csv.Settings.FilePath + ".oea");
                header.Descendants("Server").First().AddFirst(System.Xml.Linq.XElement.Parse("<Branch Type=\"UABranch\" Name=\"Archive Simulation\" ID=\"ns=2;s=Archive Simulation\" />"));
                header.Save(csv.Settings.FilePath + ".oea");
                Call(form, "SetUpSavedCSVArchive", csv.Settings.FilePath + ".oea");
            });
        }

        /// <summary>
        /// The operator refreshes this computer in the tree (F5), whose browse finds the archive as a CSV server, and opens
        /// the archive's node: it connects and browses, and its items from its header come under the node in place of the
        /// placeholder.
        /// </summary>
        static CSVBundleServer OpenArchive(MainForm form)
        {
            EComputer local = Field<EComputer>(form, "m_localcomputer");
            Assert.True(WaitFor(() => local.BState != Resource.BaseState.Waiting, 30));
            // The archive's host may be rewriting the header as the browse reads it; the operator refreshes again.
            CSVBundleServer playback = null;
            for (int refresh = 0; refresh < 3 && playback == null; refresh++)
            {
                Call(form, "RefreshNode", (local.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree);
                WaitFor(() => (playback = local.Servers.OfType<CSVBundleServer>().FirstOrDefault(s => s.Settings.Mode == Resources.Drivers.Mode.Playback && (s.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree != null)) != null, 10);
            }
            Assert.True(playback != null, "The client found no archive to play back");
            TreeNode archive = (playback.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree;
            archive.Expand();
            Assert.True(WaitFor(() => playback.Connected && archive.Nodes.Cast<TreeNode>().Any(n => n.Tag is EItem), 30), "The archive did not open");
            return playback;
        }

        /// <summary>
        /// The recorded archive played back from the client: a refresh of this computer in the tree finds the archive's
        /// header as a CSV server, right-click Playback Controls opens the playback window, Play replays the rows.
        /// </summary>
        [Fact]
        public void CsvArchive_PlaysBackFromTheClient()
        {
            Archive("CSV (Excel)", dialog => Click(dialog, "OK"), (form, tab, server, items) =>
            {
                Assert.True(WaitFor(() => Recorded(42.25), 60), "The archive file does not hold the two values written");
                CSVBundleServer playback = OpenArchive(form);
                // Right-click on it, Playback Controls.
                form.UpdateToolStripAndRightClick(new List<Resource> { playback });
                ToolStripMenuItem controls = Field<ToolStripMenuItem>(form, "TSMI_CSVPlaybackWindow");
                Assert.True(controls.Available, "The archive's right-click menu has no Playback Controls");
                controls.PerformClick();
                Form window = Field<System.Collections.IDictionary>(form, "m_Playbackcontrols").Values.Cast<Form>().Single();
                Assert.Equal("2", Field<Label>(window, "lbl_NumberofItems").Text);
                Click(window, "Play");
                // The values recorded Good (UA status code 0) play back Good.
                Assert.True(WaitFor(() => playback.Items.Values.Count(i => "42.25".Equals(Convert.ToString(i.Properties.Value)) && i.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good) == 2, 30),
                    "The archive's items hold " + string.Join(", ", playback.Items.Values.Select(i => i.UserFriendlyName + "=" + i.Properties.Value + " (" + i.Properties.StatusCode + ")")));
                // The played-back items in the list, then right-click Reconnect on the archive's node: it closes its archive and
                // opens it again.
                Call(form, "SubscribeItemsAndAddToListView", playback.Items.Values.ToList(), Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate, true);
                var states = new System.Collections.Concurrent.ConcurrentQueue<EServer.ServerState>();
                playback.PropertyChanged += (s, e) => states.Enqueue(playback.State);
                (playback.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree.TreeView.SelectedNode = (playback.Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree;
                typeof(MainForm).GetField("LastFocused").SetValue(form, Enum.Parse(typeof(MainForm).GetField("LastFocused").FieldType, "LeftTree"));
                form.UpdateToolStripAndRightClick(new List<Resource> { playback });
                Field<ToolStripMenuItem>(form, "TSMI_Reconnect").PerformClick();
                Assert.True(WaitFor(() => states.Contains(EServer.ServerState.Reconnecting) && playback.Connected, 30), "The archive did not open again: " + string.Join(", ", states));
            });
        }

        /// <summary>
        /// Read History on an archived item: the operator opens the archive in the tree, right-clicks its Temp, subscribes
        /// it directly to the data pool UA server (whose Datapool reads the history of its items from their own servers),
        /// then right-clicks that row in the list, Read History, 1 hour, a file: the file holds Temp's archived values.
        /// </summary>
        [Fact]
        public void CsvArchive_ReadHistoryThroughTheDataPool_WritesTheArchivedValues()
        {
            Archive("CSV (Excel)", dialog => Click(dialog, "OK"), (form, tab, server, items) =>
            {
                Assert.True(WaitFor(() => Recorded(42.25), 60), "The archive file does not hold the two values written");
                server.WriteItems(new List<ItemContainer> { new ItemContainer(items.Single(i => i.UserFriendlyName == "Temp"), 11.5, 0u, DateTime.UtcNow) });
                Assert.True(WaitFor(() => Directory.GetFiles(Path.Combine(Folder, "Expert CSV Files", "History", "History"), "*.csv")
                    .Any(f => File.ReadAllText(f).Contains(",11.5,")), 60), "The archive file does not hold 11.5");
                var (manager, creator) = ((UAServerManager, UAServerCreator))typeof(MainForm).GetMethod("GetServerOptionsSpecific", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool) }, null)
                    .Invoke(form, new object[] { "datapool", false });
                string file = Path.Combine(Path.GetTempPath(), "history-" + Guid.NewGuid().ToString("N") + ".csv");
                try
                {
                    // The operator's answers: No to connecting to a remote data pool, 1 hour, and the file to write.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                            {
                                if (open is CommonInterfaces.Modals.CustomMessageBox) Click(open, "No");
                                else if (open is Modals.RequestStringInput)
                                {
                                    Field<TextBox>(open, "tb_UserInput").Text = "1";
                                    Click(open, "OK");
                                }
                                else if (open.GetType().Namespace == "System.Windows.Forms")
                                {
                                    All(open).OfType<ComboBox>().First(c => c.Text == "History.csv").Text = file;
                                    Click(open, "Save");
                                }
                            }
                        };
                        timer.Start();
                        // The data pool UA server set up afresh and started, as "-installplugin datapool" does.
                        if (Directory.Exists(Path.Combine(Folder, "OPC Expert UA Server"))) Directory.Delete(Path.Combine(Folder, "OPC Expert UA Server"), true);
                        typeof(MainForm).GetMethod("InstallPlugin", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, null)
                            .Invoke(form, new object[] { "datapool", false, false, "", "" });
                        Assert.True(manager.Running, "The data pool UA server did not start");
                        TreeNode temp = (OpenArchive(form).Tag as CommonInterfaces.Interfaces.Nodes).tnLeftTree.Nodes.Cast<TreeNode>().Single(n => (n.Tag as EItem)?.UserFriendlyName == "Temp");
                        TreeView tree = Field<TreeView>(form, "tvLeftTree");
                        tree.SelectedNode = temp;
                        FieldInfo focused = typeof(MainForm).GetField("LastFocused");
                        focused.SetValue(form, Enum.Parse(focused.FieldType, "LeftTree"));
                        form.UpdateToolStripAndRightClick(new List<Resource> { (EItem)temp.Tag });
                        Field<ToolStripMenuItem>(form, "TSMI_SubscribeToExpertServer").PerformClick();
                        ListView list = Field<ListView>(form, "lvRealTimeItems");
                        List<EItem> rows = Field<Dictionary<ListView, List<EItem>>>(form, "m_Listviews")[list];
                        EItem row = null;
                        // The operator reads its history once the row shows a value: the data pool serves the item by then.
                        Assert.True(WaitFor(() => (row = rows.FirstOrDefault(i => i.Server != server && i.UserFriendlyName == "Temp")) != null && list.VirtualListSize == rows.Count && row.Properties.Value != null, 30), "Temp is not in the list through the data pool");
                        list.SelectedIndices.Clear();
                        list.Items[rows.IndexOf(row)].Selected = true;
                        focused.SetValue(form, Enum.Parse(focused.FieldType, "ItemListView"));
                        LocalServerTests.RightClick(form, list, "TSMI_ExportData");
                        Assert.True(WaitFor(() => File.Exists(file), 60), "Read History wrote no file");
                        // Item, Timestamp, Value, Status: the values written, each with the time it was archived.
                        string[][] values = File.ReadAllLines(file).Skip(1).Select(l => l.Split(',').Select(f => f.Trim('"')).ToArray()).ToArray();
                        Assert.True(new[] { "42.25", "11.5" }.All(v => values.Any(r => r[2] == v && DateTime.Parse(r[1]) > DateTime.Now.AddHours(-1))), "Read History wrote " + string.Join(", ", values.Select(r => r[1] + " " + r[2])));
                    }
                }
                finally
                {
                    File.Delete(file);
                    typeof(MainForm).GetMethod("DeleteUAServiceSetup", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(UAServerManager), typeof(UAServerCreator) }, null)
                        .Invoke(form, new object[] { manager, creator });
                }
            });
        }

        [Fact]
        public void SqliteArchive_GetsItsRows_AndReadsThemBack()
        {
            string database = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                Archive("SQLite", dialog =>
                {
                    Field<TextBox>(dialog, "tb_File").Text = database;
                    Click(dialog, "OK");
                }, (form, tab, server, items) =>
                {
                    List<object> values = null;
                    Assert.True(WaitFor(() => (values = ReadBack(tab, (archiveserver, archived) => archiveserver.ReadItems(archived).Select(c => c.Item.Properties.Value)).ToList())
                        .Count(v => "42.25".Equals(Convert.ToString(v))) == 2, 60), "The archive holds " + string.Join(", ", values));
                });
            }
            finally
            {
                File.Delete(database);
            }
        }

        [Fact]
        public void MySqlArchive_GetsItsRows_AndReadsThemBack()
        {
            int port = FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "mariadb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A MariaDB server of the test's own on a free loopback port (Debian's mariadb-server); the archive logs in as a user with a password.
            Process.Start(new ProcessStartInfo("mariadb-install-db", $"--no-defaults --datadir=\"{folder}/data\" --user=root --skip-test-db") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit(60000);
            Process mariadb = Process.Start(new ProcessStartInfo("/usr/sbin/mariadbd", $"--no-defaults --datadir=\"{folder}/data\" --port={port} --bind-address=127.0.0.1 " +
                $"--socket=\"{folder}/socket\" --pid-file=\"{folder}/pid\" --user=root") { UseShellExecute = false, RedirectStandardError = true });
            mariadb.BeginErrorReadLine();
            string Query(string sql)
            {
                using (Process query = Process.Start(new ProcessStartInfo("mariadb", $"--socket=\"{folder}/socket\" -uroot -N -e \"{sql}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    string output = query.StandardOutput.ReadToEnd() + query.StandardError.ReadToEnd();
                    query.WaitForExit();
                    return output;
                }
            }
            try
            {
                Assert.True(WaitFor(() => Query("select 1").Trim() == "1", 30), "MariaDB did not start");
                Query("create user 'archiver'@'%' identified by 'archive-pw'; grant all on *.* to 'archiver'@'%'");
                Archive("MySQL", dialog =>
                {
                    Field<ComboBox>(dialog, "cmb_Server").Text = "127.0.0.1";
                    Field<TextBox>(dialog, "tb_Port").Text = port.ToString();
                    Field<TextBox>(dialog, "tb_Username").Text = "archiver";
                    Field<TextBox>(dialog, "tb_Password").Text = "archive-pw";
                    Click(dialog, "OK");
                }, (form, tab, server, items) =>
                {
                    // The archive may get a value both as it connects and from the subscription: each item needs its row.
                    Assert.True(WaitFor(() => Query("select count(distinct ID) from OPCExpert.History where Value = 42.25").Trim() == "2", 60),
                        "The History table holds " + Query("select * from OPCExpert.History"));
                    List<object> values = ReadBack(tab, (archiveserver, archived) => archiveserver.ReadItems(archived).Where(c => Opc.Ua.StatusCode.IsGood(c.StatusCode)).Select(c => c.Item.Properties.Value)).ToList();
                    Assert.True(values.Count(v => "42.25".Equals(Convert.ToString(v))) == 2, "The archive reads back " + string.Join(", ", values));
                });
            }
            finally
            {
                mariadb.Kill();
                mariadb.WaitForExit(10000);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MqttStoreAndForward_DeliversTheArchivedValueToTheBroker()
        {
            int port = FreePort();
            var published = new ConcurrentQueue<(string topic, byte[] payload)>();
            var broker = new MqttBroker.Broker(port);
            broker.MessagePublished += (topic, payload) => published.Enqueue((topic, payload));
            broker.Start();
            IEnumerable<double> Published(string type) => published.Where(m => m.topic.StartsWith("spBv1.0") && SparkplugB.GetMessageType(m.topic).EndsWith(type))
                .SelectMany(m => Payload.Parser.ParseFrom(m.payload).Metrics).Select(m => SparkplugB.GetMetricValue(m)).Where(v => v != null && !"".Equals(v)).Select(Convert.ToDouble);
            try
            {
                Archive("MQTT Broker", dialog =>
                {
                    Field<ComboBox>(dialog, "cmb_URL").Text = "127.0.0.1";
                    Field<ComboBox>(dialog, "cmb_port").Text = port.ToString();
                    Click(dialog, "OK");
                }, (form, tab, server, items) =>
                {
                    // Once the archive server's publisher has announced its items on the broker, the values written go on to it.
                    Assert.True(WaitFor(() => published.Any(m => m.topic.Contains("/DBIRTH/")), 60), "The publisher did not announce its items");
                    server.WriteItems(items.Select(i => new ItemContainer(i, 43.5, 0u, DateTime.UtcNow)).ToList());
                    Assert.True(WaitFor(() => Published("DDATA").Count(v => v == 43.5) == 2, 60), "The broker got " + string.Join(", ", Published("DDATA")));
                });
            }
            finally
            {
                broker.Stop();
            }
        }
    }
}
