using System.Linq;

namespace Resources
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Opc.Uaold;
    using Opc.Uaold.Client;
    using Extensions;

    #endregion

    /// <summary>
    /// Resource mimic object.  This used to do a quick browse without reading the opc server.
    /// </summary>
    [Serializable]
    public class UABranchMimicOLD : EBranch
    {
        #region Members
      /// <summary>
      /// Not serialized, so after deserialization this is null and NodeIdentifier rebuilds it from
      /// the three string fields.
      /// </summary>
      [NonSerialized]
      private ReferenceDescription m_item;

      private string m_nodeidentifier;
      private string m_nodeclass;
      private string m_typedefinition;
      public UABranchOLD expertbranch;
        #endregion

        #region Public members
        /// <summary>
        /// Builds the description once and caches it; the constructor stores m_nodeclass from
        /// NodeClass.ToString(), so Enum.Parse gets a valid name.
        /// </summary>
        public ReferenceDescription NodeIdentifier
      {
         get
         {
            if (m_item == null)
            {
               m_item = new ReferenceDescription
               {
                  NodeId = new ExpandedNodeId(m_nodeidentifier),
                  BrowseName = new QualifiedName(UserFriendlyName),
                  DisplayName = new LocalizedText(UserFriendlyName),
                  NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass),
                  TypeDefinition = new ExpandedNodeId(m_typedefinition)
               };
            }
            return m_item;
         }
      }


        #endregion

        #region Constructor
        /// <summary>
        /// Creates a client branch instance with the (provided by opc) information
        /// </summary>
        /// <param name="parent">Parent resource (Server)</param>
        /// <param name="expertbranch">Branch that is mirrored</param>
        public UABranchMimicOLD(Resource parent, UABranchOLD expertbranch)
        : base(parent, expertbranch.UserFriendlyName)
        {
            // Reading expertbranch.NodeIdentifier may make the expert branch build its own cached
            // description; a null TypeDefinition or NodeId leaves the matching string null.
            this.expertbranch = expertbranch;
            this.m_typedefinition = expertbranch.NodeIdentifier.TypeDefinition?.ToString();
            this.m_nodeclass = expertbranch.NodeIdentifier.NodeClass.ToString();
            this.m_nodeidentifier = expertbranch.NodeIdentifier.NodeId?.ToString();
            BrowsePath = UAServerMimic.TrimID(expertbranch, Server.DirectoryPathSeparator);
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Browsing items and folders
        /// </summary>
        /// <returns>List of resources (folder and items)</returns>
        public override List<Resource> Browse()
        {
            Debugging.LogTrace.WriteInfo("17042501 - Entering the Browse for " + UserFriendlyName);

            // The expert branch's Browse connects if needed, queries the server and returns all of
            // its cached children, not only new ones.
            List<Resource> resources = expertbranch.Browse();

            foreach(Resource item in resources)
            {
                if (item is UABranchOLD)
                {
                    UABranchMimicOLD availableresource = new UABranchMimicOLD(this, item as UABranchOLD);
                    // A new mimic is built for every child, but it is stored only if its
                    // identifier is not yet present, so earlier instances survive repeated
                    // browses.
                    if (!Branches.ContainsKey(availableresource.GetIdentifier()))
                    {
                        Branches.Add(availableresource.GetIdentifier(), availableresource);
                    }
                }
                else if (item is UAItemOLD)
                {
                    UAItemMimicOLD availableresource = new UAItemMimicOLD(this, item as UAItemOLD);
                    // For items, a duplicate identifier does not add a second entry but refreshes
                    // the stored mimic's name from the expert item.
                    if (!Items.ContainsKey(availableresource.GetItemIdentifier()))
                    {
                        Items.Add(availableresource.GetItemIdentifier(), availableresource);
                    }
                    else
                    {
                        (Items[availableresource.GetItemIdentifier()] as UAItemMimicOLD).UpdateName(item.UserFriendlyName);
                    }
                }
            }

            List<Resource> resourceslist = new List<Resource>();
            List<EItem> items = new List<EItem>();

            if (items.Count > 0 && Server.Options.GetPropertiesOnBrowse) Server.GetItemProperties(items, false);

            // The result is every cached child of this mimic, including ones added by earlier
            // browses.
            resourceslist.AddRange(Branches.Values.Cast<Resource>());
            resourceslist.AddRange(Items.Values.Cast<Resource>());

            // A lone child branch named "_Expert Diagnostics" counts as not browsed; for example
            // one such branch and no items gives Browsed false, while one other branch gives true.
            if (Branches.Count == 1 && Branches.Values.FirstOrDefault()?.UserFriendlyName == "_Expert Diagnostics")
            {
                Browsed = false;
            }
            else Browsed = resourceslist.Count > 0;

            return resourceslist;
        }



        #endregion

        #region Protected methods

        /// <summary>
        /// Existence is checked only against the keys of Items.
        /// </summary>
        protected override bool ItemExists(string browsepath)
      {
         return Items.ContainsKey(browsepath);
      }

    #endregion
    }
}
