using PlugIn;
using PlugIn.Helpers;
using Debugging;
using Snapshot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace PerformanceMonitor
{
    /// <summary>
    /// Samples the counters of its enabled items every _SampleRate ms, keeps the samples of the last
    /// _DurationPeriod ms in each item, and every UpdateRate ms sets each enabled item's value (its
    /// aggregate of the samples, or the machine fact its item type watches) and raises DataChanged
    /// with the items that changed.
    /// </summary>
    public class DSubscription : DeviceSubscription
    {
        DServer Server;
        public int _SampleRate;
        public int _DurationPeriod;
        System.Threading.Timer _SampleTimer;
        System.Threading.Timer _UpdateTimer;
        SystemSnapshot _FirstSnapshot;
        DateTime _Started = DateTime.Now;
        HashSet<string> _Reported = new HashSet<string>();

        public string Name { get; set; }
        public int UpdateRate { get; set; }
        public bool Enabled { get; set; }
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();
        public event DataChange DataChanged;

        public DSubscription(DServer serv, string sName, int iUpdateRate, bool bEnabled)
        {
            Server = serv;
            Name = sName;
            UpdateRate = iUpdateRate;
            _SampleTimer = new System.Threading.Timer(o => Sample());
            _UpdateTimer = new System.Threading.Timer(o => Update());
            Enable(bEnabled);
        }

        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem i in items)
                if (!Items.ContainsKey(i.ItemID))
                    Items.Add(i.ItemID, i);
            return true;
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (IDeviceItem i in items)
            {
                Items.Remove(i.ItemID);
                _Reported.Remove(i.ItemID);
            }
            return true;
        }

        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem i in items)
                if (Items.ContainsKey(i.ItemID))
                    Items[i.ItemID].Enabled = enable;
            return items;
        }

        public bool Enable(bool enable)
        {
            Enabled = enable;
            _SampleTimer.Change(enable ? 0 : Timeout.Infinite, Timeout.Infinite);
            _UpdateTimer.Change(enable ? Math.Max(UpdateRate, 1) : Timeout.Infinite, enable ? Math.Max(UpdateRate, 1) : Timeout.Infinite);
            return true;
        }

        List<DItem> EnabledItems()
        {
            return Items.Values.OfType<DItem>().Where(i => i.Enabled).ToList();
        }

        /// <summary>
        /// Reads each counter once and queues the sample in every item of that counter; the timer is
        /// set again from _SampleRate, so a new rate applies from the next sample on.
        /// </summary>
        void Sample()
        {
            try
            {
                int keep = Math.Max(1, _DurationPeriod / Math.Max(_SampleRate, 1));
                foreach (var counter in EnabledItems().Where(i => i.ItemConfiguration == DItem.ItemType.PerfMonitor && i.PerformanceRequest != null && i.Aggregate != DAggregate.Description).GroupBy(i => i.PerformanceRequest))
                {
                    float sample = counter.Key.NextValue();
                    foreach (DItem item in counter)
                    {
                        lock (item._RawValuesLock)
                        {
                            item._RawValues.Enqueue(sample);
                            while (item._RawValues.Count > keep)
                                item._RawValues.Dequeue();
                            item._RawValue = sample;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred sampling the performance counters of subscription " + Name + ": " + ex.Message);
            }
            if (Enabled)
                _SampleTimer.Change(Math.Max(_SampleRate, 1), Timeout.Infinite);
        }

        void Update()
        {
            List<IDeviceItem> changed = new List<IDeviceItem>();
            foreach (DItem item in EnabledItems())
            {
                object value;
                uint status = 0;
                try
                {
                    value = ItemValue(item);
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("An error occurred reading item " + item.ItemID + ": " + ex.Message);
                    value = item.Properties.Value;
                    status = 0x80000000; // Bad
                }
                // Each item is reported once when it is first updated, and then on each change.
                if (value == null || (Equals(value, item.Properties.Value) && status == item.Properties.StatusCode && _Reported.Contains(item.ItemID)))
                    continue;
                _Reported.Add(item.ItemID);
                item.SetValue(new ItemProperties { Value = value, StatusCode = status, SourceTimestamp = DateTime.UtcNow });
                if (item.Properties.PendingPropertyUpdate)
                    changed.Add(item);
            }
            if (changed.Count > 0)
                OnDataChanged(this, changed);
        }

        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            DataChanged?.Invoke(sender, items);
        }

        /// <summary>
        /// The current value of an item by its type; null while a counter has no samples yet.
        /// </summary>
        object ItemValue(DItem item)
        {
            switch (item.ItemConfiguration)
            {
                case DItem.ItemType.PerfMonitor:
                    if (item.Aggregate == DAggregate.Description)
                        return item.PerformanceRequest != null ? item.PerformanceRequest.CounterHelp : item.Name;
                    float[] samples;
                    lock (item._RawValuesLock)
                        samples = item._RawValues.ToArray();
                    if (samples.Length == 0)
                        return null;
                    switch (item.Aggregate)
                    {
                        case DAggregate.Average: return samples.Average();
                        case DAggregate.Minimum: return samples.Min();
                        case DAggregate.Maximum: return samples.Max();
                        case DAggregate.Samples: return samples.Length;
                        case DAggregate.StandardDeviation:
                            float mean = samples.Average();
                            return (float)Math.Sqrt(samples.Sum(s => (s - mean) * (s - mean)) / samples.Length);
                        default: return item._RawValue;
                    }
                case DItem.ItemType.SampleRate:
                    return _SampleRate;
                case DItem.ItemType.DurationPeriod:
                    return _DurationPeriod;
                case DItem.ItemType.ListingPorts:
                    return string.Join(", ", IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).Distinct().OrderBy(p => p));
                case DItem.ItemType.AppMonitor:
                    return Process.GetProcessesByName(item.Name).Length > 0 ? "Running" : "Not running";
                case DItem.ItemType.NetworkDisconnections:
                    using (Ping ping = new Ping())
                        return ping.Send(item.Name, 1000).Status == IPStatus.Success ? "Connected" : "Disconnected";
                case DItem.ItemType.SnapShotChanges:
                    if (_FirstSnapshot == null)
                        _FirstSnapshot = SystemSnapshot.Take();
                    return string.Join(Environment.NewLine, SystemSnapshot.Take().ChangesSince(_FirstSnapshot));
                case DItem.ItemType.UserSuccessfulMonitor:
                case DItem.ItemType.UserFailedMonitor:
                    // Security log: 4624 is a successful logon, 4625 a failed one.
                    long eventid = item.ItemConfiguration == DItem.ItemType.UserSuccessfulMonitor ? 4624 : 4625;
                    using (EventLog security = new EventLog("Security"))
                        return string.Join(Environment.NewLine, security.Entries.Cast<EventLogEntry>()
                            .Where(e => e.InstanceId == eventid && e.TimeGenerated >= _Started)
                            .Select(e => e.TimeGenerated.ToString("s") + " " + e.UserName));
            }
            return null;
        }
    }
}
