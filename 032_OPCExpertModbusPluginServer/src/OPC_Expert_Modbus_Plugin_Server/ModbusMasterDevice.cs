/*
 * Presents Modbus slaves to a host application as a tree of browsable, readable and writable
 * items. Initialize finds the plugin directory, sets up logging, and loads the CSV item file,
 * writing a sample file first if none exists. It then watches that file. ReadCSVConfig turns each
 * row into a ModbusMasterItem. The item is placed under branches built from its "->" separated
 * item ID and bound to a ModbusClient in MasterDictionary through its slave key. ReadItems,
 * WriteItems and subscription updates all reach the slave through that dictionary. Writes are
 * encoded by ParseValueIntoItem according to the item's backend area and preferred type.
 * ItemPathLookUp, rebuilt after every load, supplies browse paths to the GetChild lookups.
 */
using CommonInterfaces;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using EasyModbus;
using PlugIn;
using Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;
using static Resources.Resource;
using ItemContainer = PlugIn.ItemContainer;

namespace OPC_Expert_Modbus_Plugin_Server
{
    public class ModbusMasterDevice : PlugIn.IDevice, IXmlSerializable
    {
        #region NotImplemented
        /// <summary>
        /// A new Guid is generated for every instance unless the host assigns one, so the identity
        /// is not stable across process starts on its own.
        /// </summary>
        public Guid UniqueID { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "OPC Expert Modbus Master Server";
        /// <summary>
        /// Matches the separator that GetModbusBranches splits item IDs on and joins nested branch
        /// IDs with, so the two must agree.
        /// </summary>
        public string PathSeparator { get; set; } = "->";
        /// <summary>
        /// Static and used by GetPluginPath as the name of the plugin's working folder, which also
        /// holds the item CSV file and the Logs subfolder.
        /// </summary>
        private static string LogDirectory { get; set; } = "OPC Expert Modbus Master Server";

        #endregion NotImplemented
        #region Data

        #region Public
        /// <summary>
        /// Device-wide poll interval in milliseconds, overwritten by every CSV row that carries a
        /// parsable scan rate (floored at 100), so the last such row decides the value.
        /// </summary>
        public int ScanRate { get; internal set; } = 1000; // In ms
        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by "ip:port" for TCP slaves and by the serial port name for serial slaves; items
        /// reach their client by indexing this with their SlaveKey.
        /// </summary>
        public Dictionary<string, ModbusClient> MasterDictionary { get; private set; } = new Dictionary<string, ModbusClient>();

        public float StopBits { get; private set; } = 0;
        public int BaudRate { get; private set; } = 9600;
        /// <summary>
        /// DiagnosticTimerCallback indexes this branch's Children by the diagnostic name strings
        /// below, so it must be assigned and populated before CreateDiagnosticItems starts the
        /// timer.
        /// </summary>
        public ModbusMasterBranch ModbusDiagnosticItems;

        #endregion Public

        #region Protected

        /// <summary>
        /// Root-level nodes keyed by item ID or branch name; rows without a "-&gt;" path land here
        /// directly, and GetModbusBranches adds top-level branches here.
        /// </summary>
        private Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();

        #endregion Protected

        #region Private

        /// <summary>
        /// One subscription per update rate in milliseconds, so every AddSubscription call with the
        /// same rate receives the same shared object.
        /// </summary>
        private Dictionary<uint, DeviceSubscription> DeviceSubscriptions { get; set; } = new Dictionary<uint, DeviceSubscription>();
        /// <summary>
        /// OnPropertyChanged resolves an incoming update's BrowsePath through this map to the items
        /// that should receive the new value.
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ChildrenHierarychy { get; set; } = new Dictionary<string, List<IDeviceChild>>();

        /// <summary>
        /// Used to keep track of the Item's hierarchy in the event of a write.
        /// When a client attempts a write, the hierarchy with an empty value for the item is checked against the active "Children".
        /// If a match is found, the known children values are used for a write and response, else just use what the client returned.
        /// It is expected that the searcing of the browse path will be faster than a heirarchy walking of the children tree
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; } = new Dictionary<string, List<IDeviceChild>>();

        /// <summary>
        /// Set true when a CSV row asks for demo mode; nothing in this class sets it back to false.
        /// </summary>
        private bool DEMOMODE = false;

        /// <summary>
        /// Name of the configuration file within the plugin directory
        /// </summary>
        private string ItemCSVFileName { get; set; } = "OPC Expert Modbus Master items.csv";

        #endregion Private

        #endregion Data

        #region Buisness Time

        #region Public

        /// <summary>
        /// Set by Connect, Disconnect and ConnectToSlaves; RemoveSubscription refuses to act while
        /// it is false.
        /// </summary>
        public bool Connected { get; set; }

        public bool IsDemo { get { return DEMOMODE; } }

        public string NodeID { get; set; }//SourceIp + Port

        public Dictionary<string, int> KnownSlaveTCPLocation { get; private set; }

        public Parity Parity { get; private set; }

        #endregion Public


        #region Private


        private EComputer LocalComputer { get; set; }

        #region Diagnostics

        /// <summary>
        /// These strings are the dictionary keys looked up in ModbusDiagnosticItems.Children, so
        /// renaming one without renaming the matching child breaks the timer callback.
        /// </summary>
        private string masterDiagnosticHeartbeatSecond = "Modbus Master Heartbeat (Seconds)";
        private string masterDiagnosticHeartbeatMinute = "Modbus Master Heartbeat (Minutes)";
        private string masterDiagnosticHeartbeatHour = "Modbus Master Heartbeat (Hours)";
        private string masterDiagnosticHeartbeatDateTime = "Modbus Master Heartbeat (DateTime)";

        /// <summary>
        /// Receives the current time as a yyMMddHHmm number, which is why its value is stored as a
        /// long rather than an int.
        /// </summary>
        private string masterDiagnosticLastPollTime = "Modbus Master Last Poll Time";
        private string masterDiagnosticPollsPerMinute = "Modbus Master Polls Per Minute";

        private string masterDiagnosticNumberOfClients = "Modbus Master Connected Client Count";
        // Timer for recurring upadtes
        private System.Threading.Timer _diagnosticTimer;


        #endregion Diagnostics

        /// <summary>
        /// Filled lazily by Initialize; Browse combines it with the file name without a check, so
        /// Initialize has to run first or Path.Combine receives null.
        /// </summary>
        private string ServiceDirectory { get; set; }

        #region System

        /// <summary>
        /// A variable used to determine if OPC Expert's .Net framework matches that compiled and expected
        /// </summary>
        private bool NetFrameworkMatch {  get; set; }

        #endregion System


        #endregion Private

        #endregion Buisness Time

        #region Function

        #region Public

        #region PlugIn Interface


        #region Methods

        /// <summary>
        /// Order matters: the directory must be known before logging starts, the item file is
        /// loaded before the watcher is armed, and any exception anywhere turns into a false return
        /// without partial clean-up.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                // A directory assigned before Initialize is kept; only an empty or null one is
                // replaced with the computed plugin path.
                if (String.IsNullOrEmpty(ServiceDirectory))
                {
                    ServiceDirectory = GetPluginPath();
                }
                string filepath = System.IO.Path.Combine(ServiceDirectory, ItemCSVFileName);
                Utilities.InitializeLogTracker(Path.Combine(ServiceDirectory, "Logs"), this.Name);

                #region System Integrity

                // A framework mismatch is only logged; initialization continues and can still
                // return true.
                CheckBuildDate();
                string _info = "";
                NetFrameworkMatch = CommonInterfaces.Interfaces.CheckNetFrameworkVersion(ref _info);
                if (!NetFrameworkMatch)
                {
                    Utilities.WriteError(_info);
                }
                #endregion System Integrity


                #region item
                // A missing file is first written with sample rows and then loaded like an
                // existing one, so the device has items to browse on its first run.
                if (!File.Exists(filepath))
                {
                    if (CreateConfigFile(filepath))
                        ReadCSVConfig(filepath);
                    else
                        DEMOMODE = true;
                }
                else
                    ReadCSVConfig(filepath);

                #region FileWatch

