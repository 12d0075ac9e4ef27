/*
 * Asks RestDevice to ping a normalised computer name, by default with SSL on port 443 and a
 * timeout of 10000, and wraps the result.
 */
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class PingController : RestApiController
    {
        [HttpGet]
        public object Ping(string computer = "localhost", bool ssl = true, ushort port = 443, int timeout = 10000)
            => RestDevice?.PingRequest(RequestContext, computer.ToProperComputer(), ssl, port, timeout).WrapMetaData(Request);
    }
}
