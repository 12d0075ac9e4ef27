/*
 * Orders TreeView nodes for sorting. Nodes are compared first by the element name of the XElement
 * in each Tag, then by the length of the node's Name, then by the Name itself, so with equal
 * prefixes "Tag-9" comes before "Tag-10".
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GenerateXMLForm
{
    /*
     * https://stackoverflow.com/questions/3362770/how-to-sort-nested-treeview
     */
    public class NodeSorter : IComparer
    {
        public NodeSorter()
        {
        }

        public int Compare(object x, object y)
        {
            var first = x as TreeNode;
            var second = y as TreeNode;

            var xType = ((XElement)first.Tag)?.Name.ToString();
            var yType = ((XElement)second.Tag)?.Name.ToString();

            var compare =  xType.CompareTo(yType);


            if (compare == 0)
            {
                compare = first.Name.Length.CompareTo(second.Name.Length);

                if (compare == 0)
                    compare = first.Name.CompareTo(second.Name);
            }

            return compare;
        }
    }
}
