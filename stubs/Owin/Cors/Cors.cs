// Stands in for Microsoft.Owin.Cors (no registry serves it): CorsOptions.AllowAll admits any origin, method and
// header with credentials; UseCors answers preflight requests and marks the responses of the middleware after it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions { AllowAnyOrigin = true, SupportsCredentials = true };

        public bool AllowAnyOrigin { get; set; }
        public bool SupportsCredentials { get; set; }
    }
}

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder builder, CorsOptions options)
        {
            Func<AppFunc, AppFunc> middleware = next => async environment =>
            {
                OwinContext context = new OwinContext(environment);
                string origin = context.Request.GetHeader("Origin");
                if (origin == null || !options.AllowAnyOrigin)
                {
                    await next(environment);
                    return;
                }

                IDictionary<string, string[]> headers = context.Response.Headers;
                headers["Access-Control-Allow-Origin"] = new[] { options.SupportsCredentials ? origin : "*" };
                if (options.SupportsCredentials)
                    headers["Access-Control-Allow-Credentials"] = new[] { "true" };

                string requestedMethod = context.Request.GetHeader("Access-Control-Request-Method");
                if (context.Request.Method == "OPTIONS" && requestedMethod != null)
                {
                    headers["Access-Control-Allow-Methods"] = new[] { requestedMethod };
                    string requestedHeaders = context.Request.GetHeader("Access-Control-Request-Headers");
                    if (requestedHeaders != null)
                        headers["Access-Control-Allow-Headers"] = new[] { requestedHeaders };
                    context.Response.StatusCode = 200;
                    return;
                }
                await next(environment);
            };
            return builder.Use(middleware);
        }
    }
}
