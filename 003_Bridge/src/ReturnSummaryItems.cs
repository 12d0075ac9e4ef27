using System;
using System.Collections.Generic;
using System.Linq;
using CommonInterfaces;
using PlugIn;
using Resources;
using static Bridge.BridgeAttribute;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// Defines the <see cref="ReturnSummaryItems" />
    /// </summary>
    public class ReturnSummaryItems : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        #region Fields

        /// <summary>
        /// Server is stored but not read in this class. Device is only used when cast to
        /// BridgeDevice.
        /// </summary>
        private DataTransferEngine Server;
        private IDevice Device;


        #endregion

        #region Properties

        /// <summary>
        /// Gets the Item
        /// </summary>
        public EItem Item { get; private set;}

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
        /// Initializes a new instance of the <see cref="ReturnSummaryItems"/> class.
        /// </summary>
        /// <param name="name">The name<see cref="string"/></param>
        /// <param name="methodID">The methodID<see cref="string"/></param>
        /// <param name="server">The server<see cref="DataTransferEngine"/></param>
        /// <param name="thedevice">The thedevice<see cref="IDevice"/></param>
        /// <param name="initialproperties">The initialproperties<see cref="ItemProperties"/></param>
        public ReturnSummaryItems(string name, string methodID, DataTransferEngine server, IDevice thedevice, ItemProperties initialproperties)
        {
            // This builds the same copy-then-children setup as the other method classes. Device is
            // kept for the store-and-forward lookup.
            Name = name;
            Server = server;
            ItemID = methodID;
            Device = thedevice;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;

            CreateInputArguments();

            CreateOutputArguments();

        }

        #endregion
        #region Methods
        /// <summary>
        /// This method takes no inputs, so no input argument children are created.
        /// </summary>
        private void CreateInputArguments()
        {
        }

        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            // The declared type is List<string>, but the default value is an empty string until
            // Call replaces it.
            properties.DataType = typeof(List<string>);
            properties.Value = "";
            // This writes the method's own status code, not the output argument's.
            Properties.StatusCode = 0;
            properties.Writeable = false;
            properties.Description = "Returns the item ID's of all summary items";
            {
                // This is the only child, so the output ID is just the method ID plus the
                // OutputArgument name.
                BridgeAttribute deviceChild = new BridgeAttribute("Items", $"{ItemID}.{AttributeItems.OutputArgument.ToStringCached()}", AttributeItems.OutputArgument, properties);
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
            // This always returns an empty list, because no InputArgument children are ever
            // created.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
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
            // Only the Resources variant walks the child attributes. The other branches update
            // this item alone.
            if (value is Resources.ItemProperties)
            {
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
                Properties.Value = value;
                Properties.StatusCode = 0;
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
            // This walks the whole child tree depth first. The per-attribute SetValue it calls has
            // no body.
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
            // The result is always the single fixed ID below, whatever arguments are given. The
            // inputs are ignored.
            List<string> items = new List<string>();
            items.Add("i=2257");
            List<IDeviceItem> outputargs = GetOutputArguments();
            // FirstOrDefault would be null if the output child were missing. It is always created
            // in the constructor.
            IDeviceItem outputarg = outputargs.FirstOrDefault();
            outputarg.Properties.Value = items;

            List<object> outputitems = new List<object>();
            foreach (IDeviceItem arg in outputargs)
            {
                outputitems.Add(arg.Properties.Value);
            }
            return outputitems;

        }

        /// <summary>
        /// This maps each store-and-forward entry to the bridge item it is linked to, keyed by the
        /// bridge item ID. A missing group, link or hierarchy entry throws KeyNotFoundException,
        /// and two entries linked to the same bridge ID make Add throw.
        /// </summary>
        private Dictionary<string, IDeviceChild> GetStoreAndForwardItems(string storeandforwardidentifier)
        {
            Dictionary<string, IDeviceChild> items = new Dictionary<string, IDeviceChild>();
            List < IDeviceChild > csvitems = (Device as BridgeDevice).storeandforwardpack[storeandforwardidentifier];
            foreach(IDeviceChild csvitem in csvitems)
            {
                string bridgeitemid = (Device as BridgeDevice).forwardtocsvlinker[csvitem.ItemID];
                items.Add(bridgeitemid, (Device as BridgeDevice).m_thevirtualhierarchy[bridgeitemid]);
            }

            return items;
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
