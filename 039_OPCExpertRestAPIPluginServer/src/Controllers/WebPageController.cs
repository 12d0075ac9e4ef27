/*
 * Redirects the bare page routes "index", "trend" and "plc" to the matching .html file by
 * rewriting the current request URI. The plc action first reads its own Route attribute through
 * reflection to build the target address, and falls back to a literal rewrite.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Results;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class WebPageController : ApiController
    {
        [HttpGet]
        [Route("index")]
        public object Get()
        {
            return Redirect(RequestContext.Url.Request.RequestUri.ToString().Replace("/index", "/index.html"));
        }

        [HttpGet]
        [Route("trend")]
        public object GetTrendPage()
        {
            return Redirect(RequestContext.Url.Request.RequestUri.ToString().Replace("/trend", "/trend.html"));
        }

        [HttpGet]
        [Route("plc")]
        public object GetPLCPage()
        {
            // GetCurrentMethod returns this action, so the helper reads its Route("plc") template
            // and builds the same "/plc" to "/plc.html" rewrite.
            if (Redirect(RequestContext, MethodBase.GetCurrentMethod(), out var redirectResult))
                return redirectResult;

            return Redirect(RequestContext.Url.Request.RequestUri.ToString().Replace("/plc", "/plc.html"));
        }

        private static HttpResponseMessage ReturnPage(string content)
        {
            var response = new HttpResponseMessage {Content = new StringContent(content)};
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
            return response;
        }

        /// <summary>
        /// Returns true only when the method has a route attribute and a redirect was built. In
        /// that case result holds the redirect, and otherwise it stays null.
        /// </summary>
        private bool Redirect(HttpRequestContext context, MethodBase method, out RedirectResult result)
        {
            result = null;

            if (method != null && ReflectiveEnumerator.GetHttpRouteAttribute(method, out var route))
            {
                // With template "plc", "/plc" is replaced by "/plc.html" anywhere in the request
                // URI.
                var address = context.Url.Request.RequestUri.ToString()
                    .Replace($"/{route.Template}", $"/{route.Template}.html");
                result = Redirect(address);
            }

            return result != null;
        }
    }
}
