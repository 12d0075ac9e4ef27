/*
 * Wraps an OPC UA client Subscription and keeps FastItems, a map from monitored-item client
 * handles to the program's EItem objects, so that notifications from the server can be routed to
 * the right items and raised through DataChanged. Items are added by building MonitoredItem
 * objects, queueing them on the inner subscription, calling CreateItems when communication is
 * open, then recording each good result in FastItems and marking each bad one failed. Alarm and
 * condition items use an event filter; their notifications go through
 * m_MonitoredItem_Notification, FindEventType and ConstructEvent. When the server options ask for
 * polling, a System.Timers.Timer reads items every UpdateRate and raises DataChanged with what it
 * read. Adding, removing and enabling items take m_subscriptionlock, and a
 * BadSubscriptionIdInvalid error while adding makes ReEnable rebuild the inner subscription before
 * the add is retried.
 */
using Debugging;
using Opc.Ua;
using Opc.Ua.Client;
using Resources.Extensions;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;

namespace Resources
{
  /// <summary>
  /// Fields marked NonSerialized (the inner subscription, the event type cache and the poll timer)
  /// are left out when an instance is serialized. Only the properties and the remaining fields
  /// travel with it.
  /// </summary>
  [System.Serializable]
  /// <summary>
  /// The client implementation of a subscription
  /// </summary>
  public class UASubscription : ISubscription
  {
    #region Properties

    public string Alias { get; set; }

    /// <summary>
    /// This is the library subscription that every operation in the class goes through. ReEnable
    /// replaces it with a new copy, so a reference read earlier through InnerSubscription still
    /// points at the subscription that was removed from the session.
    /// </summary>
    [NonSerialized]
    private Subscription m_subscription;

    /// <summary>
    /// Gets/Sets the underlying subscription instance
    /// </summary>
    internal Subscription InnerSubscription
    {
      get { return m_subscription; }
      // Unlike the constructor, this setter does not set the new subscription's Handle back to
      // this wrapper.
      set { m_subscription = value; }
    }

    /// <summary>
    /// An event to notify applications when data has changed
    /// </summary>
    public event DataChange DataChanged;

    /// <summary>
    /// An event to notify applications when conditions/alarms have changed
    /// </summary>
    public event DataChange AlarmsConditionsUpdate;

    /// <summary>
    /// Serves as the poll timer interval in milliseconds when the timer is first created. It is
    /// also copied into the UpdateRate of each item that is added. Modify(int) changes the inner
    /// publishing interval but does not change this property.
    /// </summary>
    public int UpdateRate { get; set; }

    /// <summary>
    /// The underlying list of items
    /// </summary>
    public SafeList<EItem> Items
    {
      get
      {
        // A new SafeList is built from the current FastItems values on every read. Callers get a
        // snapshot, and changing that list does not change the subscription.
        return new SafeList<EItem>(FastItems.Values);
      }
      // Assigned values are discarded, so Items always reflects FastItems. The assignment in the
      // constructor has no effect.
      set { }
    }

    /// <summary>
    /// The underlying fast list of items
    /// </summary>
    public SafeDictionary<uint, EItem> FastItems { get; set; }

    /// <summary>
    /// The underlying fast list of items({BrowsePath, Item}
    /// </summary>
    public SafeDictionary<string, EItem> PollItems { get; set; }

