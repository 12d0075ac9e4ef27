/*
 * Provides MainForm's handlers for the item context menu, for unsubscribing items, and for moving
 * subscriptions between source servers and a data pool server. The toolbar click handlers read
 * LastFocused to decide whether the selection comes from the registered list views or from one of
 * the two trees. cmsRightClick_Opening sets LastFocused when a menu opens, so it has to run before
 * those handlers can find the right selection. The two subscribe paths work in opposite
 * directions. One translates source items into data pool paths, and the other translates data pool
 * paths back into items on their original servers. Both then hand the new items to a
 * BackgroundWorker as a list holding the method, the items and the rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CommonInterfaces;
using static CommonInterfaces.Utilities;
using ServerType = CommonInterfaces.Utilities.ServerType;
using Debugging;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Opc.Ua;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Hands every message to the base Form processing without change, so this override adds no
        /// behavior of its own.
        /// </summary>
        public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
        {
            return base.PreProcessMessage(ref msg);
        }

        /// <summary>
        /// Returns the OPCBrowse20 option of the branch's server only when the resource is an
        /// OPCBranch. Any other resource, including null, gives false because the type test fails.
        /// </summary>
        private bool DA2BrowseEnabled(Resource resource)
        {
            if (resource is OPCBranch)
                return (resource as OPCBranch).Server.Options.OPCBrowse20;
            else
                return false;
        }

        /// <summary>
        /// Groups the endpoints by URL scheme and security mode and lists the security policy names of each group.
        /// </summary>
        /// <param name="endpoints"></param>
        /// <returns></returns>
        private Dictionary<string, Dictionary<MessageSecurityMode, List<string>>> CreateEndpointGroups(List<EndpointDescription> endpoints)
        {
            // Builds a two-level map from URL scheme to security mode to a list of policy display
            // names. For example, two opc.tcp endpoints, one with mode None and one with mode
            // SignAndEncrypt, give one "opc.tcp" key holding two mode entries with one name each.
            // A malformed EndpointUrl makes the Uri constructor throw, and nothing here catches
            // it.
            Dictionary<string, Dictionary<MessageSecurityMode, List<string>>> parsedDict = new Dictionary<string, Dictionary<MessageSecurityMode, List<string>>>();

            // grouped by scheme: A bunch of regular OPC UA, OPC UA with MQTT, Etc.
            foreach (IGrouping<string, EndpointDescription> schemeGrp in
                endpoints.GroupBy(e => new Uri(e.EndpointUrl).Scheme))
            {
                // Every member of a group shares the grouping key, so the scheme taken from the
                // first endpoint equals schemeGrp.Key.
                string mqttScheme = new Uri(schemeGrp.First().EndpointUrl).Scheme;

                Console.WriteLine($"Scheme: " + mqttScheme);

                // Add cannot hit a duplicate key because GroupBy yields each scheme once. The same
                // holds for each mode inside a scheme.
                parsedDict.Add(mqttScheme, new Dictionary<MessageSecurityMode, List<string>>());

                // first group could be MQTT scheme with security mode. Then get all policy that fall under this mode.
                foreach (IGrouping<MessageSecurityMode, EndpointDescription> securityGrp in schemeGrp.GroupBy(sgrp => sgrp.SecurityMode))
                {

                    Console.WriteLine($"     SecurityMode: " + securityGrp.First().SecurityMode.ToString());

                    parsedDict[mqttScheme].Add(securityGrp.First().SecurityMode, new List<string>());

                    foreach (var item in securityGrp)
                    {
                        // These console writes only trace the grouping and have no effect on the
                        // returned map.
                        Console.Write($"                       scheme: " + new Uri(item.SecurityPolicyUri).Scheme);
                        Console.Write($",   Mode: " + item.SecurityMode.ToString());
                        Console.WriteLine($",   Policy: " + SecurityPolicies.GetDisplayName(item.SecurityPolicyUri));

                        // Endpoints that share scheme, mode and policy add the same display name
                        // again, so a list can hold repeated names.
                        parsedDict[mqttScheme][item.SecurityMode].Add(SecurityPolicies.GetDisplayName(item.SecurityPolicyUri));
                    }
                }
            }
            return parsedDict;
        }

        /// <summary>
        /// Instead of trying to get the right click context menu to appear at the users indicated location, we will open it directly
        /// beside the tree node that was clicked on, provided that this location is visible.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmsRightClick_Opening(object sender, CancelEventArgs e)
        {
            // The handler expects to be attached to a ContextMenuStrip. Any other sender makes
            // menu null, and the SourceControl access below then throws.
            ContextMenuStrip menu = sender as ContextMenuStrip;
            // Each opening starts out allowed. Only the checks below cancel it.
            e.Cancel = false;
            ListView lv = menu.SourceControl as ListView;
            if (lv != null)
            {
                if (lv.SelectedIndices.Count == 0)
                {
                    e.Cancel = true;
                }
                else
                {
                    // m_Listviews maps each ListView to its backing EItem list, with selected
                    // indices lining up with positions in that list.
                    List<EItem> items = new List<EItem>();
                    foreach (int selectedIndex in lv.SelectedIndices)
                    {
                        items.Add(m_Listviews[lv][selectedIndex]);
                    }
                    // The menu is cancelled when UpdateToolStripAndRightClick returns false for
                    // the selection.
                    if (!UpdateToolStripAndRightClick(items.Cast<Resource>().ToList()))
                        e.Cancel = true;
                    if (lvRealTimeItems.Focused)
                        LastFocused = eFocused.ItemListView;
                    try
                    {
                        // Any registered list view that has focus marks the list views as the last
                        // focused source, which the toolbar handlers rely on.
                        foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                        {
                            if (kvp.Key.Focused)
                            {
                                LastFocused = eFocused.ItemListView;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("18092099 - There was an error creating a trend. Exception: " + ex.Message);
                    }
                }
            }
            else
            {
                TabControl tb = menu.SourceControl as TabControl;
                if (tb != null)
                {
                    // deliberately empty to prevent context menu showing up when clicking close button on tab
                }
                else if (menu.SourceControl == null)
                {
                    // When the menu has no recorded source control, the selection of
                    // lvRealTimeItems is used instead, and an empty selection cancels the menu.
                    if (lvRealTimeItems.SelectedIndices.Count == 0)
                        e.Cancel = true;
                    else
                    {
                        List<EItem> items = new List<EItem>();
                        foreach (int selectedIndex in lvRealTimeItems.SelectedIndices)
                        {
                            items.Add(m_Listviews[lvRealTimeItems][selectedIndex]);
                        }
                        if (!UpdateToolStripAndRightClick(items.Cast<Resource>().ToList()))
                        {
                            e.Cancel = true;
                        }
                    }
                }
                else
                {
                    TreeView tv = menu.SourceControl as TreeView;
                    if (tv != null)
                    {
                        // Cancels for no selection, for a node drawn in GrayText, and for a node
                        // whose text starts with a tab followed by '<'.
                        if (((tv.SelectedNode == null) || (tv.SelectedNode.ForeColor == SystemColors.GrayText)) || (tv.SelectedNode.Text.StartsWith("\t<")))
                        {
                            e.Cancel = true;	// No selected node or disabled.
                        }
                        else
                        {
                            // Get the LastFocusedTree right here because if the user used the shortcut key, LastFocusedTree
                            // will not get set correctly in ProcessCmdKey in MainForm.
                            if (tvLeftTree.Focused)
                                LastFocused = eFocused.LeftTree;
                            else if (tvRightTree.Focused)
                                LastFocused = eFocused.RightTree;
                            else
                                return;

                            List<Resource> nodes = new List<Resource>();

                            // The node's Tag is passed as a Resource. A Tag of any other type is
                            // added as null.
                            nodes.Add(tv.SelectedNode.Tag as Resource);
                            if (!UpdateToolStripAndRightClick(nodes))
                            {
                                e.Cancel = true;
                            }
                            else
                            {
                                // set the new right-click menu location...
                                if (ModifierKeys == Keys.Shift)
                                {
                                    try
                                    {
                                        Rectangle nodeRect = tv.SelectedNode.Bounds;
                                        // Clamps the x position to the node's right edge or to the
                                        // last visible column. For example, X 40 and width 100 in
                                        // a 120-wide client area give 140, which is clamped to
                                        // 119.
                                        int rectX = nodeRect.X + nodeRect.Width >= tv.ClientRectangle.Width ? tv.ClientRectangle.Width - 1
                                                                                                            : nodeRect.X + nodeRect.Width;
                                        // The vertical position is the node's middle row,
                                        // nodeRect.Y plus half its height.
                                        Point newRightClickLoc = new Point(rectX, nodeRect.Y + (nodeRect.Height / 2)); // the new right-click location
                                        // A node scrolled out of view fails this test, and the
                                        // menu keeps its default location.
                                        if (tv.ClientRectangle.Contains(newRightClickLoc)) // let's make sure the treenode is visible
                                        {
                                            menu.Show(tv, newRightClickLoc);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogTrace.WriteError(string.Format("24013003 - An error occurred when setting the right-click menu to the tree node bounds. Error: {0}", ex));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the items from their subscriptions and logs the change. The method expects at
        /// least one item because the log entry reads Items[0]. An empty list throws there, and the
        /// catch at the end logs it.
        /// </summary>
        private void UnsubscribeItems(List<EItem> Items)
        {
            try
            {
                // Organize the items by their subscriptions.
                Dictionary<ISubscription, List<EItem>> itemsBySubscription = new Dictionary<ISubscription, List<EItem>>();

                foreach (EItem item in Items)
                {
                    // Groups the items by subscription, and the Contains check drops repeats. One
                    // RemoveItems call then covers each subscription.
                    if (!itemsBySubscription.ContainsKey(item.Subscription))
                        itemsBySubscription.Add(item.Subscription, new List<EItem>());

                    if (!itemsBySubscription[item.Subscription].Contains(item))
                        itemsBySubscription[item.Subscription].Add(item);
                }

                foreach (KeyValuePair<ISubscription, List<EItem>> kvp in itemsBySubscription)
                {
                    kvp.Key.RemoveItems(kvp.Value);
                    // Once a subscription has no items left, it is removed from its server as
                    // well.
                    if (kvp.Key.Items.Count() == 0)
                        kvp.Key.Server.RemoveSubscription(kvp.Key);
                }

                // Items that are AESource instances fail this filter and keep their state. Every
                // other item drops back to manual polling.
                foreach (EItem item in Items.Where(i => !((i as AESource) is AESource)))
                {
                    item.State = EItem.ItemState.ManualPoll;
                }

                ResourceInfo logInfo;
                // A server without a Computer is logged with "N/A" as its computer name.
                if (Items[0].Server.Computer != null)
                {
                    logInfo = new ResourceInfo(Items[0].Server.UserFriendlyName,
                                               Items[0].Server.Computer.UserFriendlyName);
                }
                else
                {
                    logInfo = new ResourceInfo(Items[0].Server.UserFriendlyName, "N/A");
                }
                logInfo.Source = "OPC Expert";
                // A single item is named by its identifier. Several items are reported as a count,
                // for example "Unsubscribed 3 items from" followed by the server name.
                if (Items.Count() == 1)
                    logInfo.Description = "Unsubscribed \"" + Items[0].GetItemIdentifier() + "\" from " + Items[0].Server.UserFriendlyName;
                else
                    logInfo.Description = "Unsubscribed " + Items.Count().ToString() + " items from " + Items[0].Server.UserFriendlyName;
                logInfo.Source = "OPC Expert";
                logInfo.MessageLevel = ResourceInfo.Level.Information;
                logInfo.ErrorCode = 0x87000000;
                // The log entry travels in a one-element ResourceQueue, which is the form
                // SendMessageToListView takes.
                ResourceQueue rq = new ResourceQueue();
                rq.Enqueue(logInfo);
                SendMessageToListView(rq);
            }
            catch (Exception ex)
            {
                // Any step that throws ends the method here, and removals already made stay in
                // effect.
                LogTrace.WriteError("15081201 - There was an error trying to unsubscribe items in the UnsubscribeItems() Method. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns plain text into simple HTML. Lines that begin with tabs become list items nested
        /// by tab count, and all other lines become paragraphs. Example: "Intro", "\t- A", "\t\t-
        /// B", "Outro" yields &lt;p&gt;Intro&lt;/p&gt;&lt;ul&gt;&lt;li&gt;
        /// A&lt;/li&gt;&lt;ul&gt;&lt;li&gt;
        /// B&lt;/li&gt;&lt;/ul&gt;&lt;/ul&gt;&lt;p&gt;Outro&lt;/p&gt;.
        /// </summary>
        private string ConvertTextToHTML(string sOriginal)
        {
            string sHTML = "";

            // The split uses only Environment.NewLine, so a lone line feed on Windows stays inside
            // a line.
            string[] split = sOriginal.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            sHTML = "<html>";
            sHTML += "<body>";
            int nListLevel = 0;
            foreach (string line in split)
            {
                // An empty line is not a list line. It closes any open lists and becomes an empty
                // paragraph.
                if ((line != "") && (line[0] == '\t'))
                {
                    int nLineLevel = 0;
                    for (int i = 0; i < line.Length; i++)
                    {
                        if (line[i] == '\t')
                            nLineLevel++;
                        else
                            break;
                    }
                    // Find '-' if any...
                    string listLine = line;
                    // Text up to and including the first '-' is removed, which also drops the
                    // leading tabs. A list line with no '-' keeps its tabs.
                    if (line.IndexOf('-') != -1)
                        listLine = line.Remove(0, line.IndexOf('-') + 1);

                    // A deeper line opens only one <ul>, even when its tab count rises by more
                    // than one.
                    if (nListLevel < nLineLevel)
                    {
                        sHTML += "<ul>";
                        sHTML += "<li>" + listLine + "</li>";
                    }
                    else if (nListLevel > nLineLevel)
                    {
                        // Emits one </ul> per level between the new depth and the old one. Going
                        // from depth 3 to depth 1 closes two lists.
                        for (int i = nLineLevel; i < nListLevel; i++)
                        {
                            sHTML += "</ul>";
                        }
                        sHTML += "<li>" + listLine + "</li>";
                    }
                    else
                    {
                        sHTML += "<li>" + listLine + "</li>";
                    }

                    nListLevel = nLineLevel;
                }
                else
                {
                    // A paragraph line closes every open list level before it is written.
                    for (int i = 0; i < nListLevel; i++)
                    {
                        sHTML += "</ul>";
                    }
                    nListLevel = 0;
                    sHTML += "<p>" + line + "</p>";
                }
            }
            sHTML += "</body>";
            sHTML += "</html>";

            return sHTML;
        }

        #region Subscribe to Expert Server

        /// <summary>
        /// Collects the items to subscribe from the source LastFocused names: the selected rows of
        /// every list view in use, or the Tag of the selected node in the left or right tree. These
        /// items are then translated into data pool paths on the local computer.
        /// </summary>
        private void TSB_SubscribeToExpertServer_Click(object sender, EventArgs e)
        {
            List<EItem> lItems = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                {
                    // Only list views that IsListInUse accepts contribute their selections.
                    if (IsListInUse(kvp.Key))
                    {
                        foreach (int nIndex in kvp.Key.SelectedIndices)
                        {
                            lItems.Add(m_Listviews[kvp.Key][nIndex]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                lItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                lItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            SubscribeToExpertServer(lItems);
        }

        /// <summary>
        /// Gathers the selection the same way as the local handler, but passes true so the data
        /// pool on the items' remote computer is used.
        /// </summary>
        private void TSB_SubscribeToExpertServerRemote_Click(object sender, EventArgs e)
        {
            List<EItem> lItems = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                {
                    if (IsListInUse(kvp.Key))
                    {
                        foreach (int nIndex in kvp.Key.SelectedIndices)
                        {
                            lItems.Add(m_Listviews[kvp.Key][nIndex]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                lItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                lItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            SubscribeToExpertServer(lItems, true);
        }

        /// <summary>
        /// Translates each item into a path on a data pool server, builds a UAItem there, and
        /// subscribes the new items on a background worker. With useRemote set, the data pool of
        /// the shared remote computer is used, and its name is stripped from each translated path.
        /// </summary>
        private void SubscribeToExpertServer(List<EItem> LItems, bool useRemote = false)
        {
            // check if the list of items all have the same supported server...
            string remoteComputerName = "";
            bool remoteServer = false;
            // Stays No unless the prompt below is shown, so the remote branch inside the loop only
            // runs after the user answers Yes.
            DialogResult MessageResult = DialogResult.No;

            foreach (EItem item in LItems)
            {

                // remoteComputerName takes the first non-local computer's BrowsePath. A second,
                // different remote computer resets it to "" and ends the scan. For example, items
                // on A and A give "A", while items on A and B give "".
                if (!item.Server.Computer.IsLocal)
                {
                    if ((remoteComputerName != "") &&
                        (remoteComputerName != item.Server.Computer.BrowsePath))
                    {
                        remoteComputerName = "";
                        break;
                    }
                    else if (remoteComputerName == "")
                        remoteComputerName = item.Server.Computer.BrowsePath;
                }
                // Any server whose InstallType is not Local marks the selection as remote, even
                // when it sits on the local computer, and this is what triggers the Yes/No prompt
                // below.
                if (item.Server.InstallType != ServerConnectionType.Local)
                {
                    remoteServer = true;
                }
            }
            if (remoteServer)
            {
                MessageResult = CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("The given mimic uses a source located on a remote Server, attempt connect to remote Datapool on Computer " + remoteComputerName + "?", "OPC Expert", MessageBoxButtons.YesNo);
            }
            // Get the update rate...
            int nUpdateRate = ExpertConfiguration.Options.SubscriptionRate;
            try
            {
                // If no item has a rate other than -1, FirstOrDefault returns null. The property
                // access then throws, and the catch keeps the configured subscription rate.
                nUpdateRate = LItems.FirstOrDefault(x => x.Properties.UpdateRate != -1).Properties.UpdateRate;
            }
            catch (Exception)
            {
                ;
            }
            if (nUpdateRate == -1)
                nUpdateRate = ExpertConfiguration.Options.SubscriptionRate;

            // A rate of -1 from both the items and the configuration stops the method before any
            // data pool work.
            if (nUpdateRate != -1)
            {
                List<EItem> expertItems = new List<EItem>();
                // With useRemote and a mixed selection, remoteComputerName is "" and that empty
                // name is passed to GetDatapoolServer.
                UAServer DatapoolServer = GetDatapoolServer(useRemote ? remoteComputerName : System.Environment.MachineName);
                string datapoolIdentifier = ((EServer)DatapoolServer).GetIdentifier();

                // A failed connection shows a message, but the items are still built against this
                // server.
                if (!DatapoolServer.Connected)
                {
                    DatapoolServer.Connect();
                    if (!DatapoolServer.Connected)
                    {
                        MessageBox.Show("Could not connect to " + ((EServer)DatapoolServer).GetIdentifier());
                    }
                }
                // reassign the Expert items to this new collection:
                foreach (EItem item in LItems)
                {
                    string serverComputer = item.Server.Computer.BrowsePath;
                    // The data pool names a server of its own computer as GetDatapoolIdentifier does (a CSV archive by its name, not its file).
                    string serverProgID = item.Server.Computer.IsLocal ? item.Server.GetProgIDIdentifier() : item.Server.GetIdentifier();
                    string serverItemID = item.GetItemIdentifier();

                    string nodeID, expertItemID;

                    Boolean translationSuccessful;
                    // Alongside the translated path, the translation returns nodeID, the computer
                    // part that the check below compares with the local computer.
                    string translatedString = Interfaces.TranslatePathToExpert(serverComputer, serverProgID, serverItemID, "->", out nodeID, out expertItemID, out translationSuccessful);

                    if (useRemote)
                    {
                        // Strips the computer name plus the two-character "->" separator. For
                        // example, "PLC1->Srv->Tag" with "PLC1" loses six characters and becomes
                        // "Srv->Tag".
                        translatedString = translatedString.Remove(0, remoteComputerName.Length + 2); //Remove the remote portion path as it will be created in the browse branch.
                    }
                    // After a Yes answer, an item on another computer switches DatapoolServer to
                    // that computer's data pool. The switch carries over to every later item in
                    // the loop. If connecting throws, the local data pool is used instead.
                    if ((nodeID.ToLower() != m_localcomputer.BrowsePath.ToLower()) && (MessageResult == DialogResult.Yes) && (!useRemote))
                    {
                        try
                        {
                            DatapoolServer = GetDatapoolServer(nodeID);  // connect the remote computer..   which should be done before browsing it...
                            if (!DatapoolServer.Connected)
                            {
                                DatapoolServer.Connect();
                                if (!DatapoolServer.Connected)
                                {
                                    MessageBox.Show("Could not connect to " + ((EServer)DatapoolServer).GetIdentifier());
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DatapoolServer = GetDatapoolServer(System.Environment.MachineName);
                        }
                    }
                    else if ((nodeID.ToLower() != m_localcomputer.BrowsePath.ToLower()) && (MessageResult == DialogResult.Yes) && (!useRemote))
                    {
                        translatedString = remoteComputerName + "->" + translatedString;
                    }

                    // The node id is a string identifier in namespace index 2, built from the
                    // translated path. The display name keeps the source item's friendly name.
                    ReferenceDescription ri = new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId(translatedString, 2),
                        BrowseName = new QualifiedName(translatedString),
                        DisplayName = new LocalizedText(item.UserFriendlyName)
                    };

                    // Each item is bound to whichever data pool server is current at this point in
                    // the loop.
                    UAItem itemP = new UAItem(DatapoolServer, ri);

                    expertItems.Add(itemP);
                }
                // The rate handed to the worker is set to 1000 here, whatever value was computed
                // above.
                nUpdateRate = 1000;
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += BackgroundThread_Work;
                bw.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                // The worker receives one argument, a list holding the method, the item list and
                // the rate in that order.
                List<object> paramObjList = new List<object>();
                paramObjList.Add(new MethodToPerform(Method.SubscribeItems));
                paramObjList.Add(expertItems.Cast<EItem>().ToList());
                paramObjList.Add(nUpdateRate);
                bw.RunWorkerAsync(paramObjList);
            }
        }
        #endregion Subscribe to Expert Server

        #region Subscribe from Expert Server

        /// <summary>
        /// Collects the selected items from the last focused source, as the other handlers do, and
        /// sends them back to their original servers through the local computer.
        /// </summary>
        private void TSB_SubscribeFromExpertServer_Click(object sender, EventArgs e)
        {
            List<EItem> lItems = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                {
                    if (IsListInUse(kvp.Key))
                    {
                        foreach (int nIndex in kvp.Key.SelectedIndices)
                        {
                            lItems.Add(m_Listviews[kvp.Key][nIndex]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                lItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                lItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            SubscribeFromExpertServer(lItems);
        }

        /// <summary>
        /// Same gathering as the local handler, but the servers are created on each item's own
        /// computer.
        /// </summary>
        private void TSB_SubscribeFromExpertServerRemote_Click(object sender, EventArgs e)
        {
            List<EItem> lItems = new List<EItem>();
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> kvp in m_Listviews)
                {
                    if (IsListInUse(kvp.Key))
                    {
                        foreach (int nIndex in kvp.Key.SelectedIndices)
                        {
                            lItems.Add(m_Listviews[kvp.Key][nIndex]);
                        }
                    }
                }
            }
            else if (LastFocused == eFocused.LeftTree)
                lItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
            else
                lItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            SubscribeFromExpertServer(lItems, true);
        }

        /// <summary>
        /// Reverses the data pool mapping by reading each selected item's BrowsePath as a data pool
        /// path. It finds the source server and item in that path and creates a DA, REST API or UA
        /// item on a matching server. It then subscribes them on a background worker. Items whose
        /// server fails to connect or throws are left out.
        /// </summary>
        private void SubscribeFromExpertServer(List<EItem> LItems, bool useRemote = false)
        {
            string remoteComputerName = "";
            foreach (EItem item in LItems)
            {

                if (!item.Server.Computer.IsLocal)
                {
                    if ((remoteComputerName != "") &&
                        (remoteComputerName != item.Server.Computer.BrowsePath))
                    {
                        remoteComputerName = "";
                        break;
                    }
                    else if (remoteComputerName == "")
                        remoteComputerName = item.Server.Computer.BrowsePath;
                }
            }
            // Get the update rate...
            int nUpdateRate = -1;
            try
            {
                nUpdateRate = LItems.FirstOrDefault(x => x.Properties.UpdateRate != -1).Properties.UpdateRate;

            }
            catch (Exception)
            {
                ;
            }
            if (nUpdateRate == -1)
                nUpdateRate = ExpertConfiguration.Options.SubscriptionRate;

            if (nUpdateRate != -1)
            {
                List<EItem> expertItems = new List<EItem>();
                // Keyed by the translated ProgID, so items from the same source server share one
                // server object and the server is created once.
                Dictionary<string, EServer> servers = new Dictionary<string, EServer>();
                foreach (EItem item in LItems)
                {
                    string serverComputer = item.Server.Computer.BrowsePath;
                    string serverProgID = item.Server.GetIdentifier();
                    string serverItemID = item.BrowsePath;
                    string serverName = item.UserFriendlyName;
                    EComputer cmpt;
                    // With useRemote, the server is created on the item's own computer. Otherwise
                    // it is created on the local computer, whichever computer the item is on.
                    if (useRemote)
                    {
                        serverComputer = item.Server.Computer.BrowsePath;
                        cmpt = item.Server.Computer;
                    }
                    else
                    {
                        serverComputer = m_localcomputer.BrowsePath;
                        cmpt = m_localcomputer;
                    }
                    string expertItemID, expertProgID, expertServerId;
                    string expertItem;
                    // Splits the data pool path into the item path, the server's ProgID and its
                    // server id, using "->" as the separator.
                    expertItem = Interfaces.TranslatePathFromExpert(
                        serverItemID, out expertItemID, out expertProgID, out expertServerId, "->");
                    // The remote computer prefix and its "->" are removed only when the path
                    // contains them, compared without case.
                    if (useRemote && expertItem.ToLower().Contains(remoteComputerName.ToLower() + "->"))
                    {
                        expertItem = expertItem.Remove(0, remoteComputerName.Length + 2);
                    }
                    ServerInfo si;
                    si = new ServerInfo();
                    si.GUID = expertServerId;
                    si.ProgID = expertProgID;
                    si.Description = expertProgID;
                    // The server type is chosen in order. A REST API URL becomes RestAPI when it
                    // has no "443" or when Compatible accepts it for this computer. Another
                    // absolute URI becomes UA, and anything else becomes DA.
                    if (RestApiServer.IsRestApiUrl(expertProgID) &&
                        (!expertProgID.Contains("443") || RestApiServer.Compatible(expertProgID, serverComputer)))
                    {
                        si.Type = ServerType.RestAPI;
                    }
                    else if ((Uri.IsWellFormedUriString(expertProgID, UriKind.Absolute)) && (expertProgID.Substring(0, 7).ToLower() !=
                            "opc.tcp.")) // is a valid UA server
                    {
                        si.Type = ServerType.UA;
                    }
                    else
                    {
                        si.Type = ServerType.DA;
                    }

                    try
                    {
                        if (!servers.ContainsKey(expertProgID))
                            servers.Add(expertProgID, CreateServerFromServerInfo(cmpt, si));

                        // Connect is called for every item, including items whose server object
                        // was created for an earlier item.
                        servers[expertProgID].Connect();

                        // An item whose server is still not connected is skipped, and no item is
                        // added for it.
                        if (servers[expertProgID].Connected)
                        {
                            if (si.Type == ServerType.DA)
                            {

                                // The DA item is built from a browse element marked as a leaf with
                                // no properties, named by the translated item path.
                                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();

                                be.HasChildren = false;
                                be.IsItem = true;
                                be.ItemName = expertItem;
                                be.Name = serverName;
                                be.Properties = null;
                                expertItems.Add(new OPCItem((Resource)servers[expertProgID], be));
                            }
                            else if (si.Type == ServerType.RestAPI)
                            {
                                expertItems.Add(new RestApiItem((Resource)servers[expertProgID],
                                        expertItem, new ItemProperties() { Description = serverName }));
                            }
                            else if (si.Type == ServerType.UA)
                            {
                                // The UA node id is built from the translated path alone, and the
                                // data pool item's friendly name becomes its display name.
                                ReferenceDescription ri = new ReferenceDescription()
                                {
                                    NodeId = new ExpandedNodeId(expertItem),
                                    BrowseName = new QualifiedName(expertItem),
                                    DisplayName = new LocalizedText(serverName)
                                };
                                expertItems.Add(new UAItem((Resource)servers[expertProgID], ri));
                            }
                            else
                                continue;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Unlike the opposite direction, the worker receives the rate computed above and
                // not a fixed value.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += BackgroundThread_Work;
                bw.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                List<object> paramObjList = new List<object>();
                paramObjList.Add(new MethodToPerform(Method.SubscribeItems));
                paramObjList.Add(expertItems.Cast<EItem>().ToList());
                paramObjList.Add(nUpdateRate);
                bw.RunWorkerAsync(paramObjList);
            }
        }

        #endregion Subscribe from Expert Server

        private void TSB_SubcribeToLocalMimic_Click(object sender, EventArgs e)
        {

        }
    }
}
