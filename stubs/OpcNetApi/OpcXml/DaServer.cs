// Stand-in for the XML-DA wrappers of the OPC Classic .NET API (OpcNetApi.Xml.dll), namespace OpcXml.Da: the wrapper of
// an XML-DA server, passing every call on to the server object found for the URL.
using System;
using Opc;
using Opc.Da;

namespace OpcXml.Da
{
    /// <summary>An XML-DA server reached through the factory.</summary>
    public class Server : OpcCom.Da20.Server
    {
        public Server(URL url, Opc.Da.IServer server) : base(url, server) { }
    }

    /// <summary>A list of values to write, as an XML-DA write request carries them.</summary>
    [Serializable]
    public class ItemValueList : System.Collections.Generic.List<ItemValue>
    {
    }
}
