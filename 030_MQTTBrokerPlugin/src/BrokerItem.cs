/*
 * Holds one broker tag or child item and passes incoming updates into its shared Properties
 * object. The overloads for JSON value/quality/timestamp records, JSON birth records, Sparkplug B
 * metrics and raw JSON tokens each build a fresh ItemProperties. They then hand it either to
 * SetValue, which applies it only when its source timestamp is newer, or to
 * SetProperties(ItemProperties), which overwrites it with no check. Refs counts the objects that
 * use the item so cleanup can tell when it is unused. Children holds sub-items keyed by item ID,
 * and ReadXml and WriteXml save and load the configuration attributes.
 */
using Newtonsoft.Json.Linq;
using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ItemProperties = PlugIn.ItemProperties;

namespace MQTT_Broker_Plugin
{
    #region Broker Item
    /// <summary>
    /// Local broker item for children and when the broker is added as a tag
    /// </summary>
    [XmlRootAttribute("Item")]
    public class BrokerItem : IDeviceItem
    {
        #region Properties
        public bool Enabled { get; set; } = true;
        public string ServerID { get; set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// Reference count kept by IncreaseRef and DecreaseRef; DecreaseRef never takes it below
        /// zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        /// <summary>
        /// Sub-items keyed by their full item ID, such as the Topic attribute that CreateAttributes
        /// adds.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        /// <summary>
        /// Always reports Tag; assignments are ignored.
        /// </summary>
        public ChildType Type { get { return ChildType.Tag; } set { } }
        public uint TypeDefinition { get; set; } = 0;
        public bool Transient { get; set; } = false;
        public bool Historical { get; set; } = false;
        /// <summary>
        /// When non-empty, CreateAttributes adds a Topic child for this item.
        /// </summary>
        public string Topic { get; set; }

        #endregion

        #region Constructor
        public BrokerItem(string id, string name)
        {
            this.ItemID = id;
            this.Name = name;
        }
        #endregion

        #region IDeviceChild

        public List<IDeviceChild> Browse()
        {
            // Returns a new list of the current children, so callers can change that list without
            // altering Children.
            return Children.Values.ToList();
        }

        /// <summary>
        /// Reduce the number of objects referencing this object
        /// it can get removed
        /// </summary>
        /// <returns></returns>
        public int DecreaseRef()
        {
            // Guarded so extra releases leave the count at zero: with Refs at 0, a call keeps it
            // at 0 and returns 0.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        /// <summary>
        /// Reference this object
        /// so the system knows it is in use and it is not garbage (for cleanup)
        /// </summary>
        /// <returns></returns>
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// For ItemProperties objects only. 
        /// otherwise it assumes the value was set to a BrokerItem
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(object value)
        {
            if (value is ItemProperties itemProperties)
            {
                // Only a strictly newer source timestamp replaces the stored value. Stored
                // 10:00:05 and incoming 10:00:07 is applied, while an equal or older incoming
                // timestamp is ignored. ServerTimestamp, Description and DataType are not copied
                // here.
                if (DateTime.Compare(Properties.SourceTimestamp, itemProperties.SourceTimestamp) < 0)
                {
                    Properties.Value = itemProperties.Value;
                    Properties.StatusCode = itemProperties.StatusCode;
                    Properties.SourceTimestamp = itemProperties.SourceTimestamp;
                    // Each accepted update clears the earlier result code.
                    Properties.ResultID = 0;
                }
            }
            else if (value is BrokerItem broker)
            {
                // A whole item is applied through its Properties, so the same newer-timestamp rule
                // holds.
                SetValue(broker.Properties);
            }

            // Set even when the update was dropped as outdated or the value was of neither type,
            // so every call marks a pending property update.
            Properties.PendingPropertyUpdate = true;
        }

        public void AddValueToQueue(object value)
        {

        }

        /// <summary>
        /// Optional, but for completeness we make sure to create expected server attributes
        /// </summary>
        internal void CreateAttributes()
        {
            // Can be called more than once without harm: the child ID is ItemID plus "/Topic"
            // (ItemID "line1" gives "line1/Topic"), and the child is only added when not already
            // present.
            if (!string.IsNullOrEmpty(this.Topic))
            {
                string name = "Topic";
                string id = $"{ItemID}/{name}";
                if (!Children.ContainsKey(id))
                {
                    Children.Add(id, new BrokerItem(id, name));
                }
            }
        }

        /// <summary>
        /// Correct the type
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        private static Type GetDataType(string datatype)
        {
            // Bare names get the System. prefix, so "Int32" becomes "System.Int32", while
            // "System.Double" is used as it is. Type.GetType returns null for names it cannot
            // resolve.
            return System.Type.GetType(datatype.StartsWith("System.") ? datatype : $"System.{datatype}");
        }

        /// <summary>
        /// Sets properties for the item in general
        /// </summary>
        /// <param name="properties"></param>
        public void SetProperties(ItemProperties properties)
        {
            // Overwrites with no timestamp comparison, unlike SetValue, so the incoming record
            // replaces the item's state even if it is older.
            Properties.Value = properties.Value;
            Properties.StatusCode = properties.StatusCode;
            Properties.SourceTimestamp = properties.SourceTimestamp;
            Properties.ServerTimestamp = properties.ServerTimestamp;
            Properties.Description = properties.Description;
            Properties.ResultID = 0;
            Properties.DataType = properties.DataType;
        }

        /// <summary>
        /// Sets properties for correspondinng browse path items
        /// </summary>
        /// <param name="vqt"></param>
        public void SetProperties(JItemVQT vqt)
        {
            ItemProperties properties = new ItemProperties();
            properties.Value = vqt.Value;
            // With UseStatusCode set, StatusCode must be present or reading .Value throws;
            // otherwise a missing StatusCode gives 0xC0. SourceTimestamp and ServerTimestamp
            // must be present.
            if (vqt.UseStatusCode.HasValue && vqt.UseStatusCode.Value)
            {
                properties.StatusCode = vqt.StatusCode.Value;
            }
            else
            {
                properties.StatusCode = vqt.StatusCode ?? 0xC0;
            }
            properties.SourceTimestamp = vqt.SourceTimestamp.Value;
            properties.ServerTimestamp = vqt.ServerTimestamp.Value;
            // Goes through SetValue, so a record whose SourceTimestamp is not newer than the
            // stored one changes nothing but the pending flag.
            SetValue(properties);
        }

        /// <summary>
        /// This type of value is generally only a birth topic that has no datatypes
        /// Tag types must sent birth topics perodically
        /// Child items need not send birth topics at all
        /// </summary>
        /// <param name="jproperties"></param>
        public void SetProperties(JItemProperties jproperties)
        {
            var properties = new ItemProperties();
            // Defaults for absent fields: update rate 1000, description falls back to the ID,
            // writeable true.
            properties.UpdateRate = (!jproperties.UpdateRate.HasValue) ? 1000 : (jproperties.UpdateRate.Value);
            properties.Description = (jproperties.Description == null) ? jproperties.ID : jproperties.Description;
            properties.Value = jproperties.Value;
            properties.Writeable = (!jproperties.Writeable.HasValue) ? true : (jproperties.Writeable.Value);
            if (properties.DataType == null || properties.DataType.Name == "UnknownType")
            {
                // A missing data type becomes string; otherwise the name is resolved through
                // GetDataType.
                properties.DataType = (jproperties.DataType == null) ? typeof(string) : GetDataType(jproperties.DataType);
            }

            // StatusCode has no default here, so the record must carry one or reading .Value
            // throws.
            properties.StatusCode = jproperties.StatusCode.Value;
            // Missing timestamps fall back to the current local time.
            properties.SourceTimestamp = !jproperties.SourceTimestamp.HasValue ? System.DateTime.Now : jproperties.SourceTimestamp.Value;
            properties.ServerTimestamp = !jproperties.ServerTimestamp.HasValue ? System.DateTime.Now : jproperties.ServerTimestamp.Value;
            // Applied through the overwrite path, so a birth record replaces the value whatever
            // its timestamp.
            SetProperties(properties);
        }

        /// <summary>
        /// Sparkplug B Specific
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="is_rebirth_topic"></param>
        public void SetProperties(Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric metric, bool is_rebirth_topic)
        {
            var properties = new ItemProperties();
            // Both timestamps take the metric's own timestamp as converted by
            // SparkplugB.ParsePayloadTimestamp.
            properties.SourceTimestamp = properties.ServerTimestamp = SparkplugB.ParsePayloadTimestamp(metric.Timestamp);
            // Data messages whose timestamp is equal to or older than the stored one are dropped
            // early; rebirth messages skip this check.
            if (!is_rebirth_topic && (DateTime.Compare(Properties.SourceTimestamp, properties.SourceTimestamp) >= 0))
            {
                return; //no point setting it again as this must be a data message with a timestamp but it is outdated
            }

            // The data type is written straight to the stored Properties before the value is read,
            // so it changes even if reading the value fails.
            Properties.DataType = properties.DataType = SparkplugB.GetMetricDataType(metric.Datatype);
            try
            {
                properties.Value = SparkplugB.GetMetricValue(metric);
                properties.StatusCode = SparkplugB.GetMetricQuality(metric);
            }
            catch (Exception)
            {
                // Any failure reading the metric value or quality leaves status 8, the same code
                // ReadXml sets when a conversion fails.
                properties.StatusCode = 8;
            }

            // A rebirth overwrites with no check; a data message goes through SetValue and its
            // newer-timestamp rule.
            if (is_rebirth_topic)
            {
                SetProperties(properties);
            }
            else
            {
                SetValue(properties);
            }
        }

        /// <summary>
        /// Every path below stores status 0xC0 and uses the given timestamp for both source and
        /// server time.
        /// </summary>
        public void SetProperties(JToken value, DateTime timestamp)
        {
            // Arrays are tried three ways in order: direct conversion to string[], then each
            // child's ToString text, then the whole array's JSON text as one string.
            if (value is JArray jArray)
            {
                try
                {
                    // Returning here skips the fallbacks once direct conversion works.
                    SetProperties(jArray.ToObject<string[]>(), 0xC0, timestamp);
                    return;
                }
                catch (Exception)
                {
                    //do nothing
                }

                //cast as a list of datatypes
                try
                {
                    var obj = new List<string>();
                    foreach (var item in jArray.Children())
                    {
                        obj.Add(item.ToString());
                    }

                    SetProperties(obj.ToArray(), 0xC0, timestamp);
                }
                catch (Exception)
                {
                    SetProperties(jArray.ToString(), 0xC0, timestamp);
                }
            }
            else
            {
                //cast to string
                SetProperties(value.ToString(), 0xC0, timestamp);
            }
        }

        public void SetProperties(object value, uint status_code, DateTime timestamp)
        {
            var properties = new ItemProperties();
            // Both timestamps get the one value, and SetValue applies it only if it is newer than
            // the stored source timestamp.
            properties.Value = value;
            properties.StatusCode = status_code;
            properties.SourceTimestamp = timestamp;
            properties.ServerTimestamp = timestamp;
            SetValue(properties);
        }

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// No schema is supplied; the XML format is defined by ReadXml and WriteXml alone.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");
            // Reading starts from a fresh ItemProperties, so earlier value, status and timestamps
            // are discarded.
            Properties = new ItemProperties();
            // Expects the full type name that WriteXml writes, such as "System.Int32"; an unknown
            // name yields null.
            Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
            // Writeable must be present and parse as a boolean; it is outside the try block, so a
            // bad value throws out of ReadXml.
            Properties.Writeable = Boolean.Parse(reader.GetAttribute("Writeable"));
            try
            {
                // An absent Value attribute leaves StatusCode untouched. A present one is
                // converted to DataType, giving status 0 on success, and 8 when the result is null
                // or the conversion throws, which includes a null DataType.
                if (!string.IsNullOrEmpty(reader.GetAttribute("Value")))
                {
                    Properties.Value = Convert.ChangeType(reader.GetAttribute("Value"), Properties.DataType);
                    if (Properties.Value != null)
                    {
                        Properties.StatusCode = 0;
                    }
                    else
                    {
                        Properties.StatusCode = 8;
                    }
                }
            }
            catch (Exception)
            {
                Properties.StatusCode = 8;
            }

            Properties.Description = reader.GetAttribute("Description");
            // UpdateRate is optional, but if present it must parse as an integer or int.Parse
            // throws.
            if (String.IsNullOrEmpty(reader.GetAttribute("UpdateRate")) == false)
                Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

            if (!string.IsNullOrEmpty(reader.GetAttribute("Timestamp")))
            {
                // An unparsable Timestamp is ignored rather than failing the read, and it sets
                // only SourceTimestamp.
                if (System.DateTime.TryParse(reader.GetAttribute("Timestamp"), out System.DateTime dt))
                {
                    Properties.SourceTimestamp = dt;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemID", ItemID);
            // DataType must be set before writing; its ToString gives the full name that ReadXml
            // passes back to Type.GetType.
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
            // -1 means no update rate and is left out. Only Name, ItemID, DataType, Writeable and
            // UpdateRate are written, not Value, Description or Timestamp.
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }

        #endregion
    }
    #endregion        
}
