/*
 * Lightweight server record holding only the computer, ProgID and display name, without the base
 * resource fields that JServer inherits.
 */
using CsvHelper.Configuration.Attributes;
using System.Xml.Serialization;

namespace Resources
{
    [XmlRoot(ElementName = "Server")]
    public struct JServerShallow
    {
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Computer { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object ProgID { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserFriendlyName { get; set; }

        public JServerShallow(EServer server)
        {
            // Takes the computer's browse path rather than its original name, so this can differ
            // from JServer.Computer for the same server.
            Computer = server.Computer.BrowsePath;
            ProgID = server.ProgID;
            UserFriendlyName = server.UserFriendlyName;
        }
    }
}
