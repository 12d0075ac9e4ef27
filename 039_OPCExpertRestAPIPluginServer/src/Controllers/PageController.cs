/*
 * Reads, saves and deletes HMI pages by ID through RestDevice's page requests, wrapping each
 * result. RestDevice is used without a null check.
 */
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// HMI page controller.
    /// </summary>
    public class PageController : RestApiController
    {
        [HttpGet]
        public object GetPage(string id) => RestDevice.PageReadRequest(RequestContext, id).WrapMetaData(Request);

        [HttpPost]
        public object SavePage(string id, [FromBody]dynamic content) => RestDevice.PageSaveRequest(RequestContext, id, (object)content).WrapMetaData(Request);

        [HttpDelete]
        public object DeletePage(string id) => RestDevice.PageDeleteRequest(RequestContext, id).WrapMetaData(Request);
    }
}