    public EServer Server { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Set by Enable from the inner subscription's PublishingEnabled. It decides whether the poll
    /// timer runs, whether EnableItems does an initial read, and whether each timer tick reads
    /// anything.
    /// </summary>
    public bool Enabled { get; set; }

    public object Clienthandle { get; set; }

    #endregion

    #region Constructors, destructor, initialization

    /// <summary>
    /// Constructs the object with its update rate and an empty list of items
    /// </summary>
    /// <param name="subscription"></param>
    /// <param name="updaterate"></param>
    public UASubscription(EServer server, Subscription subscription, string name, int updaterate) :
        this(server, subscription, name, updaterate, null)
    {
    }

    /// <summary>
    /// Taken by AddItems, both AddACItems overloads, AddItemsPrototype, RemoveItems and
    /// EnableItems, so these never interleave on one instance. ReEnable, Modify, ReadItems and the
    /// timer callback do not take it.
    /// </summary>
    private object m_subscriptionlock = new object();


    #region Alarms and Conditions

    /// <summary>
    /// Caches, for each event type id already seen, the known type from KnownEventTypes that
    /// ConstructEvent maps it to. This spares a server browse for repeated event types.
    /// </summary>
    [NonSerialized]
    private Dictionary<NodeId, NodeId> m_eventTypeMappings = new Dictionary<NodeId, NodeId>();

    #endregion

    /// <summary>
    /// The subscription passed in must not be null, because its Handle is set here. The server is
    /// expected to be a UAServer, because the cast to UAServer is used throughout the class.
    /// </summary>
    public UASubscription(EServer server, Subscription subscription, string name, int updaterate, List<EItem> items)
    {
      LogTrace.WriteInfo("19051501 - " + name);

      m_subscription = subscription;

      Server = server;
      UpdateRate = updaterate;
      Name = name;

      Items = new SafeList<EItem>();
      // FastItems and PollItems must exist before AddItems runs below.
      FastItems = new SafeDictionary<uint, EItem>();
      PollItems = new SafeDictionary<string, EItem>();
      // Pointing the library subscription's Handle at this wrapper lets code that only receives
      // the library object find the wrapper again.
      m_subscription.Handle = this;

      // A null list creates the wrapper with no items. An empty list still runs through AddItems,
      // including its logging and timer start or stop.
      if (items != null)
        AddItems(items);
    }

    #endregion

    /// <summary>
    /// Hands the values straight to the server's WriteItems and reports true whatever that call
    /// did. Failures show up only as exceptions thrown by the server.
    /// </summary>
    public bool Write(List<ItemContainer> ItemValues)
    {
      (Server as UAServer).WriteItems(ItemValues);
      return true;
    }

    /// <summary>
    /// Adds the specified items
    /// </summary>
    /// <param name="items"></param>
    public bool AddItems(List<EItem> items)
    {
      lock (m_subscriptionlock)
      {
        LogTrace.WriteImportantInfo(
            "23111015 - Entering AddItems() " + Server.Url.ToString()
            + " Name: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + items.Count().ToString());

        LogTrace.WriteMethodLog(
            true,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + items.Count.ToString());
        // With no session the ?. yields null, which concatenates as an empty string, so the log
        // line still prints.
        LogTrace.WriteInfo("Innersubscription: " +
            m_subscription.Session?.Connected.ToString() +
            "Item count: " +
            m_subscription.MonitoredItemCount.ToString());
        // Create the monitored items on the server.
        bool bSuccess = true;
        // Set only when every item is a DiagnosticItem. In that case the poll timer start and stop
        // after the loop are skipped.
        bool bDiagnosticOnly = false;
        // Every path through the body ends in break except the BadSubscriptionIdInvalid handler,
        // which calls ReEnable and runs the whole add again from the top.
        while (true)
        {
          bSuccess = true;
          // Diagnostic items live only on the client. They get a random key in FastItems and are
          // never sent to the server.
          if (items.Exists(i => i is DiagnosticItem))
          // Diag items will have them stored differently to the communication driver.
          // They will only ever be client side so we add them to the fast list, something to be said for checking to ensure they are the right item perhaps?
          // Also, no point in 'Creating' them on the server.
          {
            var rnd = new Random();
            foreach (var item in items.Where(i => i is DiagnosticItem))
            {
              while (true)
              {
                // Random.Next excludes its upper bound, so keys fall in 100 to 9999. When a key is
                // already in FastItems, Add throws, the error is logged, and another key is drawn
                // until one is free.
                var key = (uint)rnd.Next(100, 10000);
                try
                {
                  FastItems.Add(key, item);
                  break;
                }
                catch (Exception ex)
                {
                  LogTrace.WriteError(
                      "An error occurred generating a client handle for item {0}. Error: {1}",
                      item.BrowsePath,
                      ex.Message);
                }
              }

              item.Subscription = this;
              item.Active = true;
              item.Enabled = true;
              // A diagnostic item with no value yet is given its reset value, so readers never see
              // null for it.
              if (item.Properties.Value == null)
              {
                ((DiagnosticItem)item).ResetValue();
              }
            }
            // When the list holds only diagnostic items there is nothing to create on the server,
            // so the loop ends with success.
            if (items.All(i => i is DiagnosticItem))
            {
              bSuccess = true;
              bDiagnosticOnly = true;
              break;
            }
          }
          // Only UAItem instances go on to the server. Items that are neither DiagnosticItem nor
          // UAItem are ignored by the rest of the method.
          var uaItems = items.Where(i => i is UAItem).ToList();
          List<MonitoredItem> mitems = new List<MonitoredItem>(uaItems.Count);
          // Only the first UA item of each attempt is logged, which keeps large adds from flooding
          // the log.
          bool bAddMessage = false;

          foreach (var item in uaItems)
          {
            if (!bAddMessage)
            {
              LogTrace.WriteImportantInfo(
                  "23111015.1 - add item "
                  + item.BrowsePath
                  + ". Server : "
                  + Server.Url.ToString());
              bAddMessage = true;
            }
            MonitoredItem mitem = new MonitoredItem();
            // Items whose DataType is ConditionState become event monitored items. CreateACItem
            // builds them from an event filter, and their notifications go to
            // m_MonitoredItem_Notification instead of OnDataChange.
            if (item.Properties.DataType == typeof(ConditionState))
            {
              mitem = CreateACItem(item as UAItem);
              mitem.Handle = item;
              mitem.Notification += new MonitoredItemNotificationEventHandler(m_MonitoredItem_Notification);
            }
            else
            {
              // The Handle ties the monitored item to its EItem, so that the results of
              // CreateItems can be mapped back to the item.
              mitem.Handle = item;
              mitem.StartNodeId = (NodeId)(item as UAItem).Item.NodeId;
              mitem.DisplayName = item.UserFriendlyName;
              mitem.NodeClass = NodeClass.Variable;
              // EnableOnAdd decides whether the item starts out reporting or is created disabled.
              // The item's Enabled flag is later derived from this mode.
              mitem.MonitoringMode = (item.EnableOnAdd) ? MonitoringMode.Reporting : MonitoringMode.Disabled;
              mitem.QueueSize = item.BufferSize;
              // The server queue holds BufferSize values, and on overflow the oldest value is
              // dropped, so the newest reading always survives.
              mitem.DiscardOldest = true;
            }
            mitems.Add(mitem);
          }
          try
          {
            // Becomes true only when a failed item is kept because Server.bReconnectFailtoAdd is
            // set. It then drives the move to the Reconnecting state below.
            bool success = false;
            LogTrace.WriteImportantInfo(
                 "23111009 - m_subscription.AddItems()");
            // This only queues the monitored items on the client-side subscription. Nothing
            // reaches the server until CreateItems runs.
            m_subscription.AddItems(mitems);

            IList<MonitoredItem> monitoredItems = null;

            LogTrace.WriteImportantInfo(
                "23111010 - Calling inner subscription CreateItems");

            // If communication is closed, CreateItems is not called and monitoredItems stays null.
            // The items then remain queued on the inner subscription, never enter FastItems, and
            // bSuccess stays true.
            if ((Server as UAServer).CommunicationOpen)
            {
              // With PollServer set, CreateItems is not called here either, so none of these items
              // are recorded in FastItems by this method.
              if (Server.Options.PollServer)
              {

              }
              else
              {
                monitoredItems = m_subscription.CreateItems();

              }
            }
            else
            {
              LogTrace.WriteError(
                  "23111011 - The communication was not open, Items were not created.");
            }

            LogTrace.WriteImportantInfo(
                "23111012 - Finished inner subscription CreateItems");

            bool addException = false;
            if (monitoredItems != null)
            {
              foreach (var mitem in monitoredItems)
              {
                var item = (EItem)mitem.Handle;
                // Each created monitored item carries its own status. Items are judged one by one,
                // so one bad node does not fail the rest of the batch.
                if (ServiceResult.IsGood(mitem.Status.Error))
                {
                  LogTrace.WriteInfo(
                      string.Format(
                          "Status returned successful from CreateItems for item: \"{0}\"",
                          mitem.ResolvedNodeId.Identifier));
                  item.Properties.UpdateRate = this.UpdateRate;
                  // The key is the library-assigned ClientHandle, which OnDataChange later uses to
                  // find the item. A key already present makes Add throw, and that is handled by
                  // the general catch below.
                  FastItems.Add(mitem.ClientHandle, item);

                  item.Subscription = this;
                  item.Active = true;
                  // For example, an item added with EnableOnAdd false is created in Disabled mode
                  // and ends up with Enabled false, even though it is Active.
                  item.Enabled =
                      (mitem.MonitoringMode == MonitoringMode.Reporting);
                  item.State = EItem.ItemState.Asynchronous;
                  item.BState = Resource.BaseState.None;
                  item.Properties.ResultID = 0;
                  (item as UAItem).MonitoredItem = mitem;
                  // bSuccess is reassigned for every item, so the return value follows the last
                  // item in the result list. For results good, bad, good, the method returns true.
                  bSuccess = true;
                }
                else
                {
                  // Only the first failure in a batch is logged by name. The others are recorded
                  // only in each item's state and ResultID.
                  if (!addException)
                  {
                    addException = true;
                    LogTrace.WriteError(
                        $"{LogTrace.GetCurrentMethod()}: Item failed to add for item: \"{mitem.ResolvedNodeId.Identifier}\"");
                  }
                  item.Active = false;
                  item.BState = Resource.BaseState.Fail;
                  item.State = EItem.ItemState.Fail;
                  (item as UAItem).MonitoredItem = null;
                  bSuccess = false;
                  // When this option is set, the failed item stays in FastItems and stays attached
                  // to the subscription, so a later reconnect can recreate it. Otherwise its
                  // monitored item is dropped from the inner subscription.
                  if (Server.bReconnectFailtoAdd)
                  {
                    FastItems.Add(mitem.ClientHandle, item);
                    item.Subscription = this;
                    success = true;
                  }
                  else
                  {
                    m_subscription.RemoveItem(mitem);
                  }
                  item.CheckException(new ServiceResultException(mitem.Status.Error));
                  // The numeric status code of the failure is kept on the item so callers can
                  // report why it was not added.
                  item.Properties.ResultID = (int)mitem.Status.Error.Code;
                }
              }
            }

            if (success)
            {
              // The state is only switched once. If the server is already reconnecting, the log
              // entry and the assignment are skipped.
              if (Server.State != EServer.ServerState.Reconnecting)
              {
                LogTrace.WriteError(
                    "18062601 - There were items that failed to add. Option to reconnect on failed items being sent to " +
                    Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);

                Server.State = EServer.ServerState.Reconnecting;
              }
            }

            // add new monitored items.
            break;
          }
          catch (ServiceResultException srvEx)
          {
            LogTrace.WriteError(
                                   "An exception occurred in the Additems method: " +
                                   srvEx.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.InnerException?.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.Result.StatusCode.ToString());

            // An invalid subscription id means the server no longer knows this subscription.
            // ReEnable builds and creates a new one, and continue repeats the whole add, including
            // the diagnostic item keys, against it.
            if (srvEx.StatusCode == StatusCodes.BadSubscriptionIdInvalid)
            {
              ReEnable();
              continue;
            }

            var atWriteOnce = false;
            // For any other service error, every UA item in this call gets the error's status code
            // as its ResultID. Only the first item is logged.
            Server.CheckException(srvEx, false);
            foreach (var item in uaItems)
            {
              if (!atWriteOnce)
              {
                atWriteOnce = true;
                LogTrace.WriteError(
                    $"Item ID:{item?.BrowsePath} - Item nodeID:{(item as UAItem)?.Item.NodeId?.ToString()}");
              }

              item.Properties.ResultID = (int)srvEx.StatusCode;
            }

            break;
          }
          catch (Exception ex)
          {
            // The ResultID for an unexpected error is taken from the head of the server's
            // ResourceInfo queue after CheckException has handled the exception. The try block
            // keeps a failure while reading that queue from escaping AddItems.
            Server.CheckException(ex, false);

            try
            {
              uaItems.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);
            }
            catch (Exception)
            {
              //do nothing
            }

            LogTrace.WriteError(
                                   "23090701 - There was an error trying to add the items. Server: " +
                                   Server.UserFriendlyName + " Item count: " + items.Count().ToString());

            break;
          }
        }
        // Runs once, after the loop has ended. An add that held only diagnostic items leaves the
        // poll timer as it was.
        if (!bDiagnosticOnly)
        {
          // The timer runs only while the subscription is enabled and the server is set to
          // polling. In every other case it is stopped.
          if (Enabled && Server.Options.PollServer)
          {
            StartSyncReadThread();
          }
          else
          {
            StopSyncReadThread();
          }
        }
        Server.UpdateActiveItemDiagnostic();
        LogTrace.WriteMethodLog(
            false,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + items.Count.ToString());

        return bSuccess;
      }
    }

    /// <summary>
    /// Builds an event monitored item for one condition item. The filter's area is the item's own
    /// node, all severities are kept, suppressed or shelved conditions are ignored, and only
    /// ConditionType events are asked for. The filter is stored on the item so it can be reused
    /// later.
    /// </summary>
    private MonitoredItem CreateACItem(UAItem item)
    {
      FilterDefinition filter = new FilterDefinition();
      filter.AreaId = (NodeId)item.Item.NodeId;
      filter.Severity = EventSeverity.Min;
      filter.IgnoreSuppressedOrShelved = true;
      filter.EventTypes = new NodeId[1] { ObjectTypeIds.ConditionType };
      // The two parsed node ids are passed to ConstructSelectClauses in addition to the standard
      // condition and alarm types. Their meaning is defined by the server, not by this class.
      filter.SelectClauses = filter.ConstructSelectClauses(Server.Pointer as UASession, NodeId.Parse("ns=2;s=4:2"), NodeId.Parse("ns=2;s=4:1"), ObjectTypeIds.DialogConditionType, ObjectTypeIds.ExclusiveLimitAlarmType, ObjectTypeIds.NonExclusiveLimitAlarmType);
      // The monitored item is created against the current session cast to UASession. A session of
      // another type reaches the filter as null.
      MonitoredItem monitoredItem = filter.CreateMonitoredItem(Server.Pointer as UASession);

      item.FilterDefinition = filter;

      return monitoredItem;
    }

    /// <summary>
    /// Builds one condition UAItem and one event monitored item per area, without contacting the
    /// server. The i-th item matches the i-th monitored item. A null entry in Areas makes the
    /// Server object the area for that filter.
    /// </summary>
    public List<EItem> CreateACItems(List<EBranch> Areas, out List<MonitoredItem> mitems)
    {
      mitems = new List<MonitoredItem>(Areas.Count);
      List<EItem> acItems = new List<EItem>(Areas.Count);
      bool add = false;
      // The foreach casts each EBranch to UABranch, so an element of any other branch type throws
      // InvalidCastException.
      foreach (UABranch area in Areas)
      {
        if (!add)
        {
          LogTrace.WriteImportantInfo(
              "23111015.1 - add item "
              + area?.BrowsePath
              + ". Server : "
              + Server.Url.ToString());
          add = true;
        }
        FilterDefinition filter = new FilterDefinition();
        // Falling back to ObjectIds.Server when the area is null subscribes to conditions for the
        // whole server address space.
        filter.AreaId = area == null ? ObjectIds.Server : (NodeId)area.NodeIdentifier.NodeId;
        filter.Severity = EventSeverity.Min;
        filter.IgnoreSuppressedOrShelved = true;
        filter.EventTypes = new NodeId[1] { ObjectTypeIds.ConditionType };
        filter.SelectClauses = filter.ConstructSelectClauses(Server.Pointer as UASession, ObjectTypeIds.DialogConditionType, ObjectTypeIds.ExclusiveLimitAlarmType, ObjectTypeIds.NonExclusiveLimitAlarmType);
        MonitoredItem monitoredItem = filter.CreateMonitoredItem(Server.Pointer as UASession);
        // The reference gives the new UAItem the area's node id and original name. A null area
        // yields null names.
        ReferenceDescription reference = new ReferenceDescription()
        {
          NodeId = (ExpandedNodeId)filter.AreaId,
          BrowseName = new QualifiedName(area?.GetOriginalName),
          DisplayName = new LocalizedText(area?.GetOriginalName),
        };
        
        UAItem result = new UAItem(Server, reference);
        result.Properties.DataType = typeof(ConditionState);
        result.FilterDefinition = filter;
        result.MonitoredItem = monitoredItem;
        // The Handle and the Notification handler let m_MonitoredItem_Notification find this
        // UAItem when an event arrives for it.
        monitoredItem.Handle = result;
        monitoredItem.Notification +=
                  new MonitoredItemNotificationEventHandler
                  (m_MonitoredItem_Notification);

        acItems.Add(result);
        
        mitems.Add(monitoredItem);
        
      }

      return acItems;
    }

    /// <summary>
    /// Creates a new event monitored item for each existing condition item from the
    /// FilterDefinition the item already holds. That filter must not be null. The same list is
    /// returned with each item's MonitoredItem replaced.
    /// </summary>
    public List<UAItem> CreateACItems(List<UAItem> PremadeAreas, out List<MonitoredItem> mitems)
    {
      mitems = new List<MonitoredItem>(PremadeAreas.Count);
      bool add = false;
      foreach (UAItem item in PremadeAreas)
      {
        if (!add)
        {
          LogTrace.WriteImportantInfo(
              "23111015.1 - add item "
              + item.BrowsePath
              + ". Server : "
              + Server.Url.ToString());
          add = true;
        }
        MonitoredItem monitoredItem = item.FilterDefinition.CreateMonitoredItem(Server.Pointer as UASession);

        item.Properties.DataType = typeof(ConditionState);
        item.MonitoredItem = monitoredItem;
        monitoredItem.Handle = item;
        monitoredItem.Notification +=
                  new MonitoredItemNotificationEventHandler
                  (m_MonitoredItem_Notification);

        mitems.Add(monitoredItem);
        
      }

      return PremadeAreas;
    }

    public void UpdateFilter(Resource area)
    {
      if (m_subscription != null)
      {

      }
    }

    /// <summary>
    /// Follows the same create-and-record steps as AddItems, but the items are built from areas by
    /// CreateACItems and there is no diagnostic handling. The created items are returned whether or
    /// not they were created on the server, with their State and ResultID showing the outcome.
    /// </summary>
    public List<EItem> AddACItems(List<EBranch> Areas)
    {
      lock (m_subscriptionlock)
      {
        LogTrace.WriteImportantInfo(
                      "23111015 - Entering AddItems() " + Server.Url.ToString()
                      + " Name: "
                      + Name
                      + " enabled= "
                      + Enabled.ToString()
                      + " Updaterate= "
                      + UpdateRate.ToString()
                      + " Item Count: "
                      + Areas.Count().ToString());

        LogTrace.WriteMethodLog(
            true,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + Areas.Count.ToString());
        LogTrace.WriteInfo("Innersubscription: " +
            m_subscription.Session?.Connected.ToString() +
            "Item count: " +
            m_subscription.MonitoredItemCount.ToString());
        // Create the monitored items on the server.
        bool bSuccess = true;
        List<EItem> items;
        while (true)
        {
          bSuccess = true;

          List<MonitoredItem> mitems = new List<MonitoredItem>(Areas.Count);
          items = new List<EItem>(Areas.Count);
          // A retry after ReEnable builds fresh items and monitored items, so the list returned is
          // always the one from the last attempt.
          items = CreateACItems(Areas, out mitems);
          try
          {
            bool success = false;
            LogTrace.WriteImportantInfo(
                 "23111009 - m_subscription.AddItems()");
            m_subscription.AddItems(mitems);

            IList<MonitoredItem> monitoredItems = null;

            LogTrace.WriteImportantInfo(
                "23111010 - Calling inner subscription CreateItems");

            if ((Server as UAServer).CommunicationOpen)
            {
              if (Server.Options.PollServer)
              {

              }
              else
              {
                monitoredItems = m_subscription.CreateItems();

              }
            }
            else
            {
              LogTrace.WriteError(
                  "23111011 - The communication was not open, Items were not created.");
            }

            LogTrace.WriteImportantInfo(
                "23111012 - Finished inner subscription CreateItems");

            bool addException = false;
            if (monitoredItems != null)
            {
              foreach (var mitem in monitoredItems)
              {
                var item = (EItem)mitem.Handle;
                if (ServiceResult.IsGood(mitem.Status.Error))
                {
                  LogTrace.WriteInfo(
                      string.Format(
                          "Status returned successful from CreateItems for item: \"{0}\"",
                          mitem.ResolvedNodeId.Identifier));

                  item.Properties.UpdateRate = this.UpdateRate;

                  // Condition items are keyed by client handle too, so
                  // m_MonitoredItem_Notification can look them up through ContainsKey.
                  FastItems.Add(mitem.ClientHandle, item);

                  item.Subscription = this;
                  item.Active = true;
                  item.Enabled =
                      (mitem.MonitoringMode == MonitoringMode.Reporting);
                  item.State = EItem.ItemState.Asynchronous;
                  item.BState = Resource.BaseState.None;
                  item.Properties.ResultID = 0;
                  (item as UAItem).MonitoredItem = mitem;
                  bSuccess = true;
                }
                else
                {
                  if (!addException)
                  {
                    addException = true;
                    LogTrace.WriteError(
                        $"{LogTrace.GetCurrentMethod()}: Item failed to add for item: \"{mitem.ResolvedNodeId.Identifier}\"");
                  }
                  item.Active = false;
                  item.BState = Resource.BaseState.Fail;
                  item.State = EItem.ItemState.Fail;
                  (item as UAItem).MonitoredItem = null;
                  bSuccess = false;
                  if (Server.bReconnectFailtoAdd)
                  {
                    FastItems.Add(mitem.ClientHandle, item);
                    item.Subscription = this;
                    success = true;
                  }
                  else
                  {
                    m_subscription.RemoveItem(mitem);
                  }
                  item.CheckException(new ServiceResultException(mitem.Status.Error));
                }
              }
            }

            if (success)
            {
              if (Server.State != EServer.ServerState.Reconnecting)
              {
                LogTrace.WriteError(
                    "18062601 - There were items that failed to add. Option to reconnect on failed items being sent to " +
                    Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);

                Server.State = EServer.ServerState.Reconnecting;
              }
            }

            // add new monitored items.
            break;
          }
          catch (ServiceResultException srvEx)
          {
            LogTrace.WriteError(
                                   "An exception occurred in the Additems method: " +
                                   srvEx.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.InnerException?.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.Result.StatusCode.ToString());

            if (srvEx.StatusCode == StatusCodes.BadSubscriptionIdInvalid)
            {
              ReEnable();
              continue;
            }

            bool atWriteOnce = false;
            Server.CheckException(srvEx, false);
            foreach (var item in items)
            {
              if (!atWriteOnce)
              {
                atWriteOnce = true;
                LogTrace.WriteError(
                    string.Format(
                        "Item ID:{0} - Item nodeID:{1}",
                        item?.BrowsePath,
                        (item as UAItem)?.Item.NodeId?.ToString()));
              }

              item.Properties.ResultID = (int)srvEx.StatusCode;
            }

            break;
          }
          catch (Exception ex)
          {
            Server.CheckException(ex, false);
            items.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);

            LogTrace.WriteError(
                                   "23090701 - There was an error trying to add the items. Server: " +
                                   Server.UserFriendlyName + " Item count: " + Areas.Count().ToString());

            break;
          }
        }
        // Unlike AddItems, this overload always starts or stops the poll timer after adding.
        if (Enabled && Server.Options.PollServer)
        {
          StartSyncReadThread();
        }
        else
        {
          StopSyncReadThread();
        }

        Server.UpdateActiveItemDiagnostic();

        LogTrace.WriteMethodLog(
            false,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + Areas.Count.ToString());

        return items;
      }

    }

