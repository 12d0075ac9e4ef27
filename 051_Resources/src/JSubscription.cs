/*
 * Holds subscription state: a string-keyed dictionary of engine items, a parallel list of JItem
 * forms that is the serialized view, and timestamps for creation and last read. Assigning a new
 * Items dictionary rebuilds the JItem list, and reading Items stamps LastReadTimestamp. The OLD
 * types follow the same idea with plain name lists, plus a collection that finds a subscription by
 * its exact item order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Resources
{
    /// <summary>
    /// Because this is a struct, the LastReadTimestamp written by the Items getter lands only on
    /// the copy that runs it. The dictionaries themselves are shared by reference between copies.
    /// </summary>
    public struct JSubscription
    {
        [JsonIgnore]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public object Tag { get; set; }
        [JsonIgnore]
        private List<JItem> _subscribe_jitems;
        [JsonIgnore]
        private Dictionary<string, EItem> _items;
        [JsonIgnore]
        public Dictionary<string, EItem> Items
        {
            get
            {
                // Any access through Items counts as a read, including ItemCount and
                // Contains(EItem).
                LastReadTimestamp = DateTime.Now;
                return _items;
            }
            // A new non-null dictionary, judged by reference, rebuilds SubscribedItems by running
            // every value through JItem.Parse. Assigning the same instance again keeps the
            // existing list. Assigning null clears Items but leaves the previous list in place.
            set
            {
                if(value != null)
                {
                    if (_items != value)
                    {
                        _subscribe_jitems = new List<JItem>();
                        foreach (var item in value)
                        {
                            _subscribe_jitems.Add(JItem.Parse(item.Value));
                        }
                    }
                }



                _items = value;

            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int? UpdateRate { get; set; }
        public List<JItem> SubscribedItems
        {
            get
            {

                return _subscribe_jitems;
            }
            set
            {
                _subscribe_jitems = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string ID { get; set; }
        public int ItemCount
        {
            get
            {
                return Items.Count;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DateTime? LastReadTimestamp { get; set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DateTime? TimeCreated { get; set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ReportByException { get; set; }

        /// <summary>
        /// Every field is set before the Items setter runs, as struct rules require. _items starts
        /// as an empty dictionary, so any non-null argument differs by reference and builds
        /// SubscribedItems.
        /// </summary>
        public JSubscription(string id, Dictionary<string, EItem> items)
        {
            ID = id;
            TimeCreated = DateTime.Now;
            ReportByException = false;
            UpdateRate = null;
            LastReadTimestamp = null;
            Tag = null;
            _subscribe_jitems = new List<JItem>();
            _items = new Dictionary<string, EItem>();
            Items = items;


        }
        /// <summary>
        /// Looks the key up through _items directly, so unlike Contains(EItem) it leaves
        /// LastReadTimestamp unchanged.
        /// </summary>
        public bool Contains(string item)
        {
            return _items.ContainsKey(item);
        }
        /// <summary>
        /// Scans the values linearly; reading through Items also stamps LastReadTimestamp.
        /// </summary>
        public bool Contains(EItem item)
        {
            return Items.Values.Contains(item);
        }
        /// <summary>
        /// Removes every key mapped to this item. The pairs are first copied with ToList, so the
        /// dictionary can change while they are walked. SubscribedItems is not rebuilt afterwards.
        /// </summary>
        public void Remove(EItem item)
        {
            if (Contains(item))
            {
                var e = from eitem in Items.ToList() where eitem.Value == item select eitem;
                foreach(var kvp in e)
                {
                    Items.Remove(kvp.Key);
                }
                
            }
        }

    }

    public class JSubscriptionCollectionOLD : Dictionary<string, JSubscriptionOLD>
    {
        public bool ContainsItems(List<string> items)
        {
            // A subscription matches when it holds the same names in the same order.
            return Values.Any(i => i.Items.SequenceEqual(items));
        }
        /// <summary>
        /// Returns the first subscription whose item names equal the list in order, or null if none
        /// does. Every subscription checked gets its LastReadTimestamp stamped through the Items
        /// getter.
        /// </summary>
        public JSubscriptionOLD GetSubscription(List<string> items)
        {
            foreach (JSubscriptionOLD subscription in Values)
            {
                if (subscription.Items.SequenceEqual(items))
                {
                    return subscription;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Reference-type predecessor keyed by plain names. LastReadTimestamp stays default(DateTime)
    /// until Items is first read, because the constructor only assigns it.
    /// </summary>
    public class JSubscriptionOLD
    {
        private List<string> _items;
        public string ID { get; private set; }
        public int ItemCount
        {
            get
            {
                return Items.Count;
            }
            // The private setter discards its value, so the count always comes from Items.
            private set
            {
                return;
            }
        }
        public DateTime LastReadTimestamp { get; set; }
        public DateTime TimeCreated { get; private set; }
        public List<string> Items
        {
            get
            {
                LastReadTimestamp = DateTime.Now;
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        public JSubscriptionOLD(string id, List<string> items)
        {
            Items = items;
            ID = id;
            TimeCreated = DateTime.Now;
        }
        public bool Contains(string item)
        {
            return Items.Contains(item);
        }
        /// <summary>
        /// List.Remove drops only the first matching name.
        /// </summary>
        public void Remove(string item)
        {
            Items.Remove(item);
        }
    }
}
