/*
 * Metadata carried beside the data in a JsonWrapper: paging counters, totals, error details, a
 * server timestamp and free-form parameters. Every property is left out of the JSON when null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Resources
{
    public struct MetaData
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Computer { get; set; }
        /// <summary>
        /// Paging fields are nullable, so a response that is not paged leaves them unset and emits
        /// none of them.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public uint? TotalPages { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public uint? CurrentPage { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public uint? NextPage { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public uint? PreviousPage { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public uint? TotalCount { get; set; }
        /// <summary>
        /// Set when an operation failed. ErrorMessage carries text alongside it, and either may
        /// appear without the other.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Exception Exception { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ServerTimeStamp { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string,string> Parameters { get; set; }
    }
}
