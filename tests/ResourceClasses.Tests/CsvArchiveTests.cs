using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// A CSV archive (its files kept by Drivers.FileManager) writing rows of a subscription's values,
    /// and CSVReadServer reading them back as history.
    /// </summary>
    public class CsvArchiveTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "csvarchive-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");

        public CsvArchiveTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        private static CSVItem ArchiveItem(EServer archive, string name, string alias)
        {
            var item = new CSVItem(archive, name, "localhost.Simulation." + name, new ItemProperties { DataType = typeof(double) }) { Alias = alias };
            archive.Items[item.GetItemIdentifier()] = item;
            return item;
        }

        [Fact]
        public void ArchivedRows_AreReadBackByCSVReadServer()
        {
            string archivepath = Path.Combine(m_directory, "Archive");
            var archive = new CSVBundleServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            m_computer.Servers.Add(archive);
            CSVItem temperature = ArchiveItem(archive, "Temperature", "T1");
            CSVItem pressure = ArchiveItem(archive, "Pressure", "P1");
            archive.Connect();
            int rate = 1000;
            bool exists = false;
            ISubscription subscription = archive.AddSubscription("Archive", true, ref rate, ref exists);
            subscription.AddItems(new List<EItem> { temperature, pressure });

            DateTime first = DateTime.Now.AddMinutes(-2);
            DateTime second = first.AddMinutes(1);
            Assert.True(archive.WriteItemsUpdate(new List<ItemContainer>
            {
                new ItemContainer(temperature, 21.5, 192u, first),
                new ItemContainer(pressure, 1.25, 192u, first)
            }));
            Assert.True(archive.WriteItemsUpdate(new List<ItemContainer>
            {
                new ItemContainer(temperature, 22.0, 192u, second),
                new ItemContainer(pressure, 1.5, 192u, second)
            }));
            archive.Disconnect();

            var reader = new CSVReadServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            List<HistoricalValues> history = reader.HistoryReadRaw(new List<EItem> { temperature, pressure },
                new HistoryReadDetails { StartTime = first.AddSeconds(-10), EndTime = DateTime.Now.AddMinutes(1) });

            Assert.Equal(new[] { 21.5, 22.0 }, history[0].Updates.Select(u => Convert.ToDouble(u.Value)));
            Assert.Equal(new[] { 1.25, 1.5 }, history[1].Updates.Select(u => Convert.ToDouble(u.Value)));
        }
    }
}
