using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using ResourceQueue = Resources.ResourceQueue;
using ExcelColumn = Resources.InterProcess.Excelxml.ExcelColumns.Column;

namespace UAServerTab
{
    /// <summary>
    /// The tab of one bridge or archive UA server: its constructors, the ServerTab members through
    /// which the client drives it, and the state of its virtual item list.
    /// </summary>
    public partial class UAServerTab : UserControl, ServerTab
    {
        #region Fields

        // The rows of the virtual ListView: offline EVirtualItems or the live UAItems of the server.
        private readonly List<EItem> m_virtualItemList = new List<EItem>();
        // Rows by compare string, so an item is listed once.
        private readonly Dictionary<string, EItem> m_itemlookup = new Dictionary<string, EItem>();
        // The setup items of the running server by browse path.
        private readonly Dictionary<string, UAItem> m_setupitems = new Dictionary<string, UAItem>();
        // Image index of each icon of imIcons by resource name (see LoadIcons).
        private readonly Dictionary<string, int> IconLookup = new Dictionary<string, int>();
        private readonly ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();
        private Dictionary<string, Column> ColumnSetup = new Dictionary<string, Column>();
        // True while live items are deleted but not yet published.
        private bool m_itemstocommit;
        // Set by subscription updates, consumed by the GUI timer.
        private volatile bool updaterecieved;
        private UAServerCreator.ServerType ServerType;
        private TabPage m_tabpage;

        #endregion Fields

        #region Constructors

        public UAServerTab(UAServerCreator servercreator) : this()
        {
            ServerCreator = servercreator;
            ServerType = servercreator.UAServerType;
        }

        public UAServerTab(UAServerManager servermanager) : this()
        {
            ServerManager = servermanager;
            ServerType = servermanager.UAServerType;
        }

        private UAServerTab()
        {
            InitializeComponent();
            InitializeLayout();
            LoadIcons();
        }

        #endregion Constructors

        #region ServerTab

        public UAServerManager ServerManager { get; private set; }

        public UAServerCreator ServerCreator { get; private set; }

        public ResourceQueue BridgeMessageQueue { get; set; } = new ResourceQueue();

        public PropertyChangedEventHandler TabPropertyUpdate { get; set; }

        /// <summary>The cursor shown while items are dragged onto the list.</summary>
        public Cursor DropCursor { get; set; }

        private DataTransferEngine VirtualServer => ServerCreator.VirtualServer;

        private UAServer TheServer => ServerManager?.Server;

        /// <summary>The page of the client's tab control that holds this tab, named after the server.</summary>
        public TabPage TabPage
        {
            get
            {
                if (m_tabpage == null)
                {
                    m_tabpage = new TabPage(ServerCreator?.ServiceName ?? Name) { Name = ServerCreator?.ServiceName ?? Name };
                    Dock = DockStyle.Fill;
                    m_tabpage.Controls.Add(this);
                }
                return m_tabpage;
            }
        }

        /// <summary>
        /// Needs either ServerCreator or ServerManager; whichever is set produces the other. The list
        /// then shows the server's live items when it runs, its configured virtual items otherwise.
        /// </summary>
        public void InitializeManagers()
        {
            if (ServerCreator != null)
            {
                if (ServerManager == null && !string.IsNullOrEmpty(ServerCreator.ServiceDirectory) && Path.IsPathRooted(ServerCreator.ServiceDirectory))
                    ServerManager = new UAServerManager(ServerCreator);
                ServerCreator.Install();
            }
            else if (ServerManager != null)
            {
                ServerCreator = ServerManager.ServerCreator;
                ServerCreator.Install();
            }
            else
            {
                throw new ArgumentException("The UAServerTab was not initialized properly.  It requires either a ServerCreator or a ServerManager in order to be initialized.");
            }
            ServerType = ServerCreator.UAServerType;
            InitializeServerManager();
            ServerCreator.PropertyChanged += ServerCreator_PropertyChanged;

            ColumnSetup = LoadColumnSetup();
            SetColumns(ColumnSetup);
            SaveColumnSetup(ColumnSetup);

            tb_Servicename.Text = ServerCreator.ServiceName;
            tb_ServiceDirectory.Text = ServerCreator.ServiceDirectory;
            tb_url.Text = ServerCreator.ServerURL?.ToString();
            lbl_ServerName.Text = ServerCreator.ServiceName;

            if (ServerManager != null && ServerManager.Connected)
                AddItemsFromServer(lv_VirtualBridge);
            else
                ResetItemsToVirtual();

            if (ServerManager != null && ServerManager.AutoStart && ServerManager.Running && !ServerManager.Connected)
                ServerManager.Connect();
            SetGui();
        }

