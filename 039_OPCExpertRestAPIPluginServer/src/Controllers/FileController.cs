/*
 * Browses, reads, saves, deletes and uploads files through RestDevice's file requests, always
 * passing the extra true flag to WrapMetaData. RestDevice is used without a null check.
 */
using System.Threading.Tasks;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class FileController : RestApiController
    {
        [HttpGet, Route("file/browse")]
        public object BrowseFile(string path = "")
            => RestDevice.FileBrowseRequest(RequestContext, path).WrapMetaData(Request, true);

        [HttpGet]
        public object GetFile(string name) => RestDevice.FileReadRequest(RequestContext, name).WrapMetaData(Request, true);

        [HttpPost]
        public object SaveFile(string name, [FromBody]dynamic content) => RestDevice.FileSaveRequest(RequestContext, name, (object)content).WrapMetaData(Request, true);

        [HttpDelete]
        public object DeleteFile(string name) => RestDevice.FileDeleteRequest(RequestContext, name).WrapMetaData(Request, true);

        [HttpPut]
        public async Task<object> Upload(string name)
        {
            // The raw body is read as bytes and sent to the same FileSaveRequest that SaveFile
            // uses, so JSON content and binary uploads share one save path.
            var image = await Request.Content.ReadAsByteArrayAsync();
            return RestDevice.FileSaveRequest(RequestContext, name, image).WrapMetaData(Request, true);
        }
    }
}
