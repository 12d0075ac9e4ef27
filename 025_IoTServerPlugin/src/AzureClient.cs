/*
 * Wraps one IoT Hub connection string and gives access to both device-side telemetry and the hub
 * registry for it. Connect builds a DeviceClient when the string yields a device ID and opens it
 * synchronously. It then opens a RegistryManager for the same string whether or not a device ID
 * was found. The SDK's status callback stores ConnectionStatus, and Connect derives Connected from
 * it. SendTelemetry turns an XML payload into a UTF-8 JSON message and sends it through the
 * DeviceClient, reporting success as a bool, while GetDeviceTwin reads the twin once and caches
 * it.
 */
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Client.Exceptions;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using DotNetty.Transport.Channels;
using Microsoft.Azure.Devices.Shared;
using System.Net.Sockets;

namespace IoT_Server_Plugin {
    class AzureClient {

        #region Properties
        public string PrimaryConnectionString { get; set; }
        public RegistryManager RegistryManager { get; set; }
        public bool Connected { get; set; }
        public DeviceClient DeviceClient { get; set; }
        /// <summary>
        /// Filled by GetDeviceTwin; once set it is returned as is and never re-read from the hub.
        /// </summary>
        private Microsoft.Azure.Devices.Shared.Twin DeviceTwin { get; set; } // default is null
        public ConnectionStatus ConnectionStatus { get; set; } = ConnectionStatus.Disconnected;
        /// <summary>
        /// Milliseconds; Connect copies it once to the DeviceClient's operation timeout, so
        /// changing it after Connect does not affect an already open client.
        /// </summary>
        public uint ConnectionTimeout { get; set; } = 10000;
        /// <summary>
        /// Derived only from whether DeviceClient is set; the setter discards any assignment.
        /// </summary>
        private bool UseDeviceClient { get => DeviceClient != null; set { } }
        #endregion
        private bool bDeviceConnectCall = false;

        #region Methods
        public AzureClient(string connection_string) {
            PrimaryConnectionString = connection_string;
        }

        public void Initialize() {
        }

        /// <summary>
        /// Returns true only when a DeviceClient was opened and the status handler had reported
        /// Connected by the time OpenAsync returned. A string without a device ID still gets a
        /// RegistryManager but returns whatever Connected already held, false by default. The
        /// listed SDK failures are logged and rethrown as plain exceptions whose message names the
        /// likely cause.
        /// </summary>
        public bool Connect() {
            try {
                if (!string.IsNullOrEmpty(PrimaryConnectionString?.GetDeviceID()))
                {
                    Utilities.WriteLog("Connecting to Azure IoT Device \"{0}\"", PrimaryConnectionString.GetDeviceID());
                    DeviceClient = DeviceClient.CreateFromConnectionString(PrimaryConnectionString, null);
                    DeviceClient.OperationTimeoutInMilliseconds  = ConnectionTimeout;
                    // Registered before OpenAsync so the handler records the status change that
                    // opening causes, which the line after OpenAsync reads.
                    DeviceClient.SetConnectionStatusChangesHandler(DeviceConnectionStatusChange);
                    DeviceClient.OpenAsync().GetAwaiter().GetResult();
                    // Reads the status the handler stored; if no Connected callback has run yet,
                    // this stays false even though OpenAsync returned.
                    Connected = ConnectionStatus == ConnectionStatus.Connected;
                }

                Utilities.WriteLog("Connecting to IoT Hub \"{0}\"", PrimaryConnectionString.GetHostName());
                // Runs whether or not a DeviceClient was made, so registry and twin calls also
                // work from a connection string that names only the hub.
                RegistryManager = AzureClientManager.CreateRegistryManager(PrimaryConnectionString);
            }
            catch (FormatException e) {
                Utilities.WriteLog(e);
                throw new System.Exception("InnerDeviceConnect: FormatException: SharedAccessKey is malformed. InnerException: " + e.Message);
            }
            catch (IotHubCommunicationException error) {
                Utilities.WriteLog(error);
                throw new System.Exception("InnerDeviceConnect: IotHubCommunicationException: Could not reach " + PrimaryConnectionString.GetHostName() + ". InnerException: " + error.Message);
            }
            catch (UnauthorizedException error) {
                Utilities.WriteLog(error);
                throw new System.Exception("InnerDeviceConnect: UnauthorizedException: Ensure DeviceId and SharedAccessKey are correct. InnerException: " + error.Message);
            }
            catch (DeviceNotFoundException error) {
                Utilities.WriteLog(error);
                throw new System.Exception("DeviceNotFoundException: Ensure DeviceId is correct. InnerException: " + error.Message);
            }
            catch (ClosedChannelException error)
            {
                Utilities.WriteLog(error);
                throw new System.Exception("ClosedChannelException: InnerException: " + error.Message);
            }
            catch (SocketException error)
            {
                Utilities.WriteLog(error);
                throw new System.Exception("ClosedChannelException: InnerException: " + error.Message);
            }
            catch (System.Exception e) {
                throw e;
            }
            return Connected;
        }

