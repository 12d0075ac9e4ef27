/*
 * Represents an input or output argument as a device item that keeps its value, status and
 * timestamp in an ItemProperties object. The constructor seeds those properties from a template.
 * SetValue later overwrites them from either property type or from a bare value and flags a
 * pending update. A counter tracks how many references to the item are held.
 */
using PlugIn;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Server_Plugin {
    internal class IoTArgument : IDeviceItem {
        #region Enums
        public enum AttributeItems {
            InputArgument,
            OutputArgument
        }
        #endregion

        #region Accessor interface
        public AttributeItems AttributeType { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Always Argument; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Argument; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public int Refs { get; set; } = 0;

        #endregion

        /// <summary>
        /// Copies five fields from initialproperties into a new ItemProperties instead of keeping
        /// the passed instance, so later edits to the template do not reach this item.
        /// SourceTimestamp and ResultID keep whatever a fresh ItemProperties starts with.
        /// </summary>
        public IoTArgument(string name, string id, AttributeItems itemtype, ItemProperties initialproperties) {
            Name = name;
            ItemID = id;
            AttributeType = itemtype;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
        }

        public void AddValueToQueue(object value) {

        }

        public List<IDeviceChild> Browse() {
            return Children.Values.ToList();
        }

        /// <summary>
        /// Never goes below zero: at 0 it stays 0 and returns 0.
        /// </summary>
        public int DecreaseRef() {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef() {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Accepts either property type or a bare value; every branch sets PendingPropertyUpdate to
        /// true.
        /// </summary>
        public void SetValue(object value) {
            if (value is Resources.ItemProperties res_props)
            {
                Properties.Value = res_props.Value;
                // This type wraps its status, so the plain code is taken from its Code field.
                Properties.StatusCode = res_props.StatusCode.Code;
                Properties.SourceTimestamp = res_props.SourceTimestamp;
                Properties.ResultID = res_props.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else if (value is ItemProperties item_props)
            {
                Properties.Value = item_props.Value;
                Properties.StatusCode = item_props.StatusCode;
                Properties.SourceTimestamp = item_props.SourceTimestamp;
                Properties.ResultID = item_props.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // A bare value is treated as good data stamped now: status code 0, the current UTC
                // time, and ResultID left unchanged.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = System.DateTime.UtcNow;
                Properties.PendingPropertyUpdate = true;
            }
        }
    }
}
