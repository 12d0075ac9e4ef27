using System.Xml.Serialization;

namespace SelvaRo_Device_Driver
{
    /// <summary>
    /// The envelope of a message from the automation service: &lt;Event Context="..."&gt;payload&lt;/Event&gt;.
    /// The payload element is unknown to the serializer, so Parsers keeps its XML in InnerXml.
    /// </summary>
    [XmlRoot(ElementName = "Event")]
    public class Event
    {
        [XmlAttribute]
        public string Context { get; set; }

        [XmlIgnore]
        public string InnerXml { get; set; }
    }

    /// <summary>
    /// The CoreHeartbeat object of the automation service.
    /// </summary>
    [XmlRoot(ElementName = "CoreHeartbeat")]
    public class CoreHeartbeat
    {
    }
}
