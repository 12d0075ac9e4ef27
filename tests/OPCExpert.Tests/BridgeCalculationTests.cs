using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Expert_Server_Configuration;
using OPCExpert;
using Resources;
using Resources.InterProcess;
using Xunit;

namespace OPCExpert.Tests
{
    /// <summary>
    /// Bridges and calculations made in the client on the items of two Simulation plug-in servers (054 in the UA
    /// host 045, set up by the client's UAServerCreator and UAServerManager), opened into the client's list from a save file.
    /// </summary>
    public class BridgeCalculationTests
    {
        static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

        static object Field(object form, string name) =>
            typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(form) ??
            typeof(MainForm).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);

        static object Call(MainForm form, string method, params object[] args) =>
            typeof(MainForm).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(form, args);

        internal static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds)) { Application.DoEvents(); Thread.Sleep(100); }
            return condition();
        }

        /// <summary>A Simulation plug-in server set up, shipped and started by the client's own classes.</summary>
        static UAServerManager StartSimulation(MainForm form, string name, string path, int port, string items)
        {
            string directory = Path.Combine(Folder, name);
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
            Directory.CreateDirectory(directory);
            File.Copy(Path.Combine(Folder, "SimulationPlugin", "Simulation Server.dll"), Path.Combine(directory, "Simulation Server.dll"));
            string cache = Path.Combine(directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"" + name + "\">" + items + "</SimulationDevice>");
            var creator = new UAServerCreator(name, "opc.tcp://localhost:" + port + "/" + path, directory, UAServerCreator.ServerType.Custom, false, "Simulation Server.dll");
            creator.Arguments["SimulationCache"] = cache;
            typeof(MainForm).GetMethod("CheckForFileExtraction", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(UAServerCreator) }, null).Invoke(form, new object[] { creator });
            var manager = new UAServerManager(creator);
            Assert.True(manager.Start());
            // The client's own servers, as its install of a plug-in server keeps them.
            ((Dictionary<string, UAServerManager>)Field(form, "UaServices"))[name] = manager;
            return manager;
        }

        static string Double(string name, double value) =>
            "<Item Name=\"" + name + "\" ItemID=\"" + name + "\" DataType=\"System.Double\" Writeable=\"True\" Value=\"" + value + "\" />";

        /// <summary>
        /// The client with Temp and Pressure of one Simulation server and Target and Flow of another in its list (none of
        /// them browsed on their servers), and the job run on them. The servers' URLs end in their kind, as the client's own
        /// Simulation servers' do, or in another name, as those of other servers may.
        /// </summary>
        internal void WithItems(Action<MainForm, Dictionary<string, EItem>> job, string kind = "Simulation")
        {
            Debugging.LogTrace.Initialize(Path.Combine(Folder, "Log Files/OPC Expert Client"), "OPC Expert Client");
            Directory.SetCurrentDirectory(Folder);
            // Fresh bridge and Rest API set-ups and calculations file: none is saved from an earlier start.
            foreach (string setup in new[] { "OPC Expert Bridge Server", "OPC Expert Rest API Server" })
                if (Directory.Exists(Path.Combine(Folder, setup))) Directory.Delete(Path.Combine(Folder, setup), true);
            foreach (string server in new[] { "Sim One", "Sim Two", "OPC Expert UA Server" })
                File.Delete(CsvCalculationFile.GetCSVPath(server + " Calculations"));
            string save = Path.Combine(Folder, "Bridge-items.csv");
            File.WriteAllLines(save, new[]
            {
                "Source Server Identifier,Source Item ID,Source Server Name,Source Item Name,Source DataType,Source Item Location,Update Rate,Source Max Age",
                "opc.tcp://localhost:62611/One" + kind + ",ns=2;s=Temp,Sim One,Temp,Double,,500,0",
                "opc.tcp://localhost:62611/One" + kind + ",ns=2;s=Pressure,Sim One,Pressure,Double,,500,0",
                "opc.tcp://localhost:62612/Two" + kind + ",ns=2;s=Target,Sim Two,Target,Double,,500,0",
                "opc.tcp://localhost:62612/Two" + kind + ",ns=2;s=Flow,Sim Two,Flow,Double,,500,0",
            });
            UAServerManager one = null, two = null;
            MainForm form = new MainForm(new[] { "-noprompt" });
            try
            {
                ExpertConfiguration.Options.AutoOpenProject = false;
                ExpertConfiguration.Options.WarnDataTypes = false;
                form.Show();
                Application.DoEvents();
                one = StartSimulation(form, "Sim One", "One" + kind, 62611, Double("Temp", 1) + Double("Pressure", 3));
                two = StartSimulation(form, "Sim Two", "Two" + kind, 62612, Double("Target", 0) + Double("Flow", 7));
                // Opened unattended, as a service opens it: no progress window of its own.
                typeof(MainForm).GetField("RunningasService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
                Call(form, "LoadFile", save);
                typeof(MainForm).GetField("RunningasService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, false);
                var lists = (Dictionary<ListView, List<EItem>>)Field(form, "m_Listviews");
                ListView realtime = (ListView)Field(form, "lvRealTimeItems");
                Assert.True(WaitFor(() => lists[realtime].Count >= 4 && !(bool)Field(form, "bLoadingFromFile")));
                var items = lists[realtime].ToDictionary(i => i.UserFriendlyName);
                Assert.True(WaitFor(() => items.Values.All(i => i.Server.Connected)));
                job(form, items);
            }
            finally
            {
                CloseClient(form);
                one?.Stop();
                two?.Stop();
            }
        }

        static void CloseClient(MainForm form)
        {
            if (form.IsDisposed) return;
            foreach (ServerTab tab in ((System.Collections.IDictionary)Field(form, "m_UAServers")).Keys.Cast<ServerTab>().ToList()) tab.Close();
            form.Close();
            form.Dispose();
        }

        static ServerTab BridgeTab(MainForm form) => ((System.Collections.IDictionary)Field(form, "m_UAServers")).Keys.Cast<ServerTab>()
            .Single(t => t.ServerCreator.UAServerType == UAServerCreator.ServerType.Bridge);

        internal static void Write(EItem item, double value) =>
            Assert.Equal(0u, item.Server.WriteItems(new List<ItemContainer> { new ItemContainer(item, value, 192u, DateTime.UtcNow) }).Single().StatusCode.Code);

        /// <summary>
        /// A bridge from Temp to Target (BridgeItems, as dropping one item on the other makes it) gets the bridge tab,
        /// whose server the client ships and starts; each value written to Temp then reaches Target. After the client
        /// is closed and started again, the saved bridge tab's Start runs the bridge again.
        /// </summary>
        [Fact]
        public void BridgeCopiesTheSourceToTheDestination()
        {
            WithItems((form, items) =>
            {
                EItem temp = items["Temp"], target = items["Target"];
                Assert.NotNull(Call(form, "BridgeItems", temp, target, false));
                Action<double[]> follows = values =>
                {
                    foreach (double value in values)
                    {
                        Write(temp, value);
                        Assert.True(WaitFor(() => { target.Server.ReadItems(new List<EItem> { target }); return value.Equals(target.Properties.Value); }), "Target did not follow " + value);
                    }
                };
                follows(new[] { 12.5, 17.25 });
                ServerTab bridge = BridgeTab(form);
                form.Close();
                form.Dispose();
                // Its host gone, and the host's .exe.config with it: the restored tab writes the set-up again from what was saved.
                bridge.ServerManager.Stop();
                File.Delete(bridge.ServerCreator.ExeConfigurationPath);
                MainForm second = new MainForm(new[] { "-noprompt" });
                try
                {
                    second.Show();
                    Application.DoEvents();
                    ((UAServerTab.UAServerTab)BridgeTab(second)).Start();
                    temp.Server.Connect();
                    target.Server.Connect();
                    Assert.True(WaitFor(() => temp.Server.Connected && target.Server.Connected));
                    follows(new[] { 21.5, 23.75 });
                }
                finally
                {
                    CloseClient(second);
                }
            });
        }

        /// <summary>
        /// Right-click &gt; Remove Server from Computer on the bridge server (in the tree under this computer) that the bridge
        /// of Temp to Target set up: its host stops and it leaves the saved servers, so the next start does not show it again.
        /// </summary>
        [Fact]
        public void RemoveServerFromComputerUndoesTheBridgeServer()
        {
            WithItems((form, items) =>
            {
                Assert.NotNull(Call(form, "BridgeItems", items["Temp"], items["Target"], false));
                ServerTab bridge = BridgeTab(form);
                Assert.Contains(ExpertConfiguration.Settings.SaveFiles, f => f.ServiceName == bridge.ServerCreator.ServiceName);
                TreeView tree = (TreeView)Field(form, "tvLeftTree");
                TreeNode node = ((CommonInterfaces.Interfaces.Nodes)bridge.ServerManager.Server.Tag).tnLeftTree;
                node.EnsureVisible();
                tree.SelectedNode = node;
                LocalServerTests.RightClick(form, tree, "TSMI_RemoveServerFromRegistry");
                Assert.DoesNotContain(ExpertConfiguration.Settings.SaveFiles, f => f.ServiceName == bridge.ServerCreator.ServiceName);
                Assert.False(bridge.ServerManager.Running, "The bridge server's host still runs.");
            });
        }

        /// <summary>
        /// A second bridge between the same two servers, Pressure to Flow after Temp to Target (the first one reloaded
        /// by the bridge tab from its files): the bridge server's cache holds each server once with the items of both
        /// bridges, so once the server restarts with the second bridge, Target still follows Temp and Flow follows Pressure;
        /// the bridge tab lists both.
        /// </summary>
        [Fact]
        public void SecondBridgeOfTheSameServersKeepsTheFirst()
        {
            WithItems((form, items) =>
            {
                Assert.NotNull(Call(form, "BridgeItems", items["Temp"], items["Target"], false));
                Assert.True(WaitFor(() => BridgeTab(form).ServerManager.Connected));
                Assert.NotNull(Call(form, "BridgeItems", items["Pressure"], items["Flow"], false));
                foreach (var (source, destination, value) in new[] { ("Temp", "Target", 12.5), ("Pressure", "Flow", 6.75) })
                {
                    EItem target = items[destination];
                    Write(items[source], value);
                    Assert.True(WaitFor(() => { target.Server.ReadItems(new List<EItem> { target }); return value.Equals(target.Properties.Value); }), destination + " did not follow " + source);
                }
                // The bridge tab lists both bridges (source and destination names).
                var rows = (ListView)typeof(UAServerTab.UAServerTab).GetField("lv_VirtualBridge", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BridgeTab(form));
                Assert.Equal(new[] { "Pressure>Flow", "Temp>Target" }, Enumerable.Range(0, rows.VirtualListSize).Select(r => rows.Items[r].SubItems[9].Text + ">" + rows.Items[r].SubItems[10].Text).OrderBy(r => r));
            });
        }

        /// <summary>
        /// Create Calculation on the items in the list (or the menu given on its tag): the dialog shows, is filled in as a
        /// user does (a null name keeps the one shown) and OK is clicked; the error box a refused formula shows is closed,
        /// as a user does. True when the dialog stayed open.
        /// </summary>
        static bool CreateCalculation(MainForm form, object inputs, string name, string expression, string entry = "TSMI_CreateCalculation")
        {
            var menu = (ToolStripMenuItem)Field(form, entry);
            menu.Tag = inputs;
            bool open = false;
            EventHandler refused = (sender, e) => Application.OpenForms.OfType<CommonInterfaces.Modals.CustomMessageBox>().FirstOrDefault()?.Close();
            EventHandler fill = null;
            fill = (sender, e) =>
            {
                var dialog = Application.OpenForms.OfType<VirtualItemProperties>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                Application.Idle -= fill;
                dialog.ItemName = name ?? dialog.ItemName;
                dialog.DataType = typeof(double);
                dialog.Expression = expression;
                Application.Idle += refused;
                ((Button)typeof(VirtualItemProperties).GetField("btn_ok", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                Application.Idle -= refused;
                open = dialog.Visible;
                dialog.Close();
            };
            Application.Idle += fill;
            Call(form, entry + "_Click", menu, EventArgs.Empty);
            Application.Idle -= fill;
            return open;
        }

        static string Input(EItem item) => "Item(\"" + CsvCalculationFile.GetCalculationIdentifier(item) + "\")";

        /// <summary>
        /// Create Calculation on Temp and the other item makes Temp*2+other on the server (the client's data pool server
        /// when none is given), named Calc and the other item's name; subscribed into the list, its value follows what is
        /// written to Temp.
        /// </summary>
        static UAItem Computes(MainForm form, EItem temp, EItem other, EServer server)
        {
            Write(other, 3);
            string name = "Calc" + other.UserFriendlyName;
            Assert.False(CreateCalculation(form, new List<Resource> { temp, other }, name, Input(temp) + "*2+" + Input(other)));
            UAItem calculation = CsvCalculationFile.CreateCalculationReference(server ?? (EServer)Call(form, "GetDatapoolServer", Environment.MachineName), name);
            calculation.Properties.UpdateRate = 500;
            Call(form, "SubscribeItem", calculation);
            Assert.True(WaitFor(() => ((Dictionary<ListView, List<EItem>>)Field(form, "m_Listviews"))[(ListView)Field(form, "lvRealTimeItems")].Contains(calculation)));
            foreach (double value in new[] { 5.0, 8.5 })
            {
                Write(temp, value);
                Assert.True(WaitFor(() => (value * 2 + 3).Equals(calculation.Properties.Value)), "The calculation is " + calculation.Properties.Value + ", not " + (value * 2 + 3));
            }
            return calculation;
        }

        /// <summary>
        /// Create Calculation on Temp and Pressure in the list, items of one of the client's Simulation servers, which the
        /// formula names by their own IDs: the calculation is made on their server (Add Calculation of its host).
        /// </summary>
        [Fact]
        public void CalculationOfListItemsComputesItsFormula()
        {
            WithItems((form, items) => Computes(form, items["Temp"], items["Pressure"], items["Temp"].Server));
        }

        /// <summary>
        /// Right-click &gt; Edit Calculation on the calculation Target*2+Flow of the Calculations branch of its server (Sim Two:
        /// the client's calculation methods of a server outlive the client in this process), with Target*3+Flow typed in and
        /// OK: the calculation keeps its name and its one node, which gives the new formula (as the next Edit shows it), and
        /// its row in the list follows that formula, a Double as it was.
        /// </summary>
        [Fact]
        public void EditCalculationChangesTheFormulaOfTheCalculation()
        {
            WithItems((form, items) =>
            {
                EItem target = items["Target"], flow = items["Flow"];
                UAItem row = Computes(form, target, flow, target.Server);
                var server = (UAServer)target.Server;
                Func<List<UAItem>> calculations = () => UAServerCalculationManager.GetCalculationsBranch(server).Browse().OfType<UAItem>().Where(i => i.BrowsePath.StartsWith("Calculation.")).ToList();
                UAItem calculation = calculations().Single();
                // Its properties read, as the tree reads those of the items it shows.
                server.GetItemProperties(new List<EItem> { calculation }, true);
                string formula = Input(target) + "*3+" + Input(flow);
                Assert.False(CreateCalculation(form, calculation, null, formula, "TSMI_EditCalculation"));
                UAItem edited = calculations().Single();
                Assert.Equal("CalcFlow", edited.UserFriendlyName);
                Assert.Equal(formula, edited.HasFormula(true));
                foreach (double value in new[] { 4.0, 6.0 })
                {
                    Write(target, value);
                    Assert.True(WaitFor(() => (value * 3 + 3).Equals(row.Properties.Value)), "The calculation is " + row.Properties.Value + ", not " + (value * 3 + 3));
                }
                // Nor does its timer's calculation turn it to text later.
                Assert.False(WaitFor(() => row.Properties.Value is string, 3), "The calculation is text: " + row.Properties.Value);
            });
        }

        /// <summary>
        /// Right-click &gt; Delete Calculation on Calc1, one of two calculations of Sim Two, and Yes to its question: the
        /// server's Calculations branch no longer lists Calc1 and still lists Calc2.
        /// </summary>
        [Fact]
        public void DeleteCalculationTakesItFromTheCalculationsBranch()
        {
            WithItems((form, items) =>
            {
                EItem target = items["Target"], flow = items["Flow"];
                foreach (string name in new[] { "Calc1", "Calc2" })
                    Assert.False(CreateCalculation(form, new List<Resource> { target, flow }, name, Input(target) + "+" + Input(flow)));
                var server = (UAServer)target.Server;
                UAItem calc1 = UAServerCalculationManager.GetCalculationsBranch(server).Browse().OfType<UAItem>().Single(i => i.BrowsePath == "Calculation.Calc1");
                // Its properties read, as the tree reads those of the items it shows.
                server.GetItemProperties(new List<EItem> { calc1 }, true);
                form.UpdateToolStripAndRightClick(new List<Resource> { calc1 });
                EventHandler yes = null;
                yes = (sender, e) =>
                {
                    var box = Application.OpenForms.OfType<CommonInterfaces.Modals.CustomMessageBox>().FirstOrDefault(f => f.Visible);
                    if (box == null) return;
                    Application.Idle -= yes;
                    ((Button)typeof(CommonInterfaces.Modals.CustomMessageBox).GetField("btn_ok", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box)).PerformClick();
                };
                Application.Idle += yes;
                ((ToolStripMenuItem)Field(form, "TSMI_RemoveCalculation")).PerformClick();
                Application.Idle -= yes;
                Assert.True(WaitFor(() => ((VelraVo.VelraVo)Field(form, "Messages")).ListView.Items.Cast<ListViewItem>().Any(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(t => t.Text.Contains("\"Calc1\" deleted")))));
                // The branch as another client browses it: this client's branch keeps what it has browsed.
                var computer = new EComputer(null, "localhost");
                var other = new UAServer(computer, server.Url);
                computer.Servers.Add(other);
                other.Connect();
                Assert.Equal(new[] { "Calc2" }, UAServerCalculationManager.GetCalculationsBranch(other).Browse().OfType<UAItem>().Where(i => i.BrowsePath.StartsWith("Calculation.")).Select(i => i.UserFriendlyName));
                other.Disconnect();
            });
        }

        /// <summary>
        /// Create Calculation on Temp and Pressure, items of one server, and then on Temp and Target, items of two, servers
        /// whose items the formula names "ProgID->id": each calculation is made on the client's data pool server, which
        /// the client starts for the first and which reaches those items. Both run in one client, as the client's data
        /// pool server objects outlive it in this process.
        /// </summary>
        [Fact]
        public void CalculationsOfOtherServersItemsAreMadeOnTheDataPoolServer()
        {
            WithItems((form, items) =>
            {
                var (manager, creator) = ((UAServerManager, UAServerCreator))typeof(MainForm).GetMethod("GetServerOptionsSpecific", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool) }, null)
                    .Invoke(form, new object[] { "datapool", false });
                var calculations = new List<EItem>();
                try
                {
                    foreach (string other in new[] { "Pressure", "Target" })
                        calculations.Add(Computes(form, items["Temp"], items[other], null));
                }
                finally
                {
                    // What it subscribed there does not follow it to the next client's data pool server.
                    foreach (EItem calculation in calculations) calculation.Server.UnSubscribeToItems(new List<EItem> { calculation }, true);
                    Call(form, "DeleteUAServiceSetup", manager, creator);
                }
            }, "Sim");
        }

        /// <summary>
        /// Right-click &gt; Create Trigger on Temp in the list: Value specific &gt; 50, with Write 99 to Pressure (dropped on
        /// the output box) as its action, and Trigger &gt; Enable: a write of 40 to Temp leaves Pressure as it was, one of 60
        /// makes it 99. After Trigger &gt; Disable, a further 40 and 60 do not.
        /// </summary>
        [Fact]
        public void TriggerWritesTheOutputItemUntilDisabled()
        {
            WithItems((form, items) =>
            {
                EItem temp = items["Temp"], pressure = items["Pressure"];
                ListView list = (ListView)Field(form, "lvRealTimeItems");
                var dialog = CreateTrigger(form, temp, out Func<string, object> control);
                ((CheckBox)control("cb_OutputItem")).Checked = true;
                typeof(Modals.ItemWatchDogSetup).GetMethod("tb_OutputItem_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { control("tb_OutputItem"),
                    new DragEventArgs(new DataObject(typeof(EItem).ToString(), pressure), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                ((TextBox)control("tb_WriteValue")).Text = "99";
                ((Button)control("btn_Ok")).PerformClick();
                LocalServerTests.RightClick(form, list, "TSMI_EnableTrigger");
                Func<double, int, bool> pressureIs = (value, seconds) => WaitFor(() => { pressure.Server.ReadItems(new List<EItem> { pressure }); return value.Equals(pressure.Properties.Value); }, seconds);
                Action<double> write = value => { Write(temp, value); Assert.True(WaitFor(() => value.Equals(temp.Properties.Value))); };
                write(40);
                Assert.False(pressureIs(99, 3), "Pressure was written on 40.");
                write(60);
                Assert.True(pressureIs(99, 10), "Pressure was not written on 60.");
                LocalServerTests.RightClick(form, list, "TSMI_DisableTrigger");
                Write(pressure, 3);
                Assert.True(pressureIs(3, 10));
                write(40);
                write(60);
                Assert.False(pressureIs(99, 3), "Pressure was written after Disable.");
            });
        }

        /// <summary>
        /// Create Trigger on Temp with "Disconnected from OPC server" as its condition and Write 99 to Flow (of the other
        /// server) as its action, enabled: when Temp's host is stopped, Flow becomes 99.
        /// </summary>
        [Fact]
        public void TriggerOnDisconnectionWritesTheOutputItem()
        {
            WithItems((form, items) =>
            {
                EItem flow = items["Flow"];
                var dialog = CreateTrigger(form, items["Temp"], out Func<string, object> control);
                ((CheckBox)control("cb_ValueTrigger")).Checked = false;
                ((CheckBox)control("cb_Disconnected")).Checked = true;
                ((CheckBox)control("cb_OutputItem")).Checked = true;
                typeof(Modals.ItemWatchDogSetup).GetMethod("tb_OutputItem_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { control("tb_OutputItem"),
                    new DragEventArgs(new DataObject(typeof(EItem).ToString(), flow), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                ((TextBox)control("tb_WriteValue")).Text = "99";
                ((Button)control("btn_Ok")).PerformClick();
                LocalServerTests.RightClick(form, (ListView)Field(form, "lvRealTimeItems"), "TSMI_EnableTrigger");
                // A value of Temp's has come (the trigger waits for one).
                Write(items["Temp"], 40);
                Assert.True(WaitFor(() => 40.0.Equals(items["Temp"].Properties.Value)));
                ((Dictionary<string, UAServerManager>)Field(form, "UaServices"))["Sim One"].Stop();
                Assert.True(WaitFor(() => { flow.Server.ReadItems(new List<EItem> { flow }); return 99.0.Equals(flow.Properties.Value); }), "Flow was not written when Temp's server went away.");
            });
        }

        /// <summary>
        /// Right-click &gt; Create Trigger on the item in the list, with Value specific &gt; 50 as its condition and no sound;
        /// the dialog stays open beside the window (where an output item is dropped on it), its controls got by name.
        /// </summary>
        static Modals.ItemWatchDogSetup CreateTrigger(MainForm form, EItem item, out Func<string, object> control)
        {
            ListView list = (ListView)Field(form, "lvRealTimeItems");
            list.Items[((Dictionary<ListView, List<EItem>>)Field(form, "m_Listviews"))[list].IndexOf(item)].Selected = true;
            LocalServerTests.RightClick(form, list, "TSMI_CreateTrigger");
            var dialog = Application.OpenForms.OfType<Modals.ItemWatchDogSetup>().Single(f => f.Visible);
            control = name => typeof(Modals.ItemWatchDogSetup).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            ((CheckBox)control("cb_ValueTrigger")).Checked = true;
            ((RadioButton)control("rb_ValueSpecific")).Checked = true;
            ((ComboBox)control("cmb_OperandsOne")).SelectedIndex = 3;
            ((TextBox)control("tb_EqualToOperandOne")).Text = "50";
            ((CheckBox)control("cb_PlaySound")).Checked = false;
            return dialog;
        }

        /// <summary>
        /// A trigger Value specific &gt; 50 on Temp with "Reconnect to the OPC server" as its action, enabled: a write of
        /// 60 to Temp makes Temp's server reconnect, and after it Temp's updates arrive again.
        /// </summary>
        [Fact]
        public void TriggerReconnectsTheItemsServer()
        {
            WithItems((form, items) =>
            {
                EItem temp = items["Temp"];
                ListView list = (ListView)Field(form, "lvRealTimeItems");
                CreateTrigger(form, temp, out Func<string, object> control);
                ((CheckBox)control("cb_ReconnectServer")).Checked = true;
                ((Button)control("btn_Ok")).PerformClick();
                LocalServerTests.RightClick(form, list, "TSMI_EnableTrigger");
                bool reconnecting = false;
                temp.Server.PropertyChanged += (s, a) => reconnecting |= a.PropertyName == "ReconnectState";
                Write(temp, 60);
                Assert.True(WaitFor(() => reconnecting, 10), "The server did not reconnect on 60.");
                LocalServerTests.RightClick(form, list, "TSMI_DisableTrigger");
                Assert.True(WaitFor(() => temp.Server.Connected && !temp.Server.IsReconnecting));
                Write(temp, 40);
                Assert.True(WaitFor(() => 40.0.Equals(temp.Properties.Value)), "Temp's updates did not arrive after the reconnect.");
            });
        }

        /// <summary>A formula that does not parse (a parenthesis not closed, an operand missing) is refused: the dialog stays open for it to be mended.</summary>
        [Fact]
        public void CalculationWithABadFormulaIsRefused()
        {
            WithItems((form, items) =>
            {
                foreach (string end in new[] { "*(2+", "*+" })
                    Assert.True(CreateCalculation(form, new List<Resource> { items["Temp"] }, "Calc1", Input(items["Temp"]) + end), end);
            });
        }

        /// <summary>
        /// Right-click &gt; Trend on Temp and Pressure in the list (the entry and its New Trend shown) opens a trend
        /// window on the client's Rest API server, which the client sets up and starts for it with the data pool
        /// server the Rest API reads through (neither set up before): the window's page is served, and the reads it
        /// makes give both items' values, Good, Temp's following what is written to it.
        /// </summary>
        [Fact]
        public void TrendOpensTheRestApiTrendPageWithTheItemsValues()
        {
            foreach (string setup in new[] { "OPC Expert UA Server", "OPC Expert Rest API Server" })
                if (Directory.Exists(Path.Combine(Folder, setup))) Directory.Delete(Path.Combine(Folder, setup), true);
            WithItems((form, items) =>
            {
                EItem temp = items["Temp"];
                Write(temp, 4.25);
                var menu = (ToolStripMenuItem)Field(form, "TSMI_Trend");
                ListView list = (ListView)Field(form, "lvRealTimeItems");
                var rows = ((Dictionary<ListView, List<EItem>>)Field(form, "m_Listviews"))[list];
                list.Items[rows.IndexOf(temp)].Selected = true;
                list.Items[rows.IndexOf(items["Pressure"])].Selected = true;
                Func<string, (UAServerManager, UAServerCreator)> server = name => ((UAServerManager, UAServerCreator))typeof(MainForm)
                    .GetMethod("GetServerOptionsSpecific", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool) }, null).Invoke(form, new object[] { name, false });
                try
                {
                    LocalServerTests.RightClick(form, list, "TSMI_Trend");
                    Assert.True(menu.DropDownItems[0].Available, "New Trend is not on the menu.");
                    var trend = Application.OpenForms.OfType<ExpertModals.BrowserTrend>().Single();
                    using (var client = new System.Net.WebClient())
                    {
                        string page = null;
                        Assert.True(WaitFor(() => { try { page = client.DownloadString(trend.TrendUrl); return true; } catch (System.Net.WebException) { return false; } }));
                        Assert.Contains("read?", page);
                        // The page reads its items together once a second, as here: the first read subscribes them.
                        string[] ids = Uri.UnescapeDataString(trend.TrendUrl.Substring(trend.TrendUrl.IndexOf("items=") + 6)).Split(',');
                        string read = trend.TrendUrl.Substring(0, trend.TrendUrl.IndexOf("/trend")) + "/read?" + string.Join("&", ids.Select(id => "item=" + Uri.EscapeDataString(id)));
                        string values = null;
                        Func<string, bool> reads = expected =>
                        {
                            client.Headers[System.Net.HttpRequestHeader.Accept] = "application/json";
                            values = string.Join(", ", Newtonsoft.Json.Linq.JObject.Parse(client.DownloadString(read))["data"].Select(i => i["ID"] + " " + i["Properties"]["Value"] + " " + i["Properties"]["StatusCodeDescription"]));
                            return values == expected;
                        };
                        Assert.True(WaitFor(() => reads(ids[0] + " 4.25 Good, " + ids[1] + " 3 Good")), "The trend page's read gives " + values);
                        Write(temp, 6.5);
                        Assert.True(WaitFor(() => reads(ids[0] + " 6.5 Good, " + ids[1] + " 3 Good")), "The trend page's read gives " + values);
                    }
                    trend.Close();
                }
                finally
                {
                    foreach (string name in new[] { "rest", "datapool" })
                    {
                        var (manager, creator) = server(name);
                        typeof(MainForm).GetMethod("DeleteUAServiceSetup", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(UAServerManager), typeof(UAServerCreator) }, null)
                            .Invoke(form, new object[] { manager, creator });
                    }
                }
            });
        }
    }
}
