using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Xi.Contracts;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;
using Xunit;

namespace OPCExpertServer.Tests
{
    /// <summary>
    /// The Xi server (046) as the program starts it (ServerMain.OnStartDataServer), reached by a WCF client on
    /// loopback: a context is made and closed, its status and the data pool's root are asked for, and the host is
    /// told the client count; an item of a UA server in the pool is browsed to, read and subscribed.
    /// </summary>
    public class XiServerTests : IDisposable
    {
        private const string Address = "net.tcp://localhost:58931/XiServices/ServerDiscovery";
        private readonly ServerMain m_server = new ServerMain();
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "xi-" + Guid.NewGuid().ToString("N"));
        private readonly string m_poolcache = Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName;
        private ExpertUAPluginServer m_host;

        public void Dispose()
        {
            m_server.OnStopDataServer();
            m_host?.Stop();
            Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName = m_poolcache;
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        /// <summary>
        /// A UA server in the data pool: the UA host (045) runs 054's Simulation Server plug-in as 051's UAServerCreator
        /// sets it up, and the pool's cache file names it as the client saves a server there (AddServerToXMLCache).
        /// </summary>
        private void AddSimulationServerToThePool(string url)
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "SimulationCache.xml");
            File.WriteAllText(cache, "<SimulationDevice Name=\"Test Simulation\"><Branch Name=\"Plant\" ItemID=\"Plant\">" +
                "<Item Name=\"Temperature\" ItemID=\"Plant.Temperature\" DataType=\"System.Double\" Writeable=\"True\" Value=\"21.5\" /></Branch></SimulationDevice>");
            var creator = new UAServerCreator("Simulation", url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulationPlugin", "Simulation Server.dll"));
            creator.Arguments["LoggingLevel"] = "Error";
            creator.Arguments["SimulationCache"] = cache;
            Assert.True(creator.Install());
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            m_host = new ExpertUAPluginServer(configuration);
            application.Start(m_host).Wait();

            // The client makes the cache file's path absolute (MainForm.Methods.Startup.cs) before the Xi server starts.
            Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName = Path.Combine(m_directory, "Server Cache.xml");
            Assert.True(Cache.CacheFileManager.SaveCacheItems(Resources.InterProcess.ExpertConfiguration.ServerOptions.DataPoolCacheFileName,
                new Resources.UAServer(new Resources.EComputer(null, Environment.MachineName), url)));
        }

        [Fact]
        public void XiClientOpensAContextReadsStatusAndBrowsesThePool()
        {
            var counts = new List<int>();
            m_server.ClientcountChange += c => { lock (counts) counts.Add(c); };
            Assert.True(m_server.OnStartDataServer());
            Assert.True(m_server.Initialized);

            var factory = new ChannelFactory<IResourceManagement>(new NetTcpBinding(SecurityMode.None), Address);
            IResourceManagement client = factory.CreateChannel();
            try
            {
                uint locale = 1033, timeout = 60000;
                string id = client.Initiate("XiServerTests", Environment.MachineName, ref locale, ref timeout, 0, out string reinitiatekey);
                Assert.False(string.IsNullOrEmpty(id));

                ServerStatus status = client.Status(id).Single();
                Assert.Equal("OPC Expert Server", status.ServerName);
                Assert.Equal(ServerState.Operational, status.ServerState);

                // The root of the pool: its computers and servers as Xi objects.
                List<ObjectAttributes> root = client.FindObjects(id, new FindCriteria { StartingPath = new ObjectPath(true) }, 100);
                Assert.NotNull(root);
                Assert.Contains(root, o => o.Name == Environment.MachineName);

                client.Conclude(id);
                lock (counts) Assert.Equal(new[] { 1, 0 }, counts);
            }
            finally
            {
                ((ICommunicationObject)client).Abort();
                factory.Abort();
            }
        }

        /// <summary>
        /// An Xi client browses the pool by name from the root down to an item of a UA server in it, puts the item
        /// in a data list, reads it, and polls the list for the change written to the UA server.
        /// </summary>
        [Fact]
        public void XiClientBrowsesToAnItemReadsItAndGetsItsChanges()
        {
            const string Url = "opc.tcp://localhost:62583/Simulation";
            AddSimulationServerToThePool(Url);
            Assert.True(m_server.OnStartDataServer());

            var binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(30) };
            var factory = new ChannelFactory<IResourceManagement>(binding, Address);
            var readfactory = new ChannelFactory<IRead>(binding, Address);
            var pollfactory = new ChannelFactory<IPoll>(binding, Address);
            IResourceManagement client = factory.CreateChannel();
            try
            {
                uint locale = 1033, timeout = 60000;
                string id = client.Initiate("XiServerTests", Environment.MachineName, ref locale, ref timeout, 0, out string reinitiatekey);

                // Down the names: the computer, the UA server, the plug-in's device, its branch, the item.
                var path = new ObjectPath(true);
                ObjectAttributes found = null;
                foreach (string name in new[] { Environment.MachineName, Url, "Test Simulation", "Plant", "Temperature" })
                {
                    var level = client.FindObjects(id, new FindCriteria { StartingPath = path }, 100);
                    found = level.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
                    Assert.True(found != null, name + " is not found under " + path + ": " + string.Join("|", level.Select(o => o.Name)));
                    path.Elements.Add(found.Name);
                }
                Assert.True(found.IsLeaf);

                ListAttributes list = client.DefineList(id, 1, StandardListType.DataList, 200, 0, null);
                AddDataObjectResult added = client.AddDataObjectsToList(id, list.ServerId, new List<ListInstanceId> { new ListInstanceId { ClientAlias = 7, ObjectElementId = found.InstanceId } }).Single();
                Assert.Equal(0u, added.Result);
                client.EnableListUpdating(id, list.ServerId, true);
                client.EnableListElementUpdating(id, list.ServerId, true, new List<uint> { added.ServerAlias });

                DataValueArraysWithAlias read = readfactory.CreateChannel().ReadData(id, list.ServerId, new List<uint> { added.ServerAlias });
                Assert.Equal(21.5, read.ObjectValues.Single());

                // A UA client writes the item on the UA server; the list's poll brings the change.
                var writer = new Resources.UAServer(new Resources.EComputer(null, Environment.MachineName), Url);
                writer.Connect();
                var item = new Resources.UAItem(writer, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.ExpandedNodeId("Plant.Temperature", (ushort)2), BrowseName = new Opc.Ua.QualifiedName("Temperature"), DisplayName = new Opc.Ua.LocalizedText("Temperature") });
                writer.WriteItems(new List<Resources.ItemContainer> { new Resources.ItemContainer(item, 42.25, 0u, DateTime.Now) });
                writer.Disconnect();
                IPoll poll = pollfactory.CreateChannel();
                var changes = new List<object>();
                for (DateTime until = DateTime.Now.AddSeconds(30); !changes.Contains(42.25) && DateTime.Now < until; System.Threading.Thread.Sleep(200))
                {
                    DataValueArraysWithAlias polled = poll.PollDataChanges(id, list.ServerId);
                    for (int i = 0; i < polled.Count; i++)
                        if (polled.ObjectAlias[i] == added.ServerAlias) changes.Add(polled.ObjectValues[i]);
                }
                Assert.Contains(42.25, changes);
                client.Conclude(id);
            }
            finally
            {
                ((ICommunicationObject)client).Abort();
                factory.Abort();
                readfactory.Abort();
                pollfactory.Abort();
            }
        }
    }
}