                // The watcher is static, so a second instance's Initialize replaces the one
                // created by the first.
                ConfigFileWatcher = new System.IO.FileSystemWatcher
                {

                };
                Utilities.WriteLog("Setting up monitoring of the configuration file...");
                ConfigFileWatcher.Changed += new FileSystemEventHandler(ConfigFileWatcher_Changed);
                // Deletion goes to the same handler as a change, so both are treated as a modified
                // configuration.
                ConfigFileWatcher.Deleted += new FileSystemEventHandler(ConfigFileWatcher_Changed);
                ConfigFileWatcher.Path = System.IO.Path.GetDirectoryName(filepath);
                ConfigFileWatcher.Filter = System.IO.Path.GetFileName(filepath);
                // Only last-write changes are reported; renames or attribute changes of the file
                // raise nothing.
                ConfigFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                // Raising is enabled only after Path and Filter are set, so no event can fire for
                // the wrong directory or file.
                ConfigFileWatcher.EnableRaisingEvents = true;
                Utilities.WriteLog("Done setting up monitoring of the configuration file...");
                #endregion FileWatch
                #endregion items


            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Walks the tree depth first and records, for every node ID, the chain of ancestors
        /// leading to it. Example: an item inside branch B, itself at root, maps to [B], while B
        /// maps to an empty list. An ID already present keeps its first path, so repeated loads
        /// only add new entries.
        /// </summary>
        public void AddAllChildrenToLookUp(List<IDeviceChild> children, List<IDeviceChild> browselist)
        {
            foreach (IDeviceChild child in children)
            {
                if (!ItemPathLookUp.ContainsKey(child.ItemID))
                    ItemPathLookUp.Add(child.ItemID, new List<IDeviceChild>(browselist));

                // A fresh copy per child keeps siblings from sharing and extending the same path
                // list during recursion.
                List<IDeviceChild> childlist = new List<IDeviceChild>(browselist);
                childlist.Add(child);
                // Recursion stops at nodes whose Browse returns no children.
                List<IDeviceChild> subitems = child.Browse();
                AddAllChildrenToLookUp(subitems, childlist);
            }
        }


        /// <summary>
        /// Returns the existing subscription for this rate when there is one; the name only matters
        /// when a new subscription is created, and DataRequested is attached once at creation, so
        /// re-use never stacks handlers.
        /// </summary>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DeviceSubscription subscription;

            // On a miss TryGetValue leaves subscription null, which selects the creation branch
            // below.
            DeviceSubscriptions.TryGetValue((uint)updateRate, out subscription);
            if (subscription == null)
            {

                subscription = new ModbusMasterDeviceSubscription(this, sName, updateRate);
                (subscription as ModbusMasterDeviceSubscription).DataRequested += Subscription_DataRequested;
                DeviceSubscriptions.Add((uint)updateRate, subscription);
            }

            // Passing active=false never disables an already enabled shared subscription; it only
            // skips enabling.
            if (active)
            {
                subscription.Enable(true);
            }

            return subscription;
        }


        /// <summary>
        /// So far, never used by OPC Expert.
        /// If true: Free resources? Remove hosting subscription channels?
        /// If false: Do nothing, let the host subscription do it's thing
        /// 
        /// </summary>
        public void AllSessionsClosed()
        {
        }

        /// <summary>
        /// Get device structure including all children recursively.
        /// Called when a browse over this device is issued by a client, import, etc...
        /// </summary>
        /// <returns></returns>
        public List<IDeviceChild> Browse()
        {
            // Every browse re-reads the item file, so rows added to the file since the last load
            // appear without a restart, while nodes already in the tree keep their existing
            // objects.
            string filepath = System.IO.Path.Combine(ServiceDirectory, ItemCSVFileName);
            if (!File.Exists(filepath))
            {
                CreateConfigFile(filepath);
                ReadCSVConfig(filepath);
            }
            else
                ReadCSVConfig(filepath);
            return Children.Values.ToList();
        }

