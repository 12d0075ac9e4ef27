using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTT_Library;
using PlugIn;
using PlugIn.Interfaces;
using Resources;
using Xunit;
using MQTT = MQTT_Library.MQTT;

namespace DirectBridgeServer.Tests
{
    /// <summary>
    /// A loopback broker for one client: it answers CONNECT, SUBSCRIBE, PINGREQ and QoS 1 PUBLISH as a broker
    /// does, collects each PUBLISH it receives, and lets the test publish to the client.
    /// </summary>
    sealed class LoopbackBroker : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ManualResetEventSlim m_subscribed = new ManualResetEventSlim();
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
                                Send(new byte[] { MQTT.CommandType.SUBACK, 0x03, id[0], id[1], 0x00 });
                                m_subscribed.Set();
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

        public void WaitForSubscription() => Assert.True(m_subscribed.Wait(TimeSpan.FromSeconds(30)), "The client subscribed to nothing");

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

    /// <summary>
    /// The MQTT Publisher plug-in (DirectBridgeServer.dll) loaded from a folder as the UA plug-in server host loads
    /// it: the input items of its item CSV are read on their source (an MQTT broker) and published to the destination
    /// publisher of its server cache (another broker).
    /// </summary>
    public class MqttPublisherTests : IDisposable
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PublisherPlugin");
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "mqttpublisher-" + Guid.NewGuid().ToString("N"));
        private IDevice m_device;

        public void Dispose()
        {
            m_device?.Disconnect();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void InputItemFromOneBroker_IsPublishedToTheDestinationBroker()
        {
            using (var source = new LoopbackBroker())
            using (var destination = new LoopbackBroker())
            {
                Directory.CreateDirectory(m_directory);
                // The destination: a publisher in the server cache, as the client saves it.
                var computer = new EComputer((Resource)null, "localhost");
                var options = new Dictionary<string, string> { { "URL", "127.0.0.1" }, { "Port", destination.Port.ToString() }, { "PublishQoS", "1" } };
                computer.Servers.Add(new MqttServerPublisher(computer, "Destination Broker", options));
                string servercache = Path.Combine(m_directory, "Server Cache.xml");
                Cache.CacheFileManager.SerializeCacheResources(servercache, new List<Resource> { computer }, true);
                // The input: one item of the source broker.
                string itemfile = Path.Combine(m_directory, "Items.csv");
                File.WriteAllText(itemfile, "Source Computer,Source ProgID,Source Server Type,Source Item ID,Source Item Name,Source DataType,Update Rate\r\n" +
                    "localhost,127.0.0.1:" + source.Port + ",Resources.MqttItem,plant/level,Level,System.Double,1000\r\n");

                m_device = PluginLoader.LoadPlugins(PluginFolder).Single();
                m_device.ConfigurationSettings = new Dictionary<string, string>
                {
                    ["ServiceDirectory"] = m_directory,
                    ["ServerFileLocation"] = servercache,
                    ["ItemFileLocation"] = itemfile,
                };
                Assert.True(m_device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
                Assert.True(m_device.Initialize());
                Assert.True(m_device.Connect());

                // The input is subscribed on its source broker, and an update arrives there.
                source.WaitForSubscription();
                source.Send(MqttExpert.PublishPacket("plant/level", Encoding.UTF8.GetBytes("42.5")));

                // The destination publishes the input item, mirrored as its own item, starting with its birth certificate.
                MQTT.PublishPacket published = null;
                DateTime deadline = DateTime.Now.AddSeconds(90);
                while (published == null && DateTime.Now < deadline && destination.Published.TryTake(out MQTT.PublishPacket packet, TimeSpan.FromSeconds(90)))
                {
                    if (((string)packet.Topic).Contains("/DBIRTH/127.0.0.1:" + source.Port + "/plant")) published = packet;
                }
                Assert.NotNull(published);
            }
        }
    }
}
