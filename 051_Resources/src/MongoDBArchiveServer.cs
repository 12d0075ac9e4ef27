using CommonInterfaces;
using Debugging;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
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
    /// An archive in a MongoDB database: the Items collection (alias table: ID as _id, Server ID,
    /// Path, Name and the last Value, Quality, TimeStamp, DataType of each item) and the history
    /// collection (ID, Value, Quality, TimeStamp a document), the tables the SQL archives keep.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class MongoDBArchiveServer : EServer, IXmlSerializable
    {
        [Serializable]
        [XmlRoot(ElementName = "ServerOptions")]
        public class MongoDBArchiveServerOptions : ServerOptions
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

        [NonSerialized] private IMongoDatabase m_database;
        [NonSerialized] private ServerCredentials Credentials;

        /// <summary>The MongoDB server: host or host:port.</summary>
        public string ServerInstance { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>The history collection.</summary>
        public string TableName { get; set; } = "HistoricalData";

        /// <summary>A database the user made: no collections are created in it.</summary>
        public bool CustomDB { get; set; }

        public MongoDBArchiveServer() : base(null)
        {
            Options = new MongoDBArchiveServerOptions();
        }

        public MongoDBArchiveServer(Resource parent, string serverInstance, string databaseName, string tableName, bool customDB) : base(parent)
        {
            Options = new MongoDBArchiveServerOptions();
            ServerInstance = serverInstance;
            DatabaseName = databaseName;
            if (!string.IsNullOrEmpty(tableName))
                TableName = tableName;
            CustomDB = customDB;
            if (parent != null) DirectoryPath.AddRange(parent.DirectoryPath);
            SetIdentity();
        }

        /// <summary>Names, paths and the URL follow from the server and the database.</summary>
        private void SetIdentity()
        {
            UserFriendlyName = DatabaseName;
            GuiFriendlyName = DatabaseName;
            ProgID = ServerInstance;
            Url = "mongodb://" + GetHost() + ":" + GetPort() + "/" + Uri.EscapeDataString(DatabaseName ?? "");
            BrowsePath = (Computer != null ? Computer.BrowsePath : GetHost()) + "\\" + DatabaseName;
            DirectoryPath.Add(new BrowseObject(GetType(), DatabaseName));
        }

        private string GetHost()
        {
            string host = (ServerInstance ?? "").Split(':', ',')[0].Trim();
            return host == "" || host == "." ? "localhost" : host;
        }

        private int GetPort()
        {
            string[] parts = (ServerInstance ?? "").Split(':', ',');
            return parts.Length > 1 && int.TryParse(parts[1], out int port) ? port : 27017;
        }

        #region Credentials
        public void SetAuthentication(string username, string password)
        {
            Credentials = string.IsNullOrEmpty(username) ? new ServerCredentials() : new ServerCredentials(username, password, false);
        }

        /// <summary>Uses these credentials and saves them in the service directory for the archive service.</summary>
        public void SetAuthentication(ServerCredentials credentials, string serviceDirectory)
        {
            Credentials = credentials ?? new ServerCredentials();
            if (string.IsNullOrEmpty(serviceDirectory))
                return;
            string path = Path.Combine(serviceDirectory, ServerCredentials.GetFileName(GetHost(), GetPort().ToString()));
            File.WriteAllText(path, Credentials.SerializeToXml());
            if (Options is MongoDBArchiveServerOptions options)
                options.CredentialsLocation = path;
        }
        #endregion

        #region Connection
        /// <summary>Connects, checks the server answers, and unless it is the user's own database creates its collections.</summary>
        public override void Connect()
        {
            string location = (Options as MongoDBArchiveServerOptions)?.CredentialsLocation;
            if (Credentials == null && !string.IsNullOrEmpty(location) && File.Exists(location) && ServerCredentials.TryParse(location, out ServerCredentials saved) && saved != null)
                Credentials = saved;
            try
            {
                var settings = new MongoClientSettings
                {
                    Server = new MongoServerAddress(GetHost(), GetPort()),
                    ServerSelectionTimeout = TimeSpan.FromSeconds(10),
                };
                if (Credentials != null && Credentials.HasUsernamePassword())
                    settings.Credential = MongoCredential.CreateCredential("admin", Credentials.Address, Credentials.Password);
                m_database = new MongoClient(settings).GetDatabase(DatabaseName);
                m_database.RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                if (!CustomDB)
                {
                    var existing = m_database.ListCollectionNames().ToList();
                    foreach (string name in new[] { "Items", TableName }.Where(n => !existing.Contains(n)))
                        m_database.CreateCollection(name);
                }
                Connected = true;
                State = ServerState.Asynchronous;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Could not connect to the MongoDB archive " + Url + ": " + e.Message);
                CheckException(e, false);
                m_database = null;
                Connected = false;
                State = ServerState.Disconnected;
            }
        }

        public override void Disconnect()
        {
            m_database = null;
            Connected = false;
            State = ServerState.Disconnected;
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

        /// <summary>The Items collection: the ID, then ID, Path, Name and Server ID of each item.</summary>
        public Dictionary<string, List<string>> ReturnAliasTable()
        {
            var aliastable = new Dictionary<string, List<string>>();
            if (m_database == null)
                return aliastable;
            foreach (BsonDocument document in m_database.GetCollection<BsonDocument>("Items").Find(new BsonDocument()).ToList())
            {
                var row = new[] { "_id", "Path", "Name", "Server ID" }.Select(f => document.Contains(f) && !document[f].IsBsonNull ? document[f].ToString() : "").ToList();
                if (!aliastable.ContainsKey(row[0]))
                    aliastable.Add(row[0], row);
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
        /// Adds each value to the history collection and keeps the item's last value in the Items
        /// collection; returns the containers, those that could not be archived marked Bad.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            if (m_database == null)
                Connect();
            if (m_database == null)
            {
                itemstowrite.ForEach(c => c.StatusCode = Opc.Ua.StatusCodes.BadServerNotConnected);
                return itemstowrite;
            }
            var history = new List<BsonDocument>();
            var items = m_database.GetCollection<BsonDocument>("Items");
            foreach (ItemContainer container in itemstowrite.Where(c => c.Item != null))
            {
                try
                {
                    string id = container.Item.Alias ?? container.Item.BrowsePath;
                    string value = Convert.ToString(container.Value ?? (bReplaceNullValues ? "" : null), CultureInfo.InvariantCulture) ?? "";
                    if (value.Length > ValueColumnSize) value = value.Substring(0, ValueColumnSize);
                    string quality = container.StatusCode.Code.ToString();
                    string time = GetItemTime(container.SourceTimeStamp);
                    if (bHistoricalTable)
                        history.Add(new BsonDocument { { "ID", id }, { "Value", value }, { "Quality", quality }, { "TimeStamp", time } });
                    if (bAliasTable || bRealTimeTable)
                        items.ReplaceOne(new BsonDocument("_id", id), new BsonDocument
                        {
                            { "_id", id }, { "Server ID", container.Item.Server?.ProgID ?? "" }, { "Path", container.Item.BrowsePath ?? "" },
                            { "Name", container.Item.UserFriendlyName ?? "" }, { "Value", value }, { "Quality", quality }, { "TimeStamp", time },
                            { "DataType", container.Item.Properties.DataType?.ToString() ?? "" },
                        }, new ReplaceOptions { IsUpsert = true });
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("Could not archive a value in " + Url + ": " + e.Message);
                    container.StatusCode = Opc.Ua.StatusCodes.Bad;
                }
            }
            if (history.Count > 0)
                m_database.GetCollection<BsonDocument>(TableName).InsertMany(history);
            return itemstowrite;
        }

        /// <summary>The last archived value of each item (from the Items collection).</summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            if (m_database == null)
                Connect();
            var result = new List<ItemContainer>();
            var items = m_database?.GetCollection<BsonDocument>("Items");
            foreach (EItem item in lItems)
            {
                BsonDocument document = items?.Find(new BsonDocument("_id", item.Alias ?? item.BrowsePath)).FirstOrDefault();
                if (document == null)
                {
                    result.Add(new ItemContainer(item, Opc.Ua.StatusCodes.Bad));
                    continue;
                }
                ItemProperties props = item.Properties;
                props.Value = document["Value"].ToString();
                props.SetQuality(192u);
                if (DateTime.TryParse(document["TimeStamp"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                    props.SourceTimestamp = time;
                item.SetProperties(props);
                result.Add(new ItemContainer(item, Opc.Ua.StatusCodes.Good));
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
            ((MongoDBArchiveServerOptions)Options).CredentialsLocation = reader.GetAttribute("CredentialsLocation");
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
            writer.WriteAttributeString("CredentialsLocation", (Options as MongoDBArchiveServerOptions)?.CredentialsLocation);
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
