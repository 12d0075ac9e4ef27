/*
 * Publishes item values to an Azure IoT Hub as device telemetry, acting as an EServer that
 * external applications drive through forward calls. Settings arrive from a newline-separated
 * "key:value" option string, an options dictionary or XML attributes, and connection strings are
 * split into policy name, key and connection string by ParseHubProperties. Connect builds a
 * RegistryManager and a DeviceClient, and DoneConnect then sets the server state and starts
 * monitoring. Initialize registers items and connects on a worker task; LiveUpdate parses queued
 * CSV lines into ItemContainers through the ItemsByAlias lookup, sends them as one JSON message
 * and feeds the results back into the items through SubscriptionDataChanged. Static WriteLog calls
 * write to the console and an append-only log file, while WriteEventLog queues ResourceInfo
 * entries for the host.
 */
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Opc.Ua;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using Debugging;
using Xi.Contracts.Data;
namespace Resources

{
    /// <summary>
    /// Serialized as a "Server" element; because the class implements IXmlSerializable, ReadXml and
    /// WriteXml decide which attributes and child items are stored, not the default
    /// member-by-member serializer.
    /// </summary>
    [XmlRoot(ElementName = "Server")]
    [Serializable]
    public class AzureServer : EServer, IXmlSerializable,IForward
    {
        #region Private Properties

        private static readonly string DateFormat = "MMM dd yyyy HH:mm:ss tt";

        private static LogTracker Logger;
        // Log Path
        private static string LogPath { get; set; }
        private List<string> PublishAttributes { get; set; } = new List<string>();

        /// <summary>
        /// Each b-prefixed flag keeps its initializer value unless an option with a matching key
        /// parses with bool.TryParse, so bName, bQuality, bSourceTimestamp and bValue start true
        /// and the rest start false. WriteXml does not write these flags, so a server loaded from
        /// XML has the initializer values.
        /// </summary>
        private bool bAlias { get; set; } = false;

        private bool bDatatype { get; set; } = false;

        private bool bDescription { get; set; } = false;

        private bool bItemID { get; set; } = false;

        private bool bName { get; set; } = true;

        private bool bPath { get; set; } = false;

        private bool bQuality { get; set; } = true;

        private bool bServerTimestamp { get; set; } = false;

        private bool bSourceTimestamp { get; set; } = true;

        private bool bValue { get; set; } = true;

        private bool bWriteable { get; set; } = false;

        /// <summary>
        /// Marked NonSerialized so binary serialization leaves the timer out; PingTimer_Elapsed is
        /// its intended handler.
        /// </summary>
        [NonSerialized]
        private System.Timers.Timer PingTimer;

        private bool PingTimeout { get; set; }

        private string ConnectMessage { get; set; }

        /// <summary>
        /// The "field:" target puts NonSerialized on the hidden backing field of the auto-property,
        /// because the attribute is only valid on fields.
        /// </summary>
        [field: NonSerialized]
        private ConnectionStatus DevClientConnectionStatus { get; set; } = ConnectionStatus.Disconnected;


        /// <summary>
        /// Maps an item alias to its AzureItem so ParseCsvToItem can turn the first CSV field into
        /// an item. Within this class only ReadXml fills it, using Dictionary.Add, so a second item
        /// with the same alias throws ArgumentException during loading.
        /// </summary>
        private Dictionary<string, AzureItem> ItemsByAlias { get; set; } = new Dictionary<string, AzureItem>();

        /// <summary>
        /// Filled by Initialize with the same key/item pairs that go into Items, skipping keys that
        /// are already present.
        /// </summary>
        private Dictionary<string, EItem> OPCItems { get; set; } = new Dictionary<string, EItem>();

#pragma warning disable CS0618 // Type or member is obsolete
        [field: NonSerialized]
        private Device Device { get; set; }
#pragma warning restore CS0618 // Type or member is obsolete

        /// <summary>
        /// Created in Connect, given a receive handler in InitializeAzureCallbacks, used by
        /// SendTelemetry to send events, and closed and set to null in Disconnect.
        /// </summary>
        [field: NonSerialized]
        private DeviceClient DeviceClient { get; set; }

        /// <summary>
        /// Service-side registry client built from PrimaryConnectionString in Connect; its result
        /// decides whether a DeviceClient is created at all.
        /// </summary>
        [field: NonSerialized]
        private RegistryManager RegistryManager { get; set; }

        /// <summary>
        /// Holds the delegate handed to SetReceiveMessageHandlerAsync, assigned in
        /// InitializeAzureCallbacks.
        /// </summary>
        ReceiveMessageCallback ReceiveMessageCallback;

        /// <summary>
        /// The four request delegates below are stored only by SetRequestMethods and are kept out
        /// of binary serialization.
        /// </summary>
        [NonSerialized]
        private dHistoryRequest historyrequest = null;

        [NonSerialized]
        private dRealtimeRequest realtimerequest = null;

        [NonSerialized]
        private dRealtimeUpdate realtimeupdate = null;

        [NonSerialized]
        private dRequestLastMessage requestLastMessage = null;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Set verbatim by ReadXml or by ParseHubProperties from the parsed "ConnectionString"
        /// entry; Connect uses it for both the RegistryManager and the DeviceClient.
        /// </summary>
        public string PrimaryConnectionString { get; set; }

        public string SecondaryConnectionString { get; set; }

        public string IoTHub_Name { get; set; }

        public string SharedAccessPolicyName { get; set; }

        public string SharedAccessPolicyKey { get; set; }

        public string HostName { get; set; }

        public string FieldGatewayAddress { get; set; }

        public string FieldGatewayCertificateText { get; set; }

        /// <summary>
        /// When empty at Connect time it is derived from the primary connection string, then from
        /// the secondary one if the primary yields nothing.
        /// </summary>
        public string DeviceIdentifier { get; set; }

        #endregion Public Properties

        #region AzureServer: Constructor(s)

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs; it passes null parent and pointer to
        /// the base, and ReadXml then fills in the settings and items.
        /// </summary>
        public AzureServer()
            : base(null, null)
        {
        }

