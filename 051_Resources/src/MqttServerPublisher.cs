using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Debugging;
using Org.Eclipse.Tahu.Protobuf;
using Resources.Extensions;
using Opc.Ua;
using System.Xml;
using CsvHelper;
using System.Text;
using System.Xml.Serialization;
using System.Timers;
using CommonInterfaces;
using System.IO;
using System.Reflection;
using Google.Protobuf;
using System.Xml.Schema;
using System.ComponentModel;
using System.ServiceModel;
using MQTT_Library;
using Resources.InterProcess;
using System.Collections;
using System.Net.NetworkInformation;
using Xi.Contracts.Constants;
using Resources.Modals;

namespace Resources
{
    /// <summary>
    /// Serialized as an XML element named Server through IXmlSerializable, so ReadXml and WriteXml
    /// below handle every attribute by hand; a new persisted setting must be added to both, and
    /// also to UpdateSettings if it can come from option text.
    /// </summary>
    [XmlRoot(ElementName = "Server")]
    [Serializable]
    public class MqttServerPublisher : EServer, IXmlSerializable, IForward, IJsonTreeViewer
    {
        #region Properties

        /// <summary>
        /// Static, so every publisher instance compares incoming publishes against the same topic;
        /// for the Sparkplug B and JSON service types a publish on it sets PingMessage instead of
        /// being handled as a command.
        /// </summary>
        public static string TestTopic { get; set; } = "CreateTestTopic";

        #region Class private properties

        /// <summary>
        /// Keyed by Sparkplug B topic; SendBirthCertificate(List) stores the local time here each
        /// time the birth certificate for that topic group is published successfully.
        /// </summary>
        private Dictionary<string, DateTime> BirthCertificateTimestamps = new Dictionary<string, DateTime>();
        /// <summary>
        /// Interval in milliseconds of BirthTimer; each tick calls PublishServerInformation, so
        /// server property topics are republished every 10 seconds by default.
        /// </summary>
        private int birth_interval = 10000;

        /// <summary>
        /// Size of the ListenerThread read buffer; one Read returns at most this many bytes, and a
        /// packet cut off at the end is carried into the next read as a fragment.
        /// </summary>
        private int MaxBufferSize = 100000;

        /// <summary>
        /// Last packet identifier handed out. GetPacketID increments before returning, so the first
        /// id used is 2, and it skips 0 on wrap-around because MQTT packet identifiers must be
        /// non-zero.
        /// </summary>
        private ushort _packet_id = 1;
        private bool _first_connect = true;
        /// <summary>
        /// Set true by a successful TCP or UDP connect; the next WriteToPublish clears it and sends
        /// a birth certificate built from its items instead of publishing them as data.
        /// </summary>
        private bool _after_connected = false;
        private string _archive_path = "";

        /// <summary>
        /// Guards against overlapping ping exchanges: while one PingTimer tick waits for a
        /// PINGRESP, a later tick returns without sending. It is cleared in a finally block, so a
        /// write that throws cannot leave it set.
        /// </summary>
        private bool ping_request_sent = false;
        /// <summary>
        /// Cleared just before a PINGREQ is written and set by PublisherCommandSwitch when a 0xD0
        /// packet arrives; WaitForSignOfLife polls it.
        /// </summary>
        private bool ping_response;
        private string m_spark_test_path;

        /// <summary>
        /// Created by InitializeTimers and dropped by StopMonitoring. PingTimer fires every
        /// LastContactTimeout/2 ms on TCP or LastContactTimeout*2 ms on UDP, which is 5000 or 20000
        /// ms with the default LastContactTimeout of 10000.
        /// </summary>
        [NonSerialized] private System.Timers.Timer PingTimer;
        [NonSerialized] private System.Timers.Timer BirthTimer;
        /// <summary>
        /// Restarted after every successful WriteToNetworkStream call and by PublishEItems on UDP;
        /// PingTimer_Elapsed sends a PINGREQ only when it shows more than LastContactTimeout ms
        /// without a write.
        /// </summary>
        [NonSerialized] private Stopwatch last_write_time;
        /// <summary>
        /// Restarted by ListenerThread after every non-empty read; if it is also older than
        /// LastContactTimeout when a ping goes out, the ping tick waits for the PINGRESP before
        /// judging the link.
        /// </summary>
        [NonSerialized] private Stopwatch last_read_time;

        /// <summary>
        /// Created on first use by InitializeLogTracker; every WriteLog overload that writes to the
        /// file calls that first, so no method has to set up logging beforehand.
        /// </summary>
        [NonSerialized] private Debugging.LogTracker Logger;
        /// <summary>
        /// First eight characters of a new GUID, reused for the logger name and the log file name
        /// so each publisher instance writes to its own log.
        /// </summary>
        [NonSerialized] private string _logger_instanceid;

        /// <summary>
        /// Held by SubscribeToTopic while it swaps the packet id of a subscription that has gone
        /// unacknowledged for more than 3 seconds.
        /// </summary>
        private object pending_topics_lock = new object();
        /// <summary>
        /// Serializes writes in WriteToNetworkStream, which can be called at the same time from the
        /// timers, from the listener's per-packet threads and from publishing callers. The CONNECT
        /// and PINGREQ writes go directly to the stream without it.
        /// </summary>
        private object network_lock = new object();
        /// <summary>
        /// Held by WriteItemsBuffered while it turns each item's buffered values into containers,
        /// so two buffered writes do not build their lists at the same time.
        /// </summary>
        private object buffer_lock = new object();
        private object vqt_lock = new object();
        /// <summary>
        /// Guards PUBACK_IDS, which a listener packet thread fills while
        /// WaitForPublishAcknowledgement on a publishing thread reads it and removes from it.
        /// </summary>
        private object pub_ack_lock = new object();
        private object birth_certificate_lock = new object();
        /// <summary>
        /// Held for the whole of Connect's attempt, including the initial subscriptions, so
        /// concurrent Connect calls run one after another and the second one sees the result of the
        /// first.
        /// </summary>
        private object mqtt_connection_lock = new object();

        /// <summary>
        /// Sleep between checks of ping_response in WaitForSignOfLife; with the default
        /// PingRequestTimeout of 10000 that is up to about 100 checks.
        /// </summary>
        private int PingResponseWaitInterval = 100;

        /// <summary>
        /// Maximum number of items or properties put into one payload by the chunking publish and
        /// birth-certificate loops; for example, 450 items go out as payloads of 200, 200 and 50.
        /// </summary>
        private short UDPPackageCutoff = 200;

        private static string LogPath { get; set; }

        #endregion

        #region Class public properties

        // Serializable
        #region Serializable

        #region Server properties

        public string ClientID { get; set; }
        /// <summary>
        /// Set from the GroupID option; DeleteMQTTItem uses it as the group argument when it builds
        /// a Sparkplug B topic.
        /// </summary>
        private string GroupID { get; set; }
        private string NodeID { get; set; }

        /// <summary>
        /// Built by InitializeNetworkStream before each connect attempt and set to null by
        /// Disconnect; WriteToNetworkStream treats null as a lost connection and switches State to
        /// Reconnecting.
        /// </summary>
        [field: NonSerialized]
        private MqttNetworkStream ServerNetworkStream { get; set; }

        /// <summary>
        /// Filled from the CertificatePath option, or from the Certificate option when the first is
        /// absent; passed to the TCP stream constructor together with TLS.
        /// </summary>
        private string CertificatePath { get; set; }
        /// <summary>
        /// Display name; the constructors fall back to ProgID when no Label option was given.
        /// </summary>
        private string Label { get; set; }
        private string IoTHubDeviceID { get; set; }

        /// <summary>
        /// Username and Password go into the CONNECT packet unchanged; both come from options or
        /// ReadXml and are written back by WriteXml.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Broker port used to open the stream; it is also quoted in the diagnostic texts that
        /// TranslateConnectMessage, PingTest and ConnectionTest_UDP build.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Maps a host id to an online flag. STATE messages update only ids already present, so the
        /// caller decides which hosts are tracked; while the dictionary is null, STATE messages are
        /// logged but not recorded.
        /// </summary>
        public Dictionary<string, bool> ScadaHostClients { get; set; }

        [field: NonSerialized]
        public SendJsonAsync JsonSend { get; set; }
        [field: NonSerialized]
        public SendJsonAsync JsonReceive { get; set; }

        #region MQTT Brokers

        /// <summary>
        /// Becomes true when the broker answers on $CMD/Expert/RespondConfiguration; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool BrokerIsExpert { get; set; } = false;

        #endregion

        #endregion

        #region MQTT properties

        #region Core properties

        #region Private

        /// <summary>
        /// Keep-alive field copied verbatim into CONNECT: two bytes, high byte first as MQTT
        /// encodes it, so the default is 30 seconds. Options replace it through TwoByte.Write, and
        /// WriteXml reads it back with TwoByte.Read.
        /// </summary>
        private byte[] KeepAlive { get; set; } = new byte[] { 0, 30 };

        private int RetryCount { get; set; } = 2;

        private int TimeoutSpan { get; set; } = 5000;

        private bool SparkplugBFormat { get; set; } = true;

        /// <summary>
        /// With ItemUseName false, DestinationName returns the browse path; with it true, the name
        /// is built from the optional computer and server parts plus the item's original name.
        /// </summary>
        private bool ItemUseName { get; set; } = true;

        /// <summary>
        /// These two flags add the machine name and the server ProgID, separated by dots, in front
        /// of the item name in DestinationName.
        /// </summary>
        private bool ItemUseComputerName { get; set; }
        private bool ItemUseServerName { get; set; }
        private bool IdleReconnect { get; set; }

        #endregion

        #region Public

        /// <summary>
        /// These three flags choose which levels of an item's directory path go into its topic in
        /// JsonDestinationTopic, AmazonDestinationTopic, SetSparkplugBTopicAndPublishName and
        /// GetServerTopic; TopicIncludeComputerName also adds the machine name to DefaultTopic in
        /// UpdateSettings.
        /// </summary>
        public bool TopicIncludeComputerName { get; set; } = true;
        public bool TopicIncludeServerName { get; set; } = true;
        public bool TopicIncludeBranches { get; set; } = true;

        /// <summary>
        /// When false, values the broker writes through DCMD metrics are parsed but not applied to
        /// items; stored in XML under the attribute name OverWritingEnabled.
        /// </summary>
        private bool EnableWriting { get; set; } = true;

        // To allow for browsing of items on startup before items are added, do not set a timeout for last contact
        public int LastContactTimeout { get; set; } = 10000;
        /// <summary>
        /// How long WaitForSignOfLife keeps waiting for a PINGRESP before PingTimer_Elapsed sets
        /// State to Reconnecting.
        /// </summary>
        private int PingRequestTimeout { get; set; } = 10000;
        private int IdleTimeout { get; set; } = 120000;
        private int MaxItemAge { get; set; } = 60;
        private int MaxBirthCertificateAge { get; set; } = 60;

        #endregion

        #endregion

        #region MQTT Packet variables

        #region Transaction variables

        /// <summary>
        /// When true, Connect returns at once without touching the stream, and PingTimer_Elapsed
        /// does nothing.
        /// </summary>
        public bool ConnectionTestMode { get; set; } = false;

        // PUBLISH
        public bool TLS { get; private set; } = false;
        private bool ArchivePublish { get; set; } = false;

        private byte BirthCertificateQoS { get; set; } = (byte)MqttQoSLevel.AtLeastOnceDelivery;
        /// <summary>
        /// Default QoS for data publishes. The option accepts the text 0, 1 or 2 and maps anything
        /// else to at-least-once, while ReadXml stores any byte value it can parse.
        /// </summary>
        private byte PublishQoS { get; set; } = (byte)MqttQoSLevel.AtLeastOnceDelivery;
        public bool PublishTransient { get; set; } = true;

        // PACKET IDENTIFIER
        public List<ushort> PacketIDCollection { get; set; } = new List<ushort>();


        // PUBACK - Publish Acknowledgement
        public ushort PUBACK_ID { get; set; } = 0;
        /// <summary>
        /// Ids of received PUBACKs. It is a set rather than one field so that concurrent QoS 1
        /// publishes each find their own id, and each waiter removes its id, so the set holds only
        /// acknowledgements nobody has claimed yet.
        /// </summary>
        public HashSet<ushort> PUBACK_IDS = new HashSet<ushort>();
        // PUBREC - Publish Received
        public ushort PUBREC_ID { get; set; } = 0;

        // PUBCOM - Publish Complete
        public ushort PUBCOM_ID { get; set; } = 0;

        // PUBREL - Publish Release
        public ushort PUBREL_ID { get; set; } = 0;

        // SUBACK - Subscribe Acknowledgement
        public ushort SUBACK_ID { get; set; } = 0;
        private byte SubscribeQoS { get; set; } = (byte)MqttQoSLevel.AtMostOnceDelivery;
        /// <summary>
        /// Milliseconds each QoS wait loop polls, every 100 ms, before giving up; a QoS 2 publish
        /// has two such waits in a row, so it can take up to about twice this long.
        /// </summary>
        public int PublishTimeOut { get; set; } = 10000;

        /// <summary>
        /// Total time SubscribeToTopic keeps resending a SUBSCRIBE until a matching SUBACK is seen.
        /// </summary>
        public int SubscribeTimeout { get; set; } = 5000;

        #endregion

        #region MQTT Fields

        /// <summary>
        /// Last connection outcome text. ConnectAcknowledgement sets it from the CONNACK code and
        /// catch blocks set it from exception messages; DoneConnect shows it or ConnectionTest
        /// translates it, and it is cleared afterwards.
        /// </summary>
        public string ConnectMessage { get; set; }

        #region Will definitions

        /// <summary>
        /// Base topic derived by UpdateSettings; used for the will topic and the NCMD/DCMD
        /// subscriptions, as the Azure topic, and by AmazonDestinationTopic in place of a per-item
        /// topic when set.
        /// </summary>
        public string DefaultTopic { get; set; }

        #endregion

        public ReadCommand ReadingCommand { get; set; } = ReadCommand.Cache;
        public bool PortPingSuccess { get; set; } = false;
        /// <summary>
        /// The b flags tell AzureIoT.GeneratePayload which fields of each item to include; name,
        /// quality, source timestamp and value default to true, the remaining flags to false.
        /// </summary>
        private bool bName { get; set; } = true;
        private bool bQuality { get; set; } = true;
        private bool bSourceTimestamp { get; set; } = true;
        private bool bValue { get; set; } = true;
        /// <summary>
        /// Last text received on TestTopic, decoded from a Sparkplug B payload or taken from the
        /// Value field of a JSON payload.
        /// </summary>
        public string PingMessage { get; set; }

        /// <summary>
        /// Milliseconds slept between chunked sends and JSON birth chunks, and before the
        /// health-check birth certificate and the server-information publishes on UDP.
        /// </summary>
        private int UdpPacketDelay { get; set; } = 10;

        /// <summary>
        /// TopicPrefix and TopicSuffix go around the levels built from an item's path; for
        /// Sparkplug B and MQTTJson, UpdateSettings replaces an empty prefix with a default.
        /// </summary>
        public string TopicPrefix { get; set; }
        public string TopicSuffix { get; set; }
        /// <summary>
        /// Routes LiveUpdate to LiveUpdateWithHistorical, which tracks message numbers and can
        /// fetch missed rows through historyrequest.
        /// </summary>
        public bool PublishHistorical { get; set; } = false;

        /// <summary>
        /// Topics whose SUBACK has arrived; cleared by Disconnect and whenever a listener thread
        /// exits.
        /// </summary>
        public HashSet<string> SubscribedTopics { get; set; } = new HashSet<string>();
        /// <summary>
        /// Packet id to topic for SUBSCRIBE packets still waiting for a SUBACK;
        /// SubscribeAcknowledge moves the topic into SubscribedTopics and removes the entry.
        /// </summary>
        public Dictionary<ushort, string> PendingAddedTopics { get; set; } = new Dictionary<ushort, string>();
        public Dictionary<ushort, string> PendingRemoveTopics { get; set; } = new Dictionary<ushort, string>();

        #endregion

        #region AWS IoT specific

        /// <summary>
        /// Field selection flags for Azure payloads, read from the matching bAlias, bDatatype and
        /// similar options or XML attributes; ReadXml and WriteXml handle them only for the Amazon
        /// and Azure service types.
        /// </summary>
        private bool bAlias { get; set; }
        private bool bDatatype { get; set; }
        private bool bDescription { get; set; }
        private bool bItemID { get; set; }
        private bool bPath { get; set; }
        private bool bServerTimestamp { get; set; }
        private bool bWriteable { get; set; }

        /// <summary>
        /// Property names for Amazon JSON payloads; PopulateJsonAttributes copies them as they are,
        /// nulls included, into JsonAttributes under fixed keys.
        /// </summary>
        private string AliasAttribute { get; set; } = null;
        private string DatatypeAttribute { get; set; } = null;
        private string DescriptionAttribute { get; set; } = null;
        private string ItemIDAttribute { get; set; } = null;
        private string NameAttribute { get; set; } = null;
        private string PathAttribute { get; set; } = null;
        private string QualityAttribute { get; set; } = null;
        private string ServerTimestampAttribute { get; set; } = null;
        private string SourceTimestampAttribute { get; set; } = null;
        private string ValueAttribute { get; set; } = null;
        private string WriteableAttribute { get; set; } = null;

        /// <summary>
        /// Fixed-key map handed to AmazonIoT encoding; PopulateJsonAttributes rebuilds it whenever
        /// settings are applied, and AmazonPublish fills it when it is still empty.
        /// </summary>
        private Dictionary<string, string> JsonAttributes { get; set; } = new Dictionary<string, string>();

        #endregion

        #endregion

        #endregion

        #endregion

        #region Management public properties

        /// <summary>
        /// Raw option text last given to UpdateSettings or the string constructor;
        /// RequestBrokerConfiguration sends it as its payload, falling back to Url when it is
        /// empty.
        /// </summary>
        public string OriginalStringOptions;
        /// <summary>
        /// Selects the wire format and behaviour throughout: topic building, will message, payload
        /// encoding, birth certificates and which incoming topics are handled.
        /// </summary>
        public MQTT_Library.MQTT.ServiceType ServiceType { get; set; } = MQTT_Library.MQTT.ServiceType.SparkplugB;

        /// <summary>
        /// Applied to the logger only when it is first initialized, so changing it later has no
        /// effect on an existing logger.
        /// </summary>
        public FilterChoices LogFilter { get; set; } = FilterChoices.Warning;
        /// <summary>
        /// Broker host from the URL option or the UrlWithoutPort attribute; used to open the
        /// stream, to name the stand-alone EComputer that Connect creates, and in diagnostic
        /// messages.
        /// </summary>
        private string UrlWithoutPort { get; set; }
        /// <summary>
        /// Switches connect, listening and publishing to UDP: no wait for CONNACK, no waits for QoS
        /// acknowledgements, chunked payloads and no pings.
        /// </summary>
        public bool IsUDP { get; set; } = false;
        public bool AddTunnelInfo { get; set; } = true;


        /// <summary>
        /// Dictionary last passed to UpdateSettings, kept as it was given.
        /// </summary>
        public Dictionary<string, string> OriginalOptionsDictionary { get; set; }
        #endregion

        /// <summary>
        /// Input items (anything that is not an MqttItem) grouped by their server, filled by
        /// AddInputItems.
        /// </summary>
        [NonSerialized] private Dictionary<EServer, List<EItem>> _InputInformation = new Dictionary<EServer, List<EItem>>();

        /// <summary>
        /// Maps the alias of this publisher's item to the input item registered under the same
        /// dictionary key, for cases where the two aliases differ.
        /// </summary>
        [NonSerialized] private Dictionary<string, EItem> m_inputitemlookup = new Dictionary<string, EItem>();
        /// <summary>
        /// ProgID to server for every server seen by AddInputItems; PublishServerInformation walks
        /// this map.
        /// </summary>
        [NonSerialized] private Dictionary<string, EServer> m_knowninputservers = new Dictionary<string, EServer>();
        /// <summary>
        /// Server to its properties topic (GetServerTopic plus _Properties); filled in the same
        /// loop as m_knowninputservers, so PublishServerInformation finds a topic for each known
        /// server.
        /// </summary>
        [NonSerialized] private Dictionary<EServer, string> m_server_topics = new Dictionary<EServer, string>();

        /// <summary>
        /// Namespace table per UA server, cached by PublishServerInformation after it connects a
        /// server that had none.
        /// </summary>
        [NonSerialized] private Dictionary<UAServer, NamespaceTable> m_namespaces = new Dictionary<UAServer, NamespaceTable>();

        /// <summary>
        /// Alias to last published value. Publishes and birth certificates refresh it, and
        /// CheckHealth reports ItemReachedMaxAge for an item whose current value still matches its
        /// entry.
        /// </summary>
        private Dictionary<string, object> _CheckHealthItems { get; set; } = new Dictionary<string, object>();

        #endregion
        #endregion

        #region Fail Over

        /// <summary>
        /// Number of attempts LiveUpdateWithHistorical makes before it clears its queues and sets
        /// State to Reconnecting.
        /// </summary>
        private int MaxPublishCount { get; set; } = 3;

        /// <summary>
        /// Holds at most two update queues, the one being published and the newest waiting one;
        /// LiveUpdateWithHistorical replaces the waiting one when another call arrives.
        /// </summary>
        private List<Queue<string>> CurrentUpdates { get; set; } = new List<Queue<string>>();
        /// <summary>
        /// Message number of the last row confirmed as published; -1 means unknown and makes
        /// LiveUpdateWithHistorical ask requestLastMessage. A $CMD/ConfirmBufferIndex publish also
        /// sets it.
        /// </summary>
        private long LastMessageNumber { get; set; } = -1;
        private int PayloadMetricLimit { get; set; } = 1000;

        /// <summary>
        /// Reset by Initialize and set once every alias in ItemValuesNotSet has received a value
        /// and the first birth certificate has been queued, so LiveUpdate sends that certificate
        /// only once.
        /// </summary>
        private bool BirthCertificatePublished { get; set; } = false;
        /// <summary>
        /// Initialize fills this with every item's alias; LiveUpdate removes each alias when its
        /// first value arrives, and an empty map triggers the first birth certificate.
        /// </summary>
        private Dictionary<string, bool> ItemValuesNotSet { get; set; } = new Dictionary<string, bool>();

        private List<int> MessageNumberList { get; set; } = new List<int>();
        /// <summary>
        /// AddInputItems adds each input item to this collection.
        /// </summary>
        [NonSerialized] private BirthCertificateCollection BirthCertificates = new BirthCertificateCollection(200);

        /// <summary>
        /// Containers of items that reached MaxAge, set by Repair with their current values. The
        /// next publishes send them again, mixed into UDP chunks or republished after TCP batches,
        /// and WriteToPublish drops entries for items it is publishing anyway.
        /// </summary>
        private List<ItemContainer> _QueuedMaxAgeItems = new List<ItemContainer>();

        /// <summary>
        /// history_lock serializes calls to historyrequest; update_lock guards changes to
        /// CurrentUpdates.
        /// </summary>
        private readonly object history_lock = new object();
        private readonly object update_lock = new object();

        #region Delegate declarations

        /// <summary>
        /// Callbacks supplied by SetRequestMethods. The history path invokes historyrequest and
        /// requestLastMessage without null checks, so SetRequestMethods must be called before
        /// LiveUpdate runs with PublishHistorical enabled.
        /// </summary>
        [NonSerialized] private dHistoryRequest historyrequest;
        [NonSerialized] private dRealtimeRequest realtimerequest;
        [NonSerialized] private dRealtimeUpdate realtimeupdate;
        [NonSerialized] private dRequestLastMessage requestLastMessage;

        #endregion

        #region Methods

        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage requestLastMessage, dRealtimeUpdate realtimeupdate)
        {
            this.historyrequest = historyrequest;
            this.realtimerequest = realtimerequest;
            this.realtimeupdate = realtimeupdate;
            this.requestLastMessage = requestLastMessage;
        }

