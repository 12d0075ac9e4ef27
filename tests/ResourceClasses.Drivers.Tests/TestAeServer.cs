using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Opc;
using Opc.Ae;

namespace ResourceClasses.Drivers.Tests
{
    /// <summary>
    /// A small in-process Alarms and Events server that the classic stand-in finds by its ProgId: one area "Plant" with the
    /// source "Plant.Boiler"; Raise sends an event to every active subscription.
    /// </summary>
    [ProgId(ProgID), Guid(Clsid)]
    public class TestAeServer : Opc.Ae.IServer
    {
        public const string ProgID = "ResourceClassesTests.AeServer.1";
        public const string Clsid = "6C1B0C71-2A4E-4C0B-9E0A-7D2C1E5A0D04";

        private static readonly List<TestAeSubscription> Subscriptions = new List<TestAeSubscription>();

        /// <summary>Sends one simple event of the source to every active subscription.</summary>
        public static void Raise(string source, string message, int severity)
        {
            var notification = new EventNotification
            {
                SourceID = source, Message = message, Severity = severity, Time = DateTime.Now,
                EventType = EventType.Simple, Quality = Opc.Da.Quality.Good
            };
            TestAeSubscription[] live;
            lock (Subscriptions) live = Subscriptions.ToArray();
            foreach (TestAeSubscription s in live) s.Send(notification);
        }

        internal static void Remove(TestAeSubscription s) { lock (Subscriptions) Subscriptions.Remove(s); }

        public event ServerShutdownEventHandler ServerShutdown;

        public void Dispose() { }
        public string GetLocale() => "en-US";
        public string SetLocale(string locale) => "en-US";
        public string[] GetSupportedLocales() => new[] { "en-US" };
        public string GetErrorText(string locale, ResultID resultID) => resultID.ToString();

        public ServerStatus GetStatus() => new ServerStatus { ServerState = Opc.Da.serverState.running, VendorInfo = "Drivers tests", CurrentTime = DateTime.Now };

        public Opc.Ae.ISubscription CreateSubscription(SubscriptionState state)
        {
            var s = new TestAeSubscription(state);
            lock (Subscriptions) Subscriptions.Add(s);
            return s;
        }

        public int QueryAvailableFilters() => (int)FilterType.All;
        public Category[] QueryEventCategories(int eventType) => new Category[0];
        public string[] QueryConditionNames(int eventCategory) => new string[0];
        public string[] QuerySubConditionNames(string conditionName) => new string[0];
        public string[] QueryConditionNames(string sourceName) => new string[0];
        public Opc.Ae.Attribute[] QueryEventAttributes(int eventCategory) => new Opc.Ae.Attribute[0];
        public ItemUrl[] TranslateToItemIDs(string sourceName, int eventCategory, string conditionName, string subConditionName, int[] attributeIDs) => new ItemUrl[0];
        public Condition GetConditionState(string sourceName, string conditionName, int[] attributeIDs) => new Condition();
        public ResultID[] EnableConditionByArea(string[] areas) => areas.Select(a => ResultID.S_OK).ToArray();
        public ResultID[] DisableConditionByArea(string[] areas) => areas.Select(a => ResultID.S_OK).ToArray();
        public ResultID[] EnableConditionBySource(string[] sources) => sources.Select(a => ResultID.S_OK).ToArray();
        public ResultID[] DisableConditionBySource(string[] sources) => sources.Select(a => ResultID.S_OK).ToArray();
        public EnabledStateResult[] GetEnableStateByArea(string[] areas) => new EnabledStateResult[0];
        public EnabledStateResult[] GetEnableStateBySource(string[] sources) => new EnabledStateResult[0];
        public ResultID[] AcknowledgeCondition(string acknowledgerID, string comment, EventAcknowledgement[] conditions) => conditions.Select(c => ResultID.S_OK).ToArray();

        public BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter)
        {
            if (string.IsNullOrEmpty(areaID))
                return browseType == BrowseType.Area
                    ? new[] { new BrowseElement { Name = "Plant", QualifiedName = "Plant", NodeType = BrowseType.Area } }
                    : new BrowseElement[0];
            if (areaID == "Plant" && browseType == BrowseType.Source)
                return new[] { new BrowseElement { Name = "Boiler", QualifiedName = "Plant.Boiler", NodeType = BrowseType.Source } };
            return new BrowseElement[0];
        }

        public BrowseElement[] Browse(string areaID, BrowseType browseType, string browseFilter, int maxElements, out IBrowsePosition position)
        {
            position = null;
            return Browse(areaID, browseType, browseFilter);
        }

        public BrowseElement[] BrowseNext(int maxElements, ref IBrowsePosition position)
        {
            position = null;
            return new BrowseElement[0];
        }
    }

    /// <summary>An event subscription of the test server.</summary>
    public class TestAeSubscription : Opc.Ae.ISubscription
    {
        private SubscriptionState m_state;
        private SubscriptionFilters m_filters = new SubscriptionFilters();

        public TestAeSubscription(SubscriptionState state) { m_state = (SubscriptionState)state.Clone(); }

        public event EventChangedEventHandler EventChanged;

        internal void Send(EventNotification notification)
        {
            if (!m_state.Active) return;
            var copy = (EventNotification)notification.Clone();
            copy.ClientHandle = m_state.ClientHandle;
            EventChanged?.Invoke(new[] { copy }, false, false);
        }

        public void Dispose() => TestAeServer.Remove(this);
        public SubscriptionState GetState() => (SubscriptionState)m_state.Clone();

        public SubscriptionState ModifyState(int masks, SubscriptionState state)
        {
            if ((masks & (int)StateMask.Name) != 0) m_state.Name = state.Name;
            if ((masks & (int)StateMask.ClientHandle) != 0) m_state.ClientHandle = state.ClientHandle;
            if ((masks & (int)StateMask.Active) != 0) m_state.Active = state.Active;
            return GetState();
        }

        public SubscriptionFilters GetFilters() => (SubscriptionFilters)m_filters.Clone();
        public void SetFilters(SubscriptionFilters filters) => m_filters = (SubscriptionFilters)filters.Clone();
        public int[] GetReturnedAttributes(int eventCategory) => new int[0];
        public void SelectReturnedAttributes(int eventCategory, int[] attributeIDs) { }
        public void Refresh() { }
        public void CancelRefresh() { }
    }
}
