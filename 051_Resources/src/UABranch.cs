/*
 * Represents an OPC UA object node as a browsable branch and fills its child collections from the
 * server. Browse connects if needed and runs an OPC UA Browser over hierarchical references from
 * the node. It files each returned reference into Branches (objects and object types) or Items
 * (variables and methods). M_browser_MoreReferences does the same filing for each continuation
 * batch and asks the user whether to go on every 1000 batches. New variables from both paths are
 * gathered so Browse can fetch their properties in one call at the end. The node is also kept as
 * strings so it can be rebuilt after serialization drops the live description.
 */
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using Debugging;
using Opc.Ua;
namespace Resources
{
    [Serializable()]
    public class UABranch : EBranch
    {
        /// <summary>
        /// Not serialized, so after deserialization it is null and is rebuilt from the three string
        /// fields below by NodeIdentifier or Browse.
        /// </summary>
        [NonSerialized()]
        private ReferenceDescription m_item;
        private string m_nodeidentifier;
        private string m_nodeclass;
        private string m_typedefinition;
        /// <summary>
        /// Reused across calls: cleared at the start of Browse, refilled from Branches and Items at
        /// the end and returned, so callers get this same list instance each time.
        /// </summary>
        private readonly List<Resource> returnedresources = new List<Resource>();
        /// <summary>
        /// Variables first seen during one browse, from Browse or the continuation handler; methods
        /// are not queued, so only variables get their properties fetched.
        /// </summary>
        private readonly List<EItem> getpropertiesitems = new List<EItem>();
        /// <summary>
        /// Continuation batches allowed before the user is asked whether to keep browsing; the
        /// counter restarts after each prompt and at the end of Browse.
        /// </summary>
        private readonly int m_browsenextmaxcalls = 1000;
        private int m_currentbrowsecalls = 0;
        public int CurrentBrowseCalls => m_currentbrowsecalls;
        public ReferenceDescription NodeIdentifier
        { 
            get
            {
                // Built lazily from the stored strings; the constructor always stores a real
                // NodeClass name, so Enum.Parse can resolve it.
                if (m_item == null) m_item = new ReferenceDescription() { NodeId = new ExpandedNodeId(m_nodeidentifier), BrowseName = new QualifiedName(UserFriendlyName), DisplayName = new LocalizedText(UserFriendlyName),
                    NodeClass = (NodeClass)Enum.Parse(typeof(NodeClass), m_nodeclass), TypeDefinition = new ExpandedNodeId(m_typedefinition) };
                return m_item;
            }
        } //Added 3.0.1.6
        /// <summary>
        /// Constructor used for expert only
        /// </summary>
        public UABranch(Resource parent, ReferenceDescription item) : base(parent, item.DisplayName.Text)
        {
            m_item = item; //Added 3.0.1.5
            // A missing type definition becomes FolderType in both the stored string and the live
            // description; since m_item is the passed-in object, the caller's description changes
            // too.
            if (item.TypeDefinition == null) //Added 3.0.1.6
            {
                m_typedefinition = ObjectTypeIds.FolderType.ToString();//3.0.1.6
                m_item.TypeDefinition = (ExpandedNodeId)ObjectTypeIds.FolderType;
            }
            else m_typedefinition = item.TypeDefinition.ToString();
            // A NodeClass of 0, the unspecified value, is treated as Object.
            if (item.NodeClass == 0) 
            {
                m_item.NodeClass = NodeClass.Object;
                m_nodeclass = NodeClass.Object.ToString();
            }
            else m_nodeclass = item.NodeClass.ToString();//Added 3.0.1.6
            m_nodeidentifier = item.NodeId?.ToString(); //Added 3.0.1.6
            // BrowsePath holds only the identifier part of the NodeId, not its namespace; it is
            // null when NodeId is null.
            BrowsePath = item.NodeId?.Identifier?.ToString(); //3.2.1.3
        }
        public override List<Resource> Browse()
        {
            LogTrace.WriteImportantInfo("23111540 - Entering the Browse for " + UserFriendlyName);
            if (!Server.Connected) Server.Connect();
            // Only these two lists reset per call; Branches and Items persist, so repeated browses
            // merge into what earlier ones found.
            returnedresources.Clear();
            getpropertiesitems.Clear();
           
            if ((Server.Pointer as Opc.Ua.Client.Session).Connected)
            {
                // After deserialization only the NodeId is rebuilt here, which is all the browse
                // call needs.
                if (m_item == null) //Added 3.0.1.5
                {
                    LogTrace.WriteInfo("17042502 - Item node is null: " + UserFriendlyName);
                    m_item = new ReferenceDescription { NodeId = new ExpandedNodeId(m_nodeidentifier) };
                }
                LogTrace.WriteInfo("17042503 - Creating a new browser for: " + UserFriendlyName);
                Opc.Ua.Client.Browser m_browser = new Opc.Ua.Client.Browser(Server.Pointer as Opc.Ua.Client.Session)
                {
                    ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                    MaxReferencesReturned = (uint)((Server as UAServer).IsPluginServer.GetValueOrDefault() ? 0 : 100),
                    ContinueUntilDone = false
                };
                m_browser.MoreReferences += new Opc.Ua.Client.BrowserEventHandler(M_browser_MoreReferences);
                // Starts empty so that a failed browse leaves nothing for the loop below.
                ReferenceDescriptionCollection m_nodes = new ReferenceDescriptionCollection();
                try
                {
                    LogTrace.WriteInfo("17042504 - Starting a new browse for: " + UserFriendlyName);
                    LogTrace.WriteImportantInfo($"18042009 - Starting browse on branch {m_item.NodeId} ({UserFriendlyName})");
                    m_nodes = m_browser.Browse(m_item.NodeId);
                    LogTrace.WriteImportantInfo($"18042010 - Finished browse on branch {m_item.NodeId} ({UserFriendlyName}). Found {m_nodes.Count} Nodes ({m_nodes.Where(x => x.NodeClass == NodeClass.Variable).Count()} Items, {m_nodes.Where(x => x.NodeClass == NodeClass.ObjectType || x.NodeClass == NodeClass.Object).Count()} Branches, {m_nodes.Where(x => x.NodeClass == NodeClass.Method).Count()} Methods).");

                    LogTrace.WriteInfo("17042505 - Finished the browse for: " + UserFriendlyName);
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown; the branch then returns only the
                    // children it already held.
                    LogTrace.WriteError("An error occurred browsing the branch: " + UserFriendlyName + ".  The error was: " + ex.ToString());
                }
                LogTrace.WriteInfo("17042506 - Start searching through returned list for: " + UserFriendlyName);
                foreach (ReferenceDescription nextdescription in m_nodes)
                {
                    Resource m_curr = null;
                    // IdType 0 is a numeric identifier, which is what makes the cast to uint hold.
                    if (nextdescription.NodeId.IdType == 0 && (uint)nextdescription.NodeId.Identifier == 61) continue; //Do not browse the root node of the server. It is nice to not see this.
                    switch (nextdescription.NodeClass.ToString())
                    {
                        case "Object":
                        case "ObjectType":
                            // Existing branches are left as they are; only unseen ones are created
                            // and keyed by GetIdentifier.
                            if (!BranchExists(nextdescription.NodeId.ToString()))
                            {
                                m_curr = new UABranch(this, nextdescription);
                                Branches.Add(((EBranch)m_curr).GetIdentifier(), (EBranch)m_curr);
                            }
                            break;
                        case "Variable":
                            // A known variable is refreshed from the new description rather than
                            // replaced, so the same UAItem instance survives rebrowses.
                            if (ItemExists(nextdescription.NodeId.ToString()))
                            {
                                if (Items.TryGetValue(nextdescription.NodeId.ToString(), out EItem exitem)) (exitem as UAItem)?.UpdateItemValues(nextdescription);
                            }
                            else
                            {
                                m_curr = new UAItem(this, nextdescription);
                                Items.Add(nextdescription.NodeId.ToString(), (EItem)m_curr as UAItem);
                                getpropertiesitems.Add((EItem)m_curr as UAItem);
                            }
                            HasItems = true;
                            break;
                        case "Method":
                            if (ItemExists(nextdescription.NodeId.ToString()))
                            {
                                if (Items.TryGetValue(nextdescription.NodeId.ToString(), out EItem exitem)) (exitem as UAItem)?.UpdateItemValues(nextdescription);
                            }
                            else
                            {
                                m_curr = new UAItem(this, nextdescription);
                                Items.Add(nextdescription.NodeId.ToString(), m_curr as EItem);
                            }
                            HasItems = true;//Methods are Items internally
                            break;
                        default:
                            LogTrace.WriteWarning("Not shown: " + (nextdescription.DisplayName?.ToString() ?? null));
                            LogTrace.WriteWarning("NodeClass: " + nextdescription.NodeClass.ToString());
                            LogTrace.WriteWarning("     " + nextdescription.BrowseName?.ToString());
                            break;//Ignore these from the Expert browse.
                    }
                }
                LogTrace.WriteInfo("17042507 - Done searching through returned list for: " + UserFriendlyName);
            }
            else LogTrace.WriteError("Not connected, cannot browse " + UserFriendlyName + " branch on " + Server.UserFriendlyName + " server.");
            // Properties are fetched in one batch only for variables first seen in this call,
            // including those from continuation batches, and only when the server options ask for
            // it.
            if (getpropertiesitems.Count > 0 && Server.Options.GetPropertiesOnBrowse)
            {
                LogTrace.WriteImportantInfo(string.Format("Retrieving properties for {0} items. ", getpropertiesitems.Count));
                Server.GetItemProperties(getpropertiesitems);
                LogTrace.WriteImportantInfo(string.Format("Finished retrieving properties for {0} items. ", getpropertiesitems.Count));
            }
            // Every child branch is listed before every item, including children found by earlier
            // browses.
            returnedresources.AddRange(Branches.Values.Cast<Resource>());
            returnedresources.AddRange(Items.Values.Cast<Resource>());
            // Browsed stays false when the sole branch is _Expert Diagnostics; otherwise it is
            // true only if there is at least one child.
            if (Branches.Count == 1 && Branches.Values.FirstOrDefault()?.UserFriendlyName == "_Expert Diagnostics") Browsed = false;
            else Browsed = returnedresources.Count != 0;
            // Restarting here makes the batch prompt count from zero on the next Browse.
            m_currentbrowsecalls = 0;
            // BrowseUpdate is raised once here as well as on each continuation batch.
            OnPropertyChanged(this, new PropertyChangedEventArgs("BrowseUpdate"));
            return returnedresources;
        }

