using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using System.Threading;
using File = System.IO.File;
using PlugIn.Helpers;
using OPC_Expert_Modbus_Plugin_Server;
using System.CodeDom;
using Resources;
using DataChange = PlugIn.DataChange;
using ItemContainer = PlugIn.ItemContainer;

namespace OPC_Expert_Modbus_Plugin_Server
{
    /// <summary>
    /// Holds the items of one subscription and reports their changes from a timer; the timer runs
    /// only between Enable(true) and Enable(false).
    /// </summary>
    internal class ModbusDeviceSubscription : DeviceSubscription
    {
        //This is a PlugIn.dll DataChanged delegate (event handler method shape). We use this type to subscribe to the OPC-E server.
        public event DataChange DataChanged;
        public delegate void UpdateSlave(Object sender, List<IDeviceItem> ChangedItems);
        public event DataRequest DataRequested;
        public delegate void DataRequest(Object sender, List<IDeviceItem> ChangedItems);
        //This is a PlugIn.dll SafeDictionary. We use this type to subscribe to a .NET collection in a thread safe way.
        public SafeDictionary<string, IDeviceItem> Items { get; set; } = new SafeDictionary<string, IDeviceItem>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so polling and DataChanged
        /// run off the caller's thread and ticks may overlap if a poll is slow.
        /// </summary>
        private System.Timers.Timer PollTimer = new System.Timers.Timer();
        public int UpdateRate { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public ModbusDevice Server { get; private set; }
        /// <summary>
        /// Copied once from the device in the constructor; later changes to the device's demo flag
        /// do not reach this subscription.
        /// </summary>
        private bool DEMOMODE = false;

        /// <summary>
        /// Maps an item ID to the placeholder node the client passed in, so changes are reported on
        /// that placeholder object rather than on the resolved device item.
        /// </summary>
        private Dictionary<string, IDeviceItem> Undefinedlookup = new Dictionary<string, IDeviceItem>();

        public ModbusDeviceSubscription(ModbusDevice server, string name, int updaterate)
        {
            Server = server;
            Name = name;
            PollTimer.Elapsed += PollTimer_Elapsed;
            // The interval is in milliseconds and must be greater than zero, or the timer throws;
            // UpdateRate may later be changed by SubscribeToEItems without touching this interval.
            PollTimer.Interval = updaterate;
            UpdateRate = updaterate;
            DEMOMODE = server.IsDemo;
        }

        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Snapshot the enabled items to a list so adds and removes during the poll do not
            // disturb the loop.
            var enableditems = Items.Values.Where(i => i.Enabled).ToList();
            // Nothing enabled means nothing to read or report this tick.
            if (enableditems.Count == 0) return;
            var changed = ReadCache(enableditems);
            if(changed.Count > 0)
                OnDataChanged(this, changed);
        }

        private List<IDeviceItem> ReadCache(List<IDeviceItem> enableditems)
        {
            List<IDeviceItem> changed = new List<IDeviceItem>();

            foreach (var item in enableditems)
            {
                // In demo mode every enabled item gets a fresh simulated value each tick, so it is
                // reported as changed every time.
                if(DEMOMODE && item is ModbusItem) {
                    item.Properties.Value = DemoModeUpdate(item as ModbusItem);
                    item.Properties.SourceTimestamp = System.DateTime.Now;
                    item.Properties.PendingPropertyUpdate = true;
                }

                // Only items flagged as pending are reported; the flag is not cleared here, so a
                // pending item is reported again on each later tick.
                if (item.Properties.PendingPropertyUpdate)
                {
                    lock (Undefinedlookup)
                    {
                        if (Undefinedlookup.ContainsKey(item.ItemID))
                        {
                            // Copy the new properties onto the placeholder so the client sees the
                            // value on the object it subscribed with.
                            Undefinedlookup[item.ItemID].SetValue(item.Properties);
                            changed.Add(Undefinedlookup[item.ItemID]);
                        }
                        else
                            changed.Add(item);
                    }
                }
            }
            return changed;
        }

