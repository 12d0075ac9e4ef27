/*
 * Keeps a set of items in step with rows in a SQL database and raises DataChanged with the items
 * whose values were updated. EnableItems picks one of three paths by walking the given items in
 * order. Plain SQLItems poll on their own and their events are forwarded. A group-query item
 * starts one background thread that runs the first item's query every UpdateRate milliseconds and
 * maps each row onto an item. An expert item arms a SqlDependency on a fixed dbo.Items query and
 * rereads that query on each change notification. The connection comes from the server, which must
 * be a SQLArchiveServer, and items must be added through AddItems before they are enabled.
 */
using Debugging;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Resources
{
    /// <summary>
    /// Only the command, the dependency and the thread are marked NonSerialized, so the flags and
    /// item list travel with a serialized copy.
    /// </summary>
    [Serializable]
    class SQLSubscription : ISubscription
    {
        public string Alias { get; set; }
        public object Clienthandle { get; set; }
        /// <summary>
        /// Used as milliseconds by Thread.Sleep in ReadingTable, and copied into each item's
        /// Properties.UpdateRate by AddItems and Modify.
        /// </summary>
        public int UpdateRate { get; set; }
        /// <summary>
        /// AddItems fills this list and RemoveItems empties it; ReadTable matches rows by
        /// SQLItem.Settings.DatabaseAlias while GetEvents matches by Alias.
        /// </summary>
        public SafeList<EItem> Items { get; set; }
        public EServer Server { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ReadingTable checks this before every poll, so clearing it ends the polling loop after
        /// the current sleep.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// EventCommand is rebuilt by ReadingTable, by ReadTable on each poll and by SetEvents;
        /// GetEvents executes whichever command SetEvents left.
        /// </summary>
        [NonSerialized]
        private SqlCommand EventCommand;
        [NonSerialized]
        private SqlDependency EventDependency;
        [NonSerialized]
        private Thread ReadTableThread;
        /// <summary>
        /// Set true only while GetEvents holds ReadingBuysLock and reset just before the lock is
        /// released.
        /// </summary>
        private bool bReadingBuys = false;
        /// <summary>
        /// The lock is static, so GetEvents calls from every SQLSubscription instance run one at a
        /// time.
        /// </summary>
        private static readonly object ReadingBuysLock = new object();
        /// <summary>
        /// Set by AddItems; ReadTable clears it at the first row that matches an item and forces
        /// that one row to count as a change, while later rows use the normal comparison.
        /// </summary>
        private bool bNewItemsforFirstRead = false;
        /// <summary>
        /// Set true whenever ReadTable finds the connection open.
        /// </summary>
        private bool bsuccessfulwrite = false;

        public event DataChange DataChanged;

        private SqlConnection _SQLConnection
        {
            get
            {
                // If Server is not a SQLArchiveServer, the as cast yields null and reading
                // _SQLConnection throws NullReferenceException.
                return (Server as SQLArchiveServer)._SQLConnection;
            }
        }

        /// <summary>
        /// Items starts empty and Enabled starts false, so nothing polls until EnableItems runs.
        /// </summary>
        public SQLSubscription(EServer server, string name, int updaterate)
        {
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
        }

        public bool AddItems(List<EItem> items)
        {
            // The flag is set even when every item given is already present.
            bNewItemsforFirstRead = true;
            List<EItem> AddedItems = new List<EItem>();
            // Each candidate is checked only against Items and not against AddedItems, so an item
            // repeated within the argument list is added once per repeat.
            foreach (EItem item in items)
            {
                if (!Items.Contains(item))
                {
                    AddedItems.Add(item);
                }
            }
            Items.AddRange(AddedItems);
            foreach (EItem AddedItem in AddedItems)
            {
                // Each added item points back to this subscription, takes its update rate and is
                // marked active.
                AddedItem.Subscription = this;
                AddedItem.Properties.UpdateRate = UpdateRate;
                AddedItem.Active = true;
            }
            (Server as SQLArchiveServer)?.VerifyTables();
            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        public void Enable(bool enable)
        {
            // Only the flag changes here, but ReadingTable's loop reads it, so false stops custom
            // polling at its next check.
            Enabled = enable;
            Server.UpdateActiveItemDiagnostic();
        }

        void AddDataChangedEvent(List<EItem> _items)
        {
            // Items are visited in order and non-SQLItems are skipped. The first expert item calls
            // Start and the first group-query item calls StartCustomPolling, and either one ends
            // the loop. Plain items seen before that point each get OnDataChanged attached and
            // start their own reading; plain items after it are left unstarted.
            foreach (var item in _items.Where(t => t is SQLItem))
            {
                if ((item as SQLItem).bExpertSQLItem)
                {
                    Start();
                    break;
                }
                else if ((item as SQLItem).GroupQuery)
                {
                    StartCustomPolling();
                    break;
                }
                else
                {
                    (item as SQLItem).DataChanged += OnDataChanged;
                    (item as SQLItem).Active = true;
                    (item as SQLItem).Start();
                }
            }
        }

        /// <summary>
        /// Starts the thread that will read the table
        /// </summary>
        public void StartCustomPolling()
        {
            // The null check allows only one polling thread; RemoveDataChangedEvent nulls the
            // field so a later enable can start a new one.
            if (ReadTableThread == null)
            {
                ReadTableThread = new Thread(ReadingTable);
                // A background thread does not keep the process alive on shutdown.
                ReadTableThread.IsBackground = true;
                ReadTableThread.Start();
            }
        }

        void ReadingTable()
        {
            // On an empty list the thread ends at once, but ReadTableThread stays set, so
            // StartCustomPolling will not start another until RemoveDataChangedEvent clears it.
            if (Items.Count == 0) return;
            try
            {
                // ReadTable builds its own command on each poll, which replaces this one.
                EventCommand = new SqlCommand();
                EventCommand.Connection = this._SQLConnection;
                EventCommand.CommandType = CommandType.Text;
                EventCommand.CommandText = (Items[0] as SQLItem).Query;
                EventCommand.Notification = null;

                // With UpdateRate 1000, the query runs about once a second plus query time.
                // ReadTable catches its own exceptions, so a failed poll does not end this loop.
                while (Enabled)
                {
                    ReadTable(this._SQLConnection, (Items[0] as SQLItem).Query);
                    Thread.Sleep(this.UpdateRate);
                }
            }
            catch (Exception ex)
            {
                // Reached when the loop itself throws. For example, a first item that is not a
                // SQLItem makes the as cast yield null and .Query throw, which ends the thread.
                LogTrace.WriteError("21042740 - Exception in custom table reading: " + ex.Message);
            }
        }

        /// <summary>
        /// Expected columns: 0 is an alias matched against Settings.DatabaseAlias, 1 is the value,
        /// and optional columns follow: 2 a DateTime timestamp, 3 a quality, 4 a data type name.
        /// Rows with no matching item are ignored. An exception on any row abandons the rest of the
        /// poll, including the DataChanged call.
        /// </summary>
        public void ReadTable(SqlConnection m_SQLConnection, string m_Query)
        {
            try
            {
                // A closed connection moves the server to Reconnecting, unless it is already in
                // that state, and skips this poll; ReadingTable tries again after its next sleep.
                if (!(m_SQLConnection.State == ConnectionState.Open))
                {
                    if (!(Server.State == EServer.ServerState.Reconnecting))
                    {
                        this.Server.State = EServer.ServerState.Reconnecting;
                    }
                    return;
                }
                else
                {
                    bsuccessfulwrite = true;
                }

                EventCommand = new SqlCommand();
                EventCommand.Connection = m_SQLConnection;
                EventCommand.CommandType = CommandType.Text;
                EventCommand.CommandText = m_Query; //we can change the query right here
                EventCommand.Notification = null;

                List<EItem> ChangedItems = new List<EItem>();

                using (var reader = EventCommand.ExecuteReader())
                {
                    if(reader.IsClosed)
                    {
                        LogTrace.WriteInfo("21070601 - The reader was closed");
                    }
                    else
                    {
                        while (reader.Read())
                        {
                            string newvalue = null;
                            DateTime newtimestamp = default(DateTime);
                            object _quality = null;
                            string datatype = "string";

                            // The alias is trimmed, so a padded column value such as "Tank1  "
                            // matches the alias "Tank1".
                            string sname = reader[0].ToString().Trim();
                            
                            if (Items.Any(t => (t as SQLItem).Settings.DatabaseAlias == sname))
                            {
                                // When several items share an alias, only the first one is
                                // updated.
                                EItem item = Items.First(t => (t as SQLItem).Settings.DatabaseAlias == sname);
                                ItemProperties properties = item.Properties;
                                ItemProperties p1 = item.Properties;
                                ItemProperties p2 = item.Properties;
                                // For a virtual item, p1 is its first input item's properties, and
                                // the last change test below compares against that value.
                                if (item.Tag is EVirtualItem)
                                {
                                    p2 = (item.Tag as EVirtualItem).Properties;
                                    p1 = ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties;
                                }
                                // Column 1 is read as text, and a NULL becomes an empty string.
                                newvalue = Convert.ToString(reader[1]);
                                if (reader.FieldCount > 2)
                                    newtimestamp = (DateTime)reader[2];
                                if (reader.FieldCount > 3)
                                    _quality = reader[3];
                                // Change test in order: the forced first row, a null stored value,
                                // a stored empty string with non-empty new text, and finally
                                // differing text. Example: stored "5" and new "6" is a change
                                // unless p1 already holds "6", or the virtual item has two or more
                                // buffered values. Stored "" and new "" is no change.
                                bool bchanged = false;
                                // bNewItemsforFirstRead makes the first poll after a save produce events.
                                if (bNewItemsforFirstRead)
                                {
                                    if (bNewItemsforFirstRead) bNewItemsforFirstRead = false;
                                    bchanged = true;
                                }
                                else if (properties.Value == null && newvalue != null)
                                {
                                    bchanged = true;
                                }
                                else if (properties.Value.ToString() == "" && newvalue != "")
                                {
                                    bchanged = true;
                                }
                                else if (newvalue.ToString() != properties.Value.ToString() && (newvalue.ToString() != p1.Value.ToString() && (!(item.Tag is EVirtualItem) || (item.Tag as EVirtualItem).BufferedValues.Count < 2)))
                                {
                                    bchanged = true;
                                }

                                if (bchanged)
                                {
                                    if (bNewItemsforFirstRead) bNewItemsforFirstRead = false;
                                    //Updates the Timestamp
                                    if (newtimestamp != default(DateTime) && newtimestamp != properties.SourceTimestamp)
                                    {
                                        properties.SourceTimestamp = newtimestamp;
                                    }
                                    else
                                        properties.SourceTimestamp = DateTime.Now;
                                    //Updates the Quality
                                    if (_quality != null)
                                    {
                                        if (_quality.ToString() == "Good" || _quality.ToString() == "192")
                                        {
                                            properties.SetQuality((uint)Opc.Da.Quality.Good.QualityBits);
                                        }
                                        else
                                            properties.SetQuality(UInt32.Parse(_quality.ToString()));
                                    }
                                    else
                                        properties.SetQuality(192);

                                    //Retrieves the value
                                    object value = newvalue;
                                    // The type name is stripped of "System." and lower-cased, so
                                    // "System.Int32" becomes "int32". A failed conversion is
                                    // logged and the raw text is kept. The (string) cast sits
                                    // outside that try, so a non-text type column abandons the
                                    // poll instead.
                                    if (reader.FieldCount > 4)
                                    {
                                        datatype = (string)reader[4];

                                        try
                                        {
                                            if (datatype.Contains("System."))
                                            {
                                                datatype = datatype.Replace("System.", "");
                                            }
                                            switch (datatype.ToLower())
                                            {
                                                case "datetime":
                                                    value = DateTime.Parse(newvalue);
                                                    break;
                                                case "byte":
                                                    value = Convert.ToByte(newvalue);
                                                    break;
                                                case "sbyte":
                                                    value = Convert.ToSByte(newvalue);
                                                    break;
                                                case "int32":
                                                    // For int32, uint32, int16 and single, the text
                                                    // "true" or "false" converts to 1 or 0 before the
                                                    // numeric conversion.
                                                    if (newvalue.ToLower() == "true" || newvalue.ToLower() == "false")
                                                        value = Convert.ToInt32(Convert.ToBoolean(newvalue));
                                                    else
                                                    {
                                                        value = Convert.ToInt32(newvalue);
                                                    }
                                                    break;
                                                case "uint32":
                                                    if (newvalue.ToLower() == "true" || newvalue.ToLower() == "false")
                                                        value = Convert.ToUInt32(Convert.ToBoolean(newvalue));
                                                    else
                                                    {
                                                        value = Convert.ToUInt32(newvalue);
                                                    }
                                                    break;
                                                case "int16":
                                                    if (newvalue.ToLower() == "true" || newvalue.ToLower() == "false")
                                                        value = Convert.ToInt16(Convert.ToBoolean(newvalue));
                                                    else
                                                    {
                                                        value = Convert.ToInt16(newvalue);
                                                    }
                                                    break;
                                                case "uint16":
                                                    // uint16, int64 and uint64 go through double first,
                                                    // so "3.7" becomes 3.7 and then rounds to 4, while
                                                    // "3.5" and "4.5" both give 4.
                                                    value = Convert.ToDouble(newvalue);
                                                    value = Convert.ToUInt16(value);
                                                    break;
                                                case "int64":
                                                    value = Convert.ToDouble(newvalue);
                                                    value = Convert.ToInt64(value);
                                                    break;
                                                case "uint64":
                                                    value = Convert.ToDouble(newvalue);
                                                    value = Convert.ToUInt64(value);
                                                    break;
                                                case "single":
                                                    if (newvalue.ToLower() == "true" || newvalue.ToLower() == "false")
                                                        value = Convert.ToSingle(Convert.ToBoolean(newvalue));
                                                    else
                                                        value = Convert.ToSingle(newvalue);
                                                    break;
                                                case "double":
                                                    value = Convert.ToDouble(newvalue);
                                                    break;
                                                case "char":
                                                    value = Convert.ToBoolean(newvalue);
                                                    break;
                                                case "boolean":
                                                    value = Convert.ToBoolean(newvalue);
                                                    break;
                                                case "object":
                                                    value = Convert.ChangeType(newvalue, typeof(object));
                                                    break;
                                                case "eventnotification":
                                                    value = newvalue.ToString();
                                                    break;
                                                case "string":
                                                    value = newvalue;
                                                    break;
                                                case "decimal":
                                                    value = Convert.ToDecimal(newvalue);
                                                    break;
                                                // These three type names leave value as the column
                                                // text.
                                                case "itemvaluecollection":
                                                    break;
                                                case "itemvalue":
                                                    break;
                                                case "itemupdate":
                                                    break;
                                                default:
                                                    value = newvalue.ToString();
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogTrace.WriteError("22020110 - There was an error trying to convert value. Exception: " + ex.Message);
                                            value = newvalue;
                                        }
                                    }
                                    // DataType follows the converted value's runtime type, so an
                                    // "int64" row makes it Int64, and a fallback after a failed
                                    // conversion makes it String.
                                    properties.DataType = value.GetType();
                                    properties.Value = value;
                                    item.SetProperties(properties);
                                    // The item goes into ChangedItems only when bchanged was true.
                                    ChangedItems.Add(item);
                                }
                            }
                            else
                            {
                                // No item exists with a matching ID...
                            }
                        }
                    }
                }
                // Raised once per poll after all rows are read, with an empty list when nothing
                // changed.
                DataChanged(this, ChangedItems.ToList());
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("21042740 - Exception in custom table reading: " + ex.Message);
            }
        }

        public void Start()
        {

            // The handler is detached from the previous dependency so its notification cannot
            // start another reread alongside the new one.
            if (EventDependency != null)
            {
                EventDependency.OnChange -= dependency_OnDataChangedDelegateEvents;
            }

            SetEvents();

            // The first read and the dependency registration happen on a background thread, so
            // Start returns at once.
            Thread GetEventsThread = new Thread(GetEvents);
            GetEventsThread.IsBackground = true;
            GetEventsThread.Start();

        }

        private void SetEvents()
        {
            EventCommand = new SqlCommand();
            EventCommand.Connection = this._SQLConnection;
            EventCommand.CommandType = CommandType.Text;
            // The dependency watches these four columns of dbo.Items; GetEvents relies on this
            // order of ID, value and timestamp.
            EventCommand.CommandText = "select ID, Value, TimeStamp, Quality from dbo.Items";
            EventCommand.Notification = null;

            // A SqlDependency reports one notification and registers only when its command is
            // executed, so each notification is followed by a new SetEvents, and GetEvents
            // performs the execution.
            EventDependency = new SqlDependency(EventCommand);
            EventDependency.OnChange += dependency_OnDataChangedDelegateEvents;
        }

        //Called to read the buys at start up.
        private void GetEvents()
        {
            string result = "";
            // Monitor.Enter is taken before the try, and the lock is released after the catch, so
            // an exception still reaches Monitor.Exit.
            Monitor.Enter(ReadingBuysLock);
            try
            {
                // GetEvents waits while another call holds the lock, then sets this flag for its
                // own read.
                bReadingBuys = true;
                using (SqlDataReader reader = EventCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string itemname = reader[0].ToString();

                        // Rows are matched on Alias, unlike ReadTable, which uses
                        // Settings.DatabaseAlias; for duplicate aliases only the first item is
                        // set.
                        if (Items.Any(t => t.Alias == itemname))
                        {
                            EItem item = Items.First(t => t.Alias == itemname);
                            ItemProperties properties = item.Properties;
                            //Updates the value

                            object value = reader[1];
                            try
                            {
                                // GetDateTime throws on a NULL or non-date column, and the local
                                // time is used instead.
                                properties.SourceTimestamp = reader.GetDateTime(2);
                            }
                            catch (Exception)
                            {
                                properties.SourceTimestamp = DateTime.Now;
                            }
                            properties.Value = value;
                            properties.SetQuality(192);
                            // The type is String for text and Int32 for anything else, including
                            // DBNull, so a float column also reports Int32.
                            properties.DataType = value is string ? typeof(string) : typeof(Int32);
                            item.SetProperties(properties);
                        }
                        else
                        {
                            // No item exists with a matching ID...
                            LogTrace.WriteError("19080601 - " + itemname);
                        }
                    }
                }

                // Every item is passed, not only the rows read, so subscribers see the whole list
                // after each reread.
                DataChanged(this, Items.ToList());//Kicknotify
            }
            catch (Exception ex)
            {
                // The message is kept only in a local variable and is not logged.
                result = ex.Message;
            }
            bReadingBuys = false;
            Monitor.Exit(ReadingBuysLock);
        }

        /// <summary>
        /// Sets up the list and processes the list of items to watch for changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dependency_OnDataChangedDelegateEvents(object sender, SqlNotificationEventArgs e)
        {
            // A Change notification detaches from the spent dependency, re-arms and rereads on a
            // new thread. A Subscribe notification only re-arms, without reading. Any other
            // notification type is ignored.
            if (e.Type == SqlNotificationType.Change)
            {
                //Unsubscribe from the event.
                SqlDependency dependency = sender as SqlDependency;
                dependency.OnChange -= dependency_OnDataChangedDelegateEvents;
                SetEvents();
                Thread GetEventsThread = new Thread(GetEvents);
                GetEventsThread.IsBackground = true;
                GetEventsThread.Start();

            } else if (e.Type == SqlNotificationType.Subscribe) {
                SqlDependency dependency = sender as SqlDependency;
                dependency.OnChange -= dependency_OnDataChangedDelegateEvents;
                SetEvents();
            }
        }
        /// <summary>
        /// Calls All the subscribed objects with the ChangedItems
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ChangedItems"></param>
        private void OnDataChanged(object sender, List<EItem> ChangedItems)
        {

            // The null check means plain item changes are dropped while nothing is attached to
            // DataChanged.
            if (DataChanged != null)
                DataChanged(this, ChangedItems);

        }

        /// <summary>
        /// Unsubscribes to all items
        /// </summary>
        private void RemoveDataChangedEvent()
        {

            // A ToList snapshot is iterated, so the list can change during the loop. Every SQLItem
            // in the subscription is detached and deactivated. The dependency handler is left
            // attached.
            foreach (var item in Items.Where(t => t is SQLItem).ToList())
            {
                (item as SQLItem).DataChanged -= OnDataChanged;
                (item as SQLItem).Active = false;
            }
            // Clearing the reference does not stop a running thread; that happens when Enabled
            // turns false.
            ReadTableThread = null;
        }

        public List<EItem> EnableItems(List<EItem> items, bool enabled)
        {
            // Enabling starts only the given items, but disabling detaches every item in the
            // subscription regardless of the list passed.
            if (enabled)//Should enable or disable
                AddDataChangedEvent(items);
            else
                RemoveDataChangedEvent();
            foreach (var item in items)
            {
                item.Enabled = enabled;
            }
            // The subscription-wide flag is set after the items' paths start, and it is the flag
            // that ReadingTable's loop checks.
            Enabled = enabled;
            Server.UpdateActiveItemDiagnostic();
            return items;
        }

        public void Refresh()
        {
            //Refresh doesnt make sense in archive server ... 
            if (!Enabled)
                return;
            try
            {

            }
            catch { }
        }

        public List<EItem> EnableItems(bool enable)
        {
            // A snapshot of all current items is passed, so the enabled state applies to the whole
            // subscription.
            return EnableItems(Items.ToList(), enable);
        }

        /// <summary>
        /// The polling thread sleeps UpdateRate between reads, so the new rate applies from the next poll.
        /// </summary>
        public bool Modify(int updaterrate)
        {
            UpdateRate = updaterrate;
            // Items already added take the new rate as well; the method always returns true.
            foreach (EItem item in Items) item.Properties.UpdateRate = updaterrate;
            return true;
        }

        /// <summary>
        /// The server reads the table for the items' subscriptions; the values arrive through DataChanged.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {
            // The same list is returned, with values filled only as far as the server's ReadItems
            // changes those objects.
            Server.ReadItems(items);
            return items;
        }

        /// <summary>
        /// Values are archived by the server; true whenever WriteItems does not throw.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            // Any exception from the server propagates to the caller, because nothing here catches
            // it.
            Server.WriteItems(ItemValues);
            return true;
        }

        public bool RemoveItems(List<EItem> itemsToRemove)
        {
            bool result = true;
            // Intersect keeps only items that are in the subscription and removes duplicates, so
            // unknown items are skipped without making the result false.
            itemsToRemove = Items.Cast<EItem>().Intersect(itemsToRemove).ToList();
            try
            {
                foreach (EItem item in itemsToRemove)
                {
                    bool success = false;
                    foreach (var olditem in Items.ToList())
                    {
                        // Reference equality on the snapshot finds the item; once removed it is
                        // marked inactive and Disconnected.
                        if (item == olditem)
                        {
                            Items.Remove(item);
                            item.Active = false;
                            item.State = EItem.ItemState.Disconnected;
                            success = true;
                        }
                    }
                    if (!success)
                        result = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from Remove or from setting state go to the caller, so the diagnostic
                // update below is skipped in that case.
                throw e;
            }
            // The server's active-item diagnostic is refreshed after a completed removal, just as
            // after AddItems and EnableItems.
            Server.UpdateActiveItemDiagnostic();
            return result;
        }
    }
}
