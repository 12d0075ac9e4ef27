using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
using ExpertModals;
using OPCExpert;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Xunit;

namespace OPCExpert.Tests
{
    public class PluginServerSetupTests
    {
        static object Call(MainForm form, string method, Type[] types, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null).Invoke(form, args);
        }

        static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

        /// <summary>The main window, started and shown as the program shows it, for the check.</summary>
        static void WithMainForm(Action<MainForm> check)
        {
            Debugging.LogTrace.Initialize(Path.Combine(Folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(Folder);
            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                form.Show();
                Application.DoEvents();
                check(form);
                form.Close();
            }
        }

        /// <summary>"-installplugin &lt;name&gt; false false" (InstallPlugin) into a server folder made anew.</summary>
        static (UAServerManager manager, UAServerCreator creator) Install(MainForm form, string name)
        {
            var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, name, false);
            if (Directory.Exists(creator.ServiceDirectory)) Directory.Delete(creator.ServiceDirectory, true);
            Call(form, "InstallPlugin", new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, name, false, false, "", "");
            return (manager, creator);
        }

        static void Remove(MainForm form, UAServerManager manager)
        {
            Call(form, "DeleteUAServiceSetup", new[] { typeof(UAServerManager), typeof(UAServerCreator) }, manager, manager.ServerCreator);
        }

        /// <summary>A UA client connected to the server at the URL once it serves.</summary>
        static UAServer Connect(Uri url)
        {
            var computer = new EComputer(null, "localhost");
            var server = new UAServer(computer, new UriBuilder(url) { Host = "localhost" }.ToString());
            computer.Servers.Add(server);
            Stopwatch watch = Stopwatch.StartNew();
            while (!server.Connected && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                try { server.Connect(); } catch (Exception) { }
                if (!server.Connected) Thread.Sleep(500);
            }
            Assert.True(server.Connected, "Nothing serves " + url);
            return server;
        }

        /// <summary>What the server holds at the end of the path of names from its top.</summary>
        static List<Resource> Browse(UAServer server, string path)
        {
            List<Resource> level = server.Browse(server);
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                level = ((UABranch)level.Single(r => r.UserFriendlyName == name)).Browse();
            return level;
        }

