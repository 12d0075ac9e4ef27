using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PlugIn
{
    /// <summary>
    /// Value, type, OPC UA status code and timestamps of an item, with its settings.
    /// </summary>
    public class ItemProperties
    {
        private Type m_datatype;
        private bool m_pendingpropertyupdate;

        public object Value { get; set; }

        /// <summary>
        /// A change of type (a new item's first type included) marks the item pending.
        /// </summary>
        public Type DataType
        {
            get { return m_datatype; }
            set
            {
                if (m_datatype != value)
                    m_pendingpropertyupdate = true;
                m_datatype = value;
            }
        }

        /// <summary>An OPC UA status code; 0 is Good.</summary>
        public uint StatusCode { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public DateTime ServerTimestamp { get; set; }
        /// <summary>Result of the last operation on the item; 0 is success.</summary>
        public int ResultID { get; set; }
        /// <summary>-1: in no subscription.</summary>
        public int UpdateRate { get; set; } = -1;
        public bool Writeable { get; set; } = true;
        public string Description { get; set; } = "";

        /// <summary>
        /// Set when the item has news; reading it clears it, so a subscription's poll reports each
        /// update once.
        /// </summary>
        public bool PendingPropertyUpdate
        {
            get
            {
                bool pending = m_pendingpropertyupdate;
                m_pendingpropertyupdate = false;
                return pending;
            }
            set { m_pendingpropertyupdate = value; }
        }

        /// <summary>Values queued by the plug-in for the host to pass on in order.</summary>
        public Queue<ItemContainer> BufferedValues { get; set; } = new Queue<ItemContainer>();

        public ItemProperties()
        {
        }

        public ItemProperties(ItemProperties properties)
        {
            Value = properties.Value;
            DataType = properties.DataType;
            StatusCode = properties.StatusCode;
            SourceTimestamp = properties.SourceTimestamp;
            ServerTimestamp = properties.ServerTimestamp;
            ResultID = properties.ResultID;
            UpdateRate = properties.UpdateRate;
            Writeable = properties.Writeable;
            Description = properties.Description;
        }

        /// <summary>
        /// The value as invariant text; an array gives its elements separated by commas, null gives "".
        /// </summary>
        public string GetValueAsString()
        {
            if (Value == null)
                return "";
            if (Value is Array array)
                return string.Join(",", array.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }
}
