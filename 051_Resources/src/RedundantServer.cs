using Debugging;
using Newtonsoft.Json;
using Opc;
using Opc.Ua;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Xi.Contracts.Data;

namespace Resources
{
    /// <summary>
    /// The element name matches the one ReadXml looks for in its own child loop, and
    /// IXmlSerializable means XmlSerializer calls ReadXml and WriteXml here rather than serializing
    /// properties.
    /// </summary>
    [XmlRoot(ElementName = "Server")]
    public class RedundantServer : EServer, IXmlSerializable, IHistorical
    {
        /// <summary>
        /// Built once by CreateUniqueID from the name, the first server's Url, the failover mode
        /// and PromoteToPrimary, and used as the only basis of Equals, so two wrappers match when
        /// those four values match even if their later servers differ.
        /// </summary>
        private string m_uniqueID;

        public ServerCollection Servers { get { return m_servers; } }
        /// <summary>
        /// Read straight from the collection; which server is primary changes whenever
        /// PromoteToPrimary is set and a switch or setup names a new current server.
        /// </summary>
        public EServer PrimaryServer { get { return Servers.PrimaryServer; } }
        /// <summary>
        /// The setter does nothing, so assigning here never changes the current server; the code
        /// that switches servers writes Servers.CurrentServer directly.
        /// </summary>
        public EServer CurrentServer { get { return Servers.CurrentServer; } set { } }
        /// <summary>
        /// True only when every inner server is UA and its Url ends with the fixed suffix, compared
        /// in lower case; it then decides that item and branch node ids are rebuilt from rewritten
        /// paths instead of copied. TrueForAll on an empty collection returns true.
        /// </summary>
        public bool IsExpertRedundancy { get { return Servers.TrueForAll(s => s is UAServer && s.Url.ToLower().EndsWith("/OpcExpert".ToLower())); } }
        /// <summary>
        /// Setting a ServerOptions that is not a RedundantServerOptions throws InvalidCastException
        /// from the cast.
        /// </summary>
        public override ServerOptions Options { get => RedundantOptions; set => RedundantOptions = (RedundantServerOptions)value; }


        /// <summary>
        /// Guards CheckHealth, SetupServerFromDisconnection, SetServerToCurrentServer, SetupItems
        /// and the private InitiateSwitchOver; C# locks are reentrant, so
        /// SetupServerFromDisconnection can call SetServerToCurrentServer on the same thread while
        /// holding it.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// Taken only around CheckStatus when a ServerState event reports Reconnecting, so two
        /// inner servers dropping at once are handled one after the other.
        /// </summary>
        private object m_statuslock = new object();
        /// <summary>
        /// Held by the public InitiateSwitchOver so that choosing the next server and switching to
        /// it run as one step against other callers of that method.
        /// </summary>
        private object m_outerlock = new object();
        /// <summary>
        /// The inner servers in their configured order; Initialize, CreateSystemItems, Disconnect
        /// and ClearSubscriptions walk this field, while most other code goes through the Servers
        /// property that returns it.
        /// </summary>
        private ServerCollection m_servers = new ServerCollection();

        /// <summary>
        /// With no options given, FailoverMode is the first enum value (Hot), RetryCallsOnSecondary
        /// is false, PromoteToPrimary is true and WaitToFailOver is 10000 ms.
        /// </summary>
        private RedundantServer.RedundantServerOptions RedundantOptions = new RedundantServer.RedundantServerOptions();
        /// <summary>
        /// Manual has no case in most switches below, so it falls into their empty default
        /// branches, and Connect throws NotImplementedException for it.
        /// </summary>
        public enum FailOverMode { Hot, Warm, Cold, Manual }

        /// <summary>
        /// Set after Repair logs a fault other than ItemReachedMaxAge so later checks with faults
        /// do not log again; it is cleared once a check comes back empty or with only NoFaults.
        /// </summary>
        private bool noRepeatCheckHealth = false;

        private object m_serverpropchanged = new object();
        /// <summary>
        /// While true, a ServerState event still updates the per-server status item but returns
        /// before CheckStatus, so a switch during ReadItems or GetItemProperties is made by those
        /// methods through RetryCallsOnSecondary rather than by the event handler.
        /// </summary>
        private bool failoverpaused = false;

        /// <summary>
        /// Used by XmlSerializer; ReadXml then fills the servers and runs Initialize, which the
        /// other constructors run themselves.
        /// </summary>
        public RedundantServer() : base(null, null)
        {
        }

        /// <summary>
        /// The options object is the caller's instance and is kept, so its WaitToFailOver is
        /// overwritten here in Hot mode. Servers must be added before Initialize, because
        /// Initialize hooks their events, builds the Url and ProgID and creates per-server
        /// diagnostic items.
        /// </summary>
        public RedundantServer(Resource parent, string name, List<EServer> servers, RedundantServerOptions options) : base(parent, servers)
        {
            Servers.AddRange(servers);
            UserFriendlyName = name;
            Alias = "0";
            RedundantOptions = options;
            // Hot mode forces WaitToFailOver to zero so InitiateSwitchOver does not sleep before
            // switching.
            if (RedundantOptions.FailoverMode == FailOverMode.Hot)
                RedundantOptions.WaitToFailOver = 0;
            // Must follow the assignment of RedundantOptions, since CreateUniqueID inside
            // Initialize reads the mode and PromoteToPrimary.
            Initialize();
        }

        /// <summary>
        /// Builds the display name from the inner servers with SetName(List) before delegating to
        /// the full constructor.
        /// </summary>
        public RedundantServer(Resource parent, List<EServer> servers, RedundantServerOptions options) : this(parent, SetName(servers), servers, options)
        {

        }

        private void Initialize()
        {
            // The separator that CreateWrappedItemPathsForTunnel and
            // CreateWrappedBranchPathsForTunnel split ids on.
            DirectoryPathSeparator = ">>";
            foreach (EServer server in Servers)
            {
                // Setting ResubscribeOnConnect and RunStartSequence on every inner server means a
                // server coming back restores its own subscriptions; the wrapper then only has to
                // decide which of them are enabled.
                server.ResubscribeOnConnect = true;
                server.RunStartSequence = true;
                server.AutoReconnect = true;
                server.AutoMonitorServer = true;
                // These events are the only way the wrapper learns of inner state changes, data
                // updates and reconnections, so a server added to the collection after Initialize
                // is not watched.
                server.PropertyChanged += Server_PropertyChanged;
                Url += server.Url;
            }

            AutoMonitorServer = true;
            // Must run before the BrowsePath line below, which appends the ProgID that this call
            // builds.
            CreateCOMServerInfo();
            // The path is only set when a computer is attached; the constructors shown pass none
            // to the base, so it depends on what the base sets.
            if (Computer != null) BrowsePath = Computer.BrowsePath + DirectoryPathSeparator + ProgID;
            // Built after the name, servers and options are in place, since all of them feed the
            // id.
            m_uniqueID = CreateUniqueID();
            // Creates the diagnostics branch and its items, including one status item and one
            // action item per inner server, so the server list must already be complete.
            CreateSystemItems(VirtualBranch.StandardBranchTypes._RedundantDiagnostics);

            // Hooked last so that Host diagnostic updates on CurrentServer changes only start
            // after the diagnostic items exist.
            Servers.PropertyChanged += Serverslist_Propertychanged;

        }

        /// <summary>
        /// Joins each server's ProgID identifier with " - " and trims from the last dash. With
        /// identifiers "A" and "B" the string grows to "Redundant Server (A - B - ", Remove at the
        /// last "-" gives "Redundant Server (A - B " and the result is "Redundant Server (A - B )".
        /// An empty list gives LastIndexOf -1, and Remove then throws ArgumentOutOfRangeException.
        /// </summary>
        private static string SetName(List<EServer> servers)
        {
            string name = "Redundant Server (";
            foreach (EServer s in servers)
                name += s.GetProgIDIdentifier() + " - ";
            name = name.Remove(name.LastIndexOf("-"));
            name += ")";

            return name;
        }

        /// <summary>
        /// Default options are Hot with PromoteToPrimary, so failover is immediate and the server
        /// switched to becomes the primary.
        /// </summary>
        public RedundantServer(Resource parent, List<EServer> servers) : this(parent, servers, new RedundantServerOptions { FailoverMode = FailOverMode.Hot, PromoteToPrimary = true })
        {
        }

        /// <summary>
        /// Only the display name changes; m_uniqueID, Description and the ProgID keep the values
        /// built in Initialize, so Equals still compares by the old name.
        /// </summary>
        public bool SetName(string name)
        {
            UserFriendlyName = name;

            return true;
        }

        /// <summary>
        /// Changes the failover mode at run time. When connected, moving to Hot enables the items
        /// of every non-current server's subscriptions so backups stream data, and moving to Warm
        /// disables them so only the current server reports. Cold throws before the stored mode
        /// changes, so the mode stays as it was. When disconnected, or for Manual, only the stored
        /// mode is updated.
        /// </summary>
        public void UpdateMode(FailOverMode mode)
        {
            if (mode == RedundantOptions.FailoverMode) return;
            // The subscription changes are made only while connected; after a later Connect,
            // SubscribeToItems and SetupItems apply the stored mode.
            if (Connected)
            {
                switch (mode)
                {
                    case FailOverMode.Hot:
                        // Every server other than the current one is a backup.
                        foreach (EServer s in Servers.Where(x => x != CurrentServer))
                        {
                            foreach (ISubscription sub in s.Subscriptions.Values)
                            {
                                sub.EnableItems(true);
                            }

                        }
                        break;
                    case FailOverMode.Warm:
                        foreach (EServer s in Servers.Where(x => x != CurrentServer))
                        {
                            foreach (ISubscription sub in s.Subscriptions.Values)
                            {
                                sub.EnableItems(false);
                            }

                        }
                        break;
                    case FailOverMode.Cold:
                        throw new NotImplementedException();
                }
            }

            RedundantOptions.FailoverMode = mode;
        }

        /// <summary>
        /// The old server is disconnected on a separate thread so this call does not block on it.
        /// Cold mode takes the next server whether or not it is connected, because it will be
        /// started; the other modes take only an available one. This method returns the result of
        /// the inner switch.
        /// </summary>
        public bool InitiateSwitchOver()
        {

            // Serializes whole switchovers between callers, and the private InitiateSwitchOver
            // then takes m_lock as well.
            lock (m_outerlock)
            {
                // The old server is captured because InitiateSwitchOver changes
                // Servers.CurrentServer, and the thread below must still disconnect the server
                // that was current.
                EServer serv = CurrentServer;
                // A server that is not connected or already reconnecting is left alone so its
                // reconnect loop is not disturbed.
                if (serv.Connected && !serv.IsReconnecting)
                {
                    // Outside Cold mode the old server is marked Reconnecting so its own reconnect
                    // logic brings it back as a backup; in Cold mode it stays down after the
                    // disconnect.
                    new Thread(() => { serv.Disconnect(); if (RedundantOptions.FailoverMode != FailOverMode.Cold) { serv.State = ServerState.Reconnecting; } }).Start();
                }
                EServer newserver = null;
                if (RedundantOptions.FailoverMode == FailOverMode.Cold)
                    newserver = Servers.Next();
                else
                    newserver = Servers.NextAvailable();
                // Returns false when no next server was found or, outside Cold mode, when it is
                // not connected; the old server is disconnected either way.
                var result = InitiateSwitchOver(newserver);
                return result;
            }
        }

        /// <summary>
        /// Requests item properties for redundant items from the current server and copies them
        /// into the wrappers through each inner item's Tag. Only RedundantItemBETA entries are
        /// used. Each backup entry is the first wrapped item that is not the current one, and it is
        /// null for a wrapper holding a single inner item. When the current server drops during the
        /// call and RetryCallsOnSecondary is set, it switches over and repeats the request with the
        /// backup items. The method returns true on every path.
        /// </summary>
        public override bool GetItemProperties(List<EItem> items, bool getvalues = false)
        {
            LogTrace.WriteMethodLog(true, "RedundantSever.GetItemProperties");
            // Keeps the ServerState handler from running CheckStatus while this call may itself
            // notice a lost connection and switch over.
            PauseFailover();
            List<EItem> innerprimaryitems = new List<EItem>();
            List<EItem> innersecondaryitems = new List<EItem>();

            // The inner items are those on the server that is current now; this list goes to
            // CurrentServer below.
            items.Where(i => i is RedundantItemBETA).ToList().ForEach(r => innerprimaryitems.Add((r as RedundantItemBETA).CurrentItem));
            // Built before the call so that, after a switch, the backup inner items are ready
            // without reading CurrentItem again, since CurrentItem may change with the switch.
            items.Where(i => i is RedundantItemBETA).ToList().ForEach(r => innersecondaryitems.Add((r as RedundantItemBETA).WrappedItems.FirstOrDefault(w => w != (r as RedundantItemBETA).CurrentItem)));

            // With no current server nothing is requested and the wrappers keep their properties.
            if (CurrentServer != null)
            {
                // Exceptions are swallowed because the outcome is judged from the Connected flag
                // right after the call.
                try
                {
                    CurrentServer.GetItemProperties(innerprimaryitems, getvalues);
                }
                catch (Exception)
                {
                }
                // A lost connection is detected by checking Connected after the call, not by
                // catching an exception.
                if (!CurrentServer.Connected)
                {
                    // Without RetryCallsOnSecondary the code falls through and copies whatever the
                    // primary items now hold.
                    if (RedundantOptions.RetryCallsOnSecondary)
                    {
                        // On success Servers.CurrentServer already points to the new server, so
                        // the next line queries the backup.
                        if (InitiateSwitchOver())
                        {
                            Servers.CurrentServer.GetItemProperties(innersecondaryitems, getvalues);
                            foreach (EItem p in innersecondaryitems)
                            {
                                // Entries are null when a wrapper has only one inner item, because
                                // FirstOrDefault found no other.
                                if (p != null)
                                {
                                    (p.Tag as RedundantItemBETA).SetProperties(p.Properties);

                                    ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                                    ri.Source = GetType().Name;
                                    if (items.Count() == 1)
                                        ri.Description = "Returned properties for item " + items[0].UserFriendlyName + " from " + UserFriendlyName;
                                    else
                                        ri.Description = "Returned properties for " + items.Count().ToString() + " items from " + UserFriendlyName;
                                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                                    ri.ErrorCode = 0x87000000u;
                                    p.ResourceInfo.EnqueueIfUnique(ri);
                                }
                            }
                            // A successful retry counts as contact with the wrapper, so
                            // LastContact and its derived minute and second items are refreshed.
                            UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                        }
                        // The failover pause is lifted on this early return too, and true is
                        // returned even when the switch failed and no properties were copied.
                        ResumeFailover();
                        return true;
                    }


                }
                // Normal path: the primary results are pushed into the wrappers through each inner
                // item's Tag, which points back at its RedundantItemBETA.
                foreach (EItem p in innerprimaryitems)
                {
                    if (p != null)
                        (p.Tag as RedundantItemBETA).SetProperties(p.Properties);
                }

            }
            // Lifting the pause here lets later ServerState events start CheckStatus again.
            ResumeFailover();
            LogTrace.WriteMethodLog(false, "RedundantSever.GetItemProperties");
            return true;
        }

        /// <summary>
        /// Runs a health check on the current server in a way that depends on the mode and passes
        /// the faults to Repair when autoRepair is set; the inner checks run with autoRepair false
        /// so only this wrapper repairs. The list returned is the one created here, and faults
        /// reach Repair rather than the caller.
        /// </summary>
        public override List<HealthFault> CheckHealth(bool autoRepair = true)
        {
            // Shares m_lock with switchover and setup, so a health check waits for a switch in
            // progress and the reverse.
            lock (m_lock)
            {
                List<HealthFault> results = new List<HealthFault>();

                // Reads the mode through the Options property, which returns the same
                // RedundantOptions object.
                switch ((Options as RedundantServerOptions).FailoverMode)
                {
                    case FailOverMode.Hot:
                        foreach (EServer e in Servers)
                        {
                            List<HealthFault> hresult = CurrentServer.CheckHealth(false);
                            if (autoRepair)
                                Repair(hresult);
                        }
                        break;
                    case FailOverMode.Warm:
                        var cur = CurrentServer.CheckHealth(false);
                        if (autoRepair)
                            Repair(cur);
                        break;
                    case FailOverMode.Cold:
                        var cld = CurrentServer.CheckHealth(false);
                        // In Cold mode only a first fault of ServerNotConnected leads to Repair;
                        // other faults from the current server are ignored.
                        if (cld.FirstOrDefault()?.FaultType == HealthFault.Fault.ServerNotConnected)
                            if (autoRepair)
                                Repair(cld);
                        break;
                    default:
                        break;
                }


                // The faults gathered above are not added to this list.
                return results;
            }
        }


