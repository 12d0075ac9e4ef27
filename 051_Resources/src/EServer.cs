using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CommonInterfaces;
using Debugging;
using Opc.Da;
using Resources.Extensions;
using static CommonInterfaces.Utilities;

namespace Resources
{
    /// <summary>
    /// Base of every server resource (OPCServer, UAServer, XiServer, the archive, file, MQTT and
    /// virtual servers). It holds the server's branches, items and subscriptions, its connection
    /// state, the reconnect countdown, the diagnostic (system) items and the manager that queues
    /// items to subscribe while the start sequence runs.
    /// </summary>
    [Serializable]
    public abstract class EServer : Resource, IServer
    {
        #region Definitions
        /// <summary>
        /// The connection state of a server.
        /// </summary>
        public enum ServerState
        {
            None,
            Created,
            Connecting,
            Synchronous,
            Asynchronous,
            Reconnecting,
            PartialDisconnect,
            Disconnecting,
            Disconnected,
            WasConnected,
            ServerStop,
            Fail
        }

        /// <summary>
        /// How the server was found.
        /// </summary>
        public enum ServerDiscoveryType
        {
            Unknown,
            ManualAdd,
            PortScan,
            LocalDiscoveryHost,
            OPCEnum,
            CSVFile,
            Registry,
            ComputerBrowse,
            CacheFile
        }

        /// <summary>
        /// What the server is doing at the moment (shown by the ServerAction diagnostic item).
        /// </summary>
        public enum ServerAction
        {
            None,
            WaitingToConnect,
            Connecting,
            Disconnecting,
            Browsing,
            AddingItems,
            ReadDeviceItems,
            ReadCacheItems,
            WriteItems,
            GetProperties
        }

        /// <summary>
        /// Characters that surround a GUID in a server identifier, e.g. "{...}".
        /// </summary>
        public static class IdentifierSettings
        {
            public const char GUIDPrefix = '{';
            public const char GUIDSuffix = '}';
        }

        /// <summary>
        /// Queues items to subscribe until the server is connected, then subscribes them in
        /// batches of iMaxAmountofItemsSubcription, waiting iSubscriptionWaitTime between batches.
        /// </summary>
        [Serializable]
        public class PendingSubscriptionManager
        {
            private readonly EServer m_server;
            private readonly object m_lock = new object();
            private readonly List<KeyValuePair<string, KeyValuePair<int, List<EItem>>>> m_work = new List<KeyValuePair<string, KeyValuePair<int, List<EItem>>>>();
            [NonSerialized]
            private Thread m_thread;
            private volatile bool m_stop = false;

            public PendingSubscriptionManager(EServer server)
            {
                m_server = server;
            }

            /// <summary>
            /// True while the worker is subscribing the queued items.
            /// </summary>
            public bool Active => m_thread != null && m_thread.IsAlive;

            /// <summary>
            /// The number of items still waiting.
            /// </summary>
            public int CurrentCount
            {
                get { lock (m_lock) return m_work.Sum(w => w.Value.Value.Count); }
            }

            public void AddItems(int updaterate, List<EItem> items) => AddItems(updaterate.ToString(), updaterate, items);

            public void AddItems(string name, int updaterate, List<EItem> items)
            {
                if (items == null || items.Count == 0) return;
                lock (m_lock)
                {
                    int index = m_work.FindIndex(w => w.Key == name && w.Value.Key == updaterate);
                    if (index < 0)
                        m_work.Add(new KeyValuePair<string, KeyValuePair<int, List<EItem>>>(name, new KeyValuePair<int, List<EItem>>(updaterate, new List<EItem>(items))));
                    else
                        m_work[index].Value.Value.AddRange(items.Where(i => !m_work[index].Value.Value.Contains(i)));
                }
            }

            public void ClearWork()
            {
                lock (m_lock) m_work.Clear();
            }

            public void Start()
            {
                lock (m_lock)
                {
                    if (Active) return;
                    m_stop = false;
                    m_thread = new Thread(Run) { IsBackground = true, Name = "PendingSubscriptionManager" };
                    m_thread.Start();
                }
            }

            public void Stop()
            {
                m_stop = true;
            }

