/*
 * Builds the archive side of the form. There is one archive-type server tab, backed by a CSV
 * store-and-forward archive, and it receives virtual items that forward source items to SQL
 * Server, MySQL, MongoDB, SQLite, Azure, MQTT or REST destinations. Every setup method gets the
 * archive tab from m_UAServers, or creates it through CreateForwardTab. It then wraps each input
 * item in a destination item, pairs the two with CreateVirtualItem, and hands the virtual items to
 * the tab. CreateForwardTab registers the tab and attaches its controls on the UI thread, so tab
 * creation can also start from a background task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonInterfaces.Modals;
using static CommonInterfaces.Utilities;
using Expert_Server_Configuration;
using ExpertModals;
using Resources;
using static Resources.DataTransferEngine;
using Resources.Extensions;


namespace OPCExpert
{
    public partial class MainForm : Form
    {
        #region Archive

        /// <summary>
        /// Connects to the chosen SQL Server and applies the table options. It turns every input
        /// item into a SQLItem paired with its source, then attaches the pairs to the archive tab,
        /// which it reuses if one exists or creates if none does. The tab is looked up only after
        /// the items are built, because the second SetAuthentication call needs the tab's service
        /// directory.
        /// </summary>
        private void SetUpSQlArchive(SQLArchive SQLModal, List<EItem> inputitems, CustomProgressBar pBar = null)
        {
            pBar?.SetLabel("Creating SQL archive...");
            // The final false argument is passed the same way by every SQL-style backend in this
            // file.
            var sqlarchive = new SQLArchiveServer(SQLModal.m_ChoosenSQLServer.Parent, SQLModal.m_ChoosenSQLServer.SQLServerName, SQLModal.m_ChoosenSQLServer.DatabaseName,
                SQLModal.m_ChoosenSQLServer.TableName, false);

            pBar?.SetLabel("Getting SQL credentials...");
            var credentials = SQLModal.m_ChoosenSQLServer.GetCredentials();
            // Authenticates with the address and password before Connect, because the alias table
            // read on the next lines needs a live connection.
            sqlarchive.SetAuthentication(credentials.Address, credentials.Password);
            sqlarchive.Connect();
            // The alias table is read before SetUpTableOptions runs, so it reflects what the
            // database already holds, not anything created by these options.
            Dictionary<string, List<string>> aliastable = sqlarchive.ReturnAliasTable();
            pBar?.SetLabel("Seting up SQL table options...");
            sqlarchive.SetUpTableOptions(SQLModal.m_ChoosenSQLServer.bRealTimeTable, SQLModal.m_ChoosenSQLServer.bHistoricalTable,
                SQLModal.m_ChoosenSQLServer.bAliasTable, SQLModal.m_ChoosenSQLServer.bHistoricalExcelFriendly, SQLModal.m_ChoosenSQLServer.ItemTimeChoice,
                SQLModal.m_ChoosenSQLServer.ItemLocalChoice, SQLModal.m_ChoosenSQLServer.ValueColumnSize, SQLModal.m_ChoosenSQLServer.bReplaceNullValues,
                SQLModal.m_ChoosenSQLServer.bTimeStampChoiceSource);

            var virtual_archive_items = new List<EVirtualItem>();
            var itemcount = 0;
            foreach (var item in inputitems)
            {
                // itemcount++ is a post-increment, so the label counts from zero: with 3 items it
                // shows "0 of 3", "1 of 3", "2 of 3". The other loops use i + 1 and show 1 to 3.
                pBar?.SetLabel($"Creating SQL items ({itemcount++} of {inputitems.Count})");
                // The browse path joins the source computer's browse path, the server ProgID and
                // the item identifier with dots. For example, "Plant.Server1" + "." + "Tag7" gives
                // "Plant.Server1.Tag7".
                var itemBrowsePath = item.Server.Computer.BrowsePath + "." + item.Server.ProgID + "." + item.GetItemIdentifier();
                // Every item gets the same grouped query over the database's Items table, so they
                // can be read together. The empty settings object is filled by UpdateSettings just
                // after.
                var opcitem = new SQLItem(sqlarchive, item.GetOriginalName, itemBrowsePath, sqlarchive.TableName, item.Properties)
                {
                    Query = "select ID, Value, TimeStamp, Quality, DataType from " + SQLModal.m_ChoosenSQLServer.DatabaseName + ".dbo.Items",
                    GroupQuery = true,
                    Settings = new SQLItem.SQLItemSettings()
                };
                opcitem.UpdateSettings(SQLModal.ItemSettings);
                // Here the archive's Items container is keyed by GetItemIdentifier.
                // SetUpSQLArchiveNEW keys the same container by BrowsePath instead.
                sqlarchive.Items.Add(opcitem.GetItemIdentifier(), opcitem);
                var virtual_item = CreateVirtualItem(item, opcitem);
                virtual_archive_items.Add(virtual_item);
            }

            //Check if an archive server already exists
            var archivetab = CheckIfServerSetupExists(UAServerCreator.ServerType.Archive);

            // CheckIfServerSetupExists yields null when no archive tab exists yet. Only in that
            // case is a new archive control built.
            if (archivetab == null)
            {
                pBar?.SetLabel("Creating archive control...");
                archivetab = CreateArchiveControl();
            }

            pBar?.SetLabel("Setting SQL credentials...");
            // This overload takes the whole credentials object plus the tab's service directory.
            // It can therefore run only once the tab is known.
            sqlarchive.SetAuthentication(SQLModal.m_ChoosenSQLServer.GetCredentials(), archivetab.ServerCreator.ServiceDirectory);

            // The user is asked how to handle existing aliases only when the database already has
            // alias entries. With an empty table the items are added as built.
            if (aliastable.Count > 0)
            {
                PromptForArchiveOption(aliastable, virtual_archive_items, archivetab.ServerCreator, sqlarchive);
            }

            pBar?.SetLabel("Adding SQL items to srchive server...");
            // The items are added by server type, not through archivetab directly, so they land on
            // whichever archive tab is registered.
            AddItemsToServerTab(UAServerCreator.ServerType.Archive, virtual_archive_items);

            // Buffering is switched on before the options are pushed. The first UpdateOptions
            // applies the virtual server's options and the second applies the SQL archive's.
            pBar?.SetLabel("Updating SQL archive options...");
            ((archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).Buffer.Enabled) = true;
            archivetab.UpdateOptions(archivetab.ServerCreator.VirtualServer);
            archivetab.UpdateOptions(sqlarchive);
        }

        /// <summary>
        /// Returns the first archive-type tab in m_UAServers if one exists, and then csv_modal and
        /// items are not used. Otherwise it builds a CSV archive and a forward tab around it and
        /// saves the tab's options to file.
        /// </summary>
        private ServerTab CreateArchiveServerTab(ServerInfo server_information, List<EItem> items, CSVArchive csv_modal)
        {
            var CSV_tab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);

            if (CSV_tab == null)
            {
                // With no dialog supplied, a default one is built: the file name is "History" and
                // the items are the ones being archived. DisplayExample is called so the dialog's
                // derived state is filled before it is used.
                if (csv_modal == null)
                {
                    csv_modal = new CSVArchive();
                    csv_modal.CSVFilename = "History";
                    csv_modal.Items = items;
                    csv_modal.DisplayExample();
                }

                // The false argument is the same one SetUpSQLArchiveNEW passes when it builds its
                // CSV archive.
                var item = CreateCsvArchiveNEW(csv_modal, false);

                CSV_tab = CreateForwardTab(item);

                // Links the new CSV archive to the tab that was just created for it, so later
                // archive setups find a fully wired tab.
                SetCsvArchiveServerArchiveTab(item, CSV_tab);

                // The options are written to file right away, so the new tab's configuration
                // exists on disk before any items are added.
                CSV_tab.SaveServerOptionsToFile();
            }

            return CSV_tab;
        }

        /// <summary>
        /// Runs CreateArchiveServerTab on a thread-pool task. That works because CreateForwardTab
        /// marshals all control changes through Invoke. If the task yields null, the tab is built
        /// once more on the calling thread.
        /// </summary>
        private async Task<ServerTab> CreateArchiveServerTabAsync(ServerInfo server_information, List<EItem> items, CSVArchive csv_modal)
        {
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            var E_task = Task.Factory.StartNew(() => CreateArchiveServerTab(server_information, items, csv_modal));

            var the_tab = await E_task;

            if (the_tab == null || the_tab == null)
            {
                the_tab = CreateArchiveServerTab(server_information, items, csv_modal);
            }

            return the_tab;
        }

        /// <summary>
        /// Gets the shared archive tab first and creates an AzureServer for the chosen ProgID. It
        /// then creates one AzureItem per input item, pairs each with its source, and adds the
        /// virtual items to the tab.
        /// </summary>
        private ServerTab SetupAzureArchiveStoreAndForward(ServerInfo serverinfo, List<EItem> inputitems, CSVArchive csv_modal = null,
            CustomProgressBar pBar = null)
        {
            var virtual_archive_items = new List<EVirtualItem>();
            // The true argument is the same one the MQTT and REST setups pass when they look up
            // the destination computer.
            var archive_computer = FindProperComputer(serverinfo.ProgID, true);

            pBar?.SetLabel("Creating archive tab...");
            var archive_tab = CreateArchiveServerTab(serverinfo, inputitems, csv_modal);

            var archive_server = new AzureServer(archive_computer, serverinfo.ProgID, serverinfo.NewOptions);

            for (var i = 0; i < inputitems.Count; i++)
            {
                pBar?.SetLabel($"Creating Azure items ({i + 1} of {inputitems.Count})");
                var single_item = inputitems[i];
                var BrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                var item_properties = new ItemProperties
                {
                    DataType = single_item.Properties.DataType,
                    UseStatusCode = single_item.Properties.UseStatusCode
                };

                // The alias falls back to UserFriendlyName when the source item has no alias. For
                // example, Alias null and UserFriendlyName "Pump1" give "Pump1".
                var mqtt_item = new AzureItem(archive_server, BrowsePath, item_properties) {Alias = single_item.Alias ?? single_item.UserFriendlyName};
                var virtualItem = CreateVirtualItem(inputitems[i], mqtt_item);
                virtual_archive_items.Add(virtualItem);
                // The Azure items are keyed by their browse path while the loop runs. The
                // container is emptied after the loop, so only the virtual items created here
                // carry them on.
                archive_server.Items.Add(mqtt_item.BrowsePath, mqtt_item);
            }

            //Clear the OPCITEMS container
            archive_server.Items.Clear();

            pBar?.SetLabel("Adding Azure items to archive tab...");
            // The virtual items go to the tab returned earlier, which may be an archive tab that
            // existed before this call.
            archive_tab.AddItems(virtual_archive_items);

            return archive_tab;
        }

        /// <summary>
        /// Same flow as the Azure setup, but with an MqttServerPublisher. Each MqttItem also
        /// receives the source EItem itself, not just its browse path and properties.
        /// </summary>
        private ServerTab SetupMqttArchiveStoreAndForward(ServerInfo serverinfo, List<EItem> inputitems, CSVArchive csv_modal = null,
            CustomProgressBar pBar = null)
        {
            var virtual_archive_items = new List<EVirtualItem>();
            var archive_computer = FindProperComputer(serverinfo.ProgID, true);
            
            pBar?.SetLabel("Creating archive tab...");
            var archive_tab = CreateArchiveServerTab(serverinfo, inputitems, csv_modal);

            var archive_server = new MqttServerPublisher(archive_computer, serverinfo.ProgID, serverinfo.NewOptions);
            
            for (var i = 0; i < inputitems.Count; i++)
            {
                pBar?.SetLabel($"Creating MQTT items ({i + 1} of {inputitems.Count})");
                var item = inputitems[i];
                var itemBrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                // Only the data type and the status-code flag are copied into fresh properties.
                // All other properties of the source item are not carried over.
                var mqtt_item = new MqttItem(archive_server, itemBrowsePath, new ItemProperties
                {
                    DataType = item.Properties.DataType,
                    UseStatusCode = item.Properties.UseStatusCode
                }, item) {Alias = item.Alias == null ? item.UserFriendlyName : item.Alias};
   
                var virtualItem = CreateVirtualItem(inputitems[i], mqtt_item);
                virtual_archive_items.Add(virtualItem);
                archive_server.Items.Add(mqtt_item.BrowsePath, mqtt_item);
            }

            //Clear the OPCITEMS container
            archive_server.Items.Clear();

            pBar?.SetLabel("Adding MQTT items to archive tab...");
            archive_tab.AddItems(virtual_archive_items);

            return archive_tab;
        }

        /// <summary>
        /// Same flow as the Azure and MQTT setups, with a RestApiServer as the destination.
        /// </summary>
        private ServerTab SetupRestApiArchiveStoreAndForward(ServerInfo serverinfo, List<EItem> inputitems, CSVArchive csv_modal = null,
            CustomProgressBar pBar = null)
        {
            var virtual_archive_items = new List<EVirtualItem>();

            var archive_computer = FindProperComputer(serverinfo.ProgID, true);

            pBar?.SetLabel("Creating archive tab...");
            var archive_tab = CreateArchiveServerTab(serverinfo, inputitems, csv_modal);

            var archive_server = new RestApiServer(archive_computer, serverinfo.ProgID, serverinfo.NewOptions);

            //Add each item to respective opc server 
            for (var i = 0; i < inputitems.Count; i++)
            {
                pBar?.SetLabel($"Creating Rest API items ({i + 1} of {inputitems.Count})");
                var item = inputitems[i];
                var BrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                // Unlike the Azure and MQTT setups, this one also copies UserFriendlyName into the
                // item's Description.
                var item_properties = new ItemProperties
                {
                    DataType = item.Properties.DataType,
                    UseStatusCode = item.Properties.UseStatusCode,
                    Description   = item.UserFriendlyName
                };

                var rest_item = new RestApiItem(archive_server, BrowsePath, item_properties) {Alias = item.Alias ?? item.UserFriendlyName};
                var virtualItem = CreateVirtualItem(inputitems[i], rest_item);
                virtual_archive_items.Add(virtualItem);
                archive_server.Items.Add(rest_item.BrowsePath, rest_item);
            }

            //Clear the OPCITEMS container
            archive_server.Items.Clear();

            pBar?.SetLabel("Adding Rest API items to archive tab...");
            archive_tab.AddItems(virtual_archive_items);
            return archive_tab;
        }

        /// <summary>
        /// Makes sure an archive tab exists, reusing the modal's CSV dialog when there is one. It
        /// then branches on sSQLTYPE to build items for SQL Server, MySQL, MongoDB or SQLite, adds
        /// the virtual items to the tab, and optionally enables sample values. Any other type
        /// throws NotSupportedException, but only after the tab may already have been created and
        /// saved.
        /// </summary>
        private ServerTab SetUpSQLArchiveNEW(SQLArchive SQLModal, List<EItem> inputitems, CustomProgressBar pBar = null)
        {
            var virtual_archive_items = new List<EVirtualItem>();
            var archivetab = m_UAServers.Keys.ToList().FirstOrDefault(serv => serv.ServerCreator.UAServerType == UAServerCreator.ServerType.Archive);

            if (archivetab == null)
            {
                var csv_modal = new CSVArchive();
                // A dialog already filled in by the user takes precedence. The default "History"
                // dialog is built only when the modal carries none.
                if (SQLModal.CSVSArchiveDialog != null)
                    csv_modal = SQLModal.CSVSArchiveDialog;
                else
                {
                    csv_modal.CSVFilename = "History";
                    csv_modal.Items = inputitems;
                    csv_modal.DisplayExample();
                }

                pBar?.SetLabel("Create CSV archive...");
                var csv_archive = CreateCsvArchiveNEW(csv_modal, false);

                pBar?.SetLabel("Create CSV archive tab...");
                archivetab = CreateForwardTab(csv_archive);

                SetCsvArchiveServerArchiveTab(csv_archive, archivetab);

                pBar?.SetLabel("Saving CSV archive to file...");
                archivetab.SaveServerOptionsToFile();
                
            }

            // All four branches follow the same order: construct, authenticate, connect, set table
            // options, build items, authenticate against the service directory, then empty the
            // item container. This branch passes one more table option, bTimeStampChoiceSource,
            // than the other three.
            if (SQLModal.sSQLTYPE == SQLArchive.SQLTYPE.MSSQL)
            {
                var sqlarchive = new SQLArchiveServer(SQLModal.m_ChoosenSQLServer.Parent, SQLModal.m_ChoosenSQLServer.SQLServerName, SQLModal.m_ChoosenSQLServer.DatabaseName,
                    SQLModal.m_ChoosenSQLServer.TableName, false);

                pBar?.SetLabel("Getting MSSQL credentials...");
                var credentialsMSSQL = SQLModal.m_ChoosenSQLServer.GetCredentials();
                // Authenticating with the address and password must happen before Connect in every
                // branch.
                sqlarchive.SetAuthentication(credentialsMSSQL.Address, credentialsMSSQL.Password);
                sqlarchive.Connect();
                pBar?.SetLabel("Seting up MSSQL table options...");
                sqlarchive.SetUpTableOptions(SQLModal.m_ChoosenSQLServer.bRealTimeTable, SQLModal.m_ChoosenSQLServer.bHistoricalTable,
                    SQLModal.m_ChoosenSQLServer.bAliasTable, SQLModal.m_ChoosenSQLServer.bHistoricalExcelFriendly, SQLModal.m_ChoosenSQLServer.ItemTimeChoice,
                    SQLModal.m_ChoosenSQLServer.ItemLocalChoice, SQLModal.m_ChoosenSQLServer.ValueColumnSize, SQLModal.m_ChoosenSQLServer.bReplaceNullValues,
                    SQLModal.m_ChoosenSQLServer.bTimeStampChoiceSource);
                for (var i = 0; i < inputitems.Count; i++)
                {
                    pBar?.SetLabel($"Creating MSSQL items ({i + 1} of {inputitems.Count})");
                    var itemBrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                    var opcitemMSSQL = new SQLItem(sqlarchive, inputitems[i].GetOriginalName, itemBrowsePath, sqlarchive.TableName, inputitems[i].Properties)
                    {
                        Query = "select ID, Value, TimeStamp, Quality, DataType from " + SQLModal.m_ChoosenSQLServer.DatabaseName + ".dbo.Items",
                        GroupQuery = true,
                        Settings = new SQLItem.SQLItemSettings()
                    };
                    opcitemMSSQL.UpdateSettings(SQLModal.ItemSettings);
                    var virtualItemMSSQL = CreateVirtualItem(inputitems[i], opcitemMSSQL);
                    virtual_archive_items.Add(virtualItemMSSQL);
                    // Items are keyed by BrowsePath. Two input items with the same computer path,
                    // ProgID and identifier would therefore produce the same key.
                    sqlarchive.Items.Add(opcitemMSSQL.BrowsePath, opcitemMSSQL);
                }

                pBar?.SetLabel("Setting MSSQL credentials...");
                // The credentials are applied against the archive tab's service directory, which
                // is why the tab is resolved before the branch.
                sqlarchive.SetAuthentication(SQLModal.m_ChoosenSQLServer.GetCredentials(), archivetab.ServerCreator.ServiceDirectory);
                
                // The SQL Server archive empties its items and disconnects once the virtual items
                // hold the created SQLItems.
                sqlarchive.Items.Clear();
                sqlarchive.Disconnect();
            }
            else if (SQLModal.sSQLTYPE == SQLArchive.SQLTYPE.MySQL)
            {
                // The MySQL server also takes the port from the chosen server settings.
                var sqlarchive = new MYSQLArchiveServer(SQLModal.m_ChoosenMYSQLServer.Parent, SQLModal.m_ChoosenMYSQLServer.SQLServerName, SQLModal.m_ChoosenMYSQLServer.DatabaseName,
                    SQLModal.m_ChoosenMYSQLServer.TableName, false, SQLModal.m_ChoosenMYSQLServer.sPort);

                pBar?.SetLabel("Getting MySQL credentials...");
                var credentialsMySQL = SQLModal.m_ChoosenMYSQLServer.GetCredentials();
                sqlarchive.SetAuthentication(credentialsMySQL.Address, credentialsMySQL.Password);
                sqlarchive.Connect();
                
                var aliastable = sqlarchive.ReturnAliasTable();

                pBar?.SetLabel("Seting up MySQL table options...");
                sqlarchive.SetUpTableOptions(SQLModal.m_ChoosenMYSQLServer.bRealTimeTable, SQLModal.m_ChoosenMYSQLServer.bHistoricalTable,
                    SQLModal.m_ChoosenMYSQLServer.bAliasTable, SQLModal.m_ChoosenMYSQLServer.bHistoricalExcelFriendly, SQLModal.m_ChoosenMYSQLServer.ItemTimeChoice,
                    SQLModal.m_ChoosenMYSQLServer.ItemLocalChoice, SQLModal.m_ChoosenMYSQLServer.ValueColumnSize, SQLModal.m_ChoosenMYSQLServer.bReplaceNullValues);

                for (var i = 0; i < inputitems.Count; i++)
                {
                    pBar?.SetLabel($"Creating MySQL items ({i + 1} of {inputitems.Count})");
                    var itemBrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                    var opcitemMSSQL = new SQLItem(sqlarchive, inputitems[i].GetOriginalName, itemBrowsePath, sqlarchive.TableName, inputitems[i].Properties)
                    {
                        Query = "select ID, Value, TimeStamp, Quality, DataType from " + SQLModal.m_ChoosenMYSQLServer.DatabaseName + ".dbo.Items",
                        GroupQuery = true,
                        Settings = new SQLItem.SQLItemSettings()
                    };
                    opcitemMSSQL.UpdateSettings(SQLModal.ItemSettings);
                    var virtualItemMSSQL = CreateVirtualItem(inputitems[i], opcitemMSSQL);
                    virtual_archive_items.Add(virtualItemMSSQL);
                    sqlarchive.Items.Add(opcitemMSSQL.BrowsePath, opcitemMSSQL);
                }

                pBar?.SetLabel("Setting MYSQL credentials...");
                sqlarchive.SetAuthentication(SQLModal.m_ChoosenMYSQLServer.GetCredentials(), archivetab.ServerCreator.ServiceDirectory);

                sqlarchive.Items.Clear();
            }
            else if (SQLModal.sSQLTYPE == SQLArchive.SQLTYPE.MongoDB)
            {
                // The MongoDB archive is built through the same SQLItem path as the relational
                // backends, using the MongoDB server's database and table names.
                var sqlarchive = new MongoDBArchiveServer(SQLModal.m_ChoosenMongoDBServer.Parent, SQLModal.m_ChoosenMongoDBServer.SQLServerName, SQLModal.m_ChoosenMongoDBServer.DatabaseName,
                    SQLModal.m_ChoosenMongoDBServer.TableName, false);

                pBar?.SetLabel("Getting MongoDB credentials...");
                var credentialsMongoDB = SQLModal.m_ChoosenMongoDBServer.GetCredentials();
                sqlarchive.SetAuthentication(credentialsMongoDB.Address, credentialsMongoDB.Password);
                sqlarchive.Connect();
                
                var aliastable = sqlarchive.ReturnAliasTable();

                pBar?.SetLabel("Seting up MongoDB table options...");
                sqlarchive.SetUpTableOptions(SQLModal.m_ChoosenMongoDBServer.bRealTimeTable, SQLModal.m_ChoosenMongoDBServer.bHistoricalTable,
                    SQLModal.m_ChoosenMongoDBServer.bAliasTable, SQLModal.m_ChoosenMongoDBServer.bHistoricalExcelFriendly,
                    SQLModal.m_ChoosenMongoDBServer.ItemTimeChoice, SQLModal.m_ChoosenMongoDBServer.ItemLocalChoice, SQLModal.m_ChoosenMongoDBServer.ValueColumnSize,
                    SQLModal.m_ChoosenMongoDBServer.bReplaceNullValues);
                for (var i = 0; i < inputitems.Count; i++)
                {
                    pBar?.SetLabel($"Creating MongoDB items ({i + 1} of {inputitems.Count})");
                    var itemBrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                    var opcitemMSSQL = new SQLItem(sqlarchive, inputitems[i].GetOriginalName, itemBrowsePath, sqlarchive.TableName, inputitems[i].Properties)
                    {
                        Query = "select ID, Value, TimeStamp, Quality, DataType from " + SQLModal.m_ChoosenMongoDBServer.DatabaseName + ".dbo.Items",
                        GroupQuery = true,
                        Settings = new SQLItem.SQLItemSettings()
                    };
                    opcitemMSSQL.UpdateSettings(SQLModal.ItemSettings);
                    var virtualItemMSSQL = CreateVirtualItem(inputitems[i], opcitemMSSQL);
                    virtual_archive_items.Add(virtualItemMSSQL);
                    sqlarchive.Items.Add(opcitemMSSQL.BrowsePath, opcitemMSSQL);
                }

                pBar?.SetLabel("Setting MongoDB credentials...");
                sqlarchive.SetAuthentication(SQLModal.m_ChoosenMongoDBServer.GetCredentials(), archivetab.ServerCreator.ServiceDirectory);

                sqlarchive.Items.Clear();
            }
            else if (SQLModal.sSQLTYPE == SQLArchive.SQLTYPE.SQLITE)
            {
                // For SQLite the file information takes the place of a database name in the
                // constructor.
                var sqlarchive = new SQLiteArchiveServer(SQLModal.m_ChoosenSQLiteServer.Parent, SQLModal.m_ChoosenSQLiteServer.SQLServerName,
                    SQLModal.m_ChoosenSQLiteServer.sFileInformation, SQLModal.m_ChoosenSQLiteServer.TableName, false);

                pBar?.SetLabel("Getting SQLITE credentials...");
                var credentialsSQLITE = SQLModal.m_ChoosenSQLiteServer.GetCredentials();
                sqlarchive.SetAuthentication(credentialsSQLITE.Address, credentialsSQLITE.Password);
                sqlarchive.Connect();
                
                var aliastable = sqlarchive.ReturnAliasTable();

                pBar?.SetLabel("Seting up SQLITE table options...");
                sqlarchive.SetUpTableOptions(SQLModal.m_ChoosenSQLiteServer.bRealTimeTable, SQLModal.m_ChoosenSQLiteServer.bHistoricalTable,
                    SQLModal.m_ChoosenSQLiteServer.bAliasTable, SQLModal.m_ChoosenSQLiteServer.bHistoricalExcelFriendly, SQLModal.m_ChoosenSQLiteServer.ItemTimeChoice,
                    SQLModal.m_ChoosenSQLiteServer.ItemLocalChoice, SQLModal.m_ChoosenSQLiteServer.ValueColumnSize, SQLModal.m_ChoosenSQLiteServer.bReplaceNullValues);
                for (var i = 0; i < inputitems.Count; i++)
                {
                    pBar?.SetLabel($"Creating SQLITE items ({i + 1} of {inputitems.Count})");
                    var itemBrowsePath = inputitems[i].Server.Computer.BrowsePath + "." + inputitems[i].Server.ProgID + "." + inputitems[i].GetItemIdentifier();
                    var opcitemMSSQL = new SQLItem(sqlarchive, inputitems[i].GetOriginalName, itemBrowsePath, sqlarchive.TableName, inputitems[i].Properties)
                    {
                        Query = "select ID, Value, TimeStamp, Quality, DataType from " + SQLModal.m_ChoosenSQLiteServer.DatabaseName + ".dbo.Items",
                        GroupQuery = true,
                        Settings = new SQLItem.SQLItemSettings()
                    };
                    opcitemMSSQL.UpdateSettings(SQLModal.ItemSettings);

                    // In this branch the item is added to the archive's container before its
                    // virtual item is created. The other branches create the virtual item first.
                    sqlarchive.Items.Add(opcitemMSSQL.BrowsePath, opcitemMSSQL);
                    var virtualItemMSSQL = CreateVirtualItem(inputitems[i], opcitemMSSQL);
                    virtual_archive_items.Add(virtualItemMSSQL);
                }

                pBar?.SetLabel("Setting SQLITE credentials...");
                sqlarchive.SetAuthentication(SQLModal.m_ChoosenSQLiteServer.GetCredentials(), archivetab.ServerCreator.ServiceDirectory);

                sqlarchive.Items.Clear();
            }
            else throw new NotSupportedException();

            // The virtual items from whichever branch ran are added to the tab in one call.
            pBar?.SetLabel("Adding SQL items to archive tab...");
            archivetab.AddItems(virtual_archive_items);

            // Only when the modal's null-values flag is set does this enable SampleValues on the
            // virtual server options and write them to file. Otherwise the saved options are left
            // as they are.
            if (SQLModal.bNullValues)
            {
                var optionsconfig = archivetab.GetVirtualServerOptionsFromFile();
                (archivetab.ServerCreator.VirtualServer.Options as VirtualServerOptions).SampleValues = SQLModal.bNullValues;
                archivetab.SaveServerOptionsToFile();
            }

            return archivetab;
        }

        /// <summary>
        /// Builds an archive-type UA server creator for a fixed ProgID and local endpoint, and
        /// points the CSV archive's file into the server's service directory. It wraps both in a
        /// forward tab with a list view and registers the pair in m_UAServers. The returned tab is
        /// the one the archive lookups in this file find afterwards.
        /// </summary>
        private ServerTab CreateForwardTab(CSVSArchiveServer csvarchiveserver)
        {
            var ServerProgID = "OPC Expert Archive Server";
            var url = new UriBuilder("opc.tcp", Environment.MachineName, 57890, "/opcexpertarchiveserver");
            var executablePath = "OPC Expert Archive Server";

            var server = new UAServerCreator(ServerProgID, url.ToString(), executablePath, UAServerCreator.ServerType.Archive);
            // The tab starts the host itself: the host and the plug-in are written where it looks for them.
            CheckForFileExtraction(server);
            // The CSV file is named after the archive's UserFriendlyName inside the server's
            // service directory. For example, "History" under that directory becomes its
            // Path.Combine of the two.
            csvarchiveserver.UpdateFilePath(Path.Combine(server.ServiceDirectory, csvarchiveserver.UserFriendlyName));
            var newarchivetab = new UAForwardTab.UAForwardTab(server, csvarchiveserver);
            // Property changes on the tab are routed to the form's shared server-tab handler.
            newarchivetab.TabPropertyUpdate += UAServerTab_PropertyChanged;
            
            var uawindow = new VelraVo.VelraVo();

            // The tab is registered before its controls are attached. The archive-type lookups
            // therefore see it as soon as this method has added it.
            m_UAServers.Add(newarchivetab, uawindow);
            uawindow.Dock = DockStyle.Fill;

            // Control.Invoke runs the delegate on the UI thread and blocks until it finishes. The
            // tab page is therefore shown and selected before the method returns, even when it was
            // called from a background task.
            spMainContainer.Invoke(new MethodInvoker(() =>
            {
                spMainContainer.Panel2.Controls.Add(uawindow);
                uawindow.ListView.SmallImageList = imIcons;
                uawindow.AddDataSource(newarchivetab);
                uawindow.BringToFront();
                // The managers are initialised after the list view has received the tab as its
                // data source and before the tab page is added and selected.
                newarchivetab.InitializeManagers();
                tabcrtl_ListviewTabs.TabPages.Add(newarchivetab.TabPage);
                tabcrtl_ListviewTabs.SelectTab(newarchivetab.TabPage);
            }));

            return newarchivetab;
        }

        #endregion
    }
}
