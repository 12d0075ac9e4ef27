/*
 * Keeps an email address and password only in encrypted form, encrypting on each set and
 * decrypting on each get through the Interfaces helpers. The clear-text properties are left out of
 * XML, while the encrypted strings are written as attributes, so serialized data holds only
 * ciphertext and reading it back restores the fields directly.
 */
namespace CommonInterfaces
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public struct EmailAddress
    {
        //Security aspects variables
        private string encryptedpassword;
        private string encryptedaddress;

        /// <summary>
        /// Decrypted on every read, so each access runs the decryption helpers again.
        /// </summary>
        [XmlIgnore]
        public string Address
        {
            get { return Unsecure(this.encryptedaddress); }
            set { this.encryptedaddress = SecurePassword(value); }
        }

        [XmlIgnore]
        public string Password
        {
            get { return Unsecure(this.encryptedpassword); }
            set { this.encryptedpassword = SecurePassword(value); }
        }

        /// <summary>
        /// The XmlSerializer writes this attribute and sets it again when reading back.
        /// </summary>
        [XmlAttribute()]
        public string EncryptedPassword { get { return this.encryptedpassword; } set { this.encryptedpassword = value; } }

        [XmlAttribute()]
        public string EncryptedAddress { get { return this.encryptedaddress; } set { this.encryptedaddress = value; } }

        public EmailAddress(string address, string pass, bool Encrypted)
        {
            // A struct constructor must assign every field before it calls the Password and
            // Address setters on this, so both fields start empty.
            this.encryptedpassword = "";
            this.encryptedaddress = "";

            // When true, both arguments are treated as already encrypted and stored unchanged;
            // when false, they go through the encrypting setters.
            if (Encrypted)
            {
                this.encryptedpassword = pass;
                this.encryptedaddress = address;
            }
            else
            {
                this.encryptedpassword = "";
                string pass2 = ""; pass2 = pass;
                this.Password = pass2;
                this.encryptedaddress = "";
                string address2 = ""; address2 = address;
                this.Address = address2;
            }
        }

        private string SecurePassword(string password)
        {
            return Interfaces.EncryptString(Interfaces.ToSecureString(password));
        }

        private string Unsecure(string password)
        {
            return Interfaces.ToInsecureString(Interfaces.DecryptString(password));
        }

    }
}
