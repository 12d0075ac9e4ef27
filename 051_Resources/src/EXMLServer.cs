/*
 * Archives item values into XML files on disk. An in-memory XDocument holds one element per item
 * (or per group branch), and each Write call appends Entry or IntervalData children and saves the
 * document under a name chosen by FileChoice. Each save can be followed by a background move of
 * the output directory's files and a background XSLT transform of a copy. Connect builds or loads
 * the document, and in time-limit mode starts a minute timer whose midnight tick rolls the file
 * over every iTimeLimit days. FileLock serializes saves, document replacement and node snapshots
 * between Write, NewDay, Disconnect, Browse and CheckForItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonInterfaces;
using Opc.Da;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Xsl;
using Opc;
using Xi.Contracts.Data;
using Resources.Extensions;
using System.IO;
using System.Runtime.InteropServices;
using Xi.Contracts.Constants;
using System.Runtime.Serialization;
using Debugging;
using System.Security.Cryptography;
using System.Globalization;

namespace Resources
{
    using Timer = System.Threading.Timer;
    using System.Timers;
    /// <summary>
    /// Make sure the BrowsePath of this server is set to the computer:\\prodID as well as the DirectoryPath field
    /// </summary>
    [Serializable]
    public class EXMLServer : EServer //Implements IServer
    {
        /// <summary>
        /// One-shot timer, created only in CreateNewTimeLimit mode by ConnectToServer; MinuteTimer
        /// re-arms it with Change after every tick instead of using a period, so each tick measures
        /// its own delay.
        /// </summary>
        [NonSerialized]
        private Timer _FileNameTimer;

        /// <summary>
        /// The archive document itself. It is null before ConnectToServer and after Disconnect, and
        /// CheckServerStatus and Write treat null as "not connected"; ReInitializeDocument and
        /// NewDay replace it wholesale while holding FileLock.
        /// </summary>
        [NonSerialized]
        private XDocument xmldocument;

        /// <summary>
        /// Stash for Tag while the object is serialized; CleanObject fills it and RestoreObject
        /// puts Tag back, and being NonSerialized it is not written itself.
        /// </summary>
        [NonSerialized]
        private object tagholder;

        /// <summary>
        /// The setter discards its value; the path only changes when ConnectToServer assigns
        /// filepath.
        /// </summary>
        public string FilePath
        {
            get { return filepath; }
            set { }
        }

        /// <summary>
        /// Selects which branch of Write runs, which decides both the file name and whether the
        /// document is rebuilt after a save.
        /// </summary>
        public FileChoices FileChoice { get; private set; }

        /// <summary>
        /// Absolute output directory ending in a backslash, set by ConnectToServer; file names are
        /// appended to it by plain concatenation.
        /// </summary>
        private string filepath;

        /// <summary>
        /// Output directory for XSLT results, kept with a trailing backslash; null turns ConvertXML
        /// into a no-op.
        /// </summary>
        private string transformedto;
        public string TransferTo { get { return transformedto; } private set { transformedto = value; } }

        /// <summary>
        /// Path of the stylesheet that was loaded into xslt; UpdateSettings leaves it, and the
        /// loaded stylesheet, unchanged when given an empty path.
        /// </summary>
        private string transferfrom;
        public string TransferFrom { get { return transferfrom; } private set { transferfrom = value; } }

        private bool asynch;

        /// <summary>
        /// When true in CreateNewTimeLimit mode, ConnectToServer blocks in WaitToStart until the
        /// clock lines up with iAggregateUpdateRate before starting the timer.
        /// </summary>
        public bool bAggregate = false;

        /// <summary>
        /// If bAggregate is used, this variable needs to be set
        /// </summary>
        public int iAggregateUpdateRate = 0;

        /// <summary>
        /// The group branches if we are archiving with this method
        /// </summary>
        public List<XMLBranch> _GroupedBranches = new List<XMLBranch>();

        /// <summary>
        /// In Write, CreateNewEveryTime saves a timestamped file and rebuilds the document;
        /// AppendFile and CreateNewSizeLimit save to the fixed name "&lt;name&gt;.xml" and keep
        /// growing the document; CreateNewTimeLimit saves to "&lt;name&gt;
        /// &lt;filepathtime&gt;.xml", a name that NewDay advances.
        /// </summary>
        public enum FileChoices { AppendFile, CreateNewEveryTime, CreateNewTimeLimit, CreateNewSizeLimit }

        /// <summary>
        /// Whether or not we are only bolding 1 item per xml archive file or not
        /// </summary>
        public bool OneItemPerFile = true;

        /// <summary>
        /// To determine whether they are creating xml files with a standard structure
        /// true = stardard
        /// </summary>
        public bool bGroupingConfiguration = false;

        /// <summary>
        /// Destination directory for Move, with trailing backslash; null disables moving, and
        /// ConnectToServer then looks for an existing archive in filepath instead of here.
        /// </summary>
        private string movefilepath;
        public string MovePath { get { return movefilepath; } private set { movefilepath = value; } }

        public DateTime SetatTime = new DateTime(1990, 01, 01, 1, 1, 1, 1);

        /// <summary>
        /// When true, Write ignores the values in the containers it receives and copies each
        /// virtual item's first input value, timestamp and quality instead.
        /// </summary>
        private bool bPollValues = false;
        private bool bDeviceRead = false;

        /// <summary>
        /// Set to 60,000 (one minute) by ConnectToServer; it is both the timer's due time and the
        /// budget MinuteTimer subtracts its own run time from.
        /// </summary>
        private int iDaytimeinMilliseconds = 0;
        /// <summary>
        /// Number of midnights counted since the last rollover; NewDay resets it to 0 when it
        /// reaches iTimeLimit.
        /// </summary>
        private int iTotalDays = 0;

        [NonSerialized]
        public XslCompiledTransform xslt = new XslCompiledTransform();

        /// <summary>
        /// Midnights per file in time-limit mode. NewDay compares with ==, so with 7 a new file
        /// starts at every seventh midnight, while 0 or a negative value never matches after the
        /// increment.
        /// </summary>
        private int iTimeLimit = 0;
        private int iLimitSize = 0;

        /// <summary>
        /// Guards the document reference and every save. Write holds it across Move and ConvertXML
        /// too, and ReInitializeDocument takes it again on the same thread, which Monitor
        /// re-entrancy allows.
        /// </summary>
        private object FileLock = new object();

        /// <summary>
        /// Timestamp part of the CreateNewTimeLimit file name. Every write in a period overwrites
        /// the same file, and only NewDay changes this, after the period's final save.
        /// </summary>
        private string filepathtime = "";

        /// <summary>
        /// These three flags choose local or UTC formatting separately for file names, the root
        /// startTime and each entry's TimeStamp.
        /// </summary>
        public bool FileNameTimeLocal { get; set; }
        public bool RootTimeLocal { get; set; }
        public bool ItemTimeLocal { get; set; }

        /// <summary>
        /// Overwritten by every GetFileNameTime call and read by GetRootNodeTime, so the grouping
        /// root's startTime is the moment last used to name a file; before any such call it is
        /// default(DateTime).
        /// </summary>
        private DateTime _StartTime = new DateTime();

        private List<EServer> sourceservers = new List<EServer>();
        internal List<EServer> SourceServers { get { return sourceservers; } set { sourceservers = value; } }

        /// <summary>
        /// Captured when the object is created and used by GetUTCTime and GetFileNameTime for the
        /// local-to-UTC conversion.
        /// </summary>
        TimeZone localZone = TimeZone.CurrentTimeZone;

        /// <summary>
        /// Set by Move before it starts a move thread and cleared by MoveFile when its pass ends. A
        /// Move call during a running pass is skipped, and its files are picked up by the next
        /// pass.
        /// </summary>
        private bool bMovingFile = false;

        /// <summary>
        /// Stores the settings and normalizes the move and transform directories, but opens
        /// nothing; the document exists only after Connect. The stylesheet is loaded here without a
        /// catch, so a bad Transformfrom path makes construction throw.
        /// </summary>
        public EXMLServer(Resource parent, object pointer, int subscriptionrate, FileChoices userFileChoice,
            bool _bPollValues, bool _bDeviceRead, bool FileTimeLocal,
            bool rootnodetimelocal, bool itemnodetimeLocal, string MoveFilePath, string TransformTo,string Transformfrom, int _iTimelimit, int _iSizeLimit)
            : base(parent, pointer)
        {
            // A pointer of any other type leaves UserFriendlyName as the base constructor set it;
            // BrowsePath, Url and the DirectoryPath entry all copy this name.
            if (pointer is string)
                this.UserFriendlyName = (string)pointer;

            iTimeLimit = _iTimelimit;
            iLimitSize = _iSizeLimit;

            BrowsePath = UserFriendlyName;
            SubscribeRate = subscriptionrate;

            // The parent's path is copied first and this server is appended, so DirectoryPath ends
            // with this node.
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), this.UserFriendlyName));
            Url = BrowsePath;

            // Appends the separator because file names are later concatenated onto the directory:
            // "D:\Archive" becomes "D:\Archive\", and a blank or whitespace-only value becomes
            // null, which disables moving.
            if (MoveFilePath != null && MoveFilePath.Trim() != "")
            {
                if (MoveFilePath[MoveFilePath.Length - 1] != '\\') MoveFilePath += "\\";
                movefilepath = MoveFilePath;
            }
            else
                movefilepath = null;

            // Same normalization as the move path; null here makes ConvertXML skip every
            // transform.
            if (TransformTo != null && TransformTo.Trim() != "")
            {
                if (TransformTo[TransformTo.Length - 1] != '\\') TransformTo += "\\";
                transformedto = TransformTo;
            }
            else
                transformedto = null;

            // With no stylesheet path given, transferfrom stays at its default and xslt stays
            // empty.
            if (Transformfrom != null && Transformfrom.Trim() != "")
            {
                transferfrom = Transformfrom;
                xslt.Load(Transformfrom);
            }
   
            FileChoice = userFileChoice;
            // Overrides the field initializer, so ReInitializeDocument writes
            // "MultipleItemsPerFile" into the Setup root.
            OneItemPerFile = false;

            FileNameTimeLocal = FileTimeLocal;
            RootTimeLocal = rootnodetimelocal;
            ItemTimeLocal = itemnodetimeLocal;

            bPollValues = _bPollValues;
            bDeviceRead = _bDeviceRead;
        }

        /// <summary>
        /// This constructor is for the archive method
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="pointer"></param>
        public EXMLServer(Resource parent, EXMLServer pointer)
            : this(parent, pointer, pointer.SubscribeRate, pointer.FileChoice, pointer.bPollValues, pointer.bDeviceRead, pointer.FileNameTimeLocal, pointer.RootTimeLocal, pointer.ItemTimeLocal, pointer.movefilepath, pointer.transformedto, pointer.TransferFrom, pointer.iTimeLimit, pointer.iLimitSize) { }

        public override bool CheckForDisconnection(Exception e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reuses a registered subscription only when both name and update rate match, and reports
        /// that through bExists. Otherwise it creates an XMLSubscription, hooks its DataChanged to
        /// this server, returns the subscription's actual rate through iUpdateRate and registers it
        /// by name. An exception from the outer block goes to CheckException and yields null.
        /// </summary>
        public override ISubscription AddSubscription(String sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            XMLSubscription exml = null;

            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            try
            {
                //look if Subscription already exists
                foreach (XMLSubscription oSubscript in Subscriptions.Values)
                {
                    // bExists is only ever set to true here, so callers must pass it in as false;
                    // if several subscriptions match, the last one found is used.
                    if (oSubscript.Name == sName && oSubscript.UpdateRate == iUpdateRate)
                    {
                        bExists = true; //setting the ref bool to say that they already exist
                        //ossubscript could have update and/or active status.
                        exml = oSubscript;
                    }
                }

                if (!bExists)
                {
                    try
                    {
                        exml = new XMLSubscription(this, sName, iUpdateRate);
                        AddDataChangedEvent(exml);
                    }
                    catch (Exception t)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + t.ToString());
                    }

                    // The new subscription may settle on a different rate than requested, and the
                    // caller sees that value through the ref parameter.
                    iUpdateRate = exml.UpdateRate;
                }

            }
            catch (Exception c)
            {
                CheckException(c, false);
                return null;
            }

            if (!bExists)
            {
                Subscriptions.TryAdd(exml.Name, exml);
            }

            // Applied to reused subscriptions as well, so a subscription found inactive is
            // re-enabled when active is true.
            exml.Enable(active);

            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");

            return exml;
        }

        /// <summary>
        /// Empties the subscription before dropping it from Subscriptions by name; any failure is
        /// only logged, so the caller cannot tell whether the subscription was removed.
        /// </summary>
        public override void RemoveSubscription(ISubscription Subscription)
        {
            try
            {
                Subscription.RemoveItems(Subscription.Items.List);
                Subscriptions.TryRemove(Subscription.Name, out _); //removing it from our local list
            }
            catch (Exception c)
            {
                LogTrace.WriteError("2013093001 - Caught an error trying to remove the subscription from " + UserFriendlyName + ". Exception: " + c.Message);
            }
        }

        /// <summary>
        /// Nothing is ever read back from the XML files, so every read returns an empty list.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            return new List<ItemContainer>();
        }

        /// <summary>
        /// The reported state follows the document's lifetime alone: failed while xmldocument is
        /// null (before Connect, after Disconnect) and running otherwise.
        /// </summary>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            Opc.Da.ServerStatus status = new Opc.Da.ServerStatus();

            if (xmldocument == null)
                status.ServerState = Opc.Da.serverState.failed;
            else
                status.ServerState = Opc.Da.serverState.running;

            return status;
        }

        /// <summary>
        /// Subscribes under a subscription named after the update rate, for example "1000" for 1000
        /// ms, then marks the surviving items Synchronous or Asynchronous, adds them to ActiveItems
        /// and queues one summary message. Returns false when nothing is left to subscribe.
        /// </summary>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            List<EItem> vItems = new List<EItem>();
            foreach (EItem eItem in rItems)
                if (eItem.Active)
                    vItems.Add(eItem);

            // Items whose Active flag is set are taken out here, so only the inactive ones in
            // rItems go on to be subscribed.
            foreach (EItem eItem in vItems) rItems.Remove(eItem);
            if (rItems.Count == 0) return false;


            // An item that already belongs to a subscription imposes that subscription's rate on
            // the whole batch, overriding the caller's value.
            if (rItems[0].Subscription != null) iUpdateRate = rItems[0].Subscription.UpdateRate;
            string sr_iUpdateRate = iUpdateRate.ToString();

            bool bSubscriptionExists = false;
            ISubscription oSubscription = AddSubscription(sr_iUpdateRate, true, ref iUpdateRate, ref bSubscriptionExists);
            if (oSubscription == null) return false;

            SubscribeRate = iUpdateRate;

            oSubscription.AddItems(rItems);
            oSubscription.EnableItems(rItems, true);

            //remove any of the failed items
            for (int i = rItems.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt does not shift items that are still to be
                // checked.
                if (rItems[i].State == EItem.ItemState.Fail)
                    rItems.RemoveAt(i);
            }

            if (rItems.Count == 0) return false;


            // State is read once per item, so normally only one of these flags ends up set;
            // together they pick the message text below.
            bool asyn = false;
            bool synch = false;
            foreach (EItem eItem in rItems)
            {
                if (State == ServerState.Asynchronous)
                {
                    eItem.State = EItem.ItemState.Asynchronous;
                    asyn = true;
                }
                else
                {
                    eItem.State = EItem.ItemState.Synchronous;
                    synch = true;
                }

                eItem.Properties.UpdateRate = iUpdateRate;
            }

            try
            {
                // Except skips items that are already active and also drops duplicates within
                // rItems. The retry covers ActiveItems changing during enumeration; a second
                // failure propagates.
                ActiveItems.AddRange(rItems.Except(ActiveItems));
            }
            catch (InvalidOperationException)
            {
                this.ActiveItems.AddRange(rItems.Except(this.ActiveItems));
            }


            // Only the asynchronous state refreshes the subscription, and a failing refresh is
            // ignored, so the method still reports success.
            if (State == ServerState.Asynchronous)
            {
                LogTrace.WriteInfo("Refreshing subscription on " + UserFriendlyName + " Server");
                try
                {
                    oSubscription.Refresh();
                    LogTrace.WriteInfo("Finished Refreshing subscription on " + UserFriendlyName + " Server");
                }
                catch (Exception) { }
            }

            ResourceInfo info = new ResourceInfo(UserFriendlyName, "N/A");
            info.Source = GetType().Name;
            // For one item, the message names the item and its server; for several, it gives a
            // count, and reports success only when every item went asynchronous.
            if (rItems.Count() == 1) //single
            {
                info.DestinationComputerName = null; //single destination is null
                if (asyn)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed to \"" + rItems[0].UserFriendlyName + "\" from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.Description = "OPC Expert tried to subscribe to item \"" + rItems[0].UserFriendlyName + "\" from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }
            else
            {
                //multiple
                info.DestinationComputerName = null;
                if (asyn && !synch)
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.ErrorCode = 0x87000000;
                    info.Description = "Subscribed " + rItems.Count() + " items from " + rItems[0].Server.UserFriendlyName + ", and receiving updates (asynchronous callbacks) as fast as once every " + iUpdateRate + " milliseconds.";
                }
                else
                {
                    info.MessageLevel = Resources.ResourceInfo.Level.Information;
                    info.Description = "OPC Expert tried to subscribe " + rItems.Count() + " items from \"" + rItems[0].Server.UserFriendlyName + "\" but failed to receive callbacks." + System.Environment.NewLine + " Suggested action: Review the previous connection error to this OPC server, for specific repair instructions.";
                }
                info.Date = DateTime.Now;
            }

            ResourceInfo.EnqueueIfUnique(info);


            LogTrace.WriteInfo("Finished Subscribing to items on the " + UserFriendlyName + " Server");

            return true;
        }

        public override bool StopMonitoring()
        {
            return true;
        }

        /// <summary>
        /// Disables and empties every subscription before dropping the document, so no update can
        /// arrive to write into a null document; the subscriptions themselves stay registered for a
        /// later reconnect.
        /// </summary>
        public override void Disconnect()
        {
            foreach (ISubscription sub in Subscriptions.Values)
            {
                sub.Enable(false);
                sub.RemoveItems(sub.Items.List);
            }


            StopMonitoring();

            //dispose of database object
            if (xmldocument != null)
            {
                try
                {
                    lock (FileLock)
                    {
                        xmldocument = null;
                    }
                }
                catch (Exception ex)
                {
                    LogTrace.WriteError("Caught an exception in the database disconnect method. Exception: " + ex.Message);
                }
            }

            // The minute timer is left running; its NewDay call would then find a null document
            // and throw on the thread it started.
            State = ServerState.Disconnected;
            Connected = false;
        }

        public override bool StartMonitoring()
        {
            // There is nothing that is needed to start monitoring the server.
            return true;
        }

        /// <summary>
        /// Browses a level
        /// </summary>
        /// <param name="rLevel"></param>
        /// <returns></returns>
        public override List<Resource> Browse(Resource rLevel)
        {
            // Connects on demand, then lists each Item element one level below the root's direct
            // child elements as an XMLItem. The same items also replace this server's Items
            // dictionary, keyed by item identifier.
            List<Resource> lResources = new List<Resource>();
            Dictionary<string, EItem> lItemsList = new Dictionary<string, EItem>();

            if (!Connected)
                Connect();

            // A failed Connect throws rather than returning, so this empty-list return covers the
            // case where Connect returns while Connected is still false.
            if (!Connected)
                return new List<Resource>();

            try
            {
                List<String> filelocation = new List<String>();

                List<XNode> elements = new List<XNode>();
                lock (FileLock)
                {
                    // The node list is copied under the lock, and the walk below runs on that copy
                    // without holding FileLock.
                    elements = xmldocument.Nodes().ToList();
                }

                foreach (XElement element in elements)
                {
                    if (element.NodeType == XmlNodeType.Element)
                    {
                        foreach (XNode entry in element.Nodes().ToList())
                        {
                            if (entry.NodeType == XmlNodeType.Element)
                            {
                                XElement validentry = entry as XElement;
                                if (validentry.Name == XName.Get("Item"))
                                {
                                    string computer = null;
                                    if (validentry.HasAttributes)
                                    {
                                        // The value of whichever attribute comes first in document
                                        // order is passed as the computer name; an Item with no
                                        // attributes passes null.
                                        computer = validentry.FirstAttribute.Value;

                                    }

                                    XMLItem myItem = new XMLItem(this, computer, validentry, null);

                                    // Containment here depends on XMLItem's equality; a duplicate
                                    // identifier reaching lItemsList.Add throws and ends the walk
                                    // in the catch below.
                                    if (!lResources.Contains(myItem))
                                    {
                                        lResources.Add(myItem);
                                        lItemsList.Add(myItem.GetItemIdentifier(), myItem);

                                    }
                                }
                            }
                        }

                      
                    }
                }
                
            }
            catch(Exception ex)
            {
                MessageBox.Show("Could not connect to XML database because: " + ex.Message);
            }

            // Runs after the catch as well, so a browse that fails part way still replaces Items
            // with whatever was collected before the error.
            Items.Clear();
            Items = lItemsList;

            return lResources;
        }

        /// <summary>
        /// Connected is raised before ConnectToServer runs; if that fails, it calls Disconnect and
        /// clears the flag before rethrowing.
        /// </summary>
        public override void Connect()
        {
            LogTrace.WriteInfo("17050440 - Connecting to the xml server. " + Environment.StackTrace.ToString());
            Connected = true;
            ConnectToServer();
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// Marks the server failed and derives the error code from the exception's HRESULT. Only
        /// the code matched below is queued here with the exception's own message; any other code
        /// is left to the base implementation, whose text is returned directly.
        /// </summary>
        public override String CheckException(Exception e, bool bSendMessage)
        {
            base.BState = BaseState.Fail;
            LogTrace.WriteError("Caught exception, and currently in the server.cs CheckException method. Exception : " + System.Environment.NewLine + System.Environment.NewLine + e.ToString());

            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);

            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Warning;
            info.ErrorCode = (uint)Marshal.GetHRForException(e);

            Console.WriteLine(info.ErrorCode);

            switch (info.ErrorCode)
            {
                case 0x80070003: info.Description = e.Message; break;
                    
                default: info.Description = base.CheckException(e, bSendMessage); return info.Description;
            }

            ResourceInfo.EnqueueIfUnique(info);
            return info.Description;
        }

        protected override void ServerShutdown(string sreason)
        {
            ResourceInfo info = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);

            info.Source = this.GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Received a disconnection request (shutdown event) from " + this.UserFriendlyName + " on " + this.Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(info);

            SendMessage();

            LogTrace.WriteCSV(DateTime.Now.ToString() + ":" + this.Computer.UserFriendlyName + "- " + this.UserFriendlyName + ":500:" + info.Description);
            // Disconnect runs on its own thread, but Join waits for it, so this method still
            // blocks until the disconnect is finished.
            Thread thread = new Thread(() => this.Disconnect());
            thread.Start();
            thread.Join();
            SendMessage();

            // Set after Disconnect has marked the server Disconnected, so the final state after a
            // shutdown notice is Reconnecting.
            this.State = ServerState.Reconnecting;
        }

        #region EVENTS

        /// <summary>
        /// Empty here, so the ReSubscribeItems call in DoneConnect re-subscribes nothing.
        /// </summary>
        internal override void ReSubscribeItems()
        {

        }

        /// <summary>
        /// Unhooks this server's handler only while the server is asynchronous; in any other state
        /// the subscription is left unchanged.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            //if we are in asychronous state
            if (this.State == ServerState.Asynchronous)
            {
                try
                {
                    subscription.EnableItems(null, false);
                    subscription.DataChanged -= new DataChange(SubscriptionDataChanged);
                }
                catch (Exception sq)
                {
                    this.CheckException(sq, false);
                }
            }
        }

        /// <summary>
        /// The single item whose watchdog drives archiving; at most one is held at a time.
        /// </summary>
        private EItem triggeritem;

        /// <summary>
        /// Installs trigger as the only archive trigger. Re-adding the current trigger is a no-op
        /// that returns true, and a different one first goes through RemoveTrigger. The watchdog is
        /// started if inactive, and its PropertyChanged drives Trigger_PropertyChanged.
        /// </summary>
        public bool AddTrigger(EItem trigger)
        {
            if (triggeritem != null)
            {
                if (trigger == triggeritem)
                    return true;
                else
                    RemoveTrigger(triggeritem);
            }

            // The watchdog must carry an ExpertAction, because the result of the cast is
            // dereferenced directly. When its archive choice is Watchdog, every item except the
            // trigger stops updating, leaving the trigger as the only source of archive events.
            if ((trigger.Watchdog.Actions.FirstOrDefault(a => a is ExpertAction) as ExpertAction).XMLArchive.Choice == CommonInterfaces.ArchiveChoice.Watchdog)
            {
                //Disable all item updates for the given trigger item, since we are only going to activate archiving upon an event in the trigger item.
                foreach (ISubscription sub in Subscriptions.Values)
                {
                    if (sub.Items.Contains(trigger)) //The subscription contains the item were looking for
                    {
                        // In the trigger's own subscription, only the other items are disabled;
                        // subscriptions that do not contain the trigger are switched off entirely.
                        sub.EnableItems(sub.Items.Where(i => i != trigger).ToList(), false);
                    }
                    else
                        //trigger wasn't in the sub
                        sub.Enable(false);
                }
            }


            // A handler is added on every call that gets this far.
            trigger.Watchdog.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Trigger_PropertyChanged);

            if (!trigger.Watchdog.Active)
                trigger.StartWatchdog();

            triggeritem = trigger;
            return true;
        }

        /// <summary>
        /// Returns true when no trigger is set or the given one was removed, and false when a
        /// different trigger is installed, which stays untouched.
        /// </summary>
        public bool RemoveTrigger(EItem trigger)
        {
            if (triggeritem == null)
                return true;
            else if (trigger != triggeritem)
                return false;

            // Disposing the watchdog ends its events, and the trigger slot becomes free for
            // AddTrigger.
            trigger.Watchdog.Dispose();
            triggeritem = null;

            return true;
        }

        /// <summary>
        /// Only XMLSubscription instances can be hooked. Any other type leaves mySub null, and the
        /// resulting exception goes to CheckException without a handler being added.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {

            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");

            XMLSubscription mySub = subscription as XMLSubscription;

            try
            {
                mySub.DataChanged += new DataChange(SubscriptionDataChanged);
            }
            catch (Exception uo)
            {
                CheckException(uo, false);
                return;
            }

            LogTrace.WriteInfo("Finished DataChanged event to the " + UserFriendlyName + " Server");

        }

        /// <summary>
        /// Adds nothing to the base handling; it exists only so AddDataChangedEvent and
        /// RemoveDataChangedEvent can bind this server's override.
        /// </summary>
        internal override void SubscriptionDataChanged(object sender, List<EItem> ChangedItems)
        {
            base.SubscriptionDataChanged(sender, ChangedItems);
        }

        /// <summary>
        /// Copies incoming values onto XMLItems, appends them to the document according to
        /// FileChoice, and saves under FileLock, followed by Move and ConvertXML. It returns true
        /// on success and false after marking every XMLItem failed. A missing document, or a polled
        /// item whose Tag is not an EVirtualItem, throws out of the method, because both happen
        /// before the try block.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            bool ret = false;

            // Before throwing NotConnected, the items are marked failed with quality 8, the same
            // values the catch block below sets.
            if (xmldocument == null)
            {
                foreach (ItemContainer itm in ItemValues.Where(o => o.Item is XMLItem))
                {
                    var myitem = itm.Item as XMLItem;

                    if (myitem.State != EItem.ItemState.Fail) myitem.State = EItem.ItemState.Fail;
                    if (myitem.Properties.Quality != 8u) myitem.Properties.Quality = 8u;
                }
                throw new ExpertException(ServerErrorCode.NotConnected);
            }


            List<XMLItem> validItems = new List<XMLItem>();

            // In polling mode, the containers only identify their virtual subscriptions. Every
            // virtual item in those subscriptions whose destination is this server gets written,
            // even one that was not in ItemValues.
            if (bPollValues)
            {
                List<VirtualSubscription> vsubs = new List<VirtualSubscription>();
                foreach (ItemContainer itm in ItemValues.Where(o => o.Item is XMLItem))
                {
                    // The Tag must be an EVirtualItem; the Contains check keeps each subscription
                    // once, so three items from the same subscription add one entry to vsubs.
                    VirtualSubscription vsub = (itm.Item.Tag as EVirtualItem).Subscription as VirtualSubscription;
                    if (!vsubs.Contains(vsub))
                        vsubs.Add(vsub);
                }

                bool foundval = false;
                foreach (VirtualSubscription vsub in vsubs)
                {
                    foreach (EVirtualItem vitem in vsub.Items)
                    {
                        // Each virtual item copies from InputItems[0] only; any further inputs are
                        // not consulted.
                        if (vitem.DestinationItem.Server == this)
                        {
                            XMLItem myitem = (vitem.DestinationItem as XMLItem);
                            myitem.Properties.Value = (vitem.InputItems[0] as EItem).Properties.Value;
                            myitem.Properties.SourceTimestamp = (vitem.InputItems[0] as EItem).Properties.SourceTimestamp;
                            myitem.Properties.Quality = (vitem.InputItems[0] as EItem).Properties.Quality;
                            validItems.Add(myitem);
                        }
                    }
                }
            }
            else
            {
                // Containers whose Item is not an XMLItem are skipped silently and never reported
                // as failed.
                foreach (ItemContainer cont in ItemValues.Where(o => o.Item is XMLItem))
                {
                    XMLItem validitem = (cont.Item as XMLItem);
                    validitem.Properties.Value = cont.Value;
                    validitem.Properties.SourceTimestamp = cont.SourceTimeStamp;
                    validitem.Properties.Quality = cont.Quality;
                    validItems.Add(validitem);
                }
            }

            // From here on, any exception, including one from a save or a bad cast, is caught,
            // marks the batch failed and makes Write return false.
            try
            {

                switch (this.FileChoice)
                {
                    

                    // Adds one Entry per item with the current value, then saves to a new
                    // timestamped file and rebuilds the document, so each file holds exactly one
                    // write.
                    case FileChoices.CreateNewEveryTime:

                        //compile the data into a single structure
                        foreach (XMLItem myItem in validItems)
                        {
                            #region SetupXMlElement

                            if (myItem.ItemElement == null) continue; //do not write an non-ble value!



                            // The outer Entry only wraps the inner one; adding entry.Elements()
                            // puts just the inner Entry, holding Value, Quality and TimeStamp,
                            // under the item element.
                            XElement entry = new XElement
                                                    (
                                                        XName.Get("Entry"),
                                                        new XElement("Entry", new XElement("Value", myItem.Properties.GetValueAsString()),
                                                                                new XElement("Quality", (uint)myItem.Properties.Quality),
                                                                                new XElement("TimeStamp", GetItemTime(myItem.Properties.SourceTimestamp)))
                                                    );

                            myItem.ItemElement.Add(entry.Elements());

                            #endregion
                        }

                        lock (FileLock)
                        {

                            // The name is directory + name + space + timestamp + " .xml", so
                            // "Line1" becomes "Line1 <time> .xml", and GetFileNameTime records
                            // this moment in _StartTime as a side effect.
                            xmldocument.Save(filepath + this.UserFriendlyName + " " + GetFileNameTime(DateTime.Now) + " .xml");


                        // The order matters: ConvertXML copies the document before
                        // ReInitializeDocument replaces it, so the transform sees the entries just
                        // written and not an empty document.
                        Move();
                        ConvertXML();

                            //reinitialize the document
                            ReInitializeDocument();
                        }

                        break;


                    // Each item's Value must be a List<ItemVQT>; every VQT becomes one Entry. Any
                    // other value makes the as-cast null, the foreach throws, and the write fails.
                    case FileChoices.AppendFile:


                        //compile the data into a single structure
                        foreach (XMLItem myItem in validItems)
                        {
                            // The document is never rebuilt in this mode, so entries accumulate
                            // and each save rewrites the whole growing history.
                            foreach (ItemVQT vqt in myItem.Properties.Value as List<ItemVQT>)
                            {
                                #region SetupXMlElement

                                if (myItem.ItemElement == null) continue; //do not write an non-ble value!

                                XElement entry = new XElement
                                                        (
                                                            XName.Get("Entry"),
                                                            new XElement("Entry", new XElement("Value", vqt.Value),
                                                                                    new XElement("Quality", (uint)vqt.Quality),
                                                                                    new XElement("TimeStamp", GetItemTime(vqt.SourceTimeStamp)))
                                                        );

                                myItem.ItemElement.Add(entry.Elements());

                                #endregion
                            }
                        }

                        lock (FileLock)
                        {

                            // This fixed name is also the file ConnectToServer loads at startup
                            // (from the move directory when one is set), so appending continues
                            // across restarts.
                            xmldocument.Save(filepath + this.UserFriendlyName + ".xml");


                        Move();
                        ConvertXML();
                        }


                        break;


                    // Builds entries the same way as CreateNewEveryTime, but saves to the fixed
                    // name and keeps the document, so entries accumulate the way they do in
                    // AppendFile.
                    case FileChoices.CreateNewSizeLimit:

                        //foreach item verify that it is valid first (no null etc) if its not valid we gets its value blank
                        foreach (XMLItem myItem in validItems)
                        {
                            #region SetupXMlElement

                            if (myItem.ItemElement == null) continue; //do not write an non-ble value!



                            XElement entry = new XElement
                                                    (
                                                        XName.Get("Entry"),
                                                        new XElement("Entry", new XElement("Value", myItem.Properties.GetValueAsString()),
                                                                                new XElement("Quality", (uint)myItem.Properties.Quality),
                                                                                new XElement("TimeStamp", GetItemTime(myItem.Properties.SourceTimestamp)))
                                                    );

                            myItem.ItemElement.Add(entry.Elements());

                            #endregion
                        }

                        lock (FileLock)
                        {

                            xmldocument.Save(filepath + this.UserFriendlyName + ".xml");


                        Move();
                        ConvertXML();
                        }


                        break;

                    // Without grouping, this mode adds the same per-item Entry elements as the
                    // modes above. With grouping, each branch gets an IntervalData element per
                    // write. Either way, the save goes to the file for the current filepathtime
                    // period.
                    case FileChoices.CreateNewTimeLimit:

                        if (bGroupingConfiguration == false)
                        {
                            //foreach item verify that it is valid first (no null etc) if its not valid we gets its value blank
                            foreach (XMLItem myItem in validItems)
                            {
                                #region SetupXMlElement

                                if (myItem.ItemElement == null) continue; //do not write an non-ble value!

                                XElement entry = new XElement
                                                        (
                                                            XName.Get("Entry"),
                                                            new XElement("Entry", new XElement("Value", myItem.Properties.GetValueAsString()),
                                                                                    new XElement("Quality", (uint)myItem.Properties.Quality),
                                                                                    new XElement("TimeStamp", GetItemTime(myItem.Properties.SourceTimestamp)))
                                                        );

                                myItem.ItemElement.Add(entry.Elements());

                                #endregion
                            }
                        }
                        else
                        {
                            #region grouping setup

                            
                            // Groups are keyed by the branch's UserFriendlyName, so two branches
                            // with the same name merge, and the group is written to the first
                            // item's branch.
                            Dictionary<string, List<XMLItem>> groupedItems = new Dictionary<string, List<XMLItem>>();

                            //Grouping all of the items with their corresponding branches
                            foreach (XMLItem item in validItems)
                            {
                                if (groupedItems.ContainsKey(item.GroupBranch.UserFriendlyName))
                                {
                                    groupedItems[item.GroupBranch.UserFriendlyName].Add(item);
                                }
                                else
                                {
                                    groupedItems.Add(item.GroupBranch.UserFriendlyName, new List<XMLItem>() { item });
                                }
                            }

                            //going through the grouped items and adding them all into a single structure
                            foreach (KeyValuePair<string, List<XMLItem>> group in groupedItems)
                            {
                                //setup the branch
                                XMLBranch myBranch = group.Value[0].GroupBranch;

                                // The interval bounds come from the first item's virtual item
                                // only: its _timeIntervalStart and its SourceTimestamp.
                                XElement element =  new XElement("IntervalData");

                                // A default start time is only logged; the element is still
                                // written with that value.
                                if ((group.Value[0].Tag as EVirtualItem)._timeIntervalStart == default(DateTime))
                                    LogTrace.WriteError("17052401 - The time should not be this time " + default(DateTime).ToString());

                                element.Add(new XElement("timeIntervalStart", GetItemTime((group.Value[0].Tag as EVirtualItem)._timeIntervalStart)));
                                element.Add(new XElement("timeIntervalEnd", GetItemTime((group.Value[0].Tag as EVirtualItem).Properties.SourceTimestamp)));

                                foreach (XMLItem item in group.Value)
                                {
                                    // Each item becomes a child named after its UserFriendlyName,
                                    // so the name must be a valid XML name or XElement throws. An
                                    // empty value is written as "null": "" gives
                                    // <Temp>null</Temp>, and "3.2" gives <Temp>3.2</Temp>.
                                    if (item.Properties.GetValueAsString() == "")
                                        element.Add(new XElement(item.UserFriendlyName, "null"));
                                    else
                                        element.Add(new XElement(item.UserFriendlyName, item.Properties.GetValueAsString()));
                                }

                                myBranch.GroupElement.Add(element);


                            }
                            #endregion
                        }

                        lock (FileLock)
                        {

                            // Every write in the same period overwrites this same file, and unlike
                            // CreateNewEveryTime there is no space before ".xml".
                            xmldocument.Save(filepath + this.UserFriendlyName + " " + filepathtime + ".xml");


                        Move();
                        ConvertXML();
                        }

                        break;
                    default:
                        // Any enum value without a case ends up in the catch below, so Write
                        // returns false instead of throwing.
                        throw new NotImplementedException(FileChoice.ToString() + " filechoice has not yet been implemented!" + Environment.StackTrace);
                }

                ret = true;
            }
            catch (Exception e)
            {


                // Every XMLItem in the request is marked failed, including items that may already
                // have been added to the document before the error.
                foreach (ItemContainer itm in ItemValues.Where(o => o.Item is XMLItem))
                {
                    var myitem = itm.Item as XMLItem;

                    if (myitem.State != EItem.ItemState.Fail) myitem.State = EItem.ItemState.Fail;
                    if (myitem.Properties.Quality != 8u) myitem.Properties.Quality = 8u;
                }
                LogTrace.WriteError("15013001 - There was an error trying to write to a xml file. Exception: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Forces every subscription to push an update for the trigger item; each subscription must
        /// be an XMLSubscription, and the result is true whenever no exception escapes.
        /// </summary>
        public bool TriggerArchive()
        {
            foreach (ISubscription subscript in Subscriptions.Values)
            {
                (subscript as XMLSubscription).ForceUpdate(triggeritem);
            }
            return true;
        }

        /// <summary>
        /// Resets every item or branch element, then builds a fresh root and re-attaches those
        /// elements, giving an empty document with the same structure. NewDay and
        /// CreateNewEveryTime call it after saving, and ConnectToServer calls it when no archive
        /// file exists.
        /// </summary>
        public void ReInitializeDocument()
        {
            // Grouping mode tracks only _GroupedBranches; otherwise every XMLItem of every
            // subscription is reset.
            if (bGroupingConfiguration)
            {
                foreach (XMLBranch branch in _GroupedBranches)
                    branch.ReinitializeElement();
            }
            else
            {
                foreach (ISubscription sub in this.Subscriptions.Values)
                {
                    foreach (XMLItem myitem in sub.Items.Where(i => i is XMLItem))
                        myitem.ReinitializeElement();
                }
            }


            lock (FileLock)
            {
                if (bGroupingConfiguration)
                {
                    // The startTime value comes from _StartTime, so after NewDay or
                    // CreateNewEveryTime it equals the time in the file name just computed.
                    xmldocument = new XDocument(new XElement("TurbineRTSet", new XElement("ISOID", "Sample Site"), new XElement("startTime", GetRootNodeTime())));
                }
                else
                {
                    // The root's text records the per-file setting; the constructor and
                    // UpdateSettings force OneItemPerFile to false, so it reads
                    // "MultipleItemsPerFile".
                    xmldocument = new XDocument(new XElement("Setup", (OneItemPerFile) ? "OneItemPerFile" : "MultipleItemsPerFile"));
                }



                // An item that belongs to two subscriptions has its element added twice.
                if (bGroupingConfiguration)
                {
                    foreach (XMLBranch branch in _GroupedBranches)
                        xmldocument.Root.Add(branch.GroupElement);
                }
                else
                {
                    foreach (ISubscription sub in this.Subscriptions.Values)
                    {
                        foreach (XMLItem myitem in sub.Items.Where(i => i is XMLItem))
                            xmldocument.Root.Add(myitem.ItemElement);
                    }
                }
            }
           
        }

        /// <summary>
        /// Applies a new name, directories, stylesheet, file choice and time flags, normalized as
        /// in the constructor. The name and directories change before the stylesheet loads, so a
        /// failing load leaves them updated while rethrowing.
        /// </summary>
        public bool UpdateSettings(string Name, int updaterate, FileChoices userFileChoice, bool _poll, bool _deviceread, bool FileTimeLocal, bool rootnodetimelocal, bool itemnodetimeLocal, string MoveFilePath, string TransformTo, string Transformfrom)
        {
            this.UserFriendlyName = Name;
            if (MoveFilePath != null && MoveFilePath.Trim() != "")
            {
                if (MoveFilePath[MoveFilePath.Length - 1] != '\\') MoveFilePath += "\\";
                movefilepath = MoveFilePath;
            }
            else
                movefilepath = null;

            if (TransformTo != null && TransformTo.Trim() != "")
            {
                if (TransformTo[TransformTo.Length - 1] != '\\') TransformTo += "\\";
                transformedto = TransformTo;
            }
            else
                transformedto = null;

            // With an empty path, the previous stylesheet stays loaded and transferfrom keeps its
            // old value.
            if (Transformfrom != null && Transformfrom.Trim() != "")
            {
                transferfrom = Transformfrom;
                try
                {
                    xslt.Load(Transformfrom);
                }
                catch (Exception p)
                {
                    throw p;
                }
            }
   
            FileChoice = userFileChoice;
            // As in the constructor, this takes effect in the next ReInitializeDocument root.
            OneItemPerFile = false;

            FileNameTimeLocal = FileTimeLocal;
            RootTimeLocal = rootnodetimelocal;
            ItemTimeLocal = itemnodetimeLocal;

            return true;
        }
    


        #endregion

        #region Serialization Methods



        /// <summary>
        /// Before serialization, Pointer is cleared and Tag is moved to tagholder, so neither is
        /// written to the stream.
        /// </summary>
        [OnSerializing]
        private void CleanObject(StreamingContext context)
        {
            Pointer = null;
            tagholder = Tag;
            Tag = null;
        }

        /// <summary>
        /// After serialization, Pointer is set to the current document (as ConnectToServer does)
        /// and Tag is restored from the stash.
        /// </summary>
        [OnSerialized]
        private void RestoreObject(StreamingContext context)
        {
            Pointer = xmldocument;
            Tag = tagholder;

        }
       
        #endregion

        /// <summary>
        /// This method is used to establish a connection with the xml document, and also to establish a timer for the generation of new xml
        /// documents, after specific time intervals.
        /// </summary>
        private void ConnectToServer()
        {
            // The order matters: the output directory and filepath must exist before any load or
            // save. The time-limit timer starts, and filepathtime is set, before
            // ReInitializeDocument builds a root whose startTime depends on _StartTime. Any
            // failure disconnects, queues a warning, marks the server failed and rethrows.
            xmldocument = new XDocument();
            base.BState = BaseState.Waiting;

            // The output directory sits under the process's current working directory, so a
            // different working directory yields a different archive location.
            string workingdirectory = System.IO.Directory.GetCurrentDirectory();

            string path = Path.Combine(workingdirectory, "Expert XML Files");

            Directory.CreateDirectory(path);
            // GetFullPath resolves the same relative folder against the current directory, and the
            // backslash lets file names be concatenated.
            filepath = Path.GetFullPath("Expert XML Files") + "\\";

            lock (FileLock)
            {

            this.Pointer = xmldocument;
            }

            #region Connection On XML File
            try
            {
                LogTrace.WriteInfo("Load XML file.Open()");

                String temppath;
                // When files are moved away after each save, the existing archive is looked for in
                // the move directory.
                if (movefilepath != null) temppath = movefilepath; else temppath = filepath;


                if (this.FileChoice == FileChoices.CreateNewTimeLimit)
                {
                    LogTrace.WriteInfo("17050311 - Starting the wait in Done connect");

                    // WaitToStart blocks this thread, and with it the caller of Connect, until the
                    // clock aligns.
                    if (this.bAggregate)
                        WaitToStart(this.iAggregateUpdateRate);

                    LogTrace.WriteInfo("17050311 - Done the wait in Done connect");

                    // One minute, 60,000 ms; MinuteTimer checks for midnight on each of these
                    // ticks.
                    iDaytimeinMilliseconds = (int)new TimeSpan(0, 0, 1, 0).TotalMilliseconds;
                    // This also sets _StartTime, so the root startTime built by
                    // ReInitializeDocument below matches the first file's name.
                    filepathtime = GetFileNameTime(DateTime.Now);
                    // The timer has a due time and no period, so it fires once unless MinuteTimer
                    // re-arms it.
                    _FileNameTimer = new Timer(MinuteTimer, this, iDaytimeinMilliseconds, Timeout.Infinite);
                }

                // A loaded file replaces the document as-is, without a rebuilt root; only a
                // missing file leads to a fresh structure.
                if (File.Exists(temppath + this.UserFriendlyName + ".xml"))
                    xmldocument = XDocument.Load(temppath + this.UserFriendlyName + ".xml");
                else
                    ReInitializeDocument();


                // DoneConnect marks the server asynchronous and connected.
                DoneConnect();
            }
            catch (Exception e)
            {
                // Disconnect also nulls the document, so CheckServerStatus reports failed after
                // this path.
                Disconnect();
                Connected = false; //no connection to the xml document

                ResourceInfo nsg = new ResourceInfo(this.UserFriendlyName, this.Computer.UserFriendlyName);

                nsg.Source = GetType().Name;
                nsg.Description = "There was a problem connecting to the database. Exception: " + e.Message;
                nsg.ErrorCode = (uint)Marshal.GetHRForException(e);
                nsg.MessageLevel = Resources.ResourceInfo.Level.Warning;
                ResourceInfo.EnqueueIfUnique(nsg);

                //toggle server connected status in database to off
                BState = BaseState.Fail;
                throw e;
            }
            #endregion

       
            
        }

        /// <summary>
        /// Finishes a connection: re-subscribes existing subscriptions, queues a "Connected"
        /// message, clears the failure state, starts monitoring when AutoMonitorServer is set, and
        /// marks the server asynchronous.
        /// </summary>
        private void DoneConnect()
        {
            #region Subscription Handling

            // If the server already has some items subscribed to it, we should resubscribe now.
            if (Subscriptions.Count > 0)
                ReSubscribeItems();

            #endregion

            #region Final resource setup here

            ResourceInfo oResInfo = new ResourceInfo(this.UserFriendlyName, "N/A");
            oResInfo.Source = this.GetType().Name;
            oResInfo.Description = "Connected to " + this.UserFriendlyName + " database";
            oResInfo.ErrorCode = 0x80000007;
            oResInfo.MessageLevel = Resources.ResourceInfo.Level.Information;
            ResourceInfo.EnqueueIfUnique(oResInfo);

            //toggle server connected status in database to on
            this.BState = BaseState.None;

            // StartMonitoring does nothing here and always returns true.
            if (AutoMonitorServer)
                StartMonitoring();

            #endregion


            // The asynchronous state is what makes SubscribeToItems mark items Asynchronous and
            // refresh the subscription.
            _State = ServerState.Asynchronous;
            Connected = true; //well sinceits an xml doc we are always connected
        }

        //this is a thread that waits until a given time happens
        private void WaitToStart(int iAggregateUpdateRate)
        {
            // Polls every 100 ms until the clock aligns with the rate. A whole number of minutes,
            // such as 300000 (5), waits for a minute divisible by 5 at second 0. Any other rate
            // uses seconds: 15000 waits for a second divisible by 15, and 90000 (90) matches only
            // at second 0. The rate must be positive, since 0 makes s % 0.0 NaN.
            double dseconds = iAggregateUpdateRate / 1000.0;
            double dminutes = iAggregateUpdateRate / 60000.0;

            // "% 1 == 0" tests for a whole number of minutes, so 120000 gives 2 (true) and 90000
            // gives 1.5 (false).
            bool bminutes = (dminutes > 0 && dminutes % (1) == 0);

            LogTrace.WriteInfo("17051501 - Waiting to Start the archive. iAggregateUpdateRate: " + iAggregateUpdateRate + ". dseconds: " + dseconds + ". dminutes: " + dminutes + ". Looking for minutes: " + bminutes);
            bool bDontstart = true;

            do
            {
                if (bminutes)
                {
                    int m = DateTime.Now.Minute;
                    // Second 0 lasts a full second, so 100 ms polling cannot miss it.
                    if (m % dminutes == 0 && DateTime.Now.Second == 0)
                        bDontstart = false;
                }
                else
                {
                    int s = DateTime.Now.Second;
                    if (s % dseconds == 0)
                        bDontstart = false;
                }
                // The sleep also runs after the match is found, so the wait ends up to 100 ms past
                // the aligned moment.
                Thread.Sleep(100);
            }
            while (bDontstart);
                
        }

        /// <summary>
        /// Runs on a thread-pool thread about once a minute. At 00:00 it starts NewDay on a
        /// background thread, then re-arms the timer for the remainder of the minute, so the ticks
        /// track elapsed time rather than wall-clock minutes.
        /// </summary>
        private void MinuteTimer(Object oResource)
        {
            DateTime start = DateTime.Now;
            // Hour 0 is always "AM", so the third test adds no further condition. A midnight
            // rollover needs one tick to land inside the 00:00 minute.
            if (DateTime.Now.Hour == 0 && DateTime.Now.Minute == 0 && DateTime.Now.ToString("tt", CultureInfo.InvariantCulture) == "AM")
            {
                Thread NewTime = new Thread(() => this.NewDay());
                NewTime.IsBackground = true;
                NewTime.Start();
            }
            //Get ms from time now and time started, then time minus that is the time to wait 
            TimeSpan diff = (DateTime.Now - start);
            // The time spent in this callback is subtracted, so a callback that took 50 ms re-arms
            // for 59,950 ms.
            int wait = (int)(iDaytimeinMilliseconds - diff.TotalMilliseconds);
            bool toolong = false;
            // A negative wait gets whole minutes added until it is non-negative: -10 ms becomes
            // 59,990 ms.
            do
            {
                if (wait < 0)
                {
                    toolong = true;
                    wait += iDaytimeinMilliseconds;
                }
                else toolong = false;
            } while (toolong);
            // The null check only guards against the timer field being unset; once set, every tick
            // re-arms it.
            _FileNameTimer?.Change(wait, Timeout.Infinite);
        }

        /// <summary>
        /// Counts midnights, and on the iTimeLimit-th one closes the current period under FileLock.
        /// It adds stopTime after startTime, saves under the old filepathtime name, switches
        /// filepathtime to the new minute, and rebuilds the document.
        /// </summary>
        private void NewDay()
        {
            iTotalDays++;
            // Only this thread changes the counter; the FileLock below protects only the document
            // work.
            if (iTotalDays == this.iTimeLimit)
            {
                //reinitialize the document and create a new document
                iTotalDays = 0;

                lock (FileLock)
                {
                    DateTime currenttimenow = DateTime.Now;
                    // Seconds and milliseconds are dropped, so a tick at 00:00:03.7 stamps the new
                    // file 00:00:00.
                    DateTime currenttime = new DateTime(currenttimenow.Year, currenttimenow.Month, currenttimenow.Day, currenttimenow.Hour, currenttimenow.Minute, 0);
                    string timeStamp = GetFileNameTime(currenttime);

                    // Expects the grouping root built by ReInitializeDocument, which has a
                    // startTime child. A document without one, such as the "Setup" root, makes
                    // root null, and no stopTime is added.
                    XElement root = xmldocument.Root.Element("startTime");
                    root?.AddAfterSelf(new XElement("stopTime", timeStamp));

                    //save current document
                    xmldocument.Save(filepath + this.UserFriendlyName + " " + filepathtime + ".xml");

                    // GetFileNameTime already set _StartTime to the same truncated time, so the
                    // rebuilt root's startTime equals the new file's name time.
                    filepathtime = timeStamp;

                    // This save is not followed by Move or ConvertXML, unlike the saves in Write.
                    this.ReInitializeDocument();
                }
            }
        }

        private void Monitor()
        {
        }

        /// <summary>
        /// Starts at most one background move pass, and only when a move directory is configured.
        /// </summary>
        private void Move()
        {
            if (!bMovingFile)
            {
                if (movefilepath != null && movefilepath != "")
                {
                    bMovingFile = true;
                    Thread movefile = new Thread(() => MoveFile());
                    movefile.IsBackground = true;
                    movefile.Start();
                }
            }
        }

        /// <summary>
        /// Moves every file under filepath, subdirectories included, to the matching path under
        /// movefilepath. An existing destination file is deleted first, so the moved file replaces
        /// it; each file's failure is logged and the loop goes on.
        /// </summary>
        private void MoveFile()
        {
                string source_dir = filepath;
                string destination_dir = movefilepath;

                string dest_file = "";

                foreach (string file in Directory.GetFiles(source_dir, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // The destination is built by swapping the directory prefix: with filepath
                        // "C:\app\Expert XML Files\" and move path "D:\Archive\", ".\Line1.xml"
                        // lands at "D:\Archive\Line1.xml". A destination subdirectory must already
                        // exist.
                        dest_file = file.Replace(source_dir, destination_dir);
                    if (File.Exists(dest_file))
                        File.Delete(dest_file);
                        File.Move(file, dest_file);
                }
                    catch (Exception v)
                    {
                        LogTrace.WriteError("There was an error moving the xml file. Exception: " + v.Message);
                    }
               }

            // Cleared after the whole pass, and also after a pass in which every file failed, so
            // the next Move can start again.
            bMovingFile = false;
        }

            private void ConvertXML()
            {
            // The transform runs on a background thread on a copy taken here, under the caller's
            // lock, so later changes or a replaced document do not reach it.
            if (transformedto != null && transformedto != "")
            {
                // Write calls this while holding FileLock, and Disconnect nulls the document only
                // under that lock, so this copies the document that was just saved.
                XDocument copy = new XDocument(xmldocument);
                Thread orthdfy = new Thread(() => ConvertToXSLT(copy));
                orthdfy.IsBackground = true;
                orthdfy.Start();
            }
        }

        /// <summary>
        /// Runs on a background thread: it transforms the snapshot with the loaded stylesheet into
        /// a new document and saves that to the transform directory under a timestamped name.
        /// Errors are only logged.
        /// </summary>
        private void ConvertToXSLT(XDocument source)
        {
            try
            {
                XDocument doc = new XDocument();

                using (XmlWriter writer = doc.CreateWriter())
                {
                    // Transform the file.
                    xslt.Transform(source.CreateReader(), writer);
                }

                // GetFileNameTime also overwrites _StartTime from this thread. The name has
                // one-second resolution, so two transforms in the same second save to the same
                // file, and the later one replaces the earlier.
                doc.Save(transformedto + this.UserFriendlyName + " " + GetFileNameTime(DateTime.Now) + " .xml");

            }
            catch(Exception e)
            {
                LogTrace.WriteError("Caught Exception trying to convert XML to XSLT. Exception: " + e.Message);
            }
        }

        private void Trigger_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            System.Console.WriteLine("Xml Server trigger fired! " + e.PropertyName);

            // Only "Archive" causes an action; "StopArchive" is only logged, and other property
            // names are ignored.
            switch (e.PropertyName)
            {
                case "Archive":
                    System.Console.WriteLine("Xml Server trigger ARCHIVE fired!");
                    this.TriggerArchive();
                    break;

                case "StopArchive":
                    System.Console.WriteLine("Xml Server trigger STOPARCHIVE fired!");
                    break;
            }
        }


        #region time Offset
        private String GetUTCTime(DateTime time)
        {
            DateTime UtcTime = localZone.ToUniversalTime(time);
            // Produces "yyyy-MM-ddTHH:mm:ss" with no fraction and no zone suffix; D2 pads month,
            // day and time fields, so 2:07:09 becomes "T02:07:09", while the year is printed
            // unpadded.
            return UtcTime.Year.ToString() + "-" + UtcTime.Month.ToString("D2") + "-" + UtcTime.Day.ToString("D2")
                + "T" + UtcTime.Hour.ToString("D2") + ":" + UtcTime.Minute.ToString("D2") + ":" + UtcTime.Second.ToString("D2");
        }

        /// <summary>
        /// The local branch prints the value as given, with no conversion, so a value that is
        /// already UTC is written unchanged.
        /// </summary>
        private String GetItemTime(DateTime time)
        {
            // The same layout as GetUTCTime, with colons between time fields, so local and UTC
            // stamps differ only in their value.
            if (this.ItemTimeLocal)
            {
                return time.Year.ToString() + "-" + time.Month.ToString("D2") + "-" + time.Day.ToString("D2") +
        "T" + time.Hour.ToString("D2") + ":" + time.Minute.ToString("D2") + ":" + time.Second.ToString("D2");
        }
            else
                return GetUTCTime(time);
        }

        /// <summary>
        /// Uses _StartTime, the last time passed to GetFileNameTime; until that has run,
        /// default(DateTime) is printed.
        /// </summary>
        private String GetRootNodeTime()
        {
            DateTime time = _StartTime; //apparently we want the FILENAME time to be applied to the start time also...

            if (this.RootTimeLocal)
            {
                return time.Year.ToString() + "-" + time.Month.ToString("D2") + "-" + time.Day.ToString("D2") +
        "T" + time.Hour.ToString("D2") + ":" + time.Minute.ToString("D2") + ":" + time.Second.ToString("D2");
            }
            else
                return GetUTCTime(time);
        }


        /// <summary>
        /// Like the item format but with hyphens between the time fields, so 14:05:09 becomes
        /// "T14-05-09", which keeps the name usable as a Windows file name.
        /// </summary>
        private String GetFileNameTime(DateTime time)
        {
            _StartTime = time; //why not store the final time as the filename time? should be the same... thats what apparently they want
            if (this.FileNameTimeLocal)
            {
                return time.Year.ToString() + "-" + time.Month.ToString("D2") + "-" + time.Day.ToString("D2") +
        "T" + time.Hour.ToString("D2") + "-" + time.Minute.ToString("D2") + "-" + time.Second.ToString("D2");
            }
            else
            {
                DateTime UtcTime = localZone.ToUniversalTime(time);
                return UtcTime.Year.ToString() + "-" + UtcTime.Month.ToString("D2") + "-" + UtcTime.Day.ToString("D2")
                     + "T" + UtcTime.Hour.ToString("D2") + "-" + UtcTime.Minute.ToString("D2") + "-" + UtcTime.Second.ToString("D2");
            }
        }
        #endregion

        /// <summary>
        /// Finds the Item element whose Name, ComputerName, OpcServerProgID and OpcServerName
        /// attributes equal the item's alias, computer name, ProgID and server description,
        /// returning the first match or null.
        /// </summary>
        internal System.Xml.Linq.XElement CheckForItem(XMLItem item)
        {
            XElement foundelm = null;

            List<XElement> elements = new List<XElement>();
            lock(FileLock)
            {
                // Descendants searches every depth, unlike Browse, which looks only one level
                // below the root's children; the list is a snapshot taken under the lock.
                elements = xmldocument.Descendants(XName.Get("Item")).ToList();
            }

            foreach (XElement element in elements)
            {
                if (element.NodeType == XmlNodeType.Element)
                {
                    // Items without attributes are skipped, but an Item that lacks any one of the
                    // four names throws below, and the catch returns null at once, even if a later
                    // element would have matched.
                    if (element.HasAttributes)
                    {
                        string myItemName;
                        string myItemComputer;
                        string myItemProgID;
                        string myItemURL = "";
                        try
                        {
                            myItemName = element.Attribute(XName.Get("Name")).Value;
                            myItemComputer = element.Attribute(XName.Get("ComputerName")).Value;
                            myItemProgID = element.Attribute(XName.Get("OpcServerProgID")).Value;
                            myItemURL = element.Attribute(XName.Get("OpcServerName")).Value;
                            if ((myItemName == item.Alias) && (myItemComputer == item.Server.Computer.UserFriendlyName) && (myItemProgID == item.Server.ProgID) && (myItemURL == item.Server.Description))
                            {                         
                                return element;

                            }
                        }
                        catch
                        {
                            //Could not get an attribute value form the element
                            return null;
                        }

                    }
                }
            }
            return foundelm;
        }

        /// <summary>
        /// Maps Write's result to the interface: an empty list means nothing failed, and false
        /// returns every requested item as failed. A NotConnected exception from Write still
        /// propagates.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            return Write(itemstowrite) ? new List<ItemContainer>() : itemstowrite;
        }

        public override bool CheckForDisconnection(uint errorcode)
        {
            throw new NotImplementedException();
        }
    }
}
