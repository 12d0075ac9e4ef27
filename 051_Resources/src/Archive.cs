using System;
using System.Xml;
using CommonInterfaces;

namespace Resources
{
    /// <summary>
    /// The archive setting of an ExpertAction: whether a trigger starts archiving, and which
    /// ArchiveChoice decides when it stops.
    /// </summary>
    [Serializable]
    public class Archive
    {
        public bool Enabled { get; set; }
        public ArchiveChoice Choice { get; set; }

        public Archive() { }

        public Archive(bool enabled, ArchiveChoice choice)
        {
            Enabled = enabled;
            Choice = choice;
        }

        /// <summary>
        /// Reads the attributes of the current Archive element; the caller moves past it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Enabled = bool.Parse(reader.GetAttribute("Enabled"));
            Choice = (ArchiveChoice)Enum.Parse(typeof(ArchiveChoice), reader.GetAttribute("Choice"));
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Archive");
            writer.WriteAttributeString("Enabled", Enabled.ToString());
            writer.WriteAttributeString("Choice", Choice.ToString());
            writer.WriteEndElement();
        }
    }
}