        /// <summary>
        /// Adds virtual items to the server's configuration and to the list. A running server is
        /// restarted by the publish so that it loads them.
        /// </summary>
        public void AddItems(List<EVirtualItem> virtualitems, CustomProgressBar pBar = null)
        {
            if (virtualitems == null || virtualitems.Count == 0) return;
            ServerCreator.AddItems(virtualitems);
            if (ServerManager != null && ServerManager.Connected)
            {
                m_itemstocommit = true;
                LivePublish();
            }
            ResetItemsToVirtual();
            SetGui();
        }

        public void Close()
        {
            closeToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        public Dictionary<string, StoreAndForward> GetStoreAndForwards() => ServerCreator.GetStoreAndForwards();

        public void SetDefaultStoreandForward(StoreAndForward storeandforward)
        {
            ServerCreator.UpdateStoreAndForward(storeandforward, null);
        }

        public List<EItem> ReturnInputItems()
        {
            return ServerCreator.GetVirtualItems().SelectMany(v => v.InputItems.OfType<EItem>()).Distinct().ToList();
        }

        public List<EItem> ReturnDestinationItems()
        {
            return ServerCreator.GetVirtualItems().Where(v => v.DestinationItem != null).Select(v => v.DestinationItem).Distinct().ToList();
        }

        public List<EServer> ReturnOriginalServers()
        {
            return ServerCreator.GetOriginalItems().Select(i => i.Server).Where(s => s != null).Distinct().ToList();
        }

        /// <summary>Writes one row per listed item, limited to the chosen columns.</summary>
        public void ExportToCSV(string fileName, List<ExcelColumn> chosenFields)
        {
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(string.Join(",", chosenFields.Select(c => "\"" + c.ToString() + "\"")));
                foreach (var item in m_virtualItemList)
                    writer.WriteLine(GetInformation(item).GetCSV(chosenFields, ExportType.bridge));
            }
        }

        /// <summary>True for the archive server (whose destinations are archive items).</summary>
        public bool ArchiveSetup() => ServerCreator.UAServerType == UAServerCreator.ServerType.Archive;

        /// <summary>Stops the server, removes its Windows service when one is installed, and its files.</summary>
        public void DeleteAndUninstall()
        {
            t_GuiTimer.Stop();
            if (ServerManager != null && ServerManager.Running) ServerManager.Stop();
            if (ServerCreator.ServiceInstalled()) ServerCreator.UnInstallService();
            ServerCreator.UnInstall();
        }

        public void Start()
        {
            startToolstripmenuitem_Click(this, EventArgs.Empty);
        }

        #endregion ServerTab

        #region List

        private void AddListViewItems(List<EItem> items)
        {
            foreach (var item in items.Where(i => i != null))
            {
                var key = item is UAItem ? CreateCompareStringNEW(GetItemInformation(item as UAItem)) : CreateCompareString(item as EVirtualItem);
                if (m_itemlookup.ContainsKey(key)) continue;
                m_itemlookup.Add(key, item);
                m_virtualItemList.Add(item);
            }
            lv_VirtualBridge.VirtualListSize = m_virtualItemList.Count;
            lv_VirtualBridge.Invalidate();
        }

