/*
 * SQLItem is an item whose value comes from a SQL query kept fresh by SQL Server query
 * notifications. Start builds a SqlCommand with a SqlDependency on the SQLArchiveServer
 * connection, then runs the query on a background thread. Each change notification re-creates the
 * one-shot dependency and runs the query again. GetEvents stores the first row as value and
 * timestamp and raises DataChanged. The item's configuration is read and written as XML
 * attributes, and GenerateWriteQuery fills placeholders in WriteQuery to build a write statement.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using Opc.Ua;
using Resources;
using static CommonInterfaces.Interfaces;
using Debugging;
using System.Data.SqlClient;
using System.Threading;

namespace Resources
{
    [Serializable]
    [XmlRootAttribute(ElementName = "Item")]
    public class SQLItem : EItem, IXmlSerializable
    {
        public SQLItemSettings Settings { get; set; } = new SQLItemSettings();

        /// <summary>
        /// DatabaseAlias follows Alias only while it is empty, or when null is assigned. For
        /// example, with an empty DatabaseAlias, setting Alias to "Tank1" also sets DatabaseAlias
        /// to "Tank1". Setting Alias to "Tank2" afterwards leaves DatabaseAlias at "Tank1".
        /// </summary>
        public override string Alias { get => base.Alias;
            set
            {
                base.Alias = value;
                if (string.IsNullOrEmpty(Settings.DatabaseAlias) || value == null)
                    Settings.DatabaseAlias = Alias;
            }
        }

        public string Query { get => _Query;
            set
            {
                _Query = value;
            }
        }

        public string WriteQuery { get => _WriteQuery;
            set
            {
                _WriteQuery = value;
            }
        }

        /// <summary>
        /// It is usally one query per item, but sometimes it is an expression evaluated by ItemQuery,
        /// sometimes it is a Group of items that are all found in one big SQLStatement. Each item provides an offset to select the relevant parts.
        /// </summary>
        public bool GroupQuery { get; set; }

        private string _Query;
        private string _WriteQuery;
        public bool bExpertSQLItem = false;

        public bool WriteValue = true;

        public List<string> Columns = new List<string>();
        [NonSerialized]
        SqlCommand EventCommand;
        [NonSerialized]
        SqlDependency EventDependency;
        /// <summary>
        /// True while GetEvents holds the monitor on this item, and false once it has released it.
        /// </summary>
        bool bReadingBuys = false;
        /// <summary>
        /// Incremented at the start of each GetEvents run, before the lock is taken.
        /// </summary>
        int idoubleCount = 0;
        bool bFirstTime = true;
        public SQLItem()
            :
            base(null, new ItemProperties())
        {

        }
        /// <summary>
        /// The base constructor gets null properties, which are assigned here instead. The parent
        /// must not be null, because its DirectoryPath is copied.
        /// </summary>
        public SQLItem(Resource parent, string name, string browsepath, string tablename, ItemProperties properties)
            :
            base(parent, null)
        {
            this.UserFriendlyName = name;
            this.BrowsePath = browsepath;
            this.Settings.TableName = tablename;
            this.Properties = properties;
            this.DirectoryPath.AddRange(parent.DirectoryPath);
            this.DirectoryPath.Add(new BrowseObject(this.GetType(), name));
            this._State = ItemState.Disconnected;
        }

        /// <summary>
        /// The name is trimmed before use. The BrowsePath is the parent's BrowsePath, then
        /// Server.DirectoryPathSeparator, then the name. Setting Alias here also fills an empty
        /// DatabaseAlias.
        /// </summary>
        public SQLItem(Resource parent, string name)
            :
            base(parent, new ItemProperties())
        {
            name = name.Trim();
            this.UserFriendlyName = name;
            this.Alias = name;
            this.BrowsePath = parent.BrowsePath + Server.DirectoryPathSeparator + name;
            this.DirectoryPath.AddRange(parent.DirectoryPath);
            this.DirectoryPath.Add(new BrowseObject(this.GetType(), name));
            this._State = ItemState.Disconnected;
        }

        #region SPECIAL FUNCTIONS


        public override ItemProperties Read()
        {
            return Properties;
        }


        /// <summary>
        /// Requires Server to be a SQLArchiveServer, because its connection is used for the
        /// command. A SqlDependency fires at most once, so this method runs again after every
        /// notification to get a fresh command and dependency.
        /// </summary>
        void SetEvents()
        {
            EventCommand = new SqlCommand();
            EventCommand.Connection = (Server as SQLArchiveServer)._SQLConnection;
            EventCommand.CommandType = System.Data.CommandType.Text;
            EventCommand.CommandText = _Query;
            EventCommand.Notification = null;
            EventDependency = new SqlDependency(EventCommand);
            EventDependency.OnChange += new OnChangeEventHandler(dependency_OnDataChangedDelegateEvents);
        }

        /// <summary>
        /// On Change, the old handler is removed and a new dependency is built. The query then runs
        /// again on a new background thread. On Subscribe, only the command and dependency are
        /// rebuilt, so no query runs and DataChanged is not raised.
        /// </summary>
        private void dependency_OnDataChangedDelegateEvents(object sender, SqlNotificationEventArgs e)
        {
            if (e.Type == SqlNotificationType.Change)
            {
                SqlDependency dependency = sender as SqlDependency;
                dependency.OnChange -= dependency_OnDataChangedDelegateEvents;
                SetEvents();
                Thread T = new Thread(GetEvents);
                T.IsBackground = true;
                T.Start();
            }
            else if (e.Type == SqlNotificationType.Subscribe)
            {
                SqlDependency dependency = sender as SqlDependency;
                dependency.OnChange -= dependency_OnDataChangedDelegateEvents;
                SetEvents();
            }
        }

        /// <summary>
        /// Does nothing when Query is null or empty. The handler is removed from any earlier
        /// dependency first, so an old registration cannot start a second re-run alongside the new
        /// one.
        /// </summary>
        public void Start()
        {
            if (Query != null && Query != "")
            {
                if (EventDependency != null)
                {
                    EventDependency.OnChange -= dependency_OnDataChangedDelegateEvents;
                }
                SetEvents();
                Thread T = new Thread(GetEvents);
                T.IsBackground = true;
                T.Start();
            }
        }

        public event DataChange DataChanged;


        /// <summary>
        /// Runs on a background thread. DataChanged is raised after a successful query even when it
        /// returned no rows, and after a failed one with the item marked bad.
        /// </summary>
        void GetEvents()
        {
            idoubleCount++;
            string resultstring = "";
            try
            {
                // Overlapping notifications can each start a thread, so the monitor makes query
                // runs on this item take turns.
                Monitor.Enter(this);
                bReadingBuys = true;
                using (SqlDataReader reader = EventCommand.ExecuteReader())
                {
                    {
                        // Only the first row is used, because of the break. Column 0 holds the
                        // value and column 1 the source timestamp.
                        while (reader.Read())
                        {
                            object val = reader[0];
                            var prop = Properties;
                            try
                            {
                                prop.SourceTimestamp = reader.GetDateTime(1);
                            }
                            catch (Exception)
                            {
                                // Used when column 1 is missing, NULL or not a date. In that case
                                // the current local time becomes the source timestamp.
                                prop.SourceTimestamp = DateTime.Now;
                            }
                            prop.Value = val;
                            prop.SetQuality((uint)Opc.Da.qualityBits.good);
                            // A NULL result is typed as int. Any other value keeps its own type,
                            // so a decimal 12.5 in column 0 gives DataType decimal.
                            prop.DataType = val == null || val is DBNull ? typeof(int) : val.GetType();
                            SetProperties(prop);
                            break;// the new values are now available, so the events of this item is finished. The next event might have the relevant value to a new query however
                        }
                    }
                }
                // distribute the event notification
                if (DataChanged != null)
                    DataChanged(null, new List<EItem>() { this });
            }
            catch (Exception ex)
            {
                // A failed query registers no further notification, so the item is marked bad and
                // reported; the flag is still cleared below.
                resultstring = ex.Message;
                Properties.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                if (DataChanged != null)
                    DataChanged(null, new List<EItem>() { this });
            }
            // Every exception inside the try is caught above, so these lines run after both the
            // success path and the failure path.
            bReadingBuys = false;
            Monitor.Exit(this);
        }


        #endregion

        public string GenerateWriteQuery(object value)
        {
            // WriteQuery must be set, because this call sits outside the try.
            string query = _WriteQuery.ToString();
            try
            {
                // The placeholders are the quoted words "VALUE", "QUALITY" and "TIMESTAMP". Any
                // single quote in the value is doubled, so O'Neil becomes 'O''Neil'. A null value
                // becomes ''.
                query = query.Replace("\"VALUE\"", "'" + value?.ToString().Replace("'", "''") + "'");
                query = query.Replace("\"QUALITY\"", "'" + (int)Opc.Da.Quality.Good.QualityBits + "'");
                // The timestamp is the current SourceTimestamp formatted with the default ToString
                // of the current culture.
                query = query.Replace("\"TIMESTAMP\"", "'" + Properties.SourceTimestamp.ToString() + "'");
                // A semicolon is added only when the statement contains none anywhere.
                if(!query.Contains(";"))
                    query += ";";
            }
            catch (Exception)
            {
                // Any failure during the substitutions marks the item bad and stores a failure
                // ResultID. The partly substituted query is still returned.
                Properties.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                Properties.ResultID = unchecked((int)0x80004005);
            }
            return query;
        }

        /// <summary>
        /// Only the time choice, local choice, value column size and table name are copied.
        /// DatabaseAlias, ConnectionString and SetatTime keep their current values.
        /// </summary>
        public void UpdateSettings(SQLItemSettings settings)
        {
            Settings.SetOptions(
                settings.ItemTimeChoice,
                settings.ItemLocalChoice,
                settings.ValueColumnSize,
                settings.TableName);
        }

        #region XML SERIALIZE

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.UserFriendlyName = reader.GetAttribute("Name");
            // This assignment can fill DatabaseAlias through the Alias setter. The Settings object
            // is replaced two lines later, so DatabaseAlias ends up holding only its own
            // attribute.
            this.Alias = reader.GetAttribute("Alias");
            this.BrowsePath = reader.GetAttribute("ID");
            this.Settings = new SQLItemSettings();
            this.Settings.DatabaseAlias = reader.GetAttribute("DatabaseAlias");
            this.Settings.TableName = reader.GetAttribute("TableName");
            this.Query = reader.GetAttribute("Query");
            // bool.Parse throws if this attribute is absent, and the same holds for Writeable and
            // UseStatusCode below.
            this.GroupQuery = bool.Parse(reader.GetAttribute("GroupQuery"));
            this.Properties = new ItemProperties();
            this.Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));

            // Type.GetType returns null for a name that is not assembly-qualified when the type
            // lives outside the loaded core assemblies. Two such OPC types are mapped by name
            // here, and any other unresolved name is logged and throws.
            if (Properties.DataType == null)
            {
                var datatype = reader.GetAttribute("DataType");
                switch (datatype)
                {
                    case "Opc.Ae.EventNotification": this.Properties.DataType = typeof(Opc.Ae.EventNotification); break;
                    case "Opc.Ua.ConditionState": this.Properties.DataType = typeof(Opc.Ua.ConditionState); break;
                    default:
                        LogTrace.WriteError("24040201 - Unknown datatype referenced for Calculation Item"); throw new System.Runtime.InteropServices.ExternalException("24040201");
                }
            }
            this.Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            this.Properties.UseStatusCode = bool.Parse(reader.GetAttribute("UseStatusCode"));
            // Every item read from XML starts with good quality, whatever its state was when
            // written.
            this.Properties.SetQuality((uint)Opc.Da.qualityBits.good);
        }

        /// <summary>
        /// WriteQuery and the settings beyond DatabaseAlias and TableName are not written. DataType
        /// is written as the type's full name, the form that ReadXml resolves.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("DatabaseAlias", Settings.DatabaseAlias);
            writer.WriteAttributeString("Name", GetOriginalName);
            writer.WriteAttributeString("ID", BrowsePath);
            writer.WriteAttributeString("TableName", Settings.TableName);
            writer.WriteAttributeString("Query", Query);
            writer.WriteAttributeString("GroupQuery", GroupQuery.ToString());
            writer.WriteAttributeString("DataType", Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            writer.WriteAttributeString("UseStatusCode", Properties.UseStatusCode.ToString());
        }
        #endregion   


        /// <summary>
        /// Holds per-item options for the database mapping, serialized together with the item.
        /// </summary>
        [Serializable]
        public class SQLItemSettings
        {
            public enum TimeChoice { ItemTime, QueryTime }
            /// <summary>
            /// Which time to use .. ItemTime or QueryTime
            /// </summary>
            public TimeChoice ItemTimeChoice { get; set; } = TimeChoice.ItemTime;

            /// <summary>
            /// The Default Table to find this variable.
            /// </summary>
            public string TableName { get; set; }

            public string DatabaseAlias { get; set; }

            public DateTime SetatTime { get; set; }

            public bool ItemLocalChoice { get;  set; }
            public string ConnectionString { get; set; }
            public int ValueColumnSize { get; set; }

            /// <summary>
            /// The second argument sets ItemLocalChoice, despite its name.
            /// </summary>
            public void SetOptions(TimeChoice itemTimeChoice1, bool itemTimeLocal, int valuecolumnsize, string tablename)
            {
                TableName = tablename;
                ItemTimeChoice = itemTimeChoice1;
                ItemLocalChoice = itemTimeLocal;
                ValueColumnSize = valuecolumnsize;
            }


            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }


        }

    }
}
