using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Opc;
using Opc.Da;

namespace ResourceClasses.Drivers.Tests
{
    /// <summary>
    /// A small in-process Data Access server that the classic stand-in finds by its ProgId: one branch "Plant" with two
    /// items, reads, writes, and subscriptions that report changed values at their update rate.
    /// </summary>
    [ProgId(ProgID), Guid(Clsid)]
    public class TestDaServer : Opc.Da.IServer
    {
        public const string ProgID = "ResourceClassesTests.DaServer.1";
        public const string Clsid = "6C1B0C71-2A4E-4C0B-9E0A-7D2C1E5A0D01";

        /// <summary>The address space: item id to value.</summary>
        public static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        static TestDaServer()
        {
            Values["Plant.Temperature"] = 21.5;
            Values["Plant.Count"] = 7;
        }

        /// <summary>The address space this server serves.</summary>
        protected virtual ConcurrentDictionary<string, object> Space => Values;

        private int m_filters = (int)ResultFilter.Minimal;
        private readonly DateTime m_start = DateTime.Now;

        public event ServerShutdownEventHandler ServerShutdown;

        public void Dispose() { }
        public string GetLocale() => "en-US";
        public string SetLocale(string locale) => "en-US";
        public string[] GetSupportedLocales() => new[] { "en-US" };
        public string GetErrorText(string locale, ResultID resultID) => resultID.ToString();
        public int GetResultFilters() => m_filters;
        public void SetResultFilters(int filters) => m_filters = filters;

        public ServerStatus GetStatus() => new ServerStatus
        {
            ServerState = serverState.running, VendorInfo = "Drivers tests", ProductVersion = "1.0",
            StartTime = m_start, CurrentTime = DateTime.Now, LastUpdateTime = DateTime.Now
        };

        internal static ItemValueResult ReadOne(ConcurrentDictionary<string, object> space, ItemIdentifier item)
        {
            if (item?.ItemName == null || !space.TryGetValue(item.ItemName, out object value))
                return new ItemValueResult(item, ResultID.Da.E_UNKNOWN_ITEM_NAME);
            return new ItemValueResult(item, ResultID.S_OK)
            {
                Value = value, Quality = Quality.Good, QualitySpecified = true,
                Timestamp = DateTime.Now, TimestampSpecified = true
            };
        }

        public ItemValueResult[] Read(Item[] items) => items.Select(i => ReadOne(Space, i)).ToArray();

        public IdentifiedResult[] Write(ItemValue[] values)
        {
            return values.Select(v =>
            {
                if (!Space.ContainsKey(v.ItemName)) return new IdentifiedResult(v, ResultID.Da.E_UNKNOWN_ITEM_NAME);
                Space[v.ItemName] = v.Value;
                return new IdentifiedResult(v, ResultID.S_OK);
            }).ToArray();
        }

        public Opc.Da.ISubscription CreateSubscription(SubscriptionState state) => new TestDaSubscription(Space, state);

        public void CancelSubscription(Opc.Da.ISubscription subscription) => subscription.Dispose();

        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position)
        {
            position = null;
            string branch = itemID?.ItemName ?? "";
            if (branch == "")
                return new[] { new BrowseElement { Name = "Plant", ItemName = "Plant", IsItem = false, HasChildren = true } };
            return Space.Keys.Where(k => k.StartsWith(branch + ".")).OrderBy(k => k)
                .Select(k => new BrowseElement { Name = k.Substring(branch.Length + 1), ItemName = k, IsItem = true, HasChildren = false })
                .ToArray();
        }

        public BrowseElement[] BrowseNext(ref BrowsePosition position)
        {
            position = null;
            return new BrowseElement[0];
        }

