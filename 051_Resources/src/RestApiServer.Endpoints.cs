// The REST API plug-in server as the client finds it from the configuration of its installed
// service (HttpsPort and HttpPort in its appSettings), the endpoint URLs it answers on, and the
// JSON value batch (JFenvovo) of a set of items.
using System;
using System.Collections.Generic;
using System.Linq;
using Expert_Server_Configuration;
using Resources.Extensions;

namespace Resources
{
    public partial class RestApiServer
    {
        /// <summary>Port used when the setting is "Any": 57443 for https, 57080 for http.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, ushort>> ConfigurationPorts = new Dictionary<string, KeyValuePair<string, ushort>>
        {
            { "HttpsPort", new KeyValuePair<string, ushort>("https", 57443) },
            { "HttpPort", new KeyValuePair<string, ushort>("http", 57080) },
        };

        /// <summary>
        /// One server for each listener the service's configuration turns on (a port number, "Any"
        /// or no setting; "None" turns it off), on the host of the service's UA server URL.
        /// </summary>
        public static List<RestApiServer> GetRestApiServerFromConfiguration(System.Configuration.Configuration configuration, UAServerManager manager)
        {
            var servers = new List<RestApiServer>();
            string host = manager.ServerCreator.ServerURL.Host;
            EComputer computer = null;
            foreach (var setting in ConfigurationPorts)
            {
                // Without the setting the plug-in listens on its default port, as with "Any".
                string value = configuration.AppSettings.Settings[setting.Key]?.Value ?? "Any";
                ushort port;
                if (value == "Any")
                    port = setting.Value.Value;
                else if (!ushort.TryParse(value, out port))
                    continue;
                string url = $"{setting.Value.Key}://{host}";
                if (port != 80 && port != 443)
                    url += $":{port}";
                computer = computer ?? new EComputer(null, host);
                servers.Add(new RestApiServer(computer, url, (Dictionary<string, string>)null));
            }
            return servers;
        }

        /// <summary>True when the configuration turns on at least one REST API listener.</summary>
        public static bool GetEndPoints(System.Configuration.Configuration configuration, UAServerManager manager, out List<RestApiServer> servers)
        {
            servers = GetRestApiServerFromConfiguration(configuration, manager);
            return servers.Any();
        }

        /// <summary>
        /// The URLs the API answers on: its own, and for a server on this computer the same under
        /// the machine name, localhost and 127.0.0.1.
        /// </summary>
        public List<string> APIEndpoints
        {
            get
            {
                var endpoints = new List<string> { Url };
                if (!Uri.TryCreate(Url, UriKind.Absolute, out Uri uri))
                    return endpoints;
                string host = uri.Host.ToLower();
                if (host == "localhost" || host == "127.0.0.1" || host == Environment.MachineName.ToLower())
                {
                    foreach (string name in new[] { Environment.MachineName, "localhost", "127.0.0.1" })
                        endpoints.Add(new UriBuilder(uri) { Host = name }.Uri.ToString().TrimEnd('/'));
                }
                return endpoints.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>The items' current values as one JFenvovo batch, stamped now.</summary>
        public static JFenvovo GetFenvovoJson(List<EItem> items)
        {
            var values = items.Select(item => new JFenvovoVQT
            {
                ID = item.GetDatapoolIdentifier(),
                Value = item.Properties.Value,
                Quality = JFenvovo.GetQuality(item),
                Timestamp = JFenvovo.GetTimestamp(item.Properties.SourceTimestamp.ToUniversalTime()),
            }).ToList();
            return new JFenvovo(JFenvovo.GetTimestamp(DateTime.UtcNow), values);
        }
    }

    /// <summary>The REST API URLs of commands on items, as the client copies and opens them.</summary>
    public static class RestAPI
    {
        /// <summary>
        /// The endpoint's command with one item parameter a item (its datapool identifier); a
        /// write also carries each item's current value.
        /// </summary>
        public static string GetRestEndpoint(string endpoint, string command, List<EItem> items)
        {
            string url = endpoint.AddApiCommand(command);
            foreach (EItem item in items ?? new List<EItem>())
            {
                url = url.AddApiParameter("item", item.GetDatapoolIdentifier());
                if (command.StartsWith("write"))
                    url = url.AddApiParameter("value", item.Properties.Value);
            }
            return url;
        }
    }

    public static class RestAPIEndpointExtensions
    {
        /// <summary>"http://host:57080" with "read?" gives "http://host:57080/read?".</summary>
        public static string AddApiCommand(this string endpoint, string command)
        {
            return endpoint.TrimEnd('/') + "/" + command.TrimStart('/');
        }

        /// <summary>The URL of the REST API server that the first REST API item belongs to.</summary>
        public static bool TryGetRestApiEndpoint(this List<EItem> items, out string endpoint)
        {
            endpoint = items?.Select(i => i.Server).OfType<RestApiServer>().FirstOrDefault()?.Url;
            return !string.IsNullOrEmpty(endpoint);
        }
    }
}
