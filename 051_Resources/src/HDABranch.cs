/*
 * Represents a Historical Data Access branch that browses its server and caches the child branches
 * and items it finds. The constructor keeps the server's BrowseElement, and SetUPBranch rebuilds
 * one from the display name when it is absent. Browse connects if needed, passes that element to
 * HDAServer.Browse and wraps new children as HDAItem or HDABranch. It returns all cached children,
 * old and new alike.
 */
namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Debugging;
    using Opc;
    using Resources.Extensions;
    using Opc.Hda;

    [Serializable]
    public class HDABranch : EBranch
    {
        /// <summary>
        /// This field is not serialized, so a deserialized branch starts with it null and relies on
        /// SetUPBranch before browsing.
        /// </summary>
        [NonSerialized]
        BrowseElement m_branch;

        /// <summary>
        /// Creates a new <see cref="HDABranch"/> instance.
        /// </summary>
        public HDABranch(Resource parent, BrowseElement element) : base(parent, GetName(element))
        {
            LogTrace.WriteInfo("Saving the DirectoryPath: \"" + element.ItemName + "\"");
            // The element is kept so that later browses can pass the server's own element back,
            // rather than one rebuilt from the name.
            this.m_branch = element;
        }

        /// <summary>
        /// This method creates a browse element for this branch if none exists yet.
        /// </summary>
        public void SetUPBranch()
        {
            //if the browse element is empty, create a new one
            if (m_branch == null)
            {
                // The rebuilt element uses the display name for both Name and ItemName and is
                // marked as a branch, not an item.
                m_branch = new BrowseElement();
                m_branch.Name = UserFriendlyName;
                m_branch.ItemName = UserFriendlyName;
                m_branch.IsItem = false;
            }
        }

        //converts an element to a name
        private static string GetName(BrowseElement element)
        {
            return element.Name;
        }

        /// <summary>
        /// This method browses the contents of this branch and returns its branches and items.
        /// </summary>
        public override List<Resource> Browse()
        {
            Opc.ItemIdentifier id = new Opc.ItemIdentifier();
            id.ItemName = BrowsePath;
            LogTrace.WriteInfo("Browsing the " + UserFriendlyName + "(" + BrowsePath + ") branch...");
            BrowseElement[] children = null;
            try
            {
                // A failed connect or browse is caught below and leaves children null, which is
                // then logged as an empty branch.
                if (!Server.Connected)
                    Server.Connect();
                LogTrace.WriteInfo("The ItemID passed in for the browse is: \"" + BrowsePath + "\"");
                // This must run before the browse so that m_branch is never null when it is handed
                // to HDAServer.Browse.
                SetUPBranch();
                children = ((HDAServer)Server).Browse(this, m_branch);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred browsing the " + UserFriendlyName + " branch." + Environment.NewLine + "Error is:" + Environment.NewLine + e);
            }
            LogTrace.WriteInfo("Finished browsing the " + UserFriendlyName + "(" + BrowsePath + ") branch...");

            try
            {
                if (children != null)
                {
                    //the cast allows us to iterate on a copy of the collection
                    LogTrace.WriteInfo("Found " + children.Length.ToString() + " items in this branch");
                    foreach (BrowseElement element in children.ToList())
                    {
                        // Each element has its own try, so one malformed element is logged and
                        // skipped while the rest are still processed.
                        try
                        {
                            if (element == null)
                            {
                                LogTrace.WriteInfo("20083117.1");
                            }
                            else if (element.Name == null)
                            {
                                LogTrace.WriteInfo("20083117.2");
                            }
                            else if (element.ItemName == null)
                            {
                                LogTrace.WriteInfo("20083117.3");
                            }

                            LogTrace.WriteInfo("    element.Name = " + element.Name);
                            LogTrace.WriteInfo("    element.ItemName = " + element.ItemName.ToString());
                            if (element.IsItem)
                            {
                                LogTrace.WriteInfo("element is an item");

                                EItem item = null;
                                // Existence is checked by the element's ItemName, while the new
                                // item is stored under its own GetItemIdentifier key.
                                if (!ItemExists(element.ItemName))
                                {
                                    item = new HDAItem(this, element);
                                    Items.Add(item.GetItemIdentifier(), item);
                                    this.HasItems = true;
                                    this.Server.HasItems = true;
                                }
                                // HasItems is raised on both this branch and its server whenever
                                // the browse reports an item, whether or not that item was already
                                // cached.
                                this.HasItems = true;
                                this.Server.HasItems = true;
                            }
                            else
                            {
                                LogTrace.WriteInfo("element is a branch");
                                // Known branches are looked up and re-parented by ItemName, while
                                // new ones are created from the element and keyed by
                                // GetIdentifier.
                                if (!BranchExists(element.ItemName))
                                {
                                    HDABranch item = new HDABranch(this, element);
                                    Branches.Add(item.GetIdentifier(), item);
                                }
                                else
                                {
                                    Branches[element.ItemName].Parent = this;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("20083139 - There was an error with a returned Opc.Hda.BrowseElement. Exception: " + ex.Message);
                        }
                    }
                }
                else
                {
                    // Only a null result reaches here, because a zero-length array just runs the
                    // loop zero times; unlike the area branch, no EmptyBranch notification is
                    // raised.
                    LogTrace.WriteInfo("The " + UserFriendlyName + " branch was empty");
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred browsing the " + UserFriendlyName + " branch." + Environment.NewLine + "Error is:" + Environment.NewLine + e);
                // A failure outside the per-element handler returns an empty list instead of the
                // caches.
                return new List<Resource>();
            }
            //return all the elements (even new ones)
            List<Resource> resources = new List<Resource>();
            // Branches come first, then items, drawn from the whole cache rather than only from
            // this browse's results.
            resources.AddRange(Branches.Values.Cast<Resource>());
            resources.AddRange(Items.Values.Cast<Resource>());
            return resources;
        }
    }
}
