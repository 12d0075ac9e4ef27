// Stands in for the OPC UA .NET stack: endpoints (ConfiguredEndpoint, EndpointConfiguration), user identities and
// identity tokens, and the discovery client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Opc.Ua
{
    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;
        public bool UseBinaryEncoding { get; set; } = true;
        public int MaxStringLength { get; set; } = 1048576;
        public int MaxByteStringLength { get; set; } = 1048576;
        public int MaxArrayLength { get; set; } = 65535;
        public int MaxMessageSize { get; set; } = 4194304;
        public int MaxBufferSize { get; set; } = 65535;
        public int ChannelLifetime { get; set; } = 300000;
        public int SecurityTokenLifetime { get; set; } = 3600000;
        public static EndpointConfiguration Create() => new EndpointConfiguration();
        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration)
        {
            TransportQuotas q = applicationConfiguration?.TransportQuotas;
            if (q == null) return Create();
            return new EndpointConfiguration
            {
                OperationTimeout = q.OperationTimeout, MaxStringLength = q.MaxStringLength, MaxByteStringLength = q.MaxByteStringLength,
                MaxArrayLength = q.MaxArrayLength, MaxMessageSize = q.MaxMessageSize, MaxBufferSize = q.MaxBufferSize,
                ChannelLifetime = q.ChannelLifetime, SecurityTokenLifetime = q.SecurityTokenLifetime,
            };
        }
    }

    public class ConfiguredEndpointCollection : List<ConfiguredEndpoint>
    {
        public ConfiguredEndpointCollection() { }
        public ConfiguredEndpointCollection(ApplicationConfiguration configuration) { }
        public ConfiguredEndpoint Add(EndpointDescription endpoint) { ConfiguredEndpoint e = new ConfiguredEndpoint(this, endpoint); base.Add(e); return e; }
    }

    /// <summary>An endpoint that a client is set up to connect to.</summary>
    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint() { Description = new EndpointDescription(); Configuration = EndpointConfiguration.Create(); }
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description) : this(collection, description, null) { }
        public ConfiguredEndpoint(ApplicationDescription server, EndpointConfiguration configuration)
            : this(null, new EndpointDescription { Server = server ?? new ApplicationDescription(), EndpointUrl = server?.DiscoveryUrls?.FirstOrDefault() }, configuration) { }
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Collection = collection;
            Description = description ?? new EndpointDescription();
            Configuration = configuration ?? EndpointConfiguration.Create();
        }
        public ConfiguredEndpointCollection Collection { get; private set; }
        public EndpointDescription Description { get; set; }
        public EndpointConfiguration Configuration { get; set; }
        public bool UpdateBeforeConnect { get; set; }
        public UserIdentityToken UserIdentity { get; set; }
        public UserTokenPolicy SelectedUserTokenPolicy => Description?.UserIdentityTokens?.FirstOrDefault(p => UserIdentity == null ? p.TokenType == UserTokenType.Anonymous : p.TokenType == (UserIdentity is UserNameIdentityToken ? UserTokenType.UserName : UserIdentity is X509IdentityToken ? UserTokenType.Certificate : UserIdentity is IssuedIdentityToken ? UserTokenType.IssuedToken : UserTokenType.Anonymous));
        public Uri EndpointUrl
        {
            get => Utils.ParseUri(Description?.EndpointUrl);
            set => Description.EndpointUrl = value?.ToString();
        }
        public void Update(EndpointDescription description) { if (description != null) Description = description; }
        /// <summary>Reads the server's endpoints again and takes the one with this URL, security mode and policy.</summary>
        public void UpdateFromServer()
        {
            DiscoveryClient client = DiscoveryClient.Create(EndpointUrl, Configuration);
            EndpointDescriptionCollection endpoints = client.GetEndpoints(null);
            Update(endpoints.FirstOrDefault(e => e.EndpointUrl == Description.EndpointUrl && e.SecurityMode == Description.SecurityMode && e.SecurityPolicyUri == Description.SecurityPolicyUri)
                ?? endpoints.FirstOrDefault(e => e.SecurityMode == Description.SecurityMode && e.SecurityPolicyUri == Description.SecurityPolicyUri));
        }
        public void Update(EndpointConfiguration configuration) { if (configuration != null) Configuration = configuration; }
        public override string ToString()
            => Description == null ? string.Empty :
               Description.EndpointUrl + " - [" + Description.SecurityMode + ":" + (SecurityPolicies.GetDisplayName(Description.SecurityPolicyUri) ?? Description.SecurityPolicyUri) + ":" + (Configuration != null && Configuration.UseBinaryEncoding ? "Binary" : "XML") + "]";
    }

    public abstract class UserIdentityToken : IEncodeable
    {
        public string PolicyId { get; set; }
        public virtual ExpandedNodeId TypeId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId BinaryEncodingId => ExpandedNodeId.Null;
        public virtual ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;
        public virtual void Encode(IEncoder encoder) { }
        public virtual void Decode(IDecoder decoder) { }
        public virtual bool IsEqual(IEncodeable encodeable) => ReferenceEquals(this, encodeable);
    }
    public class AnonymousIdentityToken : UserIdentityToken { public override ExpandedNodeId TypeId => new ExpandedNodeId(319u); }
    public class UserNameIdentityToken : UserIdentityToken
    {
        public string UserName { get; set; }
        public byte[] Password { get; set; }
        public string EncryptionAlgorithm { get; set; }
        public string DecryptedPassword { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(322u);
    }
    public class X509IdentityToken : UserIdentityToken
    {
        public byte[] CertificateData { get; set; }
        public X509Certificate2 Certificate { get => CertificateData == null ? null : new X509Certificate2(CertificateData); set => CertificateData = value?.RawData; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(325u);
    }
    public class IssuedIdentityToken : UserIdentityToken
    {
        public byte[] TokenData { get; set; }
        public byte[] DecryptedTokenData { get; set; }
        public override ExpandedNodeId TypeId => new ExpandedNodeId(938u);
    }

    public interface IUserIdentity
    {
        string DisplayName { get; }
        UserTokenType TokenType { get; }
        UserIdentityToken GetIdentityToken();
    }

    public class UserIdentity : IUserIdentity
    {
        private readonly UserIdentityToken m_token;
        public UserIdentity() { m_token = new AnonymousIdentityToken(); DisplayName = "Anonymous"; }
        public UserIdentity(string username, string password)
        {
            m_token = new UserNameIdentityToken { UserName = username, Password = Encoding.UTF8.GetBytes(password ?? string.Empty), DecryptedPassword = password };
            DisplayName = username;
        }
        public UserIdentity(X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            m_token = new X509IdentityToken { Certificate = certificate };
            DisplayName = certificate.Subject;
        }
        public UserIdentity(UserIdentityToken token)
        {
            m_token = token ?? new AnonymousIdentityToken();
            DisplayName = token is UserNameIdentityToken u ? u.UserName : token is X509IdentityToken x ? x.Certificate?.Subject : "Anonymous";
        }
        public string DisplayName { get; }
        public UserTokenType TokenType => m_token is UserNameIdentityToken ? UserTokenType.UserName : m_token is X509IdentityToken ? UserTokenType.Certificate : m_token is IssuedIdentityToken ? UserTokenType.IssuedToken : UserTokenType.Anonymous;
        public UserIdentityToken GetIdentityToken() => m_token;
        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// Asks a server for its endpoints. The request goes over the stand-in's own transport (UaTransport); without a
    /// server listening on the URL it fails like an unreachable server.
    /// </summary>
    public class DiscoveryClient : IDisposable
    {
        private readonly Uri m_url;
        private readonly EndpointConfiguration m_configuration;
        private DiscoveryClient(Uri url, EndpointConfiguration configuration) { m_url = url; m_configuration = configuration ?? EndpointConfiguration.Create(); }
        public static DiscoveryClient Create(Uri discoveryUrl) => new DiscoveryClient(discoveryUrl, null);
        public static DiscoveryClient Create(Uri discoveryUrl, EndpointConfiguration configuration) => new DiscoveryClient(discoveryUrl, configuration);
        public static DiscoveryClient Create(ApplicationConfiguration application, Uri discoveryUrl) => new DiscoveryClient(discoveryUrl, EndpointConfiguration.Create(application));
        public Uri Endpoint => m_url;
        public DiscoveryClient TransportChannel => this;
        public int OperationTimeout { get => m_configuration.OperationTimeout; set => m_configuration.OperationTimeout = value; }

        public EndpointDescriptionCollection GetEndpoints(StringCollection profileUris)
            => (EndpointDescriptionCollection)UaTransport.Request(m_url, m_configuration.OperationTimeout, "GetEndpoints");
        public ApplicationDescriptionCollection FindServers(StringCollection serverUris)
            => (ApplicationDescriptionCollection)UaTransport.Request(m_url, m_configuration.OperationTimeout, "FindServers");
        public System.Threading.Tasks.Task<EndpointDescriptionCollection> GetEndpointsAsync(StringCollection profileUris)
            => System.Threading.Tasks.Task.Run(() => GetEndpoints(profileUris));
        public System.Threading.Tasks.Task<ApplicationDescriptionCollection> FindServersAsync(StringCollection serverUris)
            => System.Threading.Tasks.Task.Run(() => FindServers(serverUris));
        public void Close() { }
        public void Dispose() { }
    }
}
