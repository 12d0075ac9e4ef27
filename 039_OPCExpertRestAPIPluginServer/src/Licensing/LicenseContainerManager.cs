/*
 * Holds the cached licence containers as an XML-serializable list, with an EAF lookup dictionary
 * built on first use. TryParse creates a manager from a file. GetContainer fills the dictionary
 * the first time it runs and reads from it afterwards. SaveXml writes the list to
 * LicenseModel.CacheFilePath. The dictionary is rebuilt only while it is empty, so containers
 * appended to the list afterwards are not found. LicenseModel therefore saves and reloads the
 * cache after each write, which yields a manager with an empty lookup.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Licensing;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    public class LicenseContainerManager
    {
        /// <summary>
        /// Each container becomes a LicenseContainer element directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement(typeof(LicenseContainer), ElementName = "LicenseContainer")]
        public List<LicenseContainer> LicenseContainers { get; set; } = new List<LicenseContainer>();

        [XmlIgnore]
        private Dictionary<string, LicenseContainer> m_container_lookup { get; set; } = new Dictionary<string, LicenseContainer>();

        public LicenseContainerManager()
        {
        }

        public LicenseContainerManager(List<LicenseContainer> containers)
        {
            LicenseContainers = containers;            
        }

        private void Initialize()
        {
            // The lookup is rebuilt only while it is null or empty. If the list holds no container
            // with a usable EAF, every call scans the list again.
            if (m_container_lookup == null || m_container_lookup.Count == 0)
            {
                m_container_lookup = m_container_lookup ?? new Dictionary<string, LicenseContainer>();

                foreach (var container in LicenseContainers)
                {
                    if (!string.IsNullOrEmpty(container.EAF))
                    {
                        // Indexer assignment lets a duplicate EAF replace the earlier entry
                        // instead of throwing, so the later container in the list wins.
                        m_container_lookup[container.EAF] = container;
                    }
                    else
                    {
                        // A container with a null or empty EAF stays in the list but can never be
                        // found by GetContainer.
                        LicenseModel.WriteError($"{typeof(LicenseContainer).Name} with empty EAF found.");
                    }
                }
            }
        }

        public LicenseContainer GetContainer(string eaf)
        {
            Initialize();
            // A null eaf makes Dictionary.TryGetValue throw ArgumentNullException.
            if (m_container_lookup.TryGetValue(eaf, out LicenseContainer container))
            {
                return container;
            }

            return null;
        }

        public string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                XmlSerializer ser = new XmlSerializer(GetType());
                XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                // Mapping the empty prefix here keeps the serializer from writing its default xsi
                // and xsd namespace declarations on the root.
                xsn.Add("", "any-non-empty-string");
                ser.Serialize(writer, this, xsn);
            }
            return sb.ToString();
        }

        public void SaveXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The string is parsed into an XmlDocument before saving, so malformed output
                // fails here and is logged instead of reaching the file.
                doc.LoadXml(SerializeToXml());
                doc.Save(LicenseModel.CacheFilePath);
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so a caller cannot tell whether the file was written.
                LicenseModel.WriteError(ex);
            }
        }

        /// <summary>
        /// Returns false, with manager null, when the file is missing, fails to parse, or has a
        /// root element the serializer does not accept.
        /// </summary>
        public static bool TryParse(string path, out LicenseContainerManager manager)
        {
            manager = null;
            try
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);

                    XmlSerializer ser = new XmlSerializer(typeof(LicenseContainerManager));

                    using (StringReader textReader = new StringReader(doc.OuterXml))
                    {
                        using (XmlTextReader reader = new XmlTextReader(textReader))
                        {
                            // CanDeserialize checks the root element first, so a file of some
                            // other type gives false instead of an exception.
                            if (ser.CanDeserialize(reader))
                            {
                                manager = (LicenseContainerManager)ser.Deserialize(reader);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LicenseModel.WriteError(ex);
            }

            return manager != null;
        }
    }
}
