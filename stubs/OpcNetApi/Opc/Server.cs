// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc: the server base class, the factory that makes
// the remote server object for a URL, and server discovery. COM servers do not exist on this machine: a factory finds a
// class loaded in the process whose ProgId attribute or full name fits the URL, and otherwise fails as an unreachable
// server does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Opc
{
    /// <summary>What every classic server offers: locales and error texts.</summary>
    public interface IServer : IDisposable
    {
        event ServerShutdownEventHandler ServerShutdown;
        string GetLocale();
        string SetLocale(string locale);
        string[] GetSupportedLocales();
        string GetErrorText(string locale, ResultID resultID);
    }

    /// <summary>Makes the server object for a URL.</summary>
    public interface IFactory : IDisposable
    {
        IServer CreateInstance(URL url, ConnectData connectData);
    }

    /// <summary>Lists the hosts and servers of a specification.</summary>
    public interface IDiscovery : IDisposable
    {
        string[] EnumerateHosts();
        Server[] GetAvailableServers(Specification specification);
        Server[] GetAvailableServers(Specification specification, string host, ConnectData connectData);
    }

    /// <summary>
    /// Base of the factories: finds the class that serves a URL among the types loaded in the process. A type fits when
    /// its ProgId attribute or its full name equals the ProgID in the URL path, or its Guid attribute equals the CLSID
    /// in the path, and it implements the interface the caller needs.
    /// </summary>
    [Serializable]
    public class Factory : IFactory, ICloneable
    {
        public Factory() { }
        public Factory(Type systemType, bool useRemoting) { SystemType = systemType; UseRemoting = useRemoting; }

        protected Type SystemType { get; set; }
        protected bool UseRemoting { get; set; }

        public virtual void Dispose() { }
        public virtual object Clone() => MemberwiseClone();

        public virtual IServer CreateInstance(URL url, ConnectData connectData)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            Type type = FindServerType(url, SystemType ?? typeof(IServer));
            if (type == null)
                throw new ConnectFailedException("The server '" + url + "' could not be reached.");
            return (IServer)Activator.CreateInstance(type);
        }

        /// <summary>Splits the path of a URL into the ProgID and the CLSID ("ProgID/{CLSID}").</summary>
        public static void ParsePath(URL url, out string progID, out Guid clsid)
        {
            progID = null;
            clsid = Guid.Empty;
            string[] parts = (url?.Path ?? string.Empty).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (Guid.TryParse(part, out Guid g)) clsid = g;
                else if (progID == null) progID = part;
            }
        }

        /// <summary>The loaded, creatable type whose ProgId, full name or Guid fits the URL and that implements the interface.</summary>
        public static Type FindServerType(URL url, Type required)
        {
            ParsePath(url, out string progID, out Guid clsid);
            if (!IsThisMachine(url.HostName)) return null;
            foreach (Type type in LoadedTypes())
            {
                if (!type.IsClass || type.IsAbstract || !required.IsAssignableFrom(type)) continue;
                if (type.GetConstructor(Type.EmptyTypes) == null) continue;
                if (Fits(type, progID, clsid)) return type;
            }
            return null;
        }

        /// <summary>The loaded types that carry a ProgId attribute, with it, for discovery.</summary>
        public static IEnumerable<Type> ServerTypes(Type required)
        {
            return LoadedTypes().Where(t => t.IsClass && !t.IsAbstract && required.IsAssignableFrom(t) &&
                                            t.GetConstructor(Type.EmptyTypes) != null &&
                                            t.GetCustomAttributes(typeof(ProgIdAttribute), false).Length > 0);
        }

        internal static bool Fits(Type type, string progID, Guid clsid)
        {
            if (!string.IsNullOrEmpty(progID))
            {
                ProgIdAttribute attr = (ProgIdAttribute)type.GetCustomAttributes(typeof(ProgIdAttribute), false).FirstOrDefault();
                if (attr != null && string.Equals(attr.Value, progID, StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(type.FullName, progID, StringComparison.OrdinalIgnoreCase)) return true;
            }
            if (clsid != Guid.Empty)
            {
                GuidAttribute g = (GuidAttribute)type.GetCustomAttributes(typeof(GuidAttribute), false).FirstOrDefault();
                if (g != null && Guid.TryParse(g.Value, out Guid typeGuid) && typeGuid == clsid) return true;
            }
            return false;
        }

        internal static bool IsThisMachine(string host)
        {
            if (string.IsNullOrEmpty(host)) return true;
            string h = host.Trim().TrimStart('\\');
            if (h.Equals("localhost", StringComparison.OrdinalIgnoreCase) || h == "127.0.0.1" || h == "." || h == "::1") return true;
            if (h.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
            try
            {
                string dns = System.Net.Dns.GetHostName();
                if (h.Equals(dns, StringComparison.OrdinalIgnoreCase)) return true;
                foreach (var a in System.Net.Dns.GetHostAddresses(dns)) if (a.ToString() == h) return true;
            }
            catch { }
            return false;
        }

        private static IEnumerable<Type> LoadedTypes()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch { continue; }
                foreach (Type t in types) yield return t;
            }
        }
    }

    /// <summary>A classic server reached through a factory and a URL.</summary>
    [Serializable]
    public class Server : IServer, ICloneable
    {
        protected IServer m_server;
        protected IFactory m_factory;
        protected ConnectData m_connectData;
        private URL m_url;
        private string m_locale;
        private string[] m_supportedLocales;

        public Server(IFactory factory, URL url)
        {
            m_factory = factory;
            if (url != null) SetUrl(url);
        }

        public event ServerShutdownEventHandler ServerShutdown;

        /// <summary>The object the factory made for the URL, or null while not connected.</summary>
        public IServer iServer => m_server;

        public virtual string Name { get; set; }
        public virtual URL Url => m_url == null ? null : (URL)m_url.Clone();
        public virtual string Locale => m_locale;
        public virtual string[] SupportedLocales => m_supportedLocales == null ? null : (string[])m_supportedLocales.Clone();
        public virtual bool IsConnected => m_server != null;
        public string Description { get; set; }
        public string sProgId { get; set; }
        public Guid gClsid { get; set; }

        protected void SetUrl(URL url)
        {
            m_url = (URL)url.Clone();
            Factory.ParsePath(m_url, out string progID, out Guid clsid);
            sProgId = progID;
            gClsid = clsid;
            if (string.IsNullOrEmpty(Name)) Name = (m_url.HostName + "/" + progID).Trim('/');
        }

        public virtual void Connect() => Connect(m_url, null);
        public virtual void Connect(ConnectData connectData) => Connect(m_url, connectData);

        public virtual void Connect(URL url, ConnectData connectData)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (m_server != null) throw new AlreadyConnectedException();
            SetUrl(url);
            m_connectData = connectData;
            if (m_factory == null) throw new ConnectFailedException("No factory to reach '" + url + "'.");
            IServer server = m_factory.CreateInstance(url, connectData);
            m_server = server;
            m_server.ServerShutdown += OnServerShutdown;
            try
            {
                m_supportedLocales = m_server.GetSupportedLocales();
                m_locale = m_server.GetLocale();
                if (m_locale != null) SetLocale(m_locale);
            }
            catch
            {
                m_locale = CultureInfo.CurrentCulture.Name;
            }
        }

        public virtual void Disconnect()
        {
            if (m_server == null) throw new NotConnectedException();
            IServer server = m_server;
            m_server = null;
            server.ServerShutdown -= OnServerShutdown;
            server.Dispose();
        }

        public virtual void Dispose()
        {
            if (m_server != null)
            {
                try { Disconnect(); } catch { }
            }
        }

        public virtual object Clone()
        {
            Server clone = (Server)MemberwiseClone();
            clone.m_server = null;
            clone.ServerShutdown = null;
            return clone;
        }

        /// <summary>A new unconnected server for the same URL and factory.</summary>
        public virtual Server Duplicate()
        {
            Server clone = (Server)Activator.CreateInstance(GetType(), new object[] { m_factory, m_url });
            clone.m_connectData = m_connectData;
            clone.m_locale = m_locale;
            return clone;
        }

        public virtual string GetLocale()
        {
            if (m_server == null) throw new NotConnectedException();
            m_locale = m_server.GetLocale();
            return m_locale;
        }

        public virtual string SetLocale(string locale)
        {
            if (m_server == null) throw new NotConnectedException();
            m_locale = m_server.SetLocale(locale);
            return m_locale;
        }

        public virtual string[] GetSupportedLocales()
        {
            if (m_server == null) throw new NotConnectedException();
            return m_server.GetSupportedLocales();
        }

        public virtual string GetErrorText(string locale, ResultID resultID)
        {
            if (m_server == null) throw new NotConnectedException();
            return m_server.GetErrorText(locale ?? m_locale, resultID);
        }

        /// <summary>The best of the supported locales for the requested one: exact, same language, or the first.</summary>
        public string FindBestLocale(string requestedLocale) => FindBestLocale(requestedLocale, m_supportedLocales);

        public static string FindBestLocale(string requestedLocale, string[] supportedLocales)
        {
            if (supportedLocales == null || supportedLocales.Length == 0) return requestedLocale;
            foreach (string locale in supportedLocales)
                if (string.Equals(locale, requestedLocale, StringComparison.OrdinalIgnoreCase)) return locale;
            string language = (requestedLocale ?? string.Empty).Split('-')[0];
            foreach (string locale in supportedLocales)
                if (!string.IsNullOrEmpty(locale) && locale.Split('-')[0].Equals(language, StringComparison.OrdinalIgnoreCase)) return locale;
            return supportedLocales[0];
        }

        private void OnServerShutdown(string reason) => ServerShutdown?.Invoke(reason);

        protected string GetString(string name) => name;
    }

    /// <summary>Raised on connecting a server that is already connected.</summary>
    [Serializable]
    public class AlreadyConnectedException : ApplicationException
    {
        public AlreadyConnectedException() : base("The remote server is already connected.") { }
    }
}
