/*
 * Models an input or output argument node in the plug-in's device item tree. It holds its own
 * ItemProperties, which start as a copy of selected fields from the properties passed in. SetValue
 * accepts either of two property types or a plain value, and every path ends by flagging a pending
 * property update. A simple reference count tracks users and never drops below zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Resources;
using PlugIn;

using System.Xml.Serialization;
using System.Xml.Schema;

using ItemProperties = PlugIn.ItemProperties;


namespace Protobuf_Server_Plugin
{
    class ProtobufArgument : IDeviceItem
    {
        public enum AttributeItems
        {
            InputArgument,
            OutputArgument
        }

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public AttributeItems AttributeType { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// The getter always reports Argument, and the setter ignores whatever it is given.
        /// </summary>
        public ChildType Type { get { return ChildType.Argument; } set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;

        /// <summary>
        /// A fresh ItemProperties is built, so later SetValue calls never write into the caller's
        /// object. Only DataType, Value, StatusCode, Writeable and Description are copied;
        /// SourceTimestamp and ResultID keep their defaults.
        /// </summary>
        public ProtobufArgument(string name, string id, AttributeItems itemtype, ItemProperties initialproperties)
        {
            Name = name; ItemID = id; AttributeType = itemtype;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
        }

        public void AddValueToQueue(object value)
        {

        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// The count floors at zero: with Refs at 0 the call returns 0, and with Refs at 2 it
        /// returns 1.
        /// </summary>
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

        public void SetValue(object value)
        {
            // Here ItemProperties is the PlugIn type, through the alias declared above.
            if (value is ItemProperties inputProps)
            {
                Properties.Value = inputProps.Value;
                Properties.StatusCode = inputProps.StatusCode;
                Properties.SourceTimestamp = inputProps.SourceTimestamp;
                Properties.ResultID = inputProps.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else if (value is Resources.ItemProperties inputProps2)
            {
                Properties.Value = inputProps2.Value;
                // The Resources type wraps its status, so only the numeric Code is kept.
                Properties.StatusCode = inputProps2.StatusCode.Code;
                Properties.SourceTimestamp = inputProps2.SourceTimestamp;
                Properties.ResultID = inputProps2.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // For any other value, the status is 0, the timestamp is the current UTC time, and
                // ResultID is left unchanged.
                Properties.Value = value;
                Properties.StatusCode = 0u;
                Properties.SourceTimestamp = DateTime.UtcNow;
                Properties.PendingPropertyUpdate = true;
            }
        }
    }
}
