using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Resources;
using Xunit;
using Proto = Org.Eclipse.Tahu.Protobuf;

namespace SparkplugBServer.Tests
{
    /// <summary>
    /// Starts "OPC Expert SparkplugB Server.exe" as its launcher in ResourceClasses does (one argument of
    /// processid/port/runaswriter lines) and calls it over net.tcp on loopback through ResourceClasses' own clients.
    /// </summary>
    public class ServerTests
    {
        static readonly string Exe = new Uri(typeof(SparkplugBService).Assembly.CodeBase).LocalPath;

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static Process StartServer(int parent, int port)
        {
            // The writer archives to "SparkplugB Server Archive" beside its assembly, in a file named by the second it
            // starts in, and appends to that file when it is there: a server started in the same second by the test
            // before would share it. Each test's server starts with no archive.
            string archive = Path.Combine(Path.GetDirectoryName(Exe), "SparkplugB Server Archive");
            if (Directory.Exists(archive)) Directory.Delete(archive, true);
            string args = "processid:" + parent + "\nport:" + port + "\nrunaswriter:\n";
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + args + "\"") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(Exe) };
            Process server = Process.Start(info);
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("localhost", port)) return server; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            if (!server.HasExited) server.Kill();
            throw new Exception("The server did not listen on port " + port + ": " + server.StandardError.ReadToEnd());
        }

        static XmlElement MetricSet()
        {
            var doc = new XmlDocument();
            doc.LoadXml(
                "<Payload Timestamp='1700000000000' Sequence='7'>" +
                "<Metric Name='Line/Speed' Alias='12' ItemID='Plant.Line.Speed' DataType='3' Value='-42' Quality='192' Timestamp='1700000000001'/>" +
                "<Metric Name='Line/Running' DataType='11' Value='True' Historical='True'/>" +
                "<Metric Name='Line/Temperature' DataType='System.Double' Value='21.5'/>" +
                "<Metric Name='Line/Counter' DataType='4' Value='-9000000000' StatusCode='2147483648'/>" +
                "<Metric Name='Line/Batch' DataType='12' Value='B-17' Transient='True'/>" +
                "</Payload>");
            return doc.DocumentElement;
        }

        [Fact]
        public void MqttClientEncodesAMetricSetAndDecodesItBack()
        {
            int port = FreePort();
            Process server = StartServer(Process.GetCurrentProcess().Id, port);
            try
            {
                WcfClient.Port = port;
                MQTT.InitializeClientCommunication();
                string topic = "spBv1.0/Plant/DDATA/Edge/Line";

                byte[] encoded = MQTT.SparkplugB.Encode(MetricSet(), topic);

                // The bytes are a Sparkplug B protobuf payload.
                Proto.Payload payload = Proto.Payload.Parser.ParseFrom(encoded);
                Assert.Equal(7UL, payload.Seq);
                Assert.Equal(5, payload.Metrics.Count);
                Assert.Equal(3U, payload.Metrics[0].Datatype);
                Assert.Equal(unchecked((uint)-42), payload.Metrics[0].IntValue);
                Assert.Equal(10U, payload.Metrics[2].Datatype);
                Assert.Equal(21.5, payload.Metrics[2].DoubleValue);

                XmlElement decoded = MQTT.SparkplugB.Decode(encoded, topic);
                Assert.Equal("1700000000000", decoded.GetAttribute("Timestamp"));
                Assert.Equal("7", decoded.GetAttribute("Sequence"));
                var metrics = decoded.ChildNodes.OfType<XmlElement>().ToList();
                Assert.Equal(new[] { "Line/Speed", "Line/Running", "Line/Temperature", "Line/Counter", "Line/Batch" }, metrics.Select(m => m.GetAttribute("Name")));
                Assert.Equal(new[] { "-42", "True", "21.5", "-9000000000", "B-17" }, metrics.Select(m => m.GetAttribute("Value")));
                Assert.Equal(new[] { "3", "11", "10", "4", "12" }, metrics.Select(m => m.GetAttribute("DataType")));
                Assert.Equal("12", metrics[0].GetAttribute("Alias"));
                Assert.Equal("Plant.Line.Speed", metrics[0].GetAttribute("ItemID"));
                Assert.Equal("192", metrics[0].GetAttribute("Quality"));
                Assert.Equal("1700000000001", metrics[0].GetAttribute("Timestamp"));
                Assert.Equal("2147483648", metrics[3].GetAttribute("StatusCode"));
                Assert.Equal("True", metrics[1].GetAttribute("Historical"));
                Assert.Equal("True", metrics[4].GetAttribute("Transient"));

                // Bytes that are no Sparkplug B payload come back as the client's WCF exception.
                Exception error = Assert.ThrowsAny<Exception>(() => MQTT.SparkplugB.Decode(new byte[] { 0xFF, 0xFF, 0xFF }, topic));
                Assert.StartsWith("WCF Exception", error.Message);
            }
            finally { server.Kill(); }
        }

        [Fact]
        public void WcfClientGetsJsonTheCsvCallbackAndTheArchive()
        {
            int port = FreePort();
            Process server = StartServer(Process.GetCurrentProcess().Id, port);
            try
            {
                var seen = new BlockingCollection<string>();
                WcfClient.Port = port;
                WcfClient.Update = s => seen.Add("update " + s);
                WcfClient.SparkplugBDelegate = (line, encode, topic) => seen.Add("csv " + encode + " " + topic + " " + line);

                // AmazonIoT's JSON encoding checks the client, which connects to the running server.
                byte[] json = AmazonIoT.Encode(MetricSet());
                Assert.True(seen.TryTake(out string update, 5000));
                Assert.Equal("update Initialized", update);
                XmlElement back = WcfClient.Client.DecodeJsonToXml(Encoding.UTF8.GetString(json));
                var sent = MetricSet().ChildNodes.OfType<XmlElement>().ToList();
                var got = back.ChildNodes.OfType<XmlElement>().ToList();
                Assert.Equal("7", back.GetAttribute("Sequence"));
                Assert.Equal(sent.Select(m => m.GetAttribute("Name") + "=" + m.GetAttribute("Value")), got.Select(m => m.GetAttribute("Name") + "=" + m.GetAttribute("Value")));

                // Each payload coded is archived and sent back as a CSV line.
                WcfClient.Client.Encode(MetricSet(), "spBv1.0/Plant/NDATA/Edge");
                Assert.True(seen.TryTake(out string csv, 5000));
                Assert.StartsWith("csv True spBv1.0/Plant/NDATA/Edge 1,True,", csv);
                string archived = WcfClient.Client.PollPreviousJsonContainer(true);
                Assert.Contains("\"Line/Batch\"", archived);
                Assert.Contains(archived, File.ReadAllText(WcfClient.Client.GetArchivePath()));
                Assert.Null(WcfClient.Client.PollPreviousJsonContainer(false));
            }
            finally { server.Kill(); }
        }

        [Fact]
        public void ServerClosesWhenItsParentProcessExits()
        {
            Process parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false });
            Process server = StartServer(parent.Id, FreePort());
            try
            {
                Assert.False(server.HasExited);
                Assert.True(server.WaitForExit(15000));
            }
            finally { if (!server.HasExited) server.Kill(); }
        }
    }
}
