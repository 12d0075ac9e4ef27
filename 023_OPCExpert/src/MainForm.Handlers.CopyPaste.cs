/*
 * Implements the main form's clipboard, refresh and toolbar actions for servers and items shown in
 * the trees and real-time list views. Copying fills the shared _serverClipboard field with the
 * selected resources, and pasting reads it back, so a copy must run first. Pasted items are
 * rewritten as configuration CSV text for the destination computer and server, parsed back into
 * new resources, grouped by server and update rate, and subscribed on background workers. Pasted
 * servers are rebuilt from a ServerInfo for the target computer, and refresh or subscribe requests
 * hand a positional argument list to BackgroundThread_Work on a BackgroundWorker.
 * FindProperComputer maps a host name, MQTT address or UA URL to a known or newly added computer.
 */
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using Debugging;
using Expert_Server_Configuration;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using static Resources.InterProcess.ExpertConfiguration;
using static Resources.MQTT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using static Resources.InterProcess.Excelxml;

namespace OPCExpert
{
    partial class MainForm
    {
        #region Managed Realtime ListView - Subscribe To Item

        private void SubscribeItem(EItem item)
        {
            // The worker is created per call and is not stored, so several subscriptions can run
            // at the same time.
            BackgroundWorker _worker = new BackgroundWorker();
            _worker.DoWork += BackgroundThread_Work;
            _worker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
            // The argument list is positional: the method to perform, then the list of items, then
            // the update rate; BackgroundThread_Work receives it as the worker argument.
            List<object> lArguments = new List<object>();
            lArguments.Add(new MethodToPerform(Method.SubscribeItems));
            lArguments.Add(new List<EItem> { item });
            lArguments.Add(item.Properties.UpdateRate);

            _worker.RunWorkerAsync(lArguments);
        }

        #endregion

        #region Resoving Mouse Double Click Events

        private void ReconnectServer(object oServer, bool bZeroReconnectTime)
        {
            // Anything that is not an EServer is ignored.
            EServer tempServer = oServer as EServer;
            if(tempServer != null)
            {
                // Monitoring is stopped and the connection dropped before the state is set to
                // Reconnecting, so the reconnect starts from a disconnected server.
                tempServer.StopMonitoring();
                tempServer.Disconnect();
                tempServer.SetState(EServer.ServerState.Reconnecting);
                // The single argument is the reconnect delay: 0 when bZeroReconnectTime is true,
                // otherwise the server's own ReconnectTime.
                tempServer.StartReconnect(new Object[1] { (bZeroReconnectTime ? 0 : tempServer.ReconnectTime) });
            }
        }

        #endregion
        #region Reset Node
        /// <summary>
        /// Async wrapper method to fully resolve the specified TreeNode.
        /// </summary>
        /// <param name="node">The TreeNode to refresh.</param>
        private async System.Threading.Tasks.Task RefreshNodeAsync(TreeNode node)
        {
            // RefreshNode runs on a thread-pool thread and then marshals back to the UI thread
            // through Invoke, so the tree work itself still happens on the UI thread.
            await System.Threading.Tasks.Task.Run(() => RefreshNode(node));
        }

        /// <summary>
        /// Collapses the child nodes and browses the specified node again
        /// </summary>
        /// <param name="tnNode">The parent</param>
        private void RefreshNode(TreeNode tnNode)
        {
            // Calls from other threads re-enter this method on the UI thread with the same node,
            // and the rest runs only there.
            if (lvRealTimeItems.InvokeRequired)
            {
                delVoidTreeNode SetText = new delVoidTreeNode(RefreshNode);
                lvRealTimeItems.Invoke(SetText, new object[] { tnNode });
            }
            else
            {
                if (tnNode == null)
                    return;

                // Nodes whose tag CheckForRightClickTreeNode accepts are not refreshed and produce
                // no message.
                if (CheckForRightClickTreeNode(tnNode.Tag))
                {
                    return;
                }

                Resource parentResource = tnNode.Tag as Resource;
                ResourceInfo info = new ResourceInfo("N/A", "N/A");
                info.Source = "OPC Expert";
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;

                // The computer name in the message depends on the resource type: a computer node
                // uses the node text, and servers, branches and items use their owning computer's
                // friendly name; any other tag gives "N/A".
                if (parentResource is EServer)
                    info.ComputerName = (parentResource as EServer).Computer.UserFriendlyName;
                else if (parentResource is EComputer)
                    info.ComputerName = tnNode.Text;
                else if (parentResource is EBranch)
                    info.ComputerName = (parentResource as EBranch).Server.Computer.UserFriendlyName;
                else if (parentResource is EItem)
                    info.ComputerName = (parentResource as EItem).Server.Computer.UserFriendlyName;
                else
                    info.ComputerName = "N/A";

                info.Description = "Refreshing " + tnNode.Text + ".";
                info.Date = DateTime.Now;

                ResourceQueue refreshQueue = new ResourceQueue();
                refreshQueue.Enqueue(info);
                SendMessageToListView(refreshQueue);

                // Children are collapsed before the Browse worker starts, so the node is browsed
                // again from a collapsed state.
                ResetNode(tnNode);
                BackgroundWorker _worker = new BackgroundWorker();
                _worker.DoWork += BackgroundThread_Work;
                _worker.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                List<object> lArguments = new List<object>();
                // Same positional argument convention as SubscribeItem: method first, then the
                // node to browse.
                lArguments.Add(new MethodToPerform(Method.Browse));
                lArguments.Add(tnNode);
                _worker.RunWorkerAsync(lArguments);
            }
        }

