/*
 * Keeps one EasyModbus ModbusClient per Modbus slave in MasterDictionary and presents the slaves'
 * data points to the rest of the program as an EServer. TCP slaves are keyed by "ip:port" and
 * serial slaves by port name; each key maps to one client. ReadItems adds a TCP client the first
 * time an item names an unknown slave, and that call runs Connect over every client.
 * SubscribeToItems groups items into subscriptions named after their update rate, going through
 * AddSubscription, AddDataChangedEvent, AddItems and EnableItems in that order. ReSubscribeItems
 * snapshots the subscriptions, clears them and rebuilds them the same way. ReadXml and WriteXml
 * carry the server's attributes and its items through XML.
 */
using CsvHelper.Configuration;
using Opc.Ua;
using Resources.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// An EServer whose items are ModbusMasterItem points; reads and writes go through the items
    /// themselves, and this class owns the client connections the items use.
    /// </summary>
    public class ModbusMasterServer : EServer, IXmlSerializable
    {

        /// <summary>
        /// Each member's value is the standard Modbus function code of the operation it names, so
        /// casting a member gives the code byte, e.g. WriteMultipleCoils gives 15.
        /// </summary>
        public enum CallType
        {
            ReadCoil = 0x01,    // 1 - Read Coil
            ReadDiscreteInput = 0x02,// 2 - Read Discrete Input
            ReadHoldingRegisters = 0x03,    // 3 - Read Holding Registers
            ReadInputRegisters = 0x04,    // 4 - Read Input Registers
            WriteSingleCoil = 0x05,// 5 - Write Single Coil
            WriteSingleHoldingRegister = 0x06,// 6 - Write Single Holding Register
            WriteMultipleCoils = 0x0F,// 15 - Write Multiple Coils
            WriteMultipleHoldingRegisters = 0x10// 16 - Write Multiple Holding Registers
        };

        public Dictionary<string, int> KnownSlaveTCPLocation { get; private set; }

        /// <summary>
        /// Keys are either ipAddress + ":" + port (TCP) or the serial port name (RTU). ReadItems
        /// looks clients up by an item's SlaveKey, so that key must match the text
        /// CreateSlaveConnection builds from the item's IPAddress and Port.
        /// </summary>
        public Dictionary<string, EasyModbus.ModbusClient> MasterDictionary { get; private set; } = new Dictionary<string, EasyModbus.ModbusClient>();

        public Parity Parity { get; private set; }

        public float StopBits { get; private set; } = 0;

        public int BaudRate { get; private set; } = 9600;

        /// <summary>
        /// The base class receives null as its pointer; the argument is used only as the ProgID,
        /// and only when it is a string. Initialize then fills in the defaults.
        /// </summary>
        public ModbusMasterServer(Resource parent, object pointer) : base(parent, null)
        {
            if (((pointer as string)) != null)
                ProgID = pointer as string;
            Initialize();
        }

        /// <summary>
        /// Runs from the constructor and again from ReadXml. Description and UserFriendlyName both
        /// copy ProgID, so ReadXml has to set the name after calling it.
        /// </summary>
        private void Initialize()
        {
            // An empty or whitespace ProgID becomes "N/A", so the names and browse path below
            // never start from a blank value.
            if (string.IsNullOrWhiteSpace(ProgID))
                ProgID = "N/A";

            Description = ProgID;
            UserFriendlyName = ProgID;
            Url = "N/A";

            BrowsePath = Computer.BrowsePath + DirectoryPathSeparator + UserFriendlyName;

            // The directory path is extended only when a parent exists: the parent's path plus one
            // entry for this server. Items read from XML copy this path and append their own
            // entry.
            if (Parent != null)
            {
                DirectoryPath.AddRange(Parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), ProgID));
            }

            // Creates the server's standard items under the expert diagnostics branch.
            base.CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
        }

        /// <summary>
        /// Hooks SubscriptionDataChanged onto a subscription's DataChanged event. Errors are logged
        /// and can put the server into Reconnecting.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            Debugging.LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            // The cast uses "as", so any other ISubscription type yields null and the next line
            // throws; that exception is then handled by the catch below.
            ModbusMasterSubscription subscriptionOpc = subscription as ModbusMasterSubscription;
            try
            {
                // Removing the handler before adding it keeps it attached exactly once, even when
                // the same subscription passes through here more than once.
                subscriptionOpc.DataChanged -= SubscriptionDataChanged;
                subscriptionOpc.DataChanged += SubscriptionDataChanged;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("17070701 - There was an error trying to add the datachanged event to the " + UserFriendlyName + " Server. Exception: " + e.Message);
                CheckException(e);
                if (CheckForDisconnection(e))
                {
                    this.State = ServerState.Reconnecting;
                }
                return;
            }

            Debugging.LogTrace.WriteInfo("Finished adding DataChanged event to the " + UserFriendlyName + " Server");
        }

        /// <summary>
        /// Returns the existing subscription that matches both name and update rate, with bExists
        /// set to true. Otherwise it builds a new ModbusMasterSubscription and stores it by name.
        /// It returns null when creation fails, and the rate is not changed here.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            {

                ModbusMasterSubscription rSub = null;
                Debugging.LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");
                try
                {
                    // Every stored subscription is assumed to be a ModbusMasterSubscription; the
                    // foreach cast throws for any other type, and the outer catch then returns
                    // null.
                    foreach (ModbusMasterSubscription os in Subscriptions.Values)
                        if (os.Name == sName && os.UpdateRate == iUpdateRate)
                        {
                            bExists = true;
                            rSub = os;
                        }

                    // Callers pass bExists as false; a true value on entry would skip creation and
                    // return whatever the search found.
                    if (!bExists)
                    {
                        try
                        {
                            Debugging.LogTrace.WriteInfo("Creating the new subscription to the " + UserFriendlyName + " Server");
                            rSub = new ModbusMasterSubscription(this, sName, iUpdateRate);
                        }
                        catch (Exception e)
                        {
                            Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                            CheckException(e);
                            if (CheckForDisconnection(e))
                            {
                                this.State = ServerState.Reconnecting;
                            }

                            return null;
                        }
                    }
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                    return null;
                }

                // Only a newly created subscription is stored. A reused one is already in the
                // dictionary under its name.
                if (!bExists)
                {
                    Subscriptions.TryAdd(rSub.Name, rSub);
                }
                Debugging.LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
                return rSub;
            }

        }

        /// <summary>
        /// Returns the branches first and then the items. When items exist, HasItems is set on both
        /// this server and the given level. The flag is never reset to false here.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> ltemp = new List<Resource>();
            ltemp.AddRange(Branches.Values);
            ltemp.AddRange(Items.Values);

            if (Items.Count > 0)
            {
                if (rLevel != null)
                    rLevel.HasItems = true;

                HasItems = true;
            }

            return ltemp;
        }

        /// <summary>
        /// Same listing as the overload above, with no level to flag.
        /// </summary>
        public override List<Resource> Browse()
        {
            List<Resource> ltemp = new List<Resource>();
            ltemp.AddRange(Branches.Values);
            ltemp.AddRange(Items.Values);

            if (Items.Count > 0)
                HasItems = true;

            return ltemp;
        }

        /// <summary>
        /// Converts the exception to its HRESULT through Marshal.GetHRForException and compares it
        /// as an unsigned value. Every path in this body returns false, so callers never switch to
        /// Reconnecting through this method. The last listed code only produces a log line.
        /// </summary>
        public override bool CheckForDisconnection(Exception e)
        {
            uint hr = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);
            switch (hr)
            {
                case 0x80004002:
                case 0x800706BA:
                case 0x800706BE:
                    try
                    {
                        return false;
                    }
                    catch (Exception e2)
                    {
                        Debugging.LogTrace.WriteError("16101342 - Exception: " + e2.Message);
                        if (System.Runtime.InteropServices.Marshal.GetHRForException(e2) == -2147023174)
                        {
                            Debugging.LogTrace.WriteError("16101343 - Exception: " + e2.Message);

                            return true;
                        }

                        return true;
                    }
                case 0x80131620:
                    Debugging.LogTrace.WriteError("Unable to read data from the transport connection: An established connection was aborted by the software in your host machine.");
                    break;
                default:
                    break;
            }

            return false;
        }
        /// <summary>
        /// Same code check on a raw error code; every path here also returns false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            switch (errorcode)
            {
                case 0x800706BA:
                case 0x800706BE:
                    try
                    {
                        return false;
                    }
                    catch (Exception e2)
                    {
                        if (System.Runtime.InteropServices.Marshal.GetHRForException(e2) == -2147023174)
                        {

                            return true;
                        }

                        return false;
                    }
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Clamps the requested rate and lowers MaxUpdateRate to it when it is faster. Example:
        /// with MaxUpdateRate 500, a rate of 1000 leaves it at 500, while a rate of 200 sets it to
        /// 200. ScanRate then follows MaxUpdateRate. Any exception is handed to CheckException and
        /// rethrown.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            Debugging.LogTrace.WriteMethodLog(true, "Checkupdaterate");
            // A negative rate is treated as 0 before any comparison is made.
            if (rate < 0)
                rate = 0;

            int requestRate = rate;
            bool result = false;

            try
            {
                Debugging.LogTrace.WriteInfo("Checking update rate for the update rate of: " + rate.ToString());

                Debugging.LogTrace.WriteInfo("Finished update rate for the update rate of: " + rate.ToString());
                try
                {
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("14072501 - there was a problem canceling the test subscription in CheckUpdateRate. Exception: " + e.Message);
                }


                if (rate > requestRate)
                {
                    MaxUpdateRate = rate;
                }


                // MaxUpdateRate values of -1 or 0 count as unset, so in those cases the requested
                // rate is always taken.
                if (rate >= MaxUpdateRate && MaxUpdateRate != -1 && MaxUpdateRate != 0)
                {
                }
                else
                {
                    MaxUpdateRate = rate;
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
                throw e;
            }

            // A ScanRate of -1 is treated as unset and takes MaxUpdateRate. A slower ScanRate is
            // lowered to it, e.g. 2000 becomes 500 when MaxUpdateRate is 500.
            if (ScanRate == -1 || ScanRate > MaxUpdateRate)
                ScanRate = MaxUpdateRate;

            result = true;
            Debugging.LogTrace.WriteMethodLog(false, "Checkupdaterate");
            return result;
        }

        /// <summary>
        /// Tries every client in MasterDictionary that is not yet connected, then derives the
        /// server state from the result. A failure is logged per client, so one unreachable slave
        /// does not stop the others from being tried.
        /// </summary>
        public override void Connect()
        {
            BState = BaseState.Waiting;
            State = ServerState.None;
            foreach (var master in MasterDictionary)
            {
                try
                {
                    if (!master.Value.Connected)
                        master.Value.Connect();
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError("Could not reach " + master.Value?.ToString() + " destination");
                }


            }

            // One connected client is enough for Connected and Asynchronous. With no clients at
            // all, Any is false and the server ends in Fail and Disconnected.
            if (MasterDictionary.Values.Any(x => x.Connected == true))
            {
                Connected = true;
                BState = BaseState.None;
                State = ServerState.Asynchronous;
            }
            else
            {
                BState = BaseState.Disconnected;
                State = ServerState.Fail;
                Connected = false;
            }
        }

        /// <summary>
        /// Takes one of three paths depending on the current state, then clears the Connected and
        /// IsReconnecting flags on all of them.
        /// </summary>
        public override void Disconnect()
        {
            Debugging.LogTrace.WriteMethodLog(true, "Attempting to disconnect the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
            // Already disconnected: nothing is torn down a second time.
            if (this._State == ServerState.Disconnected)
            {
            }
            else if (this._State == ServerState.Reconnecting)
            {

                // While reconnecting, the state is only marked Disconnected; monitoring and the
                // clients are left as they are.
                this.BState = BaseState.None;
                this.State = ServerState.Disconnected;
            }
            else
            {
                // Full shutdown order: monitoring and the subscription manager stop first, then
                // the state changes, then each client is disconnected.
                this.StopMonitoring();
                this.SubscriptionManager.Stop();

                try
                {
                    Debugging.LogTrace.WriteInfo("Removing shutdown event...");

                    Debugging.LogTrace.WriteInfo("Shutdown event removed");

                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("Error occurred removing shutdown event. Server: " + this.UserFriendlyName);
                }
                this.State = ServerState.Disconnected;
                // Clients stay in MasterDictionary after disconnecting, so a later Connect reopens
                // the same slaves.
                foreach (var master in MasterDictionary)
                {
                    master.Value.Disconnect();
                }

                try
                {
                    if (this.Pointer != null)
                    {
                        try
                        {
                            Debugging.LogTrace.WriteInfo("Calling disconnect on Server Pointer on the  " + this.UserFriendlyName + " server from the " + this.Computer.UserFriendlyName + " computer...");

                            Debugging.LogTrace.WriteInfo("Successfully disconnected  " + this.UserFriendlyName + " server from the " + this.Computer.UserFriendlyName + " computer...");
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("An error occurred disconnecting the server." + Environment.NewLine + "The windows error is:" + Environment.NewLine + e.ToString());
                }

                // Queues an information message that the disconnect completed; EnqueueIfUnique is
                // used for every message this class queues.
                ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
                ri.Source = this.GetType().Name;
                ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                ri.ErrorCode = 2264924160;
                ri.DestinationComputerName = null;
                ri.Description = "Disconnected from " + this.UserFriendlyName + " successfully.";
                ri.Date = DateTime.Now;
                this.ResourceInfo.EnqueueIfUnique(ri);
            }

            this.Connected = false;
            this.IsReconnecting = false;

            Debugging.LogTrace.WriteMethodLog(false, "Disconnected the " + this.UserFriendlyName + " server from the " + this.Computer.UserFriendlyName + " computer.");
        }

        /// <summary>
        /// No item properties are fetched for Modbus points; the method returns false.
        /// </summary>
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            return false;
        }

        /// <summary>
        /// Returns one container per requested item, each built with Good status before any device
        /// access. When Options.CacheRead is set, the containers are returned without reading.
        /// Otherwise each ModbusMasterItem whose client is connected reads itself. Other item types
        /// stay in the result but are not read here.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            // Keyed by item, so a list holding the same item twice makes Add throw
            // ArgumentException.
            Dictionary<EItem, ItemContainer> sendBack = new Dictionary<EItem, ItemContainer>();

            foreach (EItem item in lItems)
            {
                sendBack.Add(item, new ItemContainer(item, Opc.Ua.StatusCode.Good));
            }

            if (Options.CacheRead)
                return sendBack.Values.ToList();

            // Sorting by SlaveKey puts all reads for one slave next to each other.
            var tempItemsToRead = lItems.OfType<ModbusMasterItem>().OrderBy(q => q.SlaveKey).ToList();

            // add the connection if it doesn't already exist
            for (int i = 0; i < tempItemsToRead.Count; i++)
            {
                // Adds the TCP client for an unseen slave on first use. That call also runs
                // Connect across every client, so the check below sees the fresh state.
                if (!MasterDictionary.ContainsKey(tempItemsToRead[i].SlaveKey))
                    CreateSlaveConnection(tempItemsToRead[i].IPAddress, tempItemsToRead[i].Port);

                // Items of a slave that is not connected are skipped, and their container keeps
                // the status it was built with.
                if (MasterDictionary[tempItemsToRead[i].SlaveKey].Connected)
                    tempItemsToRead[i].Read();
            }

            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);

            ri.Source = this.GetType().Name;
            // Singular or counted wording. An empty list takes the counted branch ("0 items"), so
            // lItems[0] is never touched.
            if (lItems.Count() == 1)
                ri.Description = "Polled (Device Read) " + lItems[0].UserFriendlyName + " from " + this.UserFriendlyName;
            else
                ri.Description = "Polled (Device Read) " + lItems.Count().ToString() + " items from " + this.UserFriendlyName;

            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 2264924160;
            this.ResourceInfo.EnqueueIfUnique(ri);

            // Update DiagDevice.LastContact with the current DateTime upon read.
            DiagnosticItem diagItem = this.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
            // LastContact is stamped after every non-cached read pass, even if no item was
            // actually connected.
            if (diagItem != null)
                diagItem.ForceWrite(DateTime.Now);

            return sendBack.Values.ToList();
        }

        /// <summary>
        /// Removes the subscription from the dictionary by name and takes its items out of
        /// ActiveItems. A null or unknown subscription returns quietly. The DataChanged handler is
        /// not detached here; RemoveDataChangedEvent does that separately.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            {

                if (Subscription == null)
                    return;

                if (!Subscriptions.ContainsKey(Subscription.Name))
                    return;

                //Unsubscribe from subscription
                try
                {
                    ISubscription trash;
                    Subscriptions.TryRemove(Subscription.Name, out trash);
                    // Make sure the active items are removed from the list of active items.
                    this.ActiveItems = this.ActiveItems.Except(Subscription.Items).ToList();
                    Debugging.LogTrace.WriteInfo("Removing the \"" + Subscription.Name + "\" Subscription to the " + this.UserFriendlyName + " Server");
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("2013093002 - Caught an error trying to remove the subscription from " + this.UserFriendlyName + ". Exception: " + e.Message);
                    CheckException(e);
                    if (CheckForDisconnection(e))
                    {
                        this.State = ServerState.Reconnecting;
                    }
                }

            }
        }

        /// <summary>
        /// Monitoring is not supported here; the method returns false.
        /// </summary>
        public override bool StartMonitoring()
        {
            return false;
        }

        /// <summary>
        /// Stopping monitoring likewise returns false; Disconnect calls it and ignores the result.
        /// </summary>
        public override bool StopMonitoring()
        {
            return false;
        }

        /// <summary>
        /// Puts items into the subscription for their update rate and enables them. Returns true
        /// for an empty list and false when nothing could be added. Throws when the requested rate
        /// is faster than MaxUpdateRate. The caller's list is changed in place, and the rate
        /// actually used is returned through iUpdateRate.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            if (rItems.Count == 0)
                return true;

            // Rates are in the same units as MaxUpdateRate from CheckUpdateRate, so a smaller
            // number means faster and is rejected, e.g. 100 against a MaxUpdateRate of 500.
            if (iUpdateRate < this.MaxUpdateRate)
                throw new Resources.ExpertException(Resources.ServerErrorCode.UpdateRateTooFast);

            bool bTempExists = false;

            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            // rItems[0] is safe here because the empty case returned above; the first item's
            // server and computer name the message.
            ri.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
            ri.DestinationComputerName = null;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 2264924160;
            ri.Date = System.DateTime.Now;
            if (rItems.Count() == 1)
                ri.Description = "Attempting to subscribe to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
            else
                ri.Description = "Attempting to subscribe to " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
            this.ResourceInfo.EnqueueIfUnique(ri);


            ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;

            List<EItem> activeItems = new List<EItem>();
            // Items that are already active are removed from the caller's own list, so the caller
            // sees only the items this call handled. If every item was active, the method returns
            // false.
            foreach (EItem item in rItems)
                if (item.Active)
                    activeItems.Add(item);

            foreach (EItem item in activeItems)
                rItems.Remove(item);

            if (rItems.Count == 0)
                return false;


            // pitch is the working copy that shrinks as items fail; rItems itself is not trimmed
            // below.
            List<EItem> pitch = new List<EItem>();
            foreach (EItem item in rItems)
            {
                pitch.Add(item);
            }

            // If the first item already belongs to a subscription, that subscription's rate
            // replaces the requested one for the whole batch, and the caller receives it through
            // the ref parameter.
            if (pitch[0].Subscription != null)
                iUpdateRate = pitch[0].Subscription.UpdateRate;

            foreach (EItem rItem in rItems)
                rItem.Properties.UpdateRate = iUpdateRate;
            // The subscription is named by its rate, e.g. 1000 gives "1000", so all items at one
            // rate share one subscription.
            string sSubUpdateRate = iUpdateRate.ToString();
            ISubscription opcSub = AddSubscription(sSubUpdateRate, true, ref iUpdateRate, ref bTempExists);

            if (opcSub == null)
                return false;

            SubscribeRate = iUpdateRate; // set this so others will know what the server update rate is

            // The handler is attached only to a newly created subscription; a reused one already
            // has it.
            if (!bTempExists)
                AddDataChangedEvent(opcSub);

            //these are the items that are going to be requested
            if (!opcSub.AddItems(pitch))
            {
                // A partial failure carries on. Only when every item failed is the first item's
                // queued message moved to this server and false returned.
                if (pitch.TrueForAll(i => i.State == EItem.ItemState.Fail))
                {
                    ResourceInfo rifail = pitch.First().ResourceInfo.Dequeue();
                    this.ResourceInfo.EnqueueIfUnique(rifail);
                    return false;
                }
            }

            opcSub.EnableItems(pitch, true);

            // Iterates backwards so RemoveAt does not shift items that have not been checked yet.
            for (int i = pitch.Count - 1; i >= 0; i--)
            {
                if (pitch[i].State == EItem.ItemState.Fail)
                    pitch.RemoveAt(i);
            }



            if (pitch.Count == 0)
                return false;




            foreach (EItem i in pitch)
            {
                // Each remaining item's state follows the server: Asynchronous when the server is
                // Asynchronous, otherwise Synchronous.
                if (this.State == ServerState.Asynchronous)
                {
                    i.State = EItem.ItemState.Asynchronous;
                }
                else
                    i.State = EItem.ItemState.Synchronous;

                i.Properties.UpdateRate = iUpdateRate;
            }

            // If AddRange throws InvalidOperationException, the same addition is tried once more;
            // a second failure propagates to the caller.
            try
            {
                this.ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException e)
            {
                this.ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            if (pitch.Count() == 1)
            {
                ri.ComputerName = pitch[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                // A single item gets an information message when the server is Asynchronous and a
                // warning when it is Synchronous; any other state sets no description.
                if (this.State == ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 2264924160;
                    ri.Description = "Subscribed to \"" + pitch[0].UserFriendlyName + "\" from " + pitch[0].Server.UserFriendlyName + " on " + pitch[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if(this.State == ServerState.Synchronous)
                {
                    ri.ErrorCode = 2264924164;
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe to item \"" + pitch[0].UserFriendlyName + "\" from \"" + pitch[0].Server.UserFriendlyName + "\" but failed to receive callbacks" + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = System.DateTime.Now;
            }
            else
            {
                ri.ComputerName = pitch[0].Server.Computer.UserFriendlyName;
                ri.DestinationComputerName = null;
                // With several items, every state other than Asynchronous produces the warning.
                if (this.State == ServerState.Asynchronous)
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Information;
                    ri.ErrorCode = 2264924160;
                    ri.Description = "Subscribed " + pitch.Count().ToString() + " items from " + pitch[0].Server.UserFriendlyName + " on " + pitch[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    ri.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    ri.Description = "OPC Expert tried to subscribe " + pitch.Count().ToString() + " items from \"" + pitch[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                ri.Date = System.DateTime.Now;
            }


            // The message is queued only when a description was set above.
            if (ri.Description != "")
            {
                this.ResourceInfo.EnqueueIfUnique(ri);
            }

            Debugging.LogTrace.WriteInfo("Finished Subscribing to items on the " + this.UserFriendlyName + " Server");
            return true;
        }

        /// <summary>
        /// No Modbus-specific work; the base class does the unsubscribing.
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            base.UnSubscribeToItems(rItems, bDeleteSubscription);
        }

        /// <summary>
        /// Each container's item writes its own value, and the same list is returned. Every item
        /// must be a ModbusMasterItem, because any other type makes the cast give null and the call
        /// throws. LastContact is stamped afterwards if that diagnostic item exists.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            for (var i = 0; i < itemstowrite.Count; i++)
            {
                (itemstowrite[i].Item as ModbusMasterItem).Write(itemstowrite[i].Value);
            }

            var diagnosticItem = this.GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
            diagnosticItem?.ForceWrite(DateTime.Now);

            return itemstowrite;
        }

        /// <summary>
        /// Queues the shutdown reason and sends it straight away with SendMessage instead of
        /// waiting. It also writes a CSV trace line ending in ":500:" and the description, then
        /// marks the server Reconnecting.
        /// </summary>
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 2264924160;
            ri.Description = "Received a disconnection request (shutdown event) from " + this.UserFriendlyName + " on " + this.Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            this.ResourceInfo.EnqueueIfUnique(ri);
            SendMessage(); // send the message now
            Debugging.LogTrace.WriteCSV(
                DateTime.Now.ToString() + ":" + this.Computer.UserFriendlyName + "- " + this.UserFriendlyName + ":500:" + ri.Description
                );
            State = ServerState.Reconnecting;
        }

        /// <summary>
        /// Detaches SubscriptionDataChanged from the subscription; a failure is only logged.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            try
            {
                subscription.DataChanged -= SubscriptionDataChanged;
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("An error occurred removing the datachanged event for subscription: " + subscription.Name + " Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds every subscription from a snapshot of its items. FinishedResubscribing is false
        /// for the whole run and true once it ends. Subscriptions that could not be recreated are
        /// put back unchanged at the end, so they stay listed.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + this.UserFriendlyName);
            FinishedResubscribing = false;
            Dictionary<ISubscription, List<EItem>> copySubscriptions = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> failedAdd = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription subscription in Subscriptions.Values)
            {
                Debugging.LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                // The item list is copied, so clearing the subscriptions below cannot empty the
                // snapshot.
                copySubscriptions.Add(subscription, new List<EItem>(subscription.Items));
            }

            Debugging.LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            Debugging.LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");




            Debugging.LogTrace.WriteInfo("17060204 - Subscription list: " + copySubscriptions.Count().ToString());
            foreach (var kvp in copySubscriptions)
            {
                // Any subscription whose name contains "system", in any letter case, is left out
                // of the rebuild. Because ClearSubscriptions has already run, it is not put back
                // either.
                if (kvp.Key.Name.ToLower().Contains("system"))
                    continue;

                bool exists = false;
                Debugging.LogTrace.WriteInfo("17060205 - AddSubscription: " + kvp.Value.Count().ToString());
                // Goes through the private overload, which reuses the old subscription's name,
                // enabled flag and rate. The new object is found or created by name and rate.
                ISubscription newItemSubscription = AddSubscription(kvp.Key, ref exists);
                Debugging.LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + kvp.Value.Count().ToString());

                if (newItemSubscription == null)
                {
                    Debugging.LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    failedAdd.Add(kvp.Key, kvp.Value);
                    continue;
                }

                //add items and set them active.

                if (!exists)
                {
                    Debugging.LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + kvp.Value.Count().ToString());
                    AddDataChangedEvent(newItemSubscription);
                    Debugging.LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + kvp.Value.Count().ToString());
                }

                try
                {
                    // With grouping off, items are added one at a time, so a failing item does not
                    // stop the rest of the same subscription.
                    if(Options.GroupEnable == false)
                    {
                        foreach (EItem subItem in kvp.Value)
                        {
                            List<EItem> eitems = new List<EItem>() { subItem };
                            Debugging.LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + eitems.Count.ToString());
                            if (eitems.Count == 0 || !newItemSubscription.AddItems(eitems))
                            {
                                Debugging.LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + eitems.Count.ToString());
                                // Failed items are removed from ActiveItems whenever an add
                                // reports failure, even if some items succeeded.
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                if (eitems.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    ResourceInfo rifail = eitems.First().ResourceInfo.Dequeue();
                                    this.ResourceInfo.EnqueueIfUnique(rifail);
                                    // An item whose add fails completely is skipped and the
                                    // next one is tried.
                                    continue;
                                }
                            }
                            Debugging.LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + eitems.Count.ToString());

                            // Only items whose Enabled flag is set are enabled; the others stay in
                            // the subscription disabled.
                            newItemSubscription.EnableItems(eitems.Where(i => i.Enabled).ToList(), true);
                            Debugging.LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + eitems.Count.ToString());

                        }
                    }
                    else
                    {
                        Debugging.LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + kvp.Value.Count.ToString());
                        // With grouping on, the whole list is added in one call. A partial failure
                        // still goes on to enable the items that are enabled, while a total
                        // failure skips this subscription.
                        if (kvp.Value.Count == 0 || !newItemSubscription.AddItems(kvp.Value))
                        {
                            Debugging.LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + kvp.Value.Count.ToString());
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                            if (kvp.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                ResourceInfo rifail = kvp.Value?.First().ResourceInfo.Dequeue();
                                this.ResourceInfo.EnqueueIfUnique(rifail);
                                continue;
                            }
                        }
                        Debugging.LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + kvp.Value.Count.ToString());

                        newItemSubscription.EnableItems(kvp.Value.Where(i => i.Enabled).ToList(), true);
                        Debugging.LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + kvp.Value.Count.ToString());

                    }

                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e.ToString());
                }
            }


            //now reconstitute the subscriptions that failed to add.
            foreach (var kvp in failedAdd)
            {
                // TryAdd under the old name leaves an entry alone if a rebuilt subscription
                // already holds that name.
                Subscriptions.TryAdd(kvp.Key.Name, kvp.Key);
            }

            FinishedResubscribing = true;

            // Announces the change under the "CalculationServerInputConnected" property name once
            // the rebuild is done.
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CalculationServerInputConnected"));

        }


        #region Serialization

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Restores the server from its element. The attributes are read first, then the child
        /// items. Int32.Parse and Boolean.Parse throw if WaitAfterConnection or ReconnectFailtoAdd
        /// is missing or malformed. Any Branch child stops the load with NotImplementedException.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            string serverType = reader.GetAttribute("Type");
            string serverAlias = reader.GetAttribute("Alias");
            string serverUrl = reader.GetAttribute("URL");
            string serverName = reader.GetAttribute("Name");
            iConnectionWaitTime = Int32.Parse(reader.GetAttribute("WaitAfterConnection"));
            bReconnectFailtoAdd = Boolean.Parse(reader.GetAttribute("ReconnectFailtoAdd"));

            // Alias is set before Initialize, and Name is applied after it, because Initialize
            // resets UserFriendlyName to ProgID.
            Alias = serverAlias;
            Initialize();

            UserFriendlyName = serverName;

            // A self-closing element has no children, so reading stops after the attributes.
            if (reader.IsEmptyElement) return;
            reader.ReadStartElement();

            reader.MoveToContent();

            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    throw new NotImplementedException("Deserializing of OPC Branches are not supported at this time.  Remove the branches from the XML file.");
                }
            }

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                // The loop continues while the element name ends in "Item", so both Item and
                // DiagnosticItem children are read in one pass.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.EndsWith("Item"))
                {
                    EItem item;
                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();
                    else
                        item = new ModbusMasterItem();

                    XmlSerializer serializer = new XmlSerializer(item.GetType());
                    item = serializer.Deserialize(reader) as EItem;

                    // A deserialized DiagnosticItem only supplies its Alias. The server's own
                    // diagnostic item of the same type receives it and is stored in its place.
                    // That item must already exist, since a null result would throw on the Alias
                    // assignment.
                    if ((item as DiagnosticItem) != null)
                    {
                        DiagnosticItem diagItem = this.GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        diagItem.Alias = item.Alias;

                        item = diagItem;
                    }
                    else
                    {
                        // A plain item is attached to this server and given the server's directory
                        // path plus its own name.
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(GetType(), item.UserFriendlyName));
                    }

                    // Items are keyed by GetItemIdentifier, so two items with the same identifier
                    // make Add throw.
                    Items.Add(item.GetItemIdentifier(), item);
                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes the server attributes that ReadXml expects, plus ProgID and GUID. Then it writes
        /// each branch except diagnostic and virtual ones, and every item, each with an
        /// XmlSerializer for its runtime type. Those diagnostic branches are skipped, so they never
        /// reach ReadXml's Branch check on reload.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            //Write the special attributes of this tag
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            writer.WriteAttributeString("GUID", AppID.ToString());
            writer.WriteAttributeString("WaitAfterConnection", iConnectionWaitTime.ToString());
            writer.WriteAttributeString("ReconnectFailtoAdd", bReconnectFailtoAdd.ToString());

            XmlSerializer serializer = null;

            //Serialize the branches
            foreach (KeyValuePair<string, EBranch> b in Branches)
            {
                if (b.Value is DiagnosticBranch || b.Value is VirtualBranch)
                    continue;

                serializer = new XmlSerializer(b.Value.GetType());
                serializer.Serialize(writer, b.Value);
            }

            //Serialize the items
            foreach (KeyValuePair<string, EItem> i in Items)
            {
                serializer = new XmlSerializer(i.Value.GetType());
                serializer.Serialize(writer, i.Value);
            }

        }


        #endregion
        /// <summary>
        /// The template's rate is copied into a local because a property cannot be passed by ref.
        /// Name and Enabled are passed through as they are.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int iRate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref iRate, ref exists);
        }

        /// <summary>
        /// Logs the last received bytes as hex pairs separated by spaces. For example, the bytes 01
        /// 03 00 give "01-03-00" from BitConverter and then "01 03 00". The message is sent
        /// immediately. Only the first client in the dictionary's order is shown, and an empty
        /// dictionary makes First throw.
        /// </summary>
        private void UpdateReceiveData(Object sender)
        {
            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            ri.ComputerName = this.Computer.UserFriendlyName;
            ri.DestinationComputerName = null;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 2264924160;
            ri.Description = "Rx: " + BitConverter.ToString(MasterDictionary[MasterDictionary.Keys.First()].receiveData).Replace("-", " ") + Environment.NewLine;
            ri.Date = System.DateTime.Now;
            this.ResourceInfo.EnqueueIfUnique(ri);
            SendMessage();
        }

        /// <summary>
        /// Same as UpdateReceiveData, but shows the sent bytes with a "Tx: " prefix.
        /// </summary>
        private void UpdateSendData(Object sender)
        {
            ResourceInfo ri = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            ri.Source = this.GetType().Name;
            ri.ComputerName = this.Computer.UserFriendlyName;
            ri.DestinationComputerName = null;
            ri.MessageLevel = Resources.ResourceInfo.Level.Information;
            ri.ErrorCode = 2264924160;
            ri.Description = "Tx: " + BitConverter.ToString(MasterDictionary[MasterDictionary.Keys.First()].sendData).Replace("-", " ") + Environment.NewLine;
            ri.Date = System.DateTime.Now;
            this.ResourceInfo.EnqueueIfUnique(ri);
            SendMessage();
        }

        /// <summary>
        /// Registers a TCP slave under ipAddress + ":" + port, e.g. port 502 gives a key ending in
        /// ":502". It returns false for a key that already exists and true otherwise, even if the
        /// connection attempt fails. The Connect call at the end retries every registered client,
        /// not only the new one.
        /// </summary>
        public bool CreateSlaveConnection(string ipAddress, int port)
        {
            EasyModbus.ModbusClient modbusClient = new EasyModbus.ModbusClient();

            string newKey = ipAddress + ":" + port.ToString();
            if (MasterDictionary.ContainsKey(newKey))
            {
                Debugging.LogTrace.WriteError("Given port (" + port.ToString() + ") and IP Address (" + ipAddress + ") already exists as a monitored slave");
                return false;
            }

            modbusClient.Port = port;
            modbusClient.IPAddress = ipAddress;

            MasterDictionary.Add(newKey, modbusClient);

            Connect();
            return true;
        }

        /// <summary>
        /// Registers a serial slave under the port name, copying the unit id, stop bits, parity and
        /// baud rate from the SerialPort. A second slave ID on an existing port name is rejected
        /// with false. No connection is attempted here; the client is opened by the next Connect.
        /// </summary>
        public bool CreateSlaveConnection(SerialPort comPort, byte slaveID)
        {

            if (MasterDictionary.ContainsKey(comPort.PortName))
            {
                Debugging.LogTrace.WriteError("Given port (" + comPort?.ToString() + ") and IP Address (" + slaveID.ToString() + ") already exists as a monitored slave");
                return false;
            }

            EasyModbus.ModbusClient modbusClient = new EasyModbus.ModbusClient(comPort.PortName);
            modbusClient.UnitIdentifier = slaveID;
            modbusClient.StopBits = comPort.StopBits;
            modbusClient.Parity = comPort.Parity;
            modbusClient.Baudrate = comPort.BaudRate;

            MasterDictionary.Add(comPort.PortName, modbusClient);

            return true;
        }

        /// <summary>
        /// Probes a slave with a throwaway client: it connects and reads one value at address 0
        /// from the table that backend selects. It returns true when the read yields any value and
        /// false when the function code is rejected or the backend matches none of the four tables.
        /// Every other exception is rethrown. MasterDictionary is not touched.
        /// </summary>
        public static bool TestTCPConnection(string ipAddress, int port, ModbusMasterItem.BackendInterfaceType backend)
        {
            EasyModbus.ModbusClient modbusClient = new EasyModbus.ModbusClient();
            modbusClient.Port = port;
            modbusClient.IPAddress = ipAddress;
            modbusClient.ConnectionTimeout = 20000;
            try
            {
                modbusClient.Connect();
                if (backend == ModbusMasterItem.BackendInterfaceType.Coils)
                {
                    // A count of 1 makes the smallest read that proves the slave answers for this
                    // table.
                    bool[] readCoils = modbusClient.ReadCoils(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }

                    modbusClient.Disconnect();
                    return false;
                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.DiscretesInput)
                {
                    bool[] readCoils = modbusClient.ReadDiscreteInputs(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }

                    modbusClient.Disconnect();
                    return false;

                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.HoldingRegisters)
                {
                    int[] readCoils = modbusClient.ReadHoldingRegisters(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }

                    modbusClient.Disconnect();
                    return false;

                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.InputRegisters)
                {
                    int[] readCoils = modbusClient.ReadInputRegisters(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }

                    modbusClient.Disconnect();
                    return false;
                }
                else
                {
                    modbusClient.Disconnect();
                    return false;
                }
            }
            catch (EasyModbus.Exceptions.FunctionCodeNotSupportedException)
            {
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Serial version of TestTCPConnection: the port, unit id, baud rate, parity and stop bits
        /// set the line before the same one-value read at address 0. The client is disconnected on
        /// every path, including both catch blocks, before the method returns or rethrows.
        /// </summary>
        public static bool TestRTUConnection(string comPort, byte slaveID, ModbusMasterItem.BackendInterfaceType backend, int baudRate, Parity parity, StopBits stopBit)
        {
            EasyModbus.ModbusClient modbusClient = new EasyModbus.ModbusClient(comPort);
            modbusClient.UnitIdentifier = slaveID;
            modbusClient.Baudrate = baudRate;
            modbusClient.Parity = parity;
            modbusClient.StopBits = stopBit;
            try
            {
                modbusClient.Connect();
                if (backend == ModbusMasterItem.BackendInterfaceType.Coils)
                {
                    bool[] readCoils = modbusClient.ReadCoils(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }
                    modbusClient.Disconnect();
                    return false;
                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.DiscretesInput)
                {
                    bool[] readCoils = modbusClient.ReadDiscreteInputs(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }
                    modbusClient.Disconnect();
                    return false;
                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.HoldingRegisters)
                {
                    int[] readCoils = modbusClient.ReadHoldingRegisters(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }
                    modbusClient.Disconnect();
                    return false;
                }
                else if (backend == ModbusMasterItem.BackendInterfaceType.InputRegisters)
                {
                    int[] readCoils = modbusClient.ReadInputRegisters(0, 1);
                    if (readCoils.Any())
                    {
                        modbusClient.Disconnect();
                        return true;
                    }
                    modbusClient.Disconnect();
                    return false;
                }
                else
                {
                    modbusClient.Disconnect();
                    return false;
                }
            }
            catch (EasyModbus.Exceptions.FunctionCodeNotSupportedException)
            {
                modbusClient.Disconnect();
                return false;
            }
            catch (Exception e)
            {
                modbusClient.Disconnect();
                throw e;
            }
        }


    }
}
