/*
 * Defines the access-control entries that a rule list is built from and the checks that decide
 * whether one request matches an entry and is allowed or denied. An entry holds a regex filter on
 * node identifiers, an operation byte packed as four two-bit fields (read, write, browse, connect)
 * and comma-separated endpoint conditions, with "*" meaning any. A caller hands in a
 * SecurityObject: MatchFilter selects entries by node, CertificateMatch, WindowsUserAccountMatch
 * or ExpertUserAccountMatch ties the entry to the requester's credential and records the
 * credential type on that object, and AccessAllowed or AccessDenied gives the verdict. The
 * subclasses fix the SecurityType through their constructors and serve as XML element types for
 * the serializer.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Opc.Ua;

namespace Access_Control_Manager
{
    [XmlRoot(ElementName = "AccessControlEntry")]
    [XmlInclude(typeof(ConnectAccessControlEntry))]
    [XmlInclude(typeof(CertificateAccessControlEntry))]
    [XmlInclude(typeof(WindowsAccessControlEntry))]
    [XmlInclude(typeof(OpcUserAccountAccessControlEntry))]
    [XmlInclude(typeof(CombinationAccessControlEntry))]
    public class AccessControlEntry
    {
        /// <summary>
        /// Compiled form of Filter, cached so a pattern is built only when the text changes, not on
        /// every MatchFilter call.
        /// </summary>
        [XmlIgnore]
        private Regex m_regex;

        private string m_filter;
        [XmlAttribute]
        public string Filter
        {
            get
            { return m_filter; }
            set
            {
                // If the pattern fails to compile, the exception is discarded: m_filter keeps the
                // new text and m_regex keeps whatever it held before.
                try
                {
                    if (m_filter != value)
                    {
                        m_filter = value;
                        m_regex = new Regex(m_filter);
                    }
                }
                catch (Exception){}
            }
        }

        [XmlAttribute]
        public UserAccessControlManager.SecurityType SecurityType { get; set; }

        [XmlAttribute]
        public string SID { get; set; }

        [XmlAttribute]
        public string Group { get; set; }

        [XmlAttribute]
        public string CombinationName { get; set; }

        [XmlAttribute]
        public UserAccessControlManager.CombinationType CombinationType { get; set; }

        [XmlAttribute]
        public string WindowsUserAccount { get; set; }

        [XmlAttribute]
        public string Certificate { get; set; }

        [XmlAttribute]
        public string ExpertUserID { get; set; }

        [XmlAttribute]
        public string X509SimpleName { get; set; }

        [XmlAttribute]
        public string X509HostName { get; set; }

        [XmlAttribute]
        public string X509Subject { get; set; }

        [XmlIgnore]
        public string Username { get; set; }

        /// <summary>
        /// Same starting value as Operation, 85, which is binary 01010101: the lower bit of each of
        /// the four two-bit fields is set.
        /// </summary>
        byte _operation = 85;
        [XmlAttribute]
        public byte Operation
        {
            // Bit layout used by SetOperation and ClearOperation: bits 0-1 (mask 3) read, bits 2-3
            // (mask 12) write, bits 4-5 (mask 48) browse, bits 6-7 (mask 192) connect.
            get; set;
        } = 85;

        /// <summary>
        /// The four endpoint conditions default to "*", so a new entry matches every endpoint until
        /// they are narrowed to a comma-separated list.
        /// </summary>
        [XmlAttribute]
        public string EndpointURL { get; set; } = "*";

        [XmlAttribute]
        public string SecurityPolicy { get; set; } = "*";

        [XmlAttribute]
        public string MessageSecurityMode { get; set; } = "*";

        [XmlAttribute]
        public string TransportProfile { get; set; } = "*";

        [XmlAttribute]
        public string CombinationDescription { get; set; } = "";

        public AccessControlEntry()
        {
        }

        public AccessControlEntry(UserAccessControlManager.SecurityType security_type, string sid)
        {
            SID = sid;
            SecurityType = security_type;
        }

        public AccessControlEntry(UserAccessControlManager.SecurityType security_type, string sid, byte operation) :
            this(security_type, sid)
        {
            Operation = operation;
        }

        /// <summary>
        /// The cast keeps only the low eight bits, so 341 becomes 85 and 256 becomes 0.
        /// </summary>
        public AccessControlEntry(UserAccessControlManager.SecurityType security_type, string sid, int operation) :
            this(security_type, sid, (byte)operation)
        {
        }

        /// <summary>
        /// Follows the ShouldSerialize{Property} naming pattern, keyed to SecurityType; the
        /// Combination-only members below all defer to ShouldSerializeCombinationName.
        /// </summary>
        private bool ShouldSerializeUsername()
        {
            return SecurityType == UserAccessControlManager.SecurityType.OPCUserAccount;
        }

        private bool ShouldSerializeEncryptedPassword()
        {
            return ShouldSerializeUsername();
        }

        private bool ShouldSerializeCombinationName()
        {
            return SecurityType == UserAccessControlManager.SecurityType.Combination;
        }

        private bool ShouldSerializeCombinationType()
        {
            return ShouldSerializeCombinationName();
        }

        private bool ShouldSerializeWindowsUserAccount()
        {
            return ShouldSerializeCombinationName();
        }

        private bool ShouldSerializeCertificate()
        {
            return ShouldSerializeCombinationName();
        }

        private bool ShouldSerializeCombinationDescription()
        {
            return ShouldSerializeCombinationName();
        }

        private bool ShouldSerializeExpertUserID()
        {
            return ShouldSerializeCombinationName();
        }

        private bool ContainsTransportProfile(string policy)
        {
            return ContainsPolicy(TransportProfile, policy);
        }

        private bool ContainsMessageSecurityMode(string policy)
        {
            return ContainsPolicy(MessageSecurityMode, policy);
        }

        private bool ContainsEndPointURL(string policy)
        {
            return ContainsPolicy(EndpointURL, policy);
        }

        private bool ContainsSecurityPolicy(string policy)
        {
            return ContainsPolicy(SecurityPolicy, policy);
        }

        /// <summary>
        /// "*" matches anything; otherwise the list is split on commas and each item is trimmed
        /// before an exact, case-sensitive comparison. Example: acl_policy "None, Basic256" and
        /// user_policy "Basic256" split into "None" and " Basic256", and the trimmed second item
        /// matches, giving true.
        /// </summary>
        private bool ContainsPolicy(string acl_policy, string user_policy)
        {
            return acl_policy.Equals("*") || acl_policy.Split(',').Any(i => i.Trim() == user_policy);
        }

        /// <summary>
        /// Replaces only the bits under the mask value and keeps the rest. Example: value 3,
        /// original 85, operation 2: 85 &amp; ~3 is 84, 2 &amp; 3 is 2, result 86. The early return
        /// yields the same byte the masking would when both are equal.
        /// </summary>
        byte GetNewOperation(int value, byte original, int operation)
        {
            if (original == operation)
                return original;

            original = (byte)(original & ~value);
            original |= (byte)((operation & value));
            return original;
        }

        /// <summary>
        /// Keeps the connect bits (192) for connect entries and the other six bits (63) for every
        /// other entry.
        /// </summary>
        void SetOperation(byte value)
        {
            if (this is ConnectAccessControlEntry)
                _operation = (byte)(value & 192); 
            else _operation = (byte)(value & 63);
        }

        /// <summary>
        /// An empty or null Filter matches every node. Regex.Match is unanchored, so filter "Tank"
        /// matches the identifier "ns=2;s=Tank1".
        /// </summary>
        public bool MatchFilter(SecurityObject security)
        {
            if (m_regex == null)
            {
                if (string.IsNullOrEmpty(Filter)) return true;
                Filter = m_filter;
            }

            // Once a filter is in force, a null or empty node identifier throws instead of
            // counting as a non-match.
            if (string.IsNullOrEmpty(security.NodeIndentifier))
                throw new NullReferenceException("NodeIndentifier property cannot be NULL");

            return m_regex.Match(security.NodeIndentifier).Success;
        }

        /// <summary>
        /// Without an endpoint only the operation bits decide; with one, both the access type and
        /// all four endpoint conditions must pass.
        /// </summary>
        public bool AccessAllowed(SecurityObject security)
        {
            if (security.Endpoint == null) return AccessAllowed(security.AccessType);
            
            return AccessAllowed(security.AccessType) && AccessAllowed(security.Endpoint);
        }

        /// <summary>
        /// Deny wins if either the operation bits deny this access type or any endpoint field hits
        /// the denial test.
        /// </summary>
        public bool AccessDenied(SecurityObject security)
        {
            if (AccessDenied(security.AccessType)) return true;

            if (AccessDenied(security.Endpoint)) return true;

            return false;
        }

        /// <summary>
        /// A null endpoint passes. Otherwise the URL, security policy, message security mode and
        /// transport profile must each be listed in the entry, and the first one missing returns
        /// false.
        /// </summary>
        public bool AccessAllowed(SecurityEndpoint endpoint)
        {
            if (endpoint != null)
            {
                if (!ContainsEndPointURL(endpoint.URL))
                    return false;

                if (!ContainsSecurityPolicy(endpoint.SecurityPolicy))
                    return false;

                if (!ContainsMessageSecurityMode(endpoint.MessageSecurityMode))
                    return false;

                if (!ContainsTransportProfile(endpoint.TransportProfile))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the allow path, these are plain substring tests on the entry's strings, the URL
        /// being compared through endpoint.ToString(); the first field that contains the endpoint's
        /// value returns true.
        /// </summary>
        public bool AccessDenied(SecurityEndpoint endpoint)
        {
            if (endpoint == null)
                return false;

            if (EndpointURL.Contains(endpoint.ToString()))
                return true;

            if (SecurityPolicy.Contains(endpoint.SecurityPolicy))
                return true;

            if (MessageSecurityMode.Contains(endpoint.MessageSecurityMode))
                return true;

            if (TransportProfile.Contains(endpoint.TransportProfile))
                return true;

            return false;
        }

        /// <summary>
        /// Maps the access type to the matching AccessTypeValues check on Operation; any access
        /// type outside the four listed is neither allowed here nor denied below.
        /// </summary>
        public virtual bool AccessAllowed(UserAccessControlManager.AccessType access)
        {
            switch (access)
            {
                case UserAccessControlManager.AccessType.Read:
                    return UserAccessControlManager.AccessTypeValues.AllowedReading(Operation);

                case UserAccessControlManager.AccessType.Write:
                    return UserAccessControlManager.AccessTypeValues.AllowedWriting(Operation);

                case UserAccessControlManager.AccessType.Browse:
                    return UserAccessControlManager.AccessTypeValues.AllowedBrowsing(Operation);

                case UserAccessControlManager.AccessType.Connect:
                    return UserAccessControlManager.AccessTypeValues.AllowedConnecting(Operation);

                default:
                    break;
            }

            return false;
        }

        public virtual bool AccessDenied(UserAccessControlManager.AccessType access)
        {
            switch (access)
            {
                case UserAccessControlManager.AccessType.Read:
                    return UserAccessControlManager.AccessTypeValues.DeniedReading(Operation);

                case UserAccessControlManager.AccessType.Write:
                    return UserAccessControlManager.AccessTypeValues.DeniedWriting(Operation);

                case UserAccessControlManager.AccessType.Browse:
                    return UserAccessControlManager.AccessTypeValues.DeniedBrowsing(Operation);

                case UserAccessControlManager.AccessType.Connect:
                    return UserAccessControlManager.AccessTypeValues.DeniedConnecting(Operation);

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// These are exact comparisons, so only the one bit may be set: 1 is read-only, while the
        /// default 85 is none of the three.
        /// </summary>
        public bool IsReadOnly()
        {
            return this.Operation == 1;
        }

        public bool IsWriteOnly()
        {
            return this.Operation == 4;
        }

        public bool IsBrowseOnly()
        {
            return this.Operation == 16;
        }

        /// <summary>
        /// operation is masked into the field of the chosen access type only. Example: Write with
        /// operation 8 on 85 clears bits 2-3 (85 &amp; ~12 = 81) and ORs in 8, giving 89.
        /// </summary>
        public virtual void SetOperation(UserAccessControlManager.AccessType access, int operation)
        {
            switch (access)
            {
                case UserAccessControlManager.AccessType.Read:
                    Operation = GetNewOperation(3, Operation, operation);
                    break;

                case UserAccessControlManager.AccessType.Write:
                    Operation = GetNewOperation(12, Operation, operation);
                    break;

                case UserAccessControlManager.AccessType.Connect:
                    this.Operation = GetNewOperation(192, this.Operation, operation);
                    break;

                case UserAccessControlManager.AccessType.Browse:
                    Operation = GetNewOperation(48, Operation, operation);
                    break;
            }
        }

        /// <summary>
        /// Zeroes both bits of one access type. Example: Write on 85 gives 85 &amp; ~12 = 81.
        /// </summary>
        public virtual void ClearOperation(UserAccessControlManager.AccessType access)
        {
            switch (access)
            {
                case UserAccessControlManager.AccessType.Read:
                    this.Operation = (byte)(this.Operation & ~3);
                    break;

                case UserAccessControlManager.AccessType.Write:
                    this.Operation = (byte)(this.Operation & ~12);
                    break;

                case UserAccessControlManager.AccessType.Connect:
                    this.Operation = (byte)(this.Operation & ~192);
                    break;

                case UserAccessControlManager.AccessType.Browse:
                    this.Operation = (byte)(this.Operation & ~48);
                    break;
            }
        }

        /// <summary>
        /// A Combination entry compares its Certificate field with the serial string of the
        /// request's certificate; a Certificate entry stores the serial in SID. A match records
        /// Certificate on the SecurityObject, and SetAccessEntryMatch returning true supplies the
        /// result.
        /// </summary>
        public bool CertificateMatch(SecurityObject security)
        {
            switch (this.SecurityType)
            {
                case UserAccessControlManager.SecurityType.Combination:
                    {
                        // Unlike the Certificate branch below, this one reads security.Certificate
                        // without a null-conditional, so it expects a certificate to be present.
                        if (this.Certificate == security.Certificate.GetSerialNumberString())
                        {
                            return security.SetAccessEntryMatch(
                                UserAccessControlManager.SecurityType.Certificate);
                        }
                    }
                    break;

                case UserAccessControlManager.SecurityType.Certificate:
                    {
                        if (this.SID == security.Certificate?.GetSerialNumberString())
                        {
                            return security.SetAccessEntryMatch(
                                UserAccessControlManager.SecurityType.Certificate);
                        }
                    }
                    break;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// The stored SID (WindowsUserAccount for Combination entries, SID otherwise) is turned
        /// into a username through UserAccessControlManager.ConvertSIDToUsername and compared with
        /// the request's WindowsUsername.
        /// </summary>
        public bool WindowsUserAccountMatch(SecurityObject security)
        {
            switch (this.SecurityType)
            {
                case UserAccessControlManager.SecurityType.Combination:
                    {
                        if (UserAccessControlManager.ConvertSIDToUsername(this.WindowsUserAccount) == security.WindowsUsername)
                        {
                            return security.SetAccessEntryMatch(
                                UserAccessControlManager.SecurityType.WindowsUserAccount);
                        }
                    }
                    break;

                case UserAccessControlManager.SecurityType.WindowsUserAccount:
                    {
                        if (UserAccessControlManager.ConvertSIDToUsername(this.SID) == security.WindowsUsername)
                        {
                            return security.SetAccessEntryMatch(
                                UserAccessControlManager.SecurityType.WindowsUserAccount);
                        }
                    }
                    break;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Only username/password tokens can match. The token's user name is looked up in the
        /// UserAccountManager, then the account ID must equal ExpertUserID (Combination) or SID
        /// (OPCUserAccount), and the stored password must equal the token's decrypted password; an
        /// unknown user gives false.
        /// </summary>
        public bool ExpertUserAccountMatch(UserAccountManager manager, SecurityObject security)
        {
            var username_token = security.SecurityToken as UserNameIdentityToken;

            if (username_token != null)
            {
                var user = manager.GetByUsername(username_token.UserName);

                if (user != null)
                {
                    switch (this.SecurityType)
                    {
                        case UserAccessControlManager.SecurityType.Combination:
                            {
                                if (this.ExpertUserID == user.ID && user.Password == username_token.DecryptedPassword)
                                {
                                    return security.SetAccessEntryMatch(
                                        UserAccessControlManager.SecurityType.OPCUserAccount);
                                }
                            }
                            break;

                        case UserAccessControlManager.SecurityType.OPCUserAccount:
                            {
                                if (this.SID == user.ID && user.Password == username_token.DecryptedPassword)
                                {
                                    return security.SetAccessEntryMatch(
                                        UserAccessControlManager.SecurityType.OPCUserAccount);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            return false;
        }

        public static string EncryptPassword(string password)
        {
            return password;
        }

        public static string DecryptPassword(string encrypted_password)
        {
            return encrypted_password;
        }
    }

    /// <summary>
    /// Carries only the connect field: SetOperation ignores every other access type, and
    /// AccessAllowed and AccessDenied answer false for them, so a connect entry neither grants nor
    /// blocks read, write or browse.
    /// </summary>
    [XmlRoot(ElementName = "ConnectAccessControlEntry")]
    public class ConnectAccessControlEntry : AccessControlEntry
    {
        public ConnectAccessControlEntry()
        {
        }

        /// <summary>
        /// 85 gives the same initial bits as the base default.
        /// </summary>
        public ConnectAccessControlEntry(UserAccessControlManager.SecurityType type, string sid) :
            base(type, sid, 85)
        {
        }

        public ConnectAccessControlEntry(UserAccessControlManager.SecurityType type, string sid, byte operation) :
            base(type, sid, operation)
        {
        }

        public override void SetOperation(UserAccessControlManager.AccessType access, int operation)
        {
            if (access == UserAccessControlManager.AccessType.Connect)
                base.SetOperation(access, operation);
        }

        /// <summary>
        /// Clearing is not restricted to connect, unlike SetOperation, so any access type's bits
        /// can be cleared here.
        /// </summary>
        public override void ClearOperation(UserAccessControlManager.AccessType access)
        {
            base.ClearOperation(access);
        }

        public override bool AccessAllowed(UserAccessControlManager.AccessType access_type)
        {
            if (access_type == UserAccessControlManager.AccessType.Connect)
                return base.AccessAllowed(access_type);
            return false;
        }

        public override bool AccessDenied(UserAccessControlManager.AccessType access_type)
        {
            if (access_type == UserAccessControlManager.AccessType.Connect)
                return base.AccessDenied(access_type);
            return false;
        }
    }

    [XmlRoot(ElementName = "CertificateAccessControlEntry")]
    public class CertificateAccessControlEntry : AccessControlEntry
    {
        public CertificateAccessControlEntry()
        {
        }

        /// <summary>
        /// The certificate's SerialNumber becomes the SID that CertificateMatch compares; the
        /// simple name, subject and DNS name are copied into their X509 fields.
        /// </summary>
        public CertificateAccessControlEntry(X509Certificate2 certificate) :
            base(UserAccessControlManager.SecurityType.Certificate, certificate.SerialNumber)
        {
            this.X509SimpleName = certificate != null ?
              certificate.GetNameInfo(X509NameType.SimpleName, false) : null;
            this.X509Subject = certificate?.Subject;
            this.X509HostName = certificate != null ?
              certificate.GetNameInfo(X509NameType.DnsName, false) : null;
        }

        public override bool AccessAllowed(UserAccessControlManager.AccessType access)
        {
            return base.AccessAllowed(access);
        }

        public override bool AccessDenied(UserAccessControlManager.AccessType access)
        {
            return base.AccessDenied(access);
        }
    }

    [XmlRoot(ElementName = "WindowsAccessControlEntry")]
    public class WindowsAccessControlEntry : AccessControlEntry
    {
        public WindowsAccessControlEntry()
        {
        }

        /// <summary>
        /// Stores the Windows account's SID; WindowsUserAccountMatch converts it to a username at
        /// match time.
        /// </summary>
        public WindowsAccessControlEntry(string sid) :
            base(UserAccessControlManager.SecurityType.WindowsUserAccount, sid)
        {
        }

        public override bool AccessAllowed(UserAccessControlManager.AccessType access)
        {
            return base.AccessAllowed(access);
        }

        public override bool AccessDenied(UserAccessControlManager.AccessType access)
        {
            return base.AccessDenied(access);
        }
    }

    [XmlRoot(ElementName = "OpcUserAccountAccessControlEntry")]
    public class OpcUserAccountAccessControlEntry : AccessControlEntry
    {
        public OpcUserAccountAccessControlEntry()
        {
        }

        /// <summary>
        /// The SID here is the user account ID that ExpertUserAccountMatch compares with the
        /// account found by username.
        /// </summary>
        public OpcUserAccountAccessControlEntry(string sid) :
            base(UserAccessControlManager.SecurityType.OPCUserAccount, sid)
        {
        }

        public override bool AccessAllowed(UserAccessControlManager.AccessType access)
        {
            return base.AccessAllowed(access);
        }

        public override bool AccessDenied(UserAccessControlManager.AccessType access)
        {
            return base.AccessDenied(access);
        }
    }

    [XmlRoot(ElementName = "CombinationAccessControlEntry")]
    public class CombinationAccessControlEntry : AccessControlEntry
    {
        public CombinationAccessControlEntry()
        {
        }

        /// <summary>
        /// Combination entries match on the separate Certificate, WindowsUserAccount and
        /// ExpertUserID fields rather than on SID alone.
        /// </summary>
        public CombinationAccessControlEntry(string sid) :
            base(UserAccessControlManager.SecurityType.Combination, sid)
        {
        }

        public override bool AccessAllowed(UserAccessControlManager.AccessType access)
        {
            return base.AccessAllowed(access);
        }

        public override bool AccessDenied(UserAccessControlManager.AccessType access)
        {
            return base.AccessDenied(access);
        }
    }
}
