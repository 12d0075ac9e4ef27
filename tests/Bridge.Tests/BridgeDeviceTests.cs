using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Expert_Server_Configuration;
using PlugIn;
using PlugIn.Interfaces;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using ItemProperties = Resources.ItemProperties;
using Xunit;
using Org.Eclipse.Tahu.Protobuf;

namespace Bridge.Tests
{
    /// <summary>
    /// The bridge plug-in (Bridge.dll) loaded from a folder as the UA plug-in server host loads it, running the
    /// bridges its UAServerCreator saved in the service directory: a CSV source item bridged to a CSV archive item.
    /// </summary>
    public class BridgeDeviceTests : IDisposable
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BridgePlugin");
        private const string ServiceName = "Test Bridge Server";
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), "bridge-" + Guid.NewGuid().ToString("N"));
        private readonly EComputer m_computer = new EComputer(null, "localhost");
        private IDevice m_device;

        public void Dispose()
        {
            m_device?.Disconnect();
            try { Directory.Delete(m_directory, true); } catch (Exception) { }
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        /// <summary>The server files of a bridge server with one bridge, a source item to an archive item, as the client saves them.</summary>
        private string SaveBridge()
        {
            Directory.CreateDirectory(m_directory);
            var source = new CSVBundleServer(m_computer, "Source", new CSVSettings { FilePath = Path.Combine(m_directory, "Source"), FileChoice = FileChoices.AppendFile });
            var archive = new CSVSArchiveServer(m_computer, "Archive", new CSVSettings { FilePath = Path.Combine(m_directory, "Archive"), FileChoice = FileChoices.AppendFile });
            m_computer.Servers.Add(source);
            m_computer.Servers.Add(archive);
            var flow = new CSVItem(source, "Flow", "localhost.Source.Flow", new ItemProperties { DataType = typeof(double) });
            source.Items[flow.GetItemIdentifier()] = flow;
            var copy = new CSVItem(archive, "Flow copy", "localhost.Source.Flow", new ItemProperties { DataType = typeof(double) });
            archive.Items[copy.GetItemIdentifier()] = copy;

            var creator = new UAServerCreator(ServiceName, "opc.tcp://localhost:57889/bridge", m_directory, UAServerCreator.ServerType.Bridge, false, "Bridge.dll");
            Assert.True(creator.Initialize());
            var bridge = new EVirtualItem(creator.VirtualServer, new List<Resource> { flow }, "bridge", typeof(double), null, null, copy, false, false);
            bridge.Properties.UpdateRate = 100;
            bridge.SetEnabled(true);
            creator.AddItems(new List<EVirtualItem> { bridge });
            return creator.GetVirtualItems().Single().GetItemIdentifier();
        }

        /// <summary>The plug-in as the host starts it: loaded from its folder, given the appSettings, initialized and connected.</summary>
        private IDevice StartDevice()
        {
            m_device = PluginLoader.LoadPlugins(PluginFolder).Single();
            var settings = new NameValueCollection { ["ServiceDirectory"] = m_directory, ["DeviceName"] = ServiceName };
            m_device.ConfigurationSettings = settings.AllKeys.ToDictionary(k => k, k => settings[k]);
            Assert.True(m_device.LoadArguments(settings));
            Assert.True(m_device.Initialize());
            Assert.True(m_device.Connect());
            return m_device;
        }


        private List<object> Call(string methodid, params object[] arguments)
        {
            var method = (IDeviceMethod)m_device.GetChildByID(methodid, ChildType.Method).TheChild;
            return ((IMethods)m_device).CallMethod(method, arguments.ToList());
        }

        private static string XmlList(params string[] ids)
        {
            var serializer = new XmlSerializer(typeof(List<string>));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, ids.ToList());
                return writer.ToString();
            }
        }

        [Fact]
        public void SavedBridge_CarriesTheSourceValueToItsDestination_AndIsListedAndRead()
        {
            string bridgeid = SaveBridge();
            IDevice device = StartDevice();
            Assert.Equal(ServiceName, device.Name);

            // The client lists the bridge by ReturnAllItems("Items").
            var ids = Assert.IsType<List<string>>(Call("ReturnAllItems", "Items", "")[0]);
            Assert.Equal(new[] { bridgeid }, ids);

            // The engine's input item gets a value from its source server's subscription.
            var engine = (DataTransferEngine)device.GetType().GetField("m_engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            EVirtualItem running = engine.FlatItems[bridgeid];
            var input = (EItem)running.InputItems.Single();
            var archive = (CSVSArchiveServer)running.DestinationItem.Server;
            var lines = new ConcurrentQueue<string>();
            archive.LiveLineUpdate += (sender, update) => update.ForEach(lines.Enqueue);
            WaitFor(() => input.Subscription != null && running.DestinationItem.Subscription != null && archive.Connected, "the source and archive servers");
            input.Properties.Value = 7.5;
            input.Properties.SetQuality(192u);
            (input.Subscription as CSVSubscription).ForceDataChange(null, new List<EItem> { input });

            // The archive gets the value, and the bridge node publishes it.
            WaitFor(() => !lines.IsEmpty, "the bridged value");
            string[] columns = lines.First(l => !l.StartsWith("*")).Split(',');
            Assert.Equal(5, columns.Length);
            Assert.Equal(7.5, double.Parse(columns[1], System.Globalization.CultureInfo.InvariantCulture));
            var node = (IDeviceItem)device.GetChildByID(bridgeid, ChildType.Item).TheChild;
            WaitFor(() => 7.5.Equals(device.ReadItems(new List<IDeviceItem> { node }).Single().Value), "the bridge node's value");
        }

        /// <summary>
        /// A store and forward saved as the forward tab saves it (UAForwardTabTests): a source archived
        /// in the CSV archive and forwarded to an MQTT publisher's item, here on a loopback broker.
        /// </summary>
        [Fact]
        public void SavedStoreAndForward_ForwardsTheArchivedValueToItsForwardServer()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var published_messages = new BlockingCollection<(string topic, byte[] payload)>();
            var broker = new MqttBroker.Broker(port);
            broker.MessagePublished += (topic, payload) => published_messages.Add((topic, payload));
            broker.Start();
            try
            {
                SaveBridge();
                var creator = new UAServerCreator(ServiceName, "opc.tcp://localhost:57889/bridge", m_directory, UAServerCreator.ServerType.Bridge, false, "Bridge.dll");
                Assert.True(creator.Initialize());
                var source = (CSVBundleServer)m_computer.Servers.Single(s => s.UserFriendlyName == "Source");
                var level = new CSVItem(source, "Level", "localhost.Source.Level", new ItemProperties { DataType = typeof(double) });
                source.Items[level.GetItemIdentifier()] = level;
                var options = new Dictionary<string, string> { { "URL", "127.0.0.1" }, { "Port", port.ToString() }, { "PublishQoS", "1" } };
                var publisher = new MqttServerPublisher(m_computer, "broker", options);
                var target = new MqttItem(publisher, "localhost.Source.Level", new ItemProperties { DataType = typeof(double) }, level);
                var forward = new EVirtualItem(creator.VirtualServer, new List<Resource> { level }, "forward", typeof(double), null, null, target, false, false);
                forward.DestinationItem = target;
                forward.Properties.UpdateRate = 100;
                forward.SetEnabled(true);
                creator.AddItems(new List<EVirtualItem> { forward }, publisher.Url);

                IDevice device = StartDevice();
                var engine = (DataTransferEngine)device.GetType().GetField("m_engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
                EVirtualItem archiving = engine.FlatItems.Values.Single(v => v.DestinationItem.Alias == target.Alias);
                var input = (EItem)archiving.InputItems.Single();
                var archive = (CSVSArchiveServer)archiving.DestinationItem.Server;
                var lines = new ConcurrentQueue<string>();
                archive.LiveLineUpdate += (sender, update) => update.ForEach(lines.Enqueue);
                WaitFor(() => input.Subscription != null && archiving.DestinationItem.Subscription != null && archive.Connected, "the source and archive servers");
                input.Properties.Value = 42.5;
                input.Properties.SetQuality(192u);
                (input.Subscription as CSVSubscription).ForceDataChange(null, new List<EItem> { input });

                // The archived line carries its row's MessageID, and the forward server publishes the value.
                WaitFor(() => lines.Any(l => l.StartsWith(target.Alias + ",")), "the archived line");
                string[] columns = lines.First(l => l.StartsWith(target.Alias + ",")).Split(',');
                Assert.Equal(5, columns.Length);
                string archived = File.ReadLines(Directory.GetFiles(Path.Combine(m_directory, "Archive"), "*.csv", SearchOption.AllDirectories).Single())
                    .Single(l => l.StartsWith(target.Alias + ","));
                Assert.Equal(archived.Split(',')[4], columns[4]);
                DateTime deadline = DateTime.Now.AddSeconds(30);
                double? published = null;
                while (published == null && DateTime.Now < deadline && published_messages.TryTake(out var message, TimeSpan.FromSeconds(30)))
                {
                    if (!SparkplugB.GetMessageType(message.topic).EndsWith("DATA")) continue;
                    var metric = Payload.Parser.ParseFrom(message.payload).Metrics.FirstOrDefault();
                    if (metric != null) published = Convert.ToDouble(SparkplugB.GetMetricValue(metric));
                }
                Assert.Equal(42.5, published);

                // The device's node of the forward item shows the value sent on.
                var pack = (Dictionary<string, List<IDeviceChild>>)device.GetType().GetField("storeandforwardpack").GetValue(device);
                var forwardnode = (IDeviceItem)pack[publisher.Url].Single();
                WaitFor(() => 42.5.Equals(Convert.ToDouble(device.ReadItems(new List<IDeviceItem> { forwardnode }).Single().Value, System.Globalization.CultureInfo.InvariantCulture)), "the forward item's value");
            }
            finally
            {
                broker.Stop();
            }
        }

        [Fact]
        public void RemoveItems_MarksTheBridgeForDeletion_AndDropsItFromTheServerFiles()
        {
            string bridgeid = SaveBridge();
            StartDevice();

            Call("BMRemoveItems", XmlList(bridgeid));

            var marked = (IDeviceItem)m_device.GetChildByID(bridgeid + ".MarkForDeletion", ChildType.Item).TheChild;
            Assert.Equal(true, marked.Properties.Value);
            Assert.Empty(Assert.IsType<List<string>>(Call("ReturnAllItems", "Items", "")[0]));
            var reloaded = new UAServerCreator(ServiceName, "opc.tcp://localhost:57889/bridge", m_directory, UAServerCreator.ServerType.Bridge);
            Assert.True(reloaded.Initialize());
            Assert.Empty(reloaded.GetVirtualItems());
        }

        [Fact]
        public void PauseBridging_PausesTheBridge_AndItsNodeShowsIt()
        {
            string bridgeid = SaveBridge();
            StartDevice();

            Assert.Equal(true, Call("BMPauseBridging", XmlList(bridgeid), "True")[0]);

            var paused = (IDeviceItem)m_device.GetChildByID(bridgeid + ".Paused", ChildType.Item).TheChild;
            Assert.Equal(true, paused.Properties.Value);
        }
    }
}
