// Stands in for the OPC UA .NET stack: the server host (ServerBase, StandardServer), the server's internal state
// (IServerInternal), sessions, diagnostics and the aggregate calculators used for processed history.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Opc.Ua.Server;

namespace Opc.Ua
{
    /// <summary>The base of a UA server application: holds its configuration and validator and starts and stops it.</summary>
    public abstract class ServerBase : IDisposable
    {
        public ApplicationConfiguration Configuration { get; private set; }
        // A server may put its own validator in this field (by reflection) while it creates its node managers.
        private CertificateValidator m_certificateValidator;
        public CertificateValidator CertificateValidator { get => m_certificateValidator; private set => m_certificateValidator = value; }
        public bool IsRunning { get; private set; }
        public IList<EndpointDescription> Endpoints { get; private set; } = new List<EndpointDescription>();

        /// <summary>Starts the server with that configuration: validator, base addresses, then the server's own start-up.</summary>
        public void Start(ApplicationConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            Configuration = configuration;
            CertificateValidator = configuration.CertificateValidator ?? new CertificateValidator();
            CertificateValidator.Update(configuration).Wait();
            OnServerStarting(configuration);
            List<EndpointDescription> endpoints = new List<EndpointDescription>();
            ApplicationDescription description = new ApplicationDescription { ApplicationName = configuration.ApplicationName, ApplicationUri = configuration.ApplicationUri, ProductUri = configuration.ProductUri, ApplicationType = configuration.ApplicationType };
            foreach (string address in configuration.ServerConfiguration?.BaseAddresses ?? new StringCollection())
            {
                description.DiscoveryUrls.Add(address);
                IEnumerable<ServerSecurityPolicy> policies = configuration.ServerConfiguration.SecurityPolicies.Count > 0 ? configuration.ServerConfiguration.SecurityPolicies : new ServerSecurityPolicyCollection { new ServerSecurityPolicy() };
                foreach (ServerSecurityPolicy p in policies)
                    endpoints.Add(new EndpointDescription { EndpointUrl = address, Server = description, SecurityMode = p.SecurityMode, SecurityPolicyUri = p.SecurityPolicyUri, SecurityLevel = p.SecurityLevel, UserIdentityTokens = configuration.ServerConfiguration.UserTokenPolicies });
            }
            Endpoints = endpoints;
            StartApplication(configuration);
            UaListener.Register(this, configuration.ServerConfiguration?.BaseAddresses ?? new StringCollection());
            IsRunning = true;
            OnServerStarted(null);
        }

        public virtual void Stop()
        {
            if (!IsRunning) return;
            UaListener.Unregister(this);
            OnServerStopping();
            IsRunning = false;
        }

        protected virtual void OnServerStarting(ApplicationConfiguration configuration) { }
        protected virtual void StartApplication(ApplicationConfiguration configuration) { }
        protected virtual void OnServerStarted(IServerInternal server) { }
        protected virtual void OnServerStopping() { }
        public virtual EndpointDescriptionCollection GetEndpoints() => new EndpointDescriptionCollection(Endpoints);
        /// <summary>The description of this server, as a discovery client finds it.</summary>
        public virtual ApplicationDescriptionCollection FindServers() => new ApplicationDescriptionCollection(Endpoints.Select(e => e.Server).Distinct().Take(1));
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { if (disposing) Stop(); }
    }
}

namespace Opc.Ua.Server
{
    public class ServerProperties
    {
        public string ManufacturerName { get; set; }
        public string ProductName { get; set; }
        public string ProductUri { get; set; }
        public string SoftwareVersion { get; set; }
        public string BuildNumber { get; set; }
        public DateTime BuildDate { get; set; }
        public string DatatypeAssemblies { get; set; }
    }

    public class ServerDiagnosticsSummaryDataType
    {
        public uint ServerViewCount { get; set; }
        public uint CurrentSessionCount { get; set; }
        public uint CumulatedSessionCount { get; set; }
        public uint SecurityRejectedSessionCount { get; set; }
        public uint RejectedSessionCount { get; set; }
        public uint SessionTimeoutCount { get; set; }
        public uint SessionAbortCount { get; set; }
        public uint CurrentSubscriptionCount { get; set; }
        public uint CumulatedSubscriptionCount { get; set; }
        public uint PublishingIntervalCount { get; set; }
        public uint SecurityRejectedRequestsCount { get; set; }
        public uint RejectedRequestsCount { get; set; }
    }

