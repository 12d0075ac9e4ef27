/*
 * Models a folder-like node in the browse tree that groups child branches and items, keyed by
 * their ItemID. ReadXml reads the Name and ItemID attributes, then walks the child elements. It
 * rebuilds nested Branch elements and item elements through XmlSerializer and skips anything else.
 * WriteXml writes only the two attributes, so no children are written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PlugIn;

using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Protobuf_Server_Plugin
{
    /// <summary>
    /// The element name "Branch" is also read back by ReadXml to recognise nested branches.
    /// </summary>
    [XmlRoot(ElementName = "Branch")]
    class ProtobufBranch : IDeviceChild, IXmlSerializable
    {
        #region Public
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public ChildType Type { get { return ChildType.Node; } set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        #endregion

        #region XML Serializer
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances during
        /// deserialization.
        /// </summary>
        public ProtobufBranch()
        {
        }

        /// <summary>
        /// browse_path becomes ItemID, which is the key a parent branch uses in its Children.
        /// </summary>
        public ProtobufBranch(string name, string browse_path)
        {
            ItemID = browse_path;
            Name = name;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");

            // This is captured before ReadStartElement, because the reader moves past the start
            // tag; a self-closing element such as <Branch Name="a" ItemID="b"/> returns right
            // away.
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement || !reader.IsStartElement())
                return;

            var branchname = (typeof(ProtobufBranch).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute).ElementName;
            // If ProtobufItem declares no XmlRoot, its class name serves as the element name.
            var itemname = (typeof(ProtobufItem).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute)?.ElementName ?? nameof(ProtobufItem);
            // MoveToContent skips whitespace and comments, so the loop stops at the first
            // non-element node, such as the closing tag.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == branchname)
                {
                    var serializer = new XmlSerializer(typeof(ProtobufBranch));
                    var branch = serializer.Deserialize(reader) as ProtobufBranch;
                    // Dictionary.Add throws if two children share the same ItemID.
                    Children.Add(branch.ItemID, branch);
                    reader.Read();
                }
                else if (reader.LocalName == itemname)
                {
                    var serializer = new XmlSerializer(typeof(ProtobufItem));
                    var item = serializer.Deserialize(reader) as ProtobufItem;
                    Children.Add(item.ItemID, item);
                }
                else
                {
                    // Unrecognised elements are skipped together with their whole subtree.
                    reader.Skip();
                }
            }

        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
        }
        #endregion

    }
}
