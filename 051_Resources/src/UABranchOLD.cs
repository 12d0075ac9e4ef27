/*
 * Represents an OPC UA node that is shown as a branch, built from a ReferenceDescription returned
 * by a server browse. The constructor stores the node id, node class and type definition as
 * strings with fallbacks, and uses the node id's identifier as BrowsePath. Browse connects the
 * owning Server if needed, browses hierarchical references from this node through the session, and
 * sorts the results into child branches (Object, ObjectType) and items (Variable, Method). New
 * children are added and known items refreshed. Property reads may follow for new variables, and
 * all cached children are returned.
 */
using System.Linq;
using Resources.Extensions;

namespace Resources
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Opc.Uaold;
    using Opc.Uaold.Client;

    #endregion

    /// <summary>
    /// Branch reference
    /// </summary>
    [Serializable]
    public class UABranchOLD : EBranch
    {

      #region Members
      /// <summary>
      /// Excluded from serialization; NodeIdentifier and Browse recreate it when it is null.
      /// </summary>
      [NonSerialized]
      private ReferenceDescription m_item;

      private string             m_nodeidentifier;
      private string             m_nodeclass;
      private string             m_typedefinition;
      #endregion

      #region Public members
      /// <summary>
      /// A rebuilt description takes both BrowseName and DisplayName from UserFriendlyName, so it
      /// may differ from the one the server originally returned.
      /// </summary>
      public ReferenceDescription NodeIdentifier
      {
         get
         {
            if (m_item == null)
            {
               m_item = new ReferenceDescription
               {
                  NodeId           = new ExpandedNodeId(m_nodeidentifier),
                  BrowseName       = new QualifiedName(UserFriendlyName),
                  DisplayName      = new LocalizedText(UserFriendlyName),
                  NodeClass        = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass),
                  TypeDefinition   = new ExpandedNodeId(m_typedefinition)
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
      /// <param name="item">Node-id item (Parameters, Names, etc.)</param>
      public UABranchOLD(Resource parent, ReferenceDescription item)
         : base(parent, item.DisplayName.Text)
      {
         // The original description is kept as is until serialization drops it.
         m_item = item;
         // A missing type definition falls back to FolderType and an Unspecified node class to
         // Object, so a later Enum.Parse in NodeIdentifier receives a real NodeClass name.
         if (item.TypeDefinition == null)
         {
            m_typedefinition = ObjectTypeIds.FolderType.ToString();
         }
         else
         {
            m_typedefinition = item.TypeDefinition.ToString();
         }
         if (item.NodeClass == NodeClass.Unspecified)
         {
            m_nodeclass = NodeClass.Object.ToString();
         }
         else
         {
            m_nodeclass = item.NodeClass.ToString();
         }
         // A null NodeId leaves both values null; BrowsePath keeps only the identifier part, e.g.
         // "Motor" for a node id written "ns=2;s=Motor".
         m_nodeidentifier = item.NodeId?.ToString();
         BrowsePath       = item.NodeId?.Identifier?.ToString();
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

         // Connection is made lazily on the first browse.
         if (!Server.Connected) Server.Connect();

         List<Resource> resources = new List<Resource>();
         List<EItem> items = new List<EItem>();


         // If the session is still not connected, the method logs an error and returns only
         // children cached by earlier browses.
         if (((SessionClient)(Server.Pointer as Session)).Connected)
         {

            // Only NodeId is filled in here because that is all the browse call below needs.
            if (m_item == null)
            {
               Debugging.LogTrace.WriteInfo("17042502 - Item node is null: " + UserFriendlyName);
               m_item = new ReferenceDescription
               {
                  NodeId = new ExpandedNodeId(m_nodeidentifier)
               };
            }

            Debugging.LogTrace.WriteInfo("17042503 - Creating a new browser for: " + UserFriendlyName);

            // Restricting to HierarchicalReferences yields the node's children rather than every
            // reference it has.
            Browser
            browser = new Browser(Server.Pointer as Session)
            {
               ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences
            };

            ReferenceDescriptionCollection
            references = new ReferenceDescriptionCollection();

            // A failed browse is logged and swallowed; references stays empty, so the cached
            // children are returned unchanged.
            try
            {
               Debugging.LogTrace.WriteInfo("17042504 - Starting a new browse for: " + UserFriendlyName);
               references = browser.Browse((NodeId)m_item.NodeId);
               Debugging.LogTrace.WriteInfo("17042505 - Finished the browse for: " + UserFriendlyName);
            } catch (Exception ex)
            {
               Debugging.LogTrace.WriteError("An error occurred browsing the branch: " + UserFriendlyName + ".  The error was: " + ex.ToString());
            }

            Debugging.LogTrace.WriteInfo("17042506 - Start searching through returned list for: " + UserFriendlyName);
            foreach (ReferenceDescription reference in references)
            {
               
               Resource resource = null;

               if ((reference.NodeId.IdType == IdType.Numeric) && (reference.NodeId.Identifier.ToString() == "61"))
               {
                  continue;
               }

               // The switch compares the enum's name; Object and ObjectType both become child
               // branches, Variable and Method become items, and any other class is only logged.
               switch (reference.NodeClass.ToString())
               {
                  case "Object":
                     // A branch already known by its node id string is left in place, so repeated
                     // browses do not duplicate children.
                     if (!BranchExists(reference.NodeId.ToString()))
                     {
                        resource = new UABranchOLD(this, reference as ReferenceDescription);
                        Branches.Add((resource as EBranch).GetIdentifier(), resource as EBranch);
                     }
                     break;

                  case "ObjectType":
                     {
                        if (!BranchExists(reference.NodeId.ToString()))
                        {
                           resource = new UABranchOLD(this, reference as ReferenceDescription);
                           Branches.Add((resource as EBranch).GetIdentifier(), resource as EBranch);
                        }
                        break;
                     }

                  case "Variable":
                     {
                        if (!ItemExists(reference.NodeId.ToString()))
                        {
                           resource = new UAItemOLD(this, reference);
                           // Items are keyed by the full node id string, the same key ItemExists
                           // checks; only newly created variables go into the list used for
                           // property reads.
                           Items.Add(reference.NodeId.ToString(), resource as UAItemOLD);
                           items.Add(resource as UAItemOLD);
                        }
                        else
                        {
                           // A variable seen before keeps its instance and has its values
                           // refreshed from the new reference.
                           EItem item = null;
                           if (Items.TryGetValue(reference.NodeId.ToString(), out item))
                           {
                              (item as UAItemOLD)?.UpdateItemValues(reference);
                           }
                        }
                        // HasItems is set whether the variable was new or already cached.
                        HasItems = true;
                        break;
                     }

                  case "Method":
                     {
                        if (!ItemExists(reference.NodeId.ToString()))
                        {
                           resource = new UAItemOLD(this, reference);
                           // Methods are added to Items but not to the property-read list.
                           Items.Add(reference.NodeId.ToString(), resource as EItem);
                        }
                        else
                        {
                           EItem item = null;
                           if (Items.TryGetValue(reference.NodeId.ToString(), out item))
                           {
                              (item as UAItemOLD)?.UpdateItemValues(reference);
                           }

                           
                        }
                        HasItems = true;
                        break;
                     }

                  default:
                     {
                        // Nodes of other classes are dropped, with their display name, class and
                        // browse name written as warnings.
                        Debugging.LogTrace.WriteWarning("Not shown: " + reference.DisplayName?.ToString());
                        Debugging.LogTrace.WriteWarning("NodeClass: " + reference.NodeClass.ToString());
                        Debugging.LogTrace.WriteWarning("     " + reference.BrowseName?.ToString());
                        break;
                     }
               }
            }

            Debugging.LogTrace.WriteInfo("17042507 - Done searching through returned list for: " + UserFriendlyName);

         }
         else Debugging.LogTrace.WriteError("Not connected, cannot browse " + UserFriendlyName + " branch on " + Server.UserFriendlyName + " server.");


         // Properties are fetched only for variables created in this call and only when the server
         // option asks for it.
         if (items.Count > 0 && Server.Options.GetPropertiesOnBrowse) Server.GetItemProperties(items, false);

         // The result holds all cached children, including ones from earlier browses.
         resources.AddRange(Branches.Values.Cast<Resource>());
         resources.AddRange(Items.Values.Cast<Resource>());

         
         // A lone child branch named "_Expert Diagnostics" leaves Browsed false; otherwise Browsed
         // is true only when there is at least one child.
         if (Branches.Count == 1 && Branches.Values.FirstOrDefault()?.UserFriendlyName == "_Expert Diagnostics")
         {
              Browsed = false;
         } else Browsed = resources.Count > 0;

         return resources;
      }



      #endregion

      #region Protected methods

      /// <summary>
      /// Checks only the keys of Items, which are full node id strings.
      /// </summary>
      protected override bool ItemExists(string browsepath)
      {
         return Items.ContainsKey(browsepath);
      }

    #endregion
   }
}
