using System;
using System.Linq;
using System.Text;
using MQTT_Library;
using Xunit;

public class PacketTests
{
    [Fact]
    public void ConnectPublishSubscribeAreBuiltAndReadBack()
    {
        byte[] connect = new MQTT.ConnectPacket("user", "pw", "client-7", MQTT.TwoByte.Write(30), true, 1, true, true, "plant/status", Encoding.UTF8.GetBytes("offline")).AsBytes();
        byte[] publish = MqttExpert.PublishPacket("plant/tank1/level", Encoding.UTF8.GetBytes("42.5"), false, 1, true, 513);
        byte[] subscribe = MQTT.SubscribePacket("plant/+/level", 77);

        // One received buffer holding the three packets is split back into them.
        var packets = MQTT.SeparateVariedPackets(connect.Concat(publish).Concat(subscribe).ToArray());
        Assert.Equal(3, packets.Count);
        Assert.Equal(connect, packets[0]);
        Assert.Equal(publish, packets[1]);
        Assert.Equal(subscribe, packets[2]);

        // CONNECT: protocol name and level, flags, keep-alive, client id, will, user, password.
        Assert.Equal(MQTT.CommandType.CONNECT, connect[0]);
        Assert.Equal(connect.Length - 2, connect[1]);
        Assert.Equal("MQTT", Encoding.ASCII.GetString(connect, 4, 4));
        Assert.Equal(4, connect[8]);
        Assert.Equal(0x80 | 0x40 | 0x20 | 0x08 | 0x04 | 0x02, connect[9]);
        Assert.Equal(30, MQTT.TwoByte.Read(connect.Skip(10).Take(2).ToArray()));
        Assert.Equal(8, MQTT.TwoByte.Read(connect.Skip(12).Take(2).ToArray()));
        Assert.Equal("client-7plant/status", Encoding.ASCII.GetString(connect, 14, 8) + Encoding.ASCII.GetString(connect, 24, 12));
        Assert.EndsWith("\0\u0004user\0\u0002pw", Encoding.ASCII.GetString(connect));

        // PUBLISH: flags, topic, packet id and payload.
        var read = new MQTT.PublishPacket(publish);
        Assert.Equal("plant/tank1/level", (string)read.Topic);
        Assert.Equal(new[] { "plant", "tank1", "level" }, (string[])read.Topic);
        Assert.Equal(1, read.QualityOfService);
        Assert.True(read.Retain);
        Assert.Equal(513, read.PacketIdentifier);
        Assert.Equal("42.5", read.PayloadAsString());
        Assert.Equal(513, MQTT.GetPacketID(publish));

        // SUBSCRIBE: reserved flags 0010, packet id, topic filter and requested QoS.
        Assert.Equal(0x82, subscribe[0]);
        Assert.Equal(77, MQTT.GetPacketID(subscribe));
        Assert.Equal("plant/+/level", Encoding.UTF8.GetString(subscribe, 6, 13));
        Assert.Equal(1, subscribe.Last());
    }

    [Fact]
    public void LongPayloadUsesMultiByteRemainingLengthAndCutPacketIsAFragment()
    {
        byte[] payload = Enumerable.Repeat((byte)'x', 20000).ToArray();
        byte[] publish = MqttExpert.PublishPacket("a/b", payload);

        // 2 + 3 + 20000 = 20005 = 0x25 + 0x1C * 128 + 1 * 16384 -> A5 9C 01
        Assert.Equal(new byte[] { 0xA5, 0x9C, 0x01 }, publish.Skip(1).Take(3).ToArray());
        Assert.Equal(payload, new MQTT.PublishPacket(publish).Payload());
        Assert.Equal(-1, new MQTT.PublishPacket(publish).PacketIdentifier);

        byte[] cut = publish.Take(1000).ToArray();
        Assert.True(MQTT.CheckPacketFragment(cut));
        Assert.False(MQTT.CheckPacketFragment(publish));

        int index = 0;
        byte[] buffer = MQTT.PublishAcknowledgementPacket(9).Concat(cut).ToArray();
        Assert.Equal(new byte[] { 0x40, 0x02, 0x00, 0x09 }, MQTT.NextPacket(buffer, ref index, buffer.Length));
        Assert.Equal(4, index);
        Assert.Equal(cut, MQTT.NextPacket(buffer, ref index, buffer.Length));
        Assert.Equal(-1, index);
    }

