/*
 * Holds one input or output argument of a method item as a browsable device child with its own
 * ItemProperties. The DM method classes build these from template properties, write results
 * through SetValue and read Properties.Value back. SetValue accepts three kinds of input and
 * always marks the properties as having a pending update.
 */
using PlugIn;
using System;
using System.Collections.Generic;

namespace Interface.Implimentations
{
    public class DataAttribute : IDeviceItem
    {
        public DataAttribute(string name, string attributeID, AttributeItems itemtype, ItemProperties initialproperties)
        {
            Name = name;
            ItemID = attributeID;
            AttributeType = itemtype;

            // Five fields are copied into a fresh ItemProperties, so the attribute never holds the
            // caller's instance and a template can be reused; SourceTimestamp and ResultID start
            // at the new instance's defaults.
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
        }

        public enum AttributeItems
        {
            InputArgument,
            OutputArgument,
        }

        public AttributeItems AttributeType { get; set; }

        public bool Enabled { get; set; }

        public ChildType Type { get { return ChildType.Attribute; } set { } }

        public string ItemID { get; set; }

        public string ServerID { get; set; }

        public string Name { get; set; }

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ItemProperties Properties { get; set; } = new ItemProperties();

        public int Refs { get; set; } = 0;

        public uint TypeDefinition { get; set; } = 0;

        public List<IDeviceChild> Browse()
        {
            return (new List<IDeviceChild>(Children.Values));
        }

        /// <summary>
        /// Refs never goes below zero; a decrease at 0 returns 0.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0) { Refs--; }
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // The StatusCode of a Resources.ItemProperties exposes a Code member, which is what
            // gets stored; this is the only branch that also walks the children.
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties newvalues = value as Resources.ItemProperties;
                Properties.Value = newvalues.Value;
                Properties.StatusCode = newvalues.StatusCode.Code;
                Properties.SourceTimestamp = newvalues.SourceTimestamp;
                Properties.ResultID = newvalues.ResultID;
                Properties.PendingPropertyUpdate = true;
                SetAttributeValues(newvalues);
            }
            else if (value is ItemProperties)
            {
                ItemProperties newvalues = value as ItemProperties;
                Properties.Value = newvalues.Value;
                Properties.StatusCode = newvalues.StatusCode;
                Properties.SourceTimestamp = newvalues.SourceTimestamp;
                Properties.ResultID = newvalues.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // Any other value is stored as is, with status 0 and the current UTC time, and
                // ResultID is left unchanged; SetValue(true) gives Value true and StatusCode 0.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
                Properties.PendingPropertyUpdate = true;
            }
        }

        void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (var innerchild in Children.Values)
            {
                CheckForUpdate(innerchild, props);
            }
        }

        /// <summary>
        /// Recurses depth first, passing the same properties to the attribute and then to each of
        /// its descendants.
        /// </summary>
        void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (var child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        /// <summary>
        /// Always throws, so values cannot be queued on an attribute.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
