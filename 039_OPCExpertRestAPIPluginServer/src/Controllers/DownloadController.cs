/*
 * Returns RestDevice.OPCExpertVersion wrapped with request metadata, reading RestDevice without a
 * null check, so it must be set.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class DownloadController : RestApiController
    {
        public object GetVersion()
            => RestDevice.OPCExpertVersion.WrapMetaData(Request);
    }
}
