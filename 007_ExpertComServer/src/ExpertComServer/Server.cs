using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Opc;
using Opc.Da;
using Debugging;
using Xi.Contracts.Constants;
using Configuration = Resources.InterProcess.ExpertConfiguration;

namespace ExpertComServer
{
    /// <summary>
    /// An OPC/DCOM out of process server implemented in C#.
    /// </summary>
    [ComVisible(false)]
    public class Server: Opc.Da.IServer
                        ,Opc.Ae.IServer
                        ,Opc.Hda.IServer
    {
        #region Public Attributes

        //Keep track of when we want to treat a device read as a cache read.  This will be reflection of the need to enable events or not.
        //When we know that we are polling we can treat the device read as a cache read, but should we get an OPC SUBSCRIPTION then the
        //device read should also be treated as such. Once the sub is fired we will switch it back to treat a device read as cacheread.
        private Boolean m_treatdevicereadascacheread;

        //Keep track of an instance of the COM Server.
        private String m_instanceID;

        /// The logger interface to use.
        public LogTracker Logger
        {
            get
            {
                return m_logger;
            }

            set
            {
                m_logger = value;
            }
        }
        #endregion Public Attributes

        #region Private Attributes
        
        /// <summary>
        /// An logger object to use throughout the class
        /// </summary>
        private LogTracker m_logger = null;

        /// <summary>
        /// The cache shared by all server instances.
        /// </summary>
        private static Cache m_cache = null;
        
        //An array of command-line arguments passed in when the main executable is called.
        private string[] m_args = null;

        public LastContact LastConnectionContact { get; private set; }

        private int m_nextHandle = 1;
        private string m_locale = null;
        private CultureInfo m_culture = null;
        private int m_filters = -1;
        private Hashtable m_subscriptions = new Hashtable();
        private IDevice ExpertDevice = null;

        #endregion Private Attributes

        #region Construction

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <remarks>
        /// Creates and launches the server instance. 
        /// </remarks>
        public Server(String instanceid, Boolean supportsCOM, string[] args)
        {
            m_instanceID = instanceid;
            
            //Set up the link to the logger.
            m_logger = Logging.LogManager.GetLogger(instanceid);

            m_args = args;

            // Initializes server object
            Initialize(supportsCOM);
        }

        // Initialization function
        public virtual void Initialize(Boolean supportsCOM)
        {
            m_logger.WriteMethodLog(true, "Initialize COM Server");

            // lock(this) guards instance state, but m_cache is static. Two Server objects built at
            // the same time on different threads are not kept from both finding m_cache null.
            lock (this)
            {
                // m_cache is static, so every Server in the process shares it. Only the first
                // instance creates and initializes it; later instances reuse it, and their
                // instanceid and supportsCOM never reach the cache.
                if (m_cache == null)
                {
                    //Intialize the cache
                    m_cache = new Cache(m_instanceID, supportsCOM);

                    m_cache.Initialize();
                }

                //Initialize all our devices. With each device we pass a reference to the cache.  That way when we make changes to a
                //device the cache can update. Whether or not the ExpertServer has a set of target nodes or not we should still always
                //have access to the SimulationDevice. We still should be tied to the Simulation Device or be able to up test bench points.
                InitializesDevices(m_cache);

                //Make sure we get our setting from the configuration we we know on a read if we treat it as a cache read or not.
                m_treatdevicereadascacheread = Configuration.ServerOptions.TreatDeviceReadAsCacheRead;

                //Monitor how long it has elapsed since OPC DA has talked to the server.  In the case we are no longer connected to the primary UA
                //server, butr we are connected to the ExpertServer.  So now of data will come from the ExpertServer.  We need out way out from this contract gone defunct timeout.
                LastConnectionContact = new LastContact(Configuration.ServerOptions.LastContactConnectionTimeout);
                LastConnectionContact.ContactExpired += LastConnectionContact_ContactExpired;
                // UpdateContact must run before Start so the contact timer has a last-contact time
                // to measure from; the comment in place says this is what starts the interval
                // timer.
                LastConnectionContact.UpdateContact(LastContact.ContactType.None);  //To Start the Interval Timer
                LastConnectionContact.Start();
                
                // pick a default locale.
                SetLocale(m_cache.SupportedLocales[0]);
            }

            m_logger.WriteMethodLog(false, "Initializing COM Server");
        }

        private void LastConnectionContact_ContactExpired(string message)
        {
            m_logger.WriteMethodLog(true, "LastConnectionContact_ContactExpired");
            m_logger.WriteWarning(message);

            // The shutdown test reads the connection state of the upstream server behind the data
            // source device. If ExpertDevice is not a DataSourceDevice, or its server is not an
            // EServer, the cast gives null and the next line throws inside the timer callback.
            var theServer = ((ExpertDevice as DataSourceDevice).TheServer as Resources.EServer);
            // The server disposes itself only while the upstream server is still connected,
            // because clients that stop calling while upstream data is still flowing leave nothing
            // to serve. While upstream is down the silence is expected, so the timer is restarted
            // and the server is kept alive.
            if (theServer.Connected)
            {
                m_logger.WriteWarning("LastConnectionContact_ContactExpired");  //Log if we despose our self.

                // Dispose stops the contact timer and disposes the device. It does not clear
                // m_subscriptions or the shared static cache.
                this.Dispose();
            }
            else
            {
                m_logger.WriteWarning("The UA server (" + theServer.UserFriendlyName + ") is not connected.  We will reset the Contact timer.");
                // The timer is restarted without a new UpdateContact, so the next expiry is
                // measured from the same last contact as before.
                LastConnectionContact.Start();
            }
            
            m_logger.WriteMethodLog(false, "LastConnectionContact_ContactExpired");
        }

        /// <summary>
        /// Instantiates the devices that the server uses.
        /// </summary>
        /// <remarks>
        /// Overridden by the derived server class to instiate the appropriate devices.
        /// </remarks>
        protected virtual void InitializesDevices(Cache cache)
        {
            m_logger.WriteMethodLog(true, "InitializesDevices");
            // Setup the devices.
            lock (typeof(Server))
            {
                //We moved device number 2 to the DataSourceDevice, so it will populate the tag database based on the number provided in the config.
                ExpertDevice = new DataSourceDevice(m_instanceID, m_args);

                try
                {
                    //Init the devices.  These should not Dispose of them selves.  It is assumed the Dispose will always be outside the scope of what in responsible for.
                    ExpertDevice.Initialize(m_cache);                                 //Init device 2.
                }
                catch (Exception ex)
                {
                    // "throw ex" rethrows the same exception object but resets its stack trace to
                    // this line.
                    throw ex;
                }

                //Listen to events further up the chain.
                ExpertDevice.DeviceShutDownRequest += Server_DeviceShutDownRequest;
            }

            m_logger.WriteMethodLog(false, "InitializesDevices");
        }

        private void Server_DeviceShutDownRequest(String reason)
        {
            // This forwards the reason straight to DeviceShutdownRequest with no null check, so a
            // device request with no subscribers throws NullReferenceException.
            DeviceShutdownRequest(reason);
        }

        /// <summary>
        /// Frees any unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("Disposing Server");

            // The contact timer is stopped before the device is disposed, so an expiry cannot run
            // against a disposed device.
            LastConnectionContact.Stop();

            ((IDisposable)ExpertDevice).Dispose();      //Dispose Device 2
        }
        #endregion

