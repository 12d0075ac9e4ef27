using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Opc.Ua;
using Resources;
using Xunit;

namespace JsonServerReader.Tests
{
    /// <summary>
    /// The reader's window, fed an archived Sparkplug B message the way the Protobuf server's subscription delivers
    /// it (its "Encode" item changes to the message's XML element). Run under xvfb.
    /// </summary>
    public class JsonServerReaderTests
    {
        private static T Field<T>(object form, string name) => (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void ArchivedSparkplugMessageFillsTheTreeAndShowsTheSelectedMetricsAsJson()
        {
            XmlDocument document = new XmlDocument();
            XmlElement message = document.CreateElement("Message");
            message.SetAttribute("Topic", "spBv1.0/Plant/DDATA/Line1");
            message.SetAttribute("Index", "3");
            message.SetAttribute("TotalCount", "5");
            message.SetAttribute("Encode", "false");
            message.SetAttribute("IsProtobuf", "true");
            message.SetAttribute("ByteIndex", "120");
            message.SetAttribute("ByteSize", "40");
            message.SetAttribute("Json", "{\"metrics\":[{\"name\":\"Motor/Speed\",\"datatype\":9,\"floatValue\":12.5},{\"name\":\"Recipe\",\"datatype\":12,\"stringValue\":\"{\\\"step\\\":2}\"}]}");

            EItem encode = new UAItem(null, new ReferenceDescription { DisplayName = new LocalizedText("Encode"), NodeId = new NodeId("Parsing.Encode", 2) });
            encode.Properties.Value = message;

            using (var form = new Json_Server_Reader.JsonServerReader())
            {
                form.Show();
                typeof(Json_Server_Reader.JsonServerReader).GetMethod("ProtobufServer_PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { new List<EItem> { encode }, new PropertyChangedEventArgs("SubscriptionUpdate") });
                Application.DoEvents();

                TreeView tree = Field<TreeView>(form, "JsonTreeView");
                TreeNode speed = tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Motor/Speed", true)[0];
                Assert.Equal("Item", speed.ImageKey);
                Assert.Equal("BranchClosed", tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Motor", true)[0].ImageKey);

                tree.SelectedNode = speed;
                Application.DoEvents();
                TextBox json = Field<TextBox>(form, "tb_json");
                Assert.Contains("\"Motor/Speed\"", json.Text);
                Assert.Contains("12.5", json.Text);

                // Formatted JSON expands a string value that holds JSON; raw JSON keeps it as text.
                tree.SelectedNode = tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Recipe", true)[0];
                Application.DoEvents();
                Assert.Contains("\"step\": 2", json.Text);
                form.ShowFormattedJson = false;
                tree.SelectedNode = speed;
                tree.SelectedNode = tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Recipe", true)[0];
                Application.DoEvents();
                Assert.Contains("{\\\"step\\\":2}", json.Text);
            }
        }
    }
}
