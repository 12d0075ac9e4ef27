using System;
using System.Xml.Linq;

namespace Resources.UserControls
{
    /// <summary>
    /// A branch node of the XML configuration tree, for an EBranch or a Branch element. The node's
    /// behaviour (element type, resource, children) is XmlTreeNode's.
    /// </summary>
    [Serializable]
    internal class XmlTreeBranch : XmlTreeNode
    {
        public XmlTreeBranch(XmlTreeNode parent, Resource resource) : base(parent, resource)
        {
        }

        public XmlTreeBranch(XmlTreeNode parent, XElement element) : base(parent, element)
        {
        }
    }
}
