using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Expert_Server_Configuration;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The SQLite archive as 023 sets it up (Connect, SetUpTableOptions) writing values through the
    /// data pool (as the Xi server's driver does), each reported, and giving them back from its alias table;
    /// the SQLite, MongoDB and MS SQL archives kept in the server cache and in saved item lists.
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

            List<ItemContainer> written = new Resources.InterProcess.DataPool(null, null).WriteItems(new List<ItemContainer>
            {
                new ItemContainer(item, 20.5, 192u, DateTime.Now.AddSeconds(-1)),
                new ItemContainer(item, 21.5, 192u, DateTime.Now),
            });

            Assert.Equal(2, written.Count(c => c.Item == item && Opc.Ua.StatusCode.IsGood(c.StatusCode)));
            Dictionary<string, List<string>> aliases = archive.ReturnAliasTable();
            Assert.Equal(new List<string> { "T1", "localhost.Sim.Temperature", "Temperature", "Archive" }, aliases["T1"]);
            Assert.Equal("21.5", Convert.ToString(archive.ReadItems(new List<EItem> { item })[0].Item.Properties.Value));
            archive.Disconnect();
        }

        /// <summary>
        /// A value the archive cannot store (the user's own database has no such table) comes back
        /// from the data pool marked Bad, not left out.
        /// </summary>
        [Fact]
        public void FailedArchiveWrite_IsReportedBad()
        {
            var archive = new SQLiteArchiveServer(new EComputer(null, "localhost"), "Archive", Path.Combine(m_directory, "Own.sqlite"), "Missing", true);
            archive.SetAuthentication("", "");
            var item = new SQLItem(archive, "Temperature", "localhost.Sim.Temperature", archive.TableName, new ItemProperties { DataType = typeof(double) }) { Alias = "T1" };

            List<ItemContainer> written = new Resources.InterProcess.DataPool(null, null).WriteItems(new List<ItemContainer> { new ItemContainer(item, 20.5, 0u, DateTime.Now) });

            Assert.True(Opc.Ua.StatusCode.IsBad(Assert.Single(written).StatusCode));
            archive.Disconnect();
        }

        /// <summary>
        /// Items of an MS SQL archive, saved in the item layout as the client saves its list, are
        /// imported with their archive server (instance and database).
        /// </summary>
        [Fact]
        public void ExportedMsSqlArchiveItems_ImportWithTheirServer()
        {
            Directory.CreateDirectory(m_directory);
            var network = new ENetwork(null, "Entire Network");
            var archive = new SQLArchiveServer(new EComputer(network, "localhost"), "PLANT\\SQLEXPRESS", "History", "HistoricalData", false);
            var item = new SQLItem(archive, "Level", "localhost.Source.csv.Level", archive.TableName, new ItemProperties { DataType = typeof(double) }) { Alias = "A1" };
            string file = Path.Combine(m_directory, "Items.csv");

            Resources.InterProcess.Excelxml.ExportToCSV(Resources.InterProcess.Excelxml.ExcelColumns.RegularItemColumnsDefaultSaveConfig, new List<EItem> { item }, file);
            List<Resource> imported = Resources.InterProcess.Excelxml.ParseCSVFile(new EComputer(network, "localhost"), network, file, out var errors, out var warnings);

            var server = Assert.Single(imported.OfType<SQLArchiveServer>());
            Assert.Equal(("PLANT\\SQLEXPRESS", "History"), (server.ServerInstance, server.DatabaseName));
            Assert.Same(server, Assert.Single(imported.OfType<SQLItem>()).Server);
        }

        /// <summary>
        /// Bridges to a SQLite and a MongoDB archive, saved by the archive server's creator as the
        /// client's archive tab does, come back in the next creator (the bridge host's reload) with
        /// their archive server, its settings and items.
        /// </summary>
        [Fact]
        public void SavedBridges_ComeBackWithTheirArchiveServers()
        {
            Directory.CreateDirectory(m_directory);
            var computer = new EComputer(null, "localhost");
            var source = new CSVReadServer(computer, Path.Combine(m_directory, "Source.csv"), new CSVSettings { FilePath = Path.Combine(m_directory, "Source.csv") }) { ProgID = "Source.csv" };
            var sqlite = new SQLiteArchiveServer(computer, "Archive", Path.Combine(m_directory, "Archive.sqlite"), "History", false);
            var mongo = new MongoDBArchiveServer(computer, "localhost:27018", "Plant", "History", false);
            computer.Servers.AddRange(new EServer[] { source, sqlite, mongo });
            var creator = new UAServerCreator("Test Archive Server", "opc.tcp://localhost:57891/opcexpertarchiveserver", m_directory, UAServerCreator.ServerType.Archive);
            Assert.True(creator.Initialize());
            var bridges = new List<EVirtualItem>();
            foreach (EServer archive in new EServer[] { sqlite, mongo })
            {
                var input = new CSVItem(source, "Level " + archive.GetType().Name, "Level " + archive.GetType().Name, new ItemProperties { DataType = typeof(double) });
                source.Items[input.GetItemIdentifier()] = input;
                var output = new SQLItem(archive, input.UserFriendlyName, "localhost.Source.csv." + input.GetItemIdentifier(), "History", new ItemProperties { DataType = typeof(double) });
                bridges.Add(new EVirtualItem(creator.VirtualServer, new List<Resource> { input }, "new bridge", typeof(double), null, null, output, false, false));
            }

            mongo.SetAuthentication(new CommonInterfaces.ServerCredentials("historian", "secret", false), m_directory);
            creator.AddItems(bridges);

            var reloaded = new UAServerCreator("Test Archive Server", "opc.tcp://localhost:57891/opcexpertarchiveserver", m_directory, UAServerCreator.ServerType.Archive);
            Assert.True(reloaded.Initialize());
            var servers = reloaded.GetVirtualItems().Select(b => b.DestinationItem?.Server).ToList();
            var sqliteback = Assert.Single(servers.OfType<SQLiteArchiveServer>());
            var mongoback = Assert.Single(servers.OfType<MongoDBArchiveServer>());
            Assert.Equal((sqlite.Url, sqlite.DatabaseName, "History"), (sqliteback.Url, sqliteback.DatabaseName, sqliteback.TableName));
            Assert.Equal((mongo.Url, mongo.ServerInstance, "History"), (mongoback.Url, mongoback.ServerInstance, mongoback.TableName));
            Assert.Equal(((MongoDBArchiveServer.MongoDBArchiveServerOptions)mongo.Options).CredentialsLocation, ((MongoDBArchiveServer.MongoDBArchiveServerOptions)mongoback.Options).CredentialsLocation);
        }
    }
}
