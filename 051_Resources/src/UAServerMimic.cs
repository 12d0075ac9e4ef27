/*
 * Presents a UA server as a mimic resource by wrapping a UAServer kept in TheExpertServer: reads,
 * writes, subscriptions, history reads and property queries swap each UAItemMimic for its
 * ExpertItem and forward the call. Connecting and disconnecting are requests that carry TheMimicID
 * to methods on the expert server's _ExpertSystem node. The mimic's Connected, State,
 * CurrentAction and IsReconnecting then follow diagnostic items that are read from the expert
 * server during Connect and Disconnect and delivered afterwards by a Diagnostic subscription and
 * the expert server's property-change events. Initialize, run by the constructor or ReadXml, must
 * come first because it creates TheExpertServer. Credential files, UA client configuration, error
 * text and XML persistence fill out the class.
 */
using CommonInterfaces;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Resources.InterProcess;
using Resources.Modals;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Debugging;
using Resources.Extensions;
using System.Runtime.InteropServices;

namespace Resources
{
    /// <summary>
    /// Element content comes from ReadXml and WriteXml rather than member-wise serialization, so
    /// only the attributes and items those two methods handle survive a save and reload. XmlRoot
    /// names the element Server when the mimic is the document root.
    /// </summary>
    [Serializable]
    [XmlRoot("Server")]
    public class UAServerMimic : EServer, IXmlSerializable, IHistorical
    {
        /// <summary>
        /// Starts true and is cleared only by M_session_PublishError, and only while Connected and
        /// CheckPublishError are both true. No member of this class sets it back to true, and
        /// CommunicationOpen exposes it read-only.
        /// </summary>
        [NonSerialized]
        private bool m_communicationopen = true;

        /// <summary>
        /// Name of the running executable without folder or extension, taken once from the current
        /// process's main module when the class is first used.
        /// </summary>
        static string m_sessioname = System.IO.Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>
        /// User identity for the UA session. SetCredentials, PromptForUserIdentity (when
        /// credentials are not saved), LoadSavedCredentials and LoadConnectionInfo assign it.
        /// M_session_RenewUserIdentity hands it back on renewal, and SaveConnectionInfo reads its
        /// token.
        /// </summary>
        [NonSerialized]
        private IUserIdentity m_identity = null;

        /// <summary>
        /// UA application configuration, filled by either LoadConfigurationFile overload. When
        /// loading fails, both substitute a blank configuration with new client, validator and
        /// security sections. LoadCertificate and RemoveCertificateFromTrustList dereference it and
        /// its SecurityConfiguration, so one of those loads has to run before them.
        /// </summary>
        [NonSerialized]
        private ApplicationConfiguration m_configuration = null;

        /// <summary>
        /// Endpoint tied to saved credentials. GetSavedCredentials and GetSavedCredentialsOLD set
        /// it from the stored endpoint string, and both SaveCredentials overloads write its string
        /// form, so it must be set before saving. The ServerCredentials overload also reads its
        /// SelectedUserTokenPolicy.
        /// </summary>
        [NonSerialized]
        private ConfiguredEndpoint m_defaultendpoint = null;

        private bool m_resubscribeonconnect_savedvalue = true;

        private int m_unknownCounter = 0;

        private object m_monitorlock = new object();

        /// <summary>
        /// Endpoint cache, replaced wholesale by DiscoverEndPoints with the expert server's
        /// endpoints. ParseEndpoint triggers a silent discovery when it is null or empty, and
        /// GetEndpoints returns an empty list while it is null.
        /// </summary>
        [NonSerialized]
        private Opc.Ua.EndpointDescriptionCollection m_endpoints;

        /// <summary>
        /// Application certificate, set by LoadCertificate or through the Certificate property.
        /// </summary>
        [NonSerialized]
        private X509Certificate2 m_certificate = null;

        /// <summary>
        /// Defaults to Objects. UaBrowseType is a flags enum, so BrowseType can hold a combination
        /// such as Objects | Views, value 10.
        /// </summary>
        private UaBrowseType m_browseType = UaBrowseType.Objects;

        /// <summary>
        /// Identity of this mimic on the expert server. It becomes ProgID, forms the string NodeIds
        /// under namespace 2 used for browsing and diagnostics, and is the first argument of the
        /// ServerConnection and ServerReconnect method calls. It must be set before Initialize, and
        /// both the constructor and ReadXml set it first.
        /// </summary>
        public string TheMimicID { get; private set; } = null;
        private UAServerMimicOptions UAMimicOptions = new UAServerMimicOptions();

        public override ServerOptions Options
        {
            get => this.UAMimicOptions;
            // Anything that is not a UAServerMimicOptions, null included, is replaced with fresh
            // defaults instead of being stored. The getter therefore never yields null, and
            // Disconnect can read RestartOnDisconnect without a check.
            set => this.UAMimicOptions = value is UAServerMimicOptions ? (UAServerMimicOptions)value : new UAServerMimicOptions();
        }

        /// <summary>
        /// Mimic wrapper for the remote diagnostics branch, rebuilt by
        /// SetupInternalDiagnosticItems; CreateMimicItems adds the twelve diagnostic items to its
        /// Items collection.
        /// </summary>
        private UABranchMimic remnoteserverdiagnosticbranch = null;

        [Serializable()]
        public class UAServerMimicOptions : ServerOptions
        {
            /// <summary>
            /// Indicates if the a Restart mechanism should be used instead of a simple disconnect
            /// </summary>
            public Boolean RestartOnDisconnect { get; set; } = false;

            /// <summary>
            /// Read only when RestartOnDisconnect is true: Disconnect passes it as the first
            /// argument of the RestartService method call on the expert server.
            /// </summary>
            public bool KillProcessOnDisconnect { get; set; } = false;

        }

        /// <summary>
        /// Wrapped expert server that does the UA work; Initialize creates it with the same Parent
        /// and application description. Many overrides below forward to it without a null check, so
        /// the mimic cannot be used until Initialize has run.
        /// </summary>
        public UAServer TheExpertServer { get; set; }

        /// <summary>
        /// Maps item identifier strings to mimic items so TheExpertServer_PropertyChanged can turn
        /// an expert item update into the matching mimic; updates whose identifier is missing are
        /// dropped. SubscribeToItems, AddItemsToSubscriptionManager and ReadXml assign through the
        /// indexer, which replaces an earlier entry. SubscribeToDiagnostics uses Add, which throws
        /// on a key already present.
        /// </summary>
        private Dictionary<string, UAItemMimic> LookupTable = new Dictionary<string, UAItemMimic>();

        /// <summary>
        /// One mimic item per diagnostic type, built by SetupInternalDiagnosticItems. Connect and
        /// Disconnect read these through the expert server and replay them through
        /// UpdateAndCheckMimicDiagnosticItem to learn the current connection state.
        /// </summary>
        private Dictionary<DiagnosticItem.DefaultDiagnosticItemTypes, UAItemMimic> MimicDiagnosticItems = new Dictionary<DiagnosticItem.DefaultDiagnosticItemTypes, UAItemMimic>();

        private int ireadcounter = 0;

        /// <summary>
        /// Guards the clearing of MimicDiagnosticItems and Initialize's check that it is empty.
        /// </summary>
        private object m_diagnosticlock = new object();

        /// <summary>
        /// True while the mimic waits for the expert server itself to come back. Reconnect sets it
        /// when the expert server is down, and UpdateFromExpertStateChange sets it when Connected
        /// goes false during an expert reconnect. The next Connected update clears it and, if the
        /// mimic is still disconnected, starts the mimic's own reconnect.
        /// </summary>
        private bool expertreconnecting = false;

        /// <summary>
        /// Stops Repair from logging the same unhandled fault on every health check; a healthy
        /// result resets it.
        /// </summary>
        private bool noRepeatCheckHealth = false;

        /// <summary>
        /// Shared with the expert server rather than held here, so items queued through the mimic
        /// wait in the expert server's pending list and are started from there.
        /// </summary>
        public override EServer.PendingSubscriptionManager SubscriptionManager
        {
            get => this.TheExpertServer.SubscriptionManager;
            set => this.TheExpertServer.SubscriptionManager = value;
        }

        /// <summary>
        /// The setter skips the write while TheExpertServer is null, which covers calls made before
        /// Initialize; the getter has no such guard. The same holds for RunStartSequence,
        /// AutoMonitorServer and AutoReconnect.
        /// </summary>
        public override bool ResubscribeOnConnect
        {
            get => this.TheExpertServer.ResubscribeOnConnect;
            set
            {
                if(TheExpertServer!=null)
                    TheExpertServer.ResubscribeOnConnect = value;
            }
        }

        public override bool RunStartSequence
        {
            get => TheExpertServer.RunStartSequence;
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.RunStartSequence = value;
            }
        }

        /// <summary>
        /// Unlike its neighbours, neither accessor checks for a null TheExpertServer.
        /// </summary>
        public override bool StartSequenceInitializing
        {
            get => TheExpertServer.StartSequenceInitializing;
            set => TheExpertServer.StartSequenceInitializing = value;
        }

        public override bool AutoMonitorServer
        {
            get => this.TheExpertServer.AutoMonitorServer;
            set
            {
                if (TheExpertServer != null)
                    this.TheExpertServer.AutoMonitorServer = value;
            }
        }

        public override bool AutoReconnect
        {
            get => this.TheExpertServer.AutoReconnect;
            set
            {
                if (TheExpertServer != null)
                    this.TheExpertServer.AutoReconnect = value;
            }
        }

        /// <summary>
        /// The same dictionary object as the expert server's, so it also holds the Diagnostic
        /// subscription that SubscribeToDiagnostics registers. ClearSubscriptions,
        /// OnPropertyChanged and Repair therefore walk the expert-side subscriptions.
        /// </summary>
        public override ConcurrentDictionary<string, ISubscription> Subscriptions
        {
            get => this.TheExpertServer.Subscriptions;
        }

        /// <summary>
        /// Two paths. With the expert server already down, only local flags and state are reset and
        /// nothing is sent. Otherwise the mimic asks the expert server to drop it, by
        /// RestartService or by ServerConnection with connect false. It then reads its diagnostic
        /// items while the session is still open, replays them, disconnects TheExpertServer, and
        /// finally forces Disconnected with no action. The final assignments come last so they
        /// override whatever the replayed Connected or IsReconnecting values set.
        /// </summary>
        public override void Disconnect()
        {
            // With the expert server already gone there is nothing to ask it, so the mimic only
            // clears the reconnect flags, the expert server's included, and shows Disconnected
            // with no action.
            if(!TheExpertServer.Connected)
            {
                TheExpertServer.IsReconnecting = false;
                IsReconnecting = false;
                CurrentAction = EServer.ServerAction.None;
                State = EServer.ServerState.Disconnected;
            }

            else
            {
                // Set before the remote call so that a Connected=false diagnostic arriving
                // meanwhile is ignored by UpdateFromExpertStateChange, which reacts only while
                // CurrentAction is None.
                CurrentAction = EServer.ServerAction.Disconnecting;

                if (UAMimicOptions.RestartOnDisconnect)
                {
                    // Lightweight branch and item handles built from browse paths, so CallMethod
                    // can address the _ExpertSystem object and its RestartService method on the
                    // expert server.
                    var pbranch = UAServer.CreateReferenceDescription(2, "_System->_ExpertSystem", "_ExpertSystem");
                    UABranch expertSystemBranch = new UABranch(TheExpertServer, pbranch);
                    var pitem = UAServer.CreateReferenceDescription(3, "_System->_ExpertSystem.RestartService", "RestartService");
                    UAItem restartService = new UAItem(expertSystemBranch, pitem);

                    try
                    {
                        // The arguments KillProcessOnDisconnect and 5 are passed as given. Any
                        // exception is swallowed, and the method goes on to the diagnostic read.
                        TheExpertServer.CallMethod(expertSystemBranch, restartService, UAMimicOptions.KillProcessOnDisconnect, 5);
                    }
                    catch (Exception)
                    {
                        //exception is expected and UA Expert server has closed.

                    }
                }

                else
                {
                    //Disconnecting will cause all underlying servers that we are connecting to to disconnect if that 
                    //server has not purposefully gone offline
                    CallConnectionMethod(connect: false, reconnectonfail: false);
                }

                //update all diagnostic items so that if there are multiple mimics they are uptodate with the latest info about the 
                //root UA Expert server
                var m = MimicDiagnosticItems.Values.Cast<EItem>().ToList();
                // Runs before TheExpertServer.Disconnect because the read travels over the expert
                // session. Each value then goes through UpdateAndCheckMimicDiagnosticItem, so
                // Connected, IsReconnecting, CurrentAction and the ReconnectState event reflect
                // the expert side before the final state is forced.
                ReadItems(m);
                foreach(var item in m)
                {
                    UpdateAndCheckMimicDiagnosticItem(item);
                }

                // Disconnects the wrapped expert server only after its diagnostics have been read;
                // the mimic's own state is forced afterwards.
                TheExpertServer.Disconnect();


                State = EServer.ServerState.Disconnected;
                this.CurrentAction = ServerAction.None;
            }
        }

        public override bool StartMonitoring()
        {
            return TheExpertServer.StartMonitoring();
        }

        /// <summary>
        /// Keeps the expert server's Computer in step with the mimic's; before Initialize creates
        /// TheExpertServer, only the base value is set.
        /// </summary>
        public override EComputer Computer
        {
            get => base.Computer;
            set
            {
                base.Computer = value;
                if (TheExpertServer != null)
                    TheExpertServer.Computer = value;
            }
        }

        public ConfiguredEndpoint DefaultEndpoint
        {
            get { return m_defaultendpoint;}
            set
            {
                m_defaultendpoint = value;
            }
        }

        public X509Certificate2 Certificate
        {
            get
            {
                return m_certificate;
            }
            set
            {
                m_certificate = value;
            }
        }

        public UaBrowseType BrowseType
        {
            get
            {
                return m_browseType;
            }
            set
            {
                m_browseType = value;
            }
        }

        public IUserIdentity Identity
        {
            get
            {
                return m_identity;
            }
        }

        /// <summary>
        /// True when the per-computer, per-port credentials file exists;
        /// GetConnectionSettingsFileName needs Computer and Url to be set.
        /// </summary>
        public bool HasSavedCredentials
        {
            get
            {
                return File.Exists((GetConnectionSettingsFileName()));
            }
        }

        public bool CommunicationOpen
        {
            get
            {
                return m_communicationopen;
            }
        }

