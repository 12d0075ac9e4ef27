/*
 * Event handlers for the main form's subscription, property-refresh, delete, update-rate and UA
 * monitoring-mode commands. Most handlers first gather the selection from whichever view last had
 * focus: the selected rows of each list view that IsListInUse reports, or the selected node of the
 * left or right tree. Subscription and rate changes are handed to BackgroundThread_Work on a
 * BackgroundWorker as a three-entry list: a MethodToPerform, the item list, then the rate.
 * Property refreshes, deletes and the rate dialog run on plain background threads, and
 * UpdateItemTreeNodes marshals back onto the UI thread before it touches the left tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data;

using Resources;
using Resources.Extensions;

using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Newtonsoft.Json;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Subscription functions

        /// <summary>
        /// Subscribes the selection through the datapool mimic. Each item's path is translated to
        /// an Expert path and wrapped as a UAItem on the datapool of its host, then translated back
        /// to find the real source server. A DA, REST API or UA item is created on a connection to
        /// that server. Items whose server cannot be created or connected are dropped without a
        /// message, and the rest are subscribed in the background.
        /// </summary>
        private void TSB_SubcribeFromLocalMimic_Click(object sender, EventArgs e)
        {
            List<EItem> SelectedItems = new List<EItem>();

            // In a tree the node Tag is cast with as, so a node whose Tag is not an EItem adds a
            // null entry.
            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            SelectedItems.Add(m_Listviews[pair.Key][index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    SelectedItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    SelectedItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            // Items whose server was installed as PreInstalled never take part in this kind of
            // subscription.
            SelectedItems.RemoveAll(x => x.Server.InstallType == ServerConnectionType.PreInstalled);

            // Address ends as the BrowsePath shared by every non-local item, or empty if there are
            // none. Example: remote hosts A, A gives "A"; A, B resets it to "" and stops the loop.
            string Address = "";
            foreach (EItem i in SelectedItems)
                if (!i.Server.Computer.IsLocal)
                {
                    if (Address != "" && Address != i.Server.Computer.BrowsePath)
                    {
                        Address = "";
                        break;
                    }

                    if (Address == "")
                        Address = i.Server.Computer.BrowsePath;
                }

            int iUpdateRate = -1;
            try
            {
                // Takes the rate of the first item whose UpdateRate is not -1. If no item
                // qualifies, FirstOrDefault returns null and the property access throws, which the
                // empty catch absorbs, leaving -1.
                iUpdateRate = SelectedItems.FirstOrDefault(x => x.Properties.UpdateRate != -1).Properties.UpdateRate;
            }
            catch (System.Exception)
            {
            }
            if (iUpdateRate == -1)
                iUpdateRate = Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate;

            // If neither an item nor the configuration gives a rate, nothing is subscribed.
            if (iUpdateRate == -1) return;

            List<EItem> LItems = new List<EItem>();

            // Keyed by the translated ProgID, so items from the same source server share one
            // EServer instance within this click.
            Dictionary<string, EServer> ServerCache = new Dictionary<string, EServer>();
            foreach (EItem node in SelectedItems)
            {
                // The host is resolved from the server's UAServerUrl install setting, not from the
                // item's own computer.
                string strHostname = FindProperComputer(node.Server.InstallSettings[ServerInstallationKeys.UAServerUrl],false,true).BrowsePath;
                // Uses the DataSource setting minus its first seven characters, or the UAServerUrl
                // when DataSource is blank or whitespace.
                string strProgID = String.IsNullOrWhiteSpace(node.Server.InstallSettings[ServerInstallationKeys.DataSource]) ? node.Server.InstallSettings[ServerInstallationKeys.UAServerUrl] : node.Server.InstallSettings[ServerInstallationKeys.DataSource].Remove(0, 7);
                string strTagName = node.BrowsePath;
                string strDisplayName = node.UserFriendlyName;
                EComputer eComputer = new EComputer(null, strHostname);

                // The datapool server is looked up for the same resolved host, so the mimic tag
                // lives on that host's datapool.
                UAServer Datapool = GetDatapoolServer(FindProperComputer(node.Server.InstallSettings[ServerInstallationKeys.UAServerUrl],false,true).BrowsePath);
                string pszTranslatedName, strTranslatedProgId, strActualHostname;
                bool bSwitched;

                string translation = CommonInterfaces.Interfaces.TranslatePathToExpert(strHostname, strProgID, strTagName, "->", out pszTranslatedName, out strTranslatedProgId, out bSwitched);

                //Mimic Tag in Datapool thats name = <Hostname>->DatapoolServer||MimicItem else the UAItem.ItemId will not be unique
                if (strHostname.ToLower() != m_localcomputer.BrowsePath.ToLower()) // not for local systems
                {
                    translation = translation.Remove(0, strHostname.Length + 2);
                }

                // The translated path serves as both the string node id and the browse name. The
                // display name keeps the selected item's friendly name.
                Opc.Ua.ReferenceDescription rt = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(translation, 2), // namespace 2 = Expert Datapool
                    BrowseName = new Opc.Ua.QualifiedName(translation),
                    DisplayName = new Opc.Ua.LocalizedText(node.UserFriendlyName)
                };

                // From here the strings describe the datapool mimic item: strHostname becomes the
                // datapool computer's path, and that value is what the REST compatibility check
                // below sees.
                UAItem Itm = new UAItem(Datapool, rt);

                strHostname = Itm.Server.Computer.BrowsePath;
                strProgID = Resources.Extensions.Extensions.GetIdentifier(Itm.Server);
                strTagName = Itm.BrowsePath;
                strDisplayName = Itm.UserFriendlyName;

                // Splits the mimic path back into the source tag, its ProgID and the actual
                // hostname, which identify the server the item is really read from.
                translation = CommonInterfaces.Interfaces.TranslatePathFromExpert(translation, out pszTranslatedName, out strTranslatedProgId, out strActualHostname, "->");

                // GUID carries the actual hostname, while ProgID and Description both carry the
                // translated ProgID.
                CommonInterfaces.Utilities.ServerInfo si = default(CommonInterfaces.Utilities.ServerInfo);
                si.GUID = strActualHostname;
                si.ProgID = strTranslatedProgId;
                si.Description = strTranslatedProgId;

                // Server type selection: a REST API URL is RestAPI if it does not contain "443" or
                // is Compatible with the host. Any other well-formed absolute URI that passes the
                // prefix check is UA, and everything else is DA.
                if (RestApiServer.IsRestApiUrl(strTranslatedProgId) && (!strTranslatedProgId.Contains("443") || RestApiServer.Compatible(strTranslatedProgId, strHostname)))
                {
                    si.Type = CommonInterfaces.Utilities.ServerType.RestAPI;
                }
                else if (Uri.IsWellFormedUriString(strTranslatedProgId, UriKind.Absolute) && strTranslatedProgId.Substring(0, 7).ToLower() != "opc.tcp.")
                {
                    si.Type = CommonInterfaces.Utilities.ServerType.UA;
                }
                else
                {
                    si.Type = CommonInterfaces.Utilities.ServerType.DA;
                }

                // Any exception from creating, connecting or building the item is swallowed, so
                // only that item is skipped and the loop goes on. An item whose server stays
                // disconnected is also skipped.
                try
                {
                    if (!ServerCache.ContainsKey(strTranslatedProgId))
                        ServerCache.Add(strTranslatedProgId, CreateServerFromServerInfo(eComputer, si));

                    ServerCache[strTranslatedProgId].Connect();

                    if (ServerCache[strTranslatedProgId].Connected)
                        if (si.Type == ServerType.DA)
                        {
                            // Describes a leaf DA item: no children, and the translated path as
                            // the item name the server will be asked for.
                            Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                            be.HasChildren = false;
                            be.IsItem = true;
                            be.ItemName = translation;
                            be.Name = strDisplayName;
                            be.Properties = null;

                            LItems.Add(new OPCItem(ServerCache[strTranslatedProgId], be));
                        }
                        else if (si.Type == ServerType.RestAPI)
                        {
                            // The REST item keeps the display name in its Description property.
                            LItems.Add(new RestApiItem(ServerCache[strTranslatedProgId], translation, new ItemProperties() { Description = strDisplayName }));
                        }
                        else if (si.Type == ServerType.UA)
                        {
                            // Unlike the mimic reference, this node id is built without a
                            // namespace index.
                            Opc.Ua.ReferenceDescription r = new Opc.Ua.ReferenceDescription()
                            {
                                NodeId = new Opc.Ua.ExpandedNodeId(translation),
                                BrowseName = new Opc.Ua.QualifiedName(translation),
                                DisplayName = new Opc.Ua.LocalizedText(strDisplayName)
                            };
                            LItems.Add(new UAItem(ServerCache[strTranslatedProgId], r));
                        }
                        else
                        {
                            continue;
                        }
                }
                catch (System.Exception)
                {
                }

            }
            // Every subscribe and rate change in this file hands BackgroundThread_Work the same
            // order: method, item list, rate.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);
            List<Object> ObjectList = new List<Object>();
            ObjectList.Add(new MethodToPerform(Method.SubscribeItems));
            // Hands the worker a separate List<EItem> instance rather than LItems itself.
            ObjectList.Add(LItems.ToList<EItem>().Cast<EItem>().ToList());
            ObjectList.Add(iUpdateRate);

            bgw.RunWorkerAsync(ObjectList);
        }

        /// <summary>
        /// Subscribes the selection as mimic items on the local machine's datapool. Each item's
        /// path is translated to an Expert path, and the local machine prefix is removed or the
        /// shared remote Address is prepended. Each path is then wrapped as a UAItem on the
        /// datapool. No connection to the source servers is made here.
        /// </summary>
        private void TSB_SubscribeToLocalDatapool_Click(object sender, EventArgs e)
        {
            List<EItem> SelectedItems = new List<EItem>();

            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            SelectedItems.Add(m_Listviews[pair.Key][index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    SelectedItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    SelectedItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            string Address = "";
            DialogResult resu = DialogResult.No;
            foreach (EItem i in SelectedItems)
                if (!i.Server.Computer.IsLocal)
                {
                    if (Address != "" && Address != i.Server.Computer.BrowsePath)
                    {
                        Address = "";
                        break;
                    }

                    if (Address == "")
                        Address = i.Server.Computer.BrowsePath;
                }

            int iUpdateRate = -1;
            try
            {
                iUpdateRate = SelectedItems.FirstOrDefault(x => x.Properties.UpdateRate != -1).Properties.UpdateRate;
            }
            catch (System.Exception)
            {
            }
            if (iUpdateRate == -1)
                iUpdateRate = Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate;

            if (iUpdateRate == -1) return;

            List<EItem> LItems = new List<EItem>();

            // resu is still DialogResult.No at this point, so the datapool is looked up by
            // Environment.MachineName.
            UAServer Datapool =  GetDatapoolServer(resu == DialogResult.Yes ? Address : Environment.MachineName);
            string ProgID = Resources.Extensions.Extensions.GetIdentifier(Datapool);

            // A failed connection only shows a message box. Items are still built and sent to the
            // worker.
            if (!Datapool.Connected)
            {
                Datapool.Connect();
                if (!Datapool.Connected)
                {
                    MessageBox.Show("Could not connect to " + Resources.Extensions.Extensions.GetIdentifier(Datapool));
                }
            }


            foreach (EItem node in SelectedItems)
            {
                string strHostname = node.Server.Computer.BrowsePath;
                string strProgID = Resources.Extensions.Extensions.GetIdentifier(node.Server);
                string strTagName = node.BrowsePath;

                // The ProgID out value overwrites strProgID. Only the returned translation is used
                // afterwards.
                string translation = CommonInterfaces.Interfaces.TranslatePathToExpert(strHostname, strProgID, strTagName, "->", out strProgID, out string strActualHostname, out bool bSwitched);
                // The first "->" segment is compared case-insensitively with the machine name.
                // Example: machine "PC1" and "pc1->S->T" drop 3 + 2 characters, leaving "S->T".
                if (translation.Split(new string[] { "->" }, StringSplitOptions.None)[0].ToLower() == Environment.MachineName.ToLower())
                {
                    translation = translation.Remove(0, Environment.MachineName.Length + 2);
                }
                else
                {
                    // For another host, Address is prepended unless the lowercased first segment
                    // already equals it.
                    if (translation.Split(new string[] { "->" }, StringSplitOptions.None)[0].ToLower() != Address)
                        translation = Address + "->" + translation;
                }

                Opc.Ua.ReferenceDescription rt = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(translation, 2), // namespace 2 = Expert Datapool
                    BrowseName = new Opc.Ua.QualifiedName(translation),
                    DisplayName = new Opc.Ua.LocalizedText(node.UserFriendlyName)
                };

                // Every item goes to the same datapool, whatever server it was selected from.
                UAItem Itm = new UAItem(Datapool, rt);

                LItems.Add(Itm);
            }
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);
            List<Object> ObjectList = new List<Object>();
            ObjectList.Add(new MethodToPerform(Method.SubscribeItems));
            ObjectList.Add(LItems.ToList<EItem>().Cast<EItem>().ToList());
            ObjectList.Add(iUpdateRate);

            bgw.RunWorkerAsync(ObjectList);
        }

        private void TSB_SubcribeLocalMimicToDatapool_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region Delegate declarations

        #endregion

        /// <summary>
        /// Yields nodes depth-first, each parent before its children and siblings in collection
        /// order. Example: A(B, C), D yields A, B, C, D. The sequence is lazy, so it reflects the
        /// tree at enumeration time.
        /// </summary>
        private IEnumerable<TreeNode> GetTreeNodesTopDown(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode node in treeNodes)
            {
                yield return node;

                foreach (TreeNode subNode in GetTreeNodesTopDown(node.Nodes))
                    yield return subNode;
            }
        }

        /// <summary>
        /// Replaces a refreshed item wherever the left tree holds it. Calls from other threads are
        /// re-posted through Invoke and wait for the UI thread. A node matches when its server or
        /// branch holds an item with the same identifier, the same runtime type and the same
        /// computer BrowsePath. If nothing matches, the item is kept in _CSVItemBuffer instead.
        /// </summary>
        private void UpdateItemTreeNodes(EItem _item)
        {
            if (tvLeftTree.InvokeRequired)
            {
                delVoidEItem del = new delVoidEItem(UpdateItemTreeNodes);
                tvLeftTree.Invoke(del, new object[] { _item });
            }
            else
            {
                string strIdentifier = _item.GetItemIdentifier();

                // && binds tighter than ||, so the predicate reads as (server match) || (branch
                // match).
                List<TreeNode> lsTn = GetTreeNodesTopDown(tvLeftTree.Nodes).Where(x =>
                    x.Tag is EServer
                    && (x.Tag as EServer).Items.ContainsKey(strIdentifier)
                    && (x.Tag as EServer).Computer.BrowsePath == _item.Server.Computer.BrowsePath
                    && (x.Tag as EServer).Items[strIdentifier].GetType() == _item.GetType()
                    || (x.Tag is EBranch
                       && (x.Tag as EBranch).Items.ContainsKey(strIdentifier)
                       && (x.Tag as EBranch).Items[strIdentifier].GetType() == _item.GetType()
                       && (x.Tag as EBranch).Items[strIdentifier].Server.Computer.BrowsePath == _item.Server.Computer.BrowsePath)).ToList();

                if (lsTn.Count() > 0)
                {
                    for (int i = 0; i < lsTn.Count(); i++)
                    {
                        if (lsTn[i].Tag is EServer)
                        {
                            (lsTn[i].Tag as EServer).Items[strIdentifier] = _item;
                            // The child node is found by using the item's friendly name as the
                            // node key, and its Tag is swapped for the new item.
                            lsTn[i].Nodes[_item.UserFriendlyName].Tag = _item;
                        }
                        else if (lsTn[i].Tag is EBranch)
                        {
                            (lsTn[i].Tag as EBranch).Items[strIdentifier] = _item;
                        }

                        // Any direct child showing the same identifier is removed and re-added, so
                        // its text and image are rebuilt from the new item.
                        TreeNode tn = lsTn[i].Nodes.OfType<TreeNode>().FirstOrDefault(x => x.Tag is EItem && (x.Tag as EItem).GetItemIdentifier() == _item.GetItemIdentifier());
                        if (tn != null)
                        {
                            RemoveTreeNode(tn);
                            AddTreeNode(lsTn[i], _item);
                        }
                    }
                }
                else
                {
                    // The buffer key is "identifier : computer name : server name", and an
                    // existing key is left untouched, so the first buffered item wins.
                    if (!_CSVItemBuffer.ContainsKey(_item.GetItemIdentifier() + " : " + _item.Server.Computer.UserFriendlyName + " : " + _item.Server.UserFriendlyName))
                        _CSVItemBuffer.Add(_item.GetItemIdentifier() + " : " + _item.Server.Computer.UserFriendlyName + " : " + _item.Server.UserFriendlyName, _item);
                }

            }
        }

        #region TreeView / Listview functions
        /// <summary>
        /// Refreshes properties of the selected UA and OPC items. The selection is grouped by
        /// server identifier and each group is read on its own background thread. A tree selection
        /// of any other type ends the handler, while unsupported list rows are simply skipped.
        /// </summary>
        private void TSMI_UpdateItemProperties_Click(object sender, EventArgs e)
        {
            List<EItem> LItems = new List<EItem>();
            Dictionary<string, List<EItem>> ServerItems = new Dictionary<string, List<EItem>>();


            if (LastFocused == eFocused.ItemListView)
            {
                try
                {
                    foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                    {
                        if (IsListInUse(pair.Key))
                        {
                            foreach (int index in pair.Key.SelectedIndices)
                            {
                                EItem i = m_Listviews[pair.Key][index];

                                if (!(i is UAItem || i is OPCItem))
                                    continue;

                                // List view selections are grouped by server identifier, as
                                // tree selections below are; each group gets its own worker
                                // thread.
                                if (ServerItems.ContainsKey(i.Server.GetIdentifier()))
                                    ServerItems[i.Server.GetIdentifier()].Add(i);
                                else
                                    ServerItems.Add(i.Server.GetIdentifier(), new List<EItem>() { i });
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Errors while reading the list view selection are only logged. Whatever was
                    // grouped before the error is still processed.
                    Debugging.LogTrace.WriteError("18092010 - There was an error creating a trend. Exception: " + ex.Message);
                }
            }
            else
            {

                if (LastFocused == eFocused.LeftTree)
                {
                    EItem Eitem = tvLeftTree.SelectedNode.Tag as EItem;

                    if (!(Eitem is UAItem || Eitem is OPCItem))
                        return;

                    if (ServerItems.ContainsKey(Eitem.Server.GetIdentifier()))
                        ServerItems[Eitem.Server.GetIdentifier()].Add(Eitem);
                    else
                        ServerItems.Add(Eitem.Server.GetIdentifier(), new List<EItem>() { Eitem });
                }
                else
                {
                    EItem Eitem = tvRightTree.SelectedNode.Tag as EItem;

                    if (!(Eitem is UAItem || Eitem is OPCItem))
                        return;

                    if (ServerItems.ContainsKey(Eitem.Server.GetIdentifier()))
                        ServerItems[Eitem.Server.GetIdentifier()].Add(Eitem);
                    else
                        ServerItems.Add(Eitem.Server.GetIdentifier(), new List<EItem>() { Eitem });
                }
            }

            foreach (KeyValuePair<string, List<EItem>> kvp in ServerItems)
            {
                // foreach gives each iteration a fresh kvp, so each thread receives its own
                // server's list.
                Thread bw = new Thread(delegate () { TSMI_UpdateItemPropertiesThread(kvp.Value); });
                bw.IsBackground = true;
                bw.Start();
            }
        }

        /// <summary>
        /// Reads properties for one server's items, taking the server type from the first item. It
        /// then posts one success or failure message to the message list view.
        /// </summary>
        private void TSMI_UpdateItemPropertiesThread(List<EItem> items)
        {
            bool result = false;
            try
            {
                // An empty group returns before any message is posted.
                if (items.Count == 0) return;
                EServer eServer = items.First().Server;

                if (eServer is OPCServer)
                    result = (eServer as OPCServer).GetItemProperties(items, true);
                else if (eServer is UAServer)
                    result = (eServer as UAServer).GetItemProperties(items, true);
                else if (eServer is XiServer)
                    (eServer as XiServer).ReadItems(items);

                // The wording depends on the count: several items name the server, a single item
                // names itself.
                if (!result)
                {
                    ResourceInfo ri = new ResourceInfo(eServer.UserFriendlyName, eServer.Computer.UserFriendlyName);
                    ri.Source = "OPC Expert";
                    ri.MessageLevel = ResourceInfo.Level.Error;
                    ri.ErrorCode = 605102595u;
                    if (items.Count() > 1)
                        ri.Description = "Unable to get item properties from items found in server \"" + eServer.UserFriendlyName + "\"";
                    else
                        ri.Description = "Unable to get item properties from item \"" + items[0].UserFriendlyName + "\"";
                    ResourceQueue resources = new ResourceQueue();
                    resources.Enqueue(ri);
                    SendMessageToListView(resources);
                }
                else
                {
                    ResourceInfo ri = new ResourceInfo(eServer.UserFriendlyName, eServer.Computer.UserFriendlyName);
                    ri.Source = "OPC Expert";
                    ri.MessageLevel = ResourceInfo.Level.Information;
                    ri.ErrorCode = (uint)2264924160;
                    if (items.Count() > 1)
                        ri.Description = string.Format("Succesfully updated {0} item properties from server \"{1}\"", items.Count(), eServer.UserFriendlyName);
                    else
                        ri.Description = "Succesfully updated item properties from item \"" + items[0].UserFriendlyName + "\"";
                    ResourceQueue resources = new ResourceQueue();
                    resources.Enqueue(ri);
                    SendMessageToListView(resources);
                }

            }
            catch (Exception)
            { }
        }

        #endregion

        #region Real-time update functions
        /// <summary>
        /// Removes the selected rows from the real-time list. SelectedListView ends as the last
        /// list in use, and iLastSelectedIndex as the last selected index enumerated. Each removal
        /// also shrinks the virtual size so it stays equal to the backing list's count. The
        /// server-side delete runs on a background thread afterwards.
        /// </summary>
        private void TSMI_Delete_Click(object sender, EventArgs e)
        {
            List<EItem> SelectedItems = new List<EItem>();
            ListView SelectedListView = null;

            int iLastSelectedIndex = -1;
            if (m_Listviews.Count() > 0)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        SelectedListView = pair.Key;
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            SelectedItems.Add(m_Listviews[SelectedListView][index]);
                            iLastSelectedIndex = index;
                        }
                    }
                }
            }

            if (SelectedItems.Count() == 0)
                return;

            // The next row is selected using the index from before removal, so it runs before the
            // backing list shrinks.
            SelectNextItem(SelectedListView, iLastSelectedIndex);

            foreach (EItem i in SelectedItems)
            {
                m_Listviews[SelectedListView].Remove(i);
                (i.Tag as CommonInterfaces.Interfaces.Nodes).Inlistview = false;
                SelectedListView.VirtualListSize--;
            }

            // Re-runs the selection-changed handler so that selection-dependent state follows the
            // shortened list.
            lvRealTimeItems_SelectedIndexChanged(SelectedListView, null);

            // The remaining count is read inside the delegate, so it is taken when the thread
            // runs, not when it is created.
            Thread bw = new Thread(delegate () { DeleteItems(SelectedItems, m_Listviews[SelectedListView].Count()); });
            bw.IsBackground = true;
            bw.Start();
        }

        /// <summary>
        /// Prompts for a new rate until one is applied or the dialog is cancelled.
        /// CheckItemsForNewUpdateRate may shrink the copied list and change the value through its
        /// ref parameters. If items remain, the worker changes the rate. Otherwise the form is
        /// reset to the configured rate and shown again. This runs on the thread started by
        /// TSB_ChangeUpdateRate_Click, so the dialog is shown from that thread.
        /// </summary>
        private void ChangeUpdateRate(List<EItem> Items)
        {
            // Loads a dialog where you can enter the subscription rate

            Resources.Modals.SubscribeForm ofrm = new Resources.Modals.SubscribeForm(Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate);
            // this flag is used to determine if we should show the update rate prompt window again
            //if user change the value, the subscription is cancel, or the update rate is change for all item 
            //flag is set to true
            bool retryFlag = false;

            do
            {
                retryFlag = false;

                if (ofrm.ShowDialog() == DialogResult.OK)
                {
                    int eRateType = ofrm.Result;

                    int value = eRateType;

                    // this list is used to get list of items where we set the Update rate to the value that the user enterred 
                    // if there are item left in this list after we call the CheckItemsForNewUpdateRate, wi will subscribe with the new update rate
                    // otherwise, there is nothing to do for subscription
                    List<EItem> LItems = new List<EItem>(Items);

                    try
                    {
                        CheckItemsForNewUpdateRate(ref LItems, ref value);

                        if (LItems.Count > 0 && (value != -1 || value != 0))
                        {
                            BackgroundWorker bgw = new BackgroundWorker();
                            bgw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);
                            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);
                            List<Object> ObjectList = new List<Object>();
                            ObjectList.Add(new MethodToPerform(Method.ChangeUpdateRate));
                            // The worker gets the full Items list. The filtered LItems only
                            // decides whether the worker starts.
                            ObjectList.Add(Items);
                            ObjectList.Add(value);

                            bgw.RunWorkerAsync(ObjectList);
                        }
                        //else the update rate has already been applied on all items
                        else
                        { 
                            // The connection error is shown only when every server among the
                            // selected items is disconnected. The prompt is shown again either
                            // way.
                            if(Items.GroupBy(i => i.Server).All(i => !i.Key.Connected))
                            {
                                ChangeSubscriptionError(ofrm);
                            }

                            retryFlag = true;
                            ofrm.Result = Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate;
                            ofrm.SetRate(Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate);
                        }
                    }
                    catch (Exception)
                    {
                        // After an exception the error is shown and retryFlag stays false, so the
                        // loop ends.
                        ChangeSubscriptionError(ofrm);
                    }
                }
            } while (retryFlag);
        }

        /// <summary>
        /// Without a parent the message is owned by this form.
        /// </summary>
        private void ChangeSubscriptionError(Form parent = null)
        {
            string sMessage = "Problem: It is not possible to change update rate at this time" + Environment.NewLine + Environment.NewLine +
                              "Cause: OPC Expert lost its connection to data source" + Environment.NewLine + Environment.NewLine +
                              "Recommended Action: Please wait for OPC Expert to establish a connection and try again";
            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(sMessage, "Update rate error", MessageBoxButtons.OK, MessageBoxIcon.Error, parent ?? this, Icon, 340);
        }

        /// <summary>
        /// Called when user click the "Update Rate" toolbar button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TSB_ChangeUpdateRate_Click(object sender, EventArgs e)
        {
            // Collects the selection like the other handlers and opens the rate dialog off the UI
            // thread through ChangeUpdateRate.
            List<EItem> LItems = new List<EItem>();
            Thread bw;

            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            LItems.Add(m_Listviews[pair.Key][index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    LItems.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    LItems.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            bw = new Thread(delegate () { ChangeUpdateRate(LItems); });
            bw.IsBackground = true;
            bw.Start();
        }
        #endregion

        #region Item subscribe modal functions
        /// <summary>
        /// Subscribes the selection at a rate chosen in a dialog. List rows that are already Active
        /// are skipped, but a tree selection is added regardless. Choosing OK also stores the rate
        /// as the configured default used by later prompts. Cancel does nothing.
        /// </summary>
        private void TSB_Subscribe_Click(object sender, EventArgs e)
        {
            List<EItem> Items = new List<EItem>();

            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            if (!pair.Value[index].Active)
                                Items.Add(pair.Value[index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    Items.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    Items.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            Resources.Modals.SubscribeForm frm = new Resources.Modals.SubscribeForm(Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate);

            int iUpdateRate = Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                iUpdateRate = frm.Result;
                Resources.InterProcess.ExpertConfiguration.Options.SubscriptionRate = iUpdateRate;

                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(BackgroundThread_Work);
                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundThread_RunWorkerCompleted);
                List<Object> ObjectList = new List<Object>();
                ObjectList.Add(new MethodToPerform(Method.SubscribeItems));
                ObjectList.Add(Items.ToList<EItem>().Cast<EItem>().ToList());
                ObjectList.Add(iUpdateRate);

                bgw.RunWorkerAsync(ObjectList);
            }
        }
        #endregion

        #region Monitoring mode for UA subscriptions

        /// <summary>
        /// Switches each selected UA item with a UASubscription to sampling mode, one Modify call
        /// per item. Other items are ignored.
        /// </summary>
        private void TSB_Sampling_Click(object sender, EventArgs e)
        {
            List<EItem> Items = new List<EItem>();

            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            Items.Add(pair.Value[index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    Items.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    Items.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            // The Where filter keeps only UAItem instances, so the foreach cast cannot fail.
            foreach (UAItem item in Items.Where(i => i is UAItem))
            {
                UASubscription usu = item.Subscription as UASubscription;
                if (usu != null)
                    usu.Modify(Opc.Ua.MonitoringMode.Sampling, new List<UAItem >{ item});
            }
        }

        /// <summary>
        /// Switches each selected UA item to reporting mode. A UA item without a UASubscription
        /// opens the subscribe dialog through TSB_Subscribe_Click instead, once for every such
        /// item. That handler gathers the whole selection again.
        /// </summary>
        private void TSB_Reporting_Click(object sender, EventArgs e)
        {
            List<EItem> Items = new List<EItem>();

            if (LastFocused == eFocused.ItemListView)
            {
                foreach (KeyValuePair<ListView, List<EItem>> pair in m_Listviews)
                {
                    if (IsListInUse(pair.Key))
                    {
                        foreach (int index in pair.Key.SelectedIndices)
                        {
                            Items.Add(pair.Value[index]);
                        }
                    }
                }
            }
            else
            {
                if (LastFocused == eFocused.LeftTree)
                    Items.Add(tvLeftTree.SelectedNode.Tag as EItem);
                else
                    Items.Add(tvRightTree.SelectedNode.Tag as EItem);
            }

            foreach (UAItem item in Items.Where(i => i is UAItem))
            {
                UASubscription usu = item.Subscription as UASubscription;
                if (usu != null)
                    usu.Modify(Opc.Ua.MonitoringMode.Reporting, new List<UAItem> { item });
                else
                    TSB_Subscribe_Click(sender, e);
            }
        }
        #endregion
    }
}