    /// <summary>
    /// Adds condition items that already carry a FilterDefinition. Each one gets a new monitored
    /// item from CreateACItems, and the method returns the same list it was given, updated in
    /// place.
    /// </summary>
    public List<UAItem> AddACItems(List<UAItem> Areas)
    {
      lock (m_subscriptionlock)
      {
        LogTrace.WriteImportantInfo(
                      "23111015 - Entering AddItems() " + Server.Url.ToString()
                      + " Name: "
                      + Name
                      + " enabled= "
                      + Enabled.ToString()
                      + " Updaterate= "
                      + UpdateRate.ToString()
                      + " Item Count: "
                      + Areas.Count().ToString());

        LogTrace.WriteMethodLog(
            true,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + Areas.Count.ToString());
        LogTrace.WriteInfo("Innersubscription: " +
            m_subscription.Session?.Connected.ToString() +
            "Item count: " +
            m_subscription.MonitoredItemCount.ToString());
        // Create the monitored items on the server.
        bool bSuccess = true;
        while (true)
        {
          bSuccess = true;

          List<MonitoredItem> mitems = new List<MonitoredItem>(Areas.Count);
          // The return value is not needed, because CreateACItems updates the items in Areas
          // directly and only the monitored items are used from here on.
          CreateACItems(Areas, out mitems);
          try
          {
            bool success = false;
            LogTrace.WriteImportantInfo(
                 "23111009 - m_subscription.AddItems()");
            m_subscription.AddItems(mitems);

            IList<MonitoredItem> monitoredItems = null;

            LogTrace.WriteImportantInfo(
                "23111010 - Calling inner subscription CreateItems");

            if ((Server as UAServer).CommunicationOpen)
            {
              if (Server.Options.PollServer)
              {

              }
              else
              {
                monitoredItems = m_subscription.CreateItems();

              }
            }
            else
            {
              LogTrace.WriteError(
                  "23111011 - The communication was not open, Items were not created.");
            }

            LogTrace.WriteImportantInfo(
                "23111012 - Finished inner subscription CreateItems");

            bool addException = false;
            if (monitoredItems != null)
            {
              foreach (var mitem in monitoredItems)
              {
                var item = (EItem)mitem.Handle;
                if (ServiceResult.IsGood(mitem.Status.Error))
                {
                  LogTrace.WriteInfo(
                      string.Format(
                          "Status returned successful from CreateItems for item: \"{0}\"",
                          mitem.ResolvedNodeId.Identifier));

                  item.Properties.UpdateRate = this.UpdateRate;

                  FastItems.Add(mitem.ClientHandle, item);

                  item.Subscription = this;
                  item.Active = true;
                  item.Enabled =
                      (mitem.MonitoringMode == MonitoringMode.Reporting);
                  item.State = EItem.ItemState.Asynchronous;
                  item.BState = Resource.BaseState.None;
                  item.Properties.ResultID = 0;
                  (item as UAItem).MonitoredItem = mitem;
                  bSuccess = true;
                }
                else
                {
                  if (!addException)
                  {
                    addException = true;
                    LogTrace.WriteError(
                        $"{LogTrace.GetCurrentMethod()}: Item failed to add for item: \"{mitem.ResolvedNodeId.Identifier}\"");
                  }
                  item.Active = false;
                  item.BState = Resource.BaseState.Fail;
                  item.State = EItem.ItemState.Fail;
                  (item as UAItem).MonitoredItem = null;
                  bSuccess = false;

                  if (Server.bReconnectFailtoAdd)
                  {
                    FastItems.Add(mitem.ClientHandle, item);
                    item.Subscription = this;
                    success = true;
                  }
                  else
                  {
                    m_subscription.RemoveItem(mitem);
                  }
                  item.CheckException(new ServiceResultException(mitem.Status.Error));
                }
              }
            }

            if (success)
            {
              if (Server.State != EServer.ServerState.Reconnecting)
              {
                LogTrace.WriteError(
                    "18062601 - There were items that failed to add. Option to reconnect on failed items being sent to " +
                    Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);

                Server.State = EServer.ServerState.Reconnecting;
              }
            }

            // add new monitored items.
            break;
          }
          catch (ServiceResultException srvEx)
          {
            LogTrace.WriteError(
                                   "An exception occurred in the Additems method: " +
                                   srvEx.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.InnerException?.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.Result.StatusCode.ToString());

            if (srvEx.StatusCode == StatusCodes.BadSubscriptionIdInvalid)
            {
              ReEnable();
              continue;
            }

            bool atWriteOnce = false;
            Server.CheckException(srvEx, false);
            foreach (var item in Areas)
            {
              if (!atWriteOnce)
              {
                atWriteOnce = true;
                LogTrace.WriteError(
                    string.Format(
                        "Item ID:{0} - Item nodeID:{1}",
                        item?.BrowsePath,
                        (item as UAItem)?.Item.NodeId?.ToString()));
              }

              item.Properties.ResultID = (int)srvEx.StatusCode;
            }

            break;
          }
          catch (Exception ex)
          {
            Server.CheckException(ex, false);
            Areas.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);

            LogTrace.WriteError(
                                   "23090701 - There was an error trying to add the items. Server: " +
                                   Server.UserFriendlyName + " Item count: " + Areas.Count().ToString());

            break;
          }
        }
        if (Enabled && Server.Options.PollServer)
        {
          StartSyncReadThread();
        }
        else
        {
          StopSyncReadThread();
        }

        Server.UpdateActiveItemDiagnostic();

        LogTrace.WriteMethodLog(
            false,
            "AddItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + Areas.Count.ToString());

        return Areas;
      }

    }

