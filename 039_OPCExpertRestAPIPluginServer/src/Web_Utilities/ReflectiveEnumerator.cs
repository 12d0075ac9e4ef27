using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    /// <summary>
    /// Finds the API controllers of an assembly and the HTTP attributes of their actions.
    /// </summary>
    public static class ReflectiveEnumerator
    {
        public static ICollection<RestApiController> LoadRestApiControllers(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(RestApiController).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (RestApiController)Activator.CreateInstance(t))
                .ToList();
        }

        public static bool HasHttpGetAttribute(MethodInfo method) => method.GetCustomAttributes(typeof(HttpGetAttribute), true).Any();

        public static bool HasHttpPostAttribute(MethodInfo method) => method.GetCustomAttributes(typeof(HttpPostAttribute), true).Any();

        public static bool GetHttpRouteAttribute(MethodBase method, out RouteAttribute route)
        {
            route = method.GetCustomAttributes(typeof(RouteAttribute), true).OfType<RouteAttribute>().FirstOrDefault();
            return route != null;
        }
    }
}
