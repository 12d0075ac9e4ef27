/*
 * Wraps an OPC DA subscription that holds a set of EItem objects. It adds, reads, writes, enables
 * and removes those items, and reports value changes through DataChanged. Diagnostic items are
 * handled locally and never go to the server. OpcXmlItem instances go through the OPC calls with
 * the item itself as ClientHandle, so each result maps back to its item. Write can route through
 * VerifiedWrite, which writes, waits, reads the values back and compares them. In synchronous
 * server state a one-shot timer polls the items and re-arms itself after each pass; otherwise
 * OnDataChanged takes values pushed by the server.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Opc;
using Debugging;
using Opc.Da;
using OpcXml.Da;
using Exception = System.Exception;
using System.Threading;

#endregion

namespace Resources {
  /// <summary>
  /// Fields marked NonSerialized come back empty after deserialization. The lock is rebuilt by
  /// RestoreSubscriptionLock, and the poll timer stays null until StartSyncReadThread runs again.
  /// </summary>
  [System.Serializable]
  public class OPCXmlSubscription : ISubscription {
    /// <summary>
    /// Serializes AddItems and EnableItems against each other; other members do not take it.
    /// </summary>
    [System.NonSerialized] private object m_subscriptionlock = new object();

    /// <summary>
    /// Runs after deserialization; without it the lock field would be null and
    /// lock(m_subscriptionlock) would throw ArgumentNullException.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    private void RestoreSubscriptionLock(System.Runtime.Serialization.StreamingContext context) {
      m_subscriptionlock = new object();
    }

    /// <summary>
    /// One-shot timer that drives SynchronousPollThread; it is created with period Infinite and
    /// re-armed with Change after each poll, so polls never overlap.
    /// </summary>
    [System.NonSerialized] private Timer m_synctimer;
    /// <summary>
    /// Set by VerifiedWrite around its inner call to Write, so that call takes the plain write path
    /// instead of re-entering verification.
    /// </summary>
    private bool btemp = false;

    /// <summary>
    /// Passing null items leaves Items as an empty list.
    /// </summary>
    public OPCXmlSubscription(EServer server, Opc.Da.Subscription sub, string name, int updaterate)
      : this(server, sub, name, updaterate, null) {}

    public OPCXmlSubscription(EServer server, Opc.Da.Subscription sub, string name, int updaterate,
                              List<EItem> items) {
      // Enabled mirrors the OPC subscription's Active flag only when a subscription is supplied;
      // otherwise it stays false.
      OpcSubscription = sub;
      if (sub != null) {
        Enabled = sub.Active;
      }
      Server = server;
      UpdateRate = updaterate;
      Name = name;
      // The caller's items are added one by one to a new SafeList, so later changes to the
      // caller's list are not seen here.
      Items = new InterProcess.SafeList<EItem>();
      if (items != null) {
        foreach (EItem item in items) {
          Items.Add(item);
        }
      } else {
        Items = new InterProcess.SafeList<EItem>();
      }
    }

    /// <summary>
    /// The field target keeps the compiler-generated delegate field out of serialization, so
    /// handlers must subscribe again after deserialization.
    /// </summary>
    [field: System.NonSerialized]
    public event DataChange DataChanged;

    public Opc.Da.Subscription OpcSubscription { get; set; }
    public string Alias { get; set; }
    public object Clienthandle { get; set; }
    public int UpdateRate { get; set; }
    public InterProcess.SafeList<EItem> Items { get; set; }
    public EServer Server { get; set; }
    public string Name { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    /// Maps BrowsePath to item so the synchronous poll can resolve results whose ClientHandle is a
    /// string; the first item registered for a path is kept.
    /// </summary>
    private Dictionary<string, OpcXmlItem> ItemLookUp { get; set; } = new Dictionary<string, OpcXmlItem>();

    /// <summary>
    /// Returns true if at least one server write result succeeded; diagnostic writes never count.
    /// Example: one diagnostic and two OPC containers give iValues of length 2, and one success
    /// plus one failure returns true.
    /// </summary>
    public bool Write(List<ItemContainer> ItemValues) {
      bool results = false;
      // Verification is used only when the server asks for it and the call is not already inside
      // VerifiedWrite.
      if (Server.VerifyOnWrite && !btemp) {
        return VerifiedWrite(ItemValues);
      } else {
        ItemValueList[] values = new ItemValueList[ItemValues.Count];
        foreach (ItemContainer v in ItemValues.Where(o=>o.Item is DiagnosticItem)) {
          (v.Item as DiagnosticItem).Write(v.Value);
        }

        //Check for the purely diagnostic items first, update them and then remove them from the service call
        Opc.Da.ItemValue[] iValues = new Opc.Da.ItemValue[ItemValues.Where(p => p.Item is OpcXmlItem).Count()];
        // y indexes iValues separately from ItemValues, because diagnostic entries in ItemValues
        // are skipped.
        int y = 0;
        foreach (ItemContainer v in ItemValues.Where(o=>o.Item is OpcXmlItem)) {
          iValues[y] = new Opc.Da.ItemValue((Opc.ItemIdentifier)(v.Item as OpcXmlItem).Handle);
          iValues[y].Value = v.Value;
          iValues[y].ClientHandle = v;
          y++;
        }
        try {
          // While disconnected, no call is made, false is returned and no item is touched.
          if (Server.Connected) {
            var iResults = OpcSubscription.Write(iValues);
            foreach (IdentifiedResult result in iResults) {
              // If a result carries a handle that is not in ItemValues, First throws; the catch
              // below logs it and keeps the successes counted so far.
              ItemContainer ivalue = ItemValues.First(iv => iv == result.ClientHandle);
              if (!result.ResultID.Succeeded()) {
                // On failure the exception is recorded, the server's diagnostic text goes into the
                // newest ResourceInfo entry, and the code is saved in Properties.ResultID, which
                // VerifiedWrite filters on.
                ivalue.Item.CheckException(new ResultIDException(result.ResultID));
                if (!string.IsNullOrEmpty(result.DiagnosticInfo))
                  ivalue.Item.ResourceInfo.Peek().Description = result.DiagnosticInfo;
                ivalue.Item.Properties.ResultID = result.ResultID.Code;
              } else {
                results = true;
              }
            }
          }
        } catch (Exception e) {
          // Exceptions are only logged; the return value reflects whatever results were processed
          // before the exception.
          LogTrace.WriteInfo("19012201 - There was a failure writing. Exception: " + e.Message);
        }
        return results;
      }
    }

    /// <summary>
    /// Writes, sleeps, reads back the items whose ResultID is 0, and compares them. Returns true if
    /// at least one read-back matches the written value.
    /// </summary>
    public bool VerifiedWrite(List<ItemContainer> ItemValues) {
      List<EItem> readresults;
      bool results = false;
      btemp = true;
      try {
      bool writeresults = Write(ItemValues);

      // Items whose write failed were given their result code by Write, so only items still
      // holding 0 are verified.
      List<EItem> ReadList =
        ItemValues.Select(i => i.Item).Where(e => e.Properties.ResultID == 0).ToList();

      // When no item qualifies, false is returned without sleeping, even if the write call itself
      // succeeded.
      if (ReadList.Count==0) {
        btemp = false;
        return results;
      }

      // Blocks the calling thread; for example, a VerifyWriteTime of 3 sleeps 3000 ms.
      Thread.Sleep((int)Server.VerifyWriteTime*1000); //Given time in seconds to int milliseconds
      // ReadItems returns the same item objects with their properties updated in place, so each
      // readresults[i] can be matched to its container by reference on the next lines.
      readresults = ReadItems(ReadList);
      for (int i = 0; i < readresults.Count; i++){
        // Items whose read-back failed are skipped; they are neither counted as verified nor
        // marked failed.
        if (readresults[i].Properties.ResultID != 0)
          continue;
        ItemContainer iv = ItemValues.First(ii => ii.Item == readresults[i]);

        //It wrote correctly, so the next comparison must be successful.
        if (readresults[i].Properties.Value.ToString() != iv.Value.ToString()) {
          // On a mismatch, earlier resource info is cleared and E_FAIL is recorded with both
          // values in the message.
          iv.Item.ResourceInfo.Clear();
          iv.Item.Properties.ResultID = ResultID.E_FAIL.Code;
          iv.Item.CheckException(new ResultIDException(ResultID.E_FAIL,
            "Verification failed: The OPC server accepted OPC Expert's write request," +
            "but OPC Expert could not independently verify the value in the OPC server. OPC Expert wrote the value of \"" +
            iv.Value.ToString() + "\".  OPC Expert read back the value of \"" +
            readresults[i].Properties.Value.ToString() + "\"."));
        } else {
          results = true;
        }
      }
      btemp = false;
      return results;
      } finally {
        btemp = false;
      }
    }

    /// <summary>
    /// Diagnostic items are attached locally, and a list made only of them returns true with no
    /// server call. OPC items are sent inactive with the item as ClientHandle; EnableItems
    /// activates them later. Returns true if any OPC item was added.
    /// </summary>
    public bool AddItems(List<EItem> items) {
      lock (m_subscriptionlock) {
        bool results = false;
        bool add_to_failed = false;
        if (items.Exists(i => i is DiagnosticItem)) {
          foreach (EItem item in items.Where(i => i is DiagnosticItem)) {
            Items.Add(item);
            (item as DiagnosticItem).Subscription = this;
            (item as DiagnosticItem).Active = true;
            //If the item does not have any results since the diagnostic item will not be filled in the readitem singular method
            if (item.Properties.Value == null) (item as DiagnosticItem).ResetValue();
          }
          if (items.All(i => i is DiagnosticItem)) {
            return true;
          }
        }

        List<EItem> iitems = items.Where(i => i is OpcXmlItem).ToList();

        foreach (var item in items) {
          OpcXmlItem opcItem = item as OpcXmlItem;
          if (opcItem != null) {
            // Lookup entries are registered before the server call, so they exist even for items
            // that then fail to add.
            if (!ItemLookUp.ContainsKey(opcItem.BrowsePath)) {
              ItemLookUp[opcItem.BrowsePath] = opcItem;
            }
          }
        }

        Opc.Da.Item[] iitemArray = new Opc.Da.Item[iitems.Count];
        for (int i = 0; i < iitems.Count; i++) {
          // Items are added with Active false and ActiveSpecified true, so the server keeps them
          // inactive until EnableItems changes them.
          iitemArray[i] = new Opc.Da.Item
          {
            ItemName = iitems[i].BrowsePath,
            ItemPath = "",
            ClientHandle = iitems[i],
            Active = false,
            ActiveSpecified = true
          };
        }
        bool bRetryAdd = true;
        List<EItem> failedadditems = new List<EItem>();
        // Optional pause of iSubscriptionWaitTime milliseconds before the add request.
        if(Server.bServerUpSubscription) {
          Thread.Sleep(Server.iSubscriptionWaitTime);
        }
        do {
          try {
            bRetryAdd = false;

            LogTrace.WriteInfo("17060610 - Adding " + iitemArray.Count().ToString() + " items.");
            Opc.Da.ItemResult[] iResult = OpcSubscription.AddItems(iitemArray);
            LogTrace.WriteInfo("17060611 - Done adding " + iitemArray.Count().ToString() + " items.");

            // The loop relies on result i belonging to iitems[i], because iitemArray was built in
            // that order.
            for (int i = 0; i < iResult.Length; i++) {
              // A rejected item is marked failed and inactive, and the code, the last Win32 error
              // and the server's text for the code are logged.
              if (iResult[i].ResultID != ResultID.S_OK) {
                iitems[i].State = EItem.ItemState.Fail;
                iitems[i].BState = Resource.BaseState.Fail;
                iitems[i].Active = false;

                LogTrace.WriteError("AddItems failed for item: " + iitems[i].BrowsePath);
                LogTrace.WriteError("Error code returned from additems call: " + iResult[i].ResultID.ToString());
                LogTrace.WriteError("ResultID.Code (Hex) returned from additems call: 0x" + ((uint)iResult[i].ResultID.Code).ToString("X"));
                LogTrace.WriteError("Last win32 error code returned from additems call: " + ((uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error()));

                //Try to get a text error string directly from the server
                try {
                  // Asks the server for readable text for the code; a failure here is only logged
                  // and does not stop the loop.
                  string errorText = (Server.Pointer as Opc.Da.Server).GetErrorText((Server.Pointer as Opc.Da.Server).Locale, iResult[i].ResultID);
                  LogTrace.WriteError("Error text returned from OPC server: " + errorText);
                }
                catch (Exception ex) {
                  LogTrace.WriteError("An error occurred retrieving the error string for the resultID: " + iResult[i].ResultID.ToString());
                  LogTrace.WriteError("An error occurred retrieving the error string for the resultID: " + ex.ToString());
                }


                ResultIDException rex = new ResultIDException(iResult[i].ResultID,
                  "Error adding item to subscription");
                iitems[i].CheckException(rex);
                bRetryAdd = true;
                // With bReconnectFailtoAdd set, a failed item is still kept in Items and the
                // server is switched to Reconnecting after the loop.
                if (Server.bReconnectFailtoAdd) {
                  Items.Add(iitems[i]);
                  add_to_failed = true;
                }
              } else {
                //If the add was successful, then the results are the subscription handle
                (iitems[i] as OpcXmlItem).Handle = iResult[i];
                iitems[i].Subscription = this;
                iitems[i].Active = true;
                results = true;

                // The item state follows the server mode; any other server state leaves the item
                // state as it was.
                if (Server.State == EServer.ServerState.Asynchronous) {
                  iitems[i].State = EItem.ItemState.Asynchronous;
                }
                if (Server.State == EServer.ServerState.Synchronous) {
                  iitems[i].State = EItem.ItemState.Synchronous;
                }
                iitems[i].BState = Resource.BaseState.None;
                iitems[i].Properties.ResultID = Opc.ResultID.S_OK.Code;
                // The rate comes from the OPC subscription's state, which may differ from this
                // object's UpdateRate.
                iitems[i].Properties.UpdateRate = OpcSubscription.State.UpdateRate;
                Items.Add(iitems[i]);
              }
            }
            bRetryAdd = false;
          }
          catch (Exception e) {
            // An exception from the add call marks every OPC item in the request failed, and none
            // of them are put into Items.
            Server.CheckException(e, false);
            foreach (EItem item in iitems) {
              item.State = EItem.ItemState.Fail;
              item.BState = Resource.BaseState.Fail;
              item.Active = false;
              item.CheckException(e);
            }
            //Check if the exception was because of a disconnection and auto reconnect if so.
            if (Server.CheckForDisconnection(e)) {
              Server.State = EServer.ServerState.Reconnecting;
            }
            results = bRetryAdd = false; // catastrophic failure, don't register to reconnect like usual
          }
        } while (bRetryAdd);

        // The log entry and state change happen only if the server is not already Reconnecting,
        // for example after being set so by the catch above.
        if (add_to_failed) {
          if (!(Server.State == EServer.ServerState.Reconnecting)) {
            LogTrace.WriteError(
              "18062501 - There were items that failed to add. Option to reconnect on failed items being sent to " +
              Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);
            Server.State = EServer.ServerState.Reconnecting;
          }
        }

        return results;
      } //End lock
    }

    /// <summary>
    /// Synchronous read that updates item properties in place and returns the list it was given.
    /// Only OPC items already in Items are read, since only those have a handle. On an exception
    /// the list comes back unread.
    /// </summary>
    public List<EItem> ReadItems(List<EItem> items) {
      if (items.Exists(i => i is DiagnosticItem)) {
        foreach (EItem item in items.Where(i => i is DiagnosticItem)) {
          if (item.Properties.Value == null) {
            ((DiagnosticItem)item).ResetValue();
          }
        }
        if (items.All(i => i is DiagnosticItem)) {
          return items;
        }
      }

      List<EItem> iitems = items.Where(i => i is OpcXmlItem && Items.Contains(i)).ToList();
      Opc.Da.Item[] iitemArray = new Opc.Da.Item[iitems.Count];
      for (int i = 0; i < iitems.Count; i++) {
        // Copies the stored add result into a fresh Item and sets the EItem as ClientHandle, so
        // each result maps back to its item.
        iitemArray[i] = new Opc.Da.Item((Opc.Da.Item)((OpcXmlItem)iitems[i]).Handle);
        iitemArray[i].ClientHandle = iitems[i];
      }
      List<ItemValueResult> itemValues = null;
      try {
        LogTrace.WriteInfo("17060650 - Read" + Name);
        itemValues =
          OpcSubscription.Read(iitemArray)
            .ToList();
        LogTrace.WriteInfo("17060651 - Read" + Name);
      } catch (Exception e) {
        Server.CheckException(e);
        if (Server.CheckForDisconnection(e)) {
          Server.State = EServer.ServerState.Reconnecting;
        }
        return items; // Failed to read due exception, early return
      }
      // A failed result records its exception first, but SetProperties is still applied to every
      // result.
      foreach (Opc.Da.ItemValueResult i in itemValues) {
        if (i.ResultID != ResultID.S_OK) {
          ((EItem)i.ClientHandle).CheckException(new ResultIDException(i.ResultID), false);
        }
        ((OpcXmlItem)i.ClientHandle).SetProperties(i);
      }
      return items;
    }

    /// <summary>
    /// Same selection and read as ReadItems, but returns the raw results and does not touch item
    /// properties. Returns an empty array for an all-diagnostic list or when the read throws.
    /// </summary>
    public ItemValueResult[] ReadItemsDirectReturn(List<EItem> items) {
      List<ItemValueResult> itemValues = new List<ItemValueResult>();
      if (items.Exists(i => i is DiagnosticItem)) {
        foreach (EItem item in items.Where(i => i is DiagnosticItem)) {
          if (item.Properties.Value == null) ((DiagnosticItem)item).ResetValue();
        }
        if (items.All(i => i is DiagnosticItem)) {
          return itemValues.ToArray();
        }
      }
      List<EItem> iitems = items.Where(i => i is OpcXmlItem).ToList();
      iitems.RemoveAll(i => !Items.Contains(i)); //This step is done because the guid are missing if the items are not added.

      Opc.Da.Item[] iitemArray = new Opc.Da.Item[iitems.Count];
      for (int i = 0; i < iitems.Count; i++) {
        iitemArray[i] = new Opc.Da.Item((Opc.Da.Item)((OpcXmlItem)iitems[i]).Handle);
        iitemArray[i].ClientHandle = iitems[i];
      }

      try {
        LogTrace.WriteInfo("17060650 - Read" + Name);
        itemValues =
          OpcSubscription.Read(iitemArray)
            .ToList();
        LogTrace.WriteInfo("17060651 - Read" + Name);
      } catch (Exception e) {
        Server.CheckException(e);
        if (Server.CheckForDisconnection(e)) {
          Server.State = EServer.ServerState.Reconnecting;
        }
        return itemValues.ToArray();
      }
      return itemValues.ToArray();
    }

    /// <summary>
    /// Reads and then raises DataChanged once with the whole list, diagnostic items included.
    /// </summary>
    public List<EItem> InitialReadItems(List<EItem> items) {
      ReadItems(items);
      DataChanged?.Invoke(this, items);
      return items;
    }

    /// <summary>
    /// Only items in this subscription are handled. Each one is stopped and detached locally before
    /// the server call, so a failed server call still leaves them detached and returns false. When
    /// Items becomes empty, the subscription removes itself from the server.
    /// </summary>
    public bool RemoveItems(List<EItem> items) {
      items = Items.Cast<EItem>().Intersect(items).ToList();
      List<EItem> iitems = items.Where(i => i is OpcXmlItem).ToList();
      Opc.ItemIdentifier[] iitemIdentifiers = new Opc.ItemIdentifier[iitems.Count];
      for (int i = 0; i < iitems.Count; i++) {
        // Identifiers are built from the handles stored at add time, before the loop below clears
        // the items' state.
        iitemIdentifiers[i] = new Opc.ItemIdentifier(((OpcXmlItem)iitems[i]).Handle);
      }
      foreach (EItem item in items) {
        item.Watchdog.Stop();
        item.Active = false;
        item.Enabled = false;
        item.Subscription = null;
        Server.ActiveItems.Remove(item);
        item.State = EItem.ItemState.Disconnected;
        Items.Remove(item);
        var oitem = item as OpcXmlItem;
        if (oitem != null && ItemLookUp.ContainsKey(oitem.BrowsePath)) {
          ItemLookUp.Remove(oitem.BrowsePath);
        }
      }
      Opc.IdentifiedResult[] results = null;
      try {
        results = OpcSubscription.RemoveItems(iitemIdentifiers);
        foreach (IdentifiedResult iResult in results) {
          LogTrace.WriteInfo("21122104 - iResult: " + iResult.ResultID.ToString());
        }
      }
      catch (Exception e) {
        Server.CheckException(e);
        if (Server.CheckForDisconnection(e)) {

        }
        // This early return also skips the self-removal below, even if Items is now empty.
        return false; // failed, early return
      }

      if (Items.Count() == 0) {
        Server.RemoveSubscription(this);
      }
      // True only when every server result is S_OK; an empty result array gives true, since
      // TrueForAll holds on an empty list.
      return results == null ? true : results.ToList().TrueForAll(i => i.ResultID == Opc.ResultID.S_OK);
    }

    /// <summary>
    /// Only refreshes an active OPC subscription; any exception from the refresh is ignored.
    /// </summary>
    public void Refresh() {
      if (!OpcSubscription.Active) return;
      try {
        LogTrace.WriteInfo("17060620 - Refreshing the OPCSub." + Name);
        OpcSubscription.Refresh();
        LogTrace.WriteInfo("17060621 - Done Refreshing the OPCSub." + Name);
      }
      catch {}
    }

    public bool Modify(int newrate) {
      throw new System.NotImplementedException("Modify(int newrate) is not implemented for the OPCSusbcription");
    }
    /// <summary>
    /// The caller's list itself is changed: items not in Items are removed from it, except
    /// EVirtualItem. Diagnostic items are toggled locally. OPC items are switched by ModifyItems,
    /// and each item's Enabled is taken from the server's result. In Asynchronous state the poll
    /// timer is started afterwards.
    /// </summary>
    public List<EItem> EnableItems(List<EItem> items, bool enabled) {
      lock (m_subscriptionlock) {
        //Just in case the enabled item was disabled previously
        foreach (EItem item in items.ToList()) {
          if (!Items.Contains(item)
              && !(item is EVirtualItem)) //Virtual items are not pure OPC Items, so they are excluded from this check
            items.Remove(item);
          if (enabled) item.ReInitializeTrigger();
        }

        if (items.Exists(i => i is DiagnosticItem)) {
          foreach (EItem item in items.Where(i => i is DiagnosticItem))
            item.Enabled = enabled;
          if (items.All(i => i is DiagnosticItem))
            return items;
        }

        List<EItem> iitems = items.Where(i => i is OpcXmlItem).ToList();
        var itemvalue = new List<Opc.Da.Item>(iitems.Count);
        foreach (EItem item in iitems) {
          Opc.Da.Item iitem = new Opc.Da.Item();
          iitem.ItemName = item.BrowsePath;
          iitem.ClientHandle = item;
          // The server handle comes from the add result, so only items added earlier can be
          // switched.
          iitem.ServerHandle = ((OpcXmlItem)item).Handle.ServerHandle;

          iitem.Active = enabled;
          iitem.ActiveSpecified = true;
          itemvalue.Add(iitem);
        }
        if (itemvalue.Count > 0) {
          Opc.Da.ItemResult[] res = null;
          try {
            LogTrace.WriteInfo("17060213 -  Enabling the subscription: " + enabled.ToString());
            res = OpcSubscription.ModifyItems(8, itemvalue.ToArray());
            LogTrace.WriteInfo("17060214 -  Finished the subscription");
          } catch (Exception e) {
            foreach (Opc.Da.Item item in itemvalue) {
              EItem citem = item.ClientHandle as EItem;
              if (citem != null) {
                citem.State = EItem.ItemState.Fail;
                citem.BState = Resource.BaseState.Fail;
                citem.Enabled = false;
                citem.CheckException(e);
              }
            }
            Server.CheckException(e);
            if (Server.CheckForDisconnection(e)) {
              Server.State = EServer.ServerState.Reconnecting;
            }
            // On failure, every OPC item in the request is marked failed and disabled, and the
            // filtered list is returned.
            return items; // Failed, early return
          }
          // Enabled follows the Active value the server reports, which may differ from the value
          // requested.
          foreach (Opc.Da.ItemResult iResult in res) {
            LogTrace.WriteInfo("Results: " + iResult.Active);
            ((EItem)iResult.ClientHandle).Enabled = iResult.Active;
          }
        }
        //We are placing the thread here because the subscription must be enabled in order for the thread to function correctly
        //The disable functionality is handled within the thread itself
        if (Server.State == EServer.ServerState.Asynchronous) {
          StartSyncReadThread();
        }
        return items;
      } //End lock
    }

    /// <summary>
    /// Passes a copy of Items, so removals inside the loop do not touch Items itself.
    /// </summary>
    public List<EItem> EnableItems(bool enable) {
      return EnableItems(Items.ToList(), enable);
    }

    /// <summary>
    /// Does nothing if the state is unchanged. In Asynchronous state it switches the OPC
    /// subscription through SetEnabled and ModifyState, and may run an initial read. In other
    /// states it sets Enabled first, because the poll checks Enabled and disposes its timer when it
    /// is false. Errors are passed to the server and then rethrown.
    /// </summary>
    public void Enable(bool enable) {
      if (Enabled == enable)
        return;
      try {
        if (Server.State == EServer.ServerState.Asynchronous) {
          LogTrace.WriteInfo("17060630 - SetEnabled " + Name);
          OpcSubscription.SetEnabled(enable);
          LogTrace.WriteInfo("17060631 - Done SetEnabled " + Name);
          SubscriptionState state = OpcSubscription.GetState();
          LogTrace.WriteInfo("17060632 - Done GetState " + Name);
          state.Active = enable;
          LogTrace.WriteInfo("17060633 - ModifyState " + Name);
          OpcSubscription.ModifyState(8, state);
          LogTrace.WriteInfo("17060634 - Done ModifyState " + Name);
          if (enable &&
              ((OPCServer)Server).Options.InitialSyncRead) {
            InitialReadItems(Items.ToList());
          }
        }
        else {
          Enabled = enable;
          StartSyncReadThread();
        }

        // Reached only when no exception was thrown, so a failed switch leaves Enabled as it was.
        Enabled = enable;

      }
      catch (Exception e) {
        Server.CheckException(e);
        if (Server.CheckForDisconnection(e)) {
          Server.State = EServer.ServerState.Reconnecting;
        }
        throw e;
      }
    }    

    /// <summary>
    /// Takes either a server result array or a List of already updated EItems. Result values are
    /// applied only to active items, and DataChanged fires only when at least one item is reported.
    /// </summary>
    internal void OnDataChanged(object subscriptionHandle, object requestHandle, object ovrvalues) {
      ItemValueResult[] values = null;
      List<EItem> items = null;
      int count = -1;

      if (ovrvalues is ItemValueResult[]) {
        values = (ItemValueResult[])ovrvalues;
        count = values.Count();
      }
      else {
        items = (List<EItem>)ovrvalues;
        count = items.Count();
      }

      List<EItem> iitems = new List<EItem>(count);

      LogTrace.WriteInfo("18121220.2 - " + count);
      if (items != null) {
        foreach (EItem item in items) {
          iitems.Add(item);
        }
      }
      else {
        foreach (ItemValueResult item in values) {
          // Results for inactive items or for handles that are not EItem are dropped, and their
          // values are not applied.
          if (item.ClientHandle != null && item.ClientHandle is EItem) {

            if (((EItem)item.ClientHandle).Active) {
              ((OpcXmlItem)item.ClientHandle).SetProperties(item);
              iitems.Add(item.ClientHandle as EItem);
            }
          }
        }
      }
      if (iitems.Count > 0) {
        LogTrace.WriteInfo("18121220 - " + iitems.Count());
        DataChanged?.Invoke(this, iitems);
      }
    }

    /// <summary>
    /// Passes another source's changes on under the original sender. Diagnostic items are passed
    /// through as they are. For each changed item, the first RedundantItem in Items that contains
    /// it copies its properties and is reported.
    /// </summary>
    internal void OnDataChange(object sender, List<EItem> ItemsChanged) {
      if (ItemsChanged == null || ItemsChanged.Count == 0) return;
      List<EItem> sender_items = new List<EItem>(ItemsChanged.Count);

      var diagnosticItems = ItemsChanged.Where(i => i is DiagnosticItem);
      sender_items.AddRange(
        diagnosticItems
      ); //Key to add an items in the Parent OPCSubscription - please take note - allows the redundant item to register, else items left out.

      foreach (EItem item in ItemsChanged) {
        EItem ritem = Items.Where(e => e is RedundantItem).FirstOrDefault(ii => ((RedundantItem)ii).Contains(item));
        if (ritem != null) {
          ritem.SetProperties(item.Properties);
          sender_items.Add(ritem);
        }
      }
      if (sender_items.Count() > 0) {
        DataChanged?.Invoke(sender, sender_items);
      }
    }

    #region SYNC

    /// <summary>
    /// Replaces any running timer with a new one that fires at once and then only when
    /// SynchronousPollThread re-arms it.
    /// </summary>
    internal void StartSyncReadThread() {
      try {
        if (m_synctimer != null) {
          m_synctimer.Dispose();
          m_synctimer = null;
        }
        m_synctimer = new Timer(SynchronousPollThread, null, 0, System.Threading.Timeout.Infinite);
      } catch (Exception e) {
        LogTrace.WriteError(
          "131101201301 - Caught and error trying to kill the synch thread. Exception: " + e.Message);
      }
    }

    /// <summary>
    /// Polls only in Synchronous state, with items present and Enabled set; otherwise it disposes
    /// the timer and stops, so a timer started in another state runs once. String client handles
    /// are resolved through ItemLookUp by ItemName. Read errors are logged and polling goes on.
    /// </summary>
    private void SynchronousPollThread(object state) {
      try {
        //this is done since we will always need to update the tag data in the datagrid screen
        if (Server.State == EServer.ServerState.Synchronous && Items.Count > 0 && Enabled) {
          try {
            var results = OpcSubscription.Read(OpcSubscription.Items);
            foreach (ItemValueResult item in results) {

              if (item.ClientHandle is string) {

                OpcXmlItem ii;
                if (ItemLookUp.TryGetValue(item.ItemName, out ii)) {
                  ii.SetProperties(item);
                }

              }
              else if(item.ClientHandle is TrendItem) {
                (item.ClientHandle as TrendItem).SetProperties(item);
              }
              else if (item.ClientHandle is EVirtualItem) {
                (item.ClientHandle as EVirtualItem).SetProperties(item);
              }
              else {
                (item.ClientHandle as OpcXmlItem).SetProperties(item);
              }
            }

            // Reports all active items after every successful poll, whether or not their values
            // changed.
            if (DataChanged != null && Items.Where(i => i.Active).Count() > 0 && Enabled) {
              DataChanged(this, Items.Where(i => i.Active).ToList());
            }
          } catch (Exception e) {
            LogTrace.WriteError("Read error in Synchronous Update for subscription: " + Name + " Rate: " +
                                UpdateRate + ". Exception: " + e.Message);
            LogTrace.WriteError("18041301 - Subscription.Items.Count: " + Items.Count().ToString() +
                                " InnerCount: " + OpcSubscription.Items.Count().ToString());
          }
        }
        else {
          if (m_synctimer != null) {
            m_synctimer.Dispose();
            m_synctimer = null;
          }
          return;
        }
        // Re-arms after the work is done; for example, an UpdateRate of 1000 schedules the next
        // poll one second after this one ends.
        if (m_synctimer != null) {
          m_synctimer.Change(UpdateRate, System.Threading.Timeout.Infinite);
        }
      } catch (System.ObjectDisposedException) {
        // Starts a fresh timer that fires at once, so polling resumes.
        m_synctimer = new Timer(SynchronousPollThread, null, 0, System.Threading.Timeout.Infinite);
        //this will be the case if we are waiting on a response to continue and disconnected, so the thread will
        // dispose and the change call will fail do to the timer being null
      }
    }

    #endregion
  }
}
