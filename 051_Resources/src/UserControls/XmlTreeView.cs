using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Resources.UserControls
{
    /// <summary>
    /// The tree view of the XML configuration editor. It holds the XmlTreeNodes and keeps their
    /// item IDs unique.
    /// </summary>
    internal class XmlTreeView : TreeView
    {
        /// <summary>
        /// Set while a node is renamed from its property grid, so the view can tell that rename
        /// from one typed in the tree.
        /// </summary>
        public bool InternalPropertyChanged { get; set; }

        /// <summary>
        /// True when no node of the tree other than the given one carries the item ID.
        /// </summary>
        public bool CheckUniqueID(XmlTreeNode node, string itemid)
        {
            return !AllNodes(Nodes).OfType<XmlTreeNode>().Any(n => n != node && n.Properties != null
                && n.Properties.AttributeCollection.TryGetValue("ItemID", out object id) && id?.ToString() == itemid);
        }

        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }
    }

    /// <summary>
    /// The editor that hosts an XmlTreeView; Saved is cleared when a node's property changes.
    /// </summary>
    public partial class SimulationTreeEditor : UserControl
    {
        public bool Saved { get; set; } = true;
    }
}
