/*
 * Exposes a callable method that switches a set of bridged virtual items between forward bridging
 * and a stopped state. The constructor copies the initial properties and registers two input
 * arguments (an XML-serialized list of item IDs and a direction) and one boolean output argument
 * as BridgeAttribute children keyed by their item IDs. Call resolves each ID through the device's
 * virtual hierarchy. For a forward direction it builds a reverse-path virtual item for each
 * original, moves its ends onto live servers, subscribes the new items and adds them to the server
 * creator; for any other direction it pauses the linked items and removes their bidirectional
 * counterparts. OriginalItems, LiveSecondaryItems and the newservers cache are reset at the start
 * of every Call and afterwards hold that call's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources;
using Resources.Extensions;
using PlugIn;
using Expert_Server_Configuration;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml;
using ItemProperties = PlugIn.ItemProperties;


namespace Bridge
{
    public class BMChangeForwardDirection : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Transfer engine whose server map, flat item table and subscriptions Call reads and
        /// updates.
        /// </summary>
        DataTransferEngine VirtualServer;
        UAServerCreator ServerCreator;
        /// <summary>
        /// Supplies the virtual hierarchy used to resolve requested IDs and the forwardtocsvlinker
        /// map used to find each item's linked partner.
        /// </summary>
        BridgeDevice Thedevice;
        public bool Enabled { get; set; }
        /// <summary>
        /// Items resolved from the requested IDs during the latest Call.
        /// </summary>
        public List<EVirtualItem> OriginalItems { get; private set; } = new List<EVirtualItem>();
        /// <summary>
        /// Filled by the latest Call: new reverse-path items in the forward case, paused linked
        /// items otherwise.
        /// </summary>
        public List<EVirtualItem> LiveSecondaryItems { get; private set; } = new List<EVirtualItem>();
        /// <summary>
        /// Always reports Method; assignments are discarded.
        /// </summary>
        public ChildType Type { get { return ChildType.Method; } set { } }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Per-call cache of servers keyed by lower-cased URL, so several source items on the same
        /// SQL archive or MQTT server share one entry within a Call.
        /// </summary>
        private Dictionary<string, EServer> newservers = new Dictionary<string, EServer>();
        public BMChangeForwardDirection(string name, string methodID, BridgeDevice thedevice, DataTransferEngine theserver, 
            UAServerCreator servercreator, ItemProperties initialproperties)
        {
            Name = name;
            Thedevice = thedevice;
            VirtualServer = theserver;
            ServerCreator = servercreator;
            ItemID = methodID;
            // A fresh ItemProperties is built and only five fields are copied from
            // initialproperties.
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            // Children are filled with Dictionary.Add, so the argument IDs built from ItemID must
            // be unique or construction throws.
            CreateInputArguments();
            CreateOutputArguments();
        }

        private void CreateInputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.String);
            newproperties.Value = "";
            Properties.StatusCode = 0;
            newproperties.Writeable = true;
            newproperties.Description = "The ItemID's to change direction for";
            // Call reads the item ID list from index 0 of its input list and the direction from
            // index 1.
            BridgeAttribute attribute = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
            newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.Int32);
            newproperties.Value = 0;
            Properties.StatusCode = 0;
            newproperties.Writeable = true;
            newproperties.Description = "The direction to use";
            attribute = new BridgeAttribute("Direction", this.ItemID + ".Direction", BridgeAttribute.AttributeItems.InputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
        }

        private void CreateOutputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.Boolean);
            newproperties.Value = false;
            Properties.StatusCode = 0;
            newproperties.Writeable = false;
            newproperties.Description = "True if the direction was set successfully";
            // The output ID ends with the OutputArgument enum name; GetOutputArguments finds it by
            // attribute type, and Call writes its result into the first match.
            BridgeAttribute attribute = new BridgeAttribute("Result", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
        }

        public List<IDeviceChild> Browse()
        {
            // Arguments are reached through GetInputArguments and GetOutputArguments, not by
            // browsing.
            return new List<IDeviceChild>();
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // The predicate casts each child to BridgeAttribute, so every child is expected to be
            // one.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();

        }

        public int DecreaseRef()
        {
            // Floors at zero so extra decrements never make the count negative.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // The Resources variant carries a status object whose Code is copied, and it also
            // walks the attribute tree.
            if (value is Resources.ItemProperties newvalue)
            {
                Properties.Value = newvalue.Value;
                Properties.StatusCode = newvalue.StatusCode.Code;
                Properties.SourceTimestamp = newvalue.SourceTimestamp;
                Properties.ResultID = newvalue.ResultID;
                Properties.PendingPropertyUpdate = true;
                SetAttributeValues(newvalue);
            }
            else if (value is ItemProperties newvalue2)
            {
                Properties.Value = newvalue2.Value;
                Properties.StatusCode = newvalue2.StatusCode;
                Properties.SourceTimestamp = newvalue2.SourceTimestamp;
                Properties.ResultID = newvalue2.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // Any other value is stored as is, with status 0 and the current UTC time as
                // source timestamp.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (var child in Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        /// <summary>
        /// Visits the attribute and then all its descendants depth first.
        /// </summary>
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (var child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }
        public List<object> Call(List<object> inputarguments)
        {
            var outputarguments = GetOutputArguments();
            var updatedbirectionalitems = new List<EVirtualItem>();
            OriginalItems.Clear();
            LiveSecondaryItems.Clear();
            newservers.Clear();
            // The input list must hold at least two entries: index 0 is read as the XML string and
            // index 1 is turned into a direction name through ToString.
            var itemids = inputarguments[0];
            var direction = inputarguments[1];
            // A non-string or malformed first argument makes the parse throw before any item is
            // touched.
            var items = DeSerializeFromXml(itemids as string);
           
            foreach (string item in items)
            {
                EVirtualItem vi;
                IDeviceChild child;
                // IDs missing from the hierarchy are skipped, so OriginalItems can be shorter than
                // the requested list.
                if(Thedevice.m_thevirtualhierarchy.TryGetValue(item,out child))
                {
                    vi = (child as BridgeItem).Item as EVirtualItem;
                    OriginalItems.Add(vi);
                }
            }
            // Parsing ignores case and accepts a member name or its numeric value as text; an
            // unknown name throws.
            EVirtualItem.Direction dir = (EVirtualItem.Direction)Enum.Parse(typeof(EVirtualItem.Direction),direction.ToString(),true);
            // Set to true once the requested direction change has been applied.
            bool success = false;
            //Start of bridging direction
            if (dir == EVirtualItem.Direction.Forward)
            {
                // Overwritten with each item's update rate, so the subscription below uses the
                // rate of the last item processed; with no resolved items it stays -1 and empty
                // lists are subscribed and added.
                var resample = -1;
                foreach (var originalitem in OriginalItems)
                {
                    EItem destinationitem = originalitem.DestinationItem;
                    // First throws if an original item has no input items.
                    EItem inputitem = originalitem.InputItems.First() as EItem;
                    destinationitem.Alias = destinationitem.GetOriginalName;
                    destinationitem.Alias = ServerCreator.GetAlias(destinationitem);
                    // Description names both ends with their aliases, e.g. destination A with
                    // alias a and input B with alias b gives "bridging A(a) to B(b)".
                    string unidirectional = "bridging " + destinationitem?.GetOriginalName + "(" + destinationitem?.Alias + ")";
                    unidirectional += " to " + inputitem?.GetOriginalName + "(" + inputitem?.Alias + ")";
                    // The new item reverses the original path: the original destination is its
                    // only input and the original input is its destination.
                    EVirtualItem newbidirectional  = new EVirtualItem(originalitem.Parent, new List<Resource>() { destinationitem },
                         unidirectional, originalitem.Properties.DataType, (string)null, (string)null, inputitem, false, false);
                    // Both ends are moved onto live server objects before the new item is
                    // subscribed.
                    UpdateServers(newbidirectional.InputItems.FirstOrDefault() as EItem, newbidirectional.DestinationItem);
                    //Set the original to forward
                    originalitem.DataDirection = EVirtualItem.Direction.Forward;
                    //Get the new csvlinker based on the fowardtocsvlinker dictionary which links the
                    //the csvlinked to forward item ids together
                    string linkedkey = Thedevice.forwardtocsvlinker[originalitem.BrowsePath];                    
                    // Throws KeyNotFoundException if the browse path has no linked entry or the
                    // linked key is missing from the hierarchy.
                    var linked = (Thedevice.m_thevirtualhierarchy[linkedkey] as BridgeItem).Item as EVirtualItem;
                    //Set it to forward
                    linked.DataDirection = EVirtualItem.Direction.Forward;
                    updatedbirectionalitems.Add(linked);
                    //Stop the ItemProccessor from processing the newly added items yet
                    newbidirectional.DataDirection = EVirtualItem.Direction.Reverse;
                    UAServerCreator.SetVirtualItemName(newbidirectional, ServerCreator.UAServerType);
                    //add the input location
                    SetInputItemLocation(newbidirectional);
                    //set the bidirectional item to read only forward
                    newbidirectional.Properties.Writeable = false;
                    newbidirectional.EnableOnAdd = true;
                    //Sets the item to enabled in the master item collection so a re-subscription is successful
                    newbidirectional.SetEnabled(true);
                    newbidirectional.Properties.UpdateRate = originalitem.Properties.UpdateRate;
                    resample = newbidirectional.Properties.UpdateRate;
                    //Set it to remember direction for reload
                    newbidirectional.DataDirection = EVirtualItem.Direction.Reverse;
                    //Set the server of the new bidirectional to be the VirtualServer, which is the server
                    //that will be hosting the new hierarchy items such as the Destination or csvlinked real items
                    newbidirectional.Server = ServerCreator.VirtualServer;
                    LiveSecondaryItems.Add(newbidirectional);
                }
                // Subscription happens once for the whole batch; resample is passed by ref, so the
                // engine can change it.
                VirtualServer.SubscribeToItems(LiveSecondaryItems.Cast<EItem>().ToList(), ref resample);
                // Items are handed to the server creator only after they are subscribed.
                ServerCreator.AddItems(LiveSecondaryItems, null);
            }
            //The stopping of bridging forward path
            else
            {
                List<EVirtualItem> originalbidirectionaloutputs = new List<EVirtualItem>();
                foreach (var item in OriginalItems)
                {
                    // Finds the bidirectional item created for this original; its identifier must
                    // exist in FlatItems or the lookup throws.
                    EVirtualItem tostop = ServerCreator.GetBidirectionalItem(item);
                    EVirtualItem csvlinker = VirtualServer.FlatItems[tostop.GetItemIdentifier()];
                    originalbidirectionaloutputs.Add(tostop);                   
                    LiveSecondaryItems.Add(csvlinker);
                    // The linked item is paused rather than removed and the original is marked
                    // Stopped; only the bidirectional outputs are removed, in one call after the
                    // loop.
                    csvlinker.SetPaused(true);
                    item.DataDirection = EVirtualItem.Direction.Stopped;
                }
                ServerCreator.RemoveItems(originalbidirectionaloutputs);
            }
            // Set to true whenever either branch finishes; exceptions propagate to the caller
            // instead of producing false.
            success = true;
            // Indexing relies on the single output argument the constructor registers.
            outputarguments[0].SetValue(success);
            List<object> returnvalues = new List<object>();
            // Values are returned in GetOutputArguments order, here one boolean.
            foreach (var item in outputarguments)
            {
                returnvalues.Add(item.Properties.Value);
            }
            return returnvalues;
        }

        /// <summary>
        /// Points both ends of a new item at server objects the engine uses. A source whose
        /// lower-cased URL matches a wrapped engine server is moved onto that server; otherwise an
        /// SQL archive source gets a per-call clone with its items and subscriptions emptied, and
        /// an MQTT source's own server is emptied once per call and cached. Each item is added to
        /// its server's Items under its identifier unless one is already there.
        /// </summary>
        private void UpdateServers(EItem sourceitem,EItem destinationitem)
        {
            DataTransferEngine.WrappedServer wrapped;
            // Keys are lower-cased, so the URL match ignores case.
            VirtualServer.Servers.TryGetValue(sourceitem.Server.Url.ToLower(), out wrapped);
            if (wrapped != null)
            {
                sourceitem.Server = wrapped.Server;
                if (!wrapped.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
            }
            else if (sourceitem.Server is SQLArchiveServer)
            {
                EServer newserver;
                if (!newservers.TryGetValue(sourceitem.Server.Url.ToLower(), out newserver))
                {
                    newserver = sourceitem.Server.Clone() as EServer;
                    // The clone is emptied so it carries only items registered through this
                    // method.
                    newserver.Items.Clear();
                    newserver.Subscriptions.Clear();
                    newservers.Add(newserver.Url.ToLower(), newserver);
                }
                sourceitem.Server = newserver;
                if (!sourceitem.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
                
            }
            else if (sourceitem.Server is MqttServerPublisher)
            {
                EServer server;
                if (!newservers.TryGetValue(sourceitem.Server.Url.ToLower(), out server))
                {
                    server = sourceitem.Server;
                    // Unlike the SQL case, the existing MQTT server object itself is emptied and
                    // cached rather than cloned.
                    server.Items.Clear();
                    server.Subscriptions.Clear();
                    newservers.Add(server.Url.ToLower(), server);
                }
                if (!sourceitem.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
            }


            // The destination is only moved when the engine wraps a server with its URL; otherwise
            // it keeps its current server.
            VirtualServer.Servers.TryGetValue(destinationitem.Server.Url.ToLower(), out wrapped);
            if (wrapped != null)
            {
                destinationitem.Server = wrapped.Server;
                if (!wrapped.Server.Items.ContainsKey(destinationitem.GetItemIdentifier()))
                    destinationitem.Server.Items.Add(destinationitem.GetItemIdentifier(), destinationitem);
                else
                    destinationitem = wrapped.Server.Items[destinationitem.GetItemIdentifier()];
            }
        }
        /// <summary>
        /// sets the input items directory path based on the output items parents directory path
        /// </summary>
        /// <param name="bidirectionalitem"></param>
        private void SetInputItemLocation(EVirtualItem bidirectionalitem)
        {
            EItem inputitem = bidirectionalitem.InputItems.FirstOrDefault() as EItem;
            if (inputitem == null)
                return;
            // An input that already has a path keeps it, so the parent path is never prepended
            // twice.
            if (inputitem.DirectoryPath.Count != 0)
                return;

            // Copies the parent's path to the front of the empty list; a null Parent would throw
            // here.
            inputitem.DirectoryPath.InsertRange(0, inputitem.Parent.DirectoryPath);

        }

        /// <summary>
        /// Expects XmlSerializer's List&lt;string&gt; format, e.g.
        /// &lt;ArrayOfString&gt;&lt;string&gt;A&lt;/string&gt;&lt;string&gt;B&lt;/string&gt;&lt;/ArrayOfString&gt;
        /// yields the list A, B.
        /// </summary>
        private List<String> DeSerializeFromXml(string xmllistofitems)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
            XDocument doc = XDocument.Parse(xmllistofitems);

            List<String> itemids = null;

            using (XmlReader reader = doc.CreateReader())
            {
                object test = serializer.Deserialize(reader);
                itemids = test as List<String>;
            }
            return itemids;
        }

        /// <summary>
        /// Has no effect; values are only stored through SetValue.
        /// </summary>
        public void AddValueToQueue(object value)
        {
        }
    }
}
