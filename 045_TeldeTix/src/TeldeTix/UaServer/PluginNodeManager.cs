using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Device;
using Debugging;
using Opc.Ua;
using Opc.Ua.Server;
using BaseInstanceState = Opc.Ua.BaseInstanceState;
using MethodState = Opc.Ua.MethodState;
using PlugIn;

namespace TeldeTix.UaServer
{
    public class PluginNodeManager : CustomNodeManager2
    {
        #region Private Fields
        private ApplicationConfiguration m_applicationconfiguration;        

        /// <summary>
        /// The Device Communication layer for reading and writing to the UA device
        /// </summary>
        private DeviceWrapper m_TheDevice = null;

        /// <summary>
        /// These are the data items in the address space
        /// </summary>
        private SafeDictionary<IDeviceItem, HashSet<uint>> DataItems = new SafeDictionary<IDeviceItem, HashSet<uint>>();

        /// <summary>
        /// These are undefined items that we send to the address space but are currently undefined in UA (Typically objects that connect to something in the UA server)
        /// </summary>
        private SafeDictionary<string, BaseInstanceState> UndefinedItems = new SafeDictionary<string, BaseInstanceState>();

        private SafeDictionary<uint, DeviceSubscription> subscriptions = new SafeDictionary<uint, DeviceSubscription>();

        private Timer m_maxsessioncount;

        private NameValueCollection m_settings;

        private LogTracker m_connectionlogger;

        private string m_exepath = null;

        /// <summary>
        /// The namespace index used for the device items
        /// </summary>
        private ushort ItemNamespaceIndex = 3;

        /// <summary>
        /// This is the Plugin Node manager for the custom server.   
        /// </summary>
        /// <param name="server"></param>
        /// <param name="configuration"></param>
        /// <param name="exelocation"></param>
        public PluginNodeManager(IServerInternal server, ApplicationConfiguration configuration, string exelocation)
            :
            base(server, configuration)
        {
            SystemContext.NodeIdFactory = this;

            m_applicationconfiguration = configuration;

            //Set the namespace url that will be used by this system.
            string[] namespacelist = { "http://opcfoundation.org/TeldeTix/UAPlugin", "http://opcfoundation.org/TeldeTix/ItemNamespace " };
            SetNamespaces(namespacelist);

            m_exepath = exelocation;
        }

        /// <summary>
        /// We need to clean up our resources when asked to dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_maxsessioncount?.Dispose();
            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// This method allows you to create / overwrite Node ID's
        /// </summary>
        /// <param name="context"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public override NodeId New(ISystemContext context, NodeState node)
        {
            return node.NodeId;
        }

        public delegate void SessionLimitHit();

        public event SessionLimitHit SessionLimit;

        /// <summary>
        ///     Get's the running exe/ dll path
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// This method loads the configuration and the device plugin, connects to the device and adds the device's root object
        /// under the Objects folder.  The rest of the address space is built on demand while clients browse.
        /// </summary>
        /// <param name="externalReferences"></param>
        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                lock (Server.DiagnosticsLock)
                {
                    var defaulthistoryserver = Server.DiagnosticsNodeManager.GetDefaultHistoryCapabilities();
                    defaulthistoryserver.AccessHistoryDataCapability.Value = true;

                }
                NameValueCollection config;
                // load the configuration file settings
                try
                {
                    config = LoadConfigurationFile();

                }
                catch (ConfigurationErrorsException ex)
                {
                    throw ex;
                }
                // create the initial logger before we load the plugin
                var genid = Guid.NewGuid().ToString().Substring(0, 8);
                //shorten it so we don't end up with insanely long names
                m_connectionlogger = Logging.LogManager.GetLogger("Device Setup" + genid);

                var loggingdirectory = config[ConfigurationSetting.LoggerPath.ToString()];
                m_connectionlogger.Initialize(loggingdirectory, "UA Plugin Logging." + genid);

                //Get the current running users credentials
                var user = "";
                try
                {
                    user = WindowsIdentity.GetCurrent().Name;
                }
                catch (Exception ex)
                {
                    m_connectionlogger.WriteInfo("An error occurred retreiving the current user: " + ex.ToString());
                    user = ex.Message;
                }

                //Get the version of the UA Plugin
                var assemblyversion = Assembly.GetExecutingAssembly().GetName().Version;
                var UAversion = GetVersion(assemblyversion);




                m_connectionlogger.WriteInfo("UA Plugin Server Version: " + UAversion);
                m_connectionlogger.WriteInfo("UA Server is running as:   " + user);
                m_connectionlogger.WriteInfo("UA Server executable is running from the folder:   " + Directory.GetCurrentDirectory());
                m_connectionlogger.WriteInfo("UA Server executable is located in the folder:   " + AssemblyDirectory);
                // If this value isn't null, then we don't need to load the plugin
                if (m_TheDevice == null)
                {
                    m_connectionlogger.WriteInfo("Setting up plugin");

                    m_connectionlogger.WriteInfo("DeviceWrapper Version: " + Assembly.GetAssembly(typeof(IDevice)).GetName().Version);



                    // get the plugin directory or plugin assembly if it's loaded in the configuration file
                    var loadfolder = AssemblyDirectory;
                    var pluginorassembly = config[ConfigurationSetting.PluginDirectory.ToString()];

                    m_connectionlogger.WriteInfo("Plugin directory or dll specified in config file: " + pluginorassembly);
                    if (string.IsNullOrEmpty(pluginorassembly))
                    {

                    }
                    else if (Path.IsPathRooted(pluginorassembly))
                    {
                        loadfolder = pluginorassembly;

                    }
                    else
                    {
                        loadfolder = Path.Combine(loadfolder, pluginorassembly);
                    }

                    m_connectionlogger.WriteInfo("Loading plugins from folder: " + loadfolder);

                    // get the plugin now and load it
                    IDevice plugin;
                    try
                    {
                        // there can just be one device plugin
                        var plugins = PlugIn.Interfaces.PluginLoader.LoadPlugins(loadfolder);
                        plugin = plugins.FirstOrDefault();

                    }
                    catch (Exception)
                    {
                        m_connectionlogger.WriteError("No plugins were found to load.");
                        throw new Opc.Ua.ServiceResultException(new FileNotFoundException("No plugins were found to load."), StatusCodes.BadDeviceFailure);
                    }

                    if (plugin == null)
                    {
                        m_connectionlogger.WriteError("No plugins were found to load.");
                        throw new Opc.Ua.ServiceResultException(new FileNotFoundException("No plugins were found to load."), StatusCodes.BadDeviceFailure);
                    }


                    // extract the version of the dll from the assembly info of the Device interface
                    var thepluginassemblyversion = Assembly.GetAssembly(plugin.GetType()).GetName().Version;
                    var pluginversion = GetVersion(thepluginassemblyversion);

                    m_connectionlogger.WriteInfo("Found Plugin: " + Assembly.GetAssembly(plugin.GetType()).GetName().Name);
                    m_connectionlogger.WriteInfo("Plugin Version: " + pluginversion);


                    // create the device wrapper and pass the plugin loaded
                    m_connectionlogger.WriteInfo("Creating DeviceWrapper for the plugin");
                    m_TheDevice = new DeviceWrapper(plugin, m_connectionlogger);
                    m_connectionlogger.WriteInfo("Finished creating DeviceWrapper for the plugin");


                    //load settings for the instance
                    m_connectionlogger.WriteInfo("Loading Arguments for the plugin");
                    m_TheDevice.LoadArguments(config);
                    m_connectionlogger.WriteInfo("Finished Loading Arguments for the plugin");

                    //there are 2 places where the name can be specified,  one the plugin itself.  So we check the plugin itself and if it's empty or null we check
                    // the configuration file
                    if (string.IsNullOrEmpty(m_TheDevice.Name))
                    {
                        var aliasname = config[ConfigurationSetting.ServerAlias.ToString()];
                        if (string.IsNullOrEmpty(aliasname))
                        {
                            m_TheDevice.Name = Assembly.GetAssembly(plugin.GetType()).GetName().Name;
                        }
                        else
                            m_TheDevice.Name = aliasname;
                    }

                    m_connectionlogger.WriteInfo("Initializing the plugin");
                    try
                    {
                        m_TheDevice.Initialize();

                    }
                    catch (Exception ex)
                    {
                        m_connectionlogger.WriteError("An error occurred initializing the plugin: ");
                        m_connectionlogger.WriteError(ex.ToString());
                        throw ex;
                    }
                    m_connectionlogger.WriteInfo("Finished initializing the plugin");
                    m_connectionlogger.WriteInfo("The UA Server is running the plugin called: " + m_TheDevice.Name);
                    // log the license state of the plugin
                    if (m_TheDevice.Licensed)
                        m_connectionlogger.WriteInfo("The UA Server running plugin " + m_TheDevice.Name + " is licensed");
                    else
                        m_connectionlogger.WriteInfo("The server running plugin " + m_TheDevice.Name + " not licensed.  The server is in Demo mode.");

                    // connect now to the device
                    m_connectionlogger.WriteInfo("Connecting the plugin");
                    var conntodevice = m_TheDevice.Connect();
                    m_connectionlogger.WriteInfo("Finished connecting the plugin");
                    if (conntodevice)
                    {
                        m_connectionlogger.WriteInfo("Device was connected Successfully");

                    }
                    else
                    {
                        m_connectionlogger.WriteError("We were unable to establish a connection to the plugin");
                        throw new Opc.Ua.ServiceResultException(StatusCodes.BadNotConnected, "Unable to connect to the plugin.");
                    }

                }

                // this happens only after the initial client connects and we force a disconnect (or the session dies)
                else if (!m_TheDevice.Connected)
                {
                    var conntodevice = m_TheDevice.Connect();

                    if (!conntodevice)
                        throw new Opc.Ua.ServiceResultException(StatusCodes.BadNotConnected, "Unable to connect to the plugin.");
                }

                // add the data changed handler to the device
                m_TheDevice.DataChanged += Device_DataChanged;

                // get the logging setting from the configuration file
                var logginglevelstr = config[ConfigurationSetting.LoggingLevel.ToString()];

                m_connectionlogger.WriteInfo("Setting the logginglevel from the configuration file to the level: " + logginglevelstr);

                var logginglevel = (FilterChoices)Enum.Parse(typeof(FilterChoices), logginglevelstr);
                // change the logging level now for the logger
                m_connectionlogger.ChangeLoggingLevel(logginglevel);

                // create the root object for the device
                var devicename = m_TheDevice.Name;
                var thebranch = new BaseObjectState(null);
                thebranch.NodeId = new NodeId(devicename, NamespaceIndex);
                thebranch.BrowseName = new QualifiedName(devicename, NamespaceIndex);
                thebranch.DisplayName = thebranch.BrowseName.Name;
                //this one is a base object because it should never be an iface
                thebranch.TypeDefinitionId = ObjectTypeIds.BaseObjectType;

