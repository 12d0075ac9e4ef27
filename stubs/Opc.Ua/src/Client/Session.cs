// Stands in for the OPC UA .NET stack: the client side (Opc.Ua.Client) - Session with its services, keep-alive and
// notification events, Subscription, MonitoredItem and their notifications, Browser and reconnect handler. Every
// service call goes through the stand-in's transport (UaTransport); without a server on the endpoint it fails with
// the status an unreachable server gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    public delegate void KeepAliveEventHandler(ISession session, KeepAliveEventArgs e);
    public delegate void NotificationEventHandler(ISession session, NotificationEventArgs e);
    public delegate void PublishErrorEventHandler(ISession session, PublishErrorEventArgs e);

    /// <summary>The session as its event handlers see it.</summary>
    public interface ISession : IDisposable
    {
        string SessionName { get; }
        NodeId SessionId { get; }
        bool Connected { get; }
        IEnumerable<Subscription> Subscriptions { get; }
    }

    public class KeepAliveEventArgs : EventArgs
    {
        public KeepAliveEventArgs(ServiceResult status, ServerState currentState, DateTime currentTime) { Status = status; CurrentState = currentState; CurrentTime = currentTime; }
        public ServiceResult Status { get; }
        public ServerState CurrentState { get; }
        public DateTime CurrentTime { get; }
        public bool CancelKeepAlive { get; set; }
    }
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(Subscription subscription, NotificationMessage message, IList<string> stringTable) { Subscription = subscription; NotificationMessage = message; StringTable = stringTable; }
        public Subscription Subscription { get; }
        public NotificationMessage NotificationMessage { get; }
        public IList<string> StringTable { get; }
    }
    public class PublishErrorEventArgs : EventArgs
    {
        public PublishErrorEventArgs(ServiceResult status) { Status = status; }
        public PublishErrorEventArgs(ServiceResult status, uint subscriptionId, uint sequenceNumber) : this(status) { SubscriptionId = subscriptionId; SequenceNumber = sequenceNumber; }
        public ServiceResult Status { get; }
        public uint SubscriptionId { get; }
        public uint SequenceNumber { get; }
    }

    public enum SessionEventReason { ItemsAdded, ItemsModified, ItemsRemoved, SubscriptionAdded, SubscriptionModified, SubscriptionRemoved, SubscriptionSet }

    public class SessionDiagnostics
    {
        public DateTime CreateTime { get; internal set; }
        public int ReconnectCount { get; internal set; }
    }

    /// <summary>A session with a UA server.</summary>
    public class Session : ISession
    {
        private readonly object m_lock = new object();
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();
        private Timer m_keepAliveTimer;
        private Timer m_publishTimer;
        private NodeId m_authenticationToken = NodeId.Null;
        private bool m_keepAliveGood;
        private bool m_connected;
        private bool m_disposed;

        protected Session(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, X509Certificate2 clientCertificate)
        {
            Configuration = configuration;
            ConfiguredEndpoint = endpoint;
            Endpoint = endpoint?.Description;
            ClientCertificate = clientCertificate;
            NamespaceUris = new NamespaceTable();
            ServerUris = new StringTable();
            Factory = EncodeableFactory.GlobalFactory;
            SystemContext = new SystemContext { NamespaceUris = NamespaceUris, ServerUris = ServerUris, EncodeableFactory = Factory };
            SessionDiagnostics = new SessionDiagnostics { CreateTime = DateTime.UtcNow };
        }

        public ApplicationConfiguration Configuration { get; }
        public ConfiguredEndpoint ConfiguredEndpoint { get; }
        public EndpointDescription Endpoint { get; }
        public X509Certificate2 ClientCertificate { get; }
        public string SessionName { get; private set; }
        public NodeId SessionId { get; private set; } = NodeId.Null;
        public NodeId Id => SessionId;
        public IUserIdentity Identity { get; private set; }
        public UserIdentityToken IdentityToken => Identity?.GetIdentityToken();
        public double SessionTimeout { get; private set; }
        public int OperationTimeout { get; set; } = 120000;
        public int KeepAliveInterval { get; set; } = 5000;
        public bool KeepAliveStopped => !m_connected || !m_keepAliveGood;
        public DateTime LastKeepAliveTime { get; private set; }
        public int OutstandingRequestCount => 0;
        public bool Connected => m_connected;
        public bool Disposed => m_disposed;
        public NamespaceTable NamespaceUris { get; }
        public StringTable ServerUris { get; }
        public EncodeableFactory Factory { get; }
        public SystemContext SystemContext { get; }
        public SessionDiagnostics SessionDiagnostics { get; }
        public Session TransportChannel => m_connected ? this : null;
        public object Handle { get; set; }
        public NodeCache NodeCache => m_nodeCache ?? (m_nodeCache = new NodeCache(this));
        private NodeCache m_nodeCache;
        public IEnumerable<Subscription> Subscriptions { get { lock (m_lock) return m_subscriptions.ToArray(); } }
        public int SubscriptionCount { get { lock (m_lock) return m_subscriptions.Count; } }
        public bool DeleteSubscriptionsOnClose { get; set; } = true;

        public event KeepAliveEventHandler KeepAlive;
        public event NotificationEventHandler Notification;
        public event PublishErrorEventHandler PublishError;
        public event EventHandler SubscriptionsChanged;
        public event EventHandler SessionClosing;

        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
            => Create(configuration, endpoint, updateBeforeConnect, false, sessionName, sessionTimeout, identity, preferredLocales);
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, bool checkDomain, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
            => Task.Run(() => Open(configuration, endpoint, sessionName, sessionTimeout, identity));
        public static Task<Session> Create(object sender, ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
            => Create(configuration, endpoint, updateBeforeConnect, sessionName, sessionTimeout, identity, preferredLocales);

        private static Session Open(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, string sessionName, uint sessionTimeout, IUserIdentity identity)
        {
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));
            X509Certificate2 certificate = configuration?.SecurityConfiguration?.ApplicationCertificate?.Certificate;
            Session session = new Session(configuration, endpoint, certificate);
            session.Open(sessionName, sessionTimeout, identity);
            return session;
        }

        /// <summary>Opens this session on its endpoint (used by sessions of derived types).</summary>
        protected void Open(string sessionName, uint sessionTimeout, IUserIdentity identity)
        {
            if (ConfiguredEndpoint == null) throw new ArgumentNullException("endpoint");
            SessionName = sessionName;
            SessionTimeout = sessionTimeout;
            Identity = identity ?? new UserIdentity();
            OperationTimeout = ConfiguredEndpoint.Configuration?.OperationTimeout ?? Configuration?.TransportQuotas?.OperationTimeout ?? 120000;
            CreateAndActivate();
            m_keepAliveGood = true;
            LastKeepAliveTime = DateTime.UtcNow;
            m_keepAliveTimer = new Timer(_ => OnKeepAlive(), null, KeepAliveInterval, Timeout.Infinite);
            m_publishTimer = new Timer(_ => OnPublish(), null, 100, Timeout.Infinite);
        }

        /// <summary>Creates the session on the server and activates it with the user identity.</summary>
        private void CreateAndActivate()
        {
            ApplicationDescription client = new ApplicationDescription { ApplicationName = Configuration?.ApplicationName, ApplicationUri = Configuration?.ApplicationUri, ProductUri = Configuration?.ProductUri, ApplicationType = ApplicationType.Client };
            object[] created = UaTransport.Call(ConfiguredEndpoint.EndpointUrl, OperationTimeout, "CreateSession", new RequestHeader { Timestamp = DateTime.UtcNow }, client,
                Endpoint?.Server?.ApplicationUri, ConfiguredEndpoint.EndpointUrl.ToString(), SessionName, Guid.NewGuid().ToByteArray(), ClientCertificate?.RawData, SessionTimeout, 0u);
            SessionId = (NodeId)created[1];
            m_authenticationToken = (NodeId)created[2];
            SessionTimeout = (double)created[3];
            Invoke("ActivateSession", new SignatureData(), new SignedSoftwareCertificateCollection(), new StringCollection(), new ExtensionObject(Identity.GetIdentityToken()), new SignatureData());
            m_connected = true;
        }

        /// <summary>Reads the server's state at the keep-alive interval and reports it.</summary>
        private void OnKeepAlive()
        {
            if (m_disposed || !m_connected) return;
            try
            {
                DataValue state = ReadValue(VariableIds.Server_ServerStatus_State);
                m_keepAliveGood = true;
                RaiseKeepAlive(ServiceResult.Good, (ServerState)Convert.ToInt32(state.Value));
            }
            catch (ServiceResultException e)
            {
                m_keepAliveGood = false;
                try { KeepAlive?.Invoke(this, new KeepAliveEventArgs(e.Result, ServerState.Unknown, DateTime.UtcNow)); }
                catch (Exception he) { Utils.Trace(he, "Error in a keep-alive handler."); }
            }
            catch (Exception e) { Utils.Trace(e, "Error in a keep-alive handler."); }
            lock (m_lock) m_keepAliveTimer?.Change(Math.Max(100, KeepAliveInterval), Timeout.Infinite);
        }

        /// <summary>Collects the messages of the session's subscriptions, as often as the fastest of them publishes.</summary>
        private void OnPublish()
        {
            if (m_disposed || !m_connected) return;
            Subscription[] subscriptions = Subscriptions.Where(s => s.Created).ToArray();
            if (subscriptions.Length > 0)
            {
                try
                {
                    bool more = true;
                    while (more && m_connected)
                    {
                        object[] r = Invoke("Publish");
                        more = (bool)r[2];
                        if (!(r[3] is NotificationMessage message)) continue;
                        // An error in a handler of the notifications is the handler's: publishing goes on.
                        try { subscriptions.FirstOrDefault(s => s.Id == (uint)r[1])?.SaveMessage(message); }
                        catch (Exception e) when (!(e is ServiceResultException)) { Utils.Trace(e, "Error in a notification handler."); }
                    }
                }
                catch (ServiceResultException e) { PublishError?.Invoke(this, new PublishErrorEventArgs(e.Result)); }
            }
            int period = subscriptions.Length == 0 ? 100 : Math.Max(50, (int)Math.Min(1000, subscriptions.Min(s => s.CurrentPublishingInterval)) / 2);
            lock (m_lock) m_publishTimer?.Change(period, Timeout.Infinite);
        }

        /// <summary>A new session on the template's endpoint, with the same identity and copies of its subscriptions.</summary>
        public static Session Recreate(Session template)
        {
            Session session = new Session(template.Configuration, template.ConfiguredEndpoint, template.ClientCertificate);
            session.Open(template.SessionName, (uint)template.SessionTimeout, template.Identity);
            session.CopySubscriptions(template);
            return session;
        }

        /// <summary>Adds a copy of each of the template's subscriptions, with their event handlers.</summary>
        protected void CopySubscriptions(Session template)
        {
            foreach (Subscription subscription in template.Subscriptions) AddSubscription(new Subscription(subscription, true));
        }

        /// <summary>Calls a service of the server for this session: returns its response header and out values.</summary>
        internal object[] Invoke(string service, params object[] args)
        {
            if (m_disposed) throw new ServiceResultException(StatusCodes.BadSessionClosed, "The session is closed.");
            object[] request = new object[] { new RequestHeader { AuthenticationToken = m_authenticationToken, Timestamp = DateTime.UtcNow, TimeoutHint = (uint)Math.Max(0, OperationTimeout) } }.Concat(args).ToArray();
            return UaTransport.Call(ConfiguredEndpoint?.EndpointUrl, OperationTimeout, service, request);
        }

        /// <summary>Activates the session again; if the server lost it, opens a new one and creates its subscriptions again.</summary>
        public void Reconnect()
        {
            try { Invoke("ActivateSession", new SignatureData(), new SignedSoftwareCertificateCollection(), new StringCollection(), new ExtensionObject(Identity.GetIdentityToken()), new SignatureData()); }
            catch (ServiceResultException e) when (e.StatusCode == StatusCodes.BadSessionIdInvalid)
            {
                CreateAndActivate();
                foreach (Subscription subscription in Subscriptions.Where(s => s.Created)) { subscription.Reset(); subscription.Create(); }
            }
            m_connected = true;
            m_keepAliveGood = true;
            SessionDiagnostics.ReconnectCount++;
        }
        public StatusCode Close() => Close(OperationTimeout);
        public StatusCode Close(int timeout)
        {
            SessionClosing?.Invoke(this, EventArgs.Empty);
            lock (m_lock)
            {
                m_keepAliveTimer?.Dispose(); m_keepAliveTimer = null;
                m_publishTimer?.Dispose(); m_publishTimer = null;
            }
            bool wasConnected = m_connected;
            if (wasConnected && !m_disposed)
            {
                try { Invoke("CloseSession", DeleteSubscriptionsOnClose); }
                catch (ServiceResultException) { }
            }
            m_connected = false;
            lock (m_lock) m_subscriptions.Clear();
            return wasConnected ? StatusCodes.Good : StatusCodes.BadNotConnected;
        }
        public void Dispose() { if (!m_disposed) { Close(); m_disposed = true; } }

        public bool AddSubscription(Subscription subscription)
        {
            lock (m_lock)
            {
                if (m_subscriptions.Contains(subscription)) return false;
                subscription.Session = this;
                m_subscriptions.Add(subscription);
            }
            SubscriptionsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        public bool RemoveSubscription(Subscription subscription)
        {
            if (subscription == null) return false;
            if (subscription.Created) subscription.Delete(false);
            bool removed;
            lock (m_lock) removed = m_subscriptions.Remove(subscription);
            if (removed) { subscription.Session = null; SubscriptionsChanged?.Invoke(this, EventArgs.Empty); }
            return removed;
        }
        public bool RemoveSubscriptions(IEnumerable<Subscription> subscriptions) { bool all = true; foreach (Subscription s in subscriptions.ToList()) all &= RemoveSubscription(s); return all; }

        internal void RaiseNotification(Subscription subscription, NotificationMessage message) => Notification?.Invoke(this, new NotificationEventArgs(subscription, message, null));
        internal void RaisePublishError(ServiceResult status) => PublishError?.Invoke(this, new PublishErrorEventArgs(status));
        internal void RaiseKeepAlive(ServiceResult status, ServerState state) { LastKeepAliveTime = DateTime.UtcNow; KeepAlive?.Invoke(this, new KeepAliveEventArgs(status, state, DateTime.UtcNow)); }

        // services

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("Browse", view, requestedMaxReferencesPerNode, nodesToBrowse);
            results = (BrowseResultCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse, uint maxResultsToReturn, BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes, uint nodeClassMask, out byte[] continuationPoint, out ReferenceDescriptionCollection references)
        {
            BrowseDescriptionCollection nodes = new BrowseDescriptionCollection { new BrowseDescription { NodeId = nodeToBrowse, BrowseDirection = browseDirection, ReferenceTypeId = referenceTypeId, IncludeSubtypes = includeSubtypes, NodeClassMask = nodeClassMask, ResultMask = (uint)BrowseResultMask.All } };
            ResponseHeader header = Browse(requestHeader, view, maxResultsToReturn, nodes, out BrowseResultCollection results, out _);
            if (StatusCode.IsBad(results[0].StatusCode)) throw new ServiceResultException(results[0].StatusCode);
            continuationPoint = results[0].ContinuationPoint;
            references = results[0].References;
            return header;
        }
        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoints, ByteStringCollection continuationPoints, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("BrowseNext", releaseContinuationPoints, continuationPoints);
            results = (BrowseResultCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint, byte[] continuationPoint, out byte[] revisedContinuationPoint, out ReferenceDescriptionCollection references)
        {
            ResponseHeader header = BrowseNext(requestHeader, releaseContinuationPoint, new ByteStringCollection { continuationPoint }, out BrowseResultCollection results, out _);
            revisedContinuationPoint = results[0].ContinuationPoint;
            references = results[0].References;
            return header;
        }
        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("Read", maxAge, timestampsToReturn, nodesToRead);
            results = (DataValueCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public DataValue ReadValue(NodeId nodeId)
        {
            Read(null, 0, TimestampsToReturn.Both, new ReadValueIdCollection { new ReadValueId { NodeId = nodeId, AttributeId = Attributes.Value } }, out DataValueCollection results, out _);
            if (StatusCode.IsBad(results[0].StatusCode)) throw new ServiceResultException(results[0].StatusCode);
            return results[0];
        }
        public object ReadValue(NodeId nodeId, Type expectedType) => ReadValue(nodeId).GetValue(expectedType);
        public void ReadValues(IList<NodeId> variableIds, IList<Type> expectedTypes, out List<object> values, out List<ServiceResult> errors)
        {
            ReadValueIdCollection nodes = new ReadValueIdCollection(variableIds.Select(id => new ReadValueId { NodeId = id, AttributeId = Attributes.Value }));
            Read(null, 0, TimestampsToReturn.Both, nodes, out DataValueCollection results, out _);
            values = new List<object>(); errors = new List<ServiceResult>();
            for (int i = 0; i < results.Count; i++)
            {
                values.Add(StatusCode.IsBad(results[i].StatusCode) ? null : results[i].Value);
                errors.Add(StatusCode.IsBad(results[i].StatusCode) ? new ServiceResult(results[i].StatusCode) : ServiceResult.Good);
            }
        }
        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("Write", nodesToWrite);
            results = (StatusCodeCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("Call", methodsToCall);
            results = (CallMethodResultCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public IList<object> Call(NodeId objectId, NodeId methodId, params object[] args)
        {
            CallMethodRequest request = new CallMethodRequest { ObjectId = objectId, MethodId = methodId };
            if (args != null) foreach (object a in args) request.InputArguments.Add(new Variant(a));
            Call(null, new CallMethodRequestCollection { request }, out CallMethodResultCollection results, out _);
            if (StatusCode.IsBad(results[0].StatusCode)) throw new ServiceResultException(results[0].StatusCode);
            return results[0].OutputArguments.Select(v => v.Value).ToList();
        }
        public ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("HistoryRead", historyReadDetails, timestampsToReturn, releaseContinuationPoints, nodesToRead);
            results = (HistoryReadResultCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public ResponseHeader TranslateBrowsePathsToNodeIds(RequestHeader requestHeader, BrowsePathCollection browsePaths, out BrowsePathResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            object[] r = Invoke("TranslateBrowsePathsToNodeIds", browsePaths);
            results = (BrowsePathResultCollection)r[1];
            diagnosticInfos = (DiagnosticInfoCollection)r[2];
            return (ResponseHeader)r[0];
        }
        public void FetchNamespaceTables()
        {
            DataValue ns = ReadValue(VariableIds.Server_NamespaceArray);
            if (ns.Value is string[] uris) NamespaceUris.Update(uris);
        }
        public Node ReadNode(NodeId nodeId)
        {
            ReadValueIdCollection nodes = new ReadValueIdCollection();
            foreach (uint a in new[] { Attributes.NodeClass, Attributes.BrowseName, Attributes.DisplayName, Attributes.Description })
                nodes.Add(new ReadValueId { NodeId = nodeId, AttributeId = a });
            Read(null, 0, TimestampsToReturn.Neither, nodes, out DataValueCollection values, out _);
            if (StatusCode.IsBad(values[0].StatusCode)) throw new ServiceResultException(values[0].StatusCode);
            NodeClass nodeClass = (NodeClass)Convert.ToInt32(values[0].Value);
            Node node = nodeClass == NodeClass.Variable ? new VariableNode() : new Node();
            node.NodeId = nodeId; node.NodeClass = nodeClass; node.BrowseName = values[1].Value as QualifiedName; node.DisplayName = values[2].Value as LocalizedText; node.Description = values[3].Value as LocalizedText;
            if (node is VariableNode variable)
            {
                ReadValueIdCollection more = new ReadValueIdCollection();
                foreach (uint a in new[] { Attributes.Value, Attributes.DataType, Attributes.AccessLevel })
                    more.Add(new ReadValueId { NodeId = nodeId, AttributeId = a });
                Read(null, 0, TimestampsToReturn.Both, more, out DataValueCollection attributes, out _);
                variable.Value = attributes[0];
                variable.DataType = attributes[1].Value as NodeId;
                variable.AccessLevel = attributes[2].Value == null ? (byte)0 : Convert.ToByte(attributes[2].Value);
            }
            return node;
        }

        // history continuation points kept on the session between calls
        private readonly Dictionary<string, object> m_historyContinuationPoints = new Dictionary<string, object>();
        public void SaveHistoryContinuationPoint(byte[] continuationPoint, object state) { lock (m_lock) m_historyContinuationPoints[Convert.ToBase64String(continuationPoint ?? new byte[0])] = state; }
        public object RestoreHistoryContinuationPoint(byte[] continuationPoint)
        {
            lock (m_lock)
            {
                string key = Convert.ToBase64String(continuationPoint ?? new byte[0]);
                if (!m_historyContinuationPoints.TryGetValue(key, out object state)) return null;
                m_historyContinuationPoints.Remove(key);
                return state;
            }
        }
    }

    /// <summary>Nodes read from the server, kept for later look-ups.</summary>
    public class NodeCache
    {
        private readonly Session m_session;
        private readonly Dictionary<NodeId, Node> m_nodes = new Dictionary<NodeId, Node>();
        public NodeCache(Session session) { m_session = session; }
        public Node Find(ExpandedNodeId nodeId)
        {
            NodeId id = ExpandedNodeId.ToNodeId(nodeId, m_session.NamespaceUris);
            if (NodeId.IsNull(id)) return null;
            lock (m_nodes) if (m_nodes.TryGetValue(id, out Node cached)) return cached;
            Node node;
            try { node = m_session.ReadNode(id); } catch (ServiceResultException) { return null; }
            lock (m_nodes) m_nodes[id] = node;
            return node;
        }
        public void Clear() { lock (m_nodes) m_nodes.Clear(); }
    }


    /// <summary>The attributes of a node as read by a client.</summary>
    public class Node : INode
    {
        ExpandedNodeId INode.NodeId => NodeId;
        public NodeId NodeId { get; set; }
        public NodeClass NodeClass { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
        public override string ToString() => DisplayName?.Text ?? BrowseName?.Name ?? NodeId?.ToString();
    }

    /// <summary>A variable node with its value, data type and access level.</summary>
    public class VariableNode : Node
    {
        public DataValue Value { get; set; }
        public NodeId DataType { get; set; }
        public byte AccessLevel { get; set; }
    }

    /// <summary>Browses a session's address space with fixed settings, following continuation points.</summary>
    public class Browser
    {
        public Browser() { }
        public Browser(Session session) { Session = session; }
        public Session Session { get; set; }
        public ViewDescription View { get; set; }
        public uint MaxReferencesReturned { get; set; }
        public BrowseDirection BrowseDirection { get; set; } = BrowseDirection.Forward;
        public NodeId ReferenceTypeId { get; set; } = ReferenceTypeIds.HierarchicalReferences;
        public bool IncludeSubtypes { get; set; } = true;
        public int NodeClassMask { get; set; }
        public uint ResultMask { get; set; } = (uint)BrowseResultMask.All;
        public bool ContinueUntilDone { get; set; } = true;
        public event BrowserEventHandler MoreReferences;
        public ReferenceDescriptionCollection Browse(ExpandedNodeId nodeId) => Browse(ExpandedNodeId.ToNodeId(nodeId, Session?.NamespaceUris));
        public ReferenceDescriptionCollection Browse(NodeId nodeId)
        {
            if (Session == null) throw new ServiceResultException(StatusCodes.BadServerNotConnected, "Cannot browse if not connected to a server.");
            Session.Browse(null, View, nodeId, MaxReferencesReturned, BrowseDirection, ReferenceTypeId, IncludeSubtypes, (uint)NodeClassMask, out byte[] cp, out ReferenceDescriptionCollection refs);
            ReferenceDescriptionCollection all = new ReferenceDescriptionCollection(refs);
            while (cp != null && cp.Length > 0)
            {
                if (MoreReferences != null)
                {
                    BrowserEventArgs args = new BrowserEventArgs(all);
                    MoreReferences(this, args);
                    if (args.Cancel) break;
                    ContinueUntilDone = ContinueUntilDone || args.ContinueUntilDone;
                }
                if (!ContinueUntilDone) break;
                Session.BrowseNext(null, false, cp, out cp, out refs);
                all.AddRange(refs);
            }
            return all;
        }
    }

    public delegate void BrowserEventHandler(Browser sender, BrowserEventArgs e);
    public class BrowserEventArgs : EventArgs
    {
        public BrowserEventArgs(ReferenceDescriptionCollection references) { References = references; }
        public ReferenceDescriptionCollection References { get; }
        public bool Cancel { get; set; }
        public bool ContinueUntilDone { get; set; }
    }

    public delegate void ReconnectHandlerEventHandler(object sender, EventArgs e);

    /// <summary>Retries Reconnect on a session until it succeeds, then raises the callback.</summary>
    public class SessionReconnectHandler : IDisposable
    {
        private Timer m_timer;
        private EventHandler m_callback;
        public Session Session { get; private set; }
        public void BeginReconnect(Session session, int reconnectPeriod, EventHandler callback)
        {
            Session = session; m_callback = callback;
            m_timer = new Timer(_ =>
            {
                try { Session.Reconnect(); m_timer?.Dispose(); m_timer = null; m_callback?.Invoke(this, EventArgs.Empty); }
                catch (ServiceResultException) { m_timer?.Change(reconnectPeriod, Timeout.Infinite); }
            }, null, reconnectPeriod, Timeout.Infinite);
        }
        public void Dispose() { m_timer?.Dispose(); m_timer = null; }
    }
}
