// Stand-in for the Xi SDK client base (Xi.Client.Base): endpoint discovery and the channels to an Xi server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Xi.Client.Base.API;
using Xi.Contracts;
using Xi.Contracts.Data;

namespace Xi.Client.Base
{
    /// <summary>A WCF channel of one contract that is made again after it faulted.</summary>
    internal class XiChannel<T> : IDisposable where T : class
    {
        private readonly ChannelFactory<T> _factory;
        private T _channel;

        public XiChannel(ServiceEndpoint endpoint) : this(new ChannelFactory<T>(endpoint.Binding, endpoint.Address)) { }
        public XiChannel(ChannelFactory<T> factory) { _factory = factory; }

        public T Channel
        {
            get
            {
                lock (this)
                {
                    var co = _channel as ICommunicationObject;
                    if (co == null || co.State == CommunicationState.Faulted || co.State == CommunicationState.Closed)
                    {
                        if (co != null) co.Abort();
                        _channel = _factory.CreateChannel();
                        ((ICommunicationObject)_channel).Open();
                    }
                    return _channel;
                }
            }
        }

        /// <summary>Aborts rather than closes: the calls are over, and Mono's net.tcp close waits out its timeout.</summary>
        public void Dispose()
        {
            (_channel as ICommunicationObject)?.Abort();
            _factory.Abort();
        }
    }

    /// <summary>An endpoint of the server that a context opened.</summary>
    public class XiEndpointBase : IXiEndpointBase
    {
        internal XiEndpointBase(ServiceEndpoint endpoint, EndpointDefinition definition)
        {
            ServiceEndpoint = endpoint; EndpointId = definition.EndpointId; ContractName = definition.ContractType;
        }
        public string EndpointId { get; private set; }
        public string ContractName { get; private set; }
        public ServiceEndpoint ServiceEndpoint { get; private set; }
        internal IDisposable Channel { get; set; }
        public void Dispose() { Channel?.Dispose(); }
    }

    /// <summary>Asks a server's discovery endpoint for its description and endpoints.</summary>
    public class XiEndpointDiscovery : IXiEndpointDiscovery
    {
        private List<ServiceEndpoint> _endpoints;

        public XiEndpointDiscovery(string serverDiscoveryUrl)
        {
            var binding = BindingFor(serverDiscoveryUrl, null);
            using (var channel = new XiChannel<IServerDiscovery>(new ChannelFactory<IServerDiscovery>(binding, new EndpointAddress(serverDiscoveryUrl))))
                ServerEntry = channel.Channel.DiscoverServerInfo();
            _endpoints = (ServerEntry?.EndpointDefinitions ?? new List<EndpointDefinition>())
                .Select(ToServiceEndpoint).Where(e => e != null).ToList();
        }

        public ServerEntry ServerEntry { get; private set; }

        /// <summary>The binding named by an endpoint definition, or the one its address scheme calls for.</summary>
        internal static Binding BindingFor(string url, string bindingName)
        {
            string scheme = new Uri(url).Scheme;
            if (bindingName == "NetNamedPipeBinding" || (bindingName == null && scheme == "net.pipe")) return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            if (bindingName == "BasicHttpBinding") return new BasicHttpBinding();
            if (bindingName == "WSHttpBinding") return new WSHttpBinding(SecurityMode.None);
            if (bindingName == "WSDualHttpBinding") return new WSDualHttpBinding(WSDualHttpSecurityMode.None);
            if (bindingName == "NetTcpBinding" || scheme == "net.tcp") return new NetTcpBinding(SecurityMode.None);
            if (scheme == "http" || scheme == "https") return new BasicHttpBinding();
            return null;
        }

        private static readonly Type[] Contracts = { typeof(IResourceManagement), typeof(IRead), typeof(IWrite), typeof(IPoll), typeof(IRegisterForCallback), typeof(IServerDiscovery) };

        private static ServiceEndpoint ToServiceEndpoint(EndpointDefinition d)
        {
            var contract = Contracts.FirstOrDefault(c => c.Name == d.ContractType);
            var binding = d.Url == null ? null : BindingFor(d.Url, d.BindingName);
            if (contract == null || binding == null) return null;
            return new ServiceEndpoint(ContractDescription.GetContract(contract), binding, new EndpointAddress(d.Url));
        }

        private IEnumerable<ServiceEndpoint> Of(Type contract) { return _endpoints.Where(e => e.Contract.Name == contract.Name).ToList(); }

        public IEnumerable<ServiceEndpoint> ResourceManagementServiceEndpoints { get { return Of(typeof(IResourceManagement)); } }
        public IEnumerable<ServiceEndpoint> ReadServiceEndpoints { get { return Of(typeof(IRead)); } }
        public IEnumerable<ServiceEndpoint> WriteServiceEndpoints { get { return Of(typeof(IWrite)); } }
        public IEnumerable<ServiceEndpoint> PollServiceEndpoints { get { return Of(typeof(IPoll)); } }
        public IEnumerable<ServiceEndpoint> RegisterForCallbackServiceEndpoints { get { return Of(typeof(IRegisterForCallback)); } }

        public ServiceEndpoint GetServiceEndpointByContractAndUrl(string contractName, string url)
        {
            return _endpoints.FirstOrDefault(e => e.Contract.Name == contractName && string.Equals(e.Address.Uri.OriginalString, url, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Puts the endpoints with the binding of the connected endpoint first.</summary>
        public void RankReadWriteSubscribeEndpoints(ServiceEndpoint connectedEndpoint)
        {
            if (connectedEndpoint == null) return;
            var type = connectedEndpoint.Binding.GetType();
            _endpoints = _endpoints.OrderBy(e => e.Binding.GetType() == type ? 0 : 1).ToList();
        }
    }

    /// <summary>Asks a discovery server which Xi servers it knows.</summary>
    public static class XiDiscoveryServer
    {
        public const string DefaultDiscoveryPath = ":58888/XiServices/ServerDiscovery";

        /// <summary>discoveryServer is a discovery URL, or a host name (then the default port and path are used).</summary>
        public static List<ServerEntry> GetServers(string discoveryServer)
        {
            string url = discoveryServer.Contains("://") ? discoveryServer : "net.tcp://" + discoveryServer + DefaultDiscoveryPath;
            using (var channel = new XiChannel<IServerDiscovery>(new ChannelFactory<IServerDiscovery>(XiEndpointDiscovery.BindingFor(url, null), new EndpointAddress(url))))
                return channel.Channel.DiscoverServers() ?? new List<ServerEntry>();
        }
    }
}