        private void ResetNode(TreeNode Node)
        {
            // Only direct children are collapsed; deeper descendants keep their own expanded
            // state.
            if (Node.FirstNode != null)
            {
                foreach (TreeNode tNodeChild in Node.Nodes)
                {
                    tNodeChild.Collapse();
                }
            }
        }

        /// <summary>
        /// Collects descendants depth-first, adding each node after its own children; the starting
        /// node itself is not added. Example: A with child B, whose child is C, gives [C, B]. A tag
        /// that is not a Resource adds null.
        /// </summary>
        private void GrabAllChildNodes(TreeNode tnNode, ref List<Resource> lItems)
        {
            foreach (TreeNode tn in tnNode.Nodes)
            {
                if (tn.FirstNode != null)
                    GrabAllChildNodes(tn, ref lItems);

                lItems.Add(tn.Tag as Resource);
            }
        }
        #endregion

        #region TVOpcE Drag/Drop/Copy/Paste Events

        #region RealTimeItems

        private void ExportItemInformation_Click(object sender, EventArgs e)
        {
            List<EItem> items = new List<EItem>();
            // Selected indices of the real-time list view index directly into the item list that
            // m_Listviews holds for that view.
            foreach (int index in lvRealTimeItems.SelectedIndices)
                items.Add(m_Listviews[lvRealTimeItems][index]);

            var ExportXML = new ExportItemInfo();
            ExportXML._Items = items;
            // The export dialog is modal, so this handler returns only after it is closed.
            ExportXML.ShowDialog();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menus are hidden only after the clipboard has been set, which closes the copy
            // submenu and the right-click menu together.
            DataObject data = CreateDataTransferObject(lvRealTimeItems, false);
            Clipboard.SetDataObject(data);
            TSMI_Copy.HideDropDown();
            cmsRightClick.Hide();
        }

        private void copyConfigToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // isConfig true puts the configuration form of the selected items on the clipboard,
            // unlike the plain copy above.
            DataObject data = CreateDataTransferObject(lvRealTimeItems, isConfig: true);
            Clipboard.SetDataObject(data);
        }

        private void CopyCSVToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataObject data = CreateDataTransferObject(lvRealTimeItems, isConfig: true);

            var items = new List<EItem>();
            var clipboardContent = new StringBuilder();
            try
            {
                // The item list is stored under its type name as the format key; if it can't be
                // read, an error is reported and nothing goes to the clipboard.
                items = (List<EItem>)data.GetData(typeof(List<EItem>).ToString());
            }
            catch (Exception Ex)
            {
                CheckWindowsException(Ex, "OPC Expert error 12100599 - OPC Expert failed to perform drag drop function", false);
                return;
            }
            // These eight columns define both the header line and the field order of every item
            // line.
            var columns = new List<ExcelColumns.Column> { ExcelColumns.Column.SourceComputer, ExcelColumns.Column.SourceProgID, ExcelColumns.Column.SourceItemID, ExcelColumns.Column.SourceItemName, ExcelColumns.Column.Value, ExcelColumns.Column.Timestamp, ExcelColumns.Column.Quality, ExcelColumns.Column.SourceServerType };

