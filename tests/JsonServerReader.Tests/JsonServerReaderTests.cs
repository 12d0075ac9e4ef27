using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Resources;
using Xunit;

namespace JsonServerReader.Tests
{
    /// <summary>
    /// The reader's window connected the way a user connects it (host name, Connect) to 049's Protobuf Server
    /// running in the UA plug-in host (045) at the address the reader uses; a UA client encodes a Sparkplug B
    /// message there, which the reader shows. Run under xvfb.
    /// </summary>
    public class JsonServerReaderTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:57898/ProtobufServer";
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "jsonreader-" + Guid.NewGuid().ToString("N"));
        private ExpertUAPluginServer m_host;
        private UAServer m_client;

        private static T Field<T>(object form, string name) => (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        private static void PumpUntil(Func<bool> done, string what)
        {
            for (int i = 0; i < 300 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done(), what);
        }

        public void Dispose()
        {
            try { m_client?.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void ConnectedReaderShowsAnEncodedSparkplugMessageAndPagesToTheLast()
        {
            var creator = new UAServerCreator("Protobuf", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProtobufPlugin", "Protobuf Server Plugin.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            Assert.True(creator.Install());
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();

            using (var form = new Json_Server_Reader.JsonServerReader())
            {
                form.Show();
                Field<ComboBox>(form, "cmb_host").Text = "localhost";
                Button connect = Field<Button>(form, "btn_connect");
                connect.PerformClick();
                PumpUntil(() => connect.Text == "&Disconnect", "the reader did not connect");
                PumpUntil(() => form.ProtobufServer.Subscriptions.Values.Any(s => s.Items.Count == 2), "the reader did not subscribe to the Parsing items");

                // Another client has the server encode a message.
                m_client = new UAServer(new EComputer(null, "localhost"), Url);
                m_client.Connect();
                Resource methods = m_client.Browse(m_client).Single(r => r.UserFriendlyName == "OPC Expert Protobuf Server").Browse().Single(r => r.UserFriendlyName == "Methods");
                var document = new XmlDocument();
                document.LoadXml("<Payload Timestamp=\"1700000000000\" Sequence=\"5\"><Metric Name=\"Motor/Speed\" DataType=\"10\" Value=\"12.5\" />" +
                    "<Metric Name=\"Recipe\" DataType=\"12\" Value=\"{&quot;step&quot;:2}\" /></Payload>");
                System.Action encode = () => m_client.CallMethod(methods, (UAItem)methods.Browse().Single(r => r.UserFriendlyName == "Encode"), document.DocumentElement, "spBv1.0/Plant/DDATA/Line1");
                encode();

                TreeView tree = Field<TreeView>(form, "JsonTreeView");
                PumpUntil(() => tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Motor/Speed", true).Any(), "the message did not reach the tree");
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

                // Last asks the server's archive for the newest message.
                json.Text = "";
                Field<ToolStripMenuItem>(form, "tsm_last_json").PerformClick();
                PumpUntil(() => json.Text.Contains("Motor/Speed"), "Last showed no message");

                // Disconnected and connected again, the reader builds the tree anew from the next message.
                connect.PerformClick();
                PumpUntil(() => connect.Text == "&Connect", "the reader did not disconnect");
                connect.PerformClick();
                PumpUntil(() => connect.Text == "&Disconnect", "the reader did not connect again");
                PumpUntil(() => form.ProtobufServer.Subscriptions.Values.Any(s => s.Items.Count == 2), "the reader did not subscribe again");
                encode();
                PumpUntil(() => tree.Nodes.Find("spBv1.0/Plant/DDATA/Line1/Motor/Speed", true).Any(), "the message did not reach the new tree");
            }
        }
    }
}
