/*
 * Forwards an earliest-found query for items or browse paths to RestDevice.EarliestFoundRequest
 * and wraps the result. Items pass through ConcreteDistinct while paths go through unchanged, and
 * the computer name is normalised. A null RestDevice makes the action return null.
 */
using Resources;
using System.Collections.Generic;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Calls opxh.IOPCHistoryServer.IOPCHistoryServer.GetHistoryCapabilities or
    /// the HdaService IOPCHistoryServer->GetHistoryCapabilities method.
    /// </summary>
    public class EarliestFoundController : RestApiController
    {
        [HttpGet]
        public object Get([FromUri] List<string> item, [FromUri] List<string> path,
            string separator = "->", string computer = "localhost", string server = null)
            => RestDevice
                ?.EarliestFoundRequest(RequestContext, item.ConcreteDistinct(), path, separator, computer.ToProperComputer(), server)
                .WrapMetaData(Request);
    }
}
