using System.Collections.Generic;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Creates a bridge from OPC XML-DA or OPC DA Node A to another OPC XML-DA or OPC DA Node B.
    /// </summary>
    public class BridgeController : RestApiController
    {
        [HttpGet]
        public object Get([FromUri] List<string> source, [FromUri] List<string> destination,
            string computer = "localhost", string server = null, string separator = "->", int rate = 1000)
            => RestDevice
                ?.BridgeRequest(RequestContext,
                  computer.ToProperComputer(),
                  server,
                  source.ConcreteDistinct(), destination.ConcreteDistinct(),
                  separator, rate)
                  .WrapMetaData(Request);
    }
}
