using Resources;
using Resources.Extensions;
using PlugIn;
using System.Collections.Generic;
using System.Linq;

namespace Redundancy
{
    /// <summary>A branch of the redundant server; its children are browsed from it when asked for.</summary>
    public class RedundancyBranch : IDeviceChild
    {
        private readonly RedundancyDevice m_device;

        public RedundancyBranch(RedundancyDevice device, EBranch branch)
        {
            m_device = device;
            EBranch = branch;
            ItemID = branch.GetIdentifier();
            Name = branch.UserFriendlyName;
        }

        public EBranch EBranch { get; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get { return ChildType.Branch; } set { } }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public List<IDeviceChild> Browse()
        {
            return m_device.AddChildren(this, EBranch.Browse(), Children);
        }
    }

    /// <summary>An item of the redundant server; it carries the item's last value.</summary>
    public class RedundancyItem : IDeviceItem
    {
        public RedundancyItem(EItem item)
        {
            EItem = item;
            ItemID = item.GetItemIdentifier();
            Name = item.UserFriendlyName;
            Properties.Writeable = item.Properties.Writeable;
            Properties.Description = item.Properties.Description ?? "";
            // No value until the redundant server gives one (BadWaitingForInitialData).
            Properties.StatusCode = 0x80AD0000;
            Properties.DataType = item.Properties.DataType;
        }

        public EItem EItem { get; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get { return ChildType.Item; } set { } }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public PlugIn.ItemProperties Properties { get; set; } = new PlugIn.ItemProperties();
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

        /// <summary>Takes the value, status and timestamps of the redundant server's item properties (or of plug-in ones).</summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties resource)
            {
                Properties.DataType = resource.DataType;
                Properties.Value = resource.Value;
                Properties.StatusCode = resource.StatusCode.Code;
                Properties.SourceTimestamp = resource.SourceTimestamp;
                Properties.ServerTimestamp = resource.ServerTimestamp;
            }
            else if (value is PlugIn.ItemProperties values)
            {
                Properties.Value = values.Value;
                Properties.StatusCode = values.StatusCode;
                Properties.SourceTimestamp = values.SourceTimestamp;
            }
            Properties.ResultID = 0;
            Properties.PendingPropertyUpdate = true;
        }
    }
}
