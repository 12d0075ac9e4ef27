/*
 * Both permission checks answer with a wrapped NotImplementedException instead of throwing it. The
 * overload taking a username and password ignores them.
 */
using System;
using System.Web;
using System.Web.Http;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;

namespace OPC_Expert_Rest_API_Plugin_Server.HMI
{
    public class PermissionController : RestApiController
    {
        [HttpGet]
        public object CheckPermission()
        {
            return new NotImplementedException().WrapMetaData(Request);
        }

        [HttpGet]
        public object CheckPermission(string username, string password)
        {
            return new NotImplementedException().WrapMetaData(Request);
        }
    }
}
