/*
 * Holds a named group of items for one server, with a shared update rate and an enabled flag. New
 * items are stamped with this subscription, its update rate and an active state. AddItems,
 * RemoveItems, Enable and the parameterless EnableItems then call
 * Server.UpdateActiveItemDiagnostic so the server can refresh its view of active items.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Resources;
using Resources.InterProcess;

namespace Resources
{
    [System.Serializable]
    public class AzureSubscription : ISubscription
    {

        public int UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public EServer Server { get; set; }


        public string Name { get; set; }
        public bool Enabled { get; set; }
        public object Clienthandle { get; set; }

        public string Alias { get; set; }

        public event DataChange DataChanged;



        public AzureSubscription(EServer _serv, string _name, int _updateRate)
        {
            Server = _serv;

            Name = _name;
            UpdateRate = _updateRate;
            Items = new SafeList<EItem>();

        }


        public bool AddItems(List<EItem> items)
        {


            // Items has a public setter, so it may be null here; it is recreated empty before use.
            Items = Items ?? new SafeList<EItem>();
            List<EItem> additional_items = new List<EItem>();

            // Only incoming items not already in Items are collected, so items already present
            // keep their earlier settings.
            items.ForEach(it =>
            {
                if (!Items.Contains(it))
                {
                    additional_items.Add(it);
                }
            });

            foreach (var c in additional_items)
            {
                c.Subscription = this;
                c.Properties.UpdateRate = this.UpdateRate;
                c.Active = true;
            }


            Items.AddRange(additional_items);
            Server.UpdateActiveItemDiagnostic();

            return true;
        }

        public void Enable(bool enable)
        {
            Enabled = enable;
            Server.UpdateActiveItemDiagnostic();
        }



        public List<EItem> EnableItems(List<EItem> items, bool enable)
        {

            foreach (var i in items)
            {
                // Every passed item must be an MqttItem, or this cast throws.
                var item = (MqttItem)i;
                item.Enabled = enable;


                // The passed item is flagged whether or not it belongs here; a matching entry in
                // Items, found with ==, gets the same flag.
                if (Items.Contains(item))
                {
                    if (Items.Find(i1 => i1 == item) != null)
                    {
                        Items.Find(i1 => i1 == item).Enabled = enable;
                    }
                }
            }
            // Disabling clears the subscription flag only once no item remains enabled. With two
            // enabled items, disabling one leaves the subscription enabled.
            if (!enable)
            {
                if (!Items.Where(i => i.Enabled).Any())
                {
                    this.Enabled = enable;
                }
            }
            else
            {
                this.Enabled = enable;

            }

            // Returns the caller's own list.
            return items;
        }



        public List<EItem> EnableItems(bool enable)
        {
            foreach (var item in Items)
            {
                item.Enabled = enable;
            }
            Server.UpdateActiveItemDiagnostic();

            // ToList returns a separate list, so callers can change it without changing Items.
            return Items.ToList();
        }

        public List<EItem> ReadItems(List<EItem> items)
        {
            return items;
        }

        public void Refresh()
        {
        }

        public bool Modify(int updaterrate)
        {
            return true;
        }

        public bool RemoveItems(List<EItem> items)
        {

            // Returns false only when there is nothing to remove from. Otherwise it returns true
            // even if no passed item matched.
            if (Items == null || Items.Count == 0)
            {
                return false;
            }

            foreach (var item in items)
            {


                if (Items.Contains(item))
                {
                    Items.Remove(item);
                }
            }
            Server.UpdateActiveItemDiagnostic();

            return true;
        }

        public bool Write(List<ItemContainer> ItemValues)
        {
            return true;
        }


    }



}