        /// <summary>
        /// Builds the server from an option string; unknown keys are ignored, and when a key
        /// appears twice the later line wins, so "sharedaccesspolicyname" after "connectionstring"
        /// overrides the parsed policy name.
        /// </summary>
        public AzureServer(Resource parent, object pointer, string sOptions)
            : base(parent, pointer)
        {
            // Each option sits on its own line, split on Environment.NewLine, so a string of
            // "bvalue:false", newline, "bquality:true" gives two options.
            string[] options = sOptions.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

            foreach (string option in options)
            {
                // The split is limited to two parts, so only the first colon separates key from
                // value; "a:b:c" becomes key "a" and value "b:c", keeping colons inside URLs and
                // connection strings.
                string[] option_pair = option.Split(new char[] { ':' }, 2);
                // Lines without any colon, including an empty trailing line, are skipped.
                if (option_pair.Count() < 2)
                    continue;

                // Keys are compared in lowercase, so "bAlias" and "BALIAS" both match; string
                // values are stored untrimmed, while bool.TryParse tolerates surrounding white
                // space.
                switch (option_pair[0].ToLower())
                {
                    // Both keys set ProgID, which later becomes BrowsePath and Url, and derive
                    // IoTHub_Name from it through AzureIoT.GetHubName.
                    case "hostname":
                    case "url":
                        {
                            ProgID = option_pair[1];
                            IoTHub_Name = AzureIoT.GetHubName(ProgID);
                        }
                        break;

                    // The connection string is not stored directly; ParseHubProperties sets
                    // PrimaryConnectionString and the policy name and key from whatever the parser
                    // returns.
                    case "connectionstring":
                    case "primaryconnectionstring":
                        {
                            ParseHubProperties(option_pair[1]);
                        }
                        break;

                    // Kept exactly as given; unlike the primary string it is not passed through
                    // ParseHubProperties.
                    case "secondaryconnectionstring":
                        {
                            SecondaryConnectionString = option_pair[1];
                        }
                        break;

                    case "sharedaccesspolicyname":
                        {
                            SharedAccessPolicyName = option_pair[1];
                        }
                        break;

                    case "sharedaccesspolicykey":
                        {
                            SharedAccessPolicyKey = option_pair[1];
                        }
                        break;

                    case "balias":
                        if (bool.TryParse(option_pair[1], out bool balias))
                            { bAlias = balias; }
                        break;

                    case "bdatatype":
                        if (bool.TryParse(option_pair[1], out bool bdt))
                            { bDatatype = bdt; }
                        break;

                    case "bdescription":
                        if (bool.TryParse(option_pair[1], out bool bd))
                            { bDescription = bd; }
                        break;

                    case "bitemid":
                        if (bool.TryParse(option_pair[1], out bool bii))
                            { bItemID = bii; }
                        break;

                    case "bname":
                        if (bool.TryParse(option_pair[1], out bool bn))
                            { bName = bn; }
                        break;

                    case "bpath":
                        if (bool.TryParse(option_pair[1], out bool bp))
                            { bPath = bp; }
                        break;

                    case "bquality":
                        if (bool.TryParse(option_pair[1], out bool bq))
                            { bQuality = bq; }
                        break;

                    case "bservertimestamp":
                        if (bool.TryParse(option_pair[1], out bool bst))
                            { bServerTimestamp = bst; }
                        break;

                    case "bsourcetimestamp":
                        if (bool.TryParse(option_pair[1], out bool bsts))
                            { bSourceTimestamp = bsts; }
                        break;

                    case "bvalue":
                        if (bool.TryParse(option_pair[1], out bool v))
                            { bValue = v; }
                        break;

                    case "bwriteable":
                        if (bool.TryParse(option_pair[1], out bool bw))
                            { bWriteable = bw; }
                        break;

                    case "fgaddress":
                        FieldGatewayAddress = option_pair[1];
                        break;

                    // The option value is a file path; the server keeps the file's text with its
                    // lines joined, or an empty string when the file is missing or cannot be read.
                    case "fgcertificatepath":
                        FieldGatewayCertificateText = OpenCertificate(option_pair[1]);
                        break;
                }
            }

            // BrowsePath and Url both come from ProgID, so without a "hostname" or "url" option
            // they take whatever ProgID the base constructor left.
            AppID = Guid.Empty;
            Description = "AzureServer";
            BrowsePath = ProgID;
            Url = BrowsePath;

            // The display name prefers the hub name and falls back to Url when GetHubName gave
            // null or an empty string.
            UserFriendlyName = string.IsNullOrEmpty(IoTHub_Name) ? Url : IoTHub_Name;
            GuiFriendlyName = string.IsNullOrEmpty(IoTHub_Name) ? Url : IoTHub_Name;
            // The browse path is the parent's path plus one node for this server, so parent must
            // be non-null here or the constructor throws NullReferenceException.
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            
        }