    #region Prototype AddItems

    /// <summary>
    /// A variant of AddItems. With PollServer set, UA items skip the server and go straight to
    /// PollItems. Otherwise, items the server rejects with BadTooManyMonitoredItems are moved into
    /// PollItems for polling. It does not stop the poll timer.
    /// </summary>
    public bool AddItemsPrototype(List<EItem> items)
    {
      lock (m_subscriptionlock)
      {
        LogTrace.WriteImportantInfo(
            $"23111015 - Entering AddItems() {Server.Url.ToString()} Name: {Name} enabled= {Enabled} Updaterate= {UpdateRate} Item Count: {items.Count()}");

        LogTrace.WriteMethodEnteringLog($"{Server.Url}: {nameof(Name)}: \"{Name}\" {nameof(Enabled)}: \"{Enabled}\" {nameof(UpdateRate)}: \"{UpdateRate}\" Item count: {items.Count}");

        LogTrace.WriteInfo($"Innersubscription: {m_subscription.Session?.Connected} Item count: {m_subscription.MonitoredItemCount}");

        bool bSuccess;

        while (true)
        {
          bSuccess = true;

          if (items.Exists(i => i is DiagnosticItem))
          {
            var rnd = new Random();
            foreach (var item in items)
            {
              // The pattern match both skips items that are not diagnostic items and gives a typed
              // variable for ResetValue.
              if (!(item is DiagnosticItem diagnosticItem)) continue;

              while (true)
              {
                var key = (uint)rnd.Next(100, 10000);

                try
                {
                  FastItems.Add(key, diagnosticItem);

                  break;
                }
                catch (Exception ex)
                {
                  LogTrace.WriteError($"An error occurred generating a client handle for item \"{item.BrowsePath}\". Error: {ex}");
                }
              }

              item.Subscription = this;
              item.Active = true;
              item.Enabled = true;

              if (item.Properties.Value == null)
                diagnosticItem.ResetValue();
            }
            if (items.All(i => i is DiagnosticItem))
            {
              bSuccess = true;

              break;
            }
          }
          var uaItems = items.Where(i => i is UAItem).ToList();
          // In polling mode nothing is created on the server. The timer is started first when the
          // subscription is enabled, then the UA items are registered for polling, and the loop
          // ends.
          if (Server.Options.PollServer)
          {
            try
            {
              if (Enabled) StartSyncReadThread();

              AddPollingItems(uaItems);

              bSuccess = true;
            }
            catch (Exception ex)
            {
              LogTrace.WriteError(ex);
            }

            break;
          }
          var monitoredItems = new List<MonitoredItem>(uaItems.Count);

          foreach (UAItem item in uaItems)
          {
            LogTrace.WriteImportantInfo($"23111015.1 - Add item \"{item.BrowsePath}\" from server \"{Server.Url}\"");

            var monitoredItem = new MonitoredItem
            {
              Handle = item,
              StartNodeId = (NodeId)item.Item.NodeId,
              DisplayName = item.UserFriendlyName,
              MonitoringMode = item.EnableOnAdd ? MonitoringMode.Reporting : MonitoringMode.Disabled,
              QueueSize = item.BufferSize,
              DiscardOldest = true,
              NodeClass = NodeClass.Variable
            };

            monitoredItems.Add(monitoredItem);
          }

          try
          {
            var success = false;

            LogTrace.WriteImportantInfo(
                 "23111009 - m_subscription.AddItems()");

            m_subscription.AddItems(monitoredItems);

            IList<MonitoredItem> monitoredItemsCreated = null;

            LogTrace.WriteImportantInfo("23111010 - Calling inner subscription CreateItems");

            if ((Server as UAServer).CommunicationOpen)
              monitoredItemsCreated = m_subscription.CreateItems();
            else
              LogTrace.WriteError("23111011 - The communication was not open, items were not created.");

            LogTrace.WriteImportantInfo("23111012 - Finished inner subscription CreateItems");

            var pollItems = new List<EItem>();

            if (monitoredItemsCreated != null)
            {
              foreach (var mitem in monitoredItemsCreated)
              {
                // Monitored items whose Handle is not a UAItem are skipped, so they get neither a
                // FastItems entry nor a state change.
                if (!(mitem.Handle is UAItem uaItem)) continue;

                if (ServiceResult.IsGood(mitem.Status.Error))
                {
                  LogTrace.WriteInfo(
                      $"Status returned successful from CreateItems for item: \"{mitem.ResolvedNodeId.Identifier}\"");

                  uaItem.Properties.UpdateRate = UpdateRate;
                  FastItems.Add(mitem.ClientHandle, uaItem);

                  uaItem.Subscription = this;
                  uaItem.Active = true;
                  uaItem.Enabled = (mitem.MonitoringMode == MonitoringMode.Reporting);
                  uaItem.State = EItem.ItemState.Asynchronous;
                  uaItem.BState = Resource.BaseState.None;
                  uaItem.Properties.ResultID = 0;
                  uaItem.MonitoredItem = mitem;
                  bSuccess = true;
                }
                else
                {
                  LogTrace.WriteError($"{LogTrace.GetCurrentMethod()}: Failed to add {mitem.GetType().Name} \"{mitem.ResolvedNodeId.Identifier}\"");

                  uaItem.Active = false;
                  uaItem.BState = Resource.BaseState.Fail;
                  uaItem.State = EItem.ItemState.Fail;
                  uaItem.MonitoredItem = null;
                  bSuccess = false;

                  if (Server.bReconnectFailtoAdd)
                  {
                    FastItems.Add(mitem.ClientHandle, uaItem);
                    uaItem.Subscription = this;
                    success = true;
                  }
                  else
                  {
                    m_subscription.RemoveItem(mitem);
                  }
                  uaItem.CheckException(new ServiceResultException(mitem.Status.Error));
                }

                // An item refused only because the server holds too many monitored items is first
                // marked failed above. AddPollingItems then resets it to Active, Enabled and
                // Synchronous and files it in PollItems, unless its BrowsePath is already there.
                if (mitem.Status.Error.StatusCode.Code == StatusCodes.BadTooManyMonitoredItems)
                  pollItems.Add(uaItem);
              }

              //Add these items to the synchronous/polling queue
              AddPollingItems(pollItems);
            }

            // Moves the server to Reconnecting only when a failed item was kept and the server is
            // not already in that state.
            if (success && Server.State != EServer.ServerState.Reconnecting)
            {
              LogTrace.WriteError(
                  "18062601 - There were items that failed to add. Option to reconnect on failed items being sent to \"" +
                  Server.UserFriendlyName + "\" on computer \"" + Server.Computer.BrowsePath + "\"");

              Server.State = EServer.ServerState.Reconnecting;
            }

            break;
          }
          catch (ServiceResultException srvEx)
          {
            LogTrace.WriteError(
                                   "An exception occurred in the Additems method: " +
                                   srvEx.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.InnerException?.Message);

            LogTrace.WriteError(
                                  "An exception occurred in the Additems method: " +
                                  srvEx.Result.StatusCode.ToString());

            if (srvEx.StatusCode == StatusCodes.BadSubscriptionIdInvalid)
            {
              ReEnable();
              continue;
            }

            bool atWriteOnce = false;
            Server.CheckException(srvEx, false);
            foreach (var item in uaItems)
            {
              if (!atWriteOnce)
              {
                atWriteOnce = true;
                LogTrace.WriteError(
                    $"Item ID:{item?.BrowsePath} - Item nodeID:{(item as UAItem)?.Item.NodeId?.ToString()}");
              }

              item.Properties.ResultID = (int)srvEx.StatusCode;
            }

            break;
          }
          catch (Exception ex)
          {
            Server.CheckException(ex, false);
            uaItems.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);

            LogTrace.WriteError($"23090701 - There was an error trying to add the items. Server: \"{Server.UserFriendlyName}\" Item count: {items.Count}");

            break;
          }
        }

        Server.UpdateActiveItemDiagnostic();

        LogTrace.WriteMethodLeavingLog($"{nameof(Name)}: \"{Name}\" {nameof(Enabled)}: \"{Enabled}\" {nameof(UpdateRate)}: \"{UpdateRate}\" Item count: {items.Count}");

        return bSuccess;
      }
    }
    #endregion