            private void Run()
            {
                while (!m_stop)
                {
                    KeyValuePair<string, KeyValuePair<int, List<EItem>>> work;
                    List<EItem> batch;
                    lock (m_lock)
                    {
                        if (m_work.Count == 0) break;
                        work = m_work[0];
                        int max = m_server.iMaxAmountofItemsSubcription > 0 ? m_server.iMaxAmountofItemsSubcription : work.Value.Value.Count;
                        batch = work.Value.Value.Take(max).ToList();
                        work.Value.Value.RemoveRange(0, batch.Count);
                        if (work.Value.Value.Count == 0) m_work.RemoveAt(0);
                    }
                    if (!m_server.Connected)
                    {
                        // not connected: keep the work for the next start
                        AddItems(work.Key, work.Value.Key, batch);
                        break;
                    }
                    try
                    {
                        bool exists = false;
                        int rate = work.Value.Key;
                        ISubscription sub = m_server.AddSubscription(work.Key, true, ref rate, ref exists);
                        // A new subscription gets the server's data change handler, as the servers' own subscribes do.
                        if (sub != null && !exists) m_server.AddDataChangedEvent(sub);
                        if (sub != null) m_server.AddItems(sub, batch);
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("PendingSubscriptionManager could not subscribe items on " + m_server.UserFriendlyName + ": " + e.Message);
                    }
                    if (m_server.iSubscriptionWaitTime > 0) Thread.Sleep(m_server.iSubscriptionWaitTime);
                }
                m_server.StartSequenceInitializing = false;
                m_server.UpdateActiveItemDiagnostic();
            }
        }
        #endregion

        #region Fields
        protected ServerState _State = ServerState.Created;
        [NonSerialized]
        protected Timer m_monitortimer;
        private EComputer m_computer;
        private bool m_connected = false;
        private bool m_isreconnecting = false;
        private int m_reconnectingin = -1;
        private ServerAction m_currentaction = ServerAction.None;
        [NonSerialized]
        private Thread m_reconnectthread;
        private PendingSubscriptionManager m_subscriptionmanager;
        #endregion

        #region Properties
        /// <summary>
        /// The object the server wraps (an Opc.Server, a url, a name, a list of servers ...).
        /// </summary>
        public object Pointer { get; set; }

        public virtual EComputer Computer
        {
            get => m_computer;
            set => m_computer = value;
        }

        public string Url { get; set; }
        public string ProgID { get; set; }
        public Guid AppID { get; set; } = Guid.Empty;
        public string Description { get; set; }
        public string GuiFriendlyName { get; set; }
        public ServerDiscoveryType DiscoverySource { get; set; } = ServerDiscoveryType.Unknown;
        public ServerConnectionType InstallType { get; set; } = ServerConnectionType.Standalone;
        public Dictionary<ServerInstallationKeys, string> InstallSettings { get; set; } = new Dictionary<ServerInstallationKeys, string>();
        public StartupParams InstallationInformation { get; set; }
        public List<Opc.Specification> Specifications { get; set; } = new List<Opc.Specification>();

        public Dictionary<string, EItem> Items { get; protected set; } = new Dictionary<string, EItem>();
        public Dictionary<string, EBranch> Branches { get; protected set; } = new Dictionary<string, EBranch>();
        public List<EItem> ActiveItems { get; protected set; } = new List<EItem>();

        private ConcurrentDictionary<string, ISubscription> m_subscriptions = new ConcurrentDictionary<string, ISubscription>();
        public virtual ConcurrentDictionary<string, ISubscription> Subscriptions
        {
            get => m_subscriptions;
        }

        private ServerOptions m_options = new ServerOptions();
        public virtual ServerOptions Options { get => m_options; set => m_options = value; }

        public virtual PendingSubscriptionManager SubscriptionManager
        {
            get => m_subscriptionmanager ?? (m_subscriptionmanager = new PendingSubscriptionManager(this));
            set => m_subscriptionmanager = value;
        }

        [field: NonSerialized]
        public HealthCheck HealthChecker { get; protected set; }
        public bool AutoCheckHealth { get; set; } = false;

        [field: NonSerialized]
        public Thread ServerThread { get; set; }

