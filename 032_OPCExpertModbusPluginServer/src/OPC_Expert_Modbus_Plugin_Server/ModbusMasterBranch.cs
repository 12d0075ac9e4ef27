/*
 * A named node in a Modbus master device's browse tree that reports itself as ChildType.Branch and
 * holds child branches and items keyed by ItemID. Browse hands out the children. The
 * IXmlSerializable methods store the subtree as nested elements: ReadXml rebuilds the children
 * recursively by matching each element's name, and WriteXml emits each child under its XmlRoot
 * name, so the two stay in step. Only Name, ItemID and the children pass through XML; ReadXml does
 * not restore Server or EBranch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Resources;

namespace OPC_Expert_Modbus_Plugin_Server
{
    [XmlRoot(ElementName = "Branch")]
    public class ModbusMasterBranch : IDeviceChild, IXmlSerializable
    {
        /// <summary>
        /// The setter discards its value, so Type is always Branch.
        /// </summary>
        public ChildType Type { get => ChildType.Branch; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public ModbusMasterDevice Server { get; set; }
        public EBranch EBranch { get; set; }
        /// <summary>
        /// Shares storage with ItemID; setting either one changes both.
        /// </summary>
        public string ServerID { get => ItemID; set => ItemID = value; }

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public uint TypeDefinition { get; set; } = 0;
        public ModbusMasterBranch(ModbusMasterDevice server, string path, string name)
        {
            Server = server;
            ItemID = path;
            // Because ServerID writes through to ItemID, assigning name replaces the path stored
            // just before, so ItemID ends equal to name; e.g. path "Dev1.Coils" with name "Coils"
            // gives ItemID "Coils".
            ServerID = name;
            Name = name;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching Children; its order
        /// follows the dictionary's enumeration.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public XmlSchema GetSchema()
        {
            // Returning null is what IXmlSerializable accepts when no schema is supplied.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes are read while the reader is still on the start tag, before
            // ReadStartElement moves past it.
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");
            reader.ReadStartElement();
            // An element with no child element ends the read here and adds no children.
            if (!reader.IsStartElement()) return;
            // The names to match come from the XmlRoot attributes that WriteXml also uses; items
            // fall back to the class name.
            string branchName = (typeof(ModbusMasterBranch).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute).ElementName;
            string itemName = (typeof(ModbusMasterItem).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute)?.ElementName ?? nameof(ModbusMasterItem);
            // MoveToContent skips whitespace and comments; the loop stops at the first non-element
            // node, such as the closing tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == branchName)
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(ModbusMasterBranch));
                    // Deserializing a nested branch runs that branch's own ReadXml, so deep trees
                    // are read recursively.
                    ModbusMasterBranch branch = mySerializer.Deserialize(reader) as ModbusMasterBranch;
                    // Dictionary.Add throws on a duplicate ItemID among siblings.
                    Children.Add(branch.ItemID, branch);
                    // Advances one node past what Deserialize consumed before the next
                    // MoveToContent.
                    reader.Read();
                }
                else if (reader.LocalName == itemName)
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(ModbusMasterItem));
                    ModbusMasterItem lowLevelItem = mySerializer.Deserialize(reader) as ModbusMasterItem;
                    Children.Add(lowLevelItem.ItemID, lowLevelItem);
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// The Name and ItemID attributes are written, followed by one element for each child.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
            // Each child writes itself inside an element named by its XmlRoot attribute, as
            // ReadXml expects; an XmlSerializer cannot be made for these types, which have no
            // parameterless constructor.
            foreach (IXmlSerializable child in Children.Values.OfType<IXmlSerializable>())
            {
                // Children that do not implement IXmlSerializable were filtered out by OfType and
                // are not written; a child type without an XmlRoot attribute is written under its
                // type name.
                writer.WriteStartElement((child.GetType().GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute)?.ElementName ?? child.GetType().Name);
                child.WriteXml(writer);
                writer.WriteEndElement();
            }
        }


    }
}
