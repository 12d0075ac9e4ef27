using PlugIn;
using System.Collections.Generic;
using System.Linq;

namespace MQTT_Broker_Plugin
{
    /// <summary>
    /// A level of the topic tree that is no item itself: "plant" and "plant/line1" above the item of the topic
    /// "plant/line1/speed". Its ItemID is the topic up to and including its level.
    /// </summary>
    public class BrokerBranch : IDeviceChild
    {
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get { return ChildType.Branch; } set { } }
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public BrokerBranch(string id, string name)
        {
            ItemID = id;
            Name = name;
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
    }
}