        /// <summary>
        /// Handles one continuation batch. It raises BrowseUpdate, files the references exactly as
        /// Browse does, then counts the batch. On reaching m_browsenextmaxcalls it asks the user
        /// whether to continue, and a No sets e.Cancel to stop the browser.
        /// </summary>
        private void M_browser_MoreReferences(Opc.Ua.Client.Browser sender, Opc.Ua.Client.BrowserEventArgs e)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs("BrowseUpdate"));
            foreach (ReferenceDescription nextdescription in e.References)
            {
                Resource m_curr = null;
                if (nextdescription.NodeId.IdType == 0 && (uint)nextdescription.NodeId.Identifier == 61) continue; //Do not browse the root node of the server. It is nice to not see this.
                switch (nextdescription.NodeClass.ToString())
                {
                    case "Object":
                    case "ObjectType":
                        if (!BranchExists(nextdescription.NodeId.ToString()))
                        {
                            m_curr = new UABranch(this, nextdescription);
                            Branches.Add((m_curr as EBranch).GetIdentifier(), m_curr as EBranch);
                        }
                        break;
                    case "Variable":
                        if (ItemExists(nextdescription.NodeId.ToString()))
                        {
                            if (Items.TryGetValue(nextdescription.NodeId.ToString(), out EItem exitem)) (exitem as UAItem)?.UpdateItemValues(nextdescription);
                        }
                        else
                        {
                            m_curr = new UAItem(this, nextdescription);
                            Items.Add(nextdescription.NodeId.ToString(), m_curr as UAItem);
                            getpropertiesitems.Add((EItem)m_curr as UAItem);
                        }
                        HasItems = true;
                        break;
                    case "Method":
                        if (ItemExists(nextdescription.NodeId.ToString()))
                        {
                            if (Items.TryGetValue(nextdescription.NodeId.ToString(), out EItem exitem)) (exitem as UAItem)?.UpdateItemValues(nextdescription);
                        }
                        else
                        {
                            m_curr = new UAItem(this, nextdescription);
                            Items.Add(nextdescription.NodeId.ToString(), m_curr as EItem);
                        }
                        HasItems = true;//Methods are Items internally
                        break;
                    default:
                        LogTrace.WriteWarning("Not shown: " + (nextdescription.DisplayName?.ToString() ?? null));
                        LogTrace.WriteWarning("NodeClass: " + nextdescription.NodeClass.ToString());
                        LogTrace.WriteWarning("     " + nextdescription.BrowseName?.ToString());
                        break;//Ignore these from the Expert browse.
                }
            }
            // Every reference in the batch has been filed into Branches or Items above, so the
            // batch is emptied once handled.
            e.References.Clear();
            m_currentbrowsecalls++;
            // Example: with 100 references per batch, the prompt appears after 1000 batches, about
            // 100,000 references, and again after each further 1000, because the counter restarts.
            if (m_currentbrowsecalls == m_browsenextmaxcalls)
            {
                // The total counts every child held, including those from earlier browses.
                var s = string.Format(string.Format("We reached a browse limit of {0} browse calls on branch \"{1}\".  \n\n{2} Total items found so far.  \n\nContinue the browse?", m_currentbrowsecalls, UserFriendlyName, Items.Count + Branches.Count));

                if (CustomMessageBox.CustomShowDialog(s, "OPC Expert", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    e.Cancel = true;
                }
                m_currentbrowsecalls = 0;
            }
        }


        /// <summary>
        /// Items are keyed by the full NodeId string, the same key used when Browse and the handler
        /// add them.
        /// </summary>
        protected override bool ItemExists(string browsepath) => Items.ContainsKey(browsepath);
    }
}
