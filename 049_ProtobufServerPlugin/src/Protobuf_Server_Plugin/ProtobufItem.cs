/*
 * Defines a node of the device tree that holds its value in ItemProperties and its child nodes in
 * Children. SetValue is the write path: it copies either a full ItemProperties or a bare value,
 * clears ResultID and sets PendingPropertyUpdate, which ProtobufDeviceSubscription polls. WriteXml
 * saves only name, ItemID, type, writability and update rate as attributes. ReadXml also accepts
 * optional Value, Description and Timestamp attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using PlugIn;
using Resources;
using ItemProperties = PlugIn.ItemProperties;

namespace Protobuf_Server_Plugin
{
    [XmlRoot(ElementName = "Item")]
    public class ProtobufItem : IDeviceItem, IDeviceChild, IXmlSerializable
    {
        public bool IsArgumentInputType { get; set; }
        public bool IsArgumentOutputType { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Always reports Item; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Item; set { } }

        public string ItemID { get; set; }

        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();

        /// <summary>
        /// Reference count changed only by IncreaseRef and DecreaseRef.
        /// </summary>
        public int Refs { get; set; } = 0;

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ProtobufItem() { }

        public ProtobufItem(string name) { Name = name; }

        public ProtobufItem(string name, System.Type type) : this(name)
        {
            Properties.DataType = type;
        }

        public ProtobufItem(string name, string item_id, System.Type type) : this(name)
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
            // Guarded so that extra releases leave Refs at 0 instead of going negative.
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
            // A full ItemProperties keeps the caller's status and timestamp, such as the UTC time
            // set by WriteItems. Any other value, including a string or an XmlElement, is stamped
            // with local DateTime.Now and status 0.
            if (value is ItemProperties properties)
            {
                Properties.Value            = properties.Value;
                Properties.StatusCode       = properties.StatusCode;
                Properties.SourceTimestamp  = properties.SourceTimestamp;
                Properties.ResultID         = 0;
            }
            else
            {
                Properties.SourceTimestamp  = DateTime.Now;
                Properties.StatusCode       = 0;
                Properties.Value            = value;
                Properties.ResultID         = 0;
            }

            // Set on every call, even when the value is unchanged, so each SetValue is reported at
            // the next poll.
            Properties.PendingPropertyUpdate = true;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Name                            = reader.GetAttribute("Name");
            ItemID                          = reader.GetAttribute("ItemID");

            Properties                      = new ItemProperties();
            Properties.DataType             = System.Type.GetType(reader.GetAttribute("DataType"));
            // Writeable must be present and parse as a bool; otherwise bool.Parse throws here,
            // outside the try below.
            Properties.Writeable            = bool.Parse(reader.GetAttribute("Writeable"));

            try
            {
                // An absent or empty Value leaves Value and StatusCode as a new ItemProperties has
                // them.
                if (!string.IsNullOrEmpty(reader.GetAttribute("Value")))
                {
                    // Converts the text to DataType; for example, "42" with Int32 gives 42. A
                    // failed conversion lands in the catch, which sets the status and logs.
                    Properties.Value = Convert.ChangeType(reader.GetAttribute("Value"), Properties.DataType);

                    if (Properties.Value != null)
                    {
                        Properties.StatusCode = 0;
                    }
                    else
                    {
                        Properties.StatusCode = 0x80000000;
                    }
                }
            }
            catch (Exception e)
            {
                Properties.StatusCode = 0x80000000;

                Utilities.WriteLog(e);
            }

            Properties.Description          = reader.GetAttribute("Description");

            // UpdateRate is optional, but when present it must parse as an int or int.Parse
            // throws.
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                Properties.UpdateRate       = int.Parse(reader.GetAttribute("UpdateRate"));  
            
            if (!string.IsNullOrEmpty(reader.GetAttribute("Timestamp")))
            {
                // An unparsable Timestamp is ignored, and the previous SourceTimestamp is kept.
                if (DateTime.TryParse(reader.GetAttribute("Timestamp"), out DateTime timestamp))
                {
                    Properties.SourceTimestamp = timestamp;
                }
            }

            // Skip moves past the whole element, including any nested content, so child items are
            // not read back.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());

            // -1 means no update rate and the attribute is omitted; ReadXml then keeps the default
            // from a new ItemProperties.
            if (Properties.UpdateRate != -1) writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }
    }
}
