/*
 * Exposes historical reads of items or browse paths through RestDevice: a general endpoint,
 * processed and raw variants, and a settings lookup. Item and path lists pass through
 * ConcreteDistinct and the computer name is normalised before each call. A missing start becomes
 * ten minutes before the server's local clock, while end and at stay null when absent.
 */
using Resources;
using System;
using System.Collections.Generic;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Gets historic data for specified tags.
    /// Calls opxh.IOPCHistoryServer.IOPCHistoryServer.ReadRaw or
    /// the HdaService IOPCHistoryServer->ReadRaw method.
    /// </summary>
    public class HistoryController : RestApiController
    {
        /// <summary>
        /// With no start, a request at 12:00 server local time reads from 11:50. Max defaults to
        /// 1000 and aggregate to 2341. Options are passed in HistoryRequest's own parameter order,
        /// which differs from this signature's.
        /// </summary>
        [HttpGet]
        public object Get([FromUri] List<string> item, [FromUri] List<string> path,
            DateTime? start = default, DateTime? end = default, DateTime? at = default,
            long span = 0, bool processed = true, int max = 1000, uint aggregate = 2341u,
            bool unlimited_values = false, bool return_bounds = false, bool slope_extrapolation = false,
            string computer = "localhost", string server = null, string separator = "->")
            => RestDevice?.HistoryRequest(RequestContext,
                item.ConcreteDistinct(), path.ConcreteDistinct(), separator, computer.ToProperComputer(), server,
                start ?? DateTime.Now.AddMinutes(-10), end, at, processed, max, aggregate,
                unlimited_values, span, return_bounds, slope_extrapolation).WrapMetaData(Request, true);

        /// <summary>
        /// Processed reads take no processed, return_bounds or unlimited options.
        /// </summary>
        [HttpGet, Route("history/processed")]
        public object Processed([FromUri] List<string> item, [FromUri] List<string> path,
            DateTime? start = default, DateTime? end = default, DateTime? at = default,
            long span = 0, int max = 1000, uint aggregate = 2341u,
            bool slope_extrapolation = false,
            string computer = "localhost", string server = null, string separator = "->")
            => RestDevice?.HistoryRequestProcessed(RequestContext,
                item.ConcreteDistinct(), path.ConcreteDistinct(), separator, computer.ToProperComputer(), server,
                start ?? DateTime.Now.AddMinutes(-10), end, at, span, max, aggregate,
                slope_extrapolation).WrapMetaData(Request, true);

        [HttpGet, Route("history/raw")]
        public object Raw([FromUri] List<string> item, [FromUri] List<string> path,
            DateTime? start = default, DateTime? end = default, DateTime? at = default,
            long span = 0, int max = 1000, bool return_bounds = false,
            bool unlimited_values = false, bool unlimited = false,
            string computer = "localhost", string server = null, string separator = "->")
        {
            // Either flag turns unlimited on, and only the merged value reaches HistoryRequestRaw.
            unlimited = unlimited || unlimited_values;

            return RestDevice?.HistoryRequestRaw(RequestContext,
                item.ConcreteDistinct(), path.ConcreteDistinct(), separator, computer.ToProperComputer(), server,
                start ?? DateTime.Now.AddMinutes(-10), end, at, span, max,
                return_bounds, unlimited).WrapMetaData(Request, true);
        }

        /// <summary>
        /// Returns the settings result as is, without metadata wrapping.
        /// </summary>
        [HttpGet, Route("history/settings")]
        public object GetSettings() => RestDevice?.HistorySettingsRequest(RequestContext);
    }
}
