using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Http;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    /// <summary>
    /// Writes the API's reference: one line per action of each controller, with its HTTP method, its URL on the
    /// HTTP and HTTPS ports and its parameters.
    /// </summary>
    public class RestApiDocumentationWriter
    {
        private readonly Assembly m_assembly;
        private readonly int m_http_port;
        private readonly int m_https_port;

        public RestApiDocumentationWriter(Assembly assembly, int http_port, int https_port)
        {
            m_assembly = assembly;
            m_http_port = http_port;
            m_https_port = https_port;
        }

        public void Write(string directory)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Rest API (HTTP port " + m_http_port + ", HTTPS port " + m_https_port + ")");
            foreach (RestApiController controller in ReflectiveEnumerator.LoadRestApiControllers(m_assembly).OrderBy(c => c.GetType().Name))
            {
                Type type = controller.GetType();
                string name = type.Name.Replace("Controller", string.Empty).ToLower();
                text.AppendLine();
                text.AppendLine(name);
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    bool get = ReflectiveEnumerator.HasHttpGetAttribute(method);
                    bool post = ReflectiveEnumerator.HasHttpPostAttribute(method);
                    if (!get && !post)
                        continue;
                    string route = ReflectiveEnumerator.GetHttpRouteAttribute(method, out RouteAttribute attribute) ? attribute.Template.ToLower() : name;
                    string parameters = string.Join("&", method.GetParameters().Select(p => p.IsOptional ? $"[{p.Name}={p.DefaultValue}]" : $"{p.Name}=<{p.ParameterType.Name}>"));
                    text.AppendLine($"  {(get ? "GET " : "POST")} http://localhost:{m_http_port}/{route}?{parameters}   https://localhost:{m_https_port}/{route}?{parameters}");
                }
            }
            File.WriteAllText(Path.Combine(directory, "Rest API.txt"), text.ToString());
        }
    }
}
