using System.Collections.Generic;
using System.Xml.Linq;
using CsvClassLibrary;

namespace CSVfileServer
{
    /// <summary>
    /// Two elements of a cache stand for the same node when they are of one kind (Branch, Item)
    /// and carry the same ItemID, or the same Name when they have no ItemID.
    /// </summary>
    class XDocumentComparer : IEqualityComparer<XElement>
    {
        public bool Equals(XElement x, XElement y)
        {
            return x.Name == y.Name && Key(x) == Key(y);
        }

        public int GetHashCode(XElement element)
        {
            return (element.Name.ToString() + "|" + Key(element)).GetHashCode();
        }

        private static string Key(XElement element)
        {
            return (string)element.Attribute(AttributeTypes.ItemID) ?? (string)element.Attribute(AttributeTypes.Name);
        }
    }
}
