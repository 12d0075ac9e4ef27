/*
 * Keeps a MySQL archive server in step with its item sources. It rebuilds every subscription with
 * its items, writes buffered item values, and stores and reloads XML configuration documents in a
 * table. It also adds History columns when items are added, and replays stored history on a
 * background thread. Every SQL statement goes through one handshake under oWriteLock: the caller
 * sets _CurrentSQLConnection and _bWaitingForResponse (and _bReadQuery for reads), puts the text
 * in _CurrentQuery, then polls every 100 ms until that field reads empty; rows are then taken from
 * _CurrentRead and the outcome from _iAffectedRows. Initialize groups items by source server and
 * starts the thread that reconnects, finds the last stored MessageID and requests history from
 * there.
 */
using CommonInterfaces;
using Debugging;
using MySqlConnector;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xi.Contracts.Data;
using Resources.InterProcess;
using Newtonsoft.Json;
using Opc.Ua.Server;
using Opc.Da;

namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        /// <summary>
        /// Rebuilds every subscription from a snapshot of its items. FinishedResubscribing reads
        /// true only after every subscription was handled.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            FinishedResubscribing = false;

            // Snapshot of each subscription with a copy of its items, taken before
            // ClearSubscriptions so the items are still at hand afterwards; subscriptions that
            // cannot be recreated collect in the second map and are restored at the end.
            Dictionary<ISubscription, List<EItem>> dicSubscriptionItems = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> dicFailedSubscriptionItems = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription sub in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Name);
                // new List copies the item references, so later changes to sub.Items do not alter
                // the list being replayed below.
                dicSubscriptionItems.Add(sub, new List<EItem>(sub.Items));
            }

            // Remove all subscriptions
            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");
            LogTrace.WriteInfo("17060204 - Subscription list: " + dicSubscriptionItems.Count().ToString());



            foreach (KeyValuePair<ISubscription, List<EItem>> pair in dicSubscriptionItems)
            {
                // Names containing "system" in any letter case are neither recreated nor put into
                // the failed map, so this method does not restore them.
                if (pair.Key.Name.ToLower().Contains("system")) { continue; }

                bool exist = false;
                // The rate goes by ref so AddSubscription can hand back a revised value, and exist
                // reports whether a subscription under that name was already there.
                int requestedUpdateRate = pair.Key.UpdateRate;
                LogTrace.WriteInfo("17060205 - AddSubscription: " + pair.Value.Count().ToString());
                // The as-cast yields null for any result that is not a SQLSubscription, and that
                // null is handled the same way as a failed add.
                SQLSubscription subscription = AddSubscription(pair.Key.Name, pair.Key.Enabled, ref requestedUpdateRate, ref exist) as SQLSubscription;
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + pair.Value.Count().ToString());

                if (subscription == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    // The old subscription object and its items are kept so the subscription can
                    // be put back into Subscriptions after the loop.
                    dicFailedSubscriptionItems.Add(pair.Key, pair.Value);
                    continue;
                }
                // The data-changed handler is attached only when AddSubscription reported a newly
                // created subscription.
                if (!exist)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + pair.Value.Count().ToString());
                    AddDataChangedEvent(subscription);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + pair.Value.Count().ToString());
                }
                try
                {
                    // With grouping off, each item is added in its own single-element list, so a
                    // bad item only affects itself. With grouping on, the whole list goes in one
                    // call and a failure affects the whole subscription.
                    if (!Options.GroupEnable)
                    {
                        foreach (EItem item in pair.Value)
                        {
                            List<EItem> list = new List<EItem> { item };
                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + list.Count().ToString());
                            // The list always holds exactly one item here, so only the AddItems
                            // result decides whether this branch runs.
                            if (list.Count == 0 || !subscription.AddItems(list))
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + list.Count().ToString());
                                // Every item marked Fail is dropped from ActiveItems across the
                                // whole server, not only the item in this list.
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                // If every item in the attempt failed, the first item's
                                // ResourceInfo queue is rotated: its head is dequeued and queued
                                // again if unique, and the next item is tried.
                                if (list.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    ResourceInfo replacedRedundant = list.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(replacedRedundant);
                                    // continue moves on to the next item and skips the enable step
                                    // for this one. If AddItems returned false but the item is not
                                    // in state Fail, execution falls through and the item is still
                                    // enabled.
                                    continue;
                                }
                            }
                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + list.Count().ToString());
                            // Only items whose Enabled flag is set are passed to EnableItems;
                            // disabled items are added but not passed here.
                            subscription.EnableItems(list.Where(i => i.Enabled).ToList(), true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + list.Count().ToString());
                        }
                    }
                    else
                    {
                        LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + pair.Value.Count().ToString());
                        // Grouped path: all of the subscription's items go in one AddItems call,
                        // and an empty item list is treated as a failed add.
                        if (pair.Value.Count == 0 || !subscription.AddItems(pair.Value))
                        {
                            LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + pair.Value.Count().ToString());
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                            // For an empty list TrueForAll is true, so First() throws
                            // InvalidOperationException, which the catch below logs before the
                            // next subscription. If only some items failed, the rest are still
                            // enabled below even though AddItems returned false.
                            if (pair.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                ResourceInfo replacedRedundant = pair.Value?.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(replacedRedundant);
                                // continue here moves on to the next subscription, so none of this
                                // subscription's items are enabled.
                                continue;
                            }
                        }
                        LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + pair.Value.Count().ToString());
                        subscription.EnableItems(pair.Value.Where(i => i.Enabled).ToList(), true);
                        LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + pair.Value.Count().ToString());
                    }
                }
                catch (Exception e)
                {
                    // An exception ends only the current subscription's item work; the loop goes
                    // on with the next subscription.
                    LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e.ToString());
                }
            }


            foreach (KeyValuePair<ISubscription, List<EItem>> pair in dicFailedSubscriptionItems)
            {
                // Each failed subscription is put back as its old object under its name. TryAdd
                // leaves an existing entry alone if a subscription with that name is already
                // present.
                Subscriptions.TryAdd(pair.Key.Name, pair.Key);
            }



            FinishedResubscribing = true;
            // Listeners get a PropertyChanged event named CalculationServerInputConnected once
            // every subscription has been processed.
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }

        public CommonInterfaces.ServerCredentials GetCredentials()
        {
            return Credentials;
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it. For example, "a`b"
        /// becomes "`a``b`".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Flattens every buffered value of the given items into ItemContainers and writes them in
        /// one WriteItems call when the connection is open and the server is connected. Otherwise
        /// it marks the items bad and returns false. BufferedLock keeps two callers from
        /// interleaving.
        /// </summary>
        public bool WriteItemsBuffered(List<EItem> Items)
        {
            lock (BufferedLock)
            {
                List<ItemContainer> ics = new List<ItemContainer>();
                // All three conditions must hold. A null connection fails the first test, so its
                // State is never read.
                if (_SQLConnection != null && _SQLConnection.State == System.Data.ConnectionState.Open && this.Connected)
                {
                    Dictionary<EItem, int> dicHistoricalItemsCount = new Dictionary<EItem, int>();
               
                    foreach (EItem item in Items)
                    {
                        // Cast throws InvalidCastException if any buffered entry is not an
                        // ItemVQT.
                        ItemVQT[] vqts = item.BufferedValues.Cast<ItemVQT>().ToArray();
                        // Add throws ArgumentException if the same item appears twice in Items.
                        dicHistoricalItemsCount.Add(item, vqts.Count());
                        foreach (ItemVQT vqt in vqts)
                        {
                            // Each buffered value becomes one container that keeps its status and
                            // source timestamp. For example, items holding 3 and 2 buffered values
                            // give 5 containers in a single WriteItems call.
                            ItemContainer ic = new ItemContainer(item, vqt.Value, vqt.StatusCode, vqt.SourceTimeStamp);
                            ics.Add(ic);
                        }
                    }
                    WriteItems(ics);
                    // true reports only that a write was handed to WriteItems; no result from it
                    // is checked here.
                    return true;
                }

                else
                {
                    foreach (EItem item in Items)
                    {
                        // Items that could not be written get Bad quality bits and ResultID 1.
                        item.Properties.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                        item.Properties.ResultID = 1;
                    }
                    // Only an Asynchronous server whose connection is not open moves to
                    // Reconnecting. A null connection counts as not open because the
                    // null-conditional comparison yields null, which differs from Open. An open
                    // connection with Connected false leaves State unchanged.
                    if (State == EServer.ServerState.Asynchronous && _SQLConnection?.State != System.Data.ConnectionState.Open) State = EServer.ServerState.Reconnecting;
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the contents of the XMLFiles table in the database named UserFriendlyName with
        /// one row per document. It creates the table if it is missing, deletes every row, then
        /// inserts each file name and its XML text as a separate statement.
        /// </summary>
        public void SaveConfigurationToSQL(Dictionary<string, XDocument> xmlfiles)
        {
            string Table = "XMLFiles";
            if (!CheckIfTableExists(Table))
            {
                string insert = "";

                // The create statement switches to the database named by UserFriendlyName first,
                // because the table name carries no schema prefix.
                insert = @"use " + UserFriendlyName + @";
                                    create table " + Table + @"
                                    (
                                        Filename varchar(100) NOT NULL,
                                        XDOC nvarchar(MAX) NOT NULL
                                    )";

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    // The statement is handed over through _CurrentQuery. The loop below blocks,
                    // still holding oWriteLock, until that field reads empty again.
                    _CurrentQuery = insert;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
                _bWaitingForResponse = false;
            }

            // Only the delete and the inserts are inside this try; an exception while checking for
            // or creating the table reaches the caller.
            try
            {
                string insert = "";
                // Every existing row goes first, so documents absent from xmlfiles no longer
                // appear in the table afterwards.
                insert = "delete from " + UserFriendlyName + "." + Table + ";";
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = insert;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                }
                _bWaitingForResponse = false;

                foreach (KeyValuePair<string, XDocument> doc in xmlfiles)
                {
                    // Both the file name and the serialized XML are escaped with
                    // MySqlHelper.EscapeString before being placed between single quotes, so quote
                    // characters inside the XML do not end the literal.
                    insert = "insert into " + UserFriendlyName + "." + Table + " values ('" + MySqlHelper.EscapeString(doc.Key) + "','" + MySqlHelper.EscapeString(doc.Value.ToString()) + "');";

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = insert;
                        while (_CurrentQuery != "") Thread.Sleep(100);
                    }
                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                // Errors from the delete or any insert are logged and not rethrown; rows written
                // before the failure stay as they are.
                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Reads every row of XMLFiles and returns each second column parsed as XML, keyed by the
        /// first column.
        /// </summary>
        public Dictionary<string, XDocument> LoadFromSQL()
        {
            Dictionary<string, XDocument> _XDocuments = new Dictionary<string, XDocument>();

            string selectquery = 
                "select Filename, XDOC from " + UserFriendlyName + ".XMLFiles";
                
            List<List<string>> doc = new List<List<string>>();

            // The read and the parsing both happen inside oWriteLock, so no other statement can
            // start through the handshake until parsing finishes.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                // _bReadQuery marks this statement as a read, whose rows are then taken from
                // _CurrentRead.
                _bReadQuery = true;
                _CurrentQuery = selectquery;
                while (_CurrentQuery != "") Thread.Sleep(100);
                // ToList copies the returned rows into a new list before they are parsed.
                doc = _CurrentRead.ToList();
            
            foreach (List<string> s in doc)
            {
                // Column 0 is Filename and column 1 is XDOC, in the order of the select.
                // XDocument.Parse throws on malformed XML and Add throws on a repeated Filename;
                // either exception leaves this method.
                XDocument xd = XDocument.Parse(s[1]);
                _XDocuments.Add(s[0], xd);
            }
            _bWaitingForResponse = false;
            }

            return _XDocuments;
        }

        /// <summary>
        /// Returns the MessageID of the last row the select returns, or 0 when StoreAndForward has
        /// no rows.
        /// </summary>
        private int CheckForLastMessageID()
        {
            //Check SQL for MessageID
            int imessageid = 0;
            try
            {
                string query = @"SELECT S.MessageID
                        FROM " + UserFriendlyName + ".StoreAndForward S";

                List<List<string>> da = new List<List<string>>();

                // Same read handshake as in LoadFromSQL.
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _bReadQuery = true;
                    _CurrentQuery = query;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    da = _CurrentRead.ToList();


                    // Each row overwrites imessageid, and the query has no ORDER BY, so the result
                    // is whichever row comes last. Rows 5, 9, 7 return 7, not 9.
                    foreach (List<string> s in da)
                    {
                        string strmessageid = s[0].Trim();
                        // Int32.Parse throws on a non-numeric value. The catch then returns
                        // whatever earlier rows set; for example, rows 5 and x return 5.
                        imessageid = Int32.Parse(strmessageid);
                    }
                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("22092001 - There was an error trying to check for the last message. Exception: " + e.Message);
            }

            return imessageid;
        }

        /// <summary>
        /// Groups the supplied items by their source server into _InputInformation, appending to
        /// any lists already there, then starts the catch-up thread. It returns false in every
        /// case.
        /// </summary>
        public bool Initialize(Dictionary<string, EItem> _items, int lastknownmessagenumbersent)
        {
            foreach (EItem i in _items.Values.ToList())
            {
                if (!_InputInformation.ContainsKey(i.Server))
                {
                    _InputInformation.Add(i.Server, new List<EItem>());
                }
                _InputInformation[i.Server].Add(i);
            }

            // IsBackground lets the process exit while this thread is still looping.
            Thread th = new Thread(CatchUpThread);
            th.IsBackground = true;
            th.Start();

            return false;

        }

        /// <summary>
        /// Adds History columns for items in newitempack whose alias is not yet in Items. It
        /// registers them in Items only when no ALTER TABLE failed. The whole pack, including
        /// already-known aliases, still goes to CheckItemsTableFromLiveNEW.
        /// </summary>
        public void ReInitializeItemAdded(Dictionary<EItem, EItem> newitempack)
        {
            bool fail = false;
            // New items are grouped by source server. Only the dictionary keys are considered, and
            // keys whose alias is already in Items are skipped.
            Dictionary<EServer, List<EItem>> dicNewItems = new Dictionary<EServer, List<EItem>>();
            //Add new items to collection.
            foreach (KeyValuePair<EItem, EItem> s in newitempack)
                if (!Items.ContainsKey(s.Key.Alias))
                {
                    if (!dicNewItems.ContainsKey(s.Key.Server))
                    {
                        dicNewItems.Add(s.Key.Server, new List<EItem>());
                    }
                    dicNewItems[s.Key.Server].Add(s.Key);

                }

            if (this.bAliasTable)
            {
                CheckItemsTableFromLiveNEW(newitempack);

            }

            if (this.bHistoricalTable)
            {
                // HistoricalData gets per-item columns only in the Excel-friendly layout;
                // otherwise the historical table is not altered here.
                if (bHistoricalExcelFriendly)
                {
                    // One ALTER statement collects a column per new item. For aliases Temp
                    // (Double) and Run (Boolean), the final text is ALTER TABLE
                    // History.HistoricalData ADD `Temp` FLOAT(38) NULL,`Run` BIT NULL once the
                    // last character is removed.
                    string insert = "ALTER TABLE History.HistoricalData ADD ";
                    foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                    {
                        foreach (EItem item in pair.Value)
                        {
                            string column = QuoteIdentifier(item.Alias);
                            // DataType.Name is the CLR type name, lower-cased so "Double" matches
                            // "double". Byte, sbyte, string, object, eventnotification and any
                            // unlisted type become varchar of ValueColumnSize, and every column
                            // allows NULL.
                            switch (item.Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    insert += column + " DATETIME" + " NULL,";
                                    break;
                                case "byte":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "sbyte":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "int32":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                // Smaller unsigned types share the signed INT column type.
                                case "uint32":
                                    // now allow nulls
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "int16":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "uint16":
                                    // now allow nulls
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "int64":
                                    insert += column + " BIGINT" + " NULL,";
                                    break;
                                case "uint64":
                                    // now allow nulls
                                    insert += column + " BIGINT UNSIGNED" + " NULL,";
                                    break;
                                case "single":
                                case "double":
                                    insert += column + " FLOAT(38) NULL,";
                                    break;
                                case "char":
                                    insert += column + " CHAR(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "boolean":
                                case "bool":
                                    insert += column + " BIT" + " NULL,";
                                    break;
                                case "object":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "eventnotification":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "string":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "decimal":
                                    insert += column + " DECIMAL(38) NULL,";
                                    break;

                                default:
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                            }
                        }
                    }

                    // Remove drops the final character, which is the trailing comma whenever at
                    // least one column was appended.
                    insert = insert.Remove(insert.Length - 1, 1);

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = insert.ToString();
                        while (_CurrentQuery != "") Thread.Sleep(100);
                        // _iAffectedRows of -1 marks the ALTER as failed; the flag later keeps the
                        // new items out of Items.
                        if (_iAffectedRows == -1) { _bWaitingForResponse = false; fail = true; }
                        else _bWaitingForResponse = false;
                    }
                }
            }

            if (this.bRealTimeTable)
            {
                // RealTimeData is widened separately with the same column list and type mapping,
                // whether or not the historical ALTER ran or failed.
                string insert = "ALTER TABLE History.RealTimeData ADD ";
                foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                {
                    foreach (EItem item in pair.Value)
                    {
                        string column = QuoteIdentifier(item.Alias);
                        // Same type mapping as the HistoricalData branch above.
                        switch (item.Properties.DataType.Name.ToLower())
                        {
                            case "datetime":
                                insert += column + " DATETIME" + " NULL,";
                                break;
                            case "byte":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "sbyte":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "int32":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "uint32":
                                // now allow nulls
                                insert += column + " INT" + " NULL,";
                                break;
                            case "int16":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "uint16":
                                // now allow nulls
                                insert += column + " INT" + " NULL,";
                                break;
                            case "int64":
                                insert += column + " BIGINT" + " NULL,";
                                break;
                            case "uint64":
                                // now allow nulls
                                insert += column + " BIGINT UNSIGNED" + " NULL,";
                                break;
                            case "single":
                            case "double":
                                insert += column + " FLOAT(38) NULL,";
                                break;
                            case "char":
                                insert += column + " CHAR(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "boolean":
                            case "bool":
                                insert += column + " BIT" + " NULL,";
                                break;
                            case "object":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "eventnotification":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "string":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "decimal":
                                insert += column + " DECIMAL(38) NULL,";
                                break;

                            default:
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                        }
                    }
                }
                insert = insert.Remove(insert.Length - 1, 1);

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = insert.ToString();
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    // This ALTER runs even after a historical failure, so one table can gain
                    // columns that the other lacks; either failure sets fail.
                    if (_iAffectedRows == -1) { _bWaitingForResponse = false; fail = true; }
                    else _bWaitingForResponse = false;
                }
            }


            // New items are registered only if no ALTER failed and the server is connected.
            // Items.Add throws if two new items share an alias.
            if (!fail && this.Connected)
            {
                foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                {
                    foreach (EItem item in pair.Value)
                        this.Items.Add(item.Alias, item);
                }
            }
        }

        /// <summary>
        /// Runs the same column-adding flow as ReInitializeItemAdded, but takes a list of UAItems
        /// and passes only the grouped new items to CheckItemsTable.
        /// </summary>
        public void ReInitializeItemAddedOLD(List<UAItem> _PossibleNewItems)
        {
            LogTrace.WriteImportantInfo("22102001 - ReInitialized called from new ItemAdded - " + _PossibleNewItems.Count().ToString() + ". Current Items: " + Items.Count().ToString());

            bool fail = false;
            Dictionary<EServer, List<EItem>> dicNewItems = new Dictionary<EServer, List<EItem>>();
            //Add new items to collection.
            foreach (UAItem s in _PossibleNewItems)
                if (!this.Items.ContainsKey(s.Alias))
                {
                    // ElementAt(0) requires Items to hold at least one entry, and that entry's
                    // value must be a SQLItem. Otherwise the as-cast yields null and reading
                    // Settings throws NullReferenceException.
                    SQLItem i = new SQLItem((Resource)this, s.UserFriendlyName, s.BrowsePath, (this.Items.ElementAt(0).Value as SQLItem).Settings.TableName, s.Properties);
                    i.Alias = s.Alias;

                    if (!dicNewItems.ContainsKey(s.Server))
                    {
                        dicNewItems.Add(s.Server, new List<EItem>());
                    }
                    dicNewItems[s.Server].Add(s);
                }

            if (this.bAliasTable)
            {
                // Unlike ReInitializeItemAdded, the alias table check here receives only the new
                // items, grouped by server.
                CheckItemsTable(dicNewItems);

            }

            if (this.bHistoricalTable)
            {
                if (bHistoricalExcelFriendly)
                {
                    // Builds the same single ALTER statement as ReInitializeItemAdded, with one
                    // column per new item, and removes the trailing comma before running it.
                    string insert = "ALTER TABLE History.HistoricalData ADD ";
                    foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                    {
                        foreach (EItem item in pair.Value)
                        {
                            string column = QuoteIdentifier(item.Alias);
                            switch (item.Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    insert += column + " DATETIME" + " NULL,";
                                    break;
                                case "byte":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "sbyte":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "int32":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "uint32":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "int16":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "uint16":
                                    insert += column + " INT" + " NULL,";
                                    break;
                                case "int64":
                                    insert += column + " BIGINT" + " NULL,";
                                    break;
                                case "uint64":
                                    insert += column + " BIGINT UNSIGNED" + " NULL,";
                                    break;
                                case "single":
                                case "double":
                                    insert += column + " FLOAT(38) NULL,";
                                    break;
                                case "char":
                                    insert += column + " CHAR(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "boolean":
                                case "bool":
                                    insert += column + " BIT" + " NULL,";
                                    break;
                                case "object":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "eventnotification":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "string":
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                                case "decimal":
                                    insert += column + " DECIMAL(38) NULL,";
                                    break;

                                default:
                                    insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                    break;
                            }
                        }
                    }

                    insert = insert.Remove(insert.Length - 1, 1);

                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = insert.ToString();
                        while (_CurrentQuery != "") Thread.Sleep(100);
                        if (_iAffectedRows == -1) { _bWaitingForResponse = false; fail = true; }
                        else _bWaitingForResponse = false;
                    }
                }
            }

            // RealTimeData is altered whether or not the historical ALTER succeeded, with the same
            // type mapping.
            if (this.bRealTimeTable)
            {
                string insert = "ALTER TABLE History.RealTimeData ADD ";
                foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                {
                    foreach (EItem item in pair.Value)
                    {
                        string column = QuoteIdentifier(item.Alias);
                        switch (item.Properties.DataType.Name.ToLower())
                        {
                            case "datetime":
                                insert += column + " DATETIME" + " NULL,";
                                break;
                            case "byte":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "sbyte":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "int32":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "uint32":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "int16":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "uint16":
                                insert += column + " INT" + " NULL,";
                                break;
                            case "int64":
                                insert += column + " BIGINT" + " NULL,";
                                break;
                            case "uint64":
                                insert += column + " BIGINT UNSIGNED" + " NULL,";
                                break;
                            case "single":
                            case "double":
                                insert += column + " FLOAT(38) NULL,";
                                break;
                            case "char":
                                insert += column + " CHAR(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "boolean":
                            case "bool":
                                insert += column + " BIT" + " NULL,";
                                break;
                            case "object":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "eventnotification":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "string":
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                            case "decimal":
                                insert += column + " DECIMAL(38) NULL,";
                                break;

                            default:
                                insert += column + " varchar(" + ValueColumnSize.ToString() + ") NULL,";
                                break;
                        }
                    }
                }
                insert = insert.Remove(insert.Length - 1, 1);

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = insert.ToString();
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    if (_iAffectedRows == -1) { _bWaitingForResponse = false; fail = true; }
                    else _bWaitingForResponse = false;
                }
            }


            // As in ReInitializeItemAdded, a failed ALTER or a disconnected server leaves the new
            // items out of Items.
            if (!fail && this.Connected)
            {
                foreach (KeyValuePair<EServer, List<EItem>> pair in dicNewItems)
                {
                    foreach (EItem item in pair.Value)
                        this.Items.Add(item.Alias, item);
                }
            }

        }

        /// <summary>
        /// Runs on the background thread started by Initialize. It reconnects, reads the last
        /// stored MessageID and hands it to CatchUpHistory, which loops until a connected pass
        /// finds bHistoricalTable off.
        /// </summary>
        private void CatchUpThread()
        {
            // The connection is re-established before the MessageID lookup, which queries the
            // database through the same handshake.
            Reconnect(0);

            int imessageid = 0;
            imessageid = CheckForLastMessageID();

            CatchUpHistory(imessageid);
        }
       /// <summary>
       /// Repeatedly requests history from startmessage onward, parses each message into an
       /// ItemContainer, writes each fully parsed batch and advances startmessage to the last
       /// written MessageID.
       /// </summary>
       private void CatchUpHistory(int startmessage )
        {
            while (true)
            {
                // Any exception is swallowed, and the loop starts its next pass at once, skipping
                // whichever sleeps follow the point of the throw.
                try
                {
                    // While disconnected, nothing is requested and the bHistoricalTable exit is
                    // not checked; the loop only sleeps 100 ms and tries again.
                    if (_Connected)
                    {
                        // Each pass asks historyrequest for messages starting at startmessage. A
                        // null or empty queue, or one whose first entry is null, means nothing is
                        // written this pass.
                        Queue<string> messages = historyrequest(startmessage, -1, 10000, false);
                        bool fail = false;

                        if (messages != null && messages.Count > 0 && messages.Peek() != null)
                        {
                            List<ItemContainer> icls = new List<ItemContainer>();
                            foreach (string s in messages)
                            {
                                // Null entries are skipped, as are messages whose parsed container
                                // or its Item is null; neither case sets fail.
                                if (s != null)
                                {
                                    try
                                    {
                                        ItemContainer ic = ParseItemUpdate(s);
                                        if (ic != null && ic.Item != null) icls.Add(ic);
                                    }
                                    catch (Exception e)
                                    {
                                        // One message that throws while parsing discards the whole
                                        // batch. Nothing is written and startmessage stays put, so
                                        // the same range is requested again on the next pass.
                                        fail = true;
                                        LogTrace.WriteError("22100701 - There was an error trying to catch up History, an item was found that we do not have in our configuration yet from live.");
                                        break;
                                    }
                                }
                            }


                            if (!fail && icls.Count > 0)
                            {
                                // The next request starts at the MessageID of the last container
                                // written. A batch with nothing to write waits for the next pass.
                                WriteHistory(icls);
                                // For example, if the written containers carry MessageIDs 101 to
                                // 150 in order, the next request starts at 150.
                                startmessage = icls[icls.Count - 1].MessageID;
                            }
                        }


                        // Pauses one second between connected passes before checking whether
                        // historical data is stored at all.
                        Thread.Sleep(1000);

                        // bHistoricalTable is read only after the write above, so a batch can
                        // still be written on the pass that ends the method.
                        if (!bHistoricalTable)
                        {
                            LogTrace.WriteImportantInfo("22112401 - We are not storing Historical Data.");

                            return;
                        }
                    }
                    // A connected pass sleeps 1100 ms in total, a disconnected one 100 ms.
                    Thread.Sleep(100);
                }

                catch (Exception e)
                {
                }
            }
        }

    }
}
