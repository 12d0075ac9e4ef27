// Stand-in for the XML-DA wrappers of the OPC Classic .NET API (OpcNetApi.Xml.dll), namespace OpcXml: the factory that
// makes the server object for an XML-DA (http) URL. No XML-DA web service is reachable here: the server object is an
// instance of a class loaded in the process whose ProgId attribute or full name fits the last part of the URL path;
// otherwise connecting fails as an unreachable server does.
using System;
using Opc;

namespace OpcXml
{
    /// <summary>Makes the server object for an XML-DA URL.</summary>
    [Serializable]
    public class Factory : Opc.Factory
    {
        public Factory() : base(typeof(Opc.Da.IServer), false) { }

        public override IServer CreateInstance(URL url, ConnectData connectData)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            string[] parts = (url.Path ?? string.Empty).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Type type = null;
            foreach (string part in parts)
            {
                URL candidate = new URL(url.Scheme + "://" + url.HostName + "/" + part);
                type = FindServerType(candidate, typeof(Opc.Da.IServer));
                if (type != null) break;
            }
            if (type == null)
                throw new System.Net.WebException("Unable to connect to the remote server '" + url + "'.", System.Net.WebExceptionStatus.ConnectFailure);
            return new Da.Server(url, (Opc.Da.IServer)Activator.CreateInstance(type));
        }
    }
}
