/*
 * Serializable form of one value update, holding the value, the source and server timestamps and
 * the numeric status code copied from an ItemContainer.
 */
using System;
using System.Xml.Serialization;

using Newtonsoft.Json;

using CsvHelper.Configuration.Attributes;

namespace Resources
{
	public class JItemContainer
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public object Value { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime SourceTimeStamp { get; set; } = new DateTime();

        [Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime ServerTimeStamp { get; set; } = new DateTime();
        /// <summary>
        /// After parameterless construction, StatusCode is 1 and both timestamps are
        /// DateTime.MinValue. These are value types, so they are always written to JSON.
        /// </summary>
        [Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public uint StatusCode { get; set; } = 1u;
		public JItemContainer()
		{
		}

		public JItemContainer(ItemContainer container)
		{
			Value = container.Value;
			StatusCode = container.StatusCode.Code;
			SourceTimeStamp = container.SourceTimeStamp;
			ServerTimeStamp = container.ServerTimeStamp;
		}
	}
}
