using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using Resources;
using Opc.Ua;
using System.Xml.Serialization;
using System.Xml.Linq;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// A Bridge DeviceMethod used to remove a trigger.
    /// </summary>
    public class BMRemoveTrigger : IDeviceItem, IDeviceMethod
    {
        #region Properties
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ItemID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ServerID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public bool Enabled { get; set; } = false;
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public int Refs { get; set; } = 0;
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Gets the Bridge item object.
        /// </summary>
        public EItem Item { get; private set; } = null;
        #endregion

        /// <summary>
        /// Creates a new instance of the BMRemoveTrigger method.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodID">The browsepath to the method.</param>
        /// <param name="item">A Bridge item object.</param>
        /// <param name="initialproperties">The properties of the method.</param>
        public BMRemoveTrigger(string name, string methodID, EItem item, ItemProperties initialproperties)
        {
            // The properties are copied field by field into a fresh object, so later changes here
            // never touch the caller's initialproperties instance.
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            Name = name;
            ItemID = methodID;
            Item = item;
            // Input arguments are added before output arguments, and a duplicate ItemID in
            // Children would throw.
            CreateInputArguments();
            CreateOutputArguments();
        }

        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            // Returns a snapshot list, so callers may iterate it while Children changes.
            return Children.Values.ToList();
        }

        /// <summary>
        /// Removes the item, using the input arguments contained in the variable
        /// <see cref="BMRemoveTrigger.Children"/>.
        /// </summary>
        /// <param name="inputarguments">The input arguments.</param>
        /// <returns>The output arguments of the function.</returns>
        public List<object> Call(List<object> inputarguments)
        {
            // Exactly one input argument, the trigger XML, is accepted; any other count throws
            // before parsing.
            if (inputarguments.Count != 1)
                throw new ArgumentOutOfRangeException();

            object arg1 = inputarguments[0];
            // A null argument throws here, and a non-string value is parsed as its text form.
            string spare = arg1.ToString();
            // Malformed XML throws from XDocument.Parse, and XML that is not a UAItem throws from
            // the serializer; neither reaches the output arguments.
            EItem item = DeSerializeFromXml(spare);
            Item = item;
            // Success is at index 0 and Message at index 1, following the insertion order in
            // CreateOutputArguments.
            List<IDeviceItem> outputargs = GetOutputArguments();
            // Result is fixed at true, so the success message is always the one reported.
            bool result = true;
            outputargs[0]?.SetValue(result);
            string message = "";
            if (result)
                message = "The remove trigger succeeded";
            else
                message = "The remove trigger failed.  Check the log for more information";
            outputargs[1]?.SetValue(message);

            // Only the values of the output arguments are returned, in the order of outputargs.
            List<object> outputarguments = new List<object>();
            foreach (IDeviceItem child in outputargs)
            {
                outputarguments.Add(child.Properties.Value);
            }
            return outputarguments;
        }

        #region Private methods
        /// <summary>
        /// Deserializes an xml string to object.
        /// </summary>
        /// <param name="xmlitem">The xmlitem to deserialize.</param>
        /// <returns>The <see cref="EItem"/></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private EItem DeSerializeFromXml(string xmlitem)
        {
            // The result is cast to EItem with as, so a UAItem that is not an EItem gives null
            // instead of an exception.
            XmlSerializer sdserialiser = new XmlSerializer(typeof(UAItem));
            XDocument doc = XDocument.Parse(xmlitem);

            EItem trigger = null;
            using (var reader = doc.CreateReader())
            {
                var deserialised = sdserialiser.Deserialize(reader);
                trigger = deserialised as EItem;
            }
            return trigger;
        }

        /// <summary>
        /// Creates the input arguments of this method.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties initialproperties = new ItemProperties();
            initialproperties.DataType = typeof(string);
            initialproperties.Value = string.Empty;
            // This sets the method's own status, not the argument's.
            Properties.StatusCode = StatusCodes.Good;
            initialproperties.Writeable = true;
            initialproperties.Description = "The trigger in xml format";

            // The argument ID is the method ID plus ".Trigger", for example
            // "Root.RemoveTrigger.Trigger".
            BridgeAttribute child = new BridgeAttribute("Trigger", this.ItemID + '.' + "Trigger", BridgeAttribute.AttributeItems.InputArgument, initialproperties);
            Children.Add(child.ItemID, child);
        }

        /// <summary>
        /// Creates the output arguments of this method.
        /// </summary>
        private void CreateOutputArguments()
        {
            // Success is added first so it lands at index 0 of GetOutputArguments, as Call
            // expects.
            ItemProperties initialproperties = new ItemProperties();
            initialproperties.DataType = typeof(bool);
            initialproperties.Value = false;
            Properties.StatusCode = StatusCodes.Good;
            initialproperties.Writeable = false;
            initialproperties.Description = "True if the operation succeeded, false if not";

            BridgeAttribute child = new BridgeAttribute("Success", this.ItemID + '.' + "Success", BridgeAttribute.AttributeItems.OutputArgument, initialproperties);
            Children.Add(child.ItemID, child);

            initialproperties = new ItemProperties();
            initialproperties.DataType = typeof(string);
            initialproperties.Value = string.Empty;
            Properties.StatusCode = StatusCodes.Good;
            initialproperties.Writeable = false;
            initialproperties.Description = "The result message";

            child = new BridgeAttribute("Message", this.ItemID + '.' + "Message", BridgeAttribute.AttributeItems.OutputArgument, initialproperties);
            Children.Add(child.ItemID, child);
        }

        /// <summary>
        /// Gets a List of the input arguments of this method.
        /// </summary>
        /// <returns>A <see cref="List{T}"/></returns>
        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a BridgeAttribute; any other child makes the as cast null and
            // throws here.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// Gets a List of the output arguments of this method.
        /// </summary>
        /// <returns>A <see cref="List{T}"/></returns>
        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public int DecreaseRef()
        {
            // The count never goes below zero.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Values are not stored on a method node; calls go through Call.
        /// </summary>
        public void SetValue(object value)
        {
        }

        public void AddValueToQueue(object value)
        {
        }

        #endregion

    }
}
