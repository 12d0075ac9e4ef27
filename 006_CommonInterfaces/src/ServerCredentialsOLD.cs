/*
 * Keeps a server address and password only in encrypted form: the Address and Password properties
 * decrypt on read and encrypt on write through the Interfaces helpers, while EncryptedAddress and
 * EncryptedPassword expose the stored ciphertext as XML attributes for serialization. ParseOEC
 * builds an instance from a file whose two lines hold the already encrypted address and password.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CommonInterfaces
{
	[Serializable]
	public struct ServerCredentialsOLD
	{
		string encryptedpassword;
		string encryptedaddress;

		[XmlIgnore]
		public string Address
		{
			get 
			{
				return this.Unsecure(this.encryptedaddress);
			}
			set
			{
				this.encryptedaddress = this.SecurePassword(value);
			}
		}
		[XmlIgnore]
		public string Password
		{
			get 
			{
				return this.Unsecure(this.encryptedpassword);
			}
			set
			{
				this.encryptedpassword = this.SecurePassword(value);
			}
		}

		[XmlAttribute]
		public string EncryptedPassword
		{
			get { return encryptedpassword; }
			set { encryptedpassword = value; }
		}
		[XmlAttribute]
		public string EncryptedAddress
		{
			get { return encryptedaddress; }
			set { encryptedaddress = value; }
		}

		/// <summary>
		/// The path argument is never read; both fields simply start as empty strings.
		/// </summary>
		public ServerCredentialsOLD(string path)
		{
			encryptedpassword = "";
			encryptedaddress = "";
		}

		public ServerCredentialsOLD(string address, string pass, bool Encrypted)
		{
			encryptedpassword = "";
			encryptedaddress = "";
			// Encrypted input is stored as given, while plain input goes through the Password and
			// Address setters so it is encrypted first.
			if (Encrypted)
			{
				encryptedpassword = pass;
				encryptedaddress = address;
			}
			else
			{
				encryptedpassword = "";
				string passd = "";
				passd = pass;
				this.Password = passd;
				encryptedaddress = "";
				string addrss = "";
				addrss = address;
				this.Address = addrss;
			}
		}

		string SecurePassword(string password)
		{
			return Interfaces.EncryptString(Interfaces.ToSecureString(password));
		}

		string Unsecure(string password)
		{
			return Interfaces.ToInsecureString(Interfaces.DecryptString(password));
		}

		public static ServerCredentialsOLD ParseOEC(string path)
		{
			ServerCredentialsOLD server_info = new ServerCredentialsOLD();

			try
			{
				if (File.Exists(path))
				{
					var server_lines = File.ReadAllLines(path);
					// A missing file, any other line count or an exception while reading returns
					// the default instance, whose fields are null rather than empty.
					if (server_lines.Count() == 2)
					{
						string add = server_lines[0];
						string pass = server_lines[1];
						server_info = new ServerCredentialsOLD(add, pass, true);
					}
				}
			}
			catch (Exception)
			{
			}

			return server_info;
		}
	}
}
