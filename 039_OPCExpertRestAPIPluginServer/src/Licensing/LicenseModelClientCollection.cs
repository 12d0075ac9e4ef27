/*
 * Wraps a List<LicenseClient> behind IList<LicenseClient>. The client list saves to and loads from
 * ModelFilePath as a LicenseModelClientCollection root with one LicenseClient element per client.
 * LicenseModel can still enumerate it, add to it and count it like a list. Each list member
 * delegates to Clients, and TryParse loads a saved collection from a file.
 */
using Licensing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    [XmlRoot(ElementName = "LicenseModelClientCollection")]
    public class LicenseModelClientCollection : IList<LicenseClient>
    {
        [XmlIgnore]
        public int Count
        {
            get
            {
                return Clients.Count;
            }
        }

        /// <summary>
        /// Only reported; Add, Insert, Remove and the indexer do not check it.
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly { get; set; } = false;

        [XmlIgnore]
        public LicenseClient this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the inner list.
            get => Clients[index];
            set => Clients[index] = value;                
        }

        [XmlElement(typeof(LicenseClient), ElementName = "LicenseClient")]
        public List<LicenseClient> Clients { get; set; } = new List<LicenseClient>();

        public LicenseModelClientCollection()
        {
        }

        public int IndexOf(LicenseClient item)
        {
            return Clients.IndexOf(item);
        }

        public void Insert(int index, LicenseClient item)
        {
            Clients.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Clients.RemoveAt(index);
        }

        public void Add(LicenseClient item)
        {
            Clients.Add(item);
        }

        public void Clear()
        {
            Clients.Clear();
        }

        /// <summary>
        /// LicenseClient does not override Equals, so Contains, IndexOf and Remove compare
        /// references, not endpoints.
        /// </summary>
        public bool Contains(LicenseClient item)
        {
            return Clients.Contains(item);
        }

        public void CopyTo(LicenseClient[] array, int index)
        {
            Clients.CopyTo(array, index);
        }

        public bool Remove(LicenseClient item)
        {
            return Clients.Remove(item);
        }

        /// <summary>
        /// Adding to Clients while it is being enumerated makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<LicenseClient> GetEnumerator()
        {
            return Clients.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Clients.GetEnumerator();
        }

        /// <summary>
        /// Returns false, with manager null, when the file is missing or deserialization throws. A
        /// wrong root element throws here, because there is no CanDeserialize check.
        /// </summary>
        public static bool TryParse(string path, out LicenseModelClientCollection manager)
        {
            manager = null;
            try
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    // The file is loaded into an XmlDocument first, and its OuterXml is then
                    // re-read as text for the serializer.
                    doc.Load(path);

                    XmlSerializer ser = new XmlSerializer(typeof(LicenseModelClientCollection));
                    
                    using (StringReader textReader = new StringReader(doc.OuterXml))
                    {
                        using (XmlTextReader reader = new XmlTextReader(textReader))
                        {                            
                            manager = (LicenseModelClientCollection)ser.Deserialize(reader);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Parse errors are logged, and LicenseModel keeps its existing clients.
                LicenseModel.WriteError(ex);
            }

            return manager != null;
        }
    }
}
