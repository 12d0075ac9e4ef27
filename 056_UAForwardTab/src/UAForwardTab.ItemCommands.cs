/*
 * Implements the context-menu commands of the forwarding tab: trigger add/edit/remove, calculation
 * create/edit, bridge direction toggling, source subscription and polling, plus column and
 * refresh-rate display options. Most commands first check ServerManager.Connected. When it is
 * false they change the local configuration through ServerCreator (AddItems/UpdateItems) and then
 * resync the list view. When it is true they either show manual instructions or forward the
 * request through ServerManager or the TabPropertyUpdate event. The handlers share m_itemlookup
 * and m_virtualItemList, which must stay in step: RefreshItemList swaps instances by identifier.
 * They also set the updaterecieved and m_itemstocommit flags for later processing.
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
using Resources.InterProcess;
using CommonInterfaces.Modals;
using CommonInterfaces;
using Expert_Server_Configuration;


namespace UAForwardTab
{
    public partial class UAForwardTab : UserControl, ServerTab
    {
        /// <summary>
        /// Walks the tree depth-first and appends items to lItems, parents before their children. A
        /// branch with children is only descended into and is never added itself. A non-method
        /// UAItem with children is added and then descended into. Any other item is added without
        /// descent. For a Tag that is not a UAItem, the null-conditional method test yields null,
        /// which never equals NodeClass.Method, so such items pass the filter. UAItem method nodes
        /// are skipped together with their whole subtree.
        /// </summary>
        private void GrabAllTreeChildItems(TreeNode tnBranch, ref List<EItem> lItems)
        {
            foreach (TreeNode node in tnBranch.Nodes)
            {
                if (node.Tag is EBranch && node.FirstNode != null)
                {
                    GrabAllTreeChildItems(node, ref lItems);
                }
                else if (node.Tag is UAItem && !((node.Tag as UAItem)?.Item.NodeClass == NodeClass.Method) && node.FirstNode != null)
                {
                    // Adding before recursing keeps pre-order, e.g. Folder > ItemA > ChildB yields
                    // [ItemA, ChildB].
                    lItems.Add((EItem)node.Tag);
                    GrabAllTreeChildItems(node, ref lItems);
                }
                else if (node.Tag is EItem && !((node.Tag as UAItem)?.Item.NodeClass == NodeClass.Method))
                {
                    lItems.Add((EItem)node.Tag);
                }
            }
        }
        /// <summary>
        /// Only the first selected item is used, and an empty selection returns silently. While
        /// connected, only instructions are shown. Offline, the selected item's identifier is
        /// mapped through StoreandForwardLookup to the archive virtual item, and the trigger is
        /// attached to that item rather than to the selected one.
        /// </summary>
        private void addTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            var item = items.FirstOrDefault();
            if (item == null) return;
            if (ServerManager.Connected)
            {
                CustomMessageBox.CustomShowDialog("Do the following to add or edit triggers:" + Environment.NewLine +
                                                    "- Stop OPC Expert Archive Server" + Environment.NewLine +
                                                    "- Add (or edit) the trigger" + Environment.NewLine +
                                                    "- Publish changes" + Environment.NewLine +
                                                    "- Start OPC Expert Archive Server",
                                                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null, null, 340);
            }
            else
            {
                var actions = new List<Resources.Action>();
                var triggers = new List<Trigger>();
                // Only a quality trigger is offered here. The action list depends on the server
                // type (see GetSupportedActions).
                triggers.Add(new QualityTrigger());
                actions.AddRange(GetSupportedActions());
                string name = ServerCreator.StoreandForwardLookup[item.GetItemIdentifier()];
                var archiveItem = ServerCreator.VirtualServer.FlatItems[name];
                var form = new TriggerForm(archiveItem, new EmailSettingsConfiguration()
                                                , new List<Resource>(), triggers, actions);

                // The dialog is modal, so Connected is checked again afterwards. The connection
                // can change while the form is open, and the update must not be pushed to a
                // running server.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    if(ServerManager.Connected)
                    {
                        CustomMessageBox.CustomShowDialog("Do the following to add or edit triggers:" + Environment.NewLine +
                                                            "- Stop OPC Expert Archive Server" + Environment.NewLine +
                                                            "- Add (or edit) the trigger" + Environment.NewLine +
                                                            "- Publish changes" + Environment.NewLine +
                                                            "- Start OPC Expert Archive Server",
                                                            "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null, null, 340);

                    }
                    else
                    {
                        // Every flat virtual item is paused and resubmitted together with the
                        // edited archive item. While any watchdog is configured,
                        // AddBidirectionalItems likewise pauses newly added items.
                        var updatedList = new List<EVirtualItem> { archiveItem };
                        foreach (var v in ServerCreator.VirtualServer.FlatItems)
                        {
                            v.Value.SetPaused(true);
                            updatedList.Add(v.Value);
                        }
                        ServerCreator.UpdateItems(updatedList);
                        // Signals that a local configuration update was pushed.
                        updaterecieved = true;
                    }
                    
                }

            }

        }
        /// <summary>
        /// Builds a fresh set of action instances on each call, so callers may remove or replace
        /// entries freely. Archive gives Archive, Synchronize, PlaySound and Email (4). Proxy gives
        /// Synchronize, PlaySound and Email (3). Any other type gives only PlaySound and Email (2).
        /// </summary>
        private List<Resources.Action> GetSupportedActions()
        {
            var actions = new List<Resources.Action>();
            if (ServerType == UAServerCreator.ServerType.Archive)
            {
                actions.Add(new ArchiveAction());
                actions.Add(new SynchronizeAction());
            }
            else if (ServerType == UAServerCreator.ServerType.Proxy)
            {
                actions.Add(new SynchronizeAction());
            }
            // The sound action receives the bundled bad and good sounds.
            var playSoundActionResources = new Sounds { Bad = Properties.Resources.OhOh, Good = Properties.Resources.Yay };
            actions.Add(new PlaySoundAction(playSoundActionResources));
            actions.Add(new EmailAction());
            return actions;
        }
        /// <summary>
        /// First() throws InvalidOperationException when nothing is selected. UAItems only get the
        /// manual instructions. For other items the watchdog is deleted and the item is pushed
        /// through UpdateItems immediately, without a connection check.
        /// </summary>
        private void removeTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            var item = items.First();
            if (item is UAItem)
            {
                CustomMessageBox.CustomShowDialog("Do the following to add or edit triggers:" + Environment.NewLine +
                                                    "- Stop OPC Expert Archive Server" + Environment.NewLine +
                                                    "- Add (or edit) the trigger" + Environment.NewLine +
                                                    "- Publish changes" + Environment.NewLine +
                                                    "- Start OPC Expert Archive Server",
                                                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null, null, 340);

            }
            else
            {
                item.Watchdog.Delete();
                ServerCreator.UpdateItems(new List<EVirtualItem> { item as EVirtualItem });
                updaterecieved = true;
            }

        }

        /// <summary>
        /// UAItems get instructions only. An item without a configured watchdog falls through to
        /// the add-trigger handler. Otherwise the existing trigger is edited in place.
        /// </summary>
        private void editTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            var item = items.First();
            if (item is UAItem)
            {
                CustomMessageBox.CustomShowDialog("Do the following to add or edit triggers:" + Environment.NewLine +
                                                    "- Stop OPC Expert Archive Server" + Environment.NewLine +
                                                    "- Add (or edit) the trigger" + Environment.NewLine +
                                                    "- Publish changes" + Environment.NewLine +
                                                    "- Start OPC Expert Archive Server",
                                                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null, null, 340);

            }
            else if (!item.Watchdog.Configured)
            {
                addTriggerToolStripMenuItem_Click(sender, e);
                return;
            }
            else
            {
                var supported_actions = GetSupportedActions();
                // Each existing action replaces the default of the same type, so the form shows
                // the configured instance and its settings. Types the server does not support are
                // dropped because RemoveAll returns 0. Example on an Archive server with a
                // configured EmailAction: the result is Archive, Synchronize, PlaySound, then the
                // existing Email.
                foreach (var existingaction in item.Watchdog.Actions)
                {
                    if (supported_actions.RemoveAll(a => a.GetType() == existingaction.GetType()) > 0)
                        supported_actions.Add(existingaction);
                }
                var form = new TriggerForm(item, supported_actions, new EmailSettingsConfiguration());
                if (form.ShowDialog() == DialogResult.OK)
                {
                    if (ServerManager.Connected)
                    {
                    }
                    else
                    {
                        // The edited item is pushed only when no server connection exists.
                        ServerCreator.UpdateItems(new List<EVirtualItem> { item as EVirtualItem });
                    }
                }
            }
        }
        /// <summary>
        /// Offline, opens a non-modal calculation editor. Its result is handled in
        /// Calculationinput_FormClosing, not here. Candidate inputs are the original items minus
        /// CSV and SQL items, which are the archive destination types built in
        /// CreateDestinationItem.
        /// </summary>
        private void createCalculationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ServerManager.Connected)
            {
                CustomMessageBox.CustomShowDialog("Do the following to add or edit calculations:" + Environment.NewLine +
                                                    "- Stop OPC Expert Archive Server" + Environment.NewLine +
                                                    "- Create a calculation" + Environment.NewLine +
                                                    "- Start OPC Expert Archive Server",
                                                    "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, null, null, 340);

            }
            else
            {
                var n = ServerCreator.GetOriginalItems().Where(i => !(i is CSVItem) && !(i is SQLItem));

                // Null item and 1000 as update rate seed a new calculation.
                var itemprops = new VirtualItemProperties(null, null, n.Cast<Resource>().ToList(), 1000, false);

                itemprops.FormClosing += Calculationinput_FormClosing;
                itemprops.StartPosition = FormStartPosition.CenterParent;
                itemprops.ItemName = "Custom File Formula";
                // Default expression, name and bool data type prefill the form as a starting point
                // the user can edit.
                itemprops.Expression = @"Time(""ss"") >= ""30"" && Time(""ss"") < ""59""";
                itemprops.DataType = typeof(bool);
                itemprops.Show();

            }

        }
        private void CalculationInputItemAdded(EItem item)
        {

        }
        /// <summary>
        /// Runs on every close of the calculation form but acts only on OK. The destination server
        /// is taken from the first existing virtual item. With no virtual items, or none with a
        /// destination, archiveserver is null, CreateDestinationItem returns null, and the new
        /// calculation is added paused.
        /// </summary>
        private void Calculationinput_FormClosing(object sender, FormClosingEventArgs e)
        {
            var inputitems = sender as VirtualItemProperties;
            if (inputitems.DialogResult == DialogResult.OK)
            {
                var f = ServerCreator.GetVirtualItems().FirstOrDefault();
                var archiveserver = f?.DestinationItem?.Server;
                // The new calculation is built from the form's chosen inputs, name, data type and
                // expression.
                var item = new EVirtualItem(VirtualServer, inputitems.ListToCreate, inputitems.ItemName, inputitems.DataType, inputitems.Expression, null, null, true);
                var newitem = CreateDestinationItem(archiveserver, item);
                item.DestinationItem = newitem;
                item.Properties.UpdateRate = inputitems.UpdateRate;
                item.SetEnabled(true);
                if (item.DestinationItem == null) item.SetPaused(true);
                ServerCreator.AddItems(new List<EVirtualItem> { item });
                // The last entry of VirtualServer.Calculations after AddItems is taken as the new
                // calculation and shown in the list view.
                var iitem = VirtualServer.Calculations.LastOrDefault().Value;
                AddListViewItems(new List<EItem> { iitem as EItem });
            }




        }
        /// <summary>
        /// Builds the archive-side item that stores a calculation's result. The stored name is the
        /// original name followed by the expression text, e.g. "Calc1" and "A+B" give "Calc1A+B".
        /// Alias falls back to UserFriendlyName when null. Servers other than CSV or SQL archives,
        /// including null, yield null.
        /// </summary>
        private EItem CreateDestinationItem(EServer archiveserver, EVirtualItem calculationitem)
        {
            var name = calculationitem.GetOriginalName;
            name += calculationitem.OriginalExpression;

            EItem newitem = null;
            // now add the new items to it
            if (archiveserver is CSVSArchiveServer)
            {
                var n = new CSVItem(archiveserver, calculationitem.UserFriendlyName, name, new ItemProperties { DataType = calculationitem.Properties.DataType }) { Alias = calculationitem.Alias == null ? calculationitem.UserFriendlyName : calculationitem.Alias };
                newitem = n;
            }
            else if (archiveserver is SQLArchiveServer)
            {
                var n = new SQLItem(archiveserver, calculationitem.GetOriginalName, name, (archiveserver as SQLArchiveServer).TableName, new ItemProperties { DataType = calculationitem.Properties.DataType }) { Alias = calculationitem.Alias == null ? calculationitem.UserFriendlyName : calculationitem.Alias };
                newitem = n;
                (newitem as SQLItem).Settings = new SQLItem.SQLItemSettings();
                // The new SQL item copies the settings of the first item already on that archive
                // server, so it writes into the same table setup.
                var sqlitem = archiveserver.Items.Values.FirstOrDefault() as SQLItem;
                (newitem as SQLItem).UpdateSettings(sqlitem.Settings);
            }
            return newitem;
        }


        /// <summary>
        /// Only virtual items are editable here. A new EVirtualItem is built from the dialog and
        /// renamed to the old original name and browse path so it updates the same entry. Enabled,
        /// paused and update-rate state are carried over before UpdateItems.
        /// </summary>
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            var item = items?.FirstOrDefault();
            if (item is EVirtualItem)
            {
                var vi = item as EVirtualItem;
                var itemprops = new VirtualItemProperties(null, vi, vi.InputItems, vi.Properties.UpdateRate, false)
                {
                    StartPosition = FormStartPosition.CenterParent
                };
                if (itemprops.ShowDialog() == DialogResult.OK)
                {
                    var item2 = new EVirtualItem(VirtualServer, itemprops.ListToCreate, itemprops.ItemName, itemprops.DataType, itemprops.Expression, null, null, true);
                    item2.UpdateName(vi.GetOriginalName, vi.BrowsePath);
                    item2.Properties.UpdateRate = itemprops.UpdateRate;
                    item2.SetEnabled(vi.Enabled);
                    item2.SetPaused(vi.Paused);
                    // The expression is copied back onto the existing instance so the list view
                    // object shows the new expression.
                    ServerCreator.UpdateItems(new List<EVirtualItem> { item2 });
                    (item as EVirtualItem).OriginalExpression = item2.OriginalExpression;
                }
            }
        }

        /// <summary>
        /// Hands the changed server's client settings to ServerCreator.
        /// </summary>
        public void UpdateOptions(EServer servertoupdate)
        {
            ServerCreator.UpdateClientConfiguration(servertoupdate);
        }

        private void openservicestoolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Launches the Windows Services console through the shell.
            System.Diagnostics.Process.Start("services.msc");
        }

        private void showAllColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAllColumns();
        }

        /// <summary>
        /// Gives every column a width of 60, applies the layout, then persists it so it survives
        /// restart.
        /// </summary>
        private void ShowAllColumns()
        {
            foreach (var column in ColumnSetup)
            {
                column.Value.ColumnWidth = 60;
            }
            SetColumns(ColumnSetup);
            SaveColumnSetup(ColumnSetup);
        }

        private void destinationServerSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The menu item's checked state chooses the operation: checked creates reverse bridges,
        /// unchecked removes them. Virtual items that are not bridges are discarded first, while
        /// UAItems stay in the selection. Offline, the work is done on virtual items through
        /// ServerCreator. Connected, only the UAItems are sent to
        /// ServerManager.ChangeForwardItemDirection.
        /// </summary>
        private void directionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            items.RemoveAll(i => i is EVirtualItem && !(i as EVirtualItem).IsBridge);
            if ((sender as ToolStripMenuItem).Checked)
            {
                var bitems = new List<EVirtualItem>();
                var bitemscurrent = new List<EVirtualItem>();
                var upcastitems = new List<UAItem>();
                foreach (var b in items)
                {
                    if(b is UAItem)
                    {
                        // A UAItem whose reported direction is already Primary is skipped.
                        var iteminformation = GetItemInformation(b as UAItem);
                        // means it's already a bridge.  xml import likely.
                        if (iteminformation.Direction == EVirtualItem.Direction.Primary.ToStringCached())
                            continue;

                        upcastitems.Add(b as UAItem);
                    }
                    else
                    {
                        // A virtual item already marked Primary already has its reverse item.
                        if ((b as EVirtualItem).DataDirection == EVirtualItem.Direction.Primary)
                            continue;
                        var originaldestitem = (b as EVirtualItem).DestinationItem;
                        var inputitem = (b as EVirtualItem).InputItems.First() as EItem;
                        // Example: destination "Tag1" with alias "A" and first input "Src" with
                        // alias "B" give "bridging Tag1(A) to Src(B)".
                        var newname = "bridging " + originaldestitem?.GetOriginalName + "(" + originaldestitem?.Alias + ")";
                        newname = newname + " to " + inputitem?.GetOriginalName + "(" + inputitem?.Alias + ")";
                        // Alias is cleared before GetAlias so the value it receives carries no
                        // earlier alias.
                        originaldestitem.Alias = "";
                        originaldestitem.Alias = ServerCreator.GetAlias(originaldestitem);
                        // The reverse item reads from the original destination and gets the
                        // original first input as its last argument, swapping the two ends.
                        var createvirtualitem = new EVirtualItem(b.Parent, new List<Resource> { originaldestitem }, newname, b.Properties.DataType, null, null, inputitem);

                        // The matching store-and-forward item is looked up by identifier and
                        // marked Primary together with the forward item. The new reverse item
                        // becomes Secondary.
                        var k = ServerCreator.StoreandForwardLookup[b.GetItemIdentifier()];
                        var bidirectionalvirtualitem = ServerCreator.VirtualServer.FlatItems[k];
                        UAServerCreator.SetVirtualItemName(createvirtualitem, ServerCreator.UAServerType);
                        createvirtualitem.Properties.UpdateRate = b.Properties.UpdateRate;
                        (b as EVirtualItem).DataDirection = EVirtualItem.Direction.Primary;
                        bidirectionalvirtualitem.DataDirection = EVirtualItem.Direction.Primary;
                        createvirtualitem.DataDirection = EVirtualItem.Direction.Secondary;
                        bitemscurrent.Add(bidirectionalvirtualitem);
                        bitems.Add(createvirtualitem);
                    }
                }

                if (ServerManager.Connected == false)
                {
                    // New reverse items are added, the Primary counterparts are updated, then
                    // RefreshItemList swaps stale list instances.
                    AddBidirectionalItems(bitems);
                    ServerCreator.UpdateItems(bitemscurrent);
                    RefreshItemList();
                }
                else
                {
                    ServerManager.ChangeForwardItemDirection(upcastitems, EVirtualItem.Direction.Primary);
                }

            }
            else
            {
                // Removal mirrors creation: Primary UAItems are collected for the connected path.
                // For Primary virtual items, BiDirectionalItems maps to the reverse item's
                // identifier, which resolves through m_itemlookup and is queued for deletion.
                var items_all = new List<EItem> ();
                var items_trans = new List<UAItem>();
                foreach (var b in items)
                {
                    if (b is UAItem)
                    {
                        var iteminformation = GetItemInformation(b as UAItem);
                        if (iteminformation.Direction != EVirtualItem.Direction.Primary.ToStringCached())
                            continue;
                        items_trans.Add(b as UAItem);
                    }
                    else
                    {
                       
                        if (!((b as EVirtualItem).DataDirection == EVirtualItem.Direction.Primary))
                            continue;
                        
                        if (ServerCreator.BiDirectionalItems.TryGetValue(b.GetItemIdentifier(), out string newlookup))
                        {
                            items_all.Add(m_itemlookup[newlookup]);
                        }
                    }
                }

                if (ServerManager.Connected == false)
                {
                    Delete(items_all);
                }
                else
                    ServerManager.ChangeForwardItemDirection(items_trans, EVirtualItem.Direction.NA);
            }
        }

        /// <summary>
        /// Adds the given items to the configuration and list view, logging start and finish.
        /// Tunneled items are first converted to UA mimics.
        /// </summary>
        private void AddBidirectionalItems(List<EVirtualItem> virtualbidirectionalitems)
        {
            var ri = new ResourceInfo("N/A", "N/A")
            {
                Source = "General",
                Date = DateTime.Now,
                ErrorCode = 0,
                MessageLevel = ResourceInfo.Level.Information,
                Description = string.Format("Adding {0} items to the listview.", virtualbidirectionalitems.Count)
            };
            SendMessage(ri);
            GetPropertiesForItems(virtualbidirectionalitems);
            bool istunnelingitems = CheckIfTunneled(virtualbidirectionalitems);

            if (istunnelingitems)
                TransformItemsToUAMimic(virtualbidirectionalitems);
            for (int i = 0; i < virtualbidirectionalitems.Count; i++)
            {
                // CheckIfItemExists returns -1 for an item not yet present, and only such items
                // receive the defaults below.
                if (CheckIfItemExists(virtualbidirectionalitems[i]) != -1)
                    continue;
                {
                    // A rate below 1 becomes 1000, e.g. 0 becomes 1000.
                    if (virtualbidirectionalitems[i].Properties.UpdateRate < 1)
                    {
                        virtualbidirectionalitems[i].Properties.UpdateRate = 1000;
                    }

                    virtualbidirectionalitems[i].SetEnabled(true);

                    // If we fail to set the destination just set the bridge to paused
                    if (!virtualbidirectionalitems[i].IsBridge && virtualbidirectionalitems[i].DestinationItem == null)
                        virtualbidirectionalitems[i].SetPaused(true);

                    // A configured watchdog on any listed item pauses the new item, matching the
                    // add-trigger path that pauses everything.
                    if (m_virtualItemList.Any(ii => ii.Watchdog.Configured))
                        virtualbidirectionalitems[i].SetPaused(true);

                    virtualbidirectionalitems[i].Server = VirtualServer;
                }
            }
            // Offline, items go straight into ServerCreator. Connected, m_itemstocommit marks them
            // as pending commit instead.
            if (!ServerManager.Connected)
            {
                ServerCreator.AddItems(virtualbidirectionalitems);
            }
            else
            {
                m_itemstocommit = true;
            }
            AddListViewItems(virtualbidirectionalitems.Cast<EItem>().ToList());

            SetGui();


            ri = new ResourceInfo("N/A", "N/A")
            {
                Source = "General",
                Date = DateTime.Now,
                ErrorCode = 0,
                MessageLevel = ResourceInfo.Level.Information,
                Description = string.Format("Finished adding {0} items to the listview.", virtualbidirectionalitems.Count)
            };
            SendMessage(ri);

            // Auto-publish pushes the change live immediately when its checkbox is set.
            if (cb_Autopublish.Checked)
            {
                LivePublish();
            }
        }
        /// <summary>
        /// Replaces stale instances in m_virtualItemList and m_itemlookup with fresh ones from
        /// ServerCreator while keeping list positions. Identifiers not already in the lookup are
        /// ignored, so this updates entries but never adds any. Regular and forward items are
        /// handled alike.
        /// </summary>
        private void RefreshItemList()
        {
            var regularitems = ServerCreator.GetVirtualItems();
            foreach (var f in regularitems)
            {
                var id = f.GetItemIdentifier();
                if (m_itemlookup.ContainsKey(id))
                {
                    var index = m_virtualItemList.IndexOf(m_itemlookup[id]);
                    m_virtualItemList[index] = f;
                    m_itemlookup[id] = f;
                }
            }
            var forwarditems = ServerCreator.GetForwardVirtualItems();
            foreach (var f in forwarditems)
            {
                var id = f.GetItemIdentifier();
                if (m_itemlookup.ContainsKey(id))
                {
                    var index = m_virtualItemList.IndexOf(m_itemlookup[id]);
                    m_virtualItemList[index] = f;
                    m_itemlookup[id] = f;
                }
            }
        }

        /// <summary>
        /// Connected, ItemInformation for each selected UAItem is raised through TabPropertyUpdate
        /// as a SourceItemSubscription change. Offline, the selection is cast to EVirtualItem
        /// (throwing on other types) and its input items are raised instead.
        /// </summary>
        private void subscribeToInputsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            if (ServerManager.Connected)
            {
                var pi = new List<ItemInformation>();
                foreach (var i in items)
                {
                    var iteminfo = GetItemInformation(i as UAItem);

                    pi.Add(iteminfo);
                }
                TabPropertyUpdate?.Invoke(pi,
                        new System.ComponentModel.PropertyChangedEventArgs(BridgePropertyChangedEvents.SourceItemSubscription.ToString()));
            }
            else
            {
                var subscribeitems = new List<EItem>();
                var tunneleditems = ReturnInputItems(items.Cast<EVirtualItem>().ToList());
                subscribeitems.AddRange(tunneleditems);
                if (ServerType == UAServerCreator.ServerType.Proxy)
                {
                    // Proxy servers also subscribe to destination items. A UAItemMimic adds its
                    // wrapped ExpertItem as well as itself.
                    var filteredproxyitems = ReturnDestinationItems(items.Cast<EVirtualItem>().ToList(), false);
                    foreach (var ii in filteredproxyitems)
                    {
                        if (ii is UAItemMimic)
                            subscribeitems.Add((ii as UAItemMimic).ExpertItem);
                    }
                    subscribeitems.AddRange(filteredproxyitems);
                }

                TabPropertyUpdate?.Invoke(subscribeitems,
                        new System.ComponentModel.PropertyChangedEventArgs(BridgePropertyChangedEvents.SourceItemSubscription.ToString()));
            }

        }

        /// <summary>
        /// Empty selection returns early. The "Input" and "Output" arguments distinguish source
        /// polling from destination polling in the same call.
        /// </summary>
        private void pollsourceItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            if (items.Count == 0) return;
            var nodes = ServerManager.PollSourceItems(items.Cast<UAItem>().ToList(), "Input");
        }
        private void polldestinationItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = GetSelectedItems();
            if (items.Count == 0) return;
            var nodes = ServerManager.PollSourceItems(items.Cast<UAItem>().ToList(), "Output");
        }

        private void windowRefreshRateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var helptext = "Visual (screen) update rate in the window.  This setting enables users to reduce CPU usage incurred due to screen updates and only affects screen visual updates." + Environment.NewLine +
                "This setting is only visual and does not affect" + Environment.NewLine +
                "-    OPC server subscription (update) rates" + Environment.NewLine +
             "-    OPC Expert’s data capture rate (no effect on archiving, bridging, trending, etc)" + Environment.NewLine +
             "-    CPU usage when OPC Expert is" + Environment.NewLine +
             "         o    Minimized on the desktop (since there are no screen updates)" + Environment.NewLine;
            // The dialog is seeded with the current GUI timer interval, which changes only on OK.
            var form = new WindowsRefreshRate("Window Refresh Rate", helptext, t_GuiTimer.Interval);
            if (form.ShowDialog() == DialogResult.OK)
            {
                t_GuiTimer.Interval = form.Result;
            }
        }

        /// <summary>
        /// ServerCreator is reloaded before the store-and-forward dictionary is read, so the result
        /// comes from the reloaded state.
        /// </summary>
        public Dictionary<string, Resources.InterProcess.StoreAndForward> GetStoreAndForwards()
        {
            ServerCreator.ReLoadFromFile();
            return ServerCreator.GetStoreAndForwards();
        }
    }
}
