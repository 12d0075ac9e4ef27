using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.Specialized;
using System.Reflection;
using Debugging;
using Resources;
using Resources.InterProcess;
using Resources.Extensions;
using System.Data;
using PlugIn;
using CommonInterfaces;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Xml.XPath;

namespace DirectBridgeServer
{
    public class DServer : PlugIn.IDevice
    {
        #region Variables
        [NonSerialized]
        private Thread _BeginThread;

        [NonSerialized]
        private Thread _WriteThread;

        [NonSerialized]
        private List<Thread> _subitemsthread = new List<Thread>();

        private MqttServerPublisher _destServer;

        private object oUpdate = new object();
        private Queue<List<EItem>> _NewItemUpdates = new Queue<List<EItem>>();
        private Dictionary<string, EItem> _LiveItemValues = new Dictionary<string, EItem>();

        #endregion

        #region Archive Testing
        bool bTestingArchiving = false;
        #endregion

        #region Private method for server location
        private static string ServerLocation
        {
            get
            {
                string strServerLocation = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase;
                UriBuilder uri = new UriBuilder(strServerLocation);
                string path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetPathRoot(path) == path)
                    return path; //Location sits in root, so use full path
                else
                    return Path.GetDirectoryName(path);//Location Not sitting in root, so return directory name only
            }
        }
        #endregion

        private Dictionary<string, IDeviceChild> _Children { get; set; }
        private DBranch _MainBranch { get; set; }
        public Dictionary<string, IDeviceChild> _Resources { get; set; }
        public bool Connected { get; set; }
        public Guid UniqueID { get; set; }

        //Added variables outside plugin framework
        private Dictionary<EServer, Dictionary<string, EItem>> _inputitems = new Dictionary<EServer, Dictionary<string, EItem>>();
        private Dictionary<string, EItem> _destinationitems = new Dictionary<string, EItem>();

        public bool bInputCSVLoaded = false;
        public bool bInitialized = false;
        public string sLastKnownError = "";
        public int iItemsSent = 0;
        public DateTime iItemsSentTime = new DateTime();
        public int iItemsSentDone = 0;
        public DateTime iItemsSentTimeDone = new DateTime();
        public TimeSpan iItemsSenttimeframe = new TimeSpan();
        public DateTime iItemsSenttimeframeTime = new DateTime();



        #region MethodToInvoke
        private TextBox _invokerequired = new TextBox();
        private delegate void delvoidvoid();
        #endregion


        public int iMissed = 0;
        public string sLastItemIDSent = "";
        public string sItemFileLocation = "";
        public string sServerFileLocation = "";
        public string sLastQualitySent = "";

        public string Name { get; set; } = "MQTT Publisher";

        #region List of Subscriptions
        private List<DSubscription> _Subsciptions = new List<DSubscription>();

        #endregion

        #region Connection Seperator
        private string _Separator = "->";

        #endregion

        #region Configuration Settings
        private Dictionary<string, string> _ConfigurationSettings = new Dictionary<string, string>();

        public Dictionary<string, string> ConfigurationSettings
        {
            get { return _ConfigurationSettings; }
            set { _ConfigurationSettings = value; }
        }
        #endregion

        public string NodeID { get; set; }

        #region UniqueID
        private const string m_uniqueid = "C662C4AF-6E63-4178-AAA6-26A97C2FBAF6";

        #endregion

        #region Create Base Child Resources
        private void CreateBaseItems()
        {
            //The following are base nodes that exist under the root where top level branches and items are added.
            DBranch mBaseBranch = CreateBranch("Items", "Items", _Separator, _Children);
            _MainBranch = mBaseBranch;

            //
            // Create Items that represent expert state stuff
            //

            CreateItem("InputCSVLoaded", mBaseBranch.Children);
            CreateItem("Initialized", mBaseBranch.Children);
            CreateItem("HeartBeat", mBaseBranch.Children);
            CreateItem("InputServersCount", mBaseBranch.Children);
            CreateItem("ItemsSentResponse", mBaseBranch.Children);
            CreateItem("ItemsSentTime", mBaseBranch.Children);
            CreateItem("MissedGroupedUpdates", mBaseBranch.Children);
            CreateItem("ItemFileLocation", mBaseBranch.Children);
            CreateItem("ServerFileLocation", mBaseBranch.Children);
            CreateItem("LastKnownError", mBaseBranch.Children);
            CreateItem("LastQualitySent", mBaseBranch.Children);

            //
            // Create the resources required for this server to produce
            //

            sServerFileLocation = ConfigurationSettings["ServerFileLocation"];
            sItemFileLocation = ConfigurationSettings["ItemFileLocation"];
        }
        #endregion

