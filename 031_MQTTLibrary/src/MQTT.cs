using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;

namespace MQTT_Library
{
    /// <summary>
    /// MQTT 3.1.1 encodings and control packets: the fixed header, the remaining length, two-byte
    /// values, the packet builders and the readers that split a received buffer into packets.
    /// </summary>
    public class MQTT
    {
        public const string ProtocolName = "MQTT";
        public const byte ProtocolLevel311 = 0x04;
        public static byte ProtocolLevel { get; set; } = ProtocolLevel311;
        public const string TopicSeparator = "/";
        public static string Breakline { get; set; } = new string('-', 150);

        /// <summary>How the items of an MQTT server are formatted on the wire.</summary>
        public enum ServiceType
        {
            GenericMQTT,
            OPCExpert,
            SparkplugB,
            MQTTJson,
            MQTTXml,
            JsonOPC,
            JsonDynamic,
            Dynamic,
            DynamicXml,
            XmlDynamic,
            AzureIoTHub,
            AzureIoTGateway,
            IoTHub,
            IoTGateway,
            AmazonWebServices,
            Fenvovo,
            CUSTOM_V1,
            OnlyOnce,
            Atmost = OnlyOnce,
            AtLeastOnce,
            ExactlyOnce,
            MQTT_JSON_SUBSCRIBER,
            WEBSOCKET_MQTT_JSON_SUBSCRIBER,
            WEBSOCKET_MQTT_TAHU_SUBSCRIBER,
            EVOSCADA_MQTT_TAHU_SUBSCRIBER,
        }

        /// <summary>The control packet types, in the high nibble of the fixed header.</summary>
        public struct CommandType
        {
            public const byte CONNECT = 0x10;
            public const byte CONNACK = 0x20;
            public const byte PUBLISH = 0x30;
            public const byte PUBACK = 0x40;
            public const byte PUBREC = 0x50;
            public const byte PUBREL = 0x60;
            public const byte PUBCOMP = 0x70;
            public const byte SUBSCRIBE = 0x80;
            public const byte SUBACK = 0x90;
            public const byte UNSUBSCRIBE = 0xA0;
            public const byte UNSUBACK = 0xB0;
            public const byte PINGREQ = 0xC0;
            public const byte PINGRESP = 0xD0;
            public const byte DISCONNECT = 0xE0;
        }

        public static class TLS
        {
            public static SslProtocols Protocol { get; set; } = SslProtocols.Tls12;
        }

        public static byte[] GetBytes(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);

        public static string GetString(ReadOnlySpan<byte> bytes) => Encoding.UTF8.GetString(bytes.ToArray());

        /// <summary>Big-endian two-byte values (lengths, packet ids, keep-alive).</summary>
        public static class TwoByte
        {
            public static byte[] Write(int value)
            {
                if (value < 0 || value > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException(nameof(value), "A two-byte value lies between 0 and 65535");
                return new byte[] { (byte)(value >> 8), (byte)(value & 0xFF) };
            }

            public static ushort Read(ReadOnlySpan<byte> bytes) => (ushort)((bytes[0] << 8) | bytes[1]);

            public static ushort Read(byte[] bytes) => Read(new ReadOnlySpan<byte>(bytes));
        }

        public static class WildCard
        {
            public const char MultiLevel = '#';
            public const char SingleLevel = '+';

            public static bool ContainsWildCard(string topic) => topic != null && (topic.IndexOf(MultiLevel) >= 0 || topic.IndexOf(SingleLevel) >= 0);

            public static bool ContainsWildCard(ReadOnlySpan<byte> topic) => topic.IndexOf((byte)MultiLevel) >= 0 || topic.IndexOf((byte)SingleLevel) >= 0;
        }

        /// <summary>
        /// Splits "a/b/c" at its last separator into the prefix "a/b" and the suffix "c"; false
        /// when there is no separator or nothing after it.
        /// </summary>
        public static bool TopicHasSuffix(ReadOnlySpan<char> topic, out ReadOnlySpan<char> prefix, out ReadOnlySpan<char> suffix)
        {
            int last = topic.LastIndexOf(TopicSeparator[0]);
            if (last < 0 || last == topic.Length - 1)
            {
                prefix = topic;
                suffix = ReadOnlySpan<char>.Empty;
                return false;
            }
            prefix = topic.Slice(0, last);
            suffix = topic.Slice(last + 1);
            return true;
        }

