using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using FlexIIAutomation;
using Xunit;

namespace FlexIIAutomation.Tests
{
    /// <summary>
    /// A small automation service on this machine's port 8103: it reads EOT-ended packets from the
    /// client and lets the test answer in the service's framing (STX, XML, EOT).
    /// </summary>
    sealed class AutomationListener : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 8103);
        public readonly BlockingCollection<XElement> Received = new BlockingCollection<XElement>();
        NetworkStream stream;
        readonly ManualResetEventSlim connected = new ManualResetEventSlim();

        public AutomationListener()
        {
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    var client = listener.AcceptTcpClient();
                    stream = client.GetStream();
                    connected.Set();
                    var packet = new List<byte>();
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b == 0x04) { Received.Add(XElement.Parse(Encoding.ASCII.GetString(packet.ToArray()))); packet.Clear(); }
                        else packet.Add((byte)b);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public XElement Next() { Assert.True(Received.TryTake(out XElement e, 5000), "no packet from the client"); return e; }

        public void Answer(string raw)
        {
            Assert.True(connected.Wait(5000));
            byte[] bytes = Encoding.UTF8.GetBytes(raw);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void Dispose() { listener.Stop(); stream?.Close(); }
    }

    public class AutomationClientTests
    {
        const string STX = "\u0002", EOT = "\u0004";

        [Fact]
        public void SessionReadAndPolledEventsGoThroughTheFramedProtocol()
        {
            string logs = Path.Combine(Path.GetTempPath(), "flexlogs-" + Guid.NewGuid().ToString("N"));
            using (var service = new AutomationListener())
            {
                var api = new AutomationAPI(logs);
                Assert.True(api.Start("127.0.0.1", "Line 1", "first-key"));
                Assert.True(api.Running);

                XElement start = service.Next();
                Assert.Equal("StartSession", start.Name.LocalName);
                Assert.Equal("first-key", (string)start.Attribute("V"));
                Assert.Equal("Line 1", (string)start.Element("Context").Attribute("V"));
                service.Answer("noise" + STX + "<Session Context=\"Line 1\"><SessionKey V=\"K-42\"/></Session>" + EOT);
                // One signal a wait: the session's event is taken before the next reply comes.
                Assert.StartsWith("<Session Context=\"Line 1\">", api.GetEvent(5000));
                Assert.Equal("K-42", api.SessionKey);

                Assert.True(api.Read("SyncRead", AutomationData.SystemDataObjectType.OPCSystemObjects));
                XElement read = service.Next();
                Assert.Equal("Read", (string)read.Attribute("V"));
                Assert.Equal("OPCSystemObjects", (string)read.Element("Data").Attribute("V"));

                // one reply split over two writes
                service.Answer(STX + "<Event Context=\"SyncRead\"><Objects><Obj DisplayName=\"Speed\" ");
                Thread.Sleep(200);
                service.Answer("DisplayValue=\"12.5\"/></Objects></Event>" + EOT);

                string ev = api.GetEvent(5000);
                Assert.Equal("12.5", (string)XElement.Parse(ev).Element("Objects").Element("Obj").Attribute("DisplayValue"));
                Assert.Equal(string.Empty, api.GetEvent(100));

                api.Stop();
                XElement end = service.Next();
                Assert.Equal("EndSession", end.Name.LocalName);
                Assert.Equal("K-42", (string)end.Attribute("V"));
                Assert.False(api.Running);
            }
            string[] files = Directory.GetFiles(logs, "FlexII_Automation_*.Log");
            Assert.Single(files);
            Assert.Contains("Connection established", File.ReadAllText(files[0]));
        }

        [Fact]
        public void TwoPolledEventsInOneWriteAreBothTaken()
        {
            string logs = Path.Combine(Path.GetTempPath(), "flexlogs-" + Guid.NewGuid().ToString("N"));
            using (var service = new AutomationListener())
            {
                var api = new AutomationAPI(logs);
                Assert.True(api.Start("127.0.0.1"));

                service.Answer(STX + "<Event Context=\"Temp\"><V>20</V></Event>" + EOT + STX + "<Event Context=\"Temp\"><V>21</V></Event>" + EOT);
                Thread.Sleep(200);
                Assert.Contains("<V>20</V>", api.GetEvent(5000));
                Assert.Contains("<V>21</V>", api.GetEvent(1000));
                api.Stop();
            }
        }

        [Fact]
        public void SubscriptionEventsReachTheCallbackAndExecuteSendsRawXml()
        {
            string logs = Path.Combine(Path.GetTempPath(), "flexlogs-" + Guid.NewGuid().ToString("N"));
            using (var service = new AutomationListener())
            {
                var api = new AutomationAPI(logs);
                var events = new BlockingCollection<Tuple<string, string>>();
                api.SetEventCallback((context, message) => events.Add(Tuple.Create(context, message)));
                Assert.True(api.Start("127.0.0.1"));

                Assert.True(api.Subscribe("Temp", "Temperature"));
                XElement sub = service.Next();
                Assert.Equal("Subscribe", (string)sub.Attribute("V"));
                Assert.Equal("Temp", (string)sub.Element("Context").Attribute("V"));

                // two events in one write, then a broken one that is dropped, then a good one
                service.Answer(STX + "<Event Context=\"Temp\"><V>20</V></Event>" + EOT + STX + "<Event Context=\"Temp\"><V>21</V></Event>" + EOT);
                service.Answer(STX + "<Event Context=\"Temp\"><V>x" + EOT);
                Thread.Sleep(200);
                service.Answer(STX + "<Event Context=\"Temp\"><V>22</V></Event>" + EOT);
                Assert.True(events.TryTake(out var first, 5000));
                Assert.Equal("Temp", first.Item1);
                Assert.Contains("<V>20</V>", first.Item2);
                Assert.True(events.TryTake(out var second, 5000));
                Assert.Contains("<V>21</V>", second.Item2);
                Assert.True(events.TryTake(out var third, 5000));
                Assert.Contains("<V>22</V>", third.Item2);
                Assert.Equal(0, api.QueueCount);

                Assert.True(api.Execute("Cmd1", "<Command V=\"Start\"/><Recipe V=\"A&amp;B\"/>"));
                XElement exec = service.Next();
                Assert.Equal("Execute", (string)exec.Attribute("V"));
                Assert.Equal("A&B", (string)exec.Element("Data").Element("Recipe").Attribute("V"));

                Assert.False(api.Execute("Cmd2", "<Command V=\"Start\">"));
                Assert.True(events.TryTake(out var error, 1000));
                Assert.Equal(Tuple.Create("Cmd2", "<Error/>"), error);

                Assert.True(api.UnSubscribe("Temp"));
                Assert.Equal("Unsubscribe", (string)service.Next().Attribute("V"));
                api.Stop();
            }
        }

        /// <summary>A new log file in a relative log folder purges the folder and leaves the process's working directory where it was.</summary>
        [Fact]
        public void NewLogFileInARelativeFolderKeepsTheWorkingDirectory()
        {
            string work = Path.Combine(Path.GetTempPath(), "flexwork-" + Guid.NewGuid().ToString("N")), start = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(work, "logs"));
            File.WriteAllText(Path.Combine(work, "logs", "earlier.Log"), "");
            object instance = typeof(FlexIIAutomationUtility).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo name = typeof(FlexIIAutomationUtility).GetField("m_currentLogFileName", BindingFlags.NonPublic | BindingFlags.Instance);
            PropertyInfo path = typeof(FlexIIAutomationUtility).GetProperty("LogPath", BindingFlags.NonPublic | BindingFlags.Static);
            object oldname = name.GetValue(instance), oldpath = path.GetValue(null);
            try
            {
                Directory.SetCurrentDirectory(work);
                var api = new AutomationAPI("logs");
                name.SetValue(instance, "");
                api.SetTraceFlags(true, true, true, false);
                Assert.Equal(work, Directory.GetCurrentDirectory());
                Assert.Single(Directory.GetFiles(Path.Combine(work, "logs"), "FlexII_Automation_*.Log"));
            }
            finally
            {
                Directory.SetCurrentDirectory(start);
                name.SetValue(instance, oldname);
                path.SetValue(null, oldpath);
                Directory.Delete(work, true);
            }
        }
    }
}
