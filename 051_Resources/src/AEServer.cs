using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;
using Debugging;
using Opc;
using Opc.Ae;
using OpcCom;
using Resources.Extensions;
using Server = Opc.Ae.Server;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Server")]
    public class AEServer : EServer, IXmlSerializable, IAlarmsConditions
    {
        #region Constructors
        /// <summary>
        /// Parameterless constructor used by XML deserialization. ReadXml sets up the state
        /// afterwards.
        /// </summary>
        internal AEServer() : base(null, null) { }
        public AEServer(Resource parent, Object pointer) : base(parent, pointer)
        {
            // A null pointer skips SetServerInformation, so the names below are built from empty
            // ProgID and Description values.
            if (null != pointer) SetServerInformation();
            BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));
        }
        #endregion
        /// <summary>
        /// This will add a subscription to the server that subscribes to all defined EventArea(s) for this
        /// OPC A&E server and attach to the OnDataChanged method.  
        /// </summary>
        public bool SubscribeToAllAlarmsAndEvents()
        {
            bool retval = false;

            int iRate = 0;
            bool bExists = false;
            AESubscription sub = null;
            try
            {
                // The "All" subscription is created with update rate 0, so a repeat call finds and
                // reuses the same subscription instead of adding another.
                sub = AddSubscription("All", true, ref iRate, ref bExists) as AESubscription;
            }
            catch (Exception)
            {
                return false;
            }
            if (null == sub)
            {
                return false;
            }
            // add all alarms items
            sub.AddItems(Items.Values.Where(i => i.UserFriendlyName == "All Alarms and Events").Cast<EItem>().ToList());
            sub.EnableItems(true);
            // The handler is attached only to a newly created subscription, so a reused one does
            // not get a second attachment.
            if (!bExists) AddDataChangedEvent(sub);
            sub.Enable(true);
            retval = true;
            return retval;
        }
        public Opc.Ae.Attribute[] GetEventAttributes(int eventcategory)
        {
            // This placeholder array is always replaced by the query result or discarded when the
            // exception is rethrown.
            var retval = new Opc.Ae.Attribute[10];
            try
            {
                retval = (Pointer as Server).QueryEventAttributes(eventcategory);
            }
            catch (Exception e)
            {
                LogTrace.WriteError(MethodBase.GetCurrentMethod().Name + e.ToString());
                throw;
            }

            return retval;
        }
        public Opc.Ae.Category[] GetEventCategories(EventType type)
        {
            var retval = new Opc.Ae.Category[10];
            try
            {
                retval = (Pointer as Server).QueryEventCategories((int)type);
            }
            catch (Exception e)
            {
                LogTrace.WriteError(MethodBase.GetCurrentMethod().Name + e.ToString());
                throw;
            }
            return retval;
        }
        #region EServer Overrides
        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the AEServer object, cast as an object.
        /// </summary>
        /// <returns></returns>
        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }
        public override void Connect()
        {
            LogTrace.WriteInfo("Entering connect");
            // reset the connection flag and mark that we're waiting on the connect call.
            Connected = false;
            if (BState != Resource.BaseState.Waiting) BState = Resource.BaseState.Waiting;
            // if we don't already have a pointer to the server, create one.
            if (Pointer == null)
            {
                URL url = new URL("opcae://" + (Computer.IsLocal ? Computer.BrowsePath : Computer.UserFriendlyName) + "/" + ProgID + "/" + AppID.ToString("B"));
                Opc.Ae.Server srv = new Server(new OpcCom.Factory(), url);
                srv.sProgId = ProgID;
                srv.gClsid = AppID;
                srv.Description = UserFriendlyName;
                Pointer = srv;
            }

            try
            {
                (Pointer as Opc.Server).Connect(); // establish the connection
            }
            catch (Exception e)
            {
                if (Computer.State == EComputer.ComputerState.Disconnected)
                {
                    // only show this message if the computer is disconnected.
                    LogTrace.WriteError("Exception in connect because the servers (" + UserFriendlyName + ") computer is disconnected.");
                    // Returns without calling DoneConnect, so BState stays Waiting and the
                    // Reconnecting state is left for the reconnect logic to act on.
                    State = EServer.ServerState.Reconnecting;
                    return;
                }

                LogTrace.WriteError("exception in connection to (" + UserFriendlyName + ") computer: " + e.ToString());

                // If the server reports that we're already connected, clone the server object
                // and attempt the connection again.
                if (e is AlreadyConnectedException)
                {
                    Pointer = (Pointer as Opc.Server).Clone();
                    // try to connect again..
                    try
                    {
                        (Pointer as Opc.Server).Connect();
                    }
                    catch (Exception newException)
                    {
                        LogTrace.WriteError(
                                             "Caught exception, and currently in server.cs Connect method. " +
                                             Environment.NewLine + Environment.NewLine + ToString() +
                                             "Exception : " + Environment.NewLine + Environment.NewLine + newException.ToString());

                        LogTrace.WriteError("Pointer Information : ");
                        LogTrace.WriteError(Environment.NewLine);
                        var gClsid = (Pointer as Server).gClsid;
                        if (gClsid == null)
                            LogTrace.WriteError("Pointer.gClsid : null");
                        else
                            LogTrace.WriteError("Pointer.gClsid : " + (Pointer as Server).gClsid.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        LogTrace.WriteError("Pointer.IsConnected : " + (Pointer as Server).IsConnected.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        var locale = (Pointer as Server).Locale;
                        if (locale == null)
                            LogTrace.WriteError("Pointer.Locale : null");
                        else
                            LogTrace.WriteError("Pointer.Locale : " + (Pointer as Server).Locale.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        var name = (Pointer as Server).Name;
                        if (name == null)
                            LogTrace.WriteError("Pointer.Name : null");
                        else
                            LogTrace.WriteError("Pointer.Name : " + (Pointer as Server).Name.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        if ((Pointer as Server).SupportedLocales == null)
                            LogTrace.WriteError("Pointer.SupportedLocales : null");
                        else
                            LogTrace.WriteError("Pointer.SupportedLocales : " +
                                                 (Pointer as Server).SupportedLocales.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        URL url1 = (Pointer as Server).Url;
                        if (url1 == null)
                            LogTrace.WriteError("Pointer.Url : null");
                        else
                            LogTrace.WriteError("Pointer.Url : " + (Pointer as Server).Url.ToString());

                        LogTrace.WriteError(Environment.NewLine);
                        CheckException(newException);
                        DoneConnect();
                        return;
                    }
                }
                else
                {
                    LogTrace.WriteError(
                                         "Caught exception, and currently in server.cs Connect() method. ServerCopy : " +
                                         Environment.NewLine + Environment.NewLine + ToString() + "Exception : " +
                                         Environment.NewLine + Environment.NewLine + e.ToString());
                    // Attempt to convert the 0x80004002 error code to the exception being passed back.
                    uint res = 0;
                    // HRESULT -2147467262 is 0x80004002 as a signed int, which is why the signed
                    // literal is compared with GetHRForException.
                    if (Marshal.GetHRForException(e) == -2147467262)
                    {
                        int index = e.Message.IndexOf("0x", 0);
                        // Index 0 is treated as not found as well, so a message that starts with
                        // "0x" also falls back to the default code.
                        if (index > 0)
                        {
                            // Takes the 8 hex digits that follow "0x" in the message. Substring
                            // throws if fewer than 8 characters remain, and the catch below falls
                            // back to 0x80004002.
                            string errCode = e.Message.Substring(index + 2, 8);
                            try
                            {
                                res = Convert.ToUInt32(errCode, 16);
                                // Rewraps the exception so that CheckException reads the HRESULT
                                // found in the message rather than the generic 0x80004002. A parse
                                // failure leaves e unchanged.
                                e = new InvalidCastException(e.Message, (int)res);
                            }
                            catch
                            {
                                res = 0x8000_4002;
                            }
                        }
                        else
                        {
                            res = 0x8000_4002;
                        }
                    }
                    CheckException(e, false);
                    DoneConnect();
                    return;
                }
            }

            // if we're here, we are connected to the server
            LogTrace.WriteInfo("After connect");
            // register for the server's shutdown event.
            SetServerShutdownMessage();

            LogTrace.WriteInfo("After shutdown message");
            DoneConnect();
        }
        /// <summary>
        /// This function will attempt to retrieve the server status from the connected OPC server interface.
        /// </summary>
        /// <returns>Returns an Opc.Da.ServerStatus object with the status of the connected OPC Server.</returns>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            // The AE status is fetched only to detect failure, and its values are not copied. On
            // success the returned DA status is default-constructed. On failure StatusInfo carries
            // the exception message.
            Opc.Da.ServerStatus sts = new Opc.Da.ServerStatus();
            try
            {
                Opc.Ae.ServerStatus stsa = (Pointer as Server).GetStatus();
            }
            catch (Exception e)
            {
                sts.VendorInfo = null;
                sts.ProductVersion = null;
                sts.StatusInfo = e.Message;
            }
            return sts;
        }
        /// <summary>
        /// This function will compare the proposed rate (in milliseconds) to the "Server's recommended" update rate.
        /// The function should be overloaded for each server type.  For AE servers, we don't need the Update Rate, so
        /// the base function immediately returns true.
        /// </summary>
        /// <param name="rate">The rate (in milliseconds) is passed in and the  servers recommended rate is returned.</param>
        /// <returns>Returns TRUE if the rate is less than or equal to the recommended rate by the server, returns 
        /// true if the server doesn't have a recommended rate (AE does not).</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }
        /// <summary>
        /// Disconnects this Server Object Instance from its OPC Server.
        /// </summary>
        public override void Disconnect()
        {
            StopSyncThreads();
            StopMonitoring();
            State = ServerState.Disconnected;
            // Create an Info Object to log the disconnection.
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
            {
                Source = GetType().Name,
                MessageLevel = Resources.ResourceInfo.Level.Information,
                ErrorCode = 0x87000000,
                Description = "Disconnected from " + UserFriendlyName + " successfully."
            };
            ResourceInfo.EnqueueIfUnique(info);
        }
        /// <summary>
        /// Overrides the abstract parent.
        /// </summary>
        /// <param name="template">Adds a subscription using a template.</param>
        /// <param name="exists">bool if the subscription was already added.</param>
        /// <returns>Returns the subscription that was added as a ISubscription object.</returns>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            // Copied into a local because the overload takes the rate by ref and may not be handed
            // a property.
            int updaterate = template.UpdateRate;
            return AddSubscription(template.Name, template.Enabled, ref updaterate, ref exists);
        }
        /// <summary>
        /// This function will add an existing subscription to the OPC server as an EventArea type subscription.
        /// If one already exists using that name, we don't add it again.
        /// </summary>
        /// /// <param name="sName">The requested Subscription friendly name</param>
        /// <param name="active">If active, you should spawn the update thread after adding the sub.</param>
        /// <param name="iUpdateRate">The update rate of this subscription.  Ignored for AE Subscriptions.</param>
        /// <param name="bExists">A bool reference that will be set to true if the subscription was already created.</param>
        /// <returns>Returns a ISubscription object defining the subscription that was created.</returns>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            // setup the subscription settings and local variables
            SubscriptionState opcSubState = new SubscriptionState();
            Subscription opcSubscription = null;
            AESubscription newSub = null;
            // setup the subscription state parameters
            opcSubState.Active = active;
            opcSubState.ClientHandle = sName;
            bExists = false;
            // attempt to add the subscription
            try
            {
                // search to find out if it already exists.
                foreach (AESubscription sub in Subscriptions.Values)
                {
                    // A match needs both the name and the update rate. The loop does not break, so
                    // with duplicates the last match is the one returned.
                    if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        newSub = sub;
                    }
                }
                // if it doesn't exist, add it.
                if (!bExists)
                {
                    try
                    {
                        // Active is forced to true here no matter what the caller asked for. The
                        // requested activation is applied later through newSub.Enable(active).
                        opcSubState.Active = true;
                        opcSubState.Name = sName;
                        // These trace lines record the subscription state sent to
                        // CreateSubscription, which helps diagnose servers that reject it.
                        LogTrace.WriteImportantInfo("24081401 - " + opcSubState.Active);
                        LogTrace.WriteImportantInfo("24081402 - " + opcSubState.Name);
                        LogTrace.WriteImportantInfo("24081403 - " + opcSubState.KeepAlive);
                        LogTrace.WriteImportantInfo("24081404 - " + opcSubState.ClientHandle);
                        LogTrace.WriteImportantInfo("24081405 - " + opcSubState.BufferTime);
                        LogTrace.WriteImportantInfo("24081406 - " + opcSubState.MaxSize);
                        // Create the Subscription
                        opcSubscription = (Subscription)((Opc.Ae.Server)Pointer).CreateSubscription(opcSubState);

                        // create the event filters
                        SubscriptionFilters filters = new SubscriptionFilters();
                        // 1. the opcspecifcation recommends that we modify the state to enable the subscription, this
                        //    is done because the "active" field is not guaranteed to be observered by all AE implementations.
                        opcSubState.Active = true; // force the subscription to be activated before setting filters.
                        opcSubscription.ModifyState((int)StateMask.Active, opcSubState);

                        newSub = new AESubscription(this, opcSubscription, sName, iUpdateRate);
                        // now add the subscription object to the subscriptions client handle.
                        opcSubState.ClientHandle = newSub;
                        opcSubscription.ModifyState((int)StateMask.ClientHandle, opcSubState);
                        // Set the activation from the state passed in.
                        if (active) newSub.Enable(active);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + ex.ToString());
                        // "throw ex" resets the stack trace. The outer catch then reports the
                        // error and returns null, so callers must check for null.
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
                return null;
            }
            if (!bExists)
            {
                // New subscriptions are keyed by name. TryAdd does nothing if the name is already
                // present with a different update rate.
                Subscriptions.TryAdd(newSub.Name, newSub);
            }
            return newSub;
        }

        private void sSub_EventChanged(EventNotification[] notifications, bool refresh, bool lastRefresh)
        {
            foreach (EventNotification notification in notifications)
            {
                Console.WriteLine(notification.SourceID + " " + notification.Message);
            }
        }

        /// <summary>
        /// This re-subscribes the items and returns them to their states.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems on Server: " + UserFriendlyName);
            FinishedResubscribing = false;
            // The subscriptions and their item lists are copied before ClearSubscriptions, because
            // they are rebuilt from this copy afterwards.
            var subscriptions = new Dictionary<ISubscription, List<EItem>>();
            var errorsubs = new Dictionary<ISubscription, List<EItem>>();
            // cache all subscriptions, and the items in the subscriptions
            foreach (var sub in Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Name);
                subscriptions.Add(sub, new List<EItem>());
                subscriptions[sub].AddRange(sub.Items);
            }
            // for each subscription in the cache, check that it exists in the OPC Server.
            // if it exists, join it and re-establish the connections.
            // if it doesn't exist, add it back.
            // reset the state of all items in the cache.
            LogTrace.WriteInfo("17060202 - Clear the subscriptions");
            ClearSubscriptions();
            LogTrace.WriteInfo("17060203 - Finished clearing the subscriptions");
            LogTrace.WriteInfo("17060204 - Subscription list: " + subscriptions.Count().ToString());

            foreach (var sub in subscriptions)
            {
                // skip all system items for this OPC server.
                if (sub.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }
                bool exists = false;
                // check that the subscription exists, and add it if it doesn't.
                LogTrace.WriteInfo("17060205 - AddSubscription: " + sub.Value.Count().ToString());
                ISubscription s = AddSubscription(sub.Key, ref exists);
                LogTrace.WriteInfo("17060206 - Finished AddSubscription: " + sub.Value.Count().ToString());
                if (s == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                    // A subscription that could not be recreated is remembered and put back into
                    // Subscriptions after the loop, so it is tried again on the next resubscribe.
                    errorsubs.Add(sub.Key, sub.Value);
                    continue;
                }
                // add the Data change event handler and add and enable the items to each subscription.
                if (!exists)
                {
                    LogTrace.WriteInfo("17060207 - AddDataChangedEvent: " + sub.Value.Count().ToString());
                    AddDataChangedEvent(s);
                    LogTrace.WriteInfo("17060208 - Finished AddDataChangedEvent: " + sub.Value.Count().ToString());
                }
                try
                {
                    if (!Options.GroupEnable)
                    {
                        foreach (var item in sub.Value)
                        {
                            List<EItem> loneItem = new List<EItem> { item };
                            LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + loneItem.Count().ToString());
                            // In this branch, each item goes into its own one-element list and is
                            // added separately, so one failing item does not stop the others.
                            if (loneItem.Count == 0 || !s.AddItems(loneItem))
                            {
                                LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + loneItem.Count().ToString());
                                ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                // don't enable server if there are no items.
                                if (loneItem.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    // Dequeue throws if the first item has no queued message. That
                                    // throw is caught by the catch below and logged.
                                    ResourceInfo info = loneItem.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(info);
                                    // Continuing here skips enabling this item and moves on to
                                    // the next one.
                                    continue;
                                }
                            }
                            LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + loneItem.Count().ToString());
                            s.EnableItems(loneItem.Where(i => i.Enabled).ToList(), true);
                            LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + loneItem.Count().ToString());
                        }
                    }
                    else
                    {
                        LogTrace.WriteInfo("17060209 - Adding the items to the subscription : " + sub.Value.Count().ToString());
                        if (sub.Value.Count == 0 || !s.AddItems(sub.Value))
                        {
                            LogTrace.WriteInfo("17060210 - Failed to add the items to the subscription : " + sub.Value.Count().ToString());
                            ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                            // don't enable server if there are no items.
                            if (sub.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                            {
                                // `?.` does not help here, because First still throws on an empty
                                // list. An empty list does not reach this line anyway, since
                                // TrueForAll is true for it and the Dequeue happens first.
                                ResourceInfo info = sub.Value?.First().ResourceInfo.Dequeue();
                                ResourceInfo.EnqueueIfUnique(info);
                                continue;
                            }
                        }
                        LogTrace.WriteInfo("17060211 - Finished adding the items to the subscription : " + sub.Value.Count().ToString());
                        s.EnableItems(sub.Value.Where(i => i.Enabled).ToList(), true);
                        LogTrace.WriteInfo("17060212 - Finished enabling the items to the subscription : " + sub.Value.Count().ToString());
                    }
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("17020702 There was a problem in resubscribe items. Exception: " + e);
                }
            }
            foreach (var sub in errorsubs)
            {
                Subscriptions.TryAdd(sub.Key.Name, sub.Key);
            }
            // only set these after recreating the subscriptions and adding the items back,
            FinishedResubscribing = true;
            // Listeners are notified only after every subscription has been processed.
            OnPropertyChanged(this, new PropertyChangedEventArgs("CalculationServerInputConnected"));
            LogTrace.WriteMethodLog(false, "ReSubscribeItems on Server: " + UserFriendlyName);
        }
        /// <summary>
        /// Overrides the default exception handling. This function will be called whenever a EServer object catches an exception.
        /// </summary>
        /// <param name="e">Accepts a System.Exception generated by the server.</param>
        /// <param name="bSendMessage">bSendMessage determines if you want to send the driver messages.</param>
        /// <returns>Returns the Error message to the caller.</returns>        
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Full error message for " + UserFriendlyName + ": " + Environment.NewLine + e.ToString());
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
            {
                Source = GetType().Name,
                MessageLevel = Resources.ResourceInfo.Level.Error
            };
            // Unwraps to the innermost exception so that the HRESULT comes from the root cause
            // rather than from a wrapper.
            while (null != e.InnerException)
            {
                e = e.InnerException;
            }
            info.ErrorCode = (uint)Marshal.GetHRForException(e);
            switch (info.ErrorCode)
            {
                // Unknown codes are described by the base class and returned without being queued
                // here, and bSendMessage is ignored for them.
                default:
                    info.Description += base.CheckException(e, false);
                    return info.Description;
                case 0x8001010A: // Excel Busy error.
                    {
                        info.Description = "This error occurs when Excel is busy performing an operation when OPC Expert attempted to communicate with it." + Environment.NewLine;
                        info.Description += "Clicking inside Excel, changing a value, or entering data can cause this error to occur.";
                        break;
                    }
                // This HRESULT is reported using the exception message as it is.
                case 0x80131600:
                    {
                        info.Description = e.Message;
                        break;
                    }
            }
            ResourceInfo.EnqueueIfUnique(info);
            if (bSendMessage) SendMessage();
            LogTrace.WriteError("AEServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);
            return info.Description;
        }
        /// <summary>
        /// Removes an OPC Subscriptions from the Servers subscription list.
        /// </summary>
        /// <param name="Subscription">Accepts an ISubscription to be removed from the server.</param>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            // Event handlers are detached before the items are removed, so no callback arrives
            // during removal.
            RemoveDataChangedEvent(Subscription);
            UnSubscribeToItems(Subscription.Items.List, true);
        }
        /// <summary>
        /// Overrides the abstract parent.  
        /// </summary>
        /// <param name="rItems"></param>
        /// <param name="iUpdateRate"></param>
        /// <returns></returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // This is set by AddSubscription before it is read. The subscription name is the
            // update rate as text, for example "1000" for 1000 ms.
            bool exists = true;
            ISubscription newsub = AddSubscription(iUpdateRate.ToString(), true, ref iUpdateRate, ref exists);
            // The null check below comes after this call, so a failed AddSubscription passes null
            // to AddDataChangedEvent.
            if (!exists) AddDataChangedEvent(newsub);
            if (null != newsub)
            {
                newsub.AddItems(rItems);
                newsub.Enable(true);
            }
            // Set the state of the items to asynchronous
            rItems.ForEach(i => i.State = EItem.ItemState.Asynchronous);
            // Always returns true. Failures are only reported through CheckException inside
            // AddSubscription.
            return true;
        }
        /// <summary>
        /// This is an override; It will un-subscribe/remove the specified EItems from this subscription.  
        /// The DA server will be told to remove the items from the OPC server, and the HANDLES will be invalidated.
        /// </summary>
        /// <param name="rItems">The items to be removed by this commend.</param>
        /// <param name="bDeleteSubscription">If true, this will delete the subscription if it has no items.</param>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            // reset the states
            foreach (ExcelItem item in rItems)
            {
                try
                {
                    // Remove the item from the subscription.  This will work for standard subs.  Diag subs will get err
                    // as they don't exist in the sub 
                    if (Subscriptions.Values.First(s => s.Items.Contains(item)).Items.Remove(item))
                        item.State = EItem.ItemState.Disconnected;
                }
                catch
                {
                }
            }
            // cleanup and remove excell subscriptions as they are empty!
            if (bDeleteSubscription)
            {
                // ToList takes a snapshot, so entries can be removed from Subscriptions while
                // iterating.
                foreach (var sub in Subscriptions.Values.ToList().Where(c => c.Items.Count == 0))
                {
                    ISubscription s;
                    Subscriptions.TryRemove(sub.Name, out s);
                }
            }
        }
        /// <summary>
        /// This function is used to browse the attached OPC Server for additional OPC Branches and items.
        /// </summary>
        /// <param name="rLevel">The level to browse within the server, or null for root browse.</param>
        /// <returns></returns>
        public override List<Resource> Browse(Resource rLevel)
        {
            LogTrace.WriteInfo("Entering the Server browse method.  Browsing " + rLevel.UserFriendlyName);
            string area = null;
            var browseElements = new List<BrowseElement>(); // reset the resource tracker.
            var newitems = new List<Resource>(); // the items to return to the caller.
            // connect if we're not already connected.
            if (!Connected) Connect();
            if (!Connected) return new List<Resource>(); // return an empty space - don't disconnect, but don't add to server tree.
            var browseAreas = new BrowseElement[1];
            var browseSources = new BrowseElement[1];

            // if we're at the root browse level, then there is no Area (which defines the path over which we will browse).
            if (rLevel == this) area = null; else area = rLevel is AEArea ? (rLevel as AEArea).FullyQualifiedPath : null;
            // Attempt to browse
            try
            {
                // browse the areas
                browseAreas = (Pointer as Server).Browse(area, BrowseType.Area, null); // raw areas go in the first array element
                browseElements.AddRange(browseAreas.ToList());
                // browse the sources
                browseSources = (Pointer as Server).Browse(area, BrowseType.Source, null);
                browseElements.AddRange(browseSources.ToList());
            }
            catch (Exception ex)
            {
                // A failed Browse call does not stop the method. The elements gathered so far are
                // still processed, and a root browse still gets its synthetic source.
                CheckException(ex, false);
            }
            // Create the "All Alarms and Events" Source if we're browsing the root.
            if (area == null)
            {
                if (browseElements == null) browseElements = new List<BrowseElement>();
                BrowseElement allalarms = new BrowseElement();
                allalarms.Name = "All Alarms and Events";
                allalarms.QualifiedName = "All Alarms and Events";
                allalarms.NodeType = BrowseType.Source;
                browseElements.Add(allalarms);
            }

            // add the OPC Sources and Areas to our server object structure.
            if (browseElements != null)
                foreach (BrowseElement be in browseElements)
                {
                    // Identify this BrowseElements as an alarms and conditions source
                    if (be.NodeType == BrowseType.Source)
                    {
                        AESource srcitem = new AESource(rLevel, be) { Properties = { Validated = true } };
                        // if the area is not null, then we have requested an item browse.  return the list, otherwise, add the item to the tree.
                        if (area == null)
                        {
                            if (!ItemExists(srcitem.GetItemIdentifier()))
                                Items.Add(srcitem.GetItemIdentifier(), srcitem);
                        }
                        else { newitems.Add(srcitem); }
                        rLevel.HasItems = true;
                        HasItems = true;
                    }
                    else
                    {
                        AEArea area1 = new AEArea(rLevel, be);
                        if (area == null)
                        {
                            // BranchExists is checked by name, but the branch is added under
                            // GetIdentifier. If the two differ, Add can throw on a duplicate key.
                            if (!BranchExists(be.Name))
                                Branches.Add(area1.GetIdentifier(), area1);
                        }
                        // add any other ealements that this level needs to return
                        else newitems.Add(area1);
                    }
                }

            // return the root level browse results.
            if (area == null)
            {
                // A root browse returns every stored item and branch, including those found in
                // earlier browses.
                newitems.AddRange(Items.Values.Cast<Resource>());
                newitems.AddRange(Branches.Values.Cast<Resource>());
            }
            return newitems;
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            var retval = new List<ItemContainer>();
            foreach (ExcelItem i in lItems)
            {
                i.Read();
                // Each item is read on its own, and the container always carries code 0, whatever
                // the read did.
                retval.Add(new ItemContainer(i, 0x0));
            }
            return retval;
        }
        /// <summary>
        /// This function will start an un-ended thread that will attempt to monitor the connection state of a server. 
        /// </summary>
        /// <returns>Returns a bool to the caller that defines if the server connection is being monitored or not.</returns>
        public override bool StartMonitoring()
        {
            // Calling this while already monitoring is a no-op that returns true.
            if (IsMonitoring) return IsMonitoring;
            try
            {
                // The background thread runs Monitor, whose body is empty, so the thread exits at
                // once while IsMonitoring stays true.
                ServerThread = new Thread(Monitor) { IsBackground = true };
                ServerThread.Start();
                IsMonitoring = true;
            }
            catch (Exception e)
            {
                CheckException(e, false);
                IsMonitoring = false;
            }
            return IsMonitoring;
        }
        /// <summary>
        /// The health-checker thread defined on a per-server basis.
        /// </summary>
        /// <param name="obj">Sends the update Interval to the thread (not used by this function because there is no updateinterval for AE Servers)</param>
        void Monitor(object obj) { }
        /// <summary>
        /// This function will stop the health checker thread, which will stop the server connection from being monitored.
        /// </summary>
        /// <returns>Returns a bool to the caller that defines if the thread was stopped or not.</returns>
        public override bool StopMonitoring()
        {
            try
            {
                // This stops HealthChecker, not the ServerThread started in StartMonitoring.
                if (null != HealthChecker) HealthChecker.Stop();
                IsMonitoring = false;
            }
            catch (Exception e)
            {
                CheckException(e, false);
                IsMonitoring = false;
            }
            return !IsMonitoring;
        }
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
            {
                Source = GetType().Name,
                MessageLevel = Resources.ResourceInfo.Level.Information,
                ErrorCode = 0x87000000,
                Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"",
            };
            ResourceInfo.EnqueueIfUnique(info);
            // The message is sent before Disconnect changes the state, so the shutdown reason
            // reaches listeners even if disconnecting fails.
            SendMessage();
            Disconnect();
        }
        /// <summary>
        /// This function adds a Handler for the Data Changed event, which typically prints a log file that says "data
        /// changed" for each received subscription item.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            AESubscription opcae = subscription as AESubscription;
            // Handlers are attached only in asynchronous mode. In synchronous mode this does
            // nothing.
            if (State == ServerState.Asynchronous)
            {
                // attach the callback
                try
                {
                    LogTrace.WriteInfo("21062112");
                    // Removing the handlers before adding them keeps attachment idempotent, so
                    // each handler is attached at most once.
                    opcae.OPCSub.EventChanged -= new EventChangedEventHandler(opcae.OnDataChanged);
                    opcae.DataChanged -= new DataChange(SubscriptionDataChanged);
                    opcae.OPCSub.EventChanged += new EventChangedEventHandler(opcae.OnDataChanged);
                    opcae.DataChanged += new DataChange(SubscriptionDataChanged);
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }
        }
        /// <summary>
        /// This function removes the Data changed event handler specified above.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            if (State == ServerState.Asynchronous)
            {
                AESubscription opcae = subscription as AESubscription;
                try
                {
                    opcae.OPCSub.EventChanged -= new EventChangedEventHandler(opcae.OnDataChanged);
                    opcae.DataChanged -= new DataChange(SubscriptionDataChanged);
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }
        }
        internal Opc.Da.BrowseElement[] OPCBrowse20(Resource ItemToBrowse)
        {
            LogTrace.WriteInfo("Attempting to Browse the OPC Server manually...");
            var browseElements = new List<Opc.Da.BrowseElement>();
            // Attempt to browse the OPC Server using the advanced OPC Browser Interface.
            OpcRcw.Da.IOPCBrowseServerAddressSpace browser = GetBrowserInterface();
            // exit with empty space if we didn't create the OPC Server browser object.
            if (browser == null) return browseElements.ToArray();
            // if we were not able to get to the root of the tree we're probably dealing with a DCOM problem.
            if (!BrowseToRoot(browser)) return null;
            //C. Navigate to the desired branch by calling ChangeBrowsePosition( ).
            BrowseTo(browser, GetFullPath(ItemToBrowse));
            //D. Begin browsing the hierarchy or flat list at the desired branch by calling BrowseOPCItemIDs( ).
            OpcRcw.Da.OPCNAMESPACETYPE bTest;
            browser.QueryOrganization(out bTest);
            // A flat namespace has no branches, so all items are listed at once. A hierarchical
            // one is listed as branches and then leaves at the current position.
            if (bTest == OpcRcw.Da.OPCNAMESPACETYPE.OPC_NS_FLAT)
            {
                LogTrace.WriteInfo("Doing Flat browse...");
                browseElements.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_FLAT));
            }
            else
            {
                LogTrace.WriteInfo("Doing HIERARCHIAL browse...");
                browseElements.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_BRANCH));
                browseElements.AddRange(BrowseForChildType(browser, OpcRcw.Da.OPCBROWSETYPE.OPC_LEAF));
            }
            LogTrace.WriteInfo("Items returned: " + browseElements.Count.ToString());
            foreach (var el in browseElements)
            {
                LogTrace.WriteInfo("Name: " + el.Name);
                LogTrace.WriteInfo("directory path: " + el.ItemName);
            }

            return browseElements.ToArray();
        }
        /// <summary>
        /// Recursive area-based browse function
        /// </summary>
        /// <param name="areatobrowse"></param>
        /// <returns></returns>
        private bool BrowseallAreas(AEArea areatobrowse)
        {
            try
            {
                areatobrowse.Browse();
                foreach (var sub in areatobrowse.Branches)
                    BrowseallAreas(sub.Value as AEArea);
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }
        /// <summary>
        /// This function attempts to stop the subscription thread from trying to update the values of the subscribed items.
        /// </summary>
        private void StopSyncThreads() { foreach (var sub in Subscriptions.Values) { try { sub.Enable(false); } catch (Exception) { } } }
        /// <summary>
        /// This function spawns a subscription update thread that updates a list of active items synchronously.
        /// this only gets called in "Sync" mode.
        /// </summary>
        /// <param name="sub">Accepts a ref to the subscription.</param>
        void StartSyncReadThread(ISubscription sub)
        {
            // The subscription is registered first so that StopSyncThreads can disable it and end
            // the loop.
            if (!Subscriptions.ContainsKey(sub.Name)) Subscriptions.TryAdd(sub.Name, sub);
            // Set all the states.
            foreach (var item in sub.Items) item.State = EItem.ItemState.Asynchronous;
            // spawn off the thread.
            Thread newThread = new Thread(delegate () { SynchronousThread(sub); });
            // This is a foreground thread, so it can keep the process alive until its loop
            // condition ends.
            newThread.Start();
        }
        /// <summary>
        /// This function polls the items of the subscription at its update rate while the server is connected,
        /// the subscription has items and is enabled.
        /// </summary>
        /// <param name="sub"></param>
        void SynchronousThread(ISubscription sub)
        {
            // Polling stops as soon as the server disconnects, the subscription empties, or it is
            // disabled. Each pass sleeps for UpdateRate ms.
            while (Connected && sub.Items.Count > 0 && sub.Enabled)
            {
                foreach (var item in sub.Items.ToList())
                {
                    item.Read();
                }
                Thread.Sleep(sub.UpdateRate);
            }
            LogTrace.WriteInfo("Ending updates for the " + sub.Name + " subscription");
        }
        /// <summary>
        /// This function finishes the connection: it resubscribes the items, starts monitoring and reports the connection state.
        /// </summary>
        private void DoneConnect()
        {
            // BState is cleared on every path out of Connect that reaches here, whether or not it
            // succeeded.
            BState = BaseState.None;
            LogTrace.WriteInfo("Done connect");
            // Connected reflects the proxy's real IsConnected, not whether Connect threw. Every
            // failure path above still ends here, so State becomes Fail when the proxy is not
            // connected.
            if ((Pointer as Opc.Server).IsConnected)
            {
                Connected = true;
                // Existing subscriptions are rebuilt on every successful connect. With none,
                // FinishedResubscribing is set directly so waiters are not blocked.
                if (Subscriptions.Count > 0) ReSubscribeItems(); else FinishedResubscribing = true;
                if (AutoMonitorServer) StartMonitoring();
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                {
                    Source = GetType().Name
                };
                // The success message is queued only for asynchronous callbacks. The synchronous
                // branch adds no message.
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Connected to \"" + UserFriendlyName + "\", and receiving updates (asynchronous callbacks)!";
                    ResourceInfo.EnqueueIfUnique(info);
                }
                else if (State == ServerState.Synchronous) { }
            }
            else { State = ServerState.Fail; }
            LogTrace.WriteInfo("Leaving the Done Connect Method");
        }


        /// <summary>
        /// Informs the Base class the prog id and GUID for this OPC Server.
        /// </summary>
        private void SetServerInformation()
        {
            if (Pointer != null)
            {
                AppID = (Pointer as Opc.Server).gClsid;
                ProgID = (Pointer as Opc.Server).sProgId;
                if (null != (Pointer as Opc.Server).Description) Description = (Pointer as Opc.Server).Description; else Description = ProgID;
                Url = (Pointer as Opc.Server).Url.ToString();
            }

            // The names are only assigned when they differ, which avoids raising change
            // notifications when nothing changed.
            if (UserFriendlyName != (Description + " (" + ProgID + ")"))
                UserFriendlyName = (Description + " (" + ProgID + ")");

            if (GuiFriendlyName != (ProgID + " (" + Description + ")"))
                GuiFriendlyName = (ProgID + " (" + Description + ")");
        }

        private void SetServerShutdownMessage()
        {
            try
            {
                uint COMErrorCode = 0x87000000;
                bool bConnect = false;
                System.Exception exSever = null;
                // Registers the shutdown handler on a worker thread so that a hung COM call cannot
                // block Connect indefinitely. The results come back through variables captured by
                // the lambda.
                var subworker = new Thread(() => AddShutdownEvent(ref bConnect, ref COMErrorCode, ref exSever));
                subworker.Start();
                // The wait is 100000 ms, that is 100 seconds. If the worker does not finish in
                // time, it is aborted and a COMException is thrown, so the server falls into
                // synchronous mode.
                if (subworker.Join(100000))
                {
                    // bConnect is only true when AddShutdownEvent reaches its end without a
                    // returning catch. A NullReferenceException also leaves it true.
                    if (bConnect)
                    {
                        State = ServerState.Asynchronous;
                    }
                    else
                    {
                        ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                        {
                            Source = GetType().Name,
                            ErrorCode = COMErrorCode,
                        };
                        // exSever can be null here if the worker exited through a path that did
                        // not set it. CheckException dereferences its argument.
                        string error = CheckException(exSever, false);
                        info.Description = error;
                        ResourceInfo.EnqueueIfUnique(info);
                        State = ServerState.Synchronous;
                    }
                }
                else
                {
                    subworker.Abort();
                    throw new COMException();
                }
            }
            catch (COMException e)
            {
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                {
                    Source = GetType().Name,
                    MessageLevel = Resources.ResourceInfo.Level.Warning,
                    ErrorCode = (uint)e.ErrorCode,
                };
                string error = CheckException(e, false);
                info.Description = "Connected to " + UserFriendlyName + ". Asynchronous subscriptions failed, so OPC Expert is using synchronous polling instead." +
                    Environment.NewLine + error + Environment.NewLine + "OPC Expert is currently receiving updates synchronously from server...";
                ResourceInfo.EnqueueIfUnique(info);
                State = ServerState.Synchronous;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An unexpected error occurred attempting to add the " + UserFriendlyName + " shutdown event.\nThe error was: " + e.ToString());
                State = ServerState.Synchronous; // all aboard the sync mode train.
            }
        }


        private void AddShutdownEvent(ref bool bsuccess, ref uint iErrorCode, ref Exception ex)
        {
            try
            {
                LogTrace.WriteInfo("Entered the AddShutdownEvent");
                ((Opc.Server)(Opc.Ae.Server)Pointer).ServerShutdown += ServerShutdown;
            }
            catch (COMException e)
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
                return;
            }
            bsuccess = true;
        }
        /// <summary>
        /// This function recursively browses to a path starting at the current browse position.
        /// </summary>
        /// <param name="browser">Accepts an IOPCBrowseServerAddressSpace browser object.</param>
        /// <param name="Path">Defines the current path.</param>
        /// <returns></returns>
        private bool BrowseTo(OpcRcw.Da.IOPCBrowseServerAddressSpace browser, List<string> Path)
        {
            LogTrace.WriteInfo("Browsing down path: {0}", Path);
            try
            {
                foreach (var p in Path)
                {
                    browser.ChangeBrowsePosition((OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_DOWN), p);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }
        /// <summary>
        /// This function goes up the server tree until we are back at the root.
        /// </summary>
        /// <param name="browser">Accepts an IOPCBrowseServerAddressSpace browser object.</param>
        /// <returns></returns>
        private bool BrowseToRoot(OpcRcw.Da.IOPCBrowseServerAddressSpace browser)
        {
            LogTrace.WriteInfo("Entering the BrowseToRoot method.");
            // This has no iteration limit. It relies on the server eventually returning E_FAIL
            // when asked to move above the root.
            while (true)
            {
                try
                {
                    // Move to the parent of the current branch.
                    browser.ChangeBrowsePosition((OpcRcw.Da.OPCBROWSEDIRECTION.OPC_BROWSE_UP), string.Empty);
                }
                catch (Exception ex)
                {
                    // except when we try to move up above the root.
                    if (ex is System.Runtime.InteropServices.COMException
                        && (ex as System.Runtime.InteropServices.COMException).ErrorCode == unchecked((int)0x80004005))
                        break;
                    throw ex;
                }
            }
            return true;
        }
        /// <summary>
        /// This function returns a BrowseElement List of all the children of a given type (branch or item).
        /// </summary>
        /// <param name="browser">Accepts an IOPCBrowseServerAddressSpace object to browse.</param>
        /// <param name="Browsetype">Accepts an OPCBROWSETYPE type variable to define the type of object to browse.</param>
        /// <returns>Returns a BrowseElement (list) for the parent item.</returns>
        private Opc.Da.BrowseElement[] BrowseForChildType(OpcRcw.Da.IOPCBrowseServerAddressSpace browser,
                                                          OpcRcw.Da.OPCBROWSETYPE Browsetype)
        {
            LogTrace.WriteInfo("Browsing for type: {0}", Browsetype);
            OpcRcw.Comn.IEnumString enumSTRING;
            // get the enumerator object that contains all the leaf names, and return it an Enumerator object.
            var browseElements = new List<Opc.Da.BrowseElement>();
            try
            {
                browser.BrowseOPCItemIDs(Browsetype, "", (short)0, 0, out enumSTRING);
            }
            catch (Exception e)
            {
                throw e;
            }
            var enumerator = new OpcCom.EnumString(enumSTRING);
            enumerator.Reset();
            // loop through and get the names until we've used them up all.
            string[] children;
            // Names are fetched ten at a time until Next returns an empty array.
            while ((children = enumerator.Next(10)).Count() > 0)
            {
                foreach (var child in children)
                {
                    var bChild = new Opc.Da.BrowseElement();
                    bChild.IsItem = (Browsetype == OpcRcw.Da.OPCBROWSETYPE.OPC_BRANCH) ? false : true;
                    // query the full term this child using the OPC direct interface.
                    string fullpath = null;
                    try { browser.GetItemID(child, out fullpath); }
                    catch { fullpath = null; }
                    // When the server gives no ItemID, the short name is used as ItemName and a
                    // warning is queued for each such child.
                    if (fullpath == null || fullpath == "")
                    {
                        string error =
                            "The " + UserFriendlyName +
                            " server is not compliant with OPC Specifications.  The server is required to return a branch and items ItemID.  The server has returned \""
                            + fullpath + "\" as a directory path for this item.  This is not a valid directory path." +
                            Environment.NewLine + "OPC Expert can attempt to browse this server using the item name, but cannot guarantee the validity of the returned results.";
                        LogTrace.WriteInfo("Item path: came back null or empty, using name: " + child);
                        LogTrace.WriteWarning(error);
                        ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
                        {
                            Source = GetType().Name,
                            MessageLevel = Resources.ResourceInfo.Level.Warning,
                            Description = error,
                        };
                        ResourceInfo.EnqueueIfUnique(info);
                        bChild.ItemName = child;
                    }
                    else
                    {
                        LogTrace.WriteInfo("Item path: " + fullpath);
                        bChild.ItemName = fullpath;
                    }
                    bChild.Name = child;
                    browseElements.Add(bChild);
                }
            }
            enumerator.Dispose();
            return browseElements.ToArray();
        }

        /// <summary>
        /// This function returns a List<string> that defines the current browse path to the item passed into this function.
        /// </summary>
        /// <param name="ItemToBrowse"></param>
        /// <returns></returns>
        private List<string> GetFullPath(Resource ItemToBrowse)
        {
            List<string> newList = new List<string>();
            // Walks up the parents until it reaches the EServer, then reverses the names, giving
            // root-first order. For example, Area1 > Area2 gives ["Area1","Area2"].
            for (Resource curItem = ItemToBrowse; !(curItem is EServer); curItem = curItem.Parent) { newList.Add(curItem.UserFriendlyName); }
            newList.Reverse();
            LogTrace.WriteInfo("Found full path of \"" + ItemToBrowse.UserFriendlyName + "\"");
            return newList;
        }

        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// This function will attempt to determine if the connection is still valid.
        /// </summary>
        /// <param name="errorcode">Accepts a bool reference that returns the bool .</param>
        /// <returns>Returns TRUE if the connection is still valid, or FALSE if the connection needs to be re-established.</returns>
        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            throw new NotImplementedException();
        }

        public XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            string alias = reader.GetAttribute("Alias");
            string url = reader.GetAttribute("URL");
            string name = reader.GetAttribute("Name");
            // A missing attribute makes int.Parse and bool.Parse throw. Both attributes are always
            // written by WriteXml.
            iConnectionWaitTime = int.Parse(reader.GetAttribute("WaitAfterConnection"));
            bReconnectFailtoAdd = bool.Parse(reader.GetAttribute("ReconnectFailtoAdd"));
            Alias = alias;
            // set up server pointer from XML file.
            URL servUrl = new URL(url);
            Server srv = new Server(new OpcCom.Factory(), servUrl) { sProgId = reader.GetAttribute("ProgID"), gClsid = new Guid(reader.GetAttribute("GUID")) };
            Pointer = srv;
            // initialize this resource with this pointer.
            Initialize();
            UserFriendlyName = name;
            GuiFriendlyName = name;
            // load all the sub-resources for this server from the XML file.
            if (reader.IsEmptyElement)
                return;
            reader.ReadStartElement();
            reader.MoveToContent();

            if (reader.LocalName == "Branch")
            {
                // Any Branch element in the file aborts loading, even though WriteXml can write
                // branches.
                while ((reader.MoveToContent() == XmlNodeType.Element) && (reader.LocalName == "Branch"))
                {
                    throw new NotImplementedException("Deserializing of OPC Branches are not supported at this time.  Remove the branches from the XML file.");
                }
            }
            // load all the items from the file
            if ((reader.LocalName == "Item") || (reader.LocalName == "DiagnosticItem"))
            {
                // Any element whose name ends in "Item" is read. Only DiagnosticItem is
                // special-cased, and everything else is loaded as an AESource.
                while ((reader.MoveToContent() == XmlNodeType.Element) && (reader.LocalName.EndsWith("Item")))
                {
                    EItem item = (reader.LocalName == "DiagnosticItem") ? new DiagnosticItem() : new AESource() as EItem;
                    XmlSerializer tempser = new XmlSerializer(item.GetType());
                    item = tempser.Deserialize(reader) as EItem;
                    if (item is DiagnosticItem)
                    {
                        // A loaded diagnostic item is swapped for the server's own diagnostic
                        // instance. Only the alias is kept from the file.
                        var diagitem = GetDiagnosticItem((item as DiagnosticItem).DiagnosticType);
                        diagitem.Alias = item.Alias;
                        item = diagitem;
                    }
                    else
                    {
                        // set the server to which these items belong.
                        item.Server = this;
                        item.Parent = this;
                        item.DirectoryPath.AddRange(DirectoryPath);
                        item.DirectoryPath.Add(new BrowseObject(this.GetType(), item.UserFriendlyName));
                    }
                    // Add throws on a duplicate identifier, which stops the rest of the load.
                    Items.Add(item.GetItemIdentifier(), item);
                    reader.ReadStartElement();
                }
            }
        }
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("URL", Url);
            writer.WriteAttributeString("ProgID", ProgID);
            writer.WriteAttributeString("GUID", AppID.ToString());
            writer.WriteAttributeString("WaitAfterConnection", iConnectionWaitTime.ToString());
            writer.WriteAttributeString("ReconnectFailtoAdd", bReconnectFailtoAdd.ToString());
            // if any branches, write them out, if any items, write them out.
            XmlSerializer ser = null;
            foreach (var branch in Branches)
            {
                // Diagnostic and virtual branches are skipped because CreateSystemItems rebuilds
                // them in Initialize when the file is read back.
                if (branch.Value is DiagnosticBranch || branch.Value is VirtualBranch) continue;
                ser = new XmlSerializer(branch.Value.GetType());
                ser.Serialize(writer, branch.Value);
            }
            foreach (var item in Items)
            {
                ser = new XmlSerializer(item.Value.GetType());
                ser.Serialize(writer, item.Value);
            }
        }

        private void Initialize()
        {
            if (Pointer != null) SetServerInformation();
            // BrowsePath uses the URL host and ProgID, unlike the constructor, which uses the
            // computer name and friendly name.
            BrowsePath = (new URL(Url)).HostName + DirectoryPathSeparator + ProgID;
            if (Parent != null)
            {
                DirectoryPath.AddRange(Parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(this.GetType(), ProgID));
            }
            // Create the system resources for this OPCDA server
            CreateSystemItems(VirtualBranch.StandardBranchTypes._ExpertDiagnostics);
        }

        // Alarms and Conditions Specific functions below here

        public void ConditionRefresh(UAItem area)
        {
            throw new NotImplementedException();
        }

        public void SubscribeToAllEvents(EBranch area, bool unsubscribe)
        {
            throw new NotImplementedException();
        }

        public void SubscribeToEvents(object sourceId, uint subscriptionId, EBranch area, bool unsubscribe)
        {
            throw new NotImplementedException();
        }

        public EItem SubscribeToEvents(EBranch area, bool unsubscribe)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
