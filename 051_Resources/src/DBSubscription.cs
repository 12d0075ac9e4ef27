/*
 * Groups database items under one server and one polling rate, and forwards their data-change
 * notifications as its own event. Adding items points each item back at this subscription, and
 * AddItem and Modify copy UpdateRate into each item's properties. EnableItems(true) attaches
 * OnDataChanged to each ISISItem passed, then activates and starts it; disabling detaches and
 * deactivates every ISISItem in Items. OnDataChanged re-raises DataChanged with this subscription
 * as sender, and Write hands each value to its own ISISItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources.InterProcess;

namespace Resources
{
    [Serializable]
    public class DBSubscription : ISubscription
    {
        /// <summary>
        /// Raised from OnDataChanged with this subscription as sender and the change list the item
        /// reported.
        /// </summary>
        public event DataChange DataChanged;

        public DBSubscription(
            EServer server,
            string name,
            Int32 updaterate) : this(server, name, updaterate, null)
        { }
        /// <summary>
        /// Items must exist before AddItems runs, because AddItems checks it for items already
        /// held.
        /// </summary>
        public DBSubscription(
            EServer server,
            string name,
            Int32 updaterate,
            List<EItem> items)
        {
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
            if (items != null)
                AddItems(items);
        }
        /// <summary>
        /// Only items not already in Items are appended and given the back reference; items already
        /// held keep their current Subscription.
        /// </summary>
        public bool AddItems( List<EItem> items)
        {
            List<EItem> itemsToAdd = new List<EItem>();
            foreach (EItem ie in items)
                if (!Items.Contains(ie))
                    itemsToAdd.Add(ie);
            Items.AddRange(itemsToAdd);
            foreach (EItem ie in itemsToAdd)
                ie.Subscription = this;
            return true;
        }

        /// <summary>
        /// Unlike AddItems, an item already held still gets its Subscription reset and the current
        /// UpdateRate.
        /// </summary>
        public bool AddItem(EItem item, object clienthandle)
        {
           
            if (!Items.Contains(item))
                Items.Add(item);
            item.Subscription = this;
            Boolean itemWasAdded = true;

            Debugging.LogTrace.WriteInfo("Adding item: " + item.UserFriendlyName + "to the " + Name + " subscription succeeded");

            // Properties are read, changed and written back through SetProperties so the item
            // picks up the new rate.
            ItemProperties ip = item.Properties;
            ip.UpdateRate = UpdateRate;

            item.SetProperties(ip);

            return itemWasAdded;
        }


        public bool RemoveItems(List<EItem> itemsToRemove)
        {
            bool rsult = true;
            //
            // don't remove unsubscribed items...
            //

            itemsToRemove = Items.Intersect(itemsToRemove).Cast<EItem>().ToList();
            // The request is first narrowed to items actually held, so a false result comes only
            // when a held item is not found in the snapshot.
            try
            {
               foreach (EItem ie in itemsToRemove)
                {
                    bool removed = false;
                    // Iterates a copy because Items.Remove runs inside the loop.
                    foreach (EItem mIe in Items.ToList())
                    {
                        if (ie == mIe)
                        {
                            Items.Remove(ie);
                            ISISItem isisItem = ie as ISISItem;
                            if (isisItem != null)
                                isisItem.DataChanged -= OnDataChanged;
                            removed = true;
                        }

                    }
                    if (!removed)
                        rsult = false;
                }
            }
            catch (System.Exception E)
            {
                throw E;
            }


            return rsult;
        }
        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException(this.GetType().Name + ": ReadItems");
        }
        /// <summary>
        /// Does nothing while the subscription is disabled.
        /// </summary>
        public void Refresh()
        {
            if (!Enabled)
                return;

            try
            { }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// With true only the passed items are hooked and started; with false every held ISISItem
        /// is unhooked, whatever list is passed.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enabled)
        {
            if (enabled)
                AddDataChangedEvent(items);
            else
                RemoveDataChangedEvent();

            Enabled = enabled;

            return items;
        }


        /// <summary>
        /// Applies to a snapshot of all items currently held.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {
            return EnableItems(Items.ToList(), enable);
        }

        /// <summary>
        /// Each database item polls at the subscription's rate, so the new rate is handed to every item.
        /// </summary>
        public bool Modify(int updaterrate)
        {
            UpdateRate = updaterrate;
            foreach (EItem item in Items)
            {
                ItemProperties ip = item.Properties;
                ip.UpdateRate = updaterrate;
                item.SetProperties(ip);
            }
            return true;
        }

        /// <summary>
        /// Each database item writes its own value to its table; false when any write fails.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            bool result = true;
            // Non-ISISItem entries are skipped and cannot fail the result; a write counts only
            // when ResultID is 0, and & keeps every write running after a failure, so an empty
            // list gives true.
            foreach (ItemContainer c in ItemValues.Where(c => c.Item is ISISItem))
                result &= (c.Item as ISISItem).Write(c.Value).ResultID == 0;
            return result;
        }

        public void Enable(bool enable)
        {
            // If it's already set to the same state, just return
            if (Enabled == enable) return;

            // Else Store the state.
            Enabled = enable;
        }
        void OnDataChanged(object sender, List<EItem> ChangedItems)
        {
            if (DataChanged != null)
                DataChanged(this, ChangedItems);
        }
        void AddDataChangedEvent(List<EItem> _items)
        {
            foreach (ISISItem ieItem in _items.Where(t => t is ISISItem))
            {
            ieItem.DataChanged += OnDataChanged;
            ieItem.Active = true;
            ieItem.Start();
            }
        }
        void RemoveDataChangedEvent()
        {
            // Works on a copy of the ISISItems in Items, not on a list passed in.
            foreach (ISISItem ieItem in Items.Where(t => t is ISISItem).ToList())
            {
                ieItem.DataChanged -= OnDataChanged;
                ieItem.Active = false;
            }
        }
        // Properties
        public Object Clienthandle { get; set; }
        public Int32 UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public string Alias { get; set; }
        public EServer Server { get; set; }
        public String Name { get; set; }
        public Boolean Enabled { get; set; }

    }
}
