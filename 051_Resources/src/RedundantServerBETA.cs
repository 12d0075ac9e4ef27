/*
 * Presents a set of inner EServer instances as one server: callers subscribe, read, write and
 * browse through it, while it keeps one inner server as Servers.CurrentServer and moves to another
 * when that one drops. FailOverMode sets how the inner servers are used: Hot connects all of them
 * and keeps their items enabled, Warm connects all of them but enables items only on the current
 * server, and Cold connects only one server at a time. Outgoing calls either fan out to every
 * inner server or go to the current one. Inner servers report back through PropertyChanged into
 * Server_PropertyChanged, which forwards data through each inner item's Tag, sends a lost server
 * through CheckStatus and sends a restored one through SetupServerFromDisconnection and
 * SetupItems. A virtual diagnostics branch built in CreateSystemItems shows the host, each
 * server's status, the last error and a writeable failover switch, and ReadXml must end in
 * Initialize, just as the constructors do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Resources.Extensions;
namespace Resources
{
    /// <summary>
    /// Redundancy wrapper serialized under the element name Server. It is itself an EServer, so
    /// each overridden server call is answered by routing it to the inner servers held in Servers.
    /// </summary>
    [XmlRoot(ElementName = "Server")]
    public class RedundantServerBETA : EServer, IXmlSerializable
    {
        /// <summary>
        /// Guards changes of the current server: InitiateSwitchOver, SetupServerFromDisconnection,
        /// SetServerToCurrentServer and SetupItems all lock it. SetupServerFromDisconnection calls
        /// SetServerToCurrentServer while it already holds this lock, which works because a C# lock
        /// can be re-entered by the thread that holds it.
        /// </summary>
        object m_lock = new object();
        /// <summary>
        /// Wraps each CheckStatus call made from Server_PropertyChanged when an inner server
        /// reports the Reconnecting state, so two lost-connection checks cannot run at the same
        /// time.
        /// </summary>
        object m_statuslock = new object();
        /// <summary>
        /// Serializes calls to the public InitiateSwitchOver. The private overload it calls also
        /// takes m_lock, so on that path m_outerlock is always taken first and m_lock second.
        /// </summary>
        object m_outerlock = new object();
        /// <summary>
        /// The inner servers; the same object is exposed as Servers. The collection also records
        /// which member is current and which is primary, and it raises PropertyChanged, which
        /// Initialize hooks up.
        /// </summary>
        ServerCollection m_servers = new ServerCollection();
        /// <summary>
        /// Decides the fan-out in almost every method below. It is set by the constructor or by
        /// ReadXml, and afterwards it changes only through UpdateMode.
        /// </summary>
        FailOverMode m_failovermode;
        /// <summary>
        /// When true, every change of the current server also makes that server the primary. This
        /// happens in DoneConnect, SetServerToCurrentServer and InitiateSwitchOver, so
        /// PrimaryServer follows whichever server last took over.
        /// </summary>
        bool m_promotetoprimary;
        /// <summary>
        /// Identity key built once by CreateUniqueID during Initialize. Equals compares this key
        /// and nothing else.
        /// </summary>
        string m_uniqueID;
        public ServerCollection Servers
        {
            get { return m_servers; }
        }
        public EServer PrimaryServer
        {
            get { return Servers.PrimaryServer; }
        }
        /// <summary>
        /// The setter accepts any value and discards it. The current server changes only through
        /// Servers.CurrentServer, as in InitiateSwitchOver, DoneConnect and
        /// SetServerToCurrentServer.
        /// </summary>
        public EServer CurrentServer
        {
            get
            {
                return Servers.CurrentServer;
            }
            set
            {
            }
        }
        public FailOverMode FailoverMode
        {
            get { return m_failovermode; }
        }
        public bool PromoteToPrimary
        {
            get { return m_promotetoprimary; }
            set { m_promotetoprimary = value; }
        }
        /// <summary>
        /// Lock object for Server_PropertyChanged, so that events from different inner servers are
        /// handled one at a time.
        /// </summary>
        object m_serverpropchanged = new object();
        /// <summary>
        /// True only when every inner server is a UAServer whose Url ends with the fixed suffix in
        /// the code, compared in lower case; TrueForAll on an empty list is true. When it is true,
        /// the node ids of items and branches on the other servers are built from rewritten browse
        /// paths instead of being copied from the source node.
        /// </summary>
        public bool IsExpertRedundancy
        {
            get
            {
                return Servers.TrueForAll(s => s is UAServer && s.Url.ToLower().EndsWith("/OpcExpert".ToLower()));
            }
        }
        /// <summary>
        /// Parameterless constructor for XmlSerializer. It leaves Servers empty and the mode at
        /// Hot, the enum value 0; ReadXml then fills both and calls Initialize.
        /// </summary>
        public RedundantServerBETA() :base(null,null) { }
        /// <summary>
        /// Main constructor. Servers must be filled before Initialize runs, because Initialize
        /// walks the servers, CreateUniqueID reads the first one and CreateSystemItems reads the
        /// current and primary servers.
        /// </summary>
        public RedundantServerBETA(Resource parent, string name, List<EServer> servers,
            FailOverMode failovermode, bool promoteserver)
            : base(parent, servers) 
        {
            Servers.AddRange(servers);
            m_failovermode = failovermode;
            m_promotetoprimary = promoteserver;
            Initialize();
        }
        /// <summary>
        /// Builds the display name from the server list with the static SetName and then chains to
        /// the main constructor.
        /// </summary>
        public RedundantServerBETA(Resource parent, List<EServer> servers,
            FailOverMode failovermode, bool promoteserver)
            : this(parent, SetName(servers), servers, failovermode, promoteserver) {}
        /// <summary>
        /// Shared setup for the constructors and ReadXml. Each inner server is told to resubscribe,
        /// run its start sequence, reconnect and monitor on its own, and its PropertyChanged is
        /// routed to Server_PropertyChanged. The wrapper then derives its ProgID, BrowsePath,
        /// identity key and diagnostic items from that list.
        /// </summary>
        private void Initialize()
        {
            // CreateWrappedItemPathsForTunnel and CreateWrappedBranchPathsForTunnel split the ids
            // that callers pass in on this same separator.
            DirectoryPathSeparator = ">>";
            foreach (EServer s in Servers)
            {
                s.ResubscribeOnConnect = true;
                s.RunStartSequence = true;
                s.AutoReconnect = true;
                s.AutoMonitorServer = true;
                s.PropertyChanged += Server_PropertyChanged;
                Url += s.Url;
            }
            AutoMonitorServer = true;
            // Must run before BrowsePath is set, since BrowsePath ends with the ProgID that this
            // call builds.
            CreateCOMServerInfo();
            if (Computer!=null)
                BrowsePath = Computer.BrowsePath + DirectoryPathSeparator + ProgID;
            m_uniqueID = CreateUniqueID();
            // Creates the diagnostics branch. This reads CurrentServer and PrimaryServer, so the
            // collection must already know both of them.
            CreateSystemItems(VirtualBranch.StandardBranchTypes._RedundantDiagnostics);
            // Hooked last, after the Host item exists, so that later changes of the current server
            // rewrite that item.
            Servers.PropertyChanged += Serverslist_Propertychanged;
        }
        /// <summary>
        /// Joins the ProgID identifier of each server. For identifiers A and B the string grows to
        /// 'Redundant Server (A - B - '; Remove then cuts from the last dash to give 'Redundant
        /// Server (A - B ', and the closing bracket yields 'Redundant Server (A - B )'. With an
        /// empty list, LastIndexOf returns -1 and Remove throws ArgumentOutOfRangeException.
        /// </summary>
        static private string SetName(List<EServer> servers)
        {
            string name = "Redundant Server (";
            foreach (EServer server in servers)
                name += server.GetProgIDIdentifier() + " - ";
            name = name.Remove(name.LastIndexOf("-"));
            name += ")";
            return name;
        }
        /// <summary>
        /// Convenience constructor that defaults to Hot failover, with promotion of each new
        /// current server to primary.
        /// </summary>
        public RedundantServerBETA(Resource parent, List<EServer> servers)
            : this(parent, servers, FailOverMode.Hot, true) {}
        /// <summary>
        /// Only changes UserFriendlyName and always returns true. ProgID, BrowsePath and the
        /// identity key built in Initialize keep the old name.
        /// </summary>
        public bool SetName(string name)
        {
            UserFriendlyName = name;
            return true;
        }
        /// <summary>
        /// Switches mode without reconnecting, and does nothing if the new mode equals the current
        /// one. When connected, Hot enables the items of every non-current server and Warm disables
        /// them. Cold throws NotImplementedException before the field is written, so the old mode
        /// stays. When not connected, any mode, Cold included, is simply stored.
        /// </summary>
        public void UpdateMode(FailOverMode mode)
        {
            if (mode == m_failovermode) return;
            if (Connected)
                switch (mode)
                {
                    case RedundantServerBETA.FailOverMode.Hot:
                        // Every server other than the current one is a backup. Hot enables their
                        // items, warm disables them.
                        foreach (EServer server in Servers.Where(x => x != CurrentServer))
                            foreach (ISubscription s in server.Subscriptions)
                                s.EnableItems(true);
                        break;
                    case RedundantServerBETA.FailOverMode.Warm:
                        foreach (EServer server in Servers.Where(x => x != CurrentServer))
                            foreach (ISubscription s in server.Subscriptions)
                                s.EnableItems(false);
                        break;
                    case RedundantServerBETA.FailOverMode.Cold:
                        throw new NotImplementedException();
                }
            m_failovermode = mode;
        }
       /// <summary>
       /// Forces a move away from the current server. If that server is connected and not already
       /// reconnecting, a new thread disconnects it and marks it Reconnecting. The switch below
       /// does not wait for that thread, so the two run side by side.
       /// </summary>
       public bool InitiateSwitchOver()
       {
           lock(m_outerlock)
           {
               EServer server = CurrentServer;
               if (server.Connected && !server.IsReconnecting)
               {
                   new Thread(()=>
                       {
                           server.Disconnect();
                           server.State = EServer.ServerState.Reconnecting;
                       }
                       ).Start();
               }
               // NextAvailable can return null. The inner overload then logs and reports failure,
               // which this method returns.
               EServer newserver = Servers.NextAvailable();
               bool success = InitiateSwitchOver(newserver);
               return success;
           }
       }
       /// <summary>
       /// Unwraps each RedundantItemBETA to its CurrentItem and asks one inner server for
       /// properties. That server is the first item's current server, taken as an OPCServer or a
       /// UAServer, and every unwrapped item goes to it. Items that are not RedundantItemBETA are
       /// skipped, and if the first item is not one, nothing is fetched. The method returns true
       /// whenever it does not throw.
       /// </summary>
       public override bool GetItemProperties(List<EItem> items)
    {
        Debugging.LogTrace.WriteMethodLog(true, "RedundantSever.GetItemProperties");
        List<EItem> inneritems = new List<EItem>();
        items.Where(i => i is RedundantItemBETA).ToList().ForEach(r => inneritems.Add((r as RedundantItemBETA).CurrentItem));
        OPCServer ocserver = (items.FirstOrDefault() as RedundantItemBETA)?.CurrentItem.Server as OPCServer;
        UAServer uaserver = (items.FirstOrDefault() as RedundantItemBETA)?.CurrentItem.Server as UAServer;
        if (ocserver != null)
        {
            ocserver.GetItemProperties(inneritems);
            foreach (EItem i in inneritems)
            {
                // Only OPCItem results are copied back here, and the Tag of each inner item must
                // hold its RedundantItemBETA wrapper.
                if (i is OPCItem)
                    (i.Tag as RedundantItemBETA).SetProperties(i.Properties);
            }
        }
        if (uaserver != null)
        {
            uaserver.GetItemProperties(inneritems);
            foreach (EItem i in inneritems)
            {
                if (i is UAItem)
                    (i.Tag as RedundantItemBETA).SetProperties(i.Properties);
            }
        }
        Debugging.LogTrace.WriteMethodLog(false, "RedundantSever.GetItemProperties");
        return true;
    }
    /// <summary>
    /// Connects according to the mode, then settles the state in DoneConnect. It returns without
    /// action when already connected or when there are no inner servers. Queued messages are
    /// cleared, and BState stays Waiting until DoneConnect resets it to None.
    /// </summary>
    public override void Connect()
        {
            if (Connected) return;
            if (m_servers.Count == 0) return;
            if (ResourceInfo.Count > 0) ResourceInfo.Clear();
            if (BState != BaseState.Waiting)
                BState = BaseState.Waiting;
            switch (m_failovermode)
            {
                // Hot and Warm connect every inner server; Warm differs only in which items are
                // enabled later.
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer s in m_servers)
                        s.Connect();
                    break;
                // Cold connects only the primary; the other servers stay disconnected until a
                // switch-over.
                case FailOverMode.Cold:
                    PrimaryServer.Connect();
                    break;
                default:
                    throw new NotImplementedException(m_failovermode.ToString() + " connection");
            }
            DoneConnect();
        }
        /// <summary>
        /// Derives the wrapper's state from the inner servers after Connect; the wrapper counts as
        /// connected if any inner server is. If the current server did not connect, the first
        /// connected server takes over and, with promotion on, also becomes primary. For example,
        /// in Hot with servers A and B where only B connected, B becomes current, State becomes
        /// Synchronous and A starts reconnecting.
        /// </summary>
        private void DoneConnect()
        {
            Connected = Servers.Any(s=>s.Connected);
            if (Connected)
            {
                if (!CurrentServer.Connected)
                {
                    Servers.CurrentServer = Servers.First(s => s.Connected);
                    if (m_promotetoprimary) Servers.PrimaryServer = Servers.CurrentServer;
                }
                // In Hot and Warm, Asynchronous means every inner server is connected. Synchronous
                // marks a partial set, and each missing server gets StartReconnect(10). Cold is
                // always Asynchronous here, because only one server is connected in that mode.
                switch (FailoverMode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        if (Servers.TrueForAll(s => s.Connected))
                            State = ServerState.Asynchronous;
                        else
                        {
                            State = ServerState.Synchronous;
                            foreach (EServer server in Servers.Where(s => !s.Connected))
                            {
                                server.StartReconnect(10);
                            }
                        }
                        break;
                    case FailOverMode.Cold:
                        State = ServerState.Asynchronous;
                        break;
                }

             // Existing subscriptions are rebuilt on the new connections before monitoring starts.
             if (Subscriptions.Count>0) ReSubscribeItems();
             if (AutoMonitorServer) StartMonitoring();
             ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel=ResourceInfo.Level.Info;
            info.ErrorCode= (uint)ResourceInfo.ErrorCodes.GoodCode;
            info.Description = "Connected successfully to Redundant server: " + UserFriendlyName;
            info.Date=DateTime.Now;
            ResourceInfo.EnqueueIfUnique(info);
            }
            else
            {
                // No inner server connected: one queued message from each server is moved into
                // this wrapper's queue.
                foreach (EServer server in Servers)
                {
                    if (server.ResourceInfo.Count > 0)
                        ResourceInfo.EnqueueIfUnique(server.ResourceInfo.Dequeue());
                }
                // Connected is set to true here even though no inner server is connected. The Host
                // item shows 'No OPC Connection', State is Asynchronous and every inner server
                // starts reconnecting.
                Connected = true;
                DiagnosticItem server1diag = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                server1diag.ForceWrite("No OPC Connection");
                State = ServerState.Asynchronous;
                foreach (EServer server in Servers.Where(s => !s.Connected))
                {
                    server.StartReconnect(10);
                }
            }
            // The inner queues are emptied after the messages above were taken, so CheckStatus
            // later only sees messages queued after this connect.
            FlushSourceMessages();
            // Each inner server's state goes to its ServerStatus item, keyed by 'ServerStatus'
            // plus that server's computer BrowsePath. CreateSystemItems and Server_PropertyChanged
            // build the same key.
            foreach (EServer s in m_servers)
                GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + s.Computer.BrowsePath).ForceWrite(s.State.ToString());
     BState = BaseState.None;
        }
        /// <summary>
        /// Routes data change events from the inner subscriptions to the wrapper.
        /// RemoveDataChangedEvent runs first, so a repeated call does not stack handlers. In Hot
        /// and Warm, each connected server's inner subscription is attached and its DataChanged
        /// feeds RedundantSubscription.OnDataChange, and the -= before += keeps at most one such
        /// handler. First throws if a connected server has no inner subscription in the wrapper.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            RedundantSubscription redsub = subscription as RedundantSubscription;
            RemoveDataChangedEvent(subscription);
            switch (m_failovermode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer server in Servers)
                    {
                        if (!server.Connected) continue;
                            ISubscription innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);
                            server.AddDataChangedEvent(innersub);
                            innersub.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                            innersub.DataChanged += (subscription as RedundantSubscription).OnDataChange;
                    }
                    break;
                case FailOverMode.Cold:
                    //only the current server gets the data changed event
                    Servers.CurrentServer.AddDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
                    (subscription as RedundantSubscription).CurrentSubscription.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                    (subscription as RedundantSubscription).CurrentSubscription.DataChanged += (subscription as RedundantSubscription).OnDataChange;
                    break;
            }
            // The outer subscription's own event is routed to SubscriptionDataChanged;
            // RemoveDataChangedEvent undoes this line.
            subscription.DataChanged += SubscriptionDataChanged;
        }
        /// <summary>
        /// Recreates a subscription from an existing one. The update rate is copied into a local,
        /// so the rate revision that the overload makes through ref cannot change the template.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int shouldnotchange = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref shouldnotchange, ref exists);
        }
        /// <summary>
        /// Returns the existing RedundantSubscription with the same name and rate, or builds a new
        /// one from inner subscriptions: one per connected server in Hot and Warm, or one on the
        /// current server in Cold. Any failure returns null. The new wrapper is added to
        /// Subscriptions only when bExists is still false at the end.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            ISubscription subscription = null;
            List<ISubscription> innersubs = new List<ISubscription>();
            Debugging.LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");
            try
            {
                // If several subscriptions match, the last match is returned.
                foreach (RedundantSubscription sub in Subscriptions)
                    if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        subscription = sub;
                    }

                // bExists is also passed by ref to each inner AddSubscription, so an inner answer
                // of true reaches the check below that decides whether the new wrapper is stored.
                if (!bExists)
                {
                    try
                    {
                        switch (m_failovermode)
                        {
                            case FailOverMode.Hot:
                            case FailOverMode.Warm:
                                foreach (EServer server in Servers)
                                {
                                    ISubscription innersub = null;
                                    try
                                    {
                                        if (!server.Connected) continue;
                                        innersub = server.AddSubscription(sName, active, ref iUpdateRate, ref bExists);
                                    }
                                    catch (Exception e)
                                    {
                                        Debugging.LogTrace.WriteError("An error occurred adding an item to the " + server.UserFriendlyName + " server on computer " + server.Computer.UserFriendlyName + e.ToString());
                                        Debugging.LogTrace.WriteError("Skipping the addsubscription");
                                        // A server that throws is logged and left out of
                                        // innersubs, so the wrapper can hold fewer inner
                                        // subscriptions than there are servers.
                                        continue;
                                    }
                                    innersubs.Add(innersub);
                                }
                                break;
                            case FailOverMode.Cold:
                                // In Cold an exception from this call is not caught per server;
                                // the surrounding handler logs it and returns null.
                                ISubscription redundantsubscription = Servers.CurrentServer.AddSubscription(sName, active, ref iUpdateRate, ref bExists);
                                innersubs.Add(redundantsubscription);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: "
                          + e.ToString());
                        return null;
                    }
                    // Each inner call may revise iUpdateRate through ref, so later servers receive
                    // the revised value, and the first inner subscription is compared with the
                    // last revision. For example, a request for 500 where server A revises to 1000
                    // and B keeps 1000 passes. If A keeps 500 while B revises to 1000, the check
                    // fails, and the created inner subscriptions are removed before null is
                    // returned.
                    if (innersubs.FirstOrDefault() == null ||
                        innersubs.FirstOrDefault().UpdateRate != iUpdateRate)
                    {
                        Debugging.LogTrace.WriteWarning("Revised update rate is different than the update rate requested: " + iUpdateRate.ToString() + " Revised:" + innersubs.FirstOrDefault()?.UpdateRate.ToString());
                        if (innersubs.FirstOrDefault() != null)
                        {
                            // Removes the inner subscriptions by position, pairing innersubs[i]
                            // with Servers[i].
                            for (int i = 0; i < innersubs.Count; i++)
                            {
                                if (innersubs[i] != null) Servers[i].RemoveSubscription(innersubs[i]);
                            }
                        }
                        return null;
                    }
                    subscription = new RedundantSubscription(this, innersubs);
                }
            }
            catch (Exception e)
            {
                // Errors outside the inner loop go through CheckException, which also writes the
                // LastKnownError diagnostic item.
                CheckException(e, false);
                return null;
            }
            // Enabling also applies to an existing subscription that was found by name and rate.
            if (active) subscription.Enable(true);
            if (!bExists)
            {
                Subscriptions.Add(subscription as RedundantSubscription);
            }
            return subscription;
        }
        /// <summary>
        /// Adds nothing to the base enumeration.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            List<Resource> resources = base.EnumerateResources();
            return resources;
        }
        /// <summary>
        /// Browses the current server and wraps what it finds; rLevel is not read. For a UAServer,
        /// the result is narrowed to the children of the DataPool node, and then to the children of
        /// the first of those whose name is not '_ExpertSystem'. If no such child exists, the
        /// cached branches and items are returned at once. Xi servers that return results throw
        /// NotImplementedException.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> resources = null;
            switch (m_failovermode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    // Hot and Warm browse only the current server. The counterparts on the other
                    // servers are built from its paths, not browsed.
                    resources = Servers.CurrentServer.Browse();
                    if (resources.Count > 0)
                    {
                        if (Servers.CurrentServer is XiServer)
                            throw new NotImplementedException("Xi Server browse is not currently supported.");
                        else if (Servers.CurrentServer is UAServer)
                        {
                            //Find DataPool
                            Resource datapool = resources.FirstOrDefault(i => i.BrowsePath.ToLower() == "DataPool".ToLower());
                            // DataPool is matched on BrowsePath in lower case; if it is absent,
                            // the top-level results are used unchanged.
                            if (datapool != null)
                            {
                                resources = datapool.Browse();
                                Resource expertsystem = resources.FirstOrDefault(i => i.UserFriendlyName != "_ExpertSystem");
                                if (expertsystem == null)
                                    return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
                                resources = expertsystem.Browse();
                            }

                        }
                    }
                    break;
                case FailOverMode.Cold:
                    resources = Servers.CurrentServer.Browse();
                    break;
            }
            // Resources already cached under the same identifier are skipped, so browsing again
            // adds only new entries.
            foreach (Resource r in resources)
            {
                if (r is EBranch)
                {
                    if (!BranchExists((r as EBranch).GetIdentifier()))
                    {
                        // The inner server's _ExpertDiagnostics branch is not wrapped.
                        if (r.UserFriendlyName != VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
                        {
                            // CreateWrappedBranches returns the browsed branch first, followed by
                            // one branch per other server.
                            List<EBranch> wrappedbranches = CreateWrappedBranches(r as EBranch);
                            RedundantBranchBETA branch = new RedundantBranchBETA(this, wrappedbranches);
                            Branches.Add((branch as EBranch).GetIdentifier(), branch as EBranch);
                        }
                    }
                }
                else if (r is EItem)
                {
                    if (!ItemExists((r as EItem).GetItemIdentifier()))
                    {
                        List<EItem> wrappeditems = CreateWrappedItems(r as EItem);
                        RedundantItemBETA item = new RedundantItemBETA(this, wrappeditems);
                        Items.Add(item.GetItemIdentifier(), item as EItem);
                    }
                }
            }
            if (!HasItems) HasItems = true;
            // Returns the whole cache, not just what this browse added.
            return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
        }
        /// <summary>
        /// The status reflects the current server only.
        /// </summary>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            return CurrentServer.CheckServerStatus();
        }
        /// <summary>
        /// The rate is checked, and possibly adjusted through ref, by the current server alone.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return CurrentServer.CheckUpdateRate(ref rate);
        }
        /// <summary>
        /// Tears down the wrapper and every inner server. IsReconnecting is cleared first; when
        /// Reconnect is running for this wrapper, it checks that flag every second and returns once
        /// the flag is false.
        /// </summary>
        public override void Disconnect()
        {
            IsReconnecting = false;
            // In the Reconnecting state, the field _State is set directly to Disconnected together
            // with Connected=false, before the State property is assigned below.
            if (_State == ServerState.Reconnecting)
            {
                Connected = false;
                _State = ServerState.Disconnected;
            }
            State = ServerState.Disconnected;
            StopMonitoring();
            // Every inner server is disconnected, whatever the failover mode.
            foreach (EServer server in m_servers)
            {
                server.Disconnect();
            }
            Connected = false;
        }
        /// <summary>
        /// Polls only the wrappers whose current inner item belongs to CurrentServer; other items
        /// are left untouched. Inner items map to their wrappers in a dictionary, so an inner item
        /// given twice makes Add throw. After the read, values are copied back and each wrapper
        /// gets an info message; with three items, each message reads 'Polled 3 items from' plus
        /// the wrapper's name.
        /// </summary>
        public override void ReadItems(List<EItem> items)
        {
            Dictionary<EItem, EItem> readitems = new Dictionary<EItem, EItem>();
            foreach (EItem item in items)
            {
                if (item is RedundantItemBETA && (item as RedundantItemBETA).CurrentItem.Server == CurrentServer)
                    readitems.Add((item as RedundantItemBETA).CurrentItem, item);
            }
            CurrentServer.ReadItems(readitems.Keys.ToList());
            foreach (KeyValuePair<EItem, EItem> pair in readitems)
            {
                pair.Value.SetProperties(pair.Key.Properties);
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                if (items.Count() == 1)
                    info.Description = "Polled " + items[0].UserFriendlyName + " from " + UserFriendlyName;
                else
                    info.Description = "Polled " + items.Count().ToString() + " items from " + UserFriendlyName;
                info.MessageLevel = ResourceInfo.Level.Info;
                info.ErrorCode = (uint)ResourceInfo.ErrorCodes.GoodCode;
                pair.Value.ResourceInfo.EnqueueIfUnique(info);
            }
                // LastContact is refreshed even when no item qualified for the read.
                UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
        }
        /// <summary>
        /// Removes the matching inner subscription from each server in Hot and Warm, or only from
        /// the current server in Cold, and then drops the wrapper. FirstOrDefault yields null when
        /// a server has no inner subscription, and that null is passed to RemoveSubscription.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            ISubscription redundantsub = null;
            switch (m_failovermode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer server in Servers)
                    {
                        redundantsub = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == server);
                        server.RemoveSubscription(redundantsub);
                        (Subscription as RedundantSubscription).Subscriptions.Remove(redundantsub);
                    }
                    break;
                case FailOverMode.Cold:
                    redundantsub = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == Servers.CurrentServer);
                    Servers.CurrentServer.RemoveSubscription(redundantsub);
                    (Subscription as RedundantSubscription).Subscriptions.Remove(redundantsub);
                    break;
                default:
                    break;
            }
            Subscriptions.Remove(Subscription);
        }
        /// <summary>
        /// Only sets the flag. Initialize turned on AutoMonitorServer for each inner server, and
        /// nothing here starts their monitoring.
        /// </summary>
        public override bool StartMonitoring()
        {
            if (IsMonitoring) return IsMonitoring;
            IsMonitoring = true;
            return IsMonitoring;
        }
        /// <summary>
        /// In Hot and Warm, each inner server and its computer stop monitoring; in Cold, only the
        /// primary does. The return value is true once the flag is cleared.
        /// </summary>
        public override bool StopMonitoring()
        {
            switch (m_failovermode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer server in Servers)
                    {
                        if (server.Computer.IsMonitoring)
                        {
                            server.Computer.StopMonitoring();
                        }
                        server.StopMonitoring();
                    }
                    break;
                case FailOverMode.Cold:
                    PrimaryServer.StopMonitoring();
                    break;
            }
            IsMonitoring = false;
            return !IsMonitoring;
        }
        /// <summary>
        /// Subscribes the wrapper's items on the inner servers, and throws ExpertException for
        /// rates below MaxUpdateRate. DiagnosticItem entries are kept local and always enabled.
        /// Every other entry must be a RedundantItemBETA with an inner item for each server,
        /// otherwise the cast or First fails. iUpdateRate is passed by ref to each server in turn,
        /// so a revision made by one server is the value the next one receives.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            if (iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            //Create the list of items to subscribe to.
            List<EItem> serveritems = new List<EItem>();
            //set the state of diagnosticitems
            List<EItem> diagitems = new List<EItem>();
            foreach (EItem item in rItems)
            {
                if (item is DiagnosticItem)
                {
                    item.Enabled = true;//The diagnostic items should always be enabled
                    item.Active = true;
                    diagitems.Add(item);
                }
                else
                    serveritems.Add(item);
            }

            //subscribe to the server item
            if (serveritems.Count > 0)
            {
                switch (FailoverMode)
                {
                    // Hot subscribes every server with EnableOnAdd true.
                    case FailOverMode.Hot:
                        foreach (EServer server in Servers)
                        {
                            List<EItem> iitems = new List<EItem>();
                            foreach (EItem item in serveritems)
                            {
                                EItem iitem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == server);
                                iitem.EnableOnAdd = true;
                                iitems.Add(iitem);
                            }
                            server.SubscribeToItems(iitems, ref iUpdateRate);
                        }
                        break;
                    // Warm and Cold subscribe the current server with its items enabled, and then
                    // also subscribe every non-current server with EnableOnAdd false.
                    case FailOverMode.Warm:
                    case FailOverMode.Cold:
                        List<EItem> citems = new List<EItem>();
                        foreach (EItem item in serveritems)
                        {
                            EItem citem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == CurrentServer);
                            citem.EnableOnAdd = true;
                            citems.Add(citem);
                        }
                        CurrentServer.SubscribeToItems(citems, ref iUpdateRate);
                        foreach (EServer server in Servers)
                        {
                            if (server != CurrentServer)
                            {
                                List<EItem> sitems = new List<EItem>();
                                foreach (EItem item in serveritems)
                                {
                                    EItem sitem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == server);
                                    sitem.EnableOnAdd = false;
                                    sitems.Add(sitem);
                                }
                                server.SubscribeToItems(sitems, ref iUpdateRate);
                            }
                        }
                        break;
                }
            }
            //handle pushing the update for the diagnostic items.
            foreach (EItem item in rItems)
            {
                // Every requested item, diagnostic or not, is marked Asynchronous with the final,
                // possibly revised rate and added to ActiveItems.
                item.State = EItem.ItemState.Asynchronous;
                item.Properties.UpdateRate = iUpdateRate;
                ActiveItems.Add(item);
            }
            if (diagitems.Count > 0)
            {
                // The current values of diagnostic items are pushed at once, and their triggers
                // are reinitialized.
                SubscriptionDataChanged(null, diagitems);
                diagitems.ForEach(d => d.ReInitializeTrigger());
            }
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;

            // The message is built from rItems[0]; an empty list reaches the else branch and
            // throws on that index. For one item the text depends on State: Asynchronous gives an
            // info message, and Synchronous gives a warning with the AsyncReadMode code.
            if (rItems.Count() == 1)
            {
                info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = ResourceInfo.Level.Info;
                    info.ErrorCode = (uint)ResourceInfo.ErrorCodes.GoodCode;
                    info.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == ServerState.Synchronous)
                {
                    info.ErrorCode = (uint)ResourceInfo.ErrorCodes.AsyncReadMode;
                    info.MessageLevel = ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName + "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks" + Environment.NewLine
                           + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }
            else
            {
                info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                // For several items, any state other than Asynchronous gives the warning.
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = ResourceInfo.Level.Info;
                    info.ErrorCode = (uint)ResourceInfo.ErrorCodes.GoodCode;
                    info.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine
                         + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }
            if (info.Description != "")
            {
                ResourceInfo.EnqueueIfUnique(info);
            }
            return true;
        }
        /// <summary>
        /// Reverses SubscribeToItems. Diagnostic items are disabled locally with rate -1. Every
        /// other item must be a RedundantItemBETA, and its inner items are removed from every
        /// server in all modes, with false passed as the delete flag. All items then go to
        /// ManualPoll with rate -1, their watchdogs stop and they leave ActiveItems; the message
        /// reads rItems[0], so an empty list throws.
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            List<EItem> serveritems = new List<EItem>();
            List<EItem> diagitems = new List<EItem>();
            foreach (EItem item in rItems)
            {
                if (item is DiagnosticItem)
                {
                    item.Enabled = false;
                    item.Active = false;
                    item.Properties.UpdateRate = -1;
                }
                else
                    serveritems.Add(item);
            }

            switch (FailoverMode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                case FailOverMode.Cold:
                    foreach (EServer server in Servers)
                    {
                        List<EItem> serverwant = new List<EItem>();
                        foreach (EItem item in serveritems)
                        {
                            EItem itemtorem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == server);
                            serverwant.Add(itemtorem);
                        }
                        server.UnSubscribeToItems(serverwant, false);
                    }
                    break;
            }

            foreach (EItem item in rItems)
            {
                item.State = EItem.ItemState.ManualPoll;
                item.Properties.UpdateRate = -1;
                item.StopWatchdog();
                ActiveItems.Remove(item);
            }
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
            info.DestinationComputerName = null;
            info.MessageLevel = ResourceInfo.Level.Info;
            info.ErrorCode = (uint)ResourceInfo.ErrorCodes.GoodCode;
            info.Description = "Unsubscribed from successfully";
            info.Date = DateTime.Now;
            if (info.Description != "")
            {
                ResourceInfo.EnqueueIfUnique(info);
            }
        }
        /// <summary>
        /// Inner handlers are detached only while State is Asynchronous; in any other state, only
        /// the outer handler on the last line is removed. In Hot and Warm, First throws if a
        /// connected server lacks an inner subscription.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            if (State == ServerState.Asynchronous )
            {
                switch (m_failovermode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        foreach (EServer server in Servers)
                        {
                            if (!server.Connected) continue;
                                ISubscription innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);
                                server.RemoveDataChangedEvent(innersub);
                                innersub.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                        }
                        break;
                    case FailOverMode.Cold:
                        //only the current server gets the data changed event
                        Servers.CurrentServer.RemoveDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
                        (subscription as RedundantSubscription).CurrentSubscription.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                        break;
                }
            }
            subscription.DataChanged -= SubscriptionDataChanged;
        }
        /// <summary>
        /// Rebuilds every subscription, as DoneConnect does after a connect. The subscriptions and
        /// copies of their item lists are taken before ClearSubscriptions runs on the inner and
        /// outer subscriptions. Each subscription is then recreated through
        /// AddSubscription(template), given data change routing when new, refilled, and re-enabled
        /// for the items that were enabled.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            //Get the list of subscriptions and items to resubscribe to
            Dictionary<ISubscription, List<EItem>> subitems = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription sub in Subscriptions)
            {
                Debugging.LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Name);
                subitems.Add(sub, new List<EItem>(sub.Items));
            }
            ClearSubscriptions();
            foreach (KeyValuePair<ISubscription, List<EItem>> pair in subitems)
            {
                // Subscriptions whose name contains 'system' in any letter case, such as
                // 'SystemItems', are not recreated.
                if (pair.Key.Name.ToLower().Contains("System".ToLower()))
                    continue;
                bool exists = false;
                // A null result, from a failure or a rate mismatch, skips that subscription and
                // its items.
                ISubscription sub = AddSubscription(pair.Key, ref exists);
                if (sub == null) continue;
                if (!exists) AddDataChangedEvent(sub);
                sub.AddItems(pair.Value);
                sub.EnableItems(pair.Value.Where(i => i.Enabled).ToList(), true);
            }
            Debugging.LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }
        /// <summary>
        /// Clears the inner servers' subscriptions first, then the wrapper's own list in the base
        /// class.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            foreach (EServer s in m_servers)
            {
                s.ClearSubscriptions();
            }
            base.ClearSubscriptions();
        }

        /// <summary>
        /// Gets the message from the base handler, writes it to LastKnownError and pushes that item
        /// to subscribers. If the item is missing, ForceWrite is skipped, but a list holding null
        /// is still pushed.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            DiagnosticItem dg = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);
            string msg = base.CheckException(e, bSendMessage);
            dg?.ForceWrite(msg);
            SubscriptionDataChanged(null, new List<EItem>() { dg });
            return msg;
        }
        /// <summary>
        /// Reacts to changes in the server collection. On CurrentServer, the Host item is rewritten
        /// from the computer of sender, read as an EServer: the machine name when that computer is
        /// local, otherwise its BrowsePath. Other property names are ignored.
        /// </summary>
        void Serverslist_Propertychanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                //Update the host diagnostic item
                case "CurrentServer":
                    DiagnosticItem host = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                    if (host != null)
                     host.ForceWrite((sender as EServer).Computer.IsLocal ? Environment.MachineName : (sender as EServer).Computer.BrowsePath);
                    UpdateAllDiagnosticItemsOfType(host);
                    break;
            }
            
        }
        /// <summary>
        /// Creates or reuses the virtual diagnostics branch and fills it. The reconnect item and
        /// the removal of the LastCallback watchdog run on every call. Host, ServerIdentifier, one
        /// ServerStatus item per inner server, LastKnownError and Failover are added only when
        /// missing. CurrentServer and PrimaryServer must be set before this runs.
        /// </summary>
        protected override void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
        {

            VirtualBranch system = null;
            if (!Branches.ContainsKey(branch.ToString()))
            {
                system = new VirtualBranch(this, branch);
                Branches.Add((system as EBranch).GetIdentifier(), system as EBranch);
            }
            else system = Branches[branch.ToString()] as VirtualBranch;


            ItemProperties prop = new ItemProperties();
            prop.DataType = typeof(bool);
            prop.Description = "Forces a reconnection of the server.";
            prop.Writeable = true;
            prop.Validated = true;
            // Writeable bool item 'ResetConnectionsToAllServers', written false at creation; the
            // watchdog set up below turns a true value into a reconnect.
            DiagnosticItem reconnect = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer, "ResetConnectionsToAllServers", prop,true);

            reconnect.ForceWrite(false);
            system.Items.Add(reconnect.GetItemIdentifier(), reconnect);
            //Watchdog
            ValueComparisonTrigger reconnecttrigger = new ValueComparisonTrigger();
            // The trigger compares the reconnect item with true and waits for good status before
            // firing the ExpertAction that has ReconnectServer set.
            reconnecttrigger.ValueOperandOne.Enabled = true;
            reconnecttrigger.ValueOperandOne.Operand = "0";
            reconnecttrigger.ValueOperandOne.Value = true;
            reconnecttrigger.WaitForGoodStatus = true;
            reconnecttrigger.SetItem(reconnect);
            ExpertAction reconnectaction = new ExpertAction();
            reconnectaction.ReconnectServer = true;
            reconnect.CreateWatchdog(new List<Trigger>() { reconnecttrigger }, new List<Action>() { reconnectaction });


            //remove the watchdog on the LastCallback diagnostic item for redundant server
            base.CreateSystemItems(branch);
            // After base.CreateSystemItems runs, the LastCallback item is looked up and its
            // watchdog is deleted.
            DiagnosticItem callback = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);
            callback.Watchdog.Delete();
            
            // Host starts with the current server's machine name when that server is local,
            // otherwise with its computer BrowsePath.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host) == null)
            {
            prop = new ItemProperties();
            prop.DataType = typeof(string);
            prop.Description="Shows the current host of the Redandant Server";
            prop.Validated = true;
            prop.Writeable=false;
            DiagnosticItem host = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.Host, DiagnosticItem.DefaultDiagnosticItemTypes.Host.ToString(), prop,true);
                if (host != null)
                    host.ForceWrite(CurrentServer.Computer.IsLocal ? Environment.MachineName : CurrentServer.Computer.BrowsePath);
            system.Items.Add(host.GetItemIdentifier(), host);
            }

            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier) == null)
            {
                prop = new ItemProperties();
                prop.DataType = typeof(string);
                prop.Description = "Shows the server progid or url in redundancy";
                prop.Validated = true;
                prop.Writeable = false;
                DiagnosticItem serverdiagnostic = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier.ToString(), prop, true);
                if (serverdiagnostic != null)
                {
                    // Written once from the primary server at creation; nothing in this class
                    // rewrites it later.
                    serverdiagnostic.ForceWrite(PrimaryServer.GetProgIDIdentifier());

                }
                    system.Items.Add(serverdiagnostic.GetItemIdentifier(), serverdiagnostic);
            }
            foreach (EServer server in m_servers)
            {
                // One status item per inner server, keyed by 'ServerStatus' plus the computer
                // BrowsePath. Two inner servers on the same computer therefore map to one key.
                if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + server.Computer.BrowsePath) == null)
                {
                    string computername = server.Computer.BrowsePath;
                    prop = new ItemProperties();
                    prop.DataType = typeof(string);
                    prop.Description = "Shows the current status of the server on computer: " + computername;
                    prop.Validated = true;
                    prop.Writeable = false;
                    DiagnosticItem serverstatus = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + computername, prop,true);
                    serverstatus.ForceWrite(server.State.ToString());
                    system.Items.Add(serverstatus.GetItemIdentifier(), serverstatus);
                }
            }

            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError)==null){
            prop = new ItemProperties();
            prop.DataType = typeof(string);
            prop.Description="Shows the last known error encountered by the server";
            prop.Validated = true;
            prop.Writeable=false;
            DiagnosticItem laststate = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError.ToString(), prop,true);
            laststate.ForceWrite("N/A");
                system.Items.Add(laststate.GetItemIdentifier(), laststate);
            }
            // Writeable bool Failover item. Its watchdog uses a RedundancyAction bound to this
            // wrapper with InitiateSwitchOver set, and fires when the value compares to true after
            // good status. An existing active watchdog is disposed before the new one is made.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Failover) == null)
            {
                //Create the failover diagnostic item
            prop = new ItemProperties();
            prop.DataType = typeof(bool);
            prop.Description="When value changes it switches connections from the primary to the secondary";
            prop.Validated = true;
            prop.Writeable=true;
            DiagnosticItem failover = new DiagnosticItem(system, DiagnosticItem.DefaultDiagnosticItemTypes.Failover, DiagnosticItem.DefaultDiagnosticItemTypes.Failover.ToString(), prop,true);
            failover.ForceWrite(false);
            //Watchdog
             reconnecttrigger = new ValueComparisonTrigger();
             RedundancyAction redundancyaction = new RedundancyAction();
            redundancyaction.SetServer(this);
            reconnecttrigger.ValueOperandOne.Enabled = true;
            reconnecttrigger.ValueOperandOne.Operand = "0";
            reconnecttrigger.ValueOperandOne.Value = true;
            reconnecttrigger.WaitForGoodStatus = true;
            reconnecttrigger.SetItem(failover);
            redundancyaction.InitiateSwitchOver = true;
            if (failover.Watchdog!=null&&failover.Watchdog.Active) failover.Watchdog.Dispose();
            failover.CreateWatchdog(new List<Trigger>{reconnecttrigger}, new List<Action>{redundancyaction});
            system.Items.Add(failover.GetItemIdentifier(), failover);
            }
        }
        private string  CreateUniqueID()
        {
            string uid = "";
            uid = UserFriendlyName;
            uid += m_servers.First().Url;
            uid += m_failovermode.ToString();
            uid += m_promotetoprimary.ToString();
            return uid;
        }
        /// <summary>
        /// Gives the wrapper a new AppID only when it has none. ProgID is 'RedundantServer'
        /// followed by each inner computer's BrowsePath, so two hosts give
        /// RedundantServer.hostA.hostB.
        /// </summary>
        private void CreateCOMServerInfo()
        {
            if (AppID == Guid.Empty)
                AppID = Guid.NewGuid();
            ProgID = "RedundantServer";
            foreach (EServer server in m_servers)
            {
                ProgID = ProgID + "." + server.Computer.BrowsePath;
            }
            Description = UserFriendlyName;
        }
        /// <summary>
        /// Two wrappers are equal when their identity keys match; null or any other type is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            RedundantServerBETA server = obj as RedundantServerBETA;
            if (server == null) return false;
            if (server.m_uniqueID == m_uniqueID) return true;
            return false;
        }
        /// <summary>
        /// On NoNetwork, the first server of the sending computer is marked Reconnecting and run
        /// through CheckStatus. On NetworkGood, that server is reconnected after ReconnectTime
        /// unless the mode is Cold. FirstOrDefault gives null for a computer with no servers.
        /// </summary>
        void Computer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NoNetwork":
                    Console.WriteLine("NoNetwork: " + (sender as EComputer).DirectoryPath?.ToString());
                    EServer server = (sender as EComputer).Servers.FirstOrDefault();
                    server.SetState(EServer.ServerState.Reconnecting);
                    CheckStatus(server);
                    break;
                case "NetworkGood":
                    Console.WriteLine("NetworkGood: " + (sender as EComputer).DirectoryPath?.ToString());
                    server = (sender as EComputer).Servers.FirstOrDefault();
                    if (m_failovermode != FailOverMode.Cold)
                        StartReconnect(server, ReconnectTime);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Central handler for events from the inner servers. Senders that are a RedundantServer
        /// are ignored, and everything else runs under m_serverpropchanged. For ServerState,
        /// ServerConnection and the default case, the sender is an EServer; for SubscriptionUpdate
        /// and Done, it is the List&lt;EItem&gt; of the items involved.
        /// </summary>
        void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is RedundantServer) return;

            lock (m_serverpropchanged)
            {

                if (sender is EServer)
                {

                    // Refreshes the sender's ServerStatus item on every event from a server,
                    // whatever the property name.
                    DiagnosticItem dg = GetDiagnosticItem(
                        DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus,
                        DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + (sender as EServer).Computer.BrowsePath);
                    dg?.ForceWrite((sender as EServer).State.ToString());
                    SubscriptionDataChanged(null, new List<EItem>() { dg });
                }
                switch (e.PropertyName)
                {
                    case "ServerState":
                        System.Diagnostics.Debug.WriteLine(string.Format("Server: {0} - State:{1}", (sender as EServer).Url, (sender as EServer).State));

                        // Only the Reconnecting state triggers the lost-connection handling in
                        // CheckStatus.
                        if ((sender as EServer).State == EServer.ServerState.Reconnecting)
                        {
                            lock (m_statuslock)
                            {
                                CheckStatus(sender as EServer);
                            }
                        }
                        break;
                    // Forwards received values. Each inner item's Tag holds its RedundantItemBETA
                    // wrapper, which takes the new properties and is pushed to subscribers; items
                    // without such a Tag are dropped.
                    case "SubscriptionUpdate":
                        List<EItem> receiveditems = sender as List<EItem>;
                        System.Diagnostics.Debug.WriteLine(string.Format("Server: {0} - items: {1}",
                            receiveditems.FirstOrDefault()?.Server.Url, receiveditems.Count));
                        List<EItem> toUpdate = new List<EItem>();
                        //If we are not in hot mode and we receive a update from the non-current server, our fail over has failed and we are now connected to the primary server
                        if (FailoverMode != FailOverMode.Hot)
                            if (receiveditems.FirstOrDefault()?.Server != CurrentServer)
                                DetermineCurrentServer(receiveditems.FirstOrDefault()?.Server);
                        // Any callback refreshes both LastCallback and LastContact.
                        UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback, DateTime.Now);
                        UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                        EItem dataitem;
                        foreach (EItem item in receiveditems)
                        {
                            dataitem = item.Tag as EItem;
                            if (dataitem != null)
                            {
                                dataitem.SetProperties(item.Properties);
                                toUpdate.Add(dataitem);
                            }
                        }
                        SubscriptionDataChanged(null, toUpdate);
                        break;
                    // A reconnected server is set up through SetupServerFromDisconnection and
                    // announced. When it is the primary and promotion is off, the message text is
                    // replaced by the 'Receiving data from Primary server' form. Events where the
                    // server is not connected do nothing here.
                    case "ServerConnection":
                        if ((sender as EServer).Connected)
                        {
                            UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                            SetupServerFromDisconnection(sender as EServer);
                            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                            info.Source = GetType().Name;
                            info.MessageLevel = ResourceInfo.Level.Info;
                            info.ErrorCode = (uint)ResourceInfo.ErrorCodes.GoodCode;
                            info.Description = (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName + " connection has been re-established.";
                            if (sender as EServer == PrimaryServer && !m_promotetoprimary)
                            {
                                info.Description += Environment.NewLine;
                                info.Description = "Receiving data from Primary server " + (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName;
                            }
                            info.Date = DateTime.Now;
                            ResourceInfo.EnqueueIfUnique(info);
                            SendMessage();

                        }
                        break;
                    case "MessageInfo":
                        break;
                    // Raised with the list of items an inner server finished adding. That server's
                    // items are set up, and when it is the current server, the wrappers' triggers
                    // are reinitialized.
                    case "Done":
                        System.Diagnostics.Debug.WriteLine(string.Format("Server: {0} - Items Done: {1}", (sender as List<EItem>).FirstOrDefault()?.Server.Url, (sender as List<EItem>).Count));
                        // The server is taken from the first item; an empty list gives null and
                        // skips SetupItems.
                        EServer server = (sender as List<EItem>).FirstOrDefault()?.Server;
                        if (server != null)
                            SetupItems(server);

                        if (server == CurrentServer)
                        {
                            foreach (EItem item in (sender as List<EItem>))
                            {
                                if (item == null) continue;
                               dataitem = item.Tag as EItem;
                                if (dataitem != null)
                                {
                                    dataitem.ReInitializeTrigger();
                                }
                            }
                        }
                        break;
                    // Any other name, including RedundantServerConnected sent at the end of
                    // Reconnect, is only logged to the console.
                    default:
                        Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                        Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                        Console.WriteLine("Property: " + e.PropertyName);
                        Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Called when a wrapper that is not in Hot mode gets data from a server other than the
        /// current one. For each other server, every subscription that is disabled or has only
        /// disabled items calls InitiateSwitchOver to the sender. Two such subscriptions therefore
        /// mean two calls for the same server, and a subscription with no items counts as all
        /// disabled.
        /// </summary>
        private void DetermineCurrentServer(EServer server)
        {
            foreach (EServer s in m_servers.Where(s=>s!=server))
            {
                foreach (ISubscription sub in s.Subscriptions)
                {
                    if (!sub.Enabled || sub.Items.ToList().TrueForAll(i => i.Enabled == false))
                        InitiateSwitchOver(server);
                }

            }
        }

        /// <summary>
        /// Handles a lost inner server. It first pulls the first Error message queued on the
        /// server, or on its computer when the server's queue is empty, then moves the wrapper to
        /// Synchronous. If the lost server is the current one, the wrapper switches to another
        /// server. When none is found, State becomes Fail and active items are marked out of
        /// service; a lost backup only produces a warning.
        /// </summary>
        private void CheckStatus(EServer server)
        {
            ResourceInfo oldinfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ResourceInfo newinfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            oldinfo.Source = GetType().Name;
            newinfo.Source = GetType().Name;
            //grab the source message
            if (server.ResourceInfo.Count > 0)
            {
                bool check = true;
                // Dequeues until the first Error or the end of the queue. A queue of Info,
                // Warning, Error, Info loses three entries and keeps the last Info; a queue
                // holding only Info is emptied and the missing error is logged.
                do
                {
                    ResourceInfo info = server.ResourceInfo.Dequeue();
                    if(info.MessageLevel == ResourceInfo.Level.Error )
                    {
                        oldinfo = info;
                        check = false;
                    }
                    else if(server.ResourceInfo.Count==0)
                    {
                        check = false;
                        Debugging.LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName + ". Computer: "+ server.Computer.UserFriendlyName);
                    }
                } while (check);
            }
            else
            {
                if (server.Computer.ResourceInfo.Count > 0)
                {
                    bool check = true;
                    do
                    {
                        ResourceInfo info = server.Computer.ResourceInfo.Dequeue();
                        if (info.MessageLevel == ResourceInfo.Level.Error)
                        {
                            oldinfo = info;
                            check = false;
                        }
                        else if(server.Computer.ResourceInfo.Count==0)
                        {
                            check = false;
                            Debugging.LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName);
                        }
                    } while (check);

                }
            }
            // Without an Error message, oldinfo stays the fresh ResourceInfo built above, and its
            // code is the one carried forward.
            newinfo.ErrorCode = oldinfo.ErrorCode;

            //check status of inner server
            ResourceInfo info1 = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info1.Source = GetType().Name;
            info1.MessageLevel = ResourceInfo.Level.Error;
            info1.ErrorCode = oldinfo.ErrorCode;
            info1.Description = server.UserFriendlyName + " on computer " + Computer.UserFriendlyName + " has lost connection.";
            info1.Description += Environment.NewLine;
            SendMessage();
            // LastKnownError is written only when an Error message was found.
            if (oldinfo.MessageLevel == ResourceInfo.Level.Error)
            {
                DiagnosticItem dg = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);
                dg?.ForceWrite(oldinfo.Description);
                 SubscriptionDataChanged(null, new List<EItem>() { dg });
            }
            // Any lost server leaves the wrapper Synchronous, even when it was a backup.
            if (State != ServerState.Synchronous)
                State = ServerState.Synchronous;

            //fallback subscription to new server
            if (server == Servers.CurrentServer)
            {
                EServer newserver = null;
                bool abandoned = false;
                // Hot and Warm pick the replacement through NextAvailable. Cold uses Next, since
                // InitiateSwitchOver in Cold accepts a server that is not connected and starts its
                // reconnection.
                switch (m_failovermode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        newserver = Servers.NextAvailable();
                        break;
                    case FailOverMode.Cold:
                        newserver = Servers.Next();
                        break;
                }
                // No replacement: the Host item reads 'No OPC Connection', State becomes Fail, and
                // every non-diagnostic active item gets the out-of-service quality code, all
                // pushed in one update.
                if (newserver == null)
                {
                    newinfo.MessageLevel = ResourceInfo.Level.Error;
                    newinfo.Description = "No connected servers are available.  When a redundant server becomes reconnected, OPC Expert will switch to the server.";
                    DiagnosticItem dg = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);

                    dg.ForceWrite("No OPC Connection");
                   
                    State = ServerState.Fail;

                    List<EItem> changed = new List<EItem>() { dg };
                    foreach (EItem item in ActiveItems)
                    {
                        if (!(item is DiagnosticItem))
                        {//update the quality for the inner items
                            item.Properties.Quality = (uint)ResourceInfo.ErrorCodes.QualityOutOfService;
                            changed.Add(item);
                        }
                    }
                    SubscriptionDataChanged(null, changed);
                }
                else
                {
                    newinfo.MessageLevel = ResourceInfo.Level.Warning;
                    newinfo.Description = "Falling back to server: " + newserver.UserFriendlyName + " on computer " + newserver.Computer.UserFriendlyName;
                    // A failed switch is logged and sets abandoned, which skips the warning
                    // message below.
                    bool switchover = InitiateSwitchOver(newserver);
                    if (!switchover)
                    {
                        Debugging.LogTrace.WriteError("Fail over to " + newserver.Computer.UserFriendlyName + " failed.");
                        Debugging.LogTrace.WriteError("Abandoning the Failover...");
                        abandoned = true;
                    }
                }
                if (!abandoned)
                {
                    newinfo.Date = DateTime.Now;
                    ResourceInfo.EnqueueIfUnique(newinfo);
                    SendMessage();
                }
            }
            else
            {
                // A lost backup leaves the current server in place; only a warning is queued.
                ResourceInfo newinfo2 = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                newinfo2.Source = GetType().Name;
                newinfo2.MessageLevel = ResourceInfo.Level.Warning;
                newinfo2.ErrorCode = oldinfo.ErrorCode;
                newinfo2.Description = server.UserFriendlyName + " on computer " + server.Computer.UserFriendlyName + " has lost connection.";
                newinfo2.Description += Environment.NewLine;
                newinfo2.Description += "This server is currently serving as a backup server.  OPC Expert will continue to attempt to re-establish the connection to this server automatically.";
                newinfo2.Date = DateTime.Now;
                ResourceInfo.EnqueueIfUnique(newinfo2);
                SendMessage();
            }
            // Warm sets EnableOnAdd to false on the lost server's items, except those whose
            // identifier contains the _ExpertDiagnostics branch name. Cold, when any server is
            // still connected, stops the lost server's reconnection and sets EnableOnAdd to false
            // on all of its items. Hot leaves the lost server as it is.
            switch (m_failovermode)
            {
                case FailOverMode.Hot:
                    break;
                case FailOverMode.Warm:
                    foreach (ISubscription sub in server.Subscriptions)
                    {
                        foreach (EItem item in sub.Items)
                        {
                            if (!item.GetItemIdentifier().Contains(VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())) item.EnableOnAdd = false;
                        }
                    }
                    break;
                case FailOverMode.Cold:
                    if (Servers.Any(s => s.Connected))
                        {
                            server.StopReconnect();
                            foreach (ISubscription sub in server.Subscriptions)
                            {
                                foreach (EItem item in sub.Items)
                                {
                                    item.EnableOnAdd = false;
                                }
                            }
                        }
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Decides what a reconnected server becomes, and returns false without action while the
        /// wrapper itself is not Connected. In Hot and Warm, if every other server is down, this
        /// one becomes current and the state becomes Synchronous. If all servers are connected, the
        /// state becomes Asynchronous and the current server is set again. A partial set changes
        /// nothing, and in Cold this server becomes current while all others are disconnected.
        /// </summary>
        private bool SetupServerFromDisconnection(EServer server)
        {
            lock (m_lock)
            {
                if (!Connected) return false; ;
                System.Diagnostics.Debug.WriteLine("Setup Server: " + server.BrowsePath);

                switch (m_failovermode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        // With A current but down, B down and C reconnecting, every other server
                        // is down, so C becomes current.
                        if (Servers.Where(s => s != server).ToList().TrueForAll(s => s.Connected == false))
                        {//switch to this server if all the other servers are down.
                            System.Diagnostics.Debug.WriteLine("Setting server to current server: " + server.BrowsePath);
                            if (State != ServerState.Synchronous)
                                State = ServerState.Synchronous;
                            SetServerToCurrentServer(server);
                        }
                        else if (m_servers.TrueForAll(s => s.Connected))
                        {
                            if (State != ServerState.Asynchronous)
                            {
                                System.Diagnostics.Debug.WriteLine("All servers are connected, set to asynchronous. CurrentServer: " + CurrentServer.BrowsePath);
                                Debugging.LogTrace.WriteInfo("All servers are connected, set to asynchronous.");
                                State = ServerState.Asynchronous;
                                SetServerToCurrentServer(CurrentServer);
                            }

                        }
                        break;
                    case FailOverMode.Cold:
                        SetServerToCurrentServer(server);
                        if (State != ServerState.Asynchronous)
                            State = ServerState.Asynchronous;

                        //disconnect all other servers
                        foreach (EServer s in m_servers.Where(s => s != server))
                        {
                            // IsReconnecting is cleared before Disconnect, so a running Reconnect
                            // loop for that server stops at its next check.
                            s.IsReconnecting = false;
                            s.Disconnect();
                        }
                        break;
                }
                return true;
            }
        }
        /// <summary>
        /// Sets the current server, and also the primary when promotion is on. The Host item shows
        /// the primary server's host, not the current one's, so with promotion off it keeps the
        /// primary's name after a switch. The item is rewritten only when the value differs, but it
        /// is always pushed.
        /// </summary>
        private void SetServerToCurrentServer(EServer server)
        {
            lock (m_lock)
            {
                Servers.CurrentServer = server;
                if (m_promotetoprimary) Servers.PrimaryServer = server;
                DiagnosticItem primary = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);

                if (primary.Properties.Value?.ToString() != (Servers.PrimaryServer.Computer.IsLocal ? Environment.MachineName : Servers.PrimaryServer.Computer.BrowsePath))
                {
                    primary.ForceWrite(Servers.PrimaryServer.Computer.IsLocal ? Environment.MachineName : Servers.PrimaryServer.Computer.BrowsePath);
                }
                SubscriptionDataChanged(null, new List<EItem> { primary });

            }
        }
        /// <summary>
        /// Runs when an inner server reports Done, and returns false if that server is not
        /// connected. In Hot, or when the server is current, the items of all its subscriptions are
        /// enabled. If enabling throws, the server is set to Reconnecting and false is returned. In
        /// Cold, a non-current server is disconnected if all servers are connected, so only one
        /// server stays connected.
        /// </summary>
        private bool SetupItems(EServer server)
        {
            lock (m_lock)
            {
                Debugging.LogTrace.WriteInfo("17102501 - A server has recovered from a disconnection, resetting up the server.");
                System.Diagnostics.Debug.WriteLine("Setting up items from server: " + server.BrowsePath);
                System.Diagnostics.Debug.WriteLine("Current server: " + CurrentServer.BrowsePath);
                if (!server.Connected) return false;


                if (FailoverMode == FailOverMode.Hot
                    || server == Servers.CurrentServer)
                {
                    try
                    {
                        System.Diagnostics.Debug.WriteLine("Enabling items in subscriptions: " + server.Subscriptions.Count);
                        foreach (ISubscription sub in server.Subscriptions)
                            sub.EnableItems(true);
                    }
                    catch (Exception)//If we get a connection error after re-establishing the connection, report it over the diagnostics, so that we will reenter the reconnection procedure
                    {
                        Debugging.LogTrace.WriteInfo("17102505 - We have failed send to do a reconnection again");
                        server.State = ServerState.Reconnecting;
                        return false;
                    }
                }
                else if (FailoverMode == FailOverMode.Cold)
                {
                    //for cold if one of the servers was able to connect while the other wasnt able to connect at some point after the connection was 
                    //reestablished, need to disconnect.(event fires)
                    if (m_servers.TrueForAll(s => s.Connected))
                        server.Disconnect();
                }

                return true;
            }
        }
        /// <summary>
        /// Wraps the code in an Opc.ResultID and returns what ComUtilities.GetResultID gives for
        /// it.
        /// </summary>
        private bool IsDaError(int code)
        {
            Opc.ResultID result = new Opc.ResultID(code);

            return ComUtilities.GetResultID(result);
        }
        /// <summary>
        /// Makes newserver the current server. Null gives false. A server that is not connected
        /// gives false in Hot and Warm with nothing changed, while Cold accepts it. Warm then
        /// enables the new server's items, and Cold starts its reconnection; a failure in either
        /// starts a background disconnect into Reconnecting and returns false. The primary changes
        /// only on success with promotion on.
        /// </summary>
        private  bool InitiateSwitchOver(EServer newserver)
        {
            lock (m_lock)
            {
                Debugging.LogTrace.WriteMethodLog(true, "InitiateSwitchOver: ");
                Debugging.LogTrace.WriteInfo("InitiateSwitchOver call stack: " + Environment.NewLine + Environment.StackTrace.ToString());
               bool success = true;
                if (newserver == null)
                {
                    Debugging.LogTrace.WriteError("Server to switch over to is null.  This could be becuase no server is currently available to switch over to");
                    success = false; ;
                }
                else if (!newserver.Connected && !(m_failovermode == FailOverMode.Cold))
                    success = false;
                else
                {
                  // Servers.CurrentServer is assigned before the Warm or Cold work below, so a
                  // failure there returns false with the current server already changed.
                  System.Diagnostics.Debug.WriteLine("*********WRiting the new host: " + newserver.Computer.BrowsePath);
                    //Writing new diagnostic ID, server state, and connection state not done in the PropChanged event handler
                Servers.CurrentServer = newserver;

                    switch (m_failovermode)
                    {
                        case FailOverMode.Hot:


                            break;
                        case FailOverMode.Warm:
                            ISubscription innersub = null;
                            try
                            {
                                foreach (ISubscription sub in newserver.Subscriptions)
                                {
                                    innersub = sub;
                                    sub.EnableItems(true);
                                }
                            }
                            catch (Exception e)
                            {
                                Debugging.LogTrace.WriteError("An error occurred enabling the new servers subscriptions. " + e.ToString());
                                if (newserver.Connected && !newserver.IsReconnecting)
                                {
                                    new Thread(()=>
                                        {   
                                            newserver.Disconnect();
                                            newserver.State = EServer.ServerState.Reconnecting;
                                        }
                                        ).Start();
                                }
                                return false;
                            }
                            break;
                        case FailOverMode.Cold:
                            try
                            {
                                // Starts the new server's reconnection with the argument 0.
                                newserver.StartReconnect(0);
                            }
                            catch (Exception e)
                            {
                                Debugging.LogTrace.WriteError("An error occurred connecting to the " + newserver.Computer.BrowsePath + " server." + e.ToString());
                                new Thread(() =>
                                {
                                    newserver.Disconnect();
                                    newserver.State = EServer.ServerState.Reconnecting;
                                }
                                    ).Start();
                                return false;
                            }
                            break;
                    }

                    if (m_promotetoprimary) Servers.PrimaryServer = newserver;
                }

                Debugging.LogTrace.WriteMethodLog(false, "InitiateSwitchOver: computer:" + (newserver == null ? "server is null" : newserver.Computer.UserFriendlyName) + " new server:" + (newserver == null ? "server is null" : newserver.UserFriendlyName));
                    return success;
                } 
           

        }
        /// <summary>
        /// For each inner subscription of server, finds the wrapper that holds a subscription with
        /// the same server, rate and name, puts this object in its place at the same index and
        /// rehooks OnDataChange. It throws ExpertException for a server outside the set, and First
        /// throws when no wrapper matches.
        /// </summary>
        private void UpdateInternalSubscriptionReferences(EServer server)
        {
            if (!Servers.Contains(server))
                throw new ExpertException(ServerErrorCode.NotFound, "The " + server.UserFriendlyName + " server is not part of the redundant server");
            //loop through the inner subscriptions, find the outer subscriptions, and replace that inners subscription with the new reference
            foreach (ISubscription sub in server.Subscriptions)
            {
                //Need to update the outer subscription with the newly created subscriptions, as items were removed from the previous subs
                RedundantSubscription parent = Subscriptions.First(s => (s as RedundantSubscription).Subscriptions.Exists(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name)) as RedundantSubscription;
                int index = parent.Subscriptions.FindIndex(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name);
                parent.Subscriptions.RemoveAt(index);
                parent.Subscriptions.Insert(index, sub);
                sub.DataChanged -= parent.OnDataChange;
                sub.DataChanged += parent.OnDataChange;
            }
        }
        private void FlushSourceMessages()
        {
            //flush out the inner servers source messages
            foreach (EServer s in Servers)
            {
                s.ResourceInfo.Clear();
            }
        }
        /// <summary>
        /// Reconnection loop for an inner server or for the wrapper itself; the parameters are
        /// either (EServer, int) or a single int for the wrapper. While the server is disconnected
        /// and its computer reports ServerArePresent, the loop counts ReconnectingIn down once per
        /// second, raising ReconnectState on each tick, then calls Connect and waits another
        /// second. The first wait is the given count and later waits are ReconnectTime, so a count
        /// of 10 means about 10 seconds before the first attempt.
        /// </summary>
        internal override void Reconnect(params object[] param)
        {

            EServer server = param[0] as EServer;
            int till = 0;
            // When param[0] is not an EServer, it is unboxed as the count, so it must be an int.
            if (server == null)
            {
                server = this;
                till = (int)param[0];
            }
            else
                till = (int)param[1];

            Debugging.LogTrace.WriteMethodLog(true, "ReconnectThread: " + server.BrowsePath);
            // A server already flagged as reconnecting is not entered again. The flag is set
            // inside the loop and cleared when the loop ends or returns early.
            if (!server.IsReconnecting)
            {
                uint lasterrorcode = 0;
                while (!server.Connected &&
                    server.Computer.State == EComputer.ComputerState.ServerArePresent)
                {
                    server.IsReconnecting = true;
                    server.ReconnectingIn = till;
                    for (; server.ReconnectingIn > 0; server.ReconnectingIn--)
                    {
                        // Stops early when IsReconnecting is cleared, as Disconnect and
                        // SetupServerFromDisconnection do. It also stops when this wrapper's
                        // computer, not the inner server's, is Disconnected.
                        if (!server.IsReconnecting || Computer.State == EComputer.ComputerState.Disconnected)
                        {
                            Debugging.LogTrace.WriteInfo("17103005 - returning from reconnecting: " + server.Computer.UserFriendlyName);
                            // ReconnectingIn -1 marks that no countdown is running.
                            server.ReconnectingIn = -1;
                            OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                            server.IsReconnecting = false;
                            Debugging.LogTrace.WriteMethodLog(false, "ReconnectThread: " + server.BrowsePath);
                            return;
                        }
                        try
                        {
                            OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                        }
                        catch (Exception)
                        {
                        }
                        Thread.Sleep(1000);
                    }
                    server.ReconnectingIn = -1;
                    OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                    try
                    {                       
                        Debugging.LogTrace.WriteInfo("Connecting to the server: " + server.UserFriendlyName);
                        // Connect failures are swallowed; the loop condition tests Connected
                        // again.
                        server.Connect();
                        Debugging.LogTrace.WriteInfo("Server connected: " + server.Connected);
                    }
                    catch (Exception)
                    {
                    }
                    OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                    // SendMessage runs when the code of the first queued message differs from
                    // lasterrorcode. An InvalidOperationException from Peek is swallowed.
                    if (server.ResourceInfo.Count > 0)
                    {
                        try
                        {
                            if (lasterrorcode != server.ResourceInfo.Peek()?.ErrorCode)
                            {
                                SendMessage();
                            }
                        }
                        catch (InvalidOperationException) { }
                    }
                    Thread.Sleep(1000);
                    till = ReconnectTime;
                }
                BState = BaseState.None;
                server.IsReconnecting = false;
            }
            // Ends by feeding RedundantServerConnected to Server_PropertyChanged for any server
            // whose exact type is not RedundantServer. That name reaches the default case there,
            // after the status item refresh.
            if (!server.GetType().Equals(typeof(RedundantServer)))
                Server_PropertyChanged(server, new PropertyChangedEventArgs("RedundantServerConnected"));

            Debugging.LogTrace.WriteMethodLog(false, "ReconnectThread: " + server.BrowsePath);
        }

        /// <summary>
        /// Builds the list of equivalent items for a redundant wrapper: the given item first, then
        /// one item per other inner server in Servers order, created by the exact type of the
        /// source. Paths move to another server by replacing every occurrence of the source
        /// computer's BrowsePath with the target's, so hostA&gt;&gt;Tag1 becomes hostB&gt;&gt;Tag1.
        /// Unsupported types throw NotImplementedException.
        /// </summary>
        internal List<EItem> CreateWrappedItems(EItem wrappeditem)
        {
            List<EItem> items = new List<EItem>();

            items.Add(wrappeditem);//add the original one

            //loop through the rest of the servers and try and find the item there
            foreach (EServer s in Servers)
            {
                if (s == wrappeditem.Server) continue;
                string tunnelpath = wrappeditem.BrowsePath;
                tunnelpath = tunnelpath.Replace(wrappeditem.Server.Computer.BrowsePath , s.Computer.BrowsePath);
                Resource newresource = s;
                // OPCItem copies keep the source BrowsePath unchanged as ItemName; only the parent
                // server differs.
                if (wrappeditem.GetType() == typeof(OPCItem))
                {
                    Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                    be.IsItem = true;
                    be.HasChildren = false;
                    be.ItemName = wrappeditem.BrowsePath;
                    be.Name = wrappeditem.UserFriendlyName;
                    OPCItem newitem = new OPCItem(newresource, be);
                    items.Add(newitem);
                }
                else if (wrappeditem.GetType() == typeof(XiItem))
                {
                    // Xi items use the rewritten path as their instance id.
                    Xi.Contracts.Data.ObjectAttributes attributes = new Xi.Contracts.Data.ObjectAttributes();
                    attributes.Name = wrappeditem.UserFriendlyName;
                    attributes.InstanceId = new Xi.Contracts.Data.InstanceId(null, null, tunnelpath);
                    XiItem newitem = new XiItem(newresource, attributes);
                    newitem.Properties = wrappeditem.Properties;
                    newitem.Properties.DataType = wrappeditem.Properties.DataType;
                    items.Add(newitem);
                }
                else if (wrappeditem.GetType() == typeof(UAItem))
                {
                    UAItem typeditem = wrappeditem as UAItem;
                    Opc.Ua.ReferenceDescription refdesc = null;
                    // For expert redundancy, the node id is the rewritten path in namespace 3 and
                    // both names get the same host substitution. Otherwise, the source NodeId and
                    // names are reused unchanged.
                    if (IsExpertRedundancy)
                    {
                        refdesc = new Opc.Ua.ReferenceDescription()
                        {
                            NodeId = new Opc.Ua.ExpandedNodeId(tunnelpath, 3),
                            BrowseName = new Opc.Ua.QualifiedName(wrappeditem.UserFriendlyName),
                            DisplayName = new Opc.Ua.LocalizedText(wrappeditem.UserFriendlyName)
                        };
                        refdesc.BrowseName = new Opc.Ua.QualifiedName(refdesc.BrowseName.Name.Replace(wrappeditem.Server.Computer.BrowsePath, s.Computer.BrowsePath));
                        refdesc.DisplayName = new Opc.Ua.LocalizedText(refdesc.DisplayName.Text.Replace(wrappeditem.Server.Computer.BrowsePath, s.Computer.BrowsePath));
                    }
                    else
                        refdesc = new Opc.Ua.ReferenceDescription()
                       {
                           NodeId = new Opc.Ua.ExpandedNodeId(typeditem.Item.NodeId),
                           BrowseName = new Opc.Ua.QualifiedName(typeditem.Item.BrowseName),
                           DisplayName = new Opc.Ua.LocalizedText(typeditem.Item.DisplayName)
                       };

                    UAItem newitem = new UAItem(newresource, refdesc);
                    newitem.Properties = wrappeditem.Properties;
                    items.Add(newitem);
                }
                else if (wrappeditem.GetType() == typeof(UAItemMimic))
                {
                    // A mimic item is rebuilt as a UAItem from the rewritten path in namespace 3
                    // and wrapped in a new UAItemMimic on the target server.
                    Opc.Ua.ReferenceDescription refdesc = new Opc.Ua.ReferenceDescription()
                        {
                            NodeId = new Opc.Ua.ExpandedNodeId(tunnelpath, 3),
                            BrowseName = new Opc.Ua.QualifiedName(wrappeditem.UserFriendlyName),
                            DisplayName = new Opc.Ua.LocalizedText(wrappeditem.UserFriendlyName)
                        };
                        refdesc.BrowseName = new Opc.Ua.QualifiedName(refdesc.BrowseName.Name.Replace(wrappeditem.Server.Computer.BrowsePath, s.Computer.BrowsePath));
                        refdesc.DisplayName = new Opc.Ua.LocalizedText(refdesc.DisplayName.Text.Replace(wrappeditem.Server.Computer.BrowsePath, s.Computer.BrowsePath));
                    UAItem expertitem = new UAItem(newresource, refdesc);
                    expertitem.Properties = wrappeditem.Properties;
                    UAItemMimic newitem = new UAItemMimic(newresource, expertitem);
                    items.Add(newitem);
                }
                else
                    throw new NotImplementedException("Redundant Server does not currently support the item type:" + wrappeditem.GetType().Name);


            }
            return items;
        }
        /// <summary>
        /// Builds a wrapper item from an item id on the current server. An id found in the
        /// _RedundantDiagnostics branch returns that diagnostic item. Otherwise an item is built
        /// according to the current server's type and expanded by CreateWrappedItems. A current
        /// server of any other type leaves the list empty, so the wrapper holds no inner items.
        /// </summary>
        public EItem CreateItem(string itemid)
        {

            EBranch branch;
            if (Branches.TryGetValue(VirtualBranch.StandardBranchTypes._RedundantDiagnostics.ToString(), out branch))
                if (branch.Items.ContainsKey(itemid))
                    return branch.Items[itemid];
            RedundantItemBETA item = null;
            List<EItem> wrappeditems = new List<EItem>();
            if (CurrentServer is OPCServer)
            {
                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                be.IsItem = true;
                be.HasChildren = false;
                be.ItemName = itemid;
                be.Name = itemid;
                OPCItem wrapper = new OPCItem(CurrentServer, be);
                wrapper.Properties.DataType = typeof(string);
                wrappeditems.AddRange(CreateWrappedItems(wrapper));
            }
            else if (CurrentServer is UAServer)
            {
                Opc.Ua.ReferenceDescription refdesc = null;
                // For expert redundancy, the id is rebuilt from its first and last segments under
                // the current server's computer, as CreateWrappedItemPathsForTunnel shows.
                if(IsExpertRedundancy)//need to create a different path if this is a redundancy of expert
                itemid = CreateWrappedItemPathsForTunnel(CurrentServer, itemid);
                refdesc = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(itemid),
                    BrowseName = new Opc.Ua.QualifiedName(itemid),
                    DisplayName = new Opc.Ua.LocalizedText(itemid)
                };
                UAItem wrapper = new UAItem(CurrentServer, refdesc);
                wrappeditems.AddRange(CreateWrappedItems(wrapper));
            }
            else if (CurrentServer is UAServerMimic)
            {
                // Mimic ids are prefixed with the expert server's computer path and the mimic id.
                // The UAItem lives on that expert server and is wrapped in a UAItemMimic on the
                // current server.
                itemid = CreateUAMimicID((CurrentServer as UAServerMimic).TheExpertServer, (CurrentServer as UAServerMimic).TheMimicID, itemid);
                Opc.Ua.ReferenceDescription refdesc = new Opc.Ua.ReferenceDescription()
                   {
                       NodeId = new Opc.Ua.ExpandedNodeId(itemid,3),
                       BrowseName = new Opc.Ua.QualifiedName(itemid),
                       DisplayName = new Opc.Ua.LocalizedText(itemid)
                   };
                UAItem expertitem = new UAItem((CurrentServer as UAServerMimic).TheExpertServer, refdesc);
                UAItemMimic mimeitem = new UAItemMimic(CurrentServer, expertitem);
                wrappeditems.AddRange(CreateWrappedItems(mimeitem));
            }

            item = new RedundantItemBETA(this, wrappeditems);
            return item;
        }
        /// <summary>
        /// Builds a wrapper branch from a branch id on the current server, mirroring CreateItem. A
        /// cached VirtualBranch under that id is returned unchanged, while other cached branches
        /// are rebuilt. Each branch type adds the source branch and then the result of
        /// CreateWrappedBranches for it, and unsupported current server types throw.
        /// </summary>
        public EBranch CreateBranch(string branchid)
        {
            EBranch originalbranch = null;
            if (Branches.TryGetValue(branchid, out originalbranch))
                if (originalbranch is VirtualBranch) return originalbranch;
            RedundantBranchBETA branch = null;
            List<EBranch> wrappedbranches = new List<EBranch>();
            if (CurrentServer is OPCServer)
            {
                Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                be.IsItem = false;
                be.HasChildren = true;
                be.ItemName = branchid;
                be.Name = branchid;
                OPCBranch newbranch = new OPCBranch(CurrentServer, be);
                wrappedbranches.Add(newbranch);
                wrappedbranches.AddRange(CreateWrappedBranches(newbranch));
            }
            else if (CurrentServer is UAServer)
            {
                Opc.Ua.ReferenceDescription refdesc = null;
                if (IsExpertRedundancy)
                    branchid = CreateWrappedBranchPathsForTunnel(CurrentServer, branchid);
                refdesc = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(branchid),
                    BrowseName = new Opc.Ua.QualifiedName(branchid),
                    DisplayName = new Opc.Ua.LocalizedText(branchid)
                };
                UABranch wrapper = new UABranch(CurrentServer, refdesc);
                wrappedbranches.Add(wrapper);
                wrappedbranches.AddRange(CreateWrappedBranches(wrapper));
            }
            else if (CurrentServer is UAServerMimic)
            {
                Opc.Ua.ReferenceDescription refdesc = null;
                branchid = CreateUAMimicID((CurrentServer as UAServerMimic).TheExpertServer, (CurrentServer as UAServerMimic).TheMimicID, branchid);
                // Mimic branches use namespace 2, while mimic items in CreateItem use namespace 3.
                refdesc = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(branchid,2),
                    BrowseName = new Opc.Ua.QualifiedName(branchid),
                    DisplayName = new Opc.Ua.LocalizedText(branchid)
                };
                UABranch expertbranch = new UABranch((CurrentServer as UAServerMimic).TheExpertServer, refdesc);
                UABranchMimic mimebranch = new UABranchMimic(CurrentServer, expertbranch);
                wrappedbranches.Add(mimebranch);
                wrappedbranches.AddRange(CreateWrappedBranches(mimebranch));
            }
            else
                throw new NotImplementedException(CurrentServer.GetType().ToString());
            branch = new RedundantBranchBETA(this, wrappedbranches);

            return branch;
        }
        /// <summary>
        /// Finds the counterpart of the item's parent on another server by rewriting the parent's
        /// BrowsePath to that server's computer and scanning its resources. Returns null when
        /// nothing matches.
        /// </summary>
        private Resource GetItemParent(EServer server, EItem wrappeditem)
        {
            Resource parent = wrappeditem.Parent;
            string parentpath = parent.BrowsePath.Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);
            Resource itemtoadd = null;
            foreach (Resource i in server.EnumerateResources())
            {
                if (i.BrowsePath == parentpath)
                {
                    itemtoadd = i;
                    break;
                }
            }
            return itemtoadd;
        }
        /// <summary>
        /// Branch counterpart of CreateWrappedItems: the given branch first, then one branch per
        /// other server, with the source computer's BrowsePath replaced in both path and name. Xi
        /// branches are also added to the target server's Branches. Unsupported types throw.
        /// </summary>
        internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
        {
            List<EBranch> branches = new List<EBranch>();
            Resource sparent = null;
            Debugging.LogTrace.WriteInfo("CreateWrappedBranches: " + wrappedbranch.UserFriendlyName);
            branches.Add(wrappedbranch);
            //loop through the rest of the servers and try and find the item there
            foreach (EServer s in Servers)
            {
                if (s == wrappedbranch.Server) continue;
                string path = wrappedbranch.BrowsePath;
                string name = wrappedbranch.UserFriendlyName;
                path = path.Replace(wrappedbranch.Server.Computer.BrowsePath , s.Computer.BrowsePath );
                name = name.Replace(wrappedbranch.Server.Computer.BrowsePath , s.Computer.BrowsePath );

                sparent = s;
                if (wrappedbranch.GetType() == typeof(OPCBranch))
                {
                    Opc.Da.BrowseElement be = new Opc.Da.BrowseElement();
                    be.IsItem = false;
                    be.HasChildren = true;
                    be.ItemName = name;
                    be.Name = name;
                    OPCBranch newbranch = new OPCBranch(sparent, be);
                    branches.Add(newbranch);

                }
                else if (wrappedbranch.GetType() == typeof(XiBranch))
                {
                    if (sparent == null)
                    {
                        sparent = CreateTheBaseBranch(s);
                        s.Branches.Add((sparent as EBranch).GetIdentifier(), sparent as EBranch);
                    }
                    Xi.Contracts.Data.ObjectAttributes attributes = new Xi.Contracts.Data.ObjectAttributes();
                    attributes.Name = name;
                    attributes.IsLeaf = false;
                    attributes.InstanceId = new Xi.Contracts.Data.InstanceId(null, null, path);
                    XiBranch newbranch = new XiBranch(sparent, attributes);
                    if (sparent is EServer)
                        (sparent as EServer).Branches.Add(newbranch.GetIdentifier(), newbranch);
                    else
                        (sparent as EBranch).Branches.Add(newbranch.GetIdentifier(), newbranch);
                    branches.Add(newbranch);
                }
                else if (wrappedbranch.GetType() == typeof(UABranch))
                {
                    if (sparent == null)
                    {
                        sparent = CreateTheBaseBranch(s);
                        s.Branches.Add((sparent as EBranch).GetIdentifier(), sparent as EBranch);
                    }
                    UABranch sbranch = wrappedbranch as UABranch;

                    Opc.Ua.ReferenceDescription refdesc = null;
                    // Expert redundancy builds the node id from the rewritten path in namespace 2
                    // and keeps the source display name; otherwise the source node identifier is
                    // reused.
                    if (IsExpertRedundancy)
                        refdesc = new Opc.Ua.ReferenceDescription()
                        {
                            NodeId = new Opc.Ua.ExpandedNodeId(path, 2),
                            BrowseName = new Opc.Ua.QualifiedName(sbranch.UserFriendlyName),
                            DisplayName = new Opc.Ua.LocalizedText(sbranch.UserFriendlyName)
                        };
                    else
                       refdesc = new Opc.Ua.ReferenceDescription()
                       {
                           NodeId = new Opc.Ua.ExpandedNodeId(sbranch.NodeIdentifier.NodeId),
                           BrowseName = new Opc.Ua.QualifiedName(sbranch.NodeIdentifier.BrowseName),
                           DisplayName = new Opc.Ua.LocalizedText(sbranch.NodeIdentifier.DisplayName)
                       };
                   
                    UABranch newbranch = new UABranch(sparent, refdesc);
                    branches.Add(newbranch);
                }
                else if (wrappedbranch.GetType() == typeof(UABranchMimic))
                {
                    Opc.Ua.ReferenceDescription refdesc = new Opc.Ua.ReferenceDescription()
                   {
                       NodeId = new Opc.Ua.ExpandedNodeId(path, 2),
                       BrowseName = new Opc.Ua.QualifiedName((wrappedbranch as UABranchMimic).expertbranch.UserFriendlyName),
                       DisplayName = new Opc.Ua.LocalizedText((wrappedbranch as UABranchMimic).expertbranch.UserFriendlyName)
                   };

                    // The mimic's type definition and node class are copied from the source expert
                    // branch.
                    refdesc.TypeDefinition = (wrappedbranch as UABranchMimic).expertbranch.NodeIdentifier.TypeDefinition;
                    refdesc.NodeClass = (wrappedbranch as UABranchMimic).expertbranch.NodeIdentifier.NodeClass;
                    UABranch expertbranch = new UABranch(sparent, refdesc);
                    UABranchMimic expertmimebranch = new UABranchMimic(sparent, expertbranch);
                    branches.Add(expertmimebranch);
                }
                else

                    throw new NotImplementedException(wrappedbranch.GetType().Name);
            }
            return branches;
        }
        /// <summary>
        /// Builds a top branch named after the server's computer BrowsePath for Xi or UA servers,
        /// using namespace 2 for the UA node id. Other server types get null.
        /// </summary>
        private EBranch CreateTheBaseBranch(EServer server)
        {
            EBranch br = null;
            if (server is XiServer)
            {
                Xi.Contracts.Data.ObjectAttributes attributes = new Xi.Contracts.Data.ObjectAttributes();
                attributes.Name = server.Computer.BrowsePath;
                attributes.IsLeaf = false;
                attributes.InstanceId = new Xi.Contracts.Data.InstanceId(null, null, server.Computer.BrowsePath);
                br = new XiBranch(server, attributes);
            }
            else if (server is UAServer)
            {
                Opc.Ua.ReferenceDescription refdesc = new Opc.Ua.ReferenceDescription()
                {
                    NodeId = new Opc.Ua.ExpandedNodeId(server.Computer.BrowsePath, 2),
                    BrowseName = new Opc.Ua.QualifiedName(server.Computer.BrowsePath),
                    DisplayName = new Opc.Ua.LocalizedText(server.Computer.BrowsePath)
                };
                br = new UABranch(server, refdesc);
            }
            return br;
        }
        /// <summary>
        /// Writes through the current server. When it is disconnected, nothing is written: every
        /// item gets ResultID BadNotConnected and all items are returned. Otherwise each wrapper
        /// becomes a container for its current inner item with the same value, quality and
        /// timestamp. Writeable items that are not wrappers are cast to DiagnosticItem and written
        /// locally.
        /// </summary>
        public override List<EItem> WriteItems(List<ItemContainer> itemstowrite)
        {
            List<ItemContainer> toredundant = new List<ItemContainer>();
            Dictionary<EItem, EItem> wrapperitems = new Dictionary<EItem, EItem>();
            if (!CurrentServer.Connected)
            {
                List<EItem> fail = new List<EItem>();
                foreach (ItemContainer container in itemstowrite)
                {
                    container.Item.Properties.ResultID = (int)ResourceInfo.ErrorCodes.BadNotConnected;
                    fail.Add(container.Item);                    
                }
                return fail;
            }
            //write to the server
            foreach (ItemContainer container in itemstowrite)
            {
                if (container.Item is RedundantItemBETA)
                {
                    toredundant.Add(new ItemContainer((container.Item as RedundantItemBETA).CurrentItem,
                        container.Value, container.Quality, container.SourceTimeStamp));
                    wrapperitems.Add((container.Item as RedundantItemBETA).CurrentItem, container.Item);
                }
                else //must write to the diag items ourselves first if it is a writeable item, other wise it wont get wrote.
                {
                    if (container.Item.Properties.Writeable)
                    {
                        (container.Item as DiagnosticItem).ForceWrite(container.Value);
                    }
                }
            }
            List<EItem> results = CurrentServer.WriteItems(toredundant);
            UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
            // Each result is looked up in the dictionary, so the current server must return the
            // same inner item objects it was given. The inner results are returned, not the
            // wrappers.
            foreach (EItem wresult in results)
            {
                wrapperitems[wresult].Properties.ResultID = wresult.Properties.ResultID;
            }
            return results;
        }

        /// <summary>
        /// Writes the value to one diagnostic item and pushes it. For LastContact, the minute and
        /// second items are pushed as well, without being written here.
        /// </summary>
        private void UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes diagnosticitem, object value)
        {
            DiagnosticItem lastcallback = GetDiagnosticItem(diagnosticitem);
            lastcallback?.ForceWrite(value);
            List<EItem> items = new List<EItem>();
            items.Add(lastcallback);
            if (diagnosticitem == DiagnosticItem.DefaultDiagnosticItemTypes.LastContact)
            {
                items.Add(GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Minutes));
                items.Add(GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Seconds));
            }
            SubscriptionDataChanged(null, items);
        }


        public override bool CheckForDisconnection(uint errorcode)
        {
            return CurrentServer.CheckForDisconnection(errorcode);
        }


        /// <summary>
        /// Rebuilds a tunnel item id. The id is split on '&gt;&gt;' with empty parts dropped, and
        /// only the first and last segments are kept under the inner server's computer. They are
        /// joined with the inner server's separator and rendered as an ExpandedNodeId string in
        /// namespace 3. For 'Area&gt;&gt;Line&gt;&gt;Tag' only 'Area' and 'Tag' remain, and an id
        /// with no segments makes First throw.
        /// </summary>
        internal string CreateWrappedItemPathsForTunnel(EServer innerserver, string innerID)
        {
            List<string> splitpath = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string wrappedfullPath = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitpath.First() + innerserver.DirectoryPathSeparator + splitpath.Last();
            string realinnerpath = (new Opc.Ua.ExpandedNodeId(wrappedfullPath,3)).ToString();
            return realinnerpath;
        }

        /// <summary>
        /// Joins the expert server's computer BrowsePath, the mimic id and the inner id with that
        /// server's separator.
        /// </summary>
        internal string CreateUAMimicID(EServer innerserver, string mimicID, string innerID)
        {

            string wrappedfullPath = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + mimicID + innerserver.DirectoryPathSeparator + innerID;
            return wrappedfullPath;
        }

        /// <summary>
        /// Branch variant of CreateWrappedItemPathsForTunnel. A single segment is kept alone, more
        /// segments keep only the first and last, and the node id uses namespace 2.
        /// </summary>
        internal string CreateWrappedBranchPathsForTunnel(EServer innerserver, string innerID)
        {
            List<string> splitpath = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string wrappedfullPath = "";
            if (splitpath.Count == 1)
                wrappedfullPath = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitpath.First();
            else
                wrappedfullPath = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + splitpath.First() + innerserver.DirectoryPathSeparator + splitpath.Last();
            string realinnerpath = (new Opc.Ua.ExpandedNodeId(wrappedfullPath,2)).ToString();
            return realinnerpath;
        }

        /// <summary>
        /// IXmlSerializable requires this method; null means no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Restores the wrapper from the element written by WriteXml. Name, FailOverMode (parsed
        /// ignoring case) and PromoteToPrimary are read from attributes, and a missing mode or flag
        /// makes the parse throw. Child Server, Branch and Item elements are deserialized and
        /// added. Initialize runs last, as in the constructors, once the servers are in place.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");
            m_failovermode = (FailOverMode)Enum.Parse(m_failovermode.GetType(), reader.GetAttribute("FailOverMode"), true);
            PromoteToPrimary = Boolean.Parse(reader.GetAttribute("PromoteToPrimary"));

            // Reads child nodes until the reader is no longer on a start element.
            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.LocalName == "Server")
                {
                        EServer server;
                        // The server type comes from the element's Type attribute.
                        Type type = EComputer.GetServerType(reader.GetAttribute("Type"));
                        XmlSerializer ser = new XmlSerializer(type);
                        server =  ser.Deserialize(reader) as EServer;
                        UriBuilder uriBuilder = new UriBuilder(server.Url);
                        server.Computer = new EComputer(null, uriBuilder.Host);
                        // The inner server's DirectoryPath extends the wrapper's with an entry for
                        // its own ProgID.
                        server.DirectoryPath.AddRange(DirectoryPath);
                        server.DirectoryPath.Add(new BrowseObject(GetType(), server.ProgID));
                    Servers.Add(server);
                }
                
                // Branch elements are read through a subtree reader and deserialized with the
                // RedundantBranchBETA serializer; the result is attached to this wrapper under its
                // identifier.
                if (reader.Name == "Branch")
                {
                    XmlReader br = reader.ReadSubtree();
                    br.Read();
                    VirtualBranch branch = new VirtualBranch();
                    XmlSerializer ser = new XmlSerializer(typeof(RedundantBranchBETA));
                    branch = ser.Deserialize(br) as VirtualBranch;
                    branch.Parent = this;
                    branch.DirectoryPath.InsertRange(0, DirectoryPath);
                    Branches.Add(branch.GetIdentifier(), branch as EBranch);
                }
                // Item elements become RedundantItemBETA wrappers parented to this server.
                if (reader.Name == "Item" && reader.IsStartElement())
                {
                    RedundantItemBETA item = new RedundantItemBETA();
                    XmlSerializer ser = new XmlSerializer(typeof(RedundantItemBETA));
                    item = ser.Deserialize(reader) as RedundantItemBETA;
                    item.Parent = this;

                    Items.Add(item.GetItemIdentifier(),item as EItem);
                }
            }
            Initialize();
        }
        /// <summary>
        /// Writes the Type, Name, FailOverMode and PromoteToPrimary attributes for ReadXml, then
        /// each inner server and each cached item. Any inner server that is not IXmlSerializable
        /// aborts the write with NotSupportedException.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("FailOverMode", m_failovermode.ToString());
            writer.WriteAttributeString("PromoteToPrimary", PromoteToPrimary.ToString());
            XmlSerializer ser = null;
            foreach (EServer server in Servers)
            {
                if (server is IXmlSerializable)
                {
                    ser = new XmlSerializer(server.GetType());
                    ser.Serialize(writer, server);
                }
                else
                    throw new NotSupportedException("XML Serializing is currently not supported for the server type: " + server.GetType()?.ToString());

            }
            foreach (KeyValuePair<string, EItem> pair in Items)
            {
                ser = new XmlSerializer(pair.Value.GetType());
                ser.Serialize(writer, pair.Value);
            }
        }

        /// <summary>
        /// Hot: all inner servers are connected with their items enabled. Warm: all are connected,
        /// with items enabled only on the current server. Cold: only one server is connected, and
        /// another is started on switch-over.
        /// </summary>
        public enum FailOverMode
        {
            Hot = 0,
            Warm = 1,
            Cold = 2,
        }

    }
}
