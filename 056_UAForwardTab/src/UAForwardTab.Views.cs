/*
 * Handles the user actions of a tab whose list view shows bridge and forward items. The tab
 * reports most results by raising TabPropertyUpdate with a PropertyChangedEventArgs whose name is
 * a BridgePropertyChangedEvents value; the sender is the tab itself or a list of items or item
 * information. cb_Bidirectional_CheckedChanged uses GetForwardItems to match virtual items against
 * store-and-forward items and builds reverse bridge items from the matches. GetTrendItems is
 * handed to the trend browser as a callback by InitializeTrendMenu, and ColumnSort_Click reorders
 * the shared m_virtualItemList using per-item information from ServerManager and then sets
 * updaterecieved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Opc.Ua;
using Resources;
using Resources.Extensions;
using Resources.Modals;

namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl, Expert_Server_Configuration.ServerTab
    {
        #region Private Methods
        /// <summary>
        /// Builds one reverse bridge item for every flat virtual item whose destination alias is
        /// also the alias of a forward item, and sends the whole list in a single event. The
        /// handler never reads the checkbox state, so checking and clearing the box do the same
        /// work. If nothing matches, the event is still raised with an empty list.
        /// </summary>
        private void cb_Bidirectional_CheckedChanged(object sender, EventArgs e)
        {
            List<Expert_Server_Configuration.ItemInformation> reverseBridgeItems =
                new List<Expert_Server_Configuration.ItemInformation>();

            // Looked up once before the loop, so each virtual item costs one dictionary lookup
            // rather than a scan of every store-and-forward server.
            var forwardDictionary = GetForwardItems();

            foreach (KeyValuePair<string, EVirtualItem> pair in VirtualServer.FlatItems)
            {
                // The match is on alias only: the forward item found here becomes the input of the
                // new item, which makes the data flow in the other direction.
                if (forwardDictionary.ContainsKey(pair.Value.DestinationItem.Alias))
                {
                    EItem destinationEItem = forwardDictionary[pair.Value.DestinationItem.Alias];
                    // First() throws if the virtual item has no inputs, and the as cast yields
                    // null when the first input is not an EItem. The null-conditional reads in the
                    // name text turn such a null into empty text.
                    EItem originatingEItem = pair.Value.InputItems.First() as EItem;
                    // For example, a forward item named Tank1 with alias T1 and an origin named
                    // Pump with alias P give "bridging Tank1(T1) to Pump(P)". A null origin gives
                    // "... to ()".
                    string flipName = $"bridging {destinationEItem?.GetOriginalName}({destinationEItem?.Alias})";
                    flipName = $"{flipName} to {originatingEItem?.GetOriginalName}({originatingEItem?.Alias})";

                    // The matched forward item is the only member of the input list, and the
                    // original first input is passed as a later argument, which reverses the
                    // pairing of the existing item. The data type is taken from the existing item.
                    EVirtualItem virtualItem = new EVirtualItem(VirtualServer, new List<Resource> { destinationEItem },
                        flipName, pair.Value.Properties.DataType, null, null, originatingEItem, false, false);

                    // Called after construction and before the update rate is copied, with the
                    // Bridge server type.
                    Expert_Server_Configuration.UAServerCreator
                        .SetVirtualItemName(virtualItem, Expert_Server_Configuration.UAServerCreator.ServerType.Bridge);
                    // Copied so that the reverse item carries the same update rate as the item it
                    // mirrors.
                    virtualItem.Properties.UpdateRate = pair.Value.Properties.UpdateRate;

                    reverseBridgeItems.Add(GetItemInformation(virtualItem));
                }
            }

            // The sender is the list of reverse items, not the tab, so the handler must cast the
            // sender to get them.
            TabPropertyUpdate?.Invoke(reverseBridgeItems,
                new PropertyChangedEventArgs(Expert_Server_Configuration.BridgePropertyChangedEvents
                    .BiDirectionalBridgeItems.ToString()));
        }

        /// <summary>
        /// Flattens the items of every store-and-forward's forward server into one map keyed by
        /// alias. Dictionary.Add throws ArgumentException if two items share an alias, even on
        /// different servers, and ArgumentNullException on a null alias. The exception reaches the
        /// caller because nothing here catches it.
        /// </summary>
        private Dictionary<string, EItem> GetForwardItems()
        {
            Dictionary<string, EItem> eForwardItems = new Dictionary<string, EItem>();
            var StoreAndForwards = GetStoreAndForwards();
            foreach (KeyValuePair<string, Resources.InterProcess.StoreAndForward> pair in StoreAndForwards)
            {
                foreach (KeyValuePair<string, EItem> pair2 in pair.Value.ForwardServer.Items)
                {
                    eForwardItems.Add(pair2.Value.Alias, pair2.Value);
                }
            }

            return eForwardItems;
        }

        #region JSON
        /// <summary>
        /// Created on demand by InitializeJsonTreeViewer and recreated once disposed.
        /// </summary>
        private JsonTreeViewer JsonTreeViewer { get; set; }
        /// <summary>
        /// Created once and then reused for every viewer this tab opens.
        /// </summary>
        private JsonWcf JsonWcf { get; set; }
        /// <summary>
        /// Creates the JSON connection object only if none exists, and creates the viewer when it
        /// is missing or disposed. For example, a viewer form the user has closed is disposed, so
        /// the next call builds a fresh one over the same JsonWcf. Exceptions are swallowed, so
        /// both properties can be left null.
        /// </summary>
        private void InitializeJsonTreeViewer()
        {
            try
            {
                // Uses host localhost and port 49808; the ?? keeps an existing instance so that
                // reopening the viewer does not build a new connection object.
                JsonWcf = JsonWcf ?? new JsonWcf("localhost", 49808);
                if (JsonTreeViewer == null || JsonTreeViewer.IsDisposed)
                {
                    JsonTreeViewer = new JsonTreeViewer(JsonWcf);
                }
            }
            catch (Exception e)
            {
            }

        }
        /// <summary>
        /// Opens the viewer from the menu. Show is null-conditional because a failure during
        /// initialization is swallowed and can leave JsonTreeViewer null.
        /// </summary>
        private void openMQTTViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeJsonTreeViewer();
                JsonTreeViewer?.Show();
            }
            catch (Exception exception)
            {
            }
        }

        #endregion
        /// <summary>
        /// Passes false to ChangeUpdatesEnabled for every UAItem in m_virtualItemList, whatever
        /// each item's current state is. The Where and Cast drop entries that are not UAItems, so
        /// those are never sent.
        /// </summary>
        private void toggleUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<UAItem> items = m_virtualItemList.Where(i => i is UAItem).Cast<UAItem>().ToList();
            bool wasSuccessful = ServerManager.ChangeUpdatesEnabled(items, false);
        }

        /// <summary>
        /// Starts the server and connects it. Any exception is only logged, so the caller never
        /// sees a failure.
        /// </summary>
        public void Start()
        {
            try
            {
                // Disabled first so the button cannot be pressed again while the start is running.
                btn_Start.Enabled = false;
                ServerManager.Start();
                // Set after Start returns, so the flag is in place before the GUI refresh and the
                // connect.
                ServerManager.ServerCreator.AutoStart = true;
                SetGui();
                // Skips Connect while the server is already reconnecting, so a second connect
                // attempt is not started alongside it.
                if (!ServerManager.Server.IsReconnecting)
                {
                    ServerManager.Connect();
                }
                // Two events go out in order, both with this tab as sender.
                TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(Expert_Server_Configuration.BridgePropertyChangedEvents.ServerChange.ToString()));
                TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(Expert_Server_Configuration.BridgePropertyChangedEvents.MessageRecieved.ToString()));
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError(e);
            }
        }

        /// <summary>
        /// Flips the selection of every row in the list view. Each assignment to Selected raises
        /// the ListView's per-item selection events, so listeners run once per row.
        /// </summary>
        private void inverseSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lv_VirtualBridge.Items.Count; i++)
                lv_VirtualBridge.Items[i].Selected = !lv_VirtualBridge.Items[i].Selected;
        }
        /// <summary>
        /// Reports the selected items through a MessageRecieved event, in a form that depends on
        /// the connection state. When connected, the sender is one ItemInformation per selected
        /// item. When disconnected, the sender is a list of EItems that may be removed.
        /// </summary>
        private void saveSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<EItem> selectedItems = GetSelectedItems();
            if (ServerManager.Connected)
            {
                List<Expert_Server_Configuration.ItemInformation> itemInformation = new List<Expert_Server_Configuration.ItemInformation>();
                foreach (var item in selectedItems)
                {
                    // The as cast gives null for any selected item that is not a UAItem.
                    Expert_Server_Configuration.ItemInformation info = GetItemInformation(item as UAItem);
                    itemInformation.Add(info);
                }
                TabPropertyUpdate?.Invoke(itemInformation,
                    new PropertyChangedEventArgs(Expert_Server_Configuration.BridgePropertyChangedEvents.MessageRecieved.ToString()));
            }
            else
            {
                List<EItem> possibleRemovableItems = new List<EItem>();
                // Cast<EVirtualItem> throws InvalidCastException if any selected item is not an
                // EVirtualItem, and the exception is not caught here.
                var selectedInputs = ReturnInputItems(selectedItems.Cast<EVirtualItem>().ToList());
                possibleRemovableItems.AddRange(selectedInputs);
                // Destination items are added only on a Bridge-type tab; other server types report
                // input items alone.
                if (ServerType == Expert_Server_Configuration.UAServerCreator.ServerType.Bridge)
                {
                    // withParents: false asks ReturnDestinationItems for the destination items
                    // without their parents.
                    var selectedOutputs = ReturnDestinationItems(selectedItems.Cast<EVirtualItem>().ToList(), withParents: false);
                    foreach (var item in selectedOutputs)
                    {
                        // For a UAItemMimic, its ExpertItem is listed as well, and it comes before
                        // the mimic itself, which the AddRange below adds. The mimic and its
                        // underlying item are therefore both candidates.
                        if (item is UAItemMimic)
                            possibleRemovableItems.Add((item as UAItemMimic).ExpertItem);
                    }
                    possibleRemovableItems.AddRange(selectedOutputs);
                }
                TabPropertyUpdate?.Invoke(possibleRemovableItems,
                    new PropertyChangedEventArgs(Expert_Server_Configuration.BridgePropertyChangedEvents.MessageRecieved.ToString()));
            }
        }
        #region trending
        /// <summary>
        /// Registers GetTrendItems as the trend browser's source of items, then builds the trend
        /// submenu with this tab as context. The callback is assigned before the submenu is
        /// created. Any exception is logged rather than thrown.
        /// </summary>
        public void InitializeTrendMenu()
        {
            try
            {
                ExpertModals.BrowserTrend.GetItemsFromUAForwardTab = GetTrendItems;
                ExpertModals.BrowserTrend.CreateTrendSubMenuItems(trendToolStripMenuItem, this);
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError(e);
            }
        }

        /// <summary>
        /// Builds a fresh UAItem on the same server for each selected UAItem, addressed by a path
        /// translated for the trend browser. The result keeps the selection order, and a selection
        /// with no UAItems yields an empty list.
        /// </summary>
        private List<EItem> GetTrendItems()
        {
            //Get EItems
            List<EItem> eItems = new List<EItem>();
            List<EItem> selectedItems = GetSelectedItems();
            // Selected items that are not UAItems are left out here, as the loop below skips them.
            Dictionary<UAItem, Expert_Server_Configuration.ItemInformation> uaItemsInformation = ExpertModals.BrowserTrend.GetItemInformationPairs(ServerManager, selectedItems.OfType<UAItem>().ToList());
            foreach (EItem parentItem in selectedItems)
            {
                UAItem item = parentItem as UAItem;
                if (item != null)
                {
                    // Every occurrence of ".ItemInformation" is removed from the node id text. For
                    // example, "ns=2;s=Pump.ItemInformation" becomes "ns=2;s=Pump".
                    string original = item.Item.NodeId.ToString().Replace(".ItemInformation", "");
                    string virtualDelimiter = "->";
                    // The browse path, ProgID identifier, stripped id and "->" delimiter go in;
                    // the translated path comes out in final, and isRoot decides the node id form
                    // below.
                    string final = CommonInterfaces.Interfaces.TranslatePathToExpert(parentItem.Server.Computer.BrowsePath, parentItem.Server.GetProgIDIdentifier(), original, virtualDelimiter, out string actualDelimiter, out string actualPath, out bool isRoot);
                    ReferenceDescription reference = null;
                    // A root path gets a node id built from the text alone. Any other path gets a
                    // node id in namespace index 2. Browse and display names are always the
                    // translated text.
                    if (isRoot)
                    {
                        reference = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(final),
                            BrowseName = new QualifiedName(final),
                            DisplayName = new LocalizedText(final)
                        };
                    }
                    else
                    {
                        reference = new ReferenceDescription()
                        {
                            NodeId = new ExpandedNodeId(final, 2),
                            BrowseName = new QualifiedName(final),
                            DisplayName = new LocalizedText(final)
                        };
                    }
                    // The new item takes its server from the selected item, so trends read from
                    // the same server.
                    UAItem eitem = new UAItem(parentItem.Server, reference);
                    // An item missing from the information map keeps the update rate the UAItem
                    // constructor gave it.
                    if (uaItemsInformation.TryGetValue(item, out var itemInformation))
                    {
                        eitem.Properties.UpdateRate = itemInformation.UpdateRate;
                    }
                    eItems.Add(eitem);
                }
            }
            return eItems;
        }
        #endregion
        #endregion Private Methods
        #region columns
        /// <summary>
        /// Chooses the sort column and direction from the column context menu, then reorders
        /// m_virtualItemList. The menu's Tag must hold a boxed int, or the cast throws. Clicking
        /// the current column flips its direction; clicking another column selects it in ascending
        /// order. For example, if column 3 is sorted ascending, a click on 3 makes it descending,
        /// and a later click on 5 sorts column 5 ascending.
        /// </summary>
        private void ColumnSort_Click(object sender, EventArgs e)
        {
            int newColumn = (int)columnrightclickmenu.Tag;

            if (newColumn == lvwColumnSorter.SortColumn)
            {
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                    lvwColumnSorter.Order = SortOrder.Descending;
                else
                    lvwColumnSorter.Order = SortOrder.Ascending;
            }
            else
            {
                lvwColumnSorter.SortColumn = newColumn;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // The sort key is chosen by the header's visible text, so a header whose text matches
            // no case leaves the list order unchanged.
            ColumnHeader newColumnHeader = lv_VirtualBridge.Columns[lvwColumnSorter.SortColumn];
            
            // Sorting happens only while connected, since most keys come from ServerManager. When
            // disconnected the order stays as it is, but updaterecieved is still set. Every
            // comparison fetches item information again, and List.Sort is unstable, so rows with
            // equal keys may change places.
            if (ServerManager.Connected)
            {
                switch (newColumnHeader.Text)
                {
                    // Type is not sorted, so the list keeps its current order.
                    case "Type":
                        break;
                    case "Status":
                        // BridgeState is compared as strings, so the states sort by name in the
                        // culture-aware order of string.CompareTo, not by numeric value.
                        // Descending order swaps item1 and item2 in the comparison rather than
                        // reversing the list.
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).BridgeState.ToString().CompareTo(ServerManager.GetItemInformation(item2 as UAItem).BridgeState.ToString()));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).BridgeState.ToString().CompareTo(ServerManager.GetItemInformation(item1 as UAItem).BridgeState.ToString()));
                        break;
                    case "Direction":
                        // Direction values are also compared by their string form.
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).Direction.ToString().CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Direction.ToString()));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).Direction.ToString().CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Direction.ToString()));
                        break;
                    case "Alarm":
                        // The alarm column sorts on Trigger in string form.
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).Trigger.ToString().CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Trigger.ToString()));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).Trigger.ToString().CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Trigger.ToString()));
                        break;

                    // The short header and the Source header share the source key, so a tab that
                    // shows only one side sorts the same way as the source column.
                    case "Item ID":
                    case "Source Item ID":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceItemID.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceItemID));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceItemID.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceItemID));
                        break;
                    case "Destination Item ID":

                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationItemID.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationItemID));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationItemID.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationItemID));
                        break;

                    case "Item Name":
                    case "Source Item Name":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceName.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceName));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceName.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceName));
                        break;
                    case "Destination Item Name":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationName.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationName));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationName.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationName));
                        break;

                    // Values are compared with the CompareTo of whatever type SourceValue has.
                    case "Value":
                    case "Source Value":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)                                     
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceValue.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceValue));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceValue.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceValue));
                        break;
                    case "Destination Value":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationValue.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationValue));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationValue.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationValue));
                        break;
                    case "TimeStamp":
                    case "Source TimeStamp":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceTimeStamp.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceTimeStamp));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceTimeStamp.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceTimeStamp));
                        break;
                    case "Destination TimeStamp":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationTimeStamp.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationTimeStamp));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationTimeStamp.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationTimeStamp));
                        break;
                    case "Quality":
                    case "Source Quality":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)

                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceQuality.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceQuality));

                        else

                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceQuality.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceQuality));
                        break;
                    case "Destination Quality":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationQuality.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationQuality));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationQuality.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationQuality));
                        break;
                    case "Update Rate":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).UpdateRate.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).UpdateRate));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).UpdateRate.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).UpdateRate));
                        break;
                    // Update Count is the only case that reads the item's own Properties instead
                    // of the ServerManager information.
                    case "Update Count":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => item1.Properties.UpdateCount.CompareTo(item2.Properties.UpdateCount));
                        else
                            m_virtualItemList.Sort((item1, item2) => item2.Properties.UpdateCount.CompareTo(item1.Properties.UpdateCount));
                        break;
                    case "Data Type":
                    case "Source Data Type":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceDatatype.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceDatatype));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceDatatype.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceDatatype));
                        break;
                    case "Destination Data Type":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationDatatype.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationDatatype));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationDatatype.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationDatatype));
                        break;
                    // For bool keys, CompareTo puts false before true, so ascending order lists
                    // disabled rows first.
                    case "Enabled":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).Enabled.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Enabled));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).Enabled.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Enabled));
                        break;
                    case "Paused":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).Paused.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).Paused));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).Paused.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).Paused));
                        break;
                    // Archive rows are ordered by DestinationServer, the same key that the
                    // Destination Server column uses.
                    case "Archive":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationServer.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationServer));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationServer.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationServer));
                        break;
                    // Sorts by the BufferQueueSize value reported in the item information.
                    case "Buffer Queue Size":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).BufferQueueSize.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).BufferQueueSize));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).BufferQueueSize.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).BufferQueueSize));
                        break;
                    case "Computer":
                    case "Source Computer":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceComputer.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceComputer));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceComputer.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceComputer));
                        break;
                    case "Destination Computer":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationComputer.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationComputer));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationComputer.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationComputer));
                        break;
                    case "Server":
                    case "Source Server":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).SourceServer.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).SourceServer));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).SourceServer.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).SourceServer));
                        break;
                    case "Destination Server":
                        if (lvwColumnSorter.Order == SortOrder.Ascending)
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item1 as UAItem).DestinationServer.CompareTo(ServerManager.GetItemInformation(item2 as UAItem).DestinationServer));
                        else
                            m_virtualItemList.Sort((item1, item2) => ServerManager.GetItemInformation(item2 as UAItem).DestinationServer.CompareTo(ServerManager.GetItemInformation(item1 as UAItem).DestinationServer));
                        break;
                }
            }

            // Set after every click, whether or not the list was reordered.
            updaterecieved = true;
        }

        #endregion
    }
}
