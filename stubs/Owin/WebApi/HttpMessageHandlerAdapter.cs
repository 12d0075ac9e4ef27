// Stands in for Microsoft.AspNet.WebApi.Owin (System.Web.Http.Owin and the UseWebApi extension), which the registry
// does not serve: turns the OWIN request into an HttpRequestMessage for the registry's ASP.NET Web API HttpServer,
// with the OwinContext under "MS_OwinContext", the client certificate and the is-local flag, and copies the answer
// back. A request that matches no route goes on to the next middleware.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Http.Owin;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class HttpMessageHandlerAdapter
    {
        public const string OwinContextKey = "MS_OwinContext";

        private readonly HttpMessageInvoker invoker;

        public HttpMessageHandlerAdapter(HttpConfiguration configuration)
        {
            invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
        }

        public async Task Invoke(IDictionary<string, object> environment, AppFunc next)
        {
            OwinContext context = new OwinContext(environment);
            OwinRequest owinRequest = context.Request;

            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
            {
                request.Content = new StreamContent(owinRequest.Body ?? System.IO.Stream.Null);
                foreach (KeyValuePair<string, string[]> header in owinRequest.Headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);

                request.Properties[OwinContextKey] = context;
                bool isLocal = environment.TryGetValue(OwinKeys.IsLocal, out object local) && local is bool && (bool)local;
                request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => isLocal);
                if (environment.TryGetValue(OwinKeys.ClientCertificate, out object certificate) && certificate is X509Certificate2)
                    request.Properties[HttpPropertyKeys.ClientCertificateKey] = certificate;

                using (HttpResponseMessage response = await invoker.SendAsync(request, owinRequest.CallCancelled))
                {
                    if ((int)response.StatusCode == 404 && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                    {
                        await next(environment);
                        return;
                    }

                    OwinResponse owinResponse = context.Response;
                    owinResponse.StatusCode = (int)response.StatusCode;
                    owinResponse.ReasonPhrase = response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
                    if (response.Content != null)
                    {
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                            owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
                        await response.Content.CopyToAsync(owinResponse.Body);
                    }
                }
            }
        }
    }
}

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            HttpMessageHandlerAdapter adapter = new HttpMessageHandlerAdapter(configuration);
            Func<AppFunc, AppFunc> middleware = next => environment => adapter.Invoke(environment, next);
            return builder.Use(middleware);
        }
    }
}