        #region Deep Browse
        /// <summary>
        /// Search for all child resources
        /// </summary>
        /// <param name="FoundResources">Resources found in previous search</param>
        /// <param name="_Resource">Current Resource to browse</param>
        private void DeepBrowse(ref List<PlugIn.IDeviceChild> FoundResources, IDeviceChild _Resource)
        {
            List<IDeviceChild> _temporaryList = new List<IDeviceChild>();//Create temporary resource list;

            try
            {
                if (_Resource != null)//Ensure no null object browse methods are called
                {
                    _temporaryList = _Resource.Browse();//Browse resource for resources and items, if _Resource is an item the return will be null
                    FoundResources.AddRange(_temporaryList);//Add resources / items to inital return list.
                }

            }
            catch (Exception exc)
            {
                LogTrace.WriteError("An error occurred browsing the resource in deepbrowse Resource:" + _Resource?.ItemID);
                LogTrace.WriteError("Error that occurred: " + exc.ToString());
                return;
            }
            foreach (var NewRes in _temporaryList.Where(t => t is DBranch))
                DeepBrowse(ref FoundResources, NewRes);

        }
        #endregion

        #region Create Branch/Item

        /// <summary>
        /// Creates a Branch item
        /// </summary>
        /// <param name="sName">Name of the resource to create</param>
        /// <param name="sItemID">ItemID of the resource to create</param>
        /// <param name="sSeperator">Paramter to determine browse seperator</param>
        /// <param name="_ParentChildren">Children of the parent this resource belongs to</param>
        /// <returns>DBranch object created from the data</returns>
        private DBranch CreateBranch(string sName, string sItemID, string sSeperator, Dictionary<string, IDeviceChild> _ParentChildren)
        {
            DBranch CreateBranch = new DBranch(this, sName, sItemID, _Separator);//Create the branch as normal
            _ParentChildren.Add(CreateBranch.ItemID, CreateBranch);//Add the branch to the parents children
            _Resources.Add(CreateBranch.ItemID, CreateBranch);//Add resource to quick reference list of all resources created
            return CreateBranch;

        }

        /// <summary>
        /// Creates an item as a child of the a designated resource
        /// </summary>
        /// <param name="_itemID">The item to create</param>
        /// <param name="_ParentChildren">The parent to create it under</param>
        private void CreateItem(string _itemID, Dictionary<string, IDeviceChild> _ParentChildren)
        {
            //GetChildByID will take the ItemID of the item we want to create and will parse it for a parent branch
            ChildReference childRef = GetChildByID(_itemID, true);

            //We need to cast the child as an item to be able to add it to the parents Children list.
            DItem CreateItem = childRef.TheChild as DItem;

            _ParentChildren.Add(CreateItem.ItemID, CreateItem);
            _Resources.Add(CreateItem.ItemID, CreateItem);//Add resource to quick reference list of all resources created

        }
        #endregion 

        #region Variables
        int iCount = 0;
        #endregion


        public DServer()
        {
            UniqueID = new Guid(m_uniqueid);

            try
            {
                string[] FileLocationSplit = ServerLocation.Split('\\');
                string lastLocationBit = FileLocationSplit[FileLocationSplit.Length - 1];
                string sAppLogFileName = "OPC Expert MQTT Publisher UA Server";
                string sTraceName = "MQTT Publisher";

                if (lastLocationBit == "Expert Resources") LogTrace.Initialize(Path.Combine(ServerLocation.Remove(ServerLocation.Length - 17, 17) + "\\Log Files", sAppLogFileName), sTraceName + " (Service)");
      
                _Children = new Dictionary<string, IDeviceChild>();
                _Resources = new Dictionary<string, IDeviceChild>();
            }
            catch (Exception)
            {
            }

        }

        #region AddSubscription
        /// <summary>
        /// Add a subscription to this DServer connection
        /// </summary>
        /// <param name="sName">Display name for the subscription</param>
        /// <param name="updateRate">Update rate to scan items at</param>
        /// <returns>Devices subscription object</returns>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate,ref bool newsubscription)
        {

            DSubscription RetSubscription = null;
            newsubscription = false;

            if (!_Subsciptions.Exists(t => t.Name == sName))
            {
                RetSubscription = new DSubscription(this,sName, updateRate,active);
                newsubscription = true;
                _Subsciptions.Add(RetSubscription);
            }
            else
                RetSubscription = _Subsciptions.First(t => t.Name == sName);

            return RetSubscription;

        }
        #endregion

