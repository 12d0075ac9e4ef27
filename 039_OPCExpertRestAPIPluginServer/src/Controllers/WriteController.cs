/*
 * Exposes write endpoints that turn different request shapes into calls to the shared device's
 * WriteRequest. A GET takes parallel item, path and value lists from the query. The POST actions
 * take a batch of dictionaries, one dictionary with the ID given in the query, or a single raw
 * value. Before any device call, missing IDs or null bodies are answered with plain error strings.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class WriteController : RestApiController
    {
        [HttpGet]
        public object WriteGet([FromUri]List<string> item, [FromUri]List<string> path, [FromUri]List<object> value,
            string computer = "localhost", string server = null, string separator = "->")
        {
            // Items, paths and values arrive as separate query lists. The device receives them in
            // that form, and the lists are not paired here.
            return RestDevice?.WriteRequest(RequestContext, item.ConcreteDistinct(), path, value,
                computer.ToProperComputer(), server, separator).WrapMetaData(Request);
        }

        [HttpPost]
        public object WritePost([FromBody] List<Dictionary<string, object>> value, string computer = "localhost",
            string server = null, string separator = "->")
        {
            // Error replies are returned as plain strings without WrapMetaData, so their shape
            // differs from a successful response.
            if (value == null)
                return $"Error: Received a null data parameter from request body. Ensure that the data parameter is a collection of dictionaries";

            return RestDevice?.WriteRequest(RequestContext, value, computer.ToProperComputer(), server, separator)
                .WrapMetaData(Request);
        }

        [HttpPost]
        public object WritePost(string id, [FromBody] Dictionary<string, object> properties,
            string computer = "localhost", string server = null, string separator = "->")
        {
            if (string.IsNullOrEmpty(id))
                return $"Error: Ensure the \"{nameof(id)}\" parameter is set";

            if (properties == null)
                return $"Error: Received a null data parameter from request body. Ensure that the data parameter is a collection of key-value pair or dictionary";

            // The id from the query overwrites any "ID" key already present in the body
            // dictionary. The single dictionary is then sent through the same batch path as a
            // one-element list.
            properties["ID"] = id;
            return RestDevice?.WriteRequest(RequestContext, new List<Dictionary<string, object>> {properties},
                computer.ToProperComputer(), server, separator).WrapMetaData(Request);
        }

        [HttpPost]
        [Route("write/value")]
        public object WriteValuePost(string id, string computer, [FromBody] object value, string server = null,
            string separator = "->")
        {
            if (string.IsNullOrEmpty(id))
                return $"Error: Ensure the \"{nameof(id)}\" parameter is set";

            if (value == null)
                return $"Error: Received a null data parameter from request body. Ensure that the data parameter is set";

            // Builds the same entry shape a batch POST would contain. For example, id "A" with
            // body 5 becomes {"ID": "A", "Value": 5}.
            var properties = new Dictionary<string, object> {{"ID", id}, {"Value", value}};
            return RestDevice?.WriteRequest(RequestContext, new List<Dictionary<string, object>> {properties},
                computer.ToProperComputer(), server, separator).WrapMetaData(Request);
        }
    }
}
