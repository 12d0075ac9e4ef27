// Stand-in for the OPC Classic .NET API (OpcNetApi.dll), namespace Opc.Ae: the Alarms and Events types (events,
// conditions, categories, attributes, browse elements, subscription state and filters), the server and subscription
// interfaces and the client-side Server and Subscription classes that pass each call on to the object the factory made
// for the URL. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ae
{
    [Flags]
    public enum EventType { Simple = 0x01, Tracking = 0x02, Condition = 0x04, All = 0x07 }

    public enum BrowseType { Area, Source }

    /// <summary>The bits of a condition state.</summary>
    public class ConditionState
    {
        public const int ENABLED = 0x0001;
        public const int ACTIVE = 0x0002;
        public const int ACKED = 0x0004;
    }

    [Flags]
    public enum ChangeMask { ActiveState = 0x0001, AcknowledgeState = 0x0002, EnableState = 0x0004, Quality = 0x0008, Severity = 0x0010, SubCondition = 0x0020, Message = 0x0040, Attribute = 0x0080 }

    [Flags]
    public enum FilterType { Event = 0x0001, Category = 0x0002, Severity = 0x0004, Area = 0x0008, Source = 0x0010, All = 0xFFFF }

    [Flags]
    public enum StateMask { Name = 0x0001, ClientHandle = 0x0002, Active = 0x0004, BufferTime = 0x0008, MaxSize = 0x0010, KeepAlive = 0x0020, All = 0xFFFF }

    /// <summary>An event sent by an Alarms and Events server.</summary>
    [Serializable]
    public class EventNotification : ICloneable
    {
        public object ClientHandle { get; set; }
        public string SourceID { get; set; }
        public DateTime Time { get; set; }
        public string Message { get; set; }
        public EventType EventType { get; set; } = EventType.Simple;
        public int EventCategory { get; set; }
        public int Severity { get; set; } = 1;
        public string ConditionName { get; set; }
        public string SubConditionName { get; set; }
        public int ChangeMask { get; set; }
        public int NewState { get; set; }
        public Opc.Da.Quality Quality { get; set; } = Opc.Da.Quality.Bad;
        public bool AckRequired { get; set; }
        public DateTime ActiveTime { get; set; }
        public int Cookie { get; set; }
        public string ActorID { get; set; }
        public ArrayList Attributes { get; set; } = new ArrayList();

        public virtual object Clone()
        {
            EventNotification clone = (EventNotification)MemberwiseClone();
            clone.Attributes = (ArrayList)Attributes.Clone();
            return clone;
        }
    }

    /// <summary>An event category a server defines.</summary>
    [Serializable]
    public class Category : ICloneable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString() => Name;
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>An event attribute a server defines.</summary>
    [Serializable]
    public class Attribute : ICloneable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Type DataType { get; set; }
        public override string ToString() => Name;
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>An area or source of the event space.</summary>
    [Serializable]
    public class BrowseElement : ICloneable
    {
        public string Name { get; set; }
        public string QualifiedName { get; set; }
        public BrowseType NodeType { get; set; }
        public override string ToString() => Name;
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The state of a condition.</summary>
    [Serializable]
    public class Condition : ICloneable
    {
        public int State { get; set; }
        public string ActiveSubCondition { get; set; }
        public Opc.Da.Quality Quality { get; set; } = Opc.Da.Quality.Bad;
        public bool Acknowledged => (State & ConditionState.ACKED) != 0;
        public DateTime LastAckTime { get; set; }
        public DateTime SubCondLastActive { get; set; }
        public DateTime CondLastActive { get; set; }
        public DateTime CondLastInactive { get; set; }
        public string AcknowledgerID { get; set; }
        public string Comment { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Names a condition occurrence to acknowledge.</summary>
    [Serializable]
    public class EventAcknowledgement : ICloneable
    {
        public EventAcknowledgement() { }
        public EventAcknowledgement(EventNotification notification)
        {
            SourceName = notification.SourceID; ConditionName = notification.ConditionName;
            ActiveTime = notification.ActiveTime; Cookie = notification.Cookie;
        }
        public string SourceName { get; set; }
        public string ConditionName { get; set; }
        public DateTime ActiveTime { get; set; }
        public int Cookie { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Whether an area or source is enabled.</summary>
    [Serializable]
    public class EnabledStateResult : IResult
    {
        public EnabledStateResult() { }
        public EnabledStateResult(string qualifiedName) { QualifiedName = qualifiedName; }
        public string QualifiedName { get; set; }
        public bool Enabled { get; set; }
        public bool EffectivelyEnabled { get; set; }
        public ResultID ResultID { get; set; } = ResultID.S_OK;
        public string DiagnosticInfo { get; set; }
    }

    /// <summary>The DA item that holds an event attribute.</summary>
    [Serializable]
    public class ItemUrl : ItemIdentifier
    {
        public URL Url { get; set; }
    }

    /// <summary>The status an Alarms and Events server reports.</summary>
    [Serializable]
    public class ServerStatus : ICloneable
    {
        public string VendorInfo { get; set; }
        public string ProductVersion { get; set; }
        public Opc.Da.serverState ServerState { get; set; } = Opc.Da.serverState.unknown;
        public string StatusInfo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public DateTime CurrentTime { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The settings of an event subscription.</summary>
    [Serializable]
    public class SubscriptionState : ICloneable
    {
        public string Name { get; set; }
        public object ClientHandle { get; set; }
        public bool Active { get; set; } = true;
        public int BufferTime { get; set; }
        public int MaxSize { get; set; }
        public int KeepAlive { get; set; }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>Which events a subscription receives.</summary>
    [Serializable]
    public class SubscriptionFilters : ICloneable
    {
        public int EventTypes { get; set; } = (int)EventType.All;
        public int HighSeverity { get; set; } = 1000;
        public int LowSeverity { get; set; } = 1;
        public List<int> Categories { get; set; } = new List<int>();
        public List<string> Areas { get; set; } = new List<string>();
        public List<string> Sources { get; set; } = new List<string>();

        /// <summary>True when the event passes the filters.</summary>
        public bool Passes(EventNotification e)
        {
            if ((EventTypes & (int)e.EventType) == 0) return false;
            if (e.Severity < LowSeverity || e.Severity > HighSeverity) return false;
            if (Categories.Count > 0 && !Categories.Contains(e.EventCategory)) return false;
            if (Sources.Count > 0 && !Sources.Any(s => Matches(e.SourceID, s))) return false;
            if (Areas.Count > 0 && !Areas.Any(a => e.SourceID != null && (Matches(e.SourceID, a) || e.SourceID.StartsWith(a.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)))) return false;
            return true;
        }

        private static bool Matches(string value, string pattern)
        {
            if (value == null || pattern == null) return false;
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(value, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public virtual object Clone()
        {
            SubscriptionFilters clone = (SubscriptionFilters)MemberwiseClone();
            clone.Categories = new List<int>(Categories); clone.Areas = new List<string>(Areas); clone.Sources = new List<string>(Sources);
            return clone;
        }
    }

    public delegate void EventChangedEventHandler(EventNotification[] notifications, bool refresh, bool lastRefresh);

    /// <summary>An event subscription of a server.</summary>
    public interface ISubscription : IDisposable
    {
        event EventChangedEventHandler EventChanged;
        SubscriptionState GetState();
        SubscriptionState ModifyState(int masks, SubscriptionState state);
        SubscriptionFilters GetFilters();
        void SetFilters(SubscriptionFilters filters);
        int[] GetReturnedAttributes(int eventCategory);
        void SelectReturnedAttributes(int eventCategory, int[] attributeIDs);
        void Refresh();
        void CancelRefresh();
    }

    /// <summary>An Alarms and Events server.</summary>
    public interface IServer : Opc.IServer
    {
        ServerStatus GetStatus();
        ISubscription CreateSubscription(SubscriptionState state);
        int QueryAvailableFilters();
        Category[] QueryEventCategories(int eventType);
        string[] QueryConditionNames(int eventCategory);
        string[] QuerySubConditionNames(string conditionName);
        string[] QueryConditionNames(string sourceName);
        Attribute[] QueryEventAttributes(int eventCategory);
        ItemUrl[] TranslateToItemIDs(string sourceName, int eventCategory, string conditionName, string subConditionName, int[] attributeIDs);
        Condition GetConditionState(string sourceName, string conditionName, int[] attributeIDs);
        ResultID[] EnableConditionByArea(string[] areas);
        ResultID[] DisableConditionByArea(string[] areas);
        ResultID[] EnableConditionBySource(string[] sources);
        ResultID[] DisableConditionBySource(string[] sources);
        EnabledStateResult[] GetEnableStateByArea(string[] areas);
        EnabledStateResult[] GetEnableStateBySource(string[] sources);
        ResultID[] AcknowledgeCondition(string acknowledgerID, string comment, EventAcknowledgement[] conditions);
        BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter);
        BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter, int maxElements, out IBrowsePosition position);
        BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position);
    }

    /// <summary>An Alarms and Events server reached by URL.</summary>
    [Serializable]
    public class Server : Opc.Server, IServer
    {
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();

        public Server(IFactory factory, URL url) : base(factory, url) { }

        public Subscription[] Subscriptions => m_subscriptions.ToArray();
        public int AvailableFilters { get; private set; }

        private IServer Ae => m_server == null ? throw new NotConnectedException() : (IServer)m_server;

        public override void Disconnect()
        {
            foreach (Subscription s in m_subscriptions.ToArray()) s.Dispose();
            m_subscriptions.Clear();
            base.Disconnect();
        }

        public ServerStatus GetStatus() => Ae.GetStatus();

        public ISubscription CreateSubscription(SubscriptionState state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));
            Subscription s = new Subscription(this, Ae.CreateSubscription((SubscriptionState)state.Clone()));
            m_subscriptions.Add(s);
            return s;
        }

        internal void Remove(Subscription s) => m_subscriptions.Remove(s);

        public int QueryAvailableFilters() { AvailableFilters = Ae.QueryAvailableFilters(); return AvailableFilters; }
        public Category[] QueryEventCategories(int eventType) => Ae.QueryEventCategories(eventType);
        public string[] QueryConditionNames(int eventCategory) => Ae.QueryConditionNames(eventCategory);
        public string[] QuerySubConditionNames(string conditionName) => Ae.QuerySubConditionNames(conditionName);
        public string[] QueryConditionNames(string sourceName) => Ae.QueryConditionNames(sourceName);
        public Attribute[] QueryEventAttributes(int eventCategory) => Ae.QueryEventAttributes(eventCategory);
        public ItemUrl[] TranslateToItemIDs(string sourceName, int eventCategory, string conditionName, string subConditionName, int[] attributeIDs)
            => Ae.TranslateToItemIDs(sourceName, eventCategory, conditionName, subConditionName, attributeIDs);
        public Condition GetConditionState(string sourceName, string conditionName, int[] attributeIDs) => Ae.GetConditionState(sourceName, conditionName, attributeIDs);
        public ResultID[] EnableConditionByArea(string[] areas) => Ae.EnableConditionByArea(areas);
        public ResultID[] DisableConditionByArea(string[] areas) => Ae.DisableConditionByArea(areas);
        public ResultID[] EnableConditionBySource(string[] sources) => Ae.EnableConditionBySource(sources);
        public ResultID[] DisableConditionBySource(string[] sources) => Ae.DisableConditionBySource(sources);
        public EnabledStateResult[] GetEnableStateByArea(string[] areas) => Ae.GetEnableStateByArea(areas);
        public EnabledStateResult[] GetEnableStateBySource(string[] sources) => Ae.GetEnableStateBySource(sources);
        public ResultID[] AcknowledgeCondition(string acknowledgerID, string comment, EventAcknowledgement[] conditions) => Ae.AcknowledgeCondition(acknowledgerID, comment, conditions);
        public BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter) => Ae.Browse(areaID, browseType, browseFilter);
        public BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter, int maxElements, out IBrowsePosition position)
            => Ae.Browse(areaID, browseType, browseFilter, maxElements, out position);
        public BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position) => Ae.BrowseNext(maxElements, ref position);
    }

    /// <summary>An event subscription of an Alarms and Events server, keeping its state and filters on the client side.</summary>
    [Serializable]
    public class Subscription : ISubscription
    {
        private ISubscription m_subscription;
        private SubscriptionState m_state;
        private SubscriptionFilters m_filters = new SubscriptionFilters();

        public Subscription(Server server, ISubscription subscription)
        {
            Server = server;
            m_subscription = subscription ?? throw new ArgumentNullException(nameof(subscription));
            m_state = subscription.GetState() ?? new SubscriptionState();
            m_subscription.EventChanged += OnEventChanged;
        }

        public event EventChangedEventHandler EventChanged;

        public Server Server { get; }
        public string Name => m_state.Name;
        public object ClientHandle => m_state.ClientHandle;
        public bool Active => m_state.Active;
        public int BufferTime => m_state.BufferTime;
        public int MaxSize => m_state.MaxSize;
        public int KeepAlive => m_state.KeepAlive;
        public SubscriptionState State => (SubscriptionState)m_state.Clone();
        public SubscriptionFilters Filters => (SubscriptionFilters)m_filters.Clone();

        private ISubscription Live => m_subscription ?? throw new NotConnectedException();

        private void OnEventChanged(EventNotification[] notifications, bool refresh, bool lastRefresh)
            => EventChanged?.Invoke(notifications, refresh, lastRefresh);

        public void Dispose()
        {
            if (m_subscription == null) return;
            m_subscription.EventChanged -= OnEventChanged;
            m_subscription.Dispose();
            m_subscription = null;
            Server?.Remove(this);
        }

        public SubscriptionState GetState() { m_state = Live.GetState(); return (SubscriptionState)m_state.Clone(); }
        public SubscriptionState ModifyState(int masks, SubscriptionState state) { m_state = Live.ModifyState(masks, state); return (SubscriptionState)m_state.Clone(); }
        public SubscriptionFilters GetFilters() { m_filters = Live.GetFilters(); return (SubscriptionFilters)m_filters.Clone(); }
        public void SetFilters(SubscriptionFilters filters) { Live.SetFilters(filters); m_filters = (SubscriptionFilters)filters.Clone(); }
        public int[] GetReturnedAttributes(int eventCategory) => Live.GetReturnedAttributes(eventCategory);
        public void SelectReturnedAttributes(int eventCategory, int[] attributeIDs) => Live.SelectReturnedAttributes(eventCategory, attributeIDs);
        public void Refresh() => Live.Refresh();
        public void CancelRefresh() => Live.CancelRefresh();
    }
}
