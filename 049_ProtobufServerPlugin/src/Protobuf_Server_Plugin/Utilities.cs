/*
 * Converts between an XML description of a Sparkplug B payload and the protobuf Payload message,
 * in both directions. The XML has a root element whose Sequence and Timestamp attributes map to
 * the payload header, and one child element per metric. Encoding runs from an XML string through
 * XmlDocument to Payload and then to bytes. Decoding runs from bytes through Payload back to a new
 * XmlElement. Extra metric fields such as ItemID, Quality, StatusCode and PublisherBrowsePath
 * travel as matching key and value entries in each metric's property set, and most failures are
 * logged through a lazily created static logger and returned as null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using JsonUtilities;
using Debugging;
using Google.Protobuf;
using Org.Eclipse.Tahu.Protobuf;

namespace Protobuf_Server_Plugin
{
    /// <summary>
    /// All members are static; the only shared state is the Logger field, which is created on the
    /// first log call and reused afterwards.
    /// </summary>
    internal class Utilities
    {
        /// <summary>
        /// Constant sparkplug data types
        /// </summary>
        public struct SparkplugDataTypes
        {
            /// <summary>
            /// These codes are written to Metric.Datatype and PropertyValue.Type; the switches in
            /// EncodePayload and Decode carry values only for codes 1 to 14, so a metric with codes
            /// 15 to 21 keeps its datatype but gets no value.
            /// </summary>
            public const uint Int8 = 1;
            public const uint Int16 = 2;
            public const uint Int32 = 3;
            public const uint Int64 = 4;
            public const uint UInt8 = 5;
            public const uint UInt16 = 6;
            public const uint UInt32 = 7;
            public const uint UInt64 = 8;
            public const uint Float = 9;
            public const uint Double = 10;
            public const uint Boolean = 11;
            public const uint String = 12;
            public const uint DateTime = 13;
            public const uint Text = 14;
            public const uint UUID = 15;
            public const uint DataSet = 16;
            public const uint Bytes = 17;
            public const uint File = 18;
            public const uint Template = 19;
            public const uint PropertySet = 20;
            public const uint PropertySetList = 21;
        }

        /// <summary>
        /// Constant protobuf payload attribute types
        /// </summary>
        public struct AttributeTypes
        {
            /// <summary>
            /// Each name serves both as an XML attribute name and, for ItemID, Quality and
            /// StatusCode, as a property-set key that Decode looks up with IndexOf, so renaming one
            /// changes the XML format and the stored keys together.
            /// </summary>
            public const string ItemID     = "ItemID";
            public const string Alias      = "Alias";
            public const string Name       = "Name";
            public const string Value      = "Value";
            public const string DataType   = "DataType";
            public const string Quality    = "Quality";
            public const string Timestamp  = "Timestamp";
            public const string Description = "Description";
            public const string Computer = "Computer";
            public const string Server = "Server";
            public const string Sequence = "Sequence";
            public const string Historical = "Historical";
            public const string Transient  = "Transient";
            public const string StatusCode = "StatusCode";
        }

        /// <summary>
        /// These are static fields rather than constants, so an assignment anywhere changes the
        /// name for every later reader.
        /// </summary>
        public struct ItemName
        {
            public static string XmlPayload = "XmlPayload";
            public static string StringPayload = "StringPayload";
            public static string BytePayload = "BytePayload";
            public static string Topic = "Topic";
        }

        #region Payload Encoding

        /// <summary>
        /// Parses the XML text and encodes its root element; a parse error or an exception from
        /// encoding is logged and the caller gets null instead of bytes.
        /// </summary>
        public static byte[] Encode(string payload)
        {
            try
            {
                var xd = new XmlDocument();
                // With no resolver, loading does not fetch external resources referenced by the
                // document.
                xd.XmlResolver = null;
                xd.LoadXml(payload);
                return Encode(xd.DocumentElement);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }

        }

        /// <summary>
        /// Exceptions thrown here reach the caller; only the string overload catches and logs them.
        /// </summary>
        public static byte[] Encode(XmlElement payload)
        {
            return EncodeProtobuf(EncodePayload(payload));
        }

        /// <summary>
        /// Encode sparkplug format payload
        /// </summary>
        public static Payload EncodePayload(string payload)
        {
            // Does the same parsing as Encode(string) but stops at the Payload message, so callers
            // can inspect or change it before calling EncodeProtobuf.
            try
            {
                var xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(payload);
                return EncodePayload(xd.DocumentElement);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Encode sparkplug format payload
        /// </summary>
        public static Payload EncodePayload(XmlElement payload)
        {
            // A null root yields null without logging, unlike the parse and encode failures, which
            // are logged.
            if (payload == null) return null;
            try
            {
                // create payload
                var protobuf = new Payload();
                // set sequence
                if (!string.IsNullOrEmpty(AttributeTypes.Sequence))
                {
                    UInt64 seq;
                    // A missing or non-numeric Sequence leaves Seq unset, so HasSeq stays false
                    // and Decode writes no Sequence attribute.
                    if (UInt64.TryParse(payload.GetAttribute(AttributeTypes.Sequence), out seq))
                    {
                        protobuf.Seq = seq;
                    }
                }
                // set timestamp
                if (!string.IsNullOrEmpty(AttributeTypes.Timestamp))
                {
                    UInt64 timestamp;
                    // A missing or non-numeric root Timestamp leaves the header timestamp unset;
                    // ParsePayloadTimestamp reads such a value as milliseconds since the Unix
                    // epoch.
                    if (UInt64.TryParse(payload.GetAttribute(AttributeTypes.Timestamp), out timestamp))
                    {
                        protobuf.Timestamp = timestamp;
                    }
                }
                // obtain metrics
                foreach (XmlElement metric in payload.ChildNodes)
                {
                    // The foreach casts every child node to XmlElement, so a comment or other
                    // non-element child throws and the catch below turns the whole payload into
                    // null; each element becomes one Metric, kept in document order.
                    var value = new Payload.Types.Metric();
                    UInt64 xds;
                    // A non-numeric Alias is ignored rather than rejected.
                    if (UInt64.TryParse(metric.GetAttribute(AttributeTypes.Alias), out xds))
                    {
                        value.Alias = xds;
                    }
                    // obtain item id
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.ItemID)))
                    {
                        // The property set is created on first use; Keys and Values are parallel
                        // lists, so every key added must be followed by exactly one value to keep
                        // the indexes that Decode reads in step.
                        value.Properties = (value.Properties ?? new Payload.Types.PropertySet());
                        value.Properties.Keys.Add(AttributeTypes.ItemID);
                        var valu = new Payload.Types.PropertyValue { Type = Utilities.SparkplugDataTypes.String, StringValue = metric.GetAttribute(AttributeTypes.ItemID) };
                        value.Properties.Values.Add(valu);
                    }
                    // set name
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.Name)))
                    {
                        value.Name = metric.GetAttribute(AttributeTypes.Name);
                    }
                    // set quality
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.Quality)))
                    {
                        uint quality;
                        // A numeric Quality is stored as a UInt32 property, anything else as a
                        // string, and Decode reverses the choice: "192" becomes IntValue 192,
                        // while "Good" becomes StringValue "Good".
                        if (uint.TryParse(metric.GetAttribute(AttributeTypes.Quality), out quality))
                        {
                            value.Properties = (value.Properties ?? new Payload.Types.PropertySet());
                            value.Properties.Keys.Add(AttributeTypes.Quality);
                            var valu = new Payload.Types.PropertyValue { Type = Utilities.SparkplugDataTypes.UInt32, IntValue = quality };
                            value.Properties.Values.Add(valu);
                        }
                        else
                        {
                            value.Properties = (value.Properties ?? new Payload.Types.PropertySet());
                            value.Properties.Keys.Add(AttributeTypes.Quality);
                            var valu = new Payload.Types.PropertyValue { Type = Utilities.SparkplugDataTypes.String, StringValue = metric.GetAttribute(AttributeTypes.Quality) };
                            value.Properties.Values.Add(valu);
                        }
                    }
                    // set statuscode
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.StatusCode)))
                    {
                        // StatusCode is always kept as text, whatever its content.
                        value.Properties = (value.Properties ?? new Payload.Types.PropertySet());
                        value.Properties.Keys.Add(AttributeTypes.StatusCode);
                        var valu = new Payload.Types.PropertyValue { Type = Utilities.SparkplugDataTypes.String, StringValue = metric.GetAttribute(AttributeTypes.StatusCode) };
                        value.Properties.Values.Add(valu);
                    }
                    // set timestamp
                    UInt64 timestamp_;
                    // A metric timestamp is only set when it parses as an unsigned 64-bit number;
                    // a negative or textual value is dropped.
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.Timestamp)) &&
                        UInt64.TryParse(metric.GetAttribute(AttributeTypes.Timestamp), out timestamp_))
                    {
                        value.Timestamp = timestamp_;
                    }
                    // set datatype
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.DataType)))
                    {
                        UInt32 datatype;
                        // DataType must be numeric; otherwise the metric gets no datatype and its
                        // Value attribute is ignored entirely.
                        if (UInt32.TryParse(metric.GetAttribute(AttributeTypes.DataType), out datatype))
                        {
                            value.Datatype = datatype;
                            var data = metric.GetAttribute(AttributeTypes.Value);
                            // GetAttribute returns an empty string for a missing attribute, so
                            // data is never null here; "null" in any letter case marks the metric
                            // as null instead of giving it a value.
                            if (data.ToLower().Equals("null"))
                            {
                                value.IsNull = true;
                            }
                            else
                            {
                                // Types without a case here, such as UUID or Bytes, keep their
                                // datatype but no value, and a value that fails to parse also
                                // leaves the value unset.
                                switch (value.Datatype)
                                {
                                    case SparkplugDataTypes.Int8:
                                        sbyte int8;
                                        if (sbyte.TryParse(data, out int8))
                                        {
                                            // Negative signed values are stored as their
                                            // two's-complement bit pattern in the default
                                            // unchecked context: Int8 "-1" becomes IntValue
                                            // 4294967295, which Decode casts back to -1.
                                            value.IntValue = (uint)int8;
                                        }
                                        break;
                                    case SparkplugDataTypes.Int16:
                                        Int16 int16;
                                        if (Int16.TryParse(data, out int16))
                                        {
                                            // Int16 "-2" is stored as IntValue 4294967294 and
                                            // comes back through the Int16 cast in Decode as -2.
                                            value.IntValue = (uint)int16;
                                        }
                                        break;
                                    case SparkplugDataTypes.Int32:
                                        Int32 int32;
                                        if (Int32.TryParse(data, out int32))
                                        {
                                            value.IntValue = (uint)int32;
                                        }
                                        break;
                                    case SparkplugDataTypes.UInt8:
                                        byte uint8;
                                        if (byte.TryParse(data, out uint8))
                                        {
                                            value.IntValue = uint8;
                                        }
                                        break;
                                    case SparkplugDataTypes.UInt16:
                                        UInt16 uint16;
                                        if (UInt16.TryParse(data, out uint16))
                                        {
                                            value.IntValue = uint16;
                                        }
                                        break;
                                    case SparkplugDataTypes.UInt32:
                                        UInt32 uint32;
                                        if (UInt32.TryParse(data, out uint32))
                                        {
                                            value.IntValue = uint32;
                                        }
                                        break;
                                    case SparkplugDataTypes.Int64:
                                        Int64 int64;
                                        if (Int64.TryParse(data, out int64))
                                        {
                                            // Int64 "-1" is stored as LongValue
                                            // 18446744073709551615 and restored by the Int64 cast
                                            // in Decode.
                                            value.LongValue = (UInt64)int64;
                                        }
                                        break;
                                    case SparkplugDataTypes.UInt64:
                                        UInt64 uint64;
                                        if (UInt64.TryParse(data, out uint64))
                                        {
                                            value.LongValue = uint64;
                                        }
                                        break;
                                    case SparkplugDataTypes.Boolean:
                                        bool uint1;
                                        // Accepts "true" or "false" in any case, then any integer
                                        // (zero is false, anything else true), then "on" or "off"
                                        // in any case; "ON" gives true, "0" gives false, and other
                                        // text leaves the value unset.
                                        if (bool.TryParse(data, out uint1))
                                        {
                                            value.BooleanValue = uint1;
                                        }
                                        else
                                        {
                                            int ab;
                                            if (int.TryParse(data, out ab))
                                            {
                                                value.BooleanValue = (ab != 0);
                                            }
                                            else if (data.ToLower().Equals("on"))
                                            {
                                                value.BooleanValue = true;
                                            }
                                            else if (data.ToLower().Equals("off"))
                                            {
                                                value.BooleanValue = false;
                                            }
                                        }
                                        break;
                                    case SparkplugDataTypes.Double:
                                        double uint10;
                                        // Double and float text is parsed with the current
                                        // culture, so the decimal separator the XML must use
                                        // depends on the culture of the running process.
                                        if (double.TryParse(data, out uint10))
                                        {
                                            value.DoubleValue = uint10;
                                        }
                                        break;
                                    case SparkplugDataTypes.Float:
                                        float uint9;
                                        if (float.TryParse(data, out uint9))
                                        {
                                            value.FloatValue = uint9;
                                        }
                                        break;
                                    case SparkplugDataTypes.String:
                                    case SparkplugDataTypes.DateTime:
                                    case SparkplugDataTypes.Text:
                                        // These types copy the text unchanged; a missing Value
                                        // attribute gives an empty string rather than an unset
                                        // value.
                                        value.StringValue = data;
                                        break;
                                }
                            }
                        }
                    }
                    // set transient
                    bool transient;
                    // Transient and Historical are set only when they parse as a boolean, so
                    // "True" and "false" work but "1" is ignored.
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.Transient)) &&
                        bool.TryParse(metric.GetAttribute(AttributeTypes.Transient), out transient))
                    {
                        value.IsTransient = transient;
                    }
                    // set historical
                    bool historical;
                    if (!string.IsNullOrEmpty(metric.GetAttribute(AttributeTypes.Historical)) &&
                        bool.TryParse(metric.GetAttribute(AttributeTypes.Historical), out historical))
                    {
                        value.IsHistorical = historical;
                    }
                    // obtain publisher browse path
                    if (!string.IsNullOrEmpty(metric.GetAttribute("PublisherBrowsePath")))
                    {
                        // PublisherBrowsePath is stored as a string property under its literal
                        // name, since it has no AttributeTypes entry.
                        value.Properties = (value.Properties ?? new Payload.Types.PropertySet());
                        value.Properties.Keys.Add("PublisherBrowsePath");
                        var valu = new Payload.Types.PropertyValue { Type = Utilities.SparkplugDataTypes.String, StringValue = metric.GetAttribute("PublisherBrowsePath") };
                        value.Properties.Values.Add(valu);
                    }
                    // A metric is added even when none of its attributes were usable, leaving it
                    // with default fields.
                    protobuf.Metrics.Add(value);
                }
                return protobuf;
            }
            catch (Exception ex)
            {
                // Any exception from any metric discards the whole payload, not just the metric
                // that failed.
                WriteLog(ex);
                return null;
            }
        }

        public static byte[] EncodeProtobuf(Payload payload)
        {
            // Produces the protobuf binary form that DecodeProtobuf parses back.
            return payload.ToByteArray();
        }

        public static DateTime ParsePayloadTimestamp(UInt64 value)
        {
            DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The value counts milliseconds after the Unix epoch in UTC: 1000 gives one second
            // after the epoch and 0 gives the epoch itself.
            return dt1970.AddMilliseconds(value);
        }

        #endregion

        #region Payload Decoding

        public static Payload DecodeProtobuf(Byte[] payload)
        {
            try
            {
                // Malformed bytes make the parser throw; the error is logged and null is returned,
                // which callers such as Decode(byte[]) pass on.
                return Payload.Parser.ParseFrom(payload);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the XML form that EncodePayload reads, creating a new XmlDocument for each
        /// call; a null protobuf throws at the first property access and ends in the outer catch,
        /// which logs and returns null.
        /// </summary>
        public static XmlElement Decode(Payload protobuf)
        {
            try
            {
                // create xmldocument
                var document = new System.Xml.XmlDocument();
                // create payload
                var payload = document.CreateElement("Payload");
                // set payload type
                payload.SetAttribute("PayloadType", "String");
                // obtain properties
                if (protobuf.HasTimestamp)
                {
                    // Header fields are written only when present, so a payload encoded without
                    // Timestamp or Sequence round-trips without them.
                    payload.SetAttribute(AttributeTypes.Timestamp, protobuf.Timestamp.ToString());
                }
                if (protobuf.HasSeq)
                {
                    payload.SetAttribute(AttributeTypes.Sequence, protobuf.Seq.ToString());
                }

                // obtain metrics
                foreach (var metric_item in protobuf.Metrics)
                {
                    // Each metric has its own try block, so a failing metric is logged and
                    // skipped, its element is never appended, and the remaining metrics are still
                    // decoded.
                    try
                    {
                        var metric = document.CreateElement("Metric");
                        if (metric_item.HasAlias)
                        {
                            metric.SetAttribute(AttributeTypes.Alias, metric_item.Alias.ToString());
                        }
                        if (metric_item.Properties != null)
                        {
                            // IndexOf finds the key's position in Keys and the same index is read
                            // from Values, relying on the encoder adding one value per key in the
                            // same order.
                            var js = metric_item.Properties.Keys.IndexOf(AttributeTypes.ItemID);
                            if (js >= 0)
                            {
                                metric.SetAttribute(AttributeTypes.ItemID, metric_item.Properties.Values[js].StringValue);
                            }
                        }
                        if (metric_item.HasName)
                        {
                            metric.SetAttribute(AttributeTypes.Name, metric_item.Name);
                        }
                        if (metric_item.Properties != null)
                        {
                            var js = metric_item.Properties.Keys.IndexOf(AttributeTypes.Quality);
                            if (js >= 0)
                            {
                                // Mirrors the encoder's choice: a numeric quality comes back from
                                // IntValue, a textual one from StringValue, and a quality with
                                // neither field writes no attribute.
                                if (metric_item.Properties.Values[js].HasIntValue)
                                {
                                    metric.SetAttribute(AttributeTypes.Quality, metric_item.Properties.Values[js].IntValue.ToString());
                                }
                                else if (metric_item.Properties.Values[js].HasStringValue)
                                {
                                    metric.SetAttribute(AttributeTypes.Quality, metric_item.Properties.Values[js].StringValue.ToString());
                                }
                            }
                        }
                        if (metric_item.Properties != null)
                        {
                            var js = metric_item.Properties.Keys.IndexOf(AttributeTypes.StatusCode);
                            if (js >= 0 && metric_item.Properties.Values[js].HasStringValue)
                            {
                                metric.SetAttribute(AttributeTypes.StatusCode, metric_item.Properties.Values[js].StringValue.ToString());
                            }
                        }
                        if (metric_item.HasTimestamp)
                        {
                            metric.SetAttribute(AttributeTypes.Timestamp, metric_item.Timestamp.ToString());
                        }
                        // When a datatype is present the Value attribute is always written, as
                        // "null" for null metrics, as an empty string when no matching field is
                        // set, and for types without a case.
                        if (metric_item.HasDatatype)
                        {
                            metric.SetAttribute(AttributeTypes.DataType, metric_item.Datatype.ToString());
                            var attribute = "";
                            if (metric_item.IsNull)
                            {
                                attribute = "null";
                            }
                            else
                            {
                                switch (metric_item.Datatype)
                                {
                                    case SparkplugDataTypes.Int8:
                                        // Casting the stored unsigned pattern back to the signed
                                        // type restores the sign: IntValue 4294967295 cast to
                                        // sbyte prints "-1"; the LongValue branch covers senders
                                        // that put small integers in the 64-bit field.
                                        if (metric_item.HasIntValue) attribute = ((sbyte)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((sbyte)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.Int16:
                                        if (metric_item.HasIntValue) attribute = ((Int16)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((Int16)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.Int32:
                                        if (metric_item.HasIntValue) attribute = ((Int32)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((Int32)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.UInt8:
                                        if (metric_item.HasIntValue) attribute = ((byte)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((byte)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.UInt16:
                                        if (metric_item.HasIntValue) attribute = ((UInt16)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((UInt16)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.UInt32:
                                        if (metric_item.HasIntValue) attribute = ((UInt32)metric_item.IntValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = metric_item.LongValue.ToString(); }
                                        break;
                                    case SparkplugDataTypes.Int64:
                                        if (metric_item.HasLongValue) attribute = ((Int64)metric_item.LongValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = ((Int64)metric_item.LongValue).ToString(); }
                                        break;
                                    case SparkplugDataTypes.UInt64:
                                        if (metric_item.HasLongValue) attribute = ((UInt64)metric_item.LongValue).ToString();
                                        else if (metric_item.HasLongValue) { attribute = metric_item.LongValue.ToString(); }
                                        break;
                                    case SparkplugDataTypes.Boolean:
                                        // bool.ToString yields "True" or "False", which
                                        // bool.TryParse in EncodePayload accepts, so booleans
                                        // round-trip.
                                        if (metric_item.HasBooleanValue) attribute = ((bool)metric_item.BooleanValue).ToString();
                                        break;
                                    case SparkplugDataTypes.Double:
                                        // A Double metric falls back to FloatValue when only the
                                        // float field is set.
                                        if (metric_item.HasDoubleValue) { var ms = (double)metric_item.DoubleValue; attribute = ms.ToString(); }
                                        else if (metric_item.HasFloatValue) attribute = metric_item.FloatValue.ToString();
                                        break;
                                    case SparkplugDataTypes.Float:
                                        // Routing the float through its own string before widening
                                        // keeps its short form: 0.1f widened directly prints
                                        // 0.100000001490116, while this path prints 0.1.
                                        if (metric_item.HasFloatValue) { var ms = Convert.ToDouble(metric_item.FloatValue.ToString()); attribute = ms.ToString(); }
                                        else if (metric_item.HasDoubleValue) { var ms = (double)metric_item.DoubleValue; ms = Convert.ToDouble(ms.ToString()); attribute = ms.ToString(); }
                                        break;
                                    case SparkplugDataTypes.String:
                                    case SparkplugDataTypes.DateTime:
                                    case SparkplugDataTypes.Text:
                                        if (metric_item.HasStringValue) attribute = metric_item.StringValue;
                                        break;
                                }
                            }
                            // Value is set even when empty, so a decoded metric with a datatype
                            // always has a Value attribute.
                            metric.SetAttribute(AttributeTypes.Value, attribute);
                        }
                        else
                        {
                            if (metric_item.Properties != null)
                            {
                                // Without a datatype field, a DataType entry in the property set,
                                // read as a string, supplies the DataType attribute, and no Value
                                // attribute is written.
                                var js = metric_item.Properties.Keys.IndexOf(AttributeTypes.DataType);
                                if (js >= 0)
                                {
                                    metric.SetAttribute(AttributeTypes.DataType, metric_item.Properties.Values[js].StringValue.ToString());
                                }
                            }
                        }
                        // Transient and Historical are written for every metric as "True" or
                        // "False", so decoded XML always has them even when the sender never set
                        // them.
                        metric.SetAttribute(AttributeTypes.Transient, metric_item.IsTransient.ToString());
                        metric.SetAttribute(AttributeTypes.Historical, metric_item.IsHistorical.ToString());
                        if (metric_item.Properties != null)
                        {
                            var js = metric_item.Properties.Keys.IndexOf(AttributeTypes.ItemID);
                            if (js > 0)
                            {
                                metric.SetAttribute(AttributeTypes.ItemID, metric_item.Properties.Values[js].StringValue);
                            }
                        }
                        if (metric_item.Properties != null)
                        {
                            // Restores the browse path stored by EncodePayload under the same
                            // literal key.
                            var js = metric_item.Properties.Keys.IndexOf("PublisherBrowsePath");
                            if (js >= 0)
                            {
                                metric.SetAttribute("PublisherBrowsePath", metric_item.Properties.Values[js].StringValue);
                            }
                        }
                        // Metrics are appended in protobuf order, matching the order EncodePayload
                        // read them.
                        payload.AppendChild(metric);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                    }
                }
                // Overwrites the "String" value set at creation, so every element this method
                // returns reports SparkplugB.
                payload.SetAttribute("PayloadType", "SparkplugB");
                return payload;
            }
            catch (Exception ex)
            {
                // Reached for failures outside the metric loop, including a null protobuf.
                WriteLog(ex);
                return null;
            }
        }

        public static XmlElement Decode(Byte[] payload)
        {
            try
            {
                // Bad bytes are logged once by DecodeProtobuf, which returns null; Decode(Payload)
                // then fails on that null, logs a second time and returns null.
                return Decode(DecodeProtobuf(payload));
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                return null;
            }
        }

        public static XmlElement ConvertToXmlElement(JsonContainer container)
        {
            try
            {
                // Serializes the container to XML text, then reloads the text into a new
                // XmlDocument so the caller receives an XmlElement rather than a string.
                var xmlSerializer = new XmlSerializer(typeof(JsonContainer));
                using (StringWriter textWriter = new StringWriter())
                {
                    using (var xmlWriter = XmlWriter.Create(textWriter))
                    {
                        xmlSerializer.Serialize(xmlWriter, container);
                        var xd = new System.Xml.XmlDocument();
                        // The reloaded document is unrelated to any other document, so importing
                        // the element elsewhere needs ImportNode.
                        xd.LoadXml(textWriter.ToString());
                        return xd.DocumentElement;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
            // Serializer or XML errors are logged and give null.
            return null;
        }

        #endregion

        #region Utilities

        public static XmlElement ConverToXmlElement(UInt64 index, Boolean encode, DateTime timestamp, String topic, String json, int byte_size, UInt64 total_count, Int64 byte_index)
        {
            // Builds the container from the separate values and converts it in one step, with the
            // arguments passed through in the same order.
            return ConvertToXmlElement(ConvertToJsonContainer(index, encode, timestamp, topic, json, byte_size, total_count, byte_index));
        }

        /// <summary>
        /// Convert a json view container to plugin specific container
        /// </summary>
        public static JsonContainer ConvertToJsonContainer(JsonViewContainer container, UInt64 total_count)
        {
            // Uses RawJson when set, otherwise PayloadString; the size argument is the length of
            // the binary protobuf obtained by parsing PayloadString as protobuf JSON, so invalid
            // JSON throws here and is not caught.
            return new JsonContainer(container.MessageCount, container.Encoded, container.Timestamp, container.TargetTopic, container.RawJson ?? container.PayloadString, Payload.Parser.ParseJson(container.PayloadString).ToByteArray().Length, total_count, container.ByteFileIndex);
        }

        /// <summary>
        /// Creation Function For Inline Container Creation
        /// </summary>
        public static JsonContainer ConvertToJsonContainer(UInt64 index, Boolean encode, DateTime timestamp, String topic, String json, int byte_size, UInt64 total_count, Int64 byte_index) 
        {
            // Passes the arguments straight to the JsonContainer constructor in the order given.
            return new JsonContainer(index, encode, timestamp, topic, json, byte_size, total_count, byte_index);
        }

        /// <summary>
        /// Initialize Logger
        /// </summary>
        private static void InitializeLogTracker()
        {
            try
            {
                // The logger is created and initialized lazily on the first log call, so nothing
                // has to set it up beforehand.
                if (Logger == null)
                {
                    Logger = new LogTracker();
                }
                if (!Logger.Initialized)
                {
                    // The file name ends with the first eight characters of a new GUID, so each
                    // initialization writes to a differently named log.
                    Logger.Initialize("OPC Expert Protobuf Server/Log Files", String.Format("Protobuf Server Plugin.{0}", Guid.NewGuid().ToString().Substring(0, 8)));
                }
            }
            catch (Exception ex)
            {
                // A failure to set up logging goes only to the console, so logging never throws
                // into the caller.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Retrieve Linker Timestamp
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            // Reads the first 2048 bytes of the assembly file; the offset and the timestamp field
            // read from that buffer must both lie within those bytes.
            var filePath = assembly.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            var buffer = new byte[2048];
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);
            // Byte 60 holds the 32-bit offset of the PE header, and the linker timestamp lies
            // eight bytes past it, counted in seconds since the Unix epoch.
            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);
            var tz = target ?? TimeZoneInfo.Local;
            // The UTC link time is converted to the given zone, or to the local zone when target
            // is null.
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
            return localTime;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Outputs To Log File
        /// </summary>
        public static void WriteLog(Exception exception)
        {
            try
            {
                InitializeLogTracker();
                // Frame 1 of the new stack trace is the method that called WriteLog, so each entry
                // names the method that caught the exception.
                Logger.WriteError(string.Format("{0} - {1} : {2}", new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.Message));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Outputs To Log File
        /// </summary>
        public static void WriteLog(String format, params Object[] obj)
        {
            try
            {
                InitializeLogTracker();
                // A null argument array logs the format text unchanged; otherwise it is formatted,
                // so a stray brace in the format throws and the message is sent to the console by
                // the catch below.
                Logger.WriteInfo((obj == null) ? format : string.Format(format, obj));
                // Informational messages go to both the log file and the console, while exceptions
                // go only to the log.
                Console.WriteLine((obj == null) ? format : string.Format(format, obj));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reference to logging object
        /// </summary>
        private static LogTracker Logger;

        #endregion

    }

}
