using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Client;

namespace Resources
{
    /// <summary>
    /// A UA session that knows the <see cref="UAServer"/> it belongs to. Closing it keeps the
    /// object, so the server can recreate the session from it after a lost connection.
    /// </summary>
    public class UASession : Session
    {
        private UASession(UAServer server, ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, X509Certificate2 clientCertificate)
            : base(configuration, endpoint, clientCertificate)
        {
            Server = server;
        }

        /// <summary>The server this session was opened for.</summary>
        public UAServer Server { get; }

        /// <summary>
        /// Opens a session for the server on the endpoint, with the configuration's application certificate.
        /// </summary>
        public static Task<Session> Create(UAServer server, ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            return Task.Run(() =>
            {
                X509Certificate2 certificate = configuration?.SecurityConfiguration?.ApplicationCertificate?.Certificate;
                var session = new UASession(server, configuration, endpoint, certificate);
                session.Open(sessionName, sessionTimeout, identity);
                return (Session)session;
            });
        }

        /// <summary>
        /// A new session for the server like the template, with copies of its subscriptions. Without a
        /// template the session is opened from the server's own configuration and endpoint.
        /// </summary>
        public static Session Recreate(UAServer server, UASession template)
        {
            if (template == null)
            {
                return Create(server, server.Configuration, server.DefaultEndpoint, false, server.SessionName,
                    (uint)server.Configuration.ClientConfiguration.DefaultSessionTimeout, server.Identity, null).Result;
            }
            var session = new UASession(server, template.Configuration, template.ConfiguredEndpoint, template.ClientCertificate);
            session.Open(template.SessionName, (uint)template.SessionTimeout, template.Identity);
            session.CopySubscriptions(template);
            return session;
        }

        /// <summary>
        /// A new session like the template; a <see cref="UASession"/> stays one for the same server.
        /// </summary>
        public static new Session Recreate(Session template)
        {
            return template is UASession uaSession ? Recreate(uaSession.Server, uaSession) : Session.Recreate(template);
        }
    }
}
