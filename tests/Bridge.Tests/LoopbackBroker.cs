using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MQTT = MQTT_Library.MQTT;

namespace Bridge.Tests
{
    /// <summary>
    /// A loopback broker for one client: it answers CONNECT, SUBSCRIBE, PINGREQ and QoS 1 PUBLISH as a
    /// broker does, collects each PUBLISH it receives, and lets the test send to the client.
    /// </summary>
    sealed class LoopbackBroker : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private NetworkStream m_stream;

        public BlockingCollection<MQTT.PublishPacket> Published { get; } = new BlockingCollection<MQTT.PublishPacket>();
        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        public LoopbackBroker()
        {
            m_listener.Start();
            Task.Run(() => Run());
        }

        private void Run()
        {
            try
            {
                using (TcpClient client = m_listener.AcceptTcpClient())
                {
                    m_stream = client.GetStream();
                    byte[] packet;
                    while ((packet = ReadPacket(m_stream)) != null)
                    {
                        switch (packet[0] & 0xF0)
                        {
                            case MQTT.CommandType.CONNECT:
                                Send(new byte[] { MQTT.CommandType.CONNACK, 0x02, 0x00, 0x00 });
                                break;
                            case MQTT.CommandType.SUBSCRIBE:
                                byte[] id = MQTT.TwoByte.Write(MQTT.GetPacketID(packet));
                                Send(new byte[] { MQTT.CommandType.SUBACK, 0x03, id[0], id[1], 0x01 });
                                break;
                            case MQTT.CommandType.PINGREQ:
                                Send(new byte[] { MQTT.CommandType.PINGRESP, 0x00 });
                                break;
                            case MQTT.CommandType.PUBLISH:
                                var publish = new MQTT.PublishPacket(packet);
                                if (publish.QualityOfService == 1)
                                    Send(MQTT.PublishAcknowledgementPacket((ushort)publish.PacketIdentifier));
                                Published.Add(publish);
                                break;
                            case MQTT.CommandType.DISCONNECT:
                                return;
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public void Send(byte[] bytes)
        {
            lock (m_listener)
                m_stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] ReadPacket(Stream stream)
        {
            int first = stream.ReadByte();
            if (first < 0)
                return null;
            var packet = new List<byte> { (byte)first };
            int length = 0, multiplier = 1, digit;
            do
            {
                digit = stream.ReadByte();
                if (digit < 0)
                    return null;
                packet.Add((byte)digit);
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int count = stream.Read(body, read, length - read);
                if (count <= 0)
                    return null;
                read += count;
            }
            packet.AddRange(body);
            return packet.ToArray();
        }

        public void Dispose()
        {
            m_listener.Stop();
            m_stream?.Dispose();
        }
    }
}
