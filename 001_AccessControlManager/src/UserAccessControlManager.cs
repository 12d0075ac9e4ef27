/*
 * Decides whether a request described by a SecurityObject is allowed, using a UserAccessControl
 * model deserialized from an XML cache file. The path constructor loads that file, watches it and
 * rereads it on each change. CheckPermission writes the model back through SaveXml whenever a
 * check finds pending changes, and the editing methods rebuild the hierarchy and recompute whether
 * nodes must be pre-browsed. Permissions are packed into an integer with an allow bit and a deny
 * bit per operation, decoded by AccessTypeValues and GetOperation. UserAccessControlOptions holds
 * the persisted switches and fills trusted and rejected certificate dictionaries from certificate
 * folders, reloading them when a watched service directory changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Reflection;
using System.Xml.Serialization;
using Opc.Ua;
using System.Linq;
using System.Text;
using Debugging;
using System.Threading.Tasks;
using System.Xml;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using CommonInterfaces;

namespace Access_Control_Manager
{
    /// <summary>
    /// Owns one UserAccessControl model tied to ServerCachePath; instances made with the path
    /// constructor watch that file, while those from Parse or the parameterless constructor do not.
    /// </summary>
    public class UserAccessControlManager
    {
        [NonSerialized]
        private Debugging.LogTester m_logger;
        [NonSerialized]
        private bool b_logger_initialized = false;
        [NonSerialized]
        private static readonly string m_dateformat = "yyyy-MM-dd HH:mm:ss.ffff";

        [NonSerialized]
        private LogTracker device_logger = null;

        /// <summary>
        /// Each operation occupies two adjacent bits, an allow bit and a deny bit, and the matching
        /// OperationBits mask selects that pair; for example 0x06 means write allowed (0x04) and
        /// read denied (0x02).
        /// </summary>
        public struct AccessTypeValues
        {
            /// <summary>
            /// Equals 0x01 | 0x04 | 0x10 | 0x40 = 0x55: every allow bit set and no deny bit.
            /// </summary>
            public const int DefaultOperationValue = AllowRead | AllowWrite | AllowBrowse | AllowConnect;
            public const int AllowRead = 0x00000001;
            public const int DenyRead = 0x00000002;
            public const int ReadOperationBits = 0x00000003;
            public const int AllowWrite = 0x00000004;
            public const int DenyWrite = 0x00000008;
            public const int WriteOperationBits = 0x0000000C;
            public const int AllowBrowse = 0x00000010;
            public const int DenyBrowse = 0x00000020;
            public const int BrowseOperationBits = 0x00000030;
            public const int AllowConnect = 0x00000040;
            public const int DenyConnect = 0x00000080;
            public const int ConnectOperationBits = 0x000000C0;

            /// <summary>
            /// Sets only the allow bits for read, write and browse; the connect pair and all deny
            /// bits stay clear, so (true, false, true) gives 0x01 | 0x10 = 0x11.
            /// </summary>
            public static int GetOperationValue(bool allow_read, bool allow_write, bool allow_browse)
            {
                int operation = 0;

                if (allow_read)
                {
                    operation |= AllowRead;
                }

                if (allow_write)
                {
                    operation |= AllowWrite;
                }

                if (allow_browse)
                {
                    operation |= AllowBrowse;
                }

                return operation;
            }

            /// <summary>
            /// True only when every bit of value is present in operation; with the single-bit
            /// arguments used here it is a plain bit test, and allow and deny are tested
            /// independently, so both report true for 0x03.
            /// </summary>
            private static bool IsOperation(int operation, int value)
            {
                return (operation & value) == value;
            }

            /// <summary>
            /// Keeps only the read pair: 0x07 &amp; 0x03 = 0x03, meaning both allow and deny read
            /// are set.
            /// </summary>
            public static int GetReadOperation(int operation)
            {
                return operation & ReadOperationBits;
            }

            public static bool AllowedReading(int operation)
            {
                return IsOperation(operation, AllowRead);
            }

            public static bool DeniedReading(int operation)
            {
                return IsOperation(operation, DenyRead);
            }


            /// <summary>
            /// Same masking for the write pair; the result is 0, 0x04, 0x08 or 0x0C.
            /// </summary>
            public static int WriteOperation(int operation)
            {
                return operation & WriteOperationBits;
            }

            public static bool AllowedWriting(int operation)
            {
                return IsOperation(operation, AllowWrite);
            }

            public static bool DeniedWriting(int operation)
            {
                return IsOperation(operation, DenyWrite);
            }


            public static int BrowseOperation(int operation)
            {
                return operation & BrowseOperationBits;
            }

            public static bool AllowedBrowsing(int operation)
            {
                return IsOperation(operation, AllowBrowse);
            }

            public static bool DeniedBrowsing(int operation)
            {
                return IsOperation(operation, DenyBrowse);
            }


            public static int ConnectOperation(int operation)
            {
                return operation & ConnectOperationBits;
            }

            public static bool AllowedConnecting(int operation)
            {
                return IsOperation(operation, AllowConnect);
            }

            public static bool DeniedConnecting(int operation)
            {
                return IsOperation(operation, DenyConnect);
            }
        }

        /// <summary>
        /// The first four members equal the two-bit masks and are the only ones GetOperation
        /// handles; the rest equal single allow or deny bits and share their numbers with the
        /// AccessTypeValues constants.
        /// </summary>
        public enum AccessType
        {
            Read = AccessTypeValues.ReadOperationBits,
            Write = AccessTypeValues.WriteOperationBits,
            Browse = AccessTypeValues.BrowseOperationBits,
            Connect = AccessTypeValues.ConnectOperationBits,
            ReadAllowed = AccessTypeValues.AllowRead,
            ReadDenied = AccessTypeValues.DenyRead,
            WriteAllowed = AccessTypeValues.AllowWrite,
            WriteDenied = AccessTypeValues.DenyWrite,
            BrowseAllowed = AccessTypeValues.AllowBrowse,
            BrowseDenied = AccessTypeValues.DenyBrowse,
            ConnectAllowed = AccessTypeValues.AllowConnect,
            ConnectDenied = AccessTypeValues.DenyConnect,
        }

        public enum AccessDeniedResult
        {
            None = 0,                       // No information available
            Certificate = 1,                // Specific Certificate.SerialNumber
            WindowsUserAccount = 2,         // Specific Windows.Security.Principal.WindowsIdentity.User.Value AKA Security ID (SID)
            OPCUserAccount = 3,             // Specific OPC.Ua.X509IdentityToken.DisplayName
            CertificateWindowsUserAccount = 4,      // Combination of specific Windows.Security.Principal.WindowsIdentity.User.Value AKA Security ID (SID) and Reject.Certificate.SerialNumber
            CertificateOPCExpertUserAccount = 5,    // Combination of specific OPC.Ua.X509IdentityToken.DisplayName and Reject.Certificate.SerialNumber
            WindowsUserAccountOPCExpertUserAccount = 6, // Combination of specific Windows.Security.Principal.WindowsIdentity.User.Value AKA Security ID (SID) and OPC.Ua.X509IdentityToken.DisplayName
            All = 999,
        }

        /// <summary>
        /// Kind of identity an AccessControlEntry names; GetUserFriendlyName switches on it to
        /// choose the text shown beside the entry's SID.
        /// </summary>
        public enum SecurityType
        {
            Certificate = 0,
            WindowsUserAccount = 1,
            OPCUserAccount = 2,
            Combination = 3,
        }

        /// <summary>
        /// The numbers differ from AccessDeniedResult for the same pairings, e.g.
        /// CertificateWindowsUserAccount is 1 here and 4 there, so the two enums cannot be cast
        /// into each other.
        /// </summary>
        public enum CombinationType
        {
            Invalid = 0,
            CertificateWindowsUserAccount = 1,
            CertificateOPCExpertUserAccount = 2,
            WindowsUserAccountOPCExpertUserAccount = 3,
            All = 4
        }


        public const string ACLFileLocation = "ACLFileLocation";

        /// <summary>
        /// Watches only the single cache file named by ServerCachePath; created by
        /// InitializeFileWatcher.
        /// </summary>
        private System.IO.FileSystemWatcher CacheFileWatcher { get; set; }

        /// <summary>
        /// Replaced wholesale by ReadCacheFile, so code holding an earlier reference keeps the old
        /// model.
        /// </summary>
        public UserAccessControl UserAccessControl { get; set; } = null;
        public Dictionary<string, string> UsernamePasswords { get; set; } = new Dictionary<string, string>();
        public string ServerCachePath { get; private set; }
        public FilterChoices Logging { get; set; } = FilterChoices.Off;
        public string WorkingDirectory { get; set; }
        /// <summary>
        /// Static, so changing it affects every instance's later GetServerCachePath result.
        /// </summary>
        public static string ServerCacheFileName { get; set; } = "AccessControl.xml";
        public string DeviceWrapperName { get; set; } = null;


        /// <summary>
        /// False when no model has been loaded; CheckPermission then allows every non-null request.
        /// </summary>
        public bool Enabled { get { return UserAccessControl != null && UserAccessControl.Options.Enabled; } }

        public UserAccessControlManager()
        {
        }

        /// <summary>
        /// Order matters: ServerCachePath must be set before ReadCacheFile and
        /// InitializeFileWatcher, which both read it. DeviceWrapperName is set last because it is
        /// only used when the CSV log is created on a later check.
        /// </summary>
        public UserAccessControlManager(string path, string device_name=null, LogTracker logger = null)
        {
            this.device_logger = logger;
            WorkingDirectory = Path.GetDirectoryName(path);
            ServerCachePath = path;
            ReadCacheFile();
            InitializeFileWatcher();
            DeviceWrapperName = GetProperDeviceName(device_name);
        }

        /// <summary>
        /// Maps a few input names to fixed display names; any other value, including null, passes
        /// through unchanged and then names the log folder and file.
        /// </summary>
        private static string GetProperDeviceName(string name)
        {
            switch (name)
            {
                case "Datapool": return "OPC Expert UA Server";
                case "FlexII":
                case "FlexII Bridge": return "SelvaRo OPC UA Server";
            }

            return name;
        }


        /// <summary>
        /// Masks the entry's Operation to the pair for one operation, e.g. Operation 0x55 with
        /// Write gives 0x04; the single-bit AccessType members fall through to 0.
        /// </summary>
        public static int GetOperation(AccessControlEntry entry, AccessType type)
        {
            switch (type)
            {
                case AccessType.Connect:
                    return entry.Operation & AccessTypeValues.ConnectOperationBits;

                case AccessType.Browse:
                    return entry.Operation & AccessTypeValues.BrowseOperationBits;

                case AccessType.Read:
                    return entry.Operation & AccessTypeValues.ReadOperationBits;

                case AccessType.Write:
                    return entry.Operation & AccessTypeValues.WriteOperationBits;
            }

            return 0;
        }

        /// <summary>
        /// Scans files whose names contain .cer or .der (so .cert also matches) and returns the
        /// display text of the first whose serial number equals serial_number exactly, case
        /// included. A missing folder or no match gives an empty string, and a matching file that
        /// cannot be loaded lets the constructor's exception reach the caller.
        /// </summary>
        public static string ConvertCertificateSerialNumberToDisplayName(string path, string serial_number)
        {
            if (Directory.Exists(path))
            {
                foreach (var fi in new DirectoryInfo(path).GetFiles())
                {
                    if ((fi.Name.Contains(".cert") || fi.Name.Contains(".cer")) || fi.Name.Contains(".der"))
                    {
                        X509Certificate2 cert = new X509Certificate2(fi.FullName);
                        if (cert.SerialNumber.Equals(serial_number))
                        {
                            return ConvertCertificateSerialNumberToDisplayName(cert);
                        }
                    }
                }
            }

            return string.Empty;
        }

        public static string ConvertCertificateSerialNumberToDisplayName(X509Certificate2 certificate)
        {
            // Produces "SimpleName, [SerialNumber]", the same shape GetUserFriendlyName uses for
            // certificate entries.
            return string.Format("{0}, [{1}]", certificate?.GetNameInfo(X509NameType.SimpleName, false), certificate.SerialNumber);
        }

        public static string ConvertSIDToUsername(string SID)
        {
            return new SecurityIdentifier(SID).Translate(typeof(NTAccount)).Value;
        }

        /// <summary>
        /// For certificates the serial number string serves as the SID value.
        /// </summary>
        public static string GetSID(X509Certificate certificate)
        {
            return certificate.GetSerialNumberString();
        }

        /// <summary>
        /// Inverse of ConvertSIDToUsername: Windows resolves the account name to its SID string,
        /// throwing when the name is unknown.
        /// </summary>
        public static string GetSID(string windows_username)
        {
            return (new NTAccount((windows_username)).Translate(typeof(SecurityIdentifier))).ToString();
        }

        /// <summary>
        /// Builds a bracketed key from the hex-encoded combination name and the two identities the
        /// type combines, or all three for All; e.g. name "AB" with certificate "C" and Windows
        /// user "U" gives [41-42][C][U] under an ASCII-compatible default encoding. Invalid or
        /// unlisted types return null.
        /// </summary>
        public static string GetSIDOLD(CombinationType type, string name, string certficate = null, string windows_username = null, string expert_user = null)
        {
            name = CombinationNameToHex(name);

            switch (type)
            {
                case CombinationType.CertificateWindowsUserAccount:
                    return string.Format("[{0}][{1}][{2}]", name, certficate, windows_username);

                case CombinationType.CertificateOPCExpertUserAccount:
                    return string.Format("[{0}][{1}][{2}]", name, certficate, expert_user);

                case CombinationType.WindowsUserAccountOPCExpertUserAccount:
                    return string.Format("[{0}][{1}][{2}]", name, windows_username, expert_user);

                case CombinationType.All:
                    return string.Format("[{0}][{1}][{2}][{3}]", name, certficate, windows_username, expert_user);
            }

            return null;
        }

        /// <summary>
        /// Bytes are joined as two-digit hex with dashes; Encoding.Default depends on the runtime
        /// and machine settings, so the same name can encode differently on different machines.
        /// </summary>
        public static string CombinationNameToHex(string name)
        {
            return BitConverter.ToString(Encoding.Default.GetBytes(name));
        }

        /// <summary>
        /// Builds a manager without a file watcher or device name. A missing file yields an empty
        /// model; an existing file that fails to parse leaves the model null and the method returns
        /// false. An empty account file path is filled from path: D\Svc\AccessControl.xml gives
        /// D\Settings\UserAccounts.xml, a different folder from the Expert Resources one
        /// GetUserAccountFilePath picks.
        /// </summary>
        public static bool Parse(string path, out UserAccessControlManager manager)
        {
            manager = new UserAccessControlManager()
            {
                WorkingDirectory = Path.GetDirectoryName(path),
                ServerCachePath = path
            };

            if (File.Exists(manager.ServerCachePath))
            {
                manager.ReadCacheFile();
            }
            else
            {
                manager.UserAccessControl = new UserAccessControl();
            }

            if (manager.UserAccessControl != null && string.IsNullOrEmpty(manager.UserAccessControl.UserAccountFilePath))
            {
                var acl_path = Path.GetDirectoryName(path);
                acl_path = Path.GetDirectoryName(acl_path);
                acl_path = Path.Combine(acl_path, "Settings");

                manager.UserAccessControl.UserAccountFilePath = Path.Combine(acl_path, "UserAccounts.xml");
                manager.UserAccessControl.UserAccountManager = UserAccountManager.Parse(manager.UserAccessControl.UserAccountFilePath);
            }

            return manager.UserAccessControl != null;
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing, unreadable, not a
        /// UserAccessControl document, or fails to deserialize; errors after loading are written to
        /// the console.
        /// </summary>
        public static UserAccessControl ParseUserAccessControl(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // A null XmlResolver stops the loader from fetching external entities or DTDs
                    // referenced by the file.
                    var document = new XmlDocument() { XmlResolver = null };
                    try
                    {
                        document.Load(path);
                    }
                    catch(Exception)
                    {
                        try
                        {
                            using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using(StreamReader sr = new StreamReader(fs))
                                {
                                    document.Load(sr);
                                }
                            }
                        }
                        catch(Exception)
                        {
                            return null;
                        }
                        
                    }

                    var serializer = new XmlSerializer(typeof(UserAccessControl));
                    // The loaded document is turned back into text and read again so the
                    // serializer sees exactly the content the XmlDocument accepted.
                    using (var texreader = new StringReader(document.OuterXml))
                    {
                        using (var xmlreader = new XmlTextReader(texreader))
                        {
                            xmlreader.XmlResolver = null;
                            // CanDeserialize checks that the root element matches
                            // UserAccessControl; any other root falls through to the final null.
                            if (serializer.CanDeserialize(xmlreader))
                            {
                                var uac = serializer.Deserialize(xmlreader) as UserAccessControl;
                                if (uac != null)
                                {
                                    // SetResourceParents runs before the model is returned, and
                                    // Options.Initialize fills the XmlIgnore certificate stores
                                    // and may start the service directory watcher.
                                    uac.SetResourceParents();
                                    uac.Options.Initialize();
                                }

                                return uac;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return null;
        }

        /// <summary>
        /// Windows entries resolve their SID to an account name, which throws if the SID no longer
        /// maps; other types show a stored name followed by the SID in brackets, certificates
        /// preferring the subject over the simple name. An unlisted type gives an empty string.
        /// </summary>
        public static string GetUserFriendlyName(AccessControlEntry entry)
        {
            switch (entry.SecurityType)
            {
                case SecurityType.WindowsUserAccount:
                    return ConvertSIDToUsername(entry.SID);

                case SecurityType.Certificate:
                    if (string.IsNullOrEmpty(entry.X509Subject))
                    {
                        return string.Format("{0}, [{1}]", entry.X509SimpleName, entry.SID);
                    }
                    else
                    {
                        return string.Format("{0}, [{1}]", entry.X509Subject, entry.SID);
                    }

                case SecurityType.OPCUserAccount:
                    return string.Format("{0}, [{1}]", entry.Username, entry.SID);

                case SecurityType.Combination:
                    return string.Format("{0}, [{1}]", entry.CombinationName, entry.SID);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns keys of branch resources that carry entries, sorted descending with the default
        /// string comparer, so "A/B" comes before "A". An empty hierarchy is filled by Initialize
        /// first; a missing model or hierarchy gives an empty sequence.
        /// </summary>
        public IEnumerable<string> GetHeirarchyList()
        {
            if (UserAccessControl == null || UserAccessControl.Heirarchy == null)
            {
                return Enumerable.Empty<string>();
            }

            if (UserAccessControl.Heirarchy.Count == 0)
            {
                UserAccessControl.Initialize();
            }

            var items = UserAccessControl.Heirarchy
                        .Where(i => i.Value.ResourceType == SecurityResourceType.Branch && i.Value.HasAccessControlEntries())
                        .Select(i => i.Key);

            return items.OrderByDescending(i => i);
        }

        /// <summary>
        /// Attaches information as a child of an already known parent, then registers that child
        /// under its own ID in the flat hierarchy map so later lookups by ID find it. An unknown
        /// parent changes nothing, an existing ID is not overwritten, and any exception, including
        /// one from a null model, is swallowed.
        /// </summary>
        public void UpdateHeirarchyItemsCache(string parent, SecurityResourceInformation information)
        {
            try
            {
                if (UserAccessControl.Heirarchy.TryGetValue(parent, out SecurityResource res))
                {
                    if (!res.ContainsChild(information.ID))
                    {
                        res.UpdateChild(information);
                    }

                    if (!UserAccessControl.Heirarchy.ContainsKey(information.ID))
                    {
                        SecurityResource child = res.GetChild(information.ID);
                        if (child != null)
                        {
                            UserAccessControl.Heirarchy[information.ID] = child;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null requests are denied and logged, and a disabled or unloaded model allows everything.
        /// Otherwise the account file path is filled if empty, the decision is computed and
        /// optionally written as one CSV row, and pending changes are saved on a background task
        /// that the return does not wait for.
        /// </summary>
        public bool CheckPermission(SecurityObject security)
        {
            if (security == null)
            {
                LogTrace.WriteError(GetType().Name + "; Received a NULL instance of type " + typeof(SecurityObject).Name);
                return false;
            }
            else if (!Enabled)
            {
                return true;
            }
            if (string.IsNullOrEmpty(UserAccessControl.UserAccountFilePath))
            {
                UserAccessControl.UserAccountFilePath = GetUserAccountFilePath(ServerCachePath);
            }

            bool allowed = CheckPermissionInternal(security);

            // Decisions are written to the CSV log only above Error.
            if (Logging > FilterChoices.Error)
            {
                // The node column falls back to the first NodePath element when no identifier is
                // set.
                string node = security.NodeIndentifier;
                if (string.IsNullOrEmpty(security.NodeIndentifier) && security.NodePath != null)
                {
                    node = security.NodePath.FirstOrDefault();
                }

                if (m_logger == null)
                {
                    InitializeLogTracker();
                }

                // Argument order must match the header written in InitializeLogTracker, one value
                // per column.
                m_logger?.WriteCSV(
                        DateTime.Now.ToString(m_dateformat),
                        security.GetHostName(),
                        security.GetClientName(),
                        security.SessionClientApplicationName,
                        security.SessionID,
                        security.AccessType,
                        security.SID,
                        security.Endpoint?.URL,
                        node,
                        allowed ? "Allowed" : "Denied",
                        security.GetResultDescription());
            }

            // SaveXml rewrites the cache file, so when this manager has a file watcher it then
            // rereads the file and replaces UserAccessControl with a freshly parsed model.
            if (UserAccessControl.PendingChanges)
            {
                Task.Run(() => { SaveXml(); });
            }

            return allowed;
        }


        /// <summary>
        /// An empty path means the device root: the model is initialized if the root is missing,
        /// and the result can still be null. Unlike GetRootAccessControlList, no ToList copy is
        /// made here.
        /// </summary>
        public List<AccessControlEntry> GetUserAccessControlList(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                if (UserAccessControl.DeviceResource == null)
                {
                    UserAccessControl.Initialize();
                }

                return UserAccessControl.DeviceResource?.AccessControlList;
            }

            return UserAccessControl.GetAccessControlList(path);
        }

        /// <summary>
        /// Returns a copy of the root entries, or an empty list when no root exists even after
        /// initialization; adding or removing items leaves the model's list unchanged, though the
        /// entries themselves are shared.
        /// </summary>
        public List<AccessControlEntry> GetRootAccessControlList()
        {
            if (UserAccessControl.DeviceResource == null)
            {
                UserAccessControl.Initialize();
            }

            if (UserAccessControl.DeviceResource != null)
            {
                return UserAccessControl.DeviceResource.AccessControlList.ToList();
            }

            return new List<AccessControlEntry>();
        }

        /// <summary>
        /// Replaces the entries at the resource named by stack with the dictionary's values, keys
        /// ignored, then rebuilds the model and recomputes PreBrowseNodes. A null or empty stack
        /// routes to the root instead.
        /// </summary>
        public void WriteUserAccessControl(SecurityResourceInformationCollection stack, Dictionary<string, AccessControlEntry> entries)
        {
            if (stack == null || stack.Count == 0)
            {
                WriteRootAccessControlList(entries);
            }
            else
            {
                UserAccessControl.ClearPermissions(stack);

                foreach (var ace in entries)
                {
                    UserAccessControl.AddPermission(stack, ace.Value);
                }
            }

            // The forced Initialize rebuilds hierarchy state after the edit; PreBrowseNodes is
            // then reset so CheckPreBrowse alone decides it from the new tree.
            UserAccessControl.Initialize(true);

            UserAccessControl.Options.PreBrowseNodes = false;

            CheckPreBrowse(UserAccessControl.DeviceResource);
        }

        /// <summary>
        /// Initializes before reading DeviceResource so the root exists to be cleared and refilled;
        /// each root entry's Operation is then copied to the model's connect permission for that
        /// SID.
        /// </summary>
        public void WriteRootAccessControlList(Dictionary<string, AccessControlEntry> entries)
        {
            UserAccessControl.Initialize(true);

            var res = UserAccessControl.DeviceResource;

            res.AccessControlList.Clear();

            foreach (var ace in entries)
            {
                res.AccessControlList.Add(ace.Value);
            }

            // Iterates a copy from GetRootAccessControlList, which holds the entries just added.
            foreach (AccessControlEntry entry in GetRootAccessControlList())
            {
                UserAccessControl.SetConnectPermission(entry.SID, entry.Operation);
            }

            UserAccessControl.Options.PreBrowseNodes = false;

            CheckPreBrowse(UserAccessControl.DeviceResource);
        }

        /// <summary>
        /// Round-trips the serialized text through XmlDocument before saving to ServerCachePath; a
        /// malformed serialization or IO error is written to the console instead of being thrown.
        /// </summary>
        public void SaveXml()
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(UserAccessControl.SerializeToXml());
                doc.Save(ServerCachePath);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Depth-first walk that sets PreBrowseNodes when a child with entries has both a parent
        /// and a grandparent. The flag is only ever set here, never cleared, so callers reset it to
        /// false first.
        /// </summary>
        private void CheckPreBrowse(SecurityResource resource)
        {
            foreach (SecurityResource child in resource.Children)
            {
                if (child.HasAccessControlEntries())
                {
                    if (child.Parent != null)
                    {
                        if (child.Parent.Parent != null)
                        {
                            UserAccessControl.Options.PreBrowseNodes = true;
                            break;
                        }
                    }
                }

                CheckPreBrowse(child);
            }
        }

        /// <summary>
        /// Starts from a denial and returns early on a rejected session certificate or a failed
        /// first check. A session with no certificate verdict gets a second check with its identity
        /// certificate, if it has one, and that result decides; a trusted session certificate skips
        /// that step.
        /// </summary>
        private bool CheckPermissionInternal(SecurityObject security)
        {
            if (security == null)
            {
                throw new NullReferenceException(typeof(SecurityObject).Name + " instance cannot be NULL");
            }

            // Allowed starts false so each early return below reports a denial unless
            // GetPermission changed it.
            security.Allowed = false;

            if (UserAccessControl == null) return security.Allowed;

            bool processed = false;

            // SessionCertificateLookUp holds a trust verdict per SessionID; no entry means no
            // verdict, which is what later enables the identity certificate pass.
            if (UserAccessControl.SessionCertificateLookUp.TryGetValue(security.SessionID, out bool trusted))
            {
                if (trusted)
                {
                    security.Trust(SecurityObject.TrustType.CertificateTrusted);
                }
                else
                {
                    return security.Reject(SecurityObject.RejectionType.CertificateRejected);
                }

                processed = true;
            }

            if (!UserAccessControl.GetPermission(security))
            {
                return security.Allowed;
            }

            if (!processed)
            {
                if (security.HasIdentityCertificate())
                {
                    security.UseIdentityCertificate = true;
                    return UserAccessControl.GetPermission(security);
                }
            }

            return security.Allowed;
        }

        /// <summary>
        /// Creates the CSV log under the cache folder's parent, e.g. A\Expert
        /// Resources\AccessControl.xml gives A\Log Files\&lt;DeviceWrapperName&gt;\User Access
        /// Control, with an empty name segment when there is no device name. The file is named
        /// after the device plus a timestamp, or after this class plus the first eight characters
        /// of a new GUID.
        /// </summary>
        private void InitializeLogTracker()
        {
            m_logger = m_logger ?? new LogTester();

            if (!m_logger.Initialized)
            {
                var directory = Path.GetDirectoryName(ServerCachePath);
                // The cache folder is dropped from the path when it is named Expert Resources or
                // after the device, so the log tree sits beside it rather than inside it.
                if (directory.EndsWith("Expert Resources"))
                {
                    directory = Path.GetDirectoryName(directory);
                }
                else if (!string.IsNullOrEmpty(DeviceWrapperName) && directory.EndsWith(DeviceWrapperName))
                {
                    directory = Path.GetDirectoryName(directory);
                }

                directory = Path.Combine(directory, "Log Files", DeviceWrapperName ?? string.Empty);
                directory = Path.Combine(directory, "User Access Control");
                Directory.CreateDirectory(directory);

                if (!string.IsNullOrEmpty(DeviceWrapperName))
                {
                    m_logger.InitializeCSV(directory, string.Format("{0}.{1:yyyy-MM-dd-HH-mm-ss}", DeviceWrapperName, DateTime.Now));
                }
                else
                {
                    m_logger.InitializeCSV(directory, string.Format("{0}.{1}", typeof(UserAccessControlManager).Name, Guid.NewGuid().ToString().Substring(0, 8)));
                }

                // Column order here must match the WriteCSV arguments in CheckPermission.
                m_logger.SetHeaderCSV("Timestamp", "HostName", "ClientName", "ApplicationName", "SessionID", "AccessType", "SecurityID", "Endpoint", "Node", "Result", "ResultDescription");
            }
        }

        /// <summary>
        /// Determine the User Account file path by going two directories up from
        /// the User Access Control file and into the "Expert Resources" directory.
        /// </summary>
        /// <param name="path">The User Access Control File path</param>
        /// <returns>The User Account File path</returns>
        private string GetUserAccountFilePath(string path)
        {
            // Example: D\Svc\AccessControl.xml gives D\Expert Resources\UserAccounts.xml; a null
            // or empty path is returned as it came.
            if (!string.IsNullOrEmpty(path))
            {
                var directory = Path.GetDirectoryName(path);
                directory = Path.GetDirectoryName(directory);
                directory = Path.Combine(directory, "Expert Resources");

                return Path.Combine(directory, "UserAccounts.xml");
            }

            return path;
        }

        /// <summary>
        /// Unlike the parameterless overload, this one overwrites ServerCachePath unconditionally.
        /// </summary>
        private void InitializeServerCachePath(string directory)
        {
            ServerCachePath = GetServerCachePath(directory);
        }

        /// <summary>
        /// Replaces UserAccessControl wholesale; a failed parse keeps the previous value, which is
        /// null, reported by Enabled as disabled, when nothing was read before.
        /// </summary>
        private void ReadCacheFile()
        {
            try
            {
                // Runs both at construction and on the watcher's thread; a missing path is derived
                // from this assembly's location before parsing.
                if (string.IsNullOrEmpty(ServerCachePath))
                {
                    InitializeServerCachePath();
                }

                UserAccessControl = ParseUserAccessControl(ServerCachePath) ?? UserAccessControl;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Only fills an empty path; the assembly location is a file path, so GetServerCachePath's
        /// two GetDirectoryName calls land one folder above the assembly's folder.
        /// </summary>
        private void InitializeServerCachePath()
        {
            if (string.IsNullOrEmpty(ServerCachePath))
            {
                ServerCachePath = GetServerCachePath(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Resolves relative input against the folder of this assembly's CodeBase, climbs two
        /// levels and appends ServerCacheFileName: D\bin\lib.dll gives D\AccessControl.xml with the
        /// default name. Failures are logged to the console and return null.
        /// </summary>
        private string GetServerCachePath(string directory)
        {
            try
            {
                string root = directory;
                if (!Path.IsPathRooted(root))
                {
                    // CodeBase is a file URI; UriBuilder.Path plus unescaping turns it into a
                    // local path, e.g. %20 back into a space.
                    string dll_path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                    root = Path.Combine(dll_path, root);
                }

                root = Path.GetDirectoryName(Path.GetDirectoryName(root));

                return Path.Combine(root, UserAccessControlManager.ServerCacheFileName);
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }

            return null;
        }

        /// <summary>
        /// Watches the cache file's folder filtered to its exact file name, so only changes to that
        /// file reach CacheFileWatcher_Changed; an empty path means no watcher is created.
        /// </summary>
        private void InitializeFileWatcher()
        {
            try
            {
                if (!string.IsNullOrEmpty(ServerCachePath))
                {
                    CacheFileWatcher = new System.IO.FileSystemWatcher(Path.GetDirectoryName(ServerCachePath));

                    //Watch for changes in LastAccess and LastWrite times, and
                    //the renaming of files or directories.
                    CacheFileWatcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                        | NotifyFilters.FileName | NotifyFilters.DirectoryName |
                        NotifyFilters.Attributes | NotifyFilters.Size |
                        NotifyFilters.LastWrite | NotifyFilters.LastAccess |
                        NotifyFilters.CreationTime | NotifyFilters.Security;

                    CacheFileWatcher.Changed += new FileSystemEventHandler(CacheFileWatcher_Changed);

                    CacheFileWatcher.Filter = Path.GetFileName(ServerCachePath);
                    // Events arrive on thread-pool threads, and one save commonly raises several
                    // Changed events, each causing a full reread.
                    CacheFileWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Any change reloads the whole model; a reread that fails to parse keeps the current model
        /// because ReadCacheFile falls back to it.
        /// </summary>
        private void CacheFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                ReadCacheFile();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }

        /// <summary>
        /// Parses a fragment and returns its root element; malformed text throws XmlException.
        /// </summary>
        private XmlElement GetElement(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        /// <summary>
        /// Errors go to the console only, prefixed with the UserAccessControl type name.
        /// </summary>
        private static void WriteLog(Exception error)
        {
            Console.WriteLine("{0}:{1}", typeof(UserAccessControl).FullName, error.Message);
        }

    }

    /// <summary>
    /// Persisted as the Options element: XmlAttribute properties live in the cache file, while the
    /// certificate dictionaries and watcher are rebuilt by Initialize after each load.
    /// </summary>
    [XmlRoot(ElementName = "Options")]
    public class UserAccessControlOptions
    {
        [XmlIgnore]
        private FileSystemWatcher ServiceDirectoryWatcher { get; set; } = new FileSystemWatcher();

        [XmlAttribute]
        public bool Enabled { get; set; } = false;
        [XmlAttribute]
        public bool AllowAll { get; set; } = true;
        [XmlAttribute]
        public bool DynamicResource { get; set; } = false;
        [XmlAttribute]
        public string ServiceDirectory { get; set; } = null;
        /// <summary>
        /// Recomputed by the manager's write methods from how deep entries sit in the resource
        /// tree.
        /// </summary>
        [XmlAttribute]
        public bool PreBrowseNodes { get; set; } = true;
        /// <summary>
        /// Keyed by certificate SerialNumber and filled from TrustedCertificateStorePath by
        /// LoadCertificateStore.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, X509Certificate2> TrustedCertificateStore { get; set; } = new Dictionary<string, X509Certificate2>();
        [XmlIgnore]
        public Dictionary<string, X509Certificate2> RejectedCertificateStore { get; set; } = new Dictionary<string, X509Certificate2>();
        [XmlAttribute]
        public string TrustedCertificateStorePath { get; set; }
        [XmlAttribute]
        public string RejectedCertificateStorePath { get; set; }

        public UserAccessControlOptions()
        {
        }

        /// <summary>
        /// Called after deserialization; the stores load before the watcher starts, so the first
        /// load happens even when no service directory is set.
        /// </summary>
        public void Initialize()
        {
            LoadCertificateStore();
            InitializeServiceDirectoryWatcher();
        }

        /// <summary>
        /// Writes the request's X509 identity certificate into the trusted folder; other token
        /// types return false. The in-memory store picks it up only when LoadCertificateStore runs
        /// again.
        /// </summary>
        public bool TrustCertificate(SecurityObject security, string password = "")
        {
            if (security.SecurityToken is X509IdentityToken certificate)
            {
                return SaveCertificate(TrustedCertificateStorePath, certificate, password);
            }

            return false;
        }
        public bool RejectCertificate(SecurityObject security, string password = "")
        {
            if (security.SecurityToken is X509IdentityToken certificate)
            {
                return SaveCertificate(RejectedCertificateStorePath, certificate, password);
            }

            return false;
        }

        private bool IsCertificate(string name)
        {
            var ext = Path.GetExtension(name);

            switch (ext)
            {
                case ".pem":
                case ".crt":
                case ".der":
                case ".cer":
                case ".key":
                case ".p7b":
                case ".p7c":
                case ".pfx":
                case ".p12": return true;
            }

            return false;
        }

        /// <summary>
        /// Files go into a certs subfolder unless the path already ends with certs. The name is
        /// "SimpleName [Serial]" with .pfx when the certificate has a private key, else .der; an
        /// existing file is never overwritten and returns false, as does any export or write error.
        /// </summary>
        private bool SaveCertificate(string path, X509IdentityToken token, string password)
        {
            if (string.IsNullOrEmpty(path)) return false;

            if (!path.EndsWith("certs"))
            {
                path = Path.Combine(path, "certs");
            }

            try
            {
                string type = token.Certificate.HasPrivateKey ? "pfx" : "der";
                string filename = token.Certificate?.GetNameInfo(X509NameType.SimpleName, false) + " [" + token.Certificate.SerialNumber + "]." + type;
                // GetFileName keeps only the part after the last separator, so a separator inside
                // the simple name drops everything before it, e.g. a/b [01].der becomes b
                // [01].der.
                path = Path.Combine(path, Path.GetFileName(filename));

                if (File.Exists(path))
                {
                    return false;
                }

                // Private-key certificates are exported as PFX protected by password; the rest as
                // DER-encoded certificates.
                var raw = token.Certificate.Export(token.Certificate.HasPrivateKey ? X509ContentType.Pfx : X509ContentType.Cert, password);

                File.WriteAllBytes(path, raw);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the extension is checked first; files the constructor cannot load, such as .key
        /// files or password-protected .pfx files, yield false without an error.
        /// </summary>
        private bool LoadCertificate(string path, out X509Certificate2 certificate)
        {
            certificate = null;

            if (IsCertificate(path))
            {
                try
                {
                    certificate = new X509Certificate2(path);
                }
                catch (Exception)
                {
                }
            }

            return certificate != null;
        }

        /// <summary>
        /// Duplicate serial numbers across files keep whichever file is enumerated last; a missing
        /// folder leaves the store empty.
        /// </summary>
        private void LoadCertificateStore(string path, Dictionary<string, X509Certificate2> store)
        {
            if (string.IsNullOrEmpty(path)) return;

            if (!path.EndsWith("certs"))
            {
                path = Path.Combine(path, "certs");
            }

            if (Directory.Exists(path))
            {
                var directory = new DirectoryInfo(path);
                foreach (var fileinfo in directory.GetFiles())
                {
                    if (LoadCertificate(fileinfo.FullName, out X509Certificate2 cert))
                    {
                        store[cert.SerialNumber] = cert;
                    }
                }
            }
        }

        /// <summary>
        /// New dictionaries replace the old ones before loading, so code holding a previous
        /// dictionary keeps its old contents, and an exception leaves the new ones partly filled.
        /// </summary>
        private void LoadCertificateStore()
        {
            try
            {
                TrustedCertificateStore = new Dictionary<string, X509Certificate2>();
                RejectedCertificateStore = new Dictionary<string, X509Certificate2>();

                LoadCertificateStore(TrustedCertificateStorePath, TrustedCertificateStore);
                LoadCertificateStore(RejectedCertificateStorePath, RejectedCertificateStore);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Watches ServiceDirectory\CertificateStores and its subfolders; any change reloads both
        /// stores from their configured paths, which need not lie under the watched folder. Nothing
        /// is watched when the setting is empty or the folder is missing.
        /// </summary>
        private void InitializeServiceDirectoryWatcher()
        {
            if (string.IsNullOrEmpty(ServiceDirectory)) return;

            var path = Path.Combine(ServiceDirectory, "CertificateStores");
            if (Directory.Exists(path))
            {
                ServiceDirectoryWatcher = new System.IO.FileSystemWatcher(path);

                //Watch for changes in LastAccess and LastWrite times, and
                //the renaming of files or directories.
                ServiceDirectoryWatcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                    | NotifyFilters.FileName | NotifyFilters.DirectoryName |
                    NotifyFilters.Attributes | NotifyFilters.Size |
                    NotifyFilters.LastWrite | NotifyFilters.LastAccess |
                    NotifyFilters.CreationTime | NotifyFilters.Security;

                ServiceDirectoryWatcher.Changed += new FileSystemEventHandler(CertificateFileWatcherChanged);

                ServiceDirectoryWatcher.Filter = "*.*";
                ServiceDirectoryWatcher.EnableRaisingEvents = true;
                ServiceDirectoryWatcher.IncludeSubdirectories = true;
            }
        }

        /// <summary>
        /// Runs on a watcher thread; reload failures are swallowed, leaving whatever
        /// LoadCertificateStore managed to fill.
        /// </summary>
        private void CertificateFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                LoadCertificateStore();
            }
            catch (Exception)
            {
            }
        }
    }
}
