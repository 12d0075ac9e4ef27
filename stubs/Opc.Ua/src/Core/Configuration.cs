// Stands in for the OPC UA .NET stack: the application configuration (loaded from the standard XML configuration
// file, found through an app.config section), certificate identifiers, stores and trust lists, and the certificate
// validator.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Opc.Ua
{
    internal static class ConfigXml
    {
        public const string Namespace = "http://opcfoundation.org/UA/SDK/Configuration.xsd";
        public static XmlElement Child(XmlElement parent, string name)
        {
            if (parent == null) return null;
            foreach (XmlNode n in parent.ChildNodes) if (n is XmlElement e && e.LocalName == name) return e;
            return null;
        }
        public static string Text(XmlElement parent, string name, string def = null) => Child(parent, name)?.InnerText.Trim() ?? def;
        public static int Int(XmlElement parent, string name, int def) => int.TryParse(Text(parent, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
        public static double Dbl(XmlElement parent, string name, double def) => double.TryParse(Text(parent, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : def;
        public static bool Bool(XmlElement parent, string name, bool def) => bool.TryParse(Text(parent, name), out bool v) ? v : def;
        public static StringCollection Strings(XmlElement parent, string name)
        {
            StringCollection list = new StringCollection();
            XmlElement e = Child(parent, name);
            if (e != null) foreach (XmlNode n in e.ChildNodes) if (n is XmlElement s) list.Add(s.InnerText.Trim());
            return list;
        }
        public static void Write(XmlWriter w, string name, object value)
        {
            if (value == null) return;
            w.WriteElementString(name, Namespace, value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        public static void WriteStrings(XmlWriter w, string name, IEnumerable<string> values)
        {
            w.WriteStartElement(name, Namespace);
            foreach (string s in values ?? Enumerable.Empty<string>()) w.WriteElementString("String", "http://opcfoundation.org/UA/2008/02/Types.xsd", s);
            w.WriteEndElement();
        }
    }

    public class CertificateStoreIdentifier
    {
        public string StoreType { get; set; } = CertificateStoreType.Directory;
        public string StorePath { get; set; }
        public string StoreName { get; set; }
        public string StoreLocation { get; set; }
        public CertificateTrustList ToTrustList() => new CertificateTrustList { StoreType = StoreType, StorePath = StorePath };
        public virtual ICertificateStore OpenStore() => new DirectoryCertificateStore(StorePath);
        public static ICertificateStore CreateStore(string storeType) => new DirectoryCertificateStore(null);
        public override string ToString() => StoreType + ":" + StorePath;
        internal void Read(XmlElement e)
        {
            if (e == null) return;
            StoreType = ConfigXml.Text(e, "StoreType", StoreType);
            StorePath = ConfigXml.Text(e, "StorePath", StorePath);
        }
        internal virtual void WriteBody(XmlWriter w) { ConfigXml.Write(w, "StoreType", StoreType); ConfigXml.Write(w, "StorePath", StorePath); }
    }

    public static class CertificateStoreType
    {
        public const string Directory = "Directory";
        public const string X509Store = "X509Store";
    }

    public class CertificateTrustList : CertificateStoreIdentifier
    {
        public CertificateIdentifierCollection TrustedCertificates { get; set; } = new CertificateIdentifierCollection();
    }

    public class CertificateIdentifier
    {
        private X509Certificate2 m_certificate;
        public CertificateIdentifier() { }
        public CertificateIdentifier(X509Certificate2 certificate) { m_certificate = certificate; }
        public CertificateIdentifier(byte[] rawData) { m_certificate = new X509Certificate2(rawData); }
        public string StoreType { get; set; } = CertificateStoreType.Directory;
        public string StorePath { get; set; }
        public string SubjectName { get; set; }
        public string Thumbprint { get; set; }
        public byte[] RawData { get => m_certificate?.RawData; set => m_certificate = value != null ? new X509Certificate2(value) : null; }
        public X509Certificate2 Certificate { get => m_certificate; set => m_certificate = value; }
        public ICertificateStore OpenStore() => new DirectoryCertificateStore(StorePath);

        /// <summary>
        /// The certificate of the collection with the thumbprint, else the first with the subject name; with
        /// needPrivateKey only certificates that carry their private key count.
        /// </summary>
        public static X509Certificate2 Find(X509Certificate2Collection collection, string thumbprint, string subjectName, bool needPrivateKey)
        {
            var candidates = collection.Cast<X509Certificate2>().Where(c => !needPrivateKey || c.HasPrivateKey).ToList();
            return candidates.FirstOrDefault(c => !string.IsNullOrEmpty(thumbprint) && string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(c => !string.IsNullOrEmpty(subjectName) && (c.Subject == subjectName || c.Subject.Contains("CN=" + subjectName)));
        }

        /// <summary>Finds the certificate in its store by thumbprint or subject name.</summary>
        public Task<X509Certificate2> Find() => Find(false);
        public async Task<X509Certificate2> Find(bool needPrivateKey)
        {
            if (m_certificate != null && (!needPrivateKey || m_certificate.HasPrivateKey)) return m_certificate;
            ICertificateStore store = OpenStore();
            X509Certificate2Collection all = await store.Enumerate().ConfigureAwait(false);
            foreach (X509Certificate2 c in all)
            {
                if (needPrivateKey && !c.HasPrivateKey) continue;
                if (!string.IsNullOrEmpty(Thumbprint) && string.Equals(c.Thumbprint, Thumbprint, StringComparison.OrdinalIgnoreCase)) return m_certificate = c;
                if (string.IsNullOrEmpty(Thumbprint) && !string.IsNullOrEmpty(SubjectName) && SubjectMatches(c, SubjectName)) return m_certificate = c;
            }
            return null;
        }
        internal static bool SubjectMatches(X509Certificate2 c, string subject)
        {
            string cn = subject.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? subject.Split(',')[0].Substring(3) : subject;
            return c.Subject.IndexOf("CN=" + cn, StringComparison.OrdinalIgnoreCase) >= 0 || string.Equals(c.Subject, subject, StringComparison.OrdinalIgnoreCase);
        }
        public Task<X509Certificate2> LoadPrivateKey(string password) => Find(true);
        public override string ToString() => SubjectName ?? Thumbprint ?? string.Empty;
    }

    public class CertificateIdentifierCollection : List<CertificateIdentifier>
    {
        /// <summary>Adds a certificate held in memory (the list serves as a certificate store).</summary>
        public Task Add(X509Certificate2 certificate, string password) { Add(new CertificateIdentifier(certificate)); return Task.CompletedTask; }
    }

    public interface ICertificateStore : IDisposable
    {
        Task<X509Certificate2Collection> Enumerate();
        Task Add(X509Certificate2 certificate, string password = null);
        Task<bool> Delete(string thumbprint);
        Task<X509Certificate2Collection> FindByThumbprint(string thumbprint);
        void Close();
    }

    /// <summary>A certificate store kept as a folder: public certificates in certs/, private keys in private/.</summary>
    public class DirectoryCertificateStore : ICertificateStore
    {
        public DirectoryCertificateStore() { }
        public DirectoryCertificateStore(string storePath) { Open(storePath); }
        public string Directory { get; private set; }
        public void Open(string location) { Directory = string.IsNullOrEmpty(location) ? null : Utils.GetAbsoluteDirectoryPath(location, true, false, true); }
        private string Certs => Directory == null ? null : Path.Combine(Directory, "certs");
        public Task<X509Certificate2Collection> Enumerate()
        {
            X509Certificate2Collection result = new X509Certificate2Collection();
            foreach (string folder in new[] { Certs, Directory == null ? null : Path.Combine(Directory, "private") })
            {
                if (folder == null || !System.IO.Directory.Exists(folder)) continue;
                foreach (string file in System.IO.Directory.GetFiles(folder))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext != ".der" && ext != ".cer" && ext != ".pfx") continue;
                    try { result.Add(new X509Certificate2(file, (string)null, X509KeyStorageFlags.Exportable)); } catch (Exception) { }
                }
            }
            return Task.FromResult(result);
        }
        public Task Add(X509Certificate2 certificate, string password = null)
        {
            if (Directory == null || certificate == null) return Task.CompletedTask;
            System.IO.Directory.CreateDirectory(Certs);
            string name = (certificate.GetNameInfo(X509NameType.SimpleName, false) ?? "cert") + " [" + certificate.Thumbprint + "].der";
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            File.WriteAllBytes(Path.Combine(Certs, name), certificate.RawData);
            return Task.CompletedTask;
        }
        public Task<bool> Delete(string thumbprint)
        {
            bool found = false;
            if (Certs != null && System.IO.Directory.Exists(Certs))
                foreach (string file in System.IO.Directory.GetFiles(Certs, "*" + thumbprint + "*")) { File.Delete(file); found = true; }
            return Task.FromResult(found);
        }
        public async Task<X509Certificate2Collection> FindByThumbprint(string thumbprint)
        {
            X509Certificate2Collection all = await Enumerate().ConfigureAwait(false);
            return new X509Certificate2Collection(all.Cast<X509Certificate2>().Where(c => string.Equals(c.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase)).ToArray());
        }
        public void Close() { }
        public void Dispose() { }
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; } = new CertificateIdentifier();
        public CertificateTrustList TrustedIssuerCertificates { get; set; } = new CertificateTrustList();
        public CertificateTrustList TrustedPeerCertificates { get; set; } = new CertificateTrustList();
        public CertificateTrustList TrustedUserCertificates { get; set; } = new CertificateTrustList();
        public CertificateStoreIdentifier RejectedCertificateStore { get; set; } = new CertificateStoreIdentifier();
        public bool AutoAcceptUntrustedCertificates { get; set; }
        public bool RejectSHA1SignedCertificates { get; set; } = true;
        public bool RejectUnknownRevocationStatus { get; set; }
        public ushort MinimumCertificateKeySize { get; set; } = 1024;
        public bool AddAppCertToTrustedStore { get; set; } = true;
        public bool SendCertificateChain { get; set; }
        public int NonceLength { get; set; } = 32;
        public void Validate() { }
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; } = 120000;
        public int MaxStringLength { get; set; } = 1048576;
        public int MaxByteStringLength { get; set; } = 1048576;
        public int MaxArrayLength { get; set; } = 65535;
        public int MaxMessageSize { get; set; } = 4194304;
        public int MaxBufferSize { get; set; } = 65535;
        public int ChannelLifetime { get; set; } = 300000;
        public int SecurityTokenLifetime { get; set; } = 3600000;
    }

    public class ServerSecurityPolicy
    {
        public MessageSecurityMode SecurityMode { get; set; } = MessageSecurityMode.None;
        public string SecurityPolicyUri { get; set; } = SecurityPolicies.None;
        public byte SecurityLevel { get; set; }
    }
    public class ServerSecurityPolicyCollection : List<ServerSecurityPolicy>
    {
        public ServerSecurityPolicyCollection() { }
        public ServerSecurityPolicyCollection(IEnumerable<ServerSecurityPolicy> items) : base(items) { }
    }

    public class ServerBaseConfiguration
    {
        public StringCollection BaseAddresses { get; set; } = new StringCollection();
        public StringCollection AlternateBaseAddresses { get; set; } = new StringCollection();
        public ServerSecurityPolicyCollection SecurityPolicies { get; set; } = new ServerSecurityPolicyCollection();
        public int MinRequestThreadCount { get; set; } = 10;
        public int MaxRequestThreadCount { get; set; } = 100;
        public int MaxQueuedRequestCount { get; set; } = 2000;
    }

    public class ServerConfiguration : ServerBaseConfiguration
    {
        public UserTokenPolicyCollection UserTokenPolicies { get; set; } = new UserTokenPolicyCollection();
        public bool DiagnosticsEnabled { get; set; }
        public int MaxSessionCount { get; set; } = 100;
        public int MinSessionTimeout { get; set; } = 10000;
        public int MaxSessionTimeout { get; set; } = 3600000;
        public int MaxBrowseContinuationPoints { get; set; } = 10;
        public int MaxQueryContinuationPoints { get; set; } = 10;
        public int MaxHistoryContinuationPoints { get; set; } = 100;
        public int MaxRequestAge { get; set; } = 600000;
        public int MinPublishingInterval { get; set; } = 100;
        public int MaxPublishingInterval { get; set; } = 3600000;
        public int PublishingResolution { get; set; } = 50;
        public int MaxSubscriptionLifetime { get; set; } = 3600000;
        public int MaxMessageQueueSize { get; set; } = 100;
        public int MaxNotificationQueueSize { get; set; } = 100;
        public int MaxNotificationsPerPublish { get; set; } = 1000;
        public int MinMetadataSamplingInterval { get; set; } = 1000;
        public int MaxRegistrationInterval { get; set; } = 30000;
        public int MinSubscriptionLifetime { get; set; } = 10000;
        public int MaxPublishRequestCount { get; set; } = 20;
        public int MaxSubscriptionCount { get; set; } = 100;
        public int MaxEventQueueSize { get; set; } = 10000;
        public string NodeManagerSaveFile { get; set; }
        public StringCollection ServerProfileArray { get; set; } = new StringCollection();
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; } = 60000;
        public StringCollection WellKnownDiscoveryUrls { get; set; } = new StringCollection();
        public int MinSubscriptionLifetime { get; set; } = 10000;
        public string EndpointCacheFilePath { get; set; }
    }

    public class TraceConfiguration
    {
        public string OutputFilePath { get; set; }
        public bool DeleteOnLoad { get; set; }
        public int TraceMasks { get; set; }
        /// <summary>Sends the stack's trace to the configured file.</summary>
        public void ApplySettings()
        {
            if (DeleteOnLoad && !string.IsNullOrEmpty(OutputFilePath))
            {
                string path = Utils.GetAbsoluteFilePath(OutputFilePath, true, false, false);
                if (path != null && File.Exists(path)) File.Delete(path);
            }
            Utils.SetTraceOutput(OutputFilePath, TraceMasks);
        }
    }

    /// <summary>The whole configuration of a UA application, as stored in its XML configuration file.</summary>
    public class ApplicationConfiguration
    {
        public ApplicationConfiguration() { }
        public string ApplicationName { get; set; }
        public string ApplicationUri { get; set; }
        public string ProductUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; } = new SecurityConfiguration();
        public TransportQuotas TransportQuotas { get; set; } = new TransportQuotas();
        public ServerConfiguration ServerConfiguration { get; set; }
        public ClientConfiguration ClientConfiguration { get; set; }
        public TraceConfiguration TraceConfiguration { get; set; } = new TraceConfiguration();
        public CertificateValidator CertificateValidator { get; set; } = new CertificateValidator();
        public string SourceFilePath { get; private set; }
        public bool DisableHiResClock { get; set; }
        public XmlElementCollection Extensions { get; set; } = new XmlElementCollection();
        public int OperationTimeout => TransportQuotas?.OperationTimeout ?? 120000;

        /// <summary>Reads the configuration file path from the app.config section of that name.</summary>
        public static string GetFilePathFromAppConfig(string sectionName)
        {
            try
            {
                System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConfigurationSection section = exe.GetSection(sectionName);
                string path = null;
                if (section != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(section.SectionInformation.GetRawXml());
                    foreach (XmlElement e in doc.GetElementsByTagName("*").OfType<XmlElement>())
                        if (e.LocalName == "FilePath") { path = e.InnerText.Trim(); break; }
                }
                if (string.IsNullOrEmpty(path)) path = sectionName + ".Config.xml";
                return Utils.GetAbsoluteFilePath(path, true, false, false) ?? path;
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Could not read the configuration location from section {0}.", sectionName);
                return null;
            }
        }

        public static ApplicationConfiguration LoadWithNoValidation(FileInfo file, Type systemType)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file.FullName);
            ApplicationConfiguration configuration = systemType != null && systemType != typeof(ApplicationConfiguration)
                ? (ApplicationConfiguration)Activator.CreateInstance(systemType) : new ApplicationConfiguration();
            configuration.ReadXml(doc.DocumentElement);
            configuration.SourceFilePath = file.FullName;
            return configuration;
        }

        public static Task<ApplicationConfiguration> Load(FileInfo file, ApplicationType applicationType, Type systemType) => Load(file, applicationType, systemType, true);
        public static async Task<ApplicationConfiguration> Load(FileInfo file, ApplicationType applicationType, Type systemType, bool applyTraceSettings)
        {
            if (!file.Exists) throw new ServiceResultException(StatusCodes.BadConfigurationError, "Configuration file does not exist: " + file.FullName);
            ApplicationConfiguration configuration = LoadWithNoValidation(file, systemType);
            configuration.ApplicationType = applicationType;
            if (applyTraceSettings) configuration.TraceConfiguration?.ApplySettings();
            await configuration.Validate(applicationType).ConfigureAwait(false);
            return configuration;
        }
        public static Task<ApplicationConfiguration> Load(string sectionName, ApplicationType applicationType)
            => Load(new FileInfo(GetFilePathFromAppConfig(sectionName)), applicationType, null);

        /// <summary>Checks that the parts that the application type needs are present and fills in the certificate validator.</summary>
        public async Task Validate(ApplicationType applicationType)
        {
            if (string.IsNullOrEmpty(ApplicationName)) throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationName must be specified.");
            if (SecurityConfiguration == null) throw new ServiceResultException(StatusCodes.BadConfigurationError, "SecurityConfiguration must be specified.");
            if ((applicationType == ApplicationType.Server || applicationType == ApplicationType.ClientAndServer) && ServerConfiguration == null)
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ServerConfiguration must be specified.");
            if ((applicationType == ApplicationType.Client || applicationType == ApplicationType.ClientAndServer) && ClientConfiguration == null)
                ClientConfiguration = new ClientConfiguration();
            if (string.IsNullOrEmpty(ApplicationUri)) ApplicationUri = "urn:" + Utils.GetHostName() + ":" + ApplicationName;
            if (CertificateValidator == null) CertificateValidator = new CertificateValidator();
            await CertificateValidator.Update(this).ConfigureAwait(false);
        }

        /// <summary>The host names of the server's base addresses, with localhost replaced by this machine's name.</summary>
        public IList<string> GetServerDomainNames()
        {
            List<string> names = new List<string>();
            foreach (string address in ServerConfiguration?.BaseAddresses ?? new StringCollection())
            {
                Uri uri = Utils.ParseUri(address);
                if (uri == null) continue;
                string host = uri.DnsSafeHost == "localhost" ? Utils.GetHostName() : uri.DnsSafeHost;
                if (!names.Contains(host, StringComparer.OrdinalIgnoreCase)) names.Add(host);
            }
            if (names.Count == 0) names.Add(Utils.GetHostName());
            return names;
        }

        public void SaveToFile(string filePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(filePath, settings)) WriteXml(w);
            SourceFilePath = filePath;
        }

        public static string SerializeToXml(ApplicationConfiguration configuration)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true })) configuration.WriteXml(w);
            return sb.ToString();
        }

        internal void ReadXml(XmlElement root)
        {
            ApplicationName = ConfigXml.Text(root, "ApplicationName");
            ApplicationUri = ConfigXml.Text(root, "ApplicationUri");
            ProductUri = ConfigXml.Text(root, "ProductUri");
            string type = ConfigXml.Text(root, "ApplicationType");
            if (type != null)
            {
                int us = type.LastIndexOf('_');
                string name = us >= 0 ? type.Substring(0, us) : type;
                if (Enum.TryParse(name, out ApplicationType at)) ApplicationType = at;
            }
            XmlElement sec = ConfigXml.Child(root, "SecurityConfiguration");
            if (sec != null)
            {
                SecurityConfiguration s = new SecurityConfiguration();
                XmlElement ac = ConfigXml.Child(sec, "ApplicationCertificate");
                if (ac != null)
                {
                    s.ApplicationCertificate.StoreType = ConfigXml.Text(ac, "StoreType", CertificateStoreType.Directory);
                    s.ApplicationCertificate.StorePath = ConfigXml.Text(ac, "StorePath");
                    s.ApplicationCertificate.SubjectName = ConfigXml.Text(ac, "SubjectName");
                    s.ApplicationCertificate.Thumbprint = ConfigXml.Text(ac, "Thumbprint");
                }
                s.TrustedIssuerCertificates.Read(ConfigXml.Child(sec, "TrustedIssuerCertificates"));
                s.TrustedPeerCertificates.Read(ConfigXml.Child(sec, "TrustedPeerCertificates"));
                s.TrustedUserCertificates.Read(ConfigXml.Child(sec, "TrustedUserCertificates"));
                s.RejectedCertificateStore.Read(ConfigXml.Child(sec, "RejectedCertificateStore"));
                s.AutoAcceptUntrustedCertificates = ConfigXml.Bool(sec, "AutoAcceptUntrustedCertificates", false);
                s.RejectSHA1SignedCertificates = ConfigXml.Bool(sec, "RejectSHA1SignedCertificates", true);
                s.MinimumCertificateKeySize = (ushort)ConfigXml.Int(sec, "MinimumCertificateKeySize", 1024);
                SecurityConfiguration = s;
            }
            XmlElement tq = ConfigXml.Child(root, "TransportQuotas");
            if (tq != null)
            {
                TransportQuotas = new TransportQuotas
                {
                    OperationTimeout = ConfigXml.Int(tq, "OperationTimeout", 120000),
                    MaxStringLength = ConfigXml.Int(tq, "MaxStringLength", 1048576),
                    MaxByteStringLength = ConfigXml.Int(tq, "MaxByteStringLength", 1048576),
                    MaxArrayLength = ConfigXml.Int(tq, "MaxArrayLength", 65535),
                    MaxMessageSize = ConfigXml.Int(tq, "MaxMessageSize", 4194304),
                    MaxBufferSize = ConfigXml.Int(tq, "MaxBufferSize", 65535),
                    ChannelLifetime = ConfigXml.Int(tq, "ChannelLifetime", 300000),
                    SecurityTokenLifetime = ConfigXml.Int(tq, "SecurityTokenLifetime", 3600000),
                };
            }
            XmlElement sc = ConfigXml.Child(root, "ServerConfiguration");
            if (sc != null)
            {
                ServerConfiguration s = new ServerConfiguration();
                s.BaseAddresses = ConfigXml.Strings(sc, "BaseAddresses");
                s.AlternateBaseAddresses = ConfigXml.Strings(sc, "AlternateBaseAddresses");
                XmlElement sp = ConfigXml.Child(sc, "SecurityPolicies");
                if (sp != null)
                    foreach (XmlElement p in sp.ChildNodes.OfType<XmlElement>())
                    {
                        string mode = ConfigXml.Text(p, "SecurityMode", "None_1");
                        int us = mode.LastIndexOf('_');
                        Enum.TryParse(us >= 0 ? mode.Substring(0, us) : mode, out MessageSecurityMode msm);
                        s.SecurityPolicies.Add(new ServerSecurityPolicy { SecurityMode = msm, SecurityPolicyUri = ConfigXml.Text(p, "SecurityPolicyUri", SecurityPolicies.None), SecurityLevel = (byte)ConfigXml.Int(p, "SecurityLevel", 0) });
                    }
                XmlElement ut = ConfigXml.Child(sc, "UserTokenPolicies");
                if (ut != null)
                    foreach (XmlElement p in ut.ChildNodes.OfType<XmlElement>())
                    {
                        string tt = ConfigXml.Text(p, "TokenType", "Anonymous_0");
                        int us = tt.LastIndexOf('_');
                        Enum.TryParse(us >= 0 ? tt.Substring(0, us) : tt, out UserTokenType utt);
                        s.UserTokenPolicies.Add(new UserTokenPolicy { TokenType = utt, SecurityPolicyUri = ConfigXml.Text(p, "SecurityPolicyUri") });
                    }
                s.MinRequestThreadCount = ConfigXml.Int(sc, "MinRequestThreadCount", s.MinRequestThreadCount);
                s.MaxRequestThreadCount = ConfigXml.Int(sc, "MaxRequestThreadCount", s.MaxRequestThreadCount);
                s.MaxQueuedRequestCount = ConfigXml.Int(sc, "MaxQueuedRequestCount", s.MaxQueuedRequestCount);
                s.DiagnosticsEnabled = ConfigXml.Bool(sc, "DiagnosticsEnabled", false);
                s.MaxSessionCount = ConfigXml.Int(sc, "MaxSessionCount", s.MaxSessionCount);
                s.MinSessionTimeout = ConfigXml.Int(sc, "MinSessionTimeout", s.MinSessionTimeout);
                s.MaxSessionTimeout = ConfigXml.Int(sc, "MaxSessionTimeout", s.MaxSessionTimeout);
                s.MaxBrowseContinuationPoints = ConfigXml.Int(sc, "MaxBrowseContinuationPoints", s.MaxBrowseContinuationPoints);
                s.MaxQueryContinuationPoints = ConfigXml.Int(sc, "MaxQueryContinuationPoints", s.MaxQueryContinuationPoints);
                s.MaxHistoryContinuationPoints = ConfigXml.Int(sc, "MaxHistoryContinuationPoints", s.MaxHistoryContinuationPoints);
                s.MaxRequestAge = ConfigXml.Int(sc, "MaxRequestAge", s.MaxRequestAge);
                s.MinPublishingInterval = ConfigXml.Int(sc, "MinPublishingInterval", s.MinPublishingInterval);
                s.MaxPublishingInterval = ConfigXml.Int(sc, "MaxPublishingInterval", s.MaxPublishingInterval);
                s.PublishingResolution = ConfigXml.Int(sc, "PublishingResolution", s.PublishingResolution);
                s.MaxSubscriptionLifetime = ConfigXml.Int(sc, "MaxSubscriptionLifetime", s.MaxSubscriptionLifetime);
                s.MaxMessageQueueSize = ConfigXml.Int(sc, "MaxMessageQueueSize", s.MaxMessageQueueSize);
                s.MaxNotificationQueueSize = ConfigXml.Int(sc, "MaxNotificationQueueSize", s.MaxNotificationQueueSize);
                s.MaxNotificationsPerPublish = ConfigXml.Int(sc, "MaxNotificationsPerPublish", s.MaxNotificationsPerPublish);
                s.MinMetadataSamplingInterval = ConfigXml.Int(sc, "MinMetadataSamplingInterval", s.MinMetadataSamplingInterval);
                s.MaxRegistrationInterval = ConfigXml.Int(sc, "MaxRegistrationInterval", s.MaxRegistrationInterval);
                s.MinSubscriptionLifetime = ConfigXml.Int(sc, "MinSubscriptionLifetime", s.MinSubscriptionLifetime);
                s.MaxPublishRequestCount = ConfigXml.Int(sc, "MaxPublishRequestCount", s.MaxPublishRequestCount);
                s.MaxSubscriptionCount = ConfigXml.Int(sc, "MaxSubscriptionCount", s.MaxSubscriptionCount);
                s.MaxEventQueueSize = ConfigXml.Int(sc, "MaxEventQueueSize", s.MaxEventQueueSize);
                s.NodeManagerSaveFile = ConfigXml.Text(sc, "NodeManagerSaveFile");
                ServerConfiguration = s;
            }
            XmlElement cc = ConfigXml.Child(root, "ClientConfiguration");
            if (cc != null)
            {
                ClientConfiguration = new ClientConfiguration
                {
                    DefaultSessionTimeout = ConfigXml.Int(cc, "DefaultSessionTimeout", 60000),
                    WellKnownDiscoveryUrls = ConfigXml.Strings(cc, "WellKnownDiscoveryUrls"),
                    MinSubscriptionLifetime = ConfigXml.Int(cc, "MinSubscriptionLifetime", 10000),
                    EndpointCacheFilePath = ConfigXml.Text(cc, "EndpointCacheFilePath"),
                };
            }
            XmlElement tc = ConfigXml.Child(root, "TraceConfiguration");
            if (tc != null)
                TraceConfiguration = new TraceConfiguration
                {
                    OutputFilePath = ConfigXml.Text(tc, "OutputFilePath"),
                    DeleteOnLoad = ConfigXml.Bool(tc, "DeleteOnLoad", false),
                    TraceMasks = ConfigXml.Int(tc, "TraceMasks", 0),
                };
            XmlElement ext = ConfigXml.Child(root, "Extensions");
            if (ext != null) foreach (XmlElement e in ext.ChildNodes.OfType<XmlElement>()) Extensions.Add(e);
        }

        internal void WriteXml(XmlWriter w)
        {
            string ns = ConfigXml.Namespace;
            w.WriteStartElement("ApplicationConfiguration", ns);
            ConfigXml.Write(w, "ApplicationName", ApplicationName);
            ConfigXml.Write(w, "ApplicationUri", ApplicationUri);
            ConfigXml.Write(w, "ProductUri", ProductUri);
            ConfigXml.Write(w, "ApplicationType", ApplicationType + "_" + (int)ApplicationType);
            if (SecurityConfiguration != null)
            {
                SecurityConfiguration s = SecurityConfiguration;
                w.WriteStartElement("SecurityConfiguration", ns);
                w.WriteStartElement("ApplicationCertificate", ns);
                ConfigXml.Write(w, "StoreType", s.ApplicationCertificate.StoreType);
                ConfigXml.Write(w, "StorePath", s.ApplicationCertificate.StorePath);
                ConfigXml.Write(w, "SubjectName", s.ApplicationCertificate.SubjectName);
                ConfigXml.Write(w, "Thumbprint", s.ApplicationCertificate.Thumbprint);
                w.WriteEndElement();
                foreach (var pair in new (string, CertificateStoreIdentifier)[] { ("TrustedIssuerCertificates", s.TrustedIssuerCertificates), ("TrustedPeerCertificates", s.TrustedPeerCertificates), ("RejectedCertificateStore", s.RejectedCertificateStore) })
                {
                    if (pair.Item2 == null) continue;
                    w.WriteStartElement(pair.Item1, ns); pair.Item2.WriteBody(w); w.WriteEndElement();
                }
                ConfigXml.Write(w, "AutoAcceptUntrustedCertificates", s.AutoAcceptUntrustedCertificates);
                ConfigXml.Write(w, "RejectSHA1SignedCertificates", s.RejectSHA1SignedCertificates);
                ConfigXml.Write(w, "MinimumCertificateKeySize", s.MinimumCertificateKeySize);
                w.WriteEndElement();
            }
            if (TransportQuotas != null)
            {
                w.WriteStartElement("TransportQuotas", ns);
                ConfigXml.Write(w, "OperationTimeout", TransportQuotas.OperationTimeout);
                ConfigXml.Write(w, "MaxStringLength", TransportQuotas.MaxStringLength);
                ConfigXml.Write(w, "MaxByteStringLength", TransportQuotas.MaxByteStringLength);
                ConfigXml.Write(w, "MaxArrayLength", TransportQuotas.MaxArrayLength);
                ConfigXml.Write(w, "MaxMessageSize", TransportQuotas.MaxMessageSize);
                ConfigXml.Write(w, "MaxBufferSize", TransportQuotas.MaxBufferSize);
                ConfigXml.Write(w, "ChannelLifetime", TransportQuotas.ChannelLifetime);
                ConfigXml.Write(w, "SecurityTokenLifetime", TransportQuotas.SecurityTokenLifetime);
                w.WriteEndElement();
            }
            if (ServerConfiguration != null)
            {
                ServerConfiguration s = ServerConfiguration;
                w.WriteStartElement("ServerConfiguration", ns);
                ConfigXml.WriteStrings(w, "BaseAddresses", s.BaseAddresses);
                w.WriteStartElement("SecurityPolicies", ns);
                foreach (ServerSecurityPolicy p in s.SecurityPolicies)
                {
                    w.WriteStartElement("ServerSecurityPolicy", ns);
                    ConfigXml.Write(w, "SecurityMode", p.SecurityMode + "_" + (int)p.SecurityMode);
                    ConfigXml.Write(w, "SecurityPolicyUri", p.SecurityPolicyUri);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                ConfigXml.Write(w, "MinRequestThreadCount", s.MinRequestThreadCount);
                ConfigXml.Write(w, "MaxRequestThreadCount", s.MaxRequestThreadCount);
                ConfigXml.Write(w, "MaxQueuedRequestCount", s.MaxQueuedRequestCount);
                ConfigXml.Write(w, "DiagnosticsEnabled", s.DiagnosticsEnabled);
                ConfigXml.Write(w, "MaxSessionCount", s.MaxSessionCount);
                ConfigXml.Write(w, "MinSessionTimeout", s.MinSessionTimeout);
                ConfigXml.Write(w, "MaxSessionTimeout", s.MaxSessionTimeout);
                ConfigXml.Write(w, "MaxBrowseContinuationPoints", s.MaxBrowseContinuationPoints);
                ConfigXml.Write(w, "MaxQueryContinuationPoints", s.MaxQueryContinuationPoints);
                ConfigXml.Write(w, "MaxHistoryContinuationPoints", s.MaxHistoryContinuationPoints);
                ConfigXml.Write(w, "MaxRequestAge", s.MaxRequestAge);
                ConfigXml.Write(w, "MinPublishingInterval", s.MinPublishingInterval);
                ConfigXml.Write(w, "MaxPublishingInterval", s.MaxPublishingInterval);
                ConfigXml.Write(w, "PublishingResolution", s.PublishingResolution);
                ConfigXml.Write(w, "MaxSubscriptionLifetime", s.MaxSubscriptionLifetime);
                ConfigXml.Write(w, "MaxMessageQueueSize", s.MaxMessageQueueSize);
                ConfigXml.Write(w, "MaxNotificationQueueSize", s.MaxNotificationQueueSize);
                ConfigXml.Write(w, "MaxNotificationsPerPublish", s.MaxNotificationsPerPublish);
                ConfigXml.Write(w, "MinMetadataSamplingInterval", s.MinMetadataSamplingInterval);
                ConfigXml.Write(w, "MaxRegistrationInterval", s.MaxRegistrationInterval);
                ConfigXml.Write(w, "MinSubscriptionLifetime", s.MinSubscriptionLifetime);
                ConfigXml.Write(w, "MaxPublishRequestCount", s.MaxPublishRequestCount);
                ConfigXml.Write(w, "MaxSubscriptionCount", s.MaxSubscriptionCount);
                ConfigXml.Write(w, "MaxEventQueueSize", s.MaxEventQueueSize);
                w.WriteEndElement();
            }
            if (ClientConfiguration != null)
            {
                w.WriteStartElement("ClientConfiguration", ns);
                ConfigXml.Write(w, "DefaultSessionTimeout", ClientConfiguration.DefaultSessionTimeout);
                ConfigXml.WriteStrings(w, "WellKnownDiscoveryUrls", ClientConfiguration.WellKnownDiscoveryUrls);
                ConfigXml.Write(w, "MinSubscriptionLifetime", ClientConfiguration.MinSubscriptionLifetime);
                w.WriteEndElement();
            }
            if (TraceConfiguration != null)
            {
                w.WriteStartElement("TraceConfiguration", ns);
                ConfigXml.Write(w, "OutputFilePath", TraceConfiguration.OutputFilePath);
                ConfigXml.Write(w, "DeleteOnLoad", TraceConfiguration.DeleteOnLoad);
                ConfigXml.Write(w, "TraceMasks", TraceConfiguration.TraceMasks);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }

    public class XmlElementCollection : List<XmlElement> { }

    public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error, X509Certificate2 certificate) { Error = error; Certificate = certificate; }
        public ServiceResult Error { get; }
        public X509Certificate2 Certificate { get; }
        public bool Accept { get; set; }
        public bool AcceptAll { get; set; }
    }

    /// <summary>
    /// Checks certificates against the trusted peer and issuer stores of the configuration; an untrusted one is
    /// accepted only if the configuration auto-accepts or a CertificateValidation handler accepts it.
    /// </summary>
    public class CertificateValidator
    {
        private SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);
        private object m_callbackLock = new object();
        private Dictionary<string, X509Certificate2> m_validatedCertificates = new Dictionary<string, X509Certificate2>();
        private CertificateTrustList m_trustedStore;
        private CertificateTrustList m_issuerStore;
        private CertificateStoreIdentifier m_rejectedStore;
        private bool m_autoAccept;
        private CertificateValidationEventHandler m_CertificateValidation;

        public CertificateValidator() { }

        public event CertificateValidationEventHandler CertificateValidation
        {
            add { lock (m_callbackLock) m_CertificateValidation += value; }
            remove { lock (m_callbackLock) m_CertificateValidation -= value; }
        }

        public bool AutoAcceptUntrustedCertificates { get => m_autoAccept; set => m_autoAccept = value; }
        public bool UseValidatedCertificates { get; set; }
        public bool RejectSHA1SignedCertificates { get; set; }
        public ushort MinimumCertificateKeySize { get; set; }

        public virtual async Task Update(ApplicationConfiguration configuration)
        {
            if (configuration?.SecurityConfiguration != null) await Update(configuration.SecurityConfiguration).ConfigureAwait(false);
        }
        public virtual Task Update(SecurityConfiguration configuration)
        {
            Update(configuration.TrustedIssuerCertificates, configuration.TrustedPeerCertificates, configuration.RejectedCertificateStore);
            m_autoAccept = configuration.AutoAcceptUntrustedCertificates;
            RejectSHA1SignedCertificates = configuration.RejectSHA1SignedCertificates;
            MinimumCertificateKeySize = configuration.MinimumCertificateKeySize;
            return Task.CompletedTask;
        }
        public virtual void Update(CertificateTrustList issuerStore, CertificateTrustList trustedStore, CertificateStoreIdentifier rejectedCertificateStore)
        {
            m_semaphore.Wait();
            try
            {
                m_issuerStore = issuerStore; m_trustedStore = trustedStore; m_rejectedStore = rejectedCertificateStore;
                m_validatedCertificates.Clear();
            }
            finally { m_semaphore.Release(); }
        }
        public virtual Task UpdateCertificate(SecurityConfiguration securityConfiguration) => Update(securityConfiguration);

        public virtual void Validate(X509Certificate2 certificate) => Validate(new X509Certificate2Collection(certificate));
        public virtual void Validate(X509Certificate2Collection certificateChain) => Validate(certificateChain, null);
        public virtual void Validate(X509Certificate2Collection chain, ConfiguredEndpoint endpoint)
        {
            X509Certificate2 certificate = chain[0];
            m_semaphore.Wait();
            try
            {
                if (m_validatedCertificates.ContainsKey(certificate.Thumbprint)) return;
                InternalValidate(certificate);
                m_validatedCertificates[certificate.Thumbprint] = new X509Certificate2(certificate.RawData);
            }
            catch (ServiceResultException se)
            {
                HandleCertificateValidationException(se, certificate, chain);
            }
            finally { m_semaphore.Release(); }
        }
        public virtual Task ValidateAsync(X509Certificate2Collection certificateChain, CancellationToken ct) { Validate(certificateChain); return Task.CompletedTask; }
        public virtual Task ValidateAsync(X509Certificate2Collection chain, ConfiguredEndpoint endpoint, CancellationToken ct) { Validate(chain, endpoint); return Task.CompletedTask; }

        protected virtual Task InternalValidateAsync(X509Certificate2Collection certificates, ConfiguredEndpoint endpoint, CancellationToken ct)
        {
            InternalValidate(certificates[0]);
            return Task.CompletedTask;
        }

        private void InternalValidate(X509Certificate2 certificate)
        {
            DateTime now = DateTime.Now;
            if (now < certificate.NotBefore || now > certificate.NotAfter)
                throw new ServiceResultException(StatusCodes.BadCertificateTimeInvalid, "Certificate has expired or is not yet valid.");
            foreach (CertificateStoreIdentifier store in new CertificateStoreIdentifier[] { m_trustedStore, m_issuerStore })
            {
                if (store is CertificateTrustList list && list.TrustedCertificates.Any(c => c.Certificate?.Thumbprint == certificate.Thumbprint)) return;
                if (store?.StorePath == null) continue;
                using (ICertificateStore s = store.OpenStore())
                    if (s.FindByThumbprint(certificate.Thumbprint).Result.Count > 0) return;
            }
            throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "Certificate is not trusted.");
        }

        private void HandleCertificateValidationException(ServiceResultException se, X509Certificate2 certificate, X509Certificate2Collection chain)
        {
            bool accept = m_autoAccept && se.StatusCode == StatusCodes.BadCertificateUntrusted;
            CertificateValidationEventHandler handler;
            lock (m_callbackLock) handler = m_CertificateValidation;
            if (!accept && handler != null)
            {
                CertificateValidationEventArgs args = new CertificateValidationEventArgs(new ServiceResult(se), certificate);
                handler(this, args);
                accept = args.Accept || args.AcceptAll;
            }
            if (accept)
            {
                m_validatedCertificates[certificate.Thumbprint] = new X509Certificate2(certificate.RawData);
                return;
            }
            if (m_rejectedStore?.StorePath != null)
                try { using (ICertificateStore s = m_rejectedStore.OpenStore()) s.Add(certificate).Wait(); } catch (Exception e) { Utils.Trace(e, "Could not write the rejected certificate."); }
            throw se;
        }
    }
}