        private ItemInformation GetItemInformation(UAItem item) => ServerManager.GetItemInformation(item);

        private ItemInformation GetInformation(EItem item) => item is UAItem ? GetItemInformation(item as UAItem) : new ItemInformation(item as EVirtualItem);

        /// <summary>A live item and the virtual item it was made from give the same compare string.</summary>
        private string CreateCompareStringNEW(ItemInformation iteminfo)
        {
            return iteminfo.SourceItemID + "|" + iteminfo.DestinationItemID + "|" + iteminfo.Expression;
        }

        private string CreateCompareString(EVirtualItem item) => CreateCompareStringNEW(new ItemInformation(item));

        private void lv_VirtualBridge_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            var item = e.ItemIndex < m_virtualItemList.Count ? m_virtualItemList[e.ItemIndex] : null;
            ListViewItem view = null;
            if (item is UAItem)
            {
                var iteminfo = GetItemInformation(item as UAItem);
                view = new ListViewItem(Convert.ToString(ColumnSetup.Values.First().GetColumnValue(iteminfo)));
                foreach (var column in ColumnSetup.Values.Skip(1))
                    view.SubItems.Add(new ListViewItem.ListViewSubItem(view, Convert.ToString(column.GetColumnValue(iteminfo))) { Name = column.ColumnName });
                SetListviewIconsNEW(item as UAItem, iteminfo, view);
            }
            else if (item is EVirtualItem)
                view = CreateVirtualListViewCalculationItem(item as EVirtualItem);
            e.Item = view ?? new ListViewItem("");
        }

        /// <summary>
        /// Publishes the pending changes of a running server: live items deleted in the list leave its
        /// configuration, and the server restarts with the saved configuration.
        /// </summary>
        private void LivePublish()
        {
            var deleted = m_virtualItemList.Where(i => i is UAItem && Equals(i.Tag, false)).Select(i => CreateCompareStringNEW(GetItemInformation(i as UAItem))).ToList();
            var toremove = ServerCreator.GetVirtualItems().Where(v => deleted.Contains(CreateCompareString(v))).ToList();
            if (toremove.Count > 0) ServerCreator.RemoveItems(toremove);
            m_itemstocommit = false;
            if (ServerManager.Running)
            {
                ServerManager.Stop();
                ServerManager.Start();
                ServerManager.Connect();
            }
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            UpdateGui();
        }

