using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http.Controllers;
using System.Xml.Serialization;
using Logging;
using Microsoft.Owin;
using Resources;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public static class Utilities
    {
        public static Debugging.LogTracker Logger;
        private static string ArchiveLogPath;

        public static bool XmlTryParse<T>(string xml, out T result)
        {
            result = default(T);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(xml))
                {
                    result = (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #region Common Logger Functions
        public static DateTime GetLinkerTime(System.Reflection.Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            const int cPeHeaderOffset = 60;
            const int cLinkerTimestampOffset = 8;

            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, cPeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + cLinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
        }

        public static void InitializeLogTracker(string logpath, string name)
        {
            string guid = Guid.NewGuid().ToString().Substring(0, 8);
            Logger = LogManager.GetLogger(name + guid);
            Logger.Initialize(logpath, string.Format("{0} Logging.{1}", name, guid));
        }

        public static void WriteLog(Exception exception)
        {
            if (Logger == null) return;
            Logger.WriteError(string.Format("{0} - {1} : {2}",
                new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name, exception.GetType().Name, exception.ToString()));
        }

        public static void WriteLog(string format, params object[] obj)
        {
            Logger?.WriteInfo((obj == null || obj.Length == 0 ? format : string.Format(format, obj)));
            Console.WriteLine(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
        }

        public static void WriteError(string format, params object[] obj)
        {
            Logger?.WriteError((obj == null || obj.Length == 0 ? format : string.Format(format, obj)));
            Console.WriteLine(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
        }

        public static void WriteImportantInfo(string format, params object[] obj)
        {
            Logger?.WriteImportantInfo((obj == null || obj.Length == 0 ? format : string.Format(format, obj)));
            Console.WriteLine(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
        }

        /// <summary>
        /// Logs a request with the client's address taken from the OWIN context.
        /// </summary>
        public static void LogHttpRequest(HttpRequestMessage request, OwinContext owin)
        {
            WriteLog("[{0}] {1} from {2}:{3}", request.Method, request.RequestUri, owin.Request.RemoteIpAddress, owin.Request.RemotePort);
        }

        public static void LogHttpRequest(HttpRequestContext context)
        {
            WriteLog("[{0}] {1} from {2}", context.Url.Request.Method, context.Url.Request.RequestUri, context.IsLocal ? "local client" : "remote client");
        }
        #endregion

        #region Archive log
        /// <summary>
        /// Sets the folder of the archive log, where posted archive data is kept one JSON line per post.
        /// </summary>
        public static void InitializeArchiveLog(string path)
        {
            ArchiveLogPath = path;
        }

        /// <summary>
        /// Appends the posted object to the day's archive log; false when no archive log is set or the write fails.
        /// </summary>
        public static object ArchiveLog(this HttpRequestContext context, object obj)
        {
            if (string.IsNullOrEmpty(ArchiveLogPath)) return false;
            try
            {
                string line = DateTime.Now.ToString("o") + "\t" + Newtonsoft.Json.JsonConvert.SerializeObject(obj) + Environment.NewLine;
                File.AppendAllText(Path.Combine(ArchiveLogPath, "Archive " + DateTime.Now.ToString("yyyy-MM-dd") + ".log"), line);
                return true;
            }
            catch (Exception e)
            {
                WriteLog(e);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The browse answer for resources: each as its JSON class (computer, server, branch, item), with the contents
        /// of branches when deep, and at most max_count entries when max_count is not negative.
        /// </summary>
        public static List<JResource> CreateResourceContainer(List<Resource> resources, bool deep, int max_count)
        {
            var container = new List<JResource>();
            foreach (Resource resource in resources ?? new List<Resource>())
            {
                if (max_count >= 0 && container.Count >= max_count) break;
                container.Add(resource is EItem item ? new JItem(item)
                    : resource is EBranch branch ? new JBranch(branch)
                    : resource is EServer server ? new JServer(server)
                    : resource is EComputer computer ? new JComputer(computer)
                    : new JResource(resource));
                if (deep && resource is EBranch sub)
                    container.AddRange(CreateResourceContainer(sub.Browse(), true, max_count < 0 ? -1 : max_count - container.Count));
            }
            return container;
        }

        /// <summary>
        /// True when the endpoint answers an HTTP request (any status); a listener on every address is tried on localhost.
        /// </summary>
        public static bool PingTestEndpoint(string endpoint, X509Certificate2 certificate)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(endpoint.Replace("://+", "://localhost").Replace("://*", "://localhost"));
                request.Timeout = 10000;
                if (certificate != null && endpoint.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    request.ClientCertificates.Add(certificate);
                using (request.GetResponse()) return true;
            }
            catch (WebException e) when (e.Response != null)
            {
                e.Response.Dispose();
                return true;
            }
            catch (Exception e)
            {
                WriteLog(e);
                return false;
            }
        }
    }
}
