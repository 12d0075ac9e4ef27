using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Resources;
using Xunit;

namespace ResourceClasses.UAClient.Tests
{
    /// <summary>
    /// 051's UA client (UAServer) on a UA server of the project: 045's plug-in host running 054's Simulation Server
    /// plug-in in this process, reached over the stand-in's transport on loopback.
    /// </summary>
    public class UAClientTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62581/Simulation";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private const string SimulationCache =
@"<SimulationDevice Name=""Test Simulation"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Temperature"" ItemID=""Plant.Temperature"" DataType=""System.Double"" Writeable=""True"" Value=""21.5"" />
  </Branch>
</SimulationDevice>";

        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uaclient-" + Guid.NewGuid().ToString("N"));
        private readonly ExpertUAPluginServer m_host;
        private readonly UAServer m_server;

        public UAClientTests()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, SimulationCache);
            var creator = new UAServerCreator("Simulation", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());

            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();

            var computer = new EComputer(null, "localhost");
            m_server = new UAServer(computer, Url);
            computer.Servers.Add(m_server);
        }

        public void Dispose()
        {
            try { m_server.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        /// <summary>The item of this name, browsing down from the server.</summary>
        private EItem Find(Resource level, string name, int depth)
        {
            List<Resource> children = level == m_server ? m_server.Browse(level) : level.Browse();
            EItem item = children.OfType<EItem>().FirstOrDefault(i => i.UserFriendlyName == name);
            if (item != null || depth == 0) return item;
            foreach (Resource branch in children.Where(c => !(c is EItem)))
            {
                item = Find(branch, name, depth - 1);
                if (item != null) return item;
            }
            return null;
        }

        /// <summary>The client finds the server's endpoint, opens a session, browses to an item, reads, writes and reads back.</summary>
        [Fact]
        public void ConnectsBrowsesReadsAndWrites()
        {
            m_server.Connect();
            Assert.True(m_server.Connected);
            EItem temperature = Find(m_server, "Temperature", 4);
            Assert.NotNull(temperature);
            Assert.True(Opc.Ua.StatusCode.IsGood(m_server.ReadItems(new List<EItem> { temperature }).Single().StatusCode));
            Assert.Equal(21.5, temperature.Properties.Value);
            List<ItemContainer> written = m_server.WriteItems(new List<ItemContainer> { new ItemContainer(temperature, 42.25, 0u, DateTime.UtcNow) });
            Assert.True(Opc.Ua.StatusCode.IsGood(written.Single().StatusCode));
            m_server.ReadItems(new List<EItem> { temperature });
            Assert.Equal(42.25, temperature.Properties.Value);
        }

        /// <summary>Unsubscribing a diagnostic item together with a UA item disconnects the UA item from its subscription.</summary>
        [Fact]
        public void UnsubscribeDiagnosticAndUaItem_DisconnectsTheUaItem()
        {
            var server = new UAServer(new EComputer(null, "localhost"), new Opc.Ua.ApplicationDescription { DiscoveryUrls = new Opc.Ua.StringCollection { Url }, ApplicationName = new Opc.Ua.LocalizedText("Simulation") });
            server.Connect();
            EItem temperature = Find(server, "Temperature", 4);
            DiagnosticItem state = server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState);
            int rate = 100;
            Assert.True(server.SubscribeToItems(new List<EItem> { temperature, state }, ref rate));

            server.UnSubscribeToItems(new List<EItem> { state, temperature }, false);

            Assert.Null(temperature.Subscription);
            Assert.Equal(EItem.ItemState.Disconnected, temperature.State);
            server.Disconnect();
        }

        /// <summary>A mimic of the server loads saved credentials whose file holds a default endpoint, and takes that endpoint.</summary>
        [Fact]
        public void Mimic_LoadSavedCredentials_RestoresTheDefaultEndpoint()
        {
            var description = new Opc.Ua.ApplicationDescription { DiscoveryUrls = new Opc.Ua.StringCollection { Url }, ApplicationName = new Opc.Ua.LocalizedText("Simulation") };
            var mimic = new UAServerMimic(new EComputer(null, "localhost"), description, "Simulation");
            string file = Path.Combine(Bin, "UACredentials-" + mimic.Computer.BrowsePath + "-62581.txt");
            Assert.True(m_server.DiscoverEndPoints(true));
            string endpoint = new Opc.Ua.ConfiguredEndpoint(null, m_server.GetEndpoints().First()).ToString();
            new CommonInterfaces.UACredentials(new CommonInterfaces.ServerCredentials(), endpoint, "", "").SaveXml(file);
            try { mimic.LoadSavedCredentials(); }
            finally { File.Delete(file); }

            Assert.Equal(endpoint, mimic.DefaultEndpoint.ToString());
        }

        /// <summary>A subscription delivers the item's current value, then the change a write makes, as data changes.</summary>
        [Fact]
        public void SubscriptionReceivesTheValueAndItsChange()
        {
            m_server.Connect();
            EItem temperature = Find(m_server, "Temperature", 4);
            int rate = 100;
            Assert.True(m_server.SubscribeToItems(new List<EItem> { temperature }, ref rate));
            for (int i = 0; i < 50 && !Equals(temperature.Properties.Value, 21.5); i++) Thread.Sleep(200);
            Assert.Equal(21.5, temperature.Properties.Value);

            var received = new List<object>();
            var changed = new AutoResetEvent(false);
            m_server.Subscriptions.Values.Single().DataChanged += (sender, items) =>
            {
                lock (received) received.AddRange(items.Where(i => i == temperature).Select(i => i.Properties.Value));
                changed.Set();
            };
            m_server.WriteItems(new List<ItemContainer> { new ItemContainer(temperature, 7.5, 0u, DateTime.UtcNow) });
            for (int i = 0; i < 50; i++)
            {
                lock (received) if (received.Contains(7.5)) break;
                changed.WaitOne(200);
            }
            lock (received) Assert.Contains(7.5, received);
        }

        /// <summary>Disabling a list in which an item has no monitored item switches the subscribed item, not the one before it.</summary>
        [Fact]
        public void EnableItems_WithAnItemThatHasNoMonitoredItem_SwitchesTheSubscribedItem()
        {
            m_server.Connect();
            EItem temperature = Find(m_server, "Temperature", 4);
            int rate = 100;
            Assert.True(m_server.SubscribeToItems(new List<EItem> { temperature }, ref rate));
            Assert.True(temperature.Enabled);
            var unsubscribed = new UAItem(m_server, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.ExpandedNodeId("Plant", 2), BrowseName = new Opc.Ua.QualifiedName("Plant"), DisplayName = new Opc.Ua.LocalizedText("Plant") });

            m_server.Subscriptions.Values.Single().EnableItems(new List<EItem> { unsubscribed, temperature }, false);

            Assert.False(temperature.Enabled);
            Assert.NotEqual(EItem.ItemState.Asynchronous, unsubscribed.State);
        }

        /// <summary>An add in poll mode puts the UA item on the subscription's poll list.</summary>
        [Fact]
        public void AddItemsPrototype_InPollMode_PollsTheItem()
        {
            m_server.Connect();
            EItem temperature = Find(m_server, "Temperature", 4);
            int rate = 100;
            bool exists = false;
            var subscription = (UASubscription)m_server.AddSubscription("poll", true, ref rate, ref exists);
            m_server.Options.PollServer = true;

            subscription.AddItemsPrototype(new List<EItem> { temperature });

            Assert.Equal(EItem.ItemState.Synchronous, temperature.State);
            Assert.Same(temperature, subscription.PollItems[temperature.BrowsePath]);
        }
    }
}
