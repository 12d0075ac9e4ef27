using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Expert_Server_Configuration;
using Opc.Ua;
using Resources.UserControls;
using Xunit;

namespace ExpertModals.Tests
{
    /// <summary>
    /// The Simulation Server's configuration page of the server dialog: a tree editor over the
    /// simulation XML named by the server's BridgeCache setting.
    /// </summary>
    public class SimulationEditorTests : IDisposable
    {
        const string ServiceName = "OPC Expert Simulation Server";
        readonly string m_directory = Path.Combine(Path.GetTempPath(), "simeditor-" + Guid.NewGuid().ToString("N"));
        string SimulationFile => Path.Combine(m_directory, "Simulation.xml");

        public SimulationEditorTests()
        {
            Directory.CreateDirectory(m_directory);
            File.WriteAllText(SimulationFile,
                "<SimulationDevice Name=\"Plant\">" +
                "<Branch Name=\"Line1\"><Item Name=\"Speed\" DataType=\"System.Double\" Writeable=\"True\" Value=\"1.5\" /></Branch>" +
                "</SimulationDevice>");
            File.WriteAllText(Path.Combine(m_directory, ServiceName + ".exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"BridgeCache\" value=\"" + SimulationFile + "\" /></appSettings></configuration>");
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void EditedValueIsSavedToTheSimulationFile()
        {
            var creator = new UAServerCreator(ServiceName, "opc.tcp://localhost:57895/simulation", m_directory, UAServerCreator.ServerType.Custom)
            {
                // The UA configuration an installed server has loaded.
                ApplicationConfiguration = new ApplicationConfiguration { ClientConfiguration = new ClientConfiguration(), ServerConfiguration = new Opc.Ua.ServerConfiguration(), TraceConfiguration = new TraceConfiguration { OutputFilePath = "Simulation.log" } }
            };
            using (var dialog = new ModularServerConfigurator(creator))
            {
                dialog.Show();
                TabControl tabs = Field<TabControl>(dialog, "tabControl");
                // Mono shows a page inserted ahead of the selected one only once it is selected anew.
                tabs.SelectedIndex = 1;
                tabs.SelectedIndex = 0;
                var editor = Assert.IsType<SimulationTreeEditor>(tabs.TabPages[0].Controls[0]);
                Assert.Equal(SimulationTreeEditor.FormSize.Width, dialog.Width);

                // The tree holds the device, its branch and the branch's item.
                TreeView tree = Field<TreeView>(editor, "m_tree");
                TreeNode device = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Plant", device.Text);
                TreeNode item = device.Nodes[0].Nodes[0];
                Assert.Equal("Speed", item.Text);

                // Selecting the item shows its attributes; a changed value changes the configuration
                // the dialog compares with the loaded one to flag a restart.
                tree.SelectedNode = item;
                object properties = Field<PropertyGrid>(editor, "m_properties").SelectedObject;
                properties.GetType().GetProperty("Value").SetValue(properties, "42.5");
                Assert.NotEqual(editor.XmlOriginalString, editor.XmlDocumentString);

                // Save writes the tree back to the file the Simulation Server reads.
                Field<ToolStripButton>(editor, "m_save").PerformClick();
                XElement saved = XDocument.Load(SimulationFile).Root;
                Assert.Equal("SimulationDevice", saved.Name.LocalName);
                Assert.Equal("Plant", (string)saved.Attribute("Name"));
                XElement speed = saved.Element("Branch").Element("Item");
                Assert.Equal("Speed", (string)speed.Attribute("Name"));
                Assert.Equal("42.5", (string)speed.Attribute("Value"));
                Assert.Equal("System.Double", (string)speed.Attribute("DataType"));
            }
        }
    }
}
