/*
 * Exposes two GET read actions. One reads an existing subscription by its identifier. The other
 * reads items, paths or branches directly. Both pass their arguments to the shared device and wrap
 * the result with request metadata.
 */
using System.Collections.Generic;
using System.Web.Http;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class ReadController : RestApiController
    {
        [HttpGet]
        public object ReadSubscription(string subscription, bool valuesOnly = false, bool values_only = false,
            string computer = "localhost", bool? exception = null)
        {
            // Both spellings of the values-only flag are accepted, and setting either one is
            // enough, so valuesOnly=false with values_only=true still asks for values only.
            return
                RestDevice?.ReadRequestBySubscription(RequestContext, subscription, valuesOnly || values_only,
                    computer.ToProperComputer(), exception).WrapMetaData(Request);
        }

        [HttpGet]
        public object ReadItems([FromUri]List<string> item, [FromUri]List<string> path, [FromUri]List<string> branch,
            string separator = "->", string computer = "localhost", string server = null, bool valuesOnly = false,
            int rate = 1000, bool poll = false, bool vqt = false)
        {
            // The vqt flag and valuesOnly are merged into one flag in the same argument position,
            // so either query option enables it.
            return RestDevice?.ReadRequest(RequestContext, item.ConcreteDistinct(), path, branch, separator,
                computer.ToProperComputer(), server, vqt || valuesOnly, rate, poll).WrapMetaData(Request);
        }
    }
}
