/*
 * Exposes a callable method node that turns item-information updates on or off on a bridge device
 * for a list of items. The constructor builds a child tree of two input arguments and one output
 * argument, each keyed by its ItemID. Call reads its inputs by position, hands the item IDs and
 * statuses to the device, writes the outcome into the output argument and returns the output
 * values. SetValue copies the incoming value, status and timestamp into the node's own Properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PlugIn;
using Resources;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using Expert_Server_Configuration;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Serves both as a browse-tree item and as the invocable method behind it; Type always reports
    /// Method and ignores assignment.
    /// </summary>
    public class BMChangeItemUpdateStatus : PlugIn.IDeviceItem, PlugIn.IDeviceMethod
    {
        private DataTransferEngine VirtualServer;
        private readonly UAServerCreator theservercreator;

        //Defines all variables required for every build in node
        public bool Enabled { get; set; }
        public ChildType Type { get { return ChildType.Method; } set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public BridgeDevice Device { get; }
        public string Name { get; set; }
        public List<EVirtualItem> Items { get; private set; } = new List<EVirtualItem>();
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        //constructor required for custom UA methods
        public BMChangeItemUpdateStatus(string name, string methodID, DataTransferEngine theserver, IDevice device, UAServerCreator theservercreator, ItemProperties initialproperties)
        {
            this.Name = name;
            this.VirtualServer = theserver;
            // Constructing with an IDevice that is not a BridgeDevice throws InvalidCastException,
            // and Call depends on this type for EnableItemInformationUpdates.
            this.Device = (BridgeDevice)device;
            this.theservercreator = theservercreator;
            this.ItemID = methodID;
            //copy properties passed to Method
            //It is important for the properties to be copied by value, not by reference
            Properties = new ItemProperties();
            // Only five fields are copied, so SourceTimestamp and ResultID keep the defaults of a
            // new ItemProperties until SetValue fills them.
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            // ItemID must already be set because every child argument's ItemID is built from it,
            // and the inputs are added to Children before the output.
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
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "The ItemID's to change the status on";
            // For example, a method ID of "Dev.ChangeStatus" gives the child key
            // "Dev.ChangeStatus.Item IDs"; Dictionary.Add throws on a repeated key, so each
            // argument needs a unique suffix.
            BridgeAttribute newMethodArg = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);

            properties = new ItemProperties();
            // Typed as object because Call accepts either a true/false string or Base64 protobuf
            // text in this argument.
            properties.DataType = typeof(object);
            properties.Value = 0;
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "The status to use";
            newMethodArg = new BridgeAttribute("Status", this.ItemID + ".Status", BridgeAttribute.AttributeItems.InputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);
        }
        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(int);
            properties.Value = 0;
            Properties.StatusCode = 0;
            properties.Writeable = false;
            properties.Description = "True if successful";
            // The suffix comes from the enum name, so the output's ItemID reads methodID +
            // ".OutputArgument" rather than ".Result".
            BridgeAttribute newMethodArg = new BridgeAttribute("Result", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, properties, null);
            this.Children.Add(newMethodArg.ItemID, newMethodArg);
        }
        //Item expects a list of children objects which we provide empty since it is the lowest level
        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>();
        }
        public List<IDeviceItem> GetInputArguments()
        {
            // Every child created here is a BridgeAttribute; a child of any other type would make
            // the as-cast null and throw inside the filter.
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
            // Only this branch unwraps StatusCode.Code and walks every child argument depth-first
            // through CheckForUpdate.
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
                // A plain value is taken as good: status 0 and the current UTC time, and
                // PendingPropertyUpdate is left unchanged.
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
        /// Requires at least two inputs: index 0 is an XML list of item IDs, and index 1 is either
        /// a boolean string or a Base64 protobuf status list; it returns one value per output
        /// argument.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            var outputargs = GetOutputArguments();
            Items.Clear();

            object xmlitems = inputarguments[0];
            object rate = inputarguments[1];
            var IDs = DeSerializeFromXml(xmlitems as string);

            bool setvalue = true;
            // A case-insensitive "true" or "false" applies the same setting to each ID; for
            // example, "False" disables updates for every listed item and sets Result to false.
            if (bool.TryParse(rate?.ToString(), out setvalue))
            {
                foreach (var itemid in IDs)
                {
                    Device.EnableItemInformationUpdates(itemid, setvalue);
                }
                outputargs.FirstOrDefault()?.SetValue(setvalue);
            }
            else
            {
                // Any non-boolean text must be valid Base64: invalid text throws FormatException,
                // and a null argument throws ArgumentNullException.
                byte[] statusbytes = Convert.FromBase64String(rate?.ToString());
                using (var statusstream = new MemoryStream(statusbytes))
                {
                    // The decoded bytes are read as a protobuf-encoded
                    // List<ItemInformationStatus>, and the stream is disposed once the statuses
                    // are applied.
                    var theitemstatuses = ProtoBuf.Serializer.Deserialize(typeof(List<ItemInformationStatus>), statusstream) as List<ItemInformationStatus>;
                    // Statuses are paired with IDs by position, so the counts must match;
                    // otherwise nothing is applied and the result output is set to false.
                    bool countsmatch = IDs.Count == theitemstatuses.Count;
                    if (countsmatch)
                        Device.EnableItemInformationUpdates(IDs, theitemstatuses);
                    outputargs.FirstOrDefault()?.SetValue(countsmatch);
                }
            }

            // With a single output argument, the returned list holds one value: the boolean
            // written above.
            List<object> objs = new List<object>();
            //Parse out List<object> response consisting of currently only values...
            foreach (var arg in outputargs)
            {
                // Returns the output values in child order.
                objs.Add(arg.Properties.Value);
            }
            return objs;
        }
        private List<string> DeSerializeFromXml(string xmllistofitems)
        {
            // Expects XmlSerializer's default shape; for example,
            // <ArrayOfString><string>A</string><string>B</string></ArrayOfString> yields ["A",
            // "B"].
            XmlSerializer serializer = new XmlSerializer(typeof(List<String>));
            // Malformed or null XML throws here, before any device status is changed.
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
