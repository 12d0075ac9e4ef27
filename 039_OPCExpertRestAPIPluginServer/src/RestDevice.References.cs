/*
 * Resolves, creates and caches the OPC item and branch references behind this REST device, manages
 * their subscriptions, and builds certificates and a licensing subtree. Lookups go through
 * ChildrenHierarchy and the per-computer ItemReferenceCollection first, then through
 * ItemLookUpByBrowsePath and the datapool dictionaries, and only then browse or build a new
 * reference through TranslatePathToExpert and UAServerHelper. Items that reach the subscribe step
 * are grouped by their EServer, and a per-item timestamp is kept in EItemSubscriptionTimestamps
 * while subscribed. Writes to the shared item dictionaries are taken under item_collection_lock.
 * Most methods log exceptions through Utilities.WriteLog instead of rethrowing them.
 */
using Opc.Ua.Security.Certificates;
using OPC_Expert_Rest_API_Plugin_Server.Licensing;
using PlugIn;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Web;
using System.Web.Http;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using static CommonInterfaces.Interfaces;
using static OPC_Expert_Rest_API_Plugin_Server.Licensing.LicenseModel;
using static System.Environment;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Builds an RSA certificate signed with a SHA-256 hash and a 2048-bit key, valid from
        /// not_before to not_after. For a non-CA certificate, a subject-alternative-name extension
        /// carries the uri and domains; a CA certificate gets no such extension. An empty domains
        /// list is filled with the local host name in place, so the caller's list is changed.
        /// </summary>
        private static X509Certificate2 CreateCertificate(
            string uri,
            string name,
            string subject,
            List<string> domains,
            DateTime not_before,
            DateTime not_after,
            bool isCA = false)
        {
            // Without this, a non-CA certificate would carry a subject-alternative-name extension
            // that lists no host at all.
            if (domains.Count() == 0)
            {
                domains.Add(Dns.GetHostName());
            }

            ICertificateBuilder serverCertificateBuilder =
                isCA ?
                CertificateBuilder.Create(subject) :
                CertificateBuilder.Create(subject)
                .AddExtension(new X509SubjectAltNameExtension(uri, domains));

            serverCertificateBuilder.SetNotBefore(not_before);
            serverCertificateBuilder.SetNotAfter(not_after);
            serverCertificateBuilder.SetHashAlgorithm(Opc.Ua.X509Utils.GetRSAHashAlgorithmName(256));
            ICertificateBuilderCreateForRSA path = serverCertificateBuilder.SetRSAKeySize((ushort)2048);
            X509Certificate2 data = path.CreateForRSA();
            return data;
        }
        /// <summary>
        /// Reads the version of an executable that sits one directory above the folder holding the
        /// configuration file. It returns a dictionary holding the raw Version and a formatted
        /// string, or string.Empty if the file is missing or any step throws.
        /// </summary>
        private object GetOPCExpertVersion()//version de Expert remplace la version du plugin
        {
            try
            {

                // The configuration file path is looked up by the enum name as a string key, and
                // its folder is taken here; the next line goes up one more level.
                string path = Path.GetDirectoryName(ConfigurationSettings[ConfigurationSetting.ConfigurationFilePath.ToString()]);

                path = Path.Combine(Path.GetDirectoryName(path), "OPC Expert.exe");
                if (File.Exists(path))
                {
                    Version version = AssemblyName.GetAssemblyName(path).Version;

                    // The build number counts days and the revision counts two-second units from
                    // the start of the year 2000. For example, Build 0 and Revision 1800 give 3600
                    // seconds, which is 01:00 on the first day.
                    DateTime date = new DateTime(2000, 1, 1);
                    date = date.AddDays(version.Build);
                    date = date.AddSeconds(version.Revision * 2);

                    // The year has 2000 taken off and is not padded, while the month, day, hour
                    // and minute are padded to two digits. With Major 1, Minor 2 and the example
                    // above, the result is "1.2.001.01.01.00".
                    string expert = string.Format("{0}.{1}.{2}{3:00}.{4:00}.{5:00}.{6:00}",
                        version.Major, version.Minor, date.Year - 2000, date.Month, date.Day, date.Hour, date.Minute);

                    return new Dictionary<string, object>() { { "version", version}, { "expert", expert} };
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the "Licensing" branch under the root, with "Clients" and "Server" sub-branches,
        /// and fills the client list from LicenseModel.Clients. It then registers the children in
        /// the lookup tables with an empty browse path. An exception at any step is logged and
        /// leaves the tree partly built.
        /// </summary>
        private void InitializeLicensingChildren()
        {
            try
            {
                LicensingBranch = new LicenseBranch(this, "Licensing", "Licensing");
                Children[LicensingBranch.ItemID] = LicensingBranch;

                LicensingClientsBranch = new LicenseBranch(this, "Licensing.Clients", "Clients");
                LicensingBranch.Children[LicensingClientsBranch.ItemID] = LicensingClientsBranch;

                LicensingBranch.UpdateClients(LicenseModel.Clients);

                LicensingModelBranch = new LicenseBranch(this, "Licensing.Server", "Server");
                LicensingBranch.Children[LicensingModelBranch.ItemID] = LicensingModelBranch;

                InitializeLicensingModelItems(LicensingModelBranch);

                // Two calls are needed because the lookup registration covers only the list it is
                // given, one level deep: first the Clients and Server branches, then the items
                // under Server.
                AddAllChildrenToLookUp(LicensingBranch.Children.Values.ToList(), new List<IDeviceChild>());
                AddAllChildrenToLookUp(LicensingModelBranch.Children.Values.ToList(), new List<IDeviceChild>());

            }
            catch (Exception ex)
            {

                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Adds six named LicenseItems under the given branch, with IDs of the form "&lt;branch
        /// ItemID&gt;.&lt;name&gt;", and stores each one in its own field. Four get a starting
        /// value from the cache path, model path, license directory and update rate. ClientCount
        /// and LastUpdateTime start without a value.
        /// </summary>
        private void InitializeLicensingModelItems(LicenseBranch branch)
        {
            LicensingCacheFilePathItem = new LicenseItem(string.Format("{0}.CacheFilePath", branch.ItemID), name: "CacheFilePath");
            LicensingCacheFilePathItem.SetValue(CacheFilePath);
            branch.Children[LicensingCacheFilePathItem.ItemID] = LicensingCacheFilePathItem;

            LicensingModelFilePathItem = new LicenseItem(string.Format("{0}.ModelFilePath", branch.ItemID), name: "ModelFilePath");
            LicensingModelFilePathItem.SetValue(ModelFilePath);
            branch.Children[LicensingModelFilePathItem.ItemID] = LicensingModelFilePathItem;

            LicensingDirectoryItem = new LicenseItem(string.Format("{0}.Directory", branch.ItemID), name: "Directory");
            LicensingDirectoryItem.SetValue(LicenseModel.Directory);
            branch.Children[LicensingDirectoryItem.ItemID] = LicensingDirectoryItem;

            LicensingUpdateRateItem = new LicenseItem(string.Format("{0}.UpdateRate", branch.ItemID), name: "UpdateRate");
            LicensingUpdateRateItem.SetValue(LicenseModel.UpdateRate);
            branch.Children[LicensingUpdateRateItem.ItemID] = LicensingUpdateRateItem;

            LicensingClientCountItem = new LicenseItem(string.Format("{0}.ClientCount", branch.ItemID), name: "ClientCount");
            branch.Children[LicensingClientCountItem.ItemID] = LicensingClientCountItem;

            LicensingLastUpdateTimeItem = new LicenseItem(string.Format("{0}.LastUpdateTime", branch.ItemID), name: "LastUpdateTime");
            branch.Children[LicensingLastUpdateTimeItem.ItemID] = LicensingLastUpdateTimeItem;
        }
        /// <summary>
        /// Registers each child by ItemID in ChildrenHierarchy and ItemPathLookUp. An existing
        /// entry is kept, so the first registration of an ID wins. Each child gets its own copy of
        /// browselist, so later changes to the caller's list do not reach the stored paths.
        /// </summary>
        public void AddAllChildrenToLookUp(List<IDeviceChild> children, List<IDeviceChild> browselist)
        {
            try
            {
                foreach (IDeviceChild child in children)
                {
                    if (!ChildrenHierarchy.ContainsKey(child.ItemID)) { ChildrenHierarchy.Add(child.ItemID, child); }
                    if (!ItemPathLookUp.ContainsKey(child.ItemID)) { ItemPathLookUp.Add(child.ItemID, new List<IDeviceChild>(browselist)); }
                }

            }
            catch (Exception ex)
            {

                Utilities.WriteLog(ex);
            }
        }
        /// <summary>
        /// Adds a top-level resource under the root Children, keyed by its browse path. A branch is
        /// walked recursively through the two-argument overload, first its sub-branches and then
        /// its items. An existing key is left untouched, but it is still entered in
        /// ChildrenHierarchy if that entry is missing.
        /// </summary>
        public void AddToChildrenHierarychy(Resource resource)
        {
            string key = resource.BrowsePath;
            // Replace removes every "_System->" in the key, not only the leading one, so a key
            // such as "_System->Diag" becomes "Diag".
            if (key.StartsWith("_System->")) { key = key.Replace("_System->", string.Empty); }

            if (!Children.ContainsKey(key))
            {
                if (resource is EBranch branch)
                {
                    // A root branch gets its friendly name as FullPath, and the overload below
                    // extends this value for each level beneath it.
                    Children[key] = new RestBranch(this, branch, key, branch.UserFriendlyName)
                    {
                        FullPath = branch.UserFriendlyName,
                    };
                    Utilities.WriteLog("Appended child \"{0}\" to root", branch.BrowsePath);

                    foreach (var child in branch.Branches) { AddToChildrenHierarychy(Children[key], child.Value); }
                    foreach (var child in branch.Items) { AddToChildrenHierarychy(Children[key], child.Value); }
                }
                else if (resource is EItem item)
                {
                    Children[key] = new RestItem(this, item, key, item.UserFriendlyName);
                    Utilities.WriteLog("Appended child \"{0}\" to root", item.BrowsePath);
                }
            }

            if (Children.TryGetValue(key, out var parent))
            {
                if (!ChildrenHierarchy.ContainsKey(key))
                {
                    ChildrenHierarchy[key] = parent;
                }
            }
        }
        /// <summary>
        /// Adds a resource under parent.Children, keyed by its BrowsePath, and recurses into
        /// branches. The resulting child is registered in ChildrenHierarchy twice: under its browse
        /// path, and under the parent's ItemID joined to the friendly name by "-&gt;". For example,
        /// a parent "Plant" with a child named "Temp" also gets the key "Plant-&gt;Temp".
        /// </summary>
        public void AddToChildrenHierarychy(PlugIn.IDeviceChild parent, Resource resource)
        {
            string key = resource.BrowsePath;
            if (!parent.Children.ContainsKey(key))
            {
                if (resource is EBranch branch)
                {
                    parent.Children[branch.BrowsePath] = new RestBranch(this, branch, key, branch.UserFriendlyName);
                    // Only a RestBranch parent has a FullPath to extend, so a branch under any
                    // other parent keeps the FullPath it was constructed with.
                    if (parent is RestBranch restbranch)
                    {
                        (parent.Children[branch.BrowsePath] as RestBranch).FullPath = restbranch.FullPath + branch.DirectoryPathSeparator + branch.UserFriendlyName;
                    }

                    foreach (var child in branch.Branches) { AddToChildrenHierarychy(parent.Children[branch.BrowsePath], child.Value); }

                    foreach (var child in branch.Items) { AddToChildrenHierarychy(parent.Children[branch.BrowsePath], child.Value); }
                }
                else if (resource is EItem item)
                {
                    // If an item with the same browse path is already known from the datapool
                    // dictionary, that instance is wrapped instead, so both paths share one EItem.
                    if (AllExpertServerItems.TryGetValue(item.BrowsePath, out var datapool_item)) { item = datapool_item; }

                    parent.Children[item.BrowsePath] = new RestItem(this, item, key, item.UserFriendlyName);
                }
            }

            if (parent.Children.TryGetValue(resource.BrowsePath, out var iDeviceChild))
            {
                if (!ChildrenHierarchy.ContainsKey(key)) { ChildrenHierarchy[key] = iDeviceChild; }
                var path = parent.ItemID + "->" + resource.UserFriendlyName;
                if (!ChildrenHierarchy.ContainsKey(path)) { ChildrenHierarchy[path] = iDeviceChild; }
            }
        }
        /// <summary>
        /// Makes sure the computer has an items collection and that LocalComputer exists, creating
        /// it on first use. A remote name gets its own computer object. The item is then built with
        /// no parent, so the overload below may pick a UA server as parent.
        /// </summary>
        private bool CreateReferenceItem(string computer, string server, string item_id, out EItem item)
        {
            ReferenceCheckComputerItemsCollection(computer);
            if (LocalComputer == null) { LocalComputer = ReferenceCheckComputer(LocalMachineName); }
            var parent_computer = LocalComputer;
            if (!IsLocal(computer)){ parent_computer = ReferenceCheckComputer(computer); }

            return CreateReferenceItem(parent_computer, server, item_id, null, out item);
        }
        /// <summary>
        /// Translates the computer, server and item into a datapool path, then tries in order: the
        /// lowercase cache in ItemLookUpByBrowsePath when the ProgID ends with "opcexpert", the
        /// "_expertdiagnostics" branch of a UA server parent, and finally a new reference from
        /// UAServerHelper. It returns true only if an item was found or created.
        /// </summary>
        private bool CreateReferenceItem(EComputer computer, string server, string item_id, Resource parent, out EItem item)
        {
            ReferenceCheckComputerItemsCollection(computer);
            item = null;

            var path = TranslatePathToExpert(computer.BrowsePath, server, item_id, PathSeparator, out var url, out var progid, out var isnode);

            // The lookup key is lowercased because ItemLookUpByBrowsePath is filled with
            // lowercased browse paths by GetEItemByIdentifier.
            if (progid.ToLower().EndsWith("opcexpert")) 
            {
                if (ItemLookUpByBrowsePath.TryGetValue(path.ToLower(), out item)) { return true; }
            }

            if (path == null) { return false; }

            if(parent is null && IsExpertURL(progid)) { parent = ReferenceCheckUAServer(url, progid); }

            if (path.ToLower().Contains("_expertdiagnostics") && parent is UAServer datapool_server) 
            {
                // The diagnostics branch key is the server name followed by "._expertdiagnostics",
                // and items inside it are keyed by the full translated path.
                if(datapool_server.Branches.TryGetValue(server + "._expertdiagnostics", out var branch))
                {
                    if (branch.Items.TryGetValue(path, out item)) { return true; }
                }
            }

            item = UAServerHelper.CreateItemReference(parent, path);

            return item != null;
        }
        /// <summary>
        /// Uses the same computer setup as CreateReferenceItem, resolves or creates the UA server
        /// for the given name, and delegates to the overload below.
        /// </summary>
        private EBranch CreateReferenceBranch(string computer, string server, string branch)
        {
            ReferenceCheckComputerItemsCollection(computer);
            if (LocalComputer == null) { LocalComputer = ReferenceCheckComputer(LocalMachineName); }
            var parent_computer = LocalComputer;
            if (!IsLocal(computer)){ parent_computer = ReferenceCheckComputer(computer); }

            var parent_server = ReferenceCheckUAServer(parent_computer, server);
            return CreateReferenceBranch(parent_computer, parent_server, branch);

        }
        /// <summary>
        /// Returns a UABranch cached in BranchCollection under the translated path, creating it on
        /// first request. The new branch hangs under parent if one is given, and otherwise under
        /// the server. A null translated path returns null before anything is cached.
        /// </summary>
        private EBranch CreateReferenceBranch(EComputer computer, EServer server, string branch_id, Resource parent = null)
        {
            // A server with no ProgID that is not yet connected is connected first, so that
            // TranslatePathToExpert gets its ProgID.
            if (string.IsNullOrEmpty(server.ProgID) && !server.Connected) { server.Connect(); }

            var path = TranslatePathToExpert(computer.BrowsePath, server.ProgID, branch_id, PathSeparator, out var url, out var progid, out var isnode);

            if (!BranchCollection.ContainsKey(path))
            {
                if (path == null) { return null; }

                Opc.Ua.ReferenceDescription reference;
                // When the translated path is not a node identifier, it becomes a string
                // identifier in namespace index 2. Otherwise the path itself is parsed as an
                // expanded node ID.
                if (!isnode)
                {
                    reference = new Opc.Ua.ReferenceDescription()
                    {
                        NodeId = new Opc.Ua.ExpandedNodeId(path, 2),
                        BrowseName = new Opc.Ua.QualifiedName(path),
                        DisplayName = new Opc.Ua.LocalizedText(path),
                    };
                }
                else
                {
                    reference = new Opc.Ua.ReferenceDescription()
                    {
                        NodeId = new Opc.Ua.ExpandedNodeId(path),
                        BrowseName = new Opc.Ua.QualifiedName(path),
                        DisplayName = new Opc.Ua.LocalizedText(path),
                    };
                }
                if (!BranchCollection.ContainsKey(path)) { BranchCollection[path] = new UABranch(parent ?? server, reference); }
            }
            return BranchCollection[path];
        }
        /// <summary>
        /// Finds the endpoint for the datapool UA server on the given computer, creates a branch
        /// reference for id, and stores it in AllExpertServerBranches, replacing any earlier entry
        /// for the same id.
        /// </summary>
        private EBranch CreateDatapoolBranchReference(string computer, string id)
        {
            var endpoint = UAServerHelper.GetEndpoint(computer, "OPC Expert UA Server");
            UAServer server = ReferenceCheckUAServer(computer, endpoint);
            UABranch branch = UAServerHelper.CreateBranchReference(server, id);
            lock (item_collection_lock) { AllExpertServerBranches[id] = branch; }

            return AllExpertServerBranches[id];
        }
        /// <summary>
        /// Creates a datapool item reference for id and records it both in the global
        /// AllExpertServerItems and in the per-server dictionary of AllExpertServers, under the
        /// lock. An existing entry with the same id is overwritten.
        /// </summary>
        private EItem CreateDatapoolItemReference(string computer, string id)
        {   
            var endpoint = UAServerHelper.GetEndpoint(computer, "OPC Expert UA Server");
            UAServer server = ReferenceCheckUAServer(computer, endpoint);
            UAItem item = UAServerHelper.CreateItemReference(server, id);

            lock (item_collection_lock)
            {
                AllExpertServerItems[id] = item;
                // The indexer assumes that the per-server dictionary for this server already
                // exists in AllExpertServers.
                AllExpertServers[server][id] = item;
            }

            return AllExpertServerItems[id];
        }
        /// <summary>
        /// Like CreateDatapoolItemReference, but the server is given by url, and the global
        /// dictionary is keyed by the caller's key while the per-server dictionary is keyed by id.
        /// The reference is also created inside the lock here.
        /// </summary>
        private EItem CreateExpertUAServerItem(string computer, string url, string id, string key)
        {
            UAServer server = ReferenceCheckUAServer(computer, url);
            lock (item_collection_lock)
            {
                UAItem item = UAServerHelper.CreateItemReference(server, id);
                AllExpertServerItems[key] = item;
                AllExpertServers[server][id] = item;
            }

            return AllExpertServerItems[key];
        }
        /// <summary>
        /// A caching wrapper: a new datapool reference is created only when id is not yet in
        /// AllExpertServerItems.
        /// </summary>
        private EItem CreateExpertItemReference(string computer, string id) 
        {
            if (!AllExpertServerItems.ContainsKey(id))
            {
                return CreateDatapoolItemReference(computer, id);
            }
            else return AllExpertServerItems[id];

        }
        /// <summary>
        /// Resolves an item identifier in order: a RestItem already in ChildrenHierarchy; a
        /// datapool reference when EverythingThroughDatapool is set and no server is named; or a
        /// reference built from the normalised computer, server and id returned by
        /// ReferenceCheckItemIdentifier. References are cached per computer in
        /// ItemReferenceCollection, under both the normalised id and the caller's id.
        /// </summary>
        private bool GetEItemByIdentifier(string id, string computer, string server, string separator, out EItem item)
        {
            item = null;

            if (ChildrenHierarchy.TryGetValue(id, out var child) && child is RestItem restitem) { item = restitem.EItem; return true; }

            else if (EverythingThroughDatapool && string.IsNullOrEmpty(server))
            {
                item = CreateExpertItemReference(computer, id);
                return true;
            }
            else if (ReferenceCheckItemIdentifier(computer, server, id, separator, out var reference_computer, out var reference_server, out var reference_id))
            {
                // The per-computer dictionary is created on first use, so the lookups below always
                // have a dictionary to work on.
                if (!ItemReferenceCollection.ContainsKey(reference_computer)) { ItemReferenceCollection[reference_computer] = new Dictionary<string, EItem>(); }
                Dictionary<string, EItem> itemreferences = ItemReferenceCollection[reference_computer];
                if (itemreferences.TryGetValue(id, out item)) { return true; }

                string transposed_path = TranslatePathToExpert(reference_computer, reference_server, reference_id, PathSeparator, out string transposed_url, out string transposed_progid, out bool isnode);

                // Datapool items are cached under their lowercased browse path, so the translated
                // path is lowercased before the lookup.
                if(transposed_progid.ToLower().EndsWith("opcexpert"))
                {
                    transposed_path = transposed_path.ToLower();
                    if (ItemLookUpByBrowsePath.TryGetValue(transposed_path, out var datapool_item1)) { item = datapool_item1; return true; }                    
                }

                if (!itemreferences.ContainsKey(reference_id))
                {
                    if (CreateReferenceItem(reference_computer, reference_server, reference_id, out var reference))
                    {
                        lock (item_collection_lock)
                        {
                            itemreferences[reference_id] = reference;
                            // Storing the reference under the caller's original id as well lets
                            // the later TryGetValue(id) near the top of this branch find it
                            // without normalising again.
                            if (!itemreferences.ContainsKey(id)) { itemreferences[id] = reference; }
                        
                        }
                    }
                }

                if (itemreferences.TryGetValue(reference_id, out var item_reference))
                {
                    item = item_reference;
                    // References served by the datapool server are also added to
                    // ItemLookUpByBrowsePath, keeping the first entry per lowercased path, so
                    // later datapool lookups reach the same EItem.
                    if (item_reference.Server.Url.ToLower().EndsWith("opcexpert"))
                    {
                        var transposedpath = item_reference.BrowsePath.ToLower();
                        lock (item_collection_lock)
                        {
                            if (!ItemLookUpByBrowsePath.ContainsKey(transposedpath)) { ItemLookUpByBrowsePath[transposedpath] = item_reference; }
                        }
                    }
                }
            }
            return item != null;
        }
        /// <summary>
        /// Resolves a path from ChildrenHierarchy, then from the computer's cached references, and
        /// otherwise by browsing. A path found in ChildrenHierarchy that is not a RestItem skips
        /// the reference cache and goes straight to browsing.
        /// </summary>
        private bool GetEItemByPath(string computer, string path, string separator, out EItem item)
        {
            if (ChildrenHierarchy.TryGetValue(path, out var child))
            {
                if (child is RestItem restitem) { item = restitem.EItem; return true; }
            }
            else if (ItemReferenceCollection.TryGetValue(computer, out var itemreferences))
            {
                if (itemreferences.TryGetValue(path, out var reference)) { item = reference; return true; }
            }
            return BrowseItemByPath(computer, path, separator, out item);
        }
        /// <summary>
        /// Paths that do not resolve are dropped, so the result can be shorter than paths and does
        /// not line up with it by index.
        /// </summary>
        private List<EItem> GetEItemByPaths(string computer, List<string> paths, string separator)
        {
            List<EItem> items = new List<EItem>();
            
            foreach (var path in paths)
            {
                if (GetEItemByPath(computer, path, separator, out var item)) { items.Add(item); }
            }

            return items;
        }
        /// <summary>
        /// Walks the device tree one separator-delimited segment at a time, calling Browse on a
        /// node only when the next segment is not yet among its children. The walk stops at the
        /// first segment that cannot be found. Only a final RestItem yields an item.
        /// </summary>
        private bool BrowseItemByPath(string computer, string path, string separator, out EItem item)
        {
            item = null;

            // Paths not starting with the computer name get it as the first segment. For example,
            // computer "PC1", separator "." and "Srv.Tag" become "PC1.Srv.Tag", which splits into
            // PC1, Srv and Tag. The test is a plain string prefix, so a path starting with "PC10"
            // is not prefixed.
            if (!path.StartsWith(computer)) { path = computer + separator + path; }

            string[] sequence = path.Split(new string[] { separator }, StringSplitOptions.None);
            IDeviceChild child = null;

            for (int i = 0; i < sequence.Length; i++)
            {
                string element = sequence[i];

                // Browsing the whole device is triggered only when the first segment is not a root
                // child.
                if (i == 0 && !(Children.ContainsKey(element))) { Browse(); }

                if (i == 0 && Children.TryGetValue(element, out var nextChild)) { child = nextChild; }

                else if(i > 0 && child is not null) 
                {
                    if (!child.Children.ContainsKey(element)) { child.Browse(); }

                    if (child.Children.TryGetValue(element, out var nextChild2)) { child = nextChild2; }

                    else { break; }                                
                }

                else { break; }
            }

            if (child is not null && child is RestItem restitem) { item = restitem.EItem; }
            return item != null;
        }
        /// <summary>
        /// Returns only the paths that browse to items; failed paths are skipped without any log.
        /// </summary>
        private List<EItem> BrowseItemsByPath(string computer, List<string> paths, string separator)
        {
            var items = new List<EItem>();

            foreach (string path in paths)
            {
                if (BrowseItemByPath(computer, path, separator, out var item)) { items.Add(item); }
            }

            return items;
        }
        /// <summary>
        /// Sorts the paths before walking them, so the returned items follow sorted path order
        /// rather than input order. Unlike BrowseItemByPath, it does not put the computer name in
        /// front of the paths.
        /// </summary>
        private List<EItem> BrowseItemsByPathOLD(List<string> paths, string separator)
        {
            var items = new List<EItem>();

            var lsplitted = new List<string[]>();
            var lordered = paths.OrderBy(i => i).ToList();
            for (int i = 0; i < lordered.Count(); i++) { string[] isplitted = lordered[i].Split(new string[] { separator }, StringSplitOptions.None); lsplitted.Add(isplitted); }

            for (int i = 0; i < lsplitted.Count; i++)
            {
                string[] ISplitted = lsplitted[i];
                IDeviceChild child = null;

                for (int j = 0; j < ISplitted.Length; j++)
                {
                    string IElement = ISplitted[j];

                    if (j == 0 && !(Children.ContainsKey(IElement))) { Browse(); }

                    if (j == 0 && Children.TryGetValue(IElement, out var nextChild)) { child = nextChild; }

                    else if (j > 0 && child is not null)
                    {
                        if (!child.Children.ContainsKey(IElement)) { child.Browse(); }

                        if (child.Children.TryGetValue(IElement, out var nextChild2)) { child = nextChild2; }

                        else { break; }
                    }

                    else { break; }
                }

                if (child is not null && child is RestItem restitem) { items.Add(restitem.EItem); }
            }
            return items;
        }
        /// <summary>
        /// Compares without regard to case against "localhost" and the local computer's browse
        /// path, and reads LocalComputer, so that object must exist before this is called.
        /// </summary>
        private bool ComputerIsRemote(string computer) {computer = computer.ToLower(); return computer != "localhost"  && computer != LocalComputer.BrowsePath.ToLower();}
        /// <summary>
        /// For a remote computer, the computer name is put in front of the path and then the
        /// EntireNetwork segment in front of that. With computer "PC2", separator "." and path
        /// "S.T", this gives EntireNetwork + ".PC2.S.T". Local paths are returned unchanged.
        /// </summary>
        private string AddRemotePreffix(string computer, string path, string separator)
        {       if(ComputerIsRemote(computer))
                {
                    path = string.Format("{0}{1}{2}", computer, separator, path);
                    path = string.Format("{0}{1}{2}", EntireNetwork, separator, path);
                }
                return path;
        }
        /// <summary>
        /// Subscribes items server by server, connecting each server first under a lock on the
        /// server object. The rate is passed by reference to each server in turn, so a rate
        /// adjusted by one server is what the next server receives and what the caller sees. On
        /// success, each item's subscription time is recorded. The method stops with false at the
        /// first server that refuses; servers already handled stay subscribed. An exception is
        /// logged and still yields true.
        /// </summary>
        private bool SubscribeToEItems(Dictionary<string, EItem> items, ref int rate)
        {
            try
            {
                foreach (var group in items.GroupBy(i => i.Value.Server))
                {
                    lock (group.Key) if (!group.Key.Connected) { group.Key.Connect(); } //in the case that this {EServer} hasnt itemreferences from the current client

                    var grouplist = group.ConcreteSelectValuesToList();

                    Utilities.WriteLog(string.Format("Attempting to subscribe to {0} item(s) from \"{1}\"", grouplist.Count, group.Key.UserFriendlyName));

                    if(group.Key.SubscribeToItems(grouplist, ref rate))
                    {
                        // Timestamps are keyed by each item's subscription identifier, the same
                        // key that UnsubscribeToEItems removes.
                        foreach (var kvp in group) { EItemSubscriptionTimestamps[kvp.Value.GetSubscriptionIdentifier()] = DateTime.Now; }

                        Utilities.WriteLog(string.Format("Successfully subscribe to {0} item(s) from \"{1}\" at an update rate of {2} milliseconds",grouplist.Count,  group.Key.UserFriendlyName, rate));
                    }
                    else { return false; }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
            return true;
        }
        /// <summary>
        /// Turns the list into a dictionary through ConcreteToDictionary and unsubscribes through
        /// the overload below.
        /// </summary>
        private bool UnsubscribeToEItems(List<EItem> items)
        {
            return UnsubscribeToEItems(items.ConcreteToDictionary());
        }
        /// <summary>
        /// Unsubscribes items grouped by server and drops their subscription timestamps under the
        /// lock. A server that still cannot connect is logged and skipped. The method returns true
        /// in every case, including after a logged exception.
        /// </summary>
        private bool UnsubscribeToEItems(Dictionary<string, EItem> items)
        {
            try
            {
                foreach (var group in items.GroupBy(i => i.Value.Server))
                {
                    if (!group.Key.Connected) { group.Key.Connect(); }

                    if (group.Key.Connected)
                    {
                        var grouplist = group.ConcreteSelectValuesToList();

                        Utilities.WriteLog(string.Format("Attempting to unsubscribed from {0} item(s) from \"{1}\"", grouplist.Count, group.Key.UserFriendlyName));

                        group.Key.UnSubscribeToItems(grouplist, false);

                        // This loop goes over the whole input dictionary, not just the current
                        // server's group.
                        foreach (var kvp in items)
                        {
                            lock (item_collection_lock)
                            {
                                if (EItemSubscriptionTimestamps.ContainsKey(kvp.Value.GetSubscriptionIdentifier())) { EItemSubscriptionTimestamps.Remove(kvp.Value.GetSubscriptionIdentifier()); }

                            }
                        }
                        Utilities.WriteLog(string.Format("Successfully unsubscribed to {0} item(s) from \"{1}\"", grouplist.Count, group.Key.UserFriendlyName));
                    }
                    else { Utilities.WriteLog("Could not unsubscribe to items because Server \"" + group.Key.ProgID + " (" + group.Key.UserFriendlyName + ")\" was not connected"); }
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);

            }
            return true;
        }
        /// <summary>
        /// Reuses an existing JSubscription whose items match this list; otherwise it creates one
        /// with an eight-character id taken from a new GUID. The Tag maps each caller key to the
        /// RestItem found by the item's browse path, so items without a RestItem in
        /// ChildrenHierarchy are missing from Tag but still part of the subscription.
        /// </summary>
        private JSubscription GetEItemJSubscription(string hostname, Dictionary<string, EItem> items, int rate, bool report_by_exception)
        {
            var litems = items.ConcreteValuesToList();

            if (JSubscriptionCollection.ContainsItems(litems))
            {
                return JSubscriptionCollection.GetSubscription(litems);
            }
            else
            {
                var id = Guid.NewGuid().ToString().Substring(0, 8);

                Dictionary<string, RestItem> tag = new Dictionary<string, RestItem>();
                foreach (var kvp in items)
                {
                    if (ChildrenHierarchy.TryGetValue(kvp.Value.BrowsePath, out var child) && child is RestItem item) { tag[kvp.Key] = item; }
                }

                JSubscriptionCollection[id] = new JSubscription(id, items) { Tag = tag, UpdateRate = rate, ReportByException = report_by_exception };

                return JSubscriptionCollection[id];
            }
        }
        /// <summary>
        /// Keeps the entries for which UnsubscribedItem returns true, with their original keys. An
        /// empty input yields an empty dictionary.
        /// </summary>
        private Dictionary<string, EItem> GetUnsubscribedItems(Dictionary<string, EItem> items)
        {
            Dictionary<string, EItem> dict = new Dictionary<string, EItem>();

            foreach (var kvp in items)
            {
                if (UnsubscribedItem(kvp.Value)) { dict[kvp.Key] = kvp.Value; }
            }

            return dict;

        }
    }
}
