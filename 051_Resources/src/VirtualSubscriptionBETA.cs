/*
 * Runs virtual items that are computed or bridged from other items, not read from a device, and
 * reports them through DataChanged. In normal mode, enabling items starts a one-shot timer that
 * polls timer-driven calculations. Input and destination change callbacks drive the bridging and
 * event-driven calculations, and bridged values are written to destination servers. If the first
 * item added is an aggregate, AddItems first blocks until the clock reaches a boundary of
 * UpdateRate. It then runs two self-rearming timers: SampleData collects each item's first input
 * value every UpdateRate, and UpdateData averages those samples every CalculateRate and writes
 * them to destinations. The two aggregate timers share each item's _RawValues list under a lock,
 * and they share _LastTime, which GetCorrectTime advances once per push.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Da;
using System.Threading;
using Debugging;
using Opc.Ua;
using ProtoBuf;
using Resources.InterProcess;
using Opc.Ua.Client;
using Resources.Extensions;

namespace Resources
{
  /// <summary>
  /// Timer fields are marked NonSerialized, so a deserialized instance has no running timers until
  /// AddItems or StartSyncReadThread creates them.
  /// </summary>
  [Serializable]
  public class VirtualSubscriptionBETA : ISubscription
  {
    public string Alias { get; set; }
    public object Clienthandle { get; set; }
    public bool Enabled { get; set; }
    /// <summary>
    /// Gate for EnableItems and InputDataChanged: both do nothing while it is false. Only the
    /// constructor assigns it here, setting it to true.
    /// </summary>
    private bool EnableOnAdd { get; set; }
    public SafeList<EItem> Items { get; set; }
    public string Name { get; set; }
    public EServer Server { get; set; }
    /// <summary>
    /// Period in milliseconds. It is used as the poll interval, the aggregate sampling interval,
    /// the clock alignment step in WaitToStart and the offset in GetPreviousCorrectTime.
    /// </summary>
    public int UpdateRate
    {
      get
      {
        return _UpdateRate;
      }
      set
      {
        this._UpdateRate = value;
      }
    }
    /// <summary>
    /// Aggregate push period in milliseconds. AddItems takes it from the first aggregate item's
    /// iAggregateUpdateRate, and GetCorrectTime uses it to step _LastTime.
    /// </summary>
    public int CalculateRate
    {
      get
      {
        return _CalculateRate;
      }
      set
      {
        this._CalculateRate = value;
      }
    }
    /// <summary>
    /// Set to true once AddItems has switched this subscription into aggregate timing.
    /// </summary>
    public bool bAggregate = false;
    /// <summary>
    /// End of the most recent aggregate interval. WaitToStart seeds it to a whole second, and each
    /// GetCorrectTime call advances it by CalculateRate.
    /// </summary>
    private DateTime _LastTime = new DateTime();

    public event DataChange DataChanged;
    public event DataChange InputItemsDataChanged;
    [NonSerialized]
    private Timer _SampleThread;
    /// <summary>
    /// A non-null value means the aggregate timers are already running, so AddItems does not start
    /// them a second time.
    /// </summary>
    [NonSerialized]
    private Timer _UpdateThread;
    private int _UpdateRate = 0;
    private int _CalculateRate = 0;
    /// <summary>
    /// While true, SynchronousPollThread re-arms ThreadSync after each pass. Clearing it lets the
    /// pass in progress finish and stops any further passes.
    /// </summary>
    private bool bSyncPoll = false;
    [NonSerialized]
    private Timer ThreadSync;

    /// <summary>
    /// The sample rate is taken as milliseconds. No timer starts here: EnableItems starts polling,
    /// and AddItems starts aggregate timing.
    /// </summary>
    public VirtualSubscriptionBETA(EServer server, string name, int _samplerate)
    {
      Server = server;

      this.Name = name;
      this.Items = new SafeList<EItem>();

      UpdateRate = _samplerate;
      EnableOnAdd = true;
    }

    /// <summary>
    /// Detaches each virtual item's inputs and destination from the subscriptions that read them,
    /// then marks every non-null item Disconnected and inactive. The items themselves stay in
    /// Items.
    /// </summary>
    internal void Remove()
    {
      //These are for the AGG archiving.
      foreach (var item in Items.Where(t => t is EVirtualItem))
      {
        // Only inputs that are EItem instances are unsubscribed; other entries in InputItems are
        // skipped.
        foreach (EItem input in ((EVirtualItem)item).InputItems.OfType<EItem>())
        {
          input.Subscription.RemoveItems(new List<EItem> { input });
        }
        if (((EVirtualItem)item).DestinationItem != null)
        {
          ((EVirtualItem)item).DestinationItem.Subscription.RemoveItems(new List<EItem> { ((EVirtualItem)item).DestinationItem });
        }
      }
      foreach (EItem item in Items.Where(t => t != null))
      {
        item.State = EItem.ItemState.Disconnected;
        item.Active = false;
      }
    }
    /// <summary>
    /// Adds the items that are not already present. Except uses default equality and also drops
    /// duplicates inside the batch. The method returns true in every case, because bNew is never
    /// changed.
    /// </summary>
    public bool AddItems(List<EItem> items)
    {
      bool bNew = true;
      try
      {
        Items.AddRange(items.Except(Items));
      }
      catch (System.InvalidOperationException)
      {
        // Fallback when the set-based add throws InvalidOperationException: each item is checked
        // with Contains and added on its own.
        foreach (EItem item in items)
        {
          if (!Items.Contains(item))
          {
            Items.Add(item);
          }
        }
      }

      // Only the first item in the batch decides whether aggregate mode starts. A later batch
      // cannot restart the timers once _UpdateThread exists.
      var check = items.FirstOrDefault() as EVirtualItem;
      if (check != null && check.bAggregate)
      {
        if (_UpdateThread == null)
        {
          bAggregate = true;
          // Blocks the calling thread until the clock lines up, which with a 5-minute rate can
          // take close to 5 minutes. It must run before the timers are created so that _LastTime
          // holds the aligned start.
          WaitToStart();
          _CalculateRate = ((items[0] as EVirtualItem).iAggregateUpdateRate);
          // Both timers are one-shot (the period is Infinite). Each one re-arms itself at the end
          // of its callback, so callbacks of the same timer do not overlap.
          _SampleThread = new Timer(SampleData, this, _UpdateRate, Timeout.Infinite);
          _UpdateThread = new Timer(UpdateData, this, _CalculateRate, Timeout.Infinite);
        }
      }
      return bNew;
    }

    /// <summary>
    /// Enables or disables all the items.
    /// </summary>
    /// <param name="enable"></param>
    public void Enable(bool enable)
    {
      // Records the flag, then applies it to a snapshot of all items so that concurrent changes to
      // Items do not break the enumeration.
      Enabled = enable;
      EnableItems(Items.ToList(), enable);
    }
    public List<EItem> EnableItems(bool enable)
    {
      return EnableItems(Items.ToList(), enable);
    }
    /// <summary>
    /// Works on the caller's list and returns that same list. When EnableOnAdd is false, it does
    /// nothing and returns the list unchanged.
    /// </summary>
    public List<EItem> EnableItems(List<EItem> items, bool enabled)
    {
      if (EnableOnAdd)
      {

        // Enumerates a copy so that virtual items not owned by this subscription can be removed
        // from the caller's list during the loop. Non-virtual items are left in the list and are
        // not touched.
        foreach (var item in items.Where(t => t is EVirtualItem).ToList())
        {
          if (!Items.Contains(item))
          {
            items.Remove(item);
            continue;
          }
          // An item being enabled has its trigger re-initialized before Enabled is set.
          if (enabled)
            item.ReInitializeTrigger();
          (item as EVirtualItem).Enabled = enabled;
        }
        // Each enabling call goes through StartSyncReadThread, which builds a new ThreadSync timer
        // every time.
        if (enabled)
          StartSyncReadThread();
        return items;

      }
      return items;
    }

    /// <summary>
    /// Polls the clock every 100 ms until it reaches a multiple of UpdateRate, then stamps every
    /// item with that instant. For example, 10000 ms gives dseconds 10 and ends at a second of 0,
    /// 10, 20 and so on. A rate of 90000 ms is not a whole number of minutes, so dseconds is 90 and
    /// only second 0 matches.
    /// </summary>
    void WaitToStart()
    {
      double dseconds = UpdateRate / 1000d;
      double dminutes = UpdateRate / 60000d;
      bool bLoop = true;
      LogTrace.WriteInfo("17050320 - Waiting to start");
      // Minute alignment applies only to whole minutes. For example, 300000 ms gives dminutes 5,
      // so the wait ends at hh:00:00, hh:05:00 and so on.
      bool bUseMinutes = dminutes > 0 && dminutes % 1 == 0; //Determines if we are trying to hit minutes. IE 5 minutes vs 50 seconds / 50 minutes
      LogTrace.WriteInfo("17051502 - Waiting to Start the archive. CalculateRate: " + UpdateRate.ToString() + ". dseconds: " + dseconds.ToString() + ". dminutes: " + dminutes.ToString() + ". Looking for minutes: " + bUseMinutes.ToString());
      try
      {
        do
        {
          if (bUseMinutes)
          {
            int minute = DateTime.Now.Minute;
            if (minute % dminutes == 0 && DateTime.Now.Second == 0)
              bLoop = false;
          }
          else
          {
            int seconds = DateTime.Now.Second;
            {
              if (seconds % dseconds == 0)
                bLoop = false;
            }
          }
          // The sleep follows the check, so the loop exits up to about 100 ms after the boundary.
          // The truncation below removes that lag.
          Thread.Sleep(100);

        } while (bLoop);

        DateTime dt = DateTime.Now;

        // Milliseconds are dropped. For example, 10:05:00.180 becomes 10:05:00.000, so later
        // intervals fall on exact boundaries.
        this._LastTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0, DateTimeKind.Local);
        foreach (EItem virtualitem in Items)
        {
          virtualitem.Properties.SourceTimestamp = _LastTime;
        }
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17050330 - There was an error trying to wait for the calculation input. Exception: " + ex.Message);
      }
      LogTrace.WriteInfo("17050321 - Done to start");
    }
    /// <summary>
    /// ReadItems(List of EItems) => List of EItems
    /// This function reads a list of driver items and returns a list with their updated values.
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public List<EItem> ReadItems(List<EItem> items)
    {
      // Containers are grouped by destination server so that each server gets one WriteItems call.
      Dictionary<EServer, List<ItemContainer>> destValues = new Dictionary<EServer, List<ItemContainer>>();
      foreach (var item in items.ToList())
      {
        if (item is EVirtualItem)
        {
          if (((EVirtualItem)item).bBridgewithoutCalculator)
          {
            // Only the first input is bridged. A null value skips the item, and nothing is written
            // for it.
            object oValue = (((EVirtualItem)item).InputItems[0] as EItem).Properties.Value;

            if (oValue != null)
            {
              // A TrendItem destination is not written through its server. Instead, it is assigned
              // the input's Properties directly.
              if (!(((EVirtualItem)item).DestinationItem is TrendItem))
              {
                if (destValues.ContainsKey(((EVirtualItem)item).DestinationItem.Server))
                {
                  //Write to this items destination item.
                  destValues[((EVirtualItem)item).DestinationItem.Server].Add(new ItemContainer(((EVirtualItem)item).DestinationItem, (((EVirtualItem)item).InputItems[0] as EItem).Properties.Value, (((EVirtualItem)item).InputItems[0] as EItem).Properties.GetQuality(), (((EVirtualItem)item).InputItems[0] as EItem).Properties.SourceTimestamp));
                }
                else
                {
                  destValues.Add(((EVirtualItem)item).DestinationItem.Server, new List<ItemContainer> { new ItemContainer(((EVirtualItem)item).DestinationItem, (((EVirtualItem)item).InputItems[0] as EItem).Properties.Value, (((EVirtualItem)item).InputItems[0] as EItem).Properties.GetQuality(), (((EVirtualItem)item).InputItems[0] as EItem).Properties.SourceTimestamp) });
                }
              }
              else
                ((EVirtualItem)item).DestinationItem.Properties = (((EVirtualItem)item).InputItems[0] as EItem).Properties;
            }
          }
          else
          {
            if (!((EVirtualItem)item).bAggregate)
              ((EVirtualItem)item).Calculate(((EVirtualItem)item).InputItems,false);
          }
        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("17021301 - This should not happen since we do not pass the input item into the subscription read. This items name: " + item.UserFriendlyName);
        }
      }
      foreach (var write in destValues)
      {
        write.Key.WriteItems(write.Value);
        // The destination's Tag is cast back to its EVirtualItem. A ResultID of 0 after the write
        // clears that item's buffered values.
        foreach (var item in write.Value)    //this was added to clear the buffered vars we can bridge past the sample rate when we get these quality changes at the same time as the destination write
        {
          if ((item.Item.Tag as EVirtualItem).Archiving)
          {
            if (item.Item.Properties.ResultID == 0)
            {
              (item.Item.Tag as EVirtualItem).BufferedValues.Clear();
              (item.Item.Tag as EVirtualItem).BridgeWithoutCalculate();
            }
          }
        }
      }
      InnerDataChange(this, items.ToList());
      return items;
    }
    public void Refresh()
    {

    }
    public bool Modify(int newrate)
    {
      throw new NotImplementedException("Modify(int newrate) Modify is not implemented for a VirtualSubscription");
    }
    /// <summary>
    /// Handles changes on input items, meaning non-virtual items whose Tag is the owning virtual
    /// item. It bridges or calculates for each one, writes destinations per server, then raises
    /// InputItemsDataChanged with the raw inputs and DataChanged with the affected virtual items. A
    /// virtual item with several changed inputs is added once for each input, so it can appear more
    /// than once.
    /// </summary>
    public void InputDataChanged(object sender, List<EItem> ChangedItems)
    {
      if (!EnableOnAdd)
        return;

      Dictionary<EServer, List<ItemContainer>> destValues = new Dictionary<EServer, List<ItemContainer>>();
      List<EItem> sendoutItems = new List<EItem>();
      foreach (EItem item in ChangedItems.ToList())
      {
        if (!(item is EVirtualItem) && item.Tag is EVirtualItem)
        {
          LogTrace.WriteInfo("18121204 - " + ((EVirtualItem)item.Tag).UserFriendlyName);
          // A virtual item whose destination has failed is still reported and its status is
          // checked, but it is not bridged or calculated.
          if (((EVirtualItem)item.Tag).DestinationItem != null && ((EVirtualItem)item.Tag).DestinationItem.BState == Resource.BaseState.Fail) //if destination is not configured properly dont calculate
          {
            sendoutItems.Add((EVirtualItem)item.Tag);
            (item.Tag as EVirtualItem).CheckStatus();
            continue;
          }

          if (((EVirtualItem)item.Tag).bBridgewithoutCalculator)
          {
            // Bridging reacts only to the first input. A change on any other input of a bridge
            // item sends nothing, but the item is still reported.
            if (((EVirtualItem)item.Tag).InputItems[0] == item)
            {
              if (!(((EVirtualItem)item.Tag).DestinationItem is TrendItem))
              {
                object oValue = (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.Value;
                LogTrace.WriteInfo("18121201 - " + ((EVirtualItem)item.Tag).UserFriendlyName);
                (item.Tag as EVirtualItem).CheckStatus();

                // Conversion happens only when both values are non-null and their runtime types
                // differ. The input's string form is converted to the destination's DataType name,
                // and if the conversion throws, the raw input value is kept.
                if ((((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.Value == null || ((EVirtualItem)item.Tag).DestinationItem.Properties.Value == null)
                {
                }
                else if ((((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.Value.GetType() != ((EVirtualItem)item.Tag).DestinationItem.Properties.Value.GetType())
                {
                  try
                  {
                    oValue = CommonInterfaces.Interfaces.ConvertValueToType(((EVirtualItem)item.Tag).DestinationItem.Properties.DataType.Name, (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.GetValueAsString(), oValue);
                  }
                  catch (Exception)
                  {
                    oValue = (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.Value;
                  }
                }
                ItemContainer iCont = null;

                // While archiving, each input sample is queued and the whole buffer is sent. The
                // buffer grows until a write leaves the destination with good quality. The
                // buffered samples use the raw input value, not the converted oValue.
                if (((EVirtualItem)item.Tag).Archiving)
                {
                  ((EVirtualItem)item.Tag).BufferedValues.Enqueue(new ItemVQT((((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.Value, (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.GetQuality(), (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.SourceTimestamp));
                  iCont = new ItemContainer(((EVirtualItem)item.Tag).DestinationItem, ((EVirtualItem)item.Tag).BufferedValues.Cast<ItemVQT>().ToList(), (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.GetQuality(), (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.SourceTimestamp);
                }
                else
                {
                  iCont = new ItemContainer(((EVirtualItem)item.Tag).DestinationItem, oValue, (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.GetQuality(), (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties.SourceTimestamp);
                }

                if (destValues.ContainsKey(((EVirtualItem)item.Tag).DestinationItem.Server))
                  destValues[((EVirtualItem)item.Tag).DestinationItem.Server].Add(iCont);
                else
                  destValues.Add(((EVirtualItem)item.Tag).DestinationItem.Server, new List<ItemContainer> { iCont });
              }
              else
              {
                ((EVirtualItem)item.Tag).DestinationItem.Properties = (((EVirtualItem)item.Tag).InputItems[0] as EItem).Properties;
              }
            }
          }
          else
          {
            (item.Tag as EVirtualItem).Calculate(ChangedItems,false);
          }
          // Calculated items are given the whole ChangedItems list, not only their own inputs.
          sendoutItems.Add((EVirtualItem)item.Tag);
        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("15010901 This should not happen since we do not put the virtual item on the subscription anymore. This items name: " + item.UserFriendlyName);
        }
      }

      foreach (var write in destValues)
      {
        write.Key.WriteItems(write.Value);

        foreach (var item in write.Value)
        {
          uint qvalue = item.Item.Properties.GetQuality();
          // Only a destination whose quality equals the Opc.Da Good quality bits after the write
          // counts as delivered. Archived samples are then discarded and bridged again through
          // BridgeWithoutCalculate.
          if (qvalue == (int)Opc.Da.Quality.Good.QualityBits)
          {
            if ((item.Item.Tag as EVirtualItem).Archiving)
            {//remove this from the archive because it was already written to the destination.  since it was already bridged.
              (item.Item.Tag as EVirtualItem).BufferedValues.Clear();
              (item.Item.Tag as EVirtualItem).BridgeWithoutCalculate();
            }
          }
        }
      }

      if (this.InputItemsDataChanged != null)
        this.InputItemsDataChanged(this, ChangedItems);

      InnerDataChange(this, sendoutItems);
    }
    /// <summary>
    /// Currently only Bridge style operations on DestinationItem change, if we don't get a callback here we will not bridge from destination to input
    /// EG, EQUAL(IN_A,OUT_A) Currently we only catch changes after IN_A generates a callback. This function will catch OUT_A changes.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="ChangedItems"></param>
    internal void DestinationDataChanged(object sender, List<EItem> ChangedItems)
    {//these are the output items in the expression
      List<EItem> sendoutItems = new List<EItem>();
      LogTrace.WriteInfo("18121210 - " + ChangedItems.Count().ToString());
      foreach (EItem item in ChangedItems)
      {
        if (!(item is EVirtualItem) && item.Tag is EVirtualItem)
        {
          LogTrace.WriteInfo("18121202 - " + ((EVirtualItem)item.Tag).UserFriendlyName);
          if (((EVirtualItem)item.Tag).DestinationItem == item)
            ((EVirtualItem)item.Tag).BridgeDestinationUpdate();
          sendoutItems.Add((EVirtualItem)item.Tag);
        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("15010901 This should not happen since we do not put the virtual item on the subscription anymore. This items name: " + item.UserFriendlyName);
        }
      }

      InnerDataChange(this, sendoutItems);
    }

    /// <summary>
    /// Timer callback for normal polling. The early return for an empty list skips the re-arm at
    /// the end, so polling stays stopped until StartSyncReadThread runs again.
    /// </summary>
    private void SynchronousPollThread(object unusedObject)
    {
      if (Items == null || Items.Count == 0)    // Don't read if there are no items.
      {
        return;
      }
      try
      {
        DateTime sw = DateTime.Now;
        List<EItem> changed = new List<EItem>();

        DataTransferEngine tServer = Server as DataTransferEngine;

        // When the server is a DataTransferEngine with DisableCalculationsOnIdle set, all virtual
        // items are handed to it, and its returned list is what gets reported.
        if (tServer != null && tServer.DisableCalculationsOnIdle)
        {
          var virtualItems = (from t in Items where t is EVirtualItem select (EVirtualItem)t).ToList();
          changed = tServer.EVirtualItemCalculate(virtualItems);
        }
        else
        {
          foreach (var virtualItem in Items.Where(t => t is EVirtualItem).ToList())
          {
            // Only CalculationWithTimer items are computed here. Other kinds are driven by input
            // callbacks.
            if (((EVirtualItem)virtualItem).ItemType == EVirtualItem.ExpressionType.CalculationWithTimer)
            {
              object LatestValue = virtualItem.Properties.Value;
              bool DontCalculate = false;
              foreach (var input in ((EVirtualItem)virtualItem).InputItems)
              {
                // An input holding no value or an empty string, such as an aggregate interval with
                // no samples, prevents the calculation.
                if (input is EItem && string.IsNullOrEmpty(((EItem)input).Properties.Value?.ToString()))
                  DontCalculate = true;
              }
              if (DontCalculate)
                continue;
              object newValue = ((EVirtualItem)virtualItem).CalculateNew(((EVirtualItem)virtualItem).InputItems);
              // Values are compared by string form. A boxed int 5 replacing a double 5.0 both
              // print as "5", so the replacement counts as no change and raises nothing.
              if (newValue?.ToString() != LatestValue?.ToString())
              {
                // The item's own Properties object is updated in place with the current time and
                // quality 192, then passed back through SetProperties.
                Resources.ItemProperties newProp = ((EVirtualItem)virtualItem).Properties;
                newProp.SourceTimestamp = DateTime.Now;
                newProp.Value = newValue;
                newProp.SetQuality(192u);
                virtualItem.SetProperties(newProp);
                changed.Add((EVirtualItem)virtualItem);
              }
            }
          }
        }
        if (changed != null && changed.Count > 0)
        {
          InnerDataChange(this, changed);
        }
        // An overrun is only logged. Because re-arming happens after the work finishes, a slow
        // pass delays the next pass instead of overlapping it.
        TimeSpan ElapsedTime = (DateTime.Now - sw);
        if (ElapsedTime.TotalMilliseconds > UpdateRate)
        {
          LogTrace.WriteInfo("16051901 - There is a problem with the virtual subscription. The time took to calculate was longer than the requested update rate. Time took in milliseconds: " + ElapsedTime.TotalMilliseconds.ToString() + ". The current update rate: " + UpdateRate.ToString() + ". Name: " + Name + ". Item count: " + Items.Count().ToString());
        }
      }
      catch (ThreadInterruptedException ex)
      {
        // An interrupt or abort returns before the re-arm below, which ends polling for this
        // timer.
        LogTrace.WriteError(ex);
        return;  // Terminate the thread.
      }
      catch (ThreadAbortException ex)
      {
        LogTrace.WriteError(ex);
        return;  // Terminate the thread.
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("READ ERROR IN SYSTEM IO. Exception: " + ex.ToString());
        LogTrace.WriteError(ex);
      }

      // Re-arms as a one-shot, so the gap between the end of one pass and the start of the next is
      // _UpdateRate.
      if (bSyncPoll)
      {
        if (ThreadSync != null)
          ThreadSync.Change(_UpdateRate, Timeout.Infinite);
      }
    }

    public void StartSyncReadThread()
    {
      try
      {
        bSyncPoll = true;
        // The timer is created with a due time of 0 and a period, and the Change that follows
        // turns it into a one-shot firing after _UpdateRate, which the callback re-arms. The
        // previous ThreadSync reference is overwritten.
        ThreadSync = new Timer(new TimerCallback(SynchronousPollThread), null, 0L, _UpdateRate);
        if (ThreadSync != null)
          ThreadSync.Change(_UpdateRate, Timeout.Infinite);
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("131101201301 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
      }
    }

    public void StopSyncReadThread()
    {
      try
      {
        // Only clears the flag. The timer is not disposed, so a pending callback still runs once
        // and then does not re-arm.
        bSyncPoll = false;
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17041901 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
      }
    }
    public bool RemoveItems(List<EItem> itemsToRemove)
    {
      // Disabling goes first. Because EnableItems edits the list it receives, virtual items owned
      // by another subscription are dropped from itemsToRemove here. The Intersect then keeps only
      // items in Items.
      EnableItems(itemsToRemove, false);
      itemsToRemove = Items.Intersect(itemsToRemove).Cast<EItem>().ToList();

      //In Case we need to remove the read subscription then we should jsut remove our virtual item
      foreach (EVirtualItem item in itemsToRemove.Where(t => t is EVirtualItem))
      {
        foreach (EItem input in item.InputItems.Where(t => t is EItem))
        {
          try
          {
            if (input.Subscription != null)
            {
              // An input is unsubscribed only when its server still lists that subscription name.
              // It is removed from ActiveItems regardless, and a failure on one input is logged
              // without stopping the rest.
              if (input.Server.Subscriptions.ContainsKey(input.Subscription.Name))
              {
                 input.Subscription.RemoveItems(new List<EItem>(){input});
              }
            }
            input.Server.ActiveItems.Remove(input);

          }
          catch (Exception)
          {
            LogTrace.WriteError("14111401 - Caught an error trying to unsubscribe an input(" + input.UserFriendlyName + ") for the virtual item: " + item.UserFriendlyName);
          }
        }
        // For the destination, removal from ActiveItems happens only inside the subscription-name
        // check, unlike the inputs above.
        if (item.DestinationItem != null)
        {
          if (item.DestinationItem.Subscription != null)
          {
            if (item.DestinationItem.Server.Subscriptions.ContainsKey(item.DestinationItem.Subscription.Name))
            {
              item.DestinationItem.Subscription.RemoveItems(new List<EItem>(){item.DestinationItem});
              item.DestinationItem.Server.ActiveItems.Remove(item.DestinationItem);
            }
          }
        }
      }
      // Each removed item is cleared and taken out of this list, the server's ActiveItems and the
      // server's Items map under its identifier. Its bridge is then marked BadBad and
      // BothDisconnected.
      foreach (EItem item in itemsToRemove)
      {
        item.Active = false;
        item.Enabled = false;
        item.Subscription = null;
        Items.Remove(item);
        Server.ActiveItems.Remove(item);

        Server.Items.Remove(item.GetItemIdentifier());

        (item as EVirtualItem).BridgeStatus = EVirtualItem.eBridgeStatus.BadBad;
        (item as EVirtualItem).BridgeState = EVirtualItem.eBridgeState.BothDisconnected;
      }

      // Removing the last item detaches this subscription from its server. The method returns true
      // in every case.
      if (Items.Count() == 0)
      {
        Server.RemoveSubscription(this);
      }
      bool bReturn = true;
      return bReturn;
    }
    public bool Write(List<ItemContainer> ItemValues)
    {
      throw new NotImplementedException();
    }
    /// <summary>
    /// The sender argument is ignored, and listeners always receive this subscription as the
    /// sender.
    /// </summary>
    public void InnerDataChange(object sender, List<EItem> ChangedItems)
    {
      if (DataChanged != null)
        DataChanged(this, ChangedItems);
    }

    public void TrendChanged(object sender, EItem ChangedItem)
    {
      if (DataChanged != null)
        DataChanged(this, new List<EItem> { ChangedItem });
    }



    //AGG item data update using two timers and two threads
    private void SampleData(object oResource)
    {
      DateTime res = DateTime.Now;

      foreach (EVirtualItem item in Items)
      {
        lock (item._RawValues)
        {
          if ((item.InputItems[0] as EItem).Properties.GetValueAsString() != "")
            item._RawValues.Add((item.InputItems[0] as EItem).Properties.Value);
        }
      }

      TimeSpan ElapsedTime = (DateTime.Now - res);
      // Reschedules to keep the cadence. An overrun is wrapped forward by whole periods instead of
      // being caught up. For example, UpdateRate 1000 with 2300 ms of work gives -1300, then -300,
      // then 700 ms.
      int newStart = (int)(UpdateRate - ElapsedTime.TotalMilliseconds);
      bool bLoop = false;
      do
      {
        if (newStart < 0)
        {
          bLoop = true;
          newStart += UpdateRate;
        }
        else
          bLoop = false;
      } while (bLoop);

      if (_SampleThread != null)
        _SampleThread.Change(newStart, Timeout.Infinite);
    }


    /// <summary>
    /// Aggregate push timer. It reschedules after PushData the same way SampleData does, using
    /// _CalculateRate. For example, 60000 ms with a 150 ms push gives 59850 ms.
    /// </summary>
    private void UpdateData(object oResource)
    {
      DateTime res = DateTime.Now;
      PushData(oResource);
      TimeSpan ElapsedTime = (DateTime.Now - res);
      int newStart = 0;
      newStart = (int)(_CalculateRate - ElapsedTime.TotalMilliseconds);

      bool bLoop = false;
      do
      {
        if (newStart < 0)
        {
          bLoop = true;
          newStart += _CalculateRate;
        }
        else
          bLoop = false;
      } while (bLoop);

      if (_UpdateThread != null)
        _UpdateThread.Change(newStart, Timeout.Infinite);
    }
    /// <summary>
    /// Closes one aggregate interval: each item gets an averaged or Bad value, its raw samples are
    /// trimmed, non-trend destinations are written per server, and DataChanged is raised with all
    /// items.
    /// </summary>
    private void PushData(object oResource)
    {
      DateTime dt = GetCorrectTime();

      // The interval end comes from the _LastTime schedule, not the wall clock. For example, with
      // _LastTime 10:05:00 and CalculateRate 60000, dt is 10:06:00, and with UpdateRate 5000,
      // _CalStartTime is 10:05:55.
      DateTime _CalStartTime = GetPreviousCorrectTime(dt);
      foreach (EVirtualItem item in Items)
      {
        List<object> _Raw;
        lock (item._RawValues)
        {
          // Copying under the lock lets SampleData keep appending while the snapshot is averaged.
          _Raw = item._RawValues.Cast<object>().ToList();
        }

        // After trimming, the list keeps at least one sample, so this branch is reached only
        // before the item's first sample. It publishes "" with Bad quality at dt.
        if (_Raw.Count == 0)
        {
          Resources.ItemProperties Prop = item.Properties;
          if (Prop.GetQuality() != Opc.Ua.StatusCodes.Bad)
            Prop.SetQuality(Opc.Ua.StatusCodes.Bad);

          Prop.SourceTimestamp = dt;
          item._timeIntervalStart = _CalStartTime;

          // No samples publishes an empty string with Bad quality.
          Prop.Value = "";

          ((EItem)item).SetProperties(Prop);
        }
        else
        {
          // Only Average computes a value. The other cases leave Properties unchanged, and the
          // previous value is still trimmed and written below.
          switch (item.Aggregate)
          {
            case DAggregate.Value:
              {

              } break;
            case DAggregate.Average:
              {
                try
                {
                  // The first sample's runtime type selects the branch. A later sample of a
                  // different boxed type makes the Cast throw, which the catch turns into Bad
                  // quality with the value "null".
                  if (_Raw[0] == null)
                  {
                    Debugging.LogTrace.WriteWarning("17050101 - The value was null for item " + item.UserFriendlyName);
                    Resources.ItemProperties Prop = item.Properties;

                    if (Prop.GetQuality() != Opc.Ua.StatusCodes.Bad)
                      Prop.SetQuality(Opc.Ua.StatusCodes.Bad);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    Prop.Value = "";

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(Int32))
                  {
                    // An int average comes back as a double. For example, samples 10, 20 and 30
                    // give 20.0.
                    List<int> dbl_list = _Raw.Cast<int>().ToList();

                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = dbl_list.Average();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    // The interval start takes the previous SourceTimestamp, which is the end of
                    // the prior interval, before SourceTimestamp moves to dt.
                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(Int16))
                  {
                    // Int16 samples are summed as int from a seed of 0 and divided as float. For
                    // example, 1 and 2 give 1.5.
                    List<Int16> dbl_list = _Raw.Cast<Int16>().ToList();
                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = (float)dbl_list.Aggregate(0, (a, c) => a + c) / (float)dbl_list.Count();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(Double))
                  {
                    List<Double> dbl_list = _Raw.Cast<Double>().ToList();
                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = dbl_list.Average();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(Single))
                  {
                    List<Single> dbl_list = _Raw.Cast<Single>().ToList();
                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = dbl_list.Average();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(Int64))
                  {
                    List<Int64> dbl_list = _Raw.Cast<Int64>().ToList();
                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = dbl_list.Average();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);
                  }
                  else if (_Raw[0].GetType() == typeof(UInt32))
                  {
                    List<UInt32> dbl_list = _Raw.Cast<UInt32>().ToList();
                    Resources.ItemProperties Prop = item.Properties;
                    Prop.Value = (float)dbl_list.Aggregate((a, c) => (uint)(a + c)) / (float)dbl_list.Count();
                    if (Prop.GetQuality() != 192u)
                      Prop.SetQuality(192u);

                    item._timeIntervalStart = Prop.SourceTimestamp;

                    Prop.SourceTimestamp = dt;

                    ((EItem)item).SetProperties(Prop);

                  }
                  else
                  {
                    // Unlisted types, such as byte or decimal, are only logged, and the item keeps
                    // its previous properties.
                    LogTrace.WriteError("17050103 - The data type was not found for item " + item.UserFriendlyName + _Raw[0].GetType().ToString());
                  }
                }
                catch (Exception ex)
                {
                  LogTrace.WriteError("17050102 - There was an exception when trying to update the data for " + item.UserFriendlyName + ". The exception is: " + ex.Message);
                  Resources.ItemProperties Prop = item.Properties;

                  if (Prop.GetQuality() != Opc.Ua.StatusCodes.Bad)
                    Prop.SetQuality(Opc.Ua.StatusCodes.Bad);

                  item._timeIntervalStart = Prop.SourceTimestamp;

                  Prop.Value = "null";
                  Prop.SourceTimestamp = dt;

                  ((EItem)item).SetProperties(Prop);
                }
              } break;
            case DAggregate.Maximum:
              {

              } break;
            case DAggregate.Minimum:
              {

              } break;
            case DAggregate.Samples:
              {

              } break;
            case DAggregate.StandardDeviation:
              {

              } break;
          }
          // Keeps only the newest sample, so the next interval's average includes the last value
          // of this one. For example, [3, 5, 8] becomes [8].
          if (item._RawValues.Count() > 1)
          {
            lock (item._RawValues)
            {
              item._RawValues = new SafeList<object>() { item._RawValues[item._RawValues.Count() - 1] };
            }
          }

        }
      }
      Dictionary<EServer, List<ItemContainer>> write = new Dictionary<EServer, List<ItemContainer>>();
      foreach (EItem item in Items)
      {
        // Only destinations that have a subscription get the value. TrendItem destinations receive
        // the item's Properties directly instead of through a write.
        if (((EVirtualItem)item).DestinationItem != null && ((EVirtualItem)item).DestinationItem.Subscription != null)
        {
          if (!(((EVirtualItem)item).DestinationItem is TrendItem))
          {
            if (write.ContainsKey(((EVirtualItem)item).DestinationItem.Server))
              write[((EVirtualItem)item).DestinationItem.Server].Add(new ItemContainer(((EVirtualItem)item).DestinationItem, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp));
            else
              write.Add(((EVirtualItem)item).DestinationItem.Server, new List<ItemContainer> { new ItemContainer(((EVirtualItem)item).DestinationItem, item.Properties.Value, item.Properties.GetQuality(),item.Properties.SourceTimestamp) });
          }
          else
            ((EVirtualItem)item).DestinationItem.Properties = item.Properties;
        }
      }
      foreach (var writeItem in write)
      {
        writeItem.Key.WriteItems(writeItem.Value);
      }

      InnerDataChange(this, Items.ToList());
    }


    /// <summary>
    /// Returns the given time minus UpdateRate. If the subtraction throws, the error is logged and
    /// default(DateTime) is returned.
    /// </summary>
    private DateTime GetPreviousCorrectTime(DateTime _time)
    {
      DateTime retTime = new DateTime();

      double dseconds = UpdateRate / 1000d;
      try
      {
        retTime = _time.AddSeconds(-dseconds);
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17051001 - There was an error trying to set the correct time for the calculation input. Exception: " + ex.Message);
      }
      return retTime;
    }

    /// <summary>
    /// Advances _LastTime by CalculateRate and returns the new value. Each call moves the schedule,
    /// so it must be called exactly once per push. For example, 10:05:00 with 300000 ms returns
    /// 10:10:00 and stores it. On an exception, _LastTime is unchanged and default(DateTime) is
    /// returned.
    /// </summary>
    private DateTime GetCorrectTime()
    {
      DateTime retTime = new DateTime();

      double dseconds = _CalculateRate / 1000d;
      try
      {
        retTime = _LastTime.AddSeconds(dseconds);
        _LastTime = retTime;
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17051001 - There was an error trying to set the correct time for the calculation input. Exception: " + ex.Message);
      }
      return retTime;
    }
  }
}
