/*
 * Wraps a plug-in device behind the same device, historical, alarm and method interfaces,
 * forwarding each call to the wrapped device and adding licensing, access control, id translation
 * and local caching around it. Initialize reads the configuration settings that LoadArguments
 * copies into the plug-in, so LoadArguments has to run first. Initialize then builds the license
 * manager, the built-in system item, the plug-in itself, the root branch and the id map read from
 * a CSV file next to the configuration file. Browse and lookup results are cached in two
 * dictionaries keyed by translated server id: one for device items, one for branches and other
 * nodes; ReplaceText turns plug-in ids into server ids and RestoreText turns them back.
 * Subscriptions are tracked by name, items carry reference counts that AddItems raises and
 * RemoveItems lowers, and many calls into the plug-in are serialised on one lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Access_Control_Manager;
using Debugging;
using Device;
using PlugIn;
using PlugIn.Interfaces;
using ItemContainer = PlugIn.ItemContainer;
using ItemProperties = PlugIn.ItemProperties;
using DataChange = PlugIn.DataChange;
using IHistorical = PlugIn.Interfaces.IHistorical;
using HistoricalValues = PlugIn.Interfaces.HistoricalValues;
using HistoryReadDetails = PlugIn.Interfaces.HistoryReadDetails;
using IAlarmsConditions = PlugIn.Interfaces.IAlarmsConditions;
using Resources;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using static Resources.InterProcess.ExpertConfiguration;
using static Licensing.LicenseManager;

namespace Device
{
    /// <summary>
    /// The wrapper always implements IHistorical, IAlarmsConditions and IMethods, even when the
    /// wrapped device does not; those calls then throw NotSupportedException, and SupportsInterface
    /// reports what the wrapped device really implements.
    /// </summary>
    public class DeviceWrapper : IDevice, IHistorical, IAlarmsConditions, IMethods
    {
        #region InternalFields
        /// <summary>
        /// The plug-in device that nearly every member forwards to; it is set once in the
        /// constructor.
        /// </summary>
        private IDevice m_internaldevice = null;
        private LogTracker m_logger = null;
        /// <summary>
        /// Demo period handed to the license manager: 4 hours is 4 × 3,600,000 = 14,400,000
        /// milliseconds, shared by every instance because the field is static.
        /// </summary>
        private static int m_iDemoTimeOut = (int)(TimeSpan.FromHours(4).TotalMilliseconds);
        /// <summary>
        /// Stays null until Initialize calls LoadAndInitializeLicensing, so LicenseExpired,
        /// Licensed, Browse, Connect and Subscription_DataChanged all depend on Initialize having
        /// run.
        /// </summary>
        private Licensing.LicenseManager m_licensemanager;
        /// <summary>
        /// Created only when InitializeUserAccessControl finds an "ACLFileLocation" setting; while
        /// null, HasAccessControl is false and CheckPermissions allows everything.
        /// </summary>
        private UserAccessControlManager m_accesscontrolmanager;
        /// <summary>
        /// When true, Initialize and CreateSystemItems put the prefix "ns=2;s=" in front of node
        /// ids, so a device named "Sim" gets the NodeID "ns=2;s=Sim".
        /// </summary>
        private readonly bool Usepluginnamespace;
        #endregion

        #region DeviceWrapperProperties
        public Guid UniqueID
        {
            get { return m_internaldevice.UniqueID; }
            // The setter discards its value, so the id always comes from the wrapped device.
            set { }
        }
        public string Name
        {
            get { return m_internaldevice.Name; }
            set { m_internaldevice.Name = value; }
        }
        public string NodeID
        {
            get { return m_internaldevice.NodeID;}
            set { m_internaldevice.NodeID = value;}
        }
        /// <summary>
        /// Reads the license manager, which exists only after Initialize; reading this earlier
        /// dereferences null.
        /// </summary>
        public bool LicenseExpired { get { return m_licensemanager.LicenseExpired; } }
        public bool Licensed { get { return m_licensemanager.Licensed; } }
        public PlugIn.Helpers.SafeDictionary<string, IDeviceItem> DeviceItems
        {
            // Hands out the live cache itself, so callers see and change the same dictionary the
            // wrapper fills during browsing.
            get { return m_deviceitems; }
        }
        public bool HasAccessControl
        {
            get { return m_accesscontrolmanager != null && m_accesscontrolmanager.Enabled; }
        }
        /// <summary>
        /// Serialises calls into the plug-in: reads, writes, subscription changes, browsing,
        /// connecting and history all take this lock. Monitor locks are re-entrant, so
        /// RemoveSubscriptions can call RemoveSubscription while holding it.
        /// </summary>
        private object m_devicelock = new object();
        /// <summary>
        /// Device items keyed by server id (the id after ReplaceText), plus the SiteLicense system
        /// item keyed by its own ItemID; an entry's Refs counts the subscriptions that use it.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<string,IDeviceItem> m_deviceitems = 
            new PlugIn.Helpers.SafeDictionary<string, IDeviceItem>();
        /// <summary>
        /// Branches and other non-item nodes, keyed by server id, except that the root device is
        /// registered under its NodeID and the public AddToInternalList overload keys by ItemID.
        /// </summary>
        private PlugIn.Helpers.SafeDictionary<string, IDeviceChild> m_devicehierarchy =
            new PlugIn.Helpers.SafeDictionary<string, IDeviceChild>();
        public Dictionary<string,string> ConfigurationSettings
        {
            // Delegates to the plug-in's own dictionary; LoadArguments fills it, and Initialize
            // and InitializeUserAccessControl read it.
            get { return m_internaldevice.ConfigurationSettings; }
            set { m_internaldevice.ConfigurationSettings = value; }
        }
        public bool Connected
        {
            // Reports false when there is no wrapped device; the setter ignores its value, so the
            // property always mirrors the plug-in.
            get { return m_internaldevice?.Connected ?? false; }
            set { }
        }
        public string ExecutablePath { get; private set; }
        public string ApplicationConfiguration { get; private set; }
        public EventHandler CommandRequestHandler { get; set; }
        /// <summary>
        /// Subscriptions keyed by name; AddSubscription adds to it and reuses entries, and
        /// RemoveSubscription removes from it.
        /// </summary>
        private Dictionary<string, DeviceSubscription> Subscriptions { get; set; }

        /// <summary>
        /// used to translate item ids at runtime
        /// </summary>
        private List<ItemMap> TextReplacements = new List<ItemMap>();
        
        #endregion

        #region Events
        /// <summary>
        /// Raised from Subscription_DataChanged, so subscribers hear changes from every
        /// subscription the wrapper created, but only while the license has not expired.
        /// </summary>
        public event DataChange DataChanged;
        /// <summary>
        /// Relays the plug-in's alarm updates once Initialize has hooked
        /// DeviceWrapper_AlarmConditionUpdate to them.
        /// </summary>
        public event Action<IDeviceChild> AlarmConditionUpdate;
        #endregion

        /// <summary>
        /// Only stores its arguments and makes no call into the plug-in; the logger may be null,
        /// which is why most log calls use the null-conditional operator.
        /// </summary>
        public DeviceWrapper(IDevice internaldevice,LogTracker logger,
            string executable_path = null, string application_path = null,bool usepluginnamespace = false)
        {
            m_internaldevice = internaldevice;
            Subscriptions = new Dictionary<string, DeviceSubscription>();
            m_logger = logger;
            ExecutablePath = executable_path;
            ApplicationConfiguration = application_path;
            Usepluginnamespace = usepluginnamespace;
        }


        #region DeviceWrapperMethods

        /// <summary>
        /// Splits the request three ways: calculation items are filled in place from the cache,
        /// system items are kept out of the device read, and only the remaining items go to the
        /// plug-in. The returned list holds only the plug-in's results, so it can be shorter than
        /// the input.
        /// </summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.ReadItems() Item count: " + items.Count);

                var devicestoread = new List<IDeviceItem>();
                var systemitemstoread = new List<IDeviceItem>();
                var calculateditems = new List<CalculationItem>();

                // Calculation items are tested before system items, so an object that matched both
                // casts would be handled as a calculation item.
                foreach (var i in items)
                {
                    var citem = i as CalculationItem;
                    if (citem != null)
                    {
                        calculateditems.Add(citem);
                        continue;
                    }
                    var sitem = i as SystemItem;
                    if (sitem != null)
                    {
                        systemitemstoread.Add(sitem);
                        continue;
                    }
                    devicestoread.Add(i);
                }

                if (calculateditems.Count > 0)
                {
                    foreach (var cItem in calculateditems)
                    {
                        // The value comes from whatever device item is cached under the same
                        // ItemID; a calculation item with no cached entry is left unchanged.
                        if (!DeviceItems.TryGetValue(cItem.ItemID, out var underlyingItem))
                            continue;

                        cItem.Properties.StatusCode = underlyingItem.Properties.StatusCode;
                        cItem.Properties.ServerTimestamp = underlyingItem.Properties.ServerTimestamp;
                        cItem.Properties.SourceTimestamp = underlyingItem.Properties.SourceTimestamp;
                        // Status and both timestamps are copied before the value, so the item
                        // already carries the source's quality when SetValue runs.
                        cItem.SetValue(underlyingItem.Properties.Value);
                    }
                }

                var returnvalues = new List<ItemContainer>();
                if (devicestoread.Count > 0)
                {
                    // An input holding nothing but calculation or system items never reaches the
                    // plug-in and returns an empty list.
                    returnvalues = m_internaldevice.ReadItems(devicestoread);
                }
                else
                {
                    m_logger.WriteInfo("Item count is 0, no read will take place");
                }

                m_logger?.WriteMethodLog(false, "DeviceWrapper.ReadItems() Item count: " + items.Count);

                return returnvalues;
            }
        }
        /// <summary>
        /// Forwards writes to the plug-in under the device lock; an empty input returns an empty
        /// list without calling the plug-in.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainer)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.WriteItems() Item count: " + itemcontainer.Count);

                var returnstatus = new List<ItemContainer>();
                if (itemcontainer.Count > 0)
                {
                    returnstatus = m_internaldevice.WriteItems(itemcontainer);
                }

                m_logger?.WriteMethodLog(false, "DeviceWrapper.WriteItems() Item count: " + itemcontainer.Count);

                return returnstatus;
            }
        }
        /// <summary>
        /// Lowers each item's reference count for this subscription and removes an item from the
        /// plug-in only when this was its last user. A null entry is skipped.
        /// </summary>
        public void RemoveItems(DeviceSubscription subscription, List<IDeviceItem> items)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.RemoveItems() Item count: " + items.Count);

                var itemstoremove = new List<IDeviceItem>();
                var updateratechangecollection = new Dictionary<DeviceSubscription, List<IDeviceItem>>();

                foreach (var item in items)
                {
                    if (item == null)
                        continue;

                    // Example: an item with Refs 2 drops to 1 and stays in place, because another
                    // subscription still uses it.
                    if (item.Refs != 1)
                    {
                        item.DecreaseRef();//don't remove the item if another subscription is using it.
                        continue;
                    }

                    itemstoremove.Add(item);

                    // An item whose rate differs from this subscription's was moved to another
                    // subscription by AddItems; every subscription running at the item's rate gets
                    // it queued for removal as well.
                    if (item.Properties.UpdateRate != subscription.UpdateRate)
                    {
                        foreach (var eachsub in Subscriptions.Where(t => t.Value.UpdateRate == item.Properties.UpdateRate))
                        {
                            if (!updateratechangecollection.ContainsKey(eachsub.Value))
                                updateratechangecollection.Add(eachsub.Value, new List<IDeviceItem>() { item });
                            else
                                updateratechangecollection[eachsub.Value].Add(item);
                        }
                    }

                    // A rate of -1 and Enabled false mark the item as unsubscribed, so a later
                    // AddItems starts it again from Refs 0.
                    item.Properties.UpdateRate = -1;
                    item.Enabled = false;

                    // Brings Refs from 1 to 0, the value AddItems treats as a brand-new item.
                    item.DecreaseRef();

                }

                if (itemstoremove.Count > 0)
                {
                    LogTrace.WriteInfo("21122112 - Innersubscription.RemoveItems");
                    // Removal from this subscription happens before the removals from other
                    // subscriptions collected above.
                    subscription.RemoveItems(itemstoremove);
                }
                foreach (var item in updateratechangecollection)
                {
                    item.Key.RemoveItems(item.Value);
                }

                m_logger?.WriteMethodLog(false, "DeviceWrapper.RemoveItems() Item count: " + items.Count);
            }
        }
        /// <summary>
        /// Raises every non-null item's reference count and sends the plug-in only the items it is
        /// not yet polling for this subscription. An item already held by a slower subscription
        /// moves here, so it is polled at the faster rate. The input list is returned, with each
        /// item's ResultID and UpdateRate updated in place.
        /// </summary>
        public List<IDeviceItem> AddItems(DeviceSubscription subscription, List<IDeviceItem> items)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.AddItems() Item count: " + items.Count);

                var itemstoadd = new List<IDeviceItem>();
                var itemstoenable = new List<IDeviceItem>();

                LogTrace.WriteImportantInfo("24031801 - DeviceWrapper.AddItems() Item count: " + items.Count);
                var hasitem1Displayed = false;
                var hasitem2Displayed = false;
                foreach (var item in items)
                {
                    if (item == null)
                        continue;

                    // Cleared here so that after subscription.AddItems a non-zero ResultID can
                    // only come from this add.
                    item.Properties.ResultID = 0;
                    // Refs 0 means no subscription uses the item yet, so it goes to the plug-in.
                    if (item.Refs == 0)
                    {
                        itemstoadd.Add(item);
                    }
                    else if (!subscription.Items.ContainsKey(item.ItemID))
                    {
                        // Iterates a copy because the loop can remove an emptied subscription from
                        // Subscriptions, and changing a Dictionary while enumerating it throws.
                        foreach (var eachsub in Subscriptions.ToList())
                        {
                            if (eachsub.Value == subscription)
                                continue;

                            if (!eachsub.Value.Items.ContainsKey(item.ItemID))
                                continue;

                            // A larger UpdateRate is slower. Example: an item in a 5000 ms
                            // subscription requested at 1000 ms leaves the 5000 ms one and joins
                            // this one; requested at 10000 ms, it stays where it is.
                            if (eachsub.Value.UpdateRate > subscription.UpdateRate)
                            {
                                if (!hasitem2Displayed)
                                {
                                    hasitem2Displayed = true;
                                    LogTrace.WriteImportantInfo("24031802 - This item is in a different subscription: " + item.Properties.UpdateRate + " " + subscription.UpdateRate);
                                }

                                Subscriptions.TryGetValue(eachsub.Value.Name, out var foundsubscripion);
                                foundsubscripion?.RemoveItems(new List<IDeviceItem>() { item });
                                // A subscription left with no items is removed from the plug-in
                                // and from Subscriptions, so it is not polled empty.
                                if (foundsubscripion.Items.Count == 0)
                                {
                                    //remove the subscription;
                                    m_internaldevice.RemoveSubscription(foundsubscripion);
                                    Subscriptions.Remove(foundsubscripion.Name);
                                }
                                itemstoadd.Add(item);
                            }
                            // Runs once for each other subscription holding the item, so the same
                            // enabled item can be queued for enabling more than once.
                            if (item.Enabled)
                                itemstoenable.Add(item);
                        }
                    }
                    else
                    {
                        if (!hasitem1Displayed)
                        {
                            hasitem1Displayed = true;
                            LogTrace.WriteImportantInfo("24031803 - subscription containsKey: " + item.ItemID);
                        }
                    }
                    // Counted even when the item was already in this subscription; a later
                    // RemoveItems call for this subscription lowers the count again.
                    item.IncreaseRef();
                }


                // With nothing new the plug-in gets no add call, but the enable step below still
                // runs.
                if (itemstoadd.Count > 0)
                {
                    LogTrace.WriteImportantInfo("23110806 - AddItems(). Name: " + subscription.Name + ". newitems: " + itemstoadd.Count());
                    LogTrace.WriteInfo("24070804");
                    bool addresult = subscription.AddItems(itemstoadd);
                    LogTrace.WriteInfo("23110807 - AddItems(). Name: " + subscription.Name + ". newitems: " + itemstoadd.Count() + ". result: " + addresult);
                }
                else
                {
                    LogTrace.WriteImportantInfo("23110808 - AddItems(). Name: " + subscription.Name + ". newitems: " + itemstoadd.Count());
                }

                var hasitem3Displayed = false;
                foreach (var item in itemstoadd)
                {
                    // A zero ResultID means the plug-in accepted the item, which from then on
                    // reports at this subscription's rate.
                    if (item.Properties.ResultID == 0)
                    {
                        item.Properties.UpdateRate = subscription.UpdateRate;
                    }
                    else
                    {
                        hasitem3Displayed = true;
                        // Cancels the IncreaseRef above for an item the plug-in rejected, so the
                        // count does not stay raised for a subscription that never got the item.
                        item.DecreaseRef();
                    }
                }
                if (hasitem3Displayed)
                    LogTrace.WriteImportantInfo(
                        "23110809 - AddItems(). Name: " + subscription.Name + ". newitems: " + itemstoadd.Count());
                LogTrace.WriteImportantInfo("23110810 - AddItems().EnableItems(). Name: " + subscription.Name + ". newitemstoenable: " + itemstoenable.Count());
                // Runs even when the list is empty.
                var newitemstoenable = subscription.EnableItems(itemstoenable, true);
                LogTrace.WriteImportantInfo("23110811 - AddItems().EnableItems(). Name: " + subscription.Name + ". newitemstoenable: " + itemstoenable.Count() + ". results: " + newitemstoenable.Count());

                m_logger?.WriteMethodLog(false, "DeviceWrapper.AddItems() Item count: " + items.Count);

                // The same list instance the caller passed in.
                return items;
            }
        }
        /// <summary>
        /// Enabling applies to every item; disabling applies only to items with Refs below 2, so an
        /// item still shared by another subscription keeps polling. Example: items with Refs 1 and
        /// 3 both asked to disable, and only the first is disabled.
        /// </summary>
        public List<IDeviceItem> EnableItems(DeviceSubscription subscription, List<IDeviceItem> items, bool enable)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.EnableItems() Item count: " + items.Count + " Enable: " + enable);
                // A null subscription returns the list unchanged, without touching any item.
                if (subscription == null)
                    return items;

                if (enable)
                {
                    subscription.EnableItems(items, enable);
                    foreach (var item in items)
                    {
                        item.Enabled = enable;
                    }
                }
                else
                {
                    var itemstodisable = items.Where(i => i.Refs < 2).ToList();
                    subscription.EnableItems(itemstodisable, enable);
                    foreach (var item in itemstodisable)
                    {
                        item.Enabled = enable;
                    }
                }
                

                m_logger?.WriteMethodLog(false, "DeviceWrapper.EnableItems() Item count: " + items.Count + " Enable: " + enable);

                return items;
            }
        }
        /// <summary>
        /// Forwards to the subscription itself under the device lock and returns its result.
        /// </summary>
        public bool EnableSubscription(DeviceSubscription subscription,bool setenabled)
        {
            lock (m_devicelock)
            {
                LogTrace.WriteImportantInfo("23110804 - EnableSubscription. Name: " + subscription.Name + ". setenabled: " + setenabled);
                bool result = subscription.Enable(setenabled);
                LogTrace.WriteImportantInfo("23110805 - Finished EnableSubscription. Name: " + subscription.Name + ". setenabled: " + setenabled + ". result: " + result);
                return result;

            }
        }
        /// <summary>
        /// Exposes ReplaceText, so callers get the server id that the caches use as their key.
        /// </summary>
        public string ReturnServerItemID(string pluginID)
        {
            var returnstring = "";

            returnstring = ReplaceText(pluginID);

            return returnstring;
        }
        public IDeviceItem ReturnItem(string itemid)
        {
            // Takes the dictionary's own lock rather than m_devicelock, so lookups do not wait on
            // a plug-in call in progress.
            lock (m_deviceitems)
            {
                m_deviceitems.TryGetValue(itemid, out var match);
                return match;    
            }
        }
        public IDeviceChild ReturnBranch(string branchid)
        {
            // Branches are looked up first, then device items; ReturnItem takes the item cache's
            // lock while the hierarchy lock is still held.
            lock (m_devicehierarchy)
            {
                m_devicehierarchy.TryGetValue(branchid,out var match);
                if(match == null)
                {
                    // This lets a device item act as a branch, since any device child can be
                    // browsed.
                    match = ReturnItem(branchid);//an item branch is any device child
                }
                return match;
            }
        }
        /// <summary>
        /// Returns an empty list while the license is expired. Otherwise it browses through the
        /// plug-in and caches every child found, so later GetChildByID calls can be answered
        /// locally.
        /// </summary>
        public List<IDeviceChild> Browse(IDeviceChild branch)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.Browse() branch: " + branch.ItemID);

                var returnbranches = new List<IDeviceChild>();

                if (LicenseExpired)
                {
                    m_logger?.WriteError("Expired License. A browse will not be performed.  Returning no items.");
                    return returnbranches;
                }

                returnbranches = m_internaldevice.Browse(branch);
                // Caching translates each child's id and sets its ServerID, so callers get
                // children already carrying server ids.
                AddToInternalList(returnbranches);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.Browse() branch: " + branch.ItemID);
                return returnbranches;
            }
        }

        /// <summary>
        /// Registers the plug-in device itself as a root DeviceBranch under its NodeID; Initialize
        /// calls this after setting NodeID, and a root already present is kept.
        /// </summary>
        private void AddToInternalList(IDevice thedevice)
        {
            lock (m_devicehierarchy)
            {
                if (!m_devicehierarchy.ContainsKey(thedevice.NodeID))
                {
                    m_devicehierarchy.Add(thedevice.NodeID, new DeviceBranch(thedevice.Name,thedevice.NodeID,m_logger,this));
                }
            }
        }

        /// <summary>
        /// Keys by the raw ItemID, unlike the list overload, which keys by translated id; a node
        /// already present is kept.
        /// </summary>
        public void AddToInternalList(IDeviceChild nodetoadd)
        {
            lock (m_devicehierarchy)
            {
                if (!m_devicehierarchy.ContainsKey(nodetoadd.ItemID))
                {
                    m_devicehierarchy.Add(nodetoadd.ItemID, nodetoadd);
                }
            }

        }
        /// <summary>
        /// The cache is keyed by server (translated) id. New device items go into m_deviceitems
        /// with their reference count reset to 0. Anything else, including an item whose server id
        /// is already known, goes into the hierarchy. The first entry for a key wins, and later
        /// duplicates are ignored, except that a device item replaces the bad-status placeholder
        /// GetChildByID cached for a node the plug-in did not have yet.
        /// </summary>
        private void AddToInternalList(List<IDeviceChild> children)
        {
            lock (m_devicehierarchy)
            {
                foreach (var child in children)
                {
                    if (child == null)
                        continue;

                    // ServerID is set on every child, including those whose cache entry already
                    // exists and so are not stored again.
                    string serverid = ReplaceText(child.ItemID);
                    child.ServerID = serverid;

                    var sourceAsDeviceItem = child as IDeviceItem;
                    // Example: GetChildByID caches an UndefinedNode for "X" the plug-in did not
                    // know yet; a later browse returning a real device item "X" replaces it.
                    if (sourceAsDeviceItem != null && (!m_deviceitems.ContainsKey(serverid) || m_deviceitems[serverid] is UndefinedNode))
                    {
                        m_deviceitems[serverid] = sourceAsDeviceItem;
                        // A newly cached item starts with no subscribers, and AddItems treats Refs
                        // 0 as "not yet added".
                        sourceAsDeviceItem.Refs = 0;
                    }
                    else
                    {
                        if (!m_devicehierarchy.ContainsKey(serverid))
                        {
                            m_devicehierarchy.Add(serverid, child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks each child up by its ItemID. A device item found there leaves the item cache with
        /// Refs reset to 0; anything else leaves the hierarchy if present. Null entries are
        /// skipped.
        /// </summary>
        private void RemoveFromInternalList(List<IDeviceChild> children)
        {
            foreach (var child in children)
            {
                if (child == null)
                    continue;

                if ((child as IDeviceItem)!=null && m_deviceitems.ContainsKey(child.ItemID))
                {
                    m_deviceitems.Remove(child.ItemID);
                    (child as IDeviceItem).Refs = 0;
                }
                else
                {
                    if (m_devicehierarchy.ContainsKey(child.ItemID))
                    {
                        m_devicehierarchy.Remove(child.ItemID);
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the given logger, creating one when it is null, and initialises it only if it is
        /// not already initialised.
        /// </summary>
        private void InitializeLogging(LogTracker logger)
        {
            
            m_logger = logger;
            if (m_logger == null)
                m_logger = new LogTracker();
            // The first 8 characters of a new Guid string, for example "3f2a9c1b", make each
            // instance's log name different.
            string loggingId = Guid.NewGuid().ToString().Substring(0, 8);
            if (!m_logger.Initialized)
                m_logger.Initialize("Log Files", "Device Wrapper" + loggingId);
        }

        /// <summary>
        /// Returns the existing subscription when the name is already known; otherwise the plug-in
        /// creates one, the wrapper hooks its data changes, and it is stored by name. The plug-in
        /// may revise updateRate through the ref parameter, but only when it creates a new
        /// subscription.
        /// </summary>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, $"DeviceWrapper.AddSubscription() Parameters: name={sName}, active={active}, updaterate={updateRate}");
                DeviceSubscription existingsub = null;

                var thestartingrate = updateRate;
                // With this option on and no item limit, the rate becomes the name. Example:
                // requests at 1000 ms all map to "1000" and share one subscription, whatever name
                // the client sent.
                if(ExpertConfiguration.ServerOptions.UseUpdateRateAsSubscriptionName && ExpertConfiguration.ServerOptions.SubscriptionItemLimit==0)
                {
                    LogTrace.WriteImportantInfo($"23110801 - Using \"{updateRate}\"  as name for subscription.");
                    sName = updateRate.ToString();
                }
                {
                    Subscriptions.TryGetValue(sName, out existingsub);
                    if (existingsub == null)
                    {
                        LogTrace.WriteImportantInfo("23110801 - Creating m_internaldevice subscription. Name: " + sName + ". Active: " + active + ". rate: " + thestartingrate);
                        // thestartingrate keeps the requested rate, so the logs show the request
                        // rather than the rate the plug-in chose.
                        existingsub = m_internaldevice.AddSubscription(sName, active, ref updateRate);
                        LogTrace.WriteImportantInfo("23110802 - Finished creating m_internaldevice subscription. Name: " + sName + ". Active: " + active + ". rate: " + thestartingrate);
                        // Hooked only for subscriptions created here; RemoveSubscription unhooks
                        // the same handler.
                        existingsub.DataChanged += Subscription_DataChanged;

                        Subscriptions.Add(sName, existingsub);
                        LogTrace.WriteImportantInfo("23110803 - Finished creating subscription. Name: " + sName + ". Active: " + active + ". rate: " + thestartingrate);
                    }
                    else
                    {
                        LogTrace.WriteImportantInfo("23110801.1 - The subscription already existed. Name: " + sName + ". Active: " + active + ". rate: " + thestartingrate);
                    }
                }

                m_logger?.WriteMethodLog(false, $"DeviceWrapper.AddSubscription() name={sName}, active={active}, updaterate={updateRate}");
                return existingsub;
            }
        }

        /// <summary>
        /// Forwards a subscription's changed items to DataChanged with the original sender; while
        /// the license is expired the changes are dropped. Both the logger and the license manager
        /// are used without null checks, so this needs Initialize to have run.
        /// </summary>
        private void Subscription_DataChanged(object sender, List<IDeviceItem> ChangedItems)
        {
            m_logger.WriteMethodLog(true, LogTrace.GetCurrentMethod(1), ChangedItems);

            if (m_licensemanager.LicenseExpired)
                return;

            m_logger.WriteMethodLog(false, LogTrace.GetCurrentMethod(1));

            DataChanged?.Invoke(sender, ChangedItems);
        }

        /// <summary>
        /// Root-level counterpart of Browse(branch): returns an empty list while the license is
        /// expired, and otherwise caches everything the plug-in returns.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true,"DeviceWrapper.Browse() Root Level");

                var returnbranches = new List<IDeviceChild>();
                if (LicenseExpired)
                {
                    m_logger?.WriteError("Expired License.  Returning 0 items");
                    return returnbranches;
                }

                m_logger?.WriteImportantInfo("Attempting to browse the root level.");

                returnbranches = m_internaldevice.Browse();

                m_logger?.WriteImportantInfo("Done browsing the root level. Found: " + returnbranches.Count());

                AddToInternalList(returnbranches);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.Browse() Root Level");

                return returnbranches;
            }
        }

        /// <summary>
        /// Lets the plug-in check and adjust the requested rate through the ref parameter.
        /// </summary>
        public bool CheckUpdateRate(ref int rate)
        {
            lock (m_devicelock)
            {
                return m_internaldevice.CheckUpdateRate(ref rate);    
            }
        }

        /// <summary>
        /// Throws when there is no wrapped device and returns false while the license is expired.
        /// Otherwise it connects only when the plug-in is not already connected and returns the
        /// plug-in's connection state afterwards.
        /// </summary>
        public bool Connect()
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.Connect() Connected= " + Connected);

                // The entry log line reads Connected, which is null-safe, so it runs before this
                // check without failing.
                if (m_internaldevice == null)
                {
                    m_logger?.WriteError("The internal device is null.");
                    m_logger?.WriteMethodLog(false, "DeviceWrapper.Connect()");
                    throw new NullReferenceException("The internal device is null.");
                }

                if (LicenseExpired)
                {
                    m_logger?.WriteError("The License is expired for the server.");
                    m_logger?.WriteMethodLog(false, "DeviceWrapper.Connect()");
                    return false;
                }

                if (!m_internaldevice.Connected)
                {
                    m_logger?.WriteImportantInfo("The internal device was not connected.  Attempting to Connect...");
                    
                    // Connect's own return value is not used; success is judged by reading
                    // Connected afterwards.
                    m_internaldevice.Connect();

                    m_logger?.WriteError("Finished connecting to the internal device.  Connected: " + m_internaldevice.Connected);
                }
                else
                {
                    m_logger?.WriteImportantInfo("Already connected to the internal device.  Connected: " + m_internaldevice.Connected);
                }

                Connected = m_internaldevice.Connected;


                m_logger?.WriteMethodLog(false, "DeviceWrapper.Connect() Connected= " + Connected);

                return Connected;
            }
        }
        /// <summary>
        /// Forwards to the plug-in under the lock; subscriptions and caches are left as they are.
        /// </summary>
        public void Disconnect()
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.Disconnect() Connected= " + Connected);
            
                m_internaldevice.Disconnect();

                m_logger?.WriteMethodLog(false, "DeviceWrapper.Disconnect() Connected= " + Connected);
            }
        }

        /// <summary>
        /// Turns a server id back into the plug-in's id, resolves it from the cache or the plug-in,
        /// and caches the result and its browse path. An id nobody knows still yields a placeholder
        /// node, so the result's TheChild is not null for it. This method does not take
        /// m_devicelock.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.GetChildByID() Identifier= " + Identifier);
            // Incoming ids are server ids, so every lookup below uses the restored plug-in id.
            var unmatched_org = RestoreText(Identifier);
            // Calculation items, calculation attributes and system methods exist only in the
            // wrapper's item cache, so they are returned without asking the plug-in and with an
            // empty browse path.
            if (IsSystemObject(unmatched_org))
            {
                return new ChildReference() { TheChild = m_deviceitems[Identifier], BrowsePath = new List<IDeviceChild>() };
            }

            ChildReference result;
            // Event nodes are always resolved by the plug-in. Every other node type is answered
            // from the local cache when it was browsed or pre-browsed, otherwise by the plug-in.
            if (nodetype == ChildType.Event)
            {
                result = m_internaldevice.GetChildByID(unmatched_org, nodetype);
            }
            else if (m_devicehierarchy.TryGetValue(unmatched_org, out var thechild))
            {
                result = new ChildReference() { TheChild = thechild, BrowsePath = new List<IDeviceChild>() };
            }
            else
            {
                result = m_internaldevice.GetChildByID(unmatched_org, nodetype) ?? new ChildReference();
                // An id unknown to the plug-in too still yields a node, marked with a bad status
                // code and the requested type, rather than null.
                if (result.TheChild == null)
                {
                    result = new ChildReference() { TheChild = new UndefinedNode(unmatched_org, unmatched_org,
                        new ItemProperties() { StatusCode = 0x80320000 })
                    { Type = nodetype }, BrowsePath = new List<IDeviceChild>() };
                }
            }

            // The browse path is cached before the child, so parent branches are stored even when
            // the child's own entry already exists.
            AddToInternalList(result.BrowsePath);
            if (result.TheChild != null)
            {
                AddToInternalList(new List<IDeviceChild>() { result.TheChild });
            }

            m_logger?.WriteMethodLog(false, $"DeviceWrapper.GetChildByID() Identifier= {Identifier}, found in device: {result?.TheChild == null}");
            
            return result;
        }

        /// <summary>
        /// True only when the id is cached and the entry is a CalculationItem, CalculationAttribute
        /// or SystemMethod; plain device items and system items give false.
        /// </summary>
        private bool IsSystemObject(string Identifier)
        {
            return m_deviceitems.ContainsKey(Identifier) &&
                   (m_deviceitems[Identifier] is CalculationItem ||
                    m_deviceitems[Identifier] is CalculationAttribute || m_deviceitems[Identifier] is SystemMethod);
        }

        /// <summary>
        /// Restores the plugin Id.  
        /// used for incoming calls from a client.  
        /// This will find and replace the server Id with the original plugin id.  
        /// </summary>
        private string RestoreText(string itemidtorestore)
        {
            // Applies the maps in list order, each one to the result of the previous one, undoing
            // what ReplaceText did by swapping Output back to Input.
            var replacementid = itemidtorestore;
            foreach (var map in TextReplacements)
            {
                switch (map.Descriptor)
                {
                    case ItemMap.eDescriptor.Prefix:
                        // Example: a Prefix map with Input "Channel1." and Output "Plant." turns
                        // "Plant.Tag1" back into "Channel1.Tag1"; an id without the prefix is left
                        // alone.
                        if (!string.IsNullOrEmpty(map.Output) && replacementid.StartsWith(map.Output))
                        {
                            replacementid = replacementid.Remove(0, map.Output.Length);
                            replacementid = replacementid.Insert(0, map.Input);
                        }
                        else if (string.IsNullOrEmpty(map.Output))
                        {
                            // With an empty Output nothing is removed and Input is put in front of
                            // every id, restoring what ReplaceText stripped. Example: Input "Dev."
                            // and Output "" turn "Tag1" into "Dev.Tag1".
                            replacementid = replacementid.Remove(0, map.Output.Length);
                            replacementid = replacementid.Insert(0, map.Input);
                        }
                        break;
                    case ItemMap.eDescriptor.Suffix:
                        // Example: Input ".PV" and Output ".Value" turn "Tank.Value" into
                        // "Tank.PV".
                        if (!string.IsNullOrEmpty(map.Output) && replacementid.EndsWith(map.Output))
                        {
                            replacementid = replacementid.Remove(replacementid.Length - map.Output.Length, map.Output.Length);
                            replacementid += map.Input;
                        }
                        else if (string.IsNullOrEmpty(map.Output))
                        {
                            // Removing zero characters leaves the id intact, so with an empty
                            // Output Input is simply appended to every id.
                            replacementid = replacementid.Remove(replacementid.Length - map.Output.Length, map.Output.Length);
                            replacementid += map.Input;
                        }
                        break;
                    // Replace replaces every occurrence of Output, not only the first.
                    case ItemMap.eDescriptor.Replace:
                        replacementid = replacementid.Replace(map.Output, map.Input);
                        break;
                }
            }

            return replacementid;
        }

        /// <summary>
        /// Replaces the outgoing id from the plugin so the server shows readable text.
        /// </summary>
        public string ReplaceText(string actualid)
        {
            // Applies every map in list order to the outgoing plug-in id; maps that do not match
            // leave the id as it is.
            var replacementid = actualid;
            foreach (var map in TextReplacements)
            {
                switch (map.Descriptor)
                {
                    case ItemMap.eDescriptor.Prefix:
                        // Every string starts with "", so a Prefix map with an empty Input puts
                        // Output in front of every id. Example: Input "Channel1." and Output
                        // "Plant." turn "Channel1.Tag1" into "Plant.Tag1".
                        if (replacementid.StartsWith(map.Input))
                        {
                            replacementid = replacementid.Remove(0, map.Input.Length);
                            replacementid = replacementid.Insert(0, map.Output);
                        }
                        break;
                    case ItemMap.eDescriptor.Suffix:
                        // Example: Input ".PV" and Output ".Value" turn "Tank.PV" into
                        // "Tank.Value".
                        if (replacementid.EndsWith(map.Input))
                        {
                            replacementid = replacementid.Remove(replacementid.Length - map.Input.Length, map.Input.Length);
                            replacementid += map.Output;
                        }
                        break;
                    case ItemMap.eDescriptor.Replace:
                        replacementid = replacementid.Replace(map.Input, map.Output);
                        break;
                }
            }

            return replacementid;
        }

        /// <summary>
        /// Branches and methods give "b:"; items, node items, attributes and events give "i:". Any
        /// other type gives ":" alone.
        /// </summary>
        public string GetTypeID(IDeviceChild item)
        {
            string id = "";
            switch (item.Type)
            {
                case ChildType.Branch:
                    id = "b";
                    break;
                case ChildType.Item:
                    id = "i";
                    break;
                case ChildType.NodeItem:
                    id = "i";
                    break;
                case ChildType.Method:
                    id = "b";
                    break;
                case ChildType.Attribute:
                    id = "i";
                    break;
                case ChildType.Event:
                    id = "i";
                    break;
            }

            // The colon is appended even when no case matched.
            id += ":";
            return id;
        }
        /// <summary>
        /// Resolves each id through GetChildByID in order, so result i belongs to Identifiers[i];
        /// repeated ids are resolved again each time, and unknown ids give placeholder nodes rather
        /// than gaps.
        /// </summary>
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.GetChildrenByID() Identifier Count: " + Identifiers.Count);

            var returnchildren = new List<ChildReference>();
            var duplicatetrack = new Dictionary<string, int>();
            var missingnodes = new List<string>();

            // Each call caches its result, so earlier ids can already be answered from the cache
            // when later ones are resolved.
            for (var i = 0; i < Identifiers.Count; i++)
            {
                var thenewblock = GetChildByID(Identifiers[i], nodetype);
                returnchildren.Add(thenewblock);
            }
            m_logger?.WriteMethodLog(false, $"DeviceWrapper.GetChildByID() Identifiers count= {Identifiers.Count}, found in device: {Identifiers.Count}");

            return returnchildren;
        }

        /// <summary>
        /// The order matters: licensing comes first because CreateSystemItems reads the
        /// site-license flag, and the root branch is registered only after NodeID is set. The
        /// return value is the plug-in's own Initialize result.
        /// </summary>
        public bool Initialize()
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.Initialize()");

                // Can throw when neither the registry nor the expert configuration supplies a key
                // and the plug-in's UniqueID is empty.
                LoadAndInitializeLicensing(ConfigurationSettings);
                CreateSystemItems();

                // The id map is loaded only after this call, so ids the plug-in reports while
                // initialising are not translated.
                bool connectresult = m_internaldevice.Initialize();
                // Example: a device named "Sim" gets NodeID "ns=2;s=Sim" with the namespace option
                // and "Sim" without it.
                m_internaldevice.NodeID = Usepluginnamespace ? "ns=2;s=" + m_internaldevice.Name : m_internaldevice.Name;
                AddToInternalList(m_internaldevice);


                // Alarm updates from the plug-in reach AlarmConditionUpdate only through this
                // subscription, and only when the plug-in implements IAlarmsConditions.
                if (m_internaldevice is IAlarmsConditions)
                {
                    (m_internaldevice as IAlarmsConditions).AlarmConditionUpdate += DeviceWrapper_AlarmConditionUpdate;
                }
                // Example: a ConfigurationPath of "C:\cfg\Plant.xml" gives the map file
                // "C:\cfg\Plant Item ID Map.csv".
                if (ConfigurationSettings.TryGetValue("ConfigurationPath", out string configpath))
                {
                    var mapfilename = Path.GetFileNameWithoutExtension(configpath) + " Item ID Map.csv";
                    configpath = Path.Combine(Path.GetDirectoryName(configpath), mapfilename);

                    // File.Create returns an open FileStream; closing it at once releases the
                    // handle so the map loader can open the new empty file.
                    if (!File.Exists(configpath))
                        File.Create(configpath)?.Close();

                    List<ResourceInfo> firstresources = null, secondresources = null;
                    // Replaces the whole map list; without a ConfigurationPath setting the list
                    // stays empty and ids pass through untranslated.
                    TextReplacements = Excelxml.GetTextReplacements(out firstresources, out secondresources, configpath, DataPool.Separator);
                }

                m_logger?.WriteMethodLog(false, "DeviceWrapper.Initialize() DeviceResult= " + connectresult);

                return connectresult;
            }
        }

        /// <summary>
        /// Builds the access control manager from the ACL file, applies the log level, and starts
        /// the pre-browse on a thread-pool task that is not awaited. Exceptions are logged rather
        /// than thrown to the caller.
        /// </summary>
        public void InitializeUserAccessControl()
        {
            try
            {
                if (ConfigurationSettings.TryGetValue("ACLFileLocation", out string acf))
                {
                    // The plug-in device's name is passed along with the ACL file path.
                    m_accesscontrolmanager = new UserAccessControlManager(acf, m_internaldevice.Name, m_logger);

                    try
                    {
                        // A manager with nothing loaded gets a fresh rule set with enforcement
                        // turned off, so a missing file does not block access.
                        if (m_accesscontrolmanager.UserAccessControl == null)
                        {
                            m_accesscontrolmanager.UserAccessControl = new UserAccessControl();
                            m_accesscontrolmanager.UserAccessControl.Options.Enabled = false;
                        }

                        // Saving creates the ACL file with the current rules when it does not
                        // exist yet.
                        if (!File.Exists(acf))
                        {
                            m_accesscontrolmanager.SaveXml();
                        }

                    }
                    catch (Exception e)
                    {
                        m_logger?.WriteError(24103001, e);
                    }

                    // An unparseable LoggingLevel leaves the manager's level as it was.
                    if (ConfigurationSettings.TryGetValue("LoggingLevel", out string logsetting))
                    {
                        if (Enum.TryParse(logsetting, out FilterChoices filter))
                        {
                            m_accesscontrolmanager.Logging = filter;
                        }
                    }

                    //backup plan
                    if (ConfigurationSettings.TryGetValue("ACLLogging", out string logTF))
                    {
                        // Applied after LoggingLevel, so when both settings are present this one
                        // wins: true gives Warning, false gives Off.
                        if (bool.TryParse(logTF, out bool tf))
                        {
                            m_accesscontrolmanager.Logging = tf ? FilterChoices.Warning : FilterChoices.Off;
                        }
                    }

                    m_logger?.WriteMethodLog(false, "DeviceWrapper.Initialize() LoggingLevel= " + m_accesscontrolmanager.Logging);
                }

                // The pre-browse runs even when no ACL setting exists; its own try/catch logs
                // anything it throws, because exceptions on that thread do not reach the catch
                // below.
                Task.Run(AccessControlPreBrowse);
            }
            catch (Exception e)
            {
                m_logger?.WriteError(24110803, e);
            }
        }

        /// <summary>
        /// Only when pre-browsing is enabled, it resolves each node named in the ACL hierarchy
        /// through the plug-in, caches it with its browse path, and browses down from it so
        /// permissions can be checked against nodes not yet browsed by clients.
        /// </summary>
        private void AccessControlPreBrowse()
        {
            try
            {
                // A missing rule set counts as "not enabled", since null is not equal to true.
                if (m_accesscontrolmanager.UserAccessControl?.Options.PreBrowseNodes != true)
                {
                    return;
                }

                // Takes a copy before looping, so the cache updates made while browsing do not
                // disturb the enumeration.
                var nodelist = m_accesscontrolmanager.GetHeirarchyList();
                if (nodelist == null || nodelist.Count() == 0)
                {
                    return;
                }
                foreach (var nextkey in nodelist.ToList())
                {
                    // Every entry is looked up as a Branch, and nodes the plug-in cannot resolve
                    // are skipped.
                    var ChildRecordReference = m_internaldevice.GetChildByID(nextkey, ChildType.Branch);
                    if (ChildRecordReference == null || ChildRecordReference.TheChild == null)
                    {
                        continue;
                    }
                    AddToInternalList(ChildRecordReference.BrowsePath);
                    if (ChildRecordReference.TheChild != null)
                    {
                        AddToInternalList(new List<IDeviceChild>() { ChildRecordReference.TheChild });
                    }

                    // Starts at layer 0 under the configured id.
                    PreBrowseInnerLayer(ChildRecordReference.TheChild, nextkey,0);
                }
            }
            catch (Exception e)
            {
                m_logger?.WriteError(24110702, e);
            }
        }
        /// <summary>
        /// Browses a node's children and records each Branch or Item child under its direct
        /// parent's id, then recurses into every child. Layers 0 to 3 are browsed, so at most four
        /// levels below each configured node are visited.
        /// </summary>
        private void PreBrowseInnerLayer(IDeviceChild branch,string key, int layer)
        {
            if (branch == null)
                return;

            // Example: layer 0 browses the configured node's children, layer 3 browses the fourth
            // level down, and layer 4 stops.
            if (layer > 3)
                return;

            // A null branch returns before this line; here the plug-in's Browse on the branch does
            // the work.
            var innerresults = branch.Browse();
            foreach (var innerresult in innerresults)
            {
                switch (innerresult.Type)
                {
                    case ChildType.Branch:
                    case ChildType.Item:
                        // The type recorded is the runtime class name of the child, not its
                        // ChildType.
                        m_accesscontrolmanager.UpdateHeirarchyItemsCache(key, new SecurityResourceInformation() { ID = innerresult.ItemID, Name = innerresult.Name, Type = innerresult.GetType().Name });
                        break;
                }
                
                // Every child is recursed into, including methods and attributes, even though only
                // branches and items are recorded.
                PreBrowseInnerLayer(innerresult, innerresult.ItemID, layer + 1);
            }

            // Children are cached after their own subtree, so the deepest levels reach the cache
            // first.
            AddToInternalList(innerresults);
        }

        private void DeviceWrapper_AlarmConditionUpdate(IDeviceChild areafolder)
        {
            AlarmConditionUpdate?.Invoke(areafolder);
        }

        /// <summary>
        /// Builds the license information and starts the license manager. The license key comes
        /// from the registry default value, then the expert configuration's key, then the
        /// "LicenseKey" setting, and last the plug-in's UniqueID as text.
        /// </summary>
        private void LoadAndInitializeLicensing(Dictionary<string,string> configsettings)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.InitializeLicensing()");
            var lic = new InformationPack();

            try
            {
                m_logger?.WriteInfo("InitializeLicensing...(1 of 8)");
                // A failure here or in the registry read below is logged as information, and
                // licensing continues with whatever was gathered.
                lic = Licensing.LicenseManagerStatic.LoadLicensingFromRegistry();
                m_logger?.WriteInfo("InitializeLicensing...(2 of 8)");
                // The block runs only when the key exists under LocalMachine, and each registry
                // value it reads may be null.
                using (var registrykey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\OPC Expert"))
                {
                    if (registrykey != null)
                    {
                        lic.LicenseKey = registrykey.GetValue("")?.ToString();
                        lic.Name = registrykey.GetValue("Name")?.ToString();
                        lic.Company = registrykey.GetValue("CompanyName")?.ToString();
                        lic.Email = registrykey.GetValue("Email")?.ToString();
                        lic.Phone = registrykey.GetValue("Phone")?.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                m_logger?.WriteInfo("InitializeLicensing...(2.1 of 8) " + e.Message);
            }

            configsettings.TryGetValue("ExpertConfiguration", out string ecpath);
            m_logger?.WriteInfo("InitializeLicensing...(3 of 8)");
            // The expert configuration is loaded even when the registry already gave a key,
            // because OPCEx and OPCExLocation always come from it.
            var critical = Resources.InterProcess.ExpertConfiguration.LoadFromFile(ecpath,true).Settings;
            m_logger?.WriteInfo("InitializeLicensing...(4 of 8)");


            // An empty registry key falls back to the configuration file's key; critical may be
            // null, giving a null key.
            if (string.IsNullOrEmpty(lic.LicenseKey))
                lic.LicenseKey = critical?.LicenceKey;

            lic.OPCEx = critical?.OPCEx;
            lic.OPCExLocation = critical?.OPCExLocation;
            
            // Without a key, the UniqueID check below throws even when a "LicenseKey" setting is
            // present.
            if (string.IsNullOrEmpty(lic.LicenseKey))
            {
                configsettings.TryGetValue("LicenseKey", out string demoKey);
                if (m_internaldevice.UniqueID == Guid.Empty)
                    throw new NullReferenceException("The plugin device's UniqueID has not been set.  Unable to initialize the device");
                // Example: no setting and a UniqueID of 1b4e28ba-2fa1-11d2-883f-0016d3cca427 make
                // that Guid text the key.
                if (demoKey == null)
                {
                    demoKey = m_internaldevice.UniqueID.ToString();
                }
                lic.LicenseKey = demoKey;
            }

            m_logger?.WriteInfo("InitializeLicensing...(5 of 8)");
            // The manager gets the 4-hour demo timeout, the gathered information and the version
            // of the executing assembly.
            m_licensemanager = new Licensing.LicenseManager(m_iDemoTimeOut,lic,System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            m_logger?.WriteInfo("InitializeLicensing...(6 of 8)");
            // Handlers are attached before Initialize, so events raised while initialising are not
            // missed.
            m_licensemanager.DemoExpired += DemoExpired;
            m_licensemanager.KeyChanged += LicenseKey_Changed;
            m_logger?.WriteInfo("InitializeLicensing...(7 of 8)");
            m_licensemanager.Initialize();
            m_logger?.WriteInfo("InitializeLicensing...(8 of 8)");

            m_logger?.WriteMethodLog(false, "DeviceWrapper.InitializeLicensing()");
        }

        /// <summary>
        /// Adds the read-only SiteLicense item, which the plug-in does not know about, to the item
        /// cache under its ItemID; ReadItems keeps it out of device reads.
        /// </summary>
        private void CreateSystemItems()
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.CreateSystemItems()");
            // The value is taken once, when the item is created; nothing shown here updates it if
            // the license changes later.
            var properties = new ItemProperties() { StatusCode = 0, Writeable = false, DataType = typeof(bool), Value = m_licensemanager.SiteLicense };
            var nodeprefix = Usepluginnamespace ? "ns=2;s=" : "";
            // The node prefix follows the same namespace option as the device NodeID, so both ids
            // use one scheme.
            var sitelicenseitem = new SystemItem("SiteLicense", $@"{nodeprefix}localhost->_System->SiteLicense", properties);
            m_deviceitems.Add(sitelicenseitem.ItemID, sitelicenseitem);

            m_logger?.WriteMethodLog(false, "DeviceWrapper.CreateSystemItems()");
        }

        /// <summary>
        /// Runs when the demo period ends: it disconnects the plug-in under the device lock, so no
        /// read or write is in progress at that moment.
        /// </summary>
        private void DemoExpired(object sender, EventArgs e)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.DemoExpired()");

                // Any exception from the plug-in is swallowed, so it never travels back into the
                // license manager that raised the event.
                try
                {
                    m_internaldevice.Disconnect();
                }
                catch (Exception)//ignore it
                {
                }
                m_logger?.WriteMethodLog(false, "DeviceWrapper.DemoExpired()");
            }
        }

        /// <summary>
        /// Only logs warnings; the license manager and the running connection stay as they are.
        /// </summary>
        private void LicenseKey_Changed(object sender, InformationPack newkey)
        {
            m_logger.WriteWarning("The licensing key has been updated.  This could cause a potential licensing issue for the plugin server");
            m_logger.WriteWarning("It is recommended to run OPC Expert on this computer and make sure the licensing is activated and then restart the plugin server");
        }

        /// <summary>
        /// Copies every app setting into the plug-in's configuration dictionary, then lets the
        /// plug-in parse the same collection. It must run before Initialize, which reads those
        /// settings.
        /// </summary>
        public bool LoadArguments(NameValueCollection appsettings)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.LoadArguments()");

                foreach (var key in appsettings)
                {
                    m_logger?.WriteInfo($"Setting: {key}: {appsettings[key.ToString()]}");
                    // Dictionary.Add throws on a key that already exists, so calling this twice
                    // with the same settings fails on the first repeated key.
                    m_internaldevice.ConfigurationSettings.Add(key.ToString(), appsettings[key.ToString()]);
                }

                var result = m_internaldevice.LoadArguments(appsettings);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.LoadArguments()");

                return result;
            }
            
        }
        /// <summary>
        /// Forgets the subscription by name, unhooks its data changes and asks the plug-in to
        /// remove it. An exception is logged and the method returns false.
        /// </summary>
        public bool RemoveSubscription(DeviceSubscription subscription)
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.RemoveSubscription()", subscription.UpdateRate);
                bool value = false;
                try
                {
                    {
                        // A subscription without a name cannot be found in the dictionary, so it
                        // is only logged, but the plug-in is still asked to remove it.
                        if (subscription.Name == null)
                        {
                            LogTrace.WriteWarning(GetType().Name + "." + LogTrace.GetCurrentMethod(1) + " - Encountered a " + subscription.GetType().Name + " with an empty Name property");
                        }
                        else
                        {
                            Subscriptions.Remove(subscription.Name);
                        }
                        // Unhooked before the plug-in removal, so no late change from this
                        // subscription is forwarded.
                        subscription.DataChanged -= Subscription_DataChanged;
                        value = m_internaldevice.RemoveSubscription(subscription);
                    }

                    
                }
                catch (Exception e)
                {
                    m_logger?.WriteError("An error occurred removing the subscription:" + e);
                }
                m_logger?.WriteMethodLog(false, "DeviceWrapper.RemoveSubscription()", subscription.UpdateRate);
                return value;
            }
        }
        /// <summary>
        /// Removes every tracked subscription through RemoveSubscription, which re-enters the same
        /// lock.
        /// </summary>
        public bool RemoveSubscriptions()
        {
            lock (m_devicelock)
            {
                m_logger?.WriteMethodLog(true, "DeviceWrapper.RemoveSubscriptions()");
                bool value = false;

                try
                {
                    // A copy is needed because RemoveSubscription removes entries from
                    // Subscriptions during the loop.
                    foreach (var sub in Subscriptions.ToList())
                    {
                        RemoveSubscription(sub.Value);
                    }
                }
                catch (Exception)
                {
                    value = false;
                }

                m_logger?.WriteMethodLog(false, "DeviceWrapper.RemoveSubscriptions()");
                return value;
            }
        }

        /// <summary>
        /// Checks the wrapped device's runtime type, because the wrapper itself always implements
        /// the optional interfaces.
        /// </summary>
        public bool SupportsInterface(Type theinterface)
        {
            return m_internaldevice.GetType().GetInterfaces().Contains(theinterface);
        }

        /// <summary>
        /// Returns null when the plug-in is disconnected and throws NotSupportedException when it
        /// has no history support; only the read itself runs under the device lock.
        /// </summary>
        public List<HistoricalValues> HistoryRead(List<IDeviceItem> items, HistoryReadDetails options)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.HistoryRead()");
            if (!m_internaldevice.Connected)
                return null;

            if (!(m_internaldevice is IHistorical historical))
            {
                throw new NotSupportedException("Historical access is not supported by the " + Name + " device.");
            }

            lock (m_devicelock)
            {
                var result = historical.HistoryRead(items, options);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.HistoryRead()");

                return result;
            }
        }
        /// <summary>
        /// Same pattern as HistoryRead, but forwards to the plug-in's processed (aggregate) read.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<IDeviceItem> items, HistoryReadDetails options)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.HistoryReadProcessed()");

            if (!m_internaldevice.Connected)
                return null;

            if (!(m_internaldevice is IHistorical historical))
            {
                throw new NotSupportedException("Historical access (Processed) is not supported by the " + Name + " device.");
            }

            lock (m_devicelock)
            {
                var result = historical.HistoryReadProcessed(items, options);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.HistoryReadProcessed()");
                return result;
            }
        }

        /// <summary>
        /// Returns null when disconnected. System methods are answered by the wrapper without
        /// touching the plug-in; other methods need the plug-in to implement IMethods, or
        /// NotSupportedException is thrown.
        /// </summary>
        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.CallMethod()");

            if (!m_internaldevice.Connected)
                return null;

            // A connected plug-in is required even for system methods, because the connection
            // check comes first.
            if (themethod is SystemMethod systemmethod)
            {
                var returnvalue = systemmethod.Call(inputarguments);
                m_logger?.WriteMethodLog(false, "DeviceWrapper.CallMethod()");
                return returnvalue;
            }

            if (!(m_internaldevice is IMethods methods))
            {
                throw new NotSupportedException("Method access is not supported by the " + Name + " device.");
            }

            lock (m_devicelock)
            {
                // The plug-in's result is cast to List<object>, so any other return type throws
                // InvalidCastException.
                var result = (List<object>)(methods?.CallMethod(themethod, inputarguments));

                m_logger?.WriteMethodLog(false, "DeviceWrapper.CallMethod()");

                return result;
            }
        }
        

        /// <summary>
        /// Looks the id up through the plug-in as a Branch, removes the node it finds from the
        /// local caches, and then tells the plug-in to remove the id.
        /// </summary>
        public void RemoveChildByID(string itemid)
        {
            var child = m_internaldevice.GetChildByID(itemid, ChildType.Branch);
            if (child.TheChild != null)
                RemoveFromInternalList(new List<IDeviceChild>() {child.TheChild});
            // The plug-in is told about the removal whether or not a node was found to drop from
            // the caches.
            m_internaldevice.RemoveChildByID(itemid);
        }

        /// <summary>
        /// Every subscription is removed, and its data-change handler unhooked, before the plug-in
        /// is told that all sessions closed.
        /// </summary>
        public void AllSessionsClosed()
        {
            lock (m_devicelock)
            {
                RemoveSubscriptions();
                m_internaldevice.AllSessionsClosed();
            }
        }

        /// <summary>
        /// Returns true when there is nothing to check or no access control manager; otherwise the
        /// manager decides.
        /// </summary>
        public bool CheckPermissions(SecurityObject securityobject)
        {
            if (securityobject == null)
            {
                return true;
            }

            if (m_accesscontrolmanager == null)
            {
                return true;
            }

            return m_accesscontrolmanager.CheckPermission(securityobject);
        }

        /// <summary>
        /// Forwards to the plug-in with no lock and no license check.
        /// </summary>
        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return m_internaldevice.GetItemProperties(items);
        }

        /// <summary>
        /// Always throws; condition refresh is not offered through this wrapper.
        /// </summary>
        public void ConditionRefresh(List<IDeviceChild> Items)
        {
            throw new NotSupportedException("Condition refresh is not supported by the " + Name + " device.");
        }

        /// <summary>
        /// Does nothing while disconnected and throws NotSupportedException without alarm support;
        /// otherwise it forwards to the plug-in's SubscribeToEvents for the given node under the
        /// device lock.
        /// </summary>
        public void SubscribeToAllEvents(IDeviceChild Item, bool unsubscribe)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.SubscribeToAllEvents()");

            if (!m_internaldevice.Connected)
                return;

            if (!(m_internaldevice is IAlarmsConditions alarmsconditions))
            {
                throw new NotSupportedException("alarms and conditions access is not supported by the " + Name + " device.");
            }

            lock (m_devicelock)
            {
                alarmsconditions.SubscribeToEvents(Item, unsubscribe);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.SubscribeToAllEvents()");
            }
        }

        /// <summary>
        /// Always throws; only subscription by node, through the other overload, is offered.
        /// </summary>
        public void SubscribeToEvents(object sourceId, uint subscriptionId, IDeviceChild monitoredItem, bool unsubscribe)
        {
            throw new NotSupportedException("Subscribing to events by source is not supported by the " + Name + " device.");
        }

        /// <summary>
        /// Same path as SubscribeToAllEvents, and it also logs under that method's name.
        /// </summary>
        public void SubscribeToEvents(IDeviceChild monitoredItem, bool unsubscribe)
        {
            m_logger?.WriteMethodLog(true, "DeviceWrapper.SubscribeToAllEvents()");

            if (!m_internaldevice.Connected)
                return;

            if (!(m_internaldevice is IAlarmsConditions alarmsconditions))
            {
                throw new NotSupportedException("alarms and conditions access is not supported by the " + Name + " device.");
            }

            lock (m_devicelock)
            {
                alarmsconditions.SubscribeToEvents(monitoredItem, unsubscribe);

                m_logger?.WriteMethodLog(false, "DeviceWrapper.SubscribeToAllEvents()");
            }
        }
        #endregion
    }
}
