using System.Collections.Generic;
using PlugIn.Helpers;

namespace PlugIn
{
    public delegate void DataChange(object sender, List<IDeviceItem> ChangedItems);

    /// <summary>
    /// A set of items that a plug-in reports at an update rate (ms) through DataChanged.
    /// </summary>
    public interface DeviceSubscription
    {
        string Name { get; set; }
        int UpdateRate { get; set; }
        bool Enabled { get; set; }
        /// <summary>The subscription's items, keyed by ItemID.</summary>
        SafeDictionary<string, IDeviceItem> Items { get; set; }

        event DataChange DataChanged;

        bool AddItems(List<IDeviceItem> items);
        bool RemoveItems(List<IDeviceItem> items);
        bool Enable(bool enable);
        List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable);
    }
}
