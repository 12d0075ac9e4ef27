/*******************************************************
 * 
 *  OPCServer acts just like a container.  It inherits all resource management
 *  capabilitys from the EServer class, and adds some OPC Specific properties
 *  such as progID and gClsid.
 * 
 * *****************************************************/

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Opc;
using Opc.Da;
using Opc.Ua;
using System.Runtime.InteropServices;

using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel;
using CommonInterfaces;
using static CommonInterfaces.Utilities;
using Resources.Extensions;
using Debugging;
using System.IO;
using System.Security.Principal;

namespace Resources
{
    /// <summary>
    /// Represents one OPC DA server reached over COM and keeps a live connection to it. Connect
    /// builds an opcda URL from ProgID and AppID, wraps it in the Opc.Da.Server held in Pointer,
    /// and hands off to DoneConnect, which probes the fastest update rate, registers the shutdown
    /// event to choose between asynchronous callbacks and synchronous polling, starts monitoring
    /// and rebuilds subscriptions. A one-shot timer then runs Monitor, which checks server status
    /// and probes callbacks on m_AsyncThread with a time limit, moving State between Asynchronous,
    /// Synchronous and Reconnecting. Items are grouped into OPCSubscription objects named after
    /// their update rate and tracked in Subscriptions and ActiveItems, which reading, writing and
    /// resubscription all share. Browsing fills the Branches and Items caches through paged,
    /// all-at-once or manual address-space browsing, CheckException turns error codes into
    /// ResourceInfo messages, and ReadXml and WriteXml persist the server with its items.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class OPCServer : EServer, IXmlSerializable
    {
        /// <summary>
        /// Groups three constants for one server identity, a CLSID-form GUID, a ProgID and a
        /// display description, under a nested static class so they are read as NovaComServer.GUID,
        /// NovaComServer.ProgID and NovaComServer.Description.
        /// </summary>
        public static class NovaComServer
        {
            public const string GUID = "AAAAAAAA-BBBB-CCCC-DDDD-170330111111";
            public const string ProgID = "SelvaRo.Server";
            public const string Description = "SelvaRo FlexII Automation Server";
        }
        #region Fields

        /// <summary>
        /// Compared against AppID in two places: Browse() does a full depth-first browse on the
        /// first call for this server, and SetServerShutdownMessage keeps the server in the
        /// synchronous state even when its shutdown event registers successfully.
        /// </summary>
        static Guid BristolServerGUID = new Guid("7087D7E2-72FE-11D1-9921-0020AF87D5A6");
        /// <summary>
        /// When AppID matches this GUID, DoneConnect runs a root Browse right after the connection
        /// is made so the Branches and Items caches are filled again.
        /// </summary>
        static Guid RockwellServerGUID = new Guid("a05bb6d5-2f8a-11d1-9bb0-080009d01446");
        /// <summary>
        /// ReadItems compares ProgID against this case-insensitively and, on a match, returns an
        /// empty result without reading the server at all.
        /// </summary>
        static string TopkapiProgID = "Areal.Topkapi.Data.Server.OpcDa20Server.1";
        /// <summary>
        /// CheckServerStatus returns a made-up running status for either of these ProgIDs instead
        /// of calling GetStatus, so those servers always count as reachable and that call does not
        /// stamp LastContact.
        /// </summary>
        static string WoodWardProgID1 = "Woodward.ServLinkOpcDa.1";
        static string WoodWardProgID2 = "Woodward.ServLinkOpcDa.2";

        /// <summary>
        /// Worker thread that runs the callback probe. CheckAsync(int, out int, ref ResourceInfo)
        /// replaces it with a fresh thread whenever the previous one has finished, joins it with a
        /// time limit and aborts it when the limit passes; StopMonitoring also aborts it.
        /// NonSerialized keeps it out of binary serialization.
        /// </summary>
        [NonSerialized]
        private Thread m_AsyncThread;
        /// <summary>
        /// The subscription named Monitor that StartMonitoring creates at MaxUpdateRate. The probe
        /// in CheckAsync attaches and detaches a handler on it to test callbacks, and reports
        /// 0x87000012 instead when it is null. StopMonitoring cancels it and sets it back to null
        /// on both the success and the failure path.
        /// </summary>
        private Opc.Da.ISubscription MonitorSubscription = null;

        /// <summary>
        /// AppID that triggers the extra DCOM guidance text in both Browse overloads, BrowseOld and
        /// the 0xFFFFFFFF case of CheckException. Every comparison is made on lower-cased string
        /// forms of the two GUIDs.
        /// </summary>
        static internal Guid Opto22 = new Guid("16910d06-9c44-11d3-a606-0800090e8da8");
        /// <summary>
        /// AppID with special handling: CheckException gives its own class-not-registered text for
        /// it, GetItemProperties fetches its properties one item at a time with retries, and both
        /// Validate overloads skip server-side validation for it.
        /// </summary>
        static internal Guid DeltaV = new Guid("c3b72ab1-6b33-11d0-9007-0020afb6cf9f");
        /// <summary>
        /// These four are internal so other types in the assembly can compare an AppID against
        /// them. The ToUpper calls only change the letter case of the text handed to the Guid
        /// constructor, which parses hex digits in either case, so each resulting value is the same
        /// as without the call.
        /// </summary>
        static internal Guid MettlerToledo = new Guid("417CAB50-9ADA-405D-A7ED-373C393EC875");
        static internal Guid XSeries = new Guid("c1db9d4e-8e64-411c-a466-2b382e602e34".ToUpper());
        static internal Guid GEWindEnergy = new Guid("0028ee67-a9d0-4c2e-9ddd-4b9d731c59af".ToUpper());
        static internal Guid FenvovoV5 = new Guid("b3af0bf6-4c0c-4804-a122-6f3b160f4397".ToUpper());
        private DateTime _ServerUpTime;

        /// <summary>
        /// Set to true after the first lookup in StartMonitoring whether or not a table entry
        /// matched, so the known-server table is loaded once per instance rather than on every
        /// start of monitoring.
        /// </summary>
        private bool m_server_info_set = false;
        /// <summary>
        /// The known-server table entry for this ProgID, looked up once by StartMonitoring.
        /// </summary>
        [NonSerialized]
        private Utilities.ServerInfo m_server_info;
        /// <summary>
        /// Last error code that Monitor reported. A failed probe carrying the same code as last
        /// time is not reported again, which keeps one message per change of condition;
        /// StartMonitoring resets it to 0 so the first error after a restart is reported.
        /// </summary>
        private uint lastmonitorerror = 0;
        /// <summary>
        /// Serializes OPCBrowse20, BrowseOPCItemID and GetItemID. Each of them moves the single
        /// browse position of the server's address-space interface, so two browses running at once
        /// would leave each other at the wrong branch.
        /// </summary>
        private object m_serverbrowselock = new object();
        /// <summary>
        /// Selects the browse strategy in Browse(Resource): 0 means paged browsing with
        /// continuation points, any other value hands the call to BrowseOld. It is set to 1 once a
        /// server is found not to page correctly or is switched to manual 2.0 browsing, so later
        /// browses skip the detection work.
        /// </summary>
        private int _BrowseElementLimit = 0;
        /// <summary>
        /// Counts probe successes since the last probe exception. While the server is synchronous a
        /// success only counts as asynchronous when the counter equals exactly 3, so counts 1 and 2
        /// report false and count 3 reports true, letting Monitor switch back. Any caught probe
        /// exception resets it to 0.
        /// </summary>
        private int iSuccessMonitorCounter = 0;
        /// <summary>
        /// Taken by StartMonitoring and StopMonitoring. StartMonitoring calls StopMonitoring while
        /// holding it, which works because a C# lock can be entered again by the thread that
        /// already holds it.
        /// </summary>
        private object monitorlock = new object();

        #endregion Fields

        #region Properties
        /// <summary>
        /// Read-only in practice: the getter returns _ServerUpTime and the setter below discards
        /// whatever is assigned to it.
        /// </summary>
        public DateTime ServerStartTime
        {
            get
            {
                return _ServerUpTime;
            }
            set { }
        }

        /// <summary>
        /// Public view of _BrowseElementLimit. Browse(Resource), BrowseOld and the fallback paths
        /// set it to 1 when they change strategy, and a caller can set any non-zero value to force
        /// BrowseOld.
        /// </summary>
        public int BrowseElementLimit
        {
            get
            {
                return _BrowseElementLimit;
            }
            set
            {
                _BrowseElementLimit = value;
            }
        }
        #endregion Properties


        /// <summary>
        /// Parameterless form used for deserialization. It passes nulls to the base and skips
        /// Initialize, so Pointer and every name derived from it stay unset until ReadXml builds an
        /// SDK server from the stored URL and calls Initialize itself.
        /// </summary>
        internal OPCServer() : base(null, null) { }

        /// <summary>
        /// Stores the SDK server object and lets Initialize derive ProgID, AppID, display names,
        /// BrowsePath and DirectoryPath from its URL; Initialize also reads Parent to extend the
        /// directory path.
        /// </summary>
        public OPCServer(Resource parent, Opc.Server pointer) : base(parent, pointer)
        {
            Pointer = pointer;
            Initialize();
        }

        #region Overridden


        /// <summary>
        /// Decides whether an exception means the connection is gone. It answers true at once for
        /// NotConnectedException or when the SDK server reports it is not connected. For four COM
        /// failure codes it probes with CheckServerStatus: a probe that succeeds means the error
        /// was transient and the answer is false, a probe that throws gives true. Any other HRESULT
        /// answers false, so callers treat it as an ordinary failure and stay connected.
        /// </summary>
        public override bool CheckForDisconnection(Exception e)
        {
            UInt32 hr;

            if (e is NotConnectedException)
                return true;
            else if (!(Pointer as Opc.Da.Server).IsConnected)
                return true;
            else
            {
                // For COM exceptions this is the HRESULT the server returned; for managed
                // exceptions it is the exception's own HResult. The cast to uint keeps the bit
                // pattern so the hex case labels below match.
                hr = (uint)Marshal.GetHRForException(e);

                switch (hr)
                {
                    case 0x80004002: // E_NOINTERFACE
                    case 0x80004005: // E_FAIL
                    case 0x800706BA: // RPC server is unavailable
                    case 0x800706BE: // remote procedure call failed
                        try
                        {
                            // A successful status call proves the server still answers, so the
                            // original error is not treated as a disconnection.
                            CheckServerStatus();
                            return false;
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("16101342 - Exception: " + ex.Message);
                            
                            // Both outcomes of this check end in true; the only difference is the
                            // second log line written for that one HRESULT.
                            if(Marshal.GetHRForException(ex) == -2147023174)
                            {
                                LogTrace.WriteError("16101343 - Exception: " + ex.Message);
                                return true;
                            }
                        }

                        return true;

                    // Covers every code not listed above, for example a bad item ID, which should
                    // not tear down the connection.
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Variant for a raw error code, used by SetServerShutdownMessage with the code that
        /// AddShutdownEvent produced. Only the two RPC codes lead to a probe, and only a probe that
        /// throws with one specific HRESULT yields true; a successful probe, a probe failing with
        /// another code, or any other input code yields false.
        /// </summary>
        public override bool CheckForDisconnection(uint errorcode)
        {
            switch (errorcode)
            {
                case 0x800706BA: // RPC server is unavailable
                case 0x800706BE: // remote procedure call failed
                    try
                    {
                        CheckServerStatus();
                        return false;
                    }
                    catch (Exception ex)
                    {
                        if (Marshal.GetHRForException(ex) == -2147023174)
                        {
                            return true;
                        }
                    }

                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Finds the update rate the server will grant by creating a throwaway subscription at the
        /// requested rate and reading back the rate the server revised it to. It returns true when
        /// the server kept the request, writes the granted rate back through rate, and updates
        /// MaxUpdateRate and ScanRate. DoneConnect calls it with 1; e.g. a server that revises 1 to
        /// 100 leaves rate at 100 and MaxUpdateRate at 100, and the method returns false.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            LogTrace.WriteMethodLog(true, "Checkupdaterate");
            // A negative request is clamped to 0 before it reaches the server.
            if (rate < 0)
                rate = 0;

            int tempUpdateRate = rate;

            bool equalRate = false;

            // The probe subscription gets a fixed name; if the server rejects it with the rename
            // code checked below, the loop retries once under a randomized name.
            var sstate = new Opc.Da.SubscriptionState();
            sstate.Name = "Checkupdaterate";
            sstate.Active = true;
            sstate.UpdateRate = tempUpdateRate;

            Opc.Da.Subscription checkSub = null;
            bool subscriptionNameFailReAdd = false;

            try
            {
                LogTrace.WriteInfo("Checking update rate for the update rate of: " + rate.ToString());

                // Runs at most twice: the first failure carrying the rename code changes the name
                // and loops, and any later failure, or any other error, is rethrown to the outer
                // catch.
                while (true)
                {
                    try
                    {
                        checkSub = (Opc.Da.Subscription)(Pointer as Opc.Da.Server).CreateSubscription(sstate);

                        LogTrace.WriteInfo("Finished update rate for the update rate of: " + rate.ToString());

                        break;
                    }
                    catch (ResultIDException rex)
                    {
                        if (!subscriptionNameFailReAdd)
                        {
                            // The same code is checked in both catch blocks because the SDK can
                            // report it either as a ResultIDException carrying the result code or
                            // as another exception whose HRESULT carries it.
                            if(rex.Result.Code == -1073479668)
                            {
                                sstate.Name = GenerateSubscriptionName(sstate.Name);
                                subscriptionNameFailReAdd = true;
                                continue;
                            }
                        }

                        throw;
                    }
                    catch (Exception ex)
                    {
                        if (!subscriptionNameFailReAdd)
                        {
                            if (Marshal.GetHRForException(ex) == -1073479668)
                            {
                                sstate.Name = GenerateSubscriptionName(sstate.Name);
                                subscriptionNameFailReAdd = true;
                                continue;
                            }
                        }

                        throw;
                    }
                }


                // The server may revise the requested rate; a different rate means the request was
                // not honoured, and the revised value is handed back to the caller through rate.
                if (checkSub.State.UpdateRate != tempUpdateRate)
                {
                    equalRate = false;
                    rate = checkSub.State.UpdateRate;
                }
                else
                    equalRate = true;

                // Cancelling the probe only cleans up; its rate was already read, so a failure
                // here is logged and the method carries on.
                try
                {
                    (Pointer as Opc.Da.Server).CancelSubscription(checkSub);

                }
                catch (Exception e)
                {
                    LogTrace.WriteError("14072501 - there was a problem canceling the test subscription in CheckUpdateRate. Exception: " + e.Message);
                }

                // Taken together, the two checks make MaxUpdateRate follow the granted rate except
                // when that rate is at or below the request and not below the current maximum.
                // E.g. with MaxUpdateRate 200, a request of 50 granted as 50 sets it to 50, while
                // a request of 500 granted as 500 leaves it at 200.
                if (rate > tempUpdateRate)
                {
                    MaxUpdateRate = rate;
                }

                // -1 and 0 both count as not yet set, so in that case the granted rate is stored
                // unconditionally.
                if (rate < MaxUpdateRate || MaxUpdateRate == -1 || MaxUpdateRate == 0)
                {
                    MaxUpdateRate = rate;
                }
            }

            catch (Exception ex)
            {
                // The failure becomes a queued message without being sent and is then rethrown so
                // DoneConnect can decide whether the connection dropped; ScanRate is left
                // untouched on this path.
                CheckException(ex, false);
                throw ex;
            }

            // ScanRate is pulled down to the server's fastest rate, as in OpcXmlServer. -1 means it
            // was never set.
            if (ScanRate == -1 || ScanRate > MaxUpdateRate)
                ScanRate = MaxUpdateRate;

            LogTrace.WriteMethodLog(false, "Checkupdaterate");

            return equalRate;
        }

        /// <summary>
        /// Appends a random number from 0 to 999 to the name, e.g. Checkupdaterate becomes
        /// Checkupdaterate417. A new Random is created on every call.
        /// </summary>
        private string GenerateSubscriptionName(string name)
        {
            Random value = new Random();
            int num = value.Next(1000);

            return name + num.ToString();
        }

        /// <summary>
        /// Tears the connection down according to the current state. An already disconnected server
        /// is left alone, a reconnecting one only has its state reset, and any other state gets the
        /// full sequence: stop monitoring and the subscription manager, disable and cancel every
        /// SDK subscription, disconnect and dispose the SDK server, and queue a success message. In
        /// every case the flags at the end are reset, and ResubscribeOnConnect is set so the next
        /// DoneConnect rebuilds the subscriptions still held in Subscriptions.
        /// </summary>
        public override void Disconnect()
        {
            LogTrace.WriteMethodLog(true, "Attempting to disconnect the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");

            CurrentAction = ServerAction.Disconnecting;


            if (_State == ServerState.Disconnected)
            {
                //should already be completely disconnected.
                //nothing more to do
            }
            else if (_State == ServerState.Reconnecting)
            {
                // Reconnecting takes the short path: no SDK calls are made here, only BState and
                // State are reset.
                BState = BaseState.None;

                State = ServerState.Disconnected;
            }
            else
            {
                // Monitoring stops first so the timer callback cannot probe a server that is
                // halfway through being closed; the subscription manager is stopped and its queued
                // work dropped for the same reason.
                StopMonitoring();
                SubscriptionManager.Stop();
                SubscriptionManager.ClearWork();

                //Remove the shutdown event
                try
                {
                    LogTrace.WriteInfo("Removing shutdown event...");

                    if (Pointer != null)
                    {
                        // Each SDK subscription is disabled so it stops delivering data before the
                        // cancellations below.
                        foreach (Opc.Da.Subscription sub in (Pointer as Opc.Da.Server).Subscriptions)
                        {
                            sub.SetEnabled(false);
                        }
                    }
                    LogTrace.WriteInfo("Shutdown event removed");
                }
                catch (Exception)
                {
                    LogTrace.WriteError("Error occurred removing shutdown event. Server: " + UserFriendlyName);
                }

                ///Set to disconnected state so monitoring stops
                State = ServerState.Disconnected;

                //Clean up
                LogTrace.WriteInfo("Setting bridged items to disconnected...");
                try
                {
                    if (Pointer != null)
                    {
                        //for some servers, you will get a null pointer exception 
                        //trying to cancel a subscription. we're catching and ignoring this.
                        try
                        {
                            // Cancels the SDK subscription behind each OPCSubscription but leaves
                            // the Subscriptions entries in place, which is what ReSubscribeItems
                            // rebuilds from after a reconnect. Any failure in this block skips
                            // straight to disposing the SDK server.
                            Subscriptions.Values.ToList().ForEach(s => (Pointer as Opc.Da.Server).CancelSubscription((s as OPCSubscription).OPCSub));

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

                // Informational message carrying the 0x87000000 code that this class uses
                // throughout for successful steps.
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = this.GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                info.ErrorCode = 0x87000000;
                info.DestinationComputerName = null;
                info.Description = "Disconnected from " + UserFriendlyName + " successfully.";
                info.Date = DateTime.Now;
                ResourceInfo.EnqueueIfUnique(info);
            }

            // These run after every branch above, so even a no-op disconnect leaves the server
            // flagged as not connected, not reconnecting and ready to resubscribe.
            Connected = false;
            IsReconnecting = false;
            ResubscribeOnConnect = true;

            CurrentAction = ServerAction.None;

            LogTrace.WriteMethodLog(false, "Disconnected the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer.");
        }

        /// <summary>What BrowseHierarchy browses: all branches and items below the root.</summary>
        public enum BrowseReturn { All }

        /// <summary>
        /// Browses the root and then every branch below it, depth first, so that the whole address
        /// space is held in Branches and Items at once.
        /// </summary>
        private void BrowseHierarchy(BrowseReturn browseReturn)
        {
            // An explicit stack replaces recursion: the root's results are pushed, each popped
            // EBranch is browsed and its children pushed in turn, and popped items are not
            // expanded further. The loop ends once every branch reached has been browsed.
            Stack<Resource> levels = new Stack<Resource>(Browse(this));
            while (levels.Count > 0)
            {
                if (levels.Pop() is EBranch branch)
                    foreach (Resource child in branch.Browse())
                        levels.Push(child);
            }
        }

        public override System.Collections.Generic.List<Resource> Browse()
        {
            // Only taken when AppID is the BristolServerGUID and nothing has been cached yet;
            // later calls, with the caches filled, fall through to the base browse.
            if (AppID.ToString().ToLower() == BristolServerGUID.ToString().ToLower() && Branches.Count == 0 && Items.Count == 0)
            {
                BrowseHierarchy(BrowseReturn.All);
                // Returns the whole cache, branches first, rather than just the root level.
                return Branches.Values.Cast<Resource>().Concat(Items.Values.Cast<Resource>()).ToList();
            }

            List<Resource> items = base.Browse();

            // An empty root for the server whose AppID matches Opto22 gets the DCOM checklist
            // built into a ResourceInfo and an error written to the log.
            if (items.Count() == 0)
            {
                if (AppID.ToString().ToLower() == Opto22.ToString().ToLower())
                {
                    string s = "For Opto22 OPC server, ensure to do the following:" + System.Environment.NewLine + "-In DCOMCNFG" + System.Environment.NewLine + "- Set server to \"Interactive user\" instead of \"Launching user\"" + System.Environment.NewLine + "- Ensure other DCOM settings(like default authentication) are set appropriately" + System.Environment.NewLine + "- After server starts, ensure to manually use Opto22 \"Browser Configurator\"";

                    ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    info.Source = this.GetType().Name;
                    info.MessageLevel = Resources.ResourceInfo.Level.Error;
                    info.ErrorCode = 0xFFFFFFFF;
                    info.Description = s;

                    LogTrace.WriteError("23011601 - Opto22 OPC server failed to browse.");
                }
            }
            return items;
        }

        /// <summary>
        /// Browses the server root through the SDK, 100 elements per call, following continuation
        /// points, and stores what it finds in the Items and Branches caches. It detects servers
        /// that ignore paging, either by a page that restarts at the same first element or by
        /// exactly 100 results with no continuation, and then switches to all-at-once browsing
        /// through BrowseOld or by re-browsing with no limit. When the SDK browse fails or returns
        /// nothing, a manual 2.0 browse is tried and, if it finds elements, becomes the permanent
        /// mode for this server.
        /// </summary>
        public override System.Collections.Generic.List<Resource> Browse(Resource rLevel)
        {
            LogTrace.WriteInfo("Entering the Server browse method.  Browsing " + rLevel.UserFriendlyName);

            ItemIdentifier iiPath = new ItemIdentifier();
            // Stays true only while no BrowseNext call has completed; the exactly-100 check below
            // relies on it to know the first page was the only one.
            bool flag = true;
            string path = "";
            // Default Browse Values
            Opc.Da.BrowseFilters filters = new Opc.Da.BrowseFilters();
            filters.ReturnAllProperties = false;
            filters.ReturnPropertyValues = false;
            filters.MaxElementsReturned = 100;

            // A non-zero limit means an earlier browse already chose the all-at-once path, so the
            // detection below is skipped entirely.
            if (BrowseElementLimit != 0)
                return BrowseOld(rLevel);

            // Waiting marks a browse in progress; the BrowseNext loop keeps going only while
            // BState is not None, so setting None elsewhere stops paging early.
            BState = BaseState.Waiting;

            // With the option on, data type, access rights and description are requested with each
            // element; otherwise only names and flags come back.
            if (Options.GetPropertiesOnBrowse)
            {
                filters.ReturnPropertyValues = true;
                filters.PropertyIDs = new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION };
            }
            filters.BrowseFilter = browseFilter.all;

            // After a failed connect attempt Connect has just cleared and refilled the message
            // queue, so its entries describe this attempt. Earlier entries are dropped until an
            // Error-level one is at the front or only one is left, and that entry's code and text
            // go into the thrown exception; e.g. a queue of Information, Information, Error throws
            // with the Error entry.
            if (!Connected) Connect();
            if (!Connected)
            {
                while (ResourceInfo.Peek().MessageLevel != Resources.ResourceInfo.Level.Error && ResourceInfo.Count > 1)
                    ResourceInfo.Dequeue();

                ResourceInfo info = ResourceInfo.Dequeue();
                throw new ExpertException(ServerErrorCode.NotConnected, info.ErrorCode, info.Description);
            }

            // Only the server itself is browsed here; any other level is passed on to its own
            // Browse method.
            if (rLevel == this)
            {
                iiPath = null;
            }
            else
                return rLevel.Browse();

            //Try Browse'ing server using OPC DA
            BrowsePosition position = new BrowsePosition((ItemIdentifier)null, filters);
            Opc.Da.BrowseElement[] elements = null;
            List<Opc.Da.BrowseElement> list = new List<Opc.Da.BrowseElement>();

            LogTrace.WriteInfo("24070899 Browsing");

            try
            {
                // Connections that are not CurrentVersion always use the SDK browse; only
                // CurrentVersion connections honour the OPCBrowse20 option.
                if (InstallType != ServerConnectionType.CurrentVersion)
                {
                    elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                }
                else
                {
                    if (Options.OPCBrowse20)
                        elements = OPCBrowse20(this);
                    else
                        elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                }

                // The first element's name, lower-cased, is kept so the next page can be compared
                // against it.
                if (elements.Count() > 0 && !String.IsNullOrWhiteSpace(elements[0].ItemName))
                    path = elements[0].ItemName.ToLower();
                else
                {
                    //Fenvovo V4 doesn't throw an error if it can't support OPCBrowse but instead returns a quantity of 0.  
                    //This block de-identifies this issue by attempting to browse using OPCBrowse20
                    if (!Options.OPCBrowse20 && InstallType == ServerConnectionType.CurrentVersion)
                    {
                        // If the manual browse finds elements after the SDK browse returned none,
                        // the server is switched to manual browsing for good and
                        // BrowseElementLimit is set so later calls skip paging.
                        try
                        {
                            elements = OPCBrowse20(this);

                            if (elements.Count() > 0)
                            {
                                Options.OPCBrowse20 = true;
                                BrowseElementLimit = 1;
                                LogTrace.WriteImportantInfo("24011702 - Server " + UserFriendlyName + " was switched over to use OPC 2.0 browsing" + Environment.NewLine);
                            }
                        }
                        catch (Exception)
                        {
                            //Don't do anything as this is the hail mary pass.
                        }
                    }
                }

                list.AddRange(elements);

                // Paging only applies to the SDK browse; the manual browse returns everything at
                // once, so it is excluded even though position still holds its initial value in
                // that case.
                if (position != null && Options.OPCBrowse20 == false)
                {
                    //handle if the server supports 100 at a time or not
                    try
                    {
                        do
                        {
                            elements = (Pointer as Opc.Da.Server).BrowseNext(ref position);
                            if (elements.Count() > 0)
                            {
                                // A page whose first element equals the previous page's first
                                // means the server ignored the continuation point and started
                                // over. E.g. two pages both starting with A set the limit to 1 and
                                // the whole browse is redone by BrowseOld.
                                if (elements[0].ItemName.ToLower() == path)
                                {
                                    BrowseElementLimit = 1;
                                    LogTrace.WriteImportantInfo("100 at a time browsing is not supported for server " + GuiFriendlyName + ", switching to \"Browse for All\" mode");
                                    return BrowseOld(rLevel);
                                }
                                path = elements[0].ItemName.ToLower();
                            }

                            list.AddRange(elements);
                            flag = false;
                        } while (position != null && BState != Resource.BaseState.None);
                    }
                    catch (Exception ex)
                    {
                        // A paging error that is not a disconnection is swallowed, keeping every
                        // element gathered so far.
                        if (CheckForDisconnection(ex))
                        {
                            //Disconnected - bail
                            State = ServerState.Reconnecting;
                            throw ex;
                        }
                    }
                }

                // Exactly 100 elements on a single page with no continuation can mean the server
                // cut the list at the limit, so the browse is repeated without a limit to find
                // out.
                if (list.Count() == 100 & flag && BState != BaseState.None)
                {
                    // MaxElementsReturned 0 asks the server for every element in one reply.
                    filters.MaxElementsReturned = 0;
                    position = new BrowsePosition((ItemIdentifier)null, filters);

                    if (InstallType != ServerConnectionType.CurrentVersion)
                    {
                        elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                    }
                    else
                    {
                        if (Options.OPCBrowse20)
                            elements = OPCBrowse20(this);
                        else
                        {
                            elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                        }
                    }

                    //check to see if 100 at a time is supported
                    if (elements.Count() > 100)
                    {
                        // More than 100 on the unlimited browse proves the first list was cut
                        // short; it is replaced, and BrowseElementLimit is set so later browses go
                        // straight to BrowseOld.
                        list.Clear();
                        list.AddRange(elements);
                        LogTrace.WriteWarning("\"" + UserFriendlyName + "\" server does not support 100 at a time browsing, switching to browsing all at once.");

                        //Going to attempt this so that we do not have to try to browse the server more than once.
                        BrowseElementLimit = 1;
                    }
                    else if (elements.Count() < 100)
                    {
                        // Fewer than 100 means the two browses disagree; the paged list is kept
                        // and the mismatch logged. Exactly 100 on both leaves the list unchanged.
                        LogTrace.WriteError("23120704 - An error occurred browsing the \"" + UserFriendlyName + "\" server. " +
                        Environment.NewLine + " Browsing for an unlimited number of elements resulted with " + elements.Count() +
                        " elements while browsing 100 at a time resulted with " + list.Count + " elements. " + Environment.NewLine +
                        "Review the DA server settings for " + UserFriendlyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // A disconnection marks the server for reconnection and rethrows. Any other
                // failure on a CurrentVersion connection not yet using manual browsing gets one
                // manual 2.0 browse: if that throws, the original exception is rethrown, and if it
                // returns elements they are kept and manual browsing becomes permanent.
                LogTrace.WriteError("23120705 - An error has occurred while browsing " + UserFriendlyName + Environment.NewLine + "Error: " + ex);

                if (CheckForDisconnection(ex))
                {
                    //Disconnected - bail
                    State = ServerState.Reconnecting;
                    throw ex;
                }

                //try manual browse of server
                if (!Options.OPCBrowse20 && InstallType == ServerConnectionType.CurrentVersion)
                {
                    try
                    {
                        elements = OPCBrowse20(this);

                        if (elements.Count() > 0)
                        {
                            Options.OPCBrowse20 = true;
                            BrowseElementLimit = 1;
                            LogTrace.WriteImportantInfo("24011802 - Server " + UserFriendlyName + " was switched over to use OPC 2.0 browsing" + Environment.NewLine);
                            list.AddRange(elements);
                        }
                    }
                    catch (Exception)
                    {
                        throw ex;
                    }
                }
                else
                    throw ex;
            }


            List<Resource> newlist = new List<Resource>();



            if (list != null)
            {
                // Items are keyed by ItemName and only added when not already cached, so browsing
                // twice does not duplicate them; branches are keyed by their GetIdentifier value
                // under the same rule.
                for (int i = 0; i < list.Count; i++)
                {
                    Opc.Da.BrowseElement be = list[i];
                    if (be.IsItem)
                    {
                        if (!ItemExists(be.ItemName))
                        {
                            OPCItem newitem = new OPCItem(rLevel, be);
                            Items.Add(be.ItemName, newitem);
                        }

                        // Set for every item in the reply, cached or new, marking both the browsed
                        // level and the server.
                        rLevel.HasItems = true;
                        this.HasItems = true;
                    }
                    else
                    {
                        if (!BranchExists(be.ItemName))
                        {
                            // A server branch carrying the diagnostics virtual branch's name is
                            // skipped rather than added as an OPCBranch.
                            if (be.Name == VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
                            {
                                continue;
                            }
                            OPCBranch newBranch = new OPCBranch(rLevel, be);
                            Branches.Add(newBranch.GetIdentifier(), newBranch);
                        }
                    }
                }
            }

            // The same Opto22 guidance as in Browse(): a ResourceInfo is built and an error
            // logged.
            if (newlist.Count() == 0)
            {
                if (AppID.ToString().ToLower() == Opto22.ToString().ToLower())
                {
                    string s = "For Opto22 OPC server, ensure to do the following:" + System.Environment.NewLine + "-In DCOMCNFG" + System.Environment.NewLine + "- Set server to \"Interactive user\" instead of \"Launching user\"" + System.Environment.NewLine + "- Ensure other DCOM settings(like default authentication) are set appropriately" + System.Environment.NewLine + "- After server starts, ensure to manually use Opto22 \"Browser Configurator\"";

                    ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    info.Source = this.GetType().Name;
                    info.MessageLevel = Resources.ResourceInfo.Level.Error;
                    info.ErrorCode = 0xFFFFFFFF;
                    info.Description = s;

                    LogTrace.WriteError("23011602 - Opto22 OPC server failed to browse.");
                }
            }


            // The result is the whole cache, items then branches, not only what this call found,
            // so a repeated browse returns everything accumulated so far.
            newlist.AddRange(Items.Values.Cast<Resource>());
            newlist.AddRange(Branches.Values.Cast<Resource>());
            // Marks the browse finished; BState was set to Waiting at the start.
            BState = BaseState.None;

            return newlist;
        }

        /// <summary>
        /// All-at-once browse of the server root in a single SDK call with no continuation: a limit
        /// above 1 asks for at most 100 elements, a limit of 1 keeps the filter's default maximum,
        /// and a limit below 1 returns an empty list without touching the server. Results go into
        /// the same Items and Branches caches as Browse(Resource), and a failure gets the same
        /// manual 2.0 fallback.
        /// </summary>
        public List<Resource> BrowseOld(Resource rLevel)
        {
            LogTrace.WriteInfo("Entering the Server browse method.  Browsing " + rLevel.UserFriendlyName);
            Opc.ItemIdentifier iiPath = new Opc.ItemIdentifier();

            // Default Browse Values
            Opc.Da.BrowseFilters filters = new Opc.Da.BrowseFilters();
            filters.ReturnAllProperties = false;
            filters.ReturnPropertyValues = false;
            if (BrowseElementLimit > 1)
                filters.MaxElementsReturned = 100;
            else if (BrowseElementLimit < 1)
                return new List<Resource>();

            if (Options.GetPropertiesOnBrowse)
            {
                filters.ReturnPropertyValues = true;
                filters.PropertyIDs = new PropertyID[] { Opc.Da.Property.DATATYPE, Opc.Da.Property.ACCESSRIGHTS, Opc.Da.Property.DESCRIPTION };
            }
            filters.BrowseFilter = browseFilter.all;

            // Same connection rule as the paged browse: one connect attempt, then the first
            // Error-level queued message becomes the thrown exception.
            if (!Connected) Connect();
            if (!Connected)
            {
                while (ResourceInfo.Peek().MessageLevel != Resources.ResourceInfo.Level.Error && ResourceInfo.Count > 1)
                    ResourceInfo.Dequeue();

                ResourceInfo info = ResourceInfo.Dequeue();
                throw new ExpertException(ServerErrorCode.NotConnected, info.ErrorCode, info.Description);
            }

            if (rLevel == this)
            {
                iiPath = null;
            }
            else
                return rLevel.Browse();

            //Try Browse'ing server using OPC DA
            BrowsePosition position = new BrowsePosition((ItemIdentifier)null, filters);
            Opc.Da.BrowseElement[] elements = null;

            try
            {
                // Same choice of browse method as in the paged path.
                if (InstallType != ServerConnectionType.CurrentVersion)
                {
                    elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                }
                else
                {
                    if (Options.OPCBrowse20)
                        elements = OPCBrowse20(this);
                    else
                        elements = (Pointer as Opc.Da.Server).Browse(iiPath, filters, out position);
                }

                // An SDK result whose first element has no name means item IDs are missing, which
                // is treated as a failure so the manual browse below gets a chance. An empty
                // result ends up in the catch too, because element 0 does not exist.
                if (!Options.OPCBrowse20)
                {
                    if (String.IsNullOrWhiteSpace(elements[0].ItemName))
                        throw new Exception("OPC Expert was able to browse " + UserFriendlyName + ", but retruned items do not have ItemIDs");
                }
            }
            catch (Exception ex)
            {
                // Differs from the paged catch only in that manual elements replace, rather than
                // extend, the result.
                LogTrace.WriteError("23120705 - An error has occurred while browsing " + UserFriendlyName + Environment.NewLine + "Error: " + ex);

                if (CheckForDisconnection(ex))
                {
                    //Disconnected - bail
                    State = ServerState.Reconnecting;
                    throw ex;
                }

                //try manual browse of server
                if (!Options.OPCBrowse20 && InstallType == ServerConnectionType.CurrentVersion)
                {
                    try
                    {
                        elements = OPCBrowse20(this);

                        if (elements.Count() > 0)
                        {
                            Options.OPCBrowse20 = true;
                            BrowseElementLimit = 1;
                            LogTrace.WriteImportantInfo("24011802 - Server " + UserFriendlyName + " was switched over to use OPC 2.0 browsing" + Environment.NewLine);
                        }
                    }
                    catch (Exception)
                    {
                        throw ex;
                    }
                }
                else
                    throw ex;
            }

            List<Resource> newlist = new List<Resource>();

            if (elements != null)
            {
                // Same caching rules as in Browse(Resource): items keyed by ItemName, branches by
                // GetIdentifier, the diagnostics branch name skipped.
                for (int i = 0; i < elements.Count(); i++)
                {
                    Opc.Da.BrowseElement be = elements[i];
                    if (be.IsItem)
                    {
                        if (!ItemExists(be.ItemName))
                        {
                            OPCItem newitem = new OPCItem(rLevel, be);
                            Items.Add(be.ItemName, newitem);
                        }

                        rLevel.HasItems = true;
                        this.HasItems = true;
                    }
                    else
                    {
                        if (!BranchExists(be.ItemName))
                        {
                            if (be.Name == VirtualBranch.StandardBranchTypes._ExpertDiagnostics.ToString())
                            {
                                continue;
                            }
                            OPCBranch newBranch = new OPCBranch(rLevel, be);
                            Branches.Add(newBranch.GetIdentifier(), newBranch);
                        }
                    }
                }
            }

            if (newlist.Count() == 0)
            {
                if (AppID.ToString().ToLower() == Opto22.ToString().ToLower())
                {
                    string s = "For Opto22 OPC server, ensure to do the following:" + System.Environment.NewLine + "-In DCOMCNFG" + System.Environment.NewLine + "- Set server to \"Interactive user\" instead of \"Launching user\"" + System.Environment.NewLine + "- Ensure other DCOM settings(like default authentication) are set appropriately" + System.Environment.NewLine + "- After server starts, ensure to manually use Opto22 \"Browser Configurator\"";

                    ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    info.Source = this.GetType().Name;
                    info.MessageLevel = Resources.ResourceInfo.Level.Error;
                    info.ErrorCode = 0xFFFFFFFF;
                    info.Description = s;

                    LogTrace.WriteError("23011602 - Opto22 OPC server failed to browse.");
                }
            }


            // Returns the full cache, items then branches; unlike Browse(Resource) this method
            // does not touch BState.
            newlist.AddRange(Items.Values.Cast<Resource>());
            newlist.AddRange(Branches.Values.Cast<Resource>());

            return newlist;
        }

        #endregion Overridden

        #region overridden

        /// <summary>
        /// Chooses how items reach the server. With RunStartSequence the items are only queued in
        /// the subscription manager under a name equal to the rate, e.g. "500", and the start
        /// sequence is kicked off, so true comes back before anything is subscribed. With grouping
        /// off each item is subscribed on its own; otherwise all items go in one call.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool result = true;

            if (RunStartSequence)
            {
                AddItemsToSubscriptionManager(iUpdateRate.ToString(), iUpdateRate, rItems.ToList());
                InitiateStartSequence();
            }
            else if (!Options.GroupEnable)
            {
                foreach (EItem item in rItems)
                {
                    // Each call overwrites result and may revise iUpdateRate through the ref, so
                    // the returned value reflects only the last item and later items ask for the
                    // rate earlier ones were granted.
                    result = _SubscribeToItems(new List<EItem> { item }, ref iUpdateRate);
                }
            }
            else
            {
                return _SubscribeToItems(rItems, ref iUpdateRate);
            }
            return result;
        }

        /// <summary>
        /// Plain pass-through to the base implementation.
        /// </summary>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            base.UnSubscribeToItems(rItems, bDeleteSubscription);
        }

        /// <summary>
        /// Subscribes to items and returns true if succesful.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>
        /// returns true if successful, otherwise returns false
        ///</returns>
        private bool _SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {

            //Fail faster path.
            if (iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            // rItems must not be empty: element 0 supplies the computer and server names for the
            // announcement message.
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
            info.DestinationComputerName = null;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Date = DateTime.Now;

            if (rItems.Count() == 1)
                info.Description = "Attempting to subscribe to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;
            else
                info.Description = "Attempting to subscribe to " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName;


            ResourceInfo.EnqueueIfUnique(info);


            //now reset the resource info object to be used later
            info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            // A fresh ResourceInfo for the result message, so the announcement already queued is
            // left as it is.
            info.Source = this.GetType().Name;


            // Items that are already active are taken out of the caller's list, which this method
            // changes in place; if nothing is left it returns false.
            List<EItem> activeItems = new List<EItem>();
            foreach (EItem item in rItems)
                if (item.Active)
                    activeItems.Add(item);

            foreach (EItem item in activeItems)
                rItems.Remove(item);

            if (rItems.Count == 0)
                return false;

            // temp is a separate copy so failed items can be pruned from it below while rItems
            // still holds the full set.
            List<EItem> temp = new List<EItem>();

            foreach (EItem item in rItems)
            {
                temp.Add(item);
            }

            // If the first item already belongs to a subscription, that subscription's rate
            // overrides the requested one, so the subscription name below matches its current
            // group.
            if (temp[0].Subscription != null)
                iUpdateRate = temp[0].Subscription.UpdateRate;


            foreach (EItem e in rItems)
                e.Properties.UpdateRate = iUpdateRate;

            // Subscriptions are named after their rate, so every item asking for 1000 ms shares
            // the group named "1000".
            string subName = iUpdateRate.ToString();

            bool subscriptionExists = false;
            // AddSubscription may change iUpdateRate through the ref. It returns null on failure,
            // including when the server revised the rate and UseServerRecommendedRate is off, in
            // which case iUpdateRate already holds the revised value.
            ISubscription sub = AddSubscription(subName, true, ref iUpdateRate, ref subscriptionExists);

            if (sub == null)
            {

                return false;
            }

            // Records the rate actually in use after any revision.
            SubscribeRate = iUpdateRate;


            // Handlers are attached only to a newly created subscription; an existing one already
            // has them, and attaching again would deliver each change twice.
            if (!subscriptionExists)
                AddDataChangedEvent(sub);

            // A partial failure carries on with the remaining items; only when every item failed
            // is the first item's own queued message moved to the server's queue and false
            // returned.
            if (!sub.AddItems(temp))
            {
                if (temp.TrueForAll(i => i.State == EItem.ItemState.Fail))
                {
                    ResourceInfo newinfo = temp.First().ResourceInfo.Dequeue();
                    ResourceInfo.EnqueueIfUnique(newinfo);
                    return false;
                }
            }

            //turn on 
            sub.EnableItems(temp, true);

            //verify that the items are actually enabled
            for (int i = temp.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                if (temp[i].State == EItem.ItemState.Fail)
                    temp.RemoveAt(i);
            }

            if (temp.Count == 0)
                return false;

            // Each surviving item takes the server's current mode: asynchronous when State is
            // Asynchronous, synchronous for any other state.
            foreach (EItem e in temp)
            {
                if (State == ServerState.Asynchronous)
                {
                    e.State = EItem.ItemState.Asynchronous;
                }
                else e.State = EItem.ItemState.Synchronous;
                e.Properties.UpdateRate = iUpdateRate;
            }

            //add the items to the active list
            try
            {
                // Adds every item of rItems that is not already active. The single retry covers an
                // InvalidOperationException raised when another thread changes ActiveItems while
                // Except enumerates it.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }

            // Builds the result message: asynchronous gets the informational code, synchronous
            // gets a warning with 0x87000004, whose CheckException text is about callbacks not
            // reaching this computer.
            if (temp.Count() == 1)
            {
                info.ComputerName = temp[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed to \"" + temp[0].UserFriendlyName + "\" from " + temp[0].Server.UserFriendlyName + " on " + temp[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == ServerState.Synchronous)
                {
                    info.ErrorCode = 0x87000004;
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe to item \"" + temp[0].UserFriendlyName + "\" from \"" + temp[0].Server.UserFriendlyName + "\" but failed to receive callbacks" +
                            Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }

                info.Date = DateTime.Now;
            }
            else
            {
                info.ComputerName = temp[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed " + temp.Count().ToString() + " items from " + temp[0].Server.UserFriendlyName + " on " + temp[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe " + temp.Count().ToString() + " items from \"" + temp[0].Server.UserFriendlyName + "\" but failed to receive callbacks." +
                            Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }

            if (info.Description != "")
            {
                ResourceInfo.EnqueueIfUnique(info);
            }

            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");
            return true;
        }

        /// <summary>
        /// Removes a subscription by name: it leaves the dictionary first, its items are dropped
        /// from ActiveItems, and then its SDK subscription is cancelled on the server. A null
        /// subscription or an unknown name is ignored. Errors are logged and reported, and the
        /// answer of the disconnection check is not used here.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            if (Subscription == null) return;
            if (!Subscriptions.ContainsKey(Subscription.Name)) return;
            try
            {
                ISubscription tempsub;
                bool b = Subscriptions.TryRemove(Subscription.Name, out tempsub);

                // Except builds a new list, and as a set operation it also collapses duplicate
                // entries in ActiveItems.
                ActiveItems = ActiveItems.Except(Subscription.Items).ToList();
                LogTrace.WriteInfo("Removing the \"" + Subscription.Name + "\" Subscription from the " + UserFriendlyName + " Server");
                (Pointer as Opc.Da.Server).CancelSubscription((Opc.Da.ISubscription)((OPCSubscription)Subscription).OPCSub);

            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("2013093002 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + e.Message);
                CheckException(e);

                CheckForDisconnection(e);
            }
        }

        /// <summary>
        /// Opens the COM connection. It clears the message queue, builds an opcda URL from the
        /// computer, ProgID and AppID, makes a new SDK server object the Pointer, checks the
        /// network for remote computers, and calls Connect. Every path except the one for a
        /// disconnected computer ends in DoneConnect, which does the post-connect work if the SDK
        /// reports a connection and only logs otherwise.
        /// </summary>
        public override void Connect()
        {
            Debugging.LogTrace.WriteInfo("Entering connect");
            LogTrace.WriteInfo("ProgID: " + ProgID);
            LogTrace.WriteInfo("GUID: " + AppID.ToString("B"));
            CurrentAction = ServerAction.Connecting;
            Connected = false;



            // Earlier messages are cleared so the queue holds only what this attempt produces,
            // which Browse and BrowseOld rely on when they turn a failed connect into an
            // exception.
            if (ResourceInfo.Count > 0)
                ResourceInfo.Clear();

            BState = BaseState.Waiting;
            // During a reconnect the state stays Reconnecting so the reconnect logic keeps
            // control; a fresh connect starts from None.
            if (!IsReconnecting) State = ServerState.None;
            CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);

            Opc.URL url = new Opc.URL("opcda://" + (Computer.IsLocal ? Computer.BrowsePath : Computer.UserFriendlyName) + "/" + ProgID + "/" + AppID.ToString("B"));
            Opc.Da.Server server = new Opc.Da.Server(new OpcCom.Factory(), url);
            // ProgID, CLSID and description are also set on the SDK object itself, where
            // CheckForUpdatedMembers reads them back after connecting.
            server.sProgId = ProgID;
            server.gClsid = AppID;
            server.Description = Description;

            // Each connect replaces Pointer with this newly built object.
            Pointer = server;
            Debugging.LogTrace.WriteInfo("17130402 - The computer name is: " + Computer.BrowsePath);
            Debugging.LogTrace.WriteInfo("17130403 - ur: " + url.Path);
            Debugging.LogTrace.WriteInfo("17130403 - sProgId: " + server.sProgId.ToString());
            Debugging.LogTrace.WriteInfo("17130404 - gClsid: " + server.gClsid.ToString());
            Debugging.LogTrace.WriteInfo("17130405 - Description: " + server.Description.ToString());

            ///Network Check
            if (!Computer.IsLocal)
            {
                try
                {
                    // The port check only runs while the computer is being monitored; otherwise
                    // the connect goes ahead untested.
                    if (Computer.IsMonitoring)
                    {
                        Debugging.LogTrace.WriteInfo("17020203 - Checking computer connection before calling CoCreateInstanceEx.");
                        // Port 135 is probed with the computer's NetworkCheckRate as the second
                        // argument; a failed check becomes a PortFailed exception handled just
                        // below.
                        bool bResult = Computer.CheckPort(135, Computer.NetworkCheckRate);
                        Debugging.LogTrace.WriteInfo("17020204 - Finished checking computer connection.");
                        if (!bResult)
                            throw new ExpertException(ComputerErrorCode.PortFailed);
                    }
                }
                catch (Exception ex)
                {
                    //port check issue
                    Debugging.LogTrace.WriteInfo("17020205 - Finished calling  CoCreateInstanceEx");
                    // The failure is reported against the computer rather than the server, and
                    // DoneConnect then runs on a server that never connected, so it only logs.
                    Computer.CheckException(ex, false);
                    DoneConnect();
                    return;
                }
            }


            //Start connection
            try
            {
                (Pointer as Opc.Server).Connect();
                LogTrace.WriteImportantInfo("17130406 - Description: " + (Pointer as Opc.Server).Url.Path);
            }
            catch (Exception ex)
            {
                BState = BaseState.Disconnected;
                // If the computer itself is down, the server waits for reconnection and returns
                // without DoneConnect, leaving BState at Disconnected.
                if (Computer.State == EComputer.ComputerState.Disconnected)
                {
                    Debugging.LogTrace.WriteError("Exception in connect because the servers (" + UserFriendlyName + ") computer is disconnected.");
                    State = ServerState.Reconnecting;
                    return;
                }

                Debugging.LogTrace.WriteError("exception in connection to (" + UserFriendlyName + ") computer: " + ex.ToString());

                if (ex is AlreadyConnectedException)
                {
                    // Clone gives a separate SDK object for a single retry of the connection.
                    Pointer = (Pointer as Opc.Server).Clone();
                    try
                    {
                        Debugging.LogTrace.WriteError("Waiting State : " + DateTime.Now.Millisecond.ToString());
                        if (BState != BaseState.Waiting)
                            BState = BaseState.Waiting;
                        Debugging.LogTrace.WriteInfo("17020206 - There was a error saying we were already connected. Trying again...");
                        (Pointer as Opc.Server).Connect();
                        Debugging.LogTrace.WriteInfo("17020207 - Done connecting after error given.");
                    }
                    catch (Exception oex)
                    {
                        BState = BaseState.Disconnected;
                        Debugging.LogTrace.WriteError("Caught exception, and currently in server.cs Connect method. " + Environment.NewLine + Environment.NewLine + this.ToString() +
                        "Exception : " + Environment.NewLine + Environment.NewLine + oex.ToString());

                        Debugging.LogTrace.WriteError("Pointer Information : ");
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        Debugging.LogTrace.WriteError("Pointer.gClsid : " + (Pointer as Opc.Server).gClsid.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        Debugging.LogTrace.WriteError("Pointer.IsConnected : " + (Pointer as Opc.Server).IsConnected.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        if ((Pointer as Opc.Server).Locale == null)
                            Debugging.LogTrace.WriteError("Pointer.Locale : null");
                        else
                            Debugging.LogTrace.WriteError("Pointer.Locale : " + (Pointer as Opc.Server).Locale.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        if ((Pointer as Opc.Server).Name == null)
                            Debugging.LogTrace.WriteError("Pointer.Name : null");
                        else
                            Debugging.LogTrace.WriteError("Pointer.Name : " + (Pointer as Opc.Server).Name.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        if ((Pointer as Opc.Server).SupportedLocales == null)
                            Debugging.LogTrace.WriteError("Pointer.SupportedLocales : null");
                        else
                            Debugging.LogTrace.WriteError("Pointer.SupportedLocales : " + (Pointer as Opc.Server).SupportedLocales.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);
                        if ((Pointer as Opc.Server).Url == null)
                            Debugging.LogTrace.WriteError("Pointer.Url : null");
                        else
                            Debugging.LogTrace.WriteError("Pointer.Url : " + (Pointer as Opc.Server).Url.ToString());
                        Debugging.LogTrace.WriteError(Environment.NewLine);

                        uint _iResult = 0;
                        // For this one HRESULT the real error code is taken from the message text:
                        // the 8 hex digits after the first "0x" are parsed and put into a new
                        // InvalidCastException whose HResult carries them. E.g. a message
                        // containing 0x80040154 makes CheckException below take its
                        // class-not-registered branch.
                        if (Marshal.GetHRForException(oex) == -2147467262)
                        {
                            int iIndex = oex.Message.IndexOf("0x", 0);
                            // A "0x" at the very start of the message is not used; only an index
                            // above 0 counts.
                            if (iIndex > 0)
                            {
                                string hexval = oex.Message.Substring(iIndex + 2, 8);
                                try
                                {
                                    _iResult = Convert.ToUInt32(hexval, 16);
                                    // The cast to int keeps the bit pattern, so GetHRForException
                                    // later returns the parsed code unchanged.
                                    oex = new InvalidCastException(oex.Message, (int)_iResult);
                                }
                                catch
                                {
                                    _iResult = 0x80004002;
                                }
                            }
                            else
                            {
                                _iResult = 0x80004002;
                            }
                        }
                        // Reported without sending; DoneConnect then sees an unconnected SDK
                        // object and only logs.
                        CheckException(oex, false);
                        DoneConnect();
                        return;
                    }
                }
                else
                {
                    Debugging.LogTrace.WriteError("Caught exception, and currently in server.cs Connect() method. ServerCopy : "
                        + Environment.NewLine
                        + Environment.NewLine + this.ToString() + "Exception : " + Environment.NewLine
                        + Environment.NewLine + ex.ToString());

                    uint iResult = 0;
                    // Same message-text parsing as in the retry path above.
                    if (Marshal.GetHRForException(ex) == -2147467262)
                    {
                        int iIndex = ex.Message.IndexOf("0x", 0);
                        if (iIndex > 0)
                        {
                            string hexval = ex.Message.Substring(iIndex + 2, 8);
                            try
                            {
                                iResult = Convert.ToUInt32(hexval, 16);
                                ex = new InvalidCastException(ex.Message, (int)iResult);
                            }
                            catch
                            {
                                iResult = 0x80004002;
                            }
                        }
                        else
                        {
                            iResult = 0x80004002;
                        }
                    }

                    Debugging.LogTrace.WriteInfo("17020208 - There was an error in the connection attempt.");
                    CheckException(ex, false);
                    Debugging.LogTrace.WriteInfo("17020200 - Finished grabbing the error.");
                    // A failed fresh connect marks the server Fail; during a reconnect the state
                    // stays Reconnecting so further attempts follow.
                    if (!IsReconnecting) State = ServerState.Fail;
                    DoneConnect();
                    return;
                }
            }

            Debugging.LogTrace.WriteInfo("After connect");
            //Added sleeptime for Fenvovo server 
            if (bServerUpConnection)
            {
                // Waits iConnectionWaitTime milliseconds, stored in the XML as
                // WaitAfterConnection, before the post-connect work, for servers flagged with
                // bServerUpConnection.
                Debugging.LogTrace.WriteInfo("17020210 - After connect sleep time: " + iConnectionWaitTime.ToString());
                Thread.Sleep(iConnectionWaitTime);
            }

            DoneConnect();


        }

        /// <summary>
        /// Logs on the fixed account given below with LogonUser and, if that succeeds, impersonates
        /// the returned token on the calling thread, writing the identity before and after to the
        /// console. Failures are written to the console only, and nothing is returned to the
        /// caller.
        /// </summary>
        public void DoWorkUnderImpersonation()
        {
            WindowsImpersonationContext impersonationContext = null;
            IntPtr handleToToken = IntPtr.Zero;

            //provide credentials
            string domain = "./";
            string username = "opcuser";
            string password = "<password>";
            
            try
            {
                Console.WriteLine("windows identify before impersonation: " + WindowsIdentity.GetCurrent().Name);

                //LogonType.
                //LOGON32_LOGON_INTERACTIVE: 0x00000002;
                //LOGON32_LOGON_NETWORK: 0x00000003;
                //LOGON32_LOGON_BATCH: 0x00000004
                //LOGON32_LOGON_SERVICE: 0x00000005
                //LOGON32_LOGON_NEW_CREDENTIALS: 0x00000009
                //LogonProvider.
                //LOGON32_PROVIDER_DEFAULT: 0x00000000
                //LOGON32_PROVIDER_WINNT50: 0x00000003
                if (domain == "")
                    domain = System.Environment.MachineName;

                // Logon type 3 and provider 3 pick network logon and the WINNT50 provider from the
                // list above; the token handle comes back through handleToToken.
                bool returnValue = LogonUser(username,domain, password, 3, 3,
                    ref handleToToken);
                if (false == returnValue) 
                {
                    // SetLastError on the import makes GetLastWin32Error return LogonUser's own
                    // failure code here.
                    Console.WriteLine("Exception impersonating user, error code: " + Marshal.GetLastWin32Error());
                    return;
                }
            
                impersonationContext = WindowsIdentity.Impersonate(handleToToken);
                Console.WriteLine("Main() windows identify after impersonation: " + WindowsIdentity.GetCurrent().Name);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception impersonating user: " + ex.Message);
            }
        }

        /// <summary>
        /// P/Invoke for the Windows logon call; SetLastError = true is what lets
        /// Marshal.GetLastWin32Error read its failure code afterwards.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(
             String pszUsername,
             String pszDomain,
             String pszPassword,
             Int32 dwLogonType,
             Int32 dwLogonProvider,
             ref IntPtr phToken);
        
        /// <summary>
        /// P/Invoke for releasing a handle such as the token that LogonUser returns.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        #region Monitoring

        /// <summary>
        /// Starts the periodic health check. It returns at once if already monitoring, and skips
        /// monitoring when the known-server table sets MonitorServer to false for this ProgID.
        /// Under monitorlock it clears any old timer, creates the Monitor subscription at
        /// MaxUpdateRate and arms a one-shot timer that fires Monitor after ServerSleepRate;
        /// Monitor re-arms the timer at the end of each run, so its runs do not overlap.
        /// MaxUpdateRate must already be set, which DoneConnect ensures by calling CheckUpdateRate
        /// first.
        /// </summary>
        public override bool StartMonitoring()
        {

            if (IsMonitoring) return true;


            Debugging.LogTrace.WriteMethodLog(true, "Monitoring for the " + UserFriendlyName + " server");

            if (!m_server_info_set)
            {
                // Loads the table with the local machine name and takes the first entry whose
                // ProgID matches case-insensitively.
                var servers = Utilities.LoadKnownOPCServers(Resources.Properties.Resources.OPC_Server_GUIDs, Environment.MachineName, true);
                m_server_info = servers.FirstOrDefault(t => t.ProgID.ToLower() == ProgID.ToLower());
                m_server_info_set = true;
            }

            // Only a MonitorServer value that parses as false stops here; a missing option, an
            // unparsable value or true lets monitoring start.
            if (m_server_info.Set && m_server_info.NewOptions != null && m_server_info.NewOptions.TryGetValue("MonitorServer", out string mon_s))
            {
                bool monitor_server = false;
                if (bool.TryParse(mon_s, out monitor_server))
                {
                    if (!monitor_server)
                    {
                        LogTrace.WriteWarning($@"The server ""{UserFriendlyName}"" is not monitoring. The configuration setting ""MonitorServer"" for AppID ""{AppID}"" is set to false.");
                        return IsMonitoring;
                    }
                }
            }

            lock (monitorlock)
            {
                try
                {
                    // An old timer is shut down first; StopMonitoring takes the same lock, which
                    // this thread already holds.
                    if (m_monitortimer != null) StopMonitoring();


                    // Only creates the thread object; the probe threads that actually run are
                    // created and started by CheckAsync(int, out int, ref ResourceInfo).
                    if (this.m_AsyncThread == null)
                        this.m_AsyncThread = new Thread(new ThreadStart(() => { CheckAsync(); }));


                    Opc.Da.SubscriptionState state = new Opc.Da.SubscriptionState();
                    state.Name = "Monitor";
                    state.Active = true;
                    // Uses MaxUpdateRate, which CheckUpdateRate set during DoneConnect.
                    state.UpdateRate = MaxUpdateRate;


                    try
                    {
                        LogTrace.WriteInfo("Creating subscription for monitoring on the " + UserFriendlyName + " server. Automonitoring: " + AutoMonitorServer.ToString() + Environment.StackTrace.ToString());
                        MonitorSubscription = (Opc.Da.Subscription)(Pointer as Opc.Da.Server).CreateSubscription(state);
                        LogTrace.WriteInfo("Finished creating subscription for monitoring on the " + UserFriendlyName + " server");
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError("Caught exception trying to create the monitor subscription" + ex.ToString());
                        // Disconnect sets State to Disconnected, so State is set to Reconnecting
                        // after it to hand the server over to reconnection; the error is reported
                        // without being sent.
                        Disconnect();
                        CheckException(ex, false);
                        State = ServerState.Reconnecting;
                        return false;
                    }


                    ///Monitor Exception Here
                    if (MonitorSubscription == null)
                    {
                        return false;
                    }

                    // Reset so the first monitor error after this start is reported.
                    lastmonitorerror = 0;
                    // Period -1 makes the timer fire once after ServerSleepRate milliseconds;
                    // Monitor calls Change at its end to schedule the next run.
                    m_monitortimer = new System.Threading.Timer(new TimerCallback(Monitor), this, ServerSleepRate, -1);
                }
                catch (Exception ex)
                {
                    IsMonitoring = false;
                    Debugging.LogTrace.WriteError("An error occurred starting the monitoring of the " + UserFriendlyName +
                        " server.  The error was: " + Environment.NewLine + ex.ToString());

                    return false;
                }


                //Auto Start the HealthChecker
                if (AutoCheckHealth) HealthChecker.Start();


                IsMonitoring = true;

                Debugging.LogTrace.WriteMethodLog(false, "Monitoring for the " + UserFriendlyName + " server");

                return true;
            }
        }

        /// <summary>
        /// Stops the timer, aborts a running probe thread, cancels the Monitor subscription and
        /// stops the HealthChecker, all under monitorlock. Disposing the timer and setting the
        /// field to null also stops Monitor from re-arming, because its final Change call goes
        /// through m_monitortimer?, so a run already in progress finishes but cannot schedule
        /// another. It returns true in every case.
        /// </summary>
        public override bool StopMonitoring()
        {
            Debugging.LogTrace.WriteInfo("Shutting down the monitoring of " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");

            lock (monitorlock)
            {
                if (m_monitortimer != null)
                {

                    m_monitortimer.Dispose();
                    m_monitortimer = null;

                    try
                    {
                        // Abort errors are ignored; the probe catches ThreadAbortException itself
                        // and ends.
                        m_AsyncThread?.Abort();
                    }
                    catch { }

                    // MonitorSubscription is nulled whether the cancel works or not, so a later
                    // CheckAsync sees null and reports 0x87000012 instead of probing an old group.
                    try
                    {
                        (Pointer as Opc.Da.Server).CancelSubscription(MonitorSubscription);
                        MonitorSubscription = null;
                    }
                    catch
                    {
                        MonitorSubscription = null;
                    }
                }

                // The HealthChecker is stopped even when no timer was running.
                if (HealthChecker != null)
                    HealthChecker.Stop();

                IsMonitoring = false;
                Debugging.LogTrace.WriteInfo("Monitoring has been successfully stopped on the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer");

                return true;
            }
        }
        #endregion Monitoring

        /// <summary>
        /// Reads a list of requested OPC Items.
        /// </summary>
        /// <param name="lItems"></param>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            // Reads a batch of items and returns one ItemContainer per OPC item, but only on the
            // device-read path. Diagnostic items read themselves first; the method then returns an
            // empty list without a server read when there are no OPC items, when the ProgID
            // matches TopkapiProgID, when the read goes through ReadItemsCache, or when
            // SubscriptionRead applies and each subscription reads its own items. Otherwise all
            // OPC items go to the server in one Read call.
            List<ItemContainer> ics = new List<ItemContainer>();
            //ask the diagnostic items to read themselves
            foreach (var item in lItems.Where(o => o is DiagnosticItem))
            {
                item.Read();
            }

            if (lItems.Where(o => o is OPCItem).Count() == 0)
            {
                return ics;
            }

            if (ProgID?.ToString().ToLower() == TopkapiProgID.ToLower())
            {
                Debugging.LogTrace.WriteWarning(string.Format("Server is identified as {0}.  No read will take place.  Returning cached values.", TopkapiProgID));
                return ics;
            }

            if (Options.CacheRead)
            {
                ReadItemsCache(lItems);
                return ics;
            }

            // One SDK item slot per OPC item; iCounter walks lTemp and this array in step, so
            // index i of one matches index i of the other.
            Opc.Da.Item[] Items = new Opc.Da.Item[lItems.Where(o => o is OPCItem).Count()];

            int iCounter = 0;
            List<EItem> lTemp = lItems.Where(ii => ii is OPCItem).ToList();

            //Grab all of the subscriptions
            if (Options.SubscriptionRead && lTemp.FirstOrDefault()?.Subscription != null)
            {
                // SubscriptionRead applies only when the first OPC item has a subscription; items
                // are then grouped by their own subscription and each group is read by that
                // subscription, while the returned list stays empty.
                Dictionary<ISubscription, List<EItem>> SubItems = new Dictionary<ISubscription, List<EItem>>();
                foreach (var item in lTemp)
                {
                    if (item.Subscription != null)
                    {
                        if (!SubItems.ContainsKey(item.Subscription))
                        {
                            SubItems[item.Subscription] = new List<EItem>();
                        }
                        SubItems[item.Subscription].Add(item);
                    }
                    else
                    {
                        Items[iCounter] = new Opc.Da.Item(new Opc.ItemIdentifier(lTemp[iCounter].BrowsePath));
                        Items[iCounter].ClientHandle = lTemp[iCounter];
                    }
                    iCounter++;
                }

                foreach (var sub in SubItems)
                {
                    sub.Key.ReadItems(sub.Value);
                }
            }
            else
            {
                foreach (var item in lTemp)
                {
                    Items[iCounter] = new Opc.Da.Item(new Opc.ItemIdentifier(lTemp[iCounter].BrowsePath));
                    // ClientHandle carries the EItem through the SDK call so each result can be
                    // matched back to its item.
                    Items[iCounter].ClientHandle = lTemp[iCounter];
                    iCounter++;
                }
                Opc.Da.ItemValueResult[] Results = null;

                try
                {
                    // A failed read is reported and, if it was a disconnection, marks the server
                    // for reconnection; the empty list is returned without the poll message or the
                    // LastContact stamp.
                    Results = (Pointer as Opc.Da.Server).Read(Items);
                }
                catch (Exception ex)
                {
                    CheckException(ex);

                    if (CheckForDisconnection(ex))
                        State = ServerState.Reconnecting;

                    return ics;
                }

                foreach (Opc.Da.ItemValueResult ir in Results)
                {
                    Opc.Ua.StatusCode sc = new StatusCode();
                    // Only a result equal to S_OK counts as good; any other code is passed to the
                    // item's CheckException and the container is marked Bad.
                    if (ir.ResultID == Opc.ResultID.S_OK)
                    {

                        LogTrace.WriteInfo("Succeeded " + ir.ItemName);
                        sc = Opc.Ua.StatusCodes.Good;
                        (ir.ClientHandle as OPCItem).SetProperties(ir);
                    }
                    else
                    {

                        (ir.ClientHandle as EItem).CheckException(new ResultIDException(ir.ResultID), false);
                        sc = Opc.Ua.StatusCodes.Bad;
                    }

                    ics.Add(new ItemContainer(ir.ClientHandle as EItem, sc));
                }
            }

            // The poll message names the item when there is one and gives a count otherwise;
            // lItems here still includes diagnostic items.
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            if (lItems.Count() == 1)
                info.Description = "Polled (Device Read) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                info.Description = "Polled (Device Read) " + lItems.Count().ToString() + " items from " + UserFriendlyName;

            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            ResourceInfo.EnqueueIfUnique(info);

            // LastContact is stamped only while the server is in a working state, not during
            // reconnection and not before any state is set.
            if (State != ServerState.Reconnecting && State != ServerState.None)
            {
                DiagnosticItem sync = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                sync?.ForceWrite(DateTime.Now);
            }

            return ics;
        }


        /// <summary>
        /// Reads OPC items from the server's cache rather than the device. Each item is rebuilt
        /// from its stored SDK item with MaxAge Int32.MaxValue, so a cached value of any age is
        /// acceptable. If any item has no subscription, the whole batch is read through a temporary
        /// subscription that is removed afterwards; otherwise each subscription reads its own items
        /// and the results are merged. Every result is then copied into its item.
        /// </summary>
        public void ReadItemsCache(List<EItem> lItems)
        {
            foreach (var item in lItems.Where(o => o is DiagnosticItem))
            {
                item.Read();
            }

            //if there are no OPC Items to read, leave method
            if (lItems.Where(o => o is OPCItem).Count() == 0)
            {
                return;
            }

            Opc.Da.Item[] Items = new Opc.Da.Item[lItems.Where(o => o is OPCItem).Count()];

            int iCounter = 0;
            List<EItem> lTemp = lItems.Where(ii => ii is OPCItem).ToList();

            Dictionary<OPCSubscription, List<Opc.Da.Item>> SubItems = new Dictionary<OPCSubscription, List<Opc.Da.Item>>();
            bool HasNoSubscription = false;

            foreach (var item in lTemp)
            {
                // Each SDK item starts from the one stored in the OPCItem's Handle, and
                // ClientHandle is set below so results map back to their EItem.
                Items[iCounter] = new Opc.Da.Item((Opc.Da.Item)(lTemp[iCounter] as OPCItem).Handle);
                // MaxAgeSpecified has to be set for MaxAge to be sent; Int32.MaxValue lets the
                // server answer from its cache whatever the age of the value.
                Items[iCounter].MaxAgeSpecified = true;
                Items[iCounter].MaxAge = Int32.MaxValue;
                Items[iCounter].ClientHandle = lTemp[iCounter];

                if (item.Subscription != null)
                {
                    if (!SubItems.ContainsKey(item.Subscription as OPCSubscription))
                        SubItems.Add(item.Subscription as OPCSubscription, new List<Opc.Da.Item>());

                    // Items are grouped by their OPCSubscription so each group is read through its
                    // own SDK subscription.
                    SubItems[item.Subscription as OPCSubscription].Add(Items[iCounter]);
                }
                else
                    HasNoSubscription = true;

                iCounter++;
            }

            Opc.Da.ItemValueResult[] Results = null;
            try
            {
                if (HasNoSubscription)
                {
                    // The temporary subscription named cacheread is requested at 10000 ms; it
                    // exists only for this read and is removed right after, whether or not the
                    // items could be added.
                    int iWaitTime = 10000;
                    OPCSubscription opcSub = AddSubscription("cacheread", true, ref iWaitTime) as OPCSubscription;
                    if (opcSub.AddItems(lItems))
                    {
                        Results = opcSub.ReadItemsDirectReturn(lItems);
                    }
                    RemoveSubscription(opcSub);
                }
                else
                {
                    foreach (KeyValuePair<OPCSubscription, List<Opc.Da.Item>> kvp in SubItems)
                    {
                        // Reads each subscription in turn and collects every group's values for
                        // the loop below.
                        Results = (Results ?? new Opc.Da.ItemValueResult[0]).Concat(kvp.Key.OPCSub.Read(kvp.Value.ToArray())).ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is reported, may mark the server for reconnection, and skips the poll
                // message and the LastContact stamp.
                CheckException(ex);
                if (CheckForDisconnection(ex)) State = ServerState.Reconnecting;
                return;
            }

            // No results, for example when the temporary subscription could not take the items,
            // end the method quietly.
            if (Results == null)
                return;

            // SetProperties runs for failed results too, after the failure has been reported on
            // the item.
            foreach (Opc.Da.ItemValueResult ir in Results)
            {
                if (ir.ResultID == Opc.ResultID.S_OK)
                {
                    LogTrace.WriteInfo("Succeeded " + ir.ItemName);
                }
                else
                    (ir.ClientHandle as EItem).CheckException(new ResultIDException(ir.ResultID), false);

                (ir.ClientHandle as OPCItem).SetProperties(ir);
            }

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            if (lItems.Count() == 1)
                info.Description = "Polled (Cache Read) " + lItems[0].UserFriendlyName + " from " + UserFriendlyName;
            else
                info.Description = "Polled (Cache Read) " + lItems.Count().ToString() + " items from " + UserFriendlyName;

            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            ResourceInfo.EnqueueIfUnique(info);

            if (State != ServerState.Reconnecting && State != ServerState.None)
            {
                DiagnosticItem sync = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                sync?.ForceWrite(DateTime.Now);
            }
        }


        /// <summary>
        /// Finds or creates the subscription for a name and rate. A tracked subscription with the
        /// same name and rate is reused and bExists set; otherwise a new SDK subscription is
        /// created and wrapped in an OPCSubscription. If the server revises the rate and
        /// UseServerRecommendedRate is off, the new subscription is cancelled, iUpdateRate gets the
        /// revised value and null is returned so the caller can retry; e.g. asking for 250 when the
        /// server grants 500 returns null with iUpdateRate 500. Null also comes back when creation
        /// fails.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            Opc.Da.SubscriptionState state = new Opc.Da.SubscriptionState();
            Opc.Da.Subscription sub = null;
            OPCSubscription opcSub = null;


            state.Active = active;
            state.UpdateRate = iUpdateRate;
            // The name goes in as the client handle first; after creation it is replaced by the
            // OPCSubscription itself.
            state.ClientHandle = sName;

            // Only these three ProgIDs are given the subscription name; other servers receive the
            // state without a name set.
            if (ProgID.ToLower() == "OPC_CGLine_Plus".ToLower() || ProgID.ToLower() == "Kentima.OPC.Server.1".ToLower() ||
                ProgID.ToLower().StartsWith("SI.MetaCom.Universal.OPCServer".ToLower()))
                state.Name = sName;

            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            try
            {
                // bExists is only ever set to true here, so callers must pass it in as false. The
                // loop does not stop at a match, so the last matching entry wins.
                foreach (ISubscription Tempsub in Subscriptions.Values)
                {
                    if (Tempsub.Name == sName && Tempsub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        opcSub = Tempsub as OPCSubscription;
                    }
                }

                if (!bExists)
                {
                    try
                    {
                        sub = (Opc.Da.Subscription)(Pointer as Opc.Da.Server).CreateSubscription(state);

                        if (sub is null)
                        {
                            Debugging.LogTrace.WriteError("CreateSubscription returned null");
                            return null;
                        }

                        Debugging.LogTrace.WriteInfo("24070807");
                        opcSub = new OPCSubscription(this, sub, sName, iUpdateRate);
                        // Swapping the client handle to the OPCSubscription and pushing it with
                        // ModifyState means later SDK results carry the wrapper object rather than
                        // the name string.
                        state.ClientHandle = opcSub;
                        sub.ModifyState((int)Opc.Da.StateMask.ClientHandle, state);

                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + ex.ToString());
                        CheckException(ex);

                        if (CheckForDisconnection(ex))
                        {
                            State = ServerState.Reconnecting;
                        }
                        return null;
                    }

                    if ((sub.State.UpdateRate != iUpdateRate) && !UseServerRecommendedRate)
                    {
                        LogTrace.WriteWarning("Revised update rate is different than the update rate requested: " + iUpdateRate.ToString() + " Revised:" + sub.State.UpdateRate.ToString());
                        iUpdateRate = sub.State.UpdateRate;

                        try
                        {
                            (Pointer as Opc.Da.Server).CancelSubscription(sub);
                        }
                        catch (Exception)
                        {
                        }

                        return null;
                    }
                    // On acceptance iUpdateRate reports the rate actually granted, which may
                    // differ from the request when UseServerRecommendedRate is on.
                    iUpdateRate = sub.State.UpdateRate;
                }
            }
            catch (Exception ex)
            {
                // Outer failures, such as one in the lookup loop, are reported without sending and
                // also yield null.
                CheckException(ex, false);
                return null;
            }

            if (!bExists)
            {
                // New subscriptions are tracked by name; TryAdd leaves an existing entry under the
                // same name in place.
                Subscriptions.TryAdd(opcSub.Name, opcSub);
            }

            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");

            return opcSub;
        }

        /// <summary>
        /// Turns an exception into a user-facing ResourceInfo. After logging, it unwraps to the
        /// innermost exception, takes the error code from a ResultIDException's result or from the
        /// HRESULT, and picks a description by code: some cases append to the initial description,
        /// others replace it, and unlisted codes use the base translation plus the server's own
        /// error text. The info is queued, sent when bSendMessage is true, logged, and its
        /// description returned for callers such as MonitorErrorCheck and Monitor.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in OPCserver.cs CheckException method. Server: "
                        + UserFriendlyName + ". Computer: "
                        + Computer.UserFriendlyName + ". Exception : "
                        + Environment.NewLine + Environment.NewLine + e.Message + Environment.StackTrace);

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;

            // Wrapped exceptions are unwrapped so the code comes from the original failure rather
            // than a wrapper around it.
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            // The int-to-uint cast keeps the bits, so e.g. an HRESULT of -2147024891 becomes
            // 0x80070005 and matches the access-denied case.
            if (e is ResultIDException)
                info.ErrorCode = (uint)((ResultIDException)e).Result.Code;
            else
            {
                info.ErrorCode = (uint)Marshal.GetHRForException(e);
            }


            switch (info.ErrorCode)
            {

                case 0xC0041F48: // unable to add a new group
                    info.Description += string.Format("Problem: OPC Expert was unable to add a new group to {0} due to error {1}.\r\n\r\n" + 
                                        "                                        Cause: The most common causes are either a group limit (due to licensing) in the OPC server, or the server is malfunctioning (bug in server)\r\n\r\n" +
                                        "                                        Suggested Action: Restart the OPC server (you may need to restart the computer)", UserFriendlyName, info.ErrorCode);
                    break;

                case 0x800401FD: // object is not connected to the server
                    // This case only has its own text for connections that are not CurrentVersion;
                    // CurrentVersion connections jump to the default translation.
                    if (InstallType != ServerConnectionType.CurrentVersion)
                    {
                        info.Description += string.Format("Problem: OPC Expert could not connect to the \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine);

                        string ServerPingMessage = "";
                        // Both the server's BrowsePath and the computer are pinged, but only the
                        // computer's reply chooses between the two texts below.
                        PingReply serverReply = EComputer.Ping(BrowsePath, ref ServerPingMessage);

                        try
                        {
                            string UserFriendlyMessage = "";
                            PingReply reply = EComputer.Ping(Computer.BrowsePath, ref UserFriendlyMessage);

                            if (reply.Status == IPStatus.Success)
                            {
                                info.Description += string.Format("{0}Cause: OPC Expert, on {1}, timed out after running 4 hours(demo time period).This only happens with OPC Expert Free.  OPC Expert Pro does not have this limitation.", Environment.NewLine, Computer.UserFriendlyName);
                                info.Description += string.Format("{0}", Environment.NewLine);
                                info.Description += string.Format("{0}Suggested action:  Please stop all OPC Expert processes on {1} and start it again.", Environment.NewLine, Computer.UserFriendlyName);
                            }
                            else
                            {
                                info.Description += string.Format("{0}There was no response from {1}", Environment.NewLine, Computer.UserFriendlyName);
                                info.Description += string.Format("{0}", Environment.NewLine);
                                info.Description += string.Format("{0}Suggested action: Please ensure the following", Environment.NewLine);
                                info.Description += string.Format("{0}- {1} is turned on", Environment.NewLine, Computer.UserFriendlyName);
                                info.Description += string.Format("{0}- {1} is the correct reference to the remote computer", Environment.NewLine, Computer.UserFriendlyName);
                                info.Description += string.Format("{0}-- Port 57888 on {1} has a firewall exception", Environment.NewLine, Computer.UserFriendlyName);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                        goto default;
                    break;

                case 0x80070533: // the user account is disabled
                    info.Description += string.Format("{0}The user account used by the OPC server on {1} is disabled on this computer.", Environment.NewLine, info.ComputerName);
                    info.Description += string.Format("{0}", Environment.NewLine);
                    info.Description += string.Format("{0}Repair procedure on this computer", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Click Start", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Right-click \"My Computer\"", Environment.NewLine);
                    info.Description += string.Format("{0}\t- In \"Computer Management\", navigate to:", Environment.NewLine);
                    info.Description += string.Format("{0}\t\t- Computer Management (local)", Environment.NewLine);
                    info.Description += string.Format("{0}\t\t- System Tools", Environment.NewLine);
                    info.Description += string.Format("{0}\t\t- Local Users and Groups", Environment.NewLine);
                    info.Description += string.Format("{0}\t\t- Users", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Right-click the OPC server's user account", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Select \"Properties\" from the menu", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Uncheck \"Account is disabled\"", Environment.NewLine);
                    info.Description += string.Format("{0}\t- Click OK", Environment.NewLine);
                    break;

                case 0x80070776: // the object exporter could not be found
                    info.Description += Environment.NewLine + string.Format("OPC Expert was able to connect to {0}, and could start {1}, but could not complete the connection.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Cause: This is likely because the following separates {0} from this computer:", UserFriendlyName);
                    info.Description += Environment.NewLine + "\t- NAT (Network Address Translation) with \"aggressive\" filtering";
                    info.Description += Environment.NewLine + "\t- The Internet";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested actions:";
                    info.Description += Environment.NewLine + string.Format("\t- Connect this computer to {0} using a VPN", UserFriendlyName);
                    info.Description += Environment.NewLine + "\t- Remove the NAT appliance (in general, OPC/DCOM can work through NAT)";
                    break;

                case 0x80131515: // not supported
                    // Replaces the description with the exception's own message.
                    info.Description = e.Message;
                    break;

                case 0x80080005: // server execution failed
                    // One ProgID, matched exactly, gets a two-cause text; every other server gets
                    // the permissions text alone.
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

                case 0x80070005: // Access denied
                    // Access denied is translated by the base class and appended.
                    info.Description += base.CheckException(e, false);
                    break;

                case 0x80040153: // invalid registry value
                    info.Description = string.Format("Problem: OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += string.Format("{0}Cause: Registry settings for {1} ({2}) are either missing or corrupt.  Specifically, this OPC server’s AppID settings are problematic. DCOM security settings do not affect this problem.", Environment.NewLine, Description, ProgID);
                    info.Description += string.Format("{0}Suggested action:", Environment.NewLine);

                    // The repair steps differ only by whether the computer is local.
                    if (Computer.IsLocal)
                    {
                        info.Description += string.Format("{0}\tStep 1: Install {1} ({2}) again.", Environment.NewLine, Description, ProgID);
                        info.Description += string.Format("{0}\tStep 2: Try connecting again.", Environment.NewLine);
                    }
                    else
                    {
                        info.Description += string.Format("{0}\tStep 1: If OPC server was installed locally (on this computer), run installation program again.", Environment.NewLine);
                        info.Description += string.Format("{0}\tStep 2: Run this OPC server's installation program again on {1}.", Environment.NewLine, Computer.UserFriendlyName);
                        info.Description += string.Format("{0}\tStep 3: Try connecting again.", Environment.NewLine);
                    }
                    break;

                case 0x80040154: // class not registered
                    if (Computer.IsLocal)
                    {
                        // The DeltaV AppID gets its own remedy text; the local and the remote
                        // branch choose the text the same way.
                        if (AppID.ToString().ToLower() == DeltaV.ToString().ToLower())
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start the DeltaV OPC server.", Computer.UserFriendlyName);
                            info.Description += string.Format("{0}Cause: This is likely because \"OPC Remote\" is not properly installed on {1} (this computer).", Environment.NewLine, Environment.MachineName);
                            info.Description += string.Format("{0}Suggested action: Install OPC Remote (located in the DeltaV installation discs) on {1} (this computer).", Environment.NewLine, Environment.MachineName);
                        }
                        else
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                            info.Description += string.Format("{0}Cause: Registry settings for {1} ({2}) are either missing or corrupt.  Specifically, this OPC server’s CLSID settings are problematic.", Environment.NewLine, Description, ProgID);
                            info.Description += string.Format("{0}Suggested action: Install <server description> ({1}) again on {2}.", Environment.NewLine, Description, Computer.UserFriendlyName);
                        }
                    }
                    else if (!Computer.IsLocal)
                    {
                        if (AppID.ToString().ToLower() == DeltaV.ToString().ToLower())
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start the DeltaV OPC server.", Computer.UserFriendlyName);
                            info.Description += string.Format("{0}Cause: This is likely because \"OPC Remote\" is not properly installed on {1} (this computer).", Environment.NewLine, Environment.MachineName);
                            info.Description += string.Format("{0}Suggested action: Install OPC Remote (located in the DeltaV installation discs) on {1} (this computer).", Environment.NewLine, Environment.MachineName);
                        }
                        else
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                            info.Description += string.Format("{0}Cause: Registry settings for {1} ({2}) are either missing or corrupt.  Specifically, this OPC server’s CLSID settings are problematic.", Environment.NewLine, Description, ProgID);
                            info.Description += string.Format("{0}Suggested action: Install <server description> ({1}) again on {2}.", Environment.NewLine, Description, Computer.UserFriendlyName);
                        }
                    }

                    break;

                case 0x80004002: // callbacks are not supported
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

                case 0x80040202: // unable to set up the connection (callbacks)
                    // Which cause is given depends on whether this computer uses simple file
                    // sharing.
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

                case 0x80040112: //Failed to get data from the server.
                    // The same code gets different causes depending on the install type.
                    if (InstallType == ServerConnectionType.CurrentVersion)
                    {
                        info.Description = string.Format("Problem: OPC Expert could not establish a proper connection with " + UserFriendlyName + ".");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your OPC server does ");
                        info.Description += string.Format("not have the proper license key from its vendor.  Note: The OPC server is ");
                        info.Description += string.Format("installed properly.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your OPC server vendor representative to receive your");
                        info.Description += string.Format(" license key.");
                    }
                    else
                    {
                        info.Description = string.Format("Problem: OPC Expert could not connect to another OPC Expert component on " + Computer.UserFriendlyName + ".");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: OPC Expert, on " + Computer.UserFriendlyName + ", timed out after running 4 hours (demo time period).  This only happens with OPC Expert Free.  OPC Expert Pro does not have this limitation. ");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested action:  Please stop all OPC Expert processes on " + Computer.UserFriendlyName + " and start it again");
                    }

                    break;

                case 0xFFFFFFFF: //Undefined.
                    // The Opto22 AppID gets the DCOM checklist; any other server gets the base
                    // translation plus, for a ResultIDException, the text the server itself gives
                    // for the code.
                    if (AppID.ToString().ToLower() == Opto22.ToString().ToLower())
                    {
                        string s = "For Opto22 OPC server, ensure to do the following:" + System.Environment.NewLine + "- In DCOMCNFG" + System.Environment.NewLine + "- Set server to \"Interactive user\" instead of \"Launching user\"" + System.Environment.NewLine + "- Ensure other DCOM settings(like default authentication) are set appropriately" + System.Environment.NewLine + "- After server starts, ensure to manually use Opto22 \"Browser Configurator\"";

                        info.Description = s;
                    }
                    else
                    {
                        string _ExMsg = null;
                        try
                        {
                            //For Deltav v10
                            if (e is ResultIDException)
                            {
                                // GetErrorText asks the server to describe its own result code in
                                // its locale; a failure here is only logged.
                                _ExMsg = (Pointer as Opc.Da.Server).GetErrorText((Pointer as Opc.Da.Server).Locale, (e as ResultIDException).Result);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogTrace.WriteError("15031101 - there was an issue trying to grab the ServerErrorText. Exception: " + ex.Message);
                        }

                        info.Description = base.CheckException(e, false);

                        if (_ExMsg != null)
                        {
                            info.Description += Environment.NewLine + "OPC Server replied with: " + _ExMsg;
                        }
                    }
                    break;

                case 0x87000003: // Server has shut down.
                    // BState shows TroubleShooting while the port is tested and returns to None at
                    // the end of this case.
                    BState = BaseState.TroubleShooting;
                    info.Description = string.Format("Lost connection with " + UserFriendlyName + " on " + Computer.UserFriendlyName + " unexpectedly.");

                    // Chooses the cause text: 2 selects network loss, any other value selects a
                    // crashed or terminated server. A port check returning false gives 2, a
                    // SocketException gives 1 for one specific socket error code and 2 for any
                    // other, and any other exception leaves 0.
                    int iTempCase = 0;
                    bool bWinSocketDown = false;

                    try
                    {
                        bWinSocketDown = Computer.CheckPort(135);
                        if (bWinSocketDown)
                        {
                            //if there is port 135, we need to know if the problem is port or something else
                            iTempCase = 0;
                        }
                        else
                        {
                            //if the port 135 is down then we can't be sure if the source of the problem is the port or something else
                            iTempCase = 2;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex is SocketException)
                        {
                            if ((ex as SocketException).ErrorCode == 10061)
                            {
                                iTempCase = 1;
                            }
                            else
                            {
                                iTempCase = 2;
                            }
                        }
                    }

                    if (iTempCase == 2)
                    {
                        info.Description = info.Description + Environment.NewLine + string.Format("Cause: The network connection was lost between " + Environment.MachineName + " (This Computer) and " + Computer.UserFriendlyName);
                        info.Description += string.Format("{0}Suggested action: Repair the network connection.  In the meantime, OPC Expert will automatically attempt an OPC server reconnection.", Environment.NewLine);
                    }
                    else
                    {
                        info.Description += string.Format("{0}Cause: This is likely due to any of the following:", Environment.NewLine);
                        info.Description += string.Format("{0}\t- The OPC server was suddenly terminated (maybe through Windows Task Manager), or", Environment.NewLine);
                        info.Description += string.Format("{0}\t- The " + UserFriendlyName + " server unexpectedly crashed", Environment.NewLine);
                        // For a synchronous server the text also lists a manual shutdown as a
                        // cause.
                        if (State == ServerState.Synchronous)
                        {
                            info.Description = info.Description + string.Format(", or");
                            info.Description = info.Description + string.Format("{0}\t- The " + UserFriendlyName + " server was manually shutdown", Environment.NewLine);
                        }
                        info.Description += string.Format("{0}Suggested action: OPC Expert will automatically attempt an OPC server reconnection.", Environment.NewLine);
                    }

                    BState = BaseState.None;
                    break;

                case 0x87000004: // Asynchronous callbacks cannot reach this computer
                    info.Description += "Problem: Asynchronous callbacks (data updates) from " + info.ComputerName + " are not reaching this computer.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Possible cause: A network appliance (such as an external firewall or NAT) is blocking communication from ";
                    info.Description = info.Description + UserFriendlyName + " on " + info.ComputerName + ".";
                    info.Description = info.Description + "This stops " + info.ComputerName + " from updating this computer with new data changes.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested action: Deactivate the firewall and ensure to disable NAT.";
                    break;

                case 0x87000005: // SetResultFilters failed
                    info.Description = string.Format("Encountered an error while querying {0} on {1}.", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format("{0}OPC Expert error: 12092601", Environment.NewLine);
                    info.Description += string.Format("{0}Cause: The OPC server was unable accept \"Result Filter\".  Therefore, this OPC server is not compliant with OPC DA specifications.", Environment.NewLine);
                    info.Description += string.Format("{0}Suggested action: Contact your vendor to find out the reason SetResultFilters failed.", Environment.NewLine);
                    break;

                case 0x8700000B: // interface not supported
                    // Appends the exception message and the result of the computer's
                    // essential-feature check.
                    info.Description += e.Message;
                    info.Description = info.Description + Computer.CheckEssentialOpcFeatures();
                    break;

                case 0x87000006: // asynchronous communication lost
                    info.Description = $"Problem: OPC Expert lost asynchronous communication with the {info.ServerName} on the {UserFriendlyName} computer.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Cause: OPC Expert is currently troubleshooting the cause of the callback error.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.";
                    break;

                case 0x87000012: // data is null
                    info.Description = "Problem: The call to check asynchronous has failed because the subscription is null.";
                    info.Description += Environment.NewLine;
                    info.Description += $"{Environment.NewLine}Cause: The monitoring for {UserFriendlyName} ({Computer.BrowsePath}) failed to reinitialize.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: OPC Expert will re-establish a connection to the server.";
                    break;

                case 0xE0000001:
                    // One ProgID, compared case-insensitively, gets its own text; others fall
                    // through to the default translation.
                    if (ProgID.ToLower() == "MCS.OPCServer.3".ToLower())
                    {
                        info.Description = string.Format("Problem: OPC Expert could not subscribe to items in Metso Automation maxDNA OPC Server.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");
                        break;
                    }
                    else
                        goto default;

                case 0xC004000C: // duplicate subscription name
                    info.Description = string.Format("Problem: OPC Expert could not add a subscription to " + UserFriendlyName + " server.");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format("Cause: The server has reported that a duplicate name has attempted to be created.");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format("Suggested Action: Please contact LORSATO with this information so we can enhance OPC Expert.");
                    break;

                case 0x80004003: // invalid pointer
                    info.Description = string.Format("Problem: OPC Expert was unable to connect to " + UserFriendlyName + ".");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format("Cause: An incorrect or missing application ID caused the creation of an invalid pointer.");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format("Suggested Action: Ensure the GUID and ProgID is correct for " + UserFriendlyName + ".");
                    break;

                default:
                    // The default mirrors the 0xFFFFFFFF branch: base translation first, then any
                    // text the server supplied for its result code.
                    string _sOPCErrorText = null;
                    try
                    {
                        //For Deltav v10
                        if (e is ResultIDException)
                        {
                            _sOPCErrorText = (Pointer as Opc.Da.Server).GetErrorText((Pointer as Opc.Da.Server).Locale, (e as ResultIDException).Result);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("15031101 - there was an issue trying to grab the ServerErrorText. Exception: " + ex.Message);
                    }

                    info.Description = base.CheckException(e, false);

                    if (_sOPCErrorText != null)
                    {
                        info.Description += Environment.NewLine + "OPC Server replied with: " + _sOPCErrorText;
                    }
                    break;

            }
            // The message is queued on every path; SendMessage only runs for callers that asked
            // for it, and the description is returned either way.
            ResourceInfo.EnqueueIfUnique(info);
            if (bSendMessage) SendMessage();
            LogTrace.WriteError("OPCServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);
            return info.Description;
        }

        /// <summary>
        /// Builds the message for a callback-related error code and returns its description. It
        /// takes the oldest queued ResourceInfo off the queue, or a new one when the queue is
        /// empty, stamps the code on it and replaces its description with text for that code;
        /// unlisted codes fall back to CheckException, which queues its own message. The dequeued
        /// object is not put back, so callers use only the returned text.
        /// </summary>
        private string MonitorErrorCheck(uint errorcode)
        {
            LogTrace.WriteInfo("16090601 - Entering Monitoring Error Check. errorcode: " + errorcode.ToString() + ". Stack: " + System.Environment.StackTrace.ToString());
            ResourceInfo info;
            if (ResourceInfo.Count > 0)
                info = ResourceInfo.Dequeue();
            else
                info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);

            info.Source = this.GetType().Name;
            info.ErrorCode = errorcode;

            switch (info.ErrorCode)
            {
                case 0x80040202: // unable to set up the connection (callbacks)
                case 0x80070005: // access denied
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

                case 0x80070533: // the user account is disabled
                    info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description = info.Description + Environment.NewLine + string.Format("Cause: The user account used by the OPC server on {0} is disabled on this computer.", Computer.UserFriendlyName);
                    info.Description += Environment.NewLine;
                    info.Description = info.Description + Environment.NewLine + string.Format("Repair procedure on this computer");
                    info.Description = info.Description + Environment.NewLine + "\t- Click Start";
                    info.Description = info.Description + Environment.NewLine + "\t- Right-click \"My Computer\"";
                    info.Description = info.Description + Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Computer Management (local)";
                    info.Description = info.Description + Environment.NewLine + "\t\t- System Tools";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Local Users and Groups";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Users";
                    info.Description = info.Description + Environment.NewLine + string.Format("\t- Right-click the OPC server's user account");
                    info.Description = info.Description + Environment.NewLine + "\t- Select \"Properties\" from the menu";
                    info.Description = info.Description + Environment.NewLine + "\t- Uncheck \"Account is disabled\"";
                    info.Description = info.Description + Environment.NewLine + "\t- Click OK";
                    break;

                case 0x80070773: //password must be changed
                    info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description = info.Description + Environment.NewLine + string.Format("Cause: The password of the user account that is running the server \"" + UserFriendlyName + "\" on \"" + Computer.UserFriendlyName + "\" must be changed on this computer.");
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Repair procedure on the this computer:", Environment.MachineName);
                    info.Description = info.Description + Environment.NewLine + "\t- Click Start";
                    info.Description = info.Description + Environment.NewLine + "\t- Right-click \"My Computer\"";
                    info.Description = info.Description + Environment.NewLine + "\t- In \"Computer Management\", navigate to:";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Computer Management (local)";
                    info.Description = info.Description + Environment.NewLine + "\t\t- System Tools";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Local Users and Groups";
                    info.Description = info.Description + Environment.NewLine + "\t\t- Users";
                    info.Description += Environment.NewLine + string.Format("\t- Right-click the user account that is running the server \"" + UserFriendlyName + "\" on \"" + Computer.UserFriendlyName + "\"");
                    info.Description = info.Description + Environment.NewLine + "\t- Select \"Properties\" from the menu";
                    info.Description = info.Description + Environment.NewLine + "\t- Uncheck \"User must change password at next logon\"";
                    info.Description = info.Description + Environment.NewLine + "\t- Click OK";
                    break;

                case 0x800706BA: // RPC server is unavailable
                case 0x800706BE: // remote procedure call failed
                    info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Cause: A firewall is blocking communication between OPC Expert and the computer called \"{0}\".", Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.");
                    break;

                case 0x80070776: // the object exporter could not be found
                    info.Description = info.Description + Environment.NewLine + string.Format("OPC Expert was able to connect to {0}, and could start {1}, but could not complete the connection.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += Environment.NewLine;
                    info.Description = info.Description + Environment.NewLine + string.Format("Cause: This is likely because the following separates {0} from this computer:", Computer.UserFriendlyName);
                    info.Description = info.Description + Environment.NewLine + "\t- NAT (Network Address Translation) with \"aggressive\" filtering";
                    info.Description = info.Description + Environment.NewLine + "\t- The Internet";
                    info.Description += Environment.NewLine;
                    info.Description = info.Description + Environment.NewLine + "Suggested actions:";
                    info.Description = info.Description + Environment.NewLine + string.Format("\t- Connect this computer to {0} using a VPN", Computer.UserFriendlyName);
                    info.Description = info.Description + Environment.NewLine + "\t- Remove the NAT appliance (in general, OPC/DCOM can work through NAT)";
                    break;

                case 0x87000006: // timeout - Server has shut down
                    info.Description = $"Problem: OPC Expert lost asynchronous communication with the {UserFriendlyName} on the {Computer.UserFriendlyName} computer.";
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

                case 0x87000012: // data is null
                    info.Description = "Problem: The call to check asynchronous has failed because the subscription is null.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Cause: The monitoring for " + UserFriendlyName + " (" + Computer.BrowsePath + ") failed to reinitialize.";
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: OPC Expert will re-establish a connection to the server.";
                    break;

                default:
                    // Unlisted codes are wrapped in a Win32Exception and translated by
                    // CheckException without sending.
                    info.Description = CheckException(new Win32Exception((int)errorcode), false);
                    break;
            }

            return info.Description;
        }

        /// <summary>
        /// Lists the callback errors Monitor can live with: for these the server stays connected in
        /// synchronous mode, while any other code makes Monitor switch it to Reconnecting. The list
        /// is the set of explicit cases in MonitorErrorCheck minus 0x87000012.
        /// </summary>
        private bool ValidMonitorError(uint errorcode)
        {
            switch (errorcode)
            {
                case 0x80040202: // unable to set up the connection (callbacks)
                case 0x80070005: // access denied
                case 0x80070533: // the user account is disabled
                case 0x800706BA: // RPC server is unavailable
                case 0x800706BE: // remote procedure call failed
                case 0x80070773: // password must be changed
                case 0x80070776: // the object exporter could not be found
                case 0x87000006: // timeout - Server has shut down
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Handler for the server's shutdown event, registered by AddShutdownEvent. It queues and
        /// sends a message quoting the server's reason, writes a CSV log line, and sets State to
        /// Reconnecting so reconnection takes over.
        /// </summary>
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(info);
            SendMessage();
            Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + 500 + ":" + info.Description);
            SendMessage();
            State = ServerState.Reconnecting;
        }

        /// <summary>
        /// This method should be called once a connection has been made to the OPC Server,
        /// and act like the subscription objects have never been removed.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            // With RunStartSequence, each subscription's items are queued in the subscription
            // manager under the subscription's name and rate, the tracked subscriptions are
            // forgotten, and the start sequence rebuilds them; otherwise the rebuild happens here
            // before returning.
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);

            if (RunStartSequence)
            {
                foreach (var sub in Subscriptions)
                {
                    AddItemsToSubscriptionManager(sub.Key, sub.Value.UpdateRate, sub.Value.Items.ToList());
                }

                Subscriptions.Clear();
                InitiateStartSequence();
            }
            else
            {
                ResubscribeSynchronous();
            }
            Debugging.LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);

        }


        /// <summary>
        /// This call differs from the ReSubscribeItems OPC UA call due to the fact that this version will wait for the new
        /// subscriptions to be completed before returning.
        /// </summary>
        private void ResubscribeSynchronous()
        {
            // Rebuilds every subscription on a freshly connected server. It snapshots each
            // subscription with its items, clears all subscriptions, then for each snapshot
            // creates a subscription with the same name, enabled flag and rate, attaches data
            // handlers if it is new, adds the items singly or as a group according to GroupEnable,
            // and enables those marked Enabled. Names containing system are skipped, and
            // FinishedResubscribing is false for the whole run.
            Debugging.LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            FinishedResubscribing = false;

            Dictionary<ISubscription, List<EItem>> Unsubscibed = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> FailedAdd = new Dictionary<ISubscription, List<EItem>>();

            foreach (var sub in Subscriptions)
            {
                Debugging.LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Value.Name );
                // The items are copied into a new list before ClearSubscriptions runs, so the
                // snapshot does not depend on the old subscription objects.
                Unsubscibed.Add(sub.Value, new List<EItem>(sub.Value.Items));
            }

            //sync already contains a list of the items.
            Debugging.LogTrace.WriteImportantInfo("17060202 - Clear the subscriptions");
            // Clears the SDK server's subscription collection and then the base collections.
            ClearSubscriptions();
            Debugging.LogTrace.WriteImportantInfo("17060203 - Finished clearing the subscriptions");
            Debugging.LogTrace.WriteImportantInfo("17060204 - Subscription list: " + Unsubscibed.Count().ToString());

            //being iteration over subscriptions
            foreach (var subp in Unsubscibed)
            {
                // Names containing system, in any letter case, are not recreated here.
                if (subp.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }

                bool exists = false;
                Debugging.LogTrace.WriteInfo("17060205 - AddSubscription: " + subp.Value.Count().ToString());
                // Uses the old subscription as a template for name, Enabled flag and rate;
                // AddSubscription may revise the rate, or return null if the server would not keep
                // it.
                ISubscription sub = AddSubscription(subp.Key, ref exists);
                Debugging.LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + subp.Value.Count().ToString());

                if (sub == null)
                {
                    Debugging.LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    // Failed templates are remembered and put back into Subscriptions at the end
                    // so a later attempt still knows them.
                    FailedAdd.Add(subp.Key, subp.Value);
                    continue;
                }
                // Keeps the client handle that the old subscription carried.
                sub.Clienthandle = subp.Key.Clienthandle;


                if (!exists)
                {
                    Debugging.LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + subp.Value.Count().ToString());
                    AddDataChangedEvent(sub);
                    Debugging.LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + subp.Value.Count().ToString());
                }


                //attempt to resubscribe items
                try
                {
                    if (!Options.GroupEnable)
                    {
                        foreach (var item in subp.Value)
                        {
                            List<EItem> ritems = new List<EItem> { item };
                            Debugging.LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + ritems.Count().ToString());
                            // On failure, failed items are dropped from ActiveItems; if every item
                            // failed, the item's own message moves to the server's queue and
                            // enabling is skipped.
                            if (ritems.Count == 0 || !sub.AddItems(ritems))
                            {
                                Debugging.LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + ritems.Count().ToString());
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                                if (ritems.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    ResourceInfo newinfo = ritems.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(newinfo);
                                    continue;
                                }
                            }
                            Debugging.LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + ritems.Count().ToString());
                            // Only items marked Enabled are switched on; the others are added but
                            // left disabled.
                            sub.EnableItems(ritems.Where(i => i.Enabled).ToList(), true);
                            Debugging.LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + ritems.Count().ToString());
                        }
                    }
                    else
                    {
                        Debugging.LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + subp.Value.Count().ToString());
                        if (subp.Value.Count == 0 || !sub.AddItems(subp.Value))
                        {
                            Debugging.LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + subp.Value.Count().ToString());
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                            if (subp.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                ResourceInfo newinfo = subp.Value?.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(newinfo);
                                continue;
                            }
                        }
                        Debugging.LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + subp.Value.Count().ToString());
                        sub.EnableItems(subp.Value.Where(i => i.Enabled).ToList(), true);
                        Debugging.LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + subp.Value.Count().ToString());
                    }
                    
                    
                }
                catch(Exception ex)
                {
                    // An exception for one subscription is logged and the loop moves on to the
                    // next one.
                    Debugging.LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + ex.ToString());
                }
            }

            foreach (var subpp in FailedAdd)
            {
                // TryAdd keeps any entry already registered under the same name.
                Subscriptions.TryAdd(subpp.Key.Name, subpp.Key);
            }

            FinishedResubscribing = true;
            // Signals listeners through a property-changed event with that name once the rebuild
            // is done.
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));

        }


