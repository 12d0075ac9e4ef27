using System.Security.Cryptography.X509Certificates;

namespace CommonInterfaces
{
    public static class CertificateHelper
    {
        /// <summary>True when the certificate carries its private key (saved as .pfx rather than .cer).</summary>
        public static bool HasPrivateKey(X509Certificate2 certificate)
        {
            return certificate != null && certificate.HasPrivateKey;
        }
    }
}
