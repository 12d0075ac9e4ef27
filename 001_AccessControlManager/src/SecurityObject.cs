/*
 * Carries a single access request through the access-control checks and collects their outcome.
 * The constructors fill in the access type, node identifier, Windows user, certificate, endpoint
 * and identity token; the match methods in AccessControlEntry record which credential matched
 * through SetAccessEntryMatch, and the decision ends in Reject or Trust, which set the clause and
 * Allowed. GetResultDescription then builds a readable message from the clause, the access type,
 * the matched credential type and the session's identity kind. Identity certificate, session
 * identity kind and client host and name are worked out lazily and cached in private fields.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;

namespace Access_Control_Manager
{
    public class SecurityObject
    {
        /// <summary>
        /// Cache filled by HasIdentityCertificate or GetIdentityCertificate; once set it is
        /// returned as is.
        /// </summary>
        private X509Certificate m_identity_certificate;
        /// <summary>
        /// Host and client name parsed out of SessionClientDescription by SetClientHostAndName.
        /// </summary>
        private string m_hostname;
        private string m_clientname;
        private string m_urn;

        public UserAccessControlManager.AccessType AccessType { get; set; }

        public string WindowsUsername { get; set; }

        public string SID { get; set; }

        public string DisplayName { get; set; }

        public X509Certificate Certificate { get; set; }

        public object IdentityCertificate { get; set; }

        public SecurityEndpoint Endpoint { get; set; }

        public string NodeIndentifier { get; set; }

        public UserIdentityToken SecurityToken { get; set; }

        public List<string> NodePath { get; set; }

        public List<KeyValuePair<string, string>> ResourcePath { get; set; }

        public string SessionID { get; set; }

        public bool UseIdentityCertificate { get; set; } = false;

        public bool ActivatedSession { get; set; } = false;

        /// <summary>
        /// Written by the AccessControlEntry match methods; selects the wording of the access
        /// trusted and rejected messages.
        /// </summary>
        public UserAccessControlManager.SecurityType AccessEntryMatch { get; set; }

        /// <summary>
        /// Both clauses change only through Reject and Trust.
        /// </summary>
        public RejectionType RejectionClause { get; private set; } = RejectionType.NotSet;

        public TrustType TrustClause { get; private set; } = TrustType.NotSet;

        public string SessionClientDescription
        {
            // Setting the description parses host and client name at once; see
            // SetClientHostAndName.
            set
            {
                m_urn = value;
                SetClientHostAndName();
            }

            get { return m_urn; }
        }

        public string SessionClientApplicationName { get; set; }

        /// <summary>
        /// NotSet marks "not yet computed"; GetSessionIdentity fills it from SecurityToken on first
        /// call and keeps it even if the token changes later.
        /// </summary>
        private SecurityIdentityType m_connection_type = SecurityIdentityType.NotSet;

        /// <summary>
        /// Starts false, so a request counts as rejected until Trust is called.
        /// </summary>
        public bool Allowed { get; set; } = false;

        /// <summary>
        /// The alias names share values with the rejection names above them, so each pair is the
        /// same clause; UserGroup (9) has no description and yields an empty string.
        /// </summary>
        public enum RejectionType
        {
            NotSet = 0,
            NotAllowedByDefault = 1,
            CertificateRejected = 2,
            ApplicationCertificateRejected = 3,
            IdentityCertificateRejected = 4,
            IdentityUsernamePasswordRejected = 5,
            IdentityWindowsUserRejected = 6,
            AccessRejected = 7,
            FilterMatchRejected = 8,
            // Names the UA server plug-in (045) reads the clauses under.
            ApplicationCertificate = ApplicationCertificateRejected,
            UserIdentity = IdentityCertificateRejected,
            UserAccount = IdentityUsernamePasswordRejected,
            WindowsUser = IdentityWindowsUserRejected,
            SecurityEndpoint = FilterMatchRejected,
            UserGroup = 9
        };

        public enum TrustType
        {
            NotSet = 0,
            AllowedByDefault = 1,
            CertificateTrusted = 2,
            ApplicationCertificateTrusted = 3,
            IdentityCertificateTrusted = 4,
            IdentityUsernamePasswordTrusted = 5,
            IdentityWindowsUserTrusted = 6,
            AccessTrusted = 7,
            FilterMatchTrusted = 8
        };

        /// <summary>
        /// Used where only the identity matters, such as connect checks; node, certificate and
        /// endpoint stay null.
        /// </summary>
        public SecurityObject(UserAccessControlManager.AccessType accesstype, UserIdentityToken identity, string sID)
        {
            SecurityToken = identity;
            AccessType = accesstype;
            SID = sID;
        }

        /// <summary>
        /// DisplayName is seeded with the same SID string.
        /// </summary>
        public SecurityObject(UserAccessControlManager.AccessType accessType,
                                string node_indentifier, string windows_user, string sID = null,
                                X509Certificate certificate = null,
                                SecurityEndpoint endpoint = null,
                                UserIdentityToken token = null,
                                List<string> heirarchy = null)
        {
            AccessType = accessType;
            NodeIndentifier = node_indentifier;
            SID = sID;
            Certificate = certificate;
            Endpoint = endpoint;
            SecurityToken = token;
            NodePath = heirarchy;
            WindowsUsername = windows_user;
            DisplayName = sID;
        }

        
        /// <summary>
        /// Differs from the constructor above only in taking a key/value resource path instead of a
        /// list of node names.
        /// </summary>
        public SecurityObject(UserAccessControlManager.AccessType accessType,
                                string node_indentifier, string windows_user, string sID = null,
                                X509Certificate certificate = null,
                                SecurityEndpoint endpoint = null,
                                UserIdentityToken token = null,
                                List<KeyValuePair<string, string>> resource = null)
        {
            AccessType = accessType;
            NodeIndentifier = node_indentifier;
            SID = sID;
            Certificate = certificate;
            Endpoint = endpoint;
            SecurityToken = token;
            ResourcePath = resource;
            WindowsUsername = windows_user;
            DisplayName = sID;
        }

        /// <summary>
        /// Picks the verb from AccessType and the subject from AccessEntryMatch. Example: Read with
        /// Certificate gives "The Certificate provided has permission to Read the specified node."
        /// An access type outside the four gives an empty string.
        /// </summary>
        private string GetAccessTrustedDescription()
        {
            string description = string.Empty;
            switch (AccessType)
            {
                case UserAccessControlManager.AccessType.Browse:
                    description = "Browse";
                    break;

                case UserAccessControlManager.AccessType.Connect:
                    description = "Connect";
                    break;

                case UserAccessControlManager.AccessType.Read:
                    description = "Read";
                    break;

                case UserAccessControlManager.AccessType.Write:
                    description = "Write";
                    break;
            }

            if (!string.IsNullOrEmpty(description))
            {
                switch (AccessEntryMatch)
                {
                    case UserAccessControlManager.SecurityType.WindowsUserAccount:
                        return "The Windows-User provided has permission to " + description + " the specified node.";

                    case UserAccessControlManager.SecurityType.OPCUserAccount:
                        return "The Username/Password provided has permission to " + description + " the specified node.";

                    case UserAccessControlManager.SecurityType.Certificate:
                        return "The Certificate provided has permission to " + description + " the specified node.";

                    default:
                        return "The given credentials has permission to " + description + " the specified node.";
                }
            }

            return description;
        }

        private string GetAccessRejectedDescription()
        {
            string description = string.Empty;
            switch (AccessType)
            {
                case UserAccessControlManager.AccessType.Browse:
                    description = "Browse";
                    break;

                case UserAccessControlManager.AccessType.Connect:
                    description = "Connect";
                    break;

                case UserAccessControlManager.AccessType.Read:
                    description = "Read";
                    break;

                case UserAccessControlManager.AccessType.Write:
                    description = "Write";
                    break;
            }

            if (!string.IsNullOrEmpty(description))
            {
                switch (this.AccessEntryMatch)
                {
                    case UserAccessControlManager.SecurityType.WindowsUserAccount:
                        return "The Windows-User provided does not have permission to " + description + " the specified node.";

                    case UserAccessControlManager.SecurityType.OPCUserAccount:
                        return "The Username/Password provided does not have permission to " + description + " the specified node.";

                    case UserAccessControlManager.SecurityType.Certificate:
                        return "The Certificate provided does not have permission to " + description + " the specified node.";

                    default:
                        return "The given credentials does not have permission to " + description + " the specified node.";
                }
            }

            return description;
        }

        /// <summary>
        /// Wording depends on the access type and then on the session's identity kind; a username
        /// token, certificate token or anything else (Anonymous) each has its own sentence, and an
        /// unlisted access type falls back to a general denial.
        /// </summary>
        private string GetIdentityRejectionClauseDescription()
        {
            SecurityIdentityType securityIdentityType = GetSessionIdentity();

            switch (AccessType)
            {
                case UserAccessControlManager.AccessType.Browse:
                    switch (securityIdentityType)
                        {
                                case SecurityIdentityType.UsernamePassword:
                            return "The Username/Password or Windows-User does not have permission to browse the specified node.";

                        case SecurityIdentityType.Certificate:
                            return "The Identity Certificate does not have permission to browse the specified node.";

                        default:
                            return "Anonymous does not have permission to browse the specified node.";
                    }

                case UserAccessControlManager.AccessType.Connect:
                        switch (securityIdentityType)
                        {
                        case SecurityIdentityType.UsernamePassword:
                            return "The Username/Password or Windows-User does not have permission to connect.";

                        case SecurityIdentityType.Certificate:
                            return "The Identity Certificate does not have permission to connect.";

                        default:
                            return "Anonymous does not have permission to connect.";
                    }

                case UserAccessControlManager.AccessType.Read:
                        switch (securityIdentityType)
                        {
                            case SecurityIdentityType.UsernamePassword:
                            return "The Username/Password or Windows-User does not have permission to read the specified node(s).";

                        case SecurityIdentityType.Certificate:
                            return "The Identity Certificate does not have permission to read the specified node(s).";

                        default:
                            return "Anonymous does not have permission to read the specified node(s).";
                    }

                case UserAccessControlManager.AccessType.Write:
                        switch (securityIdentityType)
                        {
                            case SecurityIdentityType.UsernamePassword:
                            return "The Username/Password or Windows-User does not have permission to write to the target node(s).";

                        case SecurityIdentityType.Certificate:
                            return "The Identity Certificate does not have permission to write to the target node(s).";

                        default:
                            return "Anonymous does not have permission to write to the target node(s).";
                    }
            }

            return "The Username/Password or Windows-User was denied access.";
        }

        /// <summary>
        /// Needs more than two colon-separated parts. Example: "urn:host1:ClientApp" splits into
        /// "urn", "host1", "ClientApp", so host is host1 and client name is ClientApp. With fewer
        /// parts the earlier values stay.
        /// </summary>
        private void SetClientHostAndName()
        {
            if (string.IsNullOrEmpty(m_urn)) return;

            try
            {
                string[] split = m_urn.Split(':');

                if (split.Length > 2)
                {
                    m_hostname = split[1];
                    m_clientname = split[2];
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// Returns the assigned false so a check can end with return security.Reject(...);
        /// TrustClause is left as it was.
        /// </summary>
        public bool Reject(RejectionType type)
        {
            RejectionClause = type;
            return Allowed = false;
        }

        /// <summary>
        /// Returns true for the same pattern; RejectionClause is left untouched.
        /// </summary>
        public bool Trust(TrustType type)
        {
            TrustClause = type;
            return Allowed = true;
        }

        /// <summary>
        /// Only an X509 identity token can supply the certificate here; the first certificate found
        /// stays cached.
        /// </summary>
        public bool HasIdentityCertificate()
        {
            if (m_identity_certificate == null)
            {
                X509IdentityToken certificate_token = this.SecurityToken as X509IdentityToken;

                if (certificate_token != null)
                {
                    m_identity_certificate = certificate_token.Certificate;
                }
            }

            return (m_identity_certificate != null);
        }

        /// <summary>
        /// Falls back to IdentityCertificate, which may hold an X509Certificate or raw certificate
        /// bytes. Bytes that fail to parse are ignored, and the result is null when no source
        /// yields a certificate.
        /// </summary>
        public X509Certificate GetIdentityCertificate()
        {
            if (HasIdentityCertificate())
            {
                return m_identity_certificate;
            }

            X509Certificate certificate = this.IdentityCertificate as X509Certificate;

            if (certificate != null)
            {
                m_identity_certificate = certificate;
            }

            byte[] data = this.IdentityCertificate as byte[];

            if (data != null)
            {
                try
                {
                    m_identity_certificate = new X509Certificate(data);
                }
                catch (Exception) { }
            }

            return m_identity_certificate;
        }

        /// <summary>
        /// A username token counts as UsernamePassword, an X509 token as Certificate, and any other
        /// token or null as Anonymous.
        /// </summary>
        public SecurityIdentityType GetSessionIdentity()
        {
            if (m_connection_type == SecurityIdentityType.NotSet)
            {
                if (this.SecurityToken is UserNameIdentityToken)
                {
                    m_connection_type = SecurityIdentityType.UsernamePassword;
                }
                else if (this.SecurityToken is X509IdentityToken)
                {
                    m_connection_type = SecurityIdentityType.Certificate;
                }
                else m_connection_type = SecurityIdentityType.Anonymous;
            }

            return m_connection_type;
        }

        /// <summary>
        /// Always returns true so the match methods can return the call directly after a hit.
        /// </summary>
        public bool SetAccessEntryMatch(UserAccessControlManager.SecurityType type)
        {
            this.AccessEntryMatch = type;
            return true;
        }

        /// <summary>
        /// The branch follows Allowed, not which clause was set last.
        /// </summary>
        public string GetResultDescription()
        {
            if (Allowed)
                return GetTrustedClauseDescription();

            return GetRejectionClauseDescription();
        }

        /// <summary>
        /// Only AccessTrusted has a sentence; any other clause returns its enum name, for example
        /// "AllowedByDefault".
        /// </summary>
        public string GetTrustedClauseDescription()
        {
            switch (TrustClause)
            {
                case TrustType.AccessTrusted:
                    return GetAccessTrustedDescription();
            }

            return TrustClause.ToString();
        }

        public string GetRejectionClauseDescription()
        {
            switch (RejectionClause)
            {
                case RejectionType.AccessRejected:
                    return GetAccessRejectedDescription();

                // Reuses the identity wording, swapping "Identity Certificate" for "Application
                // Certificate"; the swap changes only the message produced for a certificate
                // identity session.
                case RejectionType.ApplicationCertificateRejected:
                    return GetIdentityRejectionClauseDescription().Replace("Identity Certificate", "Application Certificate");

                case RejectionType.IdentityCertificateRejected:
                case RejectionType.IdentityUsernamePasswordRejected:
                case RejectionType.IdentityWindowsUserRejected:
                    return GetIdentityRejectionClauseDescription();

                // CertificateRejected, FilterMatchRejected, UserGroup and NotSet have no case and
                // give an empty string.
                case RejectionType.NotAllowedByDefault:
                    return "Not Allowed By Default";
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses again on demand in case the description was set before or without a host value.
        /// </summary>
        public string GetHostName()
        {
            if (string.IsNullOrEmpty(m_hostname))
                SetClientHostAndName();

            return m_hostname;
        }

        public string GetClientName()
        {
            if (string.IsNullOrEmpty(m_clientname))
                SetClientHostAndName();

            return m_clientname;
        }
    }
}
