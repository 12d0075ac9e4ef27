using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Expert_Server_Configuration;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xunit;

namespace ResourceClassesUA.Tests
{
    /// <summary>
    /// The items of a UA server as its creator keeps them: bridges from a source to an archive item,
    /// saved to the service directory and read back linked by alias, their reverse bridges, and the
    /// forward items of a store and forward.
    /// </summary>
    public class UAServerCreatorItemsTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "uacreatoritems-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");
        private readonly CSVReadServer m_sourceserver;
        private readonly CSVSArchiveServer m_archive;

        public UAServerCreatorItemsTests()
        {
            Directory.CreateDirectory(m_directory);
            m_sourceserver = new CSVReadServer(m_computer, Path.Combine(m_directory, "Source.csv"), new CSVSettings { FilePath = Path.Combine(m_directory, "Source.csv") }) { ProgID = "Source.csv" };
            m_archive = new CSVSArchiveServer(m_computer, Path.Combine(m_directory, "Archive.csv"), new CSVSettings { FilePath = Path.Combine(m_directory, "Archive.csv") });
            m_computer.Servers.Add(m_sourceserver);
            m_computer.Servers.Add(m_archive);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private UAServerCreator NewCreator()
        {
            var creator = new UAServerCreator("Test Archive Server", "opc.tcp://localhost:57890/opcexpertarchiveserver", m_directory, UAServerCreator.ServerType.Archive);
            Assert.True(creator.Initialize());
            return creator;
        }

        private CSVItem SourceItem(string name)
        {
            var item = new CSVItem(m_sourceserver, name, name, new ItemProperties { DataType = typeof(double) });
            m_sourceserver.Items[item.GetItemIdentifier()] = item;
            return item;
        }

        private EVirtualItem Bridge(UAServerCreator creator, EItem source, EItem destination)
        {
            var bridge = new EVirtualItem(creator.VirtualServer, new List<Resource> { source }, "new bridge", typeof(double), null, null, destination, false, false);
            UAServerCreator.SetVirtualItemName(bridge, creator.UAServerType);
            bridge.Properties.UpdateRate = 500;
            return bridge;
        }

        private CSVItem ArchiveItem(EItem source) =>
            new CSVItem(m_archive, source.UserFriendlyName, "localhost." + source.Server.ProgID + "." + source.GetItemIdentifier(), new ItemProperties { DataType = typeof(double) }) { Alias = "temporaryalias" };

        /// <summary>
        /// A bridge added to the server is saved with its source and archive item and comes back, linked
        /// to both by alias, in a new creator for the same service directory.
        /// </summary>
        [Fact]
        public void AddItems_SavedBridge_IsReadBackLinkedToItsItems()
        {
            var creator = NewCreator();
            CSVItem source = SourceItem("Tank Level");
            creator.AddItems(new List<EVirtualItem> { Bridge(creator, source, ArchiveItem(source)) });

            Assert.True(File.Exists(creator.VirtualItemsPath));
            var loaded = NewCreator().GetVirtualItems();
            EVirtualItem bridge = Assert.Single(loaded);
            EItem input = Assert.IsAssignableFrom<EItem>(Assert.Single(bridge.InputItems));
            Assert.Equal("Tank Level", input.GetOriginalName);
            Assert.IsType<CSVItem>(bridge.DestinationItem);
            Assert.NotEqual(input.Alias, bridge.DestinationItem.Alias);
            Assert.Equal($"bridging Tank Level({input.Alias}) to Tank Level({bridge.DestinationItem.Alias})", bridge.GetOriginalName);
            Assert.Equal(500, bridge.Properties.UpdateRate);
        }

        /// <summary>
        /// A calculation whose input was since deleted from the server cache is read back with the
        /// inputs that are left, and the server's other items with it.
        /// </summary>
        [Fact]
        public void Calculation_WithADeletedInput_IsReadBackWithTheOthers()
        {
            var creator = NewCreator();
            CSVItem pump = SourceItem("Pump"), valve = SourceItem("Valve");
            pump.Alias = "Pump alias";
            valve.Alias = "Valve alias";
            creator.AddItems(new List<EVirtualItem> { new EVirtualItem(creator.VirtualServer, new List<Resource> { pump, valve }, "Total", typeof(double), "Alias(\"Pump alias\") + Alias(\"Valve alias\")", null, null, false, false) });
            var cache = System.Xml.Linq.XDocument.Load(creator.ServerCachePath);
            cache.Descendants("Item").Single(i => (string)i.Attribute("Name") == "Valve").Remove();
            cache.Save(creator.ServerCachePath);

            EVirtualItem total = Assert.Single(NewCreator().VirtualServer.Calculations.Values);
            Assert.Equal("Pump", Assert.IsAssignableFrom<EItem>(Assert.Single(total.InputItems)).GetOriginalName);
        }

        /// <summary>
        /// New items get aliases no other item of the server holds; the same item of the same server
        /// keeps one alias; after SetAliasStart the numbering goes on from the given alias.
        /// </summary>
        [Fact]
        public void GetAlias_UniquePerItem_SameItemShares_StartContinuesNumbering()
        {
            var creator = NewCreator();
            CSVItem source = SourceItem("Pump");
            CSVItem first = ArchiveItem(source), second = ArchiveItem(SourceItem("Valve"));
            creator.AddItems(new List<EVirtualItem> { Bridge(creator, source, first) });

            string again = creator.GetAlias(new CSVItem(m_sourceserver, "Pump", "Pump", new ItemProperties()));
            Assert.Equal(creator.GetVirtualItems().Single().InputItems.OfType<EItem>().Single().Alias, again);
            second.Alias = first.Alias;
            Assert.NotEqual(first.Alias, creator.GetAlias(second));

            creator.SetAliasStart("Item 12");
            Assert.Equal("Item 13", creator.GetAlias(new CSVItem(m_sourceserver, "Flow", "Flow", new ItemProperties()) { Alias = null }));
        }

        /// <summary>
        /// The reverse of a bridge (reading its destination, writing its source) is found for the bridge,
        /// and removing it leaves the bridge alone in the saved server.
        /// </summary>
        [Fact]
        public void ReverseBridge_IsFound_AndRemoved()
        {
            var creator = NewCreator();
            CSVItem source = SourceItem("Setpoint"), target = SourceItem("Setpoint copy");
            EVirtualItem bridge = Bridge(creator, source, target);
            creator.AddItems(new List<EVirtualItem> { bridge });
            EVirtualItem reverse = Bridge(creator, bridge.DestinationItem, bridge.InputItems.OfType<EItem>().Single());
            creator.AddItems(new List<EVirtualItem> { reverse });

            Assert.Same(reverse, creator.GetBidirectionalItem(bridge));
            Assert.Equal(reverse.GetItemIdentifier(), creator.BiDirectionalItems[bridge.GetItemIdentifier()]);

            creator.RemoveItems(new List<EVirtualItem> { reverse });
            EVirtualItem left = Assert.Single(NewCreator().GetVirtualItems());
            Assert.Equal(bridge.GetItemIdentifier(), left.GetItemIdentifier());
            Assert.Null(creator.GetBidirectionalItem(bridge));
        }

        /// <summary>
        /// Forward items added with a store and forward URL are stored through the CSV archive: each gets
        /// an archive item whose CSV alias keys the forward server's item, and the forward items come back
        /// from the saved files, looked up to their archive items.
        /// </summary>
        [Fact]
        public void AddItems_WithStoreAndForward_ForwardsThroughTheCsvArchive()
        {
            var creator = NewCreator();
            CSVItem archived = SourceItem("Archived");
            creator.AddItems(new List<EVirtualItem> { Bridge(creator, archived, ArchiveItem(archived)) });

            var publisher = new MqttServerPublisher(m_computer, "broker", new Dictionary<string, string>());
            CSVItem source = SourceItem("Forwarded");
            var target = new MqttItem(publisher, "localhost.Forwarded", new ItemProperties { DataType = typeof(double) });
            var forward = new EVirtualItem(creator.VirtualServer, new List<Resource> { source }, "forward", typeof(double), null, null, target, false, false);
            forward.DestinationItem = target;
            creator.AddItems(new List<EVirtualItem> { forward }, publisher.Url);

            EVirtualItem archiveitem = creator.VirtualItemlookup[forward];
            var csvitem = Assert.IsType<CSVItem>(archiveitem.DestinationItem);
            Assert.Same(m_archive, csvitem.Server);
            Assert.Same(target, creator.GetStoreAndForwards().Values.Single().ForwardServer.Items[csvitem.Alias]);

            var reloaded = NewCreator();
            EVirtualItem forwarditem = Assert.Single(reloaded.GetForwardVirtualItems());
            Assert.Equal("Forwarded", forwarditem.InputItems.OfType<EItem>().Single().GetOriginalName);
            string archivekey = reloaded.StoreandForwardLookup[forwarditem.GetItemIdentifier()];
            Assert.Equal(csvitem.Alias, reloaded.VirtualServer.FlatItems[archivekey].DestinationItem.Alias);
            Assert.Equal(UAServerCreator.ForwardItemPrefix + archivekey, forwarditem.GetItemIdentifier());
        }
    }
}
