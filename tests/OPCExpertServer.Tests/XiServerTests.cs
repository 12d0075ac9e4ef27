using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Xi.Contracts;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;
using Xunit;

namespace OPCExpertServer.Tests
{
    /// <summary>
    /// The Xi server (046) as the program starts it (ServerMain.OnStartDataServer), reached by a WCF client on
    /// loopback: a context is made and closed, its status and the data pool's root are asked for, and the host is
    /// told the client count.
    /// </summary>
    public class XiServerTests : IDisposable
    {
        private const string Address = "net.tcp://localhost:58931/XiServices/ServerDiscovery";
        private readonly ServerMain m_server = new ServerMain();

        public void Dispose()
        {
            m_server.OnStopDataServer();
        }

        [Fact]
        public void XiClientOpensAContextReadsStatusAndBrowsesThePool()
        {
            var counts = new List<int>();
            m_server.ClientcountChange += c => { lock (counts) counts.Add(c); };
            Assert.True(m_server.OnStartDataServer());
            Assert.True(m_server.Initialized);

            var factory = new ChannelFactory<IResourceManagement>(new NetTcpBinding(SecurityMode.None), Address);
            IResourceManagement client = factory.CreateChannel();
            try
            {
                uint locale = 1033, timeout = 60000;
                string id = client.Initiate("XiServerTests", Environment.MachineName, ref locale, ref timeout, 0, out string reinitiatekey);
                Assert.False(string.IsNullOrEmpty(id));

                ServerStatus status = client.Status(id).Single();
                Assert.Equal("OPC Expert Server", status.ServerName);
                Assert.Equal(ServerState.Operational, status.ServerState);

                // The root of the pool: its computers and servers as Xi objects.
                List<ObjectAttributes> root = client.FindObjects(id, new FindCriteria { StartingPath = new ObjectPath(true) }, 100);
                Assert.NotNull(root);
                Assert.Contains(root, o => o.Name == Environment.MachineName);

                client.Conclude(id);
                lock (counts) Assert.Equal(new[] { 1, 0 }, counts);
            }
            finally
            {
                ((ICommunicationObject)client).Abort();
                factory.Abort();
            }
        }
    }
}
