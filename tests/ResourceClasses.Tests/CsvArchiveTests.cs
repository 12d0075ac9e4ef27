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

        /// <summary>Writes one update of the item a batch, as the archive's subscription hands them on.</summary>
        private static void WriteUpdates(CSVBundleServer archive, CSVItem item, DateTime first, params double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                Assert.True(archive.WriteItemsUpdate(new List<ItemContainer> { new ItemContainer(item, values[i], 192u, first.AddSeconds(i)) }));
                Assert.NotEqual(EServer.ServerState.Reconnecting, archive.State);
                // File names made from the time are to the millisecond.
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void NewFileEveryTime_EachUpdateGoesToItsOwnFileAndAllAreReadBack()
        {
            string archivepath = Path.Combine(m_directory, "Archive");
            var settings = new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.CreateNewEveryTime };
            var archive = new CSVBundleServer(m_computer, "Archive", settings);
            m_computer.Servers.Add(archive);
            CSVItem temperature = ArchiveItem(archive, "Temperature", "T1");
            archive.Connect();
            int rate = 1000;
            bool exists = false;
            ISubscription subscription = archive.AddSubscription("Archive", true, ref rate, ref exists);
            subscription.AddItems(new List<EItem> { temperature });

            DateTime first = DateTime.Now.AddMinutes(-2);
            WriteUpdates(archive, temperature, first, 21.5, 22.5, 23.5);
            archive.Disconnect();

            // Three files hold one update each (beside the one the connect opened).
            Assert.Equal(3, Directory.GetFiles(archivepath, "*.csv").Count(f => File.ReadAllLines(f).Any(l => l.StartsWith("T1,"))));
            var reader = new CSVReadServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.CreateNewEveryTime });
            List<HistoricalValues> history = reader.HistoryReadRaw(new List<EItem> { temperature },
                new HistoryReadDetails { StartTime = first.AddSeconds(-10), EndTime = DateTime.Now.AddMinutes(1) });
            Assert.Equal(new[] { 21.5, 22.5, 23.5 }, history[0].Updates.Select(u => Convert.ToDouble(u.Value)));
        }

        [Fact]
        public void MessageIDs_GoOnAfterARestart_SoTheStoreAndForwardReaderSeeksPastWhatItSent()
        {
            string archivepath = Path.Combine(m_directory, "Archive");
            DateTime first = DateTime.Now.AddMinutes(-2);
            var live = new List<string>();
            foreach (double[] values in new[] { new[] { 21.5, 22.5 }, new[] { 23.5 } })
            {
                // Each pass is one run of the archive: a new instance on the same files.
                var archive = new CSVSArchiveServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
                archive.LiveLineUpdate += (sender, update) => live.AddRange(update);
                CSVItem temperature = ArchiveItem(archive, "Temperature", "T1");
                archive.Connect();
                int rate = 1000;
                bool exists = false;
                ISubscription subscription = archive.AddSubscription("Archive", true, ref rate, ref exists);
                subscription.AddItems(new List<EItem> { temperature });
                WriteUpdates(archive, temperature, first, values);
                archive.Disconnect();
            }

            // The store and forward's reader: seek past the last message sent before the restart
            // (the first run wrote messages 1 to 4), then read on.
            var reader = new CSVSimulator(new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            reader.Initialize(null);
            reader.SeekToUpdate(4);
            List<string> rows = reader.ReadRawUpdates(10).Where(r => r != null).ToList();
            Assert.Equal(new[] { "*", "T1" }, rows.Select(r => r.Split(',')[0]));
            Assert.Equal(new[] { 5, 6 }, rows.Select(r => r.Split(',')).Select(c => int.Parse(c[c.Length - 2])));
            Assert.StartsWith("T1,23.5,192,", rows[1]);

            // The live lines handed to the store and forward carry the MessageIDs of their rows.
            Assert.Equal(Enumerable.Range(1, 6), live.Select(l => int.Parse(l.Split(',')[4])));
            Assert.All(live, l => Assert.Equal(5, l.Split(',').Length));
            Assert.Equal("T1,23.5,192", string.Join(",", live[5].Split(',').Take(3)));
        }

        [Fact]
        public void ArchiveSetUpAsTheClientDoes_IsReadBackThroughItsHeader()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            m_computer.Servers.Add(source);
            CSVItem level = ArchiveItem(source, "Tank Level", "Tank Level");

            // The archive as MainForm.CreateCsvArchive sets it up with the dialog's defaults: its files in
            // "OPC Expert Archive Server\<name>", a CSV item for the source fed by an archive bridge.
            string archivepath = Path.Combine(m_directory, "OPC Expert Archive Server") + "\\History";
            var archive = new CSVSArchiveServer(m_computer, "History", new CSVSettings
            {
                FilePath = archivepath, Mode = Mode.Archive, ItemTime = CommonInterfaces.Interfaces.TimeChoice.Milliseconds,
                FileChoice = FileChoices.AppendFile, NameFormat = ItemNameFormat.Userfriendly, bItemFileParsing = true
            });
            m_computer.Servers.Add(archive);
            var destination = new CSVItem(archive, level.UserFriendlyName, "localhost.Source." + level.GetItemIdentifier(), new ItemProperties { DataType = typeof(double) }) { Alias = level.Alias };
            new EVirtualItem(new DataTransferEngine(m_computer, "Archive"), new List<Resource> { level }, "archive", typeof(double), null, null, destination, false, false);
            archive.Connect();
            int rate = 1000;
            bool exists = false;
            ISubscription subscription = archive.AddSubscription("Archive", true, ref rate, ref exists);
            subscription.AddItems(new List<EItem> { destination });
            Assert.IsType<List<Resource>>(archive.AddItemsToHeader(new List<EItem> { destination }));
            DateTime first = DateTime.Now.AddMinutes(-2);
            WriteUpdates(archive, destination, first, 21.5, 22.5);
            archive.Disconnect();

            // A reader of the archive's path takes the items from the header and their values from the files.
            var reader = new CSVReadServer(m_computer, "History", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            reader.Connect();
            EItem item = Assert.Single(reader.EnumerateResources().OfType<EItem>());
            Assert.Equal("Tank Level", item.Alias);
            List<HistoricalValues> history = reader.HistoryReadRaw(new List<EItem> { item },
                new HistoryReadDetails { StartTime = first.AddSeconds(-10), EndTime = DateTime.Now.AddMinutes(1) });
            Assert.Equal(new[] { 21.5, 22.5 }, history[0].Updates.Take(2).Select(u => Convert.ToDouble(u.Value)));
        }

        [Fact]
        public void ReaderReconnects_WithAnItemAtServerLevelInTheHeader()
        {
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source") });
            string archivepath = Path.Combine(m_directory, "Archive");
            var archive = new CSVBundleServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            archive.AddItemsToHeader(new List<EItem> { ArchiveItem(source, "Level", "L1") });

            var reader = new CSVReadServer(m_computer, "Archive", new CSVSettings { FilePath = archivepath, FileChoice = FileChoices.AppendFile });
            reader.Connect();
            reader.Disconnect();
            reader.Connect();
            Assert.Equal("Level", Assert.Single(reader.Items.Values).UserFriendlyName);
        }

        [Fact]
        public void CSVClient_CopiesOnlyTheMessagesAfterTheLastOneSent()
        {
            // The client's file already holds messages 1 to 4; the archive (as the store and
            // forward's history request reads it) holds 1 to 6.
            string directory = Path.Combine(m_directory, "Copy");
            Directory.CreateDirectory(directory);
            string[] archived = Enumerable.Range(1, 6).Select(i => "T1,2" + i + ",192,12:00:0" + i + "," + i).ToArray();
            File.WriteAllLines(Path.Combine(directory, "Copy.csv"), archived.Take(4));
            var client = new Resources.InterProcess.CSVClient(directory);
            client.SetRequestMethods((start, end, blocksize, continuerequest) => continuerequest ? new Queue<string>()
                : new Queue<string>(archived.Where(l => int.Parse(l.Split(',').Last()) > start)), () => 4);

            client.Initialize(new Dictionary<string, EItem>(), 4);

            Assert.Equal(archived, File.ReadAllLines(Path.Combine(directory, "Copy.csv")));
        }
    }
}
