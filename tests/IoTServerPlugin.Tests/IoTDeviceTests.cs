using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PlugIn;
using PlugIn.Interfaces;
using Xunit;

namespace IoTServerPlugin.Tests
{
    /// <summary>
    /// 025's IoT device, loaded by PluginLoader from a folder; its UA methods called as the host calls them.
    /// </summary>
    public class IoTDeviceTests
    {
        private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IoTPlugin");

        private static List<object> Arguments(IDeviceMethod method, Dictionary<string, object> values)
        {
            return method.GetInputArguments().Select(a => values[a.Name]).ToList();
        }

        [Fact]
        public void LoadedDeviceConvertsBetweenXmlAndJson()
        {
            IDevice device = PluginLoader.LoadPlugins(PluginFolder).Single();
            Assert.Equal("OPC Expert IoT Server", device.Name);
            Assert.True(device.LoadArguments(new System.Collections.Specialized.NameValueCollection()));
            Assert.True(device.Initialize());
            device.Connect();

            var encode = (IDeviceMethod)device.GetChildByID("Methods.EncodeToJson", ChildType.Method).TheChild;
            Assert.Equal("Methods", device.GetChildByID(encode.ItemID, ChildType.Method).BrowsePath.Single().ItemID);
            IDeviceChild methods = device.Browse().Single(c => c.Name == "Methods");
            var decode = (IDeviceMethod)device.Browse(methods).Single(c => c.Name == "JsonToXml");
            var host = (IMethods)device;

            var doc = new XmlDocument();
            doc.LoadXml("<Payload><Metric Name=\"Temperature\" Value=\"21.5\" /><Metric Name=\"Site\" Value=\"North\" /></Payload>");
            List<object> json = host.CallMethod(encode, Arguments(encode, new Dictionary<string, object> { { "Payload", doc.DocumentElement }, { "Topic", "plant/telemetry" } }));
            string text = Assert.IsType<string>(json.Single());
            Assert.Equal("[{\"Name\":\"Temperature\",\"Value\":\"21.5\"},{\"Name\":\"Site\",\"Value\":\"North\"}]", text);

            List<object> xml = host.CallMethod(decode, Arguments(decode, new Dictionary<string, object> { { "Payload", Encoding.UTF8.GetBytes("{\"timestamp\":1700000000000,\"values\":[{\"id\":\"Plant.Temperature\",\"v\":21.5},{\"id\":\"Plant.Site\",\"v\":\"North\"}]}") }, { "Topic", "plant/telemetry" } }));
            var element = Assert.IsAssignableFrom<XmlElement>(xml.Single());
            var metrics = element.GetElementsByTagName("Metric").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Plant.Temperature", "Plant.Site" }, metrics.Select(m => m.GetAttribute("ItemID")));
            Assert.Equal(new[] { "21.5", "North" }, metrics.Select(m => m.GetAttribute("Value")));

            // A SAS token for the hub: the URI and expiry signed with the key (HMAC-SHA256).
            var sas = (IDeviceMethod)device.GetChildByID("Methods.GenerateSasToken", ChildType.Method).TheChild;
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("0123456789abcdef"));
            string token = (string)host.CallMethod(sas, Arguments(sas, new Dictionary<string, object> { { "Uri", "hub.example/devices/d1" }, { "Key", key }, { "PolicyName", "device" }, { "Expiry", 60 } })).Single();
            var fields = token.Substring("SharedAccessSignature ".Length).Split('&').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => System.Net.WebUtility.UrlDecode(f[1]));
            Assert.Equal("hub.example/devices/d1", fields["sr"]);
            Assert.Equal("device", fields["skn"]);
            Assert.InRange(long.Parse(fields["se"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 55, 61);
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Convert.FromBase64String(key)))
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(System.Net.WebUtility.UrlEncode("hub.example/devices/d1") + "\n" + fields["se"]))), fields["sig"]);

            // The hub cannot be reached: the device client does not report itself connected.
            var connect = (IDeviceMethod)device.GetChildByID("Methods.ConnectDeviceClient", ChildType.Method).TheChild;
            List<object> connected = host.CallMethod(connect, Arguments(connect, new Dictionary<string, object> { { "ConnectionString", "HostName=hub.example;DeviceId=d1;SharedAccessKey=" + key }, { "ConnectionTimeout", 2000 } }));
            Assert.NotEqual(true, connected.Single());

            // The JSON of the last encode shows on the Parsing items a client subscribes to.
            var encodeditem = (IDeviceItem)device.GetChildByID("Parsing.Encode.Topic", ChildType.Item).TheChild;
            Assert.Equal("plant/telemetry", encodeditem.Properties.Value);

            // The archive viewer pages to the last archived message (Next, from index -1).
            var goTo = (IDeviceMethod)device.GetChildByID("Parsing.GoTo", ChildType.Method).TheChild;
            List<object> page = host.CallMethod(goTo, Arguments(goTo, new Dictionary<string, object> { { "Next", true }, { "Index", -1L }, { "EncodeCase", 0 }, { "Topic", "" } }));
            Assert.Contains("plant/telemetry", Assert.IsAssignableFrom<XmlElement>(page.Single()).OuterXml);
        }
    }
}
