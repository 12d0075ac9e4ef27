/*
 * Presents a server resource whose data really comes from an inner UAServerOLD held in
 * TheExpertServer. Connect, read, write, subscribe, browse and monitoring calls swap each
 * UAItemMimic for its ExpertItem and forward the work to that inner server. Results flow back
 * through TheExpertServer_PropertyChanged, which maps inner items to mimic items through
 * LookupTable, copies state and raises the events again. Diagnostic items browsed under the mimic
 * ID's diagnostics branch are cached in MimicDiagnosticItems, and they decide what Connected and
 * IsReconnecting report while the inner server is connected. The class also keeps a credential
 * file, loads the client configuration and certificate, turns error codes into text, converts
 * quality words into status codes, and persists itself as XML. Initialize must run, through the
 * three-argument constructor or ReadXml, before most members are used, because they dereference
 * TheExpertServer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Opc.Uaold;
using Opc.Uaold.Client;
using Opc.Uaold.Configuration;
using Debugging;
using Resources.Modals;
using Resources.Extensions;


namespace Resources
{
    /// <summary>
    /// An OPC Unified Arhictecture server
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class UAServerMimicOLD : EServer, IXmlSerializable, IHistorical
    {
        /// <summary>
        /// Client configuration filled by either LoadConfigurationFile overload; LoadCertificate
        /// and RemoveCertificateFromTrustList dereference it, so one of those loaders must run
        /// before them.
        /// </summary>
        [NonSerialized]
        private Opc.Uaold.ApplicationConfiguration m_configuration;
        /// <summary>
        /// Starts true and is cleared by M_session_PublishError when a publish error arrives while
        /// connected and CheckPublishError is on; CommunicationOpen exposes it read-only.
        /// </summary>
        [NonSerialized]
        private bool m_communicationopen = true;
        /// <summary>
        /// Endpoint cache read by ParseEndpoint and GetEndpoints; ParseEndpoint asks
        /// DiscoverEndPoints to run when this is null or empty.
        /// </summary>
        [NonSerialized]
        private EndpointDescriptionCollection m_endpoints;
        /// <summary>
        /// Current user identity, set by SetCredentials, PromptForUserIdentity,
        /// LoadSavedCredentials and LoadConnectionInfo, read by SaveConnectionInfo and handed back
        /// by M_session_RenewUserIdentity.
        /// </summary>
        [NonSerialized]
        private IUserIdentity m_identity = null;
        /// <summary>
        /// Restored from the third line of the credential file by GetSavedCredentials and written
        /// back as that same line by SaveCredentials; an empty line in the file leaves it
        /// untouched.
        /// </summary>
        [NonSerialized]
        private ConfiguredEndpoint m_defaultendpoint = null;

        private bool m_resubscribeonconnect_savedvalue = true;
        private int m_unknownCounter = 0;
        /// <summary>
        /// One-shot countdown timer: created on "ReconnectStart", re-armed each second by
        /// timercallback, and disposed on "ReconnectComplete" or when the state becomes
        /// Disconnected.
        /// </summary>
        [NonSerialized]
        private System.Threading.Timer m_countdowntimer;

        private object m_monitorlock = new object();

        /// <summary>
        /// Filled by LoadCertificate, either from the configured certificate or from the one found
        /// after loading the server configuration section.
        /// </summary>
        [NonSerialized]
        private X509Certificate2 m_certificate = null;
        
        /// <summary>
        /// Flags value; Objects is the starting browse scope.
        /// </summary>
        private UaBrowseType m_browseType = UaBrowseType.Objects;

        /// <summary>
        /// Mimic wrapper around the diagnostics branch that CreateDiagnosticBranch builds;
        /// SetupInternalDiagnosticItems browses it until it returns children.
        /// </summary>
        private UABranchMimicOLD serverdiagnosticbranch = null;
        /// <summary>
        /// Maps an inner ExpertItem identifier to the mimic item that wraps it; filled by
        /// AddItemsToSubscriptionManager, SubscribeToItems and ReadXml, and read when
        /// "SubscriptionUpdate" arrives. Registering the same identifier again replaces the earlier
        /// mimic item.
        /// </summary>
        private Dictionary<string, UAItemMimic> LookupTable = new Dictionary<string, UAItemMimic>();
        /// <summary>
        /// Keyed by the diagnostic type parsed from each item's original name; built by
        /// SetupInternalDiagnosticItems. An empty dictionary is how Connect and the
        /// "ServerConnection" handler decide that setup still has to run.
        /// </summary>
        private Dictionary<DiagnosticItem.DefaultDiagnosticItemTypes, UAItemMimic> MimicDiagnosticItems = new Dictionary<DiagnosticItem.DefaultDiagnosticItemTypes, UAItemMimic>();
        /// <summary>
        /// Appended with the mimic items of each "Done" event from the inner server.
        /// </summary>
        private List<EItem> DoneItemstoSend = new List<EItem>();
        private int ireadcounter = 0;
        /// <summary>
        /// Guards the empty-check and setup of MimicDiagnosticItems, so Connect and the
        /// "ServerConnection" handler do not both build it; Monitor locks are re-entrant, so the
        /// nested lock inside SetupInternalDiagnosticItems does not block.
        /// </summary>
        private object m_diagnosticlock = new object();

        /// <summary>
        /// The setter casts, so assigning any ServerOptions that is not a UAServerMimicOptions
        /// throws InvalidCastException.
        /// </summary>
        public override ServerOptions Options { get => UAMimicOptions; set => UAMimicOptions = (UAServerMimicOptions)value; }
        /// <summary>
        /// Inner server created in Initialize; most overrides below dereference it, so they throw
        /// NullReferenceException on an instance built with the parameterless constructor until
        /// ReadXml has run.
        /// </summary>
        public UAServerOLD TheExpertServer { get; set; }

        /// <summary>
        /// Identifier used as the root node name for Browse and the diagnostics branch, and copied
        /// into ProgID and Description by CreateCOMServerInfo; it must be set before Initialize
        /// runs.
        /// </summary>
        public string TheMimicID
        {
            get;
            private set;
        } = null;

        /// <summary>
        /// Shares the inner server's manager, so items queued here land in the same pending set as
        /// the inner server's own items.
        /// </summary>
        public override EServer.PendingSubscriptionManager SubscriptionManager
        {
            get
            {
                return this.TheExpertServer.SubscriptionManager;
            }
            set
            {
                this.TheExpertServer.SubscriptionManager = value;
            }
        }

        /// <summary>
        /// While the inner server is connected, that only proves the link to the intermediate
        /// server, so the answer comes from the cached Connected diagnostic item instead; a missing
        /// item or a non-bool value gives false. When the inner server is not connected this
        /// returns its value, which is false.
        /// </summary>
        public override bool Connected
        {
            get
            {
                if (TheExpertServer.Connected)
                {
                    if (MimicDiagnosticItems.ContainsKey(DiagnosticItem.DefaultDiagnosticItemTypes.Connected) && MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.Connected].Properties.Value is bool)
                        return (bool)MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.Connected].Properties.Value;
                    else
                        return false;
                }
                else
                    return TheExpertServer.Connected;
            }
            set
            {
                // Raises "ServerConnection" only on a real change, so repeated Connected
                // diagnostic updates with the same value raise no event.
                if(this._Connected!=value)
                {
                    this._Connected = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("ServerConnection"));
                }
            }
        }

        /// <summary>
        /// Same rule as Connected: while the inner server is connected, the cached IsReconnecting
        /// diagnostic item decides, and a missing or non-bool value gives false; otherwise the
        /// inner server's flag is returned.
        /// </summary>
        public override bool IsReconnecting
        {
            get
            {
                if (TheExpertServer.Connected)
                {
                    if (MimicDiagnosticItems.ContainsKey(DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting) && MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting].Properties.Value is bool)
                        return (bool)MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting].Properties.Value;
                    else
                        return false;
                }
                else
                    return TheExpertServer.IsReconnecting;
            }

            // Writes only to the inner server, so while it is connected the getter still reports
            // the diagnostic item rather than this value.
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.IsReconnecting = value;
            }
        }

        /// <summary>
        /// This and the following flag properties forward to the inner server; the setters skip the
        /// write when it is null, while the getters dereference it directly.
        /// </summary>
        public override bool ResubscribeOnConnect
        {
            get
            {
                return this.TheExpertServer.ResubscribeOnConnect;
            }
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.ResubscribeOnConnect = value;
            }
        }

        public override bool RunStartSequence
        {
            get
            {
                return this.TheExpertServer.RunStartSequence;
            }
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.RunStartSequence = value;
            }
        }

        public override bool StartSequenceInitializing
        {
            get
            {
                return this.TheExpertServer.StartSequenceInitializing;
            }
            set
            {
                this.TheExpertServer.StartSequenceInitializing = value;
            }
        }

        public override bool AutoMonitorServer
        {
            get
            {
                return this.TheExpertServer.AutoMonitorServer;
            }
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.AutoMonitorServer = value;
            }
        }

        public override bool AutoReconnect
        {
            get
            {
                return this.TheExpertServer.AutoReconnect;
            }
            set
            {
                if (TheExpertServer != null)
                    TheExpertServer.AutoReconnect = value;
            }
        }

        /// <summary>
        /// Returns the inner server's list, so ClearSubscriptions walks the inner server's
        /// subscriptions.
        /// </summary>
        public override List<ISubscription> Subscriptions
        {
            get
            {
                return this.TheExpertServer.Subscriptions;
            }
        }

        public override EComputer Computer
        {
            get
            {
                return base.Computer;
            }
            // Keeps the inner server's Computer in step, since its browse paths and error texts
            // are built from the computer too.
            set
            {
                base.Computer = value;
                if (TheExpertServer != null)
                    TheExpertServer.Computer = value;
            }
        }

        public ConfiguredEndpoint DefaultEndpoint
        {
            get
            {
                return this.m_defaultendpoint;
            }
            set
            {
                this.m_defaultendpoint = value;
            }
        }
        public X509Certificate2 Certificate
        {
            get
            {
                return this.m_certificate;
            }
            set
            {
                this.m_certificate = value;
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
        /// True when the per-computer, per-port credential file exists; building its name needs
        /// Computer and Url to be set.
        /// </summary>
        public bool HasSavedCredentials
        {
            get
            {
                return File.Exists(GetConnectionSettingsFileName());
            }
        }


        public bool CommunicationOpen
        {
            get
            {
                return this.m_communicationopen;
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
        /// Name of the current process executable without extension, computed once when the type is
        /// first used.
        /// </summary>
        private static string m_sessioname = Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);


        /// <summary>
        /// Backing store for Options.
        /// </summary>
        private UAServerMimicOptions UAMimicOptions = new UAServerMimicOptions();

        /// <summary>
        /// RestartOnDisconnect makes Disconnect call a restart method on the inner server first,
        /// and KillProcessOnDisconnect is passed as an argument to that call.
        /// </summary>
        [Serializable]
        public class UAServerMimicOptions : ServerOptions
        {
            public bool RestartOnDisconnect { get; set; } = false;
            public bool KillProcessOnDisconnect { get; set; } = false;

            public UAServerMimicOptions() { }
        }

        /// <summary>
        /// Quality words are decoded by GetQualityCode: the value masked with OPC_STATUS_MASK
        /// selects the status constant, and the low two bits masked with OPC_LIMIT_MASK select the
        /// limit constant.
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
        /// Flag values so scopes can be combined, for example Objects | Views gives 10.
        /// </summary>
        [Flags]
        public enum UaBrowseType : int
        {
            Objects = 2,
            Types = 4,
            Views = 8,
            Root = 16,
        }

        /// <summary>
        /// Used by XmlSerializer; it leaves TheExpertServer null and TheMimicID unset until ReadXml
        /// supplies both through Initialize.
        /// </summary>
        public UAServerMimicOLD()
            : base((Resource)null, null)
        {
        }

        public UAServerMimicOLD(Resource parent, Opc.Uaold.ApplicationDescription serverdescription, string mimicserverid)
            : base(parent, null)
        {
            // Checked before any state is touched, so a null description leaves the object
            // untouched.
            if (serverdescription == null) throw new ArgumentNullException("serverdescription");
            // Must precede Initialize, because CreateCOMServerInfo copies TheMimicID into ProgID
            // and Description.
            this.TheMimicID = mimicserverid;
            Initialize(serverdescription);
        }

        /// <summary>
        /// Relays inner-server events to this server: item changes are translated to mimic items,
        /// state changes are copied, connection changes trigger diagnostic setup or refresh, "Done"
        /// lists are translated, and the reconnect countdown is copied. Unlisted property names are
        /// dropped and not raised again.
        /// </summary>
        private void TheExpertServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SubscriptionUpdate":
                    {
                        // Updates that arrive while the inner server is down are dropped.
                        if (!TheExpertServer.Connected)
                            return;

                        // The inner server passes the list of changed inner items as the sender.
                        List<EItem> changeditems = sender as List<EItem>;
                        List<EItem> itemstosend = new List<EItem>();
                        foreach (EItem changed in changeditems)
                        {
                            UAItemMimic mimicitem;
                            // Inner items that were never registered through this class have no
                            // mimic counterpart and are skipped.
                            if (!LookupTable.TryGetValue(changed.GetItemIdentifier(), out mimicitem))
                                continue;

                            // Compared against the lowercased branch name because
                            // CreateDiagnosticBranch lowercases the diagnostics part of its node
                            // name; only UAItem instances on that path update State or Connected.
                            if (changed.BrowsePath.Contains(VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString().ToLower()))
                            {
                                if (changed is UAItem)
                                    UpdateAndCheckDiagnosticItem(changed);
                            }

                            // A mimic item whose status flag bits equal 20 is forwarded only while
                            // Connected reports true; an item with any other flag value is
                            // forwarded at once.
                            if (mimicitem.Properties.StatusCode.FlagBits == 20u)
                            {
                                if (Connected)
                                    itemstosend.Add(mimicitem);
                            }
                            else
                                itemstosend.Add(mimicitem);
                        }
                        // Only raises the data-changed event when at least one registered item
                        // changed.
                        if (itemstosend.Count > 0)
                        {
                            SubscriptionDataChanged(null, itemstosend);
                        }
                    }
                    break;
                // Copies State and BState and refreshes the ServerState and Connected diagnostic
                // items for the five handled states; None and PartialDisconnect change nothing
                // here.
                case "ServerState":
            
                    Debug.WriteLine(string.Format("Expert UA server state change {0}. State={1}.  BaseState={2}", BrowsePath , this.TheExpertServer.State, TheExpertServer.BState));                    
                    switch (this.TheExpertServer.State)
                    {
                        case ServerState.Disconnected:
                            State = TheExpertServer.State;
                            BState = TheExpertServer.BState;
                            UpdateFromExpertStateChange();
                                
                            break;
                        case ServerState.Asynchronous:
                            State = TheExpertServer.State;
                            BState = TheExpertServer.BState;
                            UpdateFromExpertStateChange();
                            break;
                        case ServerState.Synchronous:
                            State = TheExpertServer.State;
                            BState = TheExpertServer.BState;
                            UpdateFromExpertStateChange();
                            break;
                        case ServerState.Fail:
                            State = TheExpertServer.State;
                            BState = TheExpertServer.BState;
                            UpdateFromExpertStateChange();
                            break;
                        case ServerState.Reconnecting:
                            State = TheExpertServer.State;
                            BState = TheExpertServer.BState;
                            UpdateFromExpertStateChange();
                            break;
                        case ServerState.None:
                            break;
                        case ServerState.PartialDisconnect:
                            break;
                        default:
                            break;
                    }
                    sender = this;
                    break;
                // The sender is the inner server; only a transition to connected does work here,
                // and a transition to disconnected is ignored.
                case "ServerConnection":
                    Debug.WriteLine(string.Format("Expert UA ServerConnection change {0}. Connected={1}.", (sender as EServer).BrowsePath, (sender as EServer).Connected));
                        if ((sender as EServer).Connected)
                        {

                            lock (m_diagnosticlock)
                            {
                                // The first time the inner server connects, the diagnostic items
                                // are browsed and subscribed; on later connections the existing
                                // ones are only read again.
                                if (this.MimicDiagnosticItems.Count == 0)
                                {
                                    // Copied first so that the paths built while setting up the
                                    // diagnostics use the same separator as the inner server.
                                    DirectoryPathSeparator = TheExpertServer.DirectoryPathSeparator;
                                    
                                    SetupInternalDiagnosticItems();
                                }
                                else
                                {
                                    // Goes through this class's ReadItems, which requires each
                                    // value in the list to be a UAItemMimic.
                                    ReadItems(MimicDiagnosticItems.Values.Cast<EItem>().ToList());
                                    
                                }
                            }
                        }

                    break;
                
                // Each inner item's Tag must hold its UAItemMimic; the translated list replaces
                // the sender before the event is raised again, so listeners see mimic items.
                case "Done":
                    {
                        List<EItem> sendtheseitems = new List<EItem>();
                        foreach (EItem t in sender as List<EItem>)
                        {
                            UAItemMimic sendtheitem = t.Tag as UAItemMimic;
                            sendtheseitems.Add(sendtheitem);
                            DoneItemstoSend.Add(sendtheitem);

                        }
                        sender = sendtheseitems;
                        OnPropertyChanged(sender, e);
                    }
                    break;
                // Copies the inner countdown and raises the event again with this server as
                // sender.
                case "ReconnectState":
                    ReconnectingIn = TheExpertServer.ReconnectingIn;
                    OnPropertyChanged(this, e);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Writes the inner server's state (as its int value) and its Connected flag into the
        /// cached diagnostic items, stamps them with local time, and pushes them in one
        /// SendDiagnosticUpdate. Items not yet in MimicDiagnosticItems are left out, so before
        /// diagnostic setup the update list is empty.
        /// </summary>
        private void UpdateFromExpertStateChange ()
        {
            List<EItem> TheItemstoSend = new List<EItem>();

            if (MimicDiagnosticItems.ContainsKey(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState))
            {
                EItem updateDI;
                updateDI = MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.ServerState];


                updateDI.Properties.Value = (int)TheExpertServer.State;
                updateDI.Properties.SourceTimestamp = DateTime.Now;
                TheItemstoSend.Add(updateDI);
            }

            if (MimicDiagnosticItems.ContainsKey(DiagnosticItem.DefaultDiagnosticItemTypes.Connected))
            {
                EItem updateConnected;
                updateConnected = MimicDiagnosticItems[DiagnosticItem.DefaultDiagnosticItemTypes.Connected];

                updateConnected.Properties.Value = TheExpertServer.Connected;
                updateConnected.Properties.SourceTimestamp = DateTime.Now;

                TheItemstoSend.Add(updateConnected);
            }
            SendDiagnosticUpdate(null,TheItemstoSend);
        }

        /// <summary>
        /// Parses the item's original name into a diagnostic type, and Enum.Parse throws
        /// ArgumentException for a name that is not a member. Only ServerState and Connected change
        /// this server; the method returns false only when a Connected item holds false, and true
        /// in every other case.
        /// </summary>
        private bool UpdateAndCheckDiagnosticItem(EItem itemchanged)
        {
            DiagnosticItem.DefaultDiagnosticItemTypes tagtype = (DiagnosticItem.DefaultDiagnosticItemTypes)Enum.Parse(typeof(DiagnosticItem.DefaultDiagnosticItemTypes), itemchanged.GetOriginalName);
            switch (tagtype)
            {
                case DiagnosticItem.DefaultDiagnosticItemTypes.NonDefault:                    
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.Host:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownError:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.LastKnownErrorCode:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerState:
                    {
                        // Enum.IsDefined accepts the enum's underlying integer type or a name
                        // string; UpdateFromExpertStateChange stores an int here, and a value that
                        // is not defined is ignored.
                        if (Enum.IsDefined(typeof(ServerState), itemchanged.Properties.Value))
                        {
                            // Parsing the ToString form handles both a numeric value such as 2 and
                            // a member name.
                            ServerState s = (ServerState)Enum.Parse(typeof(ServerState), itemchanged.Properties.Value.ToString());
                            Debug.WriteLine(string.Format("Mimic'd server state item update for server {0}. State:{1}", BrowsePath, s.ToString()));
                            State = s;
                            
                        }
                    }
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServer:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.PrimaryServerUpTime:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.SuccessfulConnections:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerStatus:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.Failover:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ServerIdentifier:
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
                case DiagnosticItem.DefaultDiagnosticItemTypes.Connected:
                    {
                        if (itemchanged.Properties.Value is bool)
                        {
                            bool connected = (bool)itemchanged.Properties.Value;
                            Debug.WriteLine(string.Format("Mimic'd server connected item update for server {0}. State:{1}", BrowsePath, connected.ToString()));
                            Debug.WriteLine("Expert server Connected: "+TheExpertServer.Connected.ToString());
                            // Goes through the Connected setter, so "ServerConnection" is raised
                            // only when the value actually changes.
                            this.Connected = connected;
                            if (connected == false)
                                return false;
                        }
                    }
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.IsReconnecting:
                    break;
                case DiagnosticItem.DefaultDiagnosticItemTypes.ReconnectingTime:
                    break;
                default:
                    break;
            }
            return true;
        }


        /// <summary>
        /// Sets up identity, names and paths from the description, then creates the inner server
        /// and attaches the relay handler. The first discovery URL is lowercased, so a description
        /// without URLs throws NullReferenceException here.
        /// </summary>
        private void Initialize(Opc.Uaold.ApplicationDescription serverdescription)
        {
            Url = serverdescription.DiscoveryUrls.FirstOrDefault().ToLower();
            // Milliseconds; later handed to the inner server in Connect and used as the retry
            // pause in SetupInternalDiagnosticItems.
            ServerSleepRate = 1000;
            System.UriBuilder uriBuilder = new System.UriBuilder(Url);
            
            // Provisional path from the URL's host; it is replaced below when a Computer is
            // already attached.
            BrowsePath = new Opc.URL(Url).HostName + DirectoryPathSeparator + Url;
            // With application name "Srv" and Url "U", UserFriendlyName becomes "Srv (U)" and
            // GuiFriendlyName becomes "U (Srv)"; without a name only UserFriendlyName is set, to
            // Url.
            if (serverdescription.ApplicationName != null)
            {
                UserFriendlyName = (serverdescription.ApplicationName.Text + " (" + Url + ")");
                GuiFriendlyName = (Url + " (" + serverdescription.ApplicationName.Text + ")");
            }
            else
                UserFriendlyName = Url;
            

            // With a Computer, the path is rooted at the computer's friendly name and the
            // directory path extends the computer's own.
            if (Computer != null) 
            {
                BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + Url; 
                DirectoryPath.AddRange(Computer.DirectoryPath); 
                DirectoryPath.Add(new BrowseObject(GetType(), Url));
            }
            CreateCOMServerInfo();
            // The inner server is built from the same description, so it targets the same URL.
            TheExpertServer = new UAServerOLD(Parent, serverdescription);
            // Removing before adding keeps the handler attached exactly once, even when Initialize
            // runs again from ReadXml.
            TheExpertServer.PropertyChanged -= TheExpertServer_PropertyChanged;
            TheExpertServer.PropertyChanged += TheExpertServer_PropertyChanged;
        }

        /// <summary>
        /// Builds the path next to the executing assembly: "UACredentials-" plus the computer's
        /// BrowsePath, a dash and the URL port, with ".txt"; a computer "PC1" and port 4840 give
        /// "UACredentials-PC1-4840.txt". Computer must be set.
        /// </summary>
        private string GetConnectionSettingsFileName()
        {
            string path = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            // CodeBase is URI-formatted, so escaped characters such as %20 must be turned back
            // into spaces before Path calls see the path.
            string localpath = Uri.UnescapeDataString(uri.Path);
            localpath = Path.GetDirectoryName(localpath);
            string combinedname = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();
            localpath = Path.Combine(localpath, "UACredentials-" + combinedname + ".txt");
            return localpath;
        }

        /// <summary>
        /// Creates an AppID only once, so a value already set is kept; ProgID and Description come
        /// from TheMimicID, so it must be set first.
        /// </summary>
        private void CreateCOMServerInfo()
        {
            if (AppID == Guid.Empty)
                AppID = Guid.NewGuid();
            ProgID = TheMimicID;
            Description = TheMimicID + " via " + Url;
        }

        internal void SetCredentials(IUserIdentity identitytoken)
        {
            m_identity = identitytoken;
        }

        /// <summary>
        /// Rejects every certificate error reported through this handler and logs its status code
        /// and additional information.
        /// </summary>
        private void CertificateValidator_CertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
        {
            e.Accept = false;
            Debugging.LogTrace.WriteError(string.Format("An error occurred validating the certificate for the {0} server. The error was: ", UserFriendlyName));
            Debugging.LogTrace.WriteError("StatusCode: " + e.Error.StatusCode.ToString());
            Debugging.LogTrace.WriteError("AdditionalInfo: " + e.Error.AdditionalInfo);
        }


        /// <summary>
        /// Loads the client certificate from the Windows certificate store.
        /// </summary>
        /// <returns></returns>
        private X509Certificate2 LoadCertificate()
        {

            // When no application certificate is configured, loads the configuration section from
            // the executable path, calls CheckApplicationInstanceCertificate, finds the
            // certificate, and copies the application URI, name, product URI and certificate
            // identifier into m_configuration while keeping its type as Client. Otherwise the
            // configured certificate is looked up directly.
            if (m_configuration.SecurityConfiguration.ApplicationCertificate == null)
            {
                ApplicationInstance app = new ApplicationInstance();
                app.ConfigSectionName = "OPCExpert.UA.PluginServer";
                app.ApplicationType = ApplicationType.Server;
                string configfilelocation = GetConfigurationFileLocation();
                var config = app.LoadApplicationConfiguration(configfilelocation, false);
                app.CheckApplicationInstanceCertificate(false, 2048);
                m_certificate = config.SecurityConfiguration.ApplicationCertificate.Find(true);
                m_configuration.ApplicationUri = config.ApplicationUri;
                m_configuration.ApplicationName = config.ApplicationName;
                // The section was loaded as a Server application, but m_configuration keeps the
                // client role.
                m_configuration.ApplicationType = ApplicationType.Client;
                m_configuration.ProductUri = config.ProductUri;
                m_configuration.SecurityConfiguration.ApplicationCertificate = new CertificateIdentifier(m_certificate);

            }
            else
                m_certificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find(true);
            return m_certificate;
        }

        /// <summary>
        /// Returns the executable path as given in the first command-line argument; both
        /// configuration loaders pass it as the file to load.
        /// </summary>
        private string GetConfigurationFileLocation()
        {
            string mainmodule = System.Environment.GetCommandLineArgs()[0];
            return mainmodule;
        }
        /// <summary>
        /// Matches by comparing each cached endpoint's ConfiguredEndpoint text with the stored
        /// string, as written by SaveCredentials; returns null when nothing matches. An empty cache
        /// first triggers discovery.
        /// </summary>
        private ConfiguredEndpoint ParseEndpoint(string endpoint)
        {
            if (m_endpoints == null || m_endpoints.Count == 0)
                DiscoverEndPoints(false);

            EndpointDescription temp = m_endpoints.FirstOrDefault(e => new ConfiguredEndpoint(null, e).ToString() == endpoint);
            if (temp == null)
                return null;

            ConfiguredEndpoint ee = new ConfiguredEndpoint(null, temp);
            return ee;
        }

        /// <summary>
        /// Runs after every connect attempt; when Connected (and so the Connected diagnostic item)
        /// is not true, the server is marked Fail with BState None.
        /// </summary>
        private void DoneConnect()
        {
            LogTrace.WriteInfo("17042510 - Entering done connect for: "+UserFriendlyName);
            if (!Connected)
            {
                BState = BaseState.None;
                State = ServerState.Fail;
            }
        }

        private void RefreshCache()
        {
        }

        /// <summary>
        /// The update rate is copied into a local because the inner overload takes it by ref; any
        /// change it makes is not written back to the template.
        /// </summary>
        private ISubscription AddSubscription(ISubscription subscription)
        {
            int sUpdateRate = subscription.UpdateRate;

            return AddSubscription(subscription.Name, subscription.Enabled, ref sUpdateRate);
        }

        /// <summary>
        /// Same copy as above; exists is passed through by ref so the caller learns whether the
        /// subscription was already there.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int sUpdateRate = template.UpdateRate;

            return AddSubscription(template.Name, template.Enabled, ref sUpdateRate, ref exists);
        }

        /// <summary>
        /// Only the four listed status codes count as a disconnection; every other code returns
        /// false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {            
            bool disconnected = false;
            switch (errorcode)
            {
                case 0x800D0000:
                case 0x80131622:
                case 0x808A0000:
                case 0x80AE0000:
                    disconnected = true;
                    break;
                default: break;
            }
            return disconnected;
        }


        /// <summary>
        /// Shows Waiting while the inner server discovers endpoints and resets to None afterwards;
        /// if the inner call throws, BState stays Waiting.
        /// </summary>
        public bool DiscoverEndPoints(bool silent)
        {
            BState = BaseState.Waiting;
          
            bool result = TheExpertServer.DiscoverEndPoints(silent);
            BState = BaseState.None;
            return result;
        }

        /// <summary>
        /// For a computer that is not local, each endpoint whose host differs from Url's host
        /// (compared case-insensitively) gets its host replaced by Computer.BrowsePath, keeping
        /// scheme, port and path, and a warning is logged and queued. Each discovery URL with a
        /// differing host is rewritten the same way and uppercased.
        /// </summary>
        private void CheckForValidEndpointUrls(EndpointDescriptionCollection m_endpoints)
        {
            Uri uri = new Uri(Url);
            bool presentedMessage = false;
            foreach (EndpointDescription des in m_endpoints)
            {
                Uri endpointUri = new Uri(des.EndpointUrl);

                if (endpointUri.Host.ToLower() != uri.Host.ToLower() && !Computer.IsLocal)
                {
                    LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + endpointUri.Host + " instead of: " + Computer.BrowsePath);
                    if (!presentedMessage)
                    {
                        string warningmessage = string.Format(@"OPC Expert encountered a problem with the endpoint url returned from the ""{0}"" server." + Environment.NewLine +
                                                        @"The computer name in the url returned from the UA server running on the ""{1}"" computer does not match the computer name in OPC Expert." + Environment.NewLine + Environment.NewLine +
                                                        "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine +
                                                        "Computer name from the UA discovery server: " + endpointUri.Host + Environment.NewLine + Environment.NewLine +
                                                        @"OPC Expert will automatically update the discovery url with ""{1}""", UserFriendlyName, Computer.BrowsePath);
                        ResourceInfo resourceinfo = new ResourceInfo(UserFriendlyName, Computer.BrowsePath);
                        resourceinfo.Source = GetType().Name;
                        resourceinfo.MessageLevel = Resources.ResourceInfo.Level.Warning;
                        resourceinfo.Description = warningmessage;

                        LogTrace.WriteWarning(warningmessage);
                        this.ResourceInfo.Enqueue(resourceinfo);
                        presentedMessage = true;
                    }
                    UriBuilder p = new UriBuilder(Url);
                    p.Host = p.Host.ToUpper();
                    

                    UriBuilder compidentifier = new UriBuilder(p.Scheme, Computer.BrowsePath, p.Port, p.Path);
                    des.EndpointUrl = new UriBuilder(endpointUri.Scheme, Computer.BrowsePath, endpointUri.Port, endpointUri.LocalPath).Uri.AbsoluteUri;
                }

                // Iterates over a copy so the assignment by index below does not invalidate the
                // enumerator.
                foreach (String uriString in des.Server.DiscoveryUrls.ToList())
                {
                    Uri endpointDiscoveryUri = new Uri(uriString);
                    if (endpointDiscoveryUri.Host.ToLower() != uri.Host.ToLower() && !Computer.IsLocal)
                    {
                        des.Server.DiscoveryUrls[des.Server.DiscoveryUrls.IndexOf(uriString)] = new UriBuilder(endpointDiscoveryUri.Scheme, Computer.BrowsePath, endpointDiscoveryUri.Port, endpointDiscoveryUri.LocalPath).Uri.AbsoluteUri.ToUpper();
                    }
                }
            }

        }

        /// <summary>
        /// Single-endpoint form of the check above: a non-local computer with a mismatched host
        /// gets a queued warning and its endpoint URL rewritten to use Computer.BrowsePath; the
        /// same object is returned either way.
        /// </summary>
        private EndpointDescription CheckForValidEndpointUrl(EndpointDescription endpoint)
        {
            Uri uri = new Uri(Url);
            bool presentedMessage = false;
            Uri endpointUri = new Uri(endpoint.EndpointUrl);

            if (endpointUri.Host.ToLower() != uri.Host.ToLower() && !Computer.IsLocal)
            {
                LogTrace.WriteWarning("Endpoint for UA Server host name is incorrect: " + endpointUri.Host + " instead of: " + Computer.BrowsePath);
                if (!presentedMessage)
                {
                    string warningmessage = string.Format(@"OPC Expert encountered a problem with the endpoint url returned from the ""{0}"" server." + Environment.NewLine +
                                                    @"The computer name in the url returned from the UA server running on the ""{1}"" computer does not match the computer name in OPC Expert." + Environment.NewLine + Environment.NewLine +
                                                    "Computer name in OPC Expert: " + Computer.BrowsePath + Environment.NewLine +
                                                    "Computer name from the UA discovery server: " + endpointUri.Host + Environment.NewLine + Environment.NewLine +
                                                    @"OPC Expert will automatically update the discovery url with ""{1}""", UserFriendlyName, Computer.BrowsePath);
                  
                    ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.BrowsePath);
                    info.Source = GetType().Name;
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = warningmessage;

                    LogTrace.WriteWarning(warningmessage);
                    this.ResourceInfo.Enqueue(info);
                    presentedMessage = true;
                }
                
                endpoint.EndpointUrl = new UriBuilder(endpointUri.Scheme, Computer.BrowsePath, endpointUri.Port, endpointUri.LocalPath).Uri.AbsoluteUri;
            }
            return endpoint;
        }

        /// <summary>
        /// No properties are fetched here; it always reports success.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return true;
        }

        /// <summary>
        /// Builds an opc.tcp discovery URL on a fixed port with a lowercased path; a null or empty
        /// computer name becomes localhost.
        /// </summary>
        public static string CreateExpertUADiscoveryUrl(string computer)
        {
            string localhostorcomputer = (string.IsNullOrEmpty(computer)) ? "localhost" : computer;
            string appendportly = "opc.tcp://" + localhostorcomputer + ":57888" + "/OpcExpert".ToLower();
            return appendportly;
        }

        /// <summary>
        /// Every item must be a UAItemMimic, or the foreach cast throws InvalidCastException. Each
        /// inner item is rebound to the inner server and registered in LookupTable before the inner
        /// items are queued, so that later "SubscriptionUpdate" events can be translated back.
        /// </summary>
        internal override void AddItemsToSubscriptionManager(int updaterate, List<EItem> items)
        {
            List<EItem> tovalidate = new List<EItem>();

            foreach (UAItemMimic uaitem in items)
            {
                uaitem.ExpertItem.Server = TheExpertServer;
                uaitem.ExpertItem.Parent = TheExpertServer;
                LookupTable[uaitem.ExpertItem.GetItemIdentifier()] = uaitem;
                tovalidate.Add(uaitem.ExpertItem);
            }
            SubscriptionManager.AddItems(updaterate, tovalidate);
        }

        /// <summary>
        /// Logs the subscription's new status and its publishing and keep-alive counters.
        /// </summary>
        private void Innersubscription_StateChanged(Subscription subscription, SubscriptionStateChangedEventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionOLD.StateChanged: "
                + e.Status.ToString() + System.Environment.NewLine +
                "PublishingInterval:" + subscription.PublishingInterval.ToString() + System.Environment.NewLine +
                "PublishingStopped: " + subscription.PublishingStopped.ToString() + System.Environment.NewLine +
                "CurrentKeepAliveCount: " + subscription.CurrentKeepAliveCount.ToString() + System.Environment.NewLine +
                "CurrentLifetimeCount: " + subscription.CurrentLifetimeCount.ToString() + System.Environment.NewLine
                );
        }

        /// <summary>
        /// The sender must be a Subscription; its counters are logged with the event arguments.
        /// </summary>
        private void Innersubscription_PublishStatusChanged(object sender, EventArgs e)
        {
            LogTrace.WriteInfo("UASubscriptionOLD.PublishStatusChanged: "
                + e + System.Environment.NewLine +
                "PublishingInterval:" + (sender as Subscription).PublishingInterval.ToString() + System.Environment.NewLine +
                "PublishingStopped: " + (sender as Subscription).PublishingStopped.ToString() + System.Environment.NewLine +
                "CurrentKeepAliveCount: " + (sender as Subscription).CurrentKeepAliveCount.ToString() + System.Environment.NewLine +
                "CurrentLifetimeCount: " + (sender as Subscription).CurrentLifetimeCount.ToString() + System.Environment.NewLine
                );

        }

        /// <summary>
        /// Reads through the inner items and copies each result back by index, so this relies on
        /// the inner ReadItems keeping list order and length; every item must be a UAItemMimic.
        /// </summary>
        public override void ReadItems(List<EItem> items)
        {
            if (items.Count == 0) return;
            
            List<EItem> toread = new List<EItem>();
            foreach (UAItemMimic m in items)
            {
                toread.Add(m.ExpertItem);
            }
            TheExpertServer.ReadItems(toread);

            for (int i = 0; i < toread.Count; i++)
            {
                items[i].SetProperties(toread[i].Properties);
            }
        }

        /// <summary>
        /// Returns an empty list when nothing was passed or Connected is false; otherwise it
        /// returns the caller's items in the same order, with their ResultID taken from the inner
        /// write.
        /// </summary>
        public override List<EItem> WriteItems(List< ItemContainer> itemstowrite)
        {
            List<EItem> c = new List<EItem>();

            if (itemstowrite.Count == 0)
                return new List<EItem>();
            if (!Connected)
                return new List<EItem>();

            List<ItemContainer> tempwrite = new List<ItemContainer>();
            foreach (ItemContainer t in itemstowrite)
            {
                // Each container is rebuilt around the inner item, carrying over value, quality
                // and both timestamps.
                ItemContainer toadd = new ItemContainer(((UAItemMimic)t.Item).ExpertItem, t.Value, t.Quality, t.SourceTimeStamp, t.ServerTimeStamp);
                tempwrite.Add(toadd);

                c.Add(t.Item);
            }
            List<EItem> intermediates = TheExpertServer.WriteItems(tempwrite);
            for (int i = 0; i < intermediates.Count; i++)
            {
                // Copies ResultID by index from the rebuilt container's inner item to the caller's
                // item.
                itemstowrite[i].Item.Properties.ResultID = tempwrite[i].Item.Properties.ResultID;
            }
            return c;
        }

        /// <summary>
        /// Like AddItemsToSubscriptionManager, but subscribes through the inner server right away;
        /// updaterate may be adjusted by the inner call and is returned through ref. An empty list
        /// succeeds without a call.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> items, ref int updaterate)
        {
            if (items.Count == 0) return true;
            List<EItem> tovalidate = new List<EItem>();

            foreach (UAItemMimic item in items)
            {                
                item.ExpertItem.Server = TheExpertServer;
                item.ExpertItem.Parent = TheExpertServer;
                LookupTable[item.ExpertItem.GetItemIdentifier()] = item;
                tovalidate.Add(item.ExpertItem);
            }
            bool result=TheExpertServer.SubscribeToItems(tovalidate, ref updaterate);
            return result;
        }


        /// <summary>
        /// Unsubscribes the inner items first, then lets the base class remove the mimic items;
        /// every item must be a UAItemMimic.
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> items, bool bDeleteSubscription)
        {
            List<EItem> tounsub = new List<EItem>();
            foreach (EItem item in items)
                tounsub.Add((item as UAItemMimic).ExpertItem);

            TheExpertServer.UnSubscribeToItems(tounsub, bDeleteSubscription);
            base.UnSubscribeToItems(items, bDeleteSubscription);
            
        }
        /// <summary>
        /// Always reports success and clears IsMonitoring regardless of what the inner call did.
        /// </summary>
        public override bool StopMonitoring()
        {
            TheExpertServer.StopMonitoring();
            IsMonitoring = false;
            return true;
        }
        /// <summary>
        /// With RestartOnDisconnect set, first calls the RestartService method under the
        /// _ExpertSystem node of the inner server. Any exception from that call is swallowed, so
        /// the disconnect itself always proceeds. Afterwards the inner state is copied and the
        /// diagnostic items are refreshed.
        /// </summary>
        public override void Disconnect()
        {
            if(UAMimicOptions.RestartOnDisconnect)
            {
                Opc.Uaold.ReferenceDescription dr = UAServerOLD.CreateReferenceDescription(2, "_System->_ExpertSystem", "_ExpertSystem");
                UABranchOLD branch = new UABranchOLD(TheExpertServer, dr);
                Opc.Uaold.ReferenceDescription methodref = UAServerOLD.CreateReferenceDescription(3, "_System->_ExpertSystem.RestartService", "RestartService");
                UAItemOLD method = new UAItemOLD(branch, methodref);

                try
                {
                    // KillProcessOnDisconnect is the method's input argument.
                    TheExpertServer.CallMethod(branch, method, UAMimicOptions.KillProcessOnDisconnect,5);
                }
                catch(Exception)
                {

                }
            }

            TheExpertServer.Disconnect();
            State = TheExpertServer.State;
            BState = TheExpertServer.BState;
            UpdateFromExpertStateChange();
        }

        public override bool StartMonitoring()
        {            
            return TheExpertServer.StartMonitoring();
        }

        /// <summary>
        /// Only acts while connected and with CheckPublishError on: it logs the status and inner
        /// result, then closes CommunicationOpen.
        /// </summary>
        private void M_session_PublishError(Session session, PublishErrorEventArgs e)
        {
            if (Connected && CheckPublishError)
            {
                LogTrace.WriteError("An error occurred sending a publishing request: " + e?.Status?.ToLongString());
                LogTrace.WriteError("Inner result: " + e?.Status?.InnerResult?.ToLongString());

                LogTrace.WriteError("Ceasing all operations until the cause has been determined via the keepalive.");
                m_communicationopen = false;
            }
        }


        /// <summary>
        /// Builds an error ResourceInfo from an exception. The code comes from an ExpertException's
        /// ServerCode, or else from the innermost exception: its status code when it is a
        /// ServiceResultException, otherwise its HRESULT. Known codes get a tailored description
        /// that is queued once and optionally sent; unknown codes return the base class text
        /// without queueing here.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo r = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            r.Source = GetType().Name;

            r.MessageLevel = Resources.ResourceInfo.Level.Error;

            LogTrace.WriteError("Caught exception, and currently in the UASserver CheckException method. Server: " + UserFriendlyName + ". Computer: " + Computer.UserFriendlyName + ". Exception : " + Environment.NewLine + Environment.NewLine + e.Message + Environment.StackTrace);            
            if (e == null)
                return "";

            Exception ex = e;
            // Walks to the innermost exception, since the wrapped cause carries the useful code.
            while (ex.InnerException != null) { ex = ex.InnerException; }
            // unchecked keeps negative server codes as their bit pattern, so -1 becomes 0xFFFFFFFF
            // instead of throwing.
            if (e is ExpertException)
                r.ErrorCode = unchecked((uint)((ExpertException)e).ServerCode);
            else
                r.ErrorCode = (uint)((ex is Opc.Uaold.ServiceResultException) ? (int)((Opc.Uaold.ServiceResultException)ex).Result.StatusCode.Code : Marshal.GetHRForException(ex));


            switch (r.ErrorCode)
            {
                // Codes 0 through 7 are described by the matching ServerState names.
                case 0:
                    r.Description = Opc.Uaold.ServerState.Running.ToString();
                    break;
                case 1:
                    r.Description = Opc.Uaold.ServerState.Failed.ToString();
                    break;
                case 2:
                    r.Description = Opc.Uaold.ServerState.NoConfiguration.ToString();
                    break;
                case 3:
                    r.Description = Opc.Uaold.ServerState.Suspended.ToString();
                    break;
                case 4:
                    r.Description = Opc.Uaold.ServerState.Shutdown.ToString();
                    break;
                case 5:
                    r.Description = Opc.Uaold.ServerState.Test.ToString();
                    break;
                case 6:
                    r.Description = Opc.Uaold.ServerState.CommunicationFault.ToString();
                    break;
                case 7:
                    r.Description = Opc.Uaold.ServerState.Unknown.ToString();
                    break;
                case 0x80820000:
                    r.Description = "OPC Expert could not connect to " + UserFriendlyName + " on computer \"" + Computer.BrowsePath + "\"";
                    r.Description += Environment.NewLine + "Cause: No application is listening on the specified port.  Note: OPC Expert was able reach " + Computer.BrowsePath + " on the network (i.e. the computer is active).";
                    r.Description += Environment.NewLine + "Suggested actions:";
                    r.Description += string.Format(Environment.NewLine + "\tEnsure {0} is running on the computer called {1}", UserFriendlyName, Computer.UserFriendlyName);
                    r.Description += Environment.NewLine + "\tEnsure the Server URL contains the correct:";
                    r.Description += Environment.NewLine + "\t\t- Port number";
                    r.Description += Environment.NewLine + "\t\t- Computer name";
                    r.Description += Environment.NewLine + "\t\t- Endpoint path";
                    break;
                case 0x80131501:
                    r.Description = "Problem: OPC Expert could not connect to the OPC UA server called \"" + UserFriendlyName + "\"";
                    r.Description += Environment.NewLine + "Cause: The OPC server endpoint (i.e. connection) is no longer valid.  This is probably because the OPC server is no longer running (it may have crashed or been manually shutdown).";
                    r.Description += Environment.NewLine + "Suggested action: Restart this OPC server and try the connection again.";
                    break;
                // Leaves Description unset, but the entry is still queued below.
                case 0x80131500:
                    break;
                case 0x80131509:
                    r.Description = "A time out occurred trying to connect to the " + UserFriendlyName + " server." + Environment.NewLine;
                    r.Description += Environment.NewLine + "Cause: This is likely due to the following:";
                    r.Description += Environment.NewLine + "\t- There is an application listening on the port number specified, but it is not an OPC Server";
                    r.Description += Environment.NewLine + "Suggested action: Make sure the Server URL contains the correct:";
                    r.Description += Environment.NewLine + "\t- port number.";
                    r.Description += Environment.NewLine + "\t- Computer name.";
                    r.Description += Environment.NewLine + "\t- And Endpoint path.";
                    break;
                case 0x87000009:
                    r.Description = "Lost connection with an underlying server that the " + UserFriendlyName + " server on " + Computer.UserFriendlyName + " is connect too unexpectedly.";
                    r.Description += Environment.NewLine + "Cause: This is likely due to any of the following:";
                    r.Description += Environment.NewLine + "\t- The OPC COM server was suddenly terminated (maybe through Windows Task Manager), or";
                    r.Description += Environment.NewLine + "\t- The underlying COM server for the " + UserFriendlyName + " server unexpectedly crashed";
                    r.Description += Environment.NewLine + "Suggested action: OPC Expert will automatically attempt an OPC server reconnection.";
                    break;
                // Only a SocketException gets a description, supplied by the computer's own check;
                // other exceptions with this code leave it unset.
                case 0x80004005:
                    if (ex is System.Net.Sockets.SocketException)
                        r.Description = Computer.CheckException((System.Net.Sockets.SocketException)ex, false);
                    break;
                case 0x8700000E:
                    r.Description = "Problem: OPC Expert could not find its own OPC UA certificate in the Windows certificate store";
                    r.Description += Environment.NewLine + "Cause: OPC Expert’s OPC UA certificate was either not installed or deleted.  This certificate should be located in the Windows certificate store in the following folder: (Certificates -> UA Applications -> Certificates).";
                    r.Description += Environment.NewLine + "Suggested action: Do the following in OPC Expert";
                    r.Description += Environment.NewLine + "- In OPC Expert’s main menu, select (Tools -> Options)";
                    r.Description += Environment.NewLine + "- Refer to the “General” tab";
                    r.Description += Environment.NewLine + "- Check the \"Install OPC UA certificate\" checkbox";
                    r.Description += Environment.NewLine + "- Click the OK button";
                    break;
                case 0x80080000:
                    r.Description = "Problem: An error occurred returning date from the "+UserFriendlyName+" server.";
                    r.Description += Environment.NewLine + "Cause: This occurs when the UA Server has reached the message size limit and cannot send the message.";
                    r.Description += Environment.NewLine + "Suggested actions: Increase the TransportQuotas of the UA server on the " + Computer.BrowsePath + " computer.";
                    r.Description += Environment.NewLine + " Increase the \"MaxMessageSize\" option for the UA Server";
                    break;
                case 0x80770000:
                    r.Description = "Problem: An error occurred adding a subscription to the " + UserFriendlyName + " server.";
                    r.Description += Environment.NewLine + "Cause: This occurs when the UA Server has reached the subscription limit and will not accept any more subscriptions.";
                    r.Description += Environment.NewLine + "Suggested actions: Restart the OPC UA server on the  " + Computer.BrowsePath + " computer.";
                    r.Description += Environment.NewLine + "Wait for expired subscriptions\\connections to timeout. ";
                    r.Description += Environment.NewLine + " Increase the \"MaxSubscriptionCount\" option for the UA Server";
                    break;
                case 0x800E0000:
                    r.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    r.Description += Environment.NewLine + "Cause: This occurs when the UA Server has not fully initialized or has been shutdown.";
                    r.Description += Environment.NewLine + "Suggested action: Ensure the UA Server is running on the " + Computer.BrowsePath + " computer.  If the server is running, retry the connection.";
                    break;
                case 0x80230000:
                    r.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    r.Description += Environment.NewLine + "Cause: This occurs when the local computer and the remote computer \"" + Computer.BrowsePath + "\" times are too far apart.";
                    r.Description += Environment.NewLine + "Suggested action: Sync the computer times, or increase the \"MaxRequestAge\" parameter for the server \"" + UserFriendlyName + " on computer \"" + Computer.BrowsePath + "\"";
                    break;
                case 0x80BD0000:
                    r.Description = "Problem: There was an issue performing a HistoryRead for the " + UserFriendlyName + " server.";
                    r.Description += Environment.NewLine + "Cause: The timestamps specified in the HistoryRead call was not a valid time.";
                    r.Description += Environment.NewLine + "Suggested action: Specify a valid timestamp and/or specify the number of items to return.";
                    break;
                case 0x80130000:
                    r.Description = "Problem: The UA security check has failed for the " + UserFriendlyName + " server.";
                    r.Description += Environment.NewLine + "Cause: The OPC Expert certificate may have been rejected by the server.";
                    r.Description += Environment.NewLine + "Suggested action: Use a different endpoint labeled \"None\" or \"Accept\" or \"Trust\" the OPC Expert certificate from the " + UserFriendlyName + " server.";
                    break;
                // Branches on the ExpertException's inner result: one known inner code gets a list
                // of likely causes, and any other is shown as a StatusCode string.
                case 0x87000010:
                    r.Description = "Problem: OPC Expert stopped recieving keep alive updates from the OPC UA server called \"" + UserFriendlyName + "\"";
                    if (((ExpertException)e).InnerHResult == 0x80310000)
                    {
                        r.Description += Environment.NewLine + "Cause: This could be happening because: ";
                        r.Description += Environment.NewLine + "- The server has been shutdown. (it may have crashed or been manually shutdown)";
                        r.Description += Environment.NewLine + "- There is a network issue between the server and client.";
                        r.Description += Environment.NewLine + "Suggested action: Restart this OPC UA server and try the connection again.";
                    }
                    else
                    {
                        StatusCode innerstatus = new StatusCode(((ExpertException)e).InnerHResult);
                        r.Description += Environment.NewLine + "The status code encountered: " + innerstatus.ToString();
                    }
                    break;
                // Unknown codes are handled by the base class and return early, so nothing is
                // queued or sent here.
                default:
                    r.Description = base.CheckException(e, false);
                    return r.Description;

            }
            // Queues only when an equal entry is not already present, so repeated failures do not
            // pile up.
            this.ResourceInfo.EnqueueIfUnique(r);
            if (bSendMessage)
                SendMessage();
            return r.Description;
        }

        /// <summary>
        /// The first parameter must be a boxed int sleep rate; an empty array yields null and the
        /// cast throws NullReferenceException.
        /// </summary>
        internal override void Reconnect(params object[] parameters)
        {

            LogTrace.WriteMethodLog(true, "Reconnect(): " + UserFriendlyName);
            int sleeprate = (int)parameters.FirstOrDefault();
            TheExpertServer.StartReconnect(sleeprate);

            LogTrace.WriteMethodLog(false, "Reconnect(): " + UserFriendlyName);
        }

        /// <summary>
        /// Returns the stored identity, so renewals reuse whatever credentials were last set.
        /// </summary>
        private IUserIdentity M_session_RenewUserIdentity(Session session, IUserIdentity identity)
        {
            return m_identity;
        }

        /// <summary>
        /// After a session is replaced, each old SDK subscription is matched to the new one whose
        /// Handle is the same UASubscriptionOLD. Each monitored item's UA item is then found
        /// through its old client handle and moved to the new MonitoredItem. The method stops at
        /// the first missing handle, subscription or item and returns false, keeping the references
        /// already updated.
        /// </summary>
        private bool UpdateMonitoredItemReferences(IEnumerable<Subscription> oldinnersubscriptions, IEnumerable<Subscription> newinnersubscriptions)
        {
            Debugging.LogTrace.WriteMethodLog(true, "UpdateMonitoredItemReferences");
            foreach (var oldinner in oldinnersubscriptions)
            {
                var oldinnerhandle = oldinner.Handle as UASubscriptionOLD;

                if (oldinnerhandle == null)
                {
                    Debugging.LogTrace.WriteError("We cannot find the Handle for the UA subscription on the old subscription.");
                    Debugging.LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                Subscription newinner = newinnersubscriptions.FirstOrDefault(s => s.Handle == oldinnerhandle);
                if (newinner == null)
                {
                    Debugging.LogTrace.WriteError("We cannot find the Handle for the UA subscription on the new subscription.");
                    Debugging.LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                oldinnerhandle.InnerSubscription = newinner;
                foreach (MonitoredItem item in oldinner.MonitoredItems)
                {
                    EItem theuaitem;
                    oldinnerhandle.FastItems.TryGetValue(item.ClientHandle, out theuaitem);

                    if (theuaitem == null)
                    {
                        Debugging.LogTrace.WriteError("Could not find item " + item?.DisplayName + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        Debugging.LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    // Removed before the new handle is added, so Dictionary.Add does not throw
                    // when the new client handle equals the old one.
                    oldinnerhandle.FastItems.Remove(item.ClientHandle);


                    // Identity comparison: the new monitored item whose Handle is the same UA item
                    // object.
                    MonitoredItem itoupdate = newinner.MonitoredItems.FirstOrDefault(m => m.Handle == (object)theuaitem);

                    if (itoupdate == null)
                    {
                        Debugging.LogTrace.WriteError("Could not find item " + theuaitem.BrowsePath + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        Debugging.LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }
                    ((UAItemOLD)theuaitem).MonitoredItem = itoupdate;
                    oldinnerhandle.FastItems.Add(itoupdate.ClientHandle, theuaitem);
                }
            }
            Debugging.LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
            return true;
        }

        /// <summary>
        /// Turns "ReconnectStart" and "ReconnectComplete" into a single "ReconnectState" event
        /// after starting or stopping the countdown, and on a Disconnected "ServerState" cancels
        /// any countdown; every event then reaches the base class.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            if (edata.PropertyName == "ReconnectStart")
            {
                ReconnectingIn = ReconnectTime;
                // Fires once after 1000 ms; timercallback re-arms it, so it ticks once per second.
                m_countdowntimer = new System.Threading.Timer(new TimerCallback(timercallback), null, 1000, Timeout.Infinite);
                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "ReconnectComplete")
            {
                // Requires "ReconnectStart" to have created the timer first.
                m_countdowntimer.Dispose();
                ReconnectingIn = -1;
                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "ServerState")
            {
                if (State == ServerState.Disconnected)
                {
                    // The countdown is reset to -1 only when it had already moved from its start
                    // value, and listeners are told through a nested "ReconnectState".
                    if (ReconnectingIn != ReconnectTime)
                    {
                        ReconnectingIn = -1;
                        OnPropertyChanged(sender, new PropertyChangedEventArgs("ReconnectState"));
                    }
                    m_countdowntimer?.Dispose();
                }

            }
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Each tick while reconnecting decrements ReconnectingIn and reports it, so a
        /// ReconnectTime of 10 gives 9, 8, 7 and so on, one per second; once IsReconnecting is
        /// false, the countdown is ended through "ReconnectComplete".
        /// </summary>
        private void timercallback(object state)
        {
            if (!IsReconnecting)
            {
                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectComplete"));
            }
            else
            {
                ReconnectingIn--;
                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                // The timer can be disposed by another thread between the decrement and the
                // re-arm; that case is ignored.
                try
                {
                    m_countdowntimer.Change(1000, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Ignores rLevel and browses the node named by TheMimicID in namespace index 2 on the
        /// inner server. New branches and items are wrapped and cached, and existing items only get
        /// their names refreshed. The method returns every cached branch and item, not only the
        /// children found by this call.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> browsedresources = new List<Resource>();
            string mimicid = TheMimicID;
            Opc.Uaold.ReferenceDescription reference = new Opc.Uaold.ReferenceDescription()
            {
                NodeId = new ExpandedNodeId(mimicid, 2),
                BrowseName = new QualifiedName(mimicid),
                DisplayName = new LocalizedText(mimicid)
            };
            UABranchOLD mimicbranch = new UABranchOLD(TheExpertServer, reference);
            List<Resource> children = mimicbranch.Browse();
            foreach (Resource child in children)
            {
                if (child is EBranch)
                {
                    UABranchMimicOLD branch = new UABranchMimicOLD(this, child as UABranchOLD);
                    if (!Branches.ContainsKey(branch.GetIdentifier()))
                        Branches.Add(branch.GetIdentifier(), branch);
                }
                else if (child is EItem)
                {
                    UAItemMimic item = new UAItemMimic(this, child as UAItem);
                    if (!Items.ContainsKey(item.GetItemIdentifier()))
                        Items.Add(item.GetItemIdentifier(), item);
                    else
                        (Items[item.GetItemIdentifier()] as UAItemMimic).UpdateName(child.UserFriendlyName);
                }
            }
            browsedresources.AddRange(Branches.Values.Cast<Resource>());
            browsedresources.AddRange(Items.Values.Cast<Resource>());
            return browsedresources;
        }

        /// <summary>
        /// Locks this instance so concurrent calls run one at a time; it resets state and messages,
        /// connects the inner server, sets up diagnostics once, and lets DoneConnect mark a
        /// failure. When the inner connect fails, DoneConnect runs and the method returns early.
        /// </summary>
        public override void Connect()
        {
            lock (this)
            {
                LogTrace.WriteMethodLog(true, "Connect: " + Url);
                BState = BaseState.Waiting;
                State = ServerState.None;
                this.ResourceInfo.Clear();
                TheExpertServer.ServerSleepRate = ServerSleepRate;
                // Re-attached on every connect so the relay handler is present exactly once.
                TheExpertServer.PropertyChanged -= TheExpertServer_PropertyChanged;
                TheExpertServer.PropertyChanged += TheExpertServer_PropertyChanged;
                TheExpertServer.Connect();
                if (!TheExpertServer.Connected)
                {
                    DoneConnect();
                    return;
                }
                // The "ServerConnection" handler may run the same setup, so the count is checked
                // again under the shared lock.
                lock (m_diagnosticlock)
                {
                    if (MimicDiagnosticItems.Count == 0)
                        SetupInternalDiagnosticItems();
                }
                DoneConnect();
                LogTrace.WriteMethodLog(false, "Connect: " + Url);
            }
        }

        /// <summary>
        /// Browses the diagnostics branch until it returns children, sleeping ServerSleepRate
        /// between tries, and gives up quietly if the inner server disconnects. It then reads the
        /// values. Only when the "Connected" item reads true is each item registered under the type
        /// parsed from its name and subscribed at 1000 ms. Without a "Connected" item the lookup
        /// yields null and throws, and two items of one type make Dictionary.Add throw.
        /// </summary>
        private void SetupInternalDiagnosticItems()
        {
            Debug.WriteLine("setting up diagnostics*****************");
            lock (m_diagnosticlock)
            {
                // Cleared under the lock so readers never see a partly filled dictionary from an
                // earlier run.
                MimicDiagnosticItems.Clear();
            }
            UABranchOLD diagnosticbranch = CreateDiagnosticBranch();
            serverdiagnosticbranch = new UABranchMimicOLD(this, diagnosticbranch);
            List<Resource> browsed = new List<Resource>();
            while (browsed.Count == 0)
            {
                if (!TheExpertServer.Connected)
                    return;
                Debug.WriteLine("Browsing the diagnostic branch...");
                browsed = serverdiagnosticbranch.Browse();
                if (browsed.Count == 0)
                    Thread.Sleep(ServerSleepRate);
            }
            List<EItem> diagnosticitems = browsed.Where(m => m is EItem).Cast<EItem>().ToList();
            int updaterate = 1000;
            ReadItems(diagnosticitems);
            EItem connecteditem = browsed.FirstOrDefault(m => m.GetOriginalName == "Connected") as EItem;
            if (connecteditem.Properties.Value is bool && (bool)connecteditem.Properties.Value)
            {
                foreach (EItem diagnosticitem in diagnosticitems)
                {
                    DiagnosticItem.DefaultDiagnosticItemTypes itemtype = (DiagnosticItem.DefaultDiagnosticItemTypes)Enum.Parse(typeof(DiagnosticItem.DefaultDiagnosticItemTypes), diagnosticitem.GetOriginalName);
                    MimicDiagnosticItems.Add(itemtype, diagnosticitem as UAItemMimic);
                    // Applies each item's first value, so State and Connected are set before any
                    // subscription update arrives.
                    UpdateAndCheckDiagnosticItem(diagnosticitem);
                }
                SubscribeToItems(diagnosticitems, ref updaterate);
            }
        }

        /// <summary>
        /// Builds the diagnostics node name from the mimic ID, lowercasing only the part after the
        /// arrow; for TheMimicID "M" this gives "M-&gt;m._expertdiagnostics" in namespace index 2.
        /// </summary>
        private UABranchOLD CreateDiagnosticBranch()
        {
            string nodename = TheMimicID + "->" + (TheMimicID + "." + VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString()).ToLower();
            Opc.Uaold.ReferenceDescription reference = new Opc.Uaold.ReferenceDescription()
            {
                NodeId = new ExpandedNodeId(nodename, 2),
                BrowseName = new QualifiedName(nodename),
                DisplayName = new LocalizedText(nodename)
            };
            UABranchOLD branch = new UABranchOLD(TheExpertServer, reference);
            return branch;
        }

        /// <summary>
        /// Returns the text after the last separator, so a path "a/b/c" with "/" gives "c"; with a
        /// one-character separator that is absent, the whole path is returned.
        /// </summary>
        internal static string TrimID(Resource child, string directoryPathSeparator)
        {
            string trimmed = child.BrowsePath.Substring(child.BrowsePath.LastIndexOf(directoryPathSeparator) + directoryPathSeparator.Length);
            return trimmed;
        }

        /// <summary>
        /// Loads the client section from the executable path, swallowing any exception; when
        /// nothing was loaded, it falls back to an empty configuration with new client, validator
        /// and security parts, so later code can dereference them.
        /// </summary>
        public void LoadConfigurationFile()
        {
            ApplicationInstance app = new ApplicationInstance();
            app.ConfigSectionName = "OPCExpert.UA.PluginServer";
            app.ApplicationType = ApplicationType.Client;
            try
            {
                string configfilelocation = GetConfigurationFileLocation();
                m_configuration = app.LoadApplicationConfiguration(configfilelocation, true);
            }
            catch (Exception)
            {
            }
            if (m_configuration == null)
            {
                LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (). This does NOT affect Excel RTD");
                LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                m_configuration = new Opc.Uaold.ApplicationConfiguration();
                m_configuration.ClientConfiguration = new ClientConfiguration();
                m_configuration.CertificateValidator = new CertificateValidator();
                m_configuration.SecurityConfiguration = new SecurityConfiguration();
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, exceptions from loading propagate; only a null result
        /// falls back to the empty configuration.
        /// </summary>
        public void LoadConfigurationFile(string filelocation)
        {
            ApplicationInstance app = new ApplicationInstance();
            app.ConfigSectionName = "OPCExpert.UA.PluginServer";
            app.ApplicationType = ApplicationType.Client;
            m_configuration = app.LoadApplicationConfiguration(filelocation, false);
            if (m_configuration == null)
            {
                LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (" + filelocation + ")");
                LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                m_configuration = new Opc.Uaold.ApplicationConfiguration();
                m_configuration.ClientConfiguration = new ClientConfiguration();
                m_configuration.CertificateValidator = new CertificateValidator();
                m_configuration.SecurityConfiguration = new SecurityConfiguration();
            }
        }

        /// <summary>
        /// Parses the certificate blob, deletes it from the trusted peer store by thumbprint, and
        /// updates the validator with the changed list; any failure is swallowed, so the caller
        /// gets no signal.
        /// </summary>
        public void RemoveCertificateFromTrustList(byte[] servercertificate)
        {
            try
            {
                X509Certificate2 certificate = Utils.ParseCertificateBlob(servercertificate);
                CertificateTrustList trustlist = m_configuration.SecurityConfiguration.TrustedPeerCertificates;
                using (ICertificateStore store = trustlist.OpenStore())
                {
                    store.Delete(certificate.Thumbprint);
                }
                m_configuration.CertificateValidator.Update(null, trustlist, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Missing arguments are filled from the credential file when it holds an address, and then
        /// a modal dialog is shown. On OK the identity is built from the dialog's values and
        /// optionally saved; the method returns true only on OK.
        /// </summary>
        public bool PromptForUserIdentity(string username = "", string password = "")
        {
            UsernameAndPassword dialog;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                CommonInterfaces.ServerCredentials saved = GetSavedCredentials();
                if (!string.IsNullOrEmpty(saved.Address))
                {
                    username = saved.Address;
                    password = saved.Password;
                }
            }
            dialog = new UsernameAndPassword(username, password);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CommonInterfaces.ServerCredentials credentials = new CommonInterfaces.ServerCredentials(dialog.UserName, dialog.Password, false);
                // Saving also writes the current DefaultEndpoint as the file's third line.
                if (dialog.SaveCredentials)
                    SaveCredentials(credentials);
                m_identity = new UserIdentity(dialog.UserName, dialog.Password);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; a failed delete is logged and
        /// returns false.
        /// </summary>
        public bool ClearCredentials()
        {
            string filename = GetConnectionSettingsFileName();
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch (Exception exc)
                {
                    LogTrace.WriteError("An error occurred deleting the credential file: " + exc.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The file must hold exactly three lines: address, password and endpoint text; any other
        /// count, or a missing file, gives empty credentials. A non-empty third line replaces
        /// DefaultEndpoint with the parsed endpoint, which becomes null when no discovered endpoint
        /// matches.
        /// </summary>
        private CommonInterfaces.ServerCredentials GetSavedCredentials()
        {
            string filename = GetConnectionSettingsFileName();
            if (!File.Exists(filename))
                return new CommonInterfaces.ServerCredentials();

            string[] lines = File.ReadAllLines(filename);
            if (lines.Count() != 3)
            {
                LogTrace.WriteError("We were able to read the " + filename + " file but the file was corrupt.");
                return new CommonInterfaces.ServerCredentials();
            }

            string address = lines[0];
            string password = lines[1];
            if (!string.IsNullOrEmpty(lines.ElementAtOrDefault(2)))
            {
                ConfiguredEndpoint endpoint = ParseEndpoint(lines.ElementAtOrDefault(2));
                DefaultEndpoint = endpoint;
            }
            // The stored lines are passed in with true as the third argument, while freshly
            // entered values elsewhere use false.
            return new CommonInterfaces.ServerCredentials(address, password, true);
        }

        /// <summary>
        /// Writes blank credentials but still records the current DefaultEndpoint.
        /// </summary>
        private void SaveCredentials()
        {
            SaveCredentials(new CommonInterfaces.ServerCredentials("", "", false));
        }

        /// <summary>
        /// Creates the file when it is missing, then overwrites it with the three lines
        /// GetSavedCredentials expects: encrypted address, encrypted password, and endpoint text or
        /// an empty line.
        /// </summary>
        private void SaveCredentials(CommonInterfaces.ServerCredentials credentials)
        {
            string filename = GetConnectionSettingsFileName();
            if (!File.Exists(filename))
            {
                try
                {
                    File.Create(filename)?.Close();
                }
                catch (Exception)
                {
                    LogTrace.WriteError("We were able to read the " + filename + " file but the file was corrupt.");
                    return;
                }
            }
            List<string> lines = new List<string>();
            lines.Add(credentials.EncryptedAddress);
            lines.Add(credentials.EncryptedPassword);
            lines.Add(m_defaultendpoint?.ToString() ?? string.Empty);
            File.WriteAllLines(filename, lines.ToArray());
        }

        /// <summary>
        /// An empty saved address yields a parameterless UserIdentity; otherwise the saved address
        /// and password are used.
        /// </summary>
        public void LoadSavedCredentials()
        {
            CommonInterfaces.ServerCredentials saved = GetSavedCredentials();
            if (string.IsNullOrEmpty(saved.Address))
                m_identity = new UserIdentity();
            else
                m_identity = new UserIdentity(saved.Address, saved.Password);
        }

        /// <summary>
        /// A user-name token is saved with its name and decrypted password; any other token type,
        /// or no identity, saves blank credentials.
        /// </summary>
        public void SaveConnectionInfo()
        {
            if (m_identity != null)
            {
                UserNameIdentityToken token = m_identity.GetIdentityToken() as UserNameIdentityToken;
                if (token != null)
                    SaveCredentials(new CommonInterfaces.ServerCredentials(token.UserName, token.DecryptedPassword, false));
                else
                    SaveCredentials();
            }
            else
                SaveCredentials();
        }

        /// <summary>
        /// Same result as LoadSavedCredentials.
        /// </summary>
        public void LoadConnectionInfo()
        {
            CommonInterfaces.ServerCredentials saved = GetSavedCredentials();
            if (string.IsNullOrEmpty(saved.Address))
                m_identity = new UserIdentity();
            else
                m_identity = new UserIdentity(saved.Address, saved.Password);
        }

        /// <summary>
        /// Rates below 5 are raised to 5 and MaxUpdateRate is set to 5, so 2 becomes 5 while 100 is
        /// left unchanged; it always returns true.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            if (rate < 5)
            {
                MaxUpdateRate = 5;
                rate = 5;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty list when no endpoints are cached; otherwise the cached endpoints
        /// sorted by security level.
        /// </summary>
        public List<EndpointDescription> GetEndpoints()
        {
            if (m_endpoints == null)
                return new List<EndpointDescription>();
            return OrderEndpointsBySecurity(m_endpoints);
        }

        private List<EndpointDescription> OrderEndpointsBySecurity(List<EndpointDescription> endpoints)
        {
            if (endpoints == null || endpoints.Count == 0)
                return endpoints;

            // Ascending and stable, so endpoints with equal SecurityLevel keep their discovery
            // order.
            List<EndpointDescription> ordered = endpoints.OrderBy(e => e.SecurityLevel).ToList();
            return ordered;
        }

        /// <summary>
        /// Disposes each inner SDK subscription before the base class clears its own bookkeeping.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            foreach (ISubscription subscription in Subscriptions)
            {
                (subscription as UASubscriptionOLD).InnerSubscription?.Dispose();
            }
            base.ClearSubscriptions();
        }

        /// <summary>
        /// Converts a quality word into a UA StatusCode: the status bits pick the code, and the
        /// limit bits set LimitBits. For 193, 193 &amp; 252 = 192 gives Good and 193 &amp; 3 = 1
        /// gives LimitBits.Low. Status values not listed, such as 36, keep Good.
        /// </summary>
        public static StatusCode GetQualityCode(short quality)
        {
            StatusCode code = StatusCodes.Good;
            switch ((short)(quality & Qualities.OPC_STATUS_MASK))
            {
                case Qualities.OPC_QUALITY_GOOD:
                    code = StatusCodes.Good;
                    break;
                case Qualities.OPC_QUALITY_LOCAL_OVERRIDE:
                    code = StatusCodes.GoodLocalOverride;
                    break;
                case Qualities.OPC_QUALITY_UNCERTAIN:
                    code = StatusCodes.Uncertain;
                    break;
                case Qualities.OPC_QUALITY_SUB_NORMAL:
                    code = StatusCodes.UncertainSubNormal;
                    break;
                case Qualities.OPC_QUALITY_SENSOR_CAL:
                    code = StatusCodes.UncertainSensorNotAccurate;
                    break;
                case Qualities.OPC_QUALITY_EGU_EXCEEDED:
                    code = StatusCodes.UncertainEngineeringUnitsExceeded;
                    break;
                case Qualities.OPC_QUALITY_LAST_USABLE:
                    code = StatusCodes.UncertainLastUsableValue;
                    break;
                case Qualities.OPC_QUALITY_BAD:
                    code = StatusCodes.Bad;
                    break;
                case Qualities.OPC_QUALITY_CONFIG_ERROR:
                    code = StatusCodes.BadConfigurationError;
                    break;
                case Qualities.OPC_QUALITY_NOT_CONNECTED:
                    code = StatusCodes.BadNotConnected;
                    break;
                case Qualities.OPC_QUALITY_COMM_FAILURE:
                    code = StatusCodes.BadNoCommunication;
                    break;
                case Qualities.OPC_QUALITY_DEVICE_FAILURE:
                    code = StatusCodes.BadDeviceFailure;
                    break;
                case Qualities.OPC_QUALITY_SENSOR_FAILURE:
                    code = StatusCodes.BadSensorFailure;
                    break;
                // LAST_KNOWN maps to the same code as OUT_OF_SERVICE.
                case Qualities.OPC_QUALITY_LAST_KNOWN:
                    code = StatusCodes.BadOutOfService;
                    break;
                case Qualities.OPC_QUALITY_OUT_OF_SERVICE:
                    code = StatusCodes.BadOutOfService;
                    break;
                case Qualities.OPC_QUALITY_WAITING_FOR_INITIAL_DATA:
                    code = StatusCodes.BadWaitingForInitialData;
                    break;
            }

            // A limit of 0 (OK) leaves LimitBits as the chosen code has them.
            switch ((short)(quality & Qualities.OPC_LIMIT_MASK))
            {
                case Qualities.OPC_LIMIT_LOW:
                    code.LimitBits = LimitBits.Low;
                    break;
                case Qualities.OPC_LIMIT_HIGH:
                    code.LimitBits = LimitBits.High;
                    break;
                case Qualities.OPC_LIMIT_CONST:
                    code.LimitBits = LimitBits.Constant;
                    break;
            }
            return code;
        }

        /// <summary>
        /// Builds a raw, unmodified read over the given times converted to UTC, with
        /// NumValuesPerNode 0 and the caller's bounds flag, and passes it to HistoryRead;
        /// Maxvaluestoreturn is only logged.
        /// </summary>
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails historydetails)
        {
            LogTrace.WriteInfo("20120405 - HistoryReadRaw start time: " + historydetails.StartTime.ToString() + ", end time: " + historydetails.EndTime.ToString() + " " + historydetails.Maxvaluestoreturn.ToString());
            ReadRawModifiedDetails details = new ReadRawModifiedDetails();
            details.ReturnBounds = historydetails.ReturnBounds;
            details.IsReadModified = false;
            details.StartTime = historydetails.StartTime.ToUniversalTime();
            details.EndTime = historydetails.EndTime.ToUniversalTime();
            LogTrace.WriteInfo("20120406 - HistoryReadRaw start time: " + details.StartTime.ToString() + ", end time: " + details.EndTime.ToString());
            details.NumValuesPerNode = 0;
            List<HistoricalValues> results = HistoryRead(Items, details);
            LogTrace.WriteInfo("20120407 - HistoryReadRaw start time: " + results.Count.ToString());
            return results;
        }

        /// <summary>
        /// No schema is supplied; serialization is driven by ReadXml and WriteXml.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the server from the element's attributes, then reads child items in turn.
        /// ProgID and TheMimicID are set before Initialize because CreateCOMServerInfo copies them.
        /// Any Branch element throws NotImplementedException. DiagnosticItem elements only give
        /// their Alias to the matching diagnostic item, while Item elements are bound to both
        /// servers and added to Items and LookupTable.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            string alias = reader.GetAttribute("Alias");
            string url = reader.GetAttribute("URL");
            string progid = reader.GetAttribute("ProgID");
            string name = reader.GetAttribute("Name");
            Alias = alias;
            Opc.Uaold.ApplicationDescription description = new Opc.Uaold.ApplicationDescription();
            description.ApplicationName = new LocalizedText(name);
            description.DiscoveryUrls.Add(url);
            ProgID = progid;
            TheMimicID = progid;
            Initialize(description);
            // Replaces the "name (url)" text Initialize produced with the plain name from the
            // attribute.
            UserFriendlyName = name;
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
                // EndsWith("Item") keeps both Item and DiagnosticItem elements in one loop.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item;
                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();
                    else
                        item = new UAItemMimic();

                    // A serializer is built for the concrete type, so each element kind
                    // deserializes into its own class.
                    XmlSerializer serializer = new XmlSerializer(item.GetType());
                    item = serializer.Deserialize(reader) as EItem;
                    if (item is DiagnosticItem)
                    {
                        DiagnosticItem diagnosticitem = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        diagnosticitem.Alias = item.Alias;
                    }
                    else
                    {
                        UAItemMimic mimicitem = item as UAItemMimic;
                        mimicitem.ExpertItem.Server = TheExpertServer;
                        mimicitem.ExpertItem.Parent = TheExpertServer;
                        item.Server = this;
                        item.Parent = this;
                        // The alias is the last segment of the inner item's browse path.
                        item.BrowsePathAlias = TrimID(mimicitem.ExpertItem, TheExpertServer.DirectoryPathSeparator);
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                        // Items.Add throws ArgumentException when two elements have the same item
                        // identifier.
                        Items.Add(item.GetItemIdentifier(), item);
                        LookupTable[mimicitem.ExpertItem.GetItemIdentifier()] = mimicitem;
                    }
                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes the same attributes ReadXml reads, then serializes each branch that is neither a
        /// DiagnosticBranch nor a VirtualBranch, followed by every item, each with a serializer for
        /// its own type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            XmlSerializer serializer = null;
            foreach (KeyValuePair<string, EBranch> branch in Branches)
            {
                if (branch.Value is DiagnosticBranch || branch.Value is VirtualBranch)
                    continue;

                serializer = new XmlSerializer(branch.Value.GetType());
                serializer.Serialize(writer, branch.Value);
            }
            foreach (KeyValuePair<string, EItem> item in Items)
            {
                serializer = new XmlSerializer(item.Value.GetType());
                serializer.Serialize(writer, item.Value);
            }
        }
    }
}
