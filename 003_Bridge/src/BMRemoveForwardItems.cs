/*
 * Exposes a method node that unsubscribes server items named by forward IDs. Call reads an
 * XML-serialized string list of IDs and maps each ID through the device's forwardtocsvlinker to an
 * alias. It then resolves each alias in the server's FlatItems and passes the resolved items to
 * UnSubscribeToItems. The constructor registers one writable ItemIDs input and two outputs,
 * Success and Message, as BridgeAttribute children. The argument getters and the returned value
 * list are read from those children. VirtualItems keeps the items resolved by the most recent
 * call.
 */
using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;


namespace Bridge
{
    public class BMRemoveForwardItems : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Must hold a Resources.EServer when Call or ParsexmlResources runs, because both cast it
        /// to that type.
        /// </summary>
        public Resources.DataTransferEngine Server { get; private set; }
        public BridgeDevice Device { get; private set; }
        public bool Enabled { get; set; }
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }


        /// <summary>
        /// Holds the items resolved by the latest Call. It is cleared at the start of each call, so
        /// it never mixes items from two calls, and it stays readable afterwards.
        /// </summary>
        public List<Resources.EVirtualItem> VirtualItems { get; private set; } = new List<Resources.EVirtualItem>();

        public ItemProperties Properties { get; set; } = new ItemProperties();

        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Copies five fields of initialproperties into a new ItemProperties. ItemID is assigned
        /// before the builders run because every child key is prefixed with it.
        /// </summary>
        public BMRemoveForwardItems(string name, string methodID, Resources.DataTransferEngine theserver, BridgeDevice bridgedevice, ItemProperties initialproperties)
        {
            Name = name;
            ItemID = methodID;
            Server = theserver;
            Device = bridgedevice;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            CreateInputArguments();
            CreateOutputArguments();
        }

        void CreateInputArguments()
        {
            ItemProperties iprops = new ItemProperties();
            iprops.DataType = typeof(string);
            iprops.Value = "";
            iprops.StatusCode = 0;
            iprops.Writeable = true;
            iprops.Description = "The item IDs to delete";

            // The input is writable and typed as string because the whole ID list arrives as one
            // XML document.
            BridgeAttribute inputArgumentItemsToRemove = new BridgeAttribute("ItemIDs", ItemID + ".ItemIDs", BridgeAttribute.AttributeItems.InputArgument, iprops, null);
            Children.Add(inputArgumentItemsToRemove.ItemID, inputArgumentItemsToRemove);
        }

        void CreateOutputArguments()
        {
            ItemProperties successProp = new ItemProperties();
            successProp.DataType = typeof(bool);
            successProp.Value = false;
            successProp.StatusCode = 0;
            successProp.Writeable = false;
            successProp.Description = "True if the RemoveItem succeeded";

            // Success starts as false and is changed only by Call.
            BridgeAttribute successArgumentItemsToRemove = new BridgeAttribute("Success", ItemID + ".Success", BridgeAttribute.AttributeItems.OutputArgument, successProp, null);
            Children.Add(successArgumentItemsToRemove.ItemID, successArgumentItemsToRemove);

            //add the message
            ItemProperties messageProp = new ItemProperties();
            messageProp.DataType = typeof(string);
            messageProp.Value = "No message specified";
            messageProp.StatusCode = 0;
            messageProp.Writeable = false;
            messageProp.Description = "The message accompanied by the call if any exists";

            // Call never writes Message, so it returns whatever value the attribute holds,
            // initially "No message specified".
            BridgeAttribute messageArgumentItemsToRemove = new BridgeAttribute("Message", ItemID + ".Message", BridgeAttribute.AttributeItems.OutputArgument, messageProp, null);
            Children.Add(messageArgumentItemsToRemove.ItemID, messageArgumentItemsToRemove);
        }


        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a BridgeAttribute: the as-cast yields null for any other type,
            // and reading AttributeType then throws.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // The count is floored at zero, while IncreaseRef has no upper bound.
            if (Refs > 0) Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // Only this branch unwraps a structured status Code and descends into every child
            // attribute.
            if (value is Resources.ItemProperties)
            {
                //update the attributes of the parent folders
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;

                //SetAttributes
                SetAttributeValues(props);
            }
            else if (value is ItemProperties)
            {
                ItemProperties props = value as ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // A raw value gets status 0 and the current UTC time, without marking a pending
                // update.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }


        void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }
        void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);

            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        public List<object> Call(List<object> inputarguments)
        {
            // Any count other than exactly one, including an empty list, throws
            // ArgumentNullException.
            if (!(inputarguments.Count == 1)) throw new ArgumentNullException("Input arguments are not specified");
            VirtualItems.Clear();
            object vitemlist = inputarguments[0];
            // The argument must be a string holding an XML-serialized List<string>, one string
            // element per ID; a non-string becomes null through the as-cast.
            List<string> itemstoremove = DeSerializeFromXml(vitemlist as string);

            //transform the strings to aliases through forward list
            foreach (string s in itemstoremove)
            {
                //this should always exist. otherwise fail 
                string alias = Device.forwardtocsvlinker[s];
                // Resolution takes two steps, forward ID to alias and then alias to the FlatItems
                // entry. For example, ID "A" linked to alias "B" adds FlatItems["B"]. A repeated
                // ID adds the same item twice.
                VirtualItems.Add(Server.FlatItems[alias]);
            }
            // The next line casts Server to Resources.EServer, so any other server type fails
            // there.
            var outputargs = GetOutputArguments();
            (Server as Resources.EServer).UnSubscribeToItems(VirtualItems.Cast<Resources.EItem>().ToList(), true);
            // The first output argument is set to true only after UnSubscribeToItems returns. If a
            // lookup or the unsubscription throws, no output is written.
            outputargs[0].SetValue(true);//success
            // Holds one value per output argument, in the order GetOutputArguments yields them,
            // read after the Success update.
            List<object> returnables = new List<object>();
            foreach (IDeviceItem s in outputargs)
            {
                returnables.Add(s.Properties.Value);
            }
            return returnables;
        }

        private List<string> DeSerializeFromXml(string xmllistofitems)
        {
            var xsz = new XmlSerializer(typeof(List<string>));
            // Malformed XML throws here, before any item is resolved or unsubscribed but after
            // VirtualItems has already been cleared.
            XDocument xmldoc = XDocument.Parse(xmllistofitems);
            List<string> itemlist = null;
            using (var reader = xmldoc.CreateReader())
            {
                // A root element that does not match List<string> makes Deserialize throw, so the
                // as-cast that follows only ever sees a list.
                var obj = xsz.Deserialize(reader);
                itemlist = obj as List<string>;
            }
            return itemlist;
        }

        List<Resources.Resource> ParsexmlResources(string xmlitem)
        {
            var xml = XDocument.Parse(xmlitem);
            // Only the first Computer element directly under the root is used.
            Resources.InterProcess.xmlComputer xcomputer = Resources.InterProcess.ResourceTransformations.GetXmlComputer(xml.Root.Elements("Computer").FirstOrDefault());
            // A computer reported as null aborts with FormatException before any server is added.
            if (xcomputer.IsNull) throw new FormatException("The supplied xml was not in the proper format");
            // Descendants collects Server elements at any depth in the document, not only those
            // inside the chosen Computer.
            foreach (XElement xs in xml.Descendants("Server").ToList())
            {
                //create the new xml server
                Resources.InterProcess.xmlServer xser = Resources.InterProcess.ResourceTransformations.GetXmlServer(xs);
                xcomputer.Servers.Add(xser);
            }
            Resources.ENetwork network = new Resources.ENetwork(null, "Entire Network");
            // Builds the resources for that one computer, anchored to the EServer's Computer and
            // to a new network named "Entire Network".
            List<Resources.Resource> al = Resources.InterProcess.ResourceTransformations.GetResourcesFromCacheResources(new List<Resources.InterProcess.xmlComputer>() { xcomputer }, ((Resources.EServer)Server).Computer, network);
            return al;
        }

        public void AddValueToQueue(object value)
        {
        }
    }
}
