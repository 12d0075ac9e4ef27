/*
 * Item updates arrive through OnDataChange, are applied to the items whose Alias matches, and are
 * passed on to DataChanged handlers, each registered at most once. Adding, removing and enabling
 * items update Items, the server and any attached simulation subscription, and each ends by
 * refreshing the server's active-item diagnostic. Writes go straight to the server's own write
 * method.
 */
namespace Resources
{
    using Drivers;
    using InterProcess;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Works with either a CSVBundleServer or a CSVSArchiveServer as Server. An optional
    /// SimulationSubscription is kept in step on add, remove and enable.
    /// </summary>
    [Serializable]
    public class CSVSubscription : ISubscription
    {
        private SimulationSubscription m_subscription;
        internal SimulationSubscription Subscription
        {
            get
            {
                return m_subscription;
            }
            set
            {
                m_subscription = value;
            }
        }
        /// <summary>
        /// Chains to the main constructor with no simulation subscription, so nothing is mirrored.
        /// </summary>
        public CSVSubscription(EServer server, string name, int updaterate) : this(server, null, name, updaterate)
        {
        }
        public DateTime _StartTime = default(DateTime);
        public DateTime _EndTime = default(DateTime);
        public CSVSubscription(EServer server, SimulationSubscription subscription, string name, int updaterate)
        {
            Server = server;
            m_subscription = subscription;
            Name = name;
            UpdateRate = updaterate;
            // Alias is the first eight characters of a new GUID string, for example "3f2a9c1b"
            // from "3f2a9c1b-…", so it differs per instance and is not derived from Name.
            Alias = Guid.NewGuid().ToString().Substring(0, 8);
            Items = new SafeList<EItem>();
        }
        public int UpdateRate { get; set; }

        public SafeList<EItem> Items { get; set; }

        public EServer Server { get; set; }

        public string Alias { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; protected set; }

        public object Clienthandle { get; set; }

        private event DataChange m_Datachange;

        public event DataChange DataChanged
        {
            add
            {
                // A handler already in the invocation list is not added again, so subscribing the
                // same delegate twice still gives one call per change. Removal has no such check.
                if (m_Datachange == null || !m_Datachange.GetInvocationList().Contains(value)) m_Datachange += value;
            }
            remove
            {
                m_Datachange -= value;
            }
        }

        public bool Write(List<ItemContainer> ItemValues)
        {
            var result = false;
            // Only the CSVBundleServer path reports a result. The archive path returns true whenever
            // WriteItems does not throw.
            if (Server is CSVBundleServer) result = (Server as CSVBundleServer).WriteItemsUpdate(ItemValues);
            else
            {
                (Server as CSVSArchiveServer).WriteItems(ItemValues);
                result = true;
            }

            return result;
        }

