#region Directives 
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Xml;
using System.Text;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using System.Diagnostics;

using Opc.Ua;

using CsvHelper;
using CsvHelper.Configuration;

using PlugIn;
using EasyModbus;
using Resources;
using CommonInterfaces;

using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using ItemContainer = PlugIn.ItemContainer;
#endregion

namespace OPC_Expert_Modbus_Plugin_Server
{
    /// <summary>
    /// Acts as the plug-in's single device. It owns the EasyModbus slave engine, the tree of
    /// ModbusBranch and ModbusItem nodes built from the CSV file, and the session with the local
    /// datapool. The public members answer the host's IDevice calls for browsing, lookup, reading,
    /// writing and subscriptions. The private members keep the engine's four data tables and the
    /// linked datapool items in step.
    /// </summary>
    public class ModbusDevice : IDevice, IXmlSerializable
    {
        #region Properties

        public Guid UniqueID { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "OPC Expert Modbus Slave Server";

        /// <summary>
        /// Separator passed to the path translation in CreateReferenceBranch. GetModbusBranches
        /// splits CSV ItemIDs on the same "-&gt;" text, but it has that text written into its
        /// regular expression rather than reading this property.
        /// </summary>
        public string PathSeparator { get; set; } = "->";

        /// <summary>
        /// Device-wide update rate in milliseconds. ReadCSVConfig overwrites it for every row with
        /// a parsable Scan Rate and raises values below 100 to 100. The last such row therefore
        /// wins, and its rate is also the one passed when that row's source items are subscribed.
        /// </summary>
        public int ScanRate { get; internal set; } = 1000;

        /// <summary>
        /// Demo flag read from the DemoMode column, where "true" or "1" in any case turns it on; no
        /// code here turns it back off. When it is set, Initialize switches the engine into demo
        /// mode and detaches OnPropertyChanged, and WriteItems copies written values into the
        /// engine's demo fields.
        /// </summary>
        private bool DEMOMODE = false;

        /// <summary>
        /// Guards the datapool session. DatapoolCheck and the loop in DatapoolCheckThread both hold
        /// it while they connect or rediscover endpoints. A caller checking the connection
        /// therefore waits for an attempt already under way instead of starting a second one.
        /// </summary>
        private object datapool_lock = new object();

        public Dictionary<string, string> ConfigurationSettings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Top level of the device tree, keyed by ItemID for items and by Name for branches (for
        /// top-level branches the two are equal). Items whose ItemID contains no "-&gt;" land here
        /// directly; all others sit inside the branches that GetModbusBranches creates. Browse
        /// returns these values, the ID lookups search here and one level down, and the change
        /// handlers recurse from here.
        /// </summary>
        private Dictionary<string, IDeviceChild> Children = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Subscriptions keyed by update rate in milliseconds, so at most one subscription exists
        /// per rate. AddSubscription reuses the entry for a rate, and RemoveSubscription deletes it
        /// by the same key.
        /// </summary>
        private Dictionary<uint, DeviceSubscription> DeviceSubscriptions { get; set; } = new Dictionary<uint, DeviceSubscription>();

        /// <summary>
        /// Maps the BrowsePath of each datapool item to the time it was last subscribed
        /// successfully. SubscribeToEItems sets entries and UnsubscribeToEItems removes them.
        /// </summary>
        public Dictionary<string, DateTime> EItemSubscriptionTimestamps { get; set; } = new Dictionary<string, DateTime>();

        /// <summary>
        /// Routing table from a datapool item's BrowsePath to the ModbusItems that use it as their
        /// source. One source may feed several items, and ReadCSVConfig keeps each ItemID at most
        /// once per path. OnPropertyChanged looks up an incoming update's path here to find which
        /// items to write into the engine.
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ChildrenHierarychy { get; set; } = new Dictionary<string, List<IDeviceChild>>();
        /// <summary>
        /// Consulted by the ID lookups for a child's browse path; a child with no entry here is
        /// returned with BrowsePath unset.
        /// </summary>
        private Dictionary<string, List<IDeviceChild>> ItemPathLookUp { get; set; } = new Dictionary<string, List<IDeviceChild>>();

        /// <summary>
        /// File name only. Initialize and Browse combine it with ServiceDirectory, and the file
        /// watcher filters on this name.
        /// </summary>
        private string ItemCSVFileName { get; set; } = "OPC Expert Modbus Slave items.csv";

        /// <summary>
        /// Static folder name that GetPluginPath appends to the plug-in's base directory. It
        /// therefore names the service directory that holds both the CSV file and the Logs folder.
        /// </summary>
        private static string LogDirectory { get; set; } = "OPC Expert Modbus Slave Server";

        #endregion

        #region Class Constructors

        /// <summary>
        /// Does no setup; all of it happens in Initialize. ServiceDirectory, ServerEngine and
        /// LocalDataPool stay null until then, so calling Browse, Connect, Disconnect or any value
        /// parse first throws on them.
        /// </summary>
        public ModbusDevice()
        {

        }

        #endregion

        #region Device Initialization Methods

        /// <summary>
        /// Creates a connection to the OPC Expert instance running on localhost and loads other neccessary tools for the plugin
        /// </summary>
        public bool Initialize()
        {
            // The steps run in a fixed order: datapool session, service directory and logging,
            // engine, and only then the CSV. Reading rows needs both the engine arrays for initial
            // values and the datapool for item references. Any exception logs the port and returns
            // false, leaving in place whatever was already set up, such as the attached event
            // handler.
            try
            {
                // Opens the datapool client for this machine name. LocalComputer is taken from it
                // and is used later if a Datapool reference branch has to be created.
                LocalDataPool = Resources.InterProcess.UAServerHelper.CreateDatapool(Environment.MachineName); //Connect to the datapool
                LocalComputer = LocalDataPool.Computer; //Get Local Computer Item
                // Attached before the connection is checked so no subscription update is missed;
                // OnPropertyChanged is what copies source values into the engine.
                LocalDataPool.PropertyChanged += OnPropertyChanged;

                if (!LocalDataPool.Connected)
                {
                    // If the first connection failed, the reconnect thread is started and Join
                    // blocks here until its loop reaches a connected session. The loop retries
                    // every five seconds with no limit, so Initialize does not return while the
                    // datapool stays unreachable. If the thread could not be started the field is
                    // null and the Join is skipped.
                    StartDatapoolReconnect();
                    _ReconnectToDataPool?.Join();
                }

                LocalDataPool.RunStartSequence = true;

                // A ServiceDirectory that is already set is kept; otherwise GetPluginPath derives
                // it from the assembly location. Both the CSV path and the Logs folder below
                // depend on it.
                if (string.IsNullOrEmpty(ServiceDirectory))
                {
                    ServiceDirectory = GetPluginPath();
                }

                string csvpath = Path.Combine(ServiceDirectory, ItemCSVFileName);

                Utilities.InitializeLogTracker(Path.Combine(ServiceDirectory, "Logs"), Name);

                CheckBuildDate();

                string OPCExpertNETFrameworkVersion = "";
                // CheckNetFrameworkVersion fills the string through ref with a message. A mismatch
                // is only logged, and initialization carries on.
                NetFrameworkMatch = Interfaces.CheckNetFrameworkVersion(ref OPCExpertNETFrameworkVersion);
                if(!NetFrameworkMatch)
                {
                    Utilities.WriteError(OPCExpertNETFrameworkVersion);
                }

                ServerEngine = new ModbusServer();
                // 502 is the standard Modbus TCP port. It is set before the events are wired and
                // before KillPortOccupantOld reads it.
                ServerEngine.Port = 502; //Set the port for the modbus slave engine (default is 502)

                // Only coil and holding-register changes are wired because those are the two
                // tables a Modbus client can write. Discrete inputs and input registers are
                // read-only on the wire and change only through this code.
                ServerEngine.CoilsChanged += new ModbusServer.CoilsChangedHandler(CoilsChanged);
                ServerEngine.HoldingRegistersChanged += new ModbusServer.HoldingRegistersChangedHandler(HoldingRegistersChanged);
                
                // Ends the first process found holding the port before Listen binds it. Errors
                // from the netstat scan are not caught inside that call, so they land in the catch
                // below and make Initialize return false.
                KillPortOccupantOld(ServerEngine.Port);

                ServerEngine.Listen(); //Open Port

                Utilities.WriteLog($"Started server and conected to port {ServerEngine.Port}");


                // A missing CSV is first written with example rows by CreateConfigFile and then
                // read like any other file, so a first start yields example items for each Modbus
                // table.
                if (!File.Exists(csvpath))
                {
                    if (CreateConfigFile(csvpath)) ReadCSVConfig(csvpath);
                    else DEMOMODE = true;
                }
                else
                    ReadCSVConfig(csvpath);

                //Start the config file monitor
                ConfigFileWatcher = new FileSystemWatcher();
                Utilities.WriteLog("Setting up monitoring of the configuration file...");

                // Changed and Deleted share one handler. Path and Filter limit the watch to the
                // CSV itself, and NotifyFilter limits Changed to last-write updates.
                // EnableRaisingEvents is set last so no event fires before the watcher is fully
                // configured.
                ConfigFileWatcher.Changed += ConfigFileWatcher_Changed;
                ConfigFileWatcher.Deleted += ConfigFileWatcher_Changed;
                ConfigFileWatcher.Path = Path.GetDirectoryName(csvpath);
                ConfigFileWatcher.Filter = Path.GetFileName(csvpath);
                ConfigFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                ConfigFileWatcher.EnableRaisingEvents = true;

                if (DEMOMODE)
                {
                    // In demo mode the engine is switched into its demo mode and OnPropertyChanged
                    // is detached, so datapool updates no longer overwrite the engine tables.
                    ServerEngine.SetDemoMode(DEMOMODE);
                    LocalDataPool.PropertyChanged -= OnPropertyChanged;
                }

                Utilities.WriteLog("Done setting up monitoring of the configuration file...");
                
            }
            catch (Exception e)
            {
                // ServerEngine is still null if the failure came before the engine was created.
                // The null-conditional then leaves the port blank in the message instead of
                // throwing inside the handler.
                Utilities.WriteError($"Failed to connect to port {ServerEngine?.Port}: {e}");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Adds each given child to the top level under its ItemID. An ItemID that is already
        /// present keeps its existing entry, and only the given nodes are added, not their
        /// descendants. An exception, such as one from a null child, is logged and stops the
        /// remaining children.
        /// </summary>
        public void AddAllChildrenToLookUp(List<IDeviceChild> children)
        {
            try
            {
                foreach (IDeviceChild child in children)
                {
                    if (!Children.ContainsKey(child.ItemID))
                        Children.Add(child.ItemID, child);
                }

            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Gets/Sets already existing subscription, or creates a new subscription
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="active"></param>
        /// <param name="updateRate"></param>
        /// <returns></returns>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DeviceSubscription subscription;
            // Lookup is by update rate only. A second request at 1000 ms returns the subscription
            // made by the first and keeps the first request's name. The rate is passed by ref but
            // is not changed here.
            DeviceSubscriptions.TryGetValue((uint)updateRate, out subscription);

            if (subscription == null)
            {
                // A new subscription gets DataRequested wired before it is stored, so the handler
                // is attached once per rate.
                subscription = new ModbusDeviceSubscription(this, sName, updateRate);
                (subscription as ModbusDeviceSubscription).DataRequested += Subscription_DataRequested;  //Add slave callback method for when the subscription needs to update from data pool;

                DeviceSubscriptions.Add((uint)updateRate, subscription);
            }

            // An inactive request leaves an existing subscription in whatever enabled state it
            // already has; only active requests call Enable(true).
            if (active)
            {
                subscription.Enable(true);
            }

            return subscription;
        }

        public void AllSessionsClosed()
        {

        }

        #endregion

        #region "Browse"
        /// <summary>
        /// Builds the hierachy of the namespace up to the OPC Expert Datapool branch. Any items on the server will need to be built at this point
        /// </summary>
        /// <returns>List of IDevice that are the root object of the plugin server</returns>
        public List<IDeviceChild> Browse()
        {
            // Each browse reads the CSV again. ReadCSVConfig skips rows whose ItemID already
            // exists in the tree, so repeated browsing only adds rows appended since. The result
            // lists the top level only, not nested items.
            string csvpath = Path.Combine(ServiceDirectory, ItemCSVFileName);

            if (!File.Exists(csvpath))
            {
                CreateConfigFile(csvpath);
                ReadCSVConfig(csvpath);
            }
            else
                ReadCSVConfig(csvpath);


            return Children.Values.ToList();
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            // Returns one level of the given node's children; deeper levels need further calls
            // with those nodes.
            return nodetobrowse.Children.Values.ToList();
        }

        #endregion

        /// <summary>
        /// Checks the global min and maximum update rate for the device. This value is used when the user is creating a new subscription.
        /// If any item on the device has an invalid scan rate due to the users setup, they will need to change it manually error will be thrown in logs.
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public bool CheckUpdateRate(ref int rate)
        {
            // Never rejects a rate. Values under 100 ms are raised to 100, so 50 becomes 100 while
            // 2500 is left as is, and the method returns true either way.
            if (rate < 100)
                rate = 100;
            return true;
        }

        #region "Subscriptions"

        /// <summary>
        /// Writes each changed item's current value back into the engine through ParseValueIntoItem
        /// so the engine tables match the items. Each entry must be a ModbusItem whose
        /// Properties.Value is set, because the cast result and the value are used without a null
        /// check.
        /// </summary>
        public void Subscription_UpdateSlave(object sender, List<IDeviceItem> ChangedItems)
        {
            //Write the values into the slave engine
            for (int i = 0; i < ChangedItems.Count; i++)
            {
                ModbusItem modbusItem = ChangedItems[i] as ModbusItem;
                ParseValueIntoItem(ref modbusItem, modbusItem.Properties.Value.ToString());
            }
        }


        #endregion

        #region Device Methods

        public bool Connect()
        {
            // Only starts the reconnect thread and does not wait for it. Connected is set to true
            // whatever the datapool state is, so the flag describes this device, and
            // RemoveSubscription relies on it.
            if (!LocalDataPool.Connected)
            {
                StartDatapoolReconnect();
            }
            Connected = true;

            return Connected;
        }

        public void Disconnect()
        {
            // Closes the engine's listening port; subscriptions and the item tree stay as they
            // are, and Connect does not reopen the port.
            ServerEngine.StopListening();
            Utilities.WriteLog($"Stopped listining to port {ServerEngine.Port}");
            Connected = false;
        }

        public ChildReference GetChildByID(string Identifier, bool isitem)
        {
            // Searches only the top level; the isitem flag is not consulted. An unknown ID returns
            // an empty reference rather than null, so callers must test TheChild.
            ChildReference reference = new ChildReference();

            IDeviceChild child;
            if (Children.TryGetValue(Identifier, out child))
            {
                reference.TheChild = child;
            }

            if (child == null)
                return reference;

            List<IDeviceChild> path;
            // The browse path is attached only when ItemPathLookUp has an entry for the ID.
            if (ItemPathLookUp.TryGetValue(Identifier, out path))
            {
                reference.BrowsePath = path;
            }

            return reference;
        }

        public List<ChildReference> GetChildrenByID(List<string> Identifiers, bool isitem)
        {
            // Same top-level search as GetChildByID, but IDs that are not found are dropped rather
            // than returned empty. The result can therefore be shorter than the input, and its
            // positions no longer line up with Identifiers.
            List<ChildReference> references = new List<ChildReference>();

            ChildReference reference;
            for (int i = 0; i < Identifiers.Count; i++)
            {
                reference = new ChildReference();

                IDeviceChild child;
                if (Children.TryGetValue(Identifiers[i], out child))
                {
                    reference.TheChild = child;
                }

                if (child == null)
                    continue;

                List<IDeviceChild> path;
                if (ItemPathLookUp.TryGetValue(Identifiers[i], out path))
                {
                    reference.BrowsePath = path;
                }

                references.Add(reference);
            }

            return references;
        }

        /// <summary>
        /// The nodetype argument is not used. Besides the top level, this search checks the
        /// Children of every top-level node, and a match there replaces a top-level match. Items
        /// two or more levels down are not found: "A-&gt;B-&gt;C" is stored in branch B, which sits
        /// inside A, so it is outside the search. "Coils-&gt;Coils Example_1" sits directly in the
        /// top-level Coils branch and is found.
        /// </summary>
        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            ChildReference reference = new ChildReference();

            IDeviceChild child;
            if (Children.TryGetValue(Identifier, out child))
            {
                reference.TheChild = child;
            }

            //Also look one level down, a match there takes precedence
            foreach (IDeviceChild ch in Children.Values)
            {
                IDeviceChild recursivechild;
                if (ch.Children.TryGetValue(Identifier, out recursivechild))
                {
                    reference.TheChild = recursivechild;
                    // The first top-level node whose children contain the ID wins, and the search
                    // stops there.
                    break;
                }
            }

            if (reference.TheChild == null)
                return reference;

            List<IDeviceChild> path;
            if (ItemPathLookUp.TryGetValue(Identifier, out path))
            {
                reference.BrowsePath = path;
            }

            return reference;
        }

        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType nodetype)
        {
            // List form of the nested search above; as in the other list lookup, IDs that match
            // nothing are left out of the result.
            List<ChildReference> references = new List<ChildReference>();

            ChildReference reference;
            for (int i = 0; i < Identifiers.Count; i++)
            {
                reference = new ChildReference();

                IDeviceChild child;
                if (Children.TryGetValue(Identifiers[i], out child))
                {
                    reference.TheChild = child;
                }

                //Also look one level down, a match there takes precedence
                foreach (IDeviceChild ch in Children.Values)
                {
                    IDeviceChild recursivechild;
                    if (ch.Children.TryGetValue(Identifiers[i], out recursivechild))
                    {
                        reference.TheChild = recursivechild;
                        break;
                    }
                }

                if (reference.TheChild == null)
                    continue;

                List<IDeviceChild> path;
                if (ItemPathLookUp.TryGetValue(Identifiers[i], out path))
                {
                    reference.BrowsePath = path;
                }

                references.Add(reference);
            }

            return references;
        }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            // Returns the same list unchanged; item properties are not refreshed from the engine
            // here.
            return items;
        }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            // Ignores the settings and reports success, so all item configuration comes from the
            // CSV.
            return true;
        }

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            // Builds one container per requested item, in request order, from the item and the
            // argument 0; the engine tables are not read here.
            List<ItemContainer> containers = new List<ItemContainer>();
            for (int i = 0; i < items.Count(); i++)
            {
                containers.Add(new ItemContainer(items[i], 0));
            }
            return containers;
        }

