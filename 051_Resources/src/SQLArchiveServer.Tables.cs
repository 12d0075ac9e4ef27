/*
 * Keeps the SQL archive's Items table in step with the items being archived, builds items from
 * other tables, reads and subscribes to items, and renders values as SQL literals. Every query
 * here uses one handshake under oWriteLock. A method sets _CurrentSQLConnection, the waiting and
 * read flags and _CurrentQuery, then sleeps in 100 ms steps until _CurrentQuery is cleared. For
 * reads it then copies the rows out of _CurrentRead. Because the lock is held through the wait,
 * only one of these queries runs at a time and each caller blocks until its own finishes. Text
 * placed inside SQL literals goes through EscapeSqlLiteral or GetValueAsString, which both double
 * single quotes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Opc.Ae;

using Opc.Hda;


using Resources.InterProcess;

namespace Resources
{
    public partial class SQLArchiveServer : Resources.EServer, Resources.IBufferedWrite, Resources.InterProcess.IForward, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s; callers add the surrounding quotes, and a null value yields null, which
        /// string concatenation renders as nothing.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// Adds a row to the Items table for each archived item, across every server in _items,
        /// that has no row with the same path and server alias yet. Existing rows are read first,
        /// then all inserts are sent together as one batch of semicolon-separated statements.
        /// </summary>
        private void CheckItemsTableOLD(Dictionary<EServer, List<EItem>> _items)
        {
            List<ItemTable> lItemsRead = new List<ItemTable>();

            List<EItem> lCheckItems;

            string sQuery;

            lock (oWriteLock)
            {
                // _CurrentQuery is written last and then polled every 100 ms until it becomes
                // empty, which marks the query as done; holding oWriteLock through the wait keeps
                // other methods from overwriting these shared fields mid-query.
                _CurrentSQLConnection = _SQLConnection;

                _bWaitingForResponse = true;
                _bReadQuery = true;
                _CurrentQuery = "SELECT [ID]\r\n                                    ,[Server ID]\r\n                                    ,[Path]\r\n                                        FROM " + UserFriendlyName + ".[dbo].[Items]";
                while (_CurrentQuery != "") Thread.Sleep(100);
                // Each row is a list of strings in SELECT column order, so index 0 is ID, 1 is
                // Server ID and 2 is Path; an empty table leaves lItemsRead empty, and every item
                // then gets an insert.
                List<List<string>> OutPut = _CurrentRead.ToList();

                if (OutPut != null && OutPut.Count() > 0)
                {
                    foreach (List<string> item in OutPut)
                    {
                        ItemTable it = new ItemTable();
                        it.sItemID = item[0];
                        it.sServerID = item[1];
                        it.sItemPath = item[2];
                        lItemsRead.Add(it);
                    }
                }

                // The waiting flag is cleared only after the rows have been copied into
                // lItemsRead.
                _bWaitingForResponse = false;
            }
            
            lCheckItems = new List<EItem>();

            // Matching uses BrowsePath and Server.Alias, not the ID column; e.g. an item with path
            // A.B on server S1 is skipped if any row has Path A.B and Server ID S1, whatever that
            // row's ID is. All rows are scanned for every item.
            foreach (KeyValuePair<EServer, List<EItem>> serv in _items)
            {
                foreach (EItem item in serv.Value)
                {
                    EItem itm = item;
                    bool bItemFound = false;
                    foreach (ItemTable item1 in lItemsRead)
                    {
                        if (item1.sItemPath == itm.BrowsePath && item1.sServerID == itm.Server.Alias)
                        {
                            bItemFound = true;
                        }
                    }
                    if (bItemFound == false)
                    {
                        lCheckItems.Add(item);
                    }
                }
            }

            sQuery = "";

            
            foreach (EItem item in lCheckItems)
            {
                // SQLItems use their own Settings.DatabaseAlias as the row ID; items whose Tag is
                // an EVirtualItem take the ID from the real item behind the virtual one; any other
                // item is only logged and gets no row.
                if (item is SQLItem)
                {
                    bool failsafe = false;
                    int failsafecount = 1;

                    // A null or empty alias falls back to the item's UserFriendlyName, and the
                    // value is written back into the item's settings, so later code sees the same
                    // ID that is inserted.
                    if ((item as SQLItem).Settings.DatabaseAlias == null || (item as SQLItem).Settings.DatabaseAlias == "")
                        (item as SQLItem).Settings.DatabaseAlias = item.UserFriendlyName;

                    while (failsafe)
                    {
                        bool bFound = false;

                        foreach (ItemTable itemtable in lItemsRead)
                        {
                            if (itemtable.sItemID == (item as SQLItem).Settings.DatabaseAlias)
                                bFound = true;
                        }

                        if (bFound)
                        {
                            (item as SQLItem).Settings.DatabaseAlias = item.UserFriendlyName + " " + failsafecount.ToString();
                            failsafe = true;
                        }
                        else
                            failsafe = false;
                    }

                    // Value, Quality and TimeStamp start as a single space each; Name comes from
                    // GetOriginalName and DataType from the item's properties, all escaped and
                    // quoted.
                    sQuery += "Insert INTO Items (ID, Name, Path, [Server ID], Value, Quality, TimeStamp, DataType) Values('" + EscapeSqlLiteral((item as SQLItem).Settings.DatabaseAlias) + "','" + EscapeSqlLiteral(item.GetOriginalName) + "','" + EscapeSqlLiteral(item.BrowsePath) + "','" + EscapeSqlLiteral(item.Server.Alias) + "',' ',' ',' ','" + EscapeSqlLiteral(item.Properties.DataType) + "');";
                }
                else if (item.Tag is EVirtualItem)
                {
                    EItem tempEItem;
                    // The destination is taken as a CSVItem when it is one and otherwise as a
                    // SQLItem, then looked up in Items by its Alias to reach the instance that
                    // owns the settings.
                    if ((item.Tag as EVirtualItem).DestinationItem is CSVItem)
                        tempEItem = (item.Tag as EVirtualItem).DestinationItem as CSVItem;
                    else
                        tempEItem = (item.Tag as EVirtualItem).DestinationItem as SQLItem;

                    EItem realitem = Items[tempEItem.Alias];

                    bool failsafe = false;

                    int failsafecount = 1;

                    // Same default as for plain SQLItems, but applied to the real item's settings,
                    // so the virtual item's row uses its destination's ID.
                    if ((realitem as SQLItem).Settings.DatabaseAlias == null || (realitem as SQLItem).Settings.DatabaseAlias == "")
                        (realitem as SQLItem).Settings.DatabaseAlias = realitem.UserFriendlyName;

                    while (failsafe)
                    {
                        bool bFound = false;

                        foreach (ItemTable itemtable in lItemsRead)
                        {
                            if (itemtable.sItemID == (realitem as SQLItem).Settings.DatabaseAlias)
                                bFound = true;
                        }

                        if (bFound)
                        {
                            item.Alias = item.UserFriendlyName + " " + failsafecount.ToString();
                            failsafe = true;
                        }
                        else
                            failsafe = false;
                    }

                    // For virtual items the row ID is the real item's DatabaseAlias, while the
                    // Path column holds the virtual item's own Alias rather than its BrowsePath.
                    sQuery += "Insert INTO Items (ID, Name, Path, [Server ID], Value, Quality, TimeStamp, DataType) Values('" + EscapeSqlLiteral((realitem as SQLItem).Settings.DatabaseAlias) + "','" + EscapeSqlLiteral(item.GetOriginalName) + "','" + EscapeSqlLiteral(item.Alias) + "','" + EscapeSqlLiteral(item.Server.Alias) + "',' ',' ',' ','" + EscapeSqlLiteral(item.Properties.DataType) + "');";
                }
                else
                {
                    Debugging.LogTrace.WriteImportantInfo("22112402 There was an error trying to check the items table");
                }
            }
            // Nothing is sent when every item already has a row. This write does not set
            // _bReadQuery and does not read _CurrentRead.
            if (sQuery != "")
            {
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;

                    _bWaitingForResponse = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Same reconciliation as CheckItemsTableOLD, but over a map of pairs: the key is matched
        /// against existing rows by BrowsePath and server alias, and a missing key gets a row whose
        /// ID is the key's Alias while Name, Path, Server ID and DataType come from the value item.
        /// </summary>
        private void CheckItemsTableFromLiveNEW(Dictionary<EItem, EItem> newitempack)
        {
            List<ItemTable> lItemsRead = new List<ItemTable>();

            Dictionary<EItem, EItem> lCheckItems;

            string sQuery;

            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;

                _bWaitingForResponse = true;
                _bReadQuery = true;
                // Reads every existing row once; locking and 100 ms polling work as in
                // CheckItemsTableOLD.
                _CurrentQuery = "SELECT [ID]\r\n                                    ,[Server ID]\r\n                                    ,[Path]\r\n                                        FROM " + UserFriendlyName + ".[dbo].[Items]";

                while (_CurrentQuery != "") Thread.Sleep(100);
                List<List<string>> OutPut = _CurrentRead.ToList();


                if (OutPut != null && OutPut.Count() > 0)
                {
                    foreach (List<string> item in OutPut)
                    {
                        ItemTable it = new ItemTable();
                        it.sItemID = item[0];
                        it.sServerID = item[1];
                        it.sItemPath = item[2];
                        lItemsRead.Add(it);
                    }
                }

                _bWaitingForResponse = false;
            }
            // lCheckItems collects the pairs with no matching row, and the insert loop below walks
            // only those. Every SQLItem key whose path and server pair is missing gets an INSERT.
            lCheckItems = new Dictionary<EItem, EItem>();

            foreach (KeyValuePair<EItem, EItem> item in newitempack)
            {
                EItem itm = item.Key;
                bool bItemFound = false;

                foreach (ItemTable item1 in lItemsRead)
                {
                    if (item1.sItemPath == itm.BrowsePath && item1.sServerID == itm.Server.Alias)
                    {
                        bItemFound = true;
                    }
                }
                if (bItemFound == false)
                {
                    lCheckItems.Add(item.Key, item.Value);
                }
            }

            sQuery = "";

            foreach (KeyValuePair<EItem, EItem> item in lCheckItems)
            {
                // Only pairs whose key is a SQLItem are inserted; other keys are logged and
                // skipped.
                if (item.Key is SQLItem)
                {
                    EItem itemcompare = item.Value;
                    EItem itemKey = item.Key as SQLItem;

                    bool failsafe = false;

                    int failsafecount = 1;

                    // A key without an Alias takes the value item's UserFriendlyName, so a key
                    // with an empty alias paired with an item named Pump1 gets the row ID Pump1,
                    // and the key object keeps that alias afterwards.
                    if (itemKey.Alias == null || itemKey.Alias == "")
                        itemKey.Alias = itemcompare.UserFriendlyName;

                    while (failsafe)
                    {
                        bool bFound = false;

                        foreach (ItemTable itemtable in lItemsRead)
                        {
                            if (itemtable.sItemID == itemKey.Alias)
                                bFound = true;
                        }

                        if (bFound)
                        {
                            itemcompare.Alias = itemcompare.UserFriendlyName + " " + failsafecount.ToString();
                            failsafe = true;
                        }
                        else
                            failsafe = false;
                    }

                    // The ID comes from the key and every other column from the value, so the key
                    // fixes the row's identity and the value describes it.
                    sQuery += "Insert INTO Items (ID, Name, Path, [Server ID], Value, Quality, TimeStamp, DataType) Values('" + EscapeSqlLiteral(itemKey.Alias) + "','" + EscapeSqlLiteral(itemcompare.GetOriginalName) + "','" + EscapeSqlLiteral(itemcompare.BrowsePath) + "','" + EscapeSqlLiteral(itemcompare.Server.Alias) + "',' ',' ',' ','" + EscapeSqlLiteral(itemcompare.Properties.DataType) + "');";
                }
                else
                {
                    Debugging.LogTrace.WriteImportantInfo("22112402 There was an error trying to check the items table");
                }
            }
            if (sQuery != "")
            {
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;

                    _bWaitingForResponse = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Turns each row of a name column in another table of this database into a SQLItem; every
        /// created item carries the same group query that selects both the name and value columns
        /// for the whole table. Names are trimmed, and a name already in Items keeps its existing
        /// item.
        /// </summary>
        public void CreateTableItems(string sTable, string sNameColumn, string sValueColumn)
        {
            try
            {
                // Table and column names go into the SQL text as given, with the database taken
                // from UserFriendlyName; e.g. table Tags and column TagName on a server named
                // Archive give select TagName from Archive.dbo.Tags.
                string sSQL = "select " + sNameColumn + " from " + UserFriendlyName + ".dbo." + sTable;
                List<List<string>> lTable = new List<List<string>>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;

                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = sSQL;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    lTable = _CurrentRead.ToList();
                    if (lTable != null && lTable.Count() > 0)
                    {
                        foreach (List<string> item in lTable)
                        {
                            // Only the name column is selected, so item[0] is the name, and its
                            // trimmed text is both the item's name and its key in Items.
                            string sAlias = item[0].Trim();
                            SQLItem sqlitem = new SQLItem(this, sAlias);
                            sqlitem.Query = "select " + sNameColumn + "," + sValueColumn + " from " + UserFriendlyName + ".dbo." + sTable;
                            sqlitem.GroupQuery = true;
                            sqlitem.Alias = sAlias;
                            if (!Items.ContainsKey(sqlitem.Alias)) Items.Add(sqlitem.Alias, sqlitem);

                            // HasItems is set only when at least one row came back; an empty table
                            // leaves it unchanged.
                            HasItems = true;
                        }
                    }
                    _bWaitingForResponse = false;
                };
                return;
            }
            catch (Exception e)
            {
                // Any failure, such as an unknown table or column, is logged, and items added
                // before the exception stay in Items.
                Debugging.LogTrace.WriteError("Could not connect to sSymbolQuery database because: " + e.Message);
            }
        }
        /// <summary>
        /// Asks INFORMATION_SCHEMA.TABLES for a table with this name and returns true when at least
        /// one row comes back. The query has no database prefix or use statement, so it looks in
        /// the connection's current database; on an exception the result stays false.
        /// </summary>
        public bool CheckIfTableExists(string sTable)
        {
            bool bTableExists = false;
            try
            {
                string sSQL = "SELECT * FROM INFORMATION_SCHEMA.TABLES where TABLE_NAME = '" + EscapeSqlLiteral(sTable) + "'";
                List<List<string>> lTable = new List<List<string>>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;

                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = sSQL;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    lTable = _CurrentRead.ToList();
                    if (lTable.Count > 0)
                        bTableExists = true;

                    _bWaitingForResponse = false;
                };
                return bTableExists;
            }
            catch (Exception)
            {
                Debugging.LogTrace.WriteError("20062901 - There was an error trying to start SqlDependency so reading updates will not be enabled.");
            }
            return bTableExists;
        }
        /// <summary>
        /// Reports whether the table's columns, apart from TimeStamp, differ from the aliases of
        /// this server's items; the check compares sorted lists, so order does not matter but
        /// counts do.
        /// </summary>
        public bool CheckRealTimeTableIfOutDated(string sTable)
        {
            bool bTableIsOutDated = true;
            try
            {
                // The use statement switches to this server's database first, so the column lookup
                // is made there rather than in the connection's current database.
                string sSQL = "use " + UserFriendlyName + "; SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = '" + EscapeSqlLiteral(sTable) + "'";
                List<List<string>> lTable = new List<List<string>>();
                List<string> lColumns = new List<string>();
                List<string> lItems = new List<string>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;

                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = sSQL;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    lTable = _CurrentRead.ToList();
                    if (lTable.Count > 0)
                    {
                        foreach (List<string> item in lTable)
                        {
                            string sAlias = item[0].Trim();
                            // TimeStamp is excluded from the comparison, so a table with columns
                            // TimeStamp, A and B matches items A and B.
                            if (sAlias != "TimeStamp") lColumns.Add(sAlias);
                        }
                    }

                    _bWaitingForResponse = false;
                };
                foreach (KeyValuePair<string, EItem> kvp in Items)
                {
                    lItems.Add(kvp.Value.Alias);
                }
                // Both lists are sorted with the same default comparer before SequenceEqual, e.g.
                // columns B, A and aliases A, B both become A, B, so the table is not outdated; an
                // extra or missing column, or a repeated alias, makes the lists differ and returns
                // true.
                lColumns.Sort();
                lItems.Sort();
                if (Enumerable.SequenceEqual(lColumns, lItems)) bTableIsOutDated = false;
                else bTableIsOutDated = true;
            }
            catch (Exception)
            {
                Debugging.LogTrace.WriteError("20062901 - There was an error trying to start SqlDependency so reading updates will not be enabled.");
            }
            // A failed query keeps the initial true, so an error reads as an outdated table.
            return bTableIsOutDated;
        }
        /// <summary>
        /// Disconnect the SQL Server connection
        /// </summary>
        public override void Disconnect()
        {
            // Each worker thread is stopped only if it exists; an exception while stopping is
            // logged and the connection is still closed.
            try
            {
                _ForcingAbortFromDisconnect = true;
                if (_ExecuteNonQueryThread != null)
                    _ExecuteNonQueryThread.Abort();
                if (_ExecuteAbortThread != null)
                    _ExecuteAbortThread.Abort();
                if (_ExecuteLiveThread != null)
                    _ExecuteLiveThread.Abort();
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("21081611 - There was a problem trying to stop the query thread. Exception: " + ex.Message);
            }
            if (_SQLConnection != null)
            {
                try
                {
                    _SQLConnection.Close();
                }
                catch (Exception exc)
                {
                    Debugging.LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + exc.Message);
                }
            }
            // The state becomes Disconnected even when closing the connection threw.
            State = ServerState.Disconnected;
        }

        /// <summary>
        /// A property changed event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="edata">The edata.</param>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            // Only ServerConnection changes do work here; every property change, handled or not,
            // is then passed to the base class.
            switch (edata.PropertyName)
            {
                case "ServerConnection":
                    if (Connected)
                    {
                        Queue<string> returnitems = new Queue<string>();
                        // On connect, the realtimerequest callback supplies a name-to-value map.
                        // Entries whose key is one of this server's items queue their value.
                        // LiveUpdate turns that queue into item containers, and the items from
                        // those containers go to realtimeupdate.
                        if (realtimerequest != null)
                        {
                            Dictionary<string, string> requestitems = realtimerequest();
                            foreach (KeyValuePair<string, string> item in requestitems)
                            {
                                if (Items.ContainsKey(item.Key))
                                {
                                    returnitems.Enqueue(item.Value);
                                }
                            }

                            List<ItemContainer> itemlist = LiveUpdate(returnitems);
                            List<EItem> passlist = new List<EItem>();
                            foreach (ItemContainer item in itemlist)
                            {
                                passlist.Add(item.Item);
                            }
                            realtimeupdate(passlist);
                        }
                    }
                    break;
                case "Done":
                    List<EItem> olist = sender as List<EItem>;
                    foreach (EItem item in olist)
                    {
                    }
                    break;
                default:
                    break;
            }
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Returns true without fetching any properties, whatever getvalues is.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return true;
        }

        /// <summary>
        /// Collects the distinct subscriptions of the given items, with a dictionary used as a set,
        /// and asks each SQLSubscription among them to read ID, Value, TimeStamp and Quality for
        /// the whole Items table of DatabaseName over the shared connection. This method adds
        /// nothing to the returned list.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> Items)
        {
            Dictionary<ISubscription, ISubscription> lSubs = new Dictionary<ISubscription, ISubscription>();
            List<ItemContainer> lios = new List<ItemContainer>();
            foreach (EItem item in Items)
            {
                if (!lSubs.ContainsKey(item.Subscription))
                {
                    lSubs.Add(item.Subscription, item.Subscription);
                }
            }
            // The Where clause drops subscriptions of other types before the cast in the loop.
            foreach (SQLSubscription item in lSubs.Values.Where(t => t is SQLSubscription))
            {
                item.ReadTable(this._SQLConnection, @"select ID, Value, TimeStamp, Quality from " + DatabaseName + ".dbo.Items");
            }
            return lios;
        }

        /// <summary>
        /// Removes the subscription by its Name; a name that is not present is ignored, and
        /// exceptions are logged instead of thrown.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            try
            {
                ISubscription outsubscription;
                Subscriptions.TryRemove(Subscription.Name, out outsubscription);
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("21081212 - There was an exception in Remove Subscription. Exception: " + e.Message);
            }

        }

        /// <summary>
        /// Joins the elements' ToString values with commas and trims trailing commas and spaces,
        /// e.g. {1, 2, 3} gives 1,2,3 and an empty array gives an empty string. The argument must
        /// be an array: anything else makes the as cast null and the loop throws.
        /// </summary>
        public static string FormatArrayValue(object ovalue)
        {
            String sValue = "";
            foreach (object item in ovalue as Array)
            {
                sValue += item.ToString() + ",";
            }
            sValue = sValue.TrimEnd(',', ' ');
            return sValue;
        }
        /// <summary>
        /// Renders a value as SQL text: Byte, Int16, Int32, Int64, Single, Double and Decimal
        /// values stay bare unless bForceQuotes is set, while every other type, arrays included, is
        /// wrapped in single quotes with embedded quotes doubled. For example 5 gives 5, 5 with
        /// bForceQuotes gives '5', a DateTime gives its ToString text in quotes, and new int[] {1,
        /// 2} gives '1,2'.
        /// </summary>
        public string GetValueAsString(object Value, bool bForceQuotes)
        {
            string sReturn = "";
            string sType = "";
            if (Value != null) sType = Value.GetType().Name;

            // A null value and a value whose text is empty both give the empty literal '' whatever
            // the type.
            if (Value == null || Value.ToString() == "")
            {
                return "''";
            }
            else
            {
                // This chain picks the text; the type-name switch further down decides only
                // whether that text gets quoted.
                if (Value.GetType().IsArray)
                {
                    sReturn = FormatArrayValue(Value);
                }
                else if (Value.GetType() == typeof(bool))
                {
                    sReturn = (bool)Value ? "True" : "False";
                }
                else if (Value.GetType() == typeof(EventNotification))
                {
                    sReturn = ((EventNotification)Value).Message.ToString();
                }
                else if (Value.GetType() == typeof(ItemValueCollection))
                {
                    // Only the first value of a collection is used; an empty collection or a
                    // failed read gives an empty string, which is then quoted as ''.
                    if ((Value as ItemValueCollection).Count > 0)
                    {
                        try
                        {
                            sReturn = (Value as ItemValueCollection)[0].Value.ToString();
                        }
                        catch (Exception e)
                        {
                            Debugging.LogTrace.WriteError("21081213- There was an exception in get value as string. Exception: " + e.Message);
                            sReturn = "";
                        }
                    }
                    else
                        sReturn = "";
                }
                else
                {
                    sReturn = Value.ToString();
                }
                bool bAdd = true;

                try
                {
                    // sType is the runtime Type.Name, such as Int32, Double or Int32[]; array
                    // names keep bAdd true, so arrays are always quoted.
                    if (sType.Contains("[]"))
                    {
                        bAdd = true;
                        String sTypeEdit = sType.ToLower().Remove(sType.Length - 2, 2);
                        switch (sTypeEdit)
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
                        // Only the numeric names in this switch clear bAdd; unsigned types, SByte,
                        // Char, DateTime, Boolean and unknown names stay quoted.
                        switch (sType.ToLower())
                        {
                            case "datetime":
                                break;
                            case "byte":
                                bAdd = false;
                                break;
                            case "sbyte":
                                break;
                            case "int":
                            case "int32":
                                bAdd = false;
                                break;
                            case "uint32":
                                break;
                            case "int16":
                                bAdd = false;
                                break;
                            case "uint16":
                                break;
                            case "long":
                            case "int64":
                                bAdd = false;
                                break;
                            case "uint64":
                                break;
                            case "single":
                                bAdd = false;
                                break;
                            case "double":
                                bAdd = false;
                                break;
                            case "char":
                                break;
                            case "bool":
                            case "boolean":
                                bAdd = true;
                                break;
                            case "object":
                                break;
                            case "eventnotification":
                                break;
                            case "string":
                                // Strings have their quotes doubled once when quoted below.
                                // For example, a'b becomes 'a''b'.
                                bAdd = true;
                                break;
                            case "decimal":
                                bAdd = false;
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("21081215 - There was an exception get value as string. Exception: " + e.Message);
                }
                // bAdd and bForceQuotes quote the same way; an unquoted numeric is returned as its
                // plain ToString text.
                if (bAdd)
                    sReturn = "'" + sReturn.Replace("'", "''") + "'";
                else if (bForceQuotes)
                {
                    sReturn = "'" + sReturn.Replace("'", "''") + "'";
                }
                return sReturn;
            }
        }

        /// <summary>
        /// Subscribes items and marks them asynchronous, then queues one information message
        /// describing the subscription. An empty list returns false before anything changes.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> items, ref int iUpdateRate)
        {
            if (items.Count == 0)
                return false;
            // For a custom database each item is cast to SQLItem, and each one with a query joins
            // a subscription keyed by the update rate's text; AddSubscription may change
            // iUpdateRate through ref, and SubscribeRate records the value it leaves.
            if (CustomDB)
            {
                foreach (SQLItem item in items)
                {
                    if (item.Query != null && item.Query != "")
                    {
                        string suprate = iUpdateRate.ToString();
                        ISubscription isubscription;
                        bool isnew = false;
                        isubscription = AddSubscription(suprate, true, ref iUpdateRate, ref isnew);
                        if (!isnew) AddDataChangedEvent(isubscription);
                        // A null subscription stops the method with false; items handled earlier
                        // in the loop stay subscribed.
                        if (isubscription == null)
                            return false;

                        SubscribeRate = iUpdateRate;
                        // Items are added and enabled one at a time, each in its own one-element
                        // list.
                        isubscription.AddItems(new List<EItem> { item });
                        isubscription.EnableItems(new List<EItem> { item }, true);
                    }
                }
            }
            // Every item not in the Fail state is marked Asynchronous, including items without a
            // query and items on a non-custom database.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].State != EItem.ItemState.Fail)
                    items[i].State = EItem.ItemState.Asynchronous;
            }
            if (items.Count == 0)
                return false;

            ResourceInfo MessageArgumentsInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            MessageArgumentsInfo.Source = this.GetType().Name;
            // A single item gets a message naming it, and several items get a count instead; both
            // forms take the server and computer from the first item, so with mixed servers only
            // the first item's server is named.
            if (items.Count() == 1)
            {
                MessageArgumentsInfo.ComputerName = items[0].Server.Computer.UserFriendlyName;
                MessageArgumentsInfo.DestinationComputerName = null;
                MessageArgumentsInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
                MessageArgumentsInfo.ErrorCode = 0x87000000;
                MessageArgumentsInfo.Description = "Subscribed to \"" + items[0].UserFriendlyName + "\" from " + items[0].Server.UserFriendlyName + " on " + items[0].Server.Computer.UserFriendlyName
                    + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                MessageArgumentsInfo.Date = System.DateTime.Now;
            }
            else
            {
                MessageArgumentsInfo.ComputerName = items[0].Server.Computer.UserFriendlyName;
                MessageArgumentsInfo.DestinationComputerName = null;
                MessageArgumentsInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
                MessageArgumentsInfo.ErrorCode = 0x87000000;
                MessageArgumentsInfo.Description = "Subscribed " + items.Count().ToString() + " items from " + items[0].Server.UserFriendlyName + " on " +
                    items[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                MessageArgumentsInfo.Date = System.DateTime.Now;
            }
            this.ResourceInfo.EnqueueIfUnique(MessageArgumentsInfo);

            Debugging.LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }
    }
}