        public bool AddItems(List<EItem> items)
        {
            // The mode is read from whichever server type is attached; any server that is not a
            // CSVBundleServer is read as a CSVSArchiveServer.
            Mode mode = Server is CSVBundleServer ?
                (Server as CSVBundleServer).Settings.Mode : (Server as CSVSArchiveServer).Settings.Mode;

            // In playback, each item's quality is set to 192, and the item points at this
            // subscription only when a simulation subscription is attached. In the other mode
            // every item points here.
            if (mode == Mode.Playback) items.ForEach(t =>
            {
                if (m_subscription != null) t.Subscription = this;
                t.Properties.SetQuality(192);
                t.Active = true;
                t.Properties.UpdateRate = UpdateRate;
                t.Active = true;
            }
            );
            else items.ForEach(t =>
            {
                t.Subscription = this;
                t.Active = true;
                t.Properties.UpdateRate = UpdateRate;
                t.Active = true;
            });

            // Items already present are still configured above but are not added twice, and the
            // simulation subscription receives the full list.
            Items.AddRange(items.Except(Items));
            if (m_subscription != null) m_subscription.AddItems(items);

            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException(GetType().Name + ": ReadItems");
        }
        /// <summary>
        /// Each item is stopped, disconnected and taken out of both this subscription and the
        /// server's ActiveItems before the simulation subscription is told. Once the last item is
        /// gone, the subscription removes itself from the server.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            items.ForEach(t =>
            {
                t.Watchdog.Stop();
                t.Active = false;
                t.Enabled = false;
                t.Subscription = null;
                Server.ActiveItems.Remove(t);
                t.State = EItem.ItemState.Disconnected;
                Items.Remove(t);
            }
            );
            if (m_subscription != null) m_subscription.RemoveItems(items);
            if (Items.Count() == 0)
            {
                Server.RemoveSubscription(this);
            }
            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        public void Refresh()
        {
        }

        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            EItem item;
            try
            {
                // The server's day timer is started or stopped for the server as a whole before
                // any item is touched, so the call reaches beyond the listed items.
                if (enable)
                    if (Server is CSVBundleServer) (Server as CSVBundleServer).StartDayTimer();
                    else (Server as CSVSArchiveServer).StartDayTimer();
                else
                       if (Server is CSVBundleServer) (Server as CSVBundleServer).StopDayTimer();
                else (Server as CSVSArchiveServer).StopDayTimer();
                if (m_subscription != null) m_subscription.EnableItems(items, enable);
                // Each item is looked up in Items. Any exception is logged and leaves the
                // remaining items unchanged, while the diagnostic is still refreshed and the list
                // is returned as passed.
                foreach (EItem test in items)
                {
                    item = Items.FirstOrDefault(i => i == test);
                    item.Enabled = enable;
                }
            }
            catch (Exception)
            {
      Debugging.LogTrace.WriteError("19021202 - There is a problem trying to enabled items in the CSV subscription.");
            }
            Server.UpdateActiveItemDiagnostic();
            return items;
        }
        public List<EItem> EnableItems(bool enable)
        {
            // Applies to every item currently held.
            return EnableItems(Items.List, enable);
        }
        public void Enable(bool enable)
        {
            Enabled = enable;
            if (m_subscription != null) m_subscription.Enable(enable);
            Server.UpdateActiveItemDiagnostic();
        }
        /// <summary>
        /// Unlike OnDataChange, this forwards only when the list is non-empty and the subscription
        /// is Enabled.
        /// </summary>
        public void ForceDataChange(object sender, List<EItem> ItemsChanged)
        {
            if (ItemsChanged.Count == 0) return;
            if (Enabled) if (m_Datachange != null) m_Datachange(this, ItemsChanged);
        }

        /// <summary>
        /// Carries one batch of item updates for a subscription, with a timestamp and message ID.
        /// The shorter constructors default these to DateTime.MinValue and -1 with an empty item
        /// list.
        /// </summary>
        public struct SubscriptionUpdate
        {
            public string SubscriptionID { get; private set; }
            public DateTime Timestamp { get; private set; }
            public int MessageID { get; private set; }
            public List<CSVItem.ItemUpdate> Items;

            public SubscriptionUpdate(string subscriptionID) : this(subscriptionID, DateTime.MinValue, -1)
            {

            }
            public SubscriptionUpdate(string subscriptionID, DateTime timestamp, int iMessageID) : this(subscriptionID, timestamp, new List<CSVItem.ItemUpdate>(), iMessageID)
            {

            }
            public SubscriptionUpdate(string subscriptionID, DateTime timestamp, List<CSVItem.ItemUpdate> items, int iMessageID)
            {
                SubscriptionID = subscriptionID;
                Timestamp = timestamp;
                // The list is copied, so later changes to the caller's list do not alter this
                // update.
                Items = new List<CSVItem.ItemUpdate>(items);
                MessageID = iMessageID;
            }
            public bool Set
            {
                get
                {
                    // An update counts as set only when its ID is not null, not empty and not
                    // "-1".
                    return !string.IsNullOrEmpty(SubscriptionID) && SubscriptionID != "-1";
                }
            }
        }

        internal void OnDataChange(object sender, List<CSVItem.ItemUpdate> ChangedItems)
        {
            // The sender must be a boxed SubscriptionUpdate, or the unboxing cast throws; its
            // contents are not used further.
            SubscriptionUpdate subscrption = (SubscriptionUpdate)sender;
            List<EItem> list = new List<EItem>();
            foreach (CSVItem.ItemUpdate update in ChangedItems)
            {
                // Every item sharing the update's Alias is updated, but only enabled ones are
                // forwarded. For example, with two items aliased T1 and one of them disabled, both
                // take the new value and only one is raised. The event fires even when nothing
                // matched.
                IEnumerable<EItem> items = Items.Where(e => e.Alias == update.Alias);
                if (items != null)
                {
                    foreach (EItem item in items)
                    {
                        (item as CSVItem).SetProperties(update);
                        if (item != null && item.Enabled) list.Add(item);
                    }
                }
            }
            if (m_Datachange != null) m_Datachange(this, list);
        }
        /// <summary>
        /// Passes already-built items straight to handlers, with no alias lookup or Enabled filter.
        /// </summary>
        internal void OnDataChange(object sender, List<EItem> ChangedItems)
        {
            if (m_Datachange != null) m_Datachange(this, ChangedItems);
        }
        [OnSerializing]
        private void CleanObject(StreamingContext context)
        {
        }
        [OnDeserialized]
        private void RestoreObject(StreamingContext context)
        {
        }

        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }
    }
}
