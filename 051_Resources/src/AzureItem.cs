/*
 * Maps an item to XML and back. The constructor takes the display name, browse path and directory
 * path from the parent and the item properties. WriteXml emits the attributes Type, Alias, Name,
 * ID, DataType and an optional UpdateRate, and ReadXml reads them back into a fresh
 * ItemProperties.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using CommonInterfaces.Modals;
using Resources.Extensions;
using System.Xml.Schema;
using Microsoft.Azure.Devices.Client;

namespace Resources
{
    [Serializable()]
    [XmlRootAttribute("Item")]
    public partial class AzureItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// Parameterless constructor used for XML deserialization; parent and properties start null
        /// until ReadXml sets Properties.
        /// </summary>
        public AzureItem() : base(null, null)
		{

		}
        public AzureItem(Resource parent, string browsepath, ItemProperties properties) : base(parent, properties)
        {
            UserFriendlyName = properties.Description;
            BrowsePath = browsepath;
            // The parent's chain is copied first and this item appended last, so DirectoryPath
            // runs from root to leaf.
            if (parent != null) DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        public override ItemProperties Read() { return Properties; }
        public System.Xml.Schema.XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader)
        {
            var m_result = reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate"))) Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
        }
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            // Name is written from GetOriginalName, while ReadXml restores that attribute into
            // UserFriendlyName.
            writer.WriteAttributeString("Name", GetOriginalName);
			writer.WriteAttributeString("ID", BrowsePath);
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            // An UpdateRate of -1 is not written; ReadXml then skips the missing attribute and
            // leaves the ItemProperties default.
            if (Properties.UpdateRate != -1) writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }
    }
}
