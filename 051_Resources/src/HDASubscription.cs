/*
 * Wraps an OPC HDA trend object for a set of historian items and turns its raw, processed and
 * at-time reads into item property updates and DataChanged events. AddItems registers items on the
 * trend and probes the archive for its oldest and newest stored values. The newest timestamp, from
 * FindEndTime, anchors ReadDefault and both background loops. Enabling items starts either a poll
 * loop that calls ReadRaw over a sliding window, or a calculation loop that calls ReadProcessed
 * with the item's aggregate over a fixed-length window. Every read method writes its time range
 * and options onto the one shared trend object before reading, so settings left by one call carry
 * into the next.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Resources.InterProcess;

#endregion

namespace Resources {
    #region Using Directives

    #endregion

    /// <summary>
    /// Marked for binary serialization; the two worker threads and the DataChanged event field are
    /// marked NonSerialized, so a deserialized copy carries no running threads or handlers.
    /// </summary>
    [Serializable]
    public class HDASubscription : ISubscription {
        #region public property

        /// <summary>
        /// Timestamp of the oldest raw value, found by AddItems with a one-value read from 1970 to
        /// twenty years ahead; keeps its default when that read fails.
        /// </summary>
        public DateTime FoundStartTime;
        /// <summary>
        /// Timestamp of the newest raw value, set by FindEndTime only when data exists;
        /// ReadDefault, the poll loop and the calculation loop all start their windows from it.
        /// </summary>
        public DateTime FoundEndTime;

        #endregion

        #region ISubscription Members

        #region public property

        /// <summary>
        /// True when FindEndTime's last probe returned data; when false the poll thread marks every
        /// item as failed instead of polling.
        /// </summary>
        public bool BFoundEndTime {
            get;
            set;
        }

        /// <summary>
        /// Minutes of history that ReadDefault reads back from FoundEndTime.
        /// </summary>
        public int iDefault = 6;//in minutes      

        [NonSerialized]
        public bool bDataChangeSetUp = false;
        DateTime LastTime = new DateTime(1990, 1, 1, 1, 1, 1, 0, DateTimeKind.Local);
        int iCount2 = 0;
        /// <summary>
        /// Counts ReadRaw calls; it is incremented at the start of each call, before the read can
        /// succeed or fail.
        /// </summary>
        public int iUpdate = 0;
        bool bReadDefault = false;
        bool bChanged = false;
        /// <summary>
        /// Written by the poll loop after each read: true when values came back, so the window
        /// start moves forward; false keeps the start in place so the next read still covers the
        /// span that returned nothing.
        /// </summary>
        bool bChangeStartTime = true;


        /// <summary>
        /// Thread objects cannot be binary-serialized, so both worker threads are kept out of the
        /// serialized state.
        /// </summary>
        [NonSerialized]
        Thread ThreadSync;
        [NonSerialized]
        Thread ThreadCalc;

        /// <summary>
        /// Holds the items and every read setting (start, end, MaxValues, resample interval,
        /// aggregate, timestamps); each read method overwrites only the settings it needs, and
        /// caller, poll and calculation threads all use this one object.
        /// </summary>
        public Opc.Hda.Trend HDASub {
            get;
            set;
        }

        /// <summary>
        /// Chains to the full constructor with no item list.
        /// </summary>
        public HDASubscription(EServer server, Opc.Hda.Trend sub, string name, int updaterate) : this(server, sub, name, updaterate, null) {
        }

        /// <summary>
        /// Enabled mirrors the trend's SubscriptionActive at construction; Items always starts
        /// empty and is filled by AddItems.
        /// </summary>
        public HDASubscription(EServer server, Opc.Hda.Trend sub, string name, int updaterate, List<EItem> items) {
            HDASub = sub;
            Enabled = sub.SubscriptionActive;
            Server = server;
            UpdateRate = updaterate;
            Name = name;

            Items = new SafeList<EItem>();
        }

        #endregion

        #region ISubscription Members



        #region public property

        public string Alias {
            get;
            set;
        }

        public object Clienthandle {
            get;
            set;
        }

        /// <summary>
        /// Milliseconds, as the poll and calculation loops use it for Thread.Sleep and window
        /// steps; the poll loop turns -1 into 1.
        /// </summary>
        public int UpdateRate {
            get;
            set;
        }

        public SafeList<EItem> Items {
            get;
            set;
        }

        public EServer Server {
            get;
            set;
        }



        #region ISubscription Members


        public string Name {
            get;
            set;
        }

        public bool Enabled {
            get;
            set;
        }

        #endregion

        #endregion

        #endregion


        #region public methods
        public bool Write(List<ItemContainer> ItemValues) {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Registers each item on the trend and links it back to this subscription, then probes the
        /// archive for the newest and oldest timestamps before adding the items to Items. Every
        /// element must be an HDAItem, or the foreach cast throws and the catch turns it into a
        /// false return.
        /// </summary>
        public bool AddItems(List<EItem> items) {
            try {
                foreach (HDAItem item in items) {
                    //the idea is to Add an item to the subscription then create a new opcitem
                    Opc.Hda.Item disitem = HDASub.AddItem(new Opc.ItemIdentifier(item.BrowsePath));
                    // The trend's item object becomes the handle that RemoveItems later passes
                    // back to HDASub.RemoveItem.
                    item.Handle = disitem;
                    item.Subscription = this;
                    item.Active = true;

                }
            } catch (Exception ex) {
                // On failure the method returns before the probes, so none of these items reach
                // Items.
                Server.CheckException(ex, false);
                return false;
            }

            //now lets read the last raw value so we know where to start reading
            FindEndTime();

            //now lets set our start time
            try {
                // Start 1970, end twenty years ahead and MaxValues 1 ask for values oldest first
                // and keep only one, so the single value read is the oldest stored.
                HDASub.StartTime = new Opc.Hda.Time(new DateTime(1970, 1, 1, 1, 1, 1, 1, DateTimeKind.Local));
                HDASub.EndTime = new Opc.Hda.Time(DateTime.Now.AddYears(20));
                HDASub.MaxValues = 1;
                Opc.Hda.ItemValueCollection[] ItemValues = HDASub.ReadRaw();
                FoundStartTime = ItemValues[0][0].Timestamp;
            } catch (Exception ex) {
                Debugging.LogTrace.WriteError("14090502 - This should not happen. This means there is no data for this HDA item. Exception: " + ex.Message);
            }
            // These resets clear the one-value limit and wide range left by FindEndTime and the
            // probe above, so later reads don't inherit them.
            HDASub.MaxValues = 0; //Set it back to all available
            HDASub.StartTime = null;//set it back to null
            HDASub.EndTime = null;//set it back to null


            // Items gets the new entries only after both probes, so the name matching in the read
            // methods and callbacks sees them from here on.
            Items.AddRange(items);
            Server.UpdateActiveItemDiagnostic();
            return true;
        }
        /// <summary>
        /// Returns the newest raw timestamp, or default(DateTime) when the server reports S_NODATA
        /// or the read throws. A start later than the end asks the server for values newest first,
        /// so MaxValues 1 yields only the latest one. The trend is left with this range and
        /// MaxValues 1; AddItems overwrites them right after.
        /// </summary>
        public DateTime FindEndTime() {
            DateTime a;
            a = new DateTime();

            try {

                // this is file based !!!	
                HDASub.StartTime = new Opc.Hda.Time(DateTime.Now.AddYears(20));
                HDASub.EndTime = new Opc.Hda.Time(new DateTime(1970, 1, 1, 1, 1, 1, 1, DateTimeKind.Local));
                HDASub.MaxValues = 1;
                Opc.Hda.ItemValueCollection[] ItemValues = HDASub.ReadRaw();
                // Only the first item's collection is checked, so BFoundEndTime and FoundEndTime
                // reflect that item alone.
                if (ItemValues[0].ResultID.ToString() == "S_NODATA")
                    BFoundEndTime = false;
                else
                    BFoundEndTime = true;

                if (BFoundEndTime) {
                    FoundEndTime = ItemValues[0][0].Timestamp;
                    a = FoundEndTime;
                }
            } catch (Exception ex) {
                Debugging.LogTrace.WriteError("14090501 - This should not happen. This means there is no data for this HDA item. Exception: " + ex.Message);
            }
            return a;
        }

        /// <summary>
        /// Handles asynchronous read results: each collection is matched to an item by name and
        /// stored whole as that item's Value with quality 192 (0xC0, the OPC good quality).
        /// Collections whose name matches no item are dropped, and no DataChanged event is raised
        /// here.
        /// </summary>
        public void AsyncCallBack(Opc.IRequest req, Opc.Hda.ItemValueCollection[] results) {
            //note. results has the same data in the same order. so item[0] in results is for aps.distance   etc...
            foreach(Opc.Hda.ItemValueCollection results1 in results) {
                foreach(EItem item in Items) {
                    if(item.BrowsePath == ((Opc.ItemIdentifier)results1).ItemName) {
                        item.Properties.Value = results1;
                        item.Properties.ResultID = 0;
                        item.Properties.SetQuality(192);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads aggregated values for the trend's AggregateID over the range at the given resample
        /// interval, stores each item's non-null values as its Value and raises DataChanged for the
        /// items that got any. The return is the remaining value count of the last matched
        /// collection, not a total; 0 means nothing usable came back or the read failed.
        /// </summary>
        public int ReadProcessed(DateTime StartTime, DateTime EndTime, decimal ResampleInterval) {
            int totalitems = 0;
            HDASub.StartTime = new Opc.Hda.Time(StartTime);
            HDASub.EndTime = new Opc.Hda.Time(EndTime);
            HDASub.ResampleInterval = ResampleInterval;
            bool bChanged = false;
            try {
                //Keep reading data until we have read it all.
                Opc.Hda.ItemValueCollection[] ItemValues = HDASub.ReadProcessed();

                // Entries whose Value is null are gathered and removed before counting, so they
                // neither count as data nor reach the item.
                List<Opc.Hda.ItemValue> allnullValues = new List<Opc.Hda.ItemValue>();
                List<EItem> changelist = new List<EItem>();

                foreach (Opc.Hda.ItemValueCollection items in ItemValues) {
                    //find the correct subscription item
                    if (items.Count > 0) {
                        foreach (EItem item in Items) {
                            if (item.BrowsePath == items.ItemName) {

                                //I need to take care of none to get processed and then filled with data
                                foreach (Opc.Hda.ItemValue nvalue in items) {
                                    if (nvalue.Value == null) {
                                        allnullValues.Add(nvalue);
                                    }
                                }
                                if (allnullValues.Count > 0) {
                                    foreach (Opc.Hda.ItemValue nvalue in allnullValues) {
                                        items.Remove(nvalue);
                                    }
                                }
                                totalitems = items.Count;
                                // More than one value in a collection is logged as unexpected, but
                                // the values are still stored below.
                                if (items.Count > 1) {
                                    Debugging.LogTrace.WriteError("15011203 - This should not happen. HDA subscriptions should only have one item in each subscription. Sub: " + Name + " . Items: " + items.Count.ToString());
                                }

                                if (totalitems > 0) {
                                    //set the value. We are realtime
                                    item.Properties.Value = items;
                                    item.Properties.ResultID = 0;
                                    item.Properties.SetQuality(192);
                                    // DataType is the type of the Opc.Hda.ItemValue entry itself,
                                    // not of the value it carries.
                                    item.Properties.DataType = items[0].GetType();
                                    item.SetProperties(item.Properties);
                                    changelist.Add(item);
                                    bChanged = true;
                                }
                                break;
                            }
                        }
                    }
                }
                if (bChanged) {
                    if (DataChanged != null)
                        DataChanged(this, changelist);
                }
            } catch (System.Threading.ThreadAbortException) {

                // An abort from a Stop method returns the count so far without passing the
                // exception to the server handler.
                return totalitems;
            } catch (Exception ex) {
                // Other failures go to the server's exception handler, and the method returns the
                // count reached so far.
                Server.CheckException(ex, false);
            }
            return totalitems;

        }

        /// <summary>
        /// Reads raw values over the range, paging while the server reports more data, and sets
        /// each matching item's Value, source timestamp and quality from its newest non-null value.
        /// DataChanged fires once for every item when any collection had values. Returns the
        /// remaining count of the last non-empty collection.
        /// </summary>
        public int ReadRaw(DateTime StartTime, DateTime EndTime, decimal ResampleInterval) {
            int totalitems = 0;
            HDASub.StartTime = new Opc.Hda.Time(StartTime);
            HDASub.EndTime = new Opc.Hda.Time(EndTime);
            HDASub.ResampleInterval = ResampleInterval;
            bool bChanged = false;
            try {
                iUpdate++;
                //Keep reading data until we have read it all.
                bool moredata = true;

                while (moredata) {
                    moredata = false;
                    Opc.Hda.ItemValueCollection[] ItemValues = HDASub.ReadRaw();

                    foreach (Opc.Hda.ItemValueCollection items in ItemValues) {

                        if (items.Count > 0) {
                            List<Opc.Hda.ItemValue> allnullValues = new List<Opc.Hda.ItemValue>();
                            // S_MOREDATA means more values remain in the range; a lone value is
                            // not paged further, since restarting at its own timestamp could
                            // return that same value again.
                            if (items.ResultID == Opc.ResultID.Hda.S_MOREDATA && items.Count > 1) {
                                moredata = true;
                            }
                            bChanged = true;
                            foreach (Opc.Hda.ItemValue nvalue in items) {
                                if (nvalue.Value == null) {
                                    allnullValues.Add(nvalue);
                                }
                            }
                            if (allnullValues.Count > 0) {
                                foreach (Opc.Hda.ItemValue nvalue in allnullValues) {
                                    items.Remove(nvalue);
                                }
                            }
                            totalitems = items.Count;
                            //find the correct subscription item
                            foreach (EItem item in Items) {
                                if (item.BrowsePath == items.ItemName) {
                                    if (items.Count > 0) {
                                        //set the value. We are realtime
                                        item.Properties.Value = items[items.Count - 1].Value;
                                        item.Properties.SourceTimestamp = items[items.Count - 1].Timestamp;
                                        item.Properties.SetQuality((uint)items[items.Count - 1].Quality.QualityBits);
                                        item.Properties.ResultID = 0;
                                        // As in ReadProcessed, this records the type of the
                                        // ItemValue entry, not of its Value.
                                        item.Properties.DataType = items[items.Count - 1].GetType();
                                        item.SetProperties(item.Properties);
                                    }
                                    break;
                                }
                            }
                        }
                        // Runs after each collection once moredata is set: the next page starts at
                        // the newest timestamp of the first collection, and if the first item's
                        // Value holds a collection its last entry is removed.
                        if (moredata) {
                            //refine better
                            HDASub.StartTime = new Opc.Hda.Time(ItemValues[0][ItemValues[0].Count - 1].Timestamp);
                            Opc.Hda.ItemValueCollection lastValues = Items[0].Properties.Value as Opc.Hda.ItemValueCollection;
                            if (lastValues != null && lastValues.Count > 0)
                                lastValues.RemoveAt(lastValues.Count - 1);

                        }
                    }
                    ItemValues = null;
                }
                if (bChanged) {
                    //We need to change all subscriptions because we do not have an acurate delta timestamp
                    if (DataChanged != null)
                        DataChanged(this, Items.List);
                }
            } catch (System.Threading.ThreadAbortException) {

                return totalitems;
            } catch (Exception ex) {
                Server.CheckException(ex, false);
            }
            return totalitems;
        }

        /// <summary>
        /// Reads values at one timestamp, stores each matching item's result collection as its
        /// Value with good quality and raises DataChanged for those items. The returned ItemValue
        /// is always a newly constructed one; the results reach callers only through item
        /// properties and the event.
        /// </summary>
        public Opc.Hda.ItemValue ReadAtTime(DateTime TimeToRead) {
            Opc.Hda.ItemValue toret = new Opc.Hda.ItemValue();
            // Clearing first keeps timestamps left by ReadAtTimes or an earlier call out of this
            // request.
            HDASub.Timestamps.Clear();
            HDASub.Timestamps.Add(TimeToRead);
            bool bChanged = false;
            List<EItem> changelist = new List<EItem>();
            try {
                Opc.Hda.ItemValueCollection[] itemValues = HDASub.ReadAtTime();
                // Logs when the server returns other than one collection; the loop below still
                // handles all of them.
                if (itemValues.Count() != 1) {
                    Debugging.LogTrace.WriteError("15011202 - This should not happen since we only asked for one time stamp");
                }

                foreach (Opc.Hda.ItemValueCollection items in itemValues) {
                    //find the correct subscription item
                    foreach (EItem item in Items) {
                        if (item.BrowsePath == items.ItemName) {
                            item.Properties.Value = items;
                            item.Properties.ResultID = 0;
                            item.Properties.SetQuality(192);

                            bChanged = true;
                            changelist.Add(item);

                            break;
                        }
                    }
                }
                if (bChanged) {
                    if (DataChanged != null)
                        DataChanged(this, changelist);
                }
            } catch (Exception ex) {
                toret = new Opc.Hda.ItemValue();
                Server.CheckException(ex, false);
            }

            return toret;
        }

        /// <summary>
        /// Reads values at evenly spaced timestamps from StartTime up to but not including EndTime,
        /// e.g. 10:00:00 to 10:00:03 every 1 second gives 10:00:00, 10:00:01 and 10:00:02. Each
        /// matching item's Value becomes its collection with good quality; no DataChanged is
        /// raised. Returns false only when the read throws.
        /// </summary>
        public bool ReadAtTimes(DateTime StartTime, DateTime EndTime, double ResampleIntervalSeconds) {
            bool bret = true;

            // Start and end are replaced by default Time objects, so the timestamp list alone
            // defines the request.
            HDASub.StartTime = new Opc.Hda.Time();
            HDASub.EndTime = new Opc.Hda.Time();
            HDASub.Timestamps.Clear();
            // ResampleIntervalSeconds must be positive, or StartTime never reaches EndTime and the
            // loop does not end.
            for (; StartTime < EndTime; StartTime = StartTime.AddSeconds(ResampleIntervalSeconds)) {
                HDASub.Timestamps.Add(StartTime);
            }

            try {
                //why would we use readatttime?
                Opc.Hda.ItemValueCollection[] itemValues = HDASub.ReadAtTime();
                foreach (Opc.Hda.ItemValueCollection items in itemValues) {
                    //find the correct subscription item
                    foreach (EItem item in Items) {
                        if (item.BrowsePath == items.ItemName) {
                            item.Properties.Value = items;
                            item.Properties.ResultID = 0;
                            item.Properties.SetQuality(192);
                            break;
                        }
                    }
                }
            } catch (Exception ex) {
                bret = false;
                Server.CheckException(ex, false);
            }
            return bret;
        }
        /// <summary>
        /// Stops polling, reads the last iDefault minutes up to FoundEndTime as raw data, restarts
        /// the poll thread and returns the window start; e.g. FoundEndTime 12:00 with iDefault 6
        /// reads 11:54 to 12:00 and returns 11:54.
        /// </summary>
        public DateTime ReadDefault() {
            if (ThreadSync != null && ThreadSync.IsAlive) ThreadSync.Interrupt();
            Debugging.LogTrace.WriteInfo("Reading Default");

            DateTime start = FoundEndTime.AddMinutes(-iDefault);
            DateTime end = FoundEndTime;

            // The decimal constructor with scale 3 gives 0.001, and this same value is handed to
            // ReadRaw below.
            HDASub.ResampleInterval = new decimal(1, 0, 0, false, 3);           //make the interval 1 ms so we get all the data till the end we have
            // Stopping the poll thread before ReadRaw keeps it from rewriting the trend's range
            // while this read runs.
            StopSyncReadThread();
            bReadDefault = true;
            ReadRaw(start, end, HDASub.ResampleInterval);
            StartSyncReadThread();
            return start;
        }

        public List<EItem> ReadItems(List<EItem> items) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes values to the archive through the trend; exceptions from the OPC call are not
        /// caught here.
        /// </summary>
        public Opc.Hda.ResultCollection[] Insert(Opc.Hda.ItemValueCollection[] items, bool bReplace) {
            Opc.Hda.ResultCollection[] toret = HDASub.Insert(items, bReplace);

            return toret;
        }
        /// <summary>
        /// Removes items from the trend and from Items; once the trend holds no items, both threads
        /// stop and the server drops this subscription. Every passed item is deactivated and
        /// detached even if removal failed partway, in which case the return is false. Each element
        /// must be an HDAItem for the foreach cast.
        /// </summary>
        public bool RemoveItems(List<EItem> items) {
            bool bRet = true;
            try {
                foreach (HDAItem item in items) {
                    HDASub.RemoveItem(item.Handle);
                    Items.Remove(item);
                }

            } catch (Exception ex) {
                bRet = false;
                Server.CheckException(ex, false);
            }
            items.ForEach(t => {
                t.Active = false;
                t.Enabled = false;
                t.Subscription = null;
            });
            // The check uses the trend's own item list rather than Items, so it follows what the
            // OPC side still holds.
            if (HDASub.Items.Count == 0) {
                StopSyncReadThread();
                StopSyncCalculateThread();
                Server.RemoveSubscription(this);
            }
            Server.UpdateActiveItemDiagnostic();

            return bRet;
        }

        public void Refresh() {
            throw new NotImplementedException();
        }


        /// <summary>
        /// The first item decides for the whole list, so the list must not be empty: an item with a
        /// CalculatedAggregate runs the calculation thread, a virtual item tag first reads the
        /// default history (which restarts polling), and anything else starts the poll thread.
        /// Disabling stops the matching thread.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enabled) {
            if (enabled) {
                if (items[0] is HDAItem && (items[0] as HDAItem).CalculatedAggregate != null) {
                    StartSyncCalculateThread();
                } else {
                    if (items[0].Tag is EVirtualItem)
                        ReadDefault();
                    else
                        StartSyncReadThread();
                }
            } else {
                if (items[0] is HDAItem && (items[0] as HDAItem).CalculatedAggregate != null) {
                    StopSyncCalculateThread();
                } else {
                    StopSyncReadThread();
                }
            }
            Server.UpdateActiveItemDiagnostic();
            return items;
        }

        public List<EItem> EnableItems(bool enable) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only refreshes the server's active-item diagnostic; no thread is started or stopped
        /// here.
        /// </summary>
        public void Enable(bool enable) {
            Server.UpdateActiveItemDiagnostic();
        }

        #endregion

        #region Events

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of the serialized state.
        /// </summary>
        [field: NonSerialized]
        public event DataChange DataChanged;

        #endregion

        #region Private Properties

        #endregion

        #region Callbacks

        /// <summary>
        /// Data-change callback in the OPC DA shape: ovrvalues must be an Opc.Da.ItemValueResult
        /// array, or itemResults is null and Count throws. Each result whose ClientHandle is an
        /// EItem either removes an inactive item or updates it through the SetProperties of its
        /// concrete type; DataChanged then fires with the updated items, even when that list is
        /// empty.
        /// </summary>
        public void OnDataChanged(object subscriptionHandle, object requestHandle, object ovrvalues) {
            Opc.Da.ItemValueResult[] itemResults = ovrvalues as Opc.Da.ItemValueResult[];
            List<EItem> changedItems = new List<EItem>(itemResults.Count());

            foreach (Opc.Da.ItemValueResult result in itemResults) {
                //Update the item in the subscription
                if (result.ClientHandle != null && result.ClientHandle is EItem) {
                    if (!(result.ClientHandle as EItem).Active) {
                        result.ServerHandle = null; // so that the middlelayer knows to remove it.
                        List<EItem> lst = new List<EItem>();
                        lst.Add(result.ClientHandle as EItem);
                        // RemoveItems may stop both threads and remove this subscription from the
                        // server if this was the trend's last item.
                        RemoveItems(lst);

                        continue;
                    }
                    if (result.ClientHandle is TrendItem) (result.ClientHandle as TrendItem).SetProperties(result); //TrendItems
                    else if (result.ClientHandle is EVirtualItem) (result.ClientHandle as EVirtualItem).SetProperties(result);
                    else (result.ClientHandle as OPCItem).SetProperties(result);
                    changedItems.Add(result.ClientHandle as EItem);
                }
            }
            if (DataChanged != null)
                DataChanged(this, changedItems);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Interrupts any running poll thread and always starts a new one; the old thread ends when
        /// it next sleeps or blocks, where the interrupt raises ThreadInterruptedException and its
        /// loop returns.
        /// </summary>
        public void StartSyncReadThread() {
            try {
                if (ThreadSync != null && ThreadSync.IsAlive) ThreadSync.Interrupt();
            }
            catch (Exception ex) {
                Debugging.LogTrace.WriteError("20131101201301 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
            }

            ThreadSync = new Thread(() => { SynchronousPollThread(); });
            ThreadSync.Start();
        }
        /// <summary>
        /// Interrupt wakes a sleeping loop and Abort reaches one that is busy reading; the loop
        /// returns on either exception. Errors from these calls are only logged.
        /// </summary>
        public void StopSyncReadThread() {
            try {
                if (ThreadSync != null && ThreadSync.IsAlive) {
                    ThreadSync.Interrupt();
                    ThreadSync.Abort();
                }
            } catch (Exception ex) {
                Debugging.LogTrace.WriteError("20131101201301 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as StartSyncReadThread, applied to the calculation loop.
        /// </summary>
        public void StartSyncCalculateThread() {
            try {
                if (ThreadCalc != null && ThreadCalc.IsAlive) ThreadCalc.Interrupt();
            } catch (Exception ex) {
                Debugging.LogTrace.WriteError("20131101201301 - Caught and error trying to kill the synch calculate thread. Exception: " + ex.Message);
            }

            ThreadCalc = new Thread(() => { SynchronousCalculateThread(); });
            ThreadCalc.Start();
        }
        /// <summary>
        /// Same pattern as StopSyncReadThread, applied to the calculation thread.
        /// </summary>
        public void StopSyncCalculateThread() {
            try {
                if (ThreadCalc != null && ThreadCalc.IsAlive) {
                    ThreadCalc.Interrupt();
                    ThreadCalc.Abort();
                }
            } catch (Exception ex) {
                Debugging.LogTrace.WriteError("20131101201301 - Caught and error trying to kill the synch calculate thread. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Every updaterate milliseconds we should grab the most current data.
        /// </summary>
        void SynchronousPollThread() {
            // Without a newest value there is nothing to poll from: every item gets E_FAIL,
            // quality 0 and a string type, one DataChanged goes out and the thread ends.
            if (!BFoundEndTime) {
                Debugging.LogTrace.WriteInfo("Could not find any data in the hda item: " + Items[0].UserFriendlyName);
                //If the Item is good we need to tell everyone that we could not find any data based on the information provided.
                foreach(EItem item in Items) {
                    item.Properties.ResultID = -2147467259; // E_FAIL
                    item.Properties.SetQuality(0);
                    item.Properties.DataType = typeof(string);
                    item.SetProperties(item.Properties);
                }
                if (DataChanged != null)
                    DataChanged(this, Items.ToList());
            } else {

                // -1 would give a negative TimeSpan, and Thread.Sleep(-1) waits forever, so it is
                // raised to 1 ms.
                if (UpdateRate == -1) {
                    UpdateRate = 1;
                }

                // With UpdateRate 1000 and FoundEndTime 12:00:00 the first read covers 12:00:00 to
                // 12:00:01; if it returns values the next covers 12:00:01 to 12:00:02, otherwise
                // the start stays and the next covers 12:00:00 to 12:00:02, so the window grows
                // until data arrives.
                TimeSpan intervals = new TimeSpan(0, 0, 0, 0, UpdateRate);
                DateTime EndTime = FoundEndTime + intervals;
                DateTime StartTime = FoundEndTime; //we need a start time
                // Runs until the server reports disconnected; an interrupt or abort returns at
                // once, skipping the ThreadSync reset at the end.
                while (Server.Connected) {
                    try {
                        int iCount = 0;

                        if (StartTime != EndTime) {
                            //We need to check updaterate of subscription
                            Debugging.LogTrace.WriteInfo("We are requesting data from starttime: " + StartTime.ToString() + " endtime: " + EndTime.ToString());
                            iCount = ReadRaw(StartTime, EndTime, 1);
                            Debugging.LogTrace.WriteInfo("Found : " + iCount.ToString());
                        }

                        //Now lets check to see if it is time to reset our dates
                        if (iCount == 0)
                            bChangeStartTime = false;
                        else
                            bChangeStartTime = true;

                        // This sleep is where an interrupt from StartSyncReadThread or
                        // StopSyncReadThread usually lands.
                        Thread.Sleep(UpdateRate);

                        //update update rate is in milliseconds
                        EndTime=EndTime.AddMilliseconds(UpdateRate);
                        if (bChangeStartTime) StartTime += intervals;

                    } catch (System.Threading.ThreadInterruptedException) {
                        return;
                    } catch (System.Threading.ThreadAbortException) {
                        return;
                    } catch (Exception) {
                        // Other errors are logged and the loop continues with the window
                        // unchanged.
                        Debugging.LogTrace.WriteError("READ ERROR IN SYSTEM IO.");

                    }

                }
            }
            // Reached only after a disconnect or when no data was found.
            ThreadSync = null;
        }

        /// <summary>
        /// Slides a fixed-length aggregate window behind FoundEndTime, reading processed values
        /// with the first item's aggregate every UpdateRate milliseconds. Example: FoundEndTime
        /// 12:00, CalculatedEndAt 5 minutes and CalculatedTimespan 1 hour give a first window of
        /// 10:55 to 11:55 with a 3600-second resample interval, so each read yields one aggregate.
        /// </summary>
        void SynchronousCalculateThread() {
            //This algorithm is a bit complicated.
            //First, we need to get reference points for the calculations
            Debugging.LogTrace.WriteInfo("Started SynchronousCalculateThread on " + Server.UserFriendlyName);
            TimeSpan endat = (Items[0] as HDAItem).CalculatedEndAt;
            TimeSpan timespan = (Items[0] as HDAItem).CalculatedTimespan;
            Opc.Hda.Aggregate agg = (Items[0] as HDAItem).CalculatedAggregate;

            //The Subscription UpdateRate is the requested time to do the calculation.
            DateTime EndTime = (FoundEndTime - endat);
            DateTime StartTime = EndTime - timespan;
            // Holds the window length in seconds, so each read spans exactly one resample
            // interval.
            decimal  ResampleIntervalMS = new decimal(timespan.TotalSeconds); //this is how long an interval we are doing
            //we need to orginally calculate from the first read value(FoundStartTime) until the last read value(startime of this) and round this then
            //take that amount of time and do the last interval of calculations. The problem is that we are only looking one updaterate
            //interval of values at a time so we really need to do all values until last read value and then start calculating.
            //need to get first time from OPC set the start time to that then do all the loops in this function so we
            //can get all the calculations.
            //we are limited to connection rate.


            HDASub.AggregateID = agg.ID;

            
            // Actual wall time of the last sleep; the window moves by this rather than by
            // UpdateRate, so it keeps pace with the clock even when the sleep runs long.
            TimeSpan elapsedtime = new TimeSpan();
           
            while (Server.Connected) {
                try {
                    //do the calculation.
                    int iCount = 0;
                    // A zero timespan makes start equal end, so a single-time read is used
                    // instead; its result reaches item properties and DataChanged but leaves
                    // iCount at 0.
                    if (StartTime != EndTime)
                        iCount = ReadProcessed(StartTime, EndTime, ResampleIntervalMS);
                    else {
                        //We can not do this because of the outdated Opc.Hda implemenation. It does not have the ability to do only one.
                        Opc.Hda.ItemValue value = ReadAtTime(StartTime);
                    }
                    //Now lets check to see if it is time to reset our dates
                    if (iCount == 0)
                        bChangeStartTime = false;

                    //Do not sleep the processed read time 
                    DateTime starttime = DateTime.Now;
                    Thread.Sleep(UpdateRate);
                    elapsedtime = DateTime.Now - starttime;

                    //add the processed time and update rate to the next update
                    EndTime += elapsedtime;

                    // Moving start and end by the same amount keeps the window length equal to
                    // CalculatedTimespan.
                    StartTime += elapsedtime;


                } catch (System.Threading.ThreadInterruptedException) {
                    return;
                } catch (System.Threading.ThreadAbortException) {
                    return;
                } catch (Exception) {
                    Debugging.LogTrace.WriteError("READ ERROR IN SYSTEM IO.");

                }
            }
            ThreadSync = null;
        }
        #endregion
        #endregion


    /// <summary>
    /// Not implemented; any call throws.
    /// </summary>
    public bool Modify(int updaterrate) {
        throw new NotImplementedException();
    }
    }
}
