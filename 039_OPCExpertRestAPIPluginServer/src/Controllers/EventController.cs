using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Gets historic data for specified tags of an OPC AE Event.
    /// </summary>
    public class EventController : RestApiController
    {
        [HttpGet]
        public object Get(string area, string server = null, string computer = "localhost")
            => RestDevice.EventRequest(RequestContext, computer, server, area);
    }
}
