/*
 * Wraps an OPC Data Access subscription so that application items (EItem) can be added, read,
 * written, enabled and removed through it. DiagnosticItem entries are handled locally, and OPCItem
 * entries are passed to the OPC server. Each OPC request carries the EItem itself as ClientHandle,
 * so results and callbacks are mapped back to items by reference and applied with SetProperties or
 * CheckException. The owning EServer's State decides how updates arrive: in Asynchronous state the
 * server pushes changes to OnDataChanged, and in Synchronous state a one-shot timer polls the
 * subscription every UpdateRate milliseconds. Both paths, as well as initial reads, report through
 * the DataChanged event, and failures that look like disconnections switch the server to
 * Reconnecting.
 */
using Debugging;
using Opc;
using Opc.Da;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Resources
{

    /// <summary>
    /// Marked serializable, but the poll timer and the DataChanged subscribers are excluded below,
    /// so a deserialized copy has no poll timer and no listeners until StartSyncReadThread is
    /// called and handlers are attached again.
    /// </summary>
    [Serializable]
    public class OPCSubscription : ISubscription
    {
        
        /// <summary>
        /// The underlying OPC DA subscription. AddItems, Read, Write, ModifyItems, RemoveItems,
        /// Refresh and the state changes below all call it directly.
        /// </summary>
        public Subscription OPCSub { get; set; }
        /// <summary>
        /// One-shot timer that drives the synchronous poll. StartSyncReadThread recreates it, and
        /// the poll disposes it when polling should stop.
        /// </summary>
        [NonSerialized]
        private Timer m_synctimer;
        /// <summary>
        /// Raised with the list of updated items by OnDataChanged, OnDataChange, InitialReadItems
        /// and the synchronous poll. The field target keeps the delegate list out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event DataChange DataChanged;
        public OPCSubscription(EServer server, Subscription sub, string name, int updaterate)
            : this(server, sub, name, updaterate, null){}
        /// <summary>
        /// Shared lock that keeps _AddItems and EnableItems from running at the same time on this
        /// subscription.
        /// </summary>
        readonly object m_subscriptionlock = new object();
        /// <summary>
        /// Set while VerifiedWrite runs, so that its inner call to Write performs a plain write
        /// instead of calling back into VerifiedWrite.
        /// </summary>
        bool btemp = false;    
        /// <summary>
        /// Enabled mirrors the OPC subscription's Active flag when one is supplied and otherwise
        /// stays false. The items are copied one by one into a new SafeList, so later changes to
        /// the caller's list do not affect Items.
        /// </summary>
        public OPCSubscription(EServer server, Subscription sub, string name, int updaterate, List<EItem> items)
        {
            OPCSub = sub;
            if (sub != null)
            {
                Enabled = sub.Active;
            }
            Server = server;
            UpdateRate = updaterate;
            Name = name;
            Items = new SafeList<EItem>();
            if (items != null)
            {
                foreach (EItem i in items)
                {
                    Items.Add(i);
                }
            }
            else            
                Items = new SafeList<EItem>();
        }
        public string Alias { get; set; }
        public object Clienthandle { get; set; }
        public int UpdateRate { get; set; }
        public SafeList<EItem> Items { get; set; }
        public EServer Server { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        #region ---Data Methods---
        /// <summary>
        /// Writes values to a mixed list of items and returns true when at least one OPC item write
        /// succeeded. DiagnosticItem values are written locally first. Every OPCItem then becomes
        /// an ItemValue built from its stored OPC handle, with the EItem itself as ClientHandle so
        /// each server result can be matched back. Diagnostic writes do not affect the return
        /// value.
        /// </summary>
        public bool Write(List<ItemContainer> ItemValues)
        {
            bool results = false;            
            // When the server asks for verification, the call is passed once to VerifiedWrite;
            // btemp stops the recursion when VerifiedWrite calls back into this method.
            if (Server.VerifyOnWrite && !btemp)
                return VerifiedWrite(ItemValues);
            ItemValue[] values = new ItemValue[ItemValues.Count];
            foreach (ItemContainer d in ItemValues.Where(o => o.Item is DiagnosticItem))
            {
                (d.Item as DiagnosticItem).Write(d.Value);
            }

            // Sized to the OPC items only; j walks it in step with the filtered sequence below.
            ItemValue[] iV = new ItemValue[ItemValues.Where(p => p.Item is OPCItem).Count()];
            Int32 j = 0;
            foreach (ItemContainer i in ItemValues.Where(o => o.Item is OPCItem))
            {
                iV[j] = new ItemValue((Opc.ItemIdentifier)(i.Item as OPCItem).Handle);
                iV[j].Value = i.Value;
                iV[j].ClientHandle = i.Item;
                ++j;
            }
            try
            {                
                // With the server disconnected nothing is sent to the OPC server and the method
                // returns false, even though the diagnostic items were already written.
                if (Server.Connected)
                {
                    IdentifiedResult[] iresults = OPCSub.Write(iV);
                    foreach (var result in iresults)
                    {
                        // Matches by reference, since the ClientHandle that was sent is the EItem
                        // object.
                        var EI = ItemValues.First(iv => iv.Item == result.ClientHandle);
                        if (!result.ResultID.Succeeded())
                        {
                            // A failed item gets the error recorded through CheckException, the
                            // server's diagnostic text on its latest ResourceInfo entry when
                            // present, and the numeric code in Properties.ResultID. VerifiedWrite
                            // uses that nonzero code to skip the item.
                            EI.Item.CheckException(new Opc.ResultIDException(result.ResultID));
                            if (!string.IsNullOrEmpty(result.DiagnosticInfo))
                                EI.Item.ResourceInfo.Peek().Description = result.DiagnosticInfo;
                            EI.Item.Properties.ResultID = result.ResultID.Code;
                        }
                        else
                            results = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the server call, is logged, and the method
                // returns whatever result was reached so far.
                LogTrace.WriteInfo("19012201 - There was a failure writing. Exception: " + e.Message);                
            }
            return results;
        }
        /// <summary>
        /// Performs a write, waits Server.VerifyWriteTime seconds, reads the items back and
        /// compares each read value with the written value by their string forms. Returns true when
        /// at least one item read back matched. For example, writing 10 and reading back 9 marks
        /// the item failed with a verification exception, while reading back 10 counts as a
        /// success.
        /// </summary>
        public bool VerifiedWrite(List<ItemContainer> ItemValues)
        {
            bool results = false;
            btemp = true;
            try
            {
            bool x = Write(ItemValues);
            // Only items whose ResultID is still 0 are re-read. If none qualify, the method
            // returns false without waiting.
            List<EItem> Verifyitems = ItemValues.Select(i => i.Item).Where(e => e.Properties.ResultID == 0).ToList();
            if (Verifyitems.Count == 0)
            {
                btemp = false;
                return results;
            }
            // VerifyWriteTime is in seconds, so a value of 3 blocks this thread for 3000 ms before
            // the read-back.
            Thread.Sleep(Server.VerifyWriteTime*1000);
            // ReadItems updates the same EItem objects in place and returns the list passed to it,
            // so readresults holds the items with their fresh Properties.
            List<EItem> readresults = ReadItems(Verifyitems);
            for (int i = 0; i < readresults.Count; i++)
            {
                // Items whose read failed keep the read's error and are neither counted as a match
                // nor flagged as a mismatch.
                if (readresults[i].Properties.ResultID != 0)
                    continue;
                ItemContainer ic = ItemValues.First(ii => ii.Item == readresults[i]);
                if (readresults[i].Properties.Value.ToString() != ic.Value.ToString())
                {
                    // A mismatch clears the item's ResourceInfo history, stores a fixed failure
                    // code in ResultID and records an exception whose message holds both the
                    // written and the read-back values.
                    ic.Item.ResourceInfo.Clear();
                    ic.Item.Properties.ResultID = -2147467259;
                    ic.Item.CheckException(new ResultIDException(new ResultID((long)-2147467259), "Verification failed: The OPC server accepted OPC Expert's write request," 
                        +
                        "but OPC Expert could not independently verify the value in the OPC server. OPC Expert wrote the value of \"" + ic.Value.ToString() + 
                        "\".  OPC Expert read back the value of \"" + readresults[i].Properties.Value.ToString() + "\"."));
                }
                else                    
                    results = true;
            }
            btemp = false;
            return results;
            }
            finally
            {
                // Clears btemp on every exit, including exceptions, so the next write goes through
                // verification again.
                btemp = false;
            }
        }
        /// <summary>
        /// Public entry point; forwards to _AddItems and returns its result.
        /// </summary>
        public bool AddItems(List<EItem> items)
        {
            bool results = false;
            return _AddItems(items);            
        }
        /// <summary>
        /// Adds items to the subscription under the subscription lock. Returns true when every item
        /// is diagnostic or at least one OPC item was accepted. DiagnosticItem entries are attached
        /// locally without a server call. OPCItem entries go to the OPC server in one AddItems call
        /// and are created inactive, so EnableItems is needed afterwards to start their updates.
        /// Items the server rejects are marked failed, and they may still be kept in Items when the
        /// server is set to reconnect on failed adds.
        /// </summary>
        public bool _AddItems(List<EItem> items)
        {

            LogTrace.WriteInfo("24070801");
            lock (m_subscriptionlock)
            {                
                bool returnvalue = false;
                bool BAddClientHandle = false;
                // Diagnostic items join Items immediately, point back to this subscription and are
                // activated. A null value is reset so readers see an initial value.
                if (items.Exists(i => i is DiagnosticItem))
                {
                    foreach (DiagnosticItem i in items.Where(i => i is DiagnosticItem))
                    {
                        Items.Add(i);
                        i.Subscription = this;
                        i.Active = true;
                        if (i.Properties.Value == null)
                            i.ResetValue();                        
                    }
                    // When every item is diagnostic the OPC call is skipped entirely.
                    if(items.All(i=>i is DiagnosticItem))
                    {
                        returnvalue = true;
                        Server.UpdateActiveItemDiagnostic();
                        return returnvalue;
                    }
                }

                List<EItem> OPCitems = items.Where(i => i is OPCItem).ToList();
                System.Diagnostics.Debug.WriteLine(string.Format("_AddItems Item count: {0} Total in Subscription: {1}", OPCitems.Count, Items.Count));
                Opc.Da.Item[] Citems = new Opc.Da.Item[OPCitems.Count];
                for (int i = 0; i < OPCitems.Count; i++)
                {
                    // With the browse option set, the server fills in the item's ID before the
                    // request is built; BrowsePath is then used as the OPC item name.
                    if(Server.Options.OPCBrowse20)
                        (Server as OPCServer).GetItemID(OPCitems[i]);
                    // Each request item is created inactive, with ActiveSpecified set so that the
                    // flag is sent. The EItem is the ClientHandle, and presults lines up with
                    // OPCitems by index.
                    Citems[i] = new Item() { ItemName = OPCitems[i].BrowsePath, ClientHandle = OPCitems[i], Active = false,ActiveSpecified = true };                                        
                }
                bool exceptionerror = true;
                List<EItem> RemovedforException = new List<EItem>();                

                // Optional delay before the add, taken from Server.iSubscriptionWaitTime in
                // milliseconds.
                if(Server.bServerUpSubscription)
                {
                    Thread.Sleep(Server.iSubscriptionWaitTime);
                }
                // exceptionerror is set to false at the end of both the try block and the catch
                // block, so the loop ends after one pass.
                do
                {
                    try
                    {
                        exceptionerror = false;
                        LogTrace.WriteImportantInfo("17060610 - Adding " + Citems.Count().ToString() + " items.");
                        ItemResult[] presults = OPCSub.AddItems(Citems);
                        LogTrace.WriteImportantInfo("17060611 - Done adding " + Citems.Count().ToString() + " items.");


                        // outputlogs is set only after a failure has been handled, so detailed
                        // error logging, including the server's error text, starts with the second
                        // failing item in the same call.
                        bool outputlogs = false;
                        for (int i1 = 0; i1 < presults.Length; i1++)
                        {
                            if (presults[i1].ResultID != ResultID.S_OK)
                            {
                                if(outputlogs)
                                {
                                    LogTrace.WriteError("AddItems failed for item: " + OPCitems[i1].BrowsePath);                                    
                                    LogTrace.WriteError("Error code returned from additems call: " + presults[i1].ResultID.ToString());
                                    LogTrace.WriteError("ResultID.Code (Hex) returned from additems call: 0x" + presults[i1].ResultID.Code.ToString("X"));
                                    LogTrace.WriteError("Last win32 error code returned from additems call: " + (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                    try
                                    {
                                        // Server.Pointer is cast to the OPC DA server to ask it
                                        // for readable text for the error code. A failure here is
                                        // logged and does not stop the loop.
                                        var server = Server.Pointer as Opc.Da.Server;
                                        string msg = server.GetErrorText(server.Locale, presults[i1].ResultID);
                                        LogTrace.WriteError("Error text returned from OPC server: " + msg);
                                    }
                                    catch (Exception e)
                                    {
                                        LogTrace.WriteError("An error occurred retrieving the error string for the resultID: " + presults[i1].ResultID.ToString());
                                        LogTrace.WriteError("An error occurred retrieving the error string for the resultID: " + e.ToString());
                                    }
                                    exceptionerror = true;
                                    returnvalue = false;
                                }
                                // Every rejected item records the error and is marked failed and
                                // inactive, whether or not it was logged.
                                ResultIDException ex = new ResultIDException(presults[i1].ResultID, "Error adding item to subscription");

                                OPCitems[i1].CheckException(ex);
                                outputlogs = true;
                                OPCitems[i1].State = EItem.ItemState.Fail;
                                OPCitems[i1].BState = Resource.BaseState.Fail;
                                OPCitems[i1].Active = false;
                                // With reconnect-on-failed-add set, the failed item is still kept
                                // in Items, and BAddClientHandle is raised, which after the loop
                                // puts the server into Reconnecting.
                                if (Server.bReconnectFailtoAdd)
                                {
                                    if (Items.Contains(OPCitems[i1]))
                                        LogTrace.WriteError("24110802 - Items.Contains - " + OPCitems[i1].UserFriendlyName);
                                    Items.Add(OPCitems[i1]);
                                    BAddClientHandle = true;
                                }                                
                            }
                            else
                            {                                
                                (OPCitems[i1] as OPCItem).Handle = presults[i1];
                                // On success the server's ItemResult was stored as the item's
                                // Handle just above. ReadItems, Write, EnableItems and RemoveItems
                                // all build their requests from this handle.
                                OPCitems[i1].Subscription = this;
                                OPCitems[i1].Active = true;
                                returnvalue = true;
                                // The item's State follows the server's current mode; in any other
                                // server state the item's State is left as it was.
                                if (Server.State == EServer.ServerState.Asynchronous)
                                    OPCitems[i1].State = EItem.ItemState.Asynchronous;
                                if (Server.State == EServer.ServerState.Synchronous)
                                    OPCitems[i1].State = EItem.ItemState.Synchronous;
                                OPCitems[i1].BState = Resource.BaseState.None;
                                OPCitems[i1].Properties.ResultID = 0;
                                // The item records the rate taken from the OPC subscription's
                                // state, not this object's UpdateRate.
                                OPCitems[i1].Properties.UpdateRate = OPCSub.State.UpdateRate;
                                // A duplicate is logged but still added again.
                                if (Items.Contains(OPCitems[i1]))
                                    LogTrace.WriteError("24110801 - Items.Contains - " + OPCitems[i1].UserFriendlyName);
                                Items.Add(OPCitems[i1]);
                            }
                        }
                        exceptionerror = false;
                    }
                    catch (Exception e)
                    {                        
                        // An exception from the call fails every OPC item in the batch, and the
                        // server decides whether the exception means a disconnection.
                        Server.CheckException(e, false);
                        foreach (EItem i4 in OPCitems)
                        {
                            i4.State = EItem.ItemState.Fail;
                            i4.BState = Resource.BaseState.Fail;
                            i4.Active = false;
                            i4.CheckException(e);
                        }
                        if (Server.CheckForDisconnection(e))
                        {
                            Server.State = EServer.ServerState.Reconnecting;
                        }
                        returnvalue = false;
                        exceptionerror = false;
                    }                    
                } while (exceptionerror);
                // Reached when at least one item failed while reconnect-on-failed-add is set. The
                // server is put into Reconnecting unless it already is.
                if (BAddClientHandle)
                {
                    if (Server.State != EServer.ServerState.Reconnecting)
                    {
                        LogTrace.WriteError("18062501 - There were items that failed to add. Option to reconnect on failed items being sent to " + Server.UserFriendlyName + " on computer: " + Server.Computer.BrowsePath);
                        Server.State = EServer.ServerState.Reconnecting;
                    }
                }
                // The server's active-item diagnostics are refreshed after every add, whether it
                // succeeded or not.
                Server.UpdateActiveItemDiagnostic();
                return returnvalue;
            }
        }
        /// <summary>
        /// Reads the given items once and returns the same list, with the results applied to the
        /// items themselves. Diagnostic items only have a null value reset, and OPC items not in
        /// Items are left out of the request. Each result's ClientHandle leads back to its OPCItem,
        /// whose properties are set whether the read succeeded or failed. On a read exception the
        /// list is returned unchanged, and the server may move to Reconnecting.
        /// </summary>
        public List<EItem> ReadItems(List<EItem> items)
        {            
            if (items.Exists(i => i is DiagnosticItem))
            {
                foreach (DiagnosticItem i in items.Where(i => i is DiagnosticItem))
                {
                    if (i.Properties.Value == null)
                        i.ResetValue();
                }
                if (items.All(i => i is DiagnosticItem))
                {
                    return (items);
                }
            }
            
            List<EItem> Litems = items.Where(i => i is OPCItem).ToList();
            // Only items that belong to this subscription are sent to the server.
            Litems.RemoveAll(i => !Items.Contains(i));
            Opc.Da.Item[] Citems = new Opc.Da.Item[Litems.Count];
            for (int i = 0; i < Litems.Count; i++)
            {
                // The stored Handle is cast to an Opc.Da.Item and copied, then the EItem is set as
                // ClientHandle so the result can be mapped back.
                Citems[i] = new Item((Opc.Da.Item)(Litems[i] as OPCItem).Handle);
                Citems[i].ClientHandle = Litems[i];
            }

            List<ItemValueResult> rresults = null;
            try
            {
                LogTrace.WriteInfo("17060650 - Read" + this.Name);
                rresults = OPCSub.Read(Citems).ToList();
                LogTrace.WriteInfo("17060651 - Read" + this.Name);
            }
            catch(Exception e)
            {                
                Server.CheckException(e);
                if (Server.CheckForDisconnection(e))
                {
                    Server.State = EServer.ServerState.Reconnecting;
                }
                return (items);
            }
            // A failed result also records the error on the item before SetProperties copies the
            // result in.
            foreach (ItemValueResult i in rresults)
            {
                if(i.ResultID == ResultID.S_OK)
                {
                    LogTrace.WriteInfo("Succeeded " + i.ItemName);
                }
                else
                {
                    LogTrace.WriteInfo("Failed " + i.ItemName);
                    (i.ClientHandle as EItem).CheckException(new Opc.ResultIDException(i.ResultID), false);
                }
                (i.ClientHandle as OPCItem).SetProperties(i);
            }
            return (items);            
        }
        /// <summary>
        /// Reads the item values.  Will return the OPC itemValueresult values for the specified items.
        /// </summary>
        public ItemValueResult[] ReadItemsDirectReturn(List<EItem> items)
        {
            // Builds the request the same way as ReadItems, but returns the raw results and does
            // not apply them to the items. An empty array comes back when every item is diagnostic
            // or when the read throws.
            List<ItemValueResult> rresults = new List<ItemValueResult>();
            if (items.Exists(i => i is DiagnosticItem))
            {
                foreach (DiagnosticItem i in items.Where(i => i is DiagnosticItem))
                {
                    if (i.Properties.Value == null)
                        i.ResetValue();
                }
                if (items.All(i => i is DiagnosticItem))
                {
                    return rresults.ToArray();
                }
            }
            List<EItem> Litems = items.Where(i => i is OPCItem).ToList();
            Litems.RemoveAll(i => !Items.Contains(i));
            Opc.Da.Item[] Citems = new Opc.Da.Item[Litems.Count];
            for (int i = 0; i < Litems.Count; i++)
            {
                Citems[i] = new Item((Opc.Da.Item)(Litems[i] as OPCItem).Handle);
                Citems[i].ClientHandle = Litems[i];
            }

            try
            {
                LogTrace.WriteInfo("17060650 - Read" + this.Name);
                rresults = OPCSub.Read(Citems).ToList();
                LogTrace.WriteInfo("17060651 - Read" + this.Name);
            }
            catch (Exception e)
            {
                Server.CheckException(e);
                if (Server.CheckForDisconnection(e))
                {
                    Server.State = EServer.ServerState.Reconnecting;
                }
                return rresults.ToArray();
            }            
            return rresults.ToArray();
        }
        /// <summary>
        /// Reads the items and then always raises DataChanged with the whole list passed in, so
        /// subscribers are notified even for items whose read failed.
        /// </summary>
        public List<EItem> InitialReadItems(List<EItem> items)
        {            
            ReadItems(items);
            DataChanged?.Invoke(this, items);
            return (items);
        }

        /// <summary>
        /// Removes items from this subscription and from the server's active items, then asks the
        /// OPC server to drop them. Items not in Items are ignored. The local cleanup happens
        /// before the server call and does not depend on its outcome, and when the last item goes
        /// the subscription removes itself from the server. Returns true when no results came back,
        /// which includes an exception, or when every result is S_OK.
        /// </summary>
        public bool RemoveItems(List<EItem> items)
        {
            items = Items.Intersect(items).Cast<EItem>().ToList();          
            List<EItem> Litems = items.Where(i => i is OPCItem).ToList();
            // Identifiers are built from each item's stored handle before the items are detached
            // below.
            Opc.ItemIdentifier[] Citems = new ItemIdentifier[Litems.Count];
            for (int i = 0; i < Litems.Count; i++)
                Citems[i] = new Opc.ItemIdentifier((Opc.ItemIdentifier)(Litems[i] as OPCItem).Handle);
            // Each removed item stops its watchdog, is deactivated and disabled, loses its
            // subscription link and leaves both Server.ActiveItems and Items.
            items.ForEach(t => {
                t.Watchdog.Stop();
                t.Active = false;
                t.Enabled = false;
                t.Subscription = null;
                Server.ActiveItems.Remove(t);
                t.State = EItem.ItemState.Disconnected;
                Items.Remove(t);                
            });
            IdentifiedResult[] iResult = null;
            try
            {
                LogTrace.WriteInfo("21122101 - Removing " + Citems?.Count().ToString() + " items.");
                iResult = OPCSub.RemoveItems(Citems);
                LogTrace.WriteInfo("21122102 - Removing " + Citems?.Count().ToString() + " items.");
                if (iResult == null) LogTrace.WriteInfo("21122103 - iResult is null"); else LogTrace.WriteInfo("21122103 - iResult count: " + iResult.Count().ToString());
            }
            catch(Exception e)
            {                
                Server.CheckException(e);
                if (Server.CheckForDisconnection(e))
                {
                }
            }                        
            // An empty subscription is handed back to the server for removal.
            if (Items.Count() == 0)
            {                
                Server.RemoveSubscription(this);
            }            
            Server.UpdateActiveItemDiagnostic();            
            return (iResult == null)? true : iResult.ToList().TrueForAll(i => i.ResultID == ResultID.S_OK);
        }
        #endregion
        #region ---Subscription Methods---
        /// <summary>
        /// Asks the OPC server to resend current values, only while the OPC subscription is active.
        /// Any exception is swallowed, so callers get no sign of failure.
        /// </summary>
        public void Refresh()
        {
            if(OPCSub.Active)
            {
                try
                {
                    LogTrace.WriteInfo("17060620 - Refreshing the OPCSub." + this.Name);
                    OPCSub.Refresh();
                    LogTrace.WriteInfo("17060621 - Done Refreshing the OPCSub." + this.Name);
                }
                catch
                { }
            }            
        }
        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public bool Modify(int newrate)
        {
            throw new NotImplementedException("Modify(int newrate) is not implemented for the OPCSusbcription");            
        }
        /// <summary>
        /// Activates or deactivates items on the server under the subscription lock and returns the
        /// filtered list. The caller's list is changed in place: items not in Items are removed
        /// unless they are EVirtualItem. Diagnostic items only have Enabled set. OPC items are sent
        /// in one ModifyItems call with the Active mask, and each item's Enabled then takes the
        /// Active value the server reports. Afterwards a synchronous server restarts polling, while
        /// an asynchronous one is refreshed and may get an initial read.
        /// </summary>
        public List<EItem> EnableItems(List<EItem> items, bool enabled)
        {                         
            lock (m_subscriptionlock)
            {
                // When the server's AppID matches a specific OPCServer constant, compared
                // case-insensitively, the call waits one second before doing anything else.
                if(Server.AppID.ToString().ToLower() == OPCServer.DeltaV.ToString().ToLower())
                {
                    LogTrace.WriteWarning("15010801 Attempting to enableitems for a Delta V subscription for item: " + items[0].UserFriendlyName + " we are delaying 1000 milliseconds.");
                    Thread.Sleep(1000);
                }
                // Iterating over a copy lets items be removed from the original list inside the
                // loop. ReInitializeTrigger runs for each item when enabling.
                foreach(EItem itemx in items.ToList())
                {
                    if (!Items.Contains(itemx) && !(itemx is EVirtualItem))                   
                        items.Remove(itemx);
                    if (enabled)
                        itemx.ReInitializeTrigger();
                }
                if (items.Exists(i => i is DiagnosticItem))
                {
                    foreach (DiagnosticItem i in items.Where(i => i is DiagnosticItem))
                        i.Enabled = enabled;
                    if (items.All(i => i is DiagnosticItem))
                    {
                        return (items);
                    }
                }
                List<EItem> Litems = items.Where(i => i is OPCItem).ToList();
                List<Opc.Da.Item> Citems = new List<Opc.Da.Item>(Litems.Count);
                for (int i = 0; i < Litems.Count; i++)
                {
                    Item temp = new Item();
                    temp.ItemName = Litems[i].BrowsePath;
                    temp.ClientHandle = Litems[i];
                    // ServerHandle comes from the handle saved by _AddItems. ActiveSpecified makes
                    // the Active flag part of the request.
                    temp.ServerHandle = (Litems[i] as OPCItem).Handle.ServerHandle;
                    temp.Active = enabled;
                    temp.ActiveSpecified = true;
                    Citems.Add(temp);
                }

                if (Citems.Count > 0)
                {
                    Opc.Da.ItemResult[] results = null;

                    try
                    {
                        LogTrace.WriteImportantInfo("17060213 -  Enabling the subscription: " + enabled.ToString());
                        // StateMask.Active limits the change to each item's active state.
                        results = OPCSub.ModifyItems((int)Opc.Da.StateMask.Active, Citems.ToArray());
                        LogTrace.WriteImportantInfo("17060214 -  Finished enabling the subscription");
                    }
                    catch (System.Exception f)
                    {
                        // A failed call marks every requested OPC item failed and disabled, lets
                        // the server check for a disconnection and returns at once, which skips
                        // the refresh below.
                        foreach (Opc.Da.Item i in Citems)
                        {
                            (i.ClientHandle as EItem).State = EItem.ItemState.Fail;
                            (i.ClientHandle as EItem).BState = Resource.BaseState.Fail;
                            (i.ClientHandle as EItem).Enabled = false;
                            (i.ClientHandle as EItem).CheckException(f);
                        }
                        Server.CheckException(f);
                        if (Server.CheckForDisconnection(f))
                        {
                            Server.State = EServer.ServerState.Reconnecting;
                        }
                        return (items);
                    }

                    // Each item's Enabled is taken from the server's reported Active value, not
                    // from the requested one.
                    for (int i = 0; i < results.Length; i++)
                    {
                        LogTrace.WriteInfo("Results: " + results[i].Active.ToString());
                        (results[i].ClientHandle as EItem).Enabled = results[i].Active;
                    }
                    // In synchronous mode the poll timer is restarted so that the changed items
                    // are read.
                    if (Server.State == EServer.ServerState.Synchronous) StartSyncReadThread();
                }
                // In asynchronous mode Refresh asks the server to resend current values. An
                // initial synchronous read follows only if this subscription is Enabled and the
                // server's InitialSyncRead option is set.
                if (Server.State == EServer.ServerState.Asynchronous)
                {
                    try
                    {
                        LogTrace.WriteInfo("17060215 -  Refresh");
                        OPCSub.Refresh();
                        if (Enabled && (Server as OPCServer).Options.InitialSyncRead)
                        {
                            LogTrace.WriteInfo("19011001 - InitialReadItems");
                            InitialReadItems(items);
                            LogTrace.WriteInfo("19011002 - Done InitialReadItems");
                        }
                        LogTrace.WriteInfo("17060216 -  Refresh done");                        
                    }
                    catch (Exception e)
                    {                        
                        LogTrace.WriteError("An error occurred refreshing the OPC subscription: " + e.ToString());
                        Server.CheckException(e);
                        if (Server.CheckForDisconnection(e))
                        {
                            Server.State = EServer.ServerState.Reconnecting;
                        }
                    }
                }
                Server.UpdateActiveItemDiagnostic();                  
                return (items);
            }
        }
        /// <summary>
        /// Applies EnableItems to a copy of all items in the subscription.
        /// </summary>
        public List<EItem> EnableItems(bool enable)
        {            
            List<EItem> enableditems = EnableItems(Items.ToList(), enable);
            return (enableditems);

        }
        /// <summary>
        /// Turns the whole subscription on or off, and returns early when the state already
        /// matches. In asynchronous mode the OPC subscription is enabled and its Active state is
        /// changed through GetState and ModifyState, followed by an optional initial read when
        /// enabling. In synchronous mode the poll timer is started, and it stops itself on its
        /// first tick when the subscription is disabled. Exceptions go to the server's checks and
        /// are then rethrown, leaving Enabled unchanged.
        /// </summary>
        public void Enable(bool enable)
        {            
            if (Enabled == enable)
                return;
            try
            {
                if (Server.State == EServer.ServerState.Asynchronous)
                {
                    LogTrace.WriteImportantInfo("17060630 - SetEnabled " + this.Name);
                    OPCSub.SetEnabled(enable);
                    LogTrace.WriteImportantInfo("17060631 - Done SetEnabled " + this.Name);
                    SubscriptionState SubState = OPCSub.GetState();
                    LogTrace.WriteInfo("17060632 - Done GetState " + this.Name);
                    SubState.Active = enable;
                    LogTrace.WriteInfo("17060633 - ModifyState " + this.Name);
                    OPCSub.ModifyState((Int32)Opc.Da.StateMask.Active, SubState);
                    LogTrace.WriteInfo("17060634 - Done ModifyState " + this.Name);
                    if (enable && (Server as OPCServer).Options.InitialSyncRead)
                    {
                        InitialReadItems(Items.ToList());
                    }
                }
                else
                {
                    // Enabled must be set before the timer starts, because SynchronousPollThread
                    // checks it on its first tick, which can come immediately.
                    Enabled = enable;
                    StartSyncReadThread();
                }
                // Set only after the server calls have succeeded.
                Enabled = enable;
                Server.UpdateActiveItemDiagnostic();
            }
            catch (Exception e)
            {                
                Server.CheckException(e);
                if (Server.CheckForDisconnection(e))
                {
                    Server.State = EServer.ServerState.Reconnecting;
                }
                throw e;
            }
        }

        #endregion
        #region ---COM Call backs---
        /// <summary>
        /// OPC data-change callback. ovrvalues may be an ItemValueResult array from the server or a
        /// List&lt;EItem&gt; passed in directly; anything else, including null, is logged and
        /// ignored. Server results are applied to their items through the EItem stored as
        /// ClientHandle, and only active items are reported. DataChanged is raised once per call,
        /// and only when at least one item changed.
        /// </summary>
        internal void OnDataChanged(
            object subscriptionHandle,
            object requestHandle,
            object ovrvalues)
        {
            ItemValueResult[] outputvalues = null;
            List<EItem> additems = null;
            var value = ovrvalues as ItemValueResult[];
            int collectioncount;
            if(value != null)
            {
                outputvalues = value;
                collectioncount = outputvalues.Count();                
            }
            else if (ovrvalues is List<EItem> items)
            {
                additems = items;
                collectioncount = additems.Count();                
            }
            else
            {
                if (ovrvalues != null)
                {
                    LogTrace.WriteWarning(string.Format("{0} [{1}]: OnDataChanged received a collection of type {2}", this.GetType().Name, this.Name, ovrvalues?.GetType()));
                }
                else
                {
                    LogTrace.WriteWarning(this.GetType().Name + " [" + this.Name + "]: OnDataChanged received a NULL collection.");
                }
                return;
            }
            LogTrace.WriteInfo(string.Format("{0} [{1}]: OnDataChanged callback received {2} updates", this.GetType().Name, this.Name, collectioncount));
            List<EItem> changedItems = new List<EItem>(collectioncount);            
            if (additems != null)
            {
                // A List<EItem> is forwarded as it is, without checking whether its items are
                // active.
                foreach (EItem ei in additems)
                {
                    changedItems.Add(ei);
                }
            }
            else
            {               
                LogTrace.WriteInfo(string.Format("{0} [{1}] - OnDatachanged count: {2}", this.GetType().Name, this.Name,outputvalues.Count()));
                foreach (ItemValueResult itemValueResult in outputvalues)
                {
                    // Results without a ClientHandle cannot be mapped back to an item and are
                    // skipped.
                    if (itemValueResult.ClientHandle == null)
                    {
                        LogTrace.WriteInfo(GetType().Name + " [" + this.Name + "]: Subscription \"" + Name + "\" callback received an empty client handle for \"" + itemValueResult.ItemName + "\"");
                        continue;
                    }
                    if (itemValueResult.ClientHandle is EItem EI)
                    {
                        // Inactive items are ignored. Properties are set only for OPCItem, but any
                        // active EItem is still reported.
                        if (EI.Active)
                        {
                            (EI as OPCItem)?.SetProperties(itemValueResult);
                            changedItems.Add(EI);
                        }
                    }
                }                
            }            
            if (changedItems.Count > 0)
            {
                LogTrace.WriteInfo(string.Format("{0} [{1}]: OnDatachanged changed item count: {2}", this.GetType().Name, this.Name, changedItems.Count()));
                DataChanged?.Invoke(this, changedItems);
            }            
        }
        
        /// <summary>
        /// Call back to update the subscription when item values change in another server that shares information into the current item with the yield declaration.
        /// </summary>
        internal void OnDataChange(object sender, List<EItem> ItemsChanged)
        {
            // Null or empty input is ignored. Diagnostic items are passed through unchanged. Each
            // item is then looked up among this subscription's RedundantItem entries, and the
            // first one that contains it takes a copy of its Properties and is reported in its
            // place. The event keeps the original sender rather than this subscription.
            if (ItemsChanged == null || ItemsChanged.Count == 0) return;
            List<EItem> changedItems = new List<EItem>(ItemsChanged.Count);
            changedItems.AddRange(ItemsChanged.Where(i => i is DiagnosticItem));
            foreach(var item in ItemsChanged)
            {
                // Items without a matching RedundantItem are logged and skipped, including
                // diagnostic items already added above.
                EItem item1 = Items.FirstOrDefault(e => (e is RedundantItem ri) && ri.Contains(item));
                if(item1 == null)
                {
                    LogTrace.WriteWarning(GetType().Name + " [" + Name + "]: OnDataChange did not contain a redundant item that matches \"" + item.GetOriginalName + "\".");
                    continue;
                }
                if(item == null)
                {
                    LogTrace.WriteWarning(GetType().Name + " [" + Name + "]: OnDataChange contained a NULL item.");
                    continue;
                }
                item1.SetProperties(item.Properties);
                changedItems.Add(item1);
            }
            if (changedItems.Count > 0)
            {
                LogTrace.WriteInfo(string.Format("{0} [{1}]: OnDatachanged changed item count: {2}", this.GetType().Name, this.Name, changedItems.Count()));
                DataChanged?.Invoke(sender, changedItems);
            }
        }
        #endregion
        #region ---Local Synchronous Read Cycle---        
        /// <summary>
        /// Restarts the poll. Any existing timer is disposed, and a new one runs
        /// SynchronousPollThread at once with no period, so each tick schedules the next one
        /// itself.
        /// </summary>
        internal void StartSyncReadThread()
        {
            try
            {
                m_synctimer?.Dispose();
                m_synctimer = new Timer(SynchronousPollThread, null,0, Timeout.Infinite);                
            }
            catch(System.Exception e)
            {
                LogTrace.WriteError("131101201301 - Caught and error trying to kill the synch thread. Exception: " + e.Message);
            }
        }
        /// <summary>
        /// One poll tick, run on a thread-pool timer thread. While the server is Synchronous and
        /// the subscription is enabled and has items, it reads the OPC subscription's items and
        /// applies each result by ClientHandle type. It then raises DataChanged with the active
        /// items and re-arms the timer UpdateRate milliseconds later, so ticks never overlap and
        /// the interval counts from the end of the previous tick. Otherwise it disposes the timer
        /// and stops until StartSyncReadThread is called again.
        /// </summary>
        private void SynchronousPollThread(object state)
        {
            try
            {
                if ((Server.State == EServer.ServerState.Synchronous) && (Items.Count > 0 && Enabled))
                {
                    try
                    {                        
                        // Reads OPCSub.Items, the item list held by the OPC subscription, rather
                        // than this object's Items.
                        ItemValueResult[] results = OPCSub.Read(OPCSub.Items);
                        foreach (ItemValueResult i in results)
                        {
                            // ClientHandle holds the EItem given when the item was added.
                            // TrendItem and EVirtualItem are checked before falling back to
                            // OPCItem.
                            if (i.ClientHandle is TrendItem) (i.ClientHandle as TrendItem).SetProperties(i);
                            else if (i.ClientHandle is EVirtualItem) (i.ClientHandle as EVirtualItem).SetProperties(i);                            
                            else (i.ClientHandle as OPCItem).SetProperties(i);
                        }
                        if (DataChanged != null && Items.Where(i => i.Active).Count() > 0 && Enabled)
                            DataChanged(this, Items.Where(i => i.Active).ToList());                                             
                    }
                    catch (Exception e)
                    {
                        
                        // A read error is only logged; the timer is still re-armed below, so
                        // polling continues at the normal rate.
                        LogTrace.WriteError("Read error in Synchronous Update for subscription: " + this.Name + " Rate: " + this.UpdateRate.ToString() + ". Exception: " + e.Message);
                        LogTrace.WriteError("18041301 - Subscription.Items.Count: " + Items.Count().ToString() + " InnerCount: " + this.OPCSub.Items.Count().ToString());
                    }
                }
                else
                {
                    // Clearing the timer ends the poll chain, and the return skips the re-arm
                    // below.
                    if (m_synctimer != null)
                        m_synctimer?.Dispose();
                    m_synctimer = null;
                    return;
                }
                // Re-arms the one-shot timer for UpdateRate milliseconds. The null-conditional
                // call does nothing when the timer has been cleared.
                m_synctimer?.Change(UpdateRate, Timeout.Infinite);
            }
            catch(System.ObjectDisposedException ode)
            {
                
                // If the timer was disposed while this tick ran, for example by
                // StartSyncReadThread on another thread, Change throws ObjectDisposedException,
                // and a new timer is created that ticks immediately.
                m_synctimer = new Timer(SynchronousPollThread, null, 0, Timeout.Infinite);
            }
        }
        #endregion
    }



    

}
