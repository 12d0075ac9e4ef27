using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xi.Client.Base;
using Xi.Client.Base.API;
using Xi.Client.Credentials;
using Xi.Contracts.Constants;
using Xi.Contracts.Data;

namespace Resources
{
    /// <summary>
    /// Represents a OPC XI Server and implements the base OPC Interface
    /// </summary>
    /// <remarks>This class Extends the EBranch class, implementing OPC specific features</remarks>
    [Serializable]
    public class XiServer : EServer
    {
        #region Declarations

        /// <summary>
        /// Xi discovery endpoint response
        /// </summary>
        [NonSerialized]
        private IXiEndpointDiscovery _iEndpointDiscovery = null;

        /// <summary>
        /// Xi services context
        /// </summary>
        [NonSerialized]
        private XiContext _iContext = null;

        /// <summary>
        /// Xi end point to connect too
        /// </summary>
        [NonSerialized]
        private ServiceEndpoint _point = null;

        /// <summary>
        /// represents how long the connection will wait for the xi services connection to become available.
        /// </summary>
        /// <remarks>the default value is 10 seconds</remarks>
        private uint _contextTimeout = 10000;

        public CommonInterfaces.Interfaces.EndPointBindings EndPoint;

        /// <summary>
        /// Expert assembly Xi Services URI
        /// </summary>
        private static string expertxiserverurl = "/XiServices/ServerDiscovery";

        /// <summary>
        /// set to true if the Monitoring thread should be running; false otherwise
        /// </summary>
        private bool ThreadRunning = false;
        #endregion

        #region Properties

        /// <summary>
        /// gets the Url associated with OPC Experts standard lds implementation (Xi Services)
        /// </summary>
        public static string ExpertXiDiscoveryURL
        {
            get { return expertxiserverurl; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new object 
        /// </summary>
        public XiServer(Resource parent, object pointer) : this(parent, pointer, 1000, 1000, 10) { }

        /// <summary>
        /// Creates a new object
        /// </summary>
        public XiServer(Resource parent, object pointer, int iSubscribeRate, int iMonitorRate, int iReconnectTime)
            : base(parent, pointer, iSubscribeRate, iMonitorRate, iReconnectTime)
        {
            if (pointer != null)
            {
                ServerEntry e = pointer as ServerEntry;

                ProgID = null;
                AppID = Guid.Empty;


                if (e.ServerDescription.ServerDetails != null)
                    Description = e.ServerDescription.ServerDetails.VendorInfo;
                else
                    Description = e.ServerDescription.UserInfo;

                Url = e.ServerDescription.ServerDiscoveryUrl;

                UserFriendlyName = e.ServerDescription.ServerName + " (" + this.Url + ")";

                GuiFriendlyName = this.Url + " (" + e.ServerDescription.ServerName + ")";
                BrowsePath = this.Computer.UserFriendlyName + this.DirectoryPathSeparator + this.Url;

                this.DirectoryPath.AddRange(parent.DirectoryPath);
                this.DirectoryPath.Add(new BrowseObject(GetType(), this.Url));
            }

            CreateCOMServerInfo();
            EndPoint = CommonInterfaces.Interfaces.EndPointBindings.Auto;
            MaxUpdateRate = 0;
        }

        #endregion
        /// <summary>
        /// Checks if the update rate is supported by the xi server
        /// </summary>
        /// <param name="rate"></param>
        /// <returns>true if the rate is supported; false if a new rate was put in the ref variable</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            try
            {
                //Using the XiServer is the OPC equivalent of OPCServer.IOPCSyncIO.Read, so we create an IXiDataList just like we would a DA group
                //However the differences are significant.
                //In standard DA the DCOM server can reset the subscription update rate to whatever the hard coded minimum is
                //The DCOM server manages the threads across all subscriptions, whereas Xi Services reserves the right to create threads for each list.
                IXiDataList Test = this._iContext.NewDataList((uint)rate, 0, null);
                // The server may answer with an update rate other than the one asked for. In that
                // case the nearest supported rate is handed back through the ref argument and
                // false is returned. Test is disposed on this path as well.
                if (((IXiDataList)Test).DataList.ListAttributes.UpdateRate != rate)
                {
                    rate = (int)((IXiDataList)Test).DataList.ListAttributes.UpdateRate;
                    ((IDisposable)Test).Dispose();
                    return false;
                }

                //Now make sure to remove this "Group", or list, from the server.
                ((IDisposable)Test).Dispose();
            }
            catch (Exception)
            {
                // Any failure, including a null context before Connect has run, is reported as an
                // unsupported rate.
                return false;
            }

            return true;
        }
        /// <summary>
        /// gets the corresponding information of this OPC server
        /// </summary>
        /// <remarks>This function will append the base server info</remarks>
        /// <returns></returns>
        public override string GetServerInfo()
        {
            string info = "OPC server details:";

            info += Environment.NewLine + "-Name: " + this.UserFriendlyName;

            info += Environment.NewLine + "-EndPoint used: " + this.EndPoint.ToString();

            info += base.GetServerInfo();

            return info;
        }

        // a subscription/group represents an update rate where the server returns the corresponding values. 
        // items added to group return the values by means of the group refresh function or the cyclic update. 
        // server returns the list values and current ones together with timestamp and quality. 

        /// <summary>
        /// Creates a subscription on the server
        /// </summary>
        /// <remarks>This function will add the created subscription to the Subscription collection</remarks>
        /// <param name="sName">the name of the subscription to create</param>
        /// <param name="iUpdateRate">the update rate</param>
        /// <param name="active">Whether the new Subscription should be active</param>
        /// <returns>the newly created Subscription</returns>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            IXiDataList Test;
            XiSubscription Subscription = null;

            // An existing subscription is reused only when both its name and its update rate
            // match. A subscription with the same name but a different rate falls through to
            // creation, and TryAdd below will then fail because the name is already taken.
            foreach (ISubscription s in Subscriptions.Values)
            {
                if (s.Name == sName && s.UpdateRate == iUpdateRate)
                {
                    bExists=true;
                    Subscription = s as XiSubscription;
                    break;
                }
            }


            if (!bExists)
            {

                //Create the Xi Services "Group" or "List"
                //This is pretty much the DA equivalent of getting an IOPCSyncIO COM interface onto the DCOM server.
                try
                {
                    Test = this._iContext.NewDataList((uint)iUpdateRate, 0, null);
                }
                catch (Exception err)
                {
                    CheckException(err, false);
                    return null;
                }

                //In case there is no subscription with the same name, but a different update rate, then return the updated rate
                iUpdateRate=(int)Test.ListAttributes.UpdateRate;


                Subscription = new XiSubscription(this, Test, sName, iUpdateRate, null);

                // The Subscriptions dictionary is keyed on name, so a second subscription with an
                // existing name is not added; its list is released and the existing one returned.
                if (!this.Subscriptions.TryAdd(Subscription.Name, Subscription))
                {
                    ((IDisposable)Test).Dispose();
                    Subscription = this.Subscriptions[Subscription.Name] as XiSubscription;
                    iUpdateRate = Subscription.UpdateRate;
                    bExists = true;
                    return Subscription;
                }

                if(active)
                    Subscription.Enable(active);
                
            }

            return Subscription;
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            ISubscription g;

            //we need to remove this "group" from the the Xi Server instance
            try
            {
                (Subscription as XiSubscription).iList.Dispose();
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
            }

            // The subscription is removed from the local dictionary even when disposing its server
            // list failed.
            Subscriptions.TryRemove(Subscription.Name, out g);
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            Dictionary<EItem, ItemContainer> container = new Dictionary<EItem, ItemContainer>();

            foreach (EItem item in lItems)
            {
                // Every requested item gets a container with a zero argument. Only XiItem entries
                // are read below.
                container.Add(item, new ItemContainer(item, 0));
            }

            // A read needs the context's read endpoint. It is opened on first use and then kept by
            // the context.
            if (this._iContext.ReadEndpoint == null)
            {
                this.OpenEndPoint(CommonInterfaces.Interfaces.Endpoint.READ);
            }

            List<IXiDataObject> AddedObjects = new List<IXiDataObject>(lItems.Count);

            // A temporary list with a 10 ms rate is built for a one-off poll. It is disposed again
            // before this method returns.
            XiDataList List = this._iContext.NewDataList(10, 0, null) as XiDataList;
            uint tester = List.AddListToEndpoint(this._iContext.ReadEndpoint);
            List.EnableListUpdating(true);

            foreach (XiItem i in lItems.Where(x => x is XiItem))
                List.AddNewDataObjectToList(i.GetInstanceID(), true, ListElementOptions.None);

            //we need to do this cast to get rid of the ambiguity between which CommitAddedElementsToServerList to use

            AddedObjects = (((XiDataListBase<XiDataObject>)List).CommitAddedElementsToServerList() as System.Collections.IEnumerable).Cast<IXiDataObject>().ToList();

            List.EnableListElementUpdating(true, AddedObjects);

            // This short pause gives the server time to activate the newly committed elements
            // before ReadData runs.
            System.Threading.Thread.Sleep(100);

            try
            {
                List.ReadData(null);
            }
            catch (Exception err)
            {
                this.CheckException(err, false);
            }

            int i2 = 0;
            // The results are paired with lItems by position. This only lines up while every entry
            // in lItems is an XiItem and the server returns the elements in the order they were
            // added.
            for (; i2 < AddedObjects.Count; i2++)
            {         
                (lItems[i2] as XiItem).SetProperties(AddedObjects[i2] as XiDataObject);                
            }
            SubscriptionDataChanged(null, lItems);

            // Elements are marked and then committed for removal before Dispose, so the server
            // drops them from the temporary list.
            foreach (IXiDataObject Item in AddedObjects)
                Item.PrepForRemove();
            List.CommitRemoveableElements();
            List.Dispose();
            ResourceInfo Info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            Info.Source = GetType().Name;
            if (lItems.Count() == 1)
                Info.Description = "Polled " + lItems[0].UserFriendlyName + " from " + this.UserFriendlyName;
            else
                Info.Description = "Polled " + lItems.Count().ToString() + " items from " + this.UserFriendlyName;
            Info.MessageLevel = Resources.ResourceInfo.Level.Information;           
            // 0x870F0000 is the code used throughout this class for informational success
            // messages.
            Info.ErrorCode = 0x870F0000;        
            Info.ComputerName = Computer.UserFriendlyName;
            Info.DestinationComputerName =null;
            Info.Date = DateTime.Now;
            this.ResourceInfo.EnqueueIfUnique(Info);

            List<ItemContainer> results =container.Values.ToList();
            return results;


        }

