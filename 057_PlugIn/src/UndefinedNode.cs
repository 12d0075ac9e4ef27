using System.Collections.Generic;
using System.Linq;

namespace PlugIn
{
    /// <summary>
    /// Stands for a node whose id the host was asked for but does not know (yet); its Type is the
    /// one that was asked for.
    /// </summary>
    public class UndefinedNode : IDeviceItem
    {
        public UndefinedNode(string itemid, string name, ItemProperties properties)
        {
            ItemID = itemid;
            Name = name;
            Properties = properties;
        }

        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get; set; } = ChildType.Item;
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public ItemProperties Properties { get; set; }
        public int Refs { get; set; }
        public bool Enabled { get; set; }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public int IncreaseRef()
        {
            return ++Refs;
        }

        public int DecreaseRef()
        {
            if (Refs > 0) Refs--;
            return Refs;
        }

        /// <summary>
        /// An ItemProperties sets value, status and timestamps; any other argument is the new value.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is ItemProperties values)
            {
                Properties.Value = values.Value;
                Properties.StatusCode = values.StatusCode;
                Properties.SourceTimestamp = values.SourceTimestamp;
                Properties.ServerTimestamp = values.ServerTimestamp;
            }
            else
            {
                Properties.Value = value;
            }
            Properties.PendingPropertyUpdate = true;
        }
    }
}
