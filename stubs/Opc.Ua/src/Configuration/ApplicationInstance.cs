// Stands in for the OPC UA .NET stack: Opc.Ua.Configuration - the application instance that loads the configuration
// named in the app.config, checks the application certificate and starts a server interactively or as a service.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public ApplicationInstance() { }
        public ApplicationInstance(ApplicationConfiguration applicationConfiguration) { ApplicationConfiguration = applicationConfiguration; }
        public string ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public string ConfigSectionName { get; set; }
        public Type ConfigurationType { get; set; }
        public ServerBase Server { get; private set; }
        public ApplicationConfiguration ApplicationConfiguration { get; set; }
        public StringCollection DiscoveryUrls => ApplicationConfiguration?.ServerConfiguration?.BaseAddresses ?? new StringCollection();
        public string StartArguments { get; set; }
        public bool NoGdsAgentAdmin { get; set; }

        /// <summary>Loads the configuration file that the app.config section (ConfigSectionName) names.</summary>
        public Task<ApplicationConfiguration> LoadApplicationConfiguration(bool silent)
            => LoadApplicationConfiguration(ApplicationConfiguration.GetFilePathFromAppConfig(ConfigSectionName ?? ApplicationName), silent);

        /// <summary>Loads the configuration from that file; with silent a failure returns null instead of throwing.</summary>
        public async Task<ApplicationConfiguration> LoadApplicationConfiguration(string filePath, bool silent)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath)) filePath = ApplicationConfiguration.GetFilePathFromAppConfig(ConfigSectionName ?? ApplicationName);
                string resolved = Utils.GetAbsoluteFilePath(filePath, true, !silent, false);
                if (resolved == null) return null;
                ApplicationConfiguration configuration = await ApplicationConfiguration.Load(new FileInfo(resolved), ApplicationType, ConfigurationType).ConfigureAwait(false);
                if (configuration == null) return null;
                ApplicationConfiguration = configuration;
                if (string.IsNullOrEmpty(ApplicationName)) ApplicationName = configuration.ApplicationName;
                return configuration;
            }
            catch (Exception e)
            {
                Utils.Trace(e, "Unexpected error Loading application configuration: '{0}'.", e.Message);
                if (!silent) throw;
                return null;
            }
        }

        /// <summary>
        /// Checks the application instance certificate: present in its store with a private key, unexpired and of the
        /// minimum key size. A missing certificate is created (self-signed) and added to the store and the trusted peers.
        /// </summary>
        public async Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize) => await CheckApplicationInstanceCertificate(silent, minimumKeySize, CertificateFactory.DefaultLifeTime).ConfigureAwait(false);
        public async Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize, ushort lifeTimeInMonths)
        {
            ApplicationConfiguration configuration = ApplicationConfiguration ?? throw new ServiceResultException(StatusCodes.BadConfigurationError, "Need to load the configuration before checking the certificate.");
            CertificateIdentifier id = configuration.SecurityConfiguration.ApplicationCertificate;
            X509Certificate2 certificate = await id.Find(true).ConfigureAwait(false);
            if (certificate != null && certificate.NotAfter > DateTime.Now && certificate.PublicKey.Key.KeySize >= minimumKeySize) { id.Certificate = certificate; return true; }
            if (certificate != null && !silent) Utils.Trace("The application certificate is expired or too small; creating a new one.");
            certificate = CertificateFactory.CreateCertificate(configuration.ApplicationUri, configuration.ApplicationName, id.SubjectName ?? "CN=" + configuration.ApplicationName, configuration.ServerConfiguration?.BaseAddresses, Math.Max(minimumKeySize, CertificateFactory.DefaultKeySize), lifeTimeInMonths);
            id.Certificate = certificate;
            id.Thumbprint = certificate.Thumbprint;
            if (!string.IsNullOrEmpty(id.StorePath)) CertificateFactory.SavePfx(id.StorePath, certificate);
            if (configuration.SecurityConfiguration.AddAppCertToTrustedStore && configuration.SecurityConfiguration.TrustedPeerCertificates?.StorePath != null)
                using (ICertificateStore store = configuration.SecurityConfiguration.TrustedPeerCertificates.OpenStore())
                    await store.Add(new X509Certificate2(certificate.RawData)).ConfigureAwait(false);
            await configuration.CertificateValidator.Update(configuration.SecurityConfiguration).ConfigureAwait(false);
            return true;
        }

        public async Task Start(ServerBase server)
        {
            Server = server;
            if (ApplicationConfiguration == null) await LoadApplicationConfiguration(false).ConfigureAwait(false);
            server.Start(ApplicationConfiguration);
        }
        public void Stop() { Server?.Stop(); Server = null; }

        /// <summary>Runs the server as a Windows service.</summary>
        public void StartAsService(ServerBase server)
        {
            Server = server;
            ServiceBase.Run(new WindowsService(server, ConfigSectionName, ApplicationName, ApplicationType, ConfigurationType));
        }

        /// <summary>Handles the install/uninstall switches of the command line; returns true when one was handled.</summary>
        public bool ProcessCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2) return false;
            string arg = args[1].ToLowerInvariant();
            if (arg == "/install" || arg == "/uninstall" || arg == "/start" || arg == "/silent")
            {
                Utils.Trace("Command line switch {0} is handled by the service installer of this machine.", arg);
                return true;
            }
            return false;
        }
    }

    /// <summary>A service that loads the configuration and starts the server when the service starts.</summary>
    public class WindowsService : ServiceBase
    {
        private readonly ServerBase m_server;
        private readonly string m_configSectionName;
        private readonly ApplicationType m_applicationType;
        private readonly Type m_configurationType;
        public WindowsService(ServerBase server, string configSectionName, string applicationName, ApplicationType applicationType, Type configurationType)
        {
            m_server = server; m_configSectionName = configSectionName; m_applicationType = applicationType; m_configurationType = configurationType;
            ServiceName = applicationName;
        }
        protected override void OnStart(string[] args)
        {
            ApplicationInstance application = new ApplicationInstance { ConfigSectionName = m_configSectionName, ApplicationType = m_applicationType, ConfigurationType = m_configurationType, ApplicationName = ServiceName };
            // The section name may also be the configuration file's own path.
            application.LoadApplicationConfiguration(File.Exists(m_configSectionName) ? m_configSectionName : null, false).Wait();
            application.Start(m_server).Wait();
        }
        protected override void OnStop() { m_server.Stop(); }
    }
}

