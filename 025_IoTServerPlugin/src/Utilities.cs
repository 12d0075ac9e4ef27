/*
 * Converts message data between XML and JSON and builds XML elements from JsonContainer records.
 * ConvertToXmlElement runs XmlSerializer over a container, and the ConvertToJsonContainer
 * overloads assemble containers from loose fields or from a JsonViewContainer. JsonToXml parses
 * JSON text and walks it through ParseDynamic, ParseDynamicValues and ParseMetricValues, which add
 * one Metric child per JSON object to a Payload element. XmlToJSON goes the other way, turning
 * each child's attributes into a JSON object. Caught failures go to WriteLog, which creates the
 * shared static LogTracker on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Debugging;
using JsonUtilities;

namespace IoT_Server_Plugin
{
    internal class Utilities
    {
        #region Static members

        /// <summary>
        /// Shared by every WriteLog call and null until the first one, when InitializeLogTracker
        /// creates it.
        /// </summary>
        private static LogTracker Logger;

        #endregion

        #region Static methods

        /// <summary>
        /// Serializes to XML text, reloads that text into a new XmlDocument and returns its root
        /// element. Any failure is logged and yields null, so callers must handle a null result.
        /// </summary>
        public static XmlElement ConvertToXmlElement(JsonContainer container)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(JsonContainer));

                using (var stringWriter = new System.IO.StringWriter())
                {
                    using (var writer = XmlWriter.Create(stringWriter))
                    {
                        serializer.Serialize(writer, container);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(stringWriter.ToString());
                        return xmlDoc.DocumentElement;
                    }
                }
            }
            catch(Exception e) { WriteLog(e); }
            return null;
        }

        public static XmlElement ConverToXmlElement(ulong index, bool encode, DateTime timestamp, string topic, string json,
                        int byte_size, ulong total_count, long byte_index)
        {
            // Builds the container from the loose fields and serializes it in one step, with the
            // same null-on-failure result.
            return ConvertToXmlElement(ConvertToJsonContainer(index, encode, timestamp, topic, json, byte_size, total_count, byte_index));
        }

        public static JsonContainer ConvertToJsonContainer(JsonViewContainer container, ulong total_count)
        {
            // RawJson is used when it is not null, otherwise PayloadString. The size argument is
            // always the character count of PayloadString, even when RawJson supplies the text, so
            // PayloadString must not be null.
            return new JsonContainer(container.MessageCount, container.Encoded, container.Timestamp,
                        container.TargetTopic, container.RawJson ?? container.PayloadString, container.PayloadString.Length, total_count, container.ByteFileIndex);
        }

        public static JsonContainer ConvertToJsonContainer(ulong index, bool encode, DateTime timestamp, string topic, string json,
                        int byte_size, ulong total_count, long byte_index)
        {
            return new JsonContainer(index, encode, timestamp, topic, json, byte_size, total_count, byte_index);
        }


        #endregion

        #region Endcode methods

        public byte[] EncodeToJson(XmlElement payload)
        {
            // The bytes are the UTF-8 encoding of the JSON array that XmlToJSON produces.
            return Encoding.UTF8.GetBytes(XmlToJSON(payload));
        }

        #endregion

        #region Xml Helpers

        /// <summary>
        /// Each child element becomes one dictionary of its attributes, and the list is serialized
        /// as a JSON array. For example, a Payload with one Metric ItemID="a" Value="1" gives
        /// [{"ItemID":"a","Value":"1"}]. The root's own attributes, such as PayloadType, are not
        /// included, and the foreach casts every child node to XmlElement.
        /// </summary>
        public static string XmlToJSON(XmlElement payload)
        {
            List<Dictionary<string, string>> tuples = new List<Dictionary<string, string>>();

            foreach(XmlElement element in payload.ChildNodes)
            {
                Dictionary<string, string> nodes = new Dictionary<string, string>();

                foreach(XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.Value != null)
                        nodes[attribute.Name] = attribute.Value;
                }
                tuples.Add(nodes);

            }
            return JsonConvert.SerializeObject(tuples);
        }
        /// <summary>
        /// The Payload element is created by a fresh document but never appended to it, so it is
        /// returned detached with its Metric children under it.
        /// </summary>
        public static XmlElement JsonToXml(string json)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement xmlElement = doc.CreateElement("Payload");
            xmlElement.SetAttribute("PayloadType", "JSON");

            // Untyped deserialization yields JSON.NET tokens, and dynamic lets Name, First and
            // HasValues resolve on each property at run time.
            dynamic datas = JsonConvert.DeserializeObject(json);
            ParseDynamic(xmlElement, datas);

            return xmlElement;
        }

        /// <summary>
        /// Builds one Metric element from the properties of a single JSON object. It is appended
        /// only after every property is handled, so an exception drops the whole metric.
        /// </summary>
        private static void ParseMetricValues(XmlElement parent, dynamic data)
        {
            try
            {
                XmlElement metricElement = parent.OwnerDocument.CreateElement("Metric");

                foreach (var tuple in data)
                {
                    switch (tuple.Name)
                    {
                        case "id":
                            {
                                if (tuple.First != null)
                                    metricElement.SetAttribute("ItemID", tuple.First.ToString());
                            }
                            break;
                        case "v":
                            {
                                if (tuple.First != null)
                                    metricElement.SetAttribute("Value", tuple.First.ToString());
                            }
                            break;
                        case "q":
                            {
                                bool quality;
                                // A boolean true becomes 192 and false becomes 0. A value that
                                // does not parse as a boolean adds no Quality attribute.
                                if (bool.TryParse(tuple.First.ToString(), out quality))
                                {
                                    metricElement.SetAttribute("Quality", (quality) ? 192.ToString() : 0.ToString());
                                }
                            }
                            break;
                        case "t":
                        // A value that parses as ulong is read as milliseconds since the Unix
                        // epoch, so 1000 becomes 1970-01-01 00:00:01 UTC, written with
                        // DateTime.ToString. Any other value is copied as text.
                        case "timestamp":
                            {
                                ulong value;
                                if (ulong.TryParse(tuple.First.ToString(), out value))
                                {
                                    metricElement.SetAttribute("SourceTimestamp", ParsePayloadTimestamp(value).ToString());
                                }
                                else
                                {
                                    metricElement.SetAttribute("SourceTimestamp", tuple.First.ToString());
                                }
                            }
                            break;
                        default:
                            {
                                if (tuple.First != null)
                                    metricElement.SetAttribute(tuple.Name, tuple.First.ToString());
                            }
                            break;
                    }
                }

                parent.AppendChild(metricElement);
            }
            catch (Exception ex) { WriteLog(ex); }
        }
        /// <summary>
        /// Treats each item of the collection as one metric object.
        /// </summary>
        private static void ParseDynamicValues(XmlElement parent, dynamic data)
        {
            foreach (var values in data)
            {
                ParseMetricValues(parent, values);
            }
        }

        /// <summary>
        /// Any exception stops the walk and is logged, so elements already appended stay and the rest
        /// are lost.
        /// </summary>
        private static void ParseDynamic(XmlElement parent, dynamic data)
        {
            try
            {
                // Walks the top-level properties of the parsed object.
                foreach (var element in data)
                {
                    if (element.Name != null)
                    {
                        if (element?.Name.Equals("timestamp") && element.HasValues)
                        {
                            ulong value;
                            // A numeric timestamp sets SourceTimestamp on Payload itself. A
                            // non-numeric one falls through to the generic handling below.
                            if (ulong.TryParse(element.First.ToString(), out value))
                            {
                                parent.SetAttribute("SourceTimestamp", ParsePayloadTimestamp(value).ToString());
                                continue;
                            }
                        }
                        else if (element?.Name.Equals("values"))
                        {
                            // The "values" collection is expanded into metrics. For
                            // {"timestamp":1000,"values":[{"id":"a","v":5,"q":true}]} the result
                            // is one Metric with ItemID="a", Value="5" and Quality="192".
                            ParseDynamicValues(parent, element.First);
                            continue;
                        }
                    }

                    // Any other token with a first child is treated as a collection of metric
                    // objects. A token without one is parsed as a single metric.
                    if (element.First != null)
                    {
                        ParseDynamicValues(parent, element.First);
                    }
                    else
                    {
                        ParseMetricValues(parent, element);
                    }
                }
            }
            catch (Exception ex) { WriteLog(ex); }
        }


        #endregion

        #region Static helpers

        /// <summary>
        /// Converts milliseconds since 1970-01-01 UTC to a UTC DateTime.
        /// </summary>
        private static DateTime ParsePayloadTimestamp(ulong value)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(value);
        }

        /// <summary>
        /// Reads the linker timestamp from the PE header of the assembly file on disk and returns
        /// it in the target time zone, or in local time when none is given.
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            // The header offset is read from byte 60, and the timestamp is the 32-bit seconds
            // count 8 bytes past it. Both reads must fall within the 2048 bytes loaded, otherwise
            // BitConverter throws.
            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }

        /// <summary>
        /// Creates the tracker once and initializes it only if it is not yet initialized. The file
        /// name gets the first 8 characters of a new GUID, so each tracker writes under a distinct
        /// name. Failures are written to the console.
        /// </summary>
        private static void InitializeLogTracker()
        {
            try
            {
                Logger = Logger ?? new LogTracker();
                if (!Logger.Initialized)
                {
                    Logger.Initialize(string.Format("OPC Expert IoT Server/Log Files"), string.Format("IoT Server Plugin.{0}", Guid.NewGuid().ToString().Substring(0, 8)));
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }

        public static void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();
                // Frame 1 of the stack trace is the method that called WriteLog, so each entry
                // reads "Caller - ExceptionType : message".
                Logger.WriteError(string.Format("{0} - {1} : {2}", new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message));
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
        public static void WriteLog(string format, params object[] obj)
        {
            try
            {
                InitializeLogTracker();
                // The format string is used as is only when obj is null. Calling with no arguments
                // passes an empty array, so the format is still formatted, and braces in it throw
                // and end up on the console.
                Logger.WriteInfo((obj == null) ? format : string.Format(format, obj));
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }

        #endregion
    }
}
