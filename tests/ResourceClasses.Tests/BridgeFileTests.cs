using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// A list of bridges saved as the client saves it (File > Save when every item is a bridge) and
    /// opened again as the client opens it: the file comes back as the "Bridge Server" virtual server
    /// holding the same bridges.
    /// </summary>
    public class BridgeFileTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "bridges-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            if (File.Exists(m_file)) File.Delete(m_file);
        }

        private static UAServer NewServer(EComputer computer, string url, string name)
        {
            var description = new Opc.Ua.ApplicationDescription { ApplicationName = new Opc.Ua.LocalizedText(name) };
            description.DiscoveryUrls.Add(url);
            return new UAServer(computer, description);
        }

        private static UAItem NewItem(UAServer server, string id)
        {
            var item = new UAItem(server, new Opc.Ua.ReferenceDescription { NodeId = new Opc.Ua.NodeId(id, 2), DisplayName = id });
            item.Properties.DataType = typeof(double);
            return item;
        }

        [Fact]
        public void SavedBridges_OpenAsTheBridgeServersBridges()
        {
            var computer = new EComputer(null, Environment.MachineName);
            UAServer source = NewServer(computer, "opc.tcp://localhost:48010/Source", "Source");
            UAServer destination = NewServer(computer, "opc.tcp://localhost:48020/Destination", "Destination");
            var engine = new DataTransferEngine(new EComputer(null, "localhost"), "Bridge Server");
            var bridges = new List<EVirtualItem>();
            foreach (string tag in new[] { "Tank1.Level", "Tank1.Flow" })
                bridges.Add(new EVirtualItem(engine, new List<Resource> { NewItem(source, tag) }, tag, typeof(double), null, null, NewItem(destination, "Copy." + tag)));
            Excelxml.ExportToCSVBridge(Excelxml.ExcelColumns.BridgeItemColumnsDefaultSaveConfig, bridges.Cast<EItem>().ToList(), m_file, true);

            List<Resource> resources = Excelxml.ParseCSVFile(new EComputer(null, Environment.MachineName), new ENetwork(null, "Entire Network"), m_file, out var errors, out var warnings);

            Assert.Empty(errors);
            var bridgeserver = resources.OfType<EVirtualServer>().Single();
            Assert.Equal("Bridge Server", bridgeserver.UserFriendlyName);
            List<EVirtualItem> opened = bridgeserver.Items.Values.Cast<EVirtualItem>().ToList();
            Func<EVirtualItem, string> sourceof = b => { var input = (EItem)b.InputItems.Single(); return input.Server.ProgID + " " + input.GetItemIdentifier(); };
            Func<EVirtualItem, string> destinationof = b => b.DestinationItem.Server.ProgID + " " + b.DestinationItem.GetItemIdentifier();
            Assert.Equal(bridges.Select(sourceof), opened.Select(sourceof));
            Assert.Equal(bridges.Select(destinationof), opened.Select(destinationof));
            Assert.Equal("opc.tcp://localhost:48010/Source ns=2;s=Tank1.Level", sourceof(opened[0]));
            Assert.All(opened, b => Assert.IsType<UAItem>(b.DestinationItem));
        }

        /// <summary>
        /// Bridges to a CSV archive saved with the destination item alias column open with those aliases,
        /// and a bridge row gives each alias column its own field.
        /// </summary>
        [Fact]
        public void SavedBridgesToACsvArchive_OpenWithTheirItemAliases()
        {
            var computer = new EComputer(null, Environment.MachineName);
            UAServer source = NewServer(computer, "opc.tcp://localhost:48010/Source", "Source");
            var archive = new CSVSArchiveServer(computer, "Archive.csv", new Resources.Drivers.CSVSettings { FilePath = "Archive.csv" });
            var engine = new DataTransferEngine(new EComputer(null, "localhost"), "Bridge Server");
            var bridges = new List<EVirtualItem>();
            foreach (string tag in new[] { "Tank1.Level", "Tank1.Flow" })
                bridges.Add(new EVirtualItem(engine, new List<Resource> { NewItem(source, tag) }, tag, typeof(double), null, null,
                    new CSVItem(archive, "Archived " + tag, "Archived " + tag, new ItemProperties { DataType = typeof(double) }) { Alias = "Item " + tag }));
            var columns = Excelxml.ExcelColumns.BridgeItemColumnsDefaultSaveConfig;
            columns.Add(Excelxml.ExcelColumns.Column.DestinationItemAlias);
            Excelxml.ExportToCSVBridge(columns, bridges.Cast<EItem>().ToList(), m_file, true);

            List<Resource> resources = Excelxml.ParseCSVFile(new EComputer(null, Environment.MachineName), new ENetwork(null, "Entire Network"), m_file, out var errors, out var warnings);

            Assert.Empty(errors);
            var opened = resources.OfType<EVirtualServer>().Single().Items.Values.Cast<EVirtualItem>();
            Assert.Equal(new[] { "Item Tank1.Level", "Item Tank1.Flow" }, opened.Select(b => b.DestinationItem.Alias));
            var row = new Excelxml.CsvBridgeFile { SourceServer = "Source", SourceItemAlias = "Item 1", DestinationServer = "Archive", DestinationItemAlias = "Item 2" };
            Assert.Equal(("Item 1", "Item 2"), (row.GetValueFromRecord(Excelxml.ExcelColumns.Column.SourceItemAlias), row.GetValueFromRecord(Excelxml.ExcelColumns.Column.DestinationItemAlias)));
        }

        [Fact]
        public void SavedBridgesFromACsvArchive_OpenWithTheirSourceItemAliases()
        {
            var computer = new EComputer(null, Environment.MachineName);
            var archive = new CSVSArchiveServer(computer, "Archive.csv", new Resources.Drivers.CSVSettings { FilePath = "Archive.csv" });
            var input = new CSVItem(archive, "Level", "Level", new ItemProperties { DataType = typeof(double) }) { Alias = "Tank Level" };
            var bridge = new EVirtualItem(new DataTransferEngine(new EComputer(null, "localhost"), "Bridge Server"), new List<Resource> { input }, "Level", typeof(double), null, null,
                NewItem(NewServer(computer, "opc.tcp://localhost:48020/Destination", "Destination"), "Copy.Level"));
            var columns = Excelxml.ExcelColumns.BridgeItemColumnsDefaultSaveConfig;
            columns.Add(Excelxml.ExcelColumns.Column.SourceItemAlias);
            Excelxml.ExportToCSVBridge(columns, new List<EItem> { bridge }, m_file, true);

            List<Resource> resources = Excelxml.ParseCSVFile(new EComputer(null, Environment.MachineName), new ENetwork(null, "Entire Network"), m_file, out var errors, out var warnings);

            Assert.Empty(errors);
            var opened = resources.OfType<EVirtualServer>().Single().Items.Values.Cast<EVirtualItem>().Single();
            Assert.Equal("Tank Level", opened.InputItems.Single().Alias);
        }
    }
}