        public bool Disconnect() {
            return !Connected;
        }

        /// <summary>
        /// Prefers the DeviceClient and falls back to the RegistryManager, looked up by the device
        /// ID parsed from the connection string. When neither exists it returns null, nothing is
        /// cached, and the next call tries again.
        /// </summary>
        public Microsoft.Azure.Devices.Shared.Twin GetDeviceTwin() {
            if (DeviceTwin == null)
            {
                if (DeviceClient != null)
                {
                    DeviceTwin = DeviceClient.GetTwinAsync().GetAwaiter().GetResult();

                }
                else if (RegistryManager != null)
                {
                    DeviceTwin = RegistryManager.GetTwinAsync(PrimaryConnectionString.GetDeviceID()).GetAwaiter().GetResult();
                }
            }
            return DeviceTwin;
        }

        public bool SendTelemetry(XmlElement payload) {
            // Checked outside the try, so this exception reaches the caller instead of becoming
            // false; AzureClientManager.SendDeviceTelemetry catches it and returns false.
            if (DeviceClient == null)
                throw new System.Exception("DeviceClient object not set to an instance. To resolve, use \"ConnectDeviceClient()\" and provide a connection string to connect to IoTHub Device");

            try
            {
                var json = Utilities.XmlToJSON(payload);
                // Marking the body as UTF-8 JSON lets the hub treat it as JSON rather than as
                // opaque bytes.
                var message = new Microsoft.Azure.Devices.Client.Message(Encoding.UTF8.GetBytes(json)) { ContentType = "application/json", ContentEncoding = "utf-8" };
                // Blocks until the async send finishes and passes on its success flag.
                return AsyncHelpers.RunSync(() => SendTelemetryAsync(DeviceClient, message));
            }
            catch (System.Exception e)
            {
                Utilities.WriteLog(e);
            }

            // Reached only when conversion or message building threw; send failures already come
            // back as false from SendTelemetryAsync.
            return false;
        }

        /// <summary>
        /// Turns every send exception into a logged false, so SendTelemetry sees only the bool;
        /// true means SendEventAsync completed without throwing.
        /// </summary>
        private async Task<bool> SendTelemetryAsync(DeviceClient device, Microsoft.Azure.Devices.Client.Message message)
        {
            try
            {
                await device.SendEventAsync(message);
            }
            catch (DeviceNotFoundException device_error) // example: "A device with ID = 'x' could not be found."
            {
                Utilities.WriteLog(device_error);
                return false;
            }
            catch (IotHubCommunicationException com_error)
            {
                Utilities.WriteLog(com_error);
                return false;
            }
            catch (System.Exception error)
            {
                Utilities.WriteLog(error);
                return false;
            }

            return true;
        }

        private void DeviceConnectionStatusChange(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            try
            {

                // Stored first so Connect can read the latest status as soon as OpenAsync returns.
                this.ConnectionStatus = status;

                Utilities.WriteLog("ConnectionStatus: {0} | Reason: {1}", status, reason);

                if (bDeviceConnectCall != true)
                {
                    return;
                }
                bDeviceConnectCall = false;
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed so none propagate back into the SDK's
                // callback.
                Utilities.WriteLog(ex);
            }
        }
        #endregion
    }
}
