/*
 * Models one data point that belongs to a server, and possibly a branch, and serves as the base
 * for the concrete item kinds. It holds the item's current properties, a queue of buffered values
 * sized from those properties, a maximum-age rule and a watchdog of triggers and actions. Reading
 * is left to subclasses, while writes and removals go through the owning server with the item
 * wrapped in a one-element list. Changes to quality, update rate and state are raised as
 * notifications, and a state change also makes an active watchdog re-check. Watchdog events come
 * back into one handler that writes values, reconnects the server, drives CSV archive work or
 * queues status messages, and the item can describe itself as quoted CSV text or as a CsvFile
 * record, column by column.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using Debugging;

using static Resources.InterProcess.Excelxml;

using Resources.Extensions;

namespace Resources
{
    /// <summary>
    /// Serializable allows binary serialization of the item; the fields tagged NonSerialized (the
    /// current value and the buffered queue) are not written and come back null after
    /// deserializing, so code that reads them after a reload has to expect null.
    /// </summary>
    [Serializable]
    public abstract class EItem : Resource
    {
        #region inner classes
        /// <summary>
        /// Holds a maximum-age rule: when Set is true and more than MaxAge has passed since
        /// LastUpdate, CheckForExpiredTime reports the value as stale. With the defaults (Set
        /// false, MaxAge TimeSpan.MaxValue) it never expires.
        /// </summary>
        [Serializable]
        public class MaxAgeSet
        {
            private bool m_set = false;
            public bool Set
            {
                get { return m_set; }
                set { m_set = value; }
            }
            /// <summary>
            /// MaxValue as the default keeps the comparison in CheckForExpiredTime false even if
            /// Set is turned on before a real span is given, since no elapsed time can exceed it.
            /// </summary>
            private TimeSpan m_maxage = TimeSpan.MaxValue;
            public TimeSpan MaxAge
            {
                get { return m_maxage; }
                private set { m_maxage = value; }
            }
            /// <summary>
            /// Starts at construction time, so a freshly built rule measures age from when the rule
            /// object was made.
            /// </summary>
            private DateTime m_lastupdate = DateTime.Now;
            public DateTime LastUpdate
            {
                get { return m_lastupdate; }
                private set { m_lastupdate = value; }
            }
            public MaxAgeSet() { }
            public MaxAgeSet(bool set, TimeSpan maxage)
            {
                m_set = set;
                m_maxage = maxage;
            }
            /// <summary>
            /// Copies only the flag and the span; LastUpdate is not copied and takes the copy's
            /// creation time, which restarts the age clock for the new rule.
            /// </summary>
            public MaxAgeSet(MaxAgeSet maxage) : this(maxage.Set, maxage.m_maxage) { }
            /// <summary>
            /// Called by SetProperties on each accepted update to restart the age measurement from
            /// that moment.
            /// </summary>
            public void NewUpdateReceived(DateTime updatetime) { m_lastupdate = updatetime; }
            /// <summary>
            /// Example: LastUpdate 10:00:00 and MaxAge 5 minutes; at 10:05:01 the difference is
            /// 5:01 and the result is true, while at exactly 10:05:00 it is false because the test
            /// is strictly greater. With Set false the result is false whatever the age.
            /// </summary>
            public bool CheckForExpiredTime(DateTime currenttime)
            {
                TimeSpan diff = currenttime.Subtract(m_lastupdate);
                if (diff > m_maxage && Set)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// The numbers are explicit and not contiguous, so each state keeps a fixed integer value
        /// wherever states are cast to or from integers.
        /// </summary>
        public enum ItemState
        {
            Synchronous = 0,
            Asynchronous = 1,
            ManualPoll = 2,
            Disconnected = 3,
            Fail = 13,
            Waiting = 14,
        }

        /// <summary>
        /// The data type of an item whose type the server has not told yet.
        /// </summary>
        public class UnknownType { }

        /// <summary>
        /// The data type of an item whose server gave no answer when asked for it.
        /// </summary>
        public class NoReply { }
        #endregion
        /// <summary>
        /// SetMaxAge replaces this object as a whole when a set rule arrives, so anyone holding an
        /// earlier reference keeps seeing the old rule.
        /// </summary>
        MaxAgeSet m_MaxAge = new MaxAgeSet();
        public MaxAgeSet MaxAge { get { return m_MaxAge; } private set { m_MaxAge = value; } }

        [NonSerialized]
        private ItemVQT m_value;
        /// <summary>
        /// Created in the constructor with its capacity taken from the properties' BufferSize, not
        /// from the BufferSize property of this class.
        /// </summary>
        [NonSerialized]
        private CommonInterfaces.SafeQueue<ItemVQT> m_bufferedvalues = null;
        public string oLastValue = null;
        
        /// <summary>
        /// Non-null after construction: the constructor either builds it from the argument or
        /// creates a default one, and the Properties setter relies on that to compare old and new
        /// status code and update rate.
        /// </summary>
        private ItemProperties m_Properties;
        public CommonInterfaces.SafeQueue<ItemVQT> BufferedValues { get { return m_bufferedvalues; } set { m_bufferedvalues = value; } }

        public abstract ItemProperties Read();

        /// <summary>
        /// Writes one value, with good quality and the current time, through the item's server.
        /// </summary>
        public virtual ItemProperties Write(object value)
        {
            // The returned properties are the item's own object as it stands after WriteItems
            // returns; nothing here updates it from the written value.
            Server.WriteItems(new List<ItemContainer>() { new ItemContainer(this, value, 0xC0u, DateTime.Now) });
            return Properties;
        }

        /// <summary>
        /// Removes the item from its server's subscription; the returned properties carry the result.
        /// </summary>
        public virtual ItemProperties Remove()
        {
            // ResultID is reset only after the unsubscribe call returns, so an exception from the
            // server leaves the previous result in place.
            Server.UnSubscribeToItems(new List<EItem>() { this }, true);
            Properties.ResultID = 0;
            return Properties;
        }

        /// <summary>
        /// Starts as an empty WatchDog from the constructor; CreateWatchdog and ReInitializeTrigger
        /// replace it with one built from triggers and actions.
        /// </summary>
        public WatchDog Watchdog { get; protected set; }

        /// <summary>
        /// Defaults to true; in this class it is read for the EnableOnAdd CSV column and record
        /// field.
        /// </summary>
        public virtual bool EnableOnAdd { get; set; } = true;

        /// <summary>
        /// Defaults to 0 and is separate from Properties.BufferSize, which is the value that sizes
        /// BufferedValues.
        /// </summary>
        public uint BufferSize { get; set; } = 0;

        public virtual bool _Active { get; internal set; }
        /// <summary>
        /// The setter assigns only when the value differs and raises no change notification.
        /// </summary>
        public virtual bool Active
        {
            get { return _Active; }
            internal set
            {
                if (_Active != value)
                {
                    _Active = value;
                }
            }
        }
        /// <summary>
        /// Writing _State directly skips the ItemState notification and the watchdog check that go
        /// with the State setter.
        /// </summary>
        protected ItemState _State = ItemState.Disconnected;

        public virtual bool Enabled { get; internal set; }

        /// <summary>
        /// Null until the item is subscribed; ShallowCopy, DeepCopy and Clone reset it to null, and
        /// GetSubscriptionIdentifier falls back to this item while it is null.
        /// </summary>
        public ISubscription Subscription { get; internal set; }

        /// <summary>
        /// The setter compares the incoming object's status code and update rate with the current
        /// ones before replacing it, then raises Quality (sender this) and DefaultUpdateRate
        /// (sender the new update rate, not the item) for each that differs. Example: status
        /// unchanged and rate going from 1000 to 500 raises only DefaultUpdateRate. A null value
        /// throws on the first comparison.
        /// </summary>
        public virtual ItemProperties Properties
        {
            get { return m_Properties; }
            internal set
            {
                bool bIndicateQualityChange = false;
                bool bIndicateUpdateRateChange = false;

                if (m_Properties.StatusCode.Code != value.StatusCode.Code)
                    bIndicateQualityChange = true;

                if (m_Properties.UpdateRate != value.UpdateRate)
                    bIndicateUpdateRateChange = true;

                m_Properties = value;

                if (bIndicateQualityChange) OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Quality"));
                if (bIndicateUpdateRateChange) OnPropertyChanged(value.UpdateRate, new System.ComponentModel.PropertyChangedEventArgs("DefaultUpdateRate"));
            }
        }
        
        public EServer Server { get; set; }

        /// <summary>
        /// The item that stands for this one in its subscription: the subscription holds one
        /// item per identifier, and copies of it are known by that item.
        /// </summary>
        public EItem GetSubscriptionIdentifier()
        {
            string identifier = Resources.Extensions.Extensions.GetItemIdentifier(this);
            // Items is copied with ToList before searching; a reference match or an identifier
            // match both count, and with no subscription, no item list or no match the item stands
            // for itself.
            return Subscription?.Items?.ToList().FirstOrDefault(i => i == this || Resources.Extensions.Extensions.GetItemIdentifier(i) == identifier) ?? this;
        }
        public Resource Branch { get; set; }

        public EItem(Resource parent, ItemProperties properties)
        {
            this.Parent = parent;
            {
                // Server and Branch come from the parent's kind: an item parent lends its server
                // and itself becomes the branch, a branch parent gives both, and a server parent
                // gives the server with no branch; any other parent leaves both unset.
                if (this.Parent is EItem)
                {
                    this.Branch = this.Parent;
                    this.Server = (this.Parent as EItem).Server;
                }
                else if (this.Parent is EBranch)
                {
                    this.Branch = (this.Parent as EBranch);
                    this.Server = (this.Branch as EBranch).Server;
                }
                else if (this.Parent is EServer)
                {
                    this.Server = (this.Parent as EServer);
                    this.Branch = null;
                }
            }
            // A null argument yields default properties, which keeps m_Properties non-null for the
            // Properties setter and the lines below.
            if (properties == null) this.m_Properties = new ItemProperties();
            else this.m_Properties = new ItemProperties(properties);

            Active = false;
            Enabled = false;
            // State is set before Watchdog is created, so the ItemState notification raised here
            // finds Watchdog null and OnPropertyChanged skips the watchdog check.
            State = ItemState.Disconnected;
            Subscription = null;
            Watchdog = new WatchDog();
            // The capacity comes from the properties assigned just above, so this line has to
            // follow them.
            BufferedValues = new CommonInterfaces.SafeQueue<ItemVQT>(m_Properties.BufferSize);
            ResourceInfo.MaxSize = 10;

            // The configured maximum age is read as milliseconds; when the global toggle is off
            // the item keeps the default rule, which never expires.
            if (InterProcess.ExpertConfiguration.Options.MaximumAgeToggle) SetMaxAge(new MaxAgeSet(true, TimeSpan.FromMilliseconds((double)InterProcess.ExpertConfiguration.Options.MaximumAge)));
        }

        /// <summary>
        /// Every assignment raises ItemState, even when the value is unchanged, and through
        /// OnPropertyChanged an active watchdog is re-checked each time.
        /// </summary>
        public ItemState State
        {
            get { return _State; }
            set
            {
                _State = value;
                OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ItemState"));
            }
        }

        /// <summary>
        /// An item has no children, so browsing and child listing give an empty list and
        /// enumeration gives only the item itself.
        /// </summary>
        public override List<Resource> Browse()
        {
            return new List<Resource>();
        }
        /// <summary>
        /// Builds a multi-line diagnostic dump; bSubscribed shows Active, and a null data type,
        /// server or branch prints as the text null. The last line break is appended whether or not
        /// the PROPER NAME line is present.
        /// </summary>
        public override string ToString()
        {
            string temp = "";
            temp += string.Format("Prop_DataType = {0}", Properties.DataType == null ? "null" : Properties.DataType.ToString());
            temp += Environment.NewLine;
            temp += string.Format("UpdateRate = {0}", Properties.UpdateRate.ToString());
            temp += Environment.NewLine;
            temp += string.Format("bSubscribed = {0}", Active.ToString());
            temp += Environment.NewLine;
            temp += string.Format("State = {0}", State.ToString());
            temp += Environment.NewLine;
            temp += string.Format("Server = {0}", Server == null ? "null" : Server.UserFriendlyName);
            temp += Environment.NewLine;
            temp += string.Format("Branch = {0}", Branch == null ? "null" : Branch.ToString());
            temp += Environment.NewLine;
            temp += string.Format("StatusCode = {0}", Properties.StatusCode.ToString());
            temp += Environment.NewLine;
            temp += string.Format("UserFriendlyName = {0}", UserFriendlyName);
            temp += Environment.NewLine;
            temp += string.Format("Alias = {0}", Alias);
            temp += Environment.NewLine;
            if (Tag is EVirtualItem) temp += string.Format("PROPER NAME = {0}", (Tag as EVirtualItem).UserFriendlyName);
            temp += Environment.NewLine;
            return temp;
        }
        /// <summary>
        /// MemberwiseClone shares every reference field (Properties, Watchdog, BufferedValues,
        /// Server, MaxAge) with the source; only Active and Subscription are reset, so changing the
        /// copy's properties object changes the original's as well.
        /// </summary>
        public override object ShallowCopy()
        {
            EItem item = MemberwiseClone() as EItem;
            item.Active = false;
            item.Subscription = null;
            return item;
        }
        public override List<Resource> GetChildResources()
        {
            return new List<Resource>();
        }
        public override List<Resource> EnumerateResources()
        {
            return new List<Resource> { this };
        }
        /// <summary>
        /// Logs the exception, builds a ResourceInfo tagged with the item identifier and an error
        /// code, picks a description by that code, queues it and optionally sends it. Server must
        /// be non-null here; a null Computer gives N/A as the computer name.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            LogTrace.WriteError(
                 "Caught exception, and currently in Item.cs for the item \""
                 + UserFriendlyName
                 + "\" on server: \""
                 + Server.GetServerInfo()
                 + "\" on computer: \""
                 + Server.Computer?.BrowsePath
                 + "\" CheckException method. Exception : "
                 + Environment.NewLine
                 + e.ToString()
                 );
            string strComputer;
            if (Server.Computer == null) strComputer = "N/A";
            else strComputer = Server.Computer.UserFriendlyName;
            ResourceInfo info = new ResourceInfo(Server.UserFriendlyName, strComputer);
            info.Source = Resources.Extensions.Extensions.GetItemIdentifier(this);
            info.MessageLevel = Resources.ResourceInfo.Level.Error;

            // The error code comes from the OPC result for classic OPC exceptions, from the status
            // code for OPC UA service exceptions, and from the HRESULT for any other exception.
            if (e is Opc.ResultIDException)
            {
                info.ErrorCode = (uint)(e as Opc.ResultIDException).Result.Code;
            }
            else if (e is Opc.Ua.ServiceResultException)
            {
                info.ErrorCode = (e as Opc.Ua.ServiceResultException).StatusCode;
            }
            else info.ErrorCode = (uint)Marshal.GetHRForException(e);
            // The first two cases append to the description, the third replaces it with a fixed
            // problem, cause and action text, and the default replaces it with the base resource's
            // text.
            switch (info.ErrorCode)
            {
                case 0x80070005:
                    // Delegates to the computer with bSendMessage false so only this item's
                    // message is sent; with a null computer the appended text is empty.
                    info.Description += Server.Computer?.CheckException(e, false);
                    break;
                case 0x800706BA:
                    info.Description += string.Format(
                        "Status: OPC Expert could not connect to the " +
                        UserFriendlyName + " item.");
                    info.Description += Environment.NewLine;
                    info.Description += base.CheckException(e, false);
                    break;
                case 0x8700000D:
                {
                    info.Description = string.Format(
                        "Problem: OPC Expert could not subscribe to " +
                        "the item.");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(
                        "Cause: The most likely cause for this problem " +
                        "is the OPC Server is currently not connected.");
                    info.Description += string.Format(Environment.NewLine);
                    info.Description += string.Format(
                        "Suggested Action: Retry adding the item.");
                    break;
                }
                default:
                    info.Description = base.CheckException(e, false);
                    break;
            }
            ResourceInfo.EnqueueIfUnique(info);
            if (bSendMessage) SendMessage();

            LogTrace.WriteError(
                 "Item.cs CheckException method defines this error as: "
                 + Environment.NewLine
                 + info.Description
                 );
            // Returns the description whether or not a message was sent, so callers can show it or
            // append it to their own text, as this method does with the computer's and base texts.
            return info.Description;
        }
        public override void Delete()
        {
            // Diagnostic items keep their watchdog on delete; every other item deletes its
            // watchdog when one is present.
            if (Watchdog != null && !(this is DiagnosticItem)) Watchdog.Delete();
        }
        public override void UpdateName(string name, string alias = null, string description = null)
        {
            // The name is always replaced; a null or empty alias or description leaves the current
            // value in place, so passing only a name cannot clear them.
            UserFriendlyName = name;
            if (!string.IsNullOrEmpty(alias)) Alias = alias;
            if (!string.IsNullOrEmpty(description)) Properties.Description = description;
        }

        public virtual void SetProperties(ItemProperties props)
        {
            // The order matters: values go in first, then the max-age clock restarts, the
            // properties are marked validated, and only after that does an active watchdog check
            // its triggers against the new values.
            this.Properties.Set(props);
            // Only a set rule gets its clock restarted; an unset rule keeps its old LastUpdate
            // until SetMaxAge replaces it with a set one.
            if (MaxAge.Set) MaxAge.NewUpdateReceived(DateTime.Now);
            this.Properties.Validated = true;
            if (Watchdog != null && Watchdog.Active)
            {
                Watchdog.Check(true);
            }
        }
        /// <summary>
        /// Attached to the watchdog by StartWatchdog; it picks its reaction from the sender's type
        /// and the property name, testing the cases in order so the first match wins.
        /// </summary>
        internal virtual void Watchdog_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The log line dereferences Server and Server.Computer; the catch keeps a null there
            // from stopping the handling below.
            try
            {
                LogTrace.WriteError("16061407 watch dog property changed: . Item: " + UserFriendlyName + ". Server: " + Server.UserFriendlyName + ". Computer: " + Server.Computer.UserFriendlyName);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("16100309 - There was an exception: " + ex.Message);
            }
            // A single ResourceInfo from the watchdog is merged into the item's queue. A whole
            // ResourceQueue replaces the queue. In both cases a message is then sent. The
            // write-output action's WriteValue, as its output item's data type, is written to that item.
            // ReconnectServer reconnects the item's server as its Reconnect command does; CSVSync
            // synchronizes the chosen archive; CSVSnapshot copies the archive of a calculation's
            // destination into a folder named by the time, after the action's wait.
            if (sender is ExpertAction action && e?.PropertyName == "WriteValue")
                action.OutputItem.Write(System.ComponentModel.TypeDescriptor.GetConverter(action.OutputItem.Properties.DataType).ConvertFrom(action.WriteValue));
            else if (e?.PropertyName == "ReconnectServer")
                new System.Threading.Thread(() => { Server.Disconnect(); Server.StartReconnect(0); }) { IsBackground = true }.Start();
            else if (sender is ExpertAction sync && e?.PropertyName == "CSVSync")
                (sync.CSVServer as CSVBundleServer).Synchronize();
            else if (sender is ExpertAction snapshot && e?.PropertyName == "CSVSnapshot")
                ((this as EVirtualItem).DestinationItem.Server as CSVBundleServer).StartSnapShot(GetFileTime(), snapshot.iCSVSnapshotWaitAfter);
            else if(sender is ResourceInfo)
            {
                ResourceInfo.EnqueueIfUnique((ResourceInfo)sender);
                SendMessage();
            }
            else if(sender is ResourceQueue)
            {
                ResourceInfo = (ResourceQueue)sender;
                SendMessage();
            }
        }

        /// <summary>
        /// Builds a time stamp in the form yyyy-MM-dd at HH-mm-ss with zero padding, so month 3
        /// gives 03 and hour 7 gives 07; it names the snapshot folder in the CSVSnapshot case.
        /// </summary>
        private string GetFileTime()
        {
            return DateTime.Now.Year.ToString("0000") +
                                "-" + DateTime.Now.Month.ToString("00") +
                                "-" + DateTime.Now.Day.ToString("00") +
                                " at " + DateTime.Now.Hour.ToString("00") +
                                "-" + DateTime.Now.Minute.ToString("00") +
                                "-" + DateTime.Now.Second.ToString("00");
        }

        /// <summary>
        /// Replaces the watchdog without stopping or unhooking the old one; ReInitializeTrigger
        /// stops the triggers and removes events before it calls this.
        /// </summary>
        public void CreateWatchdog(List<Trigger> triggers, List<Action> actions)
        {
            Watchdog = new WatchDog(triggers, actions);
        }
        public void StartWatchdog()
        {
            LogTrace.WriteInfo("20022416");
            if (!Watchdog.Configured)
                throw new ApplicationException("No watchdog has been created for the " + UserFriendlyName + " item.  Cannot start it.");
            LogTrace.WriteInfo("20022417");
            if (Watchdog.Active) return; // already started- don't need to do anything
            LogTrace.WriteInfo("20022418");
            // Removing before adding keeps a repeated start from attaching the handler twice,
            // which would run every action twice per event.
            Watchdog.PropertyChanged -= Watchdog_PropertyChanged;
            Watchdog.PropertyChanged += Watchdog_PropertyChanged;
            // Events are set up after the handler is hooked and before Watch, so anything raised
            // once watching starts reaches Watchdog_PropertyChanged.
            Watchdog.SetEvents();
            LogTrace.WriteInfo("20022419");
            Watchdog.Watch();
            LogTrace.WriteInfo("20022420");
        }
        public void StopWatchdog()
        {
            // Nothing is stopped when the watchdog has no trigger list or no action list.
            if (Watchdog.Triggers == null || Watchdog.Actions == null) return;
            // Failures while unhooking the handler or removing events are ignored so that Stop is
            // still reached.
            try
            {
                Watchdog.PropertyChanged -= Watchdog_PropertyChanged;
            }
            catch
            {

            }
            try
            {
                Watchdog.RemoveEvents();
            }
            catch
            {

            }
            Watchdog.Stop();
        }
        public void ReInitializeTrigger()
        {
            // Skipped for XML items and for watchdogs missing triggers or actions; otherwise every
            // trigger is stopped and events removed before each trigger is reinitialized, then a
            // new watchdog over the same lists is built and started.
            if (!(Watchdog != null && Watchdog.Triggers != null && Watchdog.Actions != null) || this is XMLItem) return;

            foreach (var trig in Watchdog.Triggers)
            {
                trig.Stop(); // stop it first
            }
            Watchdog.RemoveEvents();
            foreach (var trig in Watchdog.Triggers)
            {
                trig.ReInitialize();
            }
            // The old watchdog object is dropped here; its Triggers and Actions lists are passed
            // to the new one.
            CreateWatchdog(Watchdog.Triggers, Watchdog.Actions);
            StartWatchdog();
        }

        /// <summary>
        /// A set rule replaces m_MaxAge with a copy, which restarts its clock; an unset rule only
        /// clears the flag on the existing object and keeps its span and LastUpdate.
        /// </summary>
        public void SetMaxAge(MaxAgeSet maxage)
        {

            if (maxage.Set)
            {
                m_MaxAge = new MaxAgeSet(maxage); //replaces in place (new pointer, no replacement for attached property listener)

            }
            else
            {
                m_MaxAge.Set = false;
            }
            if (Server != null) PropertyChanged += Server.ItemPropertyChanged;
            if (Server != null) PropertyChanged -= Server.ItemPropertyChanged;



        }
        
        /// <summary>
        /// Unlike ShallowCopy, the copy gets its own properties object from Properties.ShallowCopy
        /// and is also disabled; Watchdog, BufferedValues and MaxAge stay shared with the source.
        /// </summary>
        public virtual object DeepCopy()
        {
            EItem item = MemberwiseClone() as EItem;
            ItemProperties properties = Properties.ShallowCopy() as ItemProperties;
            item.Subscription = null;
            item.Active = false;
            item.Enabled = false;
            // Goes through the Properties setter, which compares against the original object still
            // held by the copy and raises Quality or DefaultUpdateRate only where status code or
            // update rate differ.
            item.Properties = properties;
            return item;
        }

        /// <summary>
        /// Needs a non-null Server on the clone: after Active and Subscription are reset, the
        /// clone's server is disconnected and its subscription list cleared.
        /// </summary>
        public override Resource Clone()
        {
            EItem item = base.Clone() as EItem;
            item.Active = false;
            item.Subscription = null;
            item.Server.Disconnect();
            item.Server.Subscriptions.Clear();
            return item;
        }

        /// <summary>
        /// An ItemState change first makes an active watchdog check, then every change, ItemState
        /// included, is passed on to the base notification.
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs edata)
        {
            if (edata.PropertyName == "ItemState")
                if (Watchdog != null && Watchdog.Active)
                    Watchdog.Check(false);
                
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Builds one CSV line from the fixed RegularItemColumnsNew list: each known source column
        /// is computed into a dictionary, destination columns and Expression get no entry, and the
        /// entries are then written as quoted fields each followed by a comma.
        /// </summary>
        public virtual string GetCSV()
        {
            List<ExcelColumns.Column> columns = ExcelColumns.RegularItemColumnsNew;
            // Dictionary.Add throws on a repeated key, so a column list naming the same column
            // twice fails here.
            Dictionary<ExcelColumns.Column, string> dictColumns = new Dictionary<ExcelColumns.Column, string>();

            StringBuilder output = new StringBuilder();
            string delimiter = ",";

            foreach (ExcelColumns.Column column in columns)
            {
                switch (column)
                {				//The following regular columns must prepend the source to the string in the begin file
                    case ExcelColumns.Column.SourceComputer:
                        {
                            dictColumns.Add(column, Server.Computer.BrowsePath);
                            break;
                        }
                    case ExcelColumns.Column.SourceServerAlias:
                        {
                            dictColumns.Add(column, Server.GetOriginalName);
                            break;
                        }
                    case ExcelColumns.Column.SourceProgID:
                        {
                            dictColumns.Add(column, Server.ProgID);
                            break;
                        }
                    case ExcelColumns.Column.SourceAppID:
                        {
                            // Format B writes the GUID in braces with hyphens.
                            dictColumns.Add(column, Server.AppID.ToString("B"));
                            break;
                        }
                    case ExcelColumns.Column.SourceItemName:
                        {
                            dictColumns.Add(column, GetOriginalName);
                            break;
                        }
                    case ExcelColumns.Column.SourceItemAlias:
                        {
                            dictColumns.Add(column, Alias);
                            break;
                        }
                    case ExcelColumns.Column.SourceItemID:
                        {
                            dictColumns.Add(column, Resources.Extensions.Extensions.GetItemIdentifier(this));
                            break;
                        }
                    case ExcelColumns.Column.SourceItemLocation:
                        {
                            // Joins the names of OPC, virtual and UA branches along the directory
                            // path with ->, skipping other path entries. Example: branches Area
                            // and Line give Area->Line-> and the trim below leaves Area->Line; an
                            // empty result stays empty.
                            string sItemLocation = "";
                            foreach (BrowseObject item in DirectoryPath)
                            {
                                if (item.ResourceType == typeof(OPCBranch) ||
                                    item.ResourceType == typeof(VirtualBranch) ||
                                    item.ResourceType == typeof(UABranch)) sItemLocation += (item.Name + "->");
                            }
                            if (sItemLocation.Length > 2) sItemLocation = sItemLocation.Remove(sItemLocation.Length - 2, 2); //String contains "->" at the end
                            dictColumns.Add(column, sItemLocation);
                            break;
                        }
                    case ExcelColumns.Column.SourceDataType:
                        {
                            dictColumns.Add(column, Properties.DataType?.Name);
                            break;
                        }
                    case ExcelColumns.Column.SourceServerType:
                        {
                            dictColumns.Add(column, this.GetType().FullName);
                            break;
                        }
                    case ExcelColumns.Column.UpdateRate: //For now this column is not being used and the dump does not include this.
                        {
                            // Rates below 100 are exported as 1000; for example 50 becomes 1000
                            // while 250 stays 250.
                            if (Properties.UpdateRate < 100)
                                dictColumns.Add(column, "1000");
                            else
                                dictColumns.Add(column, Properties.UpdateRate.ToString());
                            break;
                        }
                    case ExcelColumns.Column.Value: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.Value?.ToString());
                            break;
                        }
                    case ExcelColumns.Column.Quality: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.GetQuality().ToString());
                            break;
                        }
                    case ExcelColumns.Column.Timestamp: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.SourceTimestamp.ToString());
                            break;
                        }
                    case ExcelColumns.Column.EnableOnAdd: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, EnableOnAdd.ToString());
                            break;
                        }
                    //The following columns should NOT be added for reading in inverted mode
                    case ExcelColumns.Column.DestinationComputer:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationServerAlias:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationProgID:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationAppID:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationItemLocation:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationItemName:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationServerType:
                        {
                            break;
                        }
                    case ExcelColumns.Column.Expression:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationItemID:
                        {
                            break;
                        }
                    case ExcelColumns.Column.DestinationItemAlias:
                        {
                            break;
                        }
                }
            }
            foreach (var pair in dictColumns)
            {
                // The filter drops Value, Quality, Timestamp, EnableOnAdd and SourceItemAlias from
                // the output even though they were computed above, so none of them reach the line.
                if(!(pair.Key != ExcelColumns.Column.Value && pair.Key !=  ExcelColumns.Column.Quality &&
            pair.Key != ExcelColumns.Column.Timestamp && pair.Key !=  ExcelColumns.Column.EnableOnAdd) ||
                pair.Key == ExcelColumns.Column.SourceItemAlias)
                {
                    continue;
                }
                string temp = pair.Value;
                if (temp == null) temp = "";
                // Every field is quoted and inner quotes are doubled, so the text 5" pipe becomes
                // "5"" pipe"; a null value becomes an empty quoted field.
                temp = "\"" + temp.Replace("\"", "\"\"") + "\"";
                output.Append(temp + delimiter);
            }
            // This overload keeps the trailing comma after the last field.
            return output.ToString();
        }

        /// <summary>
        /// Builds one CSV line from the caller's column list, with more columns than the
        /// parameterless overload (server identifier, max age, subscription and server state,
        /// Modbus fields); every computed entry is written and the trailing comma is removed.
        /// </summary>
        public virtual string GetCSV(List<ExcelColumns.Column> standardcolumns)
        {
            Dictionary<ExcelColumns.Column, string> dictColumns = new Dictionary<ExcelColumns.Column, string>();

            StringBuilder output = new StringBuilder();
            string delimiter = ",";

            foreach (ExcelColumns.Column column in standardcolumns)
            {
                switch (column)
                {
                    #region Begin Source columns Config
                    case ExcelColumns.Column.SourceComputer:
                        {
                            dictColumns.Add(column, Server.Computer.BrowsePath);
                            break;
                        }
                    case ExcelColumns.Column.SourceServerAlias:
                        {
                            // Here the alias column takes Server.Description, while the
                            // parameterless overload uses the server's original name.
                            dictColumns.Add(column, Server.Description);
                            break;
                        }
                    case ExcelColumns.Column.SourceProgID:
                        {
                            dictColumns.Add(column, Server.ProgID);
                            break;
                        }
                    case ExcelColumns.Column.SourceAppID:
                        {
                            dictColumns.Add(column, Server.AppID.ToString("B"));
                            break;
                        }
                    case ExcelColumns.Column.SourceItemName:
                        {
                            dictColumns.Add(column, GetOriginalName);
                            break;
                        }
                    case ExcelColumns.Column.SourceItemAlias:
                        {
                            dictColumns.Add(column, Alias);
                            break;
                        }
                    case ExcelColumns.Column.SourceItemID:
                        {
                            dictColumns.Add(column, Resources.Extensions.Extensions.GetItemIdentifier(this));
                            break;
                        }
                    case ExcelColumns.Column.SourceItemLocation:
                        {
                            string sItemLocation = "";
                            foreach (BrowseObject item in DirectoryPath)
                            {
                                // Besides OPC and UA branches, this path takes diagnostic and
                                // Modbus master branches, plus MQTT or REST API branches only for
                                // items of the matching kind, all joined with ->; virtual branches
                                // are not included here.
                                if (item.ResourceType == typeof(OPCBranch) ||
                                    item.ResourceType == typeof(DiagnosticBranch) ||
                                    item.ResourceType == typeof(UABranch) ||
                                    item.ResourceType == typeof(ModbusMasterBranch)) sItemLocation += (item.Name + "->");
                                else
                                    if (this is MqttItem && item.ResourceType == typeof(MqttBranch)) sItemLocation += (item.Name + "->");
                                else
                                    if (this is RestApiItem && item.ResourceType == typeof(RestApiBranch)) sItemLocation += (item.Name + "->");
                            }
                            if (sItemLocation.Length > 2) sItemLocation = sItemLocation.Remove(sItemLocation.Length - 2, 2); //String contains "->" at the end
                            dictColumns.Add(column, sItemLocation);
                            break;
                        }
                    case ExcelColumns.Column.SourceDataType:
                        {
                            dictColumns.Add(column, Properties.DataType?.Name);
                            break;
                        }
                    case ExcelColumns.Column.SourceServerType:
                        {
                            dictColumns.Add(column, this.GetType().FullName);
                            break;
                        }
                    //Newly added columns below
                    case ExcelColumns.Column.SourceServerIdentifier:
                        {
                            dictColumns.Add(column, Server?.Url);
                            break;
                        }
                    case ExcelColumns.Column.SourceMaxAge:
                        {
                            // In minutes, as the reader takes it; empty when the item has none.
                            dictColumns.Add(column, MaxAge.Set ? ((uint)MaxAge.MaxAge.TotalMinutes).ToString() : "");
                            break;
                        }
                    case ExcelColumns.Column.UpdateRate: //For now this column is not being used and the dump does not include this.
                        {
                            // Same threshold as the other overload: rates below 100 are written as
                            // 1000.
                            if (Properties.UpdateRate < 100)
                                dictColumns.Add(column, "1000");
                            else
                                dictColumns.Add(column, Properties.UpdateRate.ToString());
                            break;
                        }
                    case ExcelColumns.Column.Value: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.Value?.ToString());
                            break;
                        }
                    case ExcelColumns.Column.Quality: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.GetQuality().ToString());
                            break;
                        }
                    case ExcelColumns.Column.Timestamp: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, Properties.SourceTimestamp.ToString());
                            break;
                        }
                    case ExcelColumns.Column.EnableOnAdd: //For now this column is not being used and the dump does not include this.
                        {
                            dictColumns.Add(column, EnableOnAdd.ToString());
                            break;
                        }
                    case ExcelColumns.Column.SubscriptionState:
                        {
                            // Subscription state is 1 when Active and 0 otherwise; server state
                            // below is 0 only for Disconnected and 1 for every other state, Fail
                            // and Waiting included.
                            if (Active) dictColumns.Add(column, "1");
                            else dictColumns.Add(column, "0");
                            break;
                        }
                    case ExcelColumns.Column.ServerState:
                        {
                            if (State == ItemState.Disconnected) dictColumns.Add(column, "0");
                            else dictColumns.Add(column, "1");
                            break;
                        }
                    case ExcelColumns.Column.Port:
                        {
                            if (this is ModbusMasterItem) dictColumns.Add(column, (this as ModbusMasterItem).Port.ToString());
                            else dictColumns.Add(column, "");
                            break;
                        }
                    case ExcelColumns.Column.ModbusAddress:
                        {
                            // Only the first Modbus address is written, so the item's address list
                            // must hold at least one entry; items that are not Modbus masters get
                            // empty Port, address and backend columns.
                            if (this is ModbusMasterItem) dictColumns.Add(column, (this as ModbusMasterItem).Addresses[0].ToString());
                            else dictColumns.Add(column, "");
                            break;
                        }
                    case ExcelColumns.Column.ModbusBackendInterfacee:
                        {
                            if (this is ModbusMasterItem) dictColumns.Add(column, (this as ModbusMasterItem).BackendInterface.ToString());
                            else dictColumns.Add(column, "");
                            break;
                        }
                        #endregion
                }
            }
            foreach (var pair in dictColumns)
            {
                string temp = pair.Value;
                if (temp == null) temp = "";
                temp = "\"" + temp.Replace("\"", "\"\"") + "\"";
                output.Append(temp + delimiter);
            }
            // Removes the final comma; this needs at least one written column, since with an empty
            // output Remove(-1, 1) throws.
            output = output.Remove(output.Length - 1, 1);
            return output.ToString();
        }

        /// <summary>
        /// Fills a CsvFile record field by field instead of building text; with no list it uses
        /// RegularItemColumnsDefaultSaveConfig, and fields for columns not in the list are left
        /// untouched.
        /// </summary>
        public virtual CsvFile GetRecord(List<ExcelColumns.Column> standardcolumns = null)
        {
            if (standardcolumns == null) standardcolumns = ExcelColumns.RegularItemColumnsDefaultSaveConfig;

            CsvFile record = new CsvFile();
            foreach (ExcelColumns.Column column in standardcolumns)
            {
                switch (column)
                {
                    #region Begin Source columns Config
                    case ExcelColumns.Column.SourceComputer:
                        {
                            record.SourceComputer = Server.Computer.BrowsePath;
                            break;
                        }
                    case ExcelColumns.Column.SourceServerAlias:
                        {
                            record.SourceServer = Server.Description;
                            break;
                        }
                    case ExcelColumns.Column.SourceProgID:
                        {
                            // The ProgID field gets the server identifier from GetIdentifier
                            // rather than the ProgID property used by the CSV overloads.
                            record.SourceProgID = Resources.Extensions.Extensions.GetIdentifier(Server);
                            break;
                        }
                    case ExcelColumns.Column.SourceAppID:
                        {
                            record.SourceAppID = Server.AppID.ToString("B");
                            break;
                        }
                    case ExcelColumns.Column.SourceItemName:
                        {
                            record.SourceItemName = GetOriginalName;
                            break;
                        }
                    case ExcelColumns.Column.SourceItemAlias:
                        {
                            record.SourceItemAlias = Alias;
                            break;
                        }
                    case ExcelColumns.Column.SourceItemID:
                        {
                            record.SourceItemID = Resources.Extensions.Extensions.GetItemIdentifier(this);
                            break;
                        }
                    case ExcelColumns.Column.SourceItemLocation:
                        {
                            // Separators depend on the branch kind: OPC, virtual, diagnostic,
                            // Modbus master and UA branches add ->, MQTT branches add / for MQTT
                            // items, and REST API branches add _REST_ for REST API items. Example:
                            // an MQTT item under plant and line1 gives plant/line1/ and then
                            // plant/line1.
                            string sItemLocation = "";
                            foreach (BrowseObject item in DirectoryPath)
                            {
                                if (item.ResourceType == typeof(OPCBranch) ||
                                    item.ResourceType == typeof(VirtualBranch) ||
                                    item.ResourceType == typeof(DiagnosticBranch) ||
                                    item.ResourceType == typeof(ModbusMasterBranch) ||
                                    item.ResourceType == typeof(UABranch)) sItemLocation += (item.Name + "->");
                                else if (this is MqttItem && item.ResourceType == typeof(MqttBranch))
                                {
                                    sItemLocation += (item.Name + "/");
                                }
                                else if (this is RestApiItem && item.ResourceType == typeof(RestApiBranch))
                                {
                                    sItemLocation += (item.Name + "_REST_");
                                }
                            }
                            // The number of characters trimmed follows the item kind: MQTT items
                            // lose 1, REST API items 6 and others 2, each only when the string is
                            // longer than the cut.
                            if (this is MqttItem && sItemLocation.Length > 1) sItemLocation = sItemLocation.Remove(sItemLocation.Length - 1, 1); //String contains "/" at the end
                            else if (this is RestApiItem && sItemLocation.Length > 6) sItemLocation = sItemLocation.Remove(sItemLocation.Length - 6, 6); //String contains "_REST_" at the end
                            else if (sItemLocation.Length > 2) sItemLocation = sItemLocation.Remove(sItemLocation.Length - 2, 2); //String contains "->" at the end
                            record.SourceItemLocation = sItemLocation;
                            break;
                        }
                    case ExcelColumns.Column.SourceDataType:
                        {
                            record.SourceDataType = Properties.DataType?.Name;
                            break;
                        }
                    case ExcelColumns.Column.SourceServerType:
                        {
                            record.SourceServerType = this.GetType().FullName;
                            break;
                        }
                    case ExcelColumns.Column.SourceServerIdentifier:
                        {
                            record.SourceServerIdentifier = Server?.Url;
                            break;
                        }
                    case ExcelColumns.Column.SourceMaxAge:
                        {
                            // An unset max age becomes null rather than the empty string GetCSV
                            // writes; a set one is written in whole minutes, truncated, so 150
                            // seconds gives 2.
                            if (!MaxAge.Set) record.SourceMaxAge = null;
                            else record.SourceMaxAge = ((int)MaxAge.MaxAge.TotalMinutes).ToString();
                            break;
                        }
                    case ExcelColumns.Column.UpdateRate:
                        {
                            if (Properties.UpdateRate < 100)
                                record.UpdateRate = "1000";
                            else
                                record.UpdateRate = Properties.UpdateRate.ToString();
                            break;
                        }

                    case ExcelColumns.Column.Value:
                        {
                            record.Value = Properties.Value?.ToString();
                            break;
                        }
                    case ExcelColumns.Column.Quality:
                        {
                            record.Quality = Properties.GetQuality().ToString();
                            break;
                        }
                    case ExcelColumns.Column.Timestamp:
                        {
                            record.TimeStamp = Properties.SourceTimestamp.ToString();
                            break;
                        }
                    case ExcelColumns.Column.EnableOnAdd:
                        {
                            record.EnableOnAdd = EnableOnAdd.ToString();
                            break;
                        }
                        #endregion
                }
            }
            return record;
        }
    }

}
