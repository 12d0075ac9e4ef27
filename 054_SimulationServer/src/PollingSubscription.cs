/*
 * Reports item changes on a fixed timer. The constructor arms a System.Timers.Timer with the
 * update rate, Enable starts or stops it, and each tick collects the enabled items whose
 * pending-update flag is set and raises DataChanged with them. Items live in one dictionary keyed
 * by ItemID. AddItems, RemoveItems and EnableItems edit it while the tick reads it, so these calls
 * and the tick share that state across threads. An item is reported only after EnableItems has
 * enabled it and SetValue has marked it pending.
 */
using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Simulation_Server
{
    public class PollingSubscription : DeviceSubscription
    {
        public enum DataRequestType { DeviceRead, DeviceWrite };
        System.Timers.Timer t_polltimer = new System.Timers.Timer();
        

        public PollingSubscription(string name, int updaterate)
        {
            Name = name;
            UpdateRate = updaterate;
            t_polltimer.Elapsed += T_polltimer_Elapsed;
            // Interval is in milliseconds. The timer stays stopped until Enable(true), and a rate
            // of zero or less makes this setter throw, so no subscription is built.
            t_polltimer.Interval = updaterate;
            Items = new SafeDictionary<string, IDeviceItem>();
        }

        private void T_polltimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread for each tick, so DataChanged handlers run there too.
            // Disabled items are filtered out before the pending check.
            List<IDeviceItem> enableditems = (from i in Items.Values where (i.Enabled == true) select i).ToList();
            if (enableditems.Count == 0)
                return;

            
                List<IDeviceItem> values = ReadCache(enableditems);
                if (values.Count > 0) 
                    OnDataChanged(this, values);
                
            
        }

        List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> changed = new List<IDeviceItem>();
            foreach (IDeviceItem i in enableditems)
            {
                // Reading the pending flag clears it, so each update is reported once.
                if (i.Properties.PendingPropertyUpdate)
                {
                    changed.Add(i);
                }
            }
            return changed;
        }


        public delegate void DataRequest(object sender, List<IDeviceItem> ChangedItems);
        public event DataChange DataChanged;
        public event DataRequest DataRequested;


        public SafeDictionary<string, IDeviceItem> Items { get; set; }
        public int UpdateRate { get; set; }
        public string Name { get; set; }

        public bool Enabled { get; set; }



        /// <summary>
        /// Items whose ItemID is already present are skipped, keeping the first object stored. The
        /// result is true in every case.
        /// </summary>
        public bool AddItems(List<PlugIn.IDeviceItem> items)
        {
            foreach (IDeviceItem i in items)
            {
                if (!Items.ContainsKey(i.ItemID))
                    Items.Add(i.ItemID, i);

            }
            return true;

        }

        public bool Enable(bool enable)
        {
            if (enable)
                t_polltimer?.Start();
            else
                t_polltimer?.Stop();

            Enabled = enable;
            return true;


        }

        /// <summary>
        /// IDs not held by this subscription are ignored. The input list is returned as given, not
        /// the stored items.
        /// </summary>
        public List<PlugIn.IDeviceItem> EnableItems(List<PlugIn.IDeviceItem> items, bool enable)
        {
            foreach (IDeviceItem i in items)
            {
                if (!Items.ContainsKey(i.ItemID))
                {
                    continue;
                }
                Items[i.ItemID].Enabled = enable;
            }
            return items;
        }

        /// <summary>
        /// The sender argument is not passed on; handlers always receive this subscription.
        /// </summary>
        public void OnDataChanged(object sender, List<PlugIn.IDeviceItem> items)
        {
            DataChanged?.Invoke(this, items);
        }

        public List<PlugIn.IDeviceItem> ReadItems(List<PlugIn.IDeviceItem> items)
        {
            return items;
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }

        public bool RemoveItems(List<PlugIn.IDeviceItem> items)
        {
            foreach (IDeviceItem i in items)
            {
                Items.Remove(i.ItemID);
            }
            return true;
        }

        /// <summary>
        /// Non-writeable items are left unchanged but still appear in the returned list, so the
        /// result does not show which writes happened.
        /// </summary>
        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            ItemProperties values;
            foreach (ItemContainer i in items)
            {
                if (i.Item.Properties.Writeable)
                {
                    values = new ItemProperties();
                    values.Value = i.Value;
                    values.StatusCode = i.StatusCode;
                    values.SourceTimestamp = DateTime.UtcNow;

                    i.Item.SetValue(values);

                }

            }
            List<IDeviceItem> writtenItems = (from i in items select i.Item).ToList();
            return writtenItems;
        }
    }
}
