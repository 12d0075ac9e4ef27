/*
 * Bundles a ProgID, a service name and a Utilities.ServerInfo into one value, all three set
 * together by the constructor.
 */
using System.ComponentModel.Design;
using System.Security;
using System.Xml.Serialization;

namespace CommonInterfaces
{
	public struct UAServerInfo
	{
		public string ProgID
		{
			get; set;
		}
		public string ServiceName
		{
			get; set;
		}
		public Utilities.ServerInfo ComServerInfo
		{
			get; set;
		}

		public UAServerInfo(string progid, string service_name, Utilities.ServerInfo com_server)
		{
			this.ProgID = progid;
			this.ServiceName = service_name;
			this.ComServerInfo = com_server;
		}
	}
}
