/*
 * Exposes a GET endpoint that passes requested item IDs, browse paths and options to the shared
 * device's properties request and wraps the result with metadata taken from the request.
 */
using System.Collections.Generic;
using System.Web.Http;
using Resources;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class PropertiesController : RestApiController
    {
        [HttpGet]
        public object GetProperties([FromUri]List<string> item, [FromUri]List<string> path,
            string property = null, string computer = "localhost", string server = null, bool read = false,
            string separator = "->")
        {
            // If RestDevice is null, the ?. operator short-circuits the whole chain, so
            // WrapMetaData is skipped and the action returns null.
            return RestDevice?.PropertiesRequest(RequestContext, item.ConcreteDistinct(), path, property,
                computer.ToProperComputer(), server, read, separator).WrapMetaData(Request);
        }
    }
}
