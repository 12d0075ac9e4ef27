/*
 * Collects item changes and hands them to DataChanged listeners in batches, from a background
 * thread that wakes every UpdateRate milliseconds while Enabled is true. OnDataChange sends
 * changes for items newly registered through AddItems straight to listeners, and merges all other
 * changes into queueditemchanges for the timer loop to deliver. The updatelock field guards that
 * queue between the caller of OnDataChange and the timer thread. AddItems, RemoveItems,
 * EnableItems and Enable lock on the instance instead. No change reaches listeners until
 * Enable(true) has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using InterProcess = Resources.InterProcess;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Resources
{
    [Serializable]
    public class SimulationSubscription : ISubscription
    {

        /// <summary>
        /// Chains to the main constructor with a null server.
        /// </summary>
        public SimulationSubscription(string name, int updaterate) : this(null, name, updaterate) { }

        private object updatelock = new object();

        [NonSerialized]
        private Thread SubscriptionThread = null;

        /// <summary>
        /// Not serialized, so OnDeserializedMethod rebuilds it empty, while itemstoupdate below is
        /// serialized with its contents.
        /// </summary>
        [NonSerialized]
        private InterProcess.SafeList<EItem> queueditemchanges = new InterProcess.SafeList<EItem>();
        private InterProcess.SafeList<EItem> itemstoupdate = new InterProcess.SafeList<EItem>();

        public SimulationSubscription(EServer server, string name, int updaterate)
        {
            this.UpdateRate = updaterate;
            this.Name = name;
            this.Server = server;
            Items = new InterProcess.SafeList<EItem>();
            // Created here but not started; Enable(true) starts it.
            SubscriptionThread = new Thread(SubscriptionTimer);
            SubscriptionThread.IsBackground = true;
        }

       private object list { get; set; }

        [field: NonSerialized]
        public event DataChange DataChanged;

        public delegate void delChangeItems(List<EItem> lItemsToAdd, bool bAdded);

        [field: NonSerialized]
        public event delChangeItems ItemsChanged;

        /// <summary>
        /// Changes for items still waiting for their first update are sent at once, then removed
        /// from both the pending set and the incoming list so they are not queued as well. Example:
        /// incoming {A,B} and pending {A,C} fires A now, leaves pending {C} and queues B.
        /// </summary>
        public void OnDataChange(object sender, List<EItem> ItemsChanged)
        {
            lock (updatelock)
            {
                if (itemstoupdate.Count > 0)
                {
                    List<EItem> fc = ItemsChanged.Intersect(itemstoupdate).ToList();
                    ForceDataChange(null, fc);
                    itemstoupdate = new InterProcess.SafeList<EItem>(itemstoupdate.Except(fc));
                    ItemsChanged = ItemsChanged.Except(fc).ToList();
                }

                // Merging keeps an item that changes twice between ticks in the queue only once.
                List<EItem> newitems = queueditemchanges.Union(ItemsChanged);
                queueditemchanges = new InterProcess.SafeList<EItem>(newitems);
            }
        }


        /// <summary>
        /// Empty lists are dropped, and nothing is raised while the subscription is disabled.
        /// </summary>
        public void ForceDataChange(object sender, List<EItem> ItemsChanged)
        {
            if (ItemsChanged.Count == 0) return;
            if(Enabled)DataChanged?.Invoke(this, ItemsChanged);
        }

        [OnDeserialized]
        void OnDeserializedMethod(StreamingContext context)
        {
            queueditemchanges = new InterProcess.SafeList<EItem>();
        }

        /// <summary>
        /// Runs until Enabled turns false. While DataChanged has no handlers, the queue is neither
        /// sent nor cleared, so changes build up until a handler attaches.
        /// </summary>
        private void SubscriptionTimer()
        {
            while (Enabled)
            {
                if (DataChanged != null)
                {
                    lock (updatelock)
                    {
                        if (queueditemchanges.Count > 0)
                        {
                            // Handlers get a copy, so clearing the queue afterwards does not empty
                            // the list they were given.
                            List<EItem> l = queueditemchanges.ToList();
                            DataChanged(this, l);
                        }

                        queueditemchanges.Clear();
                    }
                }
                Thread.Sleep(UpdateRate);
            }
        }

        public string Alias { get; set; }

        public object Clienthandle { get; set; }

        public int UpdateRate { get; set; }

        public InterProcess.SafeList<EItem> Items { get; set; }

        public EServer Server { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; private set; }

        public bool Write(List<ItemContainer> ItemValues)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only items not already in Items are appended to it. Every passed item still gets this
        /// subscription and joins itemstoupdate, so its next change skips the timer.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            lock (this)
            {
                Items.AddRange(items.Except(Items));
                items.ForEach(i => i.Subscription = this);
                itemstoupdate.AddRange(items);
                ItemsChanged?.Invoke(items, true);
                return true;
            }
        }

        /// <summary>
        /// Besides marking items disconnected, drops them from the pending queue and first-update
        /// set so no further change for them is delivered.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            lock (this)
            {
                foreach (var i in items)
                {
                    i.State = EItem.ItemState.Disconnected;
                    i.Active = false;
                }
                Items = new InterProcess.SafeList<EItem>(Items.Except(items));
                queueditemchanges = new InterProcess.SafeList<EItem>(queueditemchanges.Except(items));
                itemstoupdate = new InterProcess.SafeList<EItem>(itemstoupdate.Except(items));
                ItemsChanged?.Invoke(items, false);
                return true;
            }
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            return items;
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }

        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            lock (this)
            {
                items.ForEach(i => i.Enabled = enable);
                // Disabling discards queued changes for these items; enabling does not bring them
                // back.
                if (!enable) queueditemchanges = new InterProcess.SafeList<EItem>(queueditemchanges.Except(items));
                return items;
            }
        }

        public List<EItem> EnableItems(bool enable)
        {
            throw new NotImplementedException();
        }

        public void Enable(bool enable)
        {
            lock (this)
            {
                // Repeating the current state returns early, so a running thread is never started
                // twice.
                if (Enabled == enable) return;
                Enabled = enable;

                // The null check covers a deserialized instance, whose thread field is not
                // restored; for it no loop starts.
                if (enable && SubscriptionThread != null)
                {
                    // A Thread cannot be restarted, so after the earlier loop has exited a fresh
                    // thread is created.
                    if (SubscriptionThread.ThreadState == System.Threading.ThreadState.Unstarted)
                        SubscriptionThread.Start();
                    else
                    {
                        SubscriptionThread = new Thread(SubscriptionTimer);
                        SubscriptionThread.Start();
                    }
                }
            }
        }

        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }
    }
}
