using System.Diagnostics;
using System.Linq;
using OPC_Expert_Service_Assistant.Controls;
using Xunit;
using static LiteInterfaces.NetworkStatistics;

public class ListeningPortTests
{
    /// <summary>
    /// The assistant's network view reads the owner-module connection table
    /// (IPHelperWrapper.GetAllModules) and files each row by its process id and connection type;
    /// a listening socket of a process started here must come back as that process's listener.
    /// </summary>
    [Fact]
    public void ListenerOfAStartedProcessIsListedUnderItsProcessId()
    {
        var start = new ProcessStartInfo("python3", "-c \"import socket,sys; s=socket.socket(); s.bind(('127.0.0.1',0)); s.listen(); print(s.getsockname()[1]); sys.stdout.flush(); sys.stdin.read()\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
        };
        using (var listener = Process.Start(start))
        {
            try
            {
                uint port = uint.Parse(listener.StandardOutput.ReadLine());
                using (var helper = new IPHelperWrapper())
                {
                    var rows = helper.GetAllModules();

                    var row = rows.Single(r => r.ProcessID == (uint)listener.Id && r.Protocol == ProtocolType.TCP && r.LocalPort == port);
                    Assert.Equal(INetworkConnectionType.TcpListener, row.ConnectionType);
                    Assert.Equal("Listener", ListViewItemCollectionBase.GetConnectionTypeDescription(row.ConnectionType));
                    Assert.Equal("127.0.0.1", row.LocalIPAddress.Address);
                }
            }
            finally
            {
                listener.Kill();
            }
        }
    }
}
