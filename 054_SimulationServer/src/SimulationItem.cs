/*
 * Holds one simulated data point whose ItemProperties carry value, type, status and write
 * permission. SetValue is the path that changes the value and raises the PendingPropertyUpdate
 * flag a polling subscription reads. ReadXml and WriteXml map the item to the attributes of a
 * single XML element, and Refs counts users through IncreaseRef and DecreaseRef.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using PlugIn;

namespace Simulation_Server
{
    [XmlRoot(ElementName ="Item")]
    public class SimulationItem : IDeviceItem, IXmlSerializable
    {
        public SimulationItem() { }

        public SimulationItem(string name, string itemid, ItemProperties properties)
        {
            Name = name;
            ItemID = itemid;
            Properties = properties;
        }

        public ItemProperties Properties { get; set; } = new ItemProperties();
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public int Refs { get; set; } = 0;
        public ChildType Type { get { return ChildType.Item; }  set { } }
        /// <summary>
        /// Items start disabled and are not polled until a subscription's EnableItems turns them
        /// on.
        /// </summary>
        public bool Enabled { get; set; } = false;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public List<IDeviceChild> Browse()
        {
            return (from c in Children.Values select c).ToList<IDeviceChild>();
        }

        public int DecreaseRef()
        {
            // The count never drops below zero; DecreaseRef at 0 returns 0.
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
            // Only an ItemProperties argument updates value, status code and timestamp and clears
            // ResultID; any other argument just marks the item pending.
            if(value is ItemProperties)
            {
                ItemProperties values = value as ItemProperties;
                Properties.Value = values.Value;
                Properties.StatusCode = values.StatusCode;
                Properties.SourceTimestamp = values.SourceTimestamp;
                Properties.ResultID = 0;


            }
            Properties.PendingPropertyUpdate = true;           
        }

        public XmlSchema GetSchema()
        {
            return null;
            
        }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
         
            ItemID = reader.GetAttribute("ItemID");
            Properties = new ItemProperties();
            // Type.GetType needs a name it can resolve, such as System.Int32. An unknown name
            // gives null, and converting a Value then throws.
            Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
            // The Writeable attribute is required: bool.Parse throws when it is missing or is not
            // a boolean word.
            Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            // Value text is converted with the current culture, matching Convert.ToString in
            // WriteXml. For example, 3.5 becomes a Double for a System.Double item.
            if(!String.IsNullOrEmpty(reader.GetAttribute("Value")))
            Properties.Value = Convert.ChangeType(reader.GetAttribute("Value"), Properties.DataType);
            Properties.Description = reader.GetAttribute("Description");
            // Every item loaded from file starts with status Good.
            Properties.StatusCode = 0;
            // Without an UpdateRate attribute the property keeps the default set by new
            // ItemProperties.
            if(!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
            Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
            // Type.ToString writes the full name, for example System.Int32, which ReadXml hands
            // back to Type.GetType.
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            if (Properties.Value != null)
                writer.WriteAttributeString("Value", Convert.ToString(Properties.Value));
            if (Properties.Description != null)
                writer.WriteAttributeString("Description", Properties.Description);
            // An UpdateRate of -1 is treated as unset and left out of the element.
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());

            
        }
    }
}