    public interface IServerInternal
    {
        NamespaceTable NamespaceUris { get; }
        StringTable ServerUris { get; }
        TypeTable TypeTree { get; }
        ServerSystemContext DefaultSystemContext { get; }
        MasterNodeManager NodeManager { get; }
        CoreNodeManager CoreNodeManager { get; }
        DiagnosticsNodeManager DiagnosticsNodeManager { get; }
        SessionManager SessionManager { get; }
        AggregateManager AggregateManager { get; }
        ServerDiagnosticsSummaryDataType ServerDiagnostics { get; }
        object DiagnosticsLock { get; }
        ServerState CurrentState { get; set; }
        bool IsRunning { get; }
        ApplicationConfiguration Configuration { get; }
        ServerProperties ServerProperties { get; }
        void ReportEvent(IFilterTarget e);
        void ReportEvent(ISystemContext context, IFilterTarget e);
    }

    /// <summary>The state shared by the parts of a running server.</summary>
    public class ServerInternalData : IServerInternal
    {
        private readonly List<MonitoredItem> m_eventItems = new List<MonitoredItem>();
        public ServerInternalData(ServerProperties properties, ApplicationConfiguration configuration)
        {
            ServerProperties = properties; Configuration = configuration;
            NamespaceUris = new NamespaceTable();
            // Index 1 is the server's own namespace, so the node managers' namespaces start at 2.
            NamespaceUris.Append(configuration?.ApplicationUri ?? "urn:localhost");
            ServerUris = new StringTable();
            ServerUris.Append(configuration?.ApplicationUri ?? "urn:localhost");
            TypeTree = new TypeTable(NamespaceUris);
            DefaultSystemContext = new ServerSystemContext(this);
            AggregateManager = new AggregateManager(this);
            DiagnosticsNodeManager = new DiagnosticsNodeManager(this);
            CoreNodeManager = new CoreNodeManager(this);
            ServerDiagnostics = new ServerDiagnosticsSummaryDataType();
        }
        public NamespaceTable NamespaceUris { get; }
        public StringTable ServerUris { get; }
        public TypeTable TypeTree { get; }
        public ServerSystemContext DefaultSystemContext { get; }
        public MasterNodeManager NodeManager { get; internal set; }
        public CoreNodeManager CoreNodeManager { get; }
        public DiagnosticsNodeManager DiagnosticsNodeManager { get; }
        // Created once the node managers have started, as in the stack, so they find it null while they start.
        public SessionManager SessionManager { get; internal set; }
        public AggregateManager AggregateManager { get; }
        public ServerDiagnosticsSummaryDataType ServerDiagnostics { get; }
        public object DiagnosticsLock { get; } = new object();
        public ServerState CurrentState { get; set; } = ServerState.Shutdown;
        public bool IsRunning => CurrentState == ServerState.Running;
        public ApplicationConfiguration Configuration { get; }
        public ServerProperties ServerProperties { get; }
        internal void SubscribeToAllEvents(MonitoredItem item, bool unsubscribe) { lock (m_eventItems) { if (unsubscribe) m_eventItems.Remove(item); else if (!m_eventItems.Contains(item)) m_eventItems.Add(item); } }
        public void ReportEvent(IFilterTarget e) => ReportEvent(DefaultSystemContext, e);
        /// <summary>Hands the event to every monitored item subscribed to the Server object's events.</summary>
        public void ReportEvent(ISystemContext context, IFilterTarget e)
        {
            MonitoredItem[] items;
            lock (m_eventItems) items = m_eventItems.ToArray();
            foreach (MonitoredItem item in items) item.QueueEvent(e);
        }
    }

