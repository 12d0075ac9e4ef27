/*
 * Starts background browses for a computer and handles every background worker's completion on the
 * UI thread. CheckForMoreBrowseTypesOLD sets the computer's BrowseCount, then starts one
 * BrowseSpecific worker for each browse type flagged in DefaultBrowseType, with its completion
 * routed back to BackgroundThread_RunWorkerCompleted. The completion handler reads the method tag
 * in the first slot of the worker's result list and dispatches on it. It adds the returned
 * resources to both trees, posts summary messages to the list view and starts further
 * endpoint-discovery or subscription workers. The handler shares the bExpanding flag with the rest
 * of the form and resets resources' BState when a browse finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Each queued worker gets the same three-entry argument list: a BrowseSpecific method tag,
        /// the computer and the single browse type to search for. The BrowseSpecific case of the
        /// completion handler later reads the computer and browse type back from slots 1 and 2 of
        /// the result.
        /// </summary>
        private List<Resources.Resource> CheckForMoreBrowseTypesOLD(Resources.EComputer eComputer)
        {
            eComputer.BrowseCount = 0;
            var noBrowsesQueued = true;
            var WaitingToBeConnected = new List<Resources.Resource>();
            // All and Classic use fixed counts here instead of counting names in the enum's text.
            if (eComputer.DefaultBrowseType == Resources.EComputer.BrowseType.All) eComputer.BrowseCount = 9;
            else if (eComputer.DefaultBrowseType == Resources.EComputer.BrowseType.Classic) eComputer.BrowseCount = 6;
            else eComputer.BrowseCount = eComputer.DefaultBrowseType.ToString().Split(',', ';').Count();
            // Each flag test is independent, so a combined DefaultBrowseType starts several
            // workers that run at the same time against the same eComputer.
            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.DA) != 0)
            {
                noBrowsesQueued = false;
                // The DoWork and RunWorkerCompleted handlers must be attached before
                // RunWorkerAsync, or the worker would do nothing and its result would never be
                // handled.
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                // The slot order of this list (method tag, computer, browse type) is the order the
                // completion handler indexes the results in.
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.DA);
                work.RunWorkerAsync(args);
            }

            // CSV starts no worker, so it is taken back off the count it added above.
            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.CSV) != 0)
            {
                eComputer.BrowseCount--;
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.AE) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.AE);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.HDA) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.HDA);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.SQL) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.SQL);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.UA) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.UA);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.Xi) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.Xi);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.MQTT) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.MQTT);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.REST) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.REST);
                work.RunWorkerAsync(args);
            }

            if ((eComputer.DefaultBrowseType & Resources.EComputer.BrowseType.XMLDA) != 0)
            {
                noBrowsesQueued = false;
                var work = new BackgroundWorker();
                work.DoWork += BackgroundThread_Work;
                work.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                var args = new List<object>();
                args.Add(new MethodToPerform(Method.BrowseSpecific));
                args.Add(eComputer);
                args.Add(Resources.EComputer.BrowseType.XMLDA);
                work.RunWorkerAsync(args);
            }

            // Only when no worker was started and nothing is left to count is the computer's state
            // cleared. For example, with CSV alone the count is 1, the CSV step brings it to 0,
            // and BState is set to None.
            if (noBrowsesQueued)
                if (!(eComputer.BrowseCount > 0))
                    if (!(eComputer.BState == Resources.Resource.BaseState.None))
                        eComputer.BState = Resources.Resource.BaseState.None;

            return WaitingToBeConnected;
        }

        /// <summary>
        /// Every worker that attaches this handler must return a List&lt;object&gt; whose first
        /// entry is a MethodToPerform; the remaining slots depend on the method.
        /// </summary>
        private void BackgroundThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Tree and list updates must happen on the UI thread. When the event arrives on
            // another thread, the same handler is re-entered through Invoke on tvLeftTree with the
            // same arguments.
            if (tvLeftTree.InvokeRequired)
            {
                var d = new delvoidObjectRunWorkerCompletedEventArgs(BackgroundThread_RunWorkerCompleted);
                tvLeftTree.Invoke(d, sender, e);
            }
            else
            {
                try
                {
                    var results = new List<object>();
                    // If the worker threw, reading e.Result throws instead of returning a value;
                    // that exception and any failed cast end up in the outer catch below.
                    results = (List<object>) e.Result;
                    var work = (MethodToPerform) results[0];
                    var elapsed = work.StartTime - DateTime.Now;

                    // Cases that are not listed fall to default, which throws into the outer
                    // catch, so each method tag a worker can return here needs a case.
                    switch (work.Method)
                    {
                        // The worker has disconnected the server and sent its messages; the server's state change redraws its node.
                        case Method.DisconnectServer:
                        case Method.Write:
                            break;
                        case Method.Read:
                            break;
                        case Method.Delete:
                            break;
                        case Method.Browse:
                            // Slot 1 is the tree node that was browsed; its Tag carries the
                            // resource, and slot 2, when present, holds the children found.
                            if (results[1] != null)
                            {
                                var tn = results[1] as TreeNode;
                                var resourceResult = tn.Tag as Resources.Resource;

                                // A non-computer resource whose entry returned by Peek is an error
                                // only has its messages posted; no children are added. The else-if
                                // below runs only while the node is still attached to a TreeView.
                                if (!(resourceResult is Resources.EComputer) && resourceResult.ResourceInfo.Count > 0 &&
                                    resourceResult.ResourceInfo.Peek()?.MessageLevel ==
                                    Resources.ResourceInfo.Level.Error)
                                    SendMessageToListView(resourceResult.ResourceInfo);
                                else if (tn.TreeView != null)
                                {
                                    // Results with fewer than three entries leave the list empty,
                                    // so nothing is added and the node counts as having no
                                    // children.
                                    var children = new List<Resources.Resource>();
                                    if (results.Count >= 3)
                                        children = results[2] as List<Resources.Resource>;

                                    // Puts the cursor back to the default now that the browse has
                                    // finished.
                                    tn.TreeView.Cursor = DefaultCursor;

                                    // Redrawing of both trees is suspended while children are
                                    // added. The finally block below resumes it even if adding a
                                    // node throws.
                                    tvLeftTree.BeginUpdate();
                                    tvRightTree.BeginUpdate();
                                    try
                                    {
                                    // A copy of the list is iterated, and resources filtered out
                                    // by ShouldDisplayResource are skipped before anything is
                                    // added; a node they still had (a UA method shown before
                                    // Methods was unticked) leaves the trees.
                                    foreach (var res in children.ToList())
                                    {
                                        if (!ShouldDisplayResource(res))
                                        {
                                            (res.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree?.Remove();
                                            (res.Tag as CommonInterfaces.Interfaces.Nodes)?.tnRightTree?.Remove();
                                            continue;
                                        }
                                        // The resource is registered with AddResourceNode first
                                        // and then given tree nodes by AddTreeNode; the return
                                        // value of AddResourceNode is not checked in this case.
                                        AddResourceNode(res);

                                        AddTreeNode(res);
                                    }

                                    // The node is expanded only if it ended up with at least one
                                    // child node.
                                    if (tn.FirstNode != null)
                                    {
                                        tn.Expand();
                                        tn.EnsureVisible();
                                        try
                                        {
                                            // After EnsureVisible, the horizontal scroll position
                                            // is moved 20 units to the left while its vertical
                                            // position is kept.
                                            var scrollPosition = GetTreeViewScrollPos(tn.TreeView);
                                            var newX = scrollPosition.X - 20;
                                            // Move the scroll position to the left
                                            var newPosition = new Point(newX, scrollPosition.Y);
                                            SetTreeViewScrollPos(tn.TreeView, newPosition);
                                        }
                                        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                                        {
                                            // No user32 (Mono on Linux): the node stays where EnsureVisible put it.
                                        }
                                    }
                                    else
                                    {
                                        // With no child nodes to expand, the shared expanding flag
                                        // is cleared here.
                                        bExpanding = false;
                                    }

                                    }
                                    finally
                                    {
                                        // Both trees are resumed in the same order they were
                                        // suspended.
                                        tvLeftTree.EndUpdate();
                                        tvRightTree.EndUpdate();
                                    }
                                    // An empty browse of a network node shows a hint about adding
                                    // a computer by hand.
                                    if (children.Count == 0)
                                        if (resourceResult is Resources.ENetwork)
                                            ShowToolTip(tn,
                                                "You can right-click->Add Computer to add a computer manually");

                                    // Messages the resource collected during the browse are posted
                                    // before the summary message below.
                                    if (resourceResult.ResourceInfo.Count > 0)
                                        SendMessageToListView(resourceResult.ResourceInfo);

                                    // The computer name in the summary is taken from the resource
                                    // itself, its server's computer or its branch's server's
                                    // computer; any other type keeps "N/A". The checks run in
                                    // order, so a later matching type overwrites an earlier one.
                                    var computerName = "N/A";
                                    if (resourceResult is Resources.EComputer)
                                        computerName = resourceResult.UserFriendlyName;
                                    if (resourceResult is Resources.EServer)
                                        computerName = (resourceResult as Resources.EServer).Computer
                                            .UserFriendlyName;
                                    if (resourceResult is Resources.EBranch)
                                        computerName = (resourceResult as Resources.EBranch).Server.Computer
                                            .UserFriendlyName;

                                    // Computers get no summary message here.
                                    if (resourceResult is Resources.EComputer)
                                    {
                                    }
                                    else
                                    {
                                        var infoOp = new Resources.ResourceInfo(
                                            "N/A",
                                            computerName);
                                        infoOp.Source = "OPC Expert";
                                        infoOp.MessageLevel = Resources.ResourceInfo.Level.Information;
                                        infoOp.ErrorCode = 0x87000000;
                                        infoOp.DestinationComputerName = null;
                                        // Only EItem and EBranch children are counted. For
                                        // example, 3 branches and 5 items give "found 3 folders
                                        // and 5 items"; other child types are not counted.
                                        var items = children.Where(t => t is Resources.EItem).ToList();
                                        var folders = children.Where(t => t is Resources.EBranch).ToList();
                                        // A browse that left the resource in the Fail state turns
                                        // the message into an error that names the resource
                                        // instead of reporting counts.
                                        if (resourceResult.BState == Resources.Resource.BaseState.Fail)
                                        {
                                            infoOp.MessageLevel =
                                                Resources.ResourceInfo.Level.Error;
                                            infoOp.ErrorCode = 0x8700000E;
                                            infoOp.Description = "OPC Expert was unable to browse " +
                                                                 resourceResult.GetResourceTypeString(false) + " \"" +
                                                                 resourceResult.UserFriendlyName + "\"";
                                        }
                                        else
                                        {
                                            infoOp.Description =
                                                $"Done Browsing {resourceResult.GetResourceTypeString(false)} \"{resourceResult.UserFriendlyName}\" and found {folders.Count()} folders and {items.Count()} items";
                                        }

                                        // For OPC servers and branches, infoOp is passed by ref,
                                        // so DABrowseStragityFinishMessage can change or replace
                                        // the message before it is sent.
                                        if (resourceResult is Resources.OPCServer ||
                                            resourceResult is Resources.OPCBranch)
                                            DABrowseStragityFinishMessage(resourceResult, ref infoOp);

                                        // The date is stamped after any changes above, right
                                        // before the message is queued.
                                        infoOp.Date = DateTime.Now;

                                        var outQ = new Resources.ResourceQueue();
                                        outQ.Enqueue(infoOp);

                                        //sendtolistview pulls from result.Resources                                    
                                        SendMessageToListView(outQ);
                                    }


                                    // Each Xi or UA server found gets its own worker to discover
                                    // its endpoints.
                                    if (children.Exists(r => r is Resources.XiServer))
                                    {
                                        Debugging.LogTrace.WriteInfo("Getting server endpoints...");
                                        foreach (var r in children.Where(o => o is Resources.XiServer))
                                        {
                                            var s = (Resources.XiServer) r;
                                            // No RunWorkerCompleted handler is attached, so the
                                            // discovery result never reaches this switch;
                                            // DiscoverEndPoints has no case here and would
                                            // otherwise hit the throwing default.
                                            var BW = new BackgroundWorker();
                                            BW.DoWork += BackgroundThread_Work;
                                            var E_args = new List<object>();
                                            E_args.Add(new MethodToPerform(Method.DiscoverEndPoints));
                                            E_args.Add(s);
                                            BW.RunWorkerAsync(E_args);
                                        }
                                    }

                                    if (children.Exists(r => r is Resources.UAServer))
                                    {
                                        Debugging.LogTrace.WriteInfo("Getting server endpoints...");
                                        foreach (var r in children.Where(o => o is Resources.UAServer))
                                        {
                                            var s = (Resources.UAServer) r;
                                            var BW = new BackgroundWorker();
                                            BW.DoWork += BackgroundThread_Work;
                                            var E_args = new List<object>();
                                            E_args.Add(new MethodToPerform(Method.DiscoverEndPoints));
                                            E_args.Add(s);
                                            BW.RunWorkerAsync(E_args);
                                        }
                                    }

                                    // Servers are written to the XML cache only when the first
                                    // child's Parent is the local computer; that single check
                                    // decides for the whole list.
                                    if (children.Count > 0)
                                        if (children.First().Parent == m_localcomputer)
                                            foreach (var entry in children.Where(r => r is Resources.EServer))
                                                AddServerToXMLCache((Resources.EServer) entry);
                                }
                                else
                                {
                                    // When the node has left the tree, only the collected messages
                                    // are posted.
                                    if (resourceResult.ResourceInfo.Count > 0)
                                        SendMessageToListView(resourceResult.ResourceInfo);
                                }

                                // Runs for both attached and detached nodes, after the messages
                                // have been posted.
                                RunRightClickNodeCheck(resourceResult);
                                if (resourceResult is Resources.EComputer)
                                {
                                }
                                else
                                {
                                    // After a browse, every resource except a computer has its
                                    // BState cleared to None.
                                    if (!(resourceResult.BState == Resources.Resource.BaseState.None))
                                        resourceResult.BState = Resources.Resource.BaseState.None;
                                }
                            }

                            break;
                        // Slots 1 to 3 hold the computer, the browse type searched for and the
                        // servers found. These are the values CheckForMoreBrowseTypesOLD passed
                        // in, plus the result.
                        case Method.BrowseSpecific:
                            var eComp = results[1] as Resources.EComputer;
                            var browseType = (Resources.EComputer.BrowseType) results[2];
                            var servers = (List<Resources.EServer>) results[3];
                            // A server that AddResourceNode reports as new gets tree nodes; one it
                            // rejects as already present gets a NameRefresh update instead.
                            foreach (var s in servers)
                            {
                                if (AddResourceNode(s))
                                    AddTreeNode(s);
                                else //already exists; update it
                                    ResourceFormUpdate(s, new PropertyChangedEventArgs("NameRefresh"));

                                // UA servers start endpoint discovery with no completion handler,
                                // the same as after a general browse.
                                if (s is Resources.UAServer)
                                {
                                    var server = s as Resources.UAServer;
                                    var BW = new BackgroundWorker();
                                    BW.DoWork += BackgroundThread_Work;
                                    var E_args = new List<object>();
                                    E_args.Add(new MethodToPerform(Method.DiscoverEndPoints));
                                    E_args.Add(server);
                                    BW.RunWorkerAsync(E_args);
                                }
                            }

                            // If Tag is not a Nodes object, the null-conditional makes the whole
                            // expression null, so the else branch clears bExpanding.
                            if ((eComp.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree.FirstNode != null)
                            {
                                (eComp.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree.Expand();
                            }
                            else
                            {
                                bExpanding = false;
                            }

                            var state = eComp.UserFriendlyName;
                            var logicalBrowseType = browseType.ToString();
                            var infoOp2 = new Resources.ResourceInfo("N/A", state);
                            infoOp2.Source = "OPC Expert";
                            infoOp2.MessageLevel = Resources.ResourceInfo.Level.Information;
                            infoOp2.ErrorCode = 0x87000000;
                            infoOp2.DestinationComputerName = null;
                            // The noun follows the count: exactly 1 gives "found 1 server.", any
                            // other count, including 0, gives "servers".
                            infoOp2.Description =
                                $"Done Browsing computer \"{state}\" for servers of type {logicalBrowseType} and found {servers.Count()} {(servers.Count() == 1 ? "server" : "servers")}.";
                            infoOp2.Date = DateTime.Now;
                            var outQ2 = new Resources.ResourceQueue();
                            outQ2.Enqueue(infoOp2);
                            SendMessageToListView(outQ2);
                            RunRightClickNodeCheck(eComp);

                            break;
                        // This case has its own try/catch, so a failure here is only written to
                        // the trace log and never reaches the outer handler's event-log write.
                        case Method.AsyncPortScanComputer:
                            try
                            {
                                var tn = results[1] as TreeNode;
                                var computer = tn.Tag as Resources.EComputer;
                                // Slot 3 is the list of ports; slot 2 is not read. A null list
                                // skips the whole case, including the right-click check.
                                var ports = (List<int>) results[3];

                                if (ports != null)
                                {
                                    foreach (var port in ports)
                                    {
                                        var ad = new Opc.Ua.ApplicationDescription();
                                        ad.DiscoveryUrls = new Opc.Ua.StringCollection();
                                        ad.DiscoveryUrls.Add("opc.tcp://" + computer.BrowsePath + ":" +
                                                             port.ToString() + "/");
                                        var server = new Resources.UAServer(computer, ad);
                                        server.DiscoverySource = Resources.EServer.ServerDiscoveryType.PortScan;

                                        // Tree nodes are added only for a server AddResourceNode
                                        // accepts, but endpoint discovery below starts for every
                                        // port's server either way.
                                        if (AddResourceNode(server)) AddTreeNode(server);

                                        if (server != null)
                                        {
                                            var BW = new BackgroundWorker();
                                            BW.DoWork += BackgroundThread_Work;
                                            var E_args = new List<object>();
                                            E_args.Add(new MethodToPerform(Method.DiscoverEndPoints));
                                            E_args.Add(server);
                                            BW.RunWorkerAsync(E_args);
                                        }

                                        // The expand-or-clear check repeats for each port, so the
                                        // computer node expands as soon as it has any child.
                                        if ((computer.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree.FirstNode !=
                                            null)
                                        {
                                            (computer.Tag as CommonInterfaces.Interfaces.Nodes)?.tnLeftTree.Expand();
                                        }
                                        else
                                        {
                                            bExpanding = false;
                                        }
                                    }

                                    RunRightClickNodeCheck(computer);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The full exception text is logged.
                                Debugging.LogTrace.WriteError("Error in asyncportscan: " + ex.ToString());
                            }

                            break;
                        // Both method tags share this handling. Slots 1 to 3 hold the items, the
                        // requested rate and the original rate, and a fifth slot, when present,
                        // holds a subscribe flag.
                        case Method.SubscribeItems:
                        case Method.ChangeUpdateRate:
                            var arg = new SubscriptionRateFilter();
                            var itemList = results[1] as List<Resources.EItem>;
                            arg.iRate = (int) results[2];
                            var iRateOriginal = (int) results[3];
                            var bSubscribe = false;
                            // A missing fifth slot means false.
                            if (results.Count == 5)
                                bSubscribe = (bool) results[4];
                            var itemsIncludingTrendItems = new List<Resources.EItem>();
                            // A changed rate without the subscribe flag takes the whole item list;
                            // this assigns the same list object. Otherwise only items that pass
                            // IsAboveRate are kept, in a new list.
                            if (arg.iRate != iRateOriginal && !bSubscribe)
                                itemsIncludingTrendItems = itemList;
                            else
                                itemsIncludingTrendItems = itemList.Where(arg.IsAboveRate).ToList();

                            // The loop runs over a copy because itemsIncludingTrendItems can be
                            // the same object as itemList, and adding to a list while enumerating
                            // it throws.
                            foreach (var item in itemList.ToList())
                                if (item is Resources.EVirtualItem)
                                {
                                    var vItem = item as Resources.EVirtualItem;
                                    // A virtual item is added once, on its first EItem input whose
                                    // server's MaxUpdateRate is above the requested rate; the
                                    // break stops checking further inputs.
                                    foreach (Resources.EItem input in vItem.InputItems.Where(t => t is Resources.EItem))
                                        if (input.Server.MaxUpdateRate > arg.iRate)
                                        {
                                            itemsIncludingTrendItems.Add(item);
                                            break;
                                        }

                                    // Virtual items with no destination, or with a trend item as
                                    // destination, skip the destination-server check.
                                    if (vItem.DestinationItem == null) continue;
                                    if (vItem.DestinationItem is Resources.TrendItem) continue;
                                    if (vItem.DestinationItem.Server.MaxUpdateRate > arg.iRate)
                                        itemsIncludingTrendItems.Add(item);
                                }

                            Debugging.LogTrace.WriteInfo("SubscribeItems at a rate of " + arg.iRate);
                            Debugging.LogTrace.WriteInfo("BadItems count: " +
                                                         itemsIncludingTrendItems.Count());

                            try
                            {
                                // Both the list and the rate are passed by ref, so the list
                                // checked below is whatever CheckItemsForNewUpdateRate left in it.
                                CheckItemsForNewUpdateRate(ref itemsIncludingTrendItems, ref arg.iRate);
                                if (itemsIncludingTrendItems.Count() > 0)
                                {
                                    // Any remaining items are resubmitted as a SubscribeItems
                                    // worker at the configured SubscriptionRate. Its completion
                                    // comes back to this same case.
                                    var backGroundWorker2 = new BackgroundWorker();
                                    backGroundWorker2.DoWork += BackgroundThread_Work;
                                    backGroundWorker2.RunWorkerCompleted += BackgroundThread_RunWorkerCompleted;
                                    var args2 = new List<object>();
                                    args2.Add(new MethodToPerform(Method.SubscribeItems));
                                    args2.Add(itemsIncludingTrendItems.ToList());
                                    args2.Add(Resources.InterProcess.ExpertConfiguration.Options
                                        .SubscriptionRate);
                                    backGroundWorker2.RunWorkerAsync(args2);
                                }
                            }
                            catch (Exception z)
                            {
                                Debugging.LogTrace.WriteError("21041303 - Exception: " + z.Message);
                            }

                            break;
                        case Method.ConnectToServer:
                            // A finished connect attempt ends any pending expand.
                            if (bExpanding) bExpanding = false;
                            break;
                        case Method.GetItemProperties:
                            // The computer and server names come from the first item alone; an
                            // empty list makes First throw into the outer catch.
                            var itemLst = results[1] as List<Resources.EItem>;
                            var itemComputerName = itemLst.First().Server.Computer.UserFriendlyName;
                            var serverName = itemLst.First().Server.UserFriendlyName;
                            var info = new Resources.ResourceInfo(
                                "N/A",
                                itemComputerName);
                            info.Source = "OPC Expert";
                            info.MessageLevel = Resources.ResourceInfo.Level.Information;
                            info.ErrorCode = 0x87000000;
                            info.DestinationComputerName = null;
                            // For example, a list of 12 items gives "Completed retrieving the item
                            // properties for 12 items."
                            info.Description = "Completed retrieving the item properties for " +
                                               itemLst.Count.ToString() + " items.";
                            info.Date = DateTime.Now;
                            var outQ3 = new Resources.ResourceQueue();
                            outQ3.Enqueue(info);

                            SendMessageToListView(outQ3);
                            break;

                        // The exception thrown here is caught just below, so an unhandled method
                        // tag is logged rather than crashing the form.
                        default:
                            throw new NotImplementedException("Runworkercompleted: The work method: " +
                                                              work.ToString() +
                                                              " is not implemented.  This is an internal OPC Expert Error.");
                    }
                }
                catch (Exception ex)
                {
                    // Catch errors in the RunWorkerCompleted callback rather than allow any thrown exceptions to crash OPC expert.
                    Debugging.LogTrace.WriteError(
                        $@"24020201 - An error occurred in the {typeof(BackgroundWorker)} RunWorkerCompleted callback. Error: {ex}");
                    // Besides the trace log, the failure is written to the event log under "OPC
                    // Expert", with the two method names inserted into the message as examples.
                    WriteEventError(
                        "OPC Expert",
                        $@"An error occurred during a method operation (Example: ""{Method.ConnectToServer}"" or ""{Method.SubscribeItems}""). The method could not be determined as the error occurred prior to recognizing the method operation. Error: {ex}");
                }
            }
        }
    }
}
