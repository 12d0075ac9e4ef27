/*
 * Models a tree of security resources (computers, servers, branches and items), each holding
 * access control entries, and picks the entry that applies to a session. Each node keeps its own
 * entry list and child nodes. Parent links exist only in memory and are left out of the XML. Nodes
 * are built from type strings through UpdateChild, UpdateParent and Create, ordered by
 * SecurityResourceSorter, and the whole tree is written and read with XmlSerializer, with element
 * names selecting the concrete subclasses. Entry lookup branches on the session's identity type,
 * then falls back to certificate serial-number matches and a scan of the list, and per-instance
 * caches keep the anonymous entry and past certificate results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Access_Control_Manager
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer handle the four subclasses when the base type is
    /// serialized; the root element is named Root only when SecurityResource itself is the
    /// serializer's type.
    /// </summary>
    [XmlRootAttribute(ElementName = "Root"),
    XmlInclude(typeof(SecurityItem)),
    XmlInclude(typeof(SecurityBranch)),
    XmlInclude(typeof(SecurityServer)),
    XmlInclude(typeof(SecurityComputer))]
    public class SecurityResource
    {
        #region Public Members

        /// <summary>
        /// Parent is never written, so after Deserialize every node's Parent is null; only the
        /// two-argument constructor and UpdateParent set it.
        /// </summary>
        [XmlIgnore]
        public SecurityResource Parent { get; set; }

        [XmlAttribute]
        public String ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Returns the entry whose SID is the literal Anonymous, or null when no entry has that
        /// SID.
        /// </summary>
        [XmlIgnore]
        public AccessControlEntry AnonymousAccessControl
        {
            get
            {
                // The search runs at most once per instance, and its result, null included, is
                // reused on every later read.
                if (!m_anonymous_acl_checked && m_anonymous_acl == null)
                {
                    m_anonymous_acl = AccessControlList.FirstOrDefault(i => i.SID == "Anonymous");
                    m_anonymous_acl_checked = true;
                }

                return m_anonymous_acl;
            }
        }

        /// <summary>
        /// On write, each entry's element name is chosen from its runtime type; on read, the
        /// element name picks the class, so a CertificateAccessControlEntry element comes back as
        /// CertificateAccessControlEntry.
        /// </summary>
        [XmlElement("AccessControlEntry", typeof(AccessControlEntry))]
        [XmlElement("ConnectAccessControlEntry", typeof(ConnectAccessControlEntry))]
        [XmlElement("CertificateAccessControlEntry", typeof(CertificateAccessControlEntry))]
        [XmlElement("WindowsAccessControlEntry", typeof(WindowsAccessControlEntry))]
        [XmlElement("OpcUserAccountAccessControlEntry", typeof(OpcUserAccountAccessControlEntry))]
        [XmlElement("CombinationAccessControlEntry", typeof(CombinationAccessControlEntry))]
        public List<AccessControlEntry> AccessControlList { get; set; } = new List<AccessControlEntry>();

        /// <summary>
        /// A SecurityServer child is written as a Server element and read back as SecurityServer,
        /// whose parameterless constructor then sets ResourceType.
        /// </summary>
        [XmlElement("Item", typeof(SecurityItem))]
        [XmlElement("Branch", typeof(SecurityBranch))]
        [XmlElement("Server", typeof(SecurityServer))]
        [XmlElement("Computer", typeof(SecurityComputer))]
        public List<SecurityResource> Children { get; set; } = new List<SecurityResource>();

        /// <summary>
        /// Not serialized: each subclass constructor sets it, so a node read from XML gets its kind
        /// from its element name, and a plain SecurityResource stays Base.
        /// </summary>
        [XmlIgnore]
        public SecurityResourceType ResourceType { get; set; } = SecurityResourceType.Base;

        #endregion

        #region Constructors

        public SecurityResource() { }

        /// <summary>
        /// Only stores the back-link; the new node is not added to parent.Children here.
        /// </summary>
        public SecurityResource(SecurityResource parent, string id)
        {
            ID = id;
            Parent = parent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks for null because the public setter, and XmlSerializer, can replace the list.
        /// </summary>
        public bool HasAccessControlEntries()
        {
            return AccessControlList != null && AccessControlList.Any();
        }

        /// <summary>
        /// Uses ID.Equals on each child in turn, so a child with a null ID throws if the scan
        /// reaches it before a match.
        /// </summary>
        public bool ContainsChild(String key)
        {
            return Children.Any(i => i.ID.Equals(key));
        }

        /// <summary>
        /// Returns the first child whose ID equals key under string ==, which tolerates null IDs;
        /// returns null when none match.
        /// </summary>
        public SecurityResource GetChild(String key)
        {
            foreach (var sResource in Children)
            {
                if (sResource.ID == key)
                {
                    return sResource;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a lowercased type string to a node class, sets its Name and appends it, so "Branch"
        /// and "eBranch" both give a SecurityBranch; a null Type throws at ToLower.
        /// </summary>
        public void UpdateChild(SecurityResourceInformation child)
        {
            switch (child.Type.ToLower())
            {
                case "branch":
                case "ebranch":
                    UpdateChild(new SecurityBranch(this, child.ID) { Name = child.Name });
                    break;
                case "item":
                case "eitem":
                    UpdateChild(new SecurityItem(this, child.ID) { Name = child.Name });
                    break;
                case "computer":
                case "ecomputer":
                    UpdateChild(new SecurityComputer(this, child.ID) { Name = child.Name });
                    break;
                case "server":
                case "eserver":
                case "uaserver":
                    UpdateChild(new SecurityServer(this, child.ID) { Name = child.Name });
                    break;
                default:
                    // The server test runs first. For example, "OpcUaServer" lowercases to
                    // "opcuaserver", contains "server" and becomes a SecurityServer, while
                    // "Folder" matches neither word and becomes a branch.
                    if (child.Type.ToLower().Contains("server"))
                    {
                        UpdateChild(new SecurityServer(this, child.ID) { Name = child.Name });
                    }
                    else if (child.Type.ToLower().Contains("item"))
                    {
                        UpdateChild(new SecurityItem(this, child.ID) { Name = child.Name });
                    }
                    else
                    {
                        UpdateChild(new SecurityBranch(this, child.ID) { Name = child.Name });
                    }

                    break;
            }
        }

        /// <summary>
        /// Appends without checking IDs, so adding two children with the same ID keeps both;
        /// GetChild then returns the earlier one.
        /// </summary>
        public void UpdateChild(SecurityResource child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Builds a new parent with the given ID, no Name and no parent of its own, then links this
        /// node under it; unknown types become a SecurityBranch.
        /// </summary>
        public void UpdateParent(String id, String type)
        {
            switch (type.ToLower())
            {
                case "item":
                case "eitem":
                    UpdateParent(new SecurityItem(null, id));
                    break;
                case "server":
                case "eserver":
                    UpdateParent(new SecurityServer(null, id));
                    break;
                case "computer":
                case "ecomputer":
                    UpdateParent(new SecurityComputer(null, id));
                    break;
                case "branch":
                case "ebranch":
                default:
                    UpdateParent(new SecurityBranch(null, id));
                    break;
            }
        }

        /// <summary>
        /// Contains compares references because SecurityResource does not override Equals, so
        /// relinking to the same parent adds no duplicate; a previous parent's Children list is
        /// left as it was.
        /// </summary>
        public void UpdateParent(SecurityResource parent)
        {
            Parent = parent;
            if (!Parent.Children.Contains(this))
            {
                Parent.Children.Add(this);
            }
        }

        /// <summary>
        /// Case-sensitive SID match; unlike HasAccessControlEntries, it reads AccessControlList
        /// without a null check.
        /// </summary>
        public bool ContainsSecurityIdentifier(String sid)
        {
            return AccessControlList.Any(i => i.SID.Equals(sid));
        }

        /// <summary>
        /// Chooses one entry based on the session's identity type. Some identity types return from
        /// inside the switch; the rest break out to a shared fallback that tries the transport
        /// certificate first and then the full list scan.
        /// </summary>
        public bool GetAccessControlEntry(UserAccountManager account_manager, SecurityObject security, out AccessControlEntry entry)
        {
            switch (security.GetSessionIdentity())
            {
                // Username sessions go straight to the list scan, except Connect requests, which
                // take the fallback and try the certificate first.
                case SecurityIdentityType.UsernamePassword:
                    if (security.AccessType != UserAccessControlManager.AccessType.Connect)
                    {
                        return GetAccessControlEntryDefault(account_manager, security, out entry);
                    }
                    else
                    {
                        break;
                    }
                // With an identity certificate in use, the result comes only from the
                // serial-number lookup, and a miss returns false without scanning the list.
                case SecurityIdentityType.Certificate:
                    if (security.UseIdentityCertificate)
                    {
                        return FetchCertificateAccessEntry(security.GetIdentityCertificate(), out entry);
                    }
                    else
                    {
                        break;
                    }
                // Anonymous sessions try the transport certificate, then use the cached Anonymous
                // entry, and never reach the list scan.
                case SecurityIdentityType.Anonymous:
                    if (security.Certificate != null)
                    {
                        if (FetchCertificateAccessEntry(security.Certificate, out entry))
                        {
                            return true;
                        }
                    };

                    entry = AnonymousAccessControl;
                    return entry != null;
            }

            // Reached by Connect username sessions, certificate sessions without an identity
            // certificate, and identity types the switch does not name.
            if (security.Certificate != null)
            {
                if (FetchCertificateAccessEntry(security.Certificate, out entry))
                {
                    return true;
                }
            }

            return GetAccessControlEntryDefault(account_manager, security, out entry);
        }

        /// <summary>
        /// Finds a Certificate-type entry whose SID equals the certificate's serial number string,
        /// and caches the outcome per serial number.
        /// </summary>
        private bool FetchCertificateAccessEntry(X509Certificate certificate, out AccessControlEntry entry)
        {
            entry = null;
            if (certificate == null)
            {
                return false;
            }

            var serial_number = certificate.GetSerialNumberString();
            // A cache hit is returned as is, so a cached miss returns false without scanning the
            // list again.
            if (PreviousCertificateAccessControls.TryGetValue(serial_number, out var acl))
            {
                entry = acl;
            }
            else
            {
                // The null placeholder is stored before the scan so that misses are cached too.
                // The loop does not stop at a match, so with two matching entries the later one in
                // the list is stored.
                PreviousCertificateAccessControls[serial_number] = null;
                foreach (var acl_entry in AccessControlList)
                {
                    if (acl_entry.SecurityType == UserAccessControlManager.SecurityType.Certificate && acl_entry.SID.Equals(serial_number))
                    {
                        PreviousCertificateAccessControls[serial_number] = entry = acl_entry;
                    }
                }
            }

            return entry != null;
        }

        /// <summary>
        /// Walks AccessControlList in order and tests each entry with the helpers that fit its
        /// security type; a combination entry needs every part of its combination to match.
        /// </summary>
        private bool GetAccessControlEntryDefault(UserAccountManager account_manager, SecurityObject security, out AccessControlEntry entry)
        {
            entry = null;
            foreach (var e in AccessControlList)
            {
                switch (e.SecurityType)
                {
                    case UserAccessControlManager.SecurityType.WindowsUserAccount:
                        if (e.WindowsUserAccountMatch(security))
                        {
                            entry = e;
                        }

                        break;
                    case UserAccessControlManager.SecurityType.Certificate:
                        if (e.CertificateMatch(security))
                        {
                            entry = e;
                        }

                        break;
                    case UserAccessControlManager.SecurityType.OPCUserAccount:
                        if (e.ExpertUserAccountMatch(account_manager, security))
                        {
                            entry = e;
                        }

                        break;
                    case UserAccessControlManager.SecurityType.Combination:
                        // Each combination case nests its checks, so the second check runs only
                        // after the first has passed.
                        switch (e.CombinationType)
                        {
                            case UserAccessControlManager.CombinationType.CertificateWindowsUserAccount:
                                if (e.CertificateMatch(security))
                                {
                                    if (e.WindowsUserAccountMatch(security))
                                    {
                                        entry = e;
                                    }
                                }

                                break;
                            case UserAccessControlManager.CombinationType.CertificateOPCExpertUserAccount:
                                if (e.CertificateMatch(security))
                                {
                                    if (e.ExpertUserAccountMatch(account_manager, security))
                                    {
                                        entry = e;
                                    }
                                }

                                break;
                            case UserAccessControlManager.CombinationType.WindowsUserAccountOPCExpertUserAccount:
                                if (e.WindowsUserAccountMatch(security))
                                {
                                    if (e.ExpertUserAccountMatch(account_manager, security))
                                    {
                                        entry = e;
                                    }
                                }
                                break;
                            // All needs the certificate to match, then jumps into the
                            // Windows-plus-user-account case, so all three checks must pass; a
                            // failed certificate check leaves entry null.
                            case UserAccessControlManager.CombinationType.All:
                                if (e.CertificateMatch(security))
                                {
                                    goto case UserAccessControlManager.CombinationType.WindowsUserAccountOPCExpertUserAccount;
                                }
                                break;
                        }
                        break;
                }

                // Stops at the first match, so when two entries would match, the earlier one in
                // the list wins.
                if (entry != null)
                {
                    break;
                }
            }

            return entry != null;
        }

        /// <summary>
        /// Returns every applicable entry instead of one. Without a security token, only
        /// Certificate entries whose SID equals the transport certificate's serial number count;
        /// without both a token and a certificate, the list is empty and the result is false.
        /// </summary>
        public bool GetAccessControlEntry(UserAccountManager account_manager, SecurityObject security, out List<AccessControlEntry> entries)
        {
            entries = new List<AccessControlEntry>();
            if (security.SecurityToken == null)
            {
                if (security.Certificate != null)
                {
                    String serial_number = security.Certificate.GetSerialNumberString();
                    entries = AccessControlList.Where(a => a.SecurityType == UserAccessControlManager.SecurityType.Certificate && a.SID.Equals(serial_number)).ToList();
                }

                return entries.Any();
            }
            else
            {
                // With a token, matching runs the same per-type rules as the single-entry scan but
                // collects every hit.
                return GetAccessControlEntryDefault(account_manager, security, out entries);
            }
        }

        private bool GetAccessControlEntryDefault(UserAccountManager account_manager, SecurityObject security, out List<AccessControlEntry> entries)
        {
            entries = new List<AccessControlEntry>();
            // Iterates over a copy, so changes made to AccessControlList during the match calls
            // cannot break the enumeration.
            foreach (var e in AccessControlList.ToList())
            {
                switch (e.SecurityType)
                {
                    case UserAccessControlManager.SecurityType.WindowsUserAccount:
                        if (e.WindowsUserAccountMatch(security))
                        {
                            entries.Add(e);
                        }

                        break;
                    case UserAccessControlManager.SecurityType.Certificate:
                        if (e.CertificateMatch(security))
                        {
                            entries.Add(e);
                        }

                        break;
                    case UserAccessControlManager.SecurityType.OPCUserAccount:
                        if (e.ExpertUserAccountMatch(account_manager, security))
                        {
                            entries.Add(e);
                        }

                        break;
                    case UserAccessControlManager.SecurityType.Combination:
                        switch (e.CombinationType)
                        {
                            case UserAccessControlManager.CombinationType.CertificateWindowsUserAccount:
                                if (e.CertificateMatch(security))
                                {
                                    if (e.WindowsUserAccountMatch(security))
                                    {
                                        entries.Add(e);
                                    }
                                }

                                break;
                            case UserAccessControlManager.CombinationType.CertificateOPCExpertUserAccount:
                                if (e.CertificateMatch(security))
                                {
                                    if (e.ExpertUserAccountMatch(account_manager, security))
                                    {
                                        entries.Add(e);
                                    }
                                }

                                break;
                            case UserAccessControlManager.CombinationType.WindowsUserAccountOPCExpertUserAccount:
                                if (e.WindowsUserAccountMatch(security))
                                {
                                    if (e.ExpertUserAccountMatch(account_manager, security))
                                    {
                                        entries.Add(e);
                                    }
                                }
                                break;
                            case UserAccessControlManager.CombinationType.All:
                                if (e.CertificateMatch(security))
                                {
                                    goto case UserAccessControlManager.CombinationType.WindowsUserAccountOPCExpertUserAccount;
                                }
                                break;
                        }
                        break;
                }
            }

            return entries.Any();
        }

        /// <summary>
        /// Upserts by SID alone. A new entry is added when no entry has this SID; otherwise only
        /// the Operation of the first entry with that SID changes, even if its security type
        /// differs from security_type.
        /// </summary>
        public void UpdateOperation(String sid, UserAccessControlManager.SecurityType security_type, int operation, string username, string password)
        {
            if (!ContainsSecurityIdentifier(sid))
            {
                AccessControlList.Add(new AccessControlEntry(security_type, sid, operation));
            }
            else
            {
                var match = AccessControlList.Where(i => i.SID.Equals(sid));
                if (match != null)
                {
                    // The byte cast keeps the low eight bits in the default unchecked context, so
                    // 300 is stored as 44.
                    match.FirstOrDefault().Operation = (byte)operation;
                }
            }
        }

        /// <summary>
        /// Adds the given object itself when its SID is new; otherwise copies its settings onto the
        /// first stored entry with that SID.
        /// </summary>
        public void UpdateOperation(AccessControlEntry entry)
        {
            if (!ContainsSecurityIdentifier(entry.SID))
            {
                AccessControlList.Add(entry);
            }
            else
            {
                var match = AccessControlList.Where(i => i.SID.Equals(entry.SID));
                if (match != null)
                {
                    var e = match.FirstOrDefault();
                    if (e != null)
                    {
                        e.Operation = entry.Operation;
                        e.SecurityPolicy = entry.SecurityPolicy;
                        e.MessageSecurityMode = entry.MessageSecurityMode;
                        e.TransportProfile = entry.TransportProfile;
                        // Combination-only fields are copied only when the incoming entry is a
                        // combination; the stored entry's SecurityType and SID keep their old
                        // values.
                        if (entry.SecurityType == UserAccessControlManager.SecurityType.Combination)
                        {
                            e.CombinationName = entry.CombinationName;
                            e.CombinationDescription = entry.CombinationDescription;
                            e.CombinationType = entry.CombinationType;
                            e.Certificate = entry.Certificate;
                            e.WindowsUserAccount = entry.WindowsUserAccount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes with the runtime type, so a SecurityBranch is written with the root element
        /// Branch and its children with their own element names.
        /// </summary>
        public virtual String SerializeToXml()
        {
            var sb = new StringBuilder();
            // Disposing the writer at the end of the using block flushes it before sb is read.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same mapping as UpdateParent. Unlike UpdateChild, it has no "uaserver" case and no
        /// substring tests, so "uaserver" becomes a SecurityBranch.
        /// </summary>
        public static SecurityResource Create(String id, String type)
        {
            switch (type.ToLower())
            {
                case "item":
                case "eitem":
                    return new SecurityItem(null, id);
                case "server":
                case "eserver":
                    return new SecurityServer(null, id);
                case "computer":
                case "ecomputer":
                    return new SecurityComputer(null, id);
                default:
                    return new SecurityBranch(null, id);
            }
        }

        /// <summary>
        /// Reads with the base type, so the document's root must be the Root element. Children are
        /// rebuilt from their element names, but no Parent links are set.
        /// </summary>
        public static SecurityResource Deserialize(String xml)
        {
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
            {
                XmlSerializer test = new XmlSerializer(typeof(SecurityResource));
                return test.Deserialize(reader) as SecurityResource;
            }
        }

        /// <summary>
        /// Sorts this node's children and every descendant's children in place.
        /// </summary>
        public void SortChildren()
        {
            RecursivelySortChildren(this);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Recursion depth equals the tree's depth below the given node.
        /// </summary>
        private static void RecursivelySortChildren(SecurityResource resource)
        {
            // Siblings end up ordered computers, servers, branches, then items.
            resource.Children.Sort(SecurityResourceSorter.Sorter);
            foreach (var child in resource.Children)
            {
                RecursivelySortChildren(child);
            }
        }

        /// <summary>
        /// Produces indented XML without a declaration, suitable for loading as a standalone
        /// element.
        /// </summary>
        private String SerializeToXmlWithoutNameSpace()
        {
            var xws = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true
            };

            // The single empty qualified name stops XmlSerializer from adding its default xsi and
            // xsd namespace declarations to the root element.
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, xws))
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this, ns);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reparses the serialized node and returns its root element, which is detached from any
        /// caller's document.
        /// </summary>
        private XmlElement GetXmlElement()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(SerializeToXmlWithoutNameSpace());
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// Set after the first search for the Anonymous entry, so later reads skip the search even
        /// when it found nothing.
        /// </summary>
        [XmlIgnore]
        private bool m_anonymous_acl_checked = false;

        [XmlIgnore]
        private AccessControlEntry m_anonymous_acl;

        /// <summary>
        /// Keyed by certificate serial number string; a null value records that no entry matched
        /// that serial.
        /// </summary>
        [XmlIgnore]
        private Dictionary<String, AccessControlEntry> PreviousCertificateAccessControls { get; set; } = new Dictionary<String, AccessControlEntry>();
        #endregion
    }

    /// <summary>
    /// Both constructors set ResourceType because it is not serialized and XmlSerializer builds
    /// nodes with the parameterless one; the same holds for the three classes below.
    /// </summary>
    [XmlRootAttribute(ElementName = "Computer")]
    public class SecurityComputer : SecurityResource
    {
        public SecurityComputer()
        {
            ResourceType = SecurityResourceType.Computer;
        }

        public SecurityComputer(SecurityResource parent, String id) : base(parent, id)
        {
            ResourceType = SecurityResourceType.Computer;
        }
    }

    [XmlRootAttribute(ElementName = "Server")]
    public class SecurityServer : SecurityResource
    {
        public SecurityServer()
        {
            ResourceType = SecurityResourceType.Server;
        }

        public SecurityServer(SecurityResource parent, String id) : base(parent, id)
        {
            ResourceType = SecurityResourceType.Server;
        }
    }

    [XmlRootAttribute(ElementName = "Branch")]
    public class SecurityBranch : SecurityResource
    {
        public SecurityBranch()
        {
            ResourceType = SecurityResourceType.Branch;
        }

        public SecurityBranch(SecurityResource parent, String id) : base(parent, id)
        {
            ResourceType = SecurityResourceType.Branch;
        }
    }

    [XmlRootAttribute(ElementName = "Item")]
    public class SecurityItem : SecurityResource
    {
        public SecurityItem()
        {
            ResourceType = SecurityResourceType.Item;
        }

        public SecurityItem(SecurityResource parent, String id) : base(parent, id)
        {
            ResourceType = SecurityResourceType.Item;
        }
    }

    /// <summary>
    /// Holds the URL and security settings of one endpoint as plain strings, with no parsing or
    /// validation.
    /// </summary>
    public class SecurityEndpoint
    {
        public String URL { get; set; }
        public String SecurityPolicy { get; set; }
        public String MessageSecurityMode { get; set; }
        public String SecurityLevel { get; set; }
        public String TransportProfile { get; set; }

        /// <summary>
        /// The shorter constructors fill the missing security level, and transport profile, with
        /// String.Empty.
        /// </summary>
        public SecurityEndpoint(String url, String security_policy, String message_mode) :
            this(url, security_policy, message_mode, String.Empty, String.Empty)
        { }

        public SecurityEndpoint(String url, String security_policy, String message_mode, String transport_profile) :
            this(url, security_policy, message_mode, String.Empty, transport_profile)
        { }

        public SecurityEndpoint(String url, String security_policy, String message_mode, String security_level, String transport_protocol)
        {
            URL = url;
            SecurityPolicy = security_policy;
            MessageSecurityMode = message_mode;
            SecurityLevel = security_level;
            TransportProfile = transport_protocol;
        }
    }

    /// <summary>
    /// Orders resources by kind through a shared instance, which RecursivelySortChildren passes to
    /// List.Sort.
    /// </summary>
    public class SecurityResourceSorter : IComparer<SecurityResource>
    {
        public static SecurityResourceSorter Sorter { get; set; } = new SecurityResourceSorter();

        /// <summary>
        /// Matches the exact runtime type name, so SecurityResource itself and any other type rank
        /// 0 and sort before computers.
        /// </summary>
        private int Value(string type)
        {
            switch (type)
            {
                case "SecurityItem":
                    return 4;
                case "SecurityBranch":
                    return 3;
                case "SecurityServer":
                    return 2;
                case "SecurityComputer":
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Compares by kind rank only. List.Sort is not stable, so siblings of the same kind may
        /// change order after each sort.
        /// </summary>
        public int Compare(SecurityResource x, SecurityResource y)
        {
            return Value(x.GetType().Name).CompareTo(Value(y.GetType().Name));
        }
    }

    /// <summary>
    /// Stack of resource descriptions whose Clone returns an independent stack in the same order.
    /// </summary>
    public class SecurityResourceInformationCollection : Stack<SecurityResourceInformation>
    {
        public SecurityResourceInformationCollection()
        {

        }

        public SecurityResourceInformationCollection(Stack<SecurityResourceInformation> stack) : base(stack)
        {

        }

        /// <summary>
        /// Two copies keep the order. If A, B, C were pushed, the inner copy enumerates C, B, A and
        /// ends with A on top; the base constructor then enumerates A, B, C and ends with C on top,
        /// as in the original.
        /// </summary>
        public SecurityResourceInformationCollection Clone()
        {
            return new SecurityResourceInformationCollection(new Stack<SecurityResourceInformation>(this));
        }
    }

    /// <summary>
    /// Value type, so items are copied when pushed or cloned; Type drives the class choice in
    /// UpdateChild.
    /// </summary>
    public struct SecurityResourceInformation
    {
        public String Type { get; set; }
        public String Name { get; set; }
        public String ID { get; set; }
    }
}