    /// <summary>A server session: its id, identity and client certificate.</summary>
    public class Session
    {
        public Session(NodeId id, string sessionName, IUserIdentity identity, System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
        {
            Id = id; SessionName = sessionName; Identity = identity ?? new UserIdentity(); ClientCertificate = clientCertificate;
            SessionDiagnostics = new SessionDiagnosticsDataType { SessionId = id, SessionName = sessionName };
        }
        public NodeId Id { get; }
        public NodeId AuthenticationToken { get; internal set; }
        public string SessionName { get; }
        public IUserIdentity Identity { get; internal set; }
        public UserIdentityToken IdentityToken => Identity?.GetIdentityToken();
        public System.Security.Cryptography.X509Certificates.X509Certificate2 ClientCertificate { get; }
        public SessionDiagnosticsDataType SessionDiagnostics { get; }
        public bool Activated { get; internal set; }
        public EndpointDescription EndpointDescription { get; internal set; }
        public IList<string> PreferredLocales { get; internal set; } = new List<string>();
        private readonly Dictionary<Guid, object> m_historyContinuationPoints = new Dictionary<Guid, object>();
        /// <summary>Keeps the state of a history read between calls; returns the continuation point for it.</summary>
        public void SaveHistoryContinuationPoint(Guid id, object continuationPoint) { lock (m_historyContinuationPoints) m_historyContinuationPoints[id] = continuationPoint; }
        public object RestoreHistoryContinuationPoint(byte[] continuationPoint)
        {
            if (continuationPoint == null || continuationPoint.Length != 16) return null;
            Guid id = new Guid(continuationPoint);
            lock (m_historyContinuationPoints) { if (!m_historyContinuationPoints.TryGetValue(id, out object cp)) return null; m_historyContinuationPoints.Remove(id); return cp; }
        }
        public override string ToString() => SessionName;
    }

    public class SessionDiagnosticsDataType
    {
        public NodeId SessionId { get; set; }
        public string SessionName { get; set; }
        public ApplicationDescription ClientDescription { get; set; } = new ApplicationDescription();
        public string EndpointUrl { get; set; }
        public DateTime ClientConnectionTime { get; set; } = DateTime.UtcNow;
        public DateTime ClientLastContactTime { get; set; } = DateTime.UtcNow;
        public uint CurrentSubscriptionsCount { get; set; }
        public uint CurrentMonitoredItemsCount { get; set; }
    }

    public delegate void SessionEventHandler(Session session, SessionEventReason reason);
    public enum SessionEventReason { Created, Activated, Impersonating, Closing, ChannelKeepAlive }

    /// <summary>Keeps the sessions of the server and raises their life-cycle events.</summary>
    public class SessionManager
    {
        private readonly IServerInternal m_server;
        private readonly Dictionary<NodeId, Session> m_sessions = new Dictionary<NodeId, Session>();
        private long m_lastId;
        public SessionManager(IServerInternal server) { m_server = server; }
        public event SessionEventHandler SessionCreated;
        public event SessionEventHandler SessionActivated;
        public event SessionEventHandler SessionClosing;
        public event EventHandler<ImpersonateEventArgs> ImpersonateUser;

        public Session CreateSession(string sessionName, IUserIdentity identity, System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate, EndpointDescription endpoint)
        {
            int max = m_server.Configuration?.ServerConfiguration?.MaxSessionCount ?? 100;
            lock (m_sessions)
            {
                if (m_sessions.Count >= max)
                {
                    lock (m_server.DiagnosticsLock) m_server.ServerDiagnostics.RejectedSessionCount++;
                    throw new ServiceResultException(StatusCodes.BadTooManySessions);
                }
                NodeId id = new NodeId((uint)Interlocked.Increment(ref m_lastId), 1);
                Session session = new Session(id, sessionName, identity, clientCertificate) { AuthenticationToken = new NodeId(Guid.NewGuid(), 1), EndpointDescription = endpoint };
                m_sessions[session.AuthenticationToken] = session;
                lock (m_server.DiagnosticsLock) { m_server.ServerDiagnostics.CurrentSessionCount = (uint)m_sessions.Count; m_server.ServerDiagnostics.CumulatedSessionCount++; }
                SessionCreated?.Invoke(session, SessionEventReason.Created);
                return session;
            }
        }
        public void ActivateSession(NodeId authenticationToken, IUserIdentity identity)
        {
            Session session = GetSession(authenticationToken) ?? throw new ServiceResultException(StatusCodes.BadSessionIdInvalid);
            if (identity != null)
            {
                ImpersonateEventArgs args = new ImpersonateEventArgs(identity.GetIdentityToken());
                ImpersonateUser?.Invoke(session, args);
                if (ServiceResult.IsBad(args.IdentityValidationError)) throw new ServiceResultException(args.IdentityValidationError);
                session.Identity = args.Identity ?? identity;
            }
            session.Activated = true;
            SessionActivated?.Invoke(session, SessionEventReason.Activated);
        }
        public void CloseSession(NodeId authenticationToken)
        {
            Session session;
            lock (m_sessions)
            {
                if (!m_sessions.TryGetValue(authenticationToken, out session)) return;
                m_sessions.Remove(authenticationToken);
                lock (m_server.DiagnosticsLock) m_server.ServerDiagnostics.CurrentSessionCount = (uint)m_sessions.Count;
            }
            SessionClosing?.Invoke(session, SessionEventReason.Closing);
        }
        public Session GetSession(NodeId authenticationToken)
        {
            if (authenticationToken == null) return null;
            lock (m_sessions) return m_sessions.TryGetValue(authenticationToken, out Session s) ? s : null;
        }
        public IList<Session> GetSessions() { lock (m_sessions) return m_sessions.Values.ToList(); }
    }

