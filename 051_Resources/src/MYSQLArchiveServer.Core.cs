using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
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
using MySqlConnector;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    /// <summary>
    /// The core of the MySQL archive: its settings and state, its constructors, the
    /// connection strings and credentials, the query worker threads that the other pieces hand
    /// their queries to (through _CurrentQuery and oWriteLock), the history and real-time table
    /// creation and the XML persistence.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class MYSQLArchiveServer
    {
        #region Fields

        // Table options (SetUpTableOptions).
        private bool bRealTimeTable = false;
        private bool bHistoricalTable = true;
        private bool bAliasTable = true;
        private bool bHistoricalExcelFriendly = false;
        private bool bReplaceNullValues = false;
        private TimeChoice ItemTimeChoice = TimeChoice.Milliseconds;
        private bool ItemLocalChoice = false;
        private int ValueColumnSize = 100;

        // Connection.
        [NonSerialized] internal MySqlConnection _SQLConnection;
        [NonSerialized] private MySqlConnection _CurrentSQLConnection;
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
        private object BufferedLock = new object();
        private object oWriteLiveLock = new object();
        // Set by the worker when a statement failed because the connection was lost.
        private volatile bool _bLostQueryConnection = false;
        // The archived items are alarms and events (AESource) rather than data values.
        private bool bAESource = false;

        // Worker threads and their running flags.
        [NonSerialized] private Thread _ExecuteNonQueryThread;
        [NonSerialized] private Thread _ExecuteAbortThread;
        private volatile bool _ExecuteNonQueryThreadBool = false;
        private volatile bool _ExecuteAbortThreadBool = false;

        // Store and forward (IForward).
        private Dictionary<EServer, List<EItem>> _InputInformation = new Dictionary<EServer, List<EItem>>();
        private ItemContainer _GroupContainer;
        [NonSerialized] private dHistoryRequest historyrequest;
        [NonSerialized] private dRealtimeRequest realtimerequest;
        [NonSerialized] private dRealtimeUpdate realtimeupdate;
        [NonSerialized] private dRequestLastMessage requestLastMessage;

        /// <summary>
        /// How long a query may run before the abort thread gives up on it (seconds).
        /// </summary>
        private const int QueryTimeout = 120;

        #endregion

        #region Properties

        /// <summary>
        /// The MySQL server (host name or address).
        /// </summary>
        public string ServerInstance { get; set; }

        /// <summary>
        /// The MySQL server's TCP port.
        /// </summary>
        public string Port { get; set; } = "3306";

        /// <summary>
        /// The archive database; the queries name it through UserFriendlyName.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// The history table.
        /// </summary>
        public string TableName { get; set; } = "HistoricalData";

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
        public MYSQLArchiveServer() : base()
        {
            Options = new MySqlArchiveServerOptions();
        }

        /// <summary>
        /// An archive in database databaseName of the MySQL server serverInstance at port sPort.
        /// </summary>
        public MYSQLArchiveServer(Resource parent, string serverInstance, string databaseName, string tableName, bool customDB, string sPort) : base(parent)
        {
            Options = new MySqlArchiveServerOptions();
            ServerInstance = serverInstance;
            if (!string.IsNullOrEmpty(sPort))
                Port = sPort;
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
            ProgID = ServerInstance;
            Url = "mysql://" + host + ":" + Port + "/" + Uri.EscapeDataString(DatabaseName ?? "");
            // Connect takes the computer from the part of BrowsePath before the first backslash.
            string computer = Computer != null ? Computer.BrowsePath : host;
            BrowsePath = computer + "\\" + DatabaseName;
            DirectoryPath.Add(new BrowseObject(GetType(), DatabaseName));
        }

        /// <summary>
        /// The host part of a server name: "PLANT:3306" gives "PLANT"; "." gives localhost.
        /// </summary>
        private static string GetHost(string serverInstance)
        {
            string host = (serverInstance ?? "").Split(':', ',')[0].Trim();
            if (host == "" || host == ".")
                host = "localhost";
            return host;
        }

        #endregion

        #region Credentials and connection strings

        /// <summary>
        /// Logs in with this user name and password.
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
            if (Options is MySqlArchiveServerOptions options)
                options.CredentialsLocation = path;
        }

        /// <summary>
        /// The file that holds this archive's saved credentials.
        /// </summary>
        public string GetConnectionSettingsFileName()
        {
            return ServerCredentials.GetFileName(GetHost(ServerInstance), Port);
        }

        private void SetConnectionString()
        {
            string location = (Options as MySqlArchiveServerOptions)?.CredentialsLocation;
            if (Credentials == null && !string.IsNullOrEmpty(location) && File.Exists(location))
            {
                ServerCredentials saved;
                if (ServerCredentials.TryParse(location, out saved) && saved != null)
                    Credentials = saved;
            }
            var builder = new MySqlConnectionStringBuilder { Server = GetHost(ServerInstance), AllowUserVariables = true };
            uint port;
            if (uint.TryParse(Port, out port))
                builder.Port = port;
            if (Credentials != null && Credentials.HasUsernamePassword())
            {
                builder.UserID = Credentials.Address;
                builder.Password = Credentials.Password;
            }
            sServerConnection = builder.ConnectionString;
            builder.Database = DatabaseName;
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
                LogTrace.WriteImportantInfo("21081705 - The MySQL query thread was stopped for " + UserFriendlyName);
            }
            finally
            {
                _ExecuteNonQueryThreadBool = false;
            }
        }

        private void RunQuery(string query, MySqlConnection connection)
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
                using (MySqlCommand command = new MySqlCommand(query, connection))
                {
                    command.CommandTimeout = QueryTimeout;
                    _iAffectedRows = command.ExecuteNonQuery();
                    _bLostQueryConnection = false;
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
                _bLostQueryConnection = connection == null || connection.State != ConnectionState.Open;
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
                _CurrentQuery = "SELECT ID, Path, Name, `Server ID` FROM `" + EscapeSqlIdentifier(UserFriendlyName) + "`.Items";
                while (_CurrentQuery != "") Thread.Sleep(100);
                rows = _CurrentRead.ToList();
                _bWaitingForResponse = false;
            }
            foreach (List<string> row in rows)
                if (row.Count >= 4 && !aliastable.ContainsKey(row[0]))
                    aliastable.Add(row[0], row);
            return aliastable;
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
            if (!string.IsNullOrEmpty(reader.GetAttribute("Port"))) Port = reader.GetAttribute("Port");
            DatabaseName = reader.GetAttribute("DatabaseName") ?? reader.GetAttribute("Name");
            if (!string.IsNullOrEmpty(reader.GetAttribute("TableName"))) TableName = reader.GetAttribute("TableName");
            ((MySqlArchiveServerOptions)Options).CredentialsLocation = reader.GetAttribute("CredentialsLocation");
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
            writer.WriteAttributeString("Port", Port);
            writer.WriteAttributeString("DatabaseName", DatabaseName);
            writer.WriteAttributeString("TableName", TableName);
            writer.WriteAttributeString("CredentialsLocation", (Options as MySqlArchiveServerOptions)?.CredentialsLocation);
            writer.WriteAttributeString("CustomDB", CustomDB.ToString());
            writer.WriteAttributeString("RealTimeTable", bRealTimeTable.ToString());
            writer.WriteAttributeString("HistoricalTable", bHistoricalTable.ToString());
            writer.WriteAttributeString("AliasTable", bAliasTable.ToString());
            writer.WriteAttributeString("HistoricalExcelFriendly", bHistoricalExcelFriendly.ToString());
            writer.WriteAttributeString("ReplaceNullValues", bReplaceNullValues.ToString());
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
