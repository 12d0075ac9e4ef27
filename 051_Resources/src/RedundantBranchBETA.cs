/*
 * Presents one branch standing for a group of matching branches, one per member of a redundant
 * server, and routes browsing to the wrapped branch of the active member. The constructor chooses
 * a browse path from that branch according to whether Expert Xi or Expert redundancy is involved.
 * Browse queries the current branch and triggers a switch-over when browsing throws or reports an
 * error, then browses again. Children are wrapped as RedundantBranchBETA and RedundantItemBETA
 * objects and cached in Branches and Items between calls.
 */
using System.Linq;
using System.Collections.Generic;
using Resources.Extensions;
using Resources.InterProcess;
using LogTrace = Debugging.LogTrace;
using System;

namespace Resources
{
    /// <summary>
    /// The Beta version take uses all of the logic of the original but is built off the
    /// Redundant Base object. (as is the original).
    /// </summary>
    public class RedundantBranchBETA : EBranch
    {
        #region Fields
        /// <summary>
        /// One wrapped branch per member server. CurrentBranch returns the one whose server equals
        /// the redundant server's CurrentServer, and First throws when none matches.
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
        public RedundantBranchBETA(Resource parent, List<EBranch> wrappedbranches)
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
                // Only two path segments are kept: with more than two, the first is dropped and
                // the next two are joined. "A/B/C/D" gives "B/C", while "A/B" is kept.
                var path = CurrentBranch.BrowsePath.Split(new string[] { CurrentBranch.Server.DirectoryPathSeparator },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                if (path.Count > 2)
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
                // An empty list alone does not force a switch-over; an Error-level message in the
                // drained ResourceInfo queue does.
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

            // Because CurrentBranch is resolved on every access, the second Browse after
            // InitiateSwitchOver runs on the branch matching the server then current. That second
            // call is outside the try block, so its exceptions reach the caller.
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
                    // A child branch is wrapped only on first sight, combining its counterparts
                    // from every member server.
                    if (!BranchExists((r as EBranch).GetIdentifier()))
                    {
                        var bs = (Server as RedundantServer).CreateWrappedBranches(r as EBranch);

                        var rb = new RedundantBranchBETA(this, bs);
                        Branches.Add(rb.GetIdentifier(), rb);
                    }
                }
                else if (r is EItem)
                {
                    // Get the id path for opc items now
                    if ((r as EItem).Server is OPCServer)
                    {
                        //attempt to retrieve the OPC server itemID if the browse is called and it has one.
                        if ((r as EItem).BrowsePath == (r as EItem).UserFriendlyName)
                        {
                            (CurrentBranch.Server as OPCServer).GetItemID(r as EItem);
                        }
                    }
                    // New items are wrapped and cached. Known items keep their wrapper and only
                    // take the values just browsed, so one RedundantItemBETA instance lasts across
                    // browses.
                    if (!ItemExists((r as EItem).GetItemIdentifier()))
                    {
                        var ws = (Server as RedundantServer).CreateWrappedItems(r as EItem);
                        var ri = new RedundantItemBETA(this, ws);
                        Items.Add(ri.GetItemIdentifier(), ri);
                    }
                    else
                    {
                        (Items[(r as EItem).GetItemIdentifier()] as RedundantItemBETA).UpdateItemValues(r as EItem);
                    }
                    if (!HasItems)
                        HasItems = true;
                }
            }
            #endregion

            #region return browse list
            // The full cache is returned, branches before items, and nothing is removed when a
            // member stops reporting a child.
            return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
            #endregion
        }

        #endregion
    }
}
