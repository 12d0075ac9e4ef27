/*
 * Saves uploaded images and image content through RestDevice. A PUT stores the raw body bytes
 * under the given file name, and two POST overloads forward a string dictionary to
 * ImageSaveRequest.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class ImageController : RestApiController
    {
        [HttpPut]
        public async Task<object> Upload(string file)
        {
            var image = await Request.Content.ReadAsByteArrayAsync();
            return RestDevice.FileSaveRequest(RequestContext, file, image).WrapMetaData(Request);
        }

        [HttpPost]
        public object GetPage([FromBody] Dictionary<string, string> content)
            => RestDevice.ImageSaveRequest(RequestContext, content["FileName"], content).WrapMetaData(Request);

        [HttpPost]
        public object GetPage(string file, [FromBody] Dictionary<string, string> content)
            => RestDevice.ImageSaveRequest(RequestContext, file, content).WrapMetaData(Request);
    }
}
