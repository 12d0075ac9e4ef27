/*
 * Exposes a callable method node that turns two XML documents into bridging virtual items on the
 * running DataTransferEngine. The constructor builds three string input-argument children and two
 * output-argument children (a bool and a message), all held in Children. Call parses its first
 * argument as a list of Computer elements and its second as a serialized DataTransferEngine. It
 * then builds virtual items from them and hands that engine plus the URL in the third argument to
 * ServerCreator.AddItems. Each resulting virtual item is then re-pointed at servers already
 * registered in Server.Servers, subscribed as a group, and any servers not yet known are added,
 * with successful items kept in VirtualItems.
 */
using Cache;
using Opc.Ua;
using PlugIn;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    public class BMAddForwardItems : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        public DataTransferEngine Server { get; private set; }
        /// <summary>
        /// Supplies AddItems, the VirtualItemlookup read in Call, GetAlias and UAServerType; the
        /// same instance is used for every call on this node.
        /// </summary>
        private Expert_Server_Configuration.UAServerCreator ServerCreator { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// The node always reports itself as a method; assignments are ignored so the type cannot
        /// be changed from outside.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Filled only in Call, and only with items whose subscription succeeded.
        /// </summary>
        public List<EVirtualItem> VirtualItems { get; private set; } = new List<EVirtualItem>();
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// Reference count kept by IncreaseRef and DecreaseRef; it never goes below zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// Keyed by child ItemID, which is this node's ItemID plus "." plus the argument name, so
        /// the five argument names must stay distinct or Dictionary.Add throws.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Copies five fields from initialproperties into a new ItemProperties instead of keeping
        /// the caller's object, so later changes to this node's properties do not alter the
        /// caller's instance; the argument children are built afterwards and need ItemID already
        /// set.
        /// </summary>
        public BMAddForwardItems(string name, string methodID, DataTransferEngine theserver, Expert_Server_Configuration.UAServerCreator bridgeservicecreator, ItemProperties initialproperties)
        {
            Name = name;
            ItemID = methodID;
            Server = theserver;
            ServerCreator = bridgeservicecreator;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            CreateInputArguments();
            CreateOutputArguments();
        }

        /// <summary>
        /// Adds the three input arguments in the order source XML, virtual-item XML,
        /// store-and-forward URL, each an empty writable string.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = (string)"";
            Properties.StatusCode = (uint)0;
            properties.Writeable = true;
            properties.Description = "The source item in xml format";
            // With ItemID "Bridge.AddForward" this child's key becomes "Bridge.AddForward.Source
            // Item".
            BridgeAttribute item = new BridgeAttribute("Source Item", this.ItemID + '.' + "Source Item", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            Children.Add(item.ItemID, item);
            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = (string)"";
            Properties.StatusCode = (uint)0;
            properties.Writeable = true;
            properties.Description = "The destination item in xml format";
            item = new BridgeAttribute("Destination Item", this.ItemID + '.' + "Destination Item", BridgeAttribute.AttributeItems.InputArgument, properties, null);

            Children.Add(item.ItemID, item);
            
            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = (string)"";
            Properties.StatusCode = (uint)0;
            properties.Writeable = true;
            properties.Description = "The store and forward url to add to";
            item = new BridgeAttribute("StoreandForwardUrl", this.ItemID + '.' + "StoreandForwardUrl", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            Children.Add(item.ItemID, item);
        }
        /// <summary>
        /// Adds Success before Message; Call reads the output list by position and treats index 0
        /// as Success and index 1 as Message.
        /// </summary>
        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = (bool)false;
            Properties.StatusCode = (uint)0;
            properties.Writeable = false;
            properties.Description = "True if the AddItem succeeded";
            BridgeAttribute item = new BridgeAttribute("Success", this.ItemID + '.' + "Success", BridgeAttribute.AttributeItems.OutputArgument, properties, null);
            Children.Add(item.ItemID, item);

            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = (string)"No message specified";
            Properties.StatusCode = (uint)0;
            properties.Writeable = false;
            properties.Description = "The message accompanied by the call if any exists";
            item = new BridgeAttribute("Message", this.ItemID + '.' + "Message", BridgeAttribute.AttributeItems.OutputArgument, properties, null);
            Children.Add(item.ItemID, item);
        }

        /// <summary>
        /// Returns a snapshot list, so callers can modify it without touching Children.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        public List<IDeviceItem> GetInputArguments()
        {
            // Picks the children tagged as input arguments, in the order Children enumerates them.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }
        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// Floors at zero, so an extra release leaves the count at 0 rather than going negative.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }
        /// <summary>
        /// Accepts three shapes of value: the Resources property bag, the PlugIn property bag, or a
        /// raw value.
        /// </summary>
        public void SetValue(object value)
        {
            // Only this branch pushes the incoming properties down to the argument children; its
            // StatusCode is an object whose Code is copied.
            if (value is Resources.ItemProperties)
            {//store and forwards send back the item properties, even if they don't exist
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
                SetAttributeValues(props);
                
                
            }
            
            else if (value is PlugIn.ItemProperties)
            {
                PlugIn.ItemProperties props = value as PlugIn.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
                
            }
            else
            {
                // A bare value is treated as good data with status 0 and stamped with the current
                // UTC time.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Walks every direct child and, through CheckForUpdate, all of their descendants.
        /// </summary>
        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild child in Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        /// <summary>
        /// Depth-first: the node itself is handled before recursing into its own Children.
        /// </summary>
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        /// <summary>
        /// Expects exactly three arguments; any other count throws before any parsing or server
        /// changes happen.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            if (!(inputarguments.Count == 3))
                throw new ArgumentNullException("Input arguments are not specified");
            //inputarguments[0] is the objects that are to be converted to virtual items
            //inputarguments[1] is the map of the original items to virtual items
            object originitems = inputarguments[0];
            object origintovirtualitems = inputarguments[1];
            string storeandforwardurl = inputarguments[2] as string;
            // The first argument's ToString must be XML whose root holds Computer elements; see
            // ParsexmlOriginalResources.
            List<EComputer> passedinitems = this.ParsexmlOriginalResources(originitems.ToString());
            // The second argument must be XML whose root has a child named Root holding a
            // serialized DataTransferEngine; if that child is missing, ToString is called on null
            // and throws.
            DataTransferEngine passedinvirtualitems = ParsexmlVirtualItems(origintovirtualitems.ToString());
            // The created items are built against passedinvirtualitems before that engine is given
            // to AddItems on the next line.
            List<EVirtualItem> createditems = CreateNewItemsFromPassedInItems(passedinitems, passedinvirtualitems);
            // The loop below reads ServerCreator.VirtualItemlookup, and does so only after this
            // call.
            ServerCreator.AddItems(passedinvirtualitems, storeandforwardurl);

            List<IDeviceItem> outputarguments = GetOutputArguments();
            bool success = true;
            string errormessageoutput = "";
            List<EVirtualItem> itemstosubscribeto = new List<EVirtualItem>();
            // Starts at int.MaxValue so the first Math.Min takes the first item's rate; with rates
            // 1000 and 500 the result is 500.
            int minuppdatetime = int.MaxValue;
            foreach (EVirtualItem virtualitem in createditems)
            {
                // All further work uses the counterpart from the lookup rather than the item
                // created above.
                EVirtualItem virtualcsvitem = ServerCreator.VirtualItemlookup[virtualitem];
                // An identifier already in the engine's flat item table means the item exists; it
                // is reported rather than added again.
                Server.FlatItems.TryGetValue(virtualcsvitem.GetItemIdentifier(), out EVirtualItem item);
                if (item != null)
                {
                    // Existing items are noted in the message and Success is set false here, but
                    // overall success stays true so subscription still proceeds.
                    success = true;//it's not really a failure
                    outputarguments[0].Properties.Value = false;
                    errormessageoutput += "The virtual item already exists in the server namespace. (" + item.GetItemIdentifier() + ")";
                    errormessageoutput += System.Environment.NewLine;
                    // A disabled existing item is still queued with the same tagging and
                    // EnableOnAdd setup as a new one, so subscribing can bring it back.
                    if (!item.Enabled)
                    {
                        minuppdatetime = Math.Min(minuppdatetime, virtualcsvitem.Properties.UpdateRate);
                        virtualcsvitem.InputItems.ForEach(i => i.Tag = virtualcsvitem);
                        virtualcsvitem.DestinationItem.Tag = virtualcsvitem;
                        virtualcsvitem.Properties.Writeable = false;
                        virtualcsvitem.EnableOnAdd = true;
                        itemstosubscribeto.Add(virtualcsvitem);
                    }
                    // Skips the server rebinding below, which only new items need.
                    continue;
                }
                // Server URLs are matched in lower case; if the first input's server is already
                // registered, the input is moved onto that server instance and registered in its
                // Items so the existing connection carries it.
                Server.Servers.TryGetValue((virtualcsvitem.InputItems.FirstOrDefault() as EItem).Server.Url.ToLower(), out DataTransferEngine.WrappedServer thewserver);
                if (thewserver != null)
                {
                    (virtualcsvitem.InputItems.FirstOrDefault() as EItem).Server = thewserver.Server;
                    if (!thewserver.Server.Items.ContainsKey((virtualcsvitem.InputItems.FirstOrDefault() as EItem).GetItemIdentifier()))
                        (virtualcsvitem.InputItems.FirstOrDefault() as EItem).Server.Items.Add((virtualcsvitem.InputItems.FirstOrDefault() as EItem).GetItemIdentifier(), virtualcsvitem.InputItems.FirstOrDefault() as EItem);
                }
                thewserver = null;
                // Same rebinding for the destination: reuse the registered server and add the item
                // to its Items only if its identifier is missing.
                Server.Servers.TryGetValue(virtualcsvitem.DestinationItem.Server.Url.ToLower(), out thewserver);
                if (thewserver != null)
                {
                    virtualcsvitem.DestinationItem.Server = thewserver.Server;
                    if(!thewserver.Server.Items.ContainsKey(virtualcsvitem.DestinationItem.GetItemIdentifier()))
                        virtualcsvitem.DestinationItem.Server.Items.Add(virtualcsvitem.DestinationItem.GetItemIdentifier(), virtualcsvitem.DestinationItem);
                }
                // The smallest UpdateRate across the subscribed items is kept, so SubscribeToItems
                // receives the minimum rate.
                minuppdatetime = Math.Min(minuppdatetime, virtualcsvitem.Properties.UpdateRate);
                // Tags point back at the virtual item from its inputs and destination, and the
                // item is made read-only before being queued.
                virtualcsvitem.InputItems.ForEach(i => i.Tag = virtualcsvitem);
                virtualcsvitem.DestinationItem.Tag = virtualcsvitem;
                virtualcsvitem.Properties.Writeable = false;
                virtualcsvitem.EnableOnAdd = true;
                itemstosubscribeto.Add(virtualcsvitem);
            }
            // The Message output holds the concatenated notes about existing items, one per line,
            // or stays empty.
            outputarguments[1].Properties.Value = errormessageoutput;
            // SubscribeToItems runs only if something was queued; otherwise success keeps its
            // value of true. The rate is passed by ref, so the call may change it.
            if (itemstosubscribeto.Count > 0)
            {
                success = Server.SubscribeToItems(itemstosubscribeto.Cast<EItem>().ToList(), ref minuppdatetime);
            }
            // Success is written only once the subscription result is known.
            outputarguments[0].SetValue(success);//only set this after everything else is done
            if (success)
            {
                // Only after a successful subscription are items recorded and their servers
                // registered.
                foreach (EVirtualItem virtualitem in itemstosubscribeto)
                {
                    VirtualItems.Add(virtualitem);
                    // A destination server missing from the engine gets its item's UpdateRate set
                    // to -1 and is added with the flag false.
                    if (!Server.Servers.ContainsKey(virtualitem.DestinationItem.Server.Url.ToLower()))
                    {
                        virtualitem.DestinationItem.Properties.UpdateRate = -1;//the variableupdater should have taken care of it
                        Server.AddServer(virtualitem.DestinationItem.Server, false);
                    }
                    // Every input gets UpdateRate -1, while only inputs whose server is not yet
                    // registered cause AddServer with the flag true.
                    foreach (Resource input in virtualitem.InputItems)
                    {
                        (input as EItem).Properties.UpdateRate = -1;//the variableupdater should have taken care of it
                        if (input is EItem && !Server.Servers.ContainsKey((input as EItem).Server.Url.ToLower()))
                            Server.AddServer((input as EItem).Server, true);
                    }
                }
            }
            // Results follow the order of GetOutputArguments, so callers receive Success then
            // Message.
            List<object> values = new List<object>();
            foreach (IDeviceItem arg in outputarguments)
            {
                values.Add(arg.Properties.Value);
            }
            
            return values;
        }
        private DataTransferEngine Converttocsvserver(DataTransferEngine originaldataengine)
        {
            DataTransferEngine newvirtualserver = new DataTransferEngine();
            
            return newvirtualserver;
        }
        /// <summary>
        /// Gathers every item from the parsed computers, rebinds them to registered servers, and
        /// has the cache manager build the virtual items from that set.
        /// </summary>
        private List<EVirtualItem> CreateNewItemsFromPassedInItems(List<EComputer> inputcomputers, DataTransferEngine newvirtualserver)
        {
            Dictionary<string, EItem> inputitems = new Dictionary<string, EItem>();
            Dictionary<string, EItem> remappeditems = new Dictionary<string, EItem>();
            Dictionary<string, string> originaltovirtualmap = new Dictionary<string, string>();
            
            //if inputitems already exist as items in a server, then set the input item to that original one
            //if the input items don't currently exist on the server they should be added and subscribed to in Call
            foreach (var computer in inputcomputers)
            {
                foreach (var server in computer.Servers)
                {
                    foreach (var itempair in server.Items)
                    {
                        // Keyed by alias, so two items sharing an alias leave only the later one
                        // in the map.
                        inputitems[itempair.Value.Alias] = itempair.Value;

                        //the true original item already resides either on an existing server, or the new server created to handle this bridging scenario
                        Server.Servers.TryGetValue(itempair.Value.Server.Url.ToLower(), out DataTransferEngine.WrappedServer theserver);
                        if (theserver != null)
                        {
                            itempair.Value.Server = theserver.Server;
                            if (!theserver.Server.Items.ContainsKey(itempair.Key))
                                itempair.Value.Server.Items.Add(itempair.Key, itempair.Value);
                        }
                    }
                }
            }

            // Produces the virtual items for newvirtualserver from the alias-keyed inputs; the
            // result is cast to EVirtualItem.
            List<EVirtualItem> createdvirtualitems = Cache.CacheFileManager.CreateVirtualCacheItems(newvirtualserver, inputitems).Cast<EVirtualItem>().ToList();

            foreach (EVirtualItem virtualitem in createdvirtualitems)
            {
                // A destination on a forwarding server is taken out of its computer's server list,
                // so only the data transfer remains and that server is not targeted directly.
                if (virtualitem.DestinationItem.Server is IForward)//they don't want to target the forgeign server, they just want to transfer data onto the other server
                    virtualitem.DestinationItem.Server.Computer.Servers.Remove(virtualitem.DestinationItem.Server);

                // Clears the destination alias and the first input's alias on each created item.
                virtualitem.DestinationAlias = null;
                virtualitem.DestinationItem.Alias = null;

                virtualitem.InputItems[0].Alias = null;
            }
            return createdvirtualitems.Cast<EVirtualItem>().ToList();
        }
        /// <summary>
        /// Collects items whose destination alias equals alias or whose input aliases contain it;
        /// the else-if adds an item matching both only once.
        /// </summary>
        private List<EVirtualItem> GetVirtualItemsFromAlias(DataTransferEngine newvirtualserver, string alias)
        {
            List<EVirtualItem> virtualitems = new List<EVirtualItem>();
            foreach (var virtualitem in newvirtualserver.FlatItems.Values)
            {
                if (virtualitem.DestinationAlias == alias)
                    virtualitems.Add(virtualitem);
                else if (virtualitem.InputAliases.Contains(alias))
                    virtualitems.Add(virtualitem);
            }
            return virtualitems;
        }

        /// <summary>
        /// Deserializes only the first Root child of the document root; if the serializer cannot
        /// read that element the method returns null.
        /// </summary>
        private static DataTransferEngine ParsexmlVirtualItems(string xmlvirtualitems)
        {
            XDocument xdoc = XDocument.Parse(xmlvirtualitems);
            XElement fetchedvirtualcomputer = xdoc.Root.Elements("Root").FirstOrDefault();
            DataTransferEngine theserver = null;
            XmlSerializer _ser1 = new XmlSerializer(typeof(DataTransferEngine));
            using (System.IO.StringReader stringReader = new System.IO.StringReader((string)fetchedvirtualcomputer.ToString()))
            {
                using (System.Xml.XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
                {
                    // DTDs are rejected and no resolver is set, so the reader does not fetch
                    // external resources while parsing.
                    xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlTextReader.XmlResolver = null;
                    if (_ser1.CanDeserialize(xmlTextReader))
                    {
                        theserver = (DataTransferEngine)_ser1.Deserialize(xmlTextReader);
                    }
                }
            }

            return theserver;
        }
        
        
        /// <summary>
        /// Builds one bridging virtual item from a single source to a single destination after
        /// giving both fresh aliases from ServerCreator.
        /// </summary>
        private EVirtualItem CreateVirtualItem(EItem sourceitem, EItem destinationitem)
        {
            sourceitem.Alias = ServerCreator.GetAlias(sourceitem);
            destinationitem.Alias = ServerCreator.GetAlias(destinationitem);
            // With names A and B and aliases a1 and b1 the name becomes "bridging A(a1) to B(b1)".
            string name = "bridging " + sourceitem?.GetOriginalName + "(" + sourceitem?.Alias + ")";
            name += " to " + destinationitem?.GetOriginalName + "(" + destinationitem?.Alias + ")";
            // As in Call, both ends are moved onto already registered servers (URL in lower case)
            // and added to those servers' Items when missing.
            Server.Servers.TryGetValue(sourceitem.Server.Url.ToLower(), out DataTransferEngine.WrappedServer inputserver);
            if (inputserver != null)
            {
                sourceitem.Server = inputserver.Server;
                if (!inputserver.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
            }
            Server.Servers.TryGetValue(destinationitem.Server.Url.ToLower(), out DataTransferEngine.WrappedServer destinationserver);
            if (destinationserver != null)
            {
                destinationitem.Server = destinationserver.Server;
                if (!destinationserver.Server.Items.ContainsKey(destinationitem.GetItemIdentifier()))
                    destinationitem.Server.Items.Add(destinationitem.GetItemIdentifier(), destinationitem);
            }
            // The single-input item uses the destination's data type and the source alias.
            EVirtualItem thevirtualitem = new EVirtualItem
                (Server, new List<Resource> { sourceitem },
                name, destinationitem.Properties.DataType, sourceitem.Alias, null, destinationitem, false, false);
            // SetVirtualItemName is applied after construction, based on
            // ServerCreator.UAServerType.
            Expert_Server_Configuration.UAServerCreator.SetVirtualItemName(thevirtualitem, ServerCreator.UAServerType);
            thevirtualitem.InputItems.ForEach(i => i.Tag = thevirtualitem);
            thevirtualitem.DestinationItem.Tag = thevirtualitem;
            // The virtual item polls at the source's rate and is read-only.
            thevirtualitem.Properties.UpdateRate = sourceitem.Properties.UpdateRate;
            thevirtualitem.Properties.Writeable = false;
            return thevirtualitem;
        }
        /// <summary>
        /// Each Computer child of the root is deserialized on its own; elements the serializer
        /// cannot read are skipped rather than failing the whole list.
        /// </summary>
        private List<EComputer> ParsexmlOriginalResources(string xmloriginalitems)
        {
            List<EComputer> itemstoadd = new List<EComputer>();
            XDocument xdoc = XDocument.Parse(xmloriginalitems);
            var eles = xdoc.Root.Elements("Computer");
            foreach (XElement itemele in eles)
            {
                EComputer itemtoadd = null;
                XmlSerializer _ser2 = new XmlSerializer(typeof(EComputer));
                using (System.IO.StringReader stringReader = new System.IO.StringReader((string)itemele.ToString()))
                {
                    using (System.Xml.XmlTextReader xmlTextReader = new XmlTextReader(stringReader))
                    {
                        xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlTextReader.XmlResolver = null;
                        if (_ser2.CanDeserialize(xmlTextReader))
                        {
                            itemtoadd = (EComputer)_ser2.Deserialize(xmlTextReader);
                            itemstoadd.Add(itemtoadd);
                        }
                    }
                }
            }
            return itemstoadd;
        }
        /// <summary>
        /// Collects branch items first, depth-first, then the server's direct items, for each
        /// server in turn.
        /// </summary>
        private List<xmlItem> FindItems(xmlComputer xcomputer)
        {
            List<xmlItem> items = new List<xmlItem>();
            foreach (xmlServer xserver in xcomputer.Servers)
            {
                foreach (xmlBranch xbranch in xserver.Branches)
                {
                    SearchForItems(xbranch, ref items);
                }
                foreach (xmlItem xitem in xserver.Items)
                {
                    items.Add(xitem);
                }
            }
            return items;
        }

        /// <summary>
        /// Children are searched before the branch's own items, so for a branch with item X and
        /// child branch holding Y the order is Y then X.
        /// </summary>
        private void SearchForItems(xmlBranch xbranch, ref List<xmlItem> xmlfounditems)
        {
            foreach (xmlBranch child in xbranch.Branches)
            {
                SearchForItems(child, ref xmlfounditems);
            }
            foreach (xmlItem item in xbranch.Items)
            {
                xmlfounditems.Add(item);
            }
        }
        /// <summary>
        /// Matches each XML item to the resource whose identifier equals its ID parameter;
        /// unmatched XML items are dropped, and for duplicate identifiers the first resource wins.
        /// </summary>
        private List<EItem> FindItems(List<xmlItem> xmlitems, List<EItem> resourceitems)
        {
            List<EItem> items = new List<EItem>();
            foreach (xmlItem xitem in xmlitems)
            {
                EItem item = resourceitems.FirstOrDefault(r => r.GetItemIdentifier() == xitem.Parameters[xmlItem.ParameterConstants.ID]);
                if (item != null)
                    items.Add(item);
            }
            return items;
        }
    }
}