        #region Browse
        private bool bBrowsed = false;
        public List<IDeviceChild> Browse()
        {
            if(!bBrowsed)
            {
                bBrowsed = true;
            }
            //prepare Resources, in case we had no connection at start
            foreach (KeyValuePair<string, IDeviceChild> _child in _Children)
            {
                if (!_Resources.ContainsKey(_child.Key)) _Resources.Add(_child.Key, _child.Value);
            }
            return _Children.Values.ToList();
        }
        #endregion

        #region Check Update Rate
        public bool CheckUpdateRate(ref int rate)
        {
            bool bres = true;

            if (rate < 0) rate = 0; else bres = false;

            return bres;
        }

        #endregion

        #region Connect/Disconnect
        public bool Connect()
        {
            bool bres = true;

            try
            {
                Connected = true;
            }
            catch (Exception)
            {
            }

            return bres;
        }


        public void Restart()
        {
            this.Disconnect();
            
            _BeginThread = new Thread(new ThreadStart(BeginServerProcess));
            _BeginThread.IsBackground = true;
            _BeginThread.Start();
     
            _WriteThread = new Thread(new ThreadStart(WriteToArchiveTesting));
            _WriteThread.IsBackground = true;
            _WriteThread.Start();

        }
        public void Disconnect()
        {
            bInputCSVLoaded = false;
            bInitialized = false;
            sLastQualitySent = "";
            iMissed = 0;
            sLastItemIDSent = "";
            iItemsSentDone = 0;
            iItemsSentTimeDone = new DateTime();
            iItemsSenttimeframe = new TimeSpan();
            iItemsSenttimeframeTime = new DateTime();

            try
            {
                try
                {
                    foreach (Thread con in _subitemsthread) if (con.IsAlive) con.Abort();
                }
                catch(Exception)
                {
                }
                finally
                {
                    _subitemsthread = new List<Thread>();
                }

                try
                {
                    foreach (KeyValuePair<EServer, Dictionary<string, EItem>> _serv in _inputitems)
                    {
                        _serv.Key.Disconnect();
                        break;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    foreach (KeyValuePair<string, EItem> _item in _destinationitems)
                    {
                        _item.Value.Server.Disconnect();
                        break;
                    }
                }
                catch (Exception)
                {
                }


                try
                {
                    if (_BeginThread.IsAlive) _BeginThread.Abort();
                }
                catch (Exception)
                {
                }

 
                try
                {
                    if (_WriteThread.IsAlive) _WriteThread.Abort();
                }
                catch (Exception)
                {
                }

                Connected = false;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Load Appsettings
        public bool LoadArguments(NameValueCollection appsettings)
        {
            bool bres = true;
            return bres;
        }
        #endregion

        #region Remove Subscriptions
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
         
            

 

            return _Subsciptions.Remove(Subscription as DSubscription);
        }

        public bool RemoveSubscriptions()
        {
            bool bres = true;

            foreach (DSubscription dsub in _Subsciptions.ToList())
                RemoveSubscription(dsub);

            return bres;
        }
        #endregion

        #region Initialize
        public bool Initialize()
        {

            //
            // Set the debugging output
            //
            try
            {
                string RetrieveLevel = ConfigurationSettings[ConfigurationSetting.LoggingLevelConfiguration.ToString()];
                LogTrace.LoggingLevel = (FilterChoices)Enum.Parse(typeof(FilterChoices), RetrieveLevel);
            }
            catch (Exception)
            {
            }

            string temporarytext = ConfigurationSettings["ServiceDirectory"];

            //
            // Create Resources
            //
            CreateBaseItems();

            //Create Threads to be used in the process
            _BeginThread = new Thread(new ThreadStart(BeginServerProcess));
            _BeginThread.IsBackground = true;
            _BeginThread.Start();

            _WriteThread = new Thread(new ThreadStart(WriteToArchiveTesting));
            _WriteThread.IsBackground = true;
            _WriteThread.Start();

            return true;
        }

        #endregion

        #region New Methods
        private void subscribetoinputs()
        {
            if (_invokerequired.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(subscribetoinputs);
                _invokerequired.Invoke(del, new object[] { });
            }
            else
            {
                try
                {
                    foreach (EServer _serv in _inputitems.Keys)
                    {
                        Thread _connectthread = new Thread(new ThreadStart(() => ConnectandSubItems(_serv, _inputitems[_serv].Values.ToList())));
                        _connectthread.IsBackground = true;
                        _connectthread.Start();

                        _subitemsthread.Add(_connectthread);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exc)
                {
                    sLastKnownError = ("Failed to subscribe input items. Exception: " + exc.Message);
                }
            }
        }
        private void ConnectandSubItems(EServer _serv, List<EItem> items)
        {
            try
            {
                if (!_serv.Connected)
                    _serv.Connect();
                if (_serv.Connected)
                {
                    //1000 as publishing interval is defined within expert and will be changed by the subscribe method to default within expert
                    int iUpdateRate = 1000;
                    _serv.SubscribeToItems(items, ref iUpdateRate);
                    finishedinputs();
                }
                else
                {
                    sLastKnownError = ("Failed to subscribe to input items to server: " + _serv.UserFriendlyName + " on computer: " + _serv.Computer.BrowsePath);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                sLastKnownError = ("Failed to subscribe to input items to server: " + _serv.UserFriendlyName + " on computer: " + _serv.Computer.BrowsePath + ". Exception: " + exc.Message);
            }
        }
        private void finishedinputs()
        {
            if (_invokerequired.InvokeRequired)
            {
                delvoidvoid del = new delvoidvoid(finishedinputs);
                _invokerequired.Invoke(del, new object[] { });
            }
            else
            {
                try
                {
                    _destServer.StartMonitoring();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exc)
                {
                    sLastKnownError = ("Failed to finished start up. Exception: " + exc.Message);
                }
            }
        }

        #endregion

        #region BeginProcess
        private void BeginServerProcess()
        {
            while ((sItemFileLocation == ""
                || sServerFileLocation == ""
                || sItemFileLocation == "\"\"")
                || sServerFileLocation == "\"\"" )
            {
                Thread.Sleep(1000);
            }





            DateTime starttime = DateTime.Now;

            //INITIALIZATION CODE:
            try
            {

                EComputer RemoteComputer= new EComputer(null, System.Environment.MachineName);
                ENetwork Node = new ENetwork(null, "Entire Network");
                string WorkingDirectory = Environment.CurrentDirectory;
                string BasePath = ServerLocation;
                string ItemPath = sItemFileLocation;



                _inputitems = new Dictionary<EServer, Dictionary<string, EItem>>();
                _destinationitems = new Dictionary<string, EItem>();
                try
                {
                    //Parse outfile name and retrieve properties to load servers/collect items

                    List<ResourceInfo> infochain = null;

                    List<ResourceInfo> ParentChildInfo = null;
                    List<Resource> FoundResources = Excelxml.ParseCSVFile(RemoteComputer, Node, ItemPath, out infochain, out ParentChildInfo, null);
                    bInputCSVLoaded = true;
                    foreach (EItem item in FoundResources.Where(t => t is EItem))
                    {
                        if (!_inputitems.ContainsKey(item.Server))
                            _inputitems.Add(item.Server, new Dictionary<string, EItem>());

                        _inputitems[item.Server].Add(item.BrowsePath, item.ShallowCopy() as EItem);
                    }
                }
                catch(ThreadAbortException)
                {

                }
                catch (Exception exc)
                {
                    sLastKnownError = ("Failed to load input items. Exception: " + exc.Message);
                    return;
                }
   




                //Setup connect notification methods
                try
                {
                    foreach (EServer _server in _inputitems.Keys)
                    {
                        _server.PropertyChanged += ResourceFormUpdate;
                    }
                }
                catch (ThreadAbortException)
                {

                }
                catch (Exception exc)
                {
                    sLastKnownError = ("Failed to connect and get properties for input items. Exception: " + exc.Message);
                    return;
                }


                try
                {
                    List<EComputer> servers = new List<EComputer>();
                    try
                    {
                        servers = Cache.CacheFileManager.DeSerializeCacheResources(sServerFileLocation);
                    }
                    catch (ThreadAbortException)
                    {
                        
                    }
                    catch (Exception exc)
                    {
                        sLastKnownError = ("Failed to load destination server. Exception: " + exc.Message);
                        return;
                    }

                    if (servers != null && servers.Count() > 0 && servers[0].Servers.Count()>0)
                    {

                        EServer destiantionserver = servers[0].Servers[0];
                    
                        string WorkingDirectory2 = Environment.CurrentDirectory;

                        foreach (EServer _serv in _inputitems.Keys)
                            (destiantionserver as MqttServerPublisher).AddInputItems(_inputitems[_serv]);


                        bool bdestcon = true;
                        while (bdestcon)
                        {
                            destiantionserver.Connect();
                            if (!destiantionserver.Connected)
                            {

                                try
                                {
                                    if (destiantionserver.ResourceInfo.Peek() != null)
                                        sLastKnownError = ("Could not connect to destination server. Error: " + destiantionserver.ResourceInfo.Dequeue().Description);
                                }
                                catch (Exception)
                                {
                                    sLastKnownError = ("Could not connect to destination server.");
                                }
                            }
                            else
                            {
                                bdestcon = false;

                            }

                        }


                        _destServer = destiantionserver as MqttServerPublisher;

                        _destServer.StopMonitoring();

                        foreach(EServer _serv in _inputitems.Keys)
                        {
                            foreach (EItem _item in _inputitems[_serv].Values.ToList().Where(t => t != null))
                            {
                                string strOPCItemPath = _item.Server.Computer.BrowsePath + "." + _item.Server.ProgID + "." + _item.GetItemIdentifier();

                                var it = new MqttItem(_destServer, strOPCItemPath, new Resources.ItemProperties() { DataType = _item.Properties.DataType }, _item) { Alias = _item.Alias == null ? _item.UserFriendlyName : _item.Alias };
                                _destServer.Items.Add(it.BrowsePath, it);

                                EVirtualItem virtualitem = new EVirtualItem(null, new List<Resource>{ _item}, _item.BrowsePath, _item.Properties.DataType, it, true);
                                it.Tag = virtualitem;

                                _destinationitems.Add(_item.Server.Computer.BrowsePath + _item.Server.GetIdentifier() + _item.BrowsePath, it);
                            }
                        }

                        subscribetoinputs();
                    }
                    else
                    {
                        sLastKnownError = "There was no destination server found in xml file";
                        return;
                    }
                }
                catch (Exception exc)
                {
                    sLastKnownError = ("24082101 Exception: " + exc.Message);
                    return;
                }

                bInitialized = true;
            }
            catch(ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                sLastKnownError = ("24082102 Exception: " + exc.Message);
            }
        }

        #endregion

        #region HMI Events
        private void Subscription_DataChanged(object sender, List<EItem> ChangedItems)
        {
        }
        private void ResourceFormUpdate(object sender, PropertyChangedEventArgs data)
        {
            Resource myResourceToUpdate = sender as Resource;
            if (data.PropertyName == "SubscriptionUpdate")
            {
            }
            switch (data.PropertyName)
            {
                case "SubscriptionUpdate":

                    break;
                case "ServerState":
                    EServer _server = sender as EServer;
                    switch (_server.State)
                    {
                        case EServer.ServerState.Synchronous:
                            _server.Tag = 0;
                            break;
                        case EServer.ServerState.Connecting:
                            break;
                        case EServer.ServerState.Asynchronous:
                            _server.Tag = 0;
                            break;
                        case EServer.ServerState.Disconnected:
                            if (ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnectRetry)
                            {
                                int RetryCount = 0;
                                if (_server.Tag is int)
                                    RetryCount = (int)_server.Tag;

                                if (RetryCount != ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnectRetryCount)
                                {
                                    RetryCount++;
                                    _server.Tag = RetryCount;
                                    LogTrace.WriteError("Server: " + _server.UserFriendlyName + " on computer: " + _server.Computer.UserFriendlyName + " has lost a connection.");
                                    LogTrace.WriteError("This is reconnect try number " + RetryCount + " for this server.");
                                    return;//The server needs to be disconnected before we send bad quality!
                                }
                                RetryCount++;
                                _server.Tag = RetryCount;
                                SendBadQualityUpdate(_server);
                            }
                            else if (!ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnect)
                                SendBadQualityUpdate(_server);
                            break;
                        case EServer.ServerState.Disconnecting:
                            if (ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnectRetry)
                            {
                                int RetryCount = 0;
                                if (_server.Tag is int)
                                    RetryCount = (int)_server.Tag;

                                if (RetryCount != ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnectRetryCount)
                                {
                                    RetryCount++;
                                    _server.Tag = RetryCount;
                                    LogTrace.WriteError("Server: " + _server.UserFriendlyName + " on computer: " + _server.Computer.UserFriendlyName + " has lost a connection.");
                                    LogTrace.WriteError("This is reconnect try number " + RetryCount + " for this server.");
                                    return;//The server needs to be disconnected before we send bad quality!
                                }
                                RetryCount++;
                                _server.Tag = RetryCount;
                                SendBadQualityUpdate(_server);
                            }
                            else if (!ExpertConfiguration.ServerOptions.NoBadQualityOnDisconnect)
                                SendBadQualityUpdate(_server);
                            break;
                        default:
                            break;
                    }
                    return;
                default:
                    return;
            }
            if (sender is List<EItem>)
            {
                SendingToMqtt(sender as List<EItem>);
            }
        }
        private void SendBadQualityUpdate(EServer server)
        {
            List<EItem> bqitem = new List<EItem>();
            foreach (ISubscription sub in server.Subscriptions.Values)
            {
                foreach (EItem item in sub.Items)
                {
                    item.Properties.StatusCode = Resources.ItemProperties.GetStatusCodeFromOPCQuality(20u);
                }
                bqitem.AddRange(sub.Items.ToList());
            }
            SendingToMqtt(bqitem);
        }
        private void SendingToMqtt(List<EItem> items)
        {
            lock (oUpdate)
            {
                _NewItemUpdates.Enqueue(items);
            }
        }
        #endregion

        #region Write To Archive Testing
        private void WriteToArchiveTesting()
        {
            try
            {
                while (true)
                {
                    if (_destinationitems.Count == 0)
                    {
                    }
                    else
                    {
                        //into loop with queuing stuff
                        try
                        {
                            List<EItem> r_Items = new List<EItem>();
                            lock (oUpdate)
                            {
                                while (_NewItemUpdates.Count() != 0)
                                    r_Items.AddRange(_NewItemUpdates.Dequeue());
                            }
                            foreach (EItem _item in r_Items)
                            {
                                _LiveItemValues[_item.BrowsePath] = _item;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (_destServer != null)
                            {
                                List<Resources.ItemContainer> containers = new List<Resources.ItemContainer>();
                                foreach (EItem _item in _LiveItemValues.Values)
                                {
                                    string _itemkey = _item.Server.Computer.BrowsePath + _item.Server.GetIdentifier() + _item.BrowsePath;
                                    if (_destinationitems.ContainsKey(_itemkey))
                                    {
                                        if (_item.Properties.DataType != _destinationitems[_itemkey].Properties.DataType)
                                            _destinationitems[_itemkey].Properties.DataType = _item.Properties.DataType;
                                        containers.Add(new Resources.ItemContainer(_destinationitems[_itemkey], _item.Properties.Value, _item.Properties.StatusCode.Code, _item.Properties.SourceTimestamp));
                                        sLastQualitySent = _item.BrowsePath + " - value: " + _item.Properties.GetValueAsString() + " - quality: " + _item.Properties.StatusCode.ToString() + " - SourceTimestamp: " + _item.Properties.SourceTimestamp.ToString();
                                    }
                                }

                                _LiveItemValues.Clear();
                                iItemsSent = _inputitems.Count();
                                iItemsSentTime = DateTime.Now;
                                List<Resources.ItemContainer> WriteContainers = new List<Resources.ItemContainer>();

                                if (containers.Count() == 0)
                                {
                                }
                                else
                                {
                                    try
                                    {

                                        WriteContainers = this._destServer.WriteItems(containers);
                                        iItemsSentDone = WriteContainers.Count();
                                        iItemsSentTimeDone = DateTime.Now;
                                        iItemsSenttimeframe = iItemsSentTimeDone - iItemsSentTime;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion




        #region Not Implemented

        #region GetChildrenById Multiple
        /// <summary>
        /// Similar to what happens above but for a list of ItemIDS instead
        /// </summary>
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, bool isitem)
        {
            List<ChildReference> _Return = new List<ChildReference>();

            

            foreach (string Identifier in Identifiers)
            {
                ChildReference TempRef = GetChildByID(Identifier, isitem);
                _Return.Add(TempRef);
            }

            return _Return;
        }
        #endregion

        #region GetChildById 
        /// <summary>
        /// Called whenever a resource is looking for another resource.
        /// Used for:
        /// adding a resource
        /// retrieving a child resource that you already have a path for.
        /// updating found reference location for subscription items
        /// Checks if the queried item exists as a child in the quick access resources list, if not it determines if the itemid belongs to an existing child or
        /// if we are retrieving something that hasnt been browsed for during the current Expert Configration session.
        /// </summary>
        /// <param name="Identifier">The location to find the item at</param>
        /// <returns>Reference to resource</returns>
        public ChildReference GetChildByID(string Identifier, bool isitem)
        {
            ChildReference _ChildRef = new ChildReference();


            IDeviceChild _Child = null;

            //Retreive a reference to the requested child
            _Child = _Resources.ContainsKey(Identifier) ? _Resources[Identifier] : null;

            if (_Child != null)//Quick access child exists!
            {
                _ChildRef.TheChild = _Child;
            }
            else
            {
                string[] _Split = Identifier.Split(new string[] { _Separator }, StringSplitOptions.None);

                if (isitem)
                {
                    //This means the child we are looking for isnt loaded or is a deeper connection beyond our browse
                    //Im just creating a reference to the item here we dont populate it with properties or anything - most likely wont need this as SetCurrentPage replaces them!
                    DItem CreateItem = new DItem(_Children, Identifier, Identifier, typeof(System.String));

                    _ChildRef.TheChild = CreateItem;
                }
                else
                {
                }
            }
            return _ChildRef;
        }

        public void RemoveChildByID(string itemid)
        {
        }

        #endregion

        #region ReadItems list
        /// <summary>
        /// This method is used to either set this up as an HMI to read on the fly - the above method can also serve this purpose - but if doing an asych read MANY items at a time
        /// its probably simpler to use this method and scan the returned collection for exceptions / bad values. 
        /// </summary>
        /// <param name="items">Items to write - ItemID set on each item if ReadItem moved up to use GetChildByID</param>
        /// <returns></returns>
        public List<PlugIn.ItemContainer> ReadItems(List<PlugIn.IDeviceItem> items)
        {
            List<PlugIn.ItemContainer> Return = new List<PlugIn.ItemContainer>();

            //Create list for values to return
            foreach (PlugIn.IDeviceItem _item in items)
            {
                Return.Add(new PlugIn.ItemContainer(_item, 0));
            }
            return Return;
        }

        public List<PlugIn.ItemContainer> WriteItems(List<PlugIn.ItemContainer> itemcontainer)
        {
            return itemcontainer;
        }
        #endregion

        #region AddSubscription
        /// <summary>
        /// Add a subscription to this DServer connection
        /// </summary>
        /// <param name="sName">Display name for the subscription</param>
        /// <param name="updateRate">Update rate to scan items at</param>
        /// <returns>Devices subscription object</returns>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {

            DSubscription RetSubscription = null;

            if (!_Subsciptions.Exists(t => t.Name == sName))
            {
                RetSubscription = new DSubscription(this, sName, updateRate, active);
                _Subsciptions.Add(RetSubscription);
            }
            else
                RetSubscription = _Subsciptions.First(t => t.Name == sName);

            return RetSubscription;

        }
        #endregion



        /// <summary>
        /// Used for termination operations such as proper release of interfaces.
        /// Its called when the last connection is terminated.
        /// </summary>
        public void AllSessionsClosed()
        {

        }



        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return new List<IDeviceItem>();
        }


        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference _ChildRef = new ChildReference();

            //Retreive a reference to the requested child
            IDeviceChild _Child;
            if (_MainBranch.Children.TryGetValue(Identifier, out _Child))
            {
                _ChildRef.TheChild = _Child;
            }
            if (_Child == null)
            {
                return _ChildRef;
            }
            return _ChildRef;
        }



        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            List<ChildReference> _Return = new List<ChildReference>();

            ChildReference _ChildRef;
            for(int i = 0;i < Identifiers.Count;i++)
                {
                string Identifier = Identifiers[i];
                _ChildRef = new ChildReference();


                IDeviceChild _Child;
                if (_MainBranch.Children.TryGetValue(Identifier, out _Child))
                {
                    _ChildRef.TheChild = _Child;
                }
                if (_Child == null)
                {
                    continue;
                }
                _Return.Add(_ChildRef);

            }
            return _Return;
        }



        // Not used base method:


        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            return nodetobrowse.Browse();
        }
        #endregion //Not Implemented
    }
}
