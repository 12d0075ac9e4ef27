/*
 * Adapts an OPC Alarms and Events subscription to the program's ISubscription model by keeping a
 * list of EItem sources along with the subscription's name, update rate and enabled flag. The add,
 * remove and enable methods keep each item's Subscription back-reference and the server's
 * active-item diagnostic in step. Enabling either writes the Active flag to the OPC subscription
 * when the server is asynchronous or starts a polling thread when it is not. Incoming event
 * notifications reach OnDataChanged, are grouped by matching AESource, applied to that source, and
 * passed to DataChanged listeners.
 */
using Resources.InterProcess;
using Opc.Ae;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Debugging;

namespace Resources
{
    [Serializable]
    public class AESubscription: ISubscription
    {
        #region Thread handle

        /// <summary>
        /// Handle of the synchronous poll thread; StartSyncReadThread replaces it, and the poll
        /// loop sets it back to null when it exits.
        /// </summary>
        [NonSerialized] //Do not save
        private Thread ThreadSync;

        #endregion

        /// <summary>
        /// Raised once per OnDataChanged call with the sources that received notifications; the
        /// list can be empty.
        /// </summary>
        public event DataChange DataChanged; //Event-Delegate for monitored items in subscription
        public bool Write(List<ItemContainer> ItemValues)
        {
            throw new NotImplementedException();
        }
        public Subscription OPCSub { get; private set; } // OPC subscription object

        #region Constructors

        public AESubscription(EServer server, Subscription sub, string name, int updaterate)
            : this(server, sub, name, updaterate, null)

        { }

        /// <summary>
        /// Enabled starts as a copy of sub.Active so the local flag matches the OPC object; with a
        /// null item list the subscription starts empty, otherwise each given item is pointed back
        /// at this instance.
        /// </summary>
        public AESubscription(EServer server, Subscription sub, string name, int updaterate, List<EItem> items)
        {
            OPCSub = sub;
            Enabled = sub.Active;
            Server = server;
            UpdateRate = updaterate;
            Name = name;

            if (items != null) //Reconstruct Subscription 
            {
                Items = new SafeList<EItem>();
                Items.AddRange(items);
                foreach (EItem item in items)
                {
                    item.Subscription = this;
                }
            }
            else
                Items = new SafeList<EItem>(); //add
        }
        #endregion

        #region ISubscription Members
        public string Alias { get; set; }

        public object Clienthandle { get; set; }

        public int UpdateRate { get; set; }
        #endregion



        #region ISubscription Members
        public SafeList<EItem> Items { get; set; }

        public EServer Server { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        #region Item Methods
        /// <summary>
        /// Every incoming item is marked active first; if that throws, the exception goes to
        /// Server.CheckException and false is returned with nothing added.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            // add the items to the local collection.
            try
            {
                items.ForEach(i => { i.Active = true; });
            }
            catch (Exception Excep)
            {
                Server.CheckException(Excep, false);
                return false;
            }
            Items.AddRange(items);
            // Sets the back-reference on every held item, not only the ones just added.
            Items.ForEach(i => i.Subscription = this);
            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        /// <summary>
        /// Each given item is removed from the local list, its watchdog stopped, its flags and
        /// back-reference cleared, it is dropped from the server's ActiveItems and marked
        /// Disconnected.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            // Remove the item from the subscription
            try
            {

            }
            catch (Exception Exception)
            {
                throw Exception;
            }
            items.ForEach(t => { 
                Items.Remove(t); 
            });
            items.ForEach(t =>
            {
                t.Watchdog.Stop();
                t.Active = false;
                t.Enabled = false;
                t.Subscription = null;
                Server.ActiveItems.Remove(t);
                t.State = EItem.ItemState.Disconnected;
            });

            // Once the last item is gone the whole subscription is switched off through Enable,
            // which does nothing if it is already off.
            if (Items.Count == 0)
                Enable(false);//TurnOff

            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException(this.GetType().Name + ": ReadItems");
        }

        /// <summary>
        /// Asks the OPC subscription to resend current events; skipped while inactive.
        /// </summary>
        public void Refresh()
        {
            //Dont care if it fails
            if (!OPCSub.Active) return;
            try
            {
                OPCSub.Refresh();
            }
            catch
            {

            }
        }

        public List<EItem> EnableItems(List<EItem> items, bool enabled)
        {
            // Loops over a copy so items can be removed from the caller's list mid-loop; items not
            // held here are dropped unless they are EVirtualItem.
            foreach (var itm in items.ToList())
            {
                if (!Items.Contains(itm) && !(itm is EVirtualItem)) items.Remove(itm); //Remove the items which dont belong to this subscription
                if (enabled) itm.ReInitializeTrigger(); //Start a new watchdog timer for each item
            }
            try
            {
                // In asynchronous mode the current OPC state is read, its Active flag changed and
                // written back; otherwise a fresh poll thread is started.
                if (Server.State == EServer.ServerState.Asynchronous)
                {
                    SubscriptionState mSubState = OPCSub.GetState();
                    mSubState.Active = enabled;
                    OPCSub.ModifyState(4, mSubState);
                }
                else
                {
                    StartSyncReadThread();
                }
                Enabled = enabled;

            }
            catch (Exception Exception)
            {
                throw Exception;
            }
            Server.UpdateActiveItemDiagnostic();
            // Returns the same list instance that was passed in, now without items foreign to this
            // subscription.
            return items;
        }

