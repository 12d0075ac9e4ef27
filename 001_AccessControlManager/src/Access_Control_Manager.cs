using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Opc.Ua;
using CommonInterfaces;
using System.Security;

namespace Access_Control_Manager
{
    /// <summary>
    /// Manages the user account collection
    /// </summary>
    public class UserAccountManager
    {
        /// <summary>
        /// The file that defines the UserAccounts
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the user accounts.
        /// </summary>
        [XmlElement(typeof(UserAccount), ElementName = "UserAccount")]
        public List<UserAccount> UserAccounts { get; set; } = new List<UserAccount>();

        /// <summary>
        /// The file system watcher used when monitoring for changes to the config file.
        /// </summary>
        [XmlIgnore]
        private System.IO.FileSystemWatcher CacheFileWatcher { get; set; }

        /// <summary>
        /// Anonymous Account
        /// </summary>
        [XmlIgnore]
        public AnonymousUserAccount Anonymous { get; set; } = new AnonymousUserAccount();

        /// <summary>
        /// Get account with specific ID
        /// </summary>
        /// <param name="id">A unique guid value as a string</param>
        /// <returns>Null if not found else UserAccount</returns>
        public UserAccount GetAccount(string id)
        {
            // The search covers the anonymous account too, so "Anonymous" always resolves here
            // even when no such entry is in the file.
            return GetUserAccounts().FirstOrDefault(i => i.ID == id);
        }

        /// <summary>
        /// Get account with specific username
        /// </summary>
        /// <param name="username">A username for a given account</param>
        /// <returns>Null if not found else UserAccount</returns>
        public UserAccount GetByUsername(string username)
        {
            // The anonymous account has an empty username, so an empty string matches it unless a
            // stored account with an empty username comes first. With duplicate usernames the
            // earliest stored account wins.
            return GetUserAccounts().FirstOrDefault(i => i.Username == username);
        }

        /// <summary>
        /// Add user with unique GUID
        /// Uniqueness is defined by accounts ID and not by account details. Therefore its possible to add same account twice
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public UserAccount AddAccount(string username, string password)
        {
            return AddAccount(username, password, string.Empty);
        }

        /// <summary>
        /// Add user with unique GUID
        /// Uniqueness is defined by accounts ID and not by account details. Therefore its possible to add same account twice
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="description">The description</param>
        public UserAccount AddAccount(string username, string password, string description)
        {
            return AddAccount(GetUniqueID(), username, password, description);
        }

        /// <summary>
        /// Adds the account.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="description">The description.</param>
        public UserAccount AddAccount(string id, string username, string password, string description)
        {
            // No check for an existing ID or username is made here. Passing an ID that is already
            // used creates a second account that GetAccount will never return first.
            UserAccount account = new UserAccount(id, username, password, description);
            UserAccounts.Add(account);
            return account;
        }

        /// <summary>
        /// Gets all user accounts (And the anonymous user account)
        /// </summary>
        /// <returns>List of accounts</returns>
        public List<UserAccount> GetUserAccounts()
        {
            // The anonymous account is appended to a fresh copy on every call, so it is never
            // stored in UserAccounts and is never written by Save. Changes to the returned list do
            // not reach the manager.
            List<UserAccount> list = new List<UserAccount>(UserAccounts)
            {
                Anonymous
            };
            return list;
        }

        /// <summary>
        /// Removes the account.
        /// </summary>
        /// <param name="account">The account.</param>
        public void RemoveAccount(UserAccount account)
        {
            // Matching uses UserAccount.Equals, and only the first equal entry is removed. The ID
            // overload below removes every match instead.
            if (this.UserAccounts.Contains(account))
                this.UserAccounts.Remove(account);
        }

        /// <summary>
        /// Removes the account.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        public void RemoveAccount(string id)
        {
            this.UserAccounts.RemoveAll(i => i.ID == id);
        }

        /// <summary>
        /// Gets a unique identifier.
        /// </summary>
        /// <returns>UID</returns>
        public string GetUniqueID()
        {
            // The loop only checks stored accounts, not the anonymous ID. A GUID string never
            // equals "Anonymous", so the two cannot clash.
            string id = null;
            do
            {
                id = Guid.NewGuid().ToString();
            } while (UserAccounts.Any(i => i.ID.Equals(id)));
            return id;
        }

        /// <summary>
        /// Serializes to XML.
        /// </summary>
        public string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();

            // Serialize as xml
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace removes the default xsi and xsd
            // declarations from the root element.
            namespaces.Add(String.Empty, String.Empty);
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                XmlSerializer xml = new XmlSerializer(typeof(UserAccountManager));
                xml.Serialize(writer, this, namespaces);
            }

