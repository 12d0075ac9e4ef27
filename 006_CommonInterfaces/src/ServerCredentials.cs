/*
 * Holds connection credentials of one of three kinds and reads and writes them as XML. Address and
 * Password are not held in plain form: their setters encrypt into private fields and their getters
 * decrypt on every read, both through the Interfaces helpers. The serializer sees only the
 * EncryptedAddress and EncryptedPassword attributes and the key file paths. Parse reads a file
 * into an instance, and GetFileName derives a per-server file name from a URL.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace CommonInterfaces
{
    [Serializable]
    [XmlRoot(ElementName = "ServerCredentials")]
    public class ServerCredentials
    {
        public enum CredentialType
        {
            Anonymous,
            UsernamePassword,
            Certificate
        }

        /// <summary>
        /// All connections default to Anonymous
        /// </summary>
        [XmlAttribute]
        public CredentialType Type { get; set; }

        /// <summary>
        /// On load, this will decrypt the address
        /// </summary>
        [XmlIgnore]
        public string Address { get { return Decrypt(encryptedaddress); } set { encryptedaddress = Encrypt(value); } }

        /// <summary>
        /// On load, this will decrypt the password
        /// </summary>
        [XmlIgnore]
        public string Password { get { return Decrypt(encryptedpassword); } set { encryptedpassword = Encrypt(value); } }
        /// <summary>
        /// The actual password to serialize in the xml file
        /// </summary>
        [XmlAttribute]
        public string EncryptedPassword { get { return encryptedpassword; } set { encryptedpassword = value; } }

        /// <summary>
        /// EncryptedAddress and EncryptedPassword expose the stored text as is, so the XML
        /// serializer writes and reads the ciphertext without calling Encrypt or Decrypt.
        /// </summary>
        [XmlAttribute]
        public string EncryptedAddress { get { return encryptedaddress; } set { encryptedaddress = value; } }
        /// <summary>
        /// Each field is shared by a plain and an encrypted property, so setting Password changes
        /// EncryptedPassword and the other way round.
        /// </summary>
        [XmlIgnore]
        private string encryptedpassword;
        [XmlIgnore]
        private string encryptedaddress;


        /// <summary>
        /// A path to a public key file
        /// </summary>
        [XmlAttribute]
        public string PublicKeyPath { get; set; }

        /// <summary>
        /// A path to a private key file
        /// </summary>
        [XmlAttribute]
        public string PrivateKeyPath { get; set; }

        public ServerCredentials()
        {
            Type = CredentialType.Anonymous;
            encryptedpassword = "";
            encryptedaddress = "";
        }

        public ServerCredentials(string public_key_path, string private_key_path)
        {
            Type = CredentialType.Certificate;
            PublicKeyPath = public_key_path;
            PrivateKeyPath = private_key_path;
        }

        /// <summary>
        /// With encrypted true the strings are taken as already-encrypted text and copied straight
        /// into the fields; with false they go through the Password and Address setters, which
        /// encrypt them. The username is kept in the address field.
        /// </summary>
        public ServerCredentials(string username, string password, bool encrypted)
        {
            Type = CredentialType.UsernamePassword;
            encryptedpassword = "";
            encryptedaddress = "";
            if (encrypted)
            {
                encryptedpassword = password;
                encryptedaddress = username;
            }
            else
            {
                encryptedpassword = "";
                string s = "";
                s = password;
                Password = s;
                encryptedaddress = "";
                string a = "";
                a = username;
                Address = a;

            }
        }



        /// <summary>
        /// Serializes with GetType() so a derived class is written with its own members. Writing
        /// into a StringBuilder makes the XML declaration name utf-16.
        /// </summary>
        public virtual string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                xmlSerializer.Serialize(writer, this);
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when either value decrypts to a non-empty string; each call decrypts both fields.
        /// </summary>
        public bool HasUsernamePassword()
        {
            return !string.IsNullOrEmpty(Address) || !string.IsNullOrEmpty(Password);
        }
        public bool HasCertificatePaths()
        {
            return !string.IsNullOrEmpty(PublicKeyPath) || !string.IsNullOrEmpty(PrivateKeyPath);
        }

        private string Encrypt(string password)
        {
            return Interfaces.EncryptString(Interfaces.ToSecureString(password));
        }

        private string Decrypt(string password)
        {
            return Interfaces.ToInsecureString(Interfaces.DecryptString(password));
        }

        private bool ShouldSerializePublicKeyPath()
        {
            return !string.IsNullOrEmpty(PublicKeyPath);
        }

        private bool ShouldSerializePrivateKeyPath()
        {
            return !string.IsNullOrEmpty(PrivateKeyPath);
        }

        private bool ShouldSerializeEncryptedUsername()
        {
            return !string.IsNullOrEmpty(EncryptedAddress);
        }

        private bool ShouldSerializeEncryptedPassword()
        {
            return !string.IsNullOrEmpty(EncryptedPassword);
        }



        /// <summary>
        /// Returns false both when Parse throws, as on a missing or malformed file, and when it
        /// returns null because the root element is not ServerCredentials.
        /// </summary>
        public static bool TryParse(string path, out ServerCredentials credentials)
        {
            credentials = null;

            try
            {
                credentials = Parse(path);
            }
            catch (Exception)
            {
                return false;
            }

            return credentials != null;
        }

        public static ServerCredentials Parse(string path)
        {
            XmlSerializer xmlserializer = new XmlSerializer(typeof(ServerCredentials));
            var bla = File.ReadAllText(path);
            // An empty file is not an error: it yields a fresh Anonymous instance.
            if (string.IsNullOrEmpty(bla))
            {
                return new ServerCredentials();
            }
            using (StringReader stringReader = new StringReader(bla))
            {
                using (XmlTextReader reader = new XmlTextReader(stringReader))
                {
                    // DTD processing is prohibited and no resolver is set, so the reader does not
                    // load external entities or definitions.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    // CanDeserialize checks that the root element matches ServerCredentials; any
                    // other root falls through to null.
                    if (xmlserializer.CanDeserialize(reader))
                    {
                        return (ServerCredentials)xmlserializer.Deserialize(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts an OPC Url to: UACredentials-[computer_name]-[port number].
        /// </summary>
        /// <returns>The file name. </returns>
        public static string GetFileName(string url)
        {
            Uri uri = new Uri(url);

            if (Utilities.IsLocalNameOrIp(uri.Host))
            {
                return GetFileName(Environment.MachineName, uri.Port.ToString());
            }          
            return GetFileName(uri.Host, uri.Port.ToString());

        }

        public static string GetFileName(string computer, string port)
        {
            var temp = computer + "-" + port;
            return "UACredentials-" + temp + ".xml";
        }
    }
}
