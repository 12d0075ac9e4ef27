namespace IoT_Server_Plugin
{
    /// <summary>
    /// Names of all methods available in plugin.
    /// </summary>
    public struct MethodNames
    {
        /// <summary>
        /// Name of the method allowing to connect to the server.  
        /// </summary>
        public const string ConnectRegistryManager = "ConnectRegistryManager";

        /// <summary>
        /// Name of the method allowing to connect to the device.  
        /// </summary>
        public const string ConnectDeviceClient = "ConnectDeviceClient";

        /// <summary>
        /// Name of the method allowing to connect to the device with an expectedconnection time between device and server.  
        /// </summary>
        public const string ConnectDeviceClientWithTimeout = "ConnectDeviceClientWithTimeout";

        /// <summary>
        /// Name of the method allowing to send a telemetry.
        /// </summary>
        public const string SendTelemetry = "SendTelemetry";

        /// <summary>
        /// Name of the method allowing to encode a message to JSON format.
        /// </summary>
        public const string EncodeToJson = "EncodeToJson";

        /// <summary>
        /// Name of the method allowing to transform a message from JSON to XML format.
        /// </summary>
        public const string JsonToXml = "JsonToXml";

        /// <summary>
        /// Name of the method allowing to generate a Shared Access Signature token.
        /// </summary>
        public const string GenerateSasToken = "GenerateSasToken";

        /// <summary>
        /// Name of the method allowing to Query all devices in an IoT Hub.
        /// </summary>
        public const string GetHubDevices = "GetHubDevices";

        /// <summary>
        /// Name of the method allowing to Query all devices in an IoT Hub with a specific filter.
        /// </summary>
        public const string GetHubDevicesWithProperties = "GetHubDevicesWithProperties";

        /// <summary>
        /// Name of the method allowing to get primary key for the connection string.
        /// </summary>
        public const string GetDevicePrimaryKey = "GetDevicePrimaryKey";

        /// <summary>
        /// Name of the method allowing to disconnect from IoT_Hub.
        /// </summary>
        public const string DisconnectDeviceClient = "DisconnectDeviceClient";

    }

}
