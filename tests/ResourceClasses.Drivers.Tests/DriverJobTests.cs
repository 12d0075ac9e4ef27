using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Resources;
using Xunit;

namespace ResourceClasses.Drivers.Tests
{
    /// <summary>
    /// The client drivers run the way 023 runs them: an OPCServer made for an opcda:// URL (MainForm.Methods.AddServer.cs) and a
    /// ModbusMasterServer whose items are made by the Add Modbus dialog (AddModbusMasterServer.cs).
    /// </summary>
    public class DriverJobTests
    {
        private static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>An OPCServer for a DA server of this machine, made as MainForm.Methods.AddServer.cs makes it.</summary>
        private static OPCServer DaServer(EComputer computer, string progID, string clsid)
        {
            var url = new Opc.URL("opcda://localhost/" + progID + "/{" + clsid + "}");
            var da = new Opc.Da.Server(new OpcCom.Factory(), url)
            {
                sProgId = progID,
                gClsid = new Guid(clsid),
                Description = "Drivers test DA server"
            };
            return new OPCServer(computer, da);
        }

        [Fact]
        public void OpcDaServer_ConnectsByUrl_BrowsesReadsAndSubscribes()
        {
            var computer = new EComputer(null, "localhost");
            var server = DaServer(computer, TestDaServer.ProgID, TestDaServer.Clsid);

            server.Connect();
            Assert.True(server.Connected);
            // The server's diagnostics branch follows its state.
            var stateItem = server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState);
            Assert.Equal(server.State.ToString(), stateItem.Properties.Value);

            EBranch plant = server.Browse().OfType<EBranch>().Single(b => b.UserFriendlyName == "Plant");
            List<EItem> items = plant.Browse().OfType<EItem>().OrderBy(i => i.UserFriendlyName).ToList();
            Assert.Equal(new[] { "Count", "Temperature" }, items.Select(i => i.UserFriendlyName).ToArray());
            EItem temperature = items[1];

            List<ItemContainer> read = server.ReadItems(items);
            Assert.Equal(21.5, Convert.ToDouble(read.Single(c => c.Item == temperature).Value));

            int rate = 100;
            Assert.True(server.SubscribeToItems(items, ref rate));
            TestDaServer.Values["Plant.Temperature"] = 30.25;
            Assert.True(WaitFor(() => Equals(temperature.Properties.Value, 30.25)), "the subscription did not deliver the new value");

            server.Disconnect();
            Assert.False(server.Connected);
            TestDaServer.Values["Plant.Temperature"] = 21.5;
        }

        [Fact]
        public void OpcDaBranch_AccessDenied_IsDescribedForItsServersComputer()
        {
            var server = DaServer(new EComputer(null, "localhost"), TestDaServer.ProgID, TestDaServer.Clsid);
            server.Connect();
            EBranch plant = server.Browse().OfType<EBranch>().Single(b => b.UserFriendlyName == "Plant");
            server.Disconnect();

            string text = plant.CheckException(new Opc.ResultIDException(Opc.ResultID.E_ACCESS_DENIED));

            Assert.Contains("was able to reach the computer called " + server.Computer.UserFriendlyName + ",", text);
        }

        // A Rest API subscribe request reuses the subscription that holds the same items.
        [Fact]
        public void SubscriptionCollection_FindsTheSubscriptionOfTheSameItems()
        {
            var server = DaServer(new EComputer(null, "localhost"), TestDaServer.ProgID, TestDaServer.Clsid);
            var items = new Dictionary<string, EItem> { { "State", server.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.ServerState) } };
            var collection = new JSubscriptionCollection { { "s1", new JSubscription("s1", items) } };

