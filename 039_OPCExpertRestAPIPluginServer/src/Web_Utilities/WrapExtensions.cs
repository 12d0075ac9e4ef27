using System;
using System.Linq;
using System.Net.Http;
using Exceptions;
using Resources;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public static class WrapExtensions
    {
        /// <summary>
        /// Puts a request's result in the API's envelope: the result as "data", and as "meta" the computer, the
        /// server time, the request's query parameters and, for an exception, its message; with count, also the number of
        /// entries of a collection result.
        /// </summary>
        public static JsonWrapper WrapMetaData(this object data, HttpRequestMessage request, bool count = false)
        {
            MetaData meta = data is Exception exception ? exception.ToMetaData() : new MetaData();
            meta.Computer = Environment.MachineName;
            meta.ServerTimeStamp = DateTime.Now;
            meta.Parameters = request?.GetQueryNameValuePairs().GroupBy(p => p.Key).ToDictionary(g => g.Key, g => string.Join(",", g.Select(p => p.Value)));
            if (count && data is System.Collections.ICollection collection)
                meta.TotalCount = (uint)collection.Count;
            return new JsonWrapper(data is Exception ? null : data, meta);
        }
    }
}

namespace MetaDataTags
{
    public static class BrowserExtensions
    {
        /// <summary>
        /// The wrapped result as indented JSON text, which a browser shows as it is.
        /// </summary>
        public static HttpResponseMessage WrapAsJsonForBrowser(this object data, HttpRequestMessage request)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(OPC_Expert_Rest_API_Plugin_Server.WrapExtensions.WrapMetaData(data, request), Newtonsoft.Json.Formatting.Indented);
            return new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"), RequestMessage = request };
        }
    }
}

namespace Exceptions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The meta information that reports an exception to the caller.
        /// </summary>
        public static MetaData ToMetaData(this Exception exception)
        {
            return new MetaData { ErrorMessage = exception.Message, Message = exception.GetType().Name };
        }
    }
}