        /// <summary>
        /// Handles faults reported by CheckHealth. An empty list or a single NoFaults clears the
        /// log-once flag. When the first fault is ItemReachedMaxAge, each such fault's identifier
        /// is matched against items in the current server's subscriptions and the matches are read
        /// again through ReadItems. Other faults are logged once until a clean check resets the
        /// flag.
        /// </summary>
        public override void Repair(List<HealthFault> healthresults)
        {
            // FirstOrDefault is not null here, because the count is exactly one.
            if ((healthresults.Count == 0) || ((healthresults.Count == 1) && (healthresults.FirstOrDefault().FaultType == HealthFault.Fault.NoFaults)))
            {
                noRepeatCheckHealth = false;
                return;
            }

            // Only the first fault's type picks the branch, so a list starting with another fault
            // ignores any ItemReachedMaxAge entries after it.
            if (healthresults.FirstOrDefault().FaultType == HealthFault.Fault.ItemReachedMaxAge)
            {
                foreach (HealthFault result in healthresults.Where(x => x.FaultType == HealthFault.Fault.ItemReachedMaxAge))
                {
                    List<EItem> itemstosend = new List<EItem>();

                    foreach (ISubscription sub in CurrentServer.Subscriptions.Values)
                    {
                        // The match is on GetItemIdentifier equal to the fault's Identifier, so an
                        // item listed in several subscriptions is read once for each.
                        itemstosend.AddRange(sub.Items.Where(x => x.GetItemIdentifier() == result.Identifier));

                    }
                    // Nothing is read when no subscription holds the stale item.
                    if (itemstosend.Count() > 0)
                        ReadItems(itemstosend);
                }
            }
            else if (!noRepeatCheckHealth)
            {

                // The log line uses the first fault only.
                LogTrace.WriteInfo(string.Format("Health Check for UA Server Mimic ({0}) failed with fault type {1}", UserFriendlyName, healthresults.FirstOrDefault().FaultType));
                noRepeatCheckHealth = true;
            }

        }

        /// <summary>
        /// Connects the inner servers for the mode and then settles the wrapper's state in
        /// DoneConnect. It returns at once if already connected or if there are no servers. Hot and
        /// Warm connect the current server first and then every other one; Cold connects only the
        /// primary.
        /// </summary>
        public override void Connect()
        {
            // Connected is also set true by DoneConnect when nothing connected, so after such a
            // call a second Connect returns here and inner servers rely on their own reconnect
            // loops.
            if (Connected)
                return;
            if (m_servers.Count == 0)
                return;

            // Old messages are cleared so the connection result appears alone.
            if (this.ResourceInfo.Count > 0)
                this.ResourceInfo.Clear();

            // Waiting marks a connect in progress until DoneConnect sets BState back to None.
            if (BState != BaseState.Waiting)
                BState = Resource.BaseState.Waiting;

            switch (RedundantOptions.FailoverMode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    // The current server goes first so it is ready before the backups.
                    Servers.CurrentServer.Connect();
                    foreach (EServer serv in Servers.Where(s => s != Servers.CurrentServer))
                        serv.Connect();
                    break;
                case FailOverMode.Cold:
                    // PrimaryServer is connected, not CurrentServer; DoneConnect moves the current
                    // server if the two differ and only one is connected.
                    PrimaryServer.Connect();
                    break;
                default:
                    // Manual mode has no connect strategy and throws with the mode in the message.
                    throw new NotImplementedException(RedundantOptions.FailoverMode.ToString() + " connection");
            }
            // Runs after every connect attempt even if none succeeded, because it also sets the
            // state for the no-connection case.
            DoneConnect();
        }


        /// <summary>
        /// Settles the wrapper after Connect. When any inner server connected, it makes sure the
        /// current server is a connected one, sets Asynchronous or Synchronous for the mode, starts
        /// reconnects for servers that failed, restores subscriptions and queues a success message.
        /// When none connected, it copies one queued message per server, still marks itself
        /// connected with the Host item set to "No OPC Connection" and starts reconnecting every
        /// server, so later ServerConnection events finish the setup.
        /// </summary>
        private void DoneConnect()
        {
            // Any connected inner server counts as the wrapper being connected.
            Connected = Servers.Any(s => s.Connected);
            if (Connected)
            {
                // The first connected server in collection order becomes current, and becomes
                // primary too when PromoteToPrimary is set.
                if (!CurrentServer.Connected)                                                          //Cold redundancy this could be the case
                {
                    Servers.CurrentServer = Servers.First(s => s.Connected);
                    if (RedundantOptions.PromoteToPrimary)
                        Servers.PrimaryServer = Servers.CurrentServer;
                }
                // Rewrites and publishes the Host item for the current server even when it did not
                // change.
                SetServerToCurrentServer(CurrentServer);

                switch (RedundantOptions.FailoverMode)
                {
                    // Asynchronous means every server connected; Synchronous means at least one is
                    // still down and reconnect loops start for those, with a wait argument of 10.
                    case FailOverMode.Hot:
                        if (Servers.TrueForAll(s => s.Connected))
                            State = ServerState.Asynchronous;
                        else
                        {
                            State = ServerState.Synchronous;
                            foreach (EServer s in Servers.Where(s => !s.Connected))
                            {
                                s.StartReconnect(10);
                            }
                        }
                        break;
                    case FailOverMode.Warm:
                        if (Servers.TrueForAll(s => s.Connected))
                            State = ServerState.Asynchronous;
                        else
                        {
                            State = ServerState.Synchronous;
                            foreach (EServer s in Servers.Where(s => !s.Connected))
                            {
                                s.StartReconnect(10);
                            }
                        }
                        break;
                    // Cold mode expects only one connected server, so it is marked Asynchronous
                    // without checking the others.
                    case FailOverMode.Cold:
                        State = ServerState.Asynchronous;
                        break;
                    default:
                        break;
                }
                // Restores subscriptions that existed before this connect, for example after a
                // Disconnect and Connect cycle.
                if (Subscriptions.Count > 0)
                    ReSubscribeItems();


                // Assumes Computer is set, since the message takes its name.
                ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                ri.Source = GetType().Name;
                ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                ri.ErrorCode = 0x87000000u;
                ri.Description = "Connected successfully to Redundant server: " + UserFriendlyName;
                ri.Date = DateTime.Now;
                this.ResourceInfo.EnqueueIfUnique(ri);
            }
            else
            {
                // Only the oldest queued message of each inner server is moved to the wrapper;
                // FlushSourceMessages below discards the rest.
                foreach (EServer s in Servers)
                {
                    if (s.ResourceInfo.Count > 0)
                        this.ResourceInfo.EnqueueIfUnique(s.ResourceInfo.Dequeue());
                }

                // Marked connected so callers can subscribe and read diagnostics; CheckStatus and
                // the ServerConnection handler take over as inner servers come back.
                Connected = true;
                var result = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                result.ForceWrite("No OPC Connection");
                State = ServerState.Asynchronous;
                // Every server is disconnected here, so every server starts reconnecting.
                foreach (EServer s in Servers.Where(s => !s.Connected))
                {
                    s.StartReconnect(10);
                }
            }
            // Clears inner message queues so their connect errors are not reported again by
            // CheckStatus.
            FlushSourceMessages();
            // Ends the Waiting state set by Connect.
            BState = BaseState.None;


        }

        /// <summary>
        /// The exception overload is not supported; the uint overload below passes the error code
        /// to the current server.
        /// </summary>
        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Connects data-change handlers so inner subscription updates reach the wrapper
        /// subscription and then this server. Hot and Warm hook every connected server's inner
        /// subscription; Cold hooks only the current one. The handler is removed before it is added
        /// at each level, so repeated calls leave one handler each.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            RedundantSubscription sub = subscription as RedundantSubscription;

