/*
 * Exposes a data pool to a plug-in host as one device. Initialize reads the settings, starts
 * logging and builds the DataPool. Connect browses the pool's top-level resources into m_children
 * and adds method nodes under the virtual branch. Lookups by ID first resolve an existing
 * resource, then a virtual-branch method, and otherwise ask the pool to create the resource; each
 * answer carries a root-first browse path. Reads, writes and history reads split nodes into
 * created-on-the-fly nodes, sent by ID, and pass-through nodes, sent as resolved EItems; answers
 * are matched back by path. Initialize must run before any member that uses m_datapool, and
 * Connect must run before lookups that use the virtual branch.
 */
using Debugging;
using Interface.Helpers;
using Opc.Ua;
using PlugIn;
using PlugIn.Interfaces;
using Resources;
using Resources.InterProcess;
using static Resources.VirtualBranch;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using EDataPool = Resources;
using EHistoryValues = Resources.HistoricalValues;
using HistoricalValues = PlugIn.Interfaces.HistoricalValues;
using HistoryReadDetails = PlugIn.Interfaces.HistoryReadDetails;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;
using IHistorical = PlugIn.Interfaces.IHistorical;
using IAlarmsConditions = PlugIn.Interfaces.IAlarmsConditions;

namespace Interface.Implimentations
{
    public class DataDevice : IDevice, IHistorical, IAlarmsConditions, IMethods
    {
        /// <summary>
        /// Always reports "Datapool"; any assignment throws.
        /// </summary>
        public string Name { get => "Datapool"; set => throw new NotImplementedException("Name field is read-only"); }
        /// <summary>
        /// Stays null until Initialize runs, so every member that calls the pool directly depends
        /// on Initialize having run first.
        /// </summary>
        private DataPool m_datapool; //this is the link between the datapool and this device
        /// <summary>
        /// Keyed by ItemID. Connect fills it, and CallMethod adds newly found top-level nodes after
        /// a cache reload; entries are never removed here.
        /// </summary>
        private Dictionary<string, IDeviceChild> m_children = new Dictionary<string, IDeviceChild>(); //this the device's list of child objects
        #region AC only
        /// <summary>
        /// Raised by M_datapool_AlarmConditionUpdate with the node that SubscribeToEvents
        /// registered for the alarm's browse path.
        /// </summary>
        public event Action<IDeviceChild> AlarmConditionUpdate;
        /// <summary>
        /// Written by SubscribeToEvents and read by the alarm handler, whose indexer throws
        /// KeyNotFoundException for a path that was never registered.
        /// </summary>
        private Dictionary<string, IDeviceChild> arealookup = new Dictionary<string, IDeviceChild>(); //a lookup between the area's browse path and the monitored node
        #endregion
        /// <summary>
        /// Parsed by the constructor into UniqueID, so every instance reports the same id.
        /// </summary>
        private const string m_uniqueid = "0E72A95A-E04C-4A09-9735-8EB44662D43A";
        /// <summary>
        /// Keyed by the numeric form of the subscription id string given to AddSubscription.
        /// </summary>
        private SafeDictionary<uint, DataSubscription> m_subscriptions;
        /// <summary>
        /// Set by Connect to the top-level child whose Name equals the Virtual standard branch
        /// name. It is null before Connect, or when no such child exists.
        /// </summary>
        private IDeviceChild m_virtualbranch = null;
        /// <summary>
        /// Builds empty settings and an empty subscription cache only. The pool itself is created
        /// later by Initialize, after the host has filled ConfigurationSettings.
        /// </summary>
        public DataDevice()
        {
            ConfigurationSettings = new Dictionary<string, string>();
            m_subscriptions = new SafeDictionary<uint, DataSubscription>();
            UniqueID = new Guid(m_uniqueid);//this is a random guid specifically for the datapool
        }

        #region Private Functions

