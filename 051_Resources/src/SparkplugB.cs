using System;
using System.Linq;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Proto = Org.Eclipse.Tahu.Protobuf;
using Opc.Ua;
using MQTT_Library;
using System.Reflection;

namespace Resources
{
    /// <summary>
    /// Every member is static, so the class works as a utility holder; inheriting MQTT_Library.MQTT
    /// gives short access to MQTT.GetBytes and MQTT.TopicSeparator, and the static sequence
    /// counters below are shared by every caller in the process.
    /// </summary>
    public class SparkplugB : MQTT_Library.MQTT
    {
        #region Sparkplug Structures

        //https://s3.amazonaws.com/cirrus-link-com/Sparkplug+Topic+Namespace+and+State+ManagementV2.2-Title.pdf
        public struct NodeControls
        {
            /// <summary>
            /// Node control metric names; they are compared with string.Equals, so case and spacing
            /// must match exactly, including the lowercase "rate" in the scan rate name.
            /// </summary>
            public const string Rebirth = "Node Control/Rebirth";
            public const string Reboot = "Node Control/Reboot";
            public const string NextServer = "Node Control/Next Server";
            public const string ScanRate = "Node Control/Scan rate";

            /// <summary>
            /// Returns true only for an exact ordinal match with one of the four node control
            /// names; a null metric throws NullReferenceException because Equals is called on it.
            /// </summary>
            public static bool IsNodeControl(string metric)
            {
                if (metric.Equals(SparkplugB.NodeControls.Rebirth) ||
                    metric.Equals(SparkplugB.NodeControls.Reboot) ||
                    metric.Equals(SparkplugB.NodeControls.NextServer) ||
                    metric.Equals(SparkplugB.NodeControls.ScanRate))
                    return true;

                return false;
            }
        }

        public struct NodeProperties
        {
            /// <summary>
            /// The hardware make and model strings are identical to those in DeviceProperties, so
            /// one metric name counts as both a node property and a device property.
            /// </summary>
            public const string HardwareMake = "Properties/Hardware Make";
            public const string HardwareModel = "Properties/Hardware Model";
            public const string OS = "Properties/OS";
            public const string OSVersion = "Properties/OS Version";

            /// <summary>
            /// Same exact-match test as IsNodeControl, over the four node property names; null
            /// input throws.
            /// </summary>
            public static bool IsNodeProperties(string metric)
            {
                if (metric.Equals(SparkplugB.NodeProperties.HardwareMake) ||
                    metric.Equals(SparkplugB.NodeProperties.HardwareModel) ||
                    metric.Equals(SparkplugB.NodeProperties.OS) ||
                    metric.Equals(SparkplugB.NodeProperties.OSVersion))
                    return true;

                return false;
            }
        }

        public struct DeviceControls
        {
            /// <summary>
            /// Device controls have no Next Server entry, unlike NodeControls, so that name is
            /// reserved only at node level.
            /// </summary>
            public const string Rebirth = "Device Control/Rebirth";
            public const string Reboot = "Device Control/Reboot";
            public const string ScanRate = "Device Control/Scan rate";