    /// <summary>
    /// Rebuilds the subscription on the server. The old one is removed from the session, and a
    /// failure there is only logged. A copy that keeps the event handlers is added and created, and
    /// FastItems is refilled from the copy's monitored items. Diagnostic items, which have no
    /// monitored item, are dropped by the Clear.
    /// </summary>
    public void ReEnable()
    {
      try
      {
        ((Server as UAServer).Pointer as Session).RemoveSubscription(m_subscription);
      }
      catch (Exception e)
      {
        LogTrace.WriteError("An error occurred attempting to remove the old subscription: " + e.ToString());
      }

      try
      {
        // Create a new subscription object and copy the settings from the original.
        m_subscription = new Subscription(m_subscription, true);
        ((Server as UAServer).Pointer as Session).AddSubscription(m_subscription);

        m_subscription.Create();

        FastItems.Clear();
        foreach (MonitoredItem m in m_subscription.MonitoredItems)
        {
          // Each entry is keyed by the copied monitored item's ClientHandle. A Handle that is not
          // a UAItem is stored as a null value.
          FastItems.Add(m.ClientHandle, m.Handle as UAItem);
        }
      }
      catch (Exception e)
      {
        LogTrace.WriteError("An error occurred attempting to re-enable the subscription: " + e.ToString());
      }
    }

    /// <summary>
    /// Removes items from the inner subscription and deletes them on the server when the session is
    /// live, then detaches each removed UA item locally. Returns false, with nothing detached, if
    /// removing or deleting throws.
    /// </summary>
    public bool RemoveItems(List<EItem> items)
    {
      lock (m_subscriptionlock)
      {
        LogTrace.WriteMethodEnteringLog($"Removing {items.Count} item(s) from subscription: {Name}");

        var mitems = new List<MonitoredItem>();

        if (m_subscription != null)
        {
          foreach (EItem item in items)
          {
            if (item is UAItem uaItem)
            {
              // A UAItem whose MonitoredItem is null still adds a null entry, so that positions
              // keep matching the UA items for the cleanup loop below.
              MonitoredItem mitem = uaItem.MonitoredItem;
              mitems.Add(mitem);
            }
            else
            {
              if (!(item is DiagnosticItem))
                LogTrace.WriteError($"An item of type \"{item.GetType().Name}\" is being removed from subscription [{GetType().Name}]: {Name}. ");

              // Items without a monitored item are found by value in FastItems and removed by
              // their key.
              if (FastItems.TryGetKeyOf(item, out var clientHandle))
              {
                FastItems.Remove(clientHandle);
                LogTrace.WriteInfo($"Removed \"{item.BrowsePath}\" from subscription: {Name}");
              }
            }
          }

          if (mitems.Any())
          {
            try
            {
              m_subscription.RemoveItems(mitems);

              // Deletion on the server is skipped when the session is missing, disposed or closed.
              // The items are still removed locally.
              if (m_subscription.Session != null
                  && !m_subscription.Session.Disposed
                  && (Server as UAServer).CommunicationOpen)
              {
                m_subscription.DeleteItems();
              }
            }
            catch (Exception ex)
            {
              Server.CheckException(ex, false);
              return false;
            }
          }
        }

        // mitems holds one entry per UA item, in the order of the UA items in the list.
        var uaitems = items.OfType<UAItem>().ToList();
        // If m_subscription is null, mitems is empty and no UA item is detached, although the
        // method still returns true.
        for (int i = 0; i < mitems.Count; i++)
        {
          if (mitems[i] == null) continue;//Some items may not have been found when the subscription was lost

          // Each detached item has its watchdog stopped, is removed from the server's active set
          // and is left Disconnected, and its client handle is removed from FastItems.
          uaitems[i].Watchdog.Stop();
          uaitems[i].Active = false;
          uaitems[i].Enabled = false;
          uaitems[i].Subscription = null;
          Server.ActiveItems.Remove(uaitems[i]);
          uaitems[i].State = EItem.ItemState.Disconnected;

          FastItems.Remove(mitems[i].ClientHandle);
        }

        Server.UpdateActiveItemDiagnostic();
        LogTrace.WriteMethodLeavingLog("");

        return true;
      }
    }

    /// <summary>
    /// This calls the publish command to cause a data refresh.
    /// </summary>
    public void Refresh()
    {
    }

