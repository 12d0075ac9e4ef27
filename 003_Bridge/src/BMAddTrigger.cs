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
    /// A Bridge DeviceMethod used to add a trigger.
    /// </summary>
    public class BMAddTrigger : IDeviceItem, IDeviceMethod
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
        /// Creates a new instance of the BMAddTrigger method.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <param name="methodID">The browsepath to the method.</param>
        /// <param name="item">A Bridge item object.</param>
        /// <param name="initialproperties">The properties of the method.</param>
        public BMAddTrigger(string name, string methodID, EItem item, ItemProperties initialproperties)
        {
            // The properties are copied field by field into a fresh object, so later changes to
            // this method's properties never touch the caller's initialproperties instance.
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            Name = name;
            ItemID = methodID;
            Item = item;
            // Input arguments are added before output arguments, and both are keyed by ItemID plus
            // a suffix, so creating a second argument with the same name would throw on the
            // duplicate key.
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
        /// Adds the trigger, using the input arguments contained in the variable
        /// <see cref="BMAddTrigger.Children"/>.
        /// </summary>
        /// <param name="inputarguments">The input arguments.</param>
        /// <returns>The output arguments of the function.</returns>
        public List<object> Call(List<object> inputarguments)
        {
            // Exactly one input argument, the trigger XML, is accepted; any other count throws
            // before anything is parsed.
            if (inputarguments.Count != 1)
                throw new ArgumentOutOfRangeException();

            object arg1 = inputarguments[0];
            // The argument is converted with ToString, so a null argument throws here and a
            // non-string value is parsed as its text form.
            string spare = arg1.ToString();
            // Malformed XML throws from XDocument.Parse, and XML that is not a UAItem throws
            // InvalidOperationException from the serializer; neither reaches the output arguments.
            EItem item = DeSerializeFromXml(spare);
            // Item is replaced even when the cast in DeSerializeFromXml yields null.
            Item = item;
            // The index order of the output arguments follows Children insertion order: Success at
            // 0, Message at 1, as created in CreateOutputArguments.
            List<IDeviceItem> outputargs = GetOutputArguments();
            // Result is fixed at true here, so the success message is always the one reported.
            bool result = true;
            outputargs[0]?.SetValue(result);
            string message = "";
            if (result)
                message = "The add trigger succeeded";
            else
                message = "The add trigger failed.  Check the log for more information";
            outputargs[1]?.SetValue(message);

            // Only the values of the output arguments are returned, in the same order as
            // outputargs.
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
            // The serializer is built for UAItem, and the result is cast to EItem with as; if
            // UAItem does not derive from EItem, the method returns null rather than throwing.
            XmlSerializer sdserialiser = new XmlSerializer(typeof(UAItem));
            XDocument doc = XDocument.Parse(xmlitem);

            EItem overridecode = null;
            // The reader is disposed before returning, and the deserialized object does not depend
            // on it.
            using (var reader = doc.CreateReader())
            {
                var deserialised = sdserialiser.Deserialize(reader);
                overridecode = deserialised as EItem;
            }
            return overridecode;
        }

        /// <summary>
        /// Creates the input arguments of this method.
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties initialproperties = new ItemProperties();
            initialproperties.DataType = typeof(string);
            initialproperties.Value = string.Empty;
            // This sets the status of the method itself, not of the argument, so the argument
            // keeps the default StatusCode of a new ItemProperties.
            Properties.StatusCode = StatusCodes.Good;
            initialproperties.Writeable = true;
            initialproperties.Description = "The trigger in xml format";

            // The argument ID is the method ID plus ".TriggerInput", for example
            // "Root.AddTrigger.TriggerInput".
            BridgeAttribute child = new BridgeAttribute("TriggerInput", this.ItemID + '.' + "TriggerInput", BridgeAttribute.AttributeItems.InputArgument, initialproperties);
            Children.Add(child.ItemID, child);
        }

        /// <summary>
        /// Creates the output arguments of this method.
        /// </summary>
        private void CreateOutputArguments()
        {
            // Success is added first so that GetOutputArguments returns it at index 0, which Call
            // relies on.
            ItemProperties initialproperties = new ItemProperties();
            initialproperties.DataType = typeof(bool);
            initialproperties.Value = false;
            Properties.StatusCode = StatusCodes.Good;
            initialproperties.Writeable = false;
            initialproperties.Description = "True if the operation succeeded, false if not";

            BridgeAttribute child = new BridgeAttribute("Success", this.ItemID + '.' + "Success", BridgeAttribute.AttributeItems.OutputArgument, initialproperties);
            Children.Add(child.ItemID, child);

            // A new ItemProperties is needed because BridgeAttribute copies the fields, but
            // reusing the old object would still let the next assignments look like they affect
            // Success.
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
            // The as cast yields null for children that are not BridgeAttribute, and reading
            // AttributeType on it throws, so Children must hold only BridgeAttribute objects.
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
            // The count never goes below zero, so extra releases are ignored.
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
