/*
 * Exposes an IoT server plugin as a device with a browsable tree of two top-level branches. The
 * Methods branch holds command items. The Parsing branch holds Encode and Decode items, each with
 * Json and Topic children, plus a GoTo method. Initialize must run first: it builds both branches,
 * indexes every node by ItemID together with its ancestor path for GetChildByID, creates the
 * static JSON archive and records the framework check that Connect later relies on. CallMethod
 * routes a method name to the cached IoTMethod from the Methods branch. For EncodeToJson and
 * JsonToXml it attaches JsonEventHandler, which archives each JSON message and pushes its topic,
 * text and XML into the Parsing items. Subscriptions are kept one per update rate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using PlugIn;
using PlugIn.Interfaces;

using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Shared;
using JsonUtilities;
using System.IO;

namespace IoT_Server_Plugin
{
    public class IoTDevice : IDevice, IXmlSerializable, IMethods
    {
        // private class members
        private ulong _encode_count = 0, _decode_count = 0;

        // properties
        public Guid UniqueID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "OPC Expert IoT Server";
        public string NodeID { get; set; }
        public bool Connected { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Result of the registry check made in Initialize; it stays false until then, so calling
        /// Connect before Initialize reports failure.
        /// </summary>
        private bool NetFrameworkMatch { get; set; }

        /// <summary>
        /// Distinct topics seen by JsonEventHandler, used only to log each topic the first time it
        /// appears.
        /// </summary>
        private HashSet<string> Topics { get; set; } = new HashSet<string>();
        /// <summary>
        /// Top-level branches keyed by ItemID, which are "Methods" and "Parsing" after Initialize;
        /// Browse() with no argument returns these.
        /// </summary>
        private Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Holds one subscription per update rate, stored as uint, so two requests with the same
        /// rate share one object.
        /// </summary>
        private Dictionary<uint, DeviceSubscription> ShortcutDeviceSubscriptions { get; set; }
            = new Dictionary<uint, DeviceSubscription>();
        /// <summary>
        /// Flat index from ItemID to a node at any depth, filled by AddAllChildrenToLookUp.
        /// </summary>
        private Dictionary<string, IDeviceChild> ShorcutServerHeirarchy { get; set; }
            = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Maps each ItemID to the list of its ancestors, top-level first; siblings share the same
        /// list instance.
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; }
            = new Dictionary<string, List<IDeviceChild>>();
        private Dictionary<string, string> BrowsePathCollection { get; set; }
            = new Dictionary<string, string>();
        /// <summary>
        /// Cache of method items from the Methods branch, keyed by short name such as
        /// "SendTelemetry" and filled lazily by GetMethod.
        /// </summary>
        private Dictionary<string, IoTMethod> MethodItems { get; set; }
            = new Dictionary<string, IoTMethod>();
        /// <summary>
        /// Encode and Decode items keyed by full ItemID; JsonEventHandler sets their XML value.
        /// </summary>
        private Dictionary<string, IoTItem> ParentItems { get; set; }
            = new Dictionary<string, IoTItem>();
        /// <summary>
        /// Json and Topic children keyed by full ItemID, for example "Parsing.Encode.Topic", and
        /// written by JsonEventHandler.
        /// </summary>
        private Dictionary<string, IoTItem> PropertyItems { get; set; }
            = new Dictionary<string, IoTItem>();
        

        public IoTDevice()
        {
        }
        
        /// <summary>
        /// Looks up an existing subscription by rate first; only when none exists is a new one
        /// created under sName and wired to Subscription_DataRequested. A later call with the same
        /// rate but a different name gets the first object back. When active is true the
        /// subscription is enabled, whether new or reused; passing false never disables an existing
        /// one.
        /// </summary>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DeviceSubscription result;
            ShortcutDeviceSubscriptions.TryGetValue((uint)updateRate, out result);
            if (result == null)
            {
                result = new IoTDeviceSubscription(sName, updateRate);
                ((IoTDeviceSubscription)result).DataRequested += Subscription_DataRequested;
                ShortcutDeviceSubscriptions.Add((uint)updateRate, result);
            }
            if (active) { result.Enable(true); }
            return result;
        }

        private void Subscription_DataRequested(object sender, List<IDeviceItem> ChangedItems)
        {
            IoTDeviceSubscription sub = sender as IoTDeviceSubscription;
            if (sub != null)
            {
            }
        }

        public void AllSessionsClosed()
        {
            // From interface (IDEvice).
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// Delegates to the node itself, so the result is that node's children.
        /// </summary>
        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            return nodetobrowse.Browse();
        }

        /// <summary>
        /// Accepts any rate and leaves it unchanged.
        /// </summary>
        public bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// Success depends only on the framework check made in Initialize; no network link is
        /// opened here. TestAzureMembers runs on every call, whatever the check result.
        /// </summary>
        public bool Connect()
        {
            this.Connected = NetFrameworkMatch;
            this.TestAzureMembers();
            
            if (this.Connected) { Utilities.WriteLog("\"{0}\" connected", this.Name); }
            else { Utilities.WriteLog("\"{0}\" connection unsuccessful", this.Name); }

            return this.Connected;
        }

        public void Disconnect()
        {
            // Only clears the flag and leaves subscriptions in place. Because RemoveSubscription
            // refuses while disconnected, calling RemoveSubscriptions after this removes nothing.
            this.Connected = false;

            Utilities.WriteLog($"Server disconnect successful");
        }

        /// <summary>
        /// Resolves an ItemID through the flat index; nodetype is not used, and an unknown ID
        /// returns an empty ChildReference. Example: "Parsing.Encode.Json" gives that item with
        /// BrowsePath [Parsing, Parsing.Encode], while a top-level ID such as "Methods" gives an
        /// empty path.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            var result = new PlugIn.ChildReference();

            IDeviceChild obj;
            ShorcutServerHeirarchy.TryGetValue(Identifier, out obj);
            if (obj == null) return result;

            result.TheChild = obj;

            List<IDeviceChild> list;
            ItemPathLookUp.TryGetValue(Identifier, out list);
            result.BrowsePath = list;

            return result;
        }

        /// <summary>
        /// Order matters: both branches must exist before AddAllChildrenToLookUp indexes them, and
        /// the archive must exist before any JSON event arrives. The framework result is stored in
        /// NetFrameworkMatch rather than returned, so this reports true once every step has run.
        /// </summary>
        public bool Initialize()
        {
            this.CheckBuildDate();
            this.NetFrameworkMatch = this.CheckNetFrameworkVersion();

            this.InitializeMethodItems();
            this.InitializeParsingItems();
            // Starts with an empty path so top-level branches have no ancestors.
            this.AddAllChildrenToLookUp(Children.Values, new List<IDeviceChild>());

            JsonArchiver = new JsonArchiver("IoT Server Archive");

            return true;
        }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            return true;
        }

        /// <summary>
        /// Records every node of the tree under its ItemID, with the nodes above it as its browse path, for GetChildByID.
        /// </summary>
        private void AddAllChildrenToLookUp(IEnumerable<IDeviceChild> children, List<IDeviceChild> browsepath)
        {
            // Each recursion level copies the path and appends the current node, so a child's path
            // never alters its parent's path. A later node with the same ItemID overwrites the
            // earlier entries.
            foreach (IDeviceChild child in children)
            {
                ShorcutServerHeirarchy[child.ItemID] = child;
                ItemPathLookUp[child.ItemID] = browsepath;
                AddAllChildrenToLookUp(child.Children.Values, new List<IDeviceChild>(browsepath) { child });
            }
        }

        /// <summary>
        /// Returns each item paired with its stored status code; no value is fetched.
        /// </summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            // -not implemented-
            return items.Select(i => new ItemContainer(i, i.Properties.StatusCode)).ToList();
        }

        public void RemoveChildByID(string itemid)
        {
            // -not implemented-
        }

        /// <summary>
        /// Refuses while disconnected, or when the subscription is not an IoTDeviceSubscription.
        /// Removal is by update rate, so it drops whichever subscription is stored under that rate.
        /// </summary>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            if (!Connected) return false;
            IoTDeviceSubscription theirsub = Subscription as IoTDeviceSubscription;
            if (theirsub == null) return false;

            if (theirsub.Enabled) theirsub.Enable(false);

            ShortcutDeviceSubscriptions.Remove((uint)theirsub.UpdateRate);

            return true;
        }

        public bool RemoveSubscriptions()
        {
            // The values are copied first because RemoveSubscription deletes from the dictionary
            // being walked. Per-subscription results are ignored, so this returns true even when
            // nothing was removed.
            List<DeviceSubscription> lSubs = ShortcutDeviceSubscriptions.Values.ToList();
            foreach (DeviceSubscription sub in lSubs)
            {
                RemoveSubscription(sub);
            }
            return true;
        }

        /// <summary>
        /// Every input container comes back in the same order. The outcome of each write is
        /// recorded in the item's Properties, not in a new container.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            List<ItemContainer> list = new List<ItemContainer>();
            foreach (ItemContainer container in itemcontainers)
            {
                if (container.Item.Properties.Writeable)
                {
                    // The item's declared type must equal the value's runtime type exactly, so an
                    // int sent to a double item, or a null value sent to a typed item, takes the
                    // else branch.
                    if (container.Item.Properties.DataType == container.Value?.GetType())
                    {
                        ItemProperties properties = new ItemProperties();
                        properties.Value = container.Value;
                        properties.StatusCode = container.StatusCode;
                        // The timestamp is UTC here, and SetValue copies it as given.
                        properties.SourceTimestamp = DateTime.UtcNow;
                        container.Item.SetValue(properties);
                    }
                    else
                    {
                        // Result code for a type mismatch; the item's value is left as it was.
                        container.Item.Properties.ResultID = unchecked((int)0x80740000);
                    }
                }
                else
                {
                    // Result code for a non-writable item; the value is left as it was.
                    container.Item.Properties.ResultID = unchecked((int)0x80730000);
                }
                list.Add(container);
            }
            return list;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        /// <summary>
        /// Shared by all instances, it numbers every archived JSON message in the process.
        /// </summary>
        public static ulong MessageCount = 0;
        public static JsonArchiver JsonArchiver { get; set; }

        /// <summary>
        /// Dispatches on the method name rather than on the passed object, except for GoTo.
        /// ConnectDeviceClientWithTimeout runs the ConnectDeviceClient item. A null method or an
        /// unknown name returns null, and so does any exception, which is logged.
        /// </summary>
        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            try
            {
                if (themethod == null) { return null; }


                switch (themethod.Name)
                {
                    case "ConnectRegistryManager":
                        return this.GetMethod("ConnectRegistryManager")?.Call(inputarguments);

                    case "ConnectDeviceClient":
                    case "ConnectDeviceClientWithTimeout":
                        return this.GetMethod("ConnectDeviceClient")?.Call(inputarguments);

                    case "SendTelemetry":
                        return this.GetMethod("SendTelemetry")?.Call(inputarguments);

                    case "EncodeToJson":
                        return this.GetMethod("EncodeToJson")?.Call(inputarguments);

                    case "JsonToXml":
                        return this.GetMethod("JsonToXml")?.Call(inputarguments);

                    case "GenerateSasToken":
                        return this.GetMethod("GenerateSasToken")?.Call(inputarguments);

                    case "GetHubDevices":
                        return this.GetMethod("GetHubDevices")?.Call(inputarguments);

                    case "GetHubDevicesWithProperties":
                        return this.GetMethod("GetHubDevicesWithProperties")?.Call(inputarguments);

                    case "GetDevicePrimaryKey":
                        return this.GetMethod("GetDevicePrimaryKey")?.Call(inputarguments);

                    case "DisconnectDeviceClient":
                        return this.GetMethod("DisconnectDeviceClient")?.Call(inputarguments);

                    // GoTo sits in the Parsing branch, not under Methods, so the method passed in is called.
                    case "GoTo":
                        // A method that is not an IoTMethod yields null.
                        return (themethod as IoTMethod)?.Call(inputarguments);

                    default:
                        return null;
                }
            }
            catch (Exception ex) { Utilities.WriteLog(ex); }
            return null;
        }

        /// <summary>
        /// Creates a new Methods branch and item for each command to the device.
        /// </summary>
        private void InitializeMethodItems()
        {
            try
            {
                // The branch is created only when missing, so the check that follows passes unless
                // Add threw.
                if (Children.ContainsKey("Methods") == false)
                {
                    IoTBranch methods = new IoTBranch("Methods", "Methods");
                    Children.Add(methods.ItemID, methods);
                }

                if (Children.ContainsKey("Methods"))
                {
                    Utilities.WriteLog("Creating Methods Items");

                    // Each call adds to the branch's dictionary, whose Add throws on a duplicate
                    // ItemID; a second run logs one exception per item and keeps the first set.
                    this.CreateMethodItem(Children["Methods"], "ConnectRegistryManager");
                    this.CreateMethodItem(Children["Methods"], "ConnectDeviceClient");
                    this.CreateMethodItem(Children["Methods"], "ConnectDeviceClientWithTimeout");
                    this.CreateMethodItem(Children["Methods"], "SendTelemetry");
                    this.CreateMethodItem(Children["Methods"], "EncodeToJson");
                    this.CreateMethodItem(Children["Methods"], "JsonToXml");
                    this.CreateMethodItem(Children["Methods"], "GenerateSasToken");
                    this.CreateMethodItem(Children["Methods"], "GetHubDevices");
                    this.CreateMethodItem(Children["Methods"], "GetHubDevicesWithProperties");
                    this.CreateMethodItem(Children["Methods"], "GetDevicePrimaryKey");
                    this.CreateMethodItem(Children["Methods"], "DisconnectDeviceClient");

                    Utilities.WriteLog("Finished creating Methods Items");
                }
            }
            catch (Exception ex) { Utilities.WriteLog(ex); }
        }
        /// <summary>
        /// The ItemID has the form "&lt;parent ItemID&gt;.&lt;name&gt;", for example
        /// "Methods.SendTelemetry", which is the same form GetMethod rebuilds to find the item.
        /// </summary>
        private void CreateMethodItem(IDeviceChild parent, string name)
        {
            try
            {
                IDeviceMethod method =
                    new IoTMethod(name, string.Format("{0}.{1}", parent.ItemID, name));

                parent.Children.Add(method.ItemID, method);

                if (parent.Children.ContainsKey(method.ItemID))
                {
                    Utilities.WriteLog("Methods branch contains \"{0}\"", method.ItemID);
                }
            } catch (Exception ex) { Utilities.WriteLog(ex); }
        }
        /// <summary>
        /// Looks up the item "Methods.&lt;key&gt;" once and caches it in MethodItems. If the item
        /// cannot be found, the indexers below throw KeyNotFoundException, which CallMethod catches
        /// and logs. For EncodeToJson and JsonToXml the handler is attached only while none is set,
        /// so repeated calls do not subscribe it twice.
        /// </summary>
        private IoTMethod GetMethod(string key)
        {
            // Check if the existing method is available and if not attempt to get it.
            if (MethodItems.ContainsKey(key) == false)
            {
                if (Children.ContainsKey("Methods"))
                {
                    string id = string.Format("{0}.{1}", Children["Methods"].ItemID, key);
                    if (Children["Methods"].Children.ContainsKey(id)
                        && Children["Methods"].Children[id] is IoTMethod method)
                    {
                        MethodItems[key] = method;
                    }
                }
            }

            if ((key == "EncodeToJson" || key == "JsonToXml") && MethodItems[key].JsonHandler == null)
            {
                MethodItems[key].JsonHandler += JsonEventHandler;
            }

            return MethodItems[key];
        }

        /// <summary>
        /// Builds Parsing with Encode and Decode items typed XmlElement, each with string Json and
        /// Topic children, plus the GoTo method. Keys in ParentItems and PropertyItems must stay
        /// equal to the literal IDs that JsonEventHandler looks up, such as "Parsing.Encode.Json".
        /// </summary>
        private void InitializeParsingItems()
        {
            try
            {
                Utilities.WriteLog("Creating Parsing branch and items");
                IoTBranch parsing_branch = new IoTBranch("Parsing", "Parsing");

                IoTItem encode_item = new IoTItem("Encode", $"{parsing_branch.ItemID}.{"Encode"}", typeof(XmlElement));
                IoTItem encode_json = new IoTItem("Json", $"{encode_item.ItemID}.{"Json"}", typeof(string));
                encode_item.Children.Add(encode_json.ItemID, encode_json);
                PropertyItems[encode_json.ItemID] = encode_json;
                // Topic
                IoTItem encode_topic = new IoTItem("Topic", $"{encode_item.ItemID}.{"Topic"}", typeof(string));
                encode_item.Children.Add(encode_topic.ItemID, encode_topic);
                PropertyItems[encode_topic.ItemID] = encode_topic;

                ParentItems[encode_item.ItemID] = encode_item;
                parsing_branch.Children.Add(encode_item.ItemID, encode_item);

                // Decode
                IoTItem decode_item = new IoTItem("Decode", $"{parsing_branch.ItemID}.{"Decode"}", typeof(XmlElement));
                IoTItem decode_json = new IoTItem("Json", $"{decode_item.ItemID}.{"Json"}", typeof(string));
                decode_item.Children.Add(decode_json.ItemID, decode_json);
                PropertyItems[decode_json.ItemID] = decode_json;
                // Topic
                IoTItem decode_topic = new IoTItem("Topic", $"{decode_item.ItemID}.{"Topic"}", typeof(string));
                decode_item.Children.Add(decode_topic.ItemID, decode_topic);
                PropertyItems[decode_topic.ItemID] = decode_topic;

                ParentItems[decode_item.ItemID] = decode_item;
                parsing_branch.Children.Add(decode_item.ItemID, decode_item);

                //// Method
                IDeviceMethod go_to = new IoTMethod("GoTo", $"{parsing_branch.ItemID}.{"GoTo"}");
                parsing_branch.Children.Add(go_to.ItemID, go_to);

                // Added last, so an exception while building leaves no partial Parsing branch
                // among the top-level children.
                this.Children.Add(parsing_branch.ItemID, parsing_branch);

                foreach (IoTItem item in ParentItems.Values)
                {
                    Utilities.WriteLog("ParentItems collection contains \"{0}\"", item.ItemID);
                }

                foreach (IoTItem item in PropertyItems.Values)
                {
                    Utilities.WriteLog("PropertyItems collection contains \"{0}\"", item.ItemID);
                }
            }
            catch (Exception ex) { Utilities.WriteLog(ex); }
        }

        /// <summary>
        /// Logs the build date and time of this assembly.
        /// </summary>
        private void CheckBuildDate()
        {
            try
            {
                Utilities.WriteLog("Assembly build timestamp is {0} (UTC)",
                    Utilities.GetLinkerTime(Assembly.GetExecutingAssembly(), null).ToUniversalTime().ToString());
            }
            catch (Exception ex) { Utilities.WriteLog(ex); }
        }

        /// <summary>
        /// Verifies that the installed .NET framework has a "Release" value of at least 394254
        /// </summary>
        private bool CheckNetFrameworkVersion()
        {
            try
            {
                // Release is read from the .NET Framework 4.x setup key.
                const string key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                // OpenSubKey returns null when the key is absent; the GetValue call then throws,
                // and the catch reports false.
                using (Microsoft.Win32.RegistryKey registryKey
                    = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                {
                    Utilities.WriteLog("Successfully opened {0} key", key);
                    // Release must be an int at or above the threshold; a missing or non-integer
                    // value goes to the else branch.
                    if (registryKey.GetValue("Release") is int release && release >= 394254)
                    {
                        // Version only feeds the log, and its absence does not change the result.
                        if (registryKey.GetValue("Version") is string version)
                        {
                            Utilities.WriteLog("Computer \"{0}\" has .NET Framework {1} installed",
                                Environment.MachineName, version);
                        }
                        return true;
                    }
                    else
                    {
                        Utilities.WriteLog("\"{0}\" does not have atleast .NET " +
                            "Framework 4.5 installed, \"Release\" value must be atleast 378389",
                            Environment.MachineName);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("An error occurred when checking for.NET framework versions:");
                Utilities.WriteLog(ex);
            }
            return false;
        }

        /// <summary>
        /// Runs for each JSON event raised by the EncodeToJson and JsonToXml methods. MessageCount
        /// is incremented first, so the first message is numbered 1. That number serves as both the
        /// archive sequence and the container's two count fields. Topic and JSON items are updated
        /// before the parent XML item.
        /// </summary>
        private void JsonEventHandler(bool encode, DateTime timestamp, string topic, string json, int byte_size)
        {
            try
            {
                MessageCount++;

                if (!Topics.Contains(topic))
                {
                    Topics.Add(topic);
                    Utilities.WriteLog("New topic added to collection \"{0}\"", topic);
                }

                // The archive write comes before building the container because the container
                // records the byte position it returns.
                long byte_pos = JsonArchiver.WriteToArchive(MessageCount, encode, timestamp, topic, json);

                JsonContainer container = Utilities.ConvertToJsonContainer(MessageCount, encode, timestamp,
                    topic, json, byte_size, MessageCount, byte_pos);

                XmlElement xml = Utilities.ConvertToXmlElement(container);
                
                // FirstContainer is set once, on the first message; LastContainer is replaced on
                // every message.
                JsonArchiver.FirstContainer = JsonArchiver.FirstContainer ?? container;
                JsonArchiver.LastContainer = container;

                // Assemble output based on encode or decode
                if (encode)
                {
                    _encode_count++;
                    // These keys must match the IDs built in InitializeParsingItems; if any is
                    // missing, nothing is set, but the counter above has already risen.
                    if (ParentItems.ContainsKey("Parsing.Encode"))
                    {
                        if (PropertyItems.ContainsKey("Parsing.Encode.Topic")
                            && PropertyItems.ContainsKey("Parsing.Encode.Json"))
                        {
                            PropertyItems["Parsing.Encode.Topic"].SetValue(topic);
                            PropertyItems["Parsing.Encode.Json"].SetValue(json);
                            ParentItems["Parsing.Encode"].SetValue(xml);
                        }
                    }
                }
                else
                {
                    _decode_count++;
                    if (ParentItems.ContainsKey("Parsing.Decode"))
                    {
                        if (PropertyItems.ContainsKey("Parsing.Decode.Topic")
                            && PropertyItems.ContainsKey("Parsing.Decode.Json"))
                        {
                            PropertyItems["Parsing.Decode.Topic"].SetValue(topic);
                            PropertyItems["Parsing.Decode.Json"].SetValue(json);
                            ParentItems["Parsing.Decode"].SetValue(xml);
                        }
                    }
                }
            }
            catch (Exception ex) { Utilities.WriteLog(ex); }
        }
        /// <summary>
        /// Builds a Payload element holding one Metric and round-trips it through Utilities from
        /// XML to JSON and back; neither result is kept. Exceptions go to the console rather than
        /// the plugin log.
        /// </summary>
        private void TestAzureMembers()
        {
            try
            {
                XmlDocument payload = new XmlDocument();
                XmlElement payload_element = payload.CreateElement("Payload");
                payload_element.SetAttribute("Timestamp", DateTime.Now.ToString());

                XmlElement metric_element = payload.CreateElement("Metric");
                metric_element.SetAttribute("Name", "bdSeq");
                metric_element.SetAttribute("Timestamp", DateTime.Now.ToString());
                metric_element.SetAttribute("DataType", 8.ToString());
                metric_element.SetAttribute("Value", DateTime.Now.Ticks.ToString());

                payload_element.AppendChild(metric_element);

                string converted_json = Utilities.XmlToJSON(payload_element);
                XmlElement converted_xml = Utilities.JsonToXml(converted_json);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        // Interface members
        public XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader) { }
        public void WriteXml(XmlWriter writer) { }

        // static members
        private static string LogPath { get; set; }
        private static string LogDirectory { get; set; }

        /// <summary>
        /// Turns the assembly's CodeBase URI into a local path, unescaping it so that %20 becomes a
        /// space, then takes its directory.
        /// </summary>
        public static string GetAssemblyPath() =>
            Path.GetDirectoryName(Uri.UnescapeDataString(
                new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));

        /// <summary>
        /// Goes up one level from the assembly's directory: with the assembly in ...\Plugins\IoT,
        /// GetPluginPath("Other") gives ...\Plugins\Other.
        /// </summary>
        public static string GetPluginPath(string plugin_name) =>
            Path.Combine(Path.GetDirectoryName(GetAssemblyPath()), plugin_name);
    }
}
