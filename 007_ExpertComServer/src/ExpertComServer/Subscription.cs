using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Opc;
using Opc.Da;

namespace ExpertComServer
{
    /// <summary>
    /// An item of a client's subscription (group): the item the client added, the device that serves it and the
    /// last value sent to the client.
    /// </summary>
    public class SubscriptionItem : Item
    {
        public SubscriptionItem(Item item, IDevice device) : base(item)
        {
            ClientHandle = item.ClientHandle;
            Device = device;
        }

        /// <summary>The item id as the devices know it.</summary>
        public string ItemID { get => ItemName; set => ItemName = value; }

        public IDevice Device { get; }

        internal ItemValueResult LastValue { get; set; }
    }

    /// <summary>
    /// A client's subscription (OPC DA group) on the server. Its items are added to the device that knows them (the
    /// simulation device for system items, otherwise the data source device); the cache's timer calls Update, which
    /// sends the items whose value or quality changed to the client at the subscription's update rate.
    /// </summary>
    public class Subscription : Opc.Da.ISubscription
    {
        private readonly object m_lock = new object();
        private readonly Cache m_cache;
        private readonly List<IDevice> m_devices;
        private readonly Server m_server;
        private SubscriptionState m_state;
        private int m_filters = (int)ResultFilter.Minimal;
        private bool m_enabled = true;
        private bool m_disposed;
        private long m_lastUpdate;
        private long m_lastCallback = DateTime.Now.Ticks;
        private readonly Dictionary<int, SubscriptionItem> m_items = new Dictionary<int, SubscriptionItem>();

        public Subscription(Cache cache, List<IDevice> devices, Server server, SubscriptionState state)
        {
            m_cache = cache;
            m_devices = devices.Where(d => d != null).ToList();
            m_server = server;
            m_state = (SubscriptionState)state.Clone();
            m_cache.ActivateSubscription(this);
        }

        public event DataChangedEventHandler DataChanged;

        private DataSourceDevice DataSource => m_devices.OfType<DataSourceDevice>().FirstOrDefault();

        /// <summary>The device that knows the item: the simulation device for system items, otherwise the first device.</summary>
        private IDevice DeviceFor(string itemID)
        {
            foreach (IDevice device in m_devices.Where(d => !(d is DataSourceDevice)))
                if (device.IsKnownItem(itemID))
                    return device;
            return m_devices.FirstOrDefault();
        }

        public int GetResultFilters() { lock (m_lock) return m_filters; }
        public void SetResultFilters(int filters) { lock (m_lock) m_filters = filters; }

        public SubscriptionState GetState() { lock (m_lock) return (SubscriptionState)m_state.Clone(); }

        public SubscriptionState ModifyState(int masks, SubscriptionState state)
        {
            if (state == null) throw new ArgumentNullException("state");
            bool activate = false;
            lock (m_lock)
            {
                if ((masks & (int)StateMask.Name) != 0 && !string.IsNullOrEmpty(state.Name)) m_state.Name = state.Name;
                if ((masks & (int)StateMask.ClientHandle) != 0) m_state.ClientHandle = state.ClientHandle;
                if ((masks & (int)StateMask.Locale) != 0) m_state.Locale = state.Locale;
                if ((masks & (int)StateMask.KeepAlive) != 0) m_state.KeepAlive = state.KeepAlive;
                if ((masks & (int)StateMask.Deadband) != 0) m_state.Deadband = state.Deadband;
                if ((masks & (int)StateMask.Active) != 0 && m_state.Active != state.Active)
                {
                    m_state.Active = state.Active;
                    activate = true;
                }
            }
            if ((masks & (int)StateMask.UpdateRate) != 0)
            {
                int rate = DataSource != null ? DataSource.ChangeUpdateRate(this, state.UpdateRate) : state.UpdateRate;
                lock (m_lock) m_state.UpdateRate = rate;
            }
            if (activate)
            {
                foreach (IDevice device in m_devices)
                    device.EnableSubscription(this, state.Active);
                if (state.Active) Update(0, 0);
            }
            return GetState();
        }

