/*
 * Presents one branch that stands for a set of matching branches, one per member of a redundant
 * server. Browsing goes to whichever wrapped branch belongs to the currently active member. The
 * constructor derives the browse path from that branch according to the server kind. Browse lists
 * the current branch and asks the redundant server to switch over on failure, then retries. Each
 * returned child is wrapped in a RedundantBranch or RedundantItem and cached in Branches and Items
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonInterfaces;
using Debugging;
using Resources.Extensions;
using Resources.InterProcess;

namespace Resources
{
    [Serializable]
    public class RedundantBranch : EBranch
    {
        #region Fields
        /// <summary>
        /// One wrapped branch per member server. CurrentBranch returns the one whose server is the
        /// redundant server's current server, and First throws if none matches.
        /// </summary>
        List<EBranch> m_branches;
        #endregion

        #region Properties
        public EBranch CurrentBranch
        {
            get
            {
                return m_branches.First(b => b.Server == (Server as RedundantServer).CurrentServer);
            }
        }
        public string BranchID
        {
            get;
            private set;
        }
        #endregion

        #region Constructors
        public RedundantBranch(Resource parent, List<EBranch> wrappedbranches)
            : base(parent, wrappedbranches.First().UserFriendlyName)
        {
            m_branches = wrappedbranches;
            var id = "";
            // If Expert Servers are involved, the IDs are different and have to be updated here
            if (CurrentBranch.Server.GetIdentifier().Contains(XiServer.ExpertXiDiscoveryURL))
            {
                id = CurrentBranch.BrowsePath.Replace(CurrentBranch.Server.Computer.BrowsePath, "");
                BrowsePath = this.Server.UserFriendlyName + id;
                id = BrowsePath.Insert(0, this.Server.Computer.BrowsePath + Server.DirectoryPathSeparator);
                BrowsePath = id;
            }
            // If the Expert Server is part of a redundant system, special care needs to be taken here...
            else if ((Server as RedundantServer).IsExpertRedundancy)
            {
                // In Expert redundancy, the path is split on the separator, one leading segment is
                // dropped when there are more than two, and the first two remaining are joined.
                // "A/B/C/D" becomes "B/C", while "A/B" stays "A/B".
                var path = CurrentBranch.BrowsePath.Split(new string[] { CurrentBranch.Server.DirectoryPathSeparator },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                if(path.Count > 2)
                    path.RemoveAt(0);
                BrowsePath = path[0] + Server.DirectoryPathSeparator + path[1];
            }
            else
                BrowsePath = ResourceTransformations.GetBranchIdentifier(CurrentBranch);
        }
        #endregion

        #region Methods

        public override List<Resource> Browse()
        {
            #region local variables
            List<Resource> result = new List<Resource>();
            List<Resource> currentbrowse = new List<Resource>();
            bool switchover = false;
            #endregion

            #region Entire Branch/Items population and wrapping
            //****************************
            //Fill existing items/branches
            //****************************

            try
            {
                foreach (var o in CurrentBranch.DirectoryPath)
                {
                    LogTrace.WriteInfo(o.Name);
                }
                LogTrace.WriteInfo("Path: " + CurrentBranch.BrowsePath);
                currentbrowse = CurrentBranch.Browse();
                // An empty result counts as a failure only if the branch's queued ResourceInfo
                // messages include an Error; the loop also drains the queue.
                if (currentbrowse.Count == 0)
                {
                    while (CurrentBranch.ResourceInfo.Count > 0)
                        if (CurrentBranch.ResourceInfo.Dequeue().MessageLevel == Resources.ResourceInfo.Level.Error)
                            switchover = true;
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred browsing the " + CurrentBranch.Server.UserFriendlyName + " server on computer " + CurrentBranch.Server.Computer.UserFriendlyName);
                LogTrace.WriteError(e.ToString());
                switchover = true;
            }

            // CurrentBranch is looked up again on each access, so the retry after
            // InitiateSwitchOver uses whichever branch matches the server then current. The retry
            // sits outside the try block, so its exceptions propagate to the caller.
            if (switchover)
            {
                (Server as RedundantServer).InitiateSwitchOver();
                foreach (var o in CurrentBranch.DirectoryPath)
                {
                    LogTrace.WriteInfo(o.Name);
                }
                LogTrace.WriteInfo("Path: " + CurrentBranch.BrowsePath);
                currentbrowse = CurrentBranch.Browse();
            }

            foreach (var r in currentbrowse)
            {
                if (r is EBranch)
                {
                    // A new child branch is wrapped together with its counterparts from all
                    // members; already cached branches are kept and not rebuilt.
                    if (!BranchExists((r as EBranch).GetIdentifier()))
                    {
                        var bs = (Server as RedundantServer).CreateWrappedBranches(r as EBranch);
                        var rb = new RedundantBranch(this, bs);
                        Branches.Add(rb.GetIdentifier(), rb);
                    }
                }
                else if (r is EItem)
                {
                    // Get the id path for opc items now
                    if ((r as EItem).Server is OPCServer)
                    {
                        if ((r as EItem).BrowsePath == (r as EItem).UserFriendlyName)
                        {
                            (CurrentBranch.Server as OPCServer).GetItemID(r as EItem);
                        }
                    }
                    // An item already cached is refreshed with the latest values instead of being
                    // recreated, so the same RedundantItem instance persists across browses.
                    if (!ItemExists((r as EItem).GetItemIdentifier()))
                    {
                        var ws = (Server as RedundantServer).CreateWrappedItems(r as EItem);
                        var ri = new RedundantItem(this, ws);
                        Items.Add(ri.GetItemIdentifier(), ri);
                    }
                    else
                    {
                        (Items[(r as EItem).GetItemIdentifier()] as RedundantItem).UpdateItemValues(r as EItem);
                    }
                    if (!HasItems)
                        HasItems = true;
                }
            }
            #endregion

            #region return browse list

            //****************
            //Return new items
            //****************
            return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
            #endregion
        }

        #endregion
    }
}
