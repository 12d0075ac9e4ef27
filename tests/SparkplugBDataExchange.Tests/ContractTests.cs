using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using Xunit;
using static SparkplugBDataExchange.SparkplugBInterfaces;

namespace SparkplugBDataExchange.Tests
{
    /// <summary>The server side of the contract, as far as this test calls it: Initialize answers on the callback channel.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    class CommandService : ICommandUpdate
    {
        public void Initialize()
        {
            var callback = OperationContext.Current.GetCallbackChannel<ICommandCallback>();
            callback.UpdatedTesting("server ready");
            callback.DeviceConnectionStatusChange("Connected", "Ok");
            callback.SparkplugBCsvCallback("1,True,now,spBv1.0/g/DDATA/n,{}", true, "spBv1.0/g/DDATA/n");
        }
        public string GetArchivePath() => "/tmp/archive.csv";
        public byte[] StringEncode(string payload, string topic) => throw new NotSupportedException();
        public byte[] Encode(XmlElement payload, string topic) => throw new NotSupportedException();
        public byte[] EncodeToJson(XmlElement payload) => throw new NotSupportedException();
        public XmlElement DecodeJsonToXml(string json) => throw new NotSupportedException();
        public XmlElement Decode(byte[] payload, string topic) => throw new NotSupportedException();
        public bool ConnectDeviceClient(string connection_string) => throw new NotSupportedException();
        public bool ConnectRegistryManager(string connection_string) => throw new NotSupportedException();
        public bool UpdateDeviceTwin(string target_device, Dictionary<string, string> tags) => throw new NotSupportedException();
        public bool SendTelemetryData(XmlElement payload) => throw new NotSupportedException();
        public IEnumerable<string> QueryRegistryManager(string query_string) => throw new NotSupportedException();
        public bool SendDesiredProperties(string device_id, Dictionary<string, string> properties) => throw new NotSupportedException();
        public bool DisconnectDeviceClient() => throw new NotSupportedException();
        public string GenerateSasToken(string resourceUri, string key, string policyName, int expiryInSeconds = 3600) => throw new NotSupportedException();
        public bool ConnectDeviceClientPlus(string hostname, string devicename, string key) => throw new NotSupportedException();
        public bool ConnectDeviceClientWithTimeout(string connection_string, uint timeout) => throw new NotSupportedException();
        public IEnumerable<string> GetHubDevices(string connection_string) => throw new NotSupportedException();
        public Dictionary<string, Dictionary<string, string>> GetHubDevicesWithProperties(string connection_string) => throw new NotSupportedException();
        public string GetDevicePrimaryKey(string connection_string, string device_id) => throw new NotSupportedException();
        public bool SendDeviceTelemetry(string device_id, XmlElement payload) => throw new NotSupportedException();
        public string GetTreeViewDocument() => throw new NotSupportedException();
        public string PollPreviousVirtualContainer() => throw new NotSupportedException();
        public string PollPreviousJsonContainer(bool encode) => throw new NotSupportedException();
    }

    public class ContractTests
    {
        [Fact]
        public void ClientProxyCallsTheServiceAndCallbacksReachItsDelegates()
        {
            string address = "net.tcp://localhost:57888/SparkplugBTest";
            var host = new ServiceHost(typeof(CommandService));
            host.AddServiceEndpoint(typeof(ICommandUpdate), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            try
            {
                var seen = new BlockingCollection<string>();
                var sink = new IClientCommandsCallback(s => seen.Add("update " + s))
                {
                    DeviceDelegate = (status, reason) => seen.Add("device " + status + " " + reason),
                    SparkplugBDelegate = (line, encode, topic) => seen.Add("csv1 " + topic + " " + encode),
                    SparkplugBDelegateSecond = (line, encode, topic) => seen.Add("csv2 " + line),
                };
                var client = new ClientCommands(new InstanceContext(sink), new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
                client.Open();
                var service = (ICommandUpdate)client.InnerDuplexChannel;
                Assert.Equal("/tmp/archive.csv", service.GetArchivePath());
                service.Initialize();

                var got = new List<string>();
                for (int i = 0; i < 4; i++) { Assert.True(seen.TryTake(out string s, 5000)); got.Add(s); }
                Assert.Contains("update server ready", got);
                Assert.Contains("device Connected Ok", got);
                Assert.True(got.IndexOf("csv1 spBv1.0/g/DDATA/n True") < got.IndexOf("csv2 1,True,now,spBv1.0/g/DDATA/n,{}"));
                client.Abort();
            }
            finally { host.Abort(); }
        }
    }
}