        /// <summary>
        /// Dictionary variant of the option constructor: keys must match exactly ("URL", "bAlias"),
        /// with no lowercasing, and it reads no field-gateway or separate policy options.
        /// </summary>
        public AzureServer(Resource parent, object pointer, Dictionary<string, string> options)
            : base(parent, pointer)
        {
            if (options.ContainsKey("URL"))
            {
                ProgID = options["URL"];
            }
            // GetHubName runs even when "URL" is absent, using whatever ProgID already holds.
            IoTHub_Name = AzureIoT.GetHubName(ProgID);

            if (options.ContainsKey("PrimaryConnectionString"))
            {
                ParseHubProperties(options["PrimaryConnectionString"]);
            }

            if (options.ContainsKey("SecondaryConnectionString"))
            {
                SecondaryConnectionString = options["SecondaryConnectionString"];
            }

            if (options.ContainsKey("bAlias") && bool.TryParse(options["bAlias"], out bool balias))
            {
                bAlias = balias;
            }

            if (options.ContainsKey("bDatatype") && bool.TryParse(options["bDatatype"], out bool bdt))
            {
                bDatatype = bdt;
            }

            if (options.ContainsKey("bDescription") && bool.TryParse(options["bDescription"], out bool bd))
            {
                bDescription = bd;
            }

            if (options.ContainsKey("bItemID") && bool.TryParse(options["bItemID"], out bool bii))
            {
                bItemID = bii;
            }

            if (options.ContainsKey("bName") && bool.TryParse(options["bName"], out bool bn))
            {
                bName = bn;
            }

            if (options.ContainsKey("bPath") && bool.TryParse(options["bPath"], out bool bp))
            {
                bPath = bp;
            }

            if (options.ContainsKey("bQuality") && bool.TryParse(options["bQuality"], out bool bq))
            {
                bQuality = bq;
            }

            if (options.ContainsKey("bServerTimestamp") && bool.TryParse(options["bServerTimestamp"], out bool bst))
            {
                bServerTimestamp = bst;
            }

            if (options.ContainsKey("bSourceTimestamp") && bool.TryParse(options["bSourceTimestamp"], out bool bsts))
            {
                bSourceTimestamp = bsts;
            }

            if (options.ContainsKey("bValue") && bool.TryParse(options["bValue"], out bool v))
            {
                bValue = v;
            }

            if (options.ContainsKey("bWriteable") && bool.TryParse(options["bWriteable"], out bool bw))
            {
                bWriteable = bw;
            }

            AppID = Guid.Empty;
            Description = "AzureServer";
            BrowsePath = ProgID;
            Url = BrowsePath;

            UserFriendlyName = string.IsNullOrEmpty(IoTHub_Name) ? Url : IoTHub_Name;
            GuiFriendlyName = string.IsNullOrEmpty(IoTHub_Name) ? Url : IoTHub_Name;
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        #endregion AzureServer: Constructor(s)

        #region AzureServer: Connect()
        /// <summary>
        /// Declared async void, so callers such as LiveUpdate and Initialize get control back at
        /// the first await and cannot wait for the outcome; every exception is caught here, and
        /// DoneConnect reports the result at the end.
        /// </summary>
        public override async void Connect()
        {
            try
            {
                WriteLog("Establishing connection to \"{0}\"", Url);

                // An identifier set earlier, for example by configuration, is kept; only an empty
                // one is derived, primary connection string first.
                if (string.IsNullOrEmpty(DeviceIdentifier))
                {
                    DeviceIdentifier = AzureIoT.GetDeviceID(PrimaryConnectionString);

                    if (string.IsNullOrEmpty(DeviceIdentifier))
                    {
                        DeviceIdentifier = AzureIoT.GetDeviceID(SecondaryConnectionString);
                    }
                }

                // An exception from creating or opening the registry client goes to the outer
                // catch, which records ConnectMessage so DoneConnect can report it.
                RegistryManager = RegistryManager.CreateFromConnectionString(PrimaryConnectionString);
                await RegistryManager.OpenAsync();

                if (RegistryManager == null && !string.IsNullOrEmpty(SecondaryConnectionString))
                {
                    WriteEventLog("Successfully connected to \"{0}\"", Url);
                    RegistryManager = RegistryManager.CreateFromConnectionString(SecondaryConnectionString);
                }

                if (RegistryManager != null)
                {
                    try
                    {
                        // A connection string that already contains "DeviceId=" names its device
                        // and is used alone; otherwise the two-argument overload supplies
                        // DeviceIdentifier separately.
                        if (PrimaryConnectionString.Contains("DeviceId="))
                        {
                            DeviceClient = DeviceClient.CreateFromConnectionString(PrimaryConnectionString);
                        }
                        else
                        {
                                DeviceClient = DeviceClient.CreateFromConnectionString(PrimaryConnectionString, DeviceIdentifier);
                        }

                    }
                    catch (Exception) { }

                    // Connected depends only on whether a DeviceClient object exists after the
                    // attempt; an exception while creating it is swallowed above.
                    Connected = DeviceClient != null;

                    // InitializeAzureCallbacks is async void and is not awaited, so handler
                    // registration may still be running when DoneConnect executes.
                    InitializeAzureCallbacks();
                }
                else
                {
                    State = ServerState.Fail;
                    WriteEventLog("Failed to connect to \"{0}\"", Url);
                }
            }
            catch (Exception ex)
            {
                // Turns the exception text into a user-facing message that DoneConnect posts as an
                // event when the connection did not succeed.
                ConnectMessage = AzureIoT.GetErrorMessage(ex.Message, PrimaryConnectionString);
                WriteLog(ex);
            }

            // Runs on every path, success or failure, so the server state is always updated after
            // an attempt.
            DoneConnect();
        }

        /// <summary>
        /// A function to check with the opc Server is still connected.  
        /// </summary>
        /// <param name="e">The Exception thrown by the server when an error occurs.</param>
        /// <returns>True if the server is still connected, False if the server is disconnected</returns>
        public override bool CheckForDisconnection(Exception e)
        {
            // Returns false for every exception, so no error is treated as a disconnection through
            // this check.
            return false;
        }

        /// <summary>
        /// A function to check with the OpcServer is still connected.  
        /// </summary>
        /// <param name="errorcode">The Result HResult of the opc server call. It is used to determine if
        /// the server has restarted or is unavailable</param>
        /// <returns>True if the server is still connected, False if the server is disconnected</returns>
        public override bool CheckForDisconnection(uint errorcode)
        {
            // Returns false for every error code, matching the exception overload.
            return false;
        }

        #endregion AzureServer: Connect()

        #region AzureServer: AddSubscription()

        /// <summary>
        /// Rebuilds a subscription from an existing one's name, enabled flag and rate; the rate
        /// goes through a local because a property cannot be passed by ref, and any rate the other
        /// overload adjusts is discarded.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int rate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref rate, ref exists);
        }

        /// <summary>
        /// Reuses a subscription with the same name and update rate or creates one. bExists is only
        /// ever set to true, never cleared, so callers must pass false; if true is passed and
        /// nothing matches, the method returns null without creating anything.
        /// </summary>
        public override ISubscription AddSubscription(String sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            AzureSubscription subscription = null;

            LogTrace.WriteInfo("Adding Subscription to " + UserFriendlyName);
            try
            {
                // first check that we do not already have a subscription with the same criteria.
                foreach (AzureSubscription sub in Subscriptions.Values)
                {
                    if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        subscription = sub;
                    }
                }

                if (!bExists)
                {
                    // the matching parameters were not found, so create a new subscription.
                    try
                    {
                        subscription = new AzureSubscription(this, sName, iUpdateRate);
                        subscription.Enabled = active;
                        subscription.UpdateRate = iUpdateRate;
                        subscription.Name = sName;
      
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + ex.ToString());
                    }
                    // When the AzureSubscription constructor throws, subscription is still null
                    // here and this line throws; the outer catch then passes the error to
                    // CheckException and returns null.
                    iUpdateRate = subscription.UpdateRate;
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
                return null;
            }

            if (!bExists)
            {
                // Subscriptions is keyed by name, so if a subscription with the same name but a
                // different rate already exists, TryAdd keeps the old entry and the new one is
                // returned without being stored.
                Subscriptions.TryAdd(subscription.Name, subscription);
            }

            LogTrace.WriteInfo("Finished adding Subscription to " + UserFriendlyName);
            return subscription;
        }

        #endregion AzureServer: AddSubscription()

        #region AzureServer: RemoveSubscription()

