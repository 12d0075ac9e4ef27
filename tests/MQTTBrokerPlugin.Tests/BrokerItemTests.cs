using System;
using MQTT_Broker_Plugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MQTTBrokerPlugin.Tests
{
    /// <summary>
    /// 030's broker tag: a value published on its topic is taken only when it is newer than the one held.
    /// </summary>
    public class BrokerItemTests
    {
        [Fact]
        public void TagKeepsTheNewestPublishedValue()
        {
            var tag = new BrokerItem("plant/line1/speed", "speed");
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

            tag.SetProperties(JToken.FromObject(12.5), t0);
            Assert.Equal("12.5", tag.Properties.Value);
            Assert.Equal(0xC0u, tag.Properties.StatusCode);
            Assert.True(tag.Properties.PendingPropertyUpdate);

            // An older or equal timestamp is a stale message: the value stays.
            tag.SetProperties(JToken.FromObject(3), t0.AddSeconds(-1));
            tag.SetProperties(JToken.FromObject(4), t0);
            Assert.Equal("12.5", tag.Properties.Value);

            // A JSON array is held as a string array.
            tag.SetProperties(new JArray("a", "b"), t0.AddSeconds(1));
            Assert.Equal(new[] { "a", "b" }, tag.Properties.Value);
            Assert.Equal(t0.AddSeconds(1), tag.Properties.SourceTimestamp);
        }

        [Fact]
        public void BirthMetricGivesTheTagItsDataType()
        {
            // A Sparkplug B birth (DBIRTH) names the metric's type; no data message has come yet.
            var tag = new BrokerItem("spBv1.0/G1/N1/D1/Temperature", "Temperature");
            var birth = new Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric { Name = "Temperature", Timestamp = 1767268800000, Datatype = 10, DoubleValue = 20.0 };

            tag.SetProperties(birth, true);
            Assert.Equal(20.0, tag.Properties.Value);
            Assert.Equal(typeof(double), tag.Properties.DataType);
        }
    }
}
