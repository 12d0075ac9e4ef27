// Stands in for the OPC UA .NET stack: the contexts of server operations (OperationContext, ServerSystemContext),
// node handles, browse continuation points and the server's monitored items with their queues.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Server
{
    public enum RequestType
    {
        Unknown, FindServers, GetEndpoints, CreateSession, ActivateSession, CloseSession, Cancel, Read, HistoryRead, Write, HistoryUpdate,
        Call, CreateMonitoredItems, ModifyMonitoredItems, SetMonitoringMode, SetTriggering, DeleteMonitoredItems, CreateSubscription,
        ModifySubscription, SetPublishingMode, Publish, Republish, TransferSubscriptions, DeleteSubscriptions, AddNodes, AddReferences,
        DeleteNodes, DeleteReferences, Browse, BrowseNext, TranslateBrowsePathsToNodeIds, QueryFirst, QueryNext, RegisterNodes, UnregisterNodes
    }

    public class SecureChannelContext
    {
        public SecureChannelContext(string secureChannelId, EndpointDescription endpointDescription) { SecureChannelId = secureChannelId; EndpointDescription = endpointDescription; }
        public string SecureChannelId { get; }
        public EndpointDescription EndpointDescription { get; }
    }

    /// <summary>The session, identity and request of one service call.</summary>
    public class OperationContext
    {
        private static long s_requestIds;
        public OperationContext(RequestHeader requestHeader, RequestType requestType, Session session)
        {
            RequestType = requestType; Session = session; RequestId = (uint)Interlocked.Increment(ref s_requestIds);
            DiagnosticsMask = (DiagnosticsMasks)(requestHeader?.ReturnDiagnostics ?? 0);
            AuditEntryId = requestHeader?.AuditEntryId;
            OperationDeadline = requestHeader != null && requestHeader.TimeoutHint > 0 ? DateTime.UtcNow.AddMilliseconds(requestHeader.TimeoutHint) : DateTime.MaxValue;
            ChannelContext = new SecureChannelContext(null, session?.EndpointDescription);
        }
        public OperationContext(Session session, DiagnosticsMasks diagnosticsMasks) : this(null, RequestType.Unknown, session) { DiagnosticsMask = diagnosticsMasks; }
        public OperationContext(MonitoredItem monitoredItem) : this(null, RequestType.Unknown, monitoredItem?.Session) { }
        public Session Session { get; }
        public NodeId SessionId => Session?.Id;
        public IUserIdentity UserIdentity => Session?.Identity;
        public IList<string> PreferredLocales => Session?.PreferredLocales ?? new List<string>();
        public DiagnosticsMasks DiagnosticsMask { get; }
        public StringTable StringTable { get; } = new StringTable();
        public DateTime OperationDeadline { get; }
        public StatusCode OperationStatus => DateTime.UtcNow > OperationDeadline ? StatusCodes.BadTimeout : StatusCodes.Good;
        public uint RequestId { get; }
        public RequestType RequestType { get; }
        public string AuditEntryId { get; }
        public SecureChannelContext ChannelContext { get; }
    }

    /// <summary>The system context of a server, optionally bound to one operation.</summary>
    public class ServerSystemContext : SystemContext
    {
        public ServerSystemContext(IServerInternal server)
        {
            Server = server; NamespaceUris = server.NamespaceUris; ServerUris = server.ServerUris; TypeTable = server.TypeTree; EncodeableFactory = Opc.Ua.EncodeableFactory.GlobalFactory;
        }
        public ServerSystemContext(IServerInternal server, OperationContext context) : this(server) { SetOperation(context); }
        public ServerSystemContext(IServerInternal server, Session session) : this(server) { SessionId = session?.Id; UserIdentity = session?.Identity; Session = session; }
        public IServerInternal Server { get; }
        public new OperationContext OperationContext { get => base.OperationContext as OperationContext; set => base.OperationContext = value; }
        public Session Session { get; private set; }
        private void SetOperation(OperationContext context)
        {
            OperationContext = context;
            Session = context?.Session; SessionId = context?.SessionId; UserIdentity = context?.UserIdentity; PreferredLocales = context?.PreferredLocales;
        }
        public ServerSystemContext Copy() => (ServerSystemContext)MemberwiseClone();
        public ServerSystemContext Copy(OperationContext context) { ServerSystemContext copy = Copy(); copy.SetOperation(context); return copy; }
        public ServerSystemContext Copy(Session session) { ServerSystemContext copy = Copy(); copy.Session = session; copy.SessionId = session?.Id; copy.UserIdentity = session?.Identity; return copy; }
    }

    /// <summary>Identifies a node of a node manager and caches its state.</summary>
    public class NodeHandle
    {
        public NodeHandle() { }
        public NodeHandle(NodeId nodeId, NodeState node) { NodeId = nodeId; Node = node; Validated = node != null; }
        public NodeId NodeId { get; set; }
        public object ParsedNodeId { get; set; }
        public NodeState Node { get; set; }
        public bool Validated { get; set; }
        public int Index { get; set; }
        public NodeId RootId { get; set; }
        public string ComponentPath { get; set; }
        public MonitoredNode2 MonitoredNode { get; set; }
        public override string ToString() => NodeId?.ToString();
    }

    /// <summary>Where a browse stopped: the node, the filter and the references not returned yet.</summary>
    public class ContinuationPoint : IDisposable
    {
        public ContinuationPoint() { Id = Guid.NewGuid(); }
        public Guid Id { get; }
        public object Manager { get; set; }
        public ViewDescription View { get; set; }
        public object NodeToBrowse { get; set; }
        public uint MaxResultsToReturn { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public BrowseResultMask ResultMask { get; set; }
        public int Index { get; set; }
        public object Data { get; set; }
        public void Dispose() { }
    }

    public interface IMonitoredItem
    {
        INodeManager NodeManager { get; }
        Session Session { get; }
        uint Id { get; }
        uint ClientHandle { get; }
        object ManagerHandle { get; }
        uint SubscriptionId { get; }
        MonitoringMode MonitoringMode { get; }
        double SamplingInterval { get; }
        int MonitoredItemType { get; }
        bool IsReadyToPublish { get; }
        ServiceResult GetCreateResult(out MonitoredItemCreateResult result);
    }
    public interface IDataChangeMonitoredItem : IMonitoredItem
    {
        uint AttributeId { get; }
        void QueueValue(DataValue value, ServiceResult error);
    }
    public interface IDataChangeMonitoredItem2 : IDataChangeMonitoredItem
    {
        void QueueValue(DataValue value, ServiceResult error, bool ignoreFilters);
    }
    public interface IEventMonitoredItem : IMonitoredItem
    {
        bool MonitoringAllEvents { get; }
        void QueueEvent(IFilterTarget instance);
    }

    public static class MonitoredItemTypeMask { public const int DataChange = 1; public const int Events = 2; public const int AllEvents = 4; }

    /// <summary>A monitored item of a subscription: queues data changes or events until they are published.</summary>
    public class MonitoredItem : IDataChangeMonitoredItem2, IEventMonitoredItem
    {
        private readonly object m_lock = new object();
        private readonly Queue<DataValue> m_values = new Queue<DataValue>();
        private readonly Queue<EventFieldList> m_events = new Queue<EventFieldList>();
        private DataValue m_lastValue;

        public MonitoredItem(IServerInternal server, INodeManager nodeManager, object managerHandle, uint subscriptionId, uint id, Session session,
            ReadValueId itemToMonitor, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, MonitoringMode monitoringMode,
            uint clientHandle, MonitoringFilter originalFilter, MonitoringFilter filterToUse, Range range, double samplingInterval, uint queueSize, bool discardOldest, double minimumSamplingInterval)
        {
            Server = server; NodeManager = nodeManager; ManagerHandle = managerHandle; SubscriptionId = subscriptionId; Id = id; Session = session;
            NodeId = itemToMonitor.NodeId; AttributeId = itemToMonitor.AttributeId; IndexRange = itemToMonitor.ParsedIndexRange; DataEncoding = itemToMonitor.DataEncoding;
            DiagnosticsMasks = diagnosticsMasks; TimestampsToReturn = timestampsToReturn; MonitoringMode = monitoringMode; ClientHandle = clientHandle;
            Filter = filterToUse ?? originalFilter; SamplingInterval = Math.Max(samplingInterval, minimumSamplingInterval); QueueSize = Math.Max(1u, queueSize); DiscardOldest = discardOldest;
            MonitoredItemType = Filter is EventFilter ? MonitoredItemTypeMask.Events : MonitoredItemTypeMask.DataChange;
        }

        public IServerInternal Server { get; }
        public INodeManager NodeManager { get; }
        public Session Session { get; }
        public uint Id { get; }
        public uint ClientHandle { get; private set; }
        public object ManagerHandle { get; }
        public uint SubscriptionId { get; }
        public NodeId NodeId { get; }
        public uint AttributeId { get; }
        public NumericRange IndexRange { get; }
        public QualifiedName DataEncoding { get; }
        public DiagnosticsMasks DiagnosticsMasks { get; }
        public TimestampsToReturn TimestampsToReturn { get; private set; }
        public MonitoringMode MonitoringMode { get; private set; }
        public double SamplingInterval { get; private set; }
        public uint QueueSize { get; private set; }
        public bool DiscardOldest { get; private set; }
        public MonitoringFilter Filter { get; private set; }
        public EventFilter EventFilter => Filter as EventFilter;
        public DataChangeFilter DataChangeFilter => Filter as DataChangeFilter;
        public int MonitoredItemType { get; }
        public bool MonitoringAllEvents { get; internal set; }
        public bool IsReadyToPublish { get { lock (m_lock) return MonitoringMode == MonitoringMode.Reporting && (m_values.Count > 0 || m_events.Count > 0); } }
        public DataValue LastValue { get { lock (m_lock) return m_lastValue; } }

        public ServiceResult GetCreateResult(out MonitoredItemCreateResult result)
        {
            result = new MonitoredItemCreateResult { MonitoredItemId = Id, RevisedSamplingInterval = SamplingInterval, RevisedQueueSize = QueueSize, StatusCode = StatusCodes.Good };
            return ServiceResult.Good;
        }

        public ServiceResult SetMonitoringMode(MonitoringMode monitoringMode)
        {
            lock (m_lock)
            {
                MonitoringMode previous = MonitoringMode;
                MonitoringMode = monitoringMode;
                if (monitoringMode == MonitoringMode.Disabled) { m_values.Clear(); m_events.Clear(); }
                else if (previous == MonitoringMode.Disabled && m_lastValue != null) m_values.Enqueue(m_lastValue);
            }
            return ServiceResult.Good;
        }

        public ServiceResult Modify(DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, uint clientHandle, MonitoringFilter originalFilter, MonitoringFilter filterToUse, Range range, double samplingInterval, uint queueSize, bool discardOldest)
        {
            lock (m_lock)
            {
                TimestampsToReturn = timestampsToReturn; ClientHandle = clientHandle; Filter = filterToUse ?? originalFilter;
                SamplingInterval = samplingInterval; QueueSize = Math.Max(1u, queueSize); DiscardOldest = discardOldest;
                while (m_values.Count > QueueSize) m_values.Dequeue();
            }
            return ServiceResult.Good;
        }

        public void QueueValue(DataValue value, ServiceResult error) => QueueValue(value, error, false);
        /// <summary>Queues a new value if it passes the data change filter (status, value or timestamp changed).</summary>
        public void QueueValue(DataValue value, ServiceResult error, bool ignoreFilters)
        {
            if (value == null) value = new DataValue(error?.StatusCode ?? StatusCodes.BadUnexpectedError);
            if (ServiceResult.IsBad(error)) value = new DataValue(error.StatusCode) { ServerTimestamp = DateTime.UtcNow };
            lock (m_lock)
            {
                if (MonitoringMode == MonitoringMode.Disabled) return;
                if (!ignoreFilters && m_lastValue != null && !ValueChanged(m_lastValue, value)) return;
                m_lastValue = value;
                DataValue queued = new DataValue(value);
                if (TimestampsToReturn == TimestampsToReturn.Server || TimestampsToReturn == TimestampsToReturn.Neither) queued.SourceTimestamp = DateTime.MinValue;
                if (TimestampsToReturn == TimestampsToReturn.Source || TimestampsToReturn == TimestampsToReturn.Neither) queued.ServerTimestamp = DateTime.MinValue;
                m_values.Enqueue(queued);
                while (m_values.Count > QueueSize)
                {
                    if (DiscardOldest) m_values.Dequeue();
                    else { List<DataValue> keep = m_values.Take((int)QueueSize - 1).ToList(); m_values.Clear(); keep.ForEach(m_values.Enqueue); m_values.Enqueue(queued); }
                }
            }
        }

        private bool ValueChanged(DataValue last, DataValue value)
        {
            DataChangeTrigger trigger = DataChangeFilter?.Trigger ?? DataChangeTrigger.StatusValue;
            if (last.StatusCode != value.StatusCode) return true;
            if (trigger == DataChangeTrigger.Status) return false;
            if (trigger == DataChangeTrigger.StatusValueTimestamp && last.SourceTimestamp != value.SourceTimestamp) return true;
            if (DataChangeFilter != null && DataChangeFilter.DeadbandType == (uint)DeadbandType.Absolute && last.Value != null && value.Value != null)
            {
                try { return Math.Abs(Convert.ToDouble(last.Value) - Convert.ToDouble(value.Value)) > DataChangeFilter.DeadbandValue; } catch (Exception) { }
            }
            return !Utils.IsEqual(last.Value, value.Value);
        }

        /// <summary>Queues an event: the select clauses of the filter give the fields.</summary>
        public void QueueEvent(IFilterTarget instance)
        {
            BaseEventState e = instance as BaseEventState;
            if (e == null) return;
            EventFieldList fields = new EventFieldList { ClientHandle = ClientHandle };
            foreach (SimpleAttributeOperand clause in EventFilter?.SelectClauses ?? new SimpleAttributeOperandCollection()) fields.EventFields.Add(new Variant(e.GetFieldValue(clause)));
            QueueEvent(fields);
        }
        public void QueueEvent(EventFieldList fields)
        {
            lock (m_lock)
            {
                if (MonitoringMode == MonitoringMode.Disabled) return;
                m_events.Enqueue(fields);
                uint max = Math.Max(QueueSize, (uint)(Server?.Configuration?.ServerConfiguration?.MaxEventQueueSize ?? 10000));
                while (m_events.Count > max) m_events.Dequeue();
            }
        }

        /// <summary>Takes the queued notifications for a publish.</summary>
        public bool Publish(OperationContext context, Queue<MonitoredItemNotification> notifications, Queue<DiagnosticInfo> diagnostics)
        {
            lock (m_lock)
            {
                if (MonitoringMode != MonitoringMode.Reporting) return false;
                while (m_values.Count > 0) notifications.Enqueue(new MonitoredItemNotification { ClientHandle = ClientHandle, Value = m_values.Dequeue() });
                return true;
            }
        }
        public bool Publish(OperationContext context, Queue<EventFieldList> notifications)
        {
            lock (m_lock)
            {
                if (MonitoringMode != MonitoringMode.Reporting) return false;
                while (m_events.Count > 0) notifications.Enqueue(m_events.Dequeue());
                return true;
            }
        }
    }

    /// <summary>A node that monitored items watch: value changes and events at the node reach its items.</summary>
    public class MonitoredNode2
    {
        public MonitoredNode2(CustomNodeManager2 nodeManager, NodeState node) { NodeManager = nodeManager; Node = node; }
        public CustomNodeManager2 NodeManager { get; }
        public NodeState Node { get; set; }
        public List<IDataChangeMonitoredItem2> DataChangeMonitoredItems { get; } = new List<IDataChangeMonitoredItem2>();
        public List<IEventMonitoredItem> EventMonitoredItems { get; } = new List<IEventMonitoredItem>();
        public bool HasMonitoredItems => DataChangeMonitoredItems.Count > 0 || EventMonitoredItems.Count > 0;
        public void Add(IDataChangeMonitoredItem2 item) { if (!DataChangeMonitoredItems.Contains(item)) DataChangeMonitoredItems.Add(item); if (DataChangeMonitoredItems.Count == 1) Node.OnStateChanged += OnMonitoredNodeChanged; }
        public void Remove(IDataChangeMonitoredItem2 item) { DataChangeMonitoredItems.Remove(item); if (DataChangeMonitoredItems.Count == 0) Node.OnStateChanged -= OnMonitoredNodeChanged; }
        public void Add(IEventMonitoredItem item) { if (!EventMonitoredItems.Contains(item)) EventMonitoredItems.Add(item); Node.AreEventsMonitored = true; }
        public void Remove(IEventMonitoredItem item) { EventMonitoredItems.Remove(item); Node.AreEventsMonitored = EventMonitoredItems.Count > 0; }
        public void OnReportEvent(ISystemContext context, NodeState node, IFilterTarget e) { foreach (IEventMonitoredItem item in EventMonitoredItems.ToArray()) item.QueueEvent(e); }
        /// <summary>Reads the watched attribute again and queues it on every item after the node changed.</summary>
        public void OnMonitoredNodeChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            foreach (IDataChangeMonitoredItem2 item in DataChangeMonitoredItems.ToArray()) ReadAndQueue(context, node, item);
        }
        public static void ReadAndQueue(ISystemContext context, NodeState node, IDataChangeMonitoredItem2 item)
        {
            DataValue value = new DataValue();
            MonitoredItem m = item as MonitoredItem;
            ServiceResult error = node.ReadAttribute(context, item.AttributeId, m?.IndexRange ?? NumericRange.Empty, m?.DataEncoding, value);
            item.QueueValue(value, ServiceResult.IsBad(error) ? error : null);
        }
    }
}