        public ItemPropertyCollection[] GetProperties(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues)
        {
            return itemIDs.Select(id =>
            {
                if (id?.ItemName == null || !Space.TryGetValue(id.ItemName, out object value))
                    return new ItemPropertyCollection(id, ResultID.Da.E_UNKNOWN_ITEM_NAME);
                var collection = new ItemPropertyCollection(id, ResultID.S_OK);
                foreach (PropertyID pid in propertyIDs ?? new[] { Property.DATATYPE, Property.VALUE, Property.ACCESSRIGHTS })
                {
                    var property = new ItemProperty { ID = pid, ItemName = id.ItemName, ResultID = ResultID.S_OK };
                    if (pid == Property.DATATYPE) property.Value = value.GetType();
                    else if (pid == Property.VALUE) property.Value = value;
                    else if (pid == Property.QUALITY) property.Value = Quality.Good;
                    else if (pid == Property.TIMESTAMP) property.Value = DateTime.Now;
                    else if (pid == Property.ACCESSRIGHTS) property.Value = accessRights.readWritable;
                    else if (pid == Property.DESCRIPTION) property.Value = id.ItemName;
                    else property.ResultID = ResultID.Da.E_INVALID_PID;
                    if (!returnValues && pid != Property.DATATYPE) property.Value = null;
                    collection.Add(property);
                }
                return collection;
            }).ToArray();
        }
    }

    /// <summary>A second server with the same items and other values, as the partner of a redundant pair.</summary>
    [ProgId(ProgID), Guid(Clsid)]
    public class TestDaServerB : TestDaServer
    {
        public new const string ProgID = "ResourceClassesTests.DaServerB.1";
        public new const string Clsid = "6C1B0C71-2A4E-4C0B-9E0A-7D2C1E5A0D03";

        public static readonly ConcurrentDictionary<string, object> ValuesB = new ConcurrentDictionary<string, object>();

        static TestDaServerB()
        {
            ValuesB["Plant.Temperature"] = 99.0;
            ValuesB["Plant.Count"] = 70;
        }

        protected override ConcurrentDictionary<string, object> Space => ValuesB;
    }

    /// <summary>A subscription of the test server: every update rate it reports the items whose value changed.</summary>
    public class TestDaSubscription : Opc.Da.ISubscription
    {
        private readonly ConcurrentDictionary<string, object> m_space;
        private SubscriptionState m_state;
        private readonly List<Item> m_items = new List<Item>();
        private readonly Dictionary<string, object> m_last = new Dictionary<string, object>();
        private readonly Timer m_timer;
        private bool m_enabled = true;
        private int m_handles;
        private int m_filters;

        public TestDaSubscription(ConcurrentDictionary<string, object> space, SubscriptionState state)
        {
            m_space = space;
            m_state = (SubscriptionState)state.Clone();
            m_state.ServerHandle = this;
            if (m_state.UpdateRate <= 0) m_state.UpdateRate = 100;
            m_timer = new Timer(_ => Poll(), null, m_state.UpdateRate, m_state.UpdateRate);
        }

        public event DataChangedEventHandler DataChanged;

        private void Poll()
        {
            List<ItemValueResult> changed = new List<ItemValueResult>();
            lock (m_items)
            {
                if (!m_enabled || !m_state.Active) return;
                foreach (Item item in m_items)
                {
                    ItemValueResult result = TestDaServer.ReadOne(m_space, item);
                    if (m_last.TryGetValue(item.ItemName, out object last) && Equals(last, result.Value)) continue;
                    m_last[item.ItemName] = result.Value;
                    result.ClientHandle = item.ClientHandle;
                    result.ServerHandle = item.ServerHandle;
                    changed.Add(result);
                }
            }
            if (changed.Count > 0) DataChanged?.Invoke(m_state.ClientHandle, null, changed.ToArray());
        }

        public void Dispose() => m_timer.Dispose();
        public int GetResultFilters() => m_filters;
        public void SetResultFilters(int filters) => m_filters = filters;
        public SubscriptionState GetState() => (SubscriptionState)m_state.Clone();

        public SubscriptionState ModifyState(int masks, SubscriptionState state)
        {
            m_state.Active = state.Active;
            if (state.UpdateRate > 0) { m_state.UpdateRate = state.UpdateRate; m_timer.Change(state.UpdateRate, state.UpdateRate); }
            if (state.Name != null) m_state.Name = state.Name;
            if (state.ClientHandle != null) m_state.ClientHandle = state.ClientHandle;
            return GetState();
        }

        public ItemResult[] AddItems(Item[] items)
        {
            lock (m_items)
                return items.Select(i =>
                {
                    if (i.ItemName == null || !m_space.ContainsKey(i.ItemName))
                        return new ItemResult(i, ResultID.Da.E_UNKNOWN_ITEM_NAME);
                    var added = new Item(i) { ServerHandle = Interlocked.Increment(ref m_handles) };
                    m_items.Add(added);
                    return new ItemResult(added, ResultID.S_OK) { ClientHandle = i.ClientHandle, ServerHandle = added.ServerHandle };
                }).ToArray();
        }

        public ItemResult[] ModifyItems(int masks, Item[] items) => items.Select(i => new ItemResult(i, ResultID.S_OK)).ToArray();

        public IdentifiedResult[] RemoveItems(ItemIdentifier[] items)
        {
            lock (m_items)
                return items.Select(i =>
                {
                    int removed = m_items.RemoveAll(x => Equals(x.ServerHandle, i.ServerHandle));
                    return new IdentifiedResult(i, removed > 0 ? ResultID.S_OK : ResultID.Da.E_INVALIDHANDLE);
                }).ToArray();
        }

        private Item Find(Item item)
        {
            lock (m_items) return m_items.FirstOrDefault(x => Equals(x.ServerHandle, item.ServerHandle)) ?? item;
        }

        public ItemValueResult[] Read(Item[] items) => items.Select(i =>
        {
            Item known = Find(i);
            ItemValueResult r = TestDaServer.ReadOne(m_space, known);
            r.ClientHandle = i.ClientHandle ?? known.ClientHandle;
            r.ServerHandle = known.ServerHandle;
            return r;
        }).ToArray();

        public IdentifiedResult[] Write(ItemValue[] items)
        {
            return items.Select(v =>
            {
                Item known = Find(new Item(v));
                if (known.ItemName == null || !m_space.ContainsKey(known.ItemName)) return new IdentifiedResult(v, ResultID.Da.E_INVALIDHANDLE);
                m_space[known.ItemName] = v.Value;
                return new IdentifiedResult(v, ResultID.S_OK);
            }).ToArray();
        }

        public IdentifiedResult[] Read(Item[] items, object requestHandle, ReadCompleteEventHandler callback, out IRequest request)
        {
            request = new Request(null, requestHandle);
            ItemValueResult[] results = Read(items);
            ThreadPool.QueueUserWorkItem(_ => callback?.Invoke(requestHandle, results));
            return results.Select(r => new IdentifiedResult(r, r.ResultID)).ToArray();
        }

        public IdentifiedResult[] Write(ItemValue[] items, object requestHandle, WriteCompleteEventHandler callback, out IRequest request)
        {
            request = new Request(null, requestHandle);
            IdentifiedResult[] results = Write(items);
            ThreadPool.QueueUserWorkItem(_ => callback?.Invoke(requestHandle, results));
            return results;
        }

        public void Cancel(IRequest request, CancelCompleteEventHandler callback) => callback?.Invoke(request?.Handle);

        public void Refresh()
        {
            lock (m_items) m_last.Clear();
            Poll();
        }

        public void Refresh(object requestHandle, out IRequest request)
        {
            request = new Request(null, requestHandle);
            Refresh();
        }

        public void SetEnabled(bool enabled) { lock (m_items) m_enabled = enabled; }
        public bool GetEnabled() => m_enabled;
    }
}
