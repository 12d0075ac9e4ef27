using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Expert_Server_Configuration;
using Newtonsoft.Json.Linq;
using OPCExpert.UaPluginServer;
using PlugIn;
using PlugIn.Interfaces;
using Resources;
using Xunit;

namespace RestApiPlugin.Tests
{
    /// <summary>
    /// 039's Rest API in the UA plug-in host (045) as UAServerCreator configures it, reading a tag of another UA
    /// server of the product (054's Simulation Server in a second host) named by its url, and the device, loaded as the
    /// host loads it, subscribing and unsubscribing such a tag as the host enables and disables it.
    /// </summary>
    [Collection("RestDevice")]
    public class RestHostTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private const string SimulationUrl = "opc.tcp://localhost:62592/Simulation";
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "resthost-" + Guid.NewGuid().ToString("N"));
        private readonly List<ExpertUAPluginServer> m_hosts = new List<ExpertUAPluginServer>();
        private UAServer m_simulation;
        private IDevice m_device;

        public void Dispose()
        {
            m_device?.Disconnect();
            try { m_simulation?.Disconnect(); } catch (Exception) { }
            m_hosts.ForEach(h => h.Stop());
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private void StartHost(string name, string url, string plugin, Dictionary<string, string> arguments)
        {
            var creator = new UAServerCreator(name, url, Path.Combine(m_directory, name), UAServerCreator.ServerType.Custom, false, plugin);
            creator.Arguments["LoggingLevel"] = "Error";
            foreach (KeyValuePair<string, string> argument in arguments) creator.Arguments[argument.Key] = argument.Value;
            Assert.True(creator.Install());
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            var host = new ExpertUAPluginServer(configuration);
            m_hosts.Add(host);
            application.Start(host).Wait();
        }

        private void StartSimulation()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, @"<SimulationDevice Name=""Simulation""><Branch Name=""Plant"" ItemID=""Plant"">" +
                @"<Item Name=""Temperature"" ItemID=""Plant.Temperature"" DataType=""System.Double"" Writeable=""True"" Value=""21.5"" /></Branch></SimulationDevice>");
            StartHost("Simulation", SimulationUrl, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"), new Dictionary<string, string> { ["SimulationCache"] = cache });
            // The host knows the nodes a client has browsed.
            m_simulation = new UAServer(new EComputer(null, "localhost"), SimulationUrl);
            m_simulation.Connect();
            m_simulation.Browse(m_simulation).Single(r => r.UserFriendlyName == "Simulation").Browse().Single().Browse();
        }

        [Fact]
        public void ReadsATagOfAnotherServerNamedByItsUrl()
        {
            StartSimulation();
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            StartHost("Rest API", "opc.tcp://localhost:62593/RestApiServer", Path.Combine(Bin, "RestApiPlugin", "OPC Expert Rest API Plugin.dll"),
                new Dictionary<string, string> { ["HttpPort"] = port.ToString(), ["HttpsPort"] = "-1", ["AcceptCertificatesByDefault"] = "true" });

            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                JObject read = JObject.Parse(client.DownloadString("http://localhost:" + port + "/read?item=Plant.Temperature&server=" + Uri.EscapeDataString(SimulationUrl)));
                JToken properties = read["data"][0]["Properties"];
                Assert.Equal("Good", ((string)properties["StatusCodeDescription"]).Split(' ')[0]);
                Assert.Equal(21.5, (double)properties["Value"]);
            }
        }

        [Fact]
        public void ItemsTheHostDisablesAreUnsubscribedFromTheirServer()
        {
            StartSimulation();
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            m_device = PluginLoader.LoadPlugins(Path.Combine(Bin, "RestApiPlugin")).Single();
            m_device.ConfigurationSettings["ServiceDirectory"] = Path.Combine(m_directory, "Rest API");
            m_device.ConfigurationSettings["HttpPort"] = port.ToString();
            m_device.ConfigurationSettings["HttpsPort"] = "-1";
            Assert.True(m_device.LoadArguments(new NameValueCollection()));
            Assert.True(m_device.Initialize());
            // A read through the API makes the tag a child of the device.
            using (var client = new WebClient())
                client.DownloadString("http://localhost:" + port + "/read?item=Plant.Temperature&server=" + Uri.EscapeDataString(SimulationUrl));
            var items = new List<IDeviceItem> { (IDeviceItem)m_device.GetChildByID("Plant.Temperature", ChildType.Item).TheChild };

            // As the host's DeviceWrapper adds a monitored item and later disables it.
            int rate = 500;
            DeviceSubscription subscription = m_device.AddSubscription("Rest", true, ref rate);
            subscription.AddItems(items);
            subscription.EnableItems(items, true);
            EItem source = ((dynamic)items[0]).EItem;
            Assert.NotNull(source.Subscription);
            subscription.EnableItems(items, false);
            Assert.Null(source.Subscription);
        }
    }
}