        public bool CheckPublishError
        {
            get
            {
                return TheExpertServer.CheckPublishError;
            }
            set
            {
                TheExpertServer.CheckPublishError = value;
            }
        }

        /// <summary>
        /// Leaves the mimic without TheExpertServer or diagnostics. ReadXml completes it by calling
        /// Initialize, and members that forward to TheExpertServer cannot be used before that.
        /// </summary>
        public UAServerMimic() : base((Resource)null, null) { }

        /// <summary>
        /// Rejects a null description before anything else is touched. TheMimicID is assigned
        /// before Initialize because CreateCOMServerInfo, the diagnostic branch and every
        /// diagnostic NodeId are built from it.
        /// </summary>
        public UAServerMimic(Resource parent, Opc.Ua.ApplicationDescription serverdescription, string mimicserverid) : base(parent, null)
        {

            if (serverdescription == null)
                throw new ArgumentNullException(nameof(serverdescription));

            TheMimicID = mimicserverid;

            Initialize(serverdescription);

        }

        /// <summary>
        /// Routes expert server events by PropertyName, reusing the sender as the payload: a
        /// List&lt;EItem&gt; of changed expert items for SubscriptionUpdate and Done.
        /// SubscriptionUpdate becomes one SubscriptionDataChanged call carrying mimic items, and
        /// Done is re-raised with its list mapped to mimics. ServerState, ServerConnection and
        /// ReconnectState from the expert server raise nothing, because the mimic's own state
        /// arrives through its diagnostic items.
        /// </summary>
        private void TheExpertServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SubscriptionUpdate":
                    var items = sender as List<EItem>;
                    var outgoing = new List<EItem>();
                    foreach (var item in items)
                    {
                        // Expert-side DiagnosticItems are not looked up in LookupTable.
                        // UpdateFromExpertStateChange maps them by name to the mimic's own
                        // diagnostic item of the same type, or returns null when the name is not a
                        // diagnostic type.
                        if (item is DiagnosticItem)
                        {
                            var guiitem = UpdateFromExpertStateChange(item);
                            if (guiitem != null)
                            {
                                outgoing.Add(guiitem);
                            }
                        }
                        else
                        {
                            // Ordinary value updates are dropped, not queued, while the expert
                            // server reports itself disconnected.
                            if (!TheExpertServer.Connected)
                                continue;

                            // Items never registered through SubscribeToItems,
                            // AddItemsToSubscriptionManager, ReadXml or SubscribeToDiagnostics are
                            // skipped.
                            if (!LookupTable.TryGetValue(item.GetItemIdentifier(), out var theuaitemmimic))
                                continue;

                            //STYLE-61049: Since we are currently using shared expert servers, we now have to check the 
                            //shared expert servers diagnostic items too.
                            if (item.BrowsePath.Contains($"{VirtualBranch.StandardBranchTypes._ExpertDiagnostics}".ToLower()))
                            {
                                // Only items whose browse path contains the lowercased
                                // _ExpertDiagnostics name, and that are UAItem instances, also
                                // drive the mimic's own state here. They still fall through to the
                                // quality check below and are forwarded like any other item.
                                if (item is UAItem)
                                {
                                    UpdateAndCheckMimicDiagnosticItem(item);
                                }
                            }

                            // A mimic item whose status carries the LAST_KNOWN flag bits (value
                            // 20) is forwarded only while this mimic is Connected. An item with
                            // any other status is forwarded regardless.
                            if (theuaitemmimic.Properties.StatusCode.FlagBits == (uint)Qualities.OPC_QUALITY_LAST_KNOWN)
                            {
                                if (this.Connected)
                                {
                                    outgoing.Add(theuaitemmimic);
                                }
                            }
                            else
                            {
                                outgoing.Add(theuaitemmimic);
                            }
                        }
                    }

                    // All forwarded mimic items of one batch go out in a single
                    // SubscriptionDataChanged call with a null sender; an empty batch raises
                    // nothing.
                    if (outgoing.Count > 0)
                    {
                        SubscriptionDataChanged(null, outgoing);
                    }

