using System.Security.Cryptography.X509Certificates;

namespace CommonInterfaces
{
    //adding extra info to X509Certificate2 like its public and private key paths
    public class X509CertificateContainer : X509Certificate2
    {
        public string PublicKeyPath { get; set; }
        public string PrivateKeyPath { get; set; }
        /// <summary>
        /// Copies the given certificate. The key paths are stored as passed, without any checking.
        /// </summary>
        public X509CertificateContainer(string public_key, string private_key, X509Certificate2 certificate) : base(certificate)
        {
            PublicKeyPath = public_key;
            PrivateKeyPath = private_key;
        }
    }
}
