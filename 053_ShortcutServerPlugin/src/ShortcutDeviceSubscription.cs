/*
 * Keeps a named set of device items keyed by ItemID and reports their changes on a timer. Enable
 * starts or stops PollTimer, and each tick raises DataChanged with the enabled items whose
 * Properties.PendingPropertyUpdate is set. AddItems and RemoveItems change the Items map and raise
 * DataRequested with the list they were given. WriteItems calls SetValue on writeable items; for a
 * ShortcutItem that sets the pending flag, so the next tick reports the written items.
 */
using PlugIn;
using PlugIn.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Shortcut_Server_Plugin
{
    class ShortcutDeviceSubscription : DeviceSubscription
    {
        public string Name { get; set; }
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();
        public bool Enabled { get; set; }

        public int UpdateRate { get; set; } = 1000;

        /// <summary>
        /// System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread, so
        /// PollTimer_Elapsed can run while other methods change Items.
        /// </summary>
        Timer PollTimer = new Timer();

        public event DataChange DataChanged;
        public event DataRequest DataRequested;

        public ShortcutDeviceSubscription(string name, int updaterate)
        {
            Name = name;

            PollTimer.Elapsed += PollTimer_Elapsed;
            // Timer.Interval rejects zero or negative values, so updaterate must be positive. Only
            // this constructor sets Interval, so assigning UpdateRate later does not change the
            // polling period.
            PollTimer.Interval = updaterate;
            UpdateRate = updaterate;
        }

        private void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var enabled_items = Items.Values.Where(i => i.Enabled == true).ToList();
            // With no enabled items the tick ends here and raises no event.
            if (enabled_items.Count == 0) return;

            List<IDeviceItem> changedItems = ReadCache(enabled_items);

            if (changedItems.Count > 0)
                OnDataChanged(this, changedItems);
        }

        /// <summary>
        /// Picks out the items whose PendingPropertyUpdate flag is set, keeping their order. The
        /// flag itself is left unchanged.
        /// </summary>
        List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            var changed = new List<IDeviceItem>();

            foreach (var item in enableditems)
            {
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
                // An ItemID that is already present keeps its stored instance, so the Enabled flag
                // below is applied to that instance and not to the one passed in.
                if (!Items.ContainsKey(item.ItemID))
                {
                    Items.Add(item.ItemID, item);
                }

                // need to propogate the subscription enabled flag to the new item and re-enable it
                if (Enabled)
                {
                    Items[item.ItemID].Enabled = Enabled;
                }
            }

            // Handlers get the full input list, including items that were already subscribed.
            DataRequested?.Invoke(this, items);

            return true;
        }

        public bool Enable(bool enable)
        {
            Enabled = enable;

            if (enable)
                PollTimer?.Start();
            else
                PollTimer?.Stop();

            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (var item in items)
            {
                // Unknown IDs are skipped. The returned list is the input list as given, whether
                // or not each item was found.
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
            // The subscription itself is always passed as the sender, whatever sender the caller
            // gave.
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
            foreach (var item in items)
            {
                Items.Remove(item.ItemID);
            }

            // The same event as AddItems is raised, so a handler cannot tell adds from removes by
            // the event alone.
            DataRequested?.Invoke(this, items);

            return true;
        }

        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (var item in items)
            {
                if (item.Item.Properties.Writeable)
                {
                    item.Item.SetValue(new ItemProperties() { Value = item.Value, StatusCode = item.StatusCode, SourceTimestamp = System.DateTime.UtcNow });
                }
            }

            // Every input item is returned, including those skipped because they are not
            // writeable.
            var write_result = items.Select(i => i.Item).ToList();

            return write_result;
        }

        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);

    }

    /// <summary>
    /// Maps a numeric subscription handle to its subscription.
    /// </summary>
    public class SubscriptionCollection : Dictionary<uint, DeviceSubscription>
    {
    }
}
