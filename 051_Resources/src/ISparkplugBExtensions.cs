using Org.Eclipse.Tahu.Protobuf;

namespace Resources
{
    /// <summary>
    /// Turns the Sparkplug B sources (an item, or one value of an item in its container) into the
    /// Tahu metric that goes into a payload: name, alias, item id, data type, timestamp, status
    /// code and value.
    /// </summary>
    public static class ISparkplugBExtensions
    {
        public static Payload.Types.Metric ParseAsMetric(this ItemContainer container)
        {
            return SparkplugB.GetMetric(container);
        }

        /// <summary>The item's current value, status code and source time.</summary>
        public static Payload.Types.Metric ParseAsMetric(this EItem item)
        {
            return ParseAsMetric(new ItemContainer(item, item.Properties.Value, item.Properties.StatusCode, item.Properties.SourceTimestamp, item.Properties.ServerTimestamp));
        }
    }
}
