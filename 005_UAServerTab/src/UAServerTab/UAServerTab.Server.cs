/*
 * Drives the UA server tab's item list, its icons, its menu commands and its reactions to server
 * events. Items are kept in m_virtualItemList and shown through lv_VirtualBridge, which is sized
 * by VirtualListSize, while m_itemlookup maps compare strings to the same items. When offline, the
 * list is rebuilt from the ServerCreator file configuration by ResetItemsToVirtual. Once the
 * server reports the Asynchronous state, AddItemsFromServer fills the list from ServerManager.
 * Subscription updates only set updaterecieved, and t_GuiTimer_Tick polls that flag to redraw.
 * Menu actions call ServerManager or ServerCreator, queue ResourceInfo messages in
 * BridgeMessageQueue and raise TabPropertyUpdate for the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Resources.InterProcess;
using Debugging;
using ExpertModals;
using Expert_Server_Configuration;
using Modals;
using Opc.Ua;
using Resources;
using ServerOptionsViewer;

namespace UAServerTab
{
    public partial class UAServerTab : UserControl
    {
        #region Private Methods


        /// <summary>
        /// Fills one row in three passes, and each later pass can overwrite the icon chosen
        /// earlier. The trigger column comes from the watchdog, the bridge state sets the first
        /// icon and status glyph, the bridge status overrides them only when both sides are
        /// connected, and enabled/paused overrides the icon last. Example: BridgeState
        /// "BothConnected", BridgeStatus "BadGood", Enabled true, Paused false on a non-database
        /// server. This ends with the Bridge_2_Items_Good_Bad icon, the warning glyph in
        /// DarkGoldenrod, and every other column red.
        /// </summary>
        private void SetListviewIconsNEW(UAItem uaitem, ItemInformation iteminformation, ListViewItem lvi)
        {
            // A null row means there is nothing to draw, so the whole method is skipped.
            if (lvi == null) return;
            // The Trigger text is deserialized into a WatchDog. Configured decides whether the
            // glyph appears at all, and Enabled picks green over gray.
            var watchdog = WatchDog.DeserializeWatchDog(iteminformation.Trigger);
            if (watchdog.Configured)
            {
                if (watchdog.Enabled)
                {
                    lvi.SubItems["Trigger"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["Trigger"].Text = '%'.ToString();
                    lvi.SubItems["Trigger"].ForeColor = Color.Green;
                }
                else
                {
                    lvi.SubItems["Trigger"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["Trigger"].Text = '%'.ToString();
                    lvi.SubItems["Trigger"].ForeColor = Color.Gray;
                }
            }
            else
            {
                lvi.SubItems["Trigger"].Text = "";
            }

            var bridgestatestring = iteminformation.BridgeState;
            EVirtualItem.eBridgeState bridgestate;
            // An empty or null BridgeState is treated as fully disconnected. Any other text is
            // parsed case-insensitively, and text that matches no member makes Enum.Parse throw
            // ArgumentException.
            if (string.IsNullOrEmpty(bridgestatestring))
            {
                bridgestate = EVirtualItem.eBridgeState.BothDisconnected;
            }
            else
                bridgestate =
                    (EVirtualItem.eBridgeState)
                    Enum.Parse(typeof(EVirtualItem.eBridgeState), bridgestatestring, true);


            // For every state, Database_UA_Server picks from the OpcItem_Database icon set and
            // other server types pick from the Bridge_2_Items set. Only BothConnected gets the
            // green checkmark. SourceDisconnected maps to the bad_good icons and
            // DestinationDisconnected to the good_bad icons.
            switch (bridgestate)
            {
                case EVirtualItem.eBridgeState.BothConnected:
                    if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"];
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.CheckmarkChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Green;

                    break;
                case EVirtualItem.eBridgeState.SourceDisconnected:
                    if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"];
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
                case EVirtualItem.eBridgeState.DestinationDisconnected:
                    if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"];
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
                case EVirtualItem.eBridgeState.BothDisconnected:
                    if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                        lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                    else
                        lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                    lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                    lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                    lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;
                    break;
            }


            // if bridgstate is good then, we inspect the initial update of the bridgestatus.
            var bridgestatusstring = iteminformation.BridgeStatus;
            EVirtualItem.eBridgeStatus bridgestatus;
            // A missing status is read as BadBad, so a connected item with no reported status is
            // drawn as failed.
            if (string.IsNullOrEmpty(bridgestatusstring))
            {
                bridgestatus = EVirtualItem.eBridgeStatus.BadBad;
            }
            else
                bridgestatus =
                    (EVirtualItem.eBridgeStatus)
                    Enum.Parse(typeof(EVirtualItem.eBridgeStatus), bridgestatusstring, true);

            // The status refines the icon only when both ends are connected. In that case it
            // replaces the icon and glyph set above, and it also recolors every other column:
            // black for GoodGood, red otherwise.
            if (bridgestate == EVirtualItem.eBridgeState.BothConnected)
            {
                switch (bridgestatus)
                {
                    case EVirtualItem.eBridgeStatus.GoodGood:
                        if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_good_good"];
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Good"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.CheckmarkChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Green;
                        //Overwride all the colors of the subitems to black.
                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            // The BridgeStatus column is skipped so that its own green, goldenrod
                            // or red glyph color is kept.
                            if (lvi.SubItems[i].Name != "BridgeStatus")
                                lvi.SubItems[i].ForeColor = Color.Black;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.BadGood:
                        if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_good_bad"];
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Good_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.DarkGoldenrod;
                        //overwritie all the colors in the subitems list to red.
                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            if (lvi.SubItems[i].Name != "BridgeStatus")
                                lvi.SubItems[i].ForeColor = Color.Red;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.GoodBad:
                        if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_good"];
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Good"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.ArielNarrowFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.WarningChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.DarkGoldenrod;
                        //overwritie all the colors in the subitems list to red.
                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            if (lvi.SubItems[i].Name != "BridgeStatus")
                                lvi.SubItems[i].ForeColor = Color.Red;
                        }
                        break;
                    case EVirtualItem.eBridgeStatus.BadBad:
                        if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            if (lvi.SubItems[i].Name != "BridgeStatus")
                                lvi.SubItems[i].ForeColor = Color.Red;
                        }
                        break;
                    // Any numeric status outside the four named members lands here and is drawn
                    // the same as BadBad.
                    default:
                        if (ServerType == UAServerCreator.ServerType.Database_UA_Server)
                            lvi.ImageIndex = IconLookup["OpcItem_Database_bad_bad"];
                        else
                            lvi.ImageIndex = IconLookup["Bridge_2_Items_Bad_Bad"];
                        lvi.SubItems["BridgeStatus"].Font = WingDings.WingDingsFont;
                        lvi.SubItems["BridgeStatus"].Text = WingDings.FailChar;
                        lvi.SubItems["BridgeStatus"].ForeColor = Color.Red;

                        for (int i = 0; i < lvi.SubItems.Count; i++)
                        {
                            if (lvi.SubItems[i].Name != "BridgeStatus")
                                lvi.SubItems[i].ForeColor = Color.Red;
                        }
                        break;
                }
            }

            // This check runs last, so the stop or pause icon replaces any bridge icon. A disabled
            // item shows stop even when it is also paused.
            if (!iteminformation.Enabled)
            {
                lvi.ImageIndex = IconLookup["player_stop"];
            }
            else if (iteminformation.Paused)
            {
                lvi.ImageIndex = IconLookup["player_pause"];
            }

        }

        /// <summary>
        /// Each image is appended, and its key is mapped to the running counter j, so every
        /// IconLookup value equals that image's index in imIcons. Example: Bridge_2_Items_Good_Good
        /// is 0, player_stop is 8, player_pause is 9 and CalculatedItemGood is 10. This holds only
        /// if imIcons starts empty. A second call throws, because Dictionary.Add rejects the
        /// repeated keys.
        /// </summary>
        private void LoadIcons()
        {
            var j = 0;
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.Bridge_2_Items_Good_Good);
            IconLookup.Add("Bridge_2_Items_Good_Good", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.Bridge_2_Items_Good_Bad);
            IconLookup.Add("Bridge_2_Items_Good_Bad", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.Bridge_2_Items_Bad_Good);
            IconLookup.Add("Bridge_2_Items_Bad_Good", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.Bridge_2_Items_Bad_Bad);
            IconLookup.Add("Bridge_2_Items_Bad_Bad", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.OpcItem_Database_good_good);
            IconLookup.Add("OpcItem_Database_good_good", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.OpcItem_Database_bad_good);
            IconLookup.Add("OpcItem_Database_bad_good", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.OpcItem_Database_bad_bad);
            IconLookup.Add("OpcItem_Database_bad_bad", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.OpcItem_Database_good_bad);
            IconLookup.Add("OpcItem_Database_good_bad", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.player_stop);
            IconLookup.Add("player_stop", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.player_pause);
            IconLookup.Add("player_pause", j++);
            imIcons.Images.Add(global::UAServerTab.Properties.Resources.CalculatedItemGood);
            IconLookup.Add("CalculatedItemGood", j++);
        }

        /// <summary>
        /// Keys each attribute resource of the item by its UserFriendlyName. Two attributes with
        /// the same name make Add throw. A resource that is not a UAItem is stored as a null value
        /// through the as cast.
        /// </summary>
        private Dictionary<string, UAItem> GetBridgeAttributes(UAItem bridgeitem)
        {
            var Attributes = new Dictionary<string, UAItem>();

            //We should already have the attributes of the bridgeitem so we don't 
            //have to refresh these values.
            var attributes = bridgeitem.EnumerateResources();
            foreach (Resource attribute in attributes)
            {
                Attributes.Add(attribute.UserFriendlyName, attribute as UAItem);
            }



            return Attributes;
        }

        /// <summary>
        /// Dispatches on the property name. BaseState, AddItem and RemoveItem are present but do
        /// nothing, and names that are not listed are ignored.
        /// </summary>
        private void ServerManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MessageInfo":
                    SendMessage(TheServer.ResourceInfo);
                    break;
                case "BaseState":
                {
                    break;
                }
                case "ServerState":
                {
                    var server = sender as UAServer;
                    // Items are loaded only when the server reports it is connected (Asynchronous). SetGui runs on every
                    // state change whatever the state.
                    if (server.State == EServer.ServerState.Asynchronous)
                        AddItemsFromServer(lv_VirtualBridge);

                        SetGui();
                        break;
                }
                case "ReconnectState":
                {
                        var server = sender as UAServer;
                        // A ReconnectingIn value of -1 shows just the server name. Any other value
                        // is shown as a countdown, for example 5 gives "5 seconds before
                        // reconnecting to " followed by the name.
                        var statustext = server.ReconnectingIn == -1 ? server.UserFriendlyName : server.ReconnectingIn + " seconds before reconnecting to " + server.UserFriendlyName;
                        System.Action action = () =>
                        {
                            lbl_ServerStatus.Text = statustext;
                        };
                        // Invoke runs the label change on the control's thread. Any exception from
                        // it, such as a control without a handle, is discarded and the label is
                        // left unchanged.
                        try
                        {
                            Invoke(new MethodInvoker(action));
                        }
                        catch (Exception )
                        {
                        }
                        break;
                    
                }
                case "SubscriptionUpdate":
                    {
                        // Only the flag is set here. t_GuiTimer_Tick does the redraw on its next
                        // tick.
                        updaterecieved = true;
                        break;
                    }
                case "ServerCreatorUpdate":
                {
                        // The sender replaces the tab's ServerCreator before UpdateGui reads from
                        // it.
                        ServerCreator = sender as UAServerCreator;

                        UpdateGui();

                        break;
                }
                case "AddItem":
                {
                    break;
                }
                case "RemoveItem":
                {
                    break;
                }
                case "MethodResult":
                {
                    SendMessage(sender as ResourceInfo);
                    break;
                }
                case "ServerManagerMessage":
                {
                    SendMessage(sender as ResourceInfo);
                    break;
                }
             
            }
        }

        /// <summary>
        /// Only ServerCreatorMessage notifications are forwarded to the message queue. All other
        /// properties are ignored.
        /// </summary>
        private void ServerCreator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {

                case "ServerCreatorMessage":
                {
                        SendMessage(sender as ResourceInfo);
                    break;
                }
            }
        }

        /// <summary>
        /// The entry queued is TheServer.ResourceInfo whatever argument is passed. The host is then
        /// told through TabPropertyUpdate that a message arrived.
        /// </summary>
        private void SendMessage(ResourceQueue resourceInfo)
        {
            BridgeMessageQueue.EnqueueIfUnique(TheServer.ResourceInfo);
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        /// <summary>
        /// Adds the live bridge items to the list, then merges the setup items into m_setupitems
        /// keyed by BrowsePath, and refreshes the GUI.
        /// </summary>
        private void AddItemsFromServer(ListView listview)
        {
            var bridgeItems = ServerManager.GetBridgeItems();

            AddListViewItems(bridgeItems.Cast<EItem>().ToList());



            var setupitems1 = ServerManager.GetSetupItems();
            foreach (var bridgeItem in setupitems1)
            {
                // An existing BrowsePath is overwritten instead of added, so reloading after a
                // reconnect cannot throw on a duplicate key. If two setup items share a path, the
                // last one wins.
                if (m_setupitems.ContainsKey(bridgeItem.Key.BrowsePath))
                    m_setupitems[bridgeItem.Key.BrowsePath] = bridgeItem.Key;
                else
                    m_setupitems.Add(bridgeItem.Key.BrowsePath, bridgeItem.Key);
            }
            UpdateGui();
        }

        private void btn_Publish_Click(object sender, EventArgs e)
        {
            LivePublish();
        }

        /// <summary>
        /// Returns false without subscribing when no manager exists. Events raised before this
        /// subscription are not seen by the tab, and SwitchToService calls it again for its new
        /// manager.
        /// </summary>
        private bool InitializeServerManager()
        {
            if (ServerManager == null)
                return false;
            ServerManager.PropertyChanged += ServerManager_PropertyChanged;
            return true;
        }

        /// <summary>
        /// Queues the given message through EnqueueIfUnique and raises MessageRecieved so the host
        /// can read the queue.
        /// </summary>
        private void SendMessage(ResourceInfo message)
        {
            BridgeMessageQueue.EnqueueIfUnique(message);
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        private void tb_ServiceDirectory_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The dialog opens at the current text box path. Any result other than OK leaves the
            // text unchanged.
            var folderbrowse = new FolderBrowserDialog();
            folderbrowse.ShowNewFolderButton = true;
            folderbrowse.SelectedPath = tb_ServiceDirectory.Text;
            if (folderbrowse.ShowDialog() == DialogResult.OK)
            {
                tb_ServiceDirectory.Text = folderbrowse.SelectedPath;
            }
        }


        /// <summary>
        /// Polled by the timer. The flag is cleared before UpdateGui runs, so an update that
        /// arrives during the refresh sets it again for the next tick. Invalidate is skipped while
        /// the virtual list is empty.
        /// </summary>
        private void t_GuiTimer_Tick(object sender, EventArgs e)
        {
            if (updaterecieved)
            {
                updaterecieved = false;
                if (lv_VirtualBridge.VirtualListSize > 0)
                    lv_VirtualBridge.Invalidate();
                UpdateGui();
            }

        }

        /// <summary>
        /// Handles keyboard event for deleting selected items. 
        /// </summary>
        private void lv_VirtualBridge_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                var selecteditems = GetSelectedItems();
                Delete(selecteditems);
            }
            else if (e.KeyCode == Keys.A && e.Control)
            {
                // Ctrl+A adds every index from 0 to VirtualListSize - 1 to the selection, one at a
                // time.
                for (var i = 0; i < lv_VirtualBridge.VirtualListSize; i++)
                {
                    lv_VirtualBridge.SelectedIndices.Add(i);
                }
            }
        }

        /// <summary>
        /// Handles two kinds of item. Offline EVirtualItems are removed from the ServerCreator
        /// configuration and from the list at once. Live items stay in the list: they are marked
        /// with Tag false, deselected, and m_itemstocommit is set so closing the tab asks for
        /// confirmation.
        /// </summary>
        private void Delete(List<EItem> selecteditems)
        {
            foreach (var item in selecteditems)
            {
                if (item is EVirtualItem)
                {
                    ServerCreator.RemoveItems(new List<EVirtualItem> { item as EVirtualItem });
                    RemoveItemFromListView(item);
                }
                else
                {
                    m_itemstocommit = true;
                    item.Tag = false;
                    var i = m_virtualItemList.IndexOf(item);
                    lv_VirtualBridge.SelectedIndices.Remove(i);
                }
            }

            // When connected, the UAItems in the selection are passed to ChangePauseStatus with
            // false. Items of other types are filtered out before the cast.
            if (ServerManager.Connected)
                ServerManager.ChangePauseStatus(selecteditems.Where(i => i is UAItem).Cast<UAItem>().ToList(), false);

            SetGui();
        }

        /// <summary>
        /// Acts only if the item was actually in the list. The lookup key is rebuilt the same way
        /// it was created: GetItemInformation with CreateCompareStringNEW for UAItems, and
        /// CreateCompareString for virtual items. VirtualListSize is then reduced by one so it
        /// keeps matching m_virtualItemList.Count.
        /// </summary>
        private void RemoveItemFromListView(EItem item)
        {
            if (m_virtualItemList.Remove(item))
            {
                string comparestring = "";
                if (item is UAItem)
                {
                    var ii = GetItemInformation(item as UAItem);
                    comparestring = CreateCompareStringNEW(ii);
                }
                else
                    comparestring = CreateCompareString(item as EVirtualItem);
                m_itemlookup.Remove(comparestring);
                lv_VirtualBridge.VirtualListSize--;
            }
        }

        private void changeUpdateRateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();

            var prompt = "Enter the maximum data update rate.";
            // Prompts with a default of 1000. The selection is then split so that offline
            // configuration items and live server items each get their own update path.
            var form = new TextBoxForm("Subscribe to Item", prompt, 1000);
            if (form.ShowDialog() == DialogResult.OK)
            {
                var updaterate = form.Result;

                var liveitemstochange = new List<EItem>();
                var greyitemstochange = new List<EVirtualItem>();

                foreach (var si in selecteditems)
                {
                    if (si is EVirtualItem)
                        greyitemstochange.Add(si as EVirtualItem);
                    else
                    {
                        liveitemstochange.Add(si);
                    }
                }
                ChangeLiveUpdateRate(updaterate, liveitemstochange);
                ChangeGreyUpdateRate(updaterate, greyitemstochange);
            }
        }


        /// <summary>
        /// Sets the rate on every item, then persists them all in one UpdateItems call. The call is
        /// skipped when the list is empty.
        /// </summary>
        private void ChangeGreyUpdateRate(int updaterate, List<EVirtualItem> greyitemstochange)
        {
            foreach (var item in greyitemstochange)
            {
                item.Properties.UpdateRate = updaterate;
            }
            if (greyitemstochange.Count > 0)
                ServerCreator.UpdateItems(greyitemstochange);
        }

        private void ChangeLiveUpdateRate(int updaterate, List<EItem> liveitemstochange)
        {
            if (liveitemstochange.Count == 0) return;
            // Every live item is cast to UAItem, and any other EItem type here would make Cast
            // throw InvalidCastException.
            ServerManager.ChangeUpdateRate(liveitemstochange.Cast<UAItem>().ToList(), updaterate);
        }

        /// <summary>
        /// This method returns the list of selected items
        /// </summary>
        /// <returns></returns>
        private List<EItem> GetSelectedItems()
        {
            var selecteditems = new List<EItem>();

            // Maps selected row indices straight to positions in m_virtualItemList. This relies on
            // the list order matching the ListView rows.
            foreach (int index in lv_VirtualBridge.SelectedIndices)
            {
                var item = m_virtualItemList[index];
                selecteditems.Add(item);
            }
            return selecteditems;
        }

        private void synchronizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            if (selecteditems.Count == 0)
                return;

            foreach (var sitem in selecteditems)
            {
                // Calls the server's Synchronize method on each selected item, one call per item.
                var result =ServerManager.CallMethod(sitem, "Synchronize");

            }
        }

        private void oPCServerOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ServerManager.Connected)
            {
                var serveroptionsitems = ServerManager.GetServerOptionItems();
                var changedsettings = new Dictionary<UAItem, object>();

                // The item types are refreshed before the viewer is built from the option items.
                ServerManager.RefreshItems(); // The items need the new type declerations it's the easiest way I could find to update the item types.

                var viewer = new ServerOptionsViewer.ServerOptionsViewer(serveroptionsitems);
                if (viewer.ShowDialog() == DialogResult.OK)
                {
                    var itemContainer = new List<ItemContainer>();
                    // Every changed setting is wrapped in an ItemContainer with the fixed value
                    // 192 and the current time. All of them are then written together in one
                    // WriteOptions call.
                    foreach (var changeditem in viewer.Changedsettings)
                    {
                        //all of these options are written as uints....
                        ItemContainer container = new ItemContainer(changeditem.Key, changeditem.Value, 192, DateTime.Now);
                        itemContainer.Add(container);
                    }
                    ServerManager.WriteOptions(itemContainer);
                }
            }
            else// Offline mode
            {
                // Offline, the options are read from the file configuration for the virtual server
                // and each of its servers.
                var serveroptions = GetAllServerOptionsFromFile();
            }
        }

        public OptionsConfiguration GetVirtualServerOptionsFromFile()
        {
            return ServerCreator.GetServerOptions(VirtualServer);
        }


        /// <summary>
        /// Starts with the virtual server, then adds one entry per server in VirtualServer.Servers.
        /// If the same EServer appears twice, Add throws.
        /// </summary>
        public Dictionary<EServer, OptionsConfiguration> GetAllServerOptionsFromFile()
        {
            var dict = new Dictionary<EServer, OptionsConfiguration>();
            dict.Add(VirtualServer, ServerCreator.GetServerOptions(VirtualServer));
            foreach (var server in VirtualServer.Servers)
            {
                dict.Add(server.Value.Server, ServerCreator.GetServerOptions(server.Value.Server));
            }
            return dict;
        }


        public void SaveServerOptionsToFile()
        {
            ServerCreator.SaveServerOptions();
        }

        /// <summary>
        /// The server is started and the GUI refreshed before the connection is opened. The host is
        /// then notified of the server change.
        /// </summary>
        private void startToolstripmenuitem_Click(object sender, EventArgs e)
        {
            ServerManager.Start();
            SetGui();
            ServerManager.Connect();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));

        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After stopping, the list falls back to the file configuration so it still shows the
            // offline items.
            ServerManager.Stop();
            ResetItemsToVirtual();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            SetGui();
        }

        /// <summary>
        /// Rebuilds the offline list. VirtualListSize is set to 0 before the reload so the ListView
        /// requests no rows from the emptied list. Calculations come first, then flat items.
        /// Example: 2 calculations and 3 flat items fill indices 0-1 and 2-4, and the size becomes
        /// 5. A repeated compare string makes Add throw.
        /// </summary>
        private void ResetItemsToVirtual()
        {
            m_virtualItemList.Clear();
            m_itemlookup.Clear();
            lv_VirtualBridge.VirtualListSize = 0;
            ServerCreator.ReLoadFromFile();
            m_virtualItemList.AddRange(VirtualServer.Calculations.Values.Cast<EItem>());
            m_virtualItemList.AddRange(VirtualServer.FlatItems.Values.Cast<EItem>());
            foreach (var item in m_virtualItemList)
            {
                m_itemlookup.Add(CreateCompareString(item as EVirtualItem), item);
            }
            lv_VirtualBridge.VirtualListSize = m_virtualItemList.Count;
        }


        private void installAsAWindowsServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling the account picker returns before anything changes. LocalSystem passes
            // null for both user name and password.
            var accountpicker = new UserAccountPicker();
            if (accountpicker.ShowDialog() == DialogResult.OK)
            {
                if (accountpicker.LocalSystem)
                    ServerCreator.SetUserAccount(null, null);
                else
                    ServerCreator.SetUserAccount(accountpicker.UserName, accountpicker.Password);
            }
            else return;

            // A running connected server is stopped and the list reset before the configuration
            // changes.
            if (ServerManager.Connected)
            {
                ServerManager.Stop();
                ResetItemsToVirtual();
            }

            // now update some items.
            if (Uri.IsWellFormedUriString(tb_url.Text, UriKind.Absolute))
                ServerCreator.ServerURL = new Uri(tb_url.Text);
            else
                MessageBox.Show("The uri is not in the correct format." + tb_url.Text);

            ServerCreator.ServiceDirectory = tb_ServiceDirectory.Text;
            ServerCreator.ServiceName = tb_Servicename.Text;
            ServerCreator.RunAsService = true;
            ServerManager.RunningAsService = true;
            //send debug message
            var info = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            //the localized date string isn't working for me.
            info.Source = "General";
            info.Date = DateTime.Now;
            info.ErrorCode = 0;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.Description = string.Format("Installing the {0} service...", ServerCreator.ServiceName);
            SendMessage(info);

            ServerCreator.InstallService();

            info = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            //the localized date string isn't working for me.
            info.Source = "General";
            info.Date = DateTime.Now;
            info.ErrorCode = 0;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.Description = string.Format("Starting the {0} service...", ServerCreator.ServiceName);
            SendMessage(info);

            // After installing, the manager is restarted and the GUI refreshed. The connection is
            // opened only after the third progress message is queued.
            ServerManager.Stop();
            ServerManager.Start();
            SetGui();

            info = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            //the localized date string isn't working for me.
            info.Source = "General";
            info.Date = DateTime.Now;
            info.ErrorCode = 0;
            info.MessageLevel = ResourceInfo.Level.Information;
            info.Description = string.Format("Establishing connection to the {0} service...", ServerCreator.ServiceName);
            SendMessage(info);
            ServerManager.Connect();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
        }

        /// <summary>
        /// Stops the current manager, reconfigures and installs the service, then builds a fresh
        /// UAServerManager. InitializeServerManager subscribes this tab to the new manager's
        /// events.
        /// </summary>
        private void SwitchToService()
        {
            ServerManager.Stop();
            ServerCreator.RunAsService = true;
            ServerCreator.UpdateConfiguration();
            ServerCreator.InstallService();

            ServerManager = new UAServerManager(ServerCreator);
            InitializeServerManager();
        }

        /// <summary>
        /// The service flags are cleared only when UnInstallService reports success. Either outcome
        /// queues a message and resets the list to the file items. An exception is logged and shown
        /// instead. The ServerChange notification and SetGui run in every case.
        /// </summary>
        private void uninstallWindowsServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var sucess = false;
            try
            {
                ServerManager.Stop();
                sucess = ServerCreator.UnInstallService();
                var info = new ResourceInfo(ServerCreator.ServiceName, ServerCreator.ServiceDirectory);
                if (sucess)
                {
                    ServerManager.RunningAsService = false;
                    ServerCreator.RunAsService = false;
                    //the localized date string isn't working for me.
                    info.Source = "General";
                    info.Date = DateTime.Now;
                    info.ErrorCode = 0;
                    info.MessageLevel = ResourceInfo.Level.Information;
                    info.Description = string.Format("Starting the {0} service...", ServerCreator.ServiceName);
                    SendMessage(info);
                }
                else
                {
                    //the localized date string isn't working for me.
                    info.Source = "General";
                    info.Date = DateTime.Now;
                    info.ErrorCode = 0;
                    info.MessageLevel = ResourceInfo.Level.Warning;
                    info.Description = string.Format("Service uninstall failed with an error. {0}", ServerCreator.ServiceName);
                    SendMessage(info);
                }
                ResetItemsToVirtual();
            }
            catch (Exception ex)
            {
                var message = "An exception occurred trying to uninstall the bridge service: " + ex;
                LogTrace.WriteError(message);
                MessageBox.Show(message, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            SetGui();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The confirmation appears only while live deletions are pending. Cancel aborts the
            // close before anything is removed.
            if (m_itemstocommit)
                if (
                    MessageBox.Show(string.Format("Are you sure you want to close?  There are {0} items that are unpublished.", ServerCreator.UAServerType.ToString()), "Warning",
                        MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;

            // After DeleteAndUninstall, the host is told through the Closed event so it can drop
            // the tab.
            DeleteAndUninstall();

            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.Closed.ToString()));
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServerManager.Connect();
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After disconnecting, the list shows the file configuration again.
            ServerManager.Disconnect();
            ResetItemsToVirtual();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            Delete(selecteditems);
        }

        private void refreshStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            // Refreshes every item on the server, not just the selection, and does nothing when
            // there is no manager.
            ServerManager?.RefreshItems();
        }

        #endregion Private Methods
    }
}
