using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resources;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The local computer browsing its servers from the "Server Cache.xml" file, as 023 does when
    /// it opens a computer (computer.BrowseCacheForServers(DataPoolCacheFileName)).
    /// </summary>
    public class ServerCacheTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "servercache-" + Guid.NewGuid().ToString("N"));
        private string CacheFile => Path.Combine(m_directory, "Server Cache.xml");

        public ServerCacheTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        [Fact]
        public void BrowseCacheForServers_FindsThisComputersServers()
        {
            File.WriteAllText(CacheFile,
                "<Root>" +
                "<Computer Name=\"localhost\">" +
                "<Server Type=\"UAServer\" Name=\"Plant UA Server\" URL=\"opc.tcp://localhost:48010\" />" +
                "<Server Type=\"UAServer\" Name=\"Line UA Server\" URL=\"opc.tcp://localhost:48020\" />" +
                "</Computer>" +
                "<Computer Name=\"otherhost\">" +
                "<Server Type=\"UAServer\" Name=\"Remote UA Server\" URL=\"opc.tcp://otherhost:4840\" />" +
                "</Computer>" +
                "</Root>");
            var computer = new EComputer(new ENetwork(null, "Entire Network"), "localhost");

            List<EServer> servers = computer.BrowseCacheForServers(CacheFile);

            Assert.Equal(2, servers.Count);
            Assert.All(servers, s =>
            {
                Assert.IsType<UAServer>(s);
                Assert.Same(computer, s.Computer);
                Assert.Equal(EServer.ServerDiscoveryType.CacheFile, s.DiscoverySource);
            });
            Assert.Contains(servers, s => s.Url.Contains(":48010"));
            Assert.Contains(servers, s => s.Url.Contains(":48020"));
        }

        /// <summary>
        /// A cache that does not parse is kept as "Server Cache.bak" and replaced by an empty cache.
        /// </summary>
        [Fact]
        public void BrowseCacheForServers_BrokenCache_IsBackedUpAndReplaced()
        {
            File.WriteAllText(CacheFile, "<Root><Computer Name=\"localhost\">");
            var computer = new EComputer(new ENetwork(null, "Entire Network"), "localhost");

            List<EServer> servers = computer.BrowseCacheForServers(CacheFile);

            Assert.Empty(servers);
            Assert.Equal("<Root><Computer Name=\"localhost\">", File.ReadAllText(Path.Combine(m_directory, "Server Cache.bak")));
            Assert.NotNull(System.Xml.Linq.XDocument.Load(CacheFile).Root);
        }

        /// <summary>
        /// A server saved to the cache (as 023 does after adding it) is found by the next browse.
        /// </summary>
        [Fact]
        public void SaveCacheItems_SavedServer_IsFoundByTheNextBrowse()
        {
            var computer = new EComputer(new ENetwork(null, "Entire Network"), "localhost");
            var description = new Opc.Ua.ApplicationDescription { DiscoveryUrls = new Opc.Ua.StringCollection { "opc.tcp://localhost:48030" }, ApplicationName = new Opc.Ua.LocalizedText("Saved UA Server") };
            var server = new UAServer(computer, description);

            Assert.True(Cache.CacheFileManager.SaveCacheItems(CacheFile, server));
            List<EServer> servers = new EComputer(new ENetwork(null, "Entire Network"), "localhost").BrowseCacheForServers(CacheFile);

            EServer found = Assert.Single(servers);
            Assert.Contains(":48030", found.Url);
        }

        /// <summary>
        /// A UA item with a watchdog, saved with its computer ahead of a plain item (as the
        /// ServerSetup.xml files are), reads back with the item that follows it.
        /// </summary>
        [Fact]
        public void SavedComputer_UaItemWithWatchdog_KeepsTheItemAfterIt()
        {
            var computer = new EComputer(new ENetwork(null, "Entire Network"), "localhost");
            var description = new Opc.Ua.ApplicationDescription { DiscoveryUrls = new Opc.Ua.StringCollection { "opc.tcp://localhost:48040" }, ApplicationName = new Opc.Ua.LocalizedText("Watched UA Server") };
            var server = new UAServer(computer, description);
            computer.Servers.Add(server);
            foreach (string id in new[] { "Level", "Flow" })
            {
                var item = new UAItem(server, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.NodeId(id, 2), DisplayName = id });
                item.Properties.DataType = typeof(double);
                server.Items[id] = item;
            }
            server.Items["Level"].CreateWatchdog(new List<Trigger> { new ValueChangesTrigger() }, new List<Resources.Action> { new PlaySoundAction() });

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(EComputer));
            var text = new StringWriter();
            serializer.Serialize(text, computer);
            var read = (EComputer)serializer.Deserialize(new StringReader(text.ToString()));

            EServer readserver = Assert.Single(read.Servers);
            Assert.Equal(new[] { "Flow", "Level" }, readserver.Items.Values.Select(i => i.UserFriendlyName).OrderBy(n => n));
            Assert.True(readserver.Items.Values.Single(i => i.UserFriendlyName == "Level").Watchdog.Configured);
        }

        /// <summary>
        /// Two CSV servers saved together are each written to the cache with their own items.
        /// </summary>
        [Fact]
        public void SaveCacheItems_TwoCsvServers_EachKeepsItsOwnItems()
        {
            var computer = new EComputer(new ENetwork(null, "Entire Network"), "localhost");
            var saved = new List<Resource>();
            foreach (string name in new[] { "Flow", "Level" })
            {
                string path = Path.Combine(m_directory, name + ".csv");
                var server = new CSVBundleServer(computer, name, new Resources.Drivers.CSVSettings { FilePath = path });
                server.Items[name] = new CSVItem(server, name, name, new ItemProperties { DataType = typeof(double) });
                saved.Add(server);
            }

            Assert.True(Cache.CacheFileManager.SaveCacheItems(CacheFile, saved));

            var xservers = System.Xml.Linq.XDocument.Load(CacheFile).Descendants("Server").ToList();
            foreach (string name in new[] { "Flow", "Level" })
                Assert.Equal(new[] { name }, xservers.Single(x => x.Attribute("URL").Value.EndsWith(name + ".csv")).Elements("Item").Select(i => i.Attribute("ID").Value));
        }
    }
}
