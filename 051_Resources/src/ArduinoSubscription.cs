/*
 * Connects an Arduino board on a serial port to the subscription interface. Items are attached
 * with AddItems. Single pins, or the whole subscription, are switched on or off by writing short
 * character commands to the SerialPort held in Server.Pointer. Pin reports arriving through
 * OnDataChanged are matched to items by pin number and passed on to DataChanged listeners.
 * Reading, removing, refreshing, writing values and changing the rate throw
 * NotImplementedException.
 */
namespace Resources
{
    using Resources.InterProcess;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;

    [Serializable]
    public class ArduinoSubscription : ISubscription
    {
        public event DataChange DataChanged;

        public string Alias { get; set; }

        public int UpdateRate { get; set; }

        public SafeList<EItem> Items { get; set; }

        public EServer Server { get; set; }

        public string Name { get; set; }

        public bool Enabled
        {
            get; private set;
        }

        public ArduinoSubscription(EServer server, string name, int updaterate)
        {
            Server = server;
            Name = name;
            UpdateRate = updaterate;
            Items = new SafeList<EItem>();
        }
        public object Clienthandle { get; set; }
        public bool Write(List<ItemContainer> ItemValues)
        {
            throw new NotImplementedException();
        }

        public bool AddItems(List<EItem> items)
        {
            // Except drops items already in Items and also collapses duplicates within the passed
            // list, so each item is configured and added only once.
            items = items.Except(Items).ToList();
            foreach (EItem item in items)
            {
                item.Subscription = this;
                item.Active = true;
                item.Properties.UpdateRate = UpdateRate;
            }
            Items.AddRange(items);
            Server.UpdateActiveItemDiagnostic();
            return true;
        }

        public bool RemoveItems(List<EItem> items)
        {
            throw new NotImplementedException();
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Expects e.Data to be a List&lt;PinUpdate&gt;. For each pin, only the first item whose
        /// Pin matches is updated, and pins with no matching item are skipped. DataChanged is
        /// raised with the matched items even when none matched.
        /// </summary>
        internal void OnDataChanged(object sender, UpdateArgs e)
        {
            List<PinUpdate> pins = e.Data as List<PinUpdate>;
            List<EItem> items = new List<EItem>();
            Console.WriteLine("Pins changed: " + pins.Count);
            foreach (PinUpdate pin in pins)
            {
                var itemchanged = Items.FirstOrDefault(i => ((EItem)i as ArduinoItem).Pin == pin.Pin) as ArduinoItem;
                if (itemchanged == null) continue;
                Console.WriteLine("Pin changed: " + itemchanged.UserFriendlyName);
                itemchanged.SetProperties(pin.Value);
                items.Add(itemchanged);
            }
            if (DataChanged != null) DataChanged(this, items);
        }

        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {
            // Iterates over a copy so the caller's list can be pruned in place. Items not held by
            // this subscription are removed from it unless they are EVirtualItem, and the pruned
            // list is what the method returns.
            foreach (EItem item in items.ToList())
            {
                if (!Items.Contains(item) && ((EItem)item) is EVirtualItem == false) items.Remove(item);
            }
            foreach (EItem item in items)
            {
                // Each pin gets its own three-character command: a fixed leading character, the
                // pin number as a char, then 1 or 0. A failed write is logged and leaves that
                // item's Enabled unchanged, and the loop moves on to the next item.
                try
                {
                    (Server.Pointer as SerialPort).Write("\u0006" + ((char)(item as ArduinoItem).Pin).ToString() + ((char)(enable ? 1 : 0)).ToString());
                    item.Enabled = enable;
                }
                catch (Exception ex) { Debugging.LogTrace.WriteError("ArduinoSubscription.Enable():  An error occurred writing to Arduino:" + ex.ToString()); }

            }
            Server.UpdateActiveItemDiagnostic();
            return items;
        }

        public List<EItem> EnableItems(bool enable)
        {
            throw new NotImplementedException();
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException();
        }

        public void Enable(bool enable)
        {
            try
            {
                // The rate is sent as two characters, the quotient and remainder of division by
                // 128. For example, UpdateRate 1000 gives a = 7 and b = 104, since 7 * 128 = 896.
                int a = UpdateRate / 128;
                int b = UpdateRate - (a * 128);
                (Server.Pointer as SerialPort).Write("\n" + ((char)(enable ? 1 : 0)).ToString() + ((char)a).ToString() + ((char)b).ToString());
                // Enabled changes only if the write succeeds, but the diagnostic below is
                // refreshed either way.
                Enabled = enable;
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("ArduinoSubscription.Enable(): An error occurred writing to the Arduino: " + ex.ToString());
            }
            Server.UpdateActiveItemDiagnostic();
        }
        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }
    }

}