        /// <summary>
        /// Checks the server status
        /// </summary>
        /// <remarks>Review OPC documentation to understand how this value is set</remarks>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            Opc.Da.ServerStatus status = new Opc.Da.ServerStatus();

            IList<Xi.Contracts.Data.ServerStatus> values = this._iContext.Status();

            foreach (Xi.Contracts.Data.ServerStatus o in values)
            {
                // Only status entries whose ServerType is 0x20 are mapped. If no entry matches, a
                // default Opc.Da.ServerStatus is returned.
                if (o.ServerType == 0x20)
                {
                
                    // States other than Running, Suspended and Faulted leave ServerState at its
                    // default value.
                    switch (o.ServerState)
                    {
                        case Xi.Contracts.Data.ServerState.Running:
                            status.ServerState = Opc.Da.serverState.running;
                            break;
                        case Xi.Contracts.Data.ServerState.Suspended:
                            status.ServerState = Opc.Da.serverState.suspended;
                            break;
                        case Xi.Contracts.Data.ServerState.Faulted:
                            status.ServerState = Opc.Da.serverState.failed;
                            break;
                    }


                    status.CurrentTime = o.CurrentTime;
                    status.StatusInfo = o.Info;
                    status.VendorInfo = o.ServerName;
                }
            }



            return status;
        }

        /// <summary>
        /// Subscribe to an items updates on the opc server
        /// </summary>
        /// <param name="rItem">the Expert.Resource.EItem to subscribe to</param> 
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            ISubscription Subscription;
            bool Exists=false;            
            // Subscriptions made by this method are named after the requested rate, so all items
            // asked for at the same rate share one subscription.
            string sSubcriptionName = iUpdateRate.ToString();

            // AddSubscription may change iUpdateRate to the rate the server granted. SubscribeRate
            // and every item's UpdateRate then take that granted value.
            Subscription = AddSubscription(sSubcriptionName,true, ref iUpdateRate, ref Exists);
            if (Subscription == null)
                return false;

            this.SubscribeRate = iUpdateRate;

            // The data change handler is wired only for a newly created subscription. This keeps a
            // reused subscription from getting duplicate handlers.
            if (!Exists)
                AddDataChangedEvent(Subscription);

            Subscription.AddItems(rItems);
            Subscription.EnableItems(rItems, true);

            // The loop runs backwards so that RemoveAt does not shift items that have not been
            // checked yet. Failed items are removed from the caller's own list.
            for (int i = rItems.Count - 1; i >= 0; i--)
            {
                if (rItems[i].State == EItem.ItemState.Fail)
                    rItems.RemoveAt(i);
            }

            if (rItems.Count == 0)
                return false;

            bool bStatus = false;
            bool bFail = false;
            foreach (EItem Item in rItems)
            {
                // Items are marked Asynchronous only when the server is in the Asynchronous state.
                // Otherwise they are marked Synchronous, and the message below becomes a warning.
                if (State == EServer.ServerState.Asynchronous)
                {
                    Item.State = EItem.ItemState.Asynchronous;
                    bStatus = true;

                }
                else
                {
                    Item.State = EItem.ItemState.Synchronous;
                    bFail = true;
                }
                Item.Properties.UpdateRate = iUpdateRate;
            }
            //update the underlying items so they can keep track of the values through the base.Read method
            ActiveItems.AddRange(rItems.Except(ActiveItems));

