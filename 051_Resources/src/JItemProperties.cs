/*
 * Serializable item properties, built in one of two ways. The first copies an item's
 * ItemProperties, both configuration and last value. The second takes the value and timestamps
 * from an ItemContainer update and the configuration from the item that was updated. Fields left
 * null are omitted from JSON.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Opc.Ua;
using CsvHelper.Configuration.Attributes;
using Resources.Extensions;

namespace Resources
{
	public struct JItemProperties
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? UpdateRate { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? Writeable { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? ResultID { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public object Value { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? SourceTimestamp { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? ServerTimestamp { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string DataType { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? Validated { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? BufferSize { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? UseStatusCode { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public uint? StatusCode { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string StatusCodeDescription { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ID { get; set; }


		public JItemProperties(ItemProperties properties)
		{
			// ID is not set in this form, so it stays out of JSON.
			ID = null;
			UpdateRate = properties.UpdateRate;
			Writeable = properties.Writeable;
			ResultID = properties.ResultID;
			Value = properties.Value;
			SourceTimestamp = properties.SourceTimestamp;
			ServerTimestamp = properties.ServerTimestamp;
			// Type.Name keeps only the short type name, so System.Int32 becomes Int32.
			DataType = properties.DataType.Name;
			Description = properties.Description;
			Validated = properties.Validated;
			BufferSize = properties.BufferSize;
			UseStatusCode = properties.UseStatusCode;
			StatusCode = properties.StatusCode.Code;
			StatusCodeDescription = properties.StatusCode.ToString();
		}

		public JItemProperties(ItemContainer container)
		{
			// An MQTT item reports its OriginalItemID, and every other item reports its
			// GetItemIdentifier() value.
			ID = container.Item is MqttItem ? (container.Item as MqttItem).OriginalItemID : container.Item.GetItemIdentifier();
			Value = container.Value;
			SourceTimestamp = container.SourceTimeStamp;
			ServerTimestamp = container.ServerTimeStamp;
			DataType = container.Item.Properties.DataType.Name;
			UseStatusCode = container.Item.Properties.UseStatusCode;
			// Only an explicit true stores the raw status code. False or null stores GetQuality()
			// instead, while StatusCodeDescription below still describes the raw status code.
			if (UseStatusCode == true)
			{
				StatusCode = container.StatusCode.Code;
			}
			else
			{
				StatusCode = container.GetQuality();
			}			
			Description = container.Item.Properties.Description;
			UpdateRate = container.Item.Properties.UpdateRate;
			Writeable = container.Item.Properties.Writeable;
			// These configuration-only fields are nulled, so the serialized update does not
			// include them.
			ResultID = null;
			Validated = null;
			BufferSize = null;
			StatusCodeDescription = container.StatusCode.ToString();
		}
	}
}