        static string Read(UAServer server, Resource item)
        {
            server.ReadItems(new List<EItem> { (EItem)item });
            return Convert.ToString(((EItem)item).Properties.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "-installplugin mqtt false false" (InstallPlugin) sets up the MQTT broker plug-in server from the client's own
        /// embedded parts: the UA server host, its libraries and the broker library the plug-in needs are written beside
        /// ResourceClasses, the plug-in into the server's folder, and the host runs the plug-in; a UA client then browses
        /// the broker's device on the server's URL.
        /// </summary>
        [Fact]
        public void InstallPluginStartsTheMqttBrokerServerFromTheShippedParts()
        {
            string folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            Debugging.LogTrace.Initialize(Path.Combine(folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(folder);
            // A fresh setup: nothing of the host or of the server is on disk yet.
            foreach (string part in new[] { "OPC Expert UA Server.exe", "DeviceWrapper.dll", "PlugIn.dll", "MqttBroker.dll" })
                File.Delete(Path.Combine(folder, part));
            string service = Path.Combine(folder, LiteInterfaces.ExpertMqttBrokerServer.Directory);
            if (Directory.Exists(service)) Directory.Delete(service, true);
            // The broker's MQTT port (read from its PluginConfigLocation file) is one no other test uses.
            Directory.CreateDirectory(service);
            File.WriteAllText(Path.Combine(service, "MQTT Broker Configuration.xml"),
                "<MQTTBroker><Configuration><TcpPort Value=\"58941\" /><TLS Value=\"False\" /></Configuration><ExpertConfiguration /></MQTTBroker>");

            using (MainForm form = new MainForm(new[] { "-noprompt" }))
            {
                // Shown, as the program shows it, so that the setup's window updates reach the window's thread.
                form.Show();
                Application.DoEvents();
                Call(form, "InstallPlugin", new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, "mqtt", false, false, "", "");
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "mqtt", false);
                try
                {
                    Assert.Equal(Path.Combine(folder, "OPC Expert UA Server.exe"), creator.HostExecutablePath);
                    Assert.True(File.Exists(Path.Combine(folder, "DeviceWrapper.dll")));
                    Assert.True(File.Exists(Path.Combine(service, "MQTT Broker Plugin.dll")));
                    Assert.True(File.Exists(Path.Combine(folder, "MqttBroker.dll")));
                    Assert.True(manager.Running);

                    var computer = new EComputer(null, "localhost");
                    var server = new UAServer(computer, "opc.tcp://localhost:" + LiteInterfaces.ExpertMqttBrokerServer.Port + "/" + LiteInterfaces.ExpertMqttBrokerServer.EndPathURL);
                    computer.Servers.Add(server);
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!server.Connected && watch.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        try { server.Connect(); } catch (Exception) { }
                        if (!server.Connected) Thread.Sleep(500);
                    }
                    Assert.True(server.Connected, "The host did not serve the plug-in on " + creator.ServerURL);
                    List<Resource> top = server.Browse(server);
                    Assert.Contains(top, r => r.UserFriendlyName == LiteInterfaces.ExpertMqttBrokerServer.UserFriendlyName);
                    server.Disconnect();
                }
                finally
                {
                    Call(form, "DeleteUAServiceSetup", new[] { typeof(UAServerManager), typeof(UAServerCreator) }, manager, creator);
                }
                Assert.False(manager.Running);
                form.Close();
            }
        }

        /// <summary>
        /// Tools &gt; Servers &amp; Services on a fresh install (nothing saved yet) opens and lists the data pool server,
        /// which it starts from the default one.
        /// </summary>
        [Fact]
        public void ServersAndServicesOpensOnAFreshInstall()
        {
            File.Delete(Path.Combine(Folder, "Settings", "Expert Configuration.xml"));
            WithMainForm(form =>
            {
                List<string> listed = null;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "ServersSetupDialog");
                    if (dialog == null) return;
                    timer.Stop();
                    listed = ((System.Collections.IDictionary)dialog.GetType().GetProperty("Servers").GetValue(dialog)).Values.Cast<UAServerCreator>().Select(c => c.ServiceName).ToList();
                    dialog.Close();
                };
                timer.Start();
                ((ToolStripMenuItem)typeof(MainForm).GetField("serversServicesToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
                timer.Stop();
                Assert.NotNull(listed);
                Assert.Contains("OPC Expert UA Server", listed);
            });
        }

        /// <summary>
        /// Tools &gt; Recommended Setup on a fresh install (nothing saved yet) opens with Run and its servers ticked; Run with
        /// the Simulation server alone ticked (its progress window shown meanwhile) installs and starts it and logs its end.
        /// </summary>
        [Fact]
        public void RecommendedSetupOnAFreshInstallRunsTheTickedServer()
        {
            File.Delete(Path.Combine(Folder, "Settings", "Expert Configuration.xml"));
            WithMainForm(form =>
            {
                ToolStripMenuItem Entry(string name) => (ToolStripMenuItem)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "simulation", false);
                if (Directory.Exists(creator.ServiceDirectory)) Directory.Delete(creator.ServiceDirectory, true);
                var messages = ((VelraVo.VelraVo)typeof(MainForm).GetField("Messages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).ListView;
                try
                {
                    Entry("TSMI_recommended_setup").PerformClick();
                    Assert.True(Entry("runToolStripMenuItem").Visible);
                    foreach (string other in new[] { "TSMI_install_mqtt_broker", "TSMI_install_perfmon_server", "TSMI_install_ua_server", "TSMI_install_system_tray" })
                        Entry(other).PerformClick();
                    Assert.True(Entry("TSMI_install_simulation_server").Checked);
                    Entry("runToolStripMenuItem").PerformClick();
                    WaitFor(() => messages.Items.Cast<ListViewItem>().Any(i => i.SubItems[5].Text.StartsWith("Recommended setup finished")));
                    Assert.Contains(messages.Items.Cast<ListViewItem>(), i => i.SubItems[5].Text == "Recommended setup finished (1 server(s))");
                    Assert.True(creator.Installed);
                    Assert.True(manager.Running);
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }

        /// <summary>Tools &gt; Servers &amp; Services, its dialog handed to the step every 200 ms once loaded, until the step closes it.</summary>
        static void ServersAndServices(MainForm form, Action<ServersSetupDialog> step)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var setup = Application.OpenForms.OfType<ServersSetupDialog>().FirstOrDefault(f => f.Visible);
                if (setup != null && !Application.OpenForms.OfType<CommonInterfaces.Modals.CustomProgressBar>().Any()) step(setup);
            };
            timer.Start();
            ((ToolStripMenuItem)typeof(MainForm).GetField("serversServicesToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
            timer.Stop();
        }

        static DataGridViewRow Row(ServersSetupDialog setup, string service) => ((DataGridView)setup.Controls.Find("servers_grid", true).Single()).Rows
            .Cast<DataGridViewRow>().Single(r => ((KeyValuePair<UAServerManager, UAServerCreator>)r.Tag).Value.ServiceName == service);

        /// <summary>
        /// Tools &gt; Servers &amp; Services: Enabled ticked for the MQTT broker (its DA box ticked, no service) and Apply set
        /// up and start the broker; its DA server, which installs only as a service, is reported as not set up, and Apply
        /// ends with the servers listed again, the broker as running.
        /// </summary>
        [Fact]
        public void ApplyStartsTheBrokerAndReportsItsDaServerNotSetUp()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "mqtt", false);
                if (Directory.Exists(creator.ServiceDirectory)) Directory.Delete(creator.ServiceDirectory, true);
                Directory.CreateDirectory(creator.ServiceDirectory);
                File.WriteAllText(Path.Combine(creator.ServiceDirectory, "MQTT Broker Configuration.xml"), "<MQTTBroker><Configuration><TcpPort Value=\"58944\" /><TLS Value=\"False\" /></Configuration><ExpertConfiguration /></MQTTBroker>");
                var messages = ((VelraVo.VelraVo)typeof(MainForm).GetField("Messages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).ListView;
                DataGridViewRow ticked = null;
                Stopwatch watch = null;
                bool? running = null;
                try
                {
                    ServersAndServices(form, setup =>
                    {
                        if (ticked == null)
                        {
                            (ticked = Row(setup, creator.ServiceName)).Cells[1].Value = true;
                            watch = Stopwatch.StartNew();
                            setup.BeginInvoke(new System.Action(((Button)setup.Controls.Find("btn_apply", true).Single()).PerformClick));
                        }
                        // The grid lists the servers anew once Apply has ended.
                        else if (ticked.DataGridView == null && ((DataGridView)setup.Controls.Find("servers_grid", true).Single()).Rows.Count > 0 || watch.Elapsed > TimeSpan.FromSeconds(90))
                        {
                            if (ticked.DataGridView == null) running = (bool)Row(setup, creator.ServiceName).Cells[1].Value;
                            setup.Close();
                        }
                    });
                    Assert.True(running, "Apply did not end with the servers listed again");
                    Assert.Contains(messages.Items.Cast<ListViewItem>(), i => i.SubItems[5].Text == "Could not successfully setup OPC Expert MQTT DA Broker");
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }

        /// <summary>
        /// The broker that an earlier client set up ("-installplugin mqtt") and left running is listed as running by the
        /// Tools &gt; Servers &amp; Services of a later client: Enabled ticked, its Configuration button usable.
        /// </summary>
        [Fact]
        public void ALaterClientListsTheBrokerAnEarlierOneStartedAsRunning()
        {
            UAServerManager earlier = null;
            WithMainForm(form => earlier = Install(form, "mqtt").manager);
            try
            {
                WithMainForm(form =>
                {
                    bool enabled = false, configurable = false;
                    ServersAndServices(form, setup =>
                    {
                        DataGridViewRow row = Row(setup, earlier.ServiceName);
                        enabled = (bool)row.Cells[1].Value;
                        configurable = !row.Cells[4].ReadOnly;
                        setup.Close();
                    });
                    Assert.True(enabled);
                    Assert.True(configurable);
                });
            }
            finally
            {
                earlier.Stop();
            }
        }

        static T Field<T>(MainForm form, string name) => (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>
        /// After "-installplugin rest", two items selected: right-click REST API &gt; Url &gt; Read and its entry for the Rest
        /// API server's HTTP endpoint put that server's read URL for both items on the clipboard.
        /// </summary>
        [Fact]
        public void RestApiUrlReadGivesTheInstalledServersReadUrlForTheSelectedItems()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = Install(form, "rest");
                try
                {
                    UAServer server = Connect(creator.ServerURL);
                    List<EItem> items = Browse(server, "Server").OfType<EItem>().Take(2).ToList();
                    Assert.Equal(2, items.Count);
                    form.UpdateToolStripAndRightClick(items.Cast<Resource>().ToList());
                    Assert.True(Field<ToolStripMenuItem>(form, "TSMI_RestApiCommand_MainMenu").Available, "The right-click menu has no REST API");
                    Assert.True(Field<ToolStripMenuItem>(form, "TSMI_RestApi_Url_MainMenu").Available);
                    string endpoint = "http://" + creator.ServerURL.Host + ":57080";
                    Field<ToolStripMenuItem>(form, "TSMI_RestApi_Url_ReadMenu").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.StartsWith(endpoint + "/")).PerformClick();
                    Assert.Equal(endpoint + "/read?item=" + Uri.EscapeDataString(items[0].GetDatapoolIdentifier()) + "&item=" + Uri.EscapeDataString(items[1].GetDatapoolIdentifier()), Clipboard.GetText());
                    server.Disconnect();
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }

        /// <summary>The entry of the right-click menu on the server's node, once the server cache has put it under this computer.</summary>
        static ToolStripMenuItem RightClickServer(MainForm form, UAServerCreator creator, string entry)
        {
            EComputer local = (EComputer)typeof(MainForm).GetProperty("m_localcomputer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            UAServer server = null;
            WaitFor(() => (server = local.Servers.OfType<UAServer>().FirstOrDefault(s => s.Description == creator.ServiceName && s.BState != Resource.BaseState.Waiting)) != null);
            Assert.NotNull(server);
            form.UpdateToolStripAndRightClick(new List<Resource> { server });
            return Field<ToolStripMenuItem>(form, entry);
        }

        /// <summary>
        /// A client started again after "-installplugin rest" offers Restart Server on the Rest API server's node, which
        /// the server cache shows under this computer; clicked, it ends the host the earlier client started and starts it anew.
        /// </summary>
        [Fact]
        public void ALaterClientRestartsTheRestApiServerItsNodeShows()
        {
            UAServerCreator creator = null;
            WithMainForm(form => creator = Install(form, "rest").creator);
            string lockfile = Path.Combine(creator.ServiceDirectory, creator.ServiceName + ".lock");
            string host = File.ReadAllText(lockfile).Trim();
            WithMainForm(form =>
            {
                try
                {
                    ToolStripMenuItem restart = RightClickServer(form, creator, "TSMI_RestartUAServer");
                    Assert.True(restart.Available, "The Rest API server's node offers no Restart Server");
                    restart.PerformClick();
                    WaitFor(() => File.Exists(lockfile) && File.ReadAllText(lockfile).Trim() != host && Listening(creator.ServerURL.Port));
                    Assert.DoesNotContain(Process.GetProcesses(), p => p.Id == int.Parse(host));
                    Assert.True(Listening(creator.ServerURL.Port), "The restarted host does not serve");
                }
                finally
                {
                    Call(form, "UninstallPlugin", new[] { typeof(string) }, "rest");
                }
            });
        }

        /// <summary>
        /// Starts what the server of that name works with where it is used, and gives back how to stop it: SelvaRo's
        /// server connects to the FlexII automation service on this computer, the Modbus master polls the slave of its
        /// sample items at this computer's address, and the Modbus slave serves items of the client's data pool server.
        /// </summary>
        static System.Action StartPeer(MainForm form, string name)
        {
            switch (name)
            {
                case "selvaro":
                    var flex = new SelvaRoDeviceDriver.Tests.AutomationService("127.0.0.1");
                    flex.Objects["OPCSystemCommands"] = "<OPCSystemCommands />";
                    flex.Objects["OPCSystemObjects"] = "<OPCSystemObjects><Process><Temperature DisplayName=\"Temperature\" DisplayValue=\"V\" DataType=\"Double\"/></Process></OPCSystemObjects>";
                    flex.Objects["Process"] = "<Process><Temperature V=\"23.25\"/></Process>";
                    return flex.Dispose;
                case "OPC Expert Modbus Master UA Server":
                    // EasyModbus keeps address n at index n + 1.
                    var slave = new EasyModbus.ModbusServer { Port = 502 };
                    slave.holdingRegisters[2] = 1234;
                    slave.Listen();
                    return slave.StopListening;
                case "modbus":
                    UAServerManager pool = Install(form, "datapool").manager;
                    return () => Remove(form, pool);
            }
            return () => { };
        }

        /// <summary>
        /// Each server "-installplugin" sets up runs its own plug-in (named by UAServerCreator where the client names
        /// none) and serves its items; the host's own branches browse too.
        /// </summary>
        [Theory]
        [InlineData("datapool", "Datapool/{computer}", null, null)]
        [InlineData("perfmon", "Performance Monitor/Performance Items/Memory", "Available MBytes", null)]
        [InlineData("simulation", "OPC Expert Simulation Server", "Add Items", null)]
        [InlineData("fileserver", "File Server/Plant/Tank1", "Level", "12.5")]
        [InlineData("OPC Expert Modbus Master UA Server", "OPC Expert Modbus Master Server/Holding Registers", "Holding Registers Example", "1234")]
        [InlineData("modbus", "OPC Expert Modbus Slave Server/Holding Registers", "Holding Registers Example", null)]
        [InlineData("rest", "OPC Expert Rest API Server", null, null)]
        [InlineData("publisher", "MQTT Publisher", null, null)]
        [InlineData("selvaro", "SelvaRo OPC UA Server/OPCSystemObjects/Process", "Temperature", "23.25")]
        public void InstallPluginRunsTheServersPluginAndServesItsItems(string name, string path, string item, string value)
        {
            WithMainForm(form =>
            {
                System.Action stop = StartPeer(form, name);
                var (manager, creator) = Install(form, name);
                try
                {
                    UAServer server = Connect(creator.ServerURL);
                    List<Resource> found = Browse(server, path.Replace("{computer}", Environment.MachineName.ToLower()));
                    Assert.NotEmpty(found);
                    if (item != null) Assert.Contains(found, r => r.UserFriendlyName == item);
                    if (value != null) Assert.Equal(value, Read(server, found.Single(r => r.UserFriendlyName == item)));
                    Assert.NotEmpty(Browse(server, "_UASystem"));
                    server.Disconnect();
                }
                finally
                {
                    Remove(form, manager);
                    stop();
                }
            });
        }

        /// <summary>
        /// "-installplugin datapool": the data pool server's method nodes read as methods, so it reports its server-settings
        /// method (the menu's Logging Level, Run As a Service, Activate License).
        /// </summary>
        [Fact]
        public void DataPoolServerReportsItsSettingsMethod()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = Install(form, "datapool");
                try
                {
                    UAServer server = Connect(creator.ServerURL);
                    Assert.True(server.HasServerSettingsMethod);
                    server.Disconnect();
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }

        /// <summary>
        /// A client started again after "-installplugin perfmon", which the host runs: right-click &gt; Configuration on
        /// the server's node opens its page (ModularServerConfigurator) with the server's settings.
        /// </summary>
        [Fact]
        public void ConfigurationOnAServerTheClientSetUpOpensItsPage()
        {
            UAServerCreator creator = null;
            WithMainForm(form => creator = Install(form, "perfmon").creator);
            WithMainForm(form =>
            {
                try
                {
                    ToolStripMenuItem configuration = RightClickServer(form, creator, "TSMI_ServerConfiguration");
                    Assert.True(configuration.Available, "The server's node offers no Configuration");
                    int settings = -1;
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        var page = Application.OpenForms.OfType<ModularServerConfigurator>().FirstOrDefault();
                        if (page == null) return;
                        timer.Stop();
                        settings = ((DataGridView)page.Controls.Find("datagrid_Client", true).Single()).Rows.Count;
                        page.Close();
                    };
                    timer.Start();
                    configuration.PerformClick();
                    timer.Stop();
                    Assert.True(settings > 0, settings < 0 ? "No page opened" : "The page shows no settings");
                }
                finally
                {
                    Call(form, "UninstallPlugin", new[] { typeof(string) }, "perfmon");
                }
            });
        }

        /// <summary>
        /// Right-click on the Simulation server the client runs ("-installplugin simulation"), Connect, then Logging Level &gt;
        /// Debug: the host takes the level and ends, its manager starts it again, and the level read back from it is reported.
        /// </summary>
        [Fact]
        public void LoggingLevelLeavesTheHostServingWithTheNewLevel()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = Install(form, "simulation");
                try
                {
                    TreeView tree = (TreeView)typeof(MainForm).GetField("tvLeftTree", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    TreeNode computer = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag is EComputer c && c.IsLocal);
                    tree.SelectedNode = computer;
                    LocalServerTests.RightClick(form, tree, "TSMI_Refresh");
                    TreeNode node = null;
                    WaitFor(() => (node = computer.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag is UAServer s && s.Url.Contains(":" + creator.ServerURL.Port + "/"))) != null
                        && ((EComputer)computer.Tag).BState != Resource.BaseState.Waiting);
                    Assert.NotNull(node);
                    tree.SelectedNode = node;
                    var server = (UAServer)node.Tag;
                    if (!server.Connected) LocalServerTests.RightClick(form, tree, "TSMI_Connect");
                    WaitFor(() => server.Connected && server.BState != Resource.BaseState.Waiting);
                    int host = int.Parse(File.ReadAllText(Path.Combine(creator.ServiceDirectory, creator.ServiceName + ".lock")).Trim());
                    LocalServerTests.RightClick(form, tree, "TSMI_LoggingLevel_Debug");
                    var messages = ((VelraVo.VelraVo)typeof(MainForm).GetField("Messages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).ListView;
                    Assert.Contains(messages.Items.Cast<ListViewItem>(), i => i.SubItems[5].Text == "Successfully set logging level to \"Debug\" for \"" + server.Description + "\"");
                    Assert.True(manager.Running);
                    Assert.DoesNotContain(Process.GetProcesses(), p => p.Id == host);
                    Assert.Equal("Debug", creator.LoadCustomOptionConfiguration().AppSettings.Settings["LoggingLevel"].Value);
                    Connect(creator.ServerURL).Disconnect();
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }

        /// <summary>
        /// A redundant server over the File Server, set up as the client sets one up (its creator, the redundant server
        /// in its server cache, started), runs the Redundancy plug-in, which serves the File Server's items and values.
        /// </summary>
        [Fact]
        public void RedundantServerRunsTheRedundancyPluginOverItsServers()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = Install(form, "fileserver");
                UAServerManager redundancy = null;
                try
                {
                    var computer = new EComputer(null, Environment.MachineName.ToLower());
                    var primary = new UAServer(new EComputer(null, computer.BrowsePath), creator.ServerURL.ToString());
                    var secondary = new UAServer(new EComputer(null, "localhost"), new UriBuilder(creator.ServerURL) { Host = "localhost" }.ToString());
                    var redundant = new RedundantServer(computer, "Redundant File Server", new List<EServer> { primary, secondary }, new RedundantServer.RedundantServerOptions());
                    computer.Servers.Add(redundant);
                    int port = (int)Call(form, "GetRedundantServerPort", new[] { typeof(int) }, 57896);
                    var redundantcreator = (UAServerCreator)Call(form, "CreateRedundantServerCreator", new[] { typeof(EServer), typeof(string), typeof(int), typeof(bool), typeof(bool) }, primary, "Redundant File Server", port, false, false);
                    redundancy = (UAServerManager)Call(form, "CreateRedundantServerManager", new[] { typeof(UAServerCreator) }, redundantcreator);
                    if (Directory.Exists(redundantcreator.ServiceDirectory)) Directory.Delete(redundantcreator.ServiceDirectory, true);
                    redundantcreator.Install();
                    redundantcreator.AddCachedResource(new List<Resource> { redundant });
                    Assert.True((bool)Call(form, "StartUAServer", new[] { typeof(UAServerManager) }, redundancy));

                    UAServer server = Connect(redundantcreator.ServerURL);
                    Resource level = Browse(server, "Redundant File Server/File Server/Plant/Tank1").Single(r => r.UserFriendlyName == "Level");
                    Assert.Equal("12.5", Read(server, level));
                    server.Disconnect();
                }
                finally
                {
                    if (redundancy != null) Remove(form, redundancy);
                    Remove(form, manager);
                }
            });
        }

        /// <summary>
        /// Right-click > Convert to Modbus Slave Server (CreateModbusSlaveCSV) on Temp with the heartbeat samples on and
        /// start address 1: Temp's registers follow the samples' in the slave items file, no two rows of an area share one.
        /// </summary>
        [Fact]
        public void ModbusSlaveItemsFollowTheHeartbeatSamples()
        {
            new BridgeCalculationTests().WithItems((form, items) =>
            {
                ushort start = ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress;
                bool heartbeat = ExpertConfiguration.Options.ModbusSlaveAddHeartbeatItems;
                try
                {
                    ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress = 1;
                    ExpertConfiguration.Options.ModbusSlaveAddHeartbeatItems = true;
                    string slave = Path.Combine(Folder, "OPC Expert Modbus Slave Server");
                    Directory.CreateDirectory(slave);
                    File.Delete(Path.Combine(slave, "OPC Expert Modbus Slave items.csv"));
                    Call(form, "CreateModbusSlaveCSV", new[] { typeof(List<EItem>) }, new List<EItem> { items["Temp"] });
                    var rows = Resources.InterProcess_Resources.CsvModbusSlaveFile.Load(Path.Combine(slave, "OPC Expert Modbus Slave items.csv"));
                    Assert.Equal(5, rows.Count);
                    Assert.All(rows.GroupBy(r => r.BackendInterface), area => Assert.Equal(area.Count(), area.Select(r => r.AddressRange).Distinct().Count()));
                }
                finally
                {
                    ExpertConfiguration.Options.ModbusSlaveDefaultStartAddress = start;
                    ExpertConfiguration.Options.ModbusSlaveAddHeartbeatItems = heartbeat;
                }
            });
        }

        /// <summary>
        /// "-uninstallplugin fileserver" (UninstallPlugin, with a manager of its own) stops the host the setup started
        /// and forgets the server: neither the saved servers nor the server cache name it any more.
        /// </summary>
        [Fact]
        public void UninstallPluginStopsAndForgetsTheServer()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = Install(form, "fileserver");
                try
                {
                    Connect(creator.ServerURL).Disconnect();
                    int host = int.Parse(File.ReadAllText(Path.Combine(creator.ServiceDirectory, creator.ServiceName + ".lock")).Trim());
                    Call(form, "UninstallPlugin", new[] { typeof(string) }, "fileserver");
                    Assert.DoesNotContain(Process.GetProcesses(), p => p.Id == host);
                    Assert.DoesNotContain(ExpertConfiguration.Settings.SaveFiles, f => f.ServiceName == creator.ServiceName);
                    Assert.DoesNotContain(creator.ServerURL.ToString(), File.ReadAllText(ExpertConfiguration.ServerOptions.DataPoolCacheFileName));
                }
                finally
                {
                    manager.Stop();
                }
            });
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        static void WaitFor(Func<bool> condition)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); !condition() && watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(100))
                Application.DoEvents();
        }