        /// <summary>
        /// Adds one method node per data-pool operation as a child of the given branch. Each node
        /// gets the ID branch ItemID + "." + method name, so a branch with ItemID "B" receives
        /// "B.ReloadCache". Each node also gets a new ItemProperties with value false, a Good
        /// status and Writeable false. The branch's ItemID must therefore be set before this runs.
        /// </summary>
        private void CreateMethods(IDeviceChild virtualbranch)
        {
            var properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Forces the server to reload the cache from the disk";
            string ID = virtualbranch.ItemID + ".ReloadCache";
            IDeviceMethod method = new DMReloadCacheFile("ReloadCache", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Attempts to aquire a site license";
            ID = virtualbranch.ItemID + ".SiteLicensed";
            method = new DMSiteLicensed("SiteLicensed", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Validates a site license";
            ID = virtualbranch.ItemID + ".Validate";
            method = new DMValidateLicense("Validate", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Removes a site license";
            ID = virtualbranch.ItemID + ".RemoveLicense";
            method = new DMRemoveLicense("RemoveLicense", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Retrieves license information from the servers host";
            ID = virtualbranch.ItemID + ".RetrieveLicenseInformation";
            method = new DMRetrieveLicenseInformation("RetrieveLicenseInformation", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Kills the process of the specified server";
            ID = virtualbranch.ItemID + ".KillProcess";
            method = new DMKillProcess("KillProcess", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Connects or disconnects to a server in the datapool";
            ID = virtualbranch.ItemID + ".ServerConnection";
            method = new DMServerConnection("ServerConnection", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = (uint)StatusCodes.Good;
            properties.Writeable = false;
            properties.Description = "Reconnects a server in the datapool";
            ID = virtualbranch.ItemID + ".ServerReconnect";
            method = new DMServerReconnect("ServerReconnect", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            // Same settings as the blocks above, written as an object initializer.
            properties = new ItemProperties()
            {
                DataType = typeof(bool),
                Value = false,
                StatusCode = (uint)StatusCodes.Good,
                Writeable = false,
                Description = "Activates OPC Expert UA Server"
            };
            ID = virtualbranch.ItemID + ".ActivateSingleLicense";
            method = new DMActivateSingleLicense("ActivateSingleLicense", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);

            properties = new ItemProperties()
            {
                DataType = typeof(bool),
                Value = false,
                StatusCode = (uint)StatusCodes.Good,
                Writeable = false,
                Description = "Retrieves OPC Expert's Activation file"
            };
            ID = virtualbranch.ItemID + ".RetrieveActivationFile";
            method = new DMRetrieveActivationFile("RetrieveActivationFile", ID, m_datapool, properties);
            virtualbranch.Children.Add(method.ItemID, method);
        }
        #endregion

        #region IDevice Functions
        public Guid UniqueID { get; set; }
        public Dictionary<string, string> ConfigurationSettings { get; set; }
        public bool Connected { get; set; }
        public string NodeID { get; set; }

        /// <summary>
        /// Returns the cached subscription for the id, or creates one through the pool and caches
        /// it. The id must parse as a uint, or uint.Parse throws. updateRate reaches the pool only
        /// when the subscription is first created, and this method never changes it. Passing active
        /// as false never disables an existing subscription; it only skips the Enable call.
        /// </summary>
        public DeviceSubscription AddSubscription(string id, bool active, ref int updateRate)
        {
            DataSubscription subscription;
            uint subid = uint.Parse(id);
            m_subscriptions.TryGetValue(subid, out subscription);
            if (subscription == null)
            {
                var sub = m_datapool.GetSubscription(subid, id, updateRate);
                subscription = new DataSubscription(m_datapool, sub);
                m_subscriptions.Add(subid, subscription);
            }
            if (active) subscription.Enable(active);

            return subscription;
        }
        /// <summary>
        /// Returns a new list of the top-level children only; nested nodes come from the Browse
        /// overload that takes a node.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            return m_children.Values.ToList();
        }
        /// <summary>
        /// Not supported by this device; any call throws.
        /// </summary>
        public bool CheckUpdateRate(ref int rate)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Builds the top-level node set even when the pool reports it could not connect. The
        /// return value only reflects the pool's Connect result.
        /// </summary>
        public bool Connect()
        {
            Connected = m_datapool.Connect();
            List<Resource> browsenodes = m_datapool.Browse();
            List<IDeviceChild> deviceChildren = StaticHelpers.CreateDeviceChildren(m_datapool, browsenodes);
            foreach (IDeviceChild child in deviceChildren)
            {
                // The indexer overwrites instead of throwing, so a second Connect, or duplicate
                // ItemIDs, keep the last node built.
                m_children[child.ItemID] = child;
            }
            // Matched by display name, not ItemID. If several children share that name, the first
            // in dictionary order is used.
            m_virtualbranch = m_children.Values.FirstOrDefault(b => b.Name == StandardBranchTypes.Virtual.ToString());
            // Method nodes are added only after the virtual branch has been located, because their
            // IDs are derived from its ItemID.
            CreateMethods(m_virtualbranch);

            return Connected;
        }
        /// <summary>
        /// Hands the pool every cached subscription's inner object as a SimulationSubscription. An
        /// inner object of another type becomes a null entry in the list. The cache itself is left
        /// as it is.
        /// </summary>
        public void Disconnect()
        {
            List<ISubscription> actives = new List<ISubscription>();
            foreach (DataSubscription subscription in m_subscriptions.Values)
            {
                SimulationSubscription simsub = subscription.InnerSubscription as SimulationSubscription;
                actives.Add(simsub);
            }
            // The null-conditional operator skips the pool call when Initialize never created a
            // pool.
            m_datapool?.Disconnect(actives);
        }
        /// <summary>
        /// Resolution order is: existing pool resource, then a method node on the virtual branch,
        /// then a resource created by the pool. A created non-folder also gets its children
        /// created. The browse path is built root-first by inserting each parent at index 0: for a
        /// resource C under B under A, BrowsePath becomes [A, B] and TheChild is C. A
        /// virtual-branch hit has only the branch in its path.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference browsepath = new ChildReference();
            Resource thechild = m_datapool.GetResourceFromID(Identifier);
            if (thechild == null)
            {
                if (m_virtualbranch != null && m_virtualbranch.Children.TryGetValue(Identifier, out var vchild))
                {
                    browsepath.TheChild = vchild;
                    browsepath.BrowsePath.Insert(0, m_virtualbranch);
                    return browsepath;
                }
                //need to create the node and the container folders
                thechild = m_datapool.CreateResource(Identifier, nodetype != ChildType.Folder);//if the type is not a folder we need to create the children
            }
            // If even creation returns null, the caller gets an empty ChildReference with no
            // TheChild.
            if (thechild == null)
                browsepath = new ChildReference();
            else
            {
                var fileToSearch = thechild;
                while (fileToSearch.Parent != null)
                {
                    fileToSearch = fileToSearch.Parent; //had to move this earlier as the stack did not properly nest the children within their parents
                    IDeviceChild devicechild = StaticHelpers.CreateDeviceChild(m_datapool, fileToSearch);
                    browsepath.BrowsePath.Insert(0, devicechild);
                }
                browsepath.TheChild = StaticHelpers.CreateDeviceChild(m_datapool, thechild);
            }

            return browsepath;
        }
        /// <summary>
        /// The result is not aligned with Identifiers. Virtual-branch hits and identifiers that
        /// already exist in the datapool come first, in request order, then one entry per created
        /// resource. A null creation adds an empty ChildReference. Unlike GetChildByID, this throws if
        /// there is no virtual branch.
        /// </summary>
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            // The capacity is only a hint. The final count can differ from Identifiers.Count when
            // CreateResources returns a different number of entries.
            List<ChildReference> children = new List<ChildReference>(Identifiers.Count);
            List<string> identifiersToCreate = new List<string>();
            // Example of ordering: for ["new1", "exists"], the existing one is answered in this
            // loop and new1 only after creation, so the result is [exists, new1].
            for (int id = 0; id < Identifiers.Count; id++)
            {
                ChildReference browsepath = new ChildReference();
                string Identifier = Identifiers[id];
                Resource thechild = m_datapool.GetResourceFromID(Identifier);
                if (thechild == null)
                {
                    // Unlike GetChildByID, there is no null check, so a missing virtual branch
                    // throws here on the first unknown identifier.
                    m_virtualbranch.Children.TryGetValue(Identifier, out var vchild);
                    if (vchild != null)
                    {
                        browsepath.TheChild = vchild;
                        browsepath.BrowsePath.Insert(0, m_virtualbranch);
                        children.Add(browsepath);
                        continue;
                    }
                    // Deferred so that every unknown identifier is created in one CreateResources
                    // call after the loop.
                    identifiersToCreate.Add(Identifier);
                }
                else
                {
                    var existing = thechild;
                    while (existing.Parent != null)
                    {
                        existing = existing.Parent;
                        browsepath.BrowsePath.Insert(0, StaticHelpers.CreateDeviceChild(m_datapool, existing));
                    }
                    browsepath.TheChild = StaticHelpers.CreateDeviceChild(m_datapool, thechild);
                    children.Add(browsepath);
                }
            }

            // Called even when the list is empty. Every entry the pool returns, null or not, adds
            // exactly one ChildReference.
            List<Resource> therequestedchildren = m_datapool.CreateResources(identifiersToCreate, nodetype != ChildType.Folder);//if the type is not a folder we need to create the children
            foreach (Resource response in therequestedchildren)
            {
                if (response == null)
                {
                    var res = new ChildReference();
                    children.Add(res);
                    continue;
                }
                var fileToSearch = response;
                var childReference = new ChildReference();
                while (fileToSearch.Parent != null)
                {
                    fileToSearch = fileToSearch.Parent; //had to move this earlier as the stack did not properly nest the children within their parents
                    IDeviceChild devicechild = StaticHelpers.CreateDeviceChild(m_datapool, fileToSearch);
                    childReference.BrowsePath.Insert(0, devicechild);
                }
                childReference.TheChild = StaticHelpers.CreateDeviceChild(m_datapool, response);
                children.Add(childReference);
            }
            return children;
        }
        /// <summary>
        /// PluginConfigLocation is optional; configuration stays null when it is missing. LogFolder
        /// must be present, because the indexer throws otherwise. An empty LogFolder falls back to
        /// a "Log Files" folder beside the configuration file: a configuration at dir/plugin.xml
        /// logs to dir/Log Files. LoggingLevel must name a FilterChoices member, or Enum.Parse
        /// throws. It is read only when LogTrace is not yet initialized. Always returns true once
        /// the pool is built.
        /// </summary>
        public bool Initialize()
        {
            ConfigurationSettings.TryGetValue("PluginConfigLocation", out string configuration); //pass in the location of the configuration
            string logfolder = ConfigurationSettings["LogFolder"];
            if (string.IsNullOrEmpty(logfolder))
            {
                string dir = Path.GetDirectoryName(configuration);
                logfolder = Path.Combine(dir, "Log Files");
            }
            if (!LogTrace.Initialized)
            {
                if (!LogTrace.Initialized)
                {
                    LogTrace.Initialize(logfolder, "Datapool Client");
                    FilterChoices loglevel = (FilterChoices)Enum.Parse(typeof(FilterChoices), ConfigurationSettings["LoggingLevel"]);
                    LogTrace.ChangeLoggingLevel(loglevel);
                }
            }

            m_datapool = new DataPool(ConfigurationSettings, configuration);
            // Subscribed right after construction, so alarm updates from the pool reach the host
            // through M_datapool_AlarmConditionUpdate.
            m_datapool.AlarmConditionUpdate += M_datapool_AlarmConditionUpdate;
            return true;
        }
        /// <summary>
        /// Looks up the node registered for the alarm item's browse path and copies the item's
        /// current value into it before raising AlarmConditionUpdate. A node that is not a
        /// DataFolder is handled as an UndefinedNode.
        /// </summary>
        private void M_datapool_AlarmConditionUpdate(EItem alarmitem)
        {
            IDeviceChild node = arealookup[alarmitem.BrowsePath];
            if (node is DataFolder)
                (node as DataFolder).SetValue(alarmitem.Properties.Value);
            else
                (node as UndefinedNode).SetValue(alarmitem.Properties.Value);
            AlarmConditionUpdate.Invoke(node);
        }
        /// <summary>
        /// The application settings are ignored; configuration comes only through
        /// ConfigurationSettings.
        /// </summary>
        public bool LoadArguments(NameValueCollection appsettings)
        {

            return true;
        }
        /// <summary>
        /// Returns false without changing anything when the device is not connected, or when the
        /// inner subscription is not a SimulationSubscription.
        /// </summary>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            if (!Connected) return false;
            SimulationSubscription simsub = ((Subscription as DataSubscription).InnerSubscription as SimulationSubscription);
            if (simsub == null) return false;
            m_datapool.RemoveSubscription(simsub);
            // The cache entry is found only when the pool subscription's client handle equals the
            // id that AddSubscription parsed for it.
            m_subscriptions.Remove((uint)simsub.Clienthandle);
            return true;
        }
        /// <summary>
        /// Iterates a copy because RemoveSubscription deletes from m_subscriptions during the loop.
        /// It returns true whatever the individual removals report.
        /// </summary>
        public bool RemoveSubscriptions()
        {
            var isub = m_subscriptions.Values.ToList();
            foreach (DataSubscription dms in isub)
            {
                RemoveSubscription(dms);
            }
            return true;
        }

        #endregion

        #region IHistorical
        /// <summary>
        /// Undefined nodes are keyed by their ItemID. Resolved items are keyed by the pool's fully
        /// qualified path, so each answer can be matched back to the requested plug-in item. A
        /// duplicate key makes Dictionary.Add throw. The answers list created-on-the-fly nodes
        /// first and pass-through items second, so their order can differ from the request. A
        /// created node is found only when its path equals the requested ID.
        /// </summary>
        public List<HistoricalValues> HistoryRead(List<IDeviceItem> items, HistoryReadDetails options)
        {
            //this is an unadjusted list as the response will give items that are different to the request
            Dictionary<string, IDeviceItem> actualitems = new Dictionary<string, IDeviceItem>();
            // Holds the IDs of nodes the pool has not built yet. The pool resolves or creates them
            // during the history read.
            List<string> nodestobrowse = new List<string>(); //additional creation nodes
            List<EItem> passthrus = new List<EItem>();//passthru nodes (as opposed to creation nodes)
            var results = new List<HistoricalValues>();

            #region build request
            //we need to account for passthru and create-on-the-fly nodes in this call
            foreach (var item in items)
            {
                if (item is UndefinedNode)
                {
                    nodestobrowse.Add(item.ItemID);
                    actualitems.Add(item.ItemID, item);
                    continue;//next node
                }
                //otherwise lets grab the actual item and use it
                EItem datapooritem = m_datapool.GetOriginalItem(item.ItemID); //need to get the datapool item for the call so the datapool doesnt have to find it again
                actualitems.Add(DataPool.GetFullyQualifedPath(datapooritem), item);
                passthrus.Add(datapooritem);

            }
            #endregion
            #region Call data pool to build nodes
            // Only the time range, value cap and bounds flag are passed. This is a raw read, not
            // the processed read handled by HistoryReadProcessed.
            EDataPool.HistoryReadDetails detailsDP = new EDataPool.HistoryReadDetails
            {
                StartTime = options.StartTime,
                EndTime = options.EndTime,
                Maxvaluestoreturn = 10000, //this should be enough
                ReturnBounds = options.ReturnBounds,

            };
            List<EHistoryValues> hvsCreateOnTheFlyNodes = m_datapool.HistoryReadItems(nodestobrowse, detailsDP);
            hvsCreateOnTheFlyNodes.AddRange(m_datapool.HistoryReadItems(passthrus, detailsDP));
            #endregion


            #region map datapool data into plugin space
            foreach (var hv in hvsCreateOnTheFlyNodes)
            {
                var tag = actualitems[DataPool.GetFullyQualifedPath(hv.Item)];
                HistoricalValues hvs = new HistoricalValues(tag);
                foreach (var update in hv.Updates)
                {
                    // Only a zero quality is replaced; every other quality passes through
                    // unchanged.
                    var quality = update.GetQuality();
                    if (update.GetQuality() == 0)
                        quality = 192;//avoids the display of no data existing with a bad quality
                    hvs.Updates.Add(new ItemContainer(null, update.Value, quality, update.SourceTimeStamp, update.ServerTimeStamp));
                }
                results.Add(hvs);
            }
            #endregion
            return results;
        }
        /// <summary>
        /// Keyed by the resolved EItem objects themselves. Each answer's hv.Item must therefore
        /// equal the key that was sent, and a repeated item in the request makes Add throw.
        /// Processed values keep the pool's full status code; unlike HistoryRead, no quality is
        /// replaced. A null answer from the pool yields an empty list.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<IDeviceItem> items, HistoryReadDetails options)
        {
            Dictionary<EItem, IDeviceItem> actualitems = new Dictionary<EItem, IDeviceItem>();
            List<HistoricalValues> results = new List<HistoricalValues>();
            foreach (var item in items)
            {
                //this is not strictly correct, but the only types to have history that we can process are OPC UA types (which are also the only ones that can process this)
                EItem original = m_datapool.GetOriginalItem(item.ItemID);//need to get the datapool item for the call so the datapool doesnt have to find it again
                                                                         //key contains the properties for the request, value has the ID for reconciliation
                actualitems.Add(original, item);
            }


            // Processed is set to true and the value cap to 0. The host's processing interval and
            // aggregate become the pool's sample interval and aggregate.
            EDataPool.HistoryReadDetails details = new EDataPool.HistoryReadDetails
            {
                StartTime = options.StartTime,
                EndTime = options.EndTime,
                Maxvaluestoreturn = 0,
                Processed = true,
                SampleInterval = (decimal)options.ProcessingInterval,
                UseSlopedExtrapolation = options.UseSlopedExtrapolation,
                Aggregate = options.iAggregate,
            };
            List<EHistoryValues> hvs = m_datapool.HistoryReadItems(actualitems.Keys.ToList(), details);
            if (hvs != null)
            {
                foreach (var hv in hvs)
                {
                    var tag = actualitems[hv.Item];
                    HistoricalValues historicalValues = new HistoricalValues(tag);
                    foreach (var update in hv.Updates)
                    {
                        historicalValues.Updates.Add(new ItemContainer(null, update.Value, update.StatusCode.Code, update.SourceTimeStamp, update.ServerTimeStamp));
                    }
                    results.Add(historicalValues);
                }
            }

            return results;
        }

        #endregion

        //Note external removal is only triggered when an opc request is sent in, and this may never happen and hence 
        //stay in memory way passed its sell by date
        public void RemoveChildByID(string itemid)
        {
            // Deletes the resource in the pool only. Nodes already held in m_children or under the
            // virtual branch are left as they are.
            m_datapool.DeleteResource(itemid, true);
        }

        #region Item Functions
        /// <summary>
        /// Skips null entries. Undefined nodes are read by ID, and resolved items are read as
        /// pass-throughs. Items the pool does not hold are left out of the result entirely. Entries
        /// are keyed by ItemID or fully qualified path, so a repeated item makes Add throw. Each
        /// answer is matched by its item's path, and its status code and properties are written
        /// into the caller's node. The returned list holds the ItemContainers built here, not the
        /// input list.
        /// </summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            List<EItem> passthrus = new List<EItem>();
            List<string> therequest = new List<string>();
            //this will return a dictionary of the items so that they can once again be ordered and can be assigned the correct status code
            List<Resources.ItemContainer> response = new List<Resources.ItemContainer>(items.Count);
            Dictionary<string, ItemContainer> ordereditems = new Dictionary<string, ItemContainer>();//due to the volitility of the variableresult variable (of which this is a wrapper), this stores the path rather


            foreach (var item in items)
            {

                if (item == null) { continue; }
                if (item is UndefinedNode)
                {
                    therequest.Add(item.ItemID);
                    ordereditems.Add(item.ItemID, new ItemContainer(item, 0));
                    continue;
                }
                EItem original = m_datapool.GetOriginalItem(item.ItemID);//need to get the datapool item for the call so the datapool doesnt have to find it again
                // A node the data pool does not hold (the host's methods under _Calculations and _UASystem) keeps its own value, as the Simulation device leaves it.
                if (original == null) { continue; }
                ordereditems.Add(DataPool.GetFullyQualifedPath(original), new ItemContainer(item, 0));


                passthrus.Add(original);
            }

            response = m_datapool.ReadItems(therequest);
            response.AddRange(m_datapool.ReadItems(passthrus, false));
            foreach (var responseitem in response)
            {
                ordereditems[DataPool.GetFullyQualifedPath(responseitem.Item)].StatusCode = responseitem.StatusCode.Code;
                // A DataItem takes the pool's properties object directly. Any other node type
                // first gets them converted to plug-in properties by GetPluginProperties.
                if (ordereditems[DataPool.GetFullyQualifedPath(responseitem.Item)].Item is DataItem)
                    ordereditems[DataPool.GetFullyQualifedPath(responseitem.Item)].Item.SetValue(responseitem.Item.Properties);//assign the value
                else
                    ordereditems[DataPool.GetFullyQualifedPath(responseitem.Item)].Item.SetValue(DataDevice.GetPluginProperties(responseitem.Item.Properties));//assign the value

            }

            return ordereditems.Values.ToList();
        }
        /// <summary>
        /// Copies the value, status code, source timestamp, result ID and data type from pool
        /// properties into plug-in properties. Writeable and Description are left at their
        /// defaults.
        /// </summary>
        public static ItemProperties GetPluginProperties(Resources.ItemProperties eitemproperties)
        {
            ItemProperties ip = new ItemProperties();
            ip.Value = eitemproperties.Value;
            ip.StatusCode = eitemproperties.StatusCode.Code;
            ip.SourceTimestamp = eitemproperties.SourceTimestamp;
            ip.ResultID = eitemproperties.ResultID;
            ip.DataType = eitemproperties.DataType;
            ip.StatusCode = eitemproperties.StatusCode.Code;
            return ip;
        }
        /// <summary>
        /// Returns the caller's own list, with StatusCode updated in place on each container that a
        /// pool answer matched. Null entries, items the pool does not hold, and answers that match
        /// nothing keep their incoming status. Undefined nodes are sent by ID in one dictionary;
        /// resolved items are sent as a list in a second call, and the undefined nodes are written
        /// first. A repeated undefined-node ID makes Add throw. A repeated resolved ItemID is
        /// written only once.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            var request = new List<Resources.ItemContainer>(itemcontainers.Count);
            Dictionary<string, ItemContainer> ordereditems = new Dictionary<string, ItemContainer>();//due to the volitility of the variableresult variable (of which this is a wrapper), this stores the path rather
            Dictionary<string, Resources.ItemContainer> createonthefly2 = new Dictionary<string, Resources.ItemContainer>();

            foreach (ItemContainer itemcontainer in itemcontainers)
            {
                if (itemcontainer == null) { continue; }
                if (itemcontainer.Item is UndefinedNode)
                {
                    // No pool item is attached here; the pool identifies the target by the
                    // dictionary key added below.
                    var resitem = new Resources.ItemContainer(null, itemcontainer.Value, itemcontainer.StatusCode, itemcontainer.SourceTimeStamp, itemcontainer.ServerTimeStamp);
                    resitem.QualitySpecified = itemcontainer.QualitySpecified;
                    resitem.StatusCode = (StatusCode)itemcontainer.StatusCode;
                    resitem.SourceTimestampSpecified = itemcontainer.SourceTimestampSpecified;
                    resitem.ServerTimestampSpecified = itemcontainer.ServerTimestampSpecified;
                    createonthefly2.Add(itemcontainer.Item.ItemID, resitem);
                    ordereditems[itemcontainer.Item.ItemID] = itemcontainer;
                }
                else
                {

                    EItem original = m_datapool.GetOriginalItem(itemcontainer.Item.ItemID);//need to get the datapool item for the call so the datapool doesnt have to find it again
                    if (original != null)
                    {

                        if (!ordereditems.ContainsKey(itemcontainer.Item.ItemID))
                        {
                            Resources.ItemContainer resitem = new Resources.ItemContainer(original, itemcontainer.Value, itemcontainer.StatusCode, itemcontainer.SourceTimeStamp, itemcontainer.ServerTimeStamp);
                            resitem.QualitySpecified = itemcontainer.QualitySpecified;
                            resitem.StatusCode = (StatusCode)itemcontainer.StatusCode;
                            resitem.SourceTimestampSpecified = itemcontainer.SourceTimestampSpecified;
                            resitem.ServerTimestampSpecified = itemcontainer.ServerTimestampSpecified;
                            request.Add(resitem);
                            ordereditems.Add(itemcontainer.Item.ItemID, itemcontainer);

                        }
                    }
                }
            }
            List<Resources.ItemContainer> response = m_datapool.WriteItems(createonthefly2);
            response.AddRange(m_datapool.WriteItems(request));
            foreach (Resources.ItemContainer ic in response)
            {
                // Answers are matched by the pool item's BrowsePath against the plug-in ItemID. A
                // status is copied only where the two strings are equal.
                if (ordereditems.TryGetValue(ic.Item.BrowsePath, out var item))
                    item.StatusCode = ic.StatusCode.Code;
            }

            return itemcontainers;
        }
        #endregion

        #region Method Functions
        /// <summary>
        /// Runs the method node's own Call. After a cache reload, it merges any new top-level nodes
        /// into m_children. Existing entries are kept even if the reload dropped them, and
        /// m_virtualbranch is not looked up again.
        /// </summary>
        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            if (themethod == null) throw new ArgumentNullException("Method is null");
            List<object> responses = themethod.Call(inputarguments);
            if (themethod is DMReloadCacheFile)
            {
                //get the new set of nodes and update the nodepath structure
                List<Resource> browsenodes = m_datapool.Browse();
                List<IDeviceChild> deviceChildren = StaticHelpers.CreateDeviceChildren(m_datapool, browsenodes);
                foreach (IDeviceChild child in deviceChildren)
                {
                    if (!m_children.ContainsKey(child.ItemID))
                    {
                        m_children[child.ItemID] = child;
                    }
                }

            }

            return responses;

        }
        #endregion

        #region IConnect Functions
        /// <summary>
        /// Passes true to the pool's CloseServerConnections once the host reports that no sessions
        /// remain.
        /// </summary>
        public void AllSessionsClosed()
        {
            m_datapool.CloseServerConnections(true);
        }


        #endregion

        #region IGetItemProperties Function
        /// <summary>
        /// allitems is kept index-aligned with items, null entries included, so allitems[x] always
        /// belongs to items[x]. The pool is handed those same EItem objects, and their Properties
        /// are read back afterwards. Items the pool does not hold are returned unchanged.
        /// </summary>
        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {


            List<EItem> allitems = new List<EItem>();
            foreach (var item in items)
            {
                EItem eitem = m_datapool.GetOriginalItem(item.ItemID);
                allitems.Add(eitem);
            }
            m_datapool.GetItemProperties(allitems);
            for (int x = 0; x < items.Count; x++)
            {
                if (allitems[x] != null)
                    items[x].SetValue(allitems[x].Properties);
            }
            return items;
        }
        #endregion

        #region IFAlarmCondition Functions
        /// <summary>
        /// Not supported by this device; any call throws.
        /// </summary>
        public void ConditionRefresh(List<IDeviceChild> Items)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this device; any call throws.
        /// </summary>
        public void SubscribeToAllEvents(IDeviceChild Item, bool unsubscribe)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this device; any call throws; only the two-argument overload below is
        /// implemented.
        /// </summary>
        public void SubscribeToEvents(object sourceId, uint subscriptionId, IDeviceChild monitoredItem, bool unsubscribe)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves the monitored area, creating it without children if it does not exist yet. The
        /// resource is handed to the pool as an EBranch. The node is registered under the browse
        /// path of the item the pool returns. Unsubscribing registers the node as well, and this
        /// method never removes an entry from arealookup.
        /// </summary>
        public void SubscribeToEvents(IDeviceChild monitoredItem, bool unsubscribe)
        {
            Resource activetag = m_datapool.GetResourceFromID(monitoredItem.ItemID);
            //if the tag is null we need to create it
            if (activetag == null)
                activetag = m_datapool.CreateResource(monitoredItem.ItemID, false);

            EItem theireas = m_datapool.SubscribeToEvents(activetag as EBranch, unsubscribe);
            arealookup[theireas.BrowsePath] = monitoredItem;
        }

        #endregion
        /// <summary>
        /// An UndefinedNode is browsed in the pool by its ID. Any other node must implement
        /// IResourceType, or the cast throws. New children are added to the node only when their
        /// ItemID is absent. The returned list holds every child the node already had, so browsing
        /// the virtual branch also returns its method nodes.
        /// </summary>
        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {

            List<Resource> browsenodes = new List<Resource>();
            //browse the datapool directly if browsing a base node
            if (nodetobrowse is UndefinedNode)
            {
                browsenodes = m_datapool.Browse(nodetobrowse.ItemID);
            }
            else
            {
                Resource resource = ((IResourceType)nodetobrowse).GetResource();
                browsenodes = m_datapool.Browse(resource);
            }
            List<IDeviceChild> children = StaticHelpers.CreateDeviceChildren(m_datapool, browsenodes);
            foreach (var child in children.ToList())
            {
                if (!nodetobrowse.Children.ContainsKey(child.ItemID))
                    nodetobrowse.Children.Add(child.ItemID, child);
            }
            return nodetobrowse.Children.Values.ToList();
        }
    }
}
