using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Expert_Server_Configuration;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xunit;

namespace UAForwardTab.Tests
{
    /// <summary>
    /// The store-and-forward tab as the client (023) opens it for the archive server
    /// (MainForm.HTML_and_Bridging.cs, CreateForwardArchiveControl): around a UAServerCreator, managers
    /// initialized, its TabPage in a tab control of a shown form.
    /// </summary>
    public class UAForwardTabTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uaforwardtab-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");
        private readonly CSVReadServer m_sourceserver;
        private readonly CSVSArchiveServer m_archive;
        private Form m_form;

        public UAForwardTabTests()
        {
            Directory.CreateDirectory(m_directory);
            m_sourceserver = new CSVReadServer(m_computer, Path.Combine(m_directory, "Source.csv"), new CSVSettings { FilePath = Path.Combine(m_directory, "Source.csv") }) { ProgID = "Source.csv" };
            m_archive = new CSVSArchiveServer(m_computer, Path.Combine(m_directory, "Archive.csv"), new CSVSettings { FilePath = Path.Combine(m_directory, "Archive.csv") });
            m_computer.Servers.Add(m_sourceserver);
            m_computer.Servers.Add(m_archive);
        }

        public void Dispose()
        {
            m_form?.Dispose();
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private UAServerCreator NewCreator() =>
            new UAServerCreator("Test Archive Server", "opc.tcp://localhost:57890/opcexpertarchiveserver", m_directory, UAServerCreator.ServerType.Archive);

        private CSVItem SourceItem(string name)
        {
            var item = new CSVItem(m_sourceserver, name, name, new ItemProperties { DataType = typeof(double) });
            m_sourceserver.Items[item.GetItemIdentifier()] = item;
            return item;
        }

        /// <summary>A server archiving one item and forwarding the given items to an MQTT broker.</summary>
        private void CreateForwardingServer(params string[] forwarded)
        {
            var creator = NewCreator();
            creator.Initialize();
            CSVItem archived = SourceItem("Archived");
            var archiveitem = new CSVItem(m_archive, "Archived", "localhost.Source.csv.Archived", new ItemProperties { DataType = typeof(double) });
            var bridge = new EVirtualItem(creator.VirtualServer, new List<Resource> { archived }, "bridge", typeof(double), null, null, archiveitem, false, false);
            UAServerCreator.SetVirtualItemName(bridge, creator.UAServerType);
            creator.AddItems(new List<EVirtualItem> { bridge });

            var publisher = new MqttServerPublisher(m_computer, "broker", new Dictionary<string, string>());
            var forwards = forwarded.Select(name =>
            {
                var target = new MqttItem(publisher, "localhost." + name, new ItemProperties { DataType = typeof(double) });
                return new EVirtualItem(creator.VirtualServer, new List<Resource> { SourceItem(name) }, "forward", typeof(double), null, null, target, false, false);
            }).ToList();
            creator.AddItems(forwards, publisher.Url);
        }

        private UAForwardTab OpenTab(UAServerCreator creator)
        {
            var tab = new UAForwardTab(creator);
            tab.TabPropertyUpdate += (s, e) => { };
            tab.InitializeManagers();
            m_form = new Form { Width = 1000, Height = 600 };
            var tabs = new TabControl { Dock = DockStyle.Fill };
            m_form.Controls.Add(tabs);
            tabs.TabPages.Add(tab.TabPage);
            m_form.Show();
            Application.DoEvents();
            return tab;
        }

        private static ListView List(UAForwardTab tab) => tab.Controls.Find("lv_VirtualBridge", true).OfType<ListView>().Single();

        /// <summary>
        /// The tab of a server with a store and forward lists its forward items: each source with the
        /// item of the forward server it goes to.
        /// </summary>
        [Fact]
        public void OpenedTab_ListsTheForwardItemsOfTheServer()
        {
            CreateForwardingServer("Tank Level", "Pump Speed");

            var tab = OpenTab(NewCreator());

            ListView list = List(tab);
            Assert.Equal(2, list.VirtualListSize);
            var rows = Enumerable.Range(0, list.VirtualListSize).Select(i => string.Join(" ", list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();
            Assert.Contains(rows, r => r.Contains("Tank Level"));
            Assert.Contains(rows, r => r.Contains("Pump Speed"));
            Assert.True(File.Exists(Path.Combine(m_directory, "WindowSettings.xml")));
        }

        /// <summary>
        /// The server reaching the connected state with no setup items to report (here no forward
        /// server answers) lets the thread that reports the state go on.
        /// </summary>
        [Fact]
        public void ServerConnectedWithoutSetupItems_DoesNotHoldTheReportingThread()
        {
            var tab = OpenTab(NewCreator());

            var report = System.Threading.Tasks.Task.Run(() => tab.ServerManager.Server.State = EServer.ServerState.Asynchronous);
            for (int i = 0; i < 600 && !report.IsCompleted; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }

            Assert.True(report.IsCompleted);
        }

        /// <summary>
        /// Making a forward item two-way (the Direction menu, offline) adds its reverse bridge, from
        /// the forward server's item back to the source, to the list and to the saved server.
        /// </summary>
        [Fact]
        public void Direction_MakesForwardItemTwoWay_WithAReverseBridge()
        {
            CreateForwardingServer("Setpoint");
            var tab = OpenTab(NewCreator());
            ListView list = List(tab);
            Assert.Equal(1, list.VirtualListSize);
            int saved = tab.ServerCreator.GetVirtualItems().Count;

            list.SelectedIndices.Add(0);
            var direction = list.ContextMenuStrip.Items.Find("directionToolStripMenuItem", true).OfType<ToolStripMenuItem>().Single();
            direction.PerformClick();

            Assert.True(direction.Checked);
            Assert.Equal(2, list.VirtualListSize);
            var reloaded = NewCreator();
            reloaded.Initialize();
            EVirtualItem reverse = Assert.Single(reloaded.GetVirtualItems().Skip(saved));
            Assert.Equal("Setpoint", reverse.DestinationItem.GetOriginalName);
        }

        /// <summary>
        /// A saved trigger on two compared values, firing on every change, opened again (Edit
        /// trigger) and accepted unchanged keeps its second operand, its relationship and on-change.
        /// </summary>
        [Fact]
        public void TriggerForm_AcceptedUnchanged_KeepsTheSecondOperandAndOnChange()
        {
            var item = new CSVItem(m_sourceserver, "Flow", "Flow", new ItemProperties { DataType = typeof(double) });
            var comparison = new ValueComparisonTrigger { OperandRelationship = "1", TriggerTrue = true, TriggerFalse = true };
            comparison.ValueOperandOne = new ValueOperand { Enabled = true, Operand = "2", Value = "10" };
            comparison.ValueOperandTwo = new ValueOperand { Enabled = true, Operand = "3", Value = "90" };
            item.CreateWatchdog(new List<Trigger> { comparison }, new List<Resources.Action> { new ArchiveAction() });
            var actions = new List<Resources.Action> { new ArchiveAction(), new EmailAction() };
            using (var form = new Resources.Modals.TriggerForm(item, actions, new Resources.InterProcess.EmailSettingsConfiguration()))
            {
                form.Show();
                Application.DoEvents();
                ((Button)form.Controls.Find("btn_Ok", true).Single()).PerformClick();
            }

            var saved = Assert.Single(item.Watchdog.Triggers.OfType<ValueComparisonTrigger>());
            Assert.True(saved.ValueOperandTwo.Enabled);
            Assert.Equal("1", saved.OperandRelationship);
            Assert.True(saved.TriggerTrue && saved.TriggerFalse);
        }

        /// <summary>
        /// A trigger that writes a value to an output item, opened again (Edit trigger) and
        /// accepted unchanged, keeps writing that value to that item.
        /// </summary>
        [Fact]
        public void TriggerForm_WithAWriteValueAction_OpensAgainAndKeepsIt()
        {
            var item = new CSVItem(m_sourceserver, "Flow", "Flow", new ItemProperties { DataType = typeof(double) });
            var output = SourceItem("Valve");
            item.CreateWatchdog(new List<Trigger> { new QualityTrigger { QualityBad = true, TriggerTrue = true } },
                new List<Resources.Action> { new WriteValueAction(output, "0") });
            var actions = new List<Resources.Action> { new ArchiveAction(), new EmailAction() };
            using (var form = new Resources.Modals.TriggerForm(item, actions, new Resources.InterProcess.EmailSettingsConfiguration()))
            {
                form.Show();
                Application.DoEvents();
                ((Button)form.Controls.Find("btn_Ok", true).Single()).PerformClick();
            }

            var saved = Assert.Single(item.Watchdog.Actions.OfType<WriteValueAction>());
            Assert.Same(output, saved._Item);
            Assert.Equal("0", saved._Value);
        }

        /// <summary>
        /// Editing the forward server's MQTT broker (Edit settings) starts from its settings, TLS
        /// included, so accepting the dialog unchanged keeps TLS on.
        /// </summary>
        [Fact]
        public void EditSettings_KeepsTheBrokersTls()
        {
            var publisher = new MqttServerPublisher(m_computer, "broker", new Dictionary<string, string> { ["Port"] = "8883", ["TLS"] = "true" });
            using (var dialog = new OPCExpert.AddMqttServer(publisher, null))
            {
                dialog.Initialize();
                Assert.Contains("TLS:true", dialog.GetServerOptions().Options);
            }
        }

        /// <summary>
        /// New Trend of the Trend menu (its items come from the tab through BrowserTrend's delegate) on a selection
        /// that holds a forward item not yet live: the tab's trend items are built without it, and no error is reported.
        /// </summary>
        [Fact]
        public void NewTrend_OnAnItemNotLive_ReportsNoError()
        {
            CreateForwardingServer("Setpoint");
            var tab = OpenTab(NewCreator());
            ListView list = List(tab);
            list.SelectedIndices.Add(0);
            var trend = list.ContextMenuStrip.Items.Find("trendToolStripMenuItem", true).OfType<ToolStripMenuItem>().Single();
            trend.PerformClick();
            var errors = new List<string>();
            ExpertModals.BrowserTrend.WriteEventErrorHandler report = (name, format, args) => errors.Add(string.Format(format, args));
            ExpertModals.BrowserTrend.WriteEventError += report;
            try { trend.DropDownItems[0].PerformClick(); }
            finally { ExpertModals.BrowserTrend.WriteEventError -= report; }
            Assert.Empty(errors);
        }
    }
}
