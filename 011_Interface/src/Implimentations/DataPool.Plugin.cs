using Licensing;
using PlugIn;
using EStatusCode = Opc.Ua.StatusCodes;
using Resources;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ItemProperties = PlugIn.ItemProperties;
using DataChange = PlugIn.DataChange;

namespace Interface.Implimentations
{
    public class DMRetrieveActivationFile : IDeviceMethod
    {
        DataPool m_datapool;
        #region IDeviceMethod
        public bool Enabled { get; set; }
        public ChildType Type { get => ChildType.Method; set { } }

        public string ItemID { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;

        public DMRetrieveActivationFile(string name, string id, DataPool datapool, ItemProperties properties)
        {
            Name = name;
            m_datapool = datapool;
            ItemID = id;
            Properties = properties == null ? new ItemProperties() : properties;
            CreateInputArguments();
            CreateOutputArguments();
        }

        void CreateInputArguments()
        {
            var properties = new ItemProperties() { DataType = typeof(string), Value = false, StatusCode = (uint)EStatusCode.Good, Writeable = false };
            properties.Description = "A JSON string in the form of the activation information packet. An empty input argument will retrieve the current EAF without settings licensing paramters in the registry.";
            DataAttribute child = new DataAttribute("String Parameter", ItemID + ".String Parameter", DataAttribute.AttributeItems.InputArgument, properties);
            Children.Add(child.ItemID, child);
        }
        void CreateOutputArguments()
        {
            var name = "Success";
            var properties = new ItemProperties() { DataType = typeof(bool), Value = 0, StatusCode = (uint)EStatusCode.Good, Writeable = false };
            properties.Description = "True if the configuration edited successfully.";
            DataAttribute child = new DataAttribute(name, ItemID + "." + name, DataAttribute.AttributeItems.OutputArgument, properties);
            Children.Add(child.ItemID, child);
            name = "First Parameter";
            properties = new ItemProperties() { DataType = typeof(string), Value = false, StatusCode = (uint)EStatusCode.Good, Writeable = false };
            properties.Description = "A string containing the EAF (Expert Activation File). A message containing the error thrown during editing.";
            child = new DataAttribute(name, ItemID + "." + name, DataAttribute.AttributeItems.OutputArgument, properties);
            Children.Add(child.ItemID, child);
            name = "Second Parameter";
            properties = new ItemProperties() { DataType = typeof(string), Value = false, StatusCode = (uint)EStatusCode.Good, Writeable = false };
            properties.Description = "A JSON string containing the " + nameof(LicenseManager.InformationPack) + " object.";
            child = new DataAttribute(name, ItemID + "." + name, DataAttribute.AttributeItems.OutputArgument, properties);
            Children.Add(child.ItemID, child);
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        #region IDeviceMethod
        public List<object> Call(List<object> arguments)
        {
            List<object> results = new List<object>();
            bool overallSuccess = false;
            try
            {
                // The build and revision numbers are read as days since 2000-01-01 and two-second
                // units since midnight; build 8000, revision 21600 gives 2021-11-27 12:00, so the
                // string becomes "Major.Minor.2111.27.12.00".
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                DateTime baseDate = new DateTime(2000, 1, 1);
                baseDate = baseDate.AddDays(v.Build);
                var dt = baseDate.AddSeconds(v.Revision * 2);
                string versionNumber = v.Major + "." + v.Minor + "." + (dt.Year - 2000) + dt.Month.ToString("00") + "." + dt.Day.ToString("00") + "." + dt.Hour.ToString("00") + "." + dt.Minute.ToString("00");
                // Only a string first argument is used; a missing, null or non-string argument
                // skips the activation update and just returns the current activation file.
                var s = arguments.FirstOrDefault() as string;
                LicenseManager.InformationPack ip;
                // Activation info is applied only when the input parses as an InformationPack;
                // text that fails to parse is ignored without an error.
                if (s != null && s.JsonTryParseTo(out ip))
                {
                    LicenseManagerStatic.SetActivationInfoStatic(ip);
                    overallSuccess = true;
                }
                // The activation result is added first, so on success the results read: overall
                // flag, activation result, activation file JSON.
                var activated = LicenseManagerStatic.SetActivationInformation("", "", "", "", versionNumber);
                results.Add(activated);
                var eaf = LicenseManager.LoadLicensingFromRegistry();
                // Settings values override the ones loaded from the registry only when settings
                // are present.
                if (ExpertConfiguration.Settings != null)
                {
                    eaf.LicenseKey = ExpertConfiguration.Settings.LicenceKey;
                    eaf.OPCEx = ExpertConfiguration.Settings.OPCEx;
                    eaf.OPCExLocation = ExpertConfiguration.Settings.OPCExLocation;
                }
                // Reaching this point with a JSON-convertible file marks the call successful even
                // when no activation info was applied.
                if (eaf.TryParseToJson(out string str))
                {
                    results.Add(str);
                    overallSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // On an exception the error text is the only entry after whatever results were
                // already added, so its position in the list depends on how far the call got.
                results.Add($"MethodCall: {Name}: An error occurred when activating OPC Expert from \"{ItemID}\". Error: {ex}");
            }
            finally
            {
                // This message is added only when nothing was added at all, which happens only if
                // an exception occurs before the first result and the catch adds nothing.
                if (!results.Any()) //if no errors occured add a success message
                    results.Add($"MethodCall: {Name}: Activation was successful. No errors occurred.");
                // The overall flag is always inserted at index 0, so callers can read success from
                // the first element whatever happened.
                results.Insert(0, overallSuccess); //Add the overAllResult true or false.
            }
            return results;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Every child is assumed to be a DataAttribute; the constructor adds nothing else.
            return Children.Values.Where((c) => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where((c) => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // The count never drops below zero, so extra releases are harmless.
            if (Refs > 0) Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Method nodes hold no value, so writes are ignored.
        /// </summary>
        public void SetValue(object value) { }

        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion

    }

    public class DataItem : IDeviceItem, Helpers.IResourceType
    {
        DataPool m_pool;
        EItem m_item;
        /// <summary>
        /// default type
        /// </summary>
        public ChildType Type { get; set; } = ChildType.Item;
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// The item ID is the fully qualified datapool path, which subscriptions use as their
        /// lookup key.
        /// </summary>
        public DataItem(DataPool datapool, EItem item)
        {
            Children = new Dictionary<string, IDeviceChild>();
            Name = item.UserFriendlyName;
            var path = DataPool.GetFullyQualifedPath(item);
            ItemID = path;
            // Items start disabled until a subscription enables them.
            Enabled = false;
            Properties = new ItemProperties();
            Properties.DataType = item.Properties.DataType;
            Properties.Value = item.Properties.Value;
            Properties.StatusCode = item.Properties.StatusCode.Code;
            Properties.Writeable = item.Properties.Writeable;
            m_pool = datapool;
            m_item = item;
        }
        public bool Enabled { get; set; }
        public string ItemID { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; }
        public int Refs { get; set; }

        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }

        public List<IDeviceChild> Browse()
        {
            var children = new List<Resource>();
            var list = new List<IDeviceChild>();
            // Only UA items have browsable children; any other item returns an empty list.
            if (m_item is UAItem)
            {
                children = m_pool.Browse(m_item);
                list = Helpers.StaticHelpers.CreateDeviceChildren(m_pool, children);
                // A copy of the list is enumerated because duplicates are appended to the original
                // during the loop.
                foreach (var child in list.ToList())
                {
                    if (Children.ContainsKey(child.ItemID))
                        list.Add(child);//Add a duplicate item rather than overwriting the old one and thereby possibly cancelling out an enable function
                    else
                        Children.Add(child.ItemID, child);
                }
            }
            return list;

        }

        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public Resource GetResource()
        {
            return m_item;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // Datapool properties carry their own status, timestamp and result; any other value is
            // treated as a direct write stamped Good at the current local time.
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties p = value as Resources.ItemProperties;
                Properties.Value = p.Value;
                // This status is overwritten two lines below by the incoming status, so the
                // incoming one wins.
                Properties.StatusCode = m_item.Properties.StatusCode.Code;
                Properties.SourceTimestamp = p.SourceTimestamp;
                Properties.ResultID = p.ResultID;
                Properties.StatusCode = p.StatusCode.Code;
                if (Properties.DataType == typeof(EItem.UnknownType)) //update the datatype if unknown, if writing
                {
                    Properties.DataType = p.DataType;
                }
            }
            else
            {
                Properties.Value = value;
                Properties.StatusCode = (uint)EStatusCode.Good;
                Properties.SourceTimestamp = DateTime.Now;
                Properties.ResultID = (int)EStatusCode.Good;
            }
        }

    }

    public class DataFolder : IDeviceChild, PlugIn.Interfaces.IAreaFolder, Helpers.IResourceType
    {
        Resource m_resource;
        DataPool m_thepool;
        public ItemProperties Properties { get; set; }
        public uint TypeDefinition { get; set; } = 0;

        public DataFolder(DataPool datapool, Resource resource)
        {
            // A folder needs a backing resource for its name, path and browsing.
            if (resource == null)
                throw new ArgumentNullException("resource");
            m_resource = resource;
            Name = GetName(resource);
            var path = DataPool.GetFullyQualifedPath(resource);
            ItemID = path;
            m_thepool = datapool;
            Children = new Dictionary<string, IDeviceChild>();
            Properties = new ItemProperties();
        }

        private string GetName(Resource resource)
        {
            string name = "";
            // Computers are named by browse path and servers by ProgID, so the names stay distinct
            // in the tree; the text is then passed through ReplaceText.
            if (resource is EComputer)
                name = resource.BrowsePath;
            else if (resource is EServer)
                name = ((EServer)resource).GetProgIDIdentifier();
            else
                name = resource.UserFriendlyName;
            name = DataPool.ReplaceText(name);
            return name;
        }

        /// <summary>
        /// One of the following values; Folder, item or method.
        /// Default returns the Folder type.
        /// </summary>
        public ChildType Type
        {
            get => ChildType.Folder;
            // The setter is a no-op, so Type is always Folder.
            set { }//nothing happens due to this being a read only value, but fulfils the obligation of the interface
        }
        /// <summary>
        /// Children list.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; }

        public string ItemID { get; set; }
        /// <summary>
        /// Unused if this were not a server level "virtual" folder, will return the server id if it is.
        /// </summary>
        public string ServerID { get; set; }
        public string Name { get; set; }

        public List<IDeviceChild> Browse()
        {
            var children = new List<Resource>();
            var list = new List<IDeviceChild>();
            children = m_thepool.Browse(m_resource);//this will any any new entries to the datapool not prior loaded during the start up load from EAF...remote servers added dynamically after, local servers choosen not chossen
            list = Helpers.StaticHelpers.CreateDeviceChildren(m_thepool, children);
            foreach (var child in list.ToList())
            {
                if (Children.ContainsKey(child.ItemID))
                    list.Add(child);//Add a duplicate item rather than overwriting the old one and thereby possibly cancelling out an enable function
                else
                    Children.Add(child.ItemID, child);
            }
            // Unlike DataItem.Browse, this returns the stored children, which keep the earlier
            // entries rather than the new duplicates.
            return Children.Values.ToList();

        }

        public ItemProperties GetValue()
        {
            return Properties;
        }

        public void SetValue(object value)
        {
            Properties.Value = value;
        }

        public Resource GetResource()
        {
            return m_resource;
        }
    }

    class DataSubscription : DeviceSubscription
    {
        ISubscription m_subscription;
        DataPool m_pool;

        /// <summary>
        /// A refecence to the actual Datapool subscription
        /// </summary>
        public ISubscription InnerSubscription { get => m_subscription; private set { } }
        private object m_lock = new object();

        public DataSubscription(DataPool pool, ISubscription subscription)
        {
            m_pool = pool;
            //Create the datapool subscription transmission object here, to catch any updates before they are sent to this. 
            //Subscriptions need to be aware of duplicate updaterate options anyway.
            m_subscription = subscription;
            subscription.DataChanged += Subscription_DataChanged;
            UpdateRate = subscription.UpdateRate;
            Name = subscription.Name;
            Items = new PlugIn.Helpers.SafeDictionary<string, IDeviceItem>();
        }

        private void Subscription_DataChanged(object sender, List<EItem> ChangedItems)
        {
            // The lock serialises datapool callbacks with each other while the item dictionary is
            // being read.
            lock (m_lock)
            {
                var list = new List<IDeviceItem>();
                bool containsNullItems = false;
                // The items are copied before iterating so changes to the caller's list during the
                // loop do not break enumeration.
                foreach (var item in ChangedItems?.ToList())
                {
                    Items.TryGetValue(DataPool.GetFullyQualifedPath(item), out IDeviceItem value);
                    // Updates for items not yet added are dropped, and only the first one per
                    // batch is logged to keep the log short.
                    if (value == null)
                    {
                        if (!containsNullItems)
                        {
                            containsNullItems = true;
                            Debugging.LogTrace.WriteError($"Recieved an update for item {item?.BrowsePath} Value: {item?.Properties.Value}, but the item is not (yet) contained in the subscription.  This update will not be sent out.");
                        }
                        continue;
                    }
                    // DataItem takes datapool properties directly; other item types need them
                    // converted to plug-in properties first.
                    if (value is DataItem)
                        value.SetValue(item.Properties);
                    else
                        value.SetValue(DataDevice.GetPluginProperties(item.Properties));
                    list.Add(value);
                }

                // The event is raised even when the list is empty.
                OnDataChanged(sender, list);
            }
        }
        public bool Enabled { get; set; }
        /// <summary>
        /// A safe guarded reference to the items.  Even though a safe guard is used, best practice would be to still use a lock when enumerating. //tested: In debug modeThe lock was required!!!! 05/14/2019 v2.33.3
        /// </summary>
        public PlugIn.Helpers.SafeDictionary<string, IDeviceItem> Items { get; set; }
        /// <summary>
        /// Gets the name of the subscription 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This is the actual update rate of the OPC Expert datapool.
        /// OPCUA Clients can ignore this property and set their own PublishInterval.  The client will update its subscription updaterate as passed into this
        /// </summary>
        public int UpdateRate { get; set; }

        public event DataChange DataChanged;

        /// <summary>
        /// Adds items directly to the subscription and sets the datapool subscription subscribe index for the EItem.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool AddItems(List<IDeviceItem> items)
        {
            if (m_subscription == null) throw new NullReferenceException("Cannot add items to the subscription as the datapool subscription is not set for the subscription: ID: " + Name + ", Updaterate: " + UpdateRate);
            List<EItem> itemsToAdd = new List<EItem>();
            foreach (var item in items)
            {
                // When the original item is not found but a stale resource still exists for the
                // ID, that resource is deleted and recreated so the subscription gets a live item.
                var il = m_pool.GetOriginalItem(item.ItemID);
                //because the "original" item may have been removed with the previous call to remove items it will have Refs == 0 and therefore may be still contained in the datapool array but has been deleted from m_resourceLookup.
                //Now we need to replace the original item with the current one.
                if (il == null)
                {
                    var existing = m_pool.GetResourceFromID(item.ItemID);
                    if (existing != null)
                    {
                        m_pool.DeleteResource(item.ItemID, true);
                        il = m_pool.CreateResource(item.ItemID) as EItem;
                    }
                    else
                    {
                        il = m_pool.CreateResource(item.ItemID) as EItem;
                    }

                }
                itemsToAdd.Add(il);
            }
            //This will perform a safe "Refcount" for the original datapool item. Namely if the item in the datapool already exists and has been subscribed to prior, the item will not be readded to the subscription, but the ref count will also have been incremented
            Debugging.LogTrace.WriteInfo("24070805");
            // The datapool handles reference counting, so adding an item that is already
            // subscribed only raises its count.
            m_pool.AddItems(m_subscription as SimulationSubscription, itemsToAdd);
            // The results line up by index with the passed items, one entry per item in the same
            // order.
            for (int j = 0; j < itemsToAdd.Count; j++)
            {
                var plugin = items[j];
                if (itemsToAdd[j].Properties.ResultID == (int)EStatusCode.Good)
                {
                    // Only items added successfully are tracked; failures keep their datapool
                    // result code so the caller can see why.
                    if (!Items.ContainsKey(plugin.ItemID))
                        Items.Add(plugin.ItemID, plugin);
                    plugin.Properties.ResultID = (int)EStatusCode.Good;
                }
                else
                {
                    plugin.Properties.ResultID = itemsToAdd[j].Properties.ResultID;
                }
            }

            return true;
        }
        /// <summary>
        /// Performs a datapool enable over the subscription, storing the enabled value in a property
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool Enable(bool enable)
        {
            m_pool.EnableSubscription(m_subscription as SimulationSubscription, enable);
            Enabled = enable;
            return true;
        }
        /// <summary>
        /// Performs a datapool enableitem over the subscription
        /// </summary>
        /// <param name="items"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {
            if (m_subscription == null) throw new NullReferenceException("Cannot enable items in the subscription as the datapool subscription is not set for the subscription: ID: " + Name + ", Updaterate: " + UpdateRate);
            List<EItem> passedItems = new List<EItem>();
            foreach (var item in items)
            {
                // Items not in this subscription, or with no original in the datapool, are skipped
                // silently and keep their earlier result code.
                if (!Items.ContainsKey(item.ItemID))
                {
                    continue;
                }
                else
                {
                    EItem el = m_pool.GetOriginalItem(item.ItemID);
                    if (el == null)
                    {
                        continue;
                    }
                    passedItems.Add(el);
                }
            }
            m_pool.EnableItems(m_subscription as SimulationSubscription, passedItems, enable);
            foreach (var it in passedItems)
            {
                // The lookup uses the datapool path, which matches the plug-in ItemID key used in
                // AddItems.
                Items.TryGetValue(DataPool.GetFullyQualifedPath(it), out var value);
                value.Properties.ResultID = it.Properties.ResultID;
            }
            // The caller's list is returned so results can be read from each item's ResultID.
            return items;
        }
        /// <summary>
        /// Called internally from the datapool thread. IT sets off the eventargs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="items"></param>
        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            DataChanged?.Invoke(sender, items);
        }
        /// <summary>
        /// Performs a datapool readitem over the subscription
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {
            if (m_subscription == null) throw new NullReferenceException("Cannot Read items to the subscription as the datapool subscription is not set for the subscription: ID: " + Name + ", Updaterate: " + UpdateRate);
            // A dictionary is used because the read results can come back in a different order
            // from the request.
            Dictionary<EItem, IDeviceItem> passedItems = new Dictionary<EItem, IDeviceItem>();//use dictionary because the items are not necessarily in the same order
            foreach (var item in items)
            {
                EItem el = m_pool.GetOriginalItem(item.ItemID);
                if (el == null)
                    continue;
                passedItems.Add(el, item);
            }
            var returnedItems = m_pool.ReadItems(passedItems.Keys.ToList(), false);
            foreach (var item in returnedItems)
            {
                passedItems[item.Item].SetValue(item.Item.Properties);
            }
            return items;
        }
        /// <summary>
        /// Perfoms a datapool refresh on the subscription
        /// </summary>
        public void Refresh()
        {
            m_subscription.Refresh();
        }
        /// <summary>
        /// Performs a datapool removeitem over the subscription
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool RemoveItems(List<IDeviceItem> items)
        {
            if (m_subscription == null) throw new NullReferenceException("Cannot remove items from the subscription as the datapool subscription is not set for the subscription: ID: " + Name + ", Updaterate: " + UpdateRate);
            List<EItem> passedItems = new List<EItem>();
            foreach (var item in items)
            {
                var el = m_pool.GetOriginalItem(item.ItemID);
                // Null placeholders keep the indexes aligned with the caller's list after the
                // datapool call.
                if (el == null)
                    passedItems.Add(null);
                else
                    passedItems.Add(el);
            }

            m_pool.RemoveItems(m_subscription as SimulationSubscription, passedItems);
            for (int i = 0; i < passedItems.Count; i++)
            {
                if (passedItems[i] == null) continue;
                var v = items[i];
                if (passedItems[i].Properties.ResultID == (int)EStatusCode.Good)
                {
                    // The item is removed from this subscription whether or not the datapool
                    // reports success; on failure its result code is copied back first.
                    Items.Remove(v.ItemID);
                }
                else
                {
                    v.Properties.ResultID = passedItems[i].Properties.ResultID;
                    Items.Remove(v.ItemID);
                }
            }

            return true;
        }
    }
}
