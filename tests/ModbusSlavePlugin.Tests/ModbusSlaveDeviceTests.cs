using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using EasyModbus;
using Expert_Server_Configuration;
using OPCExpert.UaPluginServer;
using Resources;
using Xunit;

namespace ModbusSlavePlugin.Tests
{
    /// <summary>
    /// 033's Modbus slave in the UA plug-in host (045), configured by UAServerCreator: it serves an item of the
    /// local Datapool (here a Simulation plug-in host at the Datapool's address) as a holding register on port 502,
    /// and a Modbus master on this machine reads it.
    /// </summary>
    public class ModbusSlaveDeviceTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "modbusslave-" + Guid.NewGuid().ToString("N"));
        private readonly List<ExpertUAPluginServer> m_hosts = new List<ExpertUAPluginServer>();
        private UAServer m_datapool;

        private const string Datapool =
@"<SimulationDevice Name=""Datapool"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Level"" ItemID=""Plant.Level"" DataType=""System.Double"" Writeable=""True"" Value=""77"" />
  </Branch>
</SimulationDevice>";

        // The item serves the Datapool's Plant.Level at holding register 10 (its table by letter code).
        private const string Items =
"Name,ItemID,Address,Length,Backend Interface,Data Type,Scan Rate,Source ItemID\r\n" +
"Level,Plant->Level,10,1,H,Short,500,ns=2;s=Plant.Level\r\n";

        public void Dispose()
        {
            try { m_datapool?.Disconnect(); } catch (Exception) { }
            m_hosts.ForEach(h => h.Stop());
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private void StartHost(string name, string url, string plugin, Dictionary<string, string> arguments)
        {
            var creator = new UAServerCreator(name, url, Path.Combine(m_directory, name), UAServerCreator.ServerType.Custom, false, plugin);
            creator.Arguments["LoggingLevel"] = "Error";
            foreach (KeyValuePair<string, string> argument in arguments) creator.Arguments[argument.Key] = argument.Value;
            Assert.True(creator.Install());
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
            var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
            application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
            application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
            var host = new ExpertUAPluginServer(configuration);
            m_hosts.Add(host);
            application.Start(host).Wait();
        }

        [Fact]
        public void HostedSlaveServesADatapoolItemAsAHoldingRegister()
        {
            Directory.CreateDirectory(m_directory);
            string cache = Path.Combine(m_directory, "Datapool.xml");
            File.WriteAllText(cache, Datapool);
            string datapoolurl = "opc.tcp://" + Environment.MachineName + ":57888/OpcExpert";
            StartHost("Datapool", datapoolurl, Path.Combine(Bin, "SimulationPlugin", "Simulation Server.dll"), new Dictionary<string, string> { ["SimulationCache"] = cache });
            // The host knows the nodes a client has browsed.
            m_datapool = Resources.InterProcess.UAServerHelper.CreateDatapool(Environment.MachineName);
            m_datapool.Connect();
            EItem level = m_datapool.Browse(m_datapool).Single(r => r.UserFriendlyName == "Datapool").Browse().Single().Browse().OfType<EItem>().Single();

            // The items file sits in the service folder beside the folder that holds the plug-in's DLLs.
            string servicefolder = Path.Combine(Bin, "OPC Expert Modbus Slave Server");
            Directory.CreateDirectory(servicefolder);
            File.WriteAllText(Path.Combine(servicefolder, "OPC Expert Modbus Slave items.csv"), Items);
            StartHost("Modbus Slave", "opc.tcp://localhost:62595/ModbusSlave", Path.Combine(Bin, "ModbusSlavePlugin", "OPC Expert Modbus Slave Plugin Server.dll"), new Dictionary<string, string>());

            var master = new ModbusClient("127.0.0.1", 502);
            master.Connect();
            try
            {
                int register = 0;
                for (int i = 0; i < 50 && (register = master.ReadHoldingRegisters(10, 1)[0]) != 77; i++) Thread.Sleep(200);
                Assert.Equal(77, register);

                // A new Datapool value is served at once.
                m_datapool.WriteItems(new List<ItemContainer> { new ItemContainer(level, 55.0, 0u, DateTime.UtcNow) });
                for (int i = 0; i < 50 && (register = master.ReadHoldingRegisters(10, 1)[0]) != 55; i++) Thread.Sleep(200);
                Assert.Equal(55, register);
            }
            finally
            {
                master.Disconnect();
            }
        }
    }
}
