/*
 * Polls a set of device items at a fixed interval and raises DataChanged with the enabled items
 * whose PendingPropertyUpdate flag is set. AddItems registers items and raises DataRequested, so
 * the owning device can subscribe them on their source servers. Enable starts or stops the poll
 * timer. The poll only reads the pending flag and never clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using PlugIn;
using PlugIn.Helpers;

using JsonUtilities;

namespace Protobuf_Server_Plugin
{
    internal class ProtobufDeviceSubscription : DeviceSubscription
    {
        public string Name { get; set; }

        public int UpdateRate { get; set; } = 1000;

        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

        public bool Enabled { get; set; }

        /// <summary>
        /// Its interval comes from the constructor's updaterate in milliseconds, and it runs only
        /// between Enable(true) and Enable(false).
        /// </summary>
        private System.Timers.Timer PollTimer = new System.Timers.Timer();

        public event DataChange DataChanged;
        public event DataRequest DataRequested;

        public ProtobufDeviceSubscription(string name, int updaterate)
        {
            Name = name;

            PollTimer.Elapsed += PollTimer_Elapsed;

            PollTimer.Interval = updaterate;

            UpdateRate = updaterate;
        }

        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread. Items are filtered by Enabled on each tick, and a tick with
            // no enabled or no pending items raises nothing.
            List<IDeviceItem> EnabledItems = Items.Values.Where(i => i.Enabled).ToList();

            if (EnabledItems.Count == 0) return;

            List<IDeviceItem> Changed = ReadCache(EnabledItems);

            if (Changed.Count > 0) OnDataChanged(this, Changed);
        }

        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> changed = new List<IDeviceItem>();

            foreach (IDeviceItem item in enableditems)
            {
                // The flag is only read here, so an item stays in every tick's list until
                // something else clears PendingPropertyUpdate.
                if (item.Properties.PendingPropertyUpdate)
                {
                    changed.Add(item);
                }
            }

            return changed;
        }

        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);

        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
            {
                if (!Items.ContainsKey(item.ItemID))
                {
                    // Only new items get this initial status; items already present keep theirs.
                    item.Properties.StatusCode = 0x80000000;

                    Items.Add(item.ItemID, item);
                }

                // Items are switched on only while the subscription is enabled; on a disabled
                // subscription they keep their own Enabled flag.
                if (Enabled)
                {
                    Items[item.ItemID].Enabled = Enabled;
                }
            }

            // The full input list, including items already present, is passed on. The device's
            // handler subscribes the enabled EItems and unsubscribes the disabled ones.
            DataRequested?.Invoke(this, items);

            return true;
        }

        public bool Enable(bool enable)
        {
            Enabled = enable;

            if (enable) PollTimer?.Start(); else PollTimer?.Stop();

            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem item in items)
            {
                // Unknown items are skipped but still returned.
                if (!Items.ContainsKey(item.ItemID)) { continue; }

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
                // Removal raises no DataRequested, so the device's handler is not told about
                // removed items.
                Items.Remove(item.ItemID);
            }

            return true;
        }

        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (ItemContainer item in items)
            {
                // Non-writeable items are skipped without a result code, and no type check is
                // made. Every container's item is returned either way.
                if (item.Item.Properties.Writeable)
                {
                    item.Item.SetValue(new ItemProperties
                    {
                        Value = item.Value,
                        StatusCode = item.StatusCode,
                        SourceTimestamp = DateTime.UtcNow
                    });
                }
            }

            List<IDeviceItem> _items = items.Select(i => i.Item).ToList();

            return _items;
        }
    }
}
