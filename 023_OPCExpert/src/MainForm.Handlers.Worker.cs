/*
 * Toolbar actions and the background-worker dispatcher of the main form. The Change Max Age and
 * Write buttons gather the selected EItems from whichever control last had focus, then open a
 * max-age dialog on a new thread or a write window. BackgroundThread_Work takes a List<object>
 * whose first element is a MethodToPerform and whose other elements depend on the method. It sets
 * that list as e.Result and appends its results to it, and uses goto case to continue from
 * ConnectToServer into Browse and from ChangeUpdateRate into SubscribeItems. Browsing a computer
 * goes through CheckForMoreBrowseTypes, which sets the shared BrowseCount and starts one
 * BrowseSpecific worker per enabled type, and each worker counts it down. Other state shared
 * across calls is m_Listviews, WriteWindowsOpen and _CSVItemBuffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using Debugging;
using Opc.Ua;
using Resources;
using Resources.Extensions;
using Resources.Modals;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Method to call when the Change Max Age button is called.
        /// </summary>
        /// <param name="sender">The object sending the call.</param>
        /// <param name="e">The event object for the method call.</param>
        private void TSB_ChangeMaxAge_Click(object sender, EventArgs e)
        {
            // Items come from whichever control LastFocused names: every selected row of each list
            // view for which IsListInUse is true, or only the Tag of the selected node in the left
            // or right tree.
            List<EItem> LItems = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<System.Windows.Forms.ListView, List<EItem>> lv in m_Listviews)
                {
                    if (IsListInUse(lv.Key))
                    {
                        foreach (int index in lv.Key.SelectedIndices)
                        {
                            // Rows are looked up by their SelectedIndices position in the list
                            // stored for that ListView, so the stored list must stay in the same
                            // order as the ListView rows.
                            LItems.Add(m_Listviews[lv.Key][index]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                LItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                LItems.Add(tvRightTree.SelectedNode.Tag as EItem);

            // The dialog runs on a new thread, so the click handler returns at once. IsBackground
            // means this thread does not keep the process running on exit.
            Thread thread = new Thread(new ThreadStart(() => { ChangeMaxAge(LItems); }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Method to perform the change max age action based on whether it is for multiple items, or a single item is selected.
        /// </summary>
        /// <param name="Items">The list of items that are selected.</param>
        private void ChangeMaxAge(List<EItem> Items)
        {
            // The dialog's check state is taken from the first item only. It is false when that
            // item's MaxAge is not Set or equals TimeSpan.MaxValue, and true otherwise. An empty
            // selection returns before any dialog opens.
            bool Checked = true;
            if (Items.Count() > 0)
            {
                if (!Items[0].MaxAge.Set || Items[0].MaxAge.MaxAge == TimeSpan.MaxValue)
                    Checked = false;
            }
            else
                return;

            MaxAgeForm MaxAge;
            // With exactly one item the dialog also gets that item's friendly name. With several
            // items, the first item's age is the starting value for all of them. The configured
            // MaximumAge option is passed in both cases.
            if (Items.Count == 1)
                MaxAge = new MaxAgeForm(Items[0].MaxAge.MaxAge, Resources.InterProcess.ExpertConfiguration.Options.MaximumAge, Checked, Items[0].UserFriendlyName);
            else
                MaxAge = new MaxAgeForm(Items[0].MaxAge.MaxAge, Resources.InterProcess.ExpertConfiguration.Options.MaximumAge, Checked);

            // Cancel leaves every item unchanged. OK gives each item its own new MaxAgeSet built
            // from the same Set flag and ReturnAge.
            if (MaxAge.ShowDialog() == DialogResult.OK)
            {
                foreach (EItem itemtomod in Items)
                {
                    itemtomod.SetMaxAge(new EItem.MaxAgeSet(MaxAge.Set, MaxAge.ReturnAge));
                }
            }
        }

        /// <summary>
        /// Mehtod to perform the Write action for the menu.
        /// </summary>
        /// <param name="sender">The object sending the call.</param>
        /// <param name="e">The event object for the method call.</param>
        private void TSB_Write_Click(object sender, EventArgs e)
        {
            Debugging.LogTrace.WriteImportantInfo("Entering TSB_Write_Click");
            // Selection is gathered the same way as in TSB_ChangeMaxAge_Click, but only the first
            // collected item gets a write window and the rest are ignored.
            List<EItem> selectedItem = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<System.Windows.Forms.ListView, List<EItem>> lv in m_Listviews)
                {
                    if (IsListInUse(lv.Key))
                    {
                        foreach (int index in lv.Key.SelectedIndices)
                        {
                            selectedItem.Add(m_Listviews[lv.Key][index]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                selectedItem.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                selectedItem.Add(tvRightTree.SelectedNode.Tag as EItem);
            // The list is empty only when list-view focus had no selected rows. The tree branches
            // always add one entry, which is null when the node's Tag is not an EItem. A null
            // entry reaches ShowWriteMenu, where the exception it raises is caught and logged.
            if (selectedItem.Count == 0)
            {
                Debugging.LogTrace.WriteImportantInfo("Exiting TSB_Write_Click");
                return;
            }
            // The item is joined into the message through its ToString.
            LogTrace.WriteInfo("Passing in item with ID of " + selectedItem[0]);
            ShowWriteMenu(selectedItem[0]);

            Debugging.LogTrace.WriteImportantInfo("Exiting TSB_Write_Click");
        }
        /// <summary>
        /// Method to show the write menu
        /// </summary>
        /// <param name="item">The item of which to determine the write dialog.</param>
        private void ShowWriteMenu(EItem item)
        {
            try
            {
                LogTrace.WriteMethodLog(true, "Enetring method ShowWriteMenu" );
                // An item whose value is a UA ExtensionObject opens a modal UAObjectViewer instead
                // of a write window. The as-cast hands the viewer null when the item is not a
                // UAItem.
                if (item.Properties.Value is ExtensionObject)
                {
                    UAObjectViewer uao = new UAObjectViewer(item as UAItem);
                    uao.StartPosition = FormStartPosition.CenterParent;

                    uao.ShowDialog();
                }
                else
                {
                    // WriteWindowsOpen keeps one non-modal WriteValue window per item. A new
                    // window is built only when the item has no entry yet.
                    if(!WriteWindowsOpen.ContainsKey(item))
                    {
                        EVirtualServer virtualserver;
                        // The window's vserv is the first EVirtualServer in m_ResourceList, or
                        // null when the list holds none.
                        virtualserver = m_ResourceList.FirstOrDefault(t => t is EVirtualServer) as EVirtualServer;

                        WriteValue w = new WriteValue();
                        // The window's send-signal delegate is routed to DisplaySignalGenerator
                        // before the window is shown.
                        w.delSendSignal += DisplaySignalGenerator;
                        w.vserv = virtualserver;
                        // The window is stored under the item before it is filled and shown, so a
                        // later call for the same item finds this entry.
                        WriteWindowsOpen.Add(item, w);
                        w.SetItemInformation(item);
                        w.Show();
                        w.bWritten = false;
                    }
                    else
                    {
                        // An entry whose window is closed is removed, and the method calls itself,
                        // which takes the creation branch. Execution then continues below with the
                        // new entry, which is brought to the front.
                        if(WriteWindowsOpen[item].bClosed)
                        {
                            WriteWindowsOpen.Remove(item);
                            ShowWriteMenu(item);
                        }
                        // When the call is made off the window's own thread, the same method is
                        // posted to that thread through Invoke with a delVoidEItem, and it does
                        // the activation there.
                        if (WriteWindowsOpen[item].InvokeRequired)
                        {
                            delVoidEItem del = new delVoidEItem(ShowWriteMenu);
                            WriteWindowsOpen[item].Invoke(del, item);
                            return;
                        }
                        else
                        {
                            // Otherwise the window that is already open is raised, focused and
                            // activated rather than opening a second one.
                            WriteWindowsOpen[item].BringToFront();
                            WriteWindowsOpen[item].Focus();
                            WriteWindowsOpen[item].Activate();
                        }
                    }

                   
                }
                LogTrace.WriteMethodLog(false, "Exiting method ShowWriteMenu" );
            }
            catch(Exception e)
            {
                // Any failure here, whether in the modal viewer, in building the window or in the
                // re-entrant call, is only logged and is never rethrown.
                LogTrace.WriteError("Unable to completewrite action: \r\nException: " + e?.ToString());
            }
        }

      

        /// <summary>
        /// Method to perform on background worker thread
        /// </summary>
        /// <param name="sender">The sender of the call.</param>
        /// <param name="e">The event object for the call.</param>
        private void BackgroundThread_Work(object sender, DoWorkEventArgs e)
        {
            try
            {
                // e.Argument must be a List<object> with a MethodToPerform at index 0. The same
                // list becomes e.Result, so anything appended to parameters reaches the
                // RunWorkerCompleted handler unless parameters is later replaced.
                List<object> parameters = e.Argument as List<object>;
                e.Result = parameters;
                MethodToPerform perform = parameters[0] as MethodToPerform;
                // StartTime is stamped before dispatch, so the completion side can measure how
                // long the whole operation took.
                perform.StartTime = DateTime.Now;
                switch (perform.Method)
                {
                    // Write is not handled on this worker. Its NotSupportedException is caught by
                    // the outer handler and logged. Read and Delete do nothing.
                    case Method.Write:
                        throw new NotSupportedException();
                    case Method.Read:
                        break;
                    case Method.Delete:
                        break;
                    case Method.ConnectToServer:
                        {
                            // ConnectToServer expects an EServer at index 1. A user-request
                            // message at Information level is queued to the list view before any
                            // connection attempt.
                            EServer server = parameters[1] as EServer;
                            ResourceInfo info = new ResourceInfo(server.UserFriendlyName, server.Computer.UserFriendlyName);
                            info.Source = "OPC Expert";
                            info.MessageLevel = ResourceInfo.Level.Information;
                            info.ErrorCode = 0x87000000;
                            info.Description = "Received user request to connect to " + server.GetResourceTypeString(false) + " " + server.UserFriendlyName + ".";
                            ResourceQueue queue = new ResourceQueue();
                            queue.Enqueue(info);
                            SendMessageToListView(queue);
                            // AutoMonitorServer is copied from the ServerMonitor option before
                            // Connect, so the connection starts with the current setting.
                            server.AutoMonitorServer = Resources.InterProcess.ExpertConfiguration.Options.ServerMonitor;
                            server.Connect();
                            // Messages the server gathered while connecting are forwarded only
                            // when there are any.
                            if (server.ResourceInfo.Count > 0)
                            {
                                SendMessageToListView(server.ResourceInfo);
                            }
                            if (server.Connected)
                            {
                                if (!RunningasService)
                                {
                                    // After a successful connect, and only when not running as a
                                    // service, a browse is chained when the server's left-tree
                                    // node has no children or its first child is tagged
                                    // RightClickTreeNode. The work list is replaced by a Browse
                                    // request for the left node when LastFocused is 0, or the
                                    // right node otherwise. e.Result is updated, and control jumps
                                    // into the Browse case on this same worker.
                                    if (server.Tag != null && ((((server.Tag as Nodes).tnLeftTree.FirstNode == null)) || (server.Tag as Nodes).tnLeftTree.FirstNode.Tag is RightClickTreeNode))
                                    {
                                        List<object> resourceToSubscribe = new List<object>();
                                        resourceToSubscribe.Add(new MethodToPerform(Method.Browse));
                                        resourceToSubscribe.Add((LastFocused == 0 ? (server.Tag as Nodes).tnLeftTree : (server.Tag as Nodes).tnRightTree));
                                        parameters = resourceToSubscribe;
                                        e.Result = parameters;
                                        goto case Method.Browse;

                                    }
                                }
                            }
                            else
                            {
                                // A failed connect still chains the same browse when the server is
                                // a ModbusMasterServer. The RunningasService test is not applied
                                // on this path.
                                if (server is ModbusMasterServer)
                                {
                                    if (server.Tag != null && ((((server.Tag as Nodes).tnLeftTree.FirstNode == null)) || (server.Tag as Nodes).tnLeftTree.FirstNode.Tag is RightClickTreeNode))
                                    {
                                        List<object> resourceToSubscribe = new List<object>();
                                        resourceToSubscribe.Add(new MethodToPerform(Method.Browse));
                                        resourceToSubscribe.Add((LastFocused == 0 ? (server.Tag as Nodes).tnLeftTree : (server.Tag as Nodes).tnRightTree));
                                        parameters = resourceToSubscribe;
                                        e.Result = parameters;
                                        goto case Method.Browse;

                                    }
                                }

                            }
                            break;
                        }
                    case Method.DisconnectServer:
                        {
                            // DisconnectServer expects an EServer at index 1. Its messages are
                            // forwarded after Disconnect, whether or not it held any.
                            EServer server = parameters[1] as EServer;
                            server.Disconnect();
                            SendMessageToListView(server.ResourceInfo);
                            break;
                        }
                    case Method.AsyncPortScanComputer:
                        {
                            // AsyncPortScanComputer expects a TreeNode at index 1 and the ports to
                            // check as a List<int> at index 2. A node whose Tag is not a Resource
                            // ends the work with the list unchanged.
                            TreeNode node = parameters[1] as TreeNode;
                            List<int> portstocheck = (List<int>)parameters[2];
                     
                            Resource resourceToBrowse = node.Tag as Resource;
                            if (resourceToBrowse == null)
                                return;
                            try
                            {
                                // Only EComputer tags are scanned. The element appended at index 3
                                // is either the List<int> from the port scan or the Exception that
                                // stopped it.
                                if (resourceToBrowse is EComputer)
                                {
                                    try
                                    {
                                        ComputerPortScan cps = new ComputerPortScan((resourceToBrowse as EComputer).BrowsePath, portstocheck);
                                        List<int> portstodiscover = cps.StartAsyncPortChecks();
                                        parameters.Add(portstodiscover);
                                    }
                                    catch(Exception ex)
                                    {
                                        parameters.Add(ex);
                                    }
                                    
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures that escape the inner handler mark the resource as Fail
                                // and are logged.
                                if (resourceToBrowse != null)
                                    resourceToBrowse.BState = Resource.BaseState.Fail;
                               
                                LogTrace.WriteError("21102502 - Failure in port scan. Exception: " + ex.Message);
                            }
                            break;

                        }
                    case Method.Browse:

                        {
                            // Browse expects a TreeNode at index 1, either from the caller or from
                            // the ConnectToServer chain. A Tag that is not a Resource ends the
                            // work with no result appended.
                            TreeNode node = parameters[1] as TreeNode;
                            List<Resource> ResourcesToAdd = new List<Resource>();
                            Resource resourceToBrowse = node.Tag as Resource;
                            if (resourceToBrowse == null)
                                return;
                            // Waiting marks a browse in progress. A resource already Waiting is
                            // not browsed again; instead index 1 is set to null, so the completion
                            // side gets no node. Any other state is logged and switched to Waiting
                            // first.
                            if( resourceToBrowse.BState != Resource.BaseState.Waiting)
                            {
                                LogTrace.WriteInfo("19060501 - " + resourceToBrowse.BState.ToString());
                                resourceToBrowse.BState = Resource.BaseState.Waiting;
                                try
                                {
                                        // The computer named in the message is found by the
                                        // resource's type: the computer itself, or the computer of
                                        // the server, the branch's server or the item's server.
                                        // Any other type gives "N/A".
                                        string destinationComputerName = "N/A";
                                        if (resourceToBrowse is EComputer)
                                            destinationComputerName = resourceToBrowse.UserFriendlyName;
                                        else if (resourceToBrowse is EServer)
                                            destinationComputerName = (resourceToBrowse as EServer).Computer.UserFriendlyName;
                                        else if (resourceToBrowse is EBranch)
                                            destinationComputerName = (resourceToBrowse as EBranch).Server.Computer.UserFriendlyName;
                                        else if (resourceToBrowse is EItem)
                                            destinationComputerName = (resourceToBrowse as EItem).Server.Computer.UserFriendlyName;
                                        ResourceInfo info = new ResourceInfo("N/A", destinationComputerName);
                                        info.Source = "OPC Expert";
                                        info.MessageLevel = ResourceInfo.Level.Information;
                                        info.ErrorCode = 0x87000000;
                                        // DestinationComputerName is cleared after the constructor
                                        // has received the computer name.
                                        info.DestinationComputerName = null;
                                        info.Description = "Attempting to browse " + resourceToBrowse.GetResourceTypeString(false) + " \"" + resourceToBrowse.UserFriendlyName + "\"";
                                        info.Date = DateTime.Now;
                                        ResourceQueue queue = new ResourceQueue();
                                        queue.Enqueue(info);
                                        SendMessageToListView(queue);
                                        // A computer is not browsed directly.
                                        // CheckForMoreBrowseTypes starts one worker per browse
                                        // type and returns an empty list, so a computer's servers
                                        // arrive through the BrowseSpecific completions instead.
                                        EComputer computertemp = resourceToBrowse as EComputer;
                                        if (computertemp != null)
                                        {
                                            ResourcesToAdd = CheckForMoreBrowseTypes(computertemp);

                                        }
                                        else
                                        {
                                            // Other resources browse on this thread. When the
                                            // resource HasItems, CheckCsvBuffer swaps matching
                                            // buffered CSV items into the results. The matched
                                            // keys are removed from _CSVItemBuffer only after that
                                            // enumeration has ended, because removing entries from
                                            // a Dictionary while it is being enumerated throws.
                                            ResourcesToAdd = resourceToBrowse.Browse();
                                            LogTrace.WriteInfo("Returned Resources: " + ResourcesToAdd.Count());
                                            if (resourceToBrowse.HasItems)
                                            {
                                                //check if server and item 
                                                List<string> FoundItems = new List<string>();
                                                FoundItems = CheckCsvBuffer(resourceToBrowse, ResourcesToAdd);
                                                //set the items in csv buffer to found items               
                                                foreach (string str in FoundItems)
                                                {
                                                    _CSVItemBuffer.Remove(str);

                                                }
                                            }
                                        }

                                        // EVirtualServer results are first copied out and then
                                        // removed, so ResourcesToAdd is never changed while the
                                        // Where query is still enumerating it.
                                        List<EVirtualServer> virservs = new List<EVirtualServer>();
                                        foreach (Resource r in ResourcesToAdd.Where(t => t is EVirtualServer))
                                            virservs.Add(r as EVirtualServer);
                                        foreach (Resource r in virservs)
                                            ResourcesToAdd.Remove(r);
                                        // The filtered results are appended at index 2 for the
                                        // completion handler.
                                        parameters.Add(ResourcesToAdd);
                                }
                                catch (Exception ex)
                                {
                                    // On a failed browse the resource is marked Fail and nothing
                                    // is appended, so the list keeps only its first two elements.
                                    resourceToBrowse.BState = Resource.BaseState.Fail;
                                    LogTrace.WriteError("16061505 - Failure in browse. Exception: " + ex.Message);
                                }
                            }
                            else
                            {
                                parameters[1] = null;
                            }
                            break;
                        }
                    case Method.BrowseSpecific:
                        {
                            // BrowseSpecific expects an EComputer at index 1 and a BrowseType at
                            // index 2, as built by BackgroundBrowseSpecific.
                            EComputer computer = parameters[1] as EComputer;
                            EComputer.BrowseType type = (EComputer.BrowseType)parameters[2];
                            List<EServer> additionalServers = new List<EServer>();
                            ResourceInfo info = new ResourceInfo("N/A", computer.BrowsePath);
                            info.Source = "OPC Expert";
                            info.MessageLevel = ResourceInfo.Level.Information;
                            info.ErrorCode = 0x87000000;
                            info.DestinationComputerName = null;
                            info.Description = "Attempting to browse " + type + " on " + computer.BrowsePath;
                            info.Date = DateTime.Now;
                            ResourceQueue queue = new ResourceQueue();
                            queue.Enqueue(info);
                            SendMessageToListView(queue);
                            // UA servers are found through BrowseEComputerAsynchronously, and
                            // every other type through the computer's own BrowseSpecific.
                            if (type == EComputer.BrowseType.UA)
                            {
                                additionalServers = BrowseEComputerAsynchronously(computer, type);
                            }
                            else
                            {
                                additionalServers = computer.BrowseSpecific(type);
                            }

                            // Results are narrowed to the server class that matches the browse
                            // type. For example, DA keeps only OPCServer instances. SQL, All and
                            // Classic keep everything that was returned.
                            switch (type)
                            {
                                case EComputer.BrowseType.DA:
                                    additionalServers.RemoveAll(s => !(s is OPCServer));
                                    break;
                                case EComputer.BrowseType.AE:
                                    additionalServers.RemoveAll(s => !(s is AEServer));
                                    break;
                                case EComputer.BrowseType.Xi:
                                    additionalServers.RemoveAll(s => !(s is XiServer));
                                    break;
                                case EComputer.BrowseType.SQL:
                                    break;
                                case EComputer.BrowseType.HDA:
                                    additionalServers.RemoveAll(s => !(s is HDAServer));
                                    break;
                                case EComputer.BrowseType.UA:
                                    additionalServers.RemoveAll(s => !(s is UAServer));
                                    break;
                                case EComputer.BrowseType.MQTT:
                                    additionalServers.RemoveAll(s => !(s is MqttServerSubscriber));
                                    break;
                                case EComputer.BrowseType.REST:
                                    additionalServers.RemoveAll(s => !(s is RestApiServer));
                                    break;
                                case EComputer.BrowseType.XMLDA:
                                    additionalServers.RemoveAll(s => !(s is OpcXmlServer));
                                    break;
                                case EComputer.BrowseType.CSV:
                                    additionalServers.RemoveAll(s => !(s is CSVBundleServer));
                                    break;
                                case EComputer.BrowseType.All:
                                    break;
                                case EComputer.BrowseType.Classic:
                                    break;
                            }

                            // The filtered servers are appended at index 3.
                            parameters.Add(additionalServers);
                            // The per-type workers of one computer run at the same time and all
                            // count down the same BrowseCount, so the decrement is interlocked.
                            // For example, DA|UA gives a count of 2: the first worker to finish
                            // leaves 1, and the second leaves 0 and runs the final step below.
                            Interlocked.Decrement(ref computer.BrowseCount);
                            LogTrace.WriteInfo(string.Format("Finished browsing {0}, {1} more items to browse", type, computer.BrowseCount));

                            // When the count reaches zero or below, the computer's state is reset
                            // to None and all its servers are passed to AddServerToKnownList.
                            if (computer.BrowseCount <= 0)
                            {
                                if (computer.BState != Resource.BaseState.None)
                                    computer.BState = Resource.BaseState.None;
                                
                                LogTrace.WriteInfo("Finished browsing all items");
                                AddServerToKnownList(computer.Servers);

                            }
                            break;
                        }
                    case Method.DiscoverEndPoints:
                        {
                            // DiscoverEndPoints expects an EServer at index 1. Only XiServer and
                            // UAServer look up endpoints; the UA call passes false. Other server
                            // types just get the message and have their messages forwarded.
                            EServer server = parameters[1] as EServer;
                            ResourceInfo info = new ResourceInfo(server.UserFriendlyName, server.Computer.UserFriendlyName);
                            info.Source = "OPC Expert";
                            info.MessageLevel = ResourceInfo.Level.Information;
                            info.ErrorCode = 0x87000000;
                            info.Description = "Attempting to get endpoints to use to connect to " + server.UserFriendlyName;
                            ResourceQueue queue = new ResourceQueue();
                            queue.Enqueue(info);
                            SendMessageToListView(queue);
                            XiServer xiServer = server as XiServer;
                            if (xiServer != null)
                            {
                                xiServer.DiscoverEndPoints();
                            }
                            else
                            {
                                UAServer uaServer = server as UAServer;
                                if (uaServer != null)
                                {
                                    uaServer.DiscoverEndPoints(false);
                                }
                            }
                            SendMessageToListView(server.ResourceInfo);
                            break;
                        }
                    case Method.SubscribeItems:
                        {
                            // SubscribeItems expects a List<EItem> at index 1 and an int rate at
                            // index 2. A null or empty list appends the rate unchanged and ends
                            // the work.
                            List<EItem> item = parameters[1] as List<EItem>;
                            if (item == null || item.Count == 0)
                            {
                                (e.Result as List<object>).Add((int)parameters[2]);
                                return;
                            }
                            int iRate = 0;

                            iRate = (int)parameters[2];

                            
                            // Items whose server's MaxUpdateRate is above the requested rate are
                            // logged and then dropped. For example, with a rate of 500 the items
                            // of a server limited to 1000 are dropped, while those of a server at
                            // 250 stay.
                            foreach (EItem i in item.Where(ii => ii.Server.MaxUpdateRate > iRate))
                            {
                                Debugging.LogTrace.WriteInfo("15030601 - Removing the item for the subscribe call. Item: " + i.GetItemIdentifier() + ". Rate" + iRate.ToString() + ". MaxUpdateRate" + i.Server.MaxUpdateRate);
                            }
                            item = item.Where(i => i.Server.MaxUpdateRate <= iRate).ToList();
                            //Remove items now that are not viable
                            foreach (EItem i in item.ToList())
                            {
                                // A virtual item is dropped when any EItem input's server, or a
                                // destination that is not a TrendItem, has a server slower than
                                // the rate. A second Remove of the same item simply returns false.
                                if(i is EVirtualItem)
                                {
                                    foreach(EItem input in (i as EVirtualItem).InputItems.Where(t => t is EItem))
                                    {
                                        if(input.Server.MaxUpdateRate > iRate)
                                        {
                                            item.Remove(i);
                                            break;
                                        }
                                    }
                                    if((i as EVirtualItem).DestinationItem != null)
                                    {
                                        if(!((i as EVirtualItem).DestinationItem is TrendItem))
                                        {
                                            if( (i as EVirtualItem).DestinationItem.Server.MaxUpdateRate > iRate)
                                            {
                                                item.Remove(i);              
                                            }
                                        }
                                    }   
                                   
                                }
                                // An SQLItem without a Query prompts for one in an SQLItemModal.
                                // Cancelling the prompt drops the item.
                                if(i is SQLItem)
                                {
                                    if((i as SQLItem).Query == null)
                                    {
                                        SQLItemModal modal = new SQLItemModal(i.Server as SQLArchiveServer);
                                        if(modal.ShowDialog() == DialogResult.OK)
                                        {
                                            (i as SQLItem).Query = modal.ReadQuery;
                                        }
                                        else
                                        {
                                            item.Remove(i);
                                        }
                                    }
                                }
                            }
                            // The remaining items are grouped by server, with duplicates within a
                            // server skipped. EnableOnAdd is set on every remaining item before
                            // any subscription.
                            Dictionary<EServer, List<EItem>> servtoitem = new Dictionary<EServer, List<EItem>>();
                            foreach(EItem tempitem in item)
                            {
                                if(!servtoitem.ContainsKey(tempitem.Server))
                                    servtoitem.Add(tempitem.Server, new List<EItem>());
                                if (!servtoitem[tempitem.Server].Contains(tempitem))
                                    servtoitem[tempitem.Server].Add(tempitem);
                                tempitem.EnableOnAdd = true; //Hack to allow for virtual items which are needed to be added before
                            }
                            foreach (KeyValuePair<EServer, List<EItem>> kv in servtoitem)
                            {
                                // The rate is passed by ref, so a value changed while subscribing
                                // one server's items carries into the next group and into the
                                // value appended to the result.
                                SubscribeItemsAndAddToListView(kv.Value, ref iRate, true);
                            }
                            
                            (e.Result as List<object>).Add(iRate);
                            break;
                        }
                    case Method.ChangeUpdateRate:
                        // ChangeUpdateRate uses the same layout as SubscribeItems. A null or empty
                        // list ends the work with nothing appended.
                        List<EItem> itemschange = parameters[1] as List<EItem>;
                        if (itemschange == null || itemschange.Count == 0)
                            return;
                        int iRateChange = 0;
                        iRateChange = (int)parameters[2];
                        // CheckItemsForNewUpdateRate may change both the item list and the rate,
                        // since both are passed by ref.
                        CheckItemsForNewUpdateRate(ref itemschange, ref iRateChange);
                        (e.Result as List<object>).Add(iRateChange);
                        (e.Result as List<object>).Add(true);
                        // When items remain, indexes 1 and 2 are overwritten and the items are
                        // unsubscribed before falling into SubscribeItems, which appends its own
                        // rate. The result then reads: method, items, rate, checked rate, true,
                        // final rate.
                        if (itemschange.Count > 0)
                        {
                            parameters[1] = itemschange;
                            parameters[2] = iRateChange;
                            UnsubscribeItems(itemschange);
                            goto case Method.SubscribeItems;
                        }
                        break;
                    // GetItemProperties expects a List<EItem> at index 1.
                    case Method.GetItemProperties:
                        List<EItem> itemstoProperity = parameters[1] as List<EItem>;
                        GetItemProperties(itemstoProperity);
                        break;
                    default:
                        // Any other method throws, with the MethodToPerform's text as the message.
                        throw new NotSupportedException((e.Result as List<object>)[0].ToString());
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and written to the event log and then swallowed.
                // RunWorkerCompleted therefore sees no Error, and e.Result holds whatever was
                // appended before the failure.
                LogTrace.WriteError(string.Format("24020201 - An error occurred in the {0} Work callback. Error: {1}", typeof(BackgroundWorker), ex));

                WriteEventError("OPC Expert",
                    string.Format("An error occurred during a method operation (Example: \"{0}\" or \"{1}\"). The method could not be determined as the error occurred prior to recognizing the method operation. Error: {2}", Method.ConnectToServer, Method.SubscribeItems, ex));
            }
        }

        /// <summary>
        /// Matches each buffered CSV item by its identifier against the browsed parent's Items. A
        /// match needs the same runtime type and computer name, plus the same server name when the
        /// parent is an EBranch. A matched buffered item is reparented and replaces the existing
        /// item in the parent's Items and at the end of the returned list. Parents that are neither
        /// EServer nor EBranch match nothing.
        /// </summary>
        private List<String> CheckCsvBuffer(Resource parentnode, List<Resource> returnedreasoures)
        {
            List<string> FoundItems = new List<string>();
            foreach (KeyValuePair<string, EItem> CsvItem in _CSVItemBuffer)
            {
                string itemid = CsvItem.Value.GetItemIdentifier();
                if (parentnode is EServer && (parentnode as EServer).Items.ContainsKey(itemid) && (parentnode as EServer).Items[itemid].GetType() == _CSVItemBuffer[CsvItem.Key].GetType() && (parentnode as EServer).Items[itemid].Server.Computer.UserFriendlyName == _CSVItemBuffer[CsvItem.Key].Server.Computer.UserFriendlyName)
                {
                    _CSVItemBuffer[CsvItem.Key].Parent = (parentnode as EServer);
                    // The existing item's friendly name is copied only when the buffered item's
                    // name is still the same as its identifier.
                    if (_CSVItemBuffer[CsvItem.Key].GetItemIdentifier() == _CSVItemBuffer[CsvItem.Key].UserFriendlyName)
                        _CSVItemBuffer[CsvItem.Key].UpdateName((parentnode as EServer).Items[itemid].UserFriendlyName, null, null); //Change userfriendly name to match previous for example HR10 to HR 10
                    returnedreasoures.Remove((parentnode as EServer).Items[itemid]);
                    //Set the item in resources to newly created item 
                    (parentnode as EServer).Items[itemid] = _CSVItemBuffer[CsvItem.Key];
                    returnedreasoures.Add(_CSVItemBuffer[CsvItem.Key]);
                    FoundItems.Add(CsvItem.Key);

                }
                else if (parentnode is EBranch && (parentnode as EBranch).Items.ContainsKey(itemid) && (parentnode as EBranch).Items[itemid].GetType() == _CSVItemBuffer[CsvItem.Key].GetType()
                    && (parentnode as EBranch).Items[itemid].Server.Computer.UserFriendlyName == _CSVItemBuffer[CsvItem.Key].Server.Computer.UserFriendlyName
                    && (parentnode as EBranch).Items[itemid].Server.UserFriendlyName == _CSVItemBuffer[CsvItem.Key].Server.UserFriendlyName)
                {
                    _CSVItemBuffer[CsvItem.Key].Parent = (parentnode as EBranch);
                    if (_CSVItemBuffer[CsvItem.Key].GetItemIdentifier() == _CSVItemBuffer[CsvItem.Key].UserFriendlyName)
                        _CSVItemBuffer[CsvItem.Key].UpdateName((parentnode as EBranch).Items[itemid].UserFriendlyName, null, null); //Change userfriendly name to match previous for example HR10 to HR 10
                    returnedreasoures.Remove((parentnode as EBranch).Items[itemid]);
                    (parentnode as EBranch).Items[itemid] = (_CSVItemBuffer[CsvItem.Key]);
                    returnedreasoures.Add(_CSVItemBuffer[CsvItem.Key]);
                    FoundItems.Add(CsvItem.Key);

                }
            }
            // The matched buffer keys are returned so that the caller removes them after
            // enumeration.
            return FoundItems;



        }




       

        /// <summary>
        /// BrowseType is tested bitwise, so a worker starts only for a type whose flag is set in
        /// DefaultBrowseType. The cleared flag tells the caller that at least one worker was
        /// started.
        /// </summary>
        private void BackgroundBrowseSpecific(EComputer computer, EComputer.BrowseType type, ref bool check_base_state)
        {
            if ((computer.DefaultBrowseType & type) == 0)
                return;
            check_base_state = false;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);
            // This element order is the one the BrowseSpecific case reads: method, computer, type.
            List<object> resourceToSubscribe = new List<object>() { new MethodToPerform(Method.BrowseSpecific), computer, type };
            bw.RunWorkerAsync(resourceToSubscribe);
        }

        /// <summary>
        /// Sets the computer's pending-worker count and starts the per-type workers. The list it
        /// returns is always empty; the servers found come back through the workers.
        /// </summary>
        private List<Resource> CheckForMoreBrowseTypes(EComputer computer)
        {
            bool check_base_state = true;
            List<Resource> additionalServers = new List<Resource>();

            // BrowseCount must be set before any worker starts, because each worker counts it
            // down. All gives 9 and Classic gives 6.
            if (computer.DefaultBrowseType == EComputer.BrowseType.All)
            {
                computer.BrowseCount = 9;
            }
            else if (computer.DefaultBrowseType == EComputer.BrowseType.Classic)
            {
                computer.BrowseCount = 6;
            }
            else
            {
                // Any other mix is counted from the flag names in the enum's text. For example,
                // "DA, UA" splits into 2 parts, giving a count of 2.
                string[] sa = computer.DefaultBrowseType.ToString().Split(new char[] { ',', ';' });
                computer.BrowseCount = sa.Count();
            }

            // Enum.GetValues also yields combined values such as All and Classic; the switch
            // ignores them and dispatches only single types.
            var values = (Enum.GetValues(typeof(EComputer.BrowseType))).Cast<EComputer.BrowseType>();
            foreach (EComputer.BrowseType t in values)
            {
                switch (t)
                {
                    // CSV finds the archives recorded on this computer, which it plays back.
                    case EComputer.BrowseType.CSV:
                    case EComputer.BrowseType.DA:
                    case EComputer.BrowseType.AE:
                    case EComputer.BrowseType.Xi:
                    case EComputer.BrowseType.SQL:
                    case EComputer.BrowseType.HDA:
                    case EComputer.BrowseType.UA:
                    case EComputer.BrowseType.MQTT:
                    case EComputer.BrowseType.REST:
                    case EComputer.BrowseType.XMLDA:
                        BackgroundBrowseSpecific(computer, t, ref check_base_state);
                        break;

                }
            }
            // When no type was dispatched, no worker will reset the state, so it is reset here
            // when BrowseCount is zero or below.
            if (check_base_state)
            {
                if (computer.BrowseCount <= 0)
                {
                    if (computer.BState != Resource.BaseState.None)
                    {
                        computer.BState = Resource.BaseState.None;
                    }
                }
            }
            return additionalServers;
        }

    }

}