        public ServerState State
        {
            get => _State;
            set => SetState(value);
        }

        public virtual bool Connected
        {
            get => m_connected;
            set
            {
                bool changed = m_connected != value;
                m_connected = value;
                if (changed) OnPropertyChanged(this, new PropertyChangedEventArgs("Connected"));
            }
        }

        public virtual bool IsReconnecting
        {
            get => m_isreconnecting;
            set => m_isreconnecting = value;
        }

        /// <summary>
        /// Seconds left before the next reconnect attempt; -1 when no countdown runs.
        /// </summary>
        public int ReconnectingIn
        {
            get => m_reconnectingin;
            set => m_reconnectingin = value;
        }

        /// <summary>
        /// The reconnect countdown under the name its change is raised with ("ReconnectState").
        /// </summary>
        public int ReconnectState => ReconnectingIn;

        public ServerAction CurrentAction
        {
            get => m_currentaction;
            set
            {
                bool changed = m_currentaction != value;
                m_currentaction = value;
                if (changed) OnPropertyChanged(this, new PropertyChangedEventArgs("CurrentAction"));
            }
        }

        public int MaxUpdateRate { get; set; } = 0;
        public int SubscribeRate { get; set; } = 1000;
        public int ScanRate { get; set; } = 1000;
        /// <summary>Seconds between reconnect attempts.</summary>
        public int ReconnectTime { get; set; } = 10;
        public int ServerRespondRate { get; set; } = 500;
        public int ServerSleepRate { get; set; } = 1000;
        public bool IsMonitoring { get; set; } = false;
        public virtual bool AutoReconnect { get; set; } = true;
        public virtual bool AutoMonitorServer { get; set; } = true;
        public virtual bool ResubscribeOnConnect { get; set; } = true;
        public virtual bool RunStartSequence { get; set; } = false;
        public virtual bool StartSequenceInitializing { get; set; } = false;
        public bool FinishedResubscribing { get; set; } = true;
        public bool VerifyOnWrite { get; set; } = false;
        public int VerifyWriteTime { get; set; } = 1000;
        public int iConnectionWaitTime { get; set; } = 0;
        public int iMaxAmountofItemsSubcription { get; set; } = 0;
        public int iSubscriptionWaitTime { get; set; } = 0;
        public bool bReconnectFailtoAdd { get; set; } = false;
        public bool bServerUpSubscription { get; set; } = false;
        /// <summary>Wait iConnectionWaitTime after connecting (servers slow to come up).</summary>
        public bool bServerUpConnection { get; set; } = false;
        /// <summary>Accept the update rate the server revises a subscription to.</summary>
        public bool UseServerRecommendedRate { get; set; } = false;
        #endregion

        #region Constructors
        /// <summary>
        /// For XML deserialisation; ReadXml sets the rest.
        /// </summary>
        public EServer() : this(null, null) { }

        public EServer(Resource parent) : this(parent, null) { }

        public EServer(Resource parent, object pointer) : this(parent, pointer, 1000, 500, 10) { }

        public EServer(Resource parent, object pointer, int subscribeRate, int monitorRate, int reconnectTime)
        {
            Parent = parent;
            Pointer = pointer;
            SubscribeRate = subscribeRate;
            ServerSleepRate = monitorRate;
            ReconnectTime = reconnectTime;
            // the computer is the nearest EComputer above the server
            for (Resource r = parent; r != null; r = r.Parent)
                if (r is EComputer) { m_computer = r as EComputer; break; }
            if (parent != null)
            {
                DirectoryPathSeparator = parent.DirectoryPathSeparator;
                DirectoryPath.AddRange(parent.DirectoryPath);
            }
            HealthChecker = new HealthCheck();
            HealthChecker.checkhealth += () => { try { Repair(CheckHealth(false)); } catch (Exception e) { LogTrace.WriteError(e); } };
        }
        #endregion

