/*
 * A WinForms tree node that mirrors a hierarchy of branches and items. It keeps a parallel
 * Resource model, whose EServer and EBranch objects hold Items and Branches dictionaries, in step
 * with the visible nodes. Nodes can be built from an XElement, a Resource, a name, or a
 * CsvModbusCache branch or item. Each constructor first loads Properties, then builds child nodes
 * recursively through ParseChildren, which hands every child to AppendChild. AppendChild renames
 * duplicates with NameCheck, registers the child's resource with this node's resource under its
 * BrowsePath, and refreshes ItemIDs with UpdateItemID. GetElement walks the same tree to write it
 * back out as XElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using Resources.Extensions;

namespace Resources.UserControls
{
    /// <summary>
    /// The TreeNode created for the Xml based configuration of the Virtual Opc and its Formatting and Content.
    /// This is a model representation of Branches and Items within the Virtual Opc [VirtualBranch and VirtualItem]
    /// Base Constructors and Handlers within
    /// </summary>
    [Serializable]
    internal class XmlTreeNode : TreeNode
    {
        /// <summary>
        /// ParseChildren sets these to true when it appends a child of that kind and never sets
        /// them back to false; they also decide whether the "Added n items/branches" log lines are
        /// written.
        /// </summary>
        public Boolean HasItems { get; set; }
        public Boolean HasBranches { get; set; }
        /// <summary>
        /// Derived from ElementType on every read: any type whose text contains "item" in any case
        /// counts. The empty setter drops assignments, so the constructors' IsItemType = true has
        /// no effect and ElementType alone decides.
        /// </summary>
        public Boolean IsItemType { get => ElementType.ToString().ToLower().Contains("item"); private set { } }
        public Element ElementType { get; set; }
        public EItem EItem { get; set; }
        public EVirtualItem EVirtualItem { get; set; }
        public XmlTreeProperties Properties { get; set; }
        /// <summary>
        /// The node this one was built under. It is set by the constructors that take a parent,
        /// before the node is in any tree, so CreateResource can reach the parent's Resource while
        /// TreeNode.Parent is still null.
        /// </summary>
        public XmlTreeNode XmlTreeNodeParent { get; private set; }
        /// <summary>
        /// The element passed to Update(XElement); ParseChildren(XElement) returns without adding
        /// children while this is null.
        /// </summary>
        private XElement OriginalElement { get; set; }
        /// <summary>
        /// "->" OR "." Different applications will determine which one requires.
        /// </summary>
        public string PathSeparator { get; set; } = "->";
        /// <summary>
        /// FullPath joins node texts with the TreeView's separator and throws if the node is not in
        /// a TreeView. Only dots inside names are changed, e.g. FullPath "Plant\Line.1" gives
        /// "Plant\Line-&gt;1" with the default separator.
        /// </summary>
        public string Path => this.FullPath.Replace(".", PathSeparator);
        /// <summary>
        /// When true, UpdateItemID builds ItemID from the tree path instead of keeping
        /// OriginalItemID; AppendChild sets it on the parent after NameCheck renames a child.
        /// </summary>
        public bool PathGeneratesItemID { get; set; } = false;
        /// <summary>
        /// A typed view over base.Nodes; the cast runs lazily and throws on enumeration if any
        /// child is not an XmlTreeNode. The setter ignores its value, so children must be added
        /// through base.Nodes or AppendChild.
        /// </summary>
        public IEnumerable<XmlTreeNode> Nodes { get => base.Nodes.Cast<XmlTreeNode>(); set { } }
        public List<XmlTreeNode> Items { get; set; } = new List<XmlTreeNode>();
        public List<XmlTreeBranch> Branches { get; set; } = new List<XmlTreeBranch>();
        /// <summary>
        /// The model object this node mirrors; it stays null for nodes built from a name or a cache
        /// object, and then AppendChild and Remove skip all dictionary updates.
        /// </summary>
        public Resource Resource { get; set; }
        /// <summary>
        /// Holds the CsvModbusCacheBranch or CsvModbusCacheItem a node was built from; it is null
        /// for the other constructors.
        /// </summary>
        public object CsvModbusCacheResource { get; private set; }
        /// <summary>
        /// Leaves ElementType, Properties and Resource null; the chained constructors fill them in
        /// before anything reads them.
        /// </summary>
        public XmlTreeNode()
        {
        }

        /// <summary>
        /// Builds a stand-alone branch with no Resource. Initialize gives it the closed-branch
        /// image because "Branch" contains no "item".
        /// </summary>
        public XmlTreeNode(string name) : this()
        {
            ElementType = new Element("Branch");
            Name = name;
            Text = name;
            Properties = new XmlTreeProperties(this) { Name = name };
            Initialize();
        }

        public XmlTreeNode(XElement element) : this(null, element)
        {
        }

        public XmlTreeNode(Resource resource) : this(null, resource)
        {
        }

        /// <summary>
        /// Builds a branch from a cache branch and recurses into its items and branches. No
        /// Resource is set, so the children are added only as tree nodes, and image indexes keep
        /// their TreeNode defaults.
        /// </summary>
        public XmlTreeNode(InterProcess_Resources.CsvModbusCacheBranch branch)
        {
            this.CsvModbusCacheResource = branch;
            this.Name = branch.Name;
            this.Text = branch.Name;
            ElementType = new Element("Branch");
            Properties = new XmlTreeProperties(this);
            Properties.Name = branch.Name;
            ParseChildren(branch);
        }

        /// <summary>
        /// Same as the cache-branch constructor above, but Initialize runs after the children
        /// exist, which gives this node the closed-branch image.
        /// </summary>
        public XmlTreeNode(XmlTreeNode parent, InterProcess_Resources.CsvModbusCacheBranch branch)
        {
            this.CsvModbusCacheResource = branch;
            this.Name = branch.Name;
            this.Text = branch.Name;
            ElementType = new Element("Branch");
            Properties = new XmlTreeProperties(this);
            Properties.Name = branch.Name;
            ParseChildren(branch);
            Initialize();
        }

        /// <summary>
        /// Wraps one cache item and names it after its slave file. ElementType "Item" is what makes
        /// IsItemType true, and the image is always the read-write one.
        /// </summary>
        public XmlTreeNode(InterProcess_Resources.CsvModbusCacheItem item)
        {
            this.CsvModbusCacheResource = item;
            this.IsItemType = true;
            this.Name = item.CsvModbusSlaveFile.Name;
            this.Text = item.CsvModbusSlaveFile.Name;
            ElementType = new Element("Item");
            ImageIndex = ImageIndexes.ItemRW;
            SelectedImageIndex = ImageIndexes.ItemRW;
        }

        /// <summary>
        /// Unlike the parentless version, this creates Properties, which the parent's
        /// ParseChildren/AppendChild path reads through NameCheck and UpdateItemID.
        /// </summary>
        public XmlTreeNode(XmlTreeNode parent, InterProcess_Resources.CsvModbusCacheItem item)
        {
            this.CsvModbusCacheResource = item;
            this.XmlTreeNodeParent = parent;
            this.IsItemType = true;
            this.Name = item.CsvModbusSlaveFile.Name;
            this.Text = item.CsvModbusSlaveFile.Name;
            ElementType = new Element("Item");
            ImageIndex = ImageIndexes.ItemRW;
            SelectedImageIndex = ImageIndexes.ItemRW;
            this.Properties = new XmlTreeProperties(this);
            this.Properties.Name = item.CsvModbusSlaveFile.Name;
        }

        /// <summary>
        /// Update must run first: it stores Resource, which ParseChildren checks, and the children
        /// register themselves with this.Resource. ElementType is set before Initialize so that the
        /// image matches the resource's type.
        /// </summary>
        public XmlTreeNode(XmlTreeNode parent, Resource resource) : this()
        {
            XmlTreeNodeParent = parent;
            Update(resource);
            ParseChildren(resource);
            ElementType = new Element(resource.GetType());
            Initialize();
        }

        /// <summary>
        /// If no resouce present, will create one.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="element"></param>
        public XmlTreeNode(XmlTreeNode parent, XElement element)
        {
            // Update stores OriginalElement and Properties. CreateResource must run before
            // ParseChildren so that each child's CreateResource finds this node's Resource to
            // attach to and to build its browse path under.
            XmlTreeNodeParent = parent;
            Update(element);
            ElementType = element.Name is null ? new Element("Item") : new Element(element.Name.ToString());
            CreateResource();
            Initialize();
            ParseChildren(element);
        }

        /// <summary>
        /// Items get the read-write image when Properties.Writeable is true and the plain item
        /// image otherwise; every other type gets the closed-branch image. Properties must be set
        /// before this runs.
        /// </summary>
        private void Initialize()
        {
            if (IsItemType)
            {
                this.ImageIndex = this.Properties.Writeable ? ImageIndexes.ItemRW : ImageIndexes.Item;
                this.SelectedImageIndex = this.Properties.Writeable ? ImageIndexes.ItemRW : ImageIndexes.Item;
            }
            else
            {
                this.ImageIndex = ImageIndexes.BranchClosed;
                this.SelectedImageIndex = ImageIndexes.BranchClosed;
            }
        }

        #region Parse  Methods

        /// <summary>
        /// Items are appended before branches, and each child builds its own subtree inside its
        /// constructor before it is appended here. An exception is logged and swallowed, leaving
        /// the children added so far in place.
        /// </summary>
        private void ParseChildren(InterProcess_Resources.CsvModbusCacheBranch branch)
        {
            try
            {
                int itemsadded = 0;
                int branchesadded = 0;

                foreach (KeyValuePair<string, InterProcess_Resources.CsvModbusCacheItem> element in branch.Items)
                {
                    this.HasItems = true;
                    AppendChild(new XmlTreeNode(this, element.Value));
                    itemsadded++;
                }

                foreach (KeyValuePair<string, InterProcess_Resources.CsvModbusCacheBranch> element in branch.Branches)
                {
                    this.HasBranches = true;
                    AppendChild(new XmlTreeNode(this, element.Value));
                    branchesadded++;
                }

                if (this.HasItems)
                {
                    // Written only when this call or an earlier one set HasItems, so a branch with
                    // no items logs nothing.
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", itemsadded, itemsadded == 1 ? "item" : "items", this.Name);
                }

                if (this.HasBranches)
                {
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", branchesadded, branchesadded == 1 ? "branch" : "branches", this.Name);
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Appends this nodes resource children to this node and creates the new nodes with the child resource.
        /// </summary>
        /// <param name="resource"></param>
        private void ParseChildren(Resource resource)
        {
            try
            {
                // Update has already stored the same resource in Resource, so this returns when
                // the resource given was null.
                if (Resource is null) return;

                int itemsadded = 0;
                int branchesadded = 0;

                // Child resources that are neither EItem nor EBranch are skipped; items become
                // XmlTreeNode children and branches become XmlTreeBranch children.
                foreach (Resource child in resource.GetChildResources())
                {
                    if (child is EItem)
                    {
                        this.HasItems = true;
                        AppendChild(new XmlTreeNode(this, child));
                        itemsadded++;
                    }
                    else if (child is EBranch)
                    {
                        this.HasBranches = true;
                        AppendChild(new XmlTreeBranch(this, child));
                        branchesadded++;
                    }
                }

                if (this.HasItems)
                {
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", itemsadded, itemsadded == 1 ? "item" : "items", this.Name);
                }

                if (HasBranches)
                {
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", branchesadded, branchesadded == 1 ? "branch" : "branches", this.Name);
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Appends this nodes xml element children to this node and creates the new nodes with the child resource.
        /// </summary>
        /// <param name="element"></param>
        private void ParseChildren(XElement element)
        {
            try
            {
                // OriginalElement is set by Update(element) in the constructor, so this returns
                // only when no element was stored.
                if (OriginalElement is null) return;

                int itemsadded = 0;
                int branchesadded = 0;

                // Only child elements whose name is exactly "Item" or "Branch", with no namespace
                // and matching case, become nodes; every other element is ignored.
                foreach (XElement child in element.Elements())
                {
                    if (child.Name == "Item")
                    {
                        this.HasItems = true;
                        AppendChild(new XmlTreeNode(this, child));
                        itemsadded++;
                    }
                    else if (child.Name == "Branch")
                    {
                        this.HasBranches = true;
                        AppendChild(new XmlTreeBranch(this, child));
                        branchesadded++;
                    }
                }

                if (this.HasItems)
                {
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", itemsadded, itemsadded == 1 ? "item" : "items", this.Name);
                }

                if (HasBranches)
                {
                    Functions.WriteLog("Added {0} {1} to \"{2}\"", branchesadded, branchesadded == 1 ? "branch" : "branches", this.Name);
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Creates a resource from virtual seed data.
        /// </summary>
        private void CreateResource()
        {
            // Builds the model object for a node loaded from XML and wires it into the parent's
            // resource. Exceptions are logged and leave Resource as it was.
            try
            {
                // if the item alreadly has a resource ext. return.
                if (Resource != null) return;
                // Create an item resource with the properties of the treenode.
                if (IsItemType)
                {
                    // Type.GetType needs a name it can resolve, such as "System.Int32"; the type
                    // found picks the default start value passed to the new item.
                    System.Type type = System.Type.GetType(Properties.DataType);
                    EVirtualItem item = new EVirtualItem(XmlTreeNodeParent?.Resource, new List<Resource>(),
                                                        Properties.Name, type, null, Functions.DefaultDataTypeValues(type).ToString(), null, true, false);
                    item.SetEnabled(true);
                    item.SetPaused(false);
                    item.DestinationAlias = null;
                    item.InputAliases = null;
                    // The path is built by walking up from the parent's resource. For example,
                    // parent "Line1" under "Plant" under "This Computer", with '.' as each
                    // separator, gives "Plant.Line1.Temp" for an item named "Temp".
                    item.BrowsePath = GetFullBrowsePath(XmlTreeNodeParent?.Resource, Properties.Name);
                    Properties.ItemID = item.BrowsePath;
                    ((EItem)item).SetProperties(new ItemProperties(item.Properties) { UpdateRate = 1000, Writeable = this.Properties.Writeable });

                    // The indexer adds or overwrites the entry under GetItemIdentifier, so a
                    // second item with the same identifier replaces the first. A root node with no
                    // parent resource registers nowhere.
                    if (XmlTreeNodeParent != null && XmlTreeNodeParent.Resource != null)
                        if (XmlTreeNodeParent.Resource is EServer)
                            (XmlTreeNodeParent.Resource as EServer).Items[item.GetItemIdentifier()] = item;
                        else if (XmlTreeNodeParent.Resource is EBranch)
                            (XmlTreeNodeParent.Resource as EBranch).Items[item.GetItemIdentifier()] = item;

                    Resource = item;

                    Functions.WriteLog("Created item , browsepath: \"{0}\"", Resource.BrowsePath);
                }
                else
                {
                    // The branch's parent is given to its constructor, and its BrowsePath becomes
                    // the node's ItemID, just as for items.
                    VirtualBranch branch = new VirtualBranch(XmlTreeNodeParent?.Resource, Properties.Name);
                    Properties.ItemID = branch.BrowsePath;
                    if (XmlTreeNodeParent != null && XmlTreeNodeParent.Resource != null)
                        if (XmlTreeNodeParent.Resource is EServer)
                            (XmlTreeNodeParent.Resource as EServer).Branches[branch.GetIdentifier()] = branch;
                        else if (XmlTreeNodeParent.Resource is EBranch)
                            (XmlTreeNodeParent.Resource as EBranch).Branches[branch.GetIdentifier()] = branch;
                    Resource = branch;
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        #endregion Parse  Methods

        /// <summary>
        /// Empty virtual hooks for subclasses to override.
        /// </summary>
        public virtual void ReadXml()
        {
        }

        public virtual void WriteXml()
        {
        }

        /// <summary>
        /// Writes this node and its subtree back out: the element name comes from ElementType, and
        /// children are written in tree order through recursive calls.
        /// </summary>
        public XElement GetElement()
        {
            if (ElementType.ToString() == "Item")
            { Console.WriteLine(); }

            XElement element = new XElement(ElementType.ToString());

            // Attributes whose value is null or turns into an empty string are left out, so a
            // missing attribute and an empty one give the same XML.
            foreach (KeyValuePair<string, object> pair in Properties.AttributeCollection)
                if (!string.IsNullOrEmpty(pair.Value?.ToString()))
                    element.SetAttributeValue(pair.Key, pair.Value);

            foreach (XmlTreeNode node in this.Nodes)
                element.Add(node.GetElement());

            return element;
        }

        #region Public Update Methods

        /// <summary>
        /// Expands the node and sets the correct image.
        /// </summary>
        public void Expand()
        {
            try
            {
                base.Expand();
                // The test is an exact match on "Item", unlike IsItemType's substring test. Items
                // and nodes with no ElementType swap images only when they currently show the
                // closed-branch image.
                if (ElementType != null && ElementType.ToString() != "Item")
                {
                    ImageIndex = ImageIndexes.BranchOpen;
                    SelectedImageIndex = ImageIndexes.BranchOpen;
                }
                else
                {
                    if (ImageIndex == ImageIndexes.BranchClosed)
                    {
                        ImageIndex = ImageIndexes.BranchOpen;
                        SelectedImageIndex = ImageIndexes.BranchOpen;
                    }
                }

            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Collapses the node and sets the correct image.
        /// </summary>
        public void Collapse()
        {
            try
            {
                base.Collapse();
                if (ElementType != null && ElementType.ToString() != "Item")
                {
                    ImageIndex = ImageIndexes.BranchClosed;
                    SelectedImageIndex = ImageIndexes.BranchClosed;
                }
                else
                {
                    if (ImageIndex == ImageIndexes.BranchOpen)
                    {
                        ImageIndex = ImageIndexes.BranchClosed;
                        SelectedImageIndex = ImageIndexes.BranchClosed;
                    }
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Adds a child and syncs the model in a fixed order: rename, attach, register the
        /// resource, then refresh ItemIDs.
        /// </summary>
        public virtual void AppendChild(XmlTreeNode node)
        {
            string checkname = node.Name;
            // NameCheck runs before the add because its increment loop does not skip the node
            // itself; after the add, the node's own name would always count as a duplicate. It
            // uses numbering from 1 with padding 5.
            NameCheck(node, Nodes, 1, 5);
            base.Nodes.Add(node);

            if (checkname != node.Name)
            {
                // The flag is set on this parent, not on the child; UpdateItemID copies a node's
                // flag down to its children. The child's Properties.Name is updated so that later
                // NameChecks see the new name.
                PathGeneratesItemID = true;
                node.Properties.Name = node.Name;
            }

            if (node.Resource is EItem)
            {
                EItem item = node.Resource as EItem;
                // The resource is keyed by BrowsePath and is added only if that key is absent, so
                // appending a second node whose resource has the same path leaves the first entry
                // in place and its Parent unchanged.
                if (this.Resource is EServer && !(this.Resource as EServer).Items.ContainsKey(item.BrowsePath))
                {
                    (this.Resource as EServer).Items.Add(item.BrowsePath, item);
                    item.Parent = this.Resource as EServer;
                }
                else if (this.Resource is EBranch && !(this.Resource as EBranch).Items.ContainsKey(item.BrowsePath))
                {
                    (this.Resource as EBranch).Items.Add(item.BrowsePath, item);
                    item.Parent = this.Resource as EBranch;
                }
            }
            else if (node.Resource is EBranch)
            {
                EBranch branch = node.Resource as EBranch;

                if (this.Resource is EServer && !(this.Resource as EServer).Branches.ContainsKey(branch.BrowsePath))
                {
                    (this.Resource as EServer).Branches.Add(branch.BrowsePath, branch);
                    branch.Parent = this.Resource as EServer;
                }
                else if (this.Resource is EBranch && !(this.Resource as EBranch).Branches.ContainsKey(branch.BrowsePath))
                {
                    (this.Resource as EBranch).Branches.Add(branch.BrowsePath, branch);
                    branch.Parent = this.Resource as EBranch;
                }
            }

            // Path relies on FullPath, which throws while the node is not in a TreeView, so
            // ItemIDs are refreshed only for nodes already shown in one.
            if (this.TreeView != null)
                UpdateItemID(node);
        }

        /// <summary>
        /// Like AppendChild, but the caller chooses where the numbering of duplicate names starts
        /// and how it is padded. The renamed child's Properties.Name is not updated, and item
        /// resources get an update rate of 1000.
        /// </summary>
        public virtual void AppendChild(XmlTreeNode node, int startpoint, uint padding)
        {
            string checkname = node.Name;
            NameCheck(node, Nodes, startpoint, padding);
            base.Nodes.Add(node);

            if (checkname != node.Name)
            {
                PathGeneratesItemID = true;
            }

            if (node.Resource is EItem)
            {
                EItem item = node.Resource as EItem;
                if (this.Resource is EServer && !(this.Resource as EServer).Items.ContainsKey(item.BrowsePath))
                {
                    (this.Resource as EServer).Items.Add(item.BrowsePath, item);
                    item.Parent = this.Resource as EServer;
                }
                else if (this.Resource is EBranch && !(this.Resource as EBranch).Items.ContainsKey(item.BrowsePath))
                {
                    (this.Resource as EBranch).Items.Add(item.BrowsePath, item);
                    item.Parent = this.Resource as EBranch;
                }
                item.Properties.UpdateRate = 1000;
                item.Properties.Value = node.Properties.Value;
                // Value ends up holding the node's StartValue, because this assignment replaces
                // the one on the line above.
                item.Properties.Value = node.Properties.StartValue;
            }
            else if (node.Resource is EBranch)
            {
                EBranch branch = node.Resource as EBranch;

                if (this.Resource is EServer && !(this.Resource as EServer).Branches.ContainsKey(branch.BrowsePath))
                {
                    (this.Resource as EServer).Branches.Add(branch.BrowsePath, branch);
                    branch.Parent = this.Resource as EServer;
                }
                else if (this.Resource is EBranch && !(this.Resource as EBranch).Branches.ContainsKey(branch.BrowsePath))
                {
                    (this.Resource as EBranch).Branches.Add(branch.BrowsePath, branch);
                    branch.Parent = this.Resource as EBranch;
                }
            }

            if (this.TreeView != null)
                UpdateItemID(node);
        }

        /// <summary>
        /// Does only the rename and the add, with no resource registration and no ItemID refresh.
        /// </summary>
        public virtual void AppendChildOLD(XmlTreeNode node)
        {
            string checkname = node.Name;
            NameCheck(node, Nodes, 1, 5); // checks if name exists before appending to best avoid flags.
            base.Nodes.Add(node);
            if (checkname != node.Name)
            {
                PathGeneratesItemID = true;
                node.Properties.Name = node.Name;
            }
        }

        /// <summary>
        /// Must be called after Name Attribute change.
        /// </summary>
        /// <param name="node"></param>
        public static void UpdateItemID(XmlTreeNode node)
        {
            try
            {
                if (node.PathGeneratesItemID)
                {
                    // Example: node "A" under "Root", with the TreeView's default backslash
                    // separator, has Path "Root\A" and gets ItemID "Root.A".
                    node.Properties.ItemID = node.Path.Replace('\\', '.');
                }
                else if (!string.IsNullOrEmpty(node.Properties.OriginalItemID))
                {
                    node.Properties.ItemID = node.Properties.OriginalItemID;
                }

                // The first non-empty ItemID is remembered, so turning path generation off later
                // restores it.
                if (string.IsNullOrEmpty(node.Properties.OriginalItemID) && !string.IsNullOrEmpty(node.Properties.ItemID))
                {
                    node.Properties.OriginalItemID = node.Properties.ItemID;
                }

                // Children take the parent's flag and separator before they recurse, so one call
                // on a node resets the mode for all its descendants.
                foreach (XmlTreeNode child in node.Nodes)
                {
                    child.PathGeneratesItemID = node.PathGeneratesItemID;
                    child.PathSeparator = node.PathSeparator;
                    UpdateItemID(child);
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        /// <summary>
        /// Checks if the treenode has a name duplicate and increments its name.
        /// Intended as safe nameing agaist collision with VirtualOpc child resources.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="children"></param>
        public void NameCheck(XmlTreeNode node, IEnumerable<XmlTreeNode> children, int startpoint = 1, uint padding = 5)
        {
            // Rename check.
            string node_name;
            var name_query = node.Name;
            var x = children.Where(i => i != node && i.Properties.Name.Equals(name_query));
            if (!x.Any())
            {
                // no problem.
                return;
            }
            else
            {
                node_name = node.Name;

                // Because this loop does not skip node itself, callers run it before the node is
                // in the collection. Each round passes a higher startpoint to IncrementString
                // until no child has the candidate name.
                while (children.Where(i => i.Properties.Name.Equals(node_name)).Any())
                {
                    node_name = node_name.IncrementString(startpoint, padding);
                    startpoint++;
                }
                // Only the last occurrence of the old name in BrowsePath is replaced, which leaves
                // any ancestor segments with the same text unchanged.
                node.Resource.BrowsePath = node.Resource.BrowsePath.ReplaceLastOccurrence(node.Name, node_name);
                node.Name = node_name;
                node.Text = node.Name;

                // Virtual items are also renamed inside their resource, so the model name matches
                // the node.
                if (node.Resource is EVirtualItem item)
                {
                    item.UpdateName(node_name, null);
                }
            }
        }

        /// <summary>
        /// Updates node with a new resource.
        /// </summary>
        /// <param name="resource"></param>
        public void Update(Resource resource)
        {
            // Properties is rebuilt from the resource, and the node's Name and Text follow
            // Properties.Name.
            this.Resource = resource;
            this.Properties = new XmlTreeProperties(this, resource);
            Name = Properties.Name;
            Text = Properties.Name;
        }

        /// <summary>
        /// Updates the node with a new model [XElement].
        /// </summary>
        /// <param name="element"></param>
        public void Update(XElement element)
        {
            // Storing OriginalElement here is what lets ParseChildren(XElement) run for this node.
            OriginalElement = element;
            this.Properties = new XmlTreeProperties(this, element);
            Name = Properties.Name;
            Text = Properties.Name;
        }

        #endregion Public Update Methods

        #region Set / Get Methods

        /// <summary>
        /// Starts from this resource's own name and prepends each ancestor's name and separator. It
        /// stops at the first ancestor whose name contains "this computer" in any case and leaves
        /// that ancestor out. Resource must be non-null.
        /// </summary>
        public string GetFullBrowsePath()
        {
            var result = Resource.UserFriendlyName;
            for (Resource pr = Resource.Parent; pr != null; pr = pr.Parent)
            {
                if (pr.UserFriendlyName.ToLower().Contains("this computer"))
                    break;
                result = pr.UserFriendlyName + pr.DirectoryPathSeparator + result;
            }
            return result;
        }

        /// <summary>
        /// Starts at this node's own resource, so the result includes this node's name ahead of
        /// path.
        /// </summary>
        public string GetFullBrowsePath(string path)
        {
            return GetFullBrowsePath(Resource, path);
        }

        /// <summary>
        /// Starts at the resource given, not its parent. A null resource returns path unchanged;
        /// e.g. resource "Line1" under "This Computer" with separator '.' and path "Temp" gives
        /// "Line1.Temp".
        /// </summary>
        public string GetFullBrowsePath(Resource resource, string path)
        {
            for (Resource pr = resource; pr != null; pr = pr.Parent)
            {
                if (pr.UserFriendlyName.ToLower().Contains("this computer"))
                    break;
                path = pr.UserFriendlyName + pr.DirectoryPathSeparator + path;
            }
            return path;
        }

        /// <summary>
        /// A custom remove method.
        /// </summary>
        /// <param name="node"></param>
        public void Remove(XmlTreeNode node)
        {
            try
            {
                base.Nodes.Remove(node);

                if (node.Resource is EItem)
                {
                    EItem item = node.Resource as EItem;
                    if (this.Resource is EServer && (this.Resource as EServer).Items.ContainsKey(item.BrowsePath))
                    {
                        (this.Resource as EServer).Items.Remove(item.BrowsePath);
                    }
                    else if (this.Resource is EBranch && (this.Resource as EBranch).Items.ContainsKey(item.BrowsePath))
                    {
                        (this.Resource as EBranch).Items.Remove(item.BrowsePath);
                    }
                }
                else if (node.Resource is EBranch)
                {
                    EBranch branch = node.Resource as EBranch;

                    if (this.Resource is EServer && (this.Resource as EServer).Branches.ContainsKey(branch.BrowsePath))
                    {
                        (this.Resource as EServer).Branches.Remove(branch.BrowsePath);
                    }
                    else if (this.Resource is EBranch && (this.Resource as EBranch).Branches.ContainsKey(branch.BrowsePath))
                    {
                        (this.Resource as EBranch).Branches.Remove(branch.BrowsePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Functions.WriteLog(ex);
            }
        }

        #endregion Set / Get Methods
    }

    /// <summary>
    /// Carries a single Private flag, given to the constructor and settable later. No
    /// AttributeUsage is declared, so it can go on any target, once per target, and is inherited.
    /// </summary>
    public class MyAttribute : Attribute
    {
        private bool _private = false;

        /// <summary>
        /// Returns the private boolean.
        /// </summary>
        public virtual bool Private
        {
            get { return _private; }
            set { _private = value; }
        }

        public MyAttribute(bool private_)
        {
            _private = private_;
        }
    }
}