    public class ImpersonateEventArgs : EventArgs
    {
        public ImpersonateEventArgs(UserIdentityToken newIdentity) { NewIdentity = newIdentity; }
        public UserIdentityToken NewIdentity { get; }
        public IUserIdentity Identity { get; set; }
        public ServiceResult IdentityValidationError { get; set; }
    }

    /// <summary>The standard server: builds the internal state and the node managers, and serves the session services.</summary>
    public partial class StandardServer : ServerBase
    {
        private ServerInternalData m_serverInternal;
        public StandardServer() { }
        public IServerInternal CurrentInstance => m_serverInternal ?? throw new ServiceResultException(StatusCodes.BadServerHalted);
        protected IServerInternal ServerInternal => m_serverInternal;

        protected override void StartApplication(ApplicationConfiguration configuration)
        {
            ServerProperties properties = LoadServerProperties();
            m_serverInternal = new ServerInternalData(properties, configuration);
            m_serverInternal.CurrentState = ServerState.Suspended;
            Utils.Trace("Creating the Node Managers.");
            MasterNodeManager master = CreateMasterNodeManager(m_serverInternal, configuration);
            m_serverInternal.NodeManager = master;
            master.Startup();
            m_serverInternal.SessionManager = new SessionManager(m_serverInternal);
            OnNodeManagerStarted(m_serverInternal);
            m_serverInternal.CurrentState = ServerState.Running;
        }
        protected override void OnServerStopping()
        {
            if (m_serverInternal == null) return;
            m_serverInternal.CurrentState = ServerState.Shutdown;
            foreach (Session s in m_serverInternal.SessionManager?.GetSessions() ?? new List<Session>()) m_serverInternal.SessionManager.CloseSession(s.AuthenticationToken);
            m_serverInternal.NodeManager?.Shutdown();
        }

        protected virtual ServerProperties LoadServerProperties() => new ServerProperties { ProductName = Configuration?.ApplicationName, ProductUri = Configuration?.ProductUri, SoftwareVersion = Utils.GetAssemblySoftwareVersion(), BuildNumber = Utils.GetAssemblyBuildNumber(), BuildDate = Utils.GetAssemblyTimestamp() };
        protected virtual MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration) => new MasterNodeManager(server, configuration, null);
        protected virtual void OnNodeManagerStarted(IServerInternal server) { }

        public virtual ResponseHeader CreateSession(RequestHeader requestHeader, ApplicationDescription clientDescription, string serverUri, string endpointUrl, string sessionName, byte[] clientNonce, byte[] clientCertificate, double requestedSessionTimeout, uint maxResponseMessageSize, out NodeId sessionId, out NodeId authenticationToken, out double revisedSessionTimeout, out byte[] serverNonce, out byte[] serverCertificate, out EndpointDescriptionCollection serverEndpoints, out SignedSoftwareCertificateCollection serverSoftwareCertificates, out SignatureData serverSignature, out uint maxRequestMessageSize)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = Utils.ParseCertificateBlob(clientCertificate);
            if (cert != null) CertificateValidator.Validate(cert);
            Session session = CurrentInstance.SessionManager.CreateSession(sessionName, null, cert, Endpoints.FirstOrDefault(e => e.EndpointUrl == endpointUrl));
            session.SessionDiagnostics.ClientDescription = clientDescription;
            session.SessionDiagnostics.EndpointUrl = endpointUrl;
            sessionId = session.Id; authenticationToken = session.AuthenticationToken;
            ServerConfiguration sc = Configuration.ServerConfiguration;
            revisedSessionTimeout = Math.Max(sc.MinSessionTimeout, Math.Min(sc.MaxSessionTimeout, requestedSessionTimeout));
            serverNonce = Guid.NewGuid().ToByteArray();
            serverCertificate = Configuration.SecurityConfiguration?.ApplicationCertificate?.Certificate?.RawData;
            serverEndpoints = GetEndpoints();
            serverSoftwareCertificates = new SignedSoftwareCertificateCollection();
            serverSignature = new SignatureData();
            maxRequestMessageSize = (uint)(Configuration.TransportQuotas?.MaxMessageSize ?? 0);
            return new ResponseHeader { Timestamp = DateTime.UtcNow, RequestHandle = requestHeader?.RequestHandle ?? 0 };
        }

