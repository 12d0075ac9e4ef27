/*
 * Serializable server resource that adds the host computer's name, state and ProgID to the shared
 * JResource fields for JSON, XML and CSV output.
 */
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Resources
{
    [XmlRoot(ElementName="Server")]
    public class JServer : JResource
    {
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Computer { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object State { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object ProgID { get; set; }

        public JServer() : base() { }

        public JServer(EServer server) : base(server)
        {
            // Takes the computer's original name, whereas JServerShallow stores its browse path; a
            // server with a null Computer throws here.
            Computer = server.Computer.GetOriginalName;
            State = server.State;
            ProgID = server.ProgID;
        }
    }
}
