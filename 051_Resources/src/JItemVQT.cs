using System;
using System.Xml.Serialization;
using Resources.Extensions;

namespace Resources
{
    /// <summary>
    /// Carries one item's value, timestamps and status for export; the optional fields are skipped
    /// in JSON when null and may be absent from CSV input.
    /// </summary>
    [XmlRoot(ElementName = "ItemVQT")]
    public struct JItemVQT
    {
        /// <summary>
        /// The unique identifier of the item.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The raw value of an item.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// The timestamp (UTC) of when the item's native protocol connection was last notified of a value change.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DateTime? SourceTimestamp { get; set; }
        /// <summary>
        /// The timestamp (UTC) of when the item was published using the API.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DateTime? ServerTimestamp { get; set; }
        /// <summary>
        /// The data type associated with the item.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Datatype { get; set; }
        /// <summary>
        /// If true, then StatusCode will contain the non-OPC specific status.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? UseStatusCode { get; set; }
        /// <summary>
        /// The status code of the value returned from the native connection.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public uint? StatusCode { get; set; }
        /// <summary>
        /// The human readable status.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string StatusCodeDescription { get; set; }
        /// <summary>
        /// The browse path in '.' notation.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Path { get; set; }
        /// <summary>
        /// The browse path in '/' notation.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BrowsePath { get; set; }
        /// <summary>
        /// An error providing additional diagnostic information.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// A value indicating where the error occurred within the process.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public uint? ErrorCode { get; set; }

        /// <summary>
        /// Builds the record from a browsed item, so ID and BrowsePath are both the item's browse
        /// path and the data type name is filled in.
        /// </summary>
        public JItemVQT(EItem item)
        {
            ID = item.BrowsePath;
            BrowsePath = item.BrowsePath;
            Value = item.Properties.Value;
            SourceTimestamp = item.Properties.SourceTimestamp;
            ServerTimestamp = item.Properties.ServerTimestamp;
            UseStatusCode = item.Properties.UseStatusCode;
            // StatusCode and its description both come from the same status object, so the numeric
            // and text forms always agree.
            StatusCode = item.Properties.StatusCode.Code;
            StatusCodeDescription = item.Properties.StatusCode.ToString();
            Datatype = item.Properties.DataType.Name;
            Path = null;
            ErrorMessage = null;
            ErrorCode = null;
        }

        /// <summary>
        /// Builds the record from a live value container; Datatype stays null here, unlike the
        /// item-based constructor.
        /// </summary>
        public JItemVQT(ItemContainer container)
        {
            // MQTT items report the identifier they were created with rather than the generic item
            // identifier.
            ID = container.Item is MqttItem ? (container.Item as MqttItem).OriginalItemID : container.Item.GetItemIdentifier();
            Value = container.Value;
            SourceTimestamp = container.SourceTimeStamp;
            ServerTimestamp = container.ServerTimeStamp;
            Datatype = null;
            Path = null;
            BrowsePath = container.Item.BrowsePath;
            StatusCode = container.StatusCode.Code;
            // UseStatusCode is read from the item's properties, while the code itself comes from
            // the container's latest status.
            UseStatusCode = container.Item.Properties.UseStatusCode;
            StatusCodeDescription = container.StatusCode.ToString();
            ErrorMessage = null;
            ErrorCode = null;
        }

        /// <summary>
        /// Without an id, both ID and BrowsePath end up null.
        /// </summary>
        public JItemVQT(ItemVQT item) : this(item, null) { }

        /// <summary>
        /// Only value and timestamps are carried; every status and error field is left null so JSON
        /// output omits them.
        /// </summary>
        public JItemVQT(ItemVQT item, string id)
        {
            ID = id;
            Value = item.Value;
            SourceTimestamp = item.SourceTimeStamp;
            ServerTimestamp = item.ServerTimeStamp;
            Datatype = null;
            Path = null;
            BrowsePath = id;
            StatusCode = null;
            UseStatusCode = null;
            StatusCodeDescription = null;
            ErrorMessage = null;
            ErrorCode = null;
        }
    }
}
