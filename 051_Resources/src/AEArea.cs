/*
 * Represents an Alarm and Event area as a browsable branch node and merges the children returned
 * by the server into the branch's cached collections. The constructor takes the display name and
 * the qualified path from a BrowseElement. Browse asks Server.Browse for the current children,
 * adds unseen ones to Items or Branches and re-parents ones already cached. It then returns
 * everything the branch holds, so repeated browses accumulate children rather than replace them.
 */
namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Debugging;
    using Opc;
    using Resources.Extensions;
    using Opc.Ae;

    [Serializable]
    public class AEArea : EBranch
    {
        /// <summary>
        /// The Qualified Name of this Area
        /// </summary>
        public string FullyQualifiedPath { get; private set; }

        /// <summary>
        /// Creates a new <see cref="AEArea"/> instance.
        /// </summary>
        public AEArea(Resource parent, BrowseElement element) : base(parent, GetName(element))
        {
            // The base constructor receives only the element's short name, so the full qualified
            // name is kept here separately.
            FullyQualifiedPath = element.QualifiedName;
        }

        //converts an element to a name
        private static string GetName(BrowseElement element)
        {
            // This method is static because it runs in the base constructor call, before this
            // instance exists; a null element throws here.
            return element.Name;
        }

        /// <summary>
        /// This method browses the contents of this area branch and returns its branches and items.
        /// </summary>
        public override List<Resource> Browse()
        {
            LogTrace.WriteInfo("Browsing the " + UserFriendlyName + "(" + BrowsePath + ") branch...");
            // This stays null if Server.Browse throws, so a failed browse falls through to the
            // empty-branch path below.
            List<Resource> children = null;
            try
            {
                LogTrace.WriteInfo("The ItemID passed in for the browse is: \"" + BrowsePath + "\"");
                children = Server.Browse(this);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred browsing the " + UserFriendlyName + " branch." + Environment.NewLine + "Error is:" + Environment.NewLine + e);
            }
            LogTrace.WriteInfo("Finished browsing the " + UserFriendlyName + "(" + BrowsePath + ") branch...");

            try
            {
                if (children != null && children.Count > 0)
                {
                    LogTrace.WriteInfo("Found " + children.Count + " items in the " + UserFriendlyName + " Area");
                    foreach (Resource element in children)
                    {
                        LogTrace.WriteInfo("    resource name = " + element.UserFriendlyName);
                        LogTrace.WriteInfo("    resource directorypath = " + element.BrowsePath);
                        // Anything that is not an EItem is treated as an EBranch. An entry that is
                        // already cached keeps its existing object and only has its Parent reset
                        // to this area, so the freshly returned instance is dropped.
                        if (element is EItem)
                        {
                            LogTrace.WriteInfo("element is an item");
                            if (!ItemExists(element.BrowsePath))
                            {
                                Items.Add((element as EItem).GetItemIdentifier(), element as EItem);
                            }
                            else
                                Items[element.BrowsePath].Parent = this;
                        }
                        else
                        {
                            LogTrace.WriteInfo("element is a branch");
                            if (!BranchExists((element as EBranch).GetIdentifier()))
                                Branches.Add((element as EBranch).GetIdentifier(), element as EBranch);
                            else
                                Branches[(element as EBranch).GetIdentifier()].Parent = this;
                        }
                    }
                }
                else
                {
                    // A null or zero-length result, including one left by a failed Server.Browse,
                    // raises PropertyChanged with the name EmptyBranch for listeners.
                    LogTrace.WriteInfo("The " + UserFriendlyName + " branch was empty");
                    //when there's nothing else to do, the gui should be update to remove references to that branch:
                    OnPropertyChanged(this, new PropertyChangedEventArgs("EmptyBranch"));
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred browsing the " + UserFriendlyName + " branch." + Environment.NewLine + "Error is:" + Environment.NewLine + e);
                // A failure while merging returns an empty list rather than the partially updated
                // caches.
                return new List<Resource>();
            }

            //return all the elements (even new ones)
            List<Resource> resources = new List<Resource>();
            // The result is every cached branch followed by every cached item, including children
            // from earlier browses that the server did not report this time.
            resources.AddRange(Branches.Values.Cast<Resource>());
            resources.AddRange(Items.Values.Cast<Resource>());
            return resources;
        }
    }

}
