using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Resources;

namespace ExpertModals
{
    /// <summary>
    /// A list of trend items that reads and writes itself as XML, one BrowserTrendItem element per
    /// entry.
    /// </summary>
    public class BrowserTrendGroup: List<BrowserTrendItem>, IXmlSerializable
    {
        public BrowserTrendGroup()
        {
        }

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
            // Stops at the first node that is not a start element, such as the group's closing
            // tag. Start elements with any other name are passed over.
            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "BrowserTrendItem")
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(BrowserTrendItem));

                    BrowserTrendItem p = serializer.Deserialize(reader) as BrowserTrendItem;
                    if (p != null)
                    {
                        Add(p);
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer;

            foreach (BrowserTrendItem item in this)
            {
                // The serializer is built from each item's runtime type, so a derived item writes
                // its own element.
                serializer = new XmlSerializer(item.GetType());
                serializer.Serialize(writer, item);
            }
        }
    }
}
