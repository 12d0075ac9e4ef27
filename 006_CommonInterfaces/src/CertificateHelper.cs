using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace CommonInterfaces
{
    /// <summary>
    /// Loading, checking and saving the certificates that authenticate a client: PFX files that carry their own
    /// key, plain certificates (DER, CER or PEM), and a certificate with its private key in a separate PEM file.
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>True when the certificate carries its private key (saved as .pfx rather than .cer).</summary>
        public static bool HasPrivateKey(X509Certificate2 certificate)
        {
            return certificate != null && certificate.HasPrivateKey;
        }

        /// <summary>True for a PKCS#12 file name (.pfx or .p12).</summary>
        public static bool IsPfx(string path)
        {
            string extension = Path.GetExtension(path ?? "").ToLowerInvariant();
            return extension == ".pfx" || extension == ".p12";
        }

        /// <summary>True when the file loads as a certificate.</summary>
        public static bool IsCertificate(string path)
        {
            X509Certificate2 certificate = null;
            return TryLoadCertificate(path, ref certificate);
        }

        /// <summary>True when the file loads as a certificate that carries its private key.</summary>
        public static bool ContainsPublicAndPrivateKeys(string path)
        {
            return TryLoadPfxCertificate(path, out X509Certificate2 certificate) && certificate.HasPrivateKey;
        }

        public static bool TryLoadPfxCertificate(string path, out X509Certificate2 certificate)
        {
            certificate = null;
            try
            {
                certificate = new X509Certificate2(path, (string)null, X509KeyStorageFlags.Exportable);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryLoadCertificate(string path, ref X509Certificate2 certificate)
        {
            try
            {
                certificate = new X509Certificate2(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads the private key of a PEM file (a key pair or a bare private key).</summary>
        public static bool TryReadPemFile(string path, out AsymmetricKeyParameter key)
        {
            key = null;
            try
            {
                using (var reader = new StreamReader(path))
                {
                    object pem = new PemReader(reader).ReadObject();
                    key = pem is AsymmetricCipherKeyPair pair ? pair.Private : pem as AsymmetricKeyParameter;
                }
                return key != null && key.IsPrivate;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Joins a certificate file and the PEM file of its private key into one certificate with its key.</summary>
        public static bool TryLoadPfx(string certificatePath, string privateKeyPath, out X509Certificate2 certificate)
        {
            certificate = null;
            try
            {
                if (!TryReadPemFile(privateKeyPath, out AsymmetricKeyParameter key))
                    return false;
                var publicCertificate = DotNetUtilities.FromX509Certificate(new X509Certificate2(certificatePath));
                var store = new Pkcs12StoreBuilder().Build();
                store.SetKeyEntry("certificate", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(publicCertificate) });
                using (var stream = new MemoryStream())
                {
                    store.Save(stream, new char[0], new SecureRandom());
                    certificate = new X509Certificate2(stream.ToArray(), "", X509KeyStorageFlags.Exportable);
                }
                return certificate.HasPrivateKey;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryInstallCertificateToRootStore(X509Certificate2 certificate)
        {
            try
            {
                var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryWritePfxPrivateKey(string path, X509Certificate2 certificate)
        {
            try
            {
                File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryWriteDerPublicKey(string path, X509Certificate2 certificate)
        {
            try
            {
                File.WriteAllBytes(path, certificate.Export(X509ContentType.Cert));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
