using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;


namespace MQTT_Library.OLD_FUNCTIONS
{
    // An MQTTv3.1.1 (Updated to MQTTv5.0 "Astronaut") Compliance Class #MqttCompliant
    // https://docs.oasis-open.org/mqtt/mqtt/v5.0/os/mqtt-v5.0-os.html#_Toc3901020
    sealed class MQTTOLD
    {

        #region ~Packet Construction~


        /// <summary>
        /// Week Three : Synopsis - Simple MQTT Connect Function that allows username and password authentication
        /// Return variable is "byte[]"; (aka Binary).
        /// </summary>
        public static byte[] ConnectPacket(string username, string password)
        {
            // A new Guid is made on every call, so each call to this overload sends its own client
            // ID.
            string username1 = username;
            string password2 = password;
            Guid client_id = Guid.NewGuid();
            // The keep-alive bytes 0x01, 0x2C are big-endian 300 seconds.
            return ConnectPacket(username1, password2, client_id.ToString(), new byte[] { 0x01, 0x2C }, false, (byte)0, false, true, null, string.Empty);
        }


        // Preformat Connect Packets //

        /// <summary>
        /// Pre-formatted connect function
        /// </summary>
        public static byte[] ConnectPacket(string username, string password, string client_id)
        {
            // The keep-alive bytes 0xFF, 0xFF are 65535 seconds, the largest value two bytes can
            // hold.
            return ConnectPacket(username, password, client_id, new byte[] { 0xFF, 0xFF }, false, (byte)0, false, true, null, string.Empty);
        }

        /// <summary>
        /// Pre-formatted connect function
        /// </summary>
        public static byte[] ConnectPacket(string username, string password, string client_id, ushort keep_alive)
        {
            return ConnectPacket(username, password, client_id, MQTT.TwoByte.Write(keep_alive));
        }

        /// <summary>
        /// Pre-formatted connect function
        /// </summary>
        public static byte[] ConnectPacket(string username, string password, string client_id, byte[] keep_alive)
        {
            return ConnectPacket(username, password, client_id, keep_alive, false, (byte)0, false, true, null, string.Empty);
        }
        /// <summary>
        /// Pre-formatted connect function
        /// </summary>
        public static byte[] ConnectPacket(string username, string password, string client_id, byte[] keep_alive, bool will_retain, byte will_quality, bool will_flag, bool clean_session, string will_topic, string will_payload)
        {
            return ConnectPacket(username, password, client_id, keep_alive, will_retain, will_quality, will_flag, clean_session, will_topic, MQTT.GetBytes(will_payload));
        }





        /// <summary>
        /// Takes the given properties and formats a binary array for the CONNECT packet
        /// </summary>
        public static byte[] ConnectPacket(string username, string password, string client_id, byte[] keep_alive, bool will_retain, byte will_quality, bool will_flag, bool clean_session, string will_topic, byte[] will_payload)
        {
            // A list is used because the remaining length is only known at the end, and it is then
            // inserted after the first byte.
            List<byte> packet = new List<byte>(); //Initialize the packet


            // CONNECT MQTT control is encoded as Ascii
            packet.Add(0x10); // (0001 0000)



            // Protocol Name length = 4
            packet.AddRange(new byte[] { 0x00, 0x04 });

            // Client applications which do not expect to close the Network Connection normally at the end of each session, 
            // could send this Protocol Name [MQTT] and Level [3.1.1]
            packet.AddRange(MQTT.GetBytes(MQTT.ProtocolName));
            packet.Add(MQTT.ProtocolLevel311);


            // CF[0] - Username Flag
            // CF[1] - Password Flag
            // CF[2] - Will Retain
            // CF[3] - Will QoS ( 2 bit integer )
            // CF[4] - Will Flag
            // CF[5] - Clean Session
            // CF[6] - Reserved
            packet.Add((byte)new MQTT.ConnectFlag(!string.IsNullOrEmpty(username), !string.IsNullOrEmpty(password), will_retain, will_quality, will_flag, clean_session));


            // Passes our 2 byte array through
            packet.AddRange(keep_alive);


            // Appends the Client ID length
            packet.AddRange(MQTT.WriteVariableHeaderLength(client_id));



            // Writes the Client ID to the packet
            packet.AddRange(MQTT.GetBytes(client_id));

            // Checks if the Will Flag is set to true
            if (will_flag == true)
            {
                // Checks if the Will_Topic string is null
                if (string.IsNullOrEmpty(will_topic) == true)
                {
                    throw new Exception("Will topic string cannot be NULL or empty if the Will Flag is set to True.");
                }

                // Write Two-Byte Will Topic to packet
                packet.AddRange(MQTT.TwoByte.Write(will_topic.Length));
                packet.AddRange(MQTT.GetBytes(will_topic));
            }


            // Checks if the Will Flag is set to true
            if (will_flag == true)
            {
                // Checks if the Will_Payload is null (OR) Empty
                if (will_payload == null || will_payload.Length == 0)
                {
                    throw new Exception("Will payload cannot be NULL or empty if the Will Flag is set to True.");
                }


                // Write Two-Byte Will Payload to packet
                packet.AddRange(MQTT.TwoByte.Write(will_payload.Length));
                packet.AddRange(will_payload);

            }


            // Checks if username is NULL or empty
            if (string.IsNullOrEmpty(username) == false)
            {
                // Writes Two-Byte Username to packet
                packet.AddRange(MQTT.TwoByte.Write(username.Length));
                packet.AddRange(MQTT.GetBytes(username));
            }

            // Checks if password is NULL or Empty
            if (string.IsNullOrEmpty(password) == false)
            {
                // Writes Two-Byte Password to packet
                packet.AddRange(MQTT.TwoByte.Write(password.Length));
                packet.AddRange(MQTT.GetBytes(password));
            }

            // Inserted after everything else is added, so the remaining length counts every byte
            // after the first one.
            packet.InsertRange(1, MQTT.WriteRemainingLengthHeader(packet.Count - 1));
            // Converts the "List<byte>" packet into the final "byte[]" packet
            return packet.ToArray(); //Here we go, return the connect packet..........
        }