        /// <summary>
        /// Removes by name only and does nothing when the name is absent; the DataChanged handler
        /// is detached separately through RemoveDataChangedEvent.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            if (Subscriptions.ContainsKey(Subscription.Name))
            {
                ISubscription sub;
                Subscriptions.TryRemove(Subscription.Name, out sub);
            }
        }

        #endregion AzureServer: RemoveSubscription()

        /// <summary>
        /// Does not contact the hub: it returns one container per input item, in the same order,
        /// each marked Good.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> Items)
        {
            List<ItemContainer> results = new List<ItemContainer>();

            foreach (EItem item in Items)
            {
                results.Add(new ItemContainer(item, StatusCodes.Good));
            }

            return results;
        }

        #region GetItemProperties()

        /// <summary>
        /// Fetches nothing and returns the getvalues argument unchanged.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return getvalues;
        }

        #endregion GetItemProperties()

        #region AzureServer: WriteItems()

        /// <summary>
        /// Returns the same list it receives, without changing any container.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            try
            {
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return itemstowrite;
        }

        /// <summary>
        /// Writes each item's buffered history followed by its latest value. Each item's Tag must
        /// be an EVirtualItem with at least one input item, and its BufferedValues must be
        /// non-empty; otherwise the exception is logged and false is returned. When the server is
        /// not connected it returns false without reading any item.
        /// </summary>
        public bool WriteItemsBuffered(List<EItem> Items)
        {
            
            try
            {
                if (Connected)
                {
                    List<ItemContainer> containers = new List<ItemContainer>();

                    foreach (EItem item in Items)
                    {
                        var BufferedValues = item.BufferedValues.Cast<ItemVQT>();

                        // Takes every buffered value except the newest; with a single buffered
                        // value this adds nothing, and the newest is handled below.
                        foreach (ItemVQT vqt in BufferedValues.Take(BufferedValues.Count() - 1))
                        {
                            containers.Add(new ItemContainer(item, vqt.Value, vqt.StatusCode, vqt.SourceTimeStamp));
                        }

                        EItem inputitem = (item.Tag as EVirtualItem).InputItems[0] as EItem;

                        var latestvqt = BufferedValues.ToList()[BufferedValues.Count() - 1];

                        // If the newest buffered value's timestamp differs from the input item's
                        // current source timestamp, the input's current value is added before the
                        // newest buffered one. Buffered t1, t2, t3 with the input at t4 give
                        // containers t1, t2, t4, t3; with the input also at t3 they give t1, t2,
                        // t3.
                        bool VQTAreDifferent = latestvqt.SourceTimeStamp.CompareTo(inputitem.Properties.SourceTimestamp) != 0;
                        if (VQTAreDifferent)
                        {
                            containers.Add(new ItemContainer(item, inputitem.Properties.Value, inputitem.Properties.GetQuality(), inputitem.Properties.SourceTimestamp));
                            containers.Add(new ItemContainer(item, latestvqt.Value, latestvqt.StatusCode, latestvqt.SourceTimeStamp));
                        }
                        else
                        {
                            containers.Add(new ItemContainer(item, latestvqt.Value, latestvqt.StatusCode, latestvqt.SourceTimeStamp));
                        }

                    }

                    // All containers for every item go out in one WriteItems call.
                    WriteItems(containers);

                    return true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return false;
        }
        #endregion AzureServer: WriteItems()

        /// <summary>
        /// Returns the Current Status Information.  As well as updating the time.
        /// CurrentStatus is used internally.
        /// </summary>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            throw new NotImplementedException();
        }

        #region  SubscribeToItems
        /// <summary>
        /// A function to subscribe to the specified items.
        /// </summary>
        /// <param name="rItems">The list of Items to subscribe to.</param>
        /// <param name="iUpdateRate">The subscription update rate in milliseconds.</param>
        /// <returns>True if at least one item successfully subscribed on this server</returns>
        /// <returns>False if no items are subscribed successfully.</returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // MaxUpdateRate is the smallest allowed interval in milliseconds, so any faster
            // (smaller) rate is rejected with an ExpertException instead of a false result.
            if (iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            //filter out Active Items
            List<EItem> active = new List<EItem>();
            // Items already Active are removed from the caller's list in place, so rItems changes
            // for the caller; if nothing remains, no subscription is touched.
            foreach (EItem item in rItems)
                if (item.Active)
                    active.Add(item);

            foreach (EItem item in active)
                rItems.Remove(item);

            if (rItems.Count == 0)
                return false;

            ISubscription rSubscription;
            bool exists = false;

            // Copy of the remaining items; the same list is passed to AddItems and EnableItems and
            // used for the status message.
            List<EItem> valsubitems = new List<EItem>();
            bool hastrendgroup = false;
            foreach (EItem item in rItems)
            {
                valsubitems.Add(item);
            }

            // If the first item already belongs to a subscription, that subscription's rate
            // replaces the requested one and is returned to the caller through the ref parameter.
            if (valsubitems[0].Subscription != null)
                iUpdateRate = valsubitems[0].Subscription.UpdateRate;

            foreach (EItem item in rItems)
            {
                item.Properties.UpdateRate = iUpdateRate;
            }

            // The subscription name is the rate as text, for example 1000 becomes "1000", so items
            // requested at the same rate share one subscription.
            string name = iUpdateRate.ToString();

            if (hastrendgroup)
                name += "Trending" + Subscriptions.Count();

            rSubscription = AddSubscription(name, true, ref iUpdateRate, ref exists);
            if (rSubscription == null)
                return false;

            SubscribeRate = iUpdateRate;

            // The DataChanged handler is attached only to a newly created subscription; attaching
            // it again to an existing one would raise each change twice.
            if (!exists)
                AddDataChangedEvent(rSubscription);

            rSubscription.AddItems(valsubitems);

            rSubscription.EnableItems(valsubitems, true);

            if (valsubitems.Count == 0)
                return false;

            // Each item's state mirrors the server: Asynchronous when the server is Asynchronous,
            // Synchronous in every other state.
            foreach (EItem item in valsubitems)
            {
                if (State == EServer.ServerState.Asynchronous)
                    item.State = EItem.ItemState.Asynchronous;
                else
                    item.State = EItem.ItemState.Synchronous;
                item.Properties.UpdateRate = iUpdateRate;
            }
            try
            {
                // Only items not yet in ActiveItems are added; if this throws
                // InvalidOperationException the addition is tried once more, and a second failure
                // propagates.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // Builds one status entry for the whole call: single-item or multi-item wording,
            // Information level when the server is Asynchronous, otherwise a warning; the error
            // codes are fixed values.
            ResourceInfo results = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            results.Source = GetType().Name;
            if (valsubitems.Count() == 1)
            {
                results.ComputerName = valsubitems[0].Server.Computer.UserFriendlyName;
                results.DestinationComputerName = null;

                if (State == EServer.ServerState.Asynchronous)
                {
                    results.MessageLevel = Resources.ResourceInfo.Level.Information;
                    results.ErrorCode = 0x87000000u;
                    results.Description = "Subscribed to \"" + valsubitems[0].UserFriendlyName + "\" from " + valsubitems[0].Server.UserFriendlyName + " " +
                                          "on " + valsubitems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as " +
                                          "fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == EServer.ServerState.Synchronous)
                {
                    results.ErrorCode = 0x87000004u;
                    results.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    results.Description = "OPC Expert tried to subscribe to item \"" + valsubitems[0].UserFriendlyName + "\" from " +
                                          "\"" + valsubitems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine +
                                          " Suggested action: Review the previous connection error to this OPC server, for specific " +
                                          "repair instructions.";
                }
                results.Date = DateTime.Now;
            }
            else
            {
                results.ComputerName = valsubitems[0].Server.Computer.UserFriendlyName;
                results.DestinationComputerName = null;

                if (State == EServer.ServerState.Asynchronous)
                {
                    results.MessageLevel = Resources.ResourceInfo.Level.Information;
                    results.ErrorCode = 0x87000000u;
                    results.Description = "Subscribed " + valsubitems.Count().ToString() + " items from " + valsubitems[0].Server.UserFriendlyName + " " +
                                          "on " + valsubitems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as " +
                                          "fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    results.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    results.Description = "OPC Expert tried to subscribe " + valsubitems.Count().ToString() + " items from " +
                                          "\"" + valsubitems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine +
                                          " Suggested action: Review the previous connection error to this OPC server, for specific " +
                                          "repair instructions.";
                }
                results.Date = DateTime.Now;
            }

            // The entry is queued only when a description was set; with one item and a server
            // neither Asynchronous nor Synchronous, no branch above sets it.
            if (results.Description != "")
                ResourceInfo.EnqueueIfUnique(results);

            LogTrace.WriteInfo("Finished Subscribing to items on " + UserFriendlyName);

            return true;
        }
        #endregion
        #region StartMonitoring
        /// <summary>
        /// A function to start monitoring the server. with a timer.
        /// </summary>
        public override bool StartMonitoring()
        {

            try
            {
                // The health checker starts only when AutoCheckHealth is set, and ListeningThread
                // runs on the thread pool; exceptions are swallowed and true is returned in every
                // case.
                if (AutoCheckHealth)
                    HealthChecker.Start();

                Task.Run(new System.Action(ListeningThread)); // enable the listener thread
            }
            catch (Exception)
            {

            }

            return true;
        }
        #endregion

        #region StopMonitoring()

        /// <summary>
        /// A function to stop monitoring the server. with a timer.
        /// </summary>
        public override bool StopMonitoring()
        {
            // Only the health checker is stopped, and true is returned in every case.
            if (HealthChecker != null)
                HealthChecker.Stop();

            return true;
        }

        #endregion StopMonitoring()

        #region AzureServer: Disconnect()

        /// <summary>
        /// async void: when a DeviceClient exists the caller gets control back at CloseAsync, and
        /// Connected, State and the event entry change only after the close completes; with no
        /// client everything runs before returning.
        /// </summary>
        public override  async void Disconnect()
        {
            try
            {
                if (DeviceClient != null)
                {
                    await DeviceClient.CloseAsync();
                    DeviceClient = null;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            Connected = false;
            State = ServerState.Disconnected;
            StopMonitoring();

            WriteEventLog("Disconnected from \"{0}\"", Url);
        }

        #endregion AzureServer: Disconnect()

        #region AzureServer: Browse()

        /// <summary>
        /// For this server the result lists every branch first, then every item; for any other
        /// level, or if listing fails, the level browses itself.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            try
            {
                if (rLevel == this)
                {
                    List<Resource> resources = new List<Resource>();

                    resources.AddRange(Branches.Values.Cast<Resource>().ToList());
                    resources.AddRange(Items.Values.Cast<Resource>().ToList());
                    return resources;
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }

            return rLevel.Browse();
        }

        #endregion AzureServer: Browse()

        /// <summary>
        /// A function to check that the specified update rate is available on the server.  If it is not,
        /// rate is updated to the next available rate.
        /// </summary>
        /// <param name="rate">The rate to check, and update if necessary.</param>
        /// <returns>true if the requested rate is available, false if the rate is not available, and a new rate was retrieved.</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            // Accepts any rate unchanged and returns true.
            return true;
        }        

        #region AzureServer: ServerShutdown()

        protected override void ServerShutdown(string sreason)
        {
            throw new NotImplementedException();
        }

        #endregion AzureServer: ServerShutdown()

        /// <summary>
        /// Each call adds one more handler, so AddDataChangedEvent and RemoveDataChangedEvent must
        /// be paired to avoid duplicate callbacks.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.DataChanged += SubscriptionDataChanged;
        }

        #region AzureServer: ReSubscribeItems()

        /// <summary>
        /// Rebuilds every subscription: it snapshots each subscription's items, clears all
        /// subscriptions, recreates each one that is not a system subscription and re-adds its
        /// items. FinishedResubscribing is false for the whole rebuild.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            FinishedResubscribing = false;

            // The snapshot is keyed by the old subscription object and holds new lists, so it does
            // not depend on the old subscription's item collection after clearing.
            Dictionary<ISubscription, List<EItem>> subscriptionsCopies = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> subscriptionswithclients = new Dictionary<ISubscription, List<EItem>>();

            foreach (ISubscription subscription in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                subscriptionsCopies.Add(subscription, new List<EItem>(subscription.Items));
            }

            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");

            LogTrace.WriteInfo("17060204 - Subscription list: " + subscriptionsCopies.Count().ToString());
            foreach (KeyValuePair<ISubscription, List<EItem>> kvPair in subscriptionsCopies)
            {
                // Names containing "system" in any letter case, such as "SystemItems", are skipped
                // and so are not restored after ClearSubscriptions.
                if (kvPair.Key.Name.ToLower().Contains("system"))
                {
                    continue;                    
                }
                bool exists = false;
                LogTrace.WriteInfo("17060205 - AddSubscription: " + kvPair.Value.Count().ToString());
                // The new subscription takes the old one's name, enabled flag and rate.
                ISubscription subscription = AddSubscription(kvPair.Key, ref exists);
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + kvPair.Value.Count().ToString());
                
                // When recreation fails, the old subscription object is put back into
                // Subscriptions after the loop, without its items being re-added.
                if (subscription == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    subscriptionswithclients.Add(kvPair.Key, kvPair.Value);
                    continue;
                }
                
                if (!exists)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + kvPair.Value.Count().ToString());
                    AddDataChangedEvent(subscription);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + kvPair.Value.Count().ToString());
                }
                    
                try
                {
                    // With grouping off, items are added one at a time so a failure affects only
                    // that item; with grouping on, the whole list is added in one call and a
                    // failure affects them all.
                    if (!Options.GroupEnable)
                    {
                        foreach (EItem item in kvPair.Value)
                        {
                            List<EItem> additems = new List<EItem> { item };

                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + additems.Count().ToString());
                            if (additems.Count == 0 || !subscription.AddItems(additems))                                
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + additems.Count().ToString());
                                // Items marked Fail are dropped from ActiveItems before deciding
                                // whether to skip enabling.
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                                // If the add failed but the item is not in the Fail state,
                                // execution falls through and the item is still enabled.
                                if (additems.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    // The item's first queued status entry moves to the server's
                                    // queue; an empty queue makes Dequeue throw, which the catch
                                    // below logs, ending work on this subscription.
                                    ResourceInfo first = additems.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(first);

                                    // When every item failed, that item is skipped and the
                                    // remaining items and subscriptions are still rebuilt.
                                    continue;
                                }                                    
                            }
                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + additems.Count().ToString());

                            // Only enabled items are switched on; disabled ones stay in the
                            // subscription but inactive.
                            subscription.EnableItems(additems.Where(i => i.Enabled).ToList(), true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + additems.Count().ToString());
                        }                            
                    }
                    else
                    {
                        LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + kvPair.Value.Count().ToString());
                        if (kvPair.Value.Count == 0 || !subscription.AddItems(kvPair.Value))
                        {
                            LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + kvPair.Value.Count().ToString());
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                            // The whole subscription is skipped only when every item in it is in
                            // the Fail state.
                            if (kvPair.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {                                
                                ResourceInfo first = kvPair.Value?.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(first);
                                continue;
                            }                                
                        }
                        LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + kvPair.Value.Count().ToString());

                        subscription.EnableItems(kvPair.Value.Where(i => i.Enabled).ToList(), true);
                        LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + kvPair.Value.Count().ToString());
                    }
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e.ToString());
                }
            }

            // Restores the subscriptions whose recreation failed, keyed by name; TryAdd leaves any
            // entry already under that name in place.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvPair in subscriptionswithclients)
            {
                Subscriptions.TryAdd(kvPair.Key.Name, kvPair.Key);
            }

            // PropertyChanged is raised under the name "CalculationServerInputConnected" once
            // rebuilding ends, whether or not every subscription was restored.
            FinishedResubscribing = true;
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }

        #endregion AzureServer: ReSubscribeItems()

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {


            subscription.DataChanged -= SubscriptionDataChanged;
        }

 
        #region Azure
        /// <summary>
        /// Registers ReceiveMessageCallbackMethod as the cloud-to-device message handler with the
        /// context object "context"; any failure is swallowed, so Connected is unaffected.
        /// </summary>
        private async void InitializeAzureCallbacks()
        {
            try
            {
                
                ReceiveMessageCallback = ReceiveMessageCallbackMethod;
                await DeviceClient.SetReceiveMessageHandlerAsync(ReceiveMessageCallback, "context");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Decodes the message body as UTF-8 and writes it to the console; it returns a completed
        /// task even when decoding fails.
        /// </summary>
        private Task ReceiveMessageCallbackMethod(Microsoft.Azure.Devices.Client.Message message, object context)
        {
            try
            {
                var message_body = Encoding.UTF8.GetString(message.GetBytes());
                Console.WriteLine(message_body);
            }
            catch (Exception)
            {

            }

            return Task.CompletedTask;
        }
        #endregion Azure

        #region Listening Thread

        private void ListeningThread()
        {
            try
            {

            }
            catch (Exception) { }
        }

        #endregion Listening Thread

        #region Internal Functions (For Azure driver)
        /// <summary>
        /// Sets Connected from the status text with a case-sensitive search: "Connected" gives true
        /// and state Asynchronous, while "Disconnected" gives false and state Fail, because its
        /// lowercase "c" does not match.
        /// </summary>
        private void ConnectionStatusChange(string status, string reason)
        {
            try
            {
                WriteEventLog("IoT Device connection status: \"{0}: {1}\"", status, reason);
                WriteLog("Connection status: {0} | Reason: {1}", status, reason);
                Connected = status.Contains("Connected");
                State = Connected ? ServerState.Asynchronous : ServerState.Fail;
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Copies each container's value, quality and timestamp into its item; only the first
        /// container per item counts, so two containers for item A with values 1 then 2 leave A at
        /// 1. All distinct items are then raised together in one SubscriptionDataChanged call.
        /// </summary>
        private void DestinationItemUpdate(List<ItemContainer> containers)
        {
            try
            {
                List<EItem> items = new List<EItem>();
                foreach (ItemContainer container in containers)
                {
                    EItem item = container.Item;
                    if (!items.Contains(item))
                    {                        
                        item.Properties.Value = container.Value;
                        item.Properties.SetQuality(container.StatusCode);
                        item.Properties.SourceTimestamp = container.SourceTimeStamp;
                        items.Add(item);
                    }
                }
                if (items.Count > 0)
                {
                    SubscriptionDataChanged(this, items);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
        }

        /// <summary>
        /// Finishes a connection attempt: on success the state becomes Asynchronous, the success is
        /// logged and monitoring starts; otherwise the state becomes Reconnecting and the saved
        /// connect message is posted.
        /// </summary>
        private void DoneConnect()
        {
            if (Connected)
            {
                State = ServerState.Asynchronous;
                WriteEventLog("Successfully connected to \"{0}\"", Url);

                WriteLog("Successfully connected to \"{0}\"", Url);

                StartMonitoring();
            }
            else
            {
                State = ServerState.Reconnecting;
                WriteEventLog(ConnectMessage);
                // Cleared so a later attempt does not post an old error again.
                ConnectMessage = null;
            }
        }

        /// <summary>
        /// Copies the policy name, key and connection string from the parsed properties; when the
        /// parser returns null nothing changes, and a missing key leaves that property as it was.
        /// </summary>
        private void ParseHubProperties(string connection_string)
        {
            try
            {
                Dictionary<string, string> properties = AzureIoT.ParseConnectionString(connection_string);
                if (properties == null)
                {
                    return;
                }

                if (properties.ContainsKey("HostName"))
                {


                }

                if (properties.ContainsKey("SharedAccessPolicyName"))
                {
                    SharedAccessPolicyName = properties["SharedAccessPolicyName"];
                }

                if (properties.ContainsKey("SharedAccessKey"))
                {
                    SharedAccessPolicyKey = properties["SharedAccessKey"];
                }

                if (properties.ContainsKey("ConnectionString"))
                {
                    PrimaryConnectionString = properties["ConnectionString"];
                }
            }

            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }


        private void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Connected)
                {

                }
            }
            catch (SocketException ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Returns the file's lines concatenated with no separator, or an empty string when the
        /// file does not exist or reading throws.
        /// </summary>
        private string OpenCertificate(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    return string.Join("", File.ReadAllLines(path));
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return "";
        }

        /// <summary>
        /// Builds one JSON payload for every container in the list and sends it as a single
        /// message.
        /// </summary>
        private async Task<bool> SendTelemetryAsync(List<ItemContainer> items)
        {
            string json = AzureIoT.GeneratePayload(items);
            return await SendTelemetry(json);
        }

        /// <summary>
        /// Sends the JSON as a device-to-cloud event with JSON content type and UTF-8 encoding,
        /// returning false on any exception. With DeviceClient null the conditional call yields
        /// null, and awaiting it throws, so the result is also false.
        /// </summary>
        private async Task<bool> SendTelemetry(string json)
        {
            try
            {
                Microsoft.Azure.Devices.Client.Message message = new Microsoft.Azure.Devices.Client.Message(UTF8Encoding.UTF8.GetBytes(json))
                {
                    ContentType = "application/json",
                    ContentEncoding = "utf-8"
                };
                
                await DeviceClient?.SendEventAsync(message);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion Internal Functions (For Azure driver)

        #region Public Functions (For external applications)
        #region Forward Functions

        /// <summary>
        /// When not connected, a worker task adds each given item to Items and OPCItems, skipping
        /// keys already present, then calls Connect; true is returned at once in every case, before
        /// that work runs.
        /// </summary>
        public bool Initialize(Dictionary<string, EItem> items, int lastknownmessagenumbersent)
        {
            if (!Connected)
            {
                Task.Run(() =>
                {
                    foreach (KeyValuePair<string, EItem> kvp in items)
                    {
                        if (!Items.ContainsKey(kvp.Key))
                        {
                            Items.Add(kvp.Key, kvp.Value);
                        }

                        if (!OPCItems.ContainsKey(kvp.Key))
                        {
                            OPCItems.Add(kvp.Key, kvp.Value);
                        }
                    }

                    Connect();
                });
            }

            return true;
        }

        /// <summary>
        /// Connect is started when not connected but cannot be awaited, so this batch may be sent
        /// before the connection exists. The whole queue is drained, lines that do not parse are
        /// dropped, and the parsed containers are returned whether sending succeeded or not.
        /// </summary>
        public List<ItemContainer> LiveUpdate(Queue<string> updates)
        {
            if (!Connected)
            {
                Connect();
            }

            List<ItemContainer> items = new List<ItemContainer>();
            try
            {
                while (updates.Count != 0)
                {
                    string csv = updates.Dequeue();
                    ItemContainer container;
                    if (ParseCsvToItem(csv, out container))
                    {
                        items.Add(container);
                    }
                }

                if (items.Any())
                {
                    // Result blocks the calling thread until the send finishes.
                    if (SendTelemetryAsync(items).Result)
                    {
                        foreach (ItemContainer item in items)
                        {
                            // On success each item gets ResultID 0, Good status and Asynchronous
                            // state, and the values are pushed to subscribers through
                            // DestinationItemUpdate.
                            item.Item.Properties.ResultID = 0;
                            item.StatusCode = StatusCodes.Good;
                            item.Item.State = EItem.ItemState.Asynchronous;
                        }

                        DestinationItemUpdate(items);

                        State = ServerState.Asynchronous;
                    }
                    else
                    {
                        foreach (ItemContainer item in items)
                        {
                            // On failure each item gets ResultID 1, Bad status and Fail state, the
                            // server goes to Reconnecting, and nothing is pushed to subscribers.
                            item.Item.Properties.ResultID = 1;
                            item.Item.State = EItem.ItemState.Fail;
                            item.StatusCode = StatusCodes.Bad;
                        }

                        State = ServerState.Reconnecting;
                    }
                }
            }
            catch (Exception) { }

            return items;
        }

        /// <summary>
        /// Stores the host's request delegates; nothing else in this class reads them.
        /// </summary>
        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage lastmessagerequest, dRealtimeUpdate realtimeupdate)
        {
            this.historyrequest = historyrequest;
            this.realtimerequest = realtimerequest;
            this.realtimeupdate = realtimeupdate;
            requestLastMessage = lastmessagerequest;
        }

        /// <summary>
        /// Adds only the keys that are AzureItem instances, stored under their alias; the pair's
        /// value is ignored, and these items are not added to ItemsByAlias.
        /// </summary>
        public void NewItems(Dictionary<EItem, EItem> forwarditems)
        {
            foreach (KeyValuePair<EItem, EItem> transaction in forwarditems)
            {
                AzureItem newitem = transaction.Key as AzureItem;
                if (newitem != null)
                {
                    // An alias that is already present keeps its existing item.
                    if (! Items.ContainsKey(newitem.Alias))
                    {
                        Items[newitem.Alias] = newitem;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Disconnect, which is async void, so closing may still be running when this
        /// returns.
        /// </summary>
        public void UnInitialize()
        {
            Disconnect();
        }

        private string[] SplitCSV(string line)
        {
            return CommonInterfaces.Interfaces.SplitLineInformation(line, 5).ToArray();
        }

        /// <summary>
        /// Parses "alias,value,quality,timestamp,messageid": for alias A, value "12.5", quality "0"
        /// and message id "7", the container holds A's item, the value as text, quality 0 and
        /// MessageID 7. Empty lines and lines starting with "*" return false, as do lines with
        /// fewer than five fields or an alias missing from ItemsByAlias.
        /// </summary>
        private bool ParseCsvToItem(string csv, out ItemContainer container)
        {
            container = null;
            if (string.IsNullOrEmpty(csv) || csv.StartsWith("*"))
            {
                return false;
            }

            string[] args = SplitCSV(csv);
            if (args.Length >= 5)
            {
                string alias = args[0];
                string value = args[1];
                string quality = args[2];
                string timestamp = args[3];
                // int.Parse, uint.Parse and DateTime.Parse throw on malformed fields instead of
                // returning false, so a bad line ends the caller's loop through its exception
                // handler.
                int messageid = int.Parse(args[4]);

                AzureItem item;
                if (ItemsByAlias.TryGetValue(alias, out item))
                {                    
                    container = new ItemContainer(item, value, uint.Parse(quality), DateTime.Parse(timestamp))
                    {
                        MessageID = messageid
                    };
                    return true;
                }
            }

            return false;
        }
#endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Restores settings from the element's attributes, then its child items. ProgID falls back
        /// to URL when absent, and ParseHubProperties may replace PrimaryConnectionString with the
        /// parsed "ConnectionString" entry; the secondary string is taken only when non-empty.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Alias = reader.GetAttribute("Alias");
            Url = reader.GetAttribute("URL");
            ProgID = reader.GetAttribute("ProgID");
            UserFriendlyName = reader.GetAttribute("Name");
            GuiFriendlyName = reader.GetAttribute("Name");
            Description = reader.GetAttribute("Description");

            if (string.IsNullOrEmpty(ProgID))
            {
                ProgID = Url;
            }

            PrimaryConnectionString = reader.GetAttribute("PrimaryConnectionString");
            IoTHub_Name = reader.GetAttribute("IoTHub_Name");
            ParseHubProperties(PrimaryConnectionString);

            if (!string.IsNullOrEmpty(reader.GetAttribute("SecondaryConnectionString")))
            {
                SecondaryConnectionString = reader.GetAttribute("SecondaryConnectionString");
            }


            // An empty element has no child items, so loading stops after the attributes.
            if (reader.IsEmptyElement)
                return;


            // Consumes the server's start tag so the reader sits on its first child.
            reader.ReadStartElement();

            //next read the branches and items

            reader.MoveToContent();  // this moves to the next node of interest.  
                                     //If the current node is not something of interest, it moves until it is of interest. 

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {

                // Reads consecutive elements whose names end in "Item" and stops at the first node
                // that is not such an element, for example the closing tag.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item;

                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();
                    else
                        item = new AzureItem();

                    // A serializer is built for the item's runtime type, and Deserialize consumes
                    // the whole item element.
                    XmlSerializer formatter = new XmlSerializer(item.GetType());
                    item = (EItem)formatter.Deserialize(reader);

                    // For a diagnostic item, only its DiagnosticType and Alias are used: the
                    // instance from GetDiagnosticItem replaces it, and its Server, Parent and path
                    // are not set here.
                    if (item is DiagnosticItem)
                    {
                        DiagnosticItem t_Item = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        t_Item.Alias = item.Alias;
                        item = t_Item;
                    }
                    else
                    {
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                    }

                    // Items is keyed by GetItemIdentifier, and a duplicate identifier keeps the
                    // first item loaded.
                    if (!Items.ContainsKey(item.GetItemIdentifier()))
                    {
                        Items.Add(item.GetItemIdentifier(), item);
                    }

                    AzureItem t_AzureItem = item as AzureItem;
                    if (t_AzureItem != null)
                    {
                        ItemsByAlias.Add(item.Alias, t_AzureItem);
                    }

                    reader.ReadStartElement();
                }
            }
        }
        
        /// <summary>
        /// Writes the attributes ReadXml reads, plus "Type", which ReadXml ignores; the secondary
        /// string is written only when non-empty, and each item is written with a serializer for
        /// its runtime type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            writer.WriteAttributeString("Description", Description);
            writer.WriteAttributeString("IoTHub_Name", IoTHub_Name);
            writer.WriteAttributeString("PrimaryConnectionString", PrimaryConnectionString);
            
            if (!string.IsNullOrEmpty(SecondaryConnectionString))
            {
                writer.WriteAttributeString("SecondaryConnectionString", SecondaryConnectionString);
            }

            XmlSerializer serializer = null;
            foreach (KeyValuePair<string, EItem> kvp in Items)
            {
                serializer = new XmlSerializer(kvp.Value.GetType());
                serializer.Serialize(writer, kvp.Value);
            }
        }

        #endregion IXmlSerializable Members

        #region Logging

        private struct AzurePorts
        {
            public static int HTTPS = 443;
            public static int AMQP1 = 5671;
            public static int AMQP2 = 5672;
            public static int Kafka = 9093;
        }
        public static readonly string AzureSuffix = ".azure-devices.net";
        /// <summary>
        /// The first eight characters of a new GUID in its default format, created once per
        /// process.
        /// </summary>
        private static string _logger_instanceid = Guid.NewGuid().ToString().Substring(0, 8);
        /// <summary>
        /// Prefixes the caller's method name, taken from stack frame 1; the message is passed as an
        /// argument, not as the format, so braces inside it are not parsed.
        /// </summary>
        public static void WriteLog(string message)
        {
            WriteLog(new StackTrace().GetFrame(1).GetMethod().Name + ": {0}", message);
        }

        /// <summary>
        /// When the message contains the WCF client communication error text, the WCF client is
        /// reinitialized before the exception type and message are logged with the caller's name.
        /// </summary>
        public static void WriteLog(Exception exception)
        {
            if (exception.Message.Contains(WcfClient.ClientCommunicationErrorMessage))
            {
                WriteLog("Attempting to reinitialize WCF client communication");
                WcfClient.InitializeClientCommunication();
            }

            WriteLog(new StackTrace().GetFrame(1).GetMethod().Name + ": {0} : {1}", exception.GetType().Name, exception.Message);
        }

        /// <summary>
        /// A params call with no extra values gives an empty array, not null, so string.Format
        /// still runs; an explicit null uses the format text as the message.
        /// </summary>
        public static void WriteLog(string format, params object[] obj)
        {
            try
            {
                string message = obj == null ? format : string.Format(format, obj);
                Console.WriteLine(DateTime.Now.ToString() + " | AzureServer | " + message);

                // Create the AzureServer log path
                if (string.IsNullOrEmpty(LogPath))
                {
                    // The path is cached after the first success; if GetLogPath returns null,
                    // opening the file throws, the catch reports it on the console, and the path
                    // is looked up again on the next call.
                    LogPath = GetLogPath();
                }

                // Open the log file, then write message and close
                using (FileStream fileStream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    // The file is opened in append mode with FileShare.ReadWrite and closed after
                    // each line, so other writers and readers can use it between calls.
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        message = DateTime.Now.ToString() + " | ";
                        if (obj != null)
                        {
                            message += string.Format(format, obj);
                        }

                        streamWriter.WriteLine(message);
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine("WriteLog: " + ex.Message); }
        }

        /// <summary>
        /// A wrapper function to write an OPC Expert Event Log entry during driver setup
        /// </summary>
        /// <param name="message"></param>
        private void WriteEventLog(string message)
        {
            // Passing null as the params array skips string.Format, so braces in the message are
            // kept literally.
            WriteEventLog(message, null);
        }

        /// <summary>
        /// A wrapper function to write an OPC Expert Event Log entry during driver setup
        /// </summary>
        /// <param name="format"></param>
        /// <param name="obj"></param>
        private void WriteEventLog(string format, params object[] obj)
        {
            // Defaults to Information level.
            WriteEventLog(Resources.ResourceInfo.Level.Information, format, obj);
        }

        /// <summary>
        /// A wrapper function to write an OPC Expert Event Log entry during driver setup
        /// </summary>
        /// <param name="info_level"></param>
        /// <param name="format"></param>
        /// <param name="obj"></param>
        private void WriteEventLog(ResourceInfo.Level info_level, string format, params object[] obj)
        {
            try
            {
                // Every entry uses the same error code and this server's names; it is queued and
                // then sent through SendMessage.
                ResourceInfo message = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                {
                    Source = this.GetType().Name,
                    MessageLevel = info_level,
                    ErrorCode = 0x87000000u,
                    Description = obj == null ? format : string.Format(format, obj)
                };

                ResourceInfo.EnqueueIfUnique(message);
                SendMessage();
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Returns the log file path, creating its directory if needed, or null when that fails.
        /// </summary>
        private static string GetLogPath()
        {
            try
            {
                //  Create the log files relative to the parent of the executing .dll folder
                string logDirectory = Path.Combine("Log Files", "OPC Expert Azure Server");

                // The combined folder is relative, so this branch always runs: an assembly in
                // C:\App\bin gives a log folder under C:\App, named by the relative folder above.
                if (!Path.IsPathRooted(logDirectory))
                {
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uriBuilder = new UriBuilder(codeBase);
                    // The code base is a file URI, so its path is unescaped to turn sequences such
                    // as "%20" back into spaces.
                    string path = Uri.UnescapeDataString(uriBuilder.Path);
                    string dllDirectory = Path.GetDirectoryName(path);
                    dllDirectory = Directory.GetParent(dllDirectory).FullName;
                    logDirectory = Path.Combine(dllDirectory, logDirectory);
                }


                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(logDirectory);

                return Path.Combine(logDirectory, typeof(AzureServer).Name + ".log");
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }

            return null;
        }
        #endregion Logging
        #endregion Public Functions (For external applications)
    }
}
