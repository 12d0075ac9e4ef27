using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
namespace Licensing
{
    /// <summary>
    /// Client of the online licence servers: the licence relay of the REST API plug-in server
    /// (routes license/*) and the activation website (ActivationAPI).
    /// </summary>
    public static class LicensingRestApi
    {
        /// <summary>
        /// Port of the REST API plug-in server, where a licence server given by host name is reached.
        /// </summary>
        public const int RestApiPort = 57080;
        public const int Timeout = 30000;

        /// <summary>
        /// The full address of a licence server given as a host name or an address.
        /// </summary>
        public static string GetProperEndpoint(string server)
        {
            if (IsWebsite(server))
                return ActivationAPI.BaseUri;
            if (server.Contains("://"))
                return server.TrimEnd('/');
            return "http://" + server.Trim() + ":" + RestApiPort;
        }

        public static string GetProperEndpointDescription(string server)
        {
            string endpoint = string.IsNullOrEmpty(server) ? "(none)" : GetProperEndpoint(server);
            return "OPC Expert is set up for online licensing with the licence server \"" + endpoint + "\" and is not licensed. Make sure the licence server is running and that this computer has network access to it.";
        }

        private static bool IsWebsite(string server)
        {
            return server.Contains("teldetix.com") || server.Contains("productsite.example") || server.Contains(LicenseManager.WebsiteUrl) || server == ActivationAPI.BaseUri;
        }

        public static Resources.JsonWrapper ReadServerInformation(string endpoint, ICredentials credentials)
        {
            return Resources.JsonWrapper.Parse(Request("GET", GetProperEndpoint(endpoint) + "/license/information", null, credentials));
        }

        public static DateTime? GetLastUpdateTime(string endpoint, out Exception exception)
        {
            exception = null;
            try
            {
                return JsonConvert.DeserializeObject<DateTime>(Request("GET", GetProperEndpoint(endpoint) + "/license/lastupdatetime", null));
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        public static List<LicenseContainer> GetRecentLicenseContainers(string endpoint)
        {
            return JsonConvert.DeserializeObject<List<LicenseContainer>>(Request("GET", GetProperEndpoint(endpoint) + "/license/recent", null)) ?? new List<LicenseContainer>();
        }

        /// <summary>
        /// The container the licence server holds for the request, or null when it has none.
        /// </summary>
        public static LicenseContainer ReadLicenseContainer(string endpoint, string eaf)
        {
            return JsonConvert.DeserializeObject<LicenseContainer>(Request("GET", GetProperEndpoint(endpoint) + "/license/read?eaf=" + Uri.EscapeDataString(eaf), null));
        }

        public static bool PostUpdateLicenseContainer(string endpoint, LicenseContainer container)
        {
            return JsonConvert.DeserializeObject<bool>(Request("POST", GetProperEndpoint(endpoint) + "/license/update", JsonConvert.SerializeObject(container)));
        }

        /// <summary>
        /// Submits an activation request to a licence server or to the activation website.
        /// </summary>
        public static LicenseContainer SubmitEaf(string endpoint, string eaf)
        {
            if (IsWebsite(endpoint))
                return JsonConvert.DeserializeObject<LicenseContainer>(Request("GET", ActivationAPI.CreateEafSubmissionUri(eaf), null));
            return JsonConvert.DeserializeObject<LicenseContainer>(Request("POST", GetProperEndpoint(endpoint) + "/license/add", JsonConvert.SerializeObject(new LicenseContainer() { EAF = eaf })));
        }

        /// <summary>
        /// The activated requests the activation website holds, by request.
        /// </summary>
        public static Dictionary<string, LicenseContainer> GetLicensesFromTeldeTixWebsite()
        {
            List<LicenseContainer> containers = JsonConvert.DeserializeObject<List<LicenseContainer>>(Request("GET", ActivationAPI.CreateGetActivatedEafUri(true), null)) ?? new List<LicenseContainer>();
            Dictionary<string, LicenseContainer> licenses = new Dictionary<string, LicenseContainer>();
            foreach (LicenseContainer container in containers.Where(c => !string.IsNullOrEmpty(c.EAF)))
                licenses[container.EAF] = container;
            return licenses;
        }

        private static string Request(string method, string url, string body, ICredentials credentials = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            request.Timeout = Timeout;
            if (credentials != null)
                request.Credentials = credentials;
            if (body != null)
            {
                request.ContentType = "application/json";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
