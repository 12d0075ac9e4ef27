using Debugging;
using Opc;
using Opc.Da;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xi.Client.Base.API;
using Xi.Common.Support;

namespace Resources
{
    [Serializable]
    public class EBridgedItem : EItem
    {
        //fields
        #region Private variables

        private EBridgedItem.BridgeStatus _Status;

        private EBridgedItem.BridgeState _State;

        #endregion

        #region Public variables

        public EItem.ItemState ItemBaseState
        {
            get
            {
                return base.State;
            }
        }

        public EItem Destination { get; private set; }

        public EItem OriginalDestination { get; private set; }

        public EItem Source { get; private set; }

        public EItem OriginalSource { get; private set; }

        public bool SameServer { get; private set; }

        public EBridgedItem.BridgeStatus Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                if (value != this._Status)
                {
                    this._Status = value;
                    this.OnPropertyChanged(this, new PropertyChangedEventArgs("BridgeStatus"));
                }
            }
        }

        public EBridgedItem.BridgeState State
        {
            get
            {
                return this._State;
            }
            set
            {
                this._State = value;
                this.OnPropertyChanged(this, new PropertyChangedEventArgs("BridgeState"));
            }
        }

        #endregion

        //methods
        #region Constructor

        public EBridgedItem(EItem eS, EItem eDest) : base(null, null)
        {
            // Source and Destination are deep copies, so the caller's items stay unchanged. The
            // originals are kept in OriginalSource and OriginalDestination. Both copies start with
            // Good quality.
            Source = eS.DeepCopy() as EItem;
            Source.Properties.Quality = (uint)Opc.Da.Quality.Good.QualityBits;
            // Both inner items report to this bridge. After deserialization these handlers must be
            // re-attached with SetEvents.
            Source.PropertyChanged += OnPropertyChanged;

            Destination = eDest.DeepCopy() as EItem;
            Destination.Properties.Quality = (uint)Opc.Da.Quality.Good.QualityBits;
            Destination.PropertyChanged += OnPropertyChanged;

            Server = eS.Server;
            OriginalSource = eS;
            OriginalDestination = eDest;

            _State = BridgeState.BothDisconnected;


            // XML destinations show only their own name. Other links show
            // "source --> destination".
            if (Destination is XMLItem)
                UserFriendlyName = Destination.UserFriendlyName;
            else
                UserFriendlyName = Source.UserFriendlyName + " --> " + Destination.UserFriendlyName;

            BrowsePath = Source.BrowsePath + " --> " + Destination.BrowsePath;
            Properties.ItemLocation = Source.Properties.ItemLocation + " --> " + Destination.Properties.ItemLocation;
            // Compares the original items' servers. When this is true, Disconnect treats any
            // server drop as losing both ends.
            SameServer = eS.Server == eDest.Server;

            // The bridge's own value is typed as string, whatever the source or destination types
            // are.
            Properties.DataType = "string".GetType();

        } // end of EBridged Item

        #endregion

        #region Read

        public override ItemProperties Read()
        {
            //get data from the destination
            return ReadDestination();

        } // end of read

        #endregion

        #region SetProperties

        public override void SetProperties(ItemProperties props)
        {
            //check DataTypes and ItemLocation (BrowsePath of another bridget item may be different, so use ItemLocation
            if (props.DataType == Source.Properties.DataType
                && props.ItemLocation == Source.Properties.ItemLocation)
            {

                Destination.Write(props.Value);

            }
            ItemProperties temp = this.Properties;
            temp.Quality = props.Quality;
            temp.ResultID = props.ResultID;
            temp.Timestamp = props.Timestamp;
            temp.Value = props.Value;
            base.SetProperties(temp);

        } // end of SetProperties

        #endregion

        #region Write

        /// <summary>
        /// try to write to destination
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override ItemProperties Write(object value)
        {
            Opc.Da.ItemValue[] values = new Opc.Da.ItemValue[1];
            Opc.IdentifiedResult[] result = new Opc.IdentifiedResult[0];
            ItemProperties props = Destination.Properties;

            //states were writes occur
            if (State == BridgeState.BothConnected || ItemBaseState == EItem.ItemState.ManualPoll)
            {
                //if the destination server is "Server" then do archive write
                if (Destination is ExcelItem || Destination is XMLItem)
                {

                    // File-style destinations are written only while their server is connected.
                    // Otherwise props keeps the destination's current properties.
                    if (Destination.Server.Connected)
                        props = Destination.Write(value);

                }
                //else do opc write
                else
                {
                    //we have previously tried to write to the server and failed to get the Destination.Properties.ResultID
                    //related to that server so we don't write we just assume a bad writeAttempt
                    if (Destination.Properties.ResultID != Opc.ResultID.E_FAIL)
                    {
                        // Assumes any destination that is not a file-style item is an OPCItem. Any
                        // other type makes the cast null and throws here, outside the try.
                        values[0] = new Opc.Da.ItemValue(((Opc.ItemIdentifier)(Destination as OPCItem).Handle));
                        values[0].ClientHandle = this;
                        values[0].Value = value;

                        try
                        {
                            LogTrace.WriteInfo("/n/n-----------------------------------------------------------" + DateTime.Now + " - Writing value: " + value);
                            LogTrace.WriteInfo(Environment.StackTrace);
                            result = ((Opc.Da.Server)Destination.Server.Pointer).Write(values);
                            props.ResultID = result[0].ResultID;
                        }
                        catch (Exception e)
                        {
                            if (State == BridgeState.BothConnected)
                            {
                                State = BridgeState.DestinationDisconnected;
                                LogTrace.WriteError("Error trying to write in the BridgedItem.cs, exception: " + e.ToString());
                            }
                            // A throwing write returns null, not properties, so callers must
                            // handle a null result. The state only drops to
                            // DestinationDisconnected if it was BothConnected. Under ManualPoll it
                            // is left alone.
                            return null;
                        }


                        //everything is well
                        if ((result[0].ResultID).Succeeded())
                        {
                            // BadGood is preserved, so a good write never hides a failed source.
                            if (Status != BridgeStatus.GoodGood && Status != BridgeStatus.BadGood)
                                Status = BridgeStatus.GoodGood;
                        }
                        //else we have an interface error; a 'value out of range' error leaves the status unchanged
                        else if (result[0].ResultID != ResultID.Da.E_RANGE)
                        {
                            if (Status != BridgeStatus.GoodBad)
                                Status = BridgeStatus.GoodBad;
                        }
                    }
                    else
                    {
                        if (Status != BridgeStatus.GoodBad)
                            Status = BridgeStatus.GoodBad;
                    }
                }

                //only change status if does not contain bad quality
                if (props.Quality != (int)Opc.Da.Quality.Bad.QualityBits)
                {
                    if (Status != BridgeStatus.GoodGood && Status != BridgeStatus.BadGood)
                        Status = BridgeStatus.GoodGood;
                }
                else
                {
                    if (Status != BridgeStatus.GoodBad)
                    {
                        Status = BridgeStatus.GoodBad;
                    }
                }
            }//end of state checking

            //we now have a (hopefully good) value for the destination item, so we call 
            //"set properties", which fires any subscriptions on the destination item
            Destination.Properties = props;

            return props;

        } // end of Write


        #endregion

        #region Remove

        /// <summary>
        /// remove the bridge link
        /// </summary>
        /// <returns></returns>
        public Resources.ItemProperties Remove()
        {
            //Source Server
            ItemProperties eTemp = Source.Properties;

            // no attempt is made to remove items from a disconnected server; its items were removed when it disconnected
            if (Source.Server.State != EServer.ServerState.Disconnected &&
                (Source.Server.Computer == null || Source.Server.Computer.State != EComputer.ComputerState.Disconnected))
            {
                bool bRemoved = true;

                try
                {
                    eTemp = Source.Remove();
                }
                //null reference is thrown when item handle is invalid because of bad connection, thus connection timeout may occur
                catch (Exception e)
                {
                    CheckException(e, true);
                    bRemoved = false;
                }

                if (bRemoved)
                {
                    if (eTemp.ResultID == ResultID.S_OK)
                    {
                        // The bridge reaches BothDisconnected only when the other end was already
                        // down. Otherwise just this end is marked disconnected.
                        if (State == BridgeState.DestinationDisconnected)
                        {
                            base.State = ItemState.Disconnected;
                            State = BridgeState.BothDisconnected;
                        }
                        else
                            State = BridgeState.SourceDisconnected;
                    }
                    else
                    {
                        CheckException(new Opc.ResultIDException(eTemp.ResultID), true);
                    }
                }
            }

            //Destination Server
            eTemp = Destination.Properties;
            // E_FAIL is preset, so an early return for a disconnected destination reports failure.
            eTemp.ResultID = ResultID.E_FAIL;

            // no attempt is made to remove items from a disconnected server; its items were removed when it disconnected
            if (Destination.Server.State == EServer.ServerState.Disconnected ||
               (Destination.Server.Computer != null && Destination.Server.Computer.State == EComputer.ComputerState.Disconnected))
                return eTemp;

            try
            {
                eTemp = Destination.Remove();
            }
            //null reference is thrown when item handle is invalid because of bad connection, thus connection timeout may occur
            catch (Exception e)
            {
                CheckException(e, true);
            }

            // If Destination.Remove threw, eTemp still holds the preset E_FAIL. That failure is
            // then reported a second time through CheckException.
            if (eTemp.ResultID == ResultID.S_OK)
            {
                if (State == BridgeState.SourceDisconnected)
                {
                    base.State = ItemState.Disconnected;
                    State = BridgeState.BothDisconnected;
                }
                else
                    State = BridgeState.DestinationDisconnected;
            }
            else
            {
                CheckException(new Opc.ResultIDException(eTemp.ResultID), true);
            }

            //initialize to manual data mode
            base.State = ItemState.ManualPoll;

            // Remove reports success only when both ends ended up disconnected.
            if (State != BridgeState.BothDisconnected)
                eTemp.ResultID = ResultID.E_FAIL;
            
            Active = false;
            return eTemp;

        } // end of remove (bridged version)

        #endregion

        #region ToString

        public override string ToString()
        {
            string sS = "";

            sS += string.Format("Destination = {0}", Destination == null ? "null" : Destination.ToString());
            sS += Environment.NewLine;

            sS += string.Format("OriginalDestination = {0}", OriginalDestination == null ? "null" : OriginalDestination.ToString());
            sS += Environment.NewLine;

            sS += string.Format("Source = {0}", (Source == null) ? "null" : Source.ToString());
            sS += Environment.NewLine;

            sS += string.Format("OriginalSource = {0}", (OriginalSource == null) ? "null" : OriginalSource.ToString());
            sS += Environment.NewLine;

            sS += string.Format("SameServer = {0}", SameServer.ToString());
            sS += Environment.NewLine;

            sS += string.Format("Status = {0}", Status.ToString());
            sS += Environment.NewLine;

            sS += string.Format("State = {0}", State.ToString());
            sS += Environment.NewLine;

            sS += string.Format("UpdateRate = {0}", Properties.UpdateRate.ToString());
            sS += Environment.NewLine;

            sS += string.Format("SourceProperties = {0}", (Source.Properties == null) ? "null" : Source.Properties.ToString());
            sS += Environment.NewLine;

            sS += string.Format("DestinationProperties = {0}", (Destination.Properties == null) ? "null" : Destination.Properties.ToString());
            sS += Environment.NewLine;

            return sS;

        } // end of ToString

        #endregion

        #region CheckException
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError("Caught exception, and currently in the BridgedItem.cs Checkexecption method. Exception : " + System.Environment.NewLine + System.Environment.NewLine + e.ToString());
            Resources.ResourceInfo ResourceInfo = new Resources.ResourceInfo(UserFriendlyName, "N/A");

            if (Source.Server.Computer != null)
                ResourceInfo.ComputerName = Source.Server.Computer.UserFriendlyName;
            else
                ResourceInfo.ComputerName = "N/A";

            if (Destination.Server.Computer != null)
                ResourceInfo.DestinationComputerName = Destination.Server.Computer.UserFriendlyName;
            else
                ResourceInfo.DestinationComputerName = "N/A";
            ResourceInfo.Date = DateTime.Now;

            ResourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;

            ResourceInfo.Description = "";

            if (e is Opc.ResultIDException)
            {
                Opc.ResultIDException exception = (Opc.ResultIDException)e;
                ResourceInfo.ErrorCode = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(e);

                // Codes matched here are OPC and COM HRESULTs: E_FAIL, E_NOINTERFACE and
                // OPC_E_INVALIDITEMID. Any other code uses the base description.
                switch (exception.Result.Code)
                {
                    //E_FAIL
                    case unchecked((int)0x80004005):
                        ResourceInfo.Description = "The Write operation failed";
                        break;
                    //E_NOINTERFACE
                    case unchecked((int)0x80004002):
                        ResourceInfo.Description = "The Write operation failed. No interface error received";
                        break;
                    //OPC_E_INVALIDITEMID
                    case unchecked((int)0xC0040008):
                        ResourceInfo.Description = "The Write operation failed. Invalid item ID.";
                        break;
                    default:
                        ResourceInfo.Description = base.CheckException(e, false);
                        break;
                }
            }
            else
                ResourceInfo.Description = base.CheckException(e, false);

            if (bSendMessage)
            {
                base.ResourceInfo.EnqueueIfUnique(ResourceInfo);
                SendMessage();
            }
            return ResourceInfo.Description;
        }

        #endregion

        #region ShallowCopy

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();

        } // end of ShallowCopy

        #endregion

        #region Subscribe

        /// <summary>
        /// Subscriptions are done on both the destination and source points; updates to either points
        /// are sent in SetProperties (updates to the source point causes a write to the destination point).
        /// </summary>
        /// <param name="iUpdateRate"></param>
        /// <returns></returns>
        public bool Subscribe(ref int iUpdateRate)
        {
            bool bSuccess = false;

            // The item is reset to Disconnected before subscribing. Only a BothConnected bridge
            // returns early.
            base.State = ItemState.Disconnected;

            //if already connected, then we're done
            if (State == BridgeState.BothConnected)
                return true;

            //set subscription rates
            Source.Server.SubscribeRate = iUpdateRate;
            Destination.Server.SubscribeRate = iUpdateRate;

            // if the destination server is connected and the source link is not disconnected, bridge on the destination
            if (Destination.Server.Connected && State != BridgeState.SourceDisconnected)
                bSuccess = Destination.Server.Bridge(this, true);

            // if the source server is connected and the destination link is not disconnected, bridge on the source
            if (Source.Server.Connected && State != BridgeState.DestinationDisconnected)
                bSuccess = Source.Server.Bridge(this, false);

            // a bridged item is considered subscribing if it has not already disconnected
            if (State != BridgeState.BothDisconnected)
                Active = true;

            //update debugging with suceess message
            Resources.ResourceInfo ResourceInfo = new Resources.ResourceInfo(UserFriendlyName, "N/A");
            if (Source.Server.Computer != null)
                ResourceInfo.ComputerName = Source.Server.Computer.UserFriendlyName;
            else
                ResourceInfo.ComputerName = "N/A";

            if (Destination.Server.Computer != null)
                ResourceInfo.DestinationComputerName = Destination.Server.Computer.UserFriendlyName;
            else
                ResourceInfo.DestinationComputerName = "N/A";

            // Only an Asynchronous source server counts as a full subscription. Any other state
            // sends a warning that updates arrive synchronously.
            if (Source.Server.State == EServer.ServerState.Asynchronous)
            {
                ResourceInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
                ResourceInfo.ErrorCode = 0x87000000;
                ResourceInfo.Description = "Subscribed to bridged point\"" + UserFriendlyName + "\" from the " + Source.Server.UserFriendlyName + " to "
                    + Destination.Server.UserFriendlyName + " servers on " + ResourceInfo.ComputerName + " and " + ResourceInfo.DestinationComputerName +
                    " computers, and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
            }
            else
            {
                ResourceInfo.MessageLevel = Resources.ResourceInfo.Level.Warning;
                ResourceInfo.ErrorCode = Source.Server.ResourceInfo.Count > 0 ? Source.Server.ResourceInfo.Peek().ErrorCode : 0;
                ResourceInfo.Description = "OPC Expert tried to subscribe to this bridged item \"" + UserFriendlyName + "\" from \"" +
                    Source.Server.UserFriendlyName + "\" to \"" + Destination.Server.UserFriendlyName +
                    "\" but failed to receive callbacks on the source server.";
                ResourceInfo.Description += Environment.NewLine + "DCOM error code: \"0x800706ba\".";
                ResourceInfo.Description += Environment.NewLine + "Possible cause: A network appliance (such as an external firewall) is blocking communication from the \"" + ResourceInfo.ComputerName + "\" computer.";
                ResourceInfo.Description += Environment.NewLine + "Execute OPC Expert's Snapshot to receive more details.";
                ResourceInfo.Description += Environment.NewLine + "OPC Expert is currently receiving updates synchronously from the source server...";
            }

            ResourceInfo.Date = DateTime.Now;

            base.ResourceInfo.EnqueueIfUnique(ResourceInfo);
            this.SendMessage();
            this.Properties.UpdateRate = iUpdateRate;

            //item will return E_FAIL upon a connection loss
            Destination.Properties.ResultID = ResultID.S_FALSE;
            return bSuccess;
        } // end of subscribe

        #endregion

        #region OnPropertyChanged

        // This method gets called when one of the bridged tag's "inside items" changes.
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            switch (edata.PropertyName)
            {
                case "Quality":
                    break;

                case "BridgeStatus":
                    break;

                // The "Real" opc item is changed, so change my values to reflect the work done on the source tag
                case "Properties":
                    if (sender == Source) // Source tag looks at its quality value which tells us whether the server is good or bad
                    {
                        // An E_FAIL result on the source marks the source side as bad whatever its
                        // quality. The destination's result then picks BadBad or BadGood.
                        if (Source.Properties.ResultID == Opc.ResultID.E_FAIL)
                        {
                            // bad source interface
                            if (Destination.Properties.ResultID == Opc.ResultID.E_FAIL)
                                Status = BridgeStatus.BadBad;
                            else
                                Status = BridgeStatus.BadGood;
                        }
                        else
                        {
                            // GoodGood - the status means we are 100% up and running
                            // GoodBad - the source is good but we are not up and running with the destination. (nonoperational)           
                            // BadGood - the destination is good but the source has failed (nonoperational)
                            // BadBad - worse state where we may have no values (nonoperational)

                            bool boolsource;
                            bool booldest;

                            // Quality values 192 to 255 count as good. For example, 192 (0xC0) is
                            // good while 64 (0x40) is not.
                            if (Source.Properties != null && Source.Properties.Quality >= 192 && Source.Properties.Quality <= 255)
                                boolsource = true;
                            else
                                boolsource = false;

                            if (Destination.Properties != null && Destination.Properties.Quality >= 192 && Destination.Properties.Quality <= 255)
                                booldest = true;
                            else
                            {
                                booldest = false;

                            }

                            if (boolsource && booldest)
                                Status = BridgeStatus.GoodGood;
                            else if (boolsource && !booldest)
                                Status = BridgeStatus.GoodBad;
                            else if (!boolsource && booldest)
                                Status = BridgeStatus.BadGood;
                            else if (!boolsource && !booldest)
                                Status = BridgeStatus.BadBad;

                        }

                    }
                    else // Destination item changed
                    {

                        // The destination mirrors the source branch. An E_FAIL on the destination
                        // gives BadBad or GoodBad, depending on the source's result.
                        if (Destination.Properties.ResultID == Opc.ResultID.E_FAIL)
                        {
                            if (Source.Properties.ResultID == Opc.ResultID.E_FAIL)
                                Status = BridgeStatus.BadBad;
                            else
                                Status = BridgeStatus.GoodBad;
                        }
                        else
                        {
                            // Quality is only re-derived here when the status is currently
                            // GoodGood. From any other status a good destination result leaves the
                            // status as it is. Inside this block the "Status != GoodGood" test on
                            // the first branch is always false, so that branch never assigns.
                            if (Status == BridgeStatus.GoodGood)
                            {
                                bool boolsource;
                                bool booldest;

                                if (Source.Properties != null && Source.Properties.Quality >= 192 && Source.Properties.Quality <= 255) boolsource = true;
                                else boolsource = false;
                                if (Destination.Properties != null && Destination.Properties.Quality >= 192 && Destination.Properties.Quality <= 255) booldest = true;
                                else booldest = false;

                                if (boolsource && booldest && Status != BridgeStatus.GoodGood)
                                    Status = BridgeStatus.GoodGood;
                                else if (boolsource && !booldest && Status != BridgeStatus.GoodBad)
                                    Status = BridgeStatus.GoodBad;
                                else if (!boolsource && booldest && Status != BridgeStatus.BadGood)
                                    Status = BridgeStatus.BadGood;
                                // all continues to fail!
                                else if (!boolsource && !booldest && Status != BridgeStatus.BadBad)
                                    Status = BridgeStatus.BadBad;

                            }
                        }
                    }

                    // The event is re-raised with this bridge as sender so listeners see the
                    // bridge rather than the inner Source or Destination item.
                    sender = this; // Convention is that EItems will always fire off properties changed with this as the passing object.
                    break;

                //once both links are connected, synchronize the points
                case "BridgeState":
                    // Only the move to BothConnected triggers a sync. Other states fall through to
                    // the base notification.
                    switch (_State)
                    {

                        case BridgeState.BothConnected:
                            this.SynchronizePoints();
                            break;
                    }
                    break;

                default:
                    if (sender != this)
                        return;
                    break;

            }

            // Only names handled in the switch, or events raised by this bridge itself, reach the
            // base handler. Other events from the inner items are dropped by the default case.
            base.OnPropertyChanged(sender, edata);
        }

        #endregion

        #region SetEvents

        /// <summary>
        /// Sets events after deserialization
        /// </summary>
        public void SetEvents()
        {
            Source.PropertyChanged += OnPropertyChanged;
            Destination.PropertyChanged += OnPropertyChanged;
        }//end of SetEvents

        #endregion

        #region CheckState

        /// <summary>
        /// check the state of the link; state may change due to network/server drop outs
        /// </summary>
        /// <returns>the link's state, if changed</returns>
        public BridgeState CheckState()
        {
            #region state BothConnected

            //both servers are connected and not disconnected
            if (     (Source.Server.State == EServer.ServerState.Created || Source.Server.State == EServer.ServerState.Synchronous || Source.Server.State == EServer.ServerState.Asynchronous)
                &&   (Destination.Server.State == EServer.ServerState.Created || Destination.Server.State == EServer.ServerState.Synchronous || Destination.Server.State == EServer.ServerState.Asynchronous))
            {
                //if before we were disconnected or one disconnected
                if (State != BridgeState.BothConnected)
                    State = BridgeState.BothConnected;
            }
            #endregion
            else if ((Source.Server.State == EServer.ServerState.WasConnected || Source.Server.State == EServer.ServerState.Disconnected || Source.Server.State == EServer.ServerState.Fail)
                  && (Destination.Server.State == EServer.ServerState.WasConnected || Destination.Server.State == EServer.ServerState.Disconnected || Destination.Server.State == EServer.ServerState.Fail))
            {
                base.State = ItemState.Disconnected;
                State = BridgeState.BothDisconnected;
            }
            #region Other States
            else
            {
                switch (Source.Server.State)
                {
                    case EServer.ServerState.Fail:
                        State = BridgeState.SourceDisconnected;
                        break;
                    //if the source server disconnects
                    case EServer.ServerState.Disconnected:
                        State = BridgeState.SourceDisconnected;
                        break;
                    //if Source server state is reconnected, they must have been disconnected at some point.
                    case EServer.ServerState.WasConnected:
                        State = BridgeState.SourceDisconnected;
                        break;
                }

                // The destination switch runs after the source switch, so DestinationDisconnected
                // wins when both apply. Unlisted server states leave State unchanged.
                switch (Destination.Server.State)
                {
                    case EServer.ServerState.Disconnected:
                        State = BridgeState.DestinationDisconnected;
                        break;
                    case EServer.ServerState.Fail:
                        State = BridgeState.DestinationDisconnected;
                        break;
                    //if Destination server state is reconnected, they must have been disconnected at some point.
                    case EServer.ServerState.WasConnected:
                        State = BridgeState.DestinationDisconnected;
                        break;
                }

            }//endif
            #endregion

            return _State;
        } // end of CheckState
        #endregion

        /// <summary>
        /// Status qualities based on new status set - no longer bound to various rules.
        /// </summary>
        /// <param name="props"></param>
        public void SetProperties(ItemValueResult props)
        {
            ItemProperties temp = this.Properties;
            temp.Quality = (uint)props.Quality.QualityBits;
            temp.ResultID = props.ResultID;
            temp.Timestamp = props.Timestamp;
            temp.Value = props.Value;

            // A value whose ItemName equals the source BrowsePath is stored on the source and
            // forwarded to the destination. Anything else is treated as a destination update.
            if (props.ItemName == Source.BrowsePath)
            {
                Source.Properties = temp;

                Destination.Write(temp.Value);
            }
            else
                Destination.Properties = temp;

            //mark it validated
            Properties.Validated = true;

        } // end of SetProperties

        public void SetProperties(XiDataValue props)
        {

            ItemProperties temp = this.Properties;
            temp.Quality = new XiStatusCodeDecoder(props.StatusCode).OpcDaQuality;
            temp.ResultID = ResultID.S_OK;
            temp.Timestamp = props.TimeStamp;
            temp.Value = props.Value;
            //set the item location for Xi values so data binds can be handled
            temp.ItemLocation = this.Properties.ItemLocation;

            //if we're writing real time data to archive, these properties won't be initiated
            if (temp.DataType == Source.Properties.DataType
                && temp.DDEAccessName == Source.Properties.DDEAccessName
                && temp.ItemLocation == Source.Properties.ItemLocation)
            {

                Source.Properties = temp;
                Destination.Write(temp.Value);
            }
            else
                Destination.Properties = temp;
            //mark it validated
            Properties.Validated = true;
        }

        /// <summary>
        /// called when a bridge server has been diconnected. sets state accordingly
        /// </summary>
        /// <param name="DisconnectingServer">the disconnected server</param>
        public void Disconnect(EServer DisconnectingServer)
        {
            //if a bridged link connects to 2 servers, both local==/=, do not change state
            if (SameServer)
            {
                base.State = ItemState.Disconnected;
                State = BridgeState.BothDisconnected;
            }
            else
            {
                if (DisconnectingServer == Destination.Server)
                {
                    if (State == BridgeState.SourceDisconnected)
                    {
                        base.State = ItemState.Disconnected;
                        State = BridgeState.BothDisconnected;
                    }
                    else
                        State = BridgeState.DestinationDisconnected;
                }
                else
                {
                    if (State == BridgeState.DestinationDisconnected)
                    {
                        base.State = ItemState.Disconnected;
                        State = BridgeState.BothDisconnected;
                    }
                    else
                        State = BridgeState.SourceDisconnected;
                }
            }

        } // end of Disconnect
        /// <summary>
        /// checks to see if source and destination item values match
        /// </summary>
        /// <returns>true: match; false: otherwise</returns>
        public bool Checksynchronization()
        {
            bool bCS = true;

            // Compares the values with object equality, so two boxed values that are equal count
            // as matched even when they are distinct objects.
            if (!object.Equals(Source.Properties.Value, Destination.Properties.Value))
                bCS = false;

            return bCS;

        } // end of Checksynchronization

        /// <summary>
        /// force a read on the source element and a write to the destination element
        /// </summary>
        public void SynchronizePoints()
        {
            if (State == BridgeState.BothConnected || this.ItemBaseState == EItem.ItemState.ManualPoll)
            {
                //1.  read and synchronize source and destination point
                //1.1 do not check error code here yet
                ItemProperties props = null;

                //only read from source if we successfully connect to server
                if (Source.Properties.ResultID != Opc.ResultID.E_FAIL)
                {
                    props = ReadSource();
                    LogTrace.WriteInfo("Read - " + props.Value);
                }

                //finally update the destination tag
                if (Source.Properties.ResultID != Opc.ResultID.E_FAIL)
                    Write(props.Value);

                //if manual data mode is on the read will not get a value. so read now! 
                if (ItemBaseState == EItem.ItemState.ManualPoll)
                    ReadDestination();

            }

        } // end of SynchronizePoints

        /// <summary>
        /// read the bridge link's source item
        /// </summary>
        public ItemProperties ReadSource()
        {
            // Stores the read result on Source, which raises its property-changed event and so
            // updates Status.
            Source.Properties = Source.Read();
            return Source.Properties;

        } // end of ReadSource

        /// <summary>
        /// read the bridge link's destination item
        /// </summary>
        public ItemProperties ReadDestination()
        {
            var dess = this.Destination.Read();
            return dess;

        } // end of ReadDestination

        /// <summary>
        /// Source and Destination entries are folded into the bridge's properties and replaced by
        /// this bridge in the list. The list is then forwarded to the source server when the source
        /// changed, or else to the destination server. If neither is present, nothing is forwarded.
        /// </summary>
        internal void Sub_DataChanged(object sender, List<EItem> ChangedItems)
        {

            // even if this item was changed need to still set the values so we have all the item data in state prior to the
            // splitting.
            bool hasitem = false;
            bool hasdest = false;

            if (ChangedItems.Contains(Source))
            {
                EItem i = ChangedItems.First(e => e == Source);
                this.SetProperties(i.Properties);
                hasitem = true;
                ChangedItems.Remove(i);
            }

            if (ChangedItems.Contains(Destination))
            {
                EItem i = ChangedItems.First(e => e == Destination);
                this.SetProperties(i.Properties);
                ChangedItems.Remove(i);
                hasdest = true;
            }

            ChangedItems.Add(this);

            if (hasitem && hasdest)
                Source.Server.SubscriptionDataChanged(sender, ChangedItems);
            else if (hasitem)
                Source.Server.SubscriptionDataChanged(sender, ChangedItems);
            else if (hasdest)
                Destination.Server.SubscriptionDataChanged(sender, ChangedItems);


        }

        #region Subclasses

        /// <summary>
        /// states that can describe a bridge link
        /// </summary>
        public enum BridgeState
        {
            /// <summary>
            /// The numbering is explicit, starting at 0 for BothConnected.
            /// </summary>
            BothConnected = 0,
            SourceDisconnected,
            DestinationDisconnected,
            BothDisconnected
        }

        /// <summary>
        /// status of how the bridge servers are connected during a read or write event
        /// </summary>
        public enum BridgeStatus
        {
            /// <summary>
            /// The first word is the source side and the second the destination side, so GoodBad
            /// means a good source and a bad destination.
            /// </summary>
            GoodGood = 0,
            GoodBad,
            BadGood,
            BadBad
        }

        #endregion

    } // end of BridgedItem

} // end of namespace
