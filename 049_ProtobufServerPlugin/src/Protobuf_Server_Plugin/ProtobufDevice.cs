/*
 * Exposes a plugin device whose browse tree has a Methods branch with Encode and Decode methods,
 * and a Parsing branch with Encode and Decode items, each holding Json and Topic children, plus a
 * GoTo method. Initialize must run first. It checks the installed .NET Framework release in the
 * registry, builds both branches and indexes every node by ItemID for GetChildByID. Connect
 * succeeds only if that check passed, and then starts a one-minute timer that logs counters.
 * CallMethod dispatches by name to the ProtobufMethod nodes; PayloadEventHandler, attached to
 * Encode and Decode as their TopicHandler, archives each reported payload through the static
 * JsonArchiver and copies it into the matching Parsing items. Subscriptions are cached per update
 * rate, and their item requests are forwarded to the source servers of EItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using PlugIn;
using Resources;

using JsonUtilities;

using Google.Protobuf;

using System.Threading;
using System.Timers;

using System.Linq;

using System.Reflection;
using System.Collections.Specialized;

using PlugIn.Interfaces;
using PlugIn.Helpers;
using ItemProperties = PlugIn.ItemProperties;
using ItemContainer = PlugIn.ItemContainer;

namespace Protobuf_Server_Plugin
{
    /// <summary>
    /// 
    /// </summary>
    public class ProtobufDevice : IDevice, IXmlSerializable, IMethods
    {
        /// <summary>
        /// 
        /// </summary>
        private const int ResultTypeMismatch = unchecked((int)0x80740000);

        /// <summary>
        /// 
        /// </summary>
        private const int ResultWriteNotSupported = unchecked((int)0x80730000);

        /// <summary>
        /// 
        /// </summary>
        public Guid UniqueID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 
        /// </summary>
        public String Name { get; set; } = "OPC Expert Protobuf Server";

        /// <summary>
        /// 
        /// </summary>
        private static String LogDirectory { get; set; } = "OPC Expert Protobuf Server";

        /// <summary>
        /// 
        /// </summary>
        private static String LogPath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Dictionary<String, String> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private HashSet<string> Topics { get; set; } = new HashSet<string>();

        /// <summary>
        /// 
        /// </summary>
        public bool Connected { get; set; }

        public string NodeID { get; set; }

        /// <summary>
        /// 
        /// </summary>
        private ulong _encode_count;

        /// <summary>
        /// 
        /// </summary>
        private ulong _decode_count;

        /// <summary>
        /// 
        /// </summary>
        public static ulong MessageCount;

        /// <summary>
        /// 
        /// </summary>
        public static JsonArchiver JsonArchiver { get; set; }

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<uint, DeviceSubscription> ShortcutDeviceSubscriptions { get; set; } = new Dictionary<uint, DeviceSubscription>();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="active"></param>
        /// <param name="updateRate"></param>
        /// <returns></returns>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            // Subscriptions are shared per update rate. A second call with the same rate, say
            // 1000, returns the existing ProtobufDeviceSubscription and ignores the new sName.
            ShortcutDeviceSubscriptions.TryGetValue((uint)updateRate, out DeviceSubscription device_subscription);

            if (device_subscription == null)
            {
                // The new subscription's poll timer gets updateRate as its interval in
                // milliseconds. Its DataRequested event is routed to Subscription_DataRequested,
                // so items added to it are subscribed on their source servers.
                device_subscription = new ProtobufDeviceSubscription(sName, updateRate);

                (device_subscription as ProtobufDeviceSubscription).DataRequested += Subscription_DataRequested;

                // Keyed by the rate cast to uint; RemoveSubscription removes by the same cast key.
                ShortcutDeviceSubscriptions.Add((uint)updateRate, device_subscription);
            }

            // An inactive request leaves an existing subscription in whatever enabled state it
            // already had; only an active request starts its poll timer.
            if (active)
            {
                device_subscription.Enable(true);
            }
            
            return device_subscription;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ChangedItems"></param>
        private void Subscription_DataRequested(object sender, List<IDeviceItem> ChangedItems)
        {
            // Only ProtobufDeviceSubscription has this handler attached, and the pattern also
            // gives access to its UpdateRate.
            if (sender is ProtobufDeviceSubscription sub)
            {
                // A local copy is passed by ref to each SubscribeToItems call. sub.UpdateRate is
                // never changed, but a rate adjusted by one server is what the next server group
                // receives.
                int updateRate = sub.UpdateRate;

                // Items are split by their Enabled flag at the moment of the event: enabled ones
                // are subscribed and disabled ones unsubscribed.
                List<EItem> subscribe = new List<EItem>();
                List<EItem> unsubscribe = new List<EItem>();

                // Only items of other servers (EItems) are subscribed there; the device's own
                // Parsing items need nothing more.
                foreach (EItem item in ChangedItems.OfType<EItem>())
                {
                    if (item.Enabled)
                    {
                        subscribe.Add(item);
                    }
                    else if (!item.Enabled)
                    {
                        unsubscribe.Add(item);
                    }
                }

                // Each list is sent once, in one call per server its items come from.
                foreach (var group in subscribe.GroupBy(i => i.Server))
                {
                    // Only a true result is logged; a server returning false gets no log line and
                    // no retry.
                    if (group.Key.SubscribeToItems(group.ToList(), ref updateRate))
                    {
                        Utilities.WriteLog("Successfully subscribe to {0} item(s) from \"{1}\"",
                            group.Count(), group.Key.UserFriendlyName);
                    }
                }
                foreach (var group in unsubscribe.GroupBy(i => i.Server))
                {
                    // The unsubscribe call returns nothing to check, so the log line below is
                    // written for every group.
                    group.Key.UnSubscribeToItems(group.ToList(), false);

                    Utilities.WriteLog("Unsubscribed from {0} item(s) from \"{1}\"",
                        group.Count(), group.Key.UserFriendlyName);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void AllSessionsClosed() { }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public List<IDeviceChild> Browse()
        {
            // Returns only the top-level branches (Methods and Parsing after Initialize); deeper
            // nodes are reached through the overload taking a node.
            return Children.Values.ToList();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            // Delegates to the node; for a ProtobufItem that is the list of its Children values.
            return nodetobrowse.Browse();
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public bool CheckUpdateRate(ref int rate)
        {
            // Every requested rate is accepted unchanged.
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Connecting does no I/O and only reflects the framework check made in Initialize, so
            // Connect before Initialize returns false because the flag defaults to false.
            Connected = NetFrameworkMatch;

            if (Connected)
            {
                Utilities.WriteLog("\"{0}\" connected", Name);

                StartMonitoring();
            }
            else
            {
                Utilities.WriteLog("\"{0}\" connection unsuccessful", Name);
            }

            return Connected;
        }

        /// <summary>
        /// 
        /// </summary>
        public void Disconnect()
        {
            // Only clears the flag, but RemoveSubscription checks it, so subscriptions cannot be
            // removed after this.
            Connected = false;

            Utilities.WriteLog("Server disconnect successful");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Identifier"></param>
        /// <param name="isitem"></param>
        /// <returns></returns>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            // An empty ChildReference, with no child and no path, is the not-found result.
            ChildReference childReference = new ChildReference();

            // Looks up in ChildrenHierarychy and ItemPathLookUp, which Initialize fills.
            ChildrenHierarychy.TryGetValue(Identifier, out IDeviceChild child);

            if (child == null) return childReference;

            childReference.TheChild = child;

            // The path lists the ancestors from the top-level branch down, without the node
            // itself. For example, "Parsing.Encode.Json" maps to [Parsing, Parsing.Encode], and a
            // top-level branch maps to an empty list.
            ItemPathLookUp.TryGetValue(Identifier, out List<IDeviceChild> browsePath);

            childReference.BrowsePath = browsePath;

            return childReference;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // Order matters. The framework flag must be set before Connect, and both branch
            // builders must finish before the tree is indexed.
            CheckBuildDate();

            NetFrameworkMatch = CheckNetFrameworkVersion();

            InitializeMethodItems();

            InitializeParsingItems();

            // Indexing happens once here, so nodes added to the tree afterwards are not found by
            // GetChildByID.
            AddAllChildrenToLookUp(Children.Values, new List<IDeviceChild>());

            // The archiver is static: every ProtobufDevice instance shares it, and each Initialize
            // replaces it.
            JsonArchiver = new JsonArchiver("Protobuf Server Archive");

            // The framework check's result is kept in NetFrameworkMatch for Connect rather than
            // returned here.
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="appsettings"></param>
        /// <returns></returns>
        public bool LoadArguments(NameValueCollection appsettings)
        {
            // Application settings are ignored.
            return true;
        }

        /// <summary>
        /// Records every node of the tree under its ItemID, with the nodes above it as its browse path, for GetChildByID.
        /// </summary>
        private void AddAllChildrenToLookUp(IEnumerable<IDeviceChild> children, List<IDeviceChild> browsepath)
        {
            foreach (IDeviceChild child in children)
            {
                // Indexer assignment means a repeated ItemID overwrites the earlier entry instead
                // of throwing.
                ChildrenHierarychy[child.ItemID] = child;
                // Siblings all store the same list instance from their parent; a fresh copy is
                // made only for the next level, so these lists must not be modified.
                ItemPathLookUp[child.ItemID] = browsepath;
                // Recursion depth equals tree depth. Under Parsing, Parsing.Encode receives the
                // path [Parsing], and its children receive [Parsing, Parsing.Encode].
                AddAllChildrenToLookUp(child.Children.Values, new List<IDeviceChild>(browsepath) { child });
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            // Pairs each item with its own current Properties.StatusCode; nothing is fetched from
            // elsewhere.
            return items.Select(i => new ItemContainer(i, i.Properties.StatusCode)).ToList();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="itemid"></param>
        public void RemoveChildByID(string itemid)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Subscription"></param>
        /// <returns></returns>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            // Refuses while disconnected, which also means RemoveSubscriptions leaves every
            // subscription in place after Disconnect.
            if (!Connected) return false;

            ProtobufDeviceSubscription protobufDeviceSubscription = Subscription as ProtobufDeviceSubscription;

            if (protobufDeviceSubscription == null) return false;

            // The poll timer is stopped before the rate key is dropped, so a later AddSubscription
            // with this rate builds a fresh subscription.
            if (protobufDeviceSubscription.Enabled) protobufDeviceSubscription.Enable(false);

            ShortcutDeviceSubscriptions.Remove((uint)protobufDeviceSubscription.UpdateRate);

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool RemoveSubscriptions()
        {
            // The values are copied first because RemoveSubscription edits the dictionary, which
            // would invalidate enumeration of the live collection.
            List<DeviceSubscription> shortcutDeviceSubscriptions = ShortcutDeviceSubscriptions.Values.ToList<DeviceSubscription>();

            foreach (DeviceSubscription devicesubscription in shortcutDeviceSubscriptions)
            {
                RemoveSubscription(devicesubscription);
            }

            // Returns true even when individual removals were refused.
            return true;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="itemcontainers"></param>
        /// <returns></returns>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            List<ItemContainer> devicesitems = new List<ItemContainer>();

            foreach (ItemContainer itemcontainer in itemcontainers)
            {
                // Each container is judged on its own. A rejection is reported through
                // Item.Properties.ResultID, and the container is still returned.
                if (itemcontainer.Item.Properties.Writeable)
                {
                    // The runtime type must equal DataType exactly. A null value, or an int
                    // written to an item of type long, is rejected with ResultTypeMismatch.
                    if (itemcontainer.Item.Properties.DataType == itemcontainer.Value?.GetType())
                    {
                        ItemProperties properties = new ItemProperties();

                        properties.Value = itemcontainer.Value;
                        properties.StatusCode = itemcontainer.StatusCode;
                        // The timestamp is the write time in UTC, not a time supplied by the
                        // caller.
                        properties.SourceTimestamp = DateTime.UtcNow;

                        // For a ProtobufItem, SetValue copies these three fields, clears ResultID
                        // and marks the item for the next subscription poll.
                        itemcontainer.Item.SetValue(properties);
                    }
                    else
                    {
                        itemcontainer.Item.Properties.ResultID = ResultTypeMismatch;
                    }
                }
                else
                {
                    itemcontainer.Item.Properties.ResultID = ResultWriteNotSupported;
                }

                // Every input container is returned, in input order, whether or not the write
                // happened.
                devicesitems.Add(itemcontainer);
            }

            return devicesitems;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="themethod"></param>
        /// <param name="inputarguments"></param>
        /// <returns></returns>
        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            try
            {
                // A null method, an unknown name, or a name whose node lookup fails all end in a
                // null result.
                if (themethod == null) return null;

                // Dispatch goes by Name, not by the passed instance: the node with that name is
                // taken from the Methods branch, or from Parsing for GoTo, and called.
                switch (themethod.Name)
                {
                    case "Encode":
                        ProtobufMethod encode = GetEncodeMethod();
                        return encode?.Call(inputarguments);

                    case "Decode":
                        ProtobufMethod decode = GetDecodeMethod();
                        return decode?.Call(inputarguments);

                    case "GoTo":
                        ProtobufMethod goTo = GetGoToMethod();
                        return goTo?.Call(inputarguments);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the lookup or the call are logged and turned into a null result.
                Utilities.WriteLog(e);
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        /// <summary>
        /// 
        /// </summary>
        private void ProtobufTest()
        {
            // Builds a one-metric Payload element, encodes it with Utilities.Encode, decodes the
            // bytes back and discards the result; any exception is only logged.
            try
            {
                XmlDocument topicPayload = new XmlDocument();

                XmlElement payload = topicPayload.CreateElement("Payload");

                // DateTime.Now.ToString() gives local time in the current culture's format.
                payload.SetAttribute("Timestamp", DateTime.Now.ToString());
                {
                    XmlElement metric = topicPayload.CreateElement("Metric");

                    metric.SetAttribute("Name", "bdSeq");
                    metric.SetAttribute("Timestamp", DateTime.Now.ToString());
                    metric.SetAttribute("DataType", Utilities.SparkplugDataTypes.Int64.ToString());
                    metric.SetAttribute("Value", DateTime.Now.Ticks.ToString());

                    payload.AppendChild(metric);
                }

                byte[] array = Utilities.Encode(payload);

                XmlElement _payload = Utilities.Decode(array);
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void CreateProtobufItems()
        {
            try
            {
                
            }
            catch(Exception e)
            {
                Utilities.WriteLog(e);
            }
        }       

        /// <summary>
        /// 
        /// </summary>
        private void CheckBuildDate()
        {
            try
            {
                // Reads the link timestamp of the executing assembly and logs it as UTC; an error
                // only produces a log entry.
                Utilities.WriteLog("Assembly build timestamp is {0} (UTC)", Utilities.GetLinkerTime(Assembly.GetExecutingAssembly(), null).ToUniversalTime().ToString());
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private bool CheckNetFrameworkVersion()
        {
            try
            {
                // Registry key under HKEY_LOCAL_MACHINE where .NET Framework 4.x records its
                // installed release number.
                string subKey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";

                // If the key does not exist, the access below fails, the catch logs it, and the
                // method returns false.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey))
                {
                    Utilities.WriteLog("Successfully opened {0} key", subKey);

                    // Release must be stored as an int of at least 378389. A missing or non-int
                    // value fails the pattern and falls through to the log line below.
                    if (key.GetValue("Release") is int release && release >= 378389)
                    {
                        // Version is only logged; it does not affect the result.
                        if (key.GetValue("Version") is string version)
                        {
                            Utilities.WriteLog("Computer \"{0}\" has .NET Framework {1} installed", Environment.MachineName, version);
                        }

                        return true;
                    }

                    Utilities.WriteLog("\"{0}\" does not have atleast .NET Framework 4.5 installed, \"Release\" value must be atleast 378389",
                        Environment.MachineName);
                }
            }
            catch (Exception e)
            {
                Utilities.WriteLog("An error occurred when checking for.NET framework versions:");

                Utilities.WriteLog(e);
            }

            // Reached on a low release, a missing value or any exception, after which Connect
            // refuses to connect.
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        private bool NetFrameworkMatch { get; set; }

        /// <summary>
        /// 
        /// </summary>
        private void InitializeMethodItems()
        {
            try
            {                
                // After this block the branch exists, so the check below is true whenever it is
                // reached.
                if (!Children.ContainsKey("Methods"))
                {
                    ProtobufBranch methods = new ProtobufBranch("Methods", "Methods");

                    Children.Add(methods.ItemID, methods);
                }

                if (Children.ContainsKey("Methods")) 
                {
                    Utilities.WriteLog("Creating Methods Items");

                    {
                        // Method ItemIDs are the branch ItemID, a dot and the name, which is the
                        // same key GetMethod rebuilds to find them.
                        IDeviceMethod method = new ProtobufMethod("Encode", string.Format("{0}.{1}", Children["Methods"].ItemID, "Encode"));

                        // Dictionary.Add throws on a repeated ItemID, so a second run of this
                        // method stops here, and the catch only logs it.
                        Children["Methods"].Children.Add(method.ItemID, method);
                    }
                    {
                        IDeviceMethod method = new ProtobufMethod("Decode", string.Format("{0}.{1}", Children["Methods"].ItemID, "Decode"));

                        Children["Methods"].Children.Add(method.ItemID, method);
                    }
                    {
                        foreach (IDeviceChild o in Children["Methods"].Children.Values)
                        {
                            Utilities.WriteLog("Methods branch contains \"{0}\"", o.ItemID);
                        }
                    }

                    Utilities.WriteLog("Finished creating Methods Items");
                }
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }            
        }

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ProtobufMethod> MethodItems { get; set; } 
            = new Dictionary<string, ProtobufMethod>();

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private ProtobufMethod GetEncodeMethod()
        {
            // Resolves the tree node once and caches it. The payload handler is attached only when
            // the method has no TopicHandler yet, so an existing one is kept.
            if (!MethodItems.ContainsKey("Encode"))
            {
                MethodItems["Encode"] = GetMethod("Encode");

                if (MethodItems["Encode"].TopicHandler == null)
                {
                    MethodItems["Encode"].TopicHandler = PayloadEventHandler;
                }
            }
            
            return MethodItems["Encode"];
        }

        /// <summary>
        /// 
        /// </summary>
        private ProtobufMethod GetDecodeMethod()
        {
            // Same lazy lookup as GetEncodeMethod. Both methods share PayloadEventHandler, which
            // branches on its encode argument.
            if (!MethodItems.ContainsKey("Decode"))
            {
                MethodItems["Decode"] = GetMethod("Decode");

                if (MethodItems["Decode"].TopicHandler == null)
                {
                    MethodItems["Decode"].TopicHandler = PayloadEventHandler;
                }
            }

            return MethodItems["Decode"];
        }

        /// <summary>
        /// 
        /// </summary>
        private ProtobufMethod GetGoToMethod()
        {
            // Unlike the Encode and Decode getters, this one looks the node up again while the
            // cached entry is null, and it attaches no TopicHandler.
            if (!MethodItems.ContainsKey("GoTo") || MethodItems["GoTo"] == null)
            {
                MethodItems["GoTo"] = GetMethod("Parsing", "GoTo");
            }

            return MethodItems["GoTo"];
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private ProtobufMethod GetMethod(string key)
        {
            // Shorthand for nodes under the Methods branch.
            return GetMethod("Methods", key);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private ProtobufMethod GetMethod(string parent, string key)
        {
            if (Children.ContainsKey(parent))
            {
                // The child key is the parent's ItemID, a dot and the name, matching how both
                // Initialize builders form ItemIDs.
                key = string.Format("{0}.{1}", Children[parent].ItemID, key);

                if (Children[parent].Children.ContainsKey(key))
                {
                    // A node under that key that is not a ProtobufMethod gives null. For example,
                    // GetMethod("Parsing", "Encode") finds a ProtobufItem and returns null.
                    if (Children[parent].Children[key] is ProtobufMethod method)
                    {
                        return method;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitializeParsingItems()
        {
            try
            {
                Utilities.WriteLog("Creating Parsing branch and items");

                // Builds Parsing with Encode and Decode items of type XmlElement, each holding
                // Json and Topic string items, plus a GoTo method.
                ProtobufBranch parsing = new ProtobufBranch("Parsing", "Parsing");
                {
                    ProtobufItem encode = new ProtobufItem("Encode", string.Format("{0}.{1}", parsing.ItemID, "Encode"), typeof(XmlElement));
                    {
                        ProtobufItem json = new ProtobufItem("Json", string.Format("{0}.{1}", encode.ItemID, "Json"), typeof(String));

                        encode.Children.Add(json.ItemID, json);

                        // Items are also registered in PropertyItems and ParentItems by ItemID, so
                        // PayloadEventHandler can reach them without walking the tree; indexer
                        // assignment overwrites on a repeat.
                        PropertyItems[json.ItemID] = json;

                        ProtobufItem topic = new ProtobufItem("Topic", string.Format("{0}.{1}", encode.ItemID, "Topic"), typeof(String));

                        encode.Children.Add(topic.ItemID, topic);

                        PropertyItems[topic.ItemID] = topic;
                    }

                    ParentItems[encode.ItemID] = encode;

                    parsing.Children.Add(encode.ItemID, encode);
                }
                {
                    ProtobufItem decode = new ProtobufItem("Decode", string.Format("{0}.{1}", parsing.ItemID, "Decode"), typeof(XmlElement));
                    {
                        ProtobufItem json = new ProtobufItem("Json", string.Format("{0}.{1}", decode.ItemID, "Json"), typeof(String));

                        decode.Children.Add(json.ItemID, json);

                        PropertyItems[json.ItemID] = json;

                        ProtobufItem topic = new ProtobufItem("Topic", string.Format("{0}.{1}", decode.ItemID, "Topic"), typeof(String));

                        decode.Children.Add(topic.ItemID, topic);

                        PropertyItems[topic.ItemID] = topic;
                    }

                    ParentItems[decode.ItemID] = decode;

                    parsing.Children.Add(decode.ItemID, decode);
                }
                {
                    IDeviceMethod goto_ = new ProtobufMethod("GoTo", string.Format("{0}.{1}", parsing.ItemID, "GoTo"));

                    parsing.Children.Add(goto_.ItemID, goto_);
                }

                // The branch joins the root last. A failure part-way leaves no Parsing branch in
                // Children, though ParentItems and PropertyItems may already hold entries.
                Children.Add(parsing.ItemID, parsing);

                foreach (ProtobufItem obj in ParentItems.Values)
                {
                    Utilities.WriteLog("ParentItems collection contains \"{0}\"", obj.ItemID);
                }
                foreach (ProtobufItem obj in PropertyItems.Values)
                {
                    Utilities.WriteLog("PropertyItems collection contains \"{0}\"", obj.ItemID);
                }

            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ProtobufItem> ParentItems { get; set; } 
            = new Dictionary<string, ProtobufItem>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ProtobufItem> PropertyItems { get; set; }
            = new Dictionary<string, ProtobufItem>();
        
        /// <summary>
        /// 
        /// </summary>
        private void StartMonitoring()
        {
            try
            {
                System.Timers.Timer timer = new System.Timers.Timer();
                {
                    timer.Elapsed += OnTimedEvent;
                    // Elapsed fires on a thread-pool thread every 60 000 ms.
                    timer.Interval = 60 * 1000; // 1 minute
                    // Setting Enabled to true already starts the timer; Start does the same.
                    timer.Enabled = true;
                    timer.Start();
                }
                Utilities.WriteLog("Initializing Timer with {0} millisecond interval \"\"", timer.Interval);
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Logs the number of distinct topics seen and the encode and decode totals kept by
                // PayloadEventHandler.
                Utilities.WriteLog("Topics count: {0}, Encode count: {1}, Decode count: {2}", Topics.Count, _encode_count, _decode_count);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="encode"></param>
        /// <param name="timestamp"></param>
        /// <param name="topic"></param>
        /// <param name="json"></param>
        private void PayloadEventHandler(bool encode, DateTime timestamp, string topic, string json, int byte_size)
        {
            try
            {
                // MessageCount is static, so the sequence number is shared across device instances
                // and is not reset anywhere in this class. It is incremented before use, so the
                // first message is number 1.
                MessageCount++;

                // Topics only grows; it feeds the count logged by OnTimedEvent.
                if (!Topics.Contains(topic))
                {
                    Topics.Add(topic);

                    Utilities.WriteLog("New topic added to collection \"{0}\"", topic);
                }

                // The message is appended to the archive first, and the returned file offset goes
                // into the container built next.
                long fileOffset = JsonArchiver.WriteToArchive(MessageCount, encode, timestamp, topic, json);

                JsonContainer container = Utilities.ConvertToJsonContainer(MessageCount, encode, timestamp, topic, json, byte_size, MessageCount, fileOffset);

                XmlElement xmlElement = Utilities.ConvertToXmlElement(container);

                // FirstContainer is set by the first message after the archiver is created and
                // then kept; LastContainer always holds the newest.
                JsonArchiver.FirstContainer = JsonArchiver.FirstContainer ?? container;

                JsonArchiver.LastContainer = container;

                // encode selects the branch: true updates Parsing.Encode and its Topic and Json
                // children, false updates Parsing.Decode.
                if (encode)
                {
                    _encode_count++;

                    if (ParentItems.ContainsKey("Parsing.Encode"))
                    {
                        // All three items must be registered before anything is written, so they
                        // change together or not at all.
                        if (PropertyItems.ContainsKey("Parsing.Encode.Topic") && PropertyItems.ContainsKey("Parsing.Encode.Json"))
                        {
                            // The children are set before the parent. The plain-value SetValue
                            // path stamps local time and status 0, and sets the pending flag the
                            // subscription poll reports.
                            PropertyItems["Parsing.Encode.Topic"].SetValue(topic);
                            PropertyItems["Parsing.Encode.Json"].SetValue(json);

                            // The parent receives the whole container converted to an XmlElement.
                            ParentItems["Parsing.Encode"].SetValue(xmlElement);
                        }
                    }
                }
                else
                {
                    _decode_count++;

                    if (ParentItems.ContainsKey("Parsing.Decode"))
                    {
                        if (PropertyItems.ContainsKey("Parsing.Decode.Topic") && PropertyItems.ContainsKey("Parsing.Decode.Json"))
                        {
                            PropertyItems["Parsing.Decode.Topic"].SetValue(topic);
                            PropertyItems["Parsing.Decode.Json"].SetValue(json);

                            ParentItems["Parsing.Decode"].SetValue(xmlElement);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged, so a payload event never throws back to the method that
                // raised it.
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // The device itself cannot be XML-serialized; all three IXmlSerializable members
            // throw.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyPath()
        {
            // CodeBase is a file URI. UriBuilder.Path gives its escaped path, and
            // UnescapeDataString restores characters such as spaces written as %20.
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="plugin_name"></param>
        /// <returns></returns>
        public static string GetPluginPath(string plugin_name)
        {
            // Resolves a sibling of the plugin's own folder. For an assembly in
            // ...\A\B\plugin.dll, GetAssemblyPath gives ...\A\B, and GetPluginPath("X") gives
            // ...\A\X.
            return Path.Combine(Path.GetDirectoryName(GetAssemblyPath()), plugin_name);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private string GetLogPath()
        {
            // Uses the class name, so the file is ProtobufDevice.log.
            return GetLogPath(typeof(ProtobufDevice).Name);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="file_name"></param>
        /// <returns></returns>
        private string GetLogPath(string file_name)
        {
            // Creates the LogDirectory folder next to the plugin folder and a Log Files folder
            // inside it; CreateDirectory does nothing if they already exist.
            string path = GetPluginPath(LogDirectory);

            Directory.CreateDirectory(path);

            path = Path.Combine(path, "Log Files");

            Directory.CreateDirectory(path);

            // Appends .log only when it is missing, so "x" and "x.log" both give x.log. The check
            // is case-sensitive, so "x.LOG" becomes x.LOG.log.
            return Path.Combine(path, file_name.EndsWith(".log") ? file_name : file_name + ".log");
        }

        /// <summary>
        /// Top-level branches keyed by ItemID. Browse() returns these values, and the method
        /// getters look up Methods and Parsing here.
        /// </summary>
        private Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Flat index of every node by ItemID, filled once by AddAllChildrenToLookUp during
        /// Initialize.
        /// </summary>
        private Dictionary<string, IDeviceChild> ChildrenHierarychy { get; set; } = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Ancestor path for each ItemID. Siblings share one list instance.
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; } = new Dictionary<string, List<IDeviceChild>>();
    }
}
