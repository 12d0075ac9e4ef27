/*
 * Links virtual items to the servers that feed them and the servers they write to, then moves
 * values between them. AddItems connects each input server and destination server, files the items
 * into per-server inner subscriptions on the owning virtual server, and hooks their change events
 * back here. InputDataChanged and DestinationDataChanged react to those events: they either copy
 * the first input's value to the destination, batching writes per server, or ask the virtual item
 * to recalculate, and then raise DataChanged through InnerDataChange. Aggregate items instead use
 * two self-rescheduling timers: SampleData collects raw input values every UpdateRate ms, and
 * UpdateData/PushData average them every CalculateRate ms, stamping times on a grid that
 * WaitToStart aligns. The private EnableOnAdd flag is shared state: when an add leaves it false,
 * the next EnableItems call changes nothing and only resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Debugging;
using Resources.InterProcess;
using Resources.Extensions;
using System.Diagnostics;

namespace Resources
{
  [Serializable]
  public class VirtualSubscription : ISubscription
  {
    /// <summary>
    /// Sampling timer for aggregate items; SampleData re-arms it as a one-shot after each run.
    /// Being non-serialized, it is null on a deserialized instance until AddItems creates it again.
    /// </summary>
    [NonSerialized]
    private Timer _SampleThread;
    /// <summary>
    /// Averaging timer for aggregate items, re-armed by UpdateData. AddItems also uses it as a
    /// guard: both aggregate timers are created only while this is null, so a later aggregate add
    /// does not start a second pair.
    /// </summary>
    [NonSerialized]
    private Timer _UpdateThread;

    /// <summary>
    /// _samplerate becomes UpdateRate in milliseconds, which sets the sampling period, the
    /// WaitToStart alignment, the sync-poll period and the slow-calculation threshold. EnableOnAdd
    /// starts true, so the first EnableItems call on a fresh subscription is honoured.
    /// </summary>
    public VirtualSubscription(EServer server, String name, Int32 _samplerate)
    {
      Server = server;
      Name = name;
      Items = new SafeList<EItem>();
      UpdateRate = _samplerate;
      EnableOnAdd = true;
    }

    /// <summary>
    /// Detaches virtual items from the servers that feed them: each input item and destination item
    /// is removed through its own subscription, and then every non-null item here is marked
    /// disconnected and inactive. Items itself is left unchanged, unlike RemoveItems.
    /// </summary>
    internal void Remove()
    {
      // Here we perform stop the subscription.
      //  we just need to stop the itens so the data dont get updated. 
      //  include input and output
      foreach (EVirtualItem item in Items.Where(t => t is EVirtualItem))
      {
        // OfType skips inputs that are some other kind of Resource, which have no subscription to
        // leave.
        foreach (EItem inputitem in item.InputItems.OfType<EItem>())
        {
          inputitem.Subscription.RemoveItems(new List<EItem> { inputitem });
        }

        if (item.DestinationItem != null)
        {
          item.DestinationItem.Subscription.RemoveItems(new List<EItem> { item.DestinationItem });
        }
      }

      // Runs over plain items as well as virtual ones, so every member of this subscription ends
      // up inactive.
      foreach (EItem item in Items.Where(t => t != null))
      {
        item.State = EItem.ItemState.Disconnected;
        item.Active = false;
      }
    }

    /// <summary>
    /// Returns false at once at the first inner server that stays unconnected after one Connect
    /// attempt, so servers after it are not processed. Otherwise the result is false when any inner
    /// item reports a nonzero ResultID, which is also copied to the owning virtual item through its
    /// Tag. Items are appended to Items before any connection check, so a failed add still leaves
    /// them listed here.
    /// </summary>
    public Boolean AddItems(List<EItem> items)
    {
      
      Boolean success = true;
      // Set when any destination is a CSVItem; it makes input servers be handled before
      // destination servers, whereas the other branch handles destinations first.
      bool CSVSubscription = false;

      try
      {
        // Except keeps items that are already members out of Items, and it also drops repeats
        // within the incoming list because it yields distinct elements.
        Items.AddRange(items.Except(Items));
      }
      catch (InvalidOperationException)
      {
        // A single retry is made when enumerating Items throws InvalidOperationException; a second
        // failure goes to the caller.
        Items.AddRange(items.Except(Items));
      }
      // Only the first item of the batch decides whether the aggregate timers start. A batch whose
      // first item is a plain item never starts them, even when later items are aggregates.
      if ( items.Count()>0 && items[0] is EVirtualItem && (items[0] as EVirtualItem).bAggregate)
      {
        //Start the background refresh for this item
        if (_UpdateThread == null)
        {
          bAggregate = true;
          DateTime t = DateTime.Now;

          // Blocks the calling thread until the clock lines up with UpdateRate and sets _LastTime.
          // With a whole-minute rate this can hold AddItems for up to a full interval.
          WaitToStart();
          // The first item's aggregate rate becomes the averaging period for the whole
          // subscription.
          _CalculateRate = (items[0] as EVirtualItem).iAggregateUpdateRate;
          // Both timers are one-shot (period -1). Sampling first fires after UpdateRate ms and
          // averaging after CalculateRate ms, and each callback re-arms its own timer.
          _SampleThread = new Timer(SampleData, this, _UpdateRate, -1);
          _UpdateThread = new Timer(UpdateData, this, _CalculateRate, -1);


        }
      }

      // Each map groups items by server with no repeats; both feed the connect-and-subscribe loops
      // below. TrendItem destinations are left out of destinationservers.
      var innerservers = new Dictionary<EServer, List<EItem>>();
      var destinationservers = new Dictionary<EServer, List<EItem>>();

      #region ChangeResultID
      foreach (EVirtualItem item in items.Where(t => t is EVirtualItem))
      {
        // Cleared so that only failures reported during this call remain on the virtual item
        // afterwards.
        item.Properties.ResultID = 0;
        foreach (EItem inputitem in item.InputItems.Where(t => t is EItem))
        {
          if (!innerservers.ContainsKey(inputitem.Server))
            innerservers.Add(inputitem.Server, new List<EItem>());

          if (!innerservers[inputitem.Server].Contains(inputitem))
            innerservers[inputitem.Server].Add(inputitem);
        }

        // TrendItem destinations are not subscribed on a server; ReadItems and InputDataChanged
        // assign them the input's Properties instead of writing.
        if (item.DestinationItem != null && !(item.DestinationItem is TrendItem))
        {
          if (item.DestinationItem is CSVItem)
            CSVSubscription = true;

          if (!destinationservers.ContainsKey(item.DestinationItem.Server))
            destinationservers.Add(item.DestinationItem.Server, new List<EItem>());

          if (!destinationservers[item.DestinationItem.Server].Contains(item.DestinationItem))
            destinationservers[item.DestinationItem.Server].Add(item.DestinationItem);


          // EnableOnAdd is shared by the whole subscription. A CSVBundleServer destination sets it to
          // that server's value, and any item with EnableOnAdd false turns it off.
          if (item.DestinationItem is CSVItem)
          {
            // Within one item the CSVBundleServer value is applied before the item's own flag. A
            // later item whose destination is on a CSVBundleServer can therefore set EnableOnAdd
            // back to true after an earlier item set it to false.
            if (item.DestinationItem.Server is CSVBundleServer)
              EnableOnAdd = (item.DestinationItem.Server as CSVBundleServer).EnableOnAdd;
          }
          if(!item.EnableOnAdd)
          EnableOnAdd = item.EnableOnAdd; // user can enable or not thos item on add
        }

      }

      foreach (EVirtualItem item in items.Where(t => t is EVirtualItem))
      {
        // Done before the inner subscriptions are built; EnableItems later reaches this
        // subscription through item.Subscription, for example to start the sync-poll timer.
        item.Subscription = this;
      }
      #endregion


      bool innersubscriptionexist;
      ISubscription innersubscription;
      int requestedupdaterate;

      #region InnerThread

      // CSV destinations: input servers first, then destination servers.
      if (CSVSubscription)
      {
        // Despite its name, this loop variable walks the input servers collected in innerservers.
        foreach (var destinationserver in innerservers)
        {
          Debugging.LogTrace.WriteInfo("17083107 - Adding the inner server to the known list: " + destinationserver.Key.UserFriendlyName + " additional info: " + destinationserver.Key.GetServerInfo());
          (Server as EVirtualServer).AddServer(destinationserver.Key);
          //innr server is what the inner items of the virtual item are on.
          innersubscriptionexist = false;
          innersubscription = null;
          // Reset for each server because it is passed by ref and AddInnerSubscription may return
          // it changed.
          requestedupdaterate = UpdateRate;
      
          if (!destinationserver.Key.Connected)
          {
            Debugging.LogTrace.WriteInfo("17083105 - The inner server is not connecting, now connecting.");
            destinationserver.Key.Connect();
          }
          // A server that is still down after the single Connect attempt marks every owning
          // virtual item with an error code and ends the whole add.
          if (!destinationserver.Key.Connected)
          {
            // Tag holds the virtual item that owns each input or destination item; results are
            // reported back through this link throughout the class.
            destinationserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043123);
            Debugging.LogTrace.WriteError("17032001- There was a problem with connecting to the server. " + destinationserver.Key.UserFriendlyName + " on the computer " + destinationserver.Key.Computer.UserFriendlyName);
            return false;
          }
          else
          {
            Debugging.LogTrace.WriteInfo("17083106 - Create the inner subsciption if needed.");
            // The inner subscription name is a fixed prefix plus this subscription's Name, so
            // repeated adds find the same one; innersubscriptionexist reports whether it already
            // existed.
            innersubscription = (Server as EVirtualServer).AddInnerSubscription("System Input - " + Name, true, ref requestedupdaterate, ref innersubscriptionexist, destinationserver.Key);
            Debugging.LogTrace.WriteInfo("17083106 - does the inner subsciption exist: " + innersubscriptionexist.ToString());

            // The change handler is hooked only for a newly created inner subscription, so reusing
            // one does not register the handler twice.
            if (!innersubscriptionexist)
            {
              // check to see if it exists
              (Server as EVirtualServer).AddInnerDataChangedEvent(this, innersubscription, destinationserver.Value);
            }

            Debugging.LogTrace.WriteInfo("17083107 - is the inner subcription empty: " + (innersubscription == null ? "yes" : "no"));
            if (innersubscription == null)
            {
              // did not pass validation.
            }
            else
            {
              //add it to the server
              Debugging.LogTrace.WriteInfo("17083104 - Adding to the inner subscription: " + destinationserver.Value.Count.ToString() + " items. Item 1 is " + destinationserver.Value[0].UserFriendlyName);
              // success takes the inner AddItems result, then any item with a nonzero ResultID
              // forces it to false and passes its code to the owning virtual item.
              success = innersubscription.AddItems(destinationserver.Value);
              foreach (EItem addeditem in destinationserver.Value)
              {
                if (addeditem.Properties.ResultID != 0)
                {
                  success = false;
                  (addeditem.Tag as EVirtualItem).Properties.ResultID = addeditem.Properties.ResultID;
                }
              }
            }
          }
        }

        // Destination servers in the CSV branch. Here the inner AddItems result is not kept, so
        // only per-item ResultIDs decide success.
        foreach (var innerserver in destinationservers)
        {
          Debugging.LogTrace.WriteInfo("17083107 - Adding the inner server to the known list: " + innerserver.Key.UserFriendlyName + " additional info: " + innerserver.Key.GetServerInfo());
          (Server as EVirtualServer).AddServer(innerserver.Key);
          innersubscriptionexist = false;
          innersubscription = null;
          requestedupdaterate = UpdateRate;

          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteInfo("17083105 - The inner server is not connecting, now connecting.");
            innerserver.Key.Connect();
          }
          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteError("17032001- There was a problem with connecting to the server. " + innerserver.Key.UserFriendlyName + " on the computer " + innerserver.Key.Computer.UserFriendlyName);
            innerserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043123);
            return false;
          }
          else
          {
            Debugging.LogTrace.WriteInfo("17083106 - Create the inner subsciption if needed.");
            innersubscription = (Server as EVirtualServer).AddInnerSubscription("System Destination - " + Name, true, ref requestedupdaterate, ref innersubscriptionexist, innerserver.Key);
            Debugging.LogTrace.WriteInfo("17083106 - does the inner subsciption exist: " + innersubscriptionexist.ToString());

            if (!innersubscriptionexist)
            {
              // check to see if it exists
              (Server as EVirtualServer).AddInnerDataChangedEvent(this, innersubscription, innerserver.Value);
            }

            Debugging.LogTrace.WriteInfo("17083107 - is the inner subcription empty: " + (innersubscription == null ? "yes" : "no"));
            if (innersubscription == null)
            {
              // did not pass validation.
            }
            else
            {
              //add it to the server
              Debugging.LogTrace.WriteInfo("17083104 - Adding to the inner subscription: " + innerserver.Value.Count.ToString() + " items. Item 1 is " + innerserver.Value[0].UserFriendlyName);
              innersubscription.AddItems(innerserver.Value);
              foreach (EItem addeditem in innerserver.Value)
              {
                if (addeditem.Properties.ResultID != 0)
                {
                  success = false;
                  (addeditem.Tag as EVirtualItem).Properties.ResultID = addeditem.Properties.ResultID;
                }
              }
            }
          }
        }
      }
      else
      {
        // Non-CSV order: destination servers first, then input servers.
        foreach (var innerserver in destinationservers)
        {

          Debugging.LogTrace.WriteInfo("17083107 - Adding the inner server to the known list: " + innerserver.Key.UserFriendlyName + " additional info: " + innerserver.Key.GetServerInfo());
          (Server as EVirtualServer).AddServer(innerserver.Key);
          innersubscriptionexist = false;
          innersubscription = null;
          requestedupdaterate = UpdateRate;

          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteInfo("17083105 - The inner server is not connecting, now connecting.");
            innerserver.Key.Connect();
          }
          // Unlike a null inner subscription below, an unreachable server aborts the whole add
          // with false.
          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteError("Destination server was not Connected properly in additems for server" + innerserver.Key.UserFriendlyName + " on computer " + innerserver.Key.Computer.BrowsePath + " ");
            innerserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043123);
            return false;
          }
          else
          {
            Debugging.LogTrace.WriteInfo("17083106 - Create the inner subsciption if needed.");
            innersubscription = (Server as EVirtualServer).AddInnerSubscription("System Destination - " + Name, true, ref requestedupdaterate, ref innersubscriptionexist, innerserver.Key);
            Debugging.LogTrace.WriteInfo("17083106 - does the inner subsciption exist: " + innersubscriptionexist.ToString());

            if (!innersubscriptionexist)
            {
              // check to see if it exists
              (Server as EVirtualServer).AddInnerDataChangedEvent(this, innersubscription, innerserver.Value);
            }

            Debugging.LogTrace.WriteInfo("17083107 - is the inner subcription empty: " + (innersubscription == null ? "yes" : "no"));
            // A null inner subscription marks this server's owning virtual items with an error
            // code and moves on to the next server without returning and without clearing success.
            if (innersubscription == null)
            {
              Debugging.LogTrace.WriteError("Destination server subscription was not added properly for server" + innerserver.Key.UserFriendlyName + " on computer " + innerserver.Key.Computer.BrowsePath + " ");
              innerserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043127);
            }
            else
            {
              //add it to the server
              Debugging.LogTrace.WriteInfo("17083104 - Adding to the inner subscription: " + innerserver.Value.Count.ToString() + " items. Item 1 is " + innerserver.Value[0].UserFriendlyName);
              // I might have two calculated items using the same two time series.
              // this will cause the read to happen twice
              try
              {
                // Any exception from clearing or adding is swallowed; the ResultID check that
                // follows alone decides whether these items count as failed.
                innerserver.Key.ResourceInfo.Clear();
                innersubscription.AddItems(innerserver.Value);
              }
              catch (Exception ex)
              {
                // Since it is a connection I would not say it is the items fault so I changed it to no failure was passed.
              }
              foreach (EItem addeditem in innerserver.Value)
              {
                if (addeditem.Properties.ResultID != 0)
                {
                  success = false;
                  (addeditem.Tag as EVirtualItem).Properties.ResultID = addeditem.Properties.ResultID;
                }
              }
            }
          }
        }


        // Input servers for the non-CSV branch; this loop runs only if every destination server
        // connected.
        foreach (var innerserver in innerservers)
        {
          Debugging.LogTrace.WriteInfo("17083107 - Adding the inner server to the known list: " + innerserver.Key.UserFriendlyName + " additional info: " + innerserver.Key.GetServerInfo());
          (Server as EVirtualServer).AddServer(innerserver.Key);
          innersubscriptionexist = false;
          innersubscription = null;
          requestedupdaterate = UpdateRate;

          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteInfo("17083105 - The inner server is not connecting, now connecting.");
            innerserver.Key.Connect();
          }
          if (!innerserver.Key.Connected)
          {
            Debugging.LogTrace.WriteError("Input server was not Connected properly in additems for server" + innerserver.Key.UserFriendlyName + " on computer " + innerserver.Key.Computer.BrowsePath + " ");
            innerserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043123);
            return false;
          }
          else
          {
            Debugging.LogTrace.WriteInfo("17083106 - Create the inner subsciption if needed.");
            innersubscription = (Server as EVirtualServer).AddInnerSubscription("System Input - " + Name, true, ref requestedupdaterate, ref innersubscriptionexist, innerserver.Key);
            Debugging.LogTrace.WriteInfo("17083106 - does the inner subsciption exist: " + innersubscriptionexist.ToString());

            if (!innersubscriptionexist)
            {
              // check to see if it exists
              (Server as EVirtualServer).AddInnerDataChangedEvent(this, innersubscription, innerserver.Value);
            }

            Debugging.LogTrace.WriteInfo("17083107 - is the inner subcription empty: " + (innersubscription == null ? "yes" : "no"));
            if (innersubscription == null)
            {
              Debugging.LogTrace.WriteError("Input server subscription was not added properly for server" + innerserver.Key.UserFriendlyName + " on computer " + innerserver.Key.Computer.BrowsePath + " ");
              innerserver.Value.ForEach(i => (i.Tag as EVirtualItem).Properties.ResultID = -2030043127);
            }
            else
            {
              //add it to the server
              Debugging.LogTrace.WriteInfo("17083104 - Adding to the inner subscription: " + innerserver.Value.Count.ToString() + " items. Item 1 is " + innerserver.Value[0].UserFriendlyName);
              innerserver.Key.ResourceInfo.Clear();
              // As in the CSV input loop, success takes the inner AddItems result before per-item
              // ResultIDs can lower it.
              success = innersubscription.AddItems(innerserver.Value);
              foreach (EItem addeditem in innerserver.Value)
              {
                if (addeditem.Properties.ResultID != 0)
                {
                  success = false;
                  (addeditem.Tag as EVirtualItem).Properties.ResultID = addeditem.Properties.ResultID;
                }
              }
            }
          }
        }
      }

      #endregion

      #region AddToAllServers
      // Final pass over the batch: each virtual item copies its update rate from its first input
      // (when that input is an EItem), becomes active and asynchronous, and the servers of its
      // destination and inputs are recorded on the virtual server.
      foreach (EVirtualItem item in items.Where(t => t is EVirtualItem))
      {

        // The switch on a constant always takes the true case.
        switch (true)
        {
          case true:
            if (item.InputItems.Count != 0 && item.InputItems[0] is EItem)
              item.Properties.UpdateRate = (item.InputItems[0] as EItem).Properties.UpdateRate;
            break;
          default:
            break;
        }

        // Set even when some inner items reported errors, because failures are returned through
        // success and ResultID rather than through item state.
        item.Active = true;
        item.State = EItem.ItemState.Asynchronous;

        //destination item 
        if (item.DestinationItem != null && !(item.DestinationItem is TrendItem))
        {
          // A server counts as already known when an entry has the same computer BrowsePath and
          // ProgID, so a different instance pointing at the same server is not added again.
          if (!(Server as EVirtualServer).Servers.Exists(s => s.Computer.BrowsePath == item.DestinationItem.Server.Computer.BrowsePath && s.ProgID == item.DestinationItem.Server.ProgID))
          {
            (Server as EVirtualServer).Servers.Add(item.DestinationItem.Server);
          }
        }
        //input items
        foreach (Resource inputitem in item.InputItems)
        {
          // Same identity test for input servers; inputs that are not EItems are skipped.
          if (inputitem is EItem && !(Server as EVirtualServer).Servers.Exists(s => s.Computer.BrowsePath == (inputitem as EItem).Server.Computer.BrowsePath && s.ProgID == (inputitem as EItem).Server.ProgID))
            (Server as EVirtualServer).Servers.Add((inputitem as EItem).Server);
        }
      }
      #endregion

      return success;
    }

    
    /// <summary>
    /// Sets Enabled before toggling the items and drops the returned list. When EnableOnAdd is
    /// false, Enabled still changes but the items do not.
    /// </summary>
    public void Enable(Boolean enable)
    {
      Enabled = enable;
      EnableItems(Items.ToList(), enable);
    }

    public List<EItem> EnableItems(Boolean enable)
    {
      return EnableItems(Items.ToList(), enable);
    }

    /// <summary>
    /// Toggles virtual items here and forwards the change to the subscriptions that hold their
    /// input and destination items. The caller's list is changed in place, since virtual items that
    /// are not members are removed from it, and that same list is returned. Errors from the inner
    /// subscriptions are not thrown; they are passed back to owning virtual items as ResultIDs.
    /// </summary>
    public List<EItem> EnableItems(List<EItem> items, Boolean enabled)
    {
      // The call that follows an add with EnableOnAdd false changes nothing and turns the flag
      // back on, so the user's later enable, disable or remove take effect.
      if (!EnableOnAdd)
      {
        EnableOnAdd = true;
        return items;
      }
      #region EnableVirtualItemsVirtualThreads
      // Was seperate since a virtualitem is already in the collection being passed in.
      // we need to add the inner items to the inner subscriptions

      // remove them from the rest of the collection so they dont get enabled (added twice)
      foreach (EVirtualItem item in items.Where(t => t is EVirtualItem).ToList())
      {
        // A virtual item that is not a member is dropped from the list but still gets its trigger
        // reset and its Enabled flag set on the next lines.
        if (!Items.Contains(item))
          items.Remove(item);
        if(enabled)
          item.ReInitializeTrigger();

        item.Enabled = enabled;
      }

      // SingleThread
      foreach (EVirtualItem item in items.Where(t => t is EVirtualItem))
      {
        // Only CalculationWithTimer items start or stop the sync-poll timer; the other expression
        // types are driven by input changes.
        if (item.ItemType != EVirtualItem.ExpressionType.CalculationWithTimer)
        {
          //do nothing
        }
        else
        {
          //single thread
          if (enabled)
          {
            //start the thread for this subscription
            (item.Subscription as VirtualSubscription).StartSyncReadThread();
          }
          else
          {
            //stop this thread unless other virtual items are running. 
            bool shouldstopthread = true;
            // The timer keeps running while any enabled virtual item here has a number of inputs
            // other than one. For example, A with one enabled input and B with two inputs but
            // disabled lets the timer stop. The item being disabled already had Enabled cleared
            // above, so it does not keep the timer alive itself.
            foreach (EVirtualItem v in Items.Where(t => t is EVirtualItem))
            {
              if (v.InputItems.Count ==1)
              { 
                //this is a multi read item
                // do not update on our thread
              }
              else
              {
                if (v.Enabled)
                  shouldstopthread = false;
              }
            }
            // Stopping only clears the poll flag, so a run already in progress finishes first.
            if (shouldstopthread)
              (item.Subscription as VirtualSubscription).StopSyncReadThread();
          }
        }
      }
      #endregion

      #region EnableItems
      // Virtual and plain items get both flags, while inputs and destinations only get Active;
      // their Enabled state is set by their own subscription in the forwarding step below.
      foreach (EItem item in items)
      {
        item.Active = enabled;
        item.Enabled = enabled;

        if (item is EVirtualItem)
        {
          // Was seperate since a virtualitem is already in the collection being passed in.
          // we need to add the inner items to the inner subscriptions
          EVirtualItem vitem = item as EVirtualItem;
          // Inputs that are not EItems are left untouched.
          foreach (EItem i in (vitem.InputItems.Where(t => t is EItem)))
          {
            i.Active = enabled;
          }

          if (vitem.DestinationItem != null)
            vitem.DestinationItem.Active = enabled;
        }


        // inputitems must be added to their respecting servers since their subscription might be different.
      }
      #endregion



      #region populateservers
      // Rebuilt from the possibly shortened list so that only member virtual items are forwarded.
      var innerservers = new Dictionary<EServer, List<EItem>>();
      var destinationservers = new Dictionary<EServer, List<EItem>>();
      // Maps each inner item to the virtual items that use it, so that an error on a shared input
      // reaches all of its owners.
      var virtualitemlookup = new Dictionary<EItem, List<EItem>>();

      foreach (EVirtualItem item in items.Where(t=> t is EVirtualItem))
      {
        foreach (EItem inputitem in item.InputItems.Where(t => t is EItem))
        {
          if (!innerservers.ContainsKey(inputitem.Server))
            innerservers.Add(inputitem.Server, new List<EItem>());


          if (!innerservers[inputitem.Server].Contains(inputitem))
            innerservers[inputitem.Server].Add(inputitem);
          if (!virtualitemlookup.ContainsKey(inputitem))
            virtualitemlookup.Add(inputitem, new List<EItem>());

          if (!virtualitemlookup[inputitem].Contains(item))
            virtualitemlookup[inputitem].Add(item);
        }

        if (item.DestinationItem != null && !(item.DestinationItem is TrendItem))
        {
          if (!destinationservers.ContainsKey(item.DestinationItem.Server))
            destinationservers.Add(item.DestinationItem.Server, new List<EItem>());

          if (!destinationservers[item.DestinationItem.Server].Contains(item.DestinationItem))
            destinationservers[item.DestinationItem.Server].Add(item.DestinationItem);


          if (!virtualitemlookup.ContainsKey(item.DestinationItem))
            virtualitemlookup.Add(item.DestinationItem, new List<EItem>());

          if (!virtualitemlookup[item.DestinationItem].Contains(item))
            virtualitemlookup[item.DestinationItem].Add(item);
        }
        #endregion
      }


#region UnlockThereferences

      // destination servers
          foreach (var eachserver in destinationservers)
          {
            // The first item's subscription handles the whole group on that server, and only while
            // its server still lists that subscription by name. Otherwise the inner items take the
            // requested state but their owning virtual items are forced inactive and disabled. An
            // exception copies each inner item's ResultID to its owners instead of being thrown.
            try
            {
              // Its a connection and I dont want to attribute it to the item. 

              eachserver.Key.ResourceInfo.Clear();
              // The forwarded call is another subscription's EnableItems and changes this group
              // list in place.
              if (eachserver.Value[0].Subscription != null && eachserver.Value[0].Server.Subscriptions.ContainsKey(eachserver.Value[0].Subscription.Name))
                eachserver.Value[0].Subscription.EnableItems(eachserver.Value, enabled);
              else
              {
                foreach (EItem bad in eachserver.Value)
                {
                  bad.Active = enabled;
                  bad.Enabled = enabled;

                  (bad.Tag as EVirtualItem).Active = false;
                  (bad.Tag as EVirtualItem).Enabled = false;
                }
                // Logged once per server group, after every item in it has been handled.
                LogTrace.WriteError("19030801 - There was a problem trying to enable the items");
              }
            }
            catch (Exception ex)
            {
              //dont thrrow, bad are still passed to parent
              // they will be re added on reconnect
              eachserver.Value.ForEach(i => virtualitemlookup[i].ForEach(v => v.Properties.ResultID = i.Properties.ResultID));
            }
          }

    
        // Input Servers.
      foreach (var eachserver in innerservers)
      {
        // Same forwarding for input servers. Here a missing subscription is not logged, and an
        // exception is logged before ResultIDs are copied to owners.
        try
        {
          // Its a connection and I dont want to attribute it to the item. 
          eachserver.Key.ResourceInfo.Clear();
          if (eachserver.Value[0].Subscription != null && eachserver.Value[0].Server.Subscriptions.ContainsKey(eachserver.Value[0].Subscription.Name))
            eachserver.Value[0].Subscription.EnableItems(eachserver.Value, enabled);
          else
          {
            foreach (EItem bad in eachserver.Value)
            {
              bad.Active = enabled;
              bad.Enabled = enabled;

              (bad.Tag as EVirtualItem).Active = false;
              (bad.Tag as EVirtualItem).Enabled = false;
            }
          }

        }
        catch (Exception ex)
        {
          // Logs how many subscriptions the group's server holds, next to the stack trace on the
          // following line.
          LogTrace.WriteError(eachserver.Value[0].Server.Subscriptions.Count().ToString());
          LogTrace.WriteError("19030802 - There was a problem trying to enable the items : " + ex.StackTrace.ToString());
          eachserver.Value.ForEach(i => virtualitemlookup[i].ForEach(v => v.Properties.ResultID = i.Properties.ResultID));
          //dont thrrow
        }
      }
#endregion


      return items;
    }

    /// <summary>
    /// Polls every 100 ms until the clock matches the UpdateRate grid. A whole number of minutes
    /// waits for second 0 of a minute divisible by it: 300000 ms waits for hh:05:00, hh:10:00 and
    /// so on. Any other rate waits for a second divisible by the rate in seconds: 5000 ms gives 0,
    /// 5, 10 and so on, and 90000 ms matches only second 0. UpdateRate must be positive, because
    /// with 0 the remainder is NaN and the loop never ends.
    /// </summary>
    private void WaitToStart()
    {
      // I will get hte right time anywyas, so just wait till the right second goes by.
      double dseconds = (_UpdateRate) / 1000.0;
      double dminutes = (_UpdateRate) / 60000.0;
      bool waiting = true;

      LogTrace.WriteInfo("17050320 - Waiting to start");
      // The modulo test requires an exact whole number of minutes; 1.5 minutes falls through to
      // the seconds test.
      bool waitforminutes = dminutes > 0 && (dminutes % 1.0) == 0;

      LogTrace.WriteInfo("17051502 - Waiting to Start the archive. CalculateRate: " + _UpdateRate.ToString() + ". dseconds: " + dseconds.ToString() + ". dminutes: " + dminutes.ToString() + ". Looking for minutes: " + waitforminutes.ToString());
      try
      {
        do
        {
          if (waitforminutes)
          {
            int minutes = DateTime.Now.Minute;
            // Because polling runs every 100 ms, the one-second window of second 0 is always seen
            // at least once.
            if (minutes % dminutes == 0 && DateTime.Now.Second == 0)
            {
              waiting = false;
            }
          }
          else
          {
            int seconds = DateTime.Now.Second;
            if (seconds % dseconds == 0)
            {
              waiting = false;
            }
          }
          System.Threading.Thread.Sleep(100);
        } while (waiting);

        // It should be the correct time got her here.
        DateTime t = DateTime.Now;
        // Milliseconds are cut to zero so that _LastTime sits on the grid; GetCorrectTime advances
        // it by CalculateRate from here.
        _LastTime = new DateTime(t.Year,t.Month,t.Day,t.Hour,t.Minute,t.Second,0, DateTimeKind.Local);
        // When a sample gets run, it sets the the Properties=null
        // so the values that were written when the items were added, no set. So we need to gets those
        // and set them to the new sourcetimetamps
        foreach (EItem item in Items)
        {
          item.Properties.SourceTimestamp = _LastTime;
        }
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17050330 - There was an error trying to wait for the calculation input. Exception: " + ex.Message);
      }
      LogTrace.WriteInfo("17050321 - Done to start");

    }

    /// <summary>
    /// Recalculates the given virtual items on demand. Bridge items copy their first input's
    /// current value to the destination, calculated items recalculate unless they are aggregates
    /// (PushData produces those values), and writes are batched per destination server. DataChanged
    /// is then raised with the whole list, which is returned unchanged.
    /// </summary>
    public List<EItem> ReadItems(List<EItem> items)
    {
      //calculate will need to be done individually for the virtual item by itself.

      Dictionary<EServer, List<ItemContainer>> Calctoservers = new Dictionary<EServer, List<ItemContainer>>();
      foreach (EItem item in items.ToList())
      {
        if (item is EVirtualItem)
        {
          // Since we are just bridging we wont go through the bridge transparent, we will just setup the item
          // to go to the serter. 
          if (((item as EVirtualItem).bBridgewithoutCalculator))
          {
            // Only the first input is bridged, and its current value is read without any type
            // conversion, unlike InputDataChanged.
            var value = ((item as EVirtualItem).InputItems[0] as EItem).Properties.Value;

            // With a null input value nothing is sent to the destination for this item.
            if (value != null)
            {

              // Non-trend destinations are grouped by server so that each server receives one
              // WriteItems call.
              if (!((item as EVirtualItem).DestinationItem is TrendItem))
              { // we have to put it into a collection so we can batch it.
                if (Calctoservers.ContainsKey((item as EVirtualItem).DestinationItem.Server))
                {
                  Calctoservers[(item as EVirtualItem).DestinationItem.Server].Add(new ItemContainer((item as EVirtualItem).DestinationItem, ((item as EVirtualItem).InputItems[0] as EItem).Properties.Value, ((item as EVirtualItem).InputItems[0] as EItem).Properties.GetQuality(), ((item as EVirtualItem).InputItems[0] as EItem).Properties.SourceTimestamp));
                }
                else
                {
                  Calctoservers.Add((item as EVirtualItem).DestinationItem.Server, new List<ItemContainer>() { new ItemContainer((item as EVirtualItem).DestinationItem, ((item as EVirtualItem).InputItems[0] as EItem).Properties.Value, ((item as EVirtualItem).InputItems[0] as EItem).Properties.GetQuality(), ((item as EVirtualItem).InputItems[0] as EItem).Properties.SourceTimestamp) });
                }
              }
              else
                (item as EVirtualItem).DestinationItem.Properties = ((item as EVirtualItem).InputItems[0] as EItem).Properties;

            }
          }
          else
          {
            // Aggregate items are skipped because their value only changes when PushData runs on
            // the averaging timer.
            if (!((item as EVirtualItem).bAggregate))
              (item as EVirtualItem).Calculate((item as EVirtualItem).InputItems, false);
          }
        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("17021301 - This should not happen since we do not pass the input item into the subscription read. This items name: " + item.UserFriendlyName);
          // there might be a situation when the item is disabled and they want to read it.
          // Or this could be an input of another virtual item.
        }


      }
      // One write per destination server for every container gathered above.
      foreach (KeyValuePair<EServer, List<ItemContainer>> server in Calctoservers)
      {
        server.Key.WriteItems(server.Value);

        //here we are going to clear and rebucket the items.
        foreach (ItemContainer item in server.Value)
        {
          // After a write with ResultID 0, an archiving item's buffer is cleared and its bridge
          // continues through BridgeWithoutCalculate.
          if((item.Item.Tag as EVirtualItem).Archiving)
          {
            // was able to write the item
            if(item.Item.Properties.ResultID==0)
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

    /// <summary>
    /// Always throws; rates are changed through the UpdateRate and CalculateRate setters, which the
    /// timer callbacks read again each time they re-arm.
    /// </summary>
    public Boolean Modify(Int32 newrate)
    {
      throw new NotImplementedException("Modify(int newrate) Modify is not implemented for a VirtualSubscription");
    }



    /// <summary>
    /// Handles change events from the input inner subscriptions. Each changed plain item is traced
    /// to its owning virtual item through Tag. A failed destination skips the value, a bridge item
    /// forwards the first input's value, and any other item recalculates. The queued destination
    /// writes are sent per server, and then InputItemsDataChanged gets the raw inputs while
    /// DataChanged gets the owning virtual items.
    /// </summary>
    public void InputDataChanged(object sender, List<EItem> ChangedItems)
    {
      // While an add has left EnableOnAdd false, input changes are ignored until the next
      // EnableItems call resets it.
      if (!EnableOnAdd)
        return;

      Dictionary<EServer, List<ItemContainer>> Calctoservers = new Dictionary<EServer, List<ItemContainer>>();

      List<EItem> vitems = new List<EItem>();


      LogTrace.WriteInfo("21062120 - " + ChangedItems.Count.ToString());
      // The list is copied, so the event source may change it while this runs.
      foreach (EItem item in ChangedItems.ToList())
      {
        // we have to go by virtual item so if the virtual item is here we have to look at its inputs
        if (!(item is EVirtualItem) && item.Tag is EVirtualItem)
        {
          LogTrace.WriteInfo("18121204 - " + (item.Tag as EVirtualItem).UserFriendlyName);

          // A destination in Fail state gets no value this round; its owner is still reported, and
          // CheckStatus runs so the next change can write again.
          if ((item.Tag as EVirtualItem).DestinationItem != null && (item.Tag as EVirtualItem).DestinationItem.BState == EItem.BaseState.Fail)
          {
            vitems.Add((item.Tag as EVirtualItem));
            (item.Tag as EVirtualItem).CheckStatus(); // Bring back to good here
            continue; // we need to return before distribute 
          }

          
          if ((item.Tag as EVirtualItem).bBridgewithoutCalculator)
          {
            // Only a change of the first input is bridged. Changes of other inputs of a bridge
            // item write nothing but still add the owner to the reported list.
            if ((item.Tag as EVirtualItem).InputItems[0] == item)
            {
              if (!((item.Tag as EVirtualItem).DestinationItem is TrendItem))
              { // we have to put it into a collection so we can batch it.

                // The input's raw value is the default. It is converted only when both values are
                // non-null and of different runtime types, and it falls back to the raw value if
                // conversion throws.
                var value = ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value;

                LogTrace.WriteInfo("18121201 - " + (item.Tag as EVirtualItem).UserFriendlyName);

                (item.Tag as EVirtualItem).CheckStatus(); // Sets item to asynchronous if needed 

                // Take out the convertion part just a type conversion check    
                if (((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value == null
                  || (item.Tag as EVirtualItem).DestinationItem.Properties.Value == null)
                {// do nothing
                }
                else if (
                ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value.GetType()
                 !=
                 (item.Tag as EVirtualItem).DestinationItem.Properties.Value.GetType())
                {
                  // Conversion is driven by the destination's data type name and the input's value
                  // as a string.
                  try
                  {
                    value = CommonInterfaces.Interfaces.ConvertValueToType(
                      (item.Tag as EVirtualItem).DestinationItem.Properties.DataType.Name,
                      ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.GetValueAsString(),
                      value);
                  }
                  catch (Exception ex)
                  {
                    value = ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value;
                  }
                }

                var subscription = (item.Tag as EVirtualItem).DestinationItem.Subscription;
                ItemContainer ic = null;
                // An archiving item queues each sample and sends the whole queue, which is cleared
                // only after a write whose result quality is Good. After three failed writes and
                // one good one, the fourth write carries four values.
                if (
                      !(item.Tag as EVirtualItem).Archiving) // if it is an alamr and events copy then look for changes added to the buffered values by the monitoring thread
                {
                  ic = new ItemContainer((item.Tag as EVirtualItem).DestinationItem, value, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.GetQuality(), ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.SourceTimestamp);
                }
                else
                {

                  (item.Tag as EVirtualItem).BufferedValues.Enqueue(new ItemVQT(((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.Value, ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.GetQuality(), ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.SourceTimestamp));

                  // The container carries the buffered list, while quality and timestamp come from
                  // the newest input value.
                  ic = new ItemContainer((item.Tag as EVirtualItem).DestinationItem, (item.Tag as EVirtualItem).BufferedValues.Cast<ItemVQT>().ToList(), ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.GetQuality(), ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties.SourceTimestamp);
                }

                // This collection dictionary is here so we can the group each destination server
                // to send them all (already confirmed successful or not)
                if (Calctoservers.ContainsKey((item.Tag as EVirtualItem).DestinationItem.Server))
                  Calctoservers[(item.Tag as EVirtualItem).DestinationItem.Server].Add(ic);
                else
                  Calctoservers.Add((item.Tag as EVirtualItem).DestinationItem.Server, new List<ItemContainer>() { ic });
              }
              else
                (item.Tag as EVirtualItem).DestinationItem.Properties = ((item.Tag as EVirtualItem).InputItems[0] as EItem).Properties;
              // Only trend supported so far                
            }
          }
          else
          {
            (item.Tag as EVirtualItem).CalculateNew(ChangedItems);
          }
          // Calculated items reach here once for each changed input, so a virtual item with two
          // changed inputs recalculates twice and is listed twice.
          vitems.Add((item.Tag as EVirtualItem));

        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("15010901 This should not happen since we do not put the virtual item on the subscription anymore. This items name: " + item.UserFriendlyName);
          // there might be a situation when the item is disabled and they want to read it.
        }
      }

      // One write per destination server.
      foreach (KeyValuePair<EServer, List<ItemContainer>> server in Calctoservers)
      {
        LogTrace.WriteInfo("21062121 - " + server.Value.Count.ToString());

        server.Key.WriteItems(server.Value);
        foreach (ItemContainer item in server.Value)
        {
          // Quality is read from the destination item after the write, and only Good clears an
          // archiving buffer.
          if (item.Item.Properties.GetQualityDescription() == ItemProperties.QualityDescription.Good)
          {
            if ((item.Item.Tag as EVirtualItem).Archiving)
            {
              (item.Item.Tag as EVirtualItem).BufferedValues.Clear();
              (item.Item.Tag as EVirtualItem).BridgeWithoutCalculate();
            }
          }
        }
      }

      // This populates the UI with new values, maybe this should only be if the subscription is not enabled.
      // if enabled this will dupliate updates in the UI.
      InputItemsDataChanged?.Invoke(this, ChangedItems);

      // Raised after InputItemsDataChanged, so listeners see the raw input change before the
      // owning virtual items.
      InnerDataChange(this, vitems);
    }
    /// <summary>
    /// Handles change events from the destination inner subscriptions. When the changed item is its
    /// owner's destination, the owner runs its bridge update; every changed item with a virtual
    /// owner adds that owner to the DataChanged list.
    /// </summary>
    internal void DestinationDataChanged(object sender, List<EItem> ChangedItems)
    {
      List<EItem> vitems = new List<EItem>();
      LogTrace.WriteInfo("18121210 - " + ChangedItems.Count().ToString());
      foreach (EItem item in ChangedItems)
      {
        if (!(item is EVirtualItem) && item.Tag is EVirtualItem)
        {
          LogTrace.WriteInfo("18121202 - " + (item.Tag as EVirtualItem).UserFriendlyName);

          if ((item.Tag as EVirtualItem).DestinationItem == item)
            (item.Tag as EVirtualItem).BridgeDestinationUpdate();

          // recreate the vitem list, but only the ones that are updated completely. 
          // there is a special condition here when the destination item is the same as the input
          // since we might operate on it like csv file from the source being added to it.

          vitems.Add((item.Tag as EVirtualItem));
        }
        else if (item is EVirtualItem)
        {
          LogTrace.WriteError("15010901 This should not happen since we do not put the virtual item on the subscription anymore. This items name: " + item.UserFriendlyName);
          // there might be a situation when the item is disabled and they want to read it.
        }
      }
      InnerDataChange(this, vitems);

    }

    /// <summary>
    /// Timer for CalculationWithTimer items; each run re-arms it once it has finished.
    /// </summary>
    [NonSerialized]
    private Timer ThreadSync;
    /// <summary>
    /// Checked at the end of each poll run; StopSyncReadThread clears it so the timer is not
    /// re-armed.
    /// </summary>
    bool bSyncPoll = false;
    /// <summary>
    /// Recalculates every CalculationWithTimer item, raises DataChanged with all items, and logs
    /// when a pass takes longer than UpdateRate. The next run is scheduled only after this one
    /// finishes, so runs do not overlap. Thread interrupt and abort end the run without re-arming;
    /// other exceptions are logged and the timer is re-armed.
    /// </summary>
    private void SynchronousPollThread(object unusedObject)
    {
      try
      {
        DateTime start = DateTime.Now;
        foreach (EVirtualItem item in Items.Where(t => t is EVirtualItem).ToList())
        {
          if (item.ItemType == EVirtualItem.ExpressionType.CalculationWithTimer)
          {
            object value = item.Calculate(item.InputItems, true);
          }
        }

        InnerDataChange(this, Items.ToList());
        TimeSpan sub = DateTime.Now - start;

        //this is a special qualifier for this subscription becuase this is calculation for just pass through. 
        if (sub.TotalMilliseconds > UpdateRate)
        {
          LogTrace.WriteInfo("16051901 - There is a problem with the virtual subscription. The time took to calculate was longer than the requested update rate. Time took in milliseconds: " + sub.TotalMilliseconds.ToString() + ". The current update rate: " + UpdateRate.ToString() + ". Name: " + Name + ". Item count: " + Items.Count().ToString());
        }
      }
      catch (ThreadInterruptedException)
      {
        return;
      }
      catch (ThreadAbortException)
      {
        return;
      }

      catch (Exception ex)
      {
        LogTrace.WriteError("READ ERROR IN SYSTEM IO. Exception: " + ex.ToString());
      }

      // A one-shot re-arm after UpdateRate ms, so time spent calculating adds to the gap between
      // runs.
      if (bSyncPoll)
        ThreadSync?.Change(_UpdateRate, Timeout.Infinite);
    }

    /// <summary>
    /// Replaces ThreadSync with a new timer and sets the poll flag; errors are logged rather than
    /// thrown.
    /// </summary>
    public void StartSyncReadThread()
    {
      // Exception caught here.
      try
      {
        bSyncPoll = true;
        // Created with a period, then switched straight to a one-shot that fires after UpdateRate;
        // SynchronousPollThread re-arms it from then on.
        ThreadSync = new Timer(SynchronousPollThread, null, 0L, (long)_UpdateRate);

        ThreadSync?.Change(_UpdateRate, Timeout.Infinite);
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("131101201301 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
      }

    }
    /// <summary>
    /// Only clears the poll flag; the timer object stays in ThreadSync.
    /// </summary>
    public void StopSyncReadThread()
    {
      try
      {
        // The poll ends after the run in progress, which checks this flag before re-arming.
        bSyncPoll = false;
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17041901 - Caught and error trying to kill the synch thread. Exception: " + ex.Message);
      }

    }

    /// <summary>
    /// The field: target keeps event handlers out of serialization.
    /// </summary>
    [field: NonSerialized]
    public event DataChange DataChanged;
    [field: NonSerialized]
    public event DataChange InputItemsDataChanged;
    public String Name { get; set; }
    public Boolean Enabled { get; set; }
    /// <summary>
    /// Shared by the whole subscription. AddItems can turn it off; EnableItems and InputDataChanged
    /// test it, and EnableItems turns it back on.
    /// </summary>
    bool EnableOnAdd { get; set; }
    public Object Clienthandle { get; set; }
    public String Alias { get; set; }
    public EServer Server { get; set; }
    public SafeList<EItem> Items { get; set; }
    /// <summary>
    /// Milliseconds.
    /// </summary>
    public Int32 UpdateRate
    {
      get { return _UpdateRate; }
      set { _UpdateRate = value; }
    }
    /// <summary>
    /// Milliseconds; this is the averaging period and the step GetCorrectTime adds to _LastTime.
    /// </summary>
    public Int32 CalculateRate
    {
      get { return _CalculateRate; }
      set { _CalculateRate = value; }
    }
    /// <summary>
    /// Public field; AddItems sets it when it starts the aggregate timers.
    /// </summary>
    public Boolean bAggregate = false;
    /// <summary>
    /// End of the last averaging interval. WaitToStart sets it and GetCorrectTime advances it.
    /// </summary>
    DateTime _LastTime = new DateTime();
    private Int32 _UpdateRate = 0;
    private Int32 _CalculateRate = 0;
    //Since this is a virtual server and calculation is coming from other sources
    // when we remove the item. We have to remove the references.
    public bool RemoveItems(List<EItem> itemsToRemove)
    {
      // The items are disabled first, which also detaches them from the sync-poll timer. If
      // EnableOnAdd is false, this call only resets the flag and the items are not disabled.
      EnableItems(itemsToRemove, false);

      // Items that are not members are ignored, and repeats in the request are dropped.
      itemsToRemove = Items.Cast<EItem>().Intersect(itemsToRemove).ToList();

      foreach (EVirtualItem item in itemsToRemove.Where(t => t is EVirtualItem))
      {
        foreach (EItem inputitem in item.InputItems.Where(t => t is EItem))
        {
          // A failure on one input is logged and the loop moves on to the rest.
          try
          {
            if (inputitem.Subscription != null && inputitem.Server.Subscriptions.ContainsKey(inputitem.Subscription.Name))
              inputitem.Subscription.RemoveItems(new List<EItem> { inputitem });

            inputitem.Server.ActiveItems.Remove(inputitem);
          }
          catch (Exception ex)
          {
            LogTrace.WriteError("14111401 - Caught an error trying to unsubscribe an input(" + inputitem.UserFriendlyName + ") for the virtual item: " + item.UserFriendlyName);
          }
        }

        // The destination is removed only while its subscription is still registered on its
        // server.
        if (item.DestinationItem != null && item.DestinationItem.Subscription != null && item.DestinationItem.Server.Subscriptions.ContainsKey(item.DestinationItem.Subscription.Name))
        {
          item.DestinationItem.Subscription.RemoveItems(new List<EItem> { item.DestinationItem });
          item.DestinationItem.Server.ActiveItems.Remove(item.DestinationItem);
        }
      }

      // Each member is cleared from this subscription and from the server's active and item lists,
      // and its bridge status is set to fully disconnected.
      foreach (EItem item in itemsToRemove)
      {
        item.Active = false;
        item.Enabled = false;
        item.Subscription = null;

        Items.Remove(item);
        Server.ActiveItems.Remove(item);
        // At this point are we done with the item from the server?
        Server.Items.Remove(item.GetItemIdentifier());
        (item as EVirtualItem).BridgeStatus = EVirtualItem.eBridgeStatus.BadBad;
        (item as EVirtualItem).BridgeState = EVirtualItem.eBridgeState.BothDisconnected;


      }

      // An emptied subscription deregisters itself from its server.
      if (Items.Count() == 0)
      {
        Server.RemoveSubscription(this);
      }
      return true;
    }

    /// <summary>
    /// Always throws; values reach destination servers through WriteItems on those servers.
    /// </summary>
    public bool Write(List<ItemContainer> ItemValues)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The sender argument is ignored, and this subscription is always reported as the source.
    /// </summary>
    public void InnerDataChange(object sender, List<EItem> ChangedItems)
    {
      if (DataChanged != null)
        DataChanged(this, ChangedItems);
    }

    /// <summary>
    /// Wraps the single item in a list for DataChanged.
    /// </summary>
    public void TrendChanged(object sender, EItem ChangedItem)
    {
      if (DataChanged != null)
        DataChanged(this, new List<EItem>() { ChangedItem });


    }

    /// <summary>
    /// Runs on the sampling timer. Every item is cast to EVirtualItem, and the current value of its
    /// first input is added to _RawValues under the same lock PushData uses, unless the value reads
    /// as an empty string. The timer is then re-armed so runs stay on the UpdateRate grid.
    /// </summary>
    private void SampleData(object oResource)
    {
      DateTime starttime = DateTime.Now;
      foreach (EVirtualItem item in Items)
      {
        // here we need to add the value to the store.
        lock (item._RawValues)
        {
          if ((item.InputItems[0] as EItem).Properties.GetValueAsString() != "")
            item._RawValues.Add((item.InputItems[0] as EItem).Properties.Value);
        }
      }


      TimeSpan duration = DateTime.Now - starttime;
      // Delay to the next slot. Whole periods are added until it is not negative, so overrun slots
      // are skipped: UpdateRate 1000 with a 2300 ms run gives -1300, then -300, then 700.
      int iWaitTime = (int)(_UpdateRate - duration.TotalMilliseconds);
      bool calcover = false;
      do
      {
        if (iWaitTime < 0)
        {
          calcover = true;
          iWaitTime = iWaitTime + _UpdateRate;
        }
        else calcover = false;
      } while (calcover);
      _SampleThread?.Change(iWaitTime, Timeout.Infinite);
    }

    /// <summary>
    /// Runs on the averaging timer: PushData does the work, then the timer is re-armed on the
    /// CalculateRate grid in the same way as SampleData.
    /// </summary>
    private void UpdateData(object oResource)
    {
      DateTime starttime = DateTime.Now;
      PushData(oResource);

      TimeSpan duration = DateTime.Now - starttime;

      int iWaitTime = 0;
      // CalculateRate 60000 and a 500 ms push give 59500. A rate of 0 cannot lift a negative
      // delay, so it must be positive.
      iWaitTime = (int)(_CalculateRate - duration.TotalMilliseconds);
      bool calcover = false;
      do
      {
        if (iWaitTime < 0)
        {
          calcover = true;
          iWaitTime = iWaitTime + _CalculateRate;
        }
        else calcover = false;
      } while (calcover);

      _UpdateThread?.Change(iWaitTime, Timeout.Infinite);
    }
    // need to know when it is done, before we start the start of the next.

    private void PushData(object oResource)
    {
      //we dont need to pass this in because we already have a correct time for writing into.
      DateTime _time = GetCorrectTime();
      // _time is _LastTime plus CalculateRate, and _starttime is _time minus UpdateRate. With
      // _LastTime 10:00:00, CalculateRate 60000 and UpdateRate 1000, _time is 10:01:00 and
      // _starttime is 10:00:59.
      DateTime _starttime = GetPreviousCorrectTime(_time);

      // Each item averages a snapshot of its raw samples into its own Properties, and then the
      // destinations are written. _starttime is used only when there are no samples; otherwise the
      // interval start is the item's previous SourceTimestamp.
      foreach (EVirtualItem item in Items)
      {
        List<object> safelist;
        // Every averaged value this pass produces gets this quality.
        uint quality = 192;//good
        // The snapshot is taken under the lock, so SampleData can keep adding while the average is
        // computed.
        lock (item._RawValues)
        {
          safelist = item._RawValues.ToList();

        }
        // With no samples, the item gets Bad quality, an empty-string value and the new timestamp,
        // and that is still written to the destination below.
        if (safelist.Count == 0)
        {// here we might want to write bad to the tag
          ItemProperties newItemProperties = item.Properties;

          if (newItemProperties.GetQuality() != Opc.Ua.StatusCodes.Bad)
            newItemProperties.SetQuality(Opc.Ua.StatusCodes.Bad);

          newItemProperties.SourceTimestamp = _time;
          item._timeIntervalStart = _starttime;
          newItemProperties.Value = "";
          item.SetProperties(newItemProperties);
        }
        else
        {
          // Only Average changes the value; the other aggregate kinds leave the previous value,
          // which is still written below.
          switch (item.Aggregate)
          {
            case DAggregate.Value:
              break;
            case DAggregate.Average:
              try
              {
                // The type of the first sample picks the branch. A sample of another type makes
                // Cast throw, and the catch below sets Bad quality with the text "null".
                if (safelist[0] == null)
                {
                  Debugging.LogTrace.WriteWarning("17050101 - The value was null for item " + item.UserFriendlyName);
                  ItemProperties newItemProperties2 = item.Properties;

                  if (newItemProperties2.GetQuality() != Opc.Ua.StatusCodes.Bad)
                    newItemProperties2.SetQuality(Opc.Ua.StatusCodes.Bad);

                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  newItemProperties2.Value = "";
                  item.SetProperties(newItemProperties2);
                }
                else if (safelist[0].GetType() == typeof(Int32))
                {
                  List<Int32> intsafelist = safelist.Cast<Int32>().ToList();
                  ItemProperties newItemProperties2 = item.Properties;
                  // Average of ints is a double: samples 1 and 2 give 1.5.
                  newItemProperties2.Value = intsafelist.Cast<int>().Average();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);
                }
                else if (safelist[0].GetType() == typeof(short))
                {
                  List<short> shortsafelist = safelist.Cast<short>().ToList();

                  ItemProperties newItemProperties2 = item.Properties;
                  // The running sum is kept as an int, so it does not wrap past 32767. Three
                  // samples of 20000 sum to 60000 and average to 20000.
                  int totalvalue = shortsafelist.Aggregate(0, (a, c) => a + c);
                  newItemProperties2.Value = (float)totalvalue / shortsafelist.Count();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);

                }
                else if (safelist[0].GetType() == typeof(double))
                {
                  List<Double> doublesafelist = safelist.Cast<Double>().ToList();
                  ItemProperties newItemProperties2 = item.Properties;
                  // A double average stays a double.
                  newItemProperties2.Value = doublesafelist.Cast<double>().Average();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);
                }
                else if (safelist[0].GetType() == typeof(float))
                {
                  List<float> floatsafelist = safelist.Cast<float>().ToList();
                  ItemProperties newItemProperties2 = item.Properties;
                  // Average of floats returns a float.
                  newItemProperties2.Value = floatsafelist.Cast<float>().Average();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);
                }
                else if (safelist[0].GetType() == typeof(long))
                {
                  List<long> longsafelist = safelist.Cast<long>().ToList();
                  ItemProperties newItemProperties2 = item.Properties;
                  // Average of longs returns a double.
                  newItemProperties2.Value = longsafelist.Cast<long>().Average();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);
                }
                else if (safelist[0].GetType() == typeof(uint))
                {
                  List<uint> uintsafelist = safelist.Cast<uint>().ToList();

                  ItemProperties newItemProperties2 = item.Properties;
                  // The sum stays a uint and wraps past 4294967295 before the division. The
                  // result is a float.
                  uint totalvalue = uintsafelist.Aggregate((a, c) => (uint)(a + c));
                  newItemProperties2.Value = (float)totalvalue / uintsafelist.Count();

                  if (newItemProperties2.GetQuality() != quality)
                    newItemProperties2.SetQuality(quality);
                  item._timeIntervalStart = newItemProperties2.SourceTimestamp;
                  newItemProperties2.SourceTimestamp = _time;
                  item.SetProperties(newItemProperties2);
                }
                else
                {
                  // Unhandled types are only logged; the item keeps its old value and timestamp,
                  // and its samples are still trimmed below.
                  Debugging.LogTrace.WriteError("17050103 - The data type was not found for item " + item.UserFriendlyName + safelist[0].GetType().ToString());
                }
              }
              catch (Exception ex)
              {
                LogTrace.WriteError("17050102 - There was an exception when trying to update the data for " + item.UserFriendlyName + ". The exception is: " + ex.Message);
                ItemProperties newItemProperties3 = item.Properties;

                if (newItemProperties3.GetQuality() != Opc.Ua.StatusCodes.Bad)
                  newItemProperties3.SetQuality(Opc.Ua.StatusCodes.Bad);

                item._timeIntervalStart = newItemProperties3.SourceTimestamp;
                // The text "null" differs from the empty string used by the no-sample and
                // null-value paths.
                newItemProperties3.Value = "null";
                newItemProperties3.SourceTimestamp = _time;
                item.SetProperties(newItemProperties3);
              }
              break;
            case DAggregate.Maximum:
              break;
            case DAggregate.Minimum:
              break;
            case DAggregate.Samples:
              break;
            case DAggregate.StandardDeviation:
              break;
            default:
              break;
          }
          // The newest sample is carried into the next interval. Samples 4, 6 and 8 average to 6
          // and leave [8], and a next interval adding 10 averages 8 and 10 to 9.
          if (item._RawValues.Count() > 1)
          {
            lock (item._RawValues)
            {
              // A new list replaces the old one inside the lock, which is on the old list object.
              item._RawValues = new SafeList<object>
              {
                // removing the last on from the list since we use it for the calculation time again
                item._RawValues[item._RawValues.Count() - 1]
              };
            }
          }
        }

      }


      //Create the ItemContainer with each virtual item.
      Dictionary<EServer, List<ItemContainer>> Calctoservers = new Dictionary<EServer, List<ItemContainer>>();
      // Destinations are written only when both the destination and its subscription are set;
      // trend destinations get the item's Properties assigned instead.
      foreach (EItem item in Items)
      {
        if (item as EVirtualItem != null && (item as EVirtualItem).DestinationItem != null && (item as EVirtualItem).DestinationItem.Subscription != null)
        {
          // Only trrend right now
          if (!((item as EVirtualItem).DestinationItem is TrendItem))
          {
            if (Calctoservers.ContainsKey((item as EVirtualItem).DestinationItem.Server))
            {
              Calctoservers[(item as EVirtualItem).DestinationItem.Server].Add(
                new ItemContainer((item as EVirtualItem).DestinationItem,
                (item).Properties.Value,
                (item).Properties.GetQuality(),
                (item).Properties.SourceTimestamp));
            }
            else
            {
              Calctoservers.Add((item as EVirtualItem).DestinationItem.Server,
                new List<ItemContainer>() { new ItemContainer((item as EVirtualItem).DestinationItem,
                (item).Properties.Value,
                (item).Properties.GetQuality(),
                (item).Properties.SourceTimestamp) });
            }
          }
          else
            ((item as EVirtualItem).DestinationItem).Properties = item.Properties;


          
        }
      }


      // One write per destination server.
      foreach (KeyValuePair<EServer, List<ItemContainer>> server in Calctoservers)
      {
        server.Key.WriteItems(server.Value);
      }


      // Reported after the writes, with every item in the subscription.
      InnerDataChange(this, Items.ToList());
    }

    //needs to know the current time and the last time
    private DateTime GetPreviousCorrectTime(DateTime _time)
    {
      // Returns _time minus UpdateRate. If AddSeconds throws because the result is out of the
      // DateTime range, the error is logged and default(DateTime) is returned.
      DateTime s = new DateTime();
      // this can be a better method
      double dtime = (_UpdateRate) / 1000.0;
      try
      {
        s = _time.AddSeconds(-dtime);
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17051001 - There was an error trying to set the correct time for the calculation input. Exception: " + ex.Message);
      }
      return s;
    }
    //needs to know the current time and the last time
    private DateTime GetCorrectTime()
    {
      // Each call advances _LastTime by CalculateRate and returns it, so timestamps follow the
      // grid set by WaitToStart and not the wall clock; a late push still stamps its expected
      // slot. Each call moves the grid one step. On an AddSeconds error it returns
      // default(DateTime) and leaves _LastTime unchanged.
      DateTime newL = new DateTime();
      // this can be a better method
      double dtime = (_CalculateRate) / 1000.0;
      bool buntilfound = true;

      try
      {
        // The new time is stored before it is returned, so the next push starts from it.
        newL = _LastTime.AddSeconds(dtime);
        _LastTime = newL;
      }
      catch (Exception ex)
      {
        LogTrace.WriteError("17051001 - There was an error trying to set the correct time for the calculation input. Exception: " + ex.Message);
      }
      return newL;
    }
  }
}
