/*
 * Stores connection settings for one server: a default endpoint, the chosen user token policy and
 * the security policy as XML attributes, with a nested ServerCredentials element holding the
 * encrypted username and password. Instances are read with Parse or TryParse and written with
 * SaveXml. SetUsernamePassword combines the two to replace just the credentials in a file while
 * keeping the other settings.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace CommonInterfaces
{
    [Serializable]
    [XmlRoot(ElementName = "UACredentials")]
    public class UACredentials
    {
        [XmlAttribute]
        public string DefaultEndpoint { get; set; }
        [XmlAttribute]
        public string SelectedUserTokenPolicy { get; set; }
        [XmlAttribute]
        public string SecurityPolicyUri { get; set; }
        /// <summary>
        /// Without an XmlAttribute this is written as a child element named Credentials, and the
        /// nested object is read back from that element name, not from ServerCredentials.
        /// </summary>
        public ServerCredentials Credentials { get; set; }

        public UACredentials()
        {
            Credentials = new ServerCredentials();
            DefaultEndpoint = string.Empty;
            SelectedUserTokenPolicy = string.Empty;
            SecurityPolicyUri = string.Empty;
        }

        public UACredentials(ServerCredentials credentials, string default_endpoint, string selected_user_token_policy,
            string security_policy_uri)
        {
            Credentials = credentials;
            DefaultEndpoint = default_endpoint;
            SelectedUserTokenPolicy = selected_user_token_policy;
            SecurityPolicyUri = security_policy_uri;
        }

        public virtual string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                // Passing an explicit namespace set replaces the serializer's default xmlns:xsi
                // and xmlns:xsd declarations on the root.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "any-non-empty-string");
                xmlSerializer.Serialize(writer, this, ns);
            }
            return sb.ToString();
        }

        public void SaveXml(string path)
        {
            // Loads the serialized string into an XmlDocument and saves it, overwriting any file
            // at path.
            XmlDocument document = new XmlDocument();
            document.LoadXml(SerializeToXml());
            document.Save(path);
        }

        /// <summary>
        /// Returns true if there is an endpoint URL to attempt to connect to by default.
        /// </summary>
        public bool HasDefaultEndpoint()
        {
            return !string.IsNullOrEmpty(DefaultEndpoint);
        }

        /// <summary>
        /// A missing file gives false with credentials null. Any other outcome where Parse returns
        /// normally gives true, including a null result for a document whose root is not
        /// UACredentials, so credentials can be null on true.
        /// </summary>
        public static bool TryParse(string path, out UACredentials credentials)
        {
            credentials = null;

            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                credentials = Parse(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike ServerCredentials.Parse, there is no special case for an empty file; the text
        /// goes straight to the reader.
        /// </summary>
        public static UACredentials Parse(string path)
        {
            XmlSerializer xmlserializer = new XmlSerializer(typeof(UACredentials));
            using (StringReader stringReader = new StringReader(File.ReadAllText(path)))
            {
                using (XmlTextReader reader = new XmlTextReader(stringReader))
                {
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    if (xmlserializer.CanDeserialize(reader))
                    {
                        return (UACredentials)xmlserializer.Deserialize(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the username and password to a file. This will save over the current credentials in the file.
        /// </summary>
        public static bool SetUsernamePassword(string path, string username, string password)
        {
            try
            {
                // A new file gets only the credentials, encrypted through the ServerCredentials
                // setters, with empty endpoint and policy values.
                if (!File.Exists(path))
                {
                    var server_cred = new ServerCredentials(username, password, false);
                    var uac = new UACredentials(server_cred, string.Empty, string.Empty, string.Empty);
                    uac.SaveXml(path);
                }
                else
                {
                    UACredentials uac;
                    if (TryParse(path, out uac))
                    {
                        // The setters re-encrypt both values, and the other settings read from the
                        // file are written back with them.
                        uac.Credentials.Address = username;
                        uac.Credentials.Password = password;
                        uac.SaveXml(path);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading, writing or encrypting ends in false.
                return false;
            }
            return true;
        }
    }
}
