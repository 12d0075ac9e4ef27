/*
 * XML model of a version file, a root Version element with a Time attribute and a nested Version
 * element whose V attribute holds the version text. GetVersion reads such a file and returns null
 * when the file is missing or the root element does not match.
 */
using System;

namespace SelvaRo_Device_Driver
{
    [System.Xml.Serialization.XmlRoot(ElementName = "Version")]
    public class FlexIIVersionContainer
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Time { get; set; }
        public FlexIIVersion Version { get; set; }

        public FlexIIVersionContainer()
        {
        }

        public static FlexIIVersionContainer GetVersion(string path)
        {
            if (System.IO.File.Exists(path))
            {
                System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(FlexIIVersionContainer));
                using (System.IO.StringReader reader = new System.IO.StringReader(System.IO.File.ReadAllText(path)))
                {
                    // Setting XmlResolver to null stops external entities from being resolved, and
                    // CanDeserialize rejects a root element other than Version; malformed XML
                    // still throws.
                    using (System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(reader) { XmlResolver = null })
                        if (xml.CanDeserialize(xmlReader))
                            return (FlexIIVersionContainer)xml.Deserialize(xmlReader);
                }
            }
            return null;
        }

    }

    /// <summary>
    /// As a nested property this element is named after the Version property, and XmlRoot only
    /// applies when it is the document root.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Version")]
    public class FlexIIVersion
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "V")]
        public string VersionString { get; set; }
    }
}
