using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using static Access_Control_Manager.UserAccessControlManager;
using Opc.Ua;

namespace Access_Control_Manager
{
    /// <summary>
    /// Holds the access settings for one server: certificate trust lists, allow/deny entries in a
    /// resource tree under RootResource, and caches built from that tree. Only the non-[XmlIgnore]
    /// members survive SerializeToXml, so the caches and the DeviceResource link must be rebuilt
    /// after loading.
    /// </summary>
    public class UserAccessControl
    {
        #region Public Members

        /// <summary>
        /// User Account File
        /// </summary>
        public string UserAccountFilePath { get; set; }
        /// <summary>
        /// Not serialized; when null, Initialize sets it to the first child of RootResource.
        /// </summary>
        [XmlIgnore]
        public SecurityResource DeviceResource { get; set; }
        /// <summary>
        /// Not serialized; GetPermission parses it from UserAccountFilePath on first use.
        /// </summary>
        [XmlIgnore]
        public UserAccountManager UserAccountManager { get; set; }

        /// <summary>
        /// Client control options
        /// </summary>
        public UserAccessControlOptions Options { get; set; } = new UserAccessControlOptions();

        /// <summary>
        /// Root Security Resource
        /// </summary>
        public SecurityResource RootResource { get; set; } = new SecurityResource();

        /// <summary>
        /// Access control cache;
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, List<AccessControlEntry>> AccessControlDictionary { get; set; } = new Dictionary<string, List<AccessControlEntry>>();

        /// <summary>
        /// Heirarchy cache
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SecurityResource> Heirarchy = new Dictionary<string, SecurityResource>();

        /// <summary>
        /// Pending changes to main file
        /// </summary>
        [XmlIgnore]
        public bool PendingChanges { get; set; } = false;

        /// <summary>
        /// Session certificate lookup table
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, bool> SessionCertificateLookUp { get; set; } = new Dictionary<string, bool>();

        #endregion

        /// <summary>
        /// Filtered entries
        /// </summary>
        [XmlIgnore]
        private Dictionary<string, AccessControlEntry> m_filtered_entries = new Dictionary<string, AccessControlEntry>();

        /// <summary>
        /// Previous security object results
        /// </summary>
        [XmlIgnore]
        private Dictionary<List<string>, Dictionary<AccessType, bool>> PreviousResults { get; set; } = new Dictionary<List<string>, Dictionary<AccessType, bool>>();

        #region Constructors

        /// <summary>
        /// Default Construtor
        /// </summary>
        public UserAccessControl()
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the specified AccessControlList paired with the identifier parameter, if exists
        /// </summary>
        /// <param name="path">Access Control List Identifier</param>
        /// <returns>Returns a list of AccessControlEntries</returns>
        public List<AccessControlEntry> GetAccessControlList(string path)
        {
            // Returns null, not an empty list, when the path is not in the tree, so callers must
            // check for null.
            if (GetSecurityResource(path, out var resource))
            {
                return resource.AccessControlList;
            }

            return null;
        }

