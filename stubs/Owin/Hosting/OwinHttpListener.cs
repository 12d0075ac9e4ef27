// Stands in for Microsoft.Owin.Host.HttpListener (no registry serves it): takes each request from an HttpListener,
// hands it to the OWIN application as an environment dictionary with a buffered response body, then writes the
// status, headers and body back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    internal sealed class OwinHttpListener : IDisposable
    {
        private readonly AppFunc application;
        private readonly HttpListener listener = new HttpListener();
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public OwinHttpListener(AppFunc application, IEnumerable<string> urls)
        {
            this.application = application;
            foreach (string url in urls)
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Task.Run(AcceptRequests);
        }

        private async Task AcceptRequests()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening || stopping.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                Task handled = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                Dictionary<string, string[]> requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                foreach (string name in request.Headers.AllKeys)
                    requestHeaders[name] = request.Headers.GetValues(name);
                Dictionary<string, string[]> responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                MemoryStream responseBody = new MemoryStream();

                Dictionary<string, object> environment = new Dictionary<string, object>(StringComparer.Ordinal)
                {
                    [OwinKeys.RequestMethod] = request.HttpMethod,
                    [OwinKeys.RequestScheme] = request.Url.Scheme,
                    [OwinKeys.RequestPathBase] = "",
                    [OwinKeys.RequestPath] = Uri.UnescapeDataString(request.Url.AbsolutePath),
                    [OwinKeys.RequestQueryString] = request.Url.Query.TrimStart('?'),
                    [OwinKeys.RequestHeaders] = requestHeaders,
                    [OwinKeys.RequestBody] = request.InputStream,
                    [OwinKeys.CallCancelled] = stopping.Token,
                    [OwinKeys.ResponseHeaders] = responseHeaders,
                    [OwinKeys.ResponseBody] = responseBody,
                    [OwinKeys.RemoteIpAddress] = request.RemoteEndPoint?.Address.ToString(),
                    [OwinKeys.RemotePort] = request.RemoteEndPoint?.Port.ToString(),
                    [OwinKeys.LocalIpAddress] = request.LocalEndPoint?.Address.ToString(),
                    [OwinKeys.LocalPort] = request.LocalEndPoint?.Port.ToString(),
                    [OwinKeys.IsLocal] = request.IsLocal,
                    ["owin.Version"] = "1.0",
                };
                if (request.IsSecureConnection)
                {
                    var certificate = request.GetClientCertificate();
                    if (certificate != null)
                        environment[OwinKeys.ClientCertificate] = certificate;
                }

                await application(environment).ConfigureAwait(false);

                OwinResponse owinResponse = new OwinResponse(environment);
                response.StatusCode = owinResponse.StatusCode;
                if (!string.IsNullOrEmpty(owinResponse.ReasonPhrase))
                    response.StatusDescription = owinResponse.ReasonPhrase;
                foreach (KeyValuePair<string, string[]> header in responseHeaders)
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        response.ContentType = header.Value.FirstOrDefault();
                    else
                        foreach (string value in header.Value)
                            response.Headers.Add(header.Key, value);
                }
                response.ContentLength64 = responseBody.Length;
                if (request.HttpMethod != "HEAD")
                    responseBody.WriteTo(response.OutputStream);
            }
            catch (Exception)
            {
                try
                {
                    response.StatusCode = 500;
                }
                catch (InvalidOperationException)
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            stopping.Cancel();
            listener.Stop();
            listener.Close();
        }
    }
}