        #endregion



        #region ~Publish Packet Construction~


        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// DEFAULT:        QUALITY 0 >> (0x1+0x2)
        ///                 RETAIN FALSE
        ///                 DUPLICATE FALSE
        /// </summary>
        public static byte[] PublishPacket(string topic, byte[] message)
        {
            return PublishPacket(topic, message, (byte)0);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message">STRING</param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, string message)
        {
            return PublishPacket(topic, MQTT.GetBytes(message), (byte)0);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, byte quality)
        {
            return PublishPacket(topic, message, (ushort)1, quality);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate)
        {
            return PublishPacket(topic, message, duplicate, (byte)0, false, (ushort)1);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality)
        {
            return PublishPacket(topic, message, duplicate, quality, false, (ushort)1);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="packet_id"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, ushort packet_id)
        {
            return PublishPacket(topic, message, false, (byte)0, false, packet_id);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="packet_id"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, ushort packet_id, byte quality)
        {
            return PublishPacket(topic, message, false, quality, false, packet_id);
        }
        /// <summary>
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="retain"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, string message, bool duplicate, bool retain)
        {
            // Passes (topic, byte[], bool, bool), which reaches the overload below and sends
            // packet ID 0. Quality 0 means the ID is never written.
            return PublishPacket(topic, MQTT.GetBytes(message), duplicate, retain);
        }

        /// <summary>
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// Packet ID is set to zero
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="retain"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, bool retain)
        {
            return PublishPacket(topic, message, duplicate, (byte)0, retain, (ushort)0);
        }

        /// <summary>
        /// Function to format data to be sent into a PUBLISH packet
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="quality"></param>
        /// <param name="retain"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality, bool retain)
        {
            return PublishPacket(topic, message, duplicate, quality, retain, (ushort)1);
        }

