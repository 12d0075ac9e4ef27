/*
 * Performs a blocking HTTP GET and returns the whole response body as a string, presenting a
 * client certificate if one is given. timeout is in milliseconds, and an error status or a timeout
 * surfaces as an exception from GetResponse.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace LiteInterfaces.Web
{
    public class Rest
    {
        public static string Get(string api, X509Certificate2 certificate = null, int timeout = 30000, string content_type = "application/json")
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(api);
            if (certificate != null)
            {
                httpWebRequest.ClientCertificates = new X509CertificateCollection() { certificate };
            }
            httpWebRequest.Method = "GET";
            httpWebRequest.Timeout = timeout;
            httpWebRequest.ContentType = content_type;
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                // Reads the body to its end using StreamReader's default encoding detection.
                using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    var value = streamReader.ReadToEnd();
                    return value;
                }
            }

        }
    }
}
