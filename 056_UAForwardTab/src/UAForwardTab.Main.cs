using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Expert_Server_Configuration;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using ResourceQueue = Resources.ResourceQueue;
using ExcelColumn = Resources.InterProcess.Excelxml.ExcelColumns.Column;

namespace UAForwardTab
{
    /// <summary>
    /// The store-and-forward tab of a UA server: its constructors, the ServerTab members through which
    /// the client drives it, and the state of its virtual item list and summary.
    /// </summary>
    public partial class UAForwardTab
    {
        #region Fields

        // The rows of the virtual ListView: offline EVirtualItems or the live UAItems of the server.
        private readonly List<EItem> m_virtualItemList = new List<EItem>();
        // Rows by compare string (a virtual item's identifier), so an item is listed once.
        private readonly Dictionary<string, EItem> m_itemlookup = new Dictionary<string, EItem>();
        private readonly Dictionary<string, UAItem> m_setupitems = new Dictionary<string, UAItem>();
        private readonly Dictionary<string, UAItem> m_summaryitems = new Dictionary<string, UAItem>();
        // The value cell of each summary row.
        private readonly Dictionary<SummaryListViewItems, ListViewItem.ListViewSubItem> m_SummaryRefernce = new Dictionary<SummaryListViewItems, ListViewItem.ListViewSubItem>();
        private readonly Dictionary<string, int> IconLookup = new Dictionary<string, int>();
        private readonly ListViewColumnSorter lvwColumnSorter = new ListViewColumnSorter();
        private Dictionary<string, Column> ColumnSetup = new Dictionary<string, Column>();
        // The live items shown on screen, which get value updates (see EnableVisableItems).
        private readonly List<UAItem> _VisableItems = new List<UAItem>();
        // Restarted on each scroll or resize; when it runs out the visible items are updated.
        private readonly Timer _antiSpamTimer = new Timer { Interval = 500 };
        private bool m_itemstocommit;
        private volatile bool updaterecieved;
        private UAServerCreator.ServerType ServerType;
        private CSVSArchiveServer m_csvarchiveserver;
        // The store and forward that new forward items go to (SetDefaultStoreandForward), else the first one.
        private StoreAndForward m_defaultstoreandforward;
        private TabPage m_tabpage;

        private int itemCount => m_virtualItemList.Count;

        /// <summary>The CSV archive the server stores values in: the one the tab was made for, else the one its items use.</summary>
        private CSVSArchiveServer CsvArchiveServer => m_csvarchiveserver ?? ServerCreator.GetOriginalItems().Select(i => i.Server).OfType<CSVSArchiveServer>().FirstOrDefault();

        #endregion Fields

        #region Constructors

        public UAForwardTab(UAServerCreator servercreator) : this()
        {
            ServerCreator = servercreator;
            ServerType = servercreator.UAServerType;
        }

        /// <summary>The archive server's tab around the CSV archive it forwards from.</summary>
        public UAForwardTab(UAServerCreator servercreator, CSVSArchiveServer csvarchiveserver) : this(servercreator)
        {
            m_csvarchiveserver = csvarchiveserver;
        }

        public UAForwardTab(UAServerManager servermanager) : this()
        {
            ServerManager = servermanager;
            ServerType = servermanager.UAServerType;
        }

