using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LiteInterfaces;
using Xunit;
using static LiteInterfaces.NetworkStatistics;

public class ConnectionTableTests
{
    [Fact]
    public void TcpTableListsListenerAndConnectionsOfThisProcess()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        using (var client = new TcpClient())
        {
            client.Connect(IPAddress.Loopback, port);
            using (var accepted = listener.AcceptTcpClient())
            using (var helper = new IPHelperWrapper())
            {
                int pid = Process.GetCurrentProcess().Id;
                var rows = helper.GetAllConnections();

                var listening = rows.Single(r => r.Protocol == NetworkStatistics.ProtocolType.TCP && r.LocalPort == (uint)port && r.ConnectionType == INetworkConnectionType.TcpListener);
                Assert.Equal((uint)pid, listening.ProcessID);
                Assert.Equal("127.0.0.1", listening.LocalIPAddress.Address);
                Assert.True(ListeningPorts.ContainsPort(port));

                // The client's end is outgoing; the accepted end is on the listening endpoint.
                int clientport = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                var outgoing = rows.Single(r => r.Protocol == NetworkStatistics.ProtocolType.TCP && r.LocalPort == (uint)clientport);
                Assert.Equal(INetworkConnectionType.TcpOutgoingConnection, outgoing.ConnectionType);
                Assert.Equal((uint)pid, outgoing.ProcessID);
                var incoming = rows.Single(r => r.Protocol == NetworkStatistics.ProtocolType.TCP && r.LocalPort == (uint)port && r.ConnectionType != INetworkConnectionType.TcpListener);
                Assert.Equal(System.Net.NetworkInformation.TcpState.Established, incoming.State);
            }
        }
        listener.Stop();
    }

    /// <summary>
    /// The table is read in two calls (size, then fill). Sockets that other threads or processes
    /// open in between must not make a read come back empty.
    /// </summary>
    [Fact]
    public void TableReadsStayWholeWhileOtherSocketsOpen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        bool stop = false;
        var churn = new Thread(() =>
        {
            var open = new List<TcpListener>();
            while (!Volatile.Read(ref stop))
            {
                var other = new TcpListener(IPAddress.Loopback, 0);
                other.Start();
                open.Add(other);
            }
            open.ForEach(l => l.Stop());
        });
        churn.Start();
        try
        {
            using (var helper = new IPHelperWrapper())
            {
                for (int i = 0; i < 10; i++)
                    Assert.Contains(helper.GetAllConnections(), r => r.Protocol == NetworkStatistics.ProtocolType.TCP && r.LocalPort == (uint)port && r.ConnectionType == INetworkConnectionType.TcpListener);
            }
        }
        finally
        {
            Volatile.Write(ref stop, true);
            churn.Join();
            listener.Stop();
        }
    }
}
