using PlugIn;
using PlugIn.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace MQTT_Broker_Plugin
{
    /// <summary>
    /// Reports, at its update rate, the enabled items that a published message has changed (their
    /// PendingPropertyUpdate flag is set).
    /// </summary>
    public class BrokerSubscription : DeviceSubscription
    {
        private readonly Timer m_polltimer = new Timer();

        public string Name { get; set; }
        public int UpdateRate { get; set; }
        public bool Enabled { get; set; }
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();

        public event DataChange DataChanged;

        public BrokerSubscription(string name, int updaterate)
        {
            Name = name;
            UpdateRate = updaterate;
            m_polltimer.Interval = updaterate > 0 ? updaterate : 1000;
            m_polltimer.Elapsed += Polltimer_Elapsed;
        }

        private void Polltimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reading the pending flag clears it, so each update is reported once.
            List<IDeviceItem> changed = Items.Values.Where(i => i.Enabled && i.Properties.PendingPropertyUpdate).ToList();
            if (changed.Count > 0)
                DataChanged?.Invoke(this, changed);
        }

        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
            {
                if (!Items.ContainsKey(item.ItemID))
                    Items.Add(item.ItemID, item);
            }
            return true;
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem item in items)
                Items.Remove(item.ItemID);
            return true;
        }

        public bool Enable(bool enable)
        {
            m_polltimer.Enabled = enable;
            Enabled = enable;
            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem item in items)
            {
                if (Items.TryGetValue(item.ItemID, out IDeviceItem held))
                    held.Enabled = enable;
            }
            return items;
        }
    }
}