                IList<IReference> references = null;
                if (!externalReferences.TryGetValue(ObjectIds.ObjectsFolder, out references))
                {
                    externalReferences[ObjectIds.ObjectsFolder] = references = new List<IReference>();
                }

                thebranch.AddReference(ReferenceTypes.Organizes, true, ObjectIds.ObjectsFolder);
                references.Add(new NodeStateReference(ReferenceTypes.Organizes, false, thebranch.NodeId));


                AddPredefinedNode(SystemContext, thebranch);

                // the children of the device are added while the clients browse for them

                m_maxsessioncount = new Timer(sessionchecker, null, 5000, Timeout.Infinite);
            }
        }

        #region  Session Rejection
        private string GetVersion(Version assemblyversion)
        {
            string version = "";

            var pluginversion = assemblyversion.Build;
            //start with jan 1, 2000 and add the number of days in the build,  the assemblyversion doesn't support date-time as it will generate
            // more than a 16 bit number.   So i offset it from jan 1 2000 to get around that issue
            var date = new DateTime(2000, 1, 1);
            date = date.AddDays(pluginversion);

            // the revision is the number of seconds since midnight divided by 2
            date = date.AddSeconds(assemblyversion.Revision * 2);
            version = assemblyversion.Major + "." + assemblyversion.Minor + "." + (date.Year - 2000) + date.Month.ToString("00") + "." + date.Day.ToString("00") + "." + date.Hour.ToString("00") + "." + date.Minute.ToString("00");

            return version;
        }
        /// <summary>
        /// Checks every 5 seconds whether sessions are being rejected because the session limit has been reached
        /// </summary>
        /// <param name="state"></param>
        private void sessionchecker(object state)
        {
            if (Server?.ServerDiagnostics?.RejectedSessionCount > 0)
            {
                if ((long)Server.ServerDiagnostics.CurrentSessionCount == m_applicationconfiguration.ServerConfiguration.MaxSessionCount)
                {
                    SessionLimit?.Invoke();
                }

            }

            m_maxsessioncount.Change(5000, Timeout.Infinite);
        }
        #endregion
        /// <summary>
        /// This method gets the configuration items from the executable console config file.   This is first instanciated,  then if the configuration is sent
        /// to a specific file,  the parameters are overridden with the new settings.  This primiarly will be used for testing,  normally the executable will just
        /// read the console settings and work from there...
        /// </summary>
        /// <returns></returns>
        private NameValueCollection LoadConfigurationFile()
        {

            if (string.IsNullOrEmpty(m_exepath))
                m_settings = ConfigurationManager.AppSettings;
            else
            {

                m_settings = new NameValueCollection();
                var configmap = new ExeConfigurationFileMap { ExeConfigFilename = m_exepath };
                var config = ConfigurationManager.OpenMappedExeConfiguration(configmap, ConfigurationUserLevel.None);

                foreach (KeyValueConfigurationElement element in config.AppSettings.Settings)
                {
                    m_settings.Add(element.Key, element.Value);
                }
            }
            return m_settings;
        }


        /// <summary>
        /// This is the handler for data changed on the device.  A list of items that have changed is sent.  We forward the complete list
        /// of Device Items to our registered items and each MonitoredItem will handle filtering the data appropriately for each item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ChangedItems"></param>
        private void Device_DataChanged(object sender, List<IDeviceItem> ChangedItems)
        {


            lock (DataItems)
            {
                try
                {
                    foreach (var item in ChangedItems)
                    {

                        if (DataItems.TryGetValue(item, out var ints))
                        {

                            foreach (var i in DataItems[item])
                            {
                                MonitoredItems.TryGetValue(i, out var monitor);
                                var uavalue = GetDataValueFromItemValue(item);
                                (monitor as Opc.Ua.Server.MonitoredItem)?.QueueValue(uavalue, new ServiceResult(uavalue.StatusCode), true);

                                // it will account for null reference but using isnullorempty is better because we are sure that the value of item is a string
                                // and it will clear out whitespace values as well                                                  
                                if (uavalue.Value != null && item.Properties.DataType != uavalue.Value.GetType() && !string.IsNullOrEmpty(uavalue.Value.ToString()))
                                {
                                    item.Properties.DataType = uavalue.Value.GetType();


                                    var nodestate = PredefinedNodes[(monitor as Opc.Ua.Server.MonitoredItem).NodeId];
                                    DataValue v = null;
                                    if (item.Properties.DataType == typeof(decimal))
                                        v = new DataValue(DataTypeIds.Double);
                                    else
                                        v = new DataValue(Opc.Ua.TypeInfo.GetDataTypeId(item.Properties.DataType));
                                    nodestate.WriteAttribute(SystemContext, Attributes.DataType, NumericRange.Empty, v);
                                }

                                // read the data type of the node and update it when it differs from the data type of the item
                                var datatype = new DataValue();
                                PredefinedNodes[(monitor as Opc.Ua.Server.MonitoredItem).NodeId].ReadAttribute(SystemContext,
                                    Attributes.DataType, NumericRange.Empty, null, datatype);


                                if (item.Properties.DataType != null)
                                {
                                    if (!Opc.Ua.TypeInfo.GetDataTypeId(item.Properties.DataType).IsNullNodeId && datatype.Value != Opc.Ua.TypeInfo.GetDataTypeId(item.Properties.DataType))
                                    {
                                        DataValue w = null;
                                        if (item.Properties.DataType == typeof(decimal))
                                            w = new DataValue(DataTypeIds.Double);
                                        else
                                            w = new DataValue(Opc.Ua.TypeInfo.GetDataTypeId(item.Properties.DataType));

                                        PredefinedNodes[(monitor as Opc.Ua.Server.MonitoredItem).NodeId].WriteAttribute(SystemContext,
                                            Attributes.DataType, NumericRange.Empty, w);
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    m_connectionlogger?.WriteError("Device_DataChanged: " + ex.ToString());
                }

            }


        }

        private StatusCode GetStatusCodeFromOPCQuality(uint quality)
        {

            StatusCode code = StatusCodes.Good;

            if (quality >= 192)
            {
                code = new StatusCode(StatusCodes.Good);
            }

            else if (quality >= 64)
            {
                code = new StatusCode(0x40000000);
            }
            else if (quality >= 0)
            {
                code = new StatusCode(0x80000000);
            }
            else
                code = new StatusCode(0x0000000);

            code.Code = code.Code + quality;
            return code;

        }


        /// <summary>
        /// Queues the current value of the device item on the monitored item.  If the device doesn't have a value for the item
        /// the base class reads the initial value.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="handle"></param>
        /// <param name="monitoredItem"></param>
        protected override void ReadInitialValue(ServerSystemContext context, NodeHandle handle, Opc.Ua.Server.MonitoredItem monitoredItem)
        {
            m_connectionlogger?.WriteMethodLog(true, "ReadInitialValue: " + handle?.NodeId?.Identifier?.ToString());

            var item = m_TheDevice.ReturnItem(handle.NodeId.Identifier?.ToString());

            if (item == null)
            {
                base.ReadInitialValue(context, handle, monitoredItem);
                return;
            }
            if (item.Properties.Value == null)
            {
                base.ReadInitialValue(context, handle, monitoredItem);
                return;
            }


            var uavalue = GetDataValueFromItemValue(item);

            // update the monitoreditem
            ((IDataChangeMonitoredItem)monitoredItem).QueueValue(uavalue, ServiceResult.Good);

            m_connectionlogger?.WriteMethodLog(false, "ReadInitialValue: " + handle?.NodeId?.Identifier?.ToString());
        }


        /// <summary>
        /// This method consolidates the creation of the Nodes (predefinednodes) and adds the item to the CachedNodes on the NodeManager.   
        /// 
        /// So 1) We add the node to the cache so the client doesn't need to browse to it
        /// 2) We create the nodes all the way up the heirarchy and create it in the device.  Normally this would take a long time but since we just access the specified
        /// item,   it really is the same time it takes to create just one item.
        /// </summary>
        /// <param name="childID"></param>
        /// <param name="isitem"></param>
        /// <returns></returns>
        private IDeviceChild CreateNodesAndAddToCache(string childID, bool isitem)
        {
            m_connectionlogger?.WriteMethodLog(true, String.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, isitem));

            // get the child with the path items
            var childwithpath = new ChildReference();
            childwithpath = m_TheDevice.GetChildByID(childID, isitem);

            // get the child
            var deviceitem = childwithpath.TheChild;

            if (deviceitem == null)
            {
                m_connectionlogger?.WriteMethodLog(false, String.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, isitem));
                return null;
            }


            // get the handle for the device root
            var handle = GetManagerHandle(SystemContext, PredefinedNodes.FirstOrDefault(kvp => kvp.Key.Identifier?.ToString() == m_TheDevice.Name).Key, null);

            // go through the path and  create a new node if it doesn't exist
            foreach (var dchild in childwithpath.BrowsePath)
            {
                CreateNodes(handle, new List<IDeviceChild>() { dchild });

                // each child will be of type nodestate, and have a child called after the id it created in the first step.  So we get the current node
                // and run findchild and use that handle repeatedly to go to the next
                var childnamespace = dchild is IDeviceItem ? ItemNamespaceIndex : NamespaceIndex;
                handle = GetManagerHandle(SystemContext, handle.Node.FindChild(SystemContext, new QualifiedName(dchild.ItemID, childnamespace)).NodeId, null);
            }

            // now create the actual node.   Some clients browse parent objects before
            // browsing to a specific item in the children
            CreateNodes(handle, new List<IDeviceChild>() { deviceitem });

            //add the node ID to our cache
            var uaitemnamespace = isitem ? ItemNamespaceIndex : NamespaceIndex;
            if (!UndefinedItems.ContainsKey(deviceitem.ItemID))
                UndefinedItems.Add(deviceitem.ItemID, handle.Node.FindChild(SystemContext, new QualifiedName(deviceitem.ItemID, uaitemnamespace)));

            m_connectionlogger?.WriteMethodLog(false, String.Format("CreateNodesAndAddToCache: ID: {0}, is item:{1}", childID, isitem));

            return deviceitem;
        }

        /// <summary>
        /// Handle the removal of MonitoredItems from this Node Manager.   This is extremely important because it has leakage into both
        /// the overall system and the Device.    Remember that the drawn line is where this nodemanager interfaces to the
        /// base class (such as the DeviceItem class in this nodemanager).  Inside of the dll there is a reference collection
        /// of monitored items.   
        /// </summary>
        /// <param name="context"></param>
        /// <param name="monitoredItem"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        protected override ServiceResult DeleteMonitoredItem(ServerSystemContext context, Opc.Ua.Server.IMonitoredItem monitoredItem, NodeHandle handle)
        {
            lock (this)
            {


                try
                {
                    m_connectionlogger?.WriteMethodLog(true, "DeleteMonitoredItem: ", handle?.NodeId?.Identifier?.ToString());

                    var result = base.DeleteMonitoredItem(context, monitoredItem, handle);

                    // a subscription will always exist if a monitoringitem existss
                    subscriptions.TryGetValue(monitoredItem.SubscriptionId, out var _subscription);
                    var item = m_TheDevice.ReturnItem((monitoredItem as MonitoredItem).NodeId.Identifier?.ToString());

                    // remove the reference to the subscription
                    HashSet<uint> itemlist;
                    lock (DataItems)
                    {
                        DataItems.TryGetValue(item, out itemlist);
                    }
                    itemlist?.Remove(monitoredItem.Id);

                    m_TheDevice.RemoveItems(_subscription, new List<IDeviceItem>() { item });

                    // we need to remove the subscription child when we go to remove the collection
                    lock (DataItems)
                    {
                        if (itemlist?.Count == 0)
                        {
                            DataItems.Remove(item);
                        }
                    }


                    m_connectionlogger?.WriteMethodLog(false, "DeleteMonitoredItem: ", handle?.NodeId?.Identifier?.ToString());

                    return result;
                }
                catch (Exception ex)
                {
                    m_connectionlogger?.WriteError("An error occurred in DeleteMonitored: " + ex.ToString());
                    return null;
                }
            }
        }
        /// <summary>
        /// Handle the removal of MonitoredItems from this Node Manager.   This is extremely important because it has leakage into both
        /// the overall system and the Device.    Remember that the drawn line is where this nodemanager interfaces to the
        /// base class (such as the DeviceItem class in this nodemanager).  Inside of the dll there is a reference collection
        /// of monitored items.   We need to now get the device item that represents this item in the UA Server from that reference
        /// collection and remove it for this monitored item.   
        /// </summary>
        /// <param name="context"></param>
        /// <param name="monitoredItems"></param>
        /// <param name="processedItems"></param>
        /// <param name="errors"></param>
        public override void DeleteMonitoredItems(OperationContext context, IList<Opc.Ua.Server.IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            lock (this)
            {

                try
                {


                    m_connectionlogger?.WriteMethodLog(true, "DeleteMonitoredItems: ", monitoredItems.Count);

                    var removeditems = new Dictionary<DeviceSubscription, List<IDeviceItem>>();
                    for (var i = 0; i < monitoredItems.Count; i++)
                    {
                        if (processedItems[i])
                            continue;
                        var handle = IsHandleInNamespace(monitoredItems[i].ManagerHandle);
                        if (handle == null)
                            continue;

                        subscriptions.TryGetValue(monitoredItems[i].SubscriptionId, out var _subscription);

                        if (!removeditems.ContainsKey(_subscription))
                            removeditems.Add(_subscription, new List<IDeviceItem>());

                        var item = m_TheDevice.ReturnItem((monitoredItems[i] as MonitoredItem).NodeId.Identifier?.ToString());

                        lock (DataItems)
                        {
                            DataItems.TryGetValue(item, out var itemlist);

                            itemlist?.Remove(monitoredItems[i].Id);

                            // we need to remove the subscription child when we go to remove the collection
                            if (itemlist?.Count == 0) DataItems.Remove(item);
                        }

                        // add the item to the list
                        if (!removeditems[_subscription].Contains(item)) removeditems[_subscription].Add(item);

                        errors[i] = base.DeleteMonitoredItem(SystemContext.Copy(context), monitoredItems[i], handle);
                        processedItems[i] = true;

                    }

                    foreach (var mi in removeditems)
                    {
                        m_TheDevice.RemoveItems(mi.Key, mi.Value);
                    }

                    m_connectionlogger?.WriteMethodLog(false, "DeleteMonitoredItems: ", monitoredItems.Count);

                }
                catch (Exception ex)
                {
                    m_connectionlogger?.WriteError("An error occurred in DeleteMonitoredItems: " + ex.ToString());
                    return;
                }
            }
        }



        /// <summary>
        /// Creates a single monitored item through the base class and logs the call.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="handle"></param>
        /// <param name="subscriptionId"></param>
        /// <param name="publishingInterval"></param>
        /// <param name="diagnosticsMasks"></param>
        /// <param name="timestampsToReturn"></param>
        /// <param name="itemToCreate"></param>
        /// <param name="globalIdCounter"></param>
        /// <param name="filterResult"></param>
        /// <param name="monitoredItem"></param>
        /// <returns></returns>
        protected override ServiceResult CreateMonitoredItem(ServerSystemContext context, NodeHandle handle, uint subscriptionId, double publishingInterval, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequest itemToCreate, ref long globalIdCounter, out MonitoringFilterResult filterResult, out Opc.Ua.Server.IMonitoredItem monitoredItem)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, "CreateMonitoredItem: ", handle.NodeId.Identifier?.ToString());
                m_connectionlogger?.WriteMethodLog(false, "CreateMonitoredItem: ", handle.NodeId.Identifier?.ToString());

                return base.CreateMonitoredItem(context, handle, subscriptionId, publishingInterval, diagnosticsMasks,
                    timestampsToReturn, itemToCreate, ref globalIdCounter, out filterResult, out monitoredItem);
            }
        }

        /// <summary>
        /// This method is similiar to CreateMonitoredItem,  EXCEPT,  it is sent a list of itemstocreate.   The device items are
        /// gathered first so the device is called once for all of the items.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="subscriptionId"></param>
        /// <param name="publishingInterval"></param>
        /// <param name="timestampsToReturn"></param>
        /// <param name="itemsToCreate"></param>
        /// <param name="errors"></param>
        /// <param name="filterResults"></param>
        /// <param name="monitoredItems"></param>
        /// <param name="globalIdCounter"></param>
        public override void CreateMonitoredItems(OperationContext context, uint subscriptionId, double publishingInterval,
            TimestampsToReturn timestampsToReturn, IList<MonitoredItemCreateRequest> itemsToCreate, IList<ServiceResult> errors,
            IList<MonitoringFilterResult> filterResults, IList<Opc.Ua.Server.IMonitoredItem> monitoredItems, ref long globalIdCounter)
        {
            lock (this)
            {
                m_connectionlogger?.WriteMethodLog(true, "CreateMonitoredItems");

                var deviceitems = new List<IDeviceItem>();
                var enableditems = new List<Opc.Ua.Server.IMonitoredItem>();
                IList<bool> processedlist = new List<bool>();
                IList<ServiceResult> enablederrors = new List<ServiceResult>();
                var enabledindexes = new List<int>();

                // gather the device items for all of the items to create
                for (var i = 0; i < itemsToCreate.Count; i++)
                {
                    if (!IsNodeIdInNamespace(itemsToCreate[i].ItemToMonitor.NodeId))
                    {
                        deviceitems.Add(null);
                        continue;
                    }

                    // for each item to create, find it in the Device,  if it doesn't exist create it for monitoring
                    var itemid = itemsToCreate[i].ItemToMonitor.NodeId.Identifier?.ToString();

                    // get the item from the device,  if not found attempt to go through the browse/create hierarchy to find it and add it
                    var itemchild = m_TheDevice.ReturnItem(itemid);

                    if (itemchild == null)
                    {
                        m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache", itemid));
                        m_connectionlogger?.WriteWarning("Checking to see if a branch exists with the ID");
                        var branch = m_TheDevice.ReturnBranch(itemid);
                        if (branch != null)
                        {
                            m_connectionlogger?.WriteWarning(string.Format("The {0} ID has been identified as a branch. Removing the branch reference and adding as an item.", itemid));
                            DeleteNode(SystemContext, itemsToCreate[i].ItemToMonitor.NodeId);
                            UndefinedItems.Remove(itemid);
                            m_TheDevice.RemoveChildByID(itemid);
                        }

                        m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");
                        itemchild = CreateNodesAndAddToCache(itemid, true) as IDeviceItem;

                        // the item may still not exist in the device.  A null reference is added so the
                        // item is skipped when the results are processed
                        if (itemchild == null)
                        {
                            deviceitems.Add(null);
                            m_connectionlogger?.WriteError("The item could not be found in the device: " + itemid);
                            m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");
                            continue;
                        }
                        else
                            m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                    }
                    else
                    {
                        // There is a scenario in which a method could be sent to this call.   If so,  add a null reference instead
                        if (itemchild is IDeviceMethod)
                        {
                            deviceitems.Add(null);
                            continue;
                        }

                        // if the device already contains the item,  make sure the node exists in the address space
                        else if (base.GetManagerHandle(itemsToCreate[i].ItemToMonitor.NodeId) == null)
                        {
                            CreateNodesAndAddToCache(itemid, true);
                        }
                    }


                    if (itemchild != null)
                        deviceitems.Add(itemchild);

                }


                // the base creates the monitored items first
                base.CreateMonitoredItems(context, subscriptionId, publishingInterval, timestampsToReturn, itemsToCreate, errors,
                    filterResults, monitoredItems, ref globalIdCounter);

                // create the device subscription now
                var cpublishingInterval = int.Parse(publishingInterval.ToString());

                var thesubscription = m_TheDevice.AddSubscription(subscriptionId.ToString(), false, ref cpublishingInterval);

                // DO NOT remove this line!!!  This line is sure to add the subscription on the device.   Setting enable to true and adding items does
                // not add it to the device!!!
                m_TheDevice.EnableSubscription(thesubscription, true);

                // the items are added to the devicesubscription's collection of items
                m_TheDevice.AddItems(thesubscription, deviceitems);

                // if we don't have a subscription for the device,  then add it.
                if (!subscriptions.ContainsKey(subscriptionId))
                    subscriptions.Add(subscriptionId, thesubscription);

                for (var i = 0; i < deviceitems.Count; i++)
                {
                    // skip null references for bad items and methods...
                    if (deviceitems[i] == null)
                        continue;
                    // if this monitoreditem is null,  we can't add to it...  skip it.
                    if (monitoredItems[i] == null)
                        continue;

                    if (deviceitems[i].Properties.ResultID != 0)
                    {
                        m_connectionlogger?.WriteError("The item: " + deviceitems[i].ItemID + " failed to add with error: " + deviceitems[i].Properties.ResultID);
                        errors[i] = new ServiceResult((uint)deviceitems[i].Properties.ResultID);

                        // the item is left in the device subscription
                    }
                    else
                    {
                        lock (DataItems)
                        {
                            DataItems.TryGetValue(deviceitems[i], out var theIds);

                            if (theIds == null)
                                DataItems.Add(deviceitems[i], new HashSet<uint>());
                            // add the item to our cache of dataitems for quick searching of datachange event
                            DataItems[deviceitems[i]].Add(monitoredItems[i].Id);
                        }

                        // enabled items are passed on to SetMonitoringMode below
                        if (monitoredItems[i].MonitoringMode != Opc.Ua.MonitoringMode.Disabled)
                        {
                            enableditems.Add(monitoredItems[i]);
                            processedlist.Add(false);
                            enablederrors.Add(null);
                            enabledindexes.Add(i);
                        }

                    }
                }
                if (enableditems.Count > 0)
                {
                    SetMonitoringMode(context,
                        Opc.Ua.MonitoringMode.Reporting,
                        enableditems,
                        processedlist,
                        enablederrors);

                    for (var j = 0; j < enabledindexes.Count; j++)
                        errors[enabledindexes[j]] = enablederrors[j];
                }

                m_connectionlogger?.WriteMethodLog(false, "CreateMonitoredItems");


            }
        }


        /// <summary>
        /// Sets the monitoring mode for a list of monitored items.  The device items are enabled or disabled on the device subscription
        /// and then the base class sets the mode for each monitored item.
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="monitoringMode"></param>
        /// <param name="monitoredItems"></param>
        /// <param name="processedItems"></param>
        /// <param name="errors"></param>
        public override void SetMonitoringMode(OperationContext context, MonitoringMode monitoringMode, IList<Opc.Ua.Server.IMonitoredItem> monitoredItems, IList<bool> processedItems, IList<ServiceResult> errors)
        {
            lock (this)
            {

                m_connectionlogger?.WriteMethodLog(true, String.Format("SetMonitoringMode for {0} items.  Setting to: {1}", MonitoredItems.Count, monitoringMode));

                // get the enabled state
                var menabled = false;

                // get the subscription for this item call
                var ua_subscriptionid = 0u;
                switch (monitoringMode)
                {
                    case MonitoringMode.Disabled:
                        menabled = false;
                        break;
                    case MonitoringMode.Sampling:
                    case MonitoringMode.Reporting:
                        menabled = true;
                        break;

                }

                var deviceitems = new List<IDeviceItem>();
                for (var i = 0; i < monitoredItems.Count; i++)
                {
                    if (monitoredItems[i] == null)
                        continue;

                    var item = m_TheDevice.ReturnItem((monitoredItems[i] as MonitoredItem).NodeId.Identifier?.ToString());

                    // protect against situations where someone calls setmonitoring for non-existent items
                    if (item == null)
                    {
                        errors[i] = new ServiceResult(new StatusCode(StatusCodes.BadNodeIdUnknown));
                        continue;
                    }

                    deviceitems.Add(item);
                    ua_subscriptionid = monitoredItems[i].SubscriptionId;
                }


                subscriptions.TryGetValue(ua_subscriptionid, out var thesubscription);
                if (thesubscription == null)
                {
                    m_connectionlogger?.WriteError("An error occured in SetMonitoringMode trying to enable items.  We could not find the device subscription for the monitored items.");
                }

                // DO NOT MOVE THIS LINE somehow the items will never enable below if we don't set this first, because
                // this is were the mehod will create the subscription on the device side
                m_TheDevice.EnableItems(thesubscription, deviceitems, menabled);


                var context2 = SystemContext.Copy(context);

                for (var i = 0; i < monitoredItems.Count; i++)
                {
                    if (monitoredItems[i] == null)
                        continue;

                    processedItems[i] = true;
                    errors[i] = base.SetMonitoringMode(context2, monitoredItems[i], monitoringMode, (NodeHandle)monitoredItems[i].ManagerHandle);

                    // call readinitialvalue to determine the last value that was read...
                    if (menabled)
                    {
                        ReadInitialValue(context2, (NodeHandle)monitoredItems[i].ManagerHandle, monitoredItems[i] as MonitoredItem);
                    }
                }

                m_connectionlogger?.WriteMethodLog(false, String.Format("SetMonitoringMode for {0} items.  Setting to: {1}", MonitoredItems.Count, monitoringMode));

            }
        }



        /// <summary>
        /// Sets the monitoring mode for a single monitored item and enables or disables the device item on the device subscription.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="monitoredItem"></param>
        /// <param name="monitoringMode"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        protected override ServiceResult SetMonitoringMode(ServerSystemContext context, Opc.Ua.Server.IMonitoredItem monitoredItem, MonitoringMode monitoringMode, NodeHandle handle)
        {
            lock (this)
            {


                m_connectionlogger?.WriteMethodLog(true, String.Format("SetMonitoringMode for {0} to:{1}", handle?.NodeId?.Identifier?.ToString(), monitoringMode));

                var enable = true;
                // Disabled = create the monitor item, but don't enable it.
                // Reporting/Sampling =  create the monitor item, and enable the device item
                switch (monitoringMode)
                {
                    case MonitoringMode.Disabled:
                        enable = false;
                        break;
                    case MonitoringMode.Sampling:
                    case MonitoringMode.Reporting:
                        enable = true;
                        break;

                }



                var item = m_TheDevice.ReturnItem((monitoredItem as MonitoredItem).NodeId.Identifier?.ToString());

                // protect against situations where someone calls setmonitoring for non-existent items
                if (item == null)
                {
                    return new ServiceResult(new StatusCode(StatusCodes.BadNodeIdUnknown));
                }

                var _subscription = subscriptions[monitoredItem.SubscriptionId];

                // DO NOT MOVE THIS LINE somehow the items will never enable below if we don't set this first, because
                // this is were the mehod will create the subscription on the device side
                m_TheDevice.EnableItems(_subscription, new List<IDeviceItem>() { item }, enable);


                var result = base.SetMonitoringMode(context, monitoredItem, monitoringMode, handle);

                if (enable)
                {
                    ReadInitialValue(context, handle, monitoredItem as MonitoredItem);
                }
                m_connectionlogger?.WriteMethodLog(false, String.Format("SetMonitoringMode for {0} to:{1}", handle?.NodeId?.Identifier?.ToString(), monitoringMode));

                return result;
            }
        }



        /// <summary>
        /// Modifies a monitored item through the base class and logs the call.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="diagnosticsMasks"></param>
        /// <param name="timestampsToReturn"></param>
        /// <param name="monitoredItem"></param>
        /// <param name="itemToModify"></param>
        /// <param name="handle"></param>
        /// <param name="filterResult"></param>
        /// <returns></returns>
        protected override ServiceResult ModifyMonitoredItem(ServerSystemContext context, DiagnosticsMasks diagnosticsMasks, TimestampsToReturn timestampsToReturn, Opc.Ua.Server.IMonitoredItem monitoredItem, MonitoredItemModifyRequest itemToModify, NodeHandle handle, out MonitoringFilterResult filterResult)
        {
            lock (this)
            {

                m_connectionlogger?.WriteMethodLog(true, "ModifyMonitoredItem: ", handle?.NodeId?.Identifier?.ToString());
                var result = base.ModifyMonitoredItem(context, diagnosticsMasks, timestampsToReturn, monitoredItem,
                    itemToModify, handle, out filterResult);
                m_connectionlogger?.WriteMethodLog(false, "ModifyMonitoredItem: ", handle?.NodeId?.Identifier?.ToString());

                return result;
            }
        }

        /// <summary>
        /// This method encapsulates all of the browsing that occurs in the UA providers.  The children of the browsed node are
        /// requested from the device and created in the address space before the base class browses them.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="continuationPoint"></param>
        /// <param name="references"></param>
        public override void Browse(OperationContext context, ref Opc.Ua.Server.ContinuationPoint continuationPoint, IList<Opc.Ua.ReferenceDescription> references)
        {
            var lookup = (continuationPoint.NodeToBrowse as NodeHandle).NodeId.Identifier?.ToString();

            m_connectionlogger?.WriteMethodLog(true, "Browse level: " + lookup);

            // make the call to get the items
            var theitems = new List<IDeviceChild>();

            if (lookup == m_TheDevice.Name)
            {
                theitems = m_TheDevice.Browse();

            }
            else
            {
                var isitem = (continuationPoint.NodeToBrowse as NodeHandle).NodeId.NamespaceIndex == ItemNamespaceIndex;
                IDeviceChild thenode = null;
                if (isitem)
                {
                    thenode = m_TheDevice.ReturnItem(lookup);

                }
                else
                {
                    //if the item node doesn't exist,  it could be a folder/branch node, so let's try that
                    thenode = m_TheDevice.ReturnBranch(lookup);
                }

                // it's also possible that the item/branch doesn't exist.  So let's create it and get the node created so we can return some children
                if (thenode == null)
                {
                    m_connectionlogger?.WriteWarning("The" + (isitem ? "item" : "branch") + "was not found in the cache.  Checking device..." + lookup);
                    thenode = CreateNodesAndAddToCache(lookup, isitem);
                }

                if (thenode == null)
                {

                    if (isitem)
                        m_connectionlogger?.WriteError("The item was not found in the device. " + lookup);
                    else
                        m_connectionlogger?.WriteError("The branch was not found in the device. " + lookup);

                    base.Browse(context, ref continuationPoint, references);
                    return;
                }
                else
                    theitems = m_TheDevice.Browse(thenode);
            }

            // create the nodes for the children before the base class browses them
            CreateNodes(continuationPoint.NodeToBrowse as NodeHandle, theitems);

            base.Browse(context, ref continuationPoint, references);

            // the undefined items are not returned to the client
            if (UndefinedItems.Count > 0)
            {
                foreach (var theref in references.ToList())
                {
                    if (UndefinedItems.ContainsKey(theref.NodeId.Identifier.ToString()))
                        references.Remove(theref);
                }
            }

            m_connectionlogger?.WriteMethodLog(false, "Browse level: " + lookup);
        }

        /// <summary>
        /// This is the internal read.  The items are read from the device first and the values are forwarded to the
        /// monitored items before the base class reads the nodes.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="nodesToRead"></param>
        /// <param name="values"></param>
        /// <param name="errors"></param>
        /// <param name="nodesToValidate"></param>
        /// <param name="cache"></param>
        protected override void Read(ServerSystemContext context, IList<ReadValueId> nodesToRead, IList<DataValue> values,
            IList<ServiceResult> errors, List<NodeHandle> nodesToValidate, IDictionary<NodeId, NodeState> cache)
        {
            var monitordata = new List<IDeviceItem>();
            foreach (var itemnode in nodesToRead)
            {
                if (!IsNodeIdInNamespace(itemnode.NodeId))
                    continue;


                // get the item from the device
                var deviceitem = m_TheDevice.ReturnItem(itemnode.NodeId.Identifier?.ToString());

                if (deviceitem != null)
                    monitordata.Add(deviceitem);
            }


            var itemcontainers = m_TheDevice.ReadItems(monitordata);

            Device_DataChanged(null, itemcontainers);

            base.Read(context, nodesToRead, values, errors, nodesToValidate, cache);

        }

        /// <summary>
        /// Reads the value attribute of the items from the device (or the cached item values when maxAge isn't 0).
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="maxAge"></param>
        /// <param name="nodesToRead"></param>
        /// <param name="values"></param>
        /// <param name="errors"></param>
        public override void Read(OperationContext context, double maxAge, IList<ReadValueId> nodesToRead, IList<DataValue> values, IList<ServiceResult> errors)
        {
            var monitordata = new Dictionary<IDeviceItem, int>();
            for (var i = 0; i < nodesToRead.Count; i++)
            {
                // case 1:  This node isn't handled by the server,  so continue.
                if (!IsNodeIdInNamespace(nodesToRead[i].NodeId))
                    continue;

                // case 2:  Only the value attribute of items is read from the device
                if (nodesToRead[i].NodeId.NamespaceIndex == ItemNamespaceIndex)
                {
                    if (nodesToRead[i].AttributeId == Attributes.Value)
                    {

                        var item = m_TheDevice.ReturnItem(nodesToRead[i].NodeId.Identifier?.ToString());

                        if (item == null)
                        {

                            m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (PluginNodeManager.Read())", nodesToRead[i].NodeId.Identifier));
                            m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");


                            item = CreateNodesAndAddToCache(nodesToRead[i].NodeId.Identifier?.ToString(), true) as IDeviceItem;

                            // it is well possible that the item still hasn't been found even after we've browsed (like a variable node)
                            // means it just isn't in the device.
                            if (item == null)
                            {
                                m_connectionlogger?.WriteError("The item could not be found in the device: " + nodesToRead[i].NodeId.Identifier);
                                m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");

                                continue;
                            }
                            else
                                m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                            monitordata.Add(item, i);
                        }
                        else
                            monitordata.Add(item, i);


                        nodesToRead[i].Processed = true;
                    }
                    // 13 is the value attribute of ITEMS on the DEVICE here...
                }
            }





            if (monitordata.Count > 0)
            {
                var itemcontainers = new List<IDeviceItem>();
                // if maxAge is 0 the items are read from the device,  otherwise the cached item values are used
                if (maxAge == 0)
                {
                    itemcontainers = m_TheDevice.ReadItems(monitordata.Keys.ToList());
                }
                else
                {
                    itemcontainers = monitordata.Keys.ToList();
                }



                for (var i = 0; i < itemcontainers.Count; i++)
                {
                    if (itemcontainers[i] == null)
                        continue;

                    var dataval = GetDataValueFromItemValue(itemcontainers[i]);

                    int idx = monitordata[itemcontainers[i]];
                    values[idx] = dataval;
                }
            }

            base.Read(context, maxAge, nodesToRead, values, errors);
        }

        #region  historical read

        private HistoryReadRequest LoadContinuationPoint(ServerSystemContext context, byte[] continuationPoint)
        {
            // get current session.
            var session = context.OperationContext.Session;

            if (session == null)
            {
                return null;
            }

            // look up the continuation point.
            var details = session.RestoreHistoryContinuationPoint(continuationPoint) as HistoryReadRequest;

            if (details == null)
            {
                return null;
            }

            return details;
        }


        /// <summary>
        /// Reads the processed (aggregated) history of the items from the device.  The raw values of the device are run
        /// through the aggregate calculators of the server.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="details"></param>
        /// <param name="timestampsToReturn"></param>
        /// <param name="nodesToRead"></param>
        /// <param name="results"></param>
        /// <param name="errors"></param>
        /// <param name="nodesToProcess"></param>
        /// <param name="cache"></param>
        protected override void HistoryReadProcessed(ServerSystemContext context, ReadProcessedDetails details,
            TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead,
            IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess,
            IDictionary<NodeId, NodeState> cache)
        {
            // check if the device supports historical requests
            if (!m_TheDevice.SupportsInterface(typeof(PlugIn.Interfaces.IHistorical)))
                return;


            var itemstoread = new List<IDeviceItem>(nodesToProcess.Count);
            var readindexes = new List<int>(nodesToProcess.Count);
            for (var i = 0; i < nodesToProcess.Count; i++)
            {
                // validate the aggregate type
                if (details.AggregateType.Count <= i || !Server.AggregateManager.IsSupported(details.AggregateType[i]))
                {
                    errors[nodesToProcess[i].Index] = StatusCodes.BadAggregateNotSupported;
                    continue;
                }

                // check for continuation point.
                if (nodesToRead[i].ContinuationPoint != null)
                {
                    var cpdetails = LoadContinuationPoint(context,
                        nodesToRead[i].ContinuationPoint);

                    if (cpdetails == null)
                    {
                        errors[nodesToProcess[i].Index] = StatusCodes.BadContinuationPointInvalid;
                        continue;
                    }

                }

                // items the device doesn't know are passed on as null
                var item = m_TheDevice.ReturnItem(nodesToProcess[i].NodeId.Identifier?.ToString());
                itemstoread.Add(item);
                readindexes.Add(nodesToProcess[i].Index);
            }

            var detailsx = new PlugIn.Interfaces.HistoryReadDetails();
            detailsx.StartTime = details.StartTime;
            detailsx.EndTime= details.EndTime;
            detailsx.ProcessingInterval = details.ProcessingInterval;
            // the plugin takes the aggregate as a number
            detailsx.iAggregate = int.Parse(details.AggregateType[0].Identifier.ToString());
            detailsx.UseSlopedExtrapolation = details.AggregateConfiguration.UseSlopedExtrapolation;
            if (details.EndTime == DateTime.MinValue)
                detailsx.EndTime = DateTime.UtcNow;

            // requests that would produce more than 10000 values are not sent to the device
            bool die = false;
            try
            {
                var start = details.StartTime;
                var end = details.EndTime;
                var totalms = (end - start).TotalMilliseconds;
                var totalvalues = (long)totalms / (int)details.ProcessingInterval;
                if (totalvalues > 10000)
                {
                    die = true;
                }
            }
            catch (Exception)
            {
                die = true;
            }

            try
            {
                var historicalValues = new List<PlugIn.Interfaces.HistoricalValues>();

                if (!die)
                {
                    historicalValues = m_TheDevice.HistoryReadProcessed(itemstoread, detailsx);
                }

                for (var i = 0; i < historicalValues.Count; i++)
                {
                    var idx = readindexes[i];
                    var item = new HistoryReadResult();
                    item.StatusCode = StatusCodes.GoodMoreData;
                    var data = new HistoryData();
                    errors[idx] = StatusCodes.GoodMoreData;

                    if (historicalValues[i].Updates.Count == 0)
                    {
                        errors[idx] = StatusCodes.GoodNoData;
                        item.StatusCode = StatusCodes.GoodNoData;
                    }
                    else
                    {
                        // run the values through the aggregate
                        var dvlist = RunThroughAggregates(details, nodesToRead[idx], details.AggregateType[idx], historicalValues[i]);
                        data.DataValues.AddRange(dvlist);

                    }

                    if (data != null)
                        item.HistoryData = new ExtensionObject(data);

                    results[idx] = item;
                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// This runs the values of an item through the aggregate calculator and returns the processed values
        /// </summary>
        /// <param name="details"></param>
        /// <param name="itemnode"></param>
        /// <param name="aggregatenode"></param>
        /// <param name="historicalValues"></param>
        /// <returns></returns>
        private LinkedList<DataValue> RunThroughAggregates(ReadProcessedDetails details, HistoryReadValueId itemnode, NodeId aggregatenode, PlugIn.Interfaces.HistoricalValues historicalValues)
        {

            foreach (var item in historicalValues.Updates)
            {
                item.Quality = (uint)Qualities.OPC_QUALITY_GOOD;
            }

            var config = (AggregateConfiguration)details.AggregateConfiguration.Clone();
            ReviseAggregateConfiguration(base.SystemContext, config);

            var useindex = itemnode.ParsedIndexRange != NumericRange.Empty || !QualifiedName.IsNull(itemnode.DataEncoding);
            var isreverse = details.EndTime < details.StartTime;
            var values = new LinkedList<DataValue>();
            var index = 0;

            if (isreverse == true)
                index = historicalValues.Updates.Count - 1;



            var calculator = Server.AggregateManager.CreateCalculator(aggregatenode, details.StartTime, details.EndTime, details.ProcessingInterval, true, config);

            // here we loop through all of the values....  the (values) are what get pushed into the raw queue
            // and the calculator does the aggregation
            while ((index >= 0 && index < historicalValues.Updates.Count))
            {
                try
                {
                    var dataValue = GetDataValueFromItemValue(historicalValues.Updates[index]);

                    // queue the value
                    calculator.QueueRawValue(dataValue);

                    // process queue and add values to the values collection.
                    QueueProcessedValues(
                        SystemContext,
                        calculator,
                        itemnode.ParsedIndexRange,
                        itemnode.DataEncoding,
                        useindex,
                        false,
                        values);
                    

                }
                finally
                {
                    if (isreverse)
                    {
                        index--;
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            QueueProcessedValues(
                SystemContext,
                calculator,
                itemnode.ParsedIndexRange,
                itemnode.DataEncoding,
                useindex,
                true,
                values);
            return values;
        }


        /// <summary>
        /// This method will return the public data from the device, it has no aggregates
        /// </summary>
        /// <param name="details"></param>
        /// <param name="itemnode"></param>
        /// <param name="aggregatenode"></param>
        /// <param name="historicalValues"></param>
        /// <returns></returns>
        private List<DataValue> RunThroughNOAggregates(ReadProcessedDetails details, HistoryReadValueId itemnode, NodeId aggregatenode, PlugIn.Interfaces.HistoricalValues historicalValues)
        {

            var values = new List<DataValue>();

            var index = 0;


            while ((index >= 0 && index < historicalValues.Updates.Count))
            {
                try
                {
                    var dataValue = GetDataValueFromItemValue(historicalValues.Updates[index]);

                    values.Add(dataValue);


                }
                finally
                {
                    index++;
                }
            }

            return values;
        }

        private void QueueProcessedValues(
            ServerSystemContext context,
            IAggregateCalculator calculator,
            NumericRange indexRange,
            QualifiedName dataEncoding,
            bool applyIndexRangeOrEncoding,
            bool returnPartial,
            LinkedList<DataValue> values)
        {

            for (var pvalue = calculator.GetProcessedValue(returnPartial); pvalue != null; pvalue = calculator.GetProcessedValue(returnPartial))
            {
                if (applyIndexRangeOrEncoding)
                {
                    var v = pvalue.Value;

                    var result = BaseVariableState.ApplyIndexRangeAndDataEncoding(
                        context,
                        indexRange,
                        dataEncoding,
                        ref v);

                    if (!ServiceResult.IsBad(result))
                    {
                        pvalue.Value = v;
                    }
                    else
                    {
                        pvalue.Value = null;
                        pvalue.StatusCode = result.StatusCode;
                    }
                }

                values.AddLast(pvalue);
            }
        }

        /// <summary>
        /// Revises the aggregate configuration.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="configurationToUse">The configuration to use.</param>
        private void ReviseAggregateConfiguration(
            ServerSystemContext context,
            AggregateConfiguration configurationToUse)
        {
            if (configurationToUse.UseServerCapabilitiesDefaults)
            {
                AggregateConfiguration defaultConfiguration = null;
                defaultConfiguration = Server.AggregateManager.GetDefaultConfiguration(null);

                configurationToUse.UseSlopedExtrapolation = defaultConfiguration.UseSlopedExtrapolation;
                configurationToUse.TreatUncertainAsBad = defaultConfiguration.TreatUncertainAsBad;
                configurationToUse.PercentDataBad = defaultConfiguration.PercentDataBad;
                configurationToUse.PercentDataGood = defaultConfiguration.PercentDataGood;

            }

            configurationToUse.UseServerCapabilitiesDefaults = false;
        }

        #endregion

        /// <summary>
        ///     Reads the raw history of the items from the device.  At most NumValuesPerNode values are returned
        ///     for each item (all values when NumValuesPerNode is 0).
        /// </summary>
        /// <param name="context"></param>
        /// <param name="details"></param>
        /// <param name="timestampsToReturn"></param>
        /// <param name="nodesToRead"></param>
        /// <param name="results"></param>
        /// <param name="errors"></param>
        /// <param name="nodesToProcess"></param>
        /// <param name="cache"></param>
        protected override void HistoryReadRawModified(ServerSystemContext context, ReadRawModifiedDetails details,
            TimestampsToReturn timestampsToReturn, IList<HistoryReadValueId> nodesToRead,
            IList<HistoryReadResult> results, IList<ServiceResult> errors, List<NodeHandle> nodesToProcess,
            IDictionary<NodeId, NodeState> cache)
        {
            // check if the device supports historical requests
            if (!m_TheDevice.SupportsInterface(typeof(PlugIn.Interfaces.IHistorical)))
                return;

            var itemstoread = new List<IDeviceItem>(nodesToProcess.Count);
            foreach (var nodeHandle in nodesToProcess)
            {
                // items the device doesn't know are passed on as null
                var item = m_TheDevice.ReturnItem(nodeHandle.NodeId.Identifier?.ToString());
                itemstoread.Add(item);
            }

            var detailsx = new PlugIn.Interfaces.HistoryReadDetails();
            detailsx.StartTime = details.StartTime;
            detailsx.EndTime = details.EndTime;
            // when no end time is given, read up to now
            if (details.EndTime == DateTime.MinValue)
                detailsx.EndTime = DateTime.UtcNow;

            try
            {
                var DataList = m_TheDevice.HistoryRead(itemstoread, detailsx);

                for (var i = 0; i < DataList.Count; i++)
                {
                    var idx = nodesToProcess[i].Index;
                    var item = new HistoryReadResult();
                    item.StatusCode = StatusCodes.Good;
                    var data = new HistoryData();
                    errors[idx] = StatusCodes.GoodMoreData;

                    if (DataList[i].Updates.Count == 0)
                    {
                        errors[idx] = StatusCodes.GoodNoData;
                        item.StatusCode = StatusCodes.GoodNoData;
                    }
                    else
                    {
                        var limited = details.NumValuesPerNode != 0;
                        uint counter = 0;
                        foreach (var itemcontainer in DataList[i].Updates)
                        {
                            if (!limited || counter++ < details.NumValuesPerNode)
                            {
                                var value = GetDataValueFromItemValue(itemcontainer);
                                data.DataValues.Add(value);
                            }
                            else
                                break;
                        }
                    }

                    if (data != null)
                        item.HistoryData = new ExtensionObject(data);

                    results[idx] = item;
                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        #region  Write

        /// <summary>
        /// This method calls the device for a series of writes
        /// </summary>
        /// <param name="context"></param>
        /// <param name="nodesToWrite"></param>
        /// <param name="errors"></param>
        public override void Write(OperationContext context, IList<WriteValue> nodesToWrite, IList<ServiceResult> errors)
        {
            // find all the items we can in the device
            var dic = new Dictionary<WriteValue, IDeviceItem>();
            var containers = new List<ItemContainer>();
            foreach (var value in nodesToWrite)
            {
                // case 1:  This node isn't handled by the server,  so continue.
                if (!IsNodeIdInNamespace(value.NodeId))
                    continue;

                var item = m_TheDevice.ReturnItem(value.NodeId.Identifier?.ToString());

                if (item == null)
                {

                    m_connectionlogger?.WriteWarning(string.Format("An item with ID: {0} doesn't currently exist in the cache (PluginNodeManager.Write())", value.NodeId.Identifier));
                    m_connectionlogger?.WriteWarning("Attempting to browse the device to find the specified item...");


                    item = CreateNodesAndAddToCache(value.NodeId.Identifier?.ToString(), true) as IDeviceItem;

                    // it is well possible that the item still hasn't been found even after we've browsed (like a variable node)
                    // means it just isn't in the device.
                    if (item == null)
                    {
                        m_connectionlogger?.WriteError("The item could not be found in the device: " + value.NodeId.Identifier);
                        m_connectionlogger?.WriteError("This could be a legitimate error or it could be a mismatch in the itemid with the browseid of the device item.");

                        continue;
                    }
                    else
                        m_connectionlogger?.WriteWarning("Item was successfully found in the device.");
                    dic.Add(value, item);
                }
                else
                    dic.Add(value, item);

                // convert the status code of the written value to an OPC quality
                uint quality = 0;
                if (StatusCode.IsGood(value.Value.StatusCode))
                {
                    quality = (uint)PluginNodeManager.Qualities.OPC_QUALITY_GOOD; //192
                }
                else if (StatusCode.IsBad(value.Value.StatusCode))
                {
                    quality = (uint)PluginNodeManager.Qualities.OPC_QUALITY_BAD;
                }
                else if (StatusCode.IsUncertain(value.Value.StatusCode))
                {
                    quality = (uint)PluginNodeManager.Qualities.OPC_QUALITY_UNCERTAIN;
                }

                var container = new ItemContainer(item, value.Value.Value, quality, value.Value.SourceTimestamp);
                containers.Add(container);
            }

            var itemcontainers = m_TheDevice.WriteItems(containers);

            // go through the orignal items,  and if the item didn't succeed,   mark it as processed and sent back an error so
            // the foundation layer knows it doesn't need to write the value also...
            for (var i = 0; i < nodesToWrite.Count; i++)
            {
                dic.TryGetValue(nodesToWrite[i], out var item);

                if (!IsNodeIdInNamespace(nodesToWrite[i].NodeId))
                    continue;

                if (item == null)
                {
                    nodesToWrite[i].Processed = true;
                    errors[i] = new ServiceResult(StatusCodes.BadNodeIdUnknown);
                    continue;
                }

                var uavalue = GetDataValueFromItemValue(item);
                uavalue.ServerTimestamp = DateTime.MinValue;

                // put back the resultid of the write
                errors[i] = new ServiceResult((uint)item.Properties.ResultID);
                if (item.Properties.ResultID != 0)
                    nodesToWrite[i].Processed = true;

            }
            // now letting the base method write the remaining nodes
            base.Write(context, nodesToWrite, errors);
            for (int i = 0; i < nodesToWrite.Count; i++)
            {
                dic.TryGetValue(nodesToWrite[i], out var item);
                // a type mismatch in the base write is ignored when the device accepted the value
                if (item != null && errors[i].StatusCode == StatusCodes.BadTypeMismatch && item.Properties.ResultID == 0)
                {
                    errors[i] = StatusCodes.Good;
                }
            }
        }

        /// <summary>
        /// This method exists because of the needing a quick conversion of statuscode values (sometimes the statuscodes are already populated accordingly) so we pass that
        /// along.  The datavalue created refers to the device item directly and not a written value etc....
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private DataValue GetDataValueFromItemValue(IDeviceItem item)
        {
            DataValue val = null;
            if (item == null)
                return val;

            StatusCode quality;
            if (item.Properties.StatusCode != 0)
                quality = new StatusCode(item.Properties.StatusCode);
            else
                quality = GetStatusCodeFromOPCQuality(item.Properties.Quality);

            Variant varval;
            try
            {
                if (item.Properties.Value is decimal)
                    varval = new Variant(item.Properties.Value.ToString());
                else
                    varval = new Variant(item.Properties.Value);
            }
            catch (ServiceResultException)
            {
                m_connectionlogger?.WriteWarning("We cannot cast the value of the item: " + item.ItemID + " to a variant type.");
                m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                varval = new Variant(item.Properties.Value.ToString());

            }


            val = new DataValue(varval, quality, item.Properties.SourceTimestamp, DateTime.UtcNow);
            return val;
        }



        /// <summary>
        /// This object has the quality and source timestamp already set and ready to be used
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private DataValue GetDataValueFromItemValue(ItemContainer container)
        {
            DataValue val;
            var quality = GetStatusCodeFromOPCQuality(container.Quality);

            Variant varval;
            try
            {
                if (container.Value is decimal)
                    varval = new Variant(container.Value.ToString());
                else
                    varval = new Variant(container.Value);
            }
            catch (ServiceResultException)
            {
                m_connectionlogger?.WriteWarning("We cannot cast the value of the item: " + " to a variant type.");
                m_connectionlogger?.WriteWarning("The type is most likely not supported by UA.");
                varval = new Variant(container.Value.ToString());

            }


            val = new DataValue(varval, quality, container.SourceTimeStamp, DateTime.UtcNow);
            return val;
        }

        #endregion


        /// <summary>
        /// This is the method to create the property, object, method and folder nodes for the children returned by the device.
        /// We iterate through the list of items passed and add the nodes that don't exist yet under the parent node.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="browselist"></param>
        private IList<ReferenceDescription> CreateNodes(NodeHandle parent, List<IDeviceChild> browselist)
        {
            if (browselist.Count == 0)
                return null;

            var currentNode = PredefinedNodes[parent.NodeId];

            foreach (var child in browselist)
            {
                ushort supportedNamespace = (child is IDeviceItem) ? ItemNamespaceIndex : NamespaceIndex;
                // check to see if the child already exists in this code
                var name = new QualifiedName(child.ItemID, supportedNamespace);
                // remove the undefined node that was created for this child
                UndefinedItems.TryGetValue(child.ItemID, out var state);
                if (state != null)
                {
                    state.Delete(SystemContext);
                    state.Parent.RemoveChild(state);
                    UndefinedItems.Remove(child.ItemID);
                }

                if ((state = currentNode.FindChild(SystemContext, name) ) != null)
                {
                    // update the node so we don't have to create it
                    state.DisplayName = child.Name;
                    continue;
                }


                BaseInstanceState newnodestate;
                if (child is IDeviceItem)
                {
                    newnodestate = new PropertyState(currentNode) { NodeId = new NodeId(child.ItemID, supportedNamespace), BrowseName = new QualifiedName(child.ItemID, supportedNamespace), DisplayName = child.Name, ReferenceTypeId = ReferenceTypes.HasProperty };

                    if (child.Type == ChildType.Property)
                    {
                        newnodestate.TypeDefinitionId = VariableTypeIds.PropertyType;
                    }

                    else if (child.Type == ChildType.Branch)
                    {
                        newnodestate = new BaseObjectState(currentNode) { NodeId = new NodeId(child.ItemID, supportedNamespace), BrowseName = new QualifiedName(child.ItemID, supportedNamespace), DisplayName = child.Name };
                        newnodestate.TypeDefinitionId = ObjectTypeIds.BaseObjectType;
                    }
                    else if (child.Type == ChildType.Method)
                    {
                        newnodestate = new Opc.Ua.MethodState(currentNode) { NodeId = new NodeId(child.ItemID, supportedNamespace), BrowseName = new QualifiedName(child.ItemID, supportedNamespace), DisplayName = child.Name, ReferenceTypeId = ReferenceTypes.HasComponent, TypeDefinitionId = DataTypeIds.MethodNode };

                        (newnodestate as Opc.Ua.MethodState).UserExecutable = true;
                        (newnodestate as Opc.Ua.MethodState).OnCallMethod = onMethodCall;
                        (newnodestate as Opc.Ua.MethodState).InputArguments = GetInputArgumentsForMethod((newnodestate as MethodState), child as IDeviceItem);
                        (newnodestate as Opc.Ua.MethodState).OutputArguments = GetOutputArgumentsForMethod((newnodestate as MethodState), child as IDeviceItem);


                    }
                    else
                    {

                        newnodestate.TypeDefinitionId = VariableTypeIds.DataItemType;

                        // test if the variable is historical if so then set the access properties to reflect that
                        if (m_TheDevice.SupportsInterface(typeof(PlugIn.Interfaces.IHistorical)) && child.Type == ChildType.Variable)
                        {
                            (newnodestate as PropertyState).AccessLevel |= AccessLevels.HistoryRead;
                            (newnodestate as PropertyState).UserAccessLevel |= AccessLevels.HistoryRead;

                            // add the historical configuration to the variable
                            var thereference = new Opc.Ua.HistoricalDataConfigurationState(newnodestate);

                            thereference.MaxTimeInterval = new PropertyState<double>(thereference);
                            thereference.MinTimeInterval = new PropertyState<double>(thereference);
                            thereference.StartOfArchive = new PropertyState<DateTime>(thereference);
                            thereference.StartOfOnlineArchive = new PropertyState<DateTime>(thereference);
                            thereference.Create(SystemContext, null, "HA Configuration", null, true);
                            thereference.SymbolicName = "HA Configuration";

                            thereference.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasHistoricalConfiguration;
                            newnodestate.AddChild(thereference);
                        }
                    }

                    if (child.Type != ChildType.Method && child.Type != ChildType.Branch)
                    {
                        if ((child as IDeviceItem).Properties.Writeable)
                        {
                            (newnodestate as PropertyState).AccessLevel |= AccessLevels.CurrentReadOrWrite;
                            (newnodestate as PropertyState).UserAccessLevel |= AccessLevels.CurrentReadOrWrite;
                        }
                        else
                            (newnodestate as PropertyState).AccessLevel &= unchecked((byte)~AccessLevels.CurrentWrite);

                        if ((child as IDeviceItem).Properties.DataType == typeof(decimal))
                            (newnodestate as PropertyState).DataType = DataTypeIds.Double;
                        else if ((child as IDeviceItem).Properties.DataType == null)
                            (newnodestate as PropertyState).DataType = DataTypeIds.String;
                        else
                            (newnodestate as PropertyState).DataType = Opc.Ua.TypeInfo.GetDataTypeId((child as IDeviceItem).Properties.DataType);
                        newnodestate.WriteMask = AttributeWriteMask.DataType;
                        (newnodestate as PropertyState).ValueRank = ValueRanks.Scalar;
                    }

                    newnodestate.Description = new LocalizedText((child as IDeviceItem).Properties.Description ?? "");

                }
                else
                {
                    newnodestate = new FolderState(currentNode) { NodeId = new NodeId(child.ItemID, supportedNamespace), BrowseName = new QualifiedName(child.ItemID, supportedNamespace), DisplayName = child.Name, TypeDefinitionId = ObjectTypeIds.FolderType, ReferenceTypeId = Opc.Ua.ReferenceTypeIds.Organizes };



                }

                // the node needs to be added to the predefined nodes explicitly
                currentNode.AddChild(newnodestate);
                AddPredefinedNode(SystemContext, newnodestate);


            }

            return null;
        }


        /// <summary>
        /// Creates the InputArguments property of a method from the input arguments of the device method
        /// </summary>
        /// <param name="methodState"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private PropertyState<Argument[]> GetInputArgumentsForMethod(MethodState methodState, IDeviceChild item)
        {
            var arguments = new PropertyState<Argument[]>(methodState);
            var itemargs = (item as IDeviceMethod).GetInputArguments();
            var listaguments = new List<ExtensionObject>();

            arguments.DisplayName = "InputArguments";
            arguments.BrowseName = new QualifiedName(item.ItemID + ".InputArguments", ItemNamespaceIndex);
            arguments.Description = "The input arguments for the method";
            ((BaseInstanceState)arguments).ReferenceTypeId = ReferenceTypeIds.HasProperty;
            arguments.NodeId = new NodeId(item.ItemID + ".InputArguments", ItemNamespaceIndex);

            arguments.Value = new Argument[itemargs.Count];

            for (var i = 0; i < itemargs.Count; i++)
            {
                Argument myobject = new Argument(itemargs[i].Name, Opc.Ua.TypeInfo.GetDataTypeId(itemargs[i].Properties.DataType), ValueRanks.Scalar, itemargs[i].Properties.Description);

                arguments.Value[i] = myobject;

                var extobj = new ExtensionObject(myobject);
                listaguments.Add(extobj);
            }

            return arguments;
        }

        private PropertyState<Argument[]> GetOutputArgumentsForMethod(MethodState methodState, IDeviceChild item)
        {
            var arguments = new PropertyState<Argument[]>(methodState);
            var itemargs = (item as IDeviceMethod).GetOutputArguments();
            var listaguments = new List<ExtensionObject>();

            arguments.DisplayName = "OutputArguments";
            arguments.BrowseName = new QualifiedName(item.ItemID + ".OutputArguments", ItemNamespaceIndex);
            arguments.Description = "The output arguments for the method";
            ((BaseInstanceState)arguments).ReferenceTypeId = ReferenceTypeIds.HasProperty;
            arguments.NodeId = new NodeId(item.ItemID + ".OutputArguments", ItemNamespaceIndex);

            arguments.Value = new Argument[itemargs.Count];

            for (var i = 0; i < itemargs.Count; i++)
            {
                Argument myobject = new Argument(itemargs[i].Name, Opc.Ua.TypeInfo.GetDataTypeId(itemargs[i].Properties.DataType), ValueRanks.Scalar, itemargs[i].Properties.Description);

                arguments.Value[i] = myobject;

                var extobj = new ExtensionObject(myobject);
                listaguments.Add(extobj);

            }

            return arguments;
        }
        protected override ServiceResult Call(Opc.Ua.ISystemContext context, CallMethodRequest methodToCall, MethodState method, CallMethodResult result)
        {

            return base.Call(context, methodToCall, method, result);
        }
        // Makes sure the method nodes exist in the address space before the base class calls them
        public override void Call(OperationContext context, IList<CallMethodRequest> methodsToCall, IList<CallMethodResult> results, IList<ServiceResult> errors)
        {
            foreach (var item in methodsToCall)
            {
                var itemid = item.MethodId.Identifier?.ToString();
                var theitem = m_TheDevice.ReturnItem(itemid) as IDeviceMethod;

                if (theitem == null)
                {
                    theitem = CreateNodesAndAddToCache(itemid, true) as IDeviceMethod;
                }
                else
                {
                    CreateNodesAndAddToCache(itemid, true);
                }


            }
            base.Call(context, methodsToCall, results, errors);
        }

        // this is the generic method call handler,  it sets the input arguments on the device method, calls the device
        // and returns the values of the output arguments
        protected virtual ServiceResult onMethodCall(ISystemContext context,MethodState method,IList<object> inputArguments,IList<object> outputArguments)
        {
           
                var itemid = method.NodeId.Identifier?.ToString();

                //get the device method itself
                var theitem = m_TheDevice.ReturnItem(itemid) as IDeviceMethod;

                if (theitem == null)
                {
                    theitem = CreateNodesAndAddToCache(itemid, true) as IDeviceMethod;
                    if (theitem == null)
                    {
                        m_connectionlogger?.WriteError("The method ID is unknown: " + itemid);
                        return new ServiceResult(StatusCodes.BadNodeIdUnknown);
                    }
                }
                


                var devaguments = theitem.GetInputArguments();

                if (inputArguments.Count > devaguments.Count)
                {
                    m_connectionlogger?.WriteError("Too many input arguments were passed to the method: " + itemid);
                    return new ServiceResult(StatusCodes.BadTooManyArguments);
                }

                // If we were able to get the item, we want to actually set the input arguments
                for (var i = 0; i < inputArguments.Count; i++)
                {
                    devaguments[i].SetValue(inputArguments[i]);
                }

                var afterExecute = m_TheDevice.CallMethod(theitem, devaguments);

                var outputcount = afterExecute == null ? 0 : afterExecute.Count();
                for (var i = 0; i < outputArguments.Count && i < outputcount; i++)
                {
                    outputArguments[i] = afterExecute[i].Properties.Value;
                }

            return new ServiceResult(StatusCodes.Good);
        }


        private void AddPropertiesToDeviceItem(NodeState item, List<IDeviceChild> properties)
        {
            foreach (var ch in properties)
            {
                var child = new PropertyState(item) { NodeId = new NodeId(ch.ItemID, ItemNamespaceIndex), BrowseName = new QualifiedName(ch.ItemID, ItemNamespaceIndex), DisplayName = ch.Name, TypeDefinitionId = VariableTypeIds.PropertyType };
                item.AddChild(child);
            }
        }

        /// <summary>
        /// This occurs when the server has no plugin to talk to,  we want to clear out our variables and kill the reference
        /// for the address space changed
        /// </summary>
        public override void DeleteAddressSpace()
        {
            lock (Lock)
            {
                try
                {
                    // make sure to disconnect the plugin and shut down the comm device to the device
                    m_TheDevice?.Disconnect();
                    m_TheDevice = null;
                    DataItems = new SafeDictionary<IDeviceItem, HashSet<uint>>();
                    UndefinedItems = new SafeDictionary<string, BaseInstanceState>();
                    subscriptions = new SafeDictionary<uint, DeviceSubscription>();
                    m_maxsessioncount?.Dispose();
                    m_applicationconfiguration = null;
                    m_settings = null;

                    m_connectionlogger.UnInitialize();

                }
                catch (Exception) { }
            }
        }

        public override void SessionClosing(OperationContext context, NodeId sessionId, bool deleteSubscriptions)
        {
            try
            {
                base.SessionClosing(context, sessionId, deleteSubscriptions);
            }
            catch (Exception ex)
            {
                m_connectionlogger?.WriteError("SessionClosing: " + ex.ToString());
            }

        }

        /// <summary>
        /// This method should return the handle of a node on this object.
        /// If the node isn't in the cache yet,  it is created from the device first
        /// </summary>
        /// <param name="context"></param>
        /// <param name="nodeId"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        protected override NodeHandle GetManagerHandle(ServerSystemContext context, NodeId nodeId, IDictionary<NodeId, NodeState> cache)
        {
            var handle = base.GetManagerHandle(context, nodeId, cache);
            // try and get the data from the cache, else if we can't get it,  call the leaf node yourself to get what you need! :-)
            if (handle == null && IsNodeIdInNamespace(nodeId))
            {
                var lookup = nodeId.Identifier?.ToString();
                var isitem = nodeId.NamespaceIndex == ItemNamespaceIndex;
                IDeviceChild thenode = null;
                if (isitem)
                {
                    thenode = m_TheDevice.ReturnItem(lookup);

                }
                else
                {
                    //if the item node doesn't exist,  it could be a folder/branch node, so let's try that
                    thenode = m_TheDevice.ReturnBranch(lookup);
                }
                // it's also possible that the item/branch doesn't exist.  So let's create it
                if (thenode == null)
                    thenode = CreateNodesAndAddToCache(lookup, isitem);

                handle = base.GetManagerHandle(context, nodeId, cache);
            }

            return handle;
        }


        /// <summary>
        /// Returns the node of a validated handle
        /// </summary>
        /// <param name="context"></param>
        /// <param name="handle"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        protected override NodeState ValidateNode(ServerSystemContext context, NodeHandle handle, IDictionary<NodeId, NodeState> cache)
        {
            if (handle == null)
            {
                return null;
            }

            if (handle.Validated)
            {
                return handle.Node;
            }
            return null;
        }


        /// <summary>
        /// This method should return the handle of a node on this object.
        /// If the node isn't in the cache yet,  it is created from the device first
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public override object GetManagerHandle(NodeId nodeId)
        {
            // try and get the data from the cache, else if we can't get it,  call the leaf node yourself to get what you need! :-)
            var handle = base.GetManagerHandle(nodeId);
            if (handle == null && IsNodeIdInNamespace(nodeId))
            {

                var lookup = nodeId.Identifier?.ToString();
                var isitem = nodeId.NamespaceIndex == ItemNamespaceIndex;
                IDeviceChild thenode = null;
                if (isitem)
                {
                    thenode = m_TheDevice.ReturnItem(lookup);

                }
                else
                {
                    //if the item node doesn't exist,  it could be a folder/branch node, so let's try that
                    thenode = m_TheDevice.ReturnBranch(lookup);
                }
                // it's also possible that the item/branch doesn't exist.  So let's create it
                if (thenode == null)
                    thenode = CreateNodesAndAddToCache(lookup, isitem);

                handle = base.GetManagerHandle(nodeId);
            }

            return handle;


        }
        #endregion

        #region *** Constants ***

        /// <summary>
        /// The set of Data Quality bits defined by the OPC Data Access specification.
        /// Note:  Bits not defined in this set should be ignored by both clients and servers.
        /// <remarks>
        ///    The last four bits, bits 12-15, are named vendor bits. They may be used in whatever way the
        ///    vendor chooses and are not otherwise defined by this specification.
        /// </remarks>
        /// </summary>
        public static class Qualities
        {
            /// Masks:

            /// <summary>
            /// The QUALITY_MASK bits are for the top level quality values.
            /// </summary>
            public const short OPC_QUALITY_MASK = unchecked((short)0x00C0);  //  11000b

            /// <summary>
            /// The STATUS_MASK is to be used to mask the substatus bits.
            /// </summary>
            public const short OPC_STATUS_MASK = unchecked((short)0x00FC);

            /// <summary>
            /// The LIMIT_MASK is to be used to mask the limit bits.
            /// </summary>
            public const short OPC_LIMIT_MASK = unchecked((short)0x0003);

            /// <summary>
            /// 00b - Bad.   
            /// <remarks>
            /// A value of zero (0) is technically defined as "non-Specific" which means that the value
            ///    should be treated as Bad, but that there is no specific substatus value that applies.
            /// </remarks>
            /// </summary>

            public const short OPC_QUALITY_BAD = unchecked((short)0x0000);//  00000000b

            /// <summary>
            ///  01b - Uncertain.
            ///  <remarks>
            /// A value of 64 states the value is uncertain with no specific substatus value that applies.
            /// </remarks>
            /// </summary>
            public const short OPC_QUALITY_UNCERTAIN = unchecked((short)0x0040); //   01000000b

            /// <summary>
            /// 11b - Good.
            /// <remarks>
            /// A value of 192 states the value is good with no specific substatus value that applies.
            /// </remarks>
            /// </summary>
            public const short OPC_QUALITY_GOOD = unchecked((short)0x00C0);   // 192

            /// Quality substatus values:
            /// All of the quality substatus bit masks also contain one of the top level quality bit masks (good, bad, or uncertain)


            /// <summary>
            /// 00b - Bad. There is some sort of
            ///error in the server's configuration that does not allow it to function. Generally a hard comm error.
            /// </summary>
            public const short OPC_QUALITY_CONFIG_ERROR = unchecked((short)0x0004); // 00000100b

            /// <summary>
            ///  00b - Bad. A network or other
            /// connection to a device required to
            /// obtain the value has been lost.
            /// </summary>
            public const short OPC_QUALITY_NOT_CONNECTED = unchecked((short)0x0008); //  00001000b

            /// <summary>
            /// 00b - Bad. The device, the
            /// server, or a required network
            /// providing the data has stopped
            /// functioning for some reason.
            /// </summary>
            public const short OPC_QUALITY_DEVICE_FAILURE = unchecked((short)0x000C);  // 00001100b

            /// <summary>
            /// 00b - Bad. This value means that
            /// the data collection source (a
            /// sensor of some sort) is generating
            /// bogus data or is turned off.
            /// </summary>
            public const short OPC_QUALITY_SENSOR_FAILURE = unchecked((short)0x0010);  // 00010000b

            /// <summary>
            ///  01b - Uncertain.The serve
            /// does not have up-to-date
            /// information. Common cause:the
            /// server has been started, but data is
            /// not yet available.
            /// </summary>
            public const short OPC_QUALITY_LAST_KNOWN = unchecked((short)0x0014); // 00010100b

            /// <summary>
            ///  00b - Bad. Could not connect or
            /// lost connection 
            /// </summary>
            public const short OPC_QUALITY_COMM_FAILURE = unchecked((short)0x0018);  // 00011000b

            /// <summary>
            /// 00b - Bad. This value is specifically
            /// to indicate that the user has placed
            /// the item in a disabled substatus
            /// and the value is no longer being
            /// reported.
            /// </summary>
            public const short OPC_QUALITY_OUT_OF_SERVICE = unchecked((short)0x001C);   // 00011100b

            /// <summary>
            /// 01b - Uncertain.Last usable value. 
            /// </summary>
            public const short OPC_QUALITY_WAITING_FOR_INITIAL_DATA = unchecked((short)0x0020); // 00100000b

            /// <summary>
            /// Describes a value whihc is no longer up to date becuase
            /// a write request failed for some reason, so the previous value was the last
            /// value returned (NOT_LIMITED/NONSPECIFIC)
            /// </summary>
            public const short OPC_QUALITY_LAST_USABLE = unchecked((short)0x0044);        // 01000100b

            /// <summary>
            /// 01b - Uncertain.Sensor
            ///  Calibration - The value is
            ///  outside the sensor range it was
            ///  valid in	
            /// </summary>
            public const short OPC_QUALITY_SENSOR_CAL = unchecked((short)0x0050);    // 01010000b

            /// <summary>
            /// 01b - Uncertain.The value is
            /// outside the expected Engineering
            /// Unit range for this tag.
            /// </summary>
            public const short OPC_QUALITY_EGU_EXCEEDED = unchecked((short)0x0054);   // 01010100b

            /// <summary>
            ///  01b - Uncertain.The reliability of
            ///  the value is suspect for some reason. 
            ///  There is also a good/non-spec/subnormal -
            /// Value is derived from
            /// multiple sources and has less than the required number of Good sources.
            /// </summary>
            public const short OPC_QUALITY_SUB_NORMAL = unchecked((short)0x0058);    // 01011000b

            /// <summary>
            /// 10b - Good. Forced outside
            /// operation of its normal source.
            /// Manual Set of Independent
            /// Data - Adding new value to this attribute stream
            /// </summary>
            public const short OPC_QUALITY_LOCAL_OVERRIDE = unchecked((short)0x00D8);  // 11011000b

            /// <summary>
            /// Limit Bit Masks:  Limit Bits are used to hold the limit status values for the destination.
            /// <remarks>
            /// It is set by the server and indicates the limit state (if any) of the value (Low, High, etc.).
            /// This is an indication of the state of the process control variable relative to configured
            /// engineering limit values in the server. It is not related to alarm conditions and is completely
            /// independent also of values that may have exceeded limits at an intermediate layer.
            /// <para>
            /// For output (write) items, the limit field has meaning to some servers that allow the client to change
            /// the limits that the server uses when setting the Quality to High or Low.
            /// </para>
            /// </remarks>
            /// </summary>

            /// <summary>
            /// 00b - None.  Not limited for any reason.
            /// </summary>
            public const short OPC_LIMIT_OK = unchecked((short)0x0000);

            /// <summary>
            /// 01b - Low. The variable is "pegged" at some Low limit.
            /// </summary>
            public const short OPC_LIMIT_LOW = unchecked((short)0x0001);

            /// <summary>
            /// 10b - High. The variable is "pegged" at some High limit.
            /// </summary>
            public const short OPC_LIMIT_HIGH = unchecked((short)0x0002);

            /// <summary>
            /// 11b  - Constant. The variable is a constant and cannot change. This limit is useful
            /// for constants, the 0 and 100% limits of a valve for example, or the valid values in an enumerated string
            /// set.
            /// </summary>
            public const short OPC_LIMIT_CONST = unchecked((short)0x0003);
        }
        #endregion
    }
}