            // Return result as xml format string.
            return sb.ToString();
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            // Loading the serializer output into an XmlDocument before writing lets the document
            // supply the file encoding and declaration, since the string itself omits the
            // declaration.
            doc.LoadXml(SerializeToXml());
            doc.Save(FilePath);
        }

        /// <summary>
        /// Initializes the cache file watcher.
        /// </summary>
        public void InitializeFileWatcher()
        {
            try
            {
                if (!String.IsNullOrEmpty(this.FilePath))
                {
                    // This requires a path that includes a directory. Any failure here is
                    // swallowed and simply leaves the file unwatched.
                    this.CacheFileWatcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(this.FilePath));

                    this.CacheFileWatcher.NotifyFilter = System.IO.NotifyFilters.DirectoryName |
                        System.IO.NotifyFilters.FileName |
                        System.IO.NotifyFilters.Size |
                        System.IO.NotifyFilters.LastWrite |
                        System.IO.NotifyFilters.LastAccess |
                        System.IO.NotifyFilters.CreationTime |
                        System.IO.NotifyFilters.Attributes |
                        System.IO.NotifyFilters.Security;

                    // add event handlers.
                    this.CacheFileWatcher.Changed += new FileSystemEventHandler(FileChanged);

                    // only watch for cacheFile.
                    this.CacheFileWatcher.Filter = System.IO.Path.GetFileName(this.FilePath);
                    // Only Changed is handled, so a file that is deleted, created or renamed does
                    // not trigger a reload.
                    this.CacheFileWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Parse xml file
        /// </summary>
        /// <param name="path">The path of the XML file to parse</param>
        public static UserAccountManager Parse(string path)
        {
            UserAccountManager manager = null;

            // A missing file is created from an empty manager first, so the load below always has
            // a document to read.
            if (!File.Exists(path))
            {
                manager = new UserAccountManager() { FilePath = path };
                manager.Save();
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            XmlSerializer xml = new XmlSerializer(typeof(UserAccountManager));
            using (StringReader reader = new StringReader(doc.OuterXml))
            using (XmlTextReader xmlReader = new XmlTextReader(reader))
            {
                // Clearing the resolver stops external entities and DTDs in the file from being
                // fetched while it is read.
                xmlReader.XmlResolver = null;
                // When the root does not match the serializer, manager stays as set above. That is
                // null for an existing file, or the new empty manager, without a watcher, for a
                // file created just now.
                if (xml.CanDeserialize(xmlReader))
                {
                    manager = (UserAccountManager)xml.Deserialize(xmlReader);
                    manager.FilePath = path;
                    // Every successful parse starts its own watcher. FileChanged disposes the
                    // watcher of the manager a reload produces.
                    manager.InitializeFileWatcher();
                }
            }

            return manager;
        }

        /// <summary>
        /// Encrypts the password.
        /// </summary>
        /// <returns>Encrypted password</returns>
        public static string EncryptPassword(string password)
        {
            // The password goes through a SecureString before it is encrypted. DecryptPassword
            // reverses this and returns plain text.
            return Interfaces.EncryptString(Interfaces.ToSecureString(password));
        }

        /// <summary>
        /// Decrypts the password.
        /// </summary>
        /// <returns>Decrypted password</returns>
        public static string DecryptPassword(string encrypted_password)
        {
            return Interfaces.ToInsecureString(Interfaces.DecryptString(encrypted_password));
        }

        /// <summary>
        /// File config changed. Reload the accounts
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Parse may write a fresh empty file when the path is missing, which itself raises
                // another change event. A null result leaves the current accounts untouched, and
                // any exception is swallowed so a half-written file cannot break the watcher
                // thread.
                UserAccountManager managerInfo = UserAccountManager.Parse(e.FullPath);
                managerInfo?.CacheFileWatcher?.Dispose();
                if (managerInfo != null)
                {
                    if (managerInfo != null)
                    {
                        this.UserAccounts.Clear();
                        // The list reference is swapped for a copy instead of filling the old one.
                        // Callers holding the previous list keep a cleared, detached instance.
                        this.UserAccounts = new List<UserAccount>(managerInfo.UserAccounts);
                    }
                }
            }
            catch(Exception) { }
        }
    }

    /// <summary>
    /// The numeric values are explicit, and NotSet is -1, so stored or transmitted numbers keep
    /// their meaning if members are reordered.
    /// </summary>
    public enum SecurityIdentityType
    {
        /// <summary>
        /// Default means that security is added from config. user setting Anonymous or UsernamePassword
        /// </summary>
        NotSet = -1,

        /// <summary>
        /// Anonymous user (Can be used even when a UsernamePassword item is added
        /// </summary>
        Anonymous = 0,

        /// <summary>
        /// User name and password
        /// </summary>
        UsernamePassword = 1,

        /// <summary>
        /// X509 certificate
        /// </summary>
        Certificate = 2
    }

    /// <summary>
    /// Mesages how the server should treat the resource
    /// </summary>
    public enum SecurityResourceType
    {
        Base,
        Item,
        Branch,
        Server,
        Computer,
        Network,
        Workgroup
    }

    /// <summary>
    /// Anonymous access account
    /// </summary>
    public class AnonymousUserAccount : UserAccount
    {
        public AnonymousUserAccount()
        {
            Username = "";
            Description = "Anonymous (No username and password)";
            ID = "Anonymous";
        }

        /// <summary>
        /// The friendly name of the anonymous user
        /// </summary>
        [XmlIgnore]
        public static string AnonymousFriendlyName { get; set; } = "Anonymous";
    }
}
