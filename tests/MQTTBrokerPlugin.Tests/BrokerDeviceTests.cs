using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Google.Protobuf;
using MQTT_Library;
using Org.Eclipse.Tahu.Protobuf;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace MQTTBrokerPlugin.Tests
{
    /// <summary>
    /// 030's broker device as the UA plug-in server starts it (PluginLoader, settings, LoadArguments, Initialize,
    /// Connect), on the port of its configuration file, with an MQTT client publishing to it over loopback.
    /// </summary>
    public class BrokerDeviceTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Sends a packet and reads the broker's answer (CONNACK, PUBACK).</summary>
        private static byte[] Exchange(NetworkStream stream, byte[] packet)
        {
            stream.Write(packet, 0, packet.Length);
            var answer = new byte[4];
            int read = 0;
            while (read < answer.Length) read += stream.Read(answer, read, answer.Length - read);
            return answer;
        }

        private static byte[] Sparkplug(ulong timestamp, params Payload.Types.Metric[] metrics)
        {
            var payload = new Payload { Timestamp = timestamp };
            payload.Metrics.Add(metrics);
            return payload.ToByteArray();
        }

        private static IDeviceChild Child(IDevice device, IDeviceChild parent, string name)
        {
            return (parent == null ? device.Browse() : device.Browse(parent)).Single(c => c.Name == name);
        }

        [Fact]
        public void PublishedJsonAndSparkplugMessagesBecomeTags()
        {
            int port = FreePort();
            string configuration = Path.Combine(Path.GetTempPath(), "MQTT Broker Configuration " + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(configuration, $"<MQTTBroker><Configuration><TcpPort Value=\"{port}\" /><TLS Value=\"False\" /></Configuration><ExpertConfiguration /></MQTTBroker>");

            IDevice device = PluginLoader.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MQTT Broker Plugin.dll")).Single();
            device.ConfigurationSettings.Add("PluginConfigLocation", configuration);
            Assert.True(device.LoadArguments(new NameValueCollection { ["PluginConfigLocation"] = configuration }));
            Assert.True(device.Initialize());
            Assert.True(device.Connect());
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    Assert.Equal(new byte[] { 0x20, 0x02, 0x00, 0x00 }, Exchange(stream, new MQTT.ConnectPacket("test client", null, null).AsBytes()));

                    // The client's JSON VQT list (QoS 1, so the PUBACK tells it was taken).
                    string vqt = "[{\"ID\":\"speed\",\"Value\":12.5,\"SourceTimestamp\":\"2026-01-01T12:00:00Z\",\"ServerTimestamp\":\"2026-01-01T12:00:00Z\",\"StatusCode\":0}]";
                    Exchange(stream, MqttExpert.PublishPacket("plant/line1", Encoding.UTF8.GetBytes(vqt), false, 1, false, 1));

                    // Sparkplug B: the birth names the metric and its alias, the data message sends it by alias.
                    Exchange(stream, MqttExpert.PublishPacket("spBv1.0/G1/DBIRTH/N1/D1", Sparkplug(SparkplugTime(t0),
                        new Payload.Types.Metric { Name = "Temperature", Alias = 7, Timestamp = SparkplugTime(t0), Datatype = 10, DoubleValue = 20.0 }), false, 1, false, 2));
                    Exchange(stream, MqttExpert.PublishPacket("spBv1.0/G1/DDATA/N1/D1", Sparkplug(SparkplugTime(t0.AddSeconds(1)),
                        new Payload.Types.Metric { Alias = 7, Timestamp = SparkplugTime(t0.AddSeconds(1)), Datatype = 10, DoubleValue = 21.5 }), false, 1, false, 3));
                }

                // The JSON record is the tag "plant/line1/speed" below the topic's branches, with its Topic attribute.
                var speed = (IDeviceItem)Child(device, Child(device, Child(device, null, "plant"), "line1"), "speed");
                Assert.Equal("plant/line1/speed", speed.ItemID);
                Assert.Equal(ChildType.Tag, speed.Type);
                Assert.Equal(12.5, speed.Properties.Value);
                Assert.Equal(0u, speed.Properties.StatusCode);
                Assert.Equal("plant/line1", ((IDeviceItem)Child(device, speed, "Topic")).Properties.Value);

                // The metric is a tag below its device, the message type left out of the path.
                var temperature = (IDeviceItem)device.GetChildByID("spBv1.0/G1/N1/D1/Temperature", ChildType.Item).TheChild;
                Assert.Equal(21.5, temperature.Properties.Value);
                Assert.Equal(typeof(double), temperature.Properties.DataType);
                Assert.Equal(t0.AddSeconds(1), temperature.Properties.SourceTimestamp);
                Assert.Equal(new[] { "spBv1.0", "G1", "N1", "D1" }, device.GetChildByID(temperature.ItemID, ChildType.Item).BrowsePath.Select(c => c.Name));

                // The device's read returns what the host shows.
                ItemContainer read = device.ReadItems(new List<IDeviceItem> { speed }).Single();
                Assert.Equal(12.5, read.Value);
            }
            finally
            {
                device.Disconnect();
                File.Delete(configuration);
            }
        }

        private static ulong SparkplugTime(DateTime time)
        {
            return (ulong)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
