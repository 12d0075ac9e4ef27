/*
 * Wraps an Opc.Da.Server, created from a URL through the OpcXml factory and held in Pointer, as an
 * EServer that can connect, monitor, browse, read, write, subscribe and serialize itself. Connect
 * builds a fresh Pointer, connects it and hands over to DoneConnect, which sets result filters,
 * probes the fastest update rate into MaxUpdateRate, hooks the shutdown event, starts the
 * timer-driven Monitor and resubscribes kept subscriptions. SubscribeToItems routes through
 * _SubscribeToItems and AddSubscription, which group items into subscriptions named after their
 * update rate. Failures go through CheckException, which turns an error code into queued
 * ResourceInfo text, and CheckForDisconnection, whose true result moves State to Reconnecting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Threading;
using System.Net.NetworkInformation;
using Opc.Da;
using Opc;
using System.Linq;
using Debugging;
using System.Runtime.InteropServices;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using System.Threading.Tasks;
using Resources;
using Resources.Extensions;
using System.ComponentModel;

namespace Resources
{
    [Serializable(), XmlRoot(ElementName = "Server")]
    public partial class OpcXmlServer : EServer, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Thread that StopMonitoring aborts, if one is held, after it has disposed the monitor
        /// timer. It is marked NonSerialized so a live thread never takes part in serialization of
        /// the server object.
        /// </summary>
        [NonSerialized]
        private Thread m_AsyncThread;
        /// <summary>
        /// Keeps the raw URL string given to the string constructor, exactly as the caller passed
        /// it.
        /// </summary>
        private string AsmxUrl { get; set; }
        /// <summary>
        /// Subscription named "Monitor" that StartMonitoring creates at MaxUpdateRate and
        /// StopMonitoring cancels. It is set back to null on every stop, whether or not the cancel
        /// succeeds, so a null value means no monitor subscription is held.
        /// </summary>
        private Opc.Da.ISubscription MonitorSubscription = null;

        private DateTime _ServerUpTime = DateTime.MinValue;
        /// <summary>
        /// Returns _ServerUpTime, which starts at DateTime.MinValue. The setter discards whatever
        /// is assigned, so assignments from serialization or binding leave the returned time
        /// unchanged.
        /// </summary>
        public DateTime ServerStartTime
        {
            get { return _ServerUpTime; }
            set { }
        }
        /// <summary>
        /// Reset to 0 by StartMonitoring each time a new monitor subscription and timer are
        /// created.
        /// </summary>
        uint lastmonitorerror = 0;

        /// <summary>
        /// AppID GUIDs compared in StartMonitoring: a server whose AppID matches BristolServerGUID,
        /// DeltaV or MettlerToledo is left unmonitored. The comparisons go through lower-cased
        /// strings, except MettlerToledo, which uses Guid equality.
        /// </summary>
        static Guid BristolServerGUID = new Guid("7087D7E2-72FE-11D1-9921-0020AF87D5A6");
        static Guid RockwellServerGUID = new Guid("a05bb6d5-2f8a-11d1-9bb0-080009d01446");
        /// <summary>
        /// ReadItems compares ProgID with this value case-insensitively and, on a match, returns
        /// the containers without contacting the server at all.
        /// </summary>
        static string TopkapiProgID = "Areal.Topkapi.Data.Server.OpcDa20Server.1";

        /// <summary>
        /// Opto22 selects the DCOM advice text in CheckException's uint.MaxValue branch. DeltaV
        /// selects per-item property retrieval in GetItemProperties, special wording for 0x80040154
        /// and the monitoring skip.
        /// </summary>
        internal static Guid Opto22 = new Guid("16910d06-9c44-11d3-a606-0800090e8da8");
        internal static Guid DeltaV = new Guid("c3b72ab1-6b33-11d0-9007-0020afb6cf9f");
        internal static Guid MettlerToledo = new Guid("417CAB50-9ADA-405D-A7ED-373C393EC875");
        /// <summary>
        /// Guid parsing ignores letter case, so the ToUpper call does not change the resulting
        /// value.
        /// </summary>
        internal static Guid XSeries = new Guid("c1db9d4e-8e64-411c-a466-2b382e602e34".ToUpper());
        internal static Guid GEWindEnergy = new Guid("0028ee67-a9d0-4c2e-9ddd-4b9d731c59af".ToUpper());
        internal static Guid FenvovoV5 = new Guid("b3af0bf6-4c0c-4804-a122-6f3b160f4397".ToUpper());
        /// <summary>
        /// Serializes GetItemID. Each call moves the server-side browse position up to the root and
        /// then down a path, so two threads browsing at once would move the same cursor under each
        /// other.
        /// </summary>
        private object m_serverbrowselock = new object();
        /// <summary>
        /// Guards m_monitortimer and MonitorSubscription in StartMonitoring and StopMonitoring.
        /// StartMonitoring calls StopMonitoring while already holding it; C# lock is reentrant for
        /// the same thread, so this does not deadlock.
        /// </summary>
        private object monitorlock = new object();

        /// <summary>
        /// Parameterless form used by XmlSerializer and ReadXml; it passes null parent and pointer
        /// to the base and sets up nothing, so ReadXml fills in the fields afterwards.
        /// </summary>
        public OpcXmlServer() : base(null, null) { }
        /// <summary>
        /// Builds identity and location from the given pointer and parent. Initialize only creates
        /// a server when Pointer is null, so here, with Pointer already set, it does nothing.
        /// </summary>
        public OpcXmlServer(Resource parent, Opc.Da.Server pointer)
            : base(parent, pointer)
        {
            Pointer = pointer;
            // The ProgID falls back to the pointer's URL text when sProgId is null or empty, and
            // Url and UserFriendlyName copy whichever value was chosen.
            ProgID = string.IsNullOrEmpty(pointer.sProgId) ? pointer.Url.ToString() : pointer.sProgId;
            AppID = System.Guid.Empty;
            Description = pointer.Description;
            Url = ProgID;
            UserFriendlyName = ProgID;
            BrowsePath = parent.BrowsePath + DirectoryPathSeparator + Url;
            DirectoryPath.AddRange(Parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));
            Initialize();
        }
        /// <summary>
        /// Builds a Server from the OpcXml factory and the URL, then chains to the pointer
        /// constructor.
        /// </summary>
        public OpcXmlServer(Resource parent, string url) : this(parent, new Opc.Da.Server(new OpcXml.Factory(), new Opc.URL(url.ToString())))
        {
            // After the chained constructor has run, Url and ProgID are reset to the string as
            // passed, whatever was derived from the pointer; UserFriendlyName and BrowsePath keep
            // the values built there.
            AsmxUrl = url;
            Url = url;
            ProgID = url;
        }

        /// <summary>
        /// Creates the Opc.Da.Server lazily, treating ProgID as the URL. Connect sets Pointer to
        /// null first, so every connect attempt starts from a new server object.
        /// </summary>
        public void InitializeServer()
        {
            if (Pointer == null)
            {
                Pointer = new Opc.Da.Server(new OpcXml.Factory(), new Opc.URL(ProgID));
            }

        }

        /// <summary>
        /// Wraps InitializeServer and drops any exception, for example from a ProgID that is not a
        /// valid URL, leaving Pointer null. Connect calls InitializeServer directly instead, so the
        /// same failure propagates out of Connect.
        /// </summary>
        public void Initialize()
        {
            try
            {
                InitializeServer();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Read passed in arguments of items that are not Subscribed to.
        /// May or may not be subscribed
        /// All items are direct read
        /// </summary>
        /// <param name="lItems"></param>
        public void ReadItemsCache(List<EItem> lItems)
        {

            //Get DiagnosticItems first
            foreach (EItem item in lItems.Where(o => o is DiagnosticItem))
            {
                // Diagnostic items are read locally before any server call, so they are refreshed
                // even when the list holds no OPC items and the method returns early.
                item.Read();
            }

            // With no OpcXmlItem in the list there is nothing to send to the server, so no
            // subscription is created and no summary message is queued.
            if (lItems.Where(o => o is OpcXmlItem).Count() == 0)
                return;
            //Build list of Opc.Item
            Opc.Da.Item[] opcItems = new Opc.Da.Item[lItems.Where(o => o is OpcXmlItem).Count()];
            // i walks opcItems and actualItems in step. The foreach visits actualItems in order,
            // so actualItems[i] is always the current item.
            int i = 0;
            var actualItems = lItems.Where(ii => ii is OpcXmlItem).ToList();
            // Groups items that already belong to a subscription by that subscription, so each
            // group can be read in a single call on its own Opc subscription.
            var subscriptionitems = new Dictionary<OPCXmlSubscription, List<Opc.Da.Item>>();
            // Set as soon as one item has no subscription; that one item sends the whole list
            // through a temporary subscription below, and the grouped reads are skipped.
            var bNeedsDirectReadSubscription = false;
            foreach (EItem item in actualItems)
            {

                // Copies the Opc.Da.Item kept in the item's Handle. MaxAge set to Int32.MaxValue
                // lets the server answer from its cache however old the cached value is, which is
                // what makes this a cache read.
                opcItems[i] = new Opc.Da.Item((Opc.Da.Item)(actualItems[i] as OpcXmlItem).Handle);
                opcItems[i].MaxAgeSpecified = true;
                opcItems[i].MaxAge = System.Int32.MaxValue;
                // ClientHandle carries the EItem so each returned result can be mapped back to its
                // item through result.ClientHandle.
                opcItems[i].ClientHandle = actualItems[i];

                if (item.Subscription == null)
                {
                    bNeedsDirectReadSubscription = true;
                }
                else
                {
                    if (!subscriptionitems.ContainsKey(item.Subscription as OPCXmlSubscription))
                        subscriptionitems.Add(item.Subscription as OPCXmlSubscription, new List<Opc.Da.Item>());
                    subscriptionitems[item.Subscription as OPCXmlSubscription].Add(opcItems[i]);
                }
                i++;
            }

            //Item Values
            Opc.Da.ItemValueResult[] results = null;

            try
            {
                // Temporary path: a subscription named "cacheread" at 10000 ms is created, lItems
                // is added to it, the items are read directly and the subscription is removed
                // again.
                if (bNeedsDirectReadSubscription)
                {
                    int iUpdateRate = 10000;
                    var subscription = (AddSubscription("cacheread", true, ref iUpdateRate) as OPCXmlSubscription);
                    // When AddItems reports failure, results stays null, the subscription is still
                    // removed, and the method returns at the null check below without touching any
                    // item.
                    if (subscription.AddItems(lItems))
                        results = subscription.ReadItemsDirectReturn(lItems);
                    // Removing right after the read keeps the temporary subscription out of
                    // Subscriptions and cancels it on the server.
                    RemoveSubscription(subscription);
                }
                else
                {
                    var groupresults = new List<Opc.Da.ItemValueResult>();
                    // Each group is read through its own Opc subscription; the results of all
                    // groups are concatenated into one array in dictionary order.
                    foreach (var v in subscriptionitems)
                        groupresults.AddRange(v.Key.OpcSubscription.Read(v.Value.ToArray()));
                    results = groupresults.ToArray();
                }
               
            }
            catch (Exception ex)
            {
                // Any failure is reported and, when it means the connection is gone, State becomes
                // Reconnecting. The method then returns with no item updated and no summary
                // message queued.
                CheckException(ex);
                if (CheckForDisconnection(ex))
                    State = ServerState.Reconnecting;
                return;
            }

            if (results == null)
                return;
            foreach (Opc.Da.ItemValueResult result in results)
            {
                // A result other than S_OK records an item-level error without sending a message.
                // SetProperties still runs for every result, so failed items also get their status
                // and quality stored.
                if (result.ResultID == Opc.ResultID.S_OK)
                {
                    LogTrace.WriteInfo("Succeeded " + result.ItemName);
                }
                else
                    (result.ClientHandle as EItem).CheckException(new Opc.ResultIDException(result.ResultID), false);
                (result.ClientHandle as OpcXmlItem).SetProperties(result);
            }
            // Queues one Information entry describing the poll; for example, three items give
            // "Polled (Cache Read) 3 items from " followed by the server name.
            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
            info.Source = this.GetType().Name;
            if (lItems.Count() == 1)
                info.Description = "Polled (Cache Read) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                info.Description = "Polled (Cache Read) " + lItems.Count() + " items from " + UserFriendlyName;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            ResourceInfo.EnqueueIfUnique(info);
            // Stamps the LastContact diagnostic item as a heartbeat; the null-conditional call
            // skips the write when that diagnostic item does not exist.
            var HeartBeat = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact); HeartBeat?.ForceWrite(DateTime.Now);
        }

        /// <summary>
        /// Logs the error, finds the innermost exception, derives an error code and switches on it
        /// to build a readable Description on an Error-level ResourceInfo. That entry is queued,
        /// optionally sent, and its Description returned. Codes without their own case fall to the
        /// default, which asks the server for its own error text and appends it to the base class
        /// wording.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in OPCserver.cs CheckException method. Server: " + UserFriendlyName + ". Computer: " + Computer.UserFriendlyName + ". Exception : " + Environment.NewLine + Environment.NewLine + e.Message + System.Environment.StackTrace);

            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name, MessageLevel = Resources.ResourceInfo.Level.Error };

            // Wrappers usually hide the code that matters, so the switch works on the innermost
            // exception.
            while (e.InnerException != null)
                e = e.InnerException;

            // A ResultIDException supplies its code directly; any other exception is turned into
            // an HRESULT. The uint cast makes negative HRESULTs match the hex case labels, for
            // example -2147024891 becomes 0x80070005.
            if (e is Opc.ResultIDException)
                info.ErrorCode = (uint)(e as Opc.ResultIDException).Result.Code;
            else
                info.ErrorCode = (uint)Marshal.GetHRForException(e);
            switch (info.ErrorCode)
            {
                // Only non-local installs get the ping-based text; a local install jumps to the
                // default case. Both the server's BrowsePath and the computer's BrowsePath are
                // pinged.
                case (0x800401FD):
                    //If the error is because the computer is disconnected, no other handling should be.
                    if (InstallType != ServerConnectionType.Local)
                    {
                        info.Description += string.Format("Problem: OPC Expert could not connect to the \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += string.Format("{0}", Environment.NewLine);
                        string strErrorText = "";
                        PingReply ping_results = EComputer.Ping(this.BrowsePath, ref strErrorText);
                        try
                        {
                            string strErrorText1 = "";
                            PingReply parentping_results = EComputer.Ping(this.Computer.BrowsePath, ref strErrorText1);
                            // A reachable computer gives the restart advice, an unreachable one
                            // gives the checklist. Any exception in this block, including one from
                            // reading Status, is swallowed and keeps only the text added before
                            // it.
                            if (parentping_results.Status == IPStatus.Success)
                            {
                                info.Description += string.Format(Environment.NewLine + "Cause: OPC Expert, on " + Computer.UserFriendlyName + ", timed out after running 4 hours(demo time period).This only happens with OPC Expert Free.  OPC Expert Pro does not have this limitation.");
                                info.Description += string.Format("{0}", Environment.NewLine);
                                info.Description += string.Format(Environment.NewLine + "Suggested action:  Please stop all OPC Expert processes on " + Computer.UserFriendlyName + " and start it again.");
                            }
                            else
                            {
                                info.Description += string.Format(Environment.NewLine + "There was no response from " + Computer.UserFriendlyName);

                                info.Description += string.Format("{0}", Environment.NewLine);
                                info.Description += string.Format(Environment.NewLine + "Suggested action: Please ensure the following");
                                info.Description += string.Format(Environment.NewLine + "- " + Computer.UserFriendlyName + " is turned on");
                                info.Description += string.Format(Environment.NewLine + "- " + Computer.UserFriendlyName + " is the correct reference to the remote computer");

                                info.Description += string.Format(Environment.NewLine + "-- Port 57888 on " + Computer.UserFriendlyName + " has a firewall exception");
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                        goto default;
                    break;

                // Builds the disabled-account repair steps. It names info.ComputerName, which is
                // the computer name given to the ResourceInfo constructor above.
                case (0x80070533):

                    info.Description += Environment.NewLine + string.Format("The user account used by the OPC server on {0} is disabled on this computer.", info.ComputerName);
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Repair procedure on this computer");
                    info.Description += Environment.NewLine + "\t- Click Start";
                    info.Description += Environment.NewLine + "\t- Right-click \"My Computer\"";
                    info.Description += Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                    info.Description += Environment.NewLine + "\t\t- Computer Management (local)";
                    info.Description += Environment.NewLine + "\t\t- System Tools";
                    info.Description += Environment.NewLine + "\t\t- Local Users and Groups";
                    info.Description += Environment.NewLine + "\t\t- Users";
                    info.Description += Environment.NewLine + string.Format("\t- Right-click the OPC server's user account");
                    info.Description += Environment.NewLine + "\t- Select \"Properties\" from the menu";
                    info.Description += Environment.NewLine + "\t- Uncheck \"Account is disabled\"";
                    info.Description += Environment.NewLine + "\t- Click OK";
                    break;

                // Text for a connection that starts the server but cannot complete, pointing to
                // address translation or an Internet path between the two machines.
                case (0x80070776):
                    info.Description += Environment.NewLine
                        + string.Format("OPC Expert was able to connect to {0}, and could start {1}, but could not complete the connection.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Cause: This is likely because the following separates {0} from this computer:", UserFriendlyName);
                    info.Description += Environment.NewLine + string.Format("\t- NAT (Network Address Translation) with \"aggressive\" filtering");
                    info.Description += Environment.NewLine + string.Format("\t- The Internet");
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Suggested actions:");
                    info.Description += Environment.NewLine + string.Format("\t- Connect this computer to {0} using a VPN", UserFriendlyName);
                    info.Description += Environment.NewLine + string.Format("\t- Remove the NAT appliance (in general, OPC/DCOM can work through NAT)");
                    break;

                // Replaces the description with the exception's own message only, with no added
                // advice.
                case (0x80131515):
                    info.Description = e.Message;
                    break;

                // The exact, case-sensitive ProgID match adds a demo time-out cause in front of
                // the permission text; every other server gets the permission text alone.
                case (0x80080005):
                    if (ProgID == "FenvoVo.KEPServerEx.V4")
                    {
                        info.Description += string.Format("{0} failed to execute.  This is likely because of two problems:", UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format(Environment.NewLine + "1) The OPC server is in \"demo\" mode, and it \"timed out.\"");
                        info.Description += Environment.NewLine + string.Format("Suggested action: restart the OPC server application or the computer.");

                        info.Description += Environment.NewLine + string.Format(Environment.NewLine + "2) The user account that was used to launch it does not have sufficient permissions on {0}.", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("The most common cause is the identity setting for {0} in DCOMCNFG on {1}, which may be set to:", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- \"The interactive user\", but the user logged on to {0} is not an administrator", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- \"The launching user\", but...");
                        info.Description += Environment.NewLine + string.Format("\t\t- the \"{0}\" user account is not an administrator on {1}", Environment.UserName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t\t- an instance of the OPC server is already executing on {0}", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- It isn't possible to execute this OPC server from a remote computer (when this setting is in effect)");
                        info.Description += Environment.NewLine + string.Format("\t- \"This user\", but the named user is not an administrator on {0}", Computer.UserFriendlyName);
                    }
                    else
                    {
                        info.Description += string.Format("{0} failed to execute.  This is likely because the user account that was used to launch it does not have sufficient permissions on {1}.", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("The most common cause is the identity setting for {0} in DCOMCNFG on {1}, which may be set to:", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- \"The interactive user\", but the user logged on to {0} is not an administrator", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- \"The launching user\", but...");
                        info.Description += Environment.NewLine + string.Format("\t\t- the \"{0}\" user account is not an administrator on {1}", Environment.UserName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t\t- an instance of the OPC server is already executing on {0}", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- It isn't possible to execute this OPC server from a remote computer (when this setting is in effect)");
                        info.Description += Environment.NewLine + string.Format("\t- \"This user\", but the named user is not an administrator on {0}", Computer.UserFriendlyName);
                    }
                    break;

                // Wording comes from the base EServer.CheckException with bSendMessage false;
                // whether a message is sent is decided once at the end of this method.
                case (0x80070005):
                    info.Description += base.CheckException(e, false);
                    break;

                // The repair steps depend on Computer.IsLocal: a local server gets a reinstall
                // step, a remote one also gets steps for this computer and for the remote one.
                case 0x80040153:
                    info.Description = string.Format("Problem: OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine + "Cause: Registry settings for {0} ({1}) are either missing or corrupt.  Specifically, this OPC server’s AppID settings are problematic. DCOM security settings do not affect this problem.", Description, ProgID);
                    info.Description += Environment.NewLine + "Suggested action:";
                    if (Computer.IsLocal)
                    {
                        info.Description += string.Format(Environment.NewLine + "\tStep 1: Install {0} ({1}) again.", Description, ProgID);
                        info.Description += string.Format(Environment.NewLine + "\tStep 2: Try connecting again.");
                    }
                    else
                    {
                        info.Description += string.Format(Environment.NewLine + "\tStep 1: If OPC server was installed locally (on this computer), run installation program again.");
                        info.Description += string.Format(Environment.NewLine + "\tStep 2: Run this OPC server's installation program again on {0}.", Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "\tStep 3: Try connecting again.");
                    }
                    break;

                // Both branches produce the same wording; what changes the text is whether AppID
                // equals the DeltaV field.
                case 0x80040154:
                    if (Computer.IsLocal)
                    {
                        if (AppID.ToString().ToLower() == DeltaV.ToString().ToLower())
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start the DeltaV OPC server.", Computer.UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Cause: This is likely because \"OPC Remote\" is not properly installed on {0} (this computer).", System.Environment.MachineName);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: Install OPC Remote (located in the DeltaV installation discs) on {0} (this computer).", System.Environment.MachineName);
                        }
                        else
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Cause: Registry settings for {0} ({1}) are either missing or corrupt.  Specifically, this OPC server’s CLSID settings are problematic.", Description, ProgID);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: Install <server description> ({0}) again on {1}.", Description, Computer.UserFriendlyName);
                        }
                    }
                    else if (!Computer.IsLocal)
                    {
                        if (AppID.ToString().ToLower() == DeltaV.ToString().ToLower())
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start the DeltaV OPC server.", Computer.UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Cause: This is likely because \"OPC Remote\" is not properly installed on {0} (this computer).", System.Environment.MachineName);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: Install OPC Remote (located in the DeltaV installation discs) on {0} (this computer).", System.Environment.MachineName);
                        }
                        else
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Cause: Registry settings for {0} ({1}) are either missing or corrupt.  Specifically, this OPC server’s CLSID settings are problematic.", Description, ProgID);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: Install <server description> ({0}) again on {1}.", Description, Computer.UserFriendlyName);
                        }
                    }
                    break;

                // Text for a server that refused to set up callbacks, pointing to a demo time-out
                // or a server without callback support.
                case 0x80004002:
                    info.Description += string.Format("Problem: OPC Expert asked the {0} server to setup callbacks, but the OPC server replied it does not support callbacks.", UserFriendlyName);
                    info.Description += Environment.NewLine;

                    info.Description += Environment.NewLine + "Possible causes:";
                    info.Description += Environment.NewLine + "\t- The OPC server is in \"demo\" mode, and it \"timed out\"";
                    info.Description += Environment.NewLine + "\t- The OPC server is unable to support callbacks";
                    info.Description += Environment.NewLine;

                    info.Description += Environment.NewLine + "Suggested actions:";
                    info.Description += Environment.NewLine + string.Format("\t- Restart the {0} application or the computer", UserFriendlyName);
                    info.Description += Environment.NewLine + "\t- If the OPC server does not support callbacks, there is nothing you can do.  You must use synchronous communication.  This is a limitation with this OPC server specifically.";
                    break;

                // The advice depends on EComputer.SimpleFileSharingEnabled: either disable that
                // sharing mode, or check that matching user accounts exist on both machines.
                case (0x80040202):
                    if (EComputer.SimpleFileSharingEnabled())
                    {
                        info.Description += Environment.NewLine + "Cause: This computer is using \"Simple File Sharing\"";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Suggested action: Disable \"Simple File Sharing\" on this computer";
                    }
                    else
                    {
                        info.Description += Environment.NewLine + "Possible causes: This is usually caused by user authentication problems";
                        info.Description += Environment.NewLine;
                        info.Description = info.Description + Environment.NewLine + "Suggested action: ensure the OPC server's user account on " + info.ComputerName + " exists on this computer:";
                        info.Description += Environment.NewLine + "\t- User accounts must have exactly the same name and password";
                        info.Description += Environment.NewLine + "\t- User account is not disabled (or otherwise prevented from working properly) on this computer";
                    }
                    break;

                // A local install gets licence-key text; any other install type gets the remote
                // time-out text.
                case (0x80040112):

                    if (InstallType == ServerConnectionType.Local)
                    {
                        info.Description = string.Format("Problem: OPC Expert could not establish a proper connection with " + UserFriendlyName + ".");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your OPC server does ");
                        info.Description += string.Format("not have the proper license key from its vendor.  Note: The OPC server is ");
                        info.Description += string.Format("installed properly.");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your OPC server vendor representative to receive your");
                        info.Description += string.Format(" license key.");
                    }
                    else
                    {
                        info.Description = string.Format("Problem: OPC Expert could not connect to another OPC Expert component on " + this.Computer.UserFriendlyName + ".");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Cause: OPC Expert, on " + Computer.UserFriendlyName + ", timed out after running 4 hours (demo time period).  This only happens with OPC Expert Free.  OPC Expert Pro does not have this limitation. ");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Suggested action:  Please stop all OPC Expert processes on " + Computer.UserFriendlyName + " and start it again");
                    }
                    break;

                // Matches an HRESULT of -1, because the uint cast turns -1 into uint.MaxValue.
                case uint.MaxValue:
                    // Only a server whose AppID equals Opto22 gets the DCOM advice; every other
                    // server gets the same treatment as the default case.
                    if (AppID.ToString().ToLower() == Opto22.ToString().ToLower())
                    {
                        string description =
                            @"For Opto22 OPC server, ensure to do the following:" + Environment.NewLine +
                            "-In DCOMCNFG" + Environment.NewLine +
                            @"- Set server to ""Interactive user"" instead of ""Launching user""" + Environment.NewLine +
                            "- Ensure other DCOM settings(like default authentication) are set appropriately" + Environment.NewLine +
                            "- After server starts, ensure to manually use Opto22 \"Browser Configurator\"";
                        info.Description = description;
                    }
                    else
                    {
                        //Default case, catch all
                        string serverErrorText = null;
                        // GetErrorText is a server call and can fail, for example when the server
                        // is disconnected. Its failure is only logged, and the description falls
                        // back to the base class text alone.
                        try
                        {
                            if (e is Opc.ResultIDException)
                            {
                                serverErrorText = (Pointer as Opc.Da.Server).GetErrorText(
                                  (Pointer as Opc.Da.Server).Locale,
                                  (e as Opc.ResultIDException).Result);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("15031101 - there was an issue trying to grab the ServerErrorText. Exception: " + ex.Message);
                        }
                        info.Description = base.CheckException(e, false);
                        if (serverErrorText != null)
                        {
                            info.Description +=
                               Environment.NewLine +
                               "OPC Server replied with: " + serverErrorText;
                        }
                    }
                    break;

                // Lost-connection case. BState is TroubleShooting while a port check on the
                // computer picks the cause text, and is set back to None afterwards.
                case 0x87000003:


                    BState = BaseState.TroubleShooting;

                    info.Description = "Lost connection with " + this.UserFriendlyName + " on " + this.Computer.UserFriendlyName + " unexpectedly.";

                    // port_result 0 when port 135 answers, 2 when CheckPort returns false or
                    // throws a SocketException other than 10061, and 1 for 10061. Any non-socket
                    // exception leaves it at 0.
                    int port_result = 0; //0=success, 1=down, 2=unknown
                    bool bDCOMPortOpen = false;
                    try
                    {
                        bDCOMPortOpen = Computer.CheckPort(135);
                        if (bDCOMPortOpen)
                        {
                            port_result = 0;
                        }
                        else
                        {
                            port_result = 2;
                        }
                    }
                    catch (Exception ex4)
                    {
                        // Worked case: a SocketException with ErrorCode 10061 sets port_result to
                        // 1, which gives the terminated-or-crashed text rather than the network
                        // text.
                        if (ex4 is System.Net.Sockets.SocketException)
                        {
                            //WSAECONNREFUSED
                            //actively refused
                            if ((ex4 as System.Net.Sockets.SocketException).ErrorCode == 10061)
                            {
                                port_result = 1;
                            }
                            else
                            {
                                port_result = 2;
                            }
                        }
                    }

                    // Only port_result 2 blames the network; 0 and 1 both blame the server
                    // process.
                    if (port_result == 2)
                    {
                        info.Description = info.Description + Environment.NewLine + "Cause: The network connection was lost between " + System.Environment.MachineName + " (This Computer) and " + Computer.UserFriendlyName;
                        info.Description = info.Description + Environment.NewLine + "Suggested action: Repair the network connection.  In the meantime, OPC Expert will automatically attempt an OPC server reconnection.";
                    }
                    else
                    {
                        info.Description = info.Description + Environment.NewLine + "Cause: This is likely due to any of the following:";
                        info.Description = info.Description + Environment.NewLine + "\t- The OPC server was suddenly terminated (maybe through Windows Task Manager), or";
                        info.Description = info.Description + Environment.NewLine + "\t- The " + this.UserFriendlyName + " server unexpectedly crashed";
                        // The manual-shutdown cause is only offered when the server was in the
                        // Synchronous state.
                        if (State == ServerState.Synchronous)
                        {
                            info.Description = info.Description + string.Format(", or");
                            info.Description = info.Description + Environment.NewLine + "\t- The " + this.UserFriendlyName + " server was manually shutdown";
                        }
                        info.Description = info.Description + Environment.NewLine + "Suggested action: OPC Expert will automatically attempt an OPC server reconnection.";
                    }
                    BState = BaseState.None;

                    break;

                // Text for callbacks that do not arrive, blaming a network appliance between the
                // two machines.
                case 0x87000004:
                    info.Description = info.Description + "Problem: Asynchronous callbacks (data updates) from " + info.ComputerName + " are not reaching this computer.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Possible cause: A network appliance (such as an external firewall or NAT) is blocking communication from ";
                    info.Description = info.Description + this.UserFriendlyName + " on " + info.ComputerName + ".";
                    info.Description = info.Description + "This stops " + info.ComputerName + " from updating this computer with new data changes.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested action: Deactivate the firewall and ensure to disable NAT.";
                    break;

                // Text for a server that did not accept result filters; DoneConnect calls
                // SetResultFilters on every connection that succeeds.
                case 0x87000005:
                    info.Description = string.Format("Encountered an error while querying {0} on {1}.", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine + "OPC Expert error: 12092601");
                    info.Description += string.Format(Environment.NewLine + "Cause: The OPC server was unable accept \"Result Filter\".  Therefore, this OPC server is not compliant with OPC DA specifications.");
                    info.Description += string.Format(Environment.NewLine + "Suggested action: Contact your vendor to find out the reason SetResultFilters failed.");
                    break;

                // Appends the exception message and the result of
                // Computer.CheckEssentialOpcFeatures to whatever is already in Description.
                case 0x8700000B:
                    info.Description += e.Message;
                    info.Description += Computer.CheckEssentialOpcFeatures();
                    break;

                // Text for lost asynchronous communication; it names info.ServerName together with
                // this server's name.
                case 0x87000006:
                    info.Description = "Problem: OPC Expert lost asynchronous communication with the " + info.ServerName + " on the " + this.UserFriendlyName + " computer.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Cause: OPC Expert is currently troubleshooting the cause of the callback error.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.";
                    break;

                // Text for a callback check that found no subscription to check.
                case 0x87000012:
                    info.Description = "Problem: The call to check asynchronous has failed because the subscription is null.";
                    info.Description += Environment.NewLine;
                    info.Description = info.Description + Environment.NewLine + "Cause: The monitoring for " + this.UserFriendlyName + " (" + this.Computer.BrowsePath + ") failed to reinitialize.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: OPC Expert will re-establish a connection to the server.";
                    break;

                // The licence text applies only when ProgID equals "MCS.OPCServer.3" ignoring
                // case; any other server jumps to the default case.
                case 0xE0000001:
                    {
                        //We know what we are dealing with.
                        if (ProgID.ToLower() == ("MCS.OPCServer.3").ToLower())
                        {
                            info.Description = string.Format("Problem: OPC Expert could not subscribe to items in Metso Automation maxDNA OPC Server.");
                            info.Description += string.Format("{0}", Environment.NewLine);
                            info.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                            info.Description += string.Format("{0}", Environment.NewLine);
                            info.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");
                        }
                        else
                            goto default;
                        break;
                    }

                // Text for a server that reported a duplicate name while a subscription was being
                // added.
                case 0xC004000C:
                    {
                        info.Description = string.Format("Problem: OPC Expert could not add a subscription to the " + UserFriendlyName + " server.");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Cause: The server has reported that a duplicate name has attempted to be created.");
                        info.Description += string.Format("{0}", Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Please contact LORSATO with this information so we can enhance OPC Expert.");
                        break;
                    }

                // Catch-all: the base class wording, with the server's own error text appended
                // when the exception carries an OPC result code and GetErrorText succeeds.
                default:
                    {
                        string serverErrorText = null;
                        try
                        {
                            if (e is Opc.ResultIDException)
                            {
                                serverErrorText = (Pointer as Opc.Da.Server).GetErrorText(
                                  (Pointer as Opc.Da.Server).Locale,
                                  (e as Opc.ResultIDException).Result);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("15031101 - there was an issue trying to grab the ServerErrorText. Exception: " + ex.Message);
                        }
                        info.Description = base.CheckException(e, false);
                        if (serverErrorText != null)
                        {
                            info.Description +=
                               Environment.NewLine +
                               "OPC Server replied with: " + serverErrorText;
                        }
                        break;
                    }
            }
            // Every case reaches this point, so the entry is always queued and logged; it is only
            // sent when bSendMessage is true.
            ResourceInfo.EnqueueIfUnique(info);
            if (bSendMessage)
                SendMessage();
            LogTrace.WriteError("OPCXmlServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);
            return info.Description;
        }

        /// <summary>
        /// Subscribes items at a requested rate. Items already Active are dropped, one subscription
        /// named after the rate is created or reused, items are added and enabled, failed items are
        /// removed, and the rest join ActiveItems with a state matching the server. Returns false
        /// when nothing could be subscribed; iUpdateRate comes back holding the rate actually used.
        /// </summary>
        private bool _SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // Rejects rates faster than the fastest rate found by CheckUpdateRate; for example,
            // with MaxUpdateRate 500 a request of 250 throws UpdateRateTooFast, while 500 or more
            // proceeds.
            if(iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
            // rItems[0] is read before any emptiness check, so callers must pass at least one
            // item.
            info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
            info.DestinationComputerName = null;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Date = DateTime.Now;
            if (rItems.Count() == 1)
                info.Description = "Attempting to subscribe to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
            else
                info.Description = "Attempting to subscribe to " + rItems.Count + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
            ResourceInfo.EnqueueIfUnique(info);
            info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
            //there will be a situation where we can have a subscription named Reads20 with items in it.  We need to pick up on it here.
            List<EItem> nullsubitems = new List<EItem>();

            // rItems is the caller's own list and is changed in place: every item whose Active is
            // true is removed from it before subscribing.
            foreach (var i in rItems)
                if (i.Active == true)
                    nullsubitems.Add(i);
            foreach (var i in nullsubitems)
                rItems.Remove(i);

            // With every item already active there is nothing to add, so the method returns false
            // without creating a subscription.
            if (rItems.Count == 0)
                return false;

            var lSelectedItems = new List<EItem>();
            foreach (EItem item in rItems)
            {
                lSelectedItems.Add(item);

            }

            // When the first item already belongs to a subscription, that subscription's rate
            // replaces the requested one for all the items.
            if (lSelectedItems[0].Subscription != null)
                iUpdateRate = lSelectedItems[0].Subscription.UpdateRate;
            //It is important to remember the UpdateRate that the user asks for
            foreach (EItem item in rItems)
                item.Properties.UpdateRate = iUpdateRate;
            // Naming the subscription after the rate makes items with the same rate share one
            // subscription, because AddSubscription reuses an entry with the same name and rate,
            // for example "1000".
            string sName = iUpdateRate.ToString();

            bool bExists = false;
            // AddSubscription may write a revised rate back through iUpdateRate, and returns null
            // when it refuses the server's revision or creation fails.
            ISubscription subscription = AddSubscription(sName, true, ref iUpdateRate, ref bExists);
            if (subscription == null)
                return false;
            // SubscribeRate records the rate the server finally granted, not the one requested.
            SubscribeRate = iUpdateRate;

            // Only a newly created subscription gets its handlers; a reused one already has them,
            // and adding them again would raise each change twice.
            if (!bExists)
                AddDataChangedEvent(subscription);

            // A false result only ends the method when every selected item is in the Fail state.
            // Then the oldest entry in the first item's queue is moved to the server's queue and
            // the method returns false.
            if (!subscription.AddItems(lSelectedItems))
            {
                //We failed to add items to subscription.
                if (lSelectedItems.TrueForAll(i => i.State == EItem.ItemState.Fail))
                {
                    ResourceInfo errorinfo = lSelectedItems.First().ResourceInfo.Dequeue();
                    ResourceInfo.EnqueueIfUnique(errorinfo);
                    return false;
                }
            }

            // Enabling happens before failed items are filtered out, so the call covers every
            // selected item.
            subscription.EnableItems(lSelectedItems, true);
           

            //Remove all failed items...we cant subscribe to them so there is nothing else to do but return to the user the failed item.
            for (int k = lSelectedItems.Count - 1; k >= 0; k--)
            {
                if ((lSelectedItems[k]).State == EItem.ItemState.Fail)
                {
                    lSelectedItems.RemoveAt(k);
                }
            }

            // When every item failed during add or enable, nothing is subscribed and the method
            // returns false.
            if (lSelectedItems.Count==0)
                return false;
          
            foreach (EItem item in lSelectedItems)
            {
                // The item state follows the server state: Asynchronous means updates come by
                // callback, any other state marks the item Synchronous.
                if (State == ServerState.Asynchronous)
                    item.State = EItem.ItemState.Asynchronous;
                else
                    item.State = EItem.ItemState.Synchronous;

                item.Properties.UpdateRate = iUpdateRate;
            }
            try
            {
                // ActiveItems gains the items of rItems that it does not already hold; Except also
                // drops duplicates inside rItems. rItems is used here, not the filtered selection.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                //We tried to add the list to itself.  
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // A single item in a non-Asynchronous state sets no description, so the check below
            // decides whether anything is queued. Several items in that state produce a Warning
            // instead.
            if (lSelectedItems.Count() == 1)
            {
                info.ComputerName = lSelectedItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;

                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed to \"" + lSelectedItems[0].UserFriendlyName + "\" from " + lSelectedItems[0].Server.UserFriendlyName + " on " + lSelectedItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                info.Date = DateTime.Now;
            }
            else
            {
                info.ComputerName = lSelectedItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed " + lSelectedItems.Count.ToString() + " items from " + lSelectedItems[0].Server.UserFriendlyName + " on " + lSelectedItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe " + lSelectedItems.Count.ToString() + " items from \"" + lSelectedItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." +
                       Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }

            // Skips queuing an entry whose description was never filled in.
            if (info.Description != "")
            {
                ResourceInfo.EnqueueIfUnique(info);
            }
            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }

        private void CheckForUpdatedMembers()
        {
        }

        /// <summary>
        /// Clears the Opc server's own subscription collection and then the base class map;
        /// ReSubscribeItems calls this before it rebuilds every subscription.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            if (this.Pointer != null && this.Pointer is Opc.Da.Server && (this.Pointer as Opc.Da.Server).Subscriptions != null)
                (this.Pointer as Opc.Da.Server).Subscriptions.Clear();
            base.ClearSubscriptions();
        }
        /// <summary>
        /// Derives identity from an Opc.Server pointer: the first and last '/' segments of the URL
        /// path become ProgID and AppID. For example, the path "Prog.Id/{guid}" gives ProgID
        /// "Prog.Id"; a last segment that is not a GUID makes the Guid constructor throw.
        /// </summary>
        private void SetServerInformation()
        {
            if (Pointer != null && Pointer is Opc.Server)
            {
                Opc.URL url = (Pointer as Opc.Server).Url;
                ProgID = url.Path.Split('/').First();
                AppID = new System.Guid(url.Path.Split('/').Last());
                // Description falls back from the server's own description to ProgID to the AppID
                // text, and is then written back to the server object.
                if ((Pointer as Opc.Server).Description != null)
                    Description = (Pointer as Opc.Server).Description;
                else if (ProgID != null)
                    Description = ProgID;
                else
                    Description = AppID.ToString();
                (Pointer as Opc.Server).Description = Description;

                Url = (Pointer as Opc.Server).Url.ToString();

                // A "localhost" host is replaced with Environment.MachineName, so the stored Url
                // names the actual machine; the URL is rebuilt with port 0 and the local path.
                System.Uri u = new Uri(Url);
                if (u.Host.ToUpper() == "LOCALHOST")
                {
                    UriBuilder un = new UriBuilder(u.Scheme, Environment.MachineName, 0, u.LocalPath);
                    Url = un.Uri.ToString();
                }
                // Gives a name of the form "ProgID (Description)", trimmed; only a null ProgID
                // gives the description alone.
                UserFriendlyName = ProgID == null ? Description : ProgID + " (" + Description + ")";

                UserFriendlyName = UserFriendlyName.Trim();
            }
            else if (Pointer is string)
            {
                // A string held in Pointer is treated as a display name: it moves into
                // UserFriendlyName and Pointer is cleared.
                UserFriendlyName = Pointer as string;
                Pointer = null;
            }
        }
        /// <summary>
        /// Decides how updates will arrive after a connection. Polling mode is accepted at once;
        /// otherwise the shutdown event is attached, and a failure to do so either ends the
        /// connection, when it means disconnection, or only queues a Warning. Returns false only in
        /// that disconnection case or after an unexpected exception, and DoneConnect then
        /// disconnects and marks the server failed.
        /// </summary>
        private bool SetServerShutdownMessage()
        {
            try
            {
                ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
                // In polling mode the shutdown event is never attached, and State is still set to
                // Asynchronous.
                if (Options.PollServer)
                {
                    LogTrace.WriteWarning("The " + UserFriendlyName + " server is set to poll only.  The state will be hard coded to synchronous.");
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Connected to \"" + UserFriendlyName + "\", and receiving updates via polling.";
                    ResourceInfo.EnqueueIfUnique(info);
                    State = ServerState.Asynchronous;
                    return true;
                }
                else
                {
                    // Starts at the informational code; AddShutdownEvent overwrites it only for
                    // the failures that carry a code.
                    uint COMErrorCode = 0x87000000;
                    bool bConnect = false;
                    Exception exception = null;
                    // The lambda captures these locals, so the ref parameters write into them;
                    // Join blocks until the thread ends, so all three values are final before they
                    // are read below.
                    Thread t = (new Thread(() =>
                        {
                            AddShutdownEvent(ref bConnect, ref COMErrorCode, ref exception);
                        }));
                    t.Start();
                    t.Join();
                    if (exception != null)
                        LogTrace.WriteInfo("15061121 - Finished adding shutdown event on " + UserFriendlyName + ". COMErrorcode: " + COMErrorCode + ". exception: " + exception.Message);
                    else
                        LogTrace.WriteInfo("15061121 - Finished adding shutdown event on " + UserFriendlyName + ". COMErrorcode: " + COMErrorCode + ". exception: null");
                    // Worked case: a NullReferenceException in AddShutdownEvent leaves bConnect
                    // false and the code at 0x87000000. CheckForDisconnection returns false for
                    // that code, so the flow reaches the Warning below and MonitorErrorCheck falls
                    // to its default case.
                    if (!bConnect && CheckForDisconnection(COMErrorCode))
                        return false;
                    LogTrace.WriteInfo("16090602 - Set server shutdown message. Errorcode: " + COMErrorCode + ". bConnect: " + bConnect + ". Stack: " + Environment.StackTrace);
                    if (bConnect)
                    {
                        State = ServerState.Asynchronous;
                        return true;
                    }
                    //This should be the only remaining option
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.ErrorCode = COMErrorCode;
                    // MonitorErrorCheck produces the text that applies to COMErrorCode.
                    info.Description = MonitorErrorCheck(COMErrorCode);
                    State = ServerState.Asynchronous;
                    ResourceInfo.EnqueueIfUnique(info);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An unexpected error occurred attempting to add the " + UserFriendlyName + " shutdown event." + "\nThe error was: " + ex.ToString());
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Produces explanation text for an error met while setting up callbacks or monitoring, and
        /// returns only the Description. Codes without their own case are handed to CheckException,
        /// which queues an entry of its own.
        /// </summary>
        private string MonitorErrorCheck(uint errorcode)
        {
            LogTrace.WriteInfo("16090601 - Entering Monitoring Error Check. errorcode: " + errorcode + ". Stack: " + Environment.StackTrace);
            ResourceInfo info;
            // Reuses the oldest queued entry when there is one, which removes it from the server's
            // queue; this entry is not queued again here.
            if (this.ResourceInfo.Count > 0) info = this.ResourceInfo.Dequeue(); else info = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.ErrorCode = errorcode;

            switch (info.ErrorCode)
            {
                // Both codes get the same authentication checklist, ending with the note that data
                // now arrives synchronously.
                case (0x80070005):
                case (0x80040202):
                    {
                        info.Description = string.Format("Problem: OPC Expert is able to connect to \"{0}\" on the computer called \"{1}\", but is unable to receive data updates (asynchronous callbacks).", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format(Environment.NewLine + "Cause: This is usually caused by user authentication problems.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format(Environment.NewLine + "Suggested action: Verify the OPC server's user account on this computer as follows:");
                        info.Description += string.Format(Environment.NewLine + "\t- Click the Start button");
                        info.Description += string.Format(Environment.NewLine + "\t- Right click \"Computer\" and select Manage");
                        info.Description += string.Format(Environment.NewLine + "\t- Refer to the \"Computer Management\" window");
                        info.Description += string.Format(Environment.NewLine + "\t- Navigate to:");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Computer Management (Local)");
                        info.Description += string.Format(Environment.NewLine + "\t\t- System Tools");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Local Users and Groups");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Users");
                        info.Description += string.Format(Environment.NewLine + "\t- Ensure the OPC server's user account appears in the list of users");

                        info.Description += string.Format(Environment.NewLine + "\t- Double-click the OPC server's user account");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Refer to said user's properties");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Ensure \"user must change password at next logon\" is not checked");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Click OK");

                        info.Description += string.Format(Environment.NewLine + "\t- Right-click the OPC server's user account and select the \"Set Password...\" option in the menu");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Click the Proceed button");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Ensure the password is exactly the same as on the computer called \"{0}\"", Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "\t\t\t- Capitalization must be the same");
                        info.Description += string.Format(Environment.NewLine + "\t\t\t- The password must not be blank");
                        info.Description += string.Format(Environment.NewLine + "\t\t- Click OK");

                        info.Description += string.Format(Environment.NewLine + "Note:");
                        info.Description += string.Format(Environment.NewLine + "OPC Expert is receiving data using synchronous communication.  Synchronous communication with OPC servers is inefficient and OPC Expert recommends you repair this problem.");
                        break;
                    }

                // Disabled-account steps, like CheckException's branch for the same code, but
                // worded for callbacks.
                case (0x80070533):
                    {
                        info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("Cause: The user account used by the OPC server on {0} is disabled on this computer.", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + string.Format("Repair procedure on this computer");
                        info.Description += Environment.NewLine + "\t- Click Start";
                        info.Description += Environment.NewLine + "\t- Right-click \"My Computer\"";
                        info.Description += Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                        info.Description += Environment.NewLine + "\t\t- Computer Management (local)";
                        info.Description += Environment.NewLine + "\t\t- System Tools";
                        info.Description += Environment.NewLine + "\t\t- Local Users and Groups";
                        info.Description += Environment.NewLine + "\t\t- Users";
                        info.Description += Environment.NewLine + string.Format("\t- Right-click the OPC server's user account");
                        info.Description += Environment.NewLine + "\t- Select \"Properties\" from the menu";
                        info.Description += Environment.NewLine + "\t- Uncheck \"Account is disabled\"";
                        info.Description += Environment.NewLine + "\t- Click OK";
                        break;
                    }

                // Explains that the account running the server must change its password on this
                // computer, with the steps to clear that requirement.
                case (0x80070773):
                    {
                        info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("Cause: The password of the user account that is running the server \"" + UserFriendlyName + "\" on \"" + Computer.UserFriendlyName + "\" must be changed on this computer.");
                        info.Description += Environment.NewLine;

                        info.Description += Environment.NewLine + string.Format("Repair procedure on the this computer:", Environment.MachineName);
                        info.Description += Environment.NewLine + "\t- Click Start";
                        info.Description += Environment.NewLine + "\t- Right-click \"My Computer\"";
                        info.Description += Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                        info.Description += Environment.NewLine + "\t\t- Computer Management (local)";
                        info.Description += Environment.NewLine + "\t\t- System Tools";
                        info.Description += Environment.NewLine + "\t\t- Local Users and Groups";
                        info.Description += Environment.NewLine + "\t\t- Users";
                        info.Description += Environment.NewLine + string.Format("\t- Right-click the user account that is running the server \"" + UserFriendlyName + "\" on \"" + Computer.UserFriendlyName + "\"");
                        info.Description += Environment.NewLine + "\t- Select \"Properties\" from the menu";
                        info.Description += Environment.NewLine + "\t- Uncheck \"User must change password at next logon\"";
                        info.Description += Environment.NewLine + "\t- Click OK";
                        break;
                    }

                // Both codes get the firewall explanation.
                case 0x800706FA:
                case 0x800706FE:
                    {
                        info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format(Environment.NewLine + "Cause: A firewall is blocking communication between OPC Expert and the computer called \"{0}\".", Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format(Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.");
                        break;
                    }

                // Appends with += rather than assigning, so text already on a reused queue entry
                // stays in front of this explanation.
                case 0x80070776:
                    {
                        info.Description += Environment.NewLine + string.Format("OPC Expert was able to connect to {0}, and could start {1}, but could not complete the connection.", Computer.UserFriendlyName, UserFriendlyName);
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + string.Format("Cause: This is likely because the following separates {0} from this computer:", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- NAT (Network Address Translation) with \"aggressive\" filtering");
                        info.Description += Environment.NewLine + string.Format("\t- The Internet");
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + string.Format("Suggested actions:");
                        info.Description += Environment.NewLine + string.Format("\t- Connect this computer to {0} using a VPN", Computer.UserFriendlyName);
                        info.Description += Environment.NewLine + string.Format("\t- Remove the NAT appliance (in general, OPC/DCOM can work through NAT)");
                        break;
                    }

                // Text for a monitoring check that timed out, with instructions for the wait-time
                // option.
                case 0x87000006:
                    {
                        info.Description = "Problem: OPC Expert lost asynchronous communication with the " + UserFriendlyName + " on the " + Computer.UserFriendlyName + " computer.";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Cause: OPC Expert’s server monitoring timed out checking for an asynchronous connection.";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Suggested Action:";
                        info.Description += Environment.NewLine + "\tIf the OPC server legitimately failed to respond, use this error to mean the OPC server is not responding in time.  This may indicate a performance problem and/or an intermittent communication failure.";
                        info.Description += Environment.NewLine + "\tIf the OPC server is consistently failing to respond in time, increase OPC Expert’s wait time as follows:";
                        info.Description += Environment.NewLine + "\t\tIn OPC Expert’s main menu, select (Tools > Options)";
                        info.Description += Environment.NewLine + "\t\tIn Options dialog box, select “OPC Client” tab";
                        info.Description += Environment.NewLine + "\t\tRefer to “Check OPC server availability periodically”";
                        info.Description += Environment.NewLine + "\t\t\tOption 1: Disable this option altogether";
                        info.Description += Environment.NewLine + "\t\t\tOption 2: Instruct OPC Expert to wait a longer time period for OPC server response";
                        break;
                    }

                case 0x87000012:
                    {
                        info.Description = "Problem: The call to check asynchronous has failed because the subscription is null.";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Cause: The monitoring for " + UserFriendlyName + " (" + Computer.BrowsePath + ") failed to reinitialize.";
                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Suggested Action: OPC Expert will re-establish a connection to the server.";
                        break;
                    }

                // Wraps the code in a Win32Exception so that CheckException can switch on it; the
                // uint-to-int cast keeps the bit pattern, so the same code reaches its switch.
                default:
                    {
                        info.Description = this.CheckException(new System.ComponentModel.Win32Exception((int)errorcode), false);
                        break;
                    }
            }
            return info.Description;
        }

        /// <summary>
        /// Attaches ServerShutdown to the server's shutdown event and reports the outcome through
        /// its ref parameters. COMException uses its ErrorCode, UnauthorizedAccessException and any
        /// other exception use the converted HRESULT.
        /// </summary>
        private void AddShutdownEvent(ref bool bsuccess, ref uint iErrorCode, ref Exception exception)
        {
            try
            {
                LogTrace.WriteInfo("Entered the AddShutdownEvent, Server: " + UserFriendlyName);
                (Pointer as Opc.Da.Server).ServerShutdown += new Opc.ServerShutdownEventHandler(ServerShutdown);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". COMException: " + ex.ToString());
                LogTrace.WriteError(ex.ToString());
                // The error code is taken from the COMException itself, not converted from the
                // exception type.
                exception = ex;
                bsuccess = false;
                iErrorCode = (uint)ex.ErrorCode;
                return;
            }
            catch (System.NullReferenceException ex)
            {
                // A null or non-Opc.Da.Server Pointer lands here. Only the exception is recorded,
                // so bsuccess and the code keep the values the caller passed in.
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". NullReferenceException: " + ex.ToString());
                exception = ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". UnauthorizedAccessException: " + ex.ToString());
                LogTrace.WriteError(ex.ToString());
                exception = ex;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(ex);
                return;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". Exception: " + ex.ToString());
                LogTrace.WriteError(ex.ToString());
                exception = ex;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(ex);
                return;
            }

            // Reached only when attaching the event threw nothing.
            bsuccess = true;
        }

        /// <summary>
        /// Finishes a connect attempt. When the server is connected it sets result filters, probes
        /// update rates, attaches the shutdown event, starts monitoring, checks status, marks
        /// Connected and resubscribes. A step that reveals disconnection disconnects and sets
        /// BState and State to Fail. Connect's failure paths also call this, and then only the log
        /// line and the final BState reset run.
        /// </summary>
        private void DoneConnect()
        {
            LogTrace.WriteMethodLog(true, "Done connect");
            if ((Pointer as Opc.Da.Server).IsConnected)
            {
                // The server is asked to apply result filter mask 63 before anything else is done
                // on the new connection.
                LogTrace.WriteInfo("17020211 - Setting result filters");
                (Pointer as Opc.Da.Server).SetResultFilters(63);
                LogTrace.WriteInfo("17020212 - Done setting result filters");
                CheckForUpdatedMembers();
                // Asking for 1 ms makes the server's revision reveal its fastest rate, which
                // CheckUpdateRate stores in MaxUpdateRate; for example, a revision to 100 sets
                // MaxUpdateRate to 100.
                int update_rate = 1;
                try
                {
                    LogTrace.WriteInfo("16101332 - Entering Check updaterate");
                    // A failure that does not mean disconnection is only logged, and connecting
                    // goes on with the MaxUpdateRate it already had.
                    CheckUpdateRate(ref update_rate);
                    LogTrace.WriteInfo("16101333 - Done Check updaterate");
                }
                catch (Exception e1)
                {
                    LogTrace.WriteError("16101334 - Done Check updaterate. Exception: " + e1.Message);
                    if (CheckForDisconnection(e1))
                    {
                        Disconnect();
                        BState = BaseState.Fail;
                        State = ServerState.Fail;
                        return;
                    }
                }
                // False means attaching the shutdown event failed with a disconnection code, or
                // threw unexpectedly, so the connection is abandoned.
                if (!SetServerShutdownMessage())
                {
                    Disconnect();
                    BState = BaseState.Fail;
                    State = ServerState.Fail;
                    return;
                }
                // Monitoring is started only when AutoMonitorServer is set.
                if (AutoMonitorServer)
                    StartMonitoring();
                try
                {
                    LogTrace.WriteInfo("17020213 - CheckServerStatus");
                    // The returned status is not used here; the call serves as a live check, and
                    // CheckServerStatus also stamps the LastContact heartbeat.
                    ServerStatus serverstatus = CheckServerStatus();
                    LogTrace.WriteInfo("17020214 - Done CheckServerStatus");
                }
                catch (Exception ex)
                {
                    LogTrace.WriteInfo("17020215 - CheckForDisconnection");
                    // Only a disconnection ends the connection here; any other status error is
                    // logged and the server is still marked Connected.
                    if (CheckForDisconnection(ex))
                    {
                        LogTrace.WriteInfo("17020216 - Failed CheckForDisconnection");
                        Disconnect();
                        //Remove any previously added exceptions for callback timeout
                        this.ResourceInfo.Clear();
                        CheckException(ex);
                        BState = BaseState.Fail;
                        State = ServerState.Fail;
                        return;
                    }
                    LogTrace.WriteError("05041601 - There was a problem trying to  get the " + UserFriendlyName + " up time. Exception: " + ex.Message);
                }
                Connected = true;
                // Subscriptions left in the map by an earlier session are rebuilt on the new
                // connection, but only when ResubscribeOnConnect is set.
                if (Subscriptions.Count > 0 && ResubscribeOnConnect)
                {
                    LogTrace.WriteInfo("17020217 - ReSubscribeItems");
                    ReSubscribeItems();
                    LogTrace.WriteInfo("17020218 - Done ReSubscribeItems");
                }
            }
            else
            {
                LogTrace.WriteInfo("18062601 - The connection failed to the server " + UserFriendlyName + " on computer: " + Computer.BrowsePath);
            }
            if (Connected)
            {
                if (ActiveItems.Count > 0)
                {
                    ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    // Counts active items that are not in the ManualPoll state.
                    info.Description = "Subscribed to " + ActiveItems.Where(i => i.State != EItem.ItemState.ManualPoll).Count().ToString() + " items on " + UserFriendlyName + " server.";
                    ResourceInfo.EnqueueIfUnique(info);
                }
            }
            // Reached on every path that does not return early, including a connection that
            // failed, so BState leaves Waiting.
            BState = BaseState.None;
            LogTrace.WriteMethodLog(false, "Done Connect Method");
        }

        /// <summary>
        /// This implementation is only to be used if the browser uses the GetITemID call
        /// </summary>
        /// <param name="item"></param>
        internal void GetItemID(EItem item)
        {
            // Resolves an item's real item ID through the server's browse interface and stores it
            // in BrowsePath, which GetItemProperties then uses as the item identifier. Only
            // unvalidated items are resolved, and only when OPCBrowse20 is set.
            lock (m_serverbrowselock)
            {
                if (!item.Properties.Validated)//If not validated
                {
                    if (Options.OPCBrowse20)
                    {
                        LogTrace.WriteInfo("We are going to attempt to get the actual itemID of the item.  We are set to use 2.0 browsing so we do not get the itemid from the browse call.");
                        //Go to the absolute root
                        OpcRcw.Da.IOPCBrowseServerAddressSpace localbrowser = null;
                        string sBrowserItemID;
                        try
                        {
                            // When this fails localbrowser stays null: BrowseToRoot returns false,
                            // BrowseTo's error is caught and logged, and the GetItemID call fails,
                            // so the method returns without changing BrowsePath.
                            localbrowser = GetBrowserInterface();
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("There was an error trying to obtain the browser interface on:" + item.UserFriendlyName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.ToString());
                        }

                        BrowseToRoot(localbrowser);
                        //Go to the item folder level
                        try
                        {
                            // Descends along the names from the server down to the item's parent,
                            // as built by GetFullPath.
                            BrowseTo(localbrowser, GetFullPath(item.Parent));
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("There was an error trying to BrowseTO on : " + item.GetOriginalName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.ToString());
                        }

                        try
                        {
                            // A COMException returns quietly and leaves BrowsePath as it was.
                            localbrowser.GetItemID(item.GetOriginalName, out sBrowserItemID);
                        }
                        catch (COMException)
                        {
                            //Probably non-compliant server
                            return;
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("There was an error trying to call GetItemID on : " + item.GetOriginalName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.Message);
                            return;
                        }

                        LogTrace.WriteInfo(string.Format("ItemID returned from server:{0}.  UserFriendlyName of the item:{1}.", sBrowserItemID, item.GetOriginalName));
                        // From here on the item is addressed by the ID the server returned.
                        item.BrowsePath = sBrowserItemID;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the server's browse position up one level at a time. The loop ends only when
        /// ChangeBrowsePosition throws, which is taken as having reached the top. Returns false
        /// only for a null browser.
        /// </summary>
        private bool BrowseToRoot(OpcRcw.Da.IOPCBrowseServerAddressSpace browser)
        {
            LogTrace.WriteInfo("Entering the BrowseToRoot method.");
            if (browser == null)
            {
                return false;
            }
            while (true)
            {
                try
                {
                    browser.ChangeBrowsePosition(OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_UP, string.Empty);
                }
                catch (Exception e)
                {
                    LogTrace.WriteWarning("BrowseToRoot - ChangeBrowsePosition failed: " + e.ToString());
                    break;
                }

            }
            return true;
        }

        /// <summary>
        /// Collects the display names from a resource up to, but not including, its server, then
        /// reverses them. For example, branch "B" under branch "A" gives ["B","A"] and then
        /// ["A","B"]. The parent chain must reach an EServer, otherwise the walk hits a null
        /// parent.
        /// </summary>
        private List<string> GetFullPath(Resource ItemToBrowse)
        {
            List<string> szPath = new List<string>();
            Resource resource = ItemToBrowse;
            while (!(resource is EServer))
            {
                szPath.Add(resource.UserFriendlyName);
                resource = resource.Parent;
            }
            szPath.Reverse();
            LogTrace.WriteInfo("Found full path of \"" + ItemToBrowse.UserFriendlyName + "\"");
            return szPath;
        }

        /// <summary>
        /// Moves down one level for each name in order. On failure it logs and rethrows, leaving
        /// the browse position wherever it stopped.
        /// </summary>
        private bool BrowseTo(OpcRcw.Da.IOPCBrowseServerAddressSpace browser, List<string> Path)
        {
            LogTrace.WriteInfo("Browsing down path: {0}", Path);
            try
            {
                foreach (string path in Path)
                {
                    browser.ChangeBrowsePosition(OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, path);
                }

            }
            catch (Exception e)
            {
                LogTrace.WriteWarning("BrowseTo failed: " + e.ToString());
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Fetches data type, access rights and description for one item per call, retrying each
        /// failed result. The do-while runs at most six attempts per item, sleeping 500 ms before
        /// each retry, up to 2.5 s in total, and keeps the last result even when it failed.
        /// </summary>
        private Opc.Da.ItemPropertyCollection[] GetDeltaVItemProperties(List<Opc.ItemIdentifier> items)
        {
            LogTrace.WriteMethodLog(true, "GetDeltaVItemProperties");
            List<Opc.Da.ItemPropertyCollection> itemproperties = new List<Opc.Da.ItemPropertyCollection>();
            Opc.Da.ItemPropertyCollection[] results = null;
            for (int i = 0; i < items.Count; i++)
            {
                //82368 Repeat GetProperties until it works.  The Invalid Handle fail rate was 15%.
                int retry = 0;
                do
                {
                    LogTrace.WriteInfo("Attempting to grab properties for: " + items[i].ItemName);
                    if (retry > 0)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    try
                    {
                        results = (Pointer as Opc.Da.Server).GetProperties(new Opc.ItemIdentifier[] { items[i] }, new Opc.Da.PropertyID[] { new Opc.Da.PropertyID(Opc.Da.Property.DATATYPE.Code), new Opc.Da.PropertyID(Opc.Da.Property.ACCESSRIGHTS.Code), new Opc.Da.PropertyID(Opc.Da.Property.DESCRIPTION.Code) }, true);
                    }
                    catch (Exception ex)
                    {
                        CheckException(ex);
                        if (CheckForDisconnection(ex))
                            State = ServerState.Reconnecting;
                    }
                } while (results[0].ResultID.Failed() && retry++ < 5);
                // Each item contributes exactly one entry, so the returned array lines up with the
                // input by index, which GetItemProperties relies on.
                itemproperties.Add(results[0]);
            }
            LogTrace.WriteInfo("Done grabbing properties for items");
            foreach (var p in itemproperties)
            {
                LogTrace.WriteInfo("Item name:" + p.ItemName);
                LogTrace.WriteInfo("Item result:" + p.ResultID.ToString());
            }
            LogTrace.WriteMethodLog(false, "GetDeltaVItemProperties");
            return itemproperties.ToArray();
        }

        #region Threading
        //ThreadPool thread
        private void Monitor(object oResource)
        {
            // Timer callback scheduled by StartMonitoring; it receives this server as its state.
            OpcXmlServer monres = (oResource as OpcXmlServer);

            LogTrace.WriteMethodLog(true, "Monitoring for the " + UserFriendlyName + " server (" + Computer.UserFriendlyName + "). Automonitor: " + AutoMonitorServer);

            // Items whose values are older than allowed are re-read first, through ReadItems.
            var stagnateLimboReadItems = CheckMaxAge();
            if (stagnateLimboReadItems.Count > 0) ReadItems(stagnateLimboReadItems);

            bool bRecentCallback = false;
            #region check for last call back time
            try
            {
                var LastCallBack = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);
                // When the LastCallback diagnostic item is missing, the diagnostic items are
                // created and the lookup is repeated.
                if (LastCallBack == null)
                    CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
                LastCallBack = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);
                DateTime LastCallTime = DateTime.MinValue;
                // A value that is not a DateTime is overwritten with MinValue, so the next
                // comparison forces a status call.
                if (LastCallBack.Properties.Value is DateTime)
                    LastCallTime = (DateTime)LastCallBack.Properties.Value;
                else LastCallBack.ForceWrite(DateTime.MinValue);
                string log;
                // A callback within the last ServerSleepRate ms in the Asynchronous state counts
                // as proof the server is alive. For example, with 5000 ms and a callback at
                // 12:00:00, a run at 12:00:03 skips the call and a run at 12:00:06 makes it.
                if (LastCallTime.AddMilliseconds(ServerSleepRate).CompareTo(DateTime.Now) > 0 && monres.State == ServerState.Asynchronous)
                {
                    log = string.Format("OPC Expert received an update from the server at {0}.  We will not make a call to the server at this time.", LastCallTime.ToLongTimeString());
                    LogTrace.WriteInfo(log);
                    bRecentCallback = true;
                }
                else
                {
                    if (monres.State == ServerState.Asynchronous)
                        log = string.Format("OPC Expert did not receive an update from {1} since {0}.  OPC Expert will call {1} to verify its availability.", LastCallTime.ToLongTimeString(), UserFriendlyName);
                    else
                        log = string.Format("We are currently in a synchronous state.  We will make a call to the server to confirm it is still alive and we still are in a synchronous state.");

                    LogTrace.WriteInfo(log);
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("161113170612 - There was a problem trying to check the last call back time for the server: " + UserFriendlyName + " on the computer: " + Computer.BrowsePath + ". Exception: " + ex.ToString());
            }

            #endregion

            // Without a recent callback the server is polled; any failure stops monitoring and
            // returns without rescheduling.
            if (!bRecentCallback)
            {
                try
                {
                    CheckServerStatus();
                }
                catch (ThreadInterruptedException) //CheckServerStatus.
                {
                    LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate + ":Server Disconnected");
                    StopMonitoring();
                    return;
                }
                catch (ThreadAbortException) //CheckServerStatus.
                {
                    LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate + ":Server Disconnected");
                    StopMonitoring();
                    return;
                }
                catch (Exception ex) //CheckServerStatus.
                {
                    LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate + ":Server Disconnected");
                    // A general failure is reported as ServerErrorCode.Killed with a message sent,
                    // and State moves to Reconnecting.
                    monres.CheckException(new ExpertException(ServerErrorCode.Killed), true);
                    LogTrace.WriteError("Caught exception in Server monitoring (" + ServerErrorCode.Killed + "): " + Environment.NewLine + "Computer: " + Computer.UserFriendlyName + Environment.NewLine + "Server: " + UserFriendlyName + Environment.NewLine + "Message: " + ex.Message);
                    LogTrace.WriteError("CallStack for exception: " + ex.ToString());
                    monres.State = ServerState.Reconnecting;
                    StopMonitoring();
                    return;
                }
            }

            // The timer is one-shot, period -1, so each run schedules the next and runs never
            // overlap. After StopMonitoring has set the field to null, the null-conditional call
            // skips rescheduling.
            m_monitortimer?.Change(ServerSleepRate, -1);
            LogTrace.WriteMethodLog(false, "Monitoring for the " + UserFriendlyName + " server (" + Computer.UserFriendlyName + ")");
        }

        /// <summary>
        /// True for the eight codes that MonitorErrorCheck explains as callback failures; that
        /// switch also handles 0x87000012, which is not in this set.
        /// </summary>
        private bool ValidMonitorError(uint errorcode)
        {
            //If the the error code means we didnt get a callback design the reason to do something
            switch (errorcode)
            {
                case (0x80040202):
                case (0x80070005):
                case (0x80070533):
                case (0x800706FA):
                case (0x800706FE):
                case (0x80070773):
                case (0x80070776):
                case (0x87000006):

                    return true;
                default:
                    return false;
            }
        }
        #endregion

        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            // The rate is copied into a local because the target takes it by ref; a revision by
            // the server does not change the template's rate.
            int i = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref i, ref exists);
        }

        /// <summary>
        /// This is the method we use to establish the callbacks on the actual opc server
        /// </summary>
        /// <param name="subscription"></param>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            OPCXmlSubscription OPCsubscription = subscription as OPCXmlSubscription;
            try
            {
                // RemoveDataChangedEvent detaches both handlers when Asynchronous, so on a re-add
                // each is attached once. Server callbacks are only wired in the Asynchronous
                // state.
                if (State == ServerState.Asynchronous)
                {
                    RemoveDataChangedEvent(subscription);
                    OPCsubscription.OpcSubscription.DataChanged += new Opc.Da.DataChangedEventHandler(OPCsubscription.OnDataChanged);
                }
                // The wrapper's own event is hooked in every state, so changes the wrapper raises
                // reach SubscriptionDataChanged on this server.
                OPCsubscription.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("17070701 - There was an error trying to add the datachanged event to the " + UserFriendlyName + " Server. Exception: " + e.Message);
                CheckException(e);
                if (CheckForDisconnection(e))
                    State = ServerState.Reconnecting;
                return;
            }

            LogTrace.WriteInfo("Finished adding DataChanged event to the " + UserFriendlyName + " Server");
        }

        /// <summary>
        /// Use method to add the opc subscription to the server (we may raise the update rate and this should be considered the master add)
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="active"></param>
        /// <param name="update_rate"></param>
        /// <param name="exists"></param>
        /// <returns></returns>
        public override ISubscription AddSubscription(string sName, bool active, ref int update_rate, ref bool exists)
        {
            // Returns the existing subscription with the same name and rate, or creates one on the
            // server. When the server revises the rate and UseServerRecommendedRate is false, the
            // new subscription is cancelled and null is returned with update_rate holding the
            // revised value. For example, 250 revised to 500 returns null, while with the flag set
            // it returns a subscription at 500.
            OPCXmlSubscription eSubscription = null;
            Opc.Da.Subscription opcSubscription;
            // ClientHandle starts as the name and is replaced by the wrapper once that exists.
            Opc.Da.SubscriptionState state = new Opc.Da.SubscriptionState() { Active = active, UpdateRate = update_rate, ClientHandle = sName };

            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            // These two ProgIDs also get the server-side subscription name set; other servers get
            // an unnamed state.
            if (ProgID.ToLower() == "OPC_CGLine_Plus".ToLower() || (ProgID.ToLower() == "Kentima.OPC.Server.1".ToLower()))
            {
                state.Name = sName;
            }

            try
            {
                // Every entry is checked, so if several match the last one wins. Callers pass
                // exists as false; a true value skips creation.
                foreach (OPCXmlSubscription s in Subscriptions.Values)
                {
                    if (s.Name == sName && s.UpdateRate == update_rate)
                    {
                        exists = true;
                        eSubscription = s;
                    }
                }
                if (!exists)
                {
                    try
                    {
                        LogTrace.WriteInfo("Creating the new subscription to the " + UserFriendlyName + " Server");
                        // A null result from the server is logged and returned as null, which
                        // callers treat as failure.
                        opcSubscription = (Opc.Da.Subscription)(Pointer as Opc.Da.Server).CreateSubscription(state);
                        //18072401 - if opcsubscription returns null we should consider the item dead and a server reconnect should take place.
                        if (opcSubscription == null)
                        {
                            LogTrace.WriteError("CreateSubscription returned null");
                            return null;
                        }
                        eSubscription = new OPCXmlSubscription(this as EServer, opcSubscription, sName, update_rate);
                        // Resets ClientHandle to the wrapper through ModifyState, masked to
                        // ClientHandle only, so callbacks from the server carry the wrapper.
                        state.ClientHandle = eSubscription;
                        opcSubscription.ModifyState((int)Opc.Da.StateMask.ClientHandle, state);

                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError(string.Format("Caught an exception in AddSubscription. Exception: {0}", e));
                        CheckException(e);
                        if (CheckForDisconnection(e))
                            State = ServerState.Reconnecting;
                        return null;
                    }
                    if (opcSubscription.State.UpdateRate != update_rate && !UseServerRecommendedRate)
                    {
                        LogTrace.WriteWarning(string.Format("Revised update rate is different than the update rate requested: {0}. Revised: {1}",update_rate, opcSubscription.State.UpdateRate));
                        update_rate = opcSubscription.State.UpdateRate;

                        try
                        {
                            Opc.Da.Server opcServer = Pointer as Opc.Da.Server;
                            if (opcServer != null)
                            {
                                // Errors while cancelling the refused subscription are ignored;
                                // null is returned either way.
                                opcServer.CancelSubscription(opcSubscription);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        return null;
                    }
                    else
                    {
                        // The server's rate is adopted, either because it matched or because
                        // UseServerRecommendedRate allows the revision.
                        update_rate = opcSubscription.State.UpdateRate;
                    }
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
                return null;
            }

            if (!exists)
            {
                // TryAdd keeps an existing entry with the same name, for example one at another
                // rate; the new wrapper is returned either way.
                Subscriptions.TryAdd(eSubscription.Name, eSubscription);
            }
                     
            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
            return eSubscription;
        }

        public override List<Resource> Browse(Resource rLevel)
        {
            LogTrace.WriteInfo("Entering the Server browse method. Browsing " + rLevel.UserFriendlyName);
            // Browses one level of the server's address space. Only the server root is browsed
            // here; any other level is delegated to that resource's own Browse. Returns every item
            // and branch this server holds, not only those found in this call.
            Opc.Da.Server m_Pointer = Pointer as Opc.Da.Server;
            ItemIdentifier item;

            //Sets up the browse propery
            BrowseFilters filters = new BrowseFilters();
            // By default no property values are requested; GetPropertiesOnBrowse adds data type,
            // access rights and description.
            filters.ReturnAllProperties = false;
            filters.ReturnPropertyValues = false;

            if (Options.GetPropertiesOnBrowse)
            {
                filters.ReturnPropertyValues = true;
                filters.PropertyIDs = new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION };
            }

            filters.BrowseFilter = browseFilter.all;

            // Browsing connects on demand.
            if (!Connected)
            {
                Connect();
            }

            if (!Connected)
            {
                // Discards queued entries until the head is Error-level or only one remains, then
                // throws with that entry's code and description. The queue must hold at least one
                // entry, since Peek runs before the count test.
                while (ResourceInfo.Peek().MessageLevel != Resources.ResourceInfo.Level.Error && ResourceInfo.Count > 1)
                    ResourceInfo.Dequeue();
                var info = ResourceInfo.Dequeue();
                throw new ExpertException(ServerErrorCode.NotConnected, info.ErrorCode, info.Description);
            }

            if (rLevel == this)
            {
                item = null;
            }
            else
            {
                // Returns early, so the filters and the connect check above are the only work done
                // for a sub-level.
                return rLevel.Browse();
            }

            BrowsePosition position = new BrowsePosition(null, filters);
            Opc.Da.BrowseElement[] elements = null;

            try
            {
                if (InstallType != ServerConnectionType.Local)
                    elements = m_Pointer.Browse(item,filters,out position);
                else
                    elements = m_Pointer.Browse(item, filters, out position);
                // Follow the continuation position until the server has returned every element.
                while (elements != null && position != null)
                    elements = elements.Concat(m_Pointer.BrowseNext(ref position) ?? new Opc.Da.BrowseElement[0]).ToArray();
            }
            catch (Exception ex)
            {
                // The exception is rethrown after State is updated, so callers still see the
                // browse failure.
                if (CheckForDisconnection(ex))
                    State = ServerState.Reconnecting;
                throw ex;
            }

            List<Resource> branches_items = new List<Resource>();

            if (elements != null)
            {
                foreach (Opc.Da.BrowseElement element in elements)
                {
                    if (element.IsItem)
                    {
                        // Items are keyed by ItemName; an existing item is kept rather than
                        // replaced, but the flags are still set.
                        if (!ItemExists(element.ItemName))
                        {
                            OpcXmlItem oItem = new OpcXmlItem(rLevel, element);
                            Items.Add(element.ItemName, oItem);
                        }
                        rLevel.HasItems = true;
                        HasItems = true;
                    }
                    else
                    {
                        if (!BranchExists(element.ItemName))
                        {
                            // A branch with the same name as the locally created diagnostics
                            // branch is not added.
                            if (element.Name == VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
                            {
                                continue;
                            }
                            OpcXmlBranch oBranch = new OpcXmlBranch(rLevel, element);
                            Branches.Add(oBranch.GetIdentifier(), oBranch);
                        }
                    }
                }
            }

            // Items come before branches in the returned list.
            branches_items.AddRange(Items.Values.Cast<Resource>());
            branches_items.AddRange(Branches.Values.Cast<Resource>());
            return branches_items;
        }

        public override bool CheckForDisconnection(Exception exception)
        {
            // A NotConnectedException, or a Pointer that reports it is not connected, counts as
            // disconnection without looking at any code. Pointer must be an Opc.Da.Server here.
            if (exception is Opc.NotConnectedException || !(Pointer as Opc.Da.Server).IsConnected)
                return true;
            return CheckForDisconnection((uint)Marshal.GetHRForException(exception));
        }
        /// <summary>
        /// Only way we have found to verify if the connection to the server is still active is to call CheckServerStatus.
        /// In addition, there is a state variable on the server object that could be queried to see if it is connected.
        /// However, it is only settable (at least in the OPC.NET API, and completely untested) so we cannot rely on this information.
        /// </summary>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public override bool CheckForDisconnection(uint errorcode)
        {
            // Only these two codes lead to a live status check: a successful check returns false,
            // and a failure with the HRESULT tested below returns true. Any other code returns
            // false at once, for example 0x80070005.
            if(errorcode == 0x800706FA || errorcode == 0x800706FE)
            {
                try
                {
                    CheckServerStatus();
                    return false;
                }
                catch (Exception err)
                {
                    //RPC server unavailable
                    if (Marshal.GetHRForException(err) == -2147023174)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            else
            {
                return false;
            }
           
        }

        /// <summary>
        /// Checks the server status and returns the opcda Servertatus
        /// </summary>
        /// <returns></returns>
        public override ServerStatus CheckServerStatus()
        {
            try
            {
                // Each call is a round trip to the server and raises on any communication failure.
                var sStatus = (Pointer as Opc.Da.Server).GetStatus();
                // A failed or suspended server is reported as NotConnectedException, which
                // CheckForDisconnection treats as disconnection.
                if (sStatus.ServerState == Opc.Da.serverState.failed || sStatus.ServerState == Opc.Da.serverState.suspended)
                {
                    LogTrace.WriteError(string.Format("The checkstatus for server {0} failed.  The server has indicated it's state is: {1}.  Statusinfo: {2}", this.BrowsePath, sStatus.ServerState, sStatus.StatusInfo));
                    throw new Opc.NotConnectedException(sStatus.StatusInfo);
                }
                else if (sStatus.ServerState != Opc.Da.serverState.running)
                {
                    LogTrace.WriteError(string.Format("The checkstatus for server {0} returned bad.  The server has indicated it's state is: {1}.  Statusinfo: {2}.  We will remain connected as this may not be an error condition.", BrowsePath, sStatus.ServerState, sStatus.StatusInfo));
                }
                // Stamps the heartbeat and passes it to the update of every diagnostic item of the
                // same type.
                var HeartBeat = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact); HeartBeat?.ForceWrite(DateTime.Now);
                UpdateAllDiagnosticItemsOfType(HeartBeat);
                return sStatus;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("18042401 - There was an error trying to check the server status on " + UserFriendlyName + ". Exception: " + ex.Message);
                // Every failure is logged and rethrown, so callers decide what it means.
                throw ex;
            }
        }

        /// <summary>
        /// Subcribes at the rate specified. Bool indicates if the rate was accepted
        /// </summary>
        /// <param name="rate"></param>
        public override bool CheckUpdateRate(ref int rate)
        {
            LogTrace.WriteMethodLog(true, "Checkupdaterate");
            // Negative rates are clamped to 0 before the server is asked.
            if (rate < 0)
            {
                rate = 0;
            }
            SubscriptionState info = new SubscriptionState();
            info.Name = "Checkupdaterate";
            info.Active = true;
            info.UpdateRate = rate;
            bool accepted;
            //This is a pretty expensive call so should only be done when needed for optimization
            try
            {
                LogTrace.WriteInfo("Checking update rate for the update rate of: " + rate);
                // Creates a throwaway subscription only to learn which rate the server grants,
                // then cancels it below.
                Opc.Da.Subscription subscription = (Opc.Da.Subscription)(Pointer as Opc.Da.Server).CreateSubscription(info);
                LogTrace.WriteInfo("Finished update rate for the update rate of: " + rate);
                // A revised rate is written back through the ref parameter and the request counts
                // as not accepted.
                if (subscription.State.UpdateRate != info.UpdateRate)
                {
                    accepted = false;
                    rate = subscription.State.UpdateRate;
                }
                else
                {
                    accepted = true;
                }
                try
                {
                    ((Opc.Da.Server)Pointer).CancelSubscription(subscription);
                }
                catch (Exception e)
                {
                   LogTrace.WriteError("14072501 - there was a problem canceling the test subscription in CheckUpdateRate. Exception: " + e.Message);
                }
                // MaxUpdateRate is raised when the server revised upward, and lowered or first set
                // when the new rate is faster or the field is unset at -1 or 0. Worked: an unset
                // value with request 1 revised to 100 becomes 100; a later accepted 1000 leaves it
                // at 100.
                if (rate > info.UpdateRate)
                {
                    MaxUpdateRate = rate;
                }
                if (rate < MaxUpdateRate || MaxUpdateRate == -1 || MaxUpdateRate == 0)
                {
                    MaxUpdateRate = rate;
                }
            }
            catch (Exception e)
            {
                CheckException(e,false);
                throw e;
            }
            // ScanRate is capped at MaxUpdateRate and takes it over when unset, -1.
            if (this.ScanRate == -1 || this.ScanRate > this.MaxUpdateRate)
            {
                this.ScanRate = MaxUpdateRate;
            }
            LogTrace.WriteMethodLog(false, "Checkupdaterate");
            return accepted;
        }

        public override void Connect()
        {
            LogTrace.WriteInfo("Entering connect");
            LogTrace.WriteInfo("ProgID: " + ProgID);
            LogTrace.WriteInfo("GUID: " + AppID.ToString("B"));
            // Connection state and the message queue are reset before every attempt, so earlier
            // errors do not carry over.
            Connected = false;
            if (this.ResourceInfo.Count > 0)
            {
                this.ResourceInfo.Clear();
            }
            BState = BaseState.Waiting;
            State = ServerState.None;

            //Creates the three diagnostic items used and handled internally.
            CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
            // Discarding the old server object makes InitializeServer build a fresh one from
            // ProgID.
            Pointer = null;
            InitializeServer();
            Opc.Da.Server alive = Pointer as Opc.Da.Server;
            if (alive != null)
            {
                LogTrace.WriteInfo("17130402 - The computer name is: " + this.Computer.BrowsePath);
           
                LogTrace.WriteInfo("17130403 - ur: " + alive.Url.Path);
                LogTrace.WriteInfo("17130403 - sProgId: " + alive.sProgId);
                LogTrace.WriteInfo(string.Format("17130404 - gClsid: {0}", alive.gClsid));
                LogTrace.WriteInfo("17130405 - Description: " + alive.Description);
            }

            // For a monitored remote computer, port 135 is checked within NetworkCheckRate first.
            // A failure is reported against the computer, and DoneConnect runs without a
            // connection.
            if (!Computer.IsLocal)
            {
                try
                {
                        if (Computer.IsMonitoring)
                        {
                            LogTrace.WriteInfo("17020203 - Checking computer connection before calling CoCreateInstanceEx.");
                            bool bportwork = Computer.CheckPort(135, Computer.NetworkCheckRate);
                            LogTrace.WriteInfo("17020204 - Finished checking computer connection.");
                            if (!bportwork)
                            {
                                throw new ExpertException(ComputerErrorCode.PortFailed);
                            }
                        }    
                }
                catch (Exception ex)
                {
                    LogTrace.WriteInfo("17020205 - Finished calling  CoCreateInstanceEx");
                    Computer.CheckException(ex, false);
                    DoneConnect();
                    return;
                }
            }
         
            try
            {
                LogTrace.WriteInfo("17020201 - Attempting to call CoCreateInstanceEx : " + System.Environment.StackTrace.ToString());
                (Pointer as Opc.Server).Connect();
                LogTrace.WriteInfo("17130406 - Description: " + (Pointer as Opc.Server).Url.Path);
            }
            catch (Exception ex)
            {

                BState = BaseState.Disconnected;
                // When the computer is already known to be disconnected, the server goes to
                // Reconnecting and returns without DoneConnect, so BState stays Disconnected.
                if (Computer.State == EComputer.ComputerState.Disconnected)
                {
                    LogTrace.WriteError("Exception in connect because the servers (" + UserFriendlyName + ") computer is disconnected."); ;
                    State = ServerState.Reconnecting;
                    return;
                }
                else
                {
                    LogTrace.WriteError("exception in connection to (" + UserFriendlyName + ") computer: " + ex.ToString());

                    if (ex is AlreadyConnectedException)
                    {
                        // On an "already connected" error, a clone of the server object is
                        // connected again.
                        Pointer = (Pointer as Opc.Server).Clone();
                        try
                        {
                            LogTrace.WriteError("Waiting State : " + System.DateTime.Now.Millisecond.ToString());
                            if (BState != BaseState.Waiting)
                                BState = BaseState.Waiting; ;
                            LogTrace.WriteInfo("17020206 - There was a error saying we were already connected. Trying again...");
                            (Pointer as Opc.Server).Connect();
                            LogTrace.WriteInfo("17020207 - Done connecting after error given.");
                        }
                        catch (Exception exi)
                        {
                            BState = BaseState.Disconnected;
                            LogTrace.WriteError("Caught exception, and currently in server.cs Connect method. " + System.Environment.NewLine + System.Environment.NewLine + this.ToString() + "Exception : " + System.Environment.NewLine + System.Environment.NewLine + exi.ToString());

                            LogTrace.WriteError("Pointer Information : ");
                            LogTrace.WriteError(System.Environment.NewLine);
                            if ((Pointer as Opc.Server).gClsid == null) LogTrace.WriteError("Pointer.gClsid : null"); else LogTrace.WriteError("Pointer.gClsid : " + (Pointer as Opc.Server).gClsid.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            LogTrace.WriteError("Pointer.IsConnected : " + (Pointer as Opc.Server).IsConnected.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            if ((Pointer as Opc.Server).Locale == null) LogTrace.WriteError("Pointer.Locale : null"); else LogTrace.WriteError("Pointer.Locale : " + (Pointer as Opc.Server).Locale.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            if ((Pointer as Opc.Server).Name == null) LogTrace.WriteError("Pointer.Name : null"); else LogTrace.WriteError("Pointer.Name : " + (Pointer as Opc.Server).Name.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            if ((Pointer as Opc.Server).SupportedLocales == null) LogTrace.WriteError("Pointer.SupportedLocales : null"); else LogTrace.WriteError("Pointer.SupportedLocales : " + (Pointer as Opc.Server).SupportedLocales.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            if ((Pointer as Opc.Server).Url == null) LogTrace.WriteError("Pointer.Url : null"); else LogTrace.WriteError("Pointer.Url : " + (Pointer as Opc.Server).Url.ToString());
                            LogTrace.WriteError(System.Environment.NewLine);
                            uint icode = 0;
                            // For this HRESULT the real code is searched for in the message text:
                            // the eight hex digits after the first "0x" found past index 0 are
                            // parsed and carried on an InvalidCastException as its HRESULT. For
                            // example "... 0x80070005 ..." makes CheckException switch on
                            // 0x80070005.
                            if (Marshal.GetHRForException(exi) == -2147467262)
                            {
                                int iIndex = exi.Message.IndexOf("0x", 0);
                                if (iIndex > 0)
                                {
                                    var scode = exi.Message.Substring(iIndex + 2, 8);
                                    try
                                    {
                                        icode = Convert.ToUInt32(scode, 16);
                                        exi = new InvalidCastException(exi.Message, (int)icode);
                                    }
                                    catch { icode = 0x80004002; }
                                }
                                else icode = 0x80004002;
                            }
                            // Reported without sending, then DoneConnect runs, which skips its
                            // setup because the server is not connected.
                            CheckException(exi, false);
                            DoneConnect();
                            return;
                        }
                    }
                    else if (ex is Opc.ResultIDException)
                    {
                        // The inner exception is preferred when present; this path sends the
                        // message and sets State to Fail.
                        CheckException(ex.InnerException ?? ex, true);
                        State = ServerState.Fail;
                        DoneConnect();
                        return;
                    }
                    else
                    {
                        LogTrace.WriteError("Caught exception, and currently in server.cs Connect() method. ServerCopy : " + System.Environment.NewLine + System.Environment.NewLine + this.ToString() + "Exception : " + System.Environment.NewLine + System.Environment.NewLine + ex.ToString());
                        uint icode = 0;
                        if (Marshal.GetHRForException(ex) == -2147467262)
                        {
                            int iIndex = ex.Message.IndexOf("0x", 0);
                            if (iIndex > 0)
                            {
                                var scode = ex.Message.Substring(iIndex + 2, 8);
                                try
                                {
                                    icode = Convert.ToUInt32(scode, 16);
                                    ex = new InvalidCastException(ex.Message, (int)icode);
                                }
                                catch { icode = 0x80004002; }
                            }
                            else icode = 0x80004002;
                        }
                        LogTrace.WriteInfo("17020208 - There was an error in the connection attempt.");
                        CheckException(ex, false);
                        LogTrace.WriteInfo("17020200 - Finished grabbing the error.");
                        State = ServerState.Fail;
                        DoneConnect();
                        return;
                    }
                }

            }
            LogTrace.WriteInfo("After connect");
            // Optionally waits iConnectionWaitTime ms after a successful connect before the setup
            // steps in DoneConnect.
            if (bServerUpConnection)
            {
                LogTrace.WriteInfo("17020210 - After connect sleep time: " + iConnectionWaitTime);
                System.Threading.Thread.Sleep(iConnectionWaitTime);
            }
            DoneConnect();
        }

        public override void Disconnect()
        {
            LogTrace.WriteMethodLog(true, "Attempting to disconnect the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
            // A server in Reconnecting is only marked Disconnected, with no teardown. A server
            // already Disconnected only has the flags at the end cleared.
            if (_State == ServerState.Reconnecting)
            {
                BState = BaseState.None;
                State = ServerState.Disconnected;
            }
            else if (_State != ServerState.Disconnected)
            {
                // Monitoring and the subscription manager are stopped first, so no timer or start
                // sequence uses the server while it is torn down.
                StopMonitoring();
                SubscriptionManager.Stop();
                //Remove Shutdown Event
                try
                {
                    LogTrace.WriteInfo("Removing shutdown event...");
                    if (Pointer != null)
                    {
                        // Every subscription on the server object is disabled; a failure is logged
                        // and teardown continues.
                        foreach (Opc.Da.Subscription subscription in (Pointer as Opc.Da.Server).Subscriptions)
                        {
                            subscription.SetEnabled(false);
                        }
                    }
                    LogTrace.WriteInfo("Shutdown event removed");
                }
                catch (Exception)
                {
                    LogTrace.WriteError("Error occurred removing shutdown event. Server: " + UserFriendlyName);
                }
                State = ServerState.Disconnected;
                LogTrace.WriteInfo("Setting bridged items to disconnected...");
                try
                {
                    if (Pointer != null)
                    {
                        //Tries to cancel all subscription individually since removing all subscriptions in one call will result in a certain set of failed cancels
                        try
                        {
                            // Each subscription is cancelled one by one, then the server is
                            // disconnected and disposed. If any step throws, the server is still
                            // disposed. The Subscriptions map is kept, so the next DoneConnect can
                            // rebuild from it.
                            Subscriptions.Values.ToList().ForEach(s => (Pointer as Opc.Da.Server).CancelSubscription((s as OPCXmlSubscription).OpcSubscription));
                            LogTrace.WriteInfo("Calling disconnect on Server Pointer on the  " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                            (Pointer as Opc.Server).Disconnect();
                            (Pointer as Opc.Server).Dispose();
                            LogTrace.WriteInfo("Successfully disconnected  " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                        }
                        catch (Exception)
                        {
                            (Pointer as Opc.Server).Dispose();
                        }
                        
                    }
                   
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("An error occurred disconnecting the server." + Environment.NewLine + "The windows error is:" + Environment.NewLine + ex.ToString());
                }

                ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name, MessageLevel = Resources.ResourceInfo.Level.Information, ErrorCode = 0x87000000, DestinationComputerName = null, Description = "Disconnected from " + UserFriendlyName + " successfully.", Date = DateTime.Now };
                ResourceInfo.EnqueueIfUnique(info);
            }
            // These flags are cleared on every path, including a server that was already
            // disconnected.
            Connected = false;
            IsReconnecting = false;
            LogTrace.WriteMethodLog(false, "Disconnected the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer.");
        }

        //Goes through OPCItems and executes a getproperties on each
        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            // Fetches data type, access rights and description, and optionally value and quality,
            // for the OPC items and stores them on each item. Results are matched to items by
            // index. Returns false only when the whole call fails; items whose own result failed
            // get BState Fail.
            LogTrace.WriteMethodLog(true, "GetItemProperties");
            List<Opc.ItemIdentifier> itemids;

            //If there are no opc items
            List<OpcXmlItem> opcitems = Items.Where(i => i is OpcXmlItem).Cast<OpcXmlItem>().ToList();
            // A list with no OPC items succeeds at once.
            if (opcitems.Count == 0)
                return true;

            itemids = new List<Opc.ItemIdentifier>(Items.Count);
            Opc.Da.ItemPropertyCollection[] results = null;
            foreach (OpcXmlItem item in opcitems)
            {
                //Specifies the ASPs of the OPCItems we will be getting properties on.
                GetItemID(item);
                // GetItemID may have replaced BrowsePath with the server's item ID just above, so
                // the identifier uses that value.
                itemids.Add(new Opc.ItemIdentifier(item.BrowsePath));
            }
            //Server Specific code

            if (AppID.ToString().ToLower() == (DeltaV.ToString().ToLower()))
            {//If the server is a DeltaV server we have to iterate thru each item invidually to execute a getproperties
                LogTrace.WriteInfo("Server is DeltaV.  Attempting to grab properties for items...");
                // AppID equal to the DeltaV field switches to one call per item with retries.
                results = GetDeltaVItemProperties(itemids);
            }
            else
            {
                //Else all servers
                try
                {
                    // getvalues adds VALUE and QUALITY to the requested properties.
                    if (getvalues)
                    {
                        results = (Pointer as Opc.Da.Server).GetProperties(itemids.ToArray(), new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION, Opc.Da.Property.VALUE, Opc.Da.Property.QUALITY }, true);
                    }
                    else
                    {
                        results = (Pointer as Opc.Da.Server).GetProperties(itemids.ToArray(), new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION }, true);
                    }
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    if (CheckForDisconnection(ex))
                        State = ServerState.Reconnecting;
                    return false;
                }
            }
            for (int i = 0; i < results.Count(); i++)
            {
                // Results are used by position, so result i must belong to opcitems[i]. A
                // successful but empty result leaves the item's properties as they were and still
                // clears BState.
                if (results[i].ResultID.Succeeded())
                {
                    if (results[i].Count > 0)
                    {
                        LogTrace.WriteInfo("Successfully grabbed properties with a count of: " + results[i].Count);
                        LogTrace.WriteInfo("Successfully grabbed properties for: " + results[i].ItemPath);
                        opcitems[i].SetProperties(results[i]);
                    }
                    else
                    {
                        LogTrace.WriteInfo("18101502 - The properties coming through GetItemProperties were empty. For Item: " + UserFriendlyName);
                    }
                    opcitems[i].BState = BaseState.None;
                }
                else
                {
                    LogTrace.WriteError("getproperties failed for item:" + results[i].ItemName);
                    LogTrace.WriteError("Error in Decimal:" + results[i].ResultID.Code);
                    // A failed item is marked and skipped, and the method still returns true.
                    opcitems[i].BState = BaseState.Fail;
                    continue;
                }

            }
            return true;
        }

        /// <summary>
        /// Read passed in arguments of items that are not Subscribed to.
        /// May or may not be subscribed
        /// All items are direct read
        /// </summary>
        /// <param name="lItems"></param>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            //Initialize the dictionary with an item controanier for each item
            //We always want to return an itemcontainer for every item!
            Dictionary<EItem, ItemContainer> results = new Dictionary<EItem, ItemContainer>();
            // Makes one container per item, so the result always has an entry for every input. The
            // dictionary is keyed by item, so the list must not hold the same item twice. The
            // reads below write into the items through SetProperties, not into these containers.
            foreach (EItem item in lItems)
            {
                results.Add(item, new ItemContainer(item, (Opc.Ua.StatusCode)0));
            }

            //Get DiagnosticItems first
            foreach (EItem item in lItems.Where(o => o is DiagnosticItem))
            {
                // Diagnostic items are read locally, first, in every mode.
                item.Read();
            }

            //Any OPC items?
            if (lItems.Where(o => o is OpcXmlItem).Count() == 0)
                return results.Values.ToList();


            // A server whose ProgID matches TopkapiProgID is never read; the containers are
            // returned as built.
            if (ProgID?.ToString().ToLower() == TopkapiProgID.ToLower())
            {
                LogTrace.WriteWarning(string.Format("Server is identified as {0}.  No read will take place.  Returning cached values.", TopkapiProgID));
                return results.Values.ToList();
            }


            //Some OPC Items
            if(Options.CacheRead)
            {
                // With CacheRead set, ReadItemsCache does the work and this method only returns
                // the containers, without its own summary message or heartbeat.
                ReadItemsCache(lItems);
                return results.Values.ToList();
            }   

            //All OPC items will be included in the opcitems array (note: diagnostic items are handled manually)
            Opc.Da.Item[] opcItems = new Opc.Da.Item[lItems.Where(o => o is OpcXmlItem).Count()];
            // Same in-step index over opcItems and actualItems as in ReadItemsCache.
            int i = 0;
            var actualItems = lItems.Where(ii => ii is OpcXmlItem).ToList();
            // Subscription reads are chosen only from the first OPC item's subscription. The items
            // that have a subscription are grouped and each group is read through
            // ISubscription.ReadItems.
            if(Options.SubscriptionRead  && actualItems.FirstOrDefault()?.Subscription != null)
            {
                var subscriptionitems = new Dictionary<ISubscription,List<EItem>>();
                foreach (EItem item in actualItems)
                {
                    if (item.Subscription != null)
                    {
                        if (!subscriptionitems.ContainsKey(item.Subscription))
                            subscriptionitems[item.Subscription] = new List<EItem>();
                        subscriptionitems[item.Subscription].Add(item);
                    }
                    else
                    {
                        opcItems[i] = new Opc.Da.Item(new Opc.ItemIdentifier(actualItems[i].BrowsePath));
                        opcItems[i].ClientHandle = actualItems[i];
                    }
                    i++; //these pattern is we know we have 1 to 1 relation between opcitems and actualItems, light weight to keep track
                }
                foreach(var kv in subscriptionitems)
                {
                    kv.Key.ReadItems(kv.Value);
                }
            }
            else
            {
                foreach (EItem item in actualItems)
                {
                    opcItems[i] = new Opc.Da.Item(new Opc.ItemIdentifier(actualItems[i].BrowsePath));
                    opcItems[i].ClientHandle = actualItems[i];
                    i++; //these pattern is we know we have 1 to 1 relation between opcitems and actualItems, light weight to keep track
                }
                //Get values only to cache what we did read properly
                Opc.Da.ItemValueResult[] itemValueResult = null;
                try
                {
                    // Direct device read of every OPC item in one server call; a failure is
                    // reported and the containers returned without a summary message.
                    itemValueResult = (Pointer as Opc.Da.Server).Read(opcItems);
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    if (CheckForDisconnection(ex))
                        State = ServerState.Reconnecting;
                    return results.Values.ToList();
                }

                // Non-S_OK results record an item-level error without a message, and SetProperties
                // still stores every result.
                foreach (Opc.Da.ItemValueResult result in itemValueResult)
                {
                    if (result.ResultID == Opc.ResultID.S_OK)
                    {
                        LogTrace.WriteInfo("Succeeded " + result.ItemName);
                    }
                    else
                        (result.ClientHandle as EItem).CheckException(new Opc.ResultIDException(result.ResultID), false);
                    (result.ClientHandle as OpcXmlItem).SetProperties(result);
                }
            }
            // A "Device Read" summary and a LastContact heartbeat follow both the subscription and
            // the direct path.
            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name };
            info.Source = this.GetType().Name;
            if (lItems.Count() == 1)
                info.Description = "Polled (Device Read) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                info.Description = "Polled (Device Read) " + lItems.Count() + " items from " + UserFriendlyName;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            ResourceInfo.EnqueueIfUnique(info);
            var HeartBeat = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact); HeartBeat?.ForceWrite(DateTime.Now);
            return results.Values.ToList();
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            // Null or unknown subscriptions are ignored; lookup is by Name.
            if (Subscription == null)
                return;
            if (!Subscriptions.ContainsKey(Subscription.Name))
                return;
            try
            {
                ISubscription outSub;
                // The map entry and the subscription's items in ActiveItems are removed before the
                // server cancel, so a failed cancel still leaves the subscription out of
                // Subscriptions.
                Subscriptions.TryRemove(Subscription.Name, out outSub);

                ActiveItems = ActiveItems.Except(Subscription.Items).ToList();
                LogTrace.WriteInfo("Removing the \"" + Subscription.Name + "\" Subscription to the " + UserFriendlyName + " Server");
                (Pointer as Opc.Da.Server).CancelSubscription((Subscription as OPCXmlSubscription).OpcSubscription);
            }
            catch (Exception e)
            {
                LogTrace.WriteError("2013093002 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + e.Message);
                CheckException(e);
                if (CheckForDisconnection(e))
                {
                    State = ServerState.Reconnecting;
                }
            }
        }

        public override bool StartMonitoring()
        {
            LogTrace.WriteMethodLog(true, "Monitoring for the " + UserFriendlyName + " server");
            // Servers whose AppID matches these three GUIDs are never monitored; the current
            // IsMonitoring value is returned unchanged.
            if (AppID == MettlerToledo ||
                AppID.ToString().ToLower() == DeltaV.ToString().ToLower() ||
                AppID.ToString().ToLower() == BristolServerGUID.ToString().ToLower())
            {
                LogTrace.WriteWarning("The " + UserFriendlyName + " server does not support monitoring");
                return this.IsMonitoring;
            }
            lock (monitorlock)
            {
                try
                {
                    // A running timer is stopped first, so only one monitor timer and subscription
                    // exist at a time.
                    if (m_monitortimer != null) StopMonitoring();
                    SubscriptionState monitorstate = new SubscriptionState();
                    monitorstate.Name = "Monitor";
                    monitorstate.Active = true;
                    // The monitor subscription uses MaxUpdateRate, the fastest rate found by
                    // CheckUpdateRate.
                    monitorstate.UpdateRate = MaxUpdateRate;
                    try
                    {
                        LogTrace.WriteInfo("Creating subscription for monitoring on the " + UserFriendlyName + " server. Automonitoring: " + AutoMonitorServer + Environment.StackTrace.ToString());
                        MonitorSubscription = (Opc.Da.Subscription)(this.Pointer as Opc.Da.Server).CreateSubscription(monitorstate);
                        LogTrace.WriteInfo("Finished creating subscription for monitoring on the " + UserFriendlyName + " server");
                    }
                    catch (Exception ex)//Subscription Failure
                    {
                        LogTrace.WriteError("Caught exception trying to create the monitor subscription" + ex.ToString());
                        // Failing to create the monitor subscription disconnects, reports without
                        // sending and moves State to Reconnecting.
                        Disconnect();
                        CheckException(ex,false);
                        State = ServerState.Reconnecting;
                        return false;
                    }
                    if (MonitorSubscription == null)
                        return false;
                    lastmonitorerror = 0;
                    // One-shot timer: Monitor first runs after ServerSleepRate ms and reschedules
                    // itself at the end of each run.
                    m_monitortimer = new System.Threading.Timer(new TimerCallback(Monitor), this, ServerSleepRate, -1);
                }
                catch (Exception ex)
                {
                    IsMonitoring = false;
                    LogTrace.WriteError("An error occurred starting the monitoring of the " + UserFriendlyName + " server.  The error was: " + Environment.NewLine + ex.ToString());
                    return false;
                }
                IsMonitoring = true;
                LogTrace.WriteMethodLog(false, "Monitoring for the " + UserFriendlyName + " server");
                return true;
            }
        }

        public override bool StopMonitoring()
        {
            LogTrace.WriteInfo("Shutting down the monitoring of " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
            lock (monitorlock)
            {
                // The timer is disposed, the held thread aborted and the monitor subscription
                // cancelled. The subscription reference is cleared even when cancelling fails. The
                // method always returns true.
                if (m_monitortimer != null)
                {
                    m_monitortimer.Dispose();

                    m_monitortimer = null;
                    try
                    {
                        if (m_AsyncThread != null)
                            m_AsyncThread.Abort();
                    }
                    catch { }
                    try
                    {
                        (Pointer as Opc.Da.Server).CancelSubscription(MonitorSubscription);
                        MonitorSubscription = null;
                    }
                    catch
                    {//Subscription monitoring fails, remove it.
                        MonitorSubscription = null;
                    }
                }
                IsMonitoring = false;
                LogTrace.WriteInfo("Monitoring has been successfully stopped on the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer");
                return true;
            }
        }

        /// <summary>
        /// This is the best method to use to subscribe and enable items
        /// </summary>
        /// <param name="rItems"></param>
        /// <param name="iUpdateRate"></param>
        /// <returns></returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool bRet = true;
            // RunStartSequence hands the items to the subscription manager under the rate's name
            // and starts the sequence, returning true at once.
            if (RunStartSequence)
            {
                AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, rItems.ToList());
                InitiateStartSequence();
            }
            else if (!Options.GroupEnable)
            {
                // That we have to iterate through the items here may be a misconception.  Should be one item per call.

                foreach (EItem item in rItems)
                {
                    // Without grouping, items go one per call with a new one-item list, and only
                    // the last call's result is returned; for example, two failures followed by a
                    // success return true. A rate revised by one call carries over into the next
                    // through iUpdateRate.
                    bRet = _SubscribeToItems(new List<EItem>() { item }, ref iUpdateRate);
                }
            }
            else
                return _SubscribeToItems(rItems, ref iUpdateRate);

            // Returns true when rItems is empty in the non-grouped mode.
            return bRet;

        }
        //Creates writevalues for all the items
        //Write all the values
        //Write all the quality
        //Write all the timestamps
        //if any fail write them via quality and log the values not being written
        /// <summary>
        /// This is the best method to use to write all items.
        /// </summary>
        /// <param name="itemcontainers"></param>
        /// <returns></returns>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            // Setting VerifyOnWrite makes every call throw, before anything is written.
            if (VerifyOnWrite)
            {
                throw new NotImplementedException("VerifyOnWrite");
            }
            List<Opc.Da.ItemValue> values = new List<Opc.Da.ItemValue>();
            for (int i = 0; i < itemcontainers.Count; i++)
            {
                // OPC items are written on the server in one call; any other container is treated
                // as a DiagnosticItem and written locally, so every container must hold one of
                // these two types.
                var OPCItem = itemcontainers[i].Item as OpcXmlItem;
                if (OPCItem != null)
                {
                    // Converts the value to the item's DataType and carries quality, timestamp and
                    // the item as ClientHandle, so failures can be traced back to the item.
                    Opc.Da.ItemValue value = new Opc.Da.ItemValue(OPCItem.BrowsePath) { Value = CommonInterfaces.Interfaces.ConvertValueToType(OPCItem.Properties.DataType, itemcontainers[i].Value), QualitySpecified = itemcontainers[i].QualitySpecified, Quality = new Opc.Da.Quality((Int16)itemcontainers[i].GetQuality()), TimestampSpecified = itemcontainers[i].SourceTimestampSpecified, Timestamp = itemcontainers[i].SourceTimeStamp, ClientHandle = itemcontainers[i].Item, ItemPath = "" };
                    values.Add(value);
                    LogTrace.WriteInfo(string.Format("Writing value {0} type:{1} to item: {2}", value.Value,value.Value?.GetType().Name, value.ItemName));
                }
                else
                {
                    var ditem = itemcontainers[i].Item as DiagnosticItem;
                    ditem.Write(itemcontainers[i].Value);
                }

            }
            // When only diagnostic items were given, nothing goes to the server.
            if (values.Count == 0)
            {
                return itemcontainers;
            }
            Opc.IdentifiedResult[] iresults;
            try
            {
                iresults = (Pointer as Opc.Da.Server).Write(values.ToArray());
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(string.Format("Writing failed for server {0} resultid:{1}", UserFriendlyName, ex.Message));
                CheckException(ex);
                // A failed Write call marks every container, diagnostic ones included, with the
                // same status code. Per-item failures below do not change container status.
                foreach (var item in itemcontainers) item.StatusCode = (Opc.Ua.StatusCode)0x808B0000u;
                return itemcontainers;
            }

            foreach (Opc.IdentifiedResult iresult in iresults)
            {
                // A failed item records the error on itself and stores the result code in its
                // properties.
                if (!iresult.ResultID.Succeeded())
                {
                    LogTrace.WriteError(string.Format("Writing value failed for item {0} resultid:{1}", iresult?.ItemName, iresult.ResultID));
                    (iresult.ClientHandle as EItem).CheckException(new Opc.ResultIDException(iresult.ResultID));
                    // Peek returns the entry at the head of the item's queue, and that entry's
                    // description is replaced with the server's diagnostic text.
                    if (!string.IsNullOrEmpty(iresult.DiagnosticInfo)) (iresult.ClientHandle as EItem).ResourceInfo.Peek().Description = iresult.DiagnosticInfo;
                    (iresult.ClientHandle as EItem).Properties.ResultID = iresult.ResultID.Code;
                }
            }


            // The heartbeat is stamped whenever the Write call itself returns, even if some items
            // failed.
            var HeartBeat = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact); HeartBeat?.ForceWrite(DateTime.Now);
            return itemcontainers;
        }

        protected override void ServerShutdown(string sreason)
        {
            // Queues the server's stated reason, sends it, and logs a CSV line built from the same
            // description.
            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, Computer.UserFriendlyName) { Source = this.GetType().Name, MessageLevel = Resources.ResourceInfo.Level.Information, ErrorCode = 0x87000000, Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"" };
            ResourceInfo.EnqueueIfUnique(info);
            SendMessage();
            LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":500:" + info.Description);
            SendMessage();
            // Moving to Reconnecting is what this server does with a shutdown notice.
            State = ServerState.Reconnecting;
        }

        /// <summary>
        /// Should only be called on an xmlda item.  Its how the server flushes the callbacks
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Removing DataChanged event to the " + UserFriendlyName + " Server");
            OPCXmlSubscription OPCsubscription = subscription as OPCXmlSubscription;
            // Handlers are detached only in the Asynchronous state. Removing with a new delegate
            // instance works because delegates with the same target and method compare equal.
            if (State == ServerState.Asynchronous)
            {
                try
                {
                    OPCsubscription.OpcSubscription.DataChanged -= new Opc.Da.DataChangedEventHandler(OPCsubscription.OnDataChanged);
                    OPCsubscription.DataChanged -= new DataChange(SubscriptionDataChanged);
                }
                catch (Exception e)
                {
                    CheckException(e);
                    if (CheckForDisconnection(e))
                    {
                        State = ServerState.Reconnecting;
                    }
                    return;
                }
            }
            LogTrace.WriteInfo("Finished removing DataChanged event to the " + UserFriendlyName + " Server");
        }


        #region Reconnect
        /// <summary>
        /// Used only when the server is reconnected to resubscribe all items.
        /// Should be called for the server and when the group changes
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            // Rebuilds every subscription after a reconnect. Each one is snapshotted with its
            // items, the maps are cleared, and each is recreated with the same name, rate and
            // items. Subscriptions that cannot be recreated are put back into the map unchanged.
            // FinishedResubscribing is false for the whole run.
            FinishedResubscribing = false;
            Dictionary<ISubscription, List<EItem>> tempsubdictionary = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> failedsubs = new Dictionary<ISubscription, List<EItem>>();
            foreach (ISubscription subscription in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + subscription.Name);
                // The item list is copied so that clearing the subscriptions does not empty the
                // snapshot.
                tempsubdictionary.Add(subscription, new List<EItem>(subscription.Items));
            }
            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            // Clears both the server object's subscription list and the base map before anything
            // is recreated.
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");
            LogTrace.WriteInfo("17060204 - Subscription list: " + tempsubdictionary.Count);
            // Subscriptions whose name contains "system", in any letter case, are skipped and so
            // are not recreated.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in tempsubdictionary)
            {
                // Reconstructs the subscription enumerable
                if (kvp.Key.Name.ToLower().Contains("system")) continue;
                bool exists = false;
                LogTrace.WriteInfo("17060205 - AddSubscription: " + kvp.Value.Count);
                // Recreates from the old wrapper as a template, reusing its name, enabled flag and
                // rate.
                ISubscription subscription = AddSubscription(kvp.Key, ref exists);
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + kvp.Value.Count);
                // A failure is remembered and put back into Subscriptions at the end, so a later
                // resubscribe can try again.
                if (subscription == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    failedsubs.Add(kvp.Key, kvp.Value);
                    continue;
                }
                // Only a newly created subscription gets data-change handlers.
                if (!exists)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + kvp.Value.Count);
                    AddDataChangedEvent(subscription);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + kvp.Value.Count);
                }
                try
                {
                    // The mode follows GroupEnable, like SubscribeToItems: one AddItems call per
                    // item, or one call for the whole list.
                    if (!Options.GroupEnable)
                    {
                        foreach (EItem item in kvp.Value)
                        {
                            List<EItem> lsingle = new List<EItem>() { item };
                            // Adds new items to a subscription
                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + lsingle.Count);
                            if (lsingle.Count == 0 || !subscription.AddItems(lsingle))
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + lsingle.Count);
                                //Remove all failed items...we cant subscribe to them so there is nothing else to do but return to the user the failed item.
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                //Check if the entire list is failed items...meaning we didn't subscribe to anything
                                if (lsingle.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    // When the item failed, its oldest queued entry moves to the
                                    // server's queue and the item is neither added nor enabled.
                                    ResourceInfo info = lsingle.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(info);
                                    //There are no items left that we are subscribed to we go on.
                                    continue;
                                }
                            }
                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + lsingle.Count);
                            // Only items whose Enabled is true are enabled on the server.
                            subscription.EnableItems(lsingle.Where(i => i.Enabled).ToList(), true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + lsingle.Count);
                        }
                    }
                    else
                    {
                        LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + kvp.Value.Count);
                        // On a failed add, failed items leave ActiveItems. If every item failed,
                        // the first item's oldest entry moves to the server's queue and the
                        // subscription is left without enabling.
                        if (kvp.Value.Count == 0 || !subscription.AddItems(kvp.Value))
                        {
                            LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + kvp.Value.Count);
                            //Remove all failed items...we cant subscribe to them so there is nothing else to do but return to the user the failed item.
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                            //Check if the entire list is failed items...meaning we didn't subscribe to anything
                            if (kvp.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                ResourceInfo info = kvp.Value?.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(info);
                                //There are no items left that we are subscribed to we go on.
                                continue;
                            }
                        }
                        LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + kvp.Value.Count);
                        // Items that survived the add and are Enabled are switched on.
                        subscription.EnableItems(kvp.Value.Where(i => i.Enabled).ToList(), true);
                        LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + kvp.Value.Count);
                    }
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e.ToString());
                }
            }
            // The old wrappers of failed subscriptions are put back under their names.
            foreach (KeyValuePair<ISubscription, List<EItem>> kvp in failedsubs)
            {
                Subscriptions.TryAdd(kvp.Key.Name, kvp.Key);
            }
            FinishedResubscribing = true;
            // Signals listeners of the "CalculationServerInputConnected" property once
            // resubscribing has finished.
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }
        #endregion

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null is the usual result for IXmlSerializable.GetSchema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the attributes that WriteXml writes, except Type.
            Alias = reader.GetAttribute("Alias");
            Url = reader.GetAttribute("URL");
            UserFriendlyName = reader.GetAttribute("Name");
            ProgID = reader.GetAttribute("ProgID");
            // An empty element has no items, so nothing else is read.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();
            reader.MoveToContent();
            // Child elements are read only while their name ends in "Item"; "DiagnosticItem"
            // selects a DiagnosticItem, any other name an OpcXmlItem.
            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                while (reader.MoveToContent() == XmlNodeType.Element && (reader.LocalName.EndsWith("Item")))
                {
                    EItem item;
                    if (reader.LocalName == "DiagnosticItem")
                        item = new DiagnosticItem();
                    else
                        item = new OpcXmlItem();
                    // Open The Item Child Name. Within this child name is where new Items are created
                    XmlSerializer deserializer = new XmlSerializer(item.GetType());
                    // XmlSerializer is built for the chosen item type and reads one element.
                    item = deserializer.Deserialize(reader) as EItem;
                    
                    //This is really a clone operation.  In order to provide a memory global DiagnosticItem to the server that is provided at the time the Serverside session is created.
                    if(item is DiagnosticItem)
                    {
                        // A deserialized diagnostic item is replaced by this server's own
                        // diagnostic item of the same type, keeping only its Alias.
                        var Oitem = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        Oitem.Alias = item.Alias;
                        item = Oitem as EItem;
                    }
                    //Diagnostic items do not have a server added, they are automatically created by server. No need to add them
                    else //opc item
                    {
                        // An OPC item is attached to this server as its parent, and its directory
                        // path extends the server's path.
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(this.GetType(),item.UserFriendlyName));
                    }   
                    // the identifier should be the first ASP since we don't have access to what is in the browsepath at this level
                    if (!Items.ContainsKey(item.Alias))
                    {
                        // Presence is checked by Alias and the item is stored under
                        // GetItemIdentifier.
                        Items.Add(item.GetItemIdentifier(), item);
                    }
                    // move our reader to the next possible start element
                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes Type, Name, Alias, URL and ProgID as attributes, then every item, serialized with
        /// its runtime type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            foreach (KeyValuePair<string, EItem> i in Items)
            {
                // Using the runtime type keeps diagnostic and OPC items apart in the output,
                // matching the element names ReadXml accepts.
                XmlSerializer xmlSerializer = new XmlSerializer(i.Value.GetType());
                xmlSerializer.Serialize(writer, i.Value);
            }
        }
        /// <summary>
        /// Groups three string constants, a GUID text, a ProgID and a description, for one server
        /// entry.
        /// </summary>
        public static class NovaComServer
        {
            public const string GUID = "AAAAAAAA-BBBB-CCCC-DDDD-170330111111";
            public const string ProgID = "SelvaRo.Server";
            public const string Description = "SelvaRo FlexII Automation Server";
        }
    }
}
