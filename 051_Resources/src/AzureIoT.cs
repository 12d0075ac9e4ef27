/*
 * Static helpers that prepare what a device needs to talk to Azure IoT Hub over MQTT: JSON
 * telemetry payloads, device-to-cloud and cloud-to-device topic names, the MQTT username,
 * HMAC-SHA256 shared access signature tokens, and key/value reading of semicolon-separated
 * connection strings. Connection checks go through the Azure Devices SDK. A string with a DeviceId
 * opens and closes a DeviceClient. A string without one opens a RegistryManager, which is also
 * used to list registered devices with their keys and status. Raw SDK exception messages can be
 * mapped to longer user-facing texts or to short event-log lines. Many failures are caught and
 * written through a lazily created static logger, and the method then returns null or an empty
 * result.
 */
using Debugging;
using Logging;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using MQTT_Library;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Resources
{
    /// <summary>
    /// Although the class derives from MQTT, every member shown is static and shares only the
    /// logger state below.
    /// </summary>
    public class AzureIoT : MQTT
    {
        /// <summary>
        /// Packs eleven boolean field selections into one bit mask, one bit per constant, with
        /// Alias as the highest bit (0x0400) and Writeable as the lowest (0x0001).
        /// </summary>
        public class JsonAttributes
        {
            public ushort Attribute { get; private set; } = 0;
            public const ushort Alias = 0x0400;
            public const ushort Datatype = 0x0200;
            public const ushort Description = 0x0100;
            public const ushort ItemID = 0x0080;
            public const ushort Name = 0x0040;
            public const ushort Path = 0x0020;
            public const ushort Quality = 0x0010;
            public const ushort ServerTimestamp = 0x0008;
            public const ushort SourceTimestamp = 0x0004;
            public const ushort Value = 0x0002;
            public const ushort Writeable = 0x0001;
            public JsonAttributes(
                bool bAlias, bool bDatatype, bool bDescription, bool bItemID,
                bool bName, bool bPath, bool bQuality, bool bServerTimestamp,
                bool bSourceTimestamp, bool bValue, bool bWriteable)
            {
                // Each flag adds its own distinct power of two, so the sum acts as a bitwise OR.
                // For example, bName and bValue alone give 0x0040 + 0x0002 = 0x0042.
                Attribute = (ushort)(Attribute + (bAlias ? Alias : 0));
                Attribute = (ushort)(Attribute + (bDatatype ? Datatype : 0));
                Attribute = (ushort)(Attribute + (bDescription ? Description : 0));
                Attribute = (ushort)(Attribute + (bItemID ? ItemID : 0));
                Attribute = (ushort)(Attribute + (bName ? Name : 0));
                Attribute = (ushort)(Attribute + (bPath ? Path : 0));
                Attribute = (ushort)(Attribute + (bQuality ? Quality : 0));
                Attribute = (ushort)(Attribute + (bServerTimestamp ? ServerTimestamp : 0));
                Attribute = (ushort)(Attribute + (bSourceTimestamp ? SourceTimestamp : 0));
                Attribute = (ushort)(Attribute + (bValue ? Value : 0));
                Attribute = (ushort)(Attribute + (bWriteable ? Writeable : 0));
            }
            public override string ToString()
            {
                ushort test = 2;
                return test.ToString();
            }
        }
        private static readonly string DateFormat = "MMM dd yyyy HH:mm:ss tt";
        /// <summary>
        /// Appended by GenerateUsername and GenerateDeviceUrl to a bare hub name that does not
        /// already end with it.
        /// </summary>
        public static readonly string AzureSuffix = ".azure-devices.net";
        #region Logger
        /// <summary>
        /// Stays null until InitializeLogTracker runs, which happens inside the first WriteLog
        /// call.
        /// </summary>
        private static LogTracker Logger;
        /// <summary>
        /// First eight characters of a random GUID, fixed for the life of the process; it is used
        /// both as the logger key and inside the log file name.
        /// </summary>
        private static string _logger_instanceid = Guid.NewGuid().ToString().Substring(0, 8);
        #endregion
        #region Payload(increment.json)
        /// <summary>
        /// Wraps each container in a JItemVQT and serializes the list in input order; an empty
        /// sequence gives the serialization of an empty list.
        /// </summary>
        public static string GeneratePayload(IEnumerable<ItemContainer> items)
        {
            var json = new List<JItemVQT>();
            foreach (var i in items)
            {
                json.Add(new JItemVQT(i));
            }
            return JResourceExtensions.JsonParse<List<JItemVQT>>(json);
        }
        /// <summary>
        /// Builds one JSON object per item that carries only the requested fields.
        /// </summary>
        public static string GeneratePayload(IEnumerable<ItemContainer> items, bool bAlias, bool bDatatype, bool bDescription, bool bItemID, bool bName, bool bPath, bool bQuality, bool bServerTimestamp, bool bSourceTimestamp, bool bValue, bool bWriteable)
        {
            // When quality, ID, value and both timestamps are all requested, the fixed JItemVQT
            // shape is used, and flags such as bName or bAlias then have no effect.
            var vqt = bQuality && bItemID && bValue && bServerTimestamp && bSourceTimestamp;
            if (vqt)
            {
                return GeneratePayload(items);
            }
            else
            {
                // Dictionaries let each object hold only the selected keys, and the keys are added
                // in a fixed order whatever order the flags were given in.
                var json = new List<Dictionary<string, object>>();
                foreach (var i in items)
                {
                    var item = new Dictionary<string, object>();
                    if (bAlias) item["Alias"] = i.Item.Alias;
                    if (bDatatype) item["Datatype"] = i.Item.Properties.DataType.Name;
                    if (bDescription) item["Description"] = i.Item.Properties.Description;
                    if (bItemID) item["ID"] = i.Item.GetItemIdentifier();
                    if (bName) item["Name"] = i.Item.UserFriendlyName;
                    // Joins the directory names with the item's own separator; for example,
                    // directories A and B with separator "/" give "A/B".
                    if (bPath) item["Path"] = string.Join(i.Item.DirectoryPathSeparator, i.Item.DirectoryPath.Select(d => d.Name));
                    if (bQuality) item["Quality"] = i.Item.Properties.GetQuality();
                    if (bServerTimestamp) item["ServerTimestamp"] = i.Item.Properties.ServerTimestamp;
                    if (bSourceTimestamp) item["SourceTimestamp"] = i.Item.Properties.SourceTimestamp;
                    if (bValue) item["Value"] = i.Item.Properties.Value;
                    if (bWriteable) item["Writeable"] = i.Item.Properties.Writeable;
                    json.Add(item);
                }
                return JResourceExtensions.JsonParse<List<Dictionary<string, object>>>(json);
            }
        }
        /// <summary>
        /// Same JItemVQT serialization as the first overload, but built from EItem instances.
        /// </summary>
        public static string GeneratePayload(List<EItem> items)
        {
            var json = new List<JItemVQT>();
            foreach (var i in items)
            {
                json.Add(new JItemVQT(i));
            }
            return JResourceExtensions.JsonParse<List<JItemVQT>>(json);
        }
        public static byte[] GenerateWillMessage(string topic)
        {
            // The body is a single iothub-MessageType/Will pair, serialized to JSON and then
            // encoded as UTF-8 bytes.
            var pair = new KeyValuePair<string, string>("iothub-MessageType", "Will");
            string json = JResourceExtensions.JsonParse<KeyValuePair<string, string>>(pair);
            return Encoding.UTF8.GetBytes(json);
        }
        #endregion
        #region device_id and topic
        /// <summary>
        /// With no property bag the topic ends in a trailing slash; for example, device "dev1"
        /// gives "devices/dev1/messages/events/".
        /// </summary>
        public static string GenerateTopic(string device_id)
        {
            return GenerateTopic(device_id, string.Empty);
        }
        /// <summary>
        /// Uses a fixed property bag, which is appended right after the trailing slash of the
        /// events topic.
        /// </summary>
        public static string GenerateTopicWithLocationPropertyBag(string device_id)
        {
            return GenerateTopic(device_id, "location=abcd&id=12345");
        }
        public static string GenerateTopic(string device_id, string property_bag)
        {
            try
            {
                // A null or empty device id gives null rather than a topic with an empty segment.
                if (string.IsNullOrEmpty(device_id))
                    return null;
                return string.IsNullOrEmpty(property_bag)
                    ? string.Format("devices/{0}/messages/events/", device_id)
                    : string.Format("devices/{0}/messages/events/{1}", device_id, property_bag);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return null;
        }
        public static string CloudToDeviceTopic(string device_id)
        {
            // The # wildcard matches every cloud-to-device message for the device. There is no
            // null check, so a null id gives "devices//messages/#".
            return string.Format("devices/{0}/messages/#", device_id);
        }
        public static string CloudTopicDeviceName(string topic)
        {
            // Splits on the URL-encoded slash "%2F". Part 1 must be "devices" for part 2 to be
            // returned; for example, "x%2Fdevices%2Fdev1%2Fmessages" gives "dev1". A topic with
            // too few parts throws, because nothing here catches it.
            var split = topic.Split(new string[] { "%2F" }, StringSplitOptions.None);
            return split[1] == "devices" ? split[2] : null;
        }
        #endregion
        #region username
        //https://docs.microsoft.com/en-us/azure/iot-hub/iot-hub-mqtt-support#using-the-mqtt-protocol-directly-as-a-device
        public static string GenerateUsername(string host_name, string device_id)
        {
            // Only the host is checked; a null or empty host gives null, and the device id is
            // inserted as given.
            if (string.IsNullOrEmpty(host_name))
                return null;

            // Adds the IoT Hub domain only when it is missing. For example, host "hub1" and device
            // "dev1" give "hub1.azure-devices.net/dev1/" followed by the fixed api-version query.
            return host_name.EndsWith(AzureSuffix)
                ? string.Format("{0}/{1}/?api-version=2018-06-30", host_name, device_id)
                : string.Format("{0}{2}/{1}/?api-version=2018-06-30", host_name, device_id, AzureSuffix);
        }
        /// <summary>
        /// Applies the same domain rule without the query. The SAS overloads use it to build the
        /// resource URI.
        /// </summary>
        public static string GenerateDeviceUrl(string host_name, string device_id)
        {
            if (string.IsNullOrEmpty(host_name))
                return null;
            return host_name.EndsWith(AzureSuffix)
                ? string.Format("{0}/{1}", host_name, device_id)
                : string.Format("{0}{2}/{1}", host_name, device_id, AzureSuffix);
        }
        #endregion
        #region sas token
        //https://docs.microsoft.com/en-us/azure/iot-hub/iot-hub-dev-guide-sas?tabs=node#sastoken
        //https://docs.microsoft.com/en-us/azure/iot-hub/iot-hub-mqtt-support#using-the-mqtt-protocol-directly-as-a-device
        public static string GenerateSasToken(string connection_string)
        {
            // Reads HostName, DeviceId and SharedAccessKey from a device connection string; any
            // key that is absent arrives as null.
            return GenerateSasToken(
                GetHostName(connection_string),
                GetDeviceID(connection_string),
                GetShareAccessKey(connection_string));
        }
        public static string GenerateSasToken(
            string host_name, string device_id)
        {
            return GenerateSasToken(host_name, device_id, device_id);
        }
        public static string GenerateSasToken(
            string host_name, string device_id, string device_key)
        {
            // The resource is the host plus "devices/{id}", for example
            // "hub1.azure-devices.net/devices/dev1". No policy name is passed, and the token lasts
            // 3600 seconds.
            return GenerateSasToken(GenerateDeviceUrl(host_name, "devices/" + device_id), device_key, null, 3600);
        }
        /// <summary>
        /// Res - encoded address string
        /// key - base64format, encoding variant that uses a 64 character alphabet that 
        /// consists of upper-case and lower-case Latin letters, the numerals 0 - 9, and the "+" and "/" symbols.
        /// </summary>
        /// <param name="resourceUri">the address of the service being accessed</param>
        /// <param name="key">client credentials used for authentication</param>
        /// <param name="policyName"></param>
        /// <param name="expiryInSeconds">the time after which this credential will no longer be valid (in seconds).</param>
        /// <returns>SAS token</returns>
        public static string GenerateSasToken(
            string resourceUri, string key, string policyName, int expiryInSeconds = 3600)
        {
            try
            {
                // Expiry is an absolute Unix time in whole seconds: the truncated seconds elapsed
                // now plus the lifetime. For example, 1,000,000 + 3600 gives "1003600".
                TimeSpan fromEpochStart =
                    DateTime.UtcNow - new DateTime(1970, 1, 1);
                string expiry =
                    Convert.ToString((int)fromEpochStart.TotalSeconds + expiryInSeconds);
                // The signed text is the URL-encoded resource, a newline, then the expiry string.
                // It must match the sr and se values packed into the token below.
                string str_to_sign =
                    WebUtility.UrlEncode(resourceUri) + "\n" + expiry;
                // The key must be valid base64. Otherwise the FormatException is caught below,
                // logged, and the method returns null.
                byte[] key_byte_array =
                    Convert.FromBase64String(key);

                HMACSHA256 hmac = new HMACSHA256(key_byte_array);
                byte[] str_to_sign_byte_array =
                    System.Text.Encoding.UTF8.GetBytes(str_to_sign);
                byte[] hash =
                    hmac.ComputeHash(str_to_sign_byte_array);

                // A base64 signature can contain '+', '/' and '=', so it is URL-encoded before
                // going into the query-style token.
                string base64_str = Convert.ToBase64String(hash);
                string encoded_resource = WebUtility.UrlEncode(resourceUri);
                string encoded_hash = WebUtility.UrlEncode(base64_str);

                //SharedAccessSignature format -- https://{iothub-name}.azure-devices.net/devices/{device-id}/messages/events?api-version={api-version}
                //Ref 1) https://docs.microsoft.com/en-us/azure/iot-hub/iot-hub-devguide-security#security-tokens
                string packedToken =
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "SharedAccessSignature sr={0}&sig={1}&se={2}",
                        encoded_resource,
                        encoded_hash,
                        expiry);

                // skn is added only when a policy name is given; the device overloads pass null,
                // so their tokens have no skn field.
                if (!string.IsNullOrEmpty(policyName))
                {
                    packedToken += "&skn=" + policyName;
                }
                return packedToken;
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return null;
        }
        #endregion
        #region connection_string
        /// <summary>
        /// Uses the same key names that GetHostName, GetDeviceID and GetShareAccessKey read back.
        /// </summary>
        public static string GenerateDeviceConnectionString(
            string hostname, string device_id, string device_key)
        {
            return string.Format("HostName={0};DeviceId={1};SharedAccessKey={2}",
                 hostname, device_id, device_key);
        }
        public static string ConverHubToDeviceConnectionString(
            string hub_connection_string, string device_id)
        {
            // The host comes from the hub string and the key from GetDevicePrimaryKey. Any
            // exception is logged and null is returned.
            try
            {
                string hostname = GetHostName(hub_connection_string);
                string device_key = GetDevicePrimaryKey(hub_connection_string, device_id);
                return GenerateDeviceConnectionString(hostname, device_id, device_key);
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return null;
        }
        public static bool IsAHubConnectionString(string connection_string)
        {
            if (string.IsNullOrEmpty(connection_string))
                return false;
            // Each ';' part is split only at its first '=', so base64 keys that end in '=' keep
            // their padding.
            IEnumerable<string[]> cs = connection_string.Split(';')
                .Select(i => i.Split(new char[] { '=' }, 2));
            // Needs more than two parts plus HostName, SharedAccessKeyName and SharedAccessKey
            // keys. "HostName=h;SharedAccessKeyName=p;SharedAccessKey=k" passes, while a device
            // string without SharedAccessKeyName fails.
            return cs.Count() > 2 
                && cs.Where(s => s[0].Equals("HostName")).Any()
                && cs.Where(s => s[0].Equals("SharedAccessKeyName")).Any() 
                && cs.Where(s => s[0].Equals("SharedAccessKey")).Any();
        }
        public static bool IsAConnectionStringWithSasToken(string connection_string)
        {
            // Plain substring checks, matched in any order or position; a null string throws.
            return
                connection_string.Contains("SharedAccessSignature=") &&
                connection_string.Contains("HostName=") &&
                connection_string.Contains("DeviceId=");
        }
        #endregion
        #region parse connection_string
        /// <summary>
        /// Returns the first label only when the host has exactly three dot-separated parts; for
        /// example, "hub1.azure-devices.net" gives "hub1". Any other input, including null, gives
        /// an empty string.
        /// </summary>
        public static string GetHubName(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    string[] spliteUrl = url.Split('.');
                    if (spliteUrl.Count() == 3)
                    {
                        return spliteUrl[0];
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return string.Empty;
        }
        public static string GetHostName(string connection_string)
        {
            return GetLineFromString(connection_string, "HostName");
        }
        public static string GetDeviceID(string connection_string)
        {
            return GetLineFromString(connection_string, "DeviceId");
        }
        public static string GetShareAccessKey(string connection_string)
        {
            return GetLineFromString(connection_string, "SharedAccessKey");
        }
        public static string GetSharedAccessKeyName(string connection_string)
        {
            return GetLineFromString(connection_string, "SharedAccessKeyName");
        }
        /// <summary>
        /// Keys match exactly and case-sensitively, so searching "SharedAccessKey" skips
        /// "SharedAccessKeyName". The first match wins, and null is returned when the key is
        /// absent.
        /// </summary>
        private static string GetLineFromString(string source, string search)
        {
            var connection_string_split = source.Split(';');
            foreach (var s in connection_string_split)
            {
                // Limit 2 keeps any later '=' inside the value. A part that equals the key but has
                // no '=' throws IndexOutOfRangeException at s2[1], and a null source throws before
                // the loop.
                var s2 = s.Split(new char[] { '=' }, 2);
                if (s2[0].Equals(search))
                {
                    return s2[1];
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Replaces a recognized raw message with a Problem/Cause/Recommended action text and
        /// returns any other message unchanged. The device and DeviceNotFound cases match by
        /// prefix, and the registry manager cases match anywhere in the text. The first matching
        /// branch wins.
        /// </summary>
        public static string GetErrorMessage(string message, string connection_string)
        {
            try
            {
                if (message.StartsWith("InnerDeviceConnect: IotHubCommunicationException"))
                {
                    message = "Problem: OPC Expert could not reach \"" + GetHostName(connection_string) + "\".\n\nCause: " +
                        "The HostName/URL may be malformed or incorrect or network connection is not available." +
                        "\n\nRecommended action: " +
                        "Ensure connection string contains the correct URL and network connectivity is available.";
                }
                else if (message.StartsWith("InnerDeviceConnect: FormatException"))
                {
                    message = "Problem: OPC Expert received a parsing error with the SharedAccessKey.\n\nCause: " +
                        "The SharedAccessKey may be incorrect.\n\nRecommended action: " +
                        "Ensure the connection string is entered correctly.";
                }
                else if (message.StartsWith("InnerDeviceConnect: UnauthorizedException"))
                {
                    message = "Problem: OPC Expert could not connect to IoT device \"" + GetDeviceID(connection_string) + "\".\n\nCause: " +
                        "The DeviceId and/or ShareAccessKey are incorrect.\n\nRecommended action: " +
                        "Ensure DeviceId and SharedAccessKey in the connection string are correct.";
                }
                else if (message.StartsWith("DeviceNotFoundException"))
                {
                    message = "Problem: OPC Expert could not connect to IoT device \"" + GetDeviceID(connection_string) + "\".\n\nCause: " +
                        "The IoT Device may not have been setup correctly, or the DeviceId may be malformed.\n\nRecommended action: " +
                        "Ensure IoT Device is setup correct and the DeviceId in connection string matches target the IoT Device";
                }
                else if (message.Contains("CreateRegistryManager: IotHubCommunicationException") ||
                    message.Contains("GetRegManagerDevices: IotHubCommunicationException:"))
                {
                    message = "Problem: OPC Expert could not reach \"" + GetHostName(connection_string) + "\"" +
                        ".\n\nCause: The HostName/URL may be malformed or incorrect or network connection is not available." +
                        "\n\nRecommended action: Ensure connection string contains the correct URL and network connectivity is available.";
                }
                else if (message.Contains("CreateRegistryManager: FormatException"))
                {
                    message = "Problem: OPC Expert received a parsing error with the SharedAccessKey.\n\nCause: " +
                        "The SharedAccessKey may be incorrect.\n\nRecommended action: " +
                        "Ensure the connection string is entered correctly.";
                }
                else if (message.Contains("CreateRegistryManager: UnauthorizedException"))
                {
                    message = "Problem: OPC Expert could not connect to IoT Hub \"" + GetHostName(connection_string) + "\"" +
                        "." +
                        "\n\nCause: Either the SharedAccessKeyName or SharedAccesKey are incorrect.\n\nRecommended action: " +
                        "Ensure the SharedAccessKey corresponds to the correct SharedAccessKeyName. " +
                        "Or ensure the connection string is for an IoT Hub and not for IoT Devices.";
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return message;
        }
        /// <summary>
        /// Maps the same failures to a one-line text that starts with the quoted host. Here the
        /// registry cases use a ConnectRegistryManager prefix and StartsWith.
        /// </summary>
        public static string GetEventLogMessage(string message, string connection_string)
        {
            try
            {
                // The host is read before any branch, so a null connection string throws here;
                // that exception is logged and the message comes back unchanged.
                string hostname = GetHostName(connection_string);
                if (message.StartsWith("InnerDeviceConnect: IotHubCommunicationException"))
                {
                    message = string.Format("\"{0}\": Unable to reach IoT Hub Host", hostname);
                }
                else if (message.StartsWith("InnerDeviceConnect: FormatException"))
                {
                    message = string.Format("\"{0}\": Unauthorized credentials, ensure SharedAccessKey is correct format", hostname);
                }
                else if (message.StartsWith("InnerDeviceConnect: UnauthorizedException"))
                {
                    message = string.Format("\"{0}\": Unauthorized credentials, ensure DeviceId and SharedAccessKey are correct", hostname);
                }
                else if (message.StartsWith("DeviceNotFoundException"))
                {
                    string deviceID = AzureIoT.GetDeviceID(connection_string);
                    message = string.Format("\"{0}\": Unable to reach IoT Device \"{1}\"", hostname, deviceID);
                }
                else if (message.StartsWith("ConnectRegistryManager: IotHubCommunicationException"))
                {
                    message = string.Format("\"{0}\": Unable to reach IoT Hub Host", hostname);
                }
                else if (message.StartsWith("ConnectRegistryManager: FormatException"))
                {
                    message = string.Format("\"{0}\": Unauthorized credentials, ensure SharedAccessKey is correct format", hostname);
                }
                else if (message.StartsWith("ConnectRegistryManager: UnauthorizedException"))
                {
                    message = string.Format("\"{0}\": Unauthorized credentials, ensure SharedAccessKeyName and SharedAccessKey are correct", hostname);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return message;
        }
        #region Connect device or RegistryManager
        public static bool Connect(string connection_string)
        {
            // A null or empty string returns false at once; otherwise a 10000 ms timeout is used.
            return string.IsNullOrEmpty(connection_string) ? false : Connect(connection_string, 10000);
        }
        public static bool Connect(string connection_string, uint timeout)
        {
            // The presence of DeviceId picks the mode. A hub string is checked by opening a
            // RegistryManager, and a device string by opening a DeviceClient.
            return string.IsNullOrEmpty(GetDeviceID(connection_string))
                ? ConnectRegistryManager(connection_string)
                : ConnectDeviceClientWithTimeout(connection_string, timeout);
        }
        /// <summary>
        /// The second string is tried only when the first returns false. An exception from the
        /// first propagates, so the second is then never tried.
        /// </summary>
        public static bool Connect(string connection_string1, string connection_string2)
        {
            if (Connect(connection_string1))
                return true;
            return Connect(connection_string2);
        }
        public static bool ConnectRegistryManager(string connection_string)
        {
            // CreateRegistryManager either returns an opened manager or throws, so this yields
            // true or an exception.
            var rm = CreateRegistryManager(connection_string);
            return rm != null ? true : false;
        }
        public static bool ConnectDeviceClient(string connection_string)
        {
            return InnerDeviceConnect(connection_string, 10000);
        }
        public static bool ConnectDeviceClientWithTimeout(
            string connection_string, uint timeout)
        {
            return InnerDeviceConnect(connection_string, timeout);
        }
        /// <summary>
        /// Opens a DeviceClient synchronously, notes success, then closes and disposes it, which
        /// tests the credentials and network only at this moment. Any failure reaches the caller as
        /// an exception rather than false.
        /// </summary>
        private static bool InnerDeviceConnect(
            string connection_string, uint timeout)
        {
            DeviceClient deviceClient;
            ConnectionStatus connectionStatus = ConnectionStatus.Disconnected;
            try
            {
                deviceClient = DeviceClient.CreateFromConnectionString(connection_string);
                deviceClient.OperationTimeoutInMilliseconds = timeout;
                deviceClient.OpenAsync().GetAwaiter().GetResult();
                // Set as soon as OpenAsync completes; a failure during CloseAsync still throws
                // past the return.
                connectionStatus = ConnectionStatus.Connected;
                deviceClient.CloseAsync().GetAwaiter().GetResult();
                deviceClient.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
            return (connectionStatus == ConnectionStatus.Connected) ? true : false;
        }
        #endregion
        #region Devices
        public static IEnumerable<string> GetDevices(string connection_string)
        {
            try
            {
                return null;
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return null;
        }
        /// <summary>
        /// Reads the text after the first "devicebound&amp;" as '&amp;'-separated key=value pairs.
        /// For example, ".../devicebound&amp;a=1&amp;b=2" gives a=1 and b=2, and a repeated key
        /// keeps its last value.
        /// </summary>
        public static Dictionary<string, string> C2DProperties(string topic)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                var column = topic.Split(new string[] { "devicebound&" }, StringSplitOptions.None);
                if (column.Count() > 1)
                {
                    var items = column[1].Split('&');
                    foreach (var i in items)
                    {
                        // The split has no limit, so "k=a=b" keeps only "a". A pair without '='
                        // throws; the error is logged and the pairs read so far are returned.
                        var item = i.Split('=');
                        result[item[0]] = item[1];
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return result;
        }
        /// <summary>
        /// Maps each device id to its keys, ETag, connection state, status, status reason and
        /// update time, all held as strings.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetDevicesWithProperties(string connection_string)
        {
            try
            {
                Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();
                var devices = GetRegManagerDevices(connection_string);
                // GetRegManagerDevices logs and rethrows any failure.
                // That exception is logged and rethrown.
                foreach (var d in devices)
                {
                    try
                    {
                        // A repeated id keeps its first entry.
                        if (!dict.ContainsKey(d.Id))
                        {
                            dict.Add(d.Id, new Dictionary<string, string>
                            {
                                { "PrimaryKey", d.Authentication.SymmetricKey.PrimaryKey },
                                { "SecondaryKey", d.Authentication.SymmetricKey.SecondaryKey },
                                { "ETag", d?.ETag },
                                { "ConnectionState", d.ConnectionState.ToString() },
                                { "Status", d.Status.ToString() },
                                { "StatusReason", d.StatusReason?.ToString() },
                                { "StatusUpdatedTime", d.StatusUpdatedTime.ToString() },
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // A device whose entry throws, for example one without a symmetric key, is
                        // skipped and the loop goes on.
                        continue;
                    }
                }
                return dict;
            }
            catch (Exception e)
            {
                WriteLog(e);
                throw e;
            }
        }
        private static IEnumerable<Device> GetRegManagerDevices(string connection_string)
        {
            try
            {
                // Requests up to int.MaxValue devices in one call and blocks on the async result.
                var result = CreateRegistryManager(connection_string)
                    .GetDevicesAsync(int.MaxValue).GetAwaiter().GetResult();
                return result;
            }
            catch (Exception e)
            {
                WriteLog(e);
                throw;
            }
            return null;
        }
        private static RegistryManager CreateRegistryManager(string connection_string)
        {
            try
            {
                // The manager is opened before it is returned, so callers get a connected instance
                // or an exception.
                RegistryManager registryManager =
                    RegistryManager.CreateFromConnectionString(connection_string);
                registryManager.OpenAsync().GetAwaiter().GetResult();
                return registryManager;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region connection_string
        /// <summary>
        /// Splits at the first '=' so base64 padding survives. Parts without '=', such as an empty
        /// trailing part, are skipped, and repeated keys keep the last value.
        /// </summary>
        public static Dictionary<string, string> ParseConnectionString(
            string connection_string)
        {
            try
            {
                if (string.IsNullOrEmpty(connection_string))
                    return null;
                Dictionary<string, string> dict = new Dictionary<string, string>();
                var column = connection_string.Split(';');
                foreach (var c in column)
                {
                    var kv = c.Split(new char[] { '=' }, 2);
                    if (kv.Count() < 2)
                        continue;
                    dict[kv[0]] = kv[1];
                }
                // The full input is also stored under "ConnectionString", overwriting any such key
                // parsed from the input. For example, "HostName=h;DeviceId=d" gives three entries.
                dict["ConnectionString"] = connection_string;
                return dict;
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return null;
        }
        public static string GetDevicePrimaryKey(string connection_string, string device_id)
        {
            return null;
        }
        #endregion
        #region Logger
        /// <summary>
        /// Gets the logger by instance id once, then initializes it if it is not yet initialized.
        /// Failures only reach the console, which can leave Logger null or uninitialized; WriteLog
        /// then catches the resulting exception.
        /// </summary>
        private static void InitializeLogTracker()
        {
            try
            {
                if (Logger == null)
                {
                    Logger = LogManager.GetLogger(_logger_instanceid);
                }
                if (!Logger.Initialized)
                {
                    Logger.Initialize(
                        "Log Files",
                        string.Format("{0}.{1}", nameof(AzureIoT), _logger_instanceid));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        private static void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();
                // Frame 1 is the method that called WriteLog, giving lines such as "GenerateTopic
                // - ArgumentException : message".
                var message = string.Format("{0} - {1} : {2}",
                    new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name,
                    exception.GetType().Name,
                    exception.Message);
                Logger.WriteError(message);
                Console.WriteLine(message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        private static void WriteLog(string format, params object[] obj)
        {
            try
            {
                InitializeLogTracker();
                // With params and no arguments, obj is an empty array rather than null, so
                // string.Format still runs and any braces in the format must be valid.
                var message = (obj == null) ? format : string.Format(format, obj);
                Logger.WriteInfo(message);
                Console.WriteLine(message);
            }
            catch (Exception e)
            {
                Console.WriteLine("WriteLog: " + e.Message);
            }
        }
        #endregion
    }
}
