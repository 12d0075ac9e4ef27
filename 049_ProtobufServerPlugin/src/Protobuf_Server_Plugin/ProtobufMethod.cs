/*
 * Exposes one named plugin method (Encode, Decode, Restart or GoTo) as a device item whose child
 * arguments are built from that name when it is constructed. Call writes positional values into
 * the input arguments, dispatches on Name, and returns the values of the items that operation
 * produces. Encode feeds an XML element or string through Utilities into protobuf bytes, Decode
 * turns bytes back into XML, and GoTo pages through the shared ProtobufDevice.JsonArchiver and
 * returns one archived container as XML. Each encode or decode is reported through the
 * TopicHandler delegate, and failures inside the operations are logged with Utilities.WriteLog
 * instead of being thrown.
 */
#pragma warning disable 1591
using JsonUtilities;
using Org.Eclipse.Tahu.Protobuf;
using PlugIn;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Protobuf_Server_Plugin
{
    /// <summary>
    /// Implements both the browsable item and the callable method interfaces, so the same object
    /// serves as a tree node whose children are its arguments and as the target of Call.
    /// </summary>
    internal class ProtobufMethod : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Public field that the owner may assign; while it is null, encode and decode still run
        /// but nothing is reported, because PayloadHandler invokes it with a null check.
        /// </summary>
        public ProtobufMethod.PayloadDelegate TopicHandler;

        public ChildType Type
        {
            // The kind is fixed at Method; the setter accepts a value and discards it.
            get { return ChildType.Method; }
            set { }
        }

        public string ItemID { get; set; }

        public string Name { get; set; }

        public string ServerID { get; set; }

        public uint TypeDefinition { get; set; }
                
        /// <summary>
        /// Keyed by each argument's ItemID, built as this ItemID plus "." plus the argument name;
        /// Dictionary.Add throws on a repeated key, so two arguments of one method may not share a
        /// name.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ItemProperties Properties { get; set; } = new ItemProperties();

        public bool Enabled { get; set; }

        /// <summary>
        /// Plain counter moved by IncreaseRef and DecreaseRef, with no bounds checks and no
        /// locking.
        /// </summary>
        public int Refs { get; set; } = 0;
        
        public ProtobufMethod(string method_type, string identifier)
        {
            // Name selects which arguments are created, so it and ItemID must be set before the
            // two Create calls, which read both.
            this.Name = method_type;
            this.ItemID = identifier;
            // Inputs are added before outputs, and each Create method logs its own exceptions, so
            // a failure in one still lets the other run.
            this.CreateInputArguments();
            this.CreateOutputArguments();
        }

        /// <summary>
        /// Accepts the value and discards it; the method keeps no queue of its own.
        /// </summary>
        public void AddValueToQueue(object value) {}

        public List<IDeviceChild> Browse()
        {
            // Returns a new list each call, so callers may change it without touching Children.
            return Enumerable.ToList<IDeviceChild>((IEnumerable<IDeviceChild>) this.Children.Values);
        }

        /// <summary>
        /// The values are given to the input arguments in their order; the outputs' values come back.
        /// </summary>
        public List<object> Call(List<object> arguments)
        {
            // Positions follow the order in which Children.Values yields the input arguments;
            // extra values are ignored, and a missing value leaves that argument holding whatever
            // it held from the previous call.
            List<IDeviceItem> inputarguments = GetInputArguments();
            for (int i = 0; i < inputarguments.Count && i < arguments.Count; i++)
                inputarguments[i].Properties.Value = arguments[i];
            // An unknown Name makes CallItems return null and the null-conditional passes that
            // null out to the caller; otherwise each returned item's current value becomes one
            // list entry.
            return CallItems(inputarguments)?.Select(o => o.Properties.Value).ToList();
        }

        private List<IDeviceItem> CallItems(List<IDeviceItem> inputarguments)
        {
            // Case-sensitive string match; "encode" falls to the default branch.
            switch (this.Name)
            {
                case "Encode":
                    return this.Encode(inputarguments);
                case "Decode":
                    return this.Decode(inputarguments);
                case "Restart":
                    return this.Restart(inputarguments);
                case "GoTo":
                    return this.GoTo(inputarguments);
                default:
                    return (List<IDeviceItem>) null;
            }
        }
        
        public int DecreaseRef()
        {
            // Not clamped at zero, so an extra release makes Refs negative.
            this.Refs--;
            return this.Refs;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Keeps only ProtobufArgument children whose attribute is InputArgument; any other
            // IDeviceChild type is dropped by the null check, and a new list is built on every
            // call.
            return Enumerable.ToList<IDeviceItem>(Enumerable.Cast<IDeviceItem>((IEnumerable) Enumerable.Where<IDeviceChild>((IEnumerable<IDeviceChild>) this.Children.Values, (Func<IDeviceChild, bool>) (c =>
            {
                ProtobufArgument protobufArgument = c as ProtobufArgument;
                if (protobufArgument != null)
                    return protobufArgument.AttributeType == ProtobufArgument.AttributeItems.InputArgument;
                else
                    return false;
            }))));
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            // Same filter as GetInputArguments, selecting OutputArgument children.
            return Enumerable.ToList<IDeviceItem>(Enumerable.Cast<IDeviceItem>((IEnumerable) Enumerable.Where<IDeviceChild>((IEnumerable<IDeviceChild>) this.Children.Values, (Func<IDeviceChild, bool>) (c =>
            {
                ProtobufArgument protobufArgument = c as ProtobufArgument;
                if (protobufArgument != null)
                    return protobufArgument.AttributeType == ProtobufArgument.AttributeItems.OutputArgument;
                else
                    return false;
            }))));
        }

        public int IncreaseRef()
        {
            this.Refs++;
            return this.Refs;
        }

        public void SetValue(object value) {}
        
        private void CreateInputArguments()
        {
            try
            {
                // Restart and any other name match no case, so such a method gets no input
                // arguments.
                switch (this.Name)
                {
                    case "Encode":
                    {
                        // Declared as XmlElement, but Encode also accepts a non-XML value here and
                        // encodes its string form.
                        var xml_input = new ProtobufArgument("InputArgument", ItemID + ".InputArgument", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(XmlElement), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(xml_input.ItemID, xml_input);

                        var topic_input = new ProtobufArgument("Topic", ItemID + ".Topic", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(string),
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(topic_input.ItemID, topic_input);
                        break;
                    }
                    case "Decode":
                    {
                        // Decode only converts a value that is actually a byte[]; anything else
                        // leaves DecodeBytePayload returning null.
                        var payload_input = new ProtobufArgument("InputArgument", ItemID + ".InputArgument", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(byte[]), 
                            StatusCode = 0,
                            Writeable = false
                        });
                        this.Children.Add(payload_input.ItemID, payload_input);

                        var topic_input = new ProtobufArgument("Topic", ItemID + ".Topic", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(string), 
                            StatusCode = 0,
                            Writeable = false
                        });
                        this.Children.Add(topic_input.ItemID, topic_input);
                        break;
                    }
                    case "GoTo":
                    {
                        // GoTo takes four inputs; its body looks them up by these names, not by
                        // position.
                        var next = new ProtobufArgument("Next", ItemID + ".Next", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(bool), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(next.ItemID, next);

                        var index = new ProtobufArgument("Index", ItemID + ".Index", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(long), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(index.ItemID, index);

                        // The int stored here selects JsonArchiver.EncodeCase inside GoTo.
                        var case_type = new ProtobufArgument(
                            "EncodeCase", ItemID + ".EncodeCase", ProtobufArgument.AttributeItems.InputArgument,
                            new ItemProperties()
                            {
                                DataType = typeof(int),
                                StatusCode = 0,
                                Writeable = false
                            });
                        this.Children.Add(case_type.ItemID, case_type);

                        var topic_input = new ProtobufArgument("Topic", ItemID + ".Topic", ProtobufArgument.AttributeItems.InputArgument, new ItemProperties()
                        {
                            DataType = typeof(string), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(topic_input.ItemID, topic_input);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Arguments added before the exception stay in Children, so a method can be left
                // with only some of its inputs.
                Utilities.WriteLog(ex);
            }
        }

        private void CreateOutputArguments()
        {
            try
            {
                // Restart gets no output argument, which is why its GetOutputArguments result is
                // an empty list.
                switch (this.Name)
                {
                    case "Encode":
                    {
                        // The "OutputArgument" name matters: the encode and decode helpers look it
                        // up by this exact name.
                        var bytes_output = new ProtobufArgument("OutputArgument", string.Format("{0}.{1}", ItemID, "OutputArgument"), ProtobufArgument.AttributeItems.OutputArgument, new ItemProperties()
                        {
                            DataType = typeof(byte[]), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(bytes_output.ItemID, bytes_output);
                        break;
                    }
                    case "Decode":
                    {
                        var xml_output = new ProtobufArgument("OutputArgument", string.Format("{0}.{1}", ItemID, "OutputArgument"), ProtobufArgument.AttributeItems.OutputArgument, new ItemProperties()
                        {
                            DataType = typeof(XmlElement), 
                            StatusCode = 0, 
                            Writeable = false
                        });
                        this.Children.Add(xml_output.ItemID, xml_output);
                        break;
                    }
                    case "GoTo":
                    {
                        // GoTo reads the first output with FirstOrDefault, so it relies on this
                        // being its only output.
                        var xml_output = new ProtobufArgument("OutputArgument", string.Format("{0}.{1}", ItemID, "OutputArgument"), ProtobufArgument.AttributeItems.OutputArgument, new ItemProperties()
                        {
                            DataType = typeof(XmlElement),
                            StatusCode = 0,
                            Writeable = false
                        });
                        this.Children.Add(xml_output.ItemID, xml_output);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }
        
        private List<IDeviceItem> Encode(List<IDeviceItem> input_items)
        {
            // Returned empty when no payload argument is found or an exception is caught.
            var result = new List<IDeviceItem>();

            try
            {
                var topic = this.GetTopicArgument(input_items);
                // Search order is "InputArgument" first, then the Utilities XmlPayload name, then
                // the StringPayload name; the first match wins.
                var payload = input_items.FirstOrDefault(i => i.Name == "InputArgument");
                
                // Input argument detected
                if (payload != null)
                {
                    // Verify xml
                    var xml_element = payload.Properties.Value as XmlElement;
                    // Example: an XmlElement value takes the XML path, while a value such as the
                    // string "42" or a number takes the string path through GetValueAsString.
                    return xml_element != null ? new List<IDeviceItem>() {this.EncodeXmlPayload(payload, topic)} : new List<IDeviceItem>() {this.EncodeStringPayload(payload, topic)};
                }

                // Get other payload arguments
                payload = input_items.FirstOrDefault(i => i.Name == Utilities.ItemName.XmlPayload);
                if (payload != null)
                    return new List<IDeviceItem>() { this.EncodeXmlPayload(payload, topic) };
                
                payload = input_items.FirstOrDefault(i => i.Name == Utilities.ItemName.StringPayload);
                if (payload != null)
                    return new List<IDeviceItem>() {this.EncodeStringPayload(payload, topic)};
                
                // Encode message failed
                if (input_items.Any())
                    Utilities.WriteLog("Encode method call did not find any proper input arguments");
                else
                    Utilities.WriteLog("Encode method call did not contain any input arguments");
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return result;
        }

        private IDeviceItem EncodeXmlPayload(IDeviceItem xml_item, string topic)
        {
            // Set output
            if (GetOutputArguments().FirstOrDefault(i => i.Name == "OutputArgument") is ProtobufArgument output)
            {
                // Encode Payload for xml
                if (xml_item.Properties.Value is XmlElement xml)
                {
                    // The decoded container is kept so PayloadHandler can report it, and the byte
                    // length reported is the size of the encoded result.
                    var protobuf_container = Utilities.EncodePayload(xml);
                    var protobuf_encoded = Utilities.EncodeProtobuf(protobuf_container);
                    output.SetValue(protobuf_encoded);
                    this.PayloadHandler(true, topic, protobuf_container, protobuf_encoded.Length);
                }
                // Returned even when the input is not an XmlElement; in that case SetValue is
                // skipped and the output keeps its previous value, with nothing reported.
                return output;
            }

            // Set with new argument
            var payload_arg = new ProtobufItem(Utilities.ItemName.BytePayload, typeof (byte[]));
            if (xml_item.Properties.Value is XmlElement xml_encoded)
            {
                var protobuf_container = Utilities.EncodePayload(xml_encoded);
                var protobuf_encoded = Utilities.EncodeProtobuf(protobuf_container);
                payload_arg.SetValue(protobuf_encoded);
                this.PayloadHandler(true, topic, protobuf_container, protobuf_encoded.Length);
            }
            return payload_arg;
        }

        private IDeviceItem EncodeStringPayload(IDeviceItem string_item, string topic)
        {
            // Set output
            if (GetOutputArguments().FirstOrDefault(i => i.Name == "OutputArgument") is ProtobufArgument output)
            {
                // Encode Payload for string
                var protobuf_container = Utilities.EncodePayload(string_item.Properties.GetValueAsString());
                var protobuf_encoded = Utilities.EncodeProtobuf(protobuf_container);
                output.SetValue(protobuf_encoded);
                this.PayloadHandler(true, topic, protobuf_container, protobuf_encoded.Length);
                return output;
            }
            
            // Set with new argument
            var payload_arg = new ProtobufItem(Utilities.ItemName.BytePayload, typeof(byte[]));
            var payload = Utilities.EncodePayload(string_item.Properties.GetValueAsString());
            var encoded = Utilities.EncodeProtobuf(payload);
            payload_arg.SetValue(encoded);
            this.PayloadHandler(true, topic, payload, encoded.Length);
            return payload_arg;
        }

        /// <summary>
        /// Returned empty on an exception or when neither byte-payload name is present.
        /// </summary>
        private List<IDeviceItem> Decode(List<IDeviceItem> input_items)
        {
            var result = new List<IDeviceItem>();

            try
            {
                var topic = this.GetTopicArgument(input_items);
                // An item with the BytePayload name takes precedence over one named
                // "InputArgument".
                var input = input_items.FirstOrDefault(i => i.Name == Utilities.ItemName.BytePayload);

                if (input != null)
                    return new List<IDeviceItem>() { this.DecodeBytePayload(input, topic) };

                input = input_items.FirstOrDefault(i => i.Name == "InputArgument");

                if (input != null)
                    return new List<IDeviceItem>() { this.DecodeBytePayload(input, topic) };
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            return result;
        }

        /// <summary>
        /// Only a byte[] value is decoded; a string or any other type makes this return null, and
        /// Decode then returns a list holding that null.
        /// </summary>
        private IDeviceItem DecodeBytePayload(IDeviceItem byte_item, string topic)
        {
            // Convert Protobuf byte array to Xml document
            if (byte_item.Properties.Value is byte[] bytes)
            {
                // Set output
                if (GetOutputArguments().FirstOrDefault(i => i.Name == "OutputArgument") is ProtobufArgument output)
                {
                    // Decode Payload to xml
                    var protobuf_container = Utilities.DecodeProtobuf(bytes);
                    // Here the encode flag is false and the byte size is the length of the
                    // incoming bytes.
                    output.SetValue(Utilities.Decode(protobuf_container));
                    this.PayloadHandler(false, topic, protobuf_container, bytes.Length);
                    return output;
                }

                // Set with new argument
                var byte_arg = new ProtobufItem(Utilities.ItemName.BytePayload, typeof(XmlElement));
                var byte_container = Utilities.DecodeProtobuf(bytes);
                byte_arg.SetValue(Utilities.Decode(byte_container));
                this.PayloadHandler(false, topic, byte_container, bytes.Length);
                return byte_arg;
            }

            return null;
        }

        /// <summary>
        /// The try block is empty, so the inputs are not read and the call only returns the output
        /// arguments below.
        /// </summary>
        private List<IDeviceItem> Restart(List<IDeviceItem> input_items)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
            
            // Necessary for OPC Item Manager
            return this.GetOutputArguments();
        }

        private List<IDeviceItem> GoTo(List<IDeviceItem> input_items)
        {
            var result = new List<IDeviceItem>();

            try
            {
                // Without an output argument GoTo does nothing and returns an empty list.
                if (GetOutputArguments().FirstOrDefault() is ProtobufArgument output)
                {
                    var mode = JsonArchiver.EncodeCase.Both;
                    // Need topic input for validation checks
                    var topic = "";
                    if (input_items.FirstOrDefault(i => i.Name == ("Topic")) is IDeviceItem topic_input &&
                        topic_input.Properties.Value is string topic_str)
                    {
                        topic = topic_str;
                    }
                    
                    // Select encoding mode
                    if (input_items.FirstOrDefault(i => i.Name == ("EncodeCase")) is IDeviceItem case_input &&
                        case_input.Properties.Value is int case_num)
                    {
                        // EncodeCase 1 selects Encoded and 2 selects Decoded; any other int,
                        // including 0 or negatives, falls back to Both, and a value that is not
                        // boxed as int leaves Both as well.
                        switch (case_num)
                        {
                            case 1:
                                mode = JsonArchiver.EncodeCase.Encoded;
                                break;
                            case 2:
                                mode = JsonArchiver.EncodeCase.Decoded;
                                break;
                            default:
                                mode = JsonArchiver.EncodeCase.Both;
                                break;
                        }
                    }
                    
                    // Get last index
                    var last_index = -1L;

                    // The value must be boxed as long; a boxed int such as 5 fails this type
                    // pattern, so last_index stays at -1.
                    if (input_items.FirstOrDefault(i => i.Name == ("Index")) is IDeviceItem index_input &&
                        index_input.Properties.Value is long index_num)
                    {
                        last_index = index_num;   
                    }
                    
                    // With no "Next" input, or a value not boxed as bool, no branch runs and the
                    // result stays empty.
                    if (input_items.FirstOrDefault(i => i.Name == ("Next")) is IDeviceItem next_input &&
                        next_input.Properties.Value is bool next_item)
                    {
                        JsonContainer display;
                        // Trace: Index -1 with Next true gives the last container; Index 0 with
                        // Next false gives the first; Index 5 with Next true asks the archiver for
                        // the entry after 5, and Index -1 with Next false falls to the last branch
                        // and asks for the entry before -1.
                        if (last_index < 0L&& next_item)
                        {
                            display = ProtobufDevice.JsonArchiver.LastContainer;
                            // TotalCount is set from ProtobufDevice.MessageCount just before the
                            // container is converted to XML.
                            display.TotalCount = ProtobufDevice.MessageCount;
                            var xml = Utilities.ConvertToXmlElement(display);
                            output.SetValue(xml);
                            result.Add(output);
                        }
                        else if (last_index == 0 && !next_item)
                        {
                            display = ProtobufDevice.JsonArchiver.FirstContainer;
                            display.TotalCount = ProtobufDevice.MessageCount;
                            var xml = Utilities.ConvertToXmlElement(display);
                            output.SetValue(xml);
                            result.Add(output);
                        }
                        else
                        {
                            // If ProtobufDevice.JsonArchiver is null, the null-conditional gives
                            // json_item a null value, which is still passed on to
                            // ConvertToJsonContainer.
                            var json_item = next_item
                                ? ProtobufDevice.JsonArchiver?.GetNextPayloadByIndexCount(mode, last_index, topic)
                                : ProtobufDevice.JsonArchiver?.GetPreviousPayloadByIndexCount(mode, last_index, topic);
                            // The message count is passed in here so the converted container
                            // carries a total count, as the other two branches set directly.
                            display = Utilities.ConvertToJsonContainer(json_item, ProtobufDevice.MessageCount);
                            var xml_item = Utilities.ConvertToXmlElement(display);
                            output.SetValue(xml_item);
                            result.Add(output);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            // Necessary for OPC Item Manager
            return result;
        }

        /// <summary>
        /// Find the topic value in the list of input arguments
        /// </summary>
        /// <param name="input_items"></param>
        /// <returns></returns>
        private string GetTopicArgument(List<IDeviceItem> input_items)
        {
            // Looks up the Utilities ItemName.Topic name, whereas GoTo matches the literal
            // "Topic"; a missing topic item yields an empty string.
            if (input_items.FirstOrDefault(i => i.Name == Utilities.ItemName.Topic) is IDeviceItem topic_input)
                return topic_input.Properties.GetValueAsString();

            return string.Empty;
        }
        
        private void PayloadHandler(bool encode, string topic, Payload payload, int byte_size)
        {
            try
            {
                // Passes the payload's ToString text as the json argument of the string overload.
                this.PayloadHandler(encode, topic, payload.ToString(), byte_size);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        private void PayloadHandler(bool encode, string topic, string json, int byte_size)
        {
            try
            {
                // The timestamp is local time at the moment of reporting; an exception thrown by a
                // subscriber is logged here, so the encode or decode result is still returned.
                TopicHandler?.Invoke(encode, DateTime.Now, topic, json, byte_size);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        /// <summary>
        /// Signature for TopicHandler: direction flag (true for encode, false for decode), time of
        /// the report, topic, payload text and byte count.
        /// </summary>
        public delegate void PayloadDelegate(bool encode, DateTime timestamp, string topic, string json, int byte_size);
    }
}
