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

namespace ModbusMasterPlugin.Tests
{
    /// <summary>
    /// 032's Modbus master in the UA plug-in host (045), configured by UAServerCreator as the client configures it,
    /// polling a Modbus TCP slave on this machine; a UA client reads, subscribes and writes through the host.
    /// </summary>
    public class ModbusMasterDeviceTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:62590/ModbusMaster";
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusMasterPlugin");
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "modbusmaster-" + Guid.NewGuid().ToString("N"));
        private ExpertUAPluginServer m_host;
        private UAServer m_client;

        // The holding register row uses the letter code of its table.
        private const string Items =
"Name,ItemID,Address,Length,Backend Interface,Data Type,Scan Rate,Source Computer\r\n" +
"Setpoint,Plant->Setpoint,10,1,H,Short,500,127.0.0.1\r\n" +
"Pump,Plant->Pump,3,1,Coils,Bool,500,127.0.0.1\r\n" +
"Level,Plant->Level,20,1,Input Registers,Short,500,127.0.0.1\r\n" +
"Other,Plant->Other,20,1,Input Registers,Short,500,127.0.0.2\r\n";

        public void Dispose()
        {
            try { m_client?.Disconnect(); } catch (Exception) { }
            m_host?.Stop();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        [Fact]
        public void HostedMasterReadsPollsAndWritesTheSlave()
        {
            // EasyModbus keeps address n at index n + 1.
            var slave = new ModbusServer { Port = 502 };
            slave.holdingRegisters[11] = 1234;
            slave.inputRegisters[21] = 77;
            slave.coils[4] = true;
            slave.Listen();
            try
            {
                // The items file sits in the service folder beside the folder that holds the plug-in's DLLs.
                string servicefolder = Path.Combine(Path.GetDirectoryName(PluginFolder), "OPC Expert Modbus Master Server");
                Directory.CreateDirectory(servicefolder);
                File.WriteAllText(Path.Combine(servicefolder, "OPC Expert Modbus Master items.csv"), Items);
                var creator = new UAServerCreator("Modbus Master", Url, m_directory, UAServerCreator.ServerType.Custom, false, Path.Combine(PluginFolder, "OPC Expert Modbus Master Plugin Server.dll"));
                creator.Arguments["LoggingLevel"] = "Error";
                Assert.True(creator.Install());
                System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = creator.ExeConfigurationPath }, ConfigurationUserLevel.None);
                var application = new UAPluginApplicationInstance { ApplicationType = Opc.Ua.ApplicationType.Server, ConfigSectionName = "OPCExpert.UA.PluginServer" };
                application.LoadApplicationConfiguration(configuration.AppSettings.Settings["ConfigurationPath"].Value, false).Wait();
                application.CheckApplicationInstanceCertificate(false, (ushort)Opc.Ua.CertificateFactory.defaultKeySize).Wait();
                m_host = new ExpertUAPluginServer(configuration);
                application.Start(m_host).Wait();

                // The CSV builds a branch "Plant" holding the four items, one of them from a second slave address.
                m_client = new UAServer(new EComputer(null, "localhost"), Url);
                m_client.Connect();
                Resource plant = m_client.Browse(m_client).Single(r => r.UserFriendlyName == "OPC Expert Modbus Master Server").Browse().Single(r => r.UserFriendlyName == "Plant");
                Dictionary<string, EItem> items = plant.Browse().OfType<EItem>().ToDictionary(i => i.UserFriendlyName);
                Assert.Equal(new[] { "Level", "Other", "Pump", "Setpoint" }, items.Keys.OrderBy(n => n));

                // A read fetches the registers from the slave, asking it once for each.
                DateTime before = DateTime.Now;
                m_client.ReadItems(new List<EItem> { items["Setpoint"], items["Level"] });
                Assert.Equal(1, slave.ModbusLogData.Count(l => l != null && l.request && l.functionCode == 3 && l.timeStamp >= before));
                Assert.Equal("1234", Convert.ToString(items["Setpoint"].Properties.Value));
                Assert.Equal("77", Convert.ToString(items["Level"].Properties.Value));

                // A subscription polls the slave and reports a changed register.
                int rate = 200;
                Assert.True(m_client.SubscribeToItems(new List<EItem> { items["Level"] }, ref rate));
                slave.inputRegisters[21] = 88;
                for (int i = 0; i < 50 && Convert.ToString(items["Level"].Properties.Value) != "88"; i++) Thread.Sleep(200);
                Assert.Equal("88", Convert.ToString(items["Level"].Properties.Value));

                // A write goes to the slave's holding register; an input register refuses it.
                List<ItemContainer> results = m_client.WriteItems(new List<ItemContainer>
                {
                    new ItemContainer(items["Setpoint"], (short)4321, 0u, DateTime.UtcNow),
                    new ItemContainer(items["Level"], (short)5, 0u, DateTime.UtcNow),
                });
                Assert.Equal(4321, slave.holdingRegisters[11]);
                Assert.True(Opc.Ua.StatusCode.IsGood(results[0].StatusCode));
                Assert.True(Opc.Ua.StatusCode.IsBad(results[1].StatusCode));
                Assert.Equal(88, slave.inputRegisters[21]);
            }
            finally
            {
                slave.StopListening();
            }
        }
    }
}