            // Clears handlers left by an earlier call, including SubscriptionDataChanged, before
            // they are added back below.
            RemoveDataChangedEvent(subscription);
            switch (RedundantOptions.FailoverMode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer server in Servers)
                    {
                        if (!server.Connected)
                            continue;

                        // First throws InvalidOperationException if a connected server has no
                        // inner subscription in this wrapper, for example a server that was
                        // disconnected when the subscription was created.
                        ISubscription innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);
                        server.AddDataChangedEvent(innersub);
                        // Removing before adding keeps a single OnDataChange handler even when an
                        // earlier hook survived.
                        innersub.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                        innersub.DataChanged += (subscription as RedundantSubscription).OnDataChange;
                    }
                    break;
                case FailOverMode.Cold:
                    // Only the current inner subscription delivers data in Cold mode.
                    Servers.CurrentServer.AddDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
                    (subscription as RedundantSubscription).CurrentSubscription.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                    (subscription as RedundantSubscription).CurrentSubscription.DataChanged += (subscription as RedundantSubscription).OnDataChange;
                    break;
                default:
                    break;
            }

            // Added once per call, because RemoveDataChangedEvent above always removes it first.
            subscription.DataChanged += SubscriptionDataChanged;
        }

        /// <summary>
        /// Recreates a subscription from an existing one's name, enabled flag and update rate; the
        /// rate is a local copy, so a rate revised by the servers is not written back to the
        /// template.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            // A property cannot be passed by ref, so the rate is copied to a local first.
            int updaterate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
        }


        /// <summary>
        /// Returns an existing wrapper subscription with the same name and update rate, or creates
        /// one inner subscription per server and wraps them. Hot and Warm use every connected
        /// server and skip one that throws; Cold uses only the current server. iUpdateRate is
        /// passed by ref to each server in turn, so it ends as the rate revised by the last one.
        /// Mixed results are rolled back: when the first inner subscription is missing or its rate
        /// differs from that final value, the inner subscriptions are removed and null is returned.
        /// A new wrapper is enabled when active is set and stored under its name.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            ISubscription subscription = null;
            List<ISubscription> servossubs = new List<ISubscription>();
            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");
            try
            {
                //check to see if the subscription exists.
                foreach (RedundantSubscription existingsubscription in Subscriptions.Values)
                    if ((existingsubscription.Name == sName) && (existingsubscription.UpdateRate == iUpdateRate))
                    {
                        // Name and rate must both match, so the same name with another rate makes
                        // a new subscription; the loop casts each stored subscription to
                        // RedundantSubscription.
                        bExists = true;
                        subscription = existingsubscription;
                    }


                // bExists is also passed by ref to each inner AddSubscription below, so an inner
                // server can set it and decide whether the wrapper is stored at the end.
                if (!bExists)
                {
                    try
                    {
                        switch (RedundantOptions.FailoverMode)
                        {
                            case FailOverMode.Hot:
                            case FailOverMode.Warm:
                                // Servers not connected are skipped, so the wrapper then has fewer
                                // inner subscriptions than servers.
                                foreach (var server in Servers)
                                {
                                    ISubscription innersub = null;
                                    try
                                    {
                                        // A disconnected server gets no inner subscription now;
                                        // ReSubscribeItems after a later connect builds a full set
                                        // again.
                                        if (!server.Connected)
                                        {
                                            continue;
                                        }
                                        innersub = server.AddSubscription(sName, active, ref iUpdateRate, ref bExists);
                                    }
                                    catch (Exception e)
                                    {
                                        // Assumes server.Computer is set, since the log line reads
                                        // its name.
                                        LogTrace.WriteError("An error occurred adding an item to the " + server.UserFriendlyName + " server on computer " + server.Computer.UserFriendlyName + e.ToString());
                                        LogTrace.WriteError("Skipping the addsubscription");
                                        continue;
                                    }
                                    servossubs.Add(innersub);
                                }
                                break;
                            case FailOverMode.Cold:
                                // Cold mode subscribes only on the current server, so failover
                                // depends on the later resubscribe of the newly started server.
                                ISubscription curserver = Servers.CurrentServer.AddSubscription(sName, active, ref iUpdateRate, ref bExists);
                                servossubs.Add(curserver);
                                break;
                            default:
                                break;
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception in the switch gives null; the inner servers have already
                        // reported their own errors.
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                        //already reported from subscription.
                        return null;
                    }

                    // Example: 500 ms is requested and the first server revises it to 1000, so the
                    // second server is asked for 1000 and keeps it, the first inner rate equals
                    // the final 1000 and the check passes. If the second server revised to 2000,
                    // the first's 1000 would differ and every inner subscription would be removed.
                    if ((servossubs.FirstOrDefault() == null) || (servossubs.FirstOrDefault().UpdateRate != iUpdateRate))
                    {
                        LogTrace.WriteWarning("Revised update rate is different than the update rate requested: " + iUpdateRate.ToString() + " Revised:" + servossubs.FirstOrDefault()?.UpdateRate.ToString());
                        if (servossubs.FirstOrDefault() != null)
                        {
                            // Each inner subscription is removed from the server at the same index
                            // in the collection.
                            for (int x = 0; x < servossubs.Count; x++)
                            {
                                if (servossubs[x] != null)
                                    //will throw an exception in RemoveSubscription if the server doesnt support remove.
                                    Servers[x].RemoveSubscription(servossubs[x]);
                            }
                        }
                        // Null tells the caller that no subscription was made at a consistent
                        // rate.
                        return null;
                    }
                    //create a Redundant Subscription
                    subscription = new RedundantSubscription(this, servossubs);

                }


            }
            catch (Exception e)
            {
                // Reports through this class's CheckException, which also writes the
                // LastKnownError diagnostic item.
                CheckException(e, false);
                return null;
            }
            // Enable is applied to existing and new subscriptions alike when active is set.
            if (active)
                subscription.Enable(true);


            if (!bExists)
            {
                // TryAdd keeps the first entry when the name is already stored.
                Subscriptions.TryAdd(subscription.Name, subscription);
            }
            return subscription;
        }

        /// <summary>
        /// Returns the base result unchanged.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            List<Resource> response = base.EnumerateResources();

            return response;
        }

        /// <summary>
        /// Browses the current server's root, finds the data folder for UA servers, and turns each
        /// branch and item found into a redundant wrapper holding one inner object per server. The
        /// rLevel argument is not used. Exceptions while browsing are swallowed, so a failed browse
        /// returns only what is already cached. The result is every cached branch, including the
        /// diagnostics branch, followed by every cached item.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> resources = null;
            try
            {
                // Manual mode matches no case, so nothing new is browsed.
                switch (RedundantOptions.FailoverMode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        // Assigned before the type checks, so when the Xi exception below is
                        // caught the root list is still wrapped.
                        resources = Servers.CurrentServer.Browse();
                        if (resources.Count > 0)
                        {

                            // The throw is caught by the empty catch below, which leaves resources
                            // set to the root browse result.
                            if (Servers.CurrentServer is XiServer)
                            {
                                //we cant browse a Xi server for items yet.
                                throw new NotImplementedException("Xi Server browse is not currently supported.");
                            }
                            else if (Servers.CurrentServer is UAServer)
                            {
                                // The match is on BrowsePath, not the display name, in lower case;
                                // with no such folder, the root list found above is wrapped.
                                var datapool = resources.FirstOrDefault(i => i.BrowsePath.ToLower() == "DataPool".ToLower());
                                if (datapool == null)
                                    break;
                                // Steps one level down into the data folder, whose children are
                                // then searched below.
                                resources = datapool.Browse();

                                // Picks the first child whose name is not the excluded system
                                // folder and browses into it.
                                var diagnostics = resources.FirstOrDefault(i => i.UserFriendlyName != "_ExpertSystem");
                                if (diagnostics == null)
                                {
                                    // With no such child, only the cache is returned and nothing
                                    // new is wrapped.
                                    return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
                                }
                                else
                                {
                                    // The children of that first folder are the resources wrapped
                                    // below.
                                    resources = diagnostics.Browse();
                                }
                            }
                        }
                        break;
                    case FailOverMode.Cold:
                        // Cold mode wraps the root of the current server as it is.
                        resources = Servers.CurrentServer.Browse();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            // Stays null only when Browse threw before any assignment.
            if (resources != null)
            {
                foreach (Resource resource in resources)
                {
                    if (resource is EBranch branch)
                    {
                        // Existing identifiers are skipped, so browsing again does not duplicate
                        // wrappers.
                        if (!BranchExists(branch.GetIdentifier()))
                        {

                            //if I browse I Will browse my connected server, I need to add a wrapped branch instead of the server branch 
                            if (resource.UserFriendlyName != VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
                            {
                                // Builds one branch per server by rewriting the computer part of
                                // the browse path, with the browsed branch first.
                                List<EBranch> innerbranches = CreateWrappedBranches(resource as EBranch);
                                // Branches whose name equals the expert diagnostics branch type
                                // are not wrapped.
                                EBranch _branch = new RedundantBranchBETA(this, innerbranches);
                                Branches.Add((_branch as EBranch).GetIdentifier(), _branch);
                            }
                        }
                    }
                    else if (resource is EItem item)
                    {
                        // As for branches, only new identifiers are wrapped.
                        if (!ItemExists(item.GetItemIdentifier()))
                        {
                            // The browsed item goes first, followed by one built item per other
                            // server.
                            List<EItem> innerItems = CreateWrappedItems(resource as EItem);
                            EItem _item = new RedundantItemBETA(this, innerItems);
                            Items.Add((_item as EItem).GetItemIdentifier(), _item);
                        }
                    }
                }
            }
            // HasItems is set after any browse, even when nothing was found.
            if (!HasItems)
                HasItems = true;
            // The list is built from the caches, so the order is all branches first, then all
            // items.
            return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
        }

        /// <summary>
        /// Status comes from the current inner server only.
        /// </summary>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            return CurrentServer.CheckServerStatus();
        }

        /// <summary>
        /// The rate is checked and revised by the current server alone; backups may revise it
        /// differently in AddSubscription.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return CurrentServer.CheckUpdateRate(ref rate);
        }


        /// <summary>
        /// Stops the wrapper and every inner server. IsReconnecting is cleared first so a running
        /// Reconnect loop leaves at its next one-second check.
        /// </summary>
        public override void Disconnect()
        {
            IsReconnecting = false;
            // A wrapper in Reconnecting is moved to Disconnected through the backing field first,
            // then State is set below as in every other case.
            if (_State == ServerState.Reconnecting)
            {
                Connected = false;
                _State = ServerState.Disconnected;
            }
            State = ServerState.Disconnected;
            // Stops the health checker and inner monitoring before the inner servers disconnect.
            StopMonitoring();                                                                       //We are ending
            // Every inner server is disconnected whatever the mode.
            foreach (EServer server in m_servers)
                server.Disconnect();
            Connected = false;
        }

        /// <summary>
        /// Reads redundant items from the current server and returns one container per input item,
        /// in input order. Each slot starts as BadNothingToDo, so an item that is not a
        /// RedundantItemBETA, or whose current inner item lives on another server, comes back with
        /// that status. If the current server drops during the read and RetryCallsOnSecondary is
        /// set, it switches over and reads the backup inner items instead. Values are copied into
        /// each wrapper and a message is queued on it.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> items)
        {
            PauseFailover();
            List<ItemContainer> results = new List<ItemContainer>();
            // Pre-filling keeps the result list the same length as the input, so results can be
            // placed by IndexOf.
            foreach (EItem item in items)
            {
                results.Add(new ItemContainer(item, new StatusCode(StatusCodes.BadNothingToDo)));
            }

            // Each pair holds an inner item and its wrapper; the primary and secondary lists are
            // filled together, so index i of both refers to the same wrapper.
            List<Tuple<EItem, EItem>> listofinnerprimaryanditems = new List<Tuple<EItem, EItem>>();

            List<Tuple<EItem, EItem>> listofinnersecondaryanditems = new List<Tuple<EItem, EItem>>();

            // Both lists are filled before any read, so a switch during the read cannot change
            // which backup item was chosen.
            foreach(var item in items)
            {                                                          //pull them all out first 
                var redundantitem = item as RedundantItemBETA;
                // CurrentItem must already be on CurrentServer; wrappers that still point to
                // another server are left at BadNothingToDo.
                if (redundantitem!=null && redundantitem.CurrentItem.Server == CurrentServer )
                {
                    listofinnerprimaryanditems.Add(new Tuple<EItem, EItem>(redundantitem.CurrentItem,redundantitem));
                    // The backup is the first wrapped item other than the current one, which is
                    // null for a wrapper with one inner item.
                    listofinnersecondaryanditems.Add(new Tuple<EItem, EItem>(redundantitem.WrappedItems.FirstOrDefault(w => w != redundantitem.CurrentItem),redundantitem));
                }
            }

            // The result list is read by position below, so it must line up with the order of the
            // request list.
            List<ItemContainer> innercurrentitemresults = CurrentServer.ReadItems(listofinnerprimaryanditems.Select(t=>t.Item1).ToList());
            // A lost connection is detected from the Connected flag after the read.
            if (!CurrentServer.Connected)
            {
                if (RedundantOptions.RetryCallsOnSecondary)
                {
                    // On success CurrentServer is the backup, and the backup inner items are read
                    // from it.
                    if (InitiateSwitchOver())
                    {
                        // The backup results line up by position with the secondary pair list.
                        List<ItemContainer> innerbackupitemresults = Servers.CurrentServer.ReadItems(listofinnersecondaryanditems.Select(t=>t.Item1).ToList());
                        //match up the inner items to the redundantitem and fill the item container.
                        int index;
                        // Example: for input [diagItem, R1, R2] the pairs hold R1 then R2, so
                        // index 0 writes results[1] and index 1 writes results[2], while
                        // results[0] stays BadNothingToDo.
                        for(index = 0; index < listofinnersecondaryanditems.Count; index++)
                        {
                            
                            var innersecondaryanditempair = listofinnersecondaryanditems[index];
                            innersecondaryanditempair.Item2.SetProperties(innersecondaryanditempair.Item1.Properties);
                            // IndexOf finds the first occurrence, so a wrapper listed twice in the
                            // input fills only its first slot.
                            results[items.IndexOf(listofinnerprimaryanditems[index].Item2)]=(FillItemResultContainer(listofinnerprimaryanditems[index].Item2, innerbackupitemresults[index]));
                            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                            ri.Source = GetType().Name;
                            if (items.Count() == 1)
                                ri.Description = "Polled " + items[0].UserFriendlyName + " from " + UserFriendlyName;
                            else
                                ri.Description = "Polled " + items.Count().ToString() + " items from " + UserFriendlyName;
                            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                            ri.ErrorCode = 0x87000000u;
                            innersecondaryanditempair.Item2.ResourceInfo.EnqueueIfUnique(ri);

                        }
                        // Refreshes LastContact after a successful retry.
                        UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                    }
                    // This early return lifts the pause too; when the switch failed, every slot
                    // keeps BadNothingToDo.
                    ResumeFailover();
                    return results;
                }


            }
            // Normal path: each primary result is mapped to its wrapper by the same position
            // trick.
            for (int i = 0; i < listofinnerprimaryanditems.Count; i++)
            {
                listofinnerprimaryanditems[i].Item2.SetProperties(listofinnerprimaryanditems[i].Item1.Properties);
                // FillItemResultContainer moves the inner result onto the wrapper, so callers get
                // back the items they passed in.
                results[items.IndexOf(listofinnerprimaryanditems[i].Item2)]=FillItemResultContainer(listofinnerprimaryanditems[i].Item2, innercurrentitemresults[i]);
                ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                ri.Source = GetType().Name;
                if (items.Count() == 1)
                    ri.Description = "Polled " + items[0].UserFriendlyName + " from " + UserFriendlyName;
                else
                    ri.Description = "Polled " + items.Count().ToString() + " items from " + UserFriendlyName;
                ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                ri.ErrorCode = 0x87000000u;
                listofinnerprimaryanditems[i].Item2.ResourceInfo.EnqueueIfUnique(ri);
            }

            UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
            ResumeFailover();
            return results;
        }

        /// <summary>
        /// Copies value, status code and both timestamps from the inner result onto a new container
        /// that names the wrapper item.
        /// </summary>
        private ItemContainer FillItemResultContainer(EItem redundantitem, ItemContainer inneritemresult)
        {
            ItemContainer itemresult = new ItemContainer(redundantitem, inneritemresult.Value, inneritemresult.StatusCode, inneritemresult.SourceTimeStamp, inneritemresult.ServerTimeStamp);
            return itemresult;
        }

        /// <summary>
        /// A plain flag rather than a counter; ResumeFailover clears it whatever other callers set
        /// it.
        /// </summary>
        private void PauseFailover()
        {
            failoverpaused = true;
        }

        /// <summary>
        /// Clears the pause set by PauseFailover; later ServerState events reach CheckStatus again.
        /// </summary>
        private void ResumeFailover()
        {
            failoverpaused = false;
        }

        /// <summary>
        /// Removes the wrapper subscription and its inner subscriptions. Hot and Warm remove each
        /// server's inner subscription, passing null to the server when that server has none; Cold
        /// removes only the current server's one. The wrapper is then dropped from the dictionary
        /// by name.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            ISubscription innersub = null;
            switch (RedundantOptions.FailoverMode)
            {
                case FailOverMode.Hot:
                case FailOverMode.Warm:
                    foreach (EServer server in Servers)
                    {
                        // Found by server, so each server removes only its own inner subscription.
                        innersub = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == server);
                        server.RemoveSubscription(innersub);
                        (Subscription as RedundantSubscription).Subscriptions.Remove(innersub);
                    }
                    break;
                case FailOverMode.Cold:
                    // Cold mode removes only the current server's inner subscription;
                    // subscriptions on other servers are left in place.
                    innersub = (Subscription as RedundantSubscription).Subscriptions.FirstOrDefault(s => s.Server == Servers.CurrentServer);
                    Servers.CurrentServer.RemoveSubscription(innersub);
                    (Subscription as RedundantSubscription).Subscriptions.Remove(innersub);
                    break;
                default:
                    break;
            }

            // Removed by name, matching the key used when AddSubscription stored it.
            Subscriptions.TryRemove(Subscription.Name, out ISubscription removed);
        }

        /// <summary>
        /// Starts the health checker when AutoCheckHealth is set and reports monitoring; a second
        /// call returns at once. Inner servers are not started here; they monitor themselves
        /// because Initialize set AutoMonitorServer on each.
        /// </summary>
        public override bool StartMonitoring()
        {
            if (IsMonitoring)
                return IsMonitoring;

            // Without AutoCheckHealth the wrapper reports monitoring with no health checker
            // running.
            if (AutoCheckHealth)
                HealthChecker.Start();
            IsMonitoring = true;

            return IsMonitoring;
        }

        /// <summary>
        /// Stops the health checker and, for Hot and Warm, each inner server and its computer's
        /// monitoring; Cold stops only the primary server. It returns true.
        /// </summary>
        public override bool StopMonitoring()
        {
            HealthChecker.Stop();
            // Manual mode stops only the health checker here.
            switch (RedundantOptions.FailoverMode)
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
                    // Only the primary is stopped, so in Cold mode a current server that is not
                    // the primary keeps monitoring.
                    PrimaryServer.StopMonitoring();
                    break;
                default:
                    break;
            }
            IsMonitoring = false;
            // Returns the negation of the cleared flag, which is always true here.
            return !IsMonitoring;
        }


        /// <summary>
        /// Subscribes wrapper items by sending their inner items to the servers the mode needs.
        /// Diagnostic items are handled locally and never reach an inner server. Hot subscribes
        /// every server's inner item with EnableOnAdd set; Warm and Cold subscribe the current
        /// server enabled and the others with EnableOnAdd true in Cold and false in Warm. Every
        /// item then becomes Asynchronous with the final rate and joins ActiveItems, diagnostics
        /// are published at once and a message is queued. rItems must hold at least one item,
        /// because the message reads rItems[0].
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // MaxUpdateRate is the fastest allowed rate, so a smaller millisecond value is refused
            // with UpdateRateTooFast before anything is subscribed.
            if (iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            List<EItem> noDiagnosticItems = new List<EItem>();
            List<EItem> diagnosticitems = new List<EItem>();
            ResourceInfo ri;
            foreach (EItem item in rItems)
            {
                // Items already active are skipped for subscribing but are still updated in the
                // final loop.
                if (ActiveItems.Contains(item))
                {
                    continue;
                }
                // Diagnostic items only need enabling and activating, since their values are
                // written by this class.
                if (item is DiagnosticItem)
                {
                    item.Enabled = true;
                    item.Active = true;
                    diagnosticitems.Add(item);
                }
                else
                    noDiagnosticItems.Add(item);
            }
            if (noDiagnosticItems.Count > 0)
            {
                // Any other item must be a RedundantItemBETA holding an inner item for every
                // server, or the cast or First below throws.
                switch (RedundantOptions.FailoverMode)
                {
                    case FailOverMode.Hot:
                        // In Hot mode each server gets its own inner items enabled so any server
                        // can deliver data without a switch.
                        foreach (EServer svr in Servers)
                        {
                            List<EItem> innersvritems = new List<EItem>();
                            foreach (EItem item in noDiagnosticItems)
                            {
                                EItem innersvritem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == svr);
                                // EnableOnAdd makes the inner item active as soon as its server
                                // adds it.
                                innersvritem.EnableOnAdd = true;
                                innersvritems.Add(innersvritem);

                            }

                            // iUpdateRate is passed by ref, so each server can revise it and the
                            // next server is asked for the revised value.
                            svr.SubscribeToItems(innersvritems, ref iUpdateRate);
                        }
                        break;
                    // Warm and Cold share this path and differ only in the EnableOnAdd flag given
                    // to the non-current servers.
                    case FailOverMode.Warm:
                    case FailOverMode.Cold:
                        List<EItem> currentitems = new List<EItem>();
                        foreach (EItem item in noDiagnosticItems)
                        {
                            EItem innersvritem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == CurrentServer);
                            innersvritem.EnableOnAdd = true;
                            currentitems.Add(innersvritem);

                        }
                        // The current server is subscribed first with enabled items, so data
                        // starts flowing before the backups are added.
                        CurrentServer.SubscribeToItems(currentitems, ref iUpdateRate);
                        foreach (EServer svr in Servers)
                            if (svr != CurrentServer)
                            {
                                currentitems = new List<EItem>();
                                foreach (EItem item in noDiagnosticItems)
                                {
                                    EItem innersvritem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == svr);
                                    // True only in Cold mode; in Warm mode backup items are added
                                    // but stay disabled until InitiateSwitchOver or SetupItems
                                    // enables them.
                                    innersvritem.EnableOnAdd = RedundantOptions.FailoverMode == FailOverMode.Cold;
                                    currentitems.Add(innersvritem);

                                }
                                // The backups are subscribed at the rate already revised by the
                                // current server.
                                svr.SubscribeToItems(currentitems, ref iUpdateRate);
                            }
                        break;
                }
            }

            // All requested items, diagnostics included, are stamped with the final rate and
            // tracked as active.
            foreach (EItem item in rItems)
            {
                item.State = EItem.ItemState.Asynchronous;
                // The rate stored is the one left after the last server's revision.
                item.Properties.UpdateRate = iUpdateRate;
                if (!ActiveItems.Contains(item))
                    ActiveItems.Add(item);
            }


            // Diagnostics are published at once so subscribers get their present values without
            // waiting for a change.
            if (diagnosticitems.Count > 0)
            {
                SubscriptionDataChanged(null, diagnosticitems);
                diagnosticitems.ForEach(d => d.ReInitializeTrigger());
            }

            // One message summarises the call; Asynchronous gives an information message and
            // Synchronous a warning that callbacks are not being received.
            ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            // For a single item the message names it; for several it gives the count.
            if (rItems.Count() == 1)
            {
                // The computer and server named are those of the first item.
                ri.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 0x87000000u;
                    ri.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == ServerState.Synchronous)
                {
                    ri.ErrorCode = 0x87000004u;
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName + "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks" + Environment.NewLine +
                        " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;
            }
            else
            {
                ri.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                // In the multi-item case every state other than Asynchronous gets the warning
                // text.
                if (State == ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 0x87000000u;
                    ri.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine +
                        " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;

            }
            // Skips enqueueing when no description text was built.
            if (ri.Description != "")
            {
                this.ResourceInfo.EnqueueIfUnique(ri);
            }
            return true;
        }

        /// <summary>
        /// Unsubscribes wrapper items from every inner server whatever the mode, then returns the
        /// wrappers to manual polling. Diagnostic items are only disabled locally.
        /// bDeleteSubscription is not used, and inner subscriptions are kept because false is
        /// passed to each server. rItems must hold at least one item, because the message reads
        /// rItems[0].
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {

            List<EItem> noDiagnosticItems = new List<EItem>();
            List<EItem> diagnosticitems = new List<EItem>();
            ResourceInfo ri;
            // Diagnostic items get rate -1 here and again in the final loop; only non-diagnostic
            // items go to the servers.
            foreach (EItem item in rItems)
            {
                if (item is DiagnosticItem)
                {
                    item.Enabled = false;
                    item.Active = false;
                    item.Properties.UpdateRate = -1;
                }
                else
                    noDiagnosticItems.Add(item);
            }


            // All three modes unsubscribe every server, because a backup may have been subscribed
            // even when it delivers nothing; Manual skips the servers.
            switch (RedundantOptions.FailoverMode)
            {
                case FailOverMode.Hot: //if its hot it will receive updates from all items.
                case FailOverMode.Warm: //if warm it will only receive updates from the current server.
                case FailOverMode.Cold:
                    foreach (EServer svr in Servers)
                    {
                        List<EItem> innersvritems = new List<EItem>();
                        foreach (EItem item in noDiagnosticItems)
                        {
                            EItem innersvritem = (item as RedundantItemBETA).WrappedItems.First(i => i.Server == svr);
                            innersvritems.Add(innersvritem);
                        }
                        // Each server unsubscribes its own inner items without deleting its
                        // subscriptions.
                        svr.UnSubscribeToItems(innersvritems, false);
                    }
                    break;
            }

            // Every wrapper item goes back to ManualPoll with rate -1, its watchdog is stopped and
            // it leaves ActiveItems.
            foreach (EItem item in rItems)
            {
                item.State = EItem.ItemState.ManualPoll;
                item.Properties.UpdateRate = -1;
                item.StopWatchdog();
                ActiveItems.Remove(item);
            }

            // A fixed information message is queued for the call.
            ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            ri.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
            ri.DestinationComputerName = null;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 0x87000000u;
            ri.Description = "Unsubscribed from successfully";
            ri.Date = DateTime.Now;

            if (ri.Description != "")
            {
                this.ResourceInfo.EnqueueIfUnique(ri);
            }
        }

        /// <summary>
        /// Unhooks data-change handlers, the reverse of AddDataChangedEvent. Inner handlers are
        /// removed only while the wrapper is Asynchronous, following the mode, and the wrapper's
        /// own SubscriptionDataChanged handler is always removed.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            // In any other state only the wrapper-level handler is removed below.
            if (State == ServerState.Asynchronous)
            {
                switch (RedundantOptions.FailoverMode)
                {
                    case FailOverMode.Hot:
                    case FailOverMode.Warm:
                        foreach (EServer server in Servers)
                        {
                            if (!server.Connected)
                                continue;
                            ISubscription innersub = (subscription as RedundantSubscription).Subscriptions.First(s => s.Server == server);
                            server.RemoveDataChangedEvent(innersub);
                            innersub.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                        }

                        break;
                    case FailOverMode.Cold:
                        Servers.CurrentServer.RemoveDataChangedEvent((subscription as RedundantSubscription).CurrentSubscription);
                        (subscription as RedundantSubscription).CurrentSubscription.DataChanged -= (subscription as RedundantSubscription).OnDataChange;
                        break;
                    default:
                        break;
                }
            }
            // Always removed, so AddDataChangedEvent can add it again without doubling it.
            subscription.DataChanged -= SubscriptionDataChanged;
        }

        /// <summary>
        /// Shutdown notices are not handled at this level and throw.
        /// </summary>
        protected override void ServerShutdown(string sreason)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Rebuilds every wrapper subscription and its items from scratch, for example after
        /// DoneConnect when subscriptions already existed. It takes a snapshot first, because
        /// ClearSubscriptions empties both the wrapper and inner dictionaries. Each subscription is
        /// then recreated from its old name, enabled flag and rate; its handlers are hooked when it
        /// is new, its items are added back, and those marked Enabled are enabled again.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            Dictionary<ISubscription, List<EItem>> newitems = new Dictionary<ISubscription, List<EItem>>();
            // The item lists are copied so they survive the clear below.
            foreach (ISubscription subscription in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                newitems.Add(subscription, new List<EItem>(subscription.Items));
            }
            // Must follow the snapshot; afterwards Subscriptions is empty and inner servers have
            // dropped theirs.
            ClearSubscriptions();
            foreach (var item in newitems)
            {
                // Names containing "system", in any case, are not recreated, so those
                // subscriptions stay gone after the clear.
                if (item.Key.Name.ToLower().Contains("system"))
                    continue;
                bool exists = false;
                // Returns null when the servers revise the rate inconsistently or subscribing
                // fails, and that subscription's items are then dropped.
                ISubscription s = AddSubscription(item.Key, ref exists);
                if (s == null)
                    continue;
                //dont add the datachanged twice
                if (!exists)
                    AddDataChangedEvent(s);
                // Items are added to the new wrapper, which spreads them to its inner
                // subscriptions.
                s.AddItems(item.Value);
                // Only items that were enabled before are enabled again; others come back added
                // but inactive.
                s.EnableItems(item.Value.Where(i => i.Enabled).ToList(), true);
            }
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }

        /// <summary>
        /// Clears subscriptions on every inner server first, then the wrapper's own.
        /// </summary>
        internal override void ClearSubscriptions()
        {

            foreach (EServer server in m_servers)
            {
                server.ClearSubscriptions();
            }
            // The wrapper dictionary is cleared last, once the inner subscriptions are gone.
            base.ClearSubscriptions();
        }

        /// <summary>
        /// Lets the base class format and report the exception, then writes its text to
        /// LastKnownError and publishes that item.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            var lastknownerror = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);
            var eception = base.CheckException(e, bSendMessage);
            // The null check covers a missing LastKnownError item.
            lastknownerror?.ForceWrite(eception);
            SubscriptionDataChanged(null, new List<EItem>() { lastknownerror });
            return eception;
        }
        #region Private 

        /// <summary>
        /// Starts Connect on every inner server and awaits the first task to finish, swallowing any
        /// exception.
        /// </summary>
        public async void ConnectToAnyAsync()
        {
            try
            {
                // The async lambda has no await, so each Connect runs synchronously while ToArray
                // enumerates the Select, and every connect has finished before WhenAny runs.
                var tasks = m_servers.Select(async server => { server.Connect(); });
                await Task.WhenAny(tasks.ToArray());

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Responds to the server collection's "CurrentServer" change by writing the new host name
        /// to the Host item and updating every diagnostic item of that type. The sender is read as
        /// the EServer whose computer names the host: the machine name when its computer is local,
        /// otherwise the computer's browse path.
        /// </summary>
        private void Serverslist_Propertychanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentServer":
                    var result = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                    // The null-conditional call skips the write when the Host item does not exist
                    // yet, which holds while CreateSystemItems has not run.
                    result?.ForceWrite((sender as EServer).Computer.IsLocal ? Environment.MachineName : (sender as EServer).Computer.BrowsePath);
                    UpdateAllDiagnosticItemsOfType(result);
                    break;
                default:
                    break;
            }

        }




        /// <summary>
        /// Builds the redundancy diagnostics branch under the key "&lt;server id&gt;.&lt;branch
        /// type&gt;" in lower case, reusing the branch if the key exists. It adds a writable
        /// reconnect item with a watchdog, lets the base class add the standard diagnostic items,
        /// and removes LastCallback's watchdog. It then adds, each only when missing, Host,
        /// ServerIdentifier, a ServerStatus and a ServerAction item per inner server,
        /// LastKnownError, and a writable Failover item whose watchdog triggers a switchover.
        /// </summary>
        protected override void CreateSystemItems(VirtualBranch.StandardBranchTypes branch)
        {

            VirtualBranch sBranch = null;
            // The identifier is lowered so it matches the lookup in CreateItem, which also lowers
            // it.
            string identifier = (this as EServer).GetIdentifier() + "." + branch.ToString();
            identifier = identifier.ToLower();
            // Found branches are reused, so the items below go into the existing branch.
            if (!Branches.ContainsKey(identifier))
            {
                sBranch = new VirtualBranch(this, branch, identifier, false);
                Branches.Add(sBranch.GetIdentifier(), sBranch);
            }

            else
                sBranch = Branches[identifier] as VirtualBranch;
            //if does exist - just add the items - could be a problem if somebody added items into this branch.
            ItemProperties props = new ItemProperties();
            props.DataType = typeof(bool);
            props.Description = "Forces a reconnection of the server.";
            props.Writeable = true;
            props.Validated = true;
            // This item is added with no existence check.
            DiagnosticItem item = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer, "ResetConnectionsToAllServers", props, true);
            item.ForceWrite(false);
            sBranch.Items.Add(item.GetItemIdentifier(), item);

            // The trigger compares the item against true, waits for a good status, and runs
            // ReconnectAction through the watchdog created below.
            ValueComparisonTrigger vcTrigger = new ValueComparisonTrigger();
            vcTrigger.ValueOperandOne.Enabled = true;
            vcTrigger.ValueOperandOne.Operand = "0";
            vcTrigger.ValueOperandOne.Value = true.ToString();
            vcTrigger.WaitForGoodStatus = true;
            // The trigger watches the reconnect item itself, so writing true to it fires the
            // reconnect action.
            vcTrigger.SetItem(item);
            ReconnectAction ra = new ReconnectAction();
            item.CreateWatchdog(new List<Trigger> { vcTrigger }, new List<Action> { ra });
            // The base call adds the standard diagnostic items; the code below looks some of them
            // up by type.
            base.CreateSystemItems(branch);


            // LastCallback must exist after the base call, since its watchdog is deleted here
            // without a null check.
            DiagnosticItem lcb = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);
            lcb.Watchdog.Delete();

            // Each of the following items is created only when GetDiagnosticItem does not already
            // find it, so running this again does not add them twice.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host) == null)
            {
                props = new ItemProperties();
                props.DataType = typeof(string);
                props.Description = "Shows the current host of the Redundant Server";
                props.Validated = true;
                props.Writeable = true;
                DiagnosticItem mainhostitem = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.Host, DiagnosticItem.DefaultDiagnosticItemTypes.Host.ToString(), props, true);
                mainhostitem?.ForceWrite("No OPC Connection");
                sBranch.Items.Add(mainhostitem.GetItemIdentifier(), mainhostitem);
            }

            // Starts with the primary server's ProgID identifier.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier) == null)
            {
                props = new ItemProperties();
                props.DataType = typeof(string);
                props.Description = "Shows the server progid or url in redundancy";
                props.Validated = true;
                props.Writeable = false;
                DiagnosticItem mainserverid = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier, DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier.ToString(), props, true);
                mainserverid?.ForceWrite(PrimaryServer.GetProgIDIdentifier());
                sBranch.Items.Add(mainserverid.GetItemIdentifier(), mainserverid);
            }
            // One status item and one action item per inner server, each named by type plus the
            // server's computer browse path, for example "ServerStatus" followed by the path
            // "hostA"; Server_PropertyChanged finds them with the same name.
            foreach (EServer server in m_servers)
            {
                // The lookup passes the type and the built name, matching how the item is named
                // below.
                if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + server.Computer.BrowsePath) == null)
                {
                    string ssv = server.Computer.BrowsePath;
                    props = new ItemProperties();
                    props.DataType = typeof(string);
                    props.Description = "Shows the current status of the server on computer: " + ssv;
                    props.Validated = true;
                    props.Writeable = false;
                    DiagnosticItem innatstateitem = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + ssv, props, true);
                    innatstateitem.ForceWrite(server.State.ToString());
                    sBranch.Items.Add(innatstateitem.GetItemIdentifier(), innatstateitem);
                }

                if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction, DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction.ToString() + server.Computer.BrowsePath) == null)
                {
                    string servvstatepath = server.Computer.BrowsePath;
                    props = new ItemProperties();
                    props.DataType = typeof(string);
                    props.Description = "Shows the current action of the server on computer: " + servvstatepath;
                    props.Validated = true;
                    props.Writeable = false;
                    DiagnosticItem mainserveraction = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction, DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction.ToString() + servvstatepath, props, true);
                    mainserveraction.ForceWrite(server.CurrentAction.ToString());
                    sBranch.Items.Add(mainserveraction.GetItemIdentifier(), mainserveraction);
                }
            }
            // Starts as "N/A" until CheckException or CheckStatus writes an error text.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError) == null)
            {
                props = new ItemProperties();
                props.DataType = typeof(string);
                props.Description = "Shows the last known error encountered by the server";
                props.Validated = true;
                props.Writeable = false;
                DiagnosticItem mainerror = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError, DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError.ToString(), props, true);
                mainerror.ForceWrite("N/A");
                sBranch.Items.Add(mainerror.GetItemIdentifier(), mainerror);
            }

            // Writing true to this item makes its watchdog run a RedundancyAction bound to this
            // server with InitiateSwitchOver set.
            if (GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Failover) == null)
            {
                props = new ItemProperties();
                props.DataType = typeof(bool);
                props.Description = "When value changes it switches connections from the primary to the secondary";
                props.Validated = true;
                props.Writeable = true;
                DiagnosticItem mainfailoveritem = new DiagnosticItem(sBranch, DiagnosticItem.DefaultDiagnosticItemTypes.Failover, DiagnosticItem.DefaultDiagnosticItemTypes.Failover.ToString(), props, true);
                mainfailoveritem.ForceWrite(false);

                // The trigger is set up like the reconnect trigger above: it compares against true
                // and waits for good status.
                ValueComparisonTrigger trigger = new ValueComparisonTrigger();

                //The watchdog on the failover diagnostic item calls an action that initiates the failover.
                RedundancyAction ra2 = new RedundancyAction();
                // Binds the action to this wrapper so the switchover runs here.
                ra2.SetServer(this);
                trigger.ValueOperandOne.Enabled = true;
                trigger.ValueOperandOne.Operand = "0";
                trigger.ValueOperandOne.Value = true.ToString();
                trigger.WaitForGoodStatus = true;
                trigger.SetItem(mainfailoveritem);
                ra2.InitiateSwitchOver = true;
                // Disposes an active watchdog before a new one is made, so only one watchdog
                // watches the item.
                if (mainfailoveritem.Watchdog != null && mainfailoveritem.Watchdog.Active)
                    mainfailoveritem.Watchdog.Dispose();
                // The watchdog ties the trigger to the action.
                mainfailoveritem.CreateWatchdog(new List<Trigger> { trigger }, new List<Action> { ra2 });
                sBranch.Items.Add(mainfailoveritem.GetItemIdentifier(), mainfailoveritem);
            }
        }

        private string CreateUniqueID()
        {
            string id = "";
            id = UserFriendlyName;
            // First throws InvalidOperationException when there are no servers.
            id += m_servers.First().Url;
            id += RedundantOptions.FailoverMode.ToString();
            id += RedundantOptions.PromoteToPrimary.ToString();
            return id;
        }
        /// <summary>
        /// Sets the identity used for the browse path: a new AppID only when none is set, a ProgID
        /// of "RedundantServer" followed by each server's computer browse path, and the display
        /// name as Description.
        /// </summary>
        private void CreateCOMServerInfo()
        {
            // An AppID already set before this runs is kept.
            if (AppID == Guid.Empty)
                AppID = Guid.NewGuid();
            ProgID = "RedundantServer";
            foreach (EServer server in m_servers)
            {
                // With computers "hostA" and "hostB" the ProgID becomes
                // "RedundantServer.hostA.hostB".
                ProgID += "." + server.Computer.BrowsePath;
            }
            Description = UserFriendlyName;
        }

        /// <summary>
        /// Equal only to another RedundantServer with the same m_uniqueID; any other object, null
        /// included, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            RedundantServer t = obj as RedundantServer;
            if (t == null)
                return false;

            // m_uniqueID is built once in Initialize, so later renames do not change equality.
            if (t.m_uniqueID == m_uniqueID)
                return true;

            return false;

        }

        #endregion

        private void Computer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NoNetwork":
                    System.Console.WriteLine("NoNetwork: " + (sender as EComputer).DirectoryPath?.ToString());
                    //if one goes to lost network we need to lose state on the redundant server - but it does need to fail over
                    EServer ser = (sender as EComputer).Servers.FirstOrDefault();
                    ser.SetState(ServerState.Reconnecting);
                    CheckStatus(ser);
                    break;
                case "NetworkGood":
                    System.Console.WriteLine("NetworkGood: " + (sender as EComputer).DirectoryPath?.ToString());
                    EServer server = (sender as EComputer).Servers.FirstOrDefault();
                    if (RedundantOptions.FailoverMode != FailOverMode.Cold)
                        StartReconnect(server, ReconnectTime);
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// The one handler for every event from the inner servers. The sender is an EServer for
        /// state, action and connection changes, and a List&lt;EItem&gt; for "SubscriptionUpdate"
        /// and "Done". State changes update diagnostics and may start CheckStatus; connection
        /// changes set up a returning server; data updates are copied into wrapper items and
        /// republished.
        /// </summary>
        private void Server_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events raised by a RedundantServer are ignored here.
            if (sender is RedundantServer)
                return;
            switch (e.PropertyName)
            {
                // Mirrors the inner server's current action into that computer's ServerAction item
                // and publishes it.
                case "ServerAction":
                    if (sender is EServer)
                    {
                        DiagnosticItem result = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction, DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction.ToString() + (sender as EServer).Computer.BrowsePath);
                        if (result != null) { result.ForceWrite((sender as EServer).CurrentAction.ToString()); }

                        if (result != null) SubscriptionDataChanged(null, new List<EItem>() { result });
                    }
                    break;
                // Mirrors the new state into that computer's ServerStatus item, then, unless
                // failover is paused, a move to Reconnecting starts CheckStatus under
                // m_statuslock.
                case "ServerState":
                    if (sender is EServer)
                    {
                        DiagnosticItem result = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus, DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus.ToString() + (sender as EServer).Computer.BrowsePath);
                        if (result != null)
                        { result.ForceWrite((sender as EServer).State.ToString()); }
                        System.Diagnostics.Debug.WriteLine(string.Format("******State change: {0} - {1}", (sender as EServer).Computer.BrowsePath, (sender as EServer).State.ToString()));


                        if (result != null) SubscriptionDataChanged(null, new List<EItem>() { result });

                    }
                    System.Diagnostics.Debug.WriteLine(string.Format("Server: {0} - State:{1}", (sender as EServer).Url, (sender as EServer).State));
                    // Returns after the status item was updated but before CheckStatus, while
                    // ReadItems or GetItemProperties handle the loss themselves.
                    if (failoverpaused)
                        return;
                    // Only Reconnecting starts failover checks; other states just update
                    // diagnostics.
                    if ((sender as EServer).State == ServerState.Reconnecting)
                    {
                        lock (m_statuslock)
                        {
                            CheckStatus(sender as EServer);
                        }
                    }
                    break;
                // Data from an inner subscription: the sender is the list of updated inner items,
                // and an empty list or any other sender returns.
                case "SubscriptionUpdate":
                    if (!(sender is List<EItem>) || (sender as List<EItem>).Count == 0)
                        return;

                    List<EItem> innerresultcontainers = new List<EItem>();
                    // Outside Hot mode, data arriving from a server other than the current one can
                    // switch to it.
                    DetermineCurrentServer((sender as List<EItem>));
                    UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback, DateTime.Now);
                    UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                    // Each inner item's Tag is its wrapper; the inner properties are copied into
                    // the wrapper, and only the wrappers are published.
                    foreach (EItem item in (sender as List<EItem>))
                    {
                        var innertag = item.Tag as EItem;
                        if (innertag != null)
                        {
                            innertag.SetProperties(item.Properties);
                            innerresultcontainers.Add(innertag);
                        }
                    }
                    if (innerresultcontainers.Count > 0)
                    {
                        SubscriptionDataChanged(null, innerresultcontainers);
                    }

                    break;
                // Handles an inner server that regained its connection; a lost connection returns
                // at once, since the ServerState handler deals with that.
                case "ServerConnection":
                    if ((sender as EServer).Connected)
                    {
                        UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);

                        // Decides whether the returning server becomes current, or in Cold mode
                        // whether it or the others are disconnected.
                        SetupServerFromDisconnection(sender as EServer);

                        ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                        ri.Source = GetType().Name;
                        ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                        ri.ErrorCode = 0x87000000u;
                        ri.Description = (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName + " connection has been re-established.";
                        // When the primary returns and is not promoted, the message text is
                        // replaced by one naming it as the primary.
                        if (sender as EServer == PrimaryServer && !RedundantOptions.PromoteToPrimary)
                        {
                            ri.Description += Environment.NewLine;
                            ri.Description = "Receiving data from Primary server " + (sender as EServer).UserFriendlyName + " on computer " + (sender as EServer).Computer.UserFriendlyName;
                        }
                        ri.Date = DateTime.Now;
                        this.ResourceInfo.EnqueueIfUnique(ri);
                        // Sends queued messages, including the one just added.
                        SendMessage();
                        if (AutoMonitorServer)
                            StartMonitoring();

                        EServer srv = sender as EServer;
                        if (srv != null)
                        {
                            // ReadOnFailOver is true outside Hot mode, where backups do not stream
                            // and a read is needed to refresh values after a change.
                            if (RedundantOptions.ReadOnFailOver)
                            {
                               // The read runs only when the returning server did not become
                               // current during setup.
                               if (CurrentServer != srv)
                                {
                                    LogTrace.WriteImportantInfo(GetType().Name + ": ReadOnFailOver - Attempting to do initial read on failover");

                                    List<EItem> items = new List<EItem>();
                                    // ActiveItems is used as it is; the read list is the same list
                                    // object.
                                    if (this.ActiveItems != null && this.ActiveItems.Any())
                                    {
                                        // With no active items, the items of every enabled,
                                        // non-empty redundant subscription are collected instead.
                                        items = this.ActiveItems;
                                    }
                                    else
                                    {
                                        foreach (var subscripton in this.Subscriptions.Values)
                                        {
                                            RedundantSubscription rsub = subscripton as RedundantSubscription;
                                            if (rsub != null)
                                            {
                                                if (!rsub.Enabled || rsub.Items.Count == 0)
                                                {
                                                    continue;
                                                }
                                                items.AddRange(rsub.Items.ToList());
                                            }
                                        }
                                    }
                                    if (items.Count > 0)
                                    {
                                        LogTrace.WriteImportantInfo(String.Format("{0}: {1} - Attempting to read {2} item(s) from \"{3}\"", GetType().Name, "ReadOnFailOver", items.Count, srv.ProgID));
                                        // ReadItems reads from the current server, not from the
                                        // server that just returned.
                                        ReadItems(items);
                                        LogTrace.WriteImportantInfo(String.Format("{0}: {1} - Finished reading {2} item(s) from \"{3}\"", GetType().Name, "ReadOnFailOver", items.Count, srv.ProgID));
                                    }
                                    LogTrace.WriteImportantInfo(GetType().Name + ": ReadOnFailOver - Finished initial read on failover");
                                }
                            }
                        }

                    }
                    else
                    {

                        // Nothing is done for a disconnection here; the state change to
                        // Reconnecting has its own path.
                        return;
                    }
                    break;
                case "MessageInfo":
                    // Message events are ignored.
                    return;
                // Sent when an inner server finishes adding items; the sender is that list and its
                // first item gives the server.
                case "Done":
                    Debug.WriteLine(string.Format("Server: {0} - Items Done: {1}", ((sender as List<EItem>)?.FirstOrDefault())?.Server.Url, (sender as List<EItem>).Count));
                    EServer server = ((sender as List<EItem>).FirstOrDefault())?.Server;
                    // SetupItems enables the server's items if it is current or the mode is Hot,
                    // or disconnects it in Cold mode when every server is up.
                    if (server != null)
                        SetupItems(server);
                    //Redundant needs to check to see if the callback is from the opc server.  If so, will need to set the redundant item containers 
                    //back to the previous properties.

                    if (server == CurrentServer)
                    {
                        // When the server is current, each wrapper's trigger is reset so its
                        // watchdog starts from the restored values.
                        foreach (EItem item in (sender as List<EItem>))
                        {
                            if (item == null)
                                continue;
                            EItem innertag = item.Tag as EItem;
                            if (innertag != null)
                            {
                                innertag.ReInitializeTrigger();
                            }
                        }
                    }
                    break;
                // Any other event name, including the "RedundantServerConnected" raised by
                // Reconnect, is only written to the console.
                default:
                    System.Console.WriteLine("Property changed for server: " + (sender as EServer).UserFriendlyName);
                    System.Console.WriteLine("On computer: " + (sender as EServer).Computer.UserFriendlyName);
                    System.Console.WriteLine("Property: " + e.PropertyName);
                    System.Console.WriteLine("Server State: " + (sender as EServer).State.ToString());
                    break;
            }

        }

        /// <summary>
        /// Checks whether a data update shows that the current server should change. Hot returns at
        /// once because every server delivers data anyway. Any diagnostic item in the batch stops
        /// the check. Otherwise the server of the first item is compared with the current one.
        /// </summary>
        private void DetermineCurrentServer(List<EItem> items)
        {
            // Hot mode leaves the current server unchanged whichever server delivers data.
            if (RedundantOptions.FailoverMode == FailOverMode.Hot)
                return;
            EServer missedserver = null;
            foreach (EItem item in items)
            {
                // Diagnostic updates come from this wrapper, not from an inner server.
                if (item is DiagnosticItem)
                {
                    return;
                }
                // The ?? keeps the first item's server; later items do not change it.
                missedserver = missedserver ?? item.Server;
            }

            if (missedserver == null)
                return;
            // Data from the current server needs no action.
            if (missedserver == CurrentServer)
                return;

            DetermineCurrentServer(missedserver);
        }

        /// <summary>
        /// Switches to the given server when some other server has a subscription that is disabled
        /// or whose items are all disabled. The switch can run once for each such subscription,
        /// each time to the same server.
        /// </summary>
        private void DetermineCurrentServer(EServer server)
        {
            foreach (EServer svr in m_servers.Where(s => s != server))
            {
                foreach (ISubscription sub in svr.Subscriptions.Values)
                {
                    // Example: in Warm mode with A current, data comes from B while A's
                    // subscriptions have every item disabled, so A's subscriptions match and B
                    // becomes current.
                    if (!sub.Enabled || sub.Items.ToList().TrueForAll(i => !i.Enabled))
                    {
                        // The private overload is called directly, so WaitToFailOver sleeps happen
                        // under m_lock for each match.
                        InitiateSwitchOver(server);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an inner server that went to Reconnecting. It finds that server's last error
        /// among queued messages, records it in LastKnownError, and marks the wrapper Synchronous.
        /// If the lost server was current, it tries to switch to another and sets the wrapper to
        /// Fail with bad quality on every active item when none is found or the switch fails. If it
        /// was a backup, it only queues a warning. Finally Warm and Cold mark the lost server's
        /// items so they are not enabled when re-added.
        /// </summary>
        private void CheckStatus(EServer server)
        {
            ResourceInfo lastinnerresourceinfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ResourceInfo innerresoucinfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            lastinnerresourceinfo.Source = GetType().Name;
            innerresoucinfo.Source = GetType().Name;

            // Messages are dequeued until the first Error-level one. For example, a queue of
            // Information, Warning, Error, Information loses three messages, keeps the Error and
            // leaves the last Information; a queue holding only Information is emptied and logged
            // with no error found.
            if (server.ResourceInfo.Count > 0)
            {
                bool flip = true;
                // The loop ends on an Error message or when the queue runs empty, so every message
                // before the error is discarded.
                do
                {
                    var temp = server.ResourceInfo.Dequeue();
                    if (temp.MessageLevel == Resources.ResourceInfo.Level.Error)
                    {
                        lastinnerresourceinfo = temp;
                        flip = false;
                    }
                    else if (server.ResourceInfo.Count == 0)
                    {
                        flip = false;
                        LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName + ". Computer: " + server.Computer.UserFriendlyName);
                    }
                } while (flip);
            }
            else
            {
                //No resource info was found on the pollthread.
                if (server.Computer.ResourceInfo.Count > 0)
                {
                    // With an empty server queue, the computer's queue is searched the same way.
                    bool flip = true;
                    do
                    {
                        var temp = server.Computer.ResourceInfo.Dequeue();
                        if (temp.MessageLevel == Resources.ResourceInfo.Level.Error)
                        {
                            lastinnerresourceinfo = temp;
                            flip = false;
                        }
                        else if (server.Computer.ResourceInfo.Count == 0)
                        {
                            flip = false;
                            LogTrace.WriteError("05051601 = There was an error trying to look for the inner execption. Server: " + server.UserFriendlyName);
                        }
                    } while (flip);
                }
            }
            // Defaults to the code of the new, empty ResourceInfo when no error was found.
            innerresoucinfo.ErrorCode = lastinnerresourceinfo.ErrorCode;

            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            ri.MessageLevel = Resources.ResourceInfo.Level.Error;
            ri.ErrorCode = lastinnerresourceinfo.ErrorCode;
            ri.Description = server.UserFriendlyName + " on computer " + Computer.UserFriendlyName + " has lost connection.";
            ri.Description += Environment.NewLine;
            SendMessage();


            // LastKnownError is written only when an Error-level message was found.
            if (lastinnerresourceinfo.MessageLevel == Resources.ResourceInfo.Level.Error)
            {

                var lastterror = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError);
                lastterror?.ForceWrite(lastinnerresourceinfo.Description);
                SubscriptionDataChanged(null, new List<EItem>() { lastterror });
            }
            // Synchronous marks the wrapper as degraded while any server is lost.
            if (State != ServerState.Synchronous)
                State = ServerState.Synchronous;
            // Only the loss of the current server starts a switch; a lost backup gets a warning in
            // the else branch.
            if (server == Servers.CurrentServer)
            {
                //Determine if any connection is available.
                EServer connserver = null;
                // Hot and Warm need a server that is already connected; Cold takes the next server
                // whatever its state, since InitiateSwitchOver starts it.
                switch (RedundantOptions.FailoverMode)
                {
                    case FailOverMode.Hot:
                        connserver = Servers.NextAvailable();
                        break;
                    case FailOverMode.Warm:
                        connserver = Servers.NextAvailable();
                        break;
                    case FailOverMode.Cold:
                        connserver = Servers.Next();
                        break;
                    default:
                        break;
                }

                // With no server to switch to, the wrapper goes to Fail, Host shows "No OPC
                // Connection" and each active non-diagnostic item is marked bad.
                if (connserver == null)
                {

                    innerresoucinfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                    innerresoucinfo.Description = "No connected servers are available.  When a redundant server becomes reconnected, OPC Expert will switch to the server.";

                    var hostitem = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                    hostitem.ForceWrite("No OPC Connection");
                    // Fail stays until SetupServerFromDisconnection or DoneConnect sets another
                    // state.
                    State = ServerState.Fail;
                    List<EItem> itemstomod = new List<EItem>() { hostitem };
                    // Diagnostic items keep their values; others get the bad status code or
                    // quality depending on UseStatusCode.
                    foreach (EItem item in ActiveItems)
                    {
                        if (item is DiagnosticItem)
                            continue;
                        // Items using status codes get the status code, the others the quality
                        // value; both are then published with the Host item.
                        if (item.Properties.UseStatusCode)
                            item.Properties.StatusCode = new StatusCode(0x80AD0000u);
                        else
                            item.Properties.SetQuality(20u);
                        itemstomod.Add(item);

                    }
                    SubscriptionDataChanged(null, itemstomod);

                    innerresoucinfo.Date = DateTime.Now;
                    this.ResourceInfo.EnqueueIfUnique(innerresoucinfo);
                    SendMessage();
                }
                else
                {
                    innerresoucinfo.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    innerresoucinfo.Description = "Falling back to server: " + connserver.UserFriendlyName + " on computer " + connserver.Computer.UserFriendlyName;

                    // The private overload checks the target again and may sleep WaitToFailOver ms
                    // first.
                    bool result = InitiateSwitchOver(connserver);

                    // A failed switch gives the same Fail handling as having no server, but the
                    // Host item is not rewritten.
                    if (!result)
                    {
                        LogTrace.WriteError("Fail over to " + connserver.Computer.UserFriendlyName + " failed.");
                        LogTrace.WriteError("Abandoning the Failover...");
                        State = ServerState.Fail;
                        List<EItem> itemstomod = new List<EItem>();
                        foreach (EItem item in ActiveItems)
                        {
                            if (item is DiagnosticItem)
                                continue;
                            if (item.Properties.UseStatusCode)
                                item.Properties.StatusCode = new StatusCode(0x80AD0000u);
                            else
                                item.Properties.SetQuality(20u);
                            itemstomod.Add(item);

                        }
                        SubscriptionDataChanged(null, itemstomod);
                    }
                    else
                    {
                        innerresoucinfo.Date = DateTime.Now;
                        this.ResourceInfo.EnqueueIfUnique(innerresoucinfo);
                        SendMessage();
                    }
                }
            }
            else
            {
                // A lost backup only produces a warning, since the current server keeps serving
                // data.
                ResourceInfo ress = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                ress.Source = GetType().Name;
                ress.MessageLevel = Resources.ResourceInfo.Level.Warning;
                ress.ErrorCode = lastinnerresourceinfo.ErrorCode;
                ress.Description = server.UserFriendlyName + " on computer " + server.Computer.UserFriendlyName + " has lost connection.";
                ress.Description += Environment.NewLine;
                ress.Description += "This server is currently serving as a backup server.  OPC Expert will continue to attempt to re-establish the connection to this server automatically.";
                ress.Date = DateTime.Now;
                this.ResourceInfo.EnqueueIfUnique(ress);
                SendMessage();
            }
            // Hot leaves the lost server's items alone, as any server may serve data once it
            // returns.
            switch (RedundantOptions.FailoverMode)
            {
                case FailOverMode.Hot:
                    break;
                case FailOverMode.Warm:
                    //Disable all items on the server that is disconnected
                    foreach (ISubscription downsub in server.Subscriptions.Values)
                    {
                        foreach (EItem item in downsub.Items)
                        {
                            // In Warm mode every item except the expert diagnostics items is
                            // marked not to enable on add, so the server comes back with its items
                            // disabled.
                            if (!item.GetItemIdentifier().ToLower().Contains(VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString().ToLower()))
                                item.EnableOnAdd = false;
                        }
                    }
                    break;
                case FailOverMode.Cold:
                    // In Cold mode the lost server stops reconnecting only when another server is
                    // connected; otherwise it keeps trying, since it may be the only way back.
                    if (Servers.Any(s => s != server && s.Connected))
                    {
                        // Stopping the reconnect keeps a Cold backup down, so only one server
                        // stays connected.
                        server.StopReconnect();
                        foreach (ISubscription downsub in server.Subscriptions.Values)
                        {
                            foreach (EItem item in downsub.Items)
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
        /// Sets up a server that has recovered from a disconnection.
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        private bool SetupServerFromDisconnection(EServer server)
        {
            lock (m_lock)
            {
                // Returns false when the wrapper is not connected, so a server returning after
                // Disconnect changes nothing.
                if (!Connected)
                    return false;
                System.Diagnostics.Debug.WriteLine("Setup Server: " + server.BrowsePath);
                // Hot and Warm run the same steps: a returning server becomes current when every
                // other server is down, and the wrapper becomes Asynchronous when every server is
                // up again, with the current server unchanged. When only some servers are up,
                // nothing changes.
                switch (RedundantOptions.FailoverMode)
                {
                    case FailOverMode.Hot:
                        {
                            //Determine if our current server is connected. If not, set the server so items dont get set.
                            if (m_servers.Where(s => s != server).ToList().TrueForAll(s => s.Connected == false))
                            {
                                System.Diagnostics.Debug.WriteLine("Setting server to current server: " + server.BrowsePath);
                                if (State != ServerState.Synchronous)
                                    State = ServerState.Synchronous;
                                // The returning server is the only live one, so it becomes current
                                // and the Host item is updated.
                                SetServerToCurrentServer(server);
                            }
                            else if (m_servers.TrueForAll(s => s.Connected))
                            {
                                // The state changes only once, when the last server returns.
                                if (State != ServerState.Asynchronous)
                                {
                                    System.Diagnostics.Debug.WriteLine("All servers are connected, set to asynchronous. CurrentServer: " + CurrentServer.BrowsePath);
                                    LogTrace.WriteInfo("All servers are connected, set to asynchronous.");
                                    State = ServerState.Asynchronous;
                                    SetServerToCurrentServer(CurrentServer);
                                }
                            }
                        }
                        break;
                    case FailOverMode.Warm:
                        {
                            //Determine if our current server is connected. If not, set the server so items dont get set.
                            if (m_servers.Where(s => s != server).ToList().TrueForAll(s => s.Connected == false))
                            {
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
                                    LogTrace.WriteInfo("All servers are connected, set to asynchronous.");
                                    State = ServerState.Asynchronous;
                                    SetServerToCurrentServer(CurrentServer);
                                }
                            }
                        }
                        break;
                    case FailOverMode.Cold:
                        //Determine if our current server is connected. If not, set the server so items dont get set.
                        System.Diagnostics.Debug.WriteLine("Cold server connected: " + server.BrowsePath);
                        // In Cold mode only one server should stay connected: the returning one
                        // becomes current if every other server is down, and otherwise it is
                        // disconnected itself.
                        if (m_servers.Where(s => s != server).ToList().TrueForAll(s => s.Connected == false))
                        {
                            System.Diagnostics.Debug.WriteLine("This server will be primary! " + server.BrowsePath);
                            SetServerToCurrentServer(server);
                            //we need to disconnect all others.
                            foreach (EServer outerserver in m_servers.Where(s => s != server))
                            {
                                System.Diagnostics.Debug.WriteLine("Disconnecting server: " + outerserver.BrowsePath);
                                System.Diagnostics.Debug.WriteLine("IsReconnecting: " + outerserver.IsReconnecting.ToString());
                                System.Diagnostics.Debug.WriteLine("State: " + outerserver.State.ToString());
                                // Stopping the reconnect before disconnecting keeps the old server
                                // from reconnecting on its own.
                                outerserver.StopReconnect();
                                outerserver.Disconnect();
                                System.Diagnostics.Debug.WriteLine("AFTER Disconnecting server: " + outerserver.BrowsePath);
                                System.Diagnostics.Debug.WriteLine("IsReconnecting: " + outerserver.IsReconnecting.ToString());
                                System.Diagnostics.Debug.WriteLine("State: " + outerserver.State.ToString());
                            }
                        }
                        else if (m_servers.Where(s => s != server).ToList().Any(s => s.Connected == true))
                        {
                            //disconnect this one since there is one primary available
                            System.Diagnostics.Debug.WriteLine("This server is a secondary and will be disconnected! " + server.BrowsePath);
                            System.Diagnostics.Debug.WriteLine("Disconnecting server: " + server.BrowsePath);
                            System.Diagnostics.Debug.WriteLine("IsReconnecting: " + server.IsReconnecting.ToString());
                            System.Diagnostics.Debug.WriteLine("State: " + server.State.ToString());
                            // A connected server already serves data, so the returning one is
                            // stopped and disconnected.
                            server.StopReconnect();
                            server.Disconnect();
                            System.Diagnostics.Debug.WriteLine("AFTER Disconnecting server: " + server.BrowsePath);
                            System.Diagnostics.Debug.WriteLine("IsReconnecting: " + server.IsReconnecting.ToString());
                            System.Diagnostics.Debug.WriteLine("State: " + server.State.ToString());
                        }
                        // Cold mode ends Asynchronous in both branches.
                        if (State != ServerState.Asynchronous)
                            State = ServerState.Asynchronous;
                        break;
                    default:
                        break;
                }
                // True for every case once the wrapper is connected.
                return true;
            }
        }

        /// <summary>
        /// Makes the server current, promotes it to primary when set, rewrites the Host item only
        /// if its text differs, and publishes the Host item either way. The Host diagnostic item
        /// must exist, since it is read without a null check.
        /// </summary>
        private void SetServerToCurrentServer(EServer server)
        {
            lock (m_lock)
            {


                Servers.CurrentServer = server;
                if (RedundantOptions.PromoteToPrimary)
                {
                    Servers.PrimaryServer = server;
                }
                DiagnosticItem hostitem = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                // Local computers are shown by machine name, remote ones by computer browse path.
                string newhostname = Servers.CurrentServer.Computer.IsLocal ? Environment.MachineName : Servers.CurrentServer.Computer.BrowsePath;

                // Comparing first avoids a write when the host is unchanged.
                if (hostitem.Properties.Value?.ToString() != newhostname)
                {
                    hostitem.ForceWrite(newhostname);
                }
                // Published even when unchanged, so subscribers see the current host after each
                // call.
                SubscriptionDataChanged(null, new List<EItem>() { hostitem });
            }

        }

        /// <summary>
        /// Runs when an inner server has finished adding its items. Under m_lock it enables that
        /// server's items in Hot mode or when it is current, and in Cold mode disconnects it when
        /// every server is up. In Warm mode a non-current server is left with disabled items. It
        /// returns false when the server is not connected or enabling fails.
        /// </summary>
        private bool SetupItems(EServer server)
        {
            lock (m_lock)
            {
                LogTrace.WriteInfo("17102501 - A server has recovered from a disconnection, resetting up the server.");
                System.Diagnostics.Debug.WriteLine("Setting up items from server: " + server.BrowsePath);
                System.Diagnostics.Debug.WriteLine("Current server: " + CurrentServer.BrowsePath);
                // A server that dropped again before this ran is left alone.
                if (!server.Connected)
                {
                    return false;
                }

                // Hot enables every server; other modes enable only the current one.
                if (RedundantOptions.FailoverMode == FailOverMode.Hot || server == Servers.CurrentServer)
                {
                    try
                    {
                        System.Diagnostics.Debug.WriteLine("Enabling items in subscriptions: " + server.Subscriptions.Count.ToString());
                        foreach (var s in server.Subscriptions.Values)
                            s.EnableItems(true);
                    }
                    catch (Exception)
                    {
                        //we had some error and we just  lost the connection.
                        LogTrace.WriteInfo("17102505 - We have failed send to do a reconnection again");
                        // Marking the server Reconnecting raises a ServerState event, which leads
                        // to CheckStatus unless failover is paused.
                        server.State = ServerState.Reconnecting;
                        return false;
                    }
                }
                else if (RedundantOptions.FailoverMode == FailOverMode.Cold)
                {
                    // In Cold mode, with every server up, this non-current server is disconnected
                    // so only one stays connected.
                    if (m_servers.TrueForAll(s => s.Connected))
                        server.Disconnect();
                }
            }
            return true;
        }

        private bool IsDaError(int code)
        {
            ResultID result = new ResultID(code);
            return ComUtilities.GetResultID(result);
        }

        #region Switch over

        /// <summary>
        /// Switches the current server to newserver under m_lock and prepares it for the mode. It
        /// returns false for a null target or, outside Cold mode, for a target that is not
        /// connected. Otherwise it sleeps WaitToFailOver ms, sets the current server, enables the
        /// new server's items in Warm mode, or starts it in Cold mode, and promotes it to primary
        /// when set. The current server is changed before the mode steps, so a failed Warm enable
        /// returns false with the new server already current.
        /// </summary>
        private bool InitiateSwitchOver(EServer newserver)
        {
            lock (m_lock)
            {
                LogTrace.WriteMethodLog(true, "InitiateSwitchOver: ");
                // Every call logs its full call stack.
                LogTrace.WriteInfo("InitiateSwitchOver call stack: " + Environment.NewLine + Environment.StackTrace.ToString());
                bool result = true;

                // A null target comes from NextAvailable or Next finding no server.
                if (newserver == null)
                {
                    LogTrace.WriteError("Server to switch over to is null.  This could be becuase no server is currently available to switch over to");
                    result = false;
                }
                else if (!newserver.Connected && RedundantOptions.FailoverMode != FailOverMode.Cold)
                {
                    result = false;
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("*********Writing the new host: " + newserver.Computer.BrowsePath);

                    // The sleep happens while m_lock is held, so health checks, setups and other
                    // switches wait for it; with the default 10000 ms that is ten seconds.
                    Thread.Sleep(RedundantOptions.WaitToFailOver);
                    // Set before the mode steps, so both success and failure below leave newserver
                    // current.
                    Servers.CurrentServer = newserver;

                    switch (RedundantOptions.FailoverMode)
                    {
                        // Hot backups already stream data, so nothing more is needed.
                        case FailOverMode.Hot:
                            //the current server is being initiated on connection to the second server if it wasnt already
                            break;
                        case FailOverMode.Warm:
                            ISubscription innersub = null;
                            //If we are successful in enabling the subscriptions
                            try
                            {
                                // Warm backups were subscribed with disabled items, and enabling
                                // them starts their data.
                                foreach (ISubscription subscription in newserver.Subscriptions.Values)
                                {
                                    innersub = subscription;
                                    subscription.EnableItems(true);
                                }

                            }
                            catch (Exception ex)
                            {
                                LogTrace.WriteError("An error occurred enabling the new servers subscriptions. " + ex.ToString());
                                //We started the server computer so we have to stop it.
                                if (newserver.Connected && !newserver.IsReconnecting)
                                {
                                    // On failure the new server is disconnected on its own thread
                                    // and marked Reconnecting, which leads to CheckStatus through
                                    // the state event.
                                    new Thread(() => { newserver.Disconnect(); newserver.State = ServerState.Reconnecting; }).Start();
                                }
                                // Returns before promotion, so the primary is unchanged after a
                                // failed enable.
                                return false;
                            }

                            //If we are successful in setting the subscriptions we will switch the system item to mark the new host
                            try
                            {
                                DiagnosticItem hostitem = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                                string hostname = newserver.Computer.IsLocal ? Environment.MachineName : newserver.Computer.BrowsePath;
                                // The Host item is written and spread to every Host item only when
                                // the name differs.
                                if (hostitem.Properties.GetValueAsString() != hostname)
                                {
                                    hostitem?.ForceWrite(hostname);
                                    UpdateAllDiagnosticItemsOfType(hostitem);
                                }

                            }
                            catch (Exception ex)
                            {
                                LogTrace.WriteError(ex);
                            }
                            break;
                        // Cold mode shows no host until the new server connects and starts it with
                        // a zero wait.
                        case FailOverMode.Cold:
                            try
                            {
                                DiagnosticItem hostitem = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.Host);
                                hostitem.ForceWrite("No OPC Connection");
                                // StartReconnect(0) asks for a reconnect with no countdown.
                                newserver.StartReconnect(0);
                            }
                            catch (Exception ex)
                            {
                                LogTrace.WriteError(String.Format("An error occurred connecting to the {0} server.", newserver.Computer.BrowsePath) + ex.ToString());
                                new Thread(() => { newserver.Disconnect(); newserver.State = ServerState.Reconnecting; }).Start();
                                return false;
                            }
                            // The result is the connection state at this moment, which may still
                            // be false while the reconnect is running.
                            result = newserver.Connected;
                            break;
                        default:
                            break;
                    }
                    // Promotion happens even when the Cold result above is false.
                    if (RedundantOptions.PromoteToPrimary)
                        Servers.PrimaryServer = newserver;
                }
                LogTrace.WriteMethodLog(false, "InitiateSwitchOver: computer:" + (newserver == null ? "server is null" : newserver.Computer.UserFriendlyName) + " new server:" + (newserver == null ? "server is null" : newserver.UserFriendlyName));
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Updates the Internal Reference of Subscriptions
        /// </summary>
        /// <param name="server"></param>
        private void UpdateInternalSubscriptionReferences(EServer server)
        {
            //Validation
            if (!Servers.Contains(server))
                throw new ExpertException(ServerErrorCode.NotFound, "The " + server.UserFriendlyName + " server is not part of the redundant server");

            foreach (var sub in server.Subscriptions.Values)
            {
                var parentsub = (Subscriptions.Values.First(s => (s as RedundantSubscription).Subscriptions.Exists(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name)) as RedundantSubscription);
                int indextoremove = parentsub.Subscriptions.FindIndex(ss => ss.Server == server && ss.UpdateRate == sub.UpdateRate && ss.Name == sub.Name);
                parentsub.Subscriptions.RemoveAt(indextoremove);
                parentsub.Subscriptions.Insert(indextoremove, sub);
                sub.DataChanged -= parentsub.OnDataChange;
                sub.DataChanged += parentsub.OnDataChange;
            }
        }

        /// <summary>
        /// Clears every inner server's message queue, so connect errors copied or ignored by
        /// DoneConnect are not reported again.
        /// </summary>
        private void FlushSourceMessages()
        {
            //clear errors from pollthreads.
            foreach (EServer server in Servers)
            {
                server.ResourceInfo.Clear();
            }

        }
        /// <summary>
        /// Requires an asynchronous thread.
        /// </summary>
        /// <param name="param"></param>
        internal override void Reconnect(params object[] param)
        {
            // Takes either (server, wait) to reconnect an inner server, or just (wait) to
            // reconnect this wrapper, for example (srv, 10) or (5).
            EServer server = param[0] as EServer;
            int waittime = 0;
            // A non-server first argument means the wrapper itself, with the first argument as the
            // wait.
            if (server == null)
            {
                server = this;
                waittime = (int)param[0];
            }
            else
                waittime = (int)param[1];


            LogTrace.WriteMethodLog(true, "ReconnectThread: " + server.BrowsePath);

            // If the server is already reconnecting, the loop is skipped so two loops never run
            // for it.
            if (!server.IsReconnecting)
            {
                uint lasterrorcode = 0;
                // Keeps trying while the server is down and its computer reports servers present.
                while (!server.Connected && server.Computer.State == EComputer.ComputerState.ServerArePresent)
                {
                    server.IsReconnecting = true;
                    server.ReconnectingIn = waittime;
                    // Counts down ReconnectingIn once per second, raising ReconnectState each
                    // time; with a wait of 10 the first attempt comes after about ten seconds.
                    for (; server.ReconnectingIn > 0; server.ReconnectingIn--)
                    {
                        // Stops when IsReconnecting was cleared, by Disconnect or StopReconnect,
                        // or when the wrapper's own computer is disconnected.
                        if (!server.IsReconnecting || Computer.State == EComputer.ComputerState.Disconnected)
                        {
                            LogTrace.WriteInfo("17103005 - returning from reconnecting: " + server.Computer.UserFriendlyName);
                            server.ReconnectingIn = -1;
                            OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                            server.IsReconnecting = false;
                            LogTrace.WriteMethodLog(false, "ReconnectThread: " + server.BrowsePath);
                            return;  //break out if the server has become disconnected while we are waiting for it to reconnect.
                        }

                        try
                        {
                            OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));
                        }
                        catch (Exception)
                        {

                        }
                        // One second per step, so the wait argument is in seconds.
                        Thread.Sleep(1000);
                    }
                    // -1 marks the end of the countdown for listeners.
                    server.ReconnectingIn = -1;
                    OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));

                    try
                    {
                        LogTrace.WriteInfo("Connecting to the server: " + server.UserFriendlyName);
                        // Connect exceptions are swallowed; the loop condition decides whether to
                        // try again.
                        server.Connect();
                        LogTrace.WriteInfo("Server connected: " + server.Connected.ToString());
                    }
                    catch (Exception)
                    {

                    }
                    OnPropertyChanged(this, new RedundantPropertChanged("ReconnectState", server));

                    //flash on resource info with the same error code - only flash the difference 
                    if (server.ResourceInfo.Count > 0)
                    {
                        try
                        {
                            // A message is sent when the code of the oldest queued message differs
                            // from lasterrorcode; Peek on an emptied queue throws
                            // InvalidOperationException, which is caught.
                            if (lasterrorcode != server.ResourceInfo.Peek()?.ErrorCode)
                            {
                                SendMessage();
                            }
                        }
                        catch (InvalidOperationException)
                        { }
                    }

                    Thread.Sleep(1000);
                    // The first round uses the wait given, and every later round uses
                    // ReconnectTime.
                    waittime = ReconnectTime;
                }
                // The flag is cleared once the loop ends, connected or not.
                BState = BaseState.None;
                server.IsReconnecting = false;
            }
            // Inner servers raise a "RedundantServerConnected" event, which falls into the default
            // case of Server_PropertyChanged.
            if (server.GetType() != typeof(RedundantServer))
                Server_PropertyChanged(server, new PropertyChangedEventArgs("RedundantServerConnected"));

            LogTrace.WriteMethodLog(false, "ReconnectThread: " + server.BrowsePath);




        }

        #region new redundancy 

        /// <summary>
        /// Creates a representative list of items that correspond one to many with the provided item.  This equalizes the tree.
        /// </summary>
        /// <param name="wrappeditem"></param>
        /// <returns></returns>
        internal List<EItem> CreateWrappedItems(EItem wrappeditem)
        {
            // The given item goes first; each other server follows in collection order, so wrapped
            // order is not collection order.
            List<EItem> itemschain = new List<EItem>();
            itemschain.Add(wrappeditem);

            // Servers are matched by object, so only the wrapped item's own server is skipped.
            foreach (EServer server in Servers)
            {
                if (server != wrappeditem.Server)
                {
                    string path = wrappeditem.BrowsePath;
                    // Replaces the source computer's browse path in the item path with the
                    // target's, for example "hostA>>Tag1" for "hostA" and "hostB" becomes
                    // "hostB>>Tag1"; the path is unchanged when it does not contain the source
                    // path.
                    path = path.Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);

                    // The new item's parent is the target server itself, not a matching branch.
                    Resource parent = server;

                    if (wrappeditem.GetType() == typeof(OPCItem))
                    {
                        Opc.Da.BrowseElement element = new Opc.Da.BrowseElement();
                        element.IsItem = true;
                        element.HasChildren = false;
                        // DA items keep the original BrowsePath as ItemName, not the rewritten
                        // path, so the same item id is used on every server.
                        element.ItemName = wrappeditem.BrowsePath;
                        element.Name = wrappeditem.UserFriendlyName;
                        OPCItem opcitem = new OPCItem(parent, element);
                        itemschain.Add(opcitem);
                    }
                    else if (wrappeditem.GetType() == typeof(XiItem))
                    {
                        ObjectAttributes attrs = new ObjectAttributes();
                        attrs.Name = wrappeditem.UserFriendlyName;
                        // Xi items use the rewritten path as instance id.
                        attrs.InstanceId = new InstanceId(null, null, path);
                        XiItem xiitem = new XiItem(parent, attrs);
                        xiitem.Properties = wrappeditem.Properties;
                        xiitem.Properties.DataType = wrappeditem.Properties.DataType;
                        itemschain.Add(xiitem);
                    }
                    else if (wrappeditem.GetType() == typeof(UAItem))
                    {
                        //serverwrapped item will be the currentservers
                        UAItem serverwrappeditem = wrappeditem as UAItem;
                        ReferenceDescription reference = null;
                        // With expert redundancy the node id is rebuilt from the rewritten path in
                        // namespace index 2, and the browse and display names have the computer
                        // path swapped too; otherwise the node id and names are copied from the
                        // source item.
                        if (IsExpertRedundancy)
                        {
                            // The names are first set from the display name and then replaced with
                            // strings where the source computer path is swapped for the target's.
                            reference = new ReferenceDescription { NodeId = new ExpandedNodeId(path, 2), BrowseName = new QualifiedName(wrappeditem.UserFriendlyName), DisplayName = new LocalizedText(wrappeditem.UserFriendlyName) };
                            reference.BrowseName = (reference.BrowseName.Name).Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);
                            reference.DisplayName = (reference.DisplayName.Text).Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);

                        }
                        else
                            reference = new ReferenceDescription { NodeId = new ExpandedNodeId(serverwrappeditem.Item.NodeId), BrowseName = new QualifiedName(serverwrappeditem.Item.BrowseName), DisplayName = new LocalizedText(serverwrappeditem.Item.DisplayName) };
                        UAItem uaitem = new UAItem(parent, reference);
                        uaitem.Properties = wrappeditem.Properties;
                        itemschain.Add(uaitem);
                    }
                    else if (wrappeditem.GetType() == typeof(UAItemMimic))
                    {
                        // Mimic items always use the rewritten path in namespace 2, then wrap the
                        // UA item in a UAItemMimic on the target server.
                        ReferenceDescription reference = new ReferenceDescription { NodeId = new ExpandedNodeId(path, 2), BrowseName = new QualifiedName(wrappeditem.UserFriendlyName), DisplayName = new LocalizedText(wrappeditem.UserFriendlyName) };
                        reference.BrowseName = (reference.BrowseName.Name).Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);
                        reference.DisplayName = (reference.DisplayName.Text).Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);
                        UAItem uaitem = new UAItem(parent, reference);
                        uaitem.Properties = wrappeditem.Properties;
                        // The mimic item wraps the UA item built just above.
                        UAItemMimic uaitemminic = new UAItemMimic(parent, uaitem);
                        itemschain.Add(uaitemminic);
                    }

                    else
                    {
                        // Any other item type throws NotImplementedException.
                        throw new NotImplementedException("Redundant Server does not currently support the item type:" + wrappeditem.GetType().Name);
                    }
                }
            }

            // The list has one entry per server, with the given item first.
            return itemschain;
        }
        /// <summary>
        /// Builds a redundant item for an item id on the current server's type, or returns an
        /// existing diagnostics item under that id. The new wrapper is not added to Items. When the
        /// current server is none of the handled types, the wrapper gets no inner items.
        /// </summary>
        public EItem CreateItem(string itemid)
        {
            string identifier = (this as EServer).GetIdentifier() + "." + VirtualBranch.StandardBranchTypes._RedundantDiagnostics.ToString();
            identifier = identifier.ToLower();
            // The id is matched as a key in the diagnostics branch as given, so ids must use the
            // same case as stored.
            if (Branches.TryGetValue(identifier, out EBranch existingBranch))
                if (existingBranch.Items.ContainsKey(itemid))
                    return existingBranch.Items[itemid];

            RedundantItemBETA item = null;
            List<EItem> innerItems = new List<EItem>();
            // A DA item is built with a string data type and wrapped across all servers.
            if (CurrentServer is OPCServer myOPCServer)
            {
                Opc.Da.BrowseElement element = new Opc.Da.BrowseElement();
                element.IsItem = true;
                element.HasChildren = false;
                element.ItemName = itemid;
                element.Name = itemid;
                OPCItem newitem = new OPCItem(CurrentServer, element);
                newitem.Properties.DataType = typeof(string);
                innerItems.AddRange(CreateWrappedItems(newitem));
            }
            else if (CurrentServer is UAServer myUAServer)
            {
                ReferenceDescription reference = null;
                if (IsExpertRedundancy)
                    itemid = CreateWrappedItemPathsForTunnel(CurrentServer, itemid);
                reference = new ReferenceDescription { NodeId = new ExpandedNodeId(itemid), BrowseName = new QualifiedName(itemid), DisplayName = new LocalizedText(itemid) };
                UAItem newitem = new UAItem(CurrentServer, reference);
                innerItems.AddRange(CreateWrappedItems(newitem));
            }
            else if (CurrentServer is UAServerMimic myUAServerMimic)
            {
                // Mimic ids get the mimic id prefix, and the UA item is created on the expert
                // server before being wrapped.
                itemid = CreateUAMimicID(myUAServerMimic.TheExpertServer, myUAServerMimic.TheMimicID, itemid);
                ReferenceDescription reference = new ReferenceDescription { NodeId = new ExpandedNodeId(itemid, 2), BrowseName = new QualifiedName(itemid), DisplayName = new LocalizedText(itemid) };
                UAItem newitem = new UAItem(myUAServerMimic.TheExpertServer, reference);
                UAItemMimic newominicitem = new UAItemMimic(CurrentServer, newitem);
                innerItems.AddRange(CreateWrappedItems(newominicitem));

            }

            // The inner items come from CreateWrappedItems, so the item on the current server is
            // first.
            item = new RedundantItemBETA(this, innerItems);
            return item;
        }



        /// <summary>
        /// Builds a redundant branch for a branch id on the current server's type, or returns the
        /// stored branch when the id names a virtual branch. Unsupported server types throw
        /// NotImplementedException.
        /// </summary>
        public EBranch CreateBranch(string branchid)
        {
            // A stored branch that is not virtual is rebuilt rather than returned.
            if (Branches.TryGetValue(branchid, out EBranch branch))
                if (branch is VirtualBranch)
                    return branch;

            RedundantBranchBETA containingbranch = null;
            List<EBranch> innerbranches = new List<EBranch>();
            if (CurrentServer is OPCServer)
            {
                // A DA branch is built from a browse element marked as a non-item with children.
                Opc.Da.BrowseElement element = new Opc.Da.BrowseElement() { IsItem = false, HasChildren = true, ItemName = branchid, Name = branchid };
                OPCBranch rootbranch = new OPCBranch(CurrentServer, element);
                innerbranches.Add(rootbranch);
                innerbranches.AddRange(CreateWrappedBranches(rootbranch));
            }
            else if (CurrentServer is UAServer)
            {
                ReferenceDescription reference = null;
                if (IsExpertRedundancy)
                    branchid = CreateWrappedBranchPathsForTunnel(CurrentServer, branchid);
                reference = new ReferenceDescription { NodeId = new ExpandedNodeId(branchid), BrowseName = new QualifiedName(branchid), DisplayName = new LocalizedText(branchid) };
                UABranch rootbranch = new UABranch(CurrentServer, reference);
                innerbranches.Add(rootbranch);
                innerbranches.AddRange(CreateWrappedBranches(rootbranch));
            }
            else if (CurrentServer is UAServerMimic)
            {
                ReferenceDescription reference = null;
                // Mimic ids get the mimic prefix, and the UA branch is created on the expert
                // server, then wrapped in a mimic branch.
                branchid = CreateUAMimicID((CurrentServer as UAServerMimic).TheExpertServer, (CurrentServer as UAServerMimic).TheMimicID, branchid);
                reference = new ReferenceDescription { NodeId = new ExpandedNodeId(branchid, 2), BrowseName = new QualifiedName(branchid), DisplayName = new LocalizedText(branchid) };
                UABranch rootBranch = new UABranch((CurrentServer as UAServerMimic).TheExpertServer, reference);
                UABranchMimic mimicRoot = new UABranchMimic(CurrentServer, rootBranch);
                innerbranches.Add(mimicRoot);
                innerbranches.AddRange(CreateWrappedBranches(mimicRoot));
            }
            else
                throw new NotImplementedException(CurrentServer.GetType().ToString());
            // The new wrapper is returned without being stored in Branches.
            containingbranch = new RedundantBranchBETA(this, innerbranches);
            return containingbranch;
        }

        private Resource GetItemParent(EServer server, EItem wrappeditem)
        {
            Resource currentparent = wrappeditem.Parent;
            string parentbrowsepath = currentparent.BrowsePath.Replace(wrappeditem.Server.Computer.BrowsePath, server.Computer.BrowsePath);
            Resource parentresource = null;

            foreach (Resource item in server.EnumerateResources())
            {
                if (item.BrowsePath == parentbrowsepath)
                {
                    parentresource = item;
                    break;
                }
            }

            return parentresource;
        }


        /// <summary>
        /// Builds one branch per server for the given branch, with the given branch first. The path
        /// and name have the source computer's browse path swapped for the target's, and each type
        /// is rebuilt in its own way: DA from the rewritten name, Xi from the rewritten path and
        /// registered in the parent's branch list, UA from the rewritten path or copied ids, and
        /// mimic branches from the expert branch's type definition and node class. Other types
        /// throw NotImplementedException.
        /// </summary>
        internal List<EBranch> CreateWrappedBranches(EBranch wrappedbranch)
        {
            List<EBranch> innerparentbranches = new List<EBranch>();
            Resource innerbranchparent = null;
            LogTrace.WriteInfo("CreateWrappedBranches: " + wrappedbranch.UserFriendlyName);
            // The source branch is entry zero, so callers can count on it coming first.
            innerparentbranches.Add(wrappedbranch);

            foreach (EServer server in Servers)
            {
                if (server != wrappedbranch.Server)

                {
                    string path = wrappedbranch.BrowsePath;
                    string name = wrappedbranch.UserFriendlyName;
                    // Rewrites the path, for example "hostA>>Area" becomes "hostB>>Area".
                    path = path.Replace(wrappedbranch.Server.Computer.BrowsePath, server.Computer.BrowsePath);
                    // The display name is rewritten too, since DA branches use it as their item
                    // name.
                    name = name.Replace(wrappedbranch.Server.Computer.BrowsePath, server.Computer.BrowsePath);
                    innerbranchparent = server;

                    if (wrappedbranch.GetType() == typeof(OPCBranch))
                    {
                        Opc.Da.BrowseElement element = new Opc.Da.BrowseElement();
                        element.IsItem = false;
                        element.HasChildren = true;
                        element.ItemName = name;
                        element.Name = name;
                        OPCBranch opcBranch = new OPCBranch(innerbranchparent, element);
                        innerparentbranches.Add(opcBranch);
                    }
                    else if (wrappedbranch.GetType() == typeof(XiBranch))
                    {
                        if(innerbranchparent ==null)
                    {
                            innerbranchparent = CreateTheBaseBranch(server);
                            server.Branches.Add((innerbranchparent as EBranch).GetIdentifier(), (innerbranchparent as EBranch));
                        }
                        ObjectAttributes attrs = new ObjectAttributes();
                        attrs.Name = name;
                        attrs.IsLeaf = false;
                        attrs.InstanceId = new InstanceId(null, null, path);
                        XiBranch xiBranch = new XiBranch(innerbranchparent, attrs);
                        // Xi branches are added to the parent's own branch list so browsing the
                        // server finds them.
                        if (innerbranchparent is EServer)
                            (innerbranchparent as EServer).Branches.Add((xiBranch as EBranch).GetIdentifier(), xiBranch);
                        else
                            (innerbranchparent as EBranch).Branches.Add((xiBranch as EBranch).GetIdentifier(), xiBranch);
                        innerparentbranches.Add(xiBranch);
                    }
                    else if (wrappedbranch.GetType() == typeof(UABranch))
                    {
                        if (innerbranchparent == null)
                        {
                            innerbranchparent = CreateTheBaseBranch(server);
                            server.Branches.Add((innerbranchparent as EBranch).GetIdentifier(), (innerbranchparent as EBranch));
                        }
                        //serverwrapped item will be the currentservers
                        UABranch serverwrappedbranch = wrappedbranch as UABranch;
                        ReferenceDescription reference = null;
                        // As for items, expert redundancy builds the node id from the rewritten
                        // path in namespace 2; otherwise the source branch's ids are copied.
                        if (IsExpertRedundancy)
                            reference = new ReferenceDescription { NodeId = new ExpandedNodeId(path, 2), BrowseName = new QualifiedName(serverwrappedbranch.UserFriendlyName), DisplayName = new LocalizedText(serverwrappedbranch.UserFriendlyName) };
                        else
                            reference = new ReferenceDescription { NodeId = new ExpandedNodeId(serverwrappedbranch.NodeIdentifier.NodeId), BrowseName = new QualifiedName(serverwrappedbranch.NodeIdentifier.BrowseName), DisplayName = new LocalizedText(serverwrappedbranch.NodeIdentifier.DisplayName) };
                        UABranch uaBranch = new UABranch(innerbranchparent, reference);
                        innerparentbranches.Add(uaBranch);
                    }
                    else if (wrappedbranch.GetType() == typeof(UABranchMimic))
                    {
                        ReferenceDescription reference = new ReferenceDescription { NodeId = new ExpandedNodeId(path, 2), BrowseName = new QualifiedName((wrappedbranch as UABranchMimic).expertbranch.UserFriendlyName), DisplayName = new LocalizedText((wrappedbranch as UABranchMimic).expertbranch.UserFriendlyName) };
                        // Copies type definition and node class from the expert branch so the new
                        // branch keeps the same node type.
                        reference.TypeDefinition = (wrappedbranch as UABranchMimic).expertbranch.NodeIdentifier.TypeDefinition;
                        reference.NodeClass = (wrappedbranch as UABranchMimic).expertbranch.NodeIdentifier.NodeClass;
                        UABranch uaBranch = new UABranch(innerbranchparent, reference);
                        UABranchMimic uaminicBranch = new UABranchMimic(innerbranchparent, uaBranch);
                        innerparentbranches.Add(uaminicBranch);
                    }
                    else
                    {
                        // The type name is the message of the exception.
                        throw new NotImplementedException(wrappedbranch.GetType().Name);
                    }
                }
            }
            return innerparentbranches;
        }

        /// <summary>
        /// Builds a root branch named after the server's computer browse path, as an XiBranch for
        /// Xi servers or a UABranch in namespace 2 for UA servers; any other server type gives
        /// null.
        /// </summary>
        private EBranch CreateTheBaseBranch(EServer server)
        {
            EBranch innerbranchparent = null;
            if (server is XiServer)
            {
            ObjectAttributes attrs = new ObjectAttributes();
            attrs.Name = server.Computer.BrowsePath;
            attrs.IsLeaf = false;
            attrs.InstanceId = new InstanceId(null, null, server.Computer.BrowsePath);
            innerbranchparent = new XiBranch(server, attrs);
            }
            else if (server is UAServer)
            {
                ReferenceDescription reference = new ReferenceDescription { NodeId = new ExpandedNodeId(server.Computer.BrowsePath, 2), BrowseName = new QualifiedName(server.Computer.BrowsePath), DisplayName = new LocalizedText(server.Computer.BrowsePath) };
                innerbranchparent = new UABranch(server, reference);
            }
            return innerbranchparent;
        }
        #endregion


        /// <summary>
        /// Writes values and returns the same containers it was given with their status updated.
        /// When the current server is down, redundant writes get BadServerNotConnected and only
        /// Host diagnostic writes are acted on. When connected, redundant writes are retargeted to
        /// each wrapper's current inner item and sent in one call, a Host write naming another
        /// valid host starts a switchover, and other writable diagnostic items are written locally.
        /// Non-writable diagnostic items are skipped silently.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            List<ItemContainer> modifiedwrites = new List<ItemContainer>();
            Dictionary<ItemContainer, ItemContainer> mods = new Dictionary<ItemContainer, ItemContainer>();
            // The disconnected path changes the current server directly, without the switchover
            // steps.
            if (!CurrentServer.Connected)
            {
                //switch our current default item list.
                foreach (ItemContainer write in itemstowrite)
                {
                    // Redundant items cannot be written without a connection and get
                    // BadServerNotConnected.
                    if (write.Item is RedundantItemBETA)
                    {
                        write.StatusCode = new StatusCode(StatusCodes.BadServerNotConnected);
                    }
                    else
                    {
                        // Every non-redundant item here is taken to be a DiagnosticItem, since the
                        // cast result is used without a check.
                        if (write.Item.Properties.Writeable)
                        {
                            //Diagnostic has some special callback handlers.
                            if ((write.Item as DiagnosticItem).DiagnosticType == DiagnosticItem.DefaultDiagnosticItemTypes.Host)
                            {
                                string newhost = write.GetValueAsString();

                                if (write.Item.Properties.GetValueAsString().ToLower() != newhost.ToLower())
                                {
                                    // A known host other than the current one becomes current
                                    // directly through the collection, with no sleep, enable or
                                    // promotion.
                                    if (IsValidHostname(newhost) && newhost.ToLower() != Servers.CurrentServer.Computer.BrowsePath.ToLower())
                                    {
                                        // First throws if the host matched GetHostNames but no
                                        // server's computer browse path matches it.
                                        Servers.CurrentServer = Servers.First(s => s.Computer.BrowsePath.ToLower() == newhost.ToLower());
                                    }
                                    else if (newhost.ToLower() == Servers.CurrentServer.Computer.BrowsePath.ToLower())
                                    {

                                    }
                                    else
                                    {
                                        // An unknown host gets an error ResultID and StatusCode on
                                        // the item's properties.
                                        write.Item.Properties.ResultID = -2136997888;
                                        write.Item.Properties.StatusCode = new StatusCode(1u);
                                    }
                                }
                            }
                        }
                    }
                }
                // The same containers are returned, changed in place.
                return itemstowrite;
            }
            else
            {//We are connected to a server
                foreach (ItemContainer write in itemstowrite)
                {
                    if (write.Item is RedundantItemBETA)
                    {
                        // Each write is copied to a container for the current inner item with the
                        // same value, status and source time.
                        ItemContainer result = new ItemContainer((write.Item as RedundantItemBETA).CurrentItem, write.Value, write.StatusCode.Code, write.SourceTimeStamp);
                        modifiedwrites.Add(result);
                        // The dictionary maps each sent container back to the caller's, so the
                        // results can be copied back.
                        mods.Add(result, write);
                    }
                    else
                    {
                        if (write.Item.Properties.Writeable)
                        {
                            //Diagnostic has some special callback handlers.
                            if ((write.Item as DiagnosticItem).DiagnosticType == DiagnosticItem.DefaultDiagnosticItemTypes.Host)
                            {
                                string newhost = write.GetValueAsString();
                                if (write.Item.Properties.GetValueAsString().ToLower() != newhost.ToLower())
                                {

                                    // Clears the item's result first, so a successful switch
                                    // leaves no error behind.
                                    write.Item.Properties.ResultID = 0;
                                    write.Item.Properties.StatusCode = new StatusCode(1u);
                                    // Switches when the host differs from the current one and is
                                    // known; the target comes from InitiateSwitchOver, not from
                                    // newhost.
                                    if (IsValidHostname(newhost) && newhost.ToLower() != Servers.CurrentServer.Computer.BrowsePath.ToLower())
                                    {
                                        System.Diagnostics.Debug.WriteLine("Switching over from host " + newhost);
                                        //Initiates a Switch Over without waiting, then restores the configured wait time
                                        int waittime = RedundantOptions.WaitToFailOver;
                                        // The wait is set to zero so this write does not sleep,
                                        // and the saved value is put back right after.
                                        RedundantOptions.WaitToFailOver = 0;
                                        InitiateSwitchOver();
                                        RedundantOptions.WaitToFailOver = waittime;
                                    }
                                    else if (newhost.ToLower() == Servers.CurrentServer.Computer.BrowsePath.ToLower())
                                    {

                                    }
                                    else
                                    {
                                        write.Item.Properties.ResultID = -2136997888;
                                        write.Item.Properties.StatusCode = new StatusCode(1u);
                                    }
                                    // A Host write with a changed value is never written locally;
                                    // the Host item changes through the switch instead.
                                    continue;
                                }
                            }
                            ( write.Item as DiagnosticItem).ForceWrite(write.Value);
                        }


                    }
                }

                // Only redundant writes reach the inner server, all in one call.
                List<ItemContainer> results = CurrentServer.WriteItems(modifiedwrites);
                UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact, DateTime.Now);
                foreach (ItemContainer cont in results)
                {
                    // Each returned container must be one of those sent, since the lookup uses it
                    // as the dictionary key.
                    mods[cont].StatusCode=cont.StatusCode;
                }
                // Callers read the results from their own containers, updated above.
                return itemstowrite;
            }
        }

        /// <summary>
        /// A host counts as valid when it matches one of the collection's host names, ignoring
        /// case.
        /// </summary>
        private bool IsValidHostname(string newhost)
        {
            List<string> hosts = Servers.GetHostNames();
            foreach (string host in hosts)
            {
                if (host.ToLower() == newhost.ToLower())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Force-writes a value into one diagnostic item and publishes it. A LastContact update
        /// also publishes the LastContact_Minutes and LastContact_Seconds items. A missing item is
        /// skipped by the write but still added to the published list as null.
        /// </summary>
        private void UpdateAndSendUpdate(DiagnosticItem.DefaultDiagnosticItemTypes diagnosticitem, object value)
        {
            var result = GetDiagnosticItem(diagnosticitem);
            result?.ForceWrite(value);

            List<EItem> outgoing = new List<EItem>();
            // The list may hold null when the item does not exist.
            outgoing.Add(result);
            //Send all of the date time items.
            if (diagnosticitem == DiagnosticItem.DefaultDiagnosticItemTypes.LastContact)
            {
                // The minute and second items are published without being written here.
                outgoing.Add(GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Minutes));
                outgoing.Add(GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Seconds));

            }
            SubscriptionDataChanged(null, outgoing);
        }

        /// <summary>
        /// The error code is judged by the current inner server alone.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            return CurrentServer.CheckForDisconnection(errorcode);
        }
        /// <summary>
        /// Converts a wrapped *expert* path for itemids to the mimic dictated *expert* path
        /// </summary>
        /// <param name="innerserver"></param>
        /// <param name="innerID"></param>
        /// <returns></returns>
        internal string CreateWrappedItemPathsForTunnel(EServer innerserver, string innerID)
        {
            // Splits the id on the wrapper's separator, dropping empty parts, and keeps only the
            // first and last parts.
            List<string> parts = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Example: "a>>b>>c" with inner separator S and computer path P gives "P S a S c"
            // without spaces, dropping "b"; a single part "x" gives "PSxSx", since first and last
            // are the same part.
            string combined = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + parts.First() + innerserver.DirectoryPathSeparator + parts.Last();
            // The string form of an expanded node id in namespace index 2 is returned.
            string newgenuuid = new ExpandedNodeId(combined, 2).ToString();
            return newgenuuid;
        }

        /// <summary>
        /// Prefixes the inner id with the mimic id and the inner server's separator, for example
        /// mimic "M", separator S and id "t" give "MSt".
        /// </summary>
        internal string CreateUAMimicID(EServer innerserver, string mimicID, string innerID)
        {
            string newgenuuid = mimicID + innerserver.DirectoryPathSeparator + innerID;
            return newgenuuid;
        }
        /// <summary>
        /// Converts a wrapped *expert* path for itemids to the mimic dicated *expert* path
        /// </summary>
        /// <param name="innerserver"></param>
        /// <param name="innerID"></param>
        /// <returns></returns>
        internal string CreateWrappedBranchPathsForTunnel(EServer innerserver, string innerID)
        {

            // Like the item version, but a single part is used once: "x" gives computer path,
            // separator and "x".
            List<string> parts = innerID.Split(new string[] { DirectoryPathSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string combined = "";
            // With two or more parts only the first and last are kept, as in the item version.
            if(parts.Count()==1)
            combined = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + parts.First() ;
            else
            combined = innerserver.Computer.BrowsePath + innerserver.DirectoryPathSeparator + parts.First() + innerserver.DirectoryPathSeparator + parts.Last();
            string newgenuuid = new ExpandedNodeId(combined, 2).ToString();
            return newgenuuid;
        }
        #region IXMLSerializable

        /// <summary>
        /// Schema lookup is not supported and throws.
        /// </summary>
        public XmlSchema GetSchema() => throw new NotImplementedException();

        /// <summary>
        /// Reads the name, then each child element in turn: Server elements are deserialized by
        /// type and given a computer from their Url host, Branch elements become virtual branches,
        /// and Item elements become redundant items. Initialize runs at the end, so events, ProgID
        /// and diagnostics are set up only once all servers are loaded.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");

            // Reading stops at the first node that is not a start element.
            while (reader.Read() && reader.IsStartElement())
            {

                if (reader.LocalName == "Server")
                {
                    EServer server;
                    // The server class is chosen from the element's Type attribute before
                    // deserializing.
                    Type type = EComputer.GetServerType(reader.GetAttribute("Type"));
                    XmlSerializer test = new XmlSerializer(type);
                    server = test.Deserialize(reader) as EServer;
                    UriBuilder uri = new UriBuilder(server.Url);

                    // Each server gets a new computer named after the host of its Url.
                    server.Computer = new EComputer(null, uri.Host);
                    server.DirectoryPath.AddRange(DirectoryPath);
                    // The server's directory path is the wrapper's path followed by its own
                    // ProgID.
                    server.DirectoryPath.Add(new BrowseObject(GetType(), server.ProgID));
                    Servers.Add(server);
                }

                if (reader.Name == "Branch")
                {
                    // The branch is read from a subtree reader positioned on its element.
                    XmlReader innerreader = reader.ReadSubtree();
                    innerreader.Read();
                    VirtualBranch virtualbranch = new VirtualBranch();
                    XmlSerializer test = new XmlSerializer(typeof(RedundantBranchBETA));
                    virtualbranch = test.Deserialize(innerreader) as VirtualBranch;
                    // Deserialized branches and items are parented here and keyed by identifier,
                    // so duplicate identifiers throw on Add.
                    virtualbranch.Parent = this;

                    virtualbranch.DirectoryPath.InsertRange(0, DirectoryPath);
                    Branches.Add((virtualbranch as EBranch).GetIdentifier(),virtualbranch as EBranch);

                }
                if (reader.Name == "Item" && reader.IsStartElement())
                {
                    // Items are read as RedundantItemBETA and stored under their item identifier.
                    RedundantItemBETA temporary = new RedundantItemBETA();
                    XmlSerializer test = new XmlSerializer(typeof(RedundantItemBETA));
                    temporary = test.Deserialize(reader) as RedundantItemBETA;
                    temporary.Parent = this;

                    Items.Add((temporary as EItem).GetItemIdentifier(), temporary as EItem);
                }
            }
            // Must run after the servers are read, since it builds the Url, ProgID, unique id and
            // per-server diagnostics from them.
            Initialize();
        }





        /// <summary>
        /// Writes the Type, Name and Alias attributes, then each inner server, then every item;
        /// branches are not written here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);

            writer.WriteAttributeString("Name", UserFriendlyName);

            writer.WriteAttributeString("Alias", Alias);
            XmlSerializer internalserializer;
            foreach (EServer server in Servers)
            {
                // A server that does not implement IXmlSerializable makes the whole write throw
                // NotSupportedException.
                if (server is IXmlSerializable)
                {
                    internalserializer = new XmlSerializer(server.GetType());
                    internalserializer.Serialize(writer, server);
                }
                else
                    throw new NotSupportedException("XML Serializing is currently not supported for the server type: " + server.GetType()?.ToString());
            }
            // Each item is serialized with its own run-time type.
            foreach (var entry in Items)
            {
                XmlSerializer itemserializer = new XmlSerializer(entry.Value.GetType());
                itemserializer.Serialize(writer, entry.Value);
            }
        }
        #endregion
        /// <summary>
        /// Reads processed item history from the current server, falling back to a backup server on failure.
        /// </summary> 
        /// <param name="Items"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails details)
        {

            // Only redundant items whose current inner item is on the current server are read; the
            // rest are left out of the result.
            List<EItem> items = new List<EItem>();
            Dictionary<string, EItem> innerdiaganticitemandredundantitempairs = new Dictionary<string, EItem>();

            Dictionary<string, EItem> diaganticitemandredundantitempairs = new Dictionary<string, EItem>();
            List<EItem> backupitems = new List<EItem>();
            List<HistoricalValues> backupsamples = new List<HistoricalValues>();
            foreach (EItem item in Items)
            {
                var redundantitem = item as RedundantItemBETA;
                // One dictionary maps current inner ids to wrappers and the other maps backup
                // inner ids to wrappers, so results from either server find their wrapper;
                // duplicate ids make Add throw.
                if (redundantitem != null && redundantitem.CurrentItem.Server == CurrentServer)
                {

                    items.Add(redundantitem.CurrentItem);
                    innerdiaganticitemandredundantitempairs.Add(redundantitem.CurrentItem.GetItemIdentifier(), redundantitem);
                    backupitems.Add(redundantitem.WrappedItems.FirstOrDefault(w => w != redundantitem.CurrentItem));
                    // The backup is the first wrapped item other than the current one.
                    diaganticitemandredundantitempairs.Add(redundantitem.WrappedItems.FirstOrDefault(w => w != redundantitem.CurrentItem).GetItemIdentifier(), redundantitem);
                }
            }
            bool result = true;
            // Any exception from the current server counts as failure and leads to a switch.
            try
            {
                backupsamples = (CurrentServer as Resources.IHistorical).HistoryReadProcessed(items, details);
            }
            catch (Exception)
            {
                result = false;
            }
            List<HistoricalValues> redundanthistoricalvalues = new List<HistoricalValues>();
            if (!result)
            {
                // When the switch fails, an empty list is returned.
                if (InitiateSwitchOver())
                {
                    backupsamples = (CurrentServer as Resources.IHistorical).HistoryReadProcessed(backupitems, details);
                    foreach (var samples in backupsamples)
                    {
                        // Backup results are mapped through the backup id dictionary.
                        redundanthistoricalvalues.Add(new HistoricalValues(diaganticitemandredundantitempairs[samples.Item.GetItemIdentifier()]) { Updates = samples.Updates });
                    }
                }
            }
            else
            {
                // Primary results are mapped through the current id dictionary.
                foreach (HistoricalValues samples in backupsamples)
                {
                    redundanthistoricalvalues.Add(new HistoricalValues(innerdiaganticitemandredundantitempairs[samples.Item.GetItemIdentifier()]) { Updates = samples.Updates });
                }
            }
            return redundanthistoricalvalues;
        }

        /// <summary>
        /// Same steps as HistoryReadProcessed for raw history: read the current inner items, and on
        /// an exception switch over and read the backup items, mapping every result back to its
        /// wrapper by inner item id.
        /// </summary>
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails details)
        {
            List<EItem> items = new List<EItem>();
            Dictionary<string, EItem> diaganticitemandredundantitempairs = new Dictionary<string, EItem>();
            List<EItem> backupitems = new List<EItem>();
            Dictionary<string, EItem> innerdiaganticitemandredundantitempairs = new Dictionary<string, EItem>();
            List<HistoricalValues> backupsamples = new List<HistoricalValues>();
            foreach (EItem item in Items)
            {
                var redundantitem = item as RedundantItemBETA;
                // Only redundant items on the current server are included; each gives a current
                // and a backup entry.
                if (redundantitem != null && redundantitem.CurrentItem.Server == CurrentServer)
                {
                    items.Add(redundantitem.CurrentItem);
                    diaganticitemandredundantitempairs.Add(redundantitem.CurrentItem.GetItemIdentifier(), redundantitem);
                    backupitems.Add(redundantitem.WrappedItems.FirstOrDefault(w => w != redundantitem.CurrentItem));
                    innerdiaganticitemandredundantitempairs.Add(redundantitem.WrappedItems.FirstOrDefault(w => w != redundantitem.CurrentItem).GetItemIdentifier(), redundantitem);
                }
            }
            bool result = true;
            try
            {
                // An exception here is the only sign of failure; an empty result is returned as it
                // is.
                backupsamples = (CurrentServer as Resources.IHistorical).HistoryReadRaw(items, details);
            }
            catch (Exception)
            {
                result = false;
            }
            List<HistoricalValues> redundanthistoricalvalues = new List<HistoricalValues>();
            if (!result)
            {
                // The backup read needs a successful switch; otherwise the result is empty.
                if (InitiateSwitchOver())
                {
                    backupsamples = (CurrentServer as Resources.IHistorical).HistoryReadRaw(backupitems, details);
                    foreach (var samples in backupsamples)
                    {
                        redundanthistoricalvalues.Add(new HistoricalValues(innerdiaganticitemandredundantitempairs[samples.Item.GetItemIdentifier()]) { Updates = samples.Updates });
                    }
                }
            }
            else
            {
                foreach (HistoricalValues samples in backupsamples)
                {
                    // Primary results are mapped through the current id dictionary here.
                    redundanthistoricalvalues.Add(new HistoricalValues(diaganticitemandredundantitempairs[samples.Item.GetItemIdentifier()]) { Updates = samples.Updates });
                }
            }
            return redundanthistoricalvalues;
        }

        private bool tv(Resource i) => i.BrowsePath == Servers.CurrentServer.Computer.BrowsePath;

        /// <summary>
        /// Options for the redundant server, set at construction or through Options.
        /// </summary>
        public class RedundantServerOptions : ServerOptions
        {
            public FailOverMode FailoverMode { get; set; }
            /// <summary>
            /// Derived from the mode, not stored: false in Hot mode and true in every other mode.
            /// </summary>
            public bool ReadOnFailOver { get { return FailoverMode != FailOverMode.Hot; } }
            public bool RetryCallsOnSecondary { get; set; } = false;
            public bool PromoteToPrimary { get; set; } = true;
            /// <summary>
            /// Milliseconds that InitiateSwitchOver sleeps before switching; the constructor sets
            /// it to zero in Hot mode and WriteItems zeroes it for one Host switch.
            /// </summary>
            public int WaitToFailOver { get; set; } = 10000;

            public int DelayConnect { get; set; } = 0;
        }


    }
}
