// Stand-in for the Xi SDK server base (Xi.Server.Base): the host of the Xi server's WCF service.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xi.Contracts;
using Xi.Contracts.Data;

namespace Xi.Server.Base
{
    /// <summary>
    /// Hosts the one Xi server class of the process (the class derived from ServerBase). Its endpoints come from
    /// the host's configuration (system.serviceModel, service named after that class); without one, the server
    /// serves every contract (discovery, resource management, read, write, poll, callback) on net.tcp at
    /// {appSetting "XiServerBaseAddress", default net.tcp://localhost:58888/XiServices/}ServerDiscovery.
    /// </summary>
    public static class ServerRoot
    {
        public const string DefaultBaseAddress = "net.tcp://localhost:58888/XiServices/";
        private static ServiceHost _serviceHost;
        private static readonly object _lock = new object();

        /// <summary>Describes this server to discovery.</summary>
        public static ServerEntry _ThisServerEntry = new ServerEntry
        {
            ServerDescription = new ServerDescription { ServerName = "Xi Server", HostName = Environment.MachineName },
            EndpointDefinitions = new List<EndpointDefinition>(),
        };

        public static string MeshName { get; private set; }

        public static ServiceHost ServiceHost
        {
            get
            {
                lock (_lock)
                {
                    if (_serviceHost == null) _serviceHost = CreateHost();
                    return _serviceHost;
                }
            }
        }

        private static Type FindServerType()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); } catch { continue; }
                foreach (var t in types)
                    for (var b = t.BaseType; b != null && !t.IsAbstract; b = b.BaseType)
                        if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ServerBase<,>)) return t;
            }
            throw new InvalidOperationException("No Xi server class (derived from ServerBase) is loaded");
        }

        private static ServiceHost CreateHost()
        {
            var type = FindServerType();
            object instance = Activator.CreateInstance(type, true);
            var host = new ServiceHost(instance);
            if (host.Description.Endpoints.Count == 0)
            {
                string baseAddress = ConfigurationManager.AppSettings["XiServerBaseAddress"] ?? DefaultBaseAddress;
                if (!baseAddress.EndsWith("/")) baseAddress += "/";
                // All contracts share one address and binding, so they share one listener (Mono's net.tcp cannot
                // listen on one port for several addresses).
                string address = baseAddress + "ServerDiscovery";
                var tcp = new NetTcpBinding(SecurityMode.None) { Name = "NetTcpBinding" };
                foreach (var contract in new[] { typeof(IServerDiscovery), typeof(IResourceManagement), typeof(IRead), typeof(IWrite), typeof(IPoll), typeof(IRegisterForCallback) })
                    host.AddServiceEndpoint(contract, tcp, address);
            }
            return host;
        }

        /// <summary>The endpoints of the host, as told to clients.</summary>
        public static List<EndpointDefinition> EndpointDefinitions()
        {
            return ServiceHost.Description.Endpoints.Select(ep => new EndpointDefinition
            {
                EndpointId = ep.Contract.Name + "@" + ep.Address.Uri.AbsoluteUri,
                BindingName = ep.Binding.GetType().Name,
                ContractType = ep.Contract.Name,
                Url = ep.Address.Uri.AbsoluteUri,
                EndpointDescription = ep,
            }).ToList();
        }

        /// <summary>Opens the host. The mesh name is the peer name under which the server would be published.</summary>
        public static bool Start(string meshName, bool registerInMesh)
        {
            MeshName = meshName;
            var host = ServiceHost;
            _ThisServerEntry.EndpointDefinitions = EndpointDefinitions();
            var discovery = _ThisServerEntry.EndpointDefinitions.FirstOrDefault(e => e.ContractType == typeof(IServerDiscovery).Name);
            if (discovery != null && _ThisServerEntry.ServerDescription.ServerDiscoveryUrl == null)
                _ThisServerEntry.ServerDescription.ServerDiscoveryUrl = discovery.Url;
            if (host.State == CommunicationState.Created) host.Open();
            return host.State == CommunicationState.Opened;
        }

        public static void Stop()
        {
            ServiceHost host;
            lock (_lock) { host = _serviceHost; _serviceHost = null; }
            if (host == null) return;
            var type = host.SingletonInstance?.GetType();
            for (var b = type; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ServerBase<,>))
                    b.GetMethod("ConcludeAll", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            try { host.Close(); } catch { host.Abort(); }
        }
    }
}
