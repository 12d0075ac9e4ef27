/*
 * Bridged server base whose constructor ignores the server list and uses a fixed name.
 */
using LiteInterfaces;
using Opc.Da;
using System.Collections.Generic;


namespace Resources
{
	internal abstract class EBridgedServer : EServer
	{
		public EBridgedServer(Resource parent, List<EServer> servers) : base(parent, "Test Name")
		{
		}
	}
}