            Assert.True(collection.ContainsItems(items.Values.ToList()));
            Assert.Equal("s1", collection.GetSubscription(items.Values.ToList()).ID);
        }

        [Fact]
        public void OpcXmlServer_ConnectsByHttpUrl_BrowsesAndReads()
        {
            var computer = new EComputer(null, "localhost");
            var server = new OpcXmlServer(computer, "http://localhost/" + TestDaServer.ProgID);

            server.Connect();
            Assert.True(server.Connected);

            EBranch plant = server.Browse().OfType<EBranch>().Single(b => b.UserFriendlyName == "Plant");
            EItem count = plant.Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "Count");
            server.ReadItems(new List<EItem> { count });

            // The XML-DA read updates the item itself (its containers are made before the read).
            Assert.Equal(7, Convert.ToInt32(count.Properties.Value));
        }

        [Fact]
        public void OpcXmlServer_SubscriptionRead_ReadsTheSubscribedItem()
        {
            var computer = new EComputer(null, "localhost");
            var server = new OpcXmlServer(computer, "http://localhost/" + TestDaServer.ProgID);
            server.Connect();
            EBranch plant = server.Browse().OfType<EBranch>().Single(b => b.UserFriendlyName == "Plant");
            EItem count = plant.Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "Count");
            // A slow rate, so that only the read below can bring the new value.
            int rate = 60000;
            Assert.True(server.SubscribeToItems(new List<EItem> { count }, ref rate));
            server.Options.SubscriptionRead = true;
            try
            {
                TestDaServer.Values["Plant.Count"] = 8;
                server.ReadItems(new List<EItem> { count });
                Assert.Equal(8, Convert.ToInt32(count.Properties.Value));
            }
            finally
            {
                TestDaServer.Values["Plant.Count"] = 7;
            }
        }

        [Fact]
        public void RedundantServer_ReadsFromTheCurrentServer_AndFromThePartnerAfterSwitchOver()
        {
            var computer = new EComputer(null, "localhost");
            var primary = DaServer(computer, TestDaServer.ProgID, TestDaServer.Clsid);
            var secondary = DaServer(computer, TestDaServerB.ProgID, TestDaServerB.Clsid);
            var server = new RedundantServer(computer, new List<EServer> { primary, secondary });

            server.Connect();
            Assert.True(primary.Connected && secondary.Connected);
            Assert.Same(primary, server.CurrentServer);

            EBranch plant = server.Browse().OfType<EBranch>().Single(b => b.UserFriendlyName == "Plant");
            EItem count = plant.Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "Count");
            Assert.Equal(7, Convert.ToInt32(server.ReadItems(new List<EItem> { count }).Single().Value));

            Assert.True(server.InitiateSwitchOver());
            Assert.True(WaitFor(() => server.CurrentServer == secondary));
            Assert.Equal(70, Convert.ToInt32(server.ReadItems(new List<EItem> { count }).Single().Value));
        }

        /// <summary>An HDAServer for the test HDA server of this machine.</summary>
        private static HDAServer HdaServer()
        {
            var url = new Opc.URL("opchda://localhost/" + TestHdaServer.ProgID + "/{" + TestHdaServer.Clsid + "}");
            var hda = new Opc.Server(new OpcCom.Factory(), url)
            {
                sProgId = TestHdaServer.ProgID,
                gClsid = new Guid(TestHdaServer.Clsid),
                Description = "Drivers test HDA server"
            };
            return new HDAServer(new EComputer(null, "localhost"), hda);
        }

        [Fact]
        public void HdaServer_ReportsTheStatusOfTheServer()
        {
            HDAServer server = HdaServer();
            server.Connect();

            Opc.Da.ServerStatus status = server.CheckServerStatus();

            Assert.Equal(Opc.Da.serverState.running, status.ServerState);
            Assert.Equal("Drivers tests", status.VendorInfo);
        }

        [Fact]
        public void HdaServer_ReadsRawHistoryAcrossMoreDataPages()
        {
            HDAServer server = HdaServer();

            server.Connect();
            Assert.True(server.Connected);
            EItem level = server.Browse().OfType<EItem>().Single(i => i.UserFriendlyName == "Tank.Level");

            var details = new HistoryReadDetails
            {
                StartTime = TestHdaServer.First,
                EndTime = TestHdaServer.First.AddMinutes(10),
                Maxvaluestoreturn = 100
            };
            List<HistoricalValues> history = server.HistoryReadRaw(new List<EItem> { level }, details);

            // The server hands out two values a read; the driver goes on after the last timestamp until all five came.
            HistoricalValues values = history.Single();
            Assert.Same(level, values.Item);
            Assert.Equal(new[] { 10.0, 11.0, 12.0, 13.0, 14.0 }, values.Updates.Select(u => Convert.ToDouble(u.Value)).ToArray());
            Assert.Equal(TestHdaServer.First.AddMinutes(4), values.Updates.Last().SourceTimeStamp);
        }

        [Fact]
        public void AeServer_DeliversEventsToTheAllAlarmsAndEventsItem()
        {
            var computer = new EComputer(null, "localhost");
            var url = new Opc.URL("opcae://localhost/" + TestAeServer.ProgID + "/{" + TestAeServer.Clsid + "}");
            var ae = new Opc.Ae.Server(new OpcCom.Factory(), url) { sProgId = TestAeServer.ProgID, gClsid = new Guid(TestAeServer.Clsid) };
            var server = new AEServer(computer, ae);

            server.Connect();
            Assert.True(server.Connected);
            List<Resource> root = server.Browse();
            Assert.Contains(root, r => r is AEArea && r.UserFriendlyName == "Plant");
            EItem all = root.OfType<EItem>().Single(i => i.UserFriendlyName == "All Alarms and Events");

            Assert.True(server.SubscribeToAllAlarmsAndEvents());
            TestAeServer.Raise("Plant.Boiler", "Boiler pressure high", 700);

            Assert.True(WaitFor(() => all.Properties.Value is Opc.Ae.EventNotification[]), "no event reached the item");
            var events = (Opc.Ae.EventNotification[])all.Properties.Value;
            Assert.Equal("Boiler pressure high", events.Single().Message);
            Assert.Equal("Plant.Boiler", events.Single().SourceID);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ModbusMaster_ReadsHoldingRegistersOfATcpSlave()
        {
            int port = FreePort();
            var slave = new EasyModbus.ModbusServer { Port = port };
            // The slave keeps address n at index n + 1, as EasyModbus does.
            slave.holdingRegisters[11] = 1234;   // low word of the 32-bit value
            slave.holdingRegisters[12] = 1;      // high word
            slave.Listen();
            try
            {
                var computer = new EComputer(null, "localhost");
                var server = new ModbusMasterServer(computer, "Modbus test");
                // The key the Add Modbus dialog gives an item of a register pair: "host:port table start-end".
                string key = "127.0.0.1:" + port + " Holding Registers 10-11";
                var item = new ModbusMasterItem(server, new List<int> { 10, 11 }, "Holding Registers", key);

                Assert.Equal("127.0.0.1:" + port, item.SlaveKey);
                server.ReadItems(new List<EItem> { item });

                Assert.Equal(65536 + 1234, item.Properties.Value);
                Assert.True(server.Connected);
            }
            finally
            {
                slave.StopListening();
            }
        }

        [Fact]
        public void ModbusMaster_ItemOfAnUnreachableSlave_ReadsBadQuality()
        {
            int port = FreePort();   // nothing listens there
            var computer = new EComputer(null, "localhost");
            var server = new ModbusMasterServer(computer, "Modbus test");
            var item = new ModbusMasterItem(server, 10, "Holding Registers", "127.0.0.1:" + port + " Holding Registers 10");

            server.ReadItems(new List<EItem> { item });

            Assert.False(server.Connected);
            Assert.Equal(EServer.ServerState.Fail, server.State);
            Assert.NotEqual(ItemProperties.QualityDescription.Good, item.Properties.GetQualityDescription());
        }
    }
}
