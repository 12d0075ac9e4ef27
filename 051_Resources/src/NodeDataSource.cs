/*
 * Holds a named data source with a path and a server name, and converts it to and from XML. Its
 * own IXmlSerializable methods write the three values as attributes of a NodeDataSource element.
 */
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "NodeDataSource")]
    public class NodeDataSource : IXmlSerializable
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string Server { get; set; }

        /// <summary>
        /// WriteXml doesn't write Options and ReadXml doesn't read it, so it is empty after any XML
        /// round trip.
        /// </summary>
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();

        public NodeDataSource()
        {

        }

        public NodeDataSource(string name, string path, string server)
        {
            this.Name = name;
            this.Path = path;
            this.Server = server;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new System.NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.Name = reader.GetAttribute("Name");
            this.Path = reader.GetAttribute("Path");
            this.Server = reader.GetAttribute("Server");
            // Skip moves past the whole element, child content included, and leaves the reader
            // after it.
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Path", this.Path);
            writer.WriteAttributeString("Server", this.Server);
        }

        public static NodeDataSource ParseFromFile(string path)
        {
            return NodeDataSource.ParseFromXml(System.IO.File.ReadAllText(path));
        }

        /// <summary>
        /// Serializes source and returns the resulting XML text.
        /// </summary>
        public static string ParseXml(NodeDataSource source)
        {
            var builder = new System.Text.StringBuilder();

            using (var writer = System.Xml.XmlWriter.Create(builder))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NodeDataSource));
                serializer.Serialize(writer, source);
            }

            return builder.ToString();
        }

        public static NodeDataSource ParseFromXml(string xml)
        {
            using (var reader = new System.IO.StringReader(xml))
            {
                using (var xmlreader = new System.Xml.XmlTextReader(reader))
                {
                    // A null XmlResolver keeps the reader from resolving external resources
                    // referenced in the text.
                    xmlreader.XmlResolver = null;
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NodeDataSource));
                    return serializer.Deserialize(xmlreader) as NodeDataSource;
                }
            }
        }

        public static System.Xml.XmlDocument ParseToDocument(NodeDataSource source)
        {
            var doc = new System.Xml.XmlDocument();
            // Builds the document by loading the string produced by ParseXml.
            doc.LoadXml(NodeDataSource.ParseXml(source));
            return doc;
        }
    }
}
