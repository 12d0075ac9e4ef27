/*
 * Reads current values of items, browse paths or branches through RestDevice.ReadRequest. Only the
 * item list is deduplicated and the computer name is normalised. The result is wrapped with the
 * extra true flag.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Calls opxc.IOPCItemMgt.AddItems, opxc.IOPCItemMgt.RemoveItems, opxc.IOPCItemIO.Read,
    /// or the HdaService IOPCHistoryServer->ReadRaw method.
    /// </summary>
    public class PollController : RestApiController
    {
        [HttpGet]
        public object Get([FromUri] List<string> item, [FromUri] List<string> path, [FromUri] List<string> branch,
            string separator = "->", string computer = "localhost", string server = null, bool valuesOnly = false, int rate = 1000)
        {
            // Fixed to true, so this endpoint always asks ReadRequest to wait, and callers cannot
            // turn it off.
            bool wait = true;
            return RestDevice
                ?.ReadRequest(RequestContext, item.ConcreteDistinct(), path, branch, separator, computer.ToProperComputer(), server, valuesOnly, rate, wait)
                .WrapMetaData(Request, true);
        }
    }
}
