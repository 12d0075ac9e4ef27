/*
 * Implements a device method that, when called, lists store-and-forward related item IDs or setup
 * entry keys. Construction copies the given properties and fills Children with two input
 * attributes and one output attribute, each keyed by an ID derived from the method ID. Call picks
 * a mode from its first argument, gathers candidates from the BridgeDevice's hierarchy or
 * store-and-forward package table, filters them, and places the resulting list on the output
 * attribute before returning all output values. SetValue updates this method's own properties.
 */
using PlugIn;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;

namespace Bridge
{
    /// <summary>
    /// Works only when the IDevice handed to the constructor is a BridgeDevice, since Call and
    /// GetStoreAndForwardCSVItems cast Device to that type and use it without a check.
    /// </summary>
    public class ReturnAllForwardItems : IDeviceItem, IDeviceMethod
    {

        public Resources.EItem Item { get; private set; }
        public bool Enabled { get; set; }

        public ChildType Type { get { return ChildType.Method; } set { } }

        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();

        /// <summary>
        /// Changed by IncreaseRef and DecreaseRef; the count never drops below zero through
        /// DecreaseRef.
        /// </summary>
        public int Refs { get; set; } = 0;

        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        private Resources.DataTransferEngine Server;
        private IDevice Device;

        /// <summary>
        /// A new ItemProperties receives DataType, Value, StatusCode, Writeable and Description, so
        /// the caller's object is not shared. ItemID is assigned before the argument builders
        /// because their child IDs start with it.
        /// </summary>
        public ReturnAllForwardItems(string name, string methodID, Resources.DataTransferEngine server, IDevice thedevice, ItemProperties initialproperties)
        {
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

            // Both builders add to the same Children dictionary; a repeated item ID would make Add
            // throw.
            CreateInputArguments();
            CreateOutputArguments();
        }

        private void CreateInputArguments()
        {
            ItemProperties IProperties = new ItemProperties();
            IProperties.DataType = typeof(string);
            IProperties.Value = "";
            Properties.StatusCode = 0;
            IProperties.Writeable = false;
            IProperties.Description = "The item types to return";
            // With methodID "M" the ID becomes "M.<input enum text>.ItemTypes"; the second input
            // differs only in its final segment.
            BridgeAttribute attribute = new BridgeAttribute("ItemTypes", $"{ItemID}.{BridgeAttribute.AttributeItems.InputArgument.ToStringCached()}.ItemTypes", BridgeAttribute.AttributeItems.InputArgument, IProperties, null);
            Children.Add(attribute.ItemID, attribute);

            IProperties.DataType = typeof(string);
            IProperties.Value = "";
            Properties.StatusCode = 0;
            IProperties.Writeable = false;
            IProperties.Description = "The store and forward to grab items for if applicable";
            attribute = new BridgeAttribute("Store and Forward", $"{ItemID}.{BridgeAttribute.AttributeItems.InputArgument.ToStringCached()}.Store and Forward", BridgeAttribute.AttributeItems.InputArgument, IProperties, null);
            Children.Add(attribute.ItemID, attribute);
        }

        private void CreateOutputArguments()
        {
            ItemProperties IProperties = new ItemProperties();
            IProperties.DataType = typeof(List<string>);
            IProperties.Value = "";
            Properties.StatusCode = 0;
            IProperties.Writeable = false;
            IProperties.Description = "Returns the item ID's of all bridge items";
            // The output ID is methodID plus the output enum text with no suffix; Call places its
            // List<string> result here.
            BridgeAttribute attribute = new BridgeAttribute("Items", $"{ItemID}.{BridgeAttribute.AttributeItems.OutputArgument.ToStringCached()}", BridgeAttribute.AttributeItems.OutputArgument, IProperties,null);
            Children.Add(attribute.ItemID, attribute);
        }

        public List<IDeviceChild> Browse()
        {            
            return Children.Values.ToList();
        }

