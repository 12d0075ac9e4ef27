using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GenerateXMLForm;

namespace CSVfileServer.Modals
{
    /// <summary>
    /// Preview of the simulation XML the rules produce: its branches and items as a tree, and the
    /// attributes of the selected node.
    /// </summary>
    public class XmlSimulationForm : Form
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView _attributes = new ListView { Dock = DockStyle.Right, Width = 320, View = View.Details, FullRowSelect = true };

        public XmlSimulationForm(XDocument document)
        {
            Text = "Simulation";
            Icon = Properties.Resources.opc_csv_xml;
            Width = 720;
            Height = 480;

            _attributes.Columns.Add("Attribute", 110);
            _attributes.Columns.Add("Value", 200);
            _tree.TreeViewNodeSorter = new NodeSorter();
            _tree.AfterSelect += (s, e) => ShowAttributes((XElement)e.Node.Tag);

            Controls.Add(_tree);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(_attributes);

            if (document?.Root != null)
            {
                TreeNode root = CreateNode(document.Root);
                _tree.Nodes.Add(root);
                _tree.Sort();
                root.Expand();
            }
        }

        private static TreeNode CreateNode(XElement element)
        {
            string name = (string)element.Attribute("Name") ?? (string)element.Attribute("ItemID") ?? element.Name.LocalName;
            TreeNode node = new TreeNode(name) { Name = name, Tag = element };
            node.Nodes.AddRange(element.Elements().Select(CreateNode).ToArray());
            return node;
        }

        private void ShowAttributes(XElement element)
        {
            _attributes.BeginUpdate();
            _attributes.Items.Clear();
            foreach (XAttribute attribute in element.Attributes())
            {
                _attributes.Items.Add(new ListViewItem(new[] { attribute.Name.ToString(), attribute.Value }));
            }
            _attributes.EndUpdate();
        }
    }
}
