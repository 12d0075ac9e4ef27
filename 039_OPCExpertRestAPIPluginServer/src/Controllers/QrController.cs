/*
 * Turns text into a QR code through RestDevice.QrRequest, defaulting to error-correction level H,
 * version -1 and 4 pixels. The call passes pixels before version.
 */
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;
using System.Web.Http;
using QRCoder;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class QrController : RestApiController
    {
        [HttpGet]
        public object ConvertToQRCode(string text, QRCodeGenerator.ECCLevel level = QRCodeGenerator.ECCLevel.H, int version = -1, int pixels = 4)
            => RestDevice.QrRequest(RequestContext, text, level, pixels, version).WrapMetaData(Request);
    }
}
