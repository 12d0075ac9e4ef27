/*
 * Sets up and maintains the SQL Server database behind an archive server: it creates the database
 * and its Servers, StoreAndForward and Items tables, registers servers and items as rows, turns
 * alias rows into browsable items and manages subscriptions. Most statements are not run directly
 * but handed to a shared slot. Under oWriteLock the caller sets _CurrentSQLConnection,
 * _bWaitingForResponse, optionally _bReadQuery, then _CurrentQuery, and sleeps until _CurrentQuery
 * is reset to an empty string; it then takes rows from _CurrentRead or a status from
 * _iAffectedRows. Connect drives the whole setup, ending with VerifyTables and SqlDependency.
 * ExecuteReader is a direct path that runs a query on a given connection and flattens all result
 * sets into rows of strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Resources;
using static Resources.IServer;
using System.Threading;
using System.Text;
using System.Linq;
using Resources.Extensions;
using CommonInterfaces;

namespace Resources
{
    public partial class SQLArchiveServer : EServer, IBufferedWrite, Resources.InterProcess.IForward, IXmlSerializable
    {
        /// <summary>
        /// Makes text usable inside a single-quoted T-SQL literal by doubling each apostrophe, and
        /// turns null into an empty string. Example: it's becomes it''s, so the literal reads back
        /// as the original text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets for use as a database or table name, doubling any
        /// closing bracket so it stays part of the name. Example: a]b becomes [a]]b], and null or
        /// empty gives [].
        /// </summary>
        private static string QuoteSqlIdentifier(string value)
        {
            return "[" + (value ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Creates the store-and-forward table in the database named by UserFriendlyName when it is
        /// not there yet, then seeds it with a row whose MessageID is 0 and FileName is empty. Does
        /// nothing unless _SQLConnection is open, and failures are logged, not thrown.
        /// </summary>
        public void CreateStoreAndForwardTable(string newTableName)
        {
            if (_SQLConnection.State != System.Data.ConnectionState.Open)
                return;
            try
            {
                // The create and seed steps run only when CheckIfTableExists reports the table
                // missing, so an existing table is never seeded again.
                if (!CheckIfTableExists(newTableName))
                {
                    string createTableQuery = "";
                    // The use statement switches to the archive database first, so the table is
                    // created there and not in whatever database the connection currently points
                    // at.
                    createTableQuery = @"use " + QuoteSqlIdentifier(UserFriendlyName) + @";
                    create table " + QuoteSqlIdentifier(newTableName) + @"
                    (
                        MessageID varchar(100) NOT NULL primary key,
                        FileName varchar(100) NULL
                    )";

                    // Holding oWriteLock for the whole hand-off keeps other callers from
                    // overwriting the shared query slot. The loop ends only once another thread
                    // clears _CurrentQuery, so this call blocks in 100 ms steps until the
                    // statement is handled.
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = createTableQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                    }
                    _bWaitingForResponse = false;
                    // The seed row targets dbo.StoreAndForward by its fixed name, not
                    // newTableName; VerifyTables passes that same name.
                    string sqlQuery = "Insert INTO " + QuoteSqlIdentifier(UserFriendlyName) + ".dbo.StoreAndForward (MessageID,FileName) Values(0,'');";
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sqlQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Caught an exception in the CreateStoreAndForwardTable(). Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates the Servers table, one row per data source keyed by ServerID, when it does not
        /// exist yet. It has the same open-connection precondition, and its failures are likewise
        /// only logged.
        /// </summary>
        public void CreateServersTable(string newTableName)
        {
            if (_SQLConnection.State != System.Data.ConnectionState.Open)
                return;
            try
            {
                if (!CheckIfTableExists(newTableName))
                {
                    string createTableQuery = "";
                    createTableQuery = @"use " + QuoteSqlIdentifier(UserFriendlyName) + @";
                    create table " + QuoteSqlIdentifier(newTableName) + @"
                    (
                        ServerID varchar(200) NOT NULL primary key,
                        Computer varchar(50) NOT NULL,
                        ProgID varchar(200) NOT NULL,
                        GUID varchar(200) NOT NULL,
                        Description varchar(200) NOT NULL,
                        Separator varchar(50) NOT NULL
                    )";

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = createTableQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                    }
                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Caught an exception in the CreateServersTable(). Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates the Items table, whose Value column width follows iValColSize. Any size above
        /// 7999 switches to varchar(max): 255 gives varchar(255), while 8000 gives varchar(max).
        /// </summary>
        public void CreateAliasTable(string newTableName, int iValColSize)
        {
            if (_SQLConnection.State != System.Data.ConnectionState.Open)
                return;
            try
            {
                if (!CheckIfTableExists(newTableName))
                {
                    string createTableQuery = "";
                    string sColSize = iValColSize.ToString();
                    if (iValColSize > 7999)
                        sColSize = "max";
                    createTableQuery = @"use " + QuoteSqlIdentifier(UserFriendlyName) + @";
                    create table " + QuoteSqlIdentifier(newTableName) + @"
                    (
                        ID varchar(200) NOT NULL primary key,
                        [Server ID]  varchar(200) NOT NULL,
                        Path varchar(200) NOT NULL,
                        Name varchar(200) NOT NULL,
                        Value  varchar(" + sColSize + @") NOT NULL,
                        Quality  varchar(100) NOT NULL,
                        TimeStamp datetime NOT NULL,
                        DataType varchar(100) NOT NULL
                    )";

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = createTableQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                    }
                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Removes every item whose server carries the name db, together with the subscriptions
        /// holding them, then drops database db through the shared slot using _SQLConn. Returns
        /// false on an exception or when _iAffectedRows reports failure.
        /// </summary>
        public bool DeleteDatabase(string db, SqlConnection _SQLConn)
        {
            try
            {
                foreach (ISubscription isub in Subscriptions.Values)
                {
                    // Items are copied to a list first, so deleting an item or removing its
                    // subscription does not alter the collection this inner loop walks.
                    foreach (EItem eitem in isub.Items.ToList())
                    {
                        if (eitem.Server.UserFriendlyName == db)
                        {
                            eitem.Delete();
                            this.RemoveSubscription(isub);
                        }
                    }
                }

                string deleteDatabaseQuery;

                // Setting single_user with rollback immediate rolls back and disconnects other
                // sessions, so open connections do not block the drop. The batch restores
                // multi_user before the drop runs.
                deleteDatabaseQuery = @"alter database " + QuoteSqlIdentifier(db) + @" set single_user with rollback immediate
                                  alter database " + QuoteSqlIdentifier(db) + @" set multi_user with rollback immediate
                                  drop database " + QuoteSqlIdentifier(db);

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _CurrentQuery = deleteDatabaseQuery;
                    while (_CurrentQuery != "")
                        System.Threading.Thread.Sleep(100);
                    // DDL reports no affected rows, so success is judged by the worker's failure
                    // marker: -1 in _iAffectedRows means the drop failed.
                    if (_iAffectedRows != -1)
                    {
                        _bWaitingForResponse = false;
                        return true;
                    }
                    _bWaitingForResponse = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("21081207 - There was an exception in delete database. Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Only stores the options. VerifyTables reads the historical flag, the real-time flag and
        /// ValueColumnSize on its next run, and Connect calls VerifyTables, so set these before
        /// connecting for them to shape the tables.
        /// </summary>
        public void SetUpTableOptions(bool _RealTimeTable, bool _HistoricalTable, bool _AliasTable, bool _ExcelFriendlyHistorian, CommonInterfaces.Interfaces.TimeChoice _ItemTimeChoice, bool _ItemLocalChoice, int _iValueColSize, bool _bReplaceNullValues, bool _bTimeStampChoiceSource)
        {
            bRealTimeTable = _RealTimeTable;
            bHistoricalTable = _HistoricalTable;
            bHistoricalExcelFriendly = _ExcelFriendlyHistorian;
            bAliasTable = _AliasTable;
            ItemTimeChoice = _ItemTimeChoice;
            ItemLocalChoice = _ItemLocalChoice;
            ValueColumnSize = _iValueColSize;
            bReplaceNullValues = _bReplaceNullValues;
            bTimeStampChoiceSource = _bTimeStampChoiceSource;
        }

        /// <summary>
        /// Issues create database for sDataBaseName on _SQLConn. Done becomes true whenever this
        /// method throws nothing; nothing returned by the hand-off is checked.
        /// </summary>
        public bool CreateDatabase(string sDataBaseName, SqlConnection _SQLConn)
        {
            bool Done;
            Done = false;
            try
            {
                string createDatabaseQuery;
                createDatabaseQuery = "create database " + QuoteSqlIdentifier(sDataBaseName);
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _CurrentQuery = createDatabaseQuery;
                    while (_CurrentQuery != "")
                        System.Threading.Thread.Sleep(100);
                }
                _bWaitingForResponse = false;
                Done = true;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("21081208 - There was an exception in create database. Exception: " + e.Message);
                Done = false;
            }
            return Done;
        }

        /// <summary>
        /// Makes sure the fixed tables exist and that known servers and items have rows, then
        /// builds the historical and real-time tables if enabled. Skipped entirely for a custom
        /// database. Returns true even after a logged exception.
        /// </summary>
        internal bool VerifyTables()
        {
            try
            {
                if (CustomDB)
                    return true;
                // Tables are created before the two checks below run, because the checks read from
                // and insert into Servers and Items.
                CreateServersTable("Servers");
                CreateStoreAndForwardTable("StoreAndForward");
                CreateAliasTable("Items", ValueColumnSize);
                // CheckServersTable runs before CheckItemsTable because item rows are matched on
                // the server's Alias, which the server check assigns from the Servers table.
                CheckServersTable(_InputInformation.Keys.ToList());
                CheckItemsTable(Items);
                // ValueColumnSize, stored by SetUpTableOptions, also gives the value column width
                // for the historical and real-time tables.
                if (bHistoricalTable)
                    CreateTable(Items.Values.ToList(), ValueColumnSize);
                if (bRealTimeTable)
                    CreateRealTimeTable(null, Items.Values.ToList(), "", ValueColumnSize);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("21041201 - There was an exception trying to verify the SQL tables. Exception: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Checks to see if servers exists in table. If servers doesn't exist in table it gets
        /// added to the table.
        /// </summary>
        /// <param name="_servers">Servers to check</param>
        private void CheckServersTable(List<EServer> _servers)
        {
            try
            {
                List<ItemTable> TableEntries = new List<ItemTable>();
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    // Reads ServerID, Computer and ProgID of every existing row. The columns are
                    // picked up by position below, so their order here must match.
                    _CurrentQuery = @"SELECT [ServerID]
                                ,[Computer]
                                ,[ProgID]
                                    FROM " + QuoteSqlIdentifier(UserFriendlyName) + @".[dbo].[Servers]";
                    while (_CurrentQuery != "")
                        System.Threading.Thread.Sleep(100);
                    List<List<String>> readquery1 = _CurrentRead.ToList();
                    // _CurrentRead is copied while the lock is still held, so no later query can
                    // replace it while these rows are turned into entries.
                    if (readquery1 != null && readquery1.Count() > 0)
                    {
                        foreach (List<String> asQuery1 in readquery1)
                        {
                            ItemTable iTemp = new ItemTable();
                            iTemp.sServerID = asQuery1[0];
                            iTemp.sComputer = asQuery1[1];
                            iTemp.sProgID = asQuery1[2];
                            TableEntries.Add(iTemp);
                        }
                    }
                    _bWaitingForResponse = false;
                }
                List<EServer> lServerResults = new List<EServer>();
                // A server counts as registered when both its computer browse path and its
                // identifier match a row. It then takes that row's ServerID as its Alias, which
                // keeps names stored earlier.
                foreach (EServer item in _servers)
                {
                    bool blFound = false;
                    foreach (ItemTable id in TableEntries)
                    {
                        if (id.sComputer == item.Computer.BrowsePath && id.sProgID == item.GetIdentifier())
                        {
                            blFound = true;
                            item.Alias = id.sServerID;
                        }
                    }
                    if (!blFound)
                    {
                        // An unmatched server is queued for insertion and also added to
                        // TableEntries, so a later server in this list with the same computer and
                        // identifier is treated as found.
                        lServerResults.Add(item);
                        ItemTable iTemp = new ItemTable();
                        iTemp.sServerID = item.Alias;
                        iTemp.sComputer = item.Computer.BrowsePath;
                        iTemp.sProgID = item.GetIdentifier();
                        TableEntries.Add(iTemp);
                    }
                }
                String sInsertQuery = "";
                foreach (EServer item2 in lServerResults)
                {
                    // make sure not to have two entries that are the same. Grab an alias if there is one in place.
                    bool blAlreadyAdded = false;
                    int iAliasPlusOne = 1;
                    // A server without an Alias gets its UserFriendlyName, which then becomes its
                    // ServerID in the table.
                    if (item2.Alias == null || item2.Alias == "")
                        item2.Alias = item2.UserFriendlyName;
                    while (blAlreadyAdded)
                    {
                        bool alreadyThere = false;
                        foreach (ItemTable asQuery2 in TableEntries)
                        {
                            if (asQuery2.sServerID == item2.Alias)
                                alreadyThere = true;
                        }
                        if (alreadyThere)
                        {
                            item2.Alias = item2.UserFriendlyName + " " + iAliasPlusOne.ToString();
                            blAlreadyAdded = true;
                        }
                        else
                            blAlreadyAdded = false;
                    }
                    // All inserts are concatenated into one batch and sent in a single hand-off.
                    // The alias, description, identifier and browse path are escaped for their
                    // quoted literals.
                    sInsertQuery = sInsertQuery + "Insert INTO Servers (ServerID, Description, ProgID, GUID, Separator, Computer) Values('" + EscapeSqlLiteral(item2.Alias) + "','" + EscapeSqlLiteral(item2.Description) + "','" + EscapeSqlLiteral(item2.GetIdentifier()) + "','" + item2.AppID.ToString() + "','" + item2.DirectoryPathSeparator + "','" + EscapeSqlLiteral(item2.Computer.BrowsePath) + "');";
                }
                // An empty batch means every server was found, and no statement is sent.
                if (sInsertQuery != "")
                {
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sInsertQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("22092201 - Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Matches each configured item to a row in Items by browse path and server alias, reusing
        /// that row's ID as the item's DatabaseAlias, and inserts rows for items that have none.
        /// Keys missing from m_inputitemlookup are skipped.
        /// </summary>
        private void CheckItemsTable(Dictionary<string, EItem> _items)
        {
            List<ItemTable> TableEntries = new List<ItemTable>();
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _bReadQuery = true;
                _CurrentQuery = @"SELECT [ID]
                                    ,[Server ID]
                                    ,[Path]
                                        FROM " + QuoteSqlIdentifier(UserFriendlyName) + @".[dbo].[Items]";
                while (_CurrentQuery != "")
                    System.Threading.Thread.Sleep(100);
                List<List<String>> readquery1 = _CurrentRead.ToList();
                if (readquery1 != null && readquery1.Count() > 0)
                {
                    foreach (List<String> asQuery1 in readquery1)
                    {
                        ItemTable iTemp = new ItemTable();
                        // Null rows are ignored; each kept row supplies ID, Server ID and Path by
                        // position.
                        if (asQuery1 != null)
                        {
                            iTemp.sItemID = asQuery1[0];
                            iTemp.sServerID = asQuery1[1];
                            iTemp.sItemPath = asQuery1[2];
                            TableEntries.Add(iTemp);
                        }
                    }
                }
                _bWaitingForResponse = false;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, EItem> kvp in _items)
            {
                if (!m_inputitemlookup.ContainsKey(kvp.Key))
                {
                    continue;
                }
                // Path, server and data type come from the input item in m_inputitemlookup, while
                // the alias is stored on the SQLItem held in _items under the same key.
                EItem input = m_inputitemlookup[kvp.Key];
                var yi = input;
                bool blFound = false;
                foreach (ItemTable id in TableEntries)
                {
                    if (id.sItemPath == yi.BrowsePath && id.sServerID == yi.Server.Alias)
                    {
                        blFound = true;
                        (kvp.Value as SQLItem).Settings.DatabaseAlias = id.sItemID;
                    }
                }
                // Not make sure not to have two names that are the same.
                if (!blFound)
                {
                    // Picks a unique ID: the existing DatabaseAlias, else the UserFriendlyName,
                    // then the name plus a counter while it is taken. Example: with Temp and Temp
                    // 1 present, Temp is taken so Temp 1 is tried and the counter becomes 2. Temp
                    // 1 is also taken, so Temp 2 is tried, and it is free.
                    bool blAlreadyAdded = true;
                    int iAliasPlusOne = 1;
                    if ((kvp.Value as SQLItem).Settings.DatabaseAlias == null || (kvp.Value as SQLItem).Settings.DatabaseAlias == "")
                        (kvp.Value as SQLItem).Settings.DatabaseAlias = kvp.Value.UserFriendlyName;
                    // make sure not to have two entries that are the same. Grab an alias if there is one in place.
                    while (blAlreadyAdded)
                    {
                        bool alreadyThere = false;
                        foreach (ItemTable asQuery2 in TableEntries)
                        {
                            if (asQuery2.sItemID == (kvp.Value as SQLItem).Settings.DatabaseAlias)
                                alreadyThere = true;
                        }
                        if (alreadyThere)
                        {
                            (kvp.Value as SQLItem).Settings.DatabaseAlias = kvp.Value.UserFriendlyName + " " + iAliasPlusOne.ToString();
                            iAliasPlusOne++;
                            blAlreadyAdded = true;
                        }
                        else
                            blAlreadyAdded = false;
                    }
                    // The chosen ID joins TableEntries, so later items in this same pass cannot
                    // pick it.
                    ItemTable iNew = new ItemTable();
                    iNew.sItemID = (kvp.Value as SQLItem).Settings.DatabaseAlias;
                    TableEntries.Add(iNew);
                    // Keeps only the text after the last dot of the data type name, so
                    // System.Double becomes Double. A null type stays null and is escaped to an
                    // empty string.
                    string sDataType = input.Properties.DataType?.ToString();
                    try
                    {
                        if (sDataType != null)
                        {
                            string[] sParts = sDataType.Split('.');
                            if (sParts.Count() > 0)
                                sDataType = sParts[sParts.Count() - 1];
                        }
                    }
                    catch (Exception)
                    { }
                    // Value, Quality and TimeStamp get a single space as a placeholder. All
                    // statements collect in sb and go out as one batch.
                    sb.Append("Insert INTO Items (ID, Name, Path, [Server ID], Value, Quality, TimeStamp, DataType) Values('" + EscapeSqlLiteral((kvp.Value as SQLItem).Settings.DatabaseAlias) + "','" + EscapeSqlLiteral(input.GetOriginalName) + "','" + EscapeSqlLiteral(input.BrowsePath) + "','" + EscapeSqlLiteral(input.Server.Alias) + "',' ',' ',' ','" + EscapeSqlLiteral(sDataType) + "');");
                }
            }
            // Nothing is sent when every item matched an existing row.
            if (sb.ToString() != "")
            {
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = sb.ToString();
                    while (_CurrentQuery != "")
                        System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs sQuery directly on Conn, bypassing the shared slot, and returns every row of every
        /// result set as a list of column strings, in order. On any exception it logs, may mark the
        /// server Reconnecting and returns an empty list, so callers cannot tell an error from no
        /// rows.
        /// </summary>
        public List<List<String>> ExecuteReader(String sQuery, SqlConnection Conn)
        {
            List<List<String>> AllResults = new List<List<string>>();
            try
            {
                Debugging.LogTrace.WriteInfo("17050301 - Sending a query to SQL. " + sQuery);
                using (SqlCommand command = new SqlCommand(sQuery, Conn))
                using (var reader = command.ExecuteReader())
                {

                // The do/while over NextResult gathers rows from all result sets of a
                // multi-statement batch into one flat list.
                do
                {
                    while (reader.Read())
                    {
                        List<String> sCurrentRead = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // GetString expects string columns. A column of another SQL type, or a
                            // null value, throws, which ends up in the catch below.
                            sCurrentRead.Add(reader.GetString(i));
                        }
                        AllResults.Add(sCurrentRead);
                    }

                } while (reader.NextResult());
                }
            }
            catch (Exception e)
            {
                // A closed connection switches the server to Reconnecting unless it is already in
                // that state. With the connection still open, only a NullReferenceException does
                // so, and other errors are just logged.
                if (Conn.State != System.Data.ConnectionState.Open)
                {
                    if (State != ServerState.Reconnecting)
                    {
                        Debugging.LogTrace.WriteError("21072601.11 - Setting SQL Server state to reconnecting. Failed to read to SQL and the state is " + Conn.State.ToString() + ". Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                        State = Resources.EServer.ServerState.Reconnecting;
                    }
                    else
                        Debugging.LogTrace.WriteError("21072601.12 - Failed to read to SQL and the state is already in a reconnecting state. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                }
                else
                {
                    if (e is NullReferenceException)
                    {
                        Debugging.LogTrace.WriteError("21081281 - Failed to write to SQL and the state is open. Null reference exception so we are reconnecting. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                        State = Resources.EServer.ServerState.Reconnecting;
                    }
                    else
                        Debugging.LogTrace.WriteError("21072601.13 - Failed to read to SQL and the state is open. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                }
                // Rows read before the failure are discarded, so a partial result is never
                // returned.
                AllResults = new List<List<string>>();
            }
            return AllResults;
        }

        /// <summary>
        /// Hooks SubscriptionDataChanged onto the subscription's DataChanged event. A subscription
        /// that is not a SQLSubscription casts to null, the += then throws, and the catch marks the
        /// server Reconnecting.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            Debugging.LogTrace.WriteInfo("Adding DataChanged event to the " + this.UserFriendlyName + " Server");
            SQLSubscription esubscription = subscription as SQLSubscription;
            try
            {
                esubscription.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("17070701 - There was an error trying to add the datachanged event to the " + this.UserFriendlyName + " Server. Exception: " + e.Message);
                CheckException(e);
                this.State = EServer.ServerState.Reconnecting;
                return;
            }
            Debugging.LogTrace.WriteInfo("Finished adding DataChanged event to the " + this.UserFriendlyName + " Server");
        }

        /// <summary>
        /// Returns an existing subscription with the same name and update rate, setting bExists, or
        /// else creates a new one. iUpdateRate is written back from the new subscription, and only
        /// new ones are added to Subscriptions, keyed by name. Returns null after an outer
        /// exception.
        /// </summary>
        public override ISubscription AddSubscription(String sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            SQLSubscription esubscription = null;
            Debugging.LogTrace.WriteInfo("Adding Subscription to the " + this.UserFriendlyName + " Server");
            try
            {
                foreach (SQLSubscription isub in Subscriptions.Values)
                {
                    if (isub.Name == sName && isub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        esubscription = isub;
                    }
                }
                // bExists keeps its passed-in value unless a match was found above, so a caller
                // must pass false for a new subscription to be created.
                if (!bExists)
                {
                    try
                    {
                        esubscription = new SQLSubscription(this, sName, iUpdateRate);
                        esubscription.Enabled = active;
                        esubscription.UpdateRate = iUpdateRate;
                        esubscription.Name = sName;
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                    }
                    // If the constructor threw, esubscription is still null here, so this line
                    // throws into the outer catch, which returns null.
                    iUpdateRate = esubscription.UpdateRate;
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("21081210 - There was an exception in add subscription. Exception: " + e.Message);
                CheckException(e, false);
                return null;
            }
            if (!bExists)
            {
                Subscriptions.TryAdd(esubscription.Name, esubscription as ISubscription);
            }
            Debugging.LogTrace.WriteInfo("Finished adding Subscription to the " + this.UserFriendlyName + " Server");
            return esubscription;
        }

        /// <summary>
        /// Connects if needed, then reads every row of the dbo.Alias table and adds an expert
        /// SQLItem for each alias not yet in Items. Returns all of Items, including earlier
        /// entries, even when the connection or the query fails.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            if (_SQLConnection == null || _SQLConnection.State != System.Data.ConnectionState.Open)
            {
                Connect();
            }

            List<Resource> rRetVal = new List<Resource>();
            if (_SQLConnection != null && _SQLConnection.State == System.Data.ConnectionState.Open)
            {
                try
                {
                    string sSymbolQuery;
                    sSymbolQuery = "select Name, Alias, Path from " + QuoteSqlIdentifier(UserFriendlyName) + ".dbo.Alias";
                    List<List<String>> AllResults2 = new List<List<string>>();
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _bReadQuery = true;
                        _CurrentQuery = sSymbolQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                        AllResults2 = _CurrentRead.ToList();
                        if (AllResults2 != null && AllResults2.Count() > 0)
                        {
                            foreach (List<string> sResults in AllResults2)
                            {
                                string sName = sResults[0];
                                string sAlias = sResults[1];
                                string sBrowsePath = sResults[2];

                                // Each item gets its own query reading value, timestamp, quality
                                // and data type from dbo.Items where Name equals the alias, with
                                // the alias escaped.
                                SQLItem tempYieldItem = new SQLItem(this, sAlias);
                                tempYieldItem.Query = "select Value, TimeStamp, Quality, DataType from dbo.Items where Name = '" + EscapeSqlLiteral(sAlias) + "'";
                                tempYieldItem.bExpertSQLItem = true;
                                tempYieldItem.Alias = sAlias;
                                // aliasing
                                if (!Items.ContainsKey(tempYieldItem.Alias))
                                    Items.Add(tempYieldItem.Alias, tempYieldItem);
                                // HasItems is set once any alias row is read, whether or not that
                                // alias was new.
                                HasItems = true;
                            }
                        }
                        _bWaitingForResponse = false;
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("Could not connect to sSymbolQuery database because: " + e.Message);
                }
            }
            rRetVal.AddRange(Items.Values.Cast<Resource>().ToList());

            return rRetVal;
        }

        /// <summary>
        /// Reports no error code as a disconnection, whatever its value.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            return false;
        }

        /// <summary>
        /// Accepts every update rate and leaves rate unchanged.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }
        /// <summary>
        /// Tests the server-level connection string by opening a separate connection. Returns true
        /// only if that connection is still open after the listing query; on an exception it
        /// returns false and puts the message in sErrorMessage.
        /// </summary>
        public bool CheckServerConnection(ref string sErrorMessage)
        {
            bool bRet = false;
            try
            {
                using (SqlConnection myConnection = new SqlConnection(sServerConnection))
                {
                    myConnection.Open();
                    string sSymbolQuery;
                    // Lists user databases: database_id above 4 skips the system databases, and
                    // names starting with ReportServer are excluded.
                    sSymbolQuery = @"
                        SELECT name
                        FROM sys.databases
                        WHERE database_id > 4 AND NOT name Like 'ReportServer%'";
                    List<List<String>> AllResults = new List<List<string>>();
                    lock (oWriteLock)
                    {
                        // The listing query goes through the shared slot on _SQLConnection, not
                        // myConnection. Its rows are copied but do not affect the result.
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _bReadQuery = true;
                        _CurrentQuery = sSymbolQuery;
                        while (_CurrentQuery != "")
                            System.Threading.Thread.Sleep(100);
                        AllResults = _CurrentRead.ToList();
                        _bWaitingForResponse = false;
                    }
                    if (myConnection.State != System.Data.ConnectionState.Open)
                        return false;
                    else
                        bRet = true;
                }
            }
            catch (Exception e)
            {
                bRet = false;
                Debugging.LogTrace.WriteError("20110901 - Failed connection to: " + UserFriendlyName + Environment.NewLine + Environment.NewLine +
                    e.Message);
                sErrorMessage = e.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Looks up UserFriendlyName in master.dbo.sysdatabases through the shared slot on
        /// _SQLConn. Any returned row means the database exists, and an exception gives false.
        /// </summary>
        public bool CheckIfDatabaseExits(System.Data.SqlClient.SqlConnection _SQLConn)
        {
            bool Done = false;
            try
            {
                string sSymbolQuery;
                sSymbolQuery = @"SELECT name FROM master.dbo.sysdatabases WHERE(name = '" + EscapeSqlLiteral(UserFriendlyName) + @"')";
                List<List<string>> AllResults = new List<List<string>>();
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = sSymbolQuery;
                    while (_CurrentQuery != "")
                        System.Threading.Thread.Sleep(100);

                    AllResults = _CurrentRead.ToList();
                    // The row count alone decides the result; the returned name is not compared
                    // again.
                    if (AllResults.Count > 0)
                    {
                        Debugging.LogTrace.WriteImportantInfo("21072750 - The Sql database exists: " + UserFriendlyName);
                        Done = true;
                    }
                    else
                    {
                        Debugging.LogTrace.WriteImportantInfo("21072751 - The Sql database does not exists: " + UserFriendlyName);
                    }
                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("21081211 - There was an exception in check if database is already there. Exception: " + e.Message);
            }
            return Done;
        }

        /// <summary>
        /// Establishes the connections under oConnectLock, so only one Connect runs at a time. It
        /// fills in Computer from the Url host and Parent from Computer when unset, then opens a
        /// server-level connection and restarts the three worker threads. It creates the database
        /// if missing, then opens _SQLConnection, verifies tables, starts SqlDependency and marks
        /// the server connected.
        /// </summary>
        public override void Connect()
        {
            lock (oConnectLock)
            {
                if (Computer == null)
                {
                    try
                    {
                        // Only the host part of Url is used. A malformed Url is logged and
                        // Computer stays null.
                        string host = new Uri(Url).Host;
                        Computer = new EComputer(null, host);
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("22092810 - There was an error trying to set up the computer information in connect call. Exception: " + e.Message);
                    }
                }
                if (Parent == null)
                {
                    Parent = Computer;
                }
                bool bCreateTables = false;
                try
                {
                    SetConnectionString();
                    Debugging.LogTrace.WriteImportantInfo("22092901 - Connecting to sql server");
                    using (System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection(sServerConnection))
                    {
                        Debugging.LogTrace.WriteImportantInfo("21072733 - opening the sql connection " + UserFriendlyName);
                        // The connection built from sServerConnection is opened first. A failure
                        // here, such as a login error, goes to the outer catch, and Connect
                        // returns without replacing _SQLConnection.
                        myConnection.Open();
                        Debugging.LogTrace.WriteImportantInfo("21072733 - done opening the sql connection " + UserFriendlyName);
                        try
                        {
                            bool bAsyncDeletes = false;
                            // An existing query thread is aborted; otherwise a leftover running
                            // flag is cleared. The loop then waits until
                            // _ExecuteNonQueryThreadBool reads false before a fresh background
                            // thread starts. All three restarts happen before
                            // CheckIfDatabaseExits, which waits on the shared slot.
                            if (_ExecuteNonQueryThread != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081703.1 - Aborting the _ExecuteNonQueryThread");
                                bAsyncDeletes = true;
                                _ExecuteNonQueryThread.Abort();
                                Debugging.LogTrace.WriteImportantInfo("21081703.1 - Aborting the _ExecuteNonQueryThread");
                            }
                            else if (_ExecuteNonQueryThreadBool)
                            {
                                _ExecuteNonQueryThreadBool = false;
                            }
                            while (_ExecuteNonQueryThreadBool)
                                System.Threading.Thread.Sleep(100);
                            _ExecuteNonQueryThread = new Thread(() => ExecuteNonQueryThread());
                            _ExecuteNonQueryThread.IsBackground = true;
                            Debugging.LogTrace.WriteImportantInfo("21081703 - Starting the _ExecuteNonQueryThread");
                            if (_ExecuteNonQueryThread == null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081703.99 - Failed the _ExecuteNonQueryThread");
                            }
                            _ExecuteNonQueryThread.Start();

                            // Same restart sequence for the abort thread, keyed on
                            // _ExecuteAbortThreadBool.
                            if (_ExecuteAbortThread != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081704.1 - Aborting the _ExecuteAbortThread");
                                _ExecuteAbortThread.Abort();
                            }
                            else if (_ExecuteAbortThreadBool)
                            {
                                _ExecuteAbortThreadBool = false;
                            }
                            while (_ExecuteAbortThreadBool)
                                System.Threading.Thread.Sleep(100);
                            _ExecuteAbortThread = new Thread(() => ExecuteAbortThread());
                            _ExecuteAbortThread.IsBackground = true;
                            Debugging.LogTrace.WriteImportantInfo("21081704 - Starting the _ExecuteAbortThread");
                            _ExecuteAbortThread.Start();

                            // Same restart sequence for the live thread. All three are background
                            // threads, so they do not keep the process alive.
                            if (_ExecuteLiveThread != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("24030630 - Aborting the _ExecuteLiveThread");
                                bAsyncDeletes = true;
                                _ExecuteLiveThread.Abort();
                                Debugging.LogTrace.WriteImportantInfo("24030631 - Aborting the _ExecuteLiveThread");
                            }
                            else if (_ExecuteLiveThreadBool)
                            {
                                _ExecuteLiveThreadBool = false;
                            }
                            while (_ExecuteLiveThreadBool)
                                System.Threading.Thread.Sleep(100);
                            _ExecuteLiveThread = new Thread(() => ExecuteLiveThread());
                            _ExecuteLiveThread.IsBackground = true;
                            Debugging.LogTrace.WriteImportantInfo("24030632 - Starting the _ExecuteLiveThread");
                            if (_ExecuteLiveThread == null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("24030633 - Failed the _ExecuteLiveThread");
                            }
                            _ExecuteLiveThread.Start();
                        }
                        catch (Exception e1)
                        {
                            Debugging.LogTrace.WriteError("24030634 - There was a problem trying to start the query thread. Exception: " + e1.Message);
                        }

                        Debugging.LogTrace.WriteImportantInfo("21072733.1 - sql connection state " + myConnection.State.ToString());
                        // The existence check and the creation run on myConnection, the
                        // server-level connection, because the archive database may not exist yet.
                        if (!CheckIfDatabaseExits(myConnection))
                        {
                            this.CreateDatabase(UserFriendlyName, myConnection);
                            bCreateTables = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A login failure is queued as a ResourceInfo error carrying the exception's
                    // HRESULT and message, and other errors go to CheckException with true. Either
                    // way Connect returns early.
                    if (e.Message.ToLower().Contains("login failed"))
                    {
                        ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                        {
                            Source = GetType().Name,
                            MessageLevel = Resources.ResourceInfo.Level.Error,
                            ErrorCode = (uint)Marshal.GetHRForException(e),
                            Description = e.Message
                        };
                        this.ResourceInfo.Enqueue(ri);
                    }
                    else
                        CheckException(e, true);
                    Debugging.LogTrace.WriteError("21071506 - There was an exception in the connection to the sql server. Exception: " + e.Message);
                    return;
                }
                // A new database-level connection replaces _SQLConnection each time Connect gets
                // this far; the shared slot and the table methods use it.
                _SQLConnection = new System.Data.SqlClient.SqlConnection(sDatabaseConnection);
                try
                {
                    if (!Connected)
                        _Connected = false;
                    Debugging.LogTrace.WriteInfo("myConnection.Open() " + UserFriendlyName);
                    Debugging.LogTrace.WriteInfo("15020378 - Opening the SQL database connection for: " + UserFriendlyName);
                    _SQLConnection.Open();
                    try
                    {
                        // A failure while verifying tables returns before SqlDependency is started
                        // or the state changes.
                        if (!CustomDB)
                            VerifyTables();
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("20062901 - There was an error trying to verify tables. Exception: " + e.Message);
                        CheckException(e, false);
                        return;
                    }
                    try
                    {
                        if (_SQLConnection.State != System.Data.ConnectionState.Open)
                        {
                            return;
                        }
                        // SqlDependency.Start sets up the change-notification listener for this
                        // connection string. If it fails, the server still connects, and the log
                        // notes that reading updates will not be enabled.
                        System.Data.SqlClient.SqlDependency.Start(sDatabaseConnection);
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("20062901 - There was an error trying to start SqlDependency so reading updates will not be enabled.");
                        CheckException(e, false);
                    }
                    if (_SQLConnection.State != System.Data.ConnectionState.Open)
                    {
                        return;
                    }
                    // The Asynchronous state and Connected are set only if the database connection
                    // is still open at this point; any earlier return leaves them as they were.
                    State = ServerState.Asynchronous;
                    Connected = true;
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("2013091002 - Caught an error trying to open a SQL connection to " + UserFriendlyName + " Error: " + ex.Message);
                    CheckException(ex,false);
                }
            }
        }
    }
}