        /// <summary>
        /// Initializes the Access Control Dictionary for caching
        /// </summary>
        /// <param name="force">Force reinitializes the caches</param>
        public void Initialize(bool force = false)
        {
            // Any exception while building the caches is swallowed, so a failed build leaves
            // partly filled caches. Because each cache is only rebuilt when empty, a partial cache
            // stays until Initialize(true) is called.
            try
            {
                // Without force, entries added to the tree after the first build are not reflected
                // in either cache.
                if (force)
                {
                    AccessControlDictionary.Clear();
                    Heirarchy.Clear();
                }

                // Each cache is built only when empty, so calling Initialize before every check
                // costs little after the first call.
                if (!Heirarchy.Any())
                {
                    InitializeHeirarchy();
                }

                if (!AccessControlDictionary.Any())
                {
                    InitializeResourceDictionary();
                }

                // Only the first child of RootResource becomes the device node; any further
                // top-level children are never used as the root for root-permission checks.
                if (DeviceResource == null && RootResource.Children.Any())
                {
                    DeviceResource = RootResource.Children[0];
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Gets a boolean result of the Security Object's request based on the control list definition
        /// </summary>
        /// <param name="security">Security Object</param>
        /// <returns>Allowed or Rejected</returns>
        public bool GetPermission(SecurityObject security)
        {
            // A null request gets the default policy and skips every certificate and entry check.
            if (security == null)
            {
                return Options.AllowAll;
            }

            // The account manager is parsed lazily once and then reused; a change to
            // UserAccountFilePath after that has no effect until UserAccountManager is set back to
            // null.
            UserAccountManager = UserAccountManager ?? UserAccountManager.Parse(UserAccountFilePath);

            Initialize();

            // The default verdict must be set before any check, because each check returns
            // security.Allowed when no entry matches. The RejectionClause value
            // NotAllowedByDefault is how DeniedRootPermission tells a default rejection apart from
            // an explicit one.
            if (Options.AllowAll)
            {
                security.Trust(SecurityObject.TrustType.AllowedByDefault);
            }
            else
            {
                security.Reject(SecurityObject.RejectionType.NotAllowedByDefault);
            }

            // Connect requests are checked against certificates and identity entries, not the
            // resource tree.
            if (security.AccessType == AccessType.Connect)
            {
                return ConnectAccessControlCheck(security);
            }
            else if (Options.DynamicResource)
            {
                // security.Allowed is passed in here, so the dynamic check starts from the default
                // verdict set above.
                return DynamicResourceControlCheck(security, security.Allowed);
            }
            else
            {
                var path = GetSecurityObjectResourcePath(security);

                // In allow-all mode, checking runs top-down along the node path. Otherwise a
                // denial at the device root is checked first, and then the reverse search runs.
                if (Options.AllowAll)
                {
                    return NodeCheckPermission(path, security);
                }

                // An explicit denial at the device root ends the check. At that point Allowed must
                // be false; a true value here is treated as a broken state and raised rather than
                // returned.
                if (DeniedRootPermission(security))
                {
                    if (security.Allowed)
                    {
                        throw new InvalidOperationException($"{security.NodeIndentifier} - Denied access root permission, but {nameof(security.Allowed)} is set to {security.Allowed}");
                    }

                    return security.Allowed;
                }

                return NodeCheckPermissionReverse(path, security);
            }
        }

        /// <summary>
        /// Uses the last element's ID as the target. An empty stack makes LastOrDefault return
        /// null, which throws on .ID.
        /// </summary>
        public void ClearPermissions(SecurityResourceInformationCollection stack)
        {
            ClearPermissions(stack, stack.LastOrDefault().ID);
        }

        /// <summary>
        /// Clears the access control entries of the specified security resource, adding missing children on the way
        /// </summary>
        public void ClearPermissions(SecurityResourceInformationCollection stack, string node_indentifier)
        {
            // Walks a clone so the caller's stack is not consumed by Pop. Missing nodes along the
            // path are created, and parents are linked as it goes, so the tree is extended even
            // when only clearing.
            SecurityResource root = RootResource;
            SecurityResourceInformationCollection clone = stack.Clone();

            while (clone.Any())
            {
                var next_entry = clone.Pop();

                if (!root.ContainsChild(next_entry.ID))
                {
                    root.UpdateChild(next_entry);
                }

                var child = root.GetChild(next_entry.ID);

                if (child.Parent == null)
                {
                    child.Parent = root;
                }

                root = child;

                // Only the node whose ID matches has its entries cleared; ancestors keep theirs.
                // The access caches are not updated here.
                if (root.ID.Equals(node_indentifier))
                {
                    // Remove all AccessControl Entries
                    root.AccessControlList.Clear();
                }
            }
        }

        /// <summary>
        /// Adds security resource children to existing security resource
        /// </summary>
        public void AddPermission(SecurityResourceInformationCollection stack, AccessControlEntry entry)
        {
            SecurityResource root = RootResource;
            SecurityResourceInformationCollection clone = stack.Clone();

            // The target is taken from the original stack, before the clone is popped; an empty
            // stack throws here.
            var node_indentifier = stack.LastOrDefault().ID;

            while (clone.Any())
            {
                var next_entry = clone.Pop();

                if (!root.ContainsChild(next_entry.ID))
                {
                    root.UpdateChild(next_entry);
                }

                var child = root.GetChild(next_entry.ID);

                if (child.Parent == null)
                {
                    child.Parent = root;
                }

                root = child;

                // The entry is applied only to the matching node. AccessControlDictionary is not
                // refreshed, so connect checks see it only after Initialize(true).
                if (root.ID.Equals(node_indentifier))
                {
                    // Update
                    root.UpdateOperation(entry);
                }
            }
        }

        /// <summary>
        /// Adds security resource children to existing security resource
        /// </summary>
        public void AddPermission(SecurityResourceInformationCollection stack, string browse_path, string sid, SecurityType security_type, int operation, string username, string password)
        {
            // Same walk as the overload above, but the target is matched by browse_path against
            // node IDs rather than by the last stack element. If no ID equals browse_path, the
            // path is still created but nothing is updated.
            SecurityResource root = RootResource;
            SecurityResourceInformationCollection clone = stack.Clone();

            while (clone.Any())
            {
                var next_entry = clone.Pop();

                if (!root.ContainsChild(next_entry.ID))
                {
                    root.UpdateChild(next_entry);
                }

                var child = root.GetChild(next_entry.ID);

                if (child.Parent == null)
                {
                    child.Parent = root;
                }

                root = child;

                if (root.ID.Equals(browse_path))
                {
                    // Update
                    root.UpdateOperation(sid, security_type, operation, username, password);
                }
            }
        }

        /// <summary>
        /// Serializes the client control to xml format;
        /// </summary>
        /// <returns>Xml string</returns>
        public string SerializeToXml()
        {
            var sb = new StringBuilder();

            // The XML declaration is omitted so the output can be embedded in another document.
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings
            {
                OmitXmlDeclaration = true
            }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserAccessControl));
                // Maps the empty prefix to a placeholder namespace so the serializer does not emit
                // the default xsi/xsd namespace declarations on the root.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "any-non-empty-string");

                serializer.Serialize(writer, this, ns);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Set Resource parents
        /// </summary>
        public void SetResourceParents()
        {
            // Parents are not serialized, so this must run after deserializing, before any upward
            // walk through Parent.
            if (RootResource != null && RootResource.Children.Any())
            {
                SetResourceParents(RootResource);
            }
        }

        /// <summary>
        /// Sets the connect permission of the specified identifier.
        /// </summary>
        /// <param name="identifier">Identifier</param>
        public void SetConnectPermission(string identifier, int operation)
        {
            // Only SIDs already in the cache are updated; an unknown identifier is ignored
            // silently.
            if (AccessControlDictionary.TryGetValue(identifier, out var list))
            {
                foreach (var entry in list)
                {
                    entry.SetOperation(AccessType.Connect, operation);
                }
            }
        }

        /// <summary>
        /// Gets a dictionary of connect permission types for a given 'SID' key
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, int> GetConnectPermissions()
        {
            var dictionary = new Dictionary<string, int>();

            // Reports only the first entry's operation per SID, so differing operations on other
            // entries for the same SID are not reflected.
            Initialize();

            foreach (var kvp in AccessControlDictionary)
            {
                dictionary[kvp.Key] = (int)kvp.Value.FirstOrDefault().Operation;
            }

            return dictionary;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the heirarchy cache
        /// </summary>
        private void InitializeHeirarchy()
        {
            if (RootResource != null)
            {
                PopulateResourceHeirarchy(RootResource);
            }
        }

        /// <summary>
        /// Initializes the root access control cache
        /// </summary>
        private void InitializeResourceDictionary()
        {
            if (RootResource != null)
            {
                PopulateResourceDictionary(RootResource);
            }
        }

        /// <summary>
        /// Populates the heirarchy cache
        /// </summary>
        /// <param name="resource">Security resource</param>
        private void PopulateResourceHeirarchy(SecurityResource resource)
        {
            // Keys are node IDs, and the first node found in depth-first order wins; later nodes
            // with the same ID are unreachable through this cache. RootResource itself is not
            // added.
            foreach (var child in resource.Children)
            {
                if (!Heirarchy.ContainsKey(child.ID))
                {
                    Heirarchy[child.ID] = child;
                }

                // Iterate through the children
                PopulateResourceHeirarchy(child);
            }
        }

        /// <summary>
        /// Populates the resource dictionary cache
        /// </summary>
        /// <param name="resource">Security resource</param>
        private void PopulateResourceDictionary(SecurityResource resource)
        {
            foreach (var child in resource.Children)
            {
                foreach (var entry in child.AccessControlList)
                {
                    // Only entries whose runtime type is exactly AccessControlEntry are cached;
                    // derived entry types are skipped for connect checks.
                    var type = entry.GetType();
                    if (type.IsSubclassOf(typeof(AccessControlEntry))) 
                    {
                        continue;
                    }

                    if (!AccessControlDictionary.ContainsKey(entry.SID))
                    {
                        AccessControlDictionary[entry.SID] = new List<AccessControlEntry>();
                    }

                    // The Contains check keeps the same entry object from being listed twice under
                    // one SID.
                    if (!AccessControlDictionary[entry.SID].Contains(entry))
                    {
                        AccessControlDictionary[entry.SID].Add(entry);
                    }
                }

                // Iterate through the children
                PopulateResourceDictionary(child);
            }
        }

        /// <summary>
        /// Checks the user permission level and adds the security resource id to the security heirarchy
        /// </summary>
        /// <param name="security">Security Object</param>
        /// <returns>Allowed or Rejected</returns>
        private bool ConnectAccessControlCheck(SecurityObject security)
        {
            // Identity-certificate sessions are judged on that certificate, not the application
            // certificate.
            if (security.UseIdentityCertificate)
            {
                // using identity certificate
                var serial_number = security.GetIdentityCertificate().GetSerialNumberString();

                // A rejected serial wins over a trusted one. The rejection is recorded for the
                // session and returned at once, skipping the entry checks below.
                if (Options.RejectedCertificateStore.ContainsKey(serial_number))
                {
                    return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.IdentityCertificateRejected);
                }
                else if (Options.TrustedCertificateStore.ContainsKey(serial_number))
                {
                    security.Trust(SecurityObject.TrustType.IdentityCertificateTrusted);
                }

                // The verdict so far (default or trusted) is recorded for the session and written
                // back to the trust or reject lists. With the default of rejection, an unknown
                // identity certificate therefore ends up in the rejected list.
                SessionCertificateLookUp[security.SessionID] = security.Allowed;

                // add session certificate
                if (SessionCertificateLookUp[security.SessionID])
                {
                    Options.TrustCertificate(security, "");
                }
                else
                {
                    Options.RejectCertificate(security, "");
                }
            }
            else if (security.Certificate != null)
            {
                // rejected applications
                var serial_number = security.Certificate.GetSerialNumberString();

                // An application certificate is checked only when no identity certificate is used.
                // Unlike the identity path, this branch does not add unknown certificates to
                // either list.
                if (Options.RejectedCertificateStore.ContainsKey(serial_number))
                {
                    return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.ApplicationCertificateRejected);
                }

                if (Options.TrustedCertificateStore.ContainsKey(serial_number))
                {
                    security.Trust(SecurityObject.TrustType.ApplicationCertificateTrusted);
                }

                SessionCertificateLookUp[security.SessionID] = security.Allowed;
            }

            // Certificate trust alone does not end the check; an explicit Connect denial entry can
            // still reject.
            return CheckConnectPermissionEntries(security);
        }

        /// <summary>
        /// Check user permission level and dynamically adds the security resource id to the security heirarchy
        /// </summary>
        /// <param name="security">Security Object</param>
        /// <param name="allowed">Previous Allowed attribute</param>
        /// <returns>Allowed or Rejected</returns>
        private bool DynamicResourceControlCheck(SecurityObject security, bool allowed)
        {
            // With no resource path, the node itself becomes a one-element path of type "branch".
            // This means a path is never empty below.
            if (security.ResourcePath == null || security.ResourcePath.Count == 0)
            {
                security.ResourcePath = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(security.NodeIndentifier, "branch")
                };
            }

            if (Options.AllowAll)
            {
                return NodeCheckPermissionWithResources(allowed, security.ResourcePath, security);
            }
            else
            {
                return NodeCheckPermissionReverseWithResources(allowed, security.ResourcePath, security);
            }
        }