        private object DemoModeUpdate(ModbusItem modbusItem)
        {
            if (Server != null)
            {
                // Bit areas get a boolean and register areas get a counter; an Unknown area or a
                // missing device yields null.
                if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.DiscretesInput)
                    return Server.GetDemoDiscreteBool;
                else if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.InputRegisters)
                    return Server.GetDemoRegisterCounter;
            }
            return null;
        }

        //Called when the client calls the Subscription Add or AddItems method.
        public bool AddItems(List<IDeviceItem> items)
        {
            List<IDeviceItem> Added = new List<IDeviceItem>();
            foreach (var item in items)
            {
                IDeviceItem nitem = null;
                // A placeholder is resolved to the real device item; GetChildByID must return a
                // leaf here, or nitem is null and the ContainsKey call below throws.
                if (item is PlugIn.UndefinedNode) //If the child does not already exist, look up the ModbusItem from the device.
                {
                    var newchild = this.Server.GetChildByID(item.ItemID, ChildType.Leaf);
                    nitem = newchild.TheChild as IDeviceItem;
                    lock (Undefinedlookup)
                        Undefinedlookup[item.ItemID] = item;
                }
                else
                    nitem = item;

                // Adding an ID twice keeps the first item, so repeated adds are harmless.
                if (!this.Items.ContainsKey(nitem.ItemID)) //IF the child does not already exist, add it to the Items.
                {
                    this.Items.Add(nitem.ItemID, nitem);
                }
                Added.Add(nitem);
            }
            // Listeners get the list as passed in, placeholders included, not the resolved items.
            this.DataRequested?.Invoke(this, items);
            return true;
        }


        //Called when the server enables or disables this Subscription.
        //Here we start or stop the PollTimer.
        public bool Enable(bool enable)
        {
            Enabled = enable;
            if (enable)
                PollTimer?.Start();
            else
                PollTimer?.Stop();
            return true;
        }
        //Called when the client calls the Subscription EnableItems method.
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            var eitems = new List<Resources.EItem>();
            foreach (var item in items)
            {
                // IDs not in this subscription are skipped and not sent to the device.
                if (!this.Items.ContainsKey(item.ItemID)) 
                { 
                    continue; 
                } //Just skip if the child does not exist.
                this.Items[item.ItemID].Enabled = enable;
                // Assumes every stored item is a ModbusItem; any other type makes this cast null
                // and the EItem access throws.
                eitems.Add((this.Items[item.ItemID] as ModbusItem).EItem);
            }
            if(enable)
            {
                int rate = UpdateRate;
                // The device may adjust the rate it can actually serve; the adjusted value is kept
                // in UpdateRate.
                Server.SubscribeToEItems(eitems, ref rate);
                UpdateRate = rate;
            }
            else
            {
                Server.UnsubscribeToEItems(eitems);
            }
            // Returns the input list unchanged, skipped IDs included.
            return items;
        }

        //Called when data has changed in any items that are enabled (by the poll timer; PollTimer_Elapsed).
        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            //Call the event handler that has subscribed to DataChanged (from PlugIn.dll)
            //This call will be in the same thread where the polling timer is active (set in the constructor).
            //Meaning the DataChanged event handler will be called from another thread (not GUI thread)
            this.DataChanged?.Invoke(this, items);
        }

        //Called when the client calls the Read method and the group is not enabled.
        //We just return the items.
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            return items;
        }
        
        //Called when the client calls the Refresh method.
        //We just return and let the timer do something.
        public void Refresh()
        {
            foreach (var item in this.Items)
            {
            }
        }

        //Called when the client calls RemoveItems.
        //We remove the itemid from Items.
        public bool RemoveItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                // Removing an ID that is not present is not treated as an error here.
                Items.Remove(item.ItemID); // Remove the item from the in-memory structure.
            }
            this.DataRequested?.Invoke(this, items);
            return true;
        }

        //Called when the client calls the Subscription WriteItems method.
        //We set the value of each writeable item and return the items.
        public List<IDeviceItem> WriteItems(List<ItemContainer> items)
        {
            foreach (var item in items)
            {
                // Non-writeable items are left unchanged but are still returned as written below.
                if (item.Item.Properties.Writeable)
                    item.Item.SetValue(new PlugIn.ItemProperties() { Value = item.Value, StatusCode = item.StatusCode, SourceTimestamp = DateTime.UtcNow });
            }
            //Just needed to return the items the plugin write to.
            List<IDeviceItem> written = items.Select(i => i.Item).ToList();
            return written;
        }

    }
}
