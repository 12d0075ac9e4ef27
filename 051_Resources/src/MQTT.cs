/*
 * Builds and takes apart MQTT 3.1.1 packets byte by byte, and adds Sparkplug B helpers on top of
 * them. The packet helpers cover fixed-header flag bytes, the variable-length remaining-length
 * field and big-endian two-byte fields. They also split a receive buffer into packets and pull out
 * topics, payloads and packet identifiers. The nested SparkplugB class rewrites topic levels,
 * holds the shared Sequence and BdSequence counters, and turns item values into XML Payload and
 * Metric elements. Those elements become bytes, and bytes become XML again, only through
 * WCF_Client, a duplex WCF channel to a separate local encoding process that RunClient starts and
 * InitializeClientCommunication connects to. The Encode and Decode methods start that process when
 * none with its name is running, so WCF_Client must already exist, set up by the MQTT constructor
 * or by RunClient.
 */
using Microsoft.Win32.SafeHandles;
using Opc.Ua;
using Opc.Ua.Client;
using Resources;
using static SparkplugBDataExchange.SparkplugBInterfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.IO;
using System.ServiceModel.Diagnostics;
using System.Windows;
using System.Xml.Serialization;

namespace Resources
{
    public class MQTT : MQTT_Library.MQTT
    {
        /// <summary>
        /// Protocol name for CONNECT. GetProtocolHeader writes the same four letters itself and
        /// does not read this field.
        /// </summary>
        public static readonly string ProtocolName = "MQTT";
        /// <summary>
        /// Protocol level byte that the MQTT 3.1.1 standard assigns for CONNECT.
        /// </summary>
        public static readonly byte ProtocolLevelVer311 = 0x04;

        /// <summary>
        /// Executable that RunClient launches. A rooted value is used as a full path; any other
        /// value is resolved under a fixed folder next to the parent of the assembly's directory.
        /// </summary>
        public static string WCF_ClientPath = "OPC Expert SparkplugB Server.exe";
        /// <summary>
        /// Process name without extension. RunClient, Encode and Decode pass it to
        /// Process.GetProcessesByName to decide whether the encoding process is already running, so
        /// a match by name alone counts as running.
        /// </summary>
        public static string WCF_ClientName = "OPC Expert SparkplugB Server";
        /// <summary>
        /// Shared channel that every SparkplugB encode and decode call and PublishTelemetry go
        /// through. Each successful InitializeClientCommunication call replaces it. It stays null
        /// until the first successful call, and calls made through it while null throw
        /// NullReferenceException.
        /// </summary>
        public static ICommandUpdate WCF_Client;

        /// <summary>
        /// Stored as a Publisher value, with QoS already shifted into bits 1 and 2, so it can go
        /// straight into PublishControlFlag. 0x02 means QoS 1.
        /// </summary>
        public static byte PublishQoS { get; set; } = MQTT.QualityOfService.Publisher.ATLEAST_ONCE;
        /// <summary>
        /// Same encoding as PublishQoS: QoS 1 in the shifted bit position used in a PUBLISH fixed
        /// header.
        /// </summary>
        public static byte BirthCertificateQoS { get; set; } = MQTT.QualityOfService.Publisher.ATLEAST_ONCE;
        /// <summary>
        /// Holds 0, which is the same in the Publisher and Subscriber sets, so it reads as QoS 0 in
        /// either packet layout.
        /// </summary>
        public static byte SubscribeQoS { get; set; } = MQTT.QualityOfService.Publisher.AT_MOST_ONCE;

        /// <summary>
        /// Separator of 150 dashes written to the console after each timed Encode call, to split
        /// the log into one block per encode.
        /// </summary>
        public static string Breakline { get; set; } = new string('-', 150);

        public MQTT()
        {
            // Every new instance rebuilds the static WCF_Client, so constructing any MQTT object
            // replaces the channel used by all static callers.
            InitializeClientCommunication();
        }

        /// <summary>
        /// Holds three encodings of the same QoS levels 0, 1 and 2, each shifted to where a given
        /// packet keeps it. Mixing them gives wrong bits.
        /// </summary>
        public class QualityOfService
        {
            public QualityOfService() { }

            // Fixed Header Values
            public struct Publisher
            {
                /// <summary>
                /// QoS shifted left by one bit, matching bits 1 and 2 of a PUBLISH fixed header.
                /// For example, QoS 2 is 2 &lt;&lt; 1 = 0x04.
                /// </summary>
                public const byte AT_MOST_ONCE = 0x00;
                public const byte ATLEAST_ONCE = 0x02;
                public const byte EXACTLY_ONCE = 0x04;
            }
            /// <summary>
            /// Plain QoS numbers 0 to 2, as written in a SUBSCRIBE requested-QoS byte or returned
            /// in a SUBACK.
            /// </summary>
            public struct Subscriber
            {
                public const byte AT_MOST_ONCE = 0x00;
                public const byte ATLEAST_ONCE = 0x01;
                public const byte EXACTLY_ONCE = 0x02;
            }
            /// <summary>
            /// QoS shifted left by three bits, matching bits 3 and 4 of the CONNECT flags byte.
            /// ConnectFlag ORs one of these in directly, so QoS 1 is 1 &lt;&lt; 3 = 0x08.
            /// </summary>
            public struct Will
            {
                public const byte AT_MOST_ONCE = 0x00;
                public const byte ATLEAST_ONCE = 0x08;
                public const byte EXACTLY_ONCE = 0x10;
            }
        }
        // https://github.com/eclipse/paho.mqtt.c/issues/416
        // 3.1.1_1 is the correct order of control packet bytes for MQTT 3.1.1 
        // https://docs.solace.com/MQTT-311-Prtl-Conformance-Spec/MQTT%20Control%20Packet%20format.htm#_Toc430864981
        public struct CommandType
        {
            /// <summary>
            /// Packet types sit in the upper four bits with the lower four clear, so flag bits can
            /// be added or ORed in. CheckCommandType and the switch statements compare only the
            /// upper nibble, via &gt;&gt; 4 or &amp; 0xF0.
            /// </summary>
            public const byte CONNECT = 0x10;     // 16 00010000 bits 4567
            public const byte CONNACK = 0x20;     // 32 00100000 bits 4567
            public const byte PUBLISH = 0x30;     // 48 00110000 bits 4567
            public const byte PUBACK = 0x40;      // 64 01000000 bits 4567
            public const byte PUBREC = 0x50;      // 80 01010000 bits 4567
            public const byte PUBREL = 0x60;      // 96 01100000 bits 4567
            public const byte PUBCOMP = 0x70;     // 112 01110000 bits 4567
            public const byte SUBSCRIBE = 0x80;   // 128 10000000 bits 4567
            public const byte SUBACK = 0x90;      // 144 10010000 bits 4567
            public const byte UNSUBSCRIBE = 0xA0; // 160 10100000 bits 4567
            public const byte UNSUBACK = 0xB0;    // 176 10110000 bits 4567
            public const byte PINGREQ = 0xC0;     // 192 11000000 bits 4567
            public const byte PINGRESP = 0xD0;    // 208 11010000 bits 4567
            public const byte DISCONNECT = 0xE0;  // 224 11100000 bits 4567
        }
        /// <summary>
        /// Builds the CONNECT flags byte. Bits 7 and 6 (username, password) are set together only
        /// when both arguments are true; either one alone sets neither. The will QoS, taken from
        /// the Will set, and the will retain bit 5 are applied only when will_flag sets bit 2. Bit
        /// 1 is clean session, and the reserved bit 0 stays 0. Example: credentials, will at QoS 1
        /// (0x08), retained, clean session gives 0xC0 | 0x04 | 0x08 | 0x20 | 0x02 = 0xEE.
        /// </summary>
        public static byte ConnectFlag(bool username, bool password, bool will_retain, byte will_quality, bool will_flag, bool clean_session)
        {
            byte header = 0;
            if (username && password)
            {
                header |= 0b11000000;
            }

            if (will_flag)
            {
                header |= 0b00000100;
                header |= will_quality;
                if (will_retain)
                {
                    header |= 0b00100000;
                }
            }
            if (clean_session)
            {
                header |= 0b00000010;
            }

            return header;
        }

        /// <summary>
        /// Low nibble for a fixed header. SUBSCRIBE and UNSUBSCRIBE need the reserved pattern 0010,
        /// so CommandType.SUBSCRIBE + ControlFlag(SUBSCRIBE) = 0x82. Every other command gets 0;
        /// PUBLISH flags come from PublishControlFlag instead.
        /// </summary>
        public static byte ControlFlag(byte command)
        {
            byte flag = (command == MQTT.CommandType.SUBSCRIBE || command == MQTT.CommandType.UNSUBSCRIBE) ? (byte)0x02 : (byte)0b0000;
            return flag;
        }

        /// <summary>
        /// Same 0010 low nibble that ControlFlag returns for SUBSCRIBE, without needing the command
        /// byte.
        /// </summary>
        public static byte SubscribeControlFlag()
        {
            byte flag = 0x02;
            return flag;
        }
        /// <summary>
        /// Same 0010 low nibble that ControlFlag returns for UNSUBSCRIBE.
        /// </summary>
        public static byte UnsubscribeControlFlag()
        {
            byte flag = 0x02;
            return flag;
        }

        /// <summary>
        /// Sets the DUP bit (bit 3) of the first byte in place, so the caller's array is changed
        /// and the same reference comes back. An empty array throws. For example, a QoS 1 PUBLISH
        /// header 0x32 becomes 0x3A.
        /// </summary>
        public static byte[] SetPublishDuplicateBit(byte[] buffer)
        {
            buffer[0] = (byte)(buffer[0] | 0b1000); 
            return buffer;
        }

        /// <summary>
        /// Adds the PUBLISH flag bits instead of ORing them, so quality must be a Publisher value
        /// (0x00, 0x02 or 0x04) to land in bits 1 and 2. DUP is set only for QoS above 0, since a
        /// QoS 0 message is never redelivered. Example: duplicate, ATLEAST_ONCE, retained gives
        /// 0x01 + 0x02 + 0x08 = 0x0B, and with CommandType.PUBLISH the first byte becomes 0x3B.
        /// </summary>
        public static byte PublishControlFlag(bool duplicate, byte quality, bool retained)
        {
            byte flag = 0;
            if (retained)
            {
                flag = (byte)(flag + 0x01);
            }
            flag = (byte)(flag + quality);

            if (duplicate && quality != MQTT.QualityOfService.Publisher.AT_MOST_ONCE)
            {
                flag = (byte)(flag + 0x08);
            }
            return flag;
        }


        /// <summary>
        /// Returns six bytes: a big-endian length of 4 (0x00, 0x04) followed by the ASCII letters
        /// of the name. These open the CONNECT variable header. The protocol level byte and connect
        /// flags that follow are not included.
        /// </summary>
        public static byte[] GetProtocolHeader()
        {
            List<byte> packet = new List<byte>();
            packet.AddRange(new byte[]
            {
                 0x00, 0x04, // LENGTH of 4
            });
            // Now the protocol name
            packet.AddRange(Encoding.ASCII.GetBytes("MQTT"));
            return packet.ToArray();
        }


        /// <summary>
        /// Position 0 is the least significant bit. For example, IsBitSet(0x32, 1) is true because
        /// 0x32 is 0b00110010. Callers use positions 1 and 2 to detect a PUBLISH with QoS 1 or 2.
        /// </summary>
        public static bool IsBitSet(byte buffer, int position)
        {
            return (buffer & (1 << position)) != 0;
        }

