/*
 * Connects a single OPC UA server to the DA and HDA device interface that the COM server's cache
 * calls, and serves property reads, browsing, synchronous reads and writes, subscriptions and raw
 * or processed history reads against it. The constructor reads the install settings from the
 * registry for the GUID in the first startup argument. Initialize must then run: it creates and
 * connects the server, sets the path separator and loads the item ID text map that the other calls
 * depend on. Client-facing IDs are produced by ReplaceText when items and branches are registered
 * in the static ExpertHierarchy, and turned back by RestoreText before new nodes are built for the
 * server. Hierarchy entries are the originals; each DA server handle gets its own copy in
 * ExpertSubscriptionItems, and subscription callbacks copy fresh values back onto the originals.
 * While the server is disconnected, AddItems queues valid items per subscription, and
 * ReconnectThread replays them once the connection returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Threading;
using System.Timers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Xml.Linq;

using Opc;
using Opc.Da;
using Opc.Hda;
using Resources;
using Resources.InterProcess;
using Resources.Extensions;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using System.Diagnostics;
using Debugging;
using Opc.Ua;

using System.Security.Principal;
using Xi.Contracts;
using ISubscription = Resources.ISubscription;
using Quality = Opc.Da.Quality;
using Property = Opc.Da.Property;

namespace ExpertComServer
{
    //This class represents the client's view of a remote item.
    [ComVisible(false)]
    class DataSourceDevice : IDevice, IDisposable, IHistorical
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process. AssignHandle returns the
        /// current value and then increments it, so handles are handed out as 1, 2, 3 and so on.
        /// </summary>
        private static int m_nextHandle = 1;
        /// <summary>
        /// Install arguments for the server whose GUID is in m_guid. LoadSettings fills this once,
        /// and the constructor and Initialize index into it. It stays null until the configuration
        /// has been loaded.
        /// </summary>
        private static Dictionary<ServerInstallationKeys, string> RegistrySettings = null;

        /// <summary>
        /// The constructor overwrites this with its first argument before calling
        /// LoadConfigurationFile, because LoadSettings passes the value on to ReadRegistrySettings.
        /// </summary>
        private static string m_guid = "AAAAAAAA-BBBB-CCCC-DDDD-141126000000";

        //List of Root Resources - From these the address space will be built and used to locate items
        private static SafeDictionary<string, Resource> ExpertHierarchy = new SafeDictionary<string, Resource>();

        /// <summary>
        /// Static lock for the one-time configuration load, so two devices constructed at the same
        /// moment cannot both load the file and the registry settings.
        /// </summary>
        private static Object configfilelock = new Object();
        private static Object ConfigApplock = new Object();

        private static System.Threading.Thread Configthread = null;

        /// <summary>
        /// DA property codes that ValidatePropertyID, ReadProperty and GetAvailableProperties
        /// compare against PropertyID.Code. The codes from ENGINEERINGUINTS through TIMEZONE (100
        /// to 108) are the range that GetAvailableProperties gives a per-property item name.
        /// </summary>
        private const int DATATYPE = 1;
        private const int VALUE = 2;
        private const int QUALITY = 3;
        private const int TIMESTAMP = 4;
        private const int ACCESSRIGHTS = 5;
        private const int SCANRATE = 6;
        private const int EUTYPE = 7;
        private const int EUINFO = 8;
        private const int ENGINEERINGUINTS = 100;
        private const int DESCRIPTION = 101;
        private const int HIGHEU = 102;
        private const int LOWEU = 103;
        private const int TIMEZONE = 108;
        private const int MINIMUM_VALUE = 109;
        private const int MAXIMUM_VALUE = 110;
        private const int VALUE_PRECISION = 111;

        //Mimic
        CommonInterfaces.Utilities.StartupParams Mimic;

        /// <summary>
        /// Serializes Browse calls. Browse takes this lock first and the device lock second, when
        /// it builds the root on demand.
        /// </summary>
        private Object browselock = new Object();

        /// <summary>
        /// Set only in Initialize through CreateServer and null before that, so the server-facing
        /// methods all depend on Initialize having run.
        /// </summary>
        private EServer m_theserver = null;
        /// <summary>
        /// Root branch built from the startup parameters when Mimic.Set is true. BuildAddressSpace
        /// creates it the first time Browse needs a root, and after that it serves as the root for
        /// browse calls with a null element.
        /// </summary>
        private EBranch m_mimicbranch = null;

        private int Disposetime = 10;

        private bool Activity = false;
        private bool restartrequired = false;
        private bool m_disposed = false;
        private bool m_disposing = false;

        private LogTracker m_logger;

        /// <summary>
        /// The cache passed to Initialize. It receives datatype updates and registers the items
        /// that CreateItem makes on demand.
        /// </summary>
        private Cache m_cache = null;
        /// <summary>
        /// The computer that owns the server. Initialize creates it from the Mimic host, mapping
        /// "localhost" to this machine's name, and ReconnectThread waits until its state is
        /// Running.
        /// </summary>
        private EComputer ServerComputer = null;

        //List of all subscriptions
        private Resources.InterProcess.SafeDictionary<int, EItem>
            ExpertSubscriptionItems = new SafeDictionary<int, EItem>();

        /// <summary>
        /// Maps each DA subscription to the server subscription that GetSubscription created for
        /// it. Keeping both sides lets state changes force updates on the DA side, and lets a
        /// reconnect rebind the DA subscription to a new server subscription.
        /// </summary>
        private Resources.InterProcess.SafeDictionary<Subscription, ISubscription>
            subscriptions = new Resources.InterProcess.SafeDictionary<Subscription, ISubscription>();

        /// <summary>
        /// Items a client added while the server was disconnected, grouped by DA subscription.
        /// ReconnectThread replays them through AddItems and then clears the map. RemoveItems
        /// prunes it while the server is still disconnected.
        /// </summary>
        private Resources.InterProcess.SafeDictionary<Subscription, List<SubscriptionItem>>
            itemsqueuedforaddition = new Resources.InterProcess.SafeDictionary<Subscription, List<SubscriptionItem>>();

        /// <summary>
        /// Prefix, suffix and replace rules loaded from the item ID map file in Initialize. The
        /// list is empty until then, so ReplaceText and RestoreText return IDs unchanged before
        /// Initialize.
        /// </summary>
        List<Resources.InterProcess.Excelxml.ItemMap> TextReplacements = new List<Resources.InterProcess.Excelxml.ItemMap>();

        /// <summary>
        /// Directory of the entry assembly. The CodeBase URI is unescaped into a path and the
        /// executable name is stripped. For example, a path ending in ".../Expert/OPC Expert.exe"
        /// becomes ".../Expert/", and GetDirectoryName returns the Expert folder itself because the
        /// path ends in a separator.
        /// </summary>
        private static string ExcecutableDirectory
        {
            get
            {
                var assemblylocationuri = System.Reflection.Assembly.GetEntryAssembly().CodeBase;
                var uri = new UriBuilder(assemblylocationuri);
                string path = Uri.UnescapeDataString(uri.Path);
                // Only the literal name "OPC Expert.exe" is removed. For an entry assembly with
                // any other file name, the name stays, and GetDirectoryName strips it on the next
                // line instead.
                path = path.Replace("OPC Expert.exe", "");

                // GetDirectoryName returns null for a root path; in that case the path is returned
                // as it stands.
                if (Path.GetDirectoryName(path) == null)
                    return path;

                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Set to false by the constructor. It becomes true only in Initialize, and only if the
        /// server is connected at that point.
        /// </summary>
        public bool m_initialized { get; private set; }

        public DataSourceDevice(string instanceid, string[] arguments)
        {

            // Locks on the instance, which is the same lock that most public calls on this device
            // take.
            lock (this)
            {
                //Provide logging for the instance id - If the instance id doesn't exist, 
                //create a new logger - If it does exist, pass that logging instance.
                m_logger = Logging.LogManager.GetLogger(instanceid);
                m_logger.WriteMethodLog(true, "ExpertDevice");

                //This is the GUID for the COM server
                m_guid = (arguments != null ) ? arguments.ToList().FirstOrDefault(): null;

                // The configuration file and the registry settings are loaded only if the
                // configuration has not yet been initialized in this process. Later instances
                // reuse the static RegistrySettings.
                LoadConfigurationFile(m_logger);

                if (arguments != null)
                {

                    if (arguments != null ? arguments.Count() > 0 : false)
                        m_logger.WriteInfo("Expert Classic server has been started with the following arguments:");

                    foreach (var arg in arguments)
                    {
                        m_logger.WriteInfo("    " + arg);
                    }

                    //Set up the connection url
                    if (arguments.Count() > 0)
                    {
                        // All four keys are read straight from the registry dictionary. The
                        // connection type string must name a ServerConnectionType member, or
                        // Enum.Parse throws.
                        var priurl = RegistrySettings[ServerInstallationKeys.ServerPrimaryUrl];
                        var sturl = RegistrySettings[ServerInstallationKeys.ServerReconnectUrl];
                        var turl = RegistrySettings[ServerInstallationKeys.ServerTheoreticalUrl];
                        var contype = RegistrySettings[ServerInstallationKeys.ServerConnectionType];

                        var eType = ((ServerConnectionType)Enum.Parse(typeof(ServerConnectionType), contype));
                        // Item prefix passed to StartupParams. It is the same "->" string that
                        // Initialize later sets as the server's path separator.
                        var itemPre = "->";

                        Mimic = new StartupParams(priurl, sturl, turl, eType, itemPre);
                    }
                }

                // Stays false until Initialize has connected the server.
                m_initialized = false;
                m_logger.WriteMethodLog(false, "ExpertDevice");
            }
        }

        /// <summary>
        /// Replaces text stored in list TextReplacements.
        /// </summary>
        /// <param name="actualid"></param>
        /// <returns></returns>
        public string ReplaceText(string actualid)
        {
            // Applies the rules in list order, and each rule sees the output of the rules before
            // it. Example: a Prefix rule with Input "Dev1." and Output "Plant." turns "Dev1.Tag"
            // into "Plant.Tag", and a Replace rule rewrites every occurrence of its Input.
            var id = actualid;

            foreach (var im in TextReplacements)
            {
                switch (im.Descriptor)
                {
                    case Excelxml.ItemMap.eDescriptor.Prefix:
                        if (id.StartsWith(im.Input))
                        {
                            // The prefix is swapped at most once per rule: the Input length is cut
                            // from the front and Output is inserted at position zero.
                            id = id.Remove(0, im.Input.Length);
                            id = id.Insert(0, im.Output);
                        }

                        break;
                    case Excelxml.ItemMap.eDescriptor.Suffix:
                        if (id.EndsWith(im.Input))
                        {
                            // Cuts the suffix from the end. For "Tag.PV" with Input ".PV",
                            // Remove(3, 3) leaves "Tag", and the Output is then appended.
                            id = id.Remove((id.Length - im.Input.Length), im.Input.Length);
                            id += im.Output;
                        }

                        break;
                    case Excelxml.ItemMap.eDescriptor.Replace:
                        id = id.Replace(im.Input, im.Output);
                        break;
                }
            }

            return id;
        }

        /// <summary>
        /// This is used to restore the text modifications when sending it back to the IDevice.Read/Write
        /// because that is what the target data souce expects.
        /// </summary>
        /// <param name="itemidtorestore"></param>
        /// <returns></returns>
        private string RestoreText(string itemidtorestore)
        {
            // Undoes the ReplaceText rules by testing for each Output and putting back its Input,
            // walking the list in the same order. This gives the ID form that the data source
            // expects when new nodes are built from it.
            string itemid = itemidtorestore;

            foreach (var im in TextReplacements)
            {
                switch (im.Descriptor)
                {
                    case Excelxml.ItemMap.eDescriptor.Prefix:
                        if (!string.IsNullOrEmpty(im.Output))
                        {
                            if (itemid.StartsWith(im.Output))
                            {
                                itemid = itemid.Remove(0, im.Output.Length);
                                itemid = itemid.Insert(0, im.Input);
                            }
                        }
                        else if (string.IsNullOrEmpty(im.Output))
                        {
                            // An empty Output means ReplaceText removed the prefix and put nothing
                            // in its place, so no test for it is possible and Input is prepended
                            // to every ID. Removing zero characters leaves the ID unchanged.
                            itemid = itemid.Remove(0, im.Output.Length);
                            itemid = itemid.Insert(0, im.Input);
                        }
                        break;
                    case Excelxml.ItemMap.eDescriptor.Suffix:
                        if (!string.IsNullOrEmpty(im.Output))
                        {
                            if (itemid.EndsWith(im.Output))
                            {
                                itemid = itemid.Remove((itemid.Length - im.Output.Length), im.Output.Length);
                                itemid += im.Input;
                            }
                        }
                        else if (string.IsNullOrEmpty(im.Output))
                        {
                            // Same as the prefix case: with an empty Output, the Input suffix is
                            // appended to every ID.
                            itemid = itemid.Remove((itemid.Length - im.Output.Length), im.Output.Length);
                            itemid += im.Input;
                        }
                        break;
                    case Excelxml.ItemMap.eDescriptor.Replace:
                        // Every occurrence of Output becomes Input, including any that were in the
                        // source ID before ReplaceText ran.
                        itemid = itemid.Replace(im.Output, im.Input);
                        break;
                }
            }

            return itemid;
        }

        /// <summary>
        /// Creates the COM specific item representations for each transient resource.
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        private int ConvertResourcesToCOMItems(Cache cache, List<Resource> resources)
        {
            // Registers resources, as a browse returns them, in the hierarchy and the cache. The
            // return value counts only newly registered items; branches and resources already
            // known are not counted.
            var count = 0;
            foreach (var r in resources)
            {
                // UA method nodes are neither items nor branches to DA clients, so they are
                // skipped.
                if (r is UAItem && (r as UAItem).Item.NodeClass == NodeClass.Method)
                    continue;

                // Looks up the resource under the same client-facing key it would be stored under,
                // so a resource seen in an earlier browse is recognised here.
                var originalresource = GetOriginalResource(r);
                var itemname = r.UserFriendlyName;
                if (originalresource == null)
                {
                    // New resources are keyed by GetItemID or GetBranchID. The cache gets both a
                    // link and an address-space entry, and both are keyed by the browse ID from
                    // GetBrowseIDForCache plus the item or branch ID.
                    ExpertHierarchy.Add((r is EItem)
                        ? GetItemID(r as EItem)
                        : GetBranchID(r), r);

                    if (r is EItem)
                    {
                        count++;
                        cache.AddItemAndLink(this, itemname, GetBrowseIDForCache(r as EItem), GetItemID(r as EItem));
                        cache.AddItemToAddressSpace(this, itemname, GetBrowseIDForCache(r as EItem), GetItemID(r as EItem));
                    }
                    else
                    {
                        cache.AddBranchAndLink(this, itemname, GetBrowseIDForCache(r as EBranch), GetBranchID(r as EBranch));
                        cache.AddBranchToAddressSpace(this, itemname, GetBrowseIDForCache(r as EBranch), GetBranchID(r as EBranch));
                    }
                }
                else
                {
                    if (r is EItem)
                    {
                        // A known resource seen under a different parent: the stored original
                        // takes the new parent and is added to the address space at its new place,
                        // without being re-linked. If the parent is unchanged, nothing happens.
                        if (originalresource.Parent != r.Parent)
                        {
                            originalresource.Parent = r.Parent;
                            cache.AddItemToAddressSpace(this, itemname, GetBrowseIDForCache(r as EItem), GetItemID(r as EItem));
                        }
                    }
                    else if (r is EBranch)
                    {
                        if (originalresource.Parent != r.Parent)
                        {
                            originalresource.Parent = r.Parent;
                            cache.AddBranchToAddressSpace(this, itemname, GetBrowseIDForCache(r as EBranch), GetBranchID(r as EBranch));
                        }
                    }
                }
            }

            return count;
        }

        internal void GetAvailablePropertiesFromServer(List<Opc.ItemIdentifier> itemIDs)
        {
            // Resolves each ID to its hierarchy original. Unknown IDs are created through
            // CreateItem, which also registers them, and all of them are then sent to the server
            // in a single GetItemProperties call.
            var itemstoget = new List<EItem>();

            foreach (var i in itemIDs)
            {
                var item = GetOriginalItemFromPath(i.ItemName);
                if (item == null)
                {
                    item = CreateItem(i.ItemName) as EItem;
                }
                itemstoget.Add(item);
            }
            TheServer.GetItemProperties(itemstoget, false);
        }

        private string GetItemID(EItem item)
        {
            // Derives the client-facing item ID, which is also the hierarchy key, from the item.
            // ReplaceText is applied last in every case.
            string id = null;

            // In Mimic mode against an Expert server, only the part after the last separator is
            // kept. For example, "Srv->Plant->Tag1" with separator "->" gives "Tag1". In
            // non-Expert mode the UA node ID string is used.
            if (Mimic.Set && Mimic.IsExpertServer)
                id = item.BrowsePath.Substring(item.BrowsePath.LastIndexOf(TheServer.DirectoryPathSeparator) + TheServer.DirectoryPathSeparator.Length);

            else if (Mimic.IsExpertServer)
                id = item.BrowsePath;

            else
                id = (item as UAItem).Item.NodeId.ToString();
            id = ReplaceText(id);
            return id;
        }

        private string GetBranchID(Resource item)
        {
            // Derives the branch key. In Mimic mode, only UA branches whose node ID string
            // contains the separator get an ID, and every other branch gets "". Outside Mimic
            // mode, the browse path is used, or the node ID for UA branches.
            string id = "";

            if (Mimic.Set)
            {
                if ((item as UABranch)?.NodeIdentifier.NodeId.ToString().Contains(TheServer.DirectoryPathSeparator) ?? false)
                {
                    // Drops the first StartID.Length plus separator-length characters. For
                    // example, with StartID "Root" and separator "->", six characters are cut.
                    id = (item as UABranch).NodeIdentifier.NodeId.ToString().Substring(Mimic.StartID.Length + TheServer.DirectoryPathSeparator.Length);
                }
            }
            else if (Mimic.IsExpertServer)
                id = item.BrowsePath;

            else if (item is UABranch)
                id = (item as UABranch).NodeIdentifier.NodeId.ToString();
            else
                id = item.BrowsePath;
            id = ReplaceText(id);
            return id;
        }

        private string GetBrowseIDForCache(EItem item)
        {
            // ignore Mimic start - leave it to the cache.
            string id = "";
            // Joins the names of the path objects, skipping computer, Xi server, UA server and
            // item entries. For example, the path computer, UA server, "Plant", "Area", item gives
            // "Plant->Area->" before trimming.
            foreach (BrowseObject p in item.DirectoryPath)
            {
                if (p.ResourceType != typeof(EComputer)
                      &&
                    p.ResourceType != typeof(XiServer)
                      &&
                    p.ResourceType != typeof(UAServer)
                      &&
                    p.ResourceType != typeof(EItem)
                   )
                    id = id + p.Name + TheServer.DirectoryPathSeparator;
            }
            // TrimEnd removes every trailing character that appears in the separator. With "->",
            // every trailing '-' and '>' is stripped, not just one separator.
            id = id.TrimEnd(TheServer.DirectoryPathSeparator.ToCharArray());

            // Removes StartID plus the separator wherever it occurs. For example,
            // "Root->Plant->Area" with StartID "Root" becomes "Plant->Area".
            if (Mimic.Set)
                id = id.Replace((Mimic.StartID + TheServer.DirectoryPathSeparator), "");

            return id;
        }

        private string GetBrowseIDForCache(EBranch item)
        {
            // Branch version of the same derivation as the item overload, with entry and exit
            // trace logging around it.
            LogTrace.WriteMethodLog(true, "GetBrowseIDForCache: " + item.BrowsePath);
            // ignore Mimic start - leave it to the cache.
            string id = "";
            foreach (BrowseObject p in item.DirectoryPath)
            {
                if (p.ResourceType != typeof(EComputer)
                       &&
                    p.ResourceType != typeof(XiServer)
                       &&
                    p.ResourceType != typeof(UAServer)
                       &&
                    p.ResourceType != typeof(EItem)
                    )
                    id = id + p.Name + TheServer.DirectoryPathSeparator;
            }
            id = id.TrimEnd(TheServer.DirectoryPathSeparator.ToCharArray());

            if (Mimic.Set)
                id = id.Replace(Mimic.StartID + TheServer.DirectoryPathSeparator, "");

            LogTrace.WriteMethodLog(false, "GetBrowseIDForCache: " + item.BrowsePath);
            return id;
        }

        public EServer TheServer
        {
            get { return m_theserver; }
        }

        private Resource GetOriginalResource(Resource rserverResource)
        {
            // Items go through GetOriginalItemFromPath, which returns null when the key holds a
            // branch. Branch keys are read directly, so whatever is stored under the key is
            // returned.
            if (rserverResource is EItem)
            {
                return GetOriginalItemFromPath(GetItemID(rserverResource as EItem));
            }
            else
            {
                Resource r;
                ExpertHierarchy.TryGetValue(GetBranchID(rserverResource), out r);
                return r;
            }
        }

        private void BuildAddressSpace(Cache cache)
        {
            lock (this)
            {
                // Does nothing while the server is disconnected. Otherwise it registers the browse
                // root under its BrowsePath: the Mimic root branch when Mimic.Set is true, or the
                // server itself otherwise.
                if (m_theserver.Connected)
                {
                    if (Mimic.Set)
                    {
                        m_mimicbranch = CreateRootMimicResource(Mimic) as UABranch;
                        ExpertHierarchy.Add(m_mimicbranch.BrowsePath, m_mimicbranch);
                    }
                    else
                    {
                        ExpertHierarchy.Add((TheServer.BrowsePath), TheServer);
                    }
                }
            }
        }

        private EItem GetSubscriptionItemFromHandle(object handle)
        {
            // A null handle means the read was not made through a subscription, so there is no
            // per-handle copy to return.
            if (handle == null)
                return null;

            EItem ExpertItem;
            // The handle is unboxed as an int. Handles that were never registered yield null.
            ExpertSubscriptionItems.TryGetValue((int)handle, out ExpertItem);

            return ExpertItem;
        }

        private EItem GetOriginalItemFromPath(string itemID)
        {
            // Returns null both for unknown keys and for keys that hold a branch, because the `as
            // EItem` cast fails.
            lock (this)
            {
                Resource r;
                EItem Item = null;

                ExpertHierarchy.TryGetValue(itemID, out r);
                Item = r as EItem;

                return Item;
            }
        }

        private ResultID ValidatePropertyID(EItem Item, PropertyID propertyID, accessRights accessRequired)
        {
            // Checks whether a property code can be used with the requested access, and returns
            // S_OK or a DA error code.
            int tempID = propertyID.Code;

            switch (tempID)
            {
                // read-only properties.
                case MINIMUM_VALUE:
                case MAXIMUM_VALUE:
                case VALUE_PRECISION:
                    {
                        // Read-only properties reject only writes. Read access and readWritable
                        // access both fall through to S_OK.
                        if (accessRequired == accessRights.writable)
                        {
                            return ResultID.Da.E_READONLY;
                        }

                        break;
                    }

                // variable properties.
                case VALUE:
                case QUALITY:
                case TIMESTAMP:
                    {
                        // Value, quality and timestamp on an item that is not writeable: a write
                        // request gets E_READONLY, while readWritable (as GetAvailableProperties
                        // passes it) falls through to S_OK.
                        if (!Item.Properties.Writeable)
                        {
                            switch (accessRequired)
                            {
                                case accessRights.readable: { return ResultID.Da.E_WRITEONLY; }
                                case accessRights.writable: { return ResultID.Da.E_READONLY; }
                            }
                        }

                        break;
                    }

                case DATATYPE:
                case ACCESSRIGHTS:
                case SCANRATE:
                case EUTYPE:
                case EUINFO:
                    {
                        // these properties are all supported.
                        break;
                    }

                // Every code not listed above, including DESCRIPTION and the engineering-unit
                // codes, is rejected here even though ReadProperty answers DESCRIPTION.
                default:
                    {
                        // everything else is an error.
                        return ResultID.Da.E_INVALID_PID;
                    }
            }

            return ResultID.S_OK;
        }

        public ItemValueResult ReadProperty(string ItemID, PropertyID property)
        {
            lock (this)
            {
                // Looks the ID up in the shared hierarchy, so only IDs that were browsed or
                // created can be read by name.
                EItem Item = GetFirstOccurrence(ItemID);

                if (Item == null)
                {
                    m_logger.WriteError("Unable to find item: " + ItemID);
                    return new ItemValueResult(ItemID, ResultID.Da.E_UNKNOWN_ITEM_NAME);
                }
                return ReadProperty(Item, property);
            }
        }

        private ItemValueResult ReadProperty(EItem Item, PropertyID property)
        {
            // The result starts as S_OK and is downgraded to E_NOTSUPPORTED only in the default
            // case.
            ItemValueResult result = new ItemValueResult(new ItemIdentifier(GetItemID(Item)));

            result.ResultID = ResultID.S_OK;

            switch (property.Code)
            {
                case DATATYPE:
                    {
                        // Items with no known type report string as their data type.
                        if
                        (
                                Item.Properties.DataType == null
                                || 
                                Item.Properties.DataType == typeof(EItem.UnknownType)
                        )
                            result.Value = typeof(string);
                        else
                            result.Value = Item.Properties.DataType;
                        break;
                    }
                case VALUE:
                    {
                        // Values whose runtime type lies outside the System namespace, such as UA
                        // library types, are sent as strings. A null value stays null, because
                        // null?.GetType() is not "System" and null?.ToString() is null.
                        if(Item.Properties.Value?.GetType().Namespace != "System")
                            result.Value = Item.Properties.Value?.ToString();
                        else
                            result.Value = Item.Properties.Value;

                        // Keeps the cache's datatype for the item in step whenever a value read
                        // shows a known type.
                        if (Item.Properties.DataType != null && Item.Properties.DataType != typeof(EItem.UnknownType))
                            m_cache.UpdateItemDatatype(GetItemID(Item), Item.Properties.DataType);
                        result.Quality = GetDAQualityFromStatusCode(Item);
                        result.QualitySpecified = true;
                        result.Timestamp = Item.Properties.SourceTimestamp;
                        result.TimestampSpecified = true;
                        break;
                    }

                case (EUTYPE):
                    {
                        result.Value = euType.noEnum;
                        break;
                    }
                case QUALITY:
                    {
                        result.Value = GetDAQualityFromStatusCode(Item);
                        break;
                    }
                case TIMESTAMP:
                    {
                        result.Value = Item.Properties.SourceTimestamp;
                        break;
                    }
                case ACCESSRIGHTS:
                    {
                        // can always read the value.
                        result.Value = (Item.Properties.Writeable) ? accessRights.readWritable : accessRights.readable;
                        break;
                    }
                case (SCANRATE):
                    {
                        // The scan rate is reported as a fixed 1.
                        result.Value = 1F;
                        break;
                    }
                case DESCRIPTION:
                    {
                        result.Value = Item.Properties.Description;
                        break;
                    }
                default:
                    {
                        result.ResultID = ResultID.E_NOTSUPPORTED;
                        break;
                    }
            }

            // Quality is set from the item's status code on every result, whatever property was
            // asked for.
            result.Quality = GetDAQualityFromStatusCode(Item);
            return result;
        }

        /// <summary>
        /// Gets the DA quality based on the UA status code.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private Quality GetDAQualityFromStatusCode(EItem item)
        {
            // Non-zero UA flag bits are used directly as the DA quality. The short cast keeps only
            // their low 16 bits. When the flag bits are zero, the quality is derived in
            // GetQuality.
            Quality quality;
            var sc = item.Properties.StatusCode;

            if (sc.FlagBits != 0)
            {
                quality = new Quality((short)(sc.FlagBits));
            }
            else
            {
                //create a quality code from the status code
                quality = new Quality((short)GetQuality(sc));
            }

            return quality;
        }

        /// <summary>
        /// This is useful for working with behavior attributes and other things that use the DA status codes that dont exist in the UA service.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        private uint GetQuality(StatusCode statusCode)
        {
            // Maps a UA status code to a DA quality number. A good code with Code zero gives 192,
            // any other good or bad code is returned as is, uncertain gives 64, and anything else
            // gives 0.
            if (StatusCode.IsGood(statusCode))
            {
                if (statusCode.Code == 0)
                    return 192u;

                return statusCode.Code;
            }

            if (StatusCode.IsBad(statusCode))
            {
                return statusCode.Code;
            }

            if (StatusCode.IsUncertain(statusCode))
            {
                return 64u;
            }

            return 0u;
        }

        private void ReadProperties(EItem Item, List<PropertyID> properties)
        {
            lock (this)
            {
                ItemPropertyCollection result = new ItemPropertyCollection(new ItemIdentifier(GetBranchID(Item)));
                foreach (PropertyID ID in properties)
                {
                    ItemValueResult propertyResult = ReadProperty(Item, ID);
                }
            }
        }

        private ISubscription GetSubscription(Subscription DAsubscription, bool create)
        {
            // Locks the subscription map so that creation and lookup cannot race with
            // UpdateSubscriptionReferences or ForceSubscriptionUpdate. Returns null when the
            // subscription is not known and create is false.
            lock (subscriptions)
            {
                ISubscription ExpertSubscription;
                if (subscriptions.TryGetValue(DAsubscription, out ExpertSubscription))
                {
                    return ExpertSubscription;
                }

                if (create)
                {
                    // The rate, active flag and name are read from the DA subscription's current
                    // state each time a server subscription is created.
                    int updaterate = DAsubscription.GetState().UpdateRate;
                    bool rateisdefaultrate = false;

                    m_logger.WriteMethodLog(true, "15061210 - create subscription at: " + updaterate);

                    bool bActive = DAsubscription.GetState().Active;
                    string SName = DAsubscription.GetState().Name;

                    // Both ref arguments can come back changed. Only when the server reports that
                    // the rate is not its default rate is a data-changed event registered for the
                    // subscription here.
                    ExpertSubscription = (m_theserver.AddSubscription(SName, bActive, ref updaterate, ref rateisdefaultrate));

                    if (!rateisdefaultrate)
                    {
                        m_theserver.AddDataChangedEvent(ExpertSubscription);
                    }

                    // Points the server subscription back to its DA subscription, so that code
                    // holding only the server side can find the client side.
                    ExpertSubscription.Clienthandle = DAsubscription;

                    subscriptions.Add(DAsubscription, ExpertSubscription);
                    return ExpertSubscription;
                }

                return null;
            }
        }

        /// <summary>
        /// Adds the new subscription reference from the server that will use that subscription to the subscriptions collection.
        /// </summary>
        private void UpdateSubscriptionReferences()
        {
            // After a reconnect, the server can hold new subscription objects. Each stale mapping
            // is matched to one with the same name and update rate. The changes are gathered first
            // and applied afterwards, so the map is not modified while it is being enumerated.
            lock (subscriptions)
            {
                //If the server is connected update the DA subscriptions to the new subscriptions in case the service was restarted
                var updates = new Dictionary<Subscription, ISubscription>();
                foreach (var oldsub in subscriptions)
                {
                    //oldsub.Key is the DA subscription
                    if (!TheServer.Subscriptions.Values.Contains(oldsub.Value))
                    {
                        // If two server subscriptions share the same name and rate, the first one
                        // found is used.
                        var newsub = TheServer.Subscriptions.Values.FirstOrDefault(
                            sub => sub.Name == oldsub.Value.Name && sub.UpdateRate == oldsub.Value.UpdateRate);

                        if (newsub == null)
                        {
                            m_logger.WriteError(
                                "Unable to find the subscription on the new server connection. This happened after the COM server reconencted successfully to the datasource. (" + 
                                m_theserver.Url + ")");
                        }

                        updates.Add(oldsub.Key, newsub);
                    }
                }
                foreach (var newupdate in updates)
                {
                    // A subscription not found on the new connection is dropped, so the next
                    // AddItems creates it again there instead of using null.
                    if (newupdate.Value == null)
                        subscriptions.Remove(newupdate.Key);
                    else
                        subscriptions[newupdate.Key] = newupdate.Value;
                }
            }
        }

        internal int AssignHandle()
        {
            // Returns the current value and then increments the static counter.
            return m_nextHandle++;
        }

        private EItem GetFirstOccurrence(string itemID)
        {
            lock (this)
            {
                EItem itemfromhierarchy = null;
                itemfromhierarchy = GetOriginalItemFromPath(itemID);
                return itemfromhierarchy;
            }
        }

        private EItem GetItem(SubscriptionItem daitem)
        {
            // Resolves through the per-handle copies, so only items added through AddItems or an
            // HDA read resolve here.
            return GetSubscriptionItemFromHandle(daitem.ServerHandle);
        }

        private List<EItem> GetItems(List<SubscriptionItem> DaItems)
        {
            // Returns one entry per request in the same order, with null wherever a handle is
            // unknown.
            List<EItem> list = new List<EItem>();

            foreach (var daitem in DaItems)
            {
                list.Add(GetItem(daitem));
            }

            return list;
        }

        private void SubscriptionChanged(object sender, List<EItem> Items)
        {
            ISubscription Subscription = sender as ISubscription;
        }
        #region Server Interface

        ///<Summary>
        ///Converts the resources into the address space.
        ///</Summary>
        public bool BuildAddressSpace(Cache cache, List<Resource> resources)
        {
            lock (this)
            {
                ConvertResourcesToCOMItems(cache, resources);

                return true;
            }
        }

        public void Browse(Cache cache, string element)
        {
            LogTrace.WriteImportantInfo("23111550 - Browse " + element);

            // The connection is checked before waiting on browselock and again after getting it,
            // because the connection can drop while the call waits.
            if (!TheServer.Connected)
                return;

            LogTrace.WriteImportantInfo("23111551 - Browse continuing server is connected " + element);
            lock (browselock)
            {
                m_logger.WriteMethodLog(true, "ExpertDevice.Browse: " + element);

                Resource itemfromhierarchy = null;
                List<Resource> Branches = null;

                if (!TheServer.Connected)
                    return;

                LogTrace.WriteImportantInfo("23111552");

                // A null element means the root. In Mimic mode the Mimic branch is used, and it is
                // built first if needed. Otherwise the server's path is used, but only on the
                // first browse.
                if (element == null)
                {
                    if (Mimic.Set)
                    {
                        if (m_mimicbranch == null)
                            BuildAddressSpace(m_cache);

                        element = m_mimicbranch.BrowsePath;
                    }
                    else if (!TheServer.Browsed)
                    {
                        BuildAddressSpace(m_cache);
                        element = TheServer.BrowsePath;
                    }
                }

                ExpertHierarchy.TryGetValue(element, out itemfromhierarchy);

                LogTrace.WriteImportantInfo("23111553");

                // Items have no children, so browsing one is rejected with E_INVALIDARG.
                if (itemfromhierarchy is EItem)
                    throw new ResultIDException(ResultID.E_INVALIDARG);

                // An unknown element is turned into a branch on demand. CreateBranch returns a
                // branch only in Mimic mode.
                if (itemfromhierarchy == null)
                {
                    LogTrace.WriteImportantInfo("23111554");
                    itemfromhierarchy = CreateBranch(element);

                    LogTrace.WriteImportantInfo("23111555");
                }

                LogTrace.WriteImportantInfo("23111556");

                // Children come from the server and are then registered, so that later lookups by
                // ID find them.
                Branches = itemfromhierarchy.Browse();

                LogTrace.WriteImportantInfo("23111557");
                LogTrace.WriteImportantInfo("23111557.1 " + Branches.Count().ToString());

                ConvertResourcesToCOMItems(cache, Branches);

                //Whether to get the properties for the items on browse
                if (Resources.InterProcess.ExpertConfiguration.Options.GetItemPropertiesOnBrowse)
                {
                    // Properties are fetched only for items not yet validated, and are then copied
                    // onto the hierarchy originals found by their IDs.
                    var NewBranches = GetPropertiesFromServer(Branches);

                    foreach (var r in NewBranches)
                    {
                        GetOriginalItemFromPath(GetItemID(r as EItem))?.SetProperties((r as EItem).Properties);
                        if ((r as EItem).Properties.DataType == null || (r as EItem).Properties.DataType !=
                            typeof (EItem.UnknownType))
                            m_cache.UpdateItemDatatype(GetItemID(r as EItem), (r as EItem).Properties.DataType);
                    }
                }
            }
            m_logger.WriteMethodLog(false, "ExpertDevice.Browse: " + element);
        }

        private Resource CreateBranch(string element)
        {
            UABranch b = null;

            // The element arrives in client form and is restored to source form before the node ID
            // is built.
            element = RestoreText(element);

            if (Mimic.Set)
            {
                // In Mimic mode the node ID is the restored path with the item prefix and
                // separator in front, and its last path segment becomes the display name.
                string mimicid = 
                    CreateMimicBranchID(
                        element
                    );
                List<string> ItemPath = ParseItemID(element, ((Resource)TheServer).DirectoryPathSeparator);
                string alias = ItemPath?.LastOrDefault();

                // The node ID is placed in namespace index 2. The browse name is the full Mimic
                // ID, and the display name is only the last segment.
                ReferenceDescription rd = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(mimicid, 2),
                    BrowseName = new QualifiedName(mimicid),
                    DisplayName = new LocalizedText(alias)
                };

                b = new UABranch(TheServer, rd);
            }

            return b;
        }

        /// <summary>
        /// Makes calls to servers to get item properties.
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        private List<Resource> GetPropertiesFromServer(List<Resource> resources)
        {
            // Only items whose properties have not been validated are sent. An empty selection
            // skips the server call.
            List<Resource> itemstoget = 
                resources.Where(
                    r => 
                            r is EItem 
                            && !(r as EItem).Properties.Validated
                ).ToList();
            List<Resource> result;
            if (itemstoget.Count() == 0)
            {
                result = itemstoget;
            }
            else
            {
                try
                {
                    // Only a UA server is asked. For any other server type, the filtered list is
                    // returned without a call.
                    if (TheServer is UAServer)
                        (TheServer as UAServer).GetItemProperties(itemstoget.Cast<EItem>().ToList(), true);
                }
                catch (Exception ex)
                {
                    // Failures are logged with each item's path and the exception, and the same
                    // filtered list is returned as on success.
                    m_logger.WriteError("An error occurred trying to get item properties for " + itemstoget.Count().ToString() + " items.");
                    foreach(var i in itemstoget)
                    {
                        m_logger.WriteError(i.BrowsePath);
                    }
                    m_logger.WriteError("Error message: " + ex.ToString());
                    result = itemstoget;
                    return result;
                }
                result = itemstoget;
            }
            return result;
        }

        private bool CheckForExpertProcessRunning(string computername)
        {
            // Remote computers and failed process lookups both count as running. Only a local
            // check that finds no such process returns false.
            if (!ServerComputer.IsLocal)
                return true;

            try
            {
                if (System.Diagnostics.Process.GetProcessesByName("OPC Expert", computername).Count() > 0)
                    return true;
                else
                { return false; }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Creates the item within opc expert hierarchy, the address space and the parent branch object.
        /// </summary>
        /// <param name="ItemID"></param>
        /// <returns></returns>
        internal Resource CreateItem(string ItemID)
        {
            Resource item = null;
            // The ID arrives in client form and is restored before parsing. The hierarchy key is
            // formed again through GetItemID, which applies ReplaceText, so it matches the client
            // form.
            ItemID = RestoreText(ItemID);

            List<string> ItemPath = ParseItemID(ItemID, TheServer.DirectoryPathSeparator);
            // The last path segment becomes the item's browse and display name.
            string itemname = ItemPath?.Last();
            item = CreateItem(TheServer, ItemID, itemname);

            // The private CreateItem always returns an item, so the key comes from GetItemID.
            ExpertHierarchy.Add((item is EItem)
                  ? GetItemID(item as EItem)
                  : GetBranchID(item), item);
            // Also registers the new item with the cache so the address space knows it.
            m_cache.AddItem(GetItemID(item as EItem),this );
            return item;
        }

        private Resource CreateItem(Resource parent, string itemID, string itemname)
        {
            //Create the leaf item
            EItem _leaf = null;
            // The node ID is the Mimic item ID built from the restored path.
            string mimicid = CreateMimicItemID(itemID);
            ReferenceDescription nodedescriptor = new ReferenceDescription()
            {
                NodeId = (new ExpandedNodeId(mimicid)),
                BrowseName = new QualifiedName(itemname),
                DisplayName = new LocalizedText(itemname)
            };

            _leaf = new UAItem(parent, nodedescriptor);

            // Marking the type unknown and the item unvalidated makes AddItems and
            // GetPropertiesFromServer fetch its properties later.
            _leaf.Properties.DataType = typeof(EItem.UnknownType);
            _leaf.Properties.Validated = false;

            return _leaf;
        }

        private string CreateMimicItemID(string itemID)
        {
            string id = null;

            // The prefix is added only when ItemPreID is not blank. For example, prefix "P",
            // separator "->" and ID "A->B" give "P->A->B"; a blank prefix leaves "A->B".
            if (!string.IsNullOrWhiteSpace(Mimic.ItemPreID))
                id = Mimic.ItemPreID + TheServer.DirectoryPathSeparator + itemID;
            else
                id = itemID;

            return id;
        }

        private string CreateMimicBranchID(string itemID)
        {
            string id = null;

            // Unlike the item form, the prefix is always added, so a blank prefix with ID "A"
            // gives "->A".
            id = Mimic.ItemPreID + TheServer.DirectoryPathSeparator + itemID;

            return id;
        }


        private Resource CreateRootMimicResource(CommonInterfaces.Utilities.StartupParams mimic)
        {
            m_logger.WriteMethodLog(true, " CreateMimicResource: server:" + mimic.UAServerUrl + " start id:" + mimic.StartID);

            //Validation
            if (string.IsNullOrEmpty(mimic.UAServerUrl)
                || string.IsNullOrEmpty(mimic.StartID))
                return null;

            Resource r = null;
            int index = 0;

            List<string> existingbranches = null;

            // StartID serves as the node ID, browse name and display name of the root branch.
            string mimicid = mimic.StartID;

            ReferenceDescription mim = new ReferenceDescription()
            {
                NodeId = new ExpandedNodeId(mimicid),
                BrowseName = new QualifiedName(mimicid),
                DisplayName = new LocalizedText(mimicid)
            };

            r = new UABranch(TheServer, mim);
            // Registers the root in the server's branch table under its identifier, alongside the
            // branches the server holds.
            TheServer.Branches.Add(((EBranch)(r as UABranch)).GetIdentifier(), (r as UABranch));

            m_logger.WriteMethodLog(false, " CreateMimicResource: uaserverurl:" + mimic.UAServerUrl + " preid:" + mimic.StartID);

            return r;
        }

        private List<String> ParseItemID(string ID, string separator)
        {
            m_logger.WriteMethodLog(true, "ParseItemID:  itemID:" + ID + ", Separator: " + separator);
            List<String> obj = new List<string>();

            // Splits the ID into path tokens; the checks below then put the computer and server
            // entries in front.
            obj = Resources.InterProcess.DataPool.SplitServerPath(ID, separator);

            // A leading "<-" marks a full network path. For example, ["<-", "Host", "Tag"] on
            // computer "Host" against a UA server ends as ["Datapool", discovery URL, "Host",
            // "Host", "Tag"].
            if (obj.First() == "<-")
            {
                //must be an entire network connection
                obj.RemoveAt(0);
                if (obj.First().ToLower() != ServerComputer.BrowsePath.ToLower())
                {
                    obj.Insert(0, "Entire Network");
                }

                var line = obj.First();
                obj.Insert(0, line);
                if (TheServer is XiServer)
                {
                    obj.Insert(1, XiServer.CreateExpertXiDiscoveryUrl(line));
                }
                else
                {
                    obj.Insert(0, "Datapool");
                    
                    obj.Insert(1, UAServer.CreateExpertUADiscoveryUrl(line));
                }

            }
            else if (obj.First() == separator)
            {
                // A leading separator token is replaced with this computer's browse path.
                obj.RemoveAt(0);
                obj.Insert(0, ServerComputer.BrowsePath);
            }
            else if (obj.First().ToLower() != ServerComputer.BrowsePath.ToLower())
            {
                // A first token naming another computer gets "Entire Network" in front.
                obj.Insert(0, "Entire Network");
            }
            else
            {
                // A path on this computer against a UA server gets "Datapool" in front; Xi servers
                // get nothing added.
                if (TheServer is UAServer)
                {
                    obj.Insert(0, "Datapool");
                }
            }

            m_logger.WriteMethodLog(false, "ParseItemID:  itemID:" + ID + ", Separator: " + separator);
            return obj;
        }

        #endregion


        #region Internal
        public event ServerShutdownEventHandler DeviceShutDownRequest;

        public string Name { get; private set; }

        public bool Initialize(Cache cache)
        {
            // Must run after the constructor and before the other calls. It wires up and connects
            // the server, then loads the ID map. It throws if the device has been disposed, if the
            // server URL is malformed, or if the connection fails.
            m_logger.WriteMethodLog(true, "Initialize");
            List<ResourceInfo> columns = null;
            List<ResourceInfo> datasources = null;

            lock (this)
            {
                if (m_disposed)
                    throw new ObjectDisposedException("Device");

                m_cache = cache;

                // "localhost", in any case, is replaced with this machine's name so the computer
                // resource carries a real host name.
                string host = Mimic.Host.ToLower() == "localhost" ? Environment.MachineName : Mimic.Host;
                ServerComputer = new EComputer((Resource)null, host);
                // The server is built with ServerComputer as its parent, so the computer must
                // exist first.
                m_theserver = CreateServer();
                ServerComputer.Servers.Add(m_theserver);
                // The handler is attached before Connect, so ServerState changes raised during the
                // connection attempt already reach StateChange.
                m_theserver.PropertyChanged += ExpertServer_PropertyChanged;
                m_theserver.ReconnectTime = Resources.InterProcess.ExpertConfiguration.ServerOptions.ReconnectSeconds;
                m_theserver.ServerRespondRate = Resources.InterProcess.ExpertConfiguration.ServerOptions.KeepAliveTime;
                m_theserver.ResubscribeOnConnect = true;
                m_theserver.ServerSleepRate = Resources.InterProcess.ExpertConfiguration.ServerOptions.KeepAliveTime;
                m_theserver.AutoMonitorServer = Resources.InterProcess.ExpertConfiguration.ServerOptions.MonitorComDataSourceConnection;
                m_theserver.bReconnectFailtoAdd = Resources.InterProcess.ExpertConfiguration.ServerOptions.ReconnectFailtoAdd;

                // Loads the UA client configuration before connecting, along with the configured
                // browse type.
                string configurationfile = GetUAConfigurationFilePath();
                (m_theserver as UAServer).LoadConfigurationFile(configurationfile);
                (m_theserver as UAServer).BrowseType = Resources.InterProcess.ExpertConfiguration.Options.UAServerBrowseType;

                ServerComputer.State = EComputer.ComputerState.Running;
                Name = "ExpertDevice." + ServerComputer.UserFriendlyName;

                // Connect is tried only when the server's port is open. With a closed port, the
                // code goes straight to the connected check below, which throws.
                bool portopen = ServerComputer.CheckPort(new Uri(m_theserver.Url).Port);
                if (portopen)
                {
                    try
                    {
                        m_theserver.Connect();
                    }
                    catch (Exception e)
                    {
                        m_logger.WriteError("Could not establish a connection to the Expert server: " + e.ToString());
                        // One queued resource message is removed before the exception is passed
                        // on.
                        if (m_theserver.ResourceInfo.Count > 0)
                            m_theserver.ResourceInfo.Dequeue();
                        throw e;
                    }
                }

                if (!m_theserver.Connected)
                {
                    m_logger.WriteError("Connection limit reached, killing the COM server...");
                    throw new ConnectFailedException("OPC Expert is not running or the Data source server is not initialized");
                }

                // The separator is fixed to "->" only after connecting and is pushed to the cache.
                // The ID helpers read it from the server from then on.
                string separator = "->";
                m_theserver.DirectoryPathSeparator = separator;
                cache.SetSeparator(m_theserver.DirectoryPathSeparator);
                cache.InitializesimulationDevice();

                // The map file sits in a Settings folder in the parent of the executable
                // directory, and is named after the registry's server name plus " Item ID
                // Map.csv".
                string settingsdirectory = Path.GetDirectoryName(Path.Combine(ExcecutableDirectory, "..\\"));
                settingsdirectory = Path.Combine(settingsdirectory, "Settings");
                string mapfilename = RegistrySettings[ServerInstallationKeys.ServerName] + " Item ID Map.csv";
                string mapfile = Path.Combine(settingsdirectory, mapfilename);

                try
                {
                    // An empty map file is created if none exists, so that loading has a file to
                    // read. Failures to create it are ignored.
                    if (!File.Exists(mapfile))
                        File.Create(mapfile).Close();
                }
                catch (Exception)
                { }

                // Only the replacement rules are kept; the column and data source lists are
                // discarded.
                TextReplacements = Excelxml.GetTextReplacements(out columns, out datasources, mapfile, m_theserver.DirectoryPathSeparator);
                m_initialized = m_theserver.Connected;
            }

            m_logger.WriteMethodLog(false, " Initialize");
            return true;
        }

        private string GetUAConfigurationFilePath()
        {
            // Points to "OPC Expert UA Server.xml" in a folder of that name under the parent of
            // the Expert location.
            string path = Path.Combine(Directory.GetParent(Cache.ExpertLocation).FullName, "OPC Expert UA Server", "OPC Expert UA Server.xml");
            return path;
        }

        private EServer CreateServer()
        {
            EServer server = null;
            Uri serveruri;

            // The Mimic URL must be a well-formed absolute URI, or a ResultIDException with E_FAIL
            // is thrown. It becomes the only discovery URL of the UA server.
            if (Uri.IsWellFormedUriString(Mimic.UAServerUrl, UriKind.Absolute))
                serveruri = new Uri(Mimic.UAServerUrl);
            else
                throw new ResultIDException(ResultID.E_FAIL, "The Server url is not in the specified format.  Check the localserver32 registry key for the proper start arguments. Url:" + Mimic.UAServerUrl);

            ApplicationDescription description = new ApplicationDescription()
            {
                DiscoveryUrls = new StringCollection() { serveruri.ToString() },
                ApplicationName = new LocalizedText("UA Server")
            };

            server = new UAServer(ServerComputer, description);
            return server;
        }

        private bool CheckForExpertService()
        {
            ServiceController service = null;

            try
            {
                m_logger.WriteInfo("Checking for service installation...");
                // Any failure while listing services is treated as "not installed".
                service = ServiceController.GetServices().Where(s => s.ServiceName == EComputer.ExpertServiceName).FirstOrDefault();
            }
            catch
            {
                return false;
            }

            if (service == null)
            {
                m_logger.WriteInfo("Service is not installed");
                return false;
            }

            m_logger.WriteInfo("Service is installed");
            return true;
        }

        private void ExpertComputer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NetworkGood":
                    {
                        m_logger.WriteInfo("NetworkGood");
                        ChangeComputerState(sender as EComputer);
                        break;
                    }
                case "NoNetwork":
                    {
                        // The computer is marked ResolveFailed before the shared handler runs, so
                        // the handler takes the stop path.
                        m_logger.WriteInfo("NoNetwork");
                        (sender as EComputer).State = EComputer.ComputerState.ResolveFailed;
                        ChangeComputerState(sender as EComputer);
                        break;
                    }
            }
        }

        private void ChangeComputerState(EComputer Computer)
        {
            m_logger.WriteInfo("Computer State is: " + Computer.State);
            switch (Computer.State)
            {
                case (EComputer.ComputerState.ResolveFailed):
                    {
                        // Every server not already stopped is stopped on its own background
                        // thread, so the event source is not blocked and the process can exit
                        // without waiting.
                        foreach (EServer sServer in Computer.Servers)
                        {
                            m_logger.WriteInfo(sServer.State.ToString());
                            if (sServer.State != EServer.ServerState.ServerStop)
                            {
                                m_logger.WriteError("16051204 - Stop the monitoring");
                                Thread t = new Thread(() => StopMonitoringServer(sServer));
                                t.IsBackground = true;
                                t.Start();
                            }
                        }
                        break;
                    }
                case (EComputer.ComputerState.NetworkGood):
                    {
                        break;
                    }
                case (EComputer.ComputerState.Running):
                    {
                        foreach (EServer sServer in Computer.Servers)
                        {
                            m_logger.WriteInfo("Server State : " + sServer.State);

                            // Each thread captures its own server reference.
                            var tempServer = sServer;

                            // A reconnect thread starts only while items are queued for addition,
                            // since replaying them needs a connection.
                            if (itemsqueuedforaddition.Count > 0)
                            {
                                Thread t = new Thread(() => ReconnectThread(tempServer, tempServer.ReconnectTime));
                                t.IsBackground = true;
                                t.Start();
                            }
                        }
                        break;
                    }
            }
        }

        private void StopMonitoringServer(EServer serv)
        {
            // The state is set to stopped first. Forced updates then reach the DA clients before
            // monitoring ends and the server disconnects.
            serv.State = EServer.ServerState.ServerStop;
            ForceSubscriptionUpdate();
            serv.StopMonitoring();
            m_logger.WriteWarning("Server monitoring stopped");
            serv.Disconnect();
            m_logger.WriteWarning("Server disconnected");
        }

        public void LoadCacheItems(List<xmlComputer> items)
        {
        }

        /// <summary>
        /// Loads the configuration file to look at module specific settings and relevant directories.
        /// </summary>
        private static void LoadConfigurationFile(LogTracker logger)
        {
            //Load the Configuration File once across all sytem resources
            lock (configfilelock)
            {
                logger.WriteMethodLog(true, " OpenConfigurationFile");

                // Runs only while the shared configuration is not initialized, so the file and the
                // registry are read once per process.
                if (!Resources.InterProcess.ExpertConfiguration.HasInitialized(logger))
                {
                    try
                    {
                        // the parent directory is used so that
                        // the configuration file is available to the service layer
                        string installdirectory = Directory.GetParent(ExcecutableDirectory).FullName;
                        string configurationfile = Path.Combine(installdirectory, "Settings", "Expert Configuration.xml");

                        // Load errors are swallowed. LoadSettings then sees the configuration
                        // still uninitialized and returns false without reading the registry.
                        Resources.InterProcess.ExpertConfiguration.LoadFromFile(logger, configurationfile);
                    }
                    catch (Exception)
                    { }

                    LoadSettings(logger);
                }

                logger.WriteMethodLog(false, " OpenConfigurationFile");
            }
        }

        /// <summary>
        /// A basic configuration file layout
        /// </summary>
        /// <param name="slocation"></param>
        private static void CreateHostedFile(string slocation)
        {
            // Writes a minimal three-line XML configuration to the given location with ".config"
            // appended, overwriting any existing file.
            StringBuilder s = new StringBuilder();
            s.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            s.AppendLine("<configuration>");
            s.AppendLine("</configuration>");
            File.WriteAllText(slocation + ".config", s.ToString());
        }

        private static bool LoadSettings(LogTracker logger)
        {
            logger.WriteMethodLog(true, " LoadSettings");

            if (!Resources.InterProcess.ExpertConfiguration.HasInitialized(logger))
            {
                Console.WriteLine("Could not find configuration file");

                return false;
            }

            // Requires m_guid to be set already; the registry values are logged key by key.
            RegistrySettings = ReadRegistrySettings(m_guid);
            logger.WriteInfo("Settings read from registry for the guid: " + m_guid);
            foreach(var key in RegistrySettings)
            {
                logger.WriteInfo("Key: " + key.Key + " Value:" + key.Value);
            }
            // The reconnect URL stands in when the primary URL is empty, so that the host can be
            // logged.
            var priurl = RegistrySettings[ServerInstallationKeys.ServerPrimaryUrl];
            if (string.IsNullOrEmpty(priurl))
                priurl = RegistrySettings[ServerInstallationKeys.ServerReconnectUrl];
            logger.WriteInfo("Settings found in config file:");
            logger.WriteInfo("Server Host: " + (new Uri(priurl))?.Host);
            logger.WriteInfo("serverurl " + priurl);
            logger.WriteInfo("LoggingLevel " + Resources.InterProcess.ExpertConfiguration.ServerOptions.LoggingLevel);
            logger.WriteInfo("ComServerConnection " + Resources.InterProcess.ExpertConfiguration.ServerOptions.ComServerConnection);
            logger.WriteInfo("MonitorComDataSourceConnection " + Resources.InterProcess.ExpertConfiguration.ServerOptions.MonitorComDataSourceConnection);
            logger.WriteInfo("TreatDeviceReadAsCacheRead " + Resources.InterProcess.ExpertConfiguration.ServerOptions.TreatDeviceReadAsCacheRead);
            logger.WriteInfo("PollItemsOnAdd " + Resources.InterProcess.ExpertConfiguration.ServerOptions.PollItemsOnAdd);
            logger.WriteInfo("GetPropertiesOnUknownBrowse " + Resources.InterProcess.ExpertConfiguration.ServerOptions.GetPropertiesOnUknownBrowse);
            logger.WriteInfo("LastContactConnectionTimeout " + Resources.InterProcess.ExpertConfiguration.ServerOptions.LastContactConnectionTimeout);
            logger.WriteInfo("DisconnectWhenCallbackFail " + Resources.InterProcess.ExpertConfiguration.ServerOptions.DisconnectWhenCallbackFail);
            logger.WriteInfo("CallbackFailAttempts " + Resources.InterProcess.ExpertConfiguration.ServerOptions.CallbackFailAttempts);
            // The configured level is applied to both the instance logger and the static trace
            // logger.
            var level = Resources.InterProcess.ExpertConfiguration.ServerOptions.LoggingLevel;
            logger.ChangeLoggingLevel(level);
            LogTrace.ChangeLoggingLevel(level);

            logger.WriteMethodLog(false, " LoadSettings");
            return true;

        }

        /// <summary>
        /// Reads the install arguments of the server identified by the guid.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private static Dictionary<ServerInstallationKeys,string> ReadRegistrySettings(string guid)
        {
            // An empty or null GUID throws ArgumentNullException, and the Guid constructor throws
            // a FormatException for a malformed one.
            if (string.IsNullOrEmpty(guid))
                throw new ArgumentNullException("guid", "Unable to read registry settings.  The GUID was null.");
            var guidd = new Guid(guid);
            var keys = EComputer.GetServerInstallArguments(guidd);
            return keys;
        }

        private bool CheckForSecurity(List<ServiceEndpoint> endpoints)
        {
            // Returns true as soon as any endpoint with a named pipe, TCP, WS HTTP or basic HTTP
            // binding has a security mode other than None. Other binding types are ignored, and an
            // empty list gives false.
            foreach (var endpoint in endpoints)
            {
                if (endpoint.Binding is NetNamedPipeBinding)
                {
                    if ((endpoint.Binding as NetNamedPipeBinding).Security.Mode != NetNamedPipeSecurityMode.None)
                        return true;
                }
                else if (endpoint.Binding is NetTcpBinding)
                {
                    if ((endpoint.Binding as NetTcpBinding).Security.Mode != SecurityMode.None)
                        return true;
                }
                else if (endpoint.Binding is WSHttpBinding)
                {
                    if ((endpoint.Binding as WSHttpBinding).Security.Mode != SecurityMode.None)
                        return true;
                }
                else if (endpoint.Binding is BasicHttpBinding)
                {
                    if ((endpoint.Binding as BasicHttpBinding).Security.Mode != BasicHttpSecurityMode.None)
                        return true;
                }
            }

            return false;
        }

        private void ExpertServer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // While Dispose is running, events raised as the server connection is torn down are
            // ignored.
            if (m_disposing)
            {
                //All servers are propertychanged events are cleared when the subscription manager is disposed
                //this event gets called when the references are severed, but has no effect on the current state.
                return;
            }

            switch (e.PropertyName)
            {
                case "SubscriptionUpdate":
                    {
                        // For this property the sender is the list of updated items, not the
                        // server.
                        foreach (EItem ExpertItem in (sender as List<EItem>))
                        {
                            // Diagnostic items have no hierarchy original to update.
                            if (ExpertItem is DiagnosticItem)
                            {
                                continue;
                            }

                            // The original is found by the same client-facing key, so reads by ID
                            // without a handle see the latest value.
                            EItem lastSubscriptionItem = GetOriginalResource(ExpertItem) as EItem;

                            if (lastSubscriptionItem != null)
                            {
                                // Copies value, quality, timestamp, result ID and data type from
                                // the subscription copy onto the original.
                                lastSubscriptionItem.Properties.Value = ExpertItem.Properties.Value;
                                lastSubscriptionItem.Properties.SetQuality(ExpertItem.Properties.GetQuality());
                                lastSubscriptionItem.Properties.SourceTimestamp = ExpertItem.Properties.SourceTimestamp;
                                lastSubscriptionItem.Properties.ResultID = ExpertItem.Properties.ResultID;
                                lastSubscriptionItem.Properties.DataType = ExpertItem.Properties.DataType;
                            }
                        }

                        break;
                    }
                case "ServerState":
                    {
                        StateChange();
                        break;
                    }
            }
        }

        private void StateChange()
        {
            m_logger.WriteInfo("ServerStateChange:" + m_theserver.State);
            Console.WriteLine("Server state changed to: " + m_theserver.State);
            switch (m_theserver.State)
            {
                case (EServer.ServerState.Synchronous):
                case (EServer.ServerState.Asynchronous):

                    // Entering a connected state rebinds DA subscriptions to the server
                    // subscriptions that now exist.
                    UpdateSubscriptionReferences();

                    break;
                case (EServer.ServerState.Reconnecting):
                    {
                        break;
                    }
                case (EServer.ServerState.ServerStop):
                    {
                        // A stop or a disconnect forces updates on every DA subscription.
                        ForceSubscriptionUpdate();
                        break;
                    }
                case (EServer.ServerState.PartialDisconnect):
                    {
                        break;
                    }
                case (EServer.ServerState.Disconnected):
                    {
                        ForceSubscriptionUpdate();
                        break;
                    }
                case (EServer.ServerState.Fail):
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// This forces all subscriptions to be updated, forces the opc client to throw an exception and disconnect.
        /// The client app should reconnect automatically and reaquire it's server and items.
        /// </summary>
        private void ServerStateReconnectCheck()
        {
            // Runs the reconnect loop on the calling thread, so this method blocks until the
            // server reconnects or reconnecting is cancelled.
            ForceSubscriptionUpdate();

            try
            {
                m_theserver.StopMonitoring();
                m_theserver.Disconnect();
            }
            catch (Exception)
            { }

            ReconnectThread(m_theserver, m_theserver.ReconnectTime);
        }

        private void ForceSubscriptionUpdate()
        {
            lock (subscriptions)
            {
                // Calls Update with 0 on each DA subscription at its current rate. The lock keeps
                // the set from changing during the loop.
                foreach (Subscription DAsubs in subscriptions.Keys)
                {
                    DAsubs.Update(0, DAsubs.GetState().UpdateRate);
                }
            }
        }

        /// <summary>
        /// Reconnection thread for the server - will try to reconnect once the service is running again
        /// MalFormedMessage will be thrown through http sometimes when the data capture is invalidated - not sure
        /// why but it does nothing to the communications and doesn't cause any exception.  It is just logged.
        /// </summary>
        /// <param name="rServer"></param>
        /// <param name="iTimeout"></param>
        private void ReconnectThread(EServer rServer, int iTimeout)
        {
            // The IsReconnecting flag doubles as a cancel signal: clearing it from elsewhere ends
            // the loop during any countdown.
            rServer.IsReconnecting = true;
            //unassigned app callback - give the app time to do something
            Thread.Sleep(5000);
            while (ServerComputer.State != EComputer.ComputerState.Running)
                Thread.Sleep(1000);
            while (!rServer.Connected)
            {
                // Counts down one second per step before each attempt. For example, a timeout of
                // 10 waits up to ten seconds.
                for (int i = iTimeout; i > 0; i--)
                {
                    if (!rServer.IsReconnecting)
                    {
                        rServer.IsReconnecting = false;
                        return;
                    }
                    Thread.Sleep(1000);
                }
                try
                {
                    // Connection errors are logged and the loop continues. After a failure, all
                    // queued server messages are logged and discarded.
                    rServer.Connect();
                }
                catch (Exception e)
                {
                    m_logger.WriteError("Server reconnection failed: " + e.Message);
                }

                if (!rServer.Connected)
                {
                    m_logger.WriteError("Server reconnection failed: ");
                    while (rServer.ResourceInfo.Count > 0)
                    {
                        m_logger.WriteError("Server error:" + rServer.ResourceInfo.Dequeue().Description);
                    }
                }

                // The first wait uses the timeout passed in; every later wait uses the server's
                // current ReconnectTime.
                iTimeout = rServer.ReconnectTime;
            }
            if (rServer.Connected)
            {
                // Once connected, stale subscription mappings are rebound before the queued items
                // are replayed into them.
                UpdateSubscriptionReferences();

                m_logger.WriteError("Server reconnection Succeeded");
                while (rServer.ResourceInfo.Count > 0)
                {
                    ResourceInfo m = null;
                    // Guards against the queue being emptied by another thread between the Count
                    // check and Dequeue.
                    try
                    {
                        m = rServer.ResourceInfo.Dequeue();
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    m_logger.WriteError("Server Message:" + m?.Description);
                }

                // The device lock is taken before the queue lock, in the order AddItems takes them.
                lock (this)
                lock (itemsqueuedforaddition)
                {
                    // Replays every queued addition with its subscription, then clears the queue
                    // so the items are not added twice.
                    if (itemsqueuedforaddition.Count > 0)
                    {
                        foreach (var kv in itemsqueuedforaddition)
                        {
                            AddItems(kv.Key, kv.Value);
                        }

                        //clearing added items
                        itemsqueuedforaddition.Clear();
                    }
                }
            }
            // Always runs on exit, cancelled or connected, so a new reconnect can start later.
            rServer.BState = Resource.BaseState.None;
            rServer.IsReconnecting = false;
        }

        public bool IsKnownItem(string itemID)
        {
            m_logger.WriteMethodLog(true, " IsKnownItem");
            bool isknowitem = false;

            // An ID is known only if it maps to an item in the shared hierarchy; branches do not
            // count.
            if (GetOriginalItemFromPath(itemID) != null)
                isknowitem = true;
            else
                isknowitem = false;

            m_logger.WriteMethodLog(false, " IsKnownItem");
            return isknowitem;
        }

        public bool IsKnownBranch(string path)
        {
            m_logger.WriteMethodLog(true, " IsKnownBranch: " + path);

            // An empty or null path is never a known branch. Otherwise the path must map to a
            // branch in the hierarchy.
            if (path == null || path.Length == 0)
                return false;

            m_logger.WriteMethodLog(false, " IsKnownBranch" + path);

            Resource r;
            ExpertHierarchy.TryGetValue(path, out r);

            return (r is EBranch);
        }

        public ItemPropertyCollection GetAvailableProperties(string itemID, bool returnValues)
        {
            m_logger.WriteMethodLog(true, " GetAvailableProperties: " + itemID);

            lock (this)
            {
                EItem Item = GetOriginalItemFromPath(itemID);
                if (Item == null)
                    return new ItemPropertyCollection(new ItemIdentifier(itemID), ResultID.Da.E_INVALID_ITEM_NAME);

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                list.Add(Property.DATATYPE);
                list.Add(Property.VALUE);
                list.Add(Property.QUALITY);
                list.Add(Property.TIMESTAMP);
                list.Add(Property.ACCESSRIGHTS);
                list.Add(Property.SCANRATE);
                list.Add(Property.EUTYPE);
                list.Add(Property.EUINFO);
                // The three value-range properties are listed only for DateTime and decimal items;
                // every item gets the eight standard ones.
                if(Item.Properties.DataType == typeof(DateTime) || Item.Properties.DataType == typeof(decimal))
                {
                    list.Add(Property.MINIMUM_VALUE);
                    list.Add(Property.MAXIMUM_VALUE);
                    list.Add(Property.VALUE_PRECISION);
                }
                m_logger.WriteMethodLog(false, " GetAvailableProperties: " + itemID);
                // Hands the list to the overload that reads or validates each property.
                return GetAvailableProperties(itemID, (PropertyID[])list.ToArray(typeof(PropertyID)), returnValues);
            }
        }

        public ItemPropertyCollection GetAvailableProperties(string itemID, PropertyID[] propertyIDs, bool returnValues)
        {
            m_logger.WriteMethodLog(true, " GetAvailableProperties: " + itemID
                + " - Properties to return: " + propertyIDs.Count());

            lock (this)
            {
                // The collection starts as S_OK and is lowered to S_FALSE when any single property
                // fails. An unknown item gives E_INVALID_ITEM_NAME and no properties.
                ItemPropertyCollection properties = new ItemPropertyCollection();
                properties.ItemName = itemID;
                properties.ItemPath = null;
                properties.ResultID = Opc.ResultID.S_OK;
                properties.DiagnosticInfo = null;

                EItem Item = GetOriginalItemFromPath(itemID);
                if (Item == null)
                {
                    properties.ResultID = Opc.ResultID.Da.E_INVALID_ITEM_NAME;
                    return properties;
                }

                foreach (PropertyID ID in propertyIDs)
                {
                    ItemProperty property = new ItemProperty();

                    property.ID = ID;

                    // With values requested, each property is read and its value is kept only if
                    // the read succeeded. Otherwise the code is only checked, using read-write
                    // access.
                    if (returnValues)
                    {
                        ItemValueResult result = ReadProperty(Item, ID);

                        if (result.ResultID.Succeeded())
                        {
                            property.Value = result.Value;
                        }

                        property.ResultID = result.ResultID;
                        property.DiagnosticInfo = result.DiagnosticInfo;
                    }
                    else
                    {
                        property.ResultID = ValidatePropertyID(Item, ID, accessRights.readWritable);
                    }

                    if (property.ResultID.Failed())
                    {
                        properties.ResultID = ResultID.S_FALSE;
                    }
                    else
                    {
                        // look up meta-data.
                        PropertyDescription info = PropertyDescription.Find(ID);

                        // Name and type are filled in from the DA property catalog, when it knows
                        // the ID.
                        if (info != null)
                        {
                            property.Description = info.Name;
                            property.DataType = info.Type;
                        }

                        // all engineering unit properties use the property id as the item
                        // name and the item path is set to null. this makes it easier for
                        // the client to distinquish between them.
                        if (ID.Code >= ENGINEERINGUINTS && ID.Code <= TIMEZONE)
                        {
                            // Engineering-unit properties get the item ID plus the code as their
                            // own name. For example, "Tag1" and code 102 give "Tag1:102".
                            property.ItemName = itemID + ":" + ID.Code;
                            property.ItemPath = null;
                        }
                    }

                    // add property.
                    properties.Add(property);
                }

                m_logger.WriteMethodLog(false, " GetAvailableProperties: " + itemID
                + " - Properties to return: " + propertyIDs.Count());

                return properties;
            }
        }

        /// <summary>
        /// This needs accept a client handle to return results to the correlate with subscription items added
        /// </summary>
        /// <param name="sub"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<Opc.Da.ItemResult> AddItems(Subscription sub, List<SubscriptionItem> items)
        {
            m_logger.WriteMethodLog(true, " AddItems");

            lock (this)
            {
                List<EItem> DeviceItems = new List<EItem>();
                // One result is pre-made per request in request order, so indexes line up with
                // items from here on.
                var results = new List<Opc.Da.ItemResult>(items.Count);
                foreach (SubscriptionItem daitem in items)
                {
                    Opc.Da.ItemResult DaItemResult = new Opc.Da.ItemResult(new ItemIdentifier(daitem.ItemID));
                    results.Add(DaItemResult);
                }

                //Put in disconnected state:
                if (!m_theserver.Connected)
                {
                    // While disconnected, nothing is sent to the server: each request is checked,
                    // and the valid ones are queued per subscription for ReconnectThread.
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i].ItemID == null ||
                            items[i].ItemID.Length == 0 ||
                            !IsValidPath(items[i].ItemID))
                        {
                            // A missing ID or one not starting with "<-" fails immediately with an
                            // error code.
                            results[i].ResultID = new ResultID(unchecked((int)0xC0040008));
                            continue;
                        }

                        var foriginal = GetOriginalItemFromPath(items[i].ItemID);

                        if (foriginal == null)
                        {
                            // An ID not found in the hierarchy gets a different error code and is
                            // not queued.
                            results[i].ResultID = new ResultID(unchecked((int)0xC0040007));
                        }
                        else
                        {
                            // The client is told the add succeeded; the item is added for real
                            // when the connection returns.
                            lock (itemsqueuedforaddition)
                            {
                                List<SubscriptionItem> list;

                                if (!itemsqueuedforaddition.TryGetValue(sub, out list))
                                    itemsqueuedforaddition.Add(sub, new List<SubscriptionItem>() { items[i] });
                                else
                                    itemsqueuedforaddition[sub].Add(items[i]);
                            }
                            //...queue the item for addition when connection is re-established and return the client the is connected.
                            results[i].ResultID = ResultID.S_OK;
                        }
                    }

                    return results;
                }

                // Creates the server subscription on the first add to a DA subscription.
                ISubscription ExpertSubscription = GetSubscription(sub, true);

                var MonitoredItems = new List<EItem>();
                var itemstopoll = new List<EItem>();
                var itemstogetproperties = new List<EItem>();
                //Create the new items for the expert list

                DeviceItems = CreateItemsFromDaItems(items);

                for (int daitem = 0; daitem < DeviceItems.Count; daitem++)
                {
                    if (DeviceItems[daitem] == null)
                    {
                        results[daitem].ResultID = new ResultID(unchecked((int)0xC0040007));
                        continue;
                    }

                    // A requested item that is active is marked S_OK now and collected for
                    // enabling; inactive ones keep the default result until checked below.
                    if (items[daitem].Active)
                    {
                        MonitoredItems.Add(DeviceItems[daitem]);
                        results[daitem].ResultID = ResultID.S_OK;
                    }
                }

                // Removing the nulls shifts positions, so positions keeps each remaining item's
                // place in the request for the results and items lists in the loop below.
                var positions = Enumerable.Range(0, DeviceItems.Count).Where(i => DeviceItems[i] != null).ToList();
                // For example, requests [A, unknown, C] give positions [0, 2]. After the nulls are
                // removed, DeviceItems[1] is C, and its result goes to results[2].
                DeviceItems.RemoveAll(e => e == null);

                // Returns early if no request resolved to an item.
                if (DeviceItems.Count == 0)
                {
                    return results;
                }

                // Adds the items to the server subscription; the checks below use each item's own
                // Active flag after that add.
                ExpertSubscription.AddItems(DeviceItems);

                for (int daitem = 0; daitem < DeviceItems.Count; daitem++)
                {
                    if (DeviceItems[daitem].Active)
                    {
                        results[positions[daitem]].ResultID = ResultID.S_OK;
                        // Items of unknown type get both a property fetch and a poll. Items of
                        // known type with a null or empty value get only a poll.
                        if (DeviceItems[daitem].Properties.DataType == null ||
                            DeviceItems[daitem].Properties.DataType == typeof(EItem.UnknownType))
                        {
                            itemstogetproperties.Add(DeviceItems[daitem]);
                            itemstopoll.Add(DeviceItems[daitem]);
                        }
                        else if (DeviceItems[daitem].Properties.Value == null ||
                                 string.IsNullOrEmpty((DeviceItems[daitem].Properties.Value).ToString()))
                        {
                            itemstopoll.Add(DeviceItems[daitem]);
                        }
                    }
                    else
                    {
                        // An item left inactive takes its error from its first queued resource
                        // message, or a default error code. Its per-handle copy and its place in
                        // the enable list are dropped.
                        if (DeviceItems[daitem].ResourceInfo.Count > 0)
                        {
                            ResourceInfo info = DeviceItems[daitem].ResourceInfo.Dequeue();
                            results[positions[daitem]].ResultID = new ResultID(info.ErrorCode);
                            results[positions[daitem]].DiagnosticInfo = info.Description;
                        }
                        else
                            results[positions[daitem]].ResultID = new ResultID(unchecked((int)0xC0040008));
                        ExpertSubscriptionItems.Remove((int)items[positions[daitem]].ServerHandle);
                        MonitoredItems.Remove(DeviceItems[daitem]);
                    }
                }

                // When polling on add is on, properties are not fetched separately; the poll is
                // used to learn types.
                if (Resources.InterProcess.ExpertConfiguration.ServerOptions.PollItemsOnAdd)
                {
                    m_theserver.ReadItems(itemstopoll);
                    foreach (var item in itemstopoll)
                    {
                        if (item.Properties.DataType != null && item.Properties.DataType != typeof(EItem.UnknownType))
                        {
                            GetOriginalItemFromPath(GetItemID(item))?.SetProperties(item.Properties);
                            m_cache.UpdateItemDatatype(GetItemID(item), item.Properties.DataType);
                            continue;
                        }

                        if (item.Properties.Value != null)
                        {
                            if (item.Properties.Value is string && string.IsNullOrEmpty(item.Properties.Value as string))
                                continue;

                            // A type still unknown after the poll is taken from the value's
                            // runtime type, so a value of 3.5 makes the item a double. Empty
                            // strings are skipped.
                            item.Properties.DataType = item.Properties.Value.GetType();

                            GetOriginalItemFromPath(GetItemID(item))?.SetProperties(item.Properties);
                            m_cache.UpdateItemDatatype(GetItemID(item), item.Properties.DataType);
                        }
                    }
                }
                else if (itemstogetproperties.Count > 0 && Resources.InterProcess.ExpertConfiguration.ServerOptions.GetPropertiesOnUknownBrowse)
                {
                    // Otherwise, properties are fetched for items of unknown type, if the option
                    // for that is on, and then copied onto the originals.
                    GetPropertiesFromServer(itemstogetproperties.Cast<Resource>().ToList());

                    foreach (var item in itemstogetproperties)
                    {
                        GetOriginalItemFromPath(GetItemID(item))?.SetProperties(item.Properties);
                        if (item.Properties.DataType != null && item.Properties.DataType != typeof(EItem.UnknownType))
                            m_cache.UpdateItemDatatype(GetItemID(item), item.Properties.DataType);
                    }
                }

                // Only active items that passed the checks are enabled on the server subscription.
                if (MonitoredItems.Count > 0)
                    ExpertSubscription.EnableItems(MonitoredItems, true);

                m_logger.WriteMethodLog(false, " AddItems");
                return results;
            }
        }

        private List<EItem> CreateItemsFromDaItems(List<SubscriptionItem> items)
        {
            m_logger.WriteMethodLog(true, " CreateItemsFromDaItems");

            // Turns DA requests into per-handle item copies, one entry per request in order, with
            // null where the ID is not in the hierarchy. Each ServerHandle must be a boxed int.
            List<EItem> Items = new List<EItem>();

            foreach (SubscriptionItem DaItem in items)
            {
                EItem  originalitem  = GetOriginalItemFromPath(DaItem.ItemID);

                if(originalitem == null)
                { 
                    Items.Add(null);
                    continue;
                }

                EItem ExpertItem;
                // An existing copy for the handle is reused, so re-adding the same handle does not
                // create a second copy.
                ExpertSubscriptionItems.TryGetValue((int)DaItem.ServerHandle, out ExpertItem);

                if (ExpertItem != null)
                {
                    Items.Add(ExpertItem);
                }
                else
                {
                    m_logger.WriteMethodLog(true, " GetCopyOfOriginal: " + originalitem.UserFriendlyName);

                    ExpertItem = GetCopyOfOriginal(originalitem);

                    m_logger.WriteMethodLog(false, " GetCopyOfOriginal: " + originalitem.UserFriendlyName);

                    // The copy carries its server handle in Tag and is registered in
                    // ExpertSubscriptionItems under that handle.
                    ExpertItem.Tag = DaItem.ServerHandle;
                    ExpertSubscriptionItems.Add((int)DaItem.ServerHandle, ExpertItem);
                    Items.Add(ExpertItem);
                }
            }

            m_logger.WriteMethodLog(false, " CreateItemsFromDaItems");

            return Items;
        }

        /// <summary>
        /// returns a copy of the existing item - this is from the cache
        /// </summary>
        /// <returns></returns>
        private static EItem GetCopyOfOriginal(EItem itemtocopy)
        {
            // Builds a new item on the same parent that mirrors the original, so subscriptions and
            // writes work on their own object and not on the shared original. Items that are
            // neither UA nor Xi give null.
            EItem _item = null;

            if (itemtocopy is UAItem)
            {             
                ReferenceDescription rd = 
                    new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId((itemtocopy as UAItem).Item.NodeId.ToString()),
                        BrowseName = new QualifiedName(itemtocopy.UserFriendlyName),
                        DisplayName = new LocalizedText(itemtocopy.UserFriendlyName)
                    };

                _item = new UAItem(itemtocopy.Parent, rd);

                // The UA copy gets its own properties object built from the original's.
                _item.SetProperties(new ItemProperties(itemtocopy.Properties));

                // An unknown type marks the copy unvalidated, so it qualifies for a later property
                // fetch.
                if
                (
                    itemtocopy.Properties.DataType == null
                    || _item.Properties.DataType == typeof(EItem.UnknownType)
                )
                {
                    _item.Properties.Validated = false;
                }
            }
            else if(itemtocopy is XiItem)
            {
                // The Xi copy is described as a readable leaf, with writability taken from the
                // original and string as its type when the type is unknown.
                Xi.Contracts.Data.ObjectAttributes attributes = new Xi.Contracts.Data.ObjectAttributes();
                attributes.IsLeaf = true;
                attributes.IsReadable = true;
                attributes.IsWritable = itemtocopy.Properties.Writeable;

                if (itemtocopy.Properties.DataType == null || itemtocopy.Properties.DataType == typeof(EItem.UnknownType))
                    attributes.DataTypeId = new Xi.Contracts.Data.TypeId(typeof(string));
                else
                    attributes.DataTypeId = new Xi.Contracts.Data.TypeId(itemtocopy.Properties.DataType);

                attributes.Name = itemtocopy.UserFriendlyName;
                attributes.Description = itemtocopy.Properties.Description;
                attributes.Roles = new List<Xi.Contracts.Data.TypeId>();
                // The fastest scan rate is set to a fixed 10.
                attributes.FastestScanRate = 10;
                attributes.Roles.Add(Xi.Contracts.Constants.ObjectRoleIds.OpcLeafRoleId);
                attributes.InstanceId = (itemtocopy as XiItem).GetInstanceID();
                _item = new XiItem(itemtocopy.Parent, attributes);
            }
            return _item;
        }

        private bool IsValidPath(string path)
        {
            m_logger.WriteMethodLog(true, " IsValidPath: " + path);

            // Only IDs starting with the "<-" network marker count as valid.
            bool valid = false;

            if (path == null || path.Length == 0)
                valid = false;

            if (path.StartsWith("<-"))
                valid = true;

            m_logger.WriteMethodLog(false, " IsValidPath: " + path + "return: " + valid);

            return valid;
        }

        public void RemoveItems(Subscription sub, List<SubscriptionItem> items)
        {
            //REMOVE THE ITEM FROM THE CLIENT's ITEM QUEUE (IF ANY)
            if (!m_theserver.Connected)
            {
                // While disconnected, removal only edits the queue for this subscription: the
                // listed items are taken out, and the subscription's entry is dropped once it is
                // empty.
                lock (itemsqueuedforaddition)
                {
                    if (itemsqueuedforaddition.Count > 0)
                    {
                        if (itemsqueuedforaddition.ContainsKey(sub))
                        {
                            m_logger.WriteInfo("Removing items from queue:");
                            foreach (var i in items)
                            {
                                m_logger.WriteInfo(i.ItemID);
                            }
                            // Except compares the SubscriptionItem objects by equality, so only
                            // the same objects, or ones equal to them, are removed.
                            itemsqueuedforaddition[sub] = itemsqueuedforaddition[sub].Except(items).ToList();

                            if (itemsqueuedforaddition[sub].Count == 0)
                                itemsqueuedforaddition.Remove(sub);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    m_logger.WriteMethodLog(true, " RemoveItems");

                    // Does not create a subscription; if none exists, there is nothing to remove.
                    ISubscription ExpertSubscription = GetSubscription(sub, false);

                    if (ExpertSubscription == null)
                        return;

                    var ExpertItems = GetItems(items);
                    if (ExpertItems == null)
                        return;

                    ExpertSubscription.RemoveItems(ExpertItems);

                    // Each item's per-handle copy is forgotten so later lookups by that handle
                    // return null.
                    for (int i = 0; i < items.Count; i++)
                    {
                        ExpertSubscriptionItems.Remove((int)items[i].ServerHandle);
                    }

                    // The server subscription is removed along with its mapping once it has no
                    // items left.
                    if (ExpertSubscription.Items.Count == 0)
                        RemoveSubscription(sub);
                }
                catch (Exception e)
                {
                    m_logger.WriteError(e.ToString());
                }

                m_logger.WriteMethodLog(false, " RemoveItems");
            }
        }

        public void RemoveSubscription(Subscription sub)
        {
            m_logger.WriteMethodLog(true, " RemoveSubscription: " + sub.GetState().Name);

            //RESOLVE ISSUE WHERE THE REMOVE SUB IS CALLED WITHOUT ADD SUBS
            if (!m_theserver.Connected)
            {
                // While disconnected, the mapping is kept as is.
                return;
            }

            ISubscription ExpertSubscription = GetSubscription(sub, false);

            // A DA subscription with no items never got a server subscription, so it is only
            // logged.
            if (ExpertSubscription == null)
            {
                m_logger.WriteWarning("Subscription not found! This could be because no items were added to it by the client, therefore, it is not an error.");
            }
            else
            {
                m_theserver.RemoveSubscription(ExpertSubscription);

                lock (subscriptions)
                {
                    subscriptions.Remove(sub);
                }
            }

            // The activity flag drops once no subscriptions remain.
            if (subscriptions.Count == 0)
            {
                Activity = false;
            }

            m_logger.WriteMethodLog(false, " RemoveSubscription: " + sub.GetState().Name);
        }

        public int ChangeUpdateRate(Subscription sub, int updaterate)
        {
            lock (this)
            {
                m_logger.WriteMethodLog(true,
                    " ChangeUpdateRate: " + (sub == null ? "null" : sub.GetState().Name) +
                                                                       ", Updaterate: " + updaterate);

                // Returns the rate in effect afterwards. With no server subscription yet, the
                // requested rate is accepted as is. With no connection, NotConnectedException is
                // thrown.
                int result = updaterate;

                ISubscription ExpertSubscription = GetSubscription(sub, false);

                if (ExpertSubscription == null)
                {
                    m_logger.WriteWarning("Could not locate Subscription to change update rate.  This could be because this is a new subscription and no items were added yet.");

                    m_logger.WriteMethodLog(false,
                        " ChangeUpdateRate" + (sub == null ? "null" : sub.GetState().Name) +
                                                                           ", Updaterate: " + updaterate);

                    return updaterate;
                }

                if (!m_theserver.Connected)
                    throw new NotConnectedException("The Expert server is currently attempting to establish a connection to the OPC Expert located on the \"" + ServerComputer.UserFriendlyName + "\" computer.");

                if (ExpertSubscription.UpdateRate == updaterate)
                {
                    m_logger.WriteInfo("Same rate was specified!");
                    m_logger.WriteMethodLog(false,
                        " ChangeUpdateRate" + (sub == null ? "null" : sub.GetState().Name) +
                                                                           ", Updaterate: " + updaterate);

                    return updaterate;
                }

                // If the server refuses the change, the current rate is returned. For example, a
                // request for 500 on a subscription at 1000 that fails returns 1000.
                if (ExpertSubscription.Modify(updaterate))
                    result = updaterate;
                else
                    result = ExpertSubscription.UpdateRate;

                m_logger.WriteMethodLog(false,
                    " ChangeUpdateRate" + (sub == null ? "null" : sub.GetState().Name) +
                                                                       ", Updaterate: " + updaterate);

                return result;
            }
        }

        public bool EnableSubscription(Subscription sub, bool enable)
        {
            // Returns false when disconnected or when the subscription is unknown. Otherwise it
            // returns whether the server's Enabled flag now matches the request.
            if (!m_theserver.Connected)
                return false;

            lock (this)
            {
                m_logger.WriteMethodLog(true, "EnableSubscription: \"" + (sub == null ? "null" : sub.GetState().Name) + "\"");

                if (!m_theserver.Connected)
                    return false;

                ISubscription ExpertSubscription;
                bool result = false;
                if (!subscriptions.TryGetValue(sub, out ExpertSubscription))
                {
                    result = false;
                    m_logger.WriteWarning("Could not locate Subscription.  This could be because this is a new subscription and no items were added yet.");
                }
                else
                {
                    ExpertSubscription.Enable(enable);
                    result = (enable == ExpertSubscription.Enabled);
                }

                m_logger.WriteMethodLog(false, "EnableSubscription: \"" + (sub == null ? "null" : sub.GetState().Name) + "\"");
                return result;
            }
        }

        public bool EnableItems(Subscription Sub, List<SubscriptionItem> DaItems, bool enable)
        {
            m_logger.WriteMethodLog(true, "EnableItems: Subscription: \"" + (Sub == null ? "null" : Sub.GetState().Name) + "\"");

            // Throws NotConnectedException while disconnected, checked before and after taking the
            // lock. Returns true only when the subscription is found.
            if (!m_theserver.Connected)
                throw new NotConnectedException("The Expert server is currently attempting to establish a connection to the OPC Expert located on the \"" + ServerComputer.UserFriendlyName + "\" computer. (EnableItems)");

            lock (this)
            {
                if (!m_theserver.Connected)
                    throw new NotConnectedException("The Expert server is currently attempting to establish a connection to the OPC Expert located on the \"" + ServerComputer.UserFriendlyName + "\" computer. (EnableItems)");

                bool result = false;

                List<EItem> ExpertItems = GetItems(DaItems);
                if (ExpertItems == null)
                {
                    m_logger.WriteError("Could not locate UA items to enable!");

                    m_logger.WriteMethodLog(false, "EnableItems: Subscription: \"" + (Sub == null ? "null" : Sub.GetState().Name) + "\"");

                    return false;
                }

                ISubscription ExpertSubscription;
                if (!subscriptions.TryGetValue(Sub, out ExpertSubscription))
                {
                    m_logger.WriteError("Could not locate UA subscription to enable items on.");

                    m_logger.WriteMethodLog(false, "EnableItems: Subscription: \"" + (Sub == null ? "null" : Sub.GetState().Name) + "\"");

                    result = false;
                }
                else
                {
                    ExpertSubscription.EnableItems(ExpertItems, enable);
                    result = true;
                }

                m_logger.WriteMethodLog(false, "EnableItems: Subscription: \"" + (Sub == null ? "null" : Sub.GetState().Name) + "\"");

                return result;
            }
        }

        public List<ItemValueResult> DeviceRead(List<Opc.Da.Item> items)
        {
            lock (this)
            {
                m_logger.WriteMethodLog(true, " ExpertDevice.DeviceRead: Item count:" + (items == null ? "null" : items.Count().ToString()));

                // Reads synchronously by item name. Results keep request order, and unknown names
                // get E_FAIL in their slot.
                var results = new List<ItemValueResult>(items.Count);
                var Items = new List<EItem>(items.Count);
                var requested = new List<Opc.Da.Item>(items.Count);
                var positions = new List<int>(items.Count);
                // While disconnected, each result carries the last value of the handle's copy, or
                // no value if the handle is unknown, always with uncertain quality.
                if (!m_theserver.Connected)
                {
                    //Bad results if server is not connected.
                    foreach (Opc.Da.Item item in items)
                    {
                        ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.ItemName));
                        EItem reqvitem = GetSubscriptionItemFromHandle(item.ServerHandle);
                        if (reqvitem == null)
                        {
                            result.Quality = new Quality((short)0x14); //Uncertain
                            result.TimestampSpecified = false;
                            result.QualitySpecified = true;
                            result.ResultID = ResultID.S_OK;
                        }
                        else
                        {
                            result.Value = reqvitem.Properties.Value;
                            result.Quality = new Quality((short)0x14); //Uncertain
                            result.QualitySpecified = true;
                            result.Timestamp = reqvitem.Properties.SourceTimestamp;
                            result.TimestampSpecified = true;
                            //Change quality to DA.
                            result.ResultID = new ResultID(reqvitem.Properties.ResultID);
                        }
                        results.Add(result);
                    }

                    return results;
                }

                //This must be done synchronously
                foreach (Opc.Da.Item item in items)
                {
                    if (item == null)
                    {
                        results.Add(new ItemValueResult((string)null, ResultID.Da.E_INVALID_ITEM_NAME));
                        continue;
                    }

                    // Connected reads resolve names through the shared hierarchy, not through the
                    // handle copies used when disconnected.
                    EItem DaItem = GetOriginalItemFromPath(item.ItemName);

                    ItemValueResult result = new ItemValueResult(new ItemIdentifier(DaItem == null ? item.ItemName : GetBranchID(DaItem)));

                    if (DaItem != null)
                    {
                        Items.Add(DaItem);
                        requested.Add(item);
                        // Records where each resolved item's result sits, so the rebuilt results
                        // replace the placeholders in request order. For example, [A, unknown, B]
                        // gives positions [0, 2].
                        positions.Add(results.Count);
                        results.Add(result);
                    }
                    else
                    {
                        m_logger.WriteError("Unable to find item: " + item.ItemName);
                        result.ResultID = ResultID.E_FAIL;
                        results.Add(result);
                        continue;
                    }
                }

                if (Items.Count > 0)
                {
                    // All resolved items are read in one server call.
                    TheServer.ReadItems(Items);
                }

                if (items != null)
                {
                    // Each placeholder is replaced with the fresh value, quality, timestamp and
                    // result, plus the request's handles.
                    for (int i = 0; i < Items.Count; i++)
                    {
                        ItemValueResult time = new ItemValueResult(new ItemIdentifier(GetBranchID(Items[i])));
                        time.ServerHandle = requested[i].ServerHandle;
                        time.ClientHandle = requested[i].ClientHandle;
                        time.Value = Items[i].Properties.Value;
                        time.Quality = GetDAQualityFromStatusCode(Items[i]);
                        time.QualitySpecified = true;
                        time.Timestamp = Items[i].Properties.SourceTimestamp;
                        time.TimestampSpecified = true;
                        time.ResultID = new ResultID((Items[i]).Properties.ResultID);
                        results[positions[i]] = time;
                    }
                }
                m_logger.WriteMethodLog(false, " ExpertDevice.DeviceRead: Item count:" + (items == null ? "null" : items.Count().ToString()));
                return results;
            }
        }

        public List<ItemValueResult> DeviceRead(List<SubscriptionItem> items)
        {
            lock (this)
            {
                m_logger.WriteMethodLog(true, " ExpertDevice.DeviceRead: Item count:" + (items == null ? "null" : items.Count().ToString()));

                // Same flow as the DA item overload, but every item is resolved through its server
                // handle, both connected and disconnected.
                var results = new List<ItemValueResult>(items.Count);
                var Items = new List<EItem>(items.Count);
                var requested = new List<SubscriptionItem>(items.Count);
                var positions = new List<int>(items.Count);
                if (!m_theserver.Connected)
                {
                    //Bad results if server is not connected.
                    foreach (SubscriptionItem item in items)
                    {
                        ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.ItemID));
                        EItem reqvitem = GetItem(item);
                        if (reqvitem == null)
                        {
                            result.Quality = new Quality((short)0x14); //Uncertain
                            result.TimestampSpecified = false;
                            result.QualitySpecified = true;
                            result.ResultID = ResultID.S_OK;
                        }
                        else
                        {
                            result.Value = reqvitem.Properties.Value;
                            result.Quality = new Quality((short)0x14); //Uncertain
                            result.QualitySpecified = true;
                            result.Timestamp = reqvitem.Properties.SourceTimestamp;
                            result.TimestampSpecified = true;
                            //Change quality to DA.
                            result.ResultID = new ResultID(reqvitem.Properties.ResultID);
                        }
                        results.Add(result);
                    }

                    return results;
                }

                //This must be done synchronously
                foreach (SubscriptionItem item in items)
                {
                    if (item == null)
                    {
                        results.Add(new ItemValueResult((string)null, ResultID.Da.E_INVALID_ITEM_NAME));
                        continue;
                    }

                    EItem DaItem = GetItem(item);

                    ItemValueResult result = new ItemValueResult(new ItemIdentifier(GetBranchID(DaItem)));

                    if (DaItem != null)
                    {
                        Items.Add(DaItem);
                        requested.Add(item);
                        positions.Add(results.Count);
                        results.Add(result);
                    }
                    else
                    {
                        m_logger.WriteError("Unable to find item: " + item.ItemID);
                        result.ResultID = ResultID.E_FAIL;
                        results.Add(result);
                        continue;
                    }
                }

                if (Items.Count > 0)
                {
                    TheServer.ReadItems(Items);
                }

                if (items != null)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        ItemValueResult time = new ItemValueResult(new ItemIdentifier(GetBranchID(Items[i])));
                        time.ServerHandle = requested[i].ServerHandle;
                        time.ClientHandle = requested[i].ClientHandle;
                        time.Value = Items[i].Properties.Value;
                        time.Quality = GetDAQualityFromStatusCode(Items[i]);
                        time.QualitySpecified = true;
                        time.Timestamp = Items[i].Properties.SourceTimestamp;
                        time.TimestampSpecified = true;
                        time.ResultID = new ResultID((Items[i]).Properties.ResultID);
                        results[positions[i]] = time;
                    }
                }
                m_logger.WriteMethodLog(false, " ExpertDevice.DeviceRead: Item count:" + (items == null ? "null" : items.Count().ToString()));
                return results;
            }
        }

        /// <summary>Writes one value to the item with this id.</summary>
        public IdentifiedResult Write(string itemID, PropertyID propertyID, Opc.Da.ItemValue value)
        {
            value.ItemName = itemID;
            // Wraps one value as a single-item write with no subscription, and returns its only
            // result.
            return Write(null, new List<Opc.Da.ItemValue>() { value }, propertyID).FirstOrDefault();
        }

        /// <summary>Removes every element this device added from the cache and forgets them.</summary>
        public void ClearAddressSpace(Cache cache)
        {
            // Takes a snapshot of the keys, removes each from the cache, then empties the
            // hierarchy. The hierarchy is static, so this clears it for every device in the
            // process.
            foreach (var id in ExpertHierarchy.Keys.ToList())
                cache.RemoveItemAndLink(id);
            ExpertHierarchy.Clear();
        }

        public ItemValueResult Read(object serverhandle, string itemID, PropertyID propertyID)
        {
            EItem item = null;

            // Without a handle, the shared original is read by ID; with one, the handle's
            // subscription copy is read.
            if (serverhandle == null)
                item = GetOriginalItemFromPath(itemID);
            else
                item = GetSubscriptionItemFromHandle(serverhandle);

            if (item == null)
            {
                // An unknown item gives a result with the default result ID and a message.
                return new ItemValueResult(itemID, default(ResultID), "we could not find the item 18091404");
            }

            return ReadProperty(item, propertyID);
        }

        public List<Opc.IdentifiedResult> Write(Subscription sub, List<Opc.Da.ItemValue> ItemValues, PropertyID propertyID)
        {
            // While disconnected, every value gets the same error result and diagnostic text. The
            // check is repeated inside the lock because the connection can drop while the call
            // waits.
            if (!m_theserver.Connected)
            {
                var results = new List<IdentifiedResult>();
                foreach (var itemvalue in ItemValues)
                {
                    EItem item = GetOriginalItemFromPath(itemvalue.ItemName);
                    IdentifiedResult result = new IdentifiedResult();
                    result.ItemName = itemvalue.ItemName;
                    result.ItemPath = null;
                    result.ResultID = new ResultID(unchecked((int)0x80040200));
                    result.ClientHandle = itemvalue.ClientHandle;
                    result.ServerHandle = itemvalue.ServerHandle;
                    result.DiagnosticInfo = "The Expert server is currently attempting to establish a connection to the OPC Expert located on the \"" + ServerComputer.UserFriendlyName + "\" computer. (Write)";
                    results.Add(result);
                }

                return results;
            }

            lock (this)
            {
                m_logger.WriteMethodLog(true, " ExpertDevice.Write: Value: " + ItemValues.Count);

                if (!m_theserver.Connected)
                {
                    var results = new List<IdentifiedResult>();
                    foreach (var itemvalue in ItemValues)
                    {
                        EItem item = GetOriginalItemFromPath(itemvalue.ItemName);
                        IdentifiedResult result = new IdentifiedResult();
                        result.ItemName = itemvalue.ItemName;
                        result.ItemPath = null;
                        result.ResultID = new ResultID(unchecked((int)0x80040200));
                        result.ClientHandle = itemvalue.ClientHandle;
                        result.ServerHandle = itemvalue.ServerHandle;
                        result.DiagnosticInfo = "The Expert server is currently attempting to establish a connection to the OPC Expert located on the \"" + ServerComputer.UserFriendlyName + "\" computer. (Write)";
                        results.Add(result);
                    }

                    return results;
                }

                var errors = new IdentifiedResult[ItemValues.Count];
                var writeItems = new Dictionary<int, ItemContainer>();
                var itemNameIndex = new Dictionary<string, int>();

                for (int i = 0; i < ItemValues.Count; i++)
                {
                    EItem Item = null;

                    // Writes without a handle use a fresh copy of the original, creating the
                    // original first if the ID is unknown, so the shared original is not used as
                    // the write target.
                    if (ItemValues[i].ServerHandle == null)
                    {
                        Item = GetOriginalItemFromPath(ItemValues[i].ItemName);

                        if (Item == null)
                        {
                            Item = CreateItem(ItemValues[i].ItemName) as EItem;
                        }

                        m_logger.WriteMethodLog(true, " GetCopyOfOriginal: " + Item.UserFriendlyName);

                        var copyitem = GetCopyOfOriginal(Item);
                        
                        m_logger.WriteMethodLog(false, " GetCopyOfOriginal: " + Item.UserFriendlyName);

                        Item = copyitem;
                    }
                    else
                        Item = GetSubscriptionItemFromHandle(ItemValues[i].ServerHandle);

                    if (Item == null)
                    {
                        // An item that cannot be found aborts the whole call with
                        // ArgumentNullException named after the item.
                        m_logger.WriteError("Item " + ItemValues[i].ItemName +" could not be found in the cache");
                        if(Item == null)
                            throw new ArgumentNullException(ItemValues[i].ItemName);
                    }

                    // Each value is checked for write access; failures get their error result at
                    // the value's index right away.
                    ResultID resultID = ValidatePropertyID(Item, propertyID, accessRights.writable);

                    if (resultID == ResultID.S_OK)
                    {
                        // Stores the value with its DA quality bits and timestamp, keyed by
                        // request index.
                        writeItems.Add(i, new ItemContainer(Item, ItemValues[i].Value, (uint)ItemValues[i].Quality.QualityBits, ItemValues[i].Timestamp));
                        // Maps the browse path back to the request index for the results. Two
                        // values for the same browse path in one call make Dictionary.Add throw
                        // ArgumentException.
                        itemNameIndex.Add(Item.BrowsePath, i);
                    }
                    else
                        errors[i] = new IdentifiedResult(ItemValues[i].ItemName, resultID);
                }

                // Only a VALUE write is sent to the server; values are converted to each item's
                // known type first.
                if(propertyID == Property.VALUE)
                {
                    bool converttypes = true;
                    if (converttypes)
                        ConvertTypes(writeItems.Values);

                    (TheServer as UAServer).WriteItems(writeItems.Values.ToList<ItemContainer>());

                    foreach (int i in writeItems.Keys)
                    {
                        IdentifiedResult result = new IdentifiedResult();

                        result.ItemName = GetItemID(writeItems[i].Item);
                        result.ItemPath = null;
                        // The UA status is mapped to a DA result, and a queued resource message,
                        // if any, becomes the diagnostic text.
                        result.ResultID = GetDAResultIDFromStatusCode(writeItems[i].StatusCode);
                        result.DiagnosticInfo = null;
                        // The client and server handles come from the request at the index found
                        // through the browse path.
                        result.ClientHandle = ItemValues[itemNameIndex[writeItems[i].Item.BrowsePath]].ClientHandle;
                        result.ServerHandle = ItemValues[itemNameIndex[writeItems[i].Item.BrowsePath]].ServerHandle;

                        if (writeItems[i].Item.ResourceInfo.Count > 0)
                            result.DiagnosticInfo = writeItems[i].Item.ResourceInfo.Dequeue().Description;

                        errors[itemNameIndex[writeItems[i].Item.BrowsePath]] = result;
                    }
                }


                m_logger.WriteMethodLog(false, " ExpertDevice.Write: " + ItemValues.Count);

                return errors.ToList();
            }
        }

        private ResultID GetDAResultIDFromStatusCode(StatusCode statusCode)
        {
            ResultID result = default (ResultID);
            // A data pool passes the UA flag bits through as the result code, or 0 when they are
            // zero. Other servers give S_OK for good, E_FAIL for bad, and the default ID for
            // uncertain.
            if (TheServer.IsDatapool())
            {
                if (statusCode.FlagBits != 0)
                    result = new ResultID(statusCode.FlagBits);
                else
                    result = new ResultID(0);
            }
            else
            {
                if (StatusCode.IsGood(statusCode))
                    result = ResultID.S_OK;
                else if (StatusCode.IsBad(statusCode))
                    result = ResultID.E_FAIL;
            }

            return result;
        }

        private void ConvertTypes(Dictionary<int, ItemContainer>.ValueCollection values)
        {
            foreach (var v in values)
            {
                // Converts only when there is a value, the item's type is known, and the runtime
                // type differs. For example, the string "12" written to an Int32 item is converted
                // to the item's type.
                if (v.Value != null && v.Item.Properties.DataType != typeof(EItem.UnknownType) && v.Value?.GetType() != v.Item.Properties.DataType)
                {
                    v.Value = CommonInterfaces.Interfaces.ConvertValueToType(v.Item.Properties.DataType, v.Value);
                }
            }
        }
        #endregion Server Interface 

        public void Dispose()
        {
            //ensure when the service restarts callbacks aren't going to kill the host process.
            if (m_disposing)
                return;
            // Set before taking the lock, so a second Dispose returns at once and property-change
            // events fired during teardown are ignored.
            m_disposing = true;

            lock (this)
            {
                m_logger.WriteMethodLog(true, " Dispose");
                //Prevents callbacks from going to when the server sends a disconnect command and the
                //service restarts.
                Console.WriteLine("Disposing Device");

                // Copies the server subscriptions to a list before removing each one from the
                // server.
                var submanagerstoremove = new List<ISubscription>(subscriptions.Count);
                submanagerstoremove.AddRange(subscriptions.Values.ToList().Cast<ISubscription>());
                foreach (var sub in submanagerstoremove)
                    m_theserver.RemoveSubscription(sub);

                m_theserver.Disconnect();

                // Clears the static hierarchy, which every instance shares.
                ExpertHierarchy.Clear();
                // After this, Initialize throws ObjectDisposedException.
                m_disposed = true;

                Console.WriteLine("Finished disposing device");
            }
            m_logger.WriteMethodLog(false, " Dispose");

            GC.SuppressFinalize(this);
        }

        public Aggregate[] GetAggregates()
        {
            // Lists the server's supported aggregates mapped to HDA aggregates; those with no
            // mapping are dropped.
            List<Aggregate> aggregates = new List<Aggregate>();

            var prop = (TheServer as UAServer).ReturnSupportedAggregates();

            foreach(var p in prop)
            {
                Aggregate i = TransformAggregate(p);

                if (i != null)
                    aggregates.Add(i);
            }

            return aggregates.ToArray();
        }

        private Aggregate TransformAggregate(INode uaaggregateid)
        {
            Aggregate da = new Aggregate();

            // The ID property for each Aggregate contains a NodeId 
            // that matches the aggregateType value in an AggregateFilter.
            switch (uaaggregateid.NodeId.Identifier)
            {
                // Matches only numeric node IDs: a constant pattern on the boxed identifier needs
                // a uint of that value, so string identifiers go to the default and give null. For
                // example, 2342 becomes ID 3, "Average".
                case (uint)2341:
                    {
                        da.ID = 1;
                        da.Name = "Interpolative";
                        da.Description = "";
                        break;
                    }
                case (uint)2342:
                    {
                        da.ID = 3;
                        da.Name = "Average";
                        da.Description = "";
                        break;
                    }
                case (uint)2344:
                    {
                        da.ID = 2;
                        da.Name = "Total";
                        da.Description = "";
                        break;
                    }
                case (uint)2343:
                    {
                        da.ID = 4;
                        da.Name = "Time Average";
                        da.Description = "";
                        break;
                    }
                case (uint)2348:
                    {
                        da.ID = 7;
                        da.Name = "Minimum Actual Time";
                        da.Description = "";
                        break;
                    }
                case (uint)2346:
                    {
                        da.ID = 8;
                        da.Name = "Minimum";
                        da.Description = "";
                        break;
                    }
                case (uint)2349:
                    {
                        da.ID = 9;
                        da.Name = "Maximum Actual Time";
                        da.Description = "";
                        break;
                    }
                case (uint)2347:
                    {
                        da.ID = 10;
                        da.Name = "Maximum";
                        da.Description = "";
                        break;
                    }
                default: return null;
            }
            return da;
        }

        private uint TransformAggregate(int hdaaggregateid)
        {
            // Maps an HDA aggregate ID to a UA aggregate node number. For example, 3 gives 2342
            // and 8 gives 2346.
            uint ua = 0;
            switch (hdaaggregateid)
            {
                case (1):
                    {
                        ua = 2341;
                        break;
                    }
                case (3):
                    {
                        ua = 2342;
                        break;
                    }
                case (2):
                    {
                        ua = 2344;
                        break;
                    }
                case (4):
                    {
                        ua = 2343;
                        break;
                    }
                case (7):
                    {
                        ua = 2348;
                        break;
                    }
                case (8):
                    {
                        ua = 2346;
                        break;
                    }
                case (9):
                    {
                        ua = 2348;
                        break;
                    }
                case (10):
                    {
                        ua = 2347;
                        break;
                    }
                default:
                    {
                        // Unknown HDA IDs fall back to 2341, the node the other direction maps to
                        // "Interpolative".
                        ua = 2341;
                        break;
                    }
            }
            return ua;
        }

        public Opc.Hda.ItemValueCollection[] ReadRaw(Time startTime, Time endTime, int maxValues, bool includeBounds, ItemIdentifier[] items)
        {
            // Copies the request window, the value limit and the bounds flag into the raw history
            // request.
            var historydetails = new Resources.HistoryReadDetails();
            historydetails.StartTime = startTime.AbsoluteTime;
            historydetails.EndTime = endTime.AbsoluteTime;
            historydetails.Maxvaluestoreturn = maxValues;
            historydetails.ReturnBounds = includeBounds;

            Opc.Hda.ItemValueCollection[] itemvalues = new Opc.Hda.ItemValueCollection[items.Length];
            // Unknown item names are created on demand and registered, so a history read can reach
            // items that were never browsed.
            var eitems = CreateItemsFromDaItems(items);
            var values = (TheServer as UAServer).HistoryReadRaw(eitems, historydetails);

            for (int i = 0; i < items.Length; i++)
            {
                // The results line up with the request by index, and every update keeps its value,
                // source timestamp and derived quality.
                var itemvalue = new Opc.Hda.ItemValueCollection(items[i]);

                foreach (ItemContainer iv in values[i].Updates)
                {
                    Opc.Hda.ItemValue v = new Opc.Hda.ItemValue();
                    v.Value = iv.Value;
                    v.Timestamp = iv.SourceTimeStamp;
                    v.Quality = GetDAQualityFromStatusCode(iv);
                    itemvalue.Add(v);
                }
                itemvalues[i] = itemvalue;
            }
            return itemvalues;
        }

        public Opc.Hda.ItemValueCollection[] ReadProcessed(Time startTime, Time endTime, decimal resampleInterval, Opc.Hda.Item[] items)
        {
            ReadProcessedDetails hrdetails = new ReadProcessedDetails();
            hrdetails.StartTime = startTime.AbsoluteTime;
            hrdetails.EndTime = endTime.AbsoluteTime;
            // All items are read with the aggregate of the first item.
            hrdetails.AggregateType.Add(new NodeId(TransformAggregate(items[0].AggregateID)));
            // The resample interval is scaled by 1000 into the milliseconds that UA processing
            // intervals use, so 2.5 becomes 2500.0.
            hrdetails.ProcessingInterval = (double)resampleInterval * (double)1000;
            Opc.Hda.ItemValueCollection[] itemvalues = new Opc.Hda.ItemValueCollection[items.Length];
            
            var eitems = CreateItemsFromDaItems(items);
            var values = (TheServer as UAServer).HistoryRead(eitems, hrdetails);

            for (int i = 0; i < items.Length; i++)
            {
                var itemvalue = new Opc.Hda.ItemValueCollection(items[i]);

                foreach (ItemContainer iv in values[i].Updates)
                {
                    Opc.Hda.ItemValue v = new Opc.Hda.ItemValue();
                    v.Value = iv.Value;
                    v.Timestamp = iv.SourceTimeStamp;
                    v.Quality = GetDAQualityFromStatusCode(iv);
                    itemvalue.Add(v);
                }
                itemvalues[i] = itemvalue;
            }
            return itemvalues;
        }

        private Quality GetDAQualityFromStatusCode(ItemContainer uaresult)
        {
            // Unlike the item overload, this ignores flag bits and always derives the quality from
            // the status code.
            Quality q = new Quality((short)GetQuality(uaresult.StatusCode));
            
            return q;
        }

        private List<EItem> CreateItemsFromDaItems(ItemIdentifier[] items)
        {
            // Works like the subscription overload, but unknown names are created and registered
            // through CreateItem instead of giving null.
            m_logger.WriteMethodLog(true, " CreateItemsFromDaItems");

            List<EItem> Items = new List<EItem>();
            foreach (ItemIdentifier itemtoadd in items)
            {
                EItem originalitem = GetOriginalItemFromPath(itemtoadd.ItemName);

                if (originalitem == null)
                {
                    originalitem = CreateItem(itemtoadd.ItemName) as EItem;

                    if (originalitem == null)
                    {
                        Items.Add(null);
                        continue;
                    }
                }

                EItem ExpertItem;
                ExpertSubscriptionItems.TryGetValue((int)itemtoadd.ServerHandle, out ExpertItem);

                if (ExpertItem != null)
                {
                    Items.Add(ExpertItem);
                }
                else
                {
                    m_logger.WriteMethodLog(true, " GetCopyOfOriginal: " + originalitem.UserFriendlyName);

                    ExpertItem = GetCopyOfOriginal(originalitem);

                    m_logger.WriteMethodLog(false, " GetCopyOfOriginal: " + originalitem.UserFriendlyName);
                    
                    ExpertItem.Tag = itemtoadd.ServerHandle;
                    ExpertSubscriptionItems.Add((int)itemtoadd.ServerHandle, ExpertItem);
                    Items.Add(ExpertItem);
                }
            }

            m_logger.WriteMethodLog(false, " CreateItemsFromDaItems");

            return Items;
        }
    }
}