        /// <summary>DUP (bit 3, only with QoS above 0), QoS (bits 2-1, 0 to 2) and RETAIN (bit 0).</summary>
        public static byte PublishControlFlag(bool duplicate, byte quality, bool retain)
        {
            if (quality > 2)
                throw new ArgumentOutOfRangeException(nameof(quality), "Quality of service is 0, 1 or 2");
            byte flag = (byte)(quality << 1);
            if (retain)
                flag |= 0x01;
            if (duplicate && quality != 0)
                flag |= 0x08;
            return flag;
        }

        /// <summary>
        /// The variable-length remaining length: seven bits a byte, low group first, the top bit
        /// telling that another byte follows (1 to 4 bytes, at most 268 435 455).
        /// </summary>
        public static byte[] WriteRemainingLengthHeader(int value)
        {
            if (value < 0 || value > 268435455)
                throw new ArgumentOutOfRangeException(nameof(value), "The remaining length lies between 0 and 268,435,455");
            var bytes = new List<byte>(4);
            do
            {
                byte digit = (byte)(value % 128);
                value /= 128;
                if (value > 0)
                    digit |= 0x80;
                bytes.Add(digit);
            } while (value > 0);
            return bytes.ToArray();
        }

        /// <summary>Reads the remaining length that starts at the span's first byte.</summary>
        public static int ReadRemainingLengthHeader(ReadOnlySpan<byte> bytes, out int byte_count)
        {
            int value = 0, multiplier = 1;
            byte_count = 0;
            byte digit;
            do
            {
                if (byte_count == 4)
                    throw new FormatException("The remaining length takes more than four bytes");
                if (byte_count >= bytes.Length)
                    throw new IndexOutOfRangeException("The remaining length runs past the buffer");
                digit = bytes[byte_count++];
                value += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            return value;
        }

        public static byte[] WriteVariableHeaderLength(ReadOnlySpan<byte> header) => TwoByte.Write(header.Length);

        public static byte[] WriteVariableHeaderLength(string header) => TwoByte.Write(GetBytes(header).Length);

        public static byte[] WritePacketID(ushort value) => TwoByte.Write(value);

        /// <summary>The CONNACK return code for a broker's answer text (0 is accepted).</summary>
        public static byte WriteConnectReturnCode(string message)
        {
            switch ((message ?? string.Empty).Trim().ToLower())
            {
                case "":
                case "accepted":
                case "connection accepted":
                    return 0;
                case "unacceptable protocol version":
                    return 1;
                case "identifier rejected":
                    return 2;
                case "server unavailable":
                    return 3;
                case "bad user name or password":
                    return 4;
                default:
                    return 5; // not authorized
            }
        }

        /// <summary>The CONNECT flags byte.</summary>
        public struct ConnectFlag
        {
            private readonly byte m_flag;

            public ConnectFlag(bool username, bool password, bool will_retain, byte will_quality, bool will_flag, bool clean_session)
            {
                byte flag = 0;
                if (username) flag |= 0x80;
                if (password) flag |= 0x40;
                if (will_flag)
                {
                    flag |= 0x04;
                    flag |= (byte)((will_quality & 0x03) << 3);
                    if (will_retain) flag |= 0x20;
                }
                if (clean_session) flag |= 0x02;
                m_flag = flag;
            }

            public static explicit operator byte(ConnectFlag flag) => flag.m_flag;
        }

        /// <summary>
        /// The packet identifier of a PUBLISH (QoS 1 or 2), SUBSCRIBE, SUBACK, UNSUBSCRIBE or of
        /// an acknowledgement; 0 when the packet carries none.
        /// </summary>
        public static ushort GetPacketID(byte[] buffer) => buffer == null ? (ushort)0 : GetPacketID(new ReadOnlySpan<byte>(buffer));

        public static ushort GetPacketID(ReadOnlySpan<byte> buffer)
        {
            if (buffer.Length < 4)
                return 0;
            int type = buffer[0] & 0xF0;
            ReadRemainingLengthHeader(buffer.Slice(1), out int count);
            int start = 1 + count;
            switch (type)
            {
                case CommandType.PUBLISH:
                    if ((buffer[0] & 0x06) == 0)
                        return 0;
                    start += 2 + TwoByte.Read(buffer.Slice(start, 2));
                    break;
                case CommandType.SUBSCRIBE:
                case CommandType.SUBACK:
                case CommandType.UNSUBSCRIBE:
                case CommandType.CONNACK:
                case CommandType.PUBACK:
                case CommandType.PUBREC:
                case CommandType.PUBREL:
                case CommandType.PUBCOMP:
                case CommandType.UNSUBACK:
                    break;
                default:
                    return 0;
            }
            return start + 2 <= buffer.Length ? TwoByte.Read(buffer.Slice(start, 2)) : (ushort)0;
        }

        /// <summary>
        /// The length of the packet at the span's start, header included, or -1 when the span
        /// does not hold its header yet.
        /// </summary>
        private static int PacketLength(ReadOnlySpan<byte> buffer)
        {
            if (buffer.Length < 2)
                return -1;
            try
            {
                int remaining = ReadRemainingLengthHeader(buffer.Slice(1), out int count);
                return 1 + count + remaining;
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }

        /// <summary>True when the buffer holds only the start of a packet.</summary>
        public static bool CheckPacketFragment(byte[] packet)
        {
            if (packet == null)
                return true;
            int length = PacketLength(packet);
            return length < 0 || length > packet.Length;
        }

        /// <summary>
        /// Splits a received buffer into its packets; a last packet that is not complete is
        /// returned as it is (see CheckPacketFragment). A zero byte ends the data.
        /// </summary>
        public static List<byte[]> SeparateVariedPackets(byte[] buffer)
        {
            var packets = new List<byte[]>();
            int index = 0;
            while (index < buffer.Length && buffer[index] != 0)
            {
                int length = PacketLength(new ReadOnlySpan<byte>(buffer, index, buffer.Length - index));
                if (length < 0 || index + length > buffer.Length)
                    length = buffer.Length - index;
                packets.Add(buffer.Skip(index).Take(length).ToArray());
                index += length;
            }
            return packets;
        }

        /// <summary>
        /// The packet at index among the first max bytes, moving index past it. Index becomes 0
        /// when no packet starts there, and -1 when the packet is cut off at max; the bytes
        /// from index on are then returned to be completed by the next read, and increment is
        /// the whole packet's length (so a reader can grow its buffer to hold it).
        /// </summary>
        public static byte[] NextPacket(byte[] buffer, ref int index, int max)
        {
            return NextPacket(buffer.AsSpan(), ref index, max, out _).ToArray();
        }

        public static Span<byte> NextPacket(Span<byte> buffer, scoped ref int index, int max, out int increment)
        {
            increment = 0;
            max = Math.Min(max, buffer.Length);
            if (index < 0 || index >= max || buffer[index] == 0)
            {
                index = 0;
                return Span<byte>.Empty;
            }
            Span<byte> rest = buffer.Slice(index, max - index);
            int length = PacketLength(rest);
            if (length < 0 || length > rest.Length)
            {
                index = -1;
                increment = length < 0 ? rest.Length : length;
                return rest;
            }
            index += length;
            increment = length;
            return rest.Slice(0, length);
        }

        private static byte[] Packet(byte fixed_header, params byte[][] parts)
        {
            int length = parts.Sum(p => p.Length);
            var packet = new List<byte>(length + 5) { fixed_header };
            packet.AddRange(WriteRemainingLengthHeader(length));
            foreach (byte[] part in parts)
                packet.AddRange(part);
            return packet.ToArray();
        }

        private static byte[] EncodedString(string text)
        {
            byte[] bytes = GetBytes(text);
            return TwoByte.Write(bytes.Length).Concat(bytes).ToArray();
        }

        /// <summary>SUBSCRIBE for one topic filter, asking for QoS 1.</summary>
        public static byte[] SubscribePacket(string topic, ushort packet_id) => SubscribePacket(topic, packet_id, 1);

        public static byte[] SubscribePacket(string topic, ushort packet_id, byte quality)
        {
            if (string.IsNullOrEmpty(topic)) throw new ArgumentException("Topic cannot be an empty string");
            return Packet(CommandType.SUBSCRIBE | 0x02, WritePacketID(packet_id), EncodedString(topic), new[] { quality });
        }

        public static byte[] UnsubscribePacket(string topic, ushort packet_id)
        {
            if (string.IsNullOrEmpty(topic)) throw new ArgumentException("Topic cannot be an empty string");
            return Packet(CommandType.UNSUBSCRIBE | 0x02, WritePacketID(packet_id), EncodedString(topic));
        }

        public static byte[] PublishAcknowledgementPacket(ushort packet_id) => Packet(CommandType.PUBACK, WritePacketID(packet_id));

        public static byte[] PublishReceivedPacket(ushort packet_id) => Packet(CommandType.PUBREC, WritePacketID(packet_id));

        public static byte[] WritePublishReleasePacket(byte[] packet_id) => Packet(CommandType.PUBREL | 0x02, packet_id);

        /// <summary>PUBCOMP: the last answer of the QoS 2 exchange, to a PUBREL.</summary>
        public struct PublishCompletePacket : IBytes
        {
            public ushort PacketIdentifier { get; }

            public PublishCompletePacket(ushort packet_id) { PacketIdentifier = packet_id; }

            public byte[] AsBytes() => Packet(CommandType.PUBCOMP, WritePacketID(PacketIdentifier));

            public static explicit operator byte[](PublishCompletePacket packet) => packet.AsBytes();
        }

        /// <summary>What a received PUBLISH carries, told by the first level of its topic.</summary>
        public enum TopicType
        {
            Generic,
            Spark,
            JsonOPC,
            XmlOPC,
            XmlAmazon,
            Expert,
        }

        public static TopicType GetTopicType(string topic)
        {
            if (topic == null)
                return TopicType.Generic;
            if (topic.StartsWith("spBv1.0" + TopicSeparator))
                return TopicType.Spark;
            if (topic.StartsWith("$CMD" + TopicSeparator))
                return TopicType.Expert;
            if (topic.StartsWith("ns=json"))
                return TopicType.JsonOPC;
            if (topic.StartsWith("ns=xml"))
                return TopicType.XmlOPC;
            if (topic.StartsWith("$aws" + TopicSeparator))
                return TopicType.XmlAmazon;
            return TopicType.Generic;
        }

        /// <summary>CONNECT of protocol level 3.1.1.</summary>
        public class ConnectPacket : IBytes
        {
            public string Username { get; }
            public string Password { get; }
            public string ClientID { get; }
            public byte[] KeepAlive { get; }
            public bool WillRetain { get; }
            public byte WillQuality { get; }
            public bool WillFlag { get; }
            public bool CleanSession { get; }
            public string WillTopic { get; }
            public byte[] WillPayload { get; }

            /// <summary>A CONNECT with a clean session, no will and a keep-alive of 60 seconds.</summary>
            public ConnectPacket(string client_id, string username, string password)
                : this(username, password, client_id, null, false, 0, false, true, null, (byte[])null)
            {
            }

            public ConnectPacket(string username, string password, string client_id, byte[] keep_alive, bool will_retain, byte will_quality,
                bool will_flag, bool clean_session, string will_topic, string will_payload)
                : this(username, password, client_id, keep_alive, will_retain, will_quality, will_flag, clean_session, will_topic, GetBytes(will_payload))
            {
            }

            public ConnectPacket(string username, string password, string client_id, byte[] keep_alive, bool will_retain, byte will_quality,
                bool will_flag, bool clean_session, string will_topic, byte[] will_payload)
            {
                Username = username;
                Password = password;
                ClientID = client_id ?? string.Empty;
                KeepAlive = keep_alive ?? TwoByte.Write(60);
                WillRetain = will_retain;
                WillQuality = will_quality;
                WillFlag = will_flag;
                CleanSession = clean_session;
                WillTopic = will_topic;
                WillPayload = will_payload ?? new byte[0];
            }

            public byte[] AsBytes()
            {
                var body = new List<byte>();
                body.AddRange(EncodedString(ProtocolName));
                body.Add(ProtocolLevel);
                body.Add((byte)new ConnectFlag(!string.IsNullOrEmpty(Username), !string.IsNullOrEmpty(Password), WillRetain, WillQuality, WillFlag, CleanSession));
                body.AddRange(KeepAlive);
                body.AddRange(EncodedString(ClientID));
                if (WillFlag)
                {
                    if (string.IsNullOrEmpty(WillTopic)) throw new ArgumentException("A will needs a topic");
                    body.AddRange(EncodedString(WillTopic));
                    body.AddRange(TwoByte.Write(WillPayload.Length));
                    body.AddRange(WillPayload);
                }
                if (!string.IsNullOrEmpty(Username))
                    body.AddRange(EncodedString(Username));
                if (!string.IsNullOrEmpty(Password))
                    body.AddRange(EncodedString(Password));
                return Packet(CommandType.CONNECT, body.ToArray());
            }

            public static explicit operator byte[](ConnectPacket packet) => packet.AsBytes();
        }

        /// <summary>A received or built PUBLISH packet.</summary>
        public class PublishPacket : IBytes
        {
            /// <summary>The topic name; cast to string, or to string[] for its levels.</summary>
            public struct TopicName
            {
                private readonly string m_topic;

                public TopicName(string topic) { m_topic = topic; }

                public static implicit operator string(TopicName topic) => topic.m_topic;

                public static explicit operator string[](TopicName topic) => topic.m_topic.Split(new[] { TopicSeparator }, StringSplitOptions.None);

                public bool StartsWith(string value) => m_topic.StartsWith(value);

                public bool EndsWith(string value) => m_topic.EndsWith(value);

                public override string ToString() => m_topic;
            }

            /// <summary>The levels of a topic.</summary>
            public static string[] Split(string topic) => topic.Split(new[] { TopicSeparator }, StringSplitOptions.None);

            private readonly byte[] m_bytes;

            public TopicName Topic { get; }
            public TopicType TopicType => GetTopicType(Topic);
            /// <summary>The whole packet as received; the payload is PayloadLength bytes from PayloadIndex.</summary>
            public byte[] OriginalPacket => m_bytes;
            public int PayloadIndex { get; }
            public int PayloadLength { get; }
            public byte QualityOfService { get; }
            public bool Duplicate { get; }
            public bool Retain { get; }
            /// <summary>The packet identifier, or -1 for QoS 0.</summary>
            public int PacketIdentifier { get; }

            /// <summary>Reads a whole PUBLISH packet.</summary>
            public PublishPacket(ReadOnlySpan<byte> buffer) : this(buffer.ToArray())
            {
            }

            public PublishPacket(byte[] buffer)
            {
                if (buffer == null || (buffer[0] & 0xF0) != CommandType.PUBLISH)
                    throw new ArgumentException("The buffer does not hold a PUBLISH packet");
                m_bytes = buffer;
                Duplicate = (buffer[0] & 0x08) != 0;
                QualityOfService = (byte)((buffer[0] >> 1) & 0x03);
                Retain = (buffer[0] & 0x01) != 0;
                int remaining = ReadRemainingLengthHeader(new ReadOnlySpan<byte>(buffer, 1, buffer.Length - 1), out int count);
                int index = 1 + count;
                int end = index + remaining;
                if (end > buffer.Length)
                    throw new ArgumentException("The PUBLISH packet is not complete");
                int topic_length = TwoByte.Read(new ReadOnlySpan<byte>(buffer, index, 2));
                index += 2;
                Topic = new TopicName(Encoding.UTF8.GetString(buffer, index, topic_length));
                index += topic_length;
                PacketIdentifier = -1;
                if (QualityOfService != 0)
                {
                    PacketIdentifier = TwoByte.Read(new ReadOnlySpan<byte>(buffer, index, 2));
                    index += 2;
                }
                PayloadIndex = index;
                PayloadLength = end - index;
            }

            public byte[] Payload()
            {
                byte[] payload = new byte[PayloadLength];
                Array.Copy(m_bytes, PayloadIndex, payload, 0, PayloadLength);
                return payload;
            }

            /// <summary>Builds a PUBLISH packet; its topic may hold no wildcard.</summary>
            public static PublishPacket Parse(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
            {
                if (WildCard.ContainsWildCard(topic))
                    throw new ArgumentException("Topic cannot contain wildcard characters ('#' and '+')");
                return new PublishPacket(MqttExpert.PublishPacket(topic, message, duplicate, quality, retain, packet_id));
            }

            public static PublishPacket Parse(string topic, string message, bool duplicate, byte quality, bool retain, ushort packet_id)
            {
                return Parse(topic, GetBytes(message), duplicate, quality, retain, packet_id);
            }

            public string PayloadAsString() => Encoding.UTF8.GetString(m_bytes, PayloadIndex, PayloadLength);

            public byte[] AsBytes() => m_bytes;

            public static explicit operator byte[](PublishPacket packet) => packet.m_bytes;
        }

        /// <summary>PINGREQ: a fixed header with no remaining bytes.</summary>
        public sealed class PingRequestPacket : IBytes
        {
            public static PingRequestPacket Instance { get; } = new PingRequestPacket();

            private PingRequestPacket() { }

            public byte[] AsBytes() => new byte[] { CommandType.PINGREQ, 0x00 };
        }

        /// <summary>DISCONNECT: a fixed header with no remaining bytes.</summary>
        public struct DisconnectPacket : IBytes
        {
            public byte[] AsBytes() => new byte[] { CommandType.DISCONNECT, 0x00 };

            public static explicit operator byte[](DisconnectPacket packet) => packet.AsBytes();
        }
    }
}