        public ItemResult[] AddItems(Item[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            ItemResult[] results = new ItemResult[items.Length];
            Dictionary<IDevice, List<int>> byDevice = new Dictionary<IDevice, List<int>>();
            List<SubscriptionItem> created = new List<SubscriptionItem>();
            for (int i = 0; i < items.Length; i++)
            {
                IDevice device = DeviceFor(items[i].ItemName);
                SubscriptionItem item = new SubscriptionItem(items[i], device);
                item.ServerHandle = DataSource != null ? DataSource.AssignHandle() : i + 1;
                created.Add(item);
                if (!byDevice.ContainsKey(device)) byDevice[device] = new List<int>();
                byDevice[device].Add(i);
            }
            foreach (KeyValuePair<IDevice, List<int>> entry in byDevice)
            {
                List<ItemResult> deviceResults = entry.Key.AddItems(this, entry.Value.Select(i => created[i]).ToList());
                for (int r = 0; r < entry.Value.Count; r++)
                {
                    int i = entry.Value[r];
                    ItemResult result = new ItemResult(created[i]);
                    result.ResultID = (deviceResults != null && r < deviceResults.Count) ? deviceResults[r].ResultID : ResultID.E_FAIL;
                    result.DiagnosticInfo = (deviceResults != null && r < deviceResults.Count) ? deviceResults[r].DiagnosticInfo : null;
                    result.ClientHandle = items[i].ClientHandle;
                    result.ServerHandle = created[i].ServerHandle;
                    if (result.ResultID.Succeeded())
                        lock (m_lock) m_items[(int)created[i].ServerHandle] = created[i];
                    results[i] = result;
                }
            }
            return results;
        }

        public ItemResult[] ModifyItems(int masks, Item[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            List<ItemResult> results = new List<ItemResult>();
            List<SubscriptionItem> enable = new List<SubscriptionItem>(), disable = new List<SubscriptionItem>();
            lock (m_lock)
            {
                foreach (Item item in items)
                {
                    SubscriptionItem existing;
                    if (!(item.ServerHandle is int) || !m_items.TryGetValue((int)item.ServerHandle, out existing))
                    {
                        results.Add(new ItemResult(item, ResultID.Da.E_INVALIDHANDLE));
                        continue;
                    }
                    if ((masks & (int)StateMask.ClientHandle) != 0) existing.ClientHandle = item.ClientHandle;
                    if ((masks & (int)StateMask.ReqType) != 0) existing.ReqType = item.ReqType;
                    if ((masks & (int)StateMask.Deadband) != 0) { existing.Deadband = item.Deadband; existing.DeadbandSpecified = item.DeadbandSpecified; }
                    if ((masks & (int)StateMask.Active) != 0 && item.ActiveSpecified && existing.Active != item.Active)
                    {
                        existing.Active = item.Active;
                        existing.LastValue = null;
                        (item.Active ? enable : disable).Add(existing);
                    }
                    ItemResult result = new ItemResult(existing);
                    result.ClientHandle = existing.ClientHandle;
                    result.ServerHandle = existing.ServerHandle;
                    results.Add(result);
                }
            }
            if (DataSource != null)
            {
                if (enable.Count > 0) DataSource.EnableItems(this, enable.Where(i => i.Device == DataSource).ToList(), true);
                if (disable.Count > 0) DataSource.EnableItems(this, disable.Where(i => i.Device == DataSource).ToList(), false);
            }
            return results.ToArray();
        }

        public IdentifiedResult[] RemoveItems(ItemIdentifier[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            List<IdentifiedResult> results = new List<IdentifiedResult>();
            List<SubscriptionItem> removed = new List<SubscriptionItem>();
            lock (m_lock)
            {
                foreach (ItemIdentifier item in items)
                {
                    SubscriptionItem existing;
                    if (!(item.ServerHandle is int) || !m_items.TryGetValue((int)item.ServerHandle, out existing))
                    {
                        results.Add(new IdentifiedResult(item, ResultID.Da.E_INVALIDHANDLE));
                        continue;
                    }
                    m_items.Remove((int)item.ServerHandle);
                    removed.Add(existing);
                    results.Add(new IdentifiedResult(existing, ResultID.S_OK));
                }
            }
            List<SubscriptionItem> fromDataSource = removed.Where(i => i.Device is DataSourceDevice).ToList();
            if (fromDataSource.Count > 0)
                DataSource.RemoveItems(this, fromDataSource);
            return results.ToArray();
        }

        /// <summary>Reads the subscription's items: from the device when MaxAge is 0, otherwise the cached values.</summary>
        public ItemValueResult[] Read(Item[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            List<ItemValueResult> results = new List<ItemValueResult>();
            foreach (Item item in items)
            {
                SubscriptionItem existing;
                lock (m_lock)
                    existing = (item.ServerHandle is int) && m_items.TryGetValue((int)item.ServerHandle, out SubscriptionItem found) ? found : null;
                if (existing == null)
                {
                    results.Add(new ItemValueResult(item, ResultID.Da.E_INVALIDHANDLE));
                    continue;
                }
                ItemValueResult result = (item.MaxAgeSpecified && item.MaxAge == 0 && existing.Device is DataSourceDevice)
                    ? ((DataSourceDevice)existing.Device).DeviceRead(new List<SubscriptionItem>() { existing }).FirstOrDefault()
                    : existing.Device.Read(existing.ServerHandle, existing.ItemID, Property.VALUE);
                result = result ?? new ItemValueResult(existing, ResultID.E_FAIL);
                result.ItemName = existing.ItemName;
                result.ItemPath = existing.ItemPath;
                result.ClientHandle = existing.ClientHandle;
                result.ServerHandle = existing.ServerHandle;
                results.Add(result);
            }
            return results.ToArray();
        }

        public IdentifiedResult[] Write(ItemValue[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            IdentifiedResult[] results = new IdentifiedResult[items.Length];
            Dictionary<IDevice, List<int>> byDevice = new Dictionary<IDevice, List<int>>();
            for (int i = 0; i < items.Length; i++)
            {
                SubscriptionItem existing;
                lock (m_lock)
                    existing = (items[i].ServerHandle is int) && m_items.TryGetValue((int)items[i].ServerHandle, out SubscriptionItem found) ? found : null;
                if (existing == null)
                {
                    results[i] = new IdentifiedResult(items[i], ResultID.Da.E_INVALIDHANDLE);
                    continue;
                }
                items[i].ItemName = existing.ItemID;
                items[i].ClientHandle = existing.ClientHandle;
                if (!byDevice.ContainsKey(existing.Device)) byDevice[existing.Device] = new List<int>();
                byDevice[existing.Device].Add(i);
            }
            foreach (KeyValuePair<IDevice, List<int>> entry in byDevice)
            {
                List<IdentifiedResult> deviceResults = entry.Key.Write(this, entry.Value.Select(i => items[i]).ToList(), Property.VALUE);
                for (int r = 0; r < entry.Value.Count; r++)
                    results[entry.Value[r]] = (deviceResults != null && r < deviceResults.Count) ? deviceResults[r] : new IdentifiedResult(items[entry.Value[r]], ResultID.E_FAIL);
            }
            return results;
        }

        public IdentifiedResult[] Read(Item[] items, object requestHandle, ReadCompleteEventHandler callback, out IRequest request)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            Request req = new Request(m_server, requestHandle);
            request = req;
            ThreadPool.QueueUserWorkItem(o => callback(requestHandle, Read(items)));
            return items.Select(i => new IdentifiedResult(i, ResultID.S_OK)).ToArray();
        }

        public IdentifiedResult[] Write(ItemValue[] items, object requestHandle, WriteCompleteEventHandler callback, out IRequest request)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            request = new Request(m_server, requestHandle);
            ThreadPool.QueueUserWorkItem(o => callback(requestHandle, Write(items)));
            return items.Select(i => new IdentifiedResult(i, ResultID.S_OK)).ToArray();
        }

        /// <summary>Requests run at once on the thread pool, so nothing is left to cancel; the callback confirms it.</summary>
        public void Cancel(IRequest request, CancelCompleteEventHandler callback)
        {
            callback?.Invoke(request?.Handle);
        }

        public void Refresh() { Update(0, 0); }

        public void Refresh(object requestHandle, out IRequest request)
        {
            request = new Request(m_server, requestHandle);
            Send(Collect(true), requestHandle);
        }

        public void SetEnabled(bool enabled)
        {
            lock (m_lock) m_enabled = enabled;
            foreach (IDevice device in m_devices)
                device.EnableSubscription(this, enabled);
        }

        public bool GetEnabled() { lock (m_lock) return m_enabled; }

        /// <summary>
        /// Sends the changed values once the update rate has passed since the last update. Ticks of 0 force the
        /// current value of every active item to be sent. A keep-alive callback with no values is sent when
        /// nothing was sent for the keep-alive time.
        /// </summary>
        public void Update(long ticks, int updateRate)
        {
            lock (m_lock)
            {
                if (m_disposed || !m_state.Active || !m_enabled) return;
                if (ticks != 0 && ticks - m_lastUpdate < TimeSpan.TicksPerMillisecond * Math.Max(m_state.UpdateRate, updateRate))
                    return;
                m_lastUpdate = ticks != 0 ? ticks : DateTime.Now.Ticks;
            }
            List<ItemValueResult> changed = Collect(ticks == 0);
            if (changed.Count == 0 && m_state.KeepAlive > 0 && DateTime.Now.Ticks - m_lastCallback >= TimeSpan.TicksPerMillisecond * m_state.KeepAlive)
            {
                DataChanged?.Invoke(m_state.ClientHandle, null, new ItemValueResult[0]);
                m_lastCallback = DateTime.Now.Ticks;
                return;
            }
            Send(changed, null);
        }

        private List<ItemValueResult> Collect(bool all)
        {
            SubscriptionItem[] items;
            lock (m_lock) items = m_items.Values.Where(i => i.Active).ToArray();
            List<ItemValueResult> changed = new List<ItemValueResult>();
            foreach (SubscriptionItem item in items)
            {
                ItemValueResult value = item.Device.Read(item.ServerHandle, item.ItemID, Property.VALUE);
                if (value == null) continue;
                ItemValueResult last = item.LastValue;
                bool differs = last == null || !Equals(last.Value, value.Value) || last.Quality != value.Quality || last.ResultID != value.ResultID;
                if (!all && !differs) continue;
                item.LastValue = value;
                ItemValueResult sent = new ItemValueResult(value);
                sent.ItemName = item.ItemName;
                sent.ItemPath = item.ItemPath;
                sent.ClientHandle = item.ClientHandle;
                sent.ServerHandle = item.ServerHandle;
                changed.Add(sent);
            }
            return changed;
        }

        private void Send(List<ItemValueResult> values, object requestHandle)
        {
            if (values.Count == 0 && requestHandle == null) return;
            m_lastCallback = DateTime.Now.Ticks;
            DataChanged?.Invoke(m_state.ClientHandle, requestHandle, values.ToArray());
        }

        public void Dispose()
        {
            lock (m_lock) m_disposed = true;
            m_cache.DeactivateSubscription(this);
        }
    }
}
