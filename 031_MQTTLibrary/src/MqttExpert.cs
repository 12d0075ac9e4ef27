/*
 * Builds MQTT PUBLISH packets and stores prebuilt packets by topic. Every PublishPacket overload
 * fills in defaults and funnels down to the ReadOnlySpan overload. The string overloads turn the
 * topic into bytes with MQTT.GetBytes first. The final overload sums the size of each part,
 * allocates one array of that exact size and copies the parts in wire order.
 * ExpertPublishPacketDictionary is a two-level dictionary: MQTT.TopicHasSuffix splits a full topic
 * into a prefix, which is the outer key, and a suffix, which is the inner key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MQTT_Library
{
    public class MqttExpert
    {


        // Complicated MQTT Packet Functions // 

        // Allows the user to pass a string value as the topic, which will then be converted. It will not automatically address topic prefixes. 

        public static byte[] PublishPacket(string topic, byte[] message)
        {
            // With no quality given, quality is 0 and retain and duplicate are false. The chain
            // passes packet ID 1, which is dropped later because quality is 0.
            return PublishPacket(topic, message, (byte)0);
        }
        public static byte[] PublishPacket(string topic, string message)
        {
            return PublishPacket(topic, MQTT.GetBytes(message), (byte)0);
        }
        public static byte[] PublishPacket(string topic, byte[] message, byte quality)
        {
            // Packet ID 1 is the default and reaches the packet only when quality is non-zero.
            return PublishPacket(topic, message, (ushort)1, quality);
        }
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate)
        {
            return PublishPacket(topic, message, duplicate, (byte)0, false, (ushort)1);
        }
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality)
        {
            return PublishPacket(topic, message, duplicate, quality, false, (ushort)1);
        }
        public static byte[] PublishPacket(string topic, byte[] message, ushort packet_id)
        {
            return PublishPacket(topic, message, false, (byte)0, false, packet_id);
        }
        public static byte[] PublishPacket(string topic, byte[] message, ushort packet_id, byte quality)
        {
            return PublishPacket(topic, message, false, quality, false, packet_id);
        }
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, bool retain)
        {
            return PublishPacket(topic, message, duplicate, (byte)0, retain, (ushort)1);
        }
        public static byte[] PublishPacket(string topic, string message, bool duplicate, bool retain)
        {
            return PublishPacket(topic, MQTT.GetBytes(message), duplicate, (byte)0, retain, (ushort)1);
        }
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality, bool retain)
        {
            return PublishPacket(topic, message, duplicate, quality, retain, (ushort)1);
        }
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // The topic is converted to bytes once here, so the span overload can copy them
            // straight into the packet.
            ReadOnlySpan<byte> test_topic = MQTT.GetBytes(topic);
            ReadOnlySpan<byte> test_message = message.AsSpan();
            return PublishPacket(test_topic, test_message, duplicate, quality, retain, packet_id);

        }



        public static byte[] PublishPacket(Span<byte> topic, Span<byte> message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // These explicit ReadOnlySpan locals make the call below pick the ReadOnlySpan
            // overload. Passing the Span arguments directly would bind to this same overload
            // again.
            ReadOnlySpan<byte> read_topic = topic;
            ReadOnlySpan<byte> read_message = message;
            return PublishPacket(read_topic, read_message, duplicate, quality, retain, packet_id);
        }



        public static byte[] PublishPacket(ReadOnlySpan<byte> topic, ReadOnlySpan<byte> message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // An empty topic throws ArgumentException and an empty payload throws
            // ArgumentNullException, so a zero-length payload is refused here.
            if (topic.Length == 0) { throw new ArgumentException("Topic cannot be an empty string"); }
            if (message == null || message.Length == 0) { throw new ArgumentNullException("Payload cannot be NULL"); }

            // actual packet size
            int packet_size = 0;
            // Stays null when quality is 0, and is read only under that same quality check further
            // down.
            byte[] id_bytes = null;

            #region Packet Size Calculation

            // duplicate[4] - quality[2] - retain[1]
            byte pub_flag = (byte)(48 + MQTT.PublishControlFlag(duplicate, quality, retain));

            // control flag[1] = 1 byte
            packet_size++;

            // variable header = 2 bytes
            byte[] var_header = MQTT.WriteVariableHeaderLength(topic);
            // Only var_header[0] and var_header[1] are copied into the packet, so this sum fits
            // the array only when var_header is exactly two bytes long.
            packet_size += var_header.Length;

            // byte count of topic
            packet_size += topic.Length;

            // if quality is not zero[0], then we have a Packet ID
            if (quality != 0)
            {
                // packet_id = 2 bytes
                id_bytes = MQTT.WritePacketID(packet_id);
                packet_size += id_bytes.Length;
            }

            // payload size = n bytes
            packet_size += message.Length;


            // Remaining Length
            byte[] remaining_length = MQTT.WriteRemainingLengthHeader(packet_size - 1);
            // The remaining length covers everything after the first byte. For example, a 3-byte
            // topic with a 5-byte payload at quality 0 gives 1+2+3+5 = 11 bytes, so the remaining
            // length is 10. If its header is one byte, the packet is 12 bytes.
            packet_size += remaining_length.Length;

            #endregion

            #region Packing Packet
            int index = 0;
            // The array is allocated once at the computed size. Each write advances index, which
            // must end equal to packet_size, or a copy runs past the end.
            byte[] packet = new byte[packet_size];
            packet[index++] = pub_flag;


            // Copying Remaining Length Header
            Array.Copy(remaining_length, 0, packet, index, remaining_length.Length);
            index += remaining_length.Length;

            // Wire order is: fixed header byte, remaining length, topic length, topic, optional
            // packet ID, then payload.
            packet[index++] = var_header[0];
            packet[index++] = var_header[1];

            // Copying the "Topic" string
            Span<byte> topic_span = new Span<byte>(packet, index, topic.Length);
            topic.CopyTo(topic_span);
            index += topic.Length;

            // Uses the same test as the size calculation, so the two ID bytes are written only
            // when they were counted.
            if (quality != 0)
            {
                // Copying the "id_bytes"
                packet[index++] = id_bytes[0];
                packet[index++] = id_bytes[1];
            }

            // Copying Message
            Span<byte> payload_span = new Span<byte>(packet, index, message.Length);
            message.CopyTo(payload_span);
            index += message.Length;

            #endregion

            return packet;
        }


        /// <summary>
        /// The outer key is the topic prefix and the inner key is the suffix, both as produced by
        /// MQTT.TopicHasSuffix. Each value is a byte array.
        /// </summary>
        public class ExpertPublishPacketDictionary : Dictionary<string, Dictionary<string, byte[]>>
        {
            /// <summary>
            /// Hides the base string indexer, so this[topic] takes a full topic rather than a bare
            /// prefix.
            /// </summary>
            public new byte[] this[string topic]
            {
                get => Get(topic);
                set => Set(topic, value);
            }


            public byte[] Get(string topic)
            {
                ReadOnlySpan<char> test_topic = topic.AsSpan();
                if (MQTT.TopicHasSuffix(test_topic, out ReadOnlySpan<char> prefix, out ReadOnlySpan<char> suffix))
                {
                    // Throws KeyNotFoundException when either the prefix or the suffix has never
                    // been stored.
                    return base[prefix.ToString()][suffix.ToString()];
                }
                else
                {
                    throw new ArgumentException($"Topic \"{topic}\" does not contain a suffix");
                }
            }


            public void Set(string topic, byte[] value)
            {
                ReadOnlySpan<char> test_topic = topic.AsSpan();
                if(MQTT.TopicHasSuffix(test_topic, out ReadOnlySpan<char> prefix, out ReadOnlySpan<char> suffix))
                {
                    topic = prefix.ToString();
                    // The inner dictionary is created the first time a prefix is used. A later Set
                    // with the same suffix overwrites the earlier value.
                    if (!ContainsKey(topic))
                    {
                        base[topic] = new Dictionary<string, byte[]>();
                    }
                    base[topic][suffix.ToString()] = value;
                    return;
                };
                throw new ArgumentException($"Topic \"{topic}\" does not contain a suffix");
            }


            public bool TryGetValue(ReadOnlySpan<char> key, out Dictionary<string, byte[]> value)
            {
                value = null;

                // Only the prefix is looked up and the suffix is ignored, so the whole inner
                // dictionary for that prefix comes back.
                if (MQTT.TopicHasSuffix(key, out var prefix, out var suffix))
                {
                    // Looks up the prefix in the base, so a prefix that has never been stored
                    // returns false.
                    return base.TryGetValue(prefix.ToString(), out value);
                }

                // A topic without a suffix returns false with value left null.
                return false;
            }

        }
    }
}