        /// <summary>
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="quality"></param>
        /// <param name="retain"></param>
        /// <param name="packet_id"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // The string overloads go through PublishPacketFast. The span overload below is a
            // separate copy of the same layout that also checks for wildcards.
            return PublishPacketFast(topic, message, duplicate, quality, retain, packet_id);
        }

        /// <summary>
        /// An MQTT Publish Packet is a Control Packet that is sent from a client to a server, or from
        /// server to a client, to transport an Application Message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="duplicate"></param>
        /// <param name="quality"></param>
        /// <param name="retain"></param>
        /// <param name="packet_id"></param>
        /// <returns></returns>
        public static byte[] PublishPacket(Span<byte> topic, Span<byte> message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            if (topic.Length == 0) { throw new ArgumentException("Topic cannot be an empty string"); }
            // Refuses empty payloads, while PublishPacketFast allows them.
            if (message == null || message.Length == 0) { throw new ArgumentNullException("Payload cannot be NULL"); }
            if (MQTT.WildCard.ContainsWildCard(topic)) { throw new ArgumentException("Topic cannot contain wildcard characters '#' and '+'"); }

            // actual packet size
            int packet_size = 0;
            byte[] id_bytes = null;

            #region Packet Size Calculation

            // duplicate[4] - quality[2] - retain[1]
            byte pub_flag = (byte)(0x30 + MQTT.PublishControlFlag(duplicate, quality, retain));

            // control flag[1] = 1 byte
            packet_size++;

            // variable header = 2 bytes
            byte[] var_header = MQTT.WriteVariableHeaderLength(topic);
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
            packet_size += remaining_length.Length;

            #endregion

            #region Packing Packet

            // initialize the index
            int index = 0;

            // initialize (instantiates) the packet bit array
            byte[] packet = new byte[packet_size];

            // add the packetflag
            packet[index++] = pub_flag;

            // add remaining length - returns byte[] and we need to copy all bytes
            Array.Copy(remaining_length, 0, packet, index, remaining_length.Length);

            // add the index value - moving it over to the right hop. 
            index += remaining_length.Length;

            // add variable header
            packet[index++] = var_header[0];
            packet[index++] = var_header[1];

            //Copying the string
            Span<byte> topic_span = new Span<byte>(packet, index, topic.Length);

            topic.CopyTo(topic_span);
            // add the index value
            index += topic.Length;



            if (quality != 0)
            {
                // add the packet id
                packet[index++] = id_bytes[0];
                packet[index++] = id_bytes[1];
            }

            // add the payload -- add size of payload
            Span<byte> payload_span = new Span<byte>(packet, index, message.Length);
            message.CopyTo(payload_span);
            // update index
            index += message.Length;
            #endregion

            return packet;
        }




        /// <summary>
        /// For performance testing of Publish "Control" Packets
        /// </summary>
        private static void PublishPacketControlCheck(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // OLD CODE
            byte[] pub_old_packet = PublishPacketOLD(topic, message, duplicate, quality, retain, packet_id);

            // NEW Code
            byte[] pub_new_packet = PublishPacketFast(topic, message, duplicate, quality, retain, packet_id);
        }

        /// <summary>
        /// With its = 1, each timing covers only one build, and ElapsedTicks includes the
        /// first-call cost.
        /// </summary>
        private static void PublishPacketSpeedCheck(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            // code for a speedcheck
            Stopwatch stop = new Stopwatch();

            // start time 
            stop.Start();

            // number of iterations
            int its = 1;

            // First counted value is the old "slow" variation, second value is the new "faster" variation
            long old_start = stop.ElapsedTicks;
            int old_bytes = 0;
            for (int i = 0; i < its; i++)
            {
                byte[] pub_old_packet = PublishPacketOLD(topic, message, duplicate, quality, retain, packet_id);
                old_bytes += pub_old_packet.Length;
            }

            // store the old millisecond time
            long old_ms_time = stop.ElapsedMilliseconds;

            // Calculates the difference of the current time, minus the current start time
            long old_time = stop.ElapsedTicks - old_start;

            // stop the clock
            stop.Stop();

            // reset the clock
            stop.Reset();

            // restart the  clock
            stop.Start();

            long new_start = stop.ElapsedTicks;
            // new start time

            // initialize bytes
            int new_bytes = 0;
            for (int i = 0; i < its; i++)
            {
                byte[] new_pub_packet = PublishPacketFast(topic, message, duplicate, quality, retain, packet_id);
                new_bytes += new_pub_packet.Length;
            }

            // gets the new time
            long new_ms_time = stop.ElapsedMilliseconds;

            // gets the new elapsed time
            long new_time = stop.ElapsedTicks - new_start;

            // This extra build is outside the timing. It is used only to log the packet size.
            byte[] pub_new_packet = PublishPacketFast(topic, message, duplicate, quality, retain, packet_id);

            // write the new log file
            using (StreamWriter file = File.AppendText(@"C:\Users\jane.roe\source\repos\OPC Expert 4.8\OPCExpert\bin\Debug\MQTT.log"))
            {
                file.WriteLine(string.Format("TEST: Byte size: {0} , test multiplier {1}", pub_new_packet.Length, its));
                file.WriteLine(string.Format("OLD Results: Ticks: {0} [{1} ms]", old_time, old_ms_time));
                file.WriteLine(string.Format("NEW Results: Ticks: {0} [{1} ms]", new_time, new_ms_time));

                // for perf comparison
                file.WriteLine();
            }
        }

        /// <summary>
        /// Builds the packet by inserting into a list. An empty payload is allowed, and the size is
        /// not worked out in advance.
        /// </summary>
        private static byte[] PublishPacketOLD(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            //Check the topic for errors
            if (string.IsNullOrEmpty(topic)) { throw new ArgumentException("Topic cannot be an empty string"); }

            //Check the message for errors
            if (message == null) { throw new ArgumentException("Payload cannot be empty"); }

            // Check Topic for wildcards, Publish packet cannot use Wildcard Topics
            if (MQTT.WildCard.ContainsWildCard(topic))
            {
                throw new ArgumentException("Topic cannot contain wildcard characters ('#' and '+')");
            }

            List<byte> packet = new List<byte>();

            //Start building the packet
            packet.Add((byte)(0x30 + MQTT.PublishControlFlag(duplicate, quality, retain)));

            //Write the public Topic name to it
            packet.AddRange(MQTT.WriteVariableHeaderLength(topic));
            packet.AddRange(MQTT.GetBytes(topic));

            if (quality != 0)
            {
                //Attach the packet ID
                packet.AddRange(MQTT.WritePacketID(packet_id));
            }
            //Write the Message
            packet.AddRange(message);


            // Write the remaining length
            packet.InsertRange(1, MQTT.WriteRemainingLengthHeader(packet.Count - 1));


            //Build the packet
            return packet.ToArray();
        }

        // "faster"
        private static byte[] PublishPacketFast(string topic, byte[] message, bool duplicate, byte quality, bool retain, ushort packet_id)
        {
            //Check the topic for errors
            if (string.IsNullOrEmpty(topic)) { throw new ArgumentException("Topic cannot be an empty string"); }

            //Check the message for errors
            // Note: as per 3.3.3 Payload, a PUBLISH packet can have a zero length payload
            if (message == null) { throw new ArgumentNullException("Payload cannot be NULL"); }

            // Check Topic for wildcards, Publish packet cannot use Wildcard Topics
            if (MQTT.WildCard.ContainsWildCard(topic))
            {
                throw new ArgumentException("Topic cannot contain wildcard characters '#' and '+'");
            }

            // actual packet size
            int packet_size = 0;
            byte[] id_bytes = null;

            #region Packet Size Calculation

            // duplicate[4] - quality[2] - retain[1]
            byte pub_flag = (byte)(0x30 + MQTT.PublishControlFlag(duplicate, quality, retain));

            // control flag[1] = 1 byte
            packet_size++;

            // variable header = 2 bytes
            byte[] var_header = MQTT.WriteVariableHeaderLength(topic);
            packet_size += var_header.Length;

            // Get bytes from topic
            byte[] topic_bytes = MQTT.GetBytes(topic);
            packet_size += topic_bytes.Length;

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
            packet_size += remaining_length.Length;

            #endregion

            #region Packing Packet

            // initialize the index
            int index = 0;

            // initialize (instantiates) the packet bit array
            byte[] packet = new byte[packet_size];

            // add the packetflag
            packet[index++] = pub_flag;

            // add remaining length - returns byte[] and we need to copy all bytes
            Array.Copy(remaining_length, 0, packet, index, remaining_length.Length);

            // add the index value - moving it over to the right hop. 
            index += remaining_length.Length;

            // add variable header
            packet[index++] = var_header[0];
            packet[index++] = var_header[1];

            // add the topic - returns byte[] and we need to copy all bytes
            Array.Copy(topic_bytes, 0, packet, index, topic_bytes.Length);

            // add the index value
            index += topic_bytes.Length;

            if (quality != 0)
            {
                // add the packet id
                packet[index++] = id_bytes[0];
                packet[index++] = id_bytes[1];
            }

            // add the payload -- add size of payload
            Array.Copy(message, 0, packet, index, message.Length);

            // update index
            index += message.Length;
            #endregion

            return packet;
        }

        #endregion

        #region ~Packet Construction - Connect Ack, Subscribe Ack~


        /// <summary>
        /// An MQTT Connect Acknowledgement Packet is a Control Packet that is used to acknowledge the request;
        ///     Allows the Client and Server to identify connection related and data leak issues.
        /// </summary>
        public static byte[] ConnectAcknowledgementPacket(string message)
        {
            return ConnectAcknowledgementPacket(message, false);
        }
        public static byte[] ConnectAcknowledgementPacket(string message, bool session_present)
        {
            byte[] buffer = new byte[4];

            // connect packet = 1 byte
            buffer[0] = 0x20;

            // packet length always 2 bytes
            buffer[1] = 2;

            // session present flag uses 1st bit. 1 = true, 0 = false
            buffer[2] = (byte)((session_present == true) ? 1 : 0);

            // connect return code
            buffer[3] = (byte)MQTT.WriteConnectReturnCode(message);
            return buffer;
        }


        #endregion
    }
}
