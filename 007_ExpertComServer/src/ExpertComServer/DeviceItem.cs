using System;
using System.Collections.Generic;
using Opc;
using Opc.Da;

namespace ExpertComServer
{
    /// <summary>
    /// An item of the simulation device: either a system item backed by a data pool item (its value, quality,
    /// timestamp, data type and description come from the item that the system simulation driver keeps current),
    /// or the Heartbeat, an integer that counts the seconds the device has been updating.
    /// </summary>
    internal class DeviceItem
    {
        private readonly Resources.EItem m_item;
        private object m_value;
        private Quality m_quality = Quality.Good;
        private DateTime m_timestamp = DateTime.Now;
        private readonly Type m_datatype;
        private readonly bool m_writeable;
        private readonly string m_description;

        public DeviceItem(string itemId, string name)
        {
            ItemID = itemId;
            ItemName = name;
            m_value = 0;
            m_datatype = typeof(int);
            m_writeable = false;
            m_description = name;
        }

        public DeviceItem(string browsePath, Resources.EItem item)
        {
            ItemID = browsePath;
            ItemName = item.UserFriendlyName;
            m_item = item;
        }

        public string ItemID { get; }
        public string ItemName { get; }

        private object Value => m_item != null ? m_item.Properties.Value : m_value;
        private Quality Quality => m_item != null ? new Quality((short)(m_item.Properties.GetQuality() & 0xFFFF)) : m_quality;
        private DateTime Timestamp => m_item != null ? m_item.Properties.SourceTimestamp : m_timestamp;
        private Type DataType => m_item != null ? (m_item.Properties.DataType ?? typeof(object)) : m_datatype;
        private bool Writeable => m_item != null ? m_item.Properties.Writeable : m_writeable;
        private string Description => m_item != null ? m_item.Properties.Description : m_description;

        private static readonly PropertyID[] Available = new PropertyID[]
        {
            Property.DATATYPE, Property.VALUE, Property.QUALITY, Property.TIMESTAMP, Property.ACCESSRIGHTS, Property.DESCRIPTION
        };

        /// <summary>Advances the Heartbeat once a second of update cycles has passed.</summary>
        public void Update(long cycle, int period)
        {
            if (m_item != null || period <= 0)
                return;
            int seconds = (int)(cycle * period / 1000);
            if (!Equals(m_value, seconds))
            {
                m_value = seconds;
                m_timestamp = DateTime.Now;
            }
        }

        public ItemPropertyCollection GetAvailableProperties(bool returnValues)
        {
            return GetAvailableProperties(Available, returnValues);
        }

        public ItemPropertyCollection GetAvailableProperties(PropertyID[] propertyIDs, bool returnValues)
        {
            ItemPropertyCollection properties = new ItemPropertyCollection(new ItemIdentifier(ItemID), ResultID.S_OK);
            foreach (PropertyID id in propertyIDs ?? Available)
            {
                ItemProperty property = new ItemProperty();
                property.ID = id;
                property.ItemName = ItemID;
                property.Description = id.ToString();
                if (Array.IndexOf(Available, id) < 0)
                {
                    property.ResultID = ResultID.Da.E_INVALID_PID;
                }
                else if (returnValues)
                {
                    ItemValueResult value = Read(id);
                    property.Value = value.Value;
                    property.DataType = value.Value?.GetType();
                    property.ResultID = value.ResultID;
                }
                properties.Add(property);
            }
            return properties;
        }

        public ItemValueResult Read(PropertyID propertyID)
        {
            ItemValueResult result = new ItemValueResult(ItemID, ResultID.S_OK);
            result.Quality = Quality.Good;
            result.QualitySpecified = true;
            result.Timestamp = DateTime.Now;
            result.TimestampSpecified = true;
            if (propertyID == Property.VALUE)
            {
                result.Value = Value;
                result.Quality = Quality;
                result.Timestamp = Timestamp;
            }
            else if (propertyID == Property.DATATYPE) result.Value = DataType;
            else if (propertyID == Property.QUALITY) result.Value = Quality.GetCode();
            else if (propertyID == Property.TIMESTAMP) result.Value = Timestamp;
            else if (propertyID == Property.ACCESSRIGHTS) result.Value = Writeable ? accessRights.readWritable : accessRights.readable;
            else if (propertyID == Property.DESCRIPTION) result.Value = Description;
            else
            {
                result.ResultID = ResultID.Da.E_INVALID_PID;
                result.QualitySpecified = false;
            }
            return result;
        }

        public IdentifiedResult Write(PropertyID propertyID, ItemValue value)
        {
            if (propertyID != Property.VALUE)
                return new IdentifiedResult(ItemID, ResultID.Da.E_READONLY);
            if (!Writeable)
                return new IdentifiedResult(ItemID, ResultID.Da.E_READONLY);
            object converted;
            try
            {
                converted = (value.Value == null || DataType == typeof(object)) ? value.Value : System.Convert.ChangeType(value.Value, DataType);
            }
            catch (Exception)
            {
                return new IdentifiedResult(ItemID, ResultID.Da.E_BADTYPE);
            }
            DateTime time = value.TimestampSpecified ? value.Timestamp : DateTime.Now;
            if (m_item != null)
            {
                m_item.Properties.Value = converted;
                m_item.Properties.SourceTimestamp = time;
            }
            else
            {
                m_value = converted;
                m_timestamp = time;
                if (value.QualitySpecified) m_quality = value.Quality;
            }
            return new IdentifiedResult(ItemID, ResultID.S_OK);
        }
    }
}
