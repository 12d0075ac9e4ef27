/*
 * Passes a method name and its argument list from the query string to RestDevice.ExpertRequest and
 * wraps the result. If RestDevice is null, the action returns null.
 */
using System.Collections.Generic;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Executes an OPC Expert .Net function.
    /// </summary>
    public class ExpertController : RestApiController
    {
        [HttpGet]
        public object Get([FromUri] string method, [FromUri]List<string> args) =>
            RestDevice?.ExpertRequest(RequestContext, method, args).WrapMetaData(Request);
    }
}