        #region IOPCServer Members

        /// <summary>
        /// Called when the server is shutting down.
        /// </summary>
        public virtual event ServerShutdownEventHandler ServerShutdown
        {
            // The add and remove accessors are empty, so handlers attached to ServerShutdown are
            // dropped and the event never fires. Shutdown notices go out through
            // DeviceShutdownRequest instead.
            add { }
            remove { }
        }

        public event ServerShutdownEventHandler DeviceShutdownRequest;

        /// <summary>
        /// Returns the LCID to use for localized text.
        /// </summary>
        /// <returns>
        /// A locale identifier to use for localized text.
        /// </returns>
        public string GetLocale()
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                return m_locale;
            }
        }

        /// <summary>
        /// Sets the LCID to use for localized text.
        /// </summary>
        /// <param name="locale">locale identifier to use.</param>
        /// <returns>
        /// The actual locale identifier used.
        /// </returns>
        public string SetLocale(string locale)
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                // FindBestLocale may return null when nothing matches. In that case m_locale stays
                // null and the culture falls back to "en-US".
                m_locale = Opc.Server.FindBestLocale(locale, m_cache.SupportedLocales);

                m_culture = new CultureInfo((m_locale != null)?m_locale:"en-US");

                // A neutral culture such as "de" is replaced by the first specific culture whose
                // parent it is, such as "de-DE", so formatting gets a concrete region. If none is
                // found, the neutral culture is kept.
                if (m_culture.IsNeutralCulture)
                {
                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                    {
                        if (culture.Parent != null)
                        {
                            if (culture.Parent.Name == m_culture.Name)
                            {
                                m_culture = culture;
                                break;
                            }
                        }
                    }
                }

                return m_locale;
            }
        }

        /// <summary>
        /// Returns the list of locales supported by the server.
        /// </summary>
        /// <returns>
        /// An array of locale identifiers supported by the server.
        /// </returns>
        public string[] GetSupportedLocales()
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                // A clone is returned so that callers cannot change the cache's shared locale
                // array.
                return (string[])m_cache.SupportedLocales.Clone();
            }
        }

        /// <summary>
        /// Returns the text for the specified result id.
        /// </summary>
        /// <param name="locale">locale id to use.</param>
        /// <param name="resultID">The result for which to fetch the text.</param>
        /// <returns>
        /// An text that describes the result.
        /// </returns>
        public string GetErrorText(string locale, ResultID resultID)
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                string actualLocale = Opc.Server.FindBestLocale(locale, m_cache.SupportedLocales);

                // no translation for S_OK string.Empty is returned.
                return m_cache.GetString(resultID.Name.Name, actualLocale);
            }
        }

        /// <summary>
        /// Returns the filters that the server is currently using.
        /// </summary>
        /// <returns>
        /// A bit mask that defines the filter set.
        /// </returns>
        public int GetResultFilters()
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                // The value starts at -1, which is all bits set, meaning every filter bit until a
                // client calls SetResultFilters.
                return m_filters;
            }
        }

        /// <summary>
        /// Changes the filters that server is current using.
        /// </summary>
        /// <param name="filters">A bit mask that defines the filter set.</param>
        public void SetResultFilters(int filters)
        {
            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                m_filters = filters;
            }
        }

        /// <summary>
        /// Returns the server status and info.
        /// </summary>
        /// <returns>
        /// An object containing the server status.
        /// </returns>
        public ServerStatus GetStatus()
        {
            // GetStatus takes no lock and is recorded as a GetStatus contact, not a Poll. The
            // last-contact tracker can therefore tell status pings apart from data calls.
            LastConnectionContact.UpdateContact(LastContact.ContactType.GetStatus);

            ServerStatus status = m_cache.GetStatus();
            // StatusInfo is stored as a key and translated here into the culture chosen by
            // SetLocale.
            status.StatusInfo = m_cache.GetString(status.StatusInfo, m_culture.Name);
            status.LastUpdateTime = DateTime.Now;
            status.CurrentTime = DateTime.Now;
            return status;
        }

        //DEPRECIATED.  Monitored Items are not considered items in OPCUA therefore events do function and recieve update notifications and are not considered read nor write calls.
        //Also the vast amount of clients that utilize events also look for a max age of 0.
        /// <summary>
        /// Reads the current value for the specified items.
        /// </summary>
        /// <param name="items">A description of the items to read.</param>
        /// <returns>Contains the value, quality and timestamp for each item.</returns>
        public ItemValueResult[] Read(Item[] items)
        {
            // Contact is recorded before the argument checks, so even a rejected call keeps the
            // server alive.
            LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

            Boolean doCacheRead = false;

            if (items == null)
            {
                throw new ArgumentNullException("15061202 - items");
            }

            if (items.Length == 0)
            {
                return new ItemValueResult[0];
            }

            lock (this)
            {
                List<ItemValueResult> results = new List<ItemValueResult>();
                try
                {
                    //Check if this is a cache read.  The only way we can determin if this is a cache read is when maxAge is = 0.  If you 
                    //iterate through the items they should all be the same therefore we can just test the first.  All other maxAge settings should be treated as a DeviceRead.
                    doCacheRead = items[0]?.MaxAgeSpecified == true && items[0]?.MaxAge == 0;

                    //There isn't a flag to determin if it is a polling or non polling read.  The ExpertCOMServer had flags set up to determine
                    //if we should treat a device read as a cache read, forcing it to read from what is in memory over what is on the server.
                    //We only know if the client is subscribing to data, because we they are attempting to write data, which happens in the SUBSCRIPTION already.

                    //So we setup the flag to treat a device read as a cacheread upon server creation, by default.  When a Client starts to write data
                    //we turn off that flag in Subscription.SetActive so that it will update what the devices are.  However will should always poll infrequently
                    //to keep the label in memory updated.
                    if (doCacheRead && !m_treatdevicereadascacheread)
                        results = (ExpertDevice as IDevice).DeviceRead(new System.Collections.Generic.List<Item>(items));
                    else
                        results = m_cache.Read((ExpertDevice as IDevice), new System.Collections.Generic.List<Item>(items));

                    return results.ToArray();
                }
                catch (ResultIDException resx)
                {
                    // A ResultIDException collapses the whole call into a single result holding
                    // the error, so the caller gets one entry no matter how many items it asked
                    // for.
                    m_logger.WriteError("The read operation failed." + resx.ToString());
                    ItemValueResult r = new ItemValueResult();
                    r.ResultID = resx.Result;
                    return new ItemValueResult[] { r };
                }
                catch (Exception ex)
                {
                    m_logger.WriteError("The read operation failed: " + ex.ToString());
                    // Any other exception is rethrown as a factory-built Unknown error that keeps
                    // the original message and HResult.
                    throw ExceptionFactory.Unknown((uint)AgentError.Unknown, ex.Message, ex.HResult);
                }
            }
        }

        //Write is a call that is handled outside the frame work with the Subscription class.
        /// <summary>
        /// Writes the value, quality and timestamp for one or more items.
        /// </summary>
        /// <param name="items">The set of item values to write.</param>
        /// <returns>A list of errors or S_OK if successful for each value.</returns>
        public IdentifiedResult[] Write(ItemValue[] items)
        {
            m_logger.WriteMethodLog(true, "Opc.Da.Server.Write");

            LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

            if (items == null) throw new ArgumentNullException("items");
            
            if (items.Length == 0)
            {
                return new IdentifiedResult[0];
            }
            
            lock (this)
            {
                //Include a reference to the subscription calling this.  We really only need the context to where the 
                // request for the write is coming from.  Passing null casues an error to be throwen in deeper methods
                //when they need to pass to the subscription but it is null.
                List<IdentifiedResult> results = (ExpertDevice as IDevice).Write(null, new List<ItemValue>(items), Opc.Da.Property.VALUE);

                return results.ToArray();
            }
        }
        #endregion

        #region IOPCItemManagement Members
                
        /// <summary>
        /// Subscribes for updates on a set of items. Creates a subscription object.
        /// </summary>
        /// <param name="state">The state parameters for the subscription.</param>
        public Opc.Da.ISubscription CreateSubscription(Opc.Da.SubscriptionState state)
        {
            // state is dereferenced here for logging before the null check below, so a null state
            // throws NullReferenceException rather than ArgumentNullException.
            m_logger.WriteMethodLog(true, "CreateSubscription(Opc.Da.SubscriptionState state): " 
                , "Name:" + state.Name
                , "UpdateRate:" + state.UpdateRate.ToString()
                , "Active:" + state.Active.ToString()
                , "Deadband:" + state.Deadband.ToString()
                , "Locale:" + state.Locale
                , "KeepAlive:" + state.KeepAlive.ToString());
            
            LastConnectionContact.UpdateContact(LastContact.ContactType.CreateSubscription);
            // The contact timeout is renegotiated from the subscription's update rate, so a slow
            // update rate can stretch how long silence is tolerated before the server disposes
            // itself.
            LastConnectionContact.NegotiateNewTimeout(state.UpdateRate);
            if (state == null) throw new ArgumentNullException("state");

            lock (this)
            {
                // The caller's state is cloned so that the handle and generated name are set on
                // the server's own copy, not on the client's object.
                SubscriptionState state_local = (SubscriptionState)state.Clone();
                state_local.ServerHandle = m_nextHandle++;

                if (state_local.Name == null || state_local.Name.Length == 0)
                {
                    // The format pads the handle to at least two digits: handle 3 becomes
                    // "Subscription03" and handle 123 becomes "Subscription123".
                    string subscriptionName = String.Format("Subscription{0,2:00}", state_local.ServerHandle);

                    // Each name collision uses up another handle, so handles stay unique and
                    // increasing even when names clash. A client-supplied name is never checked
                    // for duplicates.
                    while (CheckForSubscriptionName(subscriptionName))
                    {
                        state_local.ServerHandle = m_nextHandle++;
                        subscriptionName = String.Format("Subscription{0,2:00}", state_local.ServerHandle);
                    }
                    
                    state_local.Name = subscriptionName;
                }
                // Each subscription is given both the upstream device and the simulation device so
                // it can serve items from either.
                System.Collections.Generic.List<IDevice> devices = new System.Collections.Generic.List<IDevice>() { ExpertDevice, m_cache.SimulationDevice };
                Subscription subscription = new Subscription(m_cache, devices, this, state_local);

                // The table is keyed by the boxed int server handle, and CancelSubscription
                // removes entries by that same handle.
                m_subscriptions[state_local.ServerHandle] = subscription;

                m_logger.WriteMethodLog(false, "CreateSubscription(Opc.Da.SubscriptionState state): " + state.Name);

                return subscription;
            }
        }

        /// <summary>
        /// This method tests if a subscription name is already used.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CheckForSubscriptionName(string name)
        {
            // This must be called under lock(this), because the Hashtable is not safe to enumerate
            // while another thread adds to it.
            foreach (Subscription sub in m_subscriptions.Values)
            {
                if (sub.GetState().Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels a subscription.
        /// </summary>
        public void CancelSubscription(Opc.Da.ISubscription subscription)
        {
            // subscription is dereferenced for logging before the null check, so a null argument
            // throws NullReferenceException.
            m_logger.WriteMethodLog(true, "CancelSubscription(ISubscription subscription): " + subscription.GetState().Name);

            LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

            if (subscription == null) throw new ArgumentNullException("subscription");

            lock (this)
            {
                foreach(ISubscription subscriptionFromCache in m_subscriptions.Values)
                {
                    // Matching is by reference, so a subscription this server did not create is
                    // ignored silently.
                    if(subscriptionFromCache == subscription)
                    {
                        Subscription subscriptionLocal = (subscription as Subscription);
                        (ExpertDevice as DataSourceDevice).RemoveSubscription(subscriptionLocal);                                           // [v] Device 2
                        m_cache.DeactivateSubscription(subscriptionLocal);

                        // The entry is removed from the table inside the foreach, which is allowed
                        // only because the loop breaks right after. Continuing the loop would
                        // throw InvalidOperationException.
                        m_subscriptions.Remove(subscriptionFromCache.GetState().ServerHandle);
                        subscriptionFromCache.Dispose();
                        break;
                    }
                }

                // GetState is called on a subscription that may already be disposed.
                m_logger.WriteMethodLog(false, "CancelSubscription(ISubscription subscription): " + subscription.GetState().Name);
            }
        }
        #endregion

        #region IOPCBrowseServerAddressSpace Members

        /// <summary>
        /// Returns the identifiers for the children of the current browse position.
        /// </summary>
        /// <param name="filters">The filters to use.</param>
        public Opc.Da.BrowseElement[] Browse(Opc.ItemIdentifier itemID, Opc.Da.BrowseFilters filters, out Opc.Da.BrowsePosition position)
        {
            position = null;

            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                
                m_logger.WriteMethodLog(true, "OPC.Da.Server.Browse: Item Name: " + (itemID == null? "null" : itemID.ItemName));
                Opc.Da.BrowseElement[] results;

                #region browse device / item / branch
                try
                {
                    // With no item name, both devices first load their root level into the cache,
                    // and the final m_cache.Browse then reads from it.
                    if (itemID == null || string.IsNullOrEmpty(itemID.ItemName))
                    {
                        m_cache.SimulationDevice.Browse(m_cache, null);
                        (ExpertDevice as IDevice).Browse(m_cache, null);
                    }
                    else
                    {
                        Boolean isExpert = false;
                        Boolean isSimulation = false;
                        
                            // The upstream device is checked before the simulation device, so a
                            // branch name known to both is browsed only upstream.
                            if ((ExpertDevice as IDevice).IsKnownBranch(itemID.ItemName))
                            {
                                isExpert = true;

                                (ExpertDevice as IDevice).Browse(m_cache, itemID.ItemName);
                            }
                            else if (m_cache.SimulationDevice.IsKnownBranch(itemID.ItemName))
                            { 
                                isSimulation = true;

                                m_cache.SimulationDevice.Browse(m_cache, itemID.ItemName);
                            }
                            
                            // A name that neither device knows as a branch always reaches the
                            // first inner branch, because isExpert is false there. The inner else
                            // cannot run.
                            if (!isExpert && !isSimulation)
                            {
                                if (!isExpert)
                                {
                                    // A known item name is not a branch, so browsing into it is
                                    // rejected with E_INVALIDARG.
                                    if ((ExpertDevice as IDevice).IsKnownItem(itemID.ItemName))
                                        throw new ResultIDException(ResultID.E_INVALIDARG);

                                        (ExpertDevice as IDevice).Browse(m_cache, itemID.ItemName);
                                }
                                else
                                {
                                    if ((ExpertDevice as IDevice).IsKnownItem(itemID.ItemName))
                                        throw new ResultIDException(ResultID.E_INVALIDARG);

                                        throw new ResultIDException(ResultID.Da.E_UNKNOWN_ITEM_NAME);
                                }
                            }
                    }
                }
                catch (ResultIDException riex)
                {
                    m_logger.WriteError("A resultID error occurred browsing the device: " + riex.ToString());
                    // "throw riex" resets the stack trace of the ResultIDException.
                    throw riex;
                }
                catch (NotConnectedException ncex)
                {
                    m_logger.WriteError("An error occurred browsing the device, Xiserver is not connected: "
                                            + ncex.ToString()
                        );
                    // When the upstream server is not connected, the browse returns an empty list
                    // instead of an error.
                    return new Opc.Da.BrowseElement[0];
                }
                catch (Exception ex)
                {
                    // Any other failure is only logged, and the method falls through to browse
                    // whatever the cache already holds.
                    m_logger.WriteError("An error occurred browsing the device: " + ex.ToString());
                }

                // position is passed by ref so that the cache can set a continuation point for
                // BrowseNext.
                results = m_cache.Browse((ExpertDevice as IDevice), itemID, filters, ref position);

                m_logger.WriteMethodLog(false, "OPC.Da.Server.Browse: Item Name: " + (itemID == null ? "null" : itemID.ItemName));

                return results;
                #endregion
            }
        }

        /// <summary>
        /// Continues browsing children of the current branch after Browse() is called with a very small maxElements value.
        /// </summary>
        public Opc.Da.BrowseElement[] BrowseNext(ref Opc.Da.BrowsePosition position)
        {
            if (position == null) throw new ArgumentNullException("position");

            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                // Continuation reuses the item and filters saved in position, and the cache moves
                // position forward or clears it.
                return m_cache.Browse((ExpertDevice as IDevice), position.ItemID, position.Filters, ref position);
            }
        }

        /// <summary>
        /// Returns the item properties.
        /// </summary>
        /// <param name="itemIDs">Identifiers for the items of interest.</param>
        /// <param name="propertyIDs">The properties of interest.</param>
        /// <param name="returnValues">A flag indicating whether the property values should be returned.</param>
        /// <returns>A array of property collection objects, one for each item.</returns>
        public Opc.Da.ItemPropertyCollection[] GetProperties(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues)
        {
            if(itemIDs == null) throw new ArgumentNullException("itemIDs");

            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                ArrayList propertyOptionCollections = new ArrayList();
                
                foreach(ItemIdentifier itemID in itemIDs)
                {
                    Opc.Da.ItemPropertyCollection options = null;

                    // The simulation device is checked first, so an item known to both devices
                    // gets its properties from simulation. Items with no collection are dropped,
                    // so the result array can be shorter than itemIDs and no longer lines up with
                    // it by index.
                    if (m_cache.SimulationDevice.IsKnownItem(itemID.ItemName))
                        options = m_cache.GetProperties(m_cache.SimulationDevice, itemID, propertyIDs, returnValues);
                    else
                        options = m_cache.GetProperties((ExpertDevice as IDevice), itemID, propertyIDs, returnValues);

                    if (options != null)
                    {
                        propertyOptionCollections.Add(options);
                    }
                }
            
                // ToArray with a Type is needed to turn the untyped ArrayList into a typed
                // ItemPropertyCollection array.
                return (Opc.Da.ItemPropertyCollection[])propertyOptionCollections.ToArray(typeof(Opc.Da.ItemPropertyCollection));
            }
        }



        public Opc.Da.ItemPropertyCollection[] GetPropertiesFromServer(ItemIdentifier[] itemIDs, PropertyID[] propertyIDs, bool returnValues)
        {
            if (itemIDs == null) throw new ArgumentNullException("itemIDs");

            lock (this)
            {
                LastConnectionContact.UpdateContact(LastContact.ContactType.Poll);

                List<Opc.Da.ItemPropertyCollection> propertyOptionCollections = new List<Opc.Da.ItemPropertyCollection>();

                // Items are grouped by device so that each device gets one batched request, not
                // one request per item.
                Dictionary<IDevice, List<Opc.ItemIdentifier>> devicesAndItems = new Dictionary<IDevice, List<ItemIdentifier>>();
                devicesAndItems.Add(m_cache.SimulationDevice, new List<ItemIdentifier>());
                devicesAndItems.Add(ExpertDevice, new List<ItemIdentifier>());

                foreach (ItemIdentifier itemID in itemIDs)
                {
                    if (m_cache.SimulationDevice.IsKnownItem(itemID.ItemName))
                        devicesAndItems[m_cache.SimulationDevice].Add(itemID);
                    else
                        devicesAndItems[ExpertDevice].Add(itemID);
                }

                foreach (KeyValuePair<IDevice, List<ItemIdentifier>> dIsI in devicesAndItems)
                {
                    // Results come back grouped by device, simulation first, so their order does
                    // not match the order of itemIDs.
                    List<Opc.Da.ItemPropertyCollection> propColls = m_cache.GetPropertiesFromServer(dIsI.Key, dIsI.Value, propertyIDs, returnValues);

                    if (propColls != null)
                        propertyOptionCollections.AddRange(propColls);
                }

                return propertyOptionCollections.ToArray();
            }
        }
        #endregion

        #region IOPCEventServer Members