        /// <summary>
        /// Selection depends on AttributeType, which requires every child to be a BridgeAttribute.
        /// </summary>
        public List<IDeviceItem> GetInputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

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
        /// Resources.ItemProperties: copies value, status from StatusCode.Code, timestamp and
        /// result ID, flags a pending update and visits all children. Plugin ItemProperties: same
        /// copy without the visit. Anything else: stored as the value with status 0 and UtcNow,
        /// with ResultID and the pending flag untouched.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties prop = (value as Resources.ItemProperties);
                Properties.Value = prop.Value;
                Properties.StatusCode = prop.StatusCode.Code;
                Properties.SourceTimestamp = prop.SourceTimestamp;
                Properties.ResultID = prop.ResultID;
                Properties.PendingPropertyUpdate = true;
                SetAttributeValues(prop);
            }
            else if (value is ItemProperties)
            {
                ItemProperties prop = (value as ItemProperties);
                Properties.Value = prop.Value;
                Properties.StatusCode = prop.StatusCode;
                Properties.SourceTimestamp = prop.SourceTimestamp;
                Properties.ResultID = prop.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = System.DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild attrib in Children.Values)
            {
                CheckForUpdate(attrib, props);
            }
        }

        /// <summary>
        /// Recurses through the whole child tree, node before children. The per-node SetValue
        /// overload is empty, so nothing is changed on any node.
        /// </summary>
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);

            //Set the child
            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }

        }

        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        /// <summary>
        /// Expects at least two arguments: position 0 is the mode ("Options" or "Items") and
        /// position 1 the store-and-forward identifier. An unrecognised mode returns an empty list;
        /// the result always holds one entry per output argument.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            
            string options = inputarguments.FirstOrDefault() as string;
            string storeandforwardidentifier = inputarguments[1] as string;
            List<string> itemtypesout = new List<string>();
            switch(options)
            {
                // Options lists hierarchy keys that begin with "Setup Information"; the identifier
                // plays no part.
                case "Options":
                    foreach (KeyValuePair<string, IDeviceChild> child in (Device as BridgeDevice).m_thevirtualhierarchy)
                    {
                        if (child.Key.StartsWith("Setup Information"))
                            itemtypesout.Add(child.Key);
                    }
                    break;
                case "Items":

                    Dictionary<string,IDeviceChild> storeandforwarditemslist = new Dictionary<string,IDeviceChild>();
                    List<Resources.EVirtualItem> forwardvirtualitems = new List<Resources.EVirtualItem>();
                    // An empty or null identifier means every forward virtual item, fetched
                    // through ServerCreator and keyed by BrowsePath. Otherwise the named package
                    // is used and keyed by ItemID.
                    if (string.IsNullOrEmpty(storeandforwardidentifier))
                    {

						forwardvirtualitems = (Device as BridgeDevice).ServerCreator.GetForwardVirtualItems();
					    foreach(Resources.EVirtualItem storeandforwarditem in forwardvirtualitems)
					    {
							IDeviceChild toadd = (Device as BridgeDevice).m_thevirtualhierarchy[storeandforwarditem.BrowsePath];
							storeandforwarditemslist.Add(storeandforwarditem.BrowsePath, toadd);
						}
					}
                    else
                    {
                        storeandforwarditemslist = this.GetStoreAndForwardCSVItems(storeandforwardidentifier);
					}

                    // In order, skips setup keys, Input-direction BridgeItems and BridgeItems
                    // whose MarkForDeletion value is true, and keeps only DataItem or Variable
                    // children. Example: a DataItem with no MarkForDeletion attribute is added.
                    foreach (KeyValuePair<string, IDeviceChild> child in storeandforwarditemslist)
					{
						if (child.Key.StartsWith("Setup Information"))
							continue;
                        //Dont add data type Input
                        if(child.Value is BridgeItem && ((child.Value as BridgeItem).Item as Resources.EVirtualItem).DataDirection == Resources.EVirtualItem.Direction.Input)
                        {
                            continue;
                        }
                            //Dont add data marked for deletion.
                        bool markfordeletion = false;
						// The attribute is optional, defaulting to not marked; when present its
						// value is cast to bool.
						if (child.Value is BridgeItem && (child.Value as BridgeItem).GetAttributeItem(BridgeAttribute.AttributeItems.MarkForDeletion) != null)
							markfordeletion = (bool)(child.Value as BridgeItem).GetAttributeItem(BridgeAttribute.AttributeItems.MarkForDeletion).Properties.Value;
						if ((child.Value.Type == ChildType.DataItem || child.Value.Type ==ChildType.Variable) && !markfordeletion)
					    {
						    itemtypesout.Add(child.Key);
					    }
                    }
                    break;
                default:
                    //do nothing.
                    break;
            }
            // Exactly one output argument exists from construction, so this is the "Items"
            // attribute; it receives the list itself.
            IDeviceItem outipd = GetOutputArguments().FirstOrDefault();
            Debug.WriteLine($"Returnallitems: storeandforward:{storeandforwardidentifier} ItemCount:{itemtypesout.Count}");
            outipd.Properties.Value = itemtypesout;
            List<object> vals = new List<object>();
            foreach (IDeviceItem idi in GetOutputArguments())
            {
                vals.Add(idi.Properties.Value);
            }
            return vals;
        }
        /// <summary>
        /// Keys each child of the package stored under the identifier by its ItemID; two children
        /// with the same ID make Add throw.
        /// </summary>
        private Dictionary<string,IDeviceChild> GetStoreAndForwardCSVItems(string storeandforwardidentifier)
        {
            Dictionary<string,IDeviceChild> itemsout = new Dictionary<string,IDeviceChild>();
            List<IDeviceChild> packageitems = (Device as BridgeDevice).storeandforwardpack[storeandforwardidentifier];
            foreach(IDeviceChild child in packageitems)
            {
                itemsout.Add(child.ItemID, child);
            }
            return itemsout;
        }


        /// <summary>
        /// This method item does not accept queued values; any call throws NotSupportedException.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new System.NotSupportedException();
        }
    }
}
