using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Threading;

namespace Resources
{
    /// <summary>
    /// An OPC subscription that loads all its data from an OPC server specified in the parent resource. The dataupdaterate is done manually by
    /// reading all the data from the OPC server, and then storing the changed datapoints and feeding that to the XMLRCP server.
    /// This server supports the multithreaded deadbanding specified in resource, when this is enabled, the datapoints are stored in a queue until the deadbanding
    /// thread requests them.
    /// </summary>
    [Serializable()]
    public class ServerSubscription : CommonInterfaces.Interfaces.ISubscription
    {
        private object listObject;
        private object clientHandle;
        private int updateRate;
        private List<CommonInterfaces.Interfaces.EItem> itemList;
        private CommonInterfaces.Interfaces.EServer server;
        private string subscriptionName;
        private bool isEnabled;

        #region Threading involved methods
        /// <summary>
        /// Since the data update is 'forced', updating happens automagically; as long as we poll the server regularly.
        /// </summary>
        [field: NonSerialized()]
        public event CommonInterfaces.Interfaces.DataChange DataChanged;

        // The thread for asycnhronous updating of data every UpdateRate ms.
        // This would create a thread for every subscription, instead of having 1 timer and iterate over
        // the e subscriptions.

        [NonSerialized()]
        private Thread SubscriptionThread = null;

        // To lock the access to the data.
        private object methodlock = new Object();
        // To lock the access to the queue of changes.
        private object queuelock = new Object();

        /// <summary>
        /// Forces an update and locks other datachanges, by filtering and binding all possible datachanges to a new (temporal) datachange event.
        /// </summary>
        public void OnDataChange(object sender, List<CommonInterfaces.Interfaces.EItem> ItemsChanged)
        {
            // Serialises whole change passes. Order matters: keep only this subscription's items,
            // drop disabled ones, send newly added items at once, then queue the rest.
            lock (methodlock)
            {
                // Get all changes from the connected items.
                ItemsChanged = Items.Intersect(ItemsChanged).ToList();
                // Filter out all disabled items.
                ItemsChanged = ItemsChanged.Where(i => i.Enabled == true).ToList();

                // itemstoupdate is filled by AddItems, so an item's first change after being added
                // goes out at once instead of waiting for the next timer pass.
                if (itemstoupdate.Count > 0)
                {
                    // Update all items if they are present in the itemchangedlist.
                    List<CommonInterfaces.Interfaces.EItem> forced = ItemsChanged.Intersect(itemstoupdate).ToList();
                    ForceDataChange(null, forced);
                    //Remove the items we already forced an update on from the itemstoupdate
                    itemstoupdate = itemstoupdate.Except(forced).ToList();
                    //Remove the forced items; so they are not enqueued.
                    ItemsChanged = ItemsChanged.Except(forced).ToList();
                }

                // Union keeps each item once by EItem equality, so an item that changes several
                // times between passes is sent once. Queue {A,B} plus changes {B,C} gives {A,B,C}.
                lock (queuelock)
                {
                    // Do not use AddRange, since the changes must be filtered for duplicates.
                    queueditemchanges = queueditemchanges.Union(ItemsChanged).ToList();
                }
            }
        }
        #endregion
        // The queue of items, read by the forced data update, and unloaded by the deadbanding thread.
        [NonSerialized()]
        private List<CommonInterfaces.Interfaces.EItem> queueditemchanges = new List<CommonInterfaces.Interfaces.EItem>();
        // Items detected for update on next forced update.
        private List<CommonInterfaces.Interfaces.EItem> itemstoupdate = new List<CommonInterfaces.Interfaces.EItem>();

        /// <summary>
        /// Forces a datachange by enqueueing all the items in given list.
        /// </summary>
        public void ForceDataChange(object sender, List<CommonInterfaces.Interfaces.EItem> ItemsChanged)
        {
            System.Console.WriteLine("Force datachange");
            // An empty list never reaches listeners. Nothing is sent while the subscription is
            // disabled or has no listeners.
            if (ItemsChanged.Count == 0) return;
            if (Enabled)
                if (DataChanged != null)
                    DataChanged(this, ItemsChanged);
        }

        /// <summary>
        /// Runs until Enabled is false. Disabling takes effect only when the loop next checks,
        /// which can be up to one UpdateRate later.
        /// </summary>
        private void SubscriptionTimer()
        {
            while (Enabled)
            {
                if (DataChanged != null)
                {
                    if (queueditemchanges.Count > 0)
                    {
                        //If there are items in the queue, send them to the deadbanding server
                        // Lock.
                        List<CommonInterfaces.Interfaces.EItem> chitems;
                        lock (queuelock)
                        {
                            // The snapshot is taken under the lock and the event is raised outside
                            // it, so handlers work on their own copy and do not block
                            // OnDataChange.
                            chitems = queueditemchanges.ToList();
                            queueditemchanges.Clear();
                        }
                        DataChanged(this, chitems);
                    }
                }
                // UpdateRate is in milliseconds and is the pause between passes. With 1000, at
                // most one batch goes out per second, plus handler time.
                Thread.Sleep(UpdateRate);
            }
        }