        /// <summary>
        /// Tools &gt; Servers &amp; Services (its loading window on a thread of its own) opens the broker's page
        /// (ModularServerConfigurator with MqttBrokerTabControl) on the TCP port of the broker's PluginConfigLocation
        /// file; a new port with TLS off and OK, then OK on Servers &amp; Services, save it to that file with TLS off and
        /// no TLS port message, and restart the broker, which then listens on the new port; the restart's messages
        /// reach the client's message list. The loading window is gone once the dialog has loaded: under Mono its
        /// thread's message loop takes the X events the client's window waits for as its message list scrolls.
        /// </summary>
        [Fact]
        public void BrokerPageSavesItsPortWhereTheBrokerReadsIt()
        {
            WithMainForm(form =>
            {
                var (manager, creator) = ((UAServerManager, UAServerCreator))Call(form, "GetServerOptionsSpecific", new[] { typeof(string), typeof(bool) }, "mqtt", false);
                if (Directory.Exists(creator.ServiceDirectory)) Directory.Delete(creator.ServiceDirectory, true);
                Directory.CreateDirectory(creator.ServiceDirectory);
                string configuration = Path.Combine(creator.ServiceDirectory, "MQTT Broker Configuration.xml");
                File.WriteAllText(configuration, "<MQTTBroker><Configuration><TcpPort Value=\"58942\" /><TLS Value=\"False\" /></Configuration><ExpertConfiguration /></MQTTBroker>");
                Call(form, "InstallPlugin", new[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, "mqtt", false, false, "", "");
                var messages = ((VelraVo.VelraVo)typeof(MainForm).GetField("Messages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).ListView;
                Func<int> started = () => messages.Items.Cast<ListViewItem>().Count(i => i.SubItems[5].Text == "Started \"" + creator.ServiceName + "\"");
                try
                {
                    WaitFor(() => Listening(58942));
                    Assert.True(Listening(58942));
                    int before = started();
                    int shown = 0, loading = -1;
                    bool ok = false;
                    var boxes = new List<string>();
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        foreach (var box in Application.OpenForms.OfType<CommonInterfaces.Modals.CustomMessageBox>().ToList()) { boxes.Add(box.Text); box.Close(); }
                        var setup = Application.OpenForms.OfType<ServersSetupDialog>().FirstOrDefault();
                        var page = Application.OpenForms.OfType<ModularServerConfigurator>().FirstOrDefault();
                        if (page != null && shown == 0)
                        {
                            var broker = (MqttBrokerTabControl)((TabControl)page.Controls.Find("tabControl", true).Single()).TabPages[0].Controls[0];
                            shown = broker.TcpPort;
                            broker.TcpPort = 58943;
                            // Clicked once this tick has returned, so that the tick can answer a message box the click opens.
                            page.BeginInvoke(new System.Action(((Button)page.Controls.Find("btn_Apply", true).Single()).PerformClick));
                        }
                        else if (setup != null && loading < 0)
                        {
                            // The broker's Configuration button; a loading window still open cancels the dialog.
                            loading = Application.OpenForms.OfType<CommonInterfaces.Modals.CustomProgressBar>().Count();
                            if (loading == 0) setup.BeginInvoke(new System.Action(() => setup.ShowModularServerConfigurator(setup.Servers.Single(k => k.Value.ServiceName == creator.ServiceName))));
                            else ((Button)setup.Controls.Find("btn_Cancel", true).Single()).PerformClick();
                        }
                        // OK is clicked once, as a user does: it is usable again for a moment after the update, before the
                        // dialog closes, and a second click there ran the update (and the broker's restart) once more.
                        else if (setup != null && page == null && shown != 0 && !ok && ((Button)setup.Controls.Find("btn_OK", true).Single()).CanSelect)
                        {
                            ok = true;
                            ((Button)setup.Controls.Find("btn_OK", true).Single()).PerformClick();
                        }
                    };
                    timer.Start();
                    ((ToolStripMenuItem)typeof(MainForm).GetField("serversServicesToolStripMenuItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
                    timer.Stop();
                    Assert.Equal(0, loading);
                    Assert.Equal(58942, shown);
                    Assert.Empty(boxes);
                    WaitFor(() => Listening(58943));
                    var saved = System.Xml.Linq.XDocument.Load(configuration).Root.Element("Configuration");
                    Assert.Equal("58943", saved.Element("TcpPort").Attribute("Value").Value);
                    Assert.Equal("False", saved.Element("TLS").Attribute("Value").Value);
                    Assert.True(Listening(58943));
                    Assert.False(Listening(58942));
                    Assert.True(started() > before, "The restart's messages did not reach the message list");
                }
                finally
                {
                    Remove(form, manager);
                }
            });
        }
    }
}
