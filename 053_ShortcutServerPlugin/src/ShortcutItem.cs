/*
 * Wraps one resource item as a device item that can be browsed, reference-counted and serialized
 * to XML. The constructor turns the given path into an OPC UA NodeId string for ItemID and starts
 * the item at a bad-quality status. SetValue copies either PlugIn or Resources property sets into
 * Properties and sets PendingPropertyUpdate, which a polling subscription then reports.
 * ConvertProperties and ConvertToResourceItemContainer convert the other way, back to Resources
 * types. ReadXml and WriteXml store the item's name, ID, type, writeability and update rate as XML
 * attributes.
 */
using Opc.Ua;
using PlugIn;
using Resources;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Shortcut_Server_Plugin
{
    [XmlRootAttribute(ElementName = "Item")]
    class ShortcutItem : IDeviceItem, IXmlSerializable
    {
        public Resources.EServer EServer { get; set; }
        public Resources.EItem EItem { get; private set; }
        public string LocalPath { get; set; }

        Resources.ItemProperties m_resource_properties;
        Resources.ItemContainer m_resource_item_container;

        public uint TypeDefinition { get; set; } = 0;

        public object Parent { get; set; }

        public string OriginalBrowsePath { get; set; }

        public ShortcutItem(object parent, Resources.EItem item, string path, string name)
        {
            Parent = parent;

            NodeId parsed_id;
            try
            {
                // Paths already in NodeId syntax are used as they are. Any path that NodeId.Parse
                // rejects becomes a string identifier in namespace index 2, so ItemID always holds
                // a NodeId string.
                parsed_id = NodeId.Parse(path);
            }
            catch (Exception)
            {
                parsed_id = new NodeId(path, 2);
            }


            ItemID = parsed_id.ToString();
            Name = name;
            EItem = item;
            EServer = item?.Server;

            // Runs after ItemID and Name are set, so a new item starts with a pending update
            // carrying the bad status code.
            SetBadQuality();
        }

        public bool Enabled { get; set; }

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// The setter discards assignments, so Type always reads Item.
        /// </summary>
        public ChildType Type { get => ChildType.Item; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get ; set; }

        public PlugIn.ItemProperties Properties { get; set; } = new PlugIn.ItemProperties();

        public int Refs { get; set; } = 0;

        public void AddValueToQueue(object value)
        {

        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public int DecreaseRef()
        {
            // Floors at zero: with Refs at 0 the call returns 0 and does not go negative.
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
            // Both branches copy the value, types and timestamps, reset ResultID to 0 and set
            // PendingPropertyUpdate. Any other argument type is ignored and sets no flag.
            if (value is PlugIn.ItemProperties shortcut)
            {
                Properties.StatusCode = shortcut.StatusCode;
                Properties.DataType = shortcut.DataType;
                Properties.Value = shortcut.Value;
                Properties.StatusCode = shortcut.StatusCode;
                Properties.SourceTimestamp = shortcut.SourceTimestamp;
                Properties.ServerTimestamp = shortcut.ServerTimestamp;
                Properties.ResultID = 0;
                Properties.PendingPropertyUpdate = true;
            }
            else if (value is Resources.ItemProperties resource)
            {
                // The Resources status is an Opc.Ua StatusCode, so only its numeric Code is
                // stored.
                Properties.StatusCode = resource.StatusCode.Code;
                Properties.DataType = resource.DataType;
                Properties.Value = resource.Value;
                Properties.SourceTimestamp = resource.SourceTimestamp;
                Properties.ServerTimestamp = resource.ServerTimestamp;
                Properties.ResultID = 0;
                Properties.PendingPropertyUpdate = true;
            }
        }

        public void SetBadQuality()
        { 
            // prop is the same object as Properties, so SetValue copies the fields onto
            // themselves. The effects are the new status, ResultID 0 and a pending update.
            var prop = Properties;
            prop.StatusCode = 0x80AD0000;

            SetValue(prop);
        }

        public void UpdateItemProperties(EItem item)
        {
            SetValue(item.Properties);
        }

        /// <summary>
        /// The conversion is rebuilt on each call, so the returned object reflects the current
        /// Properties.
        /// </summary>
        public Resources.ItemProperties ConvertProperties()
        {
            m_resource_properties = new Resources.ItemProperties() { DataType = Properties.DataType, Value = Properties.Value, SourceTimestamp = Properties.SourceTimestamp, ResultID = 0, StatusCode = (Opc.Ua.StatusCode)Properties.StatusCode };

            return m_resource_properties;
        }

        public Resources.ItemContainer ConvertToResourceItemContainer(PlugIn.ItemContainer container)
        {
            // One container is cached per item and reused, so each call overwrites and returns the
            // same instance. Earlier results change along with it. Only the refill branch copies
            // ServerTimeStamp.
            if (m_resource_item_container == null)
                m_resource_item_container = new Resources.ItemContainer((container.Item as ShortcutItem).EItem, container.Value, container.StatusCode, container.SourceTimeStamp);
            else
            {
                m_resource_item_container.Item = (container.Item as ShortcutItem).EItem;
                m_resource_item_container.Value = container.Value;
                m_resource_item_container.StatusCode = (Opc.Ua.StatusCode)container.StatusCode;
                m_resource_item_container.SourceTimeStamp = container.SourceTimeStamp;
                m_resource_item_container.ServerTimeStamp = container.ServerTimeStamp;
            }

            return m_resource_item_container;
        }

        /// <summary>
        /// Walks up through Parent: each ShortcutBranch adds its name and moves to its own parent,
        /// and a ShortcutDevice adds its name and stops. For item X under branch B under device D
        /// this yields D, separator, B, separator, X. Any other parent ends the walk.
        /// </summary>
        string GetLocalBrowsePath()
        {
            string path = "";

            var property = Parent;

            while (property != null)
            {
                switch (property)
                {
                    case ShortcutDevice dev:
                        {
                            path = string.Format("{0}{1}{2}", dev.Name, ShortcutDevice.PathSeparator, path);
                            property = null;
                            break;
                        }
                    case ShortcutBranch branch:
                        {
                            path = string.Format("{0}{1}{2}", branch.Name, ShortcutDevice.PathSeparator, path);
                            property = branch.Parent;
                            continue;
                        }
                    default:
                        {
                            property = null;
                            break;
                        }
                }
            }

            return string.Format("{0}{1}", path, Name);
        }

        public static string TrimNameSpace(string identifier)
        {
            if (!namespace_regex.IsMatch(identifier))
                return identifier;

            // Remove the namespace prefix and the identifier type
            identifier = identifier.Substring(5);
            // Substring(5) assumes the match sits at the start with a one-digit index. For example
            // "ns=2;s=Tank" becomes "s=Tank", then "Tank" once the two-character type prefix is
            // removed.
            if (ns_type_regex.IsMatch(identifier))
            {
                identifier = identifier.Substring(2);
            }

            return identifier;
        }

        public static string GetIdentifier(EItem item, string preffix)
        {
            string local_id = item.GetDatapoolIdentifier();

            // A null or empty prefix returns the datapool identifier unchanged. Otherwise the
            // prefix is joined directly in front, with no separator.
            if (String.IsNullOrEmpty(preffix))
                return local_id;

            return preffix + local_id;
        }

        static Regex namespace_regex = new Regex("ns=[0-9];");
        static Regex ns_type_regex = new Regex("[s,g,b,i]=");

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");

            Properties = new PlugIn.ItemProperties();
            // DataType is set first because the Value conversion below depends on it.
            Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("Value")))
                {
                    
                    // The Value attribute text is converted to DataType. If the conversion fails
                    // the status is Bad and Value keeps whatever it held. If the attribute is
                    // empty, neither Value nor StatusCode is set here.
                    Properties.Value = Convert.ChangeType(reader.GetAttribute("Value"), Properties.DataType);

                    if (Properties.Value != null)
                        Properties.StatusCode = (uint)StatusCodes.Good;
                    else
                        Properties.StatusCode = (uint)StatusCodes.Bad;
                }

            }
            catch (Exception)
            {
                Properties.StatusCode = (uint)StatusCodes.Bad;
            }

            Properties.Description = reader.GetAttribute("Description");
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate"))) 
                Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

            if (!string.IsNullOrEmpty(reader.GetAttribute("Timestamp")))
            {
                DateTime timestamp;
                // A Timestamp that cannot be parsed is skipped, leaving SourceTimestamp as the new
                // Properties object holds it.
                if (DateTime.TryParse(reader.GetAttribute("Timestamp"), out timestamp))
                {
                    Properties.SourceTimestamp = timestamp;
                }
            }
        }

        /// <summary>
        /// Value, Description and Timestamp, which ReadXml accepts, are not written here. An update
        /// rate of -1 is left out, so ReadXml does not set UpdateRate for that item.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }

        #endregion
    }
}
