// Stands in for the Owin package's IAppBuilder (no registry serves it): the builder a startup class's
// Configuration(IAppBuilder) method receives. Middleware is a Func<AppFunc, AppFunc> in this stand-in.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}