            /// <summary>
            /// Exact match against the three device control names; null input throws.
            /// </summary>
            public static bool IsDeviceControl(string metric)
            {
                if (metric.Equals(SparkplugB.DeviceControls.Rebirth) ||
                    metric.Equals(SparkplugB.DeviceControls.Reboot) ||
                    metric.Equals(SparkplugB.DeviceControls.ScanRate))
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Shares two names with NodeProperties and adds FW, which node properties lack.
        /// </summary>
        public struct DeviceProperties
        {
            public const string HardwareMake = "Properties/Hardware Make";
            public const string HardwareModel = "Properties/Hardware Model";
            public const string FW = "Properties/FW";

            /// <summary>
            /// Exact match against the three device property names; null input throws.
            /// </summary>
            public static bool IsDeviceProperties(string metric)
            {
                if (metric.Equals(SparkplugB.DeviceProperties.HardwareMake) ||
                    metric.Equals(SparkplugB.DeviceProperties.HardwareModel) ||
                   metric.Equals(SparkplugB.DeviceProperties.FW))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// These strings serve as XML attribute names on the Payload and Metric elements built
        /// below, and as keys in a protobuf metric's PropertySet (Quality, StatusCode, ItemID,
        /// UserFriendlyName), where keys and values sit in two parallel lists matched by index.
        /// </summary>
        public struct AttributeTypes
        {
            /// <summary>
            /// Property key under which SetMetricItemID stores, and GetMetricItemID reads, an item
            /// identifier string.
            /// </summary>
            public const string ItemID = "ItemID";

            public const string Alias = "Alias";
            public const string UserFriendlyName = "UserFriendlyName";


            public const string Value = "Value";
            public const string DataType = "DataType";
            public const string Quality = "Quality";
            public const string Timestamp = "Timestamp";
            public const string Description = "Description";
            public const string Computer = "Computer";
            public const string Server = "Server";
            public const string Sequence = "Sequence";
            public const string Historical = "Historical";
            public const string Transient = "Transient";
            public const string StatusCode = "StatusCode";
        }

        //https://s3.amazonaws.com/cirrus-link-com/Sparkplug_Specification_Version_2.2_-_Final.pdf

        //BEST DESCRIPTION OF DATA TYPES
        //https://www.hivemq.com/blog/mqtt-sparkplug-aware-scada-part-2
        public struct DataTypes
        {
            // Int
            public const uint Int8 = 1;
            // Int
            public const uint Int16 = 2;
            // Int
            public const uint Int32 = 3;
            // Long
            public const uint Int64 = 4;
            // Int
            public const uint UInt8 = 5;
            // Int
            public const uint UInt16 = 6;
            // Int
            public const uint UInt32 = 7;
            // Long
            public const uint UInt64 = 8;
            // Float
            public const uint Float = 9;
            // Double
            public const uint Double = 10;
            // Boolean
            public const uint Boolean = 11;
            // String
            public const uint String = 12;
            // DateTime as a Long
            public const uint DateTime = 13;
            // Text String
            public const uint Text = 14;
            // UUID as string
            public const uint UUID = 15;
            // DataSet
            public const uint DataSet = 16;
            // Bytes (raw bytes, file read) as ByteArray
            public const uint Bytes = 17;
            // File - byte array with file name in value index 0
            public const uint File = 18;
            // Template
            public const uint Template = 19;
            // PropertySet
            public const uint PropertySet = 20;
            // PropertySetList
            public const uint PropertySetList = 21;
        }
        /// <summary>
        /// The third topic level holds one of these values; GetMessageType, ReplaceMessageType and
        /// the matching helpers read and write that level. STATE is also the first level of the
        /// topic that WriteStateTopic builds.
        /// </summary>
        public struct MessageTypes
        {
            public const string NBIRTH = "NBIRTH";
            public const string NDEATH = "NDEATH";
            public const string DBIRTH = "DBIRTH";
            public const string DDEATH = "DDEATH";
            public const string NDATA = "NDATA";
            public const string DDATA = "DDATA";
            public const string NCMD = "NCMD";
            public const string DCMD = "DCMD";
            public const string STATE = "STATE";
        }

        #endregion

        #region Public Declarations

        /// <summary>
        /// Message sequence shared by every payload builder in the process; it is read and advanced
        /// only through the Sequence property, so it wraps at 255.
        /// </summary>
        static ulong sequence = 1;
        /// <summary>
        /// Birth/death sequence shared process-wide; the bdSeq metrics carry it, and it is advanced
        /// through BdSequence by the snapshot and protobuf death builders.
        /// </summary>
        static ulong bdseq = 1;

        /// <summary>
        /// Metric name that carries the BdSequence value in death and snapshot payloads.
        /// </summary>
        public const string BdSequenceName = "bdSeq";
        public const string _Properties = "_Properties";

        /// <summary>
        /// Callers use Sequence++, which reads the current value into the payload and then stores
        /// value + 1 through the setter, so the setter controls the wrap.
        /// </summary>
        public static ulong Sequence
        {
            get
            {
                return sequence;
            }

            set
            {
                // Any value above 255 becomes 0. With Sequence at 255, Sequence++ gives 255 to the
                // payload and then stores 256, which becomes 0, so the counter cycles 0..255.
                ulong temp = value > byte.MaxValue ? 0 : value;

                //negative overflow
                temp = temp < byte.MinValue ? byte.MaxValue : temp;

                sequence = temp;
            }
        }

        /// <summary>
        /// Same 0..255 wrap as Sequence: BdSequence++ at 255 stores 0.
        /// </summary>
        public static ulong BdSequence
        {
            get
            {
                return bdseq;
            }

            set
            {
                ulong temp = value > byte.MaxValue ? 0 : value;

                //negative overflow
                temp = temp < byte.MinValue ? byte.MaxValue : temp;

                bdseq = temp;
            }
        }

        /// <summary>
        /// Prefix that almost every topic helper checks with StartsWith before it rewrites a topic;
        /// it is a mutable static field, so changing it changes how all later topics are built and
        /// recognized.
        /// </summary>
        public static string Namespace = "spBv1.0";
        /// <summary>
        /// Evaluated once during type initialization, after Namespace because static initializers
        /// run in textual order; a later change to Namespace does not update it. The value is
        /// Namespace, MQTT.TopicSeparator and "#", a subscription to everything under the
        /// namespace.
        /// </summary>
        public static string RootWildCard { get; } = $"{Namespace}{MQTT.TopicSeparator}#";

        #endregion

        /// <summary>
        /// True when the name belongs to any of the four reserved sets; a property name such as the
        /// hardware make matches two of them.
        /// </summary>
        public static bool IsReservedSparkplugBName(string metric)
        {
            if (SparkplugB.NodeControls.IsNodeControl(metric) ||
                SparkplugB.NodeProperties.IsNodeProperties(metric) ||
                SparkplugB.DeviceControls.IsDeviceControl(metric) ||
                SparkplugB.DeviceProperties.IsDeviceProperties(metric))
                return true;

            return false;
        }

        /// <summary>
        /// A null string matches no case and falls to default, so null returns false rather than
        /// throwing.
        /// </summary>
        public static bool IsMessageType(string message)
        {
            switch (message)
            {
                case SparkplugB.MessageTypes.NBIRTH:
                case SparkplugB.MessageTypes.NDEATH:
                case SparkplugB.MessageTypes.DBIRTH:
                case SparkplugB.MessageTypes.DDEATH:
                case SparkplugB.MessageTypes.NDATA:
                case SparkplugB.MessageTypes.DDATA:
                case SparkplugB.MessageTypes.NCMD:
                case SparkplugB.MessageTypes.DCMD:
                case SparkplugB.MessageTypes.STATE:
                    return true;

                default:
                    return false;
            }
        }

        #region Protobuf Methods

        /// <summary>
        /// Unlike WriteSparkplugBTopic, this takes the namespace as an argument and returns bytes
        /// from MQTT.GetBytes; it always writes five levels joined with '/', so an empty device_id
        /// leaves a trailing slash.
        /// </summary>
        public static byte[] WriteTopic(string name_space, string group_id, string message_type, string edge_node_id, string device_id)
        {
            return MQTT.GetBytes($"{name_space}/{group_id}/{message_type}/{edge_node_id}/{device_id}");
        }

        /// <summary>
        /// Device-level topic with five levels, e.g. group "G1", DDATA, node "N1", device "D1"
        /// gives "spBv1.0/G1/DDATA/N1/D1" while Namespace keeps its initial value.
        /// </summary>
        public static string WriteSparkplugBTopic(string group_id, string message_type, string edge_node_id, string device_id)
        {
            return $"{Namespace}/{group_id}/{message_type}/{edge_node_id}/{device_id}";
        }
        /// <summary>
        /// Node-level topic with four levels, e.g. "spBv1.0/G1/NBIRTH/N1".
        /// </summary>
        public static string WriteSparkplugBTopic(string group_id, string message_type, string edge_node_id)
        {
            return $"{Namespace}/{group_id}/{message_type}/{edge_node_id}";
        }

        #region Required Topic and Payload Methods

        //Key: timestamp Value: The UTC timestamp associated with this message
        public static ulong GetTimestamp()
        {
            // Milliseconds since the Unix epoch for the current UTC time, the unit used by every
            // payload and metric Timestamp here.
            return ConvertTimestamp(DateTime.UtcNow);
        }

        /// <summary>
        /// DateTime subtraction ignores Kind, so a Local-kind value would be counted as if it were
        /// UTC; that is why callers convert Local values with ToUniversalTime first. The cast to
        /// ulong drops any fraction: 1970-01-01 00:00:01.5 UTC gives 1500. A date before the epoch
        /// gives a negative double, whose cast to ulong is not a meaningful count.
        /// </summary>
        public static ulong ConvertTimestamp(DateTime timestamp)
        {
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return (ulong)(timestamp - time).TotalMilliseconds;
        }

        /// <summary>
        /// Inverse of ConvertTimestamp; the result has UTC kind, e.g. 1500 becomes 1970-01-01
        /// 00:00:01.5 UTC.
        /// </summary>
        public static DateTime ParsePayloadTimestamp(ulong value)
        {
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return time.AddMilliseconds(value);
        }

        /// <summary>
        /// Returns the third '/'-separated level. "spBv1.0/Sparkplug/DDATA/G0/Sensors" splits into
        /// five tokens and gives "DDATA"; a topic with two or fewer levels, such as the
        /// "STATE/host" form from WriteStateTopic, gives an empty string.
        /// </summary>
        public static string GetMessageType(string topic)
        {
            //spBv1.0/Sparkplug/DDATA/G0/Sensors

            string[] tokens = topic.Split('/');

            return tokens.Count() > 2 ? tokens[2] : "";
        }

        /// <summary>
        /// True for either birth type at the third level; topics too short to have a third level
        /// give "" and so false.
        /// </summary>
        public static bool IsBirthMessageType(string topic)
        {
            string message = SparkplugB.GetMessageType(topic);

            return (message == SparkplugB.MessageTypes.DBIRTH || message == SparkplugB.MessageTypes.NBIRTH);
        }

        /// <summary>
        /// True for DDEATH or NDEATH at the third level.
        /// </summary>
        public static bool IsDeathMessageType(string topic)
        {
            string message = SparkplugB.GetMessageType(topic);

            return (message == SparkplugB.MessageTypes.DDEATH || message == SparkplugB.MessageTypes.NDEATH);
        }

        /// <summary>
        /// True only for the pure data types; births are not included here, unlike IsDataMessage.
        /// </summary>
        public static bool IsDataMessageType(string topic)
        {
            string message = SparkplugB.GetMessageType(topic);

            return (message == SparkplugB.MessageTypes.DDATA || message == SparkplugB.MessageTypes.NDATA);
        }

        /// <summary>
        /// Uses IsDataMessage, so despite the name it is true for DDATA, NDATA, DBIRTH and NBIRTH
        /// topics alike.
        /// </summary>
        public static bool TopicIsBirthDataTypemessage(string topic)
        {
            return SparkplugB.IsDataMessage(SparkplugB.GetMessageType(topic));
        }

        /// <summary>
        /// Takes a bare message type rather than a topic and counts both data and birth types as
        /// carrying data metrics.
        /// </summary>
        public static bool IsDataMessage(string message)
        {
            switch (message)
            {
                case SparkplugB.MessageTypes.DDATA:
                case SparkplugB.MessageTypes.NDATA:
                case SparkplugB.MessageTypes.DBIRTH:
                case SparkplugB.MessageTypes.NBIRTH:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds an XML Payload with a single bdSeq metric holding the current BdSequence, without
        /// advancing it and without a Sequence attribute, then encodes it for the given topic
        /// through Encode(XmlElement, string).
        /// </summary>
        public static byte[] GenerateNDEATH_Payload(string topic)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement payload = doc.CreateElement("Payload");

            payload.SetAttribute(AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            XmlElement metric = doc.CreateElement("Metric");

            metric.SetAttribute("Name", SparkplugB.BdSequenceName);
            metric.SetAttribute(AttributeTypes.Timestamp, GetTimestamp().ToString());
            // The DataType attribute holds the numeric code as text ("8" for UInt64);
            // GetMetricDataType later reads it back through uint.TryParse.
            metric.SetAttribute(AttributeTypes.DataType, SparkplugB.DataTypes.UInt64.ToString());
            // The death payload carries the current bdSeq; the birth that follows carries the same.
            metric.SetAttribute(AttributeTypes.Value, SparkplugB.BdSequence.ToString());

            payload.AppendChild(metric);

            // Encode logs and rethrows a wrapped exception on failure, so this method throws
            // instead of returning null.
            return Encode(payload, topic);
        }

        /// <summary>
        /// A device death carries only the payload timestamp and a sequence number; it has no
        /// metrics, unlike the node death above.
        /// </summary>
        public static byte[] GenerateDDEATH_Payload(string topic)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement payload = doc.CreateElement("Payload");

            payload.SetAttribute(AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            // Post-increment: the attribute gets the current value and Sequence then moves on,
            // wrapping from 255 to 0.
            payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

            return Encode(payload, topic);
        }

        /// <summary>
        /// Rewrites the message type level. "spBv1.0/G1/NDATA/N1" with NCMD gives
        /// "spBv1.0/G1/NCMD/N1"; a two-level "spBv1.0/G1" gives "spBv1.0/G1/NCMD" by appending; a
        /// topic with no '/' comes back unchanged from the join. A null or empty message_type
        /// returns the topic untouched.
        /// </summary>
        public static string ReplaceMessageType(string topic, string message_type)
        {
            if (String.IsNullOrEmpty(message_type))
                return topic;

            string[] tokens = topic.Split('/');

            if (tokens.Count() > 2)
            {
                //Exists as a transposition of an existing topic
                tokens[2] = message_type;
            }
            else if (tokens.Count() == 2)
                return topic + '/' + message_type;

            // Reached for three or more levels after the replacement, and for a single-token
            // topic, which joins back to itself.
            return string.Join("/", tokens);
        }

        /// <summary>
        /// Compares two topics while ignoring the message type level when both start with
        /// Namespace. "spBv1.0/G1/NDATA/N1" matches "spBv1.0/G1/NCMD/N1", but not
        /// "spBv1.0/G1/NDATA/N1/D1" because the level counts differ.
        /// </summary>
        public static bool MatchTopic(string topic1, string topic2)
        {
            if (topic1.StartsWith(Namespace) && topic2.StartsWith(Namespace))
            {
                string[] topic1_tokens = topic1.Split('/');

                string[] topic2_tokens = topic2.Split('/');

                if (topic1_tokens.Count() != topic2_tokens.Count())
                    return false;

                for (int i = 0; i < topic1_tokens.Count(); i++)
                {
                    if (i == 2)
                        continue;

                    if (topic1_tokens[i] != topic2_tokens[i])
                        return false;
                }

                return true;
            }

            // If either topic lacks the namespace prefix, only exact string equality counts as a
            // match.
            return topic1 == topic2;
        }

        /// <summary>
        /// The type of death is taken from death_topic, so the arguments are not interchangeable:
        /// an item topic that is itself a death topic does not change which branch runs.
        /// </summary>
        public static bool MatchDeathTopic(string item_topic, string death_topic)
        {
            //Matches published items with the NDEATH or DDEATH topic, ignoring the message type.
            //NDEATH addresses both node and device topics while DDEATH is strictly for device topics.

            string death_topic_type = SparkplugB.GetMessageType(death_topic);

            if (death_topic_type == SparkplugB.MessageTypes.NDEATH)
            {
                // Node death: splits both topics to compare levels while skipping the message type
                // at index 2.
                string[] item_tokens = item_topic.Split('/');

                string[] death_tokens = death_topic.Split('/');

                // If either side has exactly three levels (a group-wide death such as
                // TrimGroupNodeDeath builds), only namespace and group are compared, so
                // "spBv1.0/G1/NDEATH" matches every item topic in G1. Otherwise, when both have at
                // least four levels, namespace, group and node (index 3) are compared and any
                // device level is ignored: NDEATH "spBv1.0/G1/NDEATH/N1" matches item
                // "spBv1.0/G1/DDATA/N1/D1".
                if (item_tokens.Count() == 3 || death_tokens.Count() == 3)
                    return item_tokens[0] == death_tokens[0] && item_tokens[1] == death_tokens[1];

                //this is a disconnected node, no device operations are permitted from the node
                //therefore this payload can skip the Message Type, but it will never match a
                //topic that is a Group/Node/Device
                else if (item_tokens.Count() < 4 || death_tokens.Count() < 4)
                    return false;

                else
                    return item_tokens[0] == death_tokens[0] && item_tokens[1] == death_tokens[1] && item_tokens[3] == death_tokens[3];
            }
            else if (death_topic_type == SparkplugB.MessageTypes.DDEATH)
            {
                // Device death applies only to device topics and needs every level except the
                // message type to match.
                string[] item_tokens = item_topic.Split('/');

                string[] death_tokens = death_topic.Split('/');

                // Both topics need five levels, so a node-level item never matches a DDEATH.
                if (item_tokens.Count() < 5 || death_tokens.Count() < 5)
                    return false;

                return item_tokens[0] == death_tokens[0] &&
                    item_tokens[1] == death_tokens[1] &&
                    item_tokens[3] == death_tokens[3] &&
                    item_tokens[4] == death_tokens[4];
            }

            // Any other message type in death_topic, including an empty one from a short topic,
            // matches nothing.
            return false;
        }

        /// <summary>
        /// True when both topics agree on levels 0, 1, 3 and 4 (the message type is skipped);
        /// levels beyond the fifth are not compared, so "…/N1/D1/x" matches "…/N1/D1".
        /// </summary>
        public static bool MatchDeviceLevel(string topic1, string topic2)
        {
            //spBv1.0/group_id/message_type/edge_node_id

            //spBv1.0/group_id/message_type/edge_node_id/
            //device_id

            //spBv1.0/Sparkplug/DDATA/G0/Sensors

            try
            {
                if (topic1.StartsWith(Namespace) && topic2.StartsWith(Namespace))
                {
                    string[] topic1_tokens = topic1.Split('/');

                    string[] topic2_tokens = topic2.Split('/');

                    // Returns false early only when the level counts differ and topic1 has fewer
                    // than five levels; topics that pass with fewer than five levels reach the
                    // loop, where indexing past the end throws, and the catch logs it and returns
                    // false.
                    if (topic1_tokens.Count() != topic2_tokens.Count() && topic1_tokens.Count() < 5)
                        return false;

                    for (int i = 0; i < 5; i++)
                    {
                        //skip the message_type, others shouldn't differ
                        if (i == 2) continue;

                        if (topic1_tokens[i] != topic2_tokens[i])
                            return false;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                // Any exception, including an index past the end of a short topic, is logged and
                // the method returns false.
                SparkplugB.WriteLog(exception);
            }

            return false;
        }

        /// <summary>
        /// Type.ToString gives the full name such as "System.Int32", which the string overload maps
        /// to 3; a null Type throws NullReferenceException here before the string overload can
        /// return its null marker.
        /// </summary>
        public static uint ConvertToSparkplugBType(Type type)
        {
            return ConvertToSparkplugBType(type.ToString());
        }

        /// <summary>
        /// Accepts full or short CLR names plus the non-CLR aliases Int8 and UInt8. Every unknown
        /// name, e.g. "System.Decimal", maps to String (12), while a null name returns
        /// uint.MaxValue, a value outside every DataTypes code. No name maps to Text, UUID,
        /// DataSet, Bytes or the other higher codes.
        /// </summary>
        public static uint ConvertToSparkplugBType(string type)
        {
            switch (type)
            {
                //https://s3.amazonaws.com/cirrus-link-com/Sparkplug_Specification_2.0_FINAL.pdf
                //get this from the table of data types in the Sparkplug WG Specification V2.0
                case "System.SByte":
                case "SByte":
                case "System.Int8":
                case "Int8":
                    return SparkplugB.DataTypes.Int8;
                case "System.Int16":
                case "Int16":
                    return SparkplugB.DataTypes.Int16;
                case "System.Int32":
                case "Int32":
                    return SparkplugB.DataTypes.Int32;
                case "System.Int64":
                case "Int64":
                    return SparkplugB.DataTypes.Int64;

                case "System.Byte":
                case "Byte":
                case "System.UInt8":
                case "UInt8":
                    return SparkplugB.DataTypes.UInt8;
                case "System.UInt16":
                case "UInt16":
                    return SparkplugB.DataTypes.UInt16;
                case "System.UInt32":
                case "UInt32":
                    return SparkplugB.DataTypes.UInt32;
                case "System.UInt64":
                case "UInt64":
                    return SparkplugB.DataTypes.UInt64;

                case "System.Single":
                case "Single":
                    return SparkplugB.DataTypes.Float;
                case "System.Double":
                case "Double":
                    return SparkplugB.DataTypes.Double;

                case "System.DateTime":
                case "DateTime":
                    return SparkplugB.DataTypes.DateTime;


                case "System.Boolean":
                case "Boolean":
                    return SparkplugB.DataTypes.Boolean;

                case "System.String":
                case "String":
                    return SparkplugB.DataTypes.String;

                // A switch on a null string falls to default, so the null check must sit inside
                // the default branch to tell null apart from unknown names.
                default:
                    if (type == null)
                        return uint.MaxValue;

                    return SparkplugB.DataTypes.String;
            }       
        }

        /// <summary>
        /// Chooses the command type from the level count alone, with no namespace check: two to
        /// four levels become NCMD ("spBv1.0/G1" becomes "spBv1.0/G1/NCMD"), more than four become
        /// DCMD ("spBv1.0/G1/DDATA/N1/D1" becomes "spBv1.0/G1/DCMD/N1/D1"), and a single-level
        /// topic is returned unchanged.
        /// </summary>
        public static string ConvertToCommandTypeTopic(string topic)
        {
            try
            {
                switch (topic.Split('/').Count())
                {
                    case 2:
                    case 3:
                    case 4: //Its either just an Edge Node topic or its Node Topic being converted to Device
                        return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NCMD);

                    default:
                        break;
                }

                if (topic.Split('/').Count() > 4)
                    return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DCMD); //Its a Device topic being converted to Device Command
            }
            catch (Exception exception)
            {
                // A null topic throws in Split; it is logged and the method falls through to
                // return the original (null) topic.
                WriteLog(exception);
            }

            //Can't convert to a command type if it has less than what we need to convert
            return topic;
        }

        /// <summary>
        /// Replaces the message type with NCMD, and when the result has more than four levels,
        /// keeps only namespace/group/NCMD/node, so "spBv1.0/G1/DDATA/N1/D1" becomes
        /// "spBv1.0/G1/NCMD/N1".
        /// </summary>
        public static string ConvertToNCMDTopic(string topic)
        {
            try
            {
                string[] split_topic = SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NCMD).Split('/');

                if (split_topic.Count() > 4)
                    return string.Join("/", split_topic.ToList().Take(4).ToArray());
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Sets DCMD at whatever level count the topic has, so a node topic such as
        /// "spBv1.0/G1/NDATA/N1" becomes a four-level "spBv1.0/G1/DCMD/N1".
        /// </summary>
        public static string ConvertToDCMDTopic(string topic)
        {
            try
            {
                return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DCMD);
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Picks the data type by level count after a namespace check: two to four levels give
        /// NDATA, more than four give DDATA; topics outside the namespace or with one level come
        /// back unchanged.
        /// </summary>
        public static string ConvertToDataCommandTypeTopic(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                switch (topic.Split('/').Count())
                {
                    case 2:
                    case 3:
                        return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NDATA);

                    case 4:
                        return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NDATA);

                    default:
                        break;
                }

                if (topic.Split('/').Count() > 4)
                    return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DDATA); //Its a Device topic being converted to Device Data
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            //Can't convert to a data type if it has less than what we need to convert
            return topic;
        }

        /// <summary>
        /// Any namespaced topic of up to four levels becomes NBIRTH and longer ones DBIRTH;
        /// "spBv1.0/G1/NDATA/N1/D1" becomes "spBv1.0/G1/DBIRTH/N1/D1".
        /// </summary>
        public static string ConvertToBirthCommandTypeTopic(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                if (topic.Split('/').Count() > 4)
                    return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DBIRTH);
                else
                    return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NBIRTH);
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Same level rule as ConvertToDataCommandTypeTopic, giving NDEATH for two to four levels
        /// and DDEATH for more.
        /// </summary>
        public static string ConvertToDeathCommandTypeTopic(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                switch (topic.Split('/').Count())
                {
                    case 2:
                    case 3:
                        return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NDEATH);

                    case 4:
                        return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.NDEATH);

                    default:
                        break;
                }

                if (topic.Split('/').Count() > 4)
                    return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DDEATH); //Its a Device topic being converted to Device Death
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Always writes DDEATH regardless of level count and has no try block, so a null topic
        /// throws to the caller.
        /// </summary>
        public static string ConvertToDDeathCommandTypeTopic(string topic)
        {
            //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

            if (!topic.StartsWith(SparkplugB.Namespace))
                return topic;

            return SparkplugB.ReplaceMessageType(topic, SparkplugB.MessageTypes.DDEATH);
        }

        /// <summary>
        /// Builds a node death topic from any topic in the namespace. Two levels give
        /// "ns/group/NDEATH"; more than two give "ns/group/NDEATH/node" with the device dropped,
        /// e.g. "spBv1.0/G1/DDATA/N1/D1" becomes "spBv1.0/G1/NDEATH/N1". A three-level topic has no
        /// index 3, so the format throws, is logged, and the topic is returned unchanged.
        /// </summary>
        public static string TrimToNodeDeathTopic(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                string[] tokens = topic.Split('/');

                if (tokens.Count() == 2)
                    return string.Format("{0}/{1}/{2}", tokens[0], tokens[1], SparkplugB.MessageTypes.NDEATH);

                else if (tokens.Count() > 2)
                    return string.Format("{0}/{1}/{2}/{3}", tokens[0], tokens[1], SparkplugB.MessageTypes.NDEATH, tokens[3]);
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Keeps only namespace and group and appends NDEATH, e.g. "spBv1.0/G1/DDATA/N1" becomes
        /// "spBv1.0/G1/NDEATH"; MatchDeathTopic treats this three-level form as a group-wide death.
        /// </summary>
        public static string TrimGroupNodeDeath(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                string[] tokens = topic.Split('/');

                if (tokens.Count() > 1)
                    return string.Format("{0}/{1}/{2}", tokens[0], tokens[1], SparkplugB.MessageTypes.NDEATH);
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Turns a topic into a subscription filter by level count: "spBv1.0/G1" becomes
        /// "spBv1.0/G1/#"; "spBv1.0/G1/NDATA" becomes "spBv1.0/G1/#" because the third level is
        /// replaced by "#"; "spBv1.0/G1/NDATA/N1" becomes "spBv1.0/G1/+/N1", matching every message
        /// type for that node.
        /// </summary>
        public static string ConvertToWildCardTopic(string topic)
        {
            try
            {
                //Sanity check, don't attempt to convent topics that don't begin with a sparkplugB name space

                if (!topic.StartsWith(SparkplugB.Namespace))
                    return topic;

                switch (topic.Split('/').Count())
                {
                    case 2:
                        // A two-level topic already ending in '#', such as "spBv1.0/#", breaks out
                        // and is returned as is, which avoids "spBv1.0/#/#".
                        if (!(topic[topic.Length - 1] == '#'))
                            return topic + "/#";
                        break;

                    case 3:
                        return SparkplugB.ReplaceMessageType(topic, "#");

                    default:
                        // A single-level topic such as "spBv1.0" also lands in default, fails this
                        // test and comes back unchanged.
                        if(topic.Split('/').Count() > 3)
                            return SparkplugB.ReplaceMessageType(topic, "+");

                        break;
                }
            }
            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return topic;
        }

        /// <summary>
        /// Cuts a device topic down to its first four levels before the wildcard step, so
        /// "spBv1.0/G1/DDATA/N1/D1" gives "spBv1.0/G1/+/N1". It has no namespace check of its own;
        /// ConvertToWildCardTopic does that check afterwards.
        /// </summary>
        public static string ConvertToNodeWildCardTopic(string topic)
        {
            string[] tokens = topic.Split('/');

            if (tokens.Count() > 4)
                topic = string.Join("/", tokens.ToList().Take(4).ToArray());

            return SparkplugB.ConvertToWildCardTopic(topic);
        }

        /// <summary>
        /// Removes the third level only when it is one of the nine known message types, so
        /// "spBv1.0/G1/DDATA/N1/D1" becomes "spBv1.0/G1/N1/D1", while a topic with "+" there, or
        /// with fewer than three levels, is returned untouched.
        /// </summary>
        public static string RemoveMessageLevelTopic(string topic)
        {
            //[SparkplugB.Namespace]/[Group]/[MessageType]/[Node]/[Device]

            string[] tokens = topic.Split('/');

            if (tokens.Count() < 3)
                return topic;

            switch (tokens[2])
            {
                case SparkplugB.MessageTypes.NBIRTH:
                case SparkplugB.MessageTypes.NDATA:
                case SparkplugB.MessageTypes.NDEATH:
                case SparkplugB.MessageTypes.NCMD:
                case SparkplugB.MessageTypes.DBIRTH:
                case SparkplugB.MessageTypes.DDATA:
                case SparkplugB.MessageTypes.DDEATH:
                case SparkplugB.MessageTypes.DCMD:
                case SparkplugB.MessageTypes.STATE:

                    List<string> temp = tokens.ToList();

                    temp.RemoveAt(2);

                    return string.Join("/", temp.ToArray());

                default:
                    return topic;
            }
        }

        /// <summary>
        /// Inserts "+" as the third level, the reverse of RemoveMessageLevelTopic for filters:
        /// "spBv1.0/G1/N1/D1" gives a topic with levels spBv1.0, G1, +, N1, D1. The result is
        /// joined with MQTT.TopicSeparator although the input is split on '/'. For exactly two
        /// levels, Insert at 2 appends.
        /// </summary>
        public static string AddMessageLevelWildcard(string topic)
        {
            List<string> temp = topic.Split('/').ToList();

            if (temp.Count() < 2)
                return topic;

            temp.Insert(2, "+");

            return string.Join(MQTT.TopicSeparator, temp);
        }


        #endregion

        #region XML Encode Methods

        /// <summary>
        /// Reads the DataType attribute written by the XML builders, which hold either a numeric
        /// code such as "3" or a CLR type name such as "System.Int32" (the form used when the type
        /// comes from the value).
        /// </summary>
        public static Type GetMetricDataType(XmlElement metric)
        {
            //Optional, if not sent, invoke the type as a default string

            if (!string.IsNullOrEmpty(metric.GetAttribute(SparkplugB.AttributeTypes.DataType)))
            {
                uint temp;

                if (uint.TryParse(metric.GetAttribute(SparkplugB.AttributeTypes.DataType), out temp))
                {
                    // A numeric attribute goes through the Sparkplug code table, where unknown
                    // codes become string.
                    return SparkplugB.GetCSharpDatatype(temp);
                }
                else
                {
                    // A non-numeric attribute is resolved with Type.GetType, which returns null
                    // for a name it cannot resolve, so callers can receive null here.
                    return Type.GetType(metric.GetAttribute(SparkplugB.AttributeTypes.DataType));
                }
            }

            // A missing or empty DataType attribute defaults to string.
            return typeof(string);

        }

        public static Type GetMetricDataType(uint datatype)
        {
            return SparkplugB.GetCSharpDatatype(datatype);
        }


        /// <summary>
        /// Maps the numeric codes back to CLR types; Text and every code without a case (UUID,
        /// DataSet, Bytes, File, Template and the property set codes) come back as string.
        /// </summary>
        public static Type GetCSharpDatatype(uint data_type)
        {
            switch (data_type)
            {
                case DataTypes.Int8:
                    return typeof(sbyte);
                case DataTypes.Int16:
                    return typeof(short);
                case DataTypes.Int32:
                    return typeof(int);
                case DataTypes.Int64:
                    return typeof(long);
                case DataTypes.UInt8:
                    return typeof(byte);
                case DataTypes.UInt16:
                    return typeof(ushort);
                case DataTypes.UInt32:
                    return typeof(uint);
                case DataTypes.UInt64:
                    return typeof(ulong);
                case DataTypes.Float:
                    return typeof(float);
                case DataTypes.Double:
                    return typeof(double);
                case DataTypes.Boolean:
                    return typeof(bool);

                case DataTypes.String:
                    return typeof(string);
                case DataTypes.DateTime:
                    return typeof(DateTime);


                case DataTypes.Text:
                    return typeof(string);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Builds one Metric element for GenerateDataPayload from a container: a UTC millisecond
        /// Timestamp, Value as text, Name and OriginalItemID for MQTT items, Quality only when it
        /// is not 192, and Historical/Transient only when true. No DataType attribute is written,
        /// so GetMetricDataType reads these metrics as string.
        /// </summary>
        public static XmlElement ConvertItemContainerToDataMetric(XmlDocument doc, ItemContainer item_container)
        {
            try
            {
                XmlElement metric = doc.CreateElement("Metric");

                // Local times are converted to UTC first; Unspecified and Utc kinds go through as
                // they are and are therefore counted as UTC by ConvertTimestamp.
                if (item_container.SourceTimeStamp.Kind == DateTimeKind.Local)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp.ToUniversalTime()).ToString());

                else
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp).ToString());

                // A null container Value throws NullReferenceException here, which sends the
                // method to the catch and makes it return null.
                metric.SetAttribute(SparkplugB.AttributeTypes.Value, item_container.Value.ToString());

                if (item_container.Item is MqttItem)
                {
                    MqttItem item = item_container.Item as MqttItem;

                    // The publish name takes precedence; an empty or null PublishName falls back
                    // to UserFriendlyName.
                    metric.SetAttribute("Name", String.IsNullOrEmpty(item.PublishName) ? item.UserFriendlyName : item.PublishName);

                    if (!string.IsNullOrEmpty(item.OriginalItemID))
                        metric.SetAttribute("OriginalItemID", item.OriginalItemID);
                }

                // A quality of 192 is left out, so a missing Quality attribute stands for 192 on
                // this path.
                if (item_container.Item.Properties.GetQuality() != 192)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Quality, item_container.Item.Properties.GetQuality().ToString());

                // Both flags default to false for containers that are not MqttItemContainer, and
                // false flags write no attribute at all.
                bool historical = false;
                bool transient = false;

                if (item_container is MqttItemContainer)
                {
                    historical = (item_container as MqttItemContainer).IsHistorical;
                    transient = (item_container as MqttItemContainer).IsTransient;
                }

                if (historical)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Historical, historical.ToString());

                if (transient)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Transient, transient.ToString());

