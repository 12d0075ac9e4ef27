// Stands in for the OPC UA .NET stack: client subscriptions and monitored items with their notification events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Client
{
    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);
    public delegate void PublishStateChangedEventHandler(object sender, EventArgs e);
    public delegate void SubscriptionStateChangedEventHandler(Subscription subscription, SubscriptionStateChangedEventArgs e);
    public delegate void FastDataChangeNotificationEventHandler(Subscription subscription, DataChangeNotification notification, IList<string> stringTable);
    public delegate void FastEventNotificationEventHandler(Subscription subscription, EventNotificationList notification, IList<string> stringTable);

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(IEncodeable notificationValue) { NotificationValue = notificationValue; }
        public IEncodeable NotificationValue { get; }
    }

    [Flags] public enum SubscriptionChangeMask { None = 0, Created = 1, Deleted = 2, Modified = 4, ItemsAdded = 8, ItemsRemoved = 16, ItemsCreated = 32, ItemsDeleted = 64, ItemsModified = 128, Transferred = 256 }

    public class SubscriptionStateChangedEventArgs : EventArgs
    {
        public SubscriptionStateChangedEventArgs(SubscriptionChangeMask status) { Status = status; }
        public SubscriptionChangeMask Status { get; }
    }

    public class MonitoredItemStatus
    {
        public bool Created => Id != 0;
        public uint Id { get; internal set; }
        public ServiceResult Error { get; internal set; }
        public MonitoringMode MonitoringMode { get; internal set; }
        public double SamplingInterval { get; internal set; }
        public uint QueueSize { get; internal set; }
        public MonitoringFilter Filter { get; internal set; }
    }

    /// <summary>An item that a client monitors in a subscription.</summary>
    public class MonitoredItem
    {
        private static long s_handles;
        private readonly object m_cacheLock = new object();
        private readonly Queue<IEncodeable> m_cache = new Queue<IEncodeable>();
        private IEncodeable m_lastNotification;

        public MonitoredItem() { ClientHandle = (uint)System.Threading.Interlocked.Increment(ref s_handles); }
        public MonitoredItem(uint clientHandle) { ClientHandle = clientHandle; }
        public MonitoredItem(MonitoredItem template) : this(template, false) { }
        public MonitoredItem(MonitoredItem template, bool copyEventHandlers) : this()
        {
            if (template == null) return;
            DisplayName = template.DisplayName; StartNodeId = template.StartNodeId; RelativePath = template.RelativePath;
            NodeClass = template.NodeClass; AttributeId = template.AttributeId; IndexRange = template.IndexRange; Encoding = template.Encoding;
            MonitoringMode = template.MonitoringMode; SamplingInterval = template.SamplingInterval; Filter = template.Filter;
            QueueSize = template.QueueSize; DiscardOldest = template.DiscardOldest; Handle = template.Handle;
            if (copyEventHandlers) Notification = template.Notification;
        }

        public string DisplayName { get; set; }
        public NodeId StartNodeId { get; set; } = NodeId.Null;
        public string RelativePath { get; set; }
        public NodeClass NodeClass { get; set; } = NodeClass.Variable;
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public QualifiedName Encoding { get; set; }
        public MonitoringMode MonitoringMode { get; set; } = MonitoringMode.Reporting;
        public int SamplingInterval { get; set; } = -1;
        public MonitoringFilter Filter { get; set; }
        public uint QueueSize { get; set; }
        public bool DiscardOldest { get; set; } = true;
        public uint ClientHandle { get; }
        public object Handle { get; set; }
        public Subscription Subscription { get; internal set; }
        public NodeId ResolvedNodeId => StartNodeId;
        public bool Created => Status.Created;
        public MonitoredItemStatus Status { get; } = new MonitoredItemStatus();
        public IEncodeable LastValue { get { lock (m_cacheLock) return m_lastNotification; } }
        public int CacheQueueSize { get; set; } = 1;

        public event MonitoredItemNotificationEventHandler Notification;

        /// <summary>Stores a notification for this item and raises the Notification event.</summary>
        public void SaveValueInCache(IEncodeable newValue)
        {
            lock (m_cacheLock)
            {
                m_lastNotification = newValue;
                m_cache.Enqueue(newValue);
                while (m_cache.Count > Math.Max(1, CacheQueueSize)) m_cache.Dequeue();
            }
            Notification?.Invoke(this, new MonitoredItemNotificationEventArgs(newValue));
        }
        public IList<DataValue> DequeueValues()
        {
            lock (m_cacheLock)
            {
                List<DataValue> values = m_cache.OfType<MonitoredItemNotification>().Select(n => n.Value).ToList();
                m_cache.Clear();
                return values;
            }
        }
        public IList<EventFieldList> DequeueEvents()
        {
            lock (m_cacheLock)
            {
                List<EventFieldList> values = m_cache.OfType<EventFieldList>().ToList();
                m_cache.Clear();
                return values;
            }
        }
        public static IList<DataValue> GetValues(MonitoredItem item) => item.DequeueValues();
        public ServiceResult GetServiceResult(IEncodeable notification) => notification is MonitoredItemNotification m ? new ServiceResult(m.Value.StatusCode) : ServiceResult.Good;
        public override string ToString() => DisplayName ?? StartNodeId?.ToString();
    }

    /// <summary>A subscription of a client session with its monitored items.</summary>
    public class Subscription : IDisposable
    {
        private readonly object m_lock = new object();
        private readonly List<MonitoredItem> m_items = new List<MonitoredItem>();
        private readonly List<MonitoredItem> m_deletedItems = new List<MonitoredItem>();

        public Subscription() { }
        public Subscription(Subscription template) : this(template, false) { }
        public Subscription(Subscription template, bool copyEventHandlers)
        {
            if (template == null) return;
            DisplayName = template.DisplayName; PublishingInterval = template.PublishingInterval; KeepAliveCount = template.KeepAliveCount;
            LifetimeCount = template.LifetimeCount; MaxNotificationsPerPublish = template.MaxNotificationsPerPublish; PublishingEnabled = template.PublishingEnabled;
            Priority = template.Priority; TimestampsToReturn = template.TimestampsToReturn; Handle = template.Handle;
            foreach (MonitoredItem item in template.MonitoredItems) AddItem(new MonitoredItem(item, copyEventHandlers));
            if (copyEventHandlers)
            {
                StateChanged = template.StateChanged; PublishStatusChanged = template.PublishStatusChanged;
                FastDataChangeCallback = template.FastDataChangeCallback; FastEventCallback = template.FastEventCallback;
            }
        }

        public string DisplayName { get; set; } = "Subscription";
        public int PublishingInterval { get; set; }
        public uint KeepAliveCount { get; set; } = 10;
        public uint LifetimeCount { get; set; } = 1000;
        public uint MaxNotificationsPerPublish { get; set; }
        public bool PublishingEnabled { get; set; } = true;
        public byte Priority { get; set; }
        public TimestampsToReturn TimestampsToReturn { get; set; } = TimestampsToReturn.Both;
        public int MaxMessageCount { get; set; } = 10;
        public object Handle { get; set; }
        public Session Session { get; internal set; }
        public uint Id { get; private set; }
        public bool Created => Id != 0;
        public double CurrentPublishingInterval { get; private set; }
        public uint CurrentKeepAliveCount { get; private set; }
        public uint CurrentLifetimeCount { get; private set; }
        public bool CurrentPublishingEnabled { get; private set; }
        public bool PublishingStopped => !Created || !CurrentPublishingEnabled;
        public DateTime LastNotificationTime { get; private set; }
        public uint MonitoredItemCount { get { lock (m_lock) return (uint)m_items.Count; } }
        public IEnumerable<MonitoredItem> MonitoredItems { get { lock (m_lock) return m_items.ToArray(); } }
        public bool DisableMonitoredItemCache { get; set; }

        public FastDataChangeNotificationEventHandler FastDataChangeCallback { get; set; }
        public FastEventNotificationEventHandler FastEventCallback { get; set; }
        public event SubscriptionStateChangedEventHandler StateChanged;
        public event PublishStateChangedEventHandler PublishStatusChanged;

        public void AddItem(MonitoredItem monitoredItem)
        {
            lock (m_lock) { if (m_items.Contains(monitoredItem)) return; m_items.Add(monitoredItem); monitoredItem.Subscription = this; }
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.ItemsAdded));
        }
        public void AddItems(IEnumerable<MonitoredItem> monitoredItems) { foreach (MonitoredItem m in monitoredItems) AddItem(m); }
        public void RemoveItem(MonitoredItem monitoredItem)
        {
            lock (m_lock) { if (!m_items.Remove(monitoredItem)) return; monitoredItem.Subscription = null; if (monitoredItem.Created) m_deletedItems.Add(monitoredItem); }
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.ItemsRemoved));
        }
        public void RemoveItems(IEnumerable<MonitoredItem> monitoredItems) { foreach (MonitoredItem m in monitoredItems.ToList()) RemoveItem(m); }
        public MonitoredItem FindItemByClientHandle(uint clientHandle) { lock (m_lock) return m_items.FirstOrDefault(m => m.ClientHandle == clientHandle); }

        private Session RequireSession()
        {
            if (Session == null) throw new ServiceResultException(StatusCodes.BadNoSubscription, "Subscription has not been added to a session.");
            return Session;
        }

        /// <summary>Creates the subscription on the server, then its items.</summary>
        public void Create()
        {
            Session session = RequireSession();
            object[] r = session.Invoke("CreateSubscription", (double)PublishingInterval, LifetimeCount, KeepAliveCount, MaxNotificationsPerPublish, PublishingEnabled, Priority);
            Id = (uint)r[1];
            CurrentPublishingInterval = (double)r[2]; CurrentLifetimeCount = (uint)r[3]; CurrentKeepAliveCount = (uint)r[4]; CurrentPublishingEnabled = PublishingEnabled;
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.Created));
            CreateItems();
        }
        /// <summary>Forgets the server's ids, for a session that creates the subscription again.</summary>
        internal void Reset()
        {
            Id = 0;
            lock (m_lock) { foreach (MonitoredItem m in m_items) m.Status.Id = 0; m_deletedItems.Clear(); }
        }
        public void Delete(bool silent)
        {
            if (!Created) return;
            try { RequireSession().Invoke("DeleteSubscriptions", new UInt32Collection { Id }); }
            catch (ServiceResultException) when (silent) { }
            finally
            {
                Id = 0; CurrentPublishingEnabled = false;
                lock (m_lock) { foreach (MonitoredItem m in m_items) m.Status.Id = 0; m_deletedItems.Clear(); }
                StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.Deleted));
            }
        }
        public void Modify()
        {
            object[] r = RequireSession().Invoke("ModifySubscription", Id, (double)PublishingInterval, LifetimeCount, KeepAliveCount, MaxNotificationsPerPublish, Priority);
            CurrentPublishingInterval = (double)r[1]; CurrentLifetimeCount = (uint)r[2]; CurrentKeepAliveCount = (uint)r[3];
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.Modified));
        }
        public void SetPublishingMode(bool enabled)
        {
            object[] r = RequireSession().Invoke("SetPublishingMode", enabled, new UInt32Collection { Id });
            StatusCode result = ((StatusCodeCollection)r[1])[0];
            if (StatusCode.IsBad(result)) throw new ServiceResultException(result);
            PublishingEnabled = CurrentPublishingEnabled = enabled;
        }
        /// <summary>Creates on the server the items added since; each item's status tells its id or error.</summary>
        public IList<MonitoredItem> CreateItems()
        {
            List<MonitoredItem> toCreate;
            lock (m_lock) toCreate = m_items.Where(m => !m.Created).ToList();
            if (toCreate.Count == 0 || !Created) return toCreate;
            MonitoredItemCreateRequestCollection requests = new MonitoredItemCreateRequestCollection(toCreate.Select(m => new MonitoredItemCreateRequest
            {
                ItemToMonitor = new ReadValueId { NodeId = m.StartNodeId, AttributeId = m.AttributeId, IndexRange = m.IndexRange, DataEncoding = m.Encoding ?? QualifiedName.Null },
                MonitoringMode = m.MonitoringMode,
                RequestedParameters = new MonitoringParameters { ClientHandle = m.ClientHandle, SamplingInterval = m.SamplingInterval, Filter = m.Filter == null ? ExtensionObject.Null : new ExtensionObject(m.Filter), QueueSize = m.QueueSize, DiscardOldest = m.DiscardOldest },
            }));
            object[] r = RequireSession().Invoke("CreateMonitoredItems", Id, TimestampsToReturn, requests);
            MonitoredItemCreateResultCollection results = (MonitoredItemCreateResultCollection)r[1];
            for (int i = 0; i < toCreate.Count; i++)
            {
                MonitoredItemStatus status = toCreate[i].Status;
                status.Error = StatusCode.IsBad(results[i].StatusCode) ? new ServiceResult(results[i].StatusCode) : null;
                status.Id = status.Error == null ? results[i].MonitoredItemId : 0;
                status.SamplingInterval = results[i].RevisedSamplingInterval; status.QueueSize = results[i].RevisedQueueSize;
                status.MonitoringMode = toCreate[i].MonitoringMode; status.Filter = toCreate[i].Filter;
            }
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.ItemsCreated));
            return toCreate;
        }
        /// <summary>Sends the created items' current settings to the server.</summary>
        public IList<MonitoredItem> ModifyItems()
        {
            List<MonitoredItem> toModify = MonitoredItems.Where(m => m.Created).ToList();
            if (toModify.Count == 0) return toModify;
            MonitoredItemModifyRequestCollection requests = new MonitoredItemModifyRequestCollection(toModify.Select(m => new MonitoredItemModifyRequest
            {
                MonitoredItemId = m.Status.Id,
                RequestedParameters = new MonitoringParameters { ClientHandle = m.ClientHandle, SamplingInterval = m.SamplingInterval, Filter = m.Filter == null ? ExtensionObject.Null : new ExtensionObject(m.Filter), QueueSize = m.QueueSize, DiscardOldest = m.DiscardOldest },
            }));
            StatusCodeCollection results = (StatusCodeCollection)RequireSession().Invoke("ModifyMonitoredItems", Id, TimestampsToReturn, requests)[1];
            for (int i = 0; i < toModify.Count; i++)
            {
                toModify[i].Status.Error = StatusCode.IsBad(results[i]) ? new ServiceResult(results[i]) : null;
                if (toModify[i].Status.Error == null) { toModify[i].Status.SamplingInterval = toModify[i].SamplingInterval; toModify[i].Status.QueueSize = toModify[i].QueueSize; toModify[i].Status.Filter = toModify[i].Filter; }
            }
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.ItemsModified));
            return toModify;
        }
        /// <summary>Deletes on the server the items removed since.</summary>
        public IList<MonitoredItem> DeleteItems()
        {
            List<MonitoredItem> deleted;
            lock (m_lock) { deleted = m_deletedItems.ToList(); m_deletedItems.Clear(); }
            if (deleted.Count == 0 || !Created) return deleted;
            RequireSession().Invoke("DeleteMonitoredItems", Id, new UInt32Collection(deleted.Select(m => m.Status.Id)));
            foreach (MonitoredItem m in deleted) m.Status.Id = 0;
            StateChanged?.Invoke(this, new SubscriptionStateChangedEventArgs(SubscriptionChangeMask.ItemsDeleted));
            return deleted;
        }
        public List<ServiceResult> SetMonitoringMode(MonitoringMode monitoringMode, IList<MonitoredItem> monitoredItems)
        {
            StatusCodeCollection results = (StatusCodeCollection)RequireSession().Invoke("SetMonitoringMode", Id, monitoringMode, new UInt32Collection(monitoredItems.Select(m => m.Status.Id)))[1];
            List<ServiceResult> errors = new List<ServiceResult>();
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                bool good = !StatusCode.IsBad(results[i]);
                if (good) { monitoredItems[i].MonitoringMode = monitoringMode; monitoredItems[i].Status.MonitoringMode = monitoringMode; }
                errors.Add(good ? ServiceResult.Good : new ServiceResult(results[i]));
            }
            return errors;
        }
        public void ApplyChanges() { DeleteItems(); ModifyItems(); CreateItems(); }
        public void ConditionRefresh()
        {
            Session session = RequireSession();
            session.Call(ObjectTypeIds.ConditionType, MethodIds.ConditionType_ConditionRefresh, Id);
        }

        /// <summary>Hands a notification message from the server to the items and the session.</summary>
        internal void SaveMessage(NotificationMessage message)
        {
            LastNotificationTime = DateTime.UtcNow;
            foreach (ExtensionObject body in message.NotificationData)
            {
                if (body.Body is DataChangeNotification dcn)
                {
                    FastDataChangeCallback?.Invoke(this, dcn, null);
                    foreach (MonitoredItemNotification n in dcn.MonitoredItems) FindItemByClientHandle(n.ClientHandle)?.SaveValueInCache(n);
                }
                else if (body.Body is EventNotificationList enl)
                {
                    FastEventCallback?.Invoke(this, enl, null);
                    foreach (EventFieldList e in enl.Events) FindItemByClientHandle(e.ClientHandle)?.SaveValueInCache(e);
                }
            }
            Session?.RaiseNotification(this, message);
        }

        public void Dispose() { }
    }
}
