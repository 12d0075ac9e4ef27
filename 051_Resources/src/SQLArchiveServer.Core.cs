using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;
using Resources.InterProcess;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    /// <summary>
    /// The core of the SQL Server archive: its settings and state, its constructors, the
    /// connection strings and credentials, the query worker threads that the other pieces hand
    /// their queries to (through _CurrentQuery and oWriteLock), the history and real-time table
    /// creation and the XML persistence.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class SQLArchiveServer
    {
        #region Fields

        // Table options (SetUpTableOptions).
        private bool bRealTimeTable = false;
        private bool bHistoricalTable = true;
        private bool bAliasTable = true;
        private bool bHistoricalExcelFriendly = false;
        private bool bReplaceNullValues = false;
        private bool bTimeStampChoiceSource = true;
        private TimeChoice ItemTimeChoice = TimeChoice.Milliseconds;
        private bool ItemLocalChoice = false;
        private int ValueColumnSize = 100;

        // Connection.
        [NonSerialized] public SqlConnection _SQLConnection;
        [NonSerialized] private SqlConnection _CurrentSQLConnection;
        private string sServerConnection = "";
        private string sDatabaseConnection = "";
        private bool _Connected = false;
        [NonSerialized] private ServerCredentials Credentials;

        // Hand-off to the query worker: a caller holding oWriteLock sets _CurrentSQLConnection,
        // _bReadQuery and then _CurrentQuery, and waits until the worker sets _CurrentQuery back
        // to "". The worker leaves the rows of a read in _CurrentRead and the row count of any
        // other statement in _iAffectedRows (-1 when it failed).
        private volatile string _CurrentQuery = "";
        private volatile bool _bWaitingForResponse = false;
        private volatile bool _bReadQuery = false;
        private List<List<string>> _CurrentRead = new List<List<string>>();
        private volatile int _iAffectedRows = 0;
        // Counts the queries the worker has started, so the abort thread can tell them apart.
        private volatile int _iQueryNumber = 0;
        private object oWriteLock = new object();
        private object oConnectLock = new object();
        private object oLiveLock = new object();
        private object BufferedLock = new object();

        // Worker threads and their running flags.
        [NonSerialized] private Thread _ExecuteNonQueryThread;
        [NonSerialized] private Thread _ExecuteAbortThread;
        [NonSerialized] private Thread _ExecuteLiveThread;
        private volatile bool _ExecuteNonQueryThreadBool = false;
        private volatile bool _ExecuteAbortThreadBool = false;
        private volatile bool _ExecuteLiveThreadBool = false;
        private volatile bool _ForcingAbortFromDisconnect = false;

        // Store and forward (IForward).
        private volatile bool bInitialized = false;
        private bool bWritingLive = false;
        private Queue<string> _LiveLineUpdates = new Queue<string>();
        private Dictionary<string, string[]> _TempLiveItems = new Dictionary<string, string[]>();
        private Dictionary<EServer, List<EItem>> _InputInformation = new Dictionary<EServer, List<EItem>>();
        private Dictionary<string, EItem> m_inputitemlookup = new Dictionary<string, EItem>();
        private ItemContainer _GroupContainer;
        [NonSerialized] private dHistoryRequest historyrequest;
        [NonSerialized] private dRealtimeRequest realtimerequest;
        [NonSerialized] private dRealtimeUpdate realtimeupdate;
        [NonSerialized] private dRequestLastMessage requestLastMessage;

        /// <summary>
        /// How long a query may run before the abort thread gives up on it (seconds).
        /// </summary>
        private const int QueryTimeout = 120;

        /// <summary>
        /// The result IDs the writes leave on their items (ItemProperties.ResultID).
        /// </summary>
        private static class ResultIDs
        {
            public const int S_OK = 0;

            public static class Item
            {
                public const int E_FAIL = unchecked((int)0x80004005);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The SQL Server instance (host, host\instance or host,port).
        /// </summary>
        public string ServerInstance { get; set; }

        /// <summary>
        /// The archive database; the queries name it through UserFriendlyName.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// The history table.
        /// </summary>
        public string TableName { get; set; } = "HistoricalData";

        /// <summary>
        /// The alarms and conditions, and the alarms and events history tables.
        /// </summary>
        public string TableNameAC { get; set; } = "ACHistoricalData";
        public string TableNameAE { get; set; } = "AEHistoricalData";

        /// <summary>
        /// A database the user made: no tables are created or checked in it.
        /// </summary>
        public bool CustomDB { get; set; } = false;

        /// <summary>
        /// The StoreAndForward table exists in every database this server creates.
        /// </summary>
        private bool bStoreAndForwardTable => !CustomDB;

        public override bool Connected
        {
            get => base.Connected;
            set
            {
                _Connected = value;
                base.Connected = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// For XML deserialisation; ReadXml sets the rest.
        /// </summary>
        public SQLArchiveServer() : base()
        {
            Options = new SqlArchiveServerOptions();
        }

        /// <summary>
        /// An archive in database databaseName of the SQL Server serverInstance.
        /// </summary>
        public SQLArchiveServer(Resource parent, string serverInstance, string databaseName, string tableName, bool customDB) : base(parent)
        {
            Options = new SqlArchiveServerOptions();
            ServerInstance = serverInstance;
            DatabaseName = databaseName;
            if (!string.IsNullOrEmpty(tableName))
                TableName = tableName;
            CustomDB = customDB;
            SetIdentity();
        }

        /// <summary>
        /// Names, paths and the URL follow from the instance and the database.
        /// </summary>
        private void SetIdentity()
        {
            string host = GetHost(ServerInstance);
            UserFriendlyName = DatabaseName;
            GuiFriendlyName = DatabaseName;
            // opc.mssql://host/SERVER/INSTANCE/DB, the form the CSV import readers take.
            ProgID = "opc.mssql://" + host + "/" + string.Join("/", (ServerInstance ?? "").Split('\\').Select(Uri.EscapeDataString)) + "/" + Uri.EscapeDataString(DatabaseName ?? "");
            Url = ProgID;
            string computer = Computer != null ? Computer.BrowsePath : host;
            BrowsePath = computer + DirectoryPathSeparator + DatabaseName;
            DirectoryPath.Add(new BrowseObject(GetType(), DatabaseName));
        }

        /// <summary>
        /// The host part of an instance name: "PLANT\SQLEXPRESS" and "PLANT,1433" give "PLANT";
        /// "." and "(local)" give localhost.
        /// </summary>
        private static string GetHost(string serverInstance)
        {
            string host = (serverInstance ?? "").Split('\\', ',')[0].Trim();
            if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                host = host.Substring(4);
            if (host == "" || host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase))
                host = "localhost";
            return host;
        }

        #endregion

        #region Credentials and connection strings

        /// <summary>
        /// Logs in with this user name and password (SQL Server authentication). With no user
        /// name, Windows authentication is used.
        /// </summary>
        public void SetAuthentication(string username, string password)
        {
            Credentials = string.IsNullOrEmpty(username) ? new ServerCredentials() : new ServerCredentials(username, password, false);
        }

        /// <summary>
        /// Uses these credentials, and saves them in the service directory (when one is given) so
        /// the archive service finds them through Options.CredentialsLocation.
        /// </summary>
        public void SetAuthentication(ServerCredentials credentials, string serviceDirectory)
        {
            Credentials = credentials ?? new ServerCredentials();
            if (string.IsNullOrEmpty(serviceDirectory))
                return;
            string path = Path.Combine(serviceDirectory, GetConnectionSettingsFileName());
            File.WriteAllText(path, Credentials.SerializeToXml());
            if (Options is SqlArchiveServerOptions options)
                options.CredentialsLocation = path;
        }

        /// <summary>
        /// The file that holds this archive's saved credentials.
        /// </summary>
        public string GetConnectionSettingsFileName()
        {
            return ServerCredentials.GetFileName(GetHost(ServerInstance), DatabaseName);
        }

        private void SetConnectionString()
        {
            string location = (Options as SqlArchiveServerOptions)?.CredentialsLocation;
            if (Credentials == null && !string.IsNullOrEmpty(location) && File.Exists(location))
            {
                ServerCredentials saved;
                if (ServerCredentials.TryParse(location, out saved) && saved != null)
                    Credentials = saved;
            }
            var builder = new SqlConnectionStringBuilder { DataSource = ServerInstance, InitialCatalog = "master" };
            if (Credentials != null && Credentials.HasUsernamePassword())
            {
                builder.UserID = Credentials.Address;
                builder.Password = Credentials.Password;
            }
            else
                builder.IntegratedSecurity = true;
            sServerConnection = builder.ConnectionString;
            builder.InitialCatalog = DatabaseName;
            sDatabaseConnection = builder.ConnectionString;
        }

        #endregion

        #region Query worker

        /// <summary>
        /// Runs the queries handed over in _CurrentQuery, one at a time, until the thread is
        /// aborted.
        /// </summary>
        private void ExecuteNonQueryThread()
        {
            _ExecuteNonQueryThreadBool = true;
            try
            {
                while (true)
                {
                    string query = _CurrentQuery;
                    if (string.IsNullOrEmpty(query))
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    _iQueryNumber++;
                    RunQuery(query, _CurrentSQLConnection ?? _SQLConnection);
                    _CurrentQuery = "";
                }
            }
            catch (ThreadAbortException)
            {
                if (!_ForcingAbortFromDisconnect)
                    LogTrace.WriteImportantInfo("21081705 - The SQL query thread was stopped for " + UserFriendlyName);
            }
            finally
            {
                _ExecuteNonQueryThreadBool = false;
            }
        }

        private void RunQuery(string query, SqlConnection connection)
        {
            if (_bReadQuery)
            {
                List<List<string>> rows = new List<List<string>>();
                if (connection != null && connection.State == ConnectionState.Open)
                    rows = ExecuteReader(query, connection);
                else
                    LogTrace.WriteError("21081706 - The SQL connection is not open, the read is skipped: " + query);
                _CurrentRead = rows;
                _bReadQuery = false;
                return;
            }
            try
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.CommandTimeout = QueryTimeout;
                    // A statement that reports no row count (DDL) gives -1, which is kept for a failure.
                    _iAffectedRows = Math.Max(command.ExecuteNonQuery(), 0);
                }
            }
            catch (ThreadAbortException)
            {
                _iAffectedRows = -1;
                throw;
            }
            catch (Exception e)
            {
                _iAffectedRows = -1;
                LogTrace.WriteError("21081707 - The SQL query failed. Query: " + query + ". Exception: " + e.Message);
                if (connection == null || connection.State != ConnectionState.Open)
                    CheckException(e, false);
            }
        }

        /// <summary>
        /// Watches the query worker. A query that is still running after QueryTimeout seconds is
        /// given up: the worker is restarted and the waiting caller released with a failed result.
        /// </summary>
        private void ExecuteAbortThread()
        {
            _ExecuteAbortThreadBool = true;
            try
            {
                int watched = -1;
                DateTime since = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(1000);
                    string query = _CurrentQuery;
                    if (string.IsNullOrEmpty(query))
                    {
                        watched = -1;
                        continue;
                    }
                    if (_iQueryNumber != watched)
                    {
                        watched = _iQueryNumber;
                        since = DateTime.Now;
                        continue;
                    }
                    if ((DateTime.Now - since).TotalSeconds < QueryTimeout + 30)
                        continue;
                    LogTrace.WriteError("21081708 - The SQL query did not finish in time and is given up. Query: " + query);
                    try { _ExecuteNonQueryThread?.Abort(); } catch (Exception) { }
                    while (_ExecuteNonQueryThreadBool)
                        Thread.Sleep(100);
                    _iAffectedRows = -1;
                    _CurrentRead = new List<List<string>>();
                    _bReadQuery = false;
                    _ExecuteNonQueryThread = new Thread(() => ExecuteNonQueryThread()) { IsBackground = true };
                    _ExecuteNonQueryThread.Start();
                    watched = -1;
                    _CurrentQuery = "";
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                _ExecuteAbortThreadBool = false;
            }
        }

        #endregion

        #region Tables

        /// <summary>
        /// Returns the Items table: the row ID, then ID, Path, Name and Server ID of each row.
        /// </summary>
        public Dictionary<string, List<string>> ReturnAliasTable()
        {
            Dictionary<string, List<string>> aliastable = new Dictionary<string, List<string>>();
            if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open)
                return aliastable;
            List<List<string>> rows;
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _bReadQuery = true;
                _CurrentQuery = "SELECT ID, Path, Name, [Server ID] FROM " + QuoteSqlIdentifier(UserFriendlyName) + ".dbo.Items";
                while (_CurrentQuery != "") Thread.Sleep(100);
                rows = _CurrentRead.ToList();
                _bWaitingForResponse = false;
            }
            foreach (List<string> row in rows)
                if (row.Count >= 4 && !aliastable.ContainsKey(row[0]))
                    aliastable.Add(row[0], row);
            return aliastable;
        }

        /// <summary>
        /// The column type of an item in a table with one column per item.
        /// </summary>
        private static string GetColumnType(EItem item, int valuecolumnsize)
        {
            switch (item.Properties.DataType?.Name.ToLower())
            {
                case "datetime": return "DATETIME";
                case "int32":
                case "uint32":
                case "int16":
                case "uint16":
                case "int64":
                case "uint64": return "INT";
                case "single":
                case "double": return "FLOAT(38)";
                case "char": return "CHAR(" + valuecolumnsize + ")";
                case "boolean":
                case "bool": return "BIT";
                case "decimal": return "DECIMAL(38)";
                default: return "varchar(" + valuecolumnsize + ")";
            }
        }

        private void SendQuery(string query)
        {
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = query;
                while (_CurrentQuery != "") Thread.Sleep(100);
            }
            _bWaitingForResponse = false;
        }

        /// <summary>
        /// Creates the history table when it is missing: ID, Value, Quality and TimeStamp rows, or
        /// one column per item when the history is Excel friendly.
        /// </summary>
        public void CreateTable(List<EItem> _items, int valuecolumnsize)
        {
            try
            {
                if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open || CheckIfTableExists(TableName))
                    return;
                string columns;
                if (!bHistoricalExcelFriendly)
                    columns = "ID varchar(100) NOT NULL, Value varchar(" + (valuecolumnsize > 7999 ? "max" : valuecolumnsize.ToString()) + ") NOT NULL, Quality varchar(100) NOT NULL, TimeStamp datetime NOT NULL";
                else
                {
                    if (_items == null || _items.Count == 0)
                        return;
                    columns = string.Join(", ", _items.Select(i => QuoteSqlIdentifier(i.Alias) + " " + GetColumnType(i, valuecolumnsize) + " NULL")) + ", TimeStamp datetime NOT NULL";
                }
                SendQuery("use " + QuoteSqlIdentifier(UserFriendlyName) + "; create table " + QuoteSqlIdentifier(TableName) + " (" + columns + ")");
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the CreateTable(). Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates the RealTimeData table afresh, one column per item, with the single row that
        /// the live writes update.
        /// </summary>
        public void CreateRealTimeTable(EItem item, List<EItem> _items, string sGroupName, int iValColSize)
        {
            try
            {
                if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open || _items == null || _items.Count == 0)
                    return;
                string table = QuoteSqlIdentifier(UserFriendlyName) + ".dbo.RealTimeData";
                if (CheckIfTableExists("RealTimeData"))
                    SendQuery("drop table " + table);
                string columns = string.Join(", ", _items.Select(i => QuoteSqlIdentifier(i.Alias) + " " + GetColumnType(i, iValColSize) + " NULL"));
                SendQuery("use " + QuoteSqlIdentifier(UserFriendlyName) + "; create table RealTimeData (" + columns + ", TimeStamp datetime NOT NULL)");
                string names = string.Join(",", _items.Select(i => QuoteSqlIdentifier(i.Alias)));
                string values = string.Join(",", _items.Select(i => i.Properties.DataType == typeof(decimal) ? "'0'" : "''"));
                SendQuery("Insert INTO " + table + " (" + names + ",TimeStamp) Values(" + values + ",'" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "')");
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the CreateRealTimeTable(). Exception: " + e.ToString());
            }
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
            DatabaseName = reader.GetAttribute("DatabaseName") ?? reader.GetAttribute("Name");
            if (!string.IsNullOrEmpty(reader.GetAttribute("TableName"))) TableName = reader.GetAttribute("TableName");
            ((SqlArchiveServerOptions)Options).CredentialsLocation = reader.GetAttribute("CredentialsLocation");
            bool b;
            int i;
            if (bool.TryParse(reader.GetAttribute("CustomDB"), out b)) CustomDB = b;
            if (bool.TryParse(reader.GetAttribute("RealTimeTable"), out b)) bRealTimeTable = b;
            if (bool.TryParse(reader.GetAttribute("HistoricalTable"), out b)) bHistoricalTable = b;
            if (bool.TryParse(reader.GetAttribute("AliasTable"), out b)) bAliasTable = b;
            if (bool.TryParse(reader.GetAttribute("HistoricalExcelFriendly"), out b)) bHistoricalExcelFriendly = b;
            if (bool.TryParse(reader.GetAttribute("ReplaceNullValues"), out b)) bReplaceNullValues = b;
            if (bool.TryParse(reader.GetAttribute("TimeStampChoiceSource"), out b)) bTimeStampChoiceSource = b;
            if (bool.TryParse(reader.GetAttribute("ItemLocalChoice"), out b)) ItemLocalChoice = b;
            if (int.TryParse(reader.GetAttribute("ValueColumnSize"), out i)) ValueColumnSize = i;
            TimeChoice choice;
            if (Enum.TryParse(reader.GetAttribute("ItemTimeChoice"), out choice)) ItemTimeChoice = choice;
            SetIdentity();
            if (!string.IsNullOrEmpty(reader.GetAttribute("URL"))) Url = reader.GetAttribute("URL");

            // The archive's items follow as Item elements.
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Item")
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SQLItem));
                EItem item = serializer.Deserialize(reader) as EItem;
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
            writer.WriteAttributeString("CredentialsLocation", (Options as SqlArchiveServerOptions)?.CredentialsLocation);
            writer.WriteAttributeString("CustomDB", CustomDB.ToString());
            writer.WriteAttributeString("RealTimeTable", bRealTimeTable.ToString());
            writer.WriteAttributeString("HistoricalTable", bHistoricalTable.ToString());
            writer.WriteAttributeString("AliasTable", bAliasTable.ToString());
            writer.WriteAttributeString("HistoricalExcelFriendly", bHistoricalExcelFriendly.ToString());
            writer.WriteAttributeString("ReplaceNullValues", bReplaceNullValues.ToString());
            writer.WriteAttributeString("TimeStampChoiceSource", bTimeStampChoiceSource.ToString());
            writer.WriteAttributeString("ItemTimeChoice", ItemTimeChoice.ToString());
            writer.WriteAttributeString("ItemLocalChoice", ItemLocalChoice.ToString());
            writer.WriteAttributeString("ValueColumnSize", ValueColumnSize.ToString());
            foreach (KeyValuePair<string, EItem> pair in Items)
            {
                if (!(pair.Value is SQLItem))
                    continue;
                XmlSerializer serializer = new XmlSerializer(pair.Value.GetType());
                serializer.Serialize(writer, pair.Value);
            }
        }

        #endregion
    }
}
