/*
 * Reacts to resource updates in the main form by updating the left and right tree views, where
 * each resource's Tag holds a Nodes object pairing its tnLeftTree and tnRightTree nodes.
 * UpdateSubscriptionItems sorts changed items into alarm conditions, event sources and diagnostic
 * items, and rewrites a server node's text during a reconnect countdown. BaseStateChange starts
 * background threads for waiting and troubleshooting resources, grays failed branches and then
 * calls SetGUI. SetGUI chooses one icon index from the resource's kind and state and writes it to
 * both trees. ExcelDrop adds an Excel table's branches and links each Excel item to a matching
 * item on a live server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Resources;
using CommonInterfaces;
using static Resources.Resource;
using Nodes = CommonInterfaces.Interfaces.Nodes;


namespace OPCExpert
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns true if at least one item was an alarm condition, an event source or a
        /// diagnostic item, and false for a null or empty list or a list with only plain items. The
        /// UI side effects happen per item while the loop runs, so a long list is handled in list
        /// order.
        /// </summary>
        private bool UpdateSubscriptionItems(List<Resources.EItem> items)
        {
            bool bIsDiag = false;

            if (items == null)
            {
                return bIsDiag;
            }

            foreach (EItem item in items)
            {
                //Condition for Alarm & Conditions
                if (item is UAItem && ((UAItem)item).Properties.Value is Opc.Ua.ConditionState)
                {
                    AddAlarmConditionUpdate(item);
                    bIsDiag = true;
                }

                // This is a separate if, not an else if, so an item already handled as an alarm
                // condition is still tested here and in the diagnostic branch below.
                if (item is AESource)
                {
                    AESource actSOurce = item as AESource;
                    AddItemProperties(actSOurce);
                    bIsDiag = true;
                }
                //Condition for Diagnostic items
                else if (item is DiagnosticItem)
                {
                    DiagnosticItem diagItem = item as DiagnosticItem;
                    // The flag is set before the switch, so every diagnostic type counts even
                    // though most cases below do nothing but break.
                    bIsDiag = true;
                    switch (diagItem.DiagnosticType)
                    {
                        case DiagnosticItem.DefaultDiagnosticItemTypes.Host:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownErrorCode:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.Failover:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServer:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServerUpTime:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Minutes:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Seconds:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.DisconnectServer:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ServerState:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.NonDefault:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.Connected:
                            // The value is only logged when it is a boxed bool; any other type,
                            // including null, is ignored silently.
                            var v = diagItem.Properties.Value;

                            if (v is bool)
                            {
                                var connected = (bool)v;

                                Debug.WriteLine(string.Format("Connected: {0}", connected), "DIAGNOSTICUPDATE");
                            }
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting:
                            // Reconnect state arrives as an object; only a boxed bool is acted on.
                            var isreconnecting = diagItem.Properties.Value;

                            if (isreconnecting is bool)
                            {
                                var reconnect = (bool)isreconnecting;
                                var sServer = item.Server.GuiFriendlyName;
                                Console.WriteLine($"{sServer}: Reconnecting: {reconnect}");

                                // When reconnecting ends, the server's name is written back to
                                // both tree nodes, replacing the countdown text that the
                                // ReconnectingTime case put there.
                                if (!reconnect)
                                {
                                    // The server's Tag may hold something other than Nodes; the as
                                    // cast then yields null and no text is changed.
                                    var nodes = item.Server.Tag as Nodes;
                                    if (nodes != null)
                                    {
                                        UpdateTreeText(nodes.tnLeftTree, sServer);
                                        UpdateTreeText(nodes.tnRightTree, sServer);
                                    }
                                }
                            }
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectingTime:
                            var server = item.Server;
                            // Countdown updates are ignored unless the server still reports it is
                            // reconnecting, so a late update cannot overwrite the restored name.
                            if (server.IsReconnecting)
                            {
                                var time = item.Properties.Value;

                                if (time is int)
                                {
                                    var countDown = (int)time;

                                    // For example, 3 gives "3 seconds before reconnecting to X", 1
                                    // gives "1 second before reconnecting to X", and 0 or any
                                    // negative value gives "Reconnecting to X".
                                    var text = countDown > 0 ? $"{countDown} {(countDown > 1 ? "seconds" : "second")} before reconnecting to {server.GuiFriendlyName}" : $"Reconnecting to {server.GuiFriendlyName}";

                                    var nodes = server.Tag as Nodes;
                                    if (nodes != null)
                                    {
                                        UpdateTreeText(nodes.tnLeftTree, text);
                                        UpdateTreeText(nodes.tnRightTree, text);
                                    }
                                }
                            }

                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.Generic:
                            break;

                        case DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction:
                            break;
                    }
                }
            }
            return bIsDiag;
        }

        /// <summary>
        /// Registers an Excel table in two levels of its server's branches. For each top branch,
        /// its direct children are added first, then the branch itself, then the table, and finally
        /// each table item is bridged. A tree node is only created when AddResourceNode returns
        /// true. Branches deeper than the second level are not visited.
        /// </summary>
        private void ExcelDrop(ExcelTable exTable)
        {
            foreach (KeyValuePair<string, Resources.EBranch> branch in exTable.Server.Branches)
            {
                foreach (KeyValuePair<string, Resources.EBranch> branch1 in branch.Value.Branches)
                {
                    if (AddResourceNode(branch1.Value)) AddTreeNode(branch1.Value);
                }

                if (AddResourceNode(branch.Value)) AddTreeNode(branch.Value);
            }

            if (AddResourceNode(exTable)) AddTreeNode(exTable);

            // Each item value is cast with as, so it reaches BridgeToExcelItem as an ExcelItem or
            // as null.
            foreach (KeyValuePair<string, EItem> itm in exTable.Items) BridgeToExcelItem(itm.Value as ExcelItem);
        }

        /// <summary>
        /// Dispatches on the resource's base state. A failed item in Waiting gets a count-up
        /// thread, a non-failed item is reset to None at once, and other waiting resources get a
        /// waiting thread. TroubleShooting starts a waiting thread with false. Fail updates the
        /// child nodes and grays branch nodes. SetGUI runs last in every case.
        /// </summary>
        private void BaseStateChange(Resource resource)
        {

            if (resource.BState == Resource.BaseState.Waiting)
            {
                if (resource is EItem)
                {
                    if (((EItem)resource).State == EItem.ItemState.Fail)
                    {
                        Thread thread = new Thread(new ThreadStart(() =>
                        {
                            NewAddedItemCountUp(resource, true);
                        }));
                        // Background threads do not keep the process alive when the form closes.
                        thread.IsBackground = true;
                        thread.Start();

                    }
                    else
                    {
                        // Resetting to None here means the SetGUI call below draws the item's
                        // normal icon instead of the waiting one.
                        resource.BState = Resource.BaseState.None;
                    }

                }
                else
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        WaitingForStateToChange(resource, true);
                    }));
                    thread.IsBackground = true;
                    thread.Start();

                }

            }
            else if (resource.BState == Resource.BaseState.TroubleShooting)
            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    WaitingForStateToChange(resource, false);
                }));
                thread.IsBackground = true;
                // Only the troubleshooting thread is set to a single-threaded apartment; the
                // waiting threads use the default apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else if (resource.BState == Resource.BaseState.Fail)
            {
                ChangeChildNodeStates(resource, true);

                // Only branches are grayed. The left node is null-checked and the right node is
                // then used without a check of its own.
                if (resource is EBranch)
                    if ((resource.Tag as Nodes).tnLeftTree != null)
                    {
                        (resource.Tag as Nodes).tnLeftTree.ForeColor = SystemColors.GrayText;
                        (resource.Tag as Nodes).tnRightTree.ForeColor = SystemColors.GrayText;
                    }
            }

            // Runs right after the threads are started, so the icon shows the state as it is now,
            // for example the spinner for a waiting computer.
            SetGUI(resource);

        }

        /// <summary>
        /// The Excel item gets a new, empty Nodes object before BridgeItems is called with the
        /// matched server item, which may be null if nothing matched.
        /// </summary>
        private void BridgeToExcelItem(ExcelItem exitem)
        {
            EItem original = FindOriginalServerItem(exitem);

            exitem.Tag = new Nodes();
            BridgeItems(original, exitem, true);
        }
        /// <summary>
        /// Finds the computer whose UserFriendlyName matches the "Computer" column and then its
        /// server matching the "Server" column. Both comparisons ignore case by comparing
        /// upper-cased text. It then returns the first active item with the same name, the same
        /// data type text and the same description. First throws InvalidOperationException when no
        /// computer or server matches, and a missing column key throws KeyNotFoundException. Null
        /// is returned only when the server is found but no item matches.
        /// </summary>
        private EItem FindOriginalServerItem(ExcelItem ex)
        {
            EItem ret = null;
            var cptrname = ex.ColumnValues["Computer"];

            EComputer comp = m_ResourceList.Where(m => m is EComputer).First(c => c.UserFriendlyName.ToUpper() == cptrname.ToUpper()) as EComputer;
            // The same variable is reused to hold the server name.
            cptrname = ex.ColumnValues["Server"];
            EServer srvr = (comp.Servers.First(s => s.UserFriendlyName.ToUpper() == cptrname.ToUpper()));
            foreach (EItem itm in srvr.ActiveItems)

            {
                // Item matching is case-sensitive. Data types are compared by their ToString text,
                // so two different type objects with the same text still match.
                if (itm.UserFriendlyName == ex.UserFriendlyName && itm.Properties.DataType.ToString() == ex.Properties.DataType.ToString() && itm.Properties.Description == ex.Properties.Description)
                {
                    return itm;
                }
            }
            return ret;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-invokes itself through Invoke,
        /// which blocks the caller until the UI thread has run it. On the UI thread InvokeRequired
        /// is false, so the text is set directly.
        /// </summary>
        public void UpdateTreeText(TreeNode node, String text)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { UpdateTreeText(node, text); }));
            }
            else
            {
                node.Text = text;
            }

        }

        /// <summary>
        /// Appends one line to the file, and FileMode.Append creates the file if it does not exist.
        /// FileShare.Read lets other readers open the file while it is being written. Any exception
        /// is logged with the text that was being written and is not rethrown.
        /// </summary>
        private void WriteToCSVFile(string sFilename, string sCSV)
        {
            try
            {
                StreamWriter myfile = new StreamWriter(new FileStream(sFilename, FileMode.Append, FileAccess.Write, FileShare.Read));
                myfile.WriteLine(sCSV);
                myfile.Close();

            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("16061506 - Error occurred writing to csv file." + Environment.NewLine + "Tried to write: " + sCSV + Environment.NewLine + "Error was: " + ex.ToString());
            }
        }

        /// <summary>
        /// The handler body is empty, so progress reports sent to it have no effect.
        /// </summary>
        private static void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Chooses one image index from the resource's kind and state and assigns it to ImageIndex
        /// and SelectedImageIndex of both tree nodes, so selection never changes the icon. Nothing
        /// happens when running as a service or when Tag is not a Nodes object. Workgroups,
        /// networks and computers cast eIconNames values directly to an index. Servers, branches
        /// and items look the index up in an icon pack and leave the icons unchanged when the pack
        /// is null or empty.
        /// </summary>
        private void SetGUI(Resources.Resource resource)
        {
            if (RunningasService)
                return;

            var nodes = resource.Tag as Nodes;
            if (nodes != null)
            {
                if (resource is EWorkGroup)
                {
                    int idx = (int)CommonInterfaces.Interfaces.eIconNames.NetworkNeighborhood;
                    // The chained assignment gives the same index to all four properties.
                    nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                }
                else if (resource is ENetwork)
                {
                    if (resource.BState == BaseState.Waiting)
                    {
                        int idx = (int)CommonInterfaces.Interfaces.eIconNames.NetworkSpinner;
                        nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                    }
                    else
                    {
                        int idx = (int)CommonInterfaces.Interfaces.eIconNames.Network;
                        nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                    }
                }
                else if (resource is EComputer)
                {
                    EComputer comp = resource as EComputer;
                    // Waiting takes priority over the computer's own state and returns early with
                    // the spinner icon.
                    if (resource.BState == BaseState.Waiting)
                    {
                        int idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerSpinner;
                        nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                        return;
                    }

                    // TroubleShooting and Fail share the fail icon, and a state not listed falls
                    // back to the plain computer icon.
                    switch (comp.State)
                    {
                        case EComputer.ComputerState.Disconnected:// Home Comp
                            int idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerDisconnected;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        case EComputer.ComputerState.TroubleShooting:
                        case EComputer.ComputerState.Fail://No Connection
                            idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerFail;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                            break;
                        case EComputer.ComputerState.ServerArePresent://Has Servers but not connected
                            idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerSearching;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        case EComputer.ComputerState.InActive:
                            idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerInactive;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                            break;
                        case EComputer.ComputerState.Active:
                            idx = (int)CommonInterfaces.Interfaces.eIconNames.ComputerActive;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        default:
                            idx = (int)CommonInterfaces.Interfaces.eIconNames.Computer;
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                            break;

                    }
                }
                else if (resource is EServer)
                {
                    EServer server = resource as EServer;
                    // Returns when either tree node is missing, because the chained assignments
                    // below write to both.
                    if (nodes is null || nodes.tnLeftTree is null || nodes.tnRightTree is null)
                    {
                        return;
                    }
                    var iconpack = GetServerIconPack(server);
                    if (iconpack == null || iconpack.Count == 0)
                    {
                        return;
                    }

                    // As with computers, Waiting wins over the server state.
                    if (resource.BState == BaseState.Waiting)
                    {
                        int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcWait];
                        nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                        return;
                    }

                    // Synchronous maps to the attention icon and Asynchronous to its own icon.
                    // Disconnected, Reconnecting and any other state use the plain server icon. A
                    // pack that lacks the key throws KeyNotFoundException.
                    switch (server.State)
                    {
                        case EServer.ServerState.Asynchronous:
                            int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcAsynchronous];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        case EServer.ServerState.Synchronous:
                            idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcServerAttention];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        case EServer.ServerState.Fail:
                            idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcFail];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;
                        case EServer.ServerState.Disconnected:
                        case EServer.ServerState.Reconnecting:
                        default:
                            idx = iconpack[CommonInterfaces.Interfaces.eIconNames.Opc];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                            break;

                    }
                }
                else if (resource is EBranch)
                {
                    var branch = (resource as EBranch);
                    Dictionary<CommonInterfaces.Interfaces.eIconNames, int> iconpack;
                    VirtualBranch vbranch = resource as VirtualBranch;
                    // Diagnostic folders are detected by original name, ignoring case.
                    // "_expertdiagnostics" counts only for a VirtualBranch, while
                    // "_redundantdiagnostics" counts for any branch.
                    if ((vbranch != null && vbranch.GetOriginalName.ToLower() == "_expertdiagnostics") || resource.GetOriginalName.ToLower() == "_redundantdiagnostics")
                        iconpack = GetDianosticFolderIconPack();
                    else
                    {
                        // UA branches take the subtype-specific pack, and all other branches take
                        // the general folder pack.
                        var uaBranch = branch as UABranch;
                        if (uaBranch != null)
                            iconpack = GetFolderSubtypeIconpack(uaBranch);

                        else
                            iconpack = GetFolderIconPack(branch);
                    }
                    if (iconpack == null || iconpack.Count == 0)
                    {
                        return;
                    }

                    // This first pass sets either the fail icon or the closed icon. For states
                    // other than Fail and TroubleShooting, the check below then replaces it.
                    switch (resource.BState)
                    {
                        case BaseState.Fail://
                        case BaseState.TroubleShooting://
                            {
                                int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcFail];
                                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                            }
                            break;
                        case BaseState.None:
                        default:
                            {
                                int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed];
                                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                                break;
                            }
                    }

                    if (resource.BState != BaseState.Fail && resource.BState != BaseState.TroubleShooting)
                    {

                        // Either tree being expanded is enough. For example, a branch in state
                        // None that is expanded only in the right tree shows the open icon in both
                        // trees.
                        if (nodes.tnLeftTree.IsExpanded || nodes.tnRightTree.IsExpanded)
                        {
                            int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedOpen];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;

                        }
                        else
                        {
                            int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcBranchedClosed];
                            nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                        }
                    }

                }
                else if (resource is EVirtualItem || resource is XMLItem)
                {
                }
                else if (resource is EItem)
                {
                    EItem item = resource as EItem;
                    var iconpack = GetItemIconPack(item);
                    if (iconpack == null || iconpack.Count == 0)
                    {
                        return;
                    }
                    // Only the left node is checked here, and SetItemGUI writes to the right node
                    // as well.
                    if (nodes != null && nodes.tnLeftTree != null)
                    {
                        SetItemGUI(item, nodes, iconpack);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the item icon in order of priority: Waiting shows the question icon, Fail shows
        /// the fail icon, and otherwise Active and Writeable pick one of four icons. An active
        /// writeable item gets WriteableAdded, an active read-only item gets Added, an inactive
        /// writeable item gets Writeable, and an inactive read-only item gets the plain item icon.
        /// </summary>
        private void SetItemGUI(EItem item, Nodes nodes, Dictionary<CommonInterfaces.Interfaces.eIconNames, int> iconpack)
        {
            if (item.BState == BaseState.Waiting)
            {
                int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItemQuestion];
                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                return;
            }

            if (item.BState == BaseState.Fail)
            {
                int idx = iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItemFail];
                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
                return;
            }

            bool writeable = item.Properties.Writeable;
            if (item.Active)
            {
                int idx = writeable ? iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteableAdded] : iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItemAdded];
                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
            }
            else
            {
                int idx = writeable ? iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItemWriteable] : iconpack[CommonInterfaces.Interfaces.eIconNames.OpcItem];
                nodes.tnLeftTree.ImageIndex = nodes.tnLeftTree.SelectedImageIndex = nodes.tnRightTree.ImageIndex = nodes.tnRightTree.SelectedImageIndex = idx;
            }
        }
    }

}
