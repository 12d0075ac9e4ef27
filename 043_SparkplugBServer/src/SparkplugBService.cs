using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Google.Protobuf;
using JsonUtilities;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using Resources;
using static SparkplugBDataExchange.SparkplugBInterfaces;
using Proto = Org.Eclipse.Tahu.Protobuf;

namespace SparkplugBServer
{
    /// <summary>
    /// The service side of ICommandUpdate that the main process reaches over net.tcp. Sparkplug B payloads are
    /// turned between their KeyValue XML form (a Payload element holding Metric elements, named by AttributeTypes)
    /// and protobuf bytes with the product's Sparkplug B helpers in ResourceClasses; Azure IoT Hub calls go to the
    /// device client and registry manager of the Azure SDK. One instance serves every client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SparkplugBService : ICommandUpdate
    {
        private readonly object oLock = new object();
        private ICommandCallback callback;
        private DeviceClient deviceClient;
        private RegistryManager registryManager;
        private string registryConnectionString;
        private ulong count;

        /// <summary>Set when the process runs as the archive writer; each payload coded is then archived.</summary>
        public JsonArchiver Archiver { get; set; }

        /// <summary>Raised for every operation with a line for the window's log.</summary>
        public event Action<string> Called;

        #region Sparkplug B
        public void Initialize()
        {
            // The caller's channel receives the one-way notifications from here on.
            callback = OperationContext.Current?.GetCallbackChannel<ICommandCallback>();
            Notify(c => c.UpdatedTesting("Initialized"));
            Called?.Invoke("Client initialized");
        }

        public byte[] StringEncode(string payload, string topic)
        {
            Proto.Payload protobuf = SparkplugB.InProcStringEncode(payload);
            Archive(protobuf, true, topic);
            return protobuf.ToByteArray();
        }

        public byte[] Encode(XmlElement payload, string topic)
        {
            Proto.Payload protobuf = ToProtobuf(payload);
            Archive(protobuf, true, topic);
            return protobuf.ToByteArray();
        }

        public XmlElement Decode(byte[] payload, string topic)
        {
            Proto.Payload protobuf = Proto.Payload.Parser.ParseFrom(payload);
            Archive(protobuf, false, topic);
            return ToXml(protobuf);
        }

        public byte[] EncodeToJson(XmlElement payload)
        {
            Called?.Invoke("EncodeToJson");
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeXmlNode(payload));
        }

        public XmlElement DecodeJsonToXml(string json)
        {
            Called?.Invoke("DecodeJsonToXml");
            return JsonConvert.DeserializeXmlNode(json).DocumentElement;
        }

        /// <summary>KeyValue XML payload to a Sparkplug B payload.</summary>
        public static Proto.Payload ToProtobuf(XmlElement payload)
        {
            Proto.Payload protobuf = new Proto.Payload();
            if (ulong.TryParse(payload.GetAttribute(AttributeTypes.Timestamp), out ulong timestamp)) protobuf.Timestamp = timestamp;
            if (ulong.TryParse(payload.GetAttribute(AttributeTypes.Sequence), out ulong seq)) protobuf.Seq = seq;

            foreach (XmlElement element in payload.ChildNodes.OfType<XmlElement>())
            {
                // The DataType attribute holds a Sparkplug code or a .NET type name; a value that does not parse
                // as that type stays a string metric.
                uint datatype = SparkplugB.ConvertToSparkplugBType(SparkplugB.GetMetricDataType(element));
                string text = element.GetAttribute(AttributeTypes.Value);
                object value = SparkplugB.ParseValue(text, datatype.ToString());
                Proto.Payload.Types.Metric metric = SparkplugB.CreateMetric(element.GetAttribute(AttributeTypes.Name), value);
                if (value is string && SparkplugB.GetCSharpDatatype(datatype) == typeof(string) || text.Length == 0)
                    metric.Datatype = datatype;
                if (element.HasAttribute(AttributeTypes.Name) == false) metric.ClearName();

                if (ulong.TryParse(element.GetAttribute(AttributeTypes.Timestamp), out ulong metric_time)) metric.Timestamp = metric_time;
                if (ulong.TryParse(element.GetAttribute(AttributeTypes.Alias), out ulong alias)) metric.Alias = alias;
                if (!string.IsNullOrEmpty(element.GetAttribute(AttributeTypes.ItemID)))
                    SparkplugB.SetMetricItemID(metric, element.GetAttribute(AttributeTypes.ItemID));
                if (!string.IsNullOrEmpty(element.GetAttribute(SparkplugB.AttributeTypes.UserFriendlyName)))
                    SparkplugB.SetMetricUserFriendlyName(metric, element.GetAttribute(SparkplugB.AttributeTypes.UserFriendlyName));
                AddProperty(metric, AttributeTypes.Quality, element.GetAttribute(AttributeTypes.Quality));
                AddProperty(metric, SparkplugB.AttributeTypes.StatusCode, element.GetAttribute(SparkplugB.AttributeTypes.StatusCode));
                if (bool.TryParse(element.GetAttribute(AttributeTypes.Historical), out bool historical)) metric.IsHistorical = historical;
                if (bool.TryParse(element.GetAttribute(AttributeTypes.Transient), out bool transient)) metric.IsTransient = transient;

                protobuf.Metrics.Add(metric);
            }
            return protobuf;
        }