        #endregion

        #endregion Fail Over

        public enum ReadCommand
        {
            Cache = 0,
            DeviceCache = 1,
            DeviceRead = 2,
        }

        #region Constructors

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one passes a null parent
        /// and pointer to the base class, and ReadXml then supplies the settings and items.
        /// </summary>
        public MqttServerPublisher() : base((Resource)null, (object)null)
        {
        }

        /// <summary>
        /// Applies the options before deriving names, so a Label option takes precedence over the
        /// ProgID fallback. pointer supplies ProgID, which also becomes Url and BrowsePath, and the
        /// directory path is the parent's path plus this server. Any exception, such as from a null
        /// parent or pointer, is logged and leaves a partly built object.
        /// </summary>
        public MqttServerPublisher(Resource parent, object pointer, string sOptions) : base(parent, pointer)
        {
            try
            {
                this.OriginalStringOptions = sOptions;
                UpdateSettings(sOptions);
                ProgID = pointer.ToString();
                AppID = Guid.Empty;
                Description = "MQTT";
                Url = BrowsePath = ProgID;

                Label = string.IsNullOrEmpty(Label) ? ProgID : Label;
                UserFriendlyName = Label;
                DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
                // Health checks run every 30000 ms; each one can queue max-age republishing and,
                // when connected, sends a full birth certificate (see CheckHealth).
                HealthChecker.SetCheckRate(30000);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Same as the string constructor, except that OriginalStringOptions is set only when the
        /// dictionary carries an OriginalStringOptions key.
        /// </summary>
        public MqttServerPublisher(Resource parent, object pointer, Dictionary<string, string> options) : base(parent, pointer)
        {
            try
            {
                UpdateSettings(options);
                ProgID = pointer.ToString();
                AppID = Guid.Empty;
                Description = "MQTT";
                Url = BrowsePath = ProgID;

                Label = string.IsNullOrEmpty(Label) ? ProgID : Label;
                UserFriendlyName = Label;
                DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
                HealthChecker.SetCheckRate(30000);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        #endregion Constructors

        #region EServer overrides

        public void CreateMQTTItem(string _TopicID, string _ID)
        {
        }

        /// <summary>
        /// Decides from an exception message whether the connection counts as lost. For the
        /// SparkplugB WCF message it rechecks the helper process and returns true only when no
        /// process named WcfClient.WcfClientName is running; for any other message it returns true
        /// unless the text mentions being unable to write to the transport connection.
        /// </summary>
        public override bool CheckForDisconnection(Exception e)
        {

            if (e.Message.Contains("WCF Exception: SparkplugB"))
            {
                WriteEventLog("OPC Expert SparkplugB Server communication problem found");
                WcfClient.CheckWcfClient();
                return Process.GetProcessesByName(WcfClient.WcfClientName).Count() == 0;
            }
            else
            {
                return !e.Message.Contains("Unable to write data to the transport connection");
            }
        }

        /// <summary>
        /// Returns the subscription with the same name and update rate if one exists, setting
        /// bExists, or creates a new one bound to the current network stream. bExists is only ever
        /// set to true here, so callers must pass false. Any exception gives null after
        /// CheckException.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            MqttSubscription subs = null;
            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");
            try
            {
                // A match needs both the name and the update rate to be equal.
                foreach (MqttSubscription subscription in Subscriptions.Values)
                {
                    if (subscription.Name == sName && subscription.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        subs = subscription;
                    }
                }
                if (!bExists)
                {
                    try
                    {
                        subs = new MqttSubscription(this, sName, iUpdateRate);
                        subs.Enabled = active;
                        subs.UpdateRate = iUpdateRate;
                        subs.Name = sName;
                        subs.NetworkStream = ServerNetworkStream;
                    }
                    catch (Exception exx)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + exx.ToString());
                    }
                    // Copies the rate back to the caller through the ref parameter; if
                    // construction threw, subs is null here and the outer catch turns that into a
                    // null return.
                    iUpdateRate = subs.UpdateRate;
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
                return null;
            }
            if (!bExists)
            {
                // New subscriptions are registered under their name; TryAdd leaves an existing
                // entry with that name in place.
                Subscriptions.TryAdd(subs.Name, subs);
                
            }
            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
            return subs;
        }

        /// <summary>
        /// Removes by name only, so whatever subscription is registered under that name is dropped.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            if (Subscriptions.ContainsKey(Subscription.Name))
            {
                Subscriptions.TryRemove(Subscription.Name, out _);
            }
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            return new List<ItemContainer>();
        }

        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            return null;
        }

        /// <summary>
        /// Subscribes inactive items at a rate no faster than MaxUpdateRate, reusing one
        /// subscription per rate, then sets each item's state from the server's mode and queues one
        /// summary message. The caller's rItems list is changed: items already Active are removed
        /// from it.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // A rate below MaxUpdateRate is too fast and throws instead of returning false.
            if (iUpdateRate < MaxUpdateRate) throw new ExpertException(ServerErrorCode.UpdateRateTooFast);
            List<EItem> noSubscribeItems = new List<EItem>();
            ISubscription subscription;
            bool bExists = false;
            List<EItem> items;
            bool bIsTrending;
            string subscriptionclassname;

            // Active items are collected and then removed from rItems, so only inactive items
            // continue; if every item was active the method returns false.
            foreach (EItem item in rItems)
                if (item.Active)
                    noSubscribeItems.Add(item);

            foreach (EItem item in noSubscribeItems)
                rItems.Remove(item);

            if (rItems.Count == 0)
                return false;

            items = new List<EItem>();
            bIsTrending = false;
            foreach (EItem item in rItems)
            {
                items.Add(item);
            }

            // An item already attached to a subscription forces that subscription's rate onto the
            // whole batch.
            if (items[0].Subscription != null)
                iUpdateRate = items[0].Subscription.UpdateRate;
            foreach (EItem item in rItems)
                item.Properties.UpdateRate = iUpdateRate;

            // The subscription name is the rate as text, so 1000 ms gives the name 1000 and items
            // with equal rates share one subscription.
            subscriptionclassname = iUpdateRate.ToString();
            if (bIsTrending)
                subscriptionclassname = subscriptionclassname + "Trending" + Subscriptions.Count().ToString();
                
            // Creates or finds the subscription; bExists tells which happened.
            subscription = AddSubscription(subscriptionclassname, true, ref iUpdateRate, ref bExists);
            if (subscription == null)
                return false;
            SubscribeRate = iUpdateRate;

            // The DataChanged handler is attached only to new subscriptions, so a reused one is
            // not wired twice.
            if (!bExists)
                AddDataChangedEvent(subscription);

