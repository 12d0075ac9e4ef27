/*
 * Exposes one named IoT operation as a callable device method. The constructor turns Name into
 * fixed input and output IoTArgument children. Call writes the caller's values into the inputs by
 * position, and CallItems dispatches on Name to a handler. Each handler reads its inputs by
 * argument name, calls AzureClientManager or the JSON/XML utilities, and stores the result in the
 * output argument whose value Call returns. Argument items live as long as the method, so their
 * values carry over between calls. The encode and decode handlers report each JSON payload through
 * JsonHandler, and GoTo pages through the archive held by IoTDevice.
 */
using JsonUtilities;
using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace IoT_Server_Plugin
{
    class IoTMethod : IDeviceMethod
    {
        /// <summary>
        /// Raised with encode true after XML is turned into JSON, and with encode false after
        /// received bytes are turned into XML. byte_size receives the JSON string's Length.
        /// </summary>
        public delegate void PayloadDelegate(bool encode, DateTime timestamp, string topic, string json, int byte_size);
        public PayloadDelegate JsonHandler;
        /// <summary>
        /// Always reports Method; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }

        public string ItemID { get; set; }

        public string Name { get; set; }

        public string ServerID { get; set; }

        public uint TypeDefinition { get; set; }

        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Holds the argument items keyed by their ItemID, which the Create*Argument helpers build
        /// from this method's ItemID.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ItemProperties Properties { get; set; } = new ItemProperties();

        /// <summary>
        /// A plain counter changed only through IncreaseRef and DecreaseRef, each returning the new
        /// count. It has no lower bound, so DecreaseRef at 0 returns -1.
        /// </summary>
        public int Refs { get; set; } = 0;

        /// <summary>
        /// Name selects both the argument set built here and the handler that CallItems runs. A
        /// Name outside the known cases gets no arguments.
        /// </summary>
        public IoTMethod(string method_type, string identifier)
        {
            Name = method_type;
            ItemID = identifier;

            CreateInputArguments();
            CreateOutputArguments();
        }

        public void AddValueToQueue(object value)
        {

        }

        /// <summary>
        /// ToList returns a new list, so callers may change it without touching Children.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList<IDeviceChild>();
        }

        /// <summary>
        /// The values are given to the input arguments in their order; the outputs' values come back.
        /// </summary>
        public List<object> Call(List<object> arguments)
        {
            // Values are paired by position. Extra caller values are dropped, and inputs with no
            // matching value keep whatever an earlier call left in them. For ConnectDeviceClient,
            // passing only a connection string leaves ConnectionTimeout at its previous value.
            List<IDeviceItem> inputarguments = GetInputArguments();
            for (int i = 0; i < inputarguments.Count && i < arguments.Count; i++)
                inputarguments[i].Properties.Value = arguments[i];
            return CallItems(inputarguments)?.Select(o => o.Properties.Value).ToList();
        }

        private List<IDeviceItem> CallItems(List<IDeviceItem> inputarguments)
        {
            // Unknown names return null, which Call passes on as null rather than as an empty
            // list.
            switch (Name)
            {
                case "ConnectRegistryManager":
                    return ConnectRegistryManager(inputarguments);
                case "ConnectDeviceClient":
                case "ConnectDeviceClientWithTimeout":
                    return ConnectDeviceClient(inputarguments);
                case "SendTelemetry":
                    return SendTelemetry(inputarguments);
                case "EncodeToJson":
                    return EncodeToJson(inputarguments);
                case "JsonToXml":
                    return JsonToXml(inputarguments);
                case "GenerateSasToken":
                    return GenerateSasToken(inputarguments);
                case "GetHubDevices":
                    return GetHubDevices(inputarguments);
                case "GetHubDevicesWithProperties":
                    return GetHubDevicesWithProperties(inputarguments);
                case "GetDevicePrimaryKey":
                    return GetDevicePrimaryKey(inputarguments);
                case "DisconnectDeviceClient":
                    return DisconnectDeviceClient(inputarguments);

                case "GoTo":
                    return GoTo(inputarguments);

            }
            return null;
        }

        public int DecreaseRef()
        {
            Refs--;
            return Refs;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Only IoTArgument children tagged as inputs count. The result follows the enumeration
            // of Children, which Call relies on for positional pairing.
            return Children.Values.Where(c => c is IoTArgument d && d.AttributeType == IoTArgument.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => c is IoTArgument d && d.AttributeType == IoTArgument.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {

        }
        #region Methods

        /// <summary>
        /// Declares each operation's inputs in the order callers are expected to pass them to Call.
        /// ConnectDeviceClient and its WithTimeout form share one set.
        /// </summary>
        private void CreateInputArguments()
        {
            try
            {
                switch (Name)
                {
                    case "ConnectRegistryManager":
                        CreateInputArgument("ConnectionString", typeof(string));
                        break;
                    case "ConnectDeviceClient":
                    case "ConnectDeviceClientWithTimeout":
                        CreateInputArgument("ConnectionString", typeof(string));
                        CreateInputArgument("ConnectionTimeout", typeof(int));
                        break;
                    case "SendTelemetry":
                        CreateInputArgument("DeviceID", typeof(string));
                        CreateInputArgument("Payload", typeof(XmlElement));
                        break;
                    case "EncodeToJson":
                        CreateInputArgument("Payload", typeof(XmlElement));
                        CreateInputArgument("Topic", typeof(string));
                        break;
                    case "JsonToXml":
                        CreateInputArgument("Payload", typeof(byte[]));
                        CreateInputArgument("Topic", typeof(string));
                        break;
                    case "GenerateSasToken":
                        CreateInputArgument("Uri", typeof(string));
                        CreateInputArgument("Key", typeof(string));
                        CreateInputArgument("PolicyName", typeof(string));
                        CreateInputArgument("Expiry", typeof(int));
                        break;
                    case "GetHubDevices":
                        CreateInputArgument("ConnectionString", typeof(string));
                        break;
                    case "GetHubDevicesWithProperties":
                        CreateInputArgument("ConnectionString", typeof(string));
                        break;
                    case "GetDevicePrimaryKey":
                        CreateInputArgument("ConnectionString", typeof(string));
                        CreateInputArgument("DeviceID", typeof(string));
                        break;
                    case "DisconnectDeviceClient":
                        CreateInputArgument("DeviceID", typeof(string));
                        break;
                    case "GoTo":
                        CreateInputArgument("Next", typeof(bool));
                        CreateInputArgument("Index", typeof(long));
                        CreateInputArgument("EncodeCase", typeof(int));
                        CreateInputArgument("Topic", typeof(string));
                        break;
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        /// <summary>
        /// Every case declares exactly one output, which is why the handlers write to the first
        /// output argument.
        /// </summary>
        private void CreateOutputArguments()
        {
            try
            {
                switch (Name)
                {
                    case "ConnectRegistryManager":
                        CreateOutputArgument("Connected", typeof(bool));
                        break;
                    case "ConnectDeviceClient":
                    case "ConnectDeviceClientWithTimeout":
                        CreateOutputArgument("Connected", typeof(bool));
                        break;
                    case "SendTelemetry":
                        CreateOutputArgument("Success", typeof(bool));
                        break;
                    case "EncodeToJson":
                        CreateOutputArgument("Json", typeof(string));
                        break;
                    case "JsonToXml":
                        CreateOutputArgument("Payload", typeof(XmlElement));
                        break;
                    case "GenerateSasToken":
                        CreateOutputArgument("SasToken", typeof(string));
                        break;
                    case "GetHubDevices":
                        CreateOutputArgument("Devices", typeof(List<string>));
                        break;
                    case "GetHubDevicesWithProperties":
                        CreateOutputArgument("DeviceProperties", typeof(Dictionary<string, Dictionary<string, string>>));
                        break;
                    case "GetDevicePrimaryKey":
                        CreateOutputArgument("PrimaryKey", typeof(string));
                        break;
                    case "DisconnectDeviceClient":
                        CreateOutputArgument("Connected", typeof(bool));
                        break;
                    case "GoTo":
                        CreateOutputArgument("OutputArgument", typeof(XmlElement));
                        break;
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        private void CreateInputArgument(string name, Type type)
        {
            try
            {
                // The ItemID joins the method and argument names. For example, method M1 with
                // argument Topic gives M1.Input.Topic, so two methods can each hold an argument of
                // the same name. A duplicate key makes Children.Add throw, which is logged, and
                // that argument is dropped.
                IoTArgument arg = new IoTArgument(name,string.Format("{0}.Input.{1}",ItemID,name),IoTArgument.AttributeItems.InputArgument, new ItemProperties { DataType = type, StatusCode = 0, Writeable = false});

                Children.Add(arg.ItemID, arg);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        private void CreateOutputArgument(string name, Type type)
        {
            try
            {
                // The .Output. infix keeps keys apart where an input and an output share a name,
                // as Payload does for JsonToXml.
                IoTArgument arg = new IoTArgument(name, string.Format("{0}.Output.{1}",ItemID,name), IoTArgument.AttributeItems.OutputArgument, new ItemProperties { DataType = type, StatusCode = 0, Writeable = false});

                Children.Add(arg.ItemID, arg);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        #endregion

        #region Logic
        /// <summary>The text of the named input argument; null when the call lacks it.</summary>
        private static string Input(List<IDeviceItem> input, string name)
        {
            // Matches on Name, not ItemID, and the first match wins.
            return input.FirstOrDefault(i => i.Name == name)?.Properties.GetValueAsString();
        }

        private List<IDeviceItem> ConnectRegistryManager(List<IDeviceItem> input)
        {
            // These are the same item objects stored in Children, so setting Properties.Value here
            // is what Call later reads back.
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // The output is true when a registry manager object comes back. If the call
                // throws, the output keeps the value from the previous call.
                outputs.First().Properties.Value = AzureClientManager.CreateRegistryManager(Input(input, "ConnectionString")) != null;
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> ConnectDeviceClient(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                string connection_string = Input(input, "ConnectionString");
                // The client is then fetched by the device ID derived from the connection string.
                // Any exception along the way lands in the catch, which reports false.
                AzureClientManager.ConnectAzureClient(connection_string);
                AzureClient client = AzureClientManager.Clients[connection_string.GetDeviceID()];
                // Only a boxed int above zero is applied, so the uint cast cannot wrap. A value of
                // 0, a negative number or a non-int value leaves the client's current timeout.
                if (input.FirstOrDefault(i => i.Name == "ConnectionTimeout")?.Properties.Value is int timeout && timeout > 0)
                    client.ConnectionTimeout = (uint)timeout;
                outputs.First().Properties.Value = client.Connect();
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
                // The hub was not reached: the client is not connected.
                outputs.First().Properties.Value = false;
            }

            return outputs;
        }

        private List<IDeviceItem> SendTelemetry(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // A Payload that is not an XmlElement is passed on as null. If the send throws,
                // Success keeps its earlier value.
                outputs.First().Properties.Value = AzureClientManager.SendDeviceTelemetry(Input(input, "DeviceID"), input.FirstOrDefault(i => i.Name == "Payload")?.Properties.Value as XmlElement);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> EncodeToJson(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // A missing Topic reaches JsonHandler as an empty string.
                string topic = "";

                IDeviceItem item = input.FirstOrDefault(i => i.Name == "Topic");

                if (item != null)
                {
                    topic = item.Properties.GetValueAsString();
                }

                IDeviceItem payload = input.FirstOrDefault(i => i.Name == "Payload");

                if (payload != null)
                {
                    // A payload that is not an XmlElement leaves the Json output holding the
                    // previous call's value and raises no JsonHandler event.
                    if (payload.Properties.Value is XmlElement element)
                    {
                        string json = Utilities.XmlToJSON(element);

                        outputs.FirstOrDefault().Properties.Value = json;

                        JsonHandler?.Invoke(true,DateTime.Now,topic,json, json.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> JsonToXml(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                string topic = "";

                IDeviceItem item = input.FirstOrDefault(i => i.Name == "Topic");

                if (item != null)
                {
                    topic = item.Properties.GetValueAsString();
                }

                IDeviceItem payload = input.FirstOrDefault(i => i.Name == "Payload");

                if (payload != null)
                {
                    if (payload.Properties.Value is byte[] buffer)
                    {
                        // The bytes are read as UTF-8 before parsing. A byte array is the only
                        // accepted payload type, so any other value leaves the output unchanged.
                        string json = Encoding.UTF8.GetString(buffer);

                        XmlElement element = Utilities.JsonToXml(json);

                        outputs.FirstOrDefault().Properties.Value = element;

                        // A parse failure throws before this point, so JsonHandler only hears of
                        // payloads that converted.
                        JsonHandler?.Invoke(false, DateTime.Now, topic, json, json.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
                // Bad JSON gives no XML, not the last call's.
                outputs.First().Properties.Value = null;
            }

            return outputs;
        }

        private List<IDeviceItem> GenerateSasToken(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // Expiry falls back to 3600 unless the value is a boxed int. A value of 600 gives
                // 600, while the string "600" or a long 600 gives 3600.
                int expiry = input.FirstOrDefault(i => i.Name == "Expiry")?.Properties.Value is int seconds ? seconds : 3600;
                outputs.First().Properties.Value = AzureClientManager.GenerateSasToken(Input(input, "Uri"), Input(input, "Key"), Input(input, "PolicyName"), expiry);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> GetHubDevices(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // The Devices output takes the list returned by AzureClientManager; a failure
                // leaves the previous list in place.
                outputs.First().Properties.Value = AzureClientManager.GetHubDevices(Input(input, "ConnectionString"));
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> GetHubDevicesWithProperties(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // DeviceProperties is declared as a map from a string to a map of strings. On
                // error it keeps the previous value.
                outputs.First().Properties.Value = AzureClientManager.GetHubDevicesWithProperties(Input(input, "ConnectionString"));
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> GetDevicePrimaryKey(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // A missing ConnectionString or DeviceID is passed on as null.
                outputs.First().Properties.Value = AzureClientManager.GetDevicePrimaryKey(Input(input, "ConnectionString"), Input(input, "DeviceID"));
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        private List<IDeviceItem> DisconnectDeviceClient(List<IDeviceItem> input)
        {
            List<IDeviceItem> outputs = GetOutputArguments();

            try
            {
                // The output is true only when a client exists for the DeviceID and its Disconnect
                // returns false. An unknown ID short-circuits to false without calling Disconnect.
                outputs.First().Properties.Value = AzureClientManager.Clients.TryGetValue(Input(input, "DeviceID"), out AzureClient client) && !client.Disconnect();
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return outputs;
        }

        /// <summary>
        /// Pages through archived messages: Index is the current position (default -1), Next
        /// chooses the direction, Topic filters and EncodeCase picks the archived direction (Both, Encoded, Decoded). The result
        /// list is empty unless an output argument exists and Next is a bool.
        /// </summary>
        private List<IDeviceItem> GoTo(List<IDeviceItem> input_items)
        {
            // Starts empty and gains only the single output item, in whichever branch below sets
            // it.
            List<IDeviceItem> output_items = new List<IDeviceItem>();

            try
            {
                IoTArgument output = GetOutputArguments().FirstOrDefault() as IoTArgument;

                if (output != null)
                {
                    JsonUtilities.JsonArchiver.EncodeCase encode_case = JsonUtilities.JsonArchiver.EncodeCase.Both;

                    string topic = "";

                    long index = -1;


                    IDeviceItem topic_item = input_items.FirstOrDefault(i => i.Name == "Topic");

                    // Topic is taken only when it is a string; otherwise the filter stays empty.
                    if ((topic_item != null) && topic_item.Properties.Value is string)
                    {
                        topic = (string)topic_item.Properties.Value;
                    }

                    //EncodeCase
                    IDeviceItem encode_case_item = input_items.FirstOrDefault(i => i.Name == "EncodeCase");

                    // Only 0, 1 and 2 are mapped; any other int keeps Both.
                    if ((encode_case_item != null) && (encode_case_item.Properties.Value is int ecp))
                    {
                        switch (ecp)
                        {
                            case 0:
                                encode_case = JsonUtilities.JsonArchiver.EncodeCase.Both;
                                break;
                            case 1:
                                encode_case = JsonUtilities.JsonArchiver.EncodeCase.Encoded;
                                break;
                            case 2:
                                encode_case = JsonUtilities.JsonArchiver.EncodeCase.Decoded;
                                break;
                        }
                    }

                    // Index
                    IDeviceItem index_item = input_items.FirstOrDefault(i => i.Name == "Index");

                    // Index must be boxed as a long, matching the declared argument type. An int
                    // value leaves index at -1.
                    if ((index_item != null) && (index_item.Properties.Value is long i_val))
                    {
                        index = i_val;
                    }

                    // Next
                    IDeviceItem next_item = input_items.FirstOrDefault(i => i.Name == "Next");

                    if ((next_item != null) && (next_item.Properties.Value is bool b_val))
                    {
                        // Index -1 with Next true jumps to the newest archived container, ignoring
                        // Topic and EncodeCase. TotalCount is overwritten with
                        // IoTDevice.MessageCount before the container is converted to XML.
                        if (index < 0 && b_val)
                        {
                            JsonContainer container = IoTDevice.JsonArchiver.LastContainer;

                            container.TotalCount = IoTDevice.MessageCount;

                            XmlElement element = Utilities.ConvertToXmlElement(container);

                            output.SetValue(element);

                            output_items.Add(output);
                        }
                        else if (index == 0 && !b_val)
                        {
                            // Index 0 with Next false returns the oldest container, again without
                            // Topic or EncodeCase filtering.
                            JsonContainer container = IoTDevice.JsonArchiver.FirstContainer;

                            container.TotalCount = IoTDevice.MessageCount;

                            XmlElement element = Utilities.ConvertToXmlElement(container);

                            output.SetValue(element);

                            output_items.Add(output);
                        }
                        else
                        {
                            // Every other pairing steps from index: Next true asks for the
                            // following payload, and false asks for the preceding one, both
                            // filtered by encode_case and topic. For example, Index 5 with Next
                            // true calls GetNextPayloadByIndexCount(encode_case, 5, topic). Index
                            // -1 with Next false also lands here, as a previous lookup from -1.
                            JsonViewContainer view_container = b_val ? IoTDevice.JsonArchiver?.GetNextPayloadByIndexCount(encode_case, index,topic) : IoTDevice.JsonArchiver?.GetPreviousPayloadByIndexCount(encode_case, index, topic);

                            // MessageCount is passed in as the total, so this branch's result
                            // carries the same count as the first and last branches.
                            JsonContainer container = Utilities.ConvertToJsonContainer(view_container, IoTDevice.MessageCount);

                            XmlElement element = Utilities.ConvertToXmlElement(container);

                            output.SetValue(element);

                            output_items.Add(output);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return output_items;
        }

        #endregion
    }
}
