using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Expert_Server_Configuration;
using Resources.InterProcess_Resources;

namespace Resources.UserControls
{
    /// <summary>
    /// Tree editor of a simulation configuration: the XML the Simulation Server reads (a root element,
    /// Branch and Item elements), or a Modbus slave map. The tree sits on the left, the selected node's
    /// properties on the right; Open and Save read and write the XML file.
    /// </summary>
    public partial class SimulationTreeEditor : UserControl
    {
        /// <summary>
        /// The size a hosting form takes to show the editor.
        /// </summary>
        public static Size FormSize { get; } = new Size(900, 650);

        private readonly XmlTreeView m_tree = new XmlTreeView();
        private readonly PropertyGrid m_properties = new PropertyGrid();
        private readonly ToolStrip m_toolstrip = new ToolStrip();
        private readonly ToolStripButton m_open = new ToolStripButton("Open");
        private readonly ToolStripButton m_save = new ToolStripButton("Save");

        private string m_path;
        private XDocument m_document;
        private XmlTreeNode m_root;

        public UAServerCreator UAServerCreator { get; set; }

        public bool EnableOpenFile { get => m_open.Visible; set => m_open.Visible = value; }

        public bool EnableSaveFile { get => m_save.Visible; set => m_save.Visible = value; }

        /// <summary>
        /// The Modbus slave map being edited, when the editor was made from one.
        /// </summary>
        public CsvModbusCache CsvModbusCache { get; private set; }

        /// <summary>
        /// The configuration as the tree holds it now.
        /// </summary>
        public string XmlDocumentString => m_root == null ? "" : new XDocument(m_root.GetElement()).ToString();

        /// <summary>
        /// The configuration as it was loaded, in the form XmlDocumentString gives.
        /// </summary>
        public string XmlOriginalString { get; private set; } = "";

        public SimulationTreeEditor()
        {
            m_tree.Dock = DockStyle.Fill;
            m_tree.HideSelection = false;
            m_tree.AfterSelect += Tree_AfterSelect;
            m_properties.Dock = DockStyle.Right;
            m_properties.Width = 320;
            m_properties.PropertyValueChanged += (s, e) => { if (m_tree.SelectedNode is XmlTreeNode n) n.Text = n.Properties?.Name ?? n.Text; };
            m_toolstrip.Dock = DockStyle.Top;
            m_toolstrip.Items.AddRange(new ToolStripItem[] { m_open, m_save });
            m_open.Click += Open_Click;
            m_save.Click += Save_Click;
            EnableOpenFile = false;
            EnableSaveFile = false;
            // The tree is a direct child, so a property change can mark the editor unsaved.
            Controls.Add(m_tree);
            Controls.Add(m_properties);
            Controls.Add(m_toolstrip);
        }

        /// <summary>
        /// Edits the XML file at path (a .csv item list is converted to XML).
        /// </summary>
        public SimulationTreeEditor(string path) : this()
        {
            m_path = path;
        }

        public SimulationTreeEditor(XDocument document) : this()
        {
            m_document = document;
        }

        public SimulationTreeEditor(List<CsvModbusSlaveFile> slavefile) : this()
        {
            CsvModbusCache = new CsvModbusCache(slavefile);
        }

        /// <summary>
        /// Builds the tree from the file, document or slave map.
        /// </summary>
        public void LoadDocument()
        {
            m_tree.BeginUpdate();
            m_tree.Nodes.Clear();
            m_root = null;
            try
            {
                if (CsvModbusCache != null)
                {
                    foreach (var branch in CsvModbusCache.Branches.Values)
                        m_tree.Nodes.Add(new XmlTreeNode(branch));
                    foreach (var item in CsvModbusCache.Items.Values)
                        m_tree.Nodes.Add(new XmlTreeNode(item));
                }
                else
                {
                    if (m_path != null)
                        m_document = Functions.OpenDocument(m_path);
                    if (m_document?.Root != null)
                    {
                        m_root = new XmlTreeNode(m_document.Root);
                        m_tree.Nodes.Add(m_root);
                        m_root.Expand();
                    }
                }
            }
            finally
            {
                m_tree.EndUpdate();
            }
            XmlOriginalString = XmlDocumentString;
            Saved = true;
        }

        /// <summary>
        /// Writes the tree's XML to the file it came from.
        /// </summary>
        private void SaveDocument(string path)
        {
            File.WriteAllText(path, XmlDocumentString);
            m_path = path;
            Saved = true;
        }

        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            XmlTreeNode node = e.Node as XmlTreeNode;
            if (node?.CsvModbusCacheResource is CsvModbusCacheItem item)
                m_properties.SelectedObject = item.CsvModbusSlaveFile;
            else
                m_properties.SelectedObject = node?.Properties;
        }

        private void Open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Simulation configuration (*.xml;*.csv)|*.xml;*.csv|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                m_path = dialog.FileName;
                CsvModbusCache = null;
                LoadDocument();
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            string path = m_path;
            if (string.IsNullOrEmpty(path) || Path.GetExtension(path).ToLower() != ".xml")
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Simulation configuration (*.xml)|*.xml", FileName = Path.ChangeExtension(Path.GetFileName(path ?? "Simulation"), ".xml") })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    path = dialog.FileName;
                }
            }
            SaveDocument(path);
        }
    }
}
