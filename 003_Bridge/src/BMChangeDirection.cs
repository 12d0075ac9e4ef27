/*
 * Exposes a callable method item that switches a set of bridged virtual items between output and
 * input direction. Call reads an XML list of item IDs and a direction, and looks each ID up in the
 * engine's flat item table. For Output it builds a new pair of virtual items for each original,
 * subscribes the live ones through the engine and adds the others to the server creator. For any
 * other direction it finds the existing bidirectional items, pauses their live counterparts and
 * removes them from the server creator. Argument attributes are built once in the constructor, and
 * each Call clears and refills the three public item lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PlugIn;
using Resources;
using Resources.Extensions;
using Expert_Server_Configuration;
using System.Xml.Linq;
using System.Xml.Serialization;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Implements the device item, child and method interfaces together, so one object is the
    /// method node, its own value holder and the parent of its argument attributes.
    /// </summary>
    public class BMChangeDirection : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        /// <summary>
        /// Originals resolved from the Item IDs argument in the most recent Call; IDs not found in
        /// FlatItems are skipped, so this list can be shorter than the input.
        /// </summary>
        public List<EVirtualItem> OriginalItems { get; private set; } = new List<EVirtualItem>();
        /// <summary>
        /// In the Output branch, the new input-direction items that get subscribed; in the other
        /// branch, the existing live items that Call paused.
        /// </summary>
        public List<EVirtualItem> LiveSecondaryItems { get; private set;} = new List<EVirtualItem>();
        /// <summary>
        /// The new bidirectional items handed to ServerCreator.AddItems in the Output branch; the
        /// other branch leaves this list empty.
        /// </summary>
        public List<EVirtualItem> SecondaryCacheItems { get; private set; } = new List<EVirtualItem>();
        /// <summary>
        /// Engine supplying FlatItems, Servers and subscriptions; Call resolves every item
        /// identifier against it.
        /// </summary>
        private Resources.DataTransferEngine VirtualServer;
        private UAServerCreator ServerCreator;

        public bool Enabled { get; set; }
        /// <summary>
        /// Always reports Method; the setter discards assignments, so the type cannot be changed.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// Counter maintained by IncreaseRef and DecreaseRef; DecreaseRef never takes it below
        /// zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// Keyed by each attribute's ItemID, which is the method ID plus a suffix; holds the two
        /// input attributes and the one output attribute added by the constructor.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Copies only DataType, Value, StatusCode, Writeable and Description into a fresh
        /// ItemProperties, so later reassignments on the caller's object do not reach this item;
        /// ServerID is left unset.
        /// </summary>
        public BMChangeDirection(string name, string methodID, Resources.DataTransferEngine theserver, UAServerCreator servercreator, ItemProperties initialproperties)
        {
            Name = name;
            VirtualServer = theserver;
            ServerCreator = servercreator;
            ItemID = methodID;

            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            // Each of these must run only once per instance, because Dictionary.Add throws if an
            // attribute ItemID is added twice.
            CreateInputArguments();
            CreateOutputArguments();
        }

        /// <summary>
        /// Adds the Item IDs input (a string holding an XML list) and the Direction input (int),
        /// keyed methodID + ".Item IDs" and methodID + ".Direction"; Call reads its arguments by
        /// position, IDs first.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(string);
            newproperties.Value = "";
            Properties.StatusCode = 0u;
            newproperties.Writeable = true;
            newproperties.Description = "The ItemID's to change direction for";

            BridgeAttribute theattribute = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);

            newproperties = new ItemProperties();
            newproperties.DataType = typeof(int);
            newproperties.Value = 0;
            Properties.StatusCode = 0u;
            newproperties.Writeable = true;
            newproperties.Description = "The direction to use";

            theattribute = new BridgeAttribute("Direction", this.ItemID + ".Direction", BridgeAttribute.AttributeItems.InputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);
        }

        /// <summary>
        /// Adds the single boolean Result output, keyed as methodID, a dot, and the cached string
        /// form of the OutputArgument enum value.
        /// </summary>
        private void CreateOutputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(bool);
            newproperties.Value = false;
            Properties.StatusCode = 0u;
            newproperties.Writeable = false;
            newproperties.Description = "True if the direction was set successfully";

            BridgeAttribute theattribute = new BridgeAttribute("Result", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);
        }

        /// <summary>
        /// Returns a new empty list, so browsing shows no children; the argument attributes are
        /// reached only through GetInputArguments and GetOutputArguments.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>();
        }

        /// <summary>
        /// Every entry in Children must be a BridgeAttribute, because the as-cast result is
        /// dereferenced directly and a null would throw.
        /// </summary>
        public List<IDeviceItem> GetInputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// Stops at zero: with Refs at 2 a call returns 1, and with Refs at 0 it returns 0.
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
        /// Resources.ItemProperties copies the value, the numeric Code of its status, the timestamp
        /// and ResultID, flags a pending property update and pushes the properties down the
        /// attribute tree. PlugIn.ItemProperties copies the same fields but leaves the children
        /// alone. Any other object becomes the raw value with status 0 and the current UTC time,
        /// and PendingPropertyUpdate keeps its previous value.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties props)
            {
                this.Properties.Value = props.Value;
                this.Properties.StatusCode = props.StatusCode.Code;
                this.Properties.SourceTimestamp = props.SourceTimestamp;
                this.Properties.ResultID = props.ResultID;
                this.Properties.PendingPropertyUpdate = true;

                SetAttributeValues(props);
            }
            else if (value is PlugIn.ItemProperties props2)
            {
                this.Properties.Value = props2.Value;
                this.Properties.StatusCode = props2.StatusCode;
                this.Properties.SourceTimestamp = props2.SourceTimestamp;
                this.Properties.ResultID = props2.ResultID;
                this.Properties.PendingPropertyUpdate = true;
            }
            else
            {
                this.Properties.Value = value;
                this.Properties.StatusCode = 0u;
                this.Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild child in Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        /// <summary>
        /// Depth first: hands the attribute itself to the per-attribute SetValue overload, then
        /// recurses into each of its own Children.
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
        /// Expects inputarguments[0] to be the XML item ID list as a string and inputarguments[1]
        /// to be anything whose ToString names a Direction; fewer than two entries throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            List<IDeviceItem> outputarguments = GetOutputArguments();

            // Discards the previous call's items, so the lists describe only this call.
            this.OriginalItems.Clear();
            this.LiveSecondaryItems.Clear();
            this.SecondaryCacheItems.Clear();

            object initem = inputarguments[0];
            object dir = inputarguments[1];

            // If initem is not a string, the as-cast gives null and XDocument.Parse throws before
            // any item is touched.
            List<string> itemids = DeSerializeFromXml(initem as string);
            
            foreach (string itemid in itemids)
            {
                if (VirtualServer.FlatItems.TryGetValue(itemid, out EVirtualItem origitem))
                {
                    this.OriginalItems.Add(origitem);
                }
            }

            // Enum.Parse ignores case and also accepts numeric strings, so "output", "Output" or a
            // number string all parse; an unknown name throws.
            EVirtualItem.Direction direction = (EVirtualItem.Direction)Enum.Parse(typeof(EVirtualItem.Direction), dir.ToString(), true);

            // Set to true once the switch has completed; any failure throws before that point.
            bool success = false;

            // Any direction other than Output takes the else branch, which tears down existing
            // bidirectional items.
            if (direction == EVirtualItem.Direction.Output)
            {
                // Starts at -1 and ends holding the update rate of the last processed item; it
                // stays -1 if no IDs resolved.
                int subrate = -1;
                foreach (EVirtualItem item in this.OriginalItems)
                {
                    // The original's destination becomes the source of the new pair and its first
                    // input becomes the target; First throws if the original has no input items.
                    EItem origininput = item.DestinationItem;
                    EItem originoutput = item.InputItems.First() as EItem;
                    // Null-conditional access keeps the name buildable when either end is null or
                    // not a Resource, e.g. "bridging A(a1) to B(b1)", with empty text where a part
                    // is missing.
                    string bridgingname = "bridging " + (origininput as Resource)?.GetOriginalName + "(" + origininput?.Alias + ")";
                    bridgingname += " to " + (originoutput as Resource)?.GetOriginalName + "(" + originoutput?.Alias + ")";

                    // Both new items share the original's parent, the built name and the data
                    // type; the bidirectional one goes to the server creator and the input one
                    // goes to live subscription.
                    EVirtualItem bidirectionalitem = new EVirtualItem(item.Parent, new List<Resource>() { origininput }, bridgingname, item.Properties.DataType, null, null, originoutput);
                    EVirtualItem virtualinputitem = new EVirtualItem(item.Parent, new List<Resource>() { origininput }, bridgingname, item.Properties.DataType, originoutput, true);

                    // Binds both ends of the new input item to the server instances already
                    // registered in the engine, before the item is named and subscribed.
                    UpdateServers(virtualinputitem.InputItems.FirstOrDefault() as EItem, virtualinputitem.DestinationItem);

                    UAServerCreator.SetVirtualItemName(virtualinputitem, ServerCreator.UAServerType);
                    SetInputItemLocation(virtualinputitem);
                    virtualinputitem.Properties.Writeable = false;
                    virtualinputitem.EnableOnAdd = true;
                    virtualinputitem.SetEnabled(true);
                    bidirectionalitem.SetEnabled(true);
                    bidirectionalitem.Properties.Writeable = false;
                    bidirectionalitem.Properties.UpdateRate = item.Properties.UpdateRate;
                    virtualinputitem.Properties.UpdateRate = item.Properties.UpdateRate;
                    virtualinputitem.DataDirection = EVirtualItem.Direction.Input;
                    subrate = virtualinputitem.Properties.UpdateRate;
                    this.LiveSecondaryItems.Add(virtualinputitem);
                    this.SecondaryCacheItems.Add(bidirectionalitem);
                }

                //Now subscribe to the new items through the normal channel

                VirtualServer.SubscribeToItems(this.LiveSecondaryItems.Cast<EItem>().ToList(), ref subrate);
                // Runs after the live items have been subscribed; subrate went to the engine by
                // reference, so the engine may have changed it.
                ServerCreator.AddItems(this.SecondaryCacheItems);
            }
            else
            {
                List<EVirtualItem> itemstoremove = new List<EVirtualItem>();

                int subrate = -1;

                foreach(EVirtualItem theitem in this.OriginalItems)
                {
                    // Finds the bidirectional item for this original, then its live item in
                    // FlatItems by identifier; the indexer throws KeyNotFoundException if that
                    // identifier is absent.
                    EVirtualItem bidirectionalitem = ServerCreator.GetBidirectionalItem(theitem);
                    EVirtualItem virtualitem = VirtualServer.FlatItems[bidirectionalitem.GetItemIdentifier()];
                    itemstoremove.Add(bidirectionalitem);
                    this.LiveSecondaryItems.Add(virtualitem);
                    // The live item is paused rather than removed, and it is recorded in
                    // LiveSecondaryItems.
                    virtualitem.SetPaused(true);
                }

                // Removes all of the collected bidirectional items in one call after the loop.
                ServerCreator.RemoveItems(itemstoremove);
            }

            success = true;

            // Sets the Result attribute, which is the only output that CreateOutputArguments adds.
            outputarguments[0].SetValue(success);
            List<object> results = new List<object>();

            // Values are returned in the order that GetOutputArguments yields them.
            foreach (IDeviceItem arg in outputarguments)
            {
                results.Add(arg.Properties.Value);
            }

            return results;
        }

        /// <summary>
        /// For each end, lower-cases the item's server URL and looks it up in the engine's Servers.
        /// On a match, points the item at that registered server and adds it to that server's Items
        /// if its identifier is not already there. An unmatched URL leaves the item unchanged.
        /// </summary>
        private void UpdateServers(EItem sourceitem, EItem destinationitem)
        {
            VirtualServer.Servers.TryGetValue(sourceitem.Server.Url.ToLower(), out var sourceserver);
            if (sourceserver != null)
            {
                sourceitem.Server = sourceserver.Server;

                if (!sourceserver.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
                else
                    sourceitem = sourceserver.Server.Items[sourceitem.GetItemIdentifier()];
            }

            VirtualServer.Servers.TryGetValue(destinationitem.Server.Url.ToLower(), out var destinationserver);
            if (destinationserver != null)
            {
                destinationitem.Server = destinationserver.Server;

                if (!destinationserver.Server.Items.ContainsKey(destinationitem.GetItemIdentifier()))
                    destinationitem.Server.Items.Add(destinationitem.GetItemIdentifier(), destinationitem);
                else
                    destinationitem = destinationserver.Server.Items[destinationitem.GetItemIdentifier()];
            }
        }

        /// <summary>
        /// Gives the first input item a copy of its parent's directory path only when its own path
        /// is empty; a missing or non-EItem input, or an existing path, leaves everything as it is.
        /// </summary>
        private void SetInputItemLocation(EVirtualItem bidirectionalitem)
        {
            if (!(bidirectionalitem.InputItems.FirstOrDefault() is EItem inputitem))
                return;

            if (inputitem.DirectoryPath.Count != 0)
                return;

            inputitem.DirectoryPath.InsertRange(0, inputitem.Parent.DirectoryPath);
        }

        /// <summary>
        /// Uses XmlSerializer's default List&lt;string&gt; layout:
        /// &lt;ArrayOfString&gt;&lt;string&gt;A&lt;/string&gt;&lt;string&gt;B&lt;/string&gt;&lt;/ArrayOfString&gt;
        /// gives ["A", "B"]. Malformed XML throws from Parse, and a wrong root element throws from
        /// Deserialize.
        /// </summary>
        private List<string> DeSerializeFromXml(string xmllistofitems)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<string>));
            XDocument myDoc = XDocument.Parse(xmllistofitems);
            List<string> listofitems = null;

            using (var reader = myDoc.CreateReader())
            {
                var result = mySerializer.Deserialize(reader);
                listofitems = result as List<string>;
            }
            return listofitems;
        }

        /// <summary>
        /// Queued values are not supported on this method item; every call throws
        /// NotImplementedException.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
