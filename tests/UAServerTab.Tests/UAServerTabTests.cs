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

namespace UAServerTab.Tests
{
    /// <summary>
    /// The bridge/archive server tab as the client (023) opens it: created around a UAServerCreator,
    /// its managers initialized, its TabPage put in a tab control of a shown form.
    /// </summary>
    public class UAServerTabTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uaservertab-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");
        private readonly CSVReadServer m_sourceserver;
        private readonly CSVSArchiveServer m_archive;
        private Form m_form;

        public UAServerTabTests()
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

        /// <summary>Bridges from new source items to archive items, added to the creator's server.</summary>
        private void AddBridges(UAServerCreator creator, params string[] names)
        {
            creator.Initialize();
            var bridges = new List<EVirtualItem>();
            foreach (var name in names)
            {
                var source = new CSVItem(m_sourceserver, name, name, new ItemProperties { DataType = typeof(double) });
                m_sourceserver.Items[source.GetItemIdentifier()] = source;
                var destination = new CSVItem(m_archive, name, "localhost.Source.csv." + name, new ItemProperties { DataType = typeof(double) });
                var bridge = new EVirtualItem(creator.VirtualServer, new List<Resource> { source }, "new bridge", typeof(double), null, null, destination, false, false);
                UAServerCreator.SetVirtualItemName(bridge, creator.UAServerType);
                bridges.Add(bridge);
            }
            creator.AddItems(bridges);
        }

        /// <summary>Opens the tab the way 023 does (MainForm.HTML_and_Bridging.cs, CreateBridgeControl).</summary>
        private UAServerTab OpenTab(UAServerCreator creator, List<string> events)
        {
            var tab = new UAServerTab(creator);
            tab.DropCursor = Cursors.Default;
            tab.TabPropertyUpdate += (s, e) => events.Add(e.PropertyName);
            tab.InitializeManagers();
            m_form = new Form { Width = 1000, Height = 600 };
            var tabs = new TabControl { Dock = DockStyle.Fill };
            m_form.Controls.Add(tabs);
            tabs.TabPages.Add(tab.TabPage);
            m_form.Show();
            Application.DoEvents();
            return tab;
        }

        private static ListView List(UAServerTab tab) => tab.Controls.Find("lv_VirtualBridge", true).OfType<ListView>().Single();

        private static List<string> RowTexts(ListView list) =>
            Enumerable.Range(0, list.VirtualListSize).Select(i => string.Join(" ", list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();

        /// <summary>
        /// The tab of a server whose service directory holds virtual items lists each of them, with its
        /// source and destination, under the server's name.
        /// </summary>
        [Fact]
        public void OpenedTab_ListsTheVirtualItemsOfTheServer()
        {
            AddBridges(NewCreator(), "Tank Level", "Pump Speed");

            var tab = OpenTab(NewCreator(), new List<string>());

            Assert.Equal("Test Archive Server", tab.TabPage.Text);
            ListView list = List(tab);
            Assert.Equal(2, list.VirtualListSize);
            var rows = RowTexts(list);
            Assert.Contains(rows, r => r.Contains("Tank Level"));
            Assert.Contains(rows, r => r.Contains("Pump Speed"));
            Assert.True(File.Exists(Path.Combine(m_directory, "WindowSettings.xml")));
        }

        /// <summary>
        /// Items the client adds to an open tab (as on a drop of items) are saved to the server and
        /// listed; deleting a listed item with the Del key takes it out of the list and of the saved
        /// server.
        /// </summary>
        [Fact]
        public void AddedItems_AreListed_AndDeletedItems_LeaveTheServer()
        {
            var tab = OpenTab(NewCreator(), new List<string>());
            ListView list = List(tab);
            Assert.Equal(0, list.VirtualListSize);

            var creator = tab.ServerCreator;
            var source = new CSVItem(m_sourceserver, "Flow", "Flow", new ItemProperties { DataType = typeof(double) });
            m_sourceserver.Items[source.GetItemIdentifier()] = source;
            var destination = new CSVItem(m_archive, "Flow", "localhost.Source.csv.Flow", new ItemProperties { DataType = typeof(double) });
            var bridge = new EVirtualItem(creator.VirtualServer, new List<Resource> { source }, "new bridge", typeof(double), null, null, destination, false, false);
            UAServerCreator.SetVirtualItemName(bridge, creator.UAServerType);
            tab.AddItems(new List<EVirtualItem> { bridge });

            Assert.Equal(1, list.VirtualListSize);
            Assert.Contains("Flow", RowTexts(list).Single());
            var reloaded = NewCreator();
            reloaded.Initialize();
            Assert.Single(reloaded.GetVirtualItems());

            list.SelectedIndices.Add(0);
            list.Focus();
            typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(list, new object[] { new KeyEventArgs(Keys.Delete) });

            Assert.Equal(0, list.VirtualListSize);
            reloaded = NewCreator();
            reloaded.Initialize();
            Assert.Empty(reloaded.GetVirtualItems());
        }

        /// <summary>
        /// The column layout is kept per server: "Show All Columns" sets every column to the same
        /// width, and a tab opened again for the server shows that layout.
        /// </summary>
        [Fact]
        public void ShowAllColumns_LayoutIsSaved_AndReopenedTabUsesIt()
        {
            AddBridges(NewCreator(), "Tank Level");
            var tab = OpenTab(NewCreator(), new List<string>());
            ListView list = List(tab);
            Assert.NotEqual(60, list.Columns["SourceName"].Width);

            list.ContextMenuStrip.Items["showAllColumnsToolStripMenuItem"].PerformClick();
            Assert.All(list.Columns.Cast<ColumnHeader>(), c => Assert.Equal(60, c.Width));
            m_form.Dispose();

            ListView reopened = List(OpenTab(NewCreator(), new List<string>()));
            Assert.Equal(27, reopened.Columns.Count);
            Assert.All(reopened.Columns.Cast<ColumnHeader>(), c => Assert.Equal(60, c.Width));
        }

        /// <summary>
        /// A trigger set up on an item keeps its expert action (a sound on bad quality), and the
        /// item's trigger opens again for editing with the default email settings.
        /// </summary>
        [Fact]
        public void TriggerForm_KeepsTheExpertAction_AndOpensItAgain()
        {
            var item = new CSVItem(m_sourceserver, "Flow", "Flow", new ItemProperties { DataType = typeof(double) });
            var actions = new List<Resources.Action> { new ExpertAction(), new EmailAction() };
            using (var form = new Modals.TriggerForm(item, new ConfigurationClasses.EmailSettingsConfiguration(), new List<Resource>(), new List<Trigger> { new QualityTrigger() }, actions))
            {
                form.Show();
                Application.DoEvents();
                ((CheckBox)form.Controls.Find("cb_Badquality", true).Single()).Checked = true;
                ((CheckBox)form.Controls.Find("cb_PlaySound", true).Single()).Checked = true;
                ((Button)form.Controls.Find("btn_Ok", true).Single()).PerformClick();
            }

            Assert.True(item.Watchdog.Actions.OfType<ExpertAction>().Single().PlaySound);
            using (var edit = new Modals.TriggerForm(item, actions, new ConfigurationClasses.EmailSettingsConfiguration()))
            {
                Assert.True(((CheckBox)edit.Controls.Find("cb_PlaySound", true).Single()).Checked);
            }
        }
    }
}