        /// <summary>
        /// Reads MQTT encoded remaining length. Algorithm: https://stackoverflow.com/questions/37016611/decoding-remaining-length-field-of-mqtt-packet
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static int ReadRemainingLengthHeader(byte[] buffer)
        {
            // Decodes the variable-length remaining-length field. buffer must begin at the first
            // length byte, which is why callers Skip(1) past the fixed header. Each byte adds its
            // low seven bits, least significant group first, and the loop stops after a byte with
            // its high bit clear or after four bytes. The catch only rethrows, so callers receive
            // the same exception.
            try
            {
                int positition = 0;
                int count = 0;
                int value = 0;
                bool more_bytes = false;

                // more_bytes becomes true when the byte just read has no continuation bit, and
                // that ends the loop.
                while (more_bytes == false && count < 4)
                {
                    if (count == 0)
                    {
                        // For the first byte, modulo 128 strips the continuation bit and keeps the
                        // seven value bits at weight 1.
                        value += buffer[count] % 128;
                        positition += 7;
                    }
                    else
                    {
                        // Each later byte adds 2^position for every set bit i, and position keeps
                        // counting up from 7, so bytes two and three carry weights 2^7..2^13 and
                        // 2^14..2^20. Example [0xC1, 0x02]: the first byte gives 0xC1 % 128 = 65,
                        // bit 1 of the second byte adds 2^8 = 256, and the result is 321.
                        for (int i = 0; i < 7; i++)
                        {
                            value += (IsBitSet(buffer[count], i)) ? (int)Math.Pow(2, positition) : 0;
                            positition++;

                        }
                    }

                    // Bytes 0 to 127 end the field; bytes 128 to 255 have the continuation bit set
                    // and mean another byte follows.
                    more_bytes = (buffer[count] <= 127) ? true : false;

                    // A fourth byte that still has its continuation bit set would need a fifth
                    // byte, so it is rejected. The largest accepted field is 0xFF 0xFF 0xFF 0x7F,
                    // which is 268,435,455. A buffer that ends before a terminating byte throws
                    // IndexOutOfRangeException when it is indexed.
                    if (count == 3 && buffer.Count() >= count && buffer[count] > 127)
                    {
                        throw new Exception("ReadRemainingLength: Buffer contained value over 268,435,455");
                    }
                    // Increment count
                    count++;
                }
                return value;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Counts the bytes of the remaining-length field, including the terminating byte whose
        /// high bit is clear: [0xC1, 0x02, ...] gives 2 and [0x00] gives 1. Callers add 1 for the
        /// fixed header to find where the variable header starts. There is no four-byte cap here,
        /// so a buffer with no terminating byte is indexed past its end and throws.
        /// </summary>
        public static int CountRemainingLengthBytes(byte[] buffer)
        {
            int count = 0;
            bool more_bytes = false;
            while (!more_bytes)
            {
                // Uses the same terminating test as ReadRemainingLengthHeader: any byte from 0 to
                // 127 is the last length byte.
                more_bytes = (buffer[count] <= 127) ? true : false;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Writing MQTT encoded remaining length. Algorithm: http://docs.oasis-open.org/mqtt/mqtt/v3.1.1/os/mqtt-v3.1.1-os.html#_Toc398718023
        /// </summary>
        /// <param name="value"></param>
        /// <returns>encoded length of the value as a 4 byte header. Can be a 1 byte header to 4 byte header.</returns>
        public static byte[] WriteRemainingLengthHeader(int value)
        {
            // Max value check
            if (value > 268435455)
            {
                // 268,435,455 is the largest value that four seven-bit groups can hold, 2^28 - 1.
                throw new Exception("Cannot convert value greater than 268,435,455");
            }
            if (value < 0)
            {
                throw new Exception("Value must be equal to, or greater than zero");
            }
                 
            // Works over four slots, filling the most significant seven-bit group at index 3 down
            // to index 0. Each slot receives the value divided by 128^slot, and that part is then
            // subtracted. Example 321: slots 3 and 2 get 0, slot 1 gets 2 (256 removed, 65 left),
            // and slot 0 gets 65 + 128 = 0xC1, giving [0xC1, 0x02, 0x00, 0x00].
            byte[] wire_format = new byte[4]; // always write 4 bytes of header

            // Loop the different headers
            int count = wire_format.Count() - 1;
            // Records that a higher slot holds a value, so the next lower slot must carry the
            // continuation bit 0x80 even when its own seven bits are zero.
            bool add_additional_byte = false; // Keep track to see if we need to do any additional headers
            while (count >= 0) // Loop through starting with position 3 [0][1][2][3]
            {
                // First get how many bits fit
                int temp = (int)(value / Math.Pow(2, (7 * count)));
                // Convert to a byte
                wire_format[count] = Convert.ToByte(temp);
                // Subtract the value
                value -= ((wire_format[count] * (int)Math.Pow(2, 7 * count)));
                // If there is a previous number added an additional byte and place the end flag
                if (add_additional_byte)
                {
                    // A slot that has the continuation bit is always greater than 0, so once set
                    // the flag stays true down to slot 0. A zero group in the middle is written as
                    // 0x80, not 0. For example, 16384 becomes [0x80, 0x80, 0x01, 0x00].
                    wire_format[count] += 0b10000000;
                }
                // Check if this number is greater than zero
                add_additional_byte = (wire_format[count] > 0) ? true : false;
                // Decrement to also test for the next position
                count -= 1;
            }

            // Now find the end beyond we only want to store the non zeroed out bytes
            count = 0; // Reset loop position
            // Copies from index 0 up to the first zero slot or four bytes. Slot 0 is always
            // copied, so the value 0 gives the single byte [0x00]. Because of the continuation
            // bits, no zero slot lies below a used one, so [0xC1, 0x02, 0, 0] is trimmed to
            // exactly [0xC1, 0x02].
            List<byte> result = new List<byte>(); 
            do
            {
                result.Add(wire_format[count]);
                count += 1; // Increment Position bias
            }
            while (count < 4 && wire_format[count] != 0);

            return result.ToArray();
        }

        /// <summary>
        /// Writes a two-byte big-endian prefix from the string's character count. That count equals
        /// the UTF-8 byte count only for ASCII text. Strings of 65,536 characters or more throw
        /// from WriteTwoByteValue.
        /// </summary>
        public static byte[] WriteVariableHeaderLength(string header)
        {
            return MQTT.WriteTwoByteValue(header.Length);
        }

        /// <summary>
        /// Writes a two-byte big-endian prefix from the array's length, which is already a byte
        /// count. Throws for arrays of 65,536 bytes or more.
        /// </summary>
        public static byte[] WriteVariableHeaderLength(byte[] header)
        {
            return MQTT.WriteTwoByteValue(header.Count());
        }

        /// <summary>
        /// Writes the packet identifier as two big-endian bytes, for example 10 as [0x00, 0x0A], so
        /// it can follow a variable header or be passed to WritePublishReleasePacket.
        /// </summary>
        public static byte[] WritePacketID(int value)
        {
            return MQTT.WriteTwoByteValue(value);
        }

        /// <summary>
        /// Helper method for writing a two byte value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] WriteTwoByteValue(int value)
        {
            // Max value check
            if (value >= Math.Pow(2, 16))
            {
                // Rejects 65,536 and above because they do not fit in two bytes. Below this check,
                // the high byte is written first (network order), so 300 becomes [0x01, 0x2C].
                throw new Exception("Value cannot be greater than 65,536 or 2 ^ 16");
            }

            // Bit shifting process every 8 bits is a byte we have two bytes so shift by 8 twice then get the bits
            return new byte[] { (byte)(value >> 8), (byte)(value) };
        }

        /// <summary>
        /// Helper method for reading length are the first 16 bits of the packet which is the packet length. This length isn't encoded using the VBI. 
        /// </summary>
        public static int ReadTwoByteValue(byte[] buffer)
        {
            // Reads two bytes in network order through LittleEndianConverter. The result is a
            // signed Int16 widened to int, so the range is -32,768 to 32,767: [0x01, 0x2C] reads
            // as 300, and [0x80, 0x00] reads as -32,768.
            return LittleEndianConverter(buffer);
        }

        /// <summary>
        /// Little endian converter, vanilla .NET doesn't seem to have all numeric types.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static Int16 LittleEndianConverter(byte[] array)
        {
            // Reverses a copy so the caller's array is left as it is. On a little-endian machine,
            // reversing turns network order into the order BitConverter expects: [0x01, 0x2C]
            // becomes [0x2C, 0x01], which is 300. Callers pass exactly two bytes; fewer makes
            // ToInt16 throw.
            byte[] reverse_array = new byte[array.Length];
            array.CopyTo(reverse_array, 0);
            if (BitConverter.IsLittleEndian) Array.Reverse(reverse_array);
            return (Int16)BitConverter.ToInt16(reverse_array, 0);
        }


        /// <summary>
        /// Reads bits of the incoming buffer and makes sure the buffer is of the expected command type.
        /// </summary>
        public static bool CheckCommandType(byte buffer, byte command)
        {
            // Type is the upper four bits of the buffer 
            // to get upper bits we shift right by 4 Example 16 [00010000] with 4 right shifts we get [00000001]
            int packet_type = (buffer >> 4);
            // Compares only the upper nibble, so flag bits are ignored: 0x32 matches
            // CommandType.PUBLISH (0x30), and 0x62 matches CommandType.PUBREL.
            int referance_type = (command >> 4);

            return (packet_type == referance_type) ? true : false;
        }

        /// <summary>
        /// Helper method for writing publish reply packet. Pass the Packet ID value from the published request to construct the header. 
        /// </summary>
        public static byte[] WritePublishReleasePacket(byte[] packet_id)
        {
            // Produces the four-byte PUBREL sent in answer to a PUBREC: the fixed header, a
            // remaining length of 2, then packet_id exactly as passed. packet_id must be the two
            // big-endian bytes from the PUBREC, such as WritePacketID output, or the remaining
            // length will not match.
            List<byte> header = new List<byte>();

            byte fixed_header = MQTT.CommandType.PUBREL;
            // PUBREL requires the reserved flag pattern 0010 in its low nibble, so 0x60 + 0x02 =
            // 0x62.
            fixed_header += 0x02; // Control flag for this command 0010

            header.Add(fixed_header);//Bits 3,2,1 and 0 of the Fixed Header in the PUBREL Control Packet are reserved 0x62
            header.Add(0x02);//Remaining Length is 0x02
            header.AddRange(packet_id);// Next chunk defined by the PacketID
            return header.ToArray();
        }
        /// <summary>
        /// UTF-8 bytes of the text; gives the same result as SparkplugB.StringToByteArray.
        /// </summary>
        public static byte[] StringToByteArray(string message)
        {
            return Encoding.UTF8.GetBytes(message);
        }

        /// <summary>
        /// Helper method for reading string from buffers. Useful for a MQTT packet which is node.js
        /// </summary>
        public static string ReadMessage(byte[] buffer)
        {
            // Ignore MQTT FIXED HEADER
            byte[] remaining_buffer = buffer.Skip(1).ToArray();

            // Get the remaining length from MQTT
            int length_remaining = ReadRemainingLengthHeader(remaining_buffer);
            // Count the  VBR bytes
            int length_remaining_sum = CountRemainingLengthBytes(remaining_buffer);
            // Get topic length
            int topic_length = ReadTwoByteValue(new byte[] { buffer[length_remaining_sum + 1], buffer[length_remaining_sum + 2] });
            // Returns the text after the topic of a PUBLISH packet. The layout walked is: fixed
            // header, n length bytes, two-byte topic length, topic, a packet identifier when QoS
            // is above 0, then the payload. Example [0x32, 0x0A, 0x00, 0x03, 'a', '/', 'b', 0x00,
            // 0x01, 'x', 'y', 'z']: n = 1, topic length 3, start 1 + 1 + 2 + 3 + 2 = 9, last index
            // 1 + 10 = 11, result "xyz".
            string message = "";
            // Start of message is 1 here to the sum of the three header lengths
            int start_position = 1;
            start_position += length_remaining_sum;// Start the remaining length here [1(or 2)].....
            start_position += 2; // this is the topic length bytes [1(or 2)][16][17] <- assume no Package ID [18] -.....
            start_position += topic_length; // Begin the next read after the topic
            // Bit 1 or bit 2 means QoS 1 or 2, and those packets carry a two-byte packet
            // identifier between the topic and the payload. QoS 0 packets have none, so nothing is
            // skipped for them.
            if (MQTT.IsBitSet(buffer[0], 1) || MQTT.IsBitSet(buffer[0], 2)) // 2 , 1 
            {
                start_position += 2;
            }
            // The bound is inclusive because the packet spans 1 + n + remaining_length bytes,
            // which puts its last byte at index n + remaining_length. Anything after that in
            // buffer is ignored. Each byte is decoded by itself, so only single-byte characters
            // keep their form in the text.
            for (int i = length_remaining_sum + length_remaining, j = start_position; j <= i; j++)
            {
                message += Encoding.UTF8.GetString(new byte[] { buffer[j] });
            }
            return message;
        }

        /// <summary>
        /// Convert MQTT Buffer to byte array of the topic. Buffer must be a Subscribe, or Publish Buffer
        /// </summary>
        public static string ReadTopic(byte[] buffer)
        {
            // Reads the topic using the PUBLISH layout: the two bytes after the length field give
            // the topic length, and the topic follows them. For the ReadMessage example this reads
            // indices 4 to 6, giving "a/b". Any exception, such as a buffer too short for the
            // stated topic length, is logged and null is returned, so callers must allow for null.
            try
            {
                // Length bytes are counted on the buffer past the fixed header, so 1 is added back
                // below to get absolute indices.
                int length_remaining_sum = CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                int topic_length = ReadTwoByteValue(new byte[] { buffer[length_remaining_sum + 1], buffer[length_remaining_sum + 2] });
                string topic = "";
                // Start of message is 1 here to the sum of the three header lengths
                int start_position = length_remaining_sum + 1; // The plus one is the length of the fixed header (1) always 1 bytes regardless of packet type
                start_position += 2; // this is the topic length bytes [1(or 2)][16][17] <- assume package [18] -.....
                // Exclusive end, so the loop reads exactly topic_length bytes.
                int end_position = start_position + topic_length; // Begin the next read after the topic

                if (end_position > buffer.Count())
                {

                }
                for (int i = start_position; i < end_position; i++)
                {
                    // Decodes byte by byte as ReadMessage does, so only single-byte characters
                    // keep their form.
                    topic += Encoding.UTF8.GetString(new byte[] { buffer[i] });
                }
                return topic;
            }

            catch (Exception e)
            {
                // Most likely topic contained non ANSI characters
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Check if the topic contains the SparkplugB namespace (e.g. spBv1.0/...)
        /// </summary>
        public static bool IsSparkplugB(string topic)
        {
            // Tests only the prefix, so any topic that begins with Namespace passes. A null topic
            // throws NullReferenceException.
            return (topic.StartsWith(SparkplugB.Namespace)) ? true : false;
        }


        // NEW -  Break up the buffer that has more than packet.

        /// <summary>
        /// Break the MQTT buffer into a single list of topics. It also works with single packet buffers, which is super convenient. It is useful if certain topics need to be removed from the list from a single result of packets.
        /// </summary>
        public static List<string> SeparateTopics(byte[] buffer)
        {
            // Walks packets that are joined end to end. Each packet is cut at its own length, its
            // topic is read with ReadTopic, and the walk moves to the next packet. A zero first
            // byte ends the walk, which stops it at zero padding after the last packet. If
            // ReadTopic fails, null is added as an entry. Any exception, including an empty buffer
            // failing on buffer[0], returns the topics gathered so far.
            List<string> topics = new List<string>();
            try
            {
                int packet_length = 0;

                do
                {
                    packet_length = 0; // Reset length
                    if (buffer[0] == 0)
                    {
                        break;
                    }
                    else
                    {
                        // Packet size is the fixed header (1) plus the length bytes plus the
                        // remaining length. For example, [0x30, 0x05, ...] is 1 + 1 + 5 = 7 bytes.
                        packet_length = MQTT.ReadRemainingLengthHeader(buffer.Skip(1).ToArray()) + 1 /*Fixed Header Byte*/ + MQTT.CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                    }
                    // Remove extra values - Pluck
                    byte[] packet = buffer.Take(packet_length).ToArray();

                    // Get topic
                    string topic = MQTT.ReadTopic(packet);
                    // Add to list
                    topics.Add(topic);

                    // Take returns only the bytes present, so a cut-off last packet is still
                    // handled once. Skipping its count then empties the buffer and ends the loop.
                    buffer = buffer.Skip(packet.Count()).ToArray();
                } while (buffer.Count() != 0);

                return topics;

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return topics;
            }
        }

        /// <summary>
        /// Break the MQTT buffer into individual packets equally sized assuming all are buffers are of the same type and publish result. 
        /// </summary>
        public static List<byte[]> SeparatePackets(byte[] buffer)
        {
            // Cuts the buffer the same way as SeparateTopics, with each packet's size taken from
            // its own remaining-length field, but returns the raw packets. A zero first byte stops
            // the walk, so zero padding never appears as a packet. On any exception, including an
            // empty buffer, the packets found so far are returned.
            List<byte[]> packets = new List<byte[]>();
            try
            {
                int packet_length = 0;
                do
                {
                    packet_length = 0; // reset packet length
                    if (buffer[0] == 0)
                    {
                        break;
                    }
                    else
                    {
                        // Same size rule as SeparateTopics: 1 + length bytes + remaining length.
                        packet_length = MQTT.ReadRemainingLengthHeader(buffer.Skip(1).ToArray()) + 1 /*Fixed Header Byte*/ + MQTT.CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                    }

                    byte[] packet = buffer.Take(packet_length).ToArray();
                    packets.Add(packet);
                    // A cut-off last packet is returned as it is, and removing its bytes ends the
                    // loop.
                    buffer = buffer.Skip(packet.Count()).ToArray();
                } while (buffer.Count() != 0);

                return packets;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return packets;
            }
        }

        /// <summary>
        /// Get the bytes of the published (i.e. received) message only.
        /// </summary>
        public static byte[] GetBytePayload(byte[] packet)
        {
            // Uses the same offset arithmetic as ReadMessage but returns the raw payload bytes, so
            // binary content keeps its form. For the ReadMessage example it returns the three
            // bytes at indices 9 to 11. Any index or length error is logged and null is returned.
            try
            {
                byte[] remaining_buffer = packet.Skip(1).ToArray();

                int remaining_length = MQTT.ReadRemainingLengthHeader(remaining_buffer);
                // Count the  VBR bytes
                int length_remaining_sum = MQTT.CountRemainingLengthBytes(remaining_buffer);
                // Get topic length
                int topic_length = MQTT.ReadTwoByteValue(new byte[] { packet[length_remaining_sum + 1], packet[length_remaining_sum + 2] });
                // Start of message is 1 here to the sum of the three header lengths
                int start_position = 1;
                start_position += length_remaining_sum; // Start the remaining length here [1(or 2)].....
                start_position += 2; // this is the topic length bytes [1(or 2)][16][17] <- assume no Package ID [18] -.....
                start_position += topic_length; // Begin the next read after the topic

                // With QoS 1 or 2, the two-byte packet identifier sits before the payload and is
                // skipped.
                if (MQTT.IsBitSet(packet[0], 1) || MQTT.IsBitSet(packet[0], 2)) // 2 , 1 
                {
                    start_position += 2;
                }

                // Index of the last packet byte, used as an inclusive bound in the loop below.
                int end_position = length_remaining_sum + remaining_length;
                List<byte> payload = new List<byte>();

                for (int i = start_position,
                    j = end_position;
                    i <= j; i++)
                {
                    payload.Add(packet[i]);
                }

                return payload.ToArray();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Splits a buffer that holds mixed packet types. Types with a variable header or payload
        /// use their remaining length. Acknowledgement types are taken as fixed four-byte packets,
        /// and PINGREQ, PINGRESP and DISCONNECT as two-byte packets, without reading their length
        /// byte. Example [0x40, 0x02, 0x00, 0x05, 0xD0, 0x00] gives [0x40, 0x02, 0x00, 0x05] and
        /// [0xD0, 0x00].
        /// </summary>
        public static List<byte[]> SeparateVariedPackets(byte[] buffer)
        {
            List<byte[]> packets = new List<byte[]>();
            try
            {
                int packet_length;
                do
                {
                    packet_length = 0;
                    // Packet is just the remaining bits
                    if (buffer.Count() < 2)
                    {
                        // A last single byte becomes a packet of its own. A buffer that is empty
                        // on entry returns a list holding one empty array.
                        packets.Add(buffer);
                        return packets;
                    }

                    if (buffer[0] == 0)
                    {
                        break;
                    }
                    else if (buffer[0] < MQTT.CommandType.CONNECT)
                    {
                        // Reached for first bytes 0x01 to 0x0F, which are nonzero but have no
                        // packet type in the upper nibble. The catch below turns this into a
                        // return of the packets collected up to this point.
                        throw new Exception("Packet fixed header can never be zero. ");
                    }
                    else // Receiving Packet
                    {
                        byte fixed_header = buffer[0];
                        // Keeps only the upper nibble so the flag bits do not affect the switch;
                        // for example, 0x32 becomes 0x30.
                        int type = (fixed_header & 0xF0);
                        switch (type)
                        {
                            /*Variable Header and Payload*/
                            case MQTT.CommandType.CONNECT:
                            case MQTT.CommandType.PUBLISH:
                            case MQTT.CommandType.SUBSCRIBE:
                            case MQTT.CommandType.SUBACK:
                            case MQTT.CommandType.UNSUBSCRIBE:
                                {
                                    // Length bytes are counted after the fixed header; these
                                    // packet types can have a multi-byte length field.
                                    int length_byte_count = MQTT.CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                                    // VBI Remaining Length
                                    int remaining_length = MQTT.ReadRemainingLengthHeader(buffer.Skip(1).ToArray());
                                    // Build Length   - Fixed Header(1) + Length Bytes(X)
                                    packet_length = remaining_length + 1 + length_byte_count;
                                }
                                // Here packet_length holds the whole packet: fixed header, length
                                // bytes and remaining length.
                                break;

                            case MQTT.CommandType.CONNACK: // 32 00100000 bits 4567
                            case MQTT.CommandType.PUBACK:  // 64 01000000 bits 4567
                            case MQTT.CommandType.PUBREC:  // 80 01010000 bits 4567
                            case MQTT.CommandType.PUBREL:  // 96 01100000 bits 4567
                            case MQTT.CommandType.PUBCOMP: // 112 01110000 bits 4567
                            case MQTT.CommandType.UNSUBACK:// 176 10110000 bits 4567
                                /* Does not have a VBI and only has SIZEOF(2byte), the Packet Identifier */
                                // Build Length - No Payload
                                packet_length = 2 + 2;
                                // Fixed Header + Length Bytes        
                                break;

                            /*Does not have or VBI nor a Packet indenttifier*/
                            case MQTT.CommandType.PINGREQ:  // 192 11000000 bits 4567
                            // These types carry a remaining length of 0, so the packet is the
                            // fixed header plus one zero length byte.
                            case MQTT.CommandType.PINGRESP: // 208 11010000 bits 4567
                            case MQTT.CommandType.DISCONNECT:  // 224 11100000 bits 4567
                                // Build Length - No Payload
                                packet_length = 2; // Fixed Header + Length Bytes
                                break;
                            // Reached only when the upper nibble is 0xF0, since every value from
                            // 0x10 to 0xE0 has its own case. The rest of the buffer is kept as a
                            // single packet.
                            default:

                                packets.Add(buffer);
                                return packets;

                        }
                    }

                    // Take packet part
                    byte[] packet = buffer.Take(packet_length).ToArray();
                    // Add it
                    packets.Add(packet);
                    // Remove it
                    buffer = buffer.Skip(packet.Count()).ToArray();
                } while (buffer.Count() != 0);     // Loop again

                return packets;

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return packets;
            }
        }


        /// <summary>
        /// Gets the packet's unique Packet Identifier which are Variable Header fields: PUBLISH, PUBACK, PUBREC, and SUBSCRIBE
        /// </summary>
        public static Int16 GetPacketID(byte[] buffer)
        {
            // Finds where the two-byte packet identifier starts for the packet's type and reads it
            // big-endian as Int16. Returns -1 for a zero first byte and for a QoS 0 PUBLISH, which
            // has no identifier. For a QoS 1 or 2 PUBLISH, the offset is 1 + length bytes + 2 +
            // topic length: 7 in the ReadMessage example, so bytes 7 and 8 are read. CONNECT,
            // PINGREQ, PINGRESP and DISCONNECT leave the offset at 0, so the first two bytes of
            // the packet are read.
            int start_position = 0;
            if (buffer[0] == 0)
            {
                return -1;
            }
            else // Receiving Packet
            {
                byte fixed_header = buffer[0];
                int type = (fixed_header & 0xF0);
                switch (type)
                {
                    /*Variable Header and Payload*/
                    case MQTT.CommandType.PUBLISH:
                        // QOS 1 & 2 contains a message identifier in the Variable Header
                        if (MQTT.IsBitSet(buffer[0], 1) || MQTT.IsBitSet(buffer[0], 2)) // 2 , 1 
                        {
                            // VBI Length 
                            int length_byte_count = MQTT.CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                            // Topic Length
                            int remaining_length = MQTT.ReadTwoByteValue(new byte[] { buffer[length_byte_count + 1], buffer[length_byte_count + 2] });

                            // Build Length - Fixed Header(1) + Length Bytes(X) + topic length (2 bytes) + topic length
                            start_position = 1 + length_byte_count + 2 + remaining_length;
                        }
                        else
                        {
                            // Means that no packet identifier was used
                            return -1;
                        }
                        break;
                    // In these packets the identifier comes right after the length field. For
                    // example, [0x82, 0x08, 0x00, 0x0A, ...] gives offset 2 and identifier 10.
                    case MQTT.CommandType.SUBSCRIBE: // 128 10000000 bits 4567
                    case MQTT.CommandType.SUBACK: // 144 10010000 bits 4567
                    case MQTT.CommandType.UNSUBSCRIBE: // 160 10100000 bits 4567
                        {
                            int length_byte_count = MQTT.CountRemainingLengthBytes(buffer.Skip(1).ToArray());
                            start_position = 1 + length_byte_count;  // SIZEOF Fixed Header + SIZEOF VBI Size Header
                        }
                        break;
                    // Do not contain a topic which is inbetween
                    case MQTT.CommandType.CONNACK: // 32 00100000 bits 4567
                    // These acknowledgements are a fixed header, a length byte of 0x02, then the
                    // two-byte identifier, so the identifier always starts at index 2.
                    case MQTT.CommandType.PUBACK:  // 64 01000000 bits 4567
                    case MQTT.CommandType.PUBREC:  // 80 01010000 bits 4567
                    case MQTT.CommandType.PUBREL:  // 96 01100000 bits 4567
                    case MQTT.CommandType.PUBCOMP: // 112 01110000 bits 4567
                    case MQTT.CommandType.UNSUBACK:// 176 10110000 bits 4567
                        /* Does not have a VBI and only has SIZEOF(2byte), the Packet Identifier */
                        // Build Length - Fixed Header + Length Bytes
                        start_position = 2;
                        break;

                }

                // If the buffer ends early, Take(2) yields fewer than two bytes and the converter
                // throws. Nothing here catches that, so the exception reaches the caller.
                // Identifiers above 32,767 come back negative.
                return MQTT.LittleEndianConverter(buffer.Skip(start_position).Take(2).ToArray());
            }
        }

        /// <summary>
        /// Checks if the packet loaded isn't a fragment. This helps test to see if we should be combining our processes by this packet group tick.
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public static bool CheckPacketFragment(byte[] packet)
        {
            // Returns true when the buffer does not yet hold a whole first packet, and false when
            // it holds at least one complete packet, even if extra bytes follow. Example: [0x30,
            // 0x0A] plus five more bytes needs 1 + 1 + 10 = 12 bytes but has 7, so the result is
            // true.
            try
            {
                // Null check
                if (packet == null || packet.Count() < 2)
                {
                    // A null buffer, or one with fewer than two bytes, cannot hold a fixed header
                    // plus a length byte, so it is treated as a fragment.
                    return true;
                }
                else
                {
                    // Get Length Value
                    int packet_length = MQTT.ReadRemainingLengthHeader(packet.Skip(1).ToArray()) + 1 + MQTT.CountRemainingLengthBytes(packet.Skip(1).ToArray());

                    // See if the packet length exceeds the buffer length
                    return (packet_length > packet.Count()) ? true : false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("CheckPacketFragment: " + e.Message);
                // Errors count as a fragment too, such as a length field cut off with no
                // terminating byte, so callers wait for more data instead of parsing.
                return true;
            }
        }

        /// <summary>
        /// Connects WCF_Client to the encoding process over net.tcp on localhost at WcfClient.Port,
        /// using a duplex channel whose callbacks go to an IClientCommandsCallback instance. WCF
        /// opens the channel on first use, so a service that cannot be reached shows up at the
        /// first Encode or Decode call, not here. Any exception is logged, and WCF_Client keeps its
        /// previous value.
        /// </summary>
        public static void InitializeClientCommunication()
        {
            try
            {
                // WCF connectivity 
                Uri baseAddress = new Uri("net.tcp://localhost:" + WcfClient.Port);

                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                // The binding's buffer sizes and reader quotas are raised to their type maximums
                // so large XML payloads and encoded byte arrays get past the much smaller WCF
                // defaults.
                binding.MaxBufferPoolSize = long.MaxValue;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxDepth = int.MaxValue;
                binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                EndpointAddress endpointAddress = new EndpointAddress(baseAddress);
                // The callback object is wrapped in an InstanceContext, which lets the service
                // call back into this process over the same channel.
                var callback = new IClientCommandsCallback();

                var instanceContext = new InstanceContext(callback);

                var client = new ClientCommands(instanceContext, binding, endpointAddress);
                // Only the channel is kept; the ClientCommands object exists to supply its
                // ChannelFactory.
                WCF_Client = client.ChannelFactory.CreateChannel();
            }
            catch (Exception WCFException)
            {
                Console.WriteLine("SparkplugB: " + WCFException.Message);
            }
        }

        /// <summary>
        /// Starts the encoding process when its executable exists and no process named
        /// WCF_ClientName is running, then rebuilds WCF_Client. If the file is missing, nothing
        /// happens. Any exception, for example from Process.Start, is logged and not rethrown.
        /// </summary>
        public static void RunClient()
        {
            try
            {
                string path = WCF_ClientPath;
                if (!Path.IsPathRooted(WCF_ClientPath))
                {
                    // CodeBase is a file URI. UriBuilder.Path plus UnescapeDataString turns it
                    // into a filesystem path with escapes such as %20 turned back into spaces.
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string codePath = Uri.UnescapeDataString(uri.Path);
                    string assemblyDir = Path.GetDirectoryName(codePath);
                    string assemblyFolder = assemblyDir + "\\";

                    // Current
                    string dir = Directory.GetParent(assemblyDir).FullName;

                    // Need to go one back
                    path = Path.Combine(dir, "Expert Resources");
                    // The relative path is resolved from the parent of the assembly's directory,
                    // into a fixed sibling folder, then the executable name.
                    path = Path.Combine(path, WCF_ClientPath);
                }
                if (File.Exists(path))
                {
                    // Only the name is checked, so any running process with that name counts as
                    // already started.
                    int process_count = Process.GetProcessesByName(WCF_ClientName).Count();
                    if (process_count == 0)
                    {
                        // Run Process
                        Process proc = Process.GetCurrentProcess();
                        Process process = new Process();

                        process.StartInfo.FileName = path;
                        // The current process id is passed as the only argument.
                        process.StartInfo.Arguments = proc.Id.ToString();
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                        process.Start();

                        // The channel is rebuilt right after Start, with no wait for the new
                        // process. WCF opens the channel lazily, so the new process only needs to
                        // be listening by the time the first call is made.
                        MQTT.InitializeClientCommunication();
                    }
                }
                else
                {
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Duplex WCF client for ICommandUpdate, built from the binding and endpoint given by
        /// InitializeClientCommunication.
        /// </summary>
        public class ClientCommands : DuplexClientBase<ICommandUpdate>
        {
            public ClientCommands(InstanceContext callbackinstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(callbackinstance, binding, remoteAddress)
            {
            }
        }

        /// <summary>
        /// Sparkplug B helpers built on the MQTT methods. They rewrite topic levels, build Payload
        /// and Metric XML, and hand it to WCF_Client for encoding. Sequence and BdSequence are
        /// static and shared by every payload builder, so concurrent builders all advance the same
        /// counters.
        /// </summary>
        public class SparkplugB
        {
            /// <summary>
            /// Message types that occupy the third topic level, index 2 after splitting on '/'.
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

            /// <summary>
            /// Numeric codes written to a Metric's DataType attribute. GetCSharpDatatype and
            /// ParseValue map them back to .NET types.
            /// </summary>
            public struct DataTypes
            {
                // From Sparkplug Spec (May 2017)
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
            /// Names of node property metrics, written as the Name attribute of a Metric.
            /// </summary>
            public struct NodeProperties
            {
                public const string HardwareMake = "Properties/Hardware Make";
                public const string HardwareModel = "Properties/Hardware Model";
                public const string OS = "Properties/OS";
                public const string OSVersion = "Properties/OS Version";
            }

            /// <summary>
            /// Names of node control metrics. WriteRebirthPayload uses Rebirth for NCMD topics.
            /// </summary>
            public struct NodeControls
            {
                public const string Rebirth = "Node Control/Rebirth";
                public const string Reboot = "Node Control/Reboot";
                public const string NextServer = "Node Control/Next Server";
                public const string ScanRate = "Node Control/Scan rate";
            }

            /// <summary>
            /// Names of device property metrics, written as the Name attribute of a Metric.
            /// </summary>
            public struct DeviceProperties
            {
                public const string HardwareMake = "Properties/Hardware Make";
                public const string HardwareModel = "Properties/Hardware Model";
                public const string FW = "Properties/FW";
            }

            /// <summary>
            /// Names of device control metrics. WriteRebirthPayload uses Rebirth for DCMD topics.
            /// </summary>
            public struct DeviceControls
            {
                public const string Rebirth = "Device Control/Rebirth";
                public const string Reboot = "Device Control/Reboot";    //Example 
                public const string ScanRate = "Device Control/Scan rate";
            }

            /// <summary>
            /// First topic level. Every topic builder writes it, and most converters check it with
            /// StartsWith. The field is not readonly, so changing it alters both what is written
            /// and what is recognised.
            /// </summary>
            public static string Namespace = "spBv1.0";
            // Path: spBv1.0/group_id/NBIRTH/edge_node_id[/device_id]
            public static ulong Sequence
            {
                get { return sequence; }
                // Any assignment above 255 stores 0, so the value stays between 0 and 255. The
                // builders use Sequence++, which writes the current value and then assigns value +
                // 1, so after 255 is written the next value is 0.
                set { ulong temp = (value > 255) ? 0 : value; temp = (temp < 0) ? 255 : temp; sequence = temp; }

            }

            /// <summary>
            /// Wraps the same way as Sequence. GenerateNDEATH_Payload reads it without advancing
            /// it, while every snapshot builder advances it once per call.
            /// </summary>
            public static ulong BdSequence
            {
                get { return bdseq; }
                set { ulong temp = (value > 255) ? 0 : value; temp = (temp < 0) ? 255 : temp; bdseq = temp; }
            }
            /// <summary>
            /// Both counters start at 1, not 0.
            /// </summary>
            static ulong sequence = 1;
            static ulong bdseq = 1;
            /// <summary>
            /// Exact, case-sensitive match against the nine message types, so "NDATA" is true and
            /// "ndata" is false.
            /// </summary>
            public static bool IsMessageType(string message)
            {
                switch (message)
                {
                    case MQTT.SparkplugB.MessageTypes.NBIRTH:
                    case MQTT.SparkplugB.MessageTypes.NDEATH:
                    case MQTT.SparkplugB.MessageTypes.DBIRTH:
                    case MQTT.SparkplugB.MessageTypes.DDEATH:
                    case MQTT.SparkplugB.MessageTypes.NDATA:
                    case MQTT.SparkplugB.MessageTypes.DDATA:
                    case MQTT.SparkplugB.MessageTypes.NCMD:
                    case MQTT.SparkplugB.MessageTypes.DCMD:
                    case MQTT.SparkplugB.MessageTypes.STATE:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            public static byte[] StringToByteArray(string message)
            {
                return Encoding.UTF8.GetBytes(message);
            }

            /// <summary>
            /// Joins five levels with '/' and encodes them as UTF-8. An empty device_id leaves a
            /// trailing '/'.
            /// </summary>
            public static byte[] WriteTopic(string name_space, string group_id, string message_type, string edge_node_id, string device_id)
            {
                return MQTT.SparkplugB.StringToByteArray(name_space + "/" + group_id + "/" + message_type + "/" + edge_node_id + "/" + device_id);
            }

            /// <summary>
            /// Device-level topic with five levels, for example "spBv1.0/G1/DDATA/E1/D1".
            /// </summary>
            public static string WriteSparkplugBTopic(string group_id, string message_type, string edge_node_id, string device_id)
            {
                return MQTT.SparkplugB.Namespace + "/" + group_id + "/" + message_type + "/" + edge_node_id + "/" + device_id;
            }

            /// <summary>
            /// Node-level topic with four levels, for example "spBv1.0/G1/NBIRTH/E1".
            /// </summary>
            public static string WriteSparkplugBTopic(string group_id, string message_type, string edge_node_id)
            {
                return MQTT.SparkplugB.Namespace + "/" + group_id + "/" + message_type + "/" + edge_node_id;
            }

            /// <summary>
            /// Current time as milliseconds since the Unix epoch, in UTC.
            /// </summary>
            public static ulong GetTimestamp()
            {
                return MQTT.SparkplugB.ConvertTimestamp(DateTime.UtcNow);
            }

            /// <summary>
            /// Subtracting DateTime values ignores Kind, which is why the metric builders convert
            /// Local times with ToUniversalTime before calling this. The cast drops fractions of a
            /// millisecond: a time 1.5 seconds after the epoch gives 1500.
            /// </summary>
            public static ulong ConvertTimestamp(DateTime timestamp)
            {
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return (ulong)(timestamp - time).TotalMilliseconds;
            }

            /// <summary>
            /// Inverse of ConvertTimestamp; the result has Kind Utc.
            /// </summary>
            public static DateTime ParsePayloadTimestamp(ulong value)
            {
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return time.AddMilliseconds(value);
            }
            public static string GetMessageType(string topic)
            {
                // Returns the third level, or "" when the topic has fewer than three levels. For
                // example, "spBv1.0/G1/DDATA/E1/D1" gives "DDATA".
                string[] levels = topic.Split('/');
                return (levels.Count() > 2) ? levels[2] : "";
            }

            public static string GetMessageType(byte[] buffer)
            {
                // ReadTopic returns null on failure, and Split on null then throws
                // NullReferenceException, which is not caught here.
                return MQTT.SparkplugB.GetMessageType(MQTT.ReadTopic(buffer));
            }

            /// <summary>
            /// NDEATH payload: a timestamp and one bdSeq metric holding the current BdSequence,
            /// which is not advanced, with no Sequence attribute. Encode sends it through
            /// WCF_Client and may start the encoding process first.
            /// </summary>
            public static byte[] GenerateNDEATH_Payload()
            {
                XmlDocument document = new XmlDocument();
                XmlElement payload = document.CreateElement("Payload");
                // Set Attributes
                payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());



                XmlElement metric = document.CreateElement("Metric");
                metric.SetAttribute("Name", "bdSeq");
                metric.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                metric.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                metric.SetAttribute("Value", MQTT.SparkplugB.BdSequence.ToString());
                // Create 
                payload.AppendChild(metric);
                // Just encode
                return MQTT.SparkplugB.Encode(payload); // Generic byte array for Stirng Encode
            }

            /// <summary>
            /// DDEATH payload: a timestamp and a Sequence attribute that advances the shared
            /// counter, with no metrics.
            /// </summary>
            public static byte[] GenerateDDEATH_Payload()
            {
                XmlDocument document = new XmlDocument();
                XmlElement payload = document.CreateElement("Payload");
                // Set Attributes
                payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());
                // Just encode
                return MQTT.SparkplugB.Encode(payload); // Generic byte array for Stirng Encode
            }
            // Modify - Message 
            public static string ReplaceMessageType(string topic, string message_type)
            {
                // Just Return the topic nothing to modify
                if (string.IsNullOrEmpty(message_type))
                {
                    return topic;
                }

                // Overwrites the third level when there is one, and appends it when there are
                // exactly two levels. A single level is joined back unchanged.
                // ("spBv1.0/G/NBIRTH/E", "NCMD") gives "spBv1.0/G/NCMD/E"; ("spBv1.0/G", "NCMD")
                // gives "spBv1.0/G/NCMD".
                string[] topic_parts = topic.Split('/');
                if (topic_parts.Count() > 2)
                {
                    topic_parts[2] = message_type;
                }
                else if (topic_parts.Count() == 2)
                {
                    return topic + "/" + message_type;
                }

                return string.Join("/", topic_parts);
            }
            // End - Modify - Message

            public static byte[] ExtractPayload(byte[] buffer)
            {
                // Same offset arithmetic as GetBytePayload, but with no catch, so index errors
                // from a short buffer reach the caller instead of turning into null.
                byte[] remaining_buffer = buffer.Skip(1).ToArray();

                int remaining_length = MQTT.ReadRemainingLengthHeader(remaining_buffer);
                // Count the  VBR bytes
                int length_remaining_sum = MQTT.CountRemainingLengthBytes(remaining_buffer);
                // Get topic length
                int topic_length = MQTT.ReadTwoByteValue(new byte[] { buffer[length_remaining_sum + 1], buffer[length_remaining_sum + 2] });
                // Start of message is 1 here to the sum of the three header lengths
                int start_position = 1;
                start_position += length_remaining_sum;// Start the remaining length here [1(or 2)].....
                start_position += 2; // this is the topic length bytes [1(or 2)][16][17] <- assume no Package ID [18] -.....
                start_position += topic_length; // Begin the next read after the topic

                // QoS 1 or 2 means a two-byte packet identifier sits before the payload and is
                // skipped.
                if (MQTT.IsBitSet(buffer[0], 1) || MQTT.IsBitSet(buffer[0], 2)) // 2 , 1 
                {
                    start_position += 2;
                }

                // Index of the last packet byte, included by the loop.
                int end_position = length_remaining_sum + remaining_length;
                List<byte> payload = new List<byte>();

                for (int i = start_position,
                    j = end_position;
                    i <= j; i++)
                {
                    payload.Add(buffer[i]);
                }

                return payload.ToArray();
            }

            /// <summary>
            /// Match one sparkplugB topic to another. Good for testing NDATA packets which don't have message identifiers.
            /// </summary>
            public static bool MatchTopic(string topic1, string topic2)
            {
                // Test Sparkplug B Topics
                if (topic1.StartsWith(MQTT.SparkplugB.Namespace) && topic2.StartsWith(MQTT.SparkplugB.Namespace))
                {
                    // Break into parts to test
                    string[] topic1_parts = topic1.Split('/');
                    // Two Sparkplug topics match when they have the same number of levels and
                    // every level except the message type matches. "spBv1.0/G/NDATA/E" matches
                    // "spBv1.0/G/NBIRTH/E", but not "spBv1.0/G/NDATA/E/D".
                    string[] topic2_parts = topic2.Split('/');

                    // If topic isn't the same length then its the wrong topic
                    if (topic1_parts.Count() != topic2_parts.Count())
                    {
                        return false;
                    }

                    // Loop each part except message type
                    for (int i = 0; i < topic1_parts.Count(); i++)
                    {
                        if (i != 2) // Message Type
                        {
                            // If this doesn't match then it isn't the same topic
                            if (topic1_parts[i] != topic2_parts[i])
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    // Unless both topics start with Namespace, they are compared as whole strings.
                    return (topic1 == topic2) ? true : false;
                }
            }

            /// <summary>
            /// Decides whether item_topic falls under a death topic. For NDEATH, if either topic
            /// has three levels only the namespace and group are compared, so a group-level death
            /// covers the whole group. Otherwise both need at least four levels, and namespace,
            /// group and edge node must match, so device topics under that node match too. DDEATH
            /// also compares the device level. Any other message type returns false.
            /// </summary>
            public static bool MatchDeathTopic(string item_topic, string death_topic)
            {
                // CASE: Node Death 
                string message_type = GetMessageType(death_topic);
                if (message_type == MQTT.SparkplugB.MessageTypes.NDEATH)
                {
                    // Break into parts to test
                    string[] topic_parts = item_topic.Split('/');
                    string[] death_parts = death_topic.Split('/');

                    // If topic isn't the same length then its the wrong topic if its 3 (aka doesn't have edge node ID we know we have a group / nodato match; NDEATH has three because it doesn't have that topic value
                    if (topic_parts.Count() == 3 || death_parts.Count() == 3)
                    {
                        // Example: item "spBv1.0/G/DDATA/E/D" with death "spBv1.0/G/NDEATH"
                        // compares only "spBv1.0" and "G". An item_topic with fewer than two
                        // levels throws here, and nothing in this method catches it.
                        return (topic_parts[0] == death_parts[0] && topic_parts[1] == death_parts[1]);
                    }
                    else if (topic_parts.Count() < 4 || death_parts.Count() < 4)
                    {
                        // Once a three-level topic is ruled out, a topic with fewer than four
                        // levels has no edge node to compare.
                        return false;
                    }
                    else
                    {
                        // Loop each part except message type
                        return (topic_parts[0] == death_parts[0] && topic_parts[1] == death_parts[1] && topic_parts[3] == death_parts[3]);
                    }

                }

                // CASE: Node Device Death 
                if (message_type == MQTT.SparkplugB.MessageTypes.DDEATH)
                {
                    // Break into parts to test
                    string[] topic_parts = item_topic.Split('/');
                    string[] death_parts = death_topic.Split('/');

                    // If topic isn't the same length then its the wrong topic
                    if (topic_parts.Count() < 5 || death_parts.Count() < 5)
                    {
                        // Both topics need a device level (index 4). Then namespace, group, edge
                        // node and device must all match, for example "spBv1.0/G/DDATA/E/D"
                        // against "spBv1.0/G/DDEATH/E/D".
                        return false;
                    }
                    else
                    {
                        // Loop each part
                        return (topic_parts[0] == death_parts[0] && topic_parts[1] == death_parts[1] && topic_parts[3] == death_parts[3] && topic_parts[4] == death_parts[4]);
                    }
                }

                // Non-death topics never match.
                return false;
            }

            /// <summary>
            /// True only when both topics start with Namespace, both have at least five levels, and
            /// levels 0, 1, 3 and 4 are equal; levels after the fifth are ignored. A shorter topic
            /// makes the indexing throw, which is logged and gives false. "spBv1.0/G/DDATA/E/D"
            /// matches "spBv1.0/G/DCMD/E/D/X".
            /// </summary>
            public static bool MatchDeviceLevel(string topic1, string topic2)
            {
                try
                {
                    if (topic1.StartsWith(MQTT.SparkplugB.Namespace) && topic2.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        // Break into parts to test
                        string[] topic1_parts = topic1.Split('/');
                        string[] topic2_parts = topic2.Split('/');

                        // If topic isn't the same length then its the wrong topic
                        if (topic1_parts.Count() != topic2_parts.Count())
                        {
                            if (topic1_parts.Count() < 5)
                            {
                                return false;
                            }

                        }

                        // Loop each part except message type
                        for (int i = 0; i < 5; i++)
                        {
                            if (i != 2) // Message Type
                            {
                                // If this doesn't match then it isn't the same topic
                                if (topic1_parts[i] != topic2_parts[i])
                                {
                                    return false;
                                }
                            }
                        }

                        return true;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("MatchDeviceLevel: " + e.Message);
                }

                return false;
            }

            /// <summary>
            /// Convert to SparkplugB Datatype form .NET type.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public static uint ConvertToSparkplugBType(string type)
            {
                // Maps a .NET type name string, as Type.ToString gives it, to a Sparkplug code;
                // "System.Single" gives 9. Any name not listed falls back to the String code.
                switch (type)
                {
                    case "System.String":
                        return MQTT.SparkplugB.DataTypes.String;
                    case "System.Int8":
                        return MQTT.SparkplugB.DataTypes.Int8;
                    case "System.Int16":
                        return MQTT.SparkplugB.DataTypes.Int16;
                    case "System.Int32":
                        return MQTT.SparkplugB.DataTypes.Int32;
                    case "System.Int64":
                        return MQTT.SparkplugB.DataTypes.Int64;
                    case "System.UInt8":
                        return MQTT.SparkplugB.DataTypes.UInt8;
                    case "System.UInt16":
                        return MQTT.SparkplugB.DataTypes.UInt16;
                    case "System.UInt32":
                        return MQTT.SparkplugB.DataTypes.UInt32;
                    case "System.UInt64":
                        return MQTT.SparkplugB.DataTypes.UInt64;
                    case "System.Single":
                        return MQTT.SparkplugB.DataTypes.Float;
                    case "System.Double":
                        return MQTT.SparkplugB.DataTypes.Double;
                    case "System.DateTime":
                        return MQTT.SparkplugB.DataTypes.DateTime;
                    case "System.Boolean":
                        return MQTT.SparkplugB.DataTypes.Boolean;
                    default:
                        return MQTT.SparkplugB.DataTypes.String; 
                }
            }

            /// <summary>
            /// Unlike the other converters, this does not check Namespace; WriteRebirthTopic checks
            /// it before calling. Two to four levels become NCMD and five or more become DCMD, so
            /// "spBv1.0/G/NBIRTH/E" becomes "spBv1.0/G/NCMD/E". A single level comes back
            /// unchanged.
            /// </summary>
            public static string ConvertToCommandTypeTopic(string topic)
            {
                try
                {
                    int topic_parts_count = topic.Split('/').Count();
                    if (topic_parts_count == 2 || topic_parts_count == 3 || topic_parts_count == 4)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NCMD);
                    }
                    else if (topic_parts_count > 4)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.DCMD);

                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return topic;
            }
            /// <summary>
            /// Given a SparkplugB topic this converts it to a data command topic - Either NDATA or DDATA
            /// </summary>
            /// <param name="topic"></param>
            /// <returns></returns>
            public static string ConvertToDataCommandTypeTopic(string topic)
            {
                // Non-Sparkplug topics come back unchanged. Two to four levels become NDATA and
                // five or more become DDATA, so "spBv1.0/G/DBIRTH/E/D" becomes
                // "spBv1.0/G/DDATA/E/D". A null topic throws, is logged, and null is returned.
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }

                    int topic_parts_count = topic.Split('/').Count();
                    if (topic_parts_count == 2 || topic_parts_count == 3)
                    {
                        // Node Data
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NDATA);
                    }
                    else if (topic_parts_count == 4)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NDATA);

                    }
                    else if (topic_parts_count > 4)
                    {
                        // Device Data
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.DDATA);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return topic;

            }
            /// <summary>
            /// Converts a death message to a birth message by replacing the message part of the topic
            /// </summary>
            public static string ConvertToBirthCommandTypeTopic(string topic)
            {
                // Turns a topic into the matching birth topic: two to four levels become NBIRTH
                // and five or more become DBIRTH. For example, "spBv1.0/G/DDEATH/E/D" becomes
                // "spBv1.0/G/DBIRTH/E/D". Non-Sparkplug topics come back unchanged.
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }

                    int topic_parts_count = topic.Split('/').Count();
                    if (topic_parts_count == 2 || topic_parts_count == 3)
                    {
                        // Node Birth
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NBIRTH);
                    }
                    else if (topic_parts_count == 4)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NBIRTH);
                    }
                    else if (topic_parts_count > 4)
                    {
                        // Device Birth
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.DBIRTH);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return topic;

            }
            /// <summary>
            /// Converts a message to a death message by replacing the message part of the topic
            /// </summary>
            public static string ConvertToDeathCommandTypeTopic(string topic)
            {
                // Turns a topic into the matching death topic: two to four levels become NDEATH
                // and five or more become DDEATH. For example, "spBv1.0/G/DDATA/E/D" becomes
                // "spBv1.0/G/DDEATH/E/D".
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }
                    // Node Death
                    int topic_parts_count = topic.Split('/').Count();
                    if (topic_parts_count == 2 || topic_parts_count == 3)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NDEATH);
                    }
                    else if (topic_parts_count == 4)
                    {
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.NDEATH);

                    }
                    else if (topic_parts_count > 4)
                    {
                        // Device Death
                        return ReplaceMessageType(topic, MQTT.SparkplugB.MessageTypes.DDEATH);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return topic;

            }

            /// <summary>
            /// Cuts a topic down to its node-level death topic, keeping namespace, group and edge
            /// node and dropping any device. "spBv1.0/G/DDATA/E/D" becomes "spBv1.0/G/NDEATH/E",
            /// and two levels give "spBv1.0/G/NDEATH". With exactly three levels there is no index
            /// 3, so the exception is logged and the topic is returned unchanged.
            /// </summary>
            public static string TrimToNodeDeathTopic(string topic)
            {
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }

                    string[] topic_parts = topic.Split('/');
                    if (topic_parts.Count() == 2)
                    {
                        return topic_parts[0] + "/" + topic_parts[1] + "/" + MQTT.SparkplugB.MessageTypes.NDEATH;
                    }
                    else if (topic_parts.Count() > 2)
                    {
                        return topic_parts[0] + "/" + topic_parts[1] + "/" + MQTT.SparkplugB.MessageTypes.NDEATH + "/" + topic_parts[3];
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                return topic;
            }

            /// <summary>
            /// Keeps only namespace and group, giving a group-wide death topic.
            /// "spBv1.0/G/DDATA/E/D" becomes "spBv1.0/G/NDEATH", and a single-level topic comes
            /// back unchanged.
            /// </summary>
            public static string TrimGroupNodeDeath(string topic)
            {
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }
                    string[] topic_parts = topic.Split('/');
                    if (topic_parts.Count() > 1)
                    {
                        return topic_parts[0] + "/" + topic_parts[1] + "/" + MQTT.SparkplugB.MessageTypes.NDEATH;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                return topic;
            }
            /// <summary>
            /// Builds a subscription filter from a topic, where '+' matches one level and '#'
            /// matches all the rest. "spBv1.0/G" becomes "spBv1.0/G/#" unless it already ends in
            /// '#'. "spBv1.0/G/NBIRTH" becomes "spBv1.0/G/#". "spBv1.0/G/NDATA/E" becomes
            /// "spBv1.0/G/+/E", which covers every message type for that node.
            /// </summary>
            public static string ConvertToWildCardTopic(string topic)
            {
                try
                {
                    // Test for SparkplugB
                    if (!topic.StartsWith(MQTT.SparkplugB.Namespace))
                    {
                        return topic;
                    }

                    int topic_parts_count = topic.Split('/').Count();
                    if (topic_parts_count == 2)
                    {
                        // Did the hash already get attached?
                        if (topic[topic.Length - 1] != '#')
                        {
                            return (topic + "/#");
                        }

                    }
                    else if (topic_parts_count == 3)
                    {
                        return ReplaceMessageType(topic, "#");
                    }
                    else if (topic_parts_count > 3)
                    {
                        return ReplaceMessageType(topic, "+");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return topic;

            }

            public static Type GetMetricDataType(XmlElement metric)
            {
                // Convert type
                uint type;
                // GetAttribute gives "" when DataType is missing, so TryParse fails and the metric
                // is treated as a string.
                if (uint.TryParse(metric.GetAttribute("DataType"), out type))
                {
                    return GetCSharpDatatype(type);
                }

                return typeof(string);
            }

            /// <summary>
            /// Maps codes 1 to 13 to .NET types. Text (14) and any other code, such as UUID or
            /// DataSet, fall back to string.
            /// </summary>
            public static Type GetCSharpDatatype(uint data_type)
            {
                switch (data_type)
                {
                    case MQTT.SparkplugB.DataTypes.Int8:
                        {
                            return typeof(sbyte);
                        }
                    case MQTT.SparkplugB.DataTypes.Int16:
                        {
                            return typeof(Int16);
                        }
                    case MQTT.SparkplugB.DataTypes.Int32:
                        {
                            return typeof(Int32);
                        }
                    case MQTT.SparkplugB.DataTypes.Int64:
                        {
                            return typeof(Int64);
                        }
                    case MQTT.SparkplugB.DataTypes.UInt8:
                        {
                            return typeof(byte);
                        }
                    case MQTT.SparkplugB.DataTypes.UInt16:
                        {
                            return typeof(UInt16);
                        }
                    case MQTT.SparkplugB.DataTypes.UInt32:
                        {
                            return typeof(UInt32);
                        }
                    case MQTT.SparkplugB.DataTypes.UInt64:
                        {
                            return typeof(UInt64);
                        }
                    case MQTT.SparkplugB.DataTypes.Float:
                        {
                            return typeof(float);
                        }
                    case MQTT.SparkplugB.DataTypes.Double:
                        {
                            return typeof(double);
                        }
                    case MQTT.SparkplugB.DataTypes.Boolean:
                        {
                            return typeof(bool);
                        }
                    case MQTT.SparkplugB.DataTypes.String:
                        {
                            return typeof(string);
                        }
                    case MQTT.SparkplugB.DataTypes.DateTime:
                        {
                            return typeof(DateTime);
                        }
                    // UNSUPPORTED BY .NET so return string;
                    case MQTT.SparkplugB.DataTypes.Text:
                        {
                            return typeof(string);
                        }
                    default:
                        {
                            return typeof(string);
                        }
                }
            }

            /// <summary>
            /// Builds a light metric: Timestamp, Value, Name for MqttItem items, Quality, and
            /// Historical or Transient only when true. It has no Alias, ItemID or DataType, unlike
            /// ConvertItemContainerToXmlMetric. Any exception, such as a null Value, is rethrown
            /// with the method name prefixed to its message.
            /// </summary>
            public static XmlElement ConvertItemContainerToDataMetric(XmlDocument doc, ItemContainer item_container)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");

                    // Convert C# DateTime to UTC
                    if (item_container.SourceTimeStamp.Kind == DateTimeKind.Local)
                    {
                        // Local times are converted first because ConvertTimestamp ignores Kind.
                        // Utc and Unspecified values are used as they are.
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp.ToUniversalTime()).ToString());
                    }
                    else
                    {
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp).ToString());
                    }                   
                    // A null Value throws NullReferenceException here, and the catch below wraps
                    // it.
                    metric.SetAttribute("Value", item_container.Value.ToString());
                    // Test for MQTT Item
                    if (item_container.Item is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", (item_container.Item as MqttItem).PublishName);
                    }

                    // Written for every item, unlike Name, which is only written for MqttItem.
                    metric.SetAttribute("Quality", item_container.Quality.ToString());

                    bool is_historical = false;
                    bool is_transient = false;
                    // Historical 
                    if (item_container is MqttItemContainer)
                    {
                        // Both flags exist only on MqttItemContainer and are written as "True"
                        // when set. Other containers never get these attributes.
                        is_historical = (item_container as MqttItemContainer).IsHistorical;
                        is_transient = (item_container as MqttItemContainer).IsTransient;
                    }
                    if (is_historical)
                    {
                        metric.SetAttribute("Historical", is_historical.ToString());
                    }
                    if (is_transient)
                    {
                        metric.SetAttribute("Transient", is_transient.ToString());
                    }

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertItemContainerToDataMetric:" + e.Message);
                }
            }

            /// <summary>
            /// Builds the full metric used in payloads and snapshots. Compared with
            /// ConvertItemContainerToDataMetric it adds Alias when set, ItemID from BrowsePath, and
            /// for MqttItem a DataType code. Items that are not MqttItem get no Name or DataType.
            /// </summary>
            public static XmlElement ConvertItemContainerToXmlMetric(XmlDocument doc, ItemContainer item_container)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");

                    // Convert C# DateTime to UTC
                    if (item_container.SourceTimeStamp.Kind == DateTimeKind.Local)
                    {
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp.ToUniversalTime()).ToString());
                    }
                    else
                    {
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item_container.SourceTimeStamp).ToString());
                    }
                    // Metric Alias should be outside of Virtual
                    if (item_container.Item.Alias != null)
                    {
                        // Set Attribute specific to the class we are converting from 
                        metric.SetAttribute("Alias", item_container.Item.Alias.ToString());
                    }
                    // Always set attribute ItemID name
                    metric.SetAttribute("ItemID", item_container.Item.BrowsePath);
                    // Either way it should contain a Value
                    metric.SetAttribute("Value", item_container.Value.ToString());

                    // Either way if its an MQTT item it will set this attribute.
                    if (item_container.Item is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", (item_container.Item as MqttItem).PublishName);

                        // The string form of Properties.DataType is looked up by name, so text
                        // such as "System.Double" gives code 10, and anything unrecognised gives
                        // String.
                        uint data_type = MQTT.SparkplugB.ConvertToSparkplugBType((item_container.Item as MqttItem).Properties.DataType.ToString());

                        metric.SetAttribute("DataType", data_type.ToString());
                    }

                    // Either way it should contain Quality
                    metric.SetAttribute("Quality", item_container.Quality.ToString());

                    bool is_historical = false;
                    bool is_transient = false;
                    // Historical 
                    if (item_container is MqttItemContainer)
                    {
                        is_historical = (item_container as MqttItemContainer).IsHistorical;
                        is_transient = (item_container as MqttItemContainer).IsTransient;
                    }
                    if (is_historical)
                    {
                        metric.SetAttribute("Historical", is_historical.ToString());
                    }

                    if (is_transient)
                    {
                        metric.SetAttribute("Transient", is_transient.ToString());
                    }

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertItemContainerToXmlMetric:" + e.Message);
                }
            }
            /// <summary>
            /// Takes the item from the key and value, quality and timestamp from the ItemVQT. Value
            /// is written with GetValueAsString. Unlike the container overload, it never writes
            /// Historical or Transient.
            /// </summary>
            public static XmlElement ConvertItemContainerToXmlMetric(XmlDocument doc, KeyValuePair< EItem, ItemVQT> kvp)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");

                    // Convert C# DateTime to UTC
                    if (kvp.Value.SourceTimeStamp.Kind == DateTimeKind.Local)
                    {
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(kvp.Value.SourceTimeStamp.ToUniversalTime()).ToString());
                    }
                    else
                    {
                        metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(kvp.Value.SourceTimeStamp).ToString());
                    }
                    // Metric Alias should be outside of Virtual
                    if (kvp.Key.Alias != null)
                    {
                        // Set Attribute specific to the class we are converting from 
                        metric.SetAttribute("Alias", kvp.Key.Alias.ToString());
                    }
                    // Always set attribute ItemID name
                    metric.SetAttribute("ItemID", kvp.Key.BrowsePath);
                    // Either way it should contain a Value
                    metric.SetAttribute("Value", kvp.Value.GetValueAsString());

                    // Either way if its an MQTT item it will set this attribute.
                    if (kvp.Key is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", (kvp.Key as MqttItem).PublishName);

                        uint data_type = MQTT.SparkplugB.ConvertToSparkplugBType((kvp.Key as MqttItem).Properties.DataType.ToString());

                        metric.SetAttribute("DataType", data_type.ToString());
                    }

                    // Either way it should contain Quality
                    metric.SetAttribute("Quality", kvp.Value.Quality.ToString());

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertItemContainerToXmlMetric:" + e.Message);
                }
            }

            /// <summary>
            /// When poll is true and the item's Tag is an EVirtualItem whose first input is an
            /// EItem, value, quality and timestamp come from that first input. Otherwise they come
            /// from the item itself. Alias, ItemID, Name and DataType always come from the item. An
            /// empty InputItems list throws, and the exception is wrapped.
            /// </summary>
            public static XmlElement ConvertEItemToXml(XmlDocument doc, EItem item, bool poll)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");
                    EItem source = null;
                    // Are we a poll item  
                    if (poll && item.Tag is EVirtualItem && (item.Tag as EVirtualItem).InputItems[0]  is EItem)
                    {
                        // Get source item if this is a virtual item
                        source = ((item.Tag as EVirtualItem).InputItems[0] as EItem);
                        {
                            metric.SetAttribute("Value", source.Properties.Value.ToString());
                            metric.SetAttribute("Quality", source.Properties.Quality.ToString());
                            // Historical?
                            if (source.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                            {
                                metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(source.Properties.SourceTimestamp.ToUniversalTime()).ToString());
                            }
                            else
                            {
                                metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(source.Properties.SourceTimestamp).ToString());
                            }
                        }
                    }
                    else
                    {
                        // Update LAST value, as a change wouldn't have occured without the update
                        metric.SetAttribute("Value", item.Properties.Value.ToString());
                        metric.SetAttribute("Quality", item.Properties.Quality.ToString());
                        // Historical?
                        if (item.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp.ToUniversalTime()).ToString());
                        }
                        else
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp).ToString());
                        }
                    }
                    // Metric Alias should be outside of Virtual
                    if (item.Alias != null)
                    {
                        // Set Attribute specific to the class we are converting from 
                        metric.SetAttribute("Alias", item.Alias.ToString());
                    }
                    // Always set attribute ItemID name
                    metric.SetAttribute("ItemID", item.BrowsePath);

                    // Either way if its an MQTT item it will set this attribute.
                    if (item is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", ((item) as MqttItem).PublishName);

                        uint data_type = MQTT.SparkplugB.ConvertToSparkplugBType((item as MqttItem).Properties.DataType.ToString());
                        metric.SetAttribute("DataType", data_type.ToString());
                    }

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertEItemToXml:" + e.Message);
                }
            }
            /// <summary>
            /// With exactly one buffered value, that value is dequeued and used. With none or
            /// several, the item's current Properties are used. Because of the dequeue, a second
            /// call on the same item falls back to Properties.
            /// </summary>
            public static XmlElement InitialConvertEItemToXml(XmlDocument doc, EItem item)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");

                    if (item.BufferedValues.Count == 1)
                    {
                        // Removes the value from the item's own queue; the change is visible to
                        // every other holder of the item.
                        ItemVQT value = item.BufferedValues.Dequeue();

                        metric.SetAttribute("Value", value.Value.ToString());
                        metric.SetAttribute("Quality", value.Quality.ToString());

                        if (value.SourceTimeStamp.Kind == DateTimeKind.Local)
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(value.SourceTimeStamp.ToUniversalTime()).ToString());
                        }
                        else
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(value.SourceTimeStamp).ToString());
                        }
                    }
                    else
                    {
                        // Update LAST value, as a change wouldn't have occured without the update
                        metric.SetAttribute("Value", item.Properties.Value.ToString());
                        metric.SetAttribute("Quality", item.Properties.Quality.ToString());
                        // Historical?
                        if (item.Properties.SourceTimestamp.Kind == DateTimeKind.Local)
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp.ToUniversalTime()).ToString());
                        }
                        else
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(item.Properties.SourceTimestamp).ToString());
                        }
                    }
                    // Metric Alias should be outside of Virtual
                    if (item.Alias != null)
                    {
                        // Set Attribute specific to the class we are converting from 
                        metric.SetAttribute("Alias", item.Alias.ToString());
                    }
                    // Always set attribute ItemID name
                    metric.SetAttribute("ItemID", item.BrowsePath);

                    // Either way if its an MQTT item it will set this attribute.
                    if (item is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", ((item) as MqttItem).PublishName);

                        uint data_type = MQTT.SparkplugB.ConvertToSparkplugBType((item as MqttItem).Properties.DataType.ToString());
                        metric.SetAttribute("DataType", data_type.ToString());
                    }

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertEItemToXml:" + e.Message);
                }
            }
            /// <summary>
            /// Uses the buffered value only when container.Quality is 8 and exactly one value is
            /// queued; otherwise the container's own value, quality and timestamp are used. The
            /// value is dequeued from container.Item, so every container of that item shares the
            /// queue.
            /// </summary>
            public static XmlElement InitialConvertEItemToXml(XmlDocument doc, ItemContainer container)
            {
                try
                {
                    XmlElement metric = doc.CreateElement("Metric");

                    if (container.Quality == 8 && container.Item.BufferedValues.Count == 1)
                    {
                        ItemVQT value = container.Item.BufferedValues.Dequeue();

                        metric.SetAttribute("Value", value.Value.ToString());
                        metric.SetAttribute("Quality", value.Quality.ToString());

                        if (value.SourceTimeStamp.Kind == DateTimeKind.Local)
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(value.SourceTimeStamp.ToUniversalTime()).ToString());
                        }
                        else
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(value.SourceTimeStamp).ToString());
                        }
                    }
                    else
                    {
                        // Update LAST value, as a change wouldn't have occured without the update
                        metric.SetAttribute("Value", container.Value.ToString());
                        metric.SetAttribute("Quality", container.Quality.ToString());
                        // Historical?
                        if (container.SourceTimeStamp.Kind == DateTimeKind.Local)
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(container.SourceTimeStamp.ToUniversalTime()).ToString());
                        }
                        else
                        {
                            metric.SetAttribute("Timestamp", MQTT.SparkplugB.ConvertTimestamp(container.SourceTimeStamp).ToString());
                        }
                    }
                    // Metric Alias should be outside of Virtual
                    if (container.Item.Alias != null)
                    {
                        // Set Attribute specific to the class we are converting from 
                        metric.SetAttribute("Alias", container.Item.Alias.ToString());
                    }
                    // Always set attribute ItemID name
                    metric.SetAttribute("ItemID", container.Item.BrowsePath);

                    // Either way if its an MQTT item it will set this attribute.
                    if (container.Item is MqttItem)
                    {
                        // Convert .NET to SparkplugB
                        metric.SetAttribute("Name", ((container.Item) as MqttItem).PublishName);

                        uint data_type = MQTT.SparkplugB.ConvertToSparkplugBType((container.Item as MqttItem).Properties.DataType.ToString());
                        metric.SetAttribute("DataType", data_type.ToString());
                    }

                    return metric;
                }
                catch (Exception e)
                {
                    throw new Exception("ConvertEItemToXml:" + e.Message);
                }
            }

            /// <summary>
            /// Builds a full snapshot: a Timestamp, a Sequence that advances, a bdSeq metric that
            /// advances BdSequence, then one metric per container. Both counters advance before any
            /// item is converted, so a conversion failure returns null with the counters already
            /// moved. The element belongs to a private XmlDocument, so placing it in another
            /// document needs ImportNode.
            /// </summary>
            public static XmlElement GenerateSnapshot(List<ItemContainer> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    // Sub-Level Timestamp, bdSeq
                    XmlElement bdseqElement = doc.CreateElement("Metric");
                    bdseqElement.SetAttribute("Name", "bdSeq");
                    bdseqElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    bdseqElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                    bdseqElement.SetAttribute("Value", MQTT.SparkplugB.BdSequence++.ToString());
                    payload.AppendChild(bdseqElement);

                    foreach (ItemContainer container in items)
                    {
                        // This is a non pollable item its a regular EItem, and we need to convert it.
                        payload.AppendChild(MQTT.SparkplugB.ConvertItemContainerToXmlMetric(doc, container));
                    }

                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message );
                    return null;
                }
            }

            /// <summary>
            /// Same snapshot layout, with each key and value pair converted by the ItemVQT
            /// overload, so no Historical or Transient attributes appear.
            /// </summary>
            public static XmlElement GenerateSnapshot(Dictionary<EItem, ItemVQT> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    // Sub-Level Timestamp, bdSeq
                    XmlElement bdseqElement = doc.CreateElement("Metric");
                    bdseqElement.SetAttribute("Name", "bdSeq");
                    bdseqElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    bdseqElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                    bdseqElement.SetAttribute("Value", MQTT.SparkplugB.BdSequence++.ToString());
                    payload.AppendChild(bdseqElement);

                    foreach(KeyValuePair<EItem, ItemVQT> kvp in items)
                    {
                        // This is a non pollable item its a regular EItem, and we need to convert it.
                        payload.AppendChild(MQTT.SparkplugB.ConvertItemContainerToXmlMetric(doc, kvp));
                    }

                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }

            /// <summary>
            /// Same snapshot layout, with each item converted with poll set to true, so virtual
            /// items report their first input's value, quality and timestamp.
            /// </summary>
            public static XmlElement PollSnapshot(List<EItem> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    // Sub-Level Timestamp, bdSeq
                    XmlElement bdseqElement = doc.CreateElement("Metric");
                    bdseqElement.SetAttribute("Name", "bdSeq");
                    bdseqElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    bdseqElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                    bdseqElement.SetAttribute("Value", MQTT.SparkplugB.BdSequence++.ToString());
                    payload.AppendChild(bdseqElement);

                    foreach (EItem item in items)
                    {
                        payload.AppendChild(MQTT.SparkplugB.ConvertEItemToXml(doc, item, true));
                    }
                    
                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }

            /// <summary>
            /// Same snapshot layout, but each item may give up its single buffered value through
            /// InitialConvertEItemToXml, which empties that item's queue.
            /// </summary>
            public static XmlElement InitialSnapshot(List<EItem> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    // Sub-Level Timestamp, bdSeq
                    XmlElement bdseqElement = doc.CreateElement("Metric");
                    bdseqElement.SetAttribute("Name", "bdSeq");
                    bdseqElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    bdseqElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                    bdseqElement.SetAttribute("Value", MQTT.SparkplugB.BdSequence++.ToString());
                    payload.AppendChild(bdseqElement);

                    foreach (EItem item in items)
                    {
                        payload.AppendChild(MQTT.SparkplugB.InitialConvertEItemToXml(doc, item));
                    }
                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }
            /// <summary>
            /// Container form of InitialSnapshot; an item's buffered value is used only for
            /// containers with Quality 8.
            /// </summary>
            public static XmlElement InitialSnapshot(List<ItemContainer> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    // Sub-Level Timestamp, bdSeq
                    XmlElement bdseqElement = doc.CreateElement("Metric");
                    bdseqElement.SetAttribute("Name", "bdSeq");
                    bdseqElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    bdseqElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.UInt64.ToString());
                    bdseqElement.SetAttribute("Value", MQTT.SparkplugB.BdSequence++.ToString());
                    payload.AppendChild(bdseqElement);

                    foreach (ItemContainer item in items)
                    {
                        payload.AppendChild(MQTT.SparkplugB.InitialConvertEItemToXml(doc, item));
                    }
                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }

            /// <summary>
            /// Data payload: a Timestamp and a Sequence that advances, but no bdSeq metric. A
            /// failed conversion returns null after Sequence has moved.
            /// </summary>
            public static XmlElement GeneratePayload(List<KeyValuePair<EItem, ItemVQT>> items)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());


                    foreach (KeyValuePair<EItem, ItemVQT> item in items)
                    {
                        payload.AppendChild(MQTT.SparkplugB.ConvertItemContainerToXmlMetric(doc, item));
                    }


                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
            }
            /// <summary>
            /// Has no catch, so a conversion exception, already wrapped with the method name,
            /// reaches the caller and Sequence has still advanced.
            /// </summary>
            public static XmlElement GeneratePayload(IEnumerable<ItemContainer> item_collection)
            {
                XmlDocument doc = new XmlDocument();

                XmlElement payload = doc.CreateElement("Payload");
                // Set Attributes
                payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());



                foreach (ItemContainer item in item_collection)
                {
                    payload.AppendChild(MQTT.SparkplugB.ConvertItemContainerToXmlMetric(doc, item));
                }


                return payload;
            }

            /// <summary>
            /// Defaults poll to true, so virtual items report values from their first input item.
            /// </summary>
            public static XmlElement GeneratePayload(IEnumerable<EItem> items)
            {
                return MQTT.SparkplugB.GeneratePayload(items, true);
            }

            /// <summary>
            /// Generic way to create a payload size the source contains a uniform collection of EItems or MqttItems. If the source contains EVirutalItems the program
            /// will look for the parent items to extract the timestamp. 
            /// 
            /// </summary>
            /// <param name="items"></param>
            /// <param name="poll"></param>
            /// <returns></returns>
            public static XmlElement GeneratePayload(IEnumerable<EItem> items, bool poll)
            {
                // Data payload without a bdSeq metric. Each item goes through ConvertEItemToXml
                // with the given poll flag. Any exception is logged and gives null, after Sequence
                // has already advanced.
                try
                {
                    XmlDocument doc = new XmlDocument();

                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());


                    foreach (EItem item in items)
                    {

                        payload.AppendChild(MQTT.SparkplugB.ConvertEItemToXml(doc, item, poll));
                    }


                    return payload;
                }
                catch(Exception e)
                {
                    Console.WriteLine("GeneratePayload: " + e.Message);
                    return null;

                }
            }

            /// <summary>
            /// Only works if the containers have a single datatype.
            /// </summary>
            /// <param name="item_collection"></param>
            /// <returns></returns>
            public static XmlElement GenerateDataPayload(IEnumerable<ItemContainer> item_collection)
            {
                // Builds a Timestamp, a Sequence that advances, and light metrics with no Alias,
                // ItemID or DataType. Any exception is logged and gives null.
                try
                {
                    XmlDocument doc = new XmlDocument();

                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Attributes
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    payload.SetAttribute("Sequence", MQTT.SparkplugB.Sequence++.ToString());

                    foreach (ItemContainer item in item_collection)
                    {

                        payload.AppendChild(MQTT.SparkplugB.ConvertItemContainerToDataMetric(doc, item));
                    }

                    return payload;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);

                    return null;
                }
            }
            /// <summary>
            /// Sparkplug topics become NCMD or DCMD topics, and other topics come back unchanged.
            /// Passing the result to WriteRebirthPayload lets it choose the matching rebirth metric
            /// name.
            /// </summary>
            public static string WriteRebirthTopic(string topic)
            {
                if (topic.StartsWith(MQTT.SparkplugB.Namespace))
                {
                   return MQTT.SparkplugB.ConvertToCommandTypeTopic(topic);
                }
                else
                {
                    return topic;
                }
            }

            /// <summary>
            /// Returns null if the topic is not a node or device command topic.
            /// </summary>
            public static XmlElement WriteRebirthPayload(XmlDocument doc, string topic)
            {
                // The element belongs to the caller's doc and has no Sequence attribute. The
                // rebirth metric name depends on the topic's third level. Any type other than NCMD
                // or DCMD, such as an NBIRTH topic that was not converted first, gives null.
                XmlElement payload = doc.CreateElement("Payload");
                payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());

                // Create rebirth item
                XmlElement metric = doc.CreateElement("Metric");
                string message_type = MQTT.SparkplugB.GetMessageType(topic);
                if(message_type == MQTT.SparkplugB.MessageTypes.NCMD)
                {
                    metric.SetAttribute("Name", MQTT.SparkplugB.NodeControls.Rebirth);
                }
                else if(message_type == MQTT.SparkplugB.MessageTypes.DCMD)
                {
                    metric.SetAttribute("Name", MQTT.SparkplugB.DeviceControls.Rebirth);
                }
                else
                {
                    return null;
                }
               
                metric.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                metric.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.Boolean.ToString());
                // bool.ToString writes "True", which ParseValue reads back as a Boolean.
                metric.SetAttribute("Value", true.ToString());
                payload.AppendChild(metric);

                return payload;
            }

            /// <summary>
            /// Parses value into the .NET type named by a numeric Sparkplug type code. A failed
            /// parse, an unknown code or a non-numeric type gives back the original string.
            /// ParseValue("42", "3") returns Int32 42, and ParseValue("abc", "3") returns "abc".
            /// Float, Double and DateTime parsing follow the current culture.
            /// </summary>
            public static object ParseValue(string value, string  type)
            {
                uint gettype;
                if (uint.TryParse(type, out gettype))
                {
                    switch (gettype)
                    {
                        case MQTT.SparkplugB.DataTypes.Int8:
                            {
                                sbyte convert;
                                if (sbyte.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Int16:
                            {
                                Int16 convert;
                                if (Int16.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Int32:
                            {
                                Int32 convert;
                                if (Int32.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Int64:
                            {
                                Int64 convert;
                                if (Int64.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.UInt8:
                            {
                                byte convert;
                                if (byte.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.UInt16:
                            {
                                UInt16 convert;
                                if (UInt16.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.UInt32:
                            {
                                UInt32 convert;
                                if (UInt32.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.UInt64:
                            {
                                UInt64 convert;
                                if (UInt64.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Float:
                            {
                                float convert;
                                if (float.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Double:
                            {
                                double convert;
                                if (double.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.Boolean:
                            {
                                bool convert;
                                if (bool.TryParse(value, out convert))
                                    return convert;
                                break;
                            }
                        case MQTT.SparkplugB.DataTypes.String:
                            {
                                return value;
                            }
                        case MQTT.SparkplugB.DataTypes.DateTime:
                            {
                                DateTime convert;
                                if (DateTime.TryParse(value, out convert))
                                {
                                    return convert;
                                }

                                break;
                            }
                        // UNSUPPORTED BY .NET so return string;
                        case MQTT.SparkplugB.DataTypes.Text:
                            {
                                // Write value as backup
                                return value;
                            }
                        default:
                            {
                                return value;
                            }
                    }
                   
                }
                else
                {
                    return value;
                }

                // If we can't convert it
                return value;
            }

            /* Send to the app to encode.*/

            public static byte[] StringEncode(string message, string topic = "")
            {
                // Wraps message as a single String metric with no Name and sends it to
                // WCF_Client.Encode. Unlike Encode, it does not check for the encoding process or
                // time the call. Any failure, including a null WCF_Client, is rethrown with a
                // prefixed message.
                try
                {
                    XmlDocument doc = new XmlDocument();

                    // Create XML File
                    XmlElement payload = doc.CreateElement("Payload");
                    // Set Timestamp
                    payload.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());

                    // Metric
                    XmlElement metricElement = doc.CreateElement("Metric");

                    // Set Timestamp

                    metricElement.SetAttribute("Timestamp", MQTT.SparkplugB.GetTimestamp().ToString());
                    metricElement.SetAttribute("DataType", MQTT.SparkplugB.DataTypes.String.ToString());
                    metricElement.SetAttribute("Value", message);
                    // Add to Payload
                    payload.AppendChild(metricElement);

                    return MQTT.WCF_Client.Encode(payload, topic);

                }
                catch (Exception e)
                {
                    throw new Exception("WCF Exception: SparkplugB Decode (4.5 Application): " + e.Message);
                }
            }

            /// <summary>
            /// Encodes an XML Payload through the encoding process, starting that process first
            /// when none with its name is running. A null payload is rejected, and every failure
            /// comes back as one exception with a prefixed message. The call is timed and logged,
            /// followed by Breakline.
            /// </summary>
            public static byte[] Encode(XmlElement payload, string topic = "")
            {
                try
                {

                    if (payload == null)
                    {
                        throw new Exception("SparkplugB Encode : payload cannot be null");
                    }

                    // A name match is enough to skip starting the process.
                    Process[] processes = Process.GetProcessesByName(WCF_ClientName);
                    int process_count = processes.Count();
                    if (process_count == 0)
                    {
                        MQTT.RunClient();
                    }

                    DateTime before = DateTime.Now;
                    Console.WriteLine("{0} | Encoding started: {1}", DateTime.Now.ToString(), DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")); // 10:13:52.997 PM
                    // Blocks until the encoding process returns the encoded bytes.
                    byte[] encoded = WCF_Client.Encode(payload, topic);
                    TimeSpan timeDifference = DateTime.Now - before;
                    Console.WriteLine("{0} | Encoding finished, took {1} milliseconds", DateTime.Now.ToString(), timeDifference.TotalMilliseconds.ToString());
                    Console.WriteLine(Breakline);

                    return encoded;


                }
                catch (Exception e)
                {
                    throw new Exception("WCF Exception: SparkplugB Encode (4.5 Application): " + e.Message);
                }
            }

            /// <summary>
            /// Sends text instead of XML to the service's StringEncode operation. Null handling,
            /// process start, timing and error wrapping match the XML overload.
            /// </summary>
            public static byte[] Encode(string payload, string topic = "")
            {
                try
                {

                    if (payload == null)
                    {
                        throw new Exception("SparkplugB Encode : payload cannot be null");
                    }

                    int process_count = Process.GetProcessesByName(WCF_ClientName).Count();
                    if (process_count == 0)
                    {
                        MQTT.RunClient();
                    }

                    DateTime before = DateTime.Now;
                    Console.WriteLine("{0} | Encoding started: {1}", DateTime.Now.ToString(), DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")); // 10:13:52.997 PM
                    byte[] encoded = WCF_Client.StringEncode(payload, topic);
                    TimeSpan timeDifference = DateTime.Now - before;
                    Console.WriteLine("{0} | Encoding finished, took {1} milliseconds", DateTime.Now.ToString(), timeDifference.TotalMilliseconds.ToString());
                    Console.WriteLine(Breakline);

                    return encoded;
                }
                catch (Exception e)
                {
                    throw new Exception("WCF Exception: SparkplugB Encode (4.5 Application): " + e.Message);
                }
            }

            /// <summary>
            /// Turns encoded bytes back into an XML Payload element, starting the encoding process
            /// first when none is running. Null input and service failures are rethrown with a
            /// prefixed message.
            /// </summary>
            public static XmlElement Decode(byte[] payload, string topic = "")
            {
                try
                {
                    if (payload == null)
                    {
                        throw new Exception("SparkplugB Decode : payload cannot be null");
                    }

                    int process_count = Process.GetProcessesByName(WCF_ClientName).Count();
                    if (process_count == 0)
                    {
                        MQTT.RunClient();
                    }

                    XmlElement decode = WCF_Client.Decode(payload, topic);

                    return decode;

                }
                catch (Exception e)
                {
                    throw new Exception("WCF Exception: SparkplugB Decode (4.5 Application): " + e.Message);
                }
            }

            /// <summary>
            /// Returns the Value attribute of the first child of the decoded payload, the reverse
            /// of StringEncode. It does not check for the encoding process. Any failure, including
            /// a first child that is not an element, is logged and gives null.
            /// </summary>
            public static string StringDecode(byte[] payload, string topic = "")
            {
                try
                {
                    XmlElement encoded = WCF_Client.Decode(payload, topic);
                    return ((encoded.ChildNodes[0] as XmlElement).GetAttribute("Value"));
                }
                catch(Exception e)
                {
                    Console.WriteLine("StringDecode: " + e.Message);
                    // A faulted WCF channel cannot be used again, so a message containing this
                    // text triggers a rebuild of WCF_Client. The current call still returns null;
                    // later calls use the new channel.
                    if (e.Message.Contains(" cannot be used for communication because it is in the Faulted state"))
                    {
                        Console.WriteLine("Attempting to re-initialize client communication");
                        MQTT.InitializeClientCommunication();
                    }
                    return null;
                    
                }
            }
        }

        public class IoTHub
        {
            public static string targetDevice = "SampleDevice";
            public static string connectionString = "HostName=sample-hub.example;DeviceId=SampleDevice;SharedAccessKey=<SHARED_ACCESS_KEY>";
            public IoTHub()
            {

            }

            public static void Connect(string connection_string1, string connection_string2)
            {

                try
                {


                }

                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            public static bool Connect(string connection_string)
            {
                try
                {


                }

                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                return false;
            }

            public static bool Publish(MqttItem item) // Pass Item Constainer, breakdown
            {
                try
                {

                    Dictionary<string, string> item_values = new Dictionary<string, string>();

                    item_values.Add("Value", item.Properties.Value.ToString());
                    item_values.Add("Quality", item.Properties.Quality.ToString());
                    item_values.Add("SourceTimeStamp", item.Properties.SourceTimestamp.ToString());
                    item_values.Add("DataType", item.Properties.DataType.ToString());
                    item_values.Add("Name", item.BrowsePath.ToString());
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                return false;
            }

            /// <summary>
            /// Turns a container into string pairs and forwards them with device_id to
            /// WCF_Client.SendDesiredProperties, returning its result. Historical and Transient are
            /// added only for MqttItemContainer. SourceTimeStamp is formatted with
            /// DateTime.ToString, so its text follows the current culture. Any exception is logged
            /// and gives false.
            /// </summary>
            public static bool PublishTelemetry(String device_id, ItemContainer container) // Pass Item Constainer, breakdown
            {
                try
                {
                    Dictionary<string, string> item_values = new Dictionary<string, string>();

                    item_values.Add("Value", container.Value.ToString());
                    item_values.Add("Quality", container.Quality.ToString());
                    item_values.Add("SourceTimeStamp", container.SourceTimeStamp.ToString());
                    item_values.Add("DataType", container.Item.Properties.DataType.ToString());
                    item_values.Add("Name", container.Item.BrowsePath.ToString());
                    if (container is MqttItemContainer)
                    {
                        item_values.Add("Historical", (container as MqttItemContainer).IsHistorical.ToString());
                        item_values.Add("Transient", (container as MqttItemContainer).IsTransient.ToString());
                    }

                    return MQTT.WCF_Client.SendDesiredProperties(device_id, item_values);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return false;
            }

        }

        public enum ServiceTypeOLD
        {
            Basic = 0,
            SparkplugB = 1,
            IoTHub = 2,
            AmazonWebSerives = 3
        }
    }
}
