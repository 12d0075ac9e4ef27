/*
 * Lists item IDs from a bridge device's virtual hierarchy as a callable method node. The
 * constructor copies the given properties into a fresh object and registers two string input
 * arguments (an item-type selector and an optional store-and-forward identifier) and one output
 * argument as BridgeAttribute children, keyed by IDs built from ItemID. Call reads the inputs by
 * position, collects matching hierarchy keys, stores that list as the output argument's value and
 * returns the values of all output arguments. SetValue and the reference counters handle the
 * node's own state apart from Call.
 */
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
    /// Defines the <see cref="ReturnAllItems" />
    /// </summary>
    public class ReturnAllItems : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        #region Fields

        private DataTransferEngine Server;
        /// <summary>
        /// Call and GetStoreAndForwardItems reach the virtual hierarchy, the store-and-forward
        /// packs and the CSV links through this device cast to BridgeDevice, so it must be a
        /// BridgeDevice when Call runs.
        /// </summary>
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
        /// Initializes a new instance of the <see cref="ReturnAllItems"/> class.
        /// </summary>
        /// <param name="name">The name<see cref="string"/></param>
        /// <param name="methodID">The methodID<see cref="string"/></param>
        /// <param name="server">The server<see cref="DataTransferEngine"/></param>
        /// <param name="thedevice">The thedevice<see cref="IDevice"/></param>
        /// <param name="initialproperties">The initialproperties<see cref="ItemProperties"/></param>
        public ReturnAllItems(string name, string methodID, DataTransferEngine server, IDevice thedevice, ItemProperties initialproperties)
        {
            // The five property fields are copied into a new ItemProperties, so later changes to
            // this node's Properties do not touch the caller's object; initialproperties must not
            // be null.
            Name = name;
            Server = server;
            // ItemID has to be set before CreateInputArguments and CreateOutputArguments run,
            // because every child ID is built from it.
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
        private void CreateInputArguments()
        {
            ItemProperties props = new ItemProperties();
            props.DataType = typeof(string);
            props.Value = "";
            Properties.StatusCode = 0;
            props.Writeable = false;
            props.Description = "The item types to return";
            {
                // With ItemID "M", the child key is "M.", then the cached input-argument text,
                // then ".ItemTypes"; Children.Add throws if a key is already present.
                BridgeAttribute child = new BridgeAttribute("ItemTypes", $"{ItemID}.{AttributeItems.InputArgument.ToStringCached()}.ItemTypes", AttributeItems.InputArgument, props);
                Children.Add(child.ItemID, child);
            }
            // The second input argument is also a string with an empty default; Call reads it as
            // the store-and-forward identifier.
            props.DataType = typeof(string);
            props.Value = "";
            Properties.StatusCode = 0;
            props.Writeable = false;
            props.Description = "The store and forward to grab items for if applicable";
            {
                BridgeAttribute child = new BridgeAttribute("Store and Forward", $"{ItemID}.{AttributeItems.InputArgument.ToStringCached()}.Store and Forward", AttributeItems.InputArgument, props);
                Children.Add(child.ItemID, child);
            }
        }

        private void CreateOutputArguments()
        {
            ItemProperties properties = new ItemProperties();
            // The declared type is List<string> while the initial value is an empty string; Call
            // replaces the value with a List<string>.
            properties.DataType = typeof(List<string>);
            properties.Value = "";
            Properties.StatusCode = 0;
            properties.Writeable = false;
            properties.Description = "Returns the item ID's of all bridge items";
            {
                // The output ID has no name suffix, so a second output argument built the same way
                // would produce a duplicate key and make Children.Add throw.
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
            // Every child must be a BridgeAttribute; for any other child the 'as' cast yields null
            // and reading AttributeType throws.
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
            // The count never drops below zero: Refs 2 returns 1, and Refs 0 stays at 0.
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
            // The Resources properties type carries a status object, so its Code is stored; only
            // this branch also walks the child attributes through SetAttributeValues.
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
                // A raw value gets status 0 and the current UTC time, and PendingPropertyUpdate is
                // left as it was, unlike the two properties branches.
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
            // Arguments are read by position: index 0 is the item-type selector and index 1 is the
            // store-and-forward identifier. With fewer than two arguments the indexer throws
            // ArgumentOutOfRangeException; a non-string argument becomes null.
            string itemtypes = inputarguments.FirstOrDefault() as string;
            string storeandforward = inputarguments[1] as string; ;
            List<string> itemids = new List<string>();
            // A null or unrecognised selector falls to default, so the result is an empty list
            // rather than an error.
            switch (itemtypes)
            {
                case "Options":
                    // "Options" returns only the hierarchy keys that begin with "Setup
                    // Information", with no further filtering.
                    foreach (KeyValuePair<string, IDeviceChild> thepair in (Device as BridgeDevice).m_thevirtualhierarchy)
                    {
                        if (thepair.Key.StartsWith("Setup Information"))
                            itemids.Add(thepair.Key);
                    }
                    break;
                case "Items":
                    Dictionary < string, IDeviceChild > virtualitems = new Dictionary<string, IDeviceChild>();
                    // A non-empty identifier limits the scan to the items linked to that
                    // store-and-forward pack; otherwise the whole device hierarchy is scanned.
                    if (!string.IsNullOrEmpty(storeandforward))
                    {
                        System.Diagnostics.Debug.WriteLine("Getting virtual items for store and forward: " + storeandforward);
                        virtualitems = GetStoreAndForwardItems(storeandforward);
                        foreach (KeyValuePair<string, IDeviceChild> thepair in virtualitems)
                        {
                            System.Diagnostics.Debug.WriteLine("Found item virtual item: " + storeandforward + " - " + thepair.Key);
                        }

                    }
                    else
                    {
                        // This assigns the device's own dictionary rather than a copy; the loop
                        // below only reads it.
                        virtualitems = (Device as BridgeDevice).m_thevirtualhierarchy;
                    }
                    foreach (KeyValuePair<string, IDeviceChild> thepair in virtualitems)
                    {
                        // Setup entries are skipped here, so "Items" and "Options" return disjoint
                        // sets of keys.
                        if (thepair.Key.StartsWith("Setup Information"))
                            continue;

                        // Bridge items whose virtual item flows in the Egress direction are left
                        // out of the list.
                        if (thepair.Value is BridgeItem && ((thepair.Value as BridgeItem).Item as EVirtualItem).DataDirection == EVirtualItem.Direction.Egress) //dont send egress items
                            continue;

                        bool markfordeletion = false;
                        // Only bridge items that have a MarkForDeletion attribute consult it, and
                        // its value must unbox to bool; all other entries count as not marked.
                        if ((thepair.Value is BridgeItem) && ((thepair.Value as BridgeItem).GetAttributeItem(AttributeItems.MarkForDeletion) != null))
                            markfordeletion = (bool)(thepair.Value as BridgeItem).GetAttributeItem(AttributeItems.MarkForDeletion)?.Properties.Value;
                        // Only Folder and Variable entries are listed, so method nodes such as
                        // this one never appear in the result.
                        if ((thepair.Value.Type == ChildType.Folder || thepair.Value.Type == ChildType.Variable) 
                            && !markfordeletion)
                        {
                            itemids.Add(thepair.Key);
                        }
                    }
                    break;
                default:
                    break;
            }


            List <IDeviceItem> outputargs = GetOutputArguments();
            IDeviceItem outputarg = outputargs.FirstOrDefault();
            // The first output argument receives the list. The constructor registers one output
            // argument, so the returned list normally holds one element, the ID list.
            outputarg.Properties.Value = itemids;

            List<object> outputitems = new List<object>();
            foreach (IDeviceItem arg in outputargs)
            {
                outputitems.Add(arg.Properties.Value);
            }
            return outputitems;
        }

        /// <summary>
        /// Resolves a store-and-forward pack to hierarchy entries. Each CSV item's ItemID is mapped
        /// through forwardtocsvlinker to a bridge item ID, and that ID is looked up in
        /// m_thevirtualhierarchy.
        /// </summary>
        private Dictionary<string, IDeviceChild> GetStoreAndForwardItems(string storeandforwardidentifier)
        {
            Dictionary<string, IDeviceChild> items = new Dictionary<string, IDeviceChild>();
            List < IDeviceChild > csvitems = (Device as BridgeDevice).storeandforwardpack[storeandforwardidentifier];
            foreach(IDeviceChild csvitem in csvitems)
            {
                string bridgeitemid = (Device as BridgeDevice).forwardtocsvlinker[csvitem.ItemID];
                // The hierarchy indexer throws KeyNotFoundException for a linked ID that is not
                // present, and Add throws ArgumentException when two CSV items map to the same
                // bridge item ID.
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
            // Queued writes are rejected; this node is driven only through Call and SetValue.
            throw new NotSupportedException();
        }

        #endregion
        #endregion
    }
}
