/*
 * Maps an XML root element named Payload, with an optional Type element and two lists. The lists
 * serialize as repeated Item and ItemVQT children directly under the root, with no wrapper
 * elements. JSON output omits null members, and CsvHelper treats both lists as optional. Serialize
 * writes through XmlWriter into a StringBuilder, so the XML declaration names UTF-16. The writer
 * is disposed before ToString so that all output is flushed.
 */
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Resources
{
    [XmlRoot(ElementName = "Payload")]
    public class XPayload
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [XmlElement("Item", Type = typeof(JItem))]
        [Optional]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<JItem> Items { get; set; } = new List<JItem>();

        [XmlElement("ItemVQT", Type = typeof(JItemVQT))]
        [Optional]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<JItemVQT> VqtItems { get; set; } = new List<JItemVQT>();

        public XPayload()
        {
        }
        public XPayload(List<JItemVQT> items)
        {
            VqtItems = items;
        }
        public string Serialize()
        {
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder))
            {
                var serializer = new XmlSerializer(typeof(XPayload));
                serializer.Serialize(writer, this);
            }
            return builder.ToString();
        }
    }

}