        /// <summary>
        /// Called when a client issues a browse over this device. Usually always called after a Browse() was performed.
        /// Events: 
        ///     browse all branches
        /// </summary>
        /// <param name="nodetobrowse"></param>
        /// <returns></returns>
        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            // Returns only the direct children of the given node; nothing is reloaded from the
            // file.
            return nodetobrowse.Children.Values.ToList();
        }

        public bool CheckUpdateRate(ref int rate)
        {
            // Requests below 100 ms are raised to 100 ms and every rate is accepted: 50 becomes
            // 100, 250 stays 250.
            if (rate < 100) rate = 100;
            return true;
        }

        /// <summary>
        /// A Subscription itemwas updated from a write.
        /// Ensure that the "Subscription" indeed does contain branches/items from this device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ChangedItems"></param>
        public void Subscription_UpdateSlave(object sender, List<PlugIn.IDeviceItem> ChangedItems)
        {
            // Pushes each changed item's current Properties.Value to its slave. Every entry must
            // be a ModbusMasterItem with a non-null value, because the as-cast yields null
            // otherwise and the call dereferences it.
            for (int i = 0; i < ChangedItems.Count; i++)
            {
                ModbusMasterItem modbusItem = ChangedItems[i] as ModbusMasterItem;
                ParseValueIntoItem(ref modbusItem, modbusItem.Properties.Value.ToString());
            }
        }

        /// <summary>
        /// Tries every client that is not already connected and logs a failed attempt without
        /// stopping the loop. Unlike ConnectToSlaves, Connected ends up true whatever the
        /// individual results are.
        /// </summary>
        public bool Connect()
        {
            Connected = true;
            foreach (KeyValuePair<string, ModbusClient> keyValuePair in MasterDictionary)
            {
                try
                {
                    if (!keyValuePair.Value.Connected)
                        keyValuePair.Value.Connect();
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError($"Could not reach {keyValuePair.Value?.ToString()} destination");
                }
            }
            Connected = true;
            return Connected;
        }

        /// <summary>
        /// Clients are disconnected but stay in MasterDictionary, so a later Connect or
        /// ConnectToSlaves can reopen them.
        /// </summary>
        public void Disconnect()
        {
            foreach (KeyValuePair<string, ModbusClient> keyValuePair in MasterDictionary)
            {
                keyValuePair.Value.Disconnect();
            }
            Connected = false;
        }

        /// <summary>
        /// Looks at root children first and then one level down; a match inside a root node's
        /// children replaces a root match, and nodes deeper than the second level are not found
        /// here.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, bool isitem)
        {
            ChildReference result = new ChildReference();

            if (Children.TryGetValue(Identifier, out IDeviceChild child))
            {
                result.TheChild = child;
            }
            foreach (IDeviceChild c0 in Children.Values)
            {
                if (c0.Children.TryGetValue(Identifier, out IDeviceChild c))
                {
                    result.TheChild = c;
                    break;
                }
            }

            // An unknown ID returns an empty ChildReference with TheChild null rather than a null
            // reference, so callers must test TheChild.
            if (result.TheChild == null)
            {
                return result;
            }

            // BrowsePath stays unset when the ID was never registered by AddAllChildrenToLookUp.
            if (ItemPathLookUp.TryGetValue(Identifier, out List<IDeviceChild> Reference))
            {
                result.BrowsePath = Reference;
            }
            return result;
        }

        /// <summary>
        /// Uses the same two-level lookup for each ID. Unresolved IDs are dropped rather than
        /// returned empty, so the result can be shorter than the input and positions do not line up
        /// with Identifiers.
        /// </summary>
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, bool isitem)
        {
            List<ChildReference> Results = new List<ChildReference>();


            ChildReference result;
            for (int i = 0; i < Identifiers.Count; i++)
            {
                result = new ChildReference();
                if (Children.TryGetValue(Identifiers[i], out IDeviceChild child))
                {
                    result.TheChild = child;
                }
                foreach (IDeviceChild c0 in Children.Values)
                {
                    if (c0.Children.TryGetValue(Identifiers[i], out IDeviceChild c))
                    {
                        result.TheChild = c;
                        break;
                    }
                }

                if (result.TheChild == null)
                {
                    continue;
                }

                if (ItemPathLookUp.TryGetValue(Identifiers[i], out List<IDeviceChild> Reference))
                {
                    result.BrowsePath = Reference;
                }

                Results.Add(result);

            }
            return Results;
        }


        /// <summary>
        /// Same two-level search and browse path fill as the bool overload above; only the second
        /// parameter's type differs.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference result = new ChildReference();

            if (Children.TryGetValue(Identifier, out IDeviceChild child))
            {
                result.TheChild = child;
            }
            foreach (IDeviceChild c0 in Children.Values)
            {
                if (c0.Children.TryGetValue(Identifier, out IDeviceChild c))
                {
                    result.TheChild = c;
                    break;
                }
            }

            if (result.TheChild == null)
            {
                return result;
            }

            if (ItemPathLookUp.TryGetValue(Identifier, out List<IDeviceChild> Reference))
            {
                result.BrowsePath = Reference;
            }
            return result;
        }


        /// <summary>
        /// Same per-ID lookup as the bool overload, including dropping IDs that resolve to nothing.
        /// </summary>
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            List<ChildReference> Results = new List<ChildReference>();


            ChildReference result;
            for (int i = 0; i < Identifiers.Count; i++)
            {
                result = new ChildReference();
                if (Children.TryGetValue(Identifiers[i], out IDeviceChild child))
                {
                    result.TheChild = child;
                }
                foreach (IDeviceChild c0 in Children.Values)
                {
                    if (c0.Children.TryGetValue(Identifiers[i], out IDeviceChild c))
                    {
                        result.TheChild = c;
                        break;
                    }
                }

                if (result.TheChild == null)
                {
                    continue;
                }

                if (ItemPathLookUp.TryGetValue(Identifiers[i], out List<IDeviceChild> Reference))
                {
                    result.BrowsePath = Reference;
                }

                Results.Add(result);

            }
            return Results;
        }


        /// <summary>
        /// Fixed NET Explorer Items:
        ///     Name
        ///     Value
        ///     ItemName
        /// </summary>
        /// <param name="items">Items to query</param>
        /// <returns>List with the requested properties included as items</returns>
        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }

        /// <summary>
        /// Several plugins receive their arguments from the config file, e.g. modbus, profinet, etc.
        /// Not usable for plugins receiving their parameters from a dialog window
        /// </summary>
        /// <param name="appsettings">Values from config file</param>
        /// <returns></returns>
        public bool LoadArguments(NameValueCollection appsettings)
        {
            // Accepts any settings without reading them; this device takes its configuration from
            // the CSV item file instead.
            return true;
        }

        /// <summary>
        /// Returns one container per requested item. Modbus items are used directly and anything
        /// else is resolved by ItemID. The slave client is created on demand, and a read happens
        /// only while the client is connected; otherwise the item's last value is returned with
        /// status 0. Items that cannot be resolved get a nonzero status. Because results are keyed
        /// by the requested item, listing the same item twice makes Add throw.
        /// </summary>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            Dictionary<IDeviceItem, ItemContainer> rContainer = new Dictionary<IDeviceItem, ItemContainer>();
            ModbusMasterItem read = null;

            foreach (IDeviceItem i in items)
            {

                read = i as ModbusMasterItem;
                if (read != null)
                {
                    // CreateSlaveConnection stores its client under IPAddress + ":" + Port, so the
                    // lookup on the next line expects SlaveKey to have exactly that form.
                    if (!MasterDictionary.ContainsKey(read.SlaveKey))
                        CreateSlaveConnection(read.IPAddress, read.Port);

                    if (MasterDictionary[read.SlaveKey].Connected)
                        read.Read();

                    rContainer.Add(i, new ItemContainer(read, 0));
                }
                else
                {
                    ChildReference childRef = GetChildByID(i.ItemID, true);
                    if (childRef?.TheChild is ModbusMasterItem modbusitem)
                    {
                        if (!MasterDictionary.ContainsKey(modbusitem.SlaveKey))
                            CreateSlaveConnection(modbusitem.IPAddress, modbusitem.Port);

                        if (MasterDictionary[modbusitem.SlaveKey].Connected)
                            modbusitem.Read();

                        rContainer.Add(i, new ItemContainer(modbusitem, 0));
                    }
                    else
                        rContainer.Add(i, new ItemContainer(i, (uint)0x80AB0000));
                }


            }
            return rContainer.Values.ToList();
        }

        /// <summary>
        /// Removes only root-level children. When the removed item was the last root-level item
        /// using its slave key, that client is disconnected and dropped from MasterDictionary; the
        /// remaining-users check looks only at root-level Children.
        /// </summary>
        public void RemoveChildByID(string itemid)
        {//Clear Job queue for this item?
            if (Children.TryGetValue(itemid, out IDeviceChild item))
            {
                Children.Remove(itemid);
                if (item is ModbusMasterItem)
                {
                    string suspectSlaveKey = (item as ModbusMasterItem).SlaveKey;
                    if (!Children.Values.Any(x => x is ModbusMasterItem && (x as ModbusMasterItem).SlaveKey == suspectSlaveKey))
                    {
                        MasterDictionary[suspectSlaveKey]?.Disconnect();
                        MasterDictionary.Remove(suspectSlaveKey);
                    }
                }
            }
        }

        /// <summary>
        /// Refuses while the device is disconnected or when the subscription is not one of this
        /// device's types, and disables it before dropping it. Removal is by update rate, so
        /// whatever is registered at that rate goes.
        /// </summary>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            if (!Connected)
                return false;

            ModbusMasterDeviceSubscription subscription = Subscription as ModbusMasterDeviceSubscription;

            if (subscription == null)
                return false;

            if (subscription.Enabled)
                subscription.Enable(false);

            DeviceSubscriptions.Remove((uint)subscription.UpdateRate);
            return true;
        }

        public bool RemoveSubscriptions()
        {
            // A snapshot list is needed because RemoveSubscription removes from
            // DeviceSubscriptions, and changing a dictionary while enumerating it throws.
            List<DeviceSubscription> Subscriptions = DeviceSubscriptions.Values.ToList();

            foreach (var sub in Subscriptions)
            {
                RemoveSubscription(sub);
            }
            return true;
        }


        /// <summary>
        /// Only containers holding ModbusMasterItems are processed, and others are absent from the
        /// result. Writes are grouped per client, and each writeable item is written straight away
        /// through ParseValueIntoItem with status 0, while a read-only item is marked with a fixed
        /// nonzero result.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainer)
        {
            List<ItemContainer> results = new List<ItemContainer>();
            var modbusWrites = itemcontainer.Where(i => i.Item is ModbusMasterItem);

            var groupIts = modbusWrites.GroupBy(i => (i.Item as ModbusMasterItem).Server);

            List<Resources.ItemContainer> writeRequest;


            foreach (var server in groupIts)
            {
                writeRequest = new List<Resources.ItemContainer>();

                foreach (var write in server)
                {
                    ModbusMasterItem writeItem = write.Item as ModbusMasterItem;
                    if (writeItem == null)
                        continue;

                    if (write.Item.Properties.Writeable)
                    {
                        ParseValueIntoItem(ref writeItem, write.Value.ToString());
                        write.StatusCode = 0;
                    }
                    else
                    {
                        // The constant has its top bit set, so it is larger than int.MaxValue;
                        // unchecked lets the cast wrap it to the matching negative int instead of
                        // failing to compile.
                        write.Item.Properties.ResultID = unchecked((int)0x80730000);
                        write.StatusCode = (uint)0x80730000;
                    }

                    results.Add(write);
                }

                if (writeRequest.Any())
                {
                    if (!server.Key.Connected)
                    {
                        server.Key.Connect();
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="slaveKey"></param>
        /// <param name="modbusAddresses"></param>
        /// <param name="interfaceType"></param>
        /// <returns></returns>
        public string GetVauleRange(string slaveKey, List<int> modbusAddresses,ModbusMasterItem.BackendInterfaceType interfaceType)
        {
            if (!modbusAddresses.Any())
                return "No Address Given";

            string result = "";
            // Sorts the caller's list in place; when called with an item's Addresses, the item's
            // own list is reordered.
            modbusAddresses.Sort();
            switch (interfaceType)
            {
                case ModbusMasterItem.BackendInterfaceType.Coils:
                    var coilResults = MasterDictionary[slaveKey].ReadCoils(modbusAddresses[0], modbusAddresses.Count());
                    foreach (var coil in coilResults) if (coil) result += "1"; else result += "0";
                    break;
                case ModbusMasterItem.BackendInterfaceType.DiscretesInput:
                    var discResults = MasterDictionary[slaveKey].ReadDiscreteInputs(modbusAddresses[0], modbusAddresses.Count());
                    foreach (var coil in discResults) if (coil) result += "1"; else result += "0";
                    break;
                case ModbusMasterItem.BackendInterfaceType.HoldingRegisters:
                    bool isFirstHoldingValue = true;
                    var holdingResults = MasterDictionary[slaveKey].ReadHoldingRegisters(modbusAddresses[0], modbusAddresses.Count());
                    foreach (var register in holdingResults)
                    {
                        if (isFirstHoldingValue)
                        {
                            result += register.ToString();
                            isFirstHoldingValue = false;
                        }
                        else
                            result = $"{result}, {register}";
                    }
                    break;
                case ModbusMasterItem.BackendInterfaceType.InputRegisters:
                    bool isFirstInputValue = true;
                    var inputResults = MasterDictionary[slaveKey].ReadInputRegisters(modbusAddresses[0], modbusAddresses.Count());
                    foreach (var register in inputResults)
                    {
                        if (isFirstInputValue)
                        {
                            result += register.ToString();
                            isFirstInputValue = false;
                        }
                        else
                            result = $"{result}, {register}";
                    }
                    break;
                default:
                    return "N/A";
            }

            return result;
        }

        /// <summary>
        /// Expands a start address into the registers the type occupies: 32-bit types take two,
        /// 64-bit types and decimal take four, anything else one. Matching ignores case. Addresses
        /// past 65535 are clamped, so a double at 65534 yields [65534, 65535, 65535, 65535].
        /// </summary>
        public List<int> GetAddressRangeFromType(string dataType, int startAddress)
        {
            List<int> results = new List<int>();
            switch (dataType.ToLower())
            {
                case "int":
                case "system.int":
                case "system.int32":
                case "int32":
                case "single":
                case "system.single":
                case "float":
                case "system.float":
                case "float32":
                case "system.float32":
                    for (int i = 0; i < 2; i++)
                        if (startAddress + i > 65535)
                            results.Add(65535);
                        else
                            results.Add(startAddress + i);
                    break;
                case "double":
                case "system.double":
                case "decimal":
                case "system.decimal":
                case "float64":
                case "system.float64":
                case "long":
                case "system.long":
                case "int64":
                case "system.int64":
                case "nint":
                case "system.nint":
                    for (int i = 0; i < 4; i++)
                        if (startAddress + i > 65535)
                            results.Add(65535);
                        else
                            results.Add(startAddress + i);
                    break;
                default:
                    results.Add(startAddress);
                    break;
            }

            return results;
        }

        #endregion Methods

        #endregion PlugIn Interface
        #region Additional Methods

        /// <summary>
        /// GetAssemblyPath already returns a directory, so GetDirectoryName here moves one level
        /// up. Example: an assembly in A\B\plugin.dll gives A\B, then A, and the result is A joined
        /// with LogDirectory.
        /// </summary>
        public static string GetPluginPath()
        {
            return Path.Combine(Path.GetDirectoryName(GetAssemblyPath()), LogDirectory);
        }

        /// <summary>
        /// Looks the name up in the embedded "Properties.Resources" set. A lookup failure, a
        /// non-byte-array object (the cast throws and is caught), or an empty array all return
        /// null.
        /// </summary>
        public byte[] ExtractResource(string resource)
        {
            byte[] b;
            ResourceManager rm = new ResourceManager("Properties.Resources", Assembly.GetExecutingAssembly());
            try
            {
                b = (byte[])rm.GetObject(resource);
            }
            catch (Exception e)
            {
                return null;
            }

            if (b == null || b.Length == 0)
            {
                return null;
            }

            return b;
        }

        /// <summary>
        /// Writes the resource bytes to the given path and returns its absolute form, resolving a
        /// relative path against the current directory. Returns null when the resource is absent or
        /// the write fails.
        /// </summary>
        public string ExtractResource(string resource, string path)
        {
            byte[] b = ExtractResource(resource);
            if (b == null)
                return null;

            try
            {
                File.WriteAllBytes(path, b);
            }
            catch (Exception e)
            {
                return null;
            }

            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Instatiates a new instance of the ModbusMaster Class and adds it to the Collection
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool CreateSlaveConnection(string ipAddress, int port)
        {
            if (MasterDictionary.ContainsKey(ipAddress + ":" + port.ToString()))
            {
                Debugging.LogTrace.WriteError("Given port (" + port.ToString() + ") and IP Address (" + ipAddress + ") already exists as a monitored slave");
                return false;
            }
            ModbusClient newSlave = new ModbusClient
            {
                Port = port,
                IPAddress = ipAddress
            };

            MasterDictionary.Add(ipAddress + ":" + port.ToString(), newSlave);
            ConnectToSlaves();
            return true;
        }

        /// <summary>
        /// Keyed by port name alone, so a second slave ID on the same serial port is rejected.
        /// Unlike the TCP overload, the new client is not connected here.
        /// </summary>
        public bool CreateSlaveConnection(SerialPort comPort, byte slaveID)
        {
            if (MasterDictionary.ContainsKey(comPort.PortName))
            {
                Debugging.LogTrace.WriteError("Given port (" + comPort?.ToString() + ") and IP Address (" + slaveID.ToString() + ") already exists as a monitored slave");
                return false;
            }
            ModbusClient newSlave = new ModbusClient(comPort.PortName)
            {
                UnitIdentifier = slaveID,
                StopBits = comPort.StopBits,
                Parity = comPort.Parity,
                Baudrate = comPort.BaudRate
            };

            MasterDictionary.Add(comPort.PortName, newSlave);
            return true;
        }

        /// <summary>
        /// Connected ends true when at least one client is connected after the attempts; an empty
        /// dictionary or all failures leave it false.
        /// </summary>
        public void ConnectToSlaves()
        {
            foreach (KeyValuePair<string, ModbusClient> keyValuePair in MasterDictionary)
            {
                try
                {
                    if (keyValuePair.Value?.Connected == true)
                        continue;

                    keyValuePair.Value.Connect();
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError($"Could not reach {keyValuePair.Value?.ToString()} destination");
                }
            }

            if (MasterDictionary.Values.Any(x => x.Connected))
            {
                Connected = true;
            }
            else
            {
                Connected = false;
            }
        }

        /// <summary>
        ///  A good example of Dynamically loading the proper assembly if an exception happens while OPC Expert
        ///  trys to load the .dll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Strips version and culture parts: "Foo.Bar, Version=..." becomes "Foo.Bar", and
                // a plain "Foo.Bar.dll" also becomes "Foo.Bar".
                string assemblyName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", string.Empty);
                string fileName = assemblyName + ".dll";

                if (assemblyName.Contains("XmlSerializers") || assemblyName.ToLower().Contains(".resources"))
                {
                    return null;
                }

                byte[] b =
                ExtractResource(assemblyName);
                if (b != null)
                {
                    return System.Reflection.Assembly.Load(b);
                }

                string assemblyPath = "";
                if (File.Exists(fileName))
                {
                    assemblyPath = fileName;
                }
                else
                {
                    // The last attempt uses a resource name with dots and spaces turned into
                    // underscores, e.g. "Foo.Bar" becomes "Foo_Bar", and writes it to
                    // "Foo.Bar.dll".
                    assemblyName = assemblyName.Replace(".", "_");
                    assemblyName = assemblyName.Replace(" ", "_");
                    assemblyPath = ExtractResource(assemblyName, fileName);
                }

                if (!String.IsNullOrEmpty(assemblyPath))
                {
                    return System.Reflection.Assembly.LoadFrom(assemblyPath);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        #endregion Additional Methods

        #region Implementation

        #region Subscription

        /// <summary>
        /// Request data to send back to subscription
        /// </summary>
        /// <param name="ChangedItems"></param>
        private void Subscription_DataRequested(object sender, List<PlugIn.IDeviceItem> ChangedItems)
        {
            ModbusMasterDeviceSubscription sub = sender as ModbusMasterDeviceSubscription;
            if (sub == null)
                return;
        }

        #endregion Subscription

        /// <summary>
        /// Parse the given string values into the item
        /// 
        /// ModbusMasterItem.setvalue - set what ever this vakue represetns within the uplink item
        /// </summary>
        /// <param name="modbusItem"></param>
        /// <param name="inputvalue"></param>
        private void ParseValueIntoItem(ref ModbusMasterItem modbusItem, string inputvalue)
        {
            // Blank input is replaced by "0" before any branch runs, so an empty write means zero
            // or false.
            if (String.IsNullOrWhiteSpace(inputvalue))
                inputvalue = "0";
            if (modbusItem.BackendInterface == ModbusMasterItem.BackendInterfaceType.Coils)
            {
                if (String.IsNullOrWhiteSpace(inputvalue))
                {
                    foreach (int i in modbusItem.Addresses)
                        MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false);
                    modbusItem.SetValue("");
                }
                else if (modbusItem.Addresses.Count() == 1 && modbusItem.PreferedItemType == typeof(bool))
                {
                    bool value = true;
                    int address = modbusItem.Addresses[0];

                    if (inputvalue.ToLower() == "false" || inputvalue.ToLower() == "0" || String.IsNullOrWhiteSpace(inputvalue))
                        value = false;

                    MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(address, value);
                    modbusItem.SetValue(value);
                }
                else
                {
                    if (Int32.TryParse(inputvalue, out int allBitsOneItem) && modbusItem.PreferedItemType != typeof(string))
                    {
                        string binaryRepresentation = Convert.ToString(allBitsOneItem, 2);
                        BitArray binaryArray = new BitArray(new int[] { allBitsOneItem });
                        List<int> fullBitSequence = binaryRepresentation.PadLeft(modbusItem.Addresses.Count(), '0').Select(c => int.Parse(c.ToString())).ToList();
                        if (fullBitSequence.Count > modbusItem.Addresses.Count())
                        {
                            string blankBits = "";
                            foreach (var i in modbusItem.Addresses){ MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false); blankBits+="1"; }
                            modbusItem.SetValue(Convert.ToInt32(blankBits, 2));
                        }
                        else 
                        {
                            int j= 0;
                            foreach (var i in modbusItem.Addresses)
                            {
                                MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false); 
                                j++;
                            }
                            modbusItem.SetValue(allBitsOneItem);
                        }
                    }
                    else
                    {
                        // Each character other than '0' becomes an on bit, and at most as many
                        // characters as the item has addresses are read. Example: "10" on a
                        // two-address item writes [true,false] starting at the first address and
                        // stores the string "10".
                        char[] charResults = inputvalue.ToCharArray();
                        string longByteResult = "";
                        bool[] intArray = new bool[charResults.Length];
                        for (int i = 0, j = 0; j < charResults.Length; j++)
                        {
                            if (j >= modbusItem.Addresses.Count())
                                break;
                            if (charResults[i] != '0')
                            {
                                longByteResult += "1";
                                intArray[i] = true;
                            }
                            else
                            {
                                longByteResult += "0";
                                intArray[i] = false;
                            }

                            i++;
                            if (i > charResults.Length)
                                break;
                        }

                        // Writes the whole boolean array in one request starting at the item's
                        // first address, then stores the 0/1 string as the item's value.
                        MasterDictionary[modbusItem.SlaveKey].WriteMultipleCoils(modbusItem.Addresses[0], intArray);
                        modbusItem.SetValue(longByteResult);
                    }
                }
            }
            else if (modbusItem.BackendInterface == ModbusMasterItem.BackendInterfaceType.HoldingRegisters)
            {
                if (modbusItem.PreferedItemType == typeof(string))
                {
                    // The text is packed into consecutive registers from the first address, and
                    // the item keeps the original string.
                    int[] result = ModbusClient.ConvertStringToRegisters(inputvalue.ToString());
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], result);
                    modbusItem.SetValue(inputvalue.ToString());
                }
                else if (int.TryParse(inputvalue.ToString(), out int requestedSetValue) && modbusItem.Addresses.Count() >= 2 && modbusItem.PreferedItemType == typeof(int))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertIntToRegisters(requestedSetValue));
                    modbusItem.SetValue(requestedSetValue);
                }
                else if (float.TryParse(inputvalue.ToString(), out float requestedSetValue1) && modbusItem.Addresses.Count() >= 2 && modbusItem.PreferedItemType == typeof(float))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertFloatToRegisters(requestedSetValue1));
                    modbusItem.SetValue(requestedSetValue1);
                }
                else if (long.TryParse(inputvalue.ToString(), out long requestedSetValue2) && modbusItem.Addresses.Count() >= 4 && modbusItem.PreferedItemType == typeof(long))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertLongToRegisters(requestedSetValue2));
                    modbusItem.SetValue(requestedSetValue2);
                }
                else if (double.TryParse(inputvalue.ToString(), out double requestedSetValue3) && modbusItem.Addresses.Count() >= 4 && modbusItem.PreferedItemType == typeof(double))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertDoubleToRegisters(requestedSetValue3));
                    modbusItem.SetValue(requestedSetValue3);
                }
                else if (short.TryParse(inputvalue.ToString(), out short requestedSetValue4) && modbusItem.PreferedItemType == typeof(short))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteSingleRegister(modbusItem.Addresses[0], requestedSetValue4);
                    modbusItem.SetValue(requestedSetValue4);
                }
                else if (modbusItem.PreferedItemType == typeof(bool))
                {
                    short value = 0;
                    // "true" in any case or any nonzero short becomes 1, and everything else
                    // becomes 0: "5" writes 1, while "abc" and "0" write 0.
                    if (inputvalue.ToLower() == "true" || (short.TryParse(inputvalue.ToString(), out short returnedShort) && returnedShort != 0))
                    {
                        value = (short)1;
                    }

                    MasterDictionary[modbusItem.SlaveKey].WriteSingleRegister(modbusItem.Addresses[0], value);
                    if(value == 1) modbusItem.SetValue(true); else modbusItem.SetValue(false);
                }
                else
                {
                    // When the text does not parse as the preferred type or the item has too few
                    // addresses, the value is re-parsed by ParseValueIntoItemIgnorePrefernce
                    // without regard to the item's type.
                    ParseValueIntoItemIgnorePrefernce(ref modbusItem, inputvalue);
                }
            }
        }

        /// <summary>
        /// Picks the encoding from the text and the address count alone, taking the first test that
        /// passes in order: int, float, long, double, short, string. Example: "42" with two
        /// addresses is written as an int; "42" with one address fails the width checks and is
        /// written as a short; "3.5" with one address ends up as text.
        /// </summary>
        private void ParseValueIntoItemIgnorePrefernce(ref ModbusMasterItem modbusItem, string inputvalue)
        {
            if (String.IsNullOrWhiteSpace(inputvalue))
                inputvalue = "0";

            
            if (modbusItem.BackendInterface == ModbusMasterItem.BackendInterfaceType.Coils)
            {
                if (String.IsNullOrWhiteSpace(inputvalue))
                {
                    foreach (int i in modbusItem.Addresses)
                        MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false);
                    modbusItem.SetValue("");
                }
                else if (modbusItem.Addresses.Count() == 1)
                {
                    bool value = true;
                    int address = modbusItem.Addresses[0];

                    if (inputvalue.ToLower() == "false" || inputvalue.ToLower() == "0" || String.IsNullOrWhiteSpace(inputvalue))
                        value = false;

                    MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(address, value);
                    modbusItem.SetValue(value);
                }
                else
                {
                    if (Int32.TryParse(inputvalue, out int allBitsOneItem))
                    {
                        string binaryRepresentation = Convert.ToString(allBitsOneItem, 2);
                        BitArray binaryArray = new BitArray(new int[] { allBitsOneItem });
                        List<int> fullBitSequence = binaryRepresentation.PadLeft(modbusItem.Addresses.Count(), '0').Select(c => int.Parse(c.ToString())).ToList();
                        if (fullBitSequence.Count > modbusItem.Addresses.Count())
                        {
                            string blankBits = "";
                            foreach (var i in modbusItem.Addresses) { MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false); blankBits += "1"; }
                            modbusItem.SetValue(Convert.ToInt32(blankBits, 2));
                        }
                        else
                        {

                            int j = 0;
                            foreach (var i in modbusItem.Addresses)
                            {
                                MasterDictionary[modbusItem.SlaveKey].WriteSingleCoil(i, false);
                                j++;
                            }
                            modbusItem.SetValue(allBitsOneItem);
                        }
                    }
                    else
                    {
                        char[] charResults = inputvalue.ToCharArray();
                        string longByteResult = "";
                        bool[] intArray = new bool[charResults.Length];
                        for (int i = 0, j = 0; j < charResults.Length; j++)
                        {
                            if (j >= modbusItem.Addresses.Count())
                                break;
                            if (charResults[i] != '0')
                            {
                                longByteResult += "1";
                                intArray[i] = true;
                            }
                            else
                            {
                                longByteResult += "0";
                                intArray[i] = false;
                            }

                            i++;
                            if (i > charResults.Length)
                                break;
                        }

                        MasterDictionary[modbusItem.SlaveKey].WriteMultipleCoils(modbusItem.Addresses[0], intArray);
                        modbusItem.SetValue(longByteResult);
                    }
                }
            }
            else if (modbusItem.BackendInterface == ModbusMasterItem.BackendInterfaceType.HoldingRegisters)
            {
                if (int.TryParse(inputvalue.ToString(), out int requestedSetValue) && modbusItem.Addresses.Count() >= 2)
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertIntToRegisters(requestedSetValue));
                    modbusItem.SetValue(requestedSetValue);
                }
                else if (float.TryParse(inputvalue.ToString(), out float requestedSetValue1) && modbusItem.Addresses.Count() >= 2)
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertFloatToRegisters(requestedSetValue1));
                    modbusItem.SetValue(requestedSetValue1);
                }
                else if (long.TryParse(inputvalue.ToString(), out long requestedSetValue2) && modbusItem.Addresses.Count() >= 4)
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertLongToRegisters(requestedSetValue2));
                    modbusItem.SetValue(requestedSetValue2);
                }
                else if (double.TryParse(inputvalue.ToString(), out double requestedSetValue3) && modbusItem.Addresses.Count() >= 4)
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], ModbusClient.ConvertDoubleToRegisters(requestedSetValue3));
                    modbusItem.SetValue(requestedSetValue3);
                }
                else if (short.TryParse(inputvalue.ToString(), out short requestedSetValue4))
                {
                    MasterDictionary[modbusItem.SlaveKey].WriteSingleRegister(modbusItem.Addresses[0], requestedSetValue4);
                    modbusItem.SetValue(requestedSetValue4);
                }
                else
                {
                    // The final fallback writes the text itself into registers, so input that is
                    // not numeric still reaches the slave.
                    int[] result = ModbusClient.ConvertStringToRegisters(inputvalue.ToString());
                    MasterDictionary[modbusItem.SlaveKey].WriteMultipleRegisters(modbusItem.Addresses[0], result);
                    modbusItem.SetValue(inputvalue.ToString());
                }
            }
        }

        /// <summary>
        /// Creates a sample item configuration file at the given path.
        /// </summary>
        private bool CreateConfigFile(String filepath)
        {
            try
            {
                var csvList = new List<Resources.InterProcess_Resources.CsvModbusSlaveFile>();
                String localIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString();

                //write sample configuration file
                csvList.Add(new Resources.InterProcess_Resources.CsvModbusSlaveFile
                {
                    SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat",
                    Name = "Coils Example",
                    ItemID = "Coils->Coils Example_1",
                    AddressRange = "1",
                    Length = "1",
                    BackendInterface = "Coils",
                    ItemType = "Bool",
                    ScanRate = "1000",
                    SourceComputer = localIP
                });
                csvList.Add(new Resources.InterProcess_Resources.CsvModbusSlaveFile
                {
                    SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat",
                    Name = "Discretes Input Example",
                    ItemID = "Discretes Input->Discretes Input Example_1",
                    AddressRange = "1",
                    Length = "1",
                    BackendInterface = "Discretes Input",
                    ItemType = "Bool",
                    ScanRate = "1000",
                    SourceComputer = localIP
                });
                csvList.Add(new Resources.InterProcess_Resources.CsvModbusSlaveFile
                {
                    SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat",
                    Name = "Holding Registers Example",
                    ItemID = "Holding Registers->Holding Registers Example_1",
                    AddressRange = "1",
                    Length = "1",
                    BackendInterface = "Holding Registers",
                    ItemType = "Short",
                    ScanRate = "1000",
                    SourceComputer = localIP
                });
                csvList.Add(new Resources.InterProcess_Resources.CsvModbusSlaveFile
                {
                    SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat",
                    Name = "Input Registers Example",
                    ItemID = "Input Registers->Input Registers Example_1",
                    AddressRange = "1",
                    Length = "2",
                    BackendInterface = "Input Registers",
                    ItemType = "Int32",
                    ScanRate = "1000",
                    SourceComputer = localIP
                });
                using (FileStream fs = System.IO.File.Create(filepath))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fs))
                    {
                        // Passing false for leaveOpen lets the CsvWriter close the StreamWriter
                        // and file stream when it is disposed.
                        using (CsvWriter csvWriter = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false))
                        {
                            // Maps every property automatically and then ignores any property that
                            // none of the four sample rows sets, so the header lists only filled
                            // columns.
                            var cfg = new DefaultClassMap<Resources.InterProcess_Resources.CsvModbusSlaveFile>();
                            cfg.AutoMap(CultureInfo.InvariantCulture);

                            PropertyInfo[] properties = typeof(Resources.InterProcess_Resources.CsvModbusSlaveFile).GetProperties();
                            foreach (PropertyInfo property in properties)
                            {
                                if (csvList.All(foo => property.GetValue(foo) == null))
                                {
                                    cfg.Map(typeof(Resources.InterProcess_Resources.CsvModbusSlaveFile), property)
                                        .Ignore();
                                }
                            }
                            csvWriter.Context.RegisterClassMap(cfg);
                            csvWriter.WriteRecords(csvList);
                        }
                    }
                }

                Utilities.WriteLog("Created Modbus Slave item file");
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + ex);
                return true;
            }


            return true;
        }

        /// <summary>
        /// Writes the sample item configuration file line by line
        /// </summary>
        private bool CreateConfigFileOld(String filepath)
        {
            try
            {
                using (StreamWriter sw = System.IO.File.CreateText(filepath))
                {
                    sw.WriteLine("Source ItemID,Name,OPC Expert UA Server Item ID,Address,Length,Backend Interface,Data Type,DemoMode,Scan Rate");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Coils Example,Coils->Coils Example_1,1,1,Coils,Bool,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Discretes Input Example,Discretes Input->Discretes Input Example_1,1,1,Discretes Input,Bool,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Holding Registers Example,Holding Registers->Holding Registers Example_1,1,1,Holding Registers,Short,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Input Registers Example,Input Registers->Input Registers Example_1,1,2,Input Registers,Int32,false,1000");
                }
                Utilities.WriteLog("Created Modbus Slave item file");
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + ex);
            }

            return true;
        }

        /// <summary>
        /// Creates a list of Modbus diagnostic items and starts a timer
        /// </summary>
        private void CreateDiagnosticItems()
        {
            try
            {
                Children.Add("OPC Expert Modbus Slave Diagnostic Item", this.ModbusDiagnosticItems);
                _diagnosticTimer = new System.Threading.Timer(DiagnosticTimerCallback, null, 0, 1000);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + ex);
            }
        }

        /// <summary>
        /// Timer callback for pushing diagnostic timer updates to it's respecting ModbusItem
        /// </summary>
        /// <param name="sender"></param>
        private void DiagnosticTimerCallback(object sender)
        {
            DateTime currentTime = DateTime.Now;

            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatSecond] as ModbusMasterItem).Properties.Value = (short)currentTime.Second;
            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatSecond] as ModbusMasterItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatMinute] as ModbusMasterItem).Properties.Value = (short)currentTime.Minute;
            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatMinute] as ModbusMasterItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatHour] as ModbusMasterItem).Properties.Value = (short)currentTime.Hour;
            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatHour] as ModbusMasterItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatDateTime] as ModbusMasterItem).Properties.Value = int.Parse(currentTime.ToString("yyMMdd"));
            (ModbusDiagnosticItems.Children[masterDiagnosticHeartbeatDateTime] as ModbusMasterItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[masterDiagnosticLastPollTime] as ModbusMasterItem).Properties.Value = long.Parse(currentTime.ToString("yyMMddHHmm"));
            (ModbusDiagnosticItems.Children[masterDiagnosticLastPollTime] as ModbusMasterItem).Properties.PendingPropertyUpdate = true;
        }

        #region delimiter identification

        /// <summary>
        /// Read the next lines in a given filestream and attemyp to find a valid delimiter.
        /// </summary>
        /// <param name="reader">Data stream reader maanage for proper positioning</param>
        /// <returns>The delimterfound</returns>
        private static string DetectDelimiter(StreamReader reader)
        {
            var possibleDelimiters = new List<string> { ",", "-", "\t", ";", "|", "." };
            reader.BaseStream.Position = 0;
            var headerStr = reader.ReadLine();
            // Rewinding the base stream alone is not enough, because StreamReader has buffered
            // ahead; DiscardBufferedData makes the next read start again from the header.
            reader.BaseStream.Position = 0;
            reader.DiscardBufferedData();

            foreach (string del in possibleDelimiters)
            {
                if (headerStr.Contains(del))
                {
                    return del;
                }
            }

            throw new FormatException("Cannot find a valid delimiter, OPC Expert reconizes the following as vaild delimiters: \",\", \";\", \"\\t\", \"|\", \".\", \"-\"");
        }
        /// <summary>
        /// Returns "-&gt;" when the text contains it and "," otherwise.
        /// </summary>
        private static string DetectDelimiter(string reader)
        {
            var possibleDelimiters = new List<string> { "->" };
            foreach (string del in possibleDelimiters) if (reader.Contains(del)) return del;
            return ",";
        }

        #endregion delimiter identification

        /// <summary>
        /// Works in two phases. First the whole file is parsed into records; a parse failure logs
        /// the error and returns before touching the tree or the lookup. Then each row is validated
        /// and turned into an item inside its own try block, so one bad row is logged and skipped
        /// without stopping the rest. The path lookup is rebuilt at the end.
        /// </summary>
        private void ReadCSVConfig(string filename)
        {
            Utilities.WriteLog("Entering ReadCSVConfig");

            var opcItems = new List<Resources.InterProcess_Resources.CsvModbusSlaveFile>();

            try
            {
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (FileStream UserFile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader FileReader = new StreamReader(UserFile, Encoding.UTF8, true))
                {
                    // The reader only detects a byte-order mark once something is read, so
                    // CurrentEncoding is meaningful only after this Peek.
                    FileReader.Peek();//Cannot get the encoding till you read the BOM
                    Encoding dataEncoding = FileReader.CurrentEncoding;
                    string detectedDelimiter = DetectDelimiter(FileReader);

                    CsvConfiguration cfg = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        PrepareHeaderForMatch = args => args.Header.ToLower().Trim('\"'),
                        Delimiter = detectedDelimiter,
                        TrimOptions = TrimOptions.InsideQuotes,
                        WhiteSpaceChars = new[] { '=' },
                        NewLine = "\r\n",
                        MissingFieldFound = null,
                        HasHeaderRecord = true,
                        BadDataFound = null
                    };

                    using (CsvReader csv = new CsvReader(FileReader, cfg))
                    {
                        opcItems = csv.GetRecords<Resources.InterProcess_Resources.CsvModbusSlaveFile>().ToList();
                    }
                }

                Utilities.WriteLog("Read line data from " + System.IO.Path.GetFileName(filename) + " and found " + opcItems.Count().ToString() + " rows");
            }
            catch (Exception ex)
            {
                Utilities.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());

                return;
            }

            #region items
            if (opcItems.Any())
            {
                // Rows without a SourceComputer use the location set by the last row that had one,
                // or this default, so row order decides which slave an item talks to.
                string currentMasterLocation = "127.0.0.1:502";
                foreach (Resources.InterProcess_Resources.CsvModbusSlaveFile item in opcItems)
                {
                    List<int> addresses = new List<int>();
                    ModbusMasterItem.BackendInterfaceType readWriteEntity = ModbusMasterItem.BackendInterfaceType.Unknown;
                    string newItemName = "";
                    string newItemID = "";
                    string newMasterItemClass = "";
                    List<ModbusMasterBranch> ItemBranches = new List<ModbusMasterBranch>();
                    try
                    {
                        #region master
                        if (item.SourceComputer != null)
                        {
                            if(IPAddress.TryParse(item.SourceComputer, out IPAddress t1))
                            {
                                // The port is fixed at 502, and a client is created only for a
                                // location not seen on the previous row and not yet in
                                // MasterDictionary.
                                newMasterItemClass = t1?.ToString() + ":502";
                                if (newMasterItemClass != currentMasterLocation && !MasterDictionary.ContainsKey(newMasterItemClass))
                                    CreateSlaveConnection(t1.ToString(), 502);

                                currentMasterLocation = newMasterItemClass;
                            }
                            else
                            {
                                // A host name is resolved through EComputer, and its first address
                                // with port 502 becomes the location; no client is created on this
                                // path.
                                var localcomputer = new EComputer((Resources.Resource)null, item.SourceComputer);
                                if (localcomputer.IPAddresses.Count() >0)
                                {
                                    var chik = localcomputer.IPAddresses[0]?.ToString() + ":502";
                                    currentMasterLocation = chik;
                                }
                            }
                        }
                        #endregion master
                        #region Interface Type

                        // An explicit backend column wins. Otherwise the area is derived from the
                        // permission and type: bit types map to discrete inputs or coils, and
                        // other types to input or holding registers. The type names are compared
                        // as given, so "bool" counts as a bit type but "Bool" does not.
                        if (item.BackendInterface != null)
                            readWriteEntity = GetBackendType(item.BackendInterface);
                        else if (item.Permissions != null)
                        {
                            bool isDiscrete = true;
                            switch (item.ItemType)
                            {
                                case "bool":
                                case "system.bool":
                                case "boolean":
                                case "system.boolean":
                                case "bit":
                                case "system.bit":
                                    // isDiscrete is false for the bit types listed above and true
                                    // for everything else; the branches below rely on that
                                    // meaning.
                                    isDiscrete = false;
                                    break;
                                default:
                                    isDiscrete = true;
                                    break;
                            }


                            if (item.Permissions.ToLower() == "r" || item.Permissions.ToLower() == "read")
                            {
                                if (!isDiscrete)
                                    readWriteEntity = ModbusMasterItem.BackendInterfaceType.DiscretesInput;
                                else
                                    readWriteEntity = ModbusMasterItem.BackendInterfaceType.InputRegisters;

                            }
                            else if (item.Permissions.ToLower() == "w" || item.Permissions.ToLower() == "rw" || item.Permissions.Contains("write"))
                            {
                                if (!isDiscrete)
                                    readWriteEntity = ModbusMasterItem.BackendInterfaceType.Coils;
                                else
                                    readWriteEntity = ModbusMasterItem.BackendInterfaceType.HoldingRegisters;
                            }
                            else
                            {
                                Utilities.WriteError("Could not process item due to invalid read/write permission definition");
                                continue;
                            }
                        }
                        else
                        {
                            Utilities.WriteError("Could not process item due to missing backend type");
                            continue;
                        }
                        #endregion interface type
                        #region duplication check

                        // Only root-level children are checked, so a row whose ID sits inside a
                        // branch passes here and fails later when it is added to that branch.
                        if (Children.ContainsKey(item.ItemID))
                        {
                            continue;
                        }

                        #endregion duplication check
                        #region naming
                        //select item ID
                        if (item.ItemID != null)
                        {
                            newItemID = item.ItemID;
                            // Missing branches are created as a side effect here, before addresses
                            // are validated, so a row rejected below still leaves its branches in
                            // the tree.
                            ItemBranches = GetModbusBranches(newItemID);
                        }
                        else
                        {
                            Utilities.WriteError("Could not process item due to missing ItemID");
                            continue;
                        }

                        #endregion naming
                        #region addressing
                        //generate item's address
                        if (item.AddressRange != null)
                        {
                            // A failed parse leaves newAddress at 0, so non-numeric text is
                            // accepted as address 0, while 65535 and above are rejected.
                            int.TryParse(item.AddressRange, out int newAddress);
                            if (newAddress < 65535) addresses.Add(newAddress);
                        }

                        if (!addresses.Any())
                        {
                            Utilities.WriteError(String.Format("Could not build item {0} due to missing or misinputed modbus address", item.ItemID));
                            continue;
                        }
                        //dynamically expand address range
                        if (item.Length != null)
                        {
                            // Length expands the start address into consecutive addresses: address
                            // 10 with length 3 gives [10,11,12]. Unlike GetAddressRangeFromType
                            // there is no clamp at 65535, and a present but unparsable Length
                            // leaves a single address.
                            if (int.TryParse(item.Length, out int value) && value > 1)
                            {
                                for (int i = 1; i < value; i++)//go through the address enough times to fit the expected length
                                {
                                    addresses.Add(addresses.Last() + 1);
                                }
                            }
                        }
                        else if (item.ItemType != null)
                        {
                            // Type-based sizing applies only when the Length column is absent
                            // altogether.
                            addresses = GetAddressRangeFromType(item.ItemType, addresses[0]);
                        }
                        #endregion addressing
                        #region name

                        if (item.Name != null)
                            newItemName = item.Name;
                        else
                            newItemName = newItemID;

                        #endregion name

                        //generate new instance
                        ModbusMasterItem tInstance = new ModbusMasterItem(
                                                                        this,
                                                                        currentMasterLocation,
                                                                        newItemID,
                                                                        newItemName,
                                                                        addresses,
                                                                        readWriteEntity
                                                                        );

                        #region Type Discard
                        // Without an explicit type, bit areas prefer string values and register
                        // areas prefer Int16.
                        if (item.ItemType != null)
                            tInstance.SetType(item.ItemType);
                        else if (tInstance.BackendInterface == ModbusMasterItem.BackendInterfaceType.Coils || tInstance.BackendInterface == ModbusMasterItem.BackendInterfaceType.DiscretesInput)
                            tInstance.PreferedItemType = typeof(string);
                        else
                            tInstance.PreferedItemType = typeof(Int16);
                        #endregion type discard

                        // A configured initial value is written to the slave while the file loads;
                        // if that fails, or no initial value is given, the item is filled from a
                        // read of its address range instead.
                        if (item.InitialValue != null)
                        {
                            try
                            {
                                ParseValueIntoItem(ref tInstance, item.InitialValue);
                            }
                            catch (Exception)
                            {
                                Utilities.WriteError("Unable to parse the given initial value for " + tInstance.Name);
                                tInstance.SetValue(GetVauleRange(tInstance.SlaveKey, tInstance.Addresses, tInstance.BackendInterface));
                            }
                        }
                        else
                        {
                            tInstance.SetValue(GetVauleRange(tInstance.SlaveKey, tInstance.Addresses, tInstance.BackendInterface));
                        }

                        #region scanrate

                        // Rows without a parsable scan rate keep the value left by earlier rows.
                        if (item.ScanRate != null 
                            && int.TryParse(item.ScanRate, out int itemScanRate))
                                    if (itemScanRate < 100)
                                        ScanRate = 100;
                                    else
                                        ScanRate = itemScanRate;
                        
                        #endregion scanrate
                        
                        #region demomode

                        if (item.DemoMode != null
                                    && (item.DemoMode.ToLower() == "true" || item.DemoMode.ToLower() == "1"))
                            DEMOMODE = true;

                        #endregion demomode

                        int scanrateToUse = ScanRate;

                        // The item goes under the deepest branch of its path, or directly into the
                        // root children when the ID has no "->" segments.
                        if (ItemBranches != null && ItemBranches.Count() > 0)
                        {
                            ItemBranches.Last().Children.Add(newItemID, tInstance);
                        }
                        else
                        {
                            Children[newItemID] = tInstance;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utilities.WriteError("Unable to process given modbus item. " + Environment.NewLine + "Exception: " + ex);
                    }
                }
            }
            #endregion items

            // Runs even when no rows were read; existing lookup entries are kept and only new IDs
            // are added.
            AddAllChildrenToLookUp(Children.Values.ToList(), new List<IDeviceChild>());
            Utilities.WriteLog("Loading item addresses from file configeration compleated");

            Utilities.WriteLog("Leaving ReadCSVConfig");
        }

        /// <summary>
        /// Gets a list of Item's Backened Branches based off the given seperator and the itemID declared within the config file
        /// </summary>
        /// <param name="itemID">The item identifier</param>
        /// <returns></returns>
        private List<ModbusMasterBranch> GetModbusBranches(string itemID)
        {
            if (Children == null || itemID.ToLower() == "n\a" || itemID.ToLower() == "" || itemID == "<root>")
                return new List<ModbusMasterBranch>();

            List<ModbusMasterBranch> _branches = new List<ModbusMasterBranch>();
            List<string> Branchstrings = new List<string>();
            //split on the "->" only if it is not contained within a string identifier
            Branchstrings = Regex.Split(itemID, "->(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))").ToList();
            // A single segment means the item has no branches and belongs at root level.
            if (Branchstrings.Count() <= 1)
                return _branches;

            if (Branchstrings != null && itemID != "\"\"")
            {
                ModbusMasterBranch temp = null;
                temp = (ModbusMasterBranch)Children.Values.FirstOrDefault(b => b.Type == ChildType.Branch && b.Name == Branchstrings[0]);
                if (temp == null)
                {
                    temp = new ModbusMasterBranch(this, Branchstrings[0], Branchstrings[0]);
                    Children.Add(temp.Name, temp);
                }

                _branches.Add(temp);
                Branchstrings.RemoveAt(0);
                // The bound stops one short of the remaining segments, so the final segment is
                // never turned into a branch.
                for (int i = 0; i < Branchstrings.Count() - 1; i++)
                {
                    var t2 = (ModbusMasterBranch)temp.Children.Values.FirstOrDefault(b => b.Type == ChildType.Branch && b.Name == Branchstrings[i]);

                    if (t2 == null)
                    {
                        t2 = new ModbusMasterBranch(this, temp.ItemID + "->" + Branchstrings[i], Branchstrings[i]);
                        temp.Children.Add(t2.Name, t2);
                    }

                    temp = t2;
                    _branches.Add(t2);
                }
            }

            return _branches;
        }


        /// <summary>
        /// Each Name attribute lists the header spellings accepted for a column, and Optional
        /// leaves the property null when none of them is present.
        /// </summary>
        public class CsvModbusFile
        {
            [Optional]
            [Name("Backend Interface")]
            public string BackendInterface { get; set; }

            [Optional]
            [Name("Address Range", "Start Address", "Address")]
            public string AddressRange { get; set; }

            [Optional]
            [Name("Length")]
            public string Length { get; set; }

            [Optional]
            [Name("Item ID", "ItemID", "Modbus ItemID")]
            public string ItemID { get; set; }

            [Optional]
            [Name("Name")]
            public string Name { get; set; }

            [Optional]
            [Name("Item Type", "Data Type")]
            public string ItemType { get; set; }

            [Optional]
            [Name("Initial Value")]
            public string InitialValue { get; set; }

            [Optional]
            [Name("Source ItemID")]
            public string SourceItemID { get; set; }

            [Optional]
            [Name("Permission", "Client Access")]
            public string Permissions { get; set; }

            [Optional]
            [Name("Scan Rate", "ScanRate")]
            public string ScanRate { get; set; }

            [Optional]
            [Name("DemoMode", "Demo Mode")]
            public string DemoMode { get; set; }
        }

        /// <summary>
        /// Purge the port
        /// </summary>
        /// <param name="port"></param>
        private void KillPortOccupant(Int32 port)
        {
            List<PRC> processList = GetAllProcesses();
            if (processList.Any(p => p.Port == port))
            {
                try
                {
                    Utilities.WriteLog("Killing processes on port " + port.ToString());
                    Process.GetProcessById(processList.First(p => p.Port == port).PID).Kill();
                    Utilities.WriteLog("Killing processes on port " + port.ToString());
                }
                catch (Exception ex)
                {
                    Utilities.WriteError("Unable to kill processes on port " + port.ToString() + Environment.NewLine + "Exception" + ex.Message);
                }
            }
            else
            {
                Utilities.WriteLog("No process to kill!");
            }
        }

        /// <summary>
        /// Runs netstat with all connections, numeric addresses and owning process IDs, reads its
        /// whole output, and throws if the exit code is nonzero. The column header row is skipped,
        /// and so is every line of two tokens or fewer. From the rest it takes the protocol, the
        /// port after the last ':' of the local address, and the PID from the last token.
        /// </summary>
        private List<PRC> GetAllProcesses()
        {
            var pStartInfo = new ProcessStartInfo();
            pStartInfo.FileName = "netstat.exe";
            pStartInfo.Arguments = "-a -n -o";
            pStartInfo.WindowStyle = ProcessWindowStyle.Maximized;
            pStartInfo.UseShellExecute = false;
            pStartInfo.RedirectStandardInput = true;
            pStartInfo.RedirectStandardOutput = true;
            pStartInfo.RedirectStandardError = true;

            var process = new Process() { StartInfo = pStartInfo };
            process.Start();

            var soStream = process.StandardOutput;

            var output = soStream.ReadToEnd();

            if (process.ExitCode != 0)
                throw new Exception("somethign broke");

            var result = new List<PRC>();

            var lines = Regex.Split(output, "\r\n");
            foreach (var line in lines)
            {
                if (line.Trim().StartsWith("Proto"))
                    continue;
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var len = parts.Length;
                if (len > 2)
                    result.Add(new PRC      //Skip blank and short lines  
                    {
                        Protocol = parts[0],
                        Port = int.Parse(parts[1].Split(new[] { ':' }).Last()),
                        PID = int.Parse(parts[len - 1])
                    });
            }

            return result;
        }

        public class PRC
        {
            public int PID { get; set; }
            public int Port { get; set; }
            public string Protocol { get; set; }
        }

        /// <summary>
        /// Logs the build timestamp of the Plugin DLL in UTC
        /// </summary>
        private void CheckBuildDate()
        {
            try
            {
                Utilities.WriteLog("Assembly build timestamp is {0} (UTC)", Utilities.GetLinkerTime(Assembly.GetExecutingAssembly()).ToUniversalTime().ToString());
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Retrieves the directory of the currently executing file
        /// </summary>
        /// <returns>The directory path</returns>
        private static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        /// <summary>
        /// Lower-cases the text and tries the full-name map before the letter map; an unknown name
        /// returns Unknown, and the row is still built with that backend.
        /// </summary>
        private ModbusMasterItem.BackendInterfaceType GetBackendType(string type)
        {
            type = type.ToLower();
            if (ModbusMasterItem.Mappings.ContainsKey(type))
                return ModbusMasterItem.Mappings[type];
            else if (ModbusMasterItem.LetterMappings.ContainsKey(type))
                return ModbusMasterItem.LetterMappings[type];
            return ModbusMasterItem.BackendInterfaceType.Unknown;
        }

        /// <summary>
        /// Check that OPC Expert UA Server is running and available?
        /// </summary>
        /// <returns></returns>
        private bool CheckOPCExpertUAServer()
        {
            return true;
        }

        /// <summary>
        /// Event method to capture when an OPC Clients uses NewAlias to subscibe to changes
        /// Additionally, this is called whenever an item has been modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SubscriptionUpdate":

                        List<Resources.EItem> SubscriptionUpdates = sender as List<Resources.EItem>;
                        if (SubscriptionUpdates != null)
                        {
                            foreach (var update in SubscriptionUpdates)
                            {
                                string paths = ((Resources.Resource)update).BrowsePath;
                                if (ChildrenHierarychy.TryGetValue(paths, out List<IDeviceChild> childrenRef))
                                {
                                    foreach (var child in childrenRef)
                                    {
                                        if (child is ModbusMasterItem modbusItem)
                                        {
                                            //need to cone over the properties to the reference item
                                            modbusItem.SetProperties(update.Properties);
                                            ParseValueIntoItem(ref modbusItem, update.Properties.Value.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        #region File Watch
        private static FileSystemWatcher ConfigFileWatcher;

        /// <summary>
        /// Event handler for detecting a change in the configuration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            ConfigFileWatcher.EnableRaisingEvents = false;
            Debugging.LogTrace.WriteInfo("Detected a write has been performed in the configuration file");
            Debugging.LogTrace.WriteInfo("Configuration file has been modified");

            try
            {
                if (!RunningInsideExpert())
                    Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("Encountered an error refreshing the configuration file: " + ex.ToString());
            }


            ConfigFileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Check if OPC Expert is the parent process of this plugin.
        /// </summary>
        /// <returns></returns>
        private bool RunningInsideExpert()
        {
            try
            {
                if (Process.GetCurrentProcess().ProcessName == "OPC Expert")
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion File Watch

        /// <summary>
        /// A wrapper method for accuratly converting to utilizing the EasyModbus converter. This only works when thre
        /// registers are an equal number of bytes. For example, a register containing 1, 2, or 4 will work, but 
        /// an odd numbered byte collection will not. (I think)
        /// </summary>
        /// <param name="registers"></param>
        /// <returns></returns>
        private Object GetRegistersValue(Int32[] registers)
        {
            try
            {
                switch (registers.Length)
                {
                    case 1:
                        return (short)registers[0];
                    case 2:
                        return ModbusClient.ConvertRegistersToInt(registers);
                    case 4:
                        return ModbusClient.ConvertRegistersToLong(registers);
                    default:
                        if (registers.Length > 0)
                        {
                            return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
                        }
                        else
                        {
                            Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine + "Cause: An odd number of addresses have been given to this item, while OPC Expert was expecting an even number of addresses" + Environment.NewLine + "Suggested Action: Make sure either to seperate given addresses to indiviual items or have an even number of addresses");
                            return null;
                        }
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine + "Cause: " + ex);
            }
            return null;
        }

        private void CoilsChangedRecursion(Int32 coil, Int32 numberOfCoil, IDeviceChild branch)
        {
        }
        /// <summary>
        /// Ensures a "Pages" subfolder exists under the given directory, creating any missing
        /// parent folders, and returns its path.
        /// </summary>
        private string GetPagesDirectory(string directory)
        {
            directory = Path.Combine(directory, "Pages");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        #endregion Implementation

        #endregion Public

        #endregion Function

        #region Not Implemented

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
        }
        public void WriteXml(XmlWriter writer)
        {

        }
        #endregion Not Implemented
    }
}
