using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Resources
{
    /// <summary>
    /// Envelope of a "data" payload and "meta" information used by the API.
    /// </summary>
    public struct JsonWrapper
    {
        /// <summary>
        /// The data object can be any type of object, e.g., JResource, JMetrics, JBrowse, string, etc. To parse to the required type, use
        /// the following approaches:
        /// <code>var result = JsonConvert.DeseriralizeObject&lt;JResource&gt;(obj.ToString());
        /// or
        /// JToken tok = JToken.FromObject(obj);
        /// var res = tok.ToObject&lt;JResource&gt;();</code>
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public object Data { get; private set; }

        [JsonProperty(PropertyName = "meta")]
        public MetaData Meta { get; private set; }

        /// <summary>
        /// Converts the Data object to a JToken object.
        /// </summary>
        [JsonIgnore]
        public JToken JData
        {
            // After deserialization Data is already a token and is returned as is; other objects
            // are converted on each read. A null Data throws.
            get => Data as JToken ?? JToken.FromObject(Data);
            private set { }
        }


        public JsonWrapper(object data, MetaData meta)
        {
            Data = data;
            Meta = meta;
        }

        public static JsonWrapper Parse(string json) => JsonConvert.DeserializeObject<JsonWrapper>(json);
    }
}
