/*
 * Models a browse-tree branch that holds child branches and items keyed by ItemID and maps to a
 * Branch XML element. Writing emits only the Name and ItemID attributes. Reading also walks nested
 * Branch and Item elements, deserializing each with its own XmlSerializer and adding it to
 * Children. Nested branches are read the same way in turn.
 */
using PlugIn;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IoT_Server_Plugin {
    [XmlRootAttribute("Branch", IsNullable = false)]
    class IoTBranch : IDeviceChild, IXmlSerializable
    {
        #region Accessors
        /// <summary>
        /// Always Branch; assignments are ignored.
        /// </summary>
        public ChildType Type { get => ChildType.Branch; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        #endregion

        /// <summary>
        /// The browse path serves as the ItemID, which is also the key a parent uses for this
        /// branch in its Children.
        /// </summary>
        public IoTBranch(string browse_path) {
            this.ItemID = browse_path;
        }

        public IoTBranch(string name, string browse_path) : this (browse_path) {
            this.Name = name;
        }

        public List<IDeviceChild> Browse() {
            return this.Children.Values.ToList();
        }

        #region IXmlSerializable
        public XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // A missing attribute leaves that property null.
            this.Name = reader.GetAttribute("Name");
            this.ItemID = reader.GetAttribute("ItemID");

            // A self-closing element has no children; the caller moves past it.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();

            // Text or an end tag right after the start element means there are no child elements
            // to read.
            if (!reader.IsStartElement())
                return;

            // The element names come from the XmlRoot attributes, so they match what each type's
            // serializer expects.
            string branchRootString = (typeof(IoTBranch).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute).ElementName;
            string itemRootString = (typeof(IoTItem).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute).ElementName;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == branchRootString)
                {
                    var serializer = new XmlSerializer(typeof(IoTBranch));
                    var branch = serializer.Deserialize(reader) as IoTBranch;
                    // Add throws on a second child with the same ItemID, which ends the whole
                    // read.
                    this.Children.Add(branch.ItemID, branch);
                    reader.Read();
                }
                else if (reader.LocalName == itemRootString)
                {
                    var serializer = new XmlSerializer(typeof(IoTItem));
                    var tag = serializer.Deserialize(reader) as IoTItem;
                    this.Children.Add(tag.ItemID, tag);
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Children are not written, so a branch written here and read back has an empty Children.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("ItemID", this.ItemID);
        }
        #endregion
    }
}
