// Stand-in for the Xi SDK client credentials (Xi.Client.Credentials): a user name and password kept encoded
// in memory, with the key that decodes them.
using System;
using System.Text;

namespace Xi.Client.Credentials
{
    /// <summary>An encoding key: Encode turns text into its encoded form, Decode turns it back.</summary>
    public class XiEncode
    {
        private readonly byte[] _key;
        public XiEncode() { Id = Guid.NewGuid(); _key = Id.ToByteArray(); }

        public Guid Id { get; private set; }

        public string Encode(string text) { return text == null ? null : Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text))); }
        public string Decode(string encoded) { return encoded == null ? null : Encoding.UTF8.GetString(Xor(Convert.FromBase64String(encoded))); }

        private byte[] Xor(byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++) result[i] = (byte)(data[i] ^ _key[i % _key.Length]);
            return result;
        }
    }

    /// <summary>The credentials of a context, encoded with an XiEncode key.</summary>
    public class XiUserInfo
    {
        private readonly string _userName;
        private readonly string _password;

        public XiUserInfo(Func<string, string> encode, string userName, string password)
        {
            _userName = encode(userName);
            _password = encode(password);
        }

        /// <summary>The id of the key the credentials were encoded with.</summary>
        public Guid Id { get; set; }

        /// <summary>userData is the XiEncode key the credentials were encoded with.</summary>
        public string UserName(object userData) { return ((XiEncode)userData).Decode(_userName); }
        public string Password(object userData) { return ((XiEncode)userData).Decode(_password); }
    }
}