        #region ISubscriptionImplementation

        /// <summary>
        /// We have no client handle, but we just do this.
        /// </summary>
        public object Clienthandle
        {
            get { return clientHandle; }
            set { clientHandle = value; }
        }

        /// <summary>
        /// The update rate of the data; this is the poll rate of the server.
        /// </summary>
        public int UpdateRate
        {
            get { return updateRate; }
            set { updateRate = value; }
        }

        /// <summary>
        /// Items in this subscription.
        /// </summary>
        public List<CommonInterfaces.Interfaces.EItem> Items
        {
            get { return itemList; }
            set { itemList = value; }
        }

        /// <summary>
        /// The server of this subscription.
        /// </summary>
        public CommonInterfaces.Interfaces.EServer Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// The name of the subscription (other than the name of the resource).
        /// </summary>
        public string Name
        {
            get { return subscriptionName; }
            set { subscriptionName = value; }
        }

        /// <summary>
        /// If the subscription is enabled. Same as resourceenabled state.
        /// </summary>
        public bool Enabled
        {
            get { return isEnabled; }
            private set { isEnabled = value; }
        }

        private object list
        {
            get { return listObject; }
            set { listObject = value; }
        }


        /// <summary>
        /// Adds items to the subscription and adds it to the list of itemstoupdate
        /// </summary>
        public bool AddItems(List<CommonInterfaces.Interfaces.EItem> items)
        {
            // Duplicates are not checked and the call always returns true. Items also go into
            // itemstoupdate so their next change is sent immediately.
            Items.AddRange(items);
            itemstoupdate.AddRange(items);
            return true;
        }

        /// <summary>
        /// Removes items from the subscription.
        /// </summary>
        public bool RemoveItems(List<CommonInterfaces.Interfaces.EItem> items)
        {
            Items = Items.Except(items).ToList();
            lock (queuelock)
            {
                // Pending changes of removed items are purged so they are not delivered on the
                // next pass.
                queueditemchanges = queueditemchanges.Except(items).ToList();
            }
            return true;
        }

        /// <summary>
        /// Reads the given items ON THIS SUBSCRIPTION. This differs from the normal read, wich goes directly to the server.
        /// </summary>
        public List<CommonInterfaces.Interfaces.EItem> ReadItems(List<CommonInterfaces.Interfaces.EItem> items, bool async)
        {
            throw new NotImplementedException(this.GetType().Name + ": ReadItems");
        }

        /// <summary>
        /// Refreshes the subscription.
        /// </summary>
        public void Refresh()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enables / disables multiple items on this subscription.
        /// </summary>
        public List<CommonInterfaces.Interfaces.EItem> EnableItems(List<CommonInterfaces.Interfaces.EItem> items, bool enabled)
        {
            // The caller's items are changed in place and returned. Disabling drops their queued
            // changes. Enabling does not requeue anything.
            items.ForEach(i => i.Enabled = enabled);
            // Check if we need to delete the oldest values of the items in the queue.
            if (!enabled)
                lock (queuelock)
                {
                    queueditemchanges = queueditemchanges.Except(items).ToList();
                }
            return items;
        }

        /// <summary>
        /// Enables / disables the subscription and possibly the dataupdaterate.
        /// </summary>
        public void Enable(bool enable)
        {
            // Disabling only clears the flag. The running loop exits on its next check.
            Enabled = enable;
            if (enable)
            {
                if (SubscriptionThread != null)
                {
                    // The constructor's thread is Unstarted only on the first enable. A started
                    // thread cannot be started again, so later enables create a new one.
                    if(SubscriptionThread.ThreadState == ThreadState.Unstarted)
                        SubscriptionThread.Start();
                    else
                    {
                        SubscriptionThread = new Thread(new ThreadStart(SubscriptionTimer));
                        SubscriptionThread.IsBackground = true;
                        SubscriptionThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a single item to the subscription.
        /// </summary>
        public bool AddItem(CommonInterfaces.Interfaces.EItem item, object clienthandle)
        {
            throw new NotImplementedException();
        }

        #endregion
        /// <summary>
        /// The thread is created here but stays unstarted and Enabled stays false until
        /// Enable(true) is called.
        /// </summary>
        public ServerSubscription(string name, int updaterate)
        {
            UpdateRate = updaterate;
            Name = name;
            Items = new List<CommonInterfaces.Interfaces.EItem>();

            // Start a thread; we want this to be done when the thread is started:
            SubscriptionThread = new Thread(new ThreadStart(SubscriptionTimer));
            // As a background thread it does not keep the process alive on shutdown.
            SubscriptionThread.IsBackground = true;
        }
    }
}
