using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Expert_Server_Configuration;
using Resources;
using Resources.InterProcess;
using Resources.InterProcess_Resources;
using Resources.Modals;
using Resources.Extensions;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// Jobs the client (023) runs through 051: REST API endpoints from a service's configuration,
    /// REST API urls of items, the serial port and Modbus slave exports, the JSON viewer and the
    /// alarms-and-conditions archive item.
    /// </summary>
    public class ClientJobsTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "clientjobs-" + Guid.NewGuid().ToString("N"));

        public ClientJobsTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private System.Configuration.Configuration WriteServiceConfiguration(string https, string http)
        {
            string path = Path.Combine(m_directory, "Rest.exe.config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"HttpsPort\" value=\"" + https + "\"/><add key=\"HttpPort\" value=\"" + http + "\"/></appSettings></configuration>");
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
        }

        [Fact]
        public void RestApiServers_FollowTheServiceConfiguration()
        {
            var manager = new UAServerManager(new UAServerCreator("REST API", "opc.tcp://" + Environment.MachineName + ":57999/Rest", m_directory, UAServerCreator.ServerType.Custom));

            Assert.True(RestApiServer.GetEndPoints(WriteServiceConfiguration("Any", "57081"), manager, out List<RestApiServer> servers));
            Assert.Equal(new[] { "https://" + Environment.MachineName.ToLower() + ":57443", "http://" + Environment.MachineName.ToLower() + ":57081" },
                servers.Select(s => s.Url.ToLower()));
            Assert.Contains("http://localhost:57081", servers[1].APIEndpoints);

            Assert.False(RestApiServer.GetEndPoints(WriteServiceConfiguration("None", "None"), manager, out servers));
        }

        [Fact]
        public void RestApiUrl_NamesEachItemAndAWritesValue()
        {
            var computer = new EComputer(null, "localhost");
            var archive = new SQLiteArchiveServer(computer, "Archive", Path.Combine(m_directory, "a.sqlite"), null, false);
            var item = new SQLItem(archive, "Temperature", "localhost.Sim.Temperature", archive.TableName, new ItemProperties { Value = 21.5, DataType = typeof(double) });

            string read = RestAPI.GetRestEndpoint("http://host:57080/", "read?", new List<EItem> { item });
            string write = RestAPI.GetRestEndpoint("http://host:57080", "write?", new List<EItem> { item });

            Assert.Equal("http://host:57080/read?item=" + Uri.EscapeDataString(item.GetDatapoolIdentifier()), read);
            Assert.EndsWith("&value=21.5", write);
        }

        [Fact]
        public void SerialPorts_ExportedAreReadBack()
        {
            string file = Path.Combine(m_directory, "Serial Ports.csv");
            Excelxml.ExportSerialPorts(new List<SerialPort> { new SerialPort("COM7", 19200, Parity.Even, 8, StopBits.Two) }, file);

            SerialPort port = Excelxml.ParseSerialPorts(file).Single();

            Assert.Equal(("COM7", 19200, Parity.Even, StopBits.Two), (port.PortName, port.BaudRate, port.Parity, port.StopBits));
        }

        [Fact]
        public void ModbusSlaveItems_AreWrittenWhereTheSlaveServerReadsThem()
        {
            string file = Path.Combine(m_directory, "OPC Expert Modbus Slave Server", "OPC Expert Modbus Slave items.csv");

            Assert.True(Excelxml.ExportToCSVModbusSlave(new List<CsvModbusSlaveFile> { new CsvModbusSlaveFile { ItemID = "Plant->Pump", AddressRange = "40001", Length = "1" } }, file));

            CsvModbusSlaveFile record = CsvModbusSlaveFile.Load(file).Single();
            Assert.Equal(("Plant->Pump", "40001"), (record.ItemID, record.AddressRange));
        }

        private class JsonSource : IJsonTreeViewer
        {
            public SendJsonAsync JsonSend { get; set; }
            public SendJsonAsync JsonReceive { get; set; }
        }

        [Fact]
        public void JsonViewer_ShowsAReceivedMessageUnderItsTopic()
        {
            var source = new JsonSource();
            using (var viewer = new JsonTreeViewer(source))
            {
                source.JsonReceive("plant/line1", "{\"speed\":12,\"motor\":{\"on\":true}}");
                source.JsonReceive("plant/line1", "{\"speed\":13}");

                TreeNode line = viewer.JsonTreeVIew.Nodes["plant"].Nodes["line1"];
                Assert.Equal(new[] { "speed: 13" }, line.Nodes.Cast<TreeNode>().Select(n => n.Text));
                viewer.Close();
            }
        }

        [Fact]
        public void EndpointEditor_GivesBackTheConfiguredEndpoints()
        {
            var configuration = new Opc.Ua.ServerConfiguration();
            configuration.BaseAddresses.Add("opc.tcp://localhost:48020/Server");
            configuration.SecurityPolicies.Add(new Opc.Ua.ServerSecurityPolicy { SecurityPolicyUri = Opc.Ua.SecurityPolicies.Basic256Sha256, SecurityMode = Opc.Ua.MessageSecurityMode.SignAndEncrypt });
            configuration.UserTokenPolicies.Add(new Opc.Ua.UserTokenPolicy { TokenType = Opc.Ua.UserTokenType.UserName });

            using (var control = new Resources.UserControls.UAServerEndpointControl(configuration))
            {
                Assert.Equal(new[] { "opc.tcp://localhost:48020/Server" }, control.GetBaseAddresses());
                Assert.Equal((Opc.Ua.SecurityPolicies.Basic256Sha256, Opc.Ua.MessageSecurityMode.SignAndEncrypt),
                    control.GetServerSecurityPolicies().Select(p => (p.SecurityPolicyUri, p.SecurityMode)).Single());
                Assert.Equal(Opc.Ua.UserTokenType.UserName, control.GetUserTokenPolicies().Single().TokenType);
            }
        }

        [Fact]
        public void ColumnsSwitchedOff_StayOffWhenSentToTheBridge()
        {
            var stream = new MemoryStream();
            ProtoBuf.Serializer.Serialize(stream, new List<ItemInformationStatus> { new ItemInformationStatus { SourceValue = false, SourceTimeStamp = false } });
            stream.Position = 0;

            var status = ProtoBuf.Serializer.Deserialize<List<ItemInformationStatus>>(stream).Single();
            Assert.Equal((false, false, true), (status.SourceValue, status.SourceTimeStamp, status.SourceQuality));
        }

        [Fact]
        public void ItemInformationFromTheBridge_KeepsItsUpdatesFlag()
        {
            var information = new ItemInformation();
            information.UpdateItemInformation(new ItemInformation { UpdatesEnabled = true, UpdateRate = 500 }.SerializeToXml());

            Assert.Equal((true, 500), (information.UpdatesEnabled, information.UpdateRate));
        }

        [Fact]
        public void ItemInformationFromTheBridge_KeepsTheDirectionNA()
        {
            var information = new ItemInformation { Direction = "Primary" };
            information.UpdateItemInformation(new ItemInformation { Direction = "NA" }.SerializeToXml());

            Assert.Equal("NA", information.Direction);
            Assert.Equal("NA", ItemInformation.GetItemInformation(new ItemInformation { Direction = "NA" }.SerializeToXmlOLD()).Direction);
        }

        [Fact]
        public void ItemInformationCsv_IsReadBackWhereTheListSeparatorIsNotAComma()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string csv = new ItemInformation { SourceValue = "21.5", DestinationValue = "22" }.SerializeToCsv();
                var information = ItemInformation.GetItemInformationCsv(csv);
                Assert.Equal(("21.5", "22"), (information.SourceValue, information.DestinationValue));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void AlarmArea_BecomesAnEventItemOfTheArea()
        {
            var server = new UAServer(new EComputer(null, "localhost"), "opc.tcp://localhost:48010");

            EItem item = server.ConvertAreasToItems(null);

            Assert.Equal(typeof(Opc.Ua.ConditionState), item.Properties.DataType);
            Assert.Equal(Opc.Ua.ObjectIds.Server, (Opc.Ua.NodeId)((UAItem)item).Item.NodeId);
        }

        [Fact]
        public void AzureDeviceConnectionString_GivesATokenForThatDevice()
        {
            string token = AzureIoT.GenerateSasToken("HostName=hub.azure-devices.net;DeviceId=press1;SharedAccessKey=c2VjcmV0");

            Assert.StartsWith("SharedAccessSignature sr=hub.azure-devices.net%2Fdevices%2Fpress1&sig=", token);
            Assert.DoesNotContain("&skn=", token);
        }
    }
}
