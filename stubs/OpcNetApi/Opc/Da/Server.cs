// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc.Da: the Data Access server and subscription
// interfaces and the client-side Server and Subscription classes that pass each call on to the object the factory
// made for the URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Da
{
    /// <summary>A Data Access server.</summary>
    public interface IServer : Opc.IServer
    {
        int GetResultFilters();
        void SetResultFilters(int filters);
        ServerStatus GetStatus();
        ItemValueResult[] Read(Item[] items);
        IdentifiedResult[] Write(ItemValue[] values);
        ISubscription CreateSubscription(SubscriptionState state);
        void CancelSubscription(ISubscription subscription);
        BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position);
        BrowseElement[] BrowseNext(ref BrowsePosition position);
        ItemPropertyCollection[] GetProperties(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues);
    }

    /// <summary>A Data Access subscription (group) of a server.</summary>
    public interface ISubscription : IDisposable
    {
        event DataChangedEventHandler DataChanged;
        int GetResultFilters();
        void SetResultFilters(int filters);
        SubscriptionState GetState();
        SubscriptionState ModifyState(int masks, SubscriptionState state);
        ItemResult[] AddItems(Item[] items);
        ItemResult[] ModifyItems(int masks, Item[] items);
        IdentifiedResult[] RemoveItems(ItemIdentifier[] items);
        ItemValueResult[] Read(Item[] items);
        IdentifiedResult[] Write(ItemValue[] items);
        IdentifiedResult[] Read(Item[] items, object requestHandle, ReadCompleteEventHandler callback, out IRequest request);
        IdentifiedResult[] Write(ItemValue[] items, object requestHandle, WriteCompleteEventHandler callback, out IRequest request);
        void Cancel(IRequest request, CancelCompleteEventHandler callback);
        void Refresh();
        void Refresh(object requestHandle, out IRequest request);
        void SetEnabled(bool enabled);
        bool GetEnabled();
    }

    /// <summary>The subscriptions of a server.</summary>
    [Serializable]
    public class SubscriptionCollection : ICollection, IEnumerable<Subscription>
    {
        private readonly List<Subscription> m_list = new List<Subscription>();

        public Subscription this[int index] => m_list[index];
        public int Count => m_list.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public void CopyTo(Array array, int index) => ((ICollection)m_list).CopyTo(array, index);
        public IEnumerator<Subscription> GetEnumerator() => m_list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_list.GetEnumerator();
        internal void Add(Subscription s) => m_list.Add(s);
        internal void Remove(Subscription s) => m_list.Remove(s);
        public void Clear() => m_list.Clear();
        public Subscription[] ToArray() => m_list.ToArray();
    }

    /// <summary>A Data Access server reached by URL.</summary>
    [Serializable]
    public class Server : Opc.Server, IServer
    {
        private readonly SubscriptionCollection m_subscriptions = new SubscriptionCollection();
        private int m_filters = (int)ResultFilter.Minimal;

        public Server(IFactory factory, URL url) : base(factory, url) { }

        public SubscriptionCollection Subscriptions => m_subscriptions;
        public int Filters => m_filters;

        private IServer Da
        {
            get
            {
                if (m_server == null) throw new NotConnectedException();
                return (IServer)m_server;
            }
        }

        public override void Disconnect()
        {
            if (m_server == null) throw new NotConnectedException();
            foreach (Subscription s in m_subscriptions.ToArray())
            {
                try { Da.CancelSubscription(s.Inner); } catch { }
                s.Dispose();
            }
            m_subscriptions.Clear();
            base.Disconnect();
        }

        public override object Clone()
        {
            Server clone = (Server)base.Clone();
            return clone;
        }

        public int GetResultFilters() { m_filters = Da.GetResultFilters(); return m_filters; }
        public void SetResultFilters(int filters) { Da.SetResultFilters(filters); m_filters = filters; }
        public ServerStatus GetStatus()
        {
            ServerStatus status = Da.GetStatus();
            if (status != null && status.StatusInfo == null) status.StatusInfo = status.ServerState.ToString();
            return status;
        }
        public ItemValueResult[] Read(Item[] items) => Da.Read(items);
        public IdentifiedResult[] Write(ItemValue[] items) => Da.Write(items);

        public virtual ISubscription CreateSubscription(SubscriptionState state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));
            ISubscription inner = Da.CreateSubscription((SubscriptionState)state.Clone());
            inner.SetResultFilters(m_filters);
            Subscription subscription = new Subscription(this, inner);
            m_subscriptions.Add(subscription);
            return subscription;
        }

        public virtual void CancelSubscription(ISubscription subscription)
        {
            if (subscription == null) throw new ArgumentNullException(nameof(subscription));
            Subscription s = subscription as Subscription ?? m_subscriptions.FirstOrDefault(x => x.Inner == subscription);
            if (s == null) throw new ArgumentException("The subscription is not owned by this server.", nameof(subscription));
            m_subscriptions.Remove(s);
            Da.CancelSubscription(s.Inner);
            s.Dispose();
        }

        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position)
            => Da.Browse(itemID, filters, out position);

        public BrowseElement[] BrowseNext(ref BrowsePosition position) => Da.BrowseNext(ref position);

        public ItemPropertyCollection[] GetProperties(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues)
            => Da.GetProperties(itemIDs, propertyIDs, returnValues);
    }

    /// <summary>A subscription of a Data Access server, keeping its state and items on the client side.</summary>
    [Serializable]
    public class Subscription : ISubscription, ICloneable
    {
        private readonly List<Item> m_items = new List<Item>();
        private SubscriptionState m_state = new SubscriptionState();
        private bool m_enabled = true;

        public Subscription(Server server, ISubscription subscription)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            Inner = subscription ?? throw new ArgumentNullException(nameof(subscription));
            m_state = Inner.GetState() ?? m_state;
            Inner.DataChanged += OnDataChanged;
        }

        public event DataChangedEventHandler DataChanged;

        public Server Server { get; }
        internal ISubscription Inner { get; private set; }
        public string Name => m_state.Name;
        public object ClientHandle => m_state.ClientHandle;
        public object ServerHandle => m_state.ServerHandle;
        public bool Active => m_state.Active;
        public bool Enabled => m_enabled;
        public string Locale => m_state.Locale;
        public SubscriptionState State => (SubscriptionState)m_state.Clone();
        public Item[] Items => m_items.Select(i => (Item)i.Clone()).ToArray();

        private void OnDataChanged(object subscriptionHandle, object requestHandle, ItemValueResult[] values)
            => DataChanged?.Invoke(subscriptionHandle, requestHandle, values);

        public virtual void Dispose()
        {
            if (Inner != null)
            {
                Inner.DataChanged -= OnDataChanged;
                Inner.Dispose();
                Inner = null;
            }
        }

        public virtual object Clone() => MemberwiseClone();

        private ISubscription Live => Inner ?? throw new NotConnectedException();

        public int GetResultFilters() => Live.GetResultFilters();
        public void SetResultFilters(int filters) => Live.SetResultFilters(filters);

        public SubscriptionState GetState()
        {
            m_state = Live.GetState();
            return (SubscriptionState)m_state.Clone();
        }

        public SubscriptionState ModifyState(int masks, SubscriptionState state)
        {
            m_state = Live.ModifyState(masks, state);
            return (SubscriptionState)m_state.Clone();
        }

        public ItemResult[] AddItems(Item[] items)
        {
            ItemResult[] results = Live.AddItems(items);
            if (results != null)
                foreach (ItemResult r in results)
                    if (r.ResultID.Succeeded()) m_items.Add(new Item(r) { ClientHandle = r.ClientHandle, ServerHandle = r.ServerHandle });
            return results;
        }

        public ItemResult[] ModifyItems(int masks, Item[] items)
        {
            ItemResult[] results = Live.ModifyItems(masks, items);
            if (results != null)
                foreach (ItemResult r in results)
                {
                    if (!r.ResultID.Succeeded()) continue;
                    int i = m_items.FindIndex(x => Equals(x.ServerHandle, r.ServerHandle));
                    if (i >= 0) m_items[i] = new Item(r) { ClientHandle = r.ClientHandle, ServerHandle = r.ServerHandle };
                }
            return results;
        }

        public IdentifiedResult[] RemoveItems(ItemIdentifier[] items)
        {
            IdentifiedResult[] results = Live.RemoveItems(items);
            if (results != null)
                foreach (IdentifiedResult r in results)
                    if (r.ResultID.Succeeded()) m_items.RemoveAll(x => Equals(x.ServerHandle, r.ServerHandle));
            return results;
        }

        public ItemValueResult[] Read(Item[] items) => Live.Read(items);
        public IdentifiedResult[] Write(ItemValue[] items) => Live.Write(items);
        public IdentifiedResult[] Read(Item[] items, object requestHandle, ReadCompleteEventHandler callback, out IRequest request)
            => Live.Read(items, requestHandle, callback, out request);
        public IdentifiedResult[] Write(ItemValue[] items, object requestHandle, WriteCompleteEventHandler callback, out IRequest request)
            => Live.Write(items, requestHandle, callback, out request);
        public void Cancel(IRequest request, CancelCompleteEventHandler callback) => Live.Cancel(request, callback);
        public void Refresh() => Live.Refresh();
        public void Refresh(object requestHandle, out IRequest request) => Live.Refresh(requestHandle, out request);
        public void SetEnabled(bool enabled) { Live.SetEnabled(enabled); m_enabled = enabled; }
        public bool GetEnabled() { m_enabled = Live.GetEnabled(); return m_enabled; }
    }
}
