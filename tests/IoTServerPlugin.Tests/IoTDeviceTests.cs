using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Resources;
using Xunit;

namespace IoTServerPlugin.Tests
{
    /// <summary>
    /// 025's IoT device in the UA plug-in host (045) as UAServerCreator configures it; a UA client calls its methods.
    /// </summary>
    public class IoTDeviceTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62594/IoTServer";
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "iot-" + Guid.NewGuid().ToString("N"));
        private ExpertUAPluginServer m_host;
        private UAServer m_client;

        public void Dispose()
        {
            try { m_client?.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void HostedDeviceConvertsBetweenXmlAndJsonAndPagesItsArchive()
        {
            var creator = new UAServerCreator("IoT", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IoTPlugin", "IoT Server Plugin.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            Assert.True(creator.Install());
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();

            m_client = new UAServer(new EComputer(null, "localhost"), Url);
            m_client.Connect();
            List<Resource> device = m_client.Browse(m_client).Single(r => r.UserFriendlyName == "OPC Expert IoT Server").Browse();
            Resource methods = device.Single(r => r.UserFriendlyName == "Methods");
            Resource parsing = device.Single(r => r.UserFriendlyName == "Parsing");
            List<Resource> methodnodes = methods.Browse().Concat(parsing.Browse()).ToList();
            Func<string, object[], IList<object>> call = (name, args) =>
            {
                var method = (UAItem)methodnodes.Single(m => m.UserFriendlyName == name);
                return m_client.CallMethod(method.Parent ?? methods, method, args);
            };

            var doc = new XmlDocument();
            doc.LoadXml("<Payload><Metric Name=\"Temperature\" Value=\"21.5\" /><Metric Name=\"Site\" Value=\"North\" /></Payload>");
            Assert.Equal("[{\"Name\":\"Temperature\",\"Value\":\"21.5\"},{\"Name\":\"Site\",\"Value\":\"North\"}]", call("EncodeToJson", new object[] { doc.DocumentElement, "plant/telemetry" }).Single());

            var element = Assert.IsAssignableFrom<XmlElement>(call("JsonToXml", new object[] { Encoding.UTF8.GetBytes("{\"timestamp\":1700000000000,\"values\":[{\"id\":\"Plant.Temperature\",\"v\":21.5},{\"id\":\"Plant.Site\",\"v\":\"North\"}]}"), "plant/telemetry" }).Single());
            var metrics = element.GetElementsByTagName("Metric").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Plant.Temperature", "Plant.Site" }, metrics.Select(m => m.GetAttribute("ItemID")));
            Assert.Equal(new[] { "21.5", "North" }, metrics.Select(m => m.GetAttribute("Value")));
            // Bad JSON gives no XML, not the last call's.
            Assert.Null(call("JsonToXml", new object[] { Encoding.UTF8.GetBytes("{not json"), "plant/telemetry" }).Single());

            // A SAS token for the hub: the URI and expiry signed with the key (HMAC-SHA256).
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("0123456789abcdef"));
            string token = (string)call("GenerateSasToken", new object[] { "hub.example/devices/d1", key, "device", 60 }).Single();
            var fields = token.Substring("SharedAccessSignature ".Length).Split('&').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => System.Net.WebUtility.UrlDecode(f[1]));
            Assert.Equal("hub.example/devices/d1", fields["sr"]);
            Assert.Equal("device", fields["skn"]);
            Assert.InRange(long.Parse(fields["se"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 55, 61);
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Convert.FromBase64String(key)))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(System.Net.WebUtility.UrlEncode("hub.example/devices/d1") + "\n" + fields["se"]))), fields["sig"]);

            // The hub cannot be reached: the device client reports itself not connected.
            Assert.Equal(false, call("ConnectDeviceClient", new object[] { "HostName=hub.example;DeviceId=d1;SharedAccessKey=" + key, 2000 }).Single());

            // The topic of the last encode shows on the Parsing items a client subscribes to.
            EItem topic = parsing.Browse().Single(r => r.UserFriendlyName == "Encode").Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "Topic");
            m_client.ReadItems(new List<EItem> { topic });
            Assert.Equal("plant/telemetry", topic.Properties.Value);

            // The archive viewer pages to the last archived message (Next, from index -1).
            Assert.Contains("plant/telemetry", Assert.IsAssignableFrom<XmlElement>(call("GoTo", new object[] { true, -1L, 0, "" }).Single()).OuterXml);
        }
    }
}
