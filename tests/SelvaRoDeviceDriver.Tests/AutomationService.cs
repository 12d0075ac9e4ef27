using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SelvaRoDeviceDriver.Tests
{
    /// <summary>
    /// A small automation service on this machine's port 8103, by default at loopback address 127.0.0.2
    /// so it does not meet other tests' listeners on 127.0.0.1. It reads the client's EOT-ended
    /// packets and answers a Read with an Event in the service's framing (STX, XML, EOT), taking
    /// the payload for the object type read from Objects; the test can also push events.
    /// </summary>
    sealed class AutomationService : IDisposable
    {
        const char STX = '\u0002', EOT = '\u0004';
        readonly TcpListener listener;
        public readonly BlockingCollection<XElement> Received = new BlockingCollection<XElement>();
        public readonly ConcurrentDictionary<string, string> Objects = new ConcurrentDictionary<string, string>();
        NetworkStream stream;

        public AutomationService(string address = "127.0.0.2")
        {
            listener = new TcpListener(IPAddress.Parse(address), 8103);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Another test run may hold the port for a moment.
            for (int tries = 0; ; tries++)
            {
                try { listener.Start(); break; }
                catch (SocketException) when (tries < 60) { Thread.Sleep(500); }
            }
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        var s = client.GetStream();
                        stream = s;
                        new Thread(() => Serve(s)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        void Serve(NetworkStream s)
        {
            try
            {
                var packet = new List<byte>();
                int b;
                while ((b = s.ReadByte()) >= 0)
                {
                    if (b != EOT) { packet.Add((byte)b); continue; }
                    XElement message = XElement.Parse(Encoding.ASCII.GetString(packet.ToArray()));
                    packet.Clear();
                    Received.Add(message);
                    if ((string)message.Attribute("V") == "Read")
                    {
                        string context = (string)message.Element("Context").Attribute("V");
                        string payload = Objects[(string)message.Element("Data").Attribute("V")];
                        Send(s, "<Event Context=\"" + context + "\">" + payload + "</Event>");
                    }
                }
            }
            catch (Exception) { }
        }

        void Send(NetworkStream s, string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(STX + xml + EOT);
            lock (this) s.Write(bytes, 0, bytes.Length);
        }

        public void Push(string xml) { Send(stream, xml); }

        public XElement Next(Func<XElement, bool> match)
        {
            while (Received.TryTake(out XElement e, 5000))
                if (match(e)) return e;
            throw new Xunit.Sdk.XunitException("no such packet from the client");
        }

        public void Dispose() { listener.Stop(); stream?.Close(); }
    }
}