                    break;
                case "ServerState":
                    sender = this;
                    break;
                case "ServerConnection":
                    break;
                    // Each expert item's Tag is expected to hold its mimic, and items whose Tag is
                    // not a UAItemMimic are dropped. The mimic list then replaces the sender, and
                    // the event is re-raised through this class's OnPropertyChanged, which hands
                    // any name other than ServerState to the base.
                    case "Done":
                        var rlist = new List<EItem>();
                    foreach (var eitem  in (sender as List<EItem>))
                    {
                        var item = eitem.Tag as UAItemMimic;
                        if (item == null)
                            continue;

                        rlist.Add(item);
                    }
                    sender = rlist;
                    OnPropertyChanged(sender, e);
                    break;
                case "ReconnectState":
                    break;
            }
        }

        /// <summary>
        /// Reacts to a diagnostic update from the expert server itself and returns the mimic's
        /// diagnostic item of the same type for forwarding, or null when the name is not a
        /// diagnostic type. Only Connected, ServerAction, IsReconnecting and ReconnectingTime
        /// change anything; every other type returns its item unchanged. The mimic item's value is
        /// overwritten only for a Connected=false that was acted on and for ReconnectingTime.
        /// </summary>
        private EItem UpdateFromExpertStateChange(EItem expertdiagnosticitem)
        {
            // Matches the item's original name against the enum names, so "Connected" yields
            // DefaultDiagnosticItemTypes.Connected; Enum.TryParse also accepts numeric strings.
            if (!Enum.TryParse(expertdiagnosticitem.GetOriginalName, out DiagnosticItem.DefaultDiagnosticItemTypes diagtype))
                return null;

            
            var diagguiitem = GetDiagnosticItem(diagtype);
            bool writetodiagguiitem = false;
            switch (diagtype)
            {
                case DiagnosticItem.DefaultDiagnosticItemTypes.Connected:
                    if (expertdiagnosticitem.Properties.Value is bool newvalue)
                    {
                        // While the mimic waits on the expert server, any boolean Connected
                        // update, true or false, ends the wait. If the mimic is still not
                        // Connected, it then calls StartReconnect(0) to begin its own reconnect.
                        if (expertreconnecting)
                        {
                            if (!Connected)
                            {
                                expertreconnecting = false;
                                StartReconnect(0);
                            }
                        }
                        else
                        {
                            // Only a false value with no action in progress counts, so a drop
                            // reported while the mimic is Connecting or Disconnecting does not
                            // overwrite that state. A true value is ignored on this path.
                            if (newvalue == false && CurrentAction == ServerAction.None)
                            {
                                writetodiagguiitem = true;
                                Connected = false;
                                // If the expert server is reconnecting on its own, the mimic
                                // mirrors it and sets expertreconnecting so that the next
                                // Connected update triggers the mimic's reconnect. Otherwise the
                                // mimic just goes Disconnected.
                                if (TheExpertServer.State == ServerState.Reconnecting)
                                {
                                    expertreconnecting = true;
                                    State = ServerState.Reconnecting;
                                }

                                else
                                    State = ServerState.Disconnected;
                            }

                        }
                    }

                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.Host:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownErrorCode:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.Failover:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServer:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServerUpTime:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Minutes:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Seconds:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.DisconnectServer:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction:
                    // Parses the value's string form, so the value has to be a ServerAction name
                    // or number for Enum.Parse to succeed.
                    var action = (ServerAction)Enum.Parse(typeof(ServerAction), expertdiagnosticitem.Properties.Value.ToString());
                    switch(action)
                    {
                        case ServerAction.Connecting:
                        case ServerAction.WaitingToConnect:
                            CurrentAction = action;
                            break;
                        case ServerAction.None:
                            // None is adopted only while the expert server is disconnected, so a
                            // finished expert operation does not clear an action the mimic is
                            // still running. Connecting and WaitingToConnect are adopted
                            // unconditionally, and the other actions are ignored.
                            if (!TheExpertServer.Connected)
                                CurrentAction = action;    
                            
                            break;
                        case ServerAction.Disconnecting:
                            break;
                        case ServerAction.ReadDeviceItems:
                            break;
                        case ServerAction.Browsing:
                            break;
                        case ServerAction.ReadCacheItems:
                            break;
                        case ServerAction.WriteItems:
                            break;
                        case ServerAction.GetProperties:
                            break;
                        case ServerAction.AddingItems:
                            break;

                    }
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerState:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.NonDefault:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting:
                    // Only true is applied; a false IsReconnecting from the expert server leaves
                    // the mimic's flag as it was.
                    if(expertdiagnosticitem.Properties.Value is bool && (bool)expertdiagnosticitem.Properties.Value)
                    {
                        IsReconnecting = true;
                    }

                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectingTime:
                    writetodiagguiitem = true;
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.Generic:
                    break;
            }

            // ForceWrite puts the expert value onto the mimic's own item before that item is
            // returned for forwarding.
            if(writetodiagguiitem)
                diagguiitem.ForceWrite(expertdiagnosticitem.Properties.Value);

            return diagguiitem;
        }

        /// <summary>
        /// Applies one of the mimic's own diagnostic values, read or subscribed, to its state.
        /// Connected true on a mimic that is not reconnecting moves it to Asynchronous once, then
        /// either starts the pending subscription manager or calls ReSubscribeItems. IsReconnecting
        /// and ReconnectingTime drive State and ReconnectingIn. Returns false for an unknown name
        /// or after Connected is false, and true in every other case, including when an exception
        /// was caught and logged.
        /// </summary>
        private bool UpdateAndCheckMimicDiagnosticItem(EItem itemchanged)
        {
            if (!Enum.TryParse(itemchanged.GetOriginalName, out DiagnosticItem.DefaultDiagnosticItemTypes diagtype))
                return false;

            // Items whose UserFriendlyName starts with Last are not traced.
            System.Diagnostics.Debug.WriteLineIf(!itemchanged.UserFriendlyName.StartsWith("Last"),$"Diagnostic item for Mimic server updated: {itemchanged.BrowsePath}. Value:{itemchanged.Properties.GetValueAsString()}", "UASERVERMIMIC");

            //write the diagnostic back to the pluginserver
            var diagguiitem = GetDiagnosticItem(diagtype);
            try
            {
                switch (diagtype)
                {
                    case DiagnosticItem.DefaultDiagnosticItemTypes.Connected:
                        if (itemchanged.Properties.Value is bool value)
                        {
                            System.Diagnostics.Debug.WriteLine($"Connected update: {value}", "UpdateAndCheckMimicDiagnosticItem");
                            // Copied straight onto Connected for both values. The State change
                            // below fires only on the transition into Asynchronous, so repeated
                            // true updates do not restart subscriptions.
                            Connected = value;

                            if (this.Connected && !this.IsReconnecting)
                            {
                                System.Diagnostics.Debug.WriteLine($"Connected and not reconnecting: {value}", "UpdateAndCheckMimicDiagnosticItem");
                                if (State != ServerState.Asynchronous)
                                {
                                    System.Diagnostics.Debug.WriteLine($"state not async: {State}", "UpdateAndCheckMimicDiagnosticItem");
                                    State = EServer.ServerState.Asynchronous;
                                    // With RunStartSequence set, the expert server's
                                    // RunStartSequence is set too and the shared manager starts
                                    // the items queued while disconnected; otherwise
                                    // ReSubscribeItems is called.
                                    if (RunStartSequence)
                                    {
                                        System.Diagnostics.Debug.WriteLine($"Running start sequence: {TheExpertServer.SubscriptionManager.CurrentCount}", "UpdateAndCheckMimicDiagnosticItem");
                                        TheExpertServer.RunStartSequence = true;
                                        TheExpertServer.SubscriptionManager.Start();
                                    }
                                    else
                                        {
                                        System.Diagnostics.Debug.WriteLine($"Resusbcribeitems: {RunStartSequence}", "UpdateAndCheckMimicDiagnosticItem");
                                        ReSubscribeItems();
                                    }
                                }
                            }

                            else if(!this.Connected && this.IsReconnecting)
                            {
                                // A drop while IsReconnecting is set shows as Reconnecting; a drop
                                // without it leaves State unchanged here.
                                State = ServerState.Reconnecting;
                            }

                            // False tells the caller the mimic is now disconnected.
                            if (!Connected)
                                return false;

                        }
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.Host:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownErrorCode:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.Failover:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServer:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServerUpTime:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Minutes:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastContact_Seconds:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectServer:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ServerState:
                        if(Enum.IsDefined(typeof(ServerState),itemchanged.Properties.Value))
                        {
                        }                        
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ServerAction:
                        // Unlike UpdateFromExpertStateChange, every action value is copied here,
                        // Disconnecting and None included; Enum.Parse needs a ServerAction name or
                        // number.
                        var action = (ServerAction)Enum.Parse(typeof(ServerAction), itemchanged.Properties.Value.ToString());
                        System.Diagnostics.Debug.WriteLine($"Mimic'd server state item update for server {BrowsePath}. State:{action.ToString()}");
                        CurrentAction = action;
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections:
                        // Only a boxed int is copied; a value of any other numeric type is left
                        // out.
                        if (itemchanged.Properties.Value is int failcount)
                        {
                            diagguiitem.ForceWrite(failcount);
                        }
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.NonDefault:
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting:
                        // A direct cast: a non-bool value throws, and the catch at the end of the
                        // method logs it with nothing applied.
                        IsReconnecting = (bool)itemchanged.Properties.Value;
                        System.Diagnostics.Debug.WriteLine($"IsReconnecting update: {IsReconnecting}", "UpdateAndCheckMimicDiagnosticItem");
                        // Reconnecting while disconnected shows as Reconnecting. Any other
                        // combination ends the reconnect display. A connected mimic not yet
                        // Asynchronous becomes Asynchronous and calls ReSubscribeItems, unless
                        // RunStartSequence is set. In every such case ReconnectingIn goes to -1
                        // and ReconnectState is raised.
                        if (IsReconnecting && !Connected)
                        {
                            System.Diagnostics.Debug.WriteLine($"State is going reconnecting: {Connected}", "UpdateAndCheckMimicDiagnosticItem");
                            State = ServerState.Reconnecting;
                        }
                        else
                        {
                            if (Connected)
                            {
                                System.Diagnostics.Debug.WriteLine($"We are connected and reconnect =: {IsReconnecting}", "UpdateAndCheckMimicDiagnosticItem");
                                if (State != ServerState.Asynchronous)
                                {
                                    System.Diagnostics.Debug.WriteLine($"State is not asynch: {State}", "UpdateAndCheckMimicDiagnosticItem");
                                    State = ServerState.Asynchronous;
                                    if (RunStartSequence)
                                    {
                                    }
                                    else
                                    {
                                        ReSubscribeItems();
                                    }
                                }
                            }

                            ReconnectingIn = -1;
                            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ReconnectState"));
                        }
                        break;
                    case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectingTime:
                        // The countdown is kept only while reconnecting, and -1 marks no
                        // reconnect. The value must be a boxed int for the cast; for example, 30
                        // sets ReconnectingIn to 30, and ReconnectState is raised either way.
                        if(IsReconnecting)
                            ReconnectingIn = (int)itemchanged.Properties.Value;
                        else
                            ReconnectingIn = -1;

                        OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ReconnectState"));
                        break;
                }
            }
            catch(Exception e)
            {
                Debugging.LogTrace.WriteError($"An error occurred updating diagnostic item: {itemchanged?.UserFriendlyName}.  Exception: {e.Message}");
            }


            return true;
        }

        /// <summary>
        /// Builds the mimic from a UA application description in order: names and browse path from
        /// the first discovery URL, COM-style identity, a new TheExpertServer with its event
        /// handler, the diagnostics branch and items, and finally the Diagnostic subscription. The
        /// order matters because the diagnostic items are created against TheExpertServer, and
        /// SubscribeToDiagnostics needs them to exist. The constructor and ReadXml both call it,
        /// and each call creates a fresh TheExpertServer.
        /// </summary>
        private void Initialize(Opc.Ua.ApplicationDescription serverdescription)
        {
            // Uses the first discovery URL, lowercased, so the description needs at least one. The
            // same Url feeds the names, the credential file name and CheckException's port checks.
            Url = serverdescription.DiscoveryUrls.FirstOrDefault().ToLower();
            // Poll interval, copied onto TheExpertServer once that object exists.
            ServerSleepRate = 2000;

            var url = new UriBuilder(Url);
            BrowsePath = (new Opc.URL(Url).HostName + DirectoryPathSeparator + Url);

            if (serverdescription.ApplicationName != null)
            {
                UserFriendlyName = serverdescription.ApplicationName.Text + " (" + Url + ")";
                GuiFriendlyName = Url + " (" + serverdescription.ApplicationName.Text + ")";
            }
            else
                UserFriendlyName = Url;

            // The directory path is the computer's path plus one entry for this server keyed by
            // Url.
            if (Computer != null)
            {
                BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + Url;
                DirectoryPath.AddRange(Computer.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(this.GetType(), Url));
            }

            CreateCOMServerInfo();

            // Same Parent and description as the mimic, so both address the same UA server.
            TheExpertServer = new UAServer(Parent, serverdescription);
            TheExpertServer.ServerSleepRate = this.ServerSleepRate;
            // Removing before adding leaves exactly one subscription of this handler on the new
            // instance.
            TheExpertServer.PropertyChanged -= TheExpertServer_PropertyChanged;
            TheExpertServer.PropertyChanged += TheExpertServer_PropertyChanged;

            //inject the new diagnostic item structure
            base.CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);

            lock (m_diagnosticlock)
            {
                // Diagnostic items are built only the first time; a repeated Initialize keeps the
                // existing ones.
                if (MimicDiagnosticItems.Count == 0)
                    SetupInternalDiagnosticItems();
            }

            // Registers the Diagnostic subscription in the expert server's Subscriptions. It must
            // follow the item setup because it takes a snapshot of MimicDiagnosticItems.
            SubscribeToDiagnostics();
            
        }

        private string GetConnectionSettingsFileName()
        {
            // CodeBase is a file URI, so its path is unescaped before the folder is taken; a space
            // arrives as %20, for example.
            string path = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            string p = Uri.UnescapeDataString(uri.Path);
            p = System.IO.Path.GetDirectoryName(p);

            // The port comes from a UriBuilder on Url, and Computer must be set here.
            var subname = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();
            p = System.IO.Path.Combine(p, "UACredentials-" + subname + ".txt");

            return p;
        }

        private void CreateCOMServerInfo()
        {
            if (AppID == Guid.Empty)
                AppID = System.Guid.NewGuid();

            ProgID = TheMimicID;
            Description = TheMimicID + " via " + Url;
        }

        #region UA Specific Functions

        /// <summary>
        /// Replaces the session identity without writing anything to the credentials file.
        /// </summary>
        internal void SetCredentials(IUserIdentity identitytoken)
        {
            m_identity = identitytoken;
        }

        #endregion

        #region IHistorical

        public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Ua.HistoryReadDetails details, CommonInterfaces.Modals.CustomProgressBar pBar)
        {
            LogTrace.WriteMethodLog(true, "HistoryReadRaw(List<EItem> _items)", _itemstoSearch);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Method to perform historical read
        /// </summary>
        public List<HistoricalValues> HistoryRead(List<EItem> _itemstoSearch, Opc.Ua.HistoryReadDetails details)
        {
            // Every item must be a UAItemMimic. The expert server's result is returned as is,
            // without the re-wrapping with the caller's items that HistoryReadRaw and
            // HistoryReadProcessed apply.
            if (_itemstoSearch.Count == 0)
                return new List<HistoricalValues>();

            var itemstoread = new List<EItem>();
            foreach(var item in _itemstoSearch)
            {
                itemstoread.Add((item as UAItemMimic).ExpertItem);
            }

            return TheExpertServer.HistoryRead(itemstoread, details);
        }

        #endregion

        #region private functions
        /// <summary>
        /// Validation handler that refuses the certificate in question and logs the validator's
        /// status code and additional information.
        /// </summary>
        private void CertificateValidator_CertificateValidation(Opc.Ua.CertificateValidator sender, Opc.Ua.CertificateValidationEventArgs e)
        {
            e.Accept = false;

            LogTrace.WriteError($"An error occurred validating the certificate for the {this.UserFriendlyName} server. The error was: ");
            LogTrace.WriteError($"StatusCode: " + e.Error.StatusCode.ToString());
            LogTrace.WriteError($"AdditionalInfo: " + e.Error.AdditionalInfo);
        }

        /// <summary>
        /// When the configuration names no application certificate, a server-type
        /// ApplicationInstance loads its configuration from GetConfigurationFileLocation and checks
        /// its instance certificate with silent false and 2048. Its URI, name, product URI and
        /// certificate are then copied into m_configuration, which is set to a client
        /// configuration. Otherwise the configured certificate is looked up. Both lookups block on
        /// Result, and m_configuration must already be loaded.
        /// </summary>
        private X509Certificate2 LoadCertificate()
        {
            if (m_configuration.SecurityConfiguration.ApplicationCertificate == null)
            {
                //create default application instance
                ApplicationInstance application = new ApplicationInstance();
                application.ConfigSectionName = "OPCExpert.UA.PluginServer";
                application.ApplicationType = ApplicationType.Server;

                //load the default configuration for this mimic
                var filename = GetConfigurationFileLocation();
                var mimicservers = application.LoadApplicationConfiguration(filename, false).Result;

                //check app certificate
                application.CheckApplicationInstanceCertificate(false, 2048);
                //get loaded app certificate
                m_certificate = mimicservers.SecurityConfiguration.ApplicationCertificate.Find(true).Result;

                //update configuration
                m_configuration.ApplicationUri = mimicservers.ApplicationUri;
                m_configuration.ApplicationName = mimicservers.ApplicationName;
                // The server application's identity is borrowed, but m_configuration stays a
                // client configuration.
                m_configuration.ApplicationType = ApplicationType.Client;
                m_configuration.ProductUri = mimicservers.ProductUri;
                m_configuration.SecurityConfiguration.ApplicationCertificate = new CertificateIdentifier(m_certificate);
                
            }
            else
            {
                m_certificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find(true).Result;
            }
            return m_certificate;
        }

        /// <summary>
        /// Returns the first command-line argument, which is the program's own path; both
        /// configuration loads pass it as the file to load.
        /// </summary>
        private string GetConfigurationFileLocation()
        {
            string dir = System.Environment.GetCommandLineArgs()[0];
            return dir;
        }

        /// <summary>
        /// Turns a saved endpoint string back into a ConfiguredEndpoint. It compares the string
        /// with the string form of a ConfiguredEndpoint built from each cached description, which
        /// is the same form SaveCredentials writes. An empty cache first triggers
        /// DiscoverEndPoints(false).
        /// </summary>
        private ConfiguredEndpoint ParseEndpoint(string endpoint)
        {
            if (m_endpoints == null || m_endpoints.Count == 0)
                DiscoverEndPoints(false);

            var endpointdescription = m_endpoints.FirstOrDefault(e => new ConfiguredEndpoint(null, e).ToString() == endpoint);
            var configuredendpoint = new ConfiguredEndpoint(null, endpointdescription);
                        
            return configuredendpoint;
        }

        /// <summary>
        /// Final step of Connect on both paths. A connected mimic goes Asynchronous; otherwise
        /// State becomes Fail. BState and CurrentAction are reset either way.
        /// </summary>
        private void DoneConnect()
        {
            LogTrace.WriteInfo("17042510 - Entering done connect for: " + this.UserFriendlyName);
            this.CurrentAction = EServer.ServerAction.None;
            if (this.Connected)
            {
                BState = BaseState.None;

                State = ServerState.Asynchronous;

                // The start sequence runs only when items are queued and the manager is idle, so a
                // connect that already started it does not start it twice.
                if (this.TheExpertServer.SubscriptionManager.CurrentCount > 0 && !this.TheExpertServer.SubscriptionManager.Active)
                    this.InitiateStartSequence();
            }
            else
            {
                BState = BaseState.None;
                State = ServerState.Fail;
            }
        }

        private void RefreshCache()
        {

        }

        /// <summary>
        /// Both overloads copy the template's name, enabled flag and update rate into the public
        /// AddSubscription(string, bool, ref int, ref bool).
        /// </summary>
        private ISubscription AddSubscription(ISubscription subscription)
        {
            var updaterate = subscription.UpdateRate;
            var exists = false;
            return AddSubscription(subscription.Name, subscription.Enabled, ref updaterate, ref exists);
        }

        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            var updaterate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
        }

        #endregion

        /// <summary>
        /// Reports whether an error code means the connection is gone. The three named UA status
        /// codes and one further numeric code return true, and every other code returns false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            bool retval = false;
            switch (errorcode)
            {
                case StatusCodes.BadServerNotConnected:
                case 2148734498:
                case StatusCodes.BadNotConnected:
                case StatusCodes.BadConnectionClosed:
                    retval = true;
                    break;
                default:
                    break;
            }

            return retval;

        }

        /// <summary>
        /// BState shows Waiting while the expert server runs discovery. The endpoint cache is then
        /// replaced with whatever the expert server holds, whether or not discovery returned true,
        /// and that return value is passed back.
        /// </summary>
        public bool DiscoverEndPoints(bool silent)
        {
            BState = BaseState.Waiting;
            bool retval = TheExpertServer.DiscoverEndPoints(silent);
            // A new collection is built from GetEndpoints on each call and replaces the previous
            // cache.
            m_endpoints = new Opc.Ua.EndpointDescriptionCollection(TheExpertServer.GetEndpoints());
            BState = BaseState.None;
            return retval;
        }

        private void CheckForValidEndpointUrls(Opc.Ua.EndpointDescriptionCollection m_endpoints)
        {
            Uri url = new Uri(Url);
            bool confirmedprovokecomputernametoserver = false;
            foreach (Opc.Ua.EndpointDescription endpoint in m_endpoints)
            {
                //EXPERT-541: This is a problematic situation when the Lds and the server are running on different computers.
                Uri epurl = new Uri(endpoint.EndpointUrl);
                if (epurl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                {
                    LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + epurl.Host + " instead of: " + Computer.BrowsePath);
                    // The long explanatory warning is queued at most once per call, however many
                    // endpoints are rewritten; each rewrite still logs its own short warning.
                    if (!confirmedprovokecomputernametoserver)
                    {
                        var m = string.Format("OPC Expert encountered a problem with the endpoint url returned from the \"{0}\" server." + Environment.NewLine
                            + "The computer name in the url returned from the UA server running on the \"{1}\" computer does not match the computer name in OPC Expert." + Environment.NewLine + Environment.NewLine
                            + "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine
                            + "Computer name from the UA discovery server: " + epurl.Host + Environment.NewLine + Environment.NewLine
                            + "OPC Expert will automatically update the discovery url with \"{1}\"", this.UserFriendlyName, Computer.BrowsePath);

                        var e = new ResourceInfo(this.UserFriendlyName, Computer.BrowsePath);
                        e.Source = this.GetType().Name;
                        e.MessageLevel = Resources.ResourceInfo.Level.Warning;
                        e.Description = m;
                        Debugging.LogTrace.WriteWarning(m);
                        //set the name in the URL to the computer, and NOT the browsepath which could include the domain
                        this.ResourceInfo.Enqueue(e);
                        confirmedprovokecomputernametoserver = true;
                    }
                    UriBuilder ub = new UriBuilder(Url);
                    ub.Host = ub.Host.ToUpper();
                    var originalurl = new UriBuilder(ub.Scheme, Computer.BrowsePath, ub.Port, ub.Path);

                    endpoint.EndpointUrl = new UriBuilder(epurl.Scheme, Computer.BrowsePath, epurl.Port, epurl.LocalPath).Uri.AbsoluteUri;
                }
                // Iterates a copy so that the list can be written by index; IndexOf finds the
                // first entry equal to the current string.
                foreach (string discurl in endpoint.Server.DiscoveryUrls.ToList())
                {
                    Uri durl = new Uri(discurl);
                    if (durl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
                    {
                        endpoint.Server.DiscoveryUrls[endpoint.Server.DiscoveryUrls.IndexOf(discurl)] = new UriBuilder(durl.Scheme, Computer.BrowsePath, durl.Port, durl.LocalPath).Uri.AbsoluteUri.ToUpper();
                    }
                }
            }
        }

        /// <summary>
        /// Single-endpoint form of CheckForValidEndpointUrls: the same host comparison and rewrite
        /// for the endpoint URL, with discovery URLs untouched. The object is changed in place and
        /// returned. Its flag is local, so each call that rewrites queues its own warning.
        /// </summary>
        private Opc.Ua.EndpointDescription CheckForValidEndpointUrl(Opc.Ua.EndpointDescription endpoint)
        {
            Uri url = new Uri(Url);
            bool confirmedprovokecomputernametoserver = false;
            //EXPERT-541: This is a problematic situation when the Lds and the server are running on different computers.
            Uri epurl = new Uri(endpoint.EndpointUrl);
            if (epurl.Host.ToLower() != url.Host.ToLower() && !Computer.IsLocal)
            {
                LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + epurl.Host + " instead of: " + Computer.BrowsePath);
                if (!confirmedprovokecomputernametoserver)
                {
                    var m = string.Format("OPC Expert encountered a problem with the endpoint url returned from the \"{0}\" server." + Environment.NewLine
                        + "The computer name in the url returned from the UA server running on the \"{1}\" computer does not match the computer name in OPC Expert." + Environment.NewLine + Environment.NewLine
                        + "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine
                        + "Computer name from the UA discovery server: " + epurl.Host + Environment.NewLine + Environment.NewLine
                        + "OPC Expert will automatically update the discovery url with \"{1}\"", this.UserFriendlyName, Computer.BrowsePath);

                    var e = new ResourceInfo(this.UserFriendlyName, Computer.BrowsePath);
                    e.Source = this.GetType().Name;
                    e.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    e.Description = m;
                    Debugging.LogTrace.WriteWarning(m);
                    //set the name in the URL to the computer, and NOT the browsepath which could include the domain
                    this.ResourceInfo.Enqueue(e);
                    confirmedprovokecomputernametoserver = true;
                }
                endpoint.EndpointUrl = new UriBuilder(epurl.Scheme, Computer.BrowsePath, epurl.Port, epurl.LocalPath).Uri.AbsoluteUri;
            }
            return endpoint;
        }

        /// <summary>
        /// An empty list returns true without a call. Otherwise every item must be a UAItemMimic;
        /// the expert server fetches properties for the expert items, and its success flag is
        /// returned.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            bool bGood = true;
            if (Items.Count == 0)
                return bGood;

            var itemstorefresh = new List<EItem>();
            foreach (var item in Items)
            {
                itemstorefresh.Add((item as UAItemMimic).ExpertItem);
            }

            bGood = TheExpertServer.GetItemProperties(itemstorefresh, getvalues: getvalues);
            return bGood;
        }

        /// <summary>
        /// Builds an opc.tcp discovery URL from the computer name, or localhost when that is null
        /// or empty, with port 57888 and a fixed path. ToLower applies only to the path literal, so
        /// the computer name keeps its case; for example, "PC1" stays "PC1" in the result.
        /// </summary>
        public static string CreateExpertUADiscoveryUrl(string computer)
        {
            string m_servername = String.IsNullOrEmpty(computer) ? "localhost" : computer;
            string hostname = "opc.tcp://" + m_servername + ":57888" + "/OpcExpert".ToLower();
            return hostname;
        }

        
        /// <summary>
        /// Diagnostic items are marked Asynchronous, given the rate and a zero ResultID locally,
        /// and never reach the manager. Every other item must be a UAItemMimic. Its expert item is
        /// re-parented to TheExpertServer, registered in LookupTable and queued under the given
        /// subscription name.
        /// </summary>
        public override void AddItemsToSubscriptionManager(string name, int updaterate, List<EItem> items)
        {
            List<EItem> theitems = new List<EItem>();
            foreach(var item in items)
            {
                if(item is DiagnosticItem)
                {
                    item.State = EItem.ItemState.Asynchronous;
                    item.Properties.UpdateRate = updaterate;
                    item.Properties.ResultID = 0;

                }
                else
                {
                    ((item as UAItemMimic).ExpertItem).Server = TheExpertServer;
                    ((item as UAItemMimic).ExpertItem).Parent = TheExpertServer;

                    // Keyed by the expert item's identifier, which is the key
                    // TheExpertServer_PropertyChanged looks up for incoming updates; re-adding an
                    // item replaces its entry.
                    LookupTable[(item as UAItemMimic).ExpertItem.GetItemIdentifier()] = (item as UAItemMimic);
                    theitems.Add((item as UAItemMimic).ExpertItem);
                }
            }
            // Only non-diagnostic expert items are queued, under the given name and rate.
            SubscriptionManager.AddItems(name, updaterate, theitems);
        }

        /// <summary>
        /// Subscriptions cannot be created by name on the mimic: the call is logged and always
        /// throws, and SubscribeToItems is the route instead.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            LogTrace.WriteMethodLog(true, "AddSubscription: " + sName + " enabled= " + active.ToString() + " Updaterate= " + iUpdateRate.ToString());
            throw new NotImplementedException("AddSubscription not implimented.  Use SubscribeToItems");
        }

        /// <summary>
        /// Log-only handler for subscription state changes; Innersubscription_PublishStatusChanged
        /// below does the same for publish status, and neither alters any state.
        /// </summary>
        private void Innersubscription_StateChanged(Opc.Ua.Client.Subscription subscription, SubscriptionStateChangedEventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionNS.StateChanged: " + e.Status.ToString() + Environment.NewLine
                + "PublishingInterval:" + subscription.PublishingInterval.ToString() + Environment.NewLine
                + "PublishingStopped: " + subscription.PublishingStopped.ToString() + Environment.NewLine
                + "CurrentKeepAliveCount: " + subscription.CurrentKeepAliveCount.ToString() + Environment.NewLine
                + "CurrentLifetimeCount: " + subscription.CurrentLifetimeCount.ToString() + Environment.NewLine);
        }

        private void Innersubscription_PublishStatusChanged(object sender, EventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionNS.PublishStatusChanged: " + e?.ToString() + Environment.NewLine
                + "PublishingInterval:" + (sender as Opc.Ua.Client.Subscription).PublishingInterval.ToString() + Environment.NewLine
                + "PublishingStopped: " + (sender as Opc.Ua.Client.Subscription).PublishingStopped.ToString() + Environment.NewLine
                + "CurrentKeepAliveCount: " + (sender as Opc.Ua.Client.Subscription).CurrentKeepAliveCount.ToString() + Environment.NewLine
                + "CurrentLifetimeCount: " + (sender as Opc.Ua.Client.Subscription).CurrentLifetimeCount.ToString() + Environment.NewLine);
        }

        /// <summary>
        /// Read Item.
        /// </summary>
        /// <returns>List - Item Properties</returns>
        /// <param name="items">Items.</param>
        public override List<ItemContainer> ReadItems(List<EItem> items)
        {
            // A container is made for every item before the empty check, so an empty list returns
            // an empty list without a call. An item listed twice makes Dictionary.Add throw.
            var retDic = new Dictionary<EItem, ItemContainer>();
            foreach (var item in items)
            {
                retDic.Add(item, new ItemContainer(item));
            }

            if (items.Count == 0)
                return retDic.Values.ToList();

            var itemstoread = new List<EItem>();
            foreach(var item in items)
            {
                itemstoread.Add((item as UAItemMimic).ExpertItem);
            }

            var returnvals = TheExpertServer.ReadItems(itemstoread);

            // Results are matched by index, so the expert server must return one container per
            // item in the same order. Each mimic receives its expert item's properties, and its
            // container receives the returned status code.
            for (int i = 0; i < itemstoread.Count; i++)
            {
                items[i].SetProperties(itemstoread[i].Properties);
                retDic[items[i]].StatusCode = returnvals[i].StatusCode;
            }
            
            return retDic.Values.ToList();
        }


        /// <summary>
        /// Writes the Item.
        /// </summary>
        /// <returns>List - Item Properties</returns>
        /// <param name="itemstowrite">List - Item.</param>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            //add the updates to the mimic item.
            var itemstoupdate = new List<EItem>();

            // An empty request returns at once. While disconnected, every container is marked
            // BadServerNotConnected and returned without contacting the expert server.
            if (itemstowrite.Count == 0)
                return itemstowrite;

            if(!Connected)
            {
                foreach(var container in itemstowrite)
                {
                    container.StatusCode = StatusCodes.BadServerNotConnected;
                }

                return itemstowrite;
            }

            var theitemstowrite = new List<ItemContainer>();
            
            foreach (var container in itemstowrite)
            {
                // Each container is copied with the expert item in place of the mimic and the same
                // value, status and timestamps, so the caller's containers are not handed to the
                // expert server.
                var newcontainer = new ItemContainer((container.Item as UAItemMimic).ExpertItem, container.Value,container.StatusCode, container.SourceTimeStamp, container.ServerTimeStamp);
                theitemstowrite.Add(newcontainer);
                itemstoupdate.Add(container.Item);
            }

            var retcontainers = TheExpertServer.WriteItems(theitemstowrite);

            //just return the container
            for (int i = 0; i < retcontainers.Count; i++)
            {
                // Only ResultID is carried back, by index, from each expert item to its mimic; the
                // caller's containers are returned, not the expert server's.
                itemstowrite[i].Item.Properties.ResultID = theitemstowrite[i].Item.Properties.ResultID;
            }


            return itemstowrite;
        }

        /// <summary>
        /// Diagnostic items are only marked Asynchronous locally. Other items must be UAItemMimic;
        /// their expert items are re-parented and registered in LookupTable. While disconnected
        /// with RunStartSequence set, they are queued in the shared manager and true is returned.
        /// Otherwise the expert server subscribes them at once and may adjust updaterate through
        /// the ref parameter.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> items, ref int updaterate)
        {
            if(items.Count == 0)
                return true;

            var itemstosubscribeto = new List<EItem>();
            foreach (var item in items)
            {
                if (item is DiagnosticItem)
                {
                    item.State = EItem.ItemState.Asynchronous;
                    item.Properties.UpdateRate = updaterate;
                    item.Properties.ResultID = 0;
                }
                else
                {
                    ((item as UAItemMimic).ExpertItem).Server = TheExpertServer;
                    ((item as UAItemMimic).ExpertItem).Parent = TheExpertServer;

                    LookupTable[(item as UAItemMimic).ExpertItem.GetItemIdentifier()] = (item as UAItemMimic);

                    itemstosubscribeto.Add((item as UAItemMimic).ExpertItem);
                }
            }

            bool success = true;
            // Queued items start once Connected turns true with RunStartSequence set, through
            // UpdateAndCheckMimicDiagnosticItem or DoneConnect.
            if (!Connected && RunStartSequence)
                SubscriptionManager.AddItems(updaterate, itemstosubscribeto);
            else
                success = TheExpertServer.SubscribeToItems(itemstosubscribeto, ref updaterate);

            return success;
        }

        /// <summary>
        /// The expert server unsubscribes the expert items first, then the base class handles the
        /// mimic items; every item must be a UAItemMimic.
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> items, bool bDeleteSubscription)
        {
            var itemstounsubscribeto = new List<EItem>();
            foreach (var item in items)
            {
                itemstounsubscribeto.Add((item as UAItemMimic).ExpertItem);
            }

            TheExpertServer.UnSubscribeToItems(itemstounsubscribeto, bDeleteSubscription);
            base.UnSubscribeToItems(items, bDeleteSubscription);
        }

        /// <summary>
        /// A stop request performs a full Disconnect, including the remote call when the expert
        /// server is connected; the parameters are ignored.
        /// </summary>
        public override bool StopReconnect(params object[] parameters)
        {
            Disconnect();
            return true;
        }

        /// <summary>
        /// Always reports success after the expert server stops monitoring.
        /// </summary>
        public override bool StopMonitoring()
        {
            TheExpertServer.StopMonitoring();
            IsMonitoring = false;

            return true;
        }


        /// <summary>
        /// Publish errors count only while connected and with CheckPublishError on; they are then
        /// logged and CommunicationOpen turns false.
        /// </summary>
        private void M_session_PublishError(ISession session, PublishErrorEventArgs e)
        {
            if (Connected && CheckPublishError)
            {
                Debugging.LogTrace.WriteError("An error occurred sending a publishing request: " + e?.Status?.ToLongString());
                Debugging.LogTrace.WriteError("Inner result: " + e?.Status?.InnerResult?.ToLongString());
                Debugging.LogTrace.WriteError("Ceasing all operations until the cause has been determined via the keepalive.");
                m_communicationopen = false;
            }

        }

        /// <summary>
        /// Builds a user-facing description of a connection error and queues it, if not already
        /// queued, as an error ResourceInfo. The code is an ExpertException's server code, or else
        /// comes from the innermost exception: the status code of a ServiceResultException, or the
        /// HRESULT otherwise. Unknown codes are delegated to the base class and are not queued
        /// here.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo r = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            r.Source = this.GetType().Name;
            r.MessageLevel = Resources.ResourceInfo.Level.Error;
            Debugging.LogTrace.WriteError("Caught exception, and currently in UASserver CheckException method. Server: " + UserFriendlyName
                + ". Computer: " + Computer.UserFriendlyName + ". Exception : " + Environment.NewLine + Environment.NewLine + e.Message + Environment.StackTrace);
            if (e == null)
                return "";

            // Walks to the deepest InnerException; for an exception with no inner one, this is e
            // itself.
            Exception innermosterror = e;
            while (innermosterror.InnerException != null)
            {
                innermosterror = innermosterror.InnerException;
            }

            // An ExpertException supplies its ServerCode directly. Anything else uses the
            // innermost error: a ServiceResultException's status code, or else its HRESULT. The
            // cast to uint lets negative HRESULTs match the large unsigned case labels; for
            // example, -2146233088 becomes 2148734208.
            if (e is ExpertException)
                r.ErrorCode = (uint)(e as ExpertException).ServerCode;
            else
                //UA returns neative HResult errors when the same HResult is positive originating on the client side?
                r.ErrorCode = (uint)(innermosterror is ServiceResultException ? (int)(innermosterror as ServiceResultException).Result.StatusCode.Code : Marshal.GetHRForException(innermosterror));
                       
            switch (r.ErrorCode)
            {
                case 2264924176:
                    r.Description = "Problem: OPC Expert stopped recieving keep alive updates from the OPC UA server called \"" + UserFriendlyName + "\"";

                    // This branch reads InnerHResult and so relies on e being an ExpertException.
                    // One inner code gets explanatory text, and any other is appended as its UA
                    // status code.
                    switch(((ExpertException)e).InnerHResult)
                    {
                        case StatusCodes.BadNoCommunication:                            
                            r.Description += string.Format(Environment.NewLine + "Cause: This could be happening because: ");
                            r.Description += string.Format(Environment.NewLine + $"- The server has been shutdown. (it may have crashed or been manually shutdown)");
                            r.Description += string.Format(Environment.NewLine + $"- There is a network issue between the server and client.");
                            r.Description += string.Format(Environment.NewLine + $"Suggested action: Restart this OPC UA server and try the connection again.");                            
                            break;
                        default:
                            var sc2 = new Opc.Ua.StatusCode((uint)((ExpertException)e).InnerHResult);
                            r.Description += string.Format(Environment.NewLine + "The status code encountered: " + sc2.ToString());
                            break;
                    }                    

                    break;
                //Could not connect on port
                case 2156003328:
                    r.Description = "OPC Expert could not connect to " + UserFriendlyName + " on computer \"" + Computer.BrowsePath + "\"";
                    r.Description += string.Format(Environment.NewLine + $"Cause: No application is listening on the specified port.  Note: OPC Expert was able reach {Computer.BrowsePath} on the network (i.e. the computer is active).");
                    r.Description += string.Format(Environment.NewLine + $"Suggested actions:");
                    r.Description += string.Format(Environment.NewLine + $"\tEnsure {UserFriendlyName} is running on the computer called " + Computer.UserFriendlyName);
                    r.Description += string.Format(Environment.NewLine + $"\tEnsure the Server URL contains the correct:");
                    r.Description += string.Format(Environment.NewLine + $"\t\t- Port number");
                    r.Description += string.Format(Environment.NewLine + $"\t\t- Computer name");
                    r.Description += string.Format(Environment.NewLine + $"\t\t- Endpoint path");
                    break;
                
                // Codes 0 to 7 map to UA ServerState names; for example, code 4 gives Shutdown.
                case 0:
                    //ok
                    r.Description = Opc.Ua.ServerState.Running.ToString();
                    break;

                case 1:
                    r.Description = Opc.Ua.ServerState.Failed.ToString();
                    break;

                case 2:
                    r.Description = Opc.Ua.ServerState.NoConfiguration.ToString();
                    break;

                case 3:
                    r.Description = Opc.Ua.ServerState.Suspended.ToString();
                    break;

                case 4:
                    r.Description = Opc.Ua.ServerState.Shutdown.ToString();
                    break;

                case 5:
                    r.Description = Opc.Ua.ServerState.Test.ToString();
                    break;

                case 6:
                    r.Description = Opc.Ua.ServerState.CommunicationFault.ToString();
                    break;

                case 7:
                    r.Description = Opc.Ua.ServerState.Unknown.ToString();
                    break;
                    
                case 2148734209:
                    r.Description = "Problem: OPC Expert could not connect to the OPC UA server called \"" + UserFriendlyName + "\"";
                    r.Description += Environment.NewLine;
                    r.Description += string.Format($"Cause: The OPC server endpoint (i.e. connection) is no longer valid.  This is probably because the OPC server is no longer running (it may have crashed or been manually shutdown).");
                    r.Description += Environment.NewLine;
                    r.Description += string.Format($"Suggested action: Restart this OPC server and try the connection again.");
                    break;
                case 2148734208:
                    //We get the 0x80131500 error when there is an internal error in the lowest level transport layer.
                    r.Description = "Problem: OPC Expert could not connect to " + Description + " on " + Computer.UserFriendlyName + " due to error 0x80131500. " + Environment.NewLine+Environment.NewLine;
                    
                    // A local computer gets its text without a network test. Otherwise the port is
                    // probed, and retval picks the text: 0 the non-UA-responder text, 1 the
                    // server-not-running text, and 2 the firewall or computer-name texts.
                    bool success = false;
                    int retval = 0;
                    var originalurl = new Uri(Url);
                    
                    if(Computer.IsLocal)
                    {
                        r.Description += string.Format($"Cause: OPC Expert was unable to find server {Description} on localhost. (UA server is not running on port {originalurl.Port})");
                        r.Description += Environment.NewLine;
                        r.Description += string.Format($"Suggested action: Start OPC UA server on {Computer.UserFriendlyName} and ensure it is using port {originalurl.Port}");
                        break;
                    }

                    try
                    {
                        string m = "";
                        // The port is probed with the argument 10000. A successful probe gives 0
                        // and a failed one gives 2, overriding MonitorPortResult. A
                        // SocketException gives 1 for ConnectionRefused and 2 otherwise, and any
                        // other exception leaves retval at 0.
                        Computer.CheckPort(originalurl.Port, 10000, ref m, out success);
                        retval = Computer.MonitorPortResult;
                        if (success)
                            retval = 0;
                        else
                            retval = 2;
                    }
                    catch(Exception lee)
                    {
                        if(lee is System.Net.Sockets.SocketException)
                        {
                            if ((lee as System.Net.Sockets.SocketException).ErrorCode == (int)System.Net.Sockets.SocketError.ConnectionRefused)
                                retval = 1;
                            else
                                //Connection timed out etc
                                retval = 2;
                        }
                    }

                    if(retval==0)
                    {
                        r.Description += string.Format($"Cause: OPC Expert was able to connect to {Computer.UserFriendlyName} on port {originalurl.Port} but the responding application is not OPC UA compliant.");
                        r.Description += Environment.NewLine;
                        r.Description += string.Format($"Suggested action: Ensure to provide OPC Expert with the correct URL and port");
                    }
                    else if (retval==1)
                    {

                        r.Description += string.Format($"Cause: OPC UA server is not running on {Computer.UserFriendlyName} (OPC Expert was able to reach {Computer.UserFriendlyName} on port {originalurl.Port})");
                        r.Description += Environment.NewLine;
                        r.Description += string.Format($"Suggested action: Start OPC UA server on {Computer.UserFriendlyName} and ensure it is using port {originalurl.Port}");

                    }
                    else
                    {
                        // A server found through a local discovery host shows the machine answers,
                        // so the firewall text is given without pinging.
                        if(DiscoverySource==ServerDiscoveryType.LocalDiscoveryHost)
                        {
                            r.Description += string.Format($"Cause: A firewall is active on {Computer.UserFriendlyName} (since OPC UA LDS responded)");
                            r.Description += Environment.NewLine;
                            r.Description += string.Format($"Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            break;
                        }

                        try
                        {
                            string resultdesc = "";
                            // Pings BrowsePath: success leads to the firewall text, while failure
                            // or an exception leads to the wrong-name-or-firewall text.
                            var pingreply = EComputer.Ping(BrowsePath, ref resultdesc);
                            if (pingreply.Status == System.Net.NetworkInformation.IPStatus.Success)
                            {
                                r.Description += string.Format($"Cause: A firewall is active on {Computer.UserFriendlyName} (Ping succeeded)");
                                r.Description += Environment.NewLine;
                                r.Description += string.Format($"Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            }
                            else
                            {
                                r.Description += string.Format($"Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {Computer.UserFriendlyName}." +
                                    $"In both cases, OPC Expert is unable to get network access to {Computer.UserFriendlyName}.");
                                r.Description += Environment.NewLine;
                                r.Description += string.Format($"Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            }
                        }
                        catch(Exception lee)
                        {
                            r.Description += string.Format($"Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {Computer.UserFriendlyName}. In both cases, OPC Expert is unable to get network access to {Computer.UserFriendlyName}.");
                            r.Description += Environment.NewLine;
                            r.Description += string.Format($"Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                        }

                    }
                    break;
                case 2148734217:
                    r.Description = "A time out occurred trying to connect to the " + UserFriendlyName + " server." + Environment.NewLine;
                    r.Description += string.Format(Environment.NewLine + $"Cause: This is likely due to the following:");
                    r.Description += string.Format(Environment.NewLine + $"\t- There is an application listening on the port number specified, but it is not an OPC Server" );
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Make sure the Server URL contains the correct:");
                    r.Description += string.Format(Environment.NewLine + $"\t- port number.");
                    r.Description += string.Format(Environment.NewLine + $"\t- Computer name.");
                    r.Description += string.Format(Environment.NewLine + $"\t- And Endpoint path.");
                    break;
                case 2264924169://CommonInterfaces.Support.COMError.CONNECT_E_IPERSIST_LOST :
                    r.Description = string.Format("Lost connection with an underlying server that the " + UserFriendlyName + " server on " + Computer.UserFriendlyName + " is connect too unexpectedly.");
                    r.Description += string.Format(Environment.NewLine + $"Cause: This is likely due to any of the following:");
                    r.Description += string.Format(Environment.NewLine + $"\t- The OPC COM server was suddenly terminated (maybe through Windows Task Manager), or");
                    r.Description += string.Format(Environment.NewLine + $"\t- The underlying COM server for the " + UserFriendlyName + " server unexpectedly crashed");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: OPC Expert will automatically attempt an OPC server reconnection.");
                    break;

                case 2147500037:
                    // An innermost SocketException gets the computer's own CheckException text.
                    if (innermosterror is System.Net.Sockets.SocketException)
                        r.Description = Computer.CheckException(innermosterror as System.Net.Sockets.SocketException, false);
                    break;
                case 2264924174:
                    r.Description = "Problem: OPC Expert could not find its own OPC UA certificate in the Windows certificate store";
                    r.Description += string.Format(Environment.NewLine + $"Cause: OPC Expert’s OPC UA certificate was either not installed or deleted.  This certificate should be located in the Windows certificate store in the following folder: (Certificates -> UA Applications -> Certificates).");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Do the following in OPC Expert");
                    r.Description += string.Format(Environment.NewLine + $"- In OPC Expert’s main menu, select (Tools -> Options)");
                    r.Description += string.Format(Environment.NewLine + $"- Refer to the “General” tab");
                    r.Description += string.Format(Environment.NewLine + $"- Check the \"Install OPC UA certificate\" checkbox");
                    r.Description += string.Format(Environment.NewLine + $"- Click the OK button");
                    break;

                //message too large
                case 2148007936:
                    r.Description = "Problem: An error occurred returning date from the " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: This occurs when the UA Server has reached the message size limit and cannot send the message.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested actions: Increase the TransportQuotas of the UA server on the " + Computer.BrowsePath + " computer.");
                    r.Description += string.Format(Environment.NewLine + $" Increase the \"MaxMessageSize\" option for the UA Server");
                    break;

                case 2155282432:
                    r.Description = "Problem: An error occurred adding a subscription to the " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: This occurs when the UA Server has reached the subscription limit and will not accept any more subscriptions.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested actions: Restart the OPC UA server on the  " + Computer.BrowsePath + " computer.");
                    r.Description += string.Format(Environment.NewLine + $"Wait for expired subscriptions\\connections to timeout. ");
                    r.Description += string.Format(Environment.NewLine + $" Increase the \"MaxSubscriptionCount\" option for the UA Server");
                    break;
                case 2148401152:
                    r.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: This occurs when the UA Server has not fully initialized or has been shutdown.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Ensure the UA Server is running on the " + Computer.BrowsePath + " computer.  If the server is running, retry the connection.");
                    break;
                case 2149777408:
                    r.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: This occurs when the local computer and the remote computer \"" + Computer.BrowsePath + "\" times are too far apart.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Sync the computer times, or increase the \"MaxRequestAge\" parameter for the server \"" + UserFriendlyName + " on computer \"" + Computer.BrowsePath + "\"");
                    break;

                case 2159869952://StatusCodes.BadInvalidTimestampArgument:
                    r.Description = "Problem: There was an issue performing a HistoryRead for the " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: The timestamps specified in the HistoryRead call was not a valid time.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Specify a valid timestamp and/or specify the number of items to return.");
                    break;

                case 2148728832:// the server does not like the certificate the expert client is providing
                    r.Description = "Problem: The UA security check has failed for " + UserFriendlyName + " server.";
                    r.Description += string.Format(Environment.NewLine + $"Cause: The OPC Expert certificate may have been rejected by the server.");
                    r.Description += string.Format(Environment.NewLine + $"Suggested action: Use a different endpoint labeled \"None\" or \"Accept\" or \"Trust\" the OPC Expert certificate from the " + UserFriendlyName + " server.");
                    break;

                default:
                    r.Description = base.CheckException(e, false);
                    return r.Description;                
            }

            // Queued only if no equal entry is already waiting, and sent immediately only when
            // bSendMessage is true.
            this.ResourceInfo.EnqueueIfUnique(r);
            if (bSendMessage)
                SendMessage();

            return r.Description;


        }

        /// <summary>
        /// The first parameter must be a boxed int, passed on as the time argument. If the expert
        /// server is down, it is reconnected first, and the mimic's own reconnect follows later
        /// through expertreconnecting in UpdateFromExpertStateChange. Otherwise the expert server
        /// is asked through ServerReconnect to reconnect this mimic. Repair calls this method with
        /// 0.
        /// </summary>
        internal override void Reconnect(params object[] parameters)
        {
            LogTrace.WriteMethodLog(true, "Reconnect(): " + this.UserFriendlyName);

            // FirstOrDefault on an empty array gives null, and unboxing null to int throws, so at
            // least one argument is required.
            var val = (int)parameters.FirstOrDefault();

            CurrentAction = EServer.ServerAction.WaitingToConnect;

            // The wait flag is set before the expert reconnect starts, so the Connected update it
            // produces finds expertreconnecting already true.
            if (!TheExpertServer.Connected)
            {
                expertreconnecting = true;
                State = ServerState.Reconnecting;
                //this will cause the expert UA server to connect, and then when it connects, it will cause a writeback to the mimic causing a reconnect
                TheExpertServer.StartReconnect(val);
            }
            else
            {
                CallReconnectMethod(val);
                LogTrace.WriteMethodLog(false, "Reconnect(): " + this.UserFriendlyName);
            }

        }

        /// <summary>
        /// Hands back the stored identity whatever identity the session offers.
        /// </summary>
        private IUserIdentity M_session_RenewUserIdentity(Session session, IUserIdentity identity)
        {
            return m_identity;
        }


        /// <summary>
        /// After a session's subscriptions are replaced, re-points each UASubscription wrapper,
        /// found through the old inner subscription's Handle, at its new inner subscription. It
        /// also re-keys the wrapper's FastItems from old to new monitored-item client handles,
        /// matched through the item stored as each new monitored item's Handle. It returns false at
        /// the first missing wrapper, subscription or item, leaving earlier ones already updated;
        /// true means everything moved.
        /// </summary>
        private bool UpdateMonitoredItemReferences(IEnumerable<Opc.Ua.Client.Subscription> oldinnersubscriptions, IEnumerable<Opc.Ua.Client.Subscription> newinnersubscriptions)
        {
            LogTrace.WriteMethodLog(true, "UpdateMonitoredItemReferences");
            foreach (var oldinnersubscription in oldinnersubscriptions)
            {
                var theUASubscription = oldinnersubscription.Handle as UASubscription;
                if (theUASubscription == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the old subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }
                // A new subscription matches when it carries the same UASubscription object as its
                // Handle.
                Opc.Ua.Client.Subscription newinnerSubscription = newinnersubscriptions.FirstOrDefault(s => s.Handle == theUASubscription);

                if (newinnerSubscription == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the new subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                theUASubscription.InnerSubscription = newinnerSubscription;

                foreach (var monitoreditem in oldinnersubscription.MonitoredItems)
                {
                    theUASubscription.FastItems.TryGetValue(monitoreditem.ClientHandle, out EItem theUAItem);

                    if (theUAItem == null)
                    {
                        LogTrace.WriteError("Could not find item " + monitoreditem?.DisplayName + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }


                    // The old key is removed before the new one is added because old and new
                    // client handles can differ; Add throws if the new handle is already present.
                    theUASubscription.FastItems.Remove(monitoreditem.ClientHandle);
                    Opc.Ua.Client.MonitoredItem newmonitoreditem = newinnerSubscription.MonitoredItems.FirstOrDefault(m => m.Handle == theUAItem);

                    if (newmonitoreditem == null)
                    {
                        LogTrace.WriteError("Could not find item " + theUAItem.BrowsePath + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    (theUAItem as UAItem).MonitoredItem = newmonitoreditem;
                    theUASubscription.FastItems.Add(newmonitoreditem.ClientHandle, theUAItem);

                }
            }
            LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
            return true;
        }

        /// <summary>
        /// ServerState changes are handled here and raised through CallPropertyChanged instead of
        /// the base. The state goes into the ServerState diagnostic item and to others of that
        /// type. It is then mapped onto every non-diagnostic item in all subscriptions.
        /// Asynchronous and Synchronous set the matching item state, Disconnected and Reconnecting
        /// set Disconnected with LAST_KNOWN quality, and Fail sets Fail with LAST_KNOWN.
        /// Reconnecting may then start an automatic reconnect, and other property names go to the
        /// base.
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs edata)
        {
            if (edata.PropertyName == "ServerState")
            {
                // Written only when the mimic has a ServerState diagnostic item, stored as the
                // enum's integer value; other items of that type then receive the same value.
                DiagnosticItem diagitem = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState);
                if (diagitem != null)
                {
                    diagitem?.ForceWrite((int)State);
                    this.UpdateAllDiagnosticItemsOfType(diagitem);
                }

                bool markdiag = false;
                // Takes snapshots of the subscriptions that have items, and of each item list, so
                // that changes made meanwhile do not break the loops.
                foreach (var sub in this.Subscriptions.Values.ToList().Where(s => s.Items.Count > 0))
                {
                    foreach (var item in sub.Items.ToList())
                    {
                        if (item is DiagnosticItem)
                        {
                            //don't mark diagnostic items as disabled or failed.
                        }
                        else
                        {
                            switch (State)
                            {
                                case ServerState.Asynchronous:
                                    if (item.State != EItem.ItemState.Asynchronous)
                                        item.State = EItem.ItemState.Asynchronous;
                                    break;
                                case ServerState.Synchronous:
                                    if (item.State != EItem.ItemState.Synchronous)
                                        item.State = EItem.ItemState.Synchronous;
                                    break;
                                case ServerState.Disconnected:
                                case ServerState.Reconnecting:
                                    if (item.State != EItem.ItemState.Disconnected)
                                    {
                                        item.State = EItem.ItemState.Disconnected;
                                        markdiag = true;
                                    }

                                    if ((object)item is DiagnosticItem == false)
                                    {
                                        // Quality becomes LAST_KNOWN (20). Items that report UA
                                        // status get 0x80000000, the UA Bad severity bit, with the
                                        // same flag bits, so the last value is marked stale rather
                                        // than cleared.
                                        item.Properties.SetQuality((uint)Qualities.OPC_QUALITY_LAST_KNOWN);
                                        if (item.Properties.UseStatusCode)
                                        {
                                            item.Properties.StatusCode = new Opc.Ua.StatusCode(0x80000000);
                                            item.Properties.StatusCode.SetFlagBits((uint)Qualities.OPC_QUALITY_LAST_KNOWN);
                                        }
                                    }
                                    if (item is DiagnosticItem)
                                        item.Properties.SetQuality((uint)Qualities.OPC_QUALITY_LAST_KNOWN);
                                    break;
                                // Fail marks items failed with stale quality and leaves their
                                // status codes alone.
                                case ServerState.Fail:
                                    if (item.State != EItem.ItemState.Fail)
                                        item.State = EItem.ItemState.Fail;
                                    if (item is DiagnosticItem == false)
                                        item.Properties.SetQuality((uint)Qualities.OPC_QUALITY_LAST_KNOWN);
                                    break;
                                    //nothing to do
                                case ServerState.None:
                                    break;

                                case ServerState.PartialDisconnect:
                                    break;

                            }

                            if (markdiag)
                            {
                                if (ServerState.Asynchronous == State ||
                                    ServerState.Synchronous == State)
                                {
                                    markdiag = false;
                                    //reset update count in case a disconnect causes them to update since there tags should have stayed the same
                                    item.Properties.UpdateCount = 0;
                                }
                            }
                        }
                    }
                }

                if (State == ServerState.Reconnecting)
                {
                    // The reconnect starts only when AutoReconnect is on, no reconnect is running,
                    // and the computer's state is not the enum default. The shared pending manager
                    // is stopped before StartReconnect(ReconnectTime).
                    if (AutoReconnect && !IsReconnecting && (Computer.State != default(EComputer.ComputerState)))
                    {
                        LogTrace.WriteInfo("Automatically attempting to reconnect to server");
                        SubscriptionManager?.Stop();
                        StartReconnect(ReconnectTime);
                    }
                }

                // ServerState is raised through CallPropertyChanged, so the base OnPropertyChanged
                // never sees it.
                CallPropertyChanged(sender, edata);
            }
            else
                base.OnPropertyChanged(sender, edata);

        }

        /// <summary>
        /// Browses the expert server node whose string id is TheMimicID in namespace 2 and wraps
        /// each child as a UABranchMimic or UAItemMimic. New branches and items are added. An item
        /// already present only has its name updated, and a known branch is left alone.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> resources = new List<Resource>();

            //browse from within the mimic;
            //build the reference description
            string siname = TheMimicID;
            // The node id is the string TheMimicID in namespace 2, the same id
            // SetupInternalDiagnosticItems uses.
            var description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(siname), DisplayName = new LocalizedText(siname) };
            UABranch system = new UABranch(TheExpertServer, description);
            var retvals = system.Browse();
            foreach (var item in retvals)
            {
                if (item is EBranch)
                {
                    var newbranch = new UABranchMimic(this, item as UABranch);
                    // Branches are keyed by identifier; a branch seen before keeps its existing
                    // object.
                    if (!Branches.ContainsKey((newbranch as EBranch).GetIdentifier()))
                    {
                        Branches.Add((newbranch as EBranch).GetIdentifier(), (EBranch)newbranch);
                    }
                }
                else if (item is EItem)
                {
                    var newitem = new UAItemMimic(this, item as UAItem);
                    if (!Items.ContainsKey(newitem.GetItemIdentifier()))
                    {
                        Items.Add(newitem.GetItemIdentifier(), newitem);
                    }
                    else
                        ((Items[newitem.GetItemIdentifier()] as UAItemMimic)).UpdateName(item.UserFriendlyName);
                }
            }

            // Returns every branch and item the mimic now holds, including those from earlier
            // browses or loaded from XML, not just this browse's results.
            resources.AddRange((Branches.Values.Cast<Resource>()));
            resources.AddRange((Items.Values.Cast<Resource>()));
            return resources;

        }

        /// <summary>
        /// Connects to opc server
        /// </summary>
        public override void Connect()
        {
            // The lock serialises Connect calls on this instance. The expert server is connected
            // first if needed; if it stays down, DoneConnect sets the state to Fail. Otherwise the
            // diagnostic items are read and replayed, and ServerConnection is called with connect
            // true only if that leaves the mimic disconnected. DoneConnect then settles State.
            lock (this)
            {
                LogTrace.WriteMethodLog(true, "Connect: " + Url.ToString());

                BState = BaseState.Waiting;
                State = ServerState.None;
                this.CurrentAction = EServer.ServerAction.Connecting;

                // Earlier messages are dropped so that only this attempt's errors remain.
                ResourceInfo.Clear();

                // An expert server that is already connected is reused as is.
                if(!TheExpertServer.Connected)
                    TheExpertServer.Connect();

                if (!TheExpertServer.Connected)
                {
                    DoneConnect();
                    return;
                }

                //check the whether the server is already connected (i.e. the other mimic server might be connected)
                var diaglist = MimicDiagnosticItems.Values.Cast<EItem>().ToList();
                // Replaying the read values sets Connected, IsReconnecting and CurrentAction from
                // the expert side before the code decides whether to call ServerConnection.
                ReadItems(diaglist);

                foreach(var item in diaglist)
                {
                    UpdateAndCheckMimicDiagnosticItem(item);
                }

                // Asked with reconnectonfail false.
                if (!Connected)
                    CallConnectionMethod(connect: true, reconnectonfail: false);

                DoneConnect();
                LogTrace.WriteMethodLog(false, "Connect: " + Url.ToString());
            }
        }

        /// <summary>
        /// Calls the ServerReconnect method on the expert server's _ExpertSystem node with
        /// TheMimicID and the time; the expert server's Pointer must be a Session. The returned
        /// flag and message are read but not applied, and failures are only traced.
        /// </summary>
        private void CallReconnectMethod(int time)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine($"Calling reconnectmethod time {time}", "CallReconnectMethod");

                // The object node and the method node are string NodeIds in namespace 2, and the
                // method arguments follow them.
                var retvals = (TheExpertServer.Pointer as Session).Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.ServerReconnect"), TheMimicID, time);

                var retval = !(retvals[0] is bool) ? false : (bool)retvals[0];
                var message = retvals[1] as string;
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.WriteLine("reconnectmethod FAILED", "CallReconnectMethod");
            }
        }

        /// <summary>
        /// Calls the ServerConnection method with TheMimicID, connect and reconnectonfail.
        /// Connected becomes true only when the first output is true and connect was requested, so
        /// a disconnect request leaves it false whatever the result. An exception leaves Connected
        /// untouched. For example, connect=true with outputs (true, message) sets Connected true,
        /// while (false, message) sets it false.
        /// </summary>
        private void CallConnectionMethod(bool connect, bool reconnectonfail = false)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine($"Calling connectmethod", "CallConnectionMethod");

                var retvals = (TheExpertServer.Pointer as Session).Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.ServerConnection"), TheMimicID, connect, reconnectonfail);

                // The first output counts as false unless it is a bool; the second is read as the
                // message.
                var retval = !(retvals[0] is bool) ? false : (bool)retvals[0];
                var message = retvals[1] as string;
                if (retval && connect)
                    Connected = retval;
                else
                {
                    Connected = false;
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.WriteLine("connectmethod FAILED", "CallConnectionMethod");
            }
        }

        /// <summary>
        /// Rebuilds the mimic's diagnostic items against the expert server. The remote diagnostics
        /// branch is wrapped, CreateMimicItems creates the twelve items, and each item is keyed by
        /// the type parsed from its original name.
        /// </summary>
        private void SetupInternalDiagnosticItems()
        {
            System.Diagnostics.Debug.WriteLine("setting up diagnostics*****************");

            lock (m_diagnosticlock)
            {
                MimicDiagnosticItems.Clear();
            }

            //browse from within the mimic;
            //build the reference description
            string siname = TheMimicID;

            var description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(siname), DisplayName = new LocalizedText(siname) };
            UABranch system = new UABranch(TheExpertServer, description);

            // The branch comes from CreateRemoteDiagnosticBranch and is wrapped so that the
            // diagnostic items nest under it.
            var remotediagnosticbranch = CreateRemoteDiagnosticBranch();
            remnoteserverdiagnosticbranch = new UABranchMimic(this, remotediagnosticbranch);


            //goes through and creates the remote dianostic items
            var retvals = new List<EItem>();

            //SUP-27240: There is a startup timing issue where the 
            //TheMimicID resource doesnt exist yet so it cant
            //be navigated
            var parentobjectlist = new List<Resource>();

            // Repeats until CreateMimicItems returns items. Each original name must parse to a
            // diagnostic type, and Add throws if a type repeats.
            while (parentobjectlist.Count == 0)
            {
                System.Diagnostics.Debug.WriteLine("Browsing the diagnostic branch...");

                parentobjectlist = CreateMimicItems(remnoteserverdiagnosticbranch);

                foreach (var parentobject in parentobjectlist)
                {
                    // Enum.Parse on the original name; for example, "FailedConnections" gives
                    // DefaultDiagnosticItemTypes.FailedConnections.
                    var diagtype = (DiagnosticItem.DefaultDiagnosticItemTypes)Enum.Parse(typeof(DiagnosticItem.DefaultDiagnosticItemTypes), (parentobject as UAItemMimic).GetOriginalName);
                    MimicDiagnosticItems.Add(diagtype, parentobject as UAItemMimic);
                }
            }
        }

        /// <summary>
        /// Registers a UASubscription named Diagnostic in the expert server's Subscriptions,
        /// wrapping a UA subscription template with a 1000 ms publishing interval. Its fast items
        /// are the mimic diagnostic items, which are also entered in LookupTable.
        /// </summary>
        private void SubscribeToDiagnostics()
        { 
            var interval = 1000;
            var diaglist = MimicDiagnosticItems.Values.Cast<EItem>().ToList();
            Opc.Ua.Client.Subscription s = new Opc.Ua.Client.Subscription();
            s.DisplayName = "Diagnostic";
            s.PublishingInterval = interval;
            // Under the UA subscription model these counts are in publishing intervals: a
            // keep-alive after 50 idle intervals, which is 50 s at 1000 ms, and a lifetime of
            // 12000 intervals.
            s.KeepAliveCount = 50;
            s.LifetimeCount = 12000;
            s.MaxNotificationsPerPublish = 1000;
            s.Priority = 0;
            s.PublishingEnabled = true;

            // Wrapped for TheExpertServer under the name Diagnostic, the key it is stored under
            // below.
            UASubscription subscription = new UASubscription(this.TheExpertServer, s, "Diagnostic", interval);

            subscription.Enabled = true;
            // Items are enabled before they are handed to the subscription.
            diaglist.ForEach(m => m.Enabled = true);
            uint i = 0;
            // Client handles are numbered 0, 1, 2 and so on in list order, so twelve items get 0
            // to 11.
            diaglist.ForEach(m => subscription.FastItems.Add(i++, m));
            // Keyed by the mimic's own identifier through Add, which throws if an entry already
            // exists.
            diaglist.ForEach(m => LookupTable.Add((m as UAItemMimic).GetItemIdentifier(), m as UAItemMimic));


            // TryAdd keeps the first entry registered under Diagnostic.
            TheExpertServer.Subscriptions.TryAdd(subscription.Name, subscription);
        }

        /// <summary>
        /// Creates the twelve fixed diagnostic items. For each name, the NodeId string is
        /// TheMimicID, "-&gt;", the branch BrowsePath, "." and the name, in namespace 2. A UAItem
        /// on the expert server is wrapped in a UAItemMimic under the branch. The returned list
        /// always holds twelve new objects, even when the branch already had items with those
        /// identifiers.
        /// </summary>
        private List<Resource> CreateMimicItems(UABranchMimic serverdiagnosticbranch)
        {
            var parentobjectlist = new List<Resource>();
            //Connected
            var diagnosticitemshortname = "Connected";
            var siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            var description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            var uaitem = new UAItem(TheExpertServer, description);
            UAItemMimic newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            // Added only when the branch holds no item with this identifier; the new object is
            // returned either way.
            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //FailedConnections
            diagnosticitemshortname = "FailedConnections";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //IsReconnecting
            diagnosticitemshortname = "IsReconnecting";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //LastCallback
            diagnosticitemshortname = "LastCallback";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //LastContact
            diagnosticitemshortname = "LastContact";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //LastContact_Minutes
            diagnosticitemshortname = "LastContact_Minutes";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //LastContact_Seconds
            diagnosticitemshortname = "LastContact_Seconds";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //ReconnectingTime
            diagnosticitemshortname = "ReconnectingTime";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //ReconnectServer
            diagnosticitemshortname = "ReconnectServer";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //ServerState
            diagnosticitemshortname = "ServerState";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            //ServerAction
            diagnosticitemshortname = "ServerAction";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);
            //SuccessfulConnections
            diagnosticitemshortname = "SuccessfulConnections";
            siname = TheMimicID + "->" + serverdiagnosticbranch.BrowsePath + "." + diagnosticitemshortname;
            description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(diagnosticitemshortname), DisplayName = new LocalizedText(diagnosticitemshortname) };
            uaitem = new UAItem(TheExpertServer, description);
            newitem = new UAItemMimic(serverdiagnosticbranch, uaitem);

            if (!serverdiagnosticbranch.Items.ContainsKey(newitem.GetItemIdentifier()))
                serverdiagnosticbranch.Items.Add(newitem.GetItemIdentifier(), newitem);

            parentobjectlist.Add(newitem);

            return parentobjectlist;
        }

        private UABranch CreateRemoteDiagnosticBranch()
        {
            // For TheMimicID Sim1, this gives Sim1->sim1._expertdiagnostics: only the part after
            // the arrow is lowercased.
            var siname = TheMimicID + "->" + (TheMimicID + "." + VirtualBranch.StandardBranchTypes._ExpertDiagnostics).ToLower();
            var description = new ReferenceDescription { NodeId = new ExpandedNodeId(siname, 2), BrowseName = new QualifiedName(siname), DisplayName = new LocalizedText(siname) };
            UABranch diagnosticbranch = new UABranch(TheExpertServer, description);
            return diagnosticbranch;
        }

        #region IXMLSerializable
        /// <summary>
        /// Returns the text after the last separator; for example, a/b/c with / gives c. With a
        /// one-character separator that does not occur, LastIndexOf gives -1 and the whole path
        /// comes back.
        /// </summary>
        internal static string TrimID(Resource child, string DirectoryPathSeparator)
        {
            string m_trimmedname = child.BrowsePath.Substring(child.BrowsePath.LastIndexOf(DirectoryPathSeparator) + DirectoryPathSeparator.Length);
            return m_trimmedname;
        }

        /// <summary>
        /// Loads the client configuration from the executable's path, silently. Any failure is
        /// logged, and a blank configuration with new client, validator and security sections is
        /// used instead.
        /// </summary>
        public void LoadConfigurationFile()
        {
            ApplicationInstance application = new ApplicationInstance();
            application.ConfigSectionName = "OPCExpert.UA.PluginServer";
            application.ApplicationType = ApplicationType.Client;
            try
            {
                //load the user specified configuration from the path contained in the exe configuration file
                var filename = GetConfigurationFileLocation();
                // Result blocks until loading completes; an exception lands in the catch below.
                m_configuration = application.LoadApplicationConfiguration(filename, true).Result;
            }
            catch (Exception w)
            {
                Debugging.LogTrace.WriteError((uint)24111801, w, null);
            }
            // The fallback leaves m_configuration non-null after this overload, whatever happened
            // during loading.
            if (m_configuration == null)
            {
                Debugging.LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (). This does NOT affect Excel RTD");
                Debugging.LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                m_configuration = new ApplicationConfiguration();
                m_configuration.ClientConfiguration = new ClientConfiguration();
                m_configuration.CertificateValidator = new CertificateValidator();
                m_configuration.SecurityConfiguration = new SecurityConfiguration();
            }
        }

        /// <summary>
        /// Same as the parameterless form, but with an explicit file and silent set to false.
        /// </summary>
        public void LoadConfigurationFile(string filelocation)
        {
            ApplicationInstance application = new ApplicationInstance();
            application.ConfigSectionName = "OPCExpert.UA.PluginServer";
            application.ApplicationType = ApplicationType.Client;
            try
            {
                m_configuration = application.LoadApplicationConfiguration(filelocation, false).Result;
            }
            catch (Exception w)
            {
                Debugging.LogTrace.WriteError((uint)24111802, w, null);
            }
            if (m_configuration == null)
            {
                Debugging.LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (" + filelocation + ")");
                Debugging.LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                m_configuration = new ApplicationConfiguration();
                m_configuration.ClientConfiguration = new ClientConfiguration();
                m_configuration.CertificateValidator = new CertificateValidator();
                m_configuration.SecurityConfiguration = new SecurityConfiguration();
            }
        }

        /// <summary>
        /// The blob is parsed with Utils.ParseCertificateBlob, and the store deletion is waited on
        /// synchronously.
        /// </summary>
        public void RemoveCertificateFromTrustList(byte[] servercertificate)
        {
            try
            {
                var serverCertificate = Utils.ParseCertificateBlob(servercertificate);
                CertificateTrustList applicationTrustList = m_configuration.SecurityConfiguration.TrustedPeerCertificates;
                // The certificate is deleted from the trusted peer store, and the validator is
                // updated with that trust list. Any failure is logged.
                using (ICertificateStore store = applicationTrustList.OpenStore())
                {
                    store.Delete(serverCertificate.Thumbprint).Wait();
                }
                m_configuration.CertificateValidator.Update(null, applicationTrustList, null);
            }
            catch (Exception w)
            {
                Debugging.LogTrace.WriteError("An error occurred removing the certificate from the trust list: " + w.Message);
            }
        }

        /// <summary>
        /// When the username or password is missing, both are taken from saved credentials if a
        /// saved address exists; reading them may also set DefaultEndpoint. On OK, the entry is
        /// either saved to the credentials file or set as the session identity, not both, and true
        /// is returned. Any other dialog result returns false.
        /// </summary>
        public bool PromptForUserIdentity(string username = "", string password = "")
        {
            // Both saved values replace both arguments, even if only one argument was missing.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                var savedcredentials = GetSavedCredentials();
                if (!String.IsNullOrEmpty(savedcredentials.Address))
                {
                    username = savedcredentials.Address;
                    password = savedcredentials.Password;
                }
            }

            using (var m_userpassword = new UsernameAndPassword(username, password))
            {
                if (m_userpassword.ShowDialog() == DialogResult.OK)
                {
                    var newcredentials = new ServerCredentials(m_userpassword.UserName, m_userpassword.Password, false);

                    // Saving writes the file only; m_identity is not set on this branch.
                    if (m_userpassword.SaveCredentials)
                        SaveCredentials(newcredentials);
                    else
                        m_identity = new UserIdentity(m_userpassword.UserName, m_userpassword.Password);

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// True only when the file existed and was deleted. A missing file or a failed delete gives
        /// false, and a failed delete is logged.
        /// </summary>
        public bool ClearCredentials()
        {
            string settings = GetConnectionSettingsFileName();
            if (File.Exists(settings))
            {
                try
                {
                    File.Delete(settings);
                    return true;
                }
                catch (Exception w)
                {
                    Debugging.LogTrace.WriteError("An error occurred deleting the credential file: " + w.Message);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Parses the credentials file. If it names a default endpoint, DefaultEndpoint is rebuilt
        /// through ParseEndpoint, which may run discovery. A file that does not parse yields empty
        /// ServerCredentials.
        /// </summary>
        private ServerCredentials GetSavedCredentials()
        {
            string settings = GetConnectionSettingsFileName();
            if (UACredentials.TryParse(settings, out UACredentials actualcredentials))
            {
                if (actualcredentials.HasDefaultEndpoint())
                {
                    DefaultEndpoint = ParseEndpoint(actualcredentials.DefaultEndpoint);
                }

                return actualcredentials.Credentials;
            }
            else
                return new ServerCredentials();
        }

        /// <summary>
        /// Older format of three lines: address, password and endpoint string. A missing file gives
        /// the default value, and any other line count is logged and also gives the default. A
        /// blank third line leaves DefaultEndpoint unchanged.
        /// </summary>
        private ServerCredentialsOLD GetSavedCredentialsOLD()
        {
            string settings = GetConnectionSettingsFileName();
            if (!File.Exists(settings))
            {
                return default(ServerCredentialsOLD);
            }
            string[] settingsarray = File.ReadAllLines(settings);
            // Exactly three lines are required, so the third line always exists when read below.
            if (settingsarray.Count() != 3)
            {
                Debugging.LogTrace.WriteError("We were able to read the " + settings + " file but the file was corrupt.");
                return default(ServerCredentialsOLD);
            }
            string address = settingsarray[0];
            string password = settingsarray[1];
            if (!string.IsNullOrEmpty(settingsarray.ElementAtOrDefault(2)))
            {
                var decryptedendpoint = ParseEndpoint(settingsarray.ElementAtOrDefault(2));
                DefaultEndpoint = decryptedendpoint;
            }

            var credentials = new ServerCredentialsOLD(address, password, true);

            return credentials;
        }

        /// <summary>
        /// With no identity, empty credentials are written; otherwise empty name and password are
        /// written with the third argument set to true.
        /// </summary>
        private void SaveCredentials()
        {
            if (m_identity == null)
            {
                SaveCredentials(new ServerCredentials());
            }
            else
            {
                //we dont want to use the local identity anymore since that should only be temporary
                SaveCredentials(new ServerCredentials("", "", true));
            }
        }

        /// <summary>
        /// Creates the file if needed, logging and returning if creation fails. It then writes XML
        /// holding the credentials, the default endpoint's string form, its selected user token
        /// policy and that policy's security policy URI, so m_defaultendpoint and its
        /// SelectedUserTokenPolicy must be set.
        /// </summary>
        private void SaveCredentials(ServerCredentials credentials)
        {
            string settings = GetConnectionSettingsFileName();
            if (!File.Exists(settings))
            {
                try
                {
                    // Create returns an open stream, which is closed at once so that SaveXml can
                    // write the file.
                    File.Create(settings)?.Close();
                }
                catch (Exception w)
                {
                    Debugging.LogTrace.WriteError($"We were able to read the \"{settings}\" file but the file was corrupt. ERROR: {w}");
                    return;
                }
            }
            var c = m_defaultendpoint.ToString();
            var b = m_defaultendpoint.SelectedUserTokenPolicy.ToString();
            var a = m_defaultendpoint.SelectedUserTokenPolicy.SecurityPolicyUri;

            UACredentials svalredentials = new UACredentials(credentials, c, b, a);
            
            svalredentials.SaveXml(settings);
        }

        /// <summary>
        /// Writes the three lines GetSavedCredentialsOLD reads, in the same order: encrypted
        /// address, encrypted password and endpoint string.
        /// </summary>
        private void SaveCredentialsOLD(ServerCredentialsOLD credentials)
        {
            string settings = GetConnectionSettingsFileName();
            if (!File.Exists(settings))
            {
                try
                {
                    File.Create(settings)?.Close();
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError("We were able to read the " + settings + " file but the file was corrupt.");
                    return;
                }
            }
            List<string> endpoints = new List<string>();
            endpoints.Add(credentials.EncryptedAddress);
            endpoints.Add(credentials.EncryptedPassword);
            endpoints.Add(m_defaultendpoint.ToString());
            File.WriteAllLines(settings, endpoints.ToArray());
        }

        /// <summary>
        /// Sets the session identity from the saved file; LoadConnectionInfo below does the same.
        /// </summary>
        public void LoadSavedCredentials()
        {
            var credentials = GetSavedCredentials();
            m_identity = credentials.GetUserIdentity();
        }

        /// <summary>
        /// A username identity is saved with its decrypted password, and an identity with another
        /// token type saves nothing. No identity at all goes to the parameterless SaveCredentials.
        /// </summary>
        public void SaveConnectionInfo()
        {
            if (m_identity!=null)
            {
                var usertoken = m_identity.GetIdentityToken() as UserNameIdentityToken;
                if(usertoken!=null)
                {
                    SaveCredentials(new ServerCredentials(usertoken.UserName,usertoken.DecryptedPassword,false));
                }
            }
            else
            {
                SaveCredentials();
            }
        }

        public void LoadConnectionInfo()
        {
            var savedcredentials = GetSavedCredentials();
            m_identity = savedcredentials.GetUserIdentity();
        }

        #endregion
        /// <summary>
        /// Rates under 5 are raised to 5, and MaxUpdateRate is then set to 5; for example, 2
        /// becomes 5 while 100 stays 100. Always returns true.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            int mrate = rate;

                if (rate < 5)
                {
                    MaxUpdateRate = 5;
                    rate = 5;
                }

            return true;
        }

        public override List<HealthFault> CheckHealth(bool autoRepair = true)
        {
            return base.CheckHealth(autoRepair);
        }

        /// <summary>
        /// Only the first fault decides the action, except that ItemReachedMaxAge handles every
        /// fault of that type. An empty list or a single NoFaults entry re-arms logging.
        /// ServerNotConnected triggers Reconnect(0), max-age faults re-read the matching items, and
        /// anything else is logged once until logging is re-armed.
        /// </summary>
        public override void Repair(List<HealthFault> healthresults)
        {
            if (healthresults.Count == 0 || (healthresults.Count == 1 && healthresults.FirstOrDefault().FaultType == HealthFault.Fault.NoFaults))
            {
                noRepeatCheckHealth = false;
                return;
            }

            else if (healthresults.FirstOrDefault().FaultType == HealthFault.Fault.ServerNotConnected)
            {
                Reconnect(0);
            }

            else if (healthresults.FirstOrDefault().FaultType == HealthFault.Fault.ItemReachedMaxAge)
            {
                // EXPERT-1316: Force read items that have reached their max age
                var re = healthresults.Where(x => x.FaultType == HealthFault.Fault.ItemReachedMaxAge);
                // Each max-age fault is handled on its own: items are matched by identifier across
                // every subscription, and any found are read in one ReadItems call per fault.
                foreach(var result in re)
                {
                    var itemstoread = new List<EItem>();
                    foreach(var subscription in Subscriptions)
                    { 
                        itemstoread.AddRange(subscription.Value.Items.Where(x => x.GetItemIdentifier() == result.Identifier));
                    }
                    if (itemstoread.Count() > 0)
                        this.ReadItems(itemstoread);
                }
            }

            else if(!noRepeatCheckHealth)
            {
                // Logged once; later calls stay silent until a healthy result resets the flag.
                Debugging.LogTrace.WriteInfo(String.Format("Health Check for UA Server Mimic ({0}) failed with fault type {1}", UserFriendlyName, healthresults.FirstOrDefault().FaultType));
                noRepeatCheckHealth = true;
            }
        }

        /// <summary>
        /// Returns the cached endpoints sorted by SecurityLevel, lowest first, or an empty list
        /// before any discovery.
        /// </summary>
        public List<Opc.Ua.EndpointDescription> GetEndpoints()
        {
            if (m_endpoints == null)
                return new List<EndpointDescription>();

            return OrderEndpointsBySecurity(m_endpoints);

        }

        /// <summary>
        /// Orders the endpoints by security.
        /// </summary>
        /// <param name="endpoints">The endpoints.</param>
        /// <returns>Returns a list ordered by security.</returns>
        private List<Opc.Ua.EndpointDescription> OrderEndpointsBySecurity(List<Opc.Ua.EndpointDescription> endpoints)
        {
            if (endpoints == null || endpoints.Count == 0)
                return endpoints;

            List<Opc.Ua.EndpointDescription> ordered = new List<EndpointDescription>(endpoints.Count);
            // OrderBy is stable, so endpoints with equal SecurityLevel keep their discovery order.
            ordered = endpoints.OrderBy(e => e.SecurityLevel).ToList();
            return ordered;
        }

        /// <summary>
        /// Disposes each inner UA subscription before the base clears the collection; every entry
        /// must be a UASubscription, the Diagnostic one included.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            foreach (var s in Subscriptions)
            {
                (s.Value as UASubscription).InnerSubscription?.Dispose();
            }

            base.ClearSubscriptions();
        }

        #region statuscodes

        /// <summary>
        /// Converts a classic quality word to a UA StatusCode. The status mask 252 keeps quality
        /// and substatus, and the limit mask 3 selects the limit bits. For example, 193 gives 192
        /// (Good) with limit 1 (Low). A status value not listed stays Good, and LAST_KNOWN and
        /// OUT_OF_SERVICE both map to BadOutOfService.
        /// </summary>
        public static Opc.Ua.StatusCode GetQualityCode(short quality)
        {
            Opc.Ua.StatusCode sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.Good);

            // Masking with 252 drops the two limit bits; for example, 86 matches EGU_EXCEEDED
            // (84), and its limit 2 sets High below.
            switch ((short)(quality & Qualities.OPC_STATUS_MASK))
            {
                case Qualities.OPC_QUALITY_GOOD:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.Good);
                    break;
                case Qualities.OPC_QUALITY_LOCAL_OVERRIDE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.GoodLocalOverride);
                    break;
                case Qualities.OPC_QUALITY_UNCERTAIN:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.Uncertain);
                    break;
                case Qualities.OPC_QUALITY_SUB_NORMAL:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.UncertainSubNormal);
                    break;
                case Qualities.OPC_QUALITY_SENSOR_CAL:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.UncertainSensorNotAccurate);
                    break;
                case Qualities.OPC_QUALITY_EGU_EXCEEDED:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.UncertainEngineeringUnitsExceeded);
                    break;
                case Qualities.OPC_QUALITY_LAST_USABLE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.UncertainLastUsableValue);
                    break;
                case Qualities.OPC_QUALITY_BAD:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.Bad);
                    break;
                case Qualities.OPC_QUALITY_CONFIG_ERROR:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadConfigurationError);
                    break;
                case Qualities.OPC_QUALITY_NOT_CONNECTED:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadNotConnected);
                    break;
                case Qualities.OPC_QUALITY_DEVICE_FAILURE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadDeviceFailure);
                    break;
                case Qualities.OPC_QUALITY_SENSOR_FAILURE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadSensorFailure);
                    break;
                case Qualities.OPC_QUALITY_LAST_KNOWN:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadOutOfService);
                    break;
                case Qualities.OPC_QUALITY_COMM_FAILURE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadNoCommunication);
                    break;
                case Qualities.OPC_QUALITY_OUT_OF_SERVICE:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadOutOfService);
                    break;
                case Qualities.OPC_QUALITY_WAITING_FOR_INITIAL_DATA:
                    sc = new Opc.Ua.StatusCode((uint)Opc.Ua.StatusCodes.BadWaitingForInitialData);
                    break;
            }

            // OPC_LIMIT_OK (0) matches no case and leaves the limit bits untouched.
            switch ((short)(quality & Qualities.OPC_LIMIT_MASK))
            {
                case Qualities.OPC_LIMIT_LOW: sc.LimitBits = Opc.Ua.LimitBits.Low; break;
                case Qualities.OPC_LIMIT_HIGH: sc.LimitBits = Opc.Ua.LimitBits.High; break;
                case Qualities.OPC_LIMIT_CONST: sc.LimitBits = Opc.Ua.LimitBits.Constant; break;
            }

            return sc;
        }


        #endregion

        #region IHistorical
        /// <summary>
        /// Method to perform ProcessedRead.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails details)
        {
            // Empty input returns an empty list. Every item must be a UAItemMimic.
            if (Items.Count == 0)
                return new List<HistoricalValues>();

            var uaitems = new List<EItem>();
            foreach(var item in Items)
            {
                uaitems.Add((item as UAItemMimic).ExpertItem);
            }
            
            var retVal = TheExpertServer.HistoryReadProcessed(uaitems, details);
            var retVal2 = new List<HistoricalValues>();

            // Results are paired with inputs by position, so the expert server must answer in
            // input order; the result count sets the loop length.
            for (int i = 0; i < retVal.Count; i++)
            {
                // processed all historical values with aggregates types
                retVal2.Add(new HistoricalValues(Items[i]) { Updates = retVal[i].Updates });
            }
            return retVal2;
        }
        #endregion

        /// <summary>
        /// Raw counterpart of HistoryReadProcessed, with the same index pairing and preconditions.
        /// </summary>
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails historydetails)
        {
            if (Items.Count == 0)
                return new List<HistoricalValues>();

            var uaitems = new List<EItem>();
            foreach (var item in Items)
            {
                uaitems.Add((item as UAItemMimic).ExpertItem);
            }

            var retVal = TheExpertServer.HistoryReadRaw(uaitems, historydetails);
            var retVal2 = new List<HistoricalValues>();
            
            for (int i = 0; i < retVal.Count; i++)
            {
                retVal2.Add(new HistoricalValues(Items[i]) { Updates = retVal[i].Updates });
            }

            return retVal2;
        }

        /// <summary>
        /// Null is the usual return for IXmlSerializable.GetSchema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the mimic from attributes: Alias, URL, ProgID and Name become a synthetic
        /// application description for Initialize, after TheMimicID is set from ProgID. Child
        /// elements follow. Any Branch element throws, DiagnosticItem elements only lend their
        /// Alias to the mimic's existing diagnostic item, and Item elements become UAItemMimic
        /// entries registered in Items and LookupTable.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string refver = reader.GetAttribute("Type");
            var alias = reader.GetAttribute("Alias");
            var url = reader.GetAttribute("URL");
            var progid = reader.GetAttribute("ProgID");
            var ItemName = reader.GetAttribute("Name");

            Alias = alias;

            Opc.Ua.ApplicationDescription serverdescription = new Opc.Ua.ApplicationDescription();
            // The string converts to the description's localized ApplicationName, which Initialize
            // uses for the display names.
            serverdescription.ApplicationName = ItemName;
            serverdescription.DiscoveryUrls.Add(url);

            ProgID = progid;
            // TheMimicID is set before Initialize, which builds the diagnostics from it;
            // CreateCOMServerInfo then writes the same value back to ProgID, so the round trip
            // keeps the id.
            TheMimicID = progid;
            Initialize(serverdescription);

            // Replaces the "name (url)" form Initialize built with the bare Name attribute.
            this.UserFriendlyName = ItemName;

            // A self-closing element has no items to read.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();
            reader.MoveToContent();

            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    throw new NotImplementedException("Deserializing of OPC Branches are not supported at this time.  Remove the branches from the XML file.");
                }
            }

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                // Reads consecutive elements whose names end in Item; the first element of any
                // other kind ends the loop.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem mimicitem;
                    if (reader.LocalName == "DiagnosticItem")
                        mimicitem = new DiagnosticItem();
                    else
                        mimicitem = new UAItemMimic();

                    // A serializer for the element's actual type, DiagnosticItem or UAItemMimic.
                    XmlSerializer uaserializer = new XmlSerializer(mimicitem.GetType());
                    mimicitem = uaserializer.Deserialize(reader) as EItem;

                    if(mimicitem is DiagnosticItem)
                    {
                        // The mimic's diagnostic item of that type takes the loaded Alias and
                        // replaces the deserialized object, which is discarded; nothing is added
                        // to Items.
                        var diagitem = GetDiagnosticItem((mimicitem as DiagnosticItem).DiagnosticType);
                        diagitem.Alias = mimicitem.Alias;
                        mimicitem = diagitem;
                    }

                    else
                    {

                        (mimicitem as UAItemMimic).ExpertItem.Server = TheExpertServer;
                        (mimicitem as UAItemMimic).ExpertItem.Parent = TheExpertServer;

                        // The mimic hangs under this server, while its expert item hangs under
                        // TheExpertServer.
                        mimicitem.Server = this;
                        mimicitem.Parent = this;
                        // The alias is the expert item's path after its last separator; for
                        // example, a/b/Tag1 gives Tag1.
                        mimicitem.BrowsePathAlias = TrimID((mimicitem as UAItemMimic).ExpertItem, TheExpertServer.DirectoryPathSeparator);
                        mimicitem.DirectoryPath.AddRange(this.DirectoryPath);
                        mimicitem.DirectoryPath.Add(new BrowseObject(this.GetType(), mimicitem.UserFriendlyName));
                        // Add throws on a repeated identifier, so a file that lists one item twice
                        // fails to load.
                        Items.Add(mimicitem.GetItemIdentifier(), mimicitem);
                        LookupTable[(mimicitem as UAItemMimic).ExpertItem.GetItemIdentifier()] = mimicitem as UAItemMimic;
                    }
                    reader.MoveToContent();
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes the attributes ReadXml expects plus Type, then every branch except diagnostic and
        /// virtual ones, then every item, each through an XmlSerializer for its runtime type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);

            XmlSerializer serializer = null;

            foreach (var branch in Branches)
            {
                if (branch.Value is DiagnosticBranch || branch.Value is VirtualBranch)
                    continue;

                serializer = new XmlSerializer(branch.Value.GetType());
                serializer.Serialize(writer, branch.Value);
            }

            // All items are written, diagnostic ones included; ReadXml takes DiagnosticItem
            // elements back only for their Alias.
            foreach (var item in Items)
            {
                serializer = new XmlSerializer(item.Value.GetType());
                serializer.Serialize(writer, item.Value);
            }
        }

        /// <summary>
        /// Classic quality word layout: the top two bits (mask 192) give the quality, the next four
        /// the substatus, and the low two (mask 3) the limit. Each constant is a quality plus
        /// substatus; for example, LOCAL_OVERRIDE 216 = GOOD 192 + 24, and SENSOR_CAL 80 =
        /// UNCERTAIN 64 + 16.
        /// </summary>
        public static class Qualities
        {
            public const short OPC_QUALITY_MASK = 192;
            public const short OPC_STATUS_MASK = 252;
            public const short OPC_LIMIT_MASK = 3;
            public const short OPC_QUALITY_BAD = 0;
            public const short OPC_QUALITY_UNCERTAIN = 64;
            public const short OPC_QUALITY_GOOD = 192;
            public const short OPC_QUALITY_CONFIG_ERROR = 4;
            public const short OPC_QUALITY_NOT_CONNECTED = 8;
            public const short OPC_QUALITY_DEVICE_FAILURE = 12;
            public const short OPC_QUALITY_SENSOR_FAILURE = 16;
            public const short OPC_QUALITY_LAST_KNOWN = 20;
            public const short OPC_QUALITY_COMM_FAILURE = 24;
            public const short OPC_QUALITY_OUT_OF_SERVICE = 28;
            public const short OPC_QUALITY_WAITING_FOR_INITIAL_DATA = 32;
            public const short OPC_QUALITY_LAST_USABLE = 68;
            public const short OPC_QUALITY_SENSOR_CAL = 80;
            public const short OPC_QUALITY_EGU_EXCEEDED = 84;
            public const short OPC_QUALITY_SUB_NORMAL = 88;
            public const short OPC_QUALITY_LOCAL_OVERRIDE = 216;
            public const short OPC_LIMIT_OK = 0;
            public const short OPC_LIMIT_LOW = 1;
            public const short OPC_LIMIT_HIGH = 2;
            public const short OPC_LIMIT_CONST = 3;
        }

        /// <summary>
        /// The values are distinct powers of two, so they combine; for example, Objects | Root =
        /// 18. There is no zero member.
        /// </summary>
        [Flags]
        public enum UaBrowseType : int
        {
            Objects = 2,
            Types = 4,
            Views = 8,
            Root = 16,
        }
    }
}
