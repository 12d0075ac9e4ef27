/*
 * Polls a set of device items on a timer and reports the ones whose properties have a pending
 * update through the DataChanged event. Each timer tick takes the enabled items from the ID-keyed
 * dictionary, runs them through ReadCache, and raises DataChanged only if at least one item is
 * pending. Polling starts only after Enable(true) is called. EnableItems and RemoveItems raise
 * DataRequested so listeners can act on the affected items. WriteItems pushes new values straight
 * into writeable items.
 */
using Opc.Ua;
using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Redundancy
{
    public class PollingSubscription : DeviceSubscription
    {
        public SafeDictionary<string, IDeviceItem> Items { get; set; }
        public int UpdateRate { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Its Elapsed handler runs on a thread-pool thread, so a tick can overlap calls that
        /// change Items.
        /// </summary>
        private System.Timers.Timer t_polltimer = new System.Timers.Timer();

        public event DataChange DataChanged;

        public event DataRequest DataRequested;

        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);

        public enum DataRequestType
        {
            DeviceRead = 0,
            DeviceWrite = 1,
        }

        public PollingSubscription(string name, int updaterate)
        {
            t_polltimer.Elapsed += T_polltimer_Elapsed;
            // Interval must be greater than zero or the Timer throws ArgumentException; the
            // constructor sets it but does not start the timer.
            t_polltimer.Interval = (double)updaterate;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeDictionary<string, IDeviceItem>();
        }

        private void T_polltimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabled items are skipped, and with no enabled items the tick returns without
            // raising anything.
            var enableditems = Items.Values.Where(i => i.Enabled).ToList();

            if (enableditems.Count == 0)
                return;

            var changed = ReadCache(enableditems);

            if (changed.Count > 0)
                OnDataChanged(this, changed);
        }

        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            var changed = new List<IDeviceItem>();

            foreach (var item in enableditems)
            {
                // The pending flag is only read here, not reset, so an item stays in the result
                // while its flag stays set.
                if (item.Properties.PendingPropertyUpdate)
                {
                    changed.Add(item);
                }
            }
            return changed;
        }

        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                // An item whose ItemID is already stored is ignored and the first instance is
                // kept.
                if (!Items.ContainsKey(item.ItemID))
                    Items.Add(item.ItemID, item);
            }

            return true;
        }

        public bool Enable(bool enable)
        {
            if (enable)
                t_polltimer.Start();
            else
                t_polltimer.Stop();

            Enabled = enable;
            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            var enableditems = new List<IDeviceItem>();
            foreach (var item in items)
            {
                if (!Items.ContainsKey(item.ItemID))
                    continue;

                // The stored instance is updated, which may differ from the object passed in;
                // unknown IDs are skipped.
                Items[item.ItemID].Enabled = enable;
                enableditems.Add(Items[item.ItemID]);
            }
            // Raised only when enabling and only with matched items, yet the method returns the
            // full input list.
            if (enable && enableditems.Count > 0) DataRequested?.Invoke(this, enableditems);

            return items;
        }

        public void ForceDataChange()
        {
            // Unlike a tick, this includes disabled items and raises DataChanged even when the
            // list is empty.
            var allitems = ReadCache(Items.Values.ToList());
            DataChanged?.Invoke(this, allitems);
        }

        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            DataChanged?.Invoke(this, items);
        }

        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                Items.Remove(item.ItemID);
                item.Enabled = false;
            }
            // The whole input list is passed on, including items that were never stored.
            DataRequested?.Invoke(this, items);

            return true;
        }

        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (var item in items)
            {
                // Non-writeable items are left untouched but still appear in the returned list.
                if (item.Item.Properties.Writeable)
                {
                    var updated = new ItemProperties();
                    updated.Value = item.Value;
                    updated.StatusCode = item.StatusCode;
                    updated.SourceTimestamp = DateTime.UtcNow;
                    item.Item.SetValue(updated);
                }
            }

            var updateditems = items.Select(i => i.Item).ToList();

            return updateditems;
        }
    }
}
