using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace SelvaRoDeviceDriver.Tests
{
    /// <summary>
    /// The SelvaRo plug-in (034), loaded by PluginLoader from a folder holding its DLLs and set up
    /// the way the UA plug-in server's DeviceWrapper does, against a Flex II service on loopback.
    /// </summary>
    public class FlexClientTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelvaRoPlugin");

        private const string Commands =
            "<OPCSystemCommands><StartSample><Command V=\"StartSample\"/><SampleID V=\"\"/><Volume DataType=\"Integer\" V=\"5\"/></StartSample></OPCSystemCommands>";
        private const string Objects =
            "<OPCSystemObjects><Process>" +
            "<Temperature DisplayName=\"Temperature\" DisplayValue=\"V\" DataType=\"Double\"/>" +
            "<Status DisplayName=\"Status\" DisplayValue=\"V\"/>" +
            "<Samples DisplayName=\"Samples\" DisplayValue=\"V\" DataType=\"Array\"/>" +
            "</Process></OPCSystemObjects>";

        private static IDevice Start(AutomationService service, bool allowwrites)
        {
            service.Objects["OPCSystemCommands"] = Commands;
            service.Objects["OPCSystemObjects"] = Objects;
            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            var settings = new System.Collections.Specialized.NameValueCollection
            {
                { "Separator", "->" }, { "HostName", "127.0.0.2" }, { "DisplayName", "Flex Line" },
                { "ArrayAsString", "true" }, { "Delimiter", ";" }, { "AllowWrites", allowwrites.ToString() },
                { "CoreHeartBeatTimeOut", "5000" }, { "LogLevel", "Debug" },
                { "LogFilePath", Path.Combine(Path.GetTempPath(), "selvaro-" + Guid.NewGuid().ToString("N")) },
            };
            foreach (string key in settings)
                device.ConfigurationSettings.Add(key, settings[key]);
            Assert.True(device.LoadArguments(settings));
            Assert.True(device.Initialize());
            Assert.True(device.Connected);
            return device;
        }

        [Fact]
        public void BrowsesSubscribesAndReadsTheFlexObjects()
        {
            using (var service = new AutomationService())
            {
                IDevice device = Start(service, true);
                Assert.Equal("Flex Line", device.Name);
                Assert.Equal(new Guid("4CFC70E9-9E82-4E1E-AA2F-87EBCC199415"), device.UniqueID);

                // Browse: the two sections read from the service, parsed into folders and items.
                List<IDeviceChild> roots = device.Browse();
                Assert.Equal(new[] { "OPCSystemCommands", "OPCSystemObjects" }, roots.Select(r => r.ItemID));
                Assert.Equal(new[] { "OPCSystemObjects->Process" }, device.Browse(roots[1]).Select(c => c.ItemID));
                ChildReference found = device.GetChildByID("OPCSystemObjects->Process->Temperature", ChildType.ITEM);
                var temperature = (IDeviceItem)found.TheChild;
                Assert.Equal(typeof(double), temperature.Properties.DataType);
                Assert.False(temperature.Properties.Writeable);
                Assert.Equal(new[] { "OPCSystemObjects", "OPCSystemObjects->Process" }, found.BrowsePath.Select(c => c.ItemID));
                var status = (IDeviceItem)device.GetChildByID("OPCSystemObjects->Process->Status", ChildType.ITEM).TheChild;
                var samples = (IDeviceItem)device.GetChildByID("OPCSystemObjects->Process->Samples", ChildType.ITEM).TheChild;
                Assert.Equal(typeof(string), samples.Properties.DataType);
                Assert.Null(device.GetChildByID("OPCSystemObjects->Process->Nothing", ChildType.ITEM).TheChild);

                // Subscribe: the device subscribed to every object group at the service.
                Assert.Equal("Process", (string)service.Next(p => (string)p.Attribute("V") == "Subscribe"
                    && (string)p.Element("Data").Attribute("V") == "Process").Element("Context").Attribute("V"));
                int rate = 250;
                DeviceSubscription subscription = device.AddSubscription("host", true, ref rate);
                Assert.Equal(1000, rate);
                var changes = new BlockingCollection<List<IDeviceItem>>();
                subscription.DataChanged += (sender, items) => changes.Add(items);
                Assert.True(subscription.AddItems(new List<IDeviceItem> { temperature, status, samples }));
                service.Push("<Event Context=\"Process\"><Process><Temperature V=\"22.5\"/><Status V=\"Running\"/>" +
                    "<Samples><S V=\"a\"/><S V=\"b\"/></Samples></Process></Event>");
                Assert.True(changes.TryTake(out List<IDeviceItem> changed, 5000));
                Assert.Contains(temperature, changed);
                Assert.Equal(22.5, temperature.Properties.Value);
                Assert.Equal("Running", status.Properties.Value);
                Assert.Equal("a;b", samples.Properties.Value);

                // An event without the status element leaves it empty, not stale.
                service.Push("<Event Context=\"Process\"><Process><Temperature V=\"22.75\"/></Process></Event>");
                Assert.True(changes.TryTake(out changed, 5000));
                Assert.Equal(22.75, temperature.Properties.Value);
                Assert.Null(status.Properties.Value);

                // Read: a SyncRead of the item's group, answered by the service.
                service.Objects["Process"] = "<Process><Temperature V=\"23.25\"/><Status V=\"Idle\"/></Process>";
                List<ItemContainer> read = device.ReadItems(new List<IDeviceItem> { temperature });
                Assert.Equal(0u, read.Single().StatusCode);
                Assert.Same(temperature, read.Single().Item);
                Assert.Equal(23.25, temperature.Properties.Value);
                Assert.Equal("Idle", status.Properties.Value);

                device.Disconnect();
                Assert.Equal("EndSession", service.Next(p => p.Name.LocalName == "EndSession").Name.LocalName);
            }
        }

        [Fact]
        public void WritingTheCommandExecutesItWithItsArguments()
        {
            using (var service = new AutomationService())
            {
                IDevice device = Start(service, true);
                var sampleid = (IDeviceItem)device.GetChildByID("OPCSystemCommands->StartSample->SampleID", ChildType.ITEM).TheChild;
                var command = (IDeviceItem)device.GetChildByID("OPCSystemCommands->StartSample->StartSample", ChildType.ITEM).TheChild;
                Assert.Equal(typeof(bool), command.Properties.DataType);
                int rate = 1000;
                var changes = new BlockingCollection<List<IDeviceItem>>();
                device.AddSubscription("host", true, ref rate).DataChanged += (sender, items) => changes.Add(items);

                // An argument is only kept; the command sends all arguments in one Execute.
                List<ItemContainer> written = device.WriteItems(new List<ItemContainer> { new ItemContainer(sampleid, "S-7", 0, DateTime.UtcNow) });
                Assert.Equal(0u, written.Single().StatusCode);
                Assert.Equal("S-7", sampleid.Properties.Value);
                device.WriteItems(new List<ItemContainer> { new ItemContainer(command, true, 0, DateTime.UtcNow) });

                XElement execute = service.Next(p => (string)p.Attribute("V") == "Execute");
                Assert.Equal("StartSample", (string)execute.Element("Context").Attribute("V"));
                XElement data = execute.Element("Data");
                Assert.Equal("StartSample", (string)data.Element("Command").Attribute("V"));
                Assert.Equal("S-7", (string)data.Element("SampleID").Attribute("V"));
                Assert.Equal("5", (string)data.Element("Volume").Attribute("V"));

                // The trigger drops back to false and is reported.
                Assert.True(changes.TryTake(out List<IDeviceItem> changed, 5000));
                Assert.Same(command, changed.Single());
                Assert.Equal(false, command.Properties.Value);
                device.Disconnect();
            }

            // With AllowWrites off nothing is written or sent.
            using (var service = new AutomationService())
            {
                IDevice device = Start(service, false);
                var sampleid = (IDeviceItem)device.GetChildByID("OPCSystemCommands->StartSample->SampleID", ChildType.ITEM).TheChild;
                Assert.False(sampleid.Properties.Writeable);
                Assert.Empty(device.WriteItems(new List<ItemContainer> { new ItemContainer(sampleid, "S-8", 0, DateTime.UtcNow) }));
                Assert.Equal("", sampleid.Properties.Value);
                device.Disconnect();
            }
        }
    }
}
