/*
 * Represents one OPC DA branch and fills its Items and Branches from the server's browse results.
 * Browse asks for pages of up to 100 elements and follows the continuation point with BrowseNext.
 * When the server ignores paging or returns nothing, Browse records that in the server's
 * BrowseElementLimit and Options.OPCBrowse20, so later calls go straight to BrowseOld, which makes
 * a single browse call. Both paths merge elements into the existing collections by item name
 * rather than rebuilding them. Both return every branch and then every item held after the merge.
 */
using CommonInterfaces;
using Debugging;
using Opc.Da;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
    [Serializable()]
    public class OPCBranch : EBranch
    {
        /// <summary>
        /// Identifier sent as ItemName when this branch is browsed; it comes from the element's
        /// ItemName, while the display name comes from its Name.
        /// </summary>
        private String m_branchid;

        public String BranchID
        {
            get { return m_branchid; }
            private set { m_branchid = value; }
        }


        public OPCBranch(Resource parent, BrowseElement element): base(parent, element.Name)
        {
            this.m_branchid = element.ItemName;
        }

        private static string GetName(BrowseElement element)
        {
            return element.Name;
        }

        /// <summary>
        /// BrowseElementLimit chooses the path: 0 means paged browsing here, and any other value
        /// hands the work to BrowseOld. This method changes that limit itself when paging fails, so
        /// the fallback holds for later calls on the same server.
        /// </summary>
        public override List<Resource> Browse()
        {

            Opc.ItemIdentifier branchToBrowse = new Opc.ItemIdentifier();
            Opc.Da.BrowseFilters filters = new BrowseFilters();
            // bFirstLoop stays true until one BrowseNext page has been added. tempName holds the
            // lowercased first ItemName of the last page seen and is used to spot a server that
            // repeats the same page.
            bool bFirstLoop = true;
            string tempName = "";
            if (Server is OPCServer)
                if ((Server as OPCServer).BrowseElementLimit != 0)
                    return BrowseOld();

            // Waiting marks a browse in progress. The paging loop below stops once BState reads
            // None, and it is set back to None only after a pass through the merge that does not
            // throw.
            BState = BaseState.Waiting;

            // Page size of 100; the check after paging compares the element count against this
            // same number, so the two must change together.
            filters.MaxElementsReturned = 100;

            // Set additional browse filter values
            filters.ReturnAllProperties = false;
            filters.ReturnPropertyValues = false;

            // Data type, access rights and description are requested with the browse so items can
            // be built from them. With OPCBrowse20 they are fetched separately at the end instead.
            if ((Server as OPCServer).Options.GetPropertiesOnBrowse)
            {
                //Request the additional information be sent for future use on select.
                filters.ReturnPropertyValues = true;
                filters.PropertyIDs = new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION };
            }
            filters.BrowseFilter = 0;

            branchToBrowse.ItemName = m_branchid;
            LogTrace.WriteInfo($"Browsing the {UserFriendlyName}({BrowsePath}) branch...");
            BrowseElement[] browse_list = null;
            List<BrowseElement> completeList = new List<BrowseElement>();
            // Browse replaces this position through its out value. On the OPCBrowse20 path it
            // stays this non-null object, which is why the paging loop also checks OPCBrowse20.
            BrowsePosition rposition = new BrowsePosition(null, filters);

            try
            {
                LogTrace.WriteInfo("The ItemID passed in for the browse is: \"" + branchToBrowse.ItemName + "\"");
                // Connects first if needed, since the calls below go through Server.Pointer.
                if (!Server.Connected)
                    Server.Connect();
                // Automation installs may use the OPCBrowse20 helper, which takes this branch
                // instead of the filters and gives back no continuation point. Other install types
                // always use the library Browse call.
                switch ((Server as OPCServer).InstallType)
                {
                    case Utilities.ServerConnectionType.Automation:
                        if ((Server as OPCServer).Options.OPCBrowse20)
                            browse_list = (Server as OPCServer).OPCBrowse20(this);
                        else
                        {
                            browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                        }
                        break;
                    default:
                        browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                        break;
                }

                if (browse_list != null)
                {
                    // The first element's name is kept for the repeat check in the paging loop. An
                    // empty first page from an Automation server triggers a retry with
                    // OPCBrowse20.
                    if (browse_list.Count() > 0)
                        tempName = browse_list[0].ItemName.ToLower();
                    
                    else if (Server.InstallType == Utilities.ServerConnectionType.Automation)
                    {
                        //Check to see if the server is OPC 1.0a compatable and browses without
                        //The 100 at a time method.
                        try
                        {
                            // If this retry finds elements, the server is switched for good:
                            // OPCBrowse20 is set and the limit is pinned to 1, so the next Browse
                            // call goes to BrowseOld. An exception here is ignored and the empty
                            // first result is kept.
                            browse_list = (Server as OPCServer).OPCBrowse20(this);
                            if (browse_list.Count() > 0)
                            { 
                                (Server as OPCServer).Options.OPCBrowse20 = true;
                                (Server as OPCServer).BrowseElementLimit = 1;//Make sure this server is pinned to 1.
                                LogTrace.WriteImportantInfo($"24011702 - Server {(Server as OPCServer).UserFriendlyName} was switched over to use OPC 2.0 browsing{Environment.NewLine}");
                            }
                        }
                        catch (Exception) { }
                    }

                    // Example: a first page of 100 with a continuation point, then BrowseNext
                    // pages of 100 and 37, gives 237 elements once the position comes back null.
                    completeList.AddRange(browse_list);
                    //Check if the browse includes even more
                    //if its OPC 1.0a then don't bother.
                    if (rposition != null && !(Server as OPCServer).Options.OPCBrowse20)
                    {
                        do
                        {
                            browse_list = (Server.Pointer as Server).BrowseNext(ref rposition);
                            
                            //This is for browse by 100 and browse by many servers. If the first element returned doesn't change, it isn't browsing.
                            if (bFirstLoop)
                                if (browse_list.Count() > 0)
                                {
                                    // If the first BrowseNext page starts with the same name as
                                    // the first page (compared in lower case, so Tag1 matches
                                    // tag1), the server ignored the position. The limit is pinned
                                    // to 1 and the browse restarts in BrowseOld, which discards
                                    // completeList. Only the first BrowseNext page is checked.
                                    if (browse_list[0].ItemName.ToLower() == tempName)
                                    {
                                        (Server as OPCServer).BrowseElementLimit = 1;
                                        LogTrace.WriteImportantInfo(
                                            "100 at a time browsing is not supported for server " + (Server as OPCServer).GuiFriendlyName + ", switching to \"Browse for All\" mode");
                                        return BrowseOld();
                                    }
                                    else
                                        tempName = browse_list[0].ItemName.ToLower();
                                }

                            completeList.AddRange(browse_list);
                            bFirstLoop = false;
                        } while (rposition != null && BState != BaseState.None);
                    }
                }

                // Reached only when the first call returned exactly 100 elements and no BrowseNext
                // page was added. The branch is then browsed again with MaxElementsReturned 0,
                // which the log text below calls unlimited, to tell a branch of exactly 100 from a
                // truncated one.
                if (completeList.Count() == 100 && bFirstLoop && BState != BaseState.None)
                {
                    filters.MaxElementsReturned = 0;
                    rposition = new BrowsePosition(null, filters);
                    switch ((Server as OPCServer).InstallType)
                    {
                        case Utilities.ServerConnectionType.Automation:
                            if ((Server as OPCServer).Options.OPCBrowse20)
                                browse_list = (Server as OPCServer).OPCBrowse20(this);
                            else
                            {
                                browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                            }
                            break;
                        default:
                            browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                            break;
                    }
                    
                    // With more than 100, for example 250, the unlimited result replaces the paged
                    // 100 and the limit is pinned to 1. Fewer than 100 is logged as an error and
                    // the paged 100 are kept. Exactly 100 is accepted without a message.
                    if (browse_list.Count() > 100)
                    {
                        completeList.Clear();
                        completeList.AddRange(browse_list);
                        LogTrace.WriteWarning($"{UserFriendlyName} branch does not support 100 at a time browsing, switching to browsing all at once.");
                        (Server as OPCServer).BrowseElementLimit = 1;
                    }
                    else if (browse_list.Count() < 100)
                    {
                        LogTrace.WriteError($"23120703 - An error occurred browsing the {UserFriendlyName} branch. {Environment.NewLine} Browsing for an unlimited number of elements resaulted with " + browse_list.Count().ToString() + " elements while browsing 100 at a time resulted with " + completeList.Count().ToString() + " elements. " + Environment.NewLine + "Review the DA server settings for " + Server.UserFriendlyName);
                    }

                }

            }
            catch (System.Exception ee)
            {
                LogTrace.WriteError($"An error occurred browsing the {UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}" + ee.ToString());
                // If the server has queued a ResourceInfo, one entry moves from the server's queue
                // to this branch's. Otherwise the exception goes to CheckException. Either way the
                // method goes on and merges whatever was gathered before the failure.
                if (Server.ResourceInfo.Count > 0)
                    this.ResourceInfo.EnqueueIfUnique(Server.ResourceInfo.Dequeue());
                else
                {
                    CheckException(ee);
                }
            }
            LogTrace.WriteInfo($"Finished browsing the {UserFriendlyName}({BrowsePath}) branch...");

            try
            {
                if (completeList != null && completeList.Count() > 0)
                {
                    LogTrace.WriteInfo("Found " + completeList.Count().ToString() + " items in this branch");
                    // The loop runs over a copy. Items are checked and fetched by ItemName but
                    // added under GetItemIdentifier; a match is refreshed in place with
                    // UpdateItemValues instead of being replaced.
                    foreach (BrowseElement browse in completeList.ToList())
                    {
                        if (browse.IsItem)
                        {
                            EItem item = null ;
                            if (!ItemExists(browse.ItemName))
                            {
                                item = new OPCItem(this, browse);
                                Items.Add(item.GetItemIdentifier(), item);
                            }
                            else
                            {
                                //item exists we should update the values of the item.
                                LogTrace.WriteInfo("Item exists, Update the item values");
                                EItem retitem;
                                if (Items.TryGetValue(browse.ItemName, out retitem))
                                    (retitem as OPCItem).UpdateItemValues(browse);
                            }
                            // Any item, new or existing, marks both this branch and its server as
                            // holding items; nothing here clears these flags.
                            HasItems = true;
                            Server.HasItems = true;
                        }
                        else
                        {
                            LogTrace.WriteInfo("element is a branch");
                            // A known branch is not recreated. It is only reattached with this
                            // branch as its Parent, so the children it gathered in earlier browses
                            // stay.
                            if (!BranchExists(browse.ItemName))
                            {
                                OPCBranch newbranch = new OPCBranch(this, browse);
                                Branches.Add(newbranch.GetIdentifier(), newbranch);
                            }
                            else
                                Branches[browse.ItemName].Parent = this;
                        }

                    }

                }
                else
                {
                    LogTrace.WriteInfo($"The {UserFriendlyName} branch was empty");
                }
                // AO1.0 has to get properties manually after it browses.
                if ((Server as OPCServer).Options.OPCBrowse20 && (Server as OPCServer).Options.GetPropertiesOnBrowse)
                {
                    (Server as OPCServer).GetItemProperties(Items.Values.ToList(), false);
                }
            }
            catch (System.Exception e)
            {
                LogTrace.WriteError($"An error occurred browsing the {UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}" + e.ToString());
                // On a merge failure the caller gets an empty list, while Items and Branches keep
                // whatever was merged before the exception.
                return new List<Resource>();
            }

            // The result holds all children, branches first and then items, including ones from
            // earlier browses. Browsed is true only if the list is not empty.
            List<Resource> retList = new List<Resource>();
            retList.AddRange(Branches.Values.Cast<Resource>());
            retList.AddRange(Items.Values.Cast<Resource>());

            Browsed = retList.Count == 0 ? false : true;
            BState = BaseState.None;
            return retList;
        }

        /// <summary>
        /// Single-call browse used once the server has a nonzero BrowseElementLimit. A limit above
        /// 1 asks for at most 100 elements and never calls BrowseNext. A limit of 1 leaves
        /// MaxElementsReturned at its default. A negative limit returns an empty list without
        /// contacting the server. BState is not touched here.
        /// </summary>
        public List<Resource> BrowseOld()
        {

            Opc.ItemIdentifier branchToBrowse = new Opc.ItemIdentifier();
            Opc.Da.BrowseFilters filters = new BrowseFilters();

            //Check for a defined browse limit
            if (Server is OPCServer)
                if ((Server as OPCServer).BrowseElementLimit > 1)
                    filters.MaxElementsReturned = 100;
                else if ((Server as OPCServer).BrowseElementLimit < 1)
                    return new List<Resource>();



            // Set additional browse filter values
            filters.ReturnAllProperties = false;
            filters.ReturnPropertyValues = false;

            if ((Server as OPCServer).Options.GetPropertiesOnBrowse)
            {
                //Request the additional information be sent for future use on select.
                filters.ReturnPropertyValues = true;
                filters.PropertyIDs = new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION };
            }
            filters.BrowseFilter = 0;

            branchToBrowse.ItemName = m_branchid;
            LogTrace.WriteInfo($"Browsing the {UserFriendlyName}({BrowsePath}) branch...");
            BrowseElement[] browse_list = null;
            BrowsePosition rposition = new BrowsePosition(null, filters);

            try
            {
                LogTrace.WriteInfo("The ItemID passed in for the browse is: \"" + branchToBrowse.ItemName + "\"");
                if (!Server.Connected)
                    Server.Connect();
                switch ((Server as OPCServer).InstallType)
                {
                    case Utilities.ServerConnectionType.Automation:
                        if ((Server as OPCServer).Options.OPCBrowse20)
                            browse_list = (Server as OPCServer).OPCBrowse20(this);
                        else
                        {
                            browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                        }
                        break;
                    default:
                        browse_list = (Server.Pointer as Server).Browse(branchToBrowse, filters, out rposition);
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Uses the same error routing as Browse. browse_list stays null afterwards, so the
                // merge logs the branch as empty and returns only what earlier browses left.
                LogTrace.WriteError($"An error occurred browsing the {UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}" + e.ToString());
                if (Server.ResourceInfo.Count > 0)
                    this.ResourceInfo.EnqueueIfUnique(Server.ResourceInfo.Dequeue());
                else
                {
                    CheckException(e);
                }
            }
            LogTrace.WriteInfo($"Finished browsing the {UserFriendlyName}({BrowsePath}) branch...");

            try
            {
                // Unlike Browse, an empty but non-null array is logged as 0 items found rather
                // than as an empty branch.
                if (browse_list != null)
                {
                    
                    LogTrace.WriteInfo("Found " + browse_list.Length.ToString() + " items in this branch");
                    foreach (BrowseElement browse in browse_list.ToList())
                    {
                        if (browse.IsItem)
                        {
                            EItem item = null;
                            if (!ItemExists(browse.ItemName))
                            {
                                item = new OPCItem(this, browse);
                                Items.Add(item.GetItemIdentifier(), item);
                            }
                            else
                            {
                                //item exists we should update the values of the item.
                                LogTrace.WriteInfo("Item exists, Update the item values");
                                EItem retitem;
                                if (Items.TryGetValue(browse.ItemName, out retitem))
                                    (retitem as OPCItem).UpdateItemValues(browse);
                            }
                            HasItems = true;
                            Server.HasItems = true;
                        }
                        else
                        {
                            LogTrace.WriteInfo("element is a branch");
                            if (!BranchExists(browse.ItemName))
                            {
                                OPCBranch newbranch = new OPCBranch(this, browse);
                                Branches.Add(newbranch.GetIdentifier(), newbranch);
                            }
                            else
                                Branches[browse.ItemName].Parent = this;
                        }

                    }

                }
                else
                {
                    LogTrace.WriteInfo($"The {UserFriendlyName} branch was empty");
                }
                // AO1.0 has to get properties manually after it browses.
                if ((Server as OPCServer).Options.OPCBrowse20 && (Server as OPCServer).Options.GetPropertiesOnBrowse)
                {
                    (Server as OPCServer).GetItemProperties(Items.Values.ToList(), false);
                }
            }
            catch (System.Exception e)
            {
                LogTrace.WriteError($"An error occurred browsing the {UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}" + e.ToString());
                return new List<Resource>();
            }

            List<Resource> retList = new List<Resource>();
            retList.AddRange(Branches.Values.Cast<Resource>());
            retList.AddRange(Items.Values.Cast<Resource>());
            // The result has the same shape as in Browse: all branches, then all items, with
            // Browsed set only for a non-empty list.
            Browsed = retList.Count == 0 ? false : true;
            return retList;
        }

    }
}