        public List<EItem> EnableItems(bool enable)
        {
            // Applies the request to a snapshot of all held items.
            return this.EnableItems(Items.ToList(), enable);
        }

        public void Enable(bool enable)
        {
            // Unlike EnableItems, this returns at once when the requested state is already set.
            if (Enabled == enable) return;
            try
            {
                if (Server.State == EServer.ServerState.Asynchronous)
                {
                    SubscriptionState mSubState = OPCSub.GetState();
                    mSubState.Active = enable;
                    OPCSub.ModifyState(4, mSubState);
                }
                else
                {
                    StartSyncReadThread();
                }
                Enabled = enable;
                Server.UpdateActiveItemDiagnostic();
            }
            catch (Exception Exception)
            {
                throw Exception;
            }
        }
        #endregion
        #endregion

        #region Threads
        /// <summary>
        /// Method for synchronous polling.
        /// </summary>
        private void StartSyncReadThread()
        {
            // A running poller is aborted first, so a restart replaces the poll thread instead of
            // adding a second one.
            if (ThreadSync != null && ThreadSync.IsAlive)
                ThreadSync.Abort();

            ThreadSync = new Thread(() => { this.SynchronousPollThread(); });
            ThreadSync.Start();
        }

        internal void SynchronousPollThread()
        {
            // Runs while the server stays synchronous, items remain and the subscription is
            // enabled; with UpdateRate 1000 each pass ends with a one-second sleep.
            while (Server.State == EServer.ServerState.Synchronous && Items.Count > 0 && Enabled)
            {
                try
                {
                
                }
                catch (ThreadAbortException)
                {
                    // blank
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("READ ERROR IN SYSTEM IO.");
                }

                Thread.Sleep(UpdateRate);
            }
            // Clearing the handle lets the next StartSyncReadThread see that no poller is alive.
            ThreadSync = null;
        }
        #endregion

        /// <summary>
        /// Groups notifications per source so each source is updated in one call and reported once;
        /// the result list capacity uses the notification count as an upper bound.
        /// </summary>
        internal void OnDataChanged(EventNotification[] notifications, bool refresh, bool lastRefresh)
        {
            List<EItem> _items = new List<EItem>(notifications.Count());

            Dictionary<EItem, List<EventNotification>> parseList = new Dictionary<EItem, List<EventNotification>>();//Dictionary reqired for space efficent operations

            foreach (EventNotification p in notifications)
            {
                // Notifications without a SourceID are logged and skipped.
                if (p.SourceID == null)
                {
                    LogTrace.WriteInfo("21062109");
                    continue;
                }
                AESource sourceItem = null;
                // If any item has the browse path "All Alarms and Events", it receives every
                // notification; otherwise a notification goes to the item whose BrowsePath equals
                // its SourceID. For example, with items Tank1 and Pump2 and notifications from
                // Tank1, Tank1 and Valve3, Tank1 gets two, Valve3 is dropped and Pump2 is not
                // reported.
                if (Items.Exists(
                    i => i.BrowsePath == "All Alarms and Events"))
                    sourceItem = Items.First(i => i.BrowsePath == "All Alarms and Events") as AESource;
                else
                    sourceItem = Items.FirstOrDefault(t => (t as AESource).BrowsePath ==
                    p.SourceID) as AESource;
                if (sourceItem == null)
                    continue;
                if (parseList.ContainsKey(sourceItem))
                {
                    parseList[sourceItem].Add(p);
                }
                else
                {
                    parseList.Add(sourceItem, new List<EventNotification>() { p });
                }
            }
            // Each grouped source gets all its notifications in one SetProperties call before
            // being added to the list passed to DataChanged.
            foreach (KeyValuePair<EItem, List<EventNotification>> kpair in parseList)
            {
                if (kpair.Key != null)
                {
                    (kpair.Key as AESource).SetProperties(kpair.Value.ToArray());
                    _items.Add(kpair.Key);
                }
            }
            DataChanged?.Invoke(this, _items);
        }

        /// <summary>
        /// Passes the mask and state straight to the OPC subscription; returns true on success and
        /// lets any failure propagate.
        /// </summary>
        public bool Modify(int mask, SubscriptionState state)
        {
            try
            {
                OPCSub.ModifyState(mask, state);
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Replaces the OPC subscription's filters, returning true on success and rethrowing any
        /// failure.
        /// </summary>
        public bool Modify(SubscriptionFilters filters)
        {
            try
            {
                OPCSub.SetFilters(filters);
            }
            catch (Exception e)
            {throw e;}
            return true;
        }
        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }
    }
}
