using System;
using System.Collections.Generic;
using System.Linq;
using Resources;
using Xi.Contracts.Data;
using Xunit;

namespace ResourceClasses.Drivers.Tests
{
    /// <summary>
    /// The Xi client (XiServer) made as MainForm.Methods.AddServer.cs SetupXiServer makes it, connected on loopback to the program's
    /// own Xi server (046, started as ServerMain.OnStartDataServer starts it).
    /// </summary>
    public class XiDriverTests : IDisposable
    {
        private const string DiscoveryUrl = "net.tcp://localhost:58932/XiServices/ServerDiscovery";
        private readonly OPCExpertServer.ServerMain m_host = new OPCExpertServer.ServerMain();

        public void Dispose()
        {
            m_host.OnStopDataServer();
        }

        [Fact]
        public void XiServer_ConnectsByDiscoveryUrl_AndBrowsesTheServersRoot()
        {
            Assert.True(m_host.OnStartDataServer());

            var computer = new EComputer(null, "localhost");
            var entry = new ServerEntry { ServerDescription = new ServerDescription { ServerName = "Expert Xi", ServerDiscoveryUrl = DiscoveryUrl } };
            var server = new XiServer(computer, entry);

            server.Connect();
            Assert.True(server.Connected, string.Join(Environment.NewLine, server.ResourceInfo.ToArray().Select(i => i.Description)));

            List<Resource> root = server.Browse();
            Assert.Contains(root, r => r is XiBranch && r.UserFriendlyName == Environment.MachineName);

            server.Disconnect();
            Assert.False(server.Connected);
        }
    }
}
