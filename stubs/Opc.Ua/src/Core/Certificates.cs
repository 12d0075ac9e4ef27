// Stands in for the OPC UA .NET stack: Opc.Ua.Security.Certificates - a builder of self-signed RSA application
// certificates (made with BouncyCastle) and the subject alternative name extension of an application certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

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
            List<GeneralName> names = new List<GeneralName>();
            if (!string.IsNullOrEmpty(applicationUri) && Uri.TryCreate(applicationUri, UriKind.Absolute, out Uri uri)) names.Add(new GeneralName(GeneralName.UniformResourceIdentifier, uri.ToString()));
            foreach (string name in domainNames ?? new string[0])
            {
                if (System.Net.IPAddress.TryParse(name, out System.Net.IPAddress ip)) names.Add(new GeneralName(GeneralName.IPAddress, ip.ToString()));
                else if (!string.IsNullOrEmpty(name)) names.Add(new GeneralName(GeneralName.DnsName, name));
            }
            return new X509Extension(X509Extensions.SubjectAlternativeName.Id, new GeneralNames(names.ToArray()).GetDerEncoded(), false);
        }
    }

    public interface ICertificateBuilderCreateForRSA { X509Certificate2 CreateForRSA(); }

    public interface ICertificateBuilder
    {
        CertificateBuilder SetNotBefore(DateTime notBefore);
        CertificateBuilder SetNotAfter(DateTime notAfter);
        CertificateBuilder SetHashAlgorithm(HashAlgorithmName hashAlgorithmName);
        ICertificateBuilderCreateForRSA SetRSAKeySize(ushort keySize);
    }

    /// <summary>Collects subject, validity, hash, key size and extensions, then creates a self-signed RSA certificate.</summary>
    public class CertificateBuilder : ICertificateBuilder, ICertificateBuilderCreateForRSA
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
        public X509Certificate2 CreateForRSA() => SelfSignedCertificate.Create(m_subjectName, m_keySize, m_hash, m_notBefore, m_notAfter, m_extensions, false);
    }

    /// <summary>
    /// Creates a self-signed RSA certificate with its private key (with BouncyCastle, as the stack does on .NET
    /// Framework): the given extensions, then basic constraints (no CA) and the key usages of an application certificate.
    /// </summary>
    internal static class SelfSignedCertificate
    {
        public static X509Certificate2 Create(string subjectName, int keySize, HashAlgorithmName hash, DateTime notBefore, DateTime notAfter, IEnumerable<X509Extension> extensions, bool certSign)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keygenerator = new RsaKeyPairGenerator();
            keygenerator.Init(new KeyGenerationParameters(random, keySize));
            AsymmetricCipherKeyPair keys = keygenerator.GenerateKeyPair();

            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            X509Name name = new X509Name(subjectName);
            generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(notBefore.ToUniversalTime());
            generator.SetNotAfter(notAfter.ToUniversalTime());
            generator.SetPublicKey(keys.Public);
            foreach (X509Extension e in extensions ?? new X509Extension[0]) generator.AddExtension(new DerObjectIdentifier(e.Oid.Value), e.Critical, Asn1Object.FromByteArray(e.RawData));
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            int usage = KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment | KeyUsage.NonRepudiation | (certSign ? KeyUsage.KeyCertSign : 0);
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(usage));
            string algorithm = hash == HashAlgorithmName.SHA512 ? "SHA512WITHRSA" : hash == HashAlgorithmName.SHA384 ? "SHA384WITHRSA" : hash == HashAlgorithmName.SHA1 ? "SHA1WITHRSA" : "SHA256WITHRSA";
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory(algorithm, keys.Private, random));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            const string password = "pfx";
            using (MemoryStream stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), random);
                return new X509Certificate2(stream.ToArray(), password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
        }
    }
}
