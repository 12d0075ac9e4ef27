/*
 * Defines a duplex service contract and the client-side pieces needed to use it. A caller builds
 * an IClientCommandsCallback, sets its delegate properties, and wraps it in an InstanceContext.
 * That context is passed to ClientCommands, whose channel calls the ICommandUpdate operations. The
 * service replies on the same channel through the one-way ICommandCallback operations. Each reply
 * is routed to whichever delegate is set, and one lock keeps the handlers from running at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;

namespace SparkplugBDataExchange
    {
    public class SparkplugBInterfaces
        {
        #region Classes and Delegates
        /// <summary>
        /// Holds only the delegate types that IClientCommandsCallback stores and invokes; it has no
        /// instance members of its own.
        /// </summary>
        public class CommandObject
            {
            public delegate void DeviceConnectionChange(string status, string reason);
            public delegate void SparkplugBCSVCallback(string json, bool encode, string topic);
            public delegate void ServerUpdate(string sValue);
            }
        #endregion

        #region ICommandCallback Interface
        /// <summary>
        /// Every operation is one-way, so the service does not wait for the client's handler to
        /// finish. Any return value or exception from the handler never reaches the sender.
        /// </summary>
        public interface ICommandCallback
            {
            [OperationContract(IsOneWay = true)]
            void UpdatedTesting(string symbol);

            [OperationContract(IsOneWay = true)]
            void DeviceConnectionStatusChange(string status, string reason);

            [OperationContract(IsOneWay = true)]
            void SparkplugBCsvCallback(string line, bool encode, string topic);
            }
        #endregion

        #region ICommandUpdate SOAP Duplex Service Interface
        /// <summary>
        /// CallbackContract makes this a duplex contract. A client can only open it with a callback
        /// object implementing ICommandCallback, which ClientCommands receives through its
        /// InstanceContext.
        /// </summary>
        [ServiceContract(Namespace = "http://OPC.Expert.Sample",
        CallbackContract = typeof(ICommandCallback))]
        public interface ICommandUpdate
            {
            [OperationContract]
            void Initialize();
            /// <summary>
            /// encode a string datavalue argument with a topic string argument to produce a byte array of Sparkplug B payload.
            /// </summary>
            [OperationContract]
            byte[] StringEncode(String payload, String topic);

            /// <summary>
            /// Encode a KeyValue XML payload and a topic to produce a byte array of Sparkplug B payload.
            /// </summary>
            [OperationContract]
            byte[] Encode(XmlElement payload, String topic);

            [OperationContract]
            byte[] EncodeToJson(XmlElement payload);

            /// <summary>
            /// Decode a json payload to a KeyValue XML payload.
            /// </summary>
            [OperationContract]
            XmlElement DecodeJsonToXml(String json);

            /// <summary>
            /// Decode a byte array payload and a topic string to produce a KeyValue XML payload.
            /// </summary>
            [OperationContract]
            XmlElement Decode(byte[] payload, String topic);

            [OperationContract]
            bool ConnectDeviceClient(String connection_string);

            [OperationContract]
            bool ConnectRegistryManager(String connection_string);

            [OperationContract]
            bool UpdateDeviceTwin(string target_device, Dictionary<string, string> tags);

            [OperationContract]
            bool SendTelemetryData(XmlElement payload);

            [OperationContract]
            IEnumerable<string> QueryRegistryManager(String query_string);

            [OperationContract]
            bool SendDesiredProperties(String device_id, Dictionary<string, string> properties);

            [OperationContract]
            bool DisconnectDeviceClient();

            /// <summary>
            /// Callers that omit expiryInSeconds get 3600 seconds, which is one hour.
            /// </summary>
            [OperationContract]
            String GenerateSasToken(String resourceUri, String key, String policyName, int expiryInSeconds = 3600);

            [OperationContract]
            bool ConnectDeviceClientPlus(String hostname, String devicename, String key);

            [OperationContract]
            bool ConnectDeviceClientWithTimeout(String connection_string, uint timeout);

            /// <summary>
            /// Get devices from IoT Hub registry - returns device IDs only
            /// </summary>
            [OperationContract]
            IEnumerable<string> GetHubDevices(String connection_string);

            /// <summary>
            /// Get devices from IoT Hub registry with device properties/state
            /// Returns dictionary where key is device ID and value is dictionary of property name -> value
            /// </summary>
            [OperationContract]
            Dictionary<string, Dictionary<string, string>> GetHubDevicesWithProperties(String connection_string);

            [OperationContract]
            String GetDevicePrimaryKey(String connection_string, String device_id);

            [OperationContract]
            bool SendDeviceTelemetry(String device_id, XmlElement payload);

            [OperationContract]
            String GetArchivePath();

            [OperationContract]
            String GetTreeViewDocument();

            [OperationContract]
            String PollPreviousVirtualContainer();

            [OperationContract]
            String PollPreviousJsonContainer(bool encode);
            }
        #endregion

        #region SOAP Client Implementation
        /// <summary>
        /// Adds no members beyond its constructor; the ICommandUpdate operations are reached
        /// through the inherited Channel property. The callbackinstance argument should wrap an
        /// ICommandCallback implementation such as IClientCommandsCallback, so incoming callbacks
        /// have somewhere to go.
        /// </summary>
        public class ClientCommands : DuplexClientBase<ICommandUpdate>
            {
            public ClientCommands(InstanceContext callbackinstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(callbackinstance, binding, remoteAddress)
                {
                }
            }
        #endregion

        #region IClientCommandsCallback Implementation
        /// <summary>
        /// Forwards each incoming callback to a delegate property. A delegate left null turns that
        /// callback into a no-op through the null-conditional Invoke, so unhandled callbacks are
        /// silently dropped.
        /// </summary>
        public class IClientCommandsCallback : ICommandCallback
            {
            public CommandObject.ServerUpdate UpdateDelegate { get; set; }
            public CommandObject.DeviceConnectionChange DeviceDelegate { get; set; }
            public CommandObject.SparkplugBCSVCallback SparkplugBDelegate { get; set; }
            /// <summary>
            /// A second handler for the same CSV callback, invoked after SparkplugBDelegate with
            /// identical arguments, letting two consumers receive each line.
            /// </summary>
            public CommandObject.SparkplugBCSVCallback SparkplugBDelegateSecond { get; set; }

            /// <summary>
            /// A single lock shared by all three callback methods. Handlers on one instance
            /// therefore never overlap, and a slow handler delays every other callback that arrives
            /// meanwhile.
            /// </summary>
            private object oDelLock = new object();

            /// <summary>
            /// Leaves all delegates null; assign them through the properties before the service
            /// starts calling back, or those callbacks are lost.
            /// </summary>
            public IClientCommandsCallback()
                {
                }

            public IClientCommandsCallback(CommandObject.ServerUpdate Update)
                {
                UpdateDelegate = Update;
                }

            public IClientCommandsCallback(CommandObject.DeviceConnectionChange DeviceUpdate)
                {
                DeviceDelegate = DeviceUpdate;
                }

            /// <summary>
            /// Each constructor sets only one delegate. Any other handler, including
            /// SparkplugBDelegateSecond, must be assigned through its property.
            /// </summary>
            public IClientCommandsCallback(CommandObject.SparkplugBCSVCallback spb_upcate)
                {
                SparkplugBDelegate = spb_upcate;
                }

            public void DeviceConnectionStatusChange(string status, string reason)
                {
                lock (oDelLock)
                    {
                    DeviceDelegate?.Invoke(status, reason);
                    }
                }

            public void SparkplugBCsvCallback(String line, bool encode, string topic)
                {
                lock (oDelLock)
                    {
                    // The handlers run in order, first then second. If the first throws, the
                    // second is skipped for that line and the exception leaves this method.
                    SparkplugBDelegate?.Invoke(line, encode, topic);
                    SparkplugBDelegateSecond?.Invoke(line, encode, topic);
                    }
                }

            public void UpdatedTesting(String sValue)
                {
                lock (oDelLock)
                    {
                    // Runs under the same lock as the device-status and CSV callbacks, so it waits
                    // while either of those handlers is running.
                    UpdateDelegate?.Invoke(sValue);
                    }
                }
            }
        #endregion
        }
    }