    [Fact]
    public void PublishRefusesWildcardTopicsAndBadQuality()
    {
        Assert.Throws<ArgumentException>(() => MQTT.PublishPacket.Parse("plant/#", "1", false, 0, false, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => MqttExpert.PublishPacket("a/b", new byte[] { 1 }, false, 3, false, 1));
        Assert.Throws<ArgumentException>(() => MqttExpert.PublishPacket("", new byte[] { 1 }));
    }

    [Fact]
    public void PayloadCacheKeepsLastPayloadPerTopic()
    {
        var cache = new MqttExpert.ExpertPublishPacketDictionary();
        cache["plant/tank1/level"] = new byte[] { 1 };
        cache["plant/tank1/level"] = new byte[] { 2 };
        cache["plant/tank1/temp"] = new byte[] { 3 };
        Assert.Equal(new byte[] { 2 }, cache["plant/tank1/level"]);
        Assert.True(cache.TryGetValue("plant/tank1/x".AsSpan(), out var suffixes));
        Assert.Equal(2, suffixes.Count);
        Assert.Throws<ArgumentException>(() => cache.Set("plant", new byte[] { 4 }));
    }
    [Fact]
    public void ReceivedPublishIsReadInPlaceAndClassifiedByTopic()
    {
        byte[] publish = MqttExpert.PublishPacket("spBv1.0/Plant/DDATA/Edge1", new byte[] { 7, 8, 9 }, false, 2, false, 300);
        byte[] buffer = publish.Concat(MQTT.PublishAcknowledgementPacket(5)).ToArray();

        // The subscriber reads packets off its receive buffer as spans and parses them in place.
        int index = 0;
        var read = new MQTT.PublishPacket(MQTT.NextPacket(buffer.AsSpan(), ref index, buffer.Length, out int increment));
        Assert.Equal(publish.Length, increment);
        Assert.Equal(300, MQTT.GetPacketID(new ReadOnlySpan<byte>(publish)));
        Assert.Equal(new byte[] { 7, 8, 9 }, read.OriginalPacket.Skip(read.PayloadIndex).Take(read.PayloadLength).ToArray());
        Assert.Equal(MQTT.TopicType.Spark, read.TopicType);
        Assert.EndsWith("/Edge1", read.Topic);

        Assert.Equal(MQTT.TopicType.Expert, MQTT.GetTopicType("$CMD/RespondBrowse"));
        Assert.Equal(MQTT.TopicType.JsonOPC, MQTT.GetTopicType("ns=json/PC1/Server"));
        Assert.Equal(MQTT.TopicType.XmlOPC, MQTT.GetTopicType("ns=xml/PC1/Server"));
        Assert.Equal(MQTT.TopicType.Generic, MQTT.GetTopicType("plant/spBv1.0"));

        // QoS 2 ends with PUBCOMP for the id of the broker's PUBREL.
        Assert.Equal(new byte[] { 0x70, 0x02, 0x01, 0x2C }, (byte[])new MQTT.PublishCompletePacket(300));
        // The short CONNECT: client id first, clean session, keep-alive 60 s.
        byte[] connect = (byte[])new MQTT.ConnectPacket("id-1", null, null);
        Assert.Equal(0x02, connect[9]);
        Assert.Equal(60, MQTT.TwoByte.Read(connect.Skip(10).Take(2).ToArray()));
    }

    [Fact]
    public void PayloadWholeNumberBeyondIntIsParsedAsLong()
    {
        Assert.Equal(9007199254740993L, ObjectParser.Parser("9007199254740993"));
        Assert.Equal(42, ObjectParser.Parser("42"));
        Assert.Equal(42.5, ObjectParser.Parser("42.5"));
    }
}
