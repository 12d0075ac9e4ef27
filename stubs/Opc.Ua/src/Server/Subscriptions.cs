// Stands in for the OPC UA .NET stack: the server's subscriptions. Each subscription gathers its monitored items'
// queued values and events at its publishing interval into notification messages (or a keep-alive after
// KeepAliveCount empty intervals), which the session's Publish requests collect; the subscription and session
// services of StandardServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Server
{
    /// <summary>A subscription of a session on the server.</summary>
    internal sealed class ServerSubscription : IDisposable
    {
        private readonly SubscriptionManager m_manager;
        private readonly Dictionary<uint, IMonitoredItem> m_items = new Dictionary<uint, IMonitoredItem>();
        private readonly Timer m_timer;
        private uint m_sequenceNumber;
        private uint m_emptyIntervals;

        public ServerSubscription(SubscriptionManager manager, uint id, Session session)
        {
            m_manager = manager; Id = id; Session = session;
            m_timer = new Timer(_ => OnPublishingTimer());
        }
        public uint Id { get; }
        public Session Session { get; }
        public double PublishingInterval { get; private set; }
        public uint KeepAliveCount { get; private set; }
        public uint LifetimeCount { get; private set; }
        public uint MaxNotificationsPerPublish { get; private set; }
        public bool PublishingEnabled { get; set; }
        public byte Priority { get; private set; }

        public void Modify(double publishingInterval, uint lifetimeCount, uint keepAliveCount, uint maxNotificationsPerPublish, byte priority)
        {
            ServerConfiguration configuration = m_manager.Server.Configuration?.ServerConfiguration ?? new ServerConfiguration();
            lock (m_items)
            {
                PublishingInterval = Math.Min(Math.Max(publishingInterval, configuration.MinPublishingInterval), configuration.MaxPublishingInterval);
                KeepAliveCount = Math.Max(1u, keepAliveCount);
                LifetimeCount = Math.Max(Math.Max(lifetimeCount, 3 * KeepAliveCount), (uint)Math.Ceiling(configuration.MinSubscriptionLifetime / PublishingInterval));
                MaxNotificationsPerPublish = maxNotificationsPerPublish;
                Priority = priority;
            }
            m_timer.Change((int)PublishingInterval, (int)PublishingInterval);
        }

        public void Add(IMonitoredItem item) { lock (m_items) m_items[item.Id] = item; }
        public IMonitoredItem Find(uint id) { lock (m_items) return m_items.TryGetValue(id, out IMonitoredItem item) ? item : null; }
        public void Remove(uint id) { lock (m_items) m_items.Remove(id); }
        public IList<IMonitoredItem> Items { get { lock (m_items) return m_items.Values.ToList(); } }

        /// <summary>Takes the items' queued notifications into a message, or sends a keep-alive when it is due.</summary>
        private void OnPublishingTimer()
        {
            if (!m_manager.Server.IsRunning) return;
            if (m_manager.HasExpired(this)) { m_manager.Delete(this, new OperationContext(Session, DiagnosticsMasks.None)); return; }
            Queue<MonitoredItemNotification> values = new Queue<MonitoredItemNotification>();
            Queue<EventFieldList> events = new Queue<EventFieldList>();
            NotificationMessage message;
            lock (m_items)
            {
                if (PublishingEnabled)
                {
                    OperationContext context = new OperationContext(Session, DiagnosticsMasks.None);
                    foreach (MonitoredItem item in m_items.Values.OfType<MonitoredItem>().Where(i => i.IsReadyToPublish))
                    {
                        if (item.MonitoredItemType == MonitoredItemTypeMask.DataChange) item.Publish(context, values, new Queue<DiagnosticInfo>());
                        else item.Publish(context, events);
                    }
                }
                if (values.Count == 0 && events.Count == 0 && ++m_emptyIntervals < KeepAliveCount) return;
                m_emptyIntervals = 0;
                message = new NotificationMessage { PublishTime = DateTime.UtcNow };
                if (values.Count > 0) message.NotificationData.Add(new ExtensionObject(new DataChangeNotification { MonitoredItems = new MonitoredItemNotificationCollection(values) }));
                if (events.Count > 0) message.NotificationData.Add(new ExtensionObject(new EventNotificationList { Events = new EventFieldListCollection(events) }));
                // A keep-alive carries the sequence number of the next message and takes none itself.
                message.SequenceNumber = message.NotificationData.Count > 0 ? ++m_sequenceNumber : m_sequenceNumber + 1;
            }
            m_manager.Enqueue(this, message);
        }

        public void Dispose() { m_timer.Dispose(); }
    }

    /// <summary>Keeps the subscriptions of the server's sessions and the messages waiting for their Publish requests.</summary>
    internal sealed class SubscriptionManager
    {
        private readonly Dictionary<uint, ServerSubscription> m_subscriptions = new Dictionary<uint, ServerSubscription>();
        private readonly Dictionary<NodeId, Queue<KeyValuePair<uint, NotificationMessage>>> m_messages = new Dictionary<NodeId, Queue<KeyValuePair<uint, NotificationMessage>>>();
        private readonly Dictionary<NodeId, DateTime> m_lastPublish = new Dictionary<NodeId, DateTime>();
        private long m_lastId;

        public SubscriptionManager(IServerInternal server)
        {
            Server = server;
            server.SessionManager.SessionClosing += (session, reason) =>
            {
                foreach (ServerSubscription s in GetSubscriptions(session)) Delete(s, new OperationContext(session, DiagnosticsMasks.None));
                lock (m_messages) { m_messages.Remove(session.Id); m_lastPublish.Remove(session.Id); }
            };
        }
        public IServerInternal Server { get; }

        public ServerSubscription Create(Session session)
        {
            lock (m_subscriptions)
            {
                if (m_subscriptions.Count >= (Server.Configuration?.ServerConfiguration?.MaxSubscriptionCount ?? 100)) throw new ServiceResultException(StatusCodes.BadTooManySubscriptions);
                ServerSubscription subscription = new ServerSubscription(this, (uint)Interlocked.Increment(ref m_lastId), session);
                m_subscriptions[subscription.Id] = subscription;
                lock (Server.DiagnosticsLock) { Server.ServerDiagnostics.CurrentSubscriptionCount = (uint)m_subscriptions.Count; Server.ServerDiagnostics.CumulatedSubscriptionCount++; }
                lock (m_messages) m_lastPublish[session.Id] = DateTime.UtcNow;
                return subscription;
            }
        }
        /// <summary>The session's subscription with that id.</summary>
        public ServerSubscription Find(Session session, uint id)
        {
            lock (m_subscriptions)
                return m_subscriptions.TryGetValue(id, out ServerSubscription s) && s.Session == session ? s : throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid);
        }
        public IList<ServerSubscription> GetSubscriptions(Session session) { lock (m_subscriptions) return m_subscriptions.Values.Where(s => s.Session == session).ToList(); }

        /// <summary>Deletes the subscription's monitored items in the node managers and stops it.</summary>
        public void Delete(ServerSubscription subscription, OperationContext context)
        {
            lock (m_subscriptions)
            {
                if (!m_subscriptions.Remove(subscription.Id)) return;
                lock (Server.DiagnosticsLock) Server.ServerDiagnostics.CurrentSubscriptionCount = (uint)m_subscriptions.Count;
            }
            subscription.Dispose();
            IList<IMonitoredItem> items = subscription.Items;
            if (items.Count > 0) Server.NodeManager.DeleteMonitoredItems(context, subscription.Id, items, items.Select(i => (ServiceResult)null).ToList());
        }

        /// <summary>A subscription expires when its session sent no Publish request for its lifetime.</summary>
        public bool HasExpired(ServerSubscription subscription)
        {
            lock (m_messages)
                return m_lastPublish.TryGetValue(subscription.Session.Id, out DateTime last) && (DateTime.UtcNow - last).TotalMilliseconds > subscription.PublishingInterval * subscription.LifetimeCount;
        }

        public void Enqueue(ServerSubscription subscription, NotificationMessage message)
        {
            int max = Math.Max(1, Server.Configuration?.ServerConfiguration?.MaxMessageQueueSize ?? 100);
            lock (m_messages)
            {
                if (!m_messages.TryGetValue(subscription.Session.Id, out Queue<KeyValuePair<uint, NotificationMessage>> queue)) m_messages[subscription.Session.Id] = queue = new Queue<KeyValuePair<uint, NotificationMessage>>();
                queue.Enqueue(new KeyValuePair<uint, NotificationMessage>(subscription.Id, message));
                while (queue.Count > max) queue.Dequeue();
            }
        }

        /// <summary>The session's oldest waiting message, if any; tells whether more wait.</summary>
        public bool Dequeue(Session session, out uint subscriptionId, out NotificationMessage message)
        {
            lock (m_messages)
            {
                m_lastPublish[session.Id] = DateTime.UtcNow;
                subscriptionId = 0; message = null;
                if (!m_messages.TryGetValue(session.Id, out Queue<KeyValuePair<uint, NotificationMessage>> queue) || queue.Count == 0) return false;
                KeyValuePair<uint, NotificationMessage> next = queue.Dequeue();
                subscriptionId = next.Key; message = next.Value;
                return queue.Count > 0;
            }
        }
    }

    public partial class StandardServer
    {
        private SubscriptionManager m_subscriptionManager;
        private SubscriptionManager SubscriptionManager
        {
            get { lock (this) return m_subscriptionManager ?? (m_subscriptionManager = new SubscriptionManager(CurrentInstance)); }
        }

        public virtual ResponseHeader CreateSubscription(RequestHeader requestHeader, double requestedPublishingInterval, uint requestedLifetimeCount, uint requestedMaxKeepAliveCount, uint maxNotificationsPerPublish, bool publishingEnabled, byte priority, out uint subscriptionId, out double revisedPublishingInterval, out uint revisedLifetimeCount, out uint revisedMaxKeepAliveCount)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.CreateSubscription);
            ServerSubscription subscription = SubscriptionManager.Create(context.Session);
            subscription.PublishingEnabled = publishingEnabled;
            subscription.Modify(requestedPublishingInterval, requestedLifetimeCount, requestedMaxKeepAliveCount, maxNotificationsPerPublish, priority);
            subscriptionId = subscription.Id; revisedPublishingInterval = subscription.PublishingInterval; revisedLifetimeCount = subscription.LifetimeCount; revisedMaxKeepAliveCount = subscription.KeepAliveCount;
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader ModifySubscription(RequestHeader requestHeader, uint subscriptionId, double requestedPublishingInterval, uint requestedLifetimeCount, uint requestedMaxKeepAliveCount, uint maxNotificationsPerPublish, byte priority, out double revisedPublishingInterval, out uint revisedLifetimeCount, out uint revisedMaxKeepAliveCount)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.ModifySubscription);
            ServerSubscription subscription = SubscriptionManager.Find(context.Session, subscriptionId);
            subscription.Modify(requestedPublishingInterval, requestedLifetimeCount, requestedMaxKeepAliveCount, maxNotificationsPerPublish, priority);
            revisedPublishingInterval = subscription.PublishingInterval; revisedLifetimeCount = subscription.LifetimeCount; revisedMaxKeepAliveCount = subscription.KeepAliveCount;
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader SetPublishingMode(RequestHeader requestHeader, bool publishingEnabled, UInt32Collection subscriptionIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.SetPublishingMode);
            results = new StatusCodeCollection();
            foreach (uint id in subscriptionIds)
            {
                try { SubscriptionManager.Find(context.Session, id).PublishingEnabled = publishingEnabled; results.Add(StatusCodes.Good); }
                catch (ServiceResultException e) { results.Add(e.StatusCode); }
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader DeleteSubscriptions(RequestHeader requestHeader, UInt32Collection subscriptionIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.DeleteSubscriptions);
            results = new StatusCodeCollection();
            foreach (uint id in subscriptionIds)
            {
                try
                {
                    SubscriptionManager.Delete(SubscriptionManager.Find(context.Session, id), context);
                    results.Add(StatusCodes.Good);
                }
                catch (ServiceResultException e) { results.Add(e.StatusCode); }
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader CreateMonitoredItems(RequestHeader requestHeader, uint subscriptionId, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequestCollection itemsToCreate, out MonitoredItemCreateResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.CreateMonitoredItems);
            ServerSubscription subscription = SubscriptionManager.Find(context.Session, subscriptionId);
            List<ServiceResult> errors = itemsToCreate.Select(i => (ServiceResult)null).ToList();
            List<MonitoringFilterResult> filterResults = itemsToCreate.Select(i => (MonitoringFilterResult)null).ToList();
            List<IMonitoredItem> items = itemsToCreate.Select(i => (IMonitoredItem)null).ToList();
            CurrentInstance.NodeManager.CreateMonitoredItems(context, subscriptionId, subscription.PublishingInterval, timestampsToReturn, itemsToCreate, errors, filterResults, items);
            results = new MonitoredItemCreateResultCollection();
            for (int i = 0; i < itemsToCreate.Count; i++)
            {
                if (items[i] == null || ServiceResult.IsBad(errors[i])) { results.Add(new MonitoredItemCreateResult { StatusCode = errors[i]?.StatusCode ?? StatusCodes.BadNodeIdUnknown }); continue; }
                items[i].GetCreateResult(out MonitoredItemCreateResult result);
                if (filterResults[i] != null) result.FilterResult = new ExtensionObject(filterResults[i]);
                subscription.Add(items[i]);
                results.Add(result);
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader ModifyMonitoredItems(RequestHeader requestHeader, uint subscriptionId, TimestampsToReturn timestampsToReturn, MonitoredItemModifyRequestCollection itemsToModify, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.ModifyMonitoredItems);
            ServerSubscription subscription = SubscriptionManager.Find(context.Session, subscriptionId);
            List<IMonitoredItem> items = itemsToModify.Select(r => subscription.Find(r.MonitoredItemId)).ToList();
            List<ServiceResult> errors = items.Select(i => i == null ? new ServiceResult(StatusCodes.BadMonitoredItemIdInvalid) : null).ToList();
            List<MonitoringFilterResult> filterResults = items.Select(i => (MonitoringFilterResult)null).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                itemsToModify[i].Processed = items[i] == null;
                // Items of no node manager (the Server object's events) change here.
                if (items[i] is MonitoredItem own && own.NodeManager == null)
                {
                    MonitoringParameters p = itemsToModify[i].RequestedParameters;
                    MonitoringFilter filter = p.Filter?.Body as MonitoringFilter;
                    errors[i] = own.Modify(context.DiagnosticsMask, timestampsToReturn, p.ClientHandle, filter, filter, null, p.SamplingInterval < 0 ? own.SamplingInterval : p.SamplingInterval, p.QueueSize, p.DiscardOldest);
                    itemsToModify[i].Processed = true;
                }
            }
            foreach (INodeManager manager in CurrentInstance.NodeManager.NodeManagers) manager.ModifyMonitoredItems(context, timestampsToReturn, items, itemsToModify, errors, filterResults);
            results = new StatusCodeCollection(errors.Select(e => e?.StatusCode ?? StatusCodes.Good));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader DeleteMonitoredItems(RequestHeader requestHeader, uint subscriptionId, UInt32Collection monitoredItemIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.DeleteMonitoredItems);
            ServerSubscription subscription = SubscriptionManager.Find(context.Session, subscriptionId);
            results = new StatusCodeCollection(monitoredItemIds.Select(id => (StatusCode)StatusCodes.BadMonitoredItemIdInvalid));
            List<int> known = Enumerable.Range(0, monitoredItemIds.Count).Where(i => subscription.Find(monitoredItemIds[i]) != null).ToList();
            List<IMonitoredItem> items = known.Select(i => subscription.Find(monitoredItemIds[i])).ToList();
            List<ServiceResult> errors = items.Select(i => (ServiceResult)null).ToList();
            if (items.Count > 0) CurrentInstance.NodeManager.DeleteMonitoredItems(context, subscriptionId, items, errors);
            for (int k = 0; k < known.Count; k++)
            {
                subscription.Remove(items[k].Id);
                results[known[k]] = errors[k]?.StatusCode ?? StatusCodes.Good;
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        public virtual ResponseHeader SetMonitoringMode(RequestHeader requestHeader, uint subscriptionId, MonitoringMode monitoringMode, UInt32Collection monitoredItemIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.SetMonitoringMode);
            ServerSubscription subscription = SubscriptionManager.Find(context.Session, subscriptionId);
            results = new StatusCodeCollection(monitoredItemIds.Select(id => (StatusCode)StatusCodes.BadMonitoredItemIdInvalid));
            List<int> known = Enumerable.Range(0, monitoredItemIds.Count).Where(i => subscription.Find(monitoredItemIds[i]) != null).ToList();
            List<IMonitoredItem> items = known.Select(i => subscription.Find(monitoredItemIds[i])).ToList();
            List<ServiceResult> errors = items.Select(i => (ServiceResult)null).ToList();
            if (items.Count > 0) CurrentInstance.NodeManager.SetMonitoringMode(context, monitoringMode, items, errors);
            for (int k = 0; k < known.Count; k++) results[known[k]] = errors[k]?.StatusCode ?? StatusCodes.Good;
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        /// <summary>Hands the session the oldest message its subscriptions produced (none if nothing waits).</summary>
        public virtual ResponseHeader Publish(RequestHeader requestHeader, out uint subscriptionId, out bool moreNotifications, out NotificationMessage notificationMessage)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.Publish);
            moreNotifications = SubscriptionManager.Dequeue(context.Session, out subscriptionId, out notificationMessage);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
    }
}
