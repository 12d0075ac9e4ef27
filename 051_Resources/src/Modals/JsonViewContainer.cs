using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Org.Eclipse.Tahu.Protobuf;

namespace Resources.Modals
{
    public partial class JsonTreeViewer
    {
        /// <summary>
        /// One archived MQTT message as JsonArchive stores and reads it: the archive fields of
        /// JsonUtilities.JsonViewContainer, plus the Sparkplug B payload or the JSON text it carried.
        /// </summary>
        public class JsonViewContainer : JsonUtilities.JsonViewContainer
        {
            public JsonViewContainer(Payload payload, string topic, bool encoded, long index) : this((string)null, topic, encoded, index)
            {
                Payload = payload;
                PayloadString = payload?.ToString();
            }

            public JsonViewContainer(string rawjson, string topic, bool encoded, long index)
            {
                RawJson = rawjson;
                TargetTopic = topic;
                Encoded = encoded;
                ByteFileIndex = index;
            }

            public Payload Payload { get; }

            public bool IsProtobuf => Payload != null;

            public IEnumerable<Payload.Types.Metric> Metrics => Payload?.Metrics ?? Enumerable.Empty<Payload.Types.Metric>();

            public JToken JToken => JToken.Parse(RawJson);
        }
    }
}