        /// <summary>
        /// Any denial found for the application serial or the session identity rejects the
        /// connection, records it per session, and returns at once. Allow entries here never raise
        /// the verdict.
        /// </summary>
        private bool CheckConnectPermissionEntries(SecurityObject security)
        {
            // A root denial returns without updating SessionCertificateLookUp.
            if (DeniedRootPermission(security))
            {
                return security.Allowed;
            }

            // Serial Number
            if (security.Certificate != null)
            {
                var serial_number = security.Certificate.GetSerialNumberString();
                if (AccessControlDictionary.TryGetValue(serial_number, out var entries))
                {
                    foreach (var entry in entries)
                    {
                        if (entry.AccessDenied(AccessType.Connect))
                        {
                            return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.AccessRejected);
                        }
                    }
                }
            }

            switch (security.GetSessionIdentity())
            {
                case SecurityIdentityType.Anonymous:
                    {
                        // Anonymous sessions are matched against the literal SID key "Anonymous".
                        if (AccessControlDictionary.TryGetValue("Anonymous", out var entries))
                        {
                            foreach (var entry in entries)
                            {
                                if(entry.AccessDenied(AccessType.Connect))
                                {
                                    return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.AccessRejected);
                                }
                            }
                        }
                    }
                    break;
                case SecurityIdentityType.Certificate:
                    {
                        var serial_number = security.GetIdentityCertificate().GetSerialNumberString();
                        if (AccessControlDictionary.TryGetValue(serial_number, out var entries))
                        {
                            foreach (var entry in entries)
                            {
                                if (entry.AccessDenied(AccessType.Connect))
                                {
                                    return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.AccessRejected);
                                }
                            }
                        }
                    }
                    break;
                case SecurityIdentityType.UsernamePassword:
                    {
                        // Username sessions need a non-empty SID. Entries are applied only when
                        // ExpertUserAccountMatch accepts the account, so an entry for another
                        // account under the same SID is skipped.
                        if (!string.IsNullOrEmpty(security.SID))
                        {
                            if (AccessControlDictionary.TryGetValue(security.SID, out var entries))
                            {
                                foreach (var entry in entries)
                                {
                                    if (!entry.ExpertUserAccountMatch(UserAccountManager, security))
                                    {
                                        continue;
                                    }

                                    if (entry.AccessDenied(AccessType.Connect))
                                    {
                                        return SessionCertificateLookUp[security.SessionID] = security.Reject(SecurityObject.RejectionType.AccessRejected);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return security.Allowed;
        }

        /// <summary>
        /// Gets user control root permission
        /// </summary>
        /// <param name="security">Security Object</param>
        /// <returns></returns>
        private bool GetRootPermission(SecurityObject security)
        {
            // Without a device node (the root has no children) the default verdict stands. Entries
            // of this kind are checked on that node only, not its ancestors.
            if (DeviceResource != null && DeviceResource.GetAccessControlEntry(UserAccountManager, security, out AccessControlEntry entry))
            {
                if (entry.AccessDenied(security.AccessType))
                {
                    return security.Reject(SecurityObject.RejectionType.AccessRejected);
                }
                else if (entry.AccessAllowed(security))
                {
                    security.Trust(SecurityObject.TrustType.AccessTrusted);
                }
                else
                {
                    // do nothing
                }
            }

            return security.Allowed;
        }

        /// <summary>
        /// Check for an access denied at the root node
        /// </summary>
        /// <param name="security">Security object</param>
        /// <returns>Allowed or Rejected</returns>
        private bool DeniedRootPermission(SecurityObject security)
        {
            // True only for a denial caused by an entry. A false verdict that still carries the
            // default-rejection clause counts as not denied, so later checks can still allow.
            return (!GetRootPermission(security) && security.RejectionClause != SecurityObject.RejectionType.NotAllowedByDefault);
        }

        /// <summary>
        /// Sets our result
        /// </summary>
        /// <param name="denied_entries"></param>
        /// <param name="result"></param>
        private AccessDeniedResult SetDeniedResult(List<AccessControlEntry> denied_entries, AccessDeniedResult result)
        {
            if (denied_entries != null)
            {
                foreach (var denied_entry in denied_entries)
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Builds the security branch and checks upwards (root) for access allowed or denied, matching the 
        /// supplied list of resource indentifiers.
        /// </summary>
        /// <param name="allowed">Current allow or reject state</param>
        /// <param name="path">The security identifier defining the path to the resource. Path order matters[0....n]</param>
        /// <param name="security">Security object</param>
        /// <returns>Returns allowed or rejected flag</returns>
        private bool NodeCheckPermissionWithResources(bool allowed, List<KeyValuePair<string, string>> path, SecurityObject security)
        {
            // previous holds a chain of nodes built for path elements missing from the tree,
            // waiting to be attached under the first existing node found next.
            SecurityResource previous = null;

            for (int i = 0; i < path.Count; i++) // traverse down the alarm list
            {
                var identifier = path[i].Key;

                if (GetSecurityResource(identifier, out var resource)) // if the resource exists
                {
                    // An existing node is walked up to the root. Before that, any pending chain is
                    // grafted under it and the tree is marked as changed. The first denial found
                    // rejects at once; an allow only sets the verdict and the walk keeps going.
                    for (; resource != null; resource = resource.Parent) // check access control entries upwards to root
                    {
                        if (previous != null)
                        {
                            if (!resource.ContainsChild(previous.ID))
                            {
                                previous.UpdateParent(resource);

                                if (previous.Parent != null)
                                {
                                    previous.SortChildren();
                                    PendingChanges = true;
                                }

                                previous = null;
                            }
                        }

                        // The top node has no parent, so its entries are never read in this walk.
                        if (resource.Parent == null)
                        {
                            break;
                        }

                        if (resource.GetAccessControlEntry(UserAccountManager, security, out AccessControlEntry entry)) // if an access control entry exists
                        {
                            
                            if (entry.AccessDenied(security.AccessType)) // check if access is denied for requested operation
                            {
                                return security.Reject(SecurityObject.RejectionType.AccessRejected);
                            }
                            else if (entry.AccessAllowed(security)) // check if access is allowed for requested operation and account identity
                            {
                                allowed = security.Trust(SecurityObject.TrustType.AccessTrusted);
                            }
                            else
                            {
                                // do nothing
                            }
                        }
                        else
                        {
                            // do nothing
                        }
                    }
                }
                else
                {
                    // Missing elements are linked upward. Path [a, b] with both missing gives a
                    // new node a, then b created as a's parent, and previous moves to b.
                    if (previous == null)
                    {
                        previous = SecurityResource.Create(identifier, path[i].Value);
                    }
                    else
                    {
                        previous.UpdateParent(identifier, path[i].Value);
                        previous = previous.Parent;
                    }
                }
            }

            // A single-element path with no device node creates one under the first grandchild of
            // RootResource. This assumes the tree has at least two levels, and it throws
            // otherwise.
            if (path.Count == 1 && DeviceResource == null)
            {
                var identifier = path.LastOrDefault().Key;

                if (!RootResource.Children[0].Children[0].ContainsChild(identifier))
                {
                    DeviceResource = new SecurityBranch(RootResource.Children[0].Children[0], identifier);

                    DeviceResource.UpdateParent(RootResource.Children[0].Children[0]);

                    if (DeviceResource.Parent != null)
                    {
                        PendingChanges = true;
                    }
                }
            }

            // A chain with no existing ancestor in the path is attached under the device node.
            if (DeviceResource != null && previous != null) // if a base path exists
            {
                if (!DeviceResource.ContainsChild(previous.ID))
                {
                    previous.UpdateParent(DeviceResource);

                    if (previous.Parent != null)
                    {
                        previous.SortChildren();
                        PendingChanges = true;
                    }

                    previous = null;
                }
            }

            return allowed;
        }

        /// <summary>
        /// Checks the security branch and checks upwards (root) for access allowed or denied, matching the 
        /// supplied list of resource indentifiers.
        /// </summary>
        /// <param name="allowed">Current allow or reject state</param>
        /// <param name="path">The security identifier defining the path to the resource (size == 1). Path order matters[0....n]</param>
        /// <param name="security">Security object</param>
        /// <returns>Returns allowed or rejected flag</returns>
        private bool NodeCheckPermissionReverseWithResources(bool allowed, List<KeyValuePair<string, string>> path, SecurityObject security)
        {
            // Only the first path element is searched. A known node is searched downward, and an
            // unknown one sends the check to the building walk.
            if (GetSecurityResource(path.FirstOrDefault().Key, out var resource))
            {
                if (CheckSecurityResource(resource, security))
                {
                    return true;
                }
            }
            else
            {
                return NodeCheckPermissionWithResources(allowed, path, security);
            }
            
            return allowed;
        }

        /// <summary>
        /// Builds the security branch and checks upwards (root) for access allowed or denied, matching the 
        /// supplied list of resource indentifiers.
        /// </summary>
        /// <param name="path">The security identifier defining the path to the resource. Path order matters[0....n]</param>
        /// <param name="security">Security object</param>
        /// <returns>Returns allowed or rejected flag</returns>
        private bool NodeCheckPermission(List<string> path, SecurityObject security)
        {
            // Every element of the path is walked up to the root separately, so one node's
            // ancestors can be checked several times. The first denial wins.
            for (var i = 0; i < path.Count; i++) // traverse down the alarm list
            {
                if (GetSecurityResource(path[i], out var resource)) // if the resource exists
                {
                    for (; resource != null; resource = resource.Parent) // check access control entries upwards to root
                    {
                        if (resource.GetAccessControlEntry(UserAccountManager, security, out AccessControlEntry entry)) // if an access control entry exists
                        {
                            
                            if (entry.AccessDenied(security.AccessType)) // check if access is denied for requested operation
                            {
                                return security.Reject(SecurityObject.RejectionType.AccessRejected);
                            }
                            else if (entry.AccessAllowed(security)) // check if access is allowed for requested operation and account identity
                            {
                                security.Trust(SecurityObject.TrustType.AccessTrusted);
                            }
                            else
                            {
                                // do nothing
                            }
                        }
                        else
                        {
                            // do nothing
                        }
                    }
                }
                else
                {
                    // do nothing
                }
            }

            return security.Allowed;
        }

        /// <summary>
        /// Checks the security branch and checks upwards (root) for access allowed or denied, matching the 
        /// supplied list of resource indentifiers.
        /// </summary>
        /// <param name="path">The security identifier defining the path to the resource (size == 1). Path order matters[0....n]</param>
        /// <param name="security">Security object</param>
        /// <returns>Returns allowed or rejected flag</returns>
        private bool NodeCheckPermissionReverse(List<string> path, SecurityObject security)
        {
            // An empty path gives a null key, which makes the Heirarchy lookup throw.
            if (GetSecurityResource(path.FirstOrDefault(), out var resource))
            {
                if (CheckSecurityResource(resource, security))
                {
                    return true;
                }
            }
            else
            {
                return NodeCheckPermission(path, security);
            }

            return security.Allowed;
        }

        /// <summary>
        /// Check the security checks downwards (children) and check upwards (root) for access control entries
        /// </summary>
        /// <param name="resource">Security resource starting point for the check</param>
        /// <param name="security">Security Object</param>
        /// <returns>Allowed Or Rejected</returns>
        private bool CheckSecurityResource(SecurityResource resource, SecurityObject security)
        {
            // An entry on this node decides the result, and its subtree is not searched. Without
            // one, the first child subtree that returns true allows access.
            if (resource.GetAccessControlEntry(UserAccountManager, security, out AccessControlEntry entry)) // if an access control entry exists
            {
                if (entry.AccessDenied(security.AccessType)) // check if access is denied for requested operation
                {
                    return security.Reject(SecurityObject.RejectionType.AccessRejected);
                }
                else if (entry.AccessAllowed(security)) // check if access is allowed for requested operation and account identity
                {
                    return security.Trust(SecurityObject.TrustType.AccessTrusted);
                }
                else
                {
                    // do nothing
                }
            }
            else
            {
                // Only leaves without entries fall back to checking their ancestors.
                if (!resource.Children.Any()) // if there is no more children
                {
                    return UpwardsSecurityCheck(resource, security);
                }

                // traverse down the children
                foreach (var child in resource.Children)
                {
                    if (CheckSecurityResource(child, security))
                    {
                        return true;
                    }
                }
            }

            return security.Allowed;
        }

        /// <summary>
        /// Check the reverse path check upwards (root) for access control entries
        /// </summary>
        /// <param name="resource">Security resource starting point for the check</param>
        /// <param name="security">Security Object</param>
        /// <returns>Allowed Or Rejected</returns>
        private bool UpwardsSecurityCheck(SecurityResource resource, SecurityObject security)
        {
            for (; resource != null; resource = resource.Parent) // check access control entries upwards to root
            {
                if (resource.GetAccessControlEntry(UserAccountManager, security, out AccessControlEntry entry)) // if an access control entry exists
                {
                    if (entry.AccessDenied(security.AccessType)) // check if access is denied for requested operation
                    {
                        return security.Reject(SecurityObject.RejectionType.AccessRejected);
                    }
                    else if (entry.AccessAllowed(security)) // check if access is allowed for requested operation and account identity
                    {
                        security.Trust(SecurityObject.TrustType.AccessTrusted);
                    }
                    else
                    {
                        // do nothing
                    }
                }
                else
                {
                    // do nothing
                }
            }

            return security.Allowed;
        }

        /// <summary>
        /// Gets the SecurityResource specified by the indentifier from the heirarchy cache. If not found, it iterates 
        /// through the root of the UserAccessControl and constructs a resource based on the identifier and its parent relationships.
        /// </summary>
        /// <param name="identifier">Identifier</param>
        /// <param name="resource">Security Resource</param>
        /// <returns>True if exists</returns>
        private bool GetSecurityResource(string identifier, out SecurityResource resource)
        {
            // Uses the cache first, then the root's direct children, then a full depth-first
            // search. Nodes found by search are not added to the cache.
            if (Heirarchy.ContainsKey(identifier))
            {
                resource = Heirarchy[identifier];
            }
            else if (RootResource.ContainsChild(identifier))
            {
                resource = RootResource.GetChild(identifier);
                // Computer nodes found directly under the root are looked up again by tree search,
                // so a matching descendant with the same ID is returned.
                if (resource is SecurityComputer)  // must be iterated for expert client node heirarchy
                {
                    resource = GetSecurityResource(identifier, RootResource);
                }
            }
            else
            {
                resource = GetSecurityResource(identifier, RootResource);
            }

            return resource != null;
        }

        /// <summary>
        /// Locates the security resource existing on the UserAccessControl tree
        /// </summary>
        /// <param name="indetifier">Security Resource identifier</param>
        /// <param name="security_resource">Security Resource to build UserAccessControl tree</param>
        /// <returns>Security Resource if found, else null is returned</returns>
        private SecurityResource GetSecurityResource(string indetifier, SecurityResource security_resource)
        {
            // Depth-first; a direct child match is returned before searching deeper. RootResource
            // itself is never matched.
            foreach (var child in security_resource.Children)
            {
                if (child.ContainsChild(indetifier))
                {
                    return child.GetChild(indetifier);
                }

                var node = GetSecurityResource(indetifier, child);

                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the SecurityResource parents for the UserAccessControl
        /// </summary>
        /// <param name="parent"></param>
        private void SetResourceParents(SecurityResource parent)
        {
            foreach (var child in parent.Children)
            {
                // Existing parent links are kept; only missing ones are filled.
                if (child.Parent == null)
                {
                    child.Parent = parent;
                }

                SetResourceParents(child);
            }
        }

        /// <summary>
        /// Returns a list of Ids to check from a SecurityObject
        /// </summary>
        /// <param name="security"></param>
        /// <returns></returns>
        private List<string> GetSecurityObjectResourcePath(SecurityObject security)
        {
            var path = security.NodePath;

            if (path == null || path.Count == 0)
            {
                // The fallback order is NodePath, then NodeIndentifier, then the keys of
                // ResourcePath. If ResourcePath is also null, this throws.
                if (string.IsNullOrEmpty(security.NodeIndentifier))
                {
                    path = security.ResourcePath.Select(i => i.Key).ToList();
                }
                else
                {
                    path = new List<string> { security.NodeIndentifier };
                }
            }

            return path;
        }

        #endregion
    }
}