        /// <summary>Redraws the list and refreshes the controls after the items or the server changed.</summary>
        private void UpdateGui()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateGui));
                return;
            }
            lv_VirtualBridge.VirtualListSize = m_virtualItemList.Count;
            lv_VirtualBridge.Invalidate();
            SetGui();
        }

        /// <summary>Enables the server menus for the state of the service and of the connection.</summary>
        private void SetGui()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(SetGui));
                return;
            }
            var running = ServerManager != null && ServerManager.Running;
            var connected = ServerManager != null && ServerManager.Connected;
            startToolstripmenuitem.Enabled = !running;
            stopToolStripMenuItem.Enabled = running;
            connectToolStripMenuItem.Enabled = running && !connected;
            disconnectToolStripMenuItem.Enabled = connected;
            oPCServerOptionsToolStripMenuItem.Enabled = connected;
            btn_Publish.Enabled = connected && m_itemstocommit;
            btn_Start.Enabled = !running;
            var serviceinstalled = ServerCreator != null && ServerCreator.ServiceInstalled();
            installAsAWindowsServiceToolStripMenuItem.Enabled = !serviceinstalled;
            uninstallWindowsServiceToolStripMenuItem.Enabled = serviceinstalled;
            lbl_ServerStatus.Text = connected ? "Connected to " + ServerCreator.ServiceName : running ? "Running" : "Not running";
        }

        #endregion List

        #region Columns

        /// <summary>
        /// The default columns in the order of BridgeListViewColumns, each showing the ItemInformation
        /// property of its name.
        /// </summary>
        private Dictionary<string, Column> CreateDefaultColumnSetup()
        {
            var names = new[] { "BridgeState", "BridgeStatus", "Trigger", "SourceComputer", "DestinationComputer", "SourceServer", "DestinationServer",
                "SourceItemID", "DestinationItemID", "SourceName", "DestinationName", "SourceValue", "DestinationValue", "SourceTimeStamp",
                "DestinationTimeStamp", "SourceQuality", "DestinationQuality", "UpdateRate", "SourceDatatype", "DestinationDatatype", "Enabled",
                "MarkForDeletion", "Paused", "Expression", "SourceAlias", "DestinationAlias", "ItemType" };
            return names.ToDictionary(n => n, n => new Column { ColumnName = n, ItemID = n, ColumnWidth = n == "BridgeState" || n == "BridgeStatus" || n == "Trigger" ? 40 : 100 });
        }

        private string ColumnSetupPath => Path.Combine(ServerCreator.ServiceDirectory, "WindowSettings.xml");

        /// <summary>The saved column layout of the server, or the default one.</summary>
        private Dictionary<string, Column> LoadColumnSetup()
        {
            try
            {
                if (File.Exists(ColumnSetupPath))
                    using (var reader = File.OpenRead(ColumnSetupPath))
                    {
                        var columns = new XmlSerializer(typeof(List<Column>)).Deserialize(reader) as List<Column>;
                        if (columns != null && columns.Count > 0) return columns.ToDictionary(c => c.ColumnName, c => c);
                    }
            }
            catch (Exception exception)
            {
                LogTrace.WriteError("Unable to load the window xml settings file.  Error: " + exception.ToString());
            }
            return CreateDefaultColumnSetup();
        }

        /// <summary>Saves the column layout with the widths shown on screen.</summary>
        private void SaveColumnSetup(Dictionary<string, Column> columnSetup)
        {
            foreach (ColumnHeader header in lv_VirtualBridge.Columns)
                if (columnSetup.ContainsKey(header.Name)) columnSetup[header.Name].ColumnWidth = header.Width;
            Directory.CreateDirectory(ServerCreator.ServiceDirectory);
            using (var writer = File.Create(ColumnSetupPath))
                new XmlSerializer(typeof(List<Column>)).Serialize(writer, columnSetup.Values.ToList());
        }

        private void SetColumns(Dictionary<string, Column> columnSetup)
        {
            lv_VirtualBridge.BeginUpdate();
            lv_VirtualBridge.Columns.Clear();
            foreach (var column in columnSetup.Values)
                lv_VirtualBridge.Columns.Add(new ColumnHeader { Text = column.ColumnName, Name = column.ColumnName, Width = column.ColumnWidth });
            lv_VirtualBridge.EndUpdate();
        }

        #endregion Columns

        #region Message and view menus

        private void menuItemMessages_DropDownOpening(object sender, EventArgs e)
        {
            menItmClearAllMessages.Enabled = BridgeMessageQueue.Count > 0;
            menItmClearMessage.Enabled = BridgeMessageQueue.Count > 0;
        }

        private void btn_ClearMessagesClick(object sender, EventArgs e)
        {
            BridgeMessageQueue.Clear();
        }

        private void menuItemClearMessages_Click(object sender, EventArgs e)
        {
            if (BridgeMessageQueue.Count > 0) BridgeMessageQueue.Dequeue();
        }

        private void cutBridge_MenuItem_DropDownOpening(object sender, EventArgs e)
        {
            cms_RightClick_Opening(sender, new CancelEventArgs());
        }

        private void menItmShowListView_Click(object sender, EventArgs e)
        {
            menItmShowListView.Checked = true;
            menItmShowTreeView.Checked = false;
            lv_VirtualBridge.Visible = true;
        }

        private void menItmShowTreeView_Click(object sender, EventArgs e)
        {
            menItmShowListView.Checked = false;
            menItmShowTreeView.Checked = true;
            lv_VirtualBridge.Visible = false;
        }

        #endregion Message and view menus
    }
}
