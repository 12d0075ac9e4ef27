// Stands in for the OPC UA .NET stack: Opc.Ua.Security.Certificates - a builder of self-signed RSA application
// certificates and the subject alternative name extension of an application certificate.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    public static class X509Utils
    {
        public static HashAlgorithmName GetRSAHashAlgorithmName(uint hashSizeInBits) => Utils.GetRSAHashAlgorithmName(hashSizeInBits);
    }
}

namespace Opc.Ua.Security.Certificates
{
    /// <summary>The application URI and host names of a certificate, as a subject alternative name extension.</summary>
    public class X509SubjectAltNameExtension : X509Extension
    {
        public X509SubjectAltNameExtension(string applicationUri, IEnumerable<string> domainNames) : base(Build(applicationUri, domainNames), false)
        {
            Uris = new List<string>(); DomainNames = new List<string>();
            if (!string.IsNullOrEmpty(applicationUri)) Uris.Add(applicationUri);
            if (domainNames != null) DomainNames.AddRange(domainNames);
        }
        public List<string> Uris { get; }
        public List<string> DomainNames { get; }
        private static X509Extension Build(string applicationUri, IEnumerable<string> domainNames)
        {
            SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
            if (!string.IsNullOrEmpty(applicationUri) && Uri.TryCreate(applicationUri, UriKind.Absolute, out Uri uri)) san.AddUri(uri);
            foreach (string name in domainNames ?? new string[0])
            {
                if (System.Net.IPAddress.TryParse(name, out System.Net.IPAddress ip)) san.AddIpAddress(ip);
                else if (!string.IsNullOrEmpty(name)) san.AddDnsName(name);
            }
            return san.Build();
        }
    }

    public interface ICertificateBuilderCreateForRSA { X509Certificate2 CreateForRSA(); }

    /// <summary>Collects subject, validity, hash, key size and extensions, then creates a self-signed RSA certificate.</summary>
    public class CertificateBuilder : ICertificateBuilderCreateForRSA
    {
        private readonly string m_subjectName;
        private readonly List<X509Extension> m_extensions = new List<X509Extension>();
        private DateTime m_notBefore = DateTime.UtcNow.AddDays(-1);
        private DateTime m_notAfter = DateTime.UtcNow.AddMonths(CertificateFactory.DefaultLifeTime);
        private HashAlgorithmName m_hash = HashAlgorithmName.SHA256;
        private int m_keySize = CertificateFactory.DefaultKeySize;
        private CertificateBuilder(string subjectName) { m_subjectName = subjectName; }
        public static CertificateBuilder Create(string subjectName) => new CertificateBuilder(subjectName);
        public CertificateBuilder AddExtension(X509Extension extension) { m_extensions.Add(extension); return this; }
        public CertificateBuilder SetNotBefore(DateTime notBefore) { m_notBefore = notBefore; return this; }
        public CertificateBuilder SetNotAfter(DateTime notAfter) { m_notAfter = notAfter; return this; }
        public CertificateBuilder SetHashAlgorithm(HashAlgorithmName hashAlgorithmName) { m_hash = hashAlgorithmName; return this; }
        public ICertificateBuilderCreateForRSA SetRSAKeySize(ushort keySize) { m_keySize = keySize; return this; }
        public X509Certificate2 CreateForRSA()
        {
            using (RSA rsa = RSA.Create(m_keySize))
            {
                CertificateRequest request = new CertificateRequest(m_subjectName, rsa, m_hash, RSASignaturePadding.Pkcs1);
                foreach (X509Extension e in m_extensions) request.CertificateExtensions.Add(e);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.NonRepudiation, true));
                using (X509Certificate2 created = request.CreateSelfSigned(m_notBefore, m_notAfter))
                    return new X509Certificate2(created.Export(X509ContentType.Pfx), (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
        }
    }
}
