/*
 * Provides the shared base for tree nodes that hold child items and child branches, each kept in a
 * dictionary keyed by string identifier. The constructor takes the owning server from the parent
 * chain and builds a separator-joined browse path. It also builds a directory path by copying the
 * parent's entries and appending one for itself. Deletion, child listing and recursive enumeration
 * all walk Items before Branches, so every result lists items ahead of branches. CheckException
 * turns a caught exception into a queued ResourceInfo, or hands it to the base resource's
 * handling, depending on its HRESULT.
 */
using System;
using System.Collections.Generic;
using Debugging;
using Level = Resources.ResourceInfo.Level;

namespace Resources
{
    [Serializable]
    public abstract class EBranch: Resource
    {
        /// <summary>
        /// Set once in the constructor: taken directly when the parent is an EServer, copied from a
        /// parent branch, and otherwise null. CheckException reads Server and Server.Computer, so
        /// it expects this to be set.
        /// </summary>
        public EServer Server { get; internal set; }
        /// <summary>
        /// Derived constructors replace both dictionaries with fresh ones after the base
        /// constructor has run; ItemExists and BranchExists test their keys.
        /// </summary>
        public Dictionary<string, EItem> Items { get; protected set; }
        public Dictionary<string, EBranch> Branches { get; protected set; }

        #region Constructors...
        public EBranch(Resource parent, string sname)
        {
            Parent = parent;
            UserFriendlyName = sname;
            Items = new Dictionary<string, EItem>();
            Branches = new Dictionary<string, EBranch>();
            
            
            if (parent != null)
            {
                // Resolving through the parent branch carries the server down any depth. For
                // example, a table under a sheet under a book gets the server the book took from
                // its EServer parent.
                if (parent is EServer)
                    Server = parent as EServer;
                else if (parent is EBranch)
                    Server = (parent as EBranch).Server;
                else
                    Server = null;
                // For example, parent path "Srv" and name "Book1" give "Srv" + separator +
                // "Book1". The parent's directory entries are copied first, so the list runs from
                // the root down to this node.
                BrowsePath = parent.BrowsePath + DirectoryPathSeparator + sname;
                DirectoryPath.AddRange(parent.DirectoryPath);
            
            }
            else
                BrowsePath = sname;

            // Added last so the final entry describes this node with its runtime type; for a
            // branch with no parent it is the only entry.
            DirectoryPath.Add(new BrowseObject(this.GetType(), sname));
            #endregion
        }

        /// <summary>
        /// Children are deleted depth-first and the dictionaries are then emptied. Removing this
        /// branch from its own parent's dictionary is left to the caller, as DeleteFailedSheets and
        /// DeleteFailedTables do.
        /// </summary>
        public override void Delete()
        {

            foreach (KeyValuePair<string, EItem> kvp in Items)
            {
                kvp.Value.Delete();
            }
            Items.Clear();

            foreach (KeyValuePair<string, EBranch> kvp in Branches)
            {
                kvp.Value.Delete();
            }
            Branches.Clear();
        }

        //returns a list of all branches and items in this particular branch
        public override List<Resource> GetChildResources()
        {
            List<Resource> resources = new List<Resource>();
            foreach (KeyValuePair<string, EItem> kvp in Items)
            {
                resources.Add((Resource)kvp.Value);
            }

            foreach (KeyValuePair<string, EBranch> kvp in Branches)
            {
                resources.Add((Resource)kvp.Value);
            }

            return resources;
        }

        //returns a list of all resources (branches and items) in this particular branch, but also all resources that that is the parent of,
        //and all resources that those resources are the parent of, etc.
        public override List<Resource> EnumerateResources()
        {
            List<Resource> resources = new List<Resource>();
            List<Resource> children = new List<Resource>();

            // This node goes first and each child's own enumeration follows, so nested branches
            // come out in pre-order: B holding branch C holding branch D gives [B, C, D].
            resources.Add(this);

            foreach (KeyValuePair<string, EItem> kvp in Items)
            {
                children.Add((Resource)kvp.Value);
            }

            foreach (KeyValuePair<string, EBranch> kvp in Branches)
            {
                children.Add((Resource)kvp.Value);
            }

            foreach (Resource resource in children)
                resources.AddRange(resource.EnumerateResources());

            return resources;
        }

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in EBranch CheckException method. Exception : " + Environment.NewLine + Environment.NewLine + e.ToString());

            ResourceInfo resInfo = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Level.Error;
            // Cast to uint so the HRESULT can be compared with the unsigned hex case labels.
            resInfo.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);
        
            switch (resInfo.ErrorCode)
            {
                // Only this case falls through to queueing and logging below. It appends the
                // computer's message and does not send it. The other two cases return base text
                // without queueing anything here.
                case 0x80070005: //AccessDeniedException from a trailing item (representing one of the items in the branch) needing custom message, not the default message
                    resInfo.Description += Server.Computer.CheckException(e, false);
                    break;
                case 0x800706BA:  //RPCException needing custom message, not the default message
                    resInfo.Description += string.Format("Status: OPC Expert could not connect to the " + UserFriendlyName +" branch.");
                    resInfo.Description += Environment.NewLine;
                    // The RPC case always passes false, so only the default case forwards the
                    // caller's bSendMessage.
                    resInfo.Description += base.CheckException(e, false);
                    return resInfo.Description;
                default:
                    resInfo.Description += base.CheckException(e, bSendMessage);
                    return resInfo.Description;
            }

            ResourceInfo.EnqueueIfUnique(resInfo);
            LogTrace.WriteError("Branch.cs CheckException method defines this error as: " + Environment.NewLine + resInfo.Description);
            
            return resInfo.Description;
        }

        /// <summary>
        /// Virtual so derived branches can change how an identifier counts as already present;
        /// Browse methods use these to skip duplicates.
        /// </summary>
        protected virtual bool ItemExists(string itemid)
        {
            return Items.ContainsKey(itemid);
        }

        protected virtual bool BranchExists(string branchidentifier)
        {
            return Branches.ContainsKey(branchidentifier);
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

    }
}