        public virtual ResponseHeader ActivateSession(RequestHeader requestHeader, SignatureData clientSignature, SignedSoftwareCertificateCollection clientSoftwareCertificates, StringCollection localeIds, ExtensionObject userIdentityToken, SignatureData userTokenSignature, out byte[] serverNonce, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            UserIdentityToken token = userIdentityToken?.Body as UserIdentityToken;
            CurrentInstance.SessionManager.ActivateSession(requestHeader?.AuthenticationToken, token != null ? new UserIdentity(token) : new UserIdentity());
            Session session = CurrentInstance.SessionManager.GetSession(requestHeader?.AuthenticationToken);
            if (session != null && localeIds != null) session.PreferredLocales = localeIds;
            serverNonce = Guid.NewGuid().ToByteArray();
            results = new StatusCodeCollection();
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { Timestamp = DateTime.UtcNow, RequestHandle = requestHeader?.RequestHandle ?? 0 };
        }

        public virtual ResponseHeader CloseSession(RequestHeader requestHeader, bool deleteSubscriptions)
        {
            Session session = CurrentInstance.SessionManager.GetSession(requestHeader?.AuthenticationToken);
            if (session != null) CurrentInstance.NodeManager.SessionClosing(new OperationContext(requestHeader, RequestType.CloseSession, session), session.Id, deleteSubscriptions);
            CurrentInstance.SessionManager.CloseSession(requestHeader?.AuthenticationToken);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }

        protected OperationContext ValidateRequest(RequestHeader requestHeader, RequestType requestType)
        {
            Session session = CurrentInstance.SessionManager.GetSession(requestHeader?.AuthenticationToken);
            if (session == null) throw new ServiceResultException(StatusCodes.BadSessionIdInvalid);
            if (!session.Activated) throw new ServiceResultException(StatusCodes.BadSessionNotActivated);
            session.SessionDiagnostics.ClientLastContactTime = DateTime.UtcNow;
            return new OperationContext(requestHeader, requestType, session);
        }