/// <summary>
/// Acknowledges one or more conditions.
/// </summary>
/// <param name="acknowledgerID">The identifier for organization performing the acknowledgement.</param>
/// <param name="comment">Human readable comment assocated with the acknowledgement.</param>
/// <param name="conditionNames">The set of conditions to acknowledge.</param>
/// <returns>One result code for each condition.</returns>
public ResultID[] AcknowledgeCondition(string acknowledgerID, string comment, Opc.Ae.EventAcknowledgement[] conditions)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the elements in the address space of the event source.
/// </summary>
/// <param name="areaID">The fully qualified area ID of themnenomic defininf what events should be included.</param>
/// <param name="browseType">Specifies whether areas, sources or both should be fetchedthat meet the filter criteria.</param>
/// <param name="browseFilter">Specifies a filter string used to limit what is returned.</param>
/// <returns>A list of browse objects.</returns>
public Opc.Ae.BrowseElement[] Browse(string areaID, Opc.Ae.BrowseType browseType, string browseFilter)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the elements in the address space of the event source.
/// </summary>
/// <param name="areaID">The fully qualified area ID of themnenomic defininf what events should be included.</param>
/// <param name="browseType">Specifies whether areas, sources or both should be fetchedthat meet the filter criteria.</param>
/// <param name="browseFilter">Specifies a filter string used to limit what is returned.</param>
/// <param name="maxElements">Maximum number of elemen to return. Browse next should be used to get the additional elements.</param>
/// <param name="browsePosition">A server specific position pointer that are returned if there are more elements that could not be returned due to MaxElements being hit.</param>
/// <returns>A list of browse objects.</returns>
public Opc.Ae.BrowseElement[] Browse(string areaID, Opc.Ae.BrowseType browseType, string browseFilter, int maxElements, out IBrowsePosition position)
{
    throw new NotImplementedException();
}

