/*
 * Archives item values to a SQL Server database and keeps its subscriptions, wide history tables
 * and stored XML configuration in step with the items it tracks. Each query built here goes
 * through one hand-off. The caller takes oWriteLock and sets _CurrentSQLConnection,
 * _bWaitingForResponse and _CurrentQuery, plus _bReadQuery for reads. It then sleeps in 100 ms
 * steps until _CurrentQuery is cleared back to an empty string, and reads rows from _CurrentRead
 * or the row count from _iAffectedRows. ReSubscribeItems rebuilds subscriptions from a snapshot,
 * WriteItemsBuffered flattens buffered values into one write, and the item-added methods add table
 * columns before registering new items.
 */
using Debugging;
using Opc.Da;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Lifetime;
using System.Security.Policy;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Resources
{
    public partial class SQLArchiveServer : EServer, IBufferedWrite, InterProcess.IForward, IXmlSerializable
    {
        /// <summary>
        /// Rebuilds every subscription from a snapshot of its items, then recreates and refills
        /// each one. FinishedResubscribing is false for the whole run and becomes true only at the
        /// end, so other code can tell a rebuild is in progress.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            // Cleared first so anything polling the flag sees the rebuild as started before any
            // subscription is touched.
            FinishedResubscribing = false;
            // Maps each old subscription object to a copy of its item list. ClearSubscriptions
            // would otherwise leave nothing to rebuild from.
            Dictionary<ISubscription, List<EItem>> dicSubscriptions = new Dictionary<ISubscription, List<EItem>>();
            // Holds subscriptions that could not be recreated, so that the old objects can be put
            // back under their names afterwards.
            Dictionary<ISubscription, List<EItem>> dicBadSubscriptions = new Dictionary<ISubscription, List<EItem>>();

            foreach(ISubscription subscription in this.Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                // Copies the items into a new list so the snapshot does not depend on the
                // subscription's own collection once it is cleared.
                dicSubscriptions.Add(subscription, new List<EItem>(subscription.Items));
            }

            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            // Must run after the snapshot loop above, because after this call this.Subscriptions
            // no longer lists the old subscriptions.
            this.ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");

            LogTrace.WriteInfo("17060204 - Subscription list: " + dicSubscriptions.Count().ToString());

            // Each snapshot entry is handled on its own, so one failed subscription does not stop
            // the others from being rebuilt.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in dicSubscriptions)
            {
                //Get what the old update rate was, since Add subscription relies on checking the server options
                if (kvp.Key.Name.ToLower().Contains("system"))
                {
                    // Any subscription whose name contains "system" in any letter case is left out
                    // of the rebuild. It is also not added to dicBadSubscriptions.
                    continue;
                }

                bool bNewDataChanged = false;
                // Passed by ref into AddSubscription, which may change it. The old value is only
                // the starting point.
                int UpdateRate = kvp.Key.UpdateRate;

                LogTrace.WriteInfo("17060205 - AddSubscription: " + kvp.Value.Count().ToString());
                // The as-cast turns any non-SQLSubscription result into null as well. Both cases
                // take the failure path below.
                SQLSubscription sub = this.AddSubscription(kvp.Key.Name, kvp.Key.Enabled, ref UpdateRate, ref bNewDataChanged) as SQLSubscription;
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + kvp.Value.Count().ToString());
                // A failed recreate keeps the original subscription and its item list for the
                // restore loop at the end. None of its items are re-added.
                if (sub == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    dicBadSubscriptions.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    // bNewDataChanged comes back from AddSubscription. When it is still false, the
                    // data-changed handler is attached here so that the new subscription reports
                    // value changes.
                    if (!bNewDataChanged)
                    {
                        LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + kvp.Value.Count().ToString());
                        this.AddDataChangedEvent(sub);
                        LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + kvp.Value.Count().ToString());
                    }

                    // One try covers the whole item block of a subscription. An exception partway
                    // through the per-item loop therefore skips that subscription's remaining
                    // items, but not the later subscriptions.
                    try
                    {
                        // GroupEnable false means items are added one by one, so a bad item fails
                        // alone instead of failing the whole group.
                        if (this.Options.GroupEnable == false)
                        {
                            foreach (EItem item in kvp.Value)
                            {
                                // A one-element list is used so the same AddItems/EnableItems
                                // calls work for one item at a time.
                                List<EItem> items = new List<EItem> { item };
                                LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + items.Count().ToString());
                                // A false return from AddItems is treated as failure. Items that
                                // ended in the Fail state are then pruned from ActiveItems.
                                if (items.Count == 0 || !sub.AddItems(items))
                                {
                                    LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + items.Count().ToString());
                                    this.ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                    // Only a full failure skips enabling. Here the list holds one
                                    // item, so this is true whenever that single item is in Fail.
                                    // A false result from AddItems with the item not in Fail still
                                    // falls through to EnableItems.
                                    if (items.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                    {
                                        // When every item failed, one ResourceInfo entry is moved
                                        // onto the server, and the next item is tried.
                                        this.ResourceInfo.EnqueueIfUnique(items.First().ResourceInfo.Dequeue());
                                        continue;
                                    }
                                }


                                LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + items.Count().ToString());
                                // Only items flagged Enabled are enabled. The second argument is
                                // passed as true on every path in this method.
                                sub.EnableItems(items.Where(i => i.Enabled).ToList(),true);
                                LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + items.Count().ToString());
                            }
                        }
                        else
                        {
                            // Grouped mode: the whole snapshot list for the subscription is added
                            // in one AddItems call.
                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + kvp.Value.Count().ToString());
                            // An empty snapshot list counts as failure without calling AddItems.
                            // TrueForAll on an empty list is true, so the branch below is taken
                            // and First() is then called on the empty list.
                            if (kvp.Value.Count == 0 || !sub.AddItems(kvp.Value))
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + kvp.Value.Count().ToString());
                                this.ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                // Partial failure, for example 2 of 5 items in Fail, does not skip
                                // the subscription. The code goes on to enable the enabled items
                                // of all five.
                                if (kvp.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    // When every item in the group failed, the next
                                    // subscription is tried.
                                    this.ResourceInfo.EnqueueIfUnique(kvp.Value?.First().ResourceInfo.Dequeue());
                                    continue;
                                }
                            }

                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + kvp.Value.Count().ToString());
                            // Items whose add failed are still in kvp.Value. Only the Enabled flag
                            // filters this list.
                            sub.EnableItems(kvp.Value.Where(i=>i.Enabled).ToList(),true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + kvp.Value.Count().ToString());
                        }

                    }
                    catch (Exception ex)
                    {
                        // Logs and swallows the exception, so the loop continues with the next
                        // subscription.
                        LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + ex.ToString());
                    }
                }
            }

            // Runs after all rebuild attempts. It re-registers each failed subscription's original
            // object under its old name.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in dicBadSubscriptions)
            {
                // TryAdd leaves an existing entry alone. If a subscription with the same name was
                // already added above, the old object is not put back.
                this.Subscriptions.TryAdd(kvp.Key.Name, kvp.Key);
            }

            // Set only after the restore loop, so observers see the final subscription set once
            // the flag turns true.
            FinishedResubscribing = true;

            // Raises a change for "CalculationServerInputConnected" so bound listeners re-read it
            // after the rebuild.
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }

        /// <summary>
        /// Returns the stored Credentials object itself. Nothing is copied here.
        /// </summary>
        public CommonInterfaces.ServerCredentials GetCredentials()
        {
            return this.Credentials;
        }

        /// <summary>
        /// Writes every buffered value of the given items in one WriteItems call. Returns true when
        /// the connection is usable and false otherwise. All of it runs under BufferedLock, so two
        /// calls never interleave.
        /// </summary>
        public bool WriteItemsBuffered(List<EItem> Items)
        {

            lock (this.BufferedLock)
            {
                List<ItemContainer> ItemContainers = new List<ItemContainer>();
                // All three conditions are needed: a connection object, an Open ADO.NET state, and
                // the server's own Connected flag. If any is missing, the else branch runs.
                if (_SQLConnection != null && _SQLConnection.State == ConnectionState.Open && this.Connected)
                {
                    Dictionary<EItem, int> _ItemBufferCount = new Dictionary<EItem, int>();
                    foreach (EItem Item in Items)
                    {
                        // Snapshots the buffer into an array first, so items the buffer gains
                        // during the loop are not seen here.
                        ItemVQT[] BufferedItems = Item.BufferedValues.Cast<ItemVQT>().ToArray();
                        _ItemBufferCount.Add(Item, BufferedItems.Count());
                        foreach (var ret in BufferedItems)
                        {
                            // Each buffered sample becomes one container with its value, status
                            // code and source timestamp. For example, items with 3 and 2 buffered
                            // values give 5 containers.
                            ItemContainer Container = new ItemContainer(Item, ret.Value, ret.StatusCode, ret.SourceTimeStamp);
                            ItemContainers.Add(Container);
                        }
                    }

                    // A single call carries all containers from all items. True is returned once
                    // WriteItems returns, and nothing here checks what it did.
                    this.WriteItems(ItemContainers);
                    return true;
                }
                else
                {
                    // When no write is possible, every passed item gets Bad quality and ResultID
                    // 1, so consumers see that its value was not archived.
                    foreach (EItem Item in Items)
                    {
                        Item.Properties.SetQuality((uint)Quality.Bad.QualityBits);
                        Item.Properties.ResultID = 1;
                    }

                    // The state moves to Reconnecting only from Asynchronous, and only when the
                    // connection is missing or not Open. A connection that is Open while Connected
                    // is false leaves the state as it is.
                    if (State == ServerState.Asynchronous && _SQLConnection?.State != ConnectionState.Open)
                        State = ServerState.Reconnecting;

                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the whole contents of the XMLFiles table with one row per dictionary entry. The
        /// key is the file name and the text of the XDocument is the XDOC value. The table is
        /// created first if it is missing.
        /// </summary>
        public void SaveConfigurationToSQL(Dictionary<string, System.Xml.Linq.XDocument> xmlfiles)
        {
            string strTablename = "XMLFiles";
            // The create step runs outside the try below, so an exception there reaches the caller
            // instead of being logged.
            if (!this.CheckIfTableExists(strTablename))
            {
                var query = "";
                // The "use" line switches to the database named by UserFriendlyName before the
                // create. The queries below instead use three-part names such as db.dbo.XMLFiles.
                query = "use " + this.UserFriendlyName + ";\r\n" +
                                @"                                create table " + strTablename + "\r\n" +
                                @"                                (
                                    Filename varchar(100) NOT NULL,
                                    XDOC nvarchar(MAX) NOT NULL
                                )";

                // The lock is held while waiting, so other senders on oWriteLock queue until this
                // query has been taken and cleared.
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = this._SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = query;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
                _bWaitingForResponse = false;
            }

            try
            {
                var query = "";
                // Deletes all existing rows before the inserts, so the table ends up holding
                // exactly the entries passed in.
                query = "delete from " + this.UserFriendlyName + ".dbo." + strTablename + ";";

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = this._SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = query;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
                _bWaitingForResponse = false;

                // Each file is sent as its own insert, with a separate lock and wait for every
                // row.
                foreach(KeyValuePair<string, System.Xml.Linq.XDocument> kvp in xmlfiles)
                {
                    // Single quotes are doubled to fit inside SQL string literals. For example, a
                    // key of a'b.xml is sent as 'a''b.xml'. The XML is stored as the text from
                    // XDocument.ToString().
                    query = "insert into " + this.UserFriendlyName + ".dbo." + strTablename + " values ('" + kvp.Key.Replace("'", "''") + "','" + kvp.Value.ToString().Replace("'", "''") + "');";

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = this._SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = query;
                        while (_CurrentQuery != "") Thread.Sleep(100);
                    }
                    _bWaitingForResponse = false;
                }

            }
            catch (Exception ex)
            {
                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + ex.ToString());
            }
        }
        /// <summary>
        /// Reads every row of XMLFiles back into a dictionary that maps file names to parsed
        /// documents. This is the reverse of SaveConfigurationToSQL.
        /// </summary>
        public Dictionary<string, System.Xml.Linq.XDocument> LoadFromSQL()
        {
            Dictionary<string, System.Xml.Linq.XDocument> dicFiles = new Dictionary<string, System.Xml.Linq.XDocument>();
            // Column order matters, because the loop below reads Filename from index 0 and XDOC
            // from index 1.
            var query = "select Filename, XDOC from " + this.UserFriendlyName + ".dbo.XMLFiles";
            List<List<string>> tempArchiveContents = new List<List<string>>();
            lock (oWriteLock)
            {
                _CurrentSQLConnection = this._SQLConnection;
                _bWaitingForResponse = true;
                // Marks this as a read, so the rows are expected in _CurrentRead after the wait.
                _bReadQuery = true;
                _CurrentQuery = query;
                while (_CurrentQuery != "") Thread.Sleep(100);
                // Copies the rows into a new list while still holding the lock, before another
                // query can reuse the shared buffer.
                tempArchiveContents = _CurrentRead.ToList();

                foreach (List<string> row in tempArchiveContents)
                {
                    // Nothing here catches exceptions, so malformed XML or a repeated Filename in
                    // dicFiles.Add throws to the caller.
                    System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(row[1]);
                    dicFiles.Add(row[0], doc);
                }
                

                _bWaitingForResponse = false;
            }

            return dicFiles;
        }


        /// <summary>
        /// Reads every MessageID in StoreAndForward and returns the last one parsed. It returns 0
        /// when the table is empty or the read fails before any row parses.
        /// </summary>
        private int CheckForLastMessageID()
        {
            int retval = 0;
            try
            {
                // The query has no ORDER BY, so "last" means the last row in the order the rows
                // come back.
                var query = @"SELECT S.MessageID
                    FROM " + this.UserFriendlyName + ".dbo.StoreAndForward S";

                List<List<string>> tempArchiveContents = new List<List<string>>();
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = this._SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = query;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    tempArchiveContents = _CurrentRead.ToList();

                    // Each row overwrites retval. With rows 4, 9 and 7 returned in that order, the
                    // result is 7.
                    foreach (List<string> row in tempArchiveContents)
                    {
                        string Message = row[0].Trim();
                        // A non-numeric value throws here. The catch below logs it, and retval
                        // keeps whatever the previous row set.
                        retval = Int32.Parse(Message);
                    }
                    _bWaitingForResponse = false;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers always get a number back.
                LogTrace.WriteError("22092001 - There was an error trying to check for the last message. Exception: " + ex.Message);
            }

            return retval;
        }

        /// <summary>
        /// Registers the input items, marks the server initialized and starts CatchUpThread in the
        /// background. It returns false on every path.
        /// </summary>
        public bool Initialize(Dictionary<string, EItem> _items, int lastknownmessagenumbersent)
        {
            // Must run before the thread starts, so CatchUpThread finds _InputInformation and
            // m_inputitemlookup already filled.
            AddInputItems(_items);
            this.bInitialized = true;
            // A background thread does not keep the process alive on shutdown. The Thread object
            // is not kept, so it cannot be joined or stopped from here.
            Thread t = new Thread(CatchUpThread);
            t.IsBackground = true;
            t.Start();

            return false;
        }
        /// <summary>
        /// Indexes the source items that feed this archive. Items are grouped by their originating
        /// server, and each archive item's alias is linked to the item that feeds it.
        /// </summary>
        public void AddInputItems(Dictionary<string, EItem> inputitems)
        {
            foreach (KeyValuePair<string, EItem> kvp in inputitems)
            {
                // SQLItem instances are skipped, so the archive's own items are never registered
                // as inputs.
                if (kvp.Value is SQLItem)
                    continue;

                // Creates the per-server list the first time a server is seen. Later items from
                // the same server are appended to it.
                if (!this._InputInformation.ContainsKey(kvp.Value.Server))
                    this._InputInformation.Add(kvp.Value.Server, new List<EItem>());
                this._InputInformation[kvp.Value.Server].Add(kvp.Value);

                // Links an input only when an archive item exists under the same dictionary key.
                // The lookup itself is keyed by that archive item's Alias.
                if (this.Items.ContainsKey(kvp.Key))
                {
                    EItem item = Items[kvp.Key];
                    // The indexer overwrites earlier entries, so when two inputs share an archive
                    // alias, the later one wins.
                    this.m_inputitemlookup[item.Alias] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Adds columns for new items to the wide HistoricalData and RealTimeData tables, then
        /// registers the items. Each item is added to Items only if no ALTER reported -1 and the
        /// server is connected.
        /// </summary>
        public void ReInitializeItemAdded(Dictionary<EItem, EItem> newitempack)
        {
            
            LogTrace.WriteImportantInfo("22102001 - ReInitialized called from new ItemAdded - " + newitempack.Count().ToString() + ". Current Items: " + Items.Count().ToString());
            bool result = false;

            // An empty pack returns right after logging, and no query is sent.
            if(newitempack.Count == 0)
                return;

            Dictionary<EServer, List<EItem>> OPCtoItem = new Dictionary<EServer, List<EItem>>();
            Dictionary<string, EItem> dicItemsAdded = new Dictionary<string, EItem>();

            // Keys whose Alias is already in Items are ignored. The rest are grouped by their
            // server and indexed by alias.
            foreach (KeyValuePair<EItem, EItem> kvp in newitempack)
                if (!this.Items.ContainsKey(kvp.Key.Alias))
                {
                    if (!OPCtoItem.ContainsKey(kvp.Key.Server))
                        OPCtoItem.Add(kvp.Key.Server, new List<EItem>());

                    // Indexed by alias, so a repeated alias keeps only the last item in
                    // dicItemsAdded. OPCtoItem, however, gets both.
                    dicItemsAdded[kvp.Key.Alias] = kvp.Key;
                    OPCtoItem[kvp.Key.Server].Add(kvp.Key);

                }

            // When the alias table is enabled, CheckItemsTable receives the new items.
            if (this.bAliasTable)
            {
                this.CheckItemsTable(dicItemsAdded);
            }

            // HistoricalData is altered only when both the historical table and its Excel-friendly
            // layout are enabled, where each alias is its own column.
            if (this.bHistoricalTable)
            {
                if (this.bHistoricalExcelFriendly)
                {

                    // Builds one ALTER with a column per new item. For items Temp as int32 and
                    // On]Off as bool, it adds "[Temp] INT NULL,[On]]Off] BIT NULL,". A ] inside an
                    // alias is doubled to fit in a bracketed name.
                    var query = "ALTER TABLE History.dbo.HistoricalData ADD ";
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                        foreach (EItem item in kvp.Value)
                        {
                            // Maps the .NET type name, lowercased, to a SQL column type. All
                            // integer widths use INT, single and double use FLOAT(38), char uses
                            // CHAR(ValueColumnSize), and byte, sbyte, string, object,
                            // eventnotification and any unknown type use varchar(ValueColumnSize).
                            switch (item.Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] DATETIME NULL,"; break;
                                case "byte":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "sbyte":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "int32":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint32":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "int16":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint16":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "int64":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint64":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "single":
                                case "double":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] FLOAT(38) NULL,"; break;
                                case "char":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] CHAR(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "boolean":
                                case "bool":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] BIT NULL,"; break;
                                case "object":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "eventnotification":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "string":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "decimal":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] DECIMAL(38) NULL,"; break;
                                default:
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            }
                        }


                    // Removes the final character of the query, which is the comma after the last
                    // column.
                    query = query.Remove(query.Length - 1, 1);
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = this._SQLConnection;
                        _bWaitingForResponse = true;
                        // The _iAffectedRows check after the wait decides whether the new items
                        // may be registered.
                        _CurrentQuery = query.ToString();
                        while (_CurrentQuery != "") Thread.Sleep(100);
                        // A -1 row count is what the query worker reports for a failed statement,
                        // so result marks that the ALTER failed.
                        if (_iAffectedRows == -1)
                        {
                            _bWaitingForResponse = false;
                            result = true;
                        }
                        else _bWaitingForResponse = false;
                    }
                }
            }

            // RealTimeData is altered whenever the real-time table is enabled, whatever the
            // historical layout.
            if (this.bRealTimeTable)
            {
                // Column types are mapped exactly as for HistoricalData above, so both tables get
                // matching definitions.
                var query = "ALTER TABLE History.dbo.RealTimeData ADD ";
                foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                    foreach (EItem item in kvp.Value)
                    {
                        switch (item.Properties.DataType.Name.ToLower())
                        {
                            case "datetime":
                                query += "[" + item.Alias.Replace("]", "]]") + "] DATETIME NULL,"; break;
                            case "byte":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "sbyte":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "int32":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint32":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "int16":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint16":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "int64":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint64":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "single":
                            case "double":
                                query += "[" + item.Alias.Replace("]", "]]") + "] FLOAT(38) NULL,"; break;
                            case "char":
                                query += "[" + item.Alias.Replace("]", "]]") + "] CHAR(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "boolean":
                            case "bool":
                                query += "[" + item.Alias.Replace("]", "]]") + "] BIT NULL,"; break;
                            case "object":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "eventnotification":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "string":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "decimal":
                                query += "[" + item.Alias.Replace("]", "]]") + "] DECIMAL(38) NULL,"; break;
                            default:
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                        }
                    }

                // Drops the comma after the last column, as for the historical query.
                query = query.Remove(query.Length - 1, 1);
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = this._SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = query.ToString();
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    if (_iAffectedRows == -1)
                    {
                        _bWaitingForResponse = false;
                        result = true;
                    }
                    else _bWaitingForResponse = false;
                }
            }

            // result is true when either ALTER reported -1. In that case, or while disconnected,
            // no item is added to Items.
            if(!result && this.Connected)
            {
                // Registers each new item under its alias. Items.Add throws if that alias is
                // already present.
                foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                    foreach (EItem item in kvp.Value)
                        this.Items.Add(item.Alias, item);
            }
        }
       
        /// <summary>
        /// Same column-adding flow as ReInitializeItemAdded, but it takes UAItems directly and
        /// never calls CheckItemsTable.
        /// </summary>
        public void ReInitializeItemAddedOLD(List<UAItem> _PossibleNewItems)
        {

            LogTrace.WriteImportantInfo("22102001 - ReInitialized called from new ItemAdded - " + _PossibleNewItems.Count().ToString() + ". Current Items: " + Items.Count().ToString());
            bool result = false;
            Dictionary<EServer, List<EItem>> OPCtoItem = new Dictionary<EServer, List<EItem>>();
            // Only UAItems whose Alias is not yet in Items are handled.
            foreach (UAItem item in _PossibleNewItems)
                if (!this.Items.ContainsKey(item.Alias))
                {
                    // Takes the table name from the first entry in Items. An empty Items, or a
                    // first value that is not a SQLItem, makes this line throw.
                    SQLItem itemtoadd = new SQLItem(this, item.UserFriendlyName, item.BrowsePath, (Items.ElementAt(0).Value as SQLItem).Settings.TableName, item.Properties);
                    itemtoadd.Alias = item.Alias;
                    if (!OPCtoItem.ContainsKey(item.Server))
                        OPCtoItem.Add(item.Server, new List<EItem>());
                    // The UAItem itself is grouped, and it is what ends up in Items below.
                    OPCtoItem[item.Server].Add(item);

                }
            // Same HistoricalData gate as in ReInitializeItemAdded: both the table flag and the
            // Excel-friendly flag must be set.
            if (this.bHistoricalTable)
            {
                if (this.bHistoricalExcelFriendly)
                {

                    var query = "ALTER TABLE History.dbo.HistoricalData ADD ";
                    foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                        foreach (EItem item in kvp.Value)
                        {
                            switch (item.Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] DATETIME NULL,"; break;
                                case "byte":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "sbyte":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "int32":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint32":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "int16":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint16":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "int64":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "uint64":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                                case "single":
                                case "double":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] FLOAT(38) NULL,"; break;
                                case "char":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] CHAR(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "boolean":
                                case "bool":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] BIT NULL,"; break;
                                case "object":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "eventnotification":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "string":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                                case "decimal":
                                    query += "[" + item.Alias.Replace("]", "]]") + "] DECIMAL(38) NULL,"; break;
                                default:
                                    query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            }
                        }


                    // Drops the comma after the last column before the query is sent.
                    query = query.Remove(query.Length - 1, 1);
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = this._SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = query.ToString();
                        while (_CurrentQuery != "") Thread.Sleep(100);
                        // A -1 row count is what the query worker reports for a failed statement.
                        if (_iAffectedRows == -1)
                        {
                            _bWaitingForResponse = false;
                            result = true;
                        }
                        else _bWaitingForResponse = false;
                    }
                }
            }

            // RealTimeData gets the same columns, built with the same type mapping.
            if (this.bRealTimeTable)
            {
                var query = "ALTER TABLE History.dbo.RealTimeData ADD ";
                foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                    foreach (EItem item in kvp.Value)
                    {
                        switch (item.Properties.DataType.Name.ToLower())
                        {
                            case "datetime":
                                query += "[" + item.Alias.Replace("]", "]]") + "] DATETIME NULL,"; break;
                            case "byte":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "sbyte":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "int32":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint32":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "int16":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint16":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "int64":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "uint64":
                                query += "[" + item.Alias.Replace("]", "]]") + "] INT NULL,"; break;
                            case "single":
                            case "double":
                                query += "[" + item.Alias.Replace("]", "]]") + "] FLOAT(38) NULL,"; break;
                            case "char":
                                query += "[" + item.Alias.Replace("]", "]]") + "] CHAR(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "boolean":
                            case "bool":
                                query += "[" + item.Alias.Replace("]", "]]") + "] BIT NULL,"; break;
                            case "object":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "eventnotification":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "string":
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                            case "decimal":
                                query += "[" + item.Alias.Replace("]", "]]") + "] DECIMAL(38) NULL,"; break;
                            default:
                                query += "[" + item.Alias.Replace("]", "]]") + "] varchar(" + ValueColumnSize.ToString() + ") NULL,"; break;
                        }
                    }

                query = query.Remove(query.Length - 1, 1);
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = this._SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = query.ToString();
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    if (_iAffectedRows == -1)
                    {
                        _bWaitingForResponse = false;
                        result = true;
                    }
                    else _bWaitingForResponse = false;
                }
            }

            // Items are added only when neither ALTER reported -1 and the server is connected.
            if (!result && this.Connected)
            {
                foreach (KeyValuePair<EServer, List<EItem>> kvp in OPCtoItem)
                    foreach (EItem item in kvp.Value)
                        this.Items.Add(item.Alias, item);
            }
        }
    }
}
