/*
 * Drives the forward-bridge tab's commands, filling a virtual list view either from the live
 * server manager or, after a stop or disconnect, from the server creator's saved virtual items.
 * Key presses and menu clicks act on the selected rows. Each command splits those rows into live
 * UAItems, which go to ServerManager while it is connected, and EVirtualItems, which are changed
 * in place and saved through ServerCreator. m_virtualItemList backs the list view by index, so
 * VirtualListSize and m_itemlookup are changed together with it. The enable, disable, pause and
 * unpause handlers set updaterecieved, and the GUI timer tick then repaints the list and refreshes
 * summary items.
 */
using CommonInterfaces.Modals;
using Debugging;
using Expert_Server_Configuration;
using ExpertModals;
using Resources;
using Resources.Extensions;
using Resources.Modals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using static Resources.ResourceInfo;
using Timer = System.Timers.Timer;

namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl, ServerTab
    {
        #region Private MEthods

        /// <summary>
        /// Sorts the UAItems into those in the rows now shown in lv_VirtualBridge, kept in
        /// _VisableItems, and all others, then calls Enableitems on both. It returns at once when
        /// there is no manager or it is disconnected. Off the UI thread it re-enters itself through
        /// Invoke, because list view row geometry has to be read on the thread that owns the
        /// control.
        /// </summary>
        private void EnableVisableItems()
        {
            if (ServerManager == null || !ServerManager.Connected)
                return;
            if (lv_VirtualBridge.InvokeRequired)
            {
                lv_VirtualBridge.Invoke((MethodInvoker)delegate ()
                {
                    EnableVisableItems();
                });
            }
            else { 
            ListViewItem top, bottom;
            // Holds every index treated as visible; the final pass uses it to pick out the
            // remaining UAItems.
            List<int> visableindices = new List<int>();
            List<UAItem> invisableitems = new List<UAItem>();
                // Cleared before the try, so a failed lookup leaves the field empty instead of
                // holding rows from an earlier scroll position.
                _VisableItems.Clear(); 
                try
                {
            // An empty list has no top row: the lookups below then end in the catch.
            GetTopBottomVisible(lv_VirtualBridge, out top, out bottom);
            // top.Index is recorded even when that row is not a UAItem, so such a row lands in
            // neither list.
            visableindices.Add(top.Index);
                    // When top is above bottom, the rows from top to bottom inclusive are scanned.
                    // Example: top 10 and bottom 25 scan indices 10 to 25, and each UAItem among
                    // them goes into _VisableItems.
                    if (top.Index < bottom.Index) { 
                        for (int i = top.Index; i <= bottom.Index; i++)
                        {
                            if (m_virtualItemList[i] is UAItem)
                            {
                                _VisableItems.Add(m_virtualItemList[i] as UAItem);
                                visableindices.Add(i);
                            }
                        }
                        // bottom.Index is recorded whether or not it is a UAItem, so the invisible
                        // pass skips it.
                        visableindices.Add(bottom.Index);
                    }
                    else
                    { 
                        // Otherwise top is at or past bottom, as with a single visible row, and
                        // the scan runs from top to the last row. Example: with 40 rows and top
                        // 38, indices 38 and 39 are scanned.
                        for (int i = top.Index;i <= lv_VirtualBridge.Items.Count-1;i++)
                        {
                            if (m_virtualItemList[i] is UAItem)
                            {
                                _VisableItems.Add(m_virtualItemList[i] as UAItem);
                                visableindices.Add(i);
                            }
                        }
                    }
                    // Each UAItem whose index was not recorded above goes to invisableitems; rows
                    // that are not UAItems are skipped.
                    for(int i = 0; i < m_virtualItemList.Count(); i++)
                        if (!visableindices.Contains(i) && m_virtualItemList[i]  is UAItem)
                            invisableitems.Add(m_virtualItemList[i] as UAItem);
                // Both lists reach ChangeUpdatesEnabled with enable set to true, and the visible
                // list is sent first.
                Enableitems(_VisableItems, true);
                Enableitems(invisableitems, true);
                }catch (Exception ex)
                {
                
                }
            }
                 
        }

        /// <summary>
        /// Passes the list and flag straight to ServerManager.ChangeUpdatesEnabled, so
        /// ServerManager must be non-null; EnableVisableItems checks this before it calls here.
        /// </summary>
        private void Enableitems(List<UAItem> uaitems, bool enable)
        {
            var result = ServerManager.ChangeUpdatesEnabled(uaitems, enable);
        }

        /// <summary>
        /// Reacts only to the ServerCreatorMessage property. The sender is cast with as, so a
        /// sender that is not a ResourceInfo reaches SendMessage as null.
        /// </summary>
        private void ServerCreator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ServerCreatorMessage":
                    SendMessage(sender as ResourceInfo);
                    break;
            }
        }

        /// <summary>
        /// Queues TheServer's ResourceInfo, cast to Resource, through EnqueueIfUnique and then
        /// raises TabPropertyUpdate with the MessageRecieved name.
        /// </summary>
        private void SendMessage(ResourceQueue resourceInfo)
        {
            BridgeMessageQueue.EnqueueIfUnique(((Resource)TheServer).ResourceInfo);

            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        /// <summary>
        /// Rebuilds the tab from the live server. Forward bridge items fill the list view. Setup
        /// items and summary items are merged into m_setupitems and m_summaryitems, keyed by browse
        /// path and by item identifier. The summary tab and the GUI are then refreshed. The
        /// setup-item poll blocks the calling thread while it waits.
        /// </summary>
        private void AddItemsFromServer(ListView listview)
        {

            List<UAItem> setupItems = ServerManager.GetForwardBridgeItems();
            // The list is cleared first, so AddListViewItems starts from an empty
            // m_virtualItemList and lookup.
            ClearListiew();
            AddListViewItems(setupItems.Cast<EItem>().ToList());
            Dictionary<UAItem, List<UAItem>> forwardtab;
            // Polls every 500 ms for up to 5 s until the server returns at least one setup item;
            // a server with none is then loaded without them.
            int waited = 0;
            // With no items at all, the loop makes ten calls and sleeps ten times. Example: a
            // server that answers on its third call causes two sleeps, 1000 ms in total.
            do
            {
                forwardtab = ServerManager.GetSetupItems();
                if (forwardtab.Count() == 0) Thread.Sleep(500);
            }
            while ( forwardtab.Count() == 0 && (waited += 500) < 5000);
            foreach (var item in forwardtab)
            {
                // An existing key is overwritten instead of added, so a reload with the same
                // browse path replaces the entry and Add never meets a duplicate. Only the key of
                // each pair is stored; its list of UAItems is not kept here.
                if (m_setupitems.ContainsKey(item.Key.BrowsePath))
                    m_setupitems[item.Key.BrowsePath] = item.Key;
                else
                    m_setupitems.Add(item.Key.BrowsePath, item.Key);
            }
            var summaryitems = ServerManager.GetAllSummaryItems();
            foreach (var item in summaryitems)
            {
                // Same replace-or-add merge, keyed by GetItemIdentifier(), so identifiers left
                // from an earlier load are updated in place.
                if (m_summaryitems.ContainsKey(item.GetItemIdentifier()))
                    m_summaryitems[item.GetItemIdentifier()] = item;
                else
                    m_summaryitems.Add(item.GetItemIdentifier(), item);
            }
            PopulateSummaryTab(summaryitems);


            UpdateGui();
        }
        /// <summary>
        /// Empties the list view and both backing collections together, marshalling to the UI
        /// thread when needed. VirtualListSize goes to 0 first, so the control holds no rows that
        /// index into m_virtualItemList while it is emptied.
        /// </summary>
        private void ClearListiew()
        {
            if (lv_VirtualBridge.InvokeRequired)
            {
                lv_VirtualBridge.Invoke((MethodInvoker)delegate ()
                {
                    ClearListiew();
                });
            }
            else
            {
                lv_VirtualBridge.VirtualListSize = 0;
                m_virtualItemList.Clear();
                m_itemlookup.Clear();
            }
        }


        private void btn_Publish_Click(object sender, EventArgs e)
        {
            LivePublish();
        }




        /// <summary>
        /// Subscribes ServerManager_PropertyChanged to the current manager and returns false when
        /// there is none. Each call adds one more subscription, so calling it twice on the same
        /// manager runs the handler twice per event. SwitchToService calls it right after it
        /// creates a new manager.
        /// </summary>
        private bool InitializeServerManager()
        {
            if (ServerManager == null)
                return false;

            ServerManager.PropertyChanged += ServerManager_PropertyChanged;
            return true;
        }

        /// <summary>
        /// Adds message to BridgeMessageQueue through EnqueueIfUnique and raises TabPropertyUpdate
        /// with MessageRecieved. The status messages built in this file all go through this
        /// overload.
        /// </summary>
        private void SendMessage(ResourceInfo message)
        {
            BridgeMessageQueue.EnqueueIfUnique(message);

            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        private void tb_ServiceDirectory_MouseDoubleClick(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Collects updates into one repaint: handlers set updaterecieved, and the tick clears the
        /// flag, so many changes between ticks cost one Invalidate and one UpdateSummaryItems.
        /// Invalidate is skipped while the virtual list is empty.
        /// </summary>
        private void t_GuiTimer_Tick(object sender, EventArgs e)
        {
            if (updaterecieved)
            {
                updaterecieved = false;
                if (lv_VirtualBridge.VirtualListSize > 0)
                    lv_VirtualBridge.Invalidate();
                UpdateSummaryItems();
                
            }
        }
       
        /// <summary>
        /// Delete removes the selected rows, Ctrl+A selects every row, and the navigation keys
        /// restart _antiSpamTimer.
        /// </summary>
        private void lv_VirtualBridge_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                var selecteditems = GetSelectedItems();
                Delete(selecteditems);
            }
            else if(e.KeyCode == Keys.A && e.Control)
            {
                // Selects rows by index, from 0 to VirtualListSize - 1.
                for(int i = 0; i< lv_VirtualBridge.VirtualListSize; i++)
                {
                    lv_VirtualBridge.SelectedIndices.Add(i);
                    
                }
            }
            else if (e.KeyCode == Keys.Up||
                e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.PageUp ||
                e.KeyCode == Keys.PageDown ||
                e.KeyCode == Keys.Home ||
                e.KeyCode == Keys.End) 
            {
                // Stop followed by Start restarts the timer's interval, so repeated navigation
                // keeps putting off its elapse until the keys stop.
                _antiSpamTimer.Stop();
                _antiSpamTimer.Start();
            }
        }

        /// <summary>
        /// EVirtualItems are removed from the creator and from the list right away. Live items are
        /// only tagged false and deselected, and m_itemstocommit is set, which
        /// closeToolStripMenuItem_Click checks before it warns about unpublished items. A connected
        /// manager refuses more than 500 items.
        /// </summary>
        private void Delete(List<EItem> selecteditems)
        {
            // Example: 501 selected rows with a connected manager show the dialog and change
            // nothing; the same 501 rows with a disconnected manager go ahead.
            if (selecteditems.Count > 500 && ServerManager.Connected)
            {
                CustomMessageBox.CustomShowDialog("Stop the archive server to delete a large amount of items.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            foreach (var item in selecteditems)
            {
                if (item is EVirtualItem)
                {
                    // Each virtual item is removed with its own one-element list, and its list row
                    // follows.
                    ServerCreator.RemoveItems(new List<EVirtualItem> { item as EVirtualItem });
                    RemoveItemFromListView(item);
                }
                else
                {
                    m_itemstocommit = true;
                    item.Tag = false;
                    var index = m_virtualItemList.IndexOf(item);
                    lv_VirtualBridge.SelectedIndices.Remove(index);
                }
            }
            // After the loop, the UAItems in the selection are sent to ChangePauseStatus with
            // false, and only while connected.
            if (ServerManager.Connected)
                ServerManager.ChangePauseStatus(selecteditems.Where(i => i is UAItem).Cast<UAItem>().ToList(), false);
            SetGui();
        }

        /// <summary>
        /// Drops the item from m_virtualItemList. Only when it was there does the method also
        /// remove its key from m_itemlookup and shrink VirtualListSize by one, which keeps the
        /// three in step. The lookup key comes from CreateCompareString, over GetItemInformation
        /// for a UAItem or over the EVirtualItem itself otherwise.
        /// </summary>
        private void RemoveItemFromListView(EItem item)
        {
            if (m_virtualItemList.Remove(item))
            {
                string compareString = "";
                if (item is UAItem)
                {
                    var info = GetItemInformation(item as UAItem);
                    compareString = CreateCompareString(info);
                }
                else
                    compareString = CreateCompareString(item as EVirtualItem);
                m_itemlookup.Remove(compareString);
                lv_VirtualBridge.VirtualListSize--;
            }
        }

        /// <summary>
        /// Asks for a new update rate, prefilled from the first selected row, so at least one row
        /// must be selected. The selection is then split: virtual rows are resolved to the
        /// creator's stored items and saved, and live rows go to the server.
        /// </summary>
        private void changeUpdateRateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            var title = "Enter the maximum data update rate.";

            // 1000 is only a starting value, since both branches below overwrite it.
            int currentvalue = 1000;
            if (selecteditems[0] is EVirtualItem)
                currentvalue = selecteditems[0].Properties.UpdateRate;
            else
                currentvalue = ServerManager.GetItemInformation(selecteditems[0] as UAItem).UpdateRate;
            var subscribeform = new SubscribeForm("Subscribe to Item", title, currentvalue);
            if (subscribeform.ShowDialog() == DialogResult.OK)
            {
                var updaterate = subscribeform.Result;
                var liveitemstochange = new List<EItem>();
                var greyitemstochange = new List<EVirtualItem>();
                foreach (var item in selecteditems)
                {
                    if (item is EVirtualItem)
                    {
                        // Goes from the row's identifier through StoreandForwardLookup to the
                        // VirtualServer.FlatItems entry, so the new rate is set on the item held
                        // there.
                        var virtualid = ServerCreator.StoreandForwardLookup[item.GetItemIdentifier()];
                        var virtualitem = ServerCreator.VirtualServer.FlatItems[virtualid];
                        greyitemstochange.Add(virtualitem);
                    }

                    else
                        liveitemstochange.Add(item);
                }
                ChangeLiveUpdateRate(updaterate, liveitemstochange);
                ChangeGreyUpdateRate(updaterate, greyitemstochange);
            }
        }

        /// <summary>
        /// Sets the rate on each item and saves them with one UpdateItems call, which is skipped
        /// for an empty list.
        /// </summary>
        private void ChangeGreyUpdateRate(int updaterate, List<EVirtualItem> greyitemstochange)
        {
            foreach (var item in greyitemstochange)
            {
                item.Properties.UpdateRate = updaterate;
            }
            if(greyitemstochange.Count > 0)
                ServerCreator.UpdateItems(greyitemstochange);
        }

        /// <summary>
        /// Returns early on an empty list. Otherwise every entry is cast to UAItem, so only live
        /// items may be passed in.
        /// </summary>
        private void ChangeLiveUpdateRate(int updaterate, List<EItem> liveitemstochange)
        {
            if (liveitemstochange.Count == 0)
                return;
            ServerManager.ChangeForwardUpdateRate(liveitemstochange.Cast<UAItem>().ToList(), updaterate);

        }

        /// <summary>
        /// Maps each selected index of the virtual list to its m_virtualItemList entry, in
        /// SelectedIndices order. An empty selection gives an empty list.
        /// </summary>
        private List<EItem> GetSelectedItems()
        {
            List<EItem> itemstochange = new List<EItem>();
            foreach (int index in lv_VirtualBridge.SelectedIndices)
            {
                var item = m_virtualItemList[index];
                itemstochange.Add(item);
            }
            return itemstochange;
        }

        /// <summary>
        /// Calls the Synchronize method on each selected item's Parent, one call per item, so rows
        /// that share a parent cause repeated calls on it.
        /// </summary>
        private void synchronizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            if (selecteditems.Count == 0)
                return;
            foreach (var item in selecteditems)
            {
                var result = ServerManager.CallMethod(item.Parent, "Synchronize");
            }

        }

        /// <summary>
        /// Acts only while connected. It fetches the option items, shows a message and stops if
        /// there are none, refreshes items, and opens the options viewer over them.
        /// </summary>
        private void oPCServerOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ServerManager.Connected)
            {
                var serveroptionitems = ServerManager.GetServerOptionItems();
                if (serveroptionitems.Count == 0)
                {
                    CustomMessageBox.CustomShowDialog("OPC Expert could not find any servers to manage.", "OPC Server Options");
                    return;

                }
                Dictionary<UABranch, List<UAItem>> unsortedservertypes = new Dictionary<UABranch, List<UAItem>>();
                ServerManager.RefreshItems();
                var newoptionsform = new ServerOptionsViewer.ServerOptionsViewer(serveroptionitems);
                if (newoptionsform.ShowDialog() == DialogResult.OK)
                {
                    var itemstowrite = new List<ItemContainer>();
                    foreach (var item in newoptionsform.Changedsettings)
                    {
                        var newitem = new ItemContainer(item.Key, item.Value, 192, DateTime.Now);
                        itemstowrite.Add(newitem);
                    }
                    // All changes are written in one WriteOptions call after the dialog closes; a
                    // canceled dialog writes nothing.
                    ServerManager.WriteOptions(itemstowrite);
                }
            }
        }

        public Resources.InterProcess.OptionsConfiguration GetVirtualServerOptionsFromFile()
        {
            return ServerCreator.GetServerOptions(VirtualServer);
        }

        /// <summary>
        /// Returns ServerCreator.GetAllServerOptions() as it is, keyed by server.
        /// </summary>
        public Dictionary<EServer, Resources.InterProcess.OptionsConfiguration> GetAllServerOptionsFromFile()
        {
            var servers = new Dictionary<EServer, Resources.InterProcess.OptionsConfiguration>();
            var options = ServerCreator.GetAllServerOptions();
            return options;
        }

        public void SaveServerOptionsToFile()
        {
            ServerCreator.SaveServerOptions();
        }

        /// <summary>
        /// Starts the server and sets AutoStart, so the creator records that it should start. It
        /// refreshes the GUI, connects unless the server is already reconnecting, and then raises
        /// ServerChange and MessageRecieved. btn_Start is disabled before the start.
        /// </summary>
        private void startToolstripmenuitem_Click(object sender, EventArgs e)
        {
            btn_Start.Enabled = false;
            ServerManager.Start();
            ServerManager.ServerCreator.AutoStart = true;

            SetGui();
            if(!ServerManager.Server.IsReconnecting)
                ServerManager.Connect();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        /// <summary>
        /// Stops the server, clears AutoStart and rebuilds the list from the saved virtual items
        /// before it raises ServerChange.
        /// </summary>
        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServerManager.Stop();
            ServerManager.ServerCreator.AutoStart = false;
            ResetItemsToVirtual();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            SetGui();
        }

        /// <summary>
        /// Reloads the creator from its file and refills the list with the creator's forward
        /// virtual items. VirtualListSize is set from m_virtualItemList afterwards, so the
        /// control's row count matches the rebuilt list.
        /// </summary>
        private void ResetItemsToVirtual()
        {
            ClearListiew();
            ServerCreator.ReLoadFromFile();
            var virtualitems =ServerCreator.GetForwardVirtualItems();
            AddListViewItems(virtualitems.Cast<EItem>().ToList());
            lv_VirtualBridge.VirtualListSize = m_virtualItemList.Count;
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.MessageRecieved.ToString()));
        }

        /// <summary>
        /// Asks for an account; LocalSystem passes a null name and password. Canceling the picker
        /// returns before anything changes. After that, a connected server is stopped and the list
        /// reset. Both the creator and the manager are flagged to run as a service, the service is
        /// installed, and the manager is restarted and reconnected. A status message goes out
        /// before each of the install, start and connect steps.
        /// </summary>
        private void installAsAWindowsServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResourceInfo message;
            using (var picker = new UserAccountPicker(true))
            {
                picker.Icon = Properties.Resources.OpcExpert;
                if (picker.ShowDialog() == DialogResult.OK)
                {
                    if (picker.LocalSystem)
                        ServerCreator.SetUserAccount(null, null);
                    else
                        ServerCreator.SetUserAccount(picker.UserName, picker.Password);
                }
                else
                    return;
            }

            
            if (ServerManager.Connected)
            {
                ServerManager.Stop();
                ResetItemsToVirtual();
            }
            ServerCreator.RunAsService = true;
            ServerManager.RunningAsService = true;

            message = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            message.Source = "General";
            message.Date = DateTime.Now;
            message.ErrorCode = 0;
            message.MessageLevel = Resources.ResourceInfo.Level.Information;
            message.Description = string.Format("Installing the {0} service...", ServerCreator.ServiceName);
            SendMessage(message);
            ServerCreator.InstallService();
            message = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            message.Source = "General";
            message.Date = DateTime.Now;
            message.ErrorCode = 0;
            message.MessageLevel = Resources.ResourceInfo.Level.Information;
            message.Description = string.Format("Starting the {0} service...", ServerCreator.ServiceName);
            SendMessage(message);
            // Stop followed by Start restarts the manager with RunningAsService now set.
            ServerManager.Stop();
            ServerManager.Start();
            ServerManager.ServerCreator.AutoStart = true;
            SetGui();
            message = new ResourceInfo(ServerManager.Server.Url, ServerManager.Server.Computer.BrowsePath);
            message.Source = "General";
            message.Date = DateTime.Now;
            message.ErrorCode = 0;
            message.MessageLevel = Resources.ResourceInfo.Level.Information;
            message.Description = string.Format("Establishing connection to the {0} service...", ServerCreator.ServiceName);
            SendMessage(message);
            ServerManager.Connect();
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
        }

        /// <summary>
        /// Stops the current manager, marks the creator as a service, saves its configuration,
        /// installs the service, and replaces ServerManager with a new UAServerManager over the
        /// same creator. InitializeServerManager has to follow, so the new manager's
        /// PropertyChanged reaches this tab.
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
        /// Stops the server, clears AutoStart and uninstalls the service. The RunAsService flags
        /// are cleared only on success, and either outcome sends a status message and resets the
        /// list to virtual items. An exception is logged and shown and skips the reset, but
        /// ServerChange and SetGui still run afterwards.
        /// </summary>
        private void uninstallWindowsServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var successfulUninstall = false;
            try
            {
                ServerManager.Stop();
                ServerManager.ServerCreator.AutoStart = false;
                successfulUninstall = ServerCreator.UnInstallService();
                // The message takes the service name and directory, unlike the install messages,
                // which use the server URL.
                ResourceInfo message = new ResourceInfo(ServerCreator.ServiceName, ServerCreator.ServiceDirectory);
                if (successfulUninstall)
                {
                    ServerManager.RunningAsService = false;
                    ServerCreator.RunAsService = false;
                    message.Source = "General";
                    message.Date = DateTime.Now;
                    message.ErrorCode = 0;
                    message.MessageLevel = ResourceInfo.Level.Information;
                    message.Description = string.Format("Starting the {0} service...", ServerCreator.ServiceName);
                    SendMessage(message);
                }
                else
                {
                    message.Source = "General";
                    message.Date = DateTime.Now;
                    message.ErrorCode = 0;
                    message.MessageLevel = ResourceInfo.Level.Information;
                    message.Description = string.Format("Service uninstall failed with an error. {0}", ServerCreator.ServiceName);
                    SendMessage(message);
                }
                ResetItemsToVirtual();
            }
            catch (Exception ex)
            {
                string message = "An exception occurred trying to uninstall the bridge service: " + ex.ToString();
                LogTrace.WriteError(message);
                CustomMessageBox.CustomShowDialog(message, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.ServerChange.ToString()));
            SetGui();
        }

        /// <summary>
        /// When m_itemstocommit shows pending changes, the user may cancel. Otherwise
        /// DeleteAndUninstall runs, JsonWcf is closed if present, and Closed is raised through
        /// TabPropertyUpdate.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_itemstocommit)
                if (CustomMessageBox.CustomShowDialog(string.Format("Are you sure you want to close?  There are {0} items that are unpublished.", ServerCreator.UAServerType), "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;
            DeleteAndUninstall();
            JsonWcf?.Close(); 
            TabPropertyUpdate?.Invoke(this, new PropertyChangedEventArgs(BridgePropertyChangedEvents.Closed.ToString()));
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServerManager.Connect();
        }

        /// <summary>
        /// After the disconnect, the list is rebuilt from virtual items, as after a stop.
        /// </summary>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServerManager.Disconnect();
            ResetItemsToVirtual();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            Delete(selecteditems);
        }

        /// <summary>
        /// RefreshItems takes no arguments and is called only when a manager exists.
        /// </summary>
        private void refreshStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            ServerManager?.RefreshItems();
        }

        /// <summary>
        /// Live items are enabled at once through an Enable method call on the server. Virtual
        /// items are changed in place and saved through UpdateItems only while disconnected.
        /// Setting updaterecieved lets the next timer tick repaint the rows.
        /// </summary>
        private void enableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            var virtualitemstochange = new List<EVirtualItem>();
            foreach (var item in selecteditems)
            {
                if (item is UAItem)
                    ServerManager.CallMethod(item, "Enable", true);
                else
                {
                    (item as EVirtualItem).SetEnabled(true);
                    virtualitemstochange.Add(item as EVirtualItem);
                }
            }
            if (!ServerManager.Connected)
            {
                ServerCreator.UpdateItems(virtualitemstochange);
            }
            updaterecieved = true;
        }

        /// <summary>
        /// Holds to the same 500-item limit as Delete. Virtual rows are unpaused in place before
        /// the connected check, so their objects change either way.
        /// </summary>
        private void unpauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            if(selecteditems.Count > 500 && ServerManager.Connected)
            {
                CustomMessageBox.CustomShowDialog("Stop the archive server to unpause a large amount of items.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            var itemstochange = new List<EItem>();
            foreach (var item in selecteditems)
            {

                if (item is UAItem)
                {
                    itemstochange.Add(item);
                }
                else
                {
                    (item as EVirtualItem).SetPaused(false);
                    itemstochange.Add(item as EVirtualItem);
                }
            }
            if (ServerManager.Connected)
            {
                // Only the UAItems in the selection are sent to the server when connected, and
                // only the EVirtualItems are saved through the creator when offline.
                ServerManager.ChangePauseStatus(itemstochange.OfType<UAItem>().ToList(), false);
            }
            else
                ServerCreator.UpdateItems(itemstochange.OfType<EVirtualItem>().ToList());
            updaterecieved = true;
        }

        /// <summary>
        /// Mirror of the unpause handler with the paused flag set to true: live rows go to
        /// ChangePauseStatus while connected, and virtual rows are saved while disconnected.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            if (selecteditems.Count > 500 && ServerManager.Connected)
            {
                CustomMessageBox.CustomShowDialog("Stop the archive server to pause a large amount of items.", "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            var itemstochange = new List<EItem>();
            foreach (var item in selecteditems)
            {

                if (item is UAItem)
                {
                    itemstochange.Add(item);
                }
                else
                {
                    (item as EVirtualItem).SetPaused(true);
                    itemstochange.Add(item as EVirtualItem);
                }
            }
            if (ServerManager.Connected)
            {
                ServerManager.ChangePauseStatus(itemstochange.OfType<UAItem>().ToList(), true);
            }
            else
                ServerCreator.UpdateItems(itemstochange.OfType<EVirtualItem>().ToList());
            updaterecieved = true;
        }

        /// <summary>
        /// Mirror of the enable handler, passing false to the server's Enable method and to
        /// SetEnabled.
        /// </summary>
        private void disableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selecteditems = GetSelectedItems();
            var virtualitemstochange = new List<EVirtualItem>();
            foreach (var item in selecteditems)
            {
                if (item is UAItem)
                    ServerManager.CallMethod(item, "Enable", false);
                else
                {
                    (item as EVirtualItem).SetEnabled(false);
                    virtualitemstochange.Add(item as EVirtualItem);
                }
            }
            if (!ServerManager.Connected)
            {
                ServerCreator.UpdateItems(virtualitemstochange);
            }
            updaterecieved = true;
        }

        /// <summary>
        /// Lays out the context menu by selection. When every selected row is a live UAItem, or
        /// nothing is selected (TrueForAll is true for an empty list), the poll, synchronize,
        /// refresh and trend entries show and edit is hidden. Any virtual row switches the menu to
        /// the edit layout. directionToolStripMenuItem is checked only when every row that counts
        /// has a Primary direction.
        /// </summary>
        private void cms_RightClick_Opening(object sender, CancelEventArgs e)
        {
            var selecteditems = GetSelectedItems();
            if (selecteditems.TrueForAll(i => i is UAItem))
            {
                editToolStripMenuItem.Visible = false;
                pollToolStripMenuItem.Visible = true;
                synchronizeToolStripMenuItem.Visible = true;
                refreshStatusToolStripMenuItem.Visible = true;
                readHistoryToolStripMenuItem.Visible = false;
                var browserform = BrowserTrend.GetItemInformationPairs(ServerManager, selecteditems.Cast<UAItem>().ToList());
                BrowserTrend.EnableTrendToolStripMenuItem(this.trendToolStripMenuItem, browserform);
                // The loop body does not look at the item, so readHistory becomes visible for any
                // non-empty selection while the server type is UaforwardarchivebridgeServer.
                foreach(var item in selecteditems)
                {
                    if (ServerCreator.UAServerType == UAServerCreator.ServerType.UaforwardarchivebridgeServer)
                    {
                        readHistoryToolStripMenuItem.Visible = true;
                    }
                }
                // Live rows compare the Direction string from GetItemInformation with the cached
                // string form of Primary.
                if (selecteditems.Where(i => i is UAItem).ToList().TrueForAll(v => GetItemInformation(v as UAItem).Direction == EVirtualItem.Direction.Primary.ToStringCached()))
                    directionToolStripMenuItem.Checked = true;
                else
                    directionToolStripMenuItem.Checked = false;
            }
            else
            {
                synchronizeToolStripMenuItem.Visible = false;
                trendToolStripMenuItem.Visible = false;
                readHistoryToolStripMenuItem.Visible = false;
                refreshStatusToolStripMenuItem.Visible = false;
                pollToolStripMenuItem.Visible = false;
                editToolStripMenuItem.Visible = true;
                // In this branch only the EVirtualItems decide the check; live rows in the
                // selection are ignored.
                if (selecteditems.Where(i => i is EVirtualItem).ToList().TrueForAll(v => (v as EVirtualItem).DataDirection == EVirtualItem.Direction.Primary))
                    directionToolStripMenuItem.Checked = true;
                else
                    directionToolStripMenuItem.Checked = false;
            }
        }

        /// <summary>
        /// Takes the same path as the Start menu item.
        /// </summary>
        private void btn_Start_Click(object sender, EventArgs e)
        {
            startToolstripmenuitem_Click(sender, e);
        }

        /// <summary>
        /// Stores the clicked column index in the menu's Tag before showing the menu at the cursor,
        /// so the column can be read from the Tag.
        /// </summary>
        private void lv_VirtualBridge_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            columnrightclickmenu.Tag = e.Column;
            columnrightclickmenu.Show(Control.MousePosition);
        }
        #endregion Private MEthods
    }
}
