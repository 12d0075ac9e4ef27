/*
 * Turns item containers and snapshot items into payloads for the MQTT layer this class extends:
 * XML Payload/Metric trees, field-mapped JSON arrays, and a JSON object holding a timestamp and a
 * values list. Each builder walks its input once. For each item it reads either the first input of
 * a virtual item, which happens only when poll is true, or the container's own value, quality and
 * timestamps, and then adds identity fields. Fields are chosen either by a dictionary that maps
 * fixed keys to output names, where an empty name drops the field, or by one flag per field. The
 * JSON builders serialize with Newtonsoft.Json and return UTF-8 bytes.
 */
using Debugging;
using Google.Protobuf;
using MQTT_Library;
using static MQTT_Library.MQTT;
using Config = System.Configuration.ConfigurationManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Resources
{
    public class AmazonIoT : MQTT
    {
        /// <summary>
        /// Every timestamp string in the payloads uses this format: abbreviated month, two-digit
        /// day, four-digit year, 24-hour time and then the AM/PM designator, so the hour and the
        /// designator both appear.
        /// </summary>
        private readonly static string DateFormat = "MMM dd yyyy HH:mm:ss tt";

        /// <summary>
        /// String constants whose values spell out their own identifiers; for example,
        /// ValueAttribute holds "ValueAttribute".
        /// </summary>
        public struct JsonAttributes
        {
            public const string AliasAttribute = "AliasAttribute";
            public const string DatatypeAttribute = "DatatypeAttribute";
            public const string DescriptionAttribute = "DescriptionAttribute";
            public const string ItemIDAttribute = "ItemIDAttribute";
            public const string NameAttribute = "NameAttribute";
            public const string PathAttribute = "PathAttribute";
            public const string QualityAttribute = "QualityAttribute";
            public const string ServerTimestampAttribute = "ServerTimestampAttribute";
            public const string SourceTimestampAttribute = "SourceTimestampAttribute";
            public const string ValueAttribute = "ValueAttribute";
            public const string WriteableAttribute = "WriteableAttribute";
        }
        /// <summary>
        /// Reads the named attribute of metric and resolves it to a Type. An absent or empty
        /// attribute falls back to typeof(string), and so does an exception during resolution,
        /// after it is printed to the console. The empty check comes first because the string
        /// overload calls StartsWith, which would throw on null.
        /// </summary>
        public static Type GetDatatype(XmlElement metric, string datatype_attribute)
        {
            try
            {
                if (!string.IsNullOrEmpty(metric.GetAttribute(datatype_attribute)))
                {
                    return GetDatatype(metric.GetAttribute(datatype_attribute));
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return typeof(string);
        }
        /// <summary>
        /// Adds the prefix "System." to a bare name before calling Type.GetType. For example,
        /// "Int32" becomes "System.Int32" and resolves to int, while "System.Double" passes
        /// unchanged. The names are not assembly-qualified, so only types that Type.GetType finds
        /// by plain name will resolve.
        /// </summary>
        public static Type GetDatatype(string datatype)
        {
            return Type.GetType(!datatype.StartsWith("System.") ? string.Format("System.{0}", datatype) : datatype);
        }
        /// <summary>
        /// Returns whatever the shared WCF client's EncodeToJson produces for this element, and
        /// calls it only after WcfClient.CheckWcfClient has run.
        /// </summary>
        public static byte[] Encode(XmlElement payload)
        {

            WcfClient.CheckWcfClient();
            return WcfClient.Client.EncodeToJson(payload);
            
        }

        public static byte[] Encode(XmlElement payload, string topic)
        {
            return null;
        }

        /// <summary>
        /// Splits a received packet into its payload text and its topic, then passes both to the
        /// string overload.
        /// </summary>
        public static XmlElement Decode(PublishPacket packet)
        {
            return Decode(packet.PayloadAsString(), packet.Topic);
        }
        /// <summary>
        /// Decodes the raw payload bytes as UTF-8 text before handing them to the string overload.
        /// </summary>
        public static XmlElement Decode(byte[] payload, string topic)
        {
            return Decode(UTF8Encoding.UTF8.GetString(payload), topic);
        }
        public static XmlElement Decode(string payload, string topic)
        {
            return null;
        }

        #region deprecated
        /// <summary>
        /// Deprecated dictionary-driven builder. It produces one Metric element per container under
        /// a Payload element and always passes poll as false, so the virtual-item branch is never
        /// taken here. The dictionary must hold all eleven keys (Value, Quality, ServerTimestamp,
        /// SourceTimestamp, Alias, Datatype, Description, ItemID, Name, Path, Writeable), because
        /// each one is read with the indexer, which throws KeyNotFoundException for a missing key.
        /// </summary>
        public static XmlElement GenerateXmlPayload(IEnumerable<ItemContainer> item_collection, Dictionary<string,string> dictionary)
        {
            // The Payload element is created by this document but never appended to it, and it
            // stays owned by it; a caller that wants it inside another document must import it
            // there.
            var document = new XmlDocument();
            var payload_element = document.CreateElement("Payload");
            foreach (var item_container in item_collection)
            {
                payload_element.AppendChild(GenerateTelemetryMetric(false, document, item_container, dictionary));
            }
            return payload_element;
        }

        /// <summary>
        /// Builds one Metric for a container. Each dictionary value is the name of the attribute to
        /// write, and an empty value skips that field; for example, {"Quality":"q"} writes
        /// q="&lt;status code&gt;". SetAttribute overwrites, so two keys mapped to the same name
        /// keep only the later field. For example, if Alias and Name both map to "n", the name is
        /// what remains.
        /// </summary>
        public static XmlElement GenerateTelemetryMetric(bool poll, XmlDocument document, ItemContainer item_container, Dictionary<string,string> dictionary)
        {
            var metric = document.CreateElement("Metric");
            // Poll branch: when the item's Tag is a virtual item whose first input is an EItem,
            // the value, quality and timestamps come from that input instead of the container. In
            // this branch the attribute names are the literal keys, not the mapped names. Indexing
            // InputItems[0] requires the virtual item to have at least one input.
            if (poll && item_container.Item.Tag is EVirtualItem virtual_item && virtual_item.InputItems[0] is EItem input_item)
            {
                if (!string.IsNullOrEmpty(dictionary["Value"]))
                    metric.SetAttribute("Value", input_item.Properties.Value?.ToString());
                if (!string.IsNullOrEmpty(dictionary["Quality"]))
                    metric.SetAttribute("Quality", input_item.Properties.GetQuality().ToString());
                if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"])) 
                    metric.SetAttribute("ServerTimestamp", input_item.Properties.ServerTimestamp.ToString(DateFormat));
                if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"])) 
                    metric.SetAttribute("SourceTimestamp", input_item.Properties.SourceTimestamp.ToString(DateFormat));
            }
            else
            {
                // Non-poll branch: the quality is the container's StatusCode text, and the
                // timestamps are the container's own, each written under its mapped name.
                if(!string.IsNullOrEmpty(dictionary["Quality"]))
                    metric.SetAttribute(dictionary["Quality"], item_container.StatusCode.ToString());
                if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"]))
                    metric.SetAttribute(dictionary["ServerTimestamp"], item_container.ServerTimeStamp.ToString(DateFormat));
                if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"])) 
                    metric.SetAttribute(dictionary["SourceTimestamp"], item_container.SourceTimeStamp.ToString(DateFormat));
                // A value that is a collection of exactly one ItemVQT is unwrapped to that entry's
                // value, so a one-entry list holding 42 writes "42". Any other value, including a
                // longer list, is written through its own ToString.
                if (item_container.Value is IEnumerable<ItemVQT> ie && ie.Count() == 1)
                {
                    metric.SetAttribute(dictionary["Value"], ie.ToList()[0].Value?.ToString());
                }
                else
                {
                    metric.SetAttribute(dictionary["Value"], item_container.Value?.ToString());
                }
            }
            if (!string.IsNullOrEmpty(dictionary["Alias"])) 
                metric.SetAttribute(dictionary["Alias"], item_container.Item.Alias);
            if (!string.IsNullOrEmpty(dictionary["Datatype"])) 
                metric.SetAttribute(dictionary["Datatype"], item_container.Item.Properties.DataType.ToString());
            if (!string.IsNullOrEmpty(dictionary["Description"])) 
                metric.SetAttribute(dictionary["Description"], item_container.Item.Properties.Description);
            // ItemID and Path both carry BrowsePath; they differ only in the output name they are
            // mapped to.
            if (!string.IsNullOrEmpty(dictionary["ItemID"])) 
                metric.SetAttribute(dictionary["ItemID"], item_container.Item.BrowsePath);
            // An MqttItem is named by its PublishName; every other item uses GetOriginalName.
            if (!string.IsNullOrEmpty(dictionary["Name"]))
            {
                if(item_container.Item is MqttItem mqtt_item)
                {
                    metric.SetAttribute(dictionary["Name"], mqtt_item.PublishName);
                }
                else
                {
                    metric.SetAttribute(dictionary["Name"], item_container.Item.GetOriginalName);
                }
            }
            if (!string.IsNullOrEmpty(dictionary["Path"])) 
                metric.SetAttribute(dictionary["Path"], item_container.Item.BrowsePath);
            if (!string.IsNullOrEmpty(dictionary["Writeable"])) 
                metric.SetAttribute(dictionary["Writeable"], item_container.Item.Properties.Writeable.ToString());
            return metric;
        }
        #endregion

        #region new

        /// <summary>
        /// Flag-driven builder with the same Payload/Metric shape as the dictionary version. Here
        /// each flag turns on one field, which is written under a fixed attribute name.
        /// </summary>
        public static XmlElement GenerateXmlPayload(IEnumerable<ItemContainer> item_collection, bool bAlias, bool bDatatype, bool bDescription, bool bItemID, bool bName, bool bPath, bool bQuality, bool bServerTimestamp, bool bSourceTimestamp, bool bValue, bool bWriteable)
        {
            var document = new XmlDocument();
            var payload_element = document.CreateElement("Payload");
            foreach (var item_container in item_collection)
            {
                payload_element.AppendChild(GenerateTelemetryMetric(document, item_container, bAlias, bDatatype, bDescription, bItemID, bName, bPath, bQuality, bServerTimestamp, bSourceTimestamp, bValue, bWriteable));
            }
            return payload_element;
        }
        /// <summary>
        /// Sets poll to false, so the public flag builder always reads the container's own value,
        /// quality and timestamps.
        /// </summary>
        private static XmlElement GenerateTelemetryMetric(XmlDocument document, ItemContainer item_container, bool bAlias, bool bDatatype, bool bDescription, bool bItemID, bool bName, bool bPath, bool bQuality, bool bServerTimestamp, bool bSourceTimestamp, bool bValue, bool bWriteable)
        {
            return GenerateTelemetryMetric(false, document, item_container, bAlias, bDatatype, bDescription, bItemID, bName, bPath, bQuality, bServerTimestamp, bSourceTimestamp, bValue, bWriteable);
        }

        /// <summary>
        /// Flag version of the metric builder, with fixed attribute names. The datatype is written
        /// as "DataType", unlike the "Datatype" key used by the dictionary versions. In the
        /// non-poll branch the quality comes from item_container.GetQuality() rather than from
        /// StatusCode.
        /// </summary>
        private static XmlElement GenerateTelemetryMetric(bool poll, XmlDocument document, ItemContainer item_container, bool bAlias, bool bDatatype, bool bDescription, bool bItemID, bool bName, bool bPath, bool bQuality, bool bServerTimestamp, bool bSourceTimestamp, bool bValue, bool bWriteable)
        {
            var metric = document.CreateElement("Metric");
            // As in the dictionary version, the poll branch reads the first input of a virtual
            // item, so that item must have at least one input.
            if (poll && item_container.Item.Tag is EVirtualItem virtual_item && virtual_item.InputItems[0] is EItem input_item)
            {
                if(bValue)
                    metric.SetAttribute("Value", input_item.Properties.Value?.ToString());
                if(bQuality)
                    metric.SetAttribute("Quality", input_item.Properties.GetQuality().ToString());
                if (bServerTimestamp)
                    metric.SetAttribute("ServerTimestamp", input_item.Properties.ServerTimestamp.ToString(DateFormat));
                if (bSourceTimestamp)
                    metric.SetAttribute("SourceTimestamp", input_item.Properties.SourceTimestamp.ToString(DateFormat));
            }
            else
            {
                if(bQuality)
                    metric.SetAttribute("Quality", item_container.GetQuality().ToString());
                if(bServerTimestamp)
                    metric.SetAttribute("ServerTimestamp", item_container.ServerTimeStamp.ToString(DateFormat));
                if(bSourceTimestamp)
                    metric.SetAttribute("SourceTimestamp", item_container.SourceTimeStamp.ToString(DateFormat));
                // Applies the same one-entry ItemVQT unwrapping as the dictionary builder.
                if (item_container.Value is IEnumerable<ItemVQT> ie && ie.Count() == 1)
                {
                    metric.SetAttribute("Value", ie.ToList()[0].Value?.ToString());
                }
                else
                {
                    metric.SetAttribute("Value", item_container.Value?.ToString());
                }
            }
            if(bAlias)
                metric.SetAttribute("Alias", item_container.Item.Alias);
            if(bDatatype)
                metric.SetAttribute("DataType", item_container.Item.Properties.DataType.ToString());
            if (bDescription)
                metric.SetAttribute("Description", item_container.Item.Properties.Description);
            if(bItemID)
                metric.SetAttribute("ItemID", item_container.Item.BrowsePath);
            // An MqttItem publishes under PublishName; any other item falls back to
            // GetOriginalName.
            if (bName)
            {
                if(item_container.Item is MqttItem mqtt_item)
                {
                    metric.SetAttribute("Name", mqtt_item.PublishName);
                }
                else
                {
                    metric.SetAttribute("Name", item_container.Item.GetOriginalName);
                }
            }
            if (bPath)
                metric.SetAttribute("Path", item_container.Item.BrowsePath);
            if (bWriteable)
                metric.SetAttribute("Writeable", item_container.Item.Properties.Writeable.ToString());
            return metric;
        }
        #endregion

        #region new inproc encoding

        /// <summary>
        /// Builds the object graph for the compact JSON format {"timestamp": timestamp, "values":
        /// [...]}, with one entry per container holding the keys id, v, q and t. The id is
        /// OriginalItemID for an MqttItem and BrowsePath otherwise. The v key keeps the raw value
        /// object rather than its text, so numbers and booleans serialize as JSON numbers and
        /// booleans, while t is a DateFormat string. The dictionary is returned unserialized, so
        /// callers can extend it before serializing it themselves.
        /// </summary>
        public static Dictionary<string, object> InProcEncodeFenvovoContainer(IEnumerable<ItemContainer> containers, DateTime timestamp, bool poll = false)
        {
            Dictionary<string, object> encoded_item = null;
            // The values list goes into the dictionary before it is filled; later Add calls still
            // show up because the dictionary holds the same list reference.
            var data_collection = new List<Dictionary<string, object>>();
            Dictionary < string, object > dictionary = new Dictionary<string, object> {
                { "timestamp", timestamp },
                { "values", data_collection }
            };
            foreach (var item_container in containers)
            {
                // Creating a fresh dictionary on each pass keeps the entries independent, even
                // though the variable is declared outside the loop.
                encoded_item = new Dictionary<string, object>();
                encoded_item.Add("id", item_container.Item is MqttItem ? (item_container.Item as MqttItem).OriginalItemID : item_container.Item.BrowsePath);
                // The poll branch takes v, q and t from the virtual item's first input; only the
                // source timestamp is sent, never the server timestamp.
                if (poll && item_container.Item.Tag is EVirtualItem virtual_item && virtual_item.InputItems[0] is EItem input_item)
                {
                    encoded_item.Add("v", input_item.Properties.Value);
                    encoded_item.Add("q", input_item.Properties.GetQuality());
                    encoded_item.Add("t", input_item.Properties.SourceTimestamp.ToString(DateFormat));
                }
                else
                {
                    encoded_item.Add("q", item_container.GetQuality());
                    encoded_item.Add("t", item_container.SourceTimeStamp.ToString(DateFormat));
                    // A one-entry ItemVQT collection is reduced to its single value; any other
                    // value is stored unchanged.
                    if (item_container.Value is IEnumerable<ItemVQT> ivqt && ivqt.Count() == 1)
                    {
                        encoded_item.Add("v", ivqt.ToList()[0].Value);
                    }
                    else
                    {
                        encoded_item.Add("v", item_container.Value);
                    }
                }
                data_collection.Add(encoded_item);
            }

            return dictionary;
        }
        /// <summary>
        /// Stamps the payload with DateTime.Now, which is local time.
        /// </summary>
        public static byte[] InProcEncodeFenvovo(IEnumerable<ItemContainer> containers, bool poll = false)
        {
            return InProcEncodeFenvovo(containers, DateTime.Now, poll);
        }

        /// <summary>
        /// Serializes the container graph with Newtonsoft.Json's default settings and returns the
        /// text as UTF-8 bytes. Under those defaults the top-level DateTime comes out in ISO 8601
        /// form, while each t stays in DateFormat.
        /// </summary>
        public static byte[] InProcEncodeFenvovo(IEnumerable<ItemContainer> containers, DateTime timestamp, bool poll = false)
        {
            var json_dictionary = InProcEncodeFenvovoContainer(containers, timestamp, poll);
            
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(json_dictionary);
            return Encoding.UTF8.GetBytes(json);
        }
        /// <summary>
        /// JSON counterpart of the dictionary-driven XML builder: a JSON array with one object per
        /// container, whose keys come from the mapping and where empty mappings are skipped. All
        /// eleven mapping keys must exist. Unlike SetAttribute, Dictionary.Add throws
        /// ArgumentException on a repeated key. So two fields mapped to the same name, for example
        /// ItemID and Path both mapped to "id", make the whole call fail.
        /// </summary>
        public static byte[] InProcEncode(IEnumerable<ItemContainer> containers, Dictionary<string,string> dictionary, bool poll = false)
        {
            
            var list = new List<Dictionary<string, object>>();
            foreach (var item_container in containers)
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                // In the poll branch, value and quality keep their object types. In the other
                // branch the value is converted to text first, so the JSON type of the value field
                // depends on which branch was taken.
                if (poll && item_container.Item.Tag is EVirtualItem virtual_item && virtual_item.InputItems[0] is EItem input_item)
                {
                    if (!string.IsNullOrEmpty(dictionary["Value"]))
                        obj.Add(dictionary["Value"], input_item.Properties.Value);
                    if (!string.IsNullOrEmpty(dictionary["Quality"]))
                        obj.Add(dictionary["Quality"], input_item.Properties.GetQuality());
                    if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"]))
                        obj.Add(dictionary["ServerTimestamp"], input_item.Properties.ServerTimestamp.ToString(DateFormat));
                    if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"]))
                        obj.Add(dictionary["SourceTimestamp"], input_item.Properties.SourceTimestamp.ToString(DateFormat));
                }
                else
                {
                    // In the non-poll branch, quality comes from the container's GetQuality(), and
                    // both timestamps are formatted with DateFormat.
                    if (!string.IsNullOrEmpty(dictionary["Quality"]))
                        obj.Add(dictionary["Quality"], item_container.GetQuality());
                    if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"]))
                        obj.Add(dictionary["ServerTimestamp"], item_container.ServerTimeStamp.ToString(DateFormat));
                    if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"]))
                        obj.Add(dictionary["SourceTimestamp"], item_container.SourceTimeStamp.ToString(DateFormat));
                    if (item_container.Value is IEnumerable<ItemVQT> ie && ie.Count() == 1)
                    {
                        obj.Add(dictionary["Value"], ie.ToList()[0].Value?.ToString());
                    }
                    else
                    {
                        obj.Add(dictionary["Value"], item_container.Value?.ToString());
                    }
                }
                if (!string.IsNullOrEmpty(dictionary["Alias"]))
                    obj.Add(dictionary["Alias"], item_container.Item.Alias);
                if (!string.IsNullOrEmpty(dictionary["Datatype"]))
                    obj.Add(dictionary["Datatype"], item_container.Item.Properties.DataType.ToString());
                if (!string.IsNullOrEmpty(dictionary["Description"]))
                    obj.Add(dictionary["Description"], item_container.Item.Properties.Description);
                if (!string.IsNullOrEmpty(dictionary["ItemID"]))
                    obj.Add(dictionary["ItemID"], item_container.Item.BrowsePath);
                // An MqttItem is named by PublishName; every other item is named by
                // GetOriginalName.
                if (!string.IsNullOrEmpty(dictionary["Name"]))
                {
                    if (item_container.Item is MqttItem mqtt_item)
                    {
                        obj.Add(dictionary["Name"], mqtt_item.PublishName);
                    }
                    else
                    {
                        obj.Add(dictionary["Name"], item_container.Item.GetOriginalName);
                    }
                }
                if (!string.IsNullOrEmpty(dictionary["Path"]))
                    obj.Add(dictionary["Path"], item_container.Item.BrowsePath);
                if (!string.IsNullOrEmpty(dictionary["Writeable"]))
                    obj.Add(dictionary["Writeable"], item_container.Item.Properties.Writeable.ToString());
                list.Add(obj);
            }
            // An empty input serializes to "[]".
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(list);
            return Encoding.UTF8.GetBytes(json);
        }
        /// <summary>
        /// Same mapping rules and output shape as InProcEncode, but for plain EItem snapshots.
        /// Since there is no container, every field, including quality, timestamps and value, is
        /// read from the item and its Properties.
        /// </summary>
        public static byte[] InProcEncodeSnapshot(IEnumerable<EItem> items, Dictionary<string, string> dictionary, bool poll = false)
        {

            var list = new List<Dictionary<string, object>>();
            foreach (var item in items)
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                if (poll && item.Tag is EVirtualItem virtual_item && virtual_item.InputItems[0] is EItem input_item)
                {
                    if (!string.IsNullOrEmpty(dictionary["Value"]))
                        obj.Add(dictionary["Value"], input_item.Properties.Value);
                    if (!string.IsNullOrEmpty(dictionary["Quality"]))
                        obj.Add(dictionary["Quality"], input_item.Properties.GetQuality());
                    if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"]))
                        obj.Add(dictionary["ServerTimestamp"], input_item.Properties.ServerTimestamp.ToString(DateFormat));
                    if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"]))
                        obj.Add(dictionary["SourceTimestamp"], input_item.Properties.SourceTimestamp.ToString(DateFormat));
                }
                else
                {
                    if (!string.IsNullOrEmpty(dictionary["Quality"]))
                        obj.Add(dictionary["Quality"], item.Properties.GetQuality());
                    if (!string.IsNullOrEmpty(dictionary["ServerTimestamp"]))
                        obj.Add(dictionary["ServerTimestamp"], item.Properties.ServerTimestamp.ToString(DateFormat));
                    if (!string.IsNullOrEmpty(dictionary["SourceTimestamp"]))
                        obj.Add(dictionary["SourceTimestamp"], item.Properties.SourceTimestamp.ToString(DateFormat));
                    // A one-entry ItemVQT collection in Properties.Value is unwrapped in the same
                    // way as in the container encoders.
                    if (item.Properties.Value is IEnumerable<ItemVQT> ie && ie.Count() == 1)
                    {
                        obj.Add(dictionary["Value"], ie.ToList()[0].Value?.ToString());
                    }
                    else
                    {
                        obj.Add(dictionary["Value"], item.Properties.Value?.ToString());
                    }
                }
                if (!string.IsNullOrEmpty(dictionary["Alias"]))
                    obj.Add(dictionary["Alias"], item.Alias);
                if (!string.IsNullOrEmpty(dictionary["Datatype"]))
                    obj.Add(dictionary["Datatype"], item.Properties.DataType.ToString());
                if (!string.IsNullOrEmpty(dictionary["Description"]))
                    obj.Add(dictionary["Description"], item.Properties.Description);
                if (!string.IsNullOrEmpty(dictionary["ItemID"]))
                    obj.Add(dictionary["ItemID"], item.BrowsePath);
                if (!string.IsNullOrEmpty(dictionary["Name"]))
                {
                    if (item is MqttItem mqtt_item)
                    {
                        obj.Add(dictionary["Name"], mqtt_item.PublishName);
                    }
                    else
                    {
                        obj.Add(dictionary["Name"], item.GetOriginalName);
                    }
                }
                if (!string.IsNullOrEmpty(dictionary["Path"]))
                    obj.Add(dictionary["Path"], item.BrowsePath);
                if (!string.IsNullOrEmpty(dictionary["Writeable"]))
                    obj.Add(dictionary["Writeable"], item.Properties.Writeable.ToString());
                list.Add(obj);
            }
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(list);
            return Encoding.UTF8.GetBytes(json);
        }
        #endregion

        #region logging
        /// <summary>
        /// Created on first use by InitializeLogTracker and shared by every WriteLog call.
        /// </summary>
        private static LogTracker Logger;
        /// <summary>
        /// An eight-character prefix of a new GUID, fixed for the life of the type. It both keys
        /// the logger and forms part of its file name, so separate processes write under separate
        /// names.
        /// </summary>
        private static string _logger_instanceid = Guid.NewGuid().ToString().Substring(0, 8);
        /// <summary>
        /// Repeated calls do no extra work: the logger is fetched only when none is held, and
        /// Initialize runs only while Initialized is false, receiving "Log Files" and
        /// "AmazonIoT.&lt;instance id&gt;". Any failure is printed to the console and swallowed, so
        /// Logger can still be null when the caller continues.
        /// </summary>
        private static void InitializeLogTracker()
        {
            try
            {
                if (Logger is null)
                {
                    Logger = Logging.LogManager.GetLogger(_logger_instanceid);
                }
                if (!Logger.Initialized)
                {
                    Logger.Initialize("Log Files", string.Format("{0}.{1}", typeof(AmazonIoT).Name, _logger_instanceid));

                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Logs an exception as "Caller - ExceptionType : message", where Caller is the method that
        /// called WriteLog, read from stack frame 1. For example, a call from Decode gives "Decode
        /// - FormatException : ...". Any failure here, including a null Logger, is only echoed to
        /// the console.
        /// </summary>
        private static void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();
                string msg = string.Format("{0} - {1} : {2}", new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message);
                Logger.WriteError(msg);
                Console.WriteLine(msg);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            
        }
        /// <summary>
        /// Info logging with composite formatting. The obj array is null only when a caller passes
        /// null explicitly. A call with no arguments still goes through string.Format, so a format
        /// containing braces throws, and only "WriteLog: ..." reaches the console.
        /// </summary>
        private static void WriteLog(string format, params object[] obj)
        {
            try
            {
                InitializeLogTracker();
                string msg = obj is null ? format : string.Format(format, obj);
                Logger.WriteInfo(msg);
                Console.WriteLine(msg);
            }
            catch (Exception ex) { Console.WriteLine("WriteLog: " + ex.Message); }
        }
        #endregion
        #region Static Variables
        /// <summary>
        /// Upper QoS levels for publishing and subscribing. MQTT defines levels 0 to 2, so
        /// publishing may use the highest level while subscribing stops at level 1.
        /// </summary>
        public readonly static byte MaximumPublishQoS = 2;
        public readonly static byte MaxmimumSubscribeQoS = 1;
        /// <summary>
        /// 8883 is the registered port for MQTT over TLS. The field is public and writable rather
        /// than readonly.
        /// </summary>
        public static int PortNumber = 8883;
        #endregion
    }
}
