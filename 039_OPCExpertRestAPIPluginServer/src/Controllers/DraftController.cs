/*
 * Browses, reads, saves and deletes draft files through RestDevice's draft requests, wrapping each
 * result with request metadata. RestDevice must be set.
 */
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class DraftController : RestApiController
    {
        [HttpGet, Route("draft/browse")]
        public object BrowseFile(string path = "")
            => RestDevice.DraftBrowseRequest(RequestContext, path).WrapMetaData(Request);

        [HttpGet]
        public object GetFile(string name) => RestDevice.DraftReadRequest(RequestContext, name).WrapMetaData(Request);

        [HttpPost]
        public object SaveFile(string name, [FromBody]dynamic content) => RestDevice.DraftSaveRequest(RequestContext, name, (object)content).WrapMetaData(Request);

        [HttpDelete]
        public object DeleteFile(string name) => RestDevice.DraftDeleteRequest(RequestContext, name).WrapMetaData(Request);
    }
}
