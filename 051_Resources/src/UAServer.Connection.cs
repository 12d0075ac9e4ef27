/*
 * Keeps an OPC UA client session to one server alive and reads its address space into branches and
 * items. Reconnect runs a countdown-and-retry loop on the calling thread; each try either creates
 * a new session or recreates the old one, moves subscription and monitored-item wrappers onto the
 * recreated session, and replays subscriptions once DoneConnect reports a connection. A separate
 * one-shot timer, started and stopped through OnPropertyChanged, counts ReconnectingIn down for
 * listeners. Connect makes a first session under a lock and lets a connection dialog ask for
 * retries. Browse reads the folder chosen by BrowseType, and M_browser_MoreReferences turns later
 * batches into nodes and asks whether to go on after a set number of batches. The remaining
 * methods load the client configuration and look up server certificates in accepted and rejected
 * folders on disk.
 */
using CommonInterfaces;
using CommonInterfaces.Modals;
using Debugging;
using LiteInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Resources.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Resources
{
    public partial class UAServer : EServer
    {
        #region Reconnect

        /// <summary>
        /// Blocks the calling thread until the server is connected, the countdown is cut short, a
        /// connection dialog is declined, the thread is interrupted, or general exceptions end the
        /// retries. parameters[0] must be a boxed int giving the first countdown in seconds; later
        /// waits use ReconnectTime. ResubscribeOnConnect is saved on entry and put back on the
        /// early returns, on an interrupt and after a successful connect.
        /// </summary>
        internal override void Reconnect(params object[] parameters)
        {
            // Starts at 1 and is compared with 3 below, so the second general exception (1 → 2 →
            // 3) ends the retries.
            int count = 1;

            LogTrace.WriteMethodLog(true, "Reconnect(): " + this.UserFriendlyName);

            // Keeps two loops from driving the same session at once; the flag is set further down
            // while a try is in progress.
            if (this.IsReconnecting)
            {
                LogTrace.WriteError("We are already reconnecting to the " + this.UserFriendlyName + " server.");
                LogTrace.WriteMethodLog(false, "Reconnect(): " + this.UserFriendlyName);
                return;
            }
            //First - pause the re-subscription.  We will do that last, once all other objects have hit.
            bool savedresubscribevalue = this.ResubscribeOnConnect;
            this.ResubscribeOnConnect = false;

            // Throws if the first argument is missing or is not a boxed int. Each countdown step
            // sleeps one second, so the value is the first wait in seconds.
            int t = (int)parameters[0];

        // Target of the goto taken on BadNotConnected. Because IsReconnecting is still true when
        // it jumps here, the next pass skips the attempt block and goes through the failure steps
        // after the try, which clear m_session and IsReconnecting; only the pass after that starts
        // a fresh countdown.
        begin:
            while (true)
            {
                Console.WriteLine("Attempting to reconnect");
                // Setting BState to None here makes the inner loop run the countdown on its first
                // pass.
                this.BState = Resource.BaseState.None;
                this._State = ServerState.Reconnecting;
                try
                {

                    // On a pass entered through the goto below, the flag is still set and the
                    // whole attempt is skipped.
                    if (!this.IsReconnecting)
                    {
                        this.IsReconnecting = true;//haven't decided if we should reset this yet.
                        LogTrace.WriteInfo("24041801 - ReconnectingIn: " + this.ReconnectingIn);

                        bool recreatefailed = false;

                        // Runs until Connected is true or a break ends it. Breaks come from a
                        // successful create, a successful recreate or a failed recreate. A failed
                        // create or a closed port continues the loop instead.
                        while (true && !this.Connected)
                        {
                            // The countdown is skipped when BState is already Waiting, so a retry
                            // that follows a failed port check goes straight back to connecting
                            // without waiting again.
                            if (!(this.BState == Resource.BaseState.Waiting))
                            {

                                this.CurrentAction = ServerAction.WaitingToConnect;
                                this.ReconnectingIn = t;
                                // Counts ReconnectingIn down once a second from t and raises
                                // ReconnectState at each step. For example, t = 5 gives the values
                                // 5, 4, 3, 2, 1 and five one-second sleeps.
                                for (; this.ReconnectingIn > 0; this.ReconnectingIn--)
                                {

                                    // Checked every second, so a cleared IsReconnecting or a
                                    // disconnected computer ends the method within about a second.
                                    // ReconnectingIn is set to -1, the same value
                                    // ReconnectComplete sets when a countdown ends.
                                    if (this.IsReconnecting == false || this.Computer.State == EComputer.ComputerState.Disconnected)
                                    {
                                        Console.WriteLine("We are returning from a reconnect attempt. *****");
                                        LogTrace.WriteInfo("16062001 Reconnect Server: " + this.UserFriendlyName);
                                        LogTrace.WriteInfo("24041802 - Computer.State: " + this.Computer.State.ToString());
                                        this.ReconnectingIn = -1;
                                        this.OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                                        LogTrace.WriteMethodLog(false, "Reconnect(): " + this.UserFriendlyName);
                                        ResubscribeOnConnect = savedresubscribevalue;
                                        this.IsReconnecting = false;
                                        this.CurrentAction = ServerAction.None;
                                        return;
                                    }

                                    try
                                    {
                                        LogTrace.WriteInfo("16061421 - " + this.ReconnectingIn.ToString() + " seconds before reconnecting to " + this.UserFriendlyName);
                                        this.OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                                    }
                                    catch (Exception)
                                    {
                                        //There seems to be a crash here that we cannot figure out.  Using this as a workaround.
                                    }

                                    Thread.Sleep(1000);

                                }
                                // Left at 0 once the countdown has run to the end.
                                this.ReconnectingIn = 0;
                            }

                            // A failed session creation sets BState back to None further down, so
                            // that retry waits a full countdown again.
                            this.BState = Resource.BaseState.Waiting;
                            this.OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));

                            this.CurrentAction = ServerAction.Connecting;
                            // With no session object yet, a brand-new session is built. Success
                            // breaks straight out to DoneConnect with ResubscribeOnConnect set to
                            // true.
                            if (m_session == null && this.IsReconnecting == true)
                            {

                                LogTrace.WriteInfo("Attempting to create a session object....");

                                // Called before every create attempt made in this loop.
                                this.CreateConfiguration();
                                try
                                {
                                    // .Result blocks until the task ends and wraps its failure in
                                    // an AggregateException, which is why the second catch unwraps
                                    // InnerException.
                                    m_session = UASession.Create(this, m_configuration, m_defaultendpoint, false, m_sessioname, (uint)m_configuration.ClientConfiguration.DefaultSessionTimeout, m_identity, null).Result;
                                    this.ResubscribeOnConnect = true;
                                    break;
                                }
                                catch (ServiceResultException ex)
                                {
                                    // This kind of failure adds one to the failed-connection count
                                    // before the dialog is shown.
                                    this.UpdateFailedConnections();
                                    // A false answer from the dialog returns at once after
                                    // putting back IsReconnecting and the saved resubscribe value.
                                    if (!this.PrompConnectionDialog(ex))
                                    {
                                        ResubscribeOnConnect = savedresubscribevalue;
                                        this.IsReconnecting = false;
                                        this.CurrentAction = ServerAction.None;
                                        return;
                                    }
                                }
                                catch (AggregateException aex)
                                {

                                    // Only a ServiceResultException found inside is shown in the
                                    // dialog, and this branch does not call
                                    // UpdateFailedConnections. Any other inner failure falls
                                    // through and is retried after the next countdown.
                                    ServiceResultException sre = aex.InnerException as ServiceResultException;
                                    if (sre != null)
                                    {
                                        if (!this.PrompConnectionDialog(sre))
                                        {
                                            ResubscribeOnConnect = savedresubscribevalue;
                                            this.IsReconnecting = false;
                                            this.CurrentAction = ServerAction.None;
                                            return;
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                    // Other failures are counted and logged without a dialog, then
                                    // retried after a countdown.
                                    this.UpdateFailedConnections();
                                    LogTrace.WriteError(string.Format("An error occurred trying to Create a session for the server: {0} - {1}", this.UserFriendlyName, Computer.UserFriendlyName));
                                }

                                //As long as the Reconnect wasn't turned off due to a fatal error, confugire it here in case the reconnect fails.
                                //Setting this here prevents re-subscribe items from firing if the connection was made, but failed.
                                //Subscription must be re-setup if a user wants to do it, not automatically.
                                ResubscribeOnConnect = true;

                                // A failed creation waits ReconnectTime seconds before the next
                                // try. For example, with a first argument of 5 and a ReconnectTime
                                // of 30, the waits are 5 seconds, then 30, then 30.
                                if (m_session == null)
                                {
                                    t = this.ReconnectTime;
                                    this.BState = Resource.BaseState.None;
                                    continue;
                                }
                            }

                            // Reached only with an existing session; a reconnect cancelled after
                            // the countdown returns here without running DoneConnect.
                            if (this.IsReconnecting == false)
                            {
                                this.ReconnectingIn = -1;
                                this.OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                                Console.WriteLine("We are returning from a reconnect attempt 2. *****");
                                ResubscribeOnConnect = savedresubscribevalue;

                                this.CurrentAction = ServerAction.None;
                                return;
                            }

                            // Takes the port from the URL in the endpoint description and the host
                            // from the endpoint URL, and passes 10000 as the probe's limit.
                            if (!Computer.CheckPort(new Uri(m_defaultendpoint.Description.EndpointUrl).Port, 10000, m_defaultendpoint.EndpointUrl.Host))
                            {
                                //Don't need a messagebox error here.  Every time the connection is down it will fire off, and the computer ping should
                                //show the computer as down.  This will catch if the computer is up but the port is down.
                                continue;
                            }

                            try
                            {
                                LogTrace.WriteInfo("Attempting to recreate the session for " + this.UserFriendlyName + "...");


                                Session tempsession = null;
                                // With RunStartSequence set, a new session with a 10-minute
                                // timeout (TotalMilliseconds, 600000) takes the old one's place.
                                // Otherwise the old session is recreated and its subscription
                                // objects are carried over.
                                if (this.RunStartSequence)
                                {
                                    tempsession = UASession.Create(this, m_configuration, m_defaultendpoint, false, m_sessioname, (uint)TimeSpan.FromMinutes(10).TotalMilliseconds, m_identity, null).Result;
                                }
                                else
                                {
                                    if (this.m_session == null)
                                    {
                                        tempsession = UASession.Recreate(this, this.m_session as UASession);
                                    }
                                    else tempsession = UASession.Recreate(m_session);
                                    // The mapping below must run while m_session still points at
                                    // the old session, since its subscriptions are the source of
                                    // the mapping; m_session is replaced only further down.
                                    LogTrace.WriteInfo("Finished attempting to recreate the session for " + this.UserFriendlyName + "...");

                                    //Update the references after the session is recreated.
                                    if (!UpdateMonitoredItemReferences(m_session.Subscriptions, tempsession.Subscriptions))
                                    {
                                        LogTrace.WriteError("Updating the monitored item references has failed, possibly due to an interrupted connection when connecting to the UA server.");
                                        LogTrace.WriteError("Resorting to Re-adding all subscriptions and items.");
                                        // RunStartSequence is false in this branch, so the flag is
                                        // always set here. The saved value replaces it only after
                                        // DoneConnect has run.
                                        if (!this.RunStartSequence) ResubscribeOnConnect = true;
                                    }
                                }

                                try
                                {
                                    // The old session is reconnected and closed only after the
                                    // replacement exists. Failures here are logged as warnings and
                                    // do not stop the swap below.
                                    if (this.m_session != null) this.m_session.Reconnect();
                                    if (this.m_session != null) this.m_session.Close();
                                }
                                catch (Exception ex)
                                {
                                    LogTrace.WriteWarning("The old session was not successfully reconnected and disposed of: " + ex.ToString());
                                }

                                this.m_session = tempsession;

                                // From here on, waits in this method use ReconnectTime instead of
                                // the first argument.
                                t = this.ReconnectTime;
                                break;
                            }
                            catch (ServiceResultException ex)
                            {
                                // The status is checked on both the exception and its inner
                                // result, since either one can carry it.
                                if (ex.InnerResult?.StatusCode == StatusCodes.BadNotConnected || ex.StatusCode == StatusCodes.BadNotConnected)
                                {
                                    //This error can occur if the uri for the endpoint is incorrect but the session hasn't been
                                    //created yet.  Update from the server and then start over.
                                    DefaultEndpoint.UpdateFromServer();
                                    goto begin;
                                }
                                else if (ex.InnerResult?.StatusCode == StatusCodes.BadSessionIdInvalid || ex.StatusCode == StatusCodes.BadSessionIdInvalid)
                                    this.m_session = null;

                                LogTrace.WriteError("An error occurred attempting to recreate the session: " + ex.Message);
                                // A failed recreate skips DoneConnect. The outer loop then records
                                // the failure and clears m_session, so the next pass takes the
                                // create path.
                                recreatefailed = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                //Need to do this here, but do we really want to set it to null?
                                LogTrace.WriteError("A general error occurred attempting to recreate the session: " + ex.Message);
                                m_session = null;
                                recreatefailed = true;
                                break;
                            }
                        }

                        // Runs after either a new or a recreated session. DoneConnect decides
                        // Connected, and it runs while ResubscribeOnConnect still holds the value
                        // set during this attempt.
                        if (!recreatefailed)
                        {
                            Console.WriteLine("Running doneconnect...");
                            this.DoneConnect();
                            this.CurrentAction = ServerAction.None;

                            if (!this.Connected)
                            {
                                // If DoneConnect did not mark the server connected, the outer
                                // loop's failure steps follow.
                                t = this.ReconnectTime;
                            }
                            else
                            {
                                ResubscribeOnConnect = savedresubscribevalue;

                                if (ResubscribeOnConnect)
                                {
                                    // With a start sequence, every subscription's items are handed
                                    // back to the subscription manager under the same name and
                                    // update rate, and the subscriptions are dropped before
                                    // InitiateStartSequence runs. Otherwise items are resubscribed
                                    // only when the session holds no subscriptions.
                                    if (this.RunStartSequence)
                                    {
                                        foreach (ISubscription subscription in this.Subscriptions.Values)
                                        {
                                            this.AddItemsToSubscriptionManager(subscription.Name, subscription.UpdateRate, subscription.Items.ToList());
                                        }
                                        this.Subscriptions.Clear();
                                        this.InitiateStartSequence();
                                    }
                                    else if (m_session.Subscriptions.Count() == 0)
                                    {
                                        this.ReSubscribeItems();
                                    }
                                }

                                this.BState = Resource.BaseState.None;
                                this.CurrentAction = ServerAction.None;
                            }
                        }
                    }


                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt ends the retries outright, restoring the resubscribe flag and
                    // leaving through the break.
                    this.BState = Resource.BaseState.None;
                    this.CurrentAction = ServerAction.None;
                    LogTrace.WriteInfo("Finished shutting down the reconnecting of " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                    LogTrace.WriteInfo("16062004 Reconnect Server: " + this.UserFriendlyName + ". Connected: " + this.Connected.ToString() + ". Computer State: " + this.Computer.State.ToString());
                    ResubscribeOnConnect = savedresubscribevalue;
                    break;

                }
                catch (ThreadAbortException)
                {
                    // Unlike the interrupt case, this path does not restore ResubscribeOnConnect.
                    this.BState = Resource.BaseState.None;
                    this.CurrentAction = ServerAction.None;
                    LogTrace.WriteInfo("Finished shutting down the reconnecting of " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                    LogTrace.WriteInfo("16062005 Reconnect Server: " + this.UserFriendlyName + ". Connected: " + this.Connected.ToString() + ". Computer State: " + this.Computer.State.ToString());
                }
                catch (Exception)
                {
                    LogTrace.WriteInfo("Finished shutting down the reconnecting of " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
                    LogTrace.WriteInfo("16062006 Reconnect Server: " + this.UserFriendlyName + ". Connected: " + this.Connected.ToString() + ". Computer State: " + this.Computer.State.ToString());
                    // Only general exceptions add to the try count; a thread abort
                    // still falls through to the Connected check.
                    count++;
                }

                Console.WriteLine("CheckConnectedState: " + this.Connected.ToString());
                // Any pass that connected stops here; every other pass is recorded as a failed
                // connection below.
                if (this.Connected) break;

                UpdateFailedConnections();

                if (count >= 3)
                {
                    LogTrace.WriteWarning("OPC Expert was unable to reconnect to " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer after " + count + " tries");
                    break;
                }
                // Clearing the session and the flag means the next pass starts with a countdown of
                // the last t and then takes the create path.
                m_session = null;
                this.IsReconnecting = false;


            }

            this.IsReconnecting = false;
            LogTrace.WriteMethodLog(false, "Reconnect(): " + this.UserFriendlyName);
        }

        /// <summary>
        /// Adds one to the failed-connections diagnostic item and pushes it to diagnostic
        /// listeners; without such an item it does nothing. A null value counts as 0, so the first
        /// failure writes 1 and a stored 4 becomes 5. The stored value must be a boxed int, or the
        /// cast throws.
        /// </summary>
        private void UpdateFailedConnections()
        {
            var failedconnectionnodeid = GetDiagnosticItem(DiagnosticItem.DefaultDiagnosticItemTypes.FailedConnections);
            if (failedconnectionnodeid == null) return;
            var value = 0;
            if (failedconnectionnodeid.Properties.Value != null)
                value = (int)failedconnectionnodeid.Properties.Value;

            value++;
            failedconnectionnodeid?.ForceWrite(value);

            SendDiagnosticUpdate(null, new List<EItem> { failedconnectionnodeid });
        }

        /// <summary>
        /// Returns the stored m_identity whatever identity is passed in, so each renewal reuses the
        /// identity that sessions are created with.
        /// </summary>
        private IUserIdentity M_session_RenewUserIdentity(Session session, IUserIdentity identity)
        {
            return m_identity;
        }

        /// <summary>
        /// Updates the subscription references of monitoreditems and the subscription in the UA Subscriptions.  Necessary after a disconnect and reconnect with the UA server.
        /// </summary>
        private bool UpdateMonitoredItemReferences(IEnumerable<Subscription> oldinnersubscriptions, IEnumerable<Subscription> newinnersubscriptions)
        {
            // Old and new objects are matched by identity. Each old subscription's Handle must be
            // a UASubscription that is also the Handle of a new subscription, and each monitored
            // item's Handle must be the same EItem on both sides. The first mismatch returns false
            // at once, and subscriptions and items handled before it keep their new references.
            LogTrace.WriteMethodLog(true, "UpdateMonitoredItemReferences");
            UASubscription theUASubscriptionNS;
            foreach (Opc.Ua.Client.Subscription innersub in oldinnersubscriptions)
            {
                theUASubscriptionNS = innersub.Handle as UASubscription;
                if (theUASubscriptionNS == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the old subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                // == on these object-typed Handles compares references, so the recreated
                // subscription must carry the very same wrapper object.
                Opc.Ua.Client.Subscription newinnersub = newinnersubscriptions.FirstOrDefault(s => s.Handle == theUASubscriptionNS);
                if (newinnersub == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the new subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                //Update the subscription.
                theUASubscriptionNS.InnerSubscription = newinnersub;

                //Now update the monitoreditems in the subscription
                foreach (MonitoredItem monitoreditem in innersub.MonitoredItems)
                {
                    EItem theUAItemNS;
                    // FastItems is keyed by the old ClientHandle. The new monitored item can have
                    // a different ClientHandle, so the entry is moved rather than kept.
                    theUASubscriptionNS.FastItems.TryGetValue(monitoreditem.ClientHandle, out theUAItemNS);
                    if (theUAItemNS == null)
                    {
                        LogTrace.WriteError("Could not find item " + monitoreditem?.DisplayName + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    //Remove the item and re-add it.  If the fasthandle doesn't match it doesn't have a way to reference it with the new handle.
                    theUASubscriptionNS.FastItems.Remove(monitoreditem.ClientHandle);


                    // If this lookup fails, the item's entry has already been removed above and is
                    // not put back.
                    MonitoredItem newitemmi = newinnersub.MonitoredItems.FirstOrDefault(m => m.Handle == theUAItemNS);
                    if (newitemmi == null)
                    {
                        LogTrace.WriteError("Could not find item " + theUAItemNS.BrowsePath + " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    ((theUAItemNS as UAItem)).MonitoredItem = newitemmi;
                    // Re-keyed under the new ClientHandle. For example, an item at handle 7 in the
                    // old subscription and 12 in the new one moves from key 7 to key 12.
                    theUASubscriptionNS.FastItems.Add(newitemmi.ClientHandle, theUAItemNS);
                }

            }

            LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
            return true;
        }

        /// <summary>
        /// Translates internal notifications before passing them on. ReconnectStart and
        /// ReconnectComplete start and stop the one-second countdown timer and reach listeners as
        /// ReconnectState. ServerState also ends a running countdown and rechecks item watchdogs.
        /// Other names, ReconnectState included, pass through unchanged.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            if (edata.PropertyName == "ReconnectStart")
            {
                ReconnectingIn = ReconnectTime;
                // One-shot timer: the first tick comes after 1000 ms with no period, and
                // timercallback re-arms it each time, so a tick starts only after the previous one
                // finished.
                m_countdowntimer = new System.Threading.Timer(timercallback, null, 1000, Timeout.Infinite);

                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "ReconnectComplete")
            {
                // Stops the countdown; -1 tells listeners it has ended.
                m_countdowntimer.Dispose();
                ReconnectingIn = -1;

                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "Connected")
            {
                // A UA server's listeners (the Json Server Reader, the client) read a connection
                // change as ServerConnection.
                edata = new PropertyChangedEventArgs("ServerConnection");
            }
            else if (edata.PropertyName == "ServerState")
            {
                if (State == EServer.ServerState.Disconnected)
                {
                    // A countdown that has already ticked, for example ReconnectTime 30 and
                    // ReconnectingIn 12, is reset to -1 and announced. One still at 30 is left as
                    // it is.
                    if (ReconnectingIn != ReconnectTime)
                    {
                        ReconnectingIn = -1;
                        // ReconnectState matches none of the cases above, so this call goes
                        // straight to the base class.
                        this.OnPropertyChanged(sender, new PropertyChangedEventArgs("ReconnectState"));
                    }

                    m_countdowntimer?.Dispose();
                }
                // Its items' states do not follow the server's, so their watchdogs check its change as a state change of theirs.
                foreach (EItem item in ActiveItems.ToList())
                    if (item.Watchdog != null && item.Watchdog.Active) item.Watchdog.Check(false);
            }

            // Raised with the rewritten event args, so listeners of this override never see
            // ReconnectStart, ReconnectComplete or Connected.
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Each tick does one of two things. When IsReconnecting has gone false, it ends the
        /// countdown through ReconnectComplete without re-arming. Otherwise it lowers
        /// ReconnectingIn by one, announces it and arms the next tick one second later.
        /// </summary>
        private void timercallback(object state)
        {
            if (IsReconnecting == false)
            {
                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectComplete"));
                return;
            }

            ReconnectingIn--;
            OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
            m_countdowntimer.Change(1000, Timeout.Infinite);
        }

        #endregion

        #region Resource Overrides

        /// <summary>
        /// Browses from the folder picked by BrowseType, not from rLevel, which appears only in the
        /// log lines. Connects first when not connected. Returns every branch and item held in
        /// Branches and Items, not only those found by this call.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            var values = new List<Resource>();
            ReferenceDescriptionCollection referenceDescriptionCollection = null;
            LogTrace.WriteImportantInfo("23111530 - Browse() name: " + rLevel.UserFriendlyName);
            if (Connected == false)
            {
                LogTrace.WriteImportantInfo("23111531 - Browse() NOT Connected name: " + rLevel.UserFriendlyName + " url: " + this.Url);
                this.Connect();
                LogTrace.WriteImportantInfo("23111532 - Browse() Done NOT Connected name: " + rLevel.UserFriendlyName + " url: " + this.Url + " connected: " + Connected.ToString());
            }

            Browser browser = new Browser(m_session);
            // Caps each batch at 100 references. With ContinueUntilDone false, the browser raises
            // MoreReferences while more remain, so that handler can turn them into nodes and
            // cancel the browse.
            browser.MaxReferencesReturned = 100;

            //Use mouse to control browsing item 
            browser.ContinueUntilDone = false;
            browser.MoreReferences += M_browser_MoreReferences;

            // Collects the items created by this browse and its MoreReferences batches for the
            // property read at the end.
            getpropertiesitems.Clear();

            List<Resource> rl;
            try
            {
                // A URL ending in this fixed path suffix, compared in lower case, forces an
                // Objects browse.
                if (Url.ToLower().EndsWith("/OpcExpert".ToLower())) BrowseType = UaBrowseType.Objects;
                // Without open communication, no browse call is made and only the existing
                // Branches and Items are returned.
                if (m_communicationopen == true)
                {
                    switch (BrowseType)
                    {
                        case UaBrowseType.Objects:
                            referenceDescriptionCollection = browser.Browse(ObjectIds.ObjectsFolder);
                            break;
                        case UaBrowseType.Types:
                            referenceDescriptionCollection = browser.Browse(ObjectIds.TypesFolder);
                            break;
                        case UaBrowseType.Views:
                            referenceDescriptionCollection = browser.Browse(ObjectIds.ViewsFolder);
                            break;
                        default:
                            referenceDescriptionCollection = browser.Browse(ObjectIds.RootFolder);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A browse failure returns an empty list rather than the existing nodes.
                LogTrace.WriteError("An error occurred browsing the \"" + UserFriendlyName + "\" UA server.  The error was: " + ex.ToString());
                rl = new List<Resource>();
                return rl;
            }

            if (referenceDescriptionCollection != null)
            {

                foreach (ReferenceDescription reference in referenceDescriptionCollection)
                {
                    LogTrace.WriteImportantInfo("23111533 - Browse() Done NOT Connected name: " + reference.ToString() + " url: " + this.Url);

                    Resource r = null;
                    LogTrace.WriteInfo(reference.NodeClass.ToString());
                    LogTrace.WriteInfo(reference.NodeId.ToString());
                    // Objects fall through to branch creation below. Variables become or refresh
                    // items and skip it. Any other node class, methods included, is only logged
                    // here, while the MoreReferences handler does add methods as items.
                    switch (reference.NodeClass.ToString())
                    {
                        case "Object":
                            break;
                        case "Variable":
                            if (ItemExists(reference.NodeId.ToString()) == true)
                            {
                                EItem item;
                                Items.TryGetValue(reference.NodeId.ToString(), out item);
                                (item as UAItem)?.UpdateItemValues(reference);
                            }
                            else
                            {
                                r = new UAItem(this, reference);
                                Items.Add((r as EItem).GetItemIdentifier(), (r as UAItem));

                                // Only newly created items are queued for the property read.
                                getpropertiesitems.Add(r as EItem);
                            }

                            continue;
                        default:

                            LogTrace.WriteWarning("Not shown: " + reference.DisplayName?.ToString());
                            LogTrace.WriteWarning("NodeClass: " + reference.NodeClass.ToString());
                            LogTrace.WriteWarning("     " + reference.BrowseName?.ToString());
                            continue;
                    }

                    if ((this.BranchExists(reference.NodeId.ToString()) == false))
                    {
                        // For a node whose text does not start with a namespace-2 string id, a
                        // branch with the same display name, a namespace-2 string node id and no
                        // browse name is removed first, so only one of the two stays in Branches.
                        if (reference.ToString().StartsWith("ns=2;s=") == false)
                        {
                            var theKey = this.Branches.FirstOrDefault(x => (x.Value is UABranch) && (x.Value as UABranch).NodeIdentifier.DisplayName == reference.DisplayName && (x.Value as UABranch).NodeIdentifier.NodeId.ToString().StartsWith("ns=2;s=") && (x.Value as UABranch).NodeIdentifier.BrowseName == null).Key;
                            if (String.IsNullOrEmpty(theKey) == false)
                                this.Branches.Remove(theKey);
                        }

                        r = new UABranch(this, reference);
                        Branches.Add((r as UABranch).GetIdentifier(), r as EBranch);
                    }



                }
            }

            // Properties are read in one call for all new items, and only when
            // Options.GetPropertiesOnBrowse is set.
            if (getpropertiesitems.Count > 0)
                if (Options.GetPropertiesOnBrowse)
                    GetItemProperties(getpropertiesitems, false);




            // Branches come before items in the result.
            values.AddRange(Branches.Values.Cast<Resource>());
            values.AddRange(Items.Values.Cast<Resource>());
            rl = values;
            return rl;

        }

        /// <summary>
        /// This is an event handler that fires while browsing against the UA Server
        /// </summary>
        private void M_browser_MoreReferences(Browser sender, BrowserEventArgs e)
        {
            // Handles one batch of references while a browse goes on. Folder-type nodes are
            // skipped, objects and object types become branches, variables and methods become or
            // refresh items keyed by node id text, and anything else is logged.
            foreach (ReferenceDescription referenceid in (List<ReferenceDescription>)e.References)
            {
                Resource r = null;

                // Only numeric node ids are compared with ObjectTypes.FolderType; the cast relies
                // on OPC UA numeric identifiers being stored as UInt32.
                if (referenceid.NodeId.IdType == IdType.Numeric)
                    if ((UInt32)referenceid.NodeId.Identifier == Opc.Ua.ObjectTypes.FolderType)
                    {
                        //Don't add these in because they're never used when making calls and they clog up the tree.
                        continue;
                    }

                switch (referenceid.NodeClass.ToString())
                {
                    case "Object":
                    case "ObjectType":
                        if (this.BranchExists(referenceid.NodeId.ToString()) == false)
                        {
                            r = new UABranch(this, referenceid);
                            Branches.Add((r as UABranch).GetIdentifier(), r as EBranch);
                        }
                        break;
                    case "Variable":
                        if (ItemExists(referenceid.NodeId.ToString()) == true)
                        {
                            EItem item;
                            Items.TryGetValue(referenceid.NodeId.ToString(), out item);
                            (item as UAItem)?.UpdateItemValues(referenceid);
                        }
                        else
                        {
                            r = new UAItem(this, referenceid);
                            Items.Add(referenceid.NodeId.ToString(), r as UAItem);
                            // Unlike the methods below, new variables are queued for the property
                            // read.
                            getpropertiesitems.Add(r as UAItem);
                        }
                        // HasItems is set for variables and methods, whether new or already known.
                        HasItems = true;
                        break;
                    case "Method":
                        if (ItemExists(referenceid.NodeId.ToString()) == true)
                        {
                            EItem item;
                            Items.TryGetValue(referenceid.NodeId.ToString(), out item);
                            (item as UAItem)?.UpdateItemValues(referenceid);
                        }
                        else
                        {
                            r = new UAItem(this, referenceid);
                            Items.Add(referenceid.NodeId.ToString(), r as UAItem);
                        }

                        HasItems = true;
                        break;
                    default:
                        LogTrace.WriteWarning("Not shown: " + referenceid.DisplayName?.ToString());
                        LogTrace.WriteWarning("NodeClass: " + referenceid.NodeClass.ToString());
                        LogTrace.WriteWarning("     " + referenceid.BrowseName?.ToString());

                        continue;
                }
            }

            ((List<ReferenceDescription>)e.References).Clear();

            // Counts batches; at m_browsenextmaxcalls the user is asked whether to go on. Because
            // the count is reset after each answer, a limit of 10 asks after the 10th, 20th and
            // 30th batch.
            m_currentbrowsecalls++;


            if (m_currentbrowsecalls == m_browsenextmaxcalls)
            {
                string message = String.Format(String.Format("We reached a browse limit of {0} browse calls on aerver  \"{1}\".  \n\n{2} Total items found so far.  \n\nContinue the browse?", m_currentbrowsecalls, this.UserFriendlyName, (this.Items.Count + this.Branches.Count)), Array.Empty<object>());
                if (CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(message, "OPC Expert", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    // Cancel stops the browse after this batch; a Yes answer just resets the count
                    // and keeps going.
                    e.Cancel = true;
                }
                m_currentbrowsecalls = 0; //reset
            }

        }

        public NamespaceTable GetNamespaceTable()
        {
            // Null when no session exists.
            return m_session?.NamespaceUris;
        }

        public string ReturnCurrentDirectory()
        {
            // Returns the process's current working directory, which can differ from the
            // executable's folder.
            return Environment.CurrentDirectory;
        }

        #region Connect

        /// <summary>
        /// Makes one first connection attempt under a lock on this instance, so Connect calls on
        /// the same server run one after another. A ServiceResultException, bare or inside an
        /// AggregateException, opens the connection dialog, and a true answer retries at once with
        /// no wait. Any other failure, or a declined dialog, marks the server failed and hands the
        /// exception to CheckException and DatapoolReconnect; this method itself does not rethrow
        /// it.
        /// </summary>
        public override void Connect()
        {

            lock (this)
            {
                LogTrace.WriteMethodLog(true, "Connect: " + this.Url.ToString());
                Connected = false;
                this.BState = Resource.BaseState.Waiting;
                this.State = EServer.ServerState.None;
                this.CurrentAction = ServerAction.Connecting;

                this.ResourceInfo.Clear();

                // Builds the client configuration; whatever it returns is replaced by the session
                // created below, or by null on failure.
                this.m_session = CreateConfiguration();
                LogTrace.WriteInfo("17042523 - Done certificate for: " + this.UserFriendlyName);

                Exception codedException = null;
                while (true)
                {
                    try
                    {

                        LogTrace.WriteImportantInfo("17042525 - Create session for: " + this.UserFriendlyName);
                        // .Result wraps a failing task's exception in an AggregateException, which
                        // the second catch handles.
                        this.m_session = UASession.Create(this, m_configuration, m_defaultendpoint, false, m_sessioname, (uint)m_configuration.ClientConfiguration.DefaultSessionTimeout, m_identity, null).Result; ;
                        LogTrace.WriteImportantInfo("17042525.1 - Finished creating session for: " + this.UserFriendlyName);

                    }
                    catch (ServiceResultException sre)
                    {
                        if (PrompConnectionDialog(sre))
                        {
                            // continue leaves the try while codedException is still null, so the
                            // finally block does nothing and the loop creates the session again.
                            continue;
                        }
                        //Need to throw the exception so it reports all the way back and doesn't go to Done.
                        codedException = sre;
                    }
                    catch (AggregateException aex)
                    {

                        ServiceResultException sre = aex.InnerException as ServiceResultException;
                        if (sre != null)
                        {
                            if (PrompConnectionDialog(sre))
                            {
                                continue;
                            }
                            //Need to throw the exception so it reports all the way back and doesn't go to Done.
                            codedException = (sre == null) ? aex : sre;
                        }
                        else
                            codedException = aex;


                    }
                    catch (Exception ex)
                    {
                        codedException = ex;
                    }
                    finally
                    {
                        // Runs on every exit from the try, but only a failure that was not retried
                        // has set codedException.
                        if (codedException != null)
                        {
                            this.m_session = null;
                            this.State = ServerState.Fail;
                            this.BState = Resource.BaseState.Disconnected;
                            CheckException(codedException);
                            LogTrace.WriteError("An error occurred opening the session to the UA Server \"" + GetOriginalName + "\": " + codedException.ToString());

                            //Trying to reconnect.  Otherwise just wait.
                            DatapoolReconnect(codedException);
                        }
                    }

                    // Reached after a success or a recorded failure; only a retry from the dialog
                    // loops.
                    break;
                }


                // Called after a failure too, with m_session null.
                DoneConnect();
                LogTrace.WriteMethodLog(false, "Connect: " + this.Url.ToString());
            }
        }

        #endregion

        public ApplicationConfiguration LoadConfigurationFile()
        {
            // Uses the location from GetConfigurationFileLocation.
            string filelocation = GetConfigurationFileLocation();
            return LoadConfigurationFile(filelocation);
        }
        /// <summary>
        /// Loads the UA client configuration from the given file into m_configuration and falls
        /// back to an empty default one. In both cases it installs a UACertificateValidator whose
        /// CertificateValidation event goes to CertificateValidator_CertificateValidation.
        /// </summary>
        public ApplicationConfiguration LoadConfigurationFile(string filelocation)
        {

            ApplicationInstance application = new ApplicationInstance
            {
                ConfigSectionName = "OPCExpert.UA.PluginServer",
                ApplicationType = ApplicationType.Client
            };
            try
            {
                // A load that throws is only logged, which leaves any m_configuration from an
                // earlier load in place; the defaults below apply only when none exists.
                m_configuration = application.LoadApplicationConfiguration(filelocation, true).Result;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(24111505, ex);
            }

            if (m_configuration == null)
            {
                LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (" + filelocation + ")");
                LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                // The defaults have empty client and security sections; the validator set here is
                // replaced right after.
                m_configuration = new ApplicationConfiguration
                {
                    ClientConfiguration = new ClientConfiguration(),
                    CertificateValidator = new CertificateValidator(),

                    SecurityConfiguration = new SecurityConfiguration(),

                };
            }



            // create the certificate validator
            m_configuration.CertificateValidator = new UACertificateValidator(m_configuration);
            // Detaching before attaching keeps the handler attached once on this validator.
            m_configuration.CertificateValidator.CertificateValidation -= CertificateValidator_CertificateValidation;
            m_configuration.CertificateValidator.CertificateValidation += CertificateValidator_CertificateValidation;


            return m_configuration;
        }

        /// <summary>
        /// Makes sure "path/Client Certificate Stores" and its RejectedCertificates and
        /// AcceptedCertificates folders exist, and returns the store folder that the two checks
        /// below expect as their path. Existing folders are left alone, so calling it again changes
        /// nothing.
        /// </summary>
        private string CreateClientCertificateStore(string path)
        {
            path = Path.Combine(path, "Client Certificate Stores");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            if (!Directory.Exists(Path.Combine(path, "RejectedCertificates")))
                Directory.CreateDirectory(Path.Combine(path, "RejectedCertificates"));

            if (!Directory.Exists(Path.Combine(path, "AcceptedCertificates")))
                Directory.CreateDirectory(Path.Combine(path, "AcceptedCertificates"));

            return path;
        }

        /// <summary>
        /// Trusted means a file for the certificate exists in AcceptedCertificates; only the file
        /// name is checked, not its contents. The name is "simple name [thumbprint]" plus .pfx with
        /// a private key or .cer without, with each "/" turned into "_". For example, subject
        /// Line/2 with thumbprint AB12 and no key gives "Line_2 [AB12].cer".
        /// </summary>
        private bool IsTrustedServerCertifiate(string path, X509Certificate2 certificate)
        {
            path = Path.Combine(path, "AcceptedCertificates");
            string subjectname = certificate.GetNameInfo(X509NameType.SimpleName, false);
            string extension = CommonInterfaces.CertificateHelper.HasPrivateKey(certificate) ? ".pfx" : ".cer";
            return File.Exists(Path.Combine(path, (subjectname + " [" + certificate.Thumbprint + "]" + extension).Replace("/", "_")));
        }

        /// <summary>
        /// Uses the same file-name rule, looked up in RejectedCertificates. A certificate can have
        /// files in both folders, and each method answers only for its own.
        /// </summary>
        private bool IsRejectedServerCertifiate(string path, X509Certificate2 certificate)
        {
            path = Path.Combine(path, "RejectedCertificates");
            string subjectname = certificate.GetNameInfo(X509NameType.SimpleName, false);
            string extension = CommonInterfaces.CertificateHelper.HasPrivateKey(certificate) ? ".pfx" : ".cer";
            return File.Exists(Path.Combine(path, (subjectname + " [" + certificate.Thumbprint + "]" + extension).Replace("/", "_")));
        }

        #endregion
    }
}
