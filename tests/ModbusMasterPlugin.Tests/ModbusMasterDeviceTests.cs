using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EasyModbus;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace ModbusMasterPlugin.Tests
{
    /// <summary>
    /// 032's Modbus master device, loaded by PluginLoader from a folder, polling a Modbus TCP slave on this machine.
    /// </summary>
    public class ModbusMasterDeviceTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusMasterPlugin");

        private const string Items =
"Name,ItemID,Address,Length,Backend Interface,Data Type,Scan Rate,Source Computer\r\n" +
"Setpoint,Plant->Setpoint,10,1,Holding Registers,Short,500,127.0.0.1\r\n" +
"Pump,Plant->Pump,3,1,Coils,Bool,500,127.0.0.1\r\n" +
"Level,Plant->Level,20,1,Input Registers,Short,500,127.0.0.1\r\n";

        [Fact]
        public void LoadedMasterBrowsesPollsAndWritesTheSlave()
        {
            var slave = new ModbusServer { Port = 502 };
            slave.holdingRegisters[10] = 1234;
            slave.inputRegisters[20] = 77;
            slave.coils[3] = true;
            slave.Listen();
            try
            {
                // The service folder sits beside the folder that holds the plug-in's DLLs.
                string servicefolder = Path.Combine(Path.GetDirectoryName(PluginFolder), "OPC Expert Modbus Master Server");
                Directory.CreateDirectory(servicefolder);
                File.WriteAllText(Path.Combine(servicefolder, "OPC Expert Modbus Master items.csv"), Items);

                IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
                Assert.Equal("OPC Expert Modbus Master Server", device.Name);
                Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
                Assert.True(device.Initialize());
                Assert.True(device.Connect());

                // The CSV builds a branch "Plant" holding the three items.
                IDeviceChild plant = device.Browse().Single(c => c.Name == "Plant");
                Assert.Equal(new[] { "Level", "Pump", "Setpoint" }, device.Browse(plant).Select(c => c.Name).OrderBy(n => n));
                var setpoint = (IDeviceItem)device.GetChildByID("Plant->Setpoint", ChildType.Item).TheChild;
                var level = (IDeviceItem)device.GetChildByID("Plant->Level", ChildType.Item).TheChild;

                // A device read fetches the registers from the slave.
                device.ReadItems(new List<IDeviceItem> { setpoint, level });
                Assert.Equal("1234", setpoint.Properties.Value.ToString());
                Assert.Equal("77", level.Properties.Value.ToString());

                // A subscription polls the slave and reports a changed register.
                int rate = 200;
                DeviceSubscription subscription = device.AddSubscription("s", true, ref rate);
                var changes = new List<IDeviceItem>();
                var received = new ManualResetEventSlim();
                subscription.DataChanged += (s, items) =>
                {
                    lock (changes) changes.AddRange(items);
                    if (items.Any(i => i.ItemID == "Plant->Level" && i.Properties.Value.ToString() == "88")) received.Set();
                };
                subscription.AddItems(new List<IDeviceItem> { level });
                level.Properties.PendingPropertyUpdate = false;
                slave.inputRegisters[20] = 88;
                Assert.True(received.Wait(5000));

                // A write goes to the slave's holding register; an input register refuses it.
                List<ItemContainer> results = device.WriteItems(new List<ItemContainer>
                {
                    new ItemContainer(setpoint, (object)4321, 0, DateTime.UtcNow),
                    new ItemContainer(level, (object)5, 0, DateTime.UtcNow)
                });
                Assert.Equal(4321, slave.holdingRegisters[10]);
                Assert.Equal(0u, results[0].StatusCode);
                Assert.Equal(0x80730000u, results[1].StatusCode);
                Assert.Equal(88, slave.inputRegisters[20]);

                device.RemoveSubscription(subscription);
                device.Disconnect();
            }
            finally
            {
                slave.StopListening();
            }
        }
    }
}