        #region Abstract (IServer)
        public abstract ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists);
        /// <summary>Adds (or finds) the subscription without telling whether it already existed.</summary>
        public ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate)
        {
            bool exists = false;
            return AddSubscription(sName, active, ref iUpdateRate, ref exists);
        }
        public abstract List<Resource> Browse(Resource rLevel);
        public abstract bool CheckUpdateRate(ref int rate);
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract List<ItemContainer> ReadItems(List<EItem> lItems);
        #endregion

        #region Virtual server behaviour
        public virtual void RemoveSubscription(ISubscription Subscription)
        {
            if (Subscription == null) return;
            RemoveDataChangedEvent(Subscription);
            Subscriptions.TryRemove(Subscription.Name, out _);
            UpdateActiveItemDiagnostic();
        }

        public virtual ServerStatus CheckServerStatus()
        {
            return new ServerStatus() { ServerState = Connected ? serverState.running : serverState.commFault };
        }

        public virtual bool CheckForDisconnection(Exception e)
        {
            return !Connected;
        }

        public virtual bool CheckForDisconnection(uint errorcode)
        {
            return !Connected;
        }

        /// <summary>
        /// Subscribes the items in the subscription named after the update rate.
        /// </summary>
        public virtual bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            if (RunStartSequence && !Connected)
            {
                AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, rItems.ToList());
                return true;
            }
            bool exists = false;
            ISubscription sub = AddSubscription(iUpdateRate.ToString(), true, ref iUpdateRate, ref exists);
            if (sub == null) return false;
            AddItems(sub, rItems);
            return true;
        }

        /// <summary>
        /// Removes the items from their subscriptions; an emptied subscription is removed when
        /// bDeleteSubscription is set.
        /// </summary>
        public virtual void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            foreach (var group in rItems.Where(i => i.Subscription != null).GroupBy(i => i.Subscription).ToList())
            {
                ISubscription sub = group.Key;
                sub.RemoveItems(group.ToList());
                if (bDeleteSubscription && sub.Items.Count == 0)
                    RemoveSubscription(sub);
            }
            lock (ActiveItems) ActiveItems.RemoveAll(i => rItems.Contains(i));
            UpdateActiveItemDiagnostic();
        }

        /// <summary>
        /// Bridges one end of a bridged item on this server: the destination is subscribed so the
        /// bridge can write it, the source so its updates reach the bridge.
        /// </summary>
        public virtual bool Bridge(EBridgedItem item, bool bDestination)
        {
            int rate = SubscribeRate;
            return SubscribeToItems(new List<EItem>() { bDestination ? item.Destination : item.Source }, ref rate);
        }

        public virtual void AddItems(ISubscription sSubscription, List<EItem> rItems)
        {
            sSubscription.AddItems(rItems);
            lock (ActiveItems)
                ActiveItems.AddRange(rItems.Where(i => !ActiveItems.Contains(i)));
            UpdateActiveItemDiagnostic();
        }

        public virtual bool StartMonitoring()
        {
            IsMonitoring = true;
            if (AutoCheckHealth) HealthChecker?.Start();
            return IsMonitoring;
        }

        public virtual bool StopMonitoring()
        {
            IsMonitoring = false;
            HealthChecker?.Stop();
            return true;
        }


        /// <summary>
        /// Writes through the subscriptions that hold the items; returns the containers, those
        /// that could not be written marked Bad (as the servers' own WriteItems do).
        /// </summary>
        public virtual List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            foreach (var group in itemstowrite.GroupBy(i => i.Item?.Subscription))
            {
                if (group.Key == null || !group.Key.Write(group.ToList()))
                    foreach (var container in group) container.StatusCode = Opc.Ua.StatusCodes.Bad;
            }
            return itemstowrite;
        }

        public virtual bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            if (!getvalues) return true;
            var values = ReadItems(Items);
            return values != null;
        }

        public virtual void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += SubscriptionDataChanged;
        }

        internal virtual void RemoveDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged -= SubscriptionDataChanged;
        }

        /// <summary>
        /// Default data change handler: the values are already in the items; raise
        /// "SubscriptionUpdate" with the changed items as the sender, as its listeners read it.
        /// </summary>
        internal virtual void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
        {
            GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback)?.ForceWrite(DateTime.Now);
            OnPropertyChanged(ChangedItems, new PropertyChangedEventArgs("SubscriptionUpdate"));
        }

        /// <summary>
        /// Subscribes again every item of every subscription (after a reconnect).
        /// </summary>
        internal virtual void ReSubscribeItems()
        {
            FinishedResubscribing = false;
            foreach (var sub in Subscriptions.Values.ToList())
            {
                var items = sub.Items.ToList();
                int rate = sub.UpdateRate;
                RemoveSubscription(sub);
                if (items.Count > 0) SubscribeToItems(items, ref rate);
            }
            FinishedResubscribing = true;
        }

        internal virtual void ClearSubscriptions()
        {
            foreach (var sub in Subscriptions.Values.ToList())
                RemoveSubscription(sub);
            Subscriptions.Clear();
            lock (ActiveItems) ActiveItems.Clear();
            UpdateActiveItemDiagnostic();
        }

        protected virtual void ServerShutdown(string sreason)
        {
            LogTrace.WriteInfo("The server " + UserFriendlyName + " shut down: " + sreason);
            Connected = false;
            State = ServerState.Disconnected;
            if (AutoReconnect) StartReconnect(ReconnectTime);
        }

        public virtual void AddItemsToSubscriptionManager(string name, int updaterate, List<EItem> items)
        {
            SubscriptionManager.AddItems(name, updaterate, items);
        }

        internal virtual void AddItemsToSubscriptionManager(int updaterate, List<EItem> items)
        {
            SubscriptionManager.AddItems(updaterate, items);
        }

        /// <summary>
        /// Subscribes the queued items once the server is connected.
        /// </summary>
        protected void InitiateStartSequence()
        {
            if (!Connected) return;
            StartSequenceInitializing = true;
            SubscriptionManager.Start();
        }

        public virtual string GetServerInfo()
        {
            return UserFriendlyName + " (" + ProgID + ")";
        }

        public virtual List<HealthFault> CheckHealth(bool autoRepair = true)
        {
            var results = new List<HealthFault>();
            if (!Connected)
                results.Add(new HealthFault() { FaultType = HealthFault.Fault.ServerNotConnected, Identifier = this.GetIdentifier() });
            if (results.Count == 0)
                results.Add(new HealthFault() { FaultType = HealthFault.Fault.NoFaults, Identifier = this.GetIdentifier() });
            if (autoRepair) Repair(results);
            return results;
        }

        public virtual void Repair(List<HealthFault> healthresults)
        {
            if (healthresults.Any(h => h.FaultType == HealthFault.Fault.ServerNotConnected) && AutoReconnect && !IsReconnecting)
                StartReconnect(ReconnectTime);
        }
        #endregion

        #region Reconnect
        /// <summary>
        /// Starts Reconnect on a background thread. parameters[0] is the first wait in seconds.
        /// </summary>
        public void StartReconnect(params object[] parameters)
        {
            if (IsReconnecting) return;
            if (parameters == null || parameters.Length == 0) parameters = new object[] { ReconnectTime };
            m_reconnectthread = new Thread(() =>
            {
                try { Reconnect(parameters); }
                catch (Exception e) { LogTrace.WriteError(e); IsReconnecting = false; }
            }) { IsBackground = true, Name = "Reconnect " + UserFriendlyName };
            m_reconnectthread.Start();
        }

        public virtual bool StopReconnect(params object[] parameters)
        {
            IsReconnecting = false;
            return true;
        }

        /// <summary>
        /// Counts down parameters[0] seconds, then connects; repeats every ReconnectTime seconds
        /// until connected, the reconnect is stopped or the computer is disconnected.
        /// </summary>
        internal virtual void Reconnect(params object[] parameters)
        {
            if (IsReconnecting) return;
            IsReconnecting = true;
            int wait = parameters != null && parameters.Length > 0 && parameters[0] is int ? (int)parameters[0] : ReconnectTime;
            SetState(ServerState.Reconnecting);
            while (!Connected && IsReconnecting)
            {
                CurrentAction = ServerAction.WaitingToConnect;
                for (ReconnectingIn = wait; ReconnectingIn > 0; ReconnectingIn--)
                {
                    if (!IsReconnecting || (Computer != null && Computer.State == EComputer.ComputerState.Disconnected))
                    {
                        ReconnectingIn = -1;
                        OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                        IsReconnecting = false;
                        CurrentAction = ServerAction.None;
                        return;
                    }
                    OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                    Thread.Sleep(1000);
                }
                ReconnectingIn = 0;
                CurrentAction = ServerAction.Connecting;
                try { Connect(); }
                catch (Exception e) { CheckException(e, false); }
                wait = ReconnectTime;
            }
            ReconnectingIn = -1;
            IsReconnecting = false;
            CurrentAction = ServerAction.None;
            OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
            if (Connected && ResubscribeOnConnect && Subscriptions.Count > 0) ReSubscribeItems();
        }
        #endregion

        #region State and diagnostics
        /// <summary>
        /// Sets the state, remembers a lost connection as WasConnected, and updates the ServerState
        /// diagnostic item.
        /// </summary>
        public void SetState(ServerState state)
        {
            bool changed = _State != state;
            _State = state;
            if (changed)
            {
                GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState)?.ForceWrite(state.ToString());
                OnPropertyChanged(this, new PropertyChangedEventArgs("ServerState"));
            }
        }

        /// <summary>
        /// Finds a diagnostic item of this server by its type (and name when several match).
        /// </summary>
        public DiagnosticItem GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes itemtype, string identifier = null)
        {
            if (Branches == null) return null;
            foreach (var branch in Branches.Values.OfType<DiagnosticBranch>().ToList())
            {
                var found = branch.GetDiagnosticItem(itemtype, identifier);
                if (found != null) return found;
            }
            foreach (var branch in Branches.Values.OfType<VirtualBranch>().ToList())
            {
                var found = branch.Items.Values.OfType<DiagnosticItem>().FirstOrDefault(i => i.DiagnosticType == itemtype && (string.IsNullOrEmpty(identifier) || i.UserFriendlyName == identifier));
                if (found != null) return found;
            }
            return Items.Values.OfType<DiagnosticItem>().FirstOrDefault(i => i.DiagnosticType == itemtype && (string.IsNullOrEmpty(identifier) || i.UserFriendlyName == identifier));
        }

        /// <summary>
        /// Writes the active and inactive item and group counts into their diagnostic items.
        /// </summary>
        public void UpdateActiveItemDiagnostic()
        {
            int active, inactive;
            lock (ActiveItems)
            {
                active = ActiveItems.Count(i => i.Active);
                inactive = ActiveItems.Count - active;
            }
            GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ItemsActive)?.ForceWrite(active);
            GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ItemsInactive)?.ForceWrite(inactive);
            GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.GroupsActive)?.ForceWrite(Subscriptions.Values.Count(s => s.Enabled));
            GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.GroupsInactive)?.ForceWrite(Subscriptions.Values.Count(s => !s.Enabled));
        }

        /// <summary>
        /// Copies the value of a diagnostic item to the other diagnostic items of its type in
        /// this server's branches.
        /// </summary>
        public void UpdateAllDiagnosticItemsOfType(DiagnosticItem source)
        {
            if (source == null) return;
            var all = Branches.Values.SelectMany(b => b.EnumerateResources()).Concat(Items.Values).OfType<DiagnosticItem>();
            foreach (var item in all.Where(i => i != source && i.DiagnosticType == source.DiagnosticType).ToList())
                item.ForceWrite(source.Properties.Value);
        }

        /// <summary>
        /// The active items whose last update is older than their max age.
        /// </summary>
        public List<EItem> CheckMaxAge()
        {
            DateTime now = DateTime.Now;
            lock (ActiveItems)
                return ActiveItems.Where(i => i.MaxAge != null && i.MaxAge.CheckForExpiredTime(now)).ToList();
        }

        /// <summary>
        /// Pushes changed diagnostic items to the subscriptions that hold them.
        /// </summary>
        public void SendDiagnosticUpdate(object sender, List<EItem> items)
        {
            foreach (var group in items.Where(i => i?.Subscription != null).GroupBy(i => i.Subscription))
            {
                if (group.Key is VirtualSubscription)
                    (group.Key as VirtualSubscription).InnerDataChange(sender, group.ToList());
                else
                    SubscriptionDataChanged(sender ?? this, group.ToList());
            }
        }

        /// <summary>
        /// Keeps ActiveItems and the diagnostics up to date when an item changes its Active flag.
        /// </summary>
        public void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Active") UpdateActiveItemDiagnostic();
        }

        /// <summary>
        /// Creates the diagnostic branch of the given type with the server's standard diagnostic
        /// items (the items that already exist are kept).
        /// </summary>
        protected virtual void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
        {
            string identifier = (this.GetIdentifier() + "." + branch.ToString()).ToLower();
            VirtualBranch sBranch;
            if (!Branches.ContainsKey(identifier))
            {
                sBranch = new VirtualBranch(this, branch, identifier, false);
                Branches.Add(identifier, sBranch);
            }
            else
                sBranch = Branches[identifier] as VirtualBranch;

            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ServerState, typeof(string), "The state of the server", State.ToString());
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.Connected, typeof(bool), "Shows whether the server is connected", Connected);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting, typeof(bool), "Shows whether the server is reconnecting", IsReconnecting);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction, typeof(string), "What the server is doing", CurrentAction.ToString());
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, typeof(DateTime), "The last time the server answered", DateTime.MinValue);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback, typeof(DateTime), "The last time the server sent data", DateTime.MinValue);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ItemsActive, typeof(int), "The number of active items", 0);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ItemsInactive, typeof(int), "The number of inactive items", 0);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.GroupsActive, typeof(int), "The number of active groups", 0);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.GroupsInactive, typeof(int), "The number of inactive groups", 0);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections, typeof(int), "The number of successful connections", 0);
            AddSystemItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections, typeof(int), "The number of failed connections", 0);
        }

        private void AddSystemItem(VirtualBranch branch, DiagnosticItem.DefaultDiagnosticItemTypes type, Type datatype, string description, object value)
        {
            if (GetDiagnosticItem(type) != null) return;
            ItemProperties props = new ItemProperties();
            props.DataType = datatype;
            props.Description = description;
            props.Validated = true;
            props.Writeable = false;
            DiagnosticItem item = new DiagnosticItem(branch, type, type.ToString(), props, true);
            item.ForceWrite(value);
            branch.Items.Add(item.GetItemIdentifier(), item);
        }
        #endregion

        #region Resource
        protected virtual bool ItemExists(string itemid)
        {
            return Items.ContainsKey(itemid);
        }

        protected virtual bool BranchExists(string branchidentifier)
        {
            return Branches.ContainsKey(branchidentifier);
        }

        /// <summary>
        /// The server as a Sparkplug B payload (its metrics and properties).
        /// </summary>
        public Org.Eclipse.Tahu.Protobuf.Payload ParseAsPayload()
        {
            return SparkplugB.GetPayload(this);
        }

        /// <summary>
        /// The browse interface of a classic (COM) server: the server object itself or the COM
        /// object its wrapper holds; null when the server has neither.
        /// </summary>
        protected OpcRcw.Da.IOPCBrowseServerAddressSpace GetBrowserInterface()
        {
            object server = (Pointer as Opc.Server)?.iServer;
            if (server is OpcRcw.Da.IOPCBrowseServerAddressSpace browser) return browser;
            var field = server?.GetType().GetField("m_server", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
            return field?.GetValue(server) as OpcRcw.Da.IOPCBrowseServerAddressSpace;
        }

        public override List<Resource> Browse() => Browse(this);

        public override void Delete()
        {
            try { if (Connected) Disconnect(); }
            catch (Exception e) { CheckException(e, false); }
            foreach (var item in Items.Values.ToList()) item.Delete();
            Items.Clear();
            foreach (var branch in Branches.Values.ToList()) branch.Delete();
            Branches.Clear();
            Subscriptions.Clear();
        }

        public override List<Resource> GetChildResources()
        {
            var resources = new List<Resource>();
            resources.AddRange(Items.Values);
            resources.AddRange(Branches.Values);
            return resources;
        }

        public override List<Resource> EnumerateResources()
        {
            var resources = new List<Resource> { this };
            foreach (Resource child in GetChildResources())
                resources.AddRange(child.EnumerateResources());
            return resources;
        }

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }
        #endregion
    }
}
