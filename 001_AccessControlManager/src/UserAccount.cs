/*
 * Represents a user account for XML storage: the plain Password is excluded, and the Password
 * attribute carries it, encrypted on write and decrypted on read through UserAccountManager.
 */
namespace Access_Control_Manager
{
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    public class UserAccount
    {
        [XmlAttribute]
        public string ID { get; set; }
        [XmlAttribute]
        public string Username { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlIgnore]
        public string Password { get; set; }
        [XmlAttribute(AttributeName = "Password")]
        public string EncryptedPassword
        {
            // Computed from Password on every read, so no encrypted copy is kept in the object.
            get { return UserAccountManager.EncryptPassword(Password); }
            set { this.Password = UserAccountManager.DecryptPassword(value); }
        }
        [XmlAttribute]
        public bool Enabled { get; set; } = true;
        public UserAccount()
        {

        }
        public UserAccount(string id, string username, string password)
        {

            this.ID = id;
            this.Username = username;
            this.Password = password;
        }
        public UserAccount(string id, string username, string password, string description)
            :this(id, username, password)
        {
            this.Description = description;
        }
    }
}
