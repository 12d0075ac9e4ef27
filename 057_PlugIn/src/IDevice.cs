using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PlugIn
{
    /// <summary>
    /// The entry type of a plug-in: one device per server. The host creates it by its public
    /// parameterless constructor (PluginLoader), fills ConfigurationSettings, then calls
    /// LoadArguments, Initialize and Connect.
    /// </summary>
    public interface IDevice
    {
        Guid UniqueID { get; set; }
        string Name { get; set; }
        string NodeID { get; set; }
        bool Connected { get; set; }
        Dictionary<string, string> ConfigurationSettings { get; set; }

        bool LoadArguments(NameValueCollection appsettings);
        bool Initialize();
        bool Connect();
        void Disconnect();

        List<IDeviceChild> Browse();
        List<IDeviceChild> Browse(IDeviceChild nodetobrowse);
        /// <summary>An unknown id gives an empty reference, not null.</summary>
        ChildReference GetChildByID(string Identifier, ChildType nodetype);
        void RemoveChildByID(string itemid);

        bool CheckUpdateRate(ref int rate);
        DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate);
        bool RemoveSubscription(DeviceSubscription Subscription);

        List<ItemContainer> ReadItems(List<IDeviceItem> items);
        List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers);
        List<IDeviceItem> GetItemProperties(List<IDeviceItem> items);
        void AllSessionsClosed();
    }
}
