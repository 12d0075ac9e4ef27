using System;
using System.Collections.Generic;
using System.IO;
using Resources;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The SQLite archive as 023 sets it up (Connect, SetUpTableOptions) writing values and giving
    /// them back from its alias table.
    /// </summary>
    public class SQLiteArchiveTests : IDisposable
    {
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "sqlitearchive-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_directory)) Directory.Delete(m_directory, true);
        }

        [Fact]
        public void ArchivedValues_AreInTheAliasTableAndReadBack()
        {
            var computer = new EComputer(null, "localhost");
            var archive = new SQLiteArchiveServer(computer, "Archive", Path.Combine(m_directory, "Archive.sqlite"), "HistoricalData", false);
            archive.SetAuthentication("", "");
            archive.Connect();
            Assert.True(archive.Connected);
            archive.SetUpTableOptions(false, true, true, false, CommonInterfaces.Interfaces.TimeChoice.Milliseconds, false, 100, false);
            var item = new SQLItem(archive, "Temperature", "localhost.Sim.Temperature", archive.TableName, new ItemProperties { DataType = typeof(double) }) { Alias = "T1" };

            List<ItemContainer> failed = archive.WriteItems(new List<ItemContainer>
            {
                new ItemContainer(item, 20.5, 192u, DateTime.Now.AddSeconds(-1)),
                new ItemContainer(item, 21.5, 192u, DateTime.Now),
            });

            Assert.Empty(failed);
            Dictionary<string, List<string>> aliases = archive.ReturnAliasTable();
            Assert.Equal(new List<string> { "T1", "localhost.Sim.Temperature", "Temperature", "Archive" }, aliases["T1"]);
            Assert.Equal("21.5", Convert.ToString(archive.ReadItems(new List<EItem> { item })[0].Item.Properties.Value));
            archive.Disconnect();
        }
    }
}
