using CommonInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static Bridge.BridgeAttribute;
using PlugIn;
using Resources;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Defines the <see cref="BMPauseBridging" />
    /// </summary>
    public class BMPauseBridging : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        #region Fields

        /// <summary>
        /// Defines the Server
        /// </summary>
        private DataTransferEngine Server;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the DeviceItem
        /// </summary>
        public IDeviceItem DeviceItem { get; private set; }

        /// <summary>
        /// Gets or sets the Enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the Type
        /// </summary>
        public ChildType Type { get { return ChildType.Method; } set { } }

        /// <summary>
        /// Gets the ItemID
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// Gets or sets the ServerID
        /// </summary>
        public string ServerID { get; set; }

        /// <summary>
        /// Gets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the Items
        /// </summary>
        public List<EItem> Items { get; private set; } = new List<EItem>();

        /// <summary>
        /// Gets or sets the Properties
        /// </summary>
        public ItemProperties Properties { get; set; } = new ItemProperties();

        /// <summary>
        /// Gets or sets the Refs
        /// </summary>
        public int Refs { get; set; } = 0;

        /// <summary>
        /// Gets or sets the TypeDefinition
        /// </summary>
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// Gets or sets the Children
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BMPauseBridging"/> class.
        /// </summary>
        /// <param name="name">The name<see cref="string"/></param>
        /// <param name="methodID">The methodID<see cref="string"/></param>
        /// <param name="server">The server<see cref="DataTransferEngine"/></param>
        /// <param name="initialproperties">The initialproperties<see cref="ItemProperties"/></param>
        public BMPauseBridging(string name, string methodID, DataTransferEngine server, ItemProperties initialproperties)
        {
            // Copies the initial properties field by field into a new instance so later changes
            // here do not alter the caller's object. The argument children are built after ItemID
            // is set, because their IDs are prefixed with it.
            Name = name;
            Server = server;
            ItemID = methodID;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            // Input arguments are added before output arguments, so Children, and therefore
            // Browse, lists them in that order.
            CreateInputArguments();
            CreateOutputArguments();

        }
        #endregion

        #region Methods

        /// <summary>
        /// The CreateInputArguments
        /// </summary>
        private void CreateInputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = "";
            // This writes the method's own Properties, not the argument's properties, so the
            // status code of the argument itself stays at its default.
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "The ItemID's to update the rate on";
            {
                // The child ID is the method ID plus ".Item IDs". A second call on the same
                // instance would throw, because Dictionary.Add rejects a duplicate key.
                BridgeAttribute deviceChild = new BridgeAttribute("Item IDs", $"{ItemID}.Item IDs", AttributeItems.InputArgument, properties);
                Children.Add(deviceChild.ItemID, deviceChild);
            }

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            // The declared type is bool and the default value is false. Call parses this
            // argument through ToString, so the default parses there.
            properties.Value = false;
            Properties.StatusCode = 0;
            properties.Writeable = true;
            properties.Description = "true if starting, false if stopping";
            {
                BridgeAttribute deviceChild = new BridgeAttribute("Pause", $"{ItemID}.Pause", AttributeItems.InputArgument, properties);
                Children.Add(deviceChild.ItemID, deviceChild);
            }
        }
        /// <summary>
        /// The CreateOutputArguments
        /// </summary>
        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            Properties.StatusCode = 0;
            properties.Writeable = false;
            properties.Description = "True if the Pause succeeded";
            {
                // The output ID is the method ID plus the OutputArgument name. Each method class
                // here has only one output child, so this key is unique within Children.
                BridgeAttribute deviceChild = new BridgeAttribute("Success", $"{ItemID}.{AttributeItems.OutputArgument.ToStringCached()}", AttributeItems.OutputArgument, properties);
                Children.Add(deviceChild.ItemID, deviceChild);
            }
        }

        /// <summary>
        /// The Browse
        /// </summary>
        /// <returns>The <see cref="List{IDeviceChild}"/></returns>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// The GetInputArguments
        /// </summary>
        /// <returns>The <see cref="List{IDeviceItem}"/></returns>
        public List<IDeviceItem> GetInputArguments()
        {
            // Every child is assumed to be a BridgeAttribute. Any other child type gives null from
            // the cast and throws inside the filter.
            return  Children.Values.Where(c => (c as BridgeAttribute).AttributeType == AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// The GetOutputArguements
        /// </summary>
        /// <returns>The <see cref="List{IDeviceItem}"/></returns>
        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// The DecreaseRef
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public int DecreaseRef()
        {
            // The count is clamped at zero, so extra releases never make it negative.
            if (this.Refs > 0)
                this.Refs--;
            return this.Refs;
        }

        /// <summary>
        /// The IncreaseRef
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public int IncreaseRef()
        {
            this.Refs++;
            return this.Refs;
        }

        /// <summary>
        /// The SetValue
        /// </summary>
        /// <param name="value">The value<see cref="object"/></param>
        public void SetValue(object value)
        {
            // Only the Resources variant goes on to walk the child attributes. The PlugIn variant
            // and raw values update this item alone.
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                // Resources carries a status object, and only its numeric Code is kept.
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
                Properties.Value = value;
                Properties.StatusCode = 0;
                // A raw value has no timestamp of its own, so the current UTC time is used, and
                // the status is reset to 0.
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The SetAttributeValues
        /// </summary>
        /// <param name="props">The props<see cref="Resources.ItemProperties"/></param>
        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild att in Children.Values)
            {
                CheckForUpdate(att, props);
            }
        }

        /// <summary>
        /// The CheckForUpdate
        /// </summary>
        /// <param name="attribute">The attribute<see cref="IDeviceChild"/></param>
        /// <param name="props">The props<see cref="Resources.ItemProperties"/></param>
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            // This walks the whole child tree depth first, visiting each attribute before its own
            // children.
            this.SetValue(attribute, props);
            foreach (IDeviceChild att2 in attribute.Children.Values)
            {
                CheckForUpdate(att2, props);
            }
        }

        /// <summary>
        /// The SetValue
        /// </summary>
        /// <param name="attribute">The attribute<see cref="IDeviceChild"/></param>
        /// <param name="props">The props<see cref="Resources.ItemProperties"/></param>
        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        /// <summary>
        /// The Call
        /// </summary>
        /// <param name="inputarguments">The inputarguments<see cref="List{object}"/></param>
        /// <returns>The <see cref="List{object}"/></returns>
        public List<object> Call(List<object> inputarguments)
        {

            // Exactly two arguments are required, the XML list of item IDs and the pause flag. Any
            // other count is rejected before any state changes.
            if (inputarguments.Count != 2)
                throw new ArgumentNullException("Invalid argument count");

            // Items holds only the items from the current call, so it is cleared first and the
            // previous call's list is not paused again.
            Items.Clear();

            object itemsobj = inputarguments[0];
            object isstart = inputarguments[1];                
            // The first argument must be an XML-serialized List<string>. A null or malformed
            // string throws here, before any item is changed.
            List<string> FullItemIDs = DeSerializeFromXml(itemsobj as string);
            foreach (string id in FullItemIDs)
            {
                // IDs not found in Server.FlatItems are silently skipped, so an unknown ID does
                // not fail the whole call.
                if (Server.FlatItems.TryGetValue(id, out EVirtualItem item))
                {
                    // EnableOnAdd is set on every matched item before the flag is parsed. If the
                    // parse then fails, these items keep EnableOnAdd set but are not paused or
                    // resumed.
                    item.EnableOnAdd = true;
                    Items.Add(item);
                }
            }

            // bool.Parse only accepts "True" or "False", in any case. For example "1" or a null
            // argument throws here, after the lookup is done.
            bool ispause = bool.Parse(isstart?.ToString());
            foreach (EItem it in Items)
            {
                // This relies on every entry in Items being an EVirtualItem, which holds because
                // only FlatItems matches are added above.
                EVirtualItem vit = it as EVirtualItem;
                vit.SetPaused(ispause);
            }


            List<IDeviceItem> outputargs = GetOutputArguments();
            IDeviceItem arg = outputargs.FirstOrDefault();
            // The single output child echoes the requested pause flag. It does not reflect whether
            // any item actually matched.
            arg.Properties.Value = ispause;

            List<object> outputitems = new List<object>();
            // Output values are returned in Children order, which here is just the Success value.
            foreach (IDeviceItem outputarg in outputargs)
            {
                outputitems.Add(outputarg.Properties.Value);
            }
            return outputitems;
        }

        /// <summary>
        /// The DeSerializeFromXml
        /// </summary>
        private List<string> DeSerializeFromXml(string xmllistofitems)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<string>));
            // The string is parsed into an XDocument first, and the serializer then reads from
            // that document's reader. The expected root is the standard element XmlSerializer uses
            // for List<string>.
            System.Xml.Linq.XDocument sourcedoc = System.Xml.Linq.XDocument.Parse(xmllistofitems);
            List<string> istevoerharem = null;
            using (System.Xml.XmlReader reader = sourcedoc.CreateReader())
            {
                object result = serializer.Deserialize(reader);
                // Any result that is not a List<string> becomes null, and Call's foreach would
                // then throw on it.
                istevoerharem = result as List<string>;
            }
            return istevoerharem;
        }

        #region Queue

        /// <summary>
        /// The AddValueToQueue
        /// </summary>
        /// <param name="value">The value<see cref="object"/></param>
        public void AddValueToQueue(object value)
        {
            // Methods are invoked through Call and have no value queue.
            throw new NotSupportedException();
        }

        #endregion
        #endregion
    }
}
