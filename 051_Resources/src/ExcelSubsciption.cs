/*
 * Keeps a named set of EItem objects for an EServer, with an update rate, behind the ISubscription
 * interface. Items passed to the constructor or AddItems are stored in a SafeList and stamped with
 * this subscription as their owner. RemoveItems and EnableItems act only on items already held,
 * setting their Active flag. Refresh calls Read on each held item, and Enable only records the
 * flag.
 */
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
    [Serializable]
    public class ExcelSubsciption : ISubscription
	{
        public ExcelSubsciption(EServer server, string name, int updaterate)
            : this(server, name, updaterate, null)
        {

        }

        public ExcelSubsciption(EServer server, string name, int updaterate, List<EItem> items)
        {
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            // The list must exist before AddItems runs, because AddItems compares the incoming
            // items against it.
            Items = new SafeList<EItem>();
            if (items != null)               
                AddItems(items);
        }

		#region ISubscription Members

		public string Alias { get;set; }

        public event DataChange DataChanged;
		
        public bool Write(List<ItemContainer> ItemValues)
        {
            throw new NotImplementedException();
        }

        public object Clienthandle { get; set; }

        public int UpdateRate { get; set; }

        public SafeList<EItem> Items { get;set; }

        public EServer Server { get;set; }

        public string Name { get;set; }

        public bool Enabled { get; private set; }

        public bool AddItems(List<EItem> items)
        {
            // Except also drops duplicates within the input, so input [a, a, b] against held [b]
            // adds only a, once.
            var newitems = items.Except(Items).ToList();

            Items.AddRange(newitems);
            // Only the newly added items get their owner set; items already held keep their
            // current Subscription.
            newitems.ToList().ForEach(o => o.Subscription = this);

            return true;
        }

        public bool RemoveItems(List<EItem> items)
        {
            // Items not held here are filtered out, so they are neither removed nor deactivated.
            items = Items.Intersect(items).ToList();

            items.ForEach(t => { Items.Remove(t); });

            items.ForEach(t => { t.Active = false; });

            return true;
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            throw new NotImplementedException(this.GetType().Name + ": ReadItems");
        }

        public void Refresh()
        {
            foreach (var i in Items)
            {
                i.Read();
            }
        }

        public List<EItem> EnableItems(List<EItem> items, bool enabled)
        {
            // The loop walks a copy because it removes entries from the caller's own list, which
            // is then returned pruned.
            foreach (var i in items.ToList())
            {
                if (!Items.Contains(i))
                    items.Remove(i);
            }
            items.ForEach((e) => e.Active = enabled);
            return items;
        }

        public List<EItem> EnableItems(bool enable)
        {
            throw new NotImplementedException();
        }

        public void Enable(bool enable)
        {            
            // Setting the same value again returns early and changes nothing.
            if (Enabled == enable)
                return;

            Enabled = enable;
        }

        public void OnDataChange(object items)
        {
            throw new NotImplementedException();
        }

        public bool Modify(int updaterrate)
        {
            throw new NotImplementedException();
        }

        #endregion       
    }
}
