using Newtonsoft.Json;
using Opc.Da;
using System;
using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Compact payload: one batch timestamp plus a list of short-keyed value entries.
    /// </summary>
    public class JFenvovo
    {
        /// <summary>
        /// The timestamp (UTC) as milliseconds since 01/01/1970, i.e., EpochTime Milliseconds.
        /// </summary>
        [JsonProperty("timestamp")]
        public ulong Timestamp { get; set; }
        /// <summary>
        /// The list of VQTs.
        /// </summary>
        [JsonProperty("values")]
        public List<JFenvovoVQT> Values { get; set; } = new List<JFenvovoVQT>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public JFenvovo() { }

        /// <summary>
        /// A full construct.
        /// </summary>
        /// <param name="timestamp">The EpochTime timestamp, i.e., milliseconds since 01/01/1970</param>
        /// <param name="values">The values</param>
        public JFenvovo(ulong timestamp, List<JFenvovoVQT> values)
        {
            Timestamp = timestamp;
            Values = values;
        }

        /// <summary>
        /// Converts the EpochTime timestamp, in milliseconds, to a UTC DateTime object.
        /// </summary>
        public static DateTime GetTimestamp(ulong value)
            => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(value);

        /// <summary>
        /// Converts a UTC DateTime object to an EpochTime timestamp, in milliseconds.
        /// </summary>
        /// <param name="timestamp">A UTC DateTime object</param>
        public static ulong GetTimestamp(DateTime timestamp)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (ulong)(timestamp - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Returns true if the item is good, otherwise returns false.
        /// </summary>
        public static bool GetQuality(EItem item) => item.Properties.UseStatusCode
                                                     ? Opc.Ua.StatusCode.IsGood(item.Properties.StatusCode)
                                                     : item.Properties.GetQuality() == (uint)Quality.Good.QualityBits;

        /// <summary>
        /// Returns 'true' as 192, and 'false' as 0.
        /// </summary>
        public static uint GetQuality(bool quality) => quality ? (uint)192 : 0;
    }
}
