using CommonInterfaces;
using Debugging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    /// <summary>
    /// An archive in a SQLite database file: the Items table (alias table: ID, Server ID, Path,
    /// Name and the last Value, Quality, TimeStamp, DataType of each item) and the history table
    /// (ID, Value, Quality, TimeStamp a row), the same tables the MySQL archive keeps.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class SQLiteArchiveServer : EServer, IXmlSerializable
    {
        [Serializable]
        [XmlRoot(ElementName = "ServerOptions")]
        public class SqlLiteArchiveServerOptions : ServerOptions
        {
            public string CredentialsLocation { get; set; }
        }

        private bool bRealTimeTable = false;
        private bool bHistoricalTable = true;
        private bool bAliasTable = true;
        private bool bHistoricalExcelFriendly = false;
        private bool bReplaceNullValues = false;
        private TimeChoice ItemTimeChoice = TimeChoice.Milliseconds;
        private bool ItemLocalChoice = false;
        private int ValueColumnSize = 100;

        [NonSerialized] private SQLiteConnection m_connection;
        [NonSerialized] private ServerCredentials Credentials;
        private readonly object m_lock = new object();

        /// <summary>The name the archive was set up under.</summary>
        public string ServerInstance { get; set; }

        /// <summary>The database file.</summary>
        public string DatabaseName { get; set; }

        /// <summary>The history table.</summary>
        public string TableName { get; set; } = "HistoricalData";

        /// <summary>A database the user made: no tables are created in it.</summary>
        public bool CustomDB { get; set; }

        public SQLiteArchiveServer() : base(null)
        {
            Options = new SqlLiteArchiveServerOptions();
        }

        public SQLiteArchiveServer(Resource parent, string serverInstance, string databaseFile, string tableName, bool customDB) : base(parent)
        {
            Options = new SqlLiteArchiveServerOptions();
            ServerInstance = serverInstance;
            DatabaseName = databaseFile;
            if (!string.IsNullOrEmpty(tableName))
                TableName = tableName;
            CustomDB = customDB;
            if (parent != null) DirectoryPath.AddRange(parent.DirectoryPath);
            SetIdentity();
        }

        /// <summary>Names, paths and the URL follow from the database file.</summary>
        private void SetIdentity()
        {
            UserFriendlyName = Path.GetFileNameWithoutExtension(DatabaseName ?? ServerInstance);
            GuiFriendlyName = UserFriendlyName;
            ProgID = ServerInstance;
            Url = "sqlite:///" + (DatabaseName ?? "").Replace('\\', '/');
            BrowsePath = (Computer != null ? Computer.BrowsePath : Environment.MachineName) + "\\" + UserFriendlyName;
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        #region Credentials
        /// <summary>The password of an encrypted database file; a SQLite file has no user names.</summary>
        public void SetAuthentication(string username, string password)
        {
            Credentials = string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password) ? new ServerCredentials() : new ServerCredentials(username, password, false);
        }

        /// <summary>Uses these credentials and saves them in the service directory for the archive service.</summary>
        public void SetAuthentication(ServerCredentials credentials, string serviceDirectory)
        {
            Credentials = credentials ?? new ServerCredentials();
            if (string.IsNullOrEmpty(serviceDirectory))
                return;
            string path = Path.Combine(serviceDirectory, ServerCredentials.GetFileName(UserFriendlyName, "sqlite"));
            File.WriteAllText(path, Credentials.SerializeToXml());
            if (Options is SqlLiteArchiveServerOptions options)
                options.CredentialsLocation = path;
        }

        private string GetConnectionString()
        {
            string location = (Options as SqlLiteArchiveServerOptions)?.CredentialsLocation;
            if (Credentials == null && !string.IsNullOrEmpty(location) && File.Exists(location) && ServerCredentials.TryParse(location, out ServerCredentials saved) && saved != null)
                Credentials = saved;
            var builder = new SQLiteConnectionStringBuilder { DataSource = DatabaseName };
            if (!string.IsNullOrEmpty(Credentials?.Password))
                builder.Password = Credentials.Password;
            return builder.ConnectionString;
        }
        #endregion

        #region Connection
        /// <summary>Opens (and creates) the database file and, unless it is the user's own, its tables.</summary>
        public override void Connect()
        {
            lock (m_lock)
            {
                try
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(DatabaseName));
                    Directory.CreateDirectory(folder);
                    m_connection?.Dispose();
                    m_connection = new SQLiteConnection(GetConnectionString());
                    m_connection.Open();
                    if (!CustomDB)
                        CreateTables();
                    Connected = true;
                    State = ServerState.Asynchronous;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("Could not open the SQLite archive " + DatabaseName + ": " + e.Message);
                    CheckException(e, false);
                    Connected = false;
                    State = ServerState.Disconnected;
                }
            }
        }

        private void CreateTables()
        {
            Execute("CREATE TABLE IF NOT EXISTS Items (ID TEXT NOT NULL PRIMARY KEY, \"Server ID\" TEXT NULL, Path TEXT NULL, Name TEXT NULL, Value TEXT NULL, Quality TEXT NULL, TimeStamp TEXT NULL, DataType TEXT NULL)");
            Execute("CREATE TABLE IF NOT EXISTS \"" + TableName.Replace("\"", "\"\"") + "\" (ID TEXT NOT NULL, Value TEXT NOT NULL, Quality TEXT NOT NULL, TimeStamp TEXT NOT NULL)");
        }

        private int Execute(string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = new SQLiteCommand(sql, m_connection))
            {
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }

        private static KeyValuePair<string, object> P(string name, object value) => new KeyValuePair<string, object>(name, value);

        public override void Disconnect()
        {
            lock (m_lock)
            {
                m_connection?.Dispose();
                m_connection = null;
                Connected = false;
                State = ServerState.Disconnected;
            }
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            if (rate < 0) rate = 0;
            return true;
        }
        #endregion

        #region Tables
        public void SetUpTableOptions(bool _RealTimeTable, bool _HistoricalTable, bool _AliasTable, bool _ExcelFriendlyHistorian, TimeChoice _ItemTimeChoice, bool _ItemLocalChoice, int _iValueColSize, bool _bReplaceNullValues)
        {
            bRealTimeTable = _RealTimeTable;
            bHistoricalTable = _HistoricalTable;
            bHistoricalExcelFriendly = _ExcelFriendlyHistorian;
            bAliasTable = _AliasTable;
            ItemTimeChoice = _ItemTimeChoice;
            ItemLocalChoice = _ItemLocalChoice;
            ValueColumnSize = _iValueColSize;
            bReplaceNullValues = _bReplaceNullValues;
        }

        /// <summary>The Items table: the row ID, then ID, Path, Name and Server ID of each row.</summary>
        public Dictionary<string, List<string>> ReturnAliasTable()
        {
            var aliastable = new Dictionary<string, List<string>>();
            if (m_connection == null || m_connection.State != ConnectionState.Open)
                return aliastable;
            lock (m_lock)
            {
                using (var command = new SQLiteCommand("SELECT ID, Path, Name, \"Server ID\" FROM Items", m_connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = Enumerable.Range(0, 4).Select(i => reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToList();
                        if (!aliastable.ContainsKey(row[0]))
                            aliastable.Add(row[0], row);
                    }
                }
            }
            return aliastable;
        }

        private string GetItemTime(DateTime time)
        {
            if (!ItemLocalChoice) time = time.ToUniversalTime();
            return time.ToString(ItemTimeChoice == TimeChoice.Milliseconds ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Items
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            foreach (var existing in Subscriptions.Values)
                if (existing.Name == sName && existing.UpdateRate == iUpdateRate)
                {
                    bExists = true;
                    return existing;
                }
            var subscription = new SQLSubscription(this, sName, iUpdateRate) { Enabled = active };
            Subscriptions.TryAdd(subscription.Name, subscription);
            return subscription;
        }

        public override List<Resource> Browse(Resource rLevel)
        {
            return Items.Values.Cast<Resource>().ToList();
        }

        /// <summary>
        /// Writes each value to the history table and keeps the item's last value in the Items table;
        /// returns the containers, those that could not be archived marked Bad.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            if (m_connection == null || m_connection.State != ConnectionState.Open)
                Connect();
            if (!Connected)
            {
                itemstowrite.ForEach(c => c.StatusCode = Opc.Ua.StatusCodes.BadServerNotConnected);
                return itemstowrite;
            }
            lock (m_lock)
            {
                using (var transaction = m_connection.BeginTransaction())
                {
                    foreach (ItemContainer container in itemstowrite)
                    {
                        try
                        {
                            if (container.Item == null)
                                continue;
                            string id = container.Item.Alias ?? container.Item.BrowsePath;
                            string value = Convert.ToString(container.Value ?? (bReplaceNullValues ? "" : null), CultureInfo.InvariantCulture) ?? "";
                            if (value.Length > ValueColumnSize) value = value.Substring(0, ValueColumnSize);
                            string quality = container.StatusCode.Code.ToString();
                            string time = GetItemTime(container.SourceTimeStamp);
                            if (bHistoricalTable)
                                Execute("INSERT INTO \"" + TableName.Replace("\"", "\"\"") + "\" (ID, Value, Quality, TimeStamp) VALUES (@id, @value, @quality, @time)",
                                    P("@id", id), P("@value", value), P("@quality", quality), P("@time", time));
                            if (bAliasTable || bRealTimeTable)
                                Execute("INSERT OR REPLACE INTO Items (ID, \"Server ID\", Path, Name, Value, Quality, TimeStamp, DataType) VALUES (@id, @server, @path, @name, @value, @quality, @time, @type)",
                                    P("@id", id), P("@server", container.Item.Server?.ProgID), P("@path", container.Item.BrowsePath), P("@name", container.Item.UserFriendlyName),
                                    P("@value", value), P("@quality", quality), P("@time", time), P("@type", container.Item.Properties.DataType?.ToString()));
                        }
                        catch (Exception e)
                        {
                            LogTrace.WriteError("Could not archive a value in " + DatabaseName + ": " + e.Message);
                            container.StatusCode = Opc.Ua.StatusCodes.Bad;
                        }
                    }
                    transaction.Commit();
                }
            }
            return itemstowrite;
        }

        /// <summary>The last archived value of each item (from the Items table).</summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            var result = new List<ItemContainer>();
            if (m_connection == null || m_connection.State != ConnectionState.Open)
                Connect();
            foreach (EItem item in lItems)
            {
                ItemContainer container = new ItemContainer(item, Opc.Ua.StatusCodes.Bad);
                if (Connected)
                {
                    lock (m_lock)
                    {
                        using (var command = new SQLiteCommand("SELECT Value, TimeStamp FROM Items WHERE ID = @id", m_connection))
                        {
                            command.Parameters.AddWithValue("@id", item.Alias ?? item.BrowsePath);
                            using (var reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    ItemProperties props = item.Properties;
                                    props.Value = reader.IsDBNull(0) ? null : reader.GetValue(0);
                                    props.SetQuality(192u);
                                    if (DateTime.TryParse(Convert.ToString(reader.GetValue(1)), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                                        props.SourceTimestamp = time;
                                    item.SetProperties(props);
                                    container = new ItemContainer(item, Opc.Ua.StatusCodes.Good);
                                }
                            }
                        }
                    }
                }
                result.Add(container);
            }
            return result;
        }
        #endregion

        #region XML
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Alias = reader.GetAttribute("Alias");
            ServerInstance = reader.GetAttribute("ServerInstance");
            DatabaseName = reader.GetAttribute("DatabaseName");
            if (!string.IsNullOrEmpty(reader.GetAttribute("TableName"))) TableName = reader.GetAttribute("TableName");
            ((SqlLiteArchiveServerOptions)Options).CredentialsLocation = reader.GetAttribute("CredentialsLocation");
            bool b;
            int i;
            if (bool.TryParse(reader.GetAttribute("CustomDB"), out b)) CustomDB = b;
            if (bool.TryParse(reader.GetAttribute("RealTimeTable"), out b)) bRealTimeTable = b;
            if (bool.TryParse(reader.GetAttribute("HistoricalTable"), out b)) bHistoricalTable = b;
            if (bool.TryParse(reader.GetAttribute("AliasTable"), out b)) bAliasTable = b;
            if (bool.TryParse(reader.GetAttribute("HistoricalExcelFriendly"), out b)) bHistoricalExcelFriendly = b;
            if (bool.TryParse(reader.GetAttribute("ReplaceNullValues"), out b)) bReplaceNullValues = b;
            if (bool.TryParse(reader.GetAttribute("ItemLocalChoice"), out b)) ItemLocalChoice = b;
            if (int.TryParse(reader.GetAttribute("ValueColumnSize"), out i)) ValueColumnSize = i;
            if (Enum.TryParse(reader.GetAttribute("ItemTimeChoice"), out TimeChoice choice)) ItemTimeChoice = choice;
            SetIdentity();

            // The archive's items follow as Item elements.
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Item")
            {
                EItem item = new XmlSerializer(typeof(SQLItem)).Deserialize(reader) as EItem;
                item.Server = this;
                item.Parent = this;
                item.DirectoryPath.AddRange(DirectoryPath);
                item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                if (!Items.ContainsKey(item.Alias))
                    Items.Add(item.Alias, item);
                reader.ReadStartElement();
            }
            HasItems = Items.Count > 0;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ServerInstance", ServerInstance);
            writer.WriteAttributeString("DatabaseName", DatabaseName);
            writer.WriteAttributeString("TableName", TableName);
            writer.WriteAttributeString("CredentialsLocation", (Options as SqlLiteArchiveServerOptions)?.CredentialsLocation);
            writer.WriteAttributeString("CustomDB", CustomDB.ToString());
            writer.WriteAttributeString("RealTimeTable", bRealTimeTable.ToString());
            writer.WriteAttributeString("HistoricalTable", bHistoricalTable.ToString());
            writer.WriteAttributeString("AliasTable", bAliasTable.ToString());
            writer.WriteAttributeString("HistoricalExcelFriendly", bHistoricalExcelFriendly.ToString());
            writer.WriteAttributeString("ReplaceNullValues", bReplaceNullValues.ToString());
            writer.WriteAttributeString("ItemTimeChoice", ItemTimeChoice.ToString());
            writer.WriteAttributeString("ItemLocalChoice", ItemLocalChoice.ToString());
            writer.WriteAttributeString("ValueColumnSize", ValueColumnSize.ToString());
            foreach (EItem item in Items.Values.Where(i => i is SQLItem))
                new XmlSerializer(typeof(SQLItem)).Serialize(writer, item);
        }
        #endregion
    }
}
