using System;
using System.IO;
using System.Net;
using System.Text;

namespace Resources
{
    /// <summary>
    /// HTTP access to the REST API plug-in server: each call returns the server's JSON envelope
    /// (JsonWrapper). Failures throw the WebException of the request.
    /// </summary>
    public class RestWebClient
    {
        public string BaseUrl { get; }

        public RestWebClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
        }

        /// <summary>
        /// GET of a query relative to the server, such as "read?item=a".
        /// </summary>
        public JsonWrapper GetRequest(string query, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + query);
            request.Method = "GET";
            request.Timeout = timeout;
            request.ContentType = "application/json";
            return ReadResponse(request);
        }

        /// <summary>
        /// POST of a body to a full URL; a string body is sent as it is, any other object as JSON.
        /// </summary>
        public static JsonWrapper PostRequestStatic(string url, object body, string contentType = "application/json")
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            byte[] data = Encoding.UTF8.GetBytes(body as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(body));
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            return ReadResponse(request);
        }

        private static JsonWrapper ReadResponse(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JsonWrapper.Parse(reader.ReadToEnd());
        }
    }

    public static class RestAPIConcreteExtensions
    {
        /// <summary>
        /// Appends name=value to a query: "read?" with ("item", "a") gives "read?item=a", a second
        /// parameter is joined with '&amp;'. Values are escaped; bools are written in lower case.
        /// </summary>
        public static string AddApiParameter(this string query, string name, object value)
        {
            string text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            string separator = query.EndsWith("?") || query.EndsWith("&") ? "" : query.Contains("?") ? "&" : "?";
            return query + separator + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(text ?? "");
        }
    }
}
