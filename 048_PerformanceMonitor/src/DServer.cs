using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using PlugIn;
using Debugging;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace PerformanceMonitor
{
    public class DServer : IDevice
    {
        #region Variables
        private int iSampleRate;
        private int iDurationPeriod;

        private const string m_uniqueid = "C662C4AF-6E63-4178-AAA6-26A97C2FBAF6";
        private static string ServerLocation
        {
            get
            {
                string codeBase = Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                if (Path.GetPathRoot(path) == path)
                    return path;
                else
                    return Path.GetDirectoryName(path);
            }
        }

        Dictionary<string, IDeviceChild> _Children { get; set; }
        public Dictionary<string, IDeviceChild> _Resources { get; set; }
        public bool Connected { get; set; }
        public System.Guid UniqueID { get; set; }
        Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; } = new Dictionary<string, List<IDeviceChild>>();

        List<DSubscription> _Subsciptions = new List<DSubscription>();

        string _Separator = "->";
        Dictionary<string, string> _ConfigurationSettings = new Dictionary<string, string>();


        bool bBrowsed = false;
        int iCount = 0;

        #endregion

        public DServer()
        {
            UniqueID = new Guid(m_uniqueid);
            try
            {
                iSampleRate = Properties.Settings.Default.SampleRate;
                iDurationPeriod = Properties.Settings.Default.DurationPeriod;
                const string PATH_PATTERN = @"\";
                var pathParts = ServerLocation.Split(PATH_PATTERN.ToCharArray());
                var resourcesString = pathParts[pathParts.Length - 1];
                const string filesDirectory = "OPC Expert PerfMon Server";
                const string servicesSource = "Performance Monitor";

                if (resourcesString == "Expert Resources")
                {
                    LogTrace.Initialize(Path.Combine(ServerLocation.Remove(ServerLocation.Length - 17, 17) + "\\Log Files", filesDirectory), servicesSource + " (Service)");
                }

                _Children = new Dictionary<string, IDeviceChild>();
                _Resources = new Dictionary<string, IDeviceChild>();
            }
            catch(Exception)
            {
                
            }
        }

        private void DeepBrowse(ref List<IDeviceChild> FoundResources, IDeviceChild _Resource)
        {
            List<IDeviceChild> lstResource = new List<IDeviceChild>();
            try
            {
                if(_Resource != null)
                {

                    lstResource = _Resource.Browse();
                    FoundResources.AddRange(lstResource);

                }
            }
            catch(Exception ex)
            {
                LogTrace.WriteError("An error occurred browsing the resource in deepbrowse Resource:" + _Resource?.ItemID);
                LogTrace.WriteError("Error that occurred: " + ex.ToString());
                return;
            }
            foreach (var r in lstResource.Where(t => t is DBranch))
                DeepBrowse(ref FoundResources, (DBranch)r);
        }

        DBranch CreateBranch(string sName, string sItemID, PerformanceCounterCategory pPCC, string _sInstance, PerformanceCounter pPC, string sSeperator, bool _bPerformance, Dictionary<string, IDeviceChild> _ParentChildren)
        {

            DBranch FolderBranch = new DBranch(this, sName, sItemID, pPCC, _sInstance, pPC, _Separator, _bPerformance);
            _ParentChildren.Add(FolderBranch.ItemID, FolderBranch);

            _Resources.Add(FolderBranch.ItemID, FolderBranch);

            return FolderBranch;
        }

        void CreateItem(string _itemID, Dictionary<string, IDeviceChild> _ParentChildren)
        {

            var _CR = GetChildByID(_itemID + _Separator + "Average", true);
            DItem _NDI1 = _CR.TheChild as DItem;

            _ParentChildren.Add(_NDI1.ItemID, _NDI1);
            _Resources.Add(_NDI1.ItemID, _NDI1);


            _CR = GetChildByID(_itemID + _Separator + "Value", true);
            DItem _NDI2 = _CR.TheChild as DItem;

            _ParentChildren.Add(_NDI2.ItemID, _NDI2);
            _Resources.Add(_NDI2.ItemID, _NDI2);


            _CR = GetChildByID(_itemID + _Separator + "Minimum", true);
            DItem _NDI3 = _CR.TheChild as DItem;

            _ParentChildren.Add(_NDI3.ItemID, _NDI3);
            _Resources.Add(_NDI3.ItemID, _NDI3);



            _CR = GetChildByID(_itemID + _Separator + "Maximum", true);
            DItem _NDI4 = _CR.TheChild as DItem; ;

            _ParentChildren.Add(_NDI4.ItemID, _NDI4);
            _Resources.Add(_NDI4.ItemID, _NDI4);


            _CR = GetChildByID(_itemID + _Separator + "Samples", true);
            DItem _NDI5 = _CR.TheChild as DItem;

            _ParentChildren.Add(_NDI5.ItemID, _NDI5);
            _Resources.Add(_NDI5.ItemID, _NDI5);


            _CR = GetChildByID(_itemID + _Separator + "StandardDeviation", true);
            DItem _NDI6 = _CR.TheChild as DItem; ;

            _ParentChildren.Add(_NDI6.ItemID, _NDI6);
            _Resources.Add(_NDI6.ItemID, _NDI6);


            _CR = GetChildByID(_itemID + _Separator + "Description", true);
            DItem _NDI7 = _CR.TheChild as DItem;

            _ParentChildren.Add(_NDI7.ItemID, _NDI7);
            _Resources.Add(_NDI7.ItemID, _NDI7);
        }

        void CreateBaseItems()
        {

            #region Base Items

            DBranch CounterBranch = CreateBranch("Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true, _Children);

            DBranch NetBranch = CreateBranch(Environment.MachineName + " Statistics", "Performance Monitor" + _Separator + Environment.MachineName + " Statistics", null, null, null, _Separator, false, _Children);

            DBranch FolderBranch = CreateBranch("Total CPU", "Performance Monitor" + _Separator + Environment.MachineName + " Statistics" + _Separator + "Total CPU", null, null, null, _Separator, false, NetBranch.Children);
            CreateItem("Performance Monitor->Performance Items->Processor->_Total->% Processor Time", FolderBranch.Children);

            DBranch DiskBranch = CreateBranch("Remaining Memory (RAM)", "Performance Monitor" + _Separator + Environment.MachineName + " Statistics" + _Separator + "Remaining Memory (RAM)", null, null, null, _Separator, false, NetBranch.Children);
            CreateItem("Performance Monitor->Performance Items->Memory->Available MBytes", DiskBranch.Children);


            DBranch AppBranch = CreateBranch("Application Statistics", "Performance Monitor" + _Separator + "Application Statistics", null, null, null, _Separator, false, _Children);


            Process[] pCounterCollection = System.Diagnostics.Process.GetProcesses();
            foreach (Process p in pCounterCollection)
            {
                try
                {
                    string processname = p.ProcessName;
                    string processnameadjusted = p.ProcessName;

                    if (_Resources.ContainsKey("Performance Monitor" + _Separator + p.ProcessName))
                    {
                        int dupcount = 2;
                        while (true)
                        {
                            if (!_Resources.ContainsKey("Performance Monitor" + _Separator + p.ProcessName + "#" + dupcount.ToString()))
                            {
                                processname = p.ProcessName + "#" + (dupcount - 1).ToString();
                                processnameadjusted = p.ProcessName + "#" + dupcount.ToString();
                                break;
                            }
                            dupcount++;
                        }
                    }

                    DBranch ProcessBranch = CreateBranch(processnameadjusted, "Performance Monitor" + _Separator + processnameadjusted, null, null, null, _Separator, false, AppBranch.Children);

                    FolderBranch = CreateBranch("CPU Usage", "Performance Monitor" + _Separator + processname + " Statistics" + _Separator + "CPU Usage", null, null, null, _Separator, false, ProcessBranch.Children);
                    CreateItem("Performance Monitor->Performance Items->Process->" + processname + "->% Processor Time", FolderBranch.Children);

                    FolderBranch = CreateBranch("Memory Usage", "Performance Monitor" + _Separator + processname + " Statistics" + _Separator + "Memory Usage", null, null, null, _Separator, false, ProcessBranch.Children);
                    CreateItem("Performance Monitor->Performance Items->Process->" + processname + "->Working Set - Private", FolderBranch.Children);
                }
                catch (Exception)
                {
                }
            }

            #endregion


            // base changes
            DItem OSChanges = new DItem(this, "OS Changes", "Performance Monitor" + _Separator + "OS Changes", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.SnapShotChanges);
            _Children.Add(OSChanges.ItemID, OSChanges);
            _Resources.Add(OSChanges.ItemID, OSChanges);

            // listening ports changes
            DItem LPItem = new DItem(this, "Listening ports", "Performance Monitor" + _Separator + "Listening ports", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.ListingPorts);
            _Children.Add(LPItem.ItemID, LPItem);
            _Resources.Add(LPItem.ItemID, LPItem);

            // sample rate
            DItem SampleRateDItem = new DItem(this, "Sample Rate", "Performance Monitor" + _Separator + "Sample Rate", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.SampleRate);
            SampleRateDItem.SetValue(iSampleRate);
            _Children.Add(SampleRateDItem.ItemID, SampleRateDItem);
            _Resources.Add(SampleRateDItem.ItemID, SampleRateDItem);

            // duration period
            DItem DurationPeriodDItem = new DItem(this, "Duration Period", "Performance Monitor" + _Separator + "Duration Period", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.DurationPeriod);
            DurationPeriodDItem.SetValue(iDurationPeriod);
            _Children.Add(DurationPeriodDItem.ItemID, DurationPeriodDItem);
            _Resources.Add(DurationPeriodDItem.ItemID, DurationPeriodDItem);

            // successful logons
            DItem UserSuccItem = new DItem(this, "Successful logon attempts", "Performance Monitor" + _Separator + "Successful logon attempts", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.UserSuccessfulMonitor);
            _Children.Add(UserSuccItem.ItemID, UserSuccItem);
            _Resources.Add(UserSuccItem.ItemID, UserSuccItem);

            // Failed
            DItem UserFailItem = new DItem(this, "Failed logon attempts", "Performance Monitor" + _Separator + "Failed logon attempts", null, null, DAggregate.Value.ToString(), typeof(string[,]), DItem.ItemType.UserFailedMonitor);
            _Children.Add(UserFailItem.ItemID, UserFailItem);
            _Resources.Add(UserFailItem.ItemID, UserFailItem);

            // connections
            DBranch ConnectBranch = null;
            DBranch AppMonitor = null;

            // Reads the file for the second type of nodes that monitor network disconnections and application monitoring.
            try
            {
                string sIPath = ServerLocation;
                if (File.Exists(sIPath + "\\ItemInput.csv"))
                {
                    LogTrace.WriteInfo("17111301 - The ItemInput file exists.");
                    using (StreamReader sr = new StreamReader(sIPath + "\\ItemInput.csv"))
                    {
                        List<String> lsNames = new List<String>();
                        while (!sr.EndOfStream)
                        {
                            string sLine = sr.ReadLine();
                            var sCells = sLine.Split(',');
                            string itemName = sCells[1].Trim();
                            try
                            {
                                switch (sCells[0])
                                {
                                    case "NetworkMonitor":
                                        if (ConnectBranch == null)
                                        {
                                            ConnectBranch = new DBranch(this, "Network Disconnections", "Performance Monitor" + _Separator + "Network Disconnections", null, null, null, _Separator, false);
                                            _Children.Add(ConnectBranch.ItemID, ConnectBranch);
                                        }

                                        DItem NMNItem = new DItem(this, itemName, ConnectBranch.ItemID + _Separator + itemName, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.NetworkDisconnections);
                                        ConnectBranch.Children.Add(NMNItem.ItemID, NMNItem);
                                        _Resources.Add(NMNItem.ItemID, NMNItem);
                                        break;
                                    case "ApplicationMonitor":
                                        if (AppMonitor == null)
                                        {
                                            AppMonitor = new DBranch(this, "Application Monitor", "Performance Monitor" + _Separator + "Application Monitor", null, null, null, _Separator, false);
                                            _Children.Add(AppMonitor.ItemID, AppMonitor);
                                        }
                                        DItem AppNItem = new DItem(this, itemName, AppMonitor.ItemID + _Separator + itemName, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.AppMonitor);
                                        AppMonitor.Children.Add(AppNItem.ItemID, AppNItem);
                                        _Resources.Add(AppNItem.ItemID, AppNItem);
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogTrace.WriteError("171113000 - There was an problem reading an item in the input file. Exception: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogTrace.WriteError("171113001 - There was an problem reading in the input file. Exception: " + ex.Message);
            }

        }

        #region Attributes



        #region IDevice Members

        public Dictionary<string, string> ConfigurationSettings
        {
            get
            {
                return _ConfigurationSettings;
            }
            set
            {
                _ConfigurationSettings = value;
            }
        }

        public string Name
        {
            get
            {
                return "Performance Monitor";
            }
            set { } // the plug-in's name is fixed
        }

        public string NodeID { get; set; }

        #endregion
        #endregion

        #region Functions

        #region IDevice Members

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate, ref bool newsubscription)
        {
            DSubscription Subscription = null;
            newsubscription = false;
            if ((_Subsciptions.Exists(t => t.Name == sName)) == false)
            {
                Subscription = new DSubscription(this, sName, updateRate, active);
                Subscription._SampleRate = iSampleRate;
                Subscription._DurationPeriod = iDurationPeriod;
                newsubscription = true;
                _Subsciptions.Add(Subscription);
            }
            else
                Subscription = _Subsciptions.First(t => t.Name == sName);
            return Subscription;
        }

        public List<IDeviceChild> Browse()
        {
            if (!bBrowsed)
            {
                bBrowsed = true;
                CreateBaseItems();
            }
            foreach (var kvp in _Children)
            {
                if (!_Resources.ContainsKey(kvp.Key))
                    _Resources.Add(kvp.Key, kvp.Value);
            }
            return _Children.Values.ToList();
        }

        public bool CheckUpdateRate(ref int rate)
        {
            bool m_Rate = true;

            if (rate < 0)
                rate = 0;
            else
                m_Rate = false;

            return m_Rate;
        }

        public bool Connect()
        {
            bool bResult = true;
            try
            {
                Connected = true;
            }
            catch (Exception)
            {
            }



            return bResult;
        }

        public void Disconnect()
        {
            try
            {
                Connected = false;

            }
            catch (Exception)
            {
            }

        }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            bool bResult = true;
            return bResult;
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            return _Subsciptions.Remove(Subscription as DSubscription);
        }

        public bool RemoveSubscriptions()
        {
            bool bResult = true;

            foreach (DSubscription Subscription in _Subsciptions.ToList())
                RemoveSubscription(Subscription);

            return bResult;
        }

        public bool Initialize()
        {
            return true;
        }

        public List<ChildReference> GetChildrenByID(List<string> Identifiers, bool isitem)
        {
            List<ChildReference> ChildReferences = new List<ChildReference>();
            foreach (string itemid in Identifiers)
            {
                ChildReference CR = this.GetChildByID(itemid, isitem);
                ChildReferences.Add(CR);
            }

            return ChildReferences;
        }

        public ChildReference GetChildByID(string Identifier, bool isitem)
        {
            ChildReference CR = new ChildReference();
            IDeviceChild _Resource = null;
            _Resource = _Resources.ContainsKey(Identifier) ? _Resources[Identifier] : null;

            if (_Resource != null)
            {
                CR.TheChild = _Resource;
            }
            else
            {

                string[] sIDs = Identifier.Split(new string[] { _Separator }, StringSplitOptions.None);

                if (isitem)
                {
                    if (sIDs.Count() == 2)
                    {
                        switch (sIDs[1])
                        {

                            case ("OS Changes"):
                                CR.TheChild = new DItem(this, "OS Changes", "Performance Monitor" + _Separator + "OS Changes", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.SnapShotChanges);
                                break;
                            case ("Listening ports"):
                                CR.TheChild = new DItem(this, "Listening ports", "Performance Monitor" + _Separator + "Listening ports", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.ListingPorts);
                                break;
                            case ("Sample Rate"):
                                CR.TheChild = new DItem(this, "Sample Rate", "Performance Monitor" + _Separator + "Sample Rate", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.SampleRate);
                                break;
                            case ("Duration Period"):
                                CR.TheChild = new DItem(this, "Duration Period", "Performance Monitor" + _Separator + "Duration Period", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.DurationPeriod);
                                break;
                            case ("Successful logon attempts"):
                                CR.TheChild = new DItem(this, "Successful logon attempts", "Performance Monitor" + _Separator + "Successful logon attempts", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.UserSuccessfulMonitor);
                                break;
                            case ("Failed logon attempts"):
                                CR.TheChild = new DItem(this, "Failed logon attempts", "Performance Monitor" + _Separator + "Failed logon attempts", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.UserFailedMonitor);
                                break;
                        }
                    }
                    else if (sIDs.Count() == 3)
                    {
                        if (sIDs[1].ToLower() == "application monitor")
                        {
                            DBranch AppMonitor = _Resources.ContainsKey("Performance Monitor" + _Separator + "Application Monitor") ? _Resources["Performance Monitor" + _Separator + "Application Monitor"] as DBranch : null;
                            if (AppMonitor == null)
                            {
                                AppMonitor = new DBranch(this, "Application Monitor", "Performance Monitor" + _Separator + "Application Monitor", null, null, null, _Separator, false);
                                _Children.Add(AppMonitor.ItemID, AppMonitor);
                                _Resources.Add(AppMonitor.ItemID, AppMonitor);
                            }
                            DItem AppNItem = new DItem(this, sIDs[2], Identifier, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.AppMonitor);
                            AppMonitor.Children.Add(AppNItem.ItemID, AppNItem);
                            _Resources.Add(AppNItem.ItemID, AppNItem);
                            CR.TheChild = AppNItem;
                        }
                        else
                        {
                            DBranch ConnectBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Network Disconnections") ? _Resources["Performance Monitor" + _Separator + "Network Disconnections"] as DBranch : null;
                            if (ConnectBranch == null)
                            {
                                ConnectBranch = new DBranch(this, "Network Disconnections", "Performance Monitor" + _Separator + "Network Disconnections", null, null, null, _Separator, false);
                                _Children.Add(ConnectBranch.ItemID, ConnectBranch);
                                _Resources.Add(ConnectBranch.ItemID, ConnectBranch);
                            }
                            DItem NMNItem = new DItem(this, sIDs[2], Identifier, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.NetworkDisconnections);
                            CR.TheChild = NMNItem;
                        }
                    }
                    else if (sIDs.Count() == 5)
                    {
                        if (sIDs[1].ToLower() == "performance items")
                        {
                            DBranch tempBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                            if (tempBranch == null)
                            {
                                tempBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                                _Children.Add(tempBranch.ItemID, tempBranch);
                                _Resources.Add(tempBranch.ItemID, tempBranch);
                            }
                            DBranch tempBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;
                            if (tempBranch2 == null)
                            {
                                PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                                tempBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                                tempBranch.Children.Add(tempBranch2.ItemID, tempBranch2);
                                _Resources.Add(tempBranch2.ItemID, tempBranch2);
                            }

                            DBranch tempBranch3 = _Resources.ContainsKey(tempBranch2.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch2.ItemID + _Separator + sIDs[3]] as DBranch : null;
                            if (tempBranch3 == null)
                            {
                                PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[3]);
                                tempBranch3 = new DBranch(this, sIDs[3], tempBranch2.ItemID + _Separator + sIDs[3], tempBranch2._PCC, null, _PC, _Separator, true);
                                tempBranch2.Children.Add(tempBranch3.ItemID, tempBranch3);
                                _Resources.Add(tempBranch3.ItemID, tempBranch3);

                            }

                            DItem tempItem = new DItem(this, sIDs[4], Identifier, tempBranch3._PC, tempBranch3._PCC, sIDs[4], typeof(string), DItem.ItemType.PerfMonitor);
                            CR.TheChild = tempItem;
                        }
                    }
                    else if (sIDs.Count() == 6)
                    {
                        if (sIDs[1].ToLower() == "performance items")
                        {
                            DBranch tempBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                            if (tempBranch == null)
                            {
                                tempBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                                _Children.Add(tempBranch.ItemID, tempBranch);
                                _Resources.Add(tempBranch.ItemID, tempBranch);
                            }
                            DBranch tempBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;
                            if (tempBranch2 == null)
                            {
                                PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                                tempBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                                tempBranch.Children.Add(tempBranch2.ItemID, tempBranch2);
                                _Resources.Add(tempBranch2.ItemID, tempBranch2);
                            }

                            DBranch tempBranch3 = _Resources.ContainsKey(tempBranch2.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch2.ItemID + _Separator + sIDs[3]] as DBranch : null;
                            if (tempBranch3 == null)
                            {
                                tempBranch3 = new DBranch(this, sIDs[3], tempBranch2.ItemID + _Separator + sIDs[3], tempBranch2._PCC, sIDs[3], null, _Separator, true);
                                tempBranch2.Children.Add(tempBranch3.ItemID, tempBranch3);
                                _Resources.Add(tempBranch3.ItemID, tempBranch3);

                            }
                            DBranch tempBranch4 = _Resources.ContainsKey(tempBranch3.ItemID + _Separator + sIDs[4]) ? _Resources[tempBranch3.ItemID + _Separator + sIDs[4]] as DBranch : null;
                            if (tempBranch4 == null)
                            {
                                PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[4], sIDs[3]);
                                tempBranch4 = new DBranch(this, sIDs[4], tempBranch3.ItemID + _Separator + sIDs[4], tempBranch3._PCC, sIDs[4], _PC, _Separator, true);
                                tempBranch3.Children.Add(tempBranch4.ItemID, tempBranch4);
                                _Resources.Add(tempBranch4.ItemID, tempBranch4);

                            }

                            DItem tempItem = new DItem(this, sIDs[5], Identifier, tempBranch4._PC, tempBranch4._PCC, sIDs[5], typeof(string), DItem.ItemType.PerfMonitor);
                            CR.TheChild = tempItem;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else// it is a branch
                {

                    DBranch tempBranch = null;
                    DBranch parentBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                    if (parentBranch == null)
                    {
                        parentBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                        if(_Children.ContainsKey(parentBranch.ItemID) == false)
                        {
                            _Children.Add(parentBranch.ItemID, parentBranch);
                            _Resources.Add(parentBranch.ItemID, parentBranch);
                        }
                    }
                    tempBranch = parentBranch;

                    if (sIDs.Count() > 2)
                    {
                        DBranch parentBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;

                        if (parentBranch2 == null)
                        {
                            PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                            parentBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                            tempBranch.Children.Add(parentBranch2.ItemID, parentBranch2);
                            _Resources.Add(parentBranch2.ItemID, parentBranch2);
                            CR.TheChild = parentBranch2;
                        }
                        tempBranch = parentBranch2;
                    }

                    if (sIDs.Count() > 3)
                    {
                        DBranch parentBranch3 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[3]] as DBranch : null;

                        if (parentBranch3 == null)
                        {
                            parentBranch3 = new DBranch(this, sIDs[3], tempBranch.ItemID + _Separator + sIDs[3], tempBranch._PCC, sIDs[3], null, _Separator, true);
                            tempBranch.Children.Add(parentBranch3.ItemID, parentBranch3);
                            _Resources.Add(parentBranch3.ItemID, parentBranch3);
                            CR.TheChild = parentBranch3;
                        }
                        tempBranch = parentBranch3;
                    }

                    if (sIDs.Count() > 4)
                    {
                        DBranch parentBranch4 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[4]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[4]] as DBranch : null;

                        if (parentBranch4 == null)
                        {
                            PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[4], sIDs[3]);
                            parentBranch4 = new DBranch(this, sIDs[4], tempBranch.ItemID + _Separator + sIDs[4], tempBranch._PCC, sIDs[4], _PC, _Separator, true);
                            tempBranch.Children.Add(parentBranch4.ItemID, parentBranch4);
                            _Resources.Add(parentBranch4.ItemID, parentBranch4);
                            CR.TheChild = parentBranch4;
                        }
                    }
                }

            }

            return CR;
        }
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            List<ChildReference> ChildReferences = new List<ChildReference>();
            foreach (string itemid in Identifiers)
            {
                ChildReference CR = this.GetChildByID(itemid, nodetype);
                ChildReferences.Add(CR);
            }

            return ChildReferences;
        }
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference CR = new ChildReference();
            IDeviceChild _Resource = null;
            _Resource = _Resources.ContainsKey(Identifier) ? _Resources[Identifier] : null;

            if (_Resource != null)
            {
                CR.TheChild = _Resource;
            }
            else
            {

                string[] sIDs = Identifier.Split(new string[] { _Separator }, StringSplitOptions.None);

                if (nodetype == ChildType.TheItem)
                {
                    if (sIDs.Count() == 2)
                    {
                        switch (sIDs[1])
                        {

                            case ("OS Changes"):
                                CR.TheChild = new DItem(this, "OS Changes", "Performance Monitor" + _Separator + "OS Changes", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.SnapShotChanges);
                                break;
                            case ("Listening ports"):
                                CR.TheChild = new DItem(this, "Listening ports", "Performance Monitor" + _Separator + "Listening ports", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.ListingPorts);
                                break;
                            case ("Sample Rate"):
                                CR.TheChild = new DItem(this, "Sample Rate", "Performance Monitor" + _Separator + "Sample Rate", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.SampleRate);
                                break;
                            case ("Duration Period"):
                                CR.TheChild = new DItem(this, "Duration Period", "Performance Monitor" + _Separator + "Duration Period", null, null, DAggregate.Value.ToString(), typeof(int), DItem.ItemType.DurationPeriod);
                                break;
                            case ("Successful logon attempts"):
                                CR.TheChild = new DItem(this, "Successful logon attempts", "Performance Monitor" + _Separator + "Successful logon attempts", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.UserSuccessfulMonitor);
                                break;
                            case ("Failed logon attempts"):
                                CR.TheChild = new DItem(this, "Failed logon attempts", "Performance Monitor" + _Separator + "Failed logon attempts", null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.UserFailedMonitor);
                                break;
                        }
                    }
                    else if (sIDs.Count() == 3)
                    {
                        if (sIDs[1].ToLower() == "application monitor")
                        {
                            DBranch AppMonitor = _Resources.ContainsKey("Performance Monitor" + _Separator + "Application Monitor") ? _Resources["Performance Monitor" + _Separator + "Application Monitor"] as DBranch : null;
                            if (AppMonitor == null)
                            {
                                AppMonitor = new DBranch(this, "Application Monitor", "Performance Monitor" + _Separator + "Application Monitor", null, null, null, _Separator, false);
                                _Children.Add(AppMonitor.ItemID, AppMonitor);
                                _Resources.Add(AppMonitor.ItemID, AppMonitor);
                            }
                            DItem AppNItem = new DItem(this, sIDs[2], Identifier, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.AppMonitor);
                            AppMonitor.Children.Add(AppNItem.ItemID, AppNItem);
                            _Resources.Add(AppNItem.ItemID, AppNItem);
                            CR.TheChild = AppNItem;
                        }
                        else
                        {
                            DBranch ConnectBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Network Disconnections") ? _Resources["Performance Monitor" + _Separator + "Network Disconnections"] as DBranch : null;
                            if (ConnectBranch == null)
                            {
                                ConnectBranch = new DBranch(this, "Network Disconnections", "Performance Monitor" + _Separator + "Network Disconnections", null, null, null, _Separator, false);
                                _Children.Add(ConnectBranch.ItemID, ConnectBranch);
                                _Resources.Add(ConnectBranch.ItemID, ConnectBranch);
                            }
                            DItem NMNItem = new DItem(this, sIDs[2], Identifier, null, null, DAggregate.Value.ToString(), typeof(string), DItem.ItemType.NetworkDisconnections);
                            CR.TheChild = NMNItem;
                        }
                    }
                    else if (sIDs.Count() == 5)
                    {
                        if (sIDs[1].ToLower() == "performance items")
                        {
                            DBranch tempBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                            if (tempBranch == null)
                            {
                                tempBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                                _Children.Add(tempBranch.ItemID, tempBranch);
                                _Resources.Add(tempBranch.ItemID, tempBranch);
                            }
                            DBranch tempBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;
                            if (tempBranch2 == null)
                            {
                                PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                                tempBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                                tempBranch.Children.Add(tempBranch2.ItemID, tempBranch2);
                                _Resources.Add(tempBranch2.ItemID, tempBranch2);
                            }

                            DBranch tempBranch3 = _Resources.ContainsKey(tempBranch2.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch2.ItemID + _Separator + sIDs[3]] as DBranch : null;
                            if (tempBranch3 == null)
                            {
                                PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[3]);
                                tempBranch3 = new DBranch(this, sIDs[3], tempBranch2.ItemID + _Separator + sIDs[3], tempBranch2._PCC, null, _PC, _Separator, true);
                                tempBranch2.Children.Add(tempBranch3.ItemID, tempBranch3);
                                _Resources.Add(tempBranch3.ItemID, tempBranch3);

                            }

                            DItem tempItem = new DItem(this, sIDs[4], Identifier, tempBranch3._PC, tempBranch3._PCC, sIDs[4], typeof(string), DItem.ItemType.PerfMonitor);
                            CR.TheChild = tempItem;
                        }
                    }
                    else if (sIDs.Count() == 6)
                    {
                        if (sIDs[1].ToLower() == "performance items")
                        {
                            DBranch tempBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                            if (tempBranch == null)
                            {
                                tempBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                                _Children.Add(tempBranch.ItemID, tempBranch);
                                _Resources.Add(tempBranch.ItemID, tempBranch);
                            }
                            DBranch tempBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;
                            if (tempBranch2 == null)
                            {
                                PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                                tempBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                                tempBranch.Children.Add(tempBranch2.ItemID, tempBranch2);
                                _Resources.Add(tempBranch2.ItemID, tempBranch2);
                            }

                            DBranch tempBranch3 = _Resources.ContainsKey(tempBranch2.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch2.ItemID + _Separator + sIDs[3]] as DBranch : null;
                            if (tempBranch3 == null)
                            {
                                tempBranch3 = new DBranch(this, sIDs[3], tempBranch2.ItemID + _Separator + sIDs[3], tempBranch2._PCC, sIDs[3], null, _Separator, true);
                                tempBranch2.Children.Add(tempBranch3.ItemID, tempBranch3);
                                _Resources.Add(tempBranch3.ItemID, tempBranch3);

                            }
                            DBranch tempBranch4 = _Resources.ContainsKey(tempBranch3.ItemID + _Separator + sIDs[4]) ? _Resources[tempBranch3.ItemID + _Separator + sIDs[4]] as DBranch : null;
                            if (tempBranch4 == null)
                            {
                                PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[4], sIDs[3]);
                                tempBranch4 = new DBranch(this, sIDs[4], tempBranch3.ItemID + _Separator + sIDs[4], tempBranch3._PCC, sIDs[4], _PC, _Separator, true);
                                tempBranch3.Children.Add(tempBranch4.ItemID, tempBranch4);
                                _Resources.Add(tempBranch4.ItemID, tempBranch4);

                            }

                            DItem tempItem = new DItem(this, sIDs[5], Identifier, tempBranch4._PC, tempBranch4._PCC, sIDs[5], typeof(string), DItem.ItemType.PerfMonitor);
                            CR.TheChild = tempItem;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else// it is a branch
                {

                    DBranch tempBranch = null;
                    DBranch parentBranch = _Resources.ContainsKey("Performance Monitor" + _Separator + "Performance Items") ? _Resources["Performance Monitor" + _Separator + "Performance Items"] as DBranch : null;
                    if (parentBranch == null)
                    {
                        parentBranch = new DBranch(this, "Performance Items", "Performance Monitor" + _Separator + "Performance Items", null, null, null, _Separator, true);
                        if (_Children.ContainsKey(parentBranch.ItemID) == false)
                        {
                            _Children.Add(parentBranch.ItemID, parentBranch);
                            _Resources.Add(parentBranch.ItemID, parentBranch);
                        }
                    }
                    tempBranch = parentBranch;

                    if (sIDs.Count() > 2)
                    {
                        DBranch parentBranch2 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[2]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[2]] as DBranch : null;

                        if (parentBranch2 == null)
                        {
                            PerformanceCounterCategory _PCC = new PerformanceCounterCategory(sIDs[2]);
                            parentBranch2 = new DBranch(this, sIDs[2], tempBranch.ItemID + _Separator + sIDs[2], _PCC, null, null, _Separator, true);
                            tempBranch.Children.Add(parentBranch2.ItemID, parentBranch2);
                            _Resources.Add(parentBranch2.ItemID, parentBranch2);
                            CR.TheChild = parentBranch2;
                        }
                        tempBranch = parentBranch2;
                    }

                    if (sIDs.Count() > 3)
                    {
                        DBranch parentBranch3 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[3]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[3]] as DBranch : null;

                        if (parentBranch3 == null)
                        {
                            parentBranch3 = new DBranch(this, sIDs[3], tempBranch.ItemID + _Separator + sIDs[3], tempBranch._PCC, sIDs[3], null, _Separator, true);
                            tempBranch.Children.Add(parentBranch3.ItemID, parentBranch3);
                            _Resources.Add(parentBranch3.ItemID, parentBranch3);
                            CR.TheChild = parentBranch3;
                        }
                        tempBranch = parentBranch3;
                    }

                    if (sIDs.Count() > 4)
                    {
                        DBranch parentBranch4 = _Resources.ContainsKey(tempBranch.ItemID + _Separator + sIDs[4]) ? _Resources[tempBranch.ItemID + _Separator + sIDs[4]] as DBranch : null;

                        if (parentBranch4 == null)
                        {
                            PerformanceCounter _PC = new PerformanceCounter(sIDs[2], sIDs[4], sIDs[3]);
                            parentBranch4 = new DBranch(this, sIDs[4], tempBranch.ItemID + _Separator + sIDs[4], tempBranch._PCC, sIDs[4], _PC, _Separator, true);
                            tempBranch.Children.Add(parentBranch4.ItemID, parentBranch4);
                            _Resources.Add(parentBranch4.ItemID, parentBranch4);
                            CR.TheChild = parentBranch4;
                        }
                    }
                }

            }

            return CR;
        }
        public void RemoveChildByID(string itemid)
        {
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        public void AllSessionsClosed()
        {
            RemoveSubscriptions();
        }

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {


            List<ItemContainer> ItemContainers = new List<ItemContainer>();
            foreach (IDeviceItem DeviceItem in items)
            {
                ItemContainers.Add(new ItemContainer(DeviceItem, (uint)0));
            }

            return ItemContainers;
        }
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainer)
        {
       
            foreach (ItemContainer icItemContainer in itemcontainer)
            {
                if (icItemContainer.Item.ItemID != "Performance Monitor->Sample Rate" && icItemContainer.Item.ItemID != "Performance Monitor->Duration Period")
                    continue;
                ChildReference CR = GetChildByID(icItemContainer.Item.ItemID, true);
                if (CR != null)
                {
                    IDeviceItem TheDItem = CR.TheChild as IDeviceItem;

                    int iRate = -1;
                    if (int.TryParse(icItemContainer.Value.ToString(), out iRate))
                    {
                        if (icItemContainer.Item.ItemID == "Performance Monitor->Sample Rate")
                        {
                                iSampleRate = iRate;
                                Properties.Settings.Default.SampleRate = iSampleRate;
                                Properties.Settings.Default.Save();

                                ItemProperties _StackItemProperties = new ItemProperties();
                                _StackItemProperties.Value = icItemContainer.Value;
                                _StackItemProperties.StatusCode = icItemContainer.StatusCode;
                                _StackItemProperties.SourceTimestamp = DateTime.UtcNow;
                                icItemContainer.Item.SetValue(_StackItemProperties);

                                Thread ts = new Thread(() => ChangeSampleRate(iRate));
                                ts.IsBackground = true;
                                ts.Start();

                        }
                        else // duration period
                        {
                                iDurationPeriod = iRate;
                                Properties.Settings.Default.DurationPeriod = iDurationPeriod;
                                Properties.Settings.Default.Save();
                                ItemProperties _StackItemProperties = new ItemProperties();
                                _StackItemProperties.Value = icItemContainer.Value;
                                _StackItemProperties.StatusCode = icItemContainer.StatusCode;
                                _StackItemProperties.SourceTimestamp = DateTime.UtcNow;
                                icItemContainer.Item.SetValue(_StackItemProperties);

                                Thread ts = new Thread(() => ChangeDurationPeriod(iRate));
                                ts.IsBackground = true;
                                ts.Start();
                        }
                        icItemContainer.StatusCode = 0;
                    }
                }
                break;
            }
            return itemcontainer;

        }

        void ChangeSampleRate(int iRate)
        {
            foreach (DSubscription sub in _Subsciptions)
            {
                sub._SampleRate = iRate;
            }
        }

        void ChangeDurationPeriod(int iRate)
        {
            foreach (DSubscription sub in _Subsciptions)
            {
                sub._DurationPeriod = iRate;
            }
        }

        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DSubscription Subscription = null;
            if ((_Subsciptions.Exists(t => t.Name == sName)) == false)
            {
                Subscription = new DSubscription(this, sName, updateRate, active);
                Subscription._SampleRate = iSampleRate;
                Subscription._DurationPeriod = iDurationPeriod;
                _Subsciptions.Add(Subscription);
            }
            else
                Subscription = _Subsciptions.First(t => t.Name == sName);

            return Subscription;

        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            nodetobrowse.Browse();
            return nodetobrowse.Children.Values.ToList();
        }
        #endregion

        #endregion
    }
}
