/*
 * Implements a tree node that holds one value with its properties and can also hold child nodes,
 * as used for the device's Parsing items. SetValue is the write path: it updates the value, status
 * and timestamp, clears the result code and flags a pending property update. The XML form carries
 * name, ID, type, writability and update rate, and ReadXml also accepts value, description and
 * timestamp attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using PlugIn;
using System.Xml.Schema;

namespace IoT_Server_Plugin
{
    [XmlRoot(ElementName = "Item")]
    internal class IoTItem : IDeviceItem, IDeviceChild, IXmlSerializable
    {
        // IDeviceChild members
        public bool Enabled { get; set; }
        /// <summary>
        /// Always Item; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Item; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// Reference count that DecreaseRef never takes below zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        
        public IoTItem(string name)
        {
            Name = name;
        }

        public IoTItem(string name, Type type) : this(name)
        {
            Properties.DataType = type;
        }

        /// <summary>
        /// Sets the ID and data type; Writeable is not set here.
        /// </summary>
        public IoTItem(string name, string item_id, Type type) : this(name)
        {
            ItemID = item_id;
            Properties.DataType = type;
        }

        public void AddValueToQueue(object value)
        {
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public int DecreaseRef()
        {
            // Decreasing at zero leaves the count at 0 and returns 0.
            if (Refs > 0) Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // An ItemProperties argument has its value, status and timestamp copied; any other
            // object becomes the value itself with good status.
            if (value is ItemProperties properties)
            {
                Properties.Value = properties.Value;
                Properties.StatusCode = properties.StatusCode;
                Properties.SourceTimestamp = properties.SourceTimestamp;
            }
            else
            {
                Properties.Value = value;
                Properties.StatusCode = 0;
                // Uses local time here, while WriteItems passes a UTC timestamp through the
                // ItemProperties branch.
                Properties.SourceTimestamp = DateTime.Now;
            }
            // Both branches clear the result code, so a successful write replaces an earlier error
            // code.
            Properties.ResultID = 0;
            Properties.PendingPropertyUpdate = true;
        }

        // Interface members
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            this.Name = reader.GetAttribute("Name");
            this.ItemID = reader.GetAttribute("ItemID");

            this.Properties = new ItemProperties();
            // DataType must be a type name that Type.GetType can resolve, otherwise it is null.
            // Writeable must be present and parse as true or false, or bool.Parse throws.
            this.Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
            this.Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            try
            {
                string attr_value = reader.GetAttribute("Value");
                // An empty or absent Value leaves the value and status untouched. A conversion
                // failure, including one caused by a null DataType, sets the bad status through
                // the catch.
                if (!string.IsNullOrEmpty(attr_value))
                {
                    this.Properties.Value = Convert.ChangeType(attr_value, this.Properties.DataType);
                    if (this.Properties.Value != null)
                    {
                        this.Properties.StatusCode = 0;
                    } else
                    {
                        this.Properties.StatusCode = 0x80000000;
                    }
                }
            }
            catch (Exception)
            {
                this.Properties.StatusCode = 0x80000000;
            }
            this.Properties.Description = reader.GetAttribute("Description");
            // UpdateRate uses int.Parse, so a non-numeric value throws out of ReadXml; an
            // unparseable Timestamp, by contrast, is skipped.
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                this.Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("Timestamp")))
            {
                DateTime ts;
                if (DateTime.TryParse(reader.GetAttribute("Timestamp"), out ts))
                {
                    this.Properties.SourceTimestamp = ts;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("ItemID", this.ItemID);
            writer.WriteAttributeString("DataType", this.Properties.DataType?.ToString());
            writer.WriteAttributeString("Writeable", this.Properties.Writeable.ToString());
            // An update rate of -1 is omitted, and ReadXml leaves UpdateRate unchanged when the
            // attribute is absent. Value, description and timestamp are not written, so reading
            // this output back leaves them at their defaults.
            if (this.Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", this.Properties.UpdateRate.ToString());
        }
    }
}
