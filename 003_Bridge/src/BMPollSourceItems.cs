/*
 * Exposes a callable method item that asks the data transfer engine to read the source values of a
 * set of virtual items. Call deserializes an XML list of item IDs, keeps only those found in the
 * engine's FlatItems, and passes them to ReadSourceItems together with the requested side as a
 * plain string. Argument attributes are built once in the constructor and kept in Children, and
 * the input and output getters filter them by attribute type. Exceptions from parsing or reading
 * propagate to the caller instead of producing a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using PlugIn;
using Resources;
using Resources.Extensions;
using Expert_Server_Configuration;
using ItemProperties = PlugIn.ItemProperties;


namespace Bridge
{
    public class BMPollSourceItems : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        /// <summary>
        /// Items resolved in the most recent Call; cleared at its start, with unknown IDs skipped.
        /// </summary>
        public List<EVirtualItem> OriginalItems { get; private set; } = new List<EVirtualItem>();
        public List<EVirtualItem> SecondaryItems { get; private set; } = new List<EVirtualItem>();
        private Resources.DataTransferEngine VirtualServer;
        private UAServerCreator ServerCreator;

        public bool Enabled { get; set; }
        /// <summary>
        /// Always reports Method; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Copies five property fields from initialproperties into a new ItemProperties, then
        /// builds the argument attributes; ServerID stays unset.
        /// </summary>
        public BMPollSourceItems(string name, string methodID, Resources.DataTransferEngine theserver, UAServerCreator servercreator, ItemProperties initialproperties)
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

            CreateInputArguments();
            CreateOutputArguments();
        }

        /// <summary>
        /// Adds two string inputs: the XML ID list under methodID + ".Item IDs" and the side to
        /// poll under methodID + ".Item", displayed as "Direction". Call reads its arguments by
        /// position, IDs first.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(string);
            newproperties.Value = "";
            Properties.StatusCode = 0u;
            newproperties.Writeable = true;
            newproperties.Description = "The ItemID's to Read";

            BridgeAttribute theattribute = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);

            newproperties = new ItemProperties();
            newproperties.DataType = typeof(string);
            newproperties.Value = 0;
            Properties.StatusCode = 0u;
            newproperties.Writeable = true;
            newproperties.Description = "The source item to poll (inputs or outputs)";

            theattribute = new BridgeAttribute("Direction", this.ItemID + ".Item", BridgeAttribute.AttributeItems.InputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);
        }

        /// <summary>
        /// Adds one boolean output, keyed methodID + "." + the cached OutputArgument string.
        /// </summary>
        private void CreateOutputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(bool);
            newproperties.Value = false;
            Properties.StatusCode = 0u;
            newproperties.Writeable = false;
            newproperties.Description = "True if the item was polled successfully";

            BridgeAttribute theattribute = new BridgeAttribute("Result", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);
        }

        /// <summary>
        /// Returns an empty list on every call; arguments are reached only through
        /// GetInputArguments and GetOutputArguments.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>();
        }

        /// <summary>
        /// Relies on every child being a BridgeAttribute, since a null from the as-cast would throw
        /// when dereferenced.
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
        /// Stops at zero: Refs at 1 returns 0, and a further call still returns 0.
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
        /// Only the Resources.ItemProperties form also walks the attribute tree.
        /// PlugIn.ItemProperties updates this item alone, and any other value is stored raw with
        /// status 0 and the current UTC time.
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
        /// Depth first: handles the attribute itself, then each of its children in turn.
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
        /// inputarguments must hold at least two entries: [0] the XML ID string and [1] the side to
        /// poll.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            List<IDeviceItem> outputarguments = GetOutputArguments();

            // Only OriginalItems is reset here, so the read acts on this call's IDs alone.
            this.OriginalItems.Clear();

            object initem = inputarguments[0];
            object dir = inputarguments[1];
            List<string> itemids = DeSerializeFromXml(initem as string);

            foreach (string itemid in itemids)
            {
                if (VirtualServer.FlatItems.TryGetValue(itemid, out EVirtualItem origitem))
                {
                    this.OriginalItems.Add(origitem);
                }
            }

            // The side is neither validated nor parsed here; whatever ToString yields goes to
            // ReadSourceItems unchanged.
            string direction = dir.ToString();
            // This becomes true once ReadSourceItems has returned without an exception.
            bool success = false;

            // Cast<EItem> requires each EVirtualItem to be an EItem; an empty list is still passed
            // when no IDs resolve.
            VirtualServer.ReadSourceItems(this.OriginalItems.Cast<EItem>().ToList(), direction);
            success = true;

            // Whenever Call returns normally, the Result it reports is true; any failure arrives
            // as an exception instead.
            outputarguments[0].SetValue(success);
            List<object> results = new List<object>();

            foreach (IDeviceItem arg in outputarguments)
            {
                results.Add(arg.Properties.Value);
            }

            return results;
        }

        /// <summary>
        /// Looks up each end's server by lower-cased URL. On a match, points the item at the
        /// registered server and adds it to that server's Items if its identifier is missing; an
        /// unmatched URL leaves the item unchanged.
        /// </summary>
        private void UpdateServers(EItem sourceitem, EItem destinationitem)
        {
            VirtualServer.Servers.TryGetValue(sourceitem.Server.Url.ToLower(), out var sourceserver);
            if (sourceserver != null)
            {
                sourceitem.Server = sourceserver.Server;

                if (!sourceserver.Server.Items.ContainsKey(sourceitem.GetItemIdentifier()))
                    sourceitem.Server.Items.Add(sourceitem.GetItemIdentifier(), sourceitem);
            }

            VirtualServer.Servers.TryGetValue(destinationitem.Server.Url.ToLower(), out var destinationserver);
            if (destinationserver != null)
            {
                destinationitem.Server = destinationserver.Server;

                if (!destinationserver.Server.Items.ContainsKey(destinationitem.GetItemIdentifier()))
                    destinationitem.Server.Items.Add(destinationitem.GetItemIdentifier(), destinationitem);
            }
        }

        /// <summary>
        /// Copies the parent's directory path onto the first input item only when that item is an
        /// EItem with an empty path.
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
        /// Expects XmlSerializer's List&lt;string&gt; layout:
        /// &lt;ArrayOfString&gt;&lt;string&gt;X&lt;/string&gt;&lt;/ArrayOfString&gt; gives ["X"].
        /// Invalid XML throws from XDocument.Parse.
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
        /// Not supported on this method item; every call throws NotImplementedException.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