            if (State == EServer.ServerState.Asynchronous)
            {
                Debugging.LogTrace.WriteInfo("Refreshing subscription on " + this.UserFriendlyName + " Server");
                try
                {
                    // Refresh asks for current values right away instead of waiting for the first
                    // cyclic update. A failure here is ignored on purpose.
                    Subscription.Refresh();
                    Debugging.LogTrace.WriteInfo("Finished Refreshing subscription on " + this.UserFriendlyName + " Server");
                }
                catch (Exception)
                {
                    //we don't want that silly little interop.. communication shutdown exception to kill the whole group nor have
                    //that ugly large text in the log file
                }
            }

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            // With one item, success depends only on bStatus. With several items, any Synchronous
            // item turns the message into a warning.
            if (rItems.Count() == 1)
            {
                info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (bStatus)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;                 
                    info.ErrorCode = 0x870F0000;
                    info.Description = "Subscribed to \"" + rItems[0].UserFriendlyName +
                                       "\" from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName +
                                       ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString()  +
                                       " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;                
                    info.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName +
                                       "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks" + Environment.NewLine +
                                       " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
                SendMessage();
            }
            else
            {
                info.ComputerName = rItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (bStatus && !bFail)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;                  
                    info.ErrorCode = 0x870F0000;
                    info.Description = "Subscribed " + rItems.Count().ToString() + " items from " + rItems[0].Server.UserFriendlyName + " on " + rItems[0].Server.Computer.UserFriendlyName +
                                        ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() +
                                        " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;                 
                    info.Description = "OPC Expert tried to subscribe " + rItems.Count().ToString() + " items from \"" + rItems[0].Server.UserFriendlyName +
                                        "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";   
                }
                info.Date = DateTime.Now;
                SendMessage();
            }

            ResourceInfo.EnqueueIfUnique(info);

            return true;
        }

        /// <summary>  
        /// Stops the server status monitoring thread
        /// </summary>
        /// <returns>true if the monitoring was successfully shutdown</returns>
        public override bool StopMonitoring()
        {
            Debugging.LogTrace.WriteInfo("Shutting down the monitoring of " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer...");
            ThreadRunning = false;

            // The join waits ServerRespondRate squared milliseconds before aborting the thread.
            // For example, a rate of 30 gives a 900 ms wait.
            if (ServerThread != null)
                ServerThread.Join(ServerRespondRate * ServerRespondRate);

            if (ServerThread != null && ServerThread.IsAlive)
            {
                //Timed out...
                Debugging.LogTrace.WriteError("Waited 1 seconds to stop monitoring thread on the " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer");
                Debugging.LogTrace.WriteError("Aborting thread...");
                try
                {
                    // Thread.Abort only works on .NET Framework. Any exception it raises is logged
                    // and the thread reference is cleared anyway.
                    ServerThread.Abort();
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteWarning("Aborting the  Xi Server monitoring thread failed: " + e.ToString());
                }
                ServerThread = null;
            }

            if (HealthChecker != null)
                HealthChecker.Stop();

            IsMonitoring = false;
            Debugging.LogTrace.WriteInfo("Monitoring has been successfully stopped on the " + this.UserFriendlyName + " server from the " + Computer.UserFriendlyName + " computer");
            return true;
        }

        /// <summary>
        /// Disconnects from the server
        /// </summary>
        public override void Disconnect()
        {
            this.IsReconnecting = false;
            // Fail, None and Reconnecting only reset the flags. Subscriptions and the context are
            // released only from a connected state.
            if (this._State == EServer.ServerState.Disconnected)
            {
                Connected = false;
            }
            else if (this._State == EServer.ServerState.Fail || this._State == EServer.ServerState.None)
            {                
                _State = EServer.ServerState.Disconnected;
                Connected = false;
                return;
            }

            else if (this._State == EServer.ServerState.Reconnecting)
            {
                Connected = false;
                _State = EServer.ServerState.Disconnected;
                return;
            }
            else
            {
                // The state is set before teardown so that anything watching the state sees the
                // disconnect first. Each step has its own try block so one failure does not skip
                // the steps after it.
                this.State = EServer.ServerState.Disconnected;
                Connected = false;
                try
                {
                    foreach (XiSubscription Subscription in this.Subscriptions.Values)
                        Subscription.iList.Dispose();
                }
                catch
                { }

                try
                {
                    StopMonitoring();
                }
                catch
                { }

                try
                {
                    this._iContext.Dispose();
                }
                catch 
                { }



                Debugging.LogTrace.WriteInfo("Disconnected from the " + this.UserFriendlyName + " server.");
            }
        }

        /// <summary>
        /// starts the monitoring thread
        /// </summary>
        /// <returns></returns>
        public override bool StartMonitoring()
        {
            Debugging.LogTrace.WriteInfo("Starting Monitoring for the " + this.UserFriendlyName + " server");
            if (this.AutoCheckHealth)
                HealthChecker.Start();

            this.IsMonitoring = true;

            Debugging.LogTrace.WriteInfo("Finished starting monitoring for the " + this.UserFriendlyName + " server");
            return true;     
        }

        /// <summary>
        /// Browses the server for the next level of child resources
        /// </summary>
        /// <param name="rLevel"></param>
        /// <returns>a listing of all the children resources in the level provided; or all if none was provided</returns>
        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> output = new List<Resource>();
            List<ObjectAttributes> AllItems = null;

            //Make our selection criteria for the topic level
            IEnumerable<ObjectAttributes> AllObjects = null;
            FindCriteria fc = new FindCriteria();
            // The starting path begins at the root. Element names from the resource's branch and
            // item path are added to it to browse a deeper level.
            fc.StartingPath = new ObjectPath(true);

            if (!Connected)
                Connect();

            if (Connected == false)
                return new List<Resource>();

            if (rLevel != null)
            {
                if (rLevel != this)
                {
                    List<string> zero = new List<string>();

                    // Only the XiBranch and XiItem parts of the directory path belong to the
                    // server's namespace. The computer and server entries are left out.
                    foreach (BrowseObject lvl in rLevel.DirectoryPath.Where(i => i.ResourceType == typeof(XiBranch) || i.ResourceType == typeof(XiItem)))
                        zero.Add(lvl.Name);

                    fc.StartingPath.Elements.AddRange(zero);
                }
                else
                {
                    //we want to browse from the root so leave the default criteria
                }
            }
            else
            {
                //once again, we want to browse from the root so leave the default criteria
            }

            try
            {
                // At most 1000 objects are returned for one level. Anything beyond that at the
                // same level is not listed.
                AllObjects = this._iContext.FindObjects(fc, 1000);
            }
            catch (Exception err)
            {
                Debugging.LogTrace.WriteError("an error occurred browsing the context base level: "+err.ToString());
                this.CheckException(err, false);

                return new List<Resource>();
            }


            if (AllObjects != null)
                AllItems = AllObjects.ToList();

            // If FindObjects returns null, AllItems stays null and this loop throws
            // NullReferenceException.
            foreach (ObjectAttributes att in AllItems)
            {
                if (att.IsLeaf)// Item
                {
                    if (!ItemExists(att.InstanceId.ElementId))
                    {
                        XiItem item = new XiItem(this, att);
                        Items.Add(item.GetItemIdentifier(), item);
                    }

                    if (HasItems == false)


                        HasItems = true;
                }
                else
                {

                    // Only for the URL path ExpertXiDiscoveryURL does the path separator come from
                    // the first role namespace of each branch. First throws when a branch has no
                    // roles.
                    if (new Uri(Url).AbsolutePath  == expertxiserverurl)
                        DirectoryPathSeparator = att.Roles.First().Namespace;

                    if (!BranchExists(att.Name))
                    {
                        XiBranch branch = new XiBranch(this, att);
                        Branches.Add(branch.GetIdentifier(), branch);
                    }

                }
            }

            // output is still empty at this point, so Browsed is always set to false.
            this.Browsed = output.Count == 0 ? false : true;

            // The whole cached collections are returned, not only the objects found in this call,
            // so results from earlier browses are included.
            output.AddRange(Branches.Values.Cast<Resource>());
            output.AddRange(Items.Values.Cast<Resource>());

            return output;
        }
        /// <summary>
        /// This method gets called when: if the xi server returns an item at a level this class doesn't have yet. EX: Remove me and see what happens
        /// </summary>
        /// <param name="item"></param>
        /// <param name="atts"></param>
        /// <returns></returns>
        private XiItem ValidateLevels(EItem item, ObjectAttributes atts)
        {
            List<Resource> branches = new List<Resource>();

            Resource parent = item.Parent;
            XiBranch newparent = item.Parent as XiBranch;
            while (parent is XiBranch)
            {
                branches.Add(parent);
                parent = parent.Parent;
            }

            // branches is empty when the item's parent is not an XiBranch. Indexing Count - 1 then
            // throws.
            if (!Branches.ContainsKey(branches[branches.Count - 1].BrowsePath))
            {
                ObjectAttributes newatt =  new ObjectAttributes();
                // The name is written onto atts, not onto newatt, so the new branch is built from
                // blank attributes.
                atts.Name = branches[branches.Count -1].UserFriendlyName;
                XiBranch newbranch =  new XiBranch(this, newatt);
                Branches.Add(newbranch.GetIdentifier(), newbranch);

                newparent = newbranch;
                branches.RemoveAt(branches.Count - 1);
            }

            // The item is rebuilt under its old parent. When the top branch was missing, it is
            // stored in the newly created branch.
            item = new XiItem(item.Parent, atts) ;

            if (newparent.Items.ContainsKey(item.GetItemIdentifier()))
            {
                newparent.Items[item.GetItemIdentifier()] = item;
            }
            else
            {
                newparent.Items.Add(item.GetItemIdentifier(), item);
            }

            return item as XiItem;
        }

        /// <summary>
        /// Attempts a connection to the server
        /// </summary>
        /// <remarks>do not call this function directly, instead use OPCConnector.Connect; or call it in a seperate thread</remarks>
        public override void Connect()
        {
            Connect(new ConnectionSettings());
        }

        /// <summary>
        /// Checks an exception for the type of error message
        /// </summary>
        /// <remarks>This function will set the base state to Troubleshooting, and set the last parsed exception string</remarks>
        /// <param name="e">the exception to check</param>
        /// <returns>a string detaling the problem and suggesting any action if any</returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;


            // For a null exception an empty string is returned without any state change or
            // message.
            if (e == null)
                return "";

            // The innermost exception carries the real cause, such as a socket error, so its
            // HRESULT decides which case is used.
            Exception inner = e;
            while (inner.InnerException != null)
                inner = inner.InnerException;

            info.ErrorCode = (uint)Marshal.GetHRForException(inner);

            // The TroubleShooting state lasts only while the message is being built. It is reset
            // to None before returning.
            BState = Resource.BaseState.TroubleShooting;

            switch (info.ErrorCode)
            {
                case 0x80131501:
                    // The first description is overwritten at once, so only the inner exception's
                    // message is kept.
                    info.Description = "The Server endpoint is no longer valid.  Server has been shutdown";
                    info.Description = inner.Message;
                    break;
                case 0x80131500:
                    info.Description = "Problem: OPC Expert could not connect to " + this.Description + " on " + Computer.UserFriendlyName + " due to error 0x80131500. " + Environment.NewLine + Environment.NewLine;
                    bool bport = false;
                    int ec = 0;
                    int p = new Uri(Url).Port;

                    if (Computer.IsLocal == true)
                    {
                        info.Description += "Cause: OPC Expert was unable to find server " + Description +
                                              " on localhost. (UA server is not running on port " + p + ")";
                        info.Description += "Suggested action: Start OPC UA server on " + Computer.UserFriendlyName +
                                             " and ensure it is using port " + p.ToString();
                    }
                    else
                    {
                        try
                        {
                            string sk = "";
                            // ec holds the outcome of the port probe. 0 means the port answered, 1
                            // means the connection was refused (socket error 10061), and 2 means
                            // it could not be reached.
                            Computer.CheckPort(p, 10000, ref sk, out bport);
                            if (bport)
                                ec = 0;
                            else
                                ec = 2;
                        }
                        catch (Exception we)
                        {
                            if (we is System.Net.Sockets.SocketException)
                            {
                                if ((we as System.Net.Sockets.SocketException).ErrorCode == 10061)
                                    ec = 1;
                                else
                                    ec = 2;
                            }

                        }

                        if (ec == 0)
                        {
                            info.Description += "Cause: OPC Expert was able to connect to " + Computer.UserFriendlyName + " on port " + p.ToString() +
                                "" + " but the responding application is not OPC UA compliant.";
                            info.Description += Environment.NewLine + "Suggested action: Ensure to provide OPC Expert with the correct URL and port";
                        }
                        else if (ec == 1)
                        {
                            info.Description += "Cause: OPC UA server is not running on " + Computer.UserFriendlyName + " (OPC Expert was able to reach to " + Computer.UserFriendlyName + " on port " + p + ")";
                            info.Description += Environment.NewLine + "Suggested action: Start OPC UA server on " + Computer.UserFriendlyName + " and ensure it is using port " + p.ToString();
                        }
                        else
                        {
                            // If the computer was found through a local discovery host, it is
                            // known to be reachable. Because of that, a firewall is blamed without
                            // trying a ping.
                            if (DiscoverySource == EServer.ServerDiscoveryType.LocalDiscoveryHost)
                            {
                                info.Description += "Cause: A firewall is active on " + Computer.UserFriendlyName + " (since OPC UA LDS responded)";
                                info.Description += Environment.NewLine + "Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName;
                            }
                            else
                            {
                                try
                                {
                                    string op = "";
                                    System.Net.NetworkInformation.PingReply pq = EComputer.Ping(BrowsePath, ref op);
                                    if (pq.Status == System.Net.NetworkInformation.IPStatus.Success)
                                    {
                                        info.Description += "Cause: A firewall is active on " + Computer.UserFriendlyName + " (Ping succeeded)";
                                        info.Description += Environment.NewLine + "Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName;
                                    }
                                    else
                                    {
                                        info.Description += Environment.NewLine + "Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and " + Computer.UserFriendlyName + "."
                                                            + "In both cases, OPC Expert is unable to get network access to " + Computer.UserFriendlyName + ".";
                                        info.Description += Environment.NewLine + "Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName;
                                    }
                                }
                                catch (Exception )
                                {
                                    info.Description += Environment.NewLine + "Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and " + Computer.UserFriendlyName + ". "
                                                            + "In both cases, OPC Expert is unable to get network access to " + Computer.UserFriendlyName + ".";
                                    info.Description += Environment.NewLine + "Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName;
                                }
                            }
                        }
                    }
                   
                   
                    break;
                case 0x80131509:
                    info.Description = "A time out occurred trying to connect to the " + UserFriendlyName + " server." + Environment.NewLine;
                    info.Description += Environment.NewLine + "Cause: This is likely due to the following:";
                    info.Description += Environment.NewLine + "\t- There is an application listening on the port number specified, but it is not an OPC Server";
                    info.Description += Environment.NewLine + "Suggested action: Make sure the Server URL contains the correct:";
                    info.Description += Environment.NewLine + "\t- port number.";
                    info.Description += Environment.NewLine + "\t- Computer name.";
                    info.Description += Environment.NewLine + "\t- And Endpoint path.";
                    break;
                case 0x870F0009:
                    info.Description = "Lost connection with an underlying server that the " + this.UserFriendlyName + " server on " + Computer.UserFriendlyName + " is connect too unexpectedly.";
                    info.Description += Environment.NewLine + "Cause: This is likely due to any of the following:";
                    info.Description += Environment.NewLine + "\t- The OPC COM server was suddenly terminated (maybe through Windows Task Manager), or";
                    info.Description += Environment.NewLine + "\t- The underlying COM server for the " + UserFriendlyName + " server unexpectedly crashed";
                    info.Description += Environment.NewLine + "Suggested action: OPC Expert will automatically attempt an OPC server reconnection.";
                    break;
                case 0x80004005:

                    // For 0x80004005 only socket errors get a description. Other exceptions leave
                    // Description empty.
                    if(inner is System.Net.Sockets.SocketException)
                        info.Description = Computer.CheckException(inner as System.Net.Sockets.SocketException ,false);
                    break;
                default:
                    // Codes not listed above are described by the base class, which is given the
                    // outer exception.
                    info.Description = base.CheckException(e,false);
                    break;
            }

            ResourceInfo.EnqueueIfUnique(info);
            if(bSendMessage)
                SendMessage();
            

            Debugging.LogTrace.WriteError("XiServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);

            //cause: if OPC Server can't find port, LDS didn't respond before.
            //if target computer is local, then : Verify OPC Server is running ?
            //if target ocmputer is remote, may be firewall issue ?
            BState = Resource.BaseState.None;
            return info.Description;
        }

        /// <summary>
        /// called when the opc connector has detected a server shutdown
        /// </summary>
        /// <remarks>the server shutdown is silent if the server shutdown is user initiated</remarks>
        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;

            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x870F0000;
            info.Description = "Received a disconnection request (shutdown event) from " + this.UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(info);
            SendMessage();

            Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + this.Computer.UserFriendlyName + "- " + this.UserFriendlyName + ":500" + ":" + info.Description);

            // Disconnect runs on its own thread and is joined at once. The caller blocks until it
            // is done, and only then is the state set to Reconnecting.
            System.Threading.Thread disconnect = new System.Threading.Thread(delegate()
            {
                this.Disconnect();
            });

            disconnect.Start();
            disconnect.Join();
            this.State = ServerState.Reconnecting;
        }

        /// <summary>
        /// re-adds all items back to the previously enabled features (subscriptions/groups refresh, cyclic update, etc...)
        /// </summary>
        /// <remarks>This method is only called after a reconnect from a server shutdown and only if the server was previously connected</remarks>
        internal override void ReSubscribeItems()
        {
            // The items are copied before Subscriptions is cleared, because AddSubscription
            // refuses names that are still in the dictionary.
            Dictionary<ISubscription, List<EItem>> ResubItems = new Dictionary<ISubscription, List<EItem>>();

            foreach (ISubscription sub in Subscriptions.Values)
            {
                ResubItems.Add(sub, new List<EItem>(sub.Items));
            }

            Subscriptions.Clear();

            foreach (var pair in ResubItems)
            {

                // Subscriptions whose name contains "system" are not recreated.
                if (pair.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }

                bool status = false;
                // s is null when the server refuses the list. That subscription is then skipped.
                ISubscription s = AddSubscription(pair.Key, ref status);

                if (s == null)
                    continue;

                if (!status)
                    AddDataChangedEvent(s);

                if (!s.AddItems(pair.Value))
                {
                    if (pair.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                    {
                        // When every item in a subscription failed, the first item's message is
                        // moved up to the server, and the next subscription is tried.
                        ResourceInfo info = pair.Value.First().ResourceInfo.Dequeue();
                        ResourceInfo.EnqueueIfUnique(info);
                        continue;
                    }
                    else
                    {
                        ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                    }
                    
                }

                // Only items that were enabled before the reconnect are enabled again.
                s.EnableItems(pair.Value.Where(i => i.Enabled == true).ToList(), true);
            }
        }

        /// <summary>
        /// This overload reuses the existing subscription object and gives it a new server list, so
        /// handlers attached to the object stay attached.
        /// </summary>
        private ISubscription AddSubscription(ISubscription subscription)
        {
            IXiDataList Test;

            //now make sure to resubscribe

            //first things first: Create the Xi Services "Group" or "List"
            //This is pretty much the DA equivalent of getting an IOPCSyncIO COM interface onto the DCOM server.
            try
            {
                Test = this._iContext.NewDataList((uint)subscription.UpdateRate, 0, null);
                (subscription as XiSubscription).iList = Test;
            }
            catch (Exception err)
            {
                CheckException(err, false);
                return null;
            }

            // The subscription takes the rate the server granted, in the same way as the public
            // overload.
            subscription.UpdateRate = (int)Test.ListAttributes.UpdateRate;

            if (!this.Subscriptions.ContainsKey(subscription.Name))
                this.Subscriptions.TryAdd(subscription.Name, subscription);

            if (subscription.Enabled)
                subscription.Enable(subscription.Enabled);

            return subscription;
        }

        /// <summary>
        /// The template's rate is copied into a local because properties cannot be passed by ref.
        /// </summary>
        private ISubscription AddSubscription(ISubscription template, ref bool exists)
        {
            int i = template.UpdateRate;

            return AddSubscription(template.Name, template.Enabled, ref i, ref exists);

        }

        public override void AddDataChangedEvent(ISubscription subscription)
        {
            try
            {
                // Pipe and tcp bindings can take server callbacks. The other bindings are polled,
                // so they use the poll endpoint and a polling timer on the context.
                if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Netpipe || EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Tcp)
                {
                    if (this._iContext.CallbackEndpoint != null)
                        (subscription as XiSubscription).iList.AddListToEndpoint(this._iContext.CallbackEndpoint);
                }
                else
                {
                    if (this._iContext.PollEndpoint != null)
                        (subscription as XiSubscription).iList.AddListToEndpoint(this._iContext.PollEndpoint);

                    //this is how to set the update rate when the datalist ended up creating it's own thread..
                    this._iContext.StartPolling((uint)subscription.UpdateRate, true);
                }

                (subscription as XiSubscription).iList.ValuesUpdateEvent += (subscription as XiSubscription).OnDataChange;
                subscription.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
            }
        }

        /// <summary>
        /// Removes a Data Changed subscription
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            if ((subscription as XiSubscription).iList != null)
                (subscription as XiSubscription).iList.ValuesUpdateEvent -= (subscription as XiSubscription).OnDataChange;

            (subscription as XiSubscription).DataChanged -= SubscriptionDataChanged;

            try
            {
                // Only the callback endpoint is removed here. On polled bindings the list stays
                // attached to the poll endpoint.
                if (this._iContext.CallbackEndpoint != null)
                    (subscription as XiSubscription).iList.RemoveListFromEndpoint(this._iContext.CallbackEndpoint);
            }
            catch (Exception)
            {
                //There isn't a lot we can do when this fails.
            }
        }

        /// <summary>
        /// Re-Creates the appropriate Url for the OPC Expert implementation of the OPC Xi services ILDS (Integrated Local Discovery Server)
        /// </summary>
        /// <param name="computer">the computer that contains the OPC Expert configuration editor implementation of xi services containing the LDS</param>
        /// <returns></returns>
        public static string CreateExpertXiDiscoveryUrl(string computer)
        {
            string c = String.IsNullOrEmpty(computer) ? "localhost" : computer;
            string url = "net.tcp://" + c + ":58888" + ExpertXiDiscoveryURL;
            return url;
        }

        /// <summary>
        /// retrieves a server endpoints based on the discovery url passed.
        /// </summary>
        /// <remarks>If there is no discovery Url stored, then the URL will be created using the computer OPC Expert is connecting too</remarks>
        /// <returns> a List of service endpounts used to connec to the xi server</returns>
        public static List<ServiceEndpoint> DiscoverEndpoints(string discoveryurl)
        {
            // This local variable shadows the instance field. Discovery results from this static
            // method are not cached.
            IXiEndpointDiscovery _iEndpointDiscovery = new XiEndpointDiscovery(discoveryurl);

            if (_iEndpointDiscovery.ResourceManagementServiceEndpoints == null)
                return null;

            return _iEndpointDiscovery.ResourceManagementServiceEndpoints.ToList();
        }

        public void Connect(ConnectionSettings Settings)
        {
            XiUserInfo credentials = null;


            Debugging.LogTrace.WriteInfo("Connecting to the xi server " + this.UserFriendlyName);

            // Credentials from the settings are used when given. Otherwise a saved credentials
            // file found below is used.
            if (!String.IsNullOrEmpty(Settings.User))
            {
                XiEncode encode = XiContext.GetXiEncode();
                credentials = new XiUserInfo(encode.Encode, Settings.User, Settings.Password);
                credentials.Id = encode.Id;
            }

            try
            {
                //Our best attempt to get the context base levels. We can re-attempt this each reconnect event, we just need 1 good response
                //1. each successful attempt will be cached locally.
                //2. this allows us to easily implement the ServerEntry property for the ServiceEndpoint

                if (_iEndpointDiscovery == null)
                    if (this.DiscoverEndPoints() == false)

                        return;


                ServiceEndpoint[] endpoints = _iEndpointDiscovery.ResourceManagementServiceEndpoints.ToArray();

                //Xi services can serve up multiple endpoints with different bindings. 
                //There are cons and pros to each of the bindings for xi services, where pipes are the fastest, but least reliable.
                //when accessing a binding via the url ensure to match the XiServer.EndPointBindings!!
                try
                {
                    // This throws an ExpertException when the chosen binding is not offered. With
                    // the None binding it takes the first endpoint and records that endpoint's
                    // binding in EndPoint.
                    _point = this.SetEndPointBinding(endpoints);
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                    return;
                }

                CommonInterfaces.ServerCredentials creds = GetSavedCredentials();
                if (credentials == null && !String.IsNullOrEmpty(creds.Address))
                {
                    XiEncode encode = XiContext.GetXiEncode();
                    credentials = new XiUserInfo(encode.Encode, creds.Address, creds.Password);
                    credentials.Id = encode.Id;
                }

                if (credentials == null)
                    this._iContext = XiContext.Initiate(_point, _iEndpointDiscovery.ServerEntry, _contextTimeout, 0, (uint)Thread.CurrentThread.CurrentCulture.LCID, Guid.NewGuid().ToString()) as XiContext;
                else
                    this._iContext = XiContext.Initiate(_point, _iEndpointDiscovery.ServerEntry, _contextTimeout, 0, (uint)Thread.CurrentThread.CurrentCulture.LCID, Guid.NewGuid().ToString(),credentials) as XiContext;

                if (this._iContext != null)
                {
                    // The credentials the context accepted are written back, so the next Connect
                    // or Monitor can sign in without settings.
                    SaveCredentials(this._iContext);
                    // The read, write and subscribe endpoints are ranked against the endpoint that
                    // was used, so later lookups prefer the same binding.
                    _iEndpointDiscovery.RankReadWriteSubscribeEndpoints(_point);


                    this.Pointer = this._iContext;
                }

            }

            catch (XiClientBaseCancelException)
            {
                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                info.Description = "Connection to the " + UserFriendlyName + " server was canceled.";
                ResourceInfo.EnqueueIfUnique(info);
                return;
            }
            catch (ThreadAbortException)
            {
                // An aborted connect still reaches DoneConnect. With a null context, DoneConnect
                // marks the server as failed.
                _iContext = null;
            }
            catch (Exception err)
            {
                CheckException(err, false);
                _iContext = null;
            }

            Debugging.LogTrace.WriteInfo("Start cleaning up the connection to the xi server " + this.UserFriendlyName);

            // DoneConnect runs after both success and failure, except when the connection was
            // canceled or discovery stopped early.
            DoneConnect();

            Debugging.LogTrace.WriteInfo("Done connecting to the xi server " + this.UserFriendlyName);
        }


        public bool DiscoverEndPoints()
        {
            BState = Resource.BaseState.Waiting;

            try
            {

                Uri u = new Uri(this.Url);
                // The port is probed before discovery so that an unreachable host fails quickly
                // instead of waiting for a WCF timeout.
                if (!CheckComputerPort(u.Port))
                {
                    BState = Resource.BaseState.None;
                    State = EServer.ServerState.Fail;

                    return false;
                }

                this._iEndpointDiscovery = new XiEndpointDiscovery(this.Url);


                //successful handshake final proof we're good.
                if (this._iEndpointDiscovery.ResourceManagementServiceEndpoints == null || _iEndpointDiscovery.ResourceManagementServiceEndpoints.Count() == 0)
                {
                    this.State = EServer.ServerState.Fail;
                    this.Connected = false;
                    CheckException(new Exception("No endpoints were found for this server"), false);
                    BState = Resource.BaseState.None;
                    return false;
                }

                // The names are updated from the server's own name only if they do not already
                // contain it. This keeps names set earlier and avoids repeating the server name.
                if (!UserFriendlyName.Contains(_iEndpointDiscovery.ServerEntry.ServerDescription.ServerName))
                    UserFriendlyName = _iEndpointDiscovery.ServerEntry.ServerDescription.ServerName + " (" + this.Url + ")";

                if (!GuiFriendlyName.Contains(_iEndpointDiscovery.ServerEntry.ServerDescription.ServerName))
                    GuiFriendlyName = this.Url + " (" + _iEndpointDiscovery.ServerEntry.ServerDescription.ServerName + ")";
            }
            catch (Exception e)
            {
                BState = Resource.BaseState.None;
                this.State = EServer.ServerState.Fail;
                CheckException(e, false);
                return false;
            }

            BState = Resource.BaseState.None;

            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x870F0000;
            info.Description = "Successfully grabbed " + this._iEndpointDiscovery.ResourceManagementServiceEndpoints.Count().ToString() + " endpoints from the " + UserFriendlyName + " server.";
            ResourceInfo.EnqueueIfUnique(info);

            return true;
        }



        /// <summary>
        /// gets a list of the current endpoints for the opc server
        /// </summary>
        /// <remarks>If none have been discovered then an empty list will be returned</remarks>
        /// <returns></returns>
        public List<ServiceEndpoint> GetEndpoints()
        {
            if (this._iEndpointDiscovery == null)
                return new List<ServiceEndpoint>();

            // This throws when discovery succeeded without a ResourceManagementServiceEndpoints
            // list.
            return this._iEndpointDiscovery.ResourceManagementServiceEndpoints.ToList();
        }

        /// <summary>
        /// returns a connection to the selected enpoint
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        public IXiEndpointBase OpenEndPoint(CommonInterfaces.Interfaces.Endpoint endpoint)
        {

            ServiceEndpoint ep = null;
            string surl = null;
            IXiEndpointBase result = null;
            // Each case first returns the endpoint the context already holds, so calling this
            // again never opens a second endpoint of the same kind.
            switch (endpoint)
            {
                case CommonInterfaces.Interfaces.Endpoint.READ:
                    if (this._iContext.ReadEndpoint != null)
                        return this._iContext.ReadEndpoint;

                    if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Netpipe)
                        surl = this._iEndpointDiscovery.ReadServiceEndpoints.First((t) => t.Binding is NetNamedPipeBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Tcp)
                        surl = this._iEndpointDiscovery.ReadServiceEndpoints.First((t) => t.Binding is NetTcpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.WSHttp)
                        surl = this._iEndpointDiscovery.ReadServiceEndpoints.First((t) => t.Binding is WSHttpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.BasicHttp)
                        surl = this._iEndpointDiscovery.ReadServiceEndpoints.First((t) => t.Binding is BasicHttpBinding).Address.Uri.OriginalString;

                    // The endpoint is looked up again by contract name and URL because the binding
                    // match above only gives an address. The First calls throw
                    // InvalidOperationException when the server offers no endpoint of the chosen
                    // binding.
                    ep = this._iEndpointDiscovery.GetServiceEndpointByContractAndUrl(typeof(Xi.Contracts.IRead).Name, surl);
                    break;
                case CommonInterfaces.Interfaces.Endpoint.WRITE:
                    if (this._iContext.WriteEndpoint != null)
                        return this._iContext.WriteEndpoint;
                    if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Netpipe)
                        surl = this._iEndpointDiscovery.WriteServiceEndpoints.First((t) => t.Binding is NetNamedPipeBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Tcp)
                        surl = this._iEndpointDiscovery.WriteServiceEndpoints.First((t) => t.Binding is NetTcpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.WSHttp)
                        surl = this._iEndpointDiscovery.WriteServiceEndpoints.First((t) => t.Binding is WSHttpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.BasicHttp)
                        surl = this._iEndpointDiscovery.WriteServiceEndpoints.First((t) => t.Binding is BasicHttpBinding).Address.Uri.OriginalString;

                    ep = this._iEndpointDiscovery.GetServiceEndpointByContractAndUrl(typeof(Xi.Contracts.IWrite).Name, surl);
                    break;
                case CommonInterfaces.Interfaces.Endpoint.CALLBACK:
                    if (this._iContext.CallbackEndpoint != null)
                        return this._iContext.CallbackEndpoint;

                    if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Netpipe)
                        surl = this._iEndpointDiscovery.RegisterForCallbackServiceEndpoints.First((t) => t.Binding is NetNamedPipeBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Tcp)
                        surl = this._iEndpointDiscovery.RegisterForCallbackServiceEndpoints.First((t) => t.Binding is NetTcpBinding).Address.Uri.OriginalString;
                    else
                    {
                        // Callback endpoints are only looked up for the pipe and tcp bindings. Any
                        // other binding returns null here, and callers fall back to polling.
                        return null;
                    }

                    ep = this._iEndpointDiscovery.GetServiceEndpointByContractAndUrl(typeof(Xi.Contracts.IRegisterForCallback).Name, surl);
                    break;
                case CommonInterfaces.Interfaces.Endpoint.POLL:
                    if (this._iContext.PollEndpoint != null)
                        return this._iContext.PollEndpoint;

                    if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.WSHttp)
                        surl = this._iEndpointDiscovery.PollServiceEndpoints.First((t) => t.Binding is WSHttpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Netpipe)
                        surl = this._iEndpointDiscovery.PollServiceEndpoints.First((t) => t.Binding is NetTcpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.Tcp)
                        surl = this._iEndpointDiscovery.PollServiceEndpoints.First((t) => t.Binding is NetTcpBinding).Address.Uri.OriginalString;
                    else if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.BasicHttp)
                        surl = this._iEndpointDiscovery.PollServiceEndpoints.First((t) => t.Binding is BasicHttpBinding).Address.Uri.OriginalString;


                    ep = this._iEndpointDiscovery.GetServiceEndpointByContractAndUrl(typeof(Xi.Contracts.IPoll).Name, surl);
                    break;

                default:
                    // Only Read, Write, Subscribe and Poll are handled. Any other value of the
                    // enum throws.
                    throw new ApplicationException("The " + endpoint.ToString() + " endpoint is either not implemented or is not a valid endpoint");

            }

            try
            {
                //opening an endpoint to a list of servers causes a major issue with the data lists, returning events back to the incorrect lists
                result = this._iContext.OpenEndpoint(ep, 0, new TimeSpan(0, 0, 0, 0, this.SubscribeRate));
            }
            catch(ExpertException expert)
            {
                // ExpertException is rethrown as is, so the caller gets the binding error text
                // unchanged, while every other failure is logged through CheckException and this
                // method returns null.
                throw expert;
            }
            catch (Exception er)
            {
                CheckException(er, false);

                result = null;
            }

            return result;
        }

        private CommonInterfaces.ServerCredentials GetSavedCredentials()
        {
            string pth = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(pth);
            string path = Uri.UnescapeDataString(uri.Path);
            path = System.IO.Path.GetDirectoryName(path);

            // The file name is made from the computer's browse path and the URL port. Each server
            // address therefore keeps one credentials file next to the assembly.
            string fname = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();

            path = System.IO.Path.Combine(path, "XiCredentials-" + fname + ".txt");

            if (!File.Exists(path))
            {
                return new CommonInterfaces.ServerCredentials();
            }

            string[] lines = File.ReadAllLines(path);
            // The file must hold exactly two lines, the encrypted user and then the encrypted
            // password. Anything else is treated as having no saved credentials.
            if (lines.Count() != 2)
            {
                Debugging.LogTrace.WriteError("We were able to read the " + path + " file but the file was corrupt.");
                return new CommonInterfaces.ServerCredentials();
            }

            string decuser = lines[0];
            string decpass = lines[1];

            // Passing true builds the object from encrypted text. SaveCredentials passes false
            // with plain text and writes the encrypted properties.
            CommonInterfaces.ServerCredentials cred = new CommonInterfaces.ServerCredentials(decuser, decpass, true);
            return cred;

        }

        private void SaveCredentials(XiContext context)
        {
            string pth = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(pth);
            string path = Uri.UnescapeDataString(uri.Path);
            path = System.IO.Path.GetDirectoryName(path);

            string fname = Computer.BrowsePath + "-" + new UriBuilder(Url).Port.ToString();

            path = System.IO.Path.Combine(path, "XiCredentials-" + fname + ".txt");

            //Make sure we don't clear the text file as it might already exist
            if (!File.Exists(path))
            {
                try
                {
                    File.Create(path)?.Close();
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError("We were able to read the " + path + " file but the file was corrupt.");
                    return;
                }
            }

            string user = context.UserInfo.UserName(context.UserData);
            string pass = context.UserInfo.Password(context.UserData);

            CommonInterfaces.ServerCredentials cred = new CommonInterfaces.ServerCredentials(user, pass, false);

            List<string> lines = new List<string>();
            lines.Add(cred.EncryptedAddress);
            lines.Add(cred.EncryptedPassword);

            // WriteAllLines overwrites the file, so only the most recent successful sign-in is
            // kept.
            File.WriteAllLines(path, lines.ToArray());
            return;
        }

        /// <summary>
        /// Creates the appropriate ProgID and AppID for the type of opc server we've encountered
        /// </summary>
        private void CreateCOMServerInfo()
        {
            // This runs from the constructor, where UserFriendlyName is set only when a
            // ServerEntry was passed.
            if (this.UserFriendlyName.ToLower().Contains("delta"))
            {
                //we currently only support one cachable application - the deltaV server:
                //This is how we get around the problem of using CreateInstance with OpcEnum.Com200.  The ProgID/AppID are the same.
                //Dummy values are given here to prevent cast exceptions when we have to cache servers to disk.
                ProgID = Url;
                // Servers whose name contains "delta" get a fixed AppID. All other servers get a
                // random one, which is kept if it is already set.
                AppID = new Guid("c3b72ab1-6b33-11d0-9007-0020afb6cf9f");
                Description = "DeltaV OPC Server(FrsOpcDv)";
            }
            else
            {
                //All other servers our Dummy values are given here to prevent cast exceptions when we have to cache servers to disk.
                //We need dynamic CLSIDs so we can cache the DCOM settings
                if (AppID == Guid.Empty)
                    AppID = Guid.NewGuid();
                ProgID = Url;
                Description = Url;
            }
        }

        private void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
        {
            OnPropertyChanged(ChangedItems, new PropertyChangedEventArgs("SubscriptionUpdate"));
        }

        /// <summary>
        /// Attempts to get a specific binding for the OPC Server
        /// </summary>
        /// <param name="sep"></param>
        /// <returns></returns>
        private ServiceEndpoint SetEndPointBinding(ServiceEndpoint[] sep)
        {
            ServiceEndpoint s = null;

            switch (EndPoint)
            {
                case CommonInterfaces.Interfaces.EndPointBindings.Netpipe:
                    try
                    {
                        s = sep.First((t) => t.Binding is NetNamedPipeBinding);
                    }
                    catch (Exception)
                    {
                        throw new ExpertException(ServerErrorCode.EndPointDoesntExist, "The \"" + CommonInterfaces.Interfaces.EndPointBindings.Netpipe.ToString() + "\" endpoint is not supported by the " + UserFriendlyName + " server.");
                    }
                    break;
                case CommonInterfaces.Interfaces.EndPointBindings.Tcp:
                    try
                    {
                        s = sep.First((t) => t.Binding is NetTcpBinding);
                    }
                    catch (Exception)
                    {
                        throw new ExpertException(ServerErrorCode.EndPointDoesntExist, "The \"" + CommonInterfaces.Interfaces.EndPointBindings.Tcp.ToString() + "\" endpoint is not supported by the " + UserFriendlyName + " server.");
                    }
                    break;
                case CommonInterfaces.Interfaces.EndPointBindings.BasicHttp:
                    try
                    {
                        s = sep.First((t) => t.Binding is BasicHttpBinding);
                    }
                    catch (Exception)
                    {
                        throw new ExpertException(ServerErrorCode.EndPointDoesntExist, "The \"" + CommonInterfaces.Interfaces.EndPointBindings.BasicHttp.ToString() + "\" endpoint is not supported by the " + UserFriendlyName + " server.");
                    }
                    break;
                case CommonInterfaces.Interfaces.EndPointBindings.WSHttp:
                    try
                    {
                        s = sep.First((t) => t.Binding is WSHttpBinding);
                    }
                    catch (Exception)
                    {
                        throw new ExpertException(ServerErrorCode.EndPointDoesntExist, "The \"" + CommonInterfaces.Interfaces.EndPointBindings.WSHttp.ToString() + "\" endpoint is not supported by the " + UserFriendlyName + " server.");
                    }
                    break;
                default:
                case CommonInterfaces.Interfaces.EndPointBindings.Auto:
                    // These four bindings are the default bindings in result order. Ultimately we could get more clever here and implement a choice in the gui to allow the user to choose
                    s = sep[0];
                    EndPoint = CommonInterfaces.Interfaces.ReturnEndPointBinding(s.Binding);
                    break;
            }

            return s;
        }

        private void ContextNotify(object sender, XiContextNotificationData ea)
        {
            //for now I don't care how the context is having issues, just that it is.
            if (State == EServer.ServerState.Asynchronous)
            {
                switch (ea.ReasonForNotification)
                {
                    case XiContextNotificationType.ConnectionException:
                        break;
                    case XiContextNotificationType.ExitEvent:
                        break;
                    case XiContextNotificationType.InternalClientException:
                        break;
                    case XiContextNotificationType.InternalClientWarning:
                        break;
                    case XiContextNotificationType.PollingException:
                        break;
                    case XiContextNotificationType.SubscriptionQueueWarning:
                        //Server will be checked through the normal monitoring thread, which will detect
                        //a slow client or a slow server which might be causing queue backups
                        break;
                    case XiContextNotificationType.WriteException:
                        break;
                    default:
                        CheckException(ea.NotificationException, false);
                        break;
                }
            }
        }

        private void Monitor()
        {
            // get a connection to the server

            List<Xi.Contracts.Data.ServerStatus> arrStat = new List<Xi.Contracts.Data.ServerStatus>();
            Thread oThread = null;
            bool bcompleted = true;

            IXiContext context = null;
            try
            {
                // Monitoring uses its own context, separate from the one used for data, so that a
                // hung status call does not block data traffic.
                CommonInterfaces.ServerCredentials creds = GetSavedCredentials();
                XiUserInfo credentials = null;
                if (!String.IsNullOrEmpty(creds.Address))
                {
                    XiEncode encode = XiContext.GetXiEncode();
                    credentials = new XiUserInfo(encode.Encode, creds.Address, creds.Password);
                    credentials.Id = encode.Id;
                }

                if (credentials == null)
                    context = XiContext.Initiate(this._point, this._iEndpointDiscovery.ServerEntry, _contextTimeout, 0, (uint)Thread.CurrentThread.CurrentCulture.LCID, Guid.NewGuid().ToString());//null to sign the windows user in
                else
                    context = XiContext.Initiate(this._point, this._iEndpointDiscovery.ServerEntry, _contextTimeout, 0, (uint)Thread.CurrentThread.CurrentCulture.LCID, Guid.NewGuid().ToString(), credentials);//null to sign the windows user in

            }
            catch (Exception err)
            {
                Debugging.LogTrace.WriteError("An error occurred initiating the monitoring context: " + err.ToString());
                ThreadRunning = false;
                if (State != ServerState.Reconnecting)
                    State = ServerState.Reconnecting;
                return;
            }

            while (ThreadRunning)
            {
                try
                {
                    // Every cycle starts a new thread so that a Status call that hangs can be
                    // timed out with Join instead of blocking this loop.
                    oThread = new Thread(() => StatusCall(context, ref bcompleted));
                    oThread.Start();
                    // The status call must finish within ServerRespondRate milliseconds, or the
                    // server is treated as timed out and set to reconnect.
                    if (!oThread.Join(ServerRespondRate))
                        throw new ExpertException(ServerErrorCode.TimedOut);
                }
                catch (ThreadAbortException)
                {
                    //Monitoring has been shutdown
                    ThreadRunning = false;
                    return;
                }
                catch (ExpertException ex)
                {
                    //use the Base to log this error non-completely, wihtout expecting it to send a message.
                    CheckException(ex, false);
                    if (State != ServerState.Reconnecting)
                        State = ServerState.Reconnecting;
                    return;
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + this.Computer.UserFriendlyName + "- " + this.UserFriendlyName + ":" + this.ServerRespondRate.ToString() + ":Server Disconnected");
                    CheckException(new ExpertException(ServerErrorCode.Killed), false);
                    if (State != ServerState.Reconnecting)
                        State = ServerState.Reconnecting;
                    return;
                }



                //watch status of these objects
                foreach (var status in arrStat)
                {
                    if (status.ServerState != Xi.Contracts.Data.ServerState.Running)
                    {
                        CheckException(new ExpertException(ServerErrorCode.WrappedServerKilled), false);
                        if (State != ServerState.Reconnecting)
                            State = ServerState.Reconnecting;
                        return;
                    }
                }
                //Friendly Sleep so we don't peg the CPU and spam the communication stream
                Thread.Sleep(ServerSleepRate);
            }

            //Disconnect from the server.
            try
            {
                context.Dispose();
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Monitoring connection caught an error disconnecting: " + e.ToString());
                return;
            }
        }

        private void StatusCall(IXiContext context, ref bool completed)
        {
            try
            {
                List<Xi.Contracts.Data.ServerStatus> arrStat = context.Status().ToList();
            }
            catch (ThreadAbortException)
            {
                //Throw away all silent exceptions
                completed = false;
                return;
            }
            catch (Exception)
            {
                // After a failure the status thread waits ServerRespondRate before returning. This
                // makes the Join time out and set the reconnect state.
                Thread.Sleep((int)ServerRespondRate);
                completed = false;
                return;
            }

            completed = true;
        }

        private void DoneConnect()
        {
            Debugging.LogTrace.WriteInfo("Done connect");
            if (_iContext != null)
            {
                try
                {
                    //this is preferable to subscribe over the read endpoint - since we are only polling.
                    if (EndPoint == CommonInterfaces.Interfaces.EndPointBindings.WSHttp)
                        this.OpenEndPoint(CommonInterfaces.Interfaces.Endpoint.POLL);
                    else
                        this.OpenEndPoint(CommonInterfaces.Interfaces.Endpoint.CALLBACK);
                }
                catch (Exception e)
                {
                    CheckException(e);
                    this._iContext = null;
                    this._State = EServer.ServerState.Fail;
                    return;
                }

                this._iContext.ContextNotify += new XiContextNotification(ContextNotify);

                if (this.AutoMonitorServer)
                    this.StartMonitoring();

                // The state becomes Asynchronous before ReSubscribeItems runs, because
                // SubscribeToItems and ContextNotify check for that state.
                State = EServer.ServerState.Asynchronous;

                Connected = true;

                //Now we have to resubscribe all objects
                if (Subscriptions.Count > 0 && ResubscribeOnConnect)
                {
                    try
                    {
                        this.ReSubscribeItems();
                    }
                    catch (Exception err)
                    {
                        Debugging.LogTrace.WriteError("Resubscribe items:  " + err.ToString());
                        // Rethrowing with "throw err" resets the stack trace, and the exception is
                        // passed up to Connect's caller.
                        throw err;
                    }
                }
                else
                    FinishedResubscribing = true;

                ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                info.Source = this.GetType().Name;
                info.MessageLevel = Resources.ResourceInfo.Level.Information;
                info.ErrorCode = 0x870F0000;
                info.Description = "Connected to \"" + UserFriendlyName + "\" successfully using the \"" + EndPoint.ToString() + "\" Endpoint";
                ResourceInfo.EnqueueIfUnique(info);
            }
            else
            {
                _State = EServer.ServerState.Fail;
            }
            Debugging.LogTrace.WriteInfo("Leaving the Done Connect Method");
        }
        private bool CheckComputerPort(int iport)
        {
            try
            {
                // The one-argument CheckPort is expected to throw when the port cannot be reached.
                // Its exception is turned into a message here.
                Computer.CheckPort(iport);
            }
            catch (Exception e)
            {
                //above checks to see if the port is available before continuing with the connection
                //this lets us know we need to try another url when we fail because of 0x80131500
                CheckException(e, false);
                return false;
            }
            return true;
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            // Properties are always fetched by a full read, so getvalues has no effect and the
            // result is always true.
            ReadItems(Items);
            return true;
        }

        #region ConnectionSettings
        public struct ConnectionSettings
        {
            #region Definitions

            public string User;
            public string Password;

            #endregion
        }
        #endregion
    }
}
