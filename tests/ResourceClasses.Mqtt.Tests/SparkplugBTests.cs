using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using MQTT_Library;
using Org.Eclipse.Tahu.Protobuf;
using Resources;
using Xunit;
using MQTT = MQTT_Library.MQTT;

/// <summary>
/// A loopback broker for one client: it answers CONNECT, SUBSCRIBE, PINGREQ and QoS 1 PUBLISH as a
/// broker does, collects each PUBLISH it receives, and lets the test send to the client.
/// </summary>
sealed class LoopbackBroker : IDisposable
{
    private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly ManualResetEventSlim m_connected = new ManualResetEventSlim();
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
                            m_connected.Set();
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

    public void WaitForClient() => Assert.True(m_connected.Wait(TimeSpan.FromSeconds(20)), "The client sent no CONNECT");

    /// <summary>The next PUBLISH whose topic carries the Sparkplug B message type.</summary>
    public MQTT.PublishPacket Next(string message_type)
    {
        while (Published.TryTake(out MQTT.PublishPacket packet, TimeSpan.FromSeconds(20)))
        {
            if (SparkplugB.GetMessageType((string)packet.Topic) == message_type)
                return packet;
        }
        throw new TimeoutException("No " + message_type + " message reached the broker");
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

public class SparkplugBTests
{
    [Fact]
    public void PublisherSendsSparkplugBirthThenDataToBroker()
    {
        using (var broker = new LoopbackBroker())
        {
            var computer = new EComputer((Resource)null, "localhost");
            var options = new Dictionary<string, string>
            {
                { "URL", "127.0.0.1" },
                { "Port", broker.Port.ToString() },
                { "ServiceType", "SparkplugB" },
                { "TopicPrefix", "spBv1.0/Plant/Edge1/Tank" },
                { "TopicIncludeComputerName", "False" },
                { "TopicIncludeServerName", "False" },
                { "TopicIncludeBranches", "False" },
                { "PublishQoS", "1" },
                { "BirthCertificateQoS", "1" },
            };
            var publisher = new MqttServerPublisher(computer, "Test Broker", options);
            // As the main window adds a browsed item to a publisher: the publisher's item takes
            // its topic, publish name and item id from the source item.
            var source = new MqttItem(computer, "Level", new ItemProperties { DataType = typeof(double) });
            var item = new MqttItem(publisher, "Level", new ItemProperties { DataType = typeof(double) }, source) { Alias = "Level" };
            Assert.Equal("spBv1.0/Plant/+/Edge1/Tank", item.Topic);
            try
            {
                publisher.Connect();
                Assert.True(publisher.Connected);

                // The first values written after connecting go out as the birth certificate, the
                // next as data; both at QoS 1, acknowledged through the publisher's listener.
                publisher.WriteItems(new List<ItemContainer> { new ItemContainer(item, 41.0, 192u, DateTime.UtcNow) });
                publisher.WriteItems(new List<ItemContainer> { new ItemContainer(item, 42.5, 192u, DateTime.UtcNow) });

                MQTT.PublishPacket birth = broker.Next("DBIRTH");
                Assert.Equal("spBv1.0/Plant/DBIRTH/Edge1/Tank", (string)birth.Topic);
                Payload.Types.Metric birth_metric = Assert.Single(Payload.Parser.ParseFrom(birth.Payload()).Metrics);
                Assert.Equal(item.PublishName, birth_metric.Name);
                Assert.Equal(SparkplugB.DataTypes.Double, birth_metric.Datatype);
                Assert.Equal(source.BrowsePath, SparkplugB.GetMetricItemID(birth_metric));

                MQTT.PublishPacket data = broker.Next("DDATA");
                Assert.Equal("spBv1.0/Plant/DDATA/Edge1/Tank", (string)data.Topic);
                Payload.Types.Metric metric = Assert.Single(Payload.Parser.ParseFrom(data.OriginalPacket, data.PayloadIndex, data.PayloadLength).Metrics);
                Assert.Equal(item.PublishName, metric.Name);
                Assert.Equal(42.5, SparkplugB.GetMetricValue(metric));
                Assert.Equal(EItem.ItemState.Asynchronous, item.State);
            }
            finally
            {
                publisher.Disconnect();
            }
        }
    }

    /// <summary>A device death, as the publisher builds it, carries the bdSeq number and takes one sequence number.</summary>
    [Fact]
    public void DeviceDeathCarriesBdSeqAndTakesOneSequenceNumber()
    {
        SparkplugB.Sequence = 10;
        SparkplugB.BdSequence = 3;
        Payload death = SparkplugB.InProcEncodeDDeathPayload();
        Assert.Equal(10ul, death.Seq);
        Assert.Equal(3ul, Assert.Single(death.Metrics, m => m.Name == SparkplugB.BdSequenceName).LongValue);
        Assert.Equal(11ul, SparkplugB.Sequence);
    }

    /// <summary>A publisher whose monitoring stops, as on Disconnect, keeps its configured items.</summary>
    [Fact]
    public void PublisherKeepsItsItemsWhenMonitoringStops()
    {
        var publisher = new MqttServerPublisher(new EComputer((Resource)null, "localhost"), "Test Broker", new Dictionary<string, string> { { "URL", "127.0.0.1" } });
        var item = new MqttItem(publisher, "Level", new ItemProperties { DataType = typeof(double) }) { Alias = "Level" };
        publisher.Items["Level"] = item;
        publisher.StartMonitoring();
        publisher.StopMonitoring();
        Assert.Same(item, Assert.Single(publisher.Items.Values));
    }

    /// <summary>A saved publisher of XML (GenericMQTT) is read back, as the computer reads its servers, with that type and its items.</summary>
    [Fact]
    public void SavedGenericPublisherIsReadBackWithItsTypeAndItems()
    {
        var options = new Dictionary<string, string> { { "URL", "127.0.0.1" }, { "ServiceType", "GenericMQTT" } };
        var publisher = new MqttServerPublisher(new EComputer((Resource)null, "localhost"), "Test Broker", options);
        foreach (string name in new[] { "Level", "Flow" })
            publisher.Items[name] = new MqttItem(publisher, "localhost." + name, new ItemProperties { DataType = typeof(double) }) { Alias = name };
        var xml = new StringWriter();
        new System.Xml.Serialization.XmlSerializer(typeof(MqttServerPublisher)).Serialize(xml, publisher);

        var read = (MqttServerPublisher)new System.Xml.Serialization.XmlSerializer(typeof(MqttServerPublisher)).Deserialize(System.Xml.Linq.XElement.Parse(xml.ToString()).CreateReader());

        Assert.Equal(MQTT.ServiceType.GenericMQTT, read.ServiceType);
        Assert.Equal(new[] { "Flow", "Level" }, read.Items.Keys.OrderBy(k => k));
    }

    /// <summary>A JSON subscriber drops the node death of a topic of three levels as of one of four.</summary>
    [Fact]
    public void SubscriberUnsubscribesTheNodeDeathOfAThreeLevelTopic()
    {
        var subscriber = new MqttServerSubscriber(new EComputer((Resource)null, "localhost"), "127.0.0.1:1883", new Dictionary<string, string> { { "URL", "127.0.0.1" } });
        subscriber.UnsubscribeFromJsonNDEATH("Plant/Area/Tank");
    }

    [Fact]
    public void AcceptedBrokerCertificate_PassesWhenTheRejectedFolderHoldsAFileThatIsNoCertificate()
    {
        var certificate = Opc.Ua.CertificateFactory.CreateCertificate("urn:broker", "Broker", "CN=Broker", null, 2048, 12);
        Resources.CertificateAccessControl.AcceptCertificate(certificate);
        string folder = Resources.CertificateAccessControl.GetMqttCertificatesDirectory();
        string broken = Path.Combine(folder, "Rejected", "broken.der");
        Directory.CreateDirectory(Path.GetDirectoryName(broken));
        File.WriteAllText(broken, "not a certificate");
        try
        {
            Assert.True(Resources.CertificateAccessControl.AccessControlList(certificate));
        }
        finally { File.Delete(broken); File.Delete(Path.Combine(folder, "Accepted", certificate.GetCertHashString() + ".der")); }
    }

    [Fact]
    public void SubscriberReadsSparkplugDataThatArrivesInTwoReads()
    {
        using (var broker = new LoopbackBroker())
        {
            var options = new Dictionary<string, string>
            {
                { "URL", "127.0.0.1" },
                { "Port", broker.Port.ToString() },
                { "ServiceType", "SparkplugB" },
            };
            var subscriber = new MqttServerSubscriber(new EComputer((Resource)null, "localhost"), "127.0.0.1:" + broker.Port, options);
            var received = new BlockingCollection<object>();
            subscriber.JsonReceive = (t, value) => received.Add(value);
            try
            {
                subscriber.Connect();
                Assert.True(subscriber.Connected);
                broker.WaitForClient();

                var payload = new Payload { Timestamp = SparkplugB.GetTimestamp(), Seq = 1 };
                payload.Metrics.Add(new Payload.Types.Metric
                {
                    Name = "Tank/Level",
                    Timestamp = SparkplugB.GetTimestamp(),
                    Datatype = SparkplugB.DataTypes.Double,
                    DoubleValue = 42.5,
                });
                byte[] publish = MqttExpert.PublishPacket("spBv1.0/Plant/DDATA/Edge1/Tank", payload.ToByteArray());

                // The packet is cut in two, so the subscriber's first read ends inside it.
                broker.Send(publish.Take(12).ToArray());
                Thread.Sleep(500);
                broker.Send(publish.Skip(12).ToArray());

                Assert.True(received.TryTake(out object value, TimeSpan.FromSeconds(20)), "The subscriber handed on no payload");
                Assert.Equal(42.5, Assert.Single(((Payload)value).Metrics).DoubleValue);

                // The metric becomes an item property of the topic, with the sent value.
                var deadline = DateTime.Now.AddSeconds(10);
                KeyValuePair<string, MqttItemProperties> item = default;
                while (item.Value == null && DateTime.Now < deadline)
                {
                    Thread.Sleep(100);
                    item = subscriber.PropertiesDictionary.ToArray().FirstOrDefault(p => p.Key.EndsWith("Tank/Level"));
                }
                Assert.NotNull(item.Value);
                Assert.Equal(42.5, item.Value.Value);
            }
            finally
            {
                subscriber.Disconnect();
            }
        }
    }

    [Fact]
    public void SubscriberMakesAnItemOfAnXmlLeafElement()
    {
        using (var broker = new LoopbackBroker())
        {
            var options = new Dictionary<string, string> { { "URL", "127.0.0.1" }, { "Port", broker.Port.ToString() } };
            var subscriber = new MqttServerSubscriber(new EComputer((Resource)null, "localhost"), "127.0.0.1:" + broker.Port, options);
            try
            {
                subscriber.Connect();
                broker.WaitForClient();
                broker.Send(MqttExpert.PublishPacket("Plant/Tank", System.Text.Encoding.UTF8.GetBytes("<Tank><Level>42.5</Level></Tank>")));

                var deadline = DateTime.Now.AddSeconds(10);
                while (!subscriber.PropertiesDictionary.Keys.Any(k => k.EndsWith("Level")) && DateTime.Now < deadline)
                    Thread.Sleep(100);
                Assert.Equal("42.5", subscriber.PropertiesDictionary.First(p => p.Key.EndsWith("Level")).Value.Value);
            }
            finally
            {
                subscriber.Disconnect();
            }
        }
    }
}