        public virtual ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.Browse);
            CurrentInstance.NodeManager.Browse(context, view, requestedMaxReferencesPerNode, nodesToBrowse, out results, out diagnosticInfos);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
        public virtual ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoints, ByteStringCollection continuationPoints, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.BrowseNext);
            CurrentInstance.NodeManager.BrowseNext(context, releaseContinuationPoints, continuationPoints, out results, out diagnosticInfos);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
        public virtual ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.Read);
            CurrentInstance.NodeManager.Read(context, maxAge, timestampsToReturn, nodesToRead, out results, out diagnosticInfos);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
        public virtual ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.Write);
            CurrentInstance.NodeManager.Write(context, nodesToWrite, out results, out diagnosticInfos);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
        public virtual ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.Call);
            CurrentInstance.NodeManager.Call(context, methodsToCall, out results, out diagnosticInfos);
            // ConditionRefresh is the server's own: the event items of the given subscription get the current conditions.
            for (int i = 0; i < methodsToCall.Count; i++)
            {
                if (methodsToCall[i].MethodId != MethodIds.ConditionType_ConditionRefresh || methodsToCall[i].InputArguments.Count < 1) continue;
                try
                {
                    ServerSubscription subscription = SubscriptionManager.Find(context.Session, Convert.ToUInt32(methodsToCall[i].InputArguments[0].Value));
                    CurrentInstance.NodeManager.ConditionRefresh(context, subscription.Items.OfType<IEventMonitoredItem>().ToList());
                    results[i].StatusCode = StatusCodes.Good;
                }
                catch (ServiceResultException e) { results[i].StatusCode = e.StatusCode; }
            }
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
        public virtual ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            OperationContext context = ValidateRequest(requestHeader, RequestType.HistoryRead);
            CurrentInstance.NodeManager.HistoryRead(context, historyReadDetails?.Body as HistoryReadDetails, timestampsToReturn, releaseContinuationPoints, nodesToRead, out results, out diagnosticInfos);
            return new ResponseHeader { Timestamp = DateTime.UtcNow };
        }
    }

    // aggregates

    public static class AggregateIds
    {
        public static readonly NodeId Interpolative = new NodeId(2341u);
        public static readonly NodeId Average = new NodeId(2342u);
        public static readonly NodeId TimeAverage = new NodeId(2343u);
        public static readonly NodeId Total = new NodeId(2344u);
        public static readonly NodeId Minimum = new NodeId(2346u);
        public static readonly NodeId Maximum = new NodeId(2347u);
        public static readonly NodeId Range = new NodeId(2350u);
        public static readonly NodeId Count = new NodeId(2352u);
        public static readonly NodeId Start = new NodeId(2357u);
        public static readonly NodeId End = new NodeId(2358u);
        public static readonly NodeId Delta = new NodeId(2359u);
    }

    public interface IAggregateCalculator
    {
        NodeId AggregateId { get; }
        bool QueueRawValue(DataValue value);
        DataValue GetProcessedValue(bool returnPartial);
        bool HasEndTimePassed(DateTime currentTime);
    }

    /// <summary>Computes one aggregate over consecutive intervals of raw values.</summary>
    public class AggregateCalculator : IAggregateCalculator
    {
        private readonly DateTime m_startTime, m_endTime;
        private readonly double m_interval;
        private readonly AggregateConfiguration m_configuration;
        private readonly List<DataValue> m_values = new List<DataValue>();
        private DateTime m_intervalStart;
        public AggregateCalculator(NodeId aggregateId, DateTime startTime, DateTime endTime, double processingInterval, bool stepped, AggregateConfiguration configuration)
        {
            AggregateId = aggregateId; m_startTime = startTime; m_endTime = endTime; m_interval = processingInterval <= 0 ? Math.Abs((endTime - startTime).TotalMilliseconds) : processingInterval;
            m_configuration = configuration ?? new AggregateConfiguration(); m_intervalStart = startTime; Stepped = stepped;
        }
        public NodeId AggregateId { get; }
        public bool Stepped { get; }
        public bool QueueRawValue(DataValue value) { if (value == null) return false; lock (m_values) m_values.Add(value); return true; }
        public bool HasEndTimePassed(DateTime currentTime) => m_startTime <= m_endTime ? currentTime >= m_endTime : currentTime <= m_endTime;
        public DataValue GetProcessedValue(bool returnPartial)
        {
            bool forward = m_startTime <= m_endTime;
            DateTime intervalEnd = forward ? m_intervalStart.AddMilliseconds(m_interval) : m_intervalStart.AddMilliseconds(-m_interval);
            if (forward ? m_intervalStart >= m_endTime : m_intervalStart <= m_endTime) return null;
            bool partial = forward ? intervalEnd > m_endTime : intervalEnd < m_endTime;
            if (partial) { if (!returnPartial) return null; intervalEnd = m_endTime; }
            List<DataValue> inInterval;
            lock (m_values)
            {
                DateTime lo = forward ? m_intervalStart : intervalEnd, hi = forward ? intervalEnd : m_intervalStart;
                inInterval = m_values.Where(v => v.SourceTimestamp >= lo && v.SourceTimestamp < hi).OrderBy(v => v.SourceTimestamp).ToList();
            }
            DateTime timestamp = m_intervalStart;
            m_intervalStart = intervalEnd;
            List<DataValue> good = inInterval.Where(v => StatusCode.IsGood(v.StatusCode) || (!m_configuration.TreatUncertainAsBad && StatusCode.IsUncertain(v.StatusCode))).ToList();
            List<double> numbers = good.Select(v => { try { return (double?)Convert.ToDouble(v.Value); } catch (Exception) { return null; } }).Where(d => d.HasValue).Select(d => d.Value).ToList();
            if (AggregateId == AggregateIds.Count) return new DataValue(new Variant(good.Count), StatusCodes.Good, timestamp);
            if (good.Count == 0) return new DataValue(StatusCodes.BadNoData) { SourceTimestamp = timestamp, ServerTimestamp = DateTime.UtcNow };
            object result;
            if (AggregateId == AggregateIds.Start) result = good.First().Value;
            else if (AggregateId == AggregateIds.End) result = good.Last().Value;
            else if (numbers.Count == 0) return new DataValue(StatusCodes.BadAggregateInvalidInputs) { SourceTimestamp = timestamp };
            else if (AggregateId == AggregateIds.Average || AggregateId == AggregateIds.TimeAverage || AggregateId == AggregateIds.Interpolative) result = numbers.Average();
            else if (AggregateId == AggregateIds.Total) result = numbers.Sum();
            else if (AggregateId == AggregateIds.Minimum) result = numbers.Min();
            else if (AggregateId == AggregateIds.Maximum) result = numbers.Max();
            else if (AggregateId == AggregateIds.Range) result = numbers.Max() - numbers.Min();
            else if (AggregateId == AggregateIds.Delta) result = numbers.Last() - numbers.First();
            else return new DataValue(StatusCodes.BadAggregateNotSupported) { SourceTimestamp = timestamp };
            StatusCode status = new StatusCode(good.Count < inInterval.Count ? StatusCodes.UncertainDataSubNormal : StatusCodes.Good);
            status.AggregateBits = AggregateBits.Calculated | (partial ? AggregateBits.Partial : AggregateBits.Raw);
            return new DataValue(new Variant(result), status, timestamp, DateTime.UtcNow);
        }
    }

    public class AggregateManager
    {
        private readonly IServerInternal m_server;
        private readonly HashSet<NodeId> m_supported = new HashSet<NodeId> { AggregateIds.Interpolative, AggregateIds.Average, AggregateIds.TimeAverage, AggregateIds.Total, AggregateIds.Minimum, AggregateIds.Maximum, AggregateIds.Range, AggregateIds.Count, AggregateIds.Start, AggregateIds.End, AggregateIds.Delta };
        public AggregateManager(IServerInternal server) { m_server = server; }
        public bool IsSupported(NodeId aggregateId) => aggregateId != null && m_supported.Contains(aggregateId);
        public AggregateConfiguration GetDefaultConfiguration(NodeId variableId) => new AggregateConfiguration { UseServerCapabilitiesDefaults = true, TreatUncertainAsBad = true, PercentDataBad = 100, PercentDataGood = 100 };
        public IAggregateCalculator CreateCalculator(NodeId aggregateId, DateTime startTime, DateTime endTime, double processingInterval, bool stepped, AggregateConfiguration configuration)
            => IsSupported(aggregateId) ? new AggregateCalculator(aggregateId, startTime, endTime, processingInterval, stepped, configuration) : null;
    }

    /// <summary>Holds the server's diagnostic and capability nodes.</summary>
    public class DiagnosticsNodeManager
    {
        private readonly IServerInternal m_server;
        private HistoryServerCapabilitiesState m_historyCapabilities;
        public DiagnosticsNodeManager(IServerInternal server) { m_server = server; }
        public HistoryServerCapabilitiesState GetDefaultHistoryCapabilities()
        {
            lock (this)
            {
                if (m_historyCapabilities == null)
                {
                    m_historyCapabilities = new HistoryServerCapabilitiesState(null) { BrowseName = "HistoryServerCapabilities", DisplayName = "HistoryServerCapabilities", NodeId = new NodeId(11192u) };
                    m_historyCapabilities.AccessHistoryDataCapability.Value = true;
                }
                return m_historyCapabilities;
            }
        }
    }

    /// <summary>Holds the standard nodes of namespace 0 (Root, Objects, Types, Views, Server, the event and condition types).</summary>
    public class CoreNodeManager
    {
        private readonly Dictionary<NodeId, NodeState> m_nodes = new Dictionary<NodeId, NodeState>();
        public CoreNodeManager(IServerInternal server)
        {
            FolderState root = Folder(ObjectIds.RootFolder, "Root", null);
            FolderState objects = Folder(ObjectIds.ObjectsFolder, "Objects", root);
            FolderState types = Folder(ObjectIds.TypesFolder, "Types", root);
            // The event and condition types, whose fields a client browses to choose those its events bring.
            BaseObjectTypeState baseObjectType = new BaseObjectTypeState { NodeId = ObjectTypeIds.BaseObjectType, BrowseName = "BaseObjectType", DisplayName = "BaseObjectType" };
            Folder(ObjectIds.ObjectTypesFolder, "ObjectTypes", types).AddReference(ReferenceTypeIds.Organizes, false, baseObjectType.NodeId);
            m_nodes[baseObjectType.NodeId] = baseObjectType;
            foreach (BaseEventState instance in new[] { new BaseEventState(null), new ConditionState(null), new DialogConditionState(null), new AcknowledgeableConditionState(null), new AlarmConditionState(null),
                new LimitAlarmState(null), new ExclusiveLimitAlarmState(null), new NonExclusiveLimitAlarmState(null), new DiscreteAlarmState(null) })
                AddEventType(server.TypeTree, instance);
            Folder(ObjectIds.ViewsFolder, "Views", root);
            BaseObjectState serverObject = new BaseObjectState(objects) { NodeId = ObjectIds.Server, BrowseName = "Server", DisplayName = "Server", EventNotifier = EventNotifiers.SubscribeToEvents, ReferenceTypeId = ReferenceTypeIds.Organizes };
            objects.AddChild(serverObject);
            m_nodes[serverObject.NodeId] = serverObject;
            PropertyState<string[]> ns = new PropertyState<string[]>(serverObject) { NodeId = VariableIds.Server_NamespaceArray, BrowseName = "NamespaceArray", DisplayName = "NamespaceArray" };
            ns.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = server.NamespaceUris.ToArray(); return ServiceResult.Good; };
            serverObject.AddChild(ns);
            m_nodes[ns.NodeId] = ns;
            // The server's state and time, which a client's keep-alive reads.
            PropertyState<int> state = new PropertyState<int>(serverObject) { NodeId = VariableIds.Server_ServerStatus_State, BrowseName = "State", DisplayName = "State" };
            state.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = (int)server.CurrentState; return ServiceResult.Good; };
            serverObject.AddChild(state);
            m_nodes[state.NodeId] = state;
            PropertyState<DateTime> time = new PropertyState<DateTime>(serverObject) { NodeId = VariableIds.Server_ServerStatus_CurrentTime, BrowseName = "CurrentTime", DisplayName = "CurrentTime" };
            time.OnSimpleReadValue = (ISystemContext c, NodeState n, ref object v) => { v = DateTime.UtcNow; return ServiceResult.Good; };
            serverObject.AddChild(time);
            m_nodes[time.NodeId] = time;
        }
        /// <summary>
        /// The type of the events like this one, a subtype of its supertype in the type tree: it declares the fields of
        /// the event that no supertype declares.
        /// </summary>
        private void AddEventType(TypeTable typeTree, BaseEventState instance)
        {
            NodeId typeId = instance.GetDefaultTypeDefinitionId(null);
            string name = instance.GetType().Name.Replace("State", "Type");
            BaseObjectTypeState type = new BaseObjectTypeState { NodeId = typeId, BrowseName = name, DisplayName = name };
            type.AddReference(ReferenceTypeIds.HasSubtype, true, typeTree.FindSuperType(typeId));
            Find(typeTree.FindSuperType(typeId)).AddReference(ReferenceTypeIds.HasSubtype, false, typeId);
            List<BaseInstanceState> fields = new List<BaseInstanceState>();
            instance.GetChildren(null, fields);
            foreach (BaseInstanceState field in fields)
            {
                bool inherited = false;
                for (NodeId super = typeTree.FindSuperType(typeId); super != null && !inherited; super = typeTree.FindSuperType(super)) inherited = Find(super)?.FindChild(null, field.BrowseName) != null;
                if (inherited) continue;
                field.Parent = type;
                type.AddChild(field);
                AddDeclaration(name, field);
            }
            m_nodes[typeId] = type;
        }
        /// <summary>A field's declaration and those below it, named by the path from their type where they have no id of their own.</summary>
        private void AddDeclaration(string path, BaseInstanceState declaration)
        {
            path += "_" + declaration.BrowseName.Name;
            if (NodeId.IsNull(declaration.NodeId)) declaration.NodeId = new NodeId(path, 0);
            m_nodes[declaration.NodeId] = declaration;
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            declaration.GetChildren(null, children);
            foreach (BaseInstanceState child in children) AddDeclaration(path, child);
        }
        private FolderState Folder(NodeId id, string name, NodeState parent)
        {
            FolderState f = new FolderState(parent) { NodeId = id, BrowseName = name, DisplayName = name, ReferenceTypeId = ReferenceTypeIds.Organizes };
            parent?.AddChild(f);
            m_nodes[id] = f;
            return f;
        }
        public NodeState Find(NodeId nodeId) { lock (m_nodes) return nodeId != null && m_nodes.TryGetValue(nodeId, out NodeState n) ? n : null; }
        public void AddReference(NodeId source, NodeId referenceTypeId, bool isInverse, ExpandedNodeId target) => Find(source)?.AddReference(referenceTypeId, isInverse, target);
    }
}
