using System.Collections.Generic;
using System.Linq;
using PlugIn;

namespace OPC_Expert_Modbus_Plugin_Server
{
    /// <summary>
    /// A folder of the slave's address space (a CSV branch path or the diagnostics branch); holds branches and items.
    /// </summary>
    public class ModbusBranch : IDeviceChild
    {
        public ChildType Type { get => ChildType.Branch; set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public ModbusDevice Server { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ModbusBranch(ModbusDevice server, string path, string name)
        {
            Server = server;
            ItemID = path;
            Name = name;
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
    }
}