        public void RemoveChildByID(string itemid)
        {
        }

        /// <summary>
        /// Removes a existing subscription on the device
        /// This would be called if a already existing subscription is removed or changed over from within the expert
        /// </summary>
        /// <param name="Subscription"></param>
        /// <returns></returns>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            // Refused while the device's Connected flag is false, so after Disconnect no
            // subscription can be removed this way. Subscriptions that are not
            // ModbusDeviceSubscription are refused as well.
            if (!Connected)
                return false;

            ModbusDeviceSubscription subscription = Subscription as ModbusDeviceSubscription;

            if (subscription == null)
                return false;

            //Enable to false will cause the Data Change Thread Thread to stop
            if (subscription.Enabled)
                subscription.Enable(false);

            // Removal is by the subscription's update rate, matching the key AddSubscription
            // stored it under.
            DeviceSubscriptions.Remove((uint)subscription.UpdateRate);
                
            return true;
        }

        public bool RemoveSubscriptions()
        {
            // Copied to a list first because RemoveSubscription deletes from DeviceSubscriptions,
            // and removing while enumerating the dictionary itself would throw
            // InvalidOperationException. The result is true even when individual removals are
            // refused.
            List<DeviceSubscription> subs = DeviceSubscriptions.Values.ToList();
            foreach (DeviceSubscription item in subs)
            {
                RemoveSubscription(item);
            }

            return true;
        }

        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainer)
        {
            // Only ModbusItem containers are handled and returned; containers of other item types
            // are left out of the result. The returned order follows the grouping by each item's
            // Server, not the order given.
            List<ItemContainer> containersReturn = new List<ItemContainer>();

            //Find servers with the same connection and write all those child items in single call
            IEnumerable<ItemContainer> dwrite = itemcontainer.Where(i => i.Item is ModbusItem);
            IEnumerable<IGrouping<ModbusDevice, ItemContainer>> GroupedItemsByDevice = dwrite.GroupBy(i => (i.Item as ModbusItem).Server);

            foreach (IGrouping<ModbusDevice,ItemContainer>  group in GroupedItemsByDevice)
            {
                List<Resources.ItemContainer> containers = new List<Resources.ItemContainer>();

                foreach (ItemContainer container in group)
                {
                    if (!(container.Item is ModbusItem))
                        continue;

                    // Writeable items are parsed into the engine first and then pushed to the
                    // datapool. The order matters because UpdateDatapoolItem sends
                    // Properties.Value, which ParseValueIntoItem has just set through SetValue.
                    if (container.Item.Properties.Writeable)
                    {
                        ModbusItem item = container.Item as ModbusItem;
                        // container.Value must be non-null because ToString is called on it.
                        ParseValueIntoItem(ref item, container.Value.ToString());
                        UpdateDatapoolItem(item);

                        if (DEMOMODE)
                        {
                            // Demo mode also copies the written value into the engine's demo
                            // fields. For bit tables only the words true or false, in any case,
                            // parse; any other text sets discreteBool to true. For registers the
                            // text must fit a short, so "40000" leaves registerCounter unchanged.
                            bool bit;
                            if (item.BackendInterface == ModbusItem.BackendInterfaceType.Coils || item.BackendInterface == ModbusItem.BackendInterfaceType.DiscretesInput)
                                if (bool.TryParse(container.Value.ToString(), out bit))
                                    ServerEngine.discreteBool = bit;
                                else
                                    ServerEngine.discreteBool = true;

                            short counter;
                            if (item.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters || item.BackendInterface == ModbusItem.BackendInterfaceType.InputRegisters)
                                if (short.TryParse(container.Value.ToString(), out counter))
                                    ServerEngine.registerCounter = counter;
                        }

                        container.StatusCode = (uint)Opc.Ua.StatusCodes.Good;
                    }
                    else
                    {
                        // Bad status codes have the top bit set, so the uint value exceeds
                        // int.MaxValue. unchecked reinterprets it as a negative int instead of
                        // failing.
                        container.Item.Properties.ResultID = unchecked((int)Opc.Ua.StatusCodes.BadWriteNotSupported);
                        container.StatusCode = Opc.Ua.StatusCodes.BadWriteNotSupported;
                    }
                    containersReturn.Add(container);
                }

                if (containers.Any())
                {
                    if(!group.Key.Connected)
                    {
                        group.Key.Connect();
                    }
                }

            }
            return containersReturn;
        }
        #endregion

        #region "Modbus Methods"
        /// <summary>
        /// Renders the current engine values at the given addresses as text. The list is sorted in
        /// place, so passing an item's own Addresses reorders that item's list. Bit tables give one
        /// digit per address in ascending order: addresses [3, 1] with coil 1 on and coil 3 off
        /// become "10". Register tables give comma-separated decimals such as "12, -3". An empty
        /// list gives "No Address Given", and other table types give "N/A".
        /// </summary>
        public string GetVauleRange(List<int> modbusAddresses, ModbusItem.BackendInterfaceType interfaceType)
        {
            if (!modbusAddresses.Any())
                return "No Address Given";

            string valueRange = "";

            modbusAddresses.Sort();

            switch (interfaceType)
            {
                case ModbusItem.BackendInterfaceType.Coils:
                    foreach (int address in modbusAddresses)
                        if (ServerEngine.coils[address])
                            valueRange += "1";
                        else
                            valueRange += "0";
                    break;
                case ModbusItem.BackendInterfaceType.DiscretesInput:
                    foreach (int address in modbusAddresses)
                        if (ServerEngine.discreteInputs[address])
                            valueRange += "1";
                        else
                            valueRange += "0";
                    break;
                case ModbusItem.BackendInterfaceType.HoldingRegisters:
                    // The flag keeps the separator off the first value, so a single address gives
                    // a bare number with no leading comma.
                    bool first = true;
                    foreach (int address in modbusAddresses)
                    {
                        if (first)
                        {
                            valueRange += ServerEngine.holdingRegisters[address].ToString();
                            first = false;
                        }
                        else
                            valueRange += ", " + ServerEngine.holdingRegisters[address].ToString();
                    }
                    break;
                case ModbusItem.BackendInterfaceType.InputRegisters:
                    bool first2 = true;
                    foreach (int address in modbusAddresses)
                    {
                        if (first2)
                        {
                            valueRange += ServerEngine.inputRegisters[address].ToString();
                            first2 = false;
                        }
                        else
                            valueRange += ", " + ServerEngine.inputRegisters[address].ToString();
                    }
                    break;
                default:
                    return "N/A";
            }

            return valueRange;
        }

        /// <summary>
        /// Maps a data type name, matched without case, to the consecutive 16-bit registers it
        /// occupies. Types of 16 bits and smaller take one register (strings also get one), 32-bit
        /// types take two, 64-bit ones take four, and any unknown name takes one. A null name
        /// throws on ToLower.
        /// </summary>
        public List<int> GetAddressRangeFromType(string dataType, int startAddress)
        {
            List<int> addresses = new List<int>();

            switch (dataType.ToLower())
            {
                case "short":
                case "system.short":
                case "int16":
                case "system.int16":
                case "char":
                case "system.char":
                case "string":
                case "system.string":
                case "byte":
                case "system.byte":
                case "bool":
                case "system.bool":
                case "boolean":
                case "system.boolean":
                case "bit":
                case "system.bit":
                    addresses.Add(startAddress);
                    break;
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
                    {
                        // Addresses past 65535 are clamped to 65535. An Int32 starting at 65534
                        // gives [65534, 65535], and one starting at 65535 gives [65535, 65535].
                        if (startAddress + i > 65535)
                            addresses.Add(65535);
                        else
                            addresses.Add(startAddress + i);
                    }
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
                    {
                        // Same clamp for four registers: a Double starting at 65534 gives [65534,
                        // 65535, 65535, 65535].
                        if (startAddress + i > 65535)
                            addresses.Add(65535);
                        else
                            addresses.Add(startAddress + i);
                    }
                    break;
                default:
                    addresses.Add(startAddress);
                    break;
            }



            return addresses;
        }

        public static string GetPluginPath()
        {
            

            // GetAssemblyPath already returns the assembly's folder, so GetDirectoryName here
            // climbs one more level. An assembly in ...\Host\Plugins yields ...\Host followed by
            // the LogDirectory name.
            return Path.Combine(Path.GetDirectoryName(GetAssemblyPath()), LogDirectory);
        }

        /// <summary>
        /// Looks up a byte-array resource in the assembly's "Properties.Resources" set. A missing
        /// resource, one that is not a byte array (the failed cast is caught) and one of zero
        /// length all give null.
        /// </summary>
        public byte[] ExtractResource(string resource)
        {
            byte[] objectByteArray;

            System.Resources.ResourceManager rm =
                   new System.Resources.ResourceManager("Properties.Resources", Assembly.GetExecutingAssembly());
            try
            {
                objectByteArray = (byte[])rm.GetObject(resource);
            }
            catch (Exception e)
            {
                return null;
            }

            if (objectByteArray == null || objectByteArray.Length == 0)
            {
                return null;
            }

            return objectByteArray;
        }

        /// <summary>
        /// Writes the resource bytes to the given path, replacing any file there, and returns the
        /// absolute path; a relative path is resolved against the current directory. Null means the
        /// resource was missing or the write failed.
        /// </summary>
        public string ExtractResource(string resource, string path)
        {
            byte[] objectByteArray = ExtractResource(resource);
            if (objectByteArray == null)
                return null;

            //Extract the embedded items to file and send file location to expert
            try
            {
                File.WriteAllBytes(path, objectByteArray);
            }
            catch (Exception e)
            {
                return null;
            }

            return Path.GetFullPath(path);
        }

        //Updates the modbus slave engine to reflect the changes in the datapool
        public void UpdateSlaveEngine(int address, ModbusItem.BackendInterfaceType interfaceType, bool value)
        {
            // Addresses outside 0 to 65535 return without writing. Interface types other than
            // coils and discrete inputs are ignored the same way, with no error.
            if (address < 0 || address > 65535)
                return;

            if (interfaceType == ModbusItem.BackendInterfaceType.Coils)
            {
                ServerEngine.coils[address] = value;
            }
            else if (interfaceType == ModbusItem.BackendInterfaceType.DiscretesInput)
            {
                ServerEngine.discreteInputs[address] = value;
            }
        }

        //Updates the modbus slave engine to reflect the changes in the datapool
        public void UpdateSlaveEngine(int address, ModbusItem.BackendInterfaceType interfaceType, short value)
        {
            // Register counterpart: the same address range applies, and any interface type other
            // than holding or input registers is ignored.
            if (address < 0 || address > 65535)
                return;

            if (interfaceType == ModbusItem.BackendInterfaceType.HoldingRegisters)
            {
                ServerEngine.holdingRegisters[address] = value;
            }
            else if (interfaceType == ModbusItem.BackendInterfaceType.InputRegisters)
            {
                ServerEngine.inputRegisters[address] = value;
            }
        }


        /// <summary>
        /// Returns the datapool item linked to a ModbusItem, or null for a null child and for any
        /// other child type.
        /// </summary>
        public Resources.EItem GrabDatapoolItem(IDeviceChild child)
        {
            Resources.EItem item = null;

            if(child!=null && child is ModbusItem)
            {
                item = (child as ModbusItem).EItem;
            }
            return item;
        }

        /// <summary>
        /// Returns the same linked EItem object as GrabDatapoolItem, or null.
        /// </summary>
        public Resources.EItem GrabSourceItem(IDeviceChild child)
        {
            Resources.EItem item = null;

            if (child != null && child is ModbusItem)
            {
                item = (child as ModbusItem).EItem;
            }
            return item;
        }

        /// <summary>
        /// Resolves an assembly by its simple name. Satellite .resources and XmlSerializers
        /// requests are declined with null so the runtime continues its own search. Otherwise it
        /// tries an embedded resource named like the assembly (loaded from memory), then a DLL of
        /// that name in the current directory. As a last step, a resource whose name has dots and
        /// spaces turned into underscores is written out as that DLL and loaded from disk. Any
        /// exception also gives null.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Keeps the text before the first comma, dropping version and culture: "Foo.Bar,
                // Version=..." becomes "Foo.Bar" and dllName "Foo.Bar.dll". A bare "Foo.Bar.dll"
                // loses its extension the same way.
                string assemblyName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", string.Empty);
                string dllName = assemblyName + ".dll";

                if (assemblyName.Contains("XmlSerializers") || assemblyName.ToLower().Contains(".resources"))
                {
                    return null;
                }

                byte[] embeddedAssembly = ExtractResource(assemblyName);
                if (embeddedAssembly != null)
                {
                    return Assembly.Load(embeddedAssembly);
                }

                string assemblyPath = "";
                if (File.Exists(dllName))
                {
                    assemblyPath = dllName;
                }
                else
                {
                    // The fallback resource lookup for "Foo.Bar" uses "Foo_Bar", while the file is
                    // still written as "Foo.Bar.dll".
                    assemblyName = assemblyName.Replace(".", "_");
                    assemblyName = assemblyName.Replace(" ", "_");
                    assemblyPath = ExtractResource(assemblyName, dllName);
                }

                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    return Assembly.LoadFrom(assemblyPath);
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion


        #region Event Methods

        #region Subscription Event

        private void Subscription_DataRequested(object sender, List<IDeviceItem> ChangedItems)
        {
            ModbusDeviceSubscription subscription = sender as ModbusDeviceSubscription;
            if (subscription != null)
            {
            }
        }
        #endregion

        #endregion


        #region Helper Methods
        /// <summary>
        /// Writes a text value into the engine tables at the item's addresses and then sets the
        /// item's value. The encoding is chosen from the item's table and PreferedItemType. Bit
        /// tables take a single bool, an integer spread over the bits, or a 0/1 character string;
        /// register tables take string, int, float, long, double, short or bool encodings. Register
        /// text that fits none of these goes to ParseValueIntoItemIgnorePrefernce, and other
        /// interface types, such as Unknown, change nothing.
        /// </summary>
        private void ParseValueIntoItem(ref ModbusItem modbusItem, string inputvalue)
        {
            // Null or blank input is treated as "0", so a blank value clears a single bool coil
            // and zeroes a short register.
            if (string.IsNullOrWhiteSpace(inputvalue))
                inputvalue = "0";

            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.DiscretesInput)
            {
                if (string.IsNullOrWhiteSpace(inputvalue))
                {
                    foreach (int address in modbusItem.Addresses)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                            ServerEngine.coils[modbusItem.Addresses[address]] = false;
                        else
                            ServerEngine.discreteInputs[modbusItem.Addresses[address]] = false;
                    modbusItem.SetValue("");
                }
                else if (modbusItem.Addresses.Count() == 1 && modbusItem.PreferedItemType == typeof(bool))
                {
                    // Single bool bit: "false" or "0" in any case clears it, and any other text,
                    // such as "yes" or "2", sets it. The item value is the resulting bool.
                    bool rawvalue = true;
                    int address = modbusItem.Addresses[0];

                    if (inputvalue.ToLower() == "false" || inputvalue.ToLower() == "0" || string.IsNullOrWhiteSpace(inputvalue))
                        rawvalue = false;

                    if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                        ServerEngine.coils[address] = rawvalue;
                    else
                        ServerEngine.discreteInputs[address] = rawvalue;

                    modbusItem.SetValue(rawvalue);
                }
                else if(int.TryParse(inputvalue, out int intvalue) && modbusItem.PreferedItemType != typeof(string))
                {
                    // Integer text is spread over the addresses as binary, most significant bit at
                    // the first address: 5 on four coils is "101", padded to "0101", giving off,
                    // on, off, on and value 5. Negative numbers convert as 32-bit two's
                    // complement, so -1 yields 32 ones.
                    string binary = Convert.ToString(intvalue, 2);
                    List<int> rawvalue = binary.PadLeft(modbusItem.Addresses.Count(), '0').Select(c => int.Parse(c.ToString())).ToList();

                    // More bits than addresses sets every address and reports all ones: 20
                    // ("10100") on three coils sets all three, and the value becomes 7.
                    if(rawvalue.Count()>modbusItem.Addresses.Count())
                    {
                        string concat = "";
                        foreach (int address in modbusItem.Addresses)
                        {
                            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                                ServerEngine.coils[address] = true;
                            else
                                ServerEngine.discreteInputs[address] = true;
                            concat += "1";
                        }
                        modbusItem.SetValue(Convert.ToInt32(concat, 2));
                    }    
                    else
                    {
                        int i = 0;
                        foreach (int address in modbusItem.Addresses)
                        {
                            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                                ServerEngine.coils[address] = (rawvalue[i] != 0);
                            else
                                ServerEngine.discreteInputs[address] = (rawvalue[i] != 0);
                            i++;
                        }
                        modbusItem.SetValue(intvalue);
                    }
                } 
                else
                {
                    // Other text, and any text for string-typed items, sets one address per
                    // character until the text or the address list ends; '0' clears an address and
                    // any other character sets it. "1x0" on two coils sets both and stores "11",
                    // while "101" on a string-typed three-coil item stores "101".
                    char[] charValues = inputvalue.ToCharArray();
                    string concat = "";
                    for (int i = 0, j = 0; j < charValues.Length; j++)
                    {
                        if (!(j < modbusItem.Addresses.Count()))
                        {
                            break;
                        }

                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                            ServerEngine.coils[modbusItem.Addresses[j]] = (charValues[i] != '0');
                        else
                            ServerEngine.discreteInputs[modbusItem.Addresses[j]] = (charValues[i] != '0');

                        if (charValues[i] != '0')
                            concat += "1";
                        else
                            concat += "0";

                        i++;
                        if (i > charValues.Length)
                        {
                            break;
                        }
                    }
                    modbusItem.SetValue(concat);
                }

            }
            else if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.InputRegisters || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
            {
                // For string items the library turns the text into register values, and each
                // produced value is written from the first address onward. One zero register is
                // appended when fewer registers than addresses result. Text needing more registers
                // than the item has addresses throws at the address indexer.
                if(modbusItem.PreferedItemType == typeof(string))
                {
                    int[] rawvalue = ModbusClient.ConvertStringToRegisters(inputvalue.ToString());
                    List<short> newvalue = new List<short>();
                    foreach (int value in rawvalue)
                        newvalue.Add((short)value);

                    //Make sure we have applicable amount of addresses
                    if (newvalue.Count < modbusItem.Addresses.Count())
                        newvalue.Add((short)0);

                    //Write new values
                    for (int i = 0; i < newvalue.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = newvalue[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = newvalue[i];

                    modbusItem.SetValue(inputvalue.ToString());
                }    
                else if (int.TryParse(inputvalue.ToString(), out int rawvalue) && modbusItem.Addresses.Count() >= 2 && modbusItem.PreferedItemType == typeof(int))
                {
                    // Int items need at least two addresses. The two registers the library
                    // produces are written, in the order returned, to the first two addresses, and
                    // any further addresses keep their old values.
                    int[] newvalue = ModbusClient.ConvertIntToRegisters(rawvalue);

                    List<short> NewRegisters = new List<short>() { (short)newvalue[0], (short)newvalue[1] };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];

                    modbusItem.SetValue(rawvalue);
                }
                else if (float.TryParse(inputvalue.ToString(), out float rawvalue1) && modbusItem.Addresses.Count() >= 2 && modbusItem.PreferedItemType == typeof(Single))
                {
                    // Float counterpart of the int branch, also two registers on the first two
                    // addresses. The type checks let only one of these branches apply to an item,
                    // so "3.5" on an int item skips here and ends in the fallback.
                    int[] newvalue = ModbusClient.ConvertFloatToRegisters(rawvalue1);

                    List<short> NewRegisters = new List<short>() { (short)newvalue[0], (short)newvalue[1] };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];

                    modbusItem.SetValue(rawvalue1);
                }
                else if (long.TryParse(inputvalue.ToString(), out long rawvalue2) && modbusItem.Addresses.Count() >= 4 && modbusItem.PreferedItemType == typeof(long))
                {
                    // Long items need at least four addresses and receive the library's four
                    // registers in order.
                    int[] newvalue = ModbusClient.ConvertLongToRegisters(rawvalue2);

                    List<short> NewRegisters = new List<short>() { (short)newvalue[0], (short)newvalue[1], (short)newvalue[2], (short)newvalue[3] };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];

                    modbusItem.SetValue(rawvalue2);
                }
                else if (double.TryParse(inputvalue.ToString(), out double rawvalue3) && modbusItem.Addresses.Count() >= 4 && modbusItem.PreferedItemType == typeof(double))
                {
                    // Double counterpart, likewise four registers on the first four addresses.
                    int[] newvalue = ModbusClient.ConvertDoubleToRegisters(rawvalue3);

                    List<short> NewRegisters = new List<short>() { (short)newvalue[0], (short)newvalue[1], (short)newvalue[2], (short)newvalue[3] };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];

                    modbusItem.SetValue(rawvalue3);
                }
                else if(short.TryParse(inputvalue.ToString(), out short rawvalue5) && modbusItem.PreferedItemType == typeof(short))
                {
                    // Short items write only the first address. Text outside the short range, such
                    // as "40000", fails the parse and moves on toward the fallback.
                    if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                        ServerEngine.holdingRegisters[modbusItem.Addresses.First()] = rawvalue5;
                    else
                        ServerEngine.inputRegisters[modbusItem.Addresses.First()] = rawvalue5;
                    modbusItem.SetValue(rawvalue5);
                }
                else if (modbusItem.PreferedItemType == typeof(bool))
                {
                    short boolValue = 0;
                    // A nonzero numeric text that parses as a short also counts as true here. Any
                    // other text that is not "true" leaves the register at 0.
                    if (inputvalue.ToLower() == "true" || (short.TryParse(inputvalue.ToString(), out boolValue) && boolValue != 0))
                    {
                        boolValue = 1;
                    }

                    if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                        ServerEngine.holdingRegisters[modbusItem.Addresses.First()] = boolValue;
                    else
                        ServerEngine.inputRegisters[modbusItem.Addresses.First()] = boolValue;

                    // The item reports a bool even though the register holds 0 or 1.
                    if (boolValue == 1)
                        modbusItem.SetValue(true);
                    else
                        modbusItem.SetValue(false);
                }
                else
                {
                    // Reached when the text does not parse as the preferred type, or the item has
                    // too few addresses for that type.
                    ParseValueIntoItemIgnorePrefernce(ref modbusItem, inputvalue);
                }
            }
        
        }

        /// <summary>
        /// Encodes text by what it parses as, ignoring PreferedItemType. Bit tables use the integer
        /// and character rules of ParseValueIntoItem, without the single-bool case. Register tables
        /// try int (needs at least two addresses), then long (at least four), then short, and
        /// otherwise store the text as a string.
        /// </summary>
        private void ParseValueIntoItemIgnorePrefernce(ref ModbusItem modbusItem, string inputvalue)
        {
            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.DiscretesInput)
            {
                if (string.IsNullOrWhiteSpace(inputvalue))
                {
                    foreach (int address in modbusItem.Addresses)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                            ServerEngine.coils[modbusItem.Addresses[address]] = false;
                        else
                            ServerEngine.discreteInputs[modbusItem.Addresses[address]] = false;
                    modbusItem.SetValue("");
                }
                else if (int.TryParse(inputvalue, out int intvalue) && modbusItem.PreferedItemType != typeof(string))
                {
                    string binary = Convert.ToString(intvalue, 2);
                    List<int> rawvalue = binary.PadLeft(modbusItem.Addresses.Count(), '0').Select(c => int.Parse(c.ToString())).ToList();

                    if (rawvalue.Count() > modbusItem.Addresses.Count())
                    {
                        string concat = "";
                        foreach (int address in modbusItem.Addresses)
                        {
                            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                                ServerEngine.coils[address] = true;
                            else
                                ServerEngine.discreteInputs[address] = true;
                            concat += "1";
                        }
                        modbusItem.SetValue(Convert.ToInt32(concat, 2));
                    }
                    else
                    {
                        int i = 0;
                        foreach (int address in modbusItem.Addresses)
                        {
                            if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                                ServerEngine.coils[address] = (rawvalue[i] != 0);
                            else
                                ServerEngine.discreteInputs[address] = (rawvalue[i] != 0);
                            i++;
                        }
                        modbusItem.SetValue(intvalue);
                    }
                }
                else
                {
                    // Unlike the loop in ParseValueIntoItem, this one has no address-count check,
                    // so text longer than the item's address list throws
                    // ArgumentOutOfRangeException at the indexer.
                    char[] charValues = inputvalue.ToCharArray();
                    string concat = "";
                    for (int i = 0, j = 0; j < charValues.Length; j++)
                    {
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils)
                            ServerEngine.coils[modbusItem.Addresses[j]] = (charValues[i] != '0');
                        else
                            ServerEngine.discreteInputs[modbusItem.Addresses[j]] = (charValues[i] != '0');

                        if (charValues[i] != '0')
                            concat += "1";
                        else
                            concat += "0";

                        i++;
                        if (i > charValues.Length)
                        {
                            break;
                        }
                    }
                    modbusItem.SetValue(concat);
                }

            }
            else if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.InputRegisters || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
            {
                // Int is tried before long, so any value in int range takes this branch even on a
                // four-address item. For example, 70000 on four registers writes high word 1 and
                // low word 4464 (65536 + 4464) to the first two and leaves the other two
                // unchanged.
                if (int.TryParse(inputvalue.ToString(), out int rawvalue) && modbusItem.Addresses.Count() >= 2)
                {
                    // Splits the int high word first and casts each half to short: -1 gives -1 and
                    // -1, and 65536 gives 1 and 0.
                    List<short> NewRegisters = new List<short>() { (short)((rawvalue >> 16) & 0xFFFF), (short)(rawvalue & 0xFFFF) };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                    modbusItem.SetValue(rawvalue);
                }
                else if (long.TryParse(inputvalue.ToString(), out long rawvalue2) && modbusItem.Addresses.Count() >= 4)
                {
                    // Only values beyond int range reach this branch. The long is split into four
                    // words, most significant first: 4294967296 (2^32) becomes 0, 1, 0, 0.
                    List<short> NewRegisters = new List<short>() { (short)((rawvalue2 >> 48) & 0xFFFF), (short)((rawvalue2 >> 32) & 0xFFFF), (short)((rawvalue2 >> 16) & 0xFFFF), (short)(rawvalue2 & 0xFFFF) };

                    for (int i = 0; i < NewRegisters.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = NewRegisters[i];
                    modbusItem.SetValue(rawvalue2);
                }
                else if (short.TryParse(inputvalue.ToString(), out short rawvalue3))
                {
                    if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                        ServerEngine.holdingRegisters[modbusItem.Addresses.First()] = rawvalue3;
                    else
                        ServerEngine.inputRegisters[modbusItem.Addresses.First()] = rawvalue3;
                    modbusItem.SetValue(rawvalue3);
                }
                else
                {
                    // Anything left, such as "3.5" or a word, is stored as string registers with
                    // the same single zero-register padding as in ParseValueIntoItem.
                    int[] rawvalue4 = ModbusClient.ConvertStringToRegisters(inputvalue.ToString());
                    List<short> newvalue = new List<short>();
                    foreach (int value in rawvalue4)
                        newvalue.Add((short)value);

                    //Make sure we have applicable amount of addresses
                    if (newvalue.Count < modbusItem.Addresses.Count())
                        newvalue.Add((short)0);

                    //Write new values
                    for (int i = 0; i < newvalue.Count; i++)
                        if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters)
                            ServerEngine.holdingRegisters[modbusItem.Addresses[i]] = newvalue[i];
                        else
                            ServerEngine.inputRegisters[modbusItem.Addresses[i]] = newvalue[i];

                    modbusItem.SetValue(inputvalue.ToString());
                }
            }
        }

        /// <summary>
        /// Pushes an item's current value to its linked datapool item. If the session is down and
        /// DatapoolCheck cannot restore it, the error is logged, the background reconnect is
        /// started and the value is not kept for later. Items without an EItem are skipped.
        /// </summary>
        private void UpdateDatapoolItem(ModbusItem modbusItem)
        {
            string error = "";
            if (!DatapoolCheck())
            {
                Utilities.WriteError("Modbus failed to update the item linked to " + modbusItem.Name + Environment.NewLine +
                    "The error was: " + error);
                StartDatapoolReconnect();
            }
            else
            {
                if (modbusItem.EItem != null)
                {

                    // The item's value is converted to the datapool item's own DataType with
                    // Interfaces.ConvertValueToType before the single-item write.
                    object newvalue = Interfaces.ConvertValueToType(modbusItem.EItem.Properties.DataType, modbusItem.Properties.Value);
                    List<EItem> items = LocalDataPool.WriteItems(new List<Resources.ItemContainer>() { new Resources.ItemContainer(modbusItem.EItem, newvalue, Opc.Ua.StatusCodes.Bad, DateTime.Now, DateTime.Now) }).Select(i => i.Item).ToList();
                }
            }
        }

        /// <summary>
        /// Writes the example CSV with one row per Modbus table. Every row uses the same heartbeat
        /// item as its source and names this host's first IPv4 address as SourceComputer.
        /// File.Create replaces any existing file, and errors are logged rather than thrown.
        /// </summary>
        private bool CreateConfigFile(string filepath)
        {
            try
            {
                var records = new List<Resources.InterProcess_Resources.CsvModbusSlaveFile>();
                // Takes the first IPv4 entry of the host's DNS record. If there is none, ToString
                // on null throws before the file is created.
                var LocalMachineIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();

                var coils = new Resources.InterProcess_Resources.CsvModbusSlaveFile();
                {
                    // Address "1" becomes engine index 2 through the +1 in ReadCSVConfig. The
                    // input-register row has Length "2" to match its Int32 type.
                    coils.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat"; coils.Name = "Coils Example"; coils.ItemID = "Coils->Coils Example_1";
                    coils.AddressRange = "1"; coils.Length = "1"; coils.BackendInterface = "Coils"; coils.ItemType = "Bool"; coils.ScanRate = "1000"; coils.SourceComputer = LocalMachineIP;
                };
                records.Add(coils);

                var discrete = new Resources.InterProcess_Resources.CsvModbusSlaveFile();
                {
                    discrete.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat"; discrete.Name = "Discretes Input Example"; discrete.ItemID = "Discretes Input->Discretes Input Example_1";
                    discrete.AddressRange = "1"; discrete.Length = "1"; discrete.BackendInterface = "Discretes Input"; discrete.ItemType = "Bool"; discrete.ScanRate = "1000"; discrete.SourceComputer = LocalMachineIP;
                };
                records.Add(discrete);

                var holding = new Resources.InterProcess_Resources.CsvModbusSlaveFile();
                {
                    holding.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat"; holding.Name = "Holding Registers Example"; holding.ItemID = "Holding Registers->Holding Registers Example_1";
                    holding.AddressRange = "1"; holding.Length = "1"; holding.BackendInterface = "Holding Registers"; holding.ItemType = "Short"; holding.ScanRate = "1000"; holding.SourceComputer = LocalMachineIP;
                };
                records.Add(holding);

                var input = new Resources.InterProcess_Resources.CsvModbusSlaveFile();
                {
                    input.SourceItemID = "ns=3;s=_System->_Calculations--HeartBeat"; input.Name = "Input Registers Example"; input.ItemID = "Input Registers->Input Registers Example_1";
                    input.AddressRange = "1"; input.Length = "2"; input.BackendInterface = "Input Registers"; input.ItemType = "Int32"; input.ScanRate = "1000"; input.SourceComputer = LocalMachineIP;
                };
                records.Add(input);

                //Generate CSV  
                using (var fs = File.Create(filepath))
                using (var sw = new StreamWriter(fs))
                using (var writer = new CsvWriter(sw, CultureInfo.InvariantCulture, false))
                {
                    var map = new DefaultClassMap<Resources.InterProcess_Resources.CsvModbusSlaveFile>();
                    // AutoMap creates a column for each property. The loop then ignores every
                    // property that is null in all four rows, so the header lists only the columns
                    // the examples fill.
                    map.AutoMap(CultureInfo.InvariantCulture);

                    // Get all your fields and store it in a collection
                    var properties = typeof(Resources.InterProcess_Resources.CsvModbusSlaveFile).GetProperties();
                    // Check if all the records has field null then ignore that field from CSV
                    foreach (var property in properties)
                    {
                        if (records.All(foo => property.GetValue(foo) == null))
                        {
                            map.Map(typeof(Resources.InterProcess_Resources.CsvModbusSlaveFile), property).Ignore();
                        }

                    }

                    // The map is registered before WriteRecords so both the header and the rows
                    // follow it.
                    writer.Context.RegisterClassMap(map);
                    writer.WriteRecords(records);
                }
                Utilities.WriteLog("Created Modbus Slave item file");
            }
            catch (Exception e)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + e);
            }



            return true;
        }

        /// <summary>
        /// Writes the four example rows as raw text under a fixed header that includes a DemoMode
        /// column set to false. Unlike CreateConfigFile, it does not look up the host's IP address.
        /// </summary>
        private bool CreateConfigFileOld(String filepath)
        {

            try
            {
                using (StreamWriter sw = File.CreateText(filepath))
                {
                    sw.WriteLine("Source ItemID,Name,OPC Expert UA Server Item ID,Address,Length,Backend Interface,Data Type,DemoMode,Scan Rate");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Coils Example,Coils->Coils Example_1,1,1,Coils,Bool,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Discretes Input Example,Discretes Input->Discretes Input Example_1,1,1,Discretes Input,Bool,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Holding Registers Example,Holding Registers->Holding Registers Example_1,1,1,Holding Registers,Short,false,1000");
                    sw.WriteLine("ns=3;s=_System->_Calculations--HeartBeat,Input Registers Example,Input Registers->Input Registers Example_1,1,2,Input Registers,Int32,false,1000");
                }
                Utilities.WriteLog("Created Modbus Slave item file");
            }
            catch (Exception e)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + e);
            }

            return true;
        }

        /// <summary>
        /// Builds a diagnostics branch of seven holding-register items with no addresses, keyed by
        /// the names below, and adds it to the top level. It then starts a one-second timer, first
        /// tick immediately, that refreshes the clock values. A second call fails on the duplicate
        /// top-level key and is logged.
        /// </summary>
        private void CreateDiagnosticItems()
        {
            try
            {

                ModbusDiagnosticItems = new ModbusBranch(this, Name, "OPC Expert Modbus Slave Diagnostics");

                Utilities.WriteLog("Creating diagnostics items");

                //Heartbeat seconds
                ModbusItem HeartBeat_Seconds = new ModbusItem(this, slaveDiagnosticHeartbeatSecond, slaveDiagnosticHeartbeatSecond, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticHeartbeatSecond, HeartBeat_Seconds);

                //Heartbeat minutes
                ModbusItem HeartBeat_Minute = new ModbusItem(this, slaveDiagnosticHeartbeatMinute, slaveDiagnosticHeartbeatMinute, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticHeartbeatMinute, HeartBeat_Minute);

                //Heartbeat hour
                ModbusItem HeartBeat_Hour = new ModbusItem(this, slaveDiagnosticHeartbeatHour, slaveDiagnosticHeartbeatHour, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticHeartbeatHour, HeartBeat_Hour);

                //Heartbeat datetime
                ModbusItem HeartBeat_DateTime = new ModbusItem(this, slaveDiagnosticHeartbeatDateTime, slaveDiagnosticHeartbeatDateTime, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticHeartbeatDateTime, HeartBeat_DateTime);

                //Last Poll Item
                ModbusItem LastPollTime_Item = new ModbusItem(this, slaveDiagnosticLastPollTime, slaveDiagnosticLastPollTime, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticLastPollTime, LastPollTime_Item);

                //Polls Per Minute Item
                ModbusItem PollPerMinute_Item = new ModbusItem(this, slaveDiagnosticPollsPerMinute, slaveDiagnosticPollsPerMinute, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticPollsPerMinute, PollPerMinute_Item);

                //Number of Connected Clients
                ModbusItem NumberOfConnectedClients_Item = new ModbusItem(this, slaveDiagnosticNumberOfClients, slaveDiagnosticNumberOfClients, null, ModbusItem.BackendInterfaceType.HoldingRegisters);
                ModbusDiagnosticItems.Children.Add(slaveDiagnosticNumberOfClients, NumberOfConnectedClients_Item);

                Utilities.WriteLog("Created diagnostics items");

                Children.Add("OPC Expert Modbus Slave Diagnostic Item", ModbusDiagnosticItems);
                _diagnosticTimer = new Timer(DiagnosticTimerCallback, null, 0, 1000);

            }
            catch (Exception e)
            {
                Utilities.WriteLog("Unable to created Modbus Slave item file" + Environment.NewLine + "Exception: " + e);
            }

            
        }

        /// <summary>
        /// Timer tick. Seconds, minutes and hours go in as shorts, and the date is formatted as
        /// yyMMdd (six digits) and parsed to an int. The last-poll value adds hour and minute for
        /// ten digits, which exceeds int.MaxValue, hence long. Each update sets
        /// PendingPropertyUpdate on the item, and the two remaining diagnostic items are not
        /// touched here.
        /// </summary>
        private void DiagnosticTimerCallback(Object sender)
        {
            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatSecond] as ModbusItem).Properties.Value = (short)DateTime.Now.Second;
            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatSecond] as ModbusItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatMinute] as ModbusItem).Properties.Value = (short)DateTime.Now.Minute;
            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatMinute] as ModbusItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatHour] as ModbusItem).Properties.Value = (short)DateTime.Now.Hour;
            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatHour] as ModbusItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatDateTime] as ModbusItem).Properties.Value = int.Parse(DateTime.Now.ToString("yyMMdd"));
            (ModbusDiagnosticItems.Children[slaveDiagnosticHeartbeatDateTime] as ModbusItem).Properties.PendingPropertyUpdate = true;

            (ModbusDiagnosticItems.Children[slaveDiagnosticLastPollTime] as ModbusItem).Properties.Value = long.Parse(DateTime.Now.ToString("yyMMddHHmm"));
            (ModbusDiagnosticItems.Children[slaveDiagnosticLastPollTime] as ModbusItem).Properties.PendingPropertyUpdate = true;
        }

        /// <summary>
        /// Picks the header's delimiter by trying candidates in a fixed order and returning the
        /// first one the header line contains. A header with both ',' and ';' gives ','. Because
        /// '-' is tried before tab, "Item-ID&lt;tab&gt;Name" gives '-'. If no candidate is found a
        /// FormatException is raised, and an empty file gives a null header, which throws on
        /// Contains.
        /// </summary>
        private static string DetectDelimiter(StreamReader reader)
        {
            var possibleDelimiters = new List<string> { ",", "-", "\t", ";", "|", "." };
            // Reads the first line from the start, then rewinds the stream and drops the reader's
            // buffer so the CsvReader starts at the header again. Without DiscardBufferedData the
            // reader would continue from its buffered position.
            reader.BaseStream.Position = 0;
            var header = reader.ReadLine();
            reader.BaseStream.Position = 0; //Reset position
            reader.DiscardBufferedData();
            foreach (var d in possibleDelimiters)
            {
                if (header.Contains(d))
                {
                    return d;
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
            foreach (var d in possibleDelimiters)
                if (reader.Contains(d))
                    return d;

            return ",";
        }

        /// <summary>
        /// Reads every row of the CSV into the device tree. Rows are parsed with CsvHelper first,
        /// and a failure there logs and returns without adding anything. Each row is then checked
        /// and built on its own: a row that cannot be processed is logged and skipped, and an
        /// exception inside a row is caught so the remaining rows still load.
        /// </summary>
        private void ReadCSVConfig(string filename)
        {
            Utilities.WriteLog("Entering ReadCSVConfig");

            // Read items from CSV
            List<Resources.InterProcess_Resources.CsvModbusSlaveFile> records = new List<Resources.InterProcess_Resources.CsvModbusSlaveFile>();
            try
            {
                // FileShare.ReadWrite lets the file be opened for reading while another program
                // still has it open for writing.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fs, Encoding.UTF8, true))
                {
                    reader.Peek();
                    var delimiter = DetectDelimiter(reader);

                    // Header text is lowercased and stripped of quotes before matching, so header
                    // case does not matter. Because MissingFieldFound and BadDataFound are null,
                    // missing columns and malformed fields leave properties null instead of
                    // failing. Only '=' counts as trimmable whitespace inside quoted fields, and
                    // the line ending is fixed to CRLF.
                    var Config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        PrepareHeaderForMatch = (args) => args.Header.ToLower().Trim(new[] { '"' }),
                        Delimiter = delimiter,
                        TrimOptions = TrimOptions.InsideQuotes,
                        WhiteSpaceChars = new char[] { '=' },
                        NewLine = "\r\n",
                        MissingFieldFound = null,
                        HasHeaderRecord = true,
                        BadDataFound = null,
                    };

                    using (var csv = new CsvReader(reader, Config))
                    {
                        // All records are materialized inside the using blocks, before the file is
                        // closed.
                        records = csv.GetRecords<Resources.InterProcess_Resources.CsvModbusSlaveFile>().ToList();
                    }

                }

                Utilities.WriteLog("Read line data from " + Path.GetFileName(filename) + " and found " + records.Count().ToString() + " rows");
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + e.ToString());
                return;
            }

            if (records.Any())
            {
                foreach (var record in records)
                {
                    List<int> addresses = new List<int>();
                    // Stays Unknown when GetBackendType does not recognize the text; such a row is
                    // still built.
                    ModbusItem.BackendInterfaceType backendinterface = ModbusItem.BackendInterfaceType.Unknown;
                    string ItemName = "";
                    string ItemID = "";
                    List<ModbusBranch> BranchesWalked = new List<ModbusBranch>();

                    try
                    {
                        //Get the type first
                        if (record.BackendInterface != null)
                            backendinterface = GetBackendType(record.BackendInterface);
                        else if (record.Permissions != null)
                        {
                            // Without a Backend Interface column, the table is derived from
                            // Permissions and ItemType. Bool-like types (discrete set false) pick
                            // a bit table: discrete inputs when read-only, coils when writable.
                            // Every other type picks registers: input registers when read-only,
                            // holding registers when writable. The switch compares the raw
                            // ItemType text, so only these lowercase spellings count as bool.
                            bool discrete = true;
                            switch (record.ItemType)
                            {
                                case "bool":
                                case "system.bool":
                                case "boolean":
                                case "system.boolean":
                                case "bit":
                                case "system.bit":
                                    discrete = false;
                                    break;
                                default:
                                    discrete = true;
                                    break;
                            }



                            // Read-only is "r" or "read" in any case. Writable is "w" or "rw" in
                            // any case, or any text containing the lowercase word "write".
                            // Anything else skips the row.
                            if (record.Permissions.ToLower() == "r" || record.Permissions.ToLower() == "read")
                            {
                                if (!discrete)
                                    backendinterface = ModbusItem.BackendInterfaceType.DiscretesInput;
                                else
                                    backendinterface = ModbusItem.BackendInterfaceType.InputRegisters;
                            }
                            else if (record.Permissions.ToLower() == "w" || record.Permissions.ToLower() == "rw" || record.Permissions.Contains("write"))
                            {
                                if (!discrete)
                                    backendinterface = ModbusItem.BackendInterfaceType.Coils;
                                else
                                    backendinterface = ModbusItem.BackendInterfaceType.HoldingRegisters;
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

                        //Skip items that already exist
                        if (Children.ContainsKey(record.ItemID) || ChildExists(Children.Values, record.ItemID))
                        {
                            // An ItemID already at the top level or anywhere below is not built
                            // again. This lets Browse reread the file without duplicating items,
                            // and the first definition of an ItemID wins.
                            continue;
                        }

                        //Make the item ID
                        if (record.ItemID != null)
                        {
                            // Every segment before the last becomes a branch; GetModbusBranches
                            // returns them top down and creates any that are missing.
                            ItemID = record.ItemID;

                            //Build the heirachry of the items (mostly for viusalization of the namespace)
                            BranchesWalked = GetModbusBranches(ItemID);
                        }
                        else
                        {
                            Utilities.WriteError("Could not process item due to missing ItemID");
                            continue;
                        }

                        //Make the address
                        if (record.AddressRange != null)
                        {
                            //Ensure we do not go above max modbus
                            int.TryParse(record.AddressRange, out int start);
                            // The configured address is shifted by one before it indexes the
                            // engine tables, so Address 1 becomes index 2. Starts of 65535 and
                            // above are dropped and lead to the missing-address error below. Text
                            // that does not parse leaves start at 0, which becomes index 1.
                            if (start < 65535)
                                addresses.Add(start + 1);
                        }

                        //Ensure we have a staring address
                        if (!addresses.Any())
                        {
                            Utilities.WriteError("Could not build item " + record.ItemID + " due to missing or misinputed modbus address");
                            continue;
                        }

                        //Make the length
                        if (record.Length != null)
                        {
                            //Get the additional addresses needed to meet required length
                            if (int.TryParse(record.Length, out int length) && length > 1)
                            {
                                // A Length above 1 adds consecutive addresses: Address 10 with
                                // Length 3 gives [11, 12, 13]. A Length of 1, zero or unparsable
                                // keeps the single address, and ItemType is then not used to size
                                // the item.
                                for (int i = 1; i < length; i++)
                                {
                                    addresses.Add(addresses.Last() + 1);
                                }
                            }
                        }
                        else if (record.ItemType != null)
                        {
                            // Without a Length, the data type sizes the item: Address 10 with
                            // Int32 gives [11, 12].
                            addresses = GetAddressRangeFromType(record.ItemType, addresses[0]);
                        }

                        //Make the name
                        if (record.Name != null)
                            ItemName = record.Name;
                        else
                            ItemName = ItemID;

                        //Create Item
                        ModbusItem modbusItem = new ModbusItem(this, ItemID, ItemName, addresses, backendinterface);

                        //Set the starting value to the prefered type
                        if (record.ItemType != null)
                            modbusItem.SetType(record.ItemType);
                        else if (modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.Coils || modbusItem.BackendInterface == ModbusItem.BackendInterfaceType.DiscretesInput)
                            modbusItem.PreferedItemType = typeof(string);
                        else
                            modbusItem.PreferedItemType = typeof(short);

                        //Set the initial value
                        if (record.InitialValue != null)
                        {
                            try
                            {
                                // An initial value is written into the engine, which also sets the
                                // item value. If parsing throws, the item instead shows whatever
                                // the engine already holds at its addresses, read by
                                // GetVauleRange.
                                ParseValueIntoItem(ref modbusItem, record.InitialValue);
                            }
                            catch (Exception e)
                            {
                                Utilities.WriteError("Unable to parse the given initial value for " + modbusItem.Name);
                                modbusItem.SetValue(GetVauleRange(modbusItem.Addresses, modbusItem.BackendInterface));
                            }
                        }
                        else
                        {
                            // With no initial value, the item takes the current engine contents as
                            // text, such as "0" for a zeroed coil or "0, 0" for a zeroed
                            // two-register item.
                            modbusItem.SetValue(GetVauleRange(modbusItem.Addresses, modbusItem.BackendInterface));
                        }

                        //Set the Scan Rate
                        if (record.ScanRate != null)
                        {
                            if (int.TryParse(record.ScanRate, out int rate))
                                if (rate < 100)
                                    ScanRate = 100;
                                else
                                    ScanRate = rate;
                        }

                        //Set the demo mode
                        if (record.DemoMode != null)
                            if (record.DemoMode.ToLower() == "true" || record.DemoMode.ToLower() == "1")
                                DEMOMODE = true;

                        // Captured after this row's scan rate is applied, then passed by ref to
                        // SubscribeToEItems.
                        int updaterate = ScanRate;

                        //Create the reference to the source item in the datapool
                        if (record.SourceItemID != null)
                        {
                            // SourceComputer defaults to this machine's name when the column is
                            // empty.
                            string SourceComputer = Environment.MachineName;
                            if (record.SourceComputer != null)
                                SourceComputer = record.SourceComputer;

                            string SourceItemID = record.SourceItemID;

                            if (!string.IsNullOrWhiteSpace(record.SourceProgID))
                            {
                                string opcER_NodePath;
                                string opcER_SourceNodePath;
                                bool processItem;
                                SourceItemID = Interfaces.TranslatePathToExpert(SourceComputer, record.SourceProgID, record.SourceItemID, "->", out opcER_NodePath, out opcER_SourceNodePath, out processItem);
                            }

                            if (SourceItemID.StartsWith("ns=3;"))
                                SourceItemID.Replace("ns=3;", string.Empty);

                            if (DatapoolCheck())
                            {
                                // Each row gets its own item reference, but LocalDataPool.Items
                                // keeps only the first reference per SourceItemID, so later rows
                                // sharing a source do not replace it.
                                modbusItem.EItem = Resources.InterProcess.UAServerHelper.CreateItemReference(LocalDataPool, SourceItemID, record.Name);
                                modbusItem.EItem.Properties.SetQuality(0); //Start with a good qulity
                                if (!LocalDataPool.Items.ContainsKey(SourceItemID))
                                    LocalDataPool.Items.Add(SourceItemID, modbusItem.EItem);
                            }
                            else
                            {
                                Utilities.WriteError("Unable to connect to " + Environment.MachineName + " Datapool");
                                StartDatapoolReconnect();
                            }
                        }

                        //Represent ModbusItem in the Device Hierarchy
                        if (BranchesWalked != null && BranchesWalked.Count() > 0)
                            BranchesWalked.Last().Children.Add(ItemID, modbusItem);
                        else
                            Children[ItemID] = modbusItem;

                        // The item is listed under its source's BrowsePath. Any entry with the
                        // same ItemID is removed before adding, so each item appears once per path
                        // while several items may share one source.
                        if (ChildrenHierarychy.ContainsKey(modbusItem.EItem.BrowsePath))
                        {
                            ChildrenHierarychy[modbusItem.EItem.BrowsePath].RemoveAll(x => x.ItemID == modbusItem.ItemID);
                            ChildrenHierarychy[modbusItem.EItem.BrowsePath].Add(modbusItem);
                        }
                        else
                            ChildrenHierarychy[modbusItem.EItem.BrowsePath] = new List<IDeviceChild>() { modbusItem };

                        if (LocalDataPool.Items.Count > 0)
                        {
                            // The whole LocalDataPool.Items collection is subscribed after each
                            // row, so earlier rows' items are subscribed again at the current
                            // update rate.
                            SubscribeToEItems(LocalDataPool.Items, ref updaterate);
                        }

                    }
                    catch (Exception e)
                    {
                        Utilities.WriteError("Unable to process given modbus item. " + Environment.NewLine + "Exception: " + e);
                    }

                }



            }


            Utilities.WriteLog("Loading item addresses from file configeration compleated");
            Utilities.WriteLog("Leaving ReadCSVConfig");

        }

        /// <summary>
        /// Depth-first search below the given nodes that returns true as soon as any descendant
        /// dictionary holds the ID as a key. The given nodes' own IDs are not checked, which is why
        /// the caller tests Children.ContainsKey first. Nodes with null Children are skipped.
        /// </summary>
        private static bool ChildExists(IEnumerable<IDeviceChild> children, string itemID)
        {
            foreach (IDeviceChild child in children)
            {
                if (child.Children == null)
                    continue;
                if (child.Children.ContainsKey(itemID) || ChildExists(child.Children.Values, itemID))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a branch hierachry which represents the items destination in the datapool, this allows items to be generic by not needing a explicit branch in the csv to represent the items destination
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns>List of ua branch nodes that represent the given items destination as a hierachry, with the last item in the branch being the final node</returns>
        private List<ModbusBranch> GetModbusBranches(string itemID)
        {
            // Returns the branches an ItemID passes through, top down, creating any that do not
            // exist yet. The last segment is the item itself and gets no branch, and an empty
            // result means the item belongs at the top level.
            List<ModbusBranch> Branches = new List<ModbusBranch>();
             
            if (Children == null || itemID.ToLower() == "n\a" || itemID.ToLower() == "" || itemID == "<root>")
                return Branches;

            List<string> Branchstrings = new List<string>();
            // Splits on "->" only outside double quotes, because the lookahead requires an even
            // number of quotes after the separator. For example, A->"B->C"->D gives A, "B->C"
            // (quotes kept) and D.
            Branchstrings = Regex.Split(itemID, "->(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))").ToList();


            if (Branchstrings.Count() <= 1)
                return Branches;

            if (Branchstrings != null && itemID!="\"\"")
            {
                ModbusBranch parentbranch = null;

                //Build Branch Nesting
                parentbranch = (ModbusBranch)Children.Values.FirstOrDefault(b => b.Type == ChildType.Branch && b.Name == Branchstrings[0]);
                if (parentbranch == null)
                {
                    parentbranch = new ModbusBranch(this, Branchstrings[0], Branchstrings[0]);
                    Children.Add(parentbranch.Name, parentbranch);
                }
                Branches.Add(parentbranch);
                Branchstrings.RemoveAt(0);

                // Handles the middle segments only; the loop stops before the last one. For
                // "Plant->Line->Tag" it finds or creates "Line" inside "Plant" with ItemID
                // "Plant->Line" and returns [Plant, Line], and the item goes into Line's children.
                for (int i = 0; i < Branchstrings.Count()-1; i++)
                {
                    // The first branch sits at the top of the device.
                    Dictionary<string, IDeviceChild> siblings = parentbranch == null ? Children : parentbranch.Children;
                    ModbusBranch childbranch = (ModbusBranch)siblings.Values.FirstOrDefault(b => b.Type == ChildType.Branch && b.Name == Branchstrings[i]);
                    if (childbranch == null)
                    {
                        // A nested branch's ItemID is its parent's ItemID plus "->" and its own
                        // name, while it is keyed under its parent by the name alone.
                        childbranch = new ModbusBranch(this, parentbranch == null ? Branchstrings[i] : parentbranch.ItemID + "->" + Branchstrings[i], Branchstrings[i]);
                        siblings.Add(childbranch.Name, childbranch);
                    }

                    parentbranch = childbranch;
                    Branches.Add(childbranch);
                }
            }

            return Branches;
        }

        /// <summary>
        /// Builds a reference branch for a path on a datapool server. A server with an empty ProgID
        /// that is not connected is connected first. A path that does not translate gives null.
        /// Otherwise an ordinary path gets its node ID in namespace 2, and the branch hangs under
        /// the given parent, or under the server itself when none is given.
        /// </summary>
        private EBranch CreateReferenceBranch(EComputer computer, EServer server, string branch_id, Resource parent = null)
        {
            if (string.IsNullOrEmpty(server.ProgID) && server.Connected == false)
            {
                server.Connect();
            }
            string opcERBranchPath;
            string opcERBranchSource;
            bool isSource;

            string expert_path = Interfaces.TranslatePathToExpert(computer.BrowsePath, server.ProgID, branch_id, PathSeparator, out opcERBranchPath, out opcERBranchSource, out isSource);
     
            if(expert_path == null)
            {
                return null;
            }

            ReferenceDescription description = null;

            if (isSource == false)
            { 
                description = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(expert_path, 2),
                    BrowseName = new Opc.Ua.QualifiedName(expert_path),
                    DisplayName = new Opc.Ua.LocalizedText(expert_path),
                };
            }
            else //If a source node, then we are using NS 0
            {
                description = new ReferenceDescription()
                {
                    NodeId = new ExpandedNodeId(expert_path),
                    BrowseName = new Opc.Ua.QualifiedName(expert_path),
                    DisplayName = new Opc.Ua.LocalizedText(expert_path),
                };
            }

            Resource parentrh = parent;
            if (parent == null)
            {
                parentrh = server;
            }

            return new UABranch(parentrh, description);
        }

        /// <summary>
        /// Ends every process that PortInformation reports on the port. A failure for one process
        /// is logged without stopping the others, and a failing availability check is logged as a
        /// whole.
        /// </summary>
        private void KillPortOccupant(int port)
        {
            
            try
            {
                Utilities.WriteLog($"Checking if any aplications are running on port {port}");
                List<PortInformation> portDetails;

                if (!PortInformation.CheckPortAvailability(port, out portDetails))
                {
                    Utilities.WriteLog($"Found {portDetails.Count()} application(s) running on port {port}");
                    foreach (var info in portDetails)
                    {
                        try
                        {
                            Utilities.WriteLog($"Attempting to kill process \"{info.ProcessName}\" [ID: {info.ProcessID}]");
                            var p = info.GetProcess();
                            if (p != null) p.Kill();
                            Utilities.WriteLog($"Successfully killed process\"{info.ProcessName}\" [ID: {info.ProcessID}]");
                        }
                        catch (Exception e)
                        {
                            Utilities.WriteError($"An error occured when killing process \"{info.ProcessName}\" [ID: {info.ProcessID}]" + Environment.NewLine + "Error: " + e);
                        }
                    }
                }
                else
                    Utilities.WriteLog($"No applications running on port {port}");
            }
            catch (Exception e)
            {
                Utilities.WriteError($"An error occured when checking port {port} avaliblility" + Environment.NewLine + "Exception: " + e);
            }
        }

        /// <summary>
        /// One netstat row: owning process ID, local port and protocol name.
        /// </summary>
        public class NetstatPortEntry
        {
            public int PID { get; set; }
            public int Port { get; set; }
            public string Protocol { get; set; }
        }

        /// <summary>
        /// Ends only the first process whose local port equals the given one, whatever its protocol
        /// or connection state; other processes on the same port stay. GetAllProcesses is called
        /// outside the try, so its exceptions reach the caller.
        /// </summary>
        private void KillPortOccupantOld(int port)
        {
            List<NetstatPortEntry> prcList = GetAllProcesses();

            if (prcList.Any(p => p.Port == port))
            {
                try
                {
                    Utilities.WriteLog("Killing processes on port " + port.ToString());
                    var process = Process.GetProcessById(prcList.First(p => p.Port == port).PID);
                    process.Kill();
                    Utilities.WriteLog("Killing processes on port " + port.ToString());
                }
                catch (Exception e)
                {
                    Utilities.WriteError("Unable to kill processes on port " + port.ToString() + Environment.NewLine + "Exception" + e.Message);
                }



            }
            else
            {
                Utilities.WriteLog("No process to kill!");
            }
        }

        private List<NetstatPortEntry> GetAllProcesses()
        {
            // There is no netstat.exe off Windows: LiteInterfaces reads the same table there (from /proc/net).
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                using (var table = new LiteInterfaces.NetworkStatistics.IPHelperWrapper())
                    return table.GetAllConnections().Select(c => new NetstatPortEntry { Protocol = c.Protocol.ToString(), Port = (int)c.LocalPort, PID = (int)c.ProcessID }).ToList();
            }
          
            // On Windows the table comes from netstat.exe: -a lists all sockets, -n keeps
            // addresses numeric so the port can be parsed, and -o adds the owning PID as the last
            // column.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "netstat.exe";
            startInfo.Arguments = "-a -n -o";
            startInfo.WindowStyle = ProcessWindowStyle.Maximized;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            Process p = new Process();
            p.StartInfo = startInfo;
            p.Start();
            StreamReader stdOutput = p.StandardOutput;
            // Standard output is read to the end before WaitForExit, because waiting first could
            // hang once netstat fills the pipe buffer and blocks on writing.
            string strOutput = stdOutput.ReadToEnd();
            p.WaitForExit();

            // A nonzero exit code throws, and KillPortOccupantOld does not catch it.
            if (p.ExitCode != 0)
                throw new Exception("somethign broke");

            List<NetstatPortEntry> prcList = new List<NetstatPortEntry>();

            string[] lines = Regex.Split(strOutput, "\r\n");
            for (int i = 0; i < lines.Length; i++)
            {
                // Header lines start with "Proto". Lines with two tokens or fewer, such as the
                // title and blank lines, are skipped by the length check below.
                if (lines[i].Trim().StartsWith("Proto"))
                {
                    continue;
                }

                string[] parts = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int len = parts.Length;
                if (len > 2)
                {
                    // Token 0 is the protocol, the port is the text after the last ':' of token 1
                    // (so bracketed IPv6 forms also parse), and the PID is the last token. This
                    // holds both for TCP rows with a state and for UDP rows without one. For
                    // example, "TCP <local>:502 <remote> LISTENING 1234" gives port 502 and PID
                    // 1234. A longer line in any other form makes int.Parse throw.
                    prcList.Add(new NetstatPortEntry()
                    {
                        Protocol = parts[0],
                        Port = int.Parse(parts[1].Split(new char[] { ':' }).Last()),
                        PID = int.Parse(parts[len - 1])
                    });
                }
            }

            return prcList;
        }

        private void CheckBuildDate()
        {
            //Log the current assembly's build time
            try
            {
                // Logs the linker timestamp converted to UTC; any failure is logged and startup
                // continues.
                Utilities.WriteLog("Assembly build timestamp is {0} (UTC)",
                    Utilities.GetLinkerTime(Assembly.GetExecutingAssembly()).ToUniversalTime().ToString());
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }

        }

        private static string GetAssemblyPath()
        {
            // CodeBase is a file URI. UriBuilder gives its escaped path, and UnescapeDataString
            // restores characters such as spaces before the folder name is taken.
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        private ModbusItem.BackendInterfaceType GetBackendType(string type)
        {

            // Lowercases the text, then tries the full-name mapping before the letter mapping.
            // Unmatched text gives Unknown, and null text throws.
            type = type.ToLower();
            if(ModbusItem.Mappings.ContainsKey(type))
                return ModbusItem.Mappings[type];
            else if(ModbusItem.LetterMappings.ContainsKey(type))
                return ModbusItem.LetterMappings[type];
            else
                return ModbusItem.BackendInterfaceType.Unknown;
        }

        private delegate void logDataChangedCallback();
        private delegate void registersChangedCallback(int register, int numberOfRegisters);

        /// <summary>
        /// Called by the engine after a client writes coils, with the first coil and the count. An
        /// item is refreshed only when its first address equals the first written coil: a write
        /// covering 11 to 14 updates items starting at 11 but not one starting at 12. Single-coil
        /// items get a bool and are pushed to the datapool; multi-coil items get a 0/1 string in
        /// address order without that push. Branches are searched recursively.
        /// </summary>
        private void CoilsChanged(int coil, int numberOfCoil)
        {
            List<int> addresses = new List<int>();
            // A zero or negative count returns before anything is touched.
            if (numberOfCoil <= 0)
                return;
            else
                for (int i = 0; i < numberOfCoil; i++)
                    addresses.Add(coil + i);

            foreach (KeyValuePair<string, IDeviceChild> child in Children)
            {
                if (child.Value.Type == ChildType.Item && (child.Value as ModbusItem).BackendInterface == ModbusItem.BackendInterfaceType.Coils && (child.Value as ModbusItem).Addresses[0] == addresses[0])
                {
                    if ((child.Value as ModbusItem).Addresses.Count() == 1)
                    {
                        (child.Value as ModbusItem).SetValue(ServerEngine.coils[(child.Value as ModbusItem).Addresses[0]]);
                        ModbusItem modbusitem = (child.Value as ModbusItem);
                        UpdateDatapoolItem(modbusitem);
                    }
                    else if ((child.Value as ModbusItem).Addresses.Count() > 0)
                    {
                        string value = "";
                        for (int i = 0; i < (child.Value as ModbusItem).Addresses.Count(); i++)
                            if (ServerEngine.coils[(child.Value as ModbusItem).Addresses[i]])
                                value += "1";
                            else
                                value += "0";

                        (child.Value as ModbusItem).SetValue(value);
                    }
                }
                else if (child.Value.Type == ChildType.Branch)
                {
                    CoilsChangedRecursion(coil, numberOfCoil, child.Value);
                }
            }

            Utilities.WriteLog("Updated coils");
        }

        /// <summary>
        /// Applies the same matching and updates as CoilsChanged to one branch's children and
        /// repeats for nested branches; it logs once per branch visited.
        /// </summary>
        private void CoilsChangedRecursion(int coil, int numberOfCoil, IDeviceChild branch)
        {
            List<int> addresses = new List<int>();
            if (numberOfCoil <= 0)
                return;
            else
                for (int i = 0; i < numberOfCoil; i++)
                    addresses.Add(coil + i);

            foreach (KeyValuePair<string, IDeviceChild> child in branch.Children)
            {
                if (child.Value.Type == ChildType.Item && (child.Value as ModbusItem).BackendInterface == ModbusItem.BackendInterfaceType.Coils && (child.Value as ModbusItem).Addresses[0] == addresses[0])
                {
                    if ((child.Value as ModbusItem).Addresses.Count() == 1)
                    {
                        (child.Value as ModbusItem).SetValue(ServerEngine.coils[addresses[0]]);

                        ModbusItem modbusitem = (child.Value as ModbusItem);
                        UpdateDatapoolItem(modbusitem);

                    }
                    else if ((child.Value as ModbusItem).Addresses.Count() > 0)
                    {
                        string value = "";
                        for (int i = 0; i < (child.Value as ModbusItem).Addresses.Count(); i++)
                            if (ServerEngine.coils[(child.Value as ModbusItem).Addresses[i]])
                                value += "1";
                            else
                                value += "0";

                        (child.Value as ModbusItem).SetValue(value);
                    }
                }
                else if (child.Value.Type == ChildType.Branch)
                {
                    CoilsChangedRecursion(coil, numberOfCoil, child.Value);
                }
            }

            Utilities.WriteLog("Updated coils");
        }

        /// <summary>
        /// Called after a client writes holding registers. Matching is wider than for coils: an
        /// item is refreshed when its first address lies anywhere in the written range. A write of
        /// 20 to 23 therefore updates items starting at 20, 21, 22 or 23. The value is decoded by
        /// GetRegistersValue, every matched item is pushed to the datapool, and items with no
        /// addresses are skipped.
        /// </summary>
        private void HoldingRegistersChanged(int register, int numberOfRegisters)
        {
            List<int> addresses = new List<int>();
            if (numberOfRegisters <= 0)
                return;
            else
                for (int i = 0; i < numberOfRegisters; i++)
                    addresses.Add(register + i);

            foreach (KeyValuePair<string, IDeviceChild> child in Children)
            {
                if (child.Value.Type == ChildType.Item && (child.Value as ModbusItem).Addresses.Count() > 0 && (child.Value as ModbusItem).BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters && addresses.Any(x => x == (child.Value as ModbusItem).Addresses[0]))
                {
                    var value = GetRegistersValue(child.Value as ModbusItem);
                    (child.Value as ModbusItem).SetValue(value);
                    UpdateDatapoolItem(child.Value as ModbusItem);
                }
                else if (child.Value.Type == ChildType.Branch)
                {
                    HoldingRegistersChangedRecursion(register, numberOfRegisters, child.Value);
                }
            }

            Utilities.WriteLog("Updated Holding Registers");
        }

        /// <summary>
        /// Per-branch counterpart of HoldingRegistersChanged, recursing into nested branches.
        /// </summary>
        private void HoldingRegistersChangedRecursion(int register, int numberOfRegisters, IDeviceChild branch)
        {
            List<int> addresses = new List<int>();
            if (numberOfRegisters <= 0)
                return;
            else
                for (int i = 0; i < numberOfRegisters; i++)
                    addresses.Add(register + i);

            foreach (KeyValuePair<string, IDeviceChild> child in branch.Children)
            {
                if (child.Value.Type == ChildType.Item && (child.Value as ModbusItem).Addresses.Count() > 0 && (child.Value as ModbusItem).BackendInterface == ModbusItem.BackendInterfaceType.HoldingRegisters && addresses.Any(x => x == (child.Value as ModbusItem).Addresses[0]))
                {
                    var value = GetRegistersValue(child.Value as ModbusItem);
                    (child.Value as ModbusItem).SetValue(value);
                    UpdateDatapoolItem(child.Value as ModbusItem);
                }
                else if (child.Value.Type == ChildType.Branch)
                {
                    HoldingRegistersChangedRecursion(register, numberOfRegisters, child.Value);
                }
            }

            Utilities.WriteLog("Updated Holding Registers");
        }

        /// <summary>
        /// Turns the engine's protocol log into log lines, reading entries until the first null.
        /// For requests, codes below 5 are reads with start and quantity, 5 and 6 write one coil or
        /// register, 15 and 16 write several, and 23 reads and writes in one request. Responses
        /// with an exception code go to the error log with the error code in hex, and other
        /// responses list what was sent. Any exception ends the pass silently.
        /// </summary>
        private void LogDataChanged()
        {
            try
            {
                string logmessage;
                for (int i = 0; i < ServerEngine.ModbusLogData.Length; i++)
                {
                    if (ServerEngine.ModbusLogData[i] == null)
                    {
                        break;
                    }
                    if (ServerEngine.ModbusLogData[i].request)
                    {
                        logmessage = ServerEngine.ModbusLogData[i].timeStamp.ToString("H:mm:ss.ff") + " Request from Client - Functioncode: " + ServerEngine.ModbusLogData[i].functionCode.ToString();
                        if (ServerEngine.ModbusLogData[i].functionCode < 5)
                        {
                            logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " Quantity: " + ServerEngine.ModbusLogData[i].quantity.ToString();
                        }
                        if (ServerEngine.ModbusLogData[i].functionCode == 5)
                        {
                            logmessage = logmessage + " ; Output Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " Output Value: ";
                            // A single-coil write carries 0xFF00 for on and 0x0000 for off; any
                            // other word adds no text.
                            if (ServerEngine.ModbusLogData[i].receiveCoilValues[0] == 0x0000) logmessage += "False";
                            if (ServerEngine.ModbusLogData[i].receiveCoilValues[0] == 0xFF00) logmessage += "True";
                        }
                        if (ServerEngine.ModbusLogData[i].functionCode == 6)
                        {
                            logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " Register Value: " + ServerEngine.ModbusLogData[i].receiveRegisterValues[0].ToString();
                        }
                        if (ServerEngine.ModbusLogData[i].functionCode == 15)
                        {
                            logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " Quantity: " + ServerEngine.ModbusLogData[i].quantity.ToString() + " Byte Count: " + ServerEngine.ModbusLogData[i].byteCount.ToString() + " Values Received: ";
                            for (int j = 0; j < ServerEngine.ModbusLogData[i].quantity; j++)
                            {
                                UInt16 v = 0;
                                // Coil values come packed sixteen to a word: coil j is bit j % 16
                                // of word j / 16, so coil 17 is bit 1 of word 1.
                                int c = j % 16;
                                if (i == ServerEngine.ModbusLogData[i].quantity - 1 && (ServerEngine.ModbusLogData[i].quantity) % 2 != 0)
                                {
                                    if (c < 8)
                                        c += 8;
                                    else
                                        c -= 8;
                                }
                                int test = 1;
                                test <<= c;
                                if ((ServerEngine.ModbusLogData[i].receiveCoilValues[j / 16] & (UInt16)test) == 0x00)
                                    v = 0;
                                else
                                    v = 1;
                                if (v == 0)
                                    logmessage += " False";
                                else
                                    logmessage += " True";
                            }
                        }
                        if (ServerEngine.ModbusLogData[i].functionCode == 16)
                        {
                            logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " Quantity: " + ServerEngine.ModbusLogData[i].quantity.ToString() + " Byte Count: " + ServerEngine.ModbusLogData[i].byteCount.ToString() + " Values Received: ";
                            for (int j = 0; j < ServerEngine.ModbusLogData[i].quantity; j++)
                            {
                                logmessage = logmessage + " " + ServerEngine.ModbusLogData[i].receiveRegisterValues[j].ToString();
                            }
                        }
                        if (ServerEngine.ModbusLogData[i].functionCode == 23)
                        {
                            logmessage = logmessage + " ; Starting Address Read: " + ServerEngine.ModbusLogData[i].startingAddressRead.ToString() + " ; Quantity Read: " + ServerEngine.ModbusLogData[i].quantityRead.ToString() +
                            " ; Starting Address Write: " + ServerEngine.ModbusLogData[i].startingAddressWrite.ToString() + " ; Quantity Write: " + ServerEngine.ModbusLogData[i].quantityWrite.ToString() +
                            " ; Byte Count: " + ServerEngine.ModbusLogData[i].byteCount.ToString() + " ; Values Received: ";
                            for (int j = 0; j < ServerEngine.ModbusLogData[i].quantityWrite; j++)
                            {
                                logmessage = logmessage + " " + ServerEngine.ModbusLogData[i].receiveRegisterValues[j].ToString();
                            }
                        }

                        Utilities.WriteLog(logmessage);
                    }
                    if (ServerEngine.ModbusLogData[i].response)
                    {
                        if (ServerEngine.ModbusLogData[i].exceptionCode > 0)
                        {
                            logmessage = ServerEngine.ModbusLogData[i].timeStamp.ToString("H:mm:ss.ff");
                            // Error code in hexadecimal.
                            logmessage = logmessage + " Response To Client - Error code: " + Convert.ToString(ServerEngine.ModbusLogData[i].errorCode, 16);

                            logmessage = logmessage + " Exception Code: " + ServerEngine.ModbusLogData[i].exceptionCode.ToString();
                            Utilities.WriteError(logmessage);
                        }
                        else
                        {
                            logmessage = ServerEngine.ModbusLogData[i].timeStamp.ToString("H:mm:ss.ff") + " Response To Client - Functioncode: " + ServerEngine.ModbusLogData[i].functionCode.ToString();
                            if (ServerEngine.ModbusLogData[i].functionCode < 5)
                            {
                                logmessage = logmessage + " ; Bytecount: " + ServerEngine.ModbusLogData[i].byteCount.ToString() + " ; Send values: ";
                            }
                            if (ServerEngine.ModbusLogData[i].functionCode == 5)
                            {
                                logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " ; Output Value: ";
                                if (ServerEngine.ModbusLogData[i].receiveCoilValues[0] == 0x0000) logmessage += "False";
                                if (ServerEngine.ModbusLogData[i].receiveCoilValues[0] == 0xFF00) logmessage += "True";
                            }
                            if (ServerEngine.ModbusLogData[i].functionCode == 6)
                            {
                                logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " ; Register Value: " + ServerEngine.ModbusLogData[i].receiveRegisterValues[0].ToString();
                            }
                            if (ServerEngine.ModbusLogData[i].functionCode == 15)
                            {
                                logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " ; Quantity: " + ServerEngine.ModbusLogData[i].quantity.ToString();
                            }
                            if (ServerEngine.ModbusLogData[i].functionCode == 16)
                            {
                                logmessage = logmessage + " ; Starting Address: " + ServerEngine.ModbusLogData[i].startingAdress.ToString() + " ; Quantity: " + ServerEngine.ModbusLogData[i].quantity.ToString();
                            }
                            if (ServerEngine.ModbusLogData[i].functionCode == 23)
                            {
                                logmessage = logmessage + " ; ByteCount: " + ServerEngine.ModbusLogData[i].byteCount.ToString() + " ; Send Register Values: ";
                            }
                            if (ServerEngine.ModbusLogData[i].sendCoilValues != null)
                            {
                                for (int j = 0; j < ServerEngine.ModbusLogData[i].sendCoilValues.Length; j++)
                                {
                                    logmessage = logmessage + ServerEngine.ModbusLogData[i].sendCoilValues[j].ToString() + " ";
                                }
                            }
                            if (ServerEngine.ModbusLogData[i].sendRegisterValues != null)
                            {
                                for (int j = 0; j < ServerEngine.ModbusLogData[i].sendRegisterValues.Length; j++)
                                {
                                    logmessage = logmessage + ServerEngine.ModbusLogData[i].sendRegisterValues[j].ToString() + " ";
                                }
                            }

                            Utilities.WriteLog(logmessage);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }



        #endregion

        #region Datapool Helper Methods

        private bool CheckOPCExpertUAServer()
        {
            return true;
        }
        /// <summary>
        /// Checks if the localhost instance is connected to the datapool
        /// </summary>
        /// <returns></returns>
        private bool DatapoolCheck()
        {
            // Runs under datapool_lock, so it waits while the reconnect thread is mid-attempt. The
            // thread sleeps outside the lock, which leaves gaps for this check.
            lock (datapool_lock)
            {
                // A missing datapool client or Datapool branch reference is initialized first.
                if (LocalDataPool == null || LocalDatapoolBranch == null)
                {
                    InitializeLocalDatapoolBranch();
                }

                // Create Datapool UA Session if its has not been yet created
                if (LocalDataPool.Connected == false)
                {
                    // Try and reconnect
                    LocalDataPool.Connect();
                    // If a plain reconnect fails, the endpoints are discovered again and the
                    // connection is retried once. DefaultEndpoint is replaced with the first
                    // discovered endpoint only when one was already set.
                    if (!LocalDataPool.Connected)
                    {
                        //Most likely the security on the UA Server has been changed, so we need to rediscover the endpoints and connect
                        LocalDataPool.DiscoverEndPoints(true);
                        var result = LocalDataPool.GetEndpoints();
                        if (LocalDataPool.DefaultEndpoint != null) LocalDataPool.DefaultEndpoint = new ConfiguredEndpoint(null, result.FirstOrDefault());
                        LocalDataPool.Connect();
                    }
                }

                // Check if its still not been initlized
                if (LocalDataPool.Connected == false)
                {
                    // False only after both attempts left the session disconnected; true also
                    // covers a session that was already up.
                    return false;
                }

                return true;
            }
        }


        //Will sit in a endless loop and retry to connect to the data pool by making sure OPC Expert UA Server is Running
        private void DatapoolCheckThread()
        {

            // Loops until the session is connected, repeating the same steps as DatapoolCheck with
            // initialization logging silenced; exceptions are swallowed and the loop continues.
            bool ThreadSuccess = false;

            while (ThreadSuccess == false)
            {
                try
                {
                    lock (datapool_lock)
                    {
                        if (LocalDataPool == null || LocalDatapoolBranch == null)
                        {
                            InitializeLocalDatapoolBranch(silence: true);
                        }

                        // Create Datapool UA Session if its has not been yet created
                        if (LocalDataPool.Connected == false)
                        {
                            // Try and reconnect
                            LocalDataPool.Connect();

                            if (!LocalDataPool.Connected)
                            {
                                //Most likely the security on the UA Server has been changed, so we need to rediscover the endpoints and connect
                                LocalDataPool.DiscoverEndPoints(true);
                                var result = LocalDataPool.GetEndpoints();
                                if (LocalDataPool.DefaultEndpoint != null) LocalDataPool.DefaultEndpoint = new ConfiguredEndpoint(null, result.FirstOrDefault());
                                LocalDataPool.Connect();
                            }
                        }

                        if (LocalDataPool.Connected)
                        {
                            ThreadSuccess = true;
                        }
                    }

                    // The five-second pause happens after the lock is released, so other callers
                    // can use the session between attempts.
                    Thread.Sleep(5000);
                }
                catch (Exception e)
                {
                }

            }
        }

        /// <summary>
        /// Public so Initialize can Join it while waiting for the first connection.
        /// </summary>
        public Thread _ReconnectToDataPool;

        private void StartDatapoolReconnect()
        {
            // Does nothing while the session is connected. An existing thread in the Running or
            // Background state is left alone instead of starting another.
            if (LocalDataPool.Connected == false)
            {
                try
                {
                    if (_ReconnectToDataPool != null)
                        if (_ReconnectToDataPool.ThreadState == System.Threading.ThreadState.Running || _ReconnectToDataPool.ThreadState == System.Threading.ThreadState.Background)
                            return;


                    _ReconnectToDataPool = new Thread(new ThreadStart(DatapoolCheckThread));
                    // Marked as background so a pending reconnect loop does not keep the process
                    // alive on shutdown.
                    _ReconnectToDataPool.IsBackground = true;
                    _ReconnectToDataPool.Start();
                }
                catch (Exception e)
                {
                    Utilities.WriteError("Unable to startup Datapool reconection Thread" + Environment.NewLine + "Exception: " + e);
                }
            }
        }
        #endregion

        #region Subscription Update Methods

        /// <summary>
        /// List form: converts the items with ConcreteToDictionary and defers to the dictionary
        /// overload.
        /// </summary>
        public bool SubscribeToEItems(List<EItem> items, ref int rate)
        {
            //Update Subscriptions
            return SubscribeToEItems(items.ConcreteToDictionary(), ref rate);
        }

        private bool SubscribeToEItems(Dictionary<string, EItem> items, ref int rate)
        {
            try
            {
                // Groups the items by their server; each server is connected if needed and
                // subscribed in one call, and the rate logged afterwards is the by-ref value after
                // that call. A server whose subscription fails makes the method return false at
                // once, leaving later servers unsubscribed. An exception is logged and yields
                // true.
                foreach (var server in items.GroupBy(i => i.Value.Server))
                {
                    if (!server.Key.Connected)
                    {
                        server.Key.Connect();
                    }

                    var _items = server.ConcreteSelectValuesToList();

                    server.Key.RunStartSequence = true;
                    Utilities.WriteLog("Attempting to subscribe to {0} item(s) from \"{1}\"", _items.Count, server.Key.UserFriendlyName);
                    if (server.Key.SubscribeToItems(_items, ref rate))
                    {
                        foreach (var eitem in server)
                        {

                            // Every item of the successful server is stamped with the current time
                            // under its BrowsePath, replacing any earlier stamp.
                            EItemSubscriptionTimestamps[eitem.Value.BrowsePath] = DateTime.Now;
                        }


                        Utilities.WriteLog("Successfully subscribe to {0} item(s) from \"{1}\" at an update rate of {2}", _items.Count, server.Key.UserFriendlyName, rate);
                    }
                    else return false;
                }
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }

            return true;
        }

        public bool UnsubscribeToEItems(List<EItem> items)
        {
            return UnsubscribeToEItems(items.ConcreteToDictionary());
        }

        /// <summary>
        /// Unsubscribes per server, connecting first when needed; a server that still cannot
        /// connect is logged and skipped. The result is true in every case, including exceptions,
        /// which are logged.
        /// </summary>
        private bool UnsubscribeToEItems(Dictionary<string, EItem> items)
        {
            try
            {
                foreach (var server in items.GroupBy(i => i.Value.Server))
                {
                    if (!server.Key.Connected)
                    {
                        server.Key.Connect();
                    }

                    if (server.Key.Connected)
                    {
                        var _items = server.ConcreteSelectValuesToList();
                        Utilities.WriteLog("Attempting to unsubscribed from {0} item(s) from \"{1}\"", _items.Count, server.Key.UserFriendlyName);
                        server.Key.UnSubscribeToItems(_items, false);

                        // Timestamps are cleared for every item in the whole input, not just this
                        // server's group; missing keys are ignored.
                        foreach (var eitem in items)
                        {
                            if (EItemSubscriptionTimestamps.ContainsKey(eitem.Value.BrowsePath))
                            {
                                EItemSubscriptionTimestamps.Remove(eitem.Value.BrowsePath);
                            }
                        }

                        Utilities.WriteLog("Successfully unsubscribed to {0} item(s) from \"{1}\"", _items.Count, server.Key.UserFriendlyName);
                    }
                    else
                    {
                        Utilities.WriteLog("Could not unsubscribe to items because Server \"{0} ({1})\" was not connected", server.Key.ProgID, server.Key.UserFriendlyName);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WriteLog(e);
            }

            return true;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles only "SubscriptionUpdate", where the sender is the list of changed datapool
        /// items. Items from servers other than the local datapool, compared by ProgID without
        /// case, are skipped. For each remaining item, the ModbusItems listed under its BrowsePath
        /// take its properties and have its value parsed into the engine, so Modbus clients see the
        /// source value. A null value or a parse failure is logged and ends the rest of that batch.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SubscriptionUpdate":
                        {
                            var items = sender as List<EItem>;
                            if (items == null)
                            {
                                return;
                            }

                            foreach (var item in items)
                            {
                                if (item.Server.ProgID.ToLower() != LocalDataPool.ProgID.ToLower())
                                {
                                    continue;
                                }

                                string path = item.BrowsePath;

                                List<IDeviceChild> children;
                                if (ChildrenHierarychy.TryGetValue(path, out children))
                                {
                                    foreach (IDeviceChild child in children)
                                    {
                                        ModbusItem modbusItem = child as ModbusItem;
                                        if (modbusItem != null)
                                        {
                                            modbusItem.SetProperties(item.Properties);
                                            ParseValueIntoItem(ref modbusItem, item.Properties.Value.ToString());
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

        private void InitializeLocalDatapoolBranch(bool silence = false)
        {
            try
            {
                if (LocalDataPool == null)
                {
                    LocalDataPool.PropertyChanged += OnPropertyChanged;
                }

                // Connects the session if needed, then looks among the top-level browse results
                // for the branch whose BrowsePath is "Datapool"; if none is found, a reference
                // branch is built for it. The silence flag suppresses all logging, which the
                // reconnect thread uses so it does not write a log entry every five seconds.
                if (LocalDataPool.Connected == false)
                {
                    LocalDataPool.Connect();
                }

                if (LocalDataPool.Connected)
                {
                    if (LocalDatapoolBranch == null)
                    {
                        List<Resources.Resource> Datapools = LocalDataPool.Browse();
                        foreach (Resources.Resource node in Datapools)
                        {
                            Resources.EBranch datapool = node as Resources.EBranch;

                            if (datapool != null && datapool.BrowsePath == "Datapool")
                            {
                                LocalDatapoolBranch = datapool;
                                break;
                            }
                        }
                    }

                    if (LocalDatapoolBranch == null)
                    {
                        LocalDatapoolBranch = CreateReferenceBranch(LocalComputer, LocalDataPool, "Datapool");
                    }
                    if (!silence) Utilities.WriteLog("Successfully created reference for \"{0}\" and \"{1}\"", LocalDataPool.UserFriendlyName, LocalDatapoolBranch.UserFriendlyName);
                }
                else
                {
                    if (!silence) Utilities.WriteError("Unable to connect to Datapool, this may be because OPC Expert UA Server is not finished initializing.");
                }

            }
            catch (Exception e)
            {
                if (!silence)
                {
                    Utilities.WriteLog("An error occured while browsing for Datapool, ensure that OPC Expert UA Server is running");
                    Utilities.WriteLog(e.ToString());
                }
            }
        }

        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Events are switched off while the change is handled, since one save can raise
            // several Changed events, and switched back on at the end.
            ConfigFileWatcher.EnableRaisingEvents = false;

            Debugging.LogTrace.WriteInfo("Detected a write has been performed in the configuration file");
            Debugging.LogTrace.WriteInfo("Configuration file has been modified");


            //Ensure that remnants of the server are dead and clear
            try
            {
                // Outside the host process, any change to or deletion of the CSV exits the whole
                // process with code 0. Inside the host, nothing is reloaded here.
                if (!RunningInsideExpert())
                    Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("Encountered an error refreshing the configuration file: " + ex.ToString());
            }


            ConfigFileWatcher.EnableRaisingEvents = true;


        }

        private bool RunningInsideExpert()
        {
            try
            {
                // Compares the current process name exactly, case included and without extension;
                // any failure counts as not running inside the host.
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

        /// <summary>
        /// Reads the item's addresses from the holding-register table and decodes them by count and
        /// the item's Properties.DataType. One register gives a bool (nonzero is true) or a short;
        /// two give a string, float or int; four give a string, double or long. Any other nonzero
        /// count gives a string of two characters per register. An empty address list or an
        /// exception is logged and yields null. For example, one register holding -2 on a bool item
        /// gives true.
        /// </summary>
        private object GetRegistersValue(ModbusItem modbusItem)
        {
            try
            {
                int[] addresses = new int[modbusItem.Addresses.Count()];
                for (int i = 0; i < addresses.Length; i++)
                    addresses[i] = ServerEngine.holdingRegisters[modbusItem.Addresses[i]];

                switch (addresses.Length)
                {
                    case 1:
                        if (modbusItem.Properties.DataType == typeof(bool))
                        {
                            if ((short)addresses[0] == 0)
                                return false;
                            else
                                return true;
                        }
                        else
                            return (short)addresses[0];
                    case 2:
                        if (modbusItem.Properties.DataType == typeof(string))
                            return ModbusClient.ConvertRegistersToString(addresses, 0, addresses.Length * 2);
                        if (modbusItem.Properties.DataType == typeof(Single))
                            return ModbusClient.ConvertRegistersToFloat(addresses);
                        return ModbusClient.ConvertRegistersToInt(addresses);
                    case 4:
                        if (modbusItem.Properties.DataType == typeof(string))
                            return ModbusClient.ConvertRegistersToString(addresses, 0, addresses.Length * 2);
                        if (modbusItem.Properties.DataType == typeof(double))
                            return ModbusClient.ConvertRegistersToDouble(addresses);
                        return ModbusClient.ConvertRegistersToLong(addresses);
                    default:
                        if (addresses.Length != 0)
                            return ModbusClient.ConvertRegistersToString(addresses, 0, addresses.Length * 2);
                        else
                            Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine
                                + "Cause: An odd number of addresses have been given to this item, while OPC Expert was expecting an even number of addresses" + Environment.NewLine
                                + "Suggested Action: Make sure either to seperate given addresses to indiviual items or have an even number of addresses");
                        return null;
                }



            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine
                + "Cause: " + e);
            }

            return null;
        }

        /// <summary>
        /// Return page directory, create if does not exist
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private string GetPagesDirectory(string directory)
        {
            // Creates the Pages folder on demand; CreateDirectory also creates any missing parent
            // folders.
            directory = Path.Combine(directory, "Pages");

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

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
        #endregion


        #region Class Members
        /// <summary>
        /// Device flag set by Connect and cleared by Disconnect; it does not track the datapool
        /// session.
        /// </summary>
        public bool Connected { get; set; }

        public UAServer LocalDataPool { get; set; }
        public bool IsDemo { get { return DEMOMODE; } }

        public bool GetDemoDiscreteBool { get { return ServerEngine.discreteBool; } }
        public Int16 GetDemoRegisterCounter { get { return (Int16)ServerEngine.registerCounter; } }

        public string NodeID { get; set; }

        /// <summary>
        /// Filled by InitializeLocalDatapoolBranch; while it is null, DatapoolCheck reruns that
        /// initialization on every call.
        /// </summary>
        private EBranch LocalDatapoolBranch { get; set; }
        EComputer LocalComputer { get; set; }
        /// <summary>
        /// Set in Initialize from GetPluginPath unless already set; Browse builds the CSV path from
        /// it.
        /// </summary>
        private string ServiceDirectory { get; set; }
        private bool NetFrameworkMatch { get; set; }

        /// <summary>
        /// These names serve as ItemID, display name and dictionary key of the diagnostic items,
        /// and DiagnosticTimerCallback finds the items by them.
        /// </summary>
        private string slaveDiagnosticHeartbeatSecond = "Modbus Slave Heartbeat (Seconds)";
        private string slaveDiagnosticHeartbeatMinute = "Modbus Slave Heartbeat (Minutes)";
        private string slaveDiagnosticHeartbeatHour = "Modbus Slave Heartbeat (Hours)";
        private string slaveDiagnosticHeartbeatDateTime = "Modbus Slave Heartbeat (DateTime)";
        private string slaveDiagnosticLastPollTime = "Modbus Slave Last Poll Time";
        private string slaveDiagnosticPollsPerMinute = "Modbus Slave Polls Per Minute";
        private string slaveDiagnosticNumberOfClients = "Modbus Slave Connected Client Count";

        /// <summary>
        /// Created by CreateDiagnosticItems; DiagnosticTimerCallback dereferences it on every tick.
        /// </summary>
        public ModbusBranch ModbusDiagnosticItems;
        #endregion

        #region Class Variables

        /// <summary>
        /// Column map for item CSV rows. Each property is optional, so a missing column leaves it
        /// null, and Name lists the header texts accepted for it.
        /// </summary>
        public class CsvModbusFile
        {
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Backend Interface")]
            public string BackendInterface { get; set; }

            /// <summary>
            /// Accepts "Address Range", "Start Address" or "Address" as the header; the value is
            /// kept as text.
            /// </summary>
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Address Range", "Start Address", "Address")]
            public string AddressRange { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Length")]
            public string Length { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Item ID", "ItemID", "Modbus ItemID")]
            public string ItemID { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Name")]
            public string Name { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Item Type", "Data Type")]
            public string ItemType { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Initial Value")]
            public string InitialValue { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Source ItemID")]
            public string SourceItemID { get; set; }

            /// <summary>
            /// Permission column, used when no Backend Interface is given to choose between the
            /// read-only and writable tables.
            /// </summary>
            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Permission", "Client Access")]
            public string Permissions { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("Scan Rate", "ScanRate")]
            public string ScanRate { get; set; }

            [CsvHelper.Configuration.Attributes.Optional]
            [CsvHelper.Configuration.Attributes.Name("DemoMode", "Demo Mode")]
            public string DemoMode { get; set; }
        }

        /// <summary>
        /// Created by Initialize. All four Modbus tables are read and written through it, and it
        /// raises the coil and holding-register change events.
        /// </summary>
        private ModbusServer ServerEngine;

        /// <summary>
        /// Kept in a field so the running timer stays referenced; an unreferenced
        /// System.Threading.Timer can be collected and stop firing.
        /// </summary>
        private Timer _diagnosticTimer;

        #endregion


        #region Config File Watcher
        /// <summary>  
        /// Watch for changes in the item configuration file  
        /// </summary>  
        private static FileSystemWatcher ConfigFileWatcher;

        #endregion
    }
}