            subscription.AddItems(items);
            subscription.EnableItems(items, true);
            if (items.Count == 0)
                return false;
            // Item state mirrors the server: Asynchronous when the server is, Synchronous
            // otherwise.
            foreach (EItem item in items)
            {
                if (State == EServer.ServerState.Asynchronous)
                    item.State = EItem.ItemState.Asynchronous;
                else
                    item.State = EItem.ItemState.Synchronous;
                item.Properties.UpdateRate = iUpdateRate;
            }
            // Except keeps ActiveItems free of duplicates; if enumeration throws
            // InvalidOperationException because the list changed meanwhile, the addition is tried
            // once more.
            try
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // One message for the batch: the text depends on whether one or many items were
            // subscribed and on the server state, and EnqueueIfUnique avoids queuing an identical
            // message twice.
            ResourceInfo msg = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            msg.Source = GetType().Name;
            if (items.Count() == 1)
            {
                msg.ComputerName = items[0].Server.Computer.UserFriendlyName;
                msg.DestinationComputerName = null;
                if (State == EServer.ServerState.Asynchronous)
                {
                    msg.MessageLevel = Resources.ResourceInfo.Level.Information;
                    msg.ErrorCode = 0x87000000;
                    msg.Description = "Subscribed to \"" + items[0].UserFriendlyName + "\"" + " from " + items[0].Server.UserFriendlyName +
                        " on " + items[0].Server.Computer.UserFriendlyName +
                        ", and receiving updates (asynchronous callbacks) as fast as once every " +
                        iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == EServer.ServerState.Synchronous)
                {
                    msg.ErrorCode = 2264924164;
                    msg.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    msg.Description = "OPC Expert tried to subscribe to item " + "\"" + items[0].UserFriendlyName + "\"" + " from " + "\"" +
                        items[0].Server.UserFriendlyName + "\"" +
                        " but failed to receive callbacks." + Environment.NewLine +
                        " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                msg.Date = DateTime.Now;
            }
            else
            {
                msg.ComputerName = items[0].Server.Computer.UserFriendlyName;
                msg.DestinationComputerName = null;
                if (State == EServer.ServerState.Asynchronous)
                {
                    msg.MessageLevel = Resources.ResourceInfo.Level.Information;
                    msg.ErrorCode = 0x87000000;
                    msg.Description = "Subscribed " + items.Count().ToString() + " items from " + items[0].Server.UserFriendlyName +
                        " on " + items[0].Server.Computer.UserFriendlyName +
                        ", and receiving updates (asynchronous callbacks) as fast as once every " +
                        iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    msg.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    msg.Description = "OPC Expert tried to subscribe " + items.Count().ToString() + " items from " +
                        "\"" + items[0].Server.UserFriendlyName + "\"" + " but failed to receive callbacks." +
                        Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                msg.Date = DateTime.Now;
            }
            if (msg.Description != "")
            {
                this.ResourceInfo.EnqueueIfUnique(msg);
            }
            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }

        /// <summary>
        /// Stops and discards both timers so StartMonitoring creates fresh ones, and stops the
        /// health checker; errors are logged and true is returned in every case.
        /// </summary>
        public override bool StopMonitoring()
        {
            try
            {
                if (PingTimer != null)
                {
                    PingTimer.Enabled = false;
                    PingTimer.Stop();
                    PingTimer = null;
                }
                if (BirthTimer != null)
                {
                    BirthTimer.Enabled = false;
                    BirthTimer.Stop();
                    BirthTimer = null;
                }
                if (HealthChecker != null) HealthChecker.Stop();
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return true;
        }

        public void ConnectionTestDisconnect()
        {
            try
            {
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Sends farewell messages while the link is still up, then a DISCONNECT packet, closes the
        /// stream and resets subscription state. Afterwards, connected or not, it marks the server
        /// Disconnected, stops the timers and ends the listener thread.
        /// </summary>
        public override void Disconnect()
        {
            WriteLog(true, "Disconnecting from \"{0}\"", Url);
            try
            {
                // Death certificates and DISCONNECT are attempted only when Connected, because
                // they need a writable stream.
                if (Connected)
                {
                    if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                    {
                        // Sparkplug B sends one DDEATH per topic group of this server's MqttItems.
                        PublishDDeathCertificates(Items.Values.Where(i => i is MqttItem).Cast<MqttItem>());
                    }
                    else if (ServiceType == MQTT_Library.MQTT.ServiceType.MQTTJson)
                    {
                        // MQTTJson sends a plain-text death message on the death form of
                        // DefaultTopic at QoS 0 and not retained, so Publish waits for no
                        // acknowledgement.
                        string topic = MqttJson.ConvertToDeathCommandTypeTopic(DefaultTopic);
                        string death_message = "Broker issued a death certificate for publisher Topic " +
                            Environment.MachineName + " because publisher sent disconnection request to broker";

                        if (Publish(topic, death_message, false, (byte)MqttQoSLevel.AtMostOnceDelivery, false))
                        {
                            WriteLog("Death certificate published to topic \"" + topic + "\"");
                        }
                    }

                    try
                    {
                        // Writes the DISCONNECT packet through the locked writer, then closes and
                        // drops the stream; an exception here is only printed and does not stop
                        // the cleanup below.
                        WriteToNetworkStream((byte[])default(MQTT_Library.MQTT.DisconnectPacket));
                        ServerNetworkStream.Close();
                        ServerNetworkStream = null;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    // Clears confirmed topics and subscriptions so the next connect starts without
                    // them.
                    SubscribedTopics.Clear();
                    Subscriptions.Clear();

                    // The stream is still non-null here only when the inner block threw before
                    // setting it to null.
                    if (ServerNetworkStream != null)
                        ServerNetworkStream.Close();
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred disconnecting from network stream: " + e.Message);
                WriteLog(e);
            }
            finally
            {

            }

            // Runs even when Connected was false or the cleanup threw, so the server ends in
            // Disconnected state with its timers stopped.
            Connected = false;
            State = ServerState.Disconnected;
            StopMonitoring();
            // Aborts the listener thread if it is still running and drops the reference, so
            // InitializeListenerThread creates a new one next time.
            if (ListeningThread != null && ListeningThread.IsAlive)
            {
                ListeningThread.Abort();
            }
            ListeningThread = null;
        }

        /// <summary>
        /// Starts the ping and birth timers and sets the health check rate
        /// </summary>
        /// <returns>true</returns>
        public override bool StartMonitoring()
        {
            try
            {
                // Both transports start the ping and birth timers; only TCP also starts
                // last_write_time, the idle clock that PingTimer_Elapsed reads.
                if (IsUDP)
                {
                    InitializeTimers();
                }
                else
                {
                    InitializeTimers();
                    // Created on the first start if no write has created it yet.
                    last_write_time = last_write_time ?? new Stopwatch();
                    last_write_time.Start();
                }

                HealthChecker.SetCheckRate(30000);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return true;
        }

        /// <summary>
        /// Connects first if needed. For this server it returns its branches and items; for any
        /// other level, or when listing here throws, it defers to that level's own Browse.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> resources = new List<Resource>();
            if (!Connected)
            {
                Connect();
            }
            try
            {
                if (rLevel == this)
                {
                    resources.AddRange(Branches.Values.Cast<Resource>());
                    resources.AddRange(Items.Values.Cast<Resource>());
                    return resources;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return rLevel.Browse();
        }

        /// <summary>
        /// Finishes a TCP connect. On success it sets Asynchronous, logs, and starts the follow-ups
        /// for the service type; on failure it sets Reconnecting and shows ConnectMessage.
        /// ConnectMessage is cleared in both cases.
        /// </summary>
        private void DoneConnect()
        {
            if (Connected)
            {
                State = EServer.ServerState.Asynchronous;
                WriteEventLog("Successfully connected to \"{0}\" at port {1}", UrlWithoutPort, Port.ToString());

                // The configuration request is a publish to a $CMD topic that AmazonWebServices
                // and AzureIoTHub skip; it runs on the thread pool, so a slow acknowledgement does
                // not hold up the caller.
                if (ServiceType != MQTT_Library.MQTT.ServiceType.AmazonWebServices &&
                    ServiceType != MQTT_Library.MQTT.ServiceType.AzureIoTHub)
                {
                    Task.Run(() =>
                    {
                        RequestBrokerConfiguration();
                    });
                }
                // Sparkplug B subscribes to every STATE topic (STATE/#) plus the DCMD and NCMD
                // trees under DefaultTopic, on a pool thread, because each SubscribeToTopic blocks
                // until its SUBACK arrives or SubscribeTimeout passes.
                if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                {
                    Task.Run(() =>
                    {
                        SubscribeToTopic(string.Format("{0}/#", "STATE"));
                        SubscribeToTopic(string.Format("{0}/DCMD/#", DefaultTopic));
                        SubscribeToTopic(string.Format("{0}/NCMD/#", DefaultTopic));
                    });
                }
                else if (ServiceType == MQTT_Library.MQTT.ServiceType.MQTTJson)
                {
                    // MQTTJson subscribes to this machine's rebirth topic synchronously, so
                    // DoneConnect may block for up to SubscribeTimeout.
                    SubscribeToTopic(MqttJson.RebirthTopic(string.Format("{0}/{1}", MqttJson.Namespace, Environment.MachineName)));
                }
            }
            else
            {
                // A failed connect leaves State as Reconnecting, and the exception or CONNACK text
                // is shown as an event.
                State = ServerState.Reconnecting;
                if (!string.IsNullOrEmpty(ConnectMessage))
                {
                    WriteEventLog(ConnectMessage);
                }
            }
            ConnectMessage = null;
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        protected override void ServerShutdown(string sreason)
        {
        }

        /// <summary>
        /// SubscriptionDataChanged is attached here and detached in RemoveDataChangedEvent; both
        /// build a new delegate, and removal still works because delegates compare by target and
        /// method.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += new DataChange(SubscriptionDataChanged);
        }

        internal override void ReSubscribeItems()
        {
        }

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
        }

        /// <summary>
        /// Writes from the subscription layer go straight to WriteToPublish, which returns the same
        /// containers.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemToWrite)
        {
            return WriteToPublish(itemToWrite);
        }

        /// <summary>
        /// Publishes each item's buffered values: all but the last are sent as one kind of
        /// container, and the last is compared with the current value of the item's input item.
        /// Each item's Tag must be an EVirtualItem whose first input is an EItem, and
        /// BufferedValues must hold at least one ItemVQT; otherwise the exception is logged and
        /// false is returned.
        /// </summary>
        public bool WriteItemsBuffered(List<EItem> Items)
        {
            bool result;
            try
            {
                if (Connected)
                {
                    List<ItemContainer> items = new List<ItemContainer>();

                    // buffer_lock covers only building the list; the publish itself happens after
                    // the lock is released.
                    lock (buffer_lock)
                    {
                        foreach (EItem i in Items)
                        {
                            IEnumerable<ItemVQT> buffered = i.BufferedValues.Cast<ItemVQT>();
                            // Example: buffered values v1, v2 and v3 give containers for v1 and v2
                            // with the flags (true, false); v3 is handled below.
                            foreach (ItemVQT vqt in buffered.Take(buffered.Count() - 1).ToList())
                            {
                                items.Add(new MqttItemContainer(i, vqt.Value, vqt.StatusCode, vqt.SourceTimeStamp, true, false));
                            }
                            EItem inputItem = ((i.Tag as EVirtualItem).InputItems[0] as EItem);

                            var currentValue = buffered.ToList()[buffered.Count() - 1];
                            // True when the last buffered value has the same source timestamp as
                            // the input item's current value.
                            var newerValueOnCache = currentValue.SourceTimeStamp.CompareTo(inputItem.Properties.SourceTimestamp) == 0;
                            if (!newerValueOnCache)
                            {
                                // Timestamps differ: the input item's current value goes out with
                                // the flags (false, true), followed by the last buffered value
                                // with (true, false).
                                items.Add(new MqttItemContainer(i,
                                                                inputItem.Properties.Value,
                                                                inputItem.Properties.GetQuality(),
                                                                inputItem.Properties.SourceTimestamp,
                                                                false,
                                                                true));

                                items.Add(new MqttItemContainer(i,
                                                                currentValue.Value,
                                                                currentValue.StatusCode,
                                                                currentValue.SourceTimeStamp,
                                                                true,
                                                                false));
                            }
                            else
                            {
                                // Timestamps match: the last buffered value is sent once with the
                                // flags (false, false).
                                items.Add(new MqttItemContainer(i,
                                                                currentValue.Value,
                                                                currentValue.StatusCode,
                                                                currentValue.SourceTimeStamp,
                                                                false,
                                                                false));
                            }
                        }
                    }
                    // Publishes the collected containers; then, on TCP only, the items Repair
                    // queued for max age are republished and the queue emptied. On UDP,
                    // SparkplugBPublish mixes them into its chunks instead.
                    WriteToPublish(items);

                    if (_QueuedMaxAgeItems.Count() > 0 && !IsUDP)
                    {
                        WriteToPublish(_QueuedMaxAgeItems);
                        _QueuedMaxAgeItems.Clear();
                    }

                    result = true;
                }
                else
                {
                    // Not connected: every item gets ResultID 1 and the server is set to
                    // Reconnecting.
                    Items.ForEach(i => i.Properties.ResultID = 1);
                    State = ServerState.Reconnecting;
                    result = false;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Central data path for container lists. Right after a connect the batch becomes the birth
        /// certificate; otherwise it is published one topic group at a time. Each container's Item
        /// must be an MqttItem, because the grouping reads its Topic.
        /// </summary>
        private List<ItemContainer> WriteToPublish(List<ItemContainer> items)
        {
            List<EItem> publishedItems = new List<EItem>();
            // The first write after a connect sends a birth certificate carrying these values
            // instead of a data publish; _after_connected is cleared first, so only one call takes
            // this path.
            if (_after_connected)
            {
                _after_connected = false;
                SendBirthCertificate(items);
            }
            else
            {
                // Queued max-age entries for items present in this batch are dropped, since the
                // batch already carries their current value. Example: a queue of A and B with a
                // batch of A and C leaves only B queued.
                if (_QueuedMaxAgeItems.Count() > 0)
                    _QueuedMaxAgeItems.RemoveAll(x => items.Any(y => y.Item.GetItemIdentifier() == x.Item.GetItemIdentifier()));

                try
                {
                    // One publish per distinct Topic; a group whose topic is null reports success
                    // without sending anything (see PublishEItems).
                    foreach (var group in items.GroupBy(i => (i.Item as MqttItem).Topic))
                    {
                        // Connected is checked per group, so a connection lost midway fails the
                        // remaining groups without trying them.
                        if (Connected && PublishEItems(group))
                        {
                            foreach (var item in group)
                            {
                                item.Item.Properties.ResultID = 0;
                                item.Item.State = EItem.ItemState.Asynchronous;

                                // Records the published value for CheckHealth's max-age
                                // comparison.
                                _CheckHealthItems[item.Item.Alias] = item.Value;
                            }
                            // Copies the published values into the items and passes them to
                            // SubscriptionDataChanged, so the listing shows what was sent.
                            DestinationItemUpdate(group.ToList());
                            State = ServerState.Asynchronous;
                        }
                        else
                        {
                            // A failed group marks its items Fail and puts the server into
                            // Reconnecting; later groups in the same batch are still processed.
                            foreach (var item in group)
                            {
                                item.Item.Properties.ResultID = 0;
                                item.Item.State = EItem.ItemState.Fail;
                            }
                            State = ServerState.Reconnecting;
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e);
                }
            }

            return items;
        }

        /// <summary>
        /// Translates a UAItem to a MqttItemContainer (primarily used for sending birth certificates)
        /// </summary>
        /// <param name="item">The UAItem to translate</param>
        /// <returns>An Mqtt atomic item for publishing</returns>
        private MqttItemContainer UAItemToContainer(UAItem item)
        {
            return new MqttItemContainer(item, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp, false, false);
        }

        public void AddToItemQueue(List<UAItem> items)
        {
            List<ItemContainer> containers = new List<ItemContainer>();
            foreach (var item in items)
            {
                containers.Add(UAItemToContainer(item));
            }
            AddToItemQueue(containers);
        }

        public void AddToItemQueue(List<ItemContainer> items)
        {
            try
            {
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Applies containers to their items in order of descending source timestamp, then passes
        /// the items to SubscriptionDataChanged once, each item listed only once.
        /// </summary>
        public void DestinationItemUpdate(List<ItemContainer> itemToWrite)
        {
            try
            {
                List<EItem> items = new List<EItem>();
                foreach (ItemContainer container in itemToWrite.OrderByDescending(i => i.SourceTimeStamp))
                {
                    EItem item = container.Item;
                    item.Properties.Value = container.Value;
                    item.Properties.SourceTimestamp = container.SourceTimeStamp;
                    item.Properties.SetQuality(container.StatusCode);
                    items.Add(item);
                }
                // Nothing is passed on for an empty input.
                if (items.Any())
                {
                    SubscriptionDataChanged(this, items.Distinct().ToList());
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        private void UpdateLastPublishTimestamp(IEnumerable<EItem> items)
        {
            try
            {
                foreach (var item in items)
                {
                    var mqtt = item as MqttItem;
                    if (mqtt != null)
                    {
                        mqtt.SetLastUpdate();
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        private void UpdateVQTDictionary(List<ItemContainer> itemToWrite)
        {
        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            return false;
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return true;
        }

        /// <summary>
        /// Flags items with MaxAge enabled whose current value text equals the value last
        /// published, repairs them through Repair when autoRepair is set, and, when connected,
        /// republishes a birth certificate for every item. Returns a single NoFaults entry when
        /// nothing was found.
        /// </summary>
        public override List<HealthFault> CheckHealth(bool autoRepair = true)
        {
            List<HealthFault> results = new List<HealthFault>();

            foreach (var item in Items.ToList())
            {
                // An item not yet in the map has its current value recorded and is not judged this
                // time.
                if (!_CheckHealthItems.ContainsKey(item.Key))
                    _CheckHealthItems.Add(item.Key, item.Value.Properties.Value);
                else if (item.Value.MaxAge.Set && _CheckHealthItems[item.Key].ToString() == item.Value.Properties.Value.ToString() && item.Value.Properties.SourceSystemTimestamp != DateTime.Now)
                {
                    results.Add(new HealthFault()
                    {
                        FaultType = HealthFault.Fault.ItemReachedMaxAge,
                        Identifier = item.Value.GetItemIdentifier()
                    });
                }
            }

            // Repair recognizes this single NoFaults entry and returns without doing anything.
            if (results.Count == 0)
            {
                results.Add(new HealthFault() { Identifier = ProgID, FaultType = HealthFault.Fault.NoFaults });
            }


            if (autoRepair)
            {
                try
                {
                    Repair(results);
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("HealthChecker was unable to repair faults with " + UserFriendlyName + "\r\n Cause: " + e.Message);
                }
            }

            // Each health check ends with a full birth certificate when connected, preceded on UDP
            // by a short pause.
            if (Connected)
            {
                if (IsUDP)
                {
                    Thread.Sleep(UdpPacketDelay);
                }

                PublishBirthCertificate(Items.Values.ToList());

            }

            return results;
        }

        /// <summary>
        /// Builds the max-age republish queue. Only the first result's fault type is checked, and
        /// nothing happens while an earlier queue is still waiting to be sent, so a pending queue
        /// is not replaced.
        /// </summary>
        public override void Repair(List<HealthFault> healthresults)
        {
            if (healthresults.Count == 0 || (healthresults.Count == 1 &&
                healthresults.FirstOrDefault().FaultType == HealthFault.Fault.NoFaults))
            {
                return;
            }
            else if (healthresults.FirstOrDefault().FaultType == HealthFault.Fault.ItemReachedMaxAge)
            {
                List<EItem> removeItems = new List<EItem>();
                Dictionary<string, EItem> tempReferenceItems;
                lock (Items)
                {
                    tempReferenceItems = Items;
                }

                if (_QueuedMaxAgeItems.Count > 0)
                    return;

                // Collects every item whose identifier matches a max-age fault; an identifier that
                // matches no item adds nothing.
                foreach (var result in healthresults.Where(x => x.FaultType == HealthFault.Fault.ItemReachedMaxAge))
                {
                    removeItems.AddRange(tempReferenceItems.Values.Where(x => x.GetItemIdentifier() == result.Identifier));
                }

                if (removeItems.Count() == 0)
                    return;

                // The queue is replaced, not appended to, with each item's current value, status
                // code and source timestamp.
                lock (_QueuedMaxAgeItems)
                {
                    _QueuedMaxAgeItems = removeItems.Select(x => new ItemContainer(x, x.Properties.Value,
                        x.Properties.StatusCode.Code, x.Properties.SourceTimestamp)).ToList();
                }
            }
        }

        /// <summary>
        /// Copies the eleven configured attribute names into JsonAttributes under fixed keys, nulls
        /// included, overwriting earlier entries.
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
        /// Deletes an item from an MQTT topic and publishes the delete to the MQTT broker
        /// </summary>
        /// <param name="Device_ID">The topic name</param>
        /// <param name="Item_ID">The item name</param>
        public void DeleteMQTTItem(string Device_ID, string Item_ID)
        {
            // Deletes the tag from the dictionary
            if (Branches.ContainsKey(Device_ID) && Branches[Device_ID].Items.Remove(Item_ID))
            {
                // Only a successful removal publishes a death certificate; the topic is built with
                // "+" as the second argument, and PublishDeathCertificate picks NDEATH or DDEATH
                // from the number of levels in it.
                PublishDeathCertificate(SparkplugB.WriteSparkplugBTopic(GroupID, "+", NodeID, Device_ID));
            }
        }

        /// <summary>
        /// Deletes a topic from the MQTT broker
        /// </summary>
        /// <param name="Device_ID"></param>
        public void DeleteMQTTTopic(string Device_ID)
        {
            if (Branches.Remove(Device_ID))
            {
            }
        }

        #endregion

        #region "Connectivity Functions"

        /// <summary>
        /// Opens the broker connection. Returns early in test mode or when already connected and
        /// Asynchronous; otherwise it stops any old listener, then either hands over to Connect_UDP
        /// or, over TCP, opens the stream, sends CONNECT, waits for CONNACK and on success starts
        /// the listener, timers and command subscriptions. DoneConnect reports the outcome.
        /// </summary>
        public override void Connect()
        {
            try
            {
                // Test mode returns before DoneConnect, so State is left as it was.
                if (ConnectionTestMode)
                {
                    return;
                }
                // Establishes a server with a proxy parent and root docking
                if (Computer == null)
                {
                    // Without a computer, the server gets a stand-alone EComputer named after the
                    // broker host, and that computer becomes Parent when none is set.
                    Computer = new EComputer((Resource)null, UrlWithoutPort);
                }
                if (Parent == null)
                {
                    Parent = Computer;
                }

                lock (mqtt_connection_lock)
                {
                    // A repeated call on a live connection is logged and ignored; this return also
                    // skips DoneConnect.
                    if (Connected && State == ServerState.Asynchronous)
                    {
                        WriteLog(true, "Connection initiation repeated: Connected: {0} State: {1} BaseState: {2}", Connected, State, BState);
                        return;
                    }
                    _after_connected = false;
                    // A previous listener that is still running is aborted, so two listeners do
                    // not read at once.
                    if (ListeningThread != null && ListeningThread.IsAlive)
                    {
                        ListeningThread.Abort();
                        ListeningThread = null;
                    }
                    // UDP has its own connect and completion path and returns here, so the TCP
                    // DoneConnect below is not reached.
                    if (IsUDP)
                    {
                        Connect_UDP();
                        return;
                    }

                    WriteLog(true, "Connection initiated: Establishing connection with \"{0}\". Connected: {1} State: {2} BaseState: {3}", Url, Connected, State, BState);
                    // A fresh stream is opened for every attempt; a State of Fail skips the
                    // CONNECT.
                    InitializeNetworkStream();
                    if (State != ServerState.Fail && MqttConnect())
                    {
                        Connected = true;
                        // This must be set to true, to prevent items from getting a high quality before MQTT is connected
                        _after_connected = true;
                        State = ServerState.Asynchronous;
                        // Writes may block for up to 30 seconds; reads get no timeout because the
                        // listener thread waits in Read between broker packets, and a timeout
                        // would end that loop.
                        ServerNetworkStream.WriteTimeout = 30000;
                        ServerNetworkStream.ReadTimeOut = Timeout.Infinite;
                        // The listener must be running before the subscriptions below, because
                        // SubscribeToTopic waits for a SUBACK that only the listener records.
                        InitializeListenerThread();
                        StartMonitoring();
                        // Azure subscribes to its cloud-to-device topic for ClientID and to
                        // DefaultTopic.
                        if (ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTHub ||
                            ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTGateway)
                        {
                            SubscribeToTopic(AzureIoT.CloudToDeviceTopic(ClientID));
                            SubscribeToTopic(DefaultTopic);
                        }
                        else if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                        {
                            // Sparkplug B listens for node and device commands under DefaultTopic;
                            // each subscription blocks while mqtt_connection_lock is still held.
                            SubscribeToTopic(DefaultTopic + "/NCMD/#");
                            SubscribeToTopic(DefaultTopic + "/DCMD/#");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
                ConnectMessage = e.Message;
            }
            // Reached after a TCP attempt or an exception; reports success or failure and clears
            // ConnectMessage.
            DoneConnect();

            return;
        }

        /// <summary>
        /// Chooses the client id, the will and the clean-session setting for CONNECT by
        /// ServiceType, and returns whether the broker accepted the connection.
        /// </summary>
        private bool MqttConnect()
        {
            switch (ServiceType)
            {
                case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                    Guid guid;
                    // Azure IoT Hub and Gateway use ClientID, or a new GUID when it is empty, with
                    // no will and no clean session.
                    string az_client_id = !string.IsNullOrEmpty(ClientID) ? ClientID : (guid = Guid.NewGuid()).ToString();
                    return MqttConnect(az_client_id, Username, Password);
                case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                    Guid guid2;
                    string client_id = !string.IsNullOrEmpty(ClientID) ? ClientID : (guid2 = Guid.NewGuid()).ToString();
                    return MqttConnect(client_id, Username, Password);
                // Amazon gets a fresh GUID client id on every connect, a clean session and no
                // will.
                case MQTT_Library.MQTT.ServiceType.AmazonWebServices:
                    Guid guid3;
                    return MqttConnect((guid3 = Guid.NewGuid()).ToString(), Username, Password, false, 0, false, true);
                // Every other service type sets a QoS 0, non-retained will and a clean session.
                default:
                    // Without a ClientID the id is the machine name plus the time as HHmmssfff, so
                    // each connect uses a fresh id, never the one a subscriber of this process took (HHmmss).
                    string id = string.IsNullOrEmpty(ClientID) ? $"{Environment.MachineName}-{DateTime.Now.ToString("HHmmssfff")}" : ClientID;
                    return MqttConnect(id, Username, Password, false, (byte)MqttQoSLevel.AtMostOnceDelivery, true, true);
            }
        }

        /// <summary>
        /// Short form: no will and no clean session; exceptions are logged and give false.
        /// </summary>
        private bool MqttConnect(string client_id, string username, string password)
        {
            try
            {
                return MqttConnect(client_id, username, password, false, (byte)MqttQoSLevel.AtMostOnceDelivery, false, false);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Builds and sends CONNECT, then on TCP reads the 4-byte CONNACK and judges it. The will
        /// topic and payload are filled only when will_flag is set; a service type not listed
        /// leaves the topic empty and the payload null. Exceptions are logged, stored in
        /// ConnectMessage and give false.
        /// </summary>
        private bool MqttConnect(string client_id, string username, string password, bool will_retain, byte will_quality, bool will_flag, bool clean_session)
        {
            try
            {
                byte[] keepAlive = KeepAlive;

                string willTopic = "";
                byte[] payload = null;
                if (will_flag)
                {
                    switch (ServiceType)
                    {
                        case MQTT_Library.MQTT.ServiceType.SparkplugB:
                            willTopic = SparkplugB.TrimToNodeDeathTopic(DefaultTopic);
                            break;
                        case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                        case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                            willTopic = DefaultTopic;
                            break;
                        case MQTT_Library.MQTT.ServiceType.MQTTJson:
                            // An empty DefaultTopic gives an empty will topic.
                            if (string.IsNullOrEmpty(DefaultTopic))
                            {
                                willTopic = "";
                            }
                            else
                            {
                                // Example of the JSON will topic: "a/b" and "a/b/c" give "a/b/NDEATH",
                                // and "a/b/c/d" gives "a/b/NDEATH/d".
                                string[] split = DefaultTopic.Split('/');
                                // A single-level DefaultTopic matches neither branch, so the will
                                // topic stays empty.
                                if (split.Count() == 2 || split.Count() == 3)
                                {
                                    willTopic = string.Format("{0}/{1}/{2}", split[0], split[1], "NDEATH");
                                }
                                else if (split.Count() > 3)
                                {
                                    willTopic = string.Format("{0}/{1}/{2}/{3}", split[0], split[1], "NDEATH", split[3]);
                                }
                            }
                            break;
                        // The OPCExpert service type uses the fixed will topic STATE.
                        case MQTT_Library.MQTT.ServiceType.OPCExpert:
                            willTopic = "STATE";
                            break;
                    }
                }
                // The payload is chosen per service: a Sparkplug B NDEATH payload, an Azure will
                // message for the topic, or plain text for the JSON types.
                if (will_flag)
                {
                    switch (ServiceType)
                    {
                        case MQTT_Library.MQTT.ServiceType.SparkplugB:
                            payload = SparkplugB.InProcEncodeNDeathPayload().ToByteArray();
                            break;
                        case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                        case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                            payload = AzureIoT.GenerateWillMessage(willTopic);
                            break;
                        case MQTT_Library.MQTT.ServiceType.MQTTJson:
                        case MQTT_Library.MQTT.ServiceType.OPCExpert:
                        payload = ASCIIEncoding.UTF8.GetBytes("Broker issued a death certificate for publisher Topic \"" +
                                Environment.MachineName + "\" because publisher did not send any communication (requests or data updates)");
                            break;
                    }
                }
                MQTT_Library.MQTT.ConnectPacket mqtt_packet = new MQTT_Library.MQTT.ConnectPacket(username, password, client_id, keepAlive, will_retain, will_quality, will_flag, clean_session, willTopic, payload);
                // Written directly to the stream rather than through WriteToNetworkStream, so it
                // neither takes network_lock nor restarts last_write_time.
                ServerNetworkStream.Write(mqtt_packet.AsBytes());
                // reset timeout for next packets

                ServerNetworkStream.ReadTimeOut = 25000;

                // UDP bypasses the connection acknowledge
                if (IsUDP)
                {
                    return true;
                }

                // Need absolute no issues receiving 4 byte connection packet
                byte[] connection_buffer = new byte[4];
                // Reads until four bytes have arrived or the stream reports end of data; after an
                // early end the unread bytes stay 0, and ConnectAcknowledgement rejects a buffer
                // whose first byte is not 0x20.
                int totalBytesRead = 0;
                do
                {
                    int bytesread = ServerNetworkStream.Read(connection_buffer, totalBytesRead, connection_buffer.Length - totalBytesRead);
                    if (bytesread == 0)
                    {
                        break;
                    }
                    totalBytesRead = totalBytesRead + bytesread;
                } while (totalBytesRead < 4);
                return ConnectAcknowledgement(connection_buffer);
            }
            catch (Exception e)
            {
                WriteLog(e);
                ConnectMessage = e.Message;
            }
            return false;
        }
        /// <summary>
        /// Diagnostic connect: opens the stream, sends CONNECT and, on acceptance, marks Connected
        /// and starts the listener, but starts no timers and skips DoneConnect. Returns readable
        /// text through TranslateConnectMessage, or null when no message was set.
        /// </summary>
        public string ConnectionTest()
        {
            try
            {
                if (IsUDP)
                {
                    return ConnectionTest_UDP();
                }

                InitializeNetworkStream();
                if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                {
                }
                if (MqttConnect())
                {
                    Connected = true;
                    InitializeListenerThread();
                }
                else
                {
                }
                PingTimer = null;
            }
            catch (Exception e)
            {
                WriteLog(e);
                ConnectMessage = e.Message;
            }
            return TranslateConnectMessage(ConnectMessage);
        }
        /// <summary>
        /// Turns a raw connect message into a Problem, Cause and Recommended action text. Messages
        /// starting with the quoted host come from ConnectAcknowledgement; the others are exception
        /// texts from the socket or TLS layer. Unrecognized texts are returned unchanged, and null
        /// or empty gives null.
        /// </summary>
        private string TranslateConnectMessage(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    return null;
                }
                // CONNACK text: the specific refusal reasons are tested before the plain
                // "Connection refused", which would otherwise match them all.
                if (message.StartsWith($"\"{UrlWithoutPort}\""))
                {
                    if (message.Contains("Connection refused, unacceptable protocol version"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but the connection was refused" +
                            "\n\nCause: The Server does not support the level of the MQTT protocol requested by the Client" +
                            "\n\nRecommended action: Ensure broker supports MQTT 3.1.1 (protocol level 4)";
                    }
                    else if (message.Contains("Connection refused, indentifier rejected"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but the connection was refused" +
                            "\n\nCause: The Client identifier is correct UTF-8 but not allower by the Server" +
                            "\n\nRecommended action: Ensure broker allows UTF-8 encoding";
                    }
                    else if (message.Contains("Connection refused, Server unavailable"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but the connection was refused" +
                            "\n\nCause: The Network Connection has been made but the MQTT service is unavailable" +
                            "\n\nRecommended action: Ensure broker is available for connections";
                    }
                    else if (message.Contains("Connection refused, bad username or password"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but the connection was refused" +
                            "\n\nCause: The data in the username or password field/s is/are malformed" +
                            "\n\nRecommended action: Ensure username and/or password are correct";

                    }
                    else if (message.Contains("Connection refused"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but the connection was refused" +
                            "\n\nCause: The Client is not authorized to connect" +
                        "\n\nRecommended action: Ensure username and/or password are correct.";
                    }
                    else if (message.Contains("Connection accepted"))
                    {
                        message = $"Connection was accepted and authorized by \"{UrlWithoutPort}\" on port {Port.ToString()}";
                    }
                    else
                    {
                        // Other CONNACK text keeps only the part after the second colon when there
                        // is one; with a single colon the text stays as it is.
                        message = message.Split(':').Count() > 2 ? message.Split(':')[2] : message;
                    }
                }
                else
                {
                    // Exception texts: a refused TCP connection, no MQTT reply (worded differently
                    // with TLS), a rejected certificate, and a forced close or timeout each get
                    // their own explanation.
                    if (message.Contains("No connection could be made because the target machine actively refused it"))
                    {
                        message = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" +
                            " but no application is listening to port " + Port +
                            "\n\nCause: Either MQTT broker is not running on " + "\"" + UrlWithoutPort + "\"" +
                            ", or MQTT broker is not listening to port " + Port +
                            "\n\nRecommended action: Ensure MQTT broker is running on " + "\"" + UrlWithoutPort + "\"" +
                            " and configure it to listen to port " + Port;
                    }
                    else if (message.Contains("Unable to read data from the transport connection") ||
                             message.Contains("Application does not speak MQTT"))
                    {
                        if (TLS)
                        {
                            message = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " on port " + Port + ", but could not communicate properly" +
                            "\n\nCause: MQTT broker (application) on " + "\"" + UrlWithoutPort + "\"" + " and port " + Port + " may or may not be MQTT compliant. " +
                            "\"" + UrlWithoutPort + "\"" + " may also not support TLS" +
                            "\n\nRecommended action: Ensure MQTT broker properly supports MQTT";
                        }
                        else
                        {
                            message = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " on port " + Port + ", but could not communicate properly" +
                            "\n\nCause: MQTT broker (application) on " + "\"" + UrlWithoutPort + "\"" + " and port " + Port + " may or may not be MQTT compliant" +
                            "\n\nRecommended action: Ensure MQTT broker properly supports MQTT";
                        }
                    }
                    else if (message.Contains("The remote certificate is invalid according to the validation procedure"))
                    {
                        message = "Problem: OPC Expert received a response from MQTT broker but encountered a security problem" +
                            "\n\nCause: Opc Expert does not recognize MQTT broker's certificate" +
                            "\n\nRecommended action: Ensure the broker is recognized by Opc Expert";
                    }
                    else if (message.Contains("Unable to write data to the transport connection: An existing connection was forcibly closed by the remote host") ||
                             message.Contains("A connection attempt failed because the connected party did not properly respond after a period of time"))
                    {
                        message = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " on port " + Port + ", but could not communicate properly" +
                            "\n\nCause: MQTT broker (application) on " + "\"" + UrlWithoutPort + "\"" + " and port " + Port + " may or may not be MQTT compliant. " +
                            "\"" + UrlWithoutPort + "\"" + " may also not support TLS" +
                            "\n\nRecommended action: Ensure MQTT broker properly supports MQTT";
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return message;
        }

        /// <summary>
        /// Sends an ICMP ping to ProgID; the port only appears in the text. A reply status
        /// described as a timeout, or an exception, gives the unreachable message; any other
        /// status, success included, gives the reachable-but-port-blocked message.
        /// </summary>
        public string PingTest()
        {
            string domain = ProgID;
            string port = Port.ToString();

            string message;
            try
            {
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                var reply = pingSender.Send(domain);
                string ip_status = CommonInterfaces.NetworkInformation.GetIPStatusMessage(reply.Status);
                if (ip_status.Contains("The ICMP echo Reply was not received within the allotted time"))
                {
                    message = "Problem: OPC Expert could not reach " + "\"" + domain + "\"" + " on port " + port +
                    "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication" +
                           "\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated";
                }
                else
                {
                    message = "Problem: OPC Expert was able to reach " + "\"" + domain + "\"" + " but was unable to communicate on port " + port +
                                       "\n\nCause: A firewall is probably blocking communication to " + "\"" + domain + "\"" + " on port " + port +
                                       "\n\nRecommended action: Ensure to open(allow) communication to " + "\"" + domain + "\"" + " on port " + port;
                }
            }
            catch (Exception)
            {
                message = ($"Problem: OPC Expert could not reach \"{domain}\" on port {port}" +
                           "\n\nCause: Either IP address and port combination is incorrect or a firewall is blocking communication" +
                           "\n\nRecommended action: Ensure the IP address and/or port number are correct and firewalls are deactivated");
            }
            return message;
        }

        /// <summary>
        /// UDP uses the host-and-port constructor; TCP also passes TLS and the certificate path.
        /// PortPingSuccess is reset before every attempt.
        /// </summary>
        private void InitializeNetworkStream()
        {
            PortPingSuccess = false;
            if (IsUDP)
            {
                ServerNetworkStream = new MqttNetworkStream(this, UrlWithoutPort, Port);
            }
            else
            {
                ServerNetworkStream = new MqttNetworkStream(UrlWithoutPort, TLS, Port, CertificatePath, this);
            }
        }

        /// <summary>
        /// Returns true when a process named WcfClient.WcfClientName is running after
        /// CheckWcfClient; an exception sets ConnectMessage and returns false.
        /// </summary>
        public bool InitializeWCF()
        {
            try
            {
                WcfClient.CheckWcfClient();
                return System.Diagnostics.Process.GetProcessesByName(WcfClient.WcfClientName).Count() > 0;
            }
            catch (Exception e)
            {
                WriteLog(e);
                ConnectMessage = "Unable to communicate with process \"OPC Expert SparkplugB\", ensure this process is running before using MQTT";
                CheckForDisconnection(e);
                return false;
            }
        }

        /// <summary>
        /// Creates both timers. Ping interval example: a LastContactTimeout of 10000 gives 5000 ms
        /// on TCP and 20000 ms on UDP. The birth timer ticks every birth_interval ms, and its
        /// handler is also called once directly so server information is published at once.
        /// </summary>
        private void InitializeTimers()
        {
            try
            {
                int interval = IsUDP ? LastContactTimeout * 2 : LastContactTimeout / 2;
                // Use ping timer to reconnect if connection is lost
                PingTimer = new System.Timers.Timer();
                PingTimer.Interval = interval;
                PingTimer.Elapsed += new ElapsedEventHandler(PingTimer_Elapsed);
                PingTimer.Enabled = true;
                PingTimer.Start();

                BirthTimer = new System.Timers.Timer();
                BirthTimer.Interval = birth_interval;
                BirthTimer.Elapsed += new ElapsedEventHandler(BirthTimer_Elapsed);
                BirthTimer.Enabled = true;
                BirthTimer.Start();
                BirthTimer_Elapsed(null, null);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Called by BirthTimer and once from InitializeTimers with null arguments; publishes
        /// server information and only logs a failure.
        /// </summary>
        private void BirthTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                PublishServerInformation();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }


        /// <summary>
        /// Keeps TCP connections alive: after more than LastContactTimeout ms without a write it
        /// sends a PINGREQ, and if nothing was read for as long it waits for the PINGRESP and sets
        /// Reconnecting when none arrives. UDP connections are left alone.
        /// </summary>
        private void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (ConnectionTestMode)
                {
                    return;
                }
                if (IsUDP)
                {

                }
                else if (last_write_time.ElapsedMilliseconds > LastContactTimeout && Connected)
                {
                    // Restarting the idle clock first means the next tick will not ping again
                    // until another LastContactTimeout of silence has passed.
                    last_write_time.Reset();
                    last_write_time.Start();
                    byte[] ping = MQTT_Library.MQTT.PingRequestPacket.Instance.AsBytes();
                    try
                    {
                        if ((Connected == true) && (ServerNetworkStream.CanWrite()))
                        {
                            // Returns at once while a ping from an earlier tick is still
                            // outstanding.
                            if (ping_request_sent)
                            {
                                return;
                            }
                            // ping_response is cleared before writing, so only a PINGRESP for this
                            // request counts.
                            ping_response = false;
                            ping_request_sent = true;
                            try
                            {
                                ServerNetworkStream.Write(ping);
                                // The PINGRESP is waited for only when nothing has been read for
                                // LastContactTimeout either; otherwise the ping is sent without
                                // waiting.
                                if (last_read_time.ElapsedMilliseconds > LastContactTimeout && !WaitForSignOfLife())
                                {
                                    State = ServerState.Reconnecting;
                                    WriteLog(true, "Ping request timed-out, state set to reconnecting...");
                                }
                                Console.WriteLine(MQTT_Library.MQTT.Breakline);
                            }
                            finally
                            {
                                ping_request_sent = false;
                            }
                        }
                    }
                    catch (NullReferenceException exc)
                    {
                        WriteLog(exc);
                    }
                    catch (System.Net.Sockets.SocketException exc)
                    {
                        // A socket error while pinging is treated as a lost connection.
                        State = ServerState.Reconnecting;
                        WriteLog(exc);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            // Stop followed by Start restarts the countdown from the end of this tick, so a long
            // ping wait does not lead straight into another tick.
            if (PingTimer != null)
            {
                PingTimer.Stop();
                PingTimer.Start();
            }
        }

        /// <summary>
        /// Validates a CONNACK: byte 0 must be the CONNACK type and byte 1 the remaining length 2;
        /// byte 2 carries the session-present flag and byte 3 the return code. Sets ConnectMessage
        /// to a host-prefixed text plus a description, closes the stream on a refusal, and returns
        /// true only for code 0. The listener also calls it for CONNACKs arriving later.
        /// </summary>
        public bool ConnectAcknowledgement(byte[] buffer)
        {
            try
            {
                string message = "";
                string resultdesc = "";
                // 0x20 is the CONNACK packet type
                if ((buffer[0] != 0x20) || (buffer[1] != 2))
                {
                    WriteLog(true, "Connection incomplete: Connection was not acknowledged");
                    ConnectMessage = "Application does not speak MQTT";
                    return false;
                }
                else
                {
                    string sessionFlag = buffer[2] == 0 ? "Session Flag is NOT set" : "Session Flag is set";
                    int result = Convert.ToInt32(buffer[3]);
                    // Example: code 4 gives a ConnectMessage that starts with the quoted host,
                    // then "Connection refused, bad username or password." followed by the
                    // malformed-credentials description; codes above 5 take the default text.
                    switch (result)
                    {
                        case 0x00:
                            message = $"\"{UrlWithoutPort}\": Connection accepted";
                            resultdesc = "Connection accepted";
                            break;
                        case 0x01:
                            message = $"\"{UrlWithoutPort}\": Connection refused, unacceptable protocol version. ";
                            resultdesc = "The Server does not support the level of the MQTT protocol requested by the Client";
                            break;
                        case 0x02:
                            message = $"\"{UrlWithoutPort}\": Connection refused, indentifier rejected. ";
                            resultdesc = "The Client identifier is correct UTF-8 but not allower by the Server";
                            break;
                        case 0x03:
                            message = $"\"{UrlWithoutPort}\": Connection refused, server unavailable. ";
                            resultdesc = "The Network Connection has been made but the MQTT service is unavailable";
                            break;
                        case 0x04:
                            message = $"\"{UrlWithoutPort}\": Connection refused, bad username or password. ";
                            resultdesc = "The data in the username or password field/s is/are malformed";
                            break;
                        case 0x05:
                            message = $"\"{UrlWithoutPort}\": Connection refused,";
                            resultdesc = " the client is not authorized to connect";
                            break;
                        default:
                            message = $"\"{UrlWithoutPort}\": Non-zero return code.";
                            resultdesc = "Network Connection will be closed";
                            break;
                    }
                    // Any refusal closes the stream here, so the caller must not reuse it.
                    if (result != 0)
                    {
                        CloseNetworkStream();
                        WriteLog(true, "Connection incomplete: " + resultdesc);
                    }
                    else
                    {
                        WriteLog(true, resultdesc);
                    }
                    ConnectMessage = message + resultdesc;

                    return (result == 0);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Every packet except CONNECT and PINGREQ is written through here under network_lock. A
        /// null stream or a write exception sets Reconnecting and returns false; a successful call
        /// restarts last_write_time, which postpones the next ping.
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
                return false;
            }
            last_write_time = last_write_time ?? new Stopwatch();
            last_write_time.Reset();
            last_write_time.Start();
            return true;
        }

        /// <summary>
        /// Failures to close are only logged.
        /// </summary>
        private void CloseNetworkStream()
        {
            try
            {
                ServerNetworkStream.Close();
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Example: after 65535 the increment wraps to 0, which is then replaced by 1.
        /// </summary>
        public ushort GetPacketID()
        {
            _packet_id++;
            _packet_id = _packet_id == 0 ? (ushort)1 : _packet_id;
            return _packet_id;
        }

        #endregion

        #region Archive

        private string CreateArchiveFile()
        {
            string archive_name = "";
            var name = SparkplugB.CreateArchiveFileName("SparkplugB Server Send");
            if (Path.IsPathRooted(archive_name) != true)
            {
                System.UriBuilder uri = new System.UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                string exedir = Path.GetDirectoryName(path);
                archive_name = Path.Combine(exedir, archive_name);
            }
            archive_name = Path.Combine(archive_name, "OPC Expert SparkplugB Server Archive");
            Directory.CreateDirectory(archive_name);

            archive_name = Path.Combine(archive_name, name);
            if (!File.Exists(archive_name))
            {
                using (var create_stream = new FileStream(archive_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    byte[] headers_line = System.Text.Encoding.ASCII.GetBytes("MessageCount, ProtobufStartTime, ExpertStartTime, ExpertEndTime, Protobuf\n");
                    create_stream.Write(headers_line, 0, headers_line.Length);
                }
            }
            return archive_name;
        }

        private void WriteToArchive(string line)
        {
            try
            {
                DateTime write_datetime = DateTime.Now;
                if (string.IsNullOrEmpty(_archive_path))
                {
                    _archive_path = CreateArchiveFile();
                }

                using (FileStream fileStream = new FileStream(_archive_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter archive_writer = new StreamWriter(fileStream))
                    {
                        archive_writer.AutoFlush = true;
                        archive_writer.Write(line);
                    }
                }
                WriteLog("Wrote to CSV Archive file: \"{0}\"", Path.GetFileName(_archive_path));
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }
        #endregion

        #region Publishing Packets

        // Publish to a topic on the server.
        public bool Publish(string topic, byte[] message, ushort packet_id)
        {
            return Publish(topic, message, false, PublishQoS, false, packet_id);
        }

        /// <summary>
        /// Publishes EItems as Sparkplug B on the data form of topic. On TCP everything goes into
        /// one payload; on UDP items go out in snapshots of up to UDPPackageCutoff, with one queued
        /// max-age item added after each item and a pause of UdpPacketDelay between chunks. Returns
        /// false at the first failed publish.
        /// </summary>
        public bool SparkplugBPublish(string topic, IEnumerable<EItem> items)
        {
            string sparkplugb_topic = "";
            Payload sparkplugb_payload;
            if (IsUDP)
            {
                sparkplugb_topic = SparkplugB.ConvertToDataCommandTypeTopic(topic);
                List<EItem> udp_package = new List<EItem>();
                foreach (var item in items)
                {
                    udp_package.Add(item);
                    // Each item pulls at most one queued max-age item into the chunk, so a full
                    // queue makes chunks fill twice as fast: 150 items with 150 queued reach 200
                    // after 100 items.
                    if (_QueuedMaxAgeItems.Count() > 0)
                    {
                        udp_package.Add(_QueuedMaxAgeItems.First().Item);
                        _QueuedMaxAgeItems.RemoveAt(0);
                    }
                    if (udp_package.Count() < UDPPackageCutoff)
                        continue;

                    sparkplugb_payload = SparkplugB.InProcEncodeSnapshot(udp_package, true);
                    if (!Publish(sparkplugb_topic, sparkplugb_payload))
                        return false;

                    // Pause between UDP datagrams; skipped after the last chunk.
                    Thread.Sleep(UdpPacketDelay);
                    udp_package.Clear();
                }
                if (udp_package.Count() > 0)
                {
                    // Leftover room in the final chunk is filled from the max-age queue until the
                    // chunk reaches the cutoff or the queue is empty.
                    if (_QueuedMaxAgeItems.Count > 0)
                        while (_QueuedMaxAgeItems.Count() > 0 && udp_package.Count() < UDPPackageCutoff)
                        {
                            udp_package.Add(_QueuedMaxAgeItems.First().Item);
                            _QueuedMaxAgeItems.RemoveAt(0);
                        }
                    sparkplugb_payload = SparkplugB.InProcEncodeSnapshot(udp_package, true);
                    if (!Publish(sparkplugb_topic, sparkplugb_payload))
                        return false;
                }
                return true;
            }
            else
            {
                sparkplugb_topic = SparkplugB.ConvertToDataCommandTypeTopic(topic);
                sparkplugb_payload = SparkplugB.InProcEncodePayload(items);
                return Publish(sparkplugb_topic, sparkplugb_payload);
            }
        }

        /// <summary>
        /// Container version used by PublishEItems(grouping): the group key is the topic, converted
        /// to its data form. UDP chunking and max-age mixing work as in the EItem overload, but
        /// with whole containers and InProcEncodePayload.
        /// </summary>
        public bool SparkplugBPublish(IGrouping<string, ItemContainer> items)
        {
            string sparkplugb_topic = "";
            List<ItemContainer> udp_package = new List<ItemContainer>();
            Payload sparkplugb_payload;

            if (IsUDP)
            {
                foreach (var item in items)
                {
                    udp_package.Add(item);
                    if (_QueuedMaxAgeItems.Count() > 0)
                    {
                        udp_package.Add(_QueuedMaxAgeItems.First());
                        _QueuedMaxAgeItems.RemoveAt(0);
                    }
                    if (udp_package.Count() < UDPPackageCutoff)
                        continue;

                    // Create the new topic
                    sparkplugb_topic = SparkplugB.ConvertToDataCommandTypeTopic(items.Key); // Key is the mqtt topic (namespace)
                    sparkplugb_payload = SparkplugB.InProcEncodePayload(udp_package);
                    if (!Publish(sparkplugb_topic, sparkplugb_payload))
                    {
                        return false;
                    }
                    Thread.Sleep(UdpPacketDelay);

                    udp_package.Clear();
                }
                if (udp_package.Count() > 0)
                {
                    if (_QueuedMaxAgeItems.Count > 0)
                        while (_QueuedMaxAgeItems.Count() > 0 && udp_package.Count() < UDPPackageCutoff)
                        {
                            udp_package.Add(_QueuedMaxAgeItems.First());
                            _QueuedMaxAgeItems.RemoveAt(0);
                        }
                    // Create the new topic
                    sparkplugb_topic = SparkplugB.ConvertToDataCommandTypeTopic(items.Key); // Key is the mqtt topic (namespace)
                    sparkplugb_payload = SparkplugB.InProcEncodePayload(udp_package);
                    if (!Publish(sparkplugb_topic, sparkplugb_payload))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                sparkplugb_topic = SparkplugB.ConvertToDataCommandTypeTopic(items.Key);
                sparkplugb_payload = SparkplugB.InProcEncodePayload(items);
                return Publish(sparkplugb_topic, sparkplugb_payload);
            }
        }

        /// <summary>
        /// Amazon groups go out as one publish on the group's own topic, with JsonAttributes filled
        /// first if it is empty.
        /// </summary>
        public bool AmazonPublish(IGrouping<string, ItemContainer> items)
        {
            if (!JsonAttributes.Any())
            {
                PopulateJsonAttributes();
            }
            return Publish(items.Key, AmazonIoT.InProcEncode(items, JsonAttributes, false));
        }

        /// <summary>
        /// Serializes containers to JSON lists of up to UDPPackageCutoff entries, on TCP and UDP
        /// alike, publishing each list on the group's topic with PublishQoS and the retain flag
        /// equal to IsUDP. Example: 250 containers give lists of 200 and 50.
        /// </summary>
        public bool JsonPublish(IGrouping<string, ItemContainer> items)
        {
            var item_vqts = new List<JItemVQT>();
            foreach (ItemContainer item in items)
            {
                item_vqts.Add(new JItemVQT(item));
                if (item_vqts.Count() < UDPPackageCutoff)
                    continue;

                string packet = item_vqts.JsonParse();
                if (!Publish(items.Key, packet, false, PublishQoS, IsUDP))
                {
                    return false;
                }
                item_vqts.Clear();
            }
            if (item_vqts.Count() > 0)
            {
                string packet = item_vqts.JsonParse();
                if (!Publish(items.Key, packet, false, PublishQoS, IsUDP))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// XML groups go out as a single XPayload without chunking and without the retain flag.
        /// </summary>
        public bool XmlPublish(IGrouping<string, ItemContainer> items)
        {
            var item_vqts = new List<JItemVQT>();
            foreach (ItemContainer item in items)
            {
                item_vqts.Add(new JItemVQT(item));
            }
            XPayload payload = new XPayload(item_vqts);
            string packet = payload.Serialize();
            return Publish(items.Key, packet, false, PublishQoS, false);
        }

        /// <summary>
        /// Protobuf publish: UDP is forced to QoS 0 and gets the retain flag, while TCP uses
        /// PublishQoS without retain. Successful sends are copied to the JSON tree viewer when one
        /// is connected.
        /// </summary>
        public bool Publish(string topic, Payload payload)
        {
            byte[] bytepayload = payload.ToByteArray();
            byte qos = IsUDP ? (byte)MqttQoSLevel.AtMostOnceDelivery : PublishQoS;
            if (Publish(topic, bytepayload, false, qos, IsUDP, GetPacketID()))
            {
                JsonTreeViewSendAsync(topic, bytepayload);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses a fresh packet id; the caller picks QoS and retain.
        /// </summary>
        public bool Publish(string topic, Payload payload, byte quality, bool retain)
        {
            return Publish(topic, payload, quality, retain, GetPacketID());
        }
        public bool Publish(string topic, Payload payload, byte quality, bool retain, ushort packet_id)
        {
            byte[] bytepayload = payload.ToByteArray();
            if (Publish(topic, bytepayload, false, quality, retain, packet_id))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Byte payload with PublishQoS, a fresh packet id and no retain flag.
        /// </summary>
        public bool Publish(string topic, byte[] message)
        {
            return Publish(topic, message, false, PublishQoS, false, GetPacketID());
        }

        /// <summary>
        /// The text is sent UTF-8 encoded with PublishQoS and no retain flag.
        /// </summary>
        public bool Publish(string topic, string message)
        {
            return Publish(topic, message, false, PublishQoS, false);
        }

        public bool Publish(string topic, string message, bool duplicate, byte quality, bool retain)
        {
            return Publish(topic, Encoding.UTF8.GetBytes(message), duplicate, quality, retain);
        }

        public bool Publish(string topic, byte[] message, bool duplicate, byte quality, bool retain)
        {
            return Publish(topic, message, duplicate, quality, retain, GetPacketID());
        }

        /// <summary>
        /// Core publish. An empty topic or null message returns false, and a topic with # or +
        /// throws. After writing the PUBLISH it waits according to QoS on TCP: a PUBACK for QoS 1,
        /// or PUBREC, a PUBREL sent and PUBCOMP for QoS 2. UDP and QoS 0 count the write as
        /// success, an unknown QoS value returns false, and any exception comes back wrapped with
        /// the prefix "Publish: ".
        /// </summary>
        public bool Publish(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            try
            {
                if (string.IsNullOrEmpty(topic) || message == null)
                {
                    return false;
                }
                else if (topic.Contains("#") || topic.Contains("+"))
                {
                    // MQTT forbids wildcards in publish topics; the catch below rewraps this
                    // exception, so callers see a message starting "Publish: Mqtt Publisher:".
                    throw new Exception("Mqtt Publisher: Cannot publish to topics containing wildcard characters ('#' and '+')");
                }
                // Create publish packet here (packet id should be a unique number for this session)
                MQTT_Library.MQTT.PublishPacket publish_packet = MQTT_Library.MQTT.PublishPacket.Parse(topic, message, duplicate, quality, retain, packet_id);

                // Nothing is waited for when the write fails; the method falls through to return
                // false.
                if (WriteToNetworkStream((byte[])publish_packet))
                {

                    bool successfully_published = false;
                    switch (quality)
                    {
                        case (int)MqttQoSLevel.AtMostOnceDelivery:
                            successfully_published = true;
                            break;
                        case (int)MqttQoSLevel.AtLeastOnceDelivery:
                            if (IsUDP)
                            {
                                successfully_published = true;
                            }
                            else
                                successfully_published = WaitForPublishAcknowledgement(packet_id);
                            break;
                        case (int)MqttQoSLevel.ExactlyOnceDelivery: // QoS 2: Satisfies Once-and-one-only delivery 
                            if (IsUDP)
                            {
                                successfully_published = true;
                            }
                            else
                                successfully_published = WaitForPublishReceive(packet_id);
                            break;
                    }
                    // The event text differs for success and failure; WriteEventLog skips a
                    // message equal to the previous one, so a run of successful publishes produces
                    // one event.
                    WriteEventLog(successfully_published ? $"Publishing to \"{UrlWithoutPort}\" at port {Port.ToString()}" : $"Could not successfully publish to \"{Url}\"");
                    return successfully_published;
                }
                Console.WriteLine("24061204 - Failed to write to publisher");
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine($"24061311 - Failed to write to publisher. Exception: {e.Message}");
                throw new Exception("Publish: " + e.Message);
            }
        }

        /// <summary>
        /// When publishing using Qos 1 - atleast once publishing, the broker must send a publish acknowledgement to assure
        /// that the publish packet was sent correctly. This is the response message.
        /// </summary>
        /// <param name="buffer">The entire acknowledge packet should be contained here</param>
        /// <returns> true of the packet id was sucessfully stored, otherwise false</returns>
        private bool PublishAcknowledge(byte[] buffer)
        {
            try
            {
                // Reads the packet id from the PUBACK; id 0 is ignored and gives false.
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);
                if (packet_id > 0)
                {
                    lock (pub_ack_lock)
                    {
                        // Recorded under pub_ack_lock for WaitForPublishAcknowledgement; the id is
                        // also removed from PacketIDCollection if it is there.
                        PUBACK_IDS.Add(packet_id);
                    }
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
        /// Publish acknowledge used in Qos 2. (Received)
        /// </summary>
        /// <param name="buffer">The entire publish acknowledge packet should be contained here</param>
        /// <returns>true if the packet id was sucessfully stored, otherwise false</returns>
        private bool PublishReceived(byte[] buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);
                if (packet_id > 0)
                {
                    // Only the latest PUBREC id is kept; WaitForPublishReceive compares against it
                    // and resets it to 0.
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
        /// Sends a publish release packet. Used as a response in Qos 2
        /// </summary>
        /// <param name="packet_id"></param>
        /// <returns></returns>
        private bool PublishRelease(ushort packet_id)
        {
            try
            {
                // The PUBREL carries the same id as the PUBREC it answers.
                byte[] packet = MQTT_Library.MQTT.WritePacketID(packet_id);
                byte[] buffer = MQTT_Library.MQTT.WritePublishReleasePacket(packet);
                return WriteToNetworkStream(buffer);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// Publish received acknowledge used in Qos 2. Acknowledges the publish and ensures transaction
        /// has completed.
        /// </summary>
        /// <param name="buffer">The packet id which was used should be sent here.</param>
        /// <returns>True if the packet id was stored, otherwise false</returns>
        private bool PublishComplete(byte[] buffer)
        {
            try
            {
                ushort packet_id = MQTT_Library.MQTT.GetPacketID(buffer);
                if (packet_id > 0)
                {
                    // Latest PUBCOMP id, read and reset by WaitForPublishComplete.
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
        /// Sends one topic group with the encoder for ServiceType. A null group key returns true
        /// without sending, and so do service types not listed; exceptions are logged and give
        /// false.
        /// </summary>
        private bool PublishEItems(IGrouping<string, ItemContainer> items)
        {
            try
            {
                if (items.Key == null)
                {
                    return true;
                }

                if (IsUDP && last_write_time != null)
                {
                    last_write_time.Reset();
                    last_write_time.Start();
                }

                switch (ServiceType)
                {
                    case MQTT_Library.MQTT.ServiceType.SparkplugB:
                        return SparkplugBPublish(items);
                    case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                    case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                        // Azure groups become one payload whose fields follow the b flags.
                        return Publish(items.Key, AzureIoT.GeneratePayload(
                                           items, bAlias, bDatatype, bDescription, bItemID, bName, bPath, bQuality,
                                           bServerTimestamp, bSourceTimestamp, bValue, bWriteable));
                    case MQTT_Library.MQTT.ServiceType.AmazonWebServices:
                        return AmazonPublish(items);
                    case MQTT_Library.MQTT.ServiceType.MQTTJson:
                    case MQTT_Library.MQTT.ServiceType.OPCExpert:
                        return JsonPublish(items);
                    case MQTT_Library.MQTT.ServiceType.MQTTXml:
                    case MQTT_Library.MQTT.ServiceType.GenericMQTT:
                        return XmlPublish(items);
                    default:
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
        /// Public EItem entry: an empty topic returns false, Sparkplug B publishes through
        /// SparkplugBPublish, and every other service type returns true without sending. An
        /// exception is logged and passed to CheckForDisconnection, whose answer is not used.
        /// </summary>
        public bool PublishEItems(string topic, IEnumerable<EItem> items)
        {
            try
            {
                if (string.IsNullOrEmpty(topic))
                {
                    return false;
                }
                if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                {
                    return SparkplugBPublish(topic, items);
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLog(e);
                CheckForDisconnection(e);
                return false;
            }
        }

        /// <summary>
        /// Waits for server to Acknowledge a publish request. Used only when qos level 1 (atleast once) or higher is used.
        /// </summary>
        /// <param name="packet_id"></param>
        /// <returns>True if packet id was successfully acknowledged, false if not aknowledged before timeout</returns>
        private bool WaitForPublishAcknowledgement(ushort packet_id)
        {
            try
            {
                Stopwatch wait = new Stopwatch();
                wait.Start();
                // Polls PUBACK_IDS every 100 ms until PublishTimeOut; finding the id removes it,
                // so a later publish that reuses the id after wrap-around is not matched by an old
                // acknowledgement.
                while (wait.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    lock (pub_ack_lock)
                    {

                        if (PUBACK_IDS.Contains(packet_id))
                        {
                            PUBACK_IDS.Remove(packet_id);
                            return true;
                        }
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
        /// Waits for server to acknowlwdge a publish request. Used only when qos level 2 (exactly-once)
        /// is used.
        /// </summary>
        /// <param name="packet_id">The packet id to wait for</param>
        /// <returns>true if waiting for Release was successful</returns>
        private bool WaitForPublishReceive(ushort packet_id)
        {
            try
            {
                Stopwatch wait = new Stopwatch();
                wait.Start();
                while (wait.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    // On the matching PUBREC the slot is reset, a PUBREL is sent and PUBCOMP is
                    // awaited with a fresh PublishTimeOut; a failed PUBREL write ends with false.
                    if (PUBREC_ID == packet_id)
                    {
                        PUBREC_ID = 0;
                        if (PublishRelease(packet_id))
                        {
                            return WaitForPublishComplete(packet_id);
                        }
                        return false;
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
        /// Used with Qos 2. Releases the publish with an acknowlegment
        /// </summary>
        /// <param name="packet_id">The packet id to wait for</param>
        /// <returns>True if the packet id was sucessfully recorded</returns>
        private bool WaitForPublishComplete(ushort packet_id)
        {
            try
            {
                Stopwatch wait = new Stopwatch();
                wait.Start();
                // Same polling pattern for the PUBCOMP slot: 100 ms steps until PublishTimeOut.
                while (wait.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    if (PUBCOM_ID == packet_id)
                    {
                        PUBCOM_ID = 0;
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
        /// Waits for the server to release the current packet publish.
        /// </summary>
        /// <param name="packet_id">The packet Id to wait for</param>
        /// <returns>True if the packet id was received before the timeout</returns>
        private bool WaitForPublishRelease(ushort packet_id)
        {
            // Used for incoming QoS 2 messages: SendPublishReceive waits here for the broker's
            // PUBREL, whose id the listener stores in PUBREL_ID.
            try
            {
                Stopwatch wait = new Stopwatch();
                wait.Start();
                while (wait.Elapsed < TimeSpan.FromMilliseconds(PublishTimeOut))
                {
                    if (PUBREL_ID == packet_id)
                    {
                        PUBREL_ID = 0;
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

        private void PublishDeathCertificate(string topic)
        {
            try
            {
                // Chooses the death type from the number of topic levels: four levels get an
                // NDEATH payload and five a DDEATH payload, each with
                // SparkplugB.ReplaceMessageType setting the message type; any other count
                // publishes nothing.
                string[] splitTopic = topic.Split('/');
                // Publish a node level death certificate 
                if (splitTopic.Count() == 4)
                {

                    topic = SparkplugB.ReplaceMessageType(topic, "NDEATH");
                    Publish(topic, SparkplugB.InProcEncodeNDeathPayload());
                }
                // Publish a device level death certificate (pass only one device)
                else if (splitTopic.Count() == 5)
                {

                    topic = SparkplugB.ReplaceMessageType(topic, "DDEATH");
                    Publish(topic, SparkplugB.InProcEncodeDDeathPayload());
                }
                else
                {
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }


        #region Birth Certificates

        // If PublishHistorical is enabled, Individual device topics are received per call
        // If PublishHistorical is disabled, Multiple device topics are received per call
        public void SendBirthCertificate(List<ItemContainer> items)
        {
            // Birth certificates per service type. Sparkplug B publishes one per topic group and
            // marks its items live; Azure publishes one data payload per group; the JSON types
            // walk items sorted by topic and publish a list whenever the topic changes or
            // UDPPackageCutoff entries have collected. Other service types send nothing here.
            try
            {
                switch (ServiceType)
                {
                    case MQTT_Library.MQTT.ServiceType.SparkplugB:
                        var groups = items.GroupBy(i => (i.Item as MqttItem).Topic);

                        foreach (var group in groups)
                        {
                            // poll is true, so values are refreshed from input items before
                            // encoding.
                            if (SendBirthCertificate(group.Key, group.Select(i => i.Item).ToList(), true))
                            {
                                foreach (var item in group)
                                {
                                    item.Item.Properties.ResultID = 0;
                                    item.Item.State = EItem.ItemState.Asynchronous;
                                    (item.Item as MqttItem).PublishedBirthCertificate = true;
                                }
                                BirthCertificateTimestamps[group.Key] = DateTime.Now;
                                WriteLog("Successfully published Birth Certificate to topic \"" + group.Key + "\"");
                            }
                            else
                            {
                                WriteLog("Could not successfully publish Birth Certificate to topic \"" + group.Key + "\"");
                            }
                        }
                        break;
                    case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                    case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                        // The Azure birth is an ordinary data payload per topic group, and its
                        // result is not checked.
                        var aws_groups = items.GroupBy(i => (i.Item as MqttItem).Topic);

                        foreach (var group in aws_groups)
                        {
                            Publish(group.Key, AzureIoT.GeneratePayload(
                                                   group, bAlias, bDatatype, bDescription, bItemID, bName, bPath, bQuality,
                                                   bServerTimestamp, bSourceTimestamp, bValue, bWriteable));
                        }
                        break;
                    case MQTT_Library.MQTT.ServiceType.MQTTJson:
                    case MQTT_Library.MQTT.ServiceType.OPCExpert:
                        List<JItemProperties> bCerts = new List<JItemProperties>();
                        string current_topic = "";
                        // Sorting by topic makes each topic's items contiguous, which the
                        // publish-on-change logic below relies on. Example: topics A, B, A sort to
                        // A, A, B; the A list goes out when the first B arrives and the B list in
                        // the final publish.
                        foreach (var item in items.OrderBy(i => (i.Item as MqttItem).Topic))
                        {
                            if (string.IsNullOrEmpty(current_topic))
                                current_topic = (item.Item as MqttItem).Topic;

                            // if last item topic does not match current item topic, publish the certificate
                            if (current_topic != (item.Item as MqttItem).Topic)
                            {
                                // Birth lists are published with the retain flag, so a subscriber
                                // that joins later still receives them from the broker.
                                string topic_packet = bCerts.JsonParse();
                                if (Publish(current_topic, topic_packet, false, PublishQoS, true))
                                {
                                    if (!IsUDP)
                                        WriteLog(true, "Successfully published birth certificate to \"{0}\"", current_topic);
                                }
                                else
                                {
                                    WriteLog(true, "Could not successfully published birth certificate to \"{0}\"", current_topic);
                                }

                                bCerts.Clear();
                            }
                            current_topic = (item.Item as MqttItem).Topic;

                            JItemProperties json_prop = new JItemProperties(item);
                            json_prop.Description = item.Item.GetOriginalName;

                            JItemProperties converted = json_prop;

                            // A virtual item takes its value, timestamps and status from its first
                            // input item, so the certificate shows the current source data.
                            if (item.Item.Tag is EVirtualItem && (item.Item.Tag as EVirtualItem).InputItems[0] is EItem inputItem)
                            {
                                converted.Value = inputItem.Properties.Value;
                                converted.SourceTimestamp = inputItem.Properties.SourceTimestamp;
                                converted.ServerTimestamp = inputItem.Properties.ServerTimestamp;
                                if (converted.UseStatusCode == true)
                                {
                                    converted.StatusCode = inputItem.Properties.StatusCode.Code;
                                }
                                else
                                {
                                    converted.StatusCode = inputItem.Properties.StatusCode.Code;
                                }
                            }
                            bCerts.Add(converted);

                            // A full list of UDPPackageCutoff entries is published at once,
                            // followed by a pause of UdpPacketDelay, on TCP as well as UDP.
                            if (bCerts.Count() < UDPPackageCutoff)
                                continue;

                            // List of JItem Properties
                            string packet = bCerts.JsonParse();
                            if (Publish(current_topic, packet, false, PublishQoS, true))
                            {
                                if (!IsUDP)
                                    WriteLog(true, "Successfully published birth certificate to \"{0}\"", current_topic);
                            }
                            else
                            {
                                WriteLog(true, "Could not successfully published birth certificate to \"{0}\"", current_topic);
                            }
                            Thread.Sleep(UdpPacketDelay);
                            bCerts.Clear();
                        }
                        // Publishes whatever is left for the last topic.
                        if (bCerts.Count() > 0)
                        {
                            string packet = bCerts.JsonParse();
                            if (Publish(current_topic, packet, false, PublishQoS, true))
                            {
                                if (!IsUDP)
                                    WriteLog(true, "Successfully published birth certificate to \"{0}\"", current_topic);
                            }
                            else
                            {
                                WriteLog(true, "Could not successfully published birth certificate to \"{0}\"", current_topic);
                            }
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Rebirth for one topic: every MqttItem whose Topic SparkplugB.MatchTopic pairs with the
        /// requested topic, with values refreshed (poll true).
        /// </summary>
        public bool SendBirthCertificateByTopic(string topic)
        {
            return SendBirthCertificate(topic, Items.Values.Where(i => i is MqttItem mqtt && SparkplugB.MatchTopic(topic, mqtt.Topic)).ToList(), true);
        }

        /// <summary>
        /// Publishes an already encoded birth payload. Sparkplug B topics are converted to their
        /// birth form first; the message goes out at QoS 1 with the retain flag and a fresh packet
        /// id, whatever BirthCertificateQoS says. An empty topic or null payload returns false, and
        /// success sets State to Asynchronous.
        /// </summary>
        public bool PublishBirthCertificate(string topic, byte[] payload)
        {
            try
            {
                if (string.IsNullOrEmpty(topic))
                {
                    return false;
                }
                if (ReadingCommand == ReadCommand.DeviceCache)
                {
                }
                else if (ReadingCommand == ReadCommand.DeviceRead)
                {

                }
                if (payload == null)
                {
                    return false;
                }
                switch (ServiceType)
                {
                    case MQTT_Library.MQTT.ServiceType.SparkplugB:
                        topic = SparkplugB.ConvertToBirthCommandTypeTopic(topic);
                        break;
                    case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                    case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                        break;
                    default:
                        break;
                }
                ushort packet_id = GetPacketID();
                byte qos = (byte)MqttQoSLevel.AtLeastOnceDelivery;

                if (Publish(topic, payload, false, qos, true, packet_id))
                {
                    WriteLog(true, $"Birth Certificate published to [ID:{packet_id}, QoS: {qos >> 1}] \"{topic}\"");
                    State = ServerState.Asynchronous;
                    return true;
                }

            }
            catch (Exception ex)
            {

                CheckForDisconnection(ex);
                WriteLog(ex);
            }

            return false;
        }

        /// <summary>
        /// Encodes and publishes birth certificates for one topic. Azure returns true without
        /// sending, Amazon encodes one snapshot with JsonAttributes, and Sparkplug B refreshes
        /// values when poll is set and sends one snapshot on TCP or chunks of UDPPackageCutoff on
        /// UDP. Other service types return false.
        /// </summary>
        public bool SendBirthCertificate(string topic, List<EItem> items, bool poll)
        {
            try
            {
                switch (ServiceType)
                {
                    case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                    case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                        return true;
                    case MQTT_Library.MQTT.ServiceType.AmazonWebServices:
                        return PublishBirthCertificate(topic, AmazonIoT.InProcEncodeSnapshot(items, JsonAttributes, poll));
                    case MQTT_Library.MQTT.ServiceType.SparkplugB:
                        if (IsUDP)
                        {
                            Payload sparkplugB_payload = null;
                            List<EItem> udp_package = new List<EItem>();
                            List<EItem> tempList = new List<EItem>();
                            foreach (EItem item in items)
                            {
                                if (poll)
                                {
                                    // Refresh order: a virtual item copies its first input item;
                                    // otherwise the entry in Items under the same alias is used
                                    // when its source timestamp is newer.
                                    if (item.Tag is EVirtualItem && (item.Tag as EVirtualItem).InputItems[0] is EItem inputItem)
                                    {
                                        item.Properties.Value = inputItem.Properties.Value;
                                        item.Properties.SetQuality(inputItem.Properties.GetQuality());
                                        item.Properties.SourceTimestamp = inputItem.Properties.SourceTimestamp;
                                        item.Properties.ServerTimestamp = inputItem.Properties.ServerTimestamp;
                                    }
                                    else if (Items.TryGetValue(item.Alias, out EItem aliasReference))
                                    {
                                        if (!tempList.Contains(aliasReference))
                                        {
                                            if (aliasReference.Properties.SourceTimestamp > item.Properties.SourceTimestamp)
                                            {
                                                item.Properties.Value = aliasReference.Properties.Value;
                                                item.Properties.SetQuality(aliasReference.Properties.GetQuality());
                                                item.Properties.SourceTimestamp = aliasReference.Properties.SourceTimestamp;
                                                item.Properties.ServerTimestamp = aliasReference.Properties.ServerTimestamp;

                                            }
                                        }
                                    }
                                }

                                // UDP: each full chunk is published as its own birth payload with
                                // a pause after it; the first failure returns false.
                                udp_package.Add(item);
                                if (udp_package.Count() < UDPPackageCutoff)
                                    continue;

                                sparkplugB_payload = SparkplugB.InProcEncodeSnapshot(udp_package, true);
                                if (!PublishBirthCertificate(topic, sparkplugB_payload.ToByteArray()))
                                    return false;

                                Thread.Sleep(UdpPacketDelay);
                                udp_package.Clear();

                            }
                            if (udp_package.Count() > 0)
                            {
                                sparkplugB_payload = SparkplugB.InProcEncodeSnapshot(udp_package, true);
                                if (!PublishBirthCertificate(topic, sparkplugB_payload.ToByteArray()))
                                    return false;
                            }
                            return true;
                        }
                        else
                        {
                            if (poll)
                            {
                                List<EItem> tempList = new List<EItem>();
                                foreach (EItem item in items)
                                {
                                    if (item.Tag is EVirtualItem && (item.Tag as EVirtualItem).InputItems[0] is EItem inputItem)
                                    {
                                        item.Properties.Value = inputItem.Properties.Value;
                                        item.Properties.SetQuality(inputItem.Properties.GetQuality());
                                        item.Properties.SourceTimestamp = inputItem.Properties.SourceTimestamp;
                                        item.Properties.ServerTimestamp = inputItem.Properties.ServerTimestamp;
                                    }
                                    else if (Items.TryGetValue(item.Alias, out EItem aliasReference))
                                    {
                                        if (!tempList.Contains(aliasReference))
                                        {
                                            if (aliasReference.Properties.SourceTimestamp > item.Properties.SourceTimestamp)
                                            {
                                                item.Properties.Value = aliasReference.Properties.Value;
                                                item.Properties.SetQuality(aliasReference.Properties.GetQuality());
                                                item.Properties.SourceTimestamp = aliasReference.Properties.SourceTimestamp;
                                                item.Properties.ServerTimestamp = aliasReference.Properties.ServerTimestamp;

                                            }
                                        }
                                    }
                                }
                            }

                            // TCP: one snapshot payload holding all items.
                            Payload sparkplugB_payload = SparkplugB.InProcEncodeSnapshot(items, true);
                            return PublishBirthCertificate(topic, sparkplugB_payload.ToByteArray());
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                CheckForDisconnection(ex);
                WriteLog(ex);
            }
            return false;
        }

        #endregion

        #region Topic

        /// <summary>
        /// Makes a server ProgID usable as a single topic level by turning each slash into a
        /// backslash; for example, A/B.1 becomes A\B.1.
        /// </summary>
        private string ServerTopicLevel(EServer server)
        {
            return server.ProgID.Replace("/", "\\");
        }

        /// <summary>
        /// Azure topic: DefaultTopic, generated from ClientID the first time it is empty.
        /// </summary>
        public string DestinationTopicIotHub()
        {
            if (string.IsNullOrEmpty(DefaultTopic))
            {
                DefaultTopic = AzureIoT.GenerateTopic(ClientID);
            }
            return DefaultTopic;
        }

        /// <summary>
        /// Builds an MQTTJson topic: TopicPrefix plus a separator, then the selected levels of the
        /// item's directory path (all but the item itself), then TopicSuffix. Example with all
        /// flags on, separator shown as /, prefix ns=json and a path of computer PC1, server S,
        /// branch B and the item: ns=json/PC1/S/B.
        /// </summary>
        public string JsonDestinationTopic(EItem item)
        {
            string topic = TopicPrefix;
            if (!topic.EndsWith(MQTT_Library.MQTT.TopicSeparator))
            {
                topic += MQTT_Library.MQTT.TopicSeparator;
            }
            for (int i = 0; i < item.DirectoryPath.Count - 1; i++)
            {
                BrowseObject current = item.DirectoryPath[i];
                // A level is recognized by its resource type name containing Computer, Branch or
                // Server; no separator follows the last path level, and the suffix code adds one
                // if needed.
                if ((current.ResourceType.Name.Contains("Computer") && TopicIncludeComputerName) ||
                    (current.ResourceType.Name.Contains("Branch") && TopicIncludeBranches))
                {
                    topic += current.Name;
                    if (i != item.DirectoryPath.Count - 2)
                    {
                        topic += MQTT_Library.MQTT.TopicSeparator;
                    }
                }
                else if (current.ResourceType.Name.Contains("Server") && TopicIncludeServerName)
                {
                    // UA servers contribute their ProgID through ServerTopicLevel instead of their
                    // display name.
                    if (current.ResourceType.Name.Contains("UAServer"))
                    {
                        topic += ServerTopicLevel(item.Server);
                    }
                    else
                    {
                        topic += current.Name;
                    }
                    if (i != item.DirectoryPath.Count - 2)
                    {
                        topic += MQTT_Library.MQTT.TopicSeparator;
                    }
                }
            }
            if (!string.IsNullOrEmpty(TopicSuffix))
            {
                // The suffix is joined with exactly one separator.
                topic += topic.EndsWith(MQTT_Library.MQTT.TopicSeparator) ? TopicSuffix : "/" + TopicSuffix;
            }
            return topic;
        }

        /// <summary>
        /// A configured DefaultTopic, for example from the AmazonTopic option, is used for every
        /// item; otherwise the topic is built the same way as in JsonDestinationTopic.
        /// </summary>
        public string AmazonDestinationTopic(EItem item)
        {
            if (!string.IsNullOrEmpty(DefaultTopic))
            {
                return DefaultTopic;
            }
            else
            {
                string topic = TopicPrefix;
                if (!topic.EndsWith(MQTT_Library.MQTT.TopicSeparator))
                {
                    topic += MQTT_Library.MQTT.TopicSeparator;
                }
                for (int i = 0; i < item.DirectoryPath.Count - 1; i++)
                {
                    BrowseObject current = item.DirectoryPath[i];
                    if ((current.ResourceType.Name.Contains("Computer") && TopicIncludeComputerName) ||
                        (current.ResourceType.Name.Contains("Branch") && TopicIncludeBranches))
                    {
                        topic += current.Name;
                        if (i != item.DirectoryPath.Count - 2)
                        {
                            topic += MQTT_Library.MQTT.TopicSeparator;
                        }
                    }
                    else if (current.ResourceType.Name.Contains("Server") && TopicIncludeServerName)
                    {
                        if (current.ResourceType.Name.Contains("UAServer"))
                        {
                            topic += ServerTopicLevel(item.Server);
                        }
                        else
                        {
                            topic += current.Name;
                        }
                        if (i != item.DirectoryPath.Count - 2)
                        {
                            topic += MQTT_Library.MQTT.TopicSeparator;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(TopicSuffix))
                {
                    topic += topic.EndsWith(MQTT_Library.MQTT.TopicSeparator) ? TopicSuffix : "/" + TopicSuffix;
                }
                return topic;
            }
        }

        public void SetSparkplugBTopicAndPublishName(MqttItem mqtt, EItem item)
        {
            List<string> strings = new List<string>();
            if (TopicIncludeComputerName)
            {
                strings.Add(item.Server.Computer.BrowsePath);
            }
            if (TopicIncludeServerName)
            {
                strings.Add(ServerTopicLevel(item.Server));
            }
            if (TopicIncludeBranches)
            {
                for (int i = 0; i < item.DirectoryPath.Count - 1; i++)
                {
                    if (!item.DirectoryPath[i].ResourceType.BaseType.Name.ToString().Contains("Branch") &&
                        !item.DirectoryPath[i].ResourceType.BaseType.Name.ToString().Contains("EItem"))
                        continue;

                    string plus = item.DirectoryPath[i].Name;
                    if (item is UAItem && i == 2 && item.Server.Description == plus)
                    {
                        continue;
                    }
                    strings.Add(plus);
                }
            }
            if (!string.IsNullOrEmpty(TopicSuffix))
            {
                string[] split = TopicSuffix.Trim('/').Split(new string[] { MQTT_Library.MQTT.TopicSeparator }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < split.Length; i++)
                {
                    strings.Add(split[i]);
                }
            }
            if (!string.IsNullOrEmpty(TopicPrefix))
            {
                string[] split = TopicPrefix.Trim('/').Split(new string[] { MQTT_Library.MQTT.TopicSeparator }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < split.Length; i++)
                {
                    strings.Insert(i, split[i]);
                }
            }
            mqtt.Topic = string.Empty;
            mqtt.PublishName = string.Empty;
            for (int i = 0; i < strings.Count; i++)
            {
                string s = strings[i];
                if (i >= 4)
                {
                    mqtt.PublishName += (i == 4 ? string.Empty : MQTT_Library.MQTT.TopicSeparator) + s;
                }
                else
                {
                    if (i == 2)
                    {
                        mqtt.Topic += MQTT_Library.MQTT.TopicSeparator + "+";
                    }
                    mqtt.Topic += (i == 0 ? string.Empty : MQTT_Library.MQTT.TopicSeparator) + s;
                }
            }
            // Sets the alias as a name
            mqtt.PublishName += (string.IsNullOrEmpty(mqtt.PublishName) ? string.Empty : MQTT_Library.MQTT.TopicSeparator) + item.GetOriginalName;
        }

        public string SparkplugBDestinationTopicOLD(MqttItem mqtt_item, EItem item)
        {
            string topic = TopicPrefix;
            try
            {
                if (TopicIncludeComputerName)
                {

                    string computer = Environment.MachineName;
                    if (item.Server.Computer.IsLocal == false)
                        computer = item.Server.Computer.BrowsePath;

                    if (!string.IsNullOrEmpty(computer))
                    {
                        if (topic.Trim('/').Split('/').Count() == 2)
                        {
                            topic += topic.EndsWith("/") ? "+" : "/+";
                        }
                        topic += topic.EndsWith(MQTT_Library.MQTT.TopicSeparator) ? computer : "/" + computer;
                    }
                }
                if (TopicIncludeServerName)
                {
                    // Server PROG ID parsed into workable topic format
                    string prog_id = ServerTopicLevel(item.Server);
                    if (!string.IsNullOrEmpty(prog_id))
                    {
                        if (!prog_id.EndsWith(MQTT_Library.MQTT.TopicSeparator) && !prog_id.StartsWith(MQTT_Library.MQTT.TopicSeparator) && prog_id.Contains(MQTT_Library.MQTT.TopicSeparator))
                        {
                            prog_id = string.Format("{0}", prog_id);
                        }
                        if (topic.Trim('/').Split('/').Count() == 2)
                        {
                            topic += topic.EndsWith("/") ? "+" : "/+";
                        }
                        topic += topic.EndsWith("/") ? prog_id : "/" + prog_id;
                    }
                }

                if (TopicIncludeBranches)
                {
                    topic += topic.Split('/').Count() == 2 ? "/+" : "";
                    for (int i = 0; i < item.DirectoryPath.Count - 1; i++)
                    {
                        string plus = item.DirectoryPath[i].Name;

                        if (item.DirectoryPath[i].ResourceType.BaseType.Name.ToString() != "EBranch" &&
                            item.DirectoryPath[i].ResourceType.BaseType.Name.ToString() != "EItem")
                            continue;
                        if (item is UAItem && i == 2 && item.Server.Description == plus)
                        {
                            continue;
                        }
                        topic += topic.EndsWith("/") ? plus : "/" + plus;
                    }
                }
                if (!string.IsNullOrEmpty(TopicSuffix))
                {
                    topic += topic.Split('/').Count() == 2 ? "/+" : "";

                    topic += topic.EndsWith("/") ? TopicSuffix : "/" + TopicSuffix;
                }

                string publish_ready = topic;
                var ss = topic.Trim('/').Split('/');
                if (ss.Count() > 5)
                {
                    topic = string.Empty;
                    for (int i = 0; i < 5; i++)
                        topic += i > 0 ? (topic.EndsWith("/") ? ss[i] : "/" + ss[i]) : ss[i];

                    mqtt_item.PublishNamePrefix = publish_ready.Replace(topic, "")
                        .Trim('/');

                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return topic;
        }



        public string DestinationName(MqttItem mqtt_item, EItem item, string browsepath)
        {
            string name = "";
            try
            {
                if (!ItemUseName)
                {
                    string path = browsepath;
                    name += !string.IsNullOrEmpty(name) ? "." : "";
                    name += path;
                }
                else
                {
                    if (ItemUseComputerName)
                    {
                        name += Environment.MachineName;
                    }
                    if (ItemUseServerName)
                    {
                        string server = item.Server.ProgID;
                        if (!string.IsNullOrEmpty(server))
                        {
                            name += !string.IsNullOrEmpty(name) ? "." : "";
                            name += server;
                        }
                    }

                    string tag = item.GetOriginalName;
                    name += !string.IsNullOrEmpty(name) ? "." : "";
                    name += tag;
                    if (!string.IsNullOrEmpty(mqtt_item.PublishNamePrefix))
                    {
                        name = string.Format("{0}/{1}", mqtt_item.PublishNamePrefix, name);
                    }
                }
                return name;
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return item.GetOriginalName;
        }

        #endregion

        public void RequestBrokerConfiguration()
        {
            try
            {
                string payload = string.IsNullOrEmpty(OriginalStringOptions) ? Url : OriginalStringOptions;
                if (Publish("$CMD/Expert/RequestConfiguration", payload))
                {
                    WriteLog(true, "Sent packet to Topic\"{0}\" to broker \"{1}\"",
                        "$CMD/Expert/RequestConfiguration", Url);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        public void PublishDDeathCertificates(IEnumerable<MqttItem> items)
        {
            var groups = items.GroupBy(i => i.Topic);
            foreach (var group in groups)
            {
                if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                {
                    string topic = SparkplugB.ConvertToDDeathCommandTypeTopic(group.Key);
                    List<MqttItem> sparkmetrics = group.ToList();
                    Payload payload = SparkplugB.InProcEncodeDDeathPayload();
                    // Needs to be sent with 0QoS
                    if (Publish(topic, payload, (byte)MqttQoSLevel.AtMostOnceDelivery, true))
                    {
                        WriteLog(true, "Published death certificate to \"" + topic + "\"");
                    }
                    else
                    {
                        WriteLog(true, "Could not published death certificate to \"" + topic + "\"");
                    }

                }
            }
        }

        #endregion Publish Packets

        #region Thread Logic

        [NonSerialized] private Thread ListeningThread;

        /// <summary>
        /// Initializes MqttConnection's listener thread and waits for a response from the broker
        /// </summary>
        private void InitializeListenerThread()
        {
            ListeningThread = IsUDP ? new Thread(UDP_ListenerThread) : new Thread(ListenerThread);
            if (!ListeningThread.IsAlive)
            {
                ListeningThread.Start();
            }
        }

        private void UDP_ListenerThread()
        {
            try
            {
                do
                {
                    UdpReceiveResult datagram = ServerNetworkStream.UdpClient.ReceiveAsync().Result;
                    PublisherResponses(datagram.Buffer);
                } while (Connected == true);
            }
            catch (ArgumentNullException ane)
            {
                WriteLog(ane);
            }
            catch (SocketException se)
            {
                WriteLog(se);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            WriteLog(true, "Listening Thread Exited");
            Connected = false;
            SubscribedTopics.Clear();
            State = ServerState.Reconnecting;
        }

        /// <summary>
        /// Used as the qMqttconnection listener thread
        /// </summary>
        private void ListenerThread()
        {
            try
            {
                WriteLog(true, "Listening Thread Started...");

                byte[] buffer = new byte[MaxBufferSize];
                // holds a partial packet left over from the previous read
                byte[] fragment = null;

                do
                {
                    int byteRead;
                    int offset = fragment == null ? 0 : fragment.Count();
                    byteRead = buffer.Count() - offset;
                    if (ServerNetworkStream.CanRead())
                    {
                        int bytesRead = ServerNetworkStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        last_read_time = last_read_time ?? new Stopwatch();
                        last_read_time.Reset();
                        last_read_time.Start();

                        List<byte> full_data = new List<byte>();

                        if ((fragment != null) && (fragment.Count() > 0))
                        {
                            full_data.AddRange(fragment);
                        }
                        full_data.AddRange(buffer.Take(bytesRead));
                        fragment = PublisherResponses(full_data.ToArray());
                        full_data.Clear();
                    }
                    else
                    {
                        WriteLog(true, "ListenerThread: Listener can't read ...");
                    }
                    // eliminate overflow in the buffer - ensures that old values are not coppied over in the buffer
                    Array.Clear(buffer, 0, buffer.Length);

                } while (Connected == true);
            }
            catch (ArgumentNullException ane)
            {
                WriteLog(ane);
            }
            catch (SocketException se)
            {
                WriteLog(se);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            WriteLog(true, "Listening Thread Exited");
            Connected = false;
            SubscribedTopics.Clear();
        }

        private byte[] PublisherResponses(byte[] buffer)
        {
            List<byte[]> packets = MQTT_Library.MQTT.SeparateVariedPackets(buffer);
            for (int i = 0; i < packets.Count; i++)
            {
                if (i == packets.Count - 1 && MQTT_Library.MQTT.CheckPacketFragment(packets[i]))
                {
                    return packets[i];
                }
                int idx = i;
                new Thread(delegate ()
                {
                    PublisherCommandSwitch(packets[idx]);
                })
                { IsBackground = true }.Start();
            }
            return null;
        }

        private void PublisherCommandSwitch(byte[] mqtt_packet)
        {
            if (mqtt_packet.Count() == 0)
            {
                return;
            }
            switch (mqtt_packet[0] & 0xf0) // strip low bits.
            {
                // Connect acknowledge packet
                case 0x20:
                    Connected = ConnectAcknowledgement(mqtt_packet);
                    break;

                // Publish acknowledge packet
                case 0x40:
                    PublishAcknowledge(mqtt_packet);
                    break;

                // Publish received
                case 0x50:
                    PublishReceived(mqtt_packet);
                    break;

                // Publish release
                case 0x60:
                    PUBREL_ID = MQTT_Library.MQTT.GetPacketID(mqtt_packet);
                    break;

                // Publish complete
                case 0x70:
                    PublishComplete(mqtt_packet);
                    break;

                // Publish Packet
                case 0x30:
                    RespondToPublishPacket(mqtt_packet);
                    break;

                // Ping response packet
                case 0xD0:
                    ping_response = true;
                    break;

                // Subscribe acknowledge packet
                case 0x90:
                    SubscribeAcknowledge(mqtt_packet);
                    break;
                default:
                    break;
            }
        }

        private void SubscribeAcknowledge(byte[] buffer)
        {
            ushort packetid = MQTT_Library.MQTT.GetPacketID(buffer);
            SUBACK_ID = packetid;
            if (packetid > 0 && PacketIDCollection.Contains(packetid))
            {
                Console.WriteLine("Transaction complete: Subscription packet acknowledged");
                PacketIDCollection.Remove(packetid);

                if (PendingAddedTopics.ContainsKey(packetid))
                {
                    string topic = PendingAddedTopics[packetid];
                    if (!SubscribedTopics.Contains(topic))
                    {
                        SubscribedTopics.Add(topic);
                        WriteLog("Successfully subscribed to topic \"{0}\"", topic);
                        Console.WriteLine("{1} | Added {0} from MQTT Server's subscriptions list", topic, DateTime.Now);
                    }
                    PendingAddedTopics.Remove(packetid);
                    Console.WriteLine("{1} | Removed {0} from MQTT Server's PendingAddedTopics list", topic, DateTime.Now);
                }
            }
        }

        private void RespondToPublishPacket(byte[] buffer)
        {
            // Parse publish packet (qos already checked)
            MQTT_Library.MQTT.PublishPacket packet = new MQTT_Library.MQTT.PublishPacket(buffer);
            if (packet.QualityOfService == (byte)MqttQoSLevel.AtLeastOnceDelivery)
            {
                SendPublishAcknowledgement((ushort)packet.PacketIdentifier);
            }
            else if (packet.QualityOfService == (byte)MqttQoSLevel.ExactlyOnceDelivery)
            {
                SendPublishReceive((ushort)packet.PacketIdentifier);
            }

            // Respond to Expert Specific publish topics
            string topic = (string)packet.Topic;
            switch (ServiceType)
            {
                case MQTT_Library.MQTT.ServiceType.SparkplugB:
                    if (topic == TestTopic)
                    {
                        Payload payload = SparkplugB.InProcStringDecode(packet.Payload());
                        PingMessage = SparkplugB.InProcStringDecode(payload);
                    }
                    else
                    {
                        RespondToSparkplugBCommandPublishes(packet);
                    }
                    break;
                case MQTT_Library.MQTT.ServiceType.MQTTJson:
                case MQTT_Library.MQTT.ServiceType.OPCExpert:
                    if (topic == TestTopic)
                    {
                        Dictionary<string, object> dict;
                        if (packet.PayloadAsString().JsonTryParseTo(out dict))
                        {
                            object value;
                            if (dict.TryGetValue("Value",out value))
                            {
                                PingMessage = value.ToString();
                            }
                        }
                    }
                    else if (packet.Topic.StartsWith(MqttJson.Namespace))
                    {
                        RespondToMqttJsonCommandPublishes(packet);
                    }
                    else
                    {
                        ExpertCommandSwitch(packet);
                    }
                    break;
                case MQTT_Library.MQTT.ServiceType.AzureIoTHub:
                case MQTT_Library.MQTT.ServiceType.AzureIoTGateway:
                    // Uses qos level2  https://docs.microsoft.com/en-us/azure/iot-hub/iot-hub-mqtt-support#receiving-cloud-to-device-messages

                    if (topic.Contains("devicebound"))
                    {
                        string device_name = AzureIoT.CloudTopicDeviceName(topic);
                        Console.WriteLine($"{DateTime.Now} | Received cloud message from topic \"{topic}\"");
                        foreach (KeyValuePair<string, string> pair in AzureIoT.C2DProperties(topic))
                        {
                            Console.WriteLine($"{DateTime.Now} | Device \"{device_name}\" property \"{pair.Key}\" : \"{pair.Value}\"");
                        }
                        Console.WriteLine($"{DateTime.Now} | Message body says \"{packet.PayloadAsString()}\"");
                    }
                    break;
                default:
                    ExpertCommandSwitch(packet);
                    break;
            }
        }

        private void ExpertCommandSwitch(MQTT_Library.MQTT.PublishPacket packet)
        {
            WriteLog("Received {0}", (string[])packet.Topic);

            switch ((string)packet.Topic)
            {
                case "$CMD/RequestBufferIndex":
                    break;

                case "$CMD/ConfirmBufferIndex":
                    int pos;
                    if (int.TryParse(packet.PayloadAsString(), out pos))
                    {
                        WriteLog("Received \"{0}\" with a value of \"{1}\"", "$CMD/ConfirmBufferIndex", pos);
                        if (pos >= 0)
                        {
                            LastMessageNumber = pos;
                        }
                    }
                    break;
                case "$CMD/RequestBrowse":
                    break;

                case "$CMD/RespondBrowse":
                    break;

                case "$CMD/Expert/RequestConfiguration":

                    break;

                case "$CMD/Expert/RespondConfiguration":
                    BrokerIsExpert = true;
                    WriteLog(true, "Broker \"{0}\" is an Expert MQTT Broker", Url);
                    var payload_string = packet.PayloadAsString();
                    WriteLog(true, "Broker responded to ConfigurationRequest with \"{0}\"", payload_string);

                    if (LastMessageNumber < 0)
                    {
                    }
                    var payload = "";
                    if (Publish("$CMD/RequestBufferIndex", payload))
                    {
                        WriteLog(true, "Published packet to Topic\"{0}\" with payload \"{1}\" to broker \"{2}\"",
                            "$CMD/RequestBufferIndex", payload, Url);
                    }

                    break;

                case "$CMD/Expert/RequestTopicPrivitization":
                    break;

                case "$CMD/Expert/ConfirmTopicPrivitization":
                    break;
            }
        }

        private void RespondToMqttJsonCommandPublishes(MQTT_Library.MQTT.PublishPacket packet)
        {
            string command = MqttJson.GetCommand((string)packet.Topic);
            switch (command)
            {
                case "REBIRTH":
                case "POLL":
                    MqttJson.RebirthRequest request;
                    if (packet.PayloadAsString().JsonTryParseTo(out request))
                    {
                        WriteLog(true, "Received rebirth request from Client ID: \"" + request.Client + "\" on computer \"" + request.Computer + "\"");
                        WriteEventLog("Received rebirth request from Client ID: \"" + request.Client + "\" on computer \"" + request.Computer + "\"");
                    }
                    PublishBirthCertificate(Items.Values.ToList());
                    break;
            }
        }

        private void RespondToSparkplugBCommandPublishes(MQTT_Library.MQTT.PublishPacket packet)
        {
            string message_type = SparkplugB.GetMessageType((string)packet.Topic);
            switch (message_type)
            {
                case "NCMD":
                    RestpondToNCMDProtobuf(packet);
                    break;
                case "DCMD":
                    RespondToDCMDProtobuf(packet);
                    break;
                case "NBIRTH":
                    // Nothing
                    break;
                case "DBIRTH":
                    // Nothing
                    break;
                case "STATE":
                    WriteEventLog($"Received STATE message from \"{(string)packet.Topic}\"");
                    string client_id = SparkplugB.GetScadaHostIdentifier((string)packet.Topic);
                    if (ScadaHostClients != null && ScadaHostClients.ContainsKey(client_id))
                    {
                        ScadaHostClients[client_id] = packet.PayloadAsString().ToLower().Equals("online");
                        WriteEventLog("Client \"{0}\" state set to \"{1}\"", client_id, packet.PayloadAsString());
                    }
                    break;
                default:
                    break;
            }
        }

        public bool SubscribeToTopic(string topic, ushort packet_id)
        {
            try
            {
                byte[] packet = MQTT_Library.MQTT.SubscribePacket(topic, packet_id);

                if (WriteToNetworkStream(packet))
                {
                    PacketIDCollection.Add(packet_id);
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
        /// Subscribes a single topic on the MQTT broker.
        /// </summary>
        /// <param name="topic"></param>
        public void SubscribeToTopic(string topic)
        {
            ushort packet_id = GetPacketID();
            PendingAddedTopics.Add(packet_id, topic);
            WriteLog(true, "Attempting to subscribed to topic \"{0}\"", topic);
            Stopwatch wait = new Stopwatch();
            wait.Start();
            do
            {
                if (SubscribeToTopic(topic, packet_id))
                {
                    Thread.Sleep(250);
                    if (SUBACK_ID == packet_id)
                    {
                        SUBACK_ID = 0;
                        break;
                    }
                    if (wait.Elapsed > TimeSpan.FromMilliseconds(3000))
                    {
                        lock (pending_topics_lock)
                        {
                            if (PendingAddedTopics.ContainsKey(packet_id))
                            {
                                PendingAddedTopics.Remove(packet_id);
                            }
                            packet_id = GetPacketID();
                            PendingAddedTopics[packet_id] = topic;
                        }
                    }
                }
            } while (wait.Elapsed < TimeSpan.FromMilliseconds(SubscribeTimeout));
        }

        private bool WaitForSubscribeAcknowdlegement(short packet_id)
        {
            Stopwatch wait = new Stopwatch();
            wait.Start();
            while (wait.Elapsed < TimeSpan.FromMilliseconds(SubscribeTimeout))
            {
                if (SUBACK_ID == packet_id)
                {
                    SUBACK_ID = 0;
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        private bool WaitForSignOfLife()
        {
            try
            {
                Stopwatch wait = new Stopwatch();
                wait.Start();
                do
                {
                    if (ping_response)
                    {
                        return true;
                    }
                    Thread.Sleep(PingResponseWaitInterval);
                } while (wait.Elapsed < TimeSpan.FromMilliseconds(PingRequestTimeout));
                Console.WriteLine("{0} | Ping Response not received within {1} milliseconds", DateTime.Now.ToString(), PingRequestTimeout);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return false;
        }

        private bool SendPublishAcknowledgement(ushort packet_id)
        {
            byte[] packet = MQTT_Library.MQTT.PublishAcknowledgementPacket(packet_id);
            return (WriteToNetworkStream(packet));
        }

        private bool SendPublishReceive(ushort packet_id)
        {
            byte[] packet = MQTT_Library.MQTT.PublishReceivedPacket(packet_id);
            if (WriteToNetworkStream(packet) && WaitForPublishRelease(packet_id))
            {
                return WriteToNetworkStream((byte[])new MQTT_Library.MQTT.PublishCompletePacket(packet_id));
            }
            return false;
        }

        public void UnsubscribeFromTopic(string topic, ushort packet_id)
        {
            try
            {
                topic = SparkplugB.ConvertToWildCardTopic(topic);
                byte[] packet = MQTT_Library.MQTT.UnsubscribePacket(topic, packet_id);

                if (WriteToNetworkStream(packet))
                {
                    PacketIDCollection.Add(packet_id);
                    WriteLog(true, "Unsubscribe packet for topic \"{0}\" published to broker", topic);
                }
                else
                {
                    WriteLog(true, "Could not publish Unsubscribe packet for topic \"{0}\"", topic);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        public void UnsubscribeFromTopic(string topic)
        {
            UnsubscribeFromTopic(topic, GetPacketID());
        }

        private void RestpondToNCMDProtobuf(MQTT_Library.MQTT.PublishPacket packet)
        {
            try
            {
                Payload sparkplugB_payload = Payload.Parser.ParseFrom(packet.Payload());
                foreach (var metric in sparkplugB_payload.Metrics)
                {
                    if (string.IsNullOrEmpty(metric.Name))
                        continue;

                    switch (metric.Name)
                    {
                        case "Node Control/Rebirth":
                            WriteLog(true, "Received Rebirth Request from topic \"{0}\"", (string[])packet.Topic);
                            {
                                if (Subscriptions.Any())
                                {
                                    if (SendBirthCertificateByTopic((string)packet.Topic))
                                    {
                                        WriteLog(true, $"Successfully published Birth Certificate for \"{packet.Topic}\"");
                                    }
                                    else
                                    {
                                        WriteLog(true, $"Could not successfully publish Birth Certificate for \"{packet.Topic}\"");
                                    }
                                }
                                else
                                {
                                    PublishBirthCertificate(Items.Values.ToList());
                                }
                            }
                            break;
                        case "Node Control/Reboot":

                            break;
                        case "Node Control/Next Server":

                            break;
                        case "Node Control/Scan rate":

                            break;
                        case "Properties/Hardware Make":

                            break;
                        case "Properties/Hardware Model":

                            break;
                        case "Properties/OS":

                            break;
                        case "Properties/OS Version":

                            break;
                    }
                }

            }
            catch (Exception e)
            {
                CheckForDisconnection(e);
                WriteLog("RespondToNCMD: " + e.Message);
            }
        }

        private void RespondToDCMDProtobuf(MQTT_Library.MQTT.PublishPacket packet)
        {
            try
            {
                Payload sparkplugB_payload = Payload.Parser.ParseFrom(packet.Payload());
                List<ItemContainer> metrics = new List<ItemContainer>();
                bool rebirthstatus;
                foreach (var metric in sparkplugB_payload.Metrics)
                {
                    if (string.IsNullOrEmpty(metric.Name))
                        continue;

                    switch (metric.Name)
                    {
                        case "Device Control/Rebirth":
                            WriteLog(true, $"Recevied Rebirth Request from \"{ (string)packet.Topic}\"");
                            var datamessage = SparkplugB.GetMetricValue(metric);
                            if (datamessage is bool)
                            {
                                rebirthstatus = (bool)datamessage;
                                if (rebirthstatus)
                                {
                                    if (Subscriptions.Any())
                                    {
                                        if (SendBirthCertificateByTopic((string)packet.Topic))
                                        {
                                            WriteLog(true, $"Successfully published Birth Certificate for \"{packet.Topic}\"");
                                        }
                                        else
                                        {
                                            WriteLog(true, $"Could not successfully publish Birth Certificate for \"{packet.Topic}\"");
                                        }
                                    }
                                    else
                                    {
                                        PublishBirthCertificate(Items.Values.ToList());
                                    }
                                }
                            }
                            break;
                        case "Device Control/Reboot":

                            break;
                        case "Device Control/Scan rate":

                            break;
                        case "Properties/Hardware Make":

                            break;
                        case "Properties/Hardware Model":

                            break;
                        case "Properties/FW":

                            break;
                        default:
                            ItemContainer result;
                            if (FetchItemContainer(metric, out result))
                            {
                                metrics.Add(result);
                            }
                            break;
                    }
                }
                if (EnableWriting && metrics.Any())
                {
                    DestinationItemUpdate(metrics);
                }
            }
            catch (Exception e)
            {
                CheckForDisconnection(e);
                WriteLog(e);
            }
        }

        private bool FetchItemContainer(Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric metric, out ItemContainer container)
        {
            container = null;
            string alias = $"{metric.Name:D5}";
            foreach (var item in Items)
            {
                MqttItem target = item.Value as MqttItem;
                if ((target != null && target.PublishName == metric.Name) || item.Value.Alias == alias)
                {
                    object value = SparkplugB.GetMetricValue(metric);
                    uint quality = SparkplugB.GetMetricQuality(metric);
                    DateTime timestamp = SparkplugB.GetMetricTimestamp(metric);

                    container = new ItemContainer(item.Value, value, quality, timestamp);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region EServer Functions

        private Dictionary<string, string> ParseStringOptions(string options)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                foreach (var option in options.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    string[] split = option.Split(new char[] { ':' }, 2);
                    if (split.Count() == 2)
                    {
                        dict[split[0]] = split[1];
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return dict;
        }

        /// <summary>
        /// Parse String Options that come in the format
        /// {Key1}:{Value1}\r\n
        /// {Key2}:{Value2}\r\n
        /// </summary>
        /// <param name="options"></param>
        public void UpdateSettings(string options)
        {
            try
            {
                OriginalStringOptions = options;
                UpdateSettings(ParseStringOptions(OriginalStringOptions));
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        public void UpdateSettings(CommonInterfaces.Utilities.ServerInfo serverInfo)
        {
            if (serverInfo.NewOptions != null)
            {
                UpdateSettings(serverInfo.NewOptions);
            }
            else
            {
                UpdateSettings(serverInfo.Options);
            }
        }

        public void UpdateSettings(Dictionary<string, string> options)
        {
            try
            {
                OriginalOptionsDictionary = options;

                #region Server Options

                if (options.ContainsKey("OriginalStringOptions"))
                {
                    OriginalStringOptions = options["OriginalStringOptions"];
                }
                if (options.ContainsKey("Username"))
                {
                    Username = options["Username"];
                }
                if (options.ContainsKey("Password"))
                {
                    Password = options["Password"];
                }

                int port;
                if (options.ContainsKey("Port") && Int32.TryParse(options["Port"], out port))
                {
                    Port = port;
                }

                bool tls;

                if (options.ContainsKey("TLS") && bool.TryParse(options["TLS"], out tls))
                {
                    TLS = tls;
                }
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
                if (options.ContainsKey("DefaultTopic"))
                {
                    DefaultTopic = options["DefaultTopic"];
                }
                if (options.ContainsKey("URL"))
                {
                    UrlWithoutPort = options["URL"];
                }
                if (options.ContainsKey("SparkplugBFormat") && bool.TryParse(options["SparkplugBFormat"], out tls))
                {
                    SparkplugBFormat = tls;
                }
                if (options.ContainsKey("TopicIncludeComputerName") && bool.TryParse(options["TopicIncludeComputerName"], out tls))
                {
                    TopicIncludeComputerName = tls;
                }
                if (options.ContainsKey("TopicIncludeServerName") && bool.TryParse(options["TopicIncludeServerName"], out tls))
                {
                    TopicIncludeServerName = tls;
                }
                if (options.ContainsKey("TopicIncludeBranches") && bool.TryParse(options["TopicIncludeBranches"], out tls))
                {
                    TopicIncludeBranches = tls;
                }
                if (options.ContainsKey("TopicPrefix"))
                {
                    TopicPrefix = options["TopicPrefix"];
                }
                if (options.ContainsKey("TopicSuffix"))
                {
                    TopicSuffix = options["TopicSuffix"];
                }
                if (options.ContainsKey("EnableWriting") && bool.TryParse(options["EnableWriting"], out tls))
                {
                    EnableWriting = tls;
                }
                if (options.ContainsKey("ItemUseComputerName") && bool.TryParse(options["ItemUseComputerName"], out tls))
                {
                    ItemUseComputerName = tls;
                }
                if (options.ContainsKey("ItemUseServerName") && bool.TryParse(options["ItemUseServerName"], out tls))
                {
                    ItemUseServerName = tls;
                }
                if (options.ContainsKey("ItemUseName") && bool.TryParse(options["ItemUseName"], out tls))
                {
                    ItemUseName = tls;
                }
                int time_milisecs;
                if (options.ContainsKey("LastContactTimeout") && Int32.TryParse(options["LastContactTimeout"], out time_milisecs))
                {
                    LastContactTimeout = time_milisecs;
                }
                if (options.ContainsKey("PingRequestTimeout") && Int32.TryParse(options["PingRequestTimeout"], out time_milisecs))
                {
                    PingRequestTimeout = time_milisecs;
                }
                if (options.ContainsKey("IdleReconnect") && bool.TryParse(options["IdleReconnect"], out tls))
                {
                    IdleReconnect = tls;
                }
                if (options.ContainsKey("IdleTimeout") && Int32.TryParse(options["IdleTimeout"], out time_milisecs))
                {
                    IdleTimeout = time_milisecs;
                }
                if (options.ContainsKey("MaxItemAge") && Int32.TryParse(options["MaxItemAge"], out time_milisecs))
                {
                    MaxItemAge = time_milisecs;
                }
                if (options.ContainsKey("ClientID"))
                {
                    ClientID = options["ClientID"];
                }
                if (options.ContainsKey("PublishQoS"))
                {
                    switch (options["PublishQoS"])
                    {
                        case "0":
                            PublishQoS = (byte)MqttQoSLevel.AtMostOnceDelivery;
                            break;
                        case "1":
                            PublishQoS = (byte)MqttQoSLevel.AtLeastOnceDelivery;
                            break;
                        case "2":
                            PublishQoS = (byte)MqttQoSLevel.ExactlyOnceDelivery;
                            break;
                        default:
                            PublishQoS = (byte)MqttQoSLevel.AtLeastOnceDelivery;
                            break;
                    }
                }
                if (options.ContainsKey("BirthCertificateQoS"))
                {
                    switch (options["BirthCertificateQoS"])
                    {
                        case "0":
                            BirthCertificateQoS = (byte)MqttQoSLevel.AtMostOnceDelivery;
                            break;
                        case "1":
                            BirthCertificateQoS = (byte)MqttQoSLevel.AtLeastOnceDelivery;
                            break;
                        case "2":
                            BirthCertificateQoS = (byte)MqttQoSLevel.ExactlyOnceDelivery;
                            break;
                        default:
                            BirthCertificateQoS = (byte)MqttQoSLevel.AtLeastOnceDelivery;
                            break;
                    }
                }
                // KeepAlive interval in seconds
                if (options.ContainsKey("KeepAlive") && Int32.TryParse(options["KeepAlive"], out time_milisecs))
                {
                    KeepAlive = MQTT_Library.MQTT.TwoByte.Write(time_milisecs);
                }
                if (options.ContainsKey("GroupID"))
                {
                    GroupID = options["GroupID"];
                }

                string historical;
                string IsUDP_str;
                string AddTunnel = string.Empty;

                if (options.ContainsKey("ServiceType"))
                {
                    MQTT_Library.MQTT.ServiceType temp;
                    if (Enum.TryParse(options["ServiceType"], out temp))
                    {
                        ServiceType = temp;
                    }
                    else
                    {
                        switch (options["ServiceType"])
                        {
                            case "IoTHub":
                                ServiceType = MQTT_Library.MQTT.ServiceType.AzureIoTHub;
                                break;
                            case "IoTGateway":
                                ServiceType = MQTT_Library.MQTT.ServiceType.AzureIoTGateway;
                                break;
                            case "AmazonWebSerives":
                            case "AmazonWebServices":
                                ServiceType = MQTT_Library.MQTT.ServiceType.AmazonWebServices;
                                break;
                            default:
                                ServiceType = MQTT_Library.MQTT.ServiceType.SparkplugB;
                                break;
                        }

                    }
                }

                if (options.TryGetValue("PublishHistorical", out historical))
                {
                    bool bhistorical;
                    if (bool.TryParse(historical, out bhistorical))
                    {
                        PublishHistorical = bhistorical;
                    }
                }
                if (options.TryGetValue("IsUDP", out IsUDP_str))
                {
                    bool bIsUDP;
                    if (bool.TryParse(IsUDP_str, out bIsUDP))
                    {
                        IsUDP = bIsUDP;
                    }
                }
                if (options.TryGetValue("AddTunnelInfo", out AddTunnel))
                {
                    bool bTunnel;
                    if (bool.TryParse(AddTunnel, out bTunnel))
                    {
                        AddTunnelInfo = bTunnel;
                    }
                }
                if (options.ContainsKey("AmazonTopic"))
                {
                    DefaultTopic = options["AmazonTopic"];
                }
                bool _bAlias;
                if (options.ContainsKey("bAlias") && bool.TryParse(options["bAlias"], out _bAlias))
                {
                    bAlias = _bAlias;
                }
                if (options.ContainsKey("bDatatype") && bool.TryParse(options["bDatatype"], out _bAlias))
                {
                    bDatatype = _bAlias;
                }
                if (options.ContainsKey("bDescription") && bool.TryParse(options["bDescription"], out _bAlias))
                {
                    bDescription = _bAlias;
                }
                if (options.ContainsKey("bItemID") && bool.TryParse(options["bItemID"], out _bAlias))
                {
                    bItemID = _bAlias;
                }
                if (options.ContainsKey("bName") && bool.TryParse(options["bName"], out _bAlias))
                {
                    bName = _bAlias;
                }
                if (options.ContainsKey("bPath") && bool.TryParse(options["bPath"], out _bAlias))
                {
                    bPath = _bAlias;
                }
                if (options.ContainsKey("bQuality") && bool.TryParse(options["bQuality"], out _bAlias))
                {
                    bQuality = _bAlias;
                }
                if (options.ContainsKey("bServerTimestamp") && bool.TryParse(options["bServerTimestamp"], out _bAlias))
                {
                    bServerTimestamp = _bAlias;
                }
                if (options.ContainsKey("bSourceTimestamp") && bool.TryParse(options["bSourceTimestamp"], out _bAlias))
                {
                    bSourceTimestamp = _bAlias;
                }
                if (options.ContainsKey("bValue") && bool.TryParse(options["bValue"], out _bAlias))
                {
                    bValue = _bAlias;
                }
                if (options.ContainsKey("bWriteable") && bool.TryParse(options["bWriteable"], out _bAlias))
                {
                    bWriteable = _bAlias;
                }
                if (options.ContainsKey("AliasAttribute"))
                {
                    AliasAttribute = options["AliasAttribute"];
                }

                #endregion

                if (options.ContainsKey("DatatypeAttribute"))
                {
                    DatatypeAttribute = options["DatatypeAttribute"];
                }
                if (options.ContainsKey("DescriptionAttribute"))
                {
                    DescriptionAttribute = options["DescriptionAttribute"];
                }
                if (options.ContainsKey("ItemIDAttribute"))
                {
                    ItemIDAttribute = options["ItemIDAttribute"];
                }
                if (options.ContainsKey("NameAttribute"))
                {
                    NameAttribute = options["NameAttribute"];
                }
                if (options.ContainsKey("PathAttribute"))
                {
                    PathAttribute = options["PathAttribute"];
                }
                if (options.ContainsKey("QualityAttribute"))
                {
                    QualityAttribute = options["QualityAttribute"];
                }
                if (options.ContainsKey("ServerTimestampAttribute"))
                {
                    ServerTimestampAttribute = options["ServerTimestampAttribute"];
                }
                if (options.ContainsKey("SourceTimestampAttribute"))
                {
                    SourceTimestampAttribute = options["SourceTimestampAttribute"];
                }
                if (options.ContainsKey("ValueAttribute"))
                {
                    ValueAttribute = options["ValueAttribute"];
                }
                if (options.ContainsKey("WriteableAttribute"))
                {
                    WriteableAttribute = options["WriteableAttribute"];
                }
                PopulateJsonAttributes();

                if (ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTHub ||
                    ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTGateway)
                {
                    DefaultTopic = TopicPrefix;
                }
                else if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB)
                {
                    string prefix = !string.IsNullOrEmpty(TopicPrefix) || ServiceType != MQTT_Library.MQTT.ServiceType.SparkplugB ? TopicPrefix : "spBv1.0";
                    TopicPrefix = prefix;

                    var original_separation = (prefix).TrimEnd('/').Split('/');
                    // If they choose a namespace using a deviceid using a nodeid && they want to include the nodeid -> spBv1.0/NodeID/DeviceID/nodeid 
                    // Add the node id into the device for the topic to work
                    if (TopicIncludeComputerName)
                    {
                        if (original_separation.Count() < 2)
                        {
                            prefix += prefix.EndsWith("/") ? Environment.MachineName : "/" + Environment.MachineName;
                        }
                        else
                        {
                            prefix += prefix.EndsWith("/") ? $"+/{Environment.MachineName}" : $"/+/{Environment.MachineName}";
                        }
                    }
                    DefaultTopic = prefix;
                }
                else if (ServiceType == MQTT_Library.MQTT.ServiceType.MQTTJson)
                {
                    string prefix = !string.IsNullOrEmpty(TopicPrefix) || ServiceType != MQTT_Library.MQTT.ServiceType.MQTTJson ? TopicPrefix : "ns=json";
                    TopicPrefix = prefix;

                    var original_separation = (prefix).TrimEnd('/').Split('/');
                    // If they choose a namespace using a deviceid using a nodeid && they want to include the nodeid -> spBv1.0/NodeID/DeviceID/nodeid 
                    // Add the node id into the device for the topic to work
                    if (TopicIncludeComputerName)
                    {
                        if (original_separation.Count() < 2)
                        {
                            prefix += prefix.EndsWith("/") ? Environment.MachineName : "/" + Environment.MachineName;
                        }
                        else
                        {
                            prefix += prefix.EndsWith("/") ? $"+/{Environment.MachineName}" : $"/+/{Environment.MachineName}";
                        }
                    }
                    DefaultTopic = prefix;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

        }

        #region WriteLog

        public void WriteEventLog(string message)
        {
            WriteEventLog(message, null);
        }

        public void WriteEventLog(string format, params object[] obj)
        {
            WriteEventLog(Resources.ResourceInfo.Level.Information, format, obj);
        }

        public void WriteEventLog(ResourceInfo.Level info_level, string format)
        {
            WriteEventLog(info_level, format, null);
        }

        public void WriteEventLog(ResourceInfo.Level info_level, string format, params object[] obj)
        {
            string msg = obj == null ? format : string.Format(format, obj);
            if (_last_queued_message == msg) return;

            var resource = new Resources.ResourceInfo(UserFriendlyName, Computer?.UserFriendlyName);
            resource.Source = GetType().Name;
            resource.MessageLevel = info_level;
            resource.ErrorCode = 0x87000000;
            resource.Description = msg;
            this.ResourceInfo.EnqueueIfUnique(resource);
            SendMessage();

            _last_queued_message = msg;
        }

        private string _last_queued_message;

        private void InitializeLogTracker()
        {
            try
            {
                if (Logger == null)
                {
                    _logger_instanceid = _logger_instanceid ?? Guid.NewGuid().ToString().Substring(0, 8);
                    Logger = Logging.LogManager.GetLogger(_logger_instanceid);
                }
                if (Logger.Initialized == false)
                {
                    Logger.LoggingLevel = LogFilter;
                    Logger.Initialize("Log Files/OPC Expert MQTT Publisher", $"{typeof(MqttServerPublisher).Name}.{_logger_instanceid}");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public void WriteLog(System.Exception exception)
        {
            try
            {
                InitializeLogTracker();
                var msg = string.Format("{0} - {1} : {2}", new StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message);
                Logger.WriteError(msg);
                Console.WriteLine(msg);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static bool ConsoleLogging { get; set; } = true;

        public void WriteLog(string format, params object[] obj)
        {
            WriteLog(false, format, obj);
        }

        public void WriteLog(bool log, string format, params object[] obj)
        {
            try
            {
                if (ConsoleLogging == false)
                {
                    return;
                }
                string msg = (obj != null && obj.Length > 0) ? string.Format(format, obj) : format;
                if (log)
                {
                    InitializeLogTracker();
                    Logger.WriteInfo(msg);
                }
                Console.WriteLine(msg);
            }
            catch (Exception e)
            {
                Console.WriteLine("WriteLog: " + e.Message);
            }
        }

        private static string GetLogPath()
        {
            string relative_path = Path.Combine("Log Files", "OPC Expert MQTT Server");

            // If path is relative. take it from the current executing directory
            if (Path.IsPathRooted(relative_path) != true)
            {
                System.UriBuilder uri = new System.UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // executing assembly is in a "bin" folder with the relative path being in a sibling folder.
                string exedir = Path.GetDirectoryName(path);
                exedir = Directory.GetParent(exedir).FullName;

                relative_path = Path.Combine(exedir, relative_path);
            }
            Directory.CreateDirectory(relative_path);


            // return the complete log
            return Path.Combine(relative_path, typeof(MqttServerPublisher).Name + ".log");
        }

        #endregion

        #endregion

        #region IXmlSerializable functions

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Server info
            Alias = reader.GetAttribute("Alias");
            Url = reader.GetAttribute("URL");
            UserFriendlyName = reader.GetAttribute("Name");
            ProgID = reader.GetAttribute("ProgID");

            // MQTT info
            UrlWithoutPort = reader.GetAttribute("UrlWithoutPort");

            if (!string.IsNullOrEmpty(reader.GetAttribute("Username"))) Username = reader.GetAttribute("Username");
            if (!string.IsNullOrEmpty(reader.GetAttribute("Password"))) Password = reader.GetAttribute("Password");

            if (!string.IsNullOrEmpty(reader.GetAttribute("ClientID"))) ClientID = reader.GetAttribute("ClientID");
            if (!string.IsNullOrEmpty(reader.GetAttribute("TLS"))) TLS = reader.GetAttribute("TLS") == "True";
            int port;
            if (!string.IsNullOrEmpty(reader.GetAttribute("Port")) && Int32.TryParse(reader.GetAttribute("Port"), out port))
            {
                Port = port;
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("CertificatePath"))) CertificatePath = reader.GetAttribute("CertificatePath");
            if (!string.IsNullOrEmpty(reader.GetAttribute("Label"))) Label = reader.GetAttribute("Label");

            // Expert control options
            if (!string.IsNullOrEmpty(reader.GetAttribute("OverWritingEnabled")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("OverWritingEnabled"), out parse))
                {
                    EnableWriting = parse;
                }
            }

            if (!string.IsNullOrEmpty(reader.GetAttribute("TopicPrefix"))) TopicPrefix = reader.GetAttribute("TopicPrefix");
            if (!string.IsNullOrEmpty(reader.GetAttribute("TopicSuffix"))) TopicSuffix = reader.GetAttribute("TopicSuffix");
            if (!string.IsNullOrEmpty(reader.GetAttribute("DefaultTopic"))) DefaultTopic = reader.GetAttribute("DefaultTopic");

            // SparkplugB Client options
            if (!string.IsNullOrEmpty(reader.GetAttribute("SparkplugBFormat")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("SparkplugBFormat"), out parse))
                {
                    SparkplugBFormat = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("ItemUseComputerName")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("ItemUseComputerName"), out parse))
                {
                    ItemUseComputerName = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("ItemUseServerName")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("ItemUseServerName"), out parse))
                {
                    ItemUseServerName = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("ItemUseName")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("ItemUseName"), out parse))
                {
                    ItemUseName = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("TopicIncludeComputerName")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("TopicIncludeComputerName"), out parse))
                {
                    TopicIncludeComputerName = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("TopicIncludeServerName")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("TopicIncludeServerName"), out parse))
                {
                    TopicIncludeServerName = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("TopicIncludeBranches")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("TopicIncludeBranches"), out parse))
                {
                    TopicIncludeBranches = parse;
                }
            }
            // MQTT options
            if (!string.IsNullOrEmpty(reader.GetAttribute("LastContactTimeout")))
            {
                int time;
                if (Int32.TryParse(reader.GetAttribute("LastContactTimeout"), out time))
                {
                    LastContactTimeout = time;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("PingRequestTimeout")))
            {
                int time;
                if (Int32.TryParse(reader.GetAttribute("PingRequestTimeout"), out time))
                {
                    PingRequestTimeout = time;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("IdleReconnect")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("IdleReconnect"), out parse))
                {
                    IdleReconnect = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("IdleTimeout")))
            {
                int time;
                if (Int32.TryParse(reader.GetAttribute("IdleTimeout"), out time))
                {
                    IdleTimeout = time;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("KeepAlive")))
            {
                int time;
                if (Int32.TryParse(reader.GetAttribute("KeepAlive"), out time))
                {
                    KeepAlive = MQTT_Library.MQTT.TwoByte.Write(time);
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("PublishQoS")))
            {
                byte qos;
                if (byte.TryParse(reader.GetAttribute("PublishQoS"), out qos))
                {
                    PublishQoS = qos;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("BirthCertificateQoS")))
            {
                byte qos;
                if (byte.TryParse(reader.GetAttribute("BirthCertificateQoS"), out qos))
                {
                    BirthCertificateQoS = qos;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("SubscribeQoS")))
            {
                byte qos;
                if (byte.TryParse(reader.GetAttribute("SubscribeQoS"), out qos))
                {
                    SubscribeQoS = qos;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("ServiceType")))
            {
                var service_type = reader.GetAttribute("ServiceType");
                if (service_type == MQTT_Library.MQTT.ServiceType.SparkplugB.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.SparkplugB;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.AzureIoTHub.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.AzureIoTHub;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.AzureIoTGateway.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.AzureIoTGateway;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.AmazonWebServices.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.AmazonWebServices;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.MQTTJson.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.MQTTJson;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.MQTTXml.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.MQTTXml;
                }
                else if (service_type == MQTT_Library.MQTT.ServiceType.GenericMQTT.ToString())
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.GenericMQTT;
                }
                else
                {
                    ServiceType = MQTT_Library.MQTT.ServiceType.OPCExpert;
                }
            }
            if (ServiceType == MQTT_Library.MQTT.ServiceType.AmazonWebServices || ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTHub || ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTGateway)
            {
                bool parse = false;
                if (bool.TryParse(reader.GetAttribute("bAlias"), out parse))
                {
                    bAlias = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bDatatype"), out parse))
                {
                    bDatatype = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bDescription"), out parse))
                {
                    bDescription = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bItemID"), out parse))
                {
                    bItemID = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bName"), out parse))
                {
                    bName = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bPath"), out parse))
                {
                    bPath = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bQuality"), out parse))
                {
                    bQuality = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bServerTimestamp"), out parse))
                {
                    bServerTimestamp = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bSourceTimestamp"), out parse))
                {
                    bSourceTimestamp = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bValue"), out parse))
                {
                    bValue = parse;
                }
                if (bool.TryParse(reader.GetAttribute("bWriteable"), out parse))
                {
                    bWriteable = parse;
                }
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
                PopulateJsonAttributes();
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("IsUDP")))
            {
                bool parse;
                if (bool.TryParse(reader.GetAttribute("IsUDP"), out parse))
                {
                    IsUDP = parse;
                }
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("UdpPacketDelay")))
            {
                int parse;
                if (Int32.TryParse(reader.GetAttribute("UdpPacketDelay"), out parse))
                {
                    UdpPacketDelay = parse;
                }
            }
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item = reader.LocalName == "DiagnosticItem" ? (EItem)new DiagnosticItem() : (EItem)new MqttItem();
                    XmlSerializer serializer = new XmlSerializer(item.GetType());
                    item = serializer.Deserialize(reader) as EItem;
                    if (item is DiagnosticItem)
                    {
                        DiagnosticItem temp = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        temp.Alias = item.Alias;
                        item = temp;
                    }
                    else
                    {
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                    }
                    if (!Items.ContainsKey(item.Alias))
                    {
                        Items.Add(item.Alias, item);
                    }
                    reader.ReadStartElement();
                }
            }
        }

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
            writer.WriteAttributeString("CertificatePath", CertificatePath);
            writer.WriteAttributeString("Label", Label);

            writer.WriteAttributeString("OverWritingEnabled", EnableWriting.ToString());

            writer.WriteAttributeString("TopicPrefix", TopicPrefix);
            writer.WriteAttributeString("TopicSuffix", TopicSuffix);
            writer.WriteAttributeString("DefaultTopic", DefaultTopic);


            writer.WriteAttributeString("SparkplugBFormat", SparkplugBFormat.ToString());
            writer.WriteAttributeString("ItemUseComputerName", ItemUseComputerName.ToString());
            writer.WriteAttributeString("ItemUseServerName", ItemUseServerName.ToString());
            writer.WriteAttributeString("ItemUseName", ItemUseName.ToString());
            writer.WriteAttributeString("TopicIncludeComputerName", TopicIncludeComputerName.ToString());
            writer.WriteAttributeString("TopicIncludeServerName", TopicIncludeServerName.ToString());
            writer.WriteAttributeString("TopicIncludeBranches", TopicIncludeBranches.ToString());
            writer.WriteAttributeString("LastContactTimeout", LastContactTimeout.ToString());
            writer.WriteAttributeString("PingRequestTimeout", PingRequestTimeout.ToString());
            writer.WriteAttributeString("IdleReconnect", IdleReconnect.ToString());
            writer.WriteAttributeString("IdleTimeout", IdleTimeout.ToString());
            writer.WriteAttributeString("KeepAlive", MQTT_Library.MQTT.TwoByte.Read(KeepAlive).ToString());
            writer.WriteAttributeString("PublishQoS", PublishQoS.ToString());
            writer.WriteAttributeString("BirthCertificateQoS", BirthCertificateQoS.ToString());
            writer.WriteAttributeString("SubscribeQoS", SubscribeQoS.ToString());
            writer.WriteAttributeString("ServiceType", ServiceType.ToString());
            writer.WriteAttributeString("IsUDP", IsUDP.ToString());
            writer.WriteAttributeString("UdpPacketDelay", UdpPacketDelay.ToString());

            if (ServiceType == MQTT_Library.MQTT.ServiceType.AmazonWebServices || ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTHub || ServiceType == MQTT_Library.MQTT.ServiceType.AzureIoTGateway)
            {
                writer.WriteAttributeString("bAlias", bAlias.ToString());
                writer.WriteAttributeString("bDatatype", bDatatype.ToString());
                writer.WriteAttributeString("bDescription", bDescription.ToString());
                writer.WriteAttributeString("bItemID", bItemID.ToString());
                writer.WriteAttributeString("bName", bName.ToString());
                writer.WriteAttributeString("bPath", bPath.ToString());
                writer.WriteAttributeString("bQuality", bQuality.ToString());
                writer.WriteAttributeString("bServerTimestamp", bServerTimestamp.ToString());
                writer.WriteAttributeString("bSourceTimestamp", bSourceTimestamp.ToString());
                writer.WriteAttributeString("bValue", bValue.ToString());
                writer.WriteAttributeString("bWriteable", bWriteable.ToString());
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
            foreach (KeyValuePair<string, EItem> pair in Items)
            {
                serializer = new XmlSerializer(pair.Value.GetType());
                serializer.Serialize(writer, pair.Value);
            }
        }

        #endregion

        #region UDP

        private string ConnectionTest_UDP()
        {
            InitializeNetworkStream();
            string connectMessage = string.Empty;
            try
            {
                if (MqttConnect())
                {
                    Connected = true;
                    return "Connection was accepted and authorized by \"" + UrlWithoutPort + "\" on port " + Port.ToString();
                }
                return TranslateConnectMessage(ConnectMessage);
            }
            catch (Exception e)
            {
                if (e is SocketException && (e as SocketException).SocketErrorCode == SocketError.TimedOut)
                {
                    return connectMessage;
                }
                bool portTest = false;
                int problem = 0;
                try
                {
                    string portTestError = "";
                    Computer.CheckPort(Port, 3000, ref portTestError, out portTest);
                    if (portTest)
                        problem = 0;
                    else
                        problem = 2;
                }
                catch (Exception pe)
                {
                    if (pe is SocketException)
                    {
                        if ((pe as SocketException).ErrorCode == 10061)
                            problem = 1;
                        else
                            problem = 2;
                    }
                }
                if (problem == 0)
                {
                    connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " on port " + Port + ", but could not communicate properly" +
                         "\n\nCause: MQTT broker (application) on " + "\"" + UrlWithoutPort + "\"" + " and port " + Port + " may or may not be MQTT compliant. " +
                         "\"" + UrlWithoutPort + "\"" + " may also not support TLS" +
                         "\n\nRecommended action: Ensure MQTT broker properly supports MQTT";
                }
                else if (problem == 1)
                {
                    connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " but no application is listening to port " + Port +
                    "\n\nCause: Either MQTT broker is not running on " + "\"" + UrlWithoutPort + "\"" + ", or MQTT broker is not listening to port " + Port +
                    "\n\nRecommended action: Ensure MQTT broker is running on " + "\"" + UrlWithoutPort + "\"" + " and configure it to listen to port " + Port;
                }
                else
                {
                    if (Computer.IsLocal)
                    {
                        connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " but no application is listening to port " + Port +
                        "\n\nCause: Either MQTT broker is not running on " + "\"" + UrlWithoutPort + "\"" + ", or MQTT broker is not listening to port " + Port +
                        "\n\nRecommended action: Ensure MQTT broker is running on " + "\"" + UrlWithoutPort + "\"" + " and configure it to listen to port " + Port;
                    }
                    try
                    {
                        string pingError = "";
                        PingReply result = EComputer.Ping(Computer.BrowsePath, ref pingError);
                        if (result.Status == IPStatus.Success)
                            connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " but no application is listening to port " + Port +
                            "\n\nCause: Communication to " + "\"" + UrlWithoutPort + "\"" + " was blocked by its host machine " +
                            "\n\nRecommended action: Ensure that " + "\"" + Computer.BrowsePath + "\"" + " is reachable and that port " + Port + " is open";
                        else
                            connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " but no application is listening to port " + Port +
                            "\n\nCause: Unable to ping " + "\"" + UrlWithoutPort + "\"" + " " +
                            "\n\nRecommended action: Ensure that " + "\"" + Computer.BrowsePath + "\"" + " is reachable and that port " + Port + " is open";
                    }
                    catch (Exception)
                    {
                        connectMessage = "Problem: OPC Expert was able to reach " + "\"" + UrlWithoutPort + "\"" + " but no application is listening to port " + Port +
                        "\n\nCause: Unable to ping " + "\"" + UrlWithoutPort + "\"" + " " +
                        "\n\nRecommended action: Ensure that " + "\"" + Computer.BrowsePath + "\"" + " is reachable and that port " + Port + " is open";
                    }
                }
            }
            return connectMessage;
        }

        private void Connect_UDP()
        {
            try
            {
                InitializeNetworkStream();
                WriteLog(true, "Connection Initiated: Establishing connection with \"{0}\"", Url);
                if (State != ServerState.Fail && MqttConnect())
                {
                    Connected = true;
                    _after_connected = true;
                    InitializeListenerThread();
                    StartMonitoring();
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
                ConnectMessage = e.Message;
            }
            DoneConnect_UDP();
        }

        private void DoneConnect_UDP()
        {
            if (Connected)
            {
                State = ServerState.Asynchronous;
                WriteEventLog("Successfully connected to \"{0}\" at port {1}", UrlWithoutPort, Port.ToString());
            }
            else
            {
                State = ServerState.Reconnecting;
                if (!string.IsNullOrEmpty(ConnectMessage))
                {
                    WriteEventLog(ConnectMessage);
                }
            }
            ConnectMessage = null;
        }

        #endregion

        #region Helpers

        public static List<EItem> ConcreteWhere(List<EItem> source, Func<EItem, bool> function)
        {
            if (source == null) throw new ArgumentException();

            List<EItem> list = new List<EItem>();
            foreach (EItem element in source)
            {
                if (function(element))
                {
                    list.Add(element);
                }
            }
            return list;
        }

        public static List<EItem> ConcreteWhere(Dictionary<string, EItem>.ValueCollection source, Func<EItem, bool> function)
        {
            if (source == null) throw new ArgumentException();

            List<EItem> list = new List<EItem>();
            foreach (EItem element in source)
            {
                if (function(element))
                {
                    list.Add(element);
                }
            }
            return list;
        }

        public static Dictionary<string, EItem> ConcreteWhere(Dictionary<string, EItem> source, Func<KeyValuePair<string, EItem>, bool> function)
        {
            if (source == null) throw new ArgumentException();

            Dictionary<string, EItem> dictionary = new Dictionary<string, EItem>();
            foreach (KeyValuePair<string, EItem> element in source)
            {
                if (function(element))
                {
                    dictionary[element.Key] = element.Value;
                }
            }
            return dictionary;
        }

        public static List<ItemContainer> ConcreteWhere(List<ItemContainer> source, Func<ItemContainer, bool> function)
        {
            if (source == null) throw new ArgumentException();

            List<ItemContainer> list = new List<ItemContainer>();
            foreach (ItemContainer element in source)
            {
                if (function(element))
                {
                    list.Add(element);
                }
            }
            return list;
        }

        #endregion

        #region Json Tree Viewer

        private Resources.Modals.JsonViewerWcfInterface.JCommandUpdate JCommandUpdate { get; set; }

        private void InitializeWcfClient()
        {
            try
            {
                if (JCommandUpdate == null)
                {
                    JCommandUpdate = Resources.Modals.JsonWcf.CreateClient("localhost", 49808);
                }
            }
            catch (Exception)
            {
            }
        }

        private void JsonTreeViewSendAsync(string topic, object value)
        {
            if (JCommandUpdate == null)
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    Payload payload = value as Payload;
                    if (payload != null)
                    {
                        value = payload.ToByteArray();
                    }
                    JCommandUpdate.Send(topic, value);
                }
                catch (Exception)
                {
                }
            });
        }

        private void JsonTrewViewReceive(string topic, object value)
        {
            if (JCommandUpdate != null)
            {
                try
                {
                    Payload payload = value as Payload;
                    if (payload != null)
                    {
                        value = payload.ToByteArray();
                    }
                    JCommandUpdate.Receive(topic, value);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Json Publisher

        public bool Initialize(Dictionary<string, EItem> items, int lastknownmessagenumbersent)
        {
            Console.WriteLine($"MQTT | Last message number from archive server: {lastknownmessagenumbersent}");

            BirthCertificatePublished = false;
            if (!Connected)
            {
                Task.Run(() =>
                {
                    AddInputItems(items);

                    foreach (var itempair in Items)
                    {
                        // Records succesfully published VQTs by adding all items to the empty dictionary
                        ItemValuesNotSet[itempair.Value.Alias] = true;
                    }

                    InitializeWcfClient();
                    Connect();
                    if (Connected)
                    {
                        PublishBirthCertificate(Items.Values.ToList());
                    }
                });
            }
            return true;
        }

        public void AddInputItems(Dictionary<string, EItem> items)
        {
            foreach (KeyValuePair<string, EItem> pair in items)
            {
                if (pair.Value is MqttItem)
                {
                    continue;
                }
                if (!_InputInformation.ContainsKey(pair.Value.Server))
                {
                    _InputInformation.Add(pair.Value.Server, new List<EItem>());
                }
                _InputInformation[pair.Value.Server].Add(pair.Value);

                if (Items.ContainsKey(pair.Key))
                {
                    EItem temp = Items[pair.Key];
                    // Add alias reference for alias lookup, in case alias from 
                    // client are different
                    m_inputitemlookup[temp.Alias] = pair.Value;
                }

                BirthCertificates.Add(pair.Value);
            }

            foreach (EItem item in items.Values.GroupBy(x => x.Server.ProgID).Select(grp => grp.First()))
            {
                m_knowninputservers[item.Server.ProgID] = item.Server as EServer;
                if (ServiceType == MQTT_Library.MQTT.ServiceType.MQTTJson || ServiceType == MQTT_Library.MQTT.ServiceType.OPCExpert)
                {
                    m_server_topics[item.Server] = String.Join(MQTT_Library.MQTT.TopicSeparator, new string[] { GetServerTopic(item.Server), "_Properties" });
                }
                else
                {
                    m_server_topics[item.Server] = String.Join(MQTT_Library.MQTT.TopicSeparator, new string[] { GetServerTopic(item.Server), "_Properties" });
                }
            }

            if (Connected)
            {
                Task.Run(() =>
                {
                    PublishBirthCertificate(Items.Values.ToList());
                });
            }
        }

        private int CatchUpHistoryContainers(int start, out List<ItemContainer> containers, int end = -1, int count = 1000)
        {
            int _start = start;
            containers = new List<ItemContainer>();

            lock (history_lock)
            {
                Queue<string> rows = historyrequest.Invoke(start, end, count, false);

                while (rows != null && rows.Any() && rows.Peek() != null)
                {
                    MqttItemContainer mqttcontainer;
                    if (ParseCsvToItem(rows.Dequeue(), out mqttcontainer))
                    {
                        if (mqttcontainer.MessageID > _start)
                        {
                            _start = mqttcontainer.MessageID;
                        }
                        containers.Add(mqttcontainer);
                    }
                    if (containers.Count >= count)
                    {
                        break;
                    }
                    if (!(rows.Any()))
                    {
                    }
                }
            }
            return _start;
        }

        private string[] SplitCSV(string line)
        {
            return CommonInterfaces.Interfaces.SplitLineInformation(line, 5).ToArray();
        }

        private bool ParseCsvToItem(string csv, out MqttItemContainer container)
        {
            container = null;

            if (string.IsNullOrEmpty(csv) || csv.StartsWith("*"))
                return false;

            string[] columns = SplitCSV(csv);
            if (columns.Length >= 5)
            {
                string alias = columns[0];
                string value = columns[1];
                string quality = columns[2];
                string timestamp = columns[3];
                int messageid = int.Parse(columns[4]);

                EItem temp;
                if (Items.TryGetValue(alias, out temp))
                {
                    uint qualityResult = uint.Parse(quality);

                    DateTime timespan = DateTime.Parse(timestamp);

                    timespan = DateTime.SpecifyKind(timespan, DateTimeKind.Utc);

                    if (!temp.Properties.UseStatusCode)
                    {
                    }

                    MqttItem mqttitem = temp as MqttItem;
                    if (mqttitem != null)
                    {
                        mqttitem.SetValue(value, new StatusCode(qualityResult), timespan);
                    }

                    container = new MqttItemContainer(temp, value, qualityResult, timespan, true, false);
                    container.MessageID = messageid;
                    return true;
                }
            }
            return false;
        }

        private void SetItemProperties(MqttItem mqttitem, ItemContainer container)
        {
            mqttitem.Properties.Value = CommonInterfaces.Interfaces.ConvertValueToType(mqttitem.Properties.DataType, container.Value);
            mqttitem.Properties.SetQuality(container.StatusCode);
            mqttitem.Properties.SourceTimestamp = container.SourceTimeStamp;
            mqttitem.SetProperties(mqttitem.Properties);
        }

        private bool GetMessageNumber(string csv, out int number)
        {
            number = -1;
            string[] split = csv.Split(',');
            if (int.TryParse(split.LastOrDefault(), out number))
            {
                return true;
            }
            return false;
        }

        public List<ItemContainer> LiveUpdate(Queue<string> updates)
        {
            if (!Connected)
            {
                Connect();
            }

            if (PublishHistorical)
                return LiveUpdateWithHistorical(updates);

            List<EItem> discard = new List<EItem>();
            List<ItemContainer> temp_items = new List<ItemContainer>();

            while (updates.Count != 0)
            {
                string csv = updates.Dequeue();

                if (ParseCsvToItem(csv, out MqttItemContainer mqttitem))
                {
                    mqttitem.IsTransient = false;
                    mqttitem.IsHistorical = false;
                    temp_items.Add(mqttitem);
                    if (mqttitem.Item is MqttItem mqtt)
                    {
                        SetItemProperties(mqtt, mqttitem);
                        if (ItemValuesNotSet.ContainsKey(mqtt.Alias))
                        {
                            ItemValuesNotSet.Remove(mqtt.Alias);
                        }
                    }
                }
            }

            if (!BirthCertificatePublished && ItemValuesNotSet.Count == 0)
            {
                Task.Run(() =>
                {
                    PublishBirthCertificate(Items.Values.ToList());
                });
                BirthCertificatePublished = true;
            }

            if (temp_items.Any())
            {
                if (PublishItemContainers(temp_items, out discard))
                {
                    if (_QueuedMaxAgeItems.Count() > 0 && !IsUDP)
                    {
                        // send double-All Items again afte rspecified amount of time (for history collection)
                        PublishItemContainers(_QueuedMaxAgeItems, out discard);
                        temp_items.AddRange(_QueuedMaxAgeItems);
                        _QueuedMaxAgeItems.Clear();
                    }
                    return temp_items;
                }
                else
                {
                    State = ServerState.Reconnecting;
                }
            }
            return temp_items;
        }

        public List<ItemContainer> LiveUpdateWithHistorical(Queue<string> updates)
        {
            List<ItemContainer> temp_items = new List<ItemContainer>();

            lock (update_lock)
            {
                if (CurrentUpdates.Count < 2)
                {
                    CurrentUpdates.Add(updates);
                }
                else
                {
                    CurrentUpdates.RemoveAt(1);
                    CurrentUpdates.Add(updates);
                }
                if (CurrentUpdates.Count >= 2)
                {
                    return temp_items;
                }
            }

            if (LastMessageNumber < 0)
                LastMessageNumber = requestLastMessage.Invoke();

            int count = 0;
            long end = LastMessageNumber;
            int queueCount = updates.Count;
            List<ItemContainer> history_item_temp = new List<ItemContainer>();

            do
            {
                if (updates.Any())
                {
                    int mi_value;
                    if (updates.Peek().StartsWith("*") && GetMessageNumber(updates.Dequeue(), out mi_value))
                    {
                        end = mi_value;
                    }
                    history_item_temp.Clear();
                }

                // The Client is falling behing the concentrator ID
                // Use HProxy to request values from the archive
                if (end - queueCount > LastMessageNumber)
                {
                    end = CatchUpHistoryContainers((int)LastMessageNumber, out history_item_temp);
                }

                bool transient_certificate = false;
                if (temp_items.Count == 0 && history_item_temp.Any())
                {
                    transient_certificate = true;
                    temp_items.AddRange(history_item_temp);
                }

                // Buffer the data in a temp-list of item containers
                while (updates.Count != 0)
                {
                    string csv = updates.Dequeue();

                    if (ParseCsvToItem(csv, out MqttItemContainer mqttitem))
                    {
                        mqttitem.IsTransient = transient_certificate;
                        mqttitem.IsHistorical = false;
                        temp_items.Add(mqttitem);
                        if (mqttitem.GetQuality() == 192 && mqttitem.Item is MqttItem mqtt)
                        {
                            SetItemProperties(mqtt, mqttitem);
                            if (ItemValuesNotSet.ContainsKey(mqtt.Alias))
                            {
                                ItemValuesNotSet.Remove(mqtt.Alias);
                            }
                        }
                    }
                }

                if (!BirthCertificatePublished && ItemValuesNotSet.Count == 0)
                {
                    Task.Run(() =>
                    {
                        PublishBirthCertificate(Items.Values.ToList());
                    });
                    BirthCertificatePublished = true;
                }

                if (temp_items.Any())
                {
                    List<EItem> discard;
                    if (PublishItemContainers(temp_items, out discard))
                    {
                        CurrentUpdates.RemoveAt(0);
                        LastMessageNumber = end;
                        break;
                    }
                    if (CurrentUpdates.Count > 1)
                    {
                        lock (update_lock)
                        {
                            CurrentUpdates.RemoveAt(0);
                            updates = CurrentUpdates.LastOrDefault();
                        }
                    }
                }
                count++;
            } while (count < MaxPublishCount);

            if (count >= MaxPublishCount)
            {
                CurrentUpdates.Clear();
                State = ServerState.Reconnecting;
            }
            return temp_items;
        }
        private List<EItem> LiveUpdateCatchUp(int current)
        {
            if (!Connected)
            {
                Connect();
            }

            List<EItem> toRemove = new List<EItem>();

            for (int i = 0; i < 3; i++)
            {
                List<ItemContainer> temp_items = new List<ItemContainer>();

                List<ItemContainer> localContainers = new List<ItemContainer>();

                if (current > requestLastMessage.Invoke())
                {
                    current = CatchUpHistoryContainers(current, out localContainers);
                }
                bool transient_certificate = false;
                if (temp_items.Count == 0 && localContainers.Any())
                {
                    transient_certificate = true;
                    temp_items.AddRange(localContainers);
                }


                if (temp_items.Any())
                {
                    if (PublishItemContainers(temp_items, out toRemove))
                    {
                        MessageNumberList.RemoveAt(0);
                    }
                }
            }
            return toRemove;
        }

        private void PublishServerInformation()
        {
            if (IsUDP)
            {
                Thread.Sleep(UdpPacketDelay);
            }

            var servers = m_knowninputservers.ToList();

            for (ushort i = 0; i < servers.Count; i++)
            {
                var keyvalue = servers[i];
                var packetId = i;

                string topic = m_server_topics[keyvalue.Value];

                switch (ServiceType)
                {
                    case MQTT_Library.MQTT.ServiceType.MQTTJson:
                    case MQTT_Library.MQTT.ServiceType.OPCExpert:
                        JServer descriptor = new JServer(keyvalue.Value);
                        string body = descriptor.JsonParse();
                        Publish(topic, MQTT_Library.MQTT.GetBytes(body), false, (byte)MqttQoSLevel.AtMostOnceDelivery, true, packetId);
                        break;
                    default:
                        if (keyvalue.Value is UAServer ua)
                        {
                            if (!m_namespaces.ContainsKey(ua))
                            {
                                if (!ua.Connected && ua.GetNamespaceTable() == null)
                                {
                                    ua.Connect();
                                    m_namespaces[ua] = ua.GetNamespaceTable();
                                }
                            }
                        }
                        Payload server = keyvalue.Value.ParseAsPayload();
                        Publish(topic, server, (byte)MqttQoSLevel.AtMostOnceDelivery, true, packetId);
                        break;
                }
            }
        }

        private string GetServerTopic(EServer server)
        {
            string topic = TopicPrefix;

            if (TopicIncludeComputerName)
            {
                string computer = Environment.MachineName;
                if (!server.Computer.IsLocal)
                    computer = server.Computer.BrowsePath;

                if (!string.IsNullOrEmpty(computer))
                {
                    if (ServiceType == MQTT_Library.MQTT.ServiceType.SparkplugB && topic.Trim('/').Split('/').Count() == 2)
                    {
                        topic += topic.EndsWith("/") ? "NBIRTH" : "/NBIRTH";
                    }

                    topic += topic.EndsWith(MQTT_Library.MQTT.TopicSeparator) ? computer : "/" + computer;
                }
            }
            if (TopicIncludeServerName)
            {
                // Server PROG ID parsed into workable topic format
                string prog_id = ServerTopicLevel(server);
                if (!string.IsNullOrEmpty(prog_id))
                {
                    if (!prog_id.EndsWith(MQTT_Library.MQTT.TopicSeparator) && !prog_id.StartsWith(MQTT_Library.MQTT.TopicSeparator) && prog_id.Contains(MQTT_Library.MQTT.TopicSeparator))
                    {
                        prog_id = string.Format("{0}", prog_id);
                    }

                    if (topic.Trim('/').Split('/').Count() == 2)
                        topic += topic.EndsWith("/") ? "NBIRTH" : "/NBIRTH";

                    topic += topic.EndsWith("/") ? prog_id : "/" + prog_id;
                }
            }

            return topic;
        }


        public void NewItems(Dictionary<EItem, EItem> forwarditems)
        {
            foreach (KeyValuePair<EItem, EItem> vitemPair in forwarditems)
            {
                if (vitemPair.Key is MqttItem mqtt)
                {
                    if (!Items.ContainsKey(mqtt.Alias))
                    {
                        Items[mqtt.Alias] = mqtt as EItem;
                    }
                }
            }
            if (Connected)
            {
                PublishBirthCertificate(Items.Values.ToList());
            }
        }

        private void PublishBirthCertificatesForDataDiode()
        {
            foreach (BirthCertificate certificate in BirthCertificates)
            {
                var key = certificate.Key;
                var items = certificate.Cast<EItem>().ToList();
                var payload = certificate.GetPayload();
            }
        }


        private void PublishBirthCertificate(List<EItem> items)
        {
            try
            {
                WriteLog($"Publishing Birth Certificate(s) for {items.Count} item(s)");

                var containers = new List<ItemContainer>();

                foreach (EItem item in items)
                {
                    // We can only set the certificate when there is an input item (a connected virtual item)
                    if (item.Tag is EVirtualItem vitem && vitem.InputItems[0] is EItem inputItem)
                    {
                        item.Properties.Value = inputItem.Properties.Value;
                        item.Properties.SetQuality(inputItem.Properties.GetQuality());
                        item.Properties.SourceTimestamp = inputItem.Properties.SourceTimestamp;
                        item.Properties.ServerTimestamp = inputItem.Properties.ServerTimestamp;
                    }
                    ItemContainer container = new ItemContainer(
                                item, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp);
                    containers.Add(container);
                    _CheckHealthItems[container.Item.Alias] = container.Value;
                }
                SendBirthCertificate(containers);

                WriteLog($"Finished sending Birth Certificate(s) for {items.Count} item(s)");

                PublishServerInformation();
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        // Used if Publish Item Containers fails on every item
        private void ChangeAllItemsToBad()
        {
            try
            {
                List<EItem> items = Items.Values.ToList();
                foreach (var item in items)
                {
                    item.Properties.ResultID = 1;
                    item.State = EItem.ItemState.Fail;
                }
                WriteLog($"Setting {items.Count} listview item(s) to bad");
                SubscriptionDataChanged(this, items);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        private bool PublishItemContainers(List<ItemContainer> items, out List<EItem> return_items)
        {
            var success = false;

            return_items = new List<EItem>();
            if (!Connected)
            {
                if (!IsUDP)
                    Task.Run(new System.Action(ChangeAllItemsToBad));
                return false;
            }

            foreach (var group in items.GroupBy(i => (i.Item as MqttItem).Topic))
            {
                if (PublishEItems(group))
                {
                    success = true;
                    foreach (var item in group)
                    {
                        item.Item.Properties.ResultID = 0;
                        item.Item.State = EItem.ItemState.Asynchronous;

                        return_items.Add(item.Item);
                        _CheckHealthItems[item.Item.Alias] = item.Value;
                    }
                    State = ServerState.Asynchronous;
                    DestinationItemUpdate(group.ToList());
                }
                else
                {
                    foreach (var item in group)
                    {
                        item.Item.Properties.ResultID = 0;
                        item.Item.State = EItem.ItemState.Fail;
                        WriteLog(true, $"{LogTrace.GetCurrentMethod(1)}: \"{item.Item.BrowsePath}\" State: {item.Item.State} ResultID: {item.Item.Properties.ResultID = 0}");
                        return_items.Add(item.Item);
                    }
                    DestinationItemUpdate(group.ToList());
                }
            }

            return success;
        }

        public void UnInitialize()
        {
            Disconnect();
        }

        #endregion

    }
}
