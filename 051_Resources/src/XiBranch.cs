/*
 * Represents one branch of an Xi server's address space. Browse builds a path from the names of
 * the XiBranch entries in DirectoryPath and asks the server for the objects under it. It merges
 * them into Items and Branches: leaves become validated XiItem objects, other objects become child
 * XiBranch objects, and AE and HDA entries are passed over. CheckException turns Xi faults into
 * ResourceInfo entries on this branch and leaves other exceptions to the base class.
 */
using Resources.Extensions;
using Debugging;
using System;
using System.Collections.Generic;
using System.Linq;
using Xi;

namespace Resources
{
    [Serializable()]
    public class XiBranch : EBranch
    {
        /// <summary>
        /// BrowsePath is replaced by the element's LocalId only when both InstanceId and LocalId
        /// are present; otherwise it keeps the value set by the base constructor.
        /// </summary>
        public XiBranch(Resource parent, Xi.Contracts.Data.ObjectAttributes element) : base(parent, GetName(element))
        {
            if (element.InstanceId != null && element.InstanceId.LocalId != null)
                this.BrowsePath = element.InstanceId.LocalId;
        }

        private static string GetName(Xi.Contracts.Data.ObjectAttributes element)
        {
            return element.Name;
        }

        /// <summary>
        /// For a parent path Plant and the name Line1, the result is Plant, then the separator,
        /// then Line1.
        /// </summary>
        private System.String CreateDirectoryPath()
        {
            return this.Parent.BrowsePath + DirectoryPathSeparator + this.UserFriendlyName;
        }

        public override List<Resource> Browse()
        {
            // This prevents the server from being null in situations where this is called without having been connected.
            if (!Server.Connected) Server.Connect();

            List<Xi.Contracts.Data.ObjectAttributes> response = new List<Xi.Contracts.Data.ObjectAttributes>();
            IEnumerable<Xi.Contracts.Data.ObjectAttributes> enumResult = null;
            Xi.Contracts.Data.FindCriteria findCriteria = new Xi.Contracts.Data.FindCriteria();
            findCriteria.StartingPath = new Xi.Contracts.Data.ObjectPath(true);
            List<String> tempSplit = new List<string>();
            // Only XiBranch entries of DirectoryPath become path elements; for example, branches
            // Area1 then Line2 give the elements Area1 and Line2.
            foreach (BrowseObject bo in DirectoryPath.Where(i => i.ResourceType==typeof(XiBranch)))
                tempSplit.Add(bo.Name);
            findCriteria.StartingPath.Elements.AddRange(tempSplit);

            try
            {
                enumResult = (Server.Pointer as Xi.Client.Base.API.IXiContext).FindObjects(findCriteria, 1000); //For larger operations this needs to be smaller
            }
            catch (System.Exception e)
            {
                // A failed FindObjects call goes to CheckException with no message sent and yields
                // an empty list; Items and Branches are left as they were.
                LogTrace.WriteError($"an exception occurred browsing {UserFriendlyName}: {e.ToString()}");
                CheckException(e, false);
                return new List<Resource>();
            }

            if (enumResult != null)
            {
                // If FindObjects returns null, response stays empty and nothing is added.
                response = enumResult.ToList();
            }

            foreach (var element in response)
            {

                // Apart from AE and HDA objects, each element is sorted by its first role: OpcLeaf
                // means an item, and anything else means a branch.
                if (element.InstanceId.ResourceType == "AE" || element.InstanceId.ResourceType == "HDA")
                {
                }
                else if (element.Roles[0].LocalId == "OpcLeaf")
                {
                    //Check if Accessable
                    if (element.NotAccessible || !element.IsReadable)
                    {
                        LogTrace.WriteWarning("Expert found the item: " + element.Name + " but it is marked as inaccessible or not readable.  Ignoring it.");
                        continue;
                    }

                    // New items are keyed by GetItemIdentifier and validated right after they are
                    // added; existing ones are found by LocalId and refreshed in place.
                    if (!ItemExists(element.InstanceId.LocalId))
                    {
                        XiItem i = new XiItem(this, element);
                        Items.Add(i.GetItemIdentifier(), i);
                        i.Validate();
                    }
                    else
                    {
                        //This item already exists, we should just update the values.
                        EItem item;
                        Items.TryGetValue(element.InstanceId.LocalId, out item);
                        (item as XiItem).UpdateItemValues(element);
                    }
                }
                else
                {
                    if (element.NotAccessible)
                    {
                        LogTrace.WriteWarning("Expert found the branch: " + element.Name + " but it is marked as inaccessible.  Ignoring it.");
                        continue;
                    }
                    // Branches are matched by Name rather than by LocalId as items are, and an
                    // existing branch is left untouched.
                    if (!BranchExists(element.Name))
                    {
                        XiBranch b = new XiBranch(this, element);
                        Branches.Add(b.GetIdentifier(), b);
                    }
                }
            }
            // The flags follow the total item count, which includes items kept from earlier
            // browses; they are set here and never cleared.
            if (Items.Count > 0)
            {
                if (!HasItems)
                    HasItems = true;
                if (!Server.HasItems)
                    Server.HasItems = true;
            }

            List<Resource> returnList = new List<Resource>(Branches.Values.Cast<Resource>());
            returnList.AddRange(new List<Resource>(Items.Values.Cast<Resource>()));

            Browsed = returnList.Count == 0 ? false : true;
            return returnList;
        }

        /// <summary>
        /// Xi faults take their error code and text from the XiFault detail and are queued on this
        /// branch; all other exceptions go to the base handler. A FaultException without that
        /// XiFault detail type also goes to the base handler.
        /// </summary>
        public override String CheckException(System.Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in EBranch CheckException method. Exception : " + Environment.NewLine + Environment.NewLine + e.ToString());
            // The ResourceInfo is filled in before the type test but is used only for Xi faults;
            // other exceptions reach the base with just the exception and the flag.
            ResourceInfo resInfo = new ResourceInfo(this.Server.UserFriendlyName, this.Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
            if (e is System.ServiceModel.FaultException<Xi.Contracts.Data.XiFault>)
            {
                // The fault's ErrorCode and ErrorText become the entry's code and description, and
                // that description is also returned to the caller.
                resInfo.ErrorCode = (e as System.ServiceModel.FaultException<Xi.Contracts.Data.XiFault>).Detail.ErrorCode;
                resInfo.Description = (e as System.ServiceModel.FaultException<Xi.Contracts.Data.XiFault>).Detail.ErrorText;
                this.ResourceInfo.EnqueueIfUnique(resInfo);
                LogTrace.WriteError("XiBranch.cs CheckException method defines this error as: " + Environment.NewLine + resInfo.Description);

                return resInfo.Description;
            }
            else
                return base.CheckException(e, bSendMessage);
        }
    }
}
