using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Org.Eclipse.Tahu.Protobuf;
using Resources;
using Xunit;

namespace DirectBridgeServer.Tests
{
    /// <summary>
    /// The MQTT Publisher plug-in (DirectBridgeServer.dll) in the UA plug-in host (045), configured as the client
    /// configures it: UAServerCreator writes the .exe.config with ServerFileLocation (the destination publisher in the
    /// server cache) and ItemFileLocation (the input items). Source and destination are one broker (the stand-in), as
    /// when a broker's topics are republished as Sparkplug B.
    /// </summary>
    public class MqttPublisherTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62596/MqttPublisher";
        private static readonly string PluginDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PublisherPlugin", "DirectBridgeServer.dll");
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "mqttpublisher-" + Guid.NewGuid().ToString("N"));
        private MqttBroker.Broker m_broker;
        private ExpertUAPluginServer m_host;
        private UAServer m_client;

        public void Dispose()
        {
            try { m_client?.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            m_broker?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private void StartHost(string execonfigpath)
        {
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = execonfigpath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();
        }

        [Fact]
        public void ValuePublishedOnTheSourceArrivesAsDataOfTheDestinationAndTheStatusItemsReport()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var published = new BlockingCollection<(string topic, byte[] payload)>();
            m_broker = new MqttBroker.Broker(port);
            m_broker.MessagePublished += (topic, payload) => published.Add((topic, payload));
            m_broker.Start();

            Directory.CreateDirectory(m_directory);
            var creator = new UAServerCreator("MQTT Publisher", Url, m_directory, UAServerCreator.ServerType.Custom, false, PluginDll);
            // The destination: a publisher in the server cache, as the client saves it.
            var computer = new EComputer((Resource)null, "localhost");
            var options = new Dictionary<string, string> { { "URL", "127.0.0.1" }, { "Port", port.ToString() }, { "PublishQoS", "1" } };
            computer.Servers.Add(new MqttServerPublisher(computer, "Destination Broker", options));
            Cache.CacheFileManager.SerializeCacheResources(creator.ServerCachePath, new List<Resource> { computer }, true);
            // The input: one topic of the broker.
            File.WriteAllText(creator.VirtualItemsPath, "Source Computer,Source ProgID,Source Server Type,Source Item ID,Source Item Name,Source DataType,Update Rate\r\n" +
                "localhost,127.0.0.1:" + port + ",Resources.MqttItem,plant/level,Level,System.Double,1000\r\n");
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["ServerFileLocation"] = creator.ServerCachePath;
            creator.Arguments["ItemFileLocation"] = creator.VirtualItemsPath;
            Assert.True(creator.Install());
            StartHost(creator.ExeConfigurationPath);

            // A UA client subscribes to the status item that tells the input CSV was loaded.
            m_client = new UAServer(new EComputer(null, "localhost"), Url);
            m_client.Connect();
            Resource items = m_client.Browse(m_client).Single(r => r.UserFriendlyName == "MQTT Publisher").Browse().Single(r => r.UserFriendlyName == "Items");
            EItem loaded = items.Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "InputCSVLoaded");
            int rate = 200;
            Assert.True(m_client.SubscribeToItems(new List<EItem> { loaded }, ref rate));

            // A plain number published on the source topic reaches the destination as Sparkplug B data.
            Payload.Types.Metric level = null;
            DateTime deadline = DateTime.Now.AddSeconds(90);
            while (level == null && DateTime.Now < deadline)
            {
                m_broker.Publish("plant/level", Encoding.UTF8.GetBytes("42.5"), false);
                while (level == null && published.TryTake(out var message, TimeSpan.FromSeconds(1)))
                {
                    if (message.topic.Contains("/DDATA/127.0.0.1:" + port + "/plant"))
                        level = Payload.Parser.ParseFrom(message.payload).Metrics.FirstOrDefault(m => m.DoubleValue == 42.5);
                }
            }
            Assert.NotNull(level);
            for (int i = 0; i < 50 && !"True".Equals(Convert.ToString(loaded.Properties.Value)); i++) Thread.Sleep(200);
            Assert.Equal("True", Convert.ToString(loaded.Properties.Value));
        }
    }
}