    /// <summary>
    /// Enables/disables individual items
    /// </summary>
    /// <param name="items"></param>
    /// <param name="enable"></param>
    public List<EItem> EnableItems(List<EItem> items, bool enable)
    {
      // Changes the monitoring mode of the given items on the server and updates each item's
      // Enabled and State from the per-item results. It then may do an initial read and starts or
      // stops the poll timer. Errors from the server call are rethrown after the ResultIDs are
      // set.
      lock (m_subscriptionlock)
      {
        LogTrace.WriteMethodLog(
          true,
          "EnableItems: " + Name + " Enabled= " + Enabled.ToString() +
          " Updaterate= " + UpdateRate.ToString() + " Item Count: " + items.Count.ToString() +
          " Setting to Enabled=" + enable.ToString());

        LogTrace.WriteInfo(
          "Innersubscription: " + m_subscription.Session.Connected.ToString() +
          "Item count: " + m_subscription.MonitoredItemCount.ToString() +
          " PublishingEnabled= " + m_subscription.PublishingEnabled.ToString());

        Debug.WriteLine(
          "EnableItems: Server: " + Server.BrowsePath + Name + "Enabled= " + Enabled.ToString() +
          " Updaterate= " + UpdateRate.ToString() + " Item Count: " + items.Count.ToString() +
          " Setting to Enabled=" + enable.ToString());

        // An empty list returns at once, without touching the server, the poll timer or the
        // diagnostics.
        if (items.Count == 0)
        {
          return items;
        }

        //Enable/disable Diagnostic items manually.
        if (items.Exists(i => i is DiagnosticItem))
        {
          foreach (var di in items.Where(i => i is DiagnosticItem))
            di.Enabled = enable;
          if (items.All(i => i is DiagnosticItem))
          {
            return items;
          }
        }
        var monitoredItemsToEnable = new List<MonitoredItem>();
        IList<ServiceResult> results = null;

        MonitoringMode monitoringMode = enable ? MonitoringMode.Reporting : MonitoringMode.Disabled;

        List<EItem> actualItems = new List<EItem>();
        // UA items without a monitored item are still counted in actualItems, so they receive
        // ResultIDs on failure, but they are not sent to the server.
        foreach (EItem item in items)
        {
          if (item is DiagnosticItem)
          {
            continue;
          }
          MonitoredItem mitem = (item as UAItem)?.MonitoredItem;
          if (mitem != null)
            monitoredItemsToEnable.Add(mitem);

          // When enabling, each item's trigger is reinitialised before reporting resumes.
          if (enable)
            item.ReInitializeTrigger();

          actualItems.Add(item);
        }
        try
        {
          LogTrace.WriteImportantInfo(
              "23111016 - Setting monitoringmode for items: " +
              monitoredItemsToEnable.Count.ToString());

          // One call carries all monitored items and returns one result per item, in the order
          // they were sent.
          results = m_subscription.SetMonitoringMode(monitoringMode, monitoredItemsToEnable);
          LogTrace.WriteImportantInfo(
              "23111017 - Finished setting monitoringmode for items: " +
              monitoredItemsToEnable.Count.ToString());
        }
        catch (ServiceResultException exx)
        {
          LogTrace.WriteError(
              "23111018 - Failed setting monitoringmode. Exception: " +
              exx.Message);

          // After CheckException, every item in the batch gets the status code as its ResultID,
          // and the exception goes back to the caller. The initial read, timer handling and
          // diagnostic update below are then skipped.
          Server.CheckException(exx, false);

          actualItems.ForEach(i => i.Properties.ResultID = (int)exx.StatusCode);

          throw exx;
        }
        catch (Exception ex)
        {
          LogTrace.WriteError(
              "23111019 - Failed setting monitoringmode. Exception: " +
              ex.Message);

          Server.CheckException(ex, false);

          LogTrace.WriteMethodLog(
              false,
              "EnableItems: " + Name + " enabled= " + Enabled.ToString() +
              " Updaterate= " + UpdateRate.ToString() + " Item Count: " + actualItems.Count.ToString());


          // For non-service errors the ResultID comes from the head of the server's ResourceInfo
          // queue, as in AddItems.
          actualItems.ForEach(i => i.Properties.ResultID = (int)Server.ResourceInfo.Peek().ErrorCode);

          throw ex;
        }

        if (results != null)
        {
          bool atWriteOnce1 = false;
          bool atWriteOnce2 = false;
          // Results are matched by position to the monitored items sent, and each result goes to
          // the item that is the handle of its monitored item. A null result is treated as a
          // failure and a bad status as a failed item. Only good results change item.Enabled.
          for (int i = 0; i < results.Count; i++)
          {
            EItem item = (EItem)monitoredItemsToEnable[i].Handle;
            // A missing result marks the item failed without an exception being recorded on it.
            if (results[i] == null)
            {
              if (!atWriteOnce2)
              {
                atWriteOnce2 = true;
                LogTrace.WriteError(
                    "An error occurred adding the " + item.BrowsePath + " item");
              }
              item.State = EItem.ItemState.Fail;
            }
            else if (!StatusCode.IsGood((uint)results[i].Code))
            {
              // Only the first bad result is logged in detail. Each field is read in its own try
              // block, so a property that throws does not stop the rest from being logged.
              if (!atWriteOnce1)
              {
                atWriteOnce1 = true;
                LogTrace.WriteError(
                    $"EnableItems failed for item {item.BrowsePath}.  Enabled:{enable}");
                try
                {
                  LogTrace.WriteError("17051810 - SymbolicId: " + results[i].SymbolicId);
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051811");
                }

                try
                {
                  LogTrace.WriteError("17051812 - Code: " + results[i].Code.ToString());
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051813");
                }

                try
                {
                  LogTrace.WriteError("17051814 - AdditionalInfo: " + results[i].AdditionalInfo);
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051815");
                }

                try
                {
                  LogTrace.WriteError("17051816 - InnerResult: " + results[i].InnerResult?.ToString());
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051817");
                }

                try
                {
                  LogTrace.WriteError("17051818 - LocalizedText: " + results[i].LocalizedText?.ToString());
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051819");
                }

                try
                {
                  LogTrace.WriteError("17051820 - StatusCode: " + results[i].StatusCode.ToString());
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051821");
                }

                try
                {
                  LogTrace.WriteError("17051822 - NamespaceUri: " + results[i].NamespaceUri);
                }
                catch (Exception)
                {
                  LogTrace.WriteError("17051823");
                }
              }
              item.State = EItem.ItemState.Fail;
              item.CheckException(new ServiceResultException(results[i]));
            }
            else
            {
              item.Enabled = enable;
              item.State = EItem.ItemState.Asynchronous;
            }
          }
        }
        else
        {
          // When no result list comes back, every monitored item that was sent is treated as
          // changed. It gets the requested Enabled value and the Asynchronous state.
          for (int i = 0; i < monitoredItemsToEnable.Count; i++)
          {
            ((EItem)monitoredItemsToEnable[i].Handle).Enabled = enable;
            ((EItem)monitoredItemsToEnable[i].Handle).State = EItem.ItemState.Asynchronous;
          }
        }

        // The initial read uses the whole list passed in. ReadItems then keeps only the items
        // present in FastItems.
        if (Enabled && (Server as UAServer).Options.InitialSyncRead)
        {
          LogTrace.WriteInfo("19011001 - InitialReadItems");
          InitialReadItems(items);
          LogTrace.WriteInfo("19011002 - Done InitialReadItems");
        }

        if (Enabled && Server.Options.PollServer)
        {
          StartSyncReadThread();
        }
        else
        {
          StopSyncReadThread();
        }

        Server.UpdateActiveItemDiagnostic();

        LogTrace.WriteMethodLog(
            false,
            "EnableItems: "
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString()
            + " Item Count: "
            + items.Count.ToString());

        return items;
      }

    }

    /// <summary>
    /// Reads the item values before enabling the subscription 
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public List<EItem> InitialReadItems(List<EItem> items)
    {
      // Reads the items and raises DataChanged with the same list, even for items that ReadItems
      // skipped.
      ReadItems(items);
      DataChanged?.Invoke(this, items);
      return items;
    }

    /// <summary>
    /// Enables/disables all items
    /// </summary>
    /// <param name="enable"></param>
    public List<EItem> EnableItems(bool enable)
    {
      // Covers only items in FastItems. Items held only in PollItems are not included.
      return EnableItems(FastItems.Values.ToList(), enable);
    }

    /// <summary>
    /// Reads the specified items
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public List<EItem> ReadItems(List<EItem> items)
    {
#pragma warning disable IDE0009//Get rid of the warning about using 'this.'
      // Only items present in FastItems are read. An item held only in PollItems is skipped. For
      // example, five items of which two are in FastItems send two reads, yet all five are
      // returned.
      var itemsToRead = new List<EItem>();
      foreach (var item in items)
      {
        if (!this.FastItems.ContainsValue(item)) continue;
        itemsToRead.Add(item);
      }
      Server.ReadItems(itemsToRead);
#pragma warning restore IDE0009//Get rid of the warning about using 'this.'
      return items;
    }

    /// <summary>
    /// Enables the subscription
    /// </summary>
    /// <param name="enable"></param>
    public void Enable(bool enable)
    {
      // Turns publishing on or off for the whole subscription. A failure is logged and not
      // rethrown.
      try
      {
        LogTrace.WriteImportantInfo(
            "23111007 - Enable subscription"
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString());

        m_subscription.SetPublishingMode(enable);
        LogTrace.WriteImportantInfo(
            "23111008 - Finished enabling subscription"
            + Name
            + " enabled= "
            + Enabled.ToString()
            + " Updaterate= "
            + UpdateRate.ToString());
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("An error occurred changing the PublishingMode for subscription: "
                               + Name
                               + Environment.NewLine
                               + ex.ToString());
      }
      // Enabled is taken from the inner subscription afterwards, so it matches what the library
      // reports even when the call failed.
      this.Enabled = m_subscription.PublishingEnabled;
    }

