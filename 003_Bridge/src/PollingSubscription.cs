/*
 * Polls a device's items on a timer and raises DataChanged with those that report a pending
 * property update. Items passed in as UndefinedNode are resolved to the device's real child item,
 * which goes into Items, while the node itself is kept in a lookup. On each poll that node
 * receives the real item's properties and is reported in its place. Adding and removing items also
 * starts and stops the device's virtual item calculators. The constructor only sets up the timer;
 * Enable(true) must be called before any polling happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using PlugIn.Helpers;
using System.Timers;

namespace Bridge
{
    public class PollingSubscription : DeviceSubscription
    {
        /// <summary>
        /// Keyed by ItemID and holds the resolved real items, never the UndefinedNode objects
        /// passed to AddItems.
        /// </summary>
        public SafeDictionary<string, IDeviceItem> Items { get; set; }
     
        public int UpdateRate { get; set; }
        public string Name { get; set; }
  

        public bool Enabled { get; set; }


        /// <summary>
        /// Maps ItemID to the UndefinedNode registered for it; written by AddItems and read from
        /// the timer thread, so both sides lock it.
        /// </summary>
        private Dictionary<string, IDeviceItem> Undefinedlookup
            = new Dictionary<string, IDeviceItem>();
        public BridgeDevice BridgeDevice { get; private set; }


        public event PlugIn.DataChange DataChanged;
        public event DataRequest DataRequested;
        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);
        public enum DataRequestType { DeviceRead, DeviceWrite }
        /// <summary>
        /// AutoReset defaults to true, so once started the timer keeps firing until Enable(false)
        /// stops it.
        /// </summary>
        System.Timers.Timer t_polltimer = new System.Timers.Timer();
        public PollingSubscription(string name,
            int updaterate,
            BridgeDevice device)
        {


            t_polltimer.Elapsed += new System.Timers.ElapsedEventHandler(T_polltimer_Elapsed);
            // Interval is in milliseconds; a value of zero or less makes the setter throw
            // ArgumentException.
            t_polltimer.Interval = updaterate;
            Items = new SafeDictionary<string, IDeviceItem>();
            this.BridgeDevice = device;
            Name = name;

        }

        /// <summary>
        /// Searches for datachanges across active items and calls DataChanged if changes exist.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void T_polltimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Takes a snapshot of enabled items, so changes to Items during the read don't affect
            // this pass.
            var EnabledItems = Items.Values.Where(i => i.Enabled).ToList();
            if (EnabledItems.Count == 0) return;
            var ChangedItems = ReadCache(EnabledItems);
            if (ChangedItems.Count > 0) OnDataChanged(this, ChangedItems);

        }
        /// <summary>
        /// Merge Undefined node data and preparate a list of changed items
        /// </summary>
        /// <param name="enableditems"></param>
        /// <returns></returns>
        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems
           )
        {
            List<IDeviceItem> changeditems = new List<IDeviceItem>();

            foreach (IDeviceItem i in enableditems)
            {
                    // An item counts as changed only when its PendingPropertyUpdate flag is set;
                    // all others are skipped.
                    if (i.Properties.PendingPropertyUpdate)
                    {
                        lock (Undefinedlookup)
                        {
                            // For ID "A" registered as an undefined node, the node receives real
                            // item A's properties and is reported instead of A, so subscribers get
                            // back the object they added.
                            if (Undefinedlookup.ContainsKey(i.ItemID))
                            {
                                Undefinedlookup[i.ItemID].SetValue(i.Properties);
                                changeditems.Add(Undefinedlookup[i.ItemID]);
                            }
                            else
                                changeditems.Add(i);
                        }
                    }
                }
            return changeditems;
        }

        /// <summary>
        /// Adds items to this subscription. This includes undefined nodes
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool AddItems(List<IDeviceItem> items)
        {
            List<IDeviceItem> citems = new List<IDeviceItem>();
            foreach (IDeviceItem item in items)
            {
                IDeviceItem actualitem = null;
                if (item is UndefinedNode)
                {
                    // The real item is looked up on the device by the node's ID as an Item-type
                    // child.
                    var x = BridgeDevice.GetChildByID(
                        item.ItemID, ChildType.Item);
                    // If the child is not an IDeviceItem, actualitem is null and the item is
                    // skipped below, but the node is still registered in the lookup.
                    actualitem = x.TheChild as IDeviceItem;
                    lock (Undefinedlookup)
                        Undefinedlookup[item.ItemID] = item;
                }
                else
                {
                    actualitem = item;
                }

                if (actualitem == null) continue;

                // An ID already present keeps its existing entry, yet the item is still passed to
                // the calculators below.
                if (!Items.ContainsKey(actualitem.ItemID))
                {

                    Items.Add(actualitem.ItemID, actualitem);

                }
                citems.Add(actualitem);
            }
            // Receives every resolved item from this call, including ones that were already in
            // Items.
            BridgeDevice.StartVirtualItemCalculators(citems);
            return true;
        }

        /// <summary>
        /// Starts or stops the polling timer
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool Enable(bool enable)
        {
            //Start or stop the subscription.

            if (enable)
                t_polltimer?.Start();
            else
                t_polltimer?.Stop();

            // Always reports success, whether the timer was started or stopped.
            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items,
            bool enable)
        {
            //Verify that all the items passed are children of this subscription.

            foreach (IDeviceItem item in items)
            {
                // IDs not held by this subscription are ignored, and the input list is returned
                // unchanged.
                if (!Items.ContainsKey(item.ItemID))
                {
                    continue;
                }
                Items[item.ItemID].Enabled = enable;
            }

            return items;

        }

        /// <summary>
        /// Triggers the DataChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="items"></param>
        public void OnDataChanged(object sender, List<PlugIn.IDeviceItem> items)
        {
          // The event's sender is always this subscription, not the sender argument.
          DataChanged?.Invoke(this, items);
        }


   
        /// <summary>
        /// Returns the given items as they are, without reading the device.
        /// </summary>
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }

        public void Refresh()
        {
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            List<IDeviceItem> stoppeditems = new List<IDeviceItem>();
            foreach (IDeviceItem item in items)
            {
                Items.Remove(item.ItemID);
                // Device-wide information updates and calculators are stopped only when no other
                // subscription still holds the item.
                if (!BridgeDevice.ExistsInOtherSubscriptions(this, item))
                {
                    // Guards against the same item appearing twice in the input list.
                    if (!stoppeditems.Contains(item))
                    {
                        stoppeditems.Add(item);
                    }
                    BridgeDevice.EnableItemInformationUpdates(item.ItemID, false);
                }
            }
            BridgeDevice.StopVirtualItemCalculators(stoppeditems);
            return true;
        }

        /// <summary>
        /// Writes given value to items
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {

            foreach (var item in items)
            {
                // Items that are not writeable are left untouched but still appear in the returned
                // list.
                if (item.Item.Properties.Writeable)
                {
                    var o = new ItemProperties();
                    o.Value = item.Value;
                    o.StatusCode = item.StatusCode;
                    // The source timestamp is set to the current UTC time at the moment of the
                    // write.
                    o.SourceTimestamp = DateTime.UtcNow;
                    item.Item.SetValue(o);
                }
            }
            // Returns every item in input order, whether or not it was written.
            var values = items.Select(i => i.Item).ToList();
            return values;
        }
    }
}
