/*
 * Acts as an MQTT client to one broker and turns what it receives into a browsable tree of
 * branches and items whose latest values subscriptions can poll. Connect sends CONNECT, reads the
 * CONNACK itself and then starts two threads: a listener that reads raw bytes and splits off
 * complete packets into _ParseQueue under parselock, and a parser that empties that queue and
 * hands each packet to PacketSwitch. Acknowledgement handlers on the parsing thread only store
 * packet ids in fields such as PUBACK_ID and SUBACK_ID, and senders poll those fields until they
 * match or a timeout passes. Incoming PUBLISH payloads go by topic type to Sparkplug B protobuf,
 * JSON, XML or plain-text handlers, which build MqttBranch objects cached in ExistingBranches and
 * keep each value in PropertiesDictionary, from which PollServerItemsAsync copies updates into
 * items. A ping timer watches read and write silence, and the remaining code parses options,
 * persists settings as XML and writes log lines.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using MQTT_Library;
using static MQTT_Library.MQTT;

using Org.Eclipse.Tahu.Protobuf;
using Google.Protobuf;
using Newtonsoft.Json.Linq;

using Resources.Extensions;

using Debugging;

using Resources.Modals;

using static CommonInterfaces.Utilities;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public partial class MqttServerSubscriber : EServer, IXmlSerializable, IJsonTreeViewer
    {
        /// <summary>
        /// Ping timer built by InitializePingTimer; each Elapsed tick runs Timer_Elapsed, which
        /// decides from the read and write stopwatches whether to send PINGREQ. It is not kept by
        /// binary serialization because of NonSerialized.
        /// </summary>
        [NonSerialized]
        private System.Timers.Timer Timer;
        /// <summary>
        /// Restarted by the listener thread after every read that returns data. Timer_Elapsed
        /// compares its elapsed milliseconds with LastContactTimeout to judge broker silence. It is
        /// created in ListenerThread, so it stays null until the listener has run once.
        /// </summary>
        [NonSerialized]
        private Stopwatch last_read_time;
        /// <summary>
        /// Restarted by every successful WriteToNetworkStream and by Timer_Elapsed just before a
        /// ping. A ping goes out only once more than 10000 ms have passed since the last write, so
        /// steady publishing suppresses pings. StartMonitoring creates it the first time.
        /// </summary>
        [NonSerialized]
        private Stopwatch last_write_time;
        /// <summary>
        /// Thread that reads the stream and queues complete packets. Connect creates a new one
        /// through InitializeListenerThread, and StopListenerThread aborts it.
        /// </summary>
        [NonSerialized]
        private Thread ListeningThread;
        /// <summary>
        /// Thread that empties _ParseQueue and dispatches each packet. Packet handling therefore
        /// never runs on the reading thread, and any handler that blocks delays every later
        /// acknowledgement.
        /// </summary>
        [NonSerialized]
        private Thread ParsingThread;


        /// <summary>
        /// Set by Disconnect when the call is not part of a reconnect.
        /// </summary>
        private bool _disconnect_called;
        /// <summary>
        /// Text of the most recent WriteEventLog message.
        /// </summary>
        private string _last_queued_message;
        private string m_spark_test_path;

        [NonSerialized]
        private string _logger_instanceid;

        /// <summary>
        /// Filled from a JSON reply on $CMD/Expert/RespondConfiguration. Its IsExpert,
        /// DataDiodeMode and SupportsBrowsing entries set BrokerIsExpert, BrokerIsDataDiode and
        /// BrokerSupportsBrowsing.
        /// </summary>
        public Dictionary<string, object> ExpertBrokerConfiguration
        { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Static, so all instances append to one log file. GetLogPath sets it when the first line
        /// is written to the file.
        /// </summary>
        private static string LogPath
        { get; set; }

        /// <summary>
        /// Two bytes placed in the CONNECT packet's keep-alive field. UpdateSettings stores
        /// TwoByte.Write of the KeepAlive option times 60. ReadXml stores the attribute number
        /// unscaled, and WriteXml writes back TwoByte.Read of these bytes.
        /// </summary>
        private byte[] KeepAlive
        { get; set; } = new byte[] { 0x7F, 0xFF };

        /// <summary>
        /// Set by the levelled ExpertBrowsing overload, which then waits while it is non-null for
        /// up to PublishTimeOut.
        /// </summary>
        private Resource BrowsingResource
        { get; set; }

        /// <summary>
        /// The dictionary most recently passed to UpdateSettings, kept as given.
        /// </summary>
        public Dictionary<string, string> OriginalOptionsDictionary
        { get; set; }

        /// <summary>
        /// Transport to the broker. InitializeNetworkStream creates a new one on every Connect.
        /// Writes normally go through WriteToNetworkStream under network_lock, while all reads
        /// after the CONNACK happen on the listener thread.
        /// </summary>
        [field: NonSerialized]
        private MqttNetworkStream ServerNetworkStream
        { get; set; }

        private bool IdleReconnect
        { get; set; }

        /// <summary>
        /// Milliseconds without a read after which Timer_Elapsed considers pinging. The ping timer
        /// interval is half of this value, so 15000 gives a check every 7500 ms.
        /// </summary>
        private int LastContactTimeout
        { get; set; } = 15000;

        /// <summary>
        /// How long WaitForSignOfLife polls for a PINGRESP before Timer_Elapsed sets the state to
        /// Reconnecting.
        /// </summary>
        private int PingRequestTimeout
        { get; set; } = 10000;

        /// <summary>
        /// When false, StartMonitoring creates no ping timer, and broker silence is never probed.
        /// </summary>
        private bool PingPeriodically
        { get; set; } = true;

        /// <summary>
        /// Id from the latest SUBACK, written on the parsing thread by SubscribeAcknowledge.
        /// WaitForSubscribeAcknowdlegement polls it and clears it to 0 on a match, so 0 means no
        /// ack is waiting.
        /// </summary>
        private ushort SUBACK_ID
        { get; set; }

        /// <summary>
        /// Host name handed to MqttNetworkStream. It comes from the URL option or the
        /// UrlWithoutPort XML attribute, while Url and ProgID may still carry the port.
        /// </summary>
        public string UrlWithoutPort
        { get; private set; }

        public string Label
        { get; set; }

        public string Username
        { get; set; }

        public string Password
        { get; set; }

        /// <summary>
        /// When an UNSUBACK carries this id, UnsubscribeAcknowledge clears BrowsingState and resets
        /// this id to 0.
        /// </summary>
        public ushort BrowsingPacketID
        { get; set; }

        public int Port
        { get; set; }

        /// <summary>
        /// Id from the latest PUBACK, set by PublishAcknowledge. WaitForPublishAcknowledgement
        /// polls for its own id and resets the field to 0 when it matches. Only one id is held at a
        /// time.
        /// </summary>
        public ushort PUBACK_ID
        { get; set; }

        /// <summary>
        /// Id from the latest PUBREC. WaitForPublishReceive watches it, then sends PUBREL for the
        /// same id.
        /// </summary>
        public ushort PUBREC_ID
        { get; set; }

        /// <summary>
        /// Id from the latest PUBCOMP. WaitForPublishComplete watches it to finish a quality 0x04
        /// publish.
        /// </summary>
        public ushort PUBCOM_ID
        { get; set; }

        public string CertificatePath
        { get; set; }

        public string ClientID
        { get; set; }

        /// <summary>
        /// Outcome text of the last connect attempt, written by ConnectAcknowledgement or by
        /// Connect's catch. DoneConnect reads it to choose between Fail and Reconnecting, logs it,
        /// and then sets it to null.
        /// </summary>
        public string ConnectMessage
        { get; set; }

        /// <summary>
        /// Options as newline-separated key:value text. It is sent as the payload of the broker
        /// configuration request and persisted in XML.
        /// </summary>
        public string OriginalStringOptions
        { get; set; }

        /// <summary>
        /// Optional callback that receives each Sparkplug topic and Payload object just before it
        /// is serialized and published.
        /// </summary>
        public SendJsonAsync JsonSend
        { get; set; }

        /// <summary>
        /// Optional callback that receives each parsed Sparkplug payload and the text of each
        /// JSON-routed payload.
        /// </summary>
        public SendJsonAsync JsonReceive
        { get; set; }

        /// <summary>
        /// Last id given out by GetPacketID. Starting at 1 means the first id issued is 2.
        /// </summary>
        private ushort _packet_id = 1;

        private bool _first_connect = true;

        /// <summary>
        /// Serializes writes made through WriteToNetworkStream, which subscribers, publishers,
        /// acknowledgements and Disconnect all use.
        /// </summary>
        private object network_lock = new object();

        /// <summary>
        /// Set true by PacketSwitch when a PINGRESP arrives, and cleared by Timer_Elapsed before
        /// each PINGREQ. WaitForSignOfLife polls it.
        /// </summary>
        private bool ping_response = false;

        private int IdleTimeout
        { get; set; } = 120000;

        /// <summary>
        /// True while Timer_Elapsed is between sending a PINGREQ and ending its wait. An
        /// overlapping timer tick sees it and returns without sending a second ping.
        /// </summary>
        private bool ping_request_sent = false;

        private Dictionary<string, MqttItemProperties> AliasProperties
        { get; set; }

        /// <summary>
        /// True during a root browse started from Browse. UnsubscribeAcknowledge clears it when the
        /// UNSUBACK for RootBrowsingPacketID arrives, which ends MqttRootBrowse's wait loop. While
        /// it is set, subscribe and unsubscribe messages stay out of the event log.
        /// </summary>
        private bool RootBrowsingState = false;

        /// <summary>
        /// Id of the latest root-browse UNSUBSCRIBE. Only an UNSUBACK with this id clears
        /// RootBrowsingState.
        /// </summary>
        private ushort RootBrowsingPacketID = 0;

        /// <summary>
        /// Poll interval in ms for WaitForSignOfLife. With PingRequestTimeout at 10000 that is
        /// about 100 checks.
        /// </summary>
        private int PingResponseWaitInterval = 100;

        private int MaxItemAge
        { get; set; } = 60000;

        private byte SubscribeQoS
        { get; set; } = 1;

        /// <summary>
        /// Guards the addition of new branches to Branches and ExistingBranches in
        /// UpdateBranchesSpark(packet) and AmazonUpdateBranches.
        /// </summary>
        private object rebirth_lock = new object();

        /// <summary>
        /// Browse compares this count before and after a root browse on "#". When it is unchanged,
        /// Browse also browses the Sparkplug root wildcard.
        /// </summary>
        private int publish_count = 0;

        /// <summary>
        /// Birth topics awaiting a rebirth. SendRebirthRequestSynchronously adds one and waits
        /// while it is still present.
        /// </summary>
        private HashSet<string> RebirthTopicsReceived
        { get; set; } = new HashSet<string>();

        /// <summary>
        /// Topic-to-branch cache, so a repeated topic reuses its branch without walking the tree.
        /// Sparkplug code stores keys in the form SparkplugB.ConvertToWildCardTopic returns, and
        /// the JSON, XML and Fenvovo code stores the raw topic prefix.
        /// </summary>
        public Dictionary<string, EBranch> ExistingBranches
        { get; set; } = new Dictionary<string, EBranch>();

        private Dictionary<string, string> BrowsePathAliasPairs
        { get; set; } = new Dictionary<string, string>();

        private HashSet<string> ReceivedUpdateTopics
        { get; set; } = new HashSet<string>();

        private bool _jsonlive = false;

        private bool m_wait_for_expert_browse_response = false;

        /// <summary>
        /// Attribute or key names read from incoming XML metrics and given to the encoder through
        /// JsonAttributes. Options of the same name override each default, and XML keeps them only
        /// for the Fenvovo, IoTHub and IoTGateway service types.
        /// </summary>
        private string AliasAttribute
        { get; set; } = "Alias";

        private string DatatypeAttribute
        { get; set; } = "DataType";

        private string DescriptionAttribute
        { get; set; } = "Description";

        private string ItemIDAttribute
        { get; set; } = "ItemID";

        private string NameAttribute
        { get; set; } = "Name";

        private string PathAttribute
        { get; set; } = "Path";

        private string QualityAttribute
        { get; set; } = "Quality";

        private string ServerTimestampAttribute
        { get; set; } = "ServerTimestamp";

        private string SourceTimestampAttribute
        { get; set; } = "Timestamp";

        private string ValueAttribute
        { get; set; } = "Value";

        private string WriteableAttribute
        { get; set; } = "Writeable";

        /// <summary>
        /// Map from fixed logical names to the configured attribute names. PopulateJsonAttributes
        /// fills it the first time WriteItems encodes a group of non-Fenvovo items.
        /// </summary>
        private Dictionary<string, string> JsonAttributes
        { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// When true, DoneConnect subscribes to the root wildcard topics right after connecting,
        /// and Browse keeps standing root subscriptions instead of a timed
        /// subscribe-then-unsubscribe browse.
        /// </summary>
        public bool SubscribeToEverything
        { get; set; } = true;

        public bool TLS
        { get; private set; } = false;

        public bool PublishTransient
        { get; set; } = true;

        public bool BrowsingState
        { get; set; } = false;

        public ushort PUBREL_ID
        { get; set; } = 0;

        /// <summary>
        /// Milliseconds that each acknowledgement wait in the publish path allows. A quality 0x04
        /// publish waits for PUBREC and then PUBCOMP, each for the full value, so it can block up
        /// to twice this.
        /// </summary>
        public int PublishTimeOut
        { get; set; } = 5000;

        public int SubscribeTimeout
        { get; set; } = 5000;

        /// <summary>
        /// Starting size of the listener's receive buffer; ListenerThread allocates a larger one
        /// when NextPacket reports a bigger size.
        /// </summary>
        public static int MaxBufferSize
        { get; } = 1048576; // 1 megabyte

        /// <summary>
        /// Level for the empty-metric message in AmazonUpdateBranchItems. Low sends it to the
        /// console only, not to the log file.
        /// </summary>
        private LoggingLevel update_branch_items_log = LoggingLevel.Low;

        public static bool ConsoleLogging
        { get; set; } = true;

        /// <summary>
        /// Routing used by WriteLog(LoggingLevel, ...): High and Normal go to the file and the
        /// console, Low goes only to the console (while ConsoleLogging is on), and None is dropped.
        /// </summary>
        public enum LoggingLevel
        {
            None = -1,
            Normal = 0,
            Low = 1,
            High = 2,
        }
        /// <summary>
        /// Ids of sent PUBLISH, SUBSCRIBE and UNSUBSCRIBE packets that still await an
        /// acknowledgement. Each ack handler removes its id. SubscribeAcknowledge and
        /// UnsubscribeAcknowledge update topic sets only for ids found here.
        /// </summary>
        public List<ushort> PacketIDCollection
        { get; set; } = new List<ushort>();

        /// <summary>
        /// Topics confirmed by SUBACK for automatic subscriptions. Connect and Disconnect clear it,
        /// since a new session starts with no subscriptions.
        /// </summary>
        public HashSet<string> SubscribedTopics
        { get; set; } = new HashSet<string>();

        /// <summary>
        /// Topics confirmed for user-requested subscriptions, kept apart from SubscribedTopics so
        /// that manual unsubscribes cannot remove automatic ones.
        /// </summary>
        public HashSet<string> ManualTopics
        { get; set; } = new HashSet<string>();

        /// <summary>
        /// Packet id to topic for automatic SUBSCRIBE packets in flight. SubscribeAcknowledge moves
        /// the topic into SubscribedTopics and removes the entry.
        /// </summary>
        public Dictionary<ushort, string> PendingAddedTopics
        { get; set; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Packet id to topic for manual SUBSCRIBE packets in flight. They end up in ManualTopics.
        /// </summary>
        public Dictionary<ushort, string> PendingManualAddedTopics
        { get; set; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Packet id to topic for automatic UNSUBSCRIBE packets in flight. UnsubscribeAcknowledge
        /// removes the topic from SubscribedTopics and marks the matching values.
        /// </summary>
        public Dictionary<ushort, string> PendingRemoveTopics
        { get; set; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Packet id to topic for manual UNSUBSCRIBE packets in flight. They are removed from
        /// ManualTopics.
        /// </summary>
        public Dictionary<ushort, string> PendingManualRemoveTopics
        { get; set; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Latest value, quality and timestamps for each item key, written by the receive handlers
        /// and read by the Poll methods. Sparkplug and JSON OPC items are keyed by item id, dynamic
        /// and XML items by browse path, and polling looks entries up by each item's BrowsePath.
        /// </summary>
        public Dictionary<string, MqttItemProperties> PropertiesDictionary = new Dictionary<string, MqttItemProperties>();

        public bool PortPingSuccess
        { get; set; } = false;

        /// <summary>
        /// Selects the connect flags, whether Sparkplug STATE messages are published, and whether
        /// the broker configuration is requested. It is set from options or XML.
        /// </summary>
        public MQTT_Library.MQTT.ServiceType ServiceType
        { get; set; } = MQTT_Library.MQTT.ServiceType.Dynamic;

        /// <summary>
        /// When true, MqttConnect ignores ClientID and builds a client id from the machine name and
        /// the time.
        /// </summary>
        public bool ArchiveMonitor
        { get; set; } = false;

        public bool BirthRequestOnNodeLevel
        { get; set; } = true;

        /// <summary>
        /// Cleared on every Connect and set again only from the broker's configuration reply.
        /// Together with BrokerSupportsBrowsing it makes Browse send a browse request instead of
        /// subscribing.
        /// </summary>
        public bool BrokerIsExpert
        { get; set; } = false;

        /// <summary>
        /// When true, ReadItems returns an empty list without sending any rebirth requests.
        /// </summary>
        public bool BrokerIsDataDiode
        { get; set; } = false;

        public bool BrokerSupportsBrowsing
        { get; set; } = false;

        /// <summary>
        /// Used to build the Sparkplug STATE topic that PublishState writes on connect and
        /// disconnect.
        /// </summary>
        public string ScadaHostIdenfitifer
        { get; private set; } = Environment.MachineName;

        /// <summary>
        /// Complete packets copied out by the listener thread and waiting for the parsing thread.
        /// It is only touched under parselock.
        /// </summary>
        private Queue<byte[]> _ParseQueue = new Queue<byte[]>();

        private object parselock = new object();

        /// <summary>
        /// Guards the branch collapse and the PropertiesDictionary insert in
        /// String_CreateBranchItems.
        /// </summary>
        private readonly object _string_object_lock = new object();

        /// <summary>
        /// Per-topic cache of the last topic level, used by GetStringNameFromTopic.
        /// </summary>
        private Dictionary<string, string> TopicStringNames
        { get; set; } = new Dictionary<string, string>();

        #region Constructor and Options

        /// <summary>
        /// Parameterless form, as XmlSerializer requires; ReadXml then supplies the settings. The
        /// base gets a null parent and pointer.
        /// </summary>
        public MqttServerSubscriber() : base(null, null)
        {

        }

        /// <summary>
        /// Builds the broker entry from a parent resource and a pointer whose text becomes ProgID
        /// and Url. With empty options text the pointer is read as host:port: "broker:1883" gives
        /// default options for port 1883, while a pointer without exactly one colon or with a
        /// non-numeric port leaves settings at their field defaults. Exceptions are logged and not
        /// thrown.
        /// </summary>
        public MqttServerSubscriber(Resource parent, object pointer, string sOptions) : base(parent, pointer)
        {
            try
            {
                if (string.IsNullOrEmpty(sOptions))
                {
                    // Split on every colon, so a pointer with more than one colon has more than
                    // two parts and gets no default options.
                    string[] s_urlport = pointer.ToString().Split(':');
                    int i_port;
                    if (s_urlport.Count() == 2 && int.TryParse(s_urlport[1], out i_port))
                    {
                        UpdateSettings(GetDefaultOptions(s_urlport[0], i_port));
                    }
                }
                else
                {
                    UpdateSettings(sOptions);
                }

                AppID = Guid.Empty;
                // The pointer text, which may include the port, becomes ProgID and Url. The
                // connection itself uses UrlWithoutPort.
                ProgID = pointer.ToString();
                Description = "MQTT";
                Url = ProgID;
                BrowsePath = string.Format("{0}{1}{2}", parent.BrowsePath, DirectoryPathSeparator, pointer);

                // A Label supplied by the options wins, otherwise the ProgID is used.
                Label = string.IsNullOrEmpty(Label) ? ProgID : Label;

                UserFriendlyName = "MQTT Broker (" + Port.ToString() + ")";

                GuiFriendlyName = Port.ToString() + " (MQTT Broker)";

                DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Same setup as the string form, but the options arrive already parsed. parent must be
        /// non-null because its BrowsePath and DirectoryPath are read, and a null parent would end
        /// in the logged catch.
        /// </summary>
        public MqttServerSubscriber(Resource parent, object pointer, Dictionary<string, string> options) : base(parent, pointer)
        {
            try
            {
                UpdateSettings(options);

                AppID = Guid.Empty;
                ProgID = pointer.ToString();
                Description = "MQTT";
                Url = ProgID;
                BrowsePath = string.Format("{0}{1}{2}", parent.BrowsePath, DirectoryPathSeparator, pointer);

                Label = string.IsNullOrEmpty(Label) ? ProgID : Label;

                UserFriendlyName = "MQTT Broker (" + Port.ToString() + ")";

                GuiFriendlyName = Port.ToString() + " (MQTT Broker)";

                DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        #endregion

        #region Overridden _methods

        /// <summary>
        /// Answers whether an exception should be treated as a lost connection. A Sparkplug decode
        /// error reported through the WCF client reinitializes that client's communication and
        /// returns false. A message containing the transport write-failure text returns false, and
        /// any other message returns true.
        /// </summary>
        public override bool CheckForDisconnection(Exception e)
        {
            if (e.Message.Contains("WCF Exception: SparkplugB Decode (4.5 Application):"))
            {
                WcfClient.InitializeClientCommunication();
                return false;
            }
            else return !e.Message.Contains("Unable to write data to the transport connection");
        }

        #region Subscription methods

        /// <summary>
        /// Recreates a subscription from an existing one's name, enabled flag and rate. The rate is
        /// copied to a local because the overload takes it by ref.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int update_rate = template.UpdateRate;

            return AddSubscription(template.Name, template.Enabled, ref update_rate, ref exists);
        }

        /// <summary>
        /// Returns the subscription with the same name and rate when one exists, setting bExists.
        /// Otherwise it creates an MqttSubscription bound to the current network stream and stores
        /// it under its name. Subscriptions is keyed by name, so TryAdd does not store a new
        /// subscription whose name is already used with another rate, but that subscription is
        /// still returned.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            MqttSubscription newSubscription = null;

            Debugging.LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            try
            {
                // The loop has no break, so when several subscriptions match, the last one found
                // is kept.
                foreach (MqttSubscription subscriptions in Subscriptions.Values)
                {
                    if ((subscriptions.Name == sName) && (subscriptions.UpdateRate == iUpdateRate))
                    {
                        bExists = true;
                        newSubscription = subscriptions;
                    }
                }

                if (!bExists)
                {
                    try
                    {
                        newSubscription = new MqttSubscription(this, sName, iUpdateRate);
                        newSubscription.Enabled = active;


                        newSubscription.UpdateRate = iUpdateRate;

                        newSubscription.Name = sName;

                        newSubscription.NetworkStream = ServerNetworkStream;
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                    }
                    // If construction threw, newSubscription is null here, and the resulting
                    // exception reaches the outer catch, which returns null.
                    iUpdateRate = newSubscription.UpdateRate;
                }
            }
            catch (Exception e)
            {
                CheckException(e);
                return null;
            }

            if (!bExists)
            {
                // Stored only when newly made, so a reused subscription keeps its single map
                // entry.
                Subscriptions.TryAdd(newSubscription.Name, newSubscription);
            }

            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
            return newSubscription;
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            if (Subscriptions.ContainsKey(Subscription.Name))
            {
                Subscriptions.TryRemove(Subscription.Name, out _);
            }
        }
        #endregion

        #region Item methods

        /// <summary>
        /// Does not read values. For each distinct topic among the Sparkplug B items it sends a
        /// rebirth request, and it returns one container per topic holding that group's first item
        /// with Good or Bad depending on whether the publish succeeded. Three items on two topics
        /// give two containers, and items of other service types give none.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            List<ItemContainer> returnValues = new List<ItemContainer>();

            try
            {
                if (BrokerIsDataDiode)
                {
                    WriteEventLog(string.Format("{0} is an OPC Expert Data Diode.", Url));
                    return returnValues;
                }

                // Only MqttItems with the SparkplugB service type are considered; the `is` pattern
                // drops everything else.
                var sparkplug_items = lItems.Where(i => i is MqttItem item && item.ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB);

                var topic_groups = sparkplug_items.GroupBy(i => (i as MqttItem).Topic);

                XmlDocument doc = new XmlDocument();
                foreach (IGrouping<string, EItem> topic_group in topic_groups)
                {
                    Opc.Ua.StatusCode service_result;

                    service_result = new Opc.Ua.StatusCode();

                    // Each request waits for its PUBACK, so topics are handled one after another.
                    if (SendRebirthRequest(topic_group.Key))
                    {
                        WriteLog("Successfully sent Rebirth Request Command to \"{0}\"", topic_group.Key);
                        service_result = Opc.Ua.StatusCodes.Good;
                    }
                    else
                    {
                        WriteLog("Could not successfully send Rebirth Request Command to \"{0}\"", topic_group.Key);
                        service_result = Opc.Ua.StatusCodes.Bad;
                    }

                    returnValues.Add(new ItemContainer(topic_group.ElementAtOrDefault(0), service_result));
                    continue;
                }
                
            }
            catch (Exception e)
            {
                CheckForDisconnection(e);

                WriteLog(e);
            }

            return returnValues;
        }

        /// <summary>
        /// Subscribes items at a rate and reports the outcome through a ResourceInfo message. Rates
        /// below MaxUpdateRate throw. Items flagged Active are removed from the caller's list
        /// first, so rItems is changed in place and only the inactive ones are subscribed; if none
        /// remain the result is false.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {

            if (iUpdateRate < MaxUpdateRate)
            {
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);
            }

            List<EItem> manual_items = new List<EItem>();

            // Collected first and removed in a second loop, since removing from rItems while
            // enumerating it would throw.
            foreach (EItem i in rItems)
                if (i.Active)
                    manual_items.Add(i);

            foreach (EItem i in manual_items)
                rItems.Remove(i);

            if (rItems.Count == 0)
                return false;

            ISubscription newSubscription;
            bool bRateExist = false;
            List<EItem> subscriptionItems = new List<EItem>();

            bool bTrending = false;
            foreach (EItem item in rItems)
            {
                subscriptionItems.Add(item);
            }

            // An item already in a subscription overrides the requested rate, so the whole batch
            // joins that subscription's rate.
            if (subscriptionItems[0].Subscription != null)
                iUpdateRate = subscriptionItems[0].Subscription.UpdateRate;

            foreach (EItem item in rItems)
                item.Properties.UpdateRate = iUpdateRate;

            // The rate text is the subscription name, so rate 1000 joins or creates subscription
            // "1000".
            string sName = iUpdateRate.ToString();
            if (bTrending)
                sName = sName + "Trending" + Subscriptions.Count().ToString();

            // AddSubscription reuses a subscription with the same name and rate. The data-changed
            // handler is attached only to a new one so that an existing subscription does not
            // raise it twice.
            newSubscription = AddSubscription(sName, true, ref iUpdateRate, ref bRateExist);
            if (newSubscription == null)
                return false;

            SubscribeRate = iUpdateRate;

            //We don't have to add an existing data changed event
            if (!bRateExist)
                AddDataChangedEvent(newSubscription);

            newSubscription.AddItems(subscriptionItems);
            newSubscription.EnableItems(subscriptionItems, true);

            if (subscriptionItems.Count == 0)
                return false;

            foreach (EItem i in subscriptionItems)
            {
                // Items follow the server state: Asynchronous gives asynchronous items, and any
                // other server state gives Synchronous.
                if (State == ServerState.Asynchronous)
                    i.State = EItem.ItemState.Asynchronous;
                else
                    i.State = EItem.ItemState.Synchronous;

                i.Properties.UpdateRate = iUpdateRate;

            }

            // Adds only items not already active. On InvalidOperationException the same add is
            // attempted once more, and a second failure propagates to the caller.
            try
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // Builds the status message. Single-item and multi-item wording differ, and
            // asynchronous state gives an Information entry while other states give a Warning.
            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            ri.Source = GetType().Name;
            if (subscriptionItems.Count() == 1)
            {
                ri.ComputerName = subscriptionItems[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;

                if (State == ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 2264924160;
                    ri.Description = "Subscribed to \"" + subscriptionItems[0].UserFriendlyName + "\" from " + subscriptionItems[0].Server.UserFriendlyName +
                        " on " + subscriptionItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " +
                        iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == EServer.ServerState.Synchronous)
                {
                    ri.ErrorCode = 2264924164;
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe to item \"" + subscriptionItems[0].UserFriendlyName + "\" from \"" + subscriptionItems[0].Server.UserFriendlyName +
                        "\" but failed to receive callbacks." + System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;
            }
            else
            {
                ri.ComputerName = subscriptionItems[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;

                if (State == EServer.ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 2264924160;
                    ri.Description = "Subscribed " + subscriptionItems.Count().ToString() + " items from " + subscriptionItems[0].Server.UserFriendlyName + " on " + subscriptionItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " +
                        iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe " + subscriptionItems.Count().ToString() + " items from \"" + subscriptionItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." +
                        System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = DateTime.Now;
            }
            if (ri.Description != "")
            {
                ResourceInfo.EnqueueIfUnique(ri);
            }

            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
            
        }

        #endregion

        #region Monitoring methods

        /// <summary>
        /// Stops the ping timer and the health checker. It always returns true, and errors are only
        /// logged.
        /// </summary>
        public override bool StopMonitoring()
        {
            try
            {
                if (Timer != null)
                {
                    Timer.Enabled = false;
                    Timer.Stop();
                }

                if (HealthChecker != null)
                    HealthChecker.Stop();
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return true;
        }

        /// <summary>
        /// Order matters: Sparkplug OFFLINE is published and DISCONNECT written while the stream is
        /// still usable, then the threads, topic set, subscription polling and monitoring are
        /// stopped before the stream is closed. With no stream, the write returns false and Close
        /// throws into the catch. The finally block marks the server disconnected in every case.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                // Reconnect cycles call Disconnect too; only an explicit disconnect sets the flag
                // and logs the event.
                if (!IsReconnecting)
                {
                    _disconnect_called = true;
                }

                // PublishState waits for its PUBACK, which still arrives because the listener
                // threads are stopped only afterwards.
                if (ServerNetworkStream != null)
                {
                    if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                    {
                        PublishState(online: false);
                    }
                }

                // The event is logged only when DISCONNECT was actually written, and not during
                // reconnects.
                if (WriteToNetworkStream((byte[])new DisconnectPacket()))
                {
                    if (!IsReconnecting)
                    {
                        WriteEventLog("Disconnecting from \"{0}\"", Url);
                    }
                }

                // The listener is stopped before the stream is closed, so it does not log a read
                // failure from the closed stream.
                StopListenerThread();
                SubscribedTopics.Clear();
                StopSubscriptionsPolling();
                StopMonitoring();
                ServerNetworkStream.Close();
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred disconnecting from network stream: " + e.ToString());
                WriteLog(e);
            }
            finally
            {
                Connected = false;
                State = ServerState.Disconnected;
            }
        }

        /// <summary>
        /// Called by Connect after the listener starts. A new ping timer is created on each call,
        /// the write stopwatch is created once and restarted, and the health checker runs when
        /// AutoCheckHealth is set. It always returns true.
        /// </summary>
        public override bool StartMonitoring()
        {
            try
            {
                if (PingPeriodically)
                {
                    InitializePingTimer();
                }

                // Kept across reconnects, so WriteToNetworkStream and Timer_Elapsed always use the
                // same stopwatch object.
                last_write_time = last_write_time ?? new Stopwatch();
                last_write_time.Start();

                if (AutoCheckHealth)
                    HealthChecker.Start();
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return true;
        }

        /// <summary>
        /// Connects first if needed. Browsing the server itself uses one of three strategies: ask a
        /// browsing-capable broker for its topic tree, hold root wildcard subscriptions, or
        /// subscribe briefly and unsubscribe to collect retained messages. The branches and items
        /// that the receive handlers built meanwhile are then returned. Any other level browses
        /// itself.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> resources = new List<Resource>();

            // Browsing depends on live packets, so an unconnected server connects first.
            if (!Connected)
            {
                Connect();
            }

            try
            {
                if (ReferenceEquals(rLevel, this))
                {
                    if (BrokerIsExpert && BrokerSupportsBrowsing)
                    {
                        ExpertBrowsing(this, string.Empty);
                    }
                    else if (SubscribeToEverything)
                    {
                        // URLs naming the public test broker host subscribe only to the Sparkplug
                        // B and JSON root wildcards, never to "#".
                        if (Url.ToLower().Contains("test.mosquitto.org"))
                        {
                            if (!SubscribedTopics.Contains(SparkplugB.RootWildCard))
                            {
                                SubscribeToTopic(SparkplugB.RootWildCard);
                            }

                            if (!SubscribedTopics.Contains(MqttJson.RootWildCard))
                            {
                                SubscribeToTopic(MqttJson.RootWildCard);
                            }
                        }
                        else
                        {
                            SubscribeToRootWildCard();
                        }
                    }
                    else
                    {
                        // Set before browsing so MqttRootBrowse waits for the root UNSUBACK, and
                        // so the event log stays free of the many subscribe and unsubscribe
                        // messages.
                        RootBrowsingState = true;
                        string root_topic = "#";

                        if (!ManualTopics.Contains(root_topic))
                        {
                            switch (ServiceType)
                            {
                                case MQTT_Library.MQTT.ServiceType.JsonOPC:
                                case MQTT_Library.MQTT.ServiceType.SparkplugB:
                                    {
                                        if (ServiceType == MQTT_Library.MQTT.ServiceType.JsonOPC)
                                        {
                                            MqttRootBrowse(MqttJson.RootWildCard, 8000, true);
                                        }

                                        // For JSON OPC and Sparkplug the JSON root is browsed
                                        // first for JSON OPC, then "#". The Sparkplug root is
                                        // browsed only if publish_count did not change, or at once
                                        // for the test host.
                                        int publish_count_before = publish_count;
                                        bool browse_spark_root = Url.ToLower().Contains("test.mosquitto.org");

                                        if (!browse_spark_root)
                                        {
                                            MqttRootBrowse(root_topic, 8000, true);
                                            browse_spark_root = publish_count_before == publish_count;
                                        }

                                        if (browse_spark_root)
                                        {
                                            MqttRootBrowse(SparkplugB.RootWildCard, 8000, true);
                                        }
                                        break;
                                    }
                                case MQTT_Library.MQTT.ServiceType.Dynamic:
                                    if (Url.ToLower().Contains("test.mosquitto.org"))
                                    {
                                        MqttRootBrowse(SparkplugB.RootWildCard, 5000, true);
                                        MqttRootBrowse(MqttJson.RootWildCard, 5000, true);
                                    }
                                    else
                                    {
                                        MqttRootBrowse("#", 10000, true);
                                    }
                                    break;
                            }
                        }
                    }

                    // Returns whatever the receive handlers added during the waits above,
                    // top-level branches first, then top-level items.
                    resources.AddRange(Branches.Values.Cast<Resource>());
                    resources.AddRange(Items.Values.Cast<Resource>());
                }
                else
                {
                    // Sub-levels browse themselves, since their branches and items already exist
                    // in memory.
                    resources.AddRange(rLevel.Browse());
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return resources;
        }

        /// <summary>
        /// Ends every Connect, whether it succeeded or failed. On success it sets the Asynchronous
        /// state, starts the Sparkplug ONLINE publish and the configuration request in the
        /// background, and subscribes to root wildcards if SubscribeToEverything is on. On failure,
        /// a message containing "connection refused" gives Fail, which makes the next Connect skip
        /// MqttConnect; anything else gives Reconnecting.
        /// </summary>
        private void DoneConnect()
        {
            if (this.Connected)
            {
                BState = BaseState.None;
                State = ServerState.Asynchronous;

                WriteEventLog("Successfully connected to \"{0}\" at port {1}", UrlWithoutPort, Port.ToString());

                if (ServiceType != MQTT_Library.MQTT.ServiceType.Fenvovo)
                {
                    // Publish blocks until its PUBACK or PublishTimeOut, so these run on a pool
                    // thread and do not hold up the subscriptions that follow.
                    Task.Run(() =>
                    {
                        if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                        {
                            PublishState(online: true);
                        }
                        RequestBrokerConfiguration();
                    });
                }

                // Each SubscribeToTopic blocks until its SUBACK arrives on the parsing thread or
                // SubscribeTimeout passes.
                if (SubscribeToEverything)
                {
                    if (Url.Contains("test.mosquitto.org"))
                    {
                        SubscribeToTopic(SparkplugB.RootWildCard);
                        SubscribeToTopic(MqttJson.RootWildCard);
                    }
                    else
                    {
                        SubscribeToTopic("#");
                    }
                }
            }
            else
            {
                // ConnectAcknowledgement's texts for return codes 1 to 5 all contain "Connection
                // refused", so a broker refusal becomes Fail. Exceptions and unknown codes give
                // Reconnecting.
                if (!string.IsNullOrEmpty(ConnectMessage) && ConnectMessage.ToLower().Contains("connection refused"))
                {
                    State = ServerState.Fail;
                }
                else
                {
                    State = ServerState.Reconnecting;
                }

                if (!string.IsNullOrEmpty(ConnectMessage))
                {
                    WriteEventLog(ConnectMessage);
                }
            }

            // Cleared so that a later attempt does not see a stale outcome.
            ConnectMessage = null;
        }

        /// <summary>
        /// Accepts any rate unchanged.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += SubscriptionDataChanged;
        }

        /// <summary>
        /// Snapshots every subscription with a copy of its items, clears all subscriptions, then
        /// rebuilds each one except those whose name contains "system". With GroupEnable off, items
        /// are added and enabled one at a time so a failure affects only that item; otherwise the
        /// list is added in one call. Subscriptions that could not be recreated are put back under
        /// their old name. FinishedResubscribing is false until the end.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);

            FinishedResubscribing = false;

            Dictionary<ISubscription, List<EItem>> subscriptionsAndItems = new Dictionary<ISubscription, List<EItem>>();

            Dictionary<ISubscription, List<EItem>> failedSubscriptionsAndItems = new Dictionary<ISubscription, List<EItem>>();

            foreach (ISubscription subscription in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                // The items are copied into a new list so the snapshot does not depend on the
                // subscription object after ClearSubscriptions.
                subscriptionsAndItems.Add(subscription, new List<EItem>(subscription.Items));

            }
            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");

            LogTrace.WriteInfo("17060204 - Subscription list: " + subscriptionsAndItems.Count().ToString());
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in subscriptionsAndItems)
            {
                // Names containing "system" in any case are skipped and not rebuilt here.
                if (kvp.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }

                bool alreadyExists = false;
                LogTrace.WriteInfo("17060205 - AddSubscription: " + kvp.Value.Count().ToString());
                ISubscription newSubscription = AddSubscription(kvp.Key, ref alreadyExists);
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + kvp.Value.Count().ToString());

                if (newSubscription == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    failedSubscriptionsAndItems.Add(kvp.Key, kvp.Value);

                    continue;
                }

                if (!alreadyExists)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + kvp.Value.Count().ToString());
                    AddDataChangedEvent(newSubscription);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + kvp.Value.Count().ToString());
                }

                try
                {
                    // One item per AddItems call, so a rejected item does not block the others in
                    // the same subscription.
                    if (!Options.GroupEnable)
                    {
                        foreach (EItem item in kvp.Value)
                        {
                            List<EItem> itemAdd = new List<EItem> { item };
                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + itemAdd.Count().ToString());
                            if (itemAdd.Count == 0 || !newSubscription.AddItems(itemAdd))
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + itemAdd.Count().ToString());

                                // Failed items leave ActiveItems. If every item in the batch
                                // failed, the first message queued on the first item is moved to
                                // the shared queue and the batch is not enabled.
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                                if (itemAdd.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    ResourceInfo ri = itemAdd.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(ri);

                                    continue;
                                }
                            }
                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + itemAdd.Count().ToString());

                            newSubscription.EnableItems(itemAdd.Where(i => i.Enabled).ToList(), true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + itemAdd.Count().ToString());

                        }
                    }
                    else
                    {
                        LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + kvp.Value.Count().ToString());
                        if (kvp.Value.Count == 0 || !newSubscription.AddItems(kvp.Value))
                        {
                            LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + kvp.Value.Count().ToString());

                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                            if (kvp.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                ResourceInfo ri = kvp.Value.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(ri);

                                continue;
                            }
                        }
                        LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + kvp.Value.Count().ToString());

                        newSubscription.EnableItems(kvp.Value.Where(i => i.Enabled).ToList(), true);
                        LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + kvp.Value.Count().ToString());
                    }
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e.ToString());
                }
            }

            // Failed originals go back under their old name so they can be retried later. TryAdd
            // does not replace a subscription already stored under that name.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in failedSubscriptionsAndItems)
            {
                Subscriptions.TryAdd(kvp.Key.Name, kvp.Key);
            }

            FinishedResubscribing = true;

            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);

        }

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged -= SubscriptionDataChanged;
        }

        /// <summary>
        /// Groups the write requests by service type and then by topic, and publishes one message
        /// per group. Sparkplug groups send an encoded command payload to the derived command
        /// topic. Fenvovo groups are split again by IsFenvovoItem into the Fenvovo encoding or the
        /// attribute-mapped encoding. Other service types are not published, and the input list is
        /// returned as given.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemToWrite)
        {
            try
            {
                // Every ItemContainer must hold an MqttItem; any other item makes the cast yield
                // null, and the write falls into the catch.
                var service_groups = itemToWrite.GroupBy(i => (i.Item as MqttItem).ServiceType);

                foreach (var service_group in service_groups)
                {
                    var topic_groups = service_group.GroupBy(i => (i.Item as MqttItem).Topic)
                        .ToList();
                    
                    if (service_group.Key == MQTT_Library.MQTT.ServiceType.SparkplugB)
                    {
                        foreach (var sparkplug_group in topic_groups)
                        {
                            var api_payload = SparkplugB.InProcEncodeCommandPayload(sparkplug_group);
                            var command_topic = SparkplugB.WriteRebirthTopic(sparkplug_group.Key);

                            if (Publish(command_topic, api_payload))
                            {
                                WriteEventLog("Published write request to \"{0}\"", Url);
                            }
                        }
                    }
                    else if(service_group.Key == MQTT_Library.MQTT.ServiceType.Fenvovo)
                    {
                        foreach (var fenvovo_group in topic_groups)
                        {
                            // Within one topic, items with IsFenvovoItem true and false are
                            // encoded differently but published to the same topic.
                            foreach(var fenvovo_group_fenvovo in fenvovo_group.GroupBy(i => (i.Item as MqttItem).IsFenvovoItem))
                            {
                                if (fenvovo_group_fenvovo.Key)
                                {
                                    if (Publish(fenvovo_group.Key, AmazonIoT.InProcEncodeFenvovo(fenvovo_group_fenvovo, false)))
                                    {
                                        WriteEventLog("Published write request to \"{0}\"", Url);
                                    }
                                }
                                else
                                {
                                    
                                    // Built on first use because attribute names can change
                                    // through options after construction.
                                    if (JsonAttributes == null)
                                    {
                                        JsonAttributes = new Dictionary<string, string>();
                                    }

                                    if (!JsonAttributes.Any())
                                    {
                                        PopulateJsonAttributes();
                                    }

                                    byte[] payload = AmazonIoT.InProcEncode(fenvovo_group, JsonAttributes, true);

                                    if (Publish(fenvovo_group.Key, payload))
                                    {
                                        WriteEventLog("Published write request to \"{0}\"", Url);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CheckForDisconnection(e);
                WriteLog(e);
            }

            return itemToWrite;
        }

        #endregion

        /// <summary>
        /// Resets the old session before opening a new one: listener threads and subscription
        /// polling stop, subscribed topics are forgotten, and every stored value is marked bad and
        /// flagged for polling so items show the loss. A new stream is then opened and CONNECT
        /// exchanged. Only on an accepted CONNACK are Connected set, the listener started, items
        /// re-enabled and monitoring begun, and DoneConnect runs last even after an exception.
        /// </summary>
        public override void Connect()
        {
            try
            {
                // Cleared here and set again only if the broker answers the configuration request
                // sent from DoneConnect.
                BrokerIsExpert = false;

                if (_first_connect)
                {
                    _first_connect = false;
                }

                // Must come before InitializeNetworkStream so no old reader keeps using the stream
                // being replaced.
                StopListenerThread();

                StopSubscriptionsPolling();
                // Subscribed items show bad quality at once, and stored values get the same
                // treatment below so the next poll repeats it.
                SetItemSubscriptionsToBadQuality();

                if (SubscribedTopics != null)
                {
                    SubscribedTopics.Clear();
                }

                // Pending rebirth flags are reset because a new session starts with no outstanding
                // requests.
                SetAllPropertiesDictionaryToBadQuality();

                foreach (var kvp in PropertiesDictionary)
                {
                    kvp.Value.PendingRebirth = false;
                }

                BState = Resource.BaseState.Waiting;

                InitializeNetworkStream();

                // A previous refusal leaves State at Fail and stops every later attempt here, with
                // no CONNECT sent.
                if (State != ServerState.Fail && MqttConnect())
                {
                    Connected = true;

                    // The CONNACK read used a 5000 ms timeout. The listener needs reads that block
                    // until the next packet, however long the broker stays quiet, so the timeout
                    // is removed before it starts.
                    ServerNetworkStream.ReadTimeOut = System.Threading.Timeout.Infinite;

                    // Started before items are enabled and before DoneConnect subscribes, since
                    // SUBACKs and PUBACKs waited on later are seen only through these threads.
                    InitializeListenerThread();

                    EnableSubscriptionItems();

                    StartMonitoring();
                }
            }
            catch (Exception e)
            {
                WriteLog(e);

                ConnectMessage = e.Message;
            }

            DoneConnect();
        }

        public static string GetDefaultOptionsOld(string ip_address, int port)
        {
            return null;
        }

        /// <summary>
        /// Defaults for a new broker entry, fed to UpdateSettings. TLS is on only for port 8883, so
        /// port 8883 gives TLS "True" and port 1883 gives "False". The keys match those
        /// UpdateSettings reads.
        /// </summary>
        public static Dictionary<string, string> GetDefaultOptions(string ip_address, int port)
        {
            var default_options = new Dictionary<string, string>()
            {
                ["URL"] = ip_address,
                ["TLS"] = (port == 8883).ToString(),
                ["Port"] = port.ToString(),
                ["Label"] = ip_address,
                ["EnableWriting"] = true.ToString(),
                ["PingPeriodically"] = true.ToString(),
                ["LastContactTimeout"] = "10000",
                ["LastContactTimeout"] = "10000",
                ["IdleReconnect"] =  false.ToString(),
                ["MaxItemAge"] = "3600000",
                ["PublishQoS"] = "1",
                ["BirthCertificateQoS"] = "1",
                ["SubscribeQoS"] = "0",
                ["KeepAlive"] = "1",
                ["ArchivePublish"] = true.ToString(),
                ["SparkplugBFormat"] = false.ToString(),
                ["ServiceType"] = MQTT_Library.MQTT.ServiceType.Dynamic.ToString()
            };

            return default_options;
        }

        /// <summary>
        /// Probe that checks whether the endpoint answers MQTT. It sends CONNECT with a random
        /// client id, reads up to four bytes within 10 seconds, and returns true when the first two
        /// bytes form a CONNACK header. The return code is not checked, so a refusing broker still
        /// passes. DISCONNECT follows, and the stream object is left as it is.
        /// </summary>
        public bool MqttCompatible()
        {
            WriteLog("MQTT Compatibility check at EndPoint {0}:{1}", UrlWithoutPort, Port);

            bool ack_1 = false;
            try
            {
                if (ServerNetworkStream == null)
                {
                    InitializeNetworkStream();
                }


                if (ServerNetworkStream != null)
                {
                    // timeout for writing (10 seconds)
                    ServerNetworkStream.WriteTimeout = 10000;
                    WriteLog(string.Format("NetworkStream WriteTimeout set to {0} milliseconds", ServerNetworkStream.WriteTimeout));

                    WriteLog("Writing CONNECT packet to NetworkStream");
                    // A fresh GUID as client id, so the probe does not clash with an existing
                    // session for the configured id.
                    ServerNetworkStream.Write((byte[])new ConnectPacket(Guid.NewGuid().ToString(), Username, Password));

                    // read timeout for ack (10 seconds), full 4 byte acknowledgement
                    ServerNetworkStream.ReadTimeOut = 10000;
                    WriteLog(string.Format("NetworkStream ReadTimeout set to {0} milliseconds", ServerNetworkStream.ReadTimeOut));


                    byte[] buffer = new byte[4];
                    int length = 0;

                    Stopwatch stop_watch = new Stopwatch();
                    stop_watch.Start();
                    // Reads until four bytes, a 0-byte read or 10 seconds; each Read can also end
                    // on the 10-second read timeout, which lands in the catch.
                    do
                    {
                        WriteLog("Reading from NetworkStream");
                        int tmp = ServerNetworkStream.Read(buffer, length, buffer.Length - length);

                        WriteLog("NetworkStream returned {0} byte(s)", length);
                        if (tmp == 0)
                            break;

                        length += tmp;
                    } while (length < 4 && stop_watch.Elapsed < TimeSpan.FromMilliseconds(10000));

                    // 0x20 is the CONNACK fixed-header byte and 0x02 its remaining length in MQTT
                    // 3.1.1. A service that answers with other bytes, or not at all, fails here.
                    ack_1 = buffer[0] == 0x20 && buffer[1] == 0x02;
                    WriteLog("NetworkStream returned {0} byte(s)", length);

                    // DISCONNECT is written directly, whatever the probe found.
                    WriteEventLog("Disconnecting from \"" + Url + "\"");
                    ServerNetworkStream.Write((byte[])new DisconnectPacket());

                    
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return ack_1;
        }

        // rc 0 = connection accepted
        // rc 4 = connection failed, bad username password pair
        public bool ConnectAcknowledgement(Span<byte> buffer)
        {
            // Checks a four-byte CONNACK: byte 0 must be the CONNACK type and byte 1 the length 2,
            // byte 2 holds the session-present flag and byte 3 the return code. Any nonzero code
            // closes the stream. ConnectMessage always receives the combined text. The method also
            // runs from PacketSwitch for a CONNACK seen by the listener, where the result sets
            // Connected.
            try
            {
                if (buffer[0] != 0x20 || buffer[1] != 0x02)
                {
                    WriteLog("Connection incomplete: Connection was not acknowledged");
                    ConnectMessage = "Application does not speak MQTT";
                    return false;
                }

                // Only a zero byte counts as "not set"; any other value counts as set.
                string session_flag = buffer[2] == 0 ? "Session Flag is NOT set" : "Session Flag is set";
                // Codes 1 to 5 follow the MQTT 3.1.1 refusal reasons, and any other value gets a
                // generic message.
                int returnCode = Convert.ToInt32(buffer[3]);

                string connResult1;
                string connResult2;

                switch (returnCode)
                {
                    case 0:
                        connResult1 = string.Format(@"""{0}"": Connection accepted", UrlWithoutPort);
                        connResult2 = @"Connection accepted";
                        break;
                    case 1:
                        connResult1 = string.Format(@"""{0}"": Connection refused, unacceptable protocol version. ", UrlWithoutPort);
                        connResult2 = @"The Server does not support the level of the MQTT protocol requested by the Client";
                        break;
                    case 2:
                        connResult1 = string.Format(@"""{0}"": Connection refused, indentifier rejected. ", UrlWithoutPort);
                        connResult2 = @"The Client identifier is correct UTF-8 but not allower by the Server";
                        break;
                    case 3:
                        connResult1 = string.Format(@"""{0}"": Connection refused, server unavailable. ", UrlWithoutPort);
                        connResult2 = @"The Network Connection has been made but the MQTT service is unavailable";
                        break;
                    case 4:
                        connResult1 = string.Format(@"""{0}"": Connection refused, bad username or password. ", UrlWithoutPort);
                        connResult2 = @"The data in the username or password field/s is/are malformed";
                        break;
                    case 5:
                        connResult1 = string.Format(@"""{0}"": Connection refused,", UrlWithoutPort);
                        connResult2 = @" the client is not authorized to connect";
                        break;
                    default:
                        connResult1 = string.Format(@"""{0}"": Non-zero return code.", UrlWithoutPort);
                        connResult2 = @"Network Connection will be closed";
                        break;
                }

                //check returnCode
                if (returnCode != 0)
                {
                    // A refused connection closes the stream at once, so the listener is never
                    // started on it.
                    CloseNetworkStream();
                    WriteLog("Connection incomplete: " + connResult2);
                }
                else
                {
                    string response = string.Format(@"Return Code Response: ""{0}"", Description: ""{1}"". {2}", connResult1, connResult2, session_flag);
                    WriteLog(connResult2);

                }

                // For code 4, for example, the stored text names the host and reads "Connection
                // refused, bad username or password" followed by the explanation.
                ConnectMessage = connResult1 + connResult2;

                // Only code 0 counts as accepted.
                return returnCode == 0;
            }
            catch (Exception e)
            {
                WriteLog(e);

                return false;
            }
        }

        /// <summary>
        /// Copies stored values into items and returns those that changed. Items whose browse path
        /// has no entry are skipped. An item at quality 20 keeps its own value when its timestamp
        /// is later than the stored one. A change in value or quality copies the value as text, the
        /// quality, the timestamp and, for status-code entries, the status code.
        /// </summary>
        public List<EItem> PollServerItems(List<EItem> items)
        {
            var successful_updates = new List<EItem>();

            try
            {
                foreach (MqttItem item in items)
                {
                    var browse_path = item.BrowsePath;

                    if (!PropertiesDictionary.ContainsKey(browse_path))
                    {
                        WriteLog("PropertiesDictionary does not contain key \"{0}\"", browse_path);
                        continue;
                    }

                    var properties = PropertiesDictionary[browse_path];

                    // Example: an item at quality 20 stamped 10:05 with a stored entry stamped
                    // 10:00 is left alone.
                    if (item.Properties.GetQuality() == 20)
                    {
                        var local_timestamp = item.Properties.SourceTimestamp;
                        var update_timestamp = properties.SourceTimestamp;

                        int timestamp_result = DateTime.Compare(local_timestamp, update_timestamp);

                        if (timestamp_result > 0)
                        {
                            continue;
                        }
                    }

                    // A value or quality that differs from the item's triggers the copy; equal
                    // timestamps do not matter here.
                    if (properties.Value != item.Properties.Value || properties.GetQuality() != item.Properties.GetQuality())
                    {
                        item.SetProperties((object)properties.GetValueAsString(), properties.GetQuality(), properties.SourceTimestamp);
                        
                        if(properties.UseStatusCode)
                        {
                            item.Properties.UseStatusCode = true;
                            item.Properties.StatusCode = properties.StatusCode;
                        }
                        
                        successful_updates.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return successful_updates;
        }

        /// <summary>
        /// Same rules as PollServerItems, but the value is copied as stored, not as text, and the
        /// result comes back as a completed task.
        /// </summary>
        public Task<List<EItem>> PollServerItemsAsyncOLD(List<EItem> items)
        {
            var successful_updates = new List<EItem>();

            try
            {
                foreach (MqttItem item in items)
                {
                    string browse_path = item.BrowsePath;

                    if (!PropertiesDictionary.ContainsKey(browse_path))
                    {
                        WriteLog("PropertiesDictionary does not contain key \"{0}\"", browse_path);
                        continue;
                    }

                    var properties = PropertiesDictionary[browse_path];

                    if (item.Properties.GetQuality() == 20)
                    {
                        var local_timestamp = item.Properties.SourceTimestamp;
                        var update_timestamp = properties.SourceTimestamp;

                        int timestamp_result = DateTime.Compare(local_timestamp, update_timestamp);

                        if (timestamp_result > 0)
                        {
                            continue;
                        }
                    }

                    if (properties.Value != item.Properties.Value || properties.GetQuality() != item.Properties.GetQuality())
                    {
                        item.SetProperties(properties.Value, properties.GetQuality(), properties.SourceTimestamp);

                        if (properties.UseStatusCode)
                        {
                            item.Properties.UseStatusCode = true;
                            item.Properties.StatusCode = properties.StatusCode;
                        }

                        successful_updates.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return Task.FromResult(successful_updates);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Only entries flagged UpdatePending are
        /// copied, and the flag is then cleared, so each stored change reaches the item once.
        /// UpdateMqttItemProperties and SetPropertiesToBadQuality are among the places that set the
        /// flag.
        /// </summary>
        public Task<List<EItem>> PollServerItemsAsync(List<EItem> items)
        {
            var successful_updates = new List<EItem>();

            try
            {
                foreach (MqttItem item in items)
                {
                    string browse_path = item.BrowsePath;

                    if (!PropertiesDictionary.TryGetValue(browse_path, out MqttItemProperties properties))
                    {
                        WriteLog(LoggingLevel.Low, "PropertiesDictionary does not contain key \"" + browse_path + "\"");
                        continue;
                    }

                    // An entry without a pending update is skipped even if its value differs from
                    // the item's; the flag alone decides.
                    if (!properties.UpdatePending)
                    {
                        continue;
                    }

                    // For status-code entries the stored quality is recomputed from the status
                    // code before the value is copied, so the item gets a consistent quality.
                    if (properties.UseStatusCode)
                    {
                        item.Properties.UseStatusCode = true;

                        item.Properties.StatusCode = properties.StatusCode;
                        item.Properties.ServerTimestamp = properties.ServerTimestamp;

                        properties.SetQuality(properties.StatusCode);
                    }
                    
                    item.SetProperties(properties.Value, properties.GetQuality(), properties.SourceTimestamp);
                    
                    // Cleared after the copy so that the next poll skips this entry until a
                    // handler sets the flag again.
                    properties.UpdatePending = false;

                    successful_updates.Add(item);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return Task.FromResult(successful_updates);
        }

        /// <summary>
        /// Increments and skips 0, which MQTT reserves and which the ack fields use to mean none.
        /// After 65535 the ushort wraps to 0 and is replaced by 1, so the ids run 2 to 65535, then
        /// 1, 2 and so on.
        /// </summary>
        public ushort GetPacketID()
        {
            _packet_id++;
            // Zero appears only after a wrap, when it is replaced by 1.
            _packet_id = _packet_id == 0 ? (ushort)1 : _packet_id;

            return _packet_id;
        }

        /// <summary>
        /// Chooses the client id and the CONNECT flags for the service type.
        /// </summary>
        private bool MqttConnect()
        {
            // The configured ClientID is used unless it is empty or ArchiveMonitor is on; then the
            // id is the machine name plus the time, for example "HOST-143005" at 14:30:05.
            string client_id = (!ArchiveMonitor && !string.IsNullOrEmpty(ClientID)) ? ClientID : string.Format("{0}-{1}", Environment.MachineName, DateTime.Now.ToString("HHmmss"));

            // Fenvovo connects with an explicit no-will, clean-session set of flags. Other service
            // types go through the overload with will_retain set to true.
            if (ServiceType == MQTT_Library.MQTT.ServiceType.Fenvovo)
            {
                return MqttConnect(client_id, Username, Password, will_retain: false, will_quality: 0x00, will_flag: false, clean_session: true);
            }
            return MqttConnect(client_id, Username, Password, will_retain: true);
        }

        private bool MqttConnect(string client_id, string username, string password)
        {
            return MqttConnect(client_id, username, password, will_retain: false);
        }

        private bool MqttConnect(string client_id, string username, string password, bool will_retain)
        {
            return MqttConnect(client_id, username, password, will_retain, 0x00, false, true);
        }

        /// <summary>
        /// Writes CONNECT with a 1 s write timeout, then reads the four-byte CONNACK with a 5 s
        /// read timeout. It runs before the listener thread starts, so it is the only reader of the
        /// reply. A null stream returns false, and exceptions, timeouts included, are logged and
        /// return false.
        /// </summary>
        private bool MqttConnect(string client_id, string username, string password, bool will_retain, byte will_quality, bool will_flag, bool clean_session)
        {
            try
            {
                ConnectPacket packet = new ConnectPacket(username, password, client_id, KeepAlive, will_retain, will_quality, will_flag, clean_session, string.Empty, string.Empty);

                // Stored before the reply is checked, so ClientID holds the id of the last attempt
                // even when it fails.
                ClientID = client_id;

                // A failed InitializeNetworkStream leaves whichever stream object was there
                // before, possibly null.
                if (ServerNetworkStream != null)
                {
                    ServerNetworkStream.WriteTimeout = 1000;
                    ServerNetworkStream.Write(packet.AsBytes());

                    ServerNetworkStream.ReadTimeOut = 5000;
                    // Acknowledgement expected
                    byte[] buffer = new byte[4];
                    // A single Read may return fewer than four bytes; the loop below collects the
                    // rest.
                    int length = ServerNetworkStream.Read(buffer, 0, buffer.Length);

                    // A 0-byte read means the stream ended. The loop stops, and the partly filled
                    // buffer, whose zero bytes fail the type check, goes to
                    // ConnectAcknowledgement.
                    while (length < 4)
                    {
                        int tmp = ServerNetworkStream.Read(buffer, length, buffer.Length - length);
                        if (tmp == 0)
                            break;
                        length += tmp;
                    }

                    return ConnectAcknowledgement(buffer);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Collects retained messages under a topic. It subscribes (waiting for the SUBACK), sleeps
        /// 2 s while the broker delivers retained publishes through the listener, then unsubscribes
        /// and waits up to browse_timeout for the UNSUBACK to clear RootBrowsingState. If
        /// RootBrowsingState is already false, the wait is skipped. With browse_timeout 8000 the
        /// caller is blocked for about 10 s at most.
        /// </summary>
        public void MqttRootBrowse(string topic, double browse_timeout, bool unsubscribe = true)
        {
            try
            {

                // subscribe to root
                SubscribeToTopic(topic);

                // Gives the broker time to deliver retained messages for the new subscription
                // before the unsubscribe goes out.
                Thread.Sleep(2000);

                ushort packet_id = 0;

                // then unsubscribe to get the root retained payloads
                if (unsubscribe)
                {
                    // Stored before sending so UnsubscribeAcknowledge can recognize the UNSUBACK
                    // for the root browse.
                    RootBrowsingPacketID = GetPacketID();
                    packet_id = RootBrowsingPacketID;
                    PendingRemoveTopics.Add(packet_id, topic);
                    UnsubscribeFromTopic(topic, packet_id);
                }

                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();
                // Ends as soon as the root UNSUBACK clears RootBrowsingState, or when
                // browse_timeout passes.
                while (RootBrowsingState && stop_watch.Elapsed < TimeSpan.FromMilliseconds(browse_timeout))
                {
                    Thread.Sleep(500);

                    // After a quarter of the timeout, 2000 ms for 8000, every 500 ms tick sends a
                    // fresh UNSUBSCRIBE with a new id. Only the newest id in RootBrowsingPacketID
                    // can end the wait, and these retries are not added to PendingRemoveTopics.
                    if(stop_watch.Elapsed > TimeSpan.FromMilliseconds(browse_timeout / 4))
                    {
                        if (unsubscribe)
                        {
                            RootBrowsingPacketID = GetPacketID();
                            packet_id = RootBrowsingPacketID;
                            UnsubscribeFromTopic(topic, packet_id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Same sequence as MqttRootBrowse but awaits Task.Delay instead of sleeping, so the waits
        /// hold no thread. The subscribe call itself still blocks until its SUBACK.
        /// </summary>
        public async Task MqttRootBrowseAsync(string topic, double browse_timeout, bool unsubscribe = true)
        {
            try
            {

                // subscribe to root
                SubscribeToTopic(topic);

                await Task.Delay(2000);

                ushort subscribe_id = 0;

                // then unsubscribe to get the root retained payloads
                if (unsubscribe)
                {
                    RootBrowsingPacketID = GetPacketID();
                    subscribe_id = RootBrowsingPacketID;
                    PendingRemoveTopics.Add(subscribe_id, topic);
                    UnsubscribeFromTopic(topic, subscribe_id);
                }

                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();
                while (RootBrowsingState && stop_watch.Elapsed < TimeSpan.FromMilliseconds(browse_timeout))
                {
                    await Task.Delay(500);

                    if (stop_watch.Elapsed > TimeSpan.FromMilliseconds(browse_timeout / 4))
                    {
                        if (unsubscribe)
                        {
                            RootBrowsingPacketID = GetPacketID();
                            subscribe_id = RootBrowsingPacketID;
                            UnsubscribeFromTopic(topic, subscribe_id);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                WriteLog(error);
            }
        }

        /// <summary>
        /// Splits on Environment.NewLine and then each line at its first colon only, so values may
        /// contain colons: "URL:host:1883" gives key "URL" and value "host:1883". Lines without a
        /// colon are dropped, later duplicate keys overwrite earlier ones, and nothing is trimmed.
        /// </summary>
        private Dictionary<string, string> ParseStringOptions(string options)
        {
            var dictionary = new Dictionary<string, string>();

            try
            {
                var colon_fields = options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                foreach (var colon_field in colon_fields)
                {
                    // The count of 2 limits the split to the first colon.
                    var kvp = colon_field.Split(new char[] { ':' }, 2);

                    if(kvp.Count() == 2)
                    {
                        dictionary[kvp[0]] = kvp[1];
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return dictionary;
        }

        /// <summary>
        /// Stores the raw text, applies the parsed dictionary, then refreshes the label and display
        /// names, which depend on Port.
        /// </summary>
        public void UpdateSettings(string options)
        {
            try
            {
                OriginalStringOptions = options;

                UpdateSettings(ParseStringOptions(OriginalStringOptions));

                // An empty Label falls back to Url as it stands at this point; the constructors
                // set Url only after this call.
                Label = string.IsNullOrEmpty(Label) ? Url : Label;

                UserFriendlyName = "MQTT Broker (" + Port.ToString() + ")";

                GuiFriendlyName = Port.ToString() + " (MQTT Broker)";
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// NewOptions take precedence when present; otherwise the stored Options are applied.
        /// </summary>
        public void UpdateSettings(ServerInfo serverInfo)
        {
            if(serverInfo.NewOptions != null)
            {
                UpdateSettings(serverInfo.NewOptions);
            }
            else
            {
                UpdateSettings(serverInfo.Options);
            }
        }

        /// <summary>
        /// Applies only the keys present. Absent keys and values that fail to parse leave the
        /// current setting as it is, so one call can change a single option. Errors are logged, and
        /// settings applied before the error stay.
        /// </summary>
        public void UpdateSettings(Dictionary<string, string> options)
        {
            try
            {
                OriginalOptionsDictionary = options;

                // When no text form is supplied, one is rebuilt from the dictionary itself, so
                // OriginalStringOptions always follows the last options applied.
                if (options.ContainsKey("OriginalStringOptions"))
                {
                    OriginalStringOptions = options["OriginalStringOptions"];
                }
                else
                {
                    OriginalStringOptions = GetOriginalStringOptions(options);
                }

                if (options.ContainsKey("Username"))
                {
                    Username = options["Username"];
                }

                if (options.ContainsKey("Password"))
                {
                    Password = options["Password"];
                }

                if (options.ContainsKey("Port") && int.TryParse(options["Port"], out int port))
                {
                    Port = port;
                }

                if(options.ContainsKey("TLS") && bool.TryParse(options["TLS"], out bool tls_result))
                {
                    TLS = tls_result;
                }

                // "CertificatePath" wins when both keys are present; "Certificate" is used only
                // without it.
                if (options.ContainsKey("CertificatePath"))
                {
                    CertificatePath = options["CertificatePath"];
                }
                else if (options.ContainsKey("Certificate"))
                {
                    CertificatePath = options["Certificate"];
                }

                if (options.ContainsKey("Label"))
                {
                    Label = options["Label"];
                }

                if(options.ContainsKey("URL"))
                {
                    UrlWithoutPort = options["URL"];
                }

                if (options.ContainsKey("PingPeriodically") && bool.TryParse(options["PingPeriodically"], out bool ping_result))
                {
                    PingPeriodically = ping_result;
                }

                if(options.ContainsKey("LastContactTimeout") && int.TryParse(options["LastContactTimeout"], out int t1))
                {
                    LastContactTimeout = t1;
                }

                if(options.ContainsKey("PingRequestTimeout") && int.TryParse(options["PingRequestTimeout"], out int t2))
                {
                    PingRequestTimeout = t2;
                }

                if(options.ContainsKey("IdleReconnect") && bool.TryParse(options["IdleReconnect"], out bool reconnect_result))
                {
                    IdleReconnect = reconnect_result;
                }

                if(options.ContainsKey("IdleTimeout") && int.TryParse(options["IdleTimeout"], out int timeout_result))
                {
                    IdleTimeout = timeout_result;
                }

                if(options.ContainsKey("MaxItemAge") && int.TryParse(options["MaxItemAge"], out int r))
                {
                    MaxItemAge = r;
                }

                if(options.ContainsKey("ArchiveMonitor") && bool.TryParse(options["ArchiveMonitor"], out bool result1))
                {
                    ArchiveMonitor = result1;
                }

                if (options.ContainsKey("ClientID"))
                {
                    ClientID = options["ClientID"];
                }

                // The option is multiplied by 60 before being written as two bytes; "1" stores 60.
                if (options.ContainsKey("KeepAlive") && int.TryParse(options["KeepAlive"], out int time))
                {
                    KeepAlive = TwoByte.Write(time * 60);
                }

                // Both accepted spellings of the web-services name select Fenvovo, and "Basic" is
                // an alias for JsonOPC. Any other text, "Dynamic" included, selects Dynamic.
                if (options.ContainsKey("ServiceType"))
                {
                    switch (options["ServiceType"])
                    {
                        case "IoTHub":
                            ServiceType = MQTT_Library.MQTT.ServiceType.IoTHub;
                            break;
                        case "IoTGateway":
                            ServiceType = MQTT_Library.MQTT.ServiceType.IoTGateway;
                            break;
                        case "AmazonWebSerives":
                        case "AmazonWebServices":
                            ServiceType = MQTT_Library.MQTT.ServiceType.Fenvovo;
                            break;
                        case "SparkplugB":
                            ServiceType = MQTT_Library.MQTT.ServiceType.SparkplugB;
                            break;
                        case "Basic":
                        case "JsonOPC":
                            ServiceType = MQTT_Library.MQTT.ServiceType.JsonOPC;
                            break;
                        default:
                            ServiceType = MQTT_Library.MQTT.ServiceType.Dynamic;
                            break;
                    }
                }

                if(options.ContainsKey("AliasAttribute"))
                {
                    AliasAttribute = options["AliasAttribute"];
                }

                if(options.ContainsKey("DatatypeAttribute"))
                {
                    DatatypeAttribute = options["DatatypeAttribute"];
                }

                if(options.ContainsKey("DescriptionAttribute"))
                {
                    DescriptionAttribute = options["DescriptionAttribute"];
                }

                if(options.ContainsKey("ItemIDAttribute"))
                {
                    ItemIDAttribute = options["ItemIDAttribute"];
                }

                if(options.ContainsKey("NameAttribute"))
                {
                    NameAttribute = options["NameAttribute"];
                }

                if(options.ContainsKey("PathAttribute"))
                {
                    PathAttribute = options["PathAttribute"];
                }

                if(options.ContainsKey("QualityAttribute"))
                {
                    QualityAttribute = options["QualityAttribute"];
                }

                if(options.ContainsKey("ServerTimestampAttribute"))
                {
                    ServerTimestampAttribute = options["ServerTimestampAttribute"];
                }

                if(options.ContainsKey("SourceTimestampAttribute"))
                {
                    SourceTimestampAttribute = options["SourceTimestampAttribute"];
                }

                if(options.ContainsKey("ValueAttribute"))
                {
                    ValueAttribute = options["ValueAttribute"];
                }

                if(options.ContainsKey("WriteableAttribute"))
                {
                    WriteableAttribute = options["WriteableAttribute"];
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Inverse of ParseStringOptions: each pair becomes "key:value" followed by
        /// Environment.NewLine, so the result ends with a newline. {Port=1883} gives "Port:1883"
        /// and a line break.
        /// </summary>
        public static string GetOriginalStringOptions(Dictionary<string, string> options)
        {
            string original = "";
            foreach (var kvp in options)
            {
                original += string.Format("{0}:{1}{2}", kvp.Key, kvp.Value, Environment.NewLine);
            }

            return original;
        }

        /// <summary>
        /// Re-enables the items that are still marked enabled in each subscription after a new
        /// connection.
        /// </summary>
        private void EnableSubscriptionItems()
        {
            try
            {
                if (Subscriptions.Any())
                {
                    foreach (ISubscription subscription in Subscriptions.Values)
                    {
                        var items = subscription.Items.Where(i => i.Enabled).ToList();
                        subscription.EnableItems(items, true);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        #endregion

        #region Client Class Methods - from Client and Transmit Classes
        /// <summary>
        /// Opens a new stream to UrlWithoutPort and Port, with TLS and the certificate path when
        /// configured. The previous stream is not closed here. For TLS it logs each certificate's
        /// issuer and subject.
        /// </summary>
        private void InitializeNetworkStream()
        {
            try
            {
                WriteLog("Initializing NetworkStream {0}", TLS ? "with TLS" : "");

                PortPingSuccess = false;

                // If construction throws, the assignment does not happen and the previous stream
                // object stays in place.
                ServerNetworkStream = new MqttNetworkStream(UrlWithoutPort, TLS, Port, CertificatePath, this);

                if (TLS && ServerNetworkStream != null)
                {
                    WriteLog("Successfully initialized NetworkStream {0}", TLS ? "with TLS" : "");

                    WriteLog("NetworkStream Certificate Path is \"{0}\"", ServerNetworkStream.CertificatePath);

                    if (ServerNetworkStream.Certificate != null)
                    {
                        foreach (var cert in ServerNetworkStream.Certificate)
                        {
                            WriteLog("NetworkStream Certificate Issuer is \"{0}\"", cert.Issuer);
                            WriteLog("NetworkStream Certificate Subject is \"{0}\"", cert.Subject);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Checks the WCF client and reports whether a process with its name is running. On an
        /// exception it logs and returns false.
        /// </summary>
        private bool InitializeWCF()
        {
            try
            {
                WriteLog("Initializing WCF Client");
                WcfClient.CheckWcfClient();
                return Process.GetProcessesByName(WcfClient.WcfClientName).Any();
            }
            catch (Exception e)
            {
                WriteLog(e);

                LogTrace.WriteError("Unable to communicate with process \"OPC Expert SparkplugB\", ensure this process is running before using MQTT");

                CheckForDisconnection(e);

                return false;
            }
        }

        /// <summary>
        /// Creates the ping timer. The interval uses integer division before the conversion, so
        /// 15001 gives 7500 ms. System.Timers.Timer raises Elapsed on pool threads, which is why
        /// ticks can overlap and ping_request_sent exists.
        /// </summary>
        private void InitializePingTimer()
        {
            try
            {
                WriteLog(true, "Attempting to initialize Ping timer");
                Timer = new System.Timers.Timer();

                // Half the contact timeout means at least one check falls inside each silent
                // period of LastContactTimeout.
                Timer.Interval = (double)(LastContactTimeout / 2);

                Timer.Elapsed += Timer_Elapsed;
                Timer.Enabled = true;
                Timer.Start();

                WriteLog(true, "Ping timer initialize successfully");
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        #region NetworkStream Methods

        /// <summary>
        /// Writes one complete packet under network_lock. A missing stream or a write exception
        /// marks the server Reconnecting and returns false. When CanWrite is false, nothing is
        /// written but the method still returns true and restarts last_write_time.
        /// </summary>
        private bool WriteToNetworkStream(byte[] buffer)
        {
            try
            {
                lock (network_lock)
                {
                    if (ServerNetworkStream == null)
                    {
                        State = ServerState.Reconnecting;
                        return false;
                    }

                    // The lock covers the whole write, so a large PUBLISH and a small ack cannot
                    // interleave when both use this method.
                    if (ServerNetworkStream.CanWrite())
                    {
                        ServerNetworkStream.Write(buffer);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);

                State = ServerState.Reconnecting;

                WriteEventLog("Attempting to reconnect to \"{0}\"", Url);

                return false;
            }

            // A successful write restarts the write stopwatch, which keeps Timer_Elapsed from
            // pinging for the next 10000 ms.
            if (last_write_time != null)
            {
                last_write_time?.Reset();
                last_write_time?.Start();
            }

            return true;
        }

        /// <summary>
        /// Closes the stream and logs any exception's message, so a refused connection cannot fail
        /// a second time here.
        /// </summary>
        private void CloseNetworkStream()
        {
            try
            {
                ServerNetworkStream.Close();
            }
            catch (Exception e)
            {
                WriteLog(e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Stops each subscription's polling thread. An exception ends the loop and is logged, and
        /// a null Subscriptions returns at once.
        /// </summary>
        private void StopSubscriptionsPolling()
        {
            try
            {
                if (Subscriptions == null)
                {
                    return;
                }

                foreach (MqttSubscription subscription in Subscriptions.Values.Select(s => s as MqttSubscription))
                {
                    subscription.StopPollingThread();
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Runs on a pool thread each tick. Nothing happens while a read arrived within
        /// LastContactTimeout, or while under 10000 ms have passed since the last write. Otherwise
        /// it sends PINGREQ and, if reads are still silent beyond LastContactTimeout, waits up to
        /// PingRequestTimeout for PINGRESP; with no reply the state becomes Reconnecting. With the
        /// defaults, 15 s of read silence and 10 s without writes start a ping and a wait of up to
        /// 10 s.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (last_read_time.ElapsedMilliseconds < LastContactTimeout)
            {
                return;
            }
            else if (last_write_time?.ElapsedMilliseconds > 10000 && Connected)
            {
                // Restarted before the ping, so a later tick cannot ping again for another 10000
                // ms.
                last_write_time.Reset();
                last_write_time.Start();

                try
                {
                    if (Connected && ServerNetworkStream.CanWrite())
                    {
                        if (ping_request_sent)
                        {
                            // wait for ping response from broker
                            return;
                        }

                        // Cleared before sending so that a PINGRESP answering an earlier ping is
                        // not taken as the answer to this one.
                        ping_response = false;
                        ping_request_sent = true;

                        ServerNetworkStream.Write(PingRequestPacket.Instance.AsBytes());

                        WriteLog("Sent Ping Request packet to {0}", Url);

                        if(last_read_time.ElapsedMilliseconds > LastContactTimeout)
                        {
                            // every LastContactTimeout / 2 time, a ping is sent
                            // if the read_timer ever goes over the LastContactTimeout, then the server will be disconnected

                            if(!WaitForSignOfLife())
                            {
                                State = ServerState.Reconnecting;
                                WriteLog("Ping request timedout, state set to reconnecting...");
                            }
                        }

                        ping_request_sent = false;
                    }
                }
                catch (Exception error)
                {
                    WriteLog(error);
                    State = ServerState.Reconnecting;
                    ping_request_sent = false;
                }
            }
        }

        /// <summary>
        /// Maps the fixed logical names the encoder uses to the configured names. With
        /// SourceTimestampAttribute left at "Timestamp", key "SourceTimestamp" maps to "Timestamp".
        /// </summary>
        private void PopulateJsonAttributes()
        {
            JsonAttributes["Alias"] = AliasAttribute;
            JsonAttributes["Datatype"] = DatatypeAttribute;
            JsonAttributes["Description"] = DescriptionAttribute;
            JsonAttributes["ItemID"] = ItemIDAttribute;
            JsonAttributes["Name"] = NameAttribute;
            JsonAttributes["Path"] = PathAttribute;
            JsonAttributes["Quality"] = QualityAttribute;
            JsonAttributes["ServerTimestamp"] = ServerTimestampAttribute;
            JsonAttributes["SourceTimestamp"] = SourceTimestampAttribute;
            JsonAttributes["Value"] = ValueAttribute;
            JsonAttributes["Writeable"] = WriteableAttribute;
        }

        /// <summary>
        /// Dispatches on the Sparkplug message type found in the topic. Death certificates mark
        /// matching values bad, birth certificates create branches and items, and data messages
        /// update values. The NCMD and DCMD handlers are empty, and STATE is accepted and ignored.
        /// </summary>
        private void RespondToSpark(PublishPacket packet)
        {
            switch (SparkplugB.GetMessageType((string)packet.Topic))
            {
                case "NCMD":
                    RespondToNCMD(packet);
                        break;
                case "DCMD":
                    RespondToDCMD(packet);
                        break;
                case "NDEATH":
                case "DDEATH":
                    WriteEventLog(string.Format(@"Received Death Certificate from ""{0}""", packet.Topic));
                    var death_payload = Payload.Parser.ParseFrom(packet.OriginalPacket, packet.PayloadIndex, packet.PayloadLength);

                    ProcessDeathCertificate((string)packet.Topic, death_payload);
                    break;
                case "NBIRTH":
                case "DBIRTH":
                    // Birth topics ending in "_Properties" are processed without the log line.
                    if(packet.Topic.EndsWith("_Properties") || packet.Topic.EndsWith("_Properties"))
                    {
                    }
                    else
                    {
                        WriteLog(string.Format(@"Received Birth Certificate from ""{0}""", packet.Topic));
                    }
                    ProcessBirthCertificate(packet);
                    break;
                case "NDATA":
                case "DDATA":
                    ProcessDataUpdate(packet);
                    break;
                case "STATE":
                    break;
            }

            WriteLog(true, "Finished parsing resource");
        }

        /// <summary>
        /// Finds or builds the branch for the topic, parses the protobuf from the packet's payload
        /// slice, tells JsonReceive, and applies each metric.
        /// </summary>
        private void ProcessDataUpdate(PublishPacket packet)
        {
            EBranch parent = CreateBranchesFromTopic(packet);

            WriteLog(true, string.Format("Attempting to parse protobuf payload of size {0} bytes", packet.PayloadLength));

            Payload payload = Payload.Parser.ParseFrom(packet.OriginalPacket, packet.PayloadIndex, packet.PayloadLength);

            // The callback gets the parsed object before any values are applied.
            JsonReceive?.Invoke(packet.Topic, payload);

            WriteLog(true, "***************************************************");
            WriteLog(true, string.Format("Parsed payload with {0} metrics", payload.Metrics.Count));
            WriteLog(true, "***************************************************");

            ProcessDataUpdateMetrics(parent, payload, packet.Topic);
        }

        /// <summary>
        /// Finds the branch for a Sparkplug topic through three lookups before building anything:
        /// the wildcard form of the topic in ExistingBranches, the same key among the top-level
        /// Branches, then the top-level Branches with the message-type level removed. Only when all
        /// three miss does UpdateBranchesSpark walk the topic and create branches.
        /// </summary>
        private EBranch CreateBranchesFromTopic(PublishPacket packet)
        {
            string topic = SparkplugB.ConvertToWildCardTopic(packet.Topic);
            
            if(ExistingBranches.TryGetValue(topic, out var parent))
            {
                return parent;
            }

            if(Branches.TryGetValue(topic, out parent))
            {
                return parent;
            }
            
            // The third lookup uses the topic with its message-type level removed, via
            // SparkplugB.RemoveMessageLevelTopic.
            topic = SparkplugB.RemoveMessageLevelTopic(topic);

            if (Branches.TryGetValue(topic, out parent))
            {
                return parent;
            }

            return UpdateBranchesSpark(packet);
        }

        /// <summary>
        /// Makes sure an item and its stored properties exist for one metric and returns the
        /// properties. "bdSeq" and reserved Sparkplug names return false. A name containing '/' is
        /// a path: its leading parts become nested branches and the last part is the item name, so
        /// "Motor/Speed" creates branch "Motor" holding item "Speed". The key is the metric's item
        /// id or, failing that, the topic without its message level, "/" and the name.
        /// </summary>
        private bool CreateMqttPropertiesFromMetric(EBranch parent, Payload.Types.Metric metric, string topic, out MqttItemProperties properties)
        {
            properties = null;

            string name = metric.Name;

            // The Sparkplug birth/death sequence metric is bookkeeping and never becomes an item.
            if (name == "bdSeq")
            {
                return false;
            }

            EBranch parent_branch = parent;

            if (SparkplugB.IsReservedSparkplugBName(name))
            {
                return false;
            }


            // Only slash-separated metric names create extra branch levels; plain names attach to
            // parent.
            if (name.Contains('/'))
            {
                // construct link to true parent branch
                var name_space = name.Split('/');
                // The topic plus every path part except the last, looked up in ExistingBranches in
                // the same wildcard form in which new branches are cached below.
                var branch_topic = topic + MQTT_Library.MQTT.TopicSeparator + string.Join(MQTT_Library.MQTT.TopicSeparator, name_space.ToList().Take(name_space.Count() - 1).ToArray());

                // the last name is the item name
                name = name_space[name_space.Length - 1];
                
                branch_topic = SparkplugB.ConvertToWildCardTopic(branch_topic);

                if (ExistingBranches.ContainsKey(branch_topic))
                {
                    parent_branch = ExistingBranches[branch_topic];
                }
                else
                {

                    // Walks the path parts, creating a missing branch at each level and caching it
                    // under the wildcard form of its topic, so the next metric on the same path is
                    // found by the lookup above.
                    for (int i = 0; i < name_space.Count() - 1; i++)
                    {
                        string name_space_branch_name = name_space[i].Trim(new[] { '\"' });
                        string browse_path = GetMqttItemBrowsePath(parent_branch, name_space_branch_name);

                        if (!parent_branch.Branches.ContainsKey(browse_path))
                        {
                            MqttBranch new_branch = new MqttBranch(parent_branch, name_space_branch_name)
                            {
                                Server = this,
                                Topic = string.Format("{0}/{1}", topic, string.Join(MQTT_Library.MQTT.TopicSeparator, name_space.Take(i + 1).ToArray()))
                            };

                            parent_branch.Branches.Add(browse_path, new_branch);

                            string wild_card_topic = SparkplugB.ConvertToWildCardTopic(new_branch.Topic);
                            ExistingBranches[wild_card_topic] = new_branch;
                        }

                        parent_branch = parent_branch.Branches[browse_path];
                    }
                }
            }

            // A metric-supplied item id takes precedence over the key built from the topic and
            // name.
            string item_id = SparkplugB.GetMetricItemID(metric);

            if (string.IsNullOrEmpty(item_id))
            {
                item_id = SparkplugB.RemoveMessageLevelTopic(topic) + "/" + name;

            }

            if (!parent_branch.Items.ContainsKey(item_id))
            {
                string wild_card_topic = SparkplugB.ConvertToWildCardTopic(topic);
                // A "Name" entry in the metric's property set replaces the display name used in
                // the new item's properties.
                if(metric.Properties != null && metric.Properties.Keys.Contains("Name"))
                {
                    var name_index = metric.Properties.Keys.IndexOf("Name");
                    name = metric.Properties.Values[name_index].StringValue;
                }
                var properties_create = CreateMqttItemProperties(metric, name, SparkplugB.ConvertToWildCardTopic(wild_card_topic));
                var item = new MqttItem(parent_branch, item_id, properties_create)
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.SparkplugB,
                    Topic = wild_card_topic,
                    PublishName = metric.Name,
                    OriginalItemID = item_id,
                    BrowsePathAlias = item_id,
                    State = EItem.ItemState.Disconnected
                };

                parent_branch.Items.Add(item_id, item);
                AddToPropertiesDictionary(item_id, properties_create);
                UpdateSubscriptionItemDatatypeAsync(item_id, properties_create);
            }

            var mqtt_item = parent_branch.Items[item_id] as MqttItem;

            // An item can exist without a stored entry; the entry is rebuilt from this metric and
            // also pushed into the item.
            if (!PropertiesDictionary.ContainsKey(item_id))
            {
                properties = CreateMqttItemProperties(metric, mqtt_item.UserFriendlyName, SparkplugB.ConvertToWildCardTopic(mqtt_item.Topic));
                mqtt_item.SetProperties((object)properties);

                AddToPropertiesDictionary(item_id, properties);
                UpdateSubscriptionItemDatatypeAsync(item_id, properties);
            }
            
            properties = properties ?? PropertiesDictionary[item_id];

            // The value is applied here only under branches whose browse path contains
            // "_Properties". Elsewhere the caller decides when to update.
            if (parent_branch.BrowsePath.Contains("_Properties") || parent_branch.BrowsePath.Contains("_Properties"))
            {
                UpdateMqttItemProperties(properties, metric);
                mqtt_item.SetProperties(properties.Value, properties.GetQuality(), properties.SourceTimestamp);
            }

            return properties != null;
        }

        /// <summary>
        /// Builds or finds the topic's branch, parses the birth payload, tells JsonReceive, and
        /// creates branches and items for every metric.
        /// </summary>
        private void ProcessBirthCertificate(PublishPacket packet)
        {
            // Creates the expert resources if they don't exist
            EBranch parent = CreateBranchesFromTopic(packet);

            WriteLog(true, string.Format("Attempting to parse protobuf payload of size {0} bytes", packet.PayloadLength));

            Payload payload = Payload.Parser.ParseFrom(packet.OriginalPacket, packet.PayloadIndex, packet.PayloadLength);

            JsonReceive?.Invoke(packet.Topic, payload);

            WriteLog(true, string.Format("Parsed payload with {0} metrics", payload.Metrics.Count));

            ProcessBirthCertificateMetrics(parent, payload, packet.Topic);
        }

        /// <summary>
        /// Creates or finds each metric's item and records the payload timestamp as its birth time.
        /// An exception stops the remaining metrics and is logged.
        /// </summary>
        private void ProcessBirthCertificateMetrics(EBranch parent, Payload payload, string topic)
        {
            WriteLog(true, "Attempting to create sub-branch and item resources");

            try
            {
                foreach (Payload.Types.Metric metric in payload.Metrics)
                {
                    if (CreateMqttPropertiesFromMetric(parent, metric, topic, out MqttItemProperties properties))
                    {
                        if (payload.HasTimestamp)
                        {
                            properties.BirthCertificateTimestamp = payload.Timestamp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            WriteLog(true, "Finished to creating sub-branch and item resources");
        }

        /// <summary>
        /// Applies a data metric to an existing entry only when the metric has its own timestamp
        /// and the payload is newer than the entry's last death certificate. A death at 1000 with a
        /// payload at 1000 or 900 is ignored; a payload at 1100 is applied.
        /// </summary>
        private void ProcessDataUpdateProperties(string key, Payload payload, Payload.Types.Metric metric)
        {
            if (!PropertiesDictionary.TryGetValue(key, out MqttItemProperties properties))
            {
                return;
            }

            if (!metric.HasTimestamp)
            {
                return;
            }

            // The comparison is strict, so data stamped exactly at the death time counts as stale.
            if (!(properties.DeathCertificateTimestamp < payload.Timestamp))
            {
                return;
            }

            UpdateMqttItemProperties(properties, metric);

            properties.PayloadTimestamp = payload.Timestamp;
        }

        /// <summary>
        /// Historical metrics are ignored entirely. Otherwise the value is set and the quality
        /// chosen in this order: no property set gives 192; a StatusCode property switches the
        /// entry to status-code mode with that code; a Quality property sets that quality; an entry
        /// already in status-code mode takes the metric's status code as its quality; anything else
        /// gives 192.
        /// </summary>
        private void UpdateMqttItemProperties(MqttItemProperties properties, Payload.Types.Metric metric)
        {
            if(metric.IsHistorical) return;

            properties.SourceTimestamp = SparkplugB.ParsePayloadTimestamp(metric.Timestamp);
            properties.IsTransient = metric.IsTransient;
            properties.IsHistorical = metric.IsHistorical;

            if (SparkplugB.TryGetMetricValue(metric, out object value))
            {
                properties.SetValue(value);

                // Without any metric properties the entry also leaves status-code mode.
                if (metric.Properties == null)
                {
                    properties.UseStatusCode = false;
                    properties.SetQuality(192);
                }
                else if(metric.Properties.Keys.Contains("StatusCode"))
                {
                    properties.UseStatusCode = true;

                    uint status_code = SparkplugB.GetMetricStatusCode(metric);

                    properties.StatusCode = new Opc.Ua.StatusCode(status_code);
                }
                else if(metric.Properties.Keys.Contains("Quality"))
                {
                    properties.SetQuality(SparkplugB.GetMetricQuality(metric));
                }
                else if(properties.UseStatusCode)
                {
                    properties.SetQuality(SparkplugB.GetMetricStatusCode(metric));
                }
                else
                {
                    properties.SetQuality(192);
                }
            }

            // Set even when no value could be read, so the next poll still pushes the new
            // timestamp and flags.
            properties.UpdatePending = true;
        }

        /// <summary>
        /// For each metric except "bdSeq", the key is the metric's item id, or the full topic plus
        /// separator plus name. A key not yet stored creates the item and applies the value at
        /// once; a known key goes through the death-timestamp check. The counts only feed the log
        /// line.
        /// </summary>
        private void ProcessDataUpdateMetrics(EBranch parent, Payload payload, string topic)
        {
            WriteLog(true, "Attempting to update sub-branch and item resources");

            int update_count = 0;
            int create_count = 0;
            foreach (Payload.Types.Metric metric in payload.Metrics)
            {
                string name = metric.Name;

                if(name == "bdSeq")
                {
                    continue;
                }

                EBranch parent_branch = parent;

                // This key uses the full topic, while CreateMqttPropertiesFromMetric builds its
                // fallback key from the topic with the message level removed.
                string key = SparkplugB.GetMetricItemID(metric);

                if (string.IsNullOrEmpty(key))
                {
                    key = topic + MQTT_Library.MQTT.TopicSeparator + name;
                }

                // New keys skip the death-timestamp check, so the first value from a metric is
                // always applied.
                if (!PropertiesDictionary.ContainsKey(key))
                {
                    if (CreateMqttPropertiesFromMetric(parent, metric, topic, out MqttItemProperties properties))
                    {
                        if (payload.HasTimestamp)
                        {
                            properties.PayloadTimestamp = payload.Timestamp;
                        }

                        UpdateMqttItemProperties(properties, metric);
                        create_count++;
                        update_count++;
                    }
                }
                else
                {
                    ProcessDataUpdateProperties(key, payload, metric);
                    update_count++;
                }
            }

            WriteLog(true, string.Format("Finished updating {0} items. Created {1} new items.", update_count, create_count));
        }

        /// <summary>
        /// New properties start with quality 0, no value, rate 1000, the given topic and the
        /// metric's data type. A readable value replaces the null, and a StatusCode property
        /// switches the entry to status-code mode.
        /// </summary>
        private MqttItemProperties CreateMqttItemProperties(Payload.Types.Metric metric, string item_name, string topic)
        {
            MqttItemProperties properties = new MqttItemProperties()
            {
                Description = item_name,
                DataType = SparkplugB.GetMetricDataType(metric.Datatype),
                UpdateRate = 1000,
                Topic = topic
            };

            properties.SetQuality(0);
            properties.Value = null;

            if (SparkplugB.TryGetMetricValue(metric, out object value))
            {
                properties.SetValue(value);

                if (metric.Properties != null && metric.Properties.Keys.Contains("StatusCode"))
                {
                    var index = metric.Properties.Keys.IndexOf("StatusCode");
                    properties.UseStatusCode = true;
                    properties.StatusCode = (Opc.Ua.StatusCode)metric.Properties.Values[index].IntValue;
                }
            }

            // The source timestamp always comes from the metric, even when no value could be read.
            properties.SourceTimestamp = SparkplugB.ParsePayloadTimestamp(metric.Timestamp);
            
            return properties;
        }

        /// <summary>
        /// Builds one branch per topic level. Level 0 hangs off the server, keyed by name; deeper
        /// levels hang off the previous branch, keyed by GetMqttItemBrowsePath. A level at index 2
        /// that is a Sparkplug message type is skipped, so ns/Group/DDATA/Node/Device produces ns,
        /// Group, Node and Device. An empty level throws, and the PUBLISH handler's catch logs it.
        /// </summary>
        private EBranch UpdateBranchesSpark(PublishPacket packet)
        {
            if (ExistingBranches.TryGetValue((string)packet.Topic, out var found_branch))
            {
                return found_branch;
            };


            WriteLog(true, "Attempting to create parent branch/resources");

            // The topic is split with PublishPacket.Split, not string.Split.
            string[] branches = PublishPacket.Split((string)packet.Topic);

            EBranch parent = null;

            for (int i = 0; i < branches.Length; i++)
            {
                string name = branches[i].Trim(new[] { '\"' });
                if (i == 0)
                {
                    if (!Branches.ContainsKey(name))
                    {
                        MqttBranch new_branch = new MqttBranch(this, name)
                        {
                            Server = this,
                            Topic = SparkplugB.ConvertToWildCardTopic(string.Join(MQTT_Library.MQTT.TopicSeparator, branches.Take(i + 1).ToArray()))
                        };

                        lock (rebirth_lock)
                        {
                            WriteLog("Appending \"" + new_branch.UserFriendlyName + "\" to \"" + UserFriendlyName + "\"");
                            Branches.Add(name, new_branch);

                            WriteLog("Adding ExistingBranches key \"" + new_branch.Topic + "\" with branch \"" + new_branch.UserFriendlyName + "\"");
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }

                    }
                    parent = Branches[name];
                }
                else
                {
                    // An empty name at a level above 0, as from "a//b", throws, so no branch with
                    // an empty name is ever created.
                    if (string.IsNullOrEmpty(name))
                    {
                        // Log trace: empty topic names are not allowed
                        throw new ArgumentException(string.Format("Topic contained an empty topic level (at index {0}). \"{1}\". Cannot create branch with an empty name.", i, packet.Topic));
                    }
                    else if (i == 2 && SparkplugB.IsMessageType(name))
                    {
                        // branch message type not created from topic
                    }
                    else
                    {

                        // The child's key comes from the parent's browse path, so the same name
                        // under different parents gets different keys.
                        string browse_path = GetMqttItemBrowsePath((EBranch)parent, name);
                        if (!parent.Branches.ContainsKey(browse_path))
                        {
                            MqttBranch new_branch = new MqttBranch(parent, name)
                            {
                                Server = this,
                                Topic = SparkplugB.ConvertToWildCardTopic(string.Join(MQTT_Library.MQTT.TopicSeparator, branches.Take(i + 1).ToArray()))
                            };

                            lock (rebirth_lock)
                            {
                                WriteLog("Appending \"" + new_branch.UserFriendlyName + "\" to \"" + parent.UserFriendlyName + "\"");
                                parent.Branches.Add(browse_path, new_branch);

                                WriteLog("Adding ExistingBranches key \"" + new_branch.Topic + "\" with branch \"" + new_branch.UserFriendlyName + "\"");
                                ExistingBranches[new_branch.Topic] = new_branch;
                            }
                        }

                        parent = parent.Branches[browse_path];
                    }
                }
            }

            WriteLog(true, "Finished creating parent branch/resources");


            return parent;
        }

        /// <summary>
        /// Merges a browse tree returned by the broker into the server's branches, starting each
        /// top-level node at level 0.
        /// </summary>
        private void UpdateBranchesSpark(TopicTree tree)
        {
            foreach (TopicBranch branch in tree.Branches)
            {
                UpdateBranchesSpark(this, branch, 0);
            }
        }

        /// <summary>
        /// Recursive merge. At the server, branches are keyed by name and the name is also their
        /// Topic. Below the server, key and Topic are the parent's BrowsePath joined to the name
        /// with the topic separator. Cache entries already in ExistingBranches are not overwritten.
        /// </summary>
        private void UpdateBranchesSpark(Resource resource, TopicBranch branch, int level)
        {
            if (resource is EServer server)
            {
                string key = branch.Name ?? "";

                if (!server.Branches.ContainsKey(key))
                {
                    MqttBranch test_branch = new MqttBranch(resource, branch.Name)
                    {
                        Topic = key,
                    };

                    server.Branches.Add(key, test_branch);

                    if (!ExistingBranches.ContainsKey(test_branch.Topic))
                    {
                        ExistingBranches[test_branch.Topic] = test_branch;
                    }
                }

                foreach (TopicBranch sub_branch in branch.Branches)
                {
                    UpdateBranchesSpark(server.Branches[key], sub_branch, level + 1);
                }

                return;
            }

            if (resource is EBranch eb)
            {
                // Keys below the top level are built from BrowsePath, not from
                // GetMqttItemBrowsePath, so they differ from the keys the packet-driven builder
                // uses.
                string key = eb.BrowsePath + MQTT_Library.MQTT.TopicSeparator + branch.Name;

                // A message-type node at level 2 gets no branch of its own; its children attach to
                // the current branch, which keeps the same shape as the packet-driven builder.
                if (level == 2 && SparkplugB.IsMessageType(branch.Name))
                {
                    foreach (TopicBranch sub_branch in branch.Branches)
                    {
                        UpdateBranchesSpark(eb, sub_branch, level + 1);
                    }
                }
                else
                {
                    if (!eb.Branches.ContainsKey(key))
                    {
                        MqttBranch new_branch = new MqttBranch(resource, branch.Name)
                        {
                            Topic = key,
                        };

                        eb.Branches.Add(key, new_branch);

                        if (!ExistingBranches.ContainsKey(new_branch.Topic))
                        {
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }
                    }

                    foreach (TopicBranch sub_branch in branch.Branches)
                    {
                        UpdateBranchesSpark(eb.Branches[key], sub_branch, level + 1);
                    }
                }
            }
        }

        #region Publishers

        /// <summary>
        /// Sparkplug overload: JsonSend sees the Payload object before it is serialized to protobuf
        /// bytes.
        /// </summary>
        public bool Publish(string topic, Payload payload)
        {
            JsonSend?.Invoke(topic, payload);

            return Publish(topic, payload.ToByteArray());
        }
        
        public bool Publish(string topic, string message)
        {
            return Publish(topic, Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// Default publish: quality 0x02 with a new packet id, for which Publish waits for a PUBACK
        /// up to PublishTimeOut. An empty or null topic returns false without sending anything.
        /// </summary>
        public bool Publish(string topic, byte[] message)
        {
            if (string.IsNullOrEmpty(topic))
            {
                return false;
            }

            return Publish(topic, message, false, 0x02, false, GetPacketID());
        }
        public bool Publish(string topic, byte[] message, byte quality)
        {
            return Publish(topic, message, false, quality, false, GetPacketID());
        }
        public bool Publish(string topic, string message, byte quality)
        {
            return Publish(topic, Encoding.UTF8.GetBytes(message), quality);
        }

        public bool Publish(string topic, string message, bool duplicate, byte quality, bool retain)
        {
            return Publish(topic, Encoding.UTF8.GetBytes(message), duplicate, quality, retain, GetPacketID());
        }

        public bool Publish(string topic, byte[] message, bool duplicate, byte quality, bool retain)
        {
            return Publish(topic, message, duplicate, quality, retain, GetPacketID());
        }

        /// <summary>
        /// Builds the PUBLISH packet by hand: the fixed-header byte, WriteVariableHeaderLength's
        /// bytes for the topic, the topic bytes, the packet id when quality is nonzero, then the
        /// payload. The remaining-length field is computed last and inserted after the first byte.
        /// After writing, quality 0x00 returns true at once, 0x02 waits for PUBACK, 0x04 runs the
        /// PUBREC, PUBREL and PUBCOMP exchange, and any other quality returns false.
        /// </summary>
        public bool Publish(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            try
            {
                // MQTT forbids wildcard characters in PUBLISH topic names, so such a topic is
                // rejected before anything is built. The exception is rethrown below with a
                // "Publish: " prefix.
                if (topic.Contains('#') || topic.Contains('+'))
                {
                    throw new Exception("Mqtt Publisher: Cannot publish to topics containing wildcard characters ('#' and '+')");
                }

                List<byte> packet = new List<byte>();

                // control flag
                int b1 = 0b0011_0000 + PublishControlFlag(duplicate, quality, retain);
                // 0b0011_0000 puts the PUBLISH packet type in the high nibble, and
                // PublishControlFlag supplies the low flag bits.
                byte one = (byte)b1;

                packet.Add(one);

                // variable length header length
                packet.AddRange(WriteVariableHeaderLength(topic));

                // topic name
                packet.AddRange(Encoding.UTF8.GetBytes(topic));

                // Quality 0x00 carries no packet id and expects no acknowledgement.
                if (quality != 0)
                {
                    PacketIDCollection.Add(packet_id);

                    // packet identifier
                    // 16 bits
                    packet.AddRange(WritePacketID(packet_id));
                }

                // payload
                packet.AddRange(message);

                // Counts every byte after the fixed-header byte; if the list holds 20 bytes, the
                // remaining length is 19.
                byte[] remaining_header = WriteRemainingLengthHeader(packet.Count - 1);

                // Inserted at index 1 so that it follows the fixed-header byte, as the MQTT fixed
                // header requires.
                packet.InsertRange(1, remaining_header);

                var array_packet = packet.ToArray();

                if (WriteToNetworkStream(array_packet))
                {
                    bool return_value = false;

                    // A quality value outside these three is written to the stream but reported as
                    // a failure.
                    switch (quality)
                    {
                        case 0x00:
                            return_value = true;
                            break;
                        case 0x02:
                            return_value = WaitForPublishAcknowledgement(packet_id);
                            break;
                        case 0x04:
                            return_value = WaitForPublishReceive(packet_id);
                            break;
                    }

                    return return_value;
                }

                return false;
            }
            catch (Exception e)
            {
                throw new Exception("Publish: " + e.Message);
            }
        }

        /// <summary>
        /// Polls PUBACK_ID every 100 ms until it equals this publish's id or PublishTimeOut passes,
        /// then resets it to 0. With PublishTimeOut at 5000 that is about 50 checks.
        /// </summary>
        private bool WaitForPublishAcknowledgement(ushort packet_id)
        {
            try
            {
                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();

                while (stop_watch.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    if (PUBACK_ID == packet_id)
                    {
                        PUBACK_ID = 0;
                        return true;
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            
            return false;
        }

        /// <summary>
        /// Sender side of a quality 0x04 publish. When the PUBREC for this id shows up (polled
        /// every 25 ms), it sends PUBREL and then waits for PUBCOMP, each wait allowed the full
        /// PublishTimeOut.
        /// </summary>
        private bool WaitForPublishReceive(ushort packet_id)
        {
            try
            {
                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();

                while (stop_watch.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    if (PUBREC_ID == packet_id)
                    {
                        PUBREC_ID = 0;
                        // PUBREL must follow PUBREC before the broker sends PUBCOMP; if the write
                        // fails the publish counts as failed.
                        if (SendPublishRelease(packet_id))
                        {
                            return WaitForPublishComplete(packet_id);
                        }

                        return false;
                    }

                    Thread.Sleep(25);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Polls PUBCOM_ID every 25 ms and resets it to 0 on a match.
        /// </summary>
        private bool WaitForPublishComplete(ushort packet_id)
        {
            try
            {
                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();

                while(stop_watch.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    if(PUBCOM_ID == packet_id)
                    {
                        PUBCOM_ID = 0;
                        return true;
                    }

                    Thread.Sleep(25);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Runs on the parsing thread. Stores the PUBACK id for the waiting publisher and drops it
        /// from the outstanding list. An id of 0 is ignored because 0 is the none value of
        /// PUBACK_ID.
        /// </summary>
        private bool PublishAcknowledge(Span<byte> buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);
                
                // A zero id is never stored, so it cannot release a waiting publish.
                if(packet_id > 0)
                {
                    PUBACK_ID = packet_id;

                    if (PacketIDCollection.Contains(packet_id))
                    {
                        PacketIDCollection.Remove(packet_id);
                    }

                    return true;
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
            
            return false;
        }

        /// <summary>
        /// Same as PublishAcknowledge but for PUBREC, which WaitForPublishReceive waits on.
        /// </summary>
        private bool PublishReceived(Span<byte> buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);

                if (packet_id > 0)
                {
                    PUBREC_ID = packet_id;

                    if (PacketIDCollection.Contains(packet_id))
                    {
                        PacketIDCollection.Remove(packet_id);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Sends PUBREL for the id. Its bytes come from WritePublishReleasePacket.
        /// </summary>
        private bool SendPublishRelease(ushort packet_id)
        {
            try
            {
                byte[] packet_id_bytes = WritePacketID(packet_id);

                byte[] result_packet = WritePublishReleasePacket(packet_id_bytes);

                return WriteToNetworkStream(result_packet); 
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }


        /// <summary>
        /// Same pattern for PUBCOMP, which completes a quality 0x04 publish.
        /// </summary>
        private bool PublishComplete(Span<byte> buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);

                if (packet_id > 0)
                {
                    PUBCOM_ID = packet_id;

                    if (PacketIDCollection.Contains(packet_id))
                    {
                        PacketIDCollection.Remove(packet_id);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Receiver side of a QoS 2 exchange: the broker's PUBREL for a message this client
        /// received is answered with PUBCOMP for the same id.
        /// </summary>
        private bool PublishRelease(Span<byte> buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);

                PublishCompletePacket packet = new PublishCompletePacket(packet_id);

                return WriteToNetworkStream((byte[])packet);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Publishes "ONLINE" or "OFFLINE" with retain set to the Sparkplug STATE topic built from
        /// ScadaHostIdenfitifer, and waits for its PUBACK. The event log line builds its topic from
        /// ClientID.
        /// </summary>
        public void PublishState(bool online)
        {
            if (Publish(SparkplugB.WriteStateTopic(ScadaHostIdenfitifer), online ? "ONLINE" : "OFFLINE", false, 0x02, true))
            {
                WriteEventLog("Published \"{0}\" to topic \"{1}\"", online ? "ONLINE" : "OFFLINE", SparkplugB.WriteStateTopic(ClientID));
            }
        }

        /// <summary>
        /// Splits the first max bytes of the buffer into packets with NextPacket and queues a copy
        /// of each, under parselock, for the parsing thread. An index of 0 after a call returns
        /// null; a negative index returns the span NextPacket gave, which the listener keeps as a
        /// fragment. increment carries NextPacket's size figure out to the listener.
        /// </summary>
        private Span<byte> ParseBufferRefDynamic(byte[] buffer, int max, out int increment)
        {
            int index = 0;

            try
            {
                do
                {
                    Span<byte> item = MQTT_Library.MQTT.NextPacket(buffer.AsSpan<byte>(), ref index, max, out increment);

                    // Nothing could be taken from the buffer, so the caller keeps no fragment.
                    if (index == 0)
                    {
                        return null;
                    }

                    // The span returned here can point into the receive buffer, which is why the
                    // listener copies it before reusing that buffer.
                    if (index < 0)
                    {
                        return item;
                    }

                    WriteLog(string.Format("NextPacket: Index: {0} Length:{1}", index, item.Length));

                    lock (parselock)
                    {
                        // Copied with ToArray because the listener clears and refills the receive
                        // buffer right after this call.
                        _ParseQueue.Enqueue(item.ToArray());
                    }

                } while (index < buffer.Length);
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }
        #endregion

        #region Listening And Parsing threads

        /// <summary>
        /// Aborts both threads if they are running and drops the references so
        /// InitializeListenerThread starts fresh. Exceptions are ignored so Connect and Disconnect
        /// carry on.
        /// </summary>
        private void StopListenerThread()
        {
            try
            {
                if(ListeningThread != null)
                {
                    if (ListeningThread.IsAlive)
                    {
                        ListeningThread.Abort();
                    }
                }
                ListeningThread = null;

                if(ParsingThread != null)
                {
                    if (ParsingThread.IsAlive)
                    {
                        ParsingThread.Abort();
                    }
                }
                ParsingThread = null;
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Creates a new listener and a new parser thread and starts both. A Thread object can be
        /// started only once, so they are recreated on every connect.
        /// </summary>
        private void InitializeListenerThread()
        {
            try
            {
                ListeningThread = new Thread(ListenerThread);
                ParsingThread = new Thread(ParseThread);

                if (!ListeningThread.IsAlive)
                {
                    ListeningThread.Start();
                }

                if (!ParsingThread.IsAlive)
                {
                    ParsingThread.Start();
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        private void ListenerThreadOLD()
        {

            try
            {
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            WriteLog("Listening Thread Exited");
        }

        /// <summary>
        /// Reads from the stream into rx_buffer, moves complete packets to the parse queue, and
        /// keeps any trailing partial packet at the front of the buffer so the next read appends
        /// after it. It stops when the count is 0 or on any exception, such as a closed stream or
        /// an abort. Between reads it sleeps 15 ms.
        /// </summary>
        private void ListenerThread()
        {
            byte[] rx_buffer = new byte[MaxBufferSize];
            Span<byte> packet_fragment = new Span<byte>();

            WriteLog(string.Format("Listening Thread Started with a buffer size of {0} bytes", rx_buffer.Length));
            try
            {
                // Stopped until the first data arrives, so Timer_Elapsed measures silence from an
                // actual read.
                last_read_time = last_read_time ?? new Stopwatch();
                last_read_time.Stop();

                while (true)
                {

                    int count = 0;

                    // Without a held fragment the whole buffer is free for the read.
                    if (packet_fragment.Length == 0)
                    {
                        count = ServerNetworkStream.Read(rx_buffer, 0, rx_buffer.Length);
                    }
                    else
                    {
                        // New bytes land just after the fragment and the count includes it, so the
                        // splitter sees one unbroken run: a 300-byte fragment plus 700 new bytes
                        // gives count 1000.
                        count = ServerNetworkStream.Read(rx_buffer, packet_fragment.Length, rx_buffer.Length - packet_fragment.Length);

                        count += packet_fragment.Length;
                    }

                    WriteLog(string.Format("Read {0} byte(s) from network stream", count));

                    if (count == 0) // Normal ending of stream
                    {
                        WriteLog("Reached the end of network stream");
                        break;
                    }

                    // Restarted on every read that returns data; this is the broker's sign of life
                    // for the ping logic.
                    last_read_time.Reset();
                    last_read_time.Start();

                    int increment;

                    packet_fragment = ParseBufferRefDynamic(rx_buffer, count, out increment);

                    packet_fragment = packet_fragment.Length > 0 ? packet_fragment.ToArray() : packet_fragment; // copy to new byte

                    // When NextPacket reports a size above the buffer's, a larger buffer is
                    // allocated so a packet bigger than the buffer can be read whole. The fragment
                    // was already copied out above, so replacing the buffer loses nothing.
                    if (increment > rx_buffer.Length)
                    {
                        rx_buffer = new byte[increment];
                        WriteLog(string.Format("Increased buffer size to {0} byte(s)", rx_buffer.Length));
                        increment = 0;
                    }

                    // The fragment is moved to the front and the rest zeroed; with no fragment the
                    // whole buffer is zeroed.
                    if (packet_fragment.Length > 0)
                    {
                        Array.Clear(rx_buffer, packet_fragment.Length, rx_buffer.Length - packet_fragment.Length);
                        packet_fragment.CopyTo(rx_buffer);
                        WriteLog(string.Format("Fragment length {0} byte(s)", packet_fragment.Length));
                    }
                    else
                    {
                        Array.Clear(rx_buffer, 0, rx_buffer.Length);
                    }

                    // A short pause between reads.
                    Thread.Sleep(15);
                }
            }
            catch (System.ArgumentException e)
            {
                WriteLog(e);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            WriteLog("Listening Thread Exited");
        }

        /// <summary>
        /// Every 15 ms moves everything queued into a local list under parselock, then handles the
        /// packets outside the lock so the listener can keep queuing meanwhile. Packets are handled
        /// in arrival order. An exception escaping PacketSwitch ends the thread.
        /// </summary>
        private void ParseThread()
        {
            WriteLog("Parsing Thread Started");

            try
            {
                while (true)
                {
                    List<byte[]> new_packets = new List<byte[]>();

                    // The lock is held only while the queue is emptied, never while a packet is
                    // handled.
                    lock (parselock)
                    {
                        while (_ParseQueue.Count() > 0)
                        {
                            new_packets.Add(_ParseQueue.Dequeue());
                            
                        }
                    }

                    // Each byte array is wrapped in a Span without copying.
                    for (int i = 0; i < new_packets.Count(); i++) PacketSwitch(new Span<byte>(new_packets[i]));

                    Thread.Sleep(15);
                }
            }
            catch (System.ArgumentException e)
            {
                WriteLog(e);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            WriteLog("Listening Thread Exited");
        }

        #endregion

        /// <summary>
        /// Same splitting as ParseBufferRefDynamic, but each packet is handled at once on the
        /// calling thread instead of being queued.
        /// </summary>
        private byte[] SubscriberResponses(byte[] buffer, int max)
        {
            int index = 0;

            do
            {
                byte[] packet = MQTT_Library.MQTT.NextPacket(buffer, ref index, max);

                if (index == 0)
                {
                    return null;
                }

                if (index < 0)
                {
                    return packet;
                }

                PacketSwitch(packet);

            } while (index < buffer.Length);

            return null;
        }

        private byte[] SubscriberResponsesOLD(byte[] buffer)
        {

            try
            {
                List<byte[]> packets = MQTT_Library.MQTT.SeparateVariedPackets(buffer);

                for (int i = 0; i < packets.Count(); i++)
                {
                    if(i == packets.Count() - 1 && MQTT_Library.MQTT.CheckPacketFragment(packets[i]))
                    {
                        return packets[i];
                    }
                    PacketSwitch(packets[i]);
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }

            return null;
        }

        /// <summary>
        /// The packet type is the high nibble of the first byte (MQTT 3.1.1 fixed header): 0x32, a
        /// PUBLISH with flag bits 0x02, masks to 48. Types not listed here are ignored.
        /// Acknowledgement cases only record ids for the threads that are waiting.
        /// </summary>
        private void PacketSwitch(Span<byte> mqtt_packet)
        {
            switch (mqtt_packet[0] & 0b1111_0000)
            {
                case 32: // CONNECTACK
                    // A CONNACK seen by the listener re-checks the connection and can set
                    // Connected to false.
                    Connected = ConnectAcknowledgement(mqtt_packet);
                    break;
                case 64: // PUBACK
                    PublishAcknowledge(mqtt_packet);
                    break;
                case 80: // PUBREC
                    PublishReceived(mqtt_packet);
                    break;
                case 96: // PUBREL
                    PublishRelease(mqtt_packet);
                    break;
                case 112: // PUBCOM
                    PublishComplete(mqtt_packet);
                    break;
                case 48: // PUBLISH
                    RespondToPublishPacket(mqtt_packet);
                    break;
                case 144: // SUBACK
                    SubscribeAcknowledge(mqtt_packet);
                    break;
                case 176: // UNSUBACK
                    UnsubscribeAcknowledge(mqtt_packet);
                    break;
                case 208: // PINGRESP
                    ping_response = true;
                    WriteLog("Received Ping Response packet from {0}", Url);
                    break;
            }
        }

        /// <summary>
        /// Acknowledges first according to the packet's QoS bits, then routes the payload by topic
        /// type. Unrecognized types go to the JSON handler, which falls back to dynamic JSON, XML
        /// or plain text. Any exception is logged so the parsing thread keeps running.
        /// </summary>
        private void RespondToPublishPacket(Span<byte> buffer)
        {

            try
            {
                PublishPacket packet = new PublishPacket(buffer);

                WriteLog("{0} packet received. ID:[{1}] Retained: {2} Topic: \"{3}\" Payload: {4} byte(s)", "PUBLISH", packet.PacketIdentifier, packet.Retain, packet.Topic, packet.PayloadLength);

                // 0x02 gets a PUBACK. 0x04 gets a PUBREC, and the PUBREL that follows is answered
                // in PublishRelease.
                switch ((byte)packet.QualityOfService)
                {
                    case 0x02:
                        SendPublishAcknowledgement((ushort)packet.PacketIdentifier);
                        break;
                    case 0x04:
                        SendPublishReceive((ushort)packet.PacketIdentifier);
                        break;
                }

                // Topic type decides the payload format. XmlAmazon topics only build branches.
                switch (packet.TopicType)
                {
                    case TopicType.Spark:
                        RespondToSpark(packet);
                        break;
                    case TopicType.JsonOPC:
                        JsonOPC_UpdateServerBranches(packet);
                        break;
                    case TopicType.XmlAmazon:
                        UpdateServerBranchesAmazon(packet);
                        break;
                    case TopicType.Expert:
                        ExpertCommandSwitch(packet);
                        break;
                    case TopicType.XmlOPC:
                        XmlOPC_UpdateServerBranches(packet);
                        break;
                    default:
                        JsonOPC_UpdateServerBranches(packet);
                        break;
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Handles broker command topics under $CMD. Only the browse response and the configuration
        /// response do anything; the other known commands and unknown ones are ignored.
        /// </summary>
        private void ExpertCommandSwitch(PublishPacket packet)
        {
            WriteLog("Received {0}", (string)packet.Topic);

            switch ((string)packet.Topic)
            {
                case "$CMD/RequestBufferIndex":
                    break;
                case "$CMD/ConfirmBufferIndex":
                    break;
                case "$CMD/RequestBrowse":
                    break;
                case "$CMD/RespondBrowse":
                    MqttExpertBrowsingResponse(packet);
                    // Cleared after the tree is merged, which ends the wait loop in
                    // ExpertBrowsing(sender, filter).
                    m_wait_for_expert_browse_response = false;
                    break;
                case "$CMD/Expert/RequestConfiguration":
                    break;
                case "$CMD/Expert/RespondConfiguration":
                    // The reply is either a bare boolean or a JSON object. The JSON form must
                    // contain IsExpert and DataDiodeMode; a missing key or an unparsable value
                    // throws into the PUBLISH handler's catch, and flags set before the failing
                    // key keep their new values.
                    string payload = (string)packet.PayloadAsString();

                    if(string.IsNullOrEmpty(payload))
                    {
                        WriteLog("{0} returned an empty payload", (string)packet.Topic);
                    }

                    if(bool.TryParse(payload, out bool result))
                    {
                        BrokerIsExpert = result;
                    }
                    else
                    {
                        // Text that is neither a boolean nor JSON changes nothing, and the log
                        // lines below depend on earlier values.
                        if(payload.JsonTryParseTo(out Dictionary<string, object> expert_config))
                        {
                            ExpertBrokerConfiguration = expert_config;
                            BrokerIsExpert = bool.Parse(expert_config["IsExpert"].ToString());
                            BrokerIsDataDiode = bool.Parse(expert_config["DataDiodeMode"].ToString());
                            if(expert_config.ContainsKey("SupportsBrowsing"))
                            {
                                BrokerSupportsBrowsing = bool.Parse(expert_config["SupportsBrowsing"].ToString());
                            }
                            else
                            {
                                BrokerSupportsBrowsing = false;
                            }
                        }
                    }

                    if(BrokerIsExpert)
                    {
                        WriteLog("Broker \"" + Url + "\" is an Expert MQTT Broker");
                        WriteLog("Broker is " + (BrokerIsDataDiode ? "in DataDiodeMode" : "NOT a DataDiage"));
                        WriteLog("Broker does " + (BrokerSupportsBrowsing ? "" : "NOT") + " support browsing");
                    }
                    break;
                case "$CMD/Expert/RequestTopicPrivitization":
                    break;
                case "$CMD/Expert/ConfirmTopicPrivitization":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns a branch's browse path into a topic-style key for a child. The computer's browse
        /// path prefix and the server Url prefix are removed, directory separators become topic
        /// separators, and the name is appended. A parent at computer, url, group, node with name
        /// "dev" gives group, node and dev joined by the topic separator.
        /// </summary>
        private string GetMqttItemBrowsePath(EBranch parent, string name)
        {
            if(parent is MqttBranch branch)
            {
                // For MqttBranch parents the stripped path is computed once and cached in
                // TopicBrowsePath.
                if(!branch.HasTopicBrowsePath)
                {
                    string browse_path = parent.BrowsePath.Replace(string.Format("{0}{1}", Computer.BrowsePath, parent.DirectoryPathSeparator), "");

                    browse_path = browse_path.Replace(string.Format("{0}{1}", Url, parent.DirectoryPathSeparator), "");

                    branch.TopicBrowsePath = browse_path.Replace(parent.DirectoryPathSeparator, MQTT_Library.MQTT.TopicSeparator);
                }

                return branch.TopicBrowsePath + MQTT_Library.MQTT.TopicSeparator + name;
            }

            string browse_path_2 = parent.BrowsePath.Replace(string.Format("{0}{1}", Computer.BrowsePath, parent.DirectoryPathSeparator), "");
            browse_path_2 = browse_path_2.Replace(string.Format("{0}{1}", Url, parent.DirectoryPathSeparator), "");

            return string.Format("{0}{1}{2}", browse_path_2.Replace(parent.DirectoryPathSeparator, MQTT_Library.MQTT.TopicSeparator), MQTT_Library.MQTT.TopicSeparator, name);
        }
        
        #region Subscribe and Unsubscribe methods

        /// <summary>
        /// Stores the SUBACK id first, so a waiting subscriber is released even for ids not in the
        /// outstanding list. A tracked id moves its pending topic into SubscribedTopics (automatic)
        /// or ManualTopics (manual) and drops the pending entry.
        /// </summary>
        private bool SubscribeAcknowledge(Span<byte> buffer)
        {
            bool additional_subscriptions = false;
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);

                // Written before the tracked-id check, so the wait in SubscribeToTopic ends on any
                // SUBACK carrying its id.
                SUBACK_ID = packet_id;
                
                if(packet_id > 0 && PacketIDCollection.Contains(packet_id))
                {
                    PacketIDCollection.Remove(packet_id);

                    if(PendingAddedTopics.ContainsKey(packet_id))
                    {
                        var topic = PendingAddedTopics[packet_id];

                        if (!SubscribedTopics.Contains(topic))
                        {
                            SubscribedTopics.Add(topic);

                            // During a browse nothing is announced, and NDEATH and DDEATH
                            // subscriptions are never announced.
                            if (!BrowsingState && !RootBrowsingState)
                            {
                                if(!(topic.EndsWith("NDEATH") || topic.EndsWith("DDEATH")))
                                {
                                    WriteEventLog("Successfully subscribed to topic \"{0}\"", topic);
                                }
                            }
                            
                            WriteLog("Added {0} from MQTT Server's subscriptions list", topic);
                        }

                        PendingAddedTopics.Remove(packet_id);
                    }
                    else if(PendingManualAddedTopics.ContainsKey(packet_id))
                    {
                        var topic = PendingManualAddedTopics[packet_id];

                        if (!ManualTopics.Contains(topic))
                        {
                            ManualTopics.Add(topic);

                            WriteEventLog("Successfully subscribed to topic \"{0}\"", topic);
                            WriteLog("Added {0} from MQTT Server's subscriptions list", topic);
                        }

                        PendingManualAddedTopics.Remove(packet_id);
                    }

                    
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return additional_subscriptions;
        }

        /// <summary>
        /// For a tracked id, removes the topic from SubscribedTopics or ManualTopics. For automatic
        /// topics, every stored value whose topic SparkplugB.MatchTopic pairs with it gets quality
        /// 8 when it has no value and 20 when it has one. Whether or not the id was tracked, an id
        /// equal to BrowsingPacketID or RootBrowsingPacketID ends that browse.
        /// </summary>
        private void UnsubscribeAcknowledge(Span<byte> buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);

                if(packet_id > 0 && PacketIDCollection.Contains(packet_id))
                {
                    PacketIDCollection.Remove(packet_id);

                    if(PendingRemoveTopics.ContainsKey(packet_id))
                    {
                        var topic = PendingRemoveTopics[packet_id];

                        if (SubscribedTopics.Contains(topic))
                        {
                            SubscribedTopics.Remove(topic);

                            if (!BrowsingState && !RootBrowsingState)
                            {
                                WriteEventLog("Successfully unsubscribed from topic \"{0}\"", topic);

                                foreach (var rkey in ReceivedUpdateTopics)
                                {
                                    if (ReceivedUpdateTopics.Contains(rkey))
                                    {
                                        ReceivedUpdateTopics.Remove(rkey);
                                    }
                                }
                            }

                            WriteLog("Removed {0} from MQTT Server's subscriptions list", topic);

                            // this will mark all items that are still in PropertiesDictionary but unsubscribed from, as Bad quality
                            foreach (var prop_kvp in PropertiesDictionary.ConcreteWhere(kvp => SparkplugB.MatchTopic(kvp.Value.Topic, topic)))
                            {
                                // Only the quality changes, and the value stays.
                                if (PropertiesDictionary[prop_kvp.Key].Value == null)
                                    PropertiesDictionary[prop_kvp.Key].SetQuality(8);
                                else
                                    PropertiesDictionary[prop_kvp.Key].SetQuality(20);

                                Console.WriteLine("{0}: Quality \"{1}\" applied to item \"{2}\"", DateTime.Now.ToString(), PropertiesDictionary[prop_kvp.Key].GetQuality().ToString(), prop_kvp.Key);
                            }
                        }
                        PendingRemoveTopics.Remove(packet_id);
                    }
                    else if(PendingManualRemoveTopics.ContainsKey(packet_id))
                    {
                        var topic = PendingManualRemoveTopics[packet_id];

                        if(ManualTopics.Contains(topic))
                        {
                            ManualTopics.Remove(topic);

                            WriteEventLog("Successfully unsubscribed from topic \"{0}\"", topic);
                            WriteLog("Removed {0} from MQTT Server's subscriptions list", topic);
                        }

                        PendingManualRemoveTopics.Remove(packet_id);
                    }
                    
                }

                // Checked for every UNSUBACK; this is the signal that lets MqttRootBrowse return
                // before its timeout.
                if(BrowsingPacketID == packet_id)
                {
                    BrowsingState = false;
                    BrowsingPacketID = 0;
                }
                else if(RootBrowsingPacketID == packet_id)
                {
                    RootBrowsingState = false;
                    RootBrowsingPacketID = 0;
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
            

        }

        /// <summary>
        /// Depth-first search for the MqttBranch whose BrowsingPacketID matches. A match in the
        /// current list clears its BrowsingState and returns, but a match found deeper only ends
        /// that recursive call, so the outer loop keeps walking the remaining siblings.
        /// </summary>
        private void UnBrowseBranch(List<EBranch> branches, short packet_id)
        {
            try
            {
                foreach(EBranch branch in branches)
                {
                    if(branch is MqttBranch mqtt_branch && mqtt_branch.BrowsingPacketID == packet_id)
                    {
                        mqtt_branch.BrowsingState = false;
                        return;
                    }

                    UnBrowseBranch(branch.Branches.Values.ToList(), packet_id);
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Skips topics already held, manually or automatically. Otherwise it records the pending
        /// manual subscription under a new id and subscribes, blocking until the SUBACK or
        /// SubscribeTimeout.
        /// </summary>
        public void ManualSubscribeToTopic(string topic)
        {
            try
            {
                if(ManualTopics.Contains(topic) || SubscribedTopics.Contains(topic))
                {
                    WriteEventLog("Already subscribed to \"{0}\"", topic);
                    return;
                }

                ushort packet_id = GetPacketID();
                PendingManualAddedTopics.Add(packet_id, topic);
                SubscribeToTopic(topic, packet_id);
            }
            catch (Exception e)
            {
                WriteLog(e);

            }

        }

        /// <summary>
        /// Subscribes to "#" through MqttRootBrowse without unsubscribing, so the subscription
        /// stays. RootBrowsingState is not set here, so after the 2 s pause the wait loop ends at
        /// once.
        /// </summary>
        public void SubscribeToRootWildCard()
        {
            if(!SubscribedTopics.Contains("#"))
            {
                MqttRootBrowse("#", 5000, false);
            }
        }

        /// <summary>
        /// Records the id in PendingAddedTopics before sending, so SubscribeAcknowledge can map the
        /// SUBACK back to this topic and add it to SubscribedTopics.
        /// </summary>
        public bool SubscribeToTopic(string topic)
        {
            try
            {
                ushort packet_id = GetPacketID();
                // Dictionary.Add throws on a duplicate id, which happens only if an earlier entry
                // with the same id is still pending after the ids wrap; the catch returns false.
                PendingAddedTopics.Add(packet_id, topic);



                bool success = SubscribeToTopic(topic, packet_id);

                return success;
            }
            catch(Exception e)
            {
                WriteLog(e);
            }

            return false;

        }

        /// <summary>
        /// Writes SUBSCRIBE and, only if it was written, records the id as outstanding and blocks
        /// until the SUBACK or SubscribeTimeout. It must not run on the parsing thread: that thread
        /// delivers the SUBACK, so the wait would always time out.
        /// </summary>
        public bool SubscribeToTopic(string topic, ushort packet_id)
        {
            try
            {
                if (!BrowsingState && !RootBrowsingState)
                {
                    WriteEventLog("Attempting to subscribe to topic \"{0}\"", topic);
                }

                if (WriteToNetworkStream(SubscribePacket(topic, packet_id)))
                {
                    PacketIDCollection.Add(packet_id);
                    WriteLog("Subscribe packet for topic \"{0}\" sent to broker", topic);

                    return WaitForSubscribeAcknowdlegement(packet_id);
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Polls SUBACK_ID every 100 ms and resets it to 0 on a match. With SubscribeTimeout at
        /// 5000 that is about 50 checks.
        /// </summary>
        private bool WaitForSubscribeAcknowdlegement(ushort packet_id)
        {
            Stopwatch stop_watch = new Stopwatch();
            stop_watch.Start();
            while (stop_watch.Elapsed < TimeSpan.FromMilliseconds(SubscribeTimeout))
            {
                if (SUBACK_ID == packet_id)
                {
                    SUBACK_ID = 0;
                    return true;
                }

                Thread.Sleep(100);
            }

            // Catches an ack that arrived during the last sleep.
            return SUBACK_ID == packet_id;
        }

        /// <summary>
        /// Does not wait for the UNSUBACK; UnsubscribeAcknowledge handles it later. A topic leaves
        /// the subscribed sets only if the caller registered the id in the matching pending map
        /// beforehand.
        /// </summary>
        public bool UnsubscribeFromTopic(string topic, ushort packet_id)
        {
            if(!BrowsingState && !RootBrowsingState)
            {
                WriteEventLog("Attempting to unsubscribe from topic \"{0}\"", topic);
            }

            if (WriteToNetworkStream(UnsubscribePacket(topic, packet_id)))
            {
                PacketIDCollection.Add(packet_id);
                WriteLog("Unsubscribe packet for topic \"{0}\" sent to broker", topic);

                return true;
            }
            else
            {
                WriteLog("Unable to send Unsubscribe packet for topic \"{0}\"", topic);
                return false;
            }
        }

        /// <summary>
        /// Registers the pending removal, then sends. The result only says that the packet was
        /// written.
        /// </summary>
        public bool UnsubscribeFromTopic(string topic)
        {
            try
            {
                ushort packet_id = GetPacketID();
                PendingRemoveTopics.Add(packet_id, topic);

                return UnsubscribeFromTopic(topic, packet_id);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes only topics held solely as manual subscriptions. A topic that is also in
        /// SubscribedTopics is left alone, so the automatic subscription keeps receiving it.
        /// </summary>
        public void ManualUnsubscribeFromTopic(string topic)
        {
            try
            {
                if(!ManualTopics.Contains(topic))
                {
                    WriteEventLog("Client is not currently subscribed to topic \"{0}\"", topic);
                    return;
                }

                // Returns silently; the manual entry stays in ManualTopics.
                if(SubscribedTopics.Contains(topic))
                {
                    return;
                }

                ushort packet_id = GetPacketID();
                PendingManualRemoveTopics.Add(packet_id, topic);

                UnsubscribeFromTopic(topic, packet_id);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

        }
        #endregion

        /// <summary>
        /// Fire-and-forget on a pool thread: every subscribed item whose BrowsePath equals the key
        /// and whose data type differs takes the new type. The subscription list is copied with
        /// ToList, while each subscription's Items is enumerated as it stands.
        /// </summary>
        private void UpdateSubscriptionItemDatatypeAsync(string browse_path, MqttItemProperties properties)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (ISubscription subscription in Subscriptions.Values.ToList())
                    {

                        foreach (MqttItem item in subscription.Items)
                        {
                            if (item.BrowsePath.Equals(browse_path) && item.Properties.DataType != properties.DataType)
                                item.SetDataType(properties);
                        }
                    }

                }
                catch (Exception e)
                {
                    WriteLog(e);
                }
            });

        }

        /// <summary>
        /// Overwrites any existing entry for the key.
        /// </summary>
        private void AddToPropertiesDictionary(string item_id, MqttItemProperties properties)
        {
            PropertiesDictionary[item_id] = properties;
        }

        /// <summary>
        /// Status-code entries get status code 0x80AD0000. Other entries get quality 20 when they
        /// still hold a value and 0 when they do not. MqttItemProperties entries are flagged
        /// UpdatePending, so the next poll pushes the change to the item.
        /// </summary>
        private void SetPropertiesToBadQuality(ItemProperties properties)
        {
            if (properties.UseStatusCode)
            {
                properties.StatusCode = new Opc.Ua.StatusCode(0x80AD0000);
            }
            else
            {
                if (properties.Value != null)
                {
                    properties.SetQuality(20);
                }
                else
                    properties.SetQuality(0);
            }

            if(properties is MqttItemProperties mqtt_props)
            {
                mqtt_props.UpdatePending = true;
            }
        }

        /// <summary>
        /// Marks the subscribed items' own properties directly, so the change shows immediately
        /// instead of waiting for a poll.
        /// </summary>
        private void SetItemSubscriptionsToBadQuality()
        {
            try
            {
                if (Subscriptions == null)
                {
                    return;
                }
                foreach (var subscription in Subscriptions.Values)
                {
                    foreach (var item in subscription.Items)
                    {
                        if (item is MqttItem mqtt_item)
                        {
                            SetPropertiesToBadQuality(mqtt_item.Properties);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Marks every stored value whose topic SparkplugB.MatchDeathTopic pairs with the death
        /// topic as bad, and records the death payload's timestamp. ProcessDataUpdateProperties
        /// later uses that timestamp to ignore older data. The loop runs over a ToList copy of the
        /// dictionary.
        /// </summary>
        private void ProcessDeathCertificate(string topic, Payload payload)
        {
            try
            {
                foreach (var kvp in PropertiesDictionary.ToList())
                {
                    if (SparkplugB.MatchDeathTopic(kvp.Value.Topic, topic))
                    {
                        SetPropertiesToBadQuality(kvp.Value);

                        if (payload.HasTimestamp)
                        {
                            kvp.Value.DeathCertificateTimestamp = payload.Timestamp;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Walks every distinct stored topic and marks all entries that MatchDeathTopic pairs with
        /// it, so an entry can be marked more than once. The work grows with topics times entries.
        /// A null dictionary is replaced with an empty one first.
        /// </summary>
        private void SetAllPropertiesDictionaryToBadQuality()
        {
            try
            {
                PropertiesDictionary = PropertiesDictionary ?? new Dictionary<string, MqttItemProperties>();
                foreach (var k in PropertiesDictionary.Select(i => i.Value.Topic).Distinct())
                {
                    foreach (var aatemp in PropertiesDictionary)
                    {
                        if (SparkplugB.MatchDeathTopic(aatemp.Value.Topic, k))
                        {
                            SetPropertiesToBadQuality(aatemp.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        // if there is a ping response
        private bool WaitForSignOfLife()
        {
            // Checks ping_response at once and then every PingResponseWaitInterval ms until
            // PingRequestTimeout passes; with 100 and 10000 that is about 100 checks. The timer
            // thread is blocked for that time.
            try
            {
                Stopwatch stop_watch = new Stopwatch();
                stop_watch.Start();

                Console.WriteLine("{0} | Waiting for Ping Response", DateTime.Now.ToString());
                do
                {
                    if (ping_response)
                    {
                        Console.WriteLine("{0} | Ping Response returned true", DateTime.Now.ToString());
                        return true;
                    }
                    Thread.Sleep(PingResponseWaitInterval);
                } while (stop_watch.Elapsed < TimeSpan.FromMilliseconds(PingRequestTimeout));

                Console.WriteLine("{0} | Ping Response not received within {1} milliseconds", DateTime.Now.ToString(), PingRequestTimeout);
            }
            catch(Exception e)
            {
                WriteLog(e);
            }

            return false;

        }

        #endregion

        /// <summary>
        /// Answers an incoming quality 0x02 PUBLISH with a PUBACK for its id.
        /// </summary>
        private bool SendPublishAcknowledgement(ushort packet_id)
        {
            return WriteToNetworkStream(PublishAcknowledgementPacket(packet_id));
        }

        /// <summary>
        /// Answers an incoming quality 0x04 PUBLISH with PUBREC. The broker's following PUBREL is
        /// answered in PublishRelease.
        /// </summary>
        private bool SendPublishReceive(ushort packet_id)
        {
            if (WriteToNetworkStream(PublishReceivedPacket(packet_id)))
            {

            }

            return false;
        }

        /// <summary>
        /// Gets or builds the branch for the topic, passes the payload text to JsonReceive, and
        /// logs the first JSON message of this instance as a birth certificate. Retained messages
        /// take the create path. Live messages take the update path, where value-quality-timestamp
        /// lists update existing entries only and other shapes can still create items.
        /// </summary>
        private void JsonOPC_UpdateServerBranches(PublishPacket packet)
        {
            try
            {
                EBranch parent = JsonOPC_UpdateBranches(packet);

                JsonReceive?.Invoke(packet.Topic, packet.PayloadAsString());

                // Logged once per instance, not once per topic.
                if (!_jsonlive)
                {
                    WriteEventLog(@"Received Birth Certificate from ""{0}""", MqttJson.JSONComputerTopicID(packet.Topic));
                    _jsonlive = true;
                }

                // Retained messages are treated as full descriptions from which items are created.
                if (packet.Retain)
                {
                    WriteLog(@"Received RETAINED packet from ""{0}""", packet.Topic);

                    JsonOPC_CreateBranchItems(parent, packet.PayloadAsString(), packet.Topic);
                }
                else
                {
                    JsonOPC_UpdateBranchItems(parent, packet.PayloadAsString(), packet.Topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Returns the parent branch of the update topic.
        /// </summary>
        private EBranch JsonOPC_UpdateBranches(PublishPacket packet)
        {
            // Splits the raw topic on '/' and creates one branch per level: the first under the
            // server, keyed by name, the rest keyed by GetMqttItemBrowsePath. Each new branch is
            // cached in ExistingBranches under its topic prefix. Empty levels, as in "a//b", are
            // skipped, and a publish to a/b/c attaches its items to branch c.
            string topic = (string)packet.Topic;

            if (ExistingBranches.TryGetValue(topic, out EBranch branch))
            {
                return branch;
            }

            string[] branches = topic.Split('/');

            EBranch parent = null;

            if (branches.Count() > 0)
            {
                for (int i = 0; i < branches.Count(); i++)
                {
                    string name = branches[i].Trim(new char[] { '\"' });
                    if (i == 0)
                    {
                        if (!Branches.ContainsKey(name))
                        {
                            MqttBranch new_branch = new MqttBranch(this, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, UserFriendlyName);
                            Branches.Add(name, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }

                        parent = Branches[name];
                    }
                    else if (!string.IsNullOrEmpty(name))
                    {
                        string browse_path = GetMqttItemBrowsePath((EBranch)parent, name);
                        if (!parent.Branches.ContainsKey(browse_path))
                        {
                            MqttBranch new_branch = new MqttBranch(parent, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, parent.UserFriendlyName);
                            parent.Branches.Add(browse_path, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }

                        parent = parent.Branches[browse_path];
                    }
                }
            }
            return parent;
        }
        
        /// <summary>
        /// Subscribes to the node and the group death topics that MqttJson derives from the topic,
        /// each only if not already subscribed.
        /// </summary>
        public void SubscribeToJsonNDEATH(string topic)
        {
            string tmp = MqttJson.TrimToNodeDeathTopic(topic);

            if (!SubscribedTopics.Contains(tmp))
            {
                SubscribeToTopic(tmp);
            }

            string tmp2 = MqttJson.TrimGroupNodeDeath(topic);
            if (!SubscribedTopics.Contains(tmp2))
            {
                SubscribeToTopic(tmp2);
            }
        }

        /// <summary>
        /// Builds the node death topic from the first two levels: "a/b" gives "a/b/NDEATH", a topic
        /// of four or more levels such as "a/b/c/d" gives "a/b/NDEATH/d", and three-level topics
        /// keep MqttJson's trimmed form. It unsubscribes only if that topic is currently
        /// subscribed.
        /// </summary>
        public void UnsubscribeFromJsonNDEATH(string topic)
        {
            string tmp = MqttJson.TrimToNodeDeathTopic(topic);

            var split_topic = topic.Split(new char[] { '/' });

            // The split is of the original topic, not of the trimmed form.
            if (split_topic.Count() == 2)
            {
                tmp = string.Format("{0}/{1}/{2}", split_topic[0], split_topic[1], "NDEATH");
            }
            else if (split_topic.Count() > 3)
            {
                tmp = string.Format("{0}/{1}/{2}/{3}", split_topic[0], split_topic[1], "NDEATH", split_topic[3]);
            }


            if (SubscribedTopics.Contains(tmp))
            {
                UnsubscribeFromTopic(tmp);
            }
        }

        /// <summary>
        /// Handles any JSON payload: an object or array is walked into branches and items. Text
        /// that is not JSON is tried as XML, and otherwise stored as one plain string item. A
        /// failure in the XML path also ends in a string item.
        /// </summary>
        private void JsonDynamic_CreateBranchItems(EBranch parent, string json, string topic)
        {
            try
            {
                JToken token = JToken.Parse(json);

                // A bare value (a number, say) has no properties to make items of: it is the topic's value.
                if (token is JValue)
                    String_CreateBranchItems(parent, json, topic);
                else
                    JsonDynamic_CreateBranchItems(parent, token, topic, DateTime.Now);
            }
            catch (Exception)
            {
                try
                {
                    if (CheckIfXmlPayload(json, out System.Xml.Linq.XDocument document))
                    {
                        XmlDynamic_UpdateServerBranches(parent, document, topic);
                    }
                    else
                    {
                        String_CreateBranchItems(parent, json, topic);
                    }
                }
                catch (Exception)
                {
                    String_CreateBranchItems(parent, json, topic);
                }
            }
        }

        /// <summary>
        /// Creates a dynamic item at path and a stored entry built from its properties and topic,
        /// replacing any item or entry already there.
        /// </summary>
        private void JsonDynamic_CreateItem(EBranch parent, string path, string name, JToken value, string topic, DateTime timestamp)
        {
            var properties = MqttItem.DynamicItemProperties(value, timestamp);
            var item = new MqttItem(parent, path, properties)
            {
                ServiceType = MQTT_Library.MQTT.ServiceType.Dynamic,
                Topic = topic,
                State = EItem.ItemState.Disconnected
            };
            parent.Items[path] = item;

            PropertiesDictionary[path] = new MqttItemProperties(properties, topic);
        }

        /// <summary>
        /// Array variant: the whole array is one item, built by DynamicArrayItemProperties.
        /// </summary>
        private void JsonDynamic_CreateArrayItem(EBranch parent, string path, string name, JToken value, string topic, DateTime timestamp)
        {
            var properties = MqttItem.DynamicArrayItemProperties(value, timestamp);
            var item = new MqttItem(parent, path, properties)
            {
                ServiceType = MQTT_Library.MQTT.ServiceType.Dynamic,
                Topic = topic,
                State = EItem.ItemState.Disconnected
            };
            parent.Items[path] = item;

            PropertiesDictionary[path] = new MqttItemProperties(properties, topic);
        }

        /// <summary>
        /// Updates an existing entry only; a missing path is ignored.
        /// </summary>
        private void JsonDynamic_UpdateItem(string path, JToken value, DateTime timestamp)
        {
            if (PropertiesDictionary.TryGetValue(path, out MqttItemProperties properties))
            {
                properties.SetProperties(value, timestamp);
            }
        }

        /// <summary>
        /// Creates a branch at path, replacing any branch already stored there, and returns it.
        /// </summary>
        private EBranch JsonDynamic_CreateBranch(EBranch parent, string path, string name, string topic)
        {
            MqttBranch branch = new MqttBranch(parent, name)
            {
                Server = this,
                Topic = topic
            };

            parent.Branches[path] = branch;

            return parent.Branches[path];
        }

        /// <summary>
        /// Recursive walk. A property whose value is an object becomes a branch keyed
        /// parent.BrowsePath/name and is walked in turn; an array becomes one array item; any other
        /// value becomes a single item. Items are created once, then updated with this message's
        /// timestamp. {"a":{"b":1},"c":[1,2]} under branch P gives branch P/a with item P/a/b and
        /// array item P/c.
        /// </summary>
        private void JsonDynamic_CreateBranchItems(EBranch parent, JToken token, string topic, DateTime timestamp)
        {

            if (token is null)
            {
                return;
            }

            foreach (var child in token.Children())
            {

                if (child is JProperty prop)
                {
                    // Keys join the browse path and name with '/', so they match the keys under
                    // which the items are stored and later polled.
                    string path = string.Format("{0}/{1}", parent.BrowsePath, prop.Name);

                    if(prop.Value is JObject)
                    {
                        if (!parent.Branches.ContainsKey(path))
                        {
                            JsonDynamic_CreateBranch(parent, path, prop.Name, topic);
                        }

                        if(parent.Branches.TryGetValue(path, out var branch))
                        {
                            JsonDynamic_CreateBranchItems(branch, child, topic, timestamp);
                        }
                    }
                    else if(prop.Value is JArray array)
                    {
                        // Creation receives the whole property, while the update below receives
                        // only the array.
                        if (!parent.Items.ContainsKey(path))
                        {
                            JsonDynamic_CreateArrayItem(parent, path, prop.Name, prop, topic, timestamp);
                        }
                        JsonDynamic_UpdateItem(path, array, timestamp);
                    }
                    else
                    {
                        if (!parent.Items.ContainsKey(path))
                        {
                            JsonDynamic_CreateItem(parent, path, prop.Name, prop, topic, timestamp);
                        }
                        JsonDynamic_UpdateItem(path, prop.Value, timestamp);
                    }
                }
                else if (child is JObject)
                {
                    JsonDynamic_CreateBranchItems(parent, child, topic, timestamp);
                }
            }
        }

        /// <summary>
        /// Updates take the same path as creation; existing items are refreshed and missing ones
        /// created.
        /// </summary>
        private void JsonDynamic_UpdateBranchItems(EBranch parent, string json, string topic)
        {
            JsonDynamic_CreateBranchItems(parent, json, topic);
        }


        /// <summary>
        /// The payload is first tried as a serialized MqttItem, which is added or refreshed whether
        /// or not it is retained. Other XML is walked element by element, and text that is not XML
        /// becomes a string item.
        /// </summary>
        private void XmlOPC_UpdateServerBranches(PublishPacket packet)
        {
            try
            {
                EBranch parent = XmlOPC_UpdateBranches(packet);

                string xml = packet.PayloadAsString();

                // A serialized item carries its own browse path, which becomes its key.
                if (MqttItem.XmlTryParse(xml, out MqttItem result))
                {
                    if (packet.Retain)
                    {
                        XmlOPC_CreateBranchItems(parent, result, packet.Topic);
                    }
                    else
                    {
                        XmlOPC_CreateBranchItems(parent, result, packet.Topic);
                    }
                }
                else
                {
                    if (CheckIfXmlPayload(xml, out XDocument document))
                    {
                        XmlDynamic_UpdateServerBranches(parent, document, packet.Topic);
                    }
                    else
                    {
                        String_CreateBranchItems(parent, xml, packet.Topic);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Same branch walk as JsonOPC_UpdateBranches: raw topic split on '/', empty levels
        /// skipped, and each new branch cached under its topic prefix.
        /// </summary>
        private EBranch XmlOPC_UpdateBranches(PublishPacket packet)
        {
            string topic = (string)packet.Topic;

            if (ExistingBranches.TryGetValue(topic, out EBranch branch))
            {
                return branch;
            }

            string[] branches = topic.Split('/');

            EBranch parent = null;

            if (branches.Count() > 0)
            {
                for (int i = 0; i < branches.Count(); i++)
                {
                    string name = branches[i].Trim(new char[] { '\"' });
                    if (i == 0)
                    {
                        if (!Branches.ContainsKey(name))
                        {
                            MqttBranch new_branch = new MqttBranch(this, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, UserFriendlyName);
                            Branches.Add(name, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }

                        parent = Branches[name];
                    }
                    else if (!string.IsNullOrEmpty(name))
                    {
                        string browse_path = GetMqttItemBrowsePath((EBranch)parent, name);
                        if (!parent.Branches.ContainsKey(browse_path))
                        {
                            MqttBranch new_branch = new MqttBranch(parent, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, parent.UserFriendlyName);
                            parent.Branches.Add(browse_path, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }

                        parent = parent.Branches[browse_path];
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Adds or refreshes one item described by a serialized MqttItem, keyed by its BrowsePath;
        /// an empty path is ignored. A new item gets a stored entry from the source properties.
        /// </summary>
        private void XmlOPC_CreateBranchItems(EBranch parent, MqttItem source, string topic)
        {
            try
            {
                string path = source.BrowsePath;

                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                if (!parent.Items.ContainsKey(path))
                {
                    var props = source.Properties;
                    MqttItem new_item = new MqttItem(parent, path, props)
                    {
                        ServiceType = MQTT_Library.MQTT.ServiceType.DynamicXml,
                        Topic = topic,
                        State = EItem.ItemState.Disconnected
                    };

                    parent.Items[path] = new_item;

                    PropertiesDictionary[path] = new MqttItemProperties(props, topic);
                }

                if (parent.Items.TryGetValue(path, out EItem item))
                {
                    if (item is MqttItem mqtt_item)
                    {
                        if (PropertiesDictionary.TryGetValue(path, out MqttItemProperties properties))
                        {
                            // The incoming timestamp is compared with the item's own properties,
                            // not with the stored entry; those change only when the item is
                            // polled.
                            if (source.Properties.SourceTimestamp > mqtt_item.Properties.SourceTimestamp)
                            {
                                properties.SetProperties(source.Properties);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Only text that starts with '&lt;' after trimming is parsed. Parse errors give false, and
        /// so does a null string, because its exception is caught as well.
        /// </summary>
        private bool CheckIfXmlPayload(string xml, out System.Xml.Linq.XDocument document)
        {
            document = null;
            try
            {
                if (xml.Trim().StartsWith("<"))
                {
                    document = System.Xml.Linq.XDocument.Parse(xml);
                }
            }
            catch (Exception)
            {

            }
            return document != null;
        }

        /// <summary>
        /// Builds the branch path, then walks the payload as XML, or stores it as a string item
        /// when it is not XML.
        /// </summary>
        private void XmlDynamic_UpdateServerBranches(PublishPacket packet)
        {
            try
            {
                EBranch parent = XmlOPC_UpdateBranches(packet);
                if (CheckIfXmlPayload(packet.PayloadAsString(), out System.Xml.Linq.XDocument document))
                {
                    XmlDynamic_UpdateServerBranches(parent, document, packet.Topic);
                }
                else
                {
                    String_CreateBranchItems(parent, packet.PayloadAsString(), packet.Topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Uses one timestamp for every value in the document. Each top-level node is walked as an
        /// element, and exceptions go to the caller.
        /// </summary>
        private void XmlDynamic_UpdateServerBranches(EBranch parent, System.Xml.Linq.XDocument document, string topic)
        {
            try
            {
                DateTime timestamp = DateTime.Now;
                foreach (var node in document.Nodes())
                {
                    XmlDynamic_CreateBranchItems(parent, (XElement)node, topic, timestamp);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Elements with child elements become branches, keyed by the parent path, separator and
        /// element name, and are walked in turn. Leaf elements become items.
        /// &lt;a&gt;&lt;b&gt;5&lt;/b&gt;&lt;/a&gt; under P yields branch P, separator, a holding
        /// item P, separator, a, separator, b. Exceptions are logged and end this element.
        /// </summary>
        private void XmlDynamic_CreateBranchItems(EBranch parent, System.Xml.Linq.XElement element, string topic, DateTime timestamp)
        {
            try
            {
                string path = string.Format("{0}{1}{2}", parent.BrowsePath, DirectoryPathSeparator, element.Name);
                if (element.HasElements)
                {
                    EBranch new_branch;
                    // Branch keys use DirectoryPathSeparator, unlike the topic-separator keys in
                    // the topic-based builders.
                    if (!parent.Branches.ContainsKey(path))
                    {
                        MqttBranch temp = new MqttBranch(parent, element.Name.ToString());
                        parent.Branches[path] = temp;
                    }

                    if (parent.Branches.TryGetValue(path, out new_branch))
                    {
                        parent = new_branch;
                        foreach (var ele in element.Nodes())
                        {
                            XmlDynamic_CreateBranchItems(parent, (XElement)ele, topic, timestamp);
                        }
                    }
                }
                else
                {
                    // A leaf element holds its value as text, so its item is made of the element itself.
                    foreach (XElement value in new[] { element })
                    {
                        if (!parent.Items.ContainsKey(path))
                        {
                            var properties = MqttItem.DynamicItemProperties(value, timestamp);
                            var new_item = new MqttItem(parent, path, properties)
                            {
                                ServiceType = MQTT_Library.MQTT.ServiceType.XmlDynamic,
                                Topic = topic,
                                State = EItem.ItemState.Disconnected
                            };

                            parent.Items[path] = new_item;

                            PropertiesDictionary[path] = new MqttItemProperties(properties, topic);
                        }

                        if (parent.Items.TryGetValue(path, out EItem item))
                        {
                            if (item is MqttItem mqtt_item)
                            {
                                if (PropertiesDictionary.TryGetValue(path, out MqttItemProperties properties))
                                {
                                    var new_properties = MqttItem.DynamicItemProperties(value, timestamp);
                                    // An existing leaf is refreshed only when the new properties
                                    // carry a later source timestamp than the stored ones.
                                    if (new_properties.SourceTimestamp > properties.SourceTimestamp)
                                    {
                                        properties.SetProperties(new_properties);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }



        /// <summary>
        /// Returns the last topic level, cached per topic: "plant/line1/temp" gives "temp", and a
        /// topic ending in the separator gives an empty name.
        /// </summary>
        private string GetStringNameFromTopic(string topic)
        {
            if(!TopicStringNames.ContainsKey(topic))
            {
                TopicStringNames[topic] = topic.Split(new string[] { MQTT_Library.MQTT.TopicSeparator }, StringSplitOptions.None).LastOrDefault();
            }
            return TopicStringNames[topic];
        }

        /// <summary>
        /// Stores a payload with no structure as one item keyed by the full topic. When the parent
        /// branch's BrowsePath equals the topic and that topic is cached, the branch is removed
        /// from its own parent and the parent takes its place in ExistingBranches, so the value
        /// appears as an item one level up rather than as a branch holding one item.
        /// </summary>
        private void String_CreateBranchItems(EBranch parent, string value, string topic)
        {
            string name = GetStringNameFromTopic(topic);

            // The collapse happens only once; afterwards ExistingBranches returns the grandparent
            // for this topic.
            if (parent.BrowsePath == topic && ExistingBranches.ContainsKey(topic))
            {
                if (parent.Parent is EBranch grandparent)
                {
                    lock (_string_object_lock)
                    {
                        if (grandparent.Branches.ContainsKey(parent.BrowsePath))
                        {
                            grandparent.Branches.Remove(parent.BrowsePath);
                            ExistingBranches[topic] = grandparent;

                            parent = grandparent;
                        }
                    }
                }
            }

            // The full topic is the key, so each topic has exactly one string item.
            string path = topic;

            if (!parent.Items.ContainsKey(path))
            {
                var properties = MqttItem.StringItemProperties(value, name, DateTime.Now);
                var item = new MqttItem(parent, path, properties)
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.Dynamic,
                    Topic = topic,
                    State = EItem.ItemState.Disconnected
                };

                parent.Items[path] = item;

                lock (_string_object_lock)
                {
                    PropertiesDictionary[path] = new MqttItemProperties(properties, topic);
                }


            }

            if (parent.Items.ContainsKey(path))
            {
                String_UpdateBranchItem(path, value, DateTime.Now);
            }
        }

        private void String_UpdateBranchItem(string path, string value, DateTime timestamp)
        {
            if (PropertiesDictionary.TryGetValue(path, out MqttItemProperties properties))
            {
                properties.SetProperties(value, timestamp);
            }
        }

        #region Fenvovo Integration Methods
        private void FenvovoUpdateBranchItems(EBranch parent, object payload, string topic)
        {
            try
            {

            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        private ItemProperties FenvovoCreateItemProperties(object metric, string item_name)
        {
            ItemProperties properties = new ItemProperties()
            {
                Description = item_name,
                UpdateRate = 1000

            };

            return properties;

        }
        #endregion

        /// <summary>
        /// Only builds the branch path for the topic; the payload is not turned into items here.
        /// </summary>
        private void UpdateServerBranchesAmazon(PublishPacket packet)
        {
            try
            {
                EBranch parent = AmazonUpdateBranches(packet);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Same walk as the JSON and XML branch builders, but lookup and creation run under
        /// rebirth_lock.
        /// </summary>
        private EBranch AmazonUpdateBranches(PublishPacket packet)
        {
            string topic = (string)packet.Topic;

            if (ExistingBranches.TryGetValue(topic, out EBranch branch))
            {
                return branch;
            }

            string[] branches = topic.Split('/');

            EBranch parent = null;

            for (int i = 0; i < branches.Count(); i++)
            {
                string name = branches[i].Trim(new char[] { '\"' });
                if (i == 0)
                {
                    lock (rebirth_lock)
                    {
                        if (!Branches.ContainsKey(name))
                        {
                            MqttBranch new_branch = new MqttBranch(this, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, UserFriendlyName);
                            Branches.Add(name, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }
                    }
                    parent = Branches[name];
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    string browse_path = GetMqttItemBrowsePath(parent, name);
                    lock (rebirth_lock)
                    {
                        if (!parent.Branches.ContainsKey(browse_path))
                        {
                            MqttBranch new_branch = new MqttBranch(parent, name)
                            {
                                Server = this,
                                Topic = string.Join("/", branches.Take(i + 1).ToArray())
                            };

                            WriteLog("Appending \"{0}\" to \"{1}\"", new_branch.UserFriendlyName, parent.UserFriendlyName);
                            parent.Branches.Add(browse_path, new_branch);

                            WriteLog("Adding ExistingBranches key \"{0}\" with branch \"{1}\"", new_branch.Topic, new_branch.UserFriendlyName);
                            ExistingBranches[new_branch.Topic] = new_branch;
                        }
                    }

                    parent = parent.Branches[browse_path];
                }
            }
            return parent;
        }

        /// <summary>
        /// Reads each child element of the payload as one metric through the configurable attribute
        /// names. The name falls back to ItemID; a metric with no name, id or alias is skipped, as
        /// is "bdSeq". New items are created and stored, and an item without a stored entry gets
        /// one rebuilt. Value, quality and timestamp are then applied.
        /// </summary>
        private void AmazonUpdateBranchItems(EBranch parent, System.Xml.XmlElement payload, string topic)
        {
            try
            {
                int num_updated = 0;

                foreach (System.Xml.XmlElement metric in payload.ChildNodes)
                {
                    string metric_name = metric.GetAttribute(NameAttribute);

                    if (metric_name == "bdSeq")
                    {
                        continue;
                    }

                    EBranch parentBranch = parent;
                    string metric_item_id = metric.GetAttribute(AliasAttribute);
                    string item_id = metric.GetAttribute(ItemIDAttribute);

                    // An element with only an ItemID is named after it.
                    if (string.IsNullOrEmpty(metric_name))
                    {
                        metric_name = item_id;
                    }

                    if (string.IsNullOrEmpty(item_id) && string.IsNullOrEmpty(metric_name) && string.IsNullOrEmpty(metric_item_id))
                    {
                        WriteLog(update_branch_items_log, "Item name, id, and alias are all empty.");
                        continue;
                    }

                    // The key is built from the parent branch and the metric name, not from the
                    // alias or id.
                    string browse_path = GetMqttItemBrowsePath(parentBranch, metric_name);

                    if (!parentBranch.Items.ContainsKey(browse_path))
                    {
                        try
                        {
                            string item_topic = topic;

                            ItemProperties properties = AmazonCreateItemProperties(metric, metric_name);

                            MqttItem item = new MqttItem(parentBranch, browse_path, properties)
                            {

                                ServiceType = MQTT_Library.MQTT.ServiceType.Fenvovo,
                                Topic = item_topic,
                                State = EItem.ItemState.Disconnected
                            };

                            item.Alias = metric_item_id;
                            if (!string.IsNullOrEmpty(metric.GetAttribute(ItemIDAttribute)))
                            {
                                item.OriginalItemID = metric.GetAttribute(ItemIDAttribute);
                            }
                            parentBranch.Items.Add(browse_path, item);
                            WriteLog("Appended item \"{0}\" to branch \"{1}\"", item.UserFriendlyName, parentBranch.UserFriendlyName);

                            MqttItemProperties new_properties = new MqttItemProperties(properties, topic);
                            AddToPropertiesDictionary(browse_path, new_properties);
                            UpdateSubscriptionItemDatatypeAsync(browse_path, new_properties);
                            num_updated++;

                        }
                        catch (Exception e)
                        {
                            WriteLog(e);
                        }
                    }
                    else if (!PropertiesDictionary.ContainsKey(browse_path))
                    {
                        // The item exists but lost its stored entry, so a new one is made from the
                        // metric.
                        if (parentBranch.Items[browse_path] is MqttItem item)
                        {
                            ItemProperties properties = AmazonCreateItemProperties(metric, item.UserFriendlyName);

                            MqttItemProperties new_properties = new MqttItemProperties(properties, item.Topic);
                            AddToPropertiesDictionary(browse_path, new_properties);
                        }
                    }

                    if (PropertiesDictionary.TryGetValue(browse_path, out MqttItemProperties properties1))
                    {
                        if (!string.IsNullOrEmpty(metric.GetAttribute(ValueAttribute)))
                        {
                            properties1.SetValue(metric.GetAttribute(ValueAttribute));
                        }

                        // A parsable StatusCode attribute switches the entry to status-code mode
                        // and sets its quality to 0.
                        if (uint.TryParse(metric.GetAttribute("StatusCode"), out uint status_code))
                        {
                            properties1.SetQuality(0);
                            PropertiesDictionary[browse_path].UseStatusCode = true;
                            PropertiesDictionary[browse_path].StatusCode = new Opc.Ua.StatusCode(status_code);
                        }
                        else if (uint.TryParse(metric.GetAttribute(QualityAttribute), out uint quality))
                        {
                            // A reported quality other than 192 on an entry that already has text
                            // becomes 20; otherwise the reported quality is used as it is. With
                            // neither attribute, status-code entries become Good and others 192.
                            if (quality != 192 && !string.IsNullOrEmpty(properties1.GetValueAsString()))
                            {
                                properties1.SetQuality(20);
                            }
                            else
                            {
                                properties1.SetQuality(quality);

                            }
                        }
                        else
                        {
                            if (properties1.UseStatusCode)
                            {
                                properties1.StatusCode = Opc.Ua.StatusCodes.Good;
                            }
                            else
                            {
                                properties1.SetQuality(192);
                            }
                        }

                        if (DateTime.TryParse(metric.GetAttribute(SourceTimestampAttribute), out DateTime timestamp))
                        {
                            properties1.SourceTimestamp = timestamp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// New properties start at quality 8 with no value. A StatusCode attribute starts them in
        /// status-code mode as Bad until a code is applied. Timestamps are read as integers through
        /// SparkplugB.ParsePayloadTimestamp when numeric, and otherwise as date text.
        /// </summary>
        private ItemProperties AmazonCreateItemProperties(XmlElement metric, string item_name)
        {
            ItemProperties properties = new ItemProperties()
            {
                Description = item_name,
                DataType = AmazonIoT.GetDatatype(metric, DatatypeAttribute),
                UpdateRate = 1000
            };

            properties.SetQuality(8);
            properties.Value = null;

            if (!string.IsNullOrEmpty(metric.GetAttribute("StatusCode")))
            {
                properties.UseStatusCode = true;
                properties.StatusCode = Opc.Ua.StatusCodes.Bad;
            }

            // A numeric timestamp is tried first, so digits are never read as a date.
            if (ulong.TryParse(metric.GetAttribute(SourceTimestampAttribute), out ulong seconds))
            {
                properties.SourceTimestamp = SparkplugB.ParsePayloadTimestamp(seconds);
            }
            else if (DateTime.TryParse(metric.GetAttribute(SourceTimestampAttribute), out DateTime timestamp))
            {
                properties.SourceTimestamp = timestamp;
            }

            if (ulong.TryParse(metric.GetAttribute(ServerTimestampAttribute), out seconds))
            {
                properties.ServerTimestamp = SparkplugB.ParsePayloadTimestamp(seconds);
            }
            else if(DateTime.TryParse(metric.GetAttribute(ServerTimestampAttribute), out DateTime timestamp_server))
            {
                properties.ServerTimestamp = timestamp_server;
            }

            if (!string.IsNullOrEmpty(metric.GetAttribute(DescriptionAttribute)))
            {
                properties.Description = metric.GetAttribute(DescriptionAttribute);
            }

            if(bool.TryParse(metric.GetAttribute(WriteableAttribute), out bool result))
            {
                properties.Writeable = result;
            }

            return properties;
        }

        #region Packet Response methods
        private void RespondToNCMD(PublishPacket packet)
        {
        }

        private void RespondToDCMD(PublishPacket packet)
        {
        }

        /// <summary>
        /// Sparkplug-namespace topics get a rebirth command published to the topic
        /// SparkplugB.WriteRebirthTopic derives. JSON-namespace topics get a JSON request naming
        /// this client and machine with the current UTC time. Any other topic returns false without
        /// sending, and publishing waits for the PUBACK.
        /// </summary>
        public bool SendRebirthRequest(string topic)
        {
            try
            {
                if(topic.StartsWith(SparkplugB.Namespace))
                {
                    topic = SparkplugB.WriteRebirthTopic(topic);

                    var command_payload = SparkplugB.InProcEncodeRebirthPayload(topic);

                    WriteEventLog("Sending Birth Certificate Request to \"{0}\"", topic);

                    return Publish(topic, command_payload);
                }
                else if(topic.StartsWith(MqttJson.Namespace))
                {
                    // The request carries ClientID, the UTC time and the machine name.
                    var request = new MqttJson.RebirthRequest(ClientID, DateTime.UtcNow) { Computer = Environment.MachineName };
                    topic = MqttJson.RebirthTopic(topic);

                    if (request.TryParseToJson(out string payload))
                    {
                        return Publish(topic, payload);
                    }

                    WriteEventLog("An error occurred on the making rebirth request to \"{0}\"", topic);
                }
            }
            catch (Exception e)
            {
                this.CheckForDisconnection(e);
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Adds the birth topic to RebirthTopicsReceived, sends the request and, if it was sent,
        /// waits up to 4 s in 500 ms steps for that topic to be removed. Afterwards it removes the
        /// topic itself.
        /// </summary>
        public bool SendRebirthRequestSynchronously(string topic)
        {
            try
            {
                string birth_topic = SparkplugB.ConvertToBirthCommandTypeTopic(topic);

                if (!RebirthTopicsReceived.Contains(birth_topic))
                {
                    RebirthTopicsReceived.Add(birth_topic);
                }

                if (SendRebirthRequest(topic))
                {
                    Stopwatch stop_watch = new Stopwatch();
                    stop_watch.Start();
                    double max_wait = 4000d;

                    while (RebirthTopicsReceived.Contains(birth_topic) && stop_watch.Elapsed < TimeSpan.FromMilliseconds(max_wait))
                    {
                        Thread.Sleep(500);
                    }
                }

                if (RebirthTopicsReceived.Contains(birth_topic))
                {
                    RebirthTopicsReceived.Remove(birth_topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Subscribes to the node and the group death topics derived from the topic, each only if
        /// not already subscribed. Failures are logged and printed.
        /// </summary>
        public void SubscribeToNDEATH(string topic)
        {
            string tmp = SparkplugB.TrimToNodeDeathTopic(topic);
            if (!SubscribedTopics.Contains(tmp))
            {
                if (!SubscribeToTopic(tmp))
                {
                    string trace_msg = "Unable to subscribe to topic " + tmp;
                    LogTrace.WriteError(trace_msg);
                    Console.WriteLine(trace_msg);
                }
            }

            string tmp2 = SparkplugB.TrimGroupNodeDeath(topic);
            if (!SubscribedTopics.Contains(tmp2))
            {
                if (!SubscribeToTopic(tmp2))
                {
                    string trace_msg = "Unable to subscribe to topic " + tmp2;
                    LogTrace.WriteError(trace_msg);
                    Console.WriteLine(trace_msg);
                }
            }
        }

        /// <summary>
        /// Unsubscribes only the node-level death topic, and only if it is subscribed.
        /// </summary>
        public void UnsubscribeFromNDEATH(string topic)
        {
            string tmp = SparkplugB.TrimToNodeDeathTopic(topic);

            if (SubscribedTopics.Contains(tmp))
            {
                UnsubscribeFromTopic(tmp);
            }
        }
        #endregion

        #region Broker Methods

        
        #region Browse Methods

        /// <summary>
        /// Publishes the options text, or Url when there is none, to
        /// $CMD/Expert/RequestConfiguration. Any reply arrives on $CMD/Expert/RespondConfiguration
        /// and is handled in ExpertCommandSwitch.
        /// </summary>
        public void RequestBrokerConfiguration()
        {
            try
            {
                string original_options = string.IsNullOrEmpty(OriginalStringOptions) ? Url : OriginalStringOptions;
                
                if(Publish("$CMD/Expert/RequestConfiguration", original_options))
                {
                    WriteLog("Sent to Topic\"{0}\" with payload \"{1}\" to broker \"{2}\"", "$CMD/Expert/RequestConfiguration", original_options, Url);
                }
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Sends a browse request with the filter and blocks up to 4 s, polling every 100 ms, until
        /// the response handler clears m_wait_for_expert_browse_response. When the reply arrives in
        /// time, the tree has been merged before this returns.
        /// </summary>
        public void ExpertBrowsing(Resource sender, string filter)
        {
            try
            {
                if (Publish("$CMD/RequestBrowse", filter))
                {
                    m_wait_for_expert_browse_response = true;
                    WriteLog("Sent browse request to OPC Expert MQTT Broker URL: \"" + Url + "\"");
                    
                    Stopwatch stop_watch = new Stopwatch();
                    stop_watch.Start();
                    double max_wait = 4000d;
                    while (m_wait_for_expert_browse_response && stop_watch.Elapsed < TimeSpan.FromMilliseconds(max_wait))
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        public void ExpertBrowsing(Resource sender, string path, string name_filter)
        {
            ExpertBrowsing(sender, path, name_filter, 1);
        }

        /// <summary>
        /// Sends "path,filter,level" as the browse request. The path's message type is replaced by
        /// DBIRTH through SparkplugB.ReplaceMessageType and the path is cut to five levels. It
        /// waits while BrowsingResource is set, up to PublishTimeOut.
        /// </summary>
        public void ExpertBrowsing(Resource sender, string path, string name_filter, int level)
        {
            try
            {
                path = SparkplugB.ReplaceMessageType(path, "DBIRTH");

                string[] path_split = path.Split(new char[] { '/' });

                // A seven-level path keeps only its first five levels.
                if (path_split.Count() > 5)
                {
                    path = String.Join("/", path_split.Take(5).ToArray());
                }

                BrowsingResource = sender;
                if (Publish("$CMD/RequestBrowse", string.Format("{0},{1},{2}", path, name_filter, level)))
                {

                    WriteLog("Sent browse request to OPC Expert MQTT Broker URL: \"{0}\"", Url);

                    Stopwatch stop_watch = new Stopwatch();
                    stop_watch.Start();
                    while (BrowsingResource != null && stop_watch.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                    {
                        Thread.Sleep(250);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }
        #endregion
        /// <summary>
        /// Parses the XML browse reply into a TopicTree and merges it into the branches.
        /// </summary>
        private void MqttExpertBrowsingResponse(PublishPacket packet)
        {
            try
            {
                WriteLog("Received xml browse document from \"{0}\"", packet.Topic);
                TopicTree tree = TopicTree.Parse(packet.PayloadAsString());
                UpdateBranchesSpark(tree);
                WriteLog("Finished parsing xml browse document");
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Walks a browse XML document. Only Branch elements with a Name become branches, and a
        /// Branch whose name is a Sparkplug message type is folded into the current branch. Without
        /// an ID the key is the branch path plus the name, and the topic gets "+" inserted at index
        /// 2; with an ID, a message-type third level is removed from the key. The walk recurses
        /// into each branch.
        /// </summary>
        private void UpdateXmlBranches(MqttBranch branch, System.Xml.XmlElement parent)
        {
            foreach (System.Xml.XmlElement element in parent.ChildNodes)
            {
                var name = element.GetAttribute("Name");

                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                switch (element.Name)
                {
                    case "Branch":
                        {
                            // Message-type levels add no branch; their children are read into the
                            // current branch.
                            if (SparkplugB.IsMessageType(element.GetAttribute("Name")))
                            {
                                UpdateXmlBranches(branch, element);
                                continue;
                            }
                            break;
                        }
                    case "Computer":
                        continue;
                    case "Server":
                        continue;
                    default:
                        continue;
                }

                string element_id = element.GetAttribute("ID");
                string wild_card_id = element_id;

                // With no ID, a "+" inserted as the third level makes the topic a wildcard over
                // message types.
                if(string.IsNullOrEmpty(element_id))
                {
                    element_id = string.Format("{0}{1}{2}", branch.BrowsePath, MQTT_Library.MQTT.TopicSeparator, element.GetAttribute("Name"));

                    var components = element_id.Split('/').ToList();

                    if(components.Count > 2)
                    {
                        components.Insert(2, "+");
                    }
                    wild_card_id = string.Join(MQTT_Library.MQTT.TopicSeparator, components.ToArray());
                }
                else
                {
                    // A message-type third level is removed so that, for example, NDATA and DDATA
                    // paths share one key.
                    var components = element_id.Split('/').ToList();
                    if (components.Count > 2 && SparkplugB.IsMessageType(components[2]))
                    {
                        components.RemoveAt(2);
                        element_id = string.Join(MQTT_Library.MQTT.TopicSeparator, components.ToArray());
                    }
                }

                if (!branch.Branches.ContainsKey(element_id))
                {
                    wild_card_id = wild_card_id.Split('/').Count() > 2 ? SparkplugB.ConvertToWildCardTopic(wild_card_id) : wild_card_id;
                    MqttBranch new_branch = new MqttBranch(branch, element.GetAttribute("Name"))
                    {
                        Topic = wild_card_id
                    };

                    branch.Branches.Add(element_id, new_branch);
                }

                UpdateXmlBranches(branch.Branches[element_id] as MqttBranch, element);
            }
        }
        #endregion

        #region Subscriber Methods

        /// <summary>
        /// A JSON array of item descriptions creates or refreshes items. Any other payload takes
        /// the dynamic path.
        /// </summary>
        private void JsonOPC_CreateBranchItems(EBranch parent, string json, string topic)
        {
            try
            {
                if(json.JsonTryParseTo(out List<JItemProperties> parsed_array))
                {
                    JsonOPC_CreateBranchItems(parent, parsed_array, topic);
                }
                else
                {
                    JsonDynamic_CreateBranchItems(parent, json, topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Entries without an ID are skipped. New items are stored with the given properties.
        /// Existing ones are refreshed when the incoming source timestamp is not older than the
        /// item's own, so an equal timestamp still refreshes.
        /// </summary>
        private void JsonOPC_CreateBranchItems(EBranch parent, List<JItemProperties> properties, string topic)
        {
            foreach (var input_properties in properties)
            {
                bool is_new = false;
                string item_id = input_properties.ID;
                
                if(string.IsNullOrEmpty(item_id))
                {
                    continue;
                }

                // CreateBranchItems
                if (!parent.Items.ContainsKey(item_id))
                {
                    var item_properties = MqttItem.SetItemProperties(input_properties, null);
                    var new_item = new MqttItem(parent, item_id, item_properties)
                    {
                        ServiceType = MQTT_Library.MQTT.ServiceType.JsonOPC,
                        Topic = topic,
                        State = EItem.ItemState.Disconnected
                    };
                    parent.Items[item_id] = new_item;

                    PropertiesDictionary[item_id] = new MqttItemProperties(item_properties, topic);

                    is_new = true;
                }

                if(parent.Items.TryGetValue(item_id, out var item))
                {
                    if (item is MqttItem converted)
                    {
                        if (PropertiesDictionary.TryGetValue(item_id, out MqttItemProperties prop))
                        {
                            // A just-created entry is not refreshed again from the same data.
                            if (!is_new && input_properties.SourceTimestamp >= converted.Properties.SourceTimestamp)
                            {
                                prop.SetProperties(input_properties);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries three payload shapes in order. Text containing "DataType" that parses as item
        /// descriptions goes through creation. A value-quality-timestamp list updates only entries
        /// already stored, and only with a strictly newer timestamp. Anything else takes the
        /// dynamic JSON path, which can create items.
        /// </summary>
        private void JsonOPC_UpdateBranchItems(EBranch parent, string json, string topic)
        {
            try
            {
                if (json.Contains("DataType") && json.JsonTryParseTo(out List<JItemProperties> parsed_properties))
                {
                    JsonOPC_CreateBranchItems(parent, parsed_properties, topic);
                }
                else if (json.JsonTryParseTo(out List<JItemVQT> parsed_vqt_list))
                {
                    foreach (var parsed_vqt in parsed_vqt_list)
                    {
                        string item_id = parsed_vqt.ID;

                        if (string.IsNullOrEmpty(item_id))
                        {
                            continue;
                        }

                        if (PropertiesDictionary.TryGetValue(item_id, out var properties))
                        {
                            // Strictly newer: an update with the same timestamp as the stored one
                            // is ignored.
                            if(parsed_vqt.SourceTimestamp > properties.SourceTimestamp)
                            {
                                properties.SetProperties(parsed_vqt);
                            }
                        }
                    }
                }
                else
                {
                    JsonDynamic_UpdateBranchItems(parent, json, topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        #endregion

        #region Xml Serialization

        /// <summary>
        /// IXmlSerializable requires this member; null means no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
        /// <summary>
        /// Reads settings from the Server element's attributes, then any child Item or
        /// DiagnosticItem elements. Missing or empty attributes mostly leave the defaults. For
        /// Fenvovo, IoTHub and IoTGateway every attribute-name setting is overwritten, with null
        /// when the attribute is absent. Diagnostic items merge into the server's existing one of
        /// the same type, keeping only the alias; other items are attached to this server.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Alias = reader.GetAttribute("Alias");
            Url = reader.GetAttribute("URL");
            UserFriendlyName = reader.GetAttribute("Name");
            UrlWithoutPort = reader.GetAttribute("UrlWithoutPort");
            ProgID = reader.GetAttribute("ProgID");

            // The browse path is taken from ProgID when one is present.
            if (!string.IsNullOrEmpty(reader.GetAttribute("ProgID")))
                BrowsePath = reader.GetAttribute("ProgID");

            if (!string.IsNullOrEmpty(reader.GetAttribute("Username")))
                Username = reader.GetAttribute("Username");

            if (!string.IsNullOrEmpty(reader.GetAttribute("Password")))
                Password = reader.GetAttribute("Password");

            // Only the exact text "True" enables TLS, the form bool.ToString writes.
            if (!string.IsNullOrEmpty(reader.GetAttribute("TLS")))
                TLS = reader.GetAttribute("TLS") == "True";

            if (!string.IsNullOrEmpty(reader.GetAttribute("ClientID")))
                ClientID = reader.GetAttribute("ClientID");

            if (!string.IsNullOrEmpty(reader.GetAttribute("OriginalStringOptions")))
                OriginalStringOptions = reader.GetAttribute("OriginalStringOptions");

            // Both names are read; "CertificatePath" is read second, so it wins when both are
            // present.
            if (!string.IsNullOrEmpty(reader.GetAttribute("Certificate")))
                CertificatePath = reader.GetAttribute("Certificate");

            if (!string.IsNullOrEmpty(reader.GetAttribute("CertificatePath")))
                CertificatePath = reader.GetAttribute("CertificatePath");

            if (!string.IsNullOrEmpty(reader.GetAttribute("Port")) && int.TryParse(reader.GetAttribute("Port"), out int port))
            {
                Port = port;
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("LastContactTimeout")))
            {
                if (int.TryParse(reader.GetAttribute("LastContactTimeout"), out int last_contact_timeout))
                {
                    LastContactTimeout = last_contact_timeout;
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("PingPeriodically")))
            {
                if (bool.TryParse(reader.GetAttribute("PingPeriodically"), out bool ping_periodically))
                {
                    PingPeriodically = ping_periodically;
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("PingRequestTimeout")))
            {
                if (int.TryParse(reader.GetAttribute("PingRequestTimeout"), out int ping_request_timeout))
                {
                    PingRequestTimeout = ping_request_timeout;
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("IdleTimeout")))
            {
                if (int.TryParse(reader.GetAttribute("IdleTimeout"), out int idle_timeout))
                {
                    IdleTimeout = idle_timeout;
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("KeepAlive")))
            {
                if (int.TryParse(reader.GetAttribute("KeepAlive"), out int keep_alive))
                {
                    // Stored without scaling, matching the number WriteXml writes from
                    // TwoByte.Read.
                    KeepAlive = TwoByte.Write(keep_alive);
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("SubscribeQoS")))
            {
                if (byte.TryParse(reader.GetAttribute("SubscribeQoS"), out byte subscribe_qos))
                {
                    SubscribeQoS = subscribe_qos;
                }
            }

            // Enum names parse directly. An unrecognized name falls back to SparkplugB, whereas
            // UpdateSettings falls back to Dynamic.
            if (!string.IsNullOrEmpty(reader.GetAttribute("ServiceType")))
            {
                if (Enum.TryParse<MQTT_Library.MQTT.ServiceType>(reader.GetAttribute("ServiceType"), out var service))
                {
                    ServiceType = service;
                }
                else if (reader.GetAttribute("ServiceType") == MQTT_Library.MQTT.ServiceType.IoTGateway.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.IoTGateway;
                }
                else if (reader.GetAttribute("ServiceType") == MQTT_Library.MQTT.ServiceType.IoTHub.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.IoTHub;
                }
                else if (reader.GetAttribute("ServiceType") == MQTT_Library.MQTT.ServiceType.Fenvovo.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.Fenvovo;
                }
                else
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.SparkplugB;
                }
            }

            // Only these three service types persist the attribute-name settings, matching
            // WriteXml.
            if (ServiceType == MQTT_Library.MQTT.ServiceType.Fenvovo
                || ServiceType == MQTT_Library.MQTT.ServiceType.IoTHub
                || ServiceType == MQTT_Library.MQTT.ServiceType.IoTGateway)
            {
                AliasAttribute = reader.GetAttribute("AliasAttribute");
                DatatypeAttribute = reader.GetAttribute("DatatypeAttribute");
                DescriptionAttribute = reader.GetAttribute("DescriptionAttribute");
                ItemIDAttribute = reader.GetAttribute("ItemIDAttribute");
                NameAttribute = reader.GetAttribute("NameAttribute");
                PathAttribute = reader.GetAttribute("PathAttribute");
                QualityAttribute = reader.GetAttribute("QualityAttribute");
                ServerTimestampAttribute = reader.GetAttribute("ServerTimestampAttribute");
                SourceTimestampAttribute = reader.GetAttribute("SourceTimestampAttribute");
                ValueAttribute = reader.GetAttribute("ValueAttribute");
                WriteableAttribute = reader.GetAttribute("WriteableAttribute");
            }

            // A self-closing Server element has no children to read.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();
            reader.MoveToContent();

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item;

                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();
                    else
                        item = new MqttItem();

                    XmlSerializer serializer = new XmlSerializer(item.GetType());
                    item = serializer.Deserialize(reader) as EItem;

                    // A serialized diagnostic item is not kept; only its alias moves onto the
                    // server's existing diagnostic item of that type.
                    if (item is DiagnosticItem diagnostic_item)
                    {
                        DiagnosticItem existing_item = GetDiagnosticItem(diagnostic_item.DiagnosticType);
                        existing_item.Alias = item.Alias;
                        item = existing_item;
                    }
                    else
                    {
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                    }

                    // An item whose identifier is already present is not replaced.
                    if (!Items.ContainsKey(Resources.Extensions.Extensions.GetItemIdentifier(item)))
                    {
                        Items.Add(Resources.Extensions.Extensions.GetItemIdentifier(item), item);
                    }

                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes the attributes ReadXml reads, plus Type. CertificatePath goes out as
        /// "Certificate", KeepAlive as the number TwoByte.Read gives, and the attribute-name
        /// settings only for the three attribute-based service types. Items are serialized one by
        /// one, each with a serializer for its runtime type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            writer.WriteAttributeString("UrlWithoutPort", UrlWithoutPort);
            writer.WriteAttributeString("Username", Username);
            writer.WriteAttributeString("Password", Password);
            writer.WriteAttributeString("ClientID", ClientID);
            writer.WriteAttributeString("TLS", TLS.ToString());
            writer.WriteAttributeString("Port", Port.ToString());
            writer.WriteAttributeString("Certificate", CertificatePath);
            writer.WriteAttributeString("PingPeriodically", PingPeriodically.ToString());
            writer.WriteAttributeString("LastContactTimeout", LastContactTimeout.ToString());
            writer.WriteAttributeString("PingRequestTimeout", PingRequestTimeout.ToString());
            writer.WriteAttributeString("IdleTimeout", IdleTimeout.ToString());
            // Written as the decoded number, which ReadXml turns back into the same two bytes.
            writer.WriteAttributeString("KeepAlive", TwoByte.Read(KeepAlive).ToString());
            writer.WriteAttributeString("SubscribeQoS", SubscribeQoS.ToString());
            writer.WriteAttributeString("ServiceType", ServiceType.ToString());
            writer.WriteAttributeString("OriginalStringOptions", OriginalStringOptions);

            if (ServiceType == MQTT_Library.MQTT.ServiceType.Fenvovo
                || ServiceType == MQTT_Library.MQTT.ServiceType.IoTHub
                || ServiceType == MQTT_Library.MQTT.ServiceType.IoTGateway)
            {
                writer.WriteAttributeString("AliasAttribute", AliasAttribute);
                writer.WriteAttributeString("DatatypeAttribute", DatatypeAttribute);
                writer.WriteAttributeString("DescriptionAttribute", DescriptionAttribute);
                writer.WriteAttributeString("ItemIDAttribute", ItemIDAttribute);
                writer.WriteAttributeString("NameAttribute", NameAttribute);
                writer.WriteAttributeString("PathAttribute", PathAttribute);
                writer.WriteAttributeString("QualityAttribute", QualityAttribute);
                writer.WriteAttributeString("ServerTimestampAttribute", ServerTimestampAttribute);
                writer.WriteAttributeString("SourceTimestampAttribute", SourceTimestampAttribute);
                writer.WriteAttributeString("ValueAttribute", ValueAttribute);
                writer.WriteAttributeString("WriteableAttribute", WriteableAttribute);
            }

            XmlSerializer serializer = null;
            foreach (KeyValuePair<string, EItem> kvp in Items)
            {
                serializer = new XmlSerializer(kvp.Value.GetType());
                serializer.Serialize(writer, kvp.Value);
            }
        }

        #endregion

        #region Logging

        private void InitializeLogTracker()
        {
        }

        /// <summary>
        /// Writes the calling method's name (taken from the stack frame one level up), the
        /// exception type and the message to the trace log and the console, not to the log file.
        /// </summary>
        public void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();

                // GetFrame(1) is the method that called WriteLog.
                string message = string.Format("{0} - {1} : {2}", new StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message);

                LogTrace.WriteError(message);
                Console.WriteLine(message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Normal and High behave the same; Low writes to the console only.
        /// </summary>
        public void WriteLog(LoggingLevel level, string format, params object[] obj)
        {
            switch (level)
            {
                case LoggingLevel.High:
                    WriteLog(format, obj);
                    break;
                case LoggingLevel.Low:
                    WriteLog(false, format, obj);
                    break;
                case LoggingLevel.None:
                    break;
                default:
                    WriteLog(format, obj);
                    break;
            }
        }

        public void WriteLog(string format, params object[] obj)
        {
            WriteLog(true, format, obj);
        }

        /// <summary>
        /// Writes a line to the subscriber's log file (Log Files\OPC Expert MQTT Server) when log is
        /// true, and to the console while ConsoleLogging is on.
        /// </summary>
        public void WriteLog(bool log, string format, params object[] obj)
        {
            // format goes through string.Format only when arguments are given, so a message
            // containing braces but no arguments is written as it is. Each line opens and closes
            // the file in append mode with ReadWrite sharing, so other handles may keep it open.
            try
            {
                // Every line starts with the local time.
                string message = DateTime.Now.ToString() + " | " + ((obj != null && obj.Length > 0) ? string.Format(format, obj) : format);
                if (log)
                {
                    if (string.IsNullOrEmpty(LogPath))
                        LogPath = GetLogPath();

                    // Opened per line and disposed at once, so nothing stays locked between
                    // messages.
                    using (FileStream stream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(message);
                    }
                }
                if (ConsoleLogging)
                {
                    Console.WriteLine(message);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("WriteLog: " + e.Message);
            }
        }

        /// <summary>
        /// Passes a null argument array, so the message skips string.Format and keeps any braces.
        /// </summary>
        public void WriteEventLog(string message)
        {
            WriteEventLog(message, (object[])null);
        }

        public void WriteEventLog(string format, params object[] obj)
        {
            WriteEventLog(Resources.ResourceInfo.Level.Information, format, obj);
        }

        /// <summary>
        /// Queues a ResourceInfo for the message unless an identical one is already queued, calls
        /// SendMessage, writes the message to the file log, and remembers the text.
        /// </summary>
        public void WriteEventLog(Resources.ResourceInfo.Level info_level, string format, params object[] obj)
        {
            string message = obj == null ? format : string.Format(format, obj);

            ResourceInfo ri = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
            {
                Source = GetType().Name,
                MessageLevel = info_level,
                ErrorCode = 2264924160,
                Description = message
            };

            ResourceInfo.EnqueueIfUnique(ri);

            SendMessage();

            WriteLog(message);

            _last_queued_message = message;
        }

        /// <summary>
        /// Builds the log file path under the parent of the folder that holds the executing
        /// assembly: an assembly in C:\App\bin logs under C:\App\Log Files. The folder is created
        /// if missing, and the file is named after the class.
        /// </summary>
        private static string GetLogPath()
        {
            string log_directory = Path.Combine("Log Files", "OPC Expert MQTT Server");

            if (!Path.IsPathRooted(log_directory))
            {
                // CodeBase is a URI, so it is unescaped before being used as a path.
                string code_base = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(code_base);
                string assembly_path = Uri.UnescapeDataString(uri.Path);
                string base_directory = Path.GetDirectoryName(assembly_path);
                // One level up from the assembly's folder.
                base_directory = Directory.GetParent(base_directory).FullName;
                log_directory = Path.Combine(base_directory, log_directory);
            }

            Directory.CreateDirectory(log_directory);

            return Path.Combine(log_directory, typeof(MqttServerSubscriber).Name + ".log");
        }

        #endregion
    }
}
