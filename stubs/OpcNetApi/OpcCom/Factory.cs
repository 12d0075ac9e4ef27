// Stand-in for the COM wrappers of the OPC Classic .NET API (OpcNetApi.Com.dll), namespace OpcCom: the factory that
// makes the server object for an opcda/opcae/opchda URL, the server enumerator and the string enumerator
// (OpcCom.Interop stands in stubs/OpcNetApi.Com). COM servers do not exist on this machine: the server object is an instance of a class loaded in
// the process whose ProgId attribute, full name or Guid fits the URL; otherwise connecting fails as an unreachable
// server does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Opc;

namespace OpcCom
{
    /// <summary>Makes the server object for an opcda, opcae or opchda URL.</summary>
    [Serializable]
    public class Factory : Opc.Factory
    {
        public Factory() : base(null, false) { }
        public Factory(bool useRemoting) : base(null, useRemoting) { }

        public override IServer CreateInstance(URL url, ConnectData connectData)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            Type required = InterfaceFor(url.Scheme);
            if (required == null) throw new NotSupportedException("The URL scheme '" + url.Scheme + "' is not supported.");
            Type type = FindServerType(url, required);
            if (type == null)
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "The RPC server is unavailable: the server '" + url + "' could not be reached.");
            IServer server = (IServer)Activator.CreateInstance(type);
            if (server is Opc.Da.IServer da) return new Da20.Server(url, da);
            return server;
        }

        internal static Type InterfaceFor(string scheme)
        {
            switch ((scheme ?? string.Empty).ToLowerInvariant())
            {
                case UrlScheme.DA: return typeof(Opc.Da.IServer);
                case UrlScheme.AE: return typeof(Opc.Ae.IServer);
                case UrlScheme.HDA: return typeof(Opc.Hda.IServer);
                default: return null;
            }
        }
    }

    /// <summary>Lists the classic servers of this machine: the loaded classes with a ProgId attribute that serve a specification.</summary>
    public class ServerEnumerator : IDiscovery
    {
        public void Dispose() { }

        public string[] EnumerateHosts() => new string[] { Environment.MachineName };

        public Server[] GetAvailableServers(Specification specification) => GetAvailableServers(specification, null, null);

        public Server[] GetAvailableServers(Specification specification, string host, ConnectData connectData)
        {
            if (!Opc.Factory.IsThisMachine(host))
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "The RPC server is unavailable on '" + host + "'.");
            string scheme = SchemeFor(specification);
            Type required = Factory.InterfaceFor(scheme);
            if (required == null) return new Server[0];
            string hostName = string.IsNullOrEmpty(host) ? "localhost" : host;
            List<Server> servers = new List<Server>();
            foreach (Type type in Opc.Factory.ServerTypes(required))
            {
                string progID = ((ProgIdAttribute)type.GetCustomAttributes(typeof(ProgIdAttribute), false)[0]).Value;
                URL url = new URL(scheme + "://" + hostName + "/" + progID + "/" + ClsidOf(type).ToString("B"));
                Server server;
                if (scheme == UrlScheme.DA) server = new Opc.Da.Server(new Factory(), url);
                else if (scheme == UrlScheme.AE) server = new Opc.Ae.Server(new Factory(), url);
                else server = new Opc.Hda.Server(new Factory(), url);
                server.Name = progID;
                servers.Add(server);
            }
            return servers.ToArray();
        }

        /// <summary>The CLSID of the loaded server class with this ProgID.</summary>
        public Guid CLSIDFromProgID(string progID, string host, ConnectData connectData)
        {
            if (!Opc.Factory.IsThisMachine(host))
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "The RPC server is unavailable on '" + host + "'.");
            foreach (Type type in Opc.Factory.ServerTypes(typeof(IServer)))
                if (Opc.Factory.Fits(type, progID, Guid.Empty)) return ClsidOf(type);
            return Guid.Empty;
        }

        private static Guid ClsidOf(Type type)
        {
            GuidAttribute g = (GuidAttribute)type.GetCustomAttributes(typeof(GuidAttribute), false).FirstOrDefault();
            return g != null && Guid.TryParse(g.Value, out Guid id) ? id : type.GUID;
        }

        private static string SchemeFor(Specification specification)
        {
            if (specification == Specification.COM_AE_10) return UrlScheme.AE;
            if (specification == Specification.COM_HDA_10) return UrlScheme.HDA;
            if (specification == Specification.COM_DA_10 || specification == Specification.COM_DA_20 || specification == Specification.COM_DA_30) return UrlScheme.DA;
            return null;
        }
    }

    /// <summary>Reads the strings of an IEnumString in batches.</summary>
    public class EnumString : IDisposable
    {
        private OpcRcw.Comn.IEnumString m_enumerator;

        public EnumString(object enumerator) { m_enumerator = (OpcRcw.Comn.IEnumString)enumerator; }

        public void Dispose() { m_enumerator = null; }

        public string[] Next(int count)
        {
            if (m_enumerator == null) return new string[0];
            string[] buffer = new string[count];
            int fetched = 0;
            m_enumerator.RemoteNext(count, buffer, out fetched);
            if (fetched <= 0) return new string[0];
            string[] result = new string[fetched];
            Array.Copy(buffer, result, fetched);
            return result;
        }

        public void Skip(int count) => m_enumerator?.Skip(count);
        public void Reset() => m_enumerator?.Reset();
        public EnumString Clone()
        {
            OpcRcw.Comn.IEnumString clone = null;
            m_enumerator?.Clone(out clone);
            return new EnumString(clone);
        }
    }
}
