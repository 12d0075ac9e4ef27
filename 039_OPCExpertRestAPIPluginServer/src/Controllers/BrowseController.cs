/*
 * Exposes tree browsing of OPC address spaces as GET actions that pass route and query values to
 * RestDevice.BrowseRequest. It also has per-protocol server-listing routes that are not
 * implemented. The three browse actions differ in which of identifier and path they fill, the
 * other being an empty string, and in which options the caller may override.
 */
using Resources;
using System;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class BrowseController : RestApiController
    {
        [HttpGet]
        public object BrowseRoot() =>
            RestDevice?.BrowseRequest(RequestContext, "localhost", string.Empty, string.Empty, false, "->", string.Empty, -1, true).WrapMetaData(Request);

        [HttpGet]
        public object BrowseByPath(string path, string computer = "localhost",
            string separator = "->", string filter = null, bool read = true) =>
            RestDevice?.BrowseRequest(RequestContext, computer.ToProperComputer(), string.Empty, path,
            false, separator, filter, -1, read).WrapMetaData(Request);

        [HttpGet]
        public object BrowseByIdentifier(string id, string computer = "localhost",
            bool deep = false, string separator = "->", string filter = null, int max = -1, bool read = true) =>
            RestDevice?.BrowseRequest(RequestContext, computer.ToProperComputer(), id, string.Empty,
            deep, separator, filter, max, read).WrapMetaData(Request);

        [HttpGet, Route("browse/da")]
        public object BrowseDaServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/hda")]
        public object BrowseHdaServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/ae")]
        public object BrowseAeServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/ac")]
        public object BrowseAcServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/ua")]
        public object BrowseUaServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/mqtt")]
        public object BrowseMqttServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);

        [HttpGet, Route("browse/modbus")]
        public object BrowseModbusServers(string computer = "localhost", int max = -1) =>
            new NotImplementedException().WrapMetaData(Request);
    }
}
