using PlugIn;
using System.Collections.Generic;
using System.Linq;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    /// <summary>
    /// A folder of the licence relay's nodes: Licensing, its Clients and its Server.
    /// </summary>
    public class LicenseBranch : IDeviceChild
    {
        public RestDevice Device { get; private set; }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get => ChildType.Branch; set { } }
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public LicenseBranch(RestDevice device, string id, string name)
        {
            Device = device;
            ItemID = id;
            Name = name;
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        /// <summary>
        /// Puts one item per licence client, valued with its last update time, in the device's Clients branch; items
        /// of clients no longer listed are removed.
        /// </summary>
        public void UpdateClients(LicenseModelClientCollection clients)
        {
            LicenseBranch branch = Device.LicensingClientsBranch;
            if (branch == null || clients == null)
                return;

            var current = new HashSet<string>();
            foreach (LicenseClient client in clients.Clients)
            {
                string id = string.Format("{0}.{1}", branch.ItemID, client.Endpoint);
                current.Add(id);
                if (!branch.Children.TryGetValue(id, out IDeviceChild child))
                    branch.Children[id] = child = new LicenseItem(client, id, client.Endpoint);
                (child as LicenseItem)?.SetValue(client);
            }
            foreach (string id in branch.Children.Keys.Where(k => !current.Contains(k)).ToList())
                branch.Children.Remove(id);
        }
    }
}
