using System.Web.Http;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    /// <summary>
    /// Base of every API controller: the device that answers the requests, set when the device initializes.
    /// </summary>
    public class RestApiController : ApiController
    {
        /// <summary>
        /// Key of the OWIN context in a Web API request's properties.
        /// </summary>
        public const string MS_OwinContext = "MS_OwinContext";

        public static RestDevice RestDevice { get; set; }
    }
}
