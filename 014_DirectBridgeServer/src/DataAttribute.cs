using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DirectBridgeServer
{
    public class DataAttribute : IDeviceItem, IDeviceChild
    {
        public enum AttributeItems
        {
            InputArgument,
            OutputArgument
        }
        public DataAttribute.AttributeItems AttributeType { get; set; }

        //Property Declarations
        public bool Enabled { get; set; } = false;
        /// <summary>
        /// The setter ignores what it is given, so Type always reads DataAttribute.
        /// </summary>
        public ChildType Type { get => ChildType.DataAttribute; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public uint TypeDefinition { get; set; } = 0;
        public DataAttribute(string name, string attributeID, AttributeItems itemtype, ItemProperties initialproperties)
        {
            Name = name;
            ItemID = attributeID;
            AttributeType = itemtype;
            // The point gets its own properties record and copies only these five fields.
            // SourceTimestamp and ResultID start unset, and later changes to the caller's record
            // do not reach this point.
            this.Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
        }
        public List<IDeviceChild> Browse()
        {
            // Returns a new list, so callers can change it without touching Children.
            return Children.Values.ToList();
        }
        /// <summary>
        /// Decreases the reference count of the IDevice Item
        /// </summary>
        /// <returns> Returns the reference count</returns>
        public int DecreaseRef()
        {
            // The count stops at zero, so an extra release returns 0 and never goes negative.
            if (Refs > 0) Refs--;
            return Refs;
        }
        /// <summary>
        /// Increases the reference count of the IDevice Item
        /// </summary>
        /// <returns> Returns the reference count</returns>
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }
        /// <summary>
        /// Sets the value of the IDevice Item, along with Quality, Timestamp, Etc.
        /// </summary>
        /// <param name="value"> The value with options of type ItemProperties or ItemProperties from Resources</param>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties props = value as Resources.ItemProperties;
                
                Properties.Value = props.Value;
                // The Resources record carries its status as an object, so only its Code is
                // stored, keeping StatusCode a plain number as in the other branches.
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
                // Only the Resources branch passes the update down to the child points; the other
                // two branches change this point alone.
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
                // A plain value gets status 0, which OPC UA treats as Good, and the current UTC
                // time as its source timestamp. ResultID keeps its earlier value.
                Properties.Value = value;
                Properties.StatusCode = 0u;
                Properties.SourceTimestamp = DateTime.UtcNow;
                // Every branch raises this flag, so any call to SetValue marks the point as
                // changed.
                Properties.PendingPropertyUpdate = true;
            }
        }
        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (var attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }
        /// <summary>
        /// Walks the whole subtree depth first, parent before its children. The child graph must
        /// have no cycles, or the recursion never ends.
        /// </summary>
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
		{
			SetValue(attribute, props);
			foreach (var subAttribute in attribute.Children.Values)
			{
				CheckForUpdate(subAttribute, props);
			}
		}
        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

    /// <summary>
    /// Adds a value to the change queue to update the value before handing off to the client(s)
    /// </summary>
    /// <param name="value">The value of type Object</param>
	public void AddValueToQueue(object value)
        {
            
        }
    }
}
