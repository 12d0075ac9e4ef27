/*
 * Polls a set of Modbus device items on a timer and reports their values through the DataChanged
 * event. Items arrive through AddItems, which resolves placeholder UndefinedNode entries to the
 * server's own item with the same ID and remembers the placeholder in Undefinedlookup; stored
 * items live in Items keyed by ItemID. While the subscription is enabled, each timer tick reads
 * every enabled ModbusMasterItem and collects the items whose properties are flagged as pending,
 * reporting the placeholder instead of the resolved item where one was registered. Writes go
 * through each item's SetValue, and the next tick picks up the flagged change.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Timers;
using PlugIn;
using PlugIn.Helpers;
using EasyModbus;
using Resources;
using DataChange = PlugIn.DataChange;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;

namespace OPC_Expert_Modbus_Plugin_Server
{
    class ModbusMasterDeviceSubscription : DeviceSubscription
    {
        public int UpdateRate { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public ModbusMasterDevice Server { get; private set; }
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);
        public delegate void UpdateSlave(object sender, List<IDeviceItem> ChangedItems);
        public event DataChange DataChanged;
        public event DataRequest DataRequested;

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so ticks can run at the same time as AddItems
        /// or RemoveItems calls from clients.
        /// </summary>
        private System.Timers.Timer PollTimer = new System.Timers.Timer();
        private bool DEMOMODE = false;
        /// <summary>
        /// Maps an ItemID to the UndefinedNode placeholder a client added; every access is locked
        /// because the timer thread and AddItems touch it concurrently.
        /// </summary>
        private Dictionary<string, IDeviceItem> Undefinedlookup = new Dictionary<string, IDeviceItem>();

        public ModbusMasterDeviceSubscription(ModbusMasterDevice server, string name, int updaterate)
        {
            Server = server;
            Name = name;
            PollTimer.Elapsed += PollTimer_Elapsed;
            // Interval is in milliseconds and must be positive or Timer throws ArgumentException;
            // the timer does not start until Enable(true).
            PollTimer.Interval = updaterate;
            UpdateRate = updaterate;
            DEMOMODE = server.IsDemo;
        }
        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // ToList takes a snapshot, so items added or removed during a tick do not change this
            // loop.
            var eItems = Items.Values.Where(i => i.Enabled).ToList();
            if (eItems.Count == 0) return;

            var itemList = ReadCache(eItems);
            if (itemList.Count > 0)
                OnDataChanged(this, itemList);
        }

        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> itemList = new List<IDeviceItem>();
            foreach (IDeviceItem item in enableditems)
            {
                // An item still flagged as pending is not read again; its stored value is reported
                // as it stands.
                if (item is ModbusMasterItem master && !item.Properties.PendingPropertyUpdate)
                    (item as ModbusMasterItem).Read();

                // Read always ends in SetProperties, which sets PendingPropertyUpdate, so every
                // item read on this tick is reported, whether the read succeeded or failed.
                if (item.Properties.PendingPropertyUpdate)
                {
                    lock (Undefinedlookup)
                    {
                        if (Undefinedlookup.ContainsKey(item.ItemID))
                        {
                            // The placeholder gets a copy of the resolved item's properties and is
                            // reported in its place.
                            Undefinedlookup[item.ItemID].SetValue(item.Properties);
                            itemList.Add(Undefinedlookup[item.ItemID]);
                        }
                        else
                            itemList.Add(item);
                    }
                }
            }
            return itemList;
        }

        public bool AddItems(List<IDeviceItem> items)
        {

            List<IDeviceItem> itemList = new List<IDeviceItem>();

            foreach (IDeviceItem pollItem in items)
            {
                IDeviceItem item = null;
                if (pollItem is UndefinedNode)
                {
                    // The resolved server item, not the placeholder, is the object stored in Items
                    // and enabled below.
                    var cr = Server.GetChildByID(pollItem.ItemID, ChildType.Item);
                    item = cr.TheChild as IDeviceItem;
                    lock (Undefinedlookup)
                        Undefinedlookup[item.ItemID] = pollItem;
                }
                else
                    item = pollItem;

                // A duplicate ID keeps the existing entry and its current enabled state.
                if (!Items.ContainsKey(item.ItemID))
                {
                    Items.Add(item.ItemID, item);
                    // Only a newly added item is enabled, and the flag is set on the stored
                    // object, which for an UndefinedNode is the resolved item.
                    item.Enabled = true;
                }
                itemList.Add(item);
            }

            // Listeners receive the list as passed in, placeholders included.
            DataRequested?.Invoke(this, items);
            return true;
        }

        public bool Enable(bool enable)
        {
            // Polling runs only while the subscription is enabled; Enable(false) stops the timer
            // without clearing Items.
            Enabled = enable;
            if (enable)
                PollTimer?.Start();
            else
                PollTimer?.Stop();

            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            List<EItem> eItems = new List<EItem>();
            foreach (IDeviceItem scanItem in items)
            {
                // IDs that are not subscribed are skipped; the input list is returned unchanged.
                if (!Items.ContainsKey(scanItem.ItemID))
                    continue;
                Items[scanItem.ItemID].Enabled = enable;
            }
            return items;
        }

        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            DataChanged?.Invoke(this, items);
        }

        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }

        public void Refresh()
        {
            foreach (var item in Items)
            {
            }
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
            {
                // Removal affects Items only; listeners are then told which items were removed.
                Items.Remove(item.ItemID);
            }

            DataRequested?.Invoke(this, items);
            return true;
        }

        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (ItemContainer write in items)
            {
                // Items that are not writeable are skipped silently but still appear in the
                // returned list.
                if (write.Item.Properties.Writeable)
                {
                    // SetValue copies value, status and timestamp and flags the item as pending,
                    // so an enabled item reports the written value on the next tick without being
                    // read first.
                    write.Item.SetValue(new ItemProperties()
                    {
                        Value = write.Value,
                        StatusCode = write.StatusCode,
                        SourceTimestamp = DateTime.UtcNow,
                    });
                }
            }

            List<IDeviceItem> itemList = items.Select(i => i.Item).ToList();

            return itemList;
        }
    }
}
