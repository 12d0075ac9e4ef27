/*
 * Manages the connection lifecycle of an OPC UA client resource. It builds the client
 * configuration and endpoint settings, opens a session and keeps retrying after the connection is
 * lost. When a session is recreated, it repoints the wrapper subscriptions and items at the new
 * SDK objects through their Handle values. CreateConfiguration loads saved credentials into
 * m_identity and prepares m_defaultendpoint, so it runs before session creation; Connect and
 * Reconnect then hand off to DoneConnect. Reconnect and the countdown timer share IsReconnecting
 * and ReconnectingIn, which drive "ReconnectState" notifications, while browsing, method calls,
 * update-rate probing and data-change wiring all use the shared m_session.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Threading;
using System.Linq;
using Resources.Extensions;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using Debugging;
using System.Drawing.Design;
using Xi.Common.Support.Serialization;
using Opc.Uaold.Client;
using Opc.Uaold;
using System.Security.Cryptography.X509Certificates;
using Resources.Modals;
using Utility = Opc.Uaold.Utils;

namespace Resources
{
    public partial class UAServerOLD : EServer, IXmlSerializable, IHistorical
    {
        ///For the UA Server the additional parameters passed are:
        ///1. int time between reconnect attempts. This gets overriden with the ReconnectTime member variable during the actual process.
        internal override void Reconnect(params object[] parameters)
        {
            // Runs the whole retry cycle on the calling thread and blocks it. Each pass is a
            // countdown of one-second sleeps, then creating or recreating the session, then
            // DoneConnect and an optional resubscribe. The cycle repeats until Connected is true,
            // or until it is cancelled by clearing IsReconnecting or by the computer becoming
            // disconnected.
            LogTrace.WriteMethodLog(true, "Reconnect(): " + UserFriendlyName);

            // A second caller arriving while a cycle runs only logs and leaves; the gotos below
            // jump past this check, so only outside entries are turned away.
            if (IsReconnecting)
            {
                LogTrace.WriteError("We are already reconnecting to the " + UserFriendlyName + " server.");
                LogTrace.WriteMethodLog(false, "Reconnect(): " + UserFriendlyName);
                return;
            }

            // ResubscribeOnConnect is forced false during the attempts, and the caller's value is
            // put back before the resubscribe decision and on each return.
            var savesettingresubscribeonconnect = ResubscribeOnConnect;
            ResubscribeOnConnect = false;

            // parameters[0] must be a boxed int giving the first countdown in seconds; an empty
            // array or another type throws here, outside the try block.
            int reconnecttime = (int)parameters[0];

        // Re-entry point for the gotos below. When reached with IsReconnecting still true, the
        // body is skipped and the flag is cleared after the try. Checkconnectedstate then sends
        // control back here, so the next pass starts with a fresh countdown.
        reconnect:
            Console.WriteLine("Attempting to reconnect");
            this.BState = Resource.BaseState.None;
            try
            {
                if (!IsReconnecting)
                {
                    IsReconnecting = true;
                    while (!Connected)
                    {
                        ReconnectingIn = reconnecttime;
                        // Counts ReconnectingIn down from reconnecttime to 1, one second per step.
                        // With reconnecttime 5 there are five notifications (5, 4, 3, 2, 1) and
                        // about five seconds of sleep before the attempt.
                        for (; ReconnectingIn > 0; ReconnectingIn--)
                        {
                            // Checked once per step, so a cancel takes effect within about a
                            // second. This exit restores ResubscribeOnConnect, clears
                            // IsReconnecting and sets ReconnectingIn to -1, the value this class
                            // uses when no countdown is running.
                            if (!IsReconnecting || Computer.State == EComputer.ComputerState.Disconnected)
                            {
                                Console.WriteLine("We are returning from a reconnect attempt. *****");
                                LogTrace.WriteInfo("16062001 Reconnect Server: " + UserFriendlyName);
                                ReconnectingIn = -1;
                                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                                LogTrace.WriteMethodLog(false, "Reconnect(): " + UserFriendlyName);
                                ResubscribeOnConnect = savesettingresubscribeonconnect;
                                IsReconnecting = false;
                                return;
                            }

                            //Send notification telling users we are in trybackground thread 
                            //process and are waiting for trying again.
                            try
                            {
                                // A failing log write or property-changed handler must not end the
                                // retry loop, so any exception from this notification is
                                // discarded.
                                LogTrace.WriteInfo("16061421 - " + ReconnectingIn.ToString() + " seconds before reconnecting to " + UserFriendlyName);
                                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                            }
                            catch (Exception) { }
                            Thread.Sleep(1000);
                        }

                        //We are reconnecting now.
                        ReconnectingIn = -1;
                        // While the attempt itself runs, observers of ReconnectState see -1 rather
                        // than a countdown.
                        OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));

                        //If the session object does not exist yet create it (i.e. First time through)
                        if (m_session == null && IsReconnecting)
                        {
                            Console.WriteLine("Attempting to create a session object....");
                            // Loads saved credentials into m_identity, resolves the endpoint and
                            // applies its transport settings before the first session is created.
                            CreateConfiguration();

                            try
                            {
                                m_session = Session.Create(
                                    m_configuration,
                                    m_defaultendpoint,
                                    false,
                                    m_sessioname,
                                    (uint)(m_configuration.ClientConfiguration.DefaultSessionTimeout),
                                    m_identity,
                                    null);
                                ResubscribeOnConnect = true;

                                // A freshly created session needs no recreate or remapping, so the
                                // loop is left at once and DoneConnect runs next.
                                break;
                            }
                            catch (ServiceResultException) { }
                            catch (Exception)
                            {
                                LogTrace.WriteError(String.Format("An error occurred trying to Create a session for the server: {0} - {1}",
                                    UserFriendlyName, this.Computer.UserFriendlyName));
                            }

                            //Next time we run through this set the resubscribeonconnect to true . 
                            //since the first attempt we can try to Recreate the session. The subsequent
                            //runs will just reconnect.
                            ResubscribeOnConnect = true;

                            // Creation failed. Later countdowns use the ReconnectTime property
                            // instead of the caller's first value, and the next pass tries to
                            // create again because m_session is still null.
                            if (m_session == null)
                            {
                                reconnecttime = ReconnectTime;
                                continue;
                            }
                        }

                        //If the user is not in state of reconnect then return.
                        if (!IsReconnecting)
                        {
                            // Reached when a cancel arrived after the countdown; IsReconnecting is
                            // already false here, so only the countdown display and the saved
                            // setting are restored.
                            ReconnectingIn = -1;
                            OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
                            Console.WriteLine("We are returning from a reconnect attempt 2. *****");
                            ResubscribeOnConnect = savesettingresubscribeonconnect;
                            return;
                        }

                        //Our first step in recreating the session is to Check if we can reach the server port.
                        //We do not want to Attempt to even recreate the session if the check fails.
                        if (!Computer.CheckPort(
                            (new System.Uri(m_defaultendpoint.Description.EndpointUrl)).Port, 10000))
                        {
                            // Port closed or not reachable within the given 10000 timeout: the
                            // recreate is skipped and the countdown repeats with the same
                            // reconnecttime.
                            continue;
                        }


                        try
                        {

                            LogTrace.WriteInfo("Attempting to recreate the session...");

                            Session newsession = null;
                            // With RunStartSequence, a brand-new session is opened with a
                            // 10-minute timeout (600000 ms) and no remapping, because the start
                            // sequence after DoneConnect rebuilds the subscriptions.
                            if (RunStartSequence)
                                newsession = Session.Create(
                                    m_configuration,
                                    m_defaultendpoint,
                                    false,
                                    m_sessioname,
                                    (uint)(TimeSpan.FromMinutes(10).TotalMilliseconds),
                                    m_identity,
                                    null);
                            else
                            {
                                // The recreated session carries new SDK subscription objects, so
                                // the wrapper references are remapped next.
                                newsession = Session.Recreate(m_session);

                                LogTrace.WriteInfo("Finished attempting to recreate the session...");
                                if (!UpdateMonitoredItemReferences(m_session.Subscriptions, newsession.Subscriptions))
                                {
                                    // If remapping stops part way, a full resubscribe on connect
                                    // is requested in place of the partial mapping.
                                    LogTrace.WriteError("Updating the monitored item references has failed, possibly due to an interrupted connection when connecting to the UA server.");
                                    LogTrace.WriteError("Resorting to Re-adding all subscriptions and items.");

                                    if (!RunStartSequence) ResubscribeOnConnect = true;
                                }
                            }

                            //Shut down the old session.
                            try
                            {
                                // Failures while letting go of the old session are only logged, so
                                // a broken old channel cannot stop the switch to the new session.
                                if (m_session != null) m_session.Reconnect();//Let the connection go

                                if (m_session != null) m_session.Close();
                            }
                            catch (Exception e)
                            {
                                LogTrace.WriteWarning("The old session was not successfully reconnected and disposed of: " + e.ToString());
                            }

                            // The new session takes over only after the old one has been shut
                            // down, and later countdowns use ReconnectTime.
                            m_session = newsession;
                            reconnecttime = ReconnectTime;
                            break;
                        }
                        catch (ServiceResultException e)
                        {
                            //See if an error occurred by updating user from server
                            if (e.InnerResult?.StatusCode == StatusCodes.BadSecurityChecksFailed ||
                                e.StatusCode == StatusCodes.BadSecurityChecksFailed)
                            {
                                //Update the user from the server again. The second attempt should succeed.
                                DefaultEndpoint.UpdateFromServer();
                                // After the endpoint is refreshed from the server, control jumps
                                // back to the reconnect label and re-enters the cycle in the way
                                // described there.
                                goto reconnect;
                            }

                            //If we send a request to reconnect but the session is already closed. We want to 
                            //create a new session.
                            if (e.InnerResult?.StatusCode == StatusCodes.BadSessionClosed ||
                                e.StatusCode == StatusCodes.BadSessionClosed)
                                m_session = null;

                            // A closed session cannot be recreated, so m_session was cleared above
                            // and the next pass creates a new session instead.
                            LogTrace.WriteError("An error occurred attempting to recreate the session: " + e.Message);
                            // Leaving the loop this way skips DoneConnect; if the server is still
                            // not connected, the cycle restarts through the reconnect label.
                            goto checkconnectedstate;
                        }
                        catch (Exception e)
                        {
                            LogTrace.WriteError("A general error occurred attempting to recreate the session: " + e.Message);
                            goto checkconnectedstate;
                        }
                    }

                    Console.WriteLine("Running doneconnect...");
                    // Runs after every successful create or recreate; Connected is read right
                    // after it to decide whether the cycle is finished.
                    DoneConnect();

                    //If we still are not connected set the time between reconnects to the default again.
                    if (!Connected)
                    {
                        reconnecttime = ReconnectTime;
                        // Still not connected: the countdown goes back to ReconnectTime and the
                        // cycle restarts through checkconnectedstate.
                        goto checkconnectedstate;
                    }


                    ResubscribeOnConnect = savesettingresubscribeonconnect;

                    //Subscribe or run startup sequence
                    if (ResubscribeOnConnect)
                    {
                        if (RunStartSequence)
                        {
                            //We are in the run start sequence, so we delete the subscriptions and start again.
                            foreach (ISubscription uasubscriptionOLD in Subscriptions)
                            {
                                // Each subscription's items are handed back together with its
                                // update rate. Subscriptions is then cleared, and the start
                                // sequence runs again.
                                AddItemsToSubscriptionManager(
                                    uasubscriptionOLD.UpdateRate,
                                    uasubscriptionOLD.Items.ToList<EItem>());
                            }
                            Subscriptions.Clear();

                            InitiateStartSequence();
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                    }
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // An interrupt ends the cycle at once: the flag is cleared and the method returns
                // without the connected check, so no further attempts follow.
                LogTrace.WriteInfo("Finished shutting down the reconnecting of " + UserFriendlyName + " server from the "
                    + this.Computer.UserFriendlyName + " computer...");
                LogTrace.WriteInfo("16062004 Reconnect Server: " + UserFriendlyName + ". Connected: " + Connected.ToString() + ". Computer State: " + Computer.State.ToString());
                ResubscribeOnConnect = savesettingresubscribeonconnect;
                this.IsReconnecting = false;
                LogTrace.WriteMethodLog(false, "Reconnect(): " + UserFriendlyName);
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // The runtime rethrows a ThreadAbortException at the end of this catch unless the
                // abort is reset, so the code after the try is not reached in that case.
                LogTrace.WriteInfo("Finished shutting down the reconnecting of " + UserFriendlyName + " server from the "
                    + this.Computer.UserFriendlyName + " computer...");
                LogTrace.WriteInfo("16062005 Reconnect Server: " + UserFriendlyName + ". Connected: " + Connected.ToString() + ". Computer State: " + Computer.State.ToString());
            }
            catch (Exception)
            {
                // Any other failure is only logged. Control falls through to clear the flag and,
                // if the server is still disconnected, starts a new cycle.
                LogTrace.WriteInfo("Finished shutting down the reconnecting of " + UserFriendlyName + " server from the "
                    + this.Computer.UserFriendlyName + " computer...");
                LogTrace.WriteInfo("16062006 Reconnect Server: " + UserFriendlyName + ". Connected: " + Connected.ToString() + ". Computer State: " + Computer.State.ToString());
            }


            //Make sure that the reconnect loop has been ended.
            this.IsReconnecting = false;

        // Shared exit check: a connected server ends the method. Otherwise control returns to the
        // reconnect label, which restarts the cycle once IsReconnecting is false.
        checkconnectedstate:
            Console.WriteLine("CheckConnectedState: " + Connected.ToString());
            if (!Connected)
            {
                goto reconnect;
            }

            LogTrace.WriteMethodLog(false, "Reconnect(): " + UserFriendlyName);
        }

        #region Reconnect under different circumstances.
        /// <summary>
        /// Ignores both arguments and returns whatever m_identity holds, so a renewal uses the
        /// identity last set by PromptForUserIdentity or the saved credentials.
        /// </summary>
        private IUserIdentity M_session_RenewUserIdentity(Session session, IUserIdentity identity)
        {
            return m_identity;
        }

        /// <summary>
        /// The monitored item references for subscriptions need to be updated.  After we have
        /// recreated the session we will have new subscription references for every subscription
        /// that is already in the session, so we need to map every one of those.  We do this by 
        /// mapping back to the server using the Handle variable.
        /// </summary>
        /// <param name="oldinnersubscriptions">The old subscriptions.</param>
        /// <param name="newinnersubscriptions">The new subscriptions.</param>
        bool UpdateMonitoredItemReferences(
            IEnumerable<Opc.Uaold.Client.Subscription> oldinnersubscriptions,
            IEnumerable<Opc.Uaold.Client.Subscription> newinnersubscriptions)
        {
            // Returns false at the first subscription or item that cannot be matched. Mappings
            // made before that point stay in place, and the caller then requests a full
            // resubscribe.
            LogTrace.WriteMethodLog(true, "UpdateMonitoredItemReferences");

            foreach (Opc.Uaold.Client.Subscription oldinnersubscription in oldinnersubscriptions)
            {
                // Handle holds the wrapper UASubscriptionOLD; an old SDK subscription without one
                // cannot be matched.
                UASubscriptionOLD uasubscription = oldinnersubscription.Handle as UASubscriptionOLD;

                if (uasubscription == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the old subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                // find the new subscription.
                Opc.Uaold.Client.Subscription newinnersubscription = newinnersubscriptions.FirstOrDefault(
                    s => s.Handle == uasubscription);

                // No new SDK subscription carries this wrapper as its Handle, so it cannot be
                // repointed.
                if (newinnersubscription == null)
                {
                    LogTrace.WriteError("We cannot find the Handle for the UA subscription on the new subscription.");
                    LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                    return false;
                }

                // assign the new subscription
                uasubscription.InnerSubscription = newinnersubscription;

                // now go through all of the items.

                foreach (Opc.Uaold.Client.MonitoredItem olditem in oldinnersubscription.MonitoredItems)
                {
                    EItem theuaitem;

                    // FastItems is keyed by the SDK ClientHandle, which belongs to the monitored
                    // item. Each entry is therefore looked up under the old handle and re-keyed
                    // under the new one below.
                    uasubscription.FastItems.TryGetValue(olditem.ClientHandle, out theuaitem);

                    if (theuaitem == null)
                    {
                        LogTrace.WriteError("Could not find item " + olditem?.DisplayName +
                            " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    // Removing the entry before adding it back keeps a single entry per item, even
                    // when the old and new handles are equal.
                    uasubscription.FastItems.Remove(olditem.ClientHandle);

                    // New monitored items carry the wrapper item as Handle, so the wrapper found
                    // above identifies its replacement.
                    Opc.Uaold.Client.MonitoredItem newitem = newinnersubscription.MonitoredItems.FirstOrDefault(
                        m => m.Handle == theuaitem);

                    if (newitem == null)
                    {
                        LogTrace.WriteError("Could not find item " + theuaitem.BrowsePath +
                            " in the new subscription.  It potentially could have not been added successfully before a loss of connection.");
                        LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
                        return false;
                    }

                    (theuaitem as UAItemOLD).MonitoredItem = newitem;
                    uasubscription.FastItems.Add(newitem.ClientHandle, theuaitem);
                }
            }

            LogTrace.WriteMethodLog(false, "UpdateMonitoredItemReferences");
            return true;
        }
        #endregion

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            // Intercepts the internal ReconnectStart and ReconnectComplete names, which drive the
            // countdown timer, and republishes them to base as ReconnectState, so listeners see
            // only that name.
            if (edata.PropertyName == "ReconnectStart")
            {
                this.ReconnectingIn = this.ReconnectTime;
                // One-shot timer, due in 1000 ms with period -1 (no repeat). timercallback rearms
                // it after each tick, so callbacks cannot overlap.
                m_countdowntimer = new Timer(timercallback, null, 1000, -1);
                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "ReconnectComplete")
            {
                // Disposes the timer created by ReconnectStart, which must have run first.
                m_countdowntimer.Dispose();
                ReconnectingIn = -1;
                edata = new PropertyChangedEventArgs("ReconnectState");
            }
            else if (edata.PropertyName == "ServerState")
            {
                if (State == ServerState.Disconnected)
                {
                    // On disconnect, a countdown in progress (ReconnectingIn differs from
                    // ReconnectTime) is cleared to -1 and announced through a nested
                    // ReconnectState event, which this method passes straight to base. A value
                    // still equal to ReconnectTime is left alone.
                    if (ReconnectingIn != ReconnectTime)
                    {
                        ReconnectingIn = -1;
                        OnPropertyChanged(sender, new PropertyChangedEventArgs("ReconnectState"));
                    }

                    // The timer is stopped in either case, so no ticks follow a disconnect.
                    if (m_countdowntimer != null)
                        m_countdowntimer.Dispose();
                }
            }

            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Timer tick. Once IsReconnecting is false, it ends the countdown through
        /// ReconnectComplete. Otherwise it lowers ReconnectingIn by one, publishes ReconnectState
        /// and schedules the next single tick 1000 ms later; with ReconnectTime 10, the ticks
        /// report 9, 8, 7 and so on.
        /// </summary>
        private void timercallback(object state)
        {
            if (!IsReconnecting)
            {
                OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectComplete"));
                return;
            }

            this.ReconnectingIn--;
            OnPropertyChanged(this, new PropertyChangedEventArgs("ReconnectState"));
            m_countdowntimer.Change(1000, -1);
        }

        /// <summary>
        /// Lists the top level of the address space chosen by BrowseType, creating wrapper branches
        /// for Object nodes and wrapper items for Variable nodes. It returns every branch and item
        /// this server resource has cached, not only those found by this browse.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            var returnchildren = new List<Resource>();
            ReferenceDescriptionCollection references = null;

            // Connect is attempted only when the server is not already connected, and its outcome
            // is not checked here.
            if (!Connected)
                Connect();

            Browser browser = new Browser(m_session);

            List<EItem> lstItemsToAdd = new List<EItem>();  //For Performance for if the user has selected to request properties.

            try
            {
                // A URL ending in /OpcExpert, compared case-insensitively, switches BrowseType to
                // Objects and keeps that setting.
                if (Url.ToLower().EndsWith("/OpcExpert".ToLower()))
                    BrowseType = UaBrowseType.Objects;

                //Set the root based on what browse type we have.
                if (m_communicationopen)
                {
                    // Without open communication, references stays null and the method returns the
                    // cached branches and items unchanged.
                    switch (BrowseType)
                    {
                        case UaBrowseType.Objects:
                            references = browser.Browse(ObjectIds.ObjectsFolder);
                            break;
                        case UaBrowseType.Types:
                            references = browser.Browse(ObjectIds.TypesFolder);
                            break;
                        case UaBrowseType.Views:
                            references = browser.Browse(ObjectIds.ViewsFolder);
                            break;
                        default:
                            references = browser.Browse(ObjectIds.RootFolder); //Set default
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any browse failure returns an empty list, even when branches and items are
                // already cached.
                LogTrace.WriteError("An error occurred browsing the \"" + UserFriendlyName + "\" UA server.  The error was: " + ex.ToString());
                return new List<Resource>();
            }

            if (references != null)
                foreach (ReferenceDescription reference in references)   //Go through each
                {
                    Resource resource = null;

                    //Branch or item?
                    LogTrace.WriteInfo(reference.NodeClass.ToString());
                    LogTrace.WriteInfo(reference.NodeId.ToString());
                    // NodeClass is matched by its enum name; classes other than Object and
                    // Variable are only logged and never wrapped.
                    switch (reference.NodeClass.ToString())
                    {
                        case "Object":

                            // Known branches are neither recreated nor refreshed; only new Object
                            // nodes are added to Branches.
                            if (!BranchExists(reference.NodeId.ToString()))
                            {
                                resource = new UABranchOLD(this, reference);
                                Branches.Add(((UABranchOLD)resource).GetIdentifier(), resource as EBranch);
                            }

                            break;
                        case "Variable":

                            // Known variables are refreshed in place from the new reference; new
                            // ones are added to Items and queued for the property fetch.
                            if (ItemExists(reference.NodeId.ToString()))
                            {
                                EItem theitem;
                                if (Items.TryGetValue(reference.NodeId.ToString(), out theitem))
                                    if (theitem as UAItemOLD != null)
                                        (theitem as UAItemOLD).UpdateItemValues(reference);
                            }
                            else
                            {
                                resource = new UAItemOLD(this, reference);
                                Items.Add((resource as EItem).GetItemIdentifier(), resource as UAItemOLD);
                                lstItemsToAdd.Add(resource as EItem);
                            }

                            break;
                        default:
                            LogTrace.WriteWarning("Not shown: " + reference.DisplayName);
                            LogTrace.WriteWarning("NodeClass: " + reference.NodeClass.ToString());
                            LogTrace.WriteWarning("     " + reference.BrowseName?.ToString());
                            break;
                    }
                }


            // Properties are fetched once for all new items, and only when the
            // GetPropertiesOnBrowse option is on.
            if (lstItemsToAdd.Count > 0 && Options.GetPropertiesOnBrowse)
                GetItemProperties(lstItemsToAdd, false);

            //Create the list of results and and all the wellknown ids.
            returnchildren.AddRange(Branches.Values.Cast<Resource>());
            // Branches come before items in the result.
            returnchildren.AddRange(Items.Values.Cast<Resource>());

            return returnchildren;
        }

        /// <summary>
        /// Holds the instance lock for the whole attempt, including any credential dialog, so
        /// concurrent Connect calls run one after another. DoneConnect runs whatever the outcome,
        /// and a failure leaves m_session null, State Fail and BState Disconnected.
        /// </summary>
        public override void Connect()
        {
            lock (this)
            {
                LogTrace.WriteMethodLog(true, "Connect: " + Url.ToString());

                Connected = false;
                this.BState = Resource.BaseState.Waiting;
                this.State = ServerState.None;
                ResourceInfo.Clear();

                // CreateConfiguration returns the current m_session, or null when discovery or
                // certificate loading fails; Session.Create below runs regardless and replaces the
                // value on success.
                m_session = CreateConfiguration();

                LogTrace.WriteInfo("17042523 - Done certificate for: " + UserFriendlyName);

            // Retry point for a rejected identity. Each time the user confirms the credentials
            // dialog, session creation is tried again with the new m_identity, so repeated
            // rejections keep prompting until the dialog is cancelled.
            createsession:

                try
                {
                    m_session = Session.Create(
                        m_configuration,
                        m_defaultendpoint,
                        false,
                        m_sessioname,
                        (uint)(m_configuration.ClientConfiguration.DefaultSessionTimeout),
                        m_identity,
                        null);
                    LogTrace.WriteInfo("17042525 - Create session for: " + UserFriendlyName);
                }
                catch (ServiceResultException se)
                {
                    if (se.Result.StatusCode == StatusCodes.BadUserAccessDenied ||
                        se.Result.StatusCode == StatusCodes.BadIdentityTokenRejected)
                    {
                        LogTrace.WriteError("An error occurred opening the session to the UA Server\"" + GetOriginalName + "\".  The identity token was rejected: " + se.ToString());
                        LogTrace.WriteError("Showing the username and password box");

                        // The dialog is shown only in an interactive process; a non-interactive
                        // host falls straight through to the failure state.
                        if (Environment.UserInteractive)
                        {
                            if (PromptForUserIdentity())
                            {
                                goto createsession;
                            }
                        }
                    }

                    m_session = null;
                    this.State = ServerState.Fail;
                    this.BState = Resource.BaseState.Disconnected;

                    CheckException(se);

                    LogTrace.WriteError("An error occurred opening the session to the UA Server \"" + GetOriginalName + "\": " + se.ToString());
                }
                catch (Exception se)
                {
                    m_session = null;
                    this.State = ServerState.Fail;
                    this.BState = Resource.BaseState.Disconnected;

                    CheckException(se);
                    LogTrace.WriteError("An error occurred opening the session to the UA Server \"" + GetOriginalName + "\": " + se.ToString());
                }

                DoneConnect();

                LogTrace.WriteMethodLog(false, "Connect: " + Url.ToString());
            }
        }

        /// <summary>
        /// Resolves the path through GetConfigurationFileLocation and delegates to the overload,
        /// which also stores the result in m_configuration.
        /// </summary>
        public ApplicationConfiguration LoadConfigurationFile()
        {
            string filelocation = GetConfigurationFileLocation();
            return LoadConfigurationFile(filelocation);
        }

        public ApplicationConfiguration LoadConfigurationFile(string filelocation)
        {
            // Build the application configuration.

            Opc.Uaold.Configuration.ApplicationInstance application = new Opc.Uaold.Configuration.ApplicationInstance();
            // The section name and client application type are set on the instance before the file
            // at filelocation is loaded through it.
            application.ConfigSectionName = "OPCExpert.UA.PluginServer";
            application.ApplicationType = ApplicationType.Client;

            m_configuration = application.LoadApplicationConfiguration(filelocation, true);

            // When loading yields null, a blank configuration with new client, validator and
            // security parts is used. Later code that dereferences those members, such as
            // CreateConfiguration and AddCertificateToTrustList, then still finds objects.
            if (m_configuration == null)
            {
                LogTrace.WriteError("Unable to load the UA client configuration from the file path specified in the configuration of the exe (" + filelocation + ")");
                LogTrace.WriteError("Make sure the configuration file contains the filepath for the UA configuration.  Continuing with default values.");
                m_configuration = new Opc.Uaold.ApplicationConfiguration();
                m_configuration.ClientConfiguration = new ClientConfiguration();
                m_configuration.CertificateValidator = new Opc.Uaold.CertificateValidator();
                m_configuration.SecurityConfiguration = new SecurityConfiguration();
            }


            return m_configuration;
        }

        public void AddCertificateToTrustList(byte[] servercertificate)
        {
            try
            {
                // The certificate blob is parsed and handed to the validator as the trusted list.
                X509Certificate2 serverCertificate = Utility.ParseCertificateBlob(servercertificate);
                CertificateTrustList ctl = new CertificateTrustList();
                ctl.TrustedCertificates.Add(serverCertificate);
                m_configuration.CertificateValidator.Update(null, ctl, null);
            }
            catch (Exception e)
            {
                LogTrace.WriteWarning("Unable to write the certificate to the Certificate Trust Store");
                // Any failure, including a null m_configuration or an unreadable blob, is only
                // logged; the null-conditional chain keeps this logging from throwing.
                LogTrace.WriteWarning("Trust Store Location: " + m_configuration?.SecurityConfiguration?.TrustedIssuerCertificates?.StorePath);
                LogTrace.WriteWarning("Error: " + e.ToString());
            }
        }

        public void RemoveCertificateFromTrustList(byte[] servercertificate)
        {
            try
            {
                X509Certificate2 serverCertificate = Utility.ParseCertificateBlob(servercertificate);
                CertificateTrustList ctl = new CertificateTrustList();
                // Update receives a new, empty trust list, and the parsed certificate is not added
                // to it. Parsing still runs first, so an unreadable blob throws before Update, and
                // every exception is discarded.
                m_configuration.CertificateValidator.Update(null, ctl, null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Launches the prompt for user identity with a specific username and password value.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns>True if the credentials were valid</returns>
        public bool PromptForUserIdentity(string username = "", string password = "")
        {
            UsernameAndPassword dlg;
            // Saved credentials replace both arguments when either argument is empty and a saved
            // username exists. Reading them may also set DefaultEndpoint from the saved file.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                var creds = this.GetSavedCredentials();
                if (!String.IsNullOrEmpty(creds.Address))
                {
                    username = creds.Address;
                    password = creds.Password;
                }
            }

            dlg = new UsernameAndPassword(username, password);

            // OK only means the dialog was confirmed: the credentials go into m_identity unchecked
            // and are tested when the caller opens the next session.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CommonInterfaces.ServerCredentials creds = new CommonInterfaces.ServerCredentials(dlg.UserName, dlg.Password, false);

                // Saving writes the encrypted username and password plus the current endpoint
                // through SaveCredentials.
                if (dlg.SaveCredentials)
                    SaveCredentials(creds);

                m_identity = new UserIdentity(dlg.UserName, dlg.Password);

                return true;
            }

            // Cancelling leaves m_identity unchanged.
            return false;
        }

        /// <summary>
        /// Returns true only when the settings file existed and was deleted; a missing file or a
        /// delete error returns false.
        /// </summary>
        public bool ClearCredentials()
        {
            string filepath = GetConnectionSettingsFileName();
            if (File.Exists(filepath))
            {
                try
                {
                    File.Delete(filepath);
                    return true;
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("An error occurred deleting the credential file: " + ex.Message);
                    return false;
                }
            }

            return false;
        }

        public IList<object> CallMethod(Resource theobject, UAItemOLD themethod, params object[] args)
        {
            NodeId objectNodeId;
            // The target is a branch or an item; any other Resource type fails the cast to
            // UAItemOLD.
            if (theobject is UABranchOLD)
                objectNodeId = (NodeId)((UABranchOLD)theobject).NodeIdentifier.NodeId;
            else
                objectNodeId = (NodeId)((UAItemOLD)theobject).Item.NodeId;

            // The method node is the ExpandedNodeId of themethod's item narrowed to a NodeId
            // below; args go to the session call as input arguments in order.
            ExpandedNodeId nodeId = themethod.Item.NodeId;

            IList<object> IOutputArgs = null;
            try
            {
                IOutputArgs = m_session.Call(objectNodeId, (NodeId)nodeId, args);
            }
            catch (Opc.Uaold.ServiceResultException ex)
            {
                // A service fault is passed to CheckException and the method returns null; other
                // exceptions propagate to the caller.
                CheckException(ex);
            }

            return IOutputArgs;
        }

        /// <summary>
        /// Gets the username and password.
        /// </summary>
        private CommonInterfaces.ServerCredentials GetSavedCredentials()
        {
            // The settings file must have exactly three lines: encrypted username, encrypted
            // password and endpoint, as written by SaveCredentials. A missing or malformed file
            // yields empty credentials.
            string filepath = GetConnectionSettingsFileName();
            
            if (!File.Exists(filepath))
            {
                return new CommonInterfaces.ServerCredentials();
            }

            string[] info = File.ReadAllLines(filepath);

            if (info.Count() != 3) //Username, password, endpoint
            {
                LogTrace.WriteError("We were able to read the " + filepath + " file but the file was corrupt.");
                return new CommonInterfaces.ServerCredentials();
            }

            string username = info[0];
            string password = info[1];
            // A non-empty third line replaces DefaultEndpoint, so reading credentials can change
            // the endpoint used by the next session.
            if (!string.IsNullOrEmpty(info.ElementAtOrDefault(2)))
            {
                ConfiguredEndpoint defaultEndpoint = ParseEndpoint(info.ElementAtOrDefault(2));
                DefaultEndpoint = defaultEndpoint;
            }

            // Values read from the file are passed with true, whereas credentials built from typed
            // input use false.
            var creds = new CommonInterfaces.ServerCredentials(username, password, true);
            return creds;
        }

        private void SaveCredentials()
        {
            // Writes blank credentials but still records the current endpoint, keeping the
            // three-line layout.
            SaveCredentials(new CommonInterfaces.ServerCredentials("", "", false));
        }

        private void SaveCredentials(CommonInterfaces.ServerCredentials credentials)
        {
            string filepath = GetConnectionSettingsFileName();

            // An absent file is created empty first; if that fails, nothing is saved.
            if (!File.Exists(filepath))
            {
                try
                {
                    File.Create(filepath).Close();
                }
                catch (Exception)
                {
                    LogTrace.WriteError("We were able to read the " + filepath + " file but the file was corrupt.");
                    return;
                }
            }

            List<string> info = new List<string>();
            info.Add(credentials.EncryptedAddress);
            info.Add(credentials.EncryptedPassword);
            // m_defaultendpoint must be set here, because its text becomes the third line that
            // GetSavedCredentials parses back with ParseEndpoint.
            info.Add(this.m_defaultendpoint.ToString());

            File.WriteAllLines(filepath, info.ToArray());
        }

        public void LoadSavedCredentials()
        {
            CommonInterfaces.ServerCredentials creds = this.GetSavedCredentials();

            // With no saved username the identity is anonymous; otherwise it is built from the
            // saved username and password.
            if (String.IsNullOrEmpty(creds.Address))
                m_identity = new UserIdentity();
            else
                m_identity = new UserIdentity(creds.Address, creds.Password);
        }

        /// <summary>
        /// Saves the username and password.
        /// </summary>
        public void SaveConnectionInfo()
        {
            // A username identity is saved with its decrypted password, and an identity of another
            // kind writes nothing. No identity at all writes blank credentials together with the
            // endpoint.
            if (m_identity != null)
            {
                var userNameToken = m_identity.GetIdentityToken() as UserNameIdentityToken;
                if (userNameToken != null)
                    this.SaveCredentials(new CommonInterfaces.ServerCredentials(userNameToken.UserName, userNameToken.DecryptedPassword, false));
            }
            else
                this.SaveCredentials();
        }

        /// <summary>
        /// Sets m_identity from the saved file in the same way as LoadSavedCredentials.
        /// </summary>
        public void LoadConnectionInfo()
        {
            CommonInterfaces.ServerCredentials creds = this.GetSavedCredentials();

            if (String.IsNullOrEmpty(creds.Address))
                m_identity = new UserIdentity();
            else
                m_identity = new UserIdentity(creds.Address, creds.Password);
        }

        #region Session Creation
        /// <summary>
        /// Creates the configuration.
        /// </summary>
        /// <returns></returns>
        private Session CreateConfiguration()
        {
            //Load in our identity from our saved credentials.
            LoadSavedCredentials();

            // Despite its return type, this method creates no session. It prepares m_identity,
            // m_defaultendpoint and the validator, then returns m_session as it stands, or null
            // when discovery, certificate loading or the flag checks fail. Endpoints are
            // discovered only when there is neither a default endpoint nor a known endpoint list.
            if (m_defaultendpoint == null)
            {
                LogTrace.WriteInfo("17091101 - The default end point was empty.");

                if (m_endpoints == null || m_endpoints.Count == 0)
                {
                    LogTrace.WriteInfo("17091102 - The end point was empty.");

                    //We need to discover the endpoints that exist on our server to see which one is available.
                    if (!DiscoverEndPoints(false))
                    {
                        LogTrace.WriteInfo("17091103 - Could not discover any end points.");
                        LogTrace.WriteMethodLog(false, "Connect: " + Url.ToString());
                        return null;
                    }
                }
            }

            try
            {
                // A client certificate is loaded only for a secured endpoint. An ExpertException
                // from loading marks the server failed and aborts the setup with null.
                if (m_defaultendpoint.Description.SecurityMode != Opc.Uaold.MessageSecurityMode.None)
                {
                    LogTrace.WriteInfo("17091104 - Loading in the certificate.");
                    Certificate = LoadCertificate();
                    LogTrace.WriteInfo("17091105 - Done loading in the certificate.");
                }
            }
            catch (ExpertException eex)
            {
                BState = Resource.BaseState.Disconnected;
                State = ServerState.Fail;
                CheckException(eex, false);
                return null;
            }

            // Binary encoding is always used.
            bool binaryencoding = true;

            m_defaultendpoint.Configuration.UseBinaryEncoding = binaryencoding;
            // The channel and security-token lifetimes are 200000 ms (200 s), and the operation
            // timeout is 2000000 ms, about 33 minutes.
            m_defaultendpoint.Configuration.ChannelLifetime = 200000;
            m_defaultendpoint.Configuration.OperationTimeout = 2000000;
            m_defaultendpoint.Configuration.SecurityTokenLifetime = 200000;
            // MaxMessageSize is 16777216 bytes (16 MiB), and MaxStringLength stays just below it.
            m_defaultendpoint.Configuration.MaxMessageSize = 16777216; // there is a problem with the maxmessagesize on the initial connect.
            m_defaultendpoint.Configuration.MaxStringLength = 16646145; // Important for the webapi utilities.

            // Certificate-validation events from the validator are routed to
            // CertificateValidator_CertificateValidation.
            m_configuration.CertificateValidator.CertificateValidation +=
                new CertificateValidationEventHandler(CertificateValidator_CertificateValidation);

            // The server certificate advertised by the endpoint is added to the trust list before
            // connecting.
            AddCertificateToTrustList(m_defaultendpoint.Description.ServerCertificate);

            // Asks the SDK to refresh the endpoint description from the server before connecting.
            m_defaultendpoint.UpdateBeforeConnect = true;

            LogTrace.WriteInfo("17042524 - Create session for: " + UserFriendlyName);

            try
            {
                // CheckPublishError is set when the friendly name contains the tested marker
                // (upper-cased compare) or when the URL equals the discovery URL built from the
                // computer's browse path. It is never cleared here.
                if (UserFriendlyName.ToUpper().Contains("B&R"))
                    this.CheckPublishError = true;

                if (this.Url.ToLower() == this.CreateExpertUADiscoveryUrl(this.Computer.BrowsePath).ToLower())
                    this.CheckPublishError = true;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred creating a session: " + e.ToString());
                return null;
            }

            // Returns m_session unchanged, which is null on the first connect.
            return m_session;
        }
		
		/// <summary>
        /// Checks the Update Rate.
        /// Works with OPC UA Only
        /// </summary>
        /// <param name="rate">The update rate being checked. This parameter
        /// passes back the corrected update rate if the initial rate is not
        /// acceptable.</param>
        /// <returns>True if the requested update rate is acceptable, false if the
        /// server returns a different update rate.</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            LogTrace.WriteMethodLog(true, "Checkupdaterate");
            // Negative rates are clamped to 0 before probing.
            if (rate < 0)
                rate = 0;


            //This is the rate that we are initially asking for
            int initreqrate = rate;
            bool isquerying = false;

            ISubscription sub = null;
            // A temporary subscription probes the server. Keep-alive and lifetime are counts of
            // publishing intervals, and publishing is disabled, so the probe produces no
            // notifications.
            Subscription checkingSubscription = new Subscription();
            checkingSubscription.DisplayName = "testingSpeed";
            checkingSubscription.PublishingInterval = rate;
            checkingSubscription.KeepAliveCount = 50;
            checkingSubscription.LifetimeCount = 12000;
            checkingSubscription.MaxNotificationsPerPublish = 1000;
            checkingSubscription.Priority = 0;
            checkingSubscription.PublishingEnabled = false;

            try
            {
                LogTrace.WriteInfo("Checking update rate for the update rate of: " + rate.ToString());
                m_session.AddSubscription(checkingSubscription);

                checkingSubscription.Create();

                LogTrace.WriteInfo("Finished update rate for the update rate of: " + rate.ToString());
                // The revised interval is truncated to int. Any difference, higher or lower,
                // returns false with the revised rate written back through ref; for example,
                // asking 10 ms from a server whose minimum is 250 ms returns false with rate 250.
                if (checkingSubscription.CurrentPublishingInterval != initreqrate)
                {
                    isquerying = false;
                    rate = (int)checkingSubscription.CurrentPublishingInterval;
                }
                else
                {
                    isquerying = true;
                }

                // Always cancel the checking subscription
                try
                {
                    // The probe is removed even when the rates matched; a failed removal is only
                    // logged and does not change the result.
                    bool wassuccessfuldelete = m_session.RemoveSubscription(checkingSubscription);

                    if (!wassuccessfuldelete)
                    {
                        LogTrace.WriteError("14072598 - there was a problem canceling the test subscription in CheckUpdateRate.");
                    }
                }
                catch (Exception ex_)
                {
                    LogTrace.WriteError("14072599 - there was a problem canceling the test subscription in CheckUpdateRate. Exception: " + ex_.Message);
                }

                // A server that slows the rate down sets MaxUpdateRate to the revised rate; in the
                // example above it becomes 250.
                if (rate > initreqrate)
                {
                    //If the actual requested rate is less than the rate we can perform
                    //then set the max update rate as the highest rate that we know is possible.
                    MaxUpdateRate = rate;
                }

                // Otherwise MaxUpdateRate tracks the smallest accepted rate. Starting at -1, a
                // probe of 100 sets it to 100, a later 50 lowers it to 50, and a later 200 leaves
                // it at 50; a value of 0 is always replaced.
                if (!(rate >= MaxUpdateRate && MaxUpdateRate != -1) || (MaxUpdateRate == 0))
                {
                    //If the update rate is below our capable update rate, or the Maxupdate rate
                    //is invalid, we take the rate the server tells us it can perform.
                    MaxUpdateRate = rate;
                }
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                // Errors are passed to CheckException and then rethrown to the caller.
                throw ex;
            }

            // ScanRate is lowered to MaxUpdateRate when it is unset (-1) or slower; for example,
            // ScanRate 1000 with MaxUpdateRate 250 becomes 250.
            if (ScanRate == -1 ||
                ScanRate > MaxUpdateRate) ScanRate = MaxUpdateRate;


            LogTrace.WriteMethodLog(false, "Checkupdaterate");
            // True only when the server accepted the requested interval unchanged.
            return isquerying;
        }
        #endregion

        /// <summary>
        /// Session notifications go to the subscription's OnDataChange, and its DataChanged event
        /// goes to SubscriptionDataChanged. Each handler is removed before it is added, so repeated
        /// calls for the same subscription keep exactly one registration. The argument must be a
        /// UASubscriptionOLD, or the cast throws.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            m_session.Notification -= ((UASubscriptionOLD)subscription).OnDataChange;
            m_session.Notification += ((UASubscriptionOLD)subscription).OnDataChange;

            //SubscriptionDataChanged
            subscription.DataChanged -= SubscriptionDataChanged;
            subscription.DataChanged += SubscriptionDataChanged;
        }
    }
}
