/*
 * Connects to or disconnects from a named computer through RestDevice, normalising the name with
 * ToProperComputer first. Username and password default to null and are passed on unchanged. If
 * RestDevice is null, either action returns null.
 */
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Connect under current OPC Expert credentials to the specified node.
    /// </summary>
    public class ConnectController : RestApiController
    {
        [HttpGet]
        public object Get(string computer = "localhost", string username = null, string password = null) =>
            RestDevice?.ConnectRequest(RequestContext, computer.ToProperComputer(), username, password).WrapMetaData(Request);

        [HttpGet, Route("disconnect")]
        public object Disconnect(string computer = "localhost") =>
            RestDevice?.DisconnectRequest(RequestContext, computer.ToProperComputer()).WrapMetaData(Request);
    }
}
