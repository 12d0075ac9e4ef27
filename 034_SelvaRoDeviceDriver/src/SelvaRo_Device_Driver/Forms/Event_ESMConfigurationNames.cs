using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelvaRo_Device_Driver.Forms
{
    /// <summary>
    /// The ESM configuration names sent by the automation service: each child element is one
    /// configuration, and Parsers collects the element names into Configurations.
    /// </summary>
    [XmlRoot(ElementName = "ESMConfigurationNames")]
    public class Event_ESMConfigurationNames
    {
        [XmlIgnore]
        public List<string> Configurations { get; set; } = new List<string>();
    }
}