/// <summary>
/// Continues browsing children of the current branch after Browse() has been called with a very small maxElements value.
/// </summary>
/// <param name="maxElements">Maximum number of elemen to return. Browse next should be used to get the additional elements.</param>
/// <param name="browsePosition">A server specific position pointer that are returned if there are more elements that could not be returned due to MaxElements being hit.</param>
/// <returns>A list of browse objects.</returns>
public Opc.Ae.BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position)
{
    throw new NotImplementedException();
}

/// <summary>
/// Subscribes for events using the specified filters.
/// </summary>
/// <param name="state">The parameters to use the new subscription.</param>
/// <returns>The subscription object.</returns>
public Opc.Ae.ISubscription CreateSubscription(Opc.Ae.SubscriptionState state)
{
    throw new NotImplementedException();
}

/// <summary>
/// Disables condition events by area.
/// </summary>
/// <param name="areas">The list of areas to disable.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public ResultID[] DisableConditionByArea(string[] areas)
{
    throw new NotImplementedException();
}

/// <summary>
/// Disables condition events by source.
/// </summary>
/// <param name="sources">The list of sources to disable.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public ResultID[] DisableConditionBySource(string[] sources)
{
    throw new NotImplementedException();
}

/// <summary>
/// Enables condition events by area.
/// </summary>
/// <param name="areas">The list of areas to enable.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public ResultID[] EnableConditionByArea(string[] areas)
{
    throw new NotImplementedException();
}