        private UAForwardTab()
        {
            InitializeComponent();
            LoadIcons();
            lv_VirtualBridge.VirtualMode = true;
            lv_VirtualBridge.RetrieveVirtualItem += Lv_VirtualBridge_RetrieveVirtualItem;
            lv_VirtualBridge.SearchForVirtualItem += Lv_VirtualBridge_SearchForVirtualListViewItem;
            lv_VirtualBridge.MouseWheel += Lv_VirtualBridge_ScrollListener;
            _antiSpamTimer.Tick += (s, e) => { _antiSpamTimer.Stop(); antiSpamTimer_Elapsed(s, e); };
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
        /// Adds virtual items to the server's configuration and to the list; a running server takes
        /// them on the next publish.
        /// </summary>
        public void AddItems(List<EVirtualItem> virtualitems, CustomProgressBar pBar = null)
        {
            if (virtualitems == null || virtualitems.Count == 0) return;
            ServerCreator.AddItems(virtualitems, DefaultStoreAndForward?.Url);
            if (ServerManager != null && ServerManager.Connected)
            {
                m_itemstocommit = true;
                LivePublish();
            }
            else
                ResetItemsToVirtual();
        }

        public void Close()
        {
            closeToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        public void SetDefaultStoreandForward(StoreAndForward storeandforward)
        {
            ServerCreator.UpdateStoreAndForward(storeandforward, null);
            m_defaultstoreandforward = storeandforward;
        }

        private StoreAndForward DefaultStoreAndForward => m_defaultstoreandforward ?? ServerCreator.GetStoreAndForwards().Values.FirstOrDefault();

        public List<EItem> ReturnInputItems() => ReturnInputItems(ServerCreator.GetVirtualItems());

        public List<EItem> ReturnDestinationItems() => ReturnDestinationItems(ServerCreator.GetVirtualItems(), true);

        /// <summary>The input items of the given virtual items, each once.</summary>
        private List<EItem> ReturnInputItems(List<EVirtualItem> virtualitems)
        {
            return virtualitems.SelectMany(v => v.InputItems.OfType<EItem>()).Distinct().ToList();
        }

        /// <summary>
        /// The destination items of the given virtual items, each once; with withParents their servers
        /// are listed as well.
        /// </summary>
        private List<EItem> ReturnDestinationItems(List<EVirtualItem> virtualitems, bool withParents)
        {
            var destinations = virtualitems.Where(v => v.DestinationItem != null).Select(v => v.DestinationItem).Distinct().ToList();
            if (!withParents) return destinations;
            return destinations.Concat(destinations.Select(d => d.Server).OfType<EItem>()).Distinct().ToList();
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
                    writer.WriteLine((item is UAItem ? GetItemInformation(item as UAItem) : new ItemInformation(item as EVirtualItem)).GetCSV(chosenFields, ExportType.bridge));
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

        #endregion ServerTab

        #region List

        private void AddListViewItems(List<EItem> items)
        {
            foreach (var item in items.Where(i => i != null))
            {
                var key = item is UAItem ? CreateCompareString(GetItemInformation(item as UAItem)) : CreateCompareString(item as EVirtualItem);
                if (m_itemlookup.ContainsKey(key)) continue;
                m_itemlookup.Add(key, item);
                m_virtualItemList.Add(item);
            }
            UpdateGui();
        }

        /// <summary>A live item is known by its source and destination.</summary>
        private string CreateCompareString(ItemInformation iteminfo) => iteminfo.SourceItemID + "|" + iteminfo.DestinationItemID;

        /// <summary>A virtual item is known by its identifier (as RefreshItemList and BiDirectionalItems look it up).</summary>
        private string CreateCompareString(EVirtualItem item) => item.GetItemIdentifier();

        /// <summary>
        /// Publishes the pending changes of a running server: live items deleted in the list leave its
        /// configuration, and the server restarts with the saved configuration.
        /// </summary>
        private void LivePublish()
        {
            var deleted = m_virtualItemList.Where(i => i is UAItem && Equals(i.Tag, false)).Select(i => GetItemInformation(i as UAItem)).ToList();
            var toremove = ServerCreator.GetVirtualItems().Where(v => deleted.Any(d => CreateCompareString(d) == CreateCompareString(new ItemInformation(v)))).ToList();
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

        /// <summary>Redraws the list and the summary and refreshes the controls.</summary>
        private void UpdateGui()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateGui));
                return;
            }
            lv_VirtualBridge.VirtualListSize = m_virtualItemList.Count;
            lv_VirtualBridge.Invalidate();
            if (m_SummaryRefernce.Count > 0) UpdateSummaryItems();
            SetGui();
        }

