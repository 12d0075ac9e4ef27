/*
 * Wraps a client subscription from the Opc.Uaold library behind ISubscription and keeps the
 * program's items in FastItems, a dictionary keyed by monitored-item client handle. AddItems turns
 * UA items into monitored items and creates them on the server when communication is open.
 * Successful items go into FastItems, while diagnostic items get local random handles and no
 * server call. EnableItems, both Modify overloads and RemoveItems change or remove those monitored
 * items, and AddItems, RemoveItems and EnableItems run under one lock object. OnDataChange takes
 * session notifications for the current inner subscription, updates the matching items and raises
 * DataChanged. ReEnable swaps in a new inner subscription and rebuilds FastItems from its
 * monitored items.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

using Opc.Ua;
using Opc.Ua.Client;
using Debugging;
using Resources.InterProcess;



namespace Resources
{
    /// <summary>
    /// The inner library subscription is excluded from serialization, so a deserialized instance
    /// has no inner subscription until InnerSubscription is assigned.
    /// </summary>
    [Serializable()]
    public class UASubscriptionOLD : ISubscription
    {
        /// <summary>
        /// Its Handle points back at this wrapper (set in the constructor). ReEnable replaces it,
        /// and OnDataChange ignores notifications from any other subscription.
        /// </summary>
        [NonSerialized()]
        private Opc.Uaold.Client.Subscription m_subscription;
        
        
        #region Properties

        /// <summary>
        /// A friendly name displayed in the UI
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// Reads and writes the same field that ReEnable replaces, so a caller holding the old
        /// value keeps the removed subscription.
        /// </summary>
        internal Opc.Uaold.Client.Subscription InnerSubscription { get { return m_subscription; } set { m_subscription = value; } }
        /// <summary>
        /// Occurs when a value change has been recieved
        /// </summary>
        public event DataChange DataChanged;
        /// <summary>
        /// Set once by the constructor and copied to each item's Properties.UpdateRate when
        /// AddItems creates it. Modify(int) changes the inner publishing interval and the items'
        /// rates but leaves this property as it was.
        /// </summary>
        public int UpdateRate { get; set; }
        /// <summary>
        /// The getter builds a new SafeList from FastItems' values on every call, and the setter
        /// ignores its value. The list therefore always follows FastItems.
        /// </summary>
        public SafeList<EItem> Items { get { return new SafeList<EItem>(FastItems.Values); } set { } }
        /// <summary>
        /// A list of items within the subscription that we can quickly iterate over
        /// </summary>
        public SafeDictionary<uint, EItem> FastItems { get; set; }
        /// <summary>
        /// The server object that the subscription resides in
        /// </summary>
        public EServer Server { get; set; }
        /// <summary>
        /// Used in the trace and error messages written by this class.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Written by Enable from the inner subscription's PublishingEnabled. Elsewhere it appears
        /// only in log text.
        /// </summary>
        public bool Enabled { get; set; }
        public object Clienthandle { get; set; }
        #endregion

        /// <summary>
        /// Chains to the full constructor with a null list, so no items are added at construction.
        /// </summary>
        public UASubscriptionOLD(EServer server, Opc.Uaold.Client.Subscription subscription, string name, int updaterate) : this(server, subscription, name, updaterate, null) { }

        private object m_subscriptionlock = new object();
        /// <summary>
        /// The subscription argument must be non-null because its Handle is set here. FastItems
        /// must exist before AddItems runs, since AddItems writes straight into it.
        /// </summary>
        public UASubscriptionOLD(EServer server, Opc.Uaold.Client.Subscription subscription, string name, int updaterate, List<EItem> items)
        {
            LogTrace.WriteInfo("19051501 - " + name);
            m_subscription = subscription;
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
            FastItems = new SafeDictionary<uint, EItem>();
            
            // Lets code holding only the library subscription reach this wrapper.
            m_subscription.Handle = this;
            if (items != null)
                AddItems(items);

        }

        /// <summary>
        /// Hands the values to the server's WriteItems and returns true whenever that call returns.
        /// Any failure surfaces only as an exception from WriteItems.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            (Server as UAServer).WriteItems(ItemValues);
            return true;
        }       
        
        /// <summary>
        /// Adds diagnostic items locally and UA items on the server, then returns Added. Each
        /// result overwrites Added, so the return value reflects the last result processed. For
        /// results good, bad, good it returns true. With no results, or only diagnostic items, it
        /// stays true.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            
            lock (m_subscriptionlock)
            {
                LogTrace.WriteMethodLog(true, "AddItems: " + Name + " enabled= " + Enabled + " Updaterate= " + UpdateRate + " Item Count: " + items.Count);
                string tn = "Innersubscription: " ;
                LogTrace.WriteInfo(tn + m_subscription.Session?.Connected + "Item count: " + m_subscription.MonitoredItemCount);
                bool Added = true;
                // Normally a single pass. The loop repeats only when the catch below calls
                // ReEnable and continues.
                while(true)
                { 
                Added = true;
                //////////////////////////////////
                ///This is a special case that does not use createsubscriptions
                //////////////////////////////////
                    if (items.Exists(i => i is DiagnosticItem))
                {
                    // Each diagnostic item gets a random handle from 100 to 9999, since Next
                    // excludes its upper bound. A handle already in FastItems makes Add throw,
                    // which is logged, and a new handle is drawn until one fits.
                    Random r = new Random();
                    foreach (EItem item in items.Where(i => i is DiagnosticItem))
                    {
                            while (true)
                            {
                                uint clienthandle = (uint)r.Next(100, 10000);
                                try
                                {
                                    FastItems.Add(clienthandle, item);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    LogTrace.WriteError(String.Format("An error occurred generating a client handle for item {0}.  The error was: {1}", item.BrowsePath, ex.Message));
                                }
                            }
                      
                        item.Subscription = this;
                        item.Active = true;
                        if (item.Properties.Value == null)
                            ((DiagnosticItem)item).ResetValue();
                    }

                    // When every item is diagnostic, the method leaves before building any
                    // monitored item or calling the server.
                    if (items.All(i => i is DiagnosticItem) == true)
                    {
                        Added = true;
                        break;

                    }
                }
                ////////////////////////////////// Now that the diagnostic items are out of the way lets look at normal ones
                var UAItems = items.Where(i => i is UAItemOLD).ToList();

                
                // Only UAItemOLD instances reach the server. Items that are neither diagnostic nor
                // UAItemOLD are ignored.
                List<Opc.Uaold.Client.MonitoredItem>mitems = new List<Opc.Uaold.Client.MonitoredItem>(UAItems.Count);
                foreach (UAItemOLD i in UAItems)
                {
                    
                    Opc.Uaold.Client.MonitoredItem m = new Opc.Uaold.Client.MonitoredItem();
                    // The UA item is stored as the handle so that each returned monitored item can
                    // be mapped back to its item.
                    m.Handle = i;
                    m.StartNodeId = i.Item.NodeId;
                    m.DisplayName = i.UserFriendlyName;
                    m.NodeClass = Opc.Uaold.NodeClass.Variable;
                    // EnableOnAdd picks Reporting or Disabled mode. The queue holds BufferSize
                    // values, and DiscardOldest drops the oldest value when the queue is full.
                    m.MonitoringMode = i.EnableOnAdd ? Opc.Uaold.MonitoringMode.Reporting : Opc.Uaold.MonitoringMode.Disabled;
                    m.QueueSize = i.BufferSize;
                    m.DiscardOldest = true;
                    

                    mitems.Add(m); 
                }
                try
                {
                    bool createerror = false;
                    // Items join the client-side subscription before communication is checked.
                    // When communication is closed they stay there without being created, results
                    // stays null, and nothing enters FastItems.
                    m_subscription.AddItems(mitems);
                    IList<Opc.Uaold.Client.MonitoredItem> results = null;
                    LogTrace.WriteInfo("Calling inner subscription CreateItems");

                    if ((Server as UAServer).CommunicationOpen)
                    {
                        results = m_subscription.CreateItems();
                    }
                    else
                    {
                        LogTrace.WriteError("The communication was not open, Items were not created.");
                    }

                    LogTrace.WriteInfo("Finished inner subscription CreateItems");
                    if (results != null)
                    {
                        foreach (Opc.Uaold.Client.MonitoredItem m in results)
                        {
                            // The handle set above gives back the EItem this result belongs to.
                            EItem i = m.Handle as EItem;

                            // check for error.
                            if (Opc.Uaold.ServiceResult.IsGood(m.Status.Error))
                            {
                                LogTrace.WriteInfo("Status returned successful from CreateItems for item:" + m.ResolvedNodeId.Identifier);
                                i.Properties.UpdateRate = UpdateRate;
                                // Keyed by the client handle that OnDataChange later looks up. A
                                // handle already present makes Add throw, which lands in the
                                // general catch below.
                                FastItems.Add(m.ClientHandle, i);
                                i.Subscription = this;
                                i.Active = true;
                                // Enabled mirrors the mode the monitored item actually has after
                                // creation, not the EnableOnAdd request.
                                i.Enabled = m.MonitoringMode == Opc.Uaold.MonitoringMode.Reporting;
                                i.State = EItem.ItemState.Asynchronous;
                                i.BState = Resource.BaseState.None;
                                i.Properties.ResultID = 0;
                                (i as UAItemOLD).MonitoredItem = m;
                                Added = true;
                            }
                            else
                            {
                                LogTrace.WriteError("Item failed to add for item:" + m.ResolvedNodeId.Identifier);
                                i.Active = false;
                                i.BState = Resource.BaseState.Fail;
                                i.State = EItem.ItemState.Fail;
                                (i as UAItemOLD).MonitoredItem = null;
                                Added = false;

                                // inform others about item creation error.
                                if (Server.bReconnectFailtoAdd) // add failed items to subscription
                                {
                                    
                                    // With the server's bReconnectFailtoAdd option set, a failed
                                    // item still goes into FastItems and is tied to this
                                    // subscription, and createerror asks for a reconnect below.
                                    // Otherwise the monitored item is removed from the client
                                    // subscription.
                                    FastItems.Add(m.ClientHandle, i);
                                    i.Subscription = this;
                                    createerror = true;
                                }
                                else // or remove failed items from client subscription
                                {
                                   
                                    m_subscription.RemoveItem(m);
                                   
                                }
                                
                                // The item gets a ServiceResultException built from the monitored
                                // item's own error status to handle as it chooses.
                                i.CheckException(new Opc.Uaold.ServiceResultException(m.Status.Error));
                            }
                        }

                    }

                    if (createerror)
                    {
                        // Switches the server to Reconnecting only if it is not already in that
                        // state.
                        if (Server.State != EServer.ServerState.Reconnecting)
                        {
                            LogTrace.WriteError("18062601 - There were items that failed to add. Option to reconnect on failed items being sent to " + Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);
                            Server.State = EServer.ServerState.Reconnecting;
                        }
                    }
                    break;

                }
                catch (Opc.Uaold.ServiceResultException ex)
                {
                    LogTrace.WriteError("An exception occurred in the Additems method: " + ex.Message);
                    LogTrace.WriteError("An exception occurred in the Additems method: " + ex.InnerException?.Message);
                    LogTrace.WriteError("An exception occurred in the Additems method: " + ex.Result.StatusCode);

                        // For this one status code the inner subscription is rebuilt and the whole
                        // pass is retried. The retry happens each time the code comes back.
                        if (ex.StatusCode == 0x80280000u)
                    {
                        // recreate the subscription and try again
                        ReEnable();
                        continue;
                    }

                    // For any other service error the server is informed and each UA item gets the
                    // status code as its ResultID. Bad status codes have the top bit set, so the
                    // cast to int yields a negative ResultID.
                    Server.CheckException(ex, false);
                    foreach (EItem i in UAItems)
                    {
                        LogTrace.WriteError(String.Format("Item ID:{0} - Item nodeID:{1}", i?.BrowsePath, (i as UAItemOLD)?.Item.NodeId?.ToString()));
                        i.Properties.ResultID = (int)ex.StatusCode;
                    }
                    break;

                }
                catch (Exception ex)
                {
                    // Other exceptions set each UA item's ResultID from the error at the top of
                    // the server's ResourceInfo stack, after CheckException has run, and are then
                    // rethrown.
                    Server.CheckException(ex, false);
                    UAItems.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);
                    throw ex;
                }
            }
                // Only reached on the paths that break out of the loop, so the rethrow path skips
                // this exit log.
                LogTrace.WriteMethodLog(false, "AddItems: " + Name + " enabled= " + Enabled + " Updaterate= " + UpdateRate + " Item Count: " + items.Count);

                return Added;
            }
        
        }
        /// <summary>
        /// Detaches the current inner subscription from the session, logging and ignoring any
        /// failure. It then builds a new one from it, adds that to the session, creates it on the
        /// server and refills FastItems from the new monitored items. Diagnostic items are dropped
        /// from FastItems here, because they are not monitored items.
        /// </summary>
        public void ReEnable()
        {
            try
            { 
                ((Server as UAServer).Pointer as Opc.Uaold.Client.Session).RemoveSubscription(m_subscription);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred attempting to remove the old subscription: " + ex.ToString());
            }
            try
            {
                // The replacement is built from the old subscription, and its MonitoredItems are
                // what FastItems is refilled from below.
                m_subscription = new Opc.Uaold.Client.Subscription(m_subscription, true);
                ((Server as UAServer).Pointer as Opc.Uaold.Client.Session).AddSubscription(m_subscription);
                m_subscription.Create();
                FastItems.Clear();
                foreach (Opc.Uaold.Client.MonitoredItem i in m_subscription.MonitoredItems)
                { 
                    FastItems.Add(i.ClientHandle, i.Handle as UAItemOLD);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred attempting to re-enable the subscription: " + ex.ToString());
            }
        }
        /// <summary>
        /// Removes the UA items' monitored items from the client subscription. They are deleted on
        /// the server only when the session exists, is not disposed and communication is open. An
        /// exception returns false with item state untouched. When there is no inner subscription,
        /// nothing is collected and the method returns true.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            lock (m_subscriptionlock)
            {
                var mitems = new List<Opc.Uaold.Client.MonitoredItem>();
                var uaitems = items.OfType<UAItemOLD>().ToList();

                if (m_subscription != null)
                {
                    foreach (UAItemOLD i in uaitems)
                    {
                        // May be null for an item that was never created. Such an entry keeps its
                        // place so the indexes below still line up.
                        Opc.Uaold.Client.MonitoredItem m = i.MonitoredItem;
                        mitems.Add(m);
                    }
                    try
                    {
                        m_subscription.RemoveItems(mitems);
                       if (m_subscription.Session != null && !m_subscription.Session.Disposed)
                            if ((Server as UAServer).CommunicationOpen)
                                m_subscription.DeleteItems();
                    }
                    catch (Exception ex)
                    {
                        Server.CheckException(ex, false);
                        return false;
                    }
                }
                // mitems was filled in the same order as the UA items of the list, so index ties each
                // of them to its monitored item. Items with no monitored item are left as they were.
                for (int index = 0; index < mitems.Count; index++)
                {
                    if (mitems[index] == null)
                    {
                        continue;
                    }
                    // The watchdog is stopped first. The item is then detached from this
                    // subscription and from the server's active items, and its FastItems entry is
                    // removed by client handle.
                    uaitems[index].Watchdog.Stop();

                    uaitems[index].Active = false;
                    uaitems[index].Enabled = false;
                    uaitems[index].Subscription = null;
                    Server.ActiveItems.Remove(uaitems[index]);
                    uaitems[index].State = EItem.ItemState.Disconnected;
                    FastItems.Remove(mitems[index].ClientHandle);
                    

                }
                return true;
            }
        }
        public void Refresh()
        {
        }
        /// <summary>
        /// Sets diagnostic items' Enabled flag locally and sends one SetMonitoringMode call for the
        /// monitored items of the others. It returns the same list it was given, so callers read
        /// each item's State and ResultID to learn the outcome.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            lock (m_subscriptionlock)
            {
                LogTrace.WriteMethodLog(true, "EnableItems: " + Name + " Enabled= " + Enabled + " Updaterate= " + UpdateRate + " Item Count: " + items.Count + " Setting to Enabled=" + enable);
                LogTrace.WriteInfo("Innersubscription: " + m_subscription.Session.Connected + "Item count: " + m_subscription.MonitoredItemCount + " PublishingEnabled= " + m_subscription.PublishingEnabled);
                

                // An empty list returns at once, after the entry log but without the exit log.
                if (items.Count == 0) return items;

                // Diagnostic items only have their flag flipped. When every item is diagnostic, no
                // server call is made.
                if (items.Exists(i => i is DiagnosticItem))
                { 
                    foreach (EItem dt in items.Where(i => i is DiagnosticItem))
                        dt.Enabled = enable;
                    if (items.All(i => i is DiagnosticItem) == true)
                        return items;

                }


                List<Opc.Uaold.Client.MonitoredItem> mitems = new List<Opc.Uaold.Client.MonitoredItem>();
                IList<Opc.Uaold.ServiceResult> results = null;
                var setting = enable ? Opc.Uaold.MonitoringMode.Reporting : Opc.Uaold.MonitoringMode.Disabled;

                var ritems = new List<EItem>();
                // ritems collects every non-diagnostic item, while mitems gets only those that
                // have a monitored item. An item without one has its trigger reinitialized on
                // enable but keeps its Enabled and State.
                foreach (var i in items)
                {
                    if (i is DiagnosticItem)
                    {
                        continue;
                    }
                    Opc.Uaold.Client.MonitoredItem mitem = (i as UAItemOLD)?.MonitoredItem;
                    if (mitem != null)
                        mitems.Add(mitem);
                    if (enable)
                        i.ReInitializeTrigger();
                    ritems.Add(i);
                }

                {
                    try
                    {
                        LogTrace.WriteInfo("Setting monitoringmode for items: " + mitems.Count);
                        // Returns one result per monitored item in mitems, in the same order.
                        results = m_subscription.SetMonitoringMode(setting, mitems);
                        LogTrace.WriteInfo("Finished setting monitoringmode for items: " + mitems.Count);
                    }
                    catch (Opc.Uaold.ServiceResultException se)
                    {
                        // A service error sets every non-diagnostic item's ResultID to the status
                        // code and is rethrown without the exit log.
                        Server.CheckException(se, false);
                        ritems.ForEach(i => i.Properties.ResultID = (int)se.StatusCode);
                        throw se;
                    }
                    catch (Exception ex)
                    {
                        Server.CheckException(ex, false);
                        // Other exceptions write the exit log, set each ResultID from the top of
                        // the server's ResourceInfo, and rethrow.
                        LogTrace.WriteMethodLog(false, "EnableItems: " + Name + " enabled= " + Enabled + " Updaterate= " + UpdateRate + " Item Count: " + ritems.Count);
                        ritems.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);
                        throw ex;
                    }
                    if (results != null)
                    {
                        // results are matched by position to mitems, the monitored items passed to
                        // SetMonitoringMode, and each goes to the item that is its handle.
                        for (int index = 0; index < results.Count; index++)
                        {
                            EItem i = mitems[index].Handle as EItem;
                            // A missing result counts as a failure for that item.
                            if (results[index] == null)
                            {
                                LogTrace.WriteError("An error occurred adding the " + i.BrowsePath + " item");
                                i.State = EItem.ItemState.Fail;
                                continue;
                            }
                            if (!Opc.Uaold.StatusCode.IsGood((Opc.Uaold.StatusCode)results[index].Code))
                            {
                                LogTrace.WriteError(string.Format("EnableItems failed for item {0}.  Enabled:{1}", i.BrowsePath, enable));
                                // Each field is read in its own try so that a property that throws
                                // cannot stop the other fields from being logged.
                                try
                                {
                                    LogTrace.WriteError("17051810 - SymbolicId: " + results[index].SymbolicId);
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051811");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051812 - Code: " + results[index].Code.ToString());
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051813");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051814 - AdditionalInfo: " + results[index].AdditionalInfo);
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051815");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051816 - InnerResult: " + results[index].InnerResult?.ToString());
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051817");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051818 - LocalizedText: " + results[index].LocalizedText?.ToString());
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051819");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051820 - StatusCode: " + results[index].StatusCode.ToString());
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051821");
                                }
                                try
                                {
                                    LogTrace.WriteError("17051822 - NamespaceUri: " + results[index].NamespaceUri);
                                }
                                catch (Exception)
                                {
                                    LogTrace.WriteError("17051823");
                                }
                                i.State = EItem.ItemState.Fail;
                                i.CheckException(new Opc.Uaold.ServiceResultException(results[index]));
                                continue;
                            }
                            // Only reached for a good result, so Enabled changes only when the
                            // server accepted the new mode.
                            i.Enabled = enable;
                            i.State = EItem.ItemState.Asynchronous;
                        }
                    }
                    else // keep offline
                    {
                        // With no results, each monitored item's owner is marked as though the
                        // change succeeded.
                        for (int index = 0; index < mitems.Count; index++)
                        {
                            (mitems[index].Handle as EItem).Enabled = enable;
                            (mitems[index].Handle as EItem).State = EItem.ItemState.Asynchronous;
                        }
                    }
                }
                LogTrace.WriteMethodLog(false, "EnableItems: " + Name + " enabled= " + Enabled + " Updaterate= " + UpdateRate + " Item Count: " + items.Count);

                return items;
            }
        }
        /// <summary>
        /// Applies to every item in FastItems, diagnostic ones included.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            return EnableItems(FastItems.Values.ToList(), enable);
        }

        /// <summary>
        /// Passes to the server only those items that are values in FastItems. ContainsValue scans
        /// every entry for each item. The full input list is returned, including items that were
        /// not read.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {
            List<EItem> temp = new List<EItem>();
            foreach (var i in items)
            {
                if (!FastItems.ContainsValue(i))
                    continue;
                temp.Add(i);
            }

            Server.ReadItems(temp);
            return items;
        }
        /// <summary>
        /// Errors from SetPublishingMode are logged and swallowed. Enabled is then read back from
        /// the inner subscription, so it reflects that state whether or not the call worked.
        /// </summary>
        public void Enable(bool enable)
        {
            try
            {
                m_subscription.SetPublishingMode(enable);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred changing the PublishingMode for subscription: " + Name + Environment.NewLine + ex.ToString());
            }
            Enabled = m_subscription.PublishingEnabled;
        }
        /// <summary>
        /// Assigns the publishing interval locally, then sends it to the server only when
        /// communication is open. The items' UpdateRate changes only after that call succeeds, and
        /// any exception is swallowed. The result compares the requested rate with
        /// PublishingInterval as read after the call.
        /// </summary>
        public bool Modify(int updaterate)
        {
            m_subscription.PublishingInterval = updaterate;
            try
            {
                if ((Server as UAServer).CommunicationOpen)                
                {
                    m_subscription.Modify();
                    FastItems.Values.ToList().ForEach(i => i.Properties.UpdateRate = updaterate);
                }
            }
            catch (Exception)
            {
            }
            bool success = updaterate == m_subscription.PublishingInterval;
            return success;
        }
        /// <summary>
        /// Changes the monitoring mode of the listed items' monitored items. Errors are logged with
        /// the browse paths and passed to the server's CheckException, but not rethrown.
        /// </summary>
        public List<UAItemOLD> Modify(Opc.Uaold.MonitoringMode mode, List<UAItemOLD> itemstoupdate)
        {
            List<Opc.Uaold.Client.MonitoredItem> temp = new List<Opc.Uaold.Client.MonitoredItem>();
            foreach (UAItemOLD item in itemstoupdate)
            {
                if (item.MonitoredItem == null) continue;
                // Items whose monitored item already has the mode asked for, and items with no
                // monitored item, are not sent.
                if (item.MonitoredItem.MonitoringMode == mode) continue;
                temp.Add(item.MonitoredItem);
            }
            try
            {
                if ((Server as UAServer).CommunicationOpen)
                    m_subscription.SetMonitoringMode(mode, temp);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred in Modify. Unable to change the monitoring mode for items: " + String.Join(Environment.NewLine + ",", itemstoupdate.Select(u => u.BrowsePath).ToArray()));
                Server.CheckException(ex);
            }

            // Whenever communication is open, every listed item's CurrentMode is set to the mode.
            // This covers skipped items and also holds when SetMonitoringMode threw.
            if ((Server as UAServer).CommunicationOpen)
            {
                foreach (var i in itemstoupdate)
                {
                    i.CurrentMode = mode;
                }
            }

            return itemstoupdate;
        }
        /// <summary>
        /// Handles a session notification. Messages for any subscription other than the current
        /// inner one, such as the one replaced by ReEnable, are ignored.
        /// </summary>
        internal void OnDataChange(Opc.Uaold.Client.Session sender, Opc.Uaold.Client.NotificationEventArgs e)
        {
            LogTrace.WriteMethodLog(true, "OnDataChange: " + Name);
            if (e.Subscription != m_subscription)
            {
                LogTrace.WriteMethodLog(false, "OnDataChange: " + Name);
                return;
            }
            IList<Opc.Uaold.MonitoredItemNotification> MissedItems = e.NotificationMessage.GetDataChanges(false);

            var Items = new HashSet<EItem>();

            // Groups the changed values by client handle. Handles 5, 5 and 7 give a two-value
            // group for 5 and a one-value group for 7.
            var GroupList = MissedItems.GroupBy(me => me.ClientHandle, m => m.Value);
            foreach (var group in GroupList)
            {
                // A single-value group looks up its item with TryGetValue and skips unknown
                // handles. It then calls the single-value SetProperties overload through a cast to
                // UAItemOLD.
                if (group.Count() == 1)
                {
                    //This is for diagnostic items.
                    LogTrace.WriteInfo("Looking for item: " + group.Key.ToString());
                    if (!FastItems.TryGetValue(group.Key, out EItem Current))
                    {
                        continue;
                    }
                    LogTrace.WriteInfo("Found item: " + Current.BrowsePath);
                    ((UAItemOLD)Current).SetProperties(group.First());
                    Items.Add(Current);
                }
                else
                {
                    //This is for regular items
                    UAItemOLD item = FastItems[group.Key] as UAItemOLD;

                    if (item == null)
                        continue;

                    item.SetProperties(group);
                    Items.Add(item);
                }
            }

            // The HashSet reports each item once per message. DataChanged is raised only when at
            // least one handle matched an item.
            if (Items.Count > 0)   
                DataChanged?.Invoke(this, Items.ToList());
            LogTrace.WriteMethodLog(false, "OnDataChange: " + Name);
        }
        /// <summary>
        /// Sets an item's ResultID from the error at the top of the server's ResourceInfo stack,
        /// the same expression written inline in AddItems and EnableItems.
        /// </summary>
        private void ta(EItem i) => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode;

    }

}
