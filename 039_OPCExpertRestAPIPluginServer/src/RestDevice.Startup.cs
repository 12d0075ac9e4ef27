/*
 * Starts the OWIN-hosted REST web application and prepares what it needs: configuration values, a
 * listening port, an HTTPS certificate binding and the list of URLs to serve.
 * LoadConfigurationFile fills the port, timeout and flag properties either from
 * ConfigurationSettings or from an XML file, and both paths go through ParseProperty to turn text
 * into values. InitializeWebApplication then resolves the port with GetProperPort (0 means search
 * for a free port, a negative port means do not start), sets up the certificate binding with
 * InstallHttpsOnPort for HTTPS, and builds the URLs with GetEndpoints. It then starts StartupHost
 * and pings each URL. Other members log the controller routes, write API documentation, resolve
 * assemblies from embedded resources, and register URL and SSL bindings through netsh.
 */
using Microsoft.Owin.Hosting;

using Opc.Ua;

using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Web.Http.Description;
using Owin;
using System.Web.Http;
using System.Web.Http.Routing;
using System.Linq;
using System.ServiceProcess;
using PlugIn;
using Opc.Ua.Security.Certificates;
using Newtonsoft.Json;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Resolves the port to listen on. Any non-zero value, including a negative "disabled"
        /// port, is returned unchanged, while 0 starts a search upward from DefaultHttpsPort or
        /// DefaultHttpPort. Exceptions are logged and the port reached so far is returned.
        /// </summary>
        private int GetProperPort(int port, bool ssl)
        {
            try
            {
                if (port == 0)
                {
                    port = ssl ? DefaultHttpsPort : DefaultHttpPort;
                    int retry = 0;
                    while (true)
                    {
                        // Each pass tests one candidate, so up to 21 consecutive ports are checked
                        // (retry 0 through 20). For instance, if the default is taken and the next
                        // port is free, the result is the default plus one.
                        if (CheckPortAvailability(port, out _))
                        {
                            break;
                        }

                        port++;

                        if (retry >= 20)
                        {
                            break;
                        }

                        retry++;
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error occured while processing the proper port {0}", port);
                Utilities.WriteLog(e);
            }

            return port;
        }

        /// <summary>
        /// Makes sure an SSL certificate binding exists on the port and reports whether one is
        /// there afterwards. An existing binding whose NegotiateClientCertificate value is not
        /// "enabled" is deleted and rebound with its own hash and application id. An existing
        /// binding whose hash differs from the given certificate is replaced by that certificate.
        /// With no binding, the given or loaded plugin certificate is installed and bound. Bind
        /// failures only log; the final lookup decides a false result.
        /// </summary>
        private bool InstallHttpsOnPort(int port, X509Certificate2 certificate)
        {
            try
            {
                if (IsCertificateAssignedOnPort(port, out Dictionary<string, string> items))
                {
                    // If the NegotiateClientCertificate key is missing, this branch is skipped and
                    // the hash comparison below is tried instead.
                    if (items.TryGetValue("NegotiateClientCertificate", out string strnegotiation) && strnegotiation.Trim().ToLower() != "enabled")
                    {
                        // Braces are stripped from both ends of the stored application id so that
                        // only the bare GUID text is passed on.
                        string guid = items["ApplicationID"].Replace("}", string.Empty).Replace("{", string.Empty);
                        string strCertHash = items["CertificateHash"];

                        // The binding is re-created on the same port with the same hash and id, so
                        // the old one must be gone first; if deletion fails, nothing is rebound
                        // and only an error is logged.
                        if (DeleteCertificateBindOnPort(port))
                        {
                            Utilities.WriteLog("Successfully deleted existing certificate binding on port {0}", port);

                            if (BindCertificateOnPort(port, strCertHash, guid, true))
                            {
                                Utilities.WriteLog("Successfully binded plugin certificate on port {0}", port);
                            }
                            else
                            {
                                Utilities.WriteError("Could not successfully bind plugin certificate on port {0}", port);
                            }
                        }
                        else
                        {
                            Utilities.WriteError("Could not delete existing certificate binding on port {0}", port);
                        }
                    }
                    else if (certificate != null && items.TryGetValue("CertificateHash", out string existing_hash) && existing_hash.ToUpper() != certificate.GetCertHashString().ToUpper())
                    {
                        // If this delete fails, nothing is logged and the method goes on to the
                        // final check, which then still finds the old binding.
                        if (DeleteCertificateBindOnPort(port))
                        {
                            if (InstallCertificateToMachineStore(certificate))
                            {
                                Utilities.WriteLog("Successfully installed plugin certificate on LocalMachine \"{0}\"", LocalMachineName);
                                Utilities.WriteLog("Attempting to bind plugin certificate to port {0}", port);

                                // The new binding uses this device's UniqueID as the application
                                // id, not the id of the binding it replaced.
                                if (BindCertificateOnPort(port, certificate.GetCertHashString(), UniqueID.ToString(), true))
                                {
                                    Utilities.WriteLog("Successfully binded plugin certificate on port {0}", port);
                                }
                                else
                                {
                                    Utilities.WriteError("Could not successfully bind plugin certificate on port {0}", port);
                                }
                            }
                            else
                            {
                                Utilities.WriteError("Could not successfully install plugin certificate on LocalMachine \"{0}\"", LocalMachineName);
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    Utilities.WriteLog("No certificate binded on port {0}, attempting to load plugin certificate", port);

                    // LoadPluginCertificate sets PlugInCertificate, which is taken into the local
                    // parameter; only when none could be loaded does the method return false.
                    if (certificate == null)
                    {
                        LoadPluginCertificate();
                        certificate = PlugInCertificate;

                        if (certificate == null)
                        {
                            Utilities.WriteError("Could not load any certificates from \"{0}\"", CertificateDirectory);
                            return false;
                        }
                    }

                    Utilities.WriteLog("Attemping to install certificate to LocalMachine \"{0}\"", LocalMachineName);

                    if (InstallCertificateToMachineStore(certificate))
                    {
                        Utilities.WriteLog("Successfully installed plugin certificate on LocalMachine \"{0}\"", LocalMachineName);
                        Utilities.WriteLog("Attempting to bind plugin certificate to port {0}", port);

                        if (BindCertificateOnPort(port, certificate.GetCertHashString(), UniqueID.ToString(), true))
                        {
                            Utilities.WriteLog("Successfully binded plugin certificate on port {0}", port);
                        }
                        else
                        {
                            Utilities.WriteError("Could not successfully bind plugin certificate on port {0}", port);
                        }
                    }
                    else
                    {
                        Utilities.WriteError("Could not successfully install plugin certificate on LocalMachine \"{0}\"", LocalMachineName);
                        return false;
                    }
                }

                // The binding is read back after every branch, so success is judged by what is
                // actually on the port rather than by the individual install and bind results. Its
                // properties are logged for diagnosis.
                if (IsCertificateAssignedOnPort(port, out Dictionary<string, string> properties))
                {
                    Utilities.WriteLog("SSL Certificate binded on port {0}, port certificate properties are as follows:", port);

                    foreach (var prop in properties)
                    {
                        Utilities.WriteLog("{0}: {1}", prop.Key, prop.Value);
                    }
                }
                else
                {
                    Utilities.WriteError("No Certificate binded on port {0}", port);
                    return false;
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error occured while installing certificate to port {0}", port);
                Utilities.WriteLog(e);
            }

            return true;
        }

        /// <summary>
        /// Builds the URL list for the port: one URL per address from TCPNetworkInterfaces, plus
        /// localhost, the machine name and the DNS host name. A busy port only produces a warning
        /// with the owning process id, and the list is still built. If an exception occurs, the
        /// URLs gathered so far are returned.
        /// </summary>
        private List<string> GetEndpoints(int port, bool ssl)
        {
            List<string> endpoints = new List<string>();

            try
            {
                if (!CheckPortAvailability(port, out int process_id))
                {
                    Utilities.WriteError("Port {0} is being used by another application (Process ID: {1}), this may cause problems when initializing the Rest API web application, ensure the port is available", port, process_id);
                }

                foreach (string ip in TCPNetworkInterfaces())
                {
                    endpoints.Add(GetEndpoint(ssl, ip, port));
                }

                endpoints.Add(GetEndpoint(ssl, "localhost", port));
                endpoints.Add(GetEndpoint(ssl, LocalMachineName, port));
                endpoints.Add(GetEndpoint(ssl, DnsHostName, port));

                if (port == 443 || port == 80)
                {
                    foreach (string endpoint in endpoints.ToList())
                    {
                        string endpoint_with_no_port = endpoint.Replace($":{port}", string.Empty);

                        if (!endpoints.Contains(endpoint_with_no_port))
                        {
                            endpoints.Add(endpoint_with_no_port);
                        }
                    }
                }

                // Lowercasing before Distinct merges entries that differ only in letter case, such
                // as a machine name and DNS host name that match apart from capitals.
                endpoints = endpoints.Select(i => i.ToLower()).Distinct().ToList();
            }
            catch (Exception e)
            {
                Utilities.WriteLog("An error occured while starting the Web Hosting Application");
                Utilities.WriteLog(e);
            }

            return endpoints;
        }

        /// <summary>
        /// Starts StartupHost on an explicit list of URLs. proper_port is set before the try so the
        /// caller gets a value on every return path: the input port when the port is negative or
        /// the start fails, otherwise the port chosen by GetProperPort. The ref options argument is
        /// replaced by a new StartOptions, so anything the caller put in it is discarded.
        /// </summary>
        private IDisposable InitializeWebApplication(int port, bool ssl, ref StartOptions options, out int proper_port, X509Certificate2 certificate = null)
        {
            proper_port = port;

            try
            {
                if (port < 0)
                {
                    return null;
                }

                port = GetProperPort(port, ssl);
                proper_port = port;

                // The certificate binding is only touched when a certificate is passed. HTTPS with
                // a null certificate relies on whatever binding already exists on the port.
                if (ssl && certificate != null)
                {
                    InstallHttpsOnPort(port, certificate);
                }

                List<string> endpoints = GetEndpoints(port, ssl);

                options = new StartOptions()
                {
                    Port = port
                };

                foreach (string endpoint in endpoints)
                {
                    if (!options.Urls.Contains(endpoint))
                    {
                        options.Urls.Add(endpoint);
                    }
                }

                Utilities.WriteLog("Attempting to initialize with the following endpoints:");

                foreach (var url in options.Urls)
                {
                    Utilities.WriteLog("Endpoint: {0}", url);
                }

                IDisposable webapp = WebApp.Start<StartupHost>(options);

                if (webapp != null)
                {
                    Utilities.WriteImportantInfo("WebApp type is " + webapp.GetType().FullName);
                    // Each URL is pinged with PlugInCertificate, not the certificate argument. A
                    // failed ping only logs an error, and the host is still returned.
                    foreach (string endpoint in options.Urls)
                    {
                        Utilities.WriteLog("Successfully initialized server endpoint {0}", endpoint);
                        Utilities.WriteLog("Attempting to ping endpoint {0}", endpoint);

                        if (Utilities.PingTestEndpoint(endpoint, PlugInCertificate))
                        {
                            Utilities.WriteLog("Successful ping to endpoint {0}", endpoint);
                        }
                        else
                        {
                            Utilities.WriteError("Could not successfully ping endpoint {0}", endpoint);
                        }
                    }
                }
                else
                {
                    Utilities.WriteLog("Could not initialize Http Host Application");
                }

                return webapp;
            }
            catch (Exception e)
            {
                Utilities.WriteLog("An error occured while starting the Web Hosting Application");
                Utilities.WriteLog(e);
            }

            return null;
        }

        /// <summary>
        /// Starts the host without building an address list. For HTTPS it always calls
        /// InstallHttpsOnPort, even with a null certificate; in that case InstallHttpsOnPort loads
        /// the plugin certificate itself when the port has no binding. Returns null for a negative
        /// port or on an exception.
        /// </summary>
        private IDisposable InitializeWebApplicationWithDynamicEndpoints(int port, bool ssl, X509Certificate2 certificate = null)
        {
            try
            {
                if (port < 0)
                {
                    return null;
                }

                port = GetProperPort(port, ssl);

                if (ssl)
                {
                    InstallHttpsOnPort(port, certificate);
                }

                string dynamic_url = $"{(ssl ? "https" : "http")}://*:{port}";

                Utilities.WriteLog("Attempting to initialize web application with the dynamic endpoint {0}", dynamic_url);

                IDisposable webapp = WebApp.Start<StartupHost>(string.Empty);

                if (webapp != null)
                {
                    Utilities.WriteLog("Successfully initialized server endpoint {0}", dynamic_url);
                }
                else
                {
                    Utilities.WriteLog("Could not initialize Http Host Application");
                }

                return webapp;
            }
            catch (Exception e)
            {
                Utilities.WriteLog("An error occured while starting the Web Hosting Application");
                Utilities.WriteLog(e);
            }

            return null;
        }

        /// <summary>
        /// Logs one line per controller action found by reflection in the executing assembly, so
        /// the available routes and their parameters appear in the log. Methods without a GET or
        /// POST attribute are skipped. Any exception, including the one raised when no controllers
        /// are found, is logged and ends the listing.
        /// </summary>
        private void WriteOutRestApiControllerParameters()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                ICollection<RestApiController> controllers = ReflectiveEnumerator.LoadRestApiControllers(assembly);

                if (controllers == null || controllers.Count == 0)
                {
                    throw new Exception(string.Format("Found {0} controllers from assembly \"{1}\"", controllers.Count, assembly.FullName));
                }

                foreach (RestApiController controller in controllers)
                {
                    Type type = ((object)controller).GetType();
                    MethodInfo[] methods = type.GetMethods();

                    // The default route is the type name with every "Controller" removed, then
                    // lowercased, e.g. "NodesController" becomes "nodes". A Route attribute
                    // template replaces it below.
                    string controller_name = type.Name.Replace("Controller", string.Empty).ToLower();

                    foreach (MethodInfo m in methods)
                    {
                        bool get = ReflectiveEnumerator.HasHttpGetAttribute(m);
                        bool post = ReflectiveEnumerator.HasHttpPostAttribute(m);

                        if (!get && !post)
                        {
                            continue;
                        }

                        string route = controller_name;

                        if (ReflectiveEnumerator.GetHttpRouteAttribute(m, out RouteAttribute route_attribute))
                        {
                            route = route_attribute.Template.ToLower();
                        }

                        // A method carrying both attributes is labelled GET. Optional parameters
                        // show their default value, e.g. "[GET METHOD] nodes: [id(String)]
                        // [depth(Int32)=1] ".
                        string param_str = "[" + (get ? "GET" : "POST") + " METHOD] " + route + ": ";
                        ParameterInfo[] parameters = m.GetParameters();

                        foreach (ParameterInfo info in parameters)
                        {
                            if (info.IsOptional)
                            {
                                param_str += $"[{info.Name}({info.ParameterType.Name})={info.DefaultValue}] ";
                            }
                            else
                            {
                                param_str += $"[{info.Name}({info.ParameterType.Name})] ";
                            }
                        }

                        Utilities.WriteImportantInfo(param_str);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Writes the REST API documentation into a "Documentation" folder under the service
        /// directory, creating the folder when needed. RestApiDocumentationWriter receives both
        /// configured ports.
        /// </summary>
        private void WriteOutRestApiDocumentation()
        {
            try
            {
                // The current working directory is used only when ServiceDirectory is absent from
                // ConfigurationSettings and a debugger is attached. Otherwise the setting is read
                // by key, and any failure there is logged by the catch below.
                string directory = !ConfigurationSettings.ContainsKey("ServiceDirectory") && Debugger.IsAttached ? System.IO.Directory.GetCurrentDirectory() : ConfigurationSettings["ServiceDirectory"];
                directory = System.IO.Path.Combine(directory, "Documentation");

                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                RestApiDocumentationWriter writer = new RestApiDocumentationWriter(Assembly.GetExecutingAssembly(), HttpPort, HttpsPort);
                writer.Write(directory);
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// AssemblyResolve handler that tries three sources in order: an embedded resource named
        /// like the simple assembly name, a DLL file of that name relative to the current
        /// directory, and a path made from the name with dots and spaces turned into underscores.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string name = args.Name;

                if (name.Contains(","))
                {
                    name = name.Substring(0, name.IndexOf(','));
                }
                else
                {
                    name = name.Replace(".dll", string.Empty);
                }

                string dll_name = name + ".dll";

                // Serializer and satellite resource assemblies are not served here. Returning null
                // leaves their resolution to the runtime's own handling.
                if (name.Contains("XmlSerializers") || name.ToLower().Contains(".resources"))
                {
                    return null;
                }

                // Loading from bytes succeeds only when a resource entry is named exactly like the
                // simple assembly name.
                byte[] resource = ExtractResource(name);

                if (resource != null)
                {
                    return Assembly.Load(resource);
                }

                if (System.IO.File.Exists(dll_name))
                {
                    return Assembly.LoadFrom(dll_name);
                }

                // For example, "Foo.Bar Baz" becomes "Foo_Bar_Baz".
                name = name.Replace(".", "_");
                name = name.Replace(" ", "_");

                if (!string.IsNullOrEmpty(name))
                {
                    return Assembly.LoadFrom(name);
                }

                Utilities.WriteError("Assembly resolve path returned was empty from assembly argument name \"" + args.Name + "\"");
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }

            return null;
        }

        /// <summary>
        /// Reads a byte-array entry from the "Properties.Resources" resource set of the executing
        /// assembly. Lookup or cast failures are logged and give null. An empty array is also
        /// turned into null, so callers only need a null check.
        /// </summary>
        public byte[] ExtractResource(string resource)
        {
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager("Properties.Resources", Assembly.GetExecutingAssembly());

            byte[] content;

            try
            {
                content = (byte[])manager.GetObject(resource);
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error occured while extracting resource \"{0}\"", resource);
                Utilities.WriteLog(e);
                return null;
            }

            if (content == null || content.Length == 0)
            {
                return null;
            }

            return content;
        }

        /// <summary>
        /// Writes the named resource to path and returns the full path, resolving a relative path
        /// against the current directory. Null is returned when the resource is missing or empty,
        /// or when the write throws. If the file is still absent after writing, this is only logged
        /// and the path is returned.
        /// </summary>
        public string ExtractResource(string resource, string path)
        {
            byte[] content = ExtractResource(resource);

            if (content == null)
            {
                return null;
            }

            Utilities.WriteLog("Attempting to extract resource file \"{0}\"", path);

            try
            {
                System.IO.File.WriteAllBytes(path, content);
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
                return null;
            }

            if (File.Exists(path))
            {
                Utilities.WriteLog("Successfully extracted resource file \"{0}\"", path);
            }
            else
            {
                Utilities.WriteLog("Could not successfully extract resource file \"{0}\"", path);
            }

            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Logs the assembly link time reported by Utilities.GetLinkerTime, converted to UTC. Any
        /// exception is only logged.
        /// </summary>
        private void CheckBuildDate()
        {
            try
            {
                Utilities.WriteLog("Assembly build timestamp is {0} (UTC)", Utilities.GetLinkerTime(Assembly.GetExecutingAssembly()).ToUniversalTime().ToString());
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Writes a default configuration XML built from the current property values. The root
        /// element is Name without spaces, e.g. "Rest Device" gives &lt;RestDevice&gt;. It holds an
        /// Options element with ten children, each carrying a Value attribute, which
        /// LoadXmlConfiguration reads back by element name. Exceptions are swallowed, and the
        /// caller then checks whether the file exists.
        /// </summary>
        private void CreateConfigurationFile(string path)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement(Name.Replace(" ", string.Empty));
                document.AppendChild(root);

                XmlElement options = document.CreateElement("Options");

                XmlElement element = document.CreateElement("HttpsPort");
                element.SetAttribute("Value", HttpsPort.ToString());
                options.AppendChild(element);

                element = document.CreateElement("HttpPort");
                element.SetAttribute("Value", HttpPort.ToString());
                options.AppendChild(element);

                element = document.CreateElement("SubscriptionTimeout");
                element.SetAttribute("Value", SubscriptionTimeout.ToString());
                options.AppendChild(element);

                element = document.CreateElement("ReadRequestTimeout");
                element.SetAttribute("Value", ReadRequestTimeout.ToString());
                options.AppendChild(element);

                element = document.CreateElement("WriteRequestTimeout");
                element.SetAttribute("Value", WriteRequestTimeout.ToString());
                options.AppendChild(element);

                element = document.CreateElement("BrowseRequestTimeout");
                element.SetAttribute("Value", BrowseRequestTimeout.ToString());
                options.AppendChild(element);

                element = document.CreateElement("APIDebugMode");
                element.SetAttribute("Value", APIDebugMode.ToString());
                options.AppendChild(element);

                element = document.CreateElement("ServiceDirectory");
                element.SetAttribute("Value", ServiceDirectory?.ToString());
                options.AppendChild(element);

                element = document.CreateElement("AcceptCertificatesByDefault");
                element.SetAttribute("Value", AcceptCertificatesByDefault.ToString());
                options.AppendChild(element);

                element = document.CreateElement("LogHttpRequest");
                element.SetAttribute("Value", LogHttpRequest.ToString());
                options.AppendChild(element);

                root.AppendChild(options);
                document.Save(path);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads settings from the XML file, creating it from the current values first when it is
        /// absent. Only the children of the root named "Options" are read, and each of their child
        /// elements is handed to ParseProperty with its Value attribute. Load errors propagate to
        /// the caller.
        /// </summary>
        private void LoadXmlConfiguration(string path)
        {
            if (!File.Exists(path))
            {
                CreateConfigurationFile(path);
            }

            if (File.Exists(path))
            {
                Utilities.WriteLog("Loading configuration xml \"{0}\"", path);

                XmlDocument document = new XmlDocument();
                document.Load(path);

                foreach (XmlElement node in document.DocumentElement.ChildNodes)
                {
                    if (node.Name == "Options")
                    {
                        foreach (XmlElement element in node.ChildNodes)
                        {
                            ParseProperty(element.Name, element.GetAttribute("Value"));
                        }
                    }
                }
            }
            else
            {
                Utilities.WriteLog("Configuration file \"{0}\" does not exist", path);
            }
        }

        /// <summary>
        /// Converts one named setting from text and stores it; ConfigurationSettings and the XML
        /// file both go through here. Unknown names are ignored. Numeric or boolean values that
        /// fail to parse leave the property unchanged, except for the two ports.
        /// </summary>
        private void ParseProperty(string name, string value)
        {
            switch (name)
            {
                case "HttpsPort":
                    // A number above 65535 becomes 0, which means GetProperPort searches for a
                    // free port, e.g. "70000" gives 0. The HttpPortChoices.Auto text also gives 0.
                    // Any other unparsable text gives -1, which makes InitializeWebApplication
                    // return null without starting. A parsed negative number such as "-5" is kept
                    // and is treated like -1.
                    if (int.TryParse(value, out int https_port))
                    {
                        if (https_port > ushort.MaxValue)
                        {
                            HttpsPort = 0;
                        }
                        else
                        {
                            HttpsPort = https_port;
                        }
                    }
                    else if (value == HttpPortChoices.Auto)
                    {
                        HttpsPort = 0;
                    }
                    else
                    {
                        HttpsPort = -1;
                    }
                    break;
                case "HttpPort":
                    // Same rules as for HttpsPort.
                    if (int.TryParse(value, out int http_port))
                    {
                        if (http_port > ushort.MaxValue)
                        {
                            HttpPort = 0;
                        }
                        else
                        {
                            HttpPort = http_port;
                        }
                    }
                    else if (value == HttpPortChoices.Auto)
                    {
                        HttpPort = 0;
                    }
                    else
                    {
                        HttpPort = -1;
                    }
                    break;
                case "SubscriptionTimeout":
                    // Only non-negative integers are accepted; text such as "abc" or "-1" keeps
                    // the previous value.
                    if (ulong.TryParse(value, out ulong timeout))
                    {
                        SubscriptionTimeout = timeout;
                    }
                    break;
                case "ReadRequestTimeout":
                    if (ulong.TryParse(value, out ulong read_timeout))
                    {
                        ReadRequestTimeout = read_timeout;
                    }
                    break;
                case "WriteRequestTimeout":
                    if (ulong.TryParse(value, out ulong write_timeout))
                    {
                        WriteRequestTimeout = write_timeout;
                    }
                    break;
                case "BrowseRequestTimeout":
                    if (ulong.TryParse(value, out ulong browse_timeout))
                    {
                        BrowseRequestTimeout = browse_timeout;
                    }
                    break;
                case "APIDebugMode":
                    // bool.TryParse accepts "true" or "false" in any letter case; other text keeps
                    // the previous value.
                    if (bool.TryParse(value, out bool debug))
                    {
                        APIDebugMode = debug;
                    }
                    break;
                case "ServiceDirectory":
                    // Stored as given, even when empty; LoadConfigurationFile later replaces a
                    // null or empty value with GetPluginPath.
                    ServiceDirectory = value;
                    break;
                case "AcceptCertificatesByDefault":
                    if (bool.TryParse(value, out bool accept))
                    {
                        AcceptCertificatesByDefault = accept;
                    }
                    break;
                case "LogHttpRequest":
                    if (bool.TryParse(value, out bool log))
                    {
                        LogHttpRequest = log;
                    }
                    break;
                case "UnsubscribeAfterTimeout":
                    if (bool.TryParse(value, out bool unsubscribe))
                    {
                        UnsubscribeAfterTimeout = unsubscribe;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads all settings and logs the result. Entries in ConfigurationSettings take
        /// precedence: when there is at least one, the XML file is neither read nor created.
        /// LogDirectory becomes "Expert Resources" for a relative configuration path and the file's
        /// own folder for an absolute one. Errors are logged, and the properties keep whatever
        /// values were set before the failure.
        /// </summary>
        private void LoadConfigurationFile()
        {
            try
            {
                string configuration = ConfigurationFile;

                if (!Path.IsPathRooted(configuration))
                {
                    LogDirectory = "Expert Resources";
                }
                else
                {
                    LogDirectory = Path.GetDirectoryName(configuration);
                }

                Utilities.WriteLog("Initializing from {0}", LogDirectory);

                if (ConfigurationSettings.Any())
                {
                    Utilities.WriteLog("Loading configuration settings");

                    foreach (var prop in ConfigurationSettings)
                    {
                        ParseProperty(prop.Key, prop.Value);
                    }
                }
                else
                {
                    LoadXmlConfiguration(configuration);
                }

                if (string.IsNullOrEmpty(ServiceDirectory))
                {
                    ServiceDirectory = GetPluginPath();
                }

                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(HttpPort), HttpPort);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(HttpsPort), HttpsPort);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(SubscriptionTimeout), SubscriptionTimeout);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(ReadRequestTimeout), ReadRequestTimeout);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(WriteRequestTimeout), WriteRequestTimeout);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(BrowseRequestTimeout), BrowseRequestTimeout);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(APIDebugMode), APIDebugMode);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(ServiceDirectory), ServiceDirectory);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(AcceptCertificatesByDefault), AcceptCertificatesByDefault);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(LogHttpRequest), LogHttpRequest);
                Utilities.WriteLog("{0} is set to \"{1}\"", nameof(UnsubscribeAfterTimeout), UnsubscribeAfterTimeout);
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        private static string GetEndpoint(bool ssl, string address, int? port)
        {
            return $"{(ssl ? "https" : "http")}://{address}:{port}";
        }

        /// <summary>
        /// Registers the URL reservation and the SSL certificate binding for the port through
        /// netsh. Process.Start does not wait for either command and their exit codes are not read,
        /// so success is not confirmed here.
        /// </summary>
        private void SetCertificateToPort(int port, string cert_hash, string application_id)
        {
            try
            {
                Process.Start("netsh", $"http add urlacl url=https://+:{port}/ user=Everyone");

                // The hash must be non-empty and made only of hex digits, and the id must be a
                // valid GUID. This limits the values placed into the netsh arguments to those
                // characters.
                if (!Guid.TryParse(application_id, out Guid app_id) || string.IsNullOrEmpty(cert_hash) || !cert_hash.All(Uri.IsHexDigit))
                {
                    Utilities.WriteError("Invalid certificate hash or application id for port {0}", port);
                    return;
                }

                Process.Start("netsh", $"http add sslcert ipport=0.0.0.0:{port} certhash={cert_hash} appid={{{app_id}}}");
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }
    }
}