            foreach (ExcelColumns.Column column in columns)
            {
                // Each header is followed by a comma, so the last one has to be trimmed below.
                clipboardContent.Append(column.ToFriendlyString() + ",");
            }
            //remove last comma
            clipboardContent.Remove(clipboardContent.Length - 1, 1);
            // Layout: one header line, then one line per item from GetCSV with the same columns.
            // Two items give three lines.
            clipboardContent.AppendLine();
            foreach (EItem item in items)
            {
                clipboardContent.AppendLine(item.GetCSV(columns));
            }
            // Only plain text goes to the clipboard here, not the data object.
            Clipboard.SetText(clipboardContent.ToString());
        }

        /// <summary>
        /// The selection is put into the in-process _serverClipboard that the paste handler reads,
        /// not the Windows clipboard.
        /// </summary>
        private void CopyServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Clear previous results
            _serverClipboard = new List<Resource>();
            TreeView tempLeftRightTreeView;
            // The tooltip is placed at the cursor position, in form coordinates.
            Point pToolTipLocation = this.PointToClient(Cursor.Position);

            // When an item list view had focus, every list view that is in use adds its selected
            // items, so a copy can span several views.
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (var lvType in m_Listviews)
                {
                    if (IsListInUse(lvType.Key))
                    {
                        foreach (int selectedIndex in lvType.Key.SelectedIndices)
                        {
                            _serverClipboard.Add(m_Listviews[lvType.Key][selectedIndex]);
                        }
                    }
                }

                ResourceInfo _info = new ResourceInfo("N/A", "N/A");
                _info.Source = "OPC Expert";
                _info.MessageLevel = ResourceInfo.Level.Information;
                _info.Description = string.Format("Sucesfully copied {0} item(s)", _serverClipboard.Count());
                SendMessageToListView(_info);
                LogTrace.WriteInfo(string.Format("Copied {0} item(s)", _serverClipboard.Count()));
                // With more than one item the tooltip shows the count, otherwise the first item's
                // name.
                if (_serverClipboard.Count() > 1)
                    SetToolTip(_serverClipboard.Count().ToString() + " items were copied", pToolTipLocation.X, pToolTipLocation.Y, 1000);
                else
                    SetToolTip(_serverClipboard[0].UserFriendlyName + " was copied", pToolTipLocation.X, pToolTipLocation.Y, 1000);

                // The tree branch below runs only when the focus was not on an item list view.
                return;
            }
            // Any focus other than the right tree uses the left tree.
            if (LastFocused == eFocused.RightTree)
                tempLeftRightTreeView = tvRightTree;
            else
                tempLeftRightTreeView = tvLeftTree;
            //get the server that was copied, either way we wont need to worry about calculations
            if (tempLeftRightTreeView.SelectedNode.Tag is EServer)
            {
                // Only a server or an item tag is copied from a tree; other tags leave the
                // clipboard empty.
                _serverClipboard.Add(tempLeftRightTreeView.SelectedNode.Tag as EServer);
            }
            if (tempLeftRightTreeView.SelectedNode.Tag is EItem)
            {
                _serverClipboard.Add(tempLeftRightTreeView.SelectedNode.Tag as EItem);
            }

            ResourceInfo info = new ResourceInfo("N/A", "N/A");
            info.Source = "OPC Expert";
            info.MessageLevel = ResourceInfo.Level.Information;
            // The message and tooltip use the first clipboard entry, which is the single resource
            // copied from the tree.
            info.Description = "Sucesfully copied " + _serverClipboard[0].UserFriendlyName;
            SendMessageToListView(info);
            LogTrace.WriteInfo("Copied 1 item");
            SetToolTip(_serverClipboard[0].UserFriendlyName + " was copied", pToolTipLocation.X, pToolTipLocation.Y, 1000);
        }

        private void PasteServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Resource destination;

            //Figure out where (what computer) to paste the items to, and try that first
            TreeView tempTreeViewLeftRight;
            // Focus decides which tree's selected node is the paste target, as in the copy
            // handler.
            if (LastFocused == eFocused.RightTree)
                tempTreeViewLeftRight = tvRightTree;
            else
                tempTreeViewLeftRight = tvLeftTree;
            // A server node makes that server the destination; any other node is read as a
            // computer.
            if (tempTreeViewLeftRight.SelectedNode.Tag is EServer)
                destination = tempTreeViewLeftRight.SelectedNode.Tag as EServer;
            else
                destination = tempTreeViewLeftRight.SelectedNode.Tag as EComputer;
            // A server can be pasted only onto a computer node; onto a server node the handler
            // returns without pasting.
            if (_serverClipboard[0] is EServer)
            {
                if (destination is EComputer)
                    PasteServer(_serverClipboard[0] as EServer, destination as EComputer);
                else return;
            }
            // Whether items are pasted is decided by the first clipboard entry alone.
            if (_serverClipboard[0] is EItem)
            {
                // Several items are pasted on a background thread behind a marquee progress bar; a
                // single item is pasted directly on the UI thread with no progress bar.
                if (_serverClipboard.Count() > 1)
                {
                    CustomProgressBar openThreadProgressBar = new CustomProgressBar();
                    openThreadProgressBar.StopVisible(false);
                    openThreadProgressBar.CancelVisible(false);
                    // The progress bar is placed at the centre of the main form.
                    openThreadProgressBar.SetLocation(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
                    openThreadProgressBar.Text = "Copying " + _serverClipboard.Count().ToString() + " items... ";
                    openThreadProgressBar.StatusText = "Creating all saved connections...";
                    openThreadProgressBar.SetStyle(ProgressBarStyle.Marquee);

                    // The items are copied into a new list for the thread, so a later copy that
                    // replaces _serverClipboard does not change what this thread pastes.
                    List<EItem> transfer = new List<EItem>();
                    foreach (EItem e2 in _serverClipboard)
                        transfer.Add(e2);
                    if (tempTreeViewLeftRight.SelectedNode.Tag is EServer)
                    {
                        // For a server target, the destination computer is that server's computer.
                        Thread TaskThreadPara = new Thread(() => PasteItems(transfer, (destination as EServer).Computer, destination as EServer, openThreadProgressBar));
                        TaskThreadPara.IsBackground = true;
                        TaskThreadPara.Start();
                    }
                    else
                    {
                        Thread TaskThreadPara = new Thread(() => PasteItems(transfer, destination as EComputer, null, openThreadProgressBar));
                        TaskThreadPara.IsBackground = true;
                        TaskThreadPara.Start();
                    }
                }
                else
                {
                    if (destination is EServer)
                    {
                        PasteItems(_serverClipboard[0] as EItem, (destination as EServer).Computer, destination as EServer);
                    }
                    else
                        PasteItems(_serverClipboard[0] as EItem, destination as EComputer);
                }
            }
        }

        /// <summary>
        /// Attempts to paste a single or list of item(s) to a destination computer AND destination server.
        /// </summary>
        /// <param name="pasteItem">The item to paste</param>
        /// <param name="selectedCom">The destination computer</param>
        /// <param name="selectedServer">The destination server</param>
        private void PasteItems(EItem pasteItem, EComputer selectedCom, EServer selectedServer = null)
        {
            // Wraps a single item in a list so both paste paths share the list overload.
            List<EItem> pasteItems = new List<EItem> { pasteItem };
            PasteItems(pasteItems, selectedCom, selectedServer);
        }

        /// <summary>
        /// Attempts to paste a single or list of item(s) to a destination computer AND destination server.
        /// </summary>
        /// <param name="pasteItem">The items to paste</param>
        /// <param name="selectedCom">The destination computer</param>
        /// <param name="selectedServer">The destination server</param>
        private void PasteItems(List<EItem> pasteItems, EComputer selectedCom, EServer selectedServer = null, CustomProgressBar openThreadProgressBar = null)
        {
            // Items are pasted by writing each one as a configuration CSV line, editing its
            // computer and server names as text, and parsing the lines back into new resources.
            List<string> configurationStrings = new List<string>();
            List<Resource> transformedResources = new List<Resource>();
            EComputer localComputer = m_localcomputer;
            ENetwork network = m_entirenetwork;

            //reconfigure the item's underlining server and computer.
            if (selectedServer != null)
            {
                foreach (EItem resource in pasteItems)
                {
                    // The replacements go in order: the source computer's original name and this
                    // machine's name become the destination name; the ProgID and the braced AppID
                    // ("B" format) are swapped for the target server's; the " (This Computer)"
                    // suffix is removed. Since this is plain text replacement, any other matching
                    // substring in the line changes too.
                    configurationStrings.Add(resource.GetCSV(ExcelColumns.RegularItemColumnsDefaultSaveConfig).Replace(resource.Server.Computer.GetOriginalName, selectedCom.UserFriendlyName).Replace(SystemInformation.ComputerName, selectedCom.UserFriendlyName).Replace(resource.Server.ProgID, selectedServer.ProgID).Replace(resource.Server.AppID.ToString("B"), selectedServer.AppID.ToString("B")).Replace(" (This Computer)", "")); //bad form but look out for _ in computer names
                }
            }
            else
            {
                // Without a target server only the computer names are replaced, so the item keeps
                // its original server identity on the new computer.
                foreach (EItem resource in pasteItems)
                    configurationStrings.Add(resource.GetCSV(ExcelColumns.RegularItemColumnsDefaultSaveConfig).Replace(resource.Server.Computer.GetOriginalName, selectedCom.UserFriendlyName).Replace(SystemInformation.ComputerName, selectedCom.UserFriendlyName));
            }

            LogTrace.WriteImportantInfo(string.Format("Pasting {0} item(s) to {1}", pasteItems.Count(), selectedCom.UserFriendlyName));
            //regurgiate the item
            try
            {
                // Progress bar errors are only logged, so a failing progress display never stops
                // the paste.
                if (openThreadProgressBar != null)
                    openThreadProgressBar.SetLabel("Reconfiguring copied items...");
            }
            catch (Exception ex)
            {
                LogTrace.WriteInfo("21102610 " + ex.Message);
            }

            try
            {
                // ParseCSVStringList may return servers, virtual servers and items, so the result
                // is handled by type below.
                transformedResources = Resources.InterProcess.Excelxml.ParseCSVStringList(configurationStrings, network, localComputer);
            }
            catch (Exception ex)
            {
                string descriptionType = string.Format(ex.Message);
                ResourceInfo problemI = new ResourceInfo("N/A", "N/A");
                problemI.Source = "OPC Expert";
                problemI.MessageLevel = ResourceInfo.Level.Error;
                problemI.Description = descriptionType;
                problemI.ErrorCode = 0x80000009;
                SendMessageToListView(problemI);
                LogTrace.WriteError("23071204 - " + ex.Message);
                // On a parse error nothing is added: the error goes to the message list, the
                // progress bar closes, and the method returns.
                openThreadProgressBar?.Close();
                return;
            }

            int nItemsToBrowse = 0;
            // Items are grouped as server, then update rate, then item identifier. Example: items
            // a and b at 1000 ms and c at -1 with a subscription rate of 500 on server S give S:
            // {1000: {a, b}, 500: {c}}.
            Dictionary<EServer, Dictionary<int, Dictionary<string, EItem>>> toSubscribeAndAdd = new Dictionary<EServer, Dictionary<int, Dictionary<string, EItem>>>();

            try
            {
                if (openThreadProgressBar != null)
                    openThreadProgressBar.SetLabel("Displying copied items...");
            }
            catch (Exception ex)
            {
                LogTrace.WriteInfo("21102610 " + ex.Message);
            }

            LogTrace.WriteInfo("Setting up new copied items");
            //due to the recursive calls, this loop may have to add more or less items to the list 
            foreach (Resource resource in transformedResources)
            {
                //the recursive calls mean any EServer and items that come to this part are not virtual (they will be added individually)
                if (!(resource is EVirtualItem || resource is EVirtualServer))
                {
                    // Ordinary resources get a resource entry and a tree node here; virtual
                    // servers and virtual items are handled by their own branches.
                    AddResourceNode(resource);
                    AddTreeNode(resource);
                }
                if (resource is EVirtualServer VServerToAdd)
                {
                    foreach (EServer ConfiguredServer in VServerToAdd.Servers)
                    {
                        // AddResourceNode's result decides whether a tree node is added, so a
                        // computer or server that is already present gets no second tree node.
                        if (AddResourceNode(ConfiguredServer.Computer))
                        {
                            AddTreeNode(ConfiguredServer.Computer);
                        }
                        if (AddResourceNode(ConfiguredServer))
                        {
                            AddTreeNode(ConfiguredServer);
                        }
                        // Each configured server reconnects with zero delay, and then its options
                        // are set up.
                        ConfiguredServer.StartReconnect(new object[] { 0 });
                        SetupOptions(ConfiguredServer);
                    }

                }

                //add the item to a new queue to start subscribing based on an updaterate
                if (resource is EItem perItem)
                {
                    nItemsToBrowse++;
                    // The server key is added before the duplicate calculation check, so a skipped
                    // calculation can leave an empty entry for its server.
                    if (!toSubscribeAndAdd.ContainsKey(perItem.Server))
                    {
                        toSubscribeAndAdd.Add(perItem.Server, new Dictionary<int, Dictionary<string, EItem>>());
                    }

                    //calculation item
                    if (resource is EVirtualItem EV)
                    {
                        // A calculation already shown in the list views is skipped and is neither
                        // subscribed nor added again.
                        if (isCalculationAlreadyInListViews(EV.UserFriendlyName, EV.InputItems, EV.DestinationItem, EV.OriginalExpression, false))
                        {
                            continue;
                        }
                    }
                    //EItem (can still have item calc properties)
                    //default updaterate is -1
                    //if the config has a default updaterate, it'll be there, otherwise we'll use the default update rate here.
                    if (perItem.Properties.UpdateRate == -1)
                    {
                        // -1 means no rate was configured, so the current default subscription
                        // rate is used and stored on the item.
                        perItem.Properties.UpdateRate = Options.SubscriptionRate;
                    }
                    string perItemId = perItem.GetItemIdentifier();
                    if (!toSubscribeAndAdd[perItem.Server].ContainsKey(perItem.Properties.UpdateRate))
                    {
                        toSubscribeAndAdd[perItem.Server].Add(perItem.Properties.UpdateRate, new Dictionary<string, EItem>());
                    }
                    if(toSubscribeAndAdd[perItem.Server].TryGetValue(perItem.Properties.UpdateRate, out Dictionary<string, EItem> itemIdentifierKvp))
                    {
                        // A second item with the same identifier on the same server and rate is
                        // dropped; only the first one is subscribed.
                        if (itemIdentifierKvp.ContainsKey(perItemId))
                        {
                            //item id is a duplicate
                        }
                        else
                        {
                            toSubscribeAndAdd[perItem.Server][perItem.Properties.UpdateRate].Add(perItemId, perItem);
                        }
                    }
                }
            }

            LogTrace.WriteInfo("Subscribing copied items");

            // The progress bar closes before subscribing starts; the subscription workers report
            // nothing to it.
            if (openThreadProgressBar != null)
                openThreadProgressBar.Close();

            foreach (var serverAndQueue in toSubscribeAndAdd)
            {
                foreach (var updateRateKvp in serverAndQueue.Value)
                {
                    int iUpdateRate = updateRateKvp.Key;

                    // The server is ensured in the resource list for every rate group before its
                    // items are subscribed.
                    AddResourceNode(serverAndQueue.Key);

                    List<EItem> listEItems = new List<EItem>();
                    foreach (EItem eachItem in updateRateKvp.Value.Values.ToList())
                    {
                        // Inactive items go in with the ManualPoll state instead of being left
                        // out.
                        if (!eachItem.Active)
                            eachItem.State = EItem.ItemState.ManualPoll;
                        listEItems.Add(eachItem);
                    }

                    // Each server and rate group gets its own worker. iUpdateRate is declared
                    // inside the loop, so each lambda captures its own copy and is passed by
                    // reference.
                    BackgroundWorker _bThreadUIUpdate = new BackgroundWorker();
                    _bThreadUIUpdate.DoWork += (sender, args) =>
                    {
                        SubscribeItemsAndAddToListView(listEItems, ref iUpdateRate, false);
                    };
                    _bThreadUIUpdate.RunWorkerAsync();
                }

            }

            //startmonitoring
            foreach (var serverAndQueue in toSubscribeAndAdd)
            {
                // This pass runs right after the workers above are started and does not wait for
                // them.
                foreach (var updateRateKvp in serverAndQueue.Value)
                {
                    int iUpdateRate = updateRateKvp.Key;

                    List<EItem> listController = updateRateKvp.Value.Values.ToList();
                    // Only active items are passed to the subscription manager.
                    listController.RemoveAll(x => x.Active == false);

                    //the default expert behavior is to reenable the items based off the update rate. 
                    //However, if EnableOnAdd is specifically set to true (by the configuration), 
                    //then we'll reenable it
                    //this assumes the others items with the same update rate are already subscribed and working...
                    bool bEnableOnAdd = false;
                    // One item with EnableOnAdd set is enough to start the whole group.
                    foreach (EItem item in updateRateKvp.Value.Values.ToList())
                        if (item.EnableOnAdd)
                        {
                            bEnableOnAdd = true;
                            break;
                        }
                    if (bEnableOnAdd)
                    {
                        AddResourceNode(serverAndQueue.Key);
                        // The start sequence flag is set and the items are added to the
                        // subscription manager before the zero-delay reconnect, which starts the
                        // group on the server.
                        serverAndQueue.Key.RunStartSequence = true;
                        serverAndQueue.Key.SubscriptionManager.AddItems(iUpdateRate, listController);
                    
                        serverAndQueue.Key.StartReconnect(new object[] { 0 });

                    }
                }
            }
            
            //output the results
            ResourceInfo informationI = new ResourceInfo("N/A", "N/A");
            informationI.Source = "OPC Expert";
            informationI.MessageLevel = ResourceInfo.Level.Information;
            // The reported count is the number of items asked for, not the number parsed or
            // subscribed after duplicates and existing calculations are skipped.
            informationI.Description = string.Format("Sucesfully pasted {0} item(s) to {1}", pasteItems.Count(), selectedCom.UserFriendlyName);
            SendMessageToListView(informationI);
            LogTrace.WriteImportantInfo(string.Format("Sucesfully pasted {0} item(s) to {1}", pasteItems.Count(), selectedCom.UserFriendlyName));
        }

        /// <summary>
        /// Takes a copied server, running through multiple filter/replacements and adds it to the destinations computer
        /// </summary>
        /// <param name="serverCopy">The copied server</param>
        /// <param name="selectedCom">The destination computer</param>
        private void PasteServer(EServer serverCopy, EComputer selectedCom)
        {
            // The server is not moved: a ServerInfo is built with computer names rewritten for the
            // destination, and a new server of the same kind is created from it.
            ServerInfo serverInfo = new ServerInfo();
            //filter the description from the copied server for any computer names
            // A CSV server has no description.
            serverInfo.Description = FilterComputerName(serverCopy.Description ?? "", serverCopy.Computer, selectedCom);
            serverInfo.ProgID = FilterComputerName(serverCopy.ProgID, serverCopy.Computer, selectedCom);

            // The braced AppID is the default identifier; Xi, UA and REST API servers replace it
            // with their URL below.
            serverInfo.GUID = serverCopy.AppID.ToString("B");

            //figure out what type of server the copied server is so we can create the correct address space server
            if (serverCopy is OPCServer)
                serverInfo.Type = ServerType.DA;
            else if (serverCopy is AEServer)
                serverInfo.Type = ServerType.AE;
            else if (serverCopy is XiServer)
            {
                serverInfo.Type = ServerType.Xi;
                // The Xi URL is copied unchanged, unlike the UA and REST API URLs, which are
                // filtered for computer names.
                serverInfo.GUID = serverCopy.Url;
            }
            else if (serverCopy is HDAServer)
                serverInfo.Type = ServerType.HDA;
            else if (serverCopy is UAServer)
            {
                serverInfo.Type = ServerType.UA;
                serverInfo.GUID = FilterComputerName(serverCopy.Url, serverCopy.Computer, selectedCom);
            }
            else if (serverCopy is MqttServerSubscriber)
                serverInfo.Type = ServerType.MQTTSubscriber;
            else if (serverCopy is RestApiServer)
            {
                serverInfo.Type = ServerType.RestAPI;
                serverInfo.GUID = FilterComputerName(serverCopy.Url, serverCopy.Computer, selectedCom);
            }
            else if (serverCopy is CSVBundleServer)
                serverInfo.Type = ServerType.CSV;
            else
            {
                LogTrace.WriteError("Unknown or unsuported server type was trying to get pasted");
                // Unrecognised server types are logged and nothing is created.
                return;
            }
            LogTrace.WriteImportantInfo("Attempting to copy " + serverCopy.UserFriendlyName + " to " + selectedCom.UserFriendlyName);


            //select the destination computer so we can see it in action!
            if (LastFocused == eFocused.RightTree)
                tvRightTree.SelectedNode.EnsureVisible();
            else
                tvLeftTree.SelectedNode.EnsureVisible();

            // A CSV server keeps the copied one's mode (a browsed archive is a playback server).
            Resources.Drivers.Mode? csvmode = (serverCopy as CSVBundleServer)?.Settings.Mode;
            // The CSV mode is read from the original before serverCopy is replaced by the new
            // server; the mode has a value only when the original was a CSV server, and only then
            // is the created server a CSV server.
            serverCopy = CreateServerFromServerInfo(selectedCom, serverInfo);
            if (serverCopy is CSVBundleServer csv) csv.Settings.Mode = csvmode.Value;

            serverCopy.DiscoverySource = EServer.ServerDiscoveryType.ManualAdd;
            // Servers are matched by GetIdentifier; if the destination computer already has one,
            // the user is warned and nothing is added.
            if (selectedCom.Servers.Where(s => s.GetIdentifier().Equals(serverCopy.GetIdentifier())).Any())
            {
                CustomMessageBox.CustomShowDialog(serverCopy.UserFriendlyName + " was already discovered on " + selectedCom.UserFriendlyName, "OPC Expert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            //create the server
            else
            {
                ManuallyAddServer(selectedCom, serverCopy);

                ResourceInfo info = new ResourceInfo("N/A", selectedCom.UserFriendlyName);
                info.Source = "OPC Expert";
                info.MessageLevel = ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;
                // The message names the destination by its left-tree node text from the computer's
                // Nodes tag.
                info.Description = "Added " + serverCopy.UserFriendlyName + " to " + (selectedCom.Tag as Nodes).tnLeftTree.Text;
                ResourceQueue messageQueue = new ResourceQueue();
                messageQueue.Enqueue(info);
                SendMessageToListView(messageQueue);
                LogTrace.WriteImportantInfo("Copied " + serverCopy.UserFriendlyName + " to " + selectedCom.UserFriendlyName);
            }
        }

        private string FilterComputerName(string input, EComputer orginalComputer, EComputer replacementComputer)
        {
            string ReplaceValue = replacementComputer.BrowsePath.ToLower();

            input = Regex.Replace(input, orginalComputer.BrowsePath, ReplaceValue, RegexOptions.IgnoreCase);
            // Only the original computer's first IP address is replaced; the others are left in
            // the text.
            if (orginalComputer.IPAddresses.Count() > 0)
                input = Regex.Replace(input, orginalComputer.IPAddresses[0].ToString(), ReplaceValue, RegexOptions.IgnoreCase);

            //only a few of these checks are really necessary. 
            input = Regex.Replace(input, "127.0.0.1", ReplaceValue, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "localhost", ReplaceValue, RegexOptions.IgnoreCase);

            return input;
        }
        private void lvSubscribedItems_DragLeave(object sender, EventArgs e)
        {
        }
        #endregion
        #endregion

        #region TSW_BTN_???
        private void TSB_Save_Click(object sender, EventArgs e)
        {
            // A known save path is written directly; otherwise the Save As handler is used.
            if (bSaveFileAvailable)
            {
                SaveFile(sFullSaveFilePath);
            }
            else
                saveAsToolStripMenuItem_Click(sender, e);
        }

        private void TSB_Stop_Click(object sender, EventArgs e)
        {
            // A TreeView sender decides the side; otherwise the last focused tree does, and any
            // focus other than the left tree means the right tree.
            TreeView tempTreeView = sender as TreeView; //so this if we set state of the left/right by left/right side
            if (tempTreeView == null)
            {
                if (LastFocused == eFocused.LeftTree)
                    tempTreeView = tvLeftTree;
                else
                    tempTreeView = tvRightTree;
            }
            EComputer Comp = tempTreeView.SelectedNode.Tag as EComputer;
            // Stopping runs on a background thread so the UI stays responsive; background threads
            // do not keep the process alive on exit.
            Thread ExportTaskThreadPara = new Thread(() => StopMonitoringComputer(Comp));
            ExportTaskThreadPara.IsBackground = true;
            ExportTaskThreadPara.Start();
        }
        #endregion
        #region Couple other Events
        private void lvMessages_DragOver(object sender, DragEventArgs e)
        {
            // Drops onto the message list are refused, and the cursor shows that.
            this.Cursor = Cursors.No;
            e.Effect = DragDropEffects.None;
        }
        #endregion

        /// <summary>
        /// Resolves the computer named in sInput, starting from the local computer. If the name
        /// matches neither the local BrowsePath nor the local computer's first IP address, it looks
        /// up a known computer and otherwise creates one. The local computer must have at least one
        /// IP address.
        /// </summary>
        public EComputer FindProperComputer(string sInput, bool bMQTT, bool UASplit = false)
        {
            EComputer computerToFind = m_localcomputer;
            string sComputerName = "";

            //first normalize multiple inputs
            //there are more ways local ways...
            if (UASplit)
            {
                if (sInput.Contains("//"))
                {
                    string[] split = sInput.Split("//".ToCharArray());
                    string[] split2 = split[2].Split(':');
                    sComputerName = split2[0];
                }
                else
                {
                    // Without "//", the text after the first ':' is the host, with slashes trimmed
                    // from both ends: "opc.tcp:/host/" gives "host".
                    string[] split = sInput.Split(":".ToCharArray());
                    sComputerName = split[1].Trim('/');
                }
            }
            else if (bMQTT)
            {
                // An MQTT address keeps only the part before the first ':', so "broker:1883" gives
                // "broker".
                string[] split = sInput.Split(":".ToCharArray());
                sComputerName = split[0];
            }
            else
            {
                sComputerName = sInput;
            }

            // All comparisons ignore case by comparing upper-case forms.
            if (sComputerName.ToUpper() != computerToFind.BrowsePath.ToUpper())
            {
                if (sComputerName.ToUpper() != computerToFind.IPAddresses[0].ToString().ToUpper())
                {
                    // Known computers are matched by BrowsePath only, not by IP address.
                    if (m_ResourceList.Exists(t => t is EComputer && t.BrowsePath.ToUpper() == sComputerName.ToUpper()))
                    {
                        computerToFind = m_ResourceList.First(t => t is EComputer && t.BrowsePath.ToUpper() == sComputerName.ToUpper()) as EComputer;
                    }
                    else
                    {
                        EComputer resCom = new EComputer(m_entirenetwork, sComputerName);
                        // A new computer that turns out to be local maps back to m_localcomputer,
                        // so the local machine is never added twice.
                        if (resCom.IsLocal)
                        {
                            computerToFind = m_localcomputer;
                        }
                        else
                        {
                            // A new remote computer is added to the network, the resource list and
                            // the tree before it is returned.
                            m_entirenetwork.Computers.Add(resCom);
                            AddResourceNode(resCom);
                            AddTreeNode(resCom);
                            computerToFind = resCom;
                        }
                    }
                }
            }
            return computerToFind;
        }
    }
}
