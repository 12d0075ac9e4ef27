using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using Expert_Server_Configuration;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Callable method node: takes an XML list of item IDs and a rate, resubscribes those items,
    /// and reports the rate the server actually granted.
    /// </summary>
    public class BMChangeUpdateRate : PlugIn.IDeviceItem, PlugIn.IDeviceMethod
    {
        private DataTransferEngine VirtualServer;
        //Defines all variables required for every build in node
        public bool Enabled { get; set; }
        public ChildType Type { get { return ChildType.Method; } set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public List<EVirtualItem> Items { get; private set; } = new List<EVirtualItem>();
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        //constructor required for custom UA methods
        public BMChangeUpdateRate(string name, string methodID, DataTransferEngine theserver, IDevice device, ItemProperties initialproperties)
        {
            this.Name = name;
            this.VirtualServer = theserver;
            this.ItemID = methodID;
            //copy properties passed to Method
            //It is important for the properties to be copied by value, not by reference
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            CreateInputArguments();
            CreateOutputArguments();
        }
        //This method provides the requirement to call to set up a methods input arguments in the build tree
        //Return a list of argument in arguments
        private void CreateInputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(String);
            properties.Value = "";
            // This sets the method's own StatusCode, not the argument's; the argument properties
            // keep their default status.
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "The ItemID's to update the rate on";
            // Argument order matters: Call reads inputarguments[0] as the XML ID list and [1] as
            // the rate, matching the order they are added here.
            BridgeAttribute newMethodArg = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);

            properties = new ItemProperties();
            properties.DataType = typeof(int);
            properties.Value = 0;
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "The update rate to use in milliseconds";
            newMethodArg = new BridgeAttribute("Update rate", this.ItemID + ".Update rate", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);
        }
        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(int);
            properties.Value = 0;
            Properties.StatusCode = 0;
            properties.Writeable = false;
            properties.Description = "The update rate that was successfully used (could be different depending on the server accepted rates)";
            // The output argument ID ends with the enum name via the cached string, e.g. a method
            // ID "M" gives "M.OutputArgument".
            BridgeAttribute newMethodArg = new BridgeAttribute("Update rate used", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);
        }
        //Item expects a list of children objects which we provide empty since it is the lowest level
        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>();
        }
        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a BridgeAttribute; any other child type gives null from the cast
            // and a NullReferenceException on AttributeType.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }
        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }
        public int DecreaseRef()
        {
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
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;

                //One of the devices attributes has been changed, check to see if it's an attribute update request to be passed down to the PLC device server
                //Attriute updates from clients do not go through this method so no need to worry about receiving an update to soon.
                SetAttributeValues(props);
            }
            else if (value is ItemProperties)
            {
                var properties = value as ItemProperties;
                Properties.Value = properties.Value;
                Properties.StatusCode = properties.StatusCode;
                Properties.SourceTimestamp = properties.SourceTimestamp;
                Properties.ResultID = properties.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (var attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (var attribute2 in attribute.Children.Values)
            {
                CheckForUpdate(attribute2, props);
            }
        }
        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }
        #region IDeviceMethod Members
        /// <summary>
        /// Expects at least two inputs: [0] an XML-serialized List&lt;string&gt; of item IDs and
        /// [1] a rate parseable as int. Fewer inputs throw ArgumentOutOfRangeException.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            var outputargs = GetOutputArguments();
            // Items is reused across calls, so it is cleared first to keep only this call's items.
            Items.Clear();

            object xmlitems = inputarguments[0];
            object rate = inputarguments[1];
            // A null or malformed XML string throws here, before any subscription changes.
            var IDs = DeSerializeFromXml(xmlitems as string);
            //Get the virtual item objects for the supplied ItemIDs
            foreach (var itemid in IDs)
            {
                // Unknown IDs are skipped silently; duplicate IDs add the same item twice.
                if (VirtualServer.FlatItems.TryGetValue(itemid, out var theitem))
                {
                    theitem.EnableOnAdd = true;//set it back to true now that the UALogger is changing the subscription
                    Items.Add(theitem);
                }
            }

            // A non-integer rate leaves subscriptions untouched and returns the output's previous
            // value.
            if (int.TryParse(rate?.ToString(), out var theint))
            {
                //Disable all items first, then subscribe back to them, that way only the items we specify his rate get updated
                //and to get the new update rate
                VirtualServer.UnSubscribeToItems(Items.Cast<EItem>().ToList(), true);
                Items.ForEach(i => i.SetEnabled(true));
                // theint is passed by ref and may be replaced by the rate the server accepted,
                // e.g. a request of 250 may come back as 500; that value is what gets reported.
                VirtualServer.SubscribeToItems(Items.Cast<EItem>().ToList(), ref theint);

                outputargs.FirstOrDefault()?.SetValue(theint);
            }
            List<object> objs = new List<object>();
            //Parse out List<object> response consisting of currently only values...
            foreach (var arg in outputargs)
            {
                objs.Add(arg.Properties.Value);
            }
            return objs;
        }
        /// <summary>
        /// Parses the text as XML and deserializes it as List&lt;string&gt;. The root element must
        /// match what XmlSerializer expects for that type, or Deserialize throws.
        /// </summary>
        private List<string> DeSerializeFromXml(string xmllistofitems)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<String>));
            XDocument documentin = XDocument.Parse(xmllistofitems);
            List<string> returnvalue = null;
            using (var reader = documentin.CreateReader())
            {
                var newobject = serializer.Deserialize(reader);
                returnvalue = newobject as List<string>;
            }
            return returnvalue;
        }
        #endregion
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
