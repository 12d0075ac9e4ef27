// Stands in for Microsoft.Owin.Builder.AppBuilder (no registry serves Microsoft.Owin): collects the middleware that a
// startup class registers and composes it, in registration order, into one application function that ends in 404.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Builder
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<AppFunc, AppFunc>> middleware = new List<Func<AppFunc, AppFunc>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            Func<AppFunc, AppFunc> component = middleware as Func<AppFunc, AppFunc>;
            if (component == null)
                throw new ArgumentException("Middleware must be a Func<AppFunc, AppFunc>", nameof(middleware));
            this.middleware.Add(component);
            return this;
        }

        public AppFunc Build()
        {
            AppFunc app = environment =>
            {
                environment[Microsoft.Owin.OwinKeys.ResponseStatusCode] = 404;
                return Task.FromResult(0);
            };
            for (int i = middleware.Count - 1; i >= 0; i--)
                app = middleware[i](app);
            return app;
        }
    }
}
