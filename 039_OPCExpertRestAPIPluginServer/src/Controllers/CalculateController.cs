using Exceptions;
using MetaDataTags;
using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    /// <summary>
    /// Applies the basic arithmetic operations (addition, subtraction, multiplication, division),
    /// Boolean operation (AND, OR, XOR, NOT), and comparison operations (equal, unequal,
    /// greater, less, greater or equal, less or equal) according to your needs and defined
    /// priority rules on values of tags from different sources (local OPC, OPC UA, OPC XML-DA,
    /// Modbus TCP, MQTT, file log, or SQL). Calls opxc.IOPCItemMgt.AddItems, opxc.IOPCItemMgt.RemoveItems,
    /// opxh.IOPCHistoryServer.IOPCHistoryServer.ReadRaw or the HdaService IOPCHistoryServer->ReadRaw method.
    /// </summary>
    public class CalculateController : RestApiController
    {
        [HttpGet]
        public object Get([FromUri]string formula = null, [FromUri]string expression = null) =>
            !string.IsNullOrEmpty(formula) ?
                RestDevice?.CalculateRequest(RequestContext, formula).WrapMetaData(Request) :
                RestDevice?.CalculateRequest(RequestContext, expression).WrapMetaData(Request);
    }
}
