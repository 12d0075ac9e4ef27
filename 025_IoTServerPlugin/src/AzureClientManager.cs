/*
 * Keeps a process-wide table of AzureClient objects keyed by device ID and offers static helpers
 * that work with the hub's device registry. The telemetry and desired-property calls look up a
 * client in that table. The device-listing and key helpers instead each open their own
 * RegistryManager, through CreateRegistryManager, from the connection string they are given.
 * Several helpers log failures and return null or false, while CreateRegistryManager and
 * GetHubDevicesWithProperties rethrow. GenerateSasToken and IsAHubConnectionString are string
 * helpers that make no hub call.
 */
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Common.Exceptions;
using Microsoft.Azure.Devices.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace IoT_Server_Plugin {
    class AzureClientManager
    {
        #region Properties
        /// <summary>
        /// Shared by every caller of this class; keys are the device IDs parsed from the connection
        /// strings.
        /// </summary>
        public static Dictionary<string, AzureClient> Clients { get; set; } = new Dictionary<string, AzureClient>();
        #endregion

        /// <summary>
        /// Only creates and stores the client; Connect must be called on it before its DeviceClient
        /// or RegistryManager exists. A string with no device ID is ignored, and a second string
        /// for the same device replaces the earlier client.
        /// </summary>
        public static void ConnectAzureClient(string connection_string)
        {
            var device_id = connection_string.GetDeviceID();
            if (!string.IsNullOrEmpty(device_id))
            {
                Clients[device_id] = new AzureClient(connection_string);
            }
        }

        /// <summary>
        /// Returns false for an unknown ID. It also returns false when the client throws, for
        /// example when SendTelemetry refuses a client whose DeviceClient was never opened.
        /// </summary>
        public static bool SendDeviceTelemetry(string id, XmlElement payload)
        {
            try
            {
                if (Clients.ContainsKey(id))
                {
                    return Clients[id].SendTelemetry(payload);
                }
            }
            catch (System.Exception e)
            {
                Utilities.WriteLog(e);
            }
            return false;
        }

        /// <summary>
        /// If GetRegistryManagerDevices returns null, Select throws and the exception is logged
        /// here, so the caller gets null rather than an empty list.
        /// </summary>
        public static List<string> GetHubDevices(string connection_string) {
            try {
                return GetRegistryManagerDevices(connection_string).Select(d => d.Id).ToList();
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
            }
            return null;
        }

        public static IEnumerable<Device> GetRegistryManagerDevices(string connection_string) {
            try {
                // Opens a fresh RegistryManager on every call and asks for up to Int32.MaxValue
                // devices in one query.
                var awaiter = CreateRegistryManager(connection_string).GetDevicesAsync(Int32.MaxValue).GetAwaiter();
                return awaiter.GetResult();
            }
            catch (IotHubCommunicationException error) {
                // Only failures from GetDevicesAsync land here; CreateRegistryManager already
                // wraps its own communication errors in a plain Exception, which falls to the
                // general catch below and yields null.
                Utilities.WriteLog(error);
                throw new System.Exception("GetRegManagerDevices: IotHubCommunicationException: Could not reach " + connection_string.GetHostName() + ". InnerException: " + error.Message);
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
            }
            return null;
        }

        /// <summary>
        /// Maps each device ID to seven string fields. A device whose Authentication or
        /// SymmetricKey is null throws inside the inner try and is skipped, so the result can hold
        /// fewer devices than the registry. If the device list itself is null, the foreach throws
        /// and the outer catch rethrows.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetHubDevicesWithProperties(string connection_string) {
            try {
                Utilities.WriteLog("Retreiving device properties");
                Dictionary<string, Dictionary<string, string>> properties = new Dictionary<string, Dictionary<string, string>>();
                var devices = GetRegistryManagerDevices(connection_string);
                foreach (Device device in devices) {
                    try {
                        // A repeated device ID keeps its first entry instead of making Add throw.
                        if (!properties.ContainsKey(device.Id)) {
                            properties.Add(device.Id, new Dictionary<string, string>() {
                                { "PrimaryKey", device.Authentication.SymmetricKey.PrimaryKey },
                                { "SecondaryKey", device.Authentication.SymmetricKey.SecondaryKey },
                                { "ETag", device?.ETag },
                                { "ConnectionState", device.ConnectionState.ToString() },
                                { "Status", device.Status.ToString() },
                                { "StatusReason", device.StatusReason?.ToString() },
                                { "StatusUpdatedTime", device.StatusUpdatedTime.ToString() },
                            });
                        }
                    }
                    catch (System.Exception error) {
                        Utilities.WriteLog(error);
                    }
                }
                return properties;
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
                throw error;
            }
        }

        /// <summary>
        /// Reads the current twin, sets one desired-property entry and writes the twin back with
        /// its ETag, so the update is tied to the version just read. It needs a stored client whose
        /// Connect has set RegistryManager; otherwise it logs and returns false.
        /// </summary>
        public static bool SendDesiredProperties(string device_id, Dictionary<string, string> properties) {
            try {
                if (Clients.ContainsKey(device_id) && Clients[device_id].RegistryManager != null) {
                    Utilities.WriteLog("Sending device's desired properties");
                    var twin = Clients[device_id].RegistryManager.GetTwinAsync(device_id).GetAwaiter().GetResult();
                    // The key is the runtime type name, so for a Dictionary<string, string> the
                    // desired property is named Dictionary`2 and its value is the whole
                    // dictionary.
                    twin.Properties.Desired[properties.GetType().Name] = properties;
                    Clients[device_id].RegistryManager.UpdateTwinAsync(twin.DeviceId, twin, twin.ETag).GetAwaiter().GetResult();
                    return true;
                }
                else
                    Utilities.WriteLog("Error, could not access registry manager");
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
            }
            return false;
        }

        /// <summary>
        /// Builds a shared access signature that is valid for expiryInSeconds from now. Example: at
        /// T seconds since the Unix epoch with the default 3600, se is T+3600. The signed text is
        /// the URL-encoded resource URI, then a newline, then that number.
        /// </summary>
        public static string GenerateSasToken(string resourceUri, string key, string policyName, int expiryInSeconds = 3600) {
            TimeSpan fromEpochStart = DateTime.UtcNow - new DateTime(1970, 1, 1);
            string expiry = Convert.ToString((int)fromEpochStart.TotalSeconds + expiryInSeconds);
            string stringToSign = WebUtility.UrlEncode(resourceUri) + "\n" + expiry;
            // The key must be Base64; a malformed key throws FormatException out to the caller.
            var byte_obj = Convert.FromBase64String(key);
            var sht256_obj = new HMACSHA256(byte_obj);
            var stringToSign_bytes = Encoding.UTF8.GetBytes(stringToSign);
            var hash_obj = sht256_obj.ComputeHash(stringToSign_bytes);
            var signature = Convert.ToBase64String(hash_obj);
            // Base64 output can contain '+', '/' and '=', which would break the query-style token,
            // so the signature is URL-encoded.
            string encodedSignature = WebUtility.UrlEncode(signature);
            string encodedResourceUri = WebUtility.UrlEncode(resourceUri);
            string token = string.Format(CultureInfo.InvariantCulture, "SharedAccessSignature sr={0}&sig={1}&se={2}", encodedResourceUri, encodedSignature, expiry);

            // A null or empty policyName yields a token without the skn field.
            if (!string.IsNullOrEmpty(policyName))
                token += "&skn=" + policyName;

            return token;
        }

        public static string GetDevicePrimaryKey(string connection_string, string device_id) {
            return InnerGetPrimaryKey(connection_string, device_id);
        }

        /// <summary>
        /// Opens a new RegistryManager, fetches the device and reads its primary symmetric key. Any
        /// failure, including a null device or a null key holder along the chain, is logged and
        /// becomes null.
        /// </summary>
        private static string InnerGetPrimaryKey(string connection_string, string device_id) {
            try {
                return AsyncHelpers.RunSync(() => CreateRegistryManager(connection_string).GetDeviceAsync(device_id)).Authentication.SymmetricKey.PrimaryKey;
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
            }
            return null;
        }

        public static RegistryManager CreateRegistryManager(string connection_string) {
            try {
                var registry_manager_obj = Microsoft.Azure.Devices.RegistryManager.CreateFromConnectionString(connection_string);
                // Opened before returning so callers can use it at once; the catches below add the
                // host name or a hint about which credential part to check.
                registry_manager_obj.OpenAsync().GetAwaiter().GetResult();
                return registry_manager_obj;
            }
            catch (FormatException e) {
                Utilities.WriteLog(e);
                throw new System.Exception("CreateRegistryManager: FormatException: SharedAccessKey is malformed. InnerException: " + e.Message);
            }
            catch (IotHubCommunicationException error) {
                Utilities.WriteLog(error);
                throw new System.Exception("CreateRegistryManager: IotHubCommunicationException: Could not reach " + connection_string.GetHostName() + ". InnerException: " + error.Message);
            }
            catch (UnauthorizedException error) {
                Utilities.WriteLog(error);
                throw new System.Exception("CreateRegistryManager: UnauthorizedException: Ensure SharedAccessKeyName and SharedAccessKey are correct. InnerException: " + error.Message);
            }
            catch (System.Exception error) {
                Utilities.WriteLog(error);
                throw error;
            }
        }

        /// <summary>
        /// True only for strings that name HostName, SharedAccessKeyName and SharedAccessKey; name
        /// matching is case-sensitive.
        /// </summary>
        public static bool IsAHubConnectionString(string connection_string) {
            if (string.IsNullOrEmpty(connection_string))
                return false;

            // The limit of 2 splits each segment only at its first '=', so Base64 padding such as
            // SharedAccessKey=abc== stays in the value.
            var keyValuePairs = connection_string.Split(';').Select(i => i.Split(new char[] { '=' }, 2));
            // Example: HostName=h;SharedAccessKeyName=p;SharedAccessKey=k has three segments
            // carrying all three names, so it returns true. A device string carrying DeviceId
            // instead of SharedAccessKeyName returns false.
            return keyValuePairs.Count() > 2 && keyValuePairs.Where(s => s[0].Equals("HostName")).Any() && keyValuePairs.Where(s => s[0].Equals("SharedAccessKeyName")).Any() && keyValuePairs.Where(s => s[0].Equals("SharedAccessKey")).Any();
        }
    }
}
