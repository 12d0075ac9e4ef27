// Stands in for the OPC UA .NET stack: the node managers - INodeManager, the MasterNodeManager that routes each
// operation to the manager that owns the node, and CustomNodeManager2, the base of a manager that keeps its nodes
// in memory (browse, read, write, call, history, monitored items, events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Opc.Ua.Server
{
    public interface INodeManager
    {
        IEnumerable<string> NamespaceUris { get; }
        void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences);
        void DeleteAddressSpace();
        object GetManagerHandle(NodeId nodeId);
        void AddReferences(IDictionary<NodeId, IList<IReference>> references);
        void Browse(OperationContext context, ref ContinuationPoint continuationPoint, IList<ReferenceDescription> references);
        void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors);
        void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors);
        void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors);
        void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors);
        void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults, IList<IMonitoredItem> monitoredItems, ref long globalIdCounter);
        void ModifyMonitoredItems(OperationContext context, TimestampsToReturn timestampsToReturn, IList<IMonitoredItem> monitoredItems, IList<MonitoredItemModifyRequest> itemsToModify, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults);
        void DeleteMonitoredItems(OperationContext context, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors);
        void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors);
        ServiceResult SubscribeToEvents(OperationContext context, object sourceId, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe);
        ServiceResult SubscribeToAllEvents(OperationContext context, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe);
        ServiceResult ConditionRefresh(OperationContext context, IList<IEventMonitoredItem> monitoredItems);
        void SessionClosing(OperationContext context, NodeId sessionId, bool deleteSubscriptions);
        NodeMetadata GetNodeMetadata(OperationContext context, object targetHandle, BrowseResultMask resultMask);
    }

    public class NodeMetadata
    {
        public NodeMetadata(object handle, NodeId nodeId) { Handle = handle; NodeId = nodeId; }
        public object Handle { get; }
        public NodeId NodeId { get; }
        public NodeClass NodeClass { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }
    }

    /// <summary>Routes each operation to the node manager whose namespace holds the node.</summary>
    public class MasterNodeManager : IDisposable
    {
        private readonly List<INodeManager> m_nodeManagers = new List<INodeManager>();
        private readonly Dictionary<Guid, ContinuationPoint> m_continuationPoints = new Dictionary<Guid, ContinuationPoint>();
        private long m_lastMonitoredItemId;

        public MasterNodeManager(IServerInternal server, ApplicationConfiguration configuration, string dynamicNamespaceUri, params INodeManager[] additionalManagers)
        {
            Server = server;
            if (additionalManagers != null) m_nodeManagers.AddRange(additionalManagers.Where(m => m != null));
        }
        public IServerInternal Server { get; }
        public IList<INodeManager> NodeManagers => m_nodeManagers;

        public virtual void Startup()
        {
            Dictionary<NodeId, IList<IReference>> external = new Dictionary<NodeId, IList<IReference>>();
            foreach (INodeManager m in m_nodeManagers) m.CreateAddressSpace(external);
            foreach (INodeManager m in m_nodeManagers) m.AddReferences(external);
            foreach (KeyValuePair<NodeId, IList<IReference>> pair in external)
                foreach (IReference r in pair.Value) Server.CoreNodeManager.AddReference(pair.Key, r.ReferenceTypeId, r.IsInverse, r.TargetId);
        }
        public virtual void Shutdown() { foreach (INodeManager m in m_nodeManagers) m.DeleteAddressSpace(); }
        public void Dispose() { Shutdown(); }

        public object GetManagerHandle(NodeId nodeId, out INodeManager nodeManager)
        {
            foreach (INodeManager m in m_nodeManagers)
            {
                object handle = m.GetManagerHandle(nodeId);
                if (handle != null) { nodeManager = m; return handle; }
            }
            nodeManager = null;
            return null;
        }

        public virtual void Browse(OperationContext context, ViewDescription view, uint maxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = new BrowseResultCollection(); diagnosticInfos = new DiagnosticInfoCollection();
            foreach (BrowseDescription d in nodesToBrowse)
            {
                BrowseResult result = new BrowseResult();
                NodeState core = Server.CoreNodeManager.Find(d.NodeId);
                if (core != null)
                {
                    List<IReference> refs = new List<IReference>();
                    core.GetReferences(Server.DefaultSystemContext, refs);
                    foreach (IReference r in refs.Where(r => MatchesDirection(r, d.BrowseDirection) && MatchesType(r.ReferenceTypeId, d.ReferenceTypeId, d.IncludeSubtypes)))
                    {
                        NodeState target = (r as NodeStateReference)?.Target ?? Server.CoreNodeManager.Find(ExpandedNodeId.ToNodeId(r.TargetId, Server.NamespaceUris));
                        if (target != null && d.NodeClassMask != 0 && ((uint)target.NodeClass & d.NodeClassMask) == 0) continue;
                        INodeManager owner = null;
                        object handle = target == null ? GetManagerHandle(ExpandedNodeId.ToNodeId(r.TargetId, Server.NamespaceUris), out owner) : null;
                        NodeMetadata md = owner?.GetNodeMetadata(context, handle, BrowseResultMask.All);
                        result.References.Add(new ReferenceDescription
                        {
                            ReferenceTypeId = r.ReferenceTypeId, IsForward = !r.IsInverse, NodeId = r.TargetId,
                            BrowseName = target?.BrowseName ?? md?.BrowseName, DisplayName = target?.DisplayName ?? md?.DisplayName,
                            NodeClass = target?.NodeClass ?? md?.NodeClass ?? NodeClass.Unspecified,
                            TypeDefinition = (target as BaseInstanceState)?.TypeDefinitionId ?? md?.TypeDefinition ?? ExpandedNodeId.Null,
                        });
                    }
                    results.Add(result); continue;
                }
                object h = GetManagerHandle(d.NodeId, out INodeManager manager);
                if (h == null) { result.StatusCode = StatusCodes.BadNodeIdUnknown; results.Add(result); continue; }
                ContinuationPoint cp = new ContinuationPoint { Manager = manager, View = view, NodeToBrowse = h, MaxResultsToReturn = maxReferencesPerNode, BrowseDirection = d.BrowseDirection, ReferenceTypeId = d.ReferenceTypeId, IncludeSubtypes = d.IncludeSubtypes, NodeClassMask = d.NodeClassMask, ResultMask = (BrowseResultMask)d.ResultMask };
                FinishBrowse(context, manager, cp, result);
                results.Add(result);
            }
        }

        public virtual void BrowseNext(OperationContext context, bool releaseContinuationPoints, ByteStringCollection continuationPoints, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = new BrowseResultCollection(); diagnosticInfos = new DiagnosticInfoCollection();
            foreach (byte[] id in continuationPoints)
            {
                BrowseResult result = new BrowseResult();
                ContinuationPoint cp = null;
                if (id != null && id.Length == 16) lock (m_continuationPoints) { Guid g = new Guid(id); if (m_continuationPoints.TryGetValue(g, out cp)) m_continuationPoints.Remove(g); }
                if (cp == null) result.StatusCode = StatusCodes.BadContinuationPointInvalid;
                else if (!releaseContinuationPoints) FinishBrowse(context, (INodeManager)cp.Manager, cp, result);
                results.Add(result);
            }
        }

        private void FinishBrowse(OperationContext context, INodeManager manager, ContinuationPoint cp, BrowseResult result)
        {
            try
            {
                List<ReferenceDescription> refs = new List<ReferenceDescription>();
                manager.Browse(context, ref cp, refs);
                result.References.AddRange(refs);
                if (cp != null)
                {
                    int max = Server.Configuration?.ServerConfiguration?.MaxBrowseContinuationPoints ?? 10;
                    lock (m_continuationPoints)
                    {
                        if (m_continuationPoints.Count >= max) result.StatusCode = StatusCodes.BadNoContinuationPoints;
                        else { m_continuationPoints[cp.Id] = cp; result.ContinuationPoint = cp.Id.ToByteArray(); }
                    }
                }
            }
            catch (ServiceResultException e) { result.StatusCode = e.StatusCode; }
        }

        internal bool MatchesType(NodeId referenceTypeId, NodeId filter, bool includeSubtypes)
            => NodeId.IsNull(filter) || referenceTypeId == filter || (includeSubtypes && Server.TypeTree.IsTypeOf(referenceTypeId, filter));
        internal static bool MatchesDirection(IReference r, BrowseDirection direction)
            => direction == BrowseDirection.Both || (direction == BrowseDirection.Forward) == !r.IsInverse;

        public virtual void Read(OperationContext context, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection values, out DiagnosticInfoCollection diagnosticInfos)
        {
            values = new DataValueCollection(nodesToRead.Select(n => (DataValue)null));
            diagnosticInfos = new DiagnosticInfoCollection();
            List<ServiceResult> errors = nodesToRead.Select(n => (ServiceResult)null).ToList();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                ReadValueId n = nodesToRead[i];
                n.Processed = false;
                ServiceResult r = NumericRange.Validate(n.IndexRange, out NumericRange range);
                if (ServiceResult.IsBad(r)) { errors[i] = r; n.Processed = true; continue; }
                n.ParsedIndexRange = range;
                NodeState core = Server.CoreNodeManager.Find(n.NodeId);
                if (core != null) { DataValue v = new DataValue(); errors[i] = core.ReadAttribute(Server.DefaultSystemContext.Copy(context), n.AttributeId, range, n.DataEncoding, v); values[i] = v; n.Processed = true; }
            }
            foreach (INodeManager m in m_nodeManagers) m.Read(context, maxAge, nodesToRead, values, errors);
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                if (!nodesToRead[i].Processed && errors[i] == null) errors[i] = StatusCodes.BadNodeIdUnknown;
                if (values[i] == null) values[i] = new DataValue();
                if (ServiceResult.IsBad(errors[i])) { values[i].Value = null; values[i].StatusCode = errors[i].StatusCode; }
                if (timestampsToReturn == TimestampsToReturn.Server || timestampsToReturn == TimestampsToReturn.Neither) values[i].SourceTimestamp = DateTime.MinValue;
                if (timestampsToReturn == TimestampsToReturn.Source || timestampsToReturn == TimestampsToReturn.Neither) values[i].ServerTimestamp = DateTime.MinValue;
            }
        }

        public virtual void Write(OperationContext context, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            List<ServiceResult> errors = nodesToWrite.Select(n => (ServiceResult)null).ToList();
            foreach (WriteValue w in nodesToWrite)
            {
                w.Processed = false;
                ServiceResult r = NumericRange.Validate(w.IndexRange, out NumericRange range);
                w.ParsedIndexRange = range;
                if (ServiceResult.IsBad(r)) { errors[nodesToWrite.IndexOf(w)] = r; w.Processed = true; }
            }
            foreach (INodeManager m in m_nodeManagers) m.Write(context, nodesToWrite, errors);
            results = new StatusCodeCollection(errors.Select((e, i) => e?.StatusCode ?? (nodesToWrite[i].Processed ? StatusCodes.Good : StatusCodes.BadNodeIdUnknown)));
            diagnosticInfos = new DiagnosticInfoCollection();
        }

        public virtual void Call(OperationContext context, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = new CallMethodResultCollection(methodsToCall.Select(m => new CallMethodResult()));
            List<ServiceResult> errors = methodsToCall.Select(n => (ServiceResult)null).ToList();
            foreach (CallMethodRequest m in methodsToCall) m.Processed = false;
            foreach (INodeManager m in m_nodeManagers) m.Call(context, methodsToCall, results, errors);
            for (int i = 0; i < methodsToCall.Count; i++)
                if (errors[i] != null && ServiceResult.IsBad(errors[i])) results[i].StatusCode = errors[i].StatusCode;
                else if (!methodsToCall[i].Processed) results[i].StatusCode = StatusCodes.BadMethodInvalid;
            diagnosticInfos = new DiagnosticInfoCollection();
        }

        public virtual void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            results = new HistoryReadResultCollection(nodesToRead.Select(n => new HistoryReadResult()));
            List<ServiceResult> errors = nodesToRead.Select(n => (ServiceResult)null).ToList();
            if (details == null) throw new ServiceResultException(StatusCodes.BadHistoryOperationInvalid);
            foreach (HistoryReadValueId n in nodesToRead) { n.Processed = false; NumericRange.Validate(n.IndexRange, out NumericRange range); n.ParsedIndexRange = range; }
            foreach (INodeManager m in m_nodeManagers) m.HistoryRead(context, details, timestampsToReturn, releaseContinuationPoints, nodesToRead, results, errors);
            for (int i = 0; i < nodesToRead.Count; i++)
                if (errors[i] != null && ServiceResult.IsBad(errors[i])) results[i].StatusCode = errors[i].StatusCode;
                else if (!nodesToRead[i].Processed) results[i].StatusCode = StatusCodes.BadNodeIdUnknown;
            diagnosticInfos = new DiagnosticInfoCollection();
        }

        public virtual void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults, IList<IMonitoredItem> monitoredItems)
        {
            foreach (MonitoredItemCreateRequest r in itemsToCreate) { r.Processed = false; NumericRange.Validate(r.ItemToMonitor.IndexRange, out NumericRange range); r.ItemToMonitor.ParsedIndexRange = range; }
            foreach (INodeManager m in m_nodeManagers) m.CreateMonitoredItems(context, subscriptionId, publishingInterval, timestampsToReturn, itemsToCreate, errors, filterResults, monitoredItems, ref m_lastMonitoredItemId);
            for (int i = 0; i < itemsToCreate.Count; i++)
            {
                if (itemsToCreate[i].Processed) continue;
                if (itemsToCreate[i].ItemToMonitor.AttributeId == Attributes.EventNotifier && itemsToCreate[i].ItemToMonitor.NodeId == ObjectIds.Server
                    && itemsToCreate[i].RequestedParameters.Filter?.Body is EventFilter ef)
                {
                    MonitoredItem item = new MonitoredItem(Server, null, null, subscriptionId, (uint)Interlocked.Increment(ref m_lastMonitoredItemId), context.Session, itemsToCreate[i].ItemToMonitor, context.DiagnosticsMask, timestampsToReturn, itemsToCreate[i].MonitoringMode, itemsToCreate[i].RequestedParameters.ClientHandle, ef, ef, null, itemsToCreate[i].RequestedParameters.SamplingInterval, itemsToCreate[i].RequestedParameters.QueueSize, itemsToCreate[i].RequestedParameters.DiscardOldest, 0) { MonitoringAllEvents = true };
                    (Server as ServerInternalData)?.SubscribeToAllEvents(item, false);
                    foreach (INodeManager m in m_nodeManagers) m.SubscribeToAllEvents(context, subscriptionId, item, false);
                    monitoredItems[i] = item; errors[i] = ServiceResult.Good;
                }
                else errors[i] = StatusCodes.BadNodeIdUnknown;
            }
        }

        public virtual void DeleteMonitoredItems(OperationContext context, uint subscriptionId, IList<IMonitoredItem> itemsToDelete, IList<ServiceResult> errors)
        {
            List<bool> processed = itemsToDelete.Select(i => false).ToList();
            foreach (INodeManager m in m_nodeManagers) m.DeleteMonitoredItems(context, itemsToDelete, processed, errors);
            for (int i = 0; i < itemsToDelete.Count; i++)
            {
                if (processed[i]) continue;
                if (itemsToDelete[i] is MonitoredItem mi && mi.MonitoringAllEvents)
                {
                    (Server as ServerInternalData)?.SubscribeToAllEvents(mi, true);
                    foreach (INodeManager m in m_nodeManagers) m.SubscribeToAllEvents(context, subscriptionId, mi, true);
                    errors[i] = ServiceResult.Good;
                }
                else errors[i] = StatusCodes.BadMonitoredItemIdInvalid;
            }
        }

        public virtual void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<IMonitoredItem> itemsToModify, IList<ServiceResult> errors)
        {
            List<bool> processed = itemsToModify.Select(i => false).ToList();
            foreach (INodeManager m in m_nodeManagers) m.SetMonitoringMode(context, monitoringMode, itemsToModify, processed, errors);
            for (int i = 0; i < itemsToModify.Count; i++)
                if (!processed[i]) errors[i] = itemsToModify[i] is MonitoredItem mi && mi.MonitoringAllEvents ? mi.SetMonitoringMode(monitoringMode) : new ServiceResult(StatusCodes.BadMonitoredItemIdInvalid);
        }

        public virtual void ConditionRefresh(OperationContext context, IList<IEventMonitoredItem> monitoredItems)
        {
            foreach (INodeManager m in m_nodeManagers) m.ConditionRefresh(context, monitoredItems);
        }

        public virtual void SessionClosing(OperationContext context, NodeId sessionId, bool deleteSubscriptions)
        {
            foreach (INodeManager m in m_nodeManagers) m.SessionClosing(context, sessionId, deleteSubscriptions);
        }
    }

    /// <summary>
    /// The base of a node manager that keeps its nodes in memory: the predefined nodes of its namespaces, browse over
    /// their references, read and write of their attributes, method calls and data change and event monitoring.
    /// </summary>
    public class CustomNodeManager2 : INodeManager, INodeIdFactory, IDisposable
    {
        private readonly object m_lock = new object();
        private readonly IServerInternal m_server;
        private ServerSystemContext m_systemContext;
        private string[] m_namespaceUris = new string[0];
        private ushort[] m_namespaceIndexes = new ushort[0];
        private readonly NodeIdDictionary<NodeState> m_predefinedNodes = new NodeIdDictionary<NodeState>();
        private readonly List<NodeState> m_rootNotifiers = new List<NodeState>();
        private readonly Dictionary<NodeId, MonitoredNode2> m_monitoredNodes = new Dictionary<NodeId, MonitoredNode2>();
        private readonly Dictionary<uint, IDataChangeMonitoredItem> m_monitoredItems = new Dictionary<uint, IDataChangeMonitoredItem>();
        private readonly List<IEventMonitoredItem> m_allEventItems = new List<IEventMonitoredItem>();
        private long m_lastUsedId;

        protected CustomNodeManager2(IServerInternal server, params string[] namespaceUris) : this(server, (ApplicationConfiguration)null, namespaceUris) { }
        protected CustomNodeManager2(IServerInternal server, ApplicationConfiguration configuration, params string[] namespaceUris)
        {
            m_server = server ?? throw new ArgumentNullException(nameof(server));
            m_systemContext = server.DefaultSystemContext.Copy();
            m_systemContext.NodeIdFactory = this;
            SetNamespaces(namespaceUris ?? new string[0]);
        }

        public IServerInternal Server => m_server;
        public ServerSystemContext SystemContext => m_systemContext;
        public object Lock => m_lock;
        public ushort NamespaceIndex => m_namespaceIndexes.Length > 0 ? m_namespaceIndexes[0] : (ushort)0;
        public IReadOnlyList<ushort> NamespaceIndexes => m_namespaceIndexes;
        public IEnumerable<string> NamespaceUris { get => m_namespaceUris; protected set => SetNamespaces((value ?? Enumerable.Empty<string>()).ToArray()); }
        protected NodeIdDictionary<NodeState> PredefinedNodes => m_predefinedNodes;
        protected List<NodeState> RootNotifiers => m_rootNotifiers;
        protected Dictionary<NodeId, MonitoredNode2> MonitoredNodes => m_monitoredNodes;
        protected Dictionary<uint, IDataChangeMonitoredItem> MonitoredItems => m_monitoredItems;
        public double MaxQueueSize { get; set; } = 1000;

        /// <summary>Registers the namespaces of this manager in the server's table and keeps their indexes.</summary>
        protected void SetNamespaces(params string[] namespaceUris)
        {
            m_namespaceUris = namespaceUris ?? new string[0];
            m_namespaceIndexes = m_namespaceUris.Select(uri => m_server.NamespaceUris.GetIndexOrAppend(uri)).ToArray();
        }
        protected void SetNamespaceIndexes(ushort[] namespaceIndexes)
        {
            m_namespaceIndexes = namespaceIndexes ?? new ushort[0];
            m_namespaceUris = m_namespaceIndexes.Select(i => m_server.NamespaceUris.GetString(i)).ToArray();
        }

        public virtual NodeId New(ISystemContext context, NodeState node) => new NodeId((uint)Interlocked.Increment(ref m_lastUsedId), NamespaceIndex);

        protected virtual bool IsNodeIdInNamespace(NodeId nodeId) => nodeId != null && m_namespaceIndexes.Contains(nodeId.NamespaceIndex);

        public virtual void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences) { }
        public virtual void DeleteAddressSpace()
        {
            lock (m_lock) { foreach (NodeState n in m_predefinedNodes.Values.ToList()) n.Dispose(); m_predefinedNodes.Clear(); }
        }
        protected virtual void OnNodeManagerStarted() { }

        /// <summary>Adds a node and its children to the predefined nodes; its external references go to the other managers.</summary>
        protected virtual void AddPredefinedNode(ISystemContext context, NodeState node)
        {
            lock (m_lock)
            {
                if (NodeId.IsNull(node.NodeId)) node.NodeId = New(context, node);
                m_predefinedNodes[node.NodeId] = node;
                List<BaseInstanceState> children = new List<BaseInstanceState>();
                node.GetChildren(context, children);
                foreach (BaseInstanceState child in children)
                {
                    if (NodeId.IsNull(child.NodeId)) child.NodeId = New(context, child);
                    AddPredefinedNode(context, child);
                }
            }
            OnNodeAdded(context, node);
        }
        protected virtual void OnNodeAdded(ISystemContext context, NodeState node) { }
        protected virtual void RemovePredefinedNode(ISystemContext context, NodeState node, List<LocalReference> referencesToRemove)
        {
            lock (m_lock)
            {
                m_predefinedNodes.Remove(node.NodeId);
                List<BaseInstanceState> children = new List<BaseInstanceState>();
                node.GetChildren(context, children);
                foreach (BaseInstanceState child in children) RemovePredefinedNode(context, child, referencesToRemove);
                if (node is BaseInstanceState instance && instance.Parent != null) instance.Parent.RemoveChild(instance);
            }
            node.Delete(context);
        }
        protected virtual bool DeleteNode(ServerSystemContext context, NodeId nodeId)
        {
            NodeState node;
            lock (m_lock) if (!m_predefinedNodes.TryGetValue(nodeId, out node)) return false;
            RemovePredefinedNode(context, node, new List<LocalReference>());
            return true;
        }
        protected virtual void AddRootNotifier(NodeState notifier)
        {
            lock (m_lock) if (!m_rootNotifiers.Contains(notifier)) m_rootNotifiers.Add(notifier);
            notifier.OnReportEvent += (ctx, e) => { lock (m_lock) foreach (IEventMonitoredItem i in m_allEventItems.ToArray()) i.QueueEvent(e); m_server.ReportEvent(ctx, e); };
        }
        protected virtual void RemoveRootNotifier(NodeState notifier) { lock (m_lock) m_rootNotifiers.Remove(notifier); }

        /// <summary>Adds a reference in both directions between a node of this manager and an external node.</summary>
        protected static void AddExternalReference(NodeId sourceId, NodeId referenceTypeId, bool isInverse, NodeId targetId, IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            if (!externalReferences.TryGetValue(sourceId, out IList<IReference> list)) externalReferences[sourceId] = list = new List<IReference>();
            list.Add(new NodeStateReference(referenceTypeId, isInverse, targetId));
        }

        public virtual void AddReferences(IDictionary<NodeId, IList<IReference>> references)
        {
            lock (m_lock)
                foreach (KeyValuePair<NodeId, IList<IReference>> pair in references.ToList())
                {
                    if (!m_predefinedNodes.TryGetValue(pair.Key, out NodeState source)) continue;
                    source.AddReferences(pair.Value);
                    references.Remove(pair.Key);
                }
        }

        public NodeState Find(NodeId nodeId) { lock (m_lock) return nodeId != null && m_predefinedNodes.TryGetValue(nodeId, out NodeState n) ? n : null; }
        public T FindPredefinedNode<T>(NodeId nodeId) where T : NodeState => Find(nodeId) as T;
        public NodeState FindNodeInAddressSpace(NodeId nodeId) => Find(nodeId) ?? m_server.CoreNodeManager.Find(nodeId);

        public virtual object GetManagerHandle(NodeId nodeId) => GetManagerHandle(m_systemContext, nodeId, null);
        protected virtual NodeHandle GetManagerHandle(ServerSystemContext context, NodeId nodeId, IDictionary<NodeId, NodeState> cache)
        {
            if (!IsNodeIdInNamespace(nodeId)) return null;
            NodeState node = Find(nodeId);
            if (node == null) return null;
            return new NodeHandle(nodeId, node);
        }
        protected virtual NodeState ValidateNode(ServerSystemContext context, NodeHandle handle, IDictionary<NodeId, NodeState> cache)
        {
            if (handle == null) return null;
            if (handle.Validated) return handle.Node;
            handle.Node = Find(handle.NodeId);
            handle.Validated = handle.Node != null;
            return handle.Node;
        }
        protected bool IsHandleInNamespace(object managerHandle) => managerHandle is NodeHandle h && IsNodeIdInNamespace(h.NodeId);

        public virtual NodeMetadata GetNodeMetadata(OperationContext context, object targetHandle, BrowseResultMask resultMask)
        {
            NodeState node = (targetHandle as NodeHandle)?.Node ?? targetHandle as NodeState;
            if (node == null) return null;
            return new NodeMetadata(targetHandle, node.NodeId) { NodeClass = node.NodeClass, BrowseName = node.BrowseName, DisplayName = node.DisplayName, TypeDefinition = (node as BaseInstanceState)?.TypeDefinitionId };
        }

        // browse
        public virtual void Browse(OperationContext context, ref ContinuationPoint continuationPoint, IList<ReferenceDescription> references)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            NodeHandle handle = continuationPoint.NodeToBrowse as NodeHandle;
            NodeState source = ValidateNode(systemContext, handle, null) ?? throw new ServiceResultException(StatusCodes.BadNodeIdUnknown);
            List<IReference> all = new List<IReference>();
            source.GetReferences(systemContext, all);
            ContinuationPoint cp = continuationPoint;
            MasterNodeManager master = m_server.NodeManager;
            List<IReference> matching = all.Where(r => MasterNodeManager.MatchesDirection(r, cp.BrowseDirection) && (master?.MatchesType(r.ReferenceTypeId, cp.ReferenceTypeId, cp.IncludeSubtypes) ?? true)).ToList();
            int index = continuationPoint.Index;
            for (; index < matching.Count; index++)
            {
                if (continuationPoint.MaxResultsToReturn > 0 && references.Count >= continuationPoint.MaxResultsToReturn) break;
                IReference r = matching[index];
                NodeState target = (r as NodeStateReference)?.Target ?? FindNodeInAddressSpace(ExpandedNodeId.ToNodeId(r.TargetId, m_server.NamespaceUris));
                if (target != null && continuationPoint.NodeClassMask != 0 && ((uint)target.NodeClass & continuationPoint.NodeClassMask) == 0) continue;
                references.Add(new ReferenceDescription
                {
                    ReferenceTypeId = r.ReferenceTypeId, IsForward = !r.IsInverse, NodeId = r.TargetId,
                    BrowseName = target?.BrowseName ?? QualifiedName.Null, DisplayName = target?.DisplayName ?? LocalizedText.Null,
                    NodeClass = target?.NodeClass ?? NodeClass.Unspecified, TypeDefinition = (target as BaseInstanceState)?.TypeDefinitionId ?? ExpandedNodeId.Null,
                });
            }
            if (index < matching.Count) continuationPoint.Index = index;
            else continuationPoint = null;
        }

        // read
        public virtual void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            List<NodeHandle> nodesToValidate = new List<NodeHandle>();
            Dictionary<NodeId, NodeState> cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                ReadValueId n = nodesToRead[i];
                if (n.Processed) continue;
                NodeHandle handle = GetManagerHandle(systemContext, n.NodeId, cache);
                if (handle == null) continue;
                n.Processed = true;
                handle.Index = i;
                values[i] = new DataValue();
                if (!handle.Validated) { nodesToValidate.Add(handle); continue; }
                errors[i] = handle.Node.ReadAttribute(systemContext, n.AttributeId, n.ParsedIndexRange, n.DataEncoding, values[i]);
            }
            if (nodesToValidate.Count == 0) return;
            Read(systemContext, nodesToRead, values, errors, nodesToValidate, cache);
        }
        protected virtual void Read(ServerSystemContext context, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors, List<NodeHandle> nodesToValidate, IDictionary<NodeId, NodeState> cache)
        {
            foreach (NodeHandle handle in nodesToValidate)
            {
                NodeState node = ValidateNode(context, handle, cache);
                if (node == null) { errors[handle.Index] = StatusCodes.BadNodeIdUnknown; continue; }
                ReadValueId n = nodesToRead[handle.Index];
                errors[handle.Index] = node.ReadAttribute(context, n.AttributeId, n.ParsedIndexRange, n.DataEncoding, values[handle.Index]);
            }
        }

        // write
        public virtual void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            List<NodeHandle> nodesToValidate = new List<NodeHandle>();
            Dictionary<NodeId, NodeState> cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < nodesToWrite.Count; i++)
            {
                WriteValue w = nodesToWrite[i];
                if (w.Processed) continue;
                NodeHandle handle = GetManagerHandle(systemContext, w.NodeId, cache);
                if (handle == null) continue;
                w.Processed = true;
                handle.Index = i;
                if (!handle.Validated) { nodesToValidate.Add(handle); continue; }
                errors[i] = WriteNode(systemContext, handle.Node, w);
            }
            foreach (NodeHandle handle in nodesToValidate)
            {
                NodeState node = ValidateNode(systemContext, handle, cache);
                errors[handle.Index] = node == null ? new ServiceResult(StatusCodes.BadNodeIdUnknown) : WriteNode(systemContext, node, nodesToWrite[handle.Index]);
            }
        }
        private ServiceResult WriteNode(ServerSystemContext context, NodeState node, WriteValue w)
        {
            ServiceResult result = node.WriteAttribute(context, w.AttributeId, w.ParsedIndexRange, w.Value);
            if (ServiceResult.IsGood(result)) node.ClearChangeMasks(context, false);
            return result;
        }

        // call
        public virtual void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            for (int i = 0; i < methodsToCall.Count; i++)
            {
                CallMethodRequest request = methodsToCall[i];
                if (request.Processed) continue;
                NodeHandle handle = GetManagerHandle(systemContext, request.ObjectId, null);
                if (handle == null) continue;
                request.Processed = true;
                NodeState source = ValidateNode(systemContext, handle, null);
                if (source == null) { errors[i] = StatusCodes.BadNodeIdUnknown; continue; }
                // The object's own method first: a condition's are called by the id of their declaration, which all share.
                MethodState method = source.FindChild(systemContext, Find(request.MethodId)?.BrowseName) as MethodState ?? Find(request.MethodId) as MethodState;
                if (method == null) { errors[i] = StatusCodes.BadMethodInvalid; continue; }
                errors[i] = Call(systemContext, request, method, results[i]);
            }
        }
        protected virtual ServiceResult Call(ISystemContext context, CallMethodRequest methodToCall, MethodState method, CallMethodResult result)
        {
            List<ServiceResult> argumentErrors = new List<ServiceResult>();
            VariantCollection outputs = new VariantCollection();
            ServiceResult error = method.Call(context, methodToCall.ObjectId, methodToCall.InputArguments, argumentErrors, outputs);
            result.StatusCode = error?.StatusCode ?? StatusCodes.Good;
            result.OutputArguments = outputs;
            result.InputArgumentResults = new StatusCodeCollection(argumentErrors.Select(e => e?.StatusCode ?? StatusCodes.Good));
            return error;
        }

        // history
        public virtual void HistoryRead(OperationContext context, HistoryReadDetails details, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            List<NodeHandle> nodesToProcess = new List<NodeHandle>();
            Dictionary<NodeId, NodeState> cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                HistoryReadValueId n = nodesToRead[i];
                if (n.Processed) continue;
                NodeHandle handle = GetManagerHandle(systemContext, n.NodeId, cache);
                if (handle == null) continue;
                n.Processed = true;
                handle.Index = i;
                NodeState node = ValidateNode(systemContext, handle, cache);
                if (node == null) { errors[i] = StatusCodes.BadNodeIdUnknown; continue; }
                if (node is BaseVariableState v && (v.AccessLevel & AccessLevels.HistoryRead) == 0) { errors[i] = StatusCodes.BadHistoryOperationUnsupported; continue; }
                nodesToProcess.Add(handle);
            }
            if (nodesToProcess.Count == 0) return;
            if (releaseContinuationPoints) { foreach (NodeHandle h in nodesToProcess) errors[h.Index] = ServiceResult.Good; return; }
            switch (details)
            {
                case ReadRawModifiedDetails raw: HistoryReadRawModified(systemContext, raw, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache); break;
                case ReadProcessedDetails processed: HistoryReadProcessed(systemContext, processed, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache); break;
                case ReadAtTimeDetails atTime: HistoryReadAtTime(systemContext, atTime, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache); break;
                case ReadEventDetails events: HistoryReadEvents(systemContext, events, timestampsToReturn, nodesToRead, results, errors, nodesToProcess, cache); break;
                default: foreach (NodeHandle h in nodesToProcess) errors[h.Index] = StatusCodes.BadHistoryOperationInvalid; break;
            }
        }
        protected virtual void HistoryReadRawModified(ServerSystemContext context, ReadRawModifiedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        { foreach (NodeHandle h in nodesToProcess) errors[h.Index] = StatusCodes.BadHistoryOperationUnsupported; }
        protected virtual void HistoryReadProcessed(ServerSystemContext context, ReadProcessedDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        { foreach (NodeHandle h in nodesToProcess) errors[h.Index] = StatusCodes.BadHistoryOperationUnsupported; }
        protected virtual void HistoryReadAtTime(ServerSystemContext context, ReadAtTimeDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        { foreach (NodeHandle h in nodesToProcess) errors[h.Index] = StatusCodes.BadHistoryOperationUnsupported; }
        protected virtual void HistoryReadEvents(ServerSystemContext context, ReadEventDetails details, TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead, IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess, IDictionary<NodeId, NodeState> cache)
        { foreach (NodeHandle h in nodesToProcess) errors[h.Index] = StatusCodes.BadHistoryOperationUnsupported; }

        // monitored items
        public virtual void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval, TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults, IList<IMonitoredItem> monitoredItems, ref long globalIdCounter)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            Dictionary<NodeId, NodeState> cache = new Dictionary<NodeId, NodeState>();
            for (int i = 0; i < itemsToCreate.Count; i++)
            {
                MonitoredItemCreateRequest request = itemsToCreate[i];
                if (request.Processed) continue;
                NodeHandle handle = GetManagerHandle(systemContext, request.ItemToMonitor.NodeId, cache);
                if (handle == null) continue;
                request.Processed = true;
                if (ValidateNode(systemContext, handle, cache) == null) { errors[i] = StatusCodes.BadNodeIdUnknown; continue; }
                errors[i] = CreateMonitoredItem(systemContext, handle, subscriptionId, publishingInterval, context.DiagnosticsMask, timestampsToReturn, request, ref globalIdCounter, out MonitoringFilterResult filterResult, out IMonitoredItem item);
                filterResults[i] = filterResult;
                monitoredItems[i] = item;
            }
        }

        protected virtual ServiceResult CreateMonitoredItem(ServerSystemContext context, NodeHandle handle, uint subscriptionId, double publishingInterval, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequest itemToCreate, ref long globalIdCounter, out MonitoringFilterResult filterResult, out IMonitoredItem monitoredItem)
        {
            filterResult = null; monitoredItem = null;
            ReadValueId itemToMonitor = itemToCreate.ItemToMonitor;
            MonitoringParameters parameters = itemToCreate.RequestedParameters;
            MonitoringFilter filter = parameters.Filter?.Body as MonitoringFilter;
            if (itemToMonitor.AttributeId == Attributes.EventNotifier)
            {
                if (!(handle.Node is BaseObjectState obj) || (obj.EventNotifier & EventNotifiers.SubscribeToEvents) == 0) return StatusCodes.BadAttributeIdInvalid;
                if (!(filter is EventFilter)) return StatusCodes.BadEventFilterInvalid;
            }
            else if (!Attributes.IsValid(itemToMonitor.AttributeId)) return StatusCodes.BadAttributeIdInvalid;
            double samplingInterval = parameters.SamplingInterval < 0 ? publishingInterval : parameters.SamplingInterval;
            double minimum = handle.Node is BaseVariableState bv ? bv.MinimumSamplingInterval : 0;
            uint id = (uint)Interlocked.Increment(ref globalIdCounter);
            MonitoredItem item = new MonitoredItem(m_server, this, handle, subscriptionId, id, context.OperationContext?.Session, itemToMonitor, diagnosticsMasks, timestampsToReturn, itemToCreate.MonitoringMode, parameters.ClientHandle, filter, filter, null, samplingInterval, parameters.QueueSize, parameters.DiscardOldest, minimum);
            lock (m_lock)
            {
                if (!m_monitoredNodes.TryGetValue(handle.NodeId, out MonitoredNode2 node))
                {
                    node = new MonitoredNode2(this, handle.Node);
                    m_monitoredNodes[handle.NodeId] = node;
                    handle.Node.OnReportEvent += (ctx, e) => node.OnReportEvent(ctx, handle.Node, e);
                }
                handle.MonitoredNode = node;
                if (itemToMonitor.AttributeId == Attributes.EventNotifier) node.Add((IEventMonitoredItem)item);
                else node.Add((IDataChangeMonitoredItem2)item);
                m_monitoredItems[id] = item;
            }
            if (itemToMonitor.AttributeId != Attributes.EventNotifier)
            {
                ServiceResult initial = ReadInitialValue(context, handle, item);
                if (ServiceResult.IsBad(initial) && initial.StatusCode != StatusCodes.BadWaitingForInitialData) item.QueueValue(new DataValue(initial.StatusCode), initial);
            }
            OnMonitoredItemCreated(context, handle, item);
            monitoredItem = item;
            return ServiceResult.Good;
        }
        protected virtual void OnMonitoredItemCreated(ServerSystemContext context, NodeHandle handle, MonitoredItem monitoredItem) { }

        /// <summary>Reads the current value of the watched attribute and queues it on the new item.</summary>
        protected virtual ServiceResult ReadInitialValue(ISystemContext context, NodeHandle handle, IDataChangeMonitoredItem2 monitoredItem)
        {
            DataValue value = new DataValue();
            MonitoredItem m = monitoredItem as MonitoredItem;
            ServiceResult error = handle.Node.ReadAttribute(context, monitoredItem.AttributeId, m?.IndexRange ?? NumericRange.Empty, m?.DataEncoding, value);
            monitoredItem.QueueValue(value, error, true);
            return error;
        }

        public virtual void ModifyMonitoredItems(OperationContext context, TimestampsToReturn timestampsToReturn, IList<IMonitoredItem> monitoredItems, IList<MonitoredItemModifyRequest> itemsToModify, IList<ServiceResult> errors, IList<MonitoringFilterResult> filterResults)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                if (itemsToModify[i].Processed) continue;
                NodeHandle handle = monitoredItems[i].ManagerHandle as NodeHandle;
                if (handle == null || !IsNodeIdInNamespace(handle.NodeId)) continue;
                itemsToModify[i].Processed = true;
                errors[i] = ModifyMonitoredItem(systemContext, context.DiagnosticsMask, timestampsToReturn, monitoredItems[i], itemsToModify[i], handle, out MonitoringFilterResult fr);
                filterResults[i] = fr;
            }
        }
        protected virtual ServiceResult ModifyMonitoredItem(ServerSystemContext context, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, IMonitoredItem monitoredItem, MonitoredItemModifyRequest itemToModify, NodeHandle handle, out MonitoringFilterResult filterResult)
        {
            filterResult = null;
            if (!(monitoredItem is MonitoredItem item)) return StatusCodes.BadMonitoredItemIdInvalid;
            MonitoringParameters p = itemToModify.RequestedParameters;
            MonitoringFilter filter = p.Filter?.Body as MonitoringFilter;
            return item.Modify(diagnosticsMasks, timestampsToReturn, p.ClientHandle, filter, filter, null, p.SamplingInterval < 0 ? item.SamplingInterval : p.SamplingInterval, p.QueueSize, p.DiscardOldest);
        }

        public virtual void DeleteMonitoredItems(OperationContext context, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                if (processedItems[i]) continue;
                NodeHandle handle = monitoredItems[i].ManagerHandle as NodeHandle;
                if (handle == null || !IsNodeIdInNamespace(handle.NodeId)) continue;
                processedItems[i] = true;
                errors[i] = DeleteMonitoredItem(systemContext, monitoredItems[i], handle);
            }
        }
        protected virtual ServiceResult DeleteMonitoredItem(ServerSystemContext context, IMonitoredItem monitoredItem, NodeHandle handle)
        {
            lock (m_lock)
            {
                if (!m_monitoredItems.Remove(monitoredItem.Id)) return StatusCodes.BadMonitoredItemIdInvalid;
                if (m_monitoredNodes.TryGetValue(handle.NodeId, out MonitoredNode2 node))
                {
                    if (monitoredItem is IDataChangeMonitoredItem2 d && monitoredItem.MonitoredItemType == MonitoredItemTypeMask.DataChange) node.Remove(d);
                    if (monitoredItem is IEventMonitoredItem e && monitoredItem.MonitoredItemType != MonitoredItemTypeMask.DataChange) node.Remove(e);
                    if (!node.HasMonitoredItems) m_monitoredNodes.Remove(handle.NodeId);
                }
            }
            return ServiceResult.Good;
        }

        public virtual void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            for (int i = 0; i < monitoredItems.Count; i++)
            {
                if (processedItems[i]) continue;
                NodeHandle handle = monitoredItems[i].ManagerHandle as NodeHandle;
                if (handle == null || !IsNodeIdInNamespace(handle.NodeId)) continue;
                processedItems[i] = true;
                errors[i] = SetMonitoringMode(systemContext, monitoredItems[i], monitoringMode, handle);
            }
        }
        protected virtual ServiceResult SetMonitoringMode(ServerSystemContext context, IMonitoredItem monitoredItem, MonitoringMode monitoringMode, NodeHandle handle)
            => monitoredItem is MonitoredItem item ? item.SetMonitoringMode(monitoringMode) : new ServiceResult(StatusCodes.BadMonitoredItemIdInvalid);

        // events
        public virtual ServiceResult SubscribeToEvents(OperationContext context, object sourceId, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            ServerSystemContext systemContext = m_systemContext.Copy(context);
            NodeHandle handle = sourceId as NodeHandle ?? (sourceId is NodeId id ? GetManagerHandle(systemContext, id, null) : null);
            if (handle == null || ValidateNode(systemContext, handle, null) == null) return StatusCodes.BadNodeIdInvalid;
            return SubscribeToEvents(systemContext, handle.Node, monitoredItem, unsubscribe);
        }
        protected virtual ServiceResult SubscribeToEvents(ServerSystemContext context, NodeState source, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            lock (m_lock)
            {
                if (!m_monitoredNodes.TryGetValue(source.NodeId, out MonitoredNode2 node))
                {
                    if (unsubscribe) return ServiceResult.Good;
                    node = new MonitoredNode2(this, source);
                    m_monitoredNodes[source.NodeId] = node;
                    source.OnReportEvent += (ctx, e) => node.OnReportEvent(ctx, source, e);
                }
                if (unsubscribe) node.Remove(monitoredItem); else node.Add(monitoredItem);
            }
            return ServiceResult.Good;
        }
        public virtual ServiceResult SubscribeToAllEvents(OperationContext context, uint subscriptionId, IEventMonitoredItem monitoredItem, bool unsubscribe)
        {
            lock (m_lock)
            {
                if (unsubscribe) m_allEventItems.Remove(monitoredItem);
                else if (!m_allEventItems.Contains(monitoredItem)) m_allEventItems.Add(monitoredItem);
            }
            return ServiceResult.Good;
        }
        /// <summary>Sends the current state of every retained condition to the items.</summary>
        public virtual ServiceResult ConditionRefresh(OperationContext context, IList<IEventMonitoredItem> monitoredItems)
        {
            List<ConditionState> conditions;
            lock (m_lock) conditions = m_predefinedNodes.Values.OfType<ConditionState>().Where(c => c.Retain.Value).ToList();
            foreach (IEventMonitoredItem item in monitoredItems) foreach (ConditionState c in conditions) item.QueueEvent(c);
            return ServiceResult.Good;
        }

        public virtual void SessionClosing(OperationContext context, NodeId sessionId, bool deleteSubscriptions)
        {
            if (!deleteSubscriptions) return;
            lock (m_lock)
            {
                foreach (IMonitoredItem item in m_monitoredItems.Values.Where(m => m.Session?.Id == sessionId).ToList())
                {
                    m_monitoredItems.Remove(item.Id);
                    if (item.ManagerHandle is NodeHandle h && m_monitoredNodes.TryGetValue(h.NodeId, out MonitoredNode2 node))
                    {
                        if (item is IDataChangeMonitoredItem2 d) node.Remove(d);
                        if (item is IEventMonitoredItem e) node.Remove(e);
                        if (!node.HasMonitoredItems) m_monitoredNodes.Remove(h.NodeId);
                    }
                }
                m_allEventItems.RemoveAll(i => i.Session?.Id == sessionId);
            }
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class NodeIdDictionary<T> : Dictionary<NodeId, T>
    {
        public NodeIdDictionary() { }
        public NodeIdDictionary(IDictionary<NodeId, T> source) : base(source) { }
    }

    public struct LocalReference
    {
        public LocalReference(NodeId sourceId, NodeId referenceTypeId, bool isInverse, NodeId targetId) { SourceId = sourceId; ReferenceTypeId = referenceTypeId; IsInverse = isInverse; TargetId = targetId; }
        public NodeId SourceId { get; }
        public NodeId ReferenceTypeId { get; }
        public bool IsInverse { get; }
        public NodeId TargetId { get; }
    }
}