/// <summary>
/// Enables condition events by area.
/// </summary>
/// <param name="sources">The list of sources to enable.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public ResultID[] EnableConditionBySource(string[] sources)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the condition state.
/// </summary>
/// <param name="sourceName">The name of the source the condition is associated with.</param>
/// <param name="conditionName">The name of the condition to return.</param>
/// <param name="attributeIDs">The attributis to include in the condition.</param>
/// <returns>The condition state.</returns>
public Opc.Ae.Condition GetConditionState(string sourceName, string conditionName, int[] attributeIDs)
{
    throw new NotImplementedException();
}

/// <summary>
/// Enables condition events by area.
/// </summary>
/// <param name="areas">The list of areas to get status for.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public Opc.Ae.EnabledStateResult[] GetEnableStateByArea(string[] areas)
{
    throw new NotImplementedException();
}

/// <summary>
/// Enables condition events by area.
/// </summary>
/// <param name="sources">The list of sources to get status for.</param>
/// <returns>A list or result codes that indicate if the operation succeeded.</returns>
public Opc.Ae.EnabledStateResult[] GetEnableStateBySource(string[] sources)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the filters supported by the event server descriptions.
/// </summary>
/// <returns>The filter mask.</returns>
public int QueryAvailableFilters()
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the condition names for the specified event type.
/// </summary>
/// <param name="eventCategory">The category of event interestead.</param>
/// <returns>The list of condition names.</returns>
public string[] QueryConditionNames(int eventCategory)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the condition names for the specified event source.
/// </summary>
/// <param name="sourceName">The name of the source to return information for.</param>
/// <returns>The list of condition names.</returns>
public string[] QueryConditionNames(string sourceName)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the attributes for the specified event category.
/// </summary>
/// <param name="eventCategory">The category.</param>
/// <returns>Attributes that contain event data.</returns>
public Opc.Ae.Attribute[] QueryEventAttributes(int eventCategory)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the event categories defined by the event server.
/// </summary>
/// <param name="eventType">The event type the categories should be returned for.</param>
/// <returns>List of categories.</returns>
public Opc.Ae.Category[] QueryEventCategories(int eventType)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the sub condition names for the specified event type.
/// </summary>
/// <param name="conditionName">The name of the supercondition.</param>
/// <returns>The list of subcondition names</returns>
public string[] QuerySubConditionNames(string conditionName)
{
    throw new NotImplementedException();
}

