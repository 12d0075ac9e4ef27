/*
 * Groups Modbus master items and diagnostic items under one server, and polls the active items on
 * a one-shot timer that rearms itself after each pass. AddItems, EnableItems and RemoveItems share
 * one lock, but the poll runs on a timer thread without it. Enable starts the timer. Each pass
 * first tries to reconnect dropped Modbus clients, then reads every active item and raises
 * DataChanged with them. Polling stops once the subscription is disabled, has no items or its
 * server is disconnected. Items that fail to add can move the server into the Reconnecting state.
 */
using System;
using System.Collections.Generic;
using Debugging;
using Opc;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Resources.InterProcess;
using Opc.Ua;

namespace Resources
{
    public class ModbusMasterSubscription : ISubscription
    {
        /// <summary>
        /// One-shot polling timer. StartSyncReadThread replaces it, and the poll disposes it and
        /// sets it to null when polling stops.
        /// </summary>
        [NonSerialized]
        Timer m_synctimer;
        /// <summary>
        /// Raised after each poll pass with the active items, by InitialReadItems with the items it
        /// read, and by OnDataChange with diagnostic and redundant items.
        /// </summary>
        [field: NonSerialized]
        public event DataChange DataChanged;

        public ModbusMasterSubscription(EServer server, string name, int updaterate) : this(server, name, updaterate, null) { }
        /// <summary>
        /// Guards changes to Items from AddItems, EnableItems and RemoveItems. Enable runs inside
        /// it when called from EnableItems.
        /// </summary>
        object m_subscriptionlock = new object();
        bool btemp = false;

        /// <summary>
        /// Items starts empty, and Enabled starts false, which the failure path in Enable depends
        /// on.
        /// </summary>
        public ModbusMasterSubscription(EServer server, string name, int updaterate, List<EItem> items)
        {
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
        }