                return metric;
            }
            catch (Exception exception)
            {
                // The error is logged and its message stored on the MQTT item as ParsingError; the
                // builders that call this method clear ParsingError again whenever a later
                // conversion of that item succeeds.
                SparkplugB.WriteLog(exception);

                if ((item_container as MqttItemContainer) != null)
                {
                    if ((item_container as MqttItemContainer).Item as MqttItem != null)
                    {
                        MqttItem item = (item_container as MqttItemContainer).Item as MqttItem;

                        item.ParsingError = exception.Message;
                    }
                }
            }

            // Null tells the payload builders to skip this container and keep going.
            return null;
        }

        /// <summary>
        /// Same shape as ConvertItemContainerToDataMetric, plus Alias and DataType attributes and a
        /// choice between StatusCode and Quality; GeneratePayload uses it for each container.
        /// </summary>
        public static XmlElement ConvertItemContainerToXmlMetric(XmlDocument doc, ItemContainer item_container)
        {
            try
            {
                XmlElement metric = doc.CreateElement("Metric");

                if (item_container.SourceTimeStamp.Kind == DateTimeKind.Local)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp.ToUniversalTime()).ToString());

                else
                    metric.SetAttribute(AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp).ToString());

                // No alias is set when the item has none, so just leave it out.
                if (item_container.Item.Alias != null)
                    metric.SetAttribute("Alias", item_container.Item.Alias.ToString());

                // Kept in a local because both the Value attribute and the DataType choice below
                // read it.
                var value = item_container.Value;

                // ToString on a null value throws, so a container without a value yields no
                // metric.
                metric.SetAttribute(SparkplugB.AttributeTypes.Value, value.ToString());

                if (item_container.Item is MqttItem)
                {
                    MqttItem item = item_container.Item as MqttItem;

                    metric.SetAttribute("Name", String.IsNullOrEmpty(item.PublishName) ? item.UserFriendlyName : item.PublishName);

                    //If the item resource doesn't specify a Datatype then rely on the value's type.
                    if (item.Properties.DataType == null && value != null)
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, value.GetType().ToString());
                    else
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, ConvertToSparkplugBType(item.Properties.DataType).ToString());
                }

                // With UseStatusCode set, a StatusCode attribute is written only for a nonzero
                // code, and 0 (Good in OPC UA) is omitted; otherwise Quality is written only when
                // it differs from 192.
                if (item_container.Item.Properties.UseStatusCode)
                {
                    if (!(item_container.StatusCode.Code == 0))
                        metric.SetAttribute(SparkplugB.AttributeTypes.StatusCode, item_container.StatusCode.Code.ToString());
                }

                else
                {
                    if (item_container.Item.Properties.GetQuality() != 192)
                        metric.SetAttribute(SparkplugB.AttributeTypes.Quality, item_container.Item.Properties.GetQuality().ToString());
                }

                bool historical = false;
                bool transient = false;

                if (item_container is MqttItemContainer)
                {
                    historical = (item_container as MqttItemContainer).IsHistorical;
                    transient = (item_container as MqttItemContainer).IsTransient;
                }

                if (historical)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Historical, historical.ToString());

                if (transient)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Transient, transient.ToString());

                return metric;
            }
            catch (Exception exception)
            {
                SparkplugB.WriteLog(exception);

                if ((item_container as MqttItemContainer) != null)
                {
                    if ((item_container as MqttItemContainer).Item as MqttItem != null)
                    {
                        MqttItem item = (item_container as MqttItemContainer).Item as MqttItem;

                        item.ParsingError = exception.Message;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Variant used by GenerateCommandPayload: the same timestamp, value, name, data type and
        /// flag attributes as ConvertItemContainerToXmlMetric, but with no Alias, Quality or
        /// StatusCode attribute.
        /// </summary>
        public static XmlElement ConvertItemContainerToXmlMetricForNCMD(XmlDocument doc, ItemContainer item_container)
        {
            try
            {
                XmlElement metric = doc.CreateElement("Metric");

                if (item_container.SourceTimeStamp.Kind == DateTimeKind.Local)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp.ToUniversalTime()).ToString());

                else
                    metric.SetAttribute(AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp).ToString());

                var value = item_container.Value;

                metric.SetAttribute(SparkplugB.AttributeTypes.Value, value.ToString());

                if (item_container.Item is MqttItem)
                {
                    MqttItem item = item_container.Item as MqttItem;

                    metric.SetAttribute("Name", String.IsNullOrEmpty(item.PublishName) ? item.UserFriendlyName : item.PublishName);

                    //If the item resource doesn't specify a Datatype then rely on the value's type.
                    if (item.Properties.DataType == null && value != null)
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, value.GetType().ToString());
                    else
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, ConvertToSparkplugBType(item.Properties.DataType).ToString());
                }

                bool historical = false;
                bool transient = false;

                if (item_container is MqttItemContainer)
                {
                    historical = (item_container as MqttItemContainer).IsHistorical;
                    transient = (item_container as MqttItemContainer).IsTransient;
                }

                if (historical)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Historical, historical.ToString());

                if (transient)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Transient, transient.ToString());

                return metric;
            }
            catch (Exception exception)
            {
                SparkplugB.WriteLog(exception);

                if ((item_container as MqttItemContainer) != null)
                {
                    if ((item_container as MqttItemContainer).Item as MqttItem != null)
                    {
                        MqttItem item = (item_container as MqttItemContainer).Item as MqttItem;

                        item.ParsingError = exception.Message;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a Metric element from an EItem. Exceptions are logged and rethrown, so one bad
        /// item aborts the caller's whole payload instead of being skipped.
        /// </summary>
        public static XmlElement ConvertEItemToXml(XmlDocument doc, EItem item, bool poll)
        {
            XmlElement metric;

            try
            {
                metric = doc.CreateElement("Metric");

                // With poll set, an item whose Tag is an EVirtualItem takes its first input's
                // value; any other item takes its own.
                if (poll && item.Tag is EVirtualItem && ((item.Tag as EVirtualItem).InputItems[0] as EItem) != null)
                {
                    // With poll set and a virtual tag, the value and quality come from the first
                    // input item, while the timestamp, alias and name below still come from the
                    // outer item.
                    EItem item_item = (item.Tag as EVirtualItem).InputItems[0] as EItem;

                    metric.SetAttribute(SparkplugB.AttributeTypes.Value, item_item.Properties.GetValueAsString());

                    if (item_item.Properties.UseStatusCode)
                    {
                        // On the poll path the StatusCode attribute is written even when its code
                        // is 0; the non-poll path below omits a zero code.
                        metric.SetAttribute(SparkplugB.AttributeTypes.StatusCode, item_item.Properties.StatusCode.Code.ToString());
                    }

                    else
                    {
                        // Quality is compared with the number 192 here, whereas the non-poll path
                        // tests GetQualityDescription against Good.
                        if (item_item.Properties.GetQuality() != 192)
                            metric.SetAttribute(SparkplugB.AttributeTypes.Quality, item_item.Properties.GetQuality().ToString());
                    }

                }
                else
                {

                    // Non-poll path, or an item without a usable virtual input: uses the item's
                    // own value and its status or quality.
                    metric.SetAttribute(SparkplugB.AttributeTypes.Value, item.Properties.GetValueAsString());

                    // A nonzero status code wins; otherwise Quality is added only when the quality
                    // description is not Good, so a status-code item with code 0 can still carry a
                    // Quality attribute.
                    if (item.Properties.UseStatusCode && item.Properties.StatusCode.Code != 0)
                    {
                        metric.SetAttribute(SparkplugB.AttributeTypes.StatusCode, item.Properties.StatusCode.Code.ToString());
                    }

                    else if (item.Properties.GetQualityDescription() != ItemProperties.QualityDescription.Good)
                    {
                        metric.SetAttribute(SparkplugB.AttributeTypes.Quality, item.Properties.GetQuality().ToString());
                    }
                }

                // Local times are converted to UTC before the epoch conversion; other kinds are
                // taken as UTC.
                if (item.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp.ToUniversalTime()).ToString());

                else
                    metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp).ToString());

                // No alias is set when the item has none, so just leave it out.
                if (item.Alias != null)
                    metric.SetAttribute("Alias", item.Alias.ToString());

                // Only MQTT items get a Name and DataType; the DataType is always converted from
                // the item's declared type, unlike the value-type fallback in the container
                // builders.
                if (item is MqttItem)
                {
                    MqttItem mqtt_item = item as MqttItem;

                    string pub_name = String.IsNullOrEmpty(mqtt_item.PublishName) ? mqtt_item.UserFriendlyName : mqtt_item.PublishName;

                    metric.SetAttribute("Name", pub_name);
                    metric.SetAttribute(SparkplugB.AttributeTypes.DataType, ConvertToSparkplugBType(mqtt_item.Properties.DataType).ToString());
                }

                return metric;
            }
            catch (Exception exception)
            {
                SparkplugB.WriteLog(exception);

                throw exception;
            }
        }

        /// <summary>
        /// Builds the first metric for an item in InitialSnapshot. When exactly one value is
        /// buffered, it is dequeued and used, so the call consumes it; with zero or several
        /// buffered values the buffer is left alone and the item's current properties are used.
        /// </summary>
        public static XmlElement InitialConvertEItemToXml(XmlDocument doc, EItem item)
        {
            try
            {
                XmlElement metric = doc.CreateElement("Metric");

                object value = "";
                string quality = "";
                string time = "";
                string status_code = "";

                // The buffered entry's StatusCode text goes into the Quality attribute, and no
                // StatusCode attribute is written on this path.
                if (item.BufferedValues.Count == 1)
                {
                    ItemVQT temp = item.BufferedValues.Dequeue();

                    value = temp.Value;
                    quality = temp.StatusCode.ToString();

                    if (item.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                        time = SparkplugB.ConvertTimestamp(temp.SourceTimeStamp.ToUniversalTime()).ToString();

                    else
                        time = SparkplugB.ConvertTimestamp(temp.SourceTimeStamp).ToString();
                }
                else
                {
                    // A null current Value makes value.ToString throw below; the exception is
                    // logged and rethrown to InitialSnapshot.
                    value = item.Properties.Value;

                    // A status code, when used, is written as text even if it is Good; otherwise
                    // Quality is written only when its description is not Good.
                    if (item.Properties.UseStatusCode)
                        status_code = item.Properties.StatusCode.ToString();

                    else if (item.Properties.GetQualityDescription() != ItemProperties.QualityDescription.Good)
                        quality = item.Properties.GetQuality().ToString();

                    if (item.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                        time = SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp.ToUniversalTime()).ToString();

                    else
                        time = SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp).ToString();
                }

                // Empty quality and status strings stand for "not set" and are skipped, while
                // Value and Timestamp are always written.
                metric.SetAttribute(SparkplugB.AttributeTypes.Value, value.ToString());

                if (!string.IsNullOrEmpty(quality))
                    metric.SetAttribute(SparkplugB.AttributeTypes.Quality, quality);

                if (!string.IsNullOrEmpty(status_code))
                    metric.SetAttribute(SparkplugB.AttributeTypes.StatusCode, status_code);

                // Timestamp is always present; it comes from whichever branch above supplied the
                // value.
                metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, time);

                // No alias is set when the item has none, so just leave it out.
                if (item.Alias != null)
                    metric.SetAttribute("Alias", item.Alias.ToString());

                // Name and DataType are written only for MQTT items; the data type falls back to
                // the chosen value's CLR type name when the item declares none.
                if (item is MqttItem)
                {
                    MqttItem mqtt_item = item as MqttItem;

                    string pub_name = String.IsNullOrEmpty(mqtt_item.PublishName) ? mqtt_item.UserFriendlyName : mqtt_item.PublishName;

                    metric.SetAttribute("Name", pub_name);

                    //If the item resource doesn't specify a Datatype then rely on the value's type.
                    if (mqtt_item.Properties.DataType == null && value != null)
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, value.GetType().ToString());
                    else
                        metric.SetAttribute(SparkplugB.AttributeTypes.DataType, ConvertToSparkplugBType(mqtt_item.Properties.DataType).ToString());
                }

                return metric;
            }
            catch (Exception exception)
            {
                SparkplugB.WriteLog(exception);

                throw exception;
            }
        }

        //this is called by the timer method to define a snapshot of the data

        public static XmlElement PollSnapshot(List<EItem> items)
        {
            // Builds a periodic NDATA/DDATA snapshot: a payload Timestamp and Sequence, a bdSeq
            // metric, then one metric per item through ConvertEItemToXml with poll set, so virtual
            // items report their first input's value. Sequence and BdSequence both advance on
            // every call.
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");

                payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                //NDATA/DDATA

                payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

                // The bdSeq metric always comes first among the children, ahead of the item
                // metrics.
                XmlElement seq_metric = doc.CreateElement("Metric");

                seq_metric.SetAttribute("Name", SparkplugB.BdSequenceName);
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.DataType, SparkplugB.DataTypes.UInt64.ToString());
                // Post-increment: the metric carries the current BdSequence, and the counter then
                // moves on with the same 255-to-0 wrap as Sequence.
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.Value, SparkplugB.BdSequence++.ToString());

                payload.AppendChild(seq_metric);

                foreach (EItem item in items)
                {
                    // ConvertEItemToXml rethrows on failure, so one failing item sends control to
                    // the catch and the whole snapshot becomes null, with both counters already
                    // advanced.
                    XmlElement metric = SparkplugB.ConvertEItemToXml(doc, item, true);

                    payload.AppendChild(metric);
                }

                return payload;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
                // Null is the failure signal; Encode(XmlElement, string) turns a null payload into
                // a null byte array.
                return null;
            }
        }

        /// <summary>
        /// Same layout as PollSnapshot, but each item goes through InitialConvertEItemToXml, which
        /// may dequeue a single buffered value; both counters advance on each call.
        /// </summary>
        public static XmlElement InitialSnapshot(List<EItem> items)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");

                payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

                XmlElement seq_metric = doc.CreateElement("Metric");

                seq_metric.SetAttribute("Name", SparkplugB.BdSequenceName);
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.DataType, SparkplugB.DataTypes.UInt64.ToString());
                seq_metric.SetAttribute(SparkplugB.AttributeTypes.Value, SparkplugB.BdSequence++.ToString());

                payload.AppendChild(seq_metric);

                foreach (EItem item in items)
                {
                    // A failing item aborts the snapshot, and any single buffered values already
                    // dequeued for earlier items are not put back.
                    XmlElement metric = SparkplugB.InitialConvertEItemToXml(doc, item);

                    payload.AppendChild(metric);
                }

                return payload;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
                return null;
            }
        }

        /// <summary>
        /// Builds a command payload with Timestamp and Sequence and one metric per container
        /// through ConvertItemContainerToXmlMetricForNCMD; Sequence advances even when the
        /// collection is empty. There is no try block, so an exception from enumerating the
        /// collection reaches the caller.
        /// </summary>
        public static XmlElement GenerateCommandPayload(IEnumerable<ItemContainer> item_collection)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement payload = doc.CreateElement("Payload");

            payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

            foreach (ItemContainer item_container in item_collection)
            {
                XmlElement metric = SparkplugB.ConvertItemContainerToXmlMetricForNCMD(doc, item_container);

                // Containers whose conversion failed return null, are left out, and keep the
                // ParsingError set by the converter; successful MQTT items have their ParsingError
                // cleared.
                if (metric != null)
                {
                    payload.AppendChild(metric);

                    if (item_container.Item is MqttItem)
                    {
                        MqttItem item = item_container.Item as MqttItem;

                        item.ParsingError = null;
                    }
                }
            }

            return payload;
        }

        /// <summary>
        /// Container counterpart of GenerateCommandPayload, using ConvertItemContainerToXmlMetric,
        /// so metrics also carry Alias and quality or status code.
        /// </summary>
        public static XmlElement GeneratePayload(IEnumerable<ItemContainer> item_collection)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement payload = doc.CreateElement("Payload");

            payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

            foreach (ItemContainer item_container in item_collection)
            {
                XmlElement metric = SparkplugB.ConvertItemContainerToXmlMetric(doc, item_container);

                if (metric != null)
                {
                    payload.AppendChild(metric);

                    if (item_container.Item is MqttItem)
                    {
                        MqttItem item = item_container.Item as MqttItem;

                        item.ParsingError = null;
                    }
                }
            }

            return payload;
        }

        /// <summary>
        /// Non-polling convenience overload: virtual items report their own value, not their
        /// input's.
        /// </summary>
        public static XmlElement GeneratePayload(IEnumerable<EItem> items)
        {
            return GeneratePayload(items, false);
        }

        /// <summary>
        /// Builds a Timestamp/Sequence payload from EItems through ConvertEItemToXml; because that
        /// converter rethrows, an exception from any item lands in the catch, is logged, and makes
        /// this method return null after Sequence has already advanced.
        /// </summary>
        public static XmlElement GeneratePayload(IEnumerable<EItem> items, bool poll)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");

                payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

                foreach (EItem item in items)
                {
                    XmlElement metric = SparkplugB.ConvertEItemToXml(doc, item, poll);

                    if (metric != null)
                    {
                        payload.AppendChild(metric);

                        if (item is MqttItem)
                        {
                            MqttItem mqtt_item = item as MqttItem;

                            mqtt_item.ParsingError = null;
                        }
                    }
                }

                return payload;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
                return null;
            }
        }

        /// <summary>
        /// Data payload with Timestamp and Sequence, using ConvertItemContainerToDataMetric; failed
        /// containers are skipped without touching ParsingError on success, unlike GeneratePayload.
        /// </summary>
        public static XmlElement GenerateDataPayload(IEnumerable<ItemContainer> item_collection)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");

                payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                payload.SetAttribute(SparkplugB.AttributeTypes.Sequence, SparkplugB.Sequence++.ToString());

                foreach (ItemContainer item_container in item_collection)
                {
                    XmlElement metric = ConvertItemContainerToDataMetric(doc, item_container);

                    if (metric != null)
                        payload.AppendChild(metric);
                }

                return payload;
            }
            catch (Exception exception)
            {
                WriteLog(exception);
                return null;
            }
        }

        /// <summary>
        /// Only namespaced topics are rewritten, through ConvertToCommandTypeTopic, so a node topic
        /// becomes NCMD and a device topic DCMD; others come back unchanged.
        /// </summary>
        public static string WriteRebirthTopic(string topic)
        {
            //So far the only message type I see needing to be converted into an NCMD or DCMD is the Rebirth message
            //because the datatype is unknown there's no way to cast the value to a byte and send it otherwise

            if (topic.StartsWith(SparkplugB.Namespace))
                return SparkplugB.ConvertToCommandTypeTopic(topic);

            return topic;
        }

        /// <summary>
        /// Convenience overload that creates its own XmlDocument as the owner of the new elements.
        /// </summary>
        public static XmlElement WriteRebirthPayload(string topic)
        {
            return SparkplugB.WriteRebirthPayload(new XmlDocument(), topic);
        }

        /// <summary>
        /// Builds a rebirth request whose metric name depends on the topic's type: NCMD uses the
        /// node control name, DCMD the device control name, and any other type returns null. The
        /// payload element is created by doc but not appended to it, and no Sequence is set.
        /// </summary>
        public static XmlElement WriteRebirthPayload(XmlDocument doc, string topic)
        {
            XmlElement payload = doc.CreateElement("Payload");

            payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            XmlElement metric = doc.CreateElement("Metric");

            string message_type = GetMessageType(topic);

            if (message_type == SparkplugB.MessageTypes.NCMD)
                metric.SetAttribute("Name", SparkplugB.NodeControls.Rebirth);

            else if (message_type == SparkplugB.MessageTypes.DCMD)
                metric.SetAttribute("Name", SparkplugB.DeviceControls.Rebirth);

            else return null;

            metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

            metric.SetAttribute(SparkplugB.AttributeTypes.DataType, SparkplugB.DataTypes.Boolean.ToString());

            // Value is the text of true, i.e. "True", with Boolean as the numeric DataType code
            // 11.
            metric.SetAttribute(SparkplugB.AttributeTypes.Value, true.ToString());

            payload.AppendChild(metric);

            return payload;
        }

        /// <summary>
        /// Parses a text value according to a numeric Sparkplug type code given as text, using
        /// current-culture TryParse. ParseValue("12", "3") gives the int 12; ParseValue("300", "1")
        /// fails the sbyte parse and returns the string "300"; a non-numeric type, or a code
        /// without a case such as String, returns the input string.
        /// </summary>
        public static object ParseValue(string value, string type)
        {
            uint dataType;

            if (uint.TryParse(type, out dataType))
            {

                switch (dataType)
                {
                    case SparkplugB.DataTypes.Int8:
                        sbyte int8Val;
                        if (sbyte.TryParse(value, out int8Val)) return int8Val;
                        break;
                    case SparkplugB.DataTypes.Int16:
                        short int16Val;
                        if (short.TryParse(value, out int16Val)) return int16Val;
                        break;
                    case SparkplugB.DataTypes.Int32:
                        int int32Val;
                        if (int.TryParse(value, out int32Val)) return int32Val;
                        break;
                    case SparkplugB.DataTypes.Int64:
                        long int64Val;
                        if (long.TryParse(value, out int64Val)) return int64Val;
                        break;
                    case SparkplugB.DataTypes.UInt8:
                        byte uint8Val;
                        if (byte.TryParse(value, out uint8Val)) return uint8Val;
                        break;
                    case SparkplugB.DataTypes.UInt16:
                        ushort uint16Val;
                        if (ushort.TryParse(value, out uint16Val)) return uint16Val;
                        break;
                    case SparkplugB.DataTypes.UInt32:
                        uint uint32Val;
                        if (uint.TryParse(value, out uint32Val)) return uint32Val;
                        break;
                    case SparkplugB.DataTypes.UInt64:
                        ulong uint64Val;
                        if (ulong.TryParse(value, out uint64Val)) return uint64Val;
                        break;
                    case SparkplugB.DataTypes.Float:
                        float fVal;
                        if (float.TryParse(value, out fVal)) return fVal;
                        break;
                    case SparkplugB.DataTypes.Double:
                        double dVal;
                        if (double.TryParse(value, out dVal)) return dVal;
                        break;
                    case SparkplugB.DataTypes.Boolean:
                        bool bVal;
                        if (bool.TryParse(value, out bVal)) return bVal;
                        break;
                    case SparkplugB.DataTypes.DateTime:
                        DateTime dtVal;
                        if (DateTime.TryParse(value, out dtVal)) return dtVal;
                        break;
                    default:
                        // String, Text, UUID and every other code without a numeric parser return
                        // the text unchanged.
                        return value;
                }
            }
            return value;
        }

        /// <summary>
        /// Wraps one string in a single-metric XML payload with String data type, no name and no
        /// Sequence, and encodes it; any failure is logged and rethrown as a new Exception carrying
        /// the inner message text.
        /// </summary>
        public static byte[] StringEncode(string message, string topic)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");

                payload.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                XmlElement metric = doc.CreateElement("Metric");

                metric.SetAttribute(SparkplugB.AttributeTypes.Timestamp, SparkplugB.GetTimestamp().ToString());

                metric.SetAttribute(SparkplugB.AttributeTypes.DataType, SparkplugB.DataTypes.String.ToString());
                metric.SetAttribute(SparkplugB.AttributeTypes.Value, message);

                payload.AppendChild(metric);

                return ProtobufServerManager.Encode(payload, topic);
            }
            catch (Exception exception)
            {
                WriteLog(exception);

                throw new Exception("WCF Exception: SparkplugB Decode (4.5 Application): " + exception.Message);
            }
        }

        /// <summary>
        /// Non-polling overload for EItems.
        /// </summary>
        public static byte[] Encode(IEnumerable<EItem> items, string topic)
        {
            return Encode(items, false, topic);
        }

        /// <summary>
        /// If GeneratePayload fails it returns null, and the XmlElement overload then returns null
        /// bytes instead of throwing.
        /// </summary>
        public static byte[] Encode(IEnumerable<EItem> items, bool poll, string topic)
        {
            return Encode(GeneratePayload(items, poll), topic);
        }

        /// <summary>
        /// Container path through GeneratePayload; each call advances Sequence.
        /// </summary>
        public static byte[] Encode(IEnumerable<ItemContainer> items, string topic)
        {
            return Encode(GeneratePayload(items), topic);
        }

        /// <summary>
        /// A null payload returns null rather than throwing, which lets a failed payload builder
        /// pass straight through; an encoder failure is logged and rethrown wrapped.
        /// </summary>
        public static byte[] Encode(XmlElement payload, string topic)
        {
            try
            {
                if (payload == null)
                    return null;

                return ProtobufServerManager.Encode(payload, topic);
            }
            catch (Exception exception)
            {
                WriteLog(exception);

                throw new Exception("WCF Exception: SparkplugB Encode (4.5 Application): " + exception.Message);
            }
        }

        /// <summary>
        /// Unlike the XmlElement overload, a null string is an error; the exception thrown here is
        /// caught by the method's own catch, logged, and rethrown wrapped.
        /// </summary>
        public static byte[] Encode(string payload, string topic)
        {
            try
            {
                if (payload == null)
                    throw new Exception("SparkplugB Encode : payload cannot be null");

                return ProtobufServerManager.Encode(payload, topic);
            }
            catch (Exception exception)
            {
                WriteLog(exception);

                throw new Exception("WCF Exception: SparkplugB Encode (4.5 Application): " + exception.Message);
            }
        }

        /// <summary>
        /// Pulls the raw bytes and topic from the packet; the topic is passed to the decoder along
        /// with the bytes.
        /// </summary>
        public static XmlElement Decode(MQTT_Library.MQTT.PublishPacket packet)
        {
            return SparkplugB.Decode(packet.Payload(), packet.Topic);
        }

        /// <summary>
        /// Returns the decoded payload as XML; null input and decoder failures are logged and
        /// rethrown as wrapped exceptions.
        /// </summary>
        public static XmlElement Decode(byte[] payload, string topic)
        {
            try
            {
                if (payload == null)
                    throw new Exception("SparkplugB Decode : payload cannot be null");

                return ProtobufServerManager.Decode(payload, topic);
            }
            catch (Exception exception)
            {
                WriteLog(exception);

                throw new Exception("WCF Exception: SparkplugB Encode (4.5 Application): " + exception.Message);
            }
        }

        /// <summary>
        /// Packet convenience overload of StringDecode.
        /// </summary>
        public static string StringDecode(MQTT_Library.MQTT.PublishPacket packet)
        {
            return SparkplugB.StringDecode(packet.Payload(), packet.Topic);
        }

        /// <summary>
        /// Returns the Value attribute of the first child of the decoded payload, the layout that
        /// StringEncode writes; any failure, including a payload with no children, is logged and
        /// gives null.
        /// </summary>
        public static string StringDecode(byte[] payload, string topic)
        {
            try
            {
                return (ProtobufServerManager.Decode(payload, topic).ChildNodes[0] as XmlElement).GetAttribute("Value");
            }

            catch (Exception exception)
            {
                WriteLog(exception);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Uses local time with dashes in place of ':' so the name is valid on file systems that
        /// reject colons, e.g. prefix "Data" gives "Data " followed by the timestamp and ".csv".
        /// </summary>
        public static string CreateArchiveFileName(string prefix)
        {
            return prefix + " " + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss") + ".csv";
        }

        #endregion

        #region STATE messages

        /// <summary>
        /// A STATE topic has no namespace and only two levels, "STATE/host", so GetMessageType
        /// returns an empty string for it.
        /// </summary>
        public static string WriteStateTopic(string scada_host_id)
        {
            return string.Format("{0}/{1}", SparkplugB.MessageTypes.STATE, scada_host_id);
        }

        /// <summary>
        /// Takes the last '/' level; a topic without '/' returns the whole string, and a null topic
        /// throws.
        /// </summary>
        public static string GetScadaHostIdentifier(string topic)
        {
            return topic.Split('/').LastOrDefault();
        }

        /// <summary>
        /// Formats the status code with its ToString and trims it through the string overload.
        /// </summary>
        public static string TrimStatusCodeOLD(StatusCode status_code)
        {
            return SparkplugB.TrimStatusCodeOLD(status_code.ToString());
        }

        /// <summary>
        /// Keeps the text after the last '[' and drops its final character, e.g. "abc [xyz]" gives
        /// "xyz". Without '[' it just drops the last character, and an empty string makes Remove
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static string TrimStatusCodeOLD(string status_code)
        {
            string[] tokens = status_code.Split('[');

            return tokens.LastOrDefault().Remove(tokens.LastOrDefault().Count() - 1, 1);
        }

        #endregion

        #region Logs Stuff

        /// <summary>
        /// Resolved lazily on the first WriteLog call and reused for the rest of the process.
        /// </summary>
        static string LogPath { get; set; }

        /// <summary>
        /// Frame 1 of a new stack trace is the method that called WriteLog, so the log line names
        /// the method that caught the exception, followed by the exception's type name and message.
        /// </summary>
        public static void WriteLog(Exception exception)
        {
            //[DateTime] | Name | Type | Message
            WriteLog("[ERROR] : {0} : {1} : {2}", new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message);
        }

        /// <summary>
        /// Every failure while logging, from a bad format string to an IO error, is swallowed, so
        /// WriteLog never throws to its callers.
        /// </summary>
        public static void WriteLog(string format, params object[] obj)
        {
            try
            {
                // A params call with no arguments passes an empty array, not null, so
                // string.Format still runs and stray braces in a plain message raise a
                // FormatException, which the catch swallows.
                string message = obj == null ? format : string.Format(format, obj);

                //only set it once per session
                if (string.IsNullOrEmpty(LogPath))
                    LogPath = SparkplugB.GetLogPath();

                #region Write Log

                // Appending with FileShare.ReadWrite lets other handles read or write the same log
                // file while this entry is written.
                using (FileStream stream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        message = DateTime.Now.ToString() + " | ";

                        message += obj != null ? string.Format(format, obj) : format;
                        writer.WriteLine(message);
                        // Each entry is echoed to the console as well as written to the file.
                        System.Console.WriteLine(message);
                    }
                }

                #endregion
            }
            catch (Exception) { }

            return;
        }

        #region static string GetLogPath()
        /// <summary>
        /// Puts the log file under a folder beside the assembly's parent directory. For an assembly
        /// at C:\App\bin\Resources.dll, CodeBase gives a file URI whose unescaped path gives the
        /// directory C:\App\bin, its parent C:\App, and the relative folder is combined with that;
        /// the directory is created and the file is named SparkplugB.log.
        /// </summary>
        static string GetLogPath()
        {
            #region Default Path
            string path = System.IO.Path.Combine("Log Files", "OPC Expert MQTT Server");
            #endregion

            #region Resolve relative to the assembly location
            // The default path is relative, so this branch always runs with the default value; a
            // rooted path would be used as is.
            if (!System.IO.Path.IsPathRooted(path))
            {
                #region Get the location of the executing assembly in path free notation
                string location = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(location);
                string local_path = Uri.UnescapeDataString(uri.Path);
                #endregion

                #region Get the directory the assembly is in
                string parent_folder = System.IO.Path.GetDirectoryName(local_path);
                #endregion

                #region Get the parent of that directory
                parent_folder = System.IO.Directory.GetParent(parent_folder).FullName;
                #endregion

                #region Resolve the relative log path
                path = System.IO.Path.Combine(parent_folder, path);
                #endregion
            }
            #endregion

            #region Create Log Directory
            // CreateDirectory does nothing if the folder exists, so repeated calls are harmless.
            System.IO.Directory.CreateDirectory(path);
            #endregion

            #region Point to the Log file
            return System.IO.Path.Combine(path, typeof(SparkplugB).Name + ".log");
            #endregion
        }
        #endregion

        #endregion

        #region In Proc Methods

        #region String Message Test Methods

        /// <summary>
        /// Parses raw bytes into a protobuf Payload; malformed input throws from the protobuf
        /// parser, since there is no catch here.
        /// </summary>
        public static Proto.Payload InProcStringDecode(byte[] buffer)
        {
            return Proto.Payload.Parser.ParseFrom(buffer);
        }

        /// <summary>
        /// Returns the first metric that holds a string value, matching the single metric
        /// InProcStringEncode writes, or null when none holds one.
        /// </summary>
        public static string InProcStringDecode(Proto.Payload payload)
        {
            foreach (Proto.Payload.Types.Metric metric in payload.Metrics)
                if (metric.HasStringValue)
                    return metric.StringValue;

            return null;
        }


        /// <summary>
        /// Protobuf counterpart of StringEncode: one unnamed String metric with timestamps and no
        /// Seq, leaving the counters untouched.
        /// </summary>
        public static Proto.Payload InProcStringEncode(string value)
        {
            Proto.Payload payload = new Proto.Payload() { Timestamp = GetTimestamp() };
            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric() { Timestamp = GetTimestamp(), Datatype = DataTypes.String, StringValue = value };

            payload.Metrics.Add(metric);

            return payload;
        }
        #endregion

        #region Required Topic and Payload Methods

        /// <summary>
        /// Protobuf counterpart of WriteRebirthPayload, with the same NCMD/DCMD choice of metric
        /// name and a null result for any other message type.
        /// </summary>
        public static Proto.Payload InProcEncodeRebirthPayload(string topic)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Timestamp = SparkplugB.GetTimestamp();

            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();

            string message_type = GetMessageType(topic);

            if (message_type == SparkplugB.MessageTypes.NCMD)
                metric.Name = SparkplugB.NodeControls.Rebirth;

            else if (message_type == SparkplugB.MessageTypes.DCMD)
                metric.Name = SparkplugB.DeviceControls.Rebirth;

            else return null;

            metric.Timestamp = SparkplugB.GetTimestamp();

            metric.Datatype = SparkplugB.DataTypes.Boolean;

            metric.BooleanValue = true;

            payload.Metrics.Add(metric);

            return payload;
        }
        
        /// <summary>
        /// Unlike the XML GenerateNDEATH_Payload, this advances both Sequence and BdSequence, and
        /// the bdSeq metric carries the value from before the increment in LongValue.
        /// </summary>
        public static Proto.Payload InProcEncodeNDeathPayload()
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = GetTimestamp();

            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();
            metric.Name = SparkplugB.BdSequenceName;
            metric.Timestamp = GetTimestamp();
            metric.Datatype = DataTypes.UInt64;
            metric.LongValue = SparkplugB.BdSequence++;

            payload.Metrics.Add(metric);

            return payload;
        }

        /// <summary>
        /// Built the same way as the node death payload, so a device death here also carries a
        /// bdSeq metric and advances both counters, unlike the metric-free XML
        /// GenerateDDEATH_Payload.
        /// </summary>
        public static Proto.Payload InProcEncodeDDeathPayload()
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = GetTimestamp();

            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();
            metric.Name = SparkplugB.BdSequenceName;
            metric.Timestamp = GetTimestamp();
            metric.Datatype = DataTypes.UInt64;
            metric.LongValue = SparkplugB.BdSequence++;

            payload.Metrics.Add(metric);

            return payload;
        }
        #endregion

        #region Metric Encode Methods
        /// <summary>
        /// Builds a snapshot metric by metric from EItems: name, value, quality or status,
        /// timestamp, data type, alias, and ItemID and UserFriendlyName properties. With no_value
        /// set, quality and status are skipped and so is the virtual-input fallback, but
        /// SetMetricValue still stores the value.
        /// </summary>
        public static Proto.Payload InProcEncodeSnapshotOLD(IEnumerable<EItem> items, bool no_value = false)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = SparkplugB.GetTimestamp();

            foreach (EItem item in items)
            {
                Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();

                if (item is MqttItem)
                    metric.Name = String.IsNullOrEmpty((item as MqttItem).PublishName) ? item.UserFriendlyName : (item as MqttItem).PublishName;

                object value;

                // Exactly one buffered value is dequeued and used, so the call consumes it; any
                // other count leaves the buffer alone and reads the current properties.
                if (item.BufferedValues.Count == 1)
                {
                    ItemVQT vqt = item.BufferedValues.Dequeue();

                    value = vqt.Value;

                    // If the value isn't supposed to be included in the payload (like during a death event)
                    // don't composite a quality property on the metric
                    if (!no_value)
                        SetMetricQuality(metric, vqt.StatusCode);

                    SetMetricTimestamp(metric, vqt.SourceTimeStamp);
                }
                else
                {
                    value = item.Properties.Value;

                    // If the value isn't supposed to be included in the payload (like during a death event)
                    // don't composite a quality property on the metric
                    if (!no_value)
                    {
                        if (item.Properties.UseStatusCode)
                        {
                            SetMetricStatusCode(metric, item.Properties.StatusCode.Code);
                        }

                        else
                        {
                            if (item.Properties.GetQualityDescription() != ItemProperties.QualityDescription.Good)
                                SetMetricQuality(metric, item.Properties.GetQuality());
                        }
                    }

                    SetMetricTimestamp(metric, item.Properties.SourceTimestamp);
                }

                //If the item resource doesn't specify a Datatype then rely on the value's type.

                if (item.Properties.DataType == null && value != null)
                    SetMetricDataType(metric, value.GetType());
                else
                    SetMetricDataType(metric, item.Properties.DataType);
                
                SetMetricAlias(metric, item.Alias);

                // If no value has been set try to check if the item is a port to a sub item, if so set
                // the sub item's value as this one since it could have intialized to 0/null 
                if (!no_value)
                {
                    // A null value, or one whose text is empty, is replaced with the first input
                    // item's value when the item's Tag is a virtual item whose first input is an
                    // EItem.
                    if (value == null || string.IsNullOrEmpty(value.ToString()))
                    {
                        EVirtualItem virtual_item = item.Tag as EVirtualItem;

                        // InputItems[0] throws on an empty input list; nothing here catches it, so
                        // it reaches the caller.
                        if (virtual_item != null && virtual_item.InputItems[0] as EItem != null)
                        {
                            value = (virtual_item.InputItems[0] as EItem).Properties.Value;
                        }
                    }
                }

                SetMetricValue(metric, value);

                SetMetricItemID(metric, item);

                SetMetricUserFriendlyName(metric, item);

                payload.Metrics.Add(metric);
            }

            return payload;
        }


        /// <summary>
        /// Builds a snapshot by converting each item with ISparkplugBExtensions.ParseAsMetric,
        /// advancing Sequence once per payload. With no_value set the metric's value is cleared;
        /// otherwise a missing value falls back to the first input of a virtual item.
        /// </summary>
        public static Proto.Payload InProcEncodeSnapshot(IEnumerable<EItem> items, bool no_value = false)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = SparkplugB.GetTimestamp();

            foreach (EItem item in items)
            {
                Proto.Payload.Types.Metric metric = ISparkplugBExtensions.ParseAsMetric(item);

                // If the value isn't supposed to be included in the payload (like during a death event)
                // don't composite a value on the metric
                if (no_value)
                {
                    metric.ClearValue();
                }
                else
                {
                    // If no value has been set try to check if the item is a port to a sub item, if so set
                    // the sub item's value as this one since it could have intialized to 0/null 
                    if (item.Properties.Value == null)
                    {
                        EVirtualItem virtual_item = item.Tag as EVirtualItem;

                        //fail check for event created items, where input item is null
                        if (virtual_item != null && virtual_item.InputItems.FirstOrDefault() as EItem != null)
                        {
                            EItem temp = virtual_item.InputItems.FirstOrDefault() as EItem;

                            SetMetricValue(metric, temp.Properties.Value);
                        }

                    }
                }

                payload.Metrics.Add(metric);
            }

            return payload;
        }

        /// <summary>
        /// Converts each item with ParseAsMetric into one payload with Seq and Timestamp; no
        /// fallback or value clearing is applied.
        /// </summary>
        public static Proto.Payload InProcEncodePayload(IEnumerable<EItem> items)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = SparkplugB.GetTimestamp();

            foreach (EItem item in items)
            {
                Proto.Payload.Types.Metric metric = ISparkplugBExtensions.ParseAsMetric(item);

                payload.Metrics.Add(metric);
            }

            return payload;
        }

        /// <summary>
        /// Each container becomes a metric through ParseAsMetric. The collection is enumerated up
        /// to three times (foreach, Any, FirstOrDefault), so a lazily computed sequence should
        /// yield the same items each time.
        /// </summary>
        public static Proto.Payload InProcEncodePayload(IEnumerable<ItemContainer> containers)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = SparkplugB.GetTimestamp();

            foreach (ItemContainer container in containers)
            {
                payload.Metrics.Add(ISparkplugBExtensions.ParseAsMetric(container));
            }

            #region Message ID Stuff
            if (containers.Any())
            {
                // Only the first container's MessageID is used; a value of 0 or more is written
                // into the payload Body as UTF-8 decimal text, e.g. 42 becomes the bytes of "42",
                // and negative IDs leave Body unset.
                int msg_id = containers.FirstOrDefault().MessageID;

                if (msg_id >= 0)
                {
                    payload.Body = Google.Protobuf.ByteString.CopyFromUtf8(msg_id.ToString());
                }
            }
            #endregion

            return payload;
        }

        /// <summary>
        /// Builds command metrics directly from containers with per-type unboxing. A cast fails
        /// with InvalidCastException unless the boxed value has exactly the expected type, and
        /// nothing here catches it, so the exception reaches the caller.
        /// </summary>
        public static Proto.Payload InProcEncodeCommandPayload(IEnumerable<ItemContainer> containers)
        {
            Proto.Payload payload = new Proto.Payload();

            payload.Seq = SparkplugB.Sequence++;

            payload.Timestamp = SparkplugB.GetTimestamp();

            foreach (ItemContainer container in containers)
            {
                Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();

                #region Set Sequential Metric Timestamp from ItemContainer SourceTimestamp

                // ToUniversalTime treats Unspecified as local time, unlike the XML builders, which
                // treat Unspecified as UTC.
                metric.Timestamp = SparkplugB.ConvertTimestamp(container.SourceTimeStamp.ToUniversalTime());
                #endregion

                #region Set Sequential Metric Alias from Item Alias

                ulong temp;

                // Only an alias that parses as an unsigned integer is set; a null or non-numeric
                // alias leaves the metric without one.
                if (ulong.TryParse(container.Item.Alias, out temp))
                {
                    metric.Alias = temp;
                }

                #endregion

                #region Set Sequential Metric Name from Item 

                MqttItem item = container.Item as MqttItem;

                if (item != null)
                    metric.Name = String.IsNullOrEmpty(item.PublishName) ? item.UserFriendlyName : item.PublishName;

                #endregion

                #region Set Metric Datatype from ItemContainer or Item Datatype

                // With no declared type, the value's runtime type picks the code, e.g. a boxed
                // double gives 10.
                if (container.Item.Properties.DataType == null && container.Value != null)
                    metric.Datatype = SparkplugB.ConvertToSparkplugBType(container.Value.GetType());

                else
                    metric.Datatype = SparkplugB.ConvertToSparkplugBType(container.Item.Properties.DataType);

                #endregion

                #region Set Metric Value

                if (container.Value == null)
                {
                    metric.IsNull = true;
                    continue; // A null value leaves the metric out of the payload
                }
                else
                {
                    // A data type without a case here (the null marker uint.MaxValue, or higher
                    // codes) leaves the value fields empty while the metric is still added.
                    switch (metric.Datatype)
                    {
                        case SparkplugB.DataTypes.Int8:
                            // Signed values are stored as their two's-complement bit pattern: an
                            // sbyte of -1 becomes IntValue 4294967295, and GetMetricValue's
                            // (SByte) cast turns it back into -1.
                            metric.IntValue = (uint)(sbyte)container.Value;
                            break;
                        case SparkplugB.DataTypes.Int16:
                            metric.IntValue = (uint)(short)container.Value;
                            break;
                        case SparkplugB.DataTypes.Int32:
                            metric.IntValue = (uint)(int)container.Value;
                            break;
                        case SparkplugB.DataTypes.UInt8:
                            metric.IntValue = (uint)(byte)container.Value;
                            break;
                        case SparkplugB.DataTypes.UInt16:
                            metric.IntValue = (uint)(ushort)container.Value;
                            break;
                        case SparkplugB.DataTypes.UInt32:
                            metric.IntValue = (uint)container.Value;
                            break;
                        case SparkplugB.DataTypes.Int64:
                            // The Int64 case keeps the bit pattern the same way: -1L becomes
                            // LongValue 18446744073709551615.
                            metric.LongValue = (ulong)(long)container.Value;
                            break;
                        case SparkplugB.DataTypes.UInt64:
                            metric.LongValue = (ulong)container.Value;
                            break;
                        case SparkplugB.DataTypes.Boolean:
                            metric.BooleanValue = (bool)container.Value;
                            break;
                        case SparkplugB.DataTypes.Double:
                            metric.DoubleValue = (double)container.Value;
                            break;
                        case SparkplugB.DataTypes.Float:
                            metric.FloatValue = (float)container.Value;
                            break;
                        case SparkplugB.DataTypes.String:
                        case SparkplugB.DataTypes.DateTime:
                        case SparkplugB.DataTypes.Text:
                            // DateTime values go out as ToString text, which follows the current
                            // culture.
                            metric.StringValue = container.Value.ToString();
                            break;
                    }
                }
                #endregion

                #region Set Metric Transient Status

                // Historical and Transient flags are copied only from MqttItemContainer, and left
                // unset otherwise.
                MqttItemContainer item_container = container as MqttItemContainer;

                if (item_container != null)
                {
                    metric.IsHistorical = item_container.IsHistorical;
                    metric.IsTransient = item_container.IsTransient;
                }

                #endregion

                payload.Metrics.Add(metric);
            }

            #region Message ID Stuff
            // Same message ID handling as InProcEncodePayload: the first container's non-negative
            // MessageID goes into Body as text.
            if (containers.Any())
            {
                int msg_id = containers.FirstOrDefault().MessageID;

                if (msg_id >= 0)
                {
                    payload.Body = Google.Protobuf.ByteString.CopyFromUtf8(msg_id.ToString());
                }
            }
            #endregion

            return payload;
        }

        #endregion 
        #endregion 

        #region Metric Methods

        /// <summary>
        /// Decides whether GetMetricValue has a typed field to read. IsNull wins; each known type
        /// accepts its own field (and a wider or narrower sibling), and a miss falls through to
        /// HasStringValue, so an Int32 metric holding only a string value still counts. Unknown
        /// data types always give false.
        /// </summary>
        public static bool MetricHasValue(Proto.Payload.Types.Metric metric)
        {
            if (metric.IsNull) return false;

            switch (metric.Datatype)
            {
                case SparkplugB.DataTypes.Int8:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.Int16:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.Int32:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.Int64:
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.UInt8:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.UInt16:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.UInt32:
                    if (metric.HasIntValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.UInt64:
                    if (metric.HasLongValue) return true;
                    if (metric.HasLongValue) return true;
                    break;
                case SparkplugB.DataTypes.Boolean:
                    if (metric.HasBooleanValue) return true;
                    break;
                case SparkplugB.DataTypes.Double:
                    if (metric.HasDoubleValue) return true;
                    if (metric.HasFloatValue) return true;
                    break;
                case SparkplugB.DataTypes.Float:
                    if (metric.HasFloatValue) return true;
                    if (metric.HasDoubleValue) return true;
                    break;
                case SparkplugB.DataTypes.String:
                case SparkplugB.DataTypes.DateTime:
                case SparkplugB.DataTypes.Text:

                    if (metric.HasStringValue) return true;
                    break;
                default:
                    return false;
            }
            return metric.HasStringValue;
        }

        /// <summary>
        /// Combines the presence check with the read, so callers get false rather than a null from
        /// an absent field.
        /// </summary>
        public static bool TryGetMetricValue(Proto.Payload.Types.Metric metric, out object value)
        {
            value = null;

            if (!MetricHasValue(metric)) return false;

            value = GetMetricValue(metric);

            return true;
        }

        /// <summary>
        /// Reads the value as the CLR type for its data type. Narrowing casts undo the bit-pattern
        /// storage (IntValue 4294967295 as Int8 gives -1), and string fallbacks use System.Convert
        /// with the current culture, which throws on text that cannot be converted.
        /// </summary>
        public static object GetMetricValue(Proto.Payload.Types.Metric metric)
        {
            if (metric.IsNull)
                return null;

            switch (metric.Datatype)
            {
                case SparkplugB.DataTypes.Int8:
                    if (metric.HasIntValue) return (SByte)metric.IntValue;
                    if (metric.HasLongValue) return (SByte)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToSByte(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.Int16:
                    if (metric.HasIntValue) return (Int16)metric.IntValue;
                    if (metric.HasLongValue) return (Int16)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToInt16(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.Int32:
                    if (metric.HasIntValue) return (Int32)metric.IntValue;
                    if (metric.HasLongValue) return (Int32)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToInt32(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.Int64:
                    if (metric.HasLongValue) return (Int64)metric.LongValue;
                    if (metric.HasLongValue) return (Int64)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToInt64(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.UInt8:
                    if (metric.HasIntValue) return (Byte)metric.IntValue;
                    if (metric.HasLongValue) return (Byte)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToByte(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.UInt16:
                    if (metric.HasIntValue) return (UInt16)metric.IntValue;
                    if (metric.HasLongValue) return (UInt16)metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToUInt16(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.UInt32:
                    if (metric.HasIntValue) return metric.IntValue;
                    // A UInt32 metric can return either a uint or a ulong, depending on which
                    // field was filled.
                    if (metric.HasLongValue) return metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToUInt32(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.UInt64:
                    if (metric.HasLongValue) return metric.LongValue;
                    if (metric.HasLongValue) return metric.LongValue;
                    if (metric.HasStringValue) return System.Convert.ToUInt64(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.Boolean:
                    if (metric.HasBooleanValue) return metric.BooleanValue;
                    if (metric.HasStringValue) return System.Convert.ToBoolean(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.Double:
                    if (metric.HasDoubleValue) return metric.DoubleValue;
                    if (metric.HasFloatValue) return metric.FloatValue;
                    break;
                case SparkplugB.DataTypes.Float:
                    // Float returns a double through a text round trip, so 0.1f comes back as 0.1
                    // rather than 0.100000001490116.
                    if (metric.HasFloatValue) return System.Convert.ToDouble(metric.FloatValue.ToString());
                    if (metric.HasDoubleValue) return System.Convert.ToDouble(metric.DoubleValue.ToString());
                    if (metric.HasStringValue) return System.Convert.ToDouble(metric.StringValue);
                    break;
                case SparkplugB.DataTypes.String:
                case SparkplugB.DataTypes.DateTime:
                case SparkplugB.DataTypes.Text:
                    if (metric.HasStringValue) return metric.StringValue;
                    break;
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Finds the Quality key in the parallel Keys/Values lists and reads its value either as an
        /// integer or as numeric text; when no usable entry exists the result is 192.
        /// </summary>
        public static uint GetMetricQuality(Proto.Payload.Types.Metric metric)
        {
            if (metric.Properties != null)
            {
                int index = metric.Properties.Keys.IndexOf(SparkplugB.AttributeTypes.Quality);

                if (index >= 0)
                {
                    if (metric.Properties.Values[index].HasIntValue)
                    {
                        return metric.Properties.Values[index].IntValue;
                    }
                    else if (metric.Properties.Values[index].HasStringValue)
                    {
                        uint quality_val;

                        if (uint.TryParse(metric.Properties.Values[index].StringValue, out quality_val))
                        {
                            return quality_val;
                        }
                    }

                }
            }

            // Basically assume a good quality if there was no quality property provided.
            return 192;
        }

        /// <summary>
        /// Same lookup as GetMetricQuality for the StatusCode key; when no usable entry exists it
        /// returns StatusCodes.Good from the OPC UA library.
        /// </summary>
        public static uint GetMetricStatusCode(Proto.Payload.Types.Metric metric)
        {
            if (metric.Properties != null)
            {
                int index = metric.Properties.Keys.IndexOf(SparkplugB.AttributeTypes.StatusCode);

                if (index >= 0)
                {
                    if (metric.Properties.Values[index].HasIntValue)
                    {
                        return metric.Properties.Values[index].IntValue;
                    }
                    else if (metric.Properties.Values[index].HasStringValue)
                    {
                        uint value;

                        if (uint.TryParse(metric.Properties.Values[index].StringValue, out value))
                        {
                            return value;
                        }
                    }

                }
            }

            // Basically assume a good status if there was no status code property provided.
            return StatusCodes.Good;
        }

        /// <summary>
        /// Converts the metric's millisecond Timestamp to a UTC DateTime; a metric without a
        /// timestamp reads as 0, which is the Unix epoch.
        /// </summary>
        public static DateTime GetMetricTimestamp(Proto.Payload.Types.Metric metric)
        {
            return SparkplugB.ParsePayloadTimestamp(metric.Timestamp);
        }

        /// <summary>
        /// Returns the ItemID property only when it holds a string value, otherwise null.
        /// </summary>
        public static string GetMetricItemID(Proto.Payload.Types.Metric metric)
        {
            if (metric.Properties != null)
            {
                int index = metric.Properties.Keys.IndexOf(AttributeTypes.ItemID);

                if (index >= 0 && metric.Properties.Values[index].HasStringValue)
                {
                    return metric.Properties.Values[index].StringValue;
                }
            }

            return null;
        }

        /// <summary>
        /// MQTT items contribute their OriginalItemID; any other item contributes the identifier
        /// from Extensions.Extensions.GetItemIdentifier.
        /// </summary>
        public static void SetMetricItemID(Proto.Payload.Types.Metric metric, EItem item)
        {
            MqttItem specific_item = item as MqttItem;
            
            if (specific_item != null)
            {
                SetMetricItemID(metric, specific_item.OriginalItemID);
            }
            else
            {
                SetMetricItemID(metric, Extensions.Extensions.GetItemIdentifier(item));
            }
        }

        /// <summary>
        /// Creates the PropertySet when it is missing, and adds the key and its value together so
        /// their indexes stay matched. An existing ItemID is kept, not overwritten, so the first
        /// caller's value wins.
        /// </summary>
        public static void SetMetricItemID(Proto.Payload.Types.Metric metric, string id)
        {
            metric.Properties = metric.Properties ?? new Proto.Payload.Types.PropertySet();
            if (!metric.Properties.Keys.Contains(AttributeTypes.ItemID))
            {
                metric.Properties.Keys.Add(AttributeTypes.ItemID);

                Proto.Payload.Types.PropertyValue value = new Proto.Payload.Types.PropertyValue() { Type = SparkplugB.DataTypes.String, StringValue = id };

                metric.Properties.Values.Add(value);
            }
        }

        /// <summary>
        /// Same lookup pattern as GetMetricItemID, for the UserFriendlyName key.
        /// </summary>
        public static string GetMetricUserFriendlyName(Proto.Payload.Types.Metric metric)
        {
            if (metric.Properties != null)
            {
                int index = metric.Properties.Keys.IndexOf(AttributeTypes.UserFriendlyName);

                if (index >= 0 && metric.Properties.Values[index].HasStringValue)
                {
                    return metric.Properties.Values[index].StringValue;
                }
            }

            return null;
        }

        /// <summary>
        /// MQTT items use the publish name with the friendly name as fallback; other resources
        /// always use UserFriendlyName, and a null resource throws.
        /// </summary>
        public static void SetMetricName(Proto.Payload.Types.Metric metric, Resource resource)
        {
            MqttItem specific_item = resource as MqttItem;

            if (specific_item != null)
            {
                metric.Name = String.IsNullOrEmpty(specific_item.PublishName) ? specific_item.UserFriendlyName : specific_item.PublishName;
            }
            else
            {
                metric.Name = resource.UserFriendlyName;
            }
        }

        /// <summary>
        /// Passes the item's UserFriendlyName to the string overload.
        /// </summary>
        public static void SetMetricUserFriendlyName(Proto.Payload.Types.Metric metric, EItem item)
        {
            SetMetricUserFriendlyName(metric, item.UserFriendlyName);
        }

        /// <summary>
        /// Like SetMetricItemID, it adds the property only once and never replaces an existing
        /// name.
        /// </summary>
        public static void SetMetricUserFriendlyName(Proto.Payload.Types.Metric metric, string name)
        {
            metric.Properties = metric.Properties ?? new Proto.Payload.Types.PropertySet();

            if (!metric.Properties.Keys.Contains(AttributeTypes.UserFriendlyName))
            {
                metric.Properties.Keys.Add(AttributeTypes.UserFriendlyName);

                Proto.Payload.Types.PropertyValue value = new Proto.Payload.Types.PropertyValue() { Type = SparkplugB.DataTypes.String, StringValue = name };

                metric.Properties.Values.Add(value);
            }
        }

        /// <summary>
        /// Unlike the ItemID and name setters, this updates an existing StatusCode entry in place,
        /// so calling it twice keeps one key holding the latest code.
        /// </summary>
        static void SetMetricStatusCode(Proto.Payload.Types.Metric metric, uint code)
        {
            metric.Properties = metric.Properties ?? new Proto.Payload.Types.PropertySet();

            if (!metric.Properties.Keys.Contains(AttributeTypes.StatusCode))
            {
                metric.Properties.Keys.Add(AttributeTypes.StatusCode);

                Proto.Payload.Types.PropertyValue value = new Proto.Payload.Types.PropertyValue() { Type = SparkplugB.DataTypes.UInt32, IntValue = code };

                metric.Properties.Values.Add(value);
            }
            else
            {
                metric.Properties.Values[metric.Properties.Keys.IndexOf(AttributeTypes.StatusCode)].IntValue = code;
            }
        }

        /// <summary>
        /// Add-or-update for Quality, with the same index pairing as SetMetricStatusCode, so
        /// repeated calls keep one entry.
        /// </summary>
        static void SetMetricQuality(Proto.Payload.Types.Metric metric, uint quality)
        {
            metric.Properties = metric.Properties ?? new Proto.Payload.Types.PropertySet();

            if (!metric.Properties.Keys.Contains(AttributeTypes.Quality))
            {
                metric.Properties.Keys.Add(AttributeTypes.Quality);

                Proto.Payload.Types.PropertyValue value = new Proto.Payload.Types.PropertyValue() { Type = SparkplugB.DataTypes.UInt32, IntValue = quality };

                metric.Properties.Values.Add(value);
            }
            else
            {
                metric.Properties.Values[metric.Properties.Keys.IndexOf(AttributeTypes.Quality)].IntValue = quality;
            }
        }

        /// <summary>
        /// Returns whether the value could be stored for the metric's data type, so Datatype must
        /// already be set; a data type with no case here stores nothing yet still returns true. A
        /// null value marks the metric IsNull and returns true.
        /// </summary>
        static bool SetMetricValue(Proto.Payload.Types.Metric metric, object value)
        {
            try
            {
                // If the value was null, declare this as a null metric.
                if (value == null)
                {
                    metric.IsNull = true;
                    return true;
                }

                // An empty string representation also makes this a null metric.
                string temp = value.ToString();

                if (string.IsNullOrEmpty(temp))
                {
                    // IsNull is set either way; codes from String (12) upward, including DateTime
                    // and Text, accept an empty value, while numeric and Boolean types report
                    // false, e.g. an Int32 metric given "" returns false.
                    metric.IsNull = true;

                    // String-like types accept the empty value, numeric types report failure.
                    if (metric.Datatype >= DataTypes.String)
                        return true;

                    return false;
                }

                switch (metric.Datatype)
                {
                    // A string is parsed as int and stored as its bit pattern ("-1" becomes
                    // 4294967295); any other type goes through Convert.ToUInt32, which throws
                    // OverflowException for negatives, e.g. a boxed int -5 on an Int16 metric, and
                    // the catch turns that into false.
                    case SparkplugB.DataTypes.Int8:
                        if (value is SByte)
                            metric.IntValue = (uint)(SByte)value;

                        else if (value is string && int.TryParse((string)value, out int cast_int08))
                            metric.IntValue = (uint)cast_int08;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    case SparkplugB.DataTypes.Int16:
                        if (value is Int16)
                            metric.IntValue = (uint)(Int16)value;

                        else if (value is string && int.TryParse((string)value, out int cast_int16))
                            metric.IntValue = (uint)cast_int16;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    case SparkplugB.DataTypes.Int32:
                        if (value is Int32)
                            metric.IntValue = (uint)(Int32)value;

                        else if (value is string && int.TryParse((string)value, out int cast_int32))
                            metric.IntValue = (uint)cast_int32;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    case SparkplugB.DataTypes.UInt8:
                        // Unsigned codes take their exact boxed type directly and otherwise
                        // convert with Convert.ToUInt32, so numeric text such as "7" also works.
                        if (value is Byte)
                            metric.IntValue = (Byte)value;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    case SparkplugB.DataTypes.UInt16:
                        if (value is UInt16)
                            metric.IntValue = (UInt16)value;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    case SparkplugB.DataTypes.UInt32:
                        if (value is UInt32)
                            metric.IntValue = (uint)value;

                        else metric.IntValue = System.Convert.ToUInt32(value);
                        break;
                    // Same scheme for 64 bits: long values and parsable strings keep their bit
                    // pattern, and other types convert through Convert.ToUInt64.
                    case SparkplugB.DataTypes.Int64:
                        if (value is Int64)
                            metric.LongValue = (ulong)(Int64)value;

                        else if (value is string && Int64.TryParse((string)value, out long cast_int64))
                            metric.LongValue = (ulong)cast_int64;

                        else metric.LongValue = System.Convert.ToUInt64(value);
                        break;
                    case SparkplugB.DataTypes.UInt64:
                        if (value is UInt64)
                            metric.LongValue = (ulong)value;

                        else metric.LongValue = System.Convert.ToUInt64(value);
                        break;
                    case SparkplugB.DataTypes.Boolean:
                        // Text that bool.TryParse rejects, such as "yes", is not an error; it is
                        // stored as StringValue while Datatype stays Boolean.
                        if (value is bool)
                            metric.BooleanValue = (bool)value;

                        else if (bool.TryParse(temp, out bool enforced))
                            metric.BooleanValue = enforced;

                        //parser didn't parse it, just make it a string then
                        else goto case SparkplugB.DataTypes.String;

                        break;
                    case SparkplugB.DataTypes.Double:
                        // Non-double values are converted from their text with the current
                        // culture; text that cannot be converted throws, and the catch returns
                        // false.
                        if (value is Double)
                            metric.DoubleValue = (double)value;

                        else metric.DoubleValue = System.Convert.ToDouble((string)temp);
                        break;
                    case SparkplugB.DataTypes.Float:
                        // As with Boolean, text that float.TryParse rejects is stored as
                        // StringValue instead of failing.
                        if (value is float)
                            metric.FloatValue = (float)value;

                        else if (float.TryParse(temp, out float enforce_float))
                            metric.FloatValue = enforce_float;
                        //parser didn't parse it, just make it a string then
                        else
                            goto case SparkplugB.DataTypes.String;

                        break;
                    case SparkplugB.DataTypes.String:
                    case SparkplugB.DataTypes.DateTime:
                    case SparkplugB.DataTypes.Text:
                        metric.StringValue = temp;
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delegates to the ItemProperties overload.
        /// </summary>
        static void SetMetricDataType(Proto.Payload.Types.Metric metric, EItem item)
        {
            SetMetricDataType(metric, item.Properties);
        }

        /// <summary>
        /// A declared DataType wins; otherwise the current value's runtime type is used, and a null
        /// value leaves Datatype as it was.
        /// </summary>
        static void SetMetricDataType(Proto.Payload.Types.Metric metric, ItemProperties properties)
        {
            if (properties.DataType == null)
            {
                SetMetricDataType(metric, properties.Value?.GetType());
            }
            else
            {
                SetMetricDataType(metric, properties.DataType);
            }
        }

        /// <summary>
        /// A null type leaves any existing Datatype in place, so a metric that never gets a type
        /// keeps the default 0, and SetMetricValue then stores nothing.
        /// </summary>
        static void SetMetricDataType(Proto.Payload.Types.Metric metric, Type type)
        {
            if (type == null) return;

            metric.Datatype = SparkplugB.ConvertToSparkplugBType(type);
        }

        /// <summary>
        /// Converts to UTC before the epoch conversion; ToUniversalTime treats Unspecified as local
        /// time.
        /// </summary>
        static void SetMetricTimestamp(Proto.Payload.Types.Metric metric, DateTime timestamp)
        {
            metric.Timestamp = SparkplugB.ConvertTimestamp(timestamp.ToUniversalTime());
        }

        /// <summary>
        /// Passes the item's Alias to the string overload.
        /// </summary>
        static void SetMetricAlias(Proto.Payload.Types.Metric metric, EItem item)
        {
            SetMetricAlias(metric, item.Alias);
        }

        /// <summary>
        /// ulong.TryParse returns false for null, empty or non-numeric text, so only numeric
        /// aliases reach the metric.
        /// </summary>
        static void SetMetricAlias(Proto.Payload.Types.Metric metric, string alias)
        {
            ulong casted_alias;

            if (ulong.TryParse(alias, out casted_alias))
            {
                metric.Alias = casted_alias;
            }
        }

        /// <summary>
        /// Only MqttItemContainer carries these flags; other containers leave both unset.
        /// </summary>
        static void SetMetricHistoricalTransient(Proto.Payload.Types.Metric metric, ItemContainer container)
        {
            MqttItemContainer mqtt_item_container = container as MqttItemContainer;

            if (mqtt_item_container != null)
            {
                metric.IsHistorical = mqtt_item_container.IsHistorical;
                metric.IsTransient = mqtt_item_container.IsTransient;
            }
        }

        /// <summary>
        /// Builds a full metric from a container: timestamp, alias, name and type for MQTT items,
        /// quality or status, then the value through SetMetric, plus ItemID and UserFriendlyName.
        /// SetMetric sets quality or status a second time, which is harmless because those setters
        /// update in place.
        /// </summary>
        public static Proto.Payload.Types.Metric GetMetricOLD(ItemContainer container)
        {
            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric();

            #region Set Sequential Metric Timestamp from ItemContainer SourceTimestamp

            SetMetricTimestamp(metric, container.SourceTimeStamp);

            #endregion

            #region Set Sequential Metric Alias from Item Alias

            SetMetricAlias(metric, container.Item.Alias);

            #endregion

            #region Set Sequential Metric Name from Item 

            MqttItem item = container.Item as MqttItem;

            if (item != null)
            {
                metric.Name = string.IsNullOrEmpty(item.PublishName) ? item.UserFriendlyName : item.PublishName;

                #region Set Metric Datatype from ItemContainer or Item Datatype

                //If the item resource doesn't specify a Datatype then rely on the value's type.
                if (item.Properties.DataType == null && container.Value != null)
                    SetMetricDataType(metric, container.Value.GetType());
                else
                    SetMetricDataType(metric, item.Properties.DataType);

                #endregion
            }
            #endregion

            #region Set Metric Value Quality

            if (container.Item.Properties.UseStatusCode)
            {
                if (!(container.StatusCode.Code == 0))
                    SetMetricStatusCode(metric, container.StatusCode.Code);
            }
            else
            {
                // Quality is always written on this path, 192 included, unlike the XML builders,
                // which leave out 192.
                SetMetricQuality(metric, container.Item.Properties.GetQuality());
            }
            #endregion

            metric = SetMetric(metric, container);

            SetMetricItemID(metric, container.Item);

            SetMetricUserFriendlyName(metric, container.Item);

            return metric;
        }

        /// <summary>
        /// Applies quality or status, the historical and transient flags, then the value. A
        /// container whose item has quality 2147483703 and whose value is an empty string returns
        /// before the value step, so the metric carries no value field.
        /// </summary>
        public static Proto.Payload.Types.Metric SetMetric(Proto.Payload.Types.Metric metric, ItemContainer container)
        {
            #region Set Metric Value Quality

            if (container.Item.Properties.UseStatusCode)
            {
                if (!(container.StatusCode.Code == 0))
                    SetMetricStatusCode(metric, container.StatusCode.Code);
            }
            else
            {
                SetMetricQuality(metric, container.Item.Properties.GetQuality());
            }
            #endregion

            #region Set Metric Transient Status
            SetMetricHistoricalTransient(metric, container);
            #endregion

            #region Set Metric Value

            //Reject NA quality with an empty value, it should not set the value
            if (container.Item.Properties.GetQuality() == 2147483703)
            {
                // Only an empty string skips the value: a null value makes string_value null and
                // falls through to SetMetricValue, which marks the metric IsNull.
                string string_value = container.Value as string;

                if (string_value != null && string.IsNullOrEmpty(string_value))
                {
                    return metric;
                }
            }

            // ParsingSuccess is only ever set to true here; a failed conversion leaves whatever
            // value was there before.
            if (SetMetricValue(metric, container.Value))
            {
                //If the conversion was successful, indicate such on the donor object
                MqttItemContainer mqtt_container = container as MqttItemContainer;

                if (mqtt_container != null)
                    mqtt_container.ParsingSuccess = true;
            }

            #endregion 

            return metric;
        }

        /// <summary>
        /// Infers the data type from the value before storing the value, which SetMetricValue
        /// needs: 5 gives Int32 with IntValue 5; a type outside the mapping, such as an enum, maps
        /// to String and is stored as its ToString text; null leaves Datatype 0 and sets IsNull.
        /// </summary>
        public static Proto.Payload.Types.Metric CreateMetric(string name, object value)
        {
            Proto.Payload.Types.Metric metric = new Proto.Payload.Types.Metric() { Name = name };

            SetMetricDataType(metric, value?.GetType());

            SetMetricValue(metric, value);

            // DateTime.Now is local and SetMetricTimestamp converts it to UTC, so the metric
            // timestamp is the current UTC time.
            SetMetricTimestamp(metric, DateTime.Now);

            return metric;
        }

        #endregion

        #region GetMetric 

        /// <summary>
        /// Starts from the instance's own IMetric, which may be null; the other overload then
        /// creates a fresh metric.
        /// </summary>
        public static Proto.Payload.Types.Metric GetMetric(ISparkplugB instance)
        {
            return SparkplugB.GetMetric(instance.IMetric, (object)instance);
        }

        /// <summary>
        /// Fills a metric according to the instance's runtime type: Resources get a name, and
        /// EItems also get type, status code, friendly name, alias and ItemID; ItemProperties get
        /// type and status code; ItemContainers get timestamp, status code and value, with item
        /// details first when the metric is still blank. Metrics are changed in place and returned.
        /// </summary>
        public static Proto.Payload.Types.Metric GetMetric(Proto.Payload.Types.Metric metric, object instance)
        {
            #region Sanity Check

            metric = metric ?? new Proto.Payload.Types.Metric();

            #endregion

            if (instance is Resource)
            {
                Resource resource = instance as Resource;

                #region Set Base

                SetMetricName(metric, resource);
                #endregion

                #region Detect Inherited Type

                //Not fetching the edge node id from the type locally

                if (resource is EServer)
                {
                }

                else if (resource is EBranch)
                {
                }

                else if (resource is EItem)
                {
                    EItem item = resource as EItem;

                    // The recursive call runs the ItemProperties branch on the same metric object,
                    // setting data type and status code before the item-level properties are
                    // added.
                    metric = GetMetric(metric, item.Properties);

                    SetMetricUserFriendlyName(metric, item);

                    SetMetricAlias(metric, item);

                    SetMetricItemID(metric, item);
                }

                #endregion
            }
            else if (instance is ItemProperties)
            {
                ItemProperties properties = instance as ItemProperties;

                #region Set Metric Datatype from ItemContainer or Item Datatype

                SetMetricDataType(metric, properties);

                #endregion

                #region Set Metric Value Quality

                // The status code is written even when it is Good, so these metrics always carry a
                // StatusCode property.
                SetMetricStatusCode(metric, properties.StatusCode.Code);
                #endregion
            }
            else if (instance is ItemContainer)
            {
                ItemContainer container = instance as ItemContainer;

                // The metric counts as blank only when it has neither name nor timestamp; the item
                // details are then filled into the same object, which is why the return value can
                // be ignored.
                if (!(metric.HasName || metric.HasTimestamp))
                    SparkplugB.GetMetric(metric, container.Item);

                #region Set Metric Timestamp from ItemContainer SourceTimestamp

                SetMetricTimestamp(metric, container.SourceTimeStamp);
                #endregion

                #region Set Metric Value Quality

                SetMetricStatusCode(metric, container.StatusCode.Code);
                #endregion

                #region Set Metric Value

                // The value is stored only if Datatype was set earlier, e.g. through the item
                // branch; with Datatype still 0, SetMetricValue stores nothing.
                SetMetricValue(metric, container.Value);
                #endregion
            }

            return metric;
        }
        #endregion

        #region GetPayload 

        /// <summary>
        /// Describes the instance itself as a payload of named metrics, starting from its IPayload.
        /// </summary>
        public static Proto.Payload GetPayload(ISparkplugB instance)
        {
            return SparkplugB.GetPayload(instance.IPayload, (object)instance);
        }

        /// <summary>
        /// Builds a new payload describing the instance, one CreateMetric per attribute, without
        /// Seq or Timestamp. The type checks run in order, so an object that is both a Resource and
        /// an ISubscription takes the Resource branch; anything unmatched falls to reflection.
        /// </summary>
        public static Proto.Payload GetPayload(Proto.Payload payload, object instance)
        {
            payload = new Proto.Payload();

            if (instance is Resource)
            {
                Resource resource = instance as Resource;

                #region Set Common Metric Attrbutes

                // Common to every Resource: each attribute becomes a metric typed from its runtime
                // value, and null attributes become IsNull metrics.
                payload.Metrics.Add(CreateMetric("Alias", resource.Alias));
                payload.Metrics.Add(CreateMetric("BrowsePath", resource.BrowsePath));
                payload.Metrics.Add(CreateMetric("BrowsePathAlias", resource.BrowsePathAlias));
                payload.Metrics.Add(CreateMetric("UserFriendlyName", resource.UserFriendlyName));

                payload.Metrics.Add(CreateMetric("Type", resource.GetType().Name));
                payload.Metrics.Add(CreateMetric("BState", resource.BState));
                #endregion

                #region Detect Inherited Type

                //Not fetching the edge node id from the type locally

                if (resource is EServer)
                {
                    EServer server = resource as EServer;

                    #region Attach to Payload
                    payload.Metrics.Add(CreateMetric("Url", server.Url));
                    payload.Metrics.Add(CreateMetric("ProgID", server.ProgID));
                    payload.Metrics.Add(CreateMetric("Description", server.Description));
                    payload.Metrics.Add(CreateMetric("State", server.State));

                    #endregion

                    if (server is UAServer)
                    {
                        UAServer ua = server as UAServer;

                        // The server's namespace table is sent as one comma-joined string; a null
                        // table gives a null value, and so an IsNull metric.
                        payload.Metrics.Add(CreateMetric("Namespace", ua.GetNamespaceTable()?.ToArray().SafeJoin(",")));
                    }
                }

                else if (resource is EBranch)
                {
                    EBranch branch = resource as EBranch;

                    #region Attach to Payload
                    // Branches report counts instead of contents, keeping the payload small
                    // whatever the tree size.
                    payload.Metrics.Add(CreateMetric("Branches", branch.Branches.Count));
                    payload.Metrics.Add(CreateMetric("HasItems", branch.HasItems));
                    payload.Metrics.Add(CreateMetric("Items", branch.Items.Count));

                    #endregion
                }

                else if (resource is EItem)
                {
                    // Items add nothing beyond the common Resource metrics.
                    EItem item = resource as EItem;
                }

                #endregion
            }
            else if (instance is ItemContainer)
            {
                ItemContainer container = instance as ItemContainer;

                #region Set Common Metric Attrbutes

                // A container is described by its item's browse path and its value as text, plus
                // quality and timestamps with their specified flags.
                payload.Metrics.Add(CreateMetric("Item", container.Item.BrowsePath));
                payload.Metrics.Add(CreateMetric("Value", container.GetValueAsString()));
                payload.Metrics.Add(CreateMetric("StatusCode", container.GetQuality()));
                payload.Metrics.Add(CreateMetric("QualitySpecified", container.QualitySpecified));
                payload.Metrics.Add(CreateMetric("ServerTimeStamp", container.ServerTimeStamp));
                payload.Metrics.Add(CreateMetric("ServerTimestampSpecified", container.ServerTimestampSpecified));

                payload.Metrics.Add(CreateMetric("SourceTimeStamp", container.SourceTimeStamp));
                payload.Metrics.Add(CreateMetric("SourceTimestampSpecified", container.SourceTimestampSpecified));


                #endregion
            }
            else if (instance is ItemProperties) { } // returned empty
            else if (instance is ISubscription)
            {
                ISubscription subscription = instance as ISubscription;

                #region Set Common Metric Attrbutes

                payload.Metrics.Add(CreateMetric("Name", subscription.Name));
                payload.Metrics.Add(CreateMetric("Alias", subscription.Alias));
                payload.Metrics.Add(CreateMetric("Enabled", subscription.Enabled));
                payload.Metrics.Add(CreateMetric("UpdateRate", subscription.UpdateRate));
                payload.Metrics.Add(CreateMetric("Items", subscription.Items.Count));

                #endregion
            }
            else
            {
                // Fallback for any other type: reflects over public properties and emits one
                // metric per property with a public setter whose type is a value type or enum, so
                // strings, read-only properties and reference types are left out.
                Type type = instance.GetType();

                foreach (PropertyInfo info in type.GetProperties())
                {
                    // GetSetMethod(true) also returns non-public setters, so the IsPublic test is
                    // what excludes them; a read-only property has no setter and gives false.
                    if (info.GetSetMethod(true)?.IsPublic ?? false)
                    {
                        if (info.PropertyType.IsValueType || info.PropertyType.IsEnum)
                        {
                            payload.Metrics.Add(CreateMetric(info.Name, info.GetValue(instance)));
                        }
                    }
                }
            }

            return payload;

        }

        #endregion
    }
}