/// <summary>
/// Returns the list of ItemIDs that the event source will return on receipt of an event for a related field.
/// </summary>
/// <param name="sourceName">The name of the source to return information for.</param>
/// <param name="eventCategory">The category of event.</param>
/// <param name="conditionName">The name of the supercondition.</param>
/// <param name="subConditionName">The name of a subcondition.</param>
/// <param name="attributeIDs">The attributes that the caller is interested in.</param>
/// <returns>Item descriptions that indicate where the values for the attributes will be returned.</returns>
public Opc.Ae.ItemUrl[] TranslateToItemIDs(string sourceName, int eventCategory, string conditionName, string subConditionName, int[] attributeIDs)
{
    throw new NotImplementedException();
}

//AE and HDA require the same signature which causes and error when pulliong in hda.cs into the class object.  
//the solution was to cast the method signature but implement the call method directly.

Opc.Ae.ServerStatus Opc.Ae.IServer.GetStatus()
{
    throw new NotImplementedException();
}

#endregion

        #region IOPCHistoricalDataAccess Members

/// <summary>
/// HDA status is built from the DA cache status. ServerState is always reported as Up, whatever
/// state the cache holds.
/// </summary>
Opc.Hda.ServerStatus Opc.Hda.IServer.GetStatus()
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);

    LastConnectionContact.UpdateContact(LastContact.ContactType.GetStatus);

    ServerStatus daStatus = m_cache.GetStatus();
    daStatus.StatusInfo = m_cache.GetString(daStatus.StatusInfo, m_culture.Name);
    daStatus.LastUpdateTime = DateTime.Now;
    daStatus.CurrentTime = DateTime.Now;

    Opc.Hda.ServerStatus hdaStatus = new Opc.Hda.ServerStatus()
    {
        ServerState = Opc.Hda.ServerState.Up,
        CurrentTime = daStatus.CurrentTime,
        StartTime = daStatus.StartTime,
    };
    return hdaStatus;
}

