/*
 * Holds a list of trend items and reads and writes it as XML by hand. It can be built from a list
 * of EItem objects, wrapping each one in a BrowserTrendItem. ReadXml consumes the group element
 * and deserializes each child element named BrowserTrendItem. WriteXml writes only the items,
 * since the serializer calling it writes the group element itself.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Resources;

namespace ExpertModals
{
    public class BrowserTrendGroup: List<BrowserTrendItem>, IXmlSerializable
    {
        public BrowserTrendGroup()
        {
        }

        /// <summary>
        /// Each EItem becomes one item whose ItemID is computed when it is constructed. The order
        /// of the input list is kept.
        /// </summary>
        public BrowserTrendGroup(List<EItem> items)
            : this()
        {
            foreach (EItem item in items)
            {
                Add(new BrowserTrendItem(item));
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // IsEmptyElement has to be read before ReadStartElement moves past the start tag. For
            // an empty group there is no end tag to consume, so returning here leaves the reader
            // just after the element.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            // Reads up to the group's closing tag and consumes it. Start elements with any other
            // name are passed over.
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                // Items are recognized by element name only. A null result from Deserialize is
                // dropped rather than added.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "BrowserTrendItem")
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(BrowserTrendItem));

                    BrowserTrendItem p = serializer.Deserialize(reader) as BrowserTrendItem;
                    if (p != null)
                    {
                        Add(p);
                    }
                }
                else
                {
                    reader.Skip();
                }
                reader.MoveToContent();
            }
            // The loop can also stop at EOF without reaching an end tag, and then nothing more is
            // consumed.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer;

            foreach (BrowserTrendItem item in this)
            {
                // A serializer is created for each item's runtime type, so a derived item type is
                // written with its own serializer.
                serializer = new XmlSerializer(item.GetType());
                serializer.Serialize(writer, item);
            }
        }
    }
}