        /// <summary>Builds the summary rows the first time, then shows the counts of the listed items.</summary>
        private void PopulateSummaryTab(List<UAItem> summaryitems)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => PopulateSummaryTab(summaryitems)));
                return;
            }
            if (m_SummaryRefernce.Count == 0) InitializeSummaryItemsOld();
            UpdateSummaryItems();
        }

        /// <summary>Reads the properties (data type, rate ...) of the items of new virtual items from their servers.</summary>
        private void GetPropertiesForItems(List<EVirtualItem> virtualitems)
        {
            foreach (var group in virtualitems.SelectMany(v => v.InputItems.OfType<EItem>().Concat(new[] { v.DestinationItem })).Where(i => i?.Server != null).GroupBy(i => i.Server))
            {
                // A server that cannot be asked (offline, or a file server) leaves the properties the items have.
                try { group.Key.GetItemProperties(group.Distinct().ToList()); }
                catch (Exception e) { Debugging.LogTrace.WriteError("Could not read the item properties of " + group.Key.UserFriendlyName + ": " + e.Message); }
            }
        }

        /// <summary>True when an item of the virtual items is reached through a tunnel (an item of a UA mimic server).</summary>
        private bool CheckIfTunneled(List<EVirtualItem> virtualitems)
        {
            return virtualitems.Any(v => v.InputItems.OfType<EItem>().Concat(new[] { v.DestinationItem }).Any(i => i?.Server is UAServerMimic));
        }

        /// <summary>Sets each tunneled item of the virtual items to the mimic that stands for it in this server.</summary>
        private void TransformItemsToUAMimic(List<EVirtualItem> virtualitems)
        {
            foreach (var virtualitem in virtualitems)
            {
                if (virtualitem.DestinationItem?.Server is UAServerMimic && virtualitem.DestinationItem is UAItem && !(virtualitem.DestinationItem is UAItemMimic))
                    virtualitem.DestinationItem = new UAItemMimic(virtualitem.DestinationItem.Server, virtualitem.DestinationItem as UAItem);
            }
        }

        /// <summary>The list index of the virtual item, or -1 when it is not listed.</summary>
        private int CheckIfItemExists(EVirtualItem virtualitem)
        {
            return m_itemlookup.TryGetValue(CreateCompareString(virtualitem), out EItem listed) ? m_virtualItemList.IndexOf(listed) : -1;
        }

        #endregion List

        #region Designer handlers

        private void tabControl1_SelectedIndexChanged1(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tab_summary) UpdateGui();
        }

        private void lv_VirtualBridge_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabPropertyUpdate?.Invoke(lv_VirtualBridge.SelectedIndices.Count + " of " + lv_VirtualBridge.VirtualListSize + " items selected", new PropertyChangedEventArgs(BridgePropertyChangedEvents.SelectedIndexUpdate.ToString()));
        }

        /// <summary>Starts a drag of the selected live items (calculations cannot be bridged).</summary>
        private void lv_VirtualBridge_ItemDrag(object sender, ItemDragEventArgs e)
        {
            var items = GetSelectedItems();
            items.RemoveAll(v => v is EVirtualItem);
            if (items.Count > 0)
            {
                var data = new DataObject();
                data.SetData(typeof(List<EItem>).ToString(), items);
                lv_VirtualBridge.DoDragDrop(data, DragDropEffects.Copy);
            }
        }

        private void lv_VirtualBridge_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(typeof(TreeNode).ToString(), false) && (e.Data.GetData(typeof(TreeNode)) as TreeNode)?.Tag is EItem ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void lv_VirtualBridge_DragOver(object sender, DragEventArgs e)
        {
            lv_VirtualBridge_DragEnter(sender, e);
        }

        private void lv_VirtualBridge_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (DropCursor == null || e.Effect == DragDropEffects.None) return;
            e.UseDefaultCursors = false;
            Cursor.Current = DropCursor;
        }

        private void lv_VirtualBridge_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed) e.Action = DragAction.Cancel;
        }

        private void lv_VirtualBridge_Leave(object sender, EventArgs e)
        {
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.Cursor.ToString()));
        }

        /// <summary>
        /// A dropped item of the main tree is forwarded: a forward item from it to an item of the same
        /// name on the forward server of the default store and forward.
        /// </summary>
        private void lv_VirtualBridge_DragDrop(object sender, DragEventArgs e)
        {
            var original = (e.Data.GetData(typeof(TreeNode)) as TreeNode)?.Tag as EItem;
            EServer server = DefaultStoreAndForward?.ForwardServer;
            if (original == null || server == null) return;
            var name = original.Server.Computer.BrowsePath + "." + original.Server.ProgID + "." + original.GetItemIdentifier();
            var alias = original.Alias ?? original.UserFriendlyName;
            EItem destination;
            if (server is SQLArchiveServer)
                destination = new SQLItem(server, original.UserFriendlyName, name, (server as SQLArchiveServer).TableName, new ItemProperties { DataType = original.Properties.DataType }) { Alias = alias };
            else if (server is MqttServerPublisher)
                destination = new MqttItem(server, name, new ItemProperties { DataType = original.Properties.DataType }, original) { Alias = alias };
            else
                destination = new CSVItem(server, original.UserFriendlyName, name, new ItemProperties { DataType = original.Properties.DataType }) { Alias = alias };
            var forward = new EVirtualItem(VirtualServer, new List<Resource> { original }, "new forward", original.Properties.DataType, null, null, destination, false, false);
            UAServerCreator.SetVirtualItemName(forward, ServerCreator.UAServerType);
            AddItems(new List<EVirtualItem> { forward });
        }

        private void trendToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InitializeTrendMenu();
        }

        #endregion Designer handlers
    }
}