/// <summary>
/// Returns the attributes supported by server.
/// </summary>
/// <returns>List of supported attributes.</returns>
public Opc.Hda.Attribute[] GetAttributes()
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Returns the functions supported by server.
/// </summary>
/// <returns>List of supported aggregate functions.</returns>
public Opc.Hda.Aggregate[] GetAggregates()
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    
    // This cast needs ExpertDevice to implement IHistorical. If it does not, "as" gives null and
    // the call throws NullReferenceException.
    Opc.Hda.Aggregate[] a = (ExpertDevice as IHistorical).GetAggregates();
    return a;
}

/// <summary>
/// Returns an object to navigate the address space of the server.
/// </summary>
/// <param name="filters">The filtesr to use when returning items to the caller.</param>
/// <returns>An object used to navigate the server address space.</returns>
public Opc.Hda.IBrowser CreateBrowser(Opc.Hda.BrowseFilter[] filters, out Opc.ResultID[] results)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);

    Opc.Hda.IBrowser browser = new Hdabrowse(new Opc.Hda.BrowseFilterCollection(filters), this, m_cache);
    // One S_OK result is returned no matter how many filters were given.
    results = new Opc.ResultID[] { new Opc.ResultID(ResultID.S_OK, 0) };

    return browser;
}

/// <summary>
/// Creates a group based on the browse position.
/// </summary>
public Opc.IdentifiedResult[] CreateItems(Opc.ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Releases the specified items that are no longer needed.
/// </summary>
public Opc.IdentifiedResult[] ReleaseItems(Opc.ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Validates the specified items
/// </summary>
public Opc.IdentifiedResult[] ValidateItems(ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);

    // items is not null-checked, so a null array throws NullReferenceException. Each result lines
    // up with its item by index, and an unknown name gives E_FAIL.
    IdentifiedResult[] results = new IdentifiedResult[items.Length];
    for (var i = 0; i < items.Length; i++)
    {
        ItemIdentifier itemid = items[i];
        var valid = m_cache.IsValidItem(itemid.ItemName);
        results[i] = new IdentifiedResult(itemid.ItemName, valid ? ResultID.S_OK : ResultID.E_FAIL);
    }

    return results;
}

/// <summary>
/// Reads the history of set of items covering a specified timeline.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.Hda.ItemValueCollection[] ReadRaw(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, bool includeBounds, Opc.ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);

    // Raw history is delegated to the device unchanged; the cache is not used.
    Opc.Hda.ItemValueCollection[] results = (ExpertDevice as IHistorical).ReadRaw(startTime, endTime, maxValues, includeBounds, items);
    return results;
}

/// <summary>
/// Begins an asynchronous read of the history of set of items covering a specified timeline.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] ReadRaw(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, bool includeBounds, Opc.ItemIdentifier[] items, object requestHandle, Opc.Hda.ReadValuesEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Creates a subscription to updates that occur according to the specified timing.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] AdviseRaw(Opc.Hda.Time startTime, decimal updateInterval, Opc.ItemIdentifier[] items, object requestHandle, Opc.Hda.DataUpdateEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Initiates a server playback of set of items covering a specified timeline.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] PlaybackRaw(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, decimal updateInterval, decimal playbackDuration, Opc.ItemIdentifier[] items, object requestHandle, Opc.Hda.DataUpdateEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Reads the processed history of set of items over a specified timeline.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.Hda.ItemValueCollection[] ReadProcessed(Opc.Hda.Time startTime, Opc.Hda.Time endTime, decimal resampleInterval, Opc.Hda.Item[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);

    Opc.Hda.ItemValueCollection[] results = (ExpertDevice as IHistorical).ReadProcessed(startTime, endTime, resampleInterval, items);
    return results;
}

