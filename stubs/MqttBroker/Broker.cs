// Stands in for an MQTT broker engine (no served MQTT broker library supports net48) for the broker plug-in (030): a plain MQTT 3.1.1
// broker over TCP, written on 031's packet classes. It accepts every client, routes PUBLISH to the matching
// subscriptions (delivered at QoS 0), keeps retained messages in memory and hands every published message to the
// device. No TLS, no authentication, no persistent sessions, no will messages.
using Debugging;
using MQTT_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MqttBroker
{
    public class Broker
    {
        /// <summary>One connected client with its topic filters.</summary>
        private class Session
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public readonly List<string> Filters = new List<string>();
            public readonly object WriteLock = new object();

            public void Send(byte[] packet)
            {
                lock (WriteLock)
                    Stream.Write(packet, 0, packet.Length);
            }
        }

        private TcpListener m_listener;
        private readonly List<Session> m_sessions = new List<Session>();
        private readonly Dictionary<string, byte[]> m_retained = new Dictionary<string, byte[]>();

        public int Port { get; }

        /// <summary>Raised with the topic and payload of every message published to the broker.</summary>
        public event Action<string, byte[]> MessagePublished;

        public Broker(int port)
        {
            Port = port;
        }

        public void Start()
        {
            m_listener = new TcpListener(IPAddress.Any, Port);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "MQTT Broker " + Port }.Start();
        }

        public void Stop()
        {
            m_listener?.Stop();
            m_listener = null;
            lock (m_sessions)
            {
                foreach (Session session in m_sessions)
                    session.Client.Close();
                m_sessions.Clear();
            }
        }

        private void Accept()
        {
            TcpListener listener = m_listener;
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    var session = new Session { Client = client, Stream = client.GetStream() };
                    new Thread(() => Serve(session)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // the listener was stopped
            }
        }

        private void Serve(Session session)
        {
            try
            {
                byte[] packet;
                while ((packet = ReadPacket(session.Stream)) != null)
                {
                    switch (packet[0] & 0xF0)
                    {
                        case MQTT.CommandType.CONNECT:
                            // Protocol name, then its level: 4 is 3.1.1, 3 is 3.1.
                            int level = packet[HeaderLength(packet) + 2 + MQTT.TwoByte.Read(new ReadOnlySpan<byte>(packet, HeaderLength(packet), 2))];
                            bool accepted = level == 3 || level == MQTT.ProtocolLevel311;
                            session.Send(new byte[] { MQTT.CommandType.CONNACK, 0x02, 0x00, accepted ? (byte)0 : (byte)1 });
                            if (!accepted)
                                return;
                            lock (m_sessions)
                                m_sessions.Add(session);
                            break;
                        case MQTT.CommandType.PUBLISH:
                            // Acknowledged once the message is handed on.
                            var publish = new MQTT.PublishPacket(packet);
                            Publish(publish.Topic, publish.Payload(), publish.Retain);
                            if (publish.QualityOfService == 1)
                                session.Send(MQTT.PublishAcknowledgementPacket((ushort)publish.PacketIdentifier));
                            else if (publish.QualityOfService == 2)
                                session.Send(MQTT.PublishReceivedPacket((ushort)publish.PacketIdentifier));
                            break;
                        case MQTT.CommandType.PUBREL:
                            session.Send(new MQTT.PublishCompletePacket(MQTT.GetPacketID(packet)).AsBytes());
                            break;
                        case MQTT.CommandType.SUBSCRIBE:
                            Subscribe(session, packet);
                            break;
                        case MQTT.CommandType.UNSUBSCRIBE:
                            List<string> filters = ReadTopicFilters(packet, false);
                            lock (m_sessions)
                                session.Filters.RemoveAll(filters.Contains);
                            session.Send(new byte[] { MQTT.CommandType.UNSUBACK, 0x02 }.Concat(MQTT.WritePacketID(MQTT.GetPacketID(packet))).ToArray());
                            break;
                        case MQTT.CommandType.PINGREQ:
                            session.Send(new byte[] { MQTT.CommandType.PINGRESP, 0x00 });
                            break;
                        case MQTT.CommandType.DISCONNECT:
                            return;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // the client went away
            }
            catch (Exception e)
            {
                LogTrace.WriteError(e);
            }
            finally
            {
                lock (m_sessions)
                    m_sessions.Remove(session);
                session.Client.Close();
            }
        }

        /// <summary>
        /// Hands the message to the device and to every client whose filters match its topic. A retained message is
        /// kept for later subscribers; an empty retained payload clears it.
        /// </summary>
        public void Publish(string topic, byte[] payload, bool retain)
        {
            List<Session> receivers;
            lock (m_sessions)
            {
                if (retain)
                {
                    if (payload.Length == 0)
                        m_retained.Remove(topic);
                    else
                        m_retained[topic] = payload;
                }
                receivers = m_sessions.Where(s => s.Filters.Any(f => TopicMatches(f, topic))).ToList();
            }

            byte[] packet = MqttExpert.PublishPacket(topic, payload, false, 0, false, 1);
            foreach (Session session in receivers)
            {
                try
                {
                    session.Send(packet);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }

            try
            {
                MessagePublished?.Invoke(topic, payload);
            }
            catch (Exception e)
            {
                LogTrace.WriteError(e);
            }
        }

        /// <summary>Granted at QoS 0; the retained messages that match follow the SUBACK.</summary>
        private void Subscribe(Session session, byte[] packet)
        {
            List<string> filters = ReadTopicFilters(packet, true);
            List<KeyValuePair<string, byte[]>> retained;
            lock (m_sessions)
            {
                session.Filters.AddRange(filters.Where(f => !session.Filters.Contains(f)));
                retained = m_retained.Where(r => filters.Any(f => TopicMatches(f, r.Key))).ToList();
            }

            byte[] body = MQTT.WritePacketID(MQTT.GetPacketID(packet)).Concat(new byte[filters.Count]).ToArray();
            session.Send(new[] { MQTT.CommandType.SUBACK }.Concat(MQTT.WriteRemainingLengthHeader(body.Length)).Concat(body).ToArray());
            foreach (KeyValuePair<string, byte[]> message in retained)
                session.Send(MqttExpert.PublishPacket(message.Key, message.Value, false, 0, true, 1));
        }

        /// <summary>The topic filters of a SUBSCRIBE (each followed by its QoS byte) or UNSUBSCRIBE.</summary>
        private static List<string> ReadTopicFilters(byte[] packet, bool with_quality)
        {
            var filters = new List<string>();
            int index = HeaderLength(packet) + 2;
            while (index + 2 <= packet.Length)
            {
                int length = MQTT.TwoByte.Read(new ReadOnlySpan<byte>(packet, index, 2));
                filters.Add(MQTT.GetString(new ReadOnlySpan<byte>(packet, index + 2, length)));
                index += 2 + length + (with_quality ? 1 : 0);
            }
            return filters;
        }

        /// <summary>'+' matches one level, a closing '#' this level and all below.</summary>
        public static bool TopicMatches(string filter, string topic)
        {
            string[] filterlevels = MQTT.PublishPacket.Split(filter);
            string[] topiclevels = MQTT.PublishPacket.Split(topic);
            for (int i = 0; i < filterlevels.Length; i++)
            {
                if (filterlevels[i] == MQTT.WildCard.MultiLevel.ToString())
                    return !topic.StartsWith("$") || i > 0;
                if (i >= topiclevels.Length)
                    return false;
                if (filterlevels[i] == MQTT.WildCard.SingleLevel.ToString())
                {
                    if (i == 0 && topic.StartsWith("$"))
                        return false;
                    continue;
                }
                if (filterlevels[i] != topiclevels[i])
                    return false;
            }
            return filterlevels.Length == topiclevels.Length;
        }

        /// <summary>The length of the fixed header: the type byte and the remaining length.</summary>
        private static int HeaderLength(byte[] packet)
        {
            MQTT.ReadRemainingLengthHeader(new ReadOnlySpan<byte>(packet, 1, packet.Length - 1), out int count);
            return 1 + count;
        }

        /// <summary>One whole packet, or null when the stream ends.</summary>
        private static byte[] ReadPacket(Stream stream)
        {
            var header = new List<byte>(5);
            int next = stream.ReadByte();
            if (next < 0)
                return null;
            header.Add((byte)next);
            int remaining = 0, multiplier = 1;
            do
            {
                next = stream.ReadByte();
                if (next < 0 || header.Count > 4)
                    return null;
                header.Add((byte)next);
                remaining += (next & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((next & 0x80) != 0);

            byte[] packet = new byte[header.Count + remaining];
            header.CopyTo(packet);
            for (int read = header.Count; read < packet.Length;)
            {
                int count = stream.Read(packet, read, packet.Length - read);
                if (count <= 0)
                    return null;
                read += count;
            }
            return packet;
        }
    }
}