        /// <summary>
        /// Wires data delivery for a subscription. In the asynchronous state the SDK's DataChanged
        /// is connected to the wrapper's OnDataChanged after any previous handlers are removed, so
        /// they are not doubled; in every state the wrapper's DataChanged is connected to
        /// SubscriptionDataChanged. Errors are reported and can mark the server for reconnection.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            OPCSubscription sub = subscription as OPCSubscription;
            try
            {
                if (State == ServerState.Asynchronous)
                {
                    // RemoveDataChangedEvent also drops the SubscriptionDataChanged handler, which
                    // is attached again just below, so each handler stays attached once.
                    RemoveDataChangedEvent(subscription);
                    sub.OPCSub.DataChanged += new Opc.Da.DataChangedEventHandler(sub.OnDataChanged);
                }

                sub.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("17070701 - There was an error trying to add the datachanged event to the " + UserFriendlyName + " Server. Exception: " + ex.Message);
                CheckException(ex);

                if (CheckForDisconnection(ex))
                {
                    State = ServerState.Reconnecting;
                }

                return;
            }

            LogTrace.WriteInfo("Finished adding DataChanged event to the " + UserFriendlyName + " Server");

        }

        /// <summary>
        /// Detaches both handlers, but only in the asynchronous state; in any other state nothing
        /// is removed.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Removing DataChanged event to the " + UserFriendlyName + " Server");

            OPCSubscription sub = subscription as OPCSubscription;
            if (State == ServerState.Asynchronous)
            {
                try
                {
                    // A new delegate for the same target and method compares equal to the attached
                    // one, so -= removes the existing handler.
                    sub.OPCSub.DataChanged -= new Opc.Da.DataChangedEventHandler(sub.OnDataChanged);
                    sub.DataChanged -= new DataChange(SubscriptionDataChanged);
                }
                catch (Exception ex)
                {
                    CheckException(ex);

                    CheckForDisconnection(ex);

                    return;
                }
            }
            LogTrace.WriteInfo("Finished removing DataChanged event to the " + UserFriendlyName + " Server");
        }

        /// <summary>
        /// Browses one level through the server's 2.0 address-space interface, for servers whose
        /// SDK browse fails. Under the browse lock it connects if needed, moves to the root and
        /// asks whether the space is flat or hierarchical. A flat server returns its whole list
        /// whatever level was asked for; a hierarchical one is walked down the path of ItemToBrowse
        /// and returns that level's branches followed by its leaves. Element names are what the
        /// server enumerated, not item IDs, which is why GetItemID resolves IDs later.
        /// </summary>
        internal Opc.Da.BrowseElement[] OPCBrowse20(Resource ItemToBrowse)
        {
            LogTrace.WriteInfo("Attempting to Browse the OPC Server manually...");

            lock (m_serverbrowselock)
            {
                List<Opc.Da.BrowseElement> oeBrowsedAddresses = new List<BrowseElement>();
                OpcRcw.Da.IOPCBrowseServerAddressSpace browser = null;

                if (!Connected) Connect();
                // A failed connect throws NotConnected instead of browsing.
                if (!Connected) throw new ExpertException(ServerErrorCode.NotConnected, "Unable to browse the " + UserFriendlyName + " server.  The server is not connected.");
                OpcRcw.Da.OPCNAMESPACETYPE ONTypeOrginization;
                try
                {
                    browser = GetBrowserInterface();
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // The interface keeps its browse position between calls, so every browse starts by
                // climbing back to the root.
                BrowseToRoot(browser);

                //Get the type of address space - flat or hierarchical
                try
                {
                    Debugging.LogTrace.WriteInfo("Querying browse type of server...");
                    browser.QueryOrganization(out ONTypeOrginization);
                    Debugging.LogTrace.WriteInfo("Server returned type: " + ONTypeOrginization.ToString());
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("An error occurred Querying the interface type for the server " + UserFriendlyName + " Error:" + ex.ToString());
                    CheckException(ex);
                    if (CheckForDisconnection(ex)) State = ServerState.Reconnecting;
                    throw ex;
                }


                //When we're browsing flat, we can only grab the whole thing.  If we try to narrow down our search
                //the flat -> "getitemid" call will fail
                if (ONTypeOrginization == OpcRcw.Da.OPCNAMESPACETYPE.OPC_NS_FLAT)
                {
                    Debugging.LogTrace.WriteInfo("Doing Flat browse...");

                    oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_FLAT));
                }
                else
                {
                    Debugging.LogTrace.WriteInfo("Doing HIERARCHIAL browse...");
                    try
                    {
                        // Walks down from the root one name at a time along the path GetFullPath
                        // builds.
                        BrowseTo(browser, GetFullPath(ItemToBrowse));
                        oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_BRANCH));
                        oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_LEAF));
                    }
                    catch (Exception ex)
                    {
                        CheckException(ex);
                        if (CheckForDisconnection(ex))
                        {
                            State = ServerState.Reconnecting;
                        }

                        throw ex;
                    }
                }

                LogTrace.WriteInfo("Items returned: " + oeBrowsedAddresses.Count.ToString());
                foreach (var item in oeBrowsedAddresses)
                {
                    LogTrace.WriteInfo("Name: " + item.Name);
                    LogTrace.WriteInfo("directory path: " + item.ItemName);
                }
                return oeBrowsedAddresses.ToArray();
            }
        }

        /// <summary>
        /// Same steps as OPCBrowse20 under the same lock: connect if needed, return to the root,
        /// query the organization, then take the flat list or the branches and leaves of
        /// ItemToBrowse's level.
        /// </summary>
        internal Opc.Da.BrowseElement[] BrowseOPCItemID(Resource ItemToBrowse)
        {
            LogTrace.WriteInfo("Attempting to Browse the OPC Server manually...");

            lock (m_serverbrowselock)
            {
                List<Opc.Da.BrowseElement> oeBrowsedAddresses = new List<BrowseElement>();
                OpcRcw.Da.IOPCBrowseServerAddressSpace browser = null;

                if (!Connected) Connect();
                if (!Connected) throw new ExpertException(ServerErrorCode.NotConnected, "Unable to browse the " + UserFriendlyName + " server.  The server is not connected.");
                OpcRcw.Da.OPCNAMESPACETYPE ONTypeOrginization;
                try
                {
                    browser = GetBrowserInterface();
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                BrowseToRoot(browser);

                //Get the type of address space - flat or hierarchical
                try
                {
                    Debugging.LogTrace.WriteInfo("Querying browse type of server...");
                    browser.QueryOrganization(out ONTypeOrginization);
                    Debugging.LogTrace.WriteInfo("Server returned type: " + ONTypeOrginization.ToString());
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("An error occurred Querying the interface type for the server " + UserFriendlyName + " Error:" + ex.ToString());
                    CheckException(ex);
                    if (CheckForDisconnection(ex)) State = ServerState.Reconnecting;
                    throw ex;
                }


                //When we're browsing flat, we can only grab the whole thing.  If we try to narrow down our search
                //the flat -> "getitemid" call will fail
                if (ONTypeOrginization == OpcRcw.Da.OPCNAMESPACETYPE.OPC_NS_FLAT)
                {
                    Debugging.LogTrace.WriteInfo("Doing Flat browse...");

                    oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_FLAT));
                }
                else
                {
                    Debugging.LogTrace.WriteInfo("Doing HIERARCHIAL browse...");
                    try
                    {
                        BrowseTo(browser, GetFullPath(ItemToBrowse));
                        oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_BRANCH));
                        oeBrowsedAddresses.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_LEAF));
                    }
                    catch (Exception ex)
                    {
                        CheckException(ex);
                        if (CheckForDisconnection(ex))
                        {
                            State = ServerState.Reconnecting;
                        }

                        throw ex;
                    }
                }

                LogTrace.WriteInfo("Items returned: " + oeBrowsedAddresses.Count.ToString());
                foreach (var item in oeBrowsedAddresses)
                {
                    LogTrace.WriteInfo("Name: " + item.Name);
                    LogTrace.WriteInfo("directory path: " + item.ItemName);
                }
                return oeBrowsedAddresses.ToArray();
            }
        }

        /// <summary>
        /// This function will get the actual ItemID of an EItem.
        /// </summary>
        /// <param name="item"></param>
        internal void GetItemID(EItem item)
        {
            // Resolves an item's real ID, only when the item is not yet validated and the server
            // uses manual 2.0 browsing, since that browse stores enumerated names rather than IDs.
            // It moves the browse position to the item's parent, asks the server for the ID of the
            // item's original name, and replaces BrowsePath with the answer. A COM error leaves
            // BrowsePath unchanged without logging; other errors are logged and also leave it
            // unchanged.
            Debugging.LogTrace.WriteMethodLog(true, "GetItemID");
            lock (m_serverbrowselock)
            {
                if (!item.Properties.Validated)
                {
                    if (this.Options.OPCBrowse20)
                    {
                        Debugging.LogTrace.WriteInfo("We are going to attempt to get the actual itemID of the item.  We are set to use 2.0 browsing so we do not get the itemid from the browse call.");

                        OpcRcw.Da.IOPCBrowseServerAddressSpace browser = null;

                        try
                        {
                            browser = GetBrowserInterface();
                        }
                        catch (Exception ex)
                        {
                            // Failure is only logged; with no interface the calls below fail and
                            // end in the catch around GetItemID.
                            Debugging.LogTrace.WriteError("There was an error trying to obtain the browser interface on:" + item.UserFriendlyName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.ToString());
                        }

                        BrowseToRoot(browser);

                        try
                        {
                            // GetFullPath of the parent gives the branch names from the root down
                            // to the level that holds the item.
                            BrowseTo(browser, GetFullPath(item.Parent));
                        }
                        catch (Exception ex)
                        {
                            Debugging.LogTrace.WriteError("There was an error trying to BrowseTO on : " + item.GetOriginalName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.ToString());
                        }

                        string _sResult;

                        try
                        {
                            browser.GetItemID(item.GetOriginalName, out _sResult);
                        }
                        catch (COMException)
                        {
                            return;
                        }
                        catch (Exception ex)
                        {
                            Debugging.LogTrace.WriteError("There was an error trying to call GetItemID on : " + item.GetOriginalName + ". Current browsepath: " + item.BrowsePath + ". Exception: " + ex.Message);
                            return;
                        }

                        Debugging.LogTrace.WriteInfo(string.Format("ItemID returned from server:{0}.  UserFriendlyName of the item:{1}.", _sResult, item.GetOriginalName));

                        // From here on BrowsePath holds the server's item ID, which
                        // GetItemProperties uses to build its item identifiers.
                        item.BrowsePath = _sResult;
                    }
                }
            }

            Debugging.LogTrace.WriteMethodLog(false, "GetItemID");
        }
        #endregion

        /// <summary>
        /// This function will attempt to extract our properties
        /// from the server object.
        /// </summary>
        /// <remarks>
        /// SetServerInformation attempts to extract our properties
        /// from the serve object; the module properties will override
        /// the server object in case of a conflict.
        /// </remarks>
        private void Initialize()
        {
            // Derives identity from the SDK server when one is set, then builds BrowsePath as the
            // URL's host, the separator and ProgID, and extends the parent's DirectoryPath with
            // this server. It also creates the probe thread object and calls CreateSystemItems for
            // the diagnostics branch type.
            if (Pointer != null)
                SetServerInformation();
            this.BrowsePath = (new Opc.URL(Url).HostName) + DirectoryPathSeparator + ProgID;

            if (Parent != null)
            {
                DirectoryPath.AddRange(Parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(GetType(), ProgID));
            }

            m_AsyncThread = new Thread(new ThreadStart(() => { CheckAsync(); }));
            CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
        }

        /// <summary>
        /// Accepts an EVirtualServer and does nothing with it.
        /// </summary>
        public void CreateSystemItems(EVirtualServer vServ)
        {

        }

        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            // Copies the template's rate into a local because the ref argument may be revised by
            // the call.
            int updaterate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
        }

        //Browse Commands
        private bool BrowseToRoot(OpcRcw.Da.IOPCBrowseServerAddressSpace browser)
        {
            // Climbs up one level at a time until ChangeBrowsePosition throws, which is how the
            // root is detected; that exception is logged as a warning and ends the loop. Returns
            // false only when there is no interface.
            Debugging.LogTrace.WriteInfo("Entering the BrowseToRoot method.");
            if (browser == null)
                return false;
            while (true)
            {
                try
                {
                    browser.ChangeBrowsePosition(OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_UP, string.Empty);

                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteWarning("BrowseToRoot - ChangeBrowsePosition failed: " + ex.ToString());
                    break;
                }
            }
            return true;
        }

        private List<string> GetFullPath(Resource ItemToBrowse)
        {
            // Walks Parent links from the given resource up to the first EServer, collecting
            // display names, then reverses them to run root first. E.g. a branch Tank under Line1
            // under the server gives [Line1, Tank]. The chain must reach an EServer.
            List<string> retval = new List<string>();
            Resource browser = ItemToBrowse;
            while (!(browser is EServer))
            {
                retval.Add(browser.UserFriendlyName);
                browser = browser.Parent;
            }
            retval.Reverse();
            LogTrace.WriteInfo("Found full path of \"" + ItemToBrowse.UserFriendlyName + "\"");
            return retval;
        }

        /// <summary>
        /// Moves down one level per name. The first failure is logged and rethrown, leaving the
        /// position partway down; the next browse's BrowseToRoot resets it.
        /// </summary>
        private bool BrowseTo(OpcRcw.Da.IOPCBrowseServerAddressSpace browser, List<string> Path)
        {
            LogTrace.WriteInfo("Browsing down path: {0}", Path);

            try
            {
                foreach (string p in Path)
                {
                    browser.ChangeBrowsePosition(OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, p);
                }


            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteWarning("BrowseTo failed: " + ex.ToString());
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Enumerates names of one kind at the current position: branches, leaves, or the whole
        /// flat list. An empty filter string with 0 for data type and access rights asks for every
        /// element, and names are pulled 10 at a time until the enumerator returns none. Branch
        /// results are marked as not items; leaf and flat results as items.
        /// </summary>
        private Opc.Da.BrowseElement[] BrowseForChildType(OpcRcw.Da.IOPCBrowseServerAddressSpace browser, OpcRcw.Da.OPCBROWSETYPE Browsetype)
        {
            LogTrace.WriteInfo("Browsing for type: {0}", Browsetype);

            OpcRcw.Comn.IEnumString pEnum;
            List<Opc.Da.BrowseElement> oeList = new List<BrowseElement>();

            try
            {
                browser.BrowseOPCItemIDs(Browsetype, "", 0, 0, out pEnum);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            Debugging.LogTrace.WriteInfo("15060901 - BrowseForChildType enumerator: " + pEnum.ToString());
            OpcCom.EnumString eString = new OpcCom.EnumString(pEnum);
            eString.Reset();
            string[] Elements;

            while ((Elements = eString.Next(10)) != null && Elements.Count() > 0)
            {

                foreach (string s in Elements)
                {
                    Opc.Da.BrowseElement oe = new Opc.Da.BrowseElement();

                    if (Browsetype == OpcRcw.Da.OPCBROWSETYPE.OPC_BRANCH)
                        oe.IsItem = false;
                    else
                        oe.IsItem = true;

                    //only have one name, so this is either a branch or item
                    string path = null;

                    // path is always null here, so both ItemName and Name get the enumerated
                    // string.
                    if (path == null || path == "")
                    {
                        oe.ItemName = s;
                    }
                    else
                    {
                        LogTrace.WriteInfo("Item path: " + path);
                        oe.ItemName = path;
                    }
                    oe.Name = s;
                    oeList.Add(oe);
                }

            }
            eString.Dispose();
            return oeList.ToArray();
        }


        /// <summary>
        /// Probes whether callbacks work by attaching and then detaching a no-op DataChanged
        /// handler on the Monitor subscription. With no subscription it reports 0x87000012; any
        /// exception produces an error ResourceInfo with the best available code and leaves bAsync
        /// false. A clean probe sets bAsync true, except that while the server is synchronous it
        /// only does so when the success count reaches exactly three.
        /// </summary>
        private void CheckAsync(ref bool bAsync, ref ResourceInfo info)
        {
            if ((object)MonitorSubscription == null)
            {
                bAsync = false;

                ResourceInfo ResInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                ResInfo.Source = this.GetType().Name;
                ResInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                ResInfo.ErrorCode = 0x87000012;
                info = ResInfo;
            }
            else
            {
                try
                {
                    // The handler itself does nothing; only attaching and detaching it matters.
                    Opc.Da.DataChangedEventHandler probeHandler = new Opc.Da.DataChangedEventHandler(
                            delegate (object subscriptionHandle, object requestHandle, Opc.Da.ItemValueResult[] values) { });

                    MonitorSubscription.DataChanged += probeHandler;

                    MonitorSubscription.DataChanged -= probeHandler;
                    iSuccessMonitorCounter++;
                    if (State == ServerState.Synchronous && iSuccessMonitorCounter != 3)
                        return;
                }
                catch (COMException ex)
                {
                    iSuccessMonitorCounter = 0;
                    Debugging.LogTrace.WriteError("Com exception in CheckAsync on Computer: " + Computer.BrowsePath + " Server:" + UserFriendlyName + Environment.NewLine + ex.ToString());

                    ResourceInfo ResInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    ResInfo.Source = this.GetType().Name;
                    ResInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                    ResInfo.ErrorCode = (uint)ex.ErrorCode;
                    info = ResInfo;
                    return;
                }
                catch (ThreadAbortException)
                {
                    // Reached when CheckAsync(int, ...) or StopMonitoring aborts this thread;
                    // after this block the runtime raises the abort again and the thread ends.
                    iSuccessMonitorCounter = 0;
                    LogTrace.WriteInfo("Thread Aborted");
                    return;
                }
                catch (UnauthorizedAccessException ex)
                {
                    iSuccessMonitorCounter = 0;
                    Debugging.LogTrace.WriteError("UnauthorizedAccessException in CheckAsync on Computer: " + Computer.BrowsePath + " Server:" + UserFriendlyName + Environment.NewLine + ex.ToString());

                    ResourceInfo ResInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    ResInfo.Source = this.GetType().Name;
                    ResInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                    ResInfo.ErrorCode = (uint)Marshal.GetHRForException(ex);
                    Debugging.LogTrace.WriteError("HRESULT: " + ResInfo.ErrorCode.ToString());
                    info = ResInfo;
                    return;
                }
                catch (Exception ex)
                {
                    iSuccessMonitorCounter = 0;
                    Debugging.LogTrace.WriteError("Exception in CheckAsync on Computer: " + Computer.BrowsePath + " Server:" + UserFriendlyName + Environment.NewLine + ex.ToString());

                    ResourceInfo ResInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                    ResInfo.Source = this.GetType().Name;
                    ResInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                    ResInfo.ErrorCode = (uint)Marshal.GetHRForLastWin32Error();
                    // 0x80070000 is the Win32-facility HRESULT with a zero error code, meaning no
                    // Win32 error was recorded, so the exception's own HRESULT is used instead.
                    if (ResInfo.ErrorCode == 0x80070000)
                        ResInfo.ErrorCode = (uint)Marshal.GetHRForException(ex);
                    Debugging.LogTrace.WriteError("HRESULT: " + ResInfo.ErrorCode.ToString());
                    info = ResInfo;
                    return;
                }

                bAsync = true;
            }
        }

        /// <summary>
        /// No-argument form used as the thread body in Initialize and StartMonitoring; it runs the
        /// probe and keeps only the yes-or-no answer.
        /// </summary>
        private bool CheckAsync()
        {
            bool bAsync = false;
            ResourceInfo info = null;
            CheckAsync(ref bAsync, ref info);
            return bAsync;
        }

        /// <summary>
        /// Runs the probe on m_AsyncThread with a time limit and reports how long it took. If the
        /// previous probe thread is still alive no new one starts and this call only waits for it;
        /// the values returned are always this call's own captured variables. Each Join waits up to
        /// iTimeout, so that case can take twice as long. On timeout the thread is aborted, info
        /// gets 0x87000006 and ResponseTime equals iTimeout; e.g. with 5000 and a probe taking 120
        /// ms, ResponseTime is about 120.
        /// </summary>
        private bool CheckAsync(int iTimeout, out int ResponseTime, ref ResourceInfo info)
        {
            DateTime checkAsyncStartTime = DateTime.Now;
            bool bAsync = false;
            ResourceInfo localinfo = null;

            if (m_AsyncThread.IsAlive)
            {
                m_AsyncThread.Join(iTimeout);
            }
            else
            {
                // The delegate captures bAsync and localinfo, so the probe writes straight into
                // this call's variables.
                m_AsyncThread = new Thread(new ThreadStart(delegate () { CheckAsync(ref bAsync, ref localinfo); }));
                m_AsyncThread.Start();
            }

            if (!m_AsyncThread.Join(iTimeout))
            {
                m_AsyncThread.Abort();
                ResourceInfo ResInfo = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                ResInfo.Source = this.GetType().Name;
                ResInfo.MessageLevel = Resources.ResourceInfo.Level.Error;
                ResInfo.ErrorCode = 0x87000006;
                info = ResInfo;
                ResponseTime = iTimeout;
            }
            else
            {
                //check async returned in time
                TimeSpan responsetime = DateTime.Now.Subtract(checkAsyncStartTime);
                ResponseTime = (int)responsetime.TotalMilliseconds;
                info = localinfo;
            }
            return bAsync;
        }

        /// <summary>
        /// Starts the synchronous read thread of every subscription except one named Monitor; used
        /// when Monitor drops the server to synchronous mode.
        /// </summary>
        private void StartSyncReadThreads()
        {
            Debugging.LogTrace.WriteMethodLog(true, "StartSyncReadThreads");
            foreach (var sub in Subscriptions)
            {
                if (sub.Value.Name != "Monitor")
                {
                    (sub.Value as OPCSubscription).StartSyncReadThread();
                }
            }
            Debugging.LogTrace.WriteMethodLog(false, "StartSyncReadThreads");
        }

        /// <summary>
        /// Called after State is set to Asynchronous, so AddDataChangedEvent attaches the SDK
        /// callback handler for every subscription.
        /// </summary>
        private void StopSyncStartAsync()
        {
            Debugging.LogTrace.WriteMethodLog(true, "StopSyncStartAsync");
            foreach (var sub in Subscriptions)
            {
                AddDataChangedEvent(sub.Value);
            }
            Debugging.LogTrace.WriteMethodLog(false, "StopSyncStartAsync");
        }

        /// <summary>
        /// Timer callback that checks the server once and schedules the next check. It reads items
        /// whose maximum age has passed, then skips the server call if a callback arrived within
        /// ServerSleepRate while asynchronous. Otherwise it checks server status and, unless
        /// PollServer is on, probes callbacks with ServerRespondRate as limit: success on a
        /// synchronous server switches it to asynchronous, while failure reports new errors, may
        /// send it to Reconnecting, and drops an asynchronous server to synchronous with read
        /// threads. Some outcomes return before the final Change, so no further run is scheduled.
        /// </summary>
        private void Monitor(object oResource)
        {

            OPCServer ec = null;
            // The timer passes this instance as its state, so ec is the same object as this.
            ec = oResource as OPCServer;

            Debugging.LogTrace.WriteMethodLog(true, "Monitoring for the " + UserFriendlyName + " server (" + Computer.UserFriendlyName + "). Automonitor: " + AutoMonitorServer.ToString());
            // CheckMaxAge comes from the base class; any items it returns are read before the
            // health check.
            List<EItem> lCheckAge = CheckMaxAge();
            if (lCheckAge.Count > 0)
                ReadItems(lCheckAge);

            bool bRecentCallback = false;

            try
            {
                // Interpolated verbatim string with {{0}}, so the result holds a literal {0} for
                // the string.Format call below.
                string _sSD = $@"OPC Expert received an update from the server at {{0}}.  We will not make a call to the server at this time.";

                DiagnosticItem sync = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);

                // If the LastCallback item does not exist yet, CreateSystemItems is called for the
                // diagnostics branch type and the item is fetched again.
                if (sync == null)
                    CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);

                //call to the items need to update their new diagnostic names
                sync = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastCallback);
                DateTime _dtLastCallback = DateTime.MinValue;
                // A value that is not a DateTime is replaced with DateTime.MinValue for later
                // runs; this run keeps MinValue, which counts as no recent callback.
                if (sync.Properties.Value is System.DateTime)
                    _dtLastCallback = (DateTime)sync.Properties.Value;
                else
                    sync.ForceWrite(DateTime.MinValue);

             
                ///--------------------------------------------------------------------
                /// Use Case: 
                /// -If the last time this server received a callback is less than the 
                ///  ServerSleepRate -AND- the state is asynchronous, we skip the server call. 
                /// -Meaning the server already has a callback within the ServerSleepRate.
                ///--------------------------------------------------------------------
                if (_dtLastCallback.AddMilliseconds(ServerSleepRate).CompareTo(DateTime.Now) > 0 && ec.State == ServerState.Asynchronous)
                {
                    // Reached when the last callback plus ServerSleepRate is still ahead of now;
                    // e.g. with ServerSleepRate 10000 and a callback 4 seconds ago the deadline is
                    // 6 seconds away, so the server is not called this time.
                    _sSD = string.Format(_sSD, _dtLastCallback.ToLongTimeString());
                    Debugging.LogTrace.WriteInfo(_sSD);
                    bRecentCallback = true;
                }
                else
                {
                    _sSD = (ec.State == ServerState.Asynchronous) ? $@"OPC Expert did not receive an update from {UserFriendlyName} since {_dtLastCallback.ToLongTimeString()}.  OPC Expert will call {UserFriendlyName} to verify its availability." 
                        : $@"We are currently in a synchronous state.  We will make a call to the server to confirm it is still alive and we still are in a synchronous state.";
                    Debugging.LogTrace.WriteInfo(_sSD);
                }
            }
            catch(Exception ex)
            {
                Debugging.LogTrace.WriteError("161113170612 - There was a problem trying to check the last call back time for the server: " + UserFriendlyName + " on the computer: " + Computer.BrowsePath + ". Exception: " + ex.ToString());
            }

            if (!bRecentCallback)
            {
                try
                {
                    // Throws when the server is unreachable or reports failed or suspended; that
                    // lands in the general catch below, which reports the server as killed and
                    // stops monitoring.
                    CheckServerStatus();

                    // With PollServer on, the status check above is the whole test.
                    if (!Options.PollServer)
                    {
                        int iResponseTime = 0;

                        ResourceInfo info = null;


                        // ServerRespondRate is the probe's time limit in milliseconds.
                        if (ec.CheckAsync(ServerRespondRate, out iResponseTime, ref info))
                        {
                            Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + iResponseTime + ":" + ServerRespondRate.ToString());

                            if (ec.State == ServerState.Synchronous)
                            {
                                // State is set first so StopSyncStartAsync, through
                                // AddDataChangedEvent, attaches the SDK callback handlers.
                                ec.State = ServerState.Asynchronous;
                                ec.StopSyncStartAsync();

                                ResourceInfo inf = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                                inf.Source = this.GetType().Name;
                                inf.MessageLevel = Resources.ResourceInfo.Level.Information;
                                inf.ErrorCode = 0x87000000;
                                inf.ComputerName = Computer.UserFriendlyName;
                                inf.Description = UserFriendlyName + " is now getting call backs, connected asynchronously.";
                                inf.Date = DateTime.Now;
                                ResourceInfo.EnqueueIfUnique(inf);
                                SendMessage();
                            }
                        }
                        else
                        {
                            //Check Server Status
                            //Check Computer
                            if (Computer.State == EComputer.ComputerState.ServerArePresent && Computer.IsMonitoring)
                            {
                                // A second status check, only while the computer reports servers
                                // present and is monitored; if it throws, the general catch
                                // handles it.
                                CheckServerStatus();

                            }

                            if (info != null)
                            {
                                // Timeouts are not reported here; they are handled by the state
                                // change below.
                                if (info.ErrorCode != 0x87000006)
                                {
                                    // Each error code is reported once until a different one
                                    // appears.
                                    if (lastmonitorerror != info.ErrorCode)
                                    { //print only once, unless server switches state 
                                        lastmonitorerror = info.ErrorCode;
                                        ec.BState = BaseState.None;
                                        info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                        Debugging.LogTrace.WriteInfo("16090603 - Monitoring errorcode: " + info.ErrorCode.ToString() + ". Stack: " + Environment.StackTrace.ToString());
                                        // MonitorErrorCheck supplies the text for the code and
                                        // takes the oldest queued message off the queue on the
                                        // way.
                                        info.Description = MonitorErrorCheck(info.ErrorCode);
                                        ResourceInfo.EnqueueIfUnique(info);
                                        SendMessage();

                                        // Codes outside ValidMonitorError send the server to
                                        // Reconnecting, and this run returns without re-arming the
                                        // timer.
                                        if (!ValidMonitorError(lastmonitorerror))
                                        {
                                            //Attempt to reconnect if possible...
                                            ec.State = ServerState.Reconnecting;
                                            return;
                                        }
                                    }
                                }
                            }

                            // An asynchronous server that failed the probe drops to synchronous,
                            // but only while the computer still reports servers present; otherwise
                            // the run stops.
                            if (ec.State == ServerState.Asynchronous)
                            {
                                if (Computer.State == EComputer.ComputerState.ServerArePresent)
                                {

                                    ec.State = ServerState.Synchronous;
                                    ec.BState = BaseState.TroubleShooting;
                                    // With an error code the message comes from MonitorErrorCheck;
                                    // without one it is a timeout message built by CheckException.
                                    if (info != null)
                                    {
                                        Debugging.LogTrace.WriteWarning("16090605 - Monitoring flipped states.");
                                        info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                        info.Description = MonitorErrorCheck(info.ErrorCode);
                                        ResourceInfo.EnqueueIfUnique(info);
                                        SendMessage();
                                        Debugging.LogTrace.WriteCSV(info.Description);
                                    }
                                    else
                                    {
                                        ResourceInfo inf = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                                        inf.Source = this.GetType().Name;
                                        inf.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                        Debugging.LogTrace.WriteWarning("16090604 - Monitoring flipped states.");
                                        inf.ErrorCode = 0x87000006;
                                        inf.Description = CheckException(new ExpertException(ServerErrorCode.TimedOut), false);
                                        ResourceInfo.EnqueueIfUnique(inf);
                                        SendMessage();
                                        Debugging.LogTrace.WriteCSV(inf.Description);
                                    }
                                    ec.BState = BaseState.None;

                                    Debugging.LogTrace.WriteWarning("Starting syncreadthreads");
                                    // Synchronous mode relies on each subscription's own read
                                    // thread to fetch data.
                                    ec.StartSyncReadThreads();
                                }
                                else
                                {
                                    // Network loss: logs and returns without re-arming the timer.
                                    Debugging.LogTrace.WriteCSV("The Computer network connection is lost!");
                                    Debugging.LogTrace.WriteMethodLog(false, "Monitoring for the " + UserFriendlyName +
                                        " server (" + Computer.UserFriendlyName + ")");
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    // Interruption and abort end monitoring the same way: log, StopMonitoring and
                    // return. A ThreadAbortException is raised again by the runtime after its
                    // catch block.
                    Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " +
                        UserFriendlyName + ":" + ServerRespondRate.ToString() + ":Server Disconnected");
                    StopMonitoring();
                    return;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " +
                        UserFriendlyName + ":" + ServerRespondRate.ToString() + ":Server Disconnected");
                    StopMonitoring();
                    return;
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " +
                        UserFriendlyName + ":" + ServerRespondRate.ToString() + ":Server Disconnected");
                    // Any other failure, including a throwing status check, is reported and sent
                    // as Killed, the server goes to Reconnecting and monitoring stops.
                    ec.CheckException(new ExpertException(ServerErrorCode.Killed), true);
                    Debugging.LogTrace.WriteError("Caught exception in Server monitoring (" + ServerErrorCode.Killed.ToString() + "): " +
                        Environment.NewLine + "Computer: " + Computer.UserFriendlyName +
                        Environment.NewLine + "Server: " + UserFriendlyName +
                        Environment.NewLine + "Message: " + ex.Message);
                    Debugging.LogTrace.WriteError("CallStack for exception: " + ex.ToString());
                    ec.State = ServerState.Reconnecting;
                    StopMonitoring();
                    return;
                }
            }

            // Schedules the next run after ServerSleepRate; after StopMonitoring the field is null
            // and nothing is scheduled.
            m_monitortimer?.Change(ServerSleepRate, -1);
            Debugging.LogTrace.WriteMethodLog(false, "Monitoring for the " + UserFriendlyName + " server (" + Computer.UserFriendlyName + ")");
        }

        #region Connect
        /// <summary>
        /// Things to do after a server connection.
        /// 
        /// </summary>
        private void DoneConnect()
        {
            // The order matters: CheckUpdateRate sets MaxUpdateRate, which StartMonitoring uses
            // for the Monitor subscription; SetServerShutdownMessage sets State to asynchronous or
            // synchronous, which AddDataChangedEvent checks during resubscription; and Connected
            // becomes true only after resubscription. A rate check or status check failing with a
            // disconnection, or a failed shutdown registration, disconnects the server and marks
            // it Fail.
            Debugging.LogTrace.WriteMethodLog(true, "Done connect");
            //Server appears to be connected to.
            if ((Pointer as Opc.Server).IsConnected)
            {
                //Things we need to do with a reconnect...
                Debugging.LogTrace.WriteInfo("17020211 - Setting result filters");
                (Pointer as Opc.Da.Server).SetResultFilters(63); // all result filters
                Debugging.LogTrace.WriteInfo("17020212 - Done setting result filters");
                //Check for updated server settings property
                CheckForUpdatedMembers();


                //go through the subscriptions and re-check the update rate
                int iTempUpdateRate = 1;
                try
                {
                    Debugging.LogTrace.WriteInfo("16101332 - Entering Check updaterate");
                    // Asking for 1 ms makes the server answer with the fastest rate it allows.
                    CheckUpdateRate(ref iTempUpdateRate);
                    Debugging.LogTrace.WriteInfo("16101333 - Done Check updaterate");
                }
                catch (Exception ex)
                {
                    // A rate-check failure that is not a disconnection is logged and the
                    // connection carries on.
                    Debugging.LogTrace.WriteError("16101334 - Done Check updaterate. Exception: " + ex.Message);
                    //Is it possible that the connection attempt failed?
                    if (CheckForDisconnection(ex))
                    {
                        Disconnect();
                        BState = BaseState.Fail;
                        State = ServerState.Fail;
                        return;
                    }
                }

                //Check for Shutdown Events
                if (!SetServerShutdownMessage())
                {
                    Disconnect();
                    BState = BaseState.Fail;
                    State = ServerState.Fail;
                    return;
                }

                //Auto Monitoring
                if (AutoMonitorServer)
                    StartMonitoring();


                //Get Server Uptime, Set the Server Current Time
                //Function to throw exception if not connected
                try
                {
                    Debugging.LogTrace.WriteInfo("17020213 - CheckServerStatus");
                    // Doubles as the first LastContact stamp; the returned status itself is not
                    // used.
                    Opc.Da.ServerStatus ps = CheckServerStatus();
                    Debugging.LogTrace.WriteInfo("17020214 - Done CheckServerStatus");
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteInfo("17020215 - CheckForDisconnection");
                    if (CheckForDisconnection(ex))
                    {
                        Debugging.LogTrace.WriteInfo("17020216 - Failed CheckForDisconnection");
                        Disconnect();
                        // The queue is cleared so the only message left describes this failure.
                        this.ResourceInfo.Clear();
                        CheckException(ex);
                        BState = BaseState.Fail;
                        State = ServerState.Fail;
                        return;
                    }
                    else
                        Debugging.LogTrace.WriteError("05041601 - There was a problem trying to  get the " + UserFriendlyName + " up time. Exception: " + ex.Message);
                }

                // Subscriptions survive Disconnect, and ResubscribeOnConnect is set there, so a
                // reconnect rebuilds them here.
                if (Subscriptions.Count > 0 && ResubscribeOnConnect)
                {
                    Debugging.LogTrace.WriteImportantInfo("17020217 - ReSubscribeItems");
                    ReSubscribeItems();
                    Debugging.LogTrace.WriteImportantInfo("17020218 - Done ReSubscribeItems");
                }

                Debugging.LogTrace.WriteImportantInfo($"24012604 - Attempting to set {nameof(Connected)} state to {true} and {nameof(CurrentAction)} to {ServerAction.None}");
                // Set only now, so browsing afterwards sees the server as connected and
                // Browse(Resource) does not call Connect again.
                Connected = true;
                CurrentAction = ServerAction.None;
                Debugging.LogTrace.WriteImportantInfo($"24012604 - Finished setting: States are now: {nameof(Connected)}: {Connected} and {nameof(CurrentAction)}: {CurrentAction}");

                if (AppID.ToString().ToLower() == RockwellServerGUID.ToString().ToLower())
                {
                    Debugging.LogTrace.WriteWarning($@"Server is the RockWell RS Linx OPC DA server {RockwellServerGUID.ToString().ToLower()}.  We will attempt to perform a base level browse in order to compensate from a save file load.");
                    Browse();
                }
            }
            else
            {
                Debugging.LogTrace.WriteInfo("18062601 - The connection failed to the server " + UserFriendlyName + " on computer: " + Computer.BrowsePath);
            }

            // The summary counts active items that are not manually polled.
            if (Connected && ActiveItems.Count > 0)
            {
                ResourceInfo info2 = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info2.Source = this.GetType().Name;
                info2.MessageLevel = Resources.ResourceInfo.Level.Information;
                info2.ErrorCode = 0x87000000;
                info2.Description = "Subscribed to " + ActiveItems.Where(i => i.State != EItem.ItemState.ManualPoll).Count().ToString() + " items on " + UserFriendlyName + " server.";
                ResourceInfo.EnqueueIfUnique(info2);
            }

            // Every path that reaches here clears the busy state, including a failed connection.
            BState = BaseState.None;
            Debugging.LogTrace.WriteMethodLog(false, "Done Connect Method");
        }

        /// <summary>
        /// Copies ProgID and AppID from the SDK object and rebuilds the two display names from its
        /// description unless a name already has one of the accepted forms. E.g. description Demo
        /// Server and ProgID Demo.1 give GuiFriendlyName "Demo.1 (Demo Server)" and
        /// UserFriendlyName "Demo Server (Demo.1)", while a name equal to just Demo Server is kept.
        /// </summary>
        private void CheckForUpdatedMembers()
        {
            //Check to see if we have any updated member options
            if (ProgID != (Pointer as Opc.Da.Server).sProgId)
                ProgID = (Pointer as Opc.Da.Server).sProgId;
            if (AppID != (Pointer as Opc.Da.Server).gClsid)
                AppID = (Pointer as Opc.Da.Server).gClsid;
            if (GuiFriendlyName != ProgID + " (" + (Pointer as Opc.Da.Server).Description + ")" && GuiFriendlyName != (Pointer as Opc.Da.Server).Description)
                GuiFriendlyName = ProgID + " (" + (Pointer as Opc.Da.Server).Description + ")";
            if (UserFriendlyName != (Pointer as Opc.Da.Server).Description + " (" + ProgID + ")"
                && UserFriendlyName != (Pointer as Opc.Da.Server).Description)
                UserFriendlyName = (Pointer as Opc.Da.Server).Description + " (" + ProgID + ")";
        }

        /// <summary>
        /// Clears the SDK server's own collection before the base collections.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            if (Pointer != null && Pointer is Opc.Da.Server && (Pointer as Opc.Da.Server).Subscriptions != null)
                (Pointer as Opc.Da.Server).Subscriptions.Clear();
            base.ClearSubscriptions();
        }

        /// <summary>
        /// Fills identity fields from the SDK server's URL. The path, of the form ProgID/{AppID},
        /// is split on '/': the first part is taken as the ProgID and the last part parsed as the
        /// AppID. If the last part is not a GUID, the AppID is looked up by ProgID on the parent's
        /// BrowsePath, and failing that an empty Guid is used. A string Pointer is taken as the
        /// display name instead.
        /// </summary>
        private void SetServerInformation()
        {
            if (Pointer != null && Pointer is Opc.Server)
            {
                Opc.URL URL = (Pointer as Opc.Server).Url;
                ProgID = (URL.Path.Split(new Char[] { '/' })).First();

                string suri = (URL.Path.Split(new Char[] { '/' })).Last();

                try
                {
                    AppID = new Guid(suri);
                }
                catch(Exception)
                {
                    Debugging.LogTrace.WriteError(string.Format("24091203 - Given AppID in OPC server {0} was invalid", (Pointer as Opc.Server).Url));
                    try
                    {
                        AppID = Interfaces.GUIDFromProgID(Parent.BrowsePath, ProgID);
                    }
                    catch (Exception)
                    {
                        AppID = new Guid();
                    }
                }


                // Description falls back from the server's own description to the ProgID and then
                // to the AppID text, and is written back to the SDK object.
                if ((Pointer as Opc.Server).Description != null)
                    Description = (Pointer as Opc.Server).Description;
                else if (ProgID != null)
                    Description = ProgID;
                else
                    Description = AppID.ToString();

                (Pointer as Opc.Server).Description = Description;


                Url = (Pointer as Opc.Server).Url.ToString();
                Uri URLI = new Uri(Url);
                // A localhost URL, compared case-insensitively, is rewritten with this machine's
                // name so the stored URL names the actual computer.
                if (URLI.Host.ToUpper() == "LOCALHOST")
                {
                    UriBuilder ub = new UriBuilder(URLI.Scheme, (string)System.Environment.MachineName, 0, URLI.LocalPath);
                    Url = ub.Uri.ToString();
                }


                // The two display names use opposite orders: UserFriendlyName is description
                // (ProgID), GuiFriendlyName is ProgID (description); without a ProgID both are the
                // description alone.
                this.UserFriendlyName = (ProgID == null) ? Description : Description + " (" + ProgID + ")";
                UserFriendlyName = UserFriendlyName.Trim();
                GuiFriendlyName = (ProgID == null) ? Description : ProgID + " (" + Description + ")";
            }
            else if (Pointer is String)
            {
                UserFriendlyName = Pointer as String;
                Pointer = null;
            }
        }

        /// <summary>
        /// Registers for the server's shutdown event and records whether callbacks work.
        /// </summary>
        private bool SetServerShutdownMessage()
        {
            // Decides between asynchronous and synchronous operation. Poll-only servers are set
            // synchronous at once. Otherwise the shutdown event is registered on a separate thread
            // that this method waits for; success means asynchronous for any server but the
            // BristolServerGUID one, and anything else means synchronous with a callback error
            // message. It returns false when a failed registration is judged a disconnection, or
            // when something else throws, in which case it calls Disconnect itself.
            try
            {
                //need this even if we exit early - creates resourceinfo object.
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = this.GetType().Name;

                if (Options.PollServer)
                {
                    LogTrace.WriteWarning("The " + UserFriendlyName + " server is set to poll only.  The state will be hard coded to synchronous.");
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Connected to \"" + UserFriendlyName + "\", and receiving updates via polling.";
                    ResourceInfo.EnqueueIfUnique(info);

                    State = ServerState.Synchronous;

                    return true;
                }

                uint COMErrorCode = 0x87000000;
                bool bConnect = false;
                Exception _tmpex = null;
                // The delegate captures bConnect, COMErrorCode and _tmpex by reference, so
                // AddShutdownEvent's results are visible here once Join returns.
                Thread temp = new Thread(new ThreadStart(delegate () { AddShutdownEvent(ref bConnect, ref COMErrorCode, ref _tmpex); }));
                temp.Start();
                temp.Join();

                if (_tmpex != null)
                {
                    LogTrace.WriteError("15061121 - Finished adding shutdown event on " + UserFriendlyName + ". COMErrorcode: " + COMErrorCode.ToString() + ". exception: " + _tmpex.Message);
                }
                else
                {
                    LogTrace.WriteInfo("15061121 - Finished adding shutdown event on " + UserFriendlyName + ". No exceptions occurred.");
                }

                // A failed registration only aborts the connection when CheckForDisconnection
                // judges its code a disconnection.
                if (!bConnect && CheckForDisconnection(COMErrorCode))
                {
                    return false;
                }

                if(bConnect && AppID.ToString().ToLower() != BristolServerGUID.ToString().ToLower())
                {
                    State = ServerState.Asynchronous;
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Connected to \"" + UserFriendlyName + "\", and receiving updates (asynchronous callbacks)!";
                }
                else
                {
                    LogTrace.WriteInfo("16090602 - Set server shutdown message. Errorcode: " + COMErrorCode.ToString() + ". bConnect: " + bConnect.ToString() + ". Stack: " + System.Environment.StackTrace.ToString());
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.ErrorCode = COMErrorCode;
                    // E.g. a failed registration with access denied gives the
                    // callback-authentication text from MonitorErrorCheck as a warning.
                    info.Description = MonitorErrorCheck(COMErrorCode);
                    State = ServerState.Synchronous;
                }

                ResourceInfo.EnqueueIfUnique(info);
                return true;

            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An unexpected error occurred attempting to add the " + UserFriendlyName + " shutdown event.\nThe error was: " + ex.ToString());
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Registers ServerShutdown on the SDK server and reports through its ref arguments whether
        /// that worked, the error code and the exception. The COM, access and general failure paths
        /// set the code from the COM error or the HRESULT and return.
        /// </summary>
        private void AddShutdownEvent(ref bool bsuccess, ref uint iErrorCode, ref Exception ex)
        {
            //Add our shutdown events
            try
            {
                LogTrace.WriteInfo("Entered the AddShutdownEvent, Server: " + UserFriendlyName);
                (Pointer as Opc.Da.Server).ServerShutdown += new Opc.ServerShutdownEventHandler(this.ServerShutdown);
            }
            catch (COMException cex)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". COMException: " + cex.ToString());
                LogTrace.WriteError(cex.ToString());
                ex = cex;
                bsuccess = false;
                iErrorCode = (uint)cex.ErrorCode;
                return;
            }
            catch (NullReferenceException nrethrow)
            {
                // Unlike the other handlers this one does not return, so execution reaches the
                // success assignment below with the exception recorded.
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". NullReferenceException: " + nrethrow.ToString());
                ex = nrethrow;
            }
            catch (UnauthorizedAccessException uaeTemp)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". UnauthorizedAccessException: " + uaeTemp.ToString());
                LogTrace.WriteError(uaeTemp.ToString());
                ex = uaeTemp;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(uaeTemp);
                return;
            }
            catch (Exception exThrow)
            {
                LogTrace.WriteError("Failed the AddShutdownEvent, Server: " + UserFriendlyName + ". Exception: " + exThrow.ToString());
                LogTrace.WriteError(exThrow.ToString());
                ex = exThrow;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(exThrow);
                return;
            }

            bsuccess = true;
        }
        #endregion

        #region DeltaV
        /// <summary>
        /// Retrieves item properties one item at a time for the DeltaV OPC server.
        /// </summary>
        /// <param name="ItemIDs"></param>
        /// <returns></returns>
        private Opc.Da.ItemPropertyCollection[] GetDeltaVItemProperties(List<Opc.ItemIdentifier> ItemIDs)
        {
            // Fetches data type, access rights and description for one item at a time, retrying
            // failed results after a 500 ms pause. The loop condition allows six attempts per
            // item, with j running from 0 to 5, so up to 2.5 s of pauses. A disconnection stops
            // retrying for that item. One collection per item is returned, in the order of
            // ItemIDs.
            Debugging.LogTrace.WriteMethodLog(true, "GetDeltaVItemProperties(List<Opc.ItemIdentifier> ItemIDs)");

            List<Opc.Da.ItemPropertyCollection> Collections = new List<Opc.Da.ItemPropertyCollection>();
            Opc.Da.ItemPropertyCollection[] collection = null;

            for (int i = 0; i < ItemIDs.Count; i++)
            {
                int j = 0;

                do
                {
                    LogTrace.WriteInfo("Attempting to grab properties for: " + ItemIDs[i].ItemName);
                    if (j != 0)
                        Thread.Sleep(500);
                    try
                    {
                        collection = (Pointer as Opc.Da.Server).GetProperties(
                                new Opc.ItemIdentifier[] { ItemIDs[i] },
                                new Opc.Da.PropertyID[] { new Opc.Da.PropertyID(Opc.Da.Property.DATATYPE.Code),
                                                            new Opc.Da.PropertyID(Opc.Da.Property.ACCESSRIGHTS.Code),
                                                            new Opc.Da.PropertyID(Opc.Da.Property.DESCRIPTION.Code)},
                        true);
                    }
                    catch (Exception ex)
                    {
                        CheckException(ex);
                        if (CheckForDisconnection(ex))
                        {
                            State = ServerState.Reconnecting;
                            break;
                        }
                    }
                } while (collection[0].ResultID.Failed() && j++ < 5);

                Collections.Add(collection[0]);
            }

            Debugging.LogTrace.WriteInfo("Done grabbing properties for items");

            foreach (Opc.Da.ItemPropertyCollection col in Collections)
            {
                Debugging.LogTrace.WriteInfo("Item name:" + col.ItemName);
                Debugging.LogTrace.WriteInfo("Item result:" + col.ResultID.ToString());
            }

            Debugging.LogTrace.WriteMethodLog(false, "GetDeltaVItemProperties(List<Opc.ItemIdentifier> ItemIDs)");
            return Collections.ToArray();
        }
        #endregion

        #region Misc. Methods

        /// <summary>
        /// Asks the server for its status and treats failed or suspended as a disconnection by
        /// throwing NotConnectedException; other non-running states are only logged. A good answer
        /// stamps LastContact and spreads it to the other diagnostic items of that type. Every
        /// exception is logged and rethrown, which CheckForDisconnection, Monitor and DoneConnect
        /// rely on to detect a lost server.
        /// </summary>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            try
            {
                //No-operation check to see if the server is broken or not.
                Opc.Da.Server f = Pointer as Opc.Da.Server;
                if (f != null)
                {
                    // Exact, case-sensitive ProgID match; these servers get a made-up running
                    // status without any call, and LastContact is not stamped.
                    if (f.sProgId == WoodWardProgID1 || f.sProgId == WoodWardProgID2)
                    {
                        return new Opc.Da.ServerStatus() { ServerState = Opc.Da.serverState.running };
                    }
                }

                Opc.Da.ServerStatus sStatus = (Pointer as Opc.Da.Server).GetStatus();
                if (sStatus.ServerState == Opc.Da.serverState.failed || sStatus.ServerState == Opc.Da.serverState.suspended)
                {
                    Debugging.LogTrace.WriteError($"The checkstatus for server {this.BrowsePath} failed.  The server has indicated it's state is: {sStatus.ServerState}.  Statusinfo: {sStatus.StatusInfo}");
                    throw new Opc.NotConnectedException(sStatus.StatusInfo);
                }
                else if(sStatus.ServerState != Opc.Da.serverState.running)
                {
                    Debugging.LogTrace.WriteError($"The checkstatus for server {this.BrowsePath} returned bad.  The server has indicated it's state is: {sStatus.ServerState}.  Statusinfo: {sStatus.StatusInfo}.  We will remain connected as this may not be an error condition.");
                }

                //put server timestamp into last contact
                DiagnosticItem lastcontact = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                lastcontact?.ForceWrite(DateTime.Now);

                this.UpdateAllDiagnosticItemsOfType(lastcontact);

                return sStatus;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("18042401 - There was an error trying to check the server status on "
                    + UserFriendlyName + ". Exception: " + ex.Message);
                throw ex;
            }
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            // Fetches properties for the OPC items in the list and copies them into the items.
            // Item IDs are resolved first with GetItemID, the DeltaV AppID is served item by item,
            // and any other server gets one batch request for data type, access rights,
            // description and property 50001, plus value and quality when getvalues is true. It
            // returns false only when the batch request throws; other failures are logged and
            // still return true.
            Debugging.LogTrace.WriteMethodLog(true, $"{nameof(GetItemProperties)}: Count= {Items?.Count}");
            List<OPCItem> opcItems = Items.Where(i => i is OPCItem).Cast<OPCItem>().ToList();
            if (opcItems.Count == 0)
                return true;

            List<Opc.ItemIdentifier> ItemIDs = new List<Opc.ItemIdentifier>(Items.Count);
            Opc.Da.ItemPropertyCollection[] ItemProperties = null;

            CurrentAction = ServerAction.GetProperties;

            try
            {
                foreach (OPCItem Ie in opcItems)
                {
                    GetItemID(Ie);
                    ItemIDs.Add(new Opc.ItemIdentifier(Ie.BrowsePath));
                }

                if (AppID.ToString().ToLower() == DeltaV.ToString().ToLower())
                {
                    Debugging.LogTrace.WriteInfo("Server is DeltaV.  Attempting to grab properties for items...");
                    ItemProperties = GetDeltaVItemProperties(ItemIDs);
                }
                else
                {

                    try
                    {
                        // Six slots when values are wanted, four otherwise; indexes 4 and 5 are
                        // filled only in the first case.
                        Opc.Da.PropertyID[] pidrequests = getvalues ? new Opc.Da.PropertyID[6] :
                            new Opc.Da.PropertyID[4];

                        pidrequests[0] = new Opc.Da.PropertyID(Opc.Da.Property.DATATYPE.Code);
                        pidrequests[1] = new Opc.Da.PropertyID(Opc.Da.Property.ACCESSRIGHTS.Code);
                        pidrequests[2] = new Opc.Da.PropertyID(Opc.Da.Property.DESCRIPTION.Code);
                        pidrequests[3] = new Opc.Da.PropertyID(50001); //Engineering Units
                        if (getvalues)
                        {
                            pidrequests[4] = new Opc.Da.PropertyID(Opc.Da.Property.VALUE.Code);
                            pidrequests[5] = new Opc.Da.PropertyID(Opc.Da.Property.QUALITY.Code);
                        }
                        Debugging.LogTrace.WriteInfo("Retrieving properties from server...");
                        ItemProperties = (Pointer as Opc.Da.Server).GetProperties(
                            ItemIDs.ToArray(),
                            pidrequests,
                        true);
                        Debugging.LogTrace.WriteInfo("Finished retrieving properties from server.");
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError("An error occurred attempting to grab properties for items...");
                        Debugging.LogTrace.WriteError(string.Format("Error: {0}", ex));

                        CheckException(ex);
                        if (CheckForDisconnection(ex))
                        {
                            State = ServerState.Reconnecting;
                        }
                        Debugging.LogTrace.WriteMethodLog(false, "GetItemProperties");
                        CurrentAction = ServerAction.None;
                        return false;
                    }
                }

                Debugging.LogTrace.WriteInfo("Going through results...");
                //go through the results
                for (int i = 0; i < ItemProperties.Count(); i++)
                {
                    // Results are matched to opcItems by position, so the server must return one
                    // collection per ID in request order; a failed result sets that item's BState
                    // to Fail.
                    if (ItemProperties[i]?.ResultID.Succeeded() == true)
                    {
                        if (ItemProperties[i].Count > 0)
                        {
                            Debugging.LogTrace.WriteInfo("Successfully grabbed properties with a count of: " + ItemProperties[i].Count.ToString());
                            Debugging.LogTrace.WriteInfo("Successfully grabbed properties for: " + ItemProperties[i].ItemPath);

                            opcItems[i].SetProperties(ItemProperties[i]);
                        }
                        else
                        {
                            Debugging.LogTrace.WriteInfo($"18101502 - The properties coming through GetItemProperties were empty. For Item: {UserFriendlyName}");
                        }
                        // Success, even with no properties returned, clears the item's BState.
                        opcItems[i].BState = Resource.BaseState.None;
                    }
                    else
                    {
                        Debugging.LogTrace.WriteError(string.Concat("getproperties failed for item:", ItemProperties[i].ItemName));
                        Debugging.LogTrace.WriteError(string.Concat("Error in Decimal:", ItemProperties[i].ResultID.Code.ToString()));
                        opcItems[i].BState = Resource.BaseState.Fail;
                    }
                }
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("18062504 - There was an exception while trying to read item properties on server: " + UserFriendlyName +
                    " exception: " + e.Message);
            }

            Debugging.LogTrace.WriteMethodLog(false, "GetItemProperties");
            CurrentAction = ServerAction.None;
            return true;
        }

        /// <summary>
        /// Server-side validation happens only for an unvalidated item on a DA 2.0 SDK server whose
        /// AppID is not DeltaV; every other case returns true. A disconnected server throws.
        /// </summary>
        public bool Validate(OPCItem item)
        {
            if (!Connected) throw new ExpertException(ServerErrorCode.NotConnected);

            if (!item.Properties.Validated)
            {
                if ((Pointer as Opc.Server).iServer is OpcCom.Da20.Server)
                {
                    if (!(AppID.ToString().ToLower() == DeltaV.ToString().ToLower()))
                    {
                        return ((Pointer as Opc.Server).iServer as OpcCom.Da20.Server).ElementisValid(item.BrowsePath);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Batch form: on a DA 2.0 SDK server that is not DeltaV each item's BrowsePath is checked;
        /// otherwise a one-element list holding true is returned. Unlike the single form it does
        /// not look at Validated.
        /// </summary>
        public List<bool> Validate(List<OPCItem> items)
        {
            if (!Connected) throw new ExpertException(ServerErrorCode.NotConnected);

            if (!(AppID.ToString().ToLower() == DeltaV.ToString().ToLower()))
            {
                if ((Pointer as Opc.Server).iServer is OpcCom.Da20.Server)
                {
                    return ((Pointer as Opc.Server).iServer as OpcCom.Da20.Server).ElementisValid(items.Select(i => i.BrowsePath).ToList());
                }
            }
            return new List<bool> { true };
        }
        #endregion Misc. Methods

        public override List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            // Write verification is not supported, so the flag makes every write throw.
            if (VerifyOnWrite)
                throw new NotImplementedException(nameof(VerifyOnWrite));

            List<Opc.Da.ItemValue> lItemValues = new List<Opc.Da.ItemValue>();

            // OPC items become SDK write values; every other item is treated as a diagnostic item
            // and written directly.
            for (int i = 0; i < itemcontainers.Count; i++)
            {
                if (itemcontainers[i].Item is OPCItem)
                {
                    Opc.Da.ItemValue iv = new Opc.Da.ItemValue((itemcontainers[i].Item as OPCItem).BrowsePath);
                    iv.Value = itemcontainers[i].Value;
                    iv.QualitySpecified = itemcontainers[i].QualitySpecified;
                    // Quality, timestamp and their Specified flags come from the container, so the
                    // server only receives a quality or timestamp the caller marked as specified.
                    iv.Quality = new Opc.Da.Quality((short)itemcontainers[i].GetQuality());
                    iv.TimestampSpecified = itemcontainers[i].SourceTimestampSpecified;
                    iv.Timestamp = itemcontainers[i].SourceTimeStamp;

                    Debugging.LogTrace.WriteInfo($@"Writing value {iv.Value} type:{(iv.Value)?.GetType().Name} to item: {iv.ItemName}");
                    // The container rides along as ClientHandle so each result can update its own
                    // container.
                    iv.ClientHandle = itemcontainers[i];
                    lItemValues.Add(iv);
                }
                else
                {
                    ///handle diagnostic items here:
                    (itemcontainers[i].Item as DiagnosticItem).Write(itemcontainers[i].Value);
                }
            }


            // With nothing for the server, the containers come back with whatever status they
            // already had.
            if (lItemValues.Count == 0)
                return itemcontainers;

            Opc.IdentifiedResult[] res = null;

            try
            {
                res = (Pointer as Opc.Da.Server).Write(lItemValues.ToArray());
            }
            catch (Exception ex)
            {
                // A failed call marks every container Bad, including diagnostic items already
                // written above.
                CheckException(ex);

                foreach (ItemContainer itemcontainer in itemcontainers)
                {
                    itemcontainer.StatusCode = Opc.Ua.StatusCodes.Bad;
                }

                return itemcontainers;
            }

            // A failed result is reported on its item, the server's diagnostic text, if any,
            // replaces the description of the item's front message, and the status starts from
            // 0x80000000 with SetFlagBits applied using the result code.
            foreach (Opc.IdentifiedResult ir in res)
            {
                if (!ir.ResultID.Succeeded())
                {
                    Debugging.LogTrace.WriteError($@"Writing value failed for item {ir?.ItemName} resultid:{ir.ResultID}");

                    (ir.ClientHandle as ItemContainer).Item.CheckException(new ResultIDException(ir.ResultID));
                    //Addition for getting more detail in the diagnosticinfo opc ua struct
                    if (!String.IsNullOrEmpty(ir.DiagnosticInfo))
                        (ir.ClientHandle as ItemContainer).Item.ResourceInfo.Peek().Description = ir.DiagnosticInfo;

                    (ir.ClientHandle as ItemContainer).StatusCode = new Opc.Ua.StatusCode(0x80000000);
                    (ir.ClientHandle as ItemContainer).StatusCode.SetFlagBits((uint)ir.ResultID.Code);
                }
                else
                {
                    (ir.ClientHandle as ItemContainer).StatusCode = Opc.Ua.StatusCodes.Good;
                    (ir.ClientHandle as ItemContainer).StatusCode.SetFlagBits((uint)0U | 0x80 | 0x40);
                }
            }

            if (State != ServerState.Reconnecting && State != ServerState.None)
            {
                DiagnosticItem lastcontact = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.LastContact);
                lastcontact?.ForceWrite(DateTime.Now);
            }

            return itemcontainers;
        }

        /// <summary>
        /// We're not currently using this.
        /// </summary>
        /// <returns></returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            //we don't need a schema, since we're overriding how we serialize
            return null;
        }

        /// <summary>
        /// This call should only be called after an object has been instantiated when
        /// the user is deserializing the server.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            //read attributes
            String sAlias = reader.GetAttribute("Alias");
            // Reads the server attributes. WaitAfterConnection and ReconnectFailtoAdd must be
            // present: Int32.Parse and Boolean.Parse throw on a missing (null) attribute, so a
            // file lacking either fails to load.
            String sURL = reader.GetAttribute("URL");
            String sfriendlyname = reader.GetAttribute("Name");
            iConnectionWaitTime = Int32.Parse(reader.GetAttribute("WaitAfterConnection"));
            bReconnectFailtoAdd = Boolean.Parse(reader.GetAttribute("ReconnectFailtoAdd"));
            Alias = sAlias;

            // A fresh SDK server is built from the stored URL and Initialize derives ProgID, AppID
            // and names from it; the stored name then overrides the derived one.
            Opc.URL tempurl = new Opc.URL(sURL);
            Opc.Da.Server psTemp = new Opc.Da.Server(new OpcCom.Factory(), tempurl);
            Pointer = psTemp;
            Initialize();
            //Server must have been created to grab this info, override
            UserFriendlyName = sfriendlyname;
            // Description is the name up to its first '(', trimmed; e.g. "Demo Server (Demo.1)"
            // gives Demo Server.
            Description = UserFriendlyName.Split(new char[] { '(' }).First().Trim();

            //serialized server without children?
            if (reader.IsEmptyElement) { return; }
            reader.ReadStartElement();
            reader.MoveToContent();


            if (reader.LocalName == "Branch")
            {
                while (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "Branch")
                {
                    // Any Branch child stops loading with NotImplementedException, so only items
                    // can be stored under a server.
                    throw new NotImplementedException("Deserializing of OPC Branches are not supported at this time.  Remove the branches from the XML file.");
                }
            }

            if (reader.LocalName == "Item" || reader.LocalName == "DiagnosticItem")
            {
                // Consumes consecutive elements whose name ends in Item, starting from an Item or
                // DiagnosticItem element.
                while (reader.MoveToContent() == System.Xml.XmlNodeType.Element && (reader.LocalName.EndsWith("Item")))
                {
                    //read the item header
                    EItem eitem;
                    if (reader.LocalName == "DiagnosticItem")
                        eitem = new DiagnosticItem();
                    else
                        eitem = new OPCItem();

                    System.Xml.Serialization.XmlSerializer xmlsItem = new XmlSerializer(eitem.GetType());
                    eitem = xmlsItem.Deserialize(reader) as EItem;

                    if (eitem is DiagnosticItem)
                    {
                        // A stored diagnostic item is not kept as read: the server's existing
                        // diagnostic item of the same type takes its alias and is used instead.
                        DiagnosticItem di = GetDiagnosticItem((eitem as DiagnosticItem).DiagnosticType);
                        di.Alias = eitem.Alias;
                        eitem = di;
                    }
                    else
                    {
                        // OPC items are attached to this server and get this server's directory
                        // path plus their own name.
                        eitem.Server = this;
                        eitem.Parent = this;
                        eitem.DirectoryPath.AddRange(this.DirectoryPath);
                        eitem.DirectoryPath.Add(new BrowseObject(GetType(), eitem.UserFriendlyName));
                    }

                    Items.Add(eitem.GetItemIdentifier(), eitem);

                    reader.ReadStartElement();
                }
            }
        }

        /// <summary>
        /// Writes the server's attributes, branches and items.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            //Write Attributes
            writer.WriteAttributeString("Type", GetType().Name);
            // Writes the attributes ReadXml reads back, plus Type, ProgID and GUID, which ReadXml
            // does not read because the URL already carries ProgID and AppID.
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            writer.WriteAttributeString("GUID", AppID.ToString());
            writer.WriteAttributeString("WaitAfterConnection", iConnectionWaitTime.ToString());
            writer.WriteAttributeString("ReconnectFailtoAdd", bReconnectFailtoAdd.ToString());


            //Write Branches
            System.Xml.Serialization.XmlSerializer xmlser = null;

            //write content
            foreach (KeyValuePair<String, EBranch> kvp in Branches)
            {
                // Diagnostic and virtual branches are skipped; every other branch is written with
                // a serializer for its runtime type.
                if (kvp.Value is DiagnosticBranch || kvp.Value is VirtualBranch)
                {
                    continue;
                }
                xmlser = new XmlSerializer(kvp.Value.GetType());
                xmlser.Serialize(writer, kvp.Value);
            }

            //write items
            foreach (KeyValuePair<String, EItem> kvp in Items)
            {
                // Every item is written, including diagnostic items, which ReadXml maps back onto
                // the server's own diagnostic items.
                xmlser = new XmlSerializer(kvp.Value.GetType());
                xmlser.Serialize(writer, kvp.Value);
            }
        }
    }
}
