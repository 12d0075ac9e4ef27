/*
 * Holds an XElement as its XML text so that a serializable object can carry it. Also adds XElement
 * extension helpers that compare an element's name with ElementTypes values or check whether it
 * has an attribute.
 */
using CsvClassLibrary;
using System;
using System.Linq;
using System.Xml.Linq;

namespace GenerateXMLForm
{
    [Serializable]
    public class XElementString
    {
        private string elementString;

        public XElementString(XElement element)
        {
            elementString = element.ToString();
        }

        public XElement XElement
        {
            // Each read parses the stored text again, so callers get a new element and changes to
            // it are not kept.
            get { return XDocument.Parse(elementString).Root; }
        }
    }

    static class Extensions
    {
        public static string Type(this XElement element)
        {
            return element.Name.ToString();
        }

        public static bool IsItem(this XElement element)
        {
            return element.Name.ToString() == ElementTypes.Item;
        }

        public static bool IsBranch(this XElement element)
        {
            return element.Name.ToString() == ElementTypes.Branch;
        }

        public static bool HasAttribute(this XElement element, string attribute)
        {
            var att = from at in element.Attributes()
                      where at.Name == attribute
                      select at;

            return att.Any();
        }
    }
}