        public string Alias { get; set; }
        public object Clienthandle { get; set; }
        public int UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public EServer Server { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Diagnostic items are added and activated directly, while Modbus items are checked one by
        /// one before they are added. The return value is the outcome of the last Modbus item
        /// processed, or true when every item is diagnostic.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            lock (m_subscriptionlock)
            {
                bool result = false;
                bool DirectItemsFailed = false;
                if (items.Exists(i => i is DiagnosticItem))
                {
                    foreach (EItem d in items.Where(i => i is DiagnosticItem))
                    {
                        Items.Add(d);
                        d.Subscription = this;
                        d.Active = true;
                        // A diagnostic item with no value yet is reset here so that later reads
                        // and events see an initialized value.
                        if (d.Properties.Value == null) (d as DiagnosticItem).ResetValue(); //  This is in Additems top make sure it's initialized.
                    }

                    // With only diagnostic items there is nothing to validate, so the jump goes
                    // straight to the diagnostic refresh and returns true.
                    if (items.All(i => i is DiagnosticItem))
                    {
                        result = true;
                        goto skip;
                    }
                }

                // Only ModbusMasterItem instances go on from here; items of any other type are
                // neither added nor marked.
                List<EItem> nodestoadd = items.Where(i => i is ModbusMasterItem).ToList();
                bool retry = true;
                List<EItem> templist = new List<EItem>();
                // While the server flags a subscription recovery in progress, the add waits the
                // configured time before touching the items.
                if (Server.bServerUpSubscription == true) { System.Threading.Thread.Sleep(Server.iSubscriptionWaitTime); }   //  This is used to block during the subscription thats trying to find the server again.
                do
                {
                    try
                    {
                        retry = false;
                        for (int index = 0; index < nodestoadd.Count(); index++)
                        {
                        // An item whose Modbus server is not connected is marked failed and
                        // inactive, and gets a NotConnectedException through CheckException.
                        if ((nodestoadd[index].Server as ModbusMasterServer).Connected == false)
                        {
                            nodestoadd[index].State = EItem.ItemState.Fail;
                            nodestoadd[index].BState = Resource.BaseState.Fail;
                            nodestoadd[index].Active = false;
                            LogTrace.WriteError("AddItems failed for item: " + nodestoadd[index].BrowsePath);
                            LogTrace.WriteError("Last win32 error code returned from additems call: " + ((uint)Marshal.GetLastWin32Error()).ToString());
                            Opc.NotConnectedException ex = new Opc.NotConnectedException("Error adding item to subscription");
                            nodestoadd[index].CheckException(ex);
                            retry = true;
                            result = false;
                            // When the server option is set, the failed item is still kept in
                            // Items, and after the loop the server is moved to Reconnecting.
                            if (Server.bReconnectFailtoAdd == true)
                            {
                                Items.Add(nodestoadd[index]);
                                DirectItemsFailed = true;
                            }
                        }
                        else if ((nodestoadd[index] as ModbusMasterItem).Addresses.Any(x => x > 65535))
                        {
                            // Modbus addresses are 16-bit, so any address above 65535 (for example
                            // 70000) fails the item in the same way as a disconnected server.
                            nodestoadd[index].State = EItem.ItemState.Fail;
                            nodestoadd[index].BState = Resource.BaseState.Fail;
                            nodestoadd[index].Active = false;
                            LogTrace.WriteError("AddItems failed for item: " + nodestoadd[index].BrowsePath);
                            LogTrace.WriteError("One or more address values exceed the modbus protocall limit");
                            LogTrace.WriteError("Last win32 error code returned from additems call: " + ((uint)Marshal.GetLastWin32Error()).ToString());
                            Opc.NotConnectedException ex = new Opc.NotConnectedException("Error adding item to subscription");
                            nodestoadd[index].CheckException(ex);
                            retry = true;
                            result = false;
                            if (Server.bReconnectFailtoAdd == true)
                            {
                                Items.Add(nodestoadd[index]);
                                DirectItemsFailed = true;
                            }
                        }
                        else
                        {
                            (nodestoadd[index] as ModbusMasterItem).Addresses.Sort();
                            // The addresses have just been sorted ascending. The item is then
                            // bound to this subscription, activated and cleared of any earlier
                            // failure.
                            nodestoadd[index].Subscription = this;
                            nodestoadd[index].Active = true;
                            result = true;
                            // The item state follows the server mode. If the server is in neither
                            // mode, for example Reconnecting, the item state is left as it was.
                            if (Server.State == EServer.ServerState.Asynchronous) nodestoadd[index].State = EItem.ItemState.Asynchronous;
                            if (Server.State == EServer.ServerState.Synchronous) nodestoadd[index].State = EItem.ItemState.Synchronous;
                            nodestoadd[index].BState = Resource.BaseState.None;
                            nodestoadd[index].Properties.ResultID = 0;

                            Items.Add(nodestoadd[index]);
                        }
                    }
                        // retry is cleared after the pass, and the catch also clears it, so the do
                        // loop makes a single pass.
                        retry = false;
                    }
                    catch (Exception e)
                    {
                        // Any exception fails every Modbus item in the batch. Items already added
                        // to Items during this pass stay there, but inactive.
                        Server.CheckException(e, false);
                        foreach (EItem item in nodestoadd)
                        {
                            item.State = EItem.ItemState.Fail;
                            item.BState = Resource.BaseState.Fail;
                            item.Active = false;
                            item.CheckException(e);
                        }

                        if (Server.CheckForDisconnection(e))
                        {
                            Server.State = EServer.ServerState.Reconnecting;
                        }
                        result = retry = false;                 
                    }
                } while (retry);

                // DirectItemsFailed is only set when the reconnect-on-failed-add option kept a
                // failed item.
                if (DirectItemsFailed)
                {
                    // The log entry and state change happen only once, when the server is not
                    // already reconnecting.
                    if (Server.State != EServer.ServerState.Reconnecting)
                    {
                        LogTrace.WriteError("18062501 - There were items that failed to add. Option to reconnect on failed items being sent to " + this.Server.UserFriendlyName + " on computer: " + this.Server.Computer.BrowsePath);
                        Server.State = EServer.ServerState.Reconnecting;
                    }
                }
            // Both the diagnostic-only path and the full path refresh the server's active-item
            // diagnostic before returning.
            skip:;
                Server.UpdateActiveItemDiagnostic();
                return result;
            }
        }
        /// <summary>
        /// Returns at once when the value is unchanged, so repeated calls do not restart the timer.
        /// Disabling also starts a timer: its first pass sees Enabled false, then disposes the
        /// timer and stops.
        /// </summary>
        public void Enable(bool enable)
        {
            if (Enabled == enable) return;  //  Allows subscriptions to be in sync with their handle if manipulated outside of the lib
            try
            {
                Enabled = enable;
                Server.UpdateActiveItemDiagnostic();
                StartSyncReadThread();
            }
            catch (Exception e)
            {
                Server.CheckException(e);
                if (Server.CheckForDisconnection(e))
                {
                    Server.State = EServer.ServerState.Reconnecting;
                }
                // Enabled is reset so that a later Enable(true) is not skipped by the
                // unchanged-value check. The exception is then passed to the caller.
                Enabled = false; //  For this to work, enabled must be false by default on a subscription.
                throw e;    //  Just so the error isn't swallowed.
            }
        }
        /// <summary>
        /// Diagnostic items only get their Enabled flag. The other items are narrowed to those in
        /// this subscription, then flagged, and the subscription itself is enabled to match. The
        /// narrowed list is returned, or the input list on the early exits.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            lock (m_subscriptionlock)
            {
                LogTrace.WriteMethodLog(true, "EnableItems: " + this.Name + " Enabled= " + Enabled.ToString() + " Updaterate= " + UpdateRate.ToString() + " Item Count: " + items.Count.ToString() +
                    " Setting to Enabled=" + enable.ToString());    // Capture the ItemCount
                // An empty list returns as is. The jump to end leaves the lock block, which
                // releases the lock.
                if (items.Count == 0) goto end;
                if (items.Exists(i => i is DiagnosticItem))
                {
                    foreach (EItem d in items.Where(i => i is DiagnosticItem)) d.Enabled = enable;

                    if (items.All(i => i is DiagnosticItem))
                    {
                        goto end;
                    }
                }

                // Items that do not belong to this subscription are dropped. The enable flag is
                // applied to these items and to the subscription.
                items = Items.Intersect(items).Cast<EItem>().ToList();
                // State is set to Asynchronous for every item, whatever mode the server is in.
                items.ForEach(t => 
                { 
                    t.Active = enable;
                    t.Enabled = enable;
                    t.State = EItem.ItemState.Asynchronous;
                });                
                Enable(enable);
                LogTrace.WriteMethodLog(false, "EnableItems: " + this.Name + " enabled= " + Enabled.ToString() + " Updaterate= " + UpdateRate.ToString() + " Item Count: " + items.Count.ToString());    // Capture the ItemCount
                Server.UpdateActiveItemDiagnostic();
            }
            end: ;
            return items;
        }
        /// <summary>
        /// Applies the flag to a snapshot of every item currently in the subscription.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            return EnableItems(Items.ToList(), enable);
        }

        /// <summary>
        /// Diagnostic items are forwarded unchanged. For each changed item, the first RedundantItem
        /// in Items that contains it takes its properties and is reported instead. A redundant item
        /// that contains several of the changed items is reported once per match.
        /// </summary>
        internal void OnDataChange(object sender, List<EItem> ItemsChanged)
        {
            // A null or empty change list raises no event.
            if (ItemsChanged == null || ItemsChanged.Count == 0) return;

            List<EItem> updated = new List<EItem>(ItemsChanged.Count);
            updated.AddRange(ItemsChanged.Where(i => i is DiagnosticItem));

            foreach (var item in ItemsChanged)
            {
                EItem redundantitem = Items.Where(e => e is RedundantItem).FirstOrDefault(ii => (ii as RedundantItem).Contains(item));

                if (redundantitem != null)
                {
                    redundantitem.SetProperties(item.Properties);
                    updated.Add(redundantitem);
                }
            }

            // The event fires only if at least one diagnostic or redundant item was collected.
            if (updated.Count() > 0) DataChanged?.Invoke(sender, updated);
        }

        /// <summary>
        /// The poll reads UpdateRate when it rearms, so a new rate takes effect after the current
        /// pass. Always returns true.
        /// </summary>
        public bool Modify(int updaterrate)
        {
            UpdateRate = updaterrate;
            return true;
        }
        /// <summary>
        /// Reads are done by the server. The same list instance is returned, so results are seen
        /// through the items themselves.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {
            Server.ReadItems(items);
            return items;
        }
        public void Refresh()
        {
        }
        /// <summary>
        /// Only items that belong to this subscription are detached. They are removed from the
        /// server's active items and left Disconnected with their watchdog stopped. Once Items is
        /// empty, even if it already was, the subscription removes itself from the server. Always
        /// returns true.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            lock (m_subscriptionlock)
            {
                items = Items.Intersect(items).Cast<EItem>().ToList();

                items.ForEach(t => 
                { 
                    t.Watchdog.Stop(); 
                    t.Active = false;
                    t.Enabled = false;
                    t.Subscription = null;
                    Server.ActiveItems.Remove(t);
                    t.State = EItem.ItemState.Disconnected;
                    Items.Remove(t);
                });
                if (Items.Count() == 0)
                {
                    Server.RemoveSubscription(this);
                }
                Server.UpdateActiveItemDiagnostic();
                return true;
            }
        }
        //  This sucks, basically iterates over am item list, and calls item write, based on which one is passed.
        public bool Write(List<ItemContainer> ItemValues)
        {
            bool result = false;

            // Diagnostic writes run before Modbus writes, and items of other types are skipped.
            // Exceptions from these writes are outside the try below, so they reach the caller.
            foreach (ItemContainer e in ItemValues.Where(o => o.Item is DiagnosticItem))
            {
                (e.Item as DiagnosticItem).Write(e.Value);
            }

            foreach (ItemContainer e in ItemValues.Where(o => o.Item is ModbusMasterItem))
            {
                (e.Item as ModbusMasterItem).Write(e.Value);
            }
            try
            {
                if (Server.Connected)
                {
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteInfo("19012201 - There was a failure writing. Exception: " + e.Message);
            }
            return result;
        }
        
        /// <summary>
        /// Reads the items, then raises DataChanged with the whole list, whether or not each item
        /// is active.
        /// </summary>
        public List<EItem> InitialReadItems(List<EItem> items)
        {
            ReadItems(items);
            DataChanged?.Invoke(this, items);
            return items;
        }

        /// <summary>
        /// The new timer has due time 0 and period -1, so it fires once right away, and each pass
        /// schedules the next one itself. Any failure here is logged and the old timer stays
        /// disposed.
        /// </summary>
        internal void StartSyncReadThread()
        {
            try
            {
                m_synctimer?.Dispose();
                Timer temp = new Timer(SynchronousPollThread, null, 0, -1);
                m_synctimer = temp;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("131101201301 - Caught and error trying to kill the synch thread. Exception: " + e.Message);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread. Reads happen only while the subscription has items, is
        /// enabled and its server is connected.
        /// </summary>
        void SynchronousPollThread(object state)
        {
            try
            {
                if (Items.Count > 0 && Enabled == true && Server.Connected == true)
                {
                    try
                    {
                        // Dropped Modbus clients get a reconnect attempt before any item is read.
                        if ((Server as ModbusMasterServer).MasterDictionary.Any(x => x.Value.Connected == false)) TryModbusReconnect();
                        if (Items.Where(i => i.Active).Count() > 0 && Enabled)
                            foreach (EItem item in Items.Where(i => i.Active))
                            {
                                item.Read();

                            }
                        // Reports every active item after each pass, not only the ones whose
                        // values changed.
                        if (DataChanged != null && Items.Where(i => i.Active).Count() > 0 && Enabled)
                            DataChanged(this, Items.Where(i => i.Active).ToList());
                    }
                    catch (Exception e)
                    {
                        // A read error ends this pass's reads and event, but the timer is still
                        // rearmed below, so polling goes on.
                        LogTrace.WriteError("Read error in Synchronous Update for subscription: " + Name + " Rate: " + UpdateRate.ToString() + ". Exception: " + e.Message);
                        LogTrace.WriteError("18041301 - Subscription.Items.Count: " + Items.Count().ToString());
                    }

                }
                else
                {
                    // Failing any condition stops polling. A later Enable or StartSyncReadThread
                    // call starts it again.
                    m_synctimer?.Dispose();
                    m_synctimer = null;
                    return;
                }
                // Rearms one shot after the rate. With UpdateRate 1000, the next pass starts one
                // second after this one ends, so the real period is the rate plus the read time.
                m_synctimer?.Change(UpdateRate, -1);
            }
            catch (ObjectDisposedException)
            {
                // Change throws if the timer was disposed during the pass, for example by a
                // concurrent restart. A fresh timer then fires immediately.
                m_synctimer = new Timer(SynchronousPollThread, null, 0, -1);
            }


        }


        /// <summary>
        /// Each disconnected client gets one connect attempt. Failures are swallowed so one
        /// unreachable client does not block the others, and the next poll tries again.
        /// </summary>
        private void TryModbusReconnect()
        {
            foreach(KeyValuePair<string, EasyModbus.ModbusClient> e in (Server as ModbusMasterServer).MasterDictionary.Where(x => x.Value.Connected == false))
            {
                try
                {
                    e.Value.Connect();
                }
                catch
                {

                }
            }
        }
    }
}