        /// <summary>Quality and status code travel as UInt32 metric properties, the form SparkplugB reads them in.</summary>
        private static void AddProperty(Proto.Payload.Types.Metric metric, string key, string text)
        {
            if (!uint.TryParse(text, out uint code)) return;
            metric.Properties = metric.Properties ?? new Proto.Payload.Types.PropertySet();
            metric.Properties.Keys.Add(key);
            metric.Properties.Values.Add(new Proto.Payload.Types.PropertyValue() { Type = SparkplugDataTypes.UInt32, IntValue = code });
        }

        /// <summary>Sparkplug B payload to its KeyValue XML form.</summary>
        public static XmlElement ToXml(Proto.Payload protobuf)
        {
            XmlDocument document = new XmlDocument();
            XmlElement payload = document.CreateElement("Payload");
            if (protobuf.HasTimestamp) payload.SetAttribute(AttributeTypes.Timestamp, protobuf.Timestamp.ToString());
            if (protobuf.HasSeq) payload.SetAttribute(AttributeTypes.Sequence, protobuf.Seq.ToString());

            foreach (Proto.Payload.Types.Metric metric in protobuf.Metrics)
            {
                XmlElement element = document.CreateElement("Metric");
                if (metric.HasName) element.SetAttribute(AttributeTypes.Name, metric.Name);
                if (metric.HasAlias) element.SetAttribute(AttributeTypes.Alias, metric.Alias.ToString());
                if (SparkplugB.GetMetricItemID(metric) is string item_id) element.SetAttribute(AttributeTypes.ItemID, item_id);
                if (SparkplugB.GetMetricUserFriendlyName(metric) is string name) element.SetAttribute(SparkplugB.AttributeTypes.UserFriendlyName, name);
                element.SetAttribute(AttributeTypes.DataType, metric.Datatype.ToString());
                if (SparkplugB.TryGetMetricValue(metric, out object value)) element.SetAttribute(AttributeTypes.Value, value?.ToString());
                if (metric.Properties?.Keys.Contains(AttributeTypes.Quality) == true)
                    element.SetAttribute(AttributeTypes.Quality, SparkplugB.GetMetricQuality(metric).ToString());
                if (metric.Properties?.Keys.Contains(SparkplugB.AttributeTypes.StatusCode) == true)
                    element.SetAttribute(SparkplugB.AttributeTypes.StatusCode, SparkplugB.GetMetricStatusCode(metric).ToString());
                if (metric.HasTimestamp) element.SetAttribute(AttributeTypes.Timestamp, metric.Timestamp.ToString());
                element.SetAttribute(AttributeTypes.Historical, metric.IsHistorical.ToString());
                element.SetAttribute(AttributeTypes.Transient, metric.IsTransient.ToString());
                payload.AppendChild(element);
            }
            return payload;
        }

        /// <summary>
        /// Each payload coded becomes one archive line (index, encoded, timestamp, topic, JSON), written when this
        /// process is the archive writer and sent to the client as a Sparkplug B CSV line.
        /// </summary>
        private void Archive(Proto.Payload protobuf, bool encode, string topic)
        {
            ulong index;
            lock (oLock) index = ++count;
            string json = JsonFormatter.Default.Format(protobuf);
            DateTime timestamp = DateTime.Now;
            Archiver?.WriteToArchive(index, encode, timestamp, topic, json);
            string line = string.Format("{0},{1},{2},{3},{4}", index, encode, timestamp, topic, json);
            Notify(c => c.SparkplugBCsvCallback(line, encode, topic));
            Called?.Invoke(string.Format("{0} {1} ({2} metrics) {3}", encode ? "Encoded" : "Decoded", topic, protobuf.Metrics.Count, index));
        }

        private void Notify(Action<ICommandCallback> call)
        {
            try
            {
                if (callback != null) call(callback);
            }
            catch (Exception)
            {
                // A client that went away no longer receives notifications.
                callback = null;
            }
        }
        #endregion

        #region Archive
        public string GetArchivePath() => Archiver?.ArchiveFilePath;

        /// <summary>The JSON of the last payload archived that was encoded (or decoded).</summary>
        public string PollPreviousJsonContainer(bool encode) =>
            JsonArchiver.ReadPayloadFile(GetArchivePath()).LastOrDefault(c => c.Encoded == encode)?.RawJson;

        /// <summary>The JSON of the last payload archived.</summary>
        public string PollPreviousVirtualContainer() =>
            JsonArchiver.ReadPayloadFile(GetArchivePath()).LastOrDefault()?.RawJson;

        /// <summary>The last archived payload as an XML document, for a tree view.</summary>
        public string GetTreeViewDocument()
        {
            string json = PollPreviousVirtualContainer();
            return json == null ? null : JsonConvert.DeserializeXmlNode(json, "Payload").OuterXml;
        }
        #endregion