    /// <summary>
    /// Sets the publishing interval locally, then sends it to the server only when communication is
    /// open. Errors are swallowed, and item update rates change only after a successful server
    /// call. The UpdateRate property and the poll timer interval stay as they were.
    /// </summary>
    public bool Modify(int updaterate)
    {
      m_subscription.PublishingInterval = updaterate;

      try
      {
        if ((Server as UAServer).CommunicationOpen)
        {
          m_subscription.Modify();
          FastItems.Values.ToList().ForEach(i => i.Properties.UpdateRate = updaterate);
        }
      }
      catch (Exception)
      {

      }

      // The result compares the requested interval with the inner subscription's
      // PublishingInterval after the call.
      bool bSuccess = (updaterate == m_subscription.PublishingInterval);

      return bSuccess;
    }

    /// <summary>
    /// Sends a monitoring mode change only for items whose current mode differs. Items with no
    /// monitored item are left out.
    /// </summary>
    public List<UAItem> Modify(MonitoringMode mode, List<UAItem> itemstoupdate)
    {
      List<Opc.Ua.Client.MonitoredItem> monitoredItemsToUpdate = new List<Opc.Ua.Client.MonitoredItem>();
      foreach (UAItem item in itemstoupdate)
      {
        if (item.MonitoredItem == null) continue;
        // Only items whose monitored mode differs from the mode asked for are sent. Items without a
        // monitored item are left out.
        if (item.MonitoredItem.MonitoringMode != mode)
          monitoredItemsToUpdate.Add(item.MonitoredItem);

      }

      try
      {
        if ((Server as UAServer).CommunicationOpen)
          m_subscription.SetMonitoringMode(mode, monitoredItemsToUpdate);
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("An error occurred in Modify. Unable to change the monitoring mode for items: " +
          String.Join(Environment.NewLine +",", itemstoupdate.Select(u => u.BrowsePath).ToArray()));
        // The error is passed to the server's CheckException and not rethrown, so the loop below
        // still runs.
        Server.CheckException(ex);
      }

      // CurrentMode is set on every item in the list whenever communication is open, including
      // items that were skipped or whose change failed.
      if ((Server as UAServer).CommunicationOpen)
      {
        foreach (UAItem item in itemstoupdate)
        {
          item.CurrentMode = mode;
        }
      }

      return itemstoupdate;
    }

    public void StartSyncReading()
    {
      StartSyncReadThread();
    }

    public void StopSyncReading()
    {
      StopSyncReadThread();
    }

    /// <summary>
    /// Called by the underlying .NET subscription object when data changes
    /// </summary>
    /// <param name="sender">The ISession</param>
    /// <param name="e">The notification event args</param>
    internal void OnDataChange(ISession sender, NotificationEventArgs e)
    {
      // Handles data change notifications for this subscription. Values are grouped by client
      // handle, each group is applied to its item, and DataChanged is raised once with the set of
      // changed items.
      LogTrace.WriteMethodLog(true, "OnDataChange: " + Name);
      // Notifications for a subscription whose display name differs, ignoring case, are logged and
      // ignored. Display names therefore have to be unique per session for this check to route
      // correctly.
      if (e.Subscription.DisplayName.ToLower() != m_subscription.DisplayName.ToLower())
      {
        LogTrace.WriteInfo(
            $"Subscription reference was not the same: subscription data changed: {e.Subscription.DisplayName} rate: {e.Subscription.PublishingInterval}");
        LogTrace.WriteInfo(
            $"Subscription reference: {m_subscription.DisplayName} rate: {m_subscription.PublishingInterval}");
        LogTrace.WriteMethodLog(false, "OnDataChange: " + Name);
        return;
      }

      var monitoredItems = e.NotificationMessage.GetDataChanges(false);

      var changedItems = new HashSet<EItem>();

      foreach(var n in monitoredItems)
      {
        if (n == null)
          LogTrace.WriteInfo("Notification is null!");
      }

      // One client handle may carry several queued values in one message. Grouping lets them be
      // applied to the item together.
      var results = from me in monitoredItems
                    group me.Value by me.ClientHandle;
      foreach (var result in results)
      {
        // A single value is applied directly. A handle not found in FastItems is skipped without
        // logging.
        if (result.Count() == 1)
        {
          EItem item;
          if (!FastItems.TryGetValue(result.Key, out item))
          {
            continue;
          }

          UAItem uaItem = item as UAItem;
          if (uaItem != null)
          {
            DataValue data = result.First();
            if (Server.IsDatapool())
            {
              uaItem.SetProperties(data, false);
            }
            else
            {
              uaItem.SetProperties(data, false);
            }

            changedItems.Add(item);
          }
        }
        else
        {
          // Several values go to SetProperties as a group, in the order they were received.
          UAItem uaItem = FastItems[result.Key] as UAItem;
          if (uaItem == null)
          {
            LogTrace.WriteInfo($"Unable to find item with key:{result.Key}");
            continue;
          }

          uaItem.SetProperties(result);
          changedItems.Add(uaItem);
        }
      }

      // The HashSet reports each item once even if it changed several times, and no event is
      // raised when nothing matched.
      if (changedItems.Count > 0)
        DataChanged?.Invoke(this, changedItems.ToList());

      LogTrace.WriteMethodLog(false, "OnDataChange: " + Name);

    }

    internal void RemoveMonitoredItemEvent()
    {

    }

    /// <summary>
    /// Handles event notifications for condition items. It finds the event type, ignores refresh
    /// start and end markers, builds the condition state, and passes it to the item under the
    /// monitored item's client handle before raising DataChanged for that item.
    /// </summary>
    internal void m_MonitoredItem_Notification(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e)
    {
      Debug.WriteLineIf(Server.Url.Contains("57888"), "m_MonitoredItem_Notification " + monitoredItem.DisplayName);

      var notificationvalue = e.NotificationValue as EventFieldList;
      // Data change notifications arrive here as a different type and are ignored, since only
      // event field lists are handled.
      if (notificationvalue == null)
      {
        return;
      }
      // get the event type.
      NodeId eventTypeId = FindEventType(monitoredItem, notificationvalue);
      // An event without an EventType select clause gives a null id, and that event is dropped.
      if (Opc.Ua.NodeId.IsNull(eventTypeId))
      {
        return;
      }

      // check for refresh events.
      if (eventTypeId == Opc.Ua.ObjectTypeIds.RefreshStartEventType)
      {
        return;
      }

      if (eventTypeId == Opc.Ua.ObjectTypeIds.RefreshEndEventType)
      {
        return;
      }

      // convert to the appropriate condition type.
      var condition = 
        ConstructEvent(
          Server.Pointer as UASession,
          monitoredItem,
          notificationvalue,
          m_eventTypeMappings) as Opc.Ua.ConditionState;
      // Events that map to a non-condition type, such as audit or base events, come back as a type
      // that is not ConditionState. The cast then gives null and the event is dropped.
      if (condition == null)
      {
        LogTrace.WriteInfo("Condition is null!");
        return;
      }

      LogTrace.WriteInfo($"SourceName: {condition.SourceName.Value}, ConditionName: {condition.ConditionName.Value}, Type: {(Server.Pointer as Session).NodeCache.Find(condition.TypeDefinitionId)}");

      // The item is looked up by client handle, so a condition item must be in FastItems for its
      // events to reach it.
      if (FastItems.ContainsKey(monitoredItem.ClientHandle))
      {
        var item = FastItems[monitoredItem.ClientHandle] as UAItem;
        item.SetProperties(condition);
        DataChanged?.Invoke(this, new List<EItem>() { item });
      }
    }

    /// <summary>
    /// Creates the poll timer once. Later calls, while the timer exists, leave it and its interval
    /// unchanged.
    /// </summary>
    internal void StartSyncReadThread()
    {
      try
      {
        LogTrace.WriteInfo("Attempting to start synchronous poll thread...");
        if (m_synctimer == null)
        {
          m_synctimer = new System.Timers.Timer();
          m_synctimer.Elapsed += new ElapsedEventHandler(SynchronousPollThread);
          m_synctimer.AutoReset = true;
          // The timer is enabled before Interval is set. If UpdateRate is zero or negative,
          // setting Interval throws, the error is logged, and the timer keeps running at its
          // default interval.
          m_synctimer.Enabled = true;
          m_synctimer.Interval = UpdateRate;
        }
        if (m_synctimer != null)
        {
          LogTrace.WriteInfo("Successfully started synchronous poll thread.");
        }
      }
      catch (Exception ex)
      {
        LogTrace.WriteError($"An error occurred trying to start the synchronous poll thread. Error: {ex}");
      }
    }

    /// <summary>
    /// Disposes the timer and clears the field so that the next start builds a new one.
    /// </summary>
    internal void StopSyncReadThread()
    {
      try
      {
        m_synctimer?.Dispose();
        m_synctimer = null;
      }
      catch (Exception ex)
      {
        LogTrace.WriteError($"Caught an error trying to kill the synch thread. Exception: " + ex.Message);
      }
    }

    /// <summary>
    /// Created by StartSyncReadThread and disposed by StopSyncReadThread. The timer callback also
    /// clears it when it finds the timer disposed.
    /// </summary>
    [NonSerialized]
    private System.Timers.Timer m_synctimer;

