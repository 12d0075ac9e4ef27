/*
 * Wraps one OPC Historical Data Access server for the resource tree. The wrapper's Server object
 * lives in Pointer, and the code browses, subscribes, reads history and watches the connection's
 * health. Connect builds that Server from a URL made of the computer, the ProgID and the class ID.
 * DoneConnect then hooks the shutdown event, sets the server state, resubscribes stored
 * subscriptions and can start monitoring. Monitor runs on ServerThread against a cloned connection
 * held in ServerCopy and moves the main server between the Asynchronous, Synchronous and
 * Reconnecting states. CheckException and MonitorErrorCheck turn HRESULT codes into repair text
 * queued on ResourceInfo, and the history reads page through the historian in chunks bounded by
 * its MaxReturnValues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using OpcRcw.Da;
using OpcRcw.Comn;
using Opc;
using OpcCom;
using Opc.Hda;
using Attribute = Opc.Hda.Attribute;
using Server = Opc.Hda.Server;
using Debugging;
using System.ComponentModel;
using Resources.Extensions;

namespace Resources
{
    #region Contracts

    [Serializable]
    public partial class HDAServer : EServer, IHistorical
    {

        #region Private Variables

        /// <summary>
        /// Trend whose presence is the only thing CheckAsync tests; Monitor sets it on the
        /// ServerCopy instance, so on the monitored instance it usually stays null.
        /// </summary>
        [NonSerialized]
        private Trend MonitorSubscription;

        /// <summary>
        /// Second HDAServer wrapping a clone of Pointer, built and connected by Monitor so status
        /// polling runs on its own connection; Monitor sets it back to null when it leaves
        /// normally.
        /// </summary>
        [NonSerialized]
        private HDAServer ServerCopy = null;

        /// <summary>
        /// Worker thread that runs the CheckAsync(ref bool) probe; CheckAsync(int, out int)
        /// replaces it with a fresh thread whenever it is not alive, because a finished or
        /// unstarted Thread cannot be started again.
        /// </summary>
        [NonSerialized]
        private Thread m_AsyncThread;
        /// <summary>
        /// Loop flag for Monitor: StartMonitoring sets it before starting ServerThread, and
        /// StopMonitoring clears it so the loop ends after its current sleep.
        /// </summary>
        private bool ThreadRunning;

        /// <summary>
        /// Proxy passed into ConnectData on every connection attempt in Connect and FastConnect; it
        /// starts as null.
        /// </summary>
        [NonSerialized]
        private WebProxy m_proxy = null;

        /// <summary>
        /// Element count handed to every Browse and BrowseNext call on m_browser.
        /// </summary>
        private int m_maxElements = 0;

        /// <summary>
        /// Browser over the HDA address space, created either by Browse(Server, BrowseFilter[])
        /// with filters or lazily without filters by Browse(HDABranch, BrowseElement).
        /// </summary>
        [NonSerialized]
        private Opc.Hda.IBrowser m_browser = null;

        /// <summary>
        /// Continuation point shared by the Browse overloads: while it is non-null the next call
        /// continues with BrowseNext instead of starting a new Browse, whatever branch is passed.
        /// </summary>
        private Opc.IBrowsePosition position = null;

        /// <summary>
        /// Holds the last non-empty batch of names read by BrowseForChildType; the empty batch that
        /// ends the loop is never stored here.
        /// </summary>
        string[] LastNames;

        #endregion

        #region Constructor

        /// <summary>
        /// Uses a subscribe rate of 1000, a monitor rate of 500 and a reconnect time of 10, passed
        /// on to the base class by the full constructor.
        /// </summary>
        public HDAServer(Resource parent, object pointer) : this(parent, pointer, 1000, 500, 10)
        {
        }

        /// <summary>
        /// Reads identity from pointer, builds BrowsePath and DirectoryPath beneath the parent, and
        /// prepares the probe thread without starting it.
        /// </summary>
        public HDAServer(Resource parent, object pointer, int iSubscribeRate, int iMonitorRate, int iReconnectTime) : base(parent, pointer, iSubscribeRate, iMonitorRate, iReconnectTime)
        {
            // This must run before BrowsePath is built, because UserFriendlyName comes from the
            // Server's Description and ProgID, or from the pointer itself when it is a string.
            if (pointer != null)
                SetServerInformation();
            BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;

            // Copies the parent's path entries first, then appends one entry for this server keyed
            // by its runtime type and ProgID, so the path reads from the root down to this server.
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), ProgID));
            // This thread is only created here. Because an unstarted thread is not alive, the
            // first CheckAsync(int, out int) call takes the else branch and replaces it with a
            // started one.
            m_AsyncThread = new Thread(delegate ()
            {
                CheckAsync();
            });
            // With MaxUpdateRate at 1, CheckUpdateRate accepts any rate above 1 at once without
            // contacting the server.
            MaxUpdateRate = 1;
        }
        #endregion

        #region CheckUpdateRate
        /// <summary>
        /// Returns true at once when rate is above a MaxUpdateRate that is neither -1 nor 0.
        /// Otherwise it subscribes a test Trend to prove the server takes subscriptions, adjusts
        /// MaxUpdateRate and returns true; failures are reported through CheckException and
        /// rethrown.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            //Accept the rate right away if it is greater than the MaxUpdateRate
            //and the maxupdaterate is not negative (Ticks are only positive)
            int currentRate = rate;
            bool result = false;
            ISubscription subscription = null;

            // Example: with MaxUpdateRate 1, rate 500 passes here; rate 1, or any rate while
            // MaxUpdateRate is 0 or -1, falls through to the test subscription.
            if (rate > MaxUpdateRate && MaxUpdateRate != -1 && MaxUpdateRate != 0)
            {
                return true;
            }

            try
            {
                LogTrace.WriteInfo("Checking update rate for the update rate of: " + rate);

                DateTime[] m_startTimes = new DateTime[1];
                m_startTimes[0] = System.DateTime.Now;

                ItemIdentifier[] m_items = new ItemIdentifier[1];
                m_items[0] = new ItemIdentifier("Raw Data 1");

                // The test Trend starts at the current time and holds one item. Its callbacks go
                // to OnDataChanged with the Trend itself as the request handle, which is what that
                // handler casts back.
                Trend m_trend = new Trend(Pointer as Server);
                m_trend.StartTime = new Time(System.DateTime.Now);
                m_trend.AddItem(new ItemIdentifier("Sample Data/Raw Data 1"));
                m_trend.Subscribe(m_trend, new DataUpdateEventHandler(OnDataChanged));

                result = true;

                if (rate > currentRate)
                {
                    MaxUpdateRate = rate;
                }
                // Example: with MaxUpdateRate 0 and rate 250, the "== 0" test is true and
                // MaxUpdateRate becomes 250. With MaxUpdateRate 300 and rate 250, 250 >= 300 is
                // false, so MaxUpdateRate becomes 250 as well.
                if (!(rate >= MaxUpdateRate && MaxUpdateRate != -1) || MaxUpdateRate == 0)
                {

                    MaxUpdateRate = rate;
                }
            }
            catch (Exception e)
            {
                // The exception is turned into a queued message without calling SendMessage, then
                // passed on to the caller.
                CheckException(e, false);
                throw e;
            }
            return result;
        }


        /// <summary>
        /// Callback for Trend subscriptions. When the request handle is a Trend in playback and
        /// every returned collection is empty, playback is cancelled; any exception in here is
        /// swallowed so the callback never throws back into the OPC layer.
        /// </summary>
        public void OnDataChanged(IRequest request, ItemValueCollection[] results)
        {
            try
            {

                if (results != null)
                {
                    // The handle is whatever object was passed as the handle to Subscribe;
                    // CheckUpdateRate passes the Trend itself, so this cast recovers it.
                    Trend t = (request.Handle) as Trend;

                    if (t != null)
                    {

                        if (t.PlaybackActive)
                        {
                            // Starts as true and flips to false on the first collection holding at
                            // least one value, so one non-empty item is enough to keep playback
                            // running.
                            bool cancel = true;
                            foreach (ItemValueCollection ivc in results)
                            {
                                if (ivc.Count > 0)
                                {
                                    cancel = false;
                                    break;
                                }
                            }

                            if (cancel)
                            {
                                t.PlaybackCancel();
                                return;
                            }
                        }
                    }
                }
            }

            catch (Exception e)
            {
            }
        }
        #endregion
        #region Disconnect
        /// <summary>
        /// Disconnect from the OPC server
        /// </summary>
        public override void Disconnect()
        {
            // Each state is handled differently. Disconnected, Fail, None and Reconnecting only
            // change flags and make no COM calls. Any other (connected) state tears down the
            // trends, stops monitoring, disconnects the Server and replaces Pointer with a clone
            // of it.
            LogTrace.WriteInfo("Attempting to disconnect the " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");

            // Cleared before any state branch, so every path through this method leaves
            // reconnection switched off.
            IsReconnecting = false;

            if (_State == ServerState.Disconnected)
            {
                Connected = false;
            }
            else if (_State == ServerState.Fail || _State == ServerState.None)
            {
                _State = ServerState.Disconnected;
                Connected = false;
            }
            else if (_State == ServerState.Reconnecting)
            {
                Connected = false;
                _State = ServerState.Disconnected;
            }
            else
            {
                // Holds a clone of Pointer taken before disconnecting; it is assigned back to
                // Pointer afterwards, so later code works on the clone rather than the
                // disconnected object.
                object s = null;


                try
                {

                    LogTrace.WriteInfo("Removing shutdown event...");

                    if (Pointer != null)
                    {

                        // Every trend on the Server is unsubscribed, emptied of items and deleted.
                        // A failure anywhere in this block is logged once and the teardown of the
                        // remaining trends is skipped.
                        foreach (Trend t in (Pointer as Server).Trends)
                        {
                            t.SubscribeCancel();
                            foreach (Opc.Hda.Item i in t.Items)
                                t.RemoveItem(i);

                            t.Delete();
                        }
                    }
                    LogTrace.WriteInfo("Shutdown event removed");
                }
                catch (Exception xa)
                {
                    LogTrace.WriteError("Error occurred removing shutdown event");
                }

                // The state is set before StopMonitoring, which waits up to one second for the
                // monitor thread and can interrupt it.
                State = ServerState.Disconnected;

                // Stop Monitoring the Server
                StopMonitoring();

                try
                {
                    // An early return here skips the message below and leaves Connected unchanged.
                    if (Pointer == null)
                        return;

                    // The clone is taken before Disconnect so it still carries the connection
                    // settings; errors from Disconnect itself are only logged by the inner catch.
                    s = (Pointer as Opc.Server).Clone();
                    try
                    {
                        LogTrace.WriteInfo("Calling disconnect on Server Pointer on the  " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                        (Pointer as Server).Disconnect();
                        LogTrace.WriteInfo("Successfully disconnected  " + UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                    }
                    catch (Exception sc)
                    {
                        LogTrace.WriteError("An error occurred in the base class disconnecting the server." + System.Environment.NewLine + "The windows error is:" + System.Environment.NewLine + sc.ToString());
                    }
                }
                catch (Exception errorCode)
                {
                    LogTrace.WriteError("An error occurred disconnecting the server." + System.Environment.NewLine +
                                        "The windows error is:" + System.Environment.NewLine +
                                        errorCode.ToString());
                }

                Pointer = (Opc.Server)s;

                // An informational message queued on ResourceInfo; the error code constant is the
                // same one used for the other informational messages in this class.
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                info.ErrorCode = 2264924160;
                info.DestinationComputerName = null;
                info.Description = "Disconnected from " + UserFriendlyName + " successfully.";
                info.Date = DateTime.Now;
                this.ResourceInfo.EnqueueIfUnique(info);

                Connected = false;
            }
        }

        #endregion

        #region Browse
        /// <summary>
        /// The rLevel argument is not used: this always browses from the root of Pointer with no
        /// filters, and returns every item and branch gathered so far.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            return (Browse((Pointer as Server), null));
        }

        /// <summary>
        /// Pages through the children of branch with m_browser until the continuation point runs
        /// out. New items are added to Items and new branches to Branches, keyed by their
        /// identifiers. A browse error or a null page ends the loop quietly.
        /// </summary>
        public void Browse(HDAServer parent, Opc.Hda.BrowseElement branch)
        {
            Opc.Hda.BrowseElement[] children = null;

            do
            {
                try
                {
                    // The shared position decides between starting a new browse and continuing an
                    // earlier one; BrowseNext advances it by ref and sets it to null when nothing
                    // remains.
                    if (position == null)
                    {
                        children = m_browser.Browse(branch, m_maxElements, out position);
                    }
                    else
                    {
                        children = m_browser.BrowseNext(m_maxElements, ref position);
                    }
                }
                catch (Exception exception)
                {
                    // error browsing the children.
                    break;
                }

                // A null page ends the loop even if position is still set; the block after the
                // loop then disposes it.
                if (children == null)
                {
                    break;
                }
                LogTrace.WriteInfo("Browse returned " + children.Count().ToString() + " children.");
                foreach (Opc.Hda.BrowseElement child in children)
                {
                    LogTrace.WriteInfo("element: " + child.Name + " is item: " + child.IsItem.ToString());

                    if (child.IsItem)
                    {
                        // The existence check keeps a repeated browse from adding a second entry
                        // under the same key, which a keyed Add would refuse.
                        if (!ItemExists(child.ItemName))
                        {
                            HDAItem item  = new HDAItem(this,child);
                            Items.Add(item.GetItemIdentifier(),item);
                        }
                        // HasItems is set whether the item was new or already known.
                        HasItems = true;
                        continue;

                    }
                    else
                    {
                        // Branches get the same existence check as items, keyed by the branch's
                        // ItemName.
                        if (!BranchExists(child.ItemName))
                        {
                            HDABranch hdaB = new HDABranch(this, child);
                            Branches.Add(hdaB.GetIdentifier(), hdaB);
                        }
                    }
                }
            }
            while (position != null);

            // After a normal end position is already null; this only matters after a break, and it
            // disposes the leftover continuation so the next browse starts from the top.
            if (position != null)
            {
                position.Dispose();
                position = null;
            }
        }
        /// <summary>
        /// Browses the children beneath the given branch of the OPC server.
        /// </summary>
        /// <returns>The branches and items found beneath the branch, or null on a failure.</returns>
        public Opc.Hda.BrowseElement[] Browse(HDABranch parent, Opc.Hda.BrowseElement branch)
        {
            // branch must not be null, because its Name is read before the try block. This
            // overload returns only one page per call and leaves any continuation in position for
            // the next call.
            LogTrace.WriteInfo("Entering the Server browse method.  Browsing " + branch.Name);
            Opc.Hda.BrowseElement[] children = null;

            try
            {
                // Created lazily without filters; the per-filter results are discarded.
                if (m_browser == null)
                {
                    m_browser = (Pointer as Server).CreateBrowser(null, out ResultID[] results);
                }

                if (position == null)
                {
                    children = m_browser.Browse(branch, m_maxElements, out position);
                }
                else
                {
                    children = m_browser.BrowseNext(m_maxElements, ref position);
                }
            }
            catch (Exception exception)
            {
                // error browsing the children.
            }


            // Null when the browse failed, since the catch above swallows the error.
            return children;
        }


        /// <summary>
        /// Connects on demand and gives back an empty list if that fails. It then recreates
        /// m_browser with filters, browses from the root into Items and Branches, and returns both
        /// collections; any other failure moves the server to Reconnecting.
        /// </summary>
        public List<Resource> Browse(Server server, BrowseFilter[] filters)
        {
            if (!Connected)
                Connect();
            if (!Connected)
                return new List<Resource>();

            try
            {
                // A null Pointer raises ArgumentNullException, and the outer catch below reports
                // it and switches the state to Reconnecting.
                if (Pointer == null)
                    throw new ArgumentNullException("server");

                if (server == null)
                    server = Pointer as Opc.Hda.Server;

                try
                {
                    ResultID[] results = null;
                    // If creating the browser throws, the previous m_browser stays in use; when it
                    // is null, the browse call below fails inside its own try and simply stops.
                    m_browser = server.CreateBrowser(filters, out results);
                }
                catch (Exception e)
                {
                    //Ignore this exception, because there are servers where this will throw errors
                }
                Browse(this, null);
            }
            catch (Exception e)
            {
                CheckException(e, false);
                State = ServerState.Reconnecting;
            }

            // The result holds every item, then every branch, collected so far, not only those
            // found by this call.
            List<Resource> ReturnList = new List<Resource>();
            ReturnList.AddRange(Items.Values.Cast<Resource>());
            ReturnList.AddRange(Branches.Values.Cast<Resource>());

            return ReturnList;
        }


        #endregion
        #region SubscribeToItems

        /// <summary>
        /// Puts each item into a subscription named after the update rate, attaches the data-change
        /// handler to new subscriptions, adds and enables the item, then records item states and
        /// rates, adds the items to ActiveItems and queues a summary message. It returns false for
        /// an empty list or when no subscription could be obtained.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool sync = false;

            // Works on a copy so the caller's list is never changed by this method.
            List<EItem> items = new List<EItem>();

            foreach (var rItem in rItems)
            {
                items.Add(rItem);
            }

            List<EItem> itemsToRemove = new List<EItem>();
            bool m_bExists = false;
            foreach (var itemToRemove in itemsToRemove)
                items.Remove(itemToRemove);

            // An empty list returns false before any message is queued.
            if (items.Count == 0)
                return false;

            foreach (var item in items)
            {
                // An item that already has a subscription makes that subscription's rate the rate
                // used from here on, and the new value is written back to the caller through the
                // ref parameter.
                if ((item as HDAItem).Subscription != null)
                    iUpdateRate = (item as HDAItem).Subscription.UpdateRate;

                // The rate as text is the lookup name; for example, a rate of 1000 gives the name
                // "1000".
                string sName = iUpdateRate.ToString();

                ISubscription sub = AddSubscription(sName, true, ref iUpdateRate, ref m_bExists);

                // A null subscription returns false at once; items handled earlier in the loop
                // stay subscribed.
                if (sub == null)
                    return false;


                SubscribeRate = iUpdateRate;


                if (!m_bExists)
                    AddDataChangedEvent(sub, sync);


                // Each item is added and enabled on its own, so an item is never enabled before it
                // belongs to the subscription.
                sub.AddItems(new List<EItem> { item });
                sub.EnableItems(new List<EItem> { item }, true);
            }

            foreach (var item in items)
            {
                // The item state copies the server state at the end of the loop, so every item
                // gets the same state.
                if (State == ServerState.Asynchronous)
                    item.State = EItem.ItemState.Asynchronous;
                else
                    item.State = EItem.ItemState.Synchronous;

                item.Properties.UpdateRate = iUpdateRate;
            }

            try
            {
                // Except leaves out items already active, so nothing is added twice. The add is
                // tried once more if the first attempt hits an InvalidOperationException, such as
                // a collection changed while it was being enumerated.
                ActiveItems.AddRange(items.Except(ActiveItems));
            }
            catch (InvalidOperationException exp)
            {
                ActiveItems.AddRange(items.Except(ActiveItems));
            }

            //Send the user a balloon tip to notify them the connection has been established
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            // A single item gets a message naming it; several items get one message giving their
            // count. Both read the server and computer names from the first item.
            if (items.Count() == 1)
            {
                info.ComputerName = items[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 2264924160;
                    info.Description = "Subscribed to \"" + items[0].UserFriendlyName + "\" from " + items[0].Server.UserFriendlyName + " on " + items[0].Server.Computer.UserFriendlyName +
                                       ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == ServerState.Synchronous)
                {
                    // In the Synchronous state the message is a warning with its own error code,
                    // telling the user that callbacks are not arriving.
                    info.ErrorCode = 2264924164;
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe to item \"" + items[0].UserFriendlyName + "\" from \"" + items[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine +
                                       " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }
            else
            {
                info.ComputerName = items[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;

                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 2264924160;
                    info.Description = "Subscribed " + items.Count().ToString() + " items from " + items[0].Server.UserFriendlyName + " on " + items[0].Server.Computer.UserFriendlyName +
                                       ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe " + items.Count().ToString() + " items from \"" + items[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine +
                                       " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }

                info.Date = DateTime.Now;
            }


            if (info.Description != "")
            {
                this.ResourceInfo.EnqueueIfUnique(info);
            }

            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");

            return true;
        }
        #endregion
        #region RemoveSubscription

        /// <summary>
        /// Only local bookkeeping: the subscription is removed from Subscriptions by name, and
        /// ActiveItems is rebuilt without its items. Nothing is sent to the server and no handler
        /// is detached; errors are logged.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {

            try
            {

                ISubscription s;

                Subscriptions.TryRemove(Subscription.Name, out s);

                List<Resources.EItem> removeItems = new List<EItem>();
                // Rebuilding the list with Except drops every active item that belongs to the
                // removed subscription.
                ActiveItems = ActiveItems.Except(Subscription.Items.AsEnumerable<EItem>()).ToList();
            }
            catch (Exception exception)
            {
                LogTrace.WriteError("2013093002 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + exception.Message);

            }
        }

        #endregion 
        #region Connect

        /// <summary>
        /// Ensures Pointer is an HDA Server, drops any existing connection, makes one connection
        /// attempt with null credentials, and always finishes in DoneConnect, which sets the
        /// resulting state from IsConnected.
        /// </summary>
        public override void Connect()
        {
            LogTrace.WriteInfo("Entering connect");
            LogTrace.WriteInfo("ProgID: " + ProgID);
            LogTrace.WriteInfo("GUID: " + AppID.ToString("B"));


            if (Pointer == null)
            {
                LogTrace.WriteInfo("03251601 - Pointer is null. Creating it now.");
                URL server = new URL("opchda://" + (Computer.IsLocal ? Computer.BrowsePath : Computer.UserFriendlyName) + "/" + ProgID + "/" + AppID.ToString("B"));
                Server p = new Server(new OpcCom.Factory(), server);
                p.sProgId = ProgID;
                p.gClsid = AppID;
                p.Description = UserFriendlyName;
                Pointer = p;

            }

            // A Pointer of another type, such as the string name SetServerInformation accepts, is
            // replaced by a new HDA Server built the same way.
            if (!(Pointer is Server))
            {
                LogTrace.WriteError("03251602 - Pointer is null. Creating it now.");
                URL server = new URL("opchda://" + (Computer.IsLocal ? Computer.BrowsePath : Computer.UserFriendlyName) + "/" + ProgID + "/" + AppID.ToString("B"));
                Server p = new Server(new OpcCom.Factory(), server);
                p.sProgId = ProgID;
                p.gClsid = AppID;
                p.Description = UserFriendlyName;
                Pointer = p;
            }

            try
            {
                // An existing connection is closed first so the connection below starts clean;
                // errors here are only reported.
                if ((Pointer as Server).IsConnected)
                {
                    (Pointer as Server).Disconnect();
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }

            try
            {
                NetworkCredential credentials = null;

                // credentials starts as null and is never changed, so the body runs once: it
                // breaks on success, or it reports the exception and the while test ends the loop.
                do
                {

                    try
                    {

                        LogTrace.WriteInfo("Connect to " + UserFriendlyName);

                        (Pointer as Server).Connect(new ConnectData(credentials, m_proxy));


                        break;
                    }
                    catch (Exception e)
                    {

                        CheckException(e, false);
                    }
                } while (credentials != null);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }

            // Runs whether or not the connection succeeded.
            DoneConnect();
        }

        /// <summary>
        /// Always builds a new Server and makes one connection attempt. It skips DoneConnect, so
        /// there is no shutdown hook, no resubscription and no monitoring. On success it only sets
        /// the state to Asynchronous and Connected to true; on failure the state is left as it was.
        /// </summary>
        public void FastConnect()
        {
            LogTrace.WriteInfo("Entering connect");
            LogTrace.WriteInfo("ProgID: " + ProgID);
            LogTrace.WriteInfo("GUID: " + AppID.ToString("B"));

            LogTrace.WriteInfo("03251601 - Pointer is null. Creating it now.");
            URL server = new URL("opchda://" + (Computer.IsLocal ? Computer.BrowsePath : Computer.UserFriendlyName) + "/" + ProgID + "/" + AppID.ToString("B"));
            Server p = new Server(new OpcCom.Factory(), server);
            p.sProgId = ProgID;
            p.gClsid = AppID;
            p.Description = UserFriendlyName;
            Pointer = p;

            try
            {
                if ((Pointer as Server).IsConnected)
                {
                    (Pointer as Server).Disconnect();
                }
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }

            try
            {
                NetworkCredential credentials = null;

                do
                {

                    try
                    {

                        LogTrace.WriteInfo("Connect to " + UserFriendlyName);

                        (Pointer as Server).Connect(new ConnectData(credentials, m_proxy));
                        LogTrace.WriteInfo("Returned from connect call to " + UserFriendlyName);

                        // IsConnected is checked again because Connect can return without throwing
                        // and still leave the Server unconnected.
                        if ((Pointer as Server).IsConnected)
                            LogTrace.WriteInfo("Connected to " + UserFriendlyName);
                        else
                            LogTrace.WriteInfo("Failed to connected to " + UserFriendlyName);
                        break;
                    }
                    catch (Exception e)
                    {

                        CheckException(e, false);
                    }
                } while (credentials != null);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }

            if ((Pointer as Server).IsConnected)
            {
                _State = ServerState.Asynchronous;
                Connected = true;
            }
        }

        #endregion
        #region StartMonitoring
        /// <summary>
        /// Starts the background thread to monitor the server health
        /// 
        /// This will start the monitoring thread which will watch the OPC server and 
        /// log an error when one has disconnected.
        /// 
        /// This function also makes a seperate OPC connection to the server.
        /// </summary>

        public override bool StartMonitoring()
        {
            // Every branch ends by starting Monitor on a new ServerThread with this instance as
            // its argument; a thread that is still alive is stopped first. ThreadRunning is set
            // before Start so Monitor's loop sees true on its first check.
            LogTrace.WriteInfo("Starting Monitoring for the " + UserFriendlyName + " server");
            try
            {
                if (ServerThread == null)
                {
                    ServerThread = new Thread(Monitor);
                    ThreadRunning = true;
                    ServerThread.Start(this);
                }
                else if (ServerThread != null && ServerThread.IsAlive == false)
                {
                    // Sometimes the thread lingers after a disconnected event, so let's make sure
                    // the server thread is gone.
                    ServerThread = new Thread(Monitor);
                    ThreadRunning = true;
                    ServerThread.Start(this);
                }
                else
                {
                    LogTrace.WriteError("16070801 this is a problem stopping the server monitoring");
                    StopMonitoring();
                    ServerThread = new Thread(Monitor);
                    ThreadRunning = true;
                    ServerThread.Start(this);
                }
            }
            catch (Exception e)
            {
                // If the thread could not be created or started, IsMonitoring is cleared and false
                // is returned.
                IsMonitoring = false;

                LogTrace.WriteError("An error occurred starting the monitoring of the " + UserFriendlyName + " server.  The error was: " + Environment.NewLine + e.ToString());
                return false;
            }
            IsMonitoring = true;

            LogTrace.WriteInfo("Finished starting monitoring for the " + UserFriendlyName + " server");
            return true;

        }

        #endregion

        #region StopMonitoring
        public override bool StopMonitoring()
        {
            LogTrace.WriteInfo("Shutting down the monitoring of "
                                + UserFriendlyName
                                + " server from the " + Computer.UserFriendlyName + " computer...");

            // Cleared first, so Monitor's loop ends after its current sleep.
            ThreadRunning = false;


            if (ServerThread != null && ServerThread.IsAlive)
            {
                // Waits up to 1000 ms. If the thread is still running, Interrupt raises
                // ThreadInterruptedException at its next blocking call, such as the Thread.Sleep
                // in Monitor, whose catch breaks out of the loop. ServerThread is set to null only
                // in this timeout case.
                if (!ServerThread.Join(1000))
                {
                    LogTrace.WriteError("Waited 1 seconds to stop monitoring thread on the "
                                        + UserFriendlyName
                                        + " server from the " + Computer.UserFriendlyName + " computer");

                    LogTrace.WriteError("Aborting thread...");
                    ServerThread.Interrupt();
                    ServerThread = null;
                }
            }


            // HealthChecker is stopped whether or not a monitor thread was running, and the method
            // always returns true.
            if (HealthChecker != null)
                HealthChecker.Stop();

            IsMonitoring = false;

            LogTrace.WriteInfo("Monitoring has been successfully stopped on the "
                               + UserFriendlyName
                               + " server from the " + Computer.UserFriendlyName + " computer");
            return true;


        }
        #endregion

        #region CheckAsync
        /// <summary>
        /// Runs the probe synchronously on the calling thread; it is the body given to the first,
        /// never-started m_AsyncThread.
        /// </summary>
        private bool CheckAsync()
        {
            if (MonitorSubscription == null)
                return false;

            bool Async = false;
            CheckAsync(ref Async);
            return Async;
        }

        /// <summary>
        /// Runs the probe on m_AsyncThread and waits up to iTimeout ms. It returns whether the
        /// probe reported async support, and gives back in ResponseTime the elapsed milliseconds,
        /// or iTimeout on a timeout.
        /// </summary>
        private bool CheckAsync(int iTimeout, out int ResponseTime)
        {
            DateTime m_start = DateTime.Now;
            bool bAsync = false;

            //If the thread is currently busy, wait for it to be finished before 
            //attempting to create another.
            if (m_AsyncThread.IsAlive)
            {
                // If an earlier probe is still running, this waits for it with no time limit and
                // starts no new probe. bAsync then keeps its initial false, so the call reports no
                // async support.
                m_AsyncThread.Join();
            }
            else
            {
                m_AsyncThread = new Thread(delegate ()
                {
                    // bAsync is captured by the lambda; the worker thread writes it, and it is
                    // read only after the Join below.
                    CheckAsync(ref bAsync);
                });
                m_AsyncThread.Start();
            }

            // On timeout, an error with its own code is queued on this instance. Monitor calls
            // this on ServerCopy and later takes that queued entry from ServerCopy.ResourceInfo.
            if (!m_AsyncThread.Join(iTimeout))
            {
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Error;
                info.ErrorCode = 2264924166;

                this.ResourceInfo.EnqueueIfUnique(info);

                ResponseTime = iTimeout;
            }
            else
            {
                // Example: a probe started at 12:00:00.000 that joins at 12:00:00.120 gives a
                // ResponseTime of 120.
                TimeSpan d = DateTime.Now.Subtract(m_start);
                ResponseTime = (int)d.TotalMilliseconds;
            }
            return bAsync;
        }

        /// <summary>
        /// Checks whether the monitor subscription is available.
        /// </summary>
        /// <param name="bAsync">Set to true when the monitor subscription exists.</param>
        private void CheckAsync(ref bool bAsync)
        {
            if (MonitorSubscription == null)
            {
                bAsync = false;
                return;
            }
            bAsync = true;

        }
        #endregion 

        #region StartSyncReadThreads
        /// <summary>
        /// Starts all subscription synchronouse reading thread
        ///
        /// When the OPC server fails to deliver asynchronous data updates, this function 
        /// is invoked to start a background thread to read the items.
        /// </summary>
        private void StartSyncReadThreads()
        {
            // Starts one synchronous read thread per subscription, skipping the one named
            // "Monitor" and any with no items; each subscription is cast to HDASubscription to do
            // so.
            foreach (ISubscription sub in Subscriptions.Values)
            {
                ISubscription s = sub as ISubscription;
                if (s.Name == "Monitor" || s.Items.Count() <= 0)
                    continue;

                // Start a sync read thread for each subscription
                (s as HDASubscription).StartSyncReadThread();
            }
        }
        #endregion


        private void AsyncCallBack(IRequest req, ItemValueCollection[] results)
        {
            // Only writes a fixed trace line.
            LogTrace.WriteInfo("gfgsdfg");
        }

        /// <summary>
        /// Background loop started by StartMonitoring. It clones the main connection into
        /// ServerCopy, connects it, attaches MonitorSubscription, then polls status and the async
        /// probe every ServerSleepRate. Two exits skip the cleanup at the end: a status failure
        /// sets the server to Reconnecting and returns, and losing the computer returns early. An
        /// interrupt breaks to the cleanup.
        /// </summary>
        private void Monitor(object oResource)
        {

            // oResource is the instance passed to Thread.Start by StartMonitoring, which is this
            // same object; state changes go through ref_server.
            HDAServer ref_server = null;
            ref_server = oResource as HDAServer;
            uint iHresult = 0;
            bool bMonitoring = true;


            LogTrace.WriteInfo("Monitoring for the " + UserFriendlyName + " server has started");

            // A copy left over from an earlier run is disconnected first. A copy with no Pointer,
            // or one whose disconnect throws, is simply dropped.
            if (ServerCopy != null)
            {
                LogTrace.WriteInfo("Disconnecting old monitoring connection for the " + UserFriendlyName + " server");
                try
                {
                    if (ServerCopy.Pointer != null)
                    {
                        (ServerCopy.Pointer as Opc.Server).Disconnect();
                    }
                    else
                        ServerCopy = null;
                }
                catch
                {
                    ServerCopy = null;
                }
            }

            //Create a new connection to that server here.   

            try
            {
                // The constructor runs SetServerInformation on the cloned Server, so the copy
                // carries the same names. If Pointer cannot be cloned, monitoring ends here with
                // ThreadRunning cleared.
                ServerCopy = new HDAServer(ref_server.Parent, (ref_server.Pointer as Opc.Server).Clone());
            }
            catch (Exception exp)
            {
                LogTrace.WriteError("An exception occurred starting the monitoring for the \"" + ref_server.UserFriendlyName + "\" server.  The error is: " + exp.ToString());
                ref_server.ThreadRunning = false;
                return;
            }

            try
            {
                // The copy starts in the main server's state; the loop below keeps the two in step
                // on every transition.
                ServerCopy.State = ref_server.State;

                LogTrace.WriteInfo("Establishing new connection for monitoring on the " + UserFriendlyName + " server");
                (ServerCopy.Pointer as Opc.Server).Connect();
                LogTrace.WriteInfo("Finished establishing new connection for monitoring on the " + UserFriendlyName + " server");
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught exception, and currently in server.cs MonitorServer method. ServerCopy : "
                                             + Environment.NewLine + Environment.NewLine +
                                             ref_server.ToString() + "Exception : "
                                             + Environment.NewLine + Environment.NewLine +
                                             e.ToString());


                ref_server.CheckException(e, false);
                // A failed monitoring connection moves the main server to Reconnecting and skips
                // the polling loop, but the cleanup at the end still runs.
                ref_server.State = ServerState.Reconnecting;
                bMonitoring = false;
            }

            // Create a monitoring subscription   
            if (bMonitoring)
            {
                try
                {
                    LogTrace.WriteInfo("Creating subscription for monitoring on the " + UserFriendlyName + " server");
                    // The Trend is built on the main connection's Pointer, not on the copy's. Its
                    // existence alone is what CheckAsync tests.
                    ServerCopy.MonitorSubscription = new Trend(Pointer as Server);

                    LogTrace.WriteInfo("Finished creating subscription for monitoring on the " + UserFriendlyName + " server");
                }
                catch (System.Exception e)
                {
                    // If the Trend cannot be created, both connections are disconnected before the
                    // state is set to Reconnecting.
                    if (ref_server != null)
                        ref_server.Disconnect();
                    if (ServerCopy != null)
                        ServerCopy.Disconnect();

                    ref_server.CheckException(e, false);
                    ref_server.State = ServerState.Reconnecting;
                    bMonitoring = false;
                }
            }

            if (bMonitoring && ServerCopy.MonitorSubscription != null)
            {
                while (ref_server.ThreadRunning)
                {
                    try
                    {
                        (ServerCopy.Pointer as Server).GetStatus();
                        int iTimeout = 0;
                        //Check for Asynchronous capability
                        if (ServerCopy.CheckAsync(ServerRespondRate, out iTimeout))
                        {
                            //Switch back
                            if (ref_server.State == ServerState.Synchronous)
                            {
                                ref_server.State = ServerState.Asynchronous;
                                ServerCopy.State = ServerState.Asynchronous;
                                ref_server.StopSyncStartAsync();

                                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                                info.Source = GetType().Name;
                                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                                info.ErrorCode = 2264924160;
                                info.ComputerName = Computer.UserFriendlyName;
                                info.Description = UserFriendlyName + " is now getting call backs, connected asynchronously.";
                                info.Date = DateTime.Now;
                                this.ResourceInfo.EnqueueIfUnique(info);

                                SendMessage();
                                LogTrace.WriteCSV(info.Description);
                            }
                        }
                        else
                        {
                            // One CSV line per failed probe, in the form time:computer-
                            // server:responseTime: with a trailing colon.
                            LogTrace.WriteCSV(DateTime.Now.ToString()+":"+Computer.UserFriendlyName +"- "+ UserFriendlyName + ":" + iTimeout.ToString() + ":");
                            if (ref_server.State == ServerState.Asynchronous)
                            {

                                // The Asynchronous-to-Synchronous switch happens only while the
                                // computer reports its servers as present; otherwise the thread
                                // logs the lost network and returns without the cleanup at the
                                // end.
                                if (this.Computer.State == EComputer.ComputerState.ServerArePresent)
                                {
                                    (ref_server.Pointer as Server).GetStatus();
                                    ServerCopy.State = ServerState.Synchronous;
                                    ref_server.State = ServerState.Synchronous;

                                    // BState is TroubleShooting only while the warning is built,
                                    // then goes back to None before the sync read threads start.
                                    ref_server.BState = BaseState.TroubleShooting;

                                    // The copy's first queued entry, such as the probe timeout, is
                                    // moved to the main server with MonitorErrorCheck text. That
                                    // call also dequeues from this instance's own queue when it
                                    // has entries.
                                    if (ServerCopy.ResourceInfo.Count > 0)
                                    {
                                        ResourceInfo info = ServerCopy.ResourceInfo.Dequeue();
                                        info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                        info.Description = MonitorErrorCheck(info.ErrorCode);
                                        ref_server.ResourceInfo.EnqueueIfUnique(info);
                                        SendMessage();
                                        LogTrace.WriteCSV(info.Description);
                                    }
                                    else
                                    {
                                        // With nothing queued on the copy, a warning with no code
                                        // or description is queued instead.
                                        ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                                        info.Source = GetType().Name;
                                        info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                        ref_server.ResourceInfo.EnqueueIfUnique(info);
                                        SendMessage();
                                        LogTrace.WriteCSV(info.Description);
                                    }

                                    ref_server.BState = BaseState.None;
                                    // Starts polling reads for every subscription with items, now
                                    // that callbacks are treated as not arriving.
                                    ref_server.StartSyncReadThreads();
                                }
                                else
                                {
                                    LogTrace.WriteCSV("The Computer network connection is lost!");
                                    return;
                                }
                            }
                            else
                            {
                                // Already Synchronous: a new error code from the copy is reported
                                // only when it differs from the last one reported, and the
                                // probe-timeout code is ignored. For example, codes A, A, B lead
                                // to messages for A and B once each.
                                if (ServerCopy.ResourceInfo.Count > 0)
                                {
                                    ResourceInfo info = ServerCopy.ResourceInfo.Dequeue();
                                    if (info.ErrorCode != 2264924166)
                                    {

                                        if (iHresult != info.ErrorCode)
                                        {
                                            iHresult = info.ErrorCode;

                                            //Reset this to none so we can transition back to warning
                                            ref_server.BState = BaseState.None;
                                            info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                                            info.Description = MonitorErrorCheck(info.ErrorCode);
                                            ref_server.ResourceInfo.EnqueueIfUnique(info);
                                            ref_server.SendMessage();
                                        }
                                    }
                                }
                            }
                        }

                        // Paces the loop; StopMonitoring's Interrupt lands here when the thread
                        // does not finish within a second.
                        Thread.Sleep(ServerSleepRate);
                    }
                    catch (ThreadInterruptedException)
                    {
                        LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate.ToString()
                             +":Server Disconnected");
                        break;
                    }
                    catch (System.Exception e)
                    {
                        LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate.ToString()
                             + ":Server Disconnected");

                        // Any other failure is reported as a killed server with a message sent.
                        // Both connections are disconnected and the method returns without the
                        // cleanup at the end.
                        ref_server.CheckException(new ExpertException(ServerErrorCode.Killed), true);

                        ref_server.Disconnect();
                        ServerCopy.Disconnect();
                        ref_server.State = ServerState.Reconnecting;

                        return;
                    }
                }
            }

            // Cleanup after a normal exit; each step ignores its own failure so the copy is always
            // released.
            try
            {
                (ServerCopy.Pointer as Server).Trends.Remove(MonitorSubscription);
            }
            catch
            {

            }

            try
            {
                (ServerCopy.Pointer as Opc.Server).Disconnect();
            }
            catch
            {

            }

            // Dropping the copy makes the next Monitor run build a fresh one.
            ServerCopy = null;
            LogTrace.WriteInfo("Leaving monitoring for the " + UserFriendlyName + " server");
            LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + ServerRespondRate.ToString()
                +":Leaving monitoring for the "+UserFriendlyName+" server");
        }



        /// <summary>
        /// Always returns a new empty list; this class makes no reads here.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            List<ItemContainer> updates = new List<ItemContainer>();


            return updates;
        }

        #region AddSubscription

        /// <summary>
        /// Returns the subscription whose name and rate both match, setting bExists to true, or
        /// creates one over a new Trend named "Trend " plus the current count. For example, with 2
        /// subscriptions the new one is "Trend 2". bExists is only ever set to true, so callers
        /// must pass false.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            HDASubscription sub = null;
            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            try
            {
                // Every match is visited, so the last matching subscription wins if several share
                // a name and rate.
                foreach (HDASubscription s in Subscriptions.Values)
                    if (s.Name == sName && s.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        sub = s;
                    }

                if (!bExists)
                {
                    try
                    {
                        // A failure creating the Trend is only logged; sub stays null and null is
                        // returned.
                        Trend subscription = new Trend(Pointer as Server);
                        sub = new HDASubscription(this, subscription, "Trend " + Subscriptions.Count.ToString(), iUpdateRate);
                    }
                    catch (Exception exp)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + exp.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the loop fails, for example when a stored subscription is not an
                // HDASubscription; that error is reported and null returned.
                CheckException(e, false);
                return null;
            }

            //We don't want to add a second entry to the dictionary, because the key is the name of the subscription,
            //so they will conflict.  We don't need a second one anyways, because it's redundant because we can just
            //set the enabled value to true/false on a single subscription.
            if (!bExists && sub != null)
            {
                Subscriptions.TryAdd(sub.Name, sub);
            }

            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");
            return sub;
        }
        #endregion
        #region CheckException

        /// <summary>
        /// Builds an error message from the innermost exception's code. Known codes get tailored
        /// text and are queued, and SendMessage is called when bSendMessage is true. Access denied
        /// and unknown codes return the base class text at once, and this method queues nothing for
        /// them.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in server.cs CheckException method. Exception : "
                                                 + Environment.NewLine + Environment.NewLine +
                                                 e.ToString());

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;

            // Unwraps to the innermost exception, so a wrapper around a COMException is judged by
            // the COMException's code.
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            if (e is Opc.ResultIDException)
            {
                info.ErrorCode = (uint)(e as Opc.ResultIDException).Result.Code;
            }
            else
            {
                // The signed HRESULT is cast to uint. For example, -2147024891 becomes 2147942405,
                // which is 0x80070005, so hex case labels can match negative HRESULTs.
                info.ErrorCode = (uint)Marshal.GetHRForException(e);
            }

            bool bUseDefault = false;
            switch (info.ErrorCode)
            {
                // Marks the server TroubleShooting while port 135 is probed, then Fail. iBatTest
                // ends as 0 when the port answers or a non-socket error occurs, 1 when the
                // connection is refused (socket error 10061), and 2 otherwise. Only 2 picks the
                // network-loss text.
                case 0x87000003:
                    {
                        BState = BaseState.TroubleShooting;
                        info.Description = string.Format("Lost connection with " + UserFriendlyName + " on " + Computer.UserFriendlyName + " unexpectedly.");

                        int iBatTest = 0;
                        try
                        {
                            bool ValidPort = Computer.CheckPort(135);
                            if (ValidPort)
                            {
                                iBatTest = 0;
                            }
                            else
                            {
                                iBatTest = 2;
                            }
                        }
                        catch (Exception check)
                        {
                            if (check is System.Net.Sockets.SocketException)
                            {
                                if ((check as System.Net.Sockets.SocketException).ErrorCode == 10061)
                                {
                                    iBatTest = 1; //Probably a rebooting device
                                }
                                else
                                {
                                    iBatTest = 2;
                                }
                            }
                        }

                        if (iBatTest == 2)
                        {
                            info.Description += string.Format(Environment.NewLine + "Cause: The network connection was lost between " + System.Environment.MachineName + " (This Computer) and {0}", Computer.UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: Repair the network connection.  In the meantime, OPC Expert will automatically attempt an OPC server reconnection.");
                        }
                        else
                        {
                            info.Description += string.Format(Environment.NewLine + "Cause: This is likely due to any of the following:");
                            info.Description += string.Format(Environment.NewLine + "\t- The OPC server was suddenly terminated (maybe through Windows Task Manager), or");
                            info.Description += string.Format(Environment.NewLine + "\t- The " + UserFriendlyName + " server unexpectedly crashed");
                            // Manual shutdown is listed as a possible cause only when the server
                            // was running synchronously.
                            if (State == ServerState.Synchronous)
                            {
                                info.Description += string.Format(", or");
                                info.Description += string.Format(Environment.NewLine + "\t- The " + UserFriendlyName + " server was manually shutdown");
                            }
                            info.Description += string.Format(Environment.NewLine + "Suggested action: OPC Expert will automatically attempt an OPC server reconnection.");
                        }

                        BState = BaseState.Fail;
                        break;
                    }


                // Appends rather than assigns, and names the computer from info.ComputerName.
                case 0x87000004:
                    // No communication callback (asynchronous connection)
                    info.Description += "Problem: Asynchronous callbacks (data updates) from " + info.ComputerName + " are not reaching this computer.";


                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Possible cause: A network appliance (such as an external firewall or NAT) is blocking communication from ";
                    info.Description += UserFriendlyName + " on " + info.ComputerName + ".";
                    info.Description += "This stops " + info.ComputerName + " from updating this computer with new data changes.";

                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested action: Deactivate the firewall and ensure to disable NAT.";
                    break;

                case 0x87000005:
                    info.Description = string.Format("Encountered an error while querying {0} on {1}.", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine + "OPC Expert error: 12092601");
                    info.Description += string.Format(Environment.NewLine + "Cause: The OPC server was unable accept \"Result Filter\".  Therefore, this OPC server is not compliant with OPC DA specifications.");
                    info.Description += string.Format(Environment.NewLine + "Suggested action: Contact your vendor to find out the reason SetResultFilters failed.");
                    break;

                case 0x87000006:
                    info.Description = "Problem: OPC Expert lost asynchronous communication with the " + info.ServerName + " on the " + UserFriendlyName + " computer.";


                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Cause: OPC Expert is currently troubleshooting the cause of the callback error.";

                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.";
                    break;

                // The text is the exception message followed by whatever
                // Computer.CheckEssentialOpcFeatures returns.
                case 0x8700000B:
                    info.Description += e.Message;
                    info.Description += Computer.CheckEssentialOpcFeatures();
                    break;

                // ACCOUNT DISABLED
                case 0x80070533:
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

                case 0x80070776:
                    info.Description += Environment.NewLine + string.Format("OPC Expert was able to connect to {0}, and could start {1}, but could not complete the connection.", Computer.UserFriendlyName, UserFriendlyName);
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Cause: This is likely because the following separates {0} from this computer:", UserFriendlyName);
                    info.Description += Environment.NewLine + string.Format("\t- NAT (Network Address Translation) with \"aggressive\" filtering");
                    info.Description += Environment.NewLine + string.Format("\t- The Internet");
                    info.Description += Environment.NewLine;
                    info.Description += Environment.NewLine + string.Format("Suggested actions:");
                    info.Description += Environment.NewLine + string.Format("\t- Connect this computer to {0} using a VPN", UserFriendlyName);
                    info.Description += Environment.NewLine + string.Format("\t- Remove the NAT appliance (in general, OPC/DCOM can work through NAT)");
                    break;

                // SERVER UNAVAILABLE / CALL FAILED
                case 0x800706BA:
                case 0x800706BE:
                    info.Description += string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Cause: A firewall is blocking communication between OPC Expert and the computer called \"{0}\".", Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.");
                    break;

                // The exception message is used as the description on its own.
                case 0x80131515:
                    info.Description = e.Message;
                    break;

                // SERVER EXECUTION FAILURE
                case 0x80080005:
                    // One specific ProgID gets an extra possible cause about timing out in demo
                    // mode ahead of the usual permission causes.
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

                // ACCESS DENIED
                case 0x80070005:
                    // Returns the base class text at once, so this code is never queued or sent
                    // from here.
                    info.Description += base.CheckException(e, false);
                    return info.Description;

                // CLASS NOT REGISTERED
                case 0x80040154:
                    // For a local computer whose OPC interfaces check out, the AppID is compared
                    // as lowercase text with one OPCServer entry, so the case of the GUID text
                    // does not matter; a match gets its own text.
                    if (Computer.IsLocal)
                    {
                        if (Computer.CheckOPCInterfaces())
                        {
                            if (AppID.ToString().ToLower() == OPCServer.DeltaV.ToString().ToLower())
                            {
                                info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start the DeltaV OPC server.", UserFriendlyName);
                                info.Description += string.Format(Environment.NewLine + "Cause: This is likely because \"OPC Remote\" is not properly installed on {0}.", UserFriendlyName);
                                info.Description += string.Format(Environment.NewLine + "Suggested action: Install OPC Remote (located in the DeltaV installation discs) on {0} (this computer).", UserFriendlyName);
                            }
                            else
                            {
                                info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                                info.Description += string.Format(Environment.NewLine + "Cause: This is likely because the OPC DLLs are not properly installed on {0}.", Computer.UserFriendlyName);
                                info.Description += string.Format(Environment.NewLine + "Suggested action: OPC Expert can repair this problem using the following procedure:");
                                info.Description += string.Format(Environment.NewLine + "\t- In OPC Expert, select the (Tools | Options) menu");
                                info.Description += string.Format(Environment.NewLine + "\t- In the Options dialog box, select the \"General\" tab");
                                info.Description += string.Format(Environment.NewLine + "\t- Check the \"Enable essential OPC features\" checkbox");
                                info.Description += string.Format(Environment.NewLine + "\t- If \"Enable essential OPC Features\" is already checked, uncheck and check it again.");
                                info.Description += string.Format(Environment.NewLine + "\t- Click OK");
                            }
                        }
                        else
                        {
                            info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Cause:Essential OPC features on {0} are not configured.", Computer.UserFriendlyName);
                            info.Description += string.Format(Environment.NewLine + "Suggested action: OPC Expert can repair this problem using the following procedure:");

                            if (!Computer.IsLocal)
                            {
                                info.Description += string.Format(Environment.NewLine + "\t- Run OPC Expert on the " + Computer.UserFriendlyName + " computer");
                            }
                            info.Description += string.Format(Environment.NewLine + "\t- In OPC Expert, select the (Tools | Options) menu");
                            info.Description += string.Format(Environment.NewLine + "\t- In the Options dialog box, select the \"General\" tab");
                            info.Description += string.Format(Environment.NewLine + "\t- Check the \"Enable essential OPC features\" checkbox");
                            info.Description += string.Format(Environment.NewLine + "\t- If \"Enable essential OPC Features\" is already checked, uncheck and check it again.");
                            info.Description += string.Format(Environment.NewLine + "\t- Click OK");
                        }
                    }
                    else
                    {
                        info.Description = string.Format("OPC Expert was able to connect to {0}, but could not start {1}.", Computer.UserFriendlyName, UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "Cause:Essential OPC features on {0} are not configured.", Computer.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "Suggested action: OPC Expert can repair this problem using the following procedure:");

                        // Computer.IsLocal is false in this branch, so the step to run on the
                        // remote computer is always included.
                        if (!Computer.IsLocal)
                        {
                            info.Description += string.Format(Environment.NewLine + "\t- Run OPC Expert on the " + Computer.UserFriendlyName + " computer");
                        }
                        info.Description += string.Format(Environment.NewLine + "\t- In OPC Expert, select the (Tools | Options) menu");
                        info.Description += string.Format(Environment.NewLine + "\t- In the Options dialog box, select the \"General\" tab");
                        info.Description += string.Format(Environment.NewLine + "\t- Check the \"Enable essential OPC features\" checkbox");
                        info.Description += string.Format(Environment.NewLine + "\t- If \"Enable essential OPC Features\" is already checked, uncheck and check it again.");
                        info.Description += string.Format(Environment.NewLine + "\t- Click OK");
                    }
                    break;

                // OPC SERVER DIDN'T HAVE CALLBACK INTERFACE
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

                // CANNOT CONNECT
                case 0x80040202:
                    // The cause text depends on whether this computer uses simple file sharing.
                    if (EComputer.SimpleFileSharingEnabled())
                    {
                        info.Description += Environment.NewLine + "Cause: This computer is using \"Simple File Sharing\"";
                        info.Description += Environment.NewLine + "";
                        info.Description += Environment.NewLine + "Suggested action: Disable \"Simple File Sharing\" on this computer";
                    }
                    else
                    {
                        info.Description += Environment.NewLine + "Possible causes: This is usually caused by user authentication problems";
                        info.Description += Environment.NewLine + "";
                        info.Description += Environment.NewLine + "Suggested action: ensure the OPC server's user account on " + info.ComputerName + " exists on this computer:";
                        info.Description += Environment.NewLine + "\t- User accounts must have exactly the same name and password";
                        info.Description += Environment.NewLine + "\t- User account is not disabled (or otherwise prevented from working properly) on this computer";
                    }
                    break;

                // CLASS NOT LICENSED
                case 0x80040112:
                    // Only ProgIDs containing the checked substring get the licence text; all
                    // others fall through to the default handling.
                    if (ProgID.ToLower().Contains("rslinx"))
                    {
                        info.Description = string.Format("Problem: OPC Expert could not establish a proper connection with RSLinx");
                        info.Description += string.Format("Remote OPC Server (RSLinx Remote OPC Server).");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your copy of RSLinx does");
                        info.Description += string.Format(" not have the proper license key from Rockwell.  Note: The OPC server is");
                        info.Description += string.Format(" installed properly.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your Rockwell representative to receive your");
                        info.Description += string.Format(" license key.");
                    }
                    else
                    {
                        bUseDefault = true;
                    }
                    break;

                case 0xE0000001:
                    // The ProgID is compared case-insensitively; any other ProgID falls through to
                    // the default handling.
                    if (ProgID.ToLower() == "MCS.OPCServer.3".ToLower())
                    {
                        info.Description = string.Format("Problem: OPC Expert could not subscribe to items in Metso Automation maxDNA OPC Server.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        info.Description += string.Format(Environment.NewLine);
                        info.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");
                    }
                    else
                    {
                        bUseDefault = true;
                    }
                    break;

                default:
                    bUseDefault = true;
                    break;

            }

            // Default handling: the server is asked for its own text for ResultIDException codes,
            // and any failure there leaves ErrorResult null. The base class text, plus that reply
            // when present, is returned without queuing or sending, whatever bSendMessage says.
            if (bUseDefault)
            {
                string ErrorResult = null;
                //Try to retrieve the errors from the OPC server itself.
                try
                {
                    if (e is Opc.ResultIDException)
                    {
                        ErrorResult = (Pointer as Opc.Da.Server).GetErrorText((Pointer as Opc.Da.Server).Locale, (e as Opc.ResultIDException).Result);
                    }

                }
                catch (Exception)
                {
                }


                info.Description = base.CheckException(e, false);
                if (ErrorResult != null)
                {
                    info.Description += System.Environment.NewLine + "OPC Server replied with: " + ErrorResult;
                }

                return info.Description;
            }

            this.ResourceInfo.EnqueueIfUnique(info);

            LogTrace.WriteError("HDAServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);


            if (bSendMessage)
            {
                SendMessage();
            }
            return info.Description;
        }

        /// <summary>
        /// Turns an error code into warning text for the asynchronous-callback problems seen during
        /// connection and monitoring. It consumes this instance's first queued ResourceInfo when
        /// there is one, but only the Description string reaches the caller.
        /// </summary>
        private string MonitorErrorCheck(uint errorcode)
        {
            ResourceInfo info;
            if (ResourceInfo.Count > 0)
                info = ResourceInfo.Dequeue();
            else
                info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.ErrorCode = errorcode;

            switch (info.ErrorCode)
            {
                case 0x80040202:
                case 0x80070005:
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

                // ACCOUNT DISABLED
                case 0x80070533:
                    info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += System.Environment.NewLine + string.Format("Cause: The user account used by the OPC server on {0} is disabled on this computer.", Computer.UserFriendlyName);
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
                // FIREWALL BLOCKING
                case 0x800706BA:
                case 0x800706BE:
                    info.Description = string.Format("Problem: OPC Expert could not receive callbacks (asynchronous communication) from \"{0}\" on the computer called \"{1}\".", UserFriendlyName, Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Cause: A firewall is blocking communication between OPC Expert and the computer called \"{0}\".", Computer.UserFriendlyName);
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.");
                    break;
                // No response from the monitoring connection
                case 0x87000006:
                    {
                        info.Description = "Problem: OPC Expert lost asynchronous communication with the " + UserFriendlyName + " on the " + Computer.UserFriendlyName + " computer.";

                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Cause: OPC Expert is currently troubleshooting the cause of the callback error.";

                        info.Description += Environment.NewLine;
                        info.Description += Environment.NewLine + "Suggested Action: Deactivate (turn off) the firewall on this computer.";
                        break;
                    }


                // Any other code goes through CheckException with a Win32Exception built from the
                // code cast to int, and that call's text becomes the description.
                default:
                    info.Description = CheckException(new System.ComponentModel.Win32Exception((int)errorcode), false);



                    break;
            }
            return info.Description;
        }
        #endregion CheckException

        /// <summary>
        /// Handles the server's shutdown event attached by AddShutdownEvent. It queues and sends a
        /// notice, logs a CSV line, disconnects, then sends again.
        /// </summary>
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 2264924160;
            info.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";

            this.ResourceInfo.EnqueueIfUnique(info);

            SendMessage();

            LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + Computer.UserFriendlyName + "- " + UserFriendlyName + ":" + "500" + ":" + info.Description);

            Disconnect();

            SendMessage();

            // Set after Disconnect, which leaves the state Disconnected, so the final state is
            // Reconnecting.
            State = ServerState.Reconnecting;
        }
        #region ReSubscribeItems

        /// <summary>
        /// Rebuilds every stored subscription after a (re)connection. It clears the server's
        /// trends, snapshots each subscription with its items, clears the local list, then re-adds
        /// each subscription with its handler and items and enables the enabled ones.
        /// FinishedResubscribing is false for the whole run.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            FinishedResubscribing = false;
            (Pointer as Server).Trends.Clear();
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            Dictionary<ISubscription, List<EItem>> Notpresents = new Dictionary<ISubscription, List<EItem>>();
            Dictionary<ISubscription, List<EItem>> Presents = new Dictionary<ISubscription, List<EItem>>();

            foreach (ISubscription s in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + s.Name);
                // The items are copied into new lists so they survive ClearSubscriptions below.
                Notpresents.Add(s, new List<EItem>(s.Items));
            }

            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");

            LogTrace.WriteInfo("17060204 - Subscription list: " + Notpresents.Count().ToString());

            //Iterate over the subscriptions and add each to the OPC server.
            foreach (var subscription in Notpresents)
            {
                // Subscriptions whose name contains "system" in any case are not recreated here.
                if(subscription.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }

                // bExists is never passed to the three-argument AddSubscription, so it stays false
                // and every recreated subscription gets a data-change handler.
                bool bExists = false;

                LogTrace.WriteInfo("17060205 - AddSubscription: " + subscription.Value.Count().ToString());
                int iUpdateRate = subscription.Key.UpdateRate;
                ISubscription s = AddSubscription(subscription.Key.Name, subscription.Key.Enabled, ref iUpdateRate);
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + subscription.Value.Count().ToString());

                // When a subscription cannot be recreated, the old object is kept in Presents and
                // put back into Subscriptions by name at the end, so its items are not lost.
                if (s == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    Presents.Add(subscription.Key, subscription.Value);
                    
                    continue;
                }

                if (!bExists)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + subscription.Value.Count().ToString());
                    AddDataChangedEvent(s);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + subscription.Value.Count().ToString());
                }

                try
                {
                    LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + subscription.Value.Count().ToString());

                    // After a failed add, items in the Fail state are removed from ActiveItems. If
                    // every item of this subscription failed, the first item's queued message
                    // moves to the server's queue and enabling is skipped.
                    if (subscription.Value.Count == 0 || !s.AddItems(subscription.Value))
                    {
                        LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + subscription.Value.Count().ToString());
                        ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);

                        // When every item in a subscription failed, the first item's error is
                        // shown and the next subscription is tried.
                        if (subscription.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                        {
                            ResourceInfo u = subscription.Value?.First().ResourceInfo.Dequeue();
                            this.ResourceInfo.EnqueueIfUnique(u);
                            continue;
                        }
                    }

                    LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + subscription.Value.Count().ToString());
                    // Only items marked Enabled are enabled; the rest stay in the subscription
                    // inactive.
                    s.EnableItems(subscription.Value.Where(i => i.Enabled).ToList(), true);

                    LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + subscription.Value.Count().ToString());
                }
                catch (Exception exp)
                {
                    // Don't crash the program.
                    LogTrace.WriteError("17020702 There was a problem in resubscibe items. Exception: " + exp.Message);
                }
            }

            foreach (var kvp in Presents)
            {
                Subscriptions.TryAdd(kvp.Key.Name, kvp.Key);
            }

            // Marks the end of resubscription and raises the change notification for the
            // "CalculationServerInputConnected" property name.
            FinishedResubscribing = true;
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);

        }
        #endregion
        #region AddDataChangedEvent

        /// <summary>
        /// Add a DataChanged event that will be invoked when the server posts an update.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            // A subscription that is not an HDASubscription gives null, and the failed += is
            // reported through CheckException. Each call adds one more handler instance.
            HDASubscription sub = subscription as HDASubscription;
            try
            {
                sub.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception eg)
            {
                CheckException(eg, false);
                return;
            }
            LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");

        }

        /// <summary>
        /// Add a DataChanged event that will be invoked when the server posts an update.
        /// </summary>
        public void AddDataChangedEvent(ISubscription subscription, bool bTrend)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");
            // Same as the override; bTrend has no effect.
            HDASubscription sub = subscription as HDASubscription;
            try
            {
                sub.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception eg)
            {
                CheckException(eg, false);
                return;
            }
            LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");
        }

        #endregion
        #region RemoveDataChangedEvent

        /// <summary>
        /// Remove a DataChanged event, so updates are not posted.
        /// </summary>
        /// <param name="subscription">The subscription to apply the event to.</param>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            // A new delegate for the same method and target compares equal to the one added, so -=
            // removes one matching handler.
            HDASubscription sub = subscription as HDASubscription;
            try
            {
                sub.DataChanged -= new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }
        }

        /// <summary>
        /// Remove a DataChanged event, so updates are not posted.
        /// </summary>
        /// <param name="subscription">The subscription to apply the event to.</param>
        public void RemoveDataChangedEvent(ISubscription subscription, bool bTrend)
        {
            HDASubscription sub = subscription as HDASubscription;
            try
            {
                sub.DataChanged -= new DataChange(SubscriptionDataChanged);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }
        }


        #endregion

        #region OPCBrowse20 (Uses OPC Common Autoamtion)

        /// <summary>
        /// Browses the OPC server manually through its address space browser interface.
        /// </summary>		
        internal Opc.Da.BrowseElement[] OPCBrowse20(Resource ItemToBrowse)
        {
            // Browses the address space through the DA browse interface: it climbs to the root,
            // asks whether the namespace is flat, then lists everything for a flat one, or
            // navigates to the item's path and lists branches then leaves. It returns an empty
            // array when no browse interface is available.
            LogTrace.WriteInfo("Attempting to Browse the OPC Server manually...");

            List<Opc.Da.BrowseElement> items = new List<Opc.Da.BrowseElement>();
            IOPCBrowseServerAddressSpace browser = GetBrowserInterface();
            if (browser == null)
                return items.ToArray();

            // BrowseToRoot always returns true, so this early return is never taken.
            if (!BrowseToRoot(browser))
                return null;

            LogTrace.WriteInfo("Querying browse type of server...");
            OPCNAMESPACETYPE nspaceType;
            browser.QueryOrganization(out nspaceType);
            LogTrace.WriteInfo("Server returned type: " + nspaceType);

            if (nspaceType == OPCNAMESPACETYPE.OPC_NS_FLAT)
            {
                LogTrace.WriteInfo("Doing Flat browse...");
                items.AddRange(BrowseForChildType(browser, OPCBROWSETYPE.OPC_FLAT));
            }
            else
            {
                LogTrace.WriteInfo("Doing HIERARCHIAL browse...");
                BrowseTo(browser, GetFullPath(ItemToBrowse));
                items.AddRange(BrowseForChildType(browser, OPCBROWSETYPE.OPC_BRANCH));
                items.AddRange(BrowseForChildType(browser, OPCBROWSETYPE.OPC_LEAF));
            }

            LogTrace.WriteInfo("Items returned: " + items.Count);
            foreach (Opc.Da.BrowseElement item in items)
            {
                LogTrace.WriteInfo("Name: " + item.Name);
                LogTrace.WriteInfo("directory path: " + item.ItemName);
            }

            return items.ToArray();
        }

        private bool BrowseToRoot(IOPCBrowseServerAddressSpace browser)
        {
            LogTrace.WriteInfo("Entering the BrowseToRoot method.");
            // Keeps moving up until ChangeBrowsePosition throws, which ends the climb at the root;
            // that exception is logged as a warning and the method returns true.
            while (true)
            {
                try
                {
                    browser.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, string.Empty);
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
        /// Walks up Parent links until an EServer, collecting names, then reverses them. For
        /// example, item C under branch B under branch A gives [A, B, C]. The item itself is
        /// included, and an EServer ancestor must exist.
        /// </summary>
        private List<string> GetFullPath(Resource ItemToBrowse)
        {
            List<string> pathToParent = new List<string>();
            Resource parent = ItemToBrowse;
            while (!(parent is EServer))
            {
                pathToParent.Add(parent.UserFriendlyName);
                parent = parent.Parent;
            }
            pathToParent.Reverse();

            LogTrace.WriteInfo("Found full path of \"" + ItemToBrowse.UserFriendlyName + "\"");
            return pathToParent;
        }

        private bool BrowseTo(IOPCBrowseServerAddressSpace browser, List<string> Path)
        {
            LogTrace.WriteInfo("Browsing down path: {0}", Path);

            try
            {

                // Descends one level per path element; on the first failure it logs and stops, and
                // it still returns true, so the later listing shows wherever the walk stopped.
                foreach (string sPathElement in Path)
                {
                    browser.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, sPathElement);
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteWarning("BrowseTo failed: " + e.ToString());
            }
            return true;
        }

        private Opc.Da.BrowseElement[] BrowseForChildType(IOPCBrowseServerAddressSpace browser, OPCBROWSETYPE Browsetype)
        {
            LogTrace.WriteInfo("Browsing for type: {0}", Browsetype);

            IEnumString enumerator;
            List<Opc.Da.BrowseElement> items = new List<Opc.Da.BrowseElement>();

            try
            {
                // The empty filter, data type 0 and access mask 0 ask for every element of the
                // given browse type.
                browser.BrowseOPCItemIDs(Browsetype, "", 0, 0, out enumerator);
            }
            catch (Exception e)
            {
                throw e;
            }

            OpcCom.EnumString enumString = new OpcCom.EnumString(enumerator);
            enumString.Reset();

            string[] elements;
            // Reads ten names at a time until a batch comes back empty.
            while ((elements = enumString.Next(10)).Count() > 0)
            {
                foreach (string sBrowseElement in elements)
                {
                    Opc.Da.BrowseElement element = new Opc.Da.BrowseElement();
                    if (Browsetype == OPCBROWSETYPE.OPC_BRANCH)
                        element.IsItem = false;
                    else
                        element.IsItem = true;

                    string sItemPath = null;
                    try
                    {
                        // Asks the server for the fully qualified item ID; if that fails or comes
                        // back empty, a warning is queued and the short name is used as ItemName
                        // instead.
                        browser.GetItemID(sBrowseElement, out sItemPath);
                    }
                    catch
                    {
                        sItemPath = null;
                    }

                    if (sItemPath == null || sItemPath == "")
                    {
                        string sWarning = "The " + UserFriendlyName + " server is not compliant with OPC Specifications.  The server is required to return a branch and items ItemID.  The server has returned \"" + sItemPath + "\" as a directory path for this item.  This is not a valid directory path." + System.Environment.NewLine +
                                          "OPC Expert can attempt to browse this server using the item name \"" + sBrowseElement + "\", but cannot guarantee the validity of the returned results.";
                        LogTrace.WriteInfo("Item path: came back null or empty, using name: " + sBrowseElement);
                        LogTrace.WriteWarning(sWarning);
                        ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                        info.Source = GetType().Name;
                        info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                        info.Description = sWarning;

                        this.ResourceInfo.EnqueueIfUnique(info);

                        element.ItemName = sBrowseElement;
                    }
                    else
                    {
                        LogTrace.WriteInfo("Item path: " + sItemPath);
                        element.ItemName = sItemPath;
                    }

                    element.Name = sBrowseElement;
                    items.Add(element);
                }

                LastNames = elements;
            }
            enumString.Dispose();

            return items.ToArray();
        }


        #endregion

        #region DoneConnect
        private void DoneConnect()
        {
            LogTrace.WriteInfo("Done connect");
            // On success this hooks the shutdown event, marks the server connected, and
            // resubscribes, or marks resubscription finished when there is nothing to resubscribe.
            // It can also start monitoring. Otherwise the state becomes Fail.
            if ((Pointer as Server).IsConnected)
            {
                SetServerShutdownMessage();
                Connected = true;
                bool m_bExists = true;
                // Set after SetServerShutdownMessage, so this assignment decides the state that
                // ReSubscribeItems sees.
                State = ServerState.Asynchronous;
                if (Subscriptions.Count > 0)
                {
                    ReSubscribeItems();
                }
                else
                    FinishedResubscribing = true;

                if (AutoMonitorServer)
                    StartMonitoring();
            }
            else
            {
                State = ServerState.Fail;
            }

            // The summary counts only active items not in ManualPoll; for example, 5 active items
            // with 2 polled manually report 3.
            if (Connected && ActiveItems.Count > 0)
            {
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                info.ErrorCode = 2264924160;
                info.Description = "Subscribed to " + ActiveItems.Where(i => i.State != EItem.ItemState.ManualPoll).Count().ToString() + " items on " + UserFriendlyName + " server.";
                this.ResourceInfo.EnqueueIfUnique(info);
            }
            LogTrace.WriteInfo("Leaving the Done Connect Method");
        }
        #endregion

        #region GetItemHandle

        /// <summary>
        /// Wraps each name in an ItemIdentifier in the same order and asks the server for handles,
        /// so result i belongs to items[i].
        /// </summary>
        public Opc.IdentifiedResult[] GetItemHandles(string[] items)
        {

            Opc.ItemIdentifier[] i = new Opc.ItemIdentifier[items.Count()];

            int iCounter = 0;
            foreach (var item in items)
            {
                i[iCounter] = new Opc.ItemIdentifier(item);
                iCounter++;
            }

            return (Pointer as Server).CreateItems(i);

        }

        #endregion


        #region SetServerInformation
        /// <summary>
        /// Copies the class ID, ProgID, description and URL from a Server pointer. For example,
        /// Description "Sim" and ProgID "A.B" give UserFriendlyName "Sim (A.B)" and GuiFriendlyName
        /// "A.B (Sim)". A string pointer becomes both names, and any other pointer leaves them
        /// unchanged.
        /// </summary>
        private void SetServerInformation()
        {
            if (Pointer != null && Pointer is Opc.Server)
            {
                AppID = (Pointer as Opc.Server).gClsid;
                ProgID = (Pointer as Opc.Server).sProgId;
                // A missing description falls back to the ProgID, giving names such as "A.B
                // (A.B)".
                if ((Pointer as Opc.Server).Description != null)
                    Description = (Pointer as Opc.Server).Description;
                else
                    Description = ProgID;

                Url = (Pointer as Opc.Server).Url.ToString();
                if (UserFriendlyName != Description + " (" + ProgID + ")")
                    UserFriendlyName = Description + " (" + ProgID + ")";
                if (GuiFriendlyName != ProgID + " (" + Description + ")")
                    GuiFriendlyName = ProgID + " (" + Description + ")";
            }
            else if (Pointer is string)
            {
                UserFriendlyName = Pointer as string;
                GuiFriendlyName = Pointer as string;
            }
        }
        #endregion

        #region SetServerShutdownMessage
        private void SetServerShutdownMessage()
        {
            try
            {
                LogTrace.WriteInfo("Entering  SetServerShutdownMessage");
                uint COMErrorCode = 2264924160;
                bool bConnect = false;
                Exception ex = null;

                // Hooks the shutdown event on a separate thread but joins it at once, so the
                // caller blocks until it finishes; the captured locals carry the result back.
                Thread t = new Thread(delegate ()
                {
                    AddShutdownEvent(ref bConnect, ref COMErrorCode, ref ex);
                });



                t.Start();
                t.Join();


                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                // Success queues an informational message and sets Asynchronous. Failure queues a
                // warning whose text comes from MonitorErrorCheck for the captured code, and sets
                // Synchronous.
                if (bConnect)
                {
                    State = ServerState.Asynchronous;
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 2264924160;
                    info.Description = "Connected to \"" + UserFriendlyName + "\", and receiving updates (asynchronous callbacks)!";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.ErrorCode = COMErrorCode;
                    info.Description = MonitorErrorCheck(COMErrorCode);
                    State = ServerState.Synchronous;
                    LogTrace.WriteInfo("Connected to \"" + UserFriendlyName + "\", and not receiving updates (asynchronous callbacks are not working)!");
                }
                this.ResourceInfo.EnqueueIfUnique(info);
            }
            catch (COMException e)
            {
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                info.ErrorCode = (uint)e.ErrorCode;
                string sCheckException = MonitorErrorCheck(info.ErrorCode);
                info.Description = "Connected to " + UserFriendlyName + ". Asynchronous subscriptions failed, so OPC Expert is using synchronous polling instead." + System.Environment.NewLine +
                                                sCheckException + System.Environment.NewLine +
                                                "OPC Expert is currently receiving updates synchronously from server...";
                this.ResourceInfo.EnqueueIfUnique(info);
                State = ServerState.Synchronous;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An unexpected error occurred attempting to add the " + UserFriendlyName + " shutdown event.\nThe error was: " + ex.ToString());

                State = ServerState.Synchronous;
            }
        }


        /// <summary>
        /// Attaches ServerShutdown to the Server's shutdown event. On COM, access or other failures
        /// it reports false with the HRESULT in iErrorCode; on success iErrorCode keeps the
        /// caller's starting value.
        /// </summary>
        private void AddShutdownEvent(ref bool bsuccess, ref uint iErrorCode, ref Exception ex)
        {
            try
            {

                LogTrace.WriteInfo("Entered the AddShutdownEvent");
                ((Server)Pointer).ServerShutdown += ServerShutdown;

            }
            catch (global::System.Runtime.InteropServices.COMException e)
            {
                LogTrace.WriteError(e.ToString());
                ex = e;
                bsuccess = false;
                iErrorCode = (uint)e.ErrorCode;
                return;
            }
            catch (NullReferenceException e)
            {
                LogTrace.WriteError(e.ToString());
            }
            catch (UnauthorizedAccessException e)
            {
                LogTrace.WriteError(e.ToString());
                ex = e;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(e);
                return;
            }
            catch (Exception e)
            {
                LogTrace.WriteError(e.ToString());
                ex = e;
                bsuccess = false;
                iErrorCode = (uint)Marshal.GetHRForException(e);
                return;
            }
            bsuccess = true;
        }
        #endregion

        #region StopSyncStartAsync


        /// <summary>
        /// Attaches another data-change handler to every subscription. Monitor calls it when
        /// callbacks return; nothing is stopped here.
        /// </summary>
        private void StopSyncStartAsync()
        {
            foreach (ISubscription sub in Subscriptions.Values)
            {
                AddDataChangedEvent(sub);
            }
        }
        #endregion 


        #region CheckServerStatus
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            // The HDA server's status is handed on in the DA status that every server returns.
            Opc.Hda.ServerStatus status = (Pointer as Server).GetStatus();
            // Up maps to running, Down to failed, and any other HDA state to unknown.
            return new Opc.Da.ServerStatus
            {
                VendorInfo = status.VendorInfo,
                ProductVersion = status.ProductVersion,
                StatusInfo = status.StatusInfo,
                StartTime = status.StartTime,
                CurrentTime = status.CurrentTime,
                ServerState = status.ServerState == Opc.Hda.ServerState.Up ? Opc.Da.serverState.running
                    : status.ServerState == Opc.Hda.ServerState.Down ? Opc.Da.serverState.failed : Opc.Da.serverState.unknown
            };
        }
        #endregion

        #region GetItemProperties

        /// <summary>
        /// Fetches every property for each item by BrowsePath in one call. Results are matched to
        /// Items by index: success stores the properties and clears BState, otherwise BState
        /// becomes Fail. A failed call is reported and returns false.
        /// </summary>
        public bool GetItemProperties(List<OPCItem> Items)
        {

            LogTrace.WriteMethodLog(true, "GetItemProperties");
            List<ItemIdentifier> _items = new List<ItemIdentifier>(Items.Count);

            Opc.Da.ItemPropertyCollection[] results = null;

            foreach (OPCItem i in Items)
            {
                _items.Add(new ItemIdentifier(i.BrowsePath));
            }

            try
            {
                results = (Pointer as Opc.Da.Server).GetProperties(_items.ToArray(), (Opc.Da.PropertyID[])null, true);

            }
            catch (Exception e)
            {
                CheckException(e, false);
                return false;
            }

            for (int i = 0; i < results.Count(); i++)
            {
                if (results[i].ResultID.Succeeded())
                {
                    Items[i].SetProperties(results[i]);
                    Items[i].BState = BaseState.None;
                }

                else
                {
                    Items[i].BState = BaseState.Fail;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates the item.  This is only available on OPC DataAccess 2.0 servers.
        /// </summary>
        /// <returns>
        /// A flag detailing whether the item is valid.
        /// </returns>
        public bool Validate(OPCItem item)
        {
            // Throws NotConnected when disconnected. A validated item, or an underlying server
            // that is not the DA 2.0 kind, is reported valid without asking the server.
            if (!Connected)
                throw new ExpertException(ServerErrorCode.NotConnected);

            if (!item.Properties.Validated)
                if ((Pointer as Opc.Server).iServer is OpcCom.Da20.Server)
                    return ((Pointer as Opc.Server).iServer as OpcCom.Da20.Server).ElementisValid(BrowsePath);
            return true;
        }

        public List<bool> Validate(List<OPCItem> items)
        {
            if (!Connected)
                throw new ExpertException(ServerErrorCode.NotConnected);

            if ((Pointer as Opc.Server).iServer is OpcCom.Da20.Server)
            {


                // The results come back in the same order as items; for any other server kind, a
                // one-element list holding true is returned whatever the item count.
                return ((Pointer as Opc.Server).iServer as OpcCom.Da20.Server).ElementisValid(items.Select(i => i.BrowsePath).ToList());

            }
            else
                return new List<bool>() { true };
        }

        #endregion

        #region HistorianStatus
        //------------------------------------------------------------------------------
        /// <summary>
        /// Read status
        /// </summary>
        //------------------------------------------------------------------------------
        public Opc.Hda.ServerStatus HistorianStatus()
        {
            // Any failure of GetStatus reaches the caller; DetermineReadLimit depends on this
            // call.
            return (Pointer as Server).GetStatus();
        }
        #endregion

        #region HistoryReadProcessed
        /// <summary>
        /// Reads aggregated history in windows of at most ReadLimit intervals. It starts at
        /// StartTime and continues after the last returned timestamp until each item has about
        /// (EndTime - StartTime) / SampleInterval values. Results are merged per item, and any read
        /// error ends paging with what was gathered.
        /// </summary>
        public List<HistoricalValues> HistoryReadProcessed(List<EItem> Items, HistoryReadDetails _details)
        {
            LogTrace.WriteInfo("20081802 - HistoryReadProcessed");
            Dictionary<EItem, HistoricalValues> return_values = new Dictionary<EItem, HistoricalValues>();

            Trend subscription = new Trend(Pointer as Server);

            // Translates incoming aggregate codes to other numbers, for example 2341 to 1 and 2342
            // to 3; codes not listed pass through unchanged.
            switch (_details.Aggregate)
            {
                case 2341:
                    _details.Aggregate = 1;
                    break;
                case 2342:
                    _details.Aggregate = 3;
                    break;
                case 2344:
                    _details.Aggregate = 2;
                    break;
                case 2343:
                    _details.Aggregate = 4;
                    break;
                case 2348:
                    _details.Aggregate = 7;
                    break;
                case 2346:
                    _details.Aggregate = 8;
                    break;
                case 2349:
                    _details.Aggregate = 9;
                    break;
                case 2347:
                    _details.Aggregate = 10;
                    break;
            }

            foreach (HDAItem i in Items)
            {
                LogTrace.WriteInfo("20081803 - Item: " + i.BrowsePath);
                subscription.AddItem(new Opc.ItemIdentifier(i.BrowsePath));
            }
            
            int ReadLimit;           
            bool bContinue = false;
            bool bCalculatedEndTime = false;

            ReadLimit = DetermineReadLimit(Items, _details.StartTime, _details.EndTime);

            LogTrace.WriteInfo("20081804.1 - ReadLimit: " + ReadLimit.ToString());
            LogTrace.WriteInfo("20081804 - Requested StartTime: " + _details.StartTime.ToString());


            LogTrace.WriteInfo("20081805 - Requested EndTime: " + _details.EndTime.ToString());
            subscription.StartTime = new Time(_details.StartTime);

            //Assume there's a chance we need to only read for readlimit amout of samples
            DateTime newUpdateTime = _details.StartTime.AddMilliseconds((double)(_details.SampleInterval * 1000) * ReadLimit);

            // When the window would pass EndTime, or the limit is 0, a single read up to EndTime
            // is made and no further paging happens.
            if(newUpdateTime > _details.EndTime || ReadLimit == 0 )
            {
                if (ReadLimit == 0)
                    LogTrace.WriteInfo("23112401 - ReadLimit found was zero.");
                else
                    LogTrace.WriteInfo("20082502 - New update time with read limit is greater than the requested endtime.");

                bCalculatedEndTime = true;
            }
            
      
            // Example: a one-hour span with an interval of 10 expects 3600 / 10 = 360 values per
            // item.
            int iShouldBeFoundCount = (int)((_details.EndTime - _details.StartTime).TotalSeconds / (double)_details.SampleInterval);
            LogTrace.WriteInfo("20081805.1 - Requested looking for amount: " + iShouldBeFoundCount.ToString());
            if(bCalculatedEndTime)
                subscription.EndTime = new Time(_details.EndTime);
            else
                subscription.EndTime = new Time(newUpdateTime);         



            LogTrace.WriteInfo("20081808 - ResampleInterval: " + _details.SampleInterval.ToString());
            subscription.ResampleInterval = _details.SampleInterval;
            LogTrace.WriteInfo("20081806 - Aggregate: " + _details.Aggregate.ToString());
            subscription.AggregateID = _details.Aggregate;

            do
            {
                try
                {
                    LogTrace.WriteInfo("20081804 - Reading StartTime: " + subscription.StartTime.AbsoluteTime.ToUniversalTime().ToString());
                    LogTrace.WriteInfo("20081805 - Reading EndTime: " + subscription.EndTime.AbsoluteTime.ToUniversalTime().ToString());

                    LogTrace.WriteInfo("20081809 - Reading Processed...");
                    ItemValueCollection[] values = subscription.ReadProcessed().Clone() as ItemValueCollection[];
                    LogTrace.WriteInfo("20081810 - Done reading Processed");

                    // Result j belongs to Items[j], because items were added to the Trend in list
                    // order.
                    for (int j = 0; j < values.Count(); j++)
                    {
                        LogTrace.WriteInfo("20081811 - Read: " + Items[j].UserFriendlyName);
                        LogTrace.WriteInfo("20081812 - Read: " + values[j].Count.ToString());
                        //Loop over all of the new values
                        HistoricalValues newGroup = new HistoricalValues(Items[j]);



                        DateTime dtFinal;
                        foreach (Opc.Hda.ItemValue val in values[j])
                        {
                            try
                            {
                                newGroup.Updates.Add(
                                    new ItemContainer(newGroup.Item, val.Value, (uint)val.Quality.QualityBits, val.Timestamp));
                            }
                            catch (Exception e)
                            {
                            }
                        }

                        if (return_values.ContainsKey(Items[j]))
                        {
                            return_values[Items[j]].Updates.AddRange(newGroup.Updates);
                        }
                        else
                        {
                            HistoricalValues temp = new HistoricalValues(Items[j]);
                            return_values.Add(Items[j], temp);
                            return_values[Items[j]].Updates.AddRange(newGroup.Updates);
                        }
                        // The last value's timestamp sets the next window; an item with no values
                        // makes this index throw, and the catch below then stops paging.
                        dtFinal = newGroup.Updates[newGroup.Updates.Count - 1].SourceTimeStamp;
                        if (bCalculatedEndTime)
                        {
                            bContinue = false;

                            if (return_values[Items[j]].Updates.Count >= iShouldBeFoundCount)
                            {
                                LogTrace.WriteInfo("20082503 - This is incorrect. Updates: " + return_values[Items[j]].Updates.Count.ToString() + ". Looking for: " + iShouldBeFoundCount.ToString());
                            }
                        }
                        else
                        {
                            //If we get at least the number of values we are looking for we're done for this item.
                            if (return_values[Items[j]].Updates.Count >= iShouldBeFoundCount)
                            {
                                // bContinue is shared by all items, so the last item in the
                                // results decides whether another window is read.
                                bContinue = false;
                                
                            }
                            else
                            {
                                bContinue = true;

                                // The next window starts one interval after the last timestamp, so
                                // that value is not read again. Example: last timestamp 10:16:30
                                // with interval 10 and ReadLimit 100 gives 10:16:40 to 10:33:10.
                                subscription.StartTime = new Time( dtFinal.AddMilliseconds((double)(_details.SampleInterval * 1000)));
                                newUpdateTime = dtFinal.AddMilliseconds((double)(_details.SampleInterval * 1000) * ReadLimit);
                                subscription.EndTime = new Time(newUpdateTime);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    bContinue = false;
                    LogTrace.WriteError("20081801 - There was an exception trying to read Processed data. Exception: " + exp.Message);
                }
            }
            while (bContinue);


            return return_values.Values.ToList();
        }
        #endregion

        #region GetAttributes
        //------------------------------------------------------------------------------
        /// <summary>
        /// Read attributes
        /// </summary>
        //------------------------------------------------------------------------------
        public Opc.Hda.Attribute[] GetAttributes()
        {
            try
            {
                return (Pointer as Server).GetAttributes();
            }
            catch (System.Exception ex)
            {
                return null; //Just return nothing - if this isn't supported, we will just continue normally
            }
        }
        #endregion


        #region ReleaseItemsHandles

        //------------------------------------------------------------------------------
        /// <summary>
        /// Release the item handles on the server
        /// </summary>
        //------------------------------------------------------------------------------
        public Opc.IdentifiedResult[] ReleaseItemsHandles(List<EItem> items)
        {
            try
            {

                List<Opc.ItemIdentifier> itemhandles = new List<Opc.ItemIdentifier>();
                foreach (HDAItem item in items)
                {
                    itemhandles.Add((Opc.ItemIdentifier)item.Handle);
                }
                return (Pointer as Server).ReleaseItems(itemhandles.ToArray());
            }
            catch (Exception e)
            {
                LogTrace.WriteError("20121101 - There was an exception trying to release item handles. Exception: " + e.Message);
                return new List<Opc.IdentifiedResult>().ToArray();
            }
        }


        #endregion ReleaseItemsHandles
        #region ReadAttribute
        //------------------------------------------------------------------------------
        /// <summary>
        /// Read attributes
        /// </summary>
        //------------------------------------------------------------------------------
        public Opc.Hda.ItemAttributeCollection ReadAttribute(Opc.Hda.Time startTime, Opc.Hda.Time endTime, Opc.ItemIdentifier item, int[] attributeIDs)
        {
            try
            {
                return (Pointer as Server).ReadAttributes(startTime, endTime, item, attributeIDs);
            }
            catch (System.Exception ex)
            {
               return null;
            }
        }
        #endregion ReadAttribute

        #region DetermineReadLimit()

        /// <summary>
        /// Determines the read limit for reading HDA data.
        /// 
        /// Uses the maximum number of values the historian returns per read.
        /// </summary>
        /// <param name="startime"></param>
        /// <param name="endtime"></param>
        /// <returns></returns>
        /// 
        private int DetermineReadLimit(List<EItem> Items, DateTime startime, DateTime endtime)
        {

            // Only the historian's MaxReturnValues is used; the items and times are not used.
            Opc.Hda.ServerStatus status = HistorianStatus();

            LogTrace.WriteInfo("20082501 - MaxReturnValues " + status.MaxReturnValues.ToString());

            return status.MaxReturnValues;
        }
        #endregion

        #region HIstoryReadRaw
        /// <summary>
        /// Reads raw history in pages of at most the historian's MaxReturnValues. While a result
        /// reports S_MOREDATA, it restarts one millisecond after the last returned timestamp, and
        /// it stops once an item's count plus one more page would exceed details.Maxvaluestoreturn.
        /// </summary>
        public List<HistoricalValues> HistoryReadRaw(List<EItem> Items, HistoryReadDetails details)
        {

            DateTime UpdateStartTimeLocal = details.StartTime;
            DateTime endtimelocal = details.EndTime;

            Dictionary<EItem, HistoricalValues> return_values = new Dictionary<EItem, HistoricalValues>();


            bool bContinue = false;
            int iCounter = 0;
            bool iBreaker = false;
            int iMaxValuesToReturn = DetermineReadLimit(Items, details.StartTime, details.EndTime);
            do
            {
                try
                {
                    iCounter++;

                    // Reset on every pass, so an exception later in the pass ends the loop with
                    // what was collected.
                    bContinue = false;
                    // perform read

                    Opc.Hda.Trend subscription = new Opc.Hda.Trend(Pointer as Server);


                    foreach (HDAItem item in Items)
                    {
                        LogTrace.WriteInfo("20072320 " + item.BrowsePath);
                        Opc.ItemIdentifier m_item = new Opc.ItemIdentifier(item.BrowsePath);
                        subscription.AddItem(new Opc.ItemIdentifier(item.BrowsePath));
                    }
                    subscription.StartTime = new Time(UpdateStartTimeLocal);
                    subscription.EndTime = new Time(endtimelocal);
                    LogTrace.WriteInfo("20072310 " + UpdateStartTimeLocal.ToLongDateString());
                    LogTrace.WriteInfo("20072310 " + UpdateStartTimeLocal.ToLongTimeString());
                    LogTrace.WriteInfo("20072310.1 " + details.Maxvaluestoreturn.ToString());
                    subscription.MaxValues = iMaxValuesToReturn;
                    LogTrace.WriteInfo("20072311 " + endtimelocal.ToLongDateString());
                    LogTrace.WriteInfo("20072311 " + endtimelocal.ToLongTimeString());

                    List<int> receivedRecords = new List<int>();
                    string s = "";
                    Opc.Hda.ItemValueCollection[] readResults;
                    readResults = subscription.ReadRaw();
                    LogTrace.WriteInfo("20072311 " + readResults.Count().ToString());
                    for (int j = 0; j < readResults.Count(); j++)
                    {



                        // Extra results beyond the item count are ignored.
                        if (Items.Count > j)
                        {

                            //Loop over all of the new values
                            HistoricalValues temp = new HistoricalValues(Items[j]);
                            LogTrace.WriteInfo("20072312 " + temp.Updates.Count.ToString());
                            DateTime dtLast = new DateTime();
                            foreach (Opc.Hda.ItemValue val in readResults[j])
                            {
                                try
                                {
                                    temp.Updates.Add(
                                        new ItemContainer(temp.Item, val.Value, (uint)val.Quality.QualityBits, val.Timestamp));

                                    dtLast = val.Timestamp;
                                }
                                catch (Exception e)
                                {
                                }
                            }

                            if (return_values.ContainsKey(Items[j]))
                            {
                                return_values[Items[j]].Updates.AddRange(temp.Updates);
                            }
                            else
                            {
                                HistoricalValues h = new HistoricalValues(Items[j]);
                                return_values.Add(Items[j], h);
                                return_values[Items[j]].Updates.AddRange(temp.Updates);
                            }
                            LogTrace.WriteInfo("20081301 - Update count:"+return_values[Items[j]].Updates.Count().ToString() +", ReadLimit:"+iMaxValuesToReturn.ToString()+", MaxValues:"+details.Maxvaluestoreturn.ToString());
                            // Example: a limit of 1000, a page size of 500 and 600 collected
                            // values give 1100 > 1000, so paging stops. iBreaker is never reset,
                            // so one item crossing the limit stops paging for all.
                            if (return_values[Items[j]].Updates.Count()+ iMaxValuesToReturn > details.Maxvaluestoreturn)
                            {
                                iBreaker = true;
                            }

                            if (!iBreaker)
                            {
                                if (readResults[j].ResultID == Opc.ResultID.Hda.S_MOREDATA)
                                {
                                    // The restart time is shared by all items, so the last item
                                    // reporting more data sets it; adding 1 ms skips the value
                                    // already read.
                                    UpdateStartTimeLocal = dtLast;
                                    UpdateStartTimeLocal = UpdateStartTimeLocal.AddMilliseconds(1);
                                    bContinue = true;
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogTrace.WriteInfo("20072322 " + ex.Message);
                }
            }
            while (bContinue);
            List<HistoricalValues> ReturnList = return_values.Values.ToList();
            return return_values.Values.ToList();
        }
        #endregion

        #region HIstoryReadRawFast
        /// <summary>
        /// A single raw read with the caller's maxvalues and no paging; null is returned when the
        /// read fails. DetermineReadLimit runs outside the try, so a status failure reaches the
        /// caller.
        /// </summary>
        public Opc.Hda.ItemValueCollection[] HistoryReadRawFast(List<EItem> Items, DateTime _startime, DateTime _endtime, int maxvalues)
        {

            int iReadlimit = DetermineReadLimit(Items, _startime, _endtime);
            Opc.Hda.ItemValueCollection[] readResults = null;
            try
            {


                Opc.Hda.Trend subscription = new Opc.Hda.Trend(Pointer as Server);


                foreach (HDAItem item in Items)
                {
                    LogTrace.WriteInfo("20072320 " + item.BrowsePath);
                    Opc.ItemIdentifier m_item = new Opc.ItemIdentifier(item.BrowsePath);
                    subscription.AddItem(new Opc.ItemIdentifier(item.BrowsePath));
                }
                subscription.StartTime = new Time(_startime);
                subscription.EndTime = new Time(_endtime);
                LogTrace.WriteInfo("20072310.1 " + maxvalues.ToString());
                subscription.MaxValues = maxvalues;

                readResults = subscription.ReadRaw();
            }
            catch (System.Exception ex)
            {
                LogTrace.WriteInfo("20072322 " + ex.Message);
            }
          
            return readResults;
        }


        #endregion
    }
}
#endregion Code
