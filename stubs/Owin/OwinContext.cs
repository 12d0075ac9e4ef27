// Stands in for Microsoft.Owin's OwinContext, OwinRequest, OwinResponse and PathString (no registry serves
// Microsoft.Owin): typed views over the OWIN environment dictionary of one request. 039 reads the context from a Web
// API request's "MS_OwinContext" property, e.g. for the client's RemoteIpAddress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Owin
{
    /// <summary>Keys of the OWIN environment used by this stand-in.</summary>
    internal static class OwinKeys
    {
        public const string RequestMethod = "owin.RequestMethod";
        public const string RequestScheme = "owin.RequestScheme";
        public const string RequestPathBase = "owin.RequestPathBase";
        public const string RequestPath = "owin.RequestPath";
        public const string RequestQueryString = "owin.RequestQueryString";
        public const string RequestHeaders = "owin.RequestHeaders";
        public const string RequestBody = "owin.RequestBody";
        public const string CallCancelled = "owin.CallCancelled";
        public const string ResponseStatusCode = "owin.ResponseStatusCode";
        public const string ResponseReasonPhrase = "owin.ResponseReasonPhrase";
        public const string ResponseHeaders = "owin.ResponseHeaders";
        public const string ResponseBody = "owin.ResponseBody";
        public const string RemoteIpAddress = "server.RemoteIpAddress";
        public const string RemotePort = "server.RemotePort";
        public const string LocalIpAddress = "server.LocalIpAddress";
        public const string LocalPort = "server.LocalPort";
        public const string IsLocal = "server.IsLocal";
        public const string ClientCertificate = "ssl.ClientCertificate";
    }

    public class OwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; }
        public OwinRequest Request { get; }
        public OwinResponse Response { get; }
    }

    public class OwinRequest
    {
        public OwinRequest(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; }

        private T Get<T>(string key) => Environment.TryGetValue(key, out object value) && value is T typed ? typed : default(T);

        public string Method => Get<string>(OwinKeys.RequestMethod);
        public string Scheme => Get<string>(OwinKeys.RequestScheme);
        public bool IsSecure => string.Equals(Scheme, "https", StringComparison.OrdinalIgnoreCase);
        public PathString PathBase => new PathString(Get<string>(OwinKeys.RequestPathBase));
        public PathString Path => new PathString(Get<string>(OwinKeys.RequestPath));
        public string QueryString => Get<string>(OwinKeys.RequestQueryString);
        public IDictionary<string, string[]> Headers => Get<IDictionary<string, string[]>>(OwinKeys.RequestHeaders);
        public Stream Body => Get<Stream>(OwinKeys.RequestBody);
        public CancellationToken CallCancelled => Get<CancellationToken>(OwinKeys.CallCancelled);
        public string RemoteIpAddress => Get<string>(OwinKeys.RemoteIpAddress);
        public int? RemotePort => int.TryParse(Get<string>(OwinKeys.RemotePort), out int port) ? port : (int?)null;
        public string LocalIpAddress => Get<string>(OwinKeys.LocalIpAddress);
        public int? LocalPort => int.TryParse(Get<string>(OwinKeys.LocalPort), out int port) ? port : (int?)null;
        public string Host => GetHeader("Host");

        public Uri Uri => new Uri(Scheme + "://" + Host + PathBase.Value + Path.Value + (string.IsNullOrEmpty(QueryString) ? "" : "?" + QueryString));

        public string GetHeader(string name)
        {
            return Headers != null && Headers.TryGetValue(name, out string[] values) ? string.Join(",", values) : null;
        }
    }

    public class OwinResponse
    {
        public OwinResponse(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; }

        public int StatusCode
        {
            get { return Environment.TryGetValue(OwinKeys.ResponseStatusCode, out object code) ? (int)code : 200; }
            set { Environment[OwinKeys.ResponseStatusCode] = value; }
        }

        public string ReasonPhrase
        {
            get { return Environment.TryGetValue(OwinKeys.ResponseReasonPhrase, out object phrase) ? phrase as string : null; }
            set { Environment[OwinKeys.ResponseReasonPhrase] = value; }
        }

        public IDictionary<string, string[]> Headers => (IDictionary<string, string[]>)Environment[OwinKeys.ResponseHeaders];
        public Stream Body => (Stream)Environment[OwinKeys.ResponseBody];

        public string ContentType
        {
            get { return Headers.TryGetValue("Content-Type", out string[] values) ? values.FirstOrDefault() : null; }
            set { Headers["Content-Type"] = new[] { value }; }
        }
    }

    /// <summary>A request path: empty, or starting with '/'.</summary>
    public struct PathString
    {
        public PathString(string value)
        {
            Value = string.IsNullOrEmpty(value) ? "" : value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            string value = Value ?? "";
            string prefix = other.Value ?? "";
            if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (value.Length == prefix.Length || value[prefix.Length] == '/'))
            {
                remaining = new PathString(value.Substring(prefix.Length));
                return true;
            }
            remaining = new PathString("");
            return false;
        }

        public override string ToString() => Value ?? "";
    }
}
