using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Xml.Schema;
using Debugging;
using Resources.Extensions;

namespace Resources
{
    // Basic branch with child resources
    [Serializable]
    public class OpcXmlBranch : EBranch
    {
        /// <summary>
        /// BranchID holds the server's item name for this branch and is sent as the browse target.
        /// The display name comes from element.Name.
        /// </summary>
        private string m_branchid;
        public string BranchID
        {
            get
            {
                return m_branchid;
            }
            private set
            {
                m_branchid = value;
            }
        }

        public OpcXmlBranch(Resource parent, Opc.Da.BrowseElement element)
            : base(parent, element.Name)
        {
            this.m_branchid = element.ItemName;
        }

        private static string GetName(Opc.Da.BrowseElement element)
        {
            return element.Name;
        }

        /// <summary>
        /// Records a branch found by a browse of this branch.
        /// </summary>
        private void BranchCreated(OpcXmlBranch branch)
        {
            Debugging.LogTrace.WriteInfo($"Created the {branch.UserFriendlyName} branch (item ID \"{branch.BranchID}\") under the {this.UserFriendlyName} branch.");
        }

        public override List<Resource> Browse()
        {
            OpcXmlServer server = this.Server as OpcXmlServer;
            Opc.ItemIdentifier branch = new Opc.ItemIdentifier();
            Opc.Da.BrowseFilters filter = new Opc.Da.BrowseFilters();
            // Properties are off by default. With GetPropertiesOnBrowse only data type, access
            // rights and description values are requested.
            filter.ReturnAllProperties = false;
            filter.ReturnPropertyValues = false;

            if (server.Options.GetPropertiesOnBrowse == true)
            {
                filter.ReturnPropertyValues = true;
                filter.PropertyIDs = new Opc.Da.PropertyID[] { Opc.Da.Property.DATATYPE,
                                                      Opc.Da.Property.ACCESSRIGHTS,
                                                      Opc.Da.Property.DESCRIPTION };
            }

            // "all" returns both branches and items in one call.
            filter.BrowseFilter = Opc.Da.browseFilter.all;
            branch.ItemName = this.m_branchid;

            Debugging.LogTrace.WriteInfo($"Browsing the {this.UserFriendlyName}({this.BrowsePath}) branch...");

            Opc.Da.BrowseElement[] branchNodes = null;
            Opc.Da.BrowsePosition position = new Opc.Da.BrowsePosition(null, filter);

            try
            {
                Debugging.LogTrace.WriteInfo($"The ItemID passed in for the browse is: \"{this.BrowsePath}\"");

                if (Server.Connected == false)
                    Server.Connect();

                // For KepServerEx with OPCBrowse20 set, no browse is issued here. branchNodes
                // stays null, the branch is reported empty, and only properties of items already
                // held are fetched below.
                if (server.InstallType != CommonInterfaces.Utilities.ServerConnectionType.KepServerEx)
                    branchNodes = (Server.Pointer as Opc.Da.Server).Browse(branch, filter, out position);
                else
                {
                    if (!server.Options.OPCBrowse20)
                    {
                        branchNodes = (Server.Pointer as Opc.Da.Server).Browse(branch, filter, out position);
                    }
                }

                // Follow the continuation position until the server has returned every element.
                while (branchNodes != null && position != null)
                {
                    Opc.Da.BrowseElement[] moreNodes = (Server.Pointer as Opc.Da.Server).BrowseNext(ref position);
                    if (moreNodes != null)
                        branchNodes = branchNodes.Concat(moreNodes).ToArray();
                }
                    
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError($"An error occurred browsing the {this.UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}{ex.ToString()}");
                // When the server has a queued message, it moves to this branch (only if not
                // already queued there); otherwise the exception is passed to CheckException.
                if (Server.ResourceInfo.Count > 0)
                {
                    this.ResourceInfo.EnqueueIfUnique(Server.ResourceInfo.Dequeue());
                }
                else { CheckException(ex); }
            }

            Debugging.LogTrace.WriteInfo($"Finished browsing the {this.UserFriendlyName}({this.BrowsePath}) branch...");
            try
            {
                if (branchNodes != null)
                {
                    Debugging.LogTrace.WriteInfo($"Found {branchNodes.Length} items in this branch");

                    foreach (var element in branchNodes.ToList())
                    {
                        if (element.IsItem)
                        {
                            EItem item = null;
                            // Existing items are found by element.ItemName, the same key
                            // TryGetValue uses below.
                            if (!this.ItemExists(element.ItemName))
                            {
                                item = new OpcXmlItem((Resource)this, element);

                                this.Items.Add(item.GetItemIdentifier(), item);
                            }
                            else
                            {
                                Debugging.LogTrace.WriteInfo("Item exists, Update the item values");

                                EItem i;
                                if(this.Items.TryGetValue(element.ItemName,out i))
                                {
                                    (i as OpcXmlItem).UpdateItemValues(element);
                                }
                            }
                            this.HasItems = true;
                            Server.HasItems = true;
                        }
                        else
                        {
                            Debugging.LogTrace.WriteInfo("element is a branch");
                            // An existing branch is kept and only re-parented, so its already
                            // browsed children survive.
                            if (!BranchExists(element.ItemName))
                            {
                                OpcXmlBranch branch_node = new OpcXmlBranch(this, element);
                                BranchCreated(branch_node);
                                this.Branches.Add(branch_node.GetIdentifier(), branch_node);
                            }
                            else
                            {
                                // dictionary item doesn't get changed when the parent is changed
                                this.Branches[element.ItemName].Parent = this;
                            }
                        }
                    }
                }
                else
                {
                    Debugging.LogTrace.WriteInfo($"The {this.UserFriendlyName} branch was empty");
                }

                // Properties are fetched in a separate request for all items of this branch,
                // including ones from earlier browses.
                if (server.Options.OPCBrowse20 && server.Options.GetPropertiesOnBrowse == true)
                {
                    server.GetItemProperties(this.Items.Values.ToList(), false);
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError($"An error occurred browsing the {this.UserFriendlyName} branch.{Environment.NewLine}Error is:{Environment.NewLine}{ex.ToString()}");
                // A failure while building children returns an empty list and leaves Browsed as it
                // was.
                return new List<Resource>();
            }

            var returnlist = new List<Resource>();
            returnlist.AddRange(this.Branches.Values.Cast<Resource>().ToList());
            returnlist.AddRange(this.Items.Values.Cast<Resource>().ToList());
            // An empty result leaves Browsed false, so an empty branch is browsed again next time.
            this.Browsed = ((returnlist.Count > 0) ) ? true : false;
            
            return returnlist;
        }
    }
}
