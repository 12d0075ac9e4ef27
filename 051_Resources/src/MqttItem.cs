/*
 * Models an MQTT data point: an item's topic, its publish name and its current value with quality
 * and timestamps. Items come from a parent resource and an optional source EItem, or from a flat
 * item ID through ExmlMqttItem, or from XML through XmlTryParse. Incoming values in JSON, VQT,
 * container or plain form pass through the SetProperties overloads, which convert them to the
 * item's DataType and push them to the base item. MqttItemProperties carries the same value data
 * plus topic and birth/death state, and the static SetItemProperties helpers fill either class.
 * LastUpdate is refreshed only by the plain-value and data-type paths, and GetItemAge reads it.
 */
using CommonInterfaces;
using MQTT_Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// Item whose identity is a topic plus publish name; it writes and reads its own XML through
    /// IXmlSerializable, so the XmlSerializer used in XmlTryParse goes through ReadXml and
    /// WriteXml, not through public properties.
    /// </summary>
    [Serializable]
    [XmlRoot("Item")]
    public class MqttItem : EItem, IXmlSerializable
    {
        public bool IsFenvovoItem { get; set; } = false;
        public string PublishNamePrefix { get; set; }
        private string _topic;
        public string Topic
        {
            get
            {
                return _topic;
            }
            set
            {
                _topic = value;
            }
        }
        private string _publish_name;
        public string PublishName { get; set; }
        public byte[] Payload { get; set; }
        public byte QualityOfService { get; set; }
        /// <summary>
        /// Set at construction and by SetLastUpdate, SetProperties(object, uint, DateTime) and
        /// SetDataType; the other SetProperties branches leave it unchanged, so GetItemAge measures
        /// from the last of those calls.
        /// </summary>
        public DateTime LastUpdate { get; set; }
        public bool PublishedBirthCertificate { get; set; }
        /// <summary>
        /// Defaults to SparkplugB; ReadXml overwrites it only when a ServiceType attribute is
        /// present.
        /// </summary>
        public MQTT.ServiceType ServiceType { get; set; } = MQTT.ServiceType.SparkplugB;

        public string ParsingError { get; set; }

        public string OriginalItemID { get; set; }

        /// <summary>
        /// Runs the full constructor with no source EItem, then replaces PublishName and
        /// UserFriendlyName with the given name, so whatever that constructor assigned to them is
        /// discarded.
        /// </summary>
        public MqttItem(Resource parent, string browsepath, string name, ItemProperties properties, MQTT.ServiceType serviceType)
            : this(parent, browsepath, properties)
        {
            PublishName = name ;
            UserFriendlyName = PublishName;
            ServiceType = serviceType;
        }
        public MqttItem(Resource parent, string browsepath, ItemProperties properties)
            : this(parent, browsepath, properties, null)
        {
        }
        /// <summary>
        /// Fills the item in one of three ways: from a publisher parent plus a source EItem, from a
        /// source EItem alone, or from the properties' Description when there is no EItem.
        /// </summary>
        public MqttItem(Resource parent, string browsepath, ItemProperties properties, EItem eItem)
            : base(parent, properties)
        {

            BrowsePath = browsepath;
            // Alias is copied before the separator replacement below, so it keeps the
            // directory-style path while BrowsePath may get topic separators.
            Alias = browsepath;
            if (Server is MqttServerSubscriber || Server is MqttServerPublisher)
            {
                BrowsePath = BrowsePath.Replace(DirectoryPathSeparator, MQTT.TopicSeparator);
            }
            if (parent != null) DirectoryPath.AddRange(parent.DirectoryPath);
            // The directory entry uses UserFriendlyName as it stands here, which is before the
            // branches below assign it.
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));

            LastUpdate = DateTime.Now;
            // With a publisher parent the topic depends on the publisher's service type, not on
            // this item's ServiceType, which is still the SparkplugB default at this point.
            if (parent is MqttServerPublisher mqttServerPublisher && eItem != null)
            {
                switch (mqttServerPublisher.ServiceType)
                {
                    case MQTT.ServiceType.AzureIoTHub:
                    case MQTT.ServiceType.AzureIoTGateway:
                        Topic = mqttServerPublisher.DestinationTopicIotHub();
                        break;
                    case MQTT.ServiceType.AmazonWebServices:
                        Topic = mqttServerPublisher.AmazonDestinationTopic(eItem);
                        break;
                    case MQTT.ServiceType.MQTTJson:
                        Topic = mqttServerPublisher.JsonDestinationTopic(eItem);
                        break;
                    case MQTT.ServiceType.SparkplugB:
                    default:
                        // Unlike the other cases, this call is given the item itself rather than
                        // returning a topic to assign.
                        mqttServerPublisher.SetSparkplugBTopicAndPublishName(this, eItem);
                        break;
                }
                // OriginalItemID keeps the identifier of the source item, and WriteXml stores it
                // so the link survives reloading.
                OriginalItemID = eItem.GetItemIdentifier();
                UserFriendlyName = eItem.UserFriendlyName;
            }
            else
            {
                if (eItem != null)
                {
                    PublishName = eItem.GetOriginalName;
                    UserFriendlyName = PublishName;
                    // Both branches give SparkplugB.Namespace, "/", then the source parent's
                    // browse path written with "/"; the replace is skipped when the separator is
                    // already "/". The source item must have a non-null Parent.
                    if (DirectoryPathSeparator != "/")
                    {
                        Topic = SparkplugB.Namespace + "/" + eItem.Parent.BrowsePath.Replace(DirectoryPathSeparator, "/");
                    }
                    else
                    {
                        Topic = SparkplugB.Namespace + "/" + eItem.Parent.BrowsePath;
                    }
                }
                else
                {
                    UserFriendlyName = properties.Description;
                }
            }
        }
        /// <summary>
        /// Parameterless constructor with no parent or properties; XmlSerializer needs one before
        /// it calls ReadXml.
        /// </summary>
        public MqttItem():base(null, null)
        {
        }
        public override void Delete()
        {

        }
        /// <summary>
        /// Extends the base record: a known source location gets the original name appended after a
        /// topic separator, and the browse path becomes the alias.
        /// </summary>
        public override Resources.InterProcess.Excelxml.CsvFile GetRecord(List<InterProcess.Excelxml.ExcelColumns.Column> standardcolumns = null)
        {
            var res = base.GetRecord(standardcolumns);
            if (res.SourceItemLocation != null)
            {
                res.SourceItemID = res.SourceItemLocation + MQTT.TopicSeparator + GetOriginalName;
                res.SourceItemAlias = BrowsePath;
            }
            // A non-null SourceAppID is blanked to the empty string, while a null one stays null.
            if(res.SourceAppID != null) res.SourceAppID = "";
            return res;
        }

        public int GetItemAge()
        {
            // The age is the total number of whole minutes elapsed since LastUpdate.
            return (int)(DateTime.Now - LastUpdate).TotalMinutes;
        }
        public void SetLastUpdate()
        {
            LastUpdate = DateTime.Now;
        }
        /// <summary>
        /// Compares an incoming topic with this item's Topic through SparkplugB.MatchTopic; the
        /// incoming topic is the first argument.
        /// </summary>
        public bool MatchTopic(string topic)
        {
            return SparkplugB.MatchTopic(topic, Topic);
        }
        public bool MatchDeviceLevel(string topic)
        {
            return SparkplugB.MatchDeviceLevel(topic, Topic);
        }
        /// <summary>
        /// Splits on the topic separator and rejoins every segment with "-&gt;", so segments a, b
        /// and c become "a-&gt;b-&gt;c"; an ID with no separator comes back unchanged.
        /// </summary>
        public static string ItemIDToLocation(string id)
        {
            var strings = id.Split(new string[] { MQTT.TopicSeparator }, StringSplitOptions.None);
            return string.Join("->", strings.Take(strings.Count()).ToArray());
        }
        /// <summary>
        /// Builds an item from a flat ID: one segment gives a scalar item with no topic, an
        /// MqttJson namespace in the first segment gives a JSON item, and anything else is treated
        /// as SparkplugB. Any exception is written to the console and gives null.
        /// </summary>
        public static MqttItem ExmlMqttItem(Resource parent, string itemID, string item_name, Type datatype, string browsePathOveride = null)
        {
            try
            {
                // A case-insensitive suffix test: the name is appended after a separator only when
                // the ID does not already end with it. An ID such as "abc" with name "bc" is left
                // unchanged because no separator is required.
                if (!(itemID.ToLower().EndsWith(item_name.ToLower())))
                {
                    itemID += MQTT.TopicSeparator + item_name;
                }

                string publish_name = item_name;
                string topic = itemID;
                MQTT.ServiceType type = MQTT.ServiceType.SparkplugB;
                var path_names = itemID.Split(new string[] { MQTT.TopicSeparator }, StringSplitOptions.None);
                datatype = datatype ?? typeof(string);
                // A single-segment ID skips topic building, so the item keeps whatever Topic the
                // constructor set, and its alias is the name.
                if (path_names.Count() == 1)
                {
                    var scalarItem = new MqttItem(parent, itemID, item_name, new ItemProperties()
                    {
                        DataType = datatype,
                        StatusCode = (uint)Opc.Ua.StatusCodes.Bad,
                        UseStatusCode = true
                    }, type)
                    { Alias = item_name };
                    return scalarItem;
                }
                else if (path_names[0].ToLower().Contains(MqttJson.Namespace.ToLower()))
                {
                    // Build the topic for subscribing (removing the last path element)
                    List<string> topic_names = path_names.ToList();
                    // For JSON the last segment is the value's name in the payload, so the topic
                    // is the ID without it and PublishName is null. For example, segments ns,
                    // site, value give topic ns, site.
                    topic_names.RemoveAt(topic_names.Count() - 1);
                    path_names = topic_names.ToArray();
                    topic = String.Join(MQTT.TopicSeparator, path_names);
                    type = MQTT.ServiceType.MQTTJson;
                    publish_name = null;
                }
                else
                {
                    // Build the topic for subscribing (adding a wildcard for the device level)
                    List<string> topic_names = path_names.ToList();
                    // Inserts a "+" wildcard as the third segment, so the topic stays unaffected
                    // by that level. Segments ns, g, n, d, m1, m2 become ns, g, +, n, d, m1, m2;
                    // the topic is ns, g, +, n, d and the publish name is m1 and m2 joined by the
                    // separator.
                    topic_names.Insert(2, "+");
                    path_names = topic_names.ToArray();
                    topic = String.Join(MQTT.TopicSeparator, path_names.ToList().Take(5).ToArray());
                    //Anything below the 5th element of the topic is part of the publish_name              
                    if (path_names.Count() > 5)
                    {
                        // Only IDs that give more than five segments after the insert override
                        // publish_name; otherwise it keeps item_name.
                        publish_name = String.Join(MQTT.TopicSeparator, path_names.ToList().GetRange(5, path_names.Count() - 5).ToArray());
                    }
                }

                // An override replaces both Alias and BrowsePath after the constructor has set
                // BrowsePath from the item ID; without one, the alias is the item name.
                if (!string.IsNullOrWhiteSpace(browsePathOveride))
                {
                    MqttItem bs = new MqttItem(parent, itemID, item_name, new ItemProperties()
                    {
                        DataType = datatype,
                        StatusCode = (uint)Opc.Ua.StatusCodes.Bad,
                        UseStatusCode = true
                    }, type)
                    {
                        Topic = topic,
                        PublishName = publish_name,
                        Alias = browsePathOveride,
                        BrowsePath = browsePathOveride
                    };
                    return bs;
                }

                MqttItem item = new MqttItem(parent, itemID, item_name, new ItemProperties()
                {
                    DataType = datatype,
                    StatusCode = (uint)Opc.Ua.StatusCodes.Bad,
                    UseStatusCode = true
                }, type)
                {
                    Topic = topic,
                    PublishName = publish_name,
                    Alias = item_name,
                };
                return item;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the segment after the last topic separator, or the whole ID when there is none;
        /// a null ID throws.
        /// </summary>
        public static string GetMqttItemName(string itemID)
        {
            return itemID.Split(new string[] { MQTT.TopicSeparator }, StringSplitOptions.None).LastOrDefault();
        }
        /// <summary>
        /// Builds string properties with quality 192 and one timestamp used as both source and
        /// server time; the name becomes Description.
        /// </summary>
        public static ItemProperties StringItemProperties(string value, string name, DateTime timestamp)
        {
            var properties = new ItemProperties();
            properties.Value = value;
            properties.SourceTimestamp = timestamp;
            properties.ServerTimestamp = timestamp;
            properties.SetQuality(192u);
            properties.DataType = typeof(string);
            properties.Description = name;

            return properties;
        }
        /// <summary>
        /// A JProperty is sent to its own overload here because the JToken overload forwards a
        /// JProperty without its datatype, which would drop string[] and fall back to string.
        /// </summary>
        public static ItemProperties DynamicArrayItemProperties(JToken value, DateTime timestamp)
        {
            if (value is JProperty property)
                return DynamicItemProperties(property, timestamp, typeof(string[]));

            // For a non-property token the value is stored as the token's text while DataType is
            // reported as string[].
            return DynamicItemProperties(value, timestamp, typeof(string[]));
        }
        public static ItemProperties DynamicArrayItemProperties(object value, DateTime timestamp, string name)
        {
            return DynamicItemProperties(value, timestamp, name, typeof(string[]));
        }
        /// <summary>
        /// Shared builder for the dynamic overloads: quality 192, both timestamps equal, DataType
        /// string unless one is given, and the name goes into Description.
        /// </summary>
        public static ItemProperties DynamicItemProperties(object value, DateTime timestamp, string name, Type datatype = null)
        {
            var properties = new ItemProperties();
            properties.Value = value;
            properties.SourceTimestamp = timestamp;
            properties.ServerTimestamp = timestamp;
            properties.SetQuality(192u);
            properties.DataType = datatype == null ? typeof(string) : datatype;
            properties.Description = name;

            return properties;
        }
        /// <summary>
        /// A JArray value is first tried as a string array; if that conversion throws, the
        /// property's JSON text is used instead. The property name always becomes Description.
        /// </summary>
        public static ItemProperties DynamicItemProperties(JProperty property, DateTime timestamp, Type datatype = null)
        {
            if (property.Value is JArray array)
            {
                try
                {
                    var value = array.ToObject<string[]>();
                    return DynamicItemProperties(value, timestamp, property.Name, datatype);
                }
                catch (Exception) { }
            }

            return DynamicItemProperties(property.Value.ToString(), timestamp, property.Name, datatype);
        }
        /// <summary>
        /// Sets no Description, unlike the other builders, and keeps the token's JSON text as the
        /// value.
        /// </summary>
        public static ItemProperties DynamicItemProperties(JToken value, DateTime timestamp, Type datatype = null)
        {
            if (value is JProperty property)
                return DynamicItemProperties(property, timestamp);

            var properties = new ItemProperties();
            properties.Value = value.ToString();
            properties.SourceTimestamp = timestamp;
            properties.ServerTimestamp = timestamp;
            properties.SetQuality(192u);
            properties.DataType = datatype == null ? typeof(string) : datatype;

            return properties;
        }
        /// <summary>
        /// Uses the element's text content and its full name; for an element in a namespace,
        /// XName.ToString puts the namespace in braces before the local name.
        /// </summary>
        public static ItemProperties DynamicItemProperties(XElement element, DateTime timestamp)
        {
            return DynamicItemProperties(element.Value, timestamp, element.Name.ToString());
        }

        /// <summary>
        /// Fills properties from a VQT record, into the passed-in object when given, so conversion
        /// uses that object's DataType.
        /// </summary>
        public static ItemProperties SetItemProperties(JItemVQT vqt, ItemProperties properties = null)
        {
            properties = properties != null ? properties : new ItemProperties();
            // For status code 0x80000037 only the quality is set to 192 and the method returns;
            // value, status flag and timestamps are left untouched.
            if (vqt.StatusCode == 0x80000037u)
            {
                properties.SetQuality(192u);
                return properties;
            }
            try
            {
                // The value goes through its text form for conversion; if conversion fails, or the
                // value is null and ToString throws, the raw value is stored as is.
                properties.Value = Interfaces.ConvertValueToType(properties.DataType, vqt.Value.ToString());
            }
            catch (Exception)
            {
                properties.Value = vqt.Value;
            }
            // A VQT without a UseStatusCode flag keeps the flag already on the target properties.
            if (vqt.UseStatusCode != null)
            {
                properties.UseStatusCode = vqt.UseStatusCode.Value;
            }

            if (properties.UseStatusCode)
            {
                properties.StatusCode = new Opc.Ua.StatusCode(vqt.StatusCode.Value);
            }
            else
            {
                properties.SetQuality((uint)vqt.StatusCode);
            }

            // A missing timestamp falls back to DateTime.Now, as in SetProperties(object).
            properties.SourceTimestamp = vqt.SourceTimestamp == null ? DateTime.Now : vqt.SourceTimestamp.Value;
            properties.ServerTimestamp = vqt.ServerTimestamp == null ? DateTime.Now : vqt.ServerTimestamp.Value;
            return properties;
        }
        /// <summary>
        /// Fills properties from a JSON description, defaulting UpdateRate to 1000, Description to
        /// the ID and Writeable to true. UseStatusCode and StatusCode are read with .Value, so a
        /// record missing either of them throws.
        /// </summary>
        public static ItemProperties SetItemProperties(JItemProperties jproperties, ItemProperties properties = null)
        {
            properties = properties != null ? properties : new ItemProperties();

            properties.UpdateRate = jproperties.UpdateRate == null ? 1000 : jproperties.UpdateRate.Value;
            properties.Description = jproperties.Description == null ? jproperties.ID : jproperties.Description;
            properties.Value = jproperties.Value;
            properties.UseStatusCode = jproperties.UseStatusCode.Value;
            properties.Writeable = jproperties.Writeable == null ? true : jproperties.Writeable.Value;

            // A DataType already on the target wins; only null or a type named "UnknownType" is
            // replaced from the JSON, and a missing JSON type gives string.
            if (properties.DataType == null || properties.DataType.Name == "UnknownType")
            {
                properties.DataType = jproperties.DataType == null ? typeof(string) : GetDataType(jproperties.DataType);
            }

            // String items keep the raw JSON value; other types are converted from its text, and a
            // failed conversion leaves the raw value.
            if (properties.DataType != typeof(string))
                try
                {
                    properties.Value = Interfaces.ConvertValueToType(properties.DataType, jproperties.Value.ToString());
                }
                catch (Exception) { }

            if (properties.UseStatusCode)
            {
                properties.StatusCode = new Opc.Ua.StatusCode(jproperties.StatusCode.Value);
            }
            else
            {
                properties.SetQuality(jproperties.StatusCode.Value);
            }

            properties.SourceTimestamp = jproperties.SourceTimestamp == null ? DateTime.Now : jproperties.SourceTimestamp.Value;
            properties.ServerTimestamp = jproperties.ServerTimestamp == null ? DateTime.Now : jproperties.ServerTimestamp.Value;
            return properties;
        }
        /// <summary>
        /// Adds the "System." prefix when absent, so "Int32" and "System.Int32" both resolve to
        /// System.Int32; Type.GetType returns null for a name it cannot resolve.
        /// </summary>
        private static Type GetDataType(string datatype)
        {
            return Type.GetType(datatype.StartsWith("System.") ? datatype : $"System.{datatype}");
        }

        /// <summary>
        /// Passes the numeric code of the status code on as the quality.
        /// </summary>
        public void SetValue(object value, Opc.Ua.StatusCode statuscode, DateTime timestamp)
        {
            SetProperties(value, statuscode.Code, timestamp);
        }
        /// <summary>
        /// Dispatches on the runtime type of the incoming value; MqttItemProperties must be tested
        /// before ItemProperties because it derives from it and would otherwise take the plain base
        /// path.
        /// </summary>
        internal void SetProperties(object value)
        {
            if (value is MqttItemProperties properties)
            {
                // The incoming object replaces Properties outright rather than being copied,
                // records the update for MaxAge, is marked validated and, when a watchdog is
                // active, checks it.
                this.Properties = properties;
                if (MaxAge.Set) MaxAge.NewUpdateReceived(DateTime.Now);
                this.Properties.Validated = true;
                if (Watchdog != null)
                {
                    if (Watchdog.Active) Watchdog.Check(true);
                }
            }
            else if (value is ItemProperties itemProperties)
            {
                base.SetProperties(itemProperties);
            }
            else if (value is JItemProperties jitemProperties)
            {
                var param = SetItemProperties(jitemProperties);
                base.SetProperties(param);
            }
            else if (value is JItemVQT vqt)
            {
                // Unlike SetItemProperties(JItemVQT), this branch stores the VQT value without
                // type conversion and always starts from fresh properties.
                ItemProperties param = new ItemProperties() { Value = vqt.Value };
                if (vqt.UseStatusCode != null)
                {
                    param.UseStatusCode = vqt.UseStatusCode.Value;
                }

                if (param.UseStatusCode)
                {
                    param.StatusCode = new Opc.Ua.StatusCode(vqt.StatusCode.Value);
                }
                else
                {
                    param.SetQuality(vqt.StatusCode.Value);
                }

                param.SourceTimestamp = vqt.SourceTimestamp == null ? DateTime.Now : vqt.SourceTimestamp.Value;
                param.ServerTimestamp = vqt.ServerTimestamp == null ? DateTime.Now : vqt.ServerTimestamp.Value;
                base.SetProperties(param);
            }
            else
            {
                // Any other value is treated as a raw value with quality 192 and the current time;
                // 192u is turned into an Opc.Ua.StatusCode and SetValue passes its code on.
                SetValue(value, 192u, DateTime.Now);
            }
        }
        internal void SetProperties(ItemContainer container)
        {
            // Unpacks a container into its value, quality and source timestamp.
            SetProperties(container.Value, container.GetQuality(), container.SourceTimeStamp);
        }
        /// <summary>
        /// Updates the current Properties object in place: a known DataType converts the value to
        /// that type, while an unknown one takes the value's runtime type. The first non-null value
        /// therefore fixes the type used for conversion on later calls. ServerTimestamp is not
        /// changed here.
        /// </summary>
        internal void SetProperties(object value, uint quality, DateTime timestamp)
        {
            ItemProperties properties = Properties;
            if (properties.DataType != null && properties.DataType != System.Type.Missing)
            {
                properties.Value = Interfaces.ConvertValueToType(properties.DataType, value);
            }
            else
            {
                properties.Value = value;
                if (value != null) properties.DataType = value.GetType();
            }
            properties.SetQuality(quality);
            properties.SourceTimestamp = timestamp;
            LastUpdate = DateTime.Now;
            base.SetProperties(properties);
        }
        internal void SetDataType(MqttItemProperties properties)
        {
            SetDataType(properties.DataType);
        }
        /// <summary>
        /// Changes only the type on the current properties, then refreshes LastUpdate and pushes
        /// the properties back through the base.
        /// </summary>
        internal void SetDataType(Type datatype)
        {
            ItemProperties properties = Properties;
            properties.DataType = datatype;
            LastUpdate = DateTime.Now;
            base.SetProperties(properties);
        }
        public override ItemProperties Read() { return Properties; }
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Rebuilds the item from attributes only: Name becomes UserFriendlyName, ID becomes
        /// BrowsePath, and DataType must be present, since Type.GetType throws on a null name.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            var type = reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");
            Properties = new ItemProperties();
            Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UseStatusCode"))) Properties.UseStatusCode = bool.Parse(reader.GetAttribute("UseStatusCode"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate"))) Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
            PublishName = reader.GetAttribute("PublishName");
            // Topic, ServiceType and OriginalItemID are assigned only when their attribute is
            // non-empty, so otherwise the current values stay.
            if (!string.IsNullOrEmpty(reader.GetAttribute("Topic")))
            {
                Topic = reader.GetAttribute("Topic");
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("ServiceType")))
            {
                ServiceType = (MQTT.ServiceType)Enum.Parse(typeof(MQTT.ServiceType), reader.GetAttribute("ServiceType"));
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("OriginalItemID")))
            {
                OriginalItemID = reader.GetAttribute("OriginalItemID");
            }
        }

        /// <summary>
        /// Writes the attributes ReadXml expects; Properties.DataType must be set, and its full
        /// name such as "System.Int32" is what ReadXml resolves again.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("ServiceType", ServiceType.ToString());
            writer.WriteAttributeString("Topic", Topic);
            writer.WriteAttributeString("PublishName", PublishName);
            writer.WriteAttributeString("OriginalItemID", OriginalItemID);
            // The original name is preferred for Name, so after a round trip UserFriendlyName
            // holds the original name when there is one.
            if (string.IsNullOrEmpty(GetOriginalName))
            {
                writer.WriteAttributeString("Name", UserFriendlyName);
            }
            else
            {
                writer.WriteAttributeString("Name", GetOriginalName);
            }
            writer.WriteAttributeString("ID", BrowsePath);
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            writer.WriteAttributeString("UseStatusCode", Properties.UseStatusCode.ToString());
            // An UpdateRate of -1 is left out, so reading it back keeps the default of new
            // properties.
            if (Properties.UpdateRate != -1) writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());

        }
        /// <summary>
        /// Deserializes one item from an XML string; DTDs are ignored and no resolver is set. Any
        /// exception gives false with item left null.
        /// </summary>
        public static bool XmlTryParse(string xml, out MqttItem item)
        {
            item = null;
            try
            {
                var serializer = new XmlSerializer(typeof(MqttItem));
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = new System.IO.StringReader(xml))
                using (var xmlReader = XmlReader.Create(reader, settings))
                {
                    item = (MqttItem)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception)
            {
                // A parse error makes this method return false.
                return false;
            }
            return item != null;
        }
    }

    /// <summary>
    /// Value container for MQTT traffic that adds parse and publish results and historical or
    /// transient flags to the base container.
    /// </summary>
    [Serializable]
    public class MqttItemContainer : ItemContainer
    {
        public bool ParsingSuccess { get; set; } = true;
        public bool PublishSuccess { get; set; } = true;
        public bool IsHistorical { get; set; } = false;
        public bool IsTransient { get; set; } = false;
        public MqttItemContainer(EItem item, object value, uint quality, DateTime source_timestamp, bool historical = false, bool transient = false) : base(item, value, quality, source_timestamp)
        {
            IsHistorical = historical;
            IsTransient = transient;
        }
    }

    /// <summary>
    /// Item properties extended with the topic and SparkplugB-style birth, death and payload
    /// timestamps and the rebirth and pending-update state.
    /// </summary>
    [Serializable]
    public class MqttItemProperties : ItemProperties
    {
        public string Topic { get; set; }
        public bool IsHistorical { get; set; } = false;
        public bool IsTransient { get; set; } = false;
        public bool PendingRebirth { get; set; } = false;
        public ulong BirthCertificateTimestamp { get; set; } = 0;
        public ulong DeathCertificateTimestamp { get; set; } = 0;
        public ulong PayloadTimestamp { get; set; } = 0;
        public bool UpdatePending { get; set; } = false;
        public MqttItemProperties() { }
        /// <summary>
        /// Copies through the base constructor and then through SetProperties(ItemProperties), so
        /// the fields that method sets come from the source either way.
        /// </summary>
        public MqttItemProperties(ItemProperties properties, string topic) : base(properties)
        {
            SetProperties(properties);
            Topic = topic;
        }
        /// <summary>
        /// A null is ignored when quality is already 0x80000037 and for value types; the string
        /// "null" in any case clears the value; anything else is converted with Convert.ChangeType,
        /// which throws when the value cannot become DataType.
        /// </summary>
        public void SetValue(object value)
        {
            if (value == null)
            {
                if (GetQuality() == 0x80000037u) // Already has null value
                {
                    return;
                }
                else if (!(DataType.IsValueType)) // Disregard value-type values
                {
                    Value = null;
                }
            }
            else if (value is string s && s.ToLower().Equals("null")) // Convert string to null
            {
                Value = null;
            }
            else
            {
                Value = Convert.ChangeType(value, DataType);
            }
        }
        public void SetProperties(JToken value, DateTime timestamp)
        {
            // The subscription's poll passes on only properties with an update pending.
            UpdatePending = true;
            if (value is JArray array)
            {
                try
                {
                    // The first attempt fails when an element cannot become a string, such as a
                    // nested object, which moves on to the per-child attempt; for example, [1,2]
                    // becomes "1" and "2" here.
                    Value = array.ToObject<string[]>();
                    SetQuality(192u);
                    SourceTimestamp = timestamp;
                    ServerTimestamp = timestamp;
                    return;
                }
                catch (Exception) { }

                try
                {
                    var vals = new List<string>();
                    // Keeps each element's JSON text; the final fallback stores the whole array's
                    // text as one string.
                    foreach (var child in array.Children())
                    {
                        vals.Add(child.ToString());
                    }
                    Value = vals.ToArray();
                    SetQuality(192u);
                    SourceTimestamp = timestamp;
                    ServerTimestamp = timestamp;
                    return;
                }
                catch (Exception) { }

                Value = array.ToString();
                SetQuality(192u);
                SourceTimestamp = timestamp;
                ServerTimestamp = timestamp;
            }
            else
            {
                Value = value.ToString();
                SetQuality(192u);
                SourceTimestamp = timestamp;
                ServerTimestamp = timestamp;
            }
        }
        /// <summary>
        /// Copies only value, description, type, update rate, quality, source time and original
        /// properties; ServerTimestamp, Writeable and the status-code flag keep their current
        /// values.
        /// </summary>
        public void SetProperties(ItemProperties properties)
        {
            Value = properties.Value;
            Description = properties.Description;
            DataType = properties.DataType;
            UpdateRate = properties.UpdateRate;
            SetQuality(properties.GetQuality());
            SourceTimestamp = properties.SourceTimestamp;
            OriginalItemProperties = properties.OriginalItemProperties;
        }
        /// <summary>
        /// Fills this object itself, so a DataType already set here is kept and used for
        /// conversion.
        /// </summary>
        public void SetProperties(JItemProperties properties)
        {
            MqttItem.SetItemProperties(properties, this);
        }
        /// <summary>
        /// Fills this object itself, so the VQT value is converted to this object's DataType.
        /// </summary>
        public void SetProperties(JItemVQT vqt)
        {
            MqttItem.SetItemProperties(vqt, this);
        }
    }
}
