using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace PlugIn.Tests
{
    /// <summary>
    /// 054's Simulation Device, loaded by PluginLoader from a folder holding its DLL, serving a
    /// SimulationCache.xml written here.
    /// </summary>
    public class SimulationDeviceTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulationPlugin");

        private const string Cache =
@"<SimulationDevice Name=""Test Simulation"">
  <Branch Name=""Plant"" ItemID=""Plant"">
    <Item Name=""Temperature"" ItemID=""Plant.Temperature"" DataType=""System.Double"" Writeable=""True"" Value=""21.5"" Description=""Room temperature"" />
    <Branch Name=""Line1"" ItemID=""Plant.Line1"">
      <Item Name=""Running"" ItemID=""Plant.Line1.Running"" DataType=""System.Boolean"" Writeable=""False"" Value=""True"" />
    </Branch>
    <Item Name=""Count"" ItemID=""Plant.Count"" DataType=""System.Int32"" Writeable=""True"" Value=""7"" UpdateRate=""500"" />
  </Branch>
  <Item Name=""Label"" ItemID=""Label"" DataType=""System.String"" Writeable=""True"" Value=""hello"" />
</SimulationDevice>";

        private static IDevice LoadDevice(string cachename)
        {
            File.WriteAllText(Path.Combine(PluginFolder, cachename), Cache);
            ICollection<IDevice> plugins = PluginLoader.LoadPlugins(PluginFolder);
            IDevice device = plugins.Single();
            // A relative cache path resolves against the plug-in's own folder.
            device.ConfigurationSettings["SimulationCache"] = cachename;
            Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.True(device.Initialize());
            Assert.True(device.Connect());
            return device;
        }

        [Fact]
        public void LoadedDeviceBrowsesSubscribesReadsAndWrites()
        {
            IDevice device = LoadDevice("SimulationCache.xml");
            Assert.Equal("Test Simulation", device.Name);

            // Browse the tree.
            List<IDeviceChild> root = device.Browse();
            Assert.Equal(new[] { "Label", "Plant" }, root.Select(c => c.ItemID).OrderBy(s => s));
            IDeviceChild plant = root.Single(c => c.ItemID == "Plant");
            Assert.Equal(ChildType.Branch, plant.Type);
            List<IDeviceChild> plantchildren = device.Browse(plant);
            Assert.Equal(new[] { "Plant.Count", "Plant.Line1", "Plant.Temperature" }, plantchildren.Select(c => c.ItemID).OrderBy(s => s));
            ChildReference running = device.GetChildByID("Plant.Line1.Running", ChildType.Item);
            Assert.Equal("Running", running.TheChild.Name);
            Assert.Equal(new[] { "Plant", "Plant.Line1" }, running.BrowsePath.Select(c => c.ItemID));

            var items = new[] { "Plant.Temperature", "Plant.Count", "Plant.Line1.Running", "Label" }
                .Select(id => (IDeviceItem)device.GetChildByID(id, ChildType.Item).TheChild).ToList();

            // Subscribe at a rate and receive the cache's values.
            var reports = new List<Dictionary<string, object>>();
            var reported = new AutoResetEvent(false);
            int rate = 100;
            DeviceSubscription subscription = device.AddSubscription("test", true, ref rate);
            Assert.Equal(100, subscription.UpdateRate);
            Assert.Same(subscription, device.AddSubscription("other", true, ref rate));
            subscription.DataChanged += (sender, changed) =>
            {
                lock (reports) reports.Add(changed.ToDictionary(i => i.ItemID, i => i.Properties.Value));
                reported.Set();
            };
            Assert.True(subscription.AddItems(items));
            subscription.EnableItems(items, true);

            Assert.True(reported.WaitOne(5000));
            Dictionary<string, object> first;
            lock (reports) first = reports[0];
            Assert.Equal(21.5, first["Plant.Temperature"]);
            Assert.Equal(7, first["Plant.Count"]);
            Assert.Equal(true, first["Plant.Line1.Running"]);
            Assert.Equal("hello", first["Label"]);

            // Read.
            List<ItemContainer> read = device.ReadItems(items.Take(2).ToList());
            Assert.Equal(new object[] { 21.5, 7 }, read.Select(c => c.Value));
            Assert.All(read, c => Assert.Equal(0u, c.StatusCode));

            // Write, and the subscription reports the new value.
            IDeviceItem temperature = items[0];
            List<ItemContainer> written = device.WriteItems(new List<ItemContainer> { new ItemContainer(temperature, 42.25, 0u, DateTime.UtcNow) });
            Assert.Equal(0u, written.Single().StatusCode);
            Assert.Equal(42.25, device.ReadItems(new List<IDeviceItem> { temperature }).Single().Value);
            var deadline = DateTime.UtcNow.AddSeconds(5);
            bool seen = false;
            while (!seen && DateTime.UtcNow < deadline)
            {
                reported.WaitOne(200);
                lock (reports) seen = reports.Any(r => r.Count == 1 && r.TryGetValue("Plant.Temperature", out var v) && Equals(v, 42.25));
            }
            Assert.True(seen);

            Assert.True(device.RemoveSubscription(subscription));
            device.Disconnect();
        }

        [Fact]
        public void ElementsThatAreNeitherBranchNorItemArePassedOver()
        {
            File.WriteAllText(Path.Combine(PluginFolder, "NoteCache.xml"), Cache.Replace("<Branch Name=\"Line1\"", "<Note />\n    <Branch Name=\"Line1\"").Replace("<Item Name=\"Label\"", "<Note />\n  <Item Name=\"Label\""));
            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            device.ConfigurationSettings["SimulationCache"] = "NoteCache.xml";
            Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.True(System.Threading.Tasks.Task.Run(() => device.Initialize()).Wait(10000));
            Assert.NotNull(device.GetChildByID("Plant.Line1.Running", ChildType.Item).TheChild);
            Assert.NotNull(device.GetChildByID("Label", ChildType.Item).TheChild);
        }

        [Fact]
        public void WritesOfTheWrongTypeOrToReadOnlyItemsAreRefused()
        {
            IDevice device = LoadDevice("RefusalCache.xml");
            var count = (IDeviceItem)device.GetChildByID("Plant.Count", ChildType.Item).TheChild;
            var running = (IDeviceItem)device.GetChildByID("Plant.Line1.Running", ChildType.Item).TheChild;

            List<ItemContainer> results = device.WriteItems(new List<ItemContainer>
            {
                new ItemContainer(count, 8L, 0u, DateTime.UtcNow),
                new ItemContainer(running, false, 0u, DateTime.UtcNow),
            });

            Assert.Equal(0x80740000u, results[0].StatusCode);
            Assert.Equal(0x80730000u, results[1].StatusCode);
            Assert.Equal(7, count.Properties.Value);
            Assert.Equal(true, running.Properties.Value);
            // An unknown id gives an empty reference.
            Assert.Null(device.GetChildByID("Plant.Nothing", ChildType.Item).TheChild);
        }

        [Fact]
        public void LoaderTakesADllPathAndPassesOverFilesThatAreNoAssembly()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PlugInLoader" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "native.dll"), "not an assembly");
                Assert.Empty(PluginLoader.LoadPlugins(folder));

                IDevice device = PluginLoader.LoadPlugins(Path.Combine(PluginFolder, "Simulation Server.dll")).Single();
                Assert.Equal(new Guid("FF424ECF-0A6C-4D77-9492-B0468400497A"), device.UniqueID);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
