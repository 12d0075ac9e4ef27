using Opc.Da;
using Opc.Ua;
using Newtonsoft.Json;

namespace Resources
{
    /// <summary>
    /// The single-letter JSON names keep each entry small in large value batches.
    /// </summary>
    public struct JFenvovoVQT
    {
        /// <summary>
        /// The unique identifier of the variable.
        /// </summary>
        [JsonProperty("id")]
        public string ID { get; set; }
        /// <summary>
        /// The raw value of the variable.
        /// </summary>
        [JsonProperty("v")]
        public object Value { get; set; }
        /// <summary>
        /// Indicates the quality of the variable. Returns either true (good) of false (not good).
        /// </summary>
        [JsonProperty("q")]
        public bool Quality { get; set; }
        /// <summary>
        /// The server timestamp (UTC) as milliseconds since 01/01/1970, i.e., EpochTime Milliseconds.
        /// </summary>
        [JsonProperty("t")]
        public ulong Timestamp { get; set; }
    }
}
