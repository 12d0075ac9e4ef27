/*
 * Connects an archive server to MySQL, makes sure its database and its Servers, StoreAndForward
 * and Items tables exist and hold rows for each configured server and item, reads the latest
 * stored values, and turns values into SQL literal text. Most database work goes through a shared
 * handoff: a caller takes oWriteLock, sets _CurrentSQLConnection, the waiting and read flags and
 * _CurrentQuery, then sleeps in 100 ms steps until another thread clears _CurrentQuery, and copies
 * rows from _CurrentRead when it asked for a read. Connect starts the two worker threads before
 * its first such call, then opens the database connection that the table checks and ReadItems use.
 * VerifyTables checks servers before items, because item rows are matched by the server alias that
 * the server check assigns. ReadItems instead runs a parameterised command directly while holding
 * the same lock.
 */
using Debugging;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        /// <summary>
        /// Returns false for every error code, so no code counts as a disconnection here.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            return false;
        }

        /// <summary>
        /// Accepts any update rate and leaves the ref value unchanged.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// Opens a fresh server-level connection from sServerConnection and returns true if it is
        /// still open after a SHOW DATABASES round trip through the handoff. The query itself is
        /// handed off on _SQLConnection, so only conn.State decides the result; sErrorMessage is
        /// written only when an exception is caught.
        /// </summary>
        public bool CheckServerConnection(ref string sErrorMessage)
        {
            bool bConnection = false;
            try
            {
                using (MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(sServerConnection))
                {

                    conn.Open();
                    string sqlCmd = "SHOW DATABASES;";

                    List<List<string>> lResult = new List<List<string>>();

                    lock (oWriteLock)
                    {
                        // The connection and flags are set before _CurrentQuery, which is the last
                        // field written and the one the wait below watches.
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _bReadQuery = true;
                        _CurrentQuery = sqlCmd;

                        while (_CurrentQuery != "") Thread.Sleep(100);

                        // Reached only once another thread has set _CurrentQuery to an empty
                        // string; copying _CurrentRead while still holding oWriteLock keeps the
                        // next caller from posting a query that replaces these rows.
                        lResult = _CurrentRead.ToList();

                        _bWaitingForResponse = false;
                    }

                    // conn is disposed at the end of the using block whichever way this goes.
                    if (conn.State == ConnectionState.Open)
                        bConnection = true;
                    else return false;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed Open on a bad server string, gives false and
                // passes its message back through sErrorMessage after logging it.
                bConnection = false;
                LogTrace.WriteError("20110901 - Failed connection to: " + sServerConnection + Environment.NewLine + Environment.NewLine + e.Message);
                sErrorMessage = e.Message;
            }

            return bConnection;
        }

        /// <summary>
        /// Looks for a database named UserFriendlyName in the SHOW DATABASES listing of the given
        /// server-level connection, comparing the first column case-insensitively; for example a
        /// row "Archive" matches a name of "archive". Exceptions are logged and give false.
        /// </summary>
        public bool CheckIfDatabaseExits(MySqlConnector.MySqlConnection _SQLConn)
        {
            bool bresult = false;
            try
            {
                string SQLCmd = "SHOW DATABASES;";

                List<List<string>> lResult = new List<List<string>>();

                lock (oWriteLock)
                {
                    // The query runs on the connection passed in rather than on _SQLConnection,
                    // which lets Connect call this before the database connection has been opened.
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = SQLCmd;

                    while (_CurrentQuery != "") Thread.Sleep(100);

                    lResult = _CurrentRead.ToList();

                    // An empty listing logs that the database is missing; a non-empty listing
                    // without a match returns false with no log line.
                    if (lResult.Count > 0)
                    {
                        foreach (List<string> Line in lResult)
                        {
                            // Every row is checked even after a match, so two matching rows log
                            // the found message twice.
                            if (Line[0].ToLower() == UserFriendlyName.ToLower())
                            {
                                LogTrace.WriteImportantInfo("21072750 - The Sql database exists: " + UserFriendlyName);
                                bresult = true;
                            }
                        }
                    }
                    else
                    {
                        LogTrace.WriteImportantInfo("21072751 - The Sql database does not exists: " + UserFriendlyName);
                    }

                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081211 - There was an exception in check if database is already there. Exception: " + e.Message);
            }

            return bresult;
        }



        /// <summary>
        /// Runs under oConnectLock. Sets Computer and Parent if they are missing, uses a
        /// short-lived server-level connection to restart both worker threads and to create the
        /// database when it is absent, then opens _SQLConnection on the database and verifies its
        /// tables. Connected is set to true and State to Asynchronous only after every step has
        /// succeeded.
        /// </summary>
        public override void Connect()
        {
            lock (oConnectLock)
            {
                if (Computer == null)
                {
                    try
                    {
                        // The computer name is the BrowsePath text before the first backslash,
                        // e.g. HOST\Archive gives HOST; a path without a backslash is used whole,
                        // and a failure leaves Computer null.
                        string sComputer = BrowsePath.Split('\\')[0];
                        Computer = new EComputer(null, sComputer);
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("22092810 - There was an error trying to set up the computer information in connect call. Exception: " + e.Message);
                    }
                }

                if (Parent == null)
                {
                    // Parent falls back to Computer, which is still null if the lookup above
                    // failed.
                    Parent = Computer;
                }

                try
                {
                    // Runs before either connection string is read below.
                    SetConnectionString();

                    Debugging.LogTrace.WriteImportantInfo("22092901 - Connecting to sql server");

                    // This connection is used only inside this block, to start the workers and to
                    // check for and create the database, and it is disposed before _SQLConnection
                    // is replaced.
                    using (MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(sServerConnection))
                    {
                        Debugging.LogTrace.WriteImportantInfo("21072733 - opening the sql connection " + sServerConnection);
                        conn.Open();
                        Debugging.LogTrace.WriteImportantInfo("21072733 - done opening the sql connection " + sServerConnection);

                        try //start the query thread
                        {
                            // An existing worker is aborted; when there is none but its flag is
                            // still set, the flag is cleared so the wait below can end.
                            if (_ExecuteNonQueryThread != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081703.1 - Aborting the _ExecuteNonQueryThread");
                                _ExecuteNonQueryThread.Abort();
                                Debugging.LogTrace.WriteImportantInfo("21081703.1 - Aborting the _ExecuteNonQueryThread");
                            }
                            else if (_ExecuteNonQueryThreadBool)
                            {
                                _ExecuteNonQueryThreadBool = false;
                            }

                            while (_ExecuteNonQueryThreadBool) Thread.Sleep(100);

                            // Created only after the wait, so a new worker is never started while
                            // _ExecuteNonQueryThreadBool reads true.
                            _ExecuteNonQueryThread = new Thread(() =>
                            {
                                ExecuteNonQueryThread();
                            });

                            // Background threads do not keep the process alive when it exits.
                            _ExecuteNonQueryThread.IsBackground = true;

                            Debugging.LogTrace.WriteImportantInfo("21081703 - Starting the _ExecuteNonQueryThread");
                            if (_ExecuteNonQueryThread == null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081703.99 - Failed the _ExecuteNonQueryThread");
                            }
                            _ExecuteNonQueryThread.Start();

                            // The same restart sequence is used for the second worker, which runs
                            // ExecuteAbortThread.
                            if (_ExecuteAbortThread != null)
                            {
                                Debugging.LogTrace.WriteImportantInfo("21081704.1 - Aborting the _ExecuteAbortThread");
                                _ExecuteAbortThread.Abort();
                            }
                            else if (_ExecuteAbortThreadBool)
                            {
                                _ExecuteAbortThreadBool = false;
                            }

                            while (_ExecuteAbortThreadBool) Thread.Sleep(100);


                            _ExecuteAbortThread = new Thread(() =>
                            {
                                ExecuteAbortThread();
                            });

                            _ExecuteAbortThread.IsBackground = true;

                            Debugging.LogTrace.WriteImportantInfo("21081704 - Starting the _ExecuteAbortThread");
                            _ExecuteAbortThread.Start();
                        }
                        catch (Exception e)
                        {
                            // A failure to start either worker is only logged and Connect goes on,
                            // but every later handoff call waits on _CurrentQuery and needs
                            // another thread to clear it.
                            Debugging.LogTrace.WriteError("21081610 - There was a problem trying to start the query thread. Exception: " + e.Message);
                        }


                        Debugging.LogTrace.WriteImportantInfo("21072733.1 - sql connection state " + conn.State.ToString());

                        // Must run after the workers start, because CheckIfDatabaseExits posts
                        // through the handoff and blocks until _CurrentQuery is cleared.
                        if (!CheckIfDatabaseExits(conn)) //create database if it doesn't exists
                        {
                            CreateDatabase(UserFriendlyName, conn);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure at any step above returns early, before _SQLConnection is replaced
                    // and without setting Connected.
                    Debugging.LogTrace.WriteError("21071506 - There was an exception in the connection to the sql server. Exception: " + e.Message);
                    CheckException(e, false);
                    return;
                }

                // From here on the table checks and ReadItems use this connection, built from
                // sDatabaseConnection.
                _SQLConnection = new MySqlConnector.MySqlConnection(sDatabaseConnection);

                try
                {
                    if (Connected == false) _Connected = false;

                    LogTrace.WriteInfo("myConnection.Open() " + UserFriendlyName);

                    LogTrace.WriteInfo("15020378 - The SQL server connection string is: " + sDatabaseConnection);

                    // Opened before VerifyTables, whose handoff calls set _CurrentSQLConnection to
                    // _SQLConnection.
                    _SQLConnection.Open();

                    try
                    {
                        // With CustomDB set, the table checks are skipped and the existing schema
                        // is used as it is.
                        if (!CustomDB) VerifyTables();
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("20062901 - There was an error trying to verify tables. Exception: " + e.Message);
                        CheckException(e, false);
                        return;
                    }

                    // Returning here leaves Connected unset, so a later ReadItems finds the
                    // connection not open and calls Connect again.
                    if (_SQLConnection.State != ConnectionState.Open)
                    {
                        return;
                    }

                    Connected = true;
                    State = ServerState.Asynchronous;
                }
                catch (Exception e)
                {
                    // A failure to open is reported as an Error-level ResourceInfo for this server
                    // and computer through EnqueueIfUnique, then logged and passed to
                    // CheckException.
                    ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    ri.Source = GetType().Name;
                    ri.Description = e.Message;
                    ri.MessageLevel = Resources.ResourceInfo.Level.Error;
                    ri.ErrorCode = 0x87000000;
                    this.ResourceInfo.EnqueueIfUnique(ri);

                    LogTrace.WriteError("2013091002 - Caught an error trying to open a SQL connection to " + UserFriendlyName + " Error: " + e.Message);
                    CheckException(e, false);

                    return;
                }
            }
        }

        /// <summary>
        /// Creates the Servers, StoreAndForward and Items tables, registers the configured servers
        /// and their items, then builds the historical and real-time tables from Items when those
        /// options are on. Any exception is logged and the result is true in every case, so callers
        /// cannot tell a failed check from a good one.
        /// </summary>
        internal bool VerifyTables()
        {
            try
            {
                if (CustomDB) return true;

                CreateServersTable("Servers");
                CreateStoreAndForwardTable("StoreAndForward");
                CreateAliasTable("Items", ValueColumnSize);

                // Servers must be checked first: CheckServersTable gives each server the Alias
                // stored in the Servers table, and CheckItemsTable matches item rows by that
                // alias.
                CheckServersTable(this._InputInformation.Keys.ToList());
                CheckItemsTable(this._InputInformation);

                // bHistoricalTable also decides which table ReadItems queries for the last value.
                if (bHistoricalTable) CreateTable(Items.Values.ToList(), ValueColumnSize);
                if (bRealTimeTable) CreateRealTimeTable(null, Items.Values.ToList(), "", ValueColumnSize);

            }
            catch (Exception e)
            {
                LogTrace.WriteError("21041201 - There was an exception trying to verify the SQL tables. Exception: " + e.Message);
            }


            return true;
        }

        /// <summary>
        /// Loads every Servers row and gives each configured server the ServerID of the row with
        /// the same computer browse path and identifier as its Alias. Servers without such a row
        /// are inserted in a single batch of statements. Exceptions are logged and not rethrown.
        /// </summary>
        private void CheckServersTable(List<EServer> _servers)
        {
            try
            {

                List<ItemTable> ItemTables = new List<ItemTable>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = @"SELECT ServerID
                                    ,Computer
                                    ,ProgID
                                        FROM " + UserFriendlyName + @".Servers";

                    while (_CurrentQuery != "") Thread.Sleep(100);

                    // Columns come back in SELECT order (ServerID, Computer, ProgID), which the
                    // indexes below rely on.
                    List<List<string>> lResult = _CurrentRead.ToList();

                    if (lResult != null && lResult.Count() > 0)
                    {
                        foreach (List<string> lItem in lResult)
                        {
                            ItemTable it = new ItemTable();

                            it.sServerID = lItem[0];
                            it.sComputer = lItem[1];
                            it.sProgID = lItem[2];

                            ItemTables.Add(it);
                        }
                    }

                    _bWaitingForResponse = false;
                }

                List<EServer> newServersToTable = new List<EServer>();

                foreach (EServer _in in _servers)
                {
                    bool bExists = false;
                    foreach (ItemTable it in ItemTables)
                    {
                        // When several rows match, the ServerID of the last one wins.
                        if (it.sComputer == _in.Computer.BrowsePath && it.sProgID == _in.GetIdentifier())
                        {
                            bExists = true;
                            _in.Alias = it.sServerID;
                        }
                    }
                    if (!bExists)
                    {
                        // An unmatched server keeps any alias it already has; an empty one
                        // defaults to UserFriendlyName.
                        if (_in.Alias == null || _in.Alias == "") _in.Alias = _in.UserFriendlyName;
                        newServersToTable.Add(_in);

                        // The new row is also added to the in-memory list, so a later server in
                        // _servers with the same computer and identifier matches it: with two such
                        // servers, only the first is inserted and the second takes its alias.
                        ItemTable it = new ItemTable();
                        it.sServerID = _in.Alias;
                        it.sComputer = _in.Computer.BrowsePath;
                        it.sProgID = _in.GetIdentifier();
                        ItemTables.Add(it);
                    }


                }

                string CommandStr = "";
                foreach (EServer _in in newServersToTable)
                {
                    if (_in.Alias == null || _in.Alias == "") _in.Alias = _in.UserFriendlyName;

                    // Each value goes through SqlEscape and single quotes, and a null value such
                    // as a missing Description is written as an empty string. The table name is
                    // not qualified, so it resolves in the current database of _SQLConnection.
                    CommandStr = CommandStr + @"Insert INTO Servers (ServerID, Description, ProgID, GUID, `Separator`, Computer) Values('" + SqlEscape(_in.Alias) + "','" + SqlEscape(_in.Description) + "','" + SqlEscape(_in.GetIdentifier()) + "','" + SqlEscape(_in.AppID) + "','" + SqlEscape(_in.DirectoryPathSeparator) + "','" + SqlEscape(_in.Computer.BrowsePath) + "');";
                }

                // All inserts go as one string of semicolon-separated statements in a single
                // handoff; nothing is sent when every server already has a row.
                if (CommandStr != "")
                {
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = CommandStr;

                        while (_CurrentQuery != "") Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("22092201 - Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Registers items that arrive at run time, where each pair maps an SQLItem key to its
        /// source item value. A source item is new when no Items row has its browse path under its
        /// server's Alias. Each new pair gets a row whose ID is the SQLItem's alias, and a pair
        /// whose key is not an SQLItem is only logged. Null or empty input returns at once, without
        /// a query.
        /// </summary>
        private void CheckItemsTableFromLiveNEW(Dictionary<EItem, EItem> newitempack)
        {
            if (newitempack == null || newitempack.Count == 0) return;

            List<ItemTable> ItemTables = new List<ItemTable>();

            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _bReadQuery = true;
                // The read columns are ID, Server ID and Path, in that order; Server ID needs
                // backquotes because of its space.
                _CurrentQuery = @"SELECT ID
                                        ,`Server ID`
                                        ,Path
                                            FROM " + UserFriendlyName + @".Items";

                while (_CurrentQuery != "") Thread.Sleep(100);

                List<List<string>> lResult = _CurrentRead.ToList();

                if (lResult != null && lResult.Count() > 0)
                {
                    foreach (List<string> lItem in lResult)
                    {
                        ItemTable it = new ItemTable();

                        it.sItemID = lItem[0];
                        it.sServerID = lItem[1];
                        it.sItemPath = lItem[2];

                        ItemTables.Add(it);
                    }
                }

                _bWaitingForResponse = false;
            }

            Dictionary<EItem, EItem> newItemsTotable = new Dictionary<EItem, EItem>();

            foreach (KeyValuePair<EItem, EItem> _pack in newitempack)
            {
                EItem _in = _pack.Value;

                bool bExists = false;
                foreach (ItemTable it in ItemTables)
                {
                    // A row matches only when both its path and its Server ID equal the source
                    // item's BrowsePath and its server's current Alias.
                    if (it.sItemPath == _in.BrowsePath && it.sServerID == _in.Server.Alias)
                    {
                        bExists = true;
                    }
                }
                if (!bExists)
                {
                    newItemsTotable.Add(_pack.Key, _pack.Value);
                }
            }

            string CommandStr = "";
            foreach (KeyValuePair<EItem, EItem> _pack in newItemsTotable)
            {
                if (_pack.Key is SQLItem)
                {
                    EItem _in = _pack.Value;
                    SQLItem _sql = _pack.Key as SQLItem;

                    // An SQLItem without an alias takes the source item's UserFriendlyName, and
                    // that alias becomes the row ID.
                    if (_sql.Alias == null || _sql.Alias == "") _sql.Alias = _in.UserFriendlyName;

                    // Value, Quality and TimeStamp start as SQL NULL; a null DataType is written
                    // as an empty string because SqlEscape returns null for it.
                    CommandStr = CommandStr + @"Insert INTO Items (ID, Name, Path, `Server ID`, Value, Quality, TimeStamp, DataType) Values('" + SqlEscape(_sql.Alias) + "','" + SqlEscape(_in.GetOriginalName) + "','" + SqlEscape(_in.BrowsePath) + "','" + SqlEscape(_in.Server.Alias) + "',null,null,null,'" + SqlEscape(_in.Properties.DataType?.ToString()) + "');";

                }
                else
                {
                    LogTrace.WriteImportantInfo("22112402 There was an error trying to check the items table");
                }
            }

            if (CommandStr != "")
            {
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = CommandStr;

                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
            }

        }


        /// <summary>
        /// Called from VerifyTables for every server's item list; an item is new when no Items row
        /// has its browse path under its server's Alias. The row ID is the alias of the
        /// DestinationItem of the item's EVirtualItem tag, while the name, path and server come
        /// from the item itself. There is no catch here, so a failure ends in the handler of
        /// VerifyTables.
        /// </summary>
        private void CheckItemsTable(Dictionary<EServer, List<EItem>> _items)
        {
            List<ItemTable> ItemTables = new List<ItemTable>();

            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _bReadQuery = true;
                _CurrentQuery = @"SELECT ID
                                        ,`Server ID`
                                        ,Path
                                            FROM " + UserFriendlyName + @".Items";

                while (_CurrentQuery != "") Thread.Sleep(100);

                List<List<string>> lResult = _CurrentRead.ToList();

                if (lResult != null && lResult.Count() > 0)
                {
                    foreach (List<string> lItem in lResult)
                    {
                        ItemTable it = new ItemTable();

                        it.sItemID = lItem[0];
                        it.sServerID = lItem[1];
                        it.sItemPath = lItem[2];

                        ItemTables.Add(it);
                    }
                }

                _bWaitingForResponse = false;
            }

            List<EItem> newItemsTotable = new List<EItem>();

            foreach (KeyValuePair<EServer, List<EItem>> _pack in _items)
            {
                foreach (EItem _in in _pack.Value)
                {
                    EItem he = _in;

                    bool bExists = false;
                    foreach (ItemTable it in ItemTables)
                    {
                        if (it.sItemPath == he.BrowsePath && it.sServerID == he.Server.Alias)
                        {
                            bExists = true;
                        }
                    }
                    if (!bExists)
                    {
                        newItemsTotable.Add(he);
                    }
                }
            }

            string CommandStr = "";
            foreach (EItem _in in newItemsTotable)
            {
                // An item whose Tag is not an EVirtualItem gets no row, only a log line.
                if (_in.Tag is EVirtualItem)
                {
                    EItem _sql = (_in.Tag as EVirtualItem).DestinationItem;

                    // Defaulting the alias changes the destination item itself, so it keeps the
                    // same alias that is used as the row ID.
                    if (_sql.Alias == null || _sql.Alias == "") _sql.Alias = _sql.UserFriendlyName;

                    CommandStr = CommandStr + @"Insert INTO Items (ID, Name, Path, `Server ID`, Value, Quality, TimeStamp, DataType) Values('" + SqlEscape(_sql.Alias) + "','" + SqlEscape(_in.GetOriginalName) + "','" + SqlEscape(_in.BrowsePath) + "','" + SqlEscape(_in.Server.Alias) + "',null,null,null,'" + SqlEscape(_in.Properties.DataType?.ToString()) + "');";

                }
                else
                {
                    LogTrace.WriteImportantInfo("22112402 There was an error trying to check the items table");
                }
            }

            if (CommandStr != "")
            {
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = CommandStr;

                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
            }

        }

        /// <summary>
        /// Turns each value of sNameColumn in table sTable of this server's database into an
        /// SQLItem whose alias is the trimmed name and whose group query selects the name and value
        /// columns of the whole table. For example, table Tags with name column TagName, value
        /// column Val and a row " Pump1 " gives alias Pump1 and the query select TagName,Val from
        /// &lt;db&gt;.Tags. Items already stored under the same identifier are kept, not replaced.
        /// </summary>
        public void CreateTableItems(string sTable, string sNameColumn, string sValueColumn)
        {
            try
            {
                string query = "select " + sNameColumn + " from " + UserFriendlyName + "." + sTable;

                List<List<string>> lResult = new List<List<string>>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = query;

                    while (_CurrentQuery != "") Thread.Sleep(100);

                    lResult = _CurrentRead.ToList();

                    if (lResult != null && lResult.Count() > 0)
                    {
                        foreach (List<string> lItem in lResult)
                        {
                            string _item = lItem[0].Trim();

                            SQLItem si = new SQLItem(this, _item);
                            si.Query = "select " + sNameColumn + "," + sValueColumn + " from " + UserFriendlyName + "." + sTable;
                            si.GroupQuery = true;
                            si.Alias = _item;
                            if (!Items.ContainsKey(si.GetItemIdentifier())) Items.Add(si.GetItemIdentifier(), si);
                            // HasItems is set only when at least one row was read; an empty table
                            // leaves it and Items unchanged.
                            HasItems = true;
                        }
                    }

                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                // If a failure happens partway through, the items added before it stay in Items.
                LogTrace.WriteError("Could not connect to sSymbolQuery database because: " + e.Message);
            }
        }

        /// <summary>
        /// Looks for sTable in the SHOW TABLES listing of the current database of _SQLConnection,
        /// comparing names case-insensitively; any exception is logged and gives false.
        /// </summary>
        public bool CheckIfTableExists(string sTable)
        {
            bool bresult = false;
            try
            {
                string SQLCmd = "SHOW TABLES";

                List<List<string>> lResult = new List<List<string>>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = SQLCmd;

                    while (_CurrentQuery != "") Thread.Sleep(100);

                    lResult = _CurrentRead.ToList();

                    if (lResult.Count > 0)
                    {
                        foreach (List<string> Line in lResult)
                        {
                            if (Line[0].ToLower() == sTable.ToLower())
                            {
                                LogTrace.WriteImportantInfo("21072750 - The Sql database exists: " + UserFriendlyName);
                                bresult = true;
                            }
                        }
                    }

                    _bWaitingForResponse = false;
                }
            }

            catch (Exception)
            {
                LogTrace.WriteError("20062901 - There was an error trying to start SqlDependency so reading updates will not be enabled.");
            }

            return bresult;
        }

        /// <summary>
        /// Aborts both worker threads, closes _SQLConnection and marks the server disconnected even
        /// if closing throws. The thread fields stay set, so the next Connect takes its Abort
        /// branch for each of them.
        /// </summary>
        public override void Disconnect()
        {
            try //abort the query thread
            {
                if (_ExecuteNonQueryThread != null) _ExecuteNonQueryThread.Abort();
                if (_ExecuteAbortThread != null) _ExecuteAbortThread.Abort();
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081611 - There was a problem trying to stop the query thread. Exception: " + e.Message);
            }

            if (_SQLConnection != null)
            {
                try
                {
                    _SQLConnection.Close();
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + e.Message);
                }
            }

            State = ServerState.Disconnected;
            Connected = false;
        }

        /// <summary>
        /// Every property change, Done included, is passed on to the base handler after the switch.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            switch (edata.PropertyName)
            {
                case "Done":
                    List<EItem> _doneitems = sender as List<EItem>;
                    foreach (EItem _doneItem in _doneitems)
                    {
                    } 
                    break;
                default:
                    break;
            }

            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Reports success without reading or changing any item.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return true;
        }

        /// <summary>
        /// Reads each item's last value, quality and time by its alias from the history table the
        /// archive writes its rows to (the Items table without one); an item without a row comes
        /// back Bad. The subscription dictionary is filled but never used for the result.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> Items)
        {
            Dictionary<ISubscription, ISubscription> Subscriptions = new Dictionary<ISubscription, ISubscription>();

            Dictionary<EItem, ItemContainer> containers = new Dictionary<EItem, ItemContainer>();

            // A missing or closed connection triggers Connect first; if Connected is still false
            // afterwards, every item below comes back Bad without a query.
            if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open) Connect();
            // For a historical table that is not Excel-friendly, the newest row for the ID by
            // TimeStamp is read; otherwise the single row for the ID in the Items table. The
            // item's Alias is bound as the @id parameter.
            string query = bHistoricalTable && !bHistoricalExcelFriendly
                ? "SELECT Value, Quality, TimeStamp FROM " + UserFriendlyName + "." + TableName + " WHERE ID = @id ORDER BY TimeStamp DESC LIMIT 1"
                : "SELECT Value, Quality, TimeStamp FROM " + UserFriendlyName + ".Items WHERE ID = @id";
            foreach (EItem _item in Items)
            {
                ItemContainer container = new ItemContainer(_item, Opc.Ua.StatusCodes.Bad);
                // The query worker only uses the connection for a caller that holds oWriteLock.
                if (Connected)
                    lock (oWriteLock)
                    {
                        try
                        {
                            using (var command = new MySqlConnector.MySqlCommand(query, _SQLConnection))
                            {
                                command.Parameters.AddWithValue("@id", _item.Alias);
                                using (var reader = command.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        ItemProperties props = _item.Properties;
                                        props.Value = reader.IsDBNull(0) ? null : reader.GetValue(0);
                                        // Quality is read as text and parsed as an unsigned
                                        // integer; a NULL or non-numeric value falls back to 192,
                                        // e.g. DBNull converts to an empty string and fails the
                                        // parse.
                                        props.SetQuality(uint.TryParse(Convert.ToString(reader.GetValue(1)), out uint quality) ? quality : 192u);
                                        // A NULL time stamp leaves SourceTimestamp as it was in
                                        // the properties taken from the item.
                                        if (!reader.IsDBNull(2)) props.SourceTimestamp = reader.GetDateTime(2);
                                        _item.SetProperties(props);
                                        // Only a row that was actually read turns the container
                                        // Good; no row or a caught exception keeps the Bad one.
                                        container = new ItemContainer(_item, Opc.Ua.StatusCodes.Good);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogTrace.WriteError("The read of " + _item.Alias + " from " + UserFriendlyName + " failed. Exception: " + e.Message);
                        }
                    }
                // Passing the same EItem instance twice makes Add throw an ArgumentException,
                // which is not caught here.
                containers.Add(_item, container);
            }
            

            foreach (EItem _item in Items)
            {
                // An item read without a subscription (from the client) has none to note.
                if (_item.Subscription != null && !Subscriptions.ContainsKey(_item.Subscription))
                {
                    Subscriptions.Add(_item.Subscription, _item.Subscription);
                }
            }

            List<ItemContainer> toReturn = containers.Values.ToList();

            return toReturn;
        }

        /// <summary>
        /// Removes the entry keyed by the subscription's Name from the class's Subscriptions
        /// collection, not from the local dictionary in ReadItems; a null argument ends in the
        /// logged catch.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            try
            {
                ISubscription subscription;
                Subscriptions.TryRemove(Subscription.Name, out subscription);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081212 - There was an exception in Remove Subscription. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Joins the elements' ToString texts with ", ", e.g. {1, 2, 3} gives "1, 2, 3", and an
        /// empty array gives "". TrimEnd also strips commas and spaces that end the last element
        /// itself, so {"a", "b,"} gives "a, b". A value that is not an array, or a null element,
        /// throws.
        /// </summary>
        public static string FormatArrayValue(object ovalue)
        {
            string value = "";
            foreach (object o in (ovalue as Array))
            {
                value = value + o.ToString() + ", ";
            }
            value = value.TrimEnd(',', ' ');

            return value;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a single-quoted MySQL literal, e.g.
        /// a'b\c becomes a''b\\c. A null value gives null, which string concatenation treats as
        /// empty.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return value?.ToString().Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Turns a value into SQL literal text. Signed integers, byte, finite single and double, and decimal
        /// go in bare (numbers with a point) unless bForceQuotes is set; everything else, arrays
        /// included, is escaped and put in single quotes.
        /// </summary>
        public string GetValueAsString(object Value, bool bForceQuotes)
        {
            string _strValue = "";
            string _strType = "";
            if (Value != null)
                _strType = Value.GetType().Name;

            // Null becomes the quoted text 'null', a string literal and not SQL NULL.
            if (Value == null)
            {
                return "'null'";
            }
            // The text is chosen by kind: arrays through FormatArrayValue, bools as True or False,
            // an event notification as its message, an HDA value collection as its first value
            // (empty when there is none or reading it fails), and anything else through ToString.
            if (Value.GetType().IsArray)
                _strValue = FormatArrayValue(Value);
            else if (Value.GetType() == typeof(bool))
                _strValue = (bool)Value == true ? "True" : "False";
            else if (Value.GetType() == typeof(Opc.Ae.EventNotification))
                _strValue = ((Opc.Ae.EventNotification)Value).Message.ToString();
            else if (Value.GetType() == typeof(Opc.Hda.ItemValueCollection))
            {
                if ((Value as Opc.Hda.ItemValueCollection).Count > 0)
                {
                    try
                    {
                        _strValue = (Value as Opc.Hda.ItemValueCollection)[0].Value.ToString();
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("21081213- There was an exception in get value as string. Exception: " + e.Message);
                        _strValue = "";
                    }
                }
                else
                    _strValue = "";
            }
            else _strValue = Value.ToString();

            // Quoting is on by default and only the type cases below that clear it give bare text;
            // type names come from Type.Name, e.g. Int32, which is lowercased to int32.
            bool bQuote = true;
            try
            {
                // Array type names end in [], e.g. Int32[]; no element-type case clears bQuote, so
                // arrays are always quoted.
                if (_strType.Contains("[]"))
                {
                    bQuote = true;

                    string _type = _strType.ToLower().Remove(_strType.Length - 2, 2);

                    switch (_type)
                    {
                        case "datetime":
                            break;
                        case "byte":
                            break;

                        case "sbyte":
                            break;

                        case "int32":
                            break;

                        case "uint32":
                            break;

                        case "int16":
                            break;

                        case "uint16":
                            break;

                        case "int64":
                            break;

                        case "uint64":
                            break;

                        case "single":
                            break;

                        case "double":
                            break;

                        case "char":
                            break;

                        case "boolean":
                            break;

                        case "object":
                            break;

                        case "eventnotification":
                            break;

                        case "string":
                            break;

                        case "decimal":
                            break;

                        default:
                            break;
                    }
                }
                else
                {

                    // The bare types are byte, int32, int16, int64, decimal and finite single or
                    // double; e.g. 42 as Int32 gives 42, while a uint of 7 gives '7', since the
                    // unsigned types other than byte stay quoted.
                    switch (_strType.ToLower())
                    {
                        case "datetime":
                            break;
                        case "byte":
                            bQuote = false;
                            break;

                        case "sbyte":
                            break;

                        case "int":
                        case "int32":
                            bQuote = false;
                            break;

                        case "uint32":
                            break;

                        case "int16":
                            bQuote = false;
                            break;

                        case "uint16":
                            break;

                        case "long":
                        case "int64":
                            bQuote = false;
                            break;

                        case "uint64":
                            break;

                        case "single":
                            // A float or double is bare only when it is finite, so NaN or infinity
                            // is written as quoted text, e.g. double.NaN gives 'NaN'.
                            bQuote = float.IsNaN((float)Value) || float.IsInfinity((float)Value);
                            break;

                        case "double":
                            bQuote = double.IsNaN((double)Value) || double.IsInfinity((double)Value);
                            break;

                        case "char":
                            break;

                        case "bool":
                        case "boolean":
                            bQuote = true;
                            break;

                        case "object":
                            break;

                        case "eventnotification":
                            break;

                        case "string":
                            break;

                        case "decimal":
                            bQuote = false;
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081215 - There was an exception get value as string. Exception: " + e.Message);
            }

            // bForceQuotes only matters for the bare types, e.g. 42 with it set gives '42'. Bare
            // double, float and decimal values are rewritten with the invariant culture so the
            // decimal separator is a point, e.g. 3.5 stays 3.5 under a culture that writes 3,5.
            // Bare integers keep their ToString text.
            if (bQuote)
                _strValue = "'" + SqlEscape(_strValue) + "'";
            else if (bForceQuotes)
                _strValue = "'" + SqlEscape(_strValue) + "'";
            else if (Value is double || Value is float || Value is decimal)
                _strValue = Convert.ToString(Value, CultureInfo.InvariantCulture);

            return _strValue;
        }

    }
}