namespace Opc.Ua
{
    /// <summary>Creates self-signed application certificates and stores them with their private key.</summary>
    public static class CertificateFactory
    {
        public const ushort DefaultKeySize = 2048;
        public static ushort defaultKeySize = DefaultKeySize;
        public const ushort DefaultHashSize = 256;
        public const ushort DefaultLifeTime = 12;

        public static X509Certificate2 CreateCertificate(string applicationUri, string applicationName, string subjectName, System.Collections.Generic.IList<string> domainNames, ushort keySize, ushort lifetimeInMonths)
        {
            System.Collections.Generic.List<string> hosts = new System.Collections.Generic.List<string>();
            foreach (string d in domainNames ?? new string[0]) { Uri u = Utils.ParseUri(d); if (u != null) hosts.Add(u.DnsSafeHost); }
            DateTime now = DateTime.UtcNow.AddDays(-1);
            return Opc.Ua.Security.Certificates.SelfSignedCertificate.Create(subjectName, keySize, Utils.GetRSAHashAlgorithmName(DefaultHashSize), now, now.AddMonths(lifetimeInMonths),
                new X509Extension[] { new Opc.Ua.Security.Certificates.X509SubjectAltNameExtension(applicationUri, hosts) }, true);
        }

        internal static void SavePfx(string storePath, X509Certificate2 certificate)
        {
            string dir = Utils.GetAbsoluteDirectoryPath(storePath, true, false, true);
            string certs = Path.Combine(dir, "certs"), keys = Path.Combine(dir, "private");
            Directory.CreateDirectory(certs); Directory.CreateDirectory(keys);
            string name = (certificate.GetNameInfo(X509NameType.SimpleName, false) ?? "cert") + " [" + certificate.Thumbprint + "]";
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            File.WriteAllBytes(Path.Combine(certs, name + ".der"), certificate.RawData);
            File.WriteAllBytes(Path.Combine(keys, name + ".pfx"), certificate.Export(X509ContentType.Pfx));
        }
    }
}
