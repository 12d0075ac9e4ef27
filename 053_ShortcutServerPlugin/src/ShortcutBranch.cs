/*
 * ShortcutBranch is a node in a tree of device children: it keeps its device, its parent, an
 * optional Resource and a dictionary of child branches and items keyed by ItemID. Browse asks the
 * Resource for its children and passes them to the device's PopulateChildrenCollection, which
 * fills that dictionary. ReadXml restores Name, ItemID and any nested Branch and Item elements,
 * recursing through XmlSerializer for each nested branch. WriteXml emits only the Name and ItemID
 * attributes.
 */
using PlugIn;
using Resources;
using Resources.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Opc.Ua;
using System;

namespace Shortcut_Server_Plugin
{
    /// <summary>This class implements a branch in the device branch. It can be used in various ways, to represent a 'folder' with branches and items, or even a variable with children (like an indexed object). If should make no assumptions about its children and be generic.</summary>
    [XmlRoot(ElementName = "Branch")]
    internal class ShortcutBranch : IDeviceChild, IXmlSerializable
    {
        /*******************************************************************
        *   BEGIN: Private members
        *******************************************************************/
        /// <summary>Builds a local browse path from the names of the parent branches and the device.</summary>
        private string GetLocalBrowsePath(object parent, string name)
        {
            string parentpath = "";

            // Walks up the parent links, putting each branch name in front of the path; for device
            // "D", parent branch "A" and name "x" the result is "D", separator, "A", separator,
            // "x".
            while (parent != null)
            {
                if (parent as ShortcutDevice != null)
                {
                    // The device name becomes the first segment and ends the walk.
                    parentpath = $"{(parent as ShortcutDevice).Name}{ShortcutDevice.PathSeparator}{parentpath}";
                    break;
                }
                else if (parent as ShortcutBranch != null)
                {
                    ShortcutBranch eshbranch = parent as ShortcutBranch;
                    parentpath = $"{eshbranch.Name}{ShortcutDevice.PathSeparator}{parentpath}";
                    parent = eshbranch.Parent;
                }
                else
                {
                    // A parent that is neither a device nor a branch ends the walk without adding
                    // a segment, so the path starts at the last branch found.
                    parent = null;
                    break;
                }
            }

            return $"{parentpath}{name}";
        }
        /*******************************************************************
        *   END: Private members
        *******************************************************************/

        /*******************************************************************
        *   BEGIN: Public members
        *******************************************************************/   
        public Resource Resource { get; private set; }
        public object Parent { get; private set; }
        public string OriginalBrowsePath { get; set; }
        public ShortcutDevice ShortcutDevice { get; set; }
        /// <summary>
        /// The setter discards any value, so Type always reports Branch.
        /// </summary>
        public ChildType Type { get { return ChildType.Branch; } set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        /// <summary>
        /// Keys are child ItemIDs, so a duplicate ItemID makes ReadXml throw at Add.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ShortcutBranch(ShortcutDevice device, object parent, Resource resource, string name, string itemid)
        {
            ShortcutDevice = device;
            Parent = parent;
            Resource = resource;
            Name = name;
            ItemID = itemid;
        }

        public List<IDeviceChild> Browse()
        {
            // Without a Resource, Browse returns whatever Children already holds, such as children
            // loaded by ReadXml.
            if (Resource != null)
            {
                var children = Resource.Browse();
                ShortcutDevice.PopulateChildrenCollection(this, children, Children);
            }

            return Children.Values.ToList();
        }
        /*******************************************************************
        *   END: Public members
        *******************************************************************/

        /*******************************************************************
        *   BEGIN: IXmlSerializable implementation.
        *******************************************************************/
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");

            // IsEmptyElement is read before ReadStartElement because after that call the reader
            // sits on the next node.
            bool isempty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isempty) return;
            // Content with no child element is consumed up to the end tag, and nothing more is
            // read.
            if (reader.IsStartElement() == false) { reader.ReadEndElement(); return; }

            // Element names come from each type's XmlRoot attribute, so they match what the
            // matching XmlSerializer expects.
            string branchelementname = (typeof(ShortcutBranch).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute)?.ElementName;
            string itemelementname = (typeof(ShortcutItem).GetCustomAttributes(typeof(XmlRootAttribute), true).FirstOrDefault() as XmlRootAttribute)?.ElementName;

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == branchelementname)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShortcutBranch));
                    // Deserializing a nested branch re-enters ReadXml, which consumes that
                    // branch's own end tag, so the loop continues without an extra Read.
                    var child = serializer.Deserialize(reader) as ShortcutBranch;
                    Children.Add(child.ItemID, child);
                    continue;
                }

                if (reader.LocalName == itemelementname)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ShortcutItem));
                    var child = serializer.Deserialize(reader) as ShortcutItem;
                    Children.Add(child.ItemID, child);
                    // After an item is deserialized, the reader is moved one further node before
                    // the next element is looked for.
                    reader.Read();
                    continue;
                }

                // Elements of any other name are skipped whole, together with their content.
                reader.Skip();
            }

            // Consumes this branch's end tag so the caller resumes after it.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
        }
        /*******************************************************************
        *   END: IXmlSerializable implementation.
        *******************************************************************/

        public uint TypeDefinition { get; set; } = 0;

        /// <summary>Builds a locally unqiue identifier for the shortcutBranch.</summary>
        public static string GetIdentifier(EBranch item, string preffix)
        {
            // A null or empty prefix returns the datapool identifier unchanged; otherwise the
            // prefix is put in front, so prefix "P" and identifier "X" give "PX".
            string identifier = item.GetDatapoolIdentifier();

            if (string.IsNullOrEmpty(preffix)) { return identifier; }
            else { return preffix + identifier; }
        }
    }
}
