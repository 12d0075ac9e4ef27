using System;

namespace PlugIn
{
    /// <summary>
    /// One value of an item with its status code and timestamps: a read or write request or
    /// result, or a historical or buffered update.
    /// </summary>
    public class ItemContainer
    {
        public IDeviceItem Item;
        public object Value;
        public uint StatusCode;
        public DateTime SourceTimeStamp;
        public DateTime ServerTimeStamp;
        public bool QualitySpecified = false;
        public bool SourceTimestampSpecified = false;
        public bool ServerTimestampSpecified = false;

        /// <summary>
        /// Takes the value and timestamps from the item's current properties.
        /// </summary>
        public ItemContainer(IDeviceItem item, uint statuscode) :
            this(item, item.Properties.Value, statuscode, item.Properties.SourceTimestamp, item.Properties.ServerTimestamp)
        {
        }

        /// <summary>
        /// The server timestamp is the time the container is built.
        /// </summary>
        public ItemContainer(IDeviceItem item, object value, uint statuscode, DateTime sourcetimestamp) :
            this(item, value, statuscode, sourcetimestamp, DateTime.UtcNow)
        {
        }

        public ItemContainer(IDeviceItem item, object value, uint statuscode, DateTime sourcetimestamp, DateTime servertimestamp)
        {
            Item = item;
            Value = value;
            StatusCode = statuscode;
            SourceTimeStamp = sourcetimestamp;
            ServerTimeStamp = servertimestamp;
        }
    }
}
