/*
 * Extension methods that turn a string into a stream and deserialize it as one XML document into a
 * given class with XmlSerializer. Both parse methods trim the input first and attach the same
 * UnknownElement handler. For an Event, that handler keeps the raw XML of elements it does not
 * map; for an Event_ESMConfigurationNames, it collects their names. ParseXML lets errors throw,
 * while TryParseXML catches them and reports them through its out parameters.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SelvaRo_Device_Driver;
using SelvaRo_Device_Driver.Forms;

namespace Parse
{
    public static class Parsers
    {
        /// <summary>
        /// The text is written with the StreamWriter's default UTF-8 encoding and the stream is
        /// rewound to 0 so readers start at the first byte; the writer is not disposed, since that
        /// would also close the stream.
        /// </summary>
        public static Stream ToStream(this string @this)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(@this);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static T ParseXML<T>(this string @this) where T : class
        {
            var reader = XmlReader.Create(@this.Trim().ToStream(), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document });
            var xmlserializer = new XmlSerializer(typeof(T));
            xmlserializer.UnknownElement += Xmlserializer_UnknownElement;
            // The "as" cast gives null instead of throwing when the result is not a T, but
            // malformed XML still throws from Deserialize.
            var output = xmlserializer.Deserialize(reader) as T;
            return output;
        }

        public static bool TryParseXML<T>(this string value, out T result, out Exception exception) where T : class
        {
            result = null;
            exception = null;
            try
            {
                var reader = XmlReader.Create(value.Trim().ToStream(), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document });
                var xmlserializer = new XmlSerializer(typeof(T));
                xmlserializer.UnknownElement += Xmlserializer_UnknownElement;
                result = (T)xmlserializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            // A document that deserializes to null returns false while exception stays null.
            return result != null;
        }

        private static void Xmlserializer_UnknownElement(object sender, XmlElementEventArgs e)
        {
            var element = e.Element;
            // Each unknown element under an Event overwrites InnerXml, so only the last one is
            // kept.
            if (e.ObjectBeingDeserialized is Event evnt)
                evnt.InnerXml = e.Element.OuterXml.Trim();
            else if (e.ObjectBeingDeserialized is Event_ESMConfigurationNames nm)
                nm?.Configurations.Add(element.Name);
        }

        public enum FlexXml
        {
            Event,

            Read
        }
    }
}
