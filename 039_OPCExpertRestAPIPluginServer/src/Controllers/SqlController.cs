/*
 * Passes the query string to RestDevice.SqlRequest and returns its result unwrapped.
 */
using Resources;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class SqlController : RestApiController
    {
        public object Execute(string query) => RestDevice.SqlRequest(RequestContext, query);
    }
}