    /// <summary>
    /// Runs on each timer tick, on a thread-pool thread and without m_subscriptionlock. With
    /// PollServer set it reads every FastItems entry; otherwise it reads PollItems. DataChanged is
    /// then raised with the polled list, even when that list is empty.
    /// </summary>
    private void SynchronousPollThread(object sender, ElapsedEventArgs e)
    {
      try
      {
        // A disabled subscription does nothing on its ticks, but the timer keeps running.
        if (!Enabled)
        {
          return;
        }

        var itemsforpolling = new List<EItem>();

        if (Server.Options.PollServer)
        {
          if (FastItems.Count > 0)
            itemsforpolling.AddRange(FastItems.Values.ToList());
          else
            LogTrace.WriteImportantInfo($"SynchronousPollThread: Item count: {Items.Count}");
        }
        else
        {
          if (PollItems.Count > 0)
            itemsforpolling.AddRange(PollItems.Values.ToList());
        }

        ReadItems(itemsforpolling);
        DataChanged?.Invoke(this, itemsforpolling);
      }
      catch (ObjectDisposedException ex)
      {
        // A disposed timer is dropped, and a new one is started on a separate task so that polling
        // can resume.
        m_synctimer = null;
        LogTrace.WriteError($"SynchronousPollThread {ex}");

        Task.Run(new System.Action(StartSyncReadThread));
      }
    }

    /// <summary>
    /// Adds the specified items
    /// </summary>
    /// <param name="items"></param>
    private void AddPollingItems(List<EItem> items)
    {
      // Registers items for timed polling in PollItems and marks each one Active, Enabled and
      // Synchronous. One warning message is sent per call, naming the first item's server.
      try
      {
        if (items == null || items.Count == 0) return;

        // The warning is sent only when the first item's server is a UAServer, and it uses that
        // server for the whole batch.
        if (items.FirstOrDefault()?.Server is UAServer server)
        {
          var message =
              new ResourceInfo(server.UserFriendlyName, server.Computer.UserFriendlyName)
              {
                Source = server.Description,
                MessageLevel = ResourceInfo.Level.Warning,
                Description = "",
                ErrorCode = 0x87000000u
              };
          SendMessage(server, message);
        }

        foreach (var item in items)
        {
          // PollItems is keyed by BrowsePath, so an item already registered under that path is
          // left untouched.
          if (PollItems.ContainsKey(item.BrowsePath)) continue;
          item.Properties.UpdateRate = UpdateRate;
          item.Subscription = this;
          item.Active = true;
          item.Enabled = true;
          item.State = EItem.ItemState.Synchronous;
          item.BState = Resource.BaseState.None;
          item.Properties.ResultID = 0;
          PollItems.Add(item.BrowsePath, item);
        }
      }
      catch (Exception ex)
      {
        LogTrace.WriteError(ex);
      }
    }

    /// <summary>
    /// Queues the message on the server unless an equal one is already queued. It then calls a
    /// parameterless SendMessage on the server by reflection. Every failure, including a missing or
    /// ambiguous method, is swallowed.
    /// </summary>
    public void SendMessage(UAServer server, ResourceInfo information)
    {
      try
      {
        if (server == null || information == null)
          return;

        server.ResourceInfo.EnqueueIfUnique(information);

        //Invokes SendMessage via Reflection
        BindingFlags bindingFlags = BindingFlags.Instance |
          BindingFlags.Static |
          BindingFlags.Public |
          BindingFlags.NonPublic;
        // The flags include non-public members, so a private SendMessage on the server's type is
        // found. If no such method exists, method is null and nothing is invoked.
        var method = server.GetType().GetMethod("SendMessage", bindingFlags);
        method?.Invoke(server, new object[] { });
      }
      catch (Exception)
      {
        //Do nothing, function not critical.
      }
    }

    #region Static Methods

    /// <summary>
    /// An array of known event types.
    /// </summary>
    public static NodeId[] KnownEventTypes = new NodeId[]
    {
                ObjectTypeIds.BaseEventType,
                ObjectTypeIds.ConditionType,
                ObjectTypeIds.DialogConditionType,
                ObjectTypeIds.AlarmConditionType,
                ObjectTypeIds.ExclusiveLimitAlarmType,
                ObjectTypeIds.NonExclusiveLimitAlarmType,
                ObjectTypeIds.AuditEventType,
                ObjectTypeIds.AuditUpdateMethodEventType
    };

    /// <summary>
    /// Converts an event field list into a BaseEventState object.
    /// </summary>
    /// <param name="session">The UASession.</param>
    /// <param name="monitoredItem">The monitored item.</param>
    /// <param name="notification">The event filter.</param>
    /// <param name="eventTypeMappings">The event type mappings.</param>
    /// <returns>The constructed event.</returns>
    public static BaseEventState ConstructEvent(
        Opc.Ua.Client.Session session,
        MonitoredItem monitoredItem,
        EventFieldList notification,
        Dictionary<NodeId, NodeId> eventTypeMappings)
    {
      // Builds a typed event state from a raw event field list. The event type is mapped to the
      // nearest entry in KnownEventTypes, using the cache or a browse of supertypes, and the
      // matching state class is then filled from the select clauses.
      var eventType = FindEventType(monitoredItem, notification);

      if (eventType == null)
      {
        return null;
      }

      // A null cache is replaced by a local dictionary, so lookups still work, but mappings found
      // in this call are not kept.
      if (eventTypeMappings == null)
        eventTypeMappings = new Dictionary<NodeId, NodeId>();


      NodeId nodeId = null;

      // check if there is a cached mapping.
      if (!eventTypeMappings.TryGetValue(eventType, out nodeId))
      {
        // check for known event type.
        for (int ii = 0; ii < KnownEventTypes.Length; ii++)
        {
          if (KnownEventTypes[ii] == eventType)
          {
            nodeId = eventType;
            eventTypeMappings.Add(eventType, eventType);
            break;
          }
        }

        // lookup super types.
        if (nodeId == null)
        {
          // For an unknown type, its supertypes are browsed, and the first entry in the returned
          // list that is a known type becomes the mapping.
          ReferenceDescriptionCollection super = FilterDefinition.BrowseSuperTypes(session, eventType, false);

          // A failed browse returns null without caching, so the same event type is browsed again
          // next time.
          if (super == null)
          {
            return null;
          }

          for (int ii = 0; ii < super.Count; ii++)
          {
            for (int jj = 0; jj < KnownEventTypes.Length; jj++)
            {
              if (KnownEventTypes[jj] == super[ii].NodeId)
              {
                nodeId = KnownEventTypes[jj];
                eventTypeMappings.Add(eventType, nodeId);
                break;
              }
            }

            if (nodeId != null)
            {
              break;
            }
          }
        }
      }

      // not a known event type.
      if (nodeId == null)
      {
        // Types with no known supertype are not cached. Each such event costs another browse.
        return null;
      }

      // construct the event.
      uint? id = nodeId.Identifier as uint?;

      // The switch needs a numeric identifier, and all known types in the standard namespace have
      // one. A non-numeric id ends with null.
      if (id == null)
      {
        return null;
      }

      BaseEventState e = null;

      switch (id.Value)
      {
        case ObjectTypes.ConditionType:
          {
            e = new ConditionState(null);
            break;
          }
        case ObjectTypes.DialogConditionType:
          {
            e = new DialogConditionState(null);
            break;
          }
        case ObjectTypes.AlarmConditionType:
          {
            e = new AlarmConditionState(null);
            break;
          }
        case ObjectTypes.ExclusiveLimitAlarmType:
          {
            e = new ExclusiveLimitAlarmState(null);
            break;
          }
        case ObjectTypes.NonExclusiveLimitAlarmType:
          {
            e = new NonExclusiveLimitAlarmState(null);
            break;
          }
        case ObjectTypes.AuditEventType:
          {
            e = new AuditEventState(null);
            break;
          }
        case ObjectTypes.AuditUpdateMethodEventType:
          {
            e = new AuditUpdateMethodEventState(null);
            break;
          }
        // BaseEventType has no case of its own and is built here, along with any other numeric id.
        default:
          {
            e = new BaseEventState(null);
            break;
          }
      }

      // update the event.
      var filter = monitoredItem.Status.Filter as EventFilter;
      // The select clauses come from the filter in the monitored item's status, because the fields
      // in the notification follow that filter's clause order.
      e.Update(session.SystemContext, filter.SelectClauses, notification);

      e.Handle = notification;

      return e;
    }

    /// <summary>
    /// Find the event type for the event notification.
    /// </summary>
    /// <param name="monitoredItem">The monitored item.</param>
    /// <param name="notification">The notification.</param>
    /// <returns>The type id of the event.</returns>
    public static NodeId FindEventType(
      MonitoredItem monitoredItem,
      EventFieldList notification)
    {
      // Looks for the select clause whose browse path is exactly EventType. Event fields arrive in
      // the same order as the clauses, so the field at that index holds the type. For example, a
      // clause at index 1 gives EventFields[1].
      var filter = monitoredItem.Status.Filter as EventFilter;

      if (filter != null)
      {
        for (int ii = 0; ii < filter.SelectClauses.Count; ii++)
        {
          SimpleAttributeOperand clause = filter.SelectClauses[ii];

          if (clause.BrowsePath.Count == 1 && clause.BrowsePath[0] == BrowseNames.EventType)
          {
            return notification.EventFields[ii].Value as NodeId;
          }
        }
      }

      // Without an event filter or an EventType clause there is no type to report, and null is
      // returned.
      return null;
    }


    #endregion


  }
}
