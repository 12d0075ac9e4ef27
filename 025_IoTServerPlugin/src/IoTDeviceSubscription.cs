/*
 * Keeps a named set of device items keyed by ItemID and, while the subscription is enabled, uses a
 * timer to report the enabled items that carry a pending property update. AddItems registers items
 * and raises DataRequested with the batch so another component can fetch their values. Enable
 * starts or stops the timer, and each tick passes what it finds through OnDataChanged to
 * DataChanged. WriteItems applies values directly to writeable items.
 */
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace IoT_Server_Plugin
{
    internal class IoTDeviceSubscription : DeviceSubscription
    {
        #region Properties
        public string Name { get; set; }

        public bool Enabled { get; set; } = false;

        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

        public int UpdateRate { get; set; } = 1000;

        /// <summary>
        /// The interval is set once in the constructor from updaterate; assigning UpdateRate later
        /// does not reach the timer.
        /// </summary>
        private System.Timers.Timer PollTimer = new System.Timers.Timer();
        #endregion

        #region Events
        public event DataChange DataChanged;
        public event DataRequest DataRequested;
        #endregion

        #region Delegates
        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);
        #endregion

        #region Constructors
        public IoTDeviceSubscription(string name, int updaterate)
        {
            Name = name;

            PollTimer.Elapsed += PollTimer_Elapsed;

            PollTimer.Interval = updaterate;

            UpdateRate = updaterate;
        }

        /// <summary>
        /// Runs on each timer tick, so only between Enable(true) and Enable(false). Nothing here
        /// clears PendingPropertyUpdate, so an item is reported again on every tick while its flag
        /// stays set.
        /// </summary>
        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<IDeviceItem> EnabledItems = Items.Values.Where(i => i.Enabled).ToList();

            if (EnabledItems.Count == 0) return;

            List<IDeviceItem> CachedItems = ReadCache(EnabledItems);

            // An empty scan raises no DataChanged, so listeners only hear from ticks that found at
            // least one pending item.
            if (CachedItems.Count > 0) OnDataChanged(this,CachedItems);
        }

        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> cacheditems = new List<IDeviceItem>();

            foreach (IDeviceItem item in enableditems)
            {
                if (item.Properties.PendingPropertyUpdate)
                {
                    cacheditems.Add(item);
                }
            }

            return cacheditems;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// An ItemID that is already present keeps its stored instance and status, and the incoming
        /// object is not added. New items start with status 0x80000000.
        /// </summary>
        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
            {
                if (!Items.ContainsKey(item.ItemID))
                {
                    item.Properties.StatusCode = 0x80000000;

                    Items.Add(item.ItemID, item);
                }

                // Items are switched on only when the subscription is enabled; otherwise their
                // Enabled flag is left as it was, for EnableItems to set later.
                if (Enabled) { Items[item.ItemID].Enabled = Enabled; }
            }

            // Listeners receive the caller's whole list, including items that were already
            // registered.
            DataRequested?.Invoke(this, items);

            return true;
        }

        public bool Enable(bool enable)
        {
            Enabled = enable;

            if (enable) PollTimer?.Start(); else PollTimer?.Stop();

            return true;
        }

        /// <summary>
        /// IDs that are not registered are skipped silently, and the caller's list comes back as
        /// passed rather than the stored instances.
        /// </summary>
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem item in items)
            {
                if (!Items.ContainsKey(item.ItemID))
                {
                    continue;
                }

                Items[item.ItemID].Enabled = enable;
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

        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
            {
                Items.Remove(item.ItemID);
            }

            return true;
        }

        /// <summary>
        /// Non-writeable items are left untouched but still appear in the returned list, in input
        /// order, so the result does not show which writes were applied.
        /// </summary>
        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (ItemContainer container in items)
            {
                if (container.Item.Properties.Writeable)
                {
                    container.Item.SetValue(new ItemProperties { Value = container.Value, StatusCode = container.StatusCode, SourceTimestamp = DateTime.UtcNow });
                }
            }

            List<IDeviceItem> updated_items = items.Select(i => i.Item).ToList();

            return updated_items;
        }


        #endregion
    }
}