/// <summary>
/// Begins an asynchronous read of the processed history of set of items over a specified timeline.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] ReadProcessed(Opc.Hda.Time startTime, Opc.Hda.Time endTime, decimal resampleInterval, Opc.Hda.Item[] items, object requestHandle, Opc.Hda.ReadValuesEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Creates a subscription to updates that occur according to the specified timing of processed data.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] AdviseProcessed(Opc.Hda.Time startTime, decimal resampleInterval, int numberOfIntervals, Opc.Hda.Item[] items, object requestHandle, Opc.Hda.DataUpdateEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Initiates a server playback of set of processed data.
/// </summary>
/// <param name="items">The set of items to fetch the history for.</param>
public Opc.IdentifiedResult[] PlaybackProcessed(Opc.Hda.Time startTime, Opc.Hda.Time endTime, decimal resampleInterval, int numberOfIntervals, decimal updateInterval, Opc.Hda.Item[] items, object requestHandle, Opc.Hda.DataUpdateEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Reads the set of values at the specified timestamps.
/// </summary>
public Opc.Hda.ItemValueCollection[] ReadAtTime(System.DateTime[] timestamps, ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous read of the set of values at the specified timestamps.
/// </summary>
public Opc.IdentifiedResult[] ReadAtTime(System.DateTime[] timestamps, ItemIdentifier[] items, object requestHandle, Opc.Hda.ReadValuesEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Reads raw modified data from the server over the specified timeline.
/// </summary>
/// <param name="items">The set of item values to write.</param>
public Opc.Hda.ModifiedValueCollection[] ReadModified(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Returns the set of item values between the specified times.
/// </summary>
public Opc.IdentifiedResult[] ReadModified(Opc.Hda.Time startTime, Opc.Hda.Time endTime, int maxValues, ItemIdentifier[] items, object requestHandle, Opc.Hda.ReadValuesEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Returns the set of item attributes between the specified times.
/// </summary>
public Opc.Hda.ItemAttributeCollection ReadAttributes(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier item, int[] attributeIDs)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Returns the set of item values for specified item attributes over a specified timeline.
/// </summary>
public Opc.Hda.ResultCollection ReadAttributes(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier item, int[] attributeIDs, object requestHandle, Opc.Hda.ReadAttributesEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Reads the system-generated annotations from the server over the specified timeline.
/// </summary>
public Opc.Hda.AnnotationValueCollection[] ReadAnnotations(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Reads the system-generated annotations from the server over the specified timeline.
/// </summary>
public Opc.IdentifiedResult[] ReadAnnotations(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier[] items, object requestHandle, Opc.Hda.ReadAnnotationsEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Adds annotations that apply to the specified items and times.
/// </summary>
public Opc.Hda.ResultCollection[] InsertAnnotations(Opc.Hda.AnnotationValueCollection[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous add annotations.
/// </summary>
public Opc.IdentifiedResult[] InsertAnnotations(Opc.Hda.AnnotationValueCollection[] items, object requestHandle, Opc.Hda.UpdateCompleteEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Inserts new values or updates existing historical values in the server.
/// </summary>
public Opc.Hda.ResultCollection[] Insert(Opc.Hda.ItemValueCollection[] items, bool replace)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous insert values.
/// </summary>
public Opc.IdentifiedResult[] Insert(Opc.Hda.ItemValueCollection[] items, bool replace, object requestHandle, Opc.Hda.UpdateCompleteEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Replaces existing historical values in the server.
/// </summary>
public Opc.Hda.ResultCollection[] Replace(Opc.Hda.ItemValueCollection[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous replace values.
/// </summary>
public Opc.IdentifiedResult[] Replace(Opc.Hda.ItemValueCollection[] items, object requestHandle, Opc.Hda.UpdateCompleteEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Deletes existing historical values for the specified items over the specified timeline.
/// </summary>
public Opc.IdentifiedResult[] Delete(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous delete values by time.
/// </summary>
public Opc.IdentifiedResult[] Delete(Opc.Hda.Time startTime, Opc.Hda.Time endTime, ItemIdentifier[] items, object requestHandle, Opc.Hda.UpdateCompleteEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Deletes existing historical values for the specified items at the specified timestamps..
/// </summary>
public Opc.Hda.ResultCollection[] DeleteAtTime(Opc.Hda.ItemTimeCollection[] items)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Begins an asynchronous delete values by time.
/// </summary>
public Opc.IdentifiedResult[] DeleteAtTime(Opc.Hda.ItemTimeCollection[] items, object requestHandle, Opc.Hda.UpdateCompleteEventHandler callback, out IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Cancels an asynchronous request.
/// </summary>
public void CancelRequest(Opc.IRequest request)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}

/// <summary>
/// Cancels an asynchronous request.
/// </summary>
public void CancelRequest(Opc.IRequest request, Opc.Hda.CancelCompleteEventHandler callback)
{
    m_logger.WriteImportantInfo("HDA Method Called: " + MethodBase.GetCurrentMethod().Name);
    throw new NotImplementedException();
}



#endregion

    }
}