        #region Azure IoT Hub
        public bool ConnectDeviceClient(string connection_string) => ConnectDeviceClientWithTimeout(connection_string, 10000);

        public bool ConnectDeviceClientPlus(string hostname, string devicename, string key) =>
            ConnectDeviceClient(AzureIoT.GenerateDeviceConnectionString(hostname, devicename, key));

        public bool ConnectDeviceClientWithTimeout(string connection_string, uint timeout)
        {
            try
            {
                DisconnectDeviceClient();
                DeviceClient client = DeviceClient.CreateFromConnectionString(connection_string);
                client.OperationTimeoutInMilliseconds = timeout;
                client.SetConnectionStatusChangesHandler((status, reason) => Notify(c => c.DeviceConnectionStatusChange(status.ToString(), reason.ToString())));
                client.OpenAsync().GetAwaiter().GetResult();
                deviceClient = client;
                Called?.Invoke("Device client connected");
                return true;
            }
            catch (Exception e)
            {
                Called?.Invoke("Device client: " + e.Message);
                return false;
            }
        }

        public bool DisconnectDeviceClient()
        {
            DeviceClient client = deviceClient;
            deviceClient = null;
            if (client == null) return false;
            try
            {
                client.CloseAsync().GetAwaiter().GetResult();
            }
            finally { client.Dispose(); }
            return true;
        }

        public bool SendTelemetryData(XmlElement payload)
        {
            if (deviceClient == null) return false;
            return Send(deviceClient, payload);
        }

        public bool SendDeviceTelemetry(string device_id, XmlElement payload)
        {
            try
            {
                string key = GetDevicePrimaryKey(registryConnectionString, device_id);
                using (DeviceClient client = DeviceClient.CreateFromConnectionString(
                    AzureIoT.GenerateDeviceConnectionString(AzureIoT.GetHostName(registryConnectionString), device_id, key)))
                {
                    client.OpenAsync().GetAwaiter().GetResult();
                    return Send(client, payload);
                }
            }
            catch (Exception e)
            {
                Called?.Invoke("Device telemetry: " + e.Message);
                return false;
            }
        }

        private bool Send(DeviceClient client, XmlElement payload)
        {
            try
            {
                using (Message message = new Message(EncodeToJson(payload)) { ContentType = "application/json", ContentEncoding = "utf-8" })
                    client.SendEventAsync(message).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception e)
            {
                Called?.Invoke("Telemetry: " + e.Message);
                return false;
            }
        }

        public bool ConnectRegistryManager(string connection_string)
        {
            try
            {
                RegistryManager manager = RegistryManager.CreateFromConnectionString(connection_string);
                manager.OpenAsync().GetAwaiter().GetResult();
                registryManager?.Dispose();
                registryManager = manager;
                registryConnectionString = connection_string;
                Called?.Invoke("Registry manager connected");
                return true;
            }
            catch (Exception e)
            {
                Called?.Invoke("Registry manager: " + e.Message);
                return false;
            }
        }

        /// <summary>Writes the values as desired properties of the device's twin.</summary>
        public bool SendDesiredProperties(string device_id, Dictionary<string, string> properties)
        {
            try
            {
                if (registryManager == null) return false;
                Microsoft.Azure.Devices.Shared.Twin twin = registryManager.GetTwinAsync(device_id).GetAwaiter().GetResult();
                foreach (KeyValuePair<string, string> property in properties)
                    twin.Properties.Desired[property.Key] = property.Value;
                registryManager.UpdateTwinAsync(device_id, twin, twin.ETag).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception e)
            {
                Called?.Invoke("Desired properties: " + e.Message);
                return false;
            }
        }

        public bool UpdateDeviceTwin(string target_device, Dictionary<string, string> tags)
        {
            // The Azure stand-in's Twin has no Tags collection.
            throw new NotSupportedException("Device twin tags are not available from the Azure IoT stand-in");
        }

        public IEnumerable<string> QueryRegistryManager(string query_string)
        {
            // The Azure stand-in's RegistryManager has no CreateQuery.
            throw new NotSupportedException("Registry queries are not available from the Azure IoT stand-in");
        }

        public string GenerateSasToken(string resourceUri, string key, string policyName, int expiryInSeconds = 3600) =>
            AzureIoT.GenerateSasToken(resourceUri, key, policyName, expiryInSeconds);

        public IEnumerable<string> GetHubDevices(string connection_string) =>
            AzureIoT.GetDevicesWithProperties(connection_string).Keys.ToList();

        public Dictionary<string, Dictionary<string, string>> GetHubDevicesWithProperties(string connection_string) =>
            AzureIoT.GetDevicesWithProperties(connection_string);

        public string GetDevicePrimaryKey(string connection_string, string device_id)
        {
            using (RegistryManager manager = RegistryManager.CreateFromConnectionString(connection_string))
                return manager.GetDeviceAsync(device_id).GetAwaiter().GetResult()?.Authentication?.SymmetricKey?.PrimaryKey;
        }
        #endregion
    }
}
