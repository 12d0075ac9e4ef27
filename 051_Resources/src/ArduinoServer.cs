/*
 * Talks to a pin-based device over a serial port, turns its pins into items and routes pin updates
 * to subscriptions. Connect opens the port, and DoneConnect sends the startup commands before
 * attaching port_DataReceived. That handler reads an opcode byte, parses the rest of the message,
 * and sends pin updates to matching subscriptions. It then raises ArduinoUpdate, whose own handler
 * queues the result in ReturnedData. Browse writes a request and blocks in WaitForReturn until the
 * matching result comes off that queue. The queue is filled on the serial event thread and drained
 * on the caller's thread, so both sides lock it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Debugging;
using Opc.Ua;
using Resources.Extensions;
using Resources;
using Opc.Da;
using System.Threading;

namespace Resources
{
    /// <summary>
    /// Server resource for one serial device. The SerialPort field below is excluded from
    /// serialization, and Connect creates a new port from ProgID when Pointer is null.
    /// </summary>
    [Serializable()]
    public class ArduinoServer:EServer
    {
        
        /// <summary>
        /// Holds the same SerialPort as Pointer after construction or Connect. Every read, write
        /// and discard in this class goes through it.
        /// </summary>
        [NonSerialized()]
        SerialPort port;
        /// <summary>
        /// port_DataReceived maps the first byte of each incoming message to this enum by number:
        /// Connect=0, Disconnect=1, Browse=2, Write=3, Read=5, Setupdatemode=6, PollAll=7,
        /// PollChanges=8, SetPinmode=9, Subscription=10, SubscriptionToAll=11 and Reset=127. A byte
        /// with no member, such as 4, still parses but matches no case in the handler.
        /// </summary>
        public enum ReturnCall {Connect, Disconnect, Browse, Write, Read = 5, Setupdatemode, PollAll, PollChanges, SetPinmode, Subscription, SubscriptionToAll, Reset = 127 };
        /// <summary>
        /// Pairs the call a message answered with its parsed payload. The ArduinoUpdate handler
        /// queues these, and WaitForReturn takes them off in arrival order.
        /// </summary>
        [Serializable()]
        public class ArduinoReturn
        {
            /// <summary>
            /// This is the return data (if any)
            /// </summary>
            public object ReturnData;

            /// <summary>
            /// Which call this is (connect, browse, etc..)
            /// </summary>
            public ReturnCall Call;

            /// <summary>
            /// Constructor requires a return call and data
            /// </summary>
            /// <param name="call"></param>
            /// <param name="data"></param>
            public ArduinoReturn(ReturnCall call, object data)
            {
                ReturnData = data;
                Call = call;
            }
        }

        #region Events
        /// <summary>
        /// This will be invoked when the serial device completes a return call
        /// The call can be Connect, Disconnect, Browse, Write, Read. Setupdatemode and Reset
        /// </summary>
        public event MessageRecieved ArduinoUpdate;

        /// <summary>
        /// Handler taking the sending instance and an UpdateArgs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void MessageRecieved(object sender, UpdateArgs e);
        #endregion

        /// <summary>
        /// These are the returns received from the device, queued in the order they arrived.
        /// </summary>
        Queue<ArduinoReturn> ReturnedData = new Queue<ArduinoReturn>();

        /// <summary>
        /// Creates the server for the serial port given as pointer.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="pointer"></param>
        public ArduinoServer(Resource parent, object pointer) : base(parent, pointer)
        {
            // The type check comes first, so the as-cast below cannot give null.
            if (!(pointer is SerialPort)) throw new ArgumentException("Pointer must be of type SerialPort");

            port = pointer as SerialPort;
            AppID = Guid.Empty;
            // The port name becomes ProgID, and the names below derive from it. For example, COM3
            // gives "Arduino (COM3)" as UserFriendlyName and "COM3 (Arduino)" as GuiFriendlyName.
            ProgID = port.PortName;
            Description = "Arduino";

            UserFriendlyName = "Arduino (" + ProgID + ")";
            GuiFriendlyName = ProgID + " (Arduino)";
            // BrowsePath joins the computer's name and this server's name with the directory
            // separator, and Url reuses the same string.
            BrowsePath = Computer.UserFriendlyName + DirectoryPathSeparator + UserFriendlyName;

            Url = BrowsePath;
            // The directory path is the parent's path plus one entry for this server, typed by the
            // runtime class.
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));

            // This handler is what moves each parsed message into ReturnedData. Without it,
            // WaitForReturn would poll forever.
            ArduinoUpdate += new MessageRecieved(ArduinoServer_ArduinoUpdate);
        }

        /// <summary>
        /// This handles the different types of returns from the device and parses them accordingly.
        /// This could happen immediately or at a later point.  The only assumption is that it will
        /// happen IN ORDER sent.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ArduinoServer_ArduinoUpdate(object sender, UpdateArgs e)
        {
            // port_DataReceived passes the ReturnCall itself as sender, not the port, so the cast
            // recovers which call the data answers. The lock guards against WaitForReturn
            // dequeuing at the same moment on another thread.
            lock (ReturnedData)
            {
                ReturnedData.Enqueue(new ArduinoReturn((ReturnCall)sender, e.Data));
            }
        }

        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }

        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            // Searches for a subscription with the same name and update rate. A match sets bExists
            // and is reused; otherwise a new ArduinoSubscription is created and stored under its
            // name. Any exception is logged and gives null, which SubscribeToItems treats as
            // failure.
            ArduinoSubscription s = null;
            try
            {
                foreach (ArduinoSubscription sub in Subscriptions.Values)
                    if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        s = sub;
                    }

                if (!bExists)
                {
                    s = new ArduinoSubscription(this, sName, iUpdateRate);
                    Subscriptions.TryAdd(s.Name, s);
                }

            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                return null;
            }

            // Enabling sits outside the try, so it applies both to a reused subscription and to a
            // new one.
            if (active)
                s.Enable(active);

            return s;
        }

        public override void RemoveSubscription(ISubscription Subscription)
        {
            throw new NotImplementedException();
        }


        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            throw new NotImplementedException();
        }

        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            throw new NotImplementedException();
        }

        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            // A rate below MaxUpdateRate is rejected with an ExpertException rather than being
            // raised to the minimum.
            if (iUpdateRate < MaxUpdateRate)
                throw new ExpertException(ServerErrorCode.UpdateRateTooFast);

            // Items already marked Active are removed from the caller's own list, so rItems is
            // changed in place. If nothing is left to subscribe, the method returns false.
            List<EItem> inactiveItems = new List<EItem>();
            // pull out the items that are already active..
            foreach (EItem inactiveItem in rItems)
                if (inactiveItem.Active) inactiveItems.Add(inactiveItem);

            foreach (EItem inactiveItem in inactiveItems)
                rItems.Remove(inactiveItem);

            if (rItems.Count == 0) return false;

            ISubscription subscription;
            bool bExists = false;

            // A copy of the remaining items is taken. Items that fail are dropped later from this
            // copy only, and rItems keeps all of them.
            List<EItem> lOriginalItems = new List<EItem>();
            bool LoopDelete = false;
            foreach (EItem original in rItems)
            {
                lOriginalItems.Add(original);
            }
            // If the first item already belongs to a subscription, that subscription's rate
            // replaces the requested one. The new rate also flows back to the caller through the
            // ref parameter.
            if (lOriginalItems[0].Subscription != null)
                iUpdateRate = lOriginalItems[0].Subscription.UpdateRate;

            foreach (EItem item in rItems)
                item.Properties.UpdateRate = iUpdateRate;

            // The subscription is named by its rate, so 1000 ms gives "1000". Later requests at
            // the same rate then find and share the same subscription through the name-and-rate
            // match in AddSubscription.
            string updateRateName = iUpdateRate.ToString();
            if (LoopDelete)
                updateRateName += "Trending" + Subscriptions.Count().ToString();

            subscription = AddSubscription(updateRateName, true, ref iUpdateRate, ref bExists);

            if (subscription == null)
                return false;

            this.SubscribeRate = iUpdateRate;
            // Only a new subscription gets the DataChanged handler. A reused one already has it,
            // and adding it again would deliver each change twice.
            if (!bExists) // it will already have the subscription callback defined
                AddDataChangedEvent(subscription);

            // Items are added and then enabled; any that end up in the Fail state are removed just
            // below.
            subscription.AddItems(lOriginalItems);
            subscription.EnableItems(lOriginalItems, true);


            // remove items that cannot be added...
            for (int i = lOriginalItems.Count - 1; i >= 0; --i)
            {
                // Walking from the end keeps the indices valid while RemoveAt shifts the later
                // entries down.
                if (lOriginalItems[i].State == EItem.ItemState.Fail)
                    lOriginalItems.RemoveAt(i);
            }

            // If every item failed, the method reports false and adds nothing to ActiveItems.
            if (lOriginalItems.Count == 0)
                return false;

            foreach (EItem item in lOriginalItems)
            {
                // Each item's state follows the server's state; DoneConnect sets the server to
                // Asynchronous once the port is open.
                if (State == ServerState.Asynchronous)
                    item.State = EItem.ItemState.Asynchronous;
                else
                    item.State = EItem.ItemState.Synchronous;

                item.Properties.UpdateRate = iUpdateRate;
            }
            // Except works on sets, so it drops items already in ActiveItems and also collapses
            // duplicates within lOriginalItems. The same add is attempted once more if enumeration
            // raises InvalidOperationException.
            try
            {
                // This method will make sure to not introduce any duplicate items
                ActiveItems.AddRange(lOriginalItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                ActiveItems.AddRange(lOriginalItems.Except(ActiveItems));
            }
            // Provide user feedback here about subscription Failures (if all items failed to subscribe)
            ResourceInfo info = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            // The message wording depends on whether one or several items were subscribed, and it
            // names the first item's server and computer. In the single-item branch only the
            // Asynchronous and Synchronous states set a description. In the multi-item branch,
            // every state other than Asynchronous takes the warning text.
            if (lOriginalItems.Count() == 1) // Set Messages appropriately for single-item subscription
            {
                info.ComputerName = lOriginalItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000u;
                    info.Description = "Subscribed to \"" + lOriginalItems[0].UserFriendlyName + "\" from " + lOriginalItems[0].Server.UserFriendlyName + " on " + lOriginalItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else if (State == ServerState.Synchronous)
                {
                    info.ErrorCode = 0x87000004u;
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe to item \"" + lOriginalItems[0].UserFriendlyName + "\" from \"" + lOriginalItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }
            else
            {
                info.ComputerName = lOriginalItems[0].Server.Computer.UserFriendlyName;
                info.DestinationComputerName = null;
                if (State == ServerState.Asynchronous)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000u;
                    info.Description = "Subscribed " + lOriginalItems.Count().ToString() + " items from " + lOriginalItems[0].Server.UserFriendlyName + " on " + lOriginalItems[0].Server.Computer.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate.ToString() + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Warning;
                    info.Description = "OPC Expert tried to subscribe " + lOriginalItems.Count().ToString() + " items from \"" + lOriginalItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }

            if (info.Description != "")
            {
                // only add a resourceinfo if it doesn't already exist in the list
                this.ResourceInfo.EnqueueIfUnique(info);
            }
            Debugging.LogTrace.WriteInfo("Finished Subscribing to items on  " + UserFriendlyName);
            return true;
        }

        public override bool StopMonitoring()
        {
            throw new NotImplementedException();
        }

        public override void Disconnect()
        {
            try
            {
                // Which path runs depends on the state. Disconnected only clears Connected. Fail,
                // None and Reconnecting switch _State to Disconnected without touching the port.
                // Every other state drops pending bytes, closes the port and sets State. The early
                // branches write the backing field _State directly, while the last path assigns
                // the State property. Exceptions are logged and not rethrown.
                IsReconnecting = false;
                if (_State == ServerState.Disconnected)
                {
                    Connected = false;
                    return;
                }
                if ((_State == ServerState.Fail) || (_State == ServerState.None))
                {
                    _State = ServerState.Disconnected;
                    Connected = false;
                    return;
                }
                if (_State == ServerState.Reconnecting)
                {
                    Connected = false;
                    _State = ServerState.Disconnected;
                    return;
                }
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
                port.Close();
                Connected = false;
                State = ServerState.Disconnected;
                
            }
            catch (Exception e)
            {
                LogTrace.WriteError("An error occurred disconnecting: " + e.ToString());
            }
        }

        public override bool StartMonitoring()
        {
            throw new NotImplementedException();
        }


        public override List<Resource> Browse(Resource rLevel)
        {
            List<Resource> list = new List<Resource>();
            // Browsing connects on demand, so a first Browse call also opens the port.
            if (!Connected)
                Connect();
            // Only the server itself is browsed over the wire. Any other level delegates to that
            // resource's own Browse.
            if (ReferenceEquals(rLevel, this)) // I.E the root node
            {
                string sQuery = "\u0002";
                try
                {
                    // The device answers with a Browse-opcode message. GetBrowseResult parses it
                    // on the serial event thread, and the result reaches this thread through the
                    // queue.
                    port.Write(sQuery);

                    // If WaitForReturn stops on a subscription message it returns null, so this
                    // call can hand back a null list.
                    list = WaitForReturn(ReturnCall.Browse) as List<Resource>;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError("An error occurred during a browse call." + e.ToString());
                    return list;
                }


            }
            else // for right now return the EItems.
                return rLevel.Browse();

            return list;
        }

        /// <summary>
        /// This is the main commander wanting the return
        /// </summary>
        /// <param name="call"></param>
        private object WaitForReturn(ReturnCall call)
        {

            // Polls ReturnedData every 100 ms with no timeout, taking entries in arrival order. A
            // matching entry returns its data, and a Subscription or SubscriptionToAll entry ends
            // the wait with null. Any other entry is logged and discarded. For example, waiting
            // for Browse with the queue holding Write then Browse drops Write with a warning and
            // returns the browse list.
            ArduinoReturn toReturn = null;
            // make sure there is a return to handle
            while (true)
            {
                // Count is read without the lock; only the dequeue itself is locked against the
                // enqueuing handler.
                while (ReturnedData.Count == 0)
                    Thread.Sleep(100);

                // Get the first waiting return (first in, first out)
                lock (ReturnedData)
                {
                    toReturn = ReturnedData.Dequeue();
                }

                // see if this return
                if (toReturn.Call == call)
                {
                    return toReturn.ReturnData;
                }
                // the call was a subscription, so stop waiting
                else if (toReturn.Call == ReturnCall.Subscription || toReturn.Call == ReturnCall.SubscriptionToAll)
                {
                    break;
                }
                else
                {
                    LogTrace.WriteWarning("We were waiting for the return for the call " + call.ToString() + " instead we got a return call of: " + toReturn.Call.ToString());
                }

            }
            return null;
        }

        private List<Resource> GetBrowseResult()
        {
            bool bSuccess = false;
            int numPins;
            int[,] pinList = new int[0, 0];
            string result = "";
            try
            {
                // The first byte after the opcode is the pin count, from 0 to 255. Four bytes
                // follow for each pin, so a two-pin reply is 9 bytes after the opcode.
                numPins = (int)port.ReadByte();

                result = "Arduino has " + numPins + " pins:";
                // 4 rows to 1 column:  pin number, pin type, pin i/o, pin switching status
                pinList = new int[numPins, 4];
                for (int i = 0; i < numPins; i++)
                {
                    ItemProperties dProps = new ItemProperties();
                    bool bSwitching = false;
                    // The per-pin bytes arrive in this fixed order: pin number, type, direction
                    // and update status. Reading them out of order would shift every later field.
                    pinList[i, 0] = (int)port.ReadByte(); // pin number
                    pinList[i, 1] = (int)port.ReadByte(); // pin type number
                    pinList[i, 2] = (int)port.ReadByte(); // I/O (INPUT/OUTPUT)
                    pinList[i, 3] = (int)port.ReadByte(); // updating status (on/off)
                    int num = pinList[i, 0];
                    string sType = null;
                    result += Environment.NewLine; // add line break
                    result += "Pin " + pinList[i, 0] + " is ";
                    // Type 0 maps to bool, and types 1 (PWM) and 2 (analog) map to int. Any other
                    // type gets EItem.UnknownType.
                    switch (pinList[i, 1])
                    {
                        case 0: result += (sType = "Boolean"); dProps.DataType = typeof(bool); break;
                        case 1: result += (sType = "PWM"); dProps.DataType = typeof(int); break;
                        case 2: result += (sType = "Analog"); dProps.DataType = typeof(int); break;
                        default: result += (sType = "Undefined"); dProps.DataType = typeof(EItem.UnknownType); break;
                    }
                    result += " ";
                    // Only direction 0 makes the item read-only; 1 and any undefined value both
                    // leave it writable.
                    switch (pinList[i, 2])
                    {
                        case 0: result += "INPUT (read-only)"; dProps.Writeable = false; break;
                        case 1: result += "OUTPUT (read/write)"; dProps.Writeable = true; break;
                        default: result += "Undefined"; dProps.Writeable = true; break;
                    }
                    result += " ";
                    switch (pinList[i, 3])
                    {
                        case 0: result += "Arduino NOT sending updates"; bSwitching = false; break;
                        case 1: result += "Arduino sending updates"; bSwitching = true; break;
                        default: result += "Undefined update status (error!!!)"; bSwitching = false; break;
                    }

                    // Pin numbers under 10 are zero-padded in the description. For example, pin 7
                    // of type 2 gives "Pin 07 (Analog)" and pin 13 of type 1 gives "Pin 13 (PWM)".
                    dProps.Description = "Pin " + (num < 10 ? 0.ToString() + num.ToString() : num.ToString()) + " (" + sType + ")";
                    // The description is the duplicate check, so browsing again does not add a
                    // second item for a pin already known.
                    if (!this.ItemExists(dProps.Description))
                    {
                        ArduinoItem m = new ArduinoItem(this, num, dProps);
                        Items.Add(m.GetItemIdentifier(), m);
                    }
                }


                bSuccess = true;
            }
            catch (TimeoutException)
            {

            }

            // A read timeout stops the loop, but items created before it stay in Items. The return
            // value lists every item in Items, including ones from earlier browses.
            return Items.Values.Cast<Resource>().ToList();
        }

        /// <summary>
        /// Opens the serial port to the Arduino device and sends the startup commands; an error is logged if the port cannot be opened.
        /// </summary>
        public override void Connect()
        {
            try
            {
                // With no Pointer, a new port is built from ProgID at 19200 baud, 8 data bits, no
                // parity and one stop bit, and stored in both Pointer and port.
                if (Pointer == null)
                {
                    Pointer = port = new SerialPort(ProgID, 19200, Parity.None, 8, StopBits.One);
                }
                // A failure to open is only logged. DoneConnect still runs, but it checks IsOpen,
                // so a failed open leaves Connected unchanged.
                port.Open();
                port.ErrorReceived += new SerialErrorReceivedEventHandler(port_ErrorReceived);
                


            }
            catch (Exception) { LogTrace.WriteError("an error occurred opening the port for the Arduino device on " + port.PortName); }
            DoneConnect();
        }

        private void DoneConnect()
        {
            // All setup is skipped unless the port actually opened.
            if (port.IsOpen)
            {

                Connected = true;
                State = ServerState.Asynchronous;
                // Two startup sequences are written, and any input they provoke is thrown away
                // before the per-index commands go out.
                port.Write("\0\0");
                port.Write("\n\0");
                port.DiscardInBuffer();

                // send command 6 for each index starting at zero
                // because index 16 on returns an index error we need to go to 20
                for (char c = (char)0; c < 20; c++)
                {
                    // Each command is three characters: the command-6 character, the index as a
                    // character and a terminator. Command 6 shares its value with Setupdatemode,
                    // whose replies port_DataReceived would read as three extra bytes. Twenty
                    // commands cover indexes 0 through 19.
                    port.Write("\u0006" + c + "\0");
                }

                // After a 300 ms pause, the replies to the startup commands are drained. This
                // happens before port_DataReceived is attached, so those replies are never parsed
                // as messages.
                Thread.Sleep(300);
                while (port.BytesToRead > 0)
                    port.DiscardInBuffer();
                // Removing the handler before adding it keeps exactly one subscription, even when
                // Connect runs again on the same port. Delegates created from the same method and
                // target compare equal, so the removal matches.
                port.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived);
                port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);

            }
        }

        void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread. The first byte is the opcode, parsed through
            // its decimal string, so byte 2 becomes ReturnCall.Browse. Each case must read exactly
            // the bytes of its own message, or the next message's opcode is read from the wrong
            // position.
            int op_code = port.ReadByte();
            ReturnCall call = (ReturnCall)Enum.Parse(typeof(ReturnCall), op_code.ToString());
            object o = null;
            switch (call)
            {
                case ReturnCall.Connect:
                    o = GetConnectResult();
                    break;

                case ReturnCall.Disconnect:
                    break;

                case ReturnCall.Browse:
                    o = GetBrowseResult();
                    break;

                case ReturnCall.Write:
                    // A write reply carries two bytes, which are printed to the console and not
                    // queued.
                    Console.WriteLine(port.ReadByte().ToString());
                    Console.WriteLine(port.ReadByte().ToString());
                    break;

                case ReturnCall.Read:
                    break;

                case ReturnCall.Setupdatemode:
                    // A Setupdatemode reply is three bytes, read and discarded so the stream stays
                    // aligned.
                    port.ReadByte();
                    port.ReadByte();
                    port.ReadByte();
                    break;

                case ReturnCall.PollAll:
                    break;

                case ReturnCall.PollChanges:
                    break;

                case ReturnCall.SetPinmode:
                    break;

                case ReturnCall.Subscription:
                    // GetCallBackResult gives null for a rate acknowledgement. The break then
                    // leaves the switch, and ArduinoUpdate is still raised below.
                    List<PinUpdate> pins = GetCallBackResult();
                    if (pins == null)
                    {
                        // this was an update rate acknowledgement
                        break;
                    }

                    // Groups the updates by subscription, and a pin goes to every subscription
                    // holding an ArduinoItem with that pin number. For example, with updates for
                    // pins 3 and 5, subscription A holding pin 3 and B holding pins 3 and 5, A
                    // receives [3] and B receives [3, 5].
                    Dictionary< ISubscription,List< PinUpdate>> directedPins= new Dictionary<ISubscription,List<PinUpdate>>();
                    foreach (PinUpdate pin in pins)
                    {
                        foreach (ISubscription sub in this.Subscriptions.Values)
                        {
                            // see if the subscription contains this item
                            if (sub.Items.Exists(p=>((p as ArduinoItem).Pin==pin.Pin)))
                            {
                                if (!directedPins.ContainsKey(sub))
                                    directedPins.Add(sub, new List<PinUpdate>());
                                directedPins[sub].Add(pin);
                            }
                        }
                    }
                    // now go through the subscriptions and update them....
                    foreach (KeyValuePair<ISubscription, List<PinUpdate>> kvp in directedPins)
                        (kvp.Key as ArduinoSubscription).OnDataChanged(sender, new UpdateArgs(kvp.Value));
                   
                    break;

                case ReturnCall.SubscriptionToAll:
                    break;

                case ReturnCall.Reset:
                    break;

            }
            // Every message is queued through ArduinoUpdate, including subscription updates and
            // calls no case handled. For those, the payload o is null.
            ArduinoUpdate(call, new UpdateArgs(o));
        }

        /// <summary>
        /// This simply gets the resulting pin numbers and updates them
        /// </summary>
        /// <returns></returns>
        private List<PinUpdate> GetCallBackResult()
        {
            bool bSuccess = false;
            int pinNumber = 0;
            int pinQuantity, updateRate;
            string sErrorMessage = "";


            List<PinUpdate> pins = new List<PinUpdate>();
            try
            {
                // The first byte is either a pin count or 254, which marks a rate acknowledgement.
                pinQuantity = (int)port.ReadByte();
                // this is an update rate alert...
                if (pinQuantity == 254)
                {
                    sErrorMessage = "Received subscription acknowledgement message, waiting for first byte of update rate";
                    try
                    {
                        // The rate comes as two 7-bit bytes, high part first. For example, 7 and
                        // 104 give 7 × 128 + 104 = 1000 ms, and 0 means the subscription was
                        // deactivated. The acknowledgement returns null whether or not both bytes
                        // arrived.
                        updateRate = port.ReadByte() * 128;

                        sErrorMessage = "Received subscription acknowledgement message, waiting for second byte of update rate";
                        updateRate += port.ReadByte();
                        if (updateRate == 0)
                            sErrorMessage = "Successfully deactivated subscription.  To reactivate, ensure the textbox has a number.";
                        else
                            sErrorMessage = "Successfully activated subscription with an update rate of " + updateRate + " milliseconds";
                    }
                    catch (TimeoutException)
                    { }
                    return null;
                }

                // this is a variable number of pin updates.  Each pin has a single byte for pin number (from 0-127).
                // if the high bit is not set (<128), the value is included in a single byte.  If the high bit is set, the next
                // two bytes are used in conjunction to get the value.
                try
                {
                    sErrorMessage = "Received updates for " + pinQuantity + " pins:";
                    for (; pinNumber < pinQuantity; pinNumber++)
                    {
                        PinUpdate update = new PinUpdate();
                        // A pin byte below 128 is followed by one value byte (0–255). A pin byte
                        // of 128 or more has the flag removed and is followed by two 7-bit value
                        // bytes. For example, 131, 2, 5 give pin 3 with value 2 × 128 + 5 = 261.
                        update.Pin = (int)port.ReadByte();
                        if (update.Pin < 128)
                        {
                            update.Value = (int)port.ReadByte(); // this gives the unsigned 8-bit value of the return
                        }
                        else // this is a multi byte return
                        {
                            update.Pin -= 128;
                            // we currently are assuming 2 bytes, so pull the second byte
                            int temp = (int)port.ReadByte() * 128;
                            temp += (int)port.ReadByte();
                            update.Value = temp;// the total value comes from shifting the most significant bits by 7 bits and adding the least significant bits
                        }

                        pins.Add(update);
                    }
                    bSuccess = true;
                }
                catch (TimeoutException)
                {
                    // A timeout partway through keeps the pins already read, so the caller still
                    // dispatches that partial list.
                    sErrorMessage = "Subscription update timed out after reading " + pinNumber + " of " + pinQuantity + " pins.";
                }
            }
            catch (TimeoutException)
            {
                sErrorMessage = "ArBus error: Subscription update did not receive the number of pins.";
            }

            // If the count byte itself times out, an empty list is returned rather than null, so
            // port_DataReceived treats it as an update with nothing to dispatch.
            return pins;
        }

        /// <summary>
        /// This returns the result of the handshake sent, returning the message received in the
        /// handshake to determine if there is a connection error.
        /// </summary>
        /// <returns>Handshake status that has been received</returns>
        private string GetConnectResult()
        {
            string result = "";
            int message = 0;
            try
            {
                // ReadByte yields 0–255, so the error branch runs only for 255. Any other value is
                // the keep-alive interval in seconds. For example, 5 gives "Keep-Alive of 5
                // seconds", 1 gives "1 second", and 0 gives the heartbeat-off message. A timeout
                // returns an empty string.
                message = (int)port.ReadByte();
                if (message >= 255) // this was an error return
                {
                    result = sGetArduinoError();
                }
                else // anything else is a heartbeat interval
                {
                    if (message == 0)
                        result = "Arduino is no longer expecting us to send (and we are no longer sending) a heartbeat to verify connectivity.";
                    else
                        result = "Connected to Arduino successfully with a Keep-Alive of " + message + " second" + (message > 1 ? "s" : "") + ".  We will send 2 heartbeats during each " + message + "-second time period.";
                }
            }
            catch (TimeoutException)
            {

            }
            return result;

        }

        void port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Logs the kind of serial error the port reported.
            LogTrace.WriteError("We recieved an error on the serial port: " + e.EventType.ToString());

            throw new NotImplementedException();
        }

        private string sGetArduinoError()
        {
            int value = 0;
            string data = "";

            try
            {
                // Collects bytes as characters up to a 255 terminator, which is not kept, or until
                // a read times out.
                while (value < 255)
                {
                    value = port.ReadByte();
                    if (value < 255)
                        data += (((char)value).ToString());
                }
            }
            catch (TimeoutException)
            {
            }

            char[] sSeparator = { ' ', ',', '.', ':', '\t' };
            // Splitting on space, comma, period, colon and tab gives the fields in order: code,
            // pin, value, MSB and LSB. For example, "12 7" gives code 12 and pin 7, and the text
            // reads "Arduino Error #12: Arduino could not write to pin number 7...".
            string[] sTokenized = data.Split(sSeparator);

            // A missing token, or a token that is not a number, gives -1 for that field. Empty
            // tokens from two separators in a row count as tokens.
            int rCode = ParseErrorToken(sTokenized, 0);
            int pin = ParseErrorToken(sTokenized, 1);
            int val = ParseErrorToken(sTokenized, 2);
            int msb = ParseErrorToken(sTokenized, 3);
            int lsb = ParseErrorToken(sTokenized, 4);

            data = "Arduino Error #" + rCode + ": ";
            // Codes 11–17 and 19–30 have fixed explanations. Any other code, including 18 and the
            // -1 from an unparsable code, falls to the default branch.
            switch (rCode)
            {
                case 11:
                    data += "Pin number " + pin + " is outside the range of acceptable pins (which begins at 0).  This number depends on the Arduino board.  For example, Arduino Uno has a range of 0-19 pins.";
                    break;

                case 12:
                    data += "Arduino could not write to pin number " + pin + ".  To repair, set the pinmode for this pin to OUTPUT (i.e. set it to read/write).";
                    break;

                case 13:
                    data += "Arduino could not write a value of " + val + " to pin " + pin + " because it is out of range.  The value must be from 0-255 (inclusive).";
                    break;

                case 14:
                    data += "Arduino received a connect request, but request had only 1 byte (ArBus requires 2 bytes).";
                    break;

                case 15:
                    data += "Received a write request, but request had only 1 byte (ArBus requires 3 bytes).  We must have an Item ID.";
                    break;

                case 16:
                    data += "Arduino received a write request to pin " + pin + ", but the request did not have ana associated value.  To repair, ensure you send at least 3 bytes.";
                    break;

                case 17:
                    data += "Arduino received a write request for pin number " + pin + ", but the value (which is greater than 127) had only 1 byte (the MSB is " + msb + ").  To repair, this value must include 2 bytes (you must include the LSB as well).";
                    break;

                //'Set the pin mode
                case 19:
                    data += "Arduino received a 'Set Pinmode' request, but did not receive the necessary pin number (Set Pinmode write requires 3 bytes, but we only received 1 byte).";
                    break;

                case 20:
                    data += "Arduino received a 'Set Pinmode' request, but the requested pin number of " + pin + " is outside the range of acceptable pins (which begins at 0).  This number depends on the Arduino board.  For example, Arduino Uno has a range of 0-19 pins.";
                    break;

                case 21:
                    data += "Arduino received a 'Set Pinmode' request for pin number " + pin + ", but Arduino did not receive the specific Pinmode to use.  To repair, ensure to send 3 bytes (we only received 2 bytes).";
                    break;

                case 22:
                    data += "Arduino received a subscription request, but the request only had 1 byte (ArBus requires at least 2 bytes).  To repair, ensure the request also includes a byte for activating (or deactivating) the subscription.";
                    break;

                case 23:
                    data += "Arduino received a subscription request, but the request only had 2 bytes (ArBus requires 4 bytes).  To repair, ensure the request also includes 2 bytes for the subscription rate.";
                    break;

                case 24:
                    data += "Arduino received a subscription request, but the request only had 3 bytes (ArBus requires 4 bytes).  To repair, ensure the request also includes 2 bytes for the subscription rate.";
                    break;

                case 25:
                    data += "Arduino received command " + val + ", which Arduino does not support.";
                    break;

                case 26:
                    data += "Arduino was asked to read pin number " + pin + ", but pin number " + pin + " is outside the range of acceptable pins (which begins at 0).  This number depends on the Arduino board.  For example, Arduino Uno has a range of 0-19 pins.";
                    break;

                //'Reset back to startup conditions
                case 27:
                    data += "Arduino received a reset command.  However, Arduino only received " + val + " reset character(s).  To repair, Arduino requires all 3 characters/bytes.";
                    break;

                //'Set the update mode
                case 28:
                    data += "Arduino received a 'Set Update Mode' request, but Arduino did not receive the pin number (byte 2 of 3).  To repair, Arduino must receive all 3 bytes (Arduino received only 1 byte).";
                    break;

                case 29:
                    data += "Arduino received a 'Set Update Mode' request for pin number " + pin + ", but Arduino did not receive the update mode (byte 3 of 3).  To repair, Arduino must receive all 3 bytes (Arduino received only 2 bytes).";
                    break;

                case 30:
                    data += "Arduino received a 'Set Update Mode' request for pin number " + pin + ", but the pin number is out of range.  To repair, ensure the pin number is between 0-" + val + " (inclusive)";
                    break;

                default:
                    // The default text replaces the "Error #" prefix and lists the code in decimal
                    // and as 8-digit hex, so -1 shows as FFFFFFFF. Fields that parsed to -1 are
                    // left out.
                    data = "Arduino generated an unknown error.  The parameters are:";
                    data += Environment.NewLine + "Error Code: " + rCode + " (" + rCode.ToString("X8") + ")";
                    if (pin >= 0)
                        data += Environment.NewLine + "Pin number: " + pin;
                    if (val >= 0)
                        data += Environment.NewLine + "Value: " + val;
                    if (msb >= 0)
                        data += Environment.NewLine + "MSB (Most Significant Byte): " + msb;
                    if (lsb >= 0)
                        data += Environment.NewLine + "LSB (Least Significant Byte): " + lsb;

                    break;
            }
            return data;

        }

        private static int ParseErrorToken(string[] tokens, int index)
        {
            short v;
            // An index past the last token, or text that is not a 16-bit integer such as "70000"
            // or an empty token, gives -1. A literal "-1" token gives the same result. For
            // example, tokens ["13", "4", "300"] give -1 at index 3.
            return (index < tokens.Length && short.TryParse(tokens[index], out v)) ? v : -1;
        }

        /// <summary>
        /// Check to make sure the update rate is proper for this server, if it is not within bounds it will be set to either max or min update rate of the server
        /// </summary>
        /// <param name="rate">The parameter update rate</param>
        /// <returns>indication if rate was corrected or not (false if within bounds)</returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            // Clamps the rate into 0–16000 and returns true only when it had to change it. For
            // example, 20000 becomes 16000 and returns true, and 500 is left as is and returns
            // false.
            bool result = true;
            if (rate > 16000)
                rate = 16000;
            else if (rate < 0)
                rate = 0;
            else
                result = false;
            return result;

        }

        protected override void ServerShutdown(string sreason)
        {
            throw new NotImplementedException();
        }

        public override void AddDataChangedEvent(ISubscription subscription)
        {
            // Routes the subscription's DataChanged events to SubscriptionDataChanged.
            // SubscribeToItems calls this only for newly created subscriptions.
            subscription.DataChanged += new DataChange(SubscriptionDataChanged);
        }

        internal override void ReSubscribeItems()
        {
            throw new NotImplementedException();
        }

        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            // A newly created delegate for the same method and instance compares equal to the one
            // added, so this removes the handler attached by AddDataChangedEvent.
            subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
        }

        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            throw new NotImplementedException();
        }



        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }

        public override bool GetItemProperties(List<EItem> Items, bool getvalues = false)
        {
            throw new NotImplementedException();
        }
    }
}
