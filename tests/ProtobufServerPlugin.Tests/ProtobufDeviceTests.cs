using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace ProtobufServerPlugin.Tests
{
    /// <summary>
    /// 049's Protobuf device, loaded by PluginLoader from a folder; its UA methods called as the host calls them.
    /// </summary>
    public class ProtobufDeviceTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProtobufPlugin");

        private static List<object> Arguments(IDeviceMethod method, Dictionary<string, object> values)
        {
            return method.GetInputArguments().Select(a => values[a.Name]).ToList();
        }

        [Fact]
        public void LoadedDeviceEncodesAndDecodesSparkplugPayloads()
        {
            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            Assert.Equal("OPC Expert Protobuf Server", device.Name);
            Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.True(device.Initialize());
            device.Connect();

            IDeviceChild methods = device.Browse().Single(c => c.Name == "Methods");
            var encode = (IDeviceMethod)methods.Browse().Single(c => c.Name == "Encode");
            var decode = (IDeviceMethod)methods.Browse().Single(c => c.Name == "Decode");
            var host = (IMethods)device;

            var doc = new XmlDocument();
            XmlElement payload = doc.CreateElement("Payload");
            payload.SetAttribute("Timestamp", "1700000000000");
            payload.SetAttribute("Sequence", "5");
            XmlElement metric = doc.CreateElement("Metric");
            metric.SetAttribute("Name", "Line1/Speed");
            metric.SetAttribute("DataType", "10");
            metric.SetAttribute("Value", "12.5");
            payload.AppendChild(metric);

            List<object> encoded = host.CallMethod(encode, Arguments(encode, new Dictionary<string, object> { { "InputArgument", payload }, { "Topic", "spBv1.0/G/DDATA/N/D" } }));
            var bytes = Assert.IsType<byte[]>(encoded.Single());
            Assert.NotEmpty(bytes);

            List<object> decoded = host.CallMethod(decode, Arguments(decode, new Dictionary<string, object> { { "InputArgument", bytes }, { "Topic", "spBv1.0/G/DDATA/N/D" } }));
            var xml = Assert.IsAssignableFrom<XmlElement>(decoded.Single());
            XmlElement back = xml.GetElementsByTagName("Metric").Cast<XmlElement>().Single();
            Assert.Equal("Line1/Speed", back.GetAttribute("Name"));
            Assert.Equal(12.5, double.Parse(back.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("5", xml.GetAttribute("Sequence"));

            // Each call updates the Parsing items a client subscribes to.
            IDeviceChild parsing = device.Browse().Single(c => c.Name == "Parsing");
            var encodeitem = (IDeviceItem)parsing.Browse().Single(c => c.Name == "Encode");
            Assert.True(encodeitem.Properties.PendingPropertyUpdate);
            var topicitem = (IDeviceItem)encodeitem.Browse().Single(c => c.Name == "Topic");
            Assert.Equal("spBv1.0/G/DDATA/N/D", topicitem.Properties.Value);
        }
    }
}
