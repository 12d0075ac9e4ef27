/*
 * Mirrors a UABranch for a second view of the same server. Browsing delegates to the wrapped
 * expert branch. Each returned UABranch is then wrapped in a UABranchMimic and each UAItem in a
 * UAItemMimic, and only new wrappers are added. The node identity is copied as strings from the
 * expert branch so NodeIdentifier can rebuild it when the non-serialized description is missing.
 */
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Debugging;
using Opc.Ua;
namespace Resources
{
    [Serializable()]
    public class UABranchMimic : EBranch
    {
        [NonSerialized()]
        private ReferenceDescription m_item;
        private string m_nodeidentifier;
        private string m_nodeclass;
        private string m_typedefinition;
        public ReferenceDescription NodeIdentifier => m_item ?? (m_item = new ReferenceDescription() { NodeId = new ExpandedNodeId(m_nodeidentifier), BrowseName = new QualifiedName(UserFriendlyName),
            DisplayName = new LocalizedText(UserFriendlyName), NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass), TypeDefinition = new ExpandedNodeId(m_typedefinition) }); //Added 3.0.1.6

        public UABranch expertbranch;
        public UABranchMimic(Resource parent, UABranch expertbranch) : base(parent, expertbranch.UserFriendlyName)
        {
            this.expertbranch = expertbranch;
            this.m_typedefinition = expertbranch.NodeIdentifier.TypeDefinition?.ToString();//3.0.1.6
            this.m_nodeclass = expertbranch.NodeIdentifier.NodeClass.ToString();
            this.m_nodeidentifier = expertbranch.NodeIdentifier.NodeId?.ToString();
            // BrowsePath comes from UAServerMimic.TrimID with the server's directory separator,
            // not from the expert branch's BrowsePath.
            BrowsePath = UAServerMimic.TrimID(expertbranch, Server.DirectoryPathSeparator);
        }
        public override List<Resource> Browse()
        {
            LogTrace.WriteInfo("17042501 - Entering the Browse for " + UserFriendlyName);
            // The expert branch performs the server browse and its property fetch; this method
            // only translates the result.
            List<Resource> expertresources = expertbranch.Browse();
            foreach (Resource nextresource in expertresources)
            {
                if (nextresource is UABranch)
                {
                    UABranchMimic newbranch = new UABranchMimic(this, nextresource as UABranch);
                    // A wrapper is built for every expert branch on each call but kept only when
                    // its identifier is new, so existing mimic branches keep their own children.
                    if (!Branches.ContainsKey(newbranch.GetIdentifier())) Branches.Add(newbranch.GetIdentifier(), newbranch);
                }
                else if (nextresource is UAItem)
                {
                    UAItemMimic newitem = new UAItemMimic(this, nextresource as UAItem);
                    if (!Items.ContainsKey(newitem.GetItemIdentifier())) Items.Add(newitem.GetItemIdentifier(), newitem);
                    else (Items[newitem.GetItemIdentifier()] as UAItemMimic).UpdateName(nextresource.UserFriendlyName);
                }
            }
            List<Resource> orderedresources = new List<Resource>();
            List<EItem> getpropertiesitems = new List<EItem>();
            if (getpropertiesitems.Count > 0 && Server.Options.GetPropertiesOnBrowse) Server.GetItemProperties(getpropertiesitems);
            orderedresources.AddRange(Branches.Values.Cast<Resource>());
            orderedresources.AddRange(Items.Values.Cast<Resource>());
            // Browsed follows the same rule as UABranch: false when the sole branch is _Expert
            // Diagnostics, otherwise true only if there are children.
            if (Branches.Count == 1 && Branches.Values.FirstOrDefault()?.UserFriendlyName == "_Expert Diagnostics") Browsed = false;
            else Browsed = orderedresources.Count != 0;
            return orderedresources;
        }

        protected override bool ItemExists(string browsepath) => Items.ContainsKey(browsepath);
    }
}
