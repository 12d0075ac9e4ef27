using Resources.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Office.Interop.Excel;

namespace Resources
{
    /// <summary>
    /// This class is used for communication to and from Microsoft Excel
    /// </summary>
    [Serializable]
    public class ExcelServer : EServer
    {
        public bool Busy { get; set; }
        public bool Error { get; set; }

        /// <summary>
        /// reference to the excel.application process running
        /// </summary>
        [NonSerialized]
        private Microsoft.Office.Interop.Excel._Application m_excel;

        /// <summary>
        /// counter used to determine if ExpertTable should be removed due to Sheet Droping
        /// </summary>
        private int idroprefcount;

        private bool bdropbrowsing;
        /// <summary>
        /// Prefix for the identifiers built by CreateUniqueID.
        /// </summary>
        public string ExpertTableIdentifier = "OPCEXPERTTABLE";

        public ExcelServer(Resource parent, object pointer)
            : base(parent, pointer)
        {
            UserFriendlyName = "Microsoft Excel";
            BrowsePath = parent.BrowsePath + DirectoryPathSeparator + UserFriendlyName;
            DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
            ProgID = "Excel.Application";
            Guid clsid;
            // The CLSID is looked up from the ProgID; AppID takes whatever value comes back in
            // clsid.
            CommonInterfaces.Interfaces.CLSIDFromProgID(ProgID, out clsid);
            AppID = clsid;
            Busy = false;
            idroprefcount = 0;
            bdropbrowsing = false;
            Url = BrowsePath;
        }

        public string CreateUniqueID()
        {
            var guid = Guid.NewGuid();
            // Hyphens become underscores, so a GUID of 1b4e28ba-2fa1-... gives
            // OPCEXPERTTABLE_1b4e28ba_2fa1_...
            var expertTableIdent = guid.ToString().Replace("-", "_");
            expertTableIdent = expertTableIdent.Insert(0, ExpertTableIdentifier + "_");
            return expertTableIdent;
        }

        public override object ShallowCopy()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// This connects to the local Excel.Application
        /// </summary>
        public override void Connect()
        {
            Debugging.LogTrace.WriteInfo("Connecting to Excel");
            m_excel = null;

            try
            {
                // Attaches to an Excel instance that is already running rather than starting a new
                // one.
                m_excel = Marshal.GetActiveObject("Excel.Application") as Microsoft.Office.Interop.Excel.Application;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Error grabbing activeCOM object for Excel, Trying to start up an Excel Process...");
                // The HRESULT is compared as unsigned so the 0x8... code below can be matched.
                uint code = (uint)Marshal.GetHRForException(e); // (Error Code)
                // Only this code leads to launching Excel; StartAndConnect then calls Connect
                // again, so a successful attempt runs DoneConnect twice, once from the nested
                // Connect and once here.
                if (code == ((uint)0x800401E3))
                    StartAndConnect();
                else
                    CheckException(e, false);
            }
            // Runs even when the attach failed; with m_excel null it marks the server as Fail and
            // not connected.
            DoneConnect();
        }

        /// <summary>
        /// Checks if we have pinged the server and if it is up or not.
        /// </summary>
        /// <returns></returns>
        public override Opc.Da.ServerStatus CheckServerStatus()
        {
            Opc.Da.ServerStatus status = new Opc.Da.ServerStatus();
            Process excelProcess = null;
            status.VendorInfo = "Microsoft";
            try
            {
                // First throws when no EXCEL process exists, and that exception is what ends in
                // the failed state; the null check after it never applies. When several Excel
                // processes run, only the first one found is looked at.
                excelProcess = Process.GetProcesses().Where(p => (p.ProcessName == "EXCEL")).First();
                if (excelProcess == null)
                    throw new Exception("Not Running");
                status.StartTime = excelProcess.StartTime;
                if (excelProcess.Responding)
                    status.ServerState = Opc.Da.serverState.running;
                else
                    status.ServerState = Opc.Da.serverState.commFault;
            }
            catch (Exception)
            {
                status.ServerState = Opc.Da.serverState.failed;
            }
            return status;
        }

        /// <summary>
        /// Performs an update rate check against the server and returns updated values
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public override bool CheckUpdateRate(ref int rate)
        {
            // Every requested rate is accepted and left unchanged.
            return true;
        }

        /// <summary>
        /// This disconnectes from the Excel.Application
        /// </summary>
        public override void Disconnect()
        {
            // Subscriptions are disabled first so their polling loops stop before the book and
            // application COM objects are released.
            StopSyncThreads();
            StopMonitoring();
            Resources.ResourceInfo info;
            foreach (KeyValuePair<string, EBranch> kp in Branches)
                (kp.Value as ExcelBook).Release();

            if (m_excel != null)
            {
                try
                {
                    // Releases only this runtime wrapper; the Excel process itself keeps running.
                    Marshal.ReleaseComObject(m_excel);
                }
                catch (Exception e)
                {
                    CheckException(e, false);
                }
            }

            // Collecting and waiting for finalizers lets any COM wrappers that are no longer
            // referenced release their Excel references right away.
            m_excel = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Connected = false;
            State = ServerState.Disconnected;
            info = new Resources.ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            // Informational code, the same one ServerShutdown uses.
            info.ErrorCode = 0x87000000;
            info.Description = "Disconnected from " + UserFriendlyName + " successfully.";
            info.Date = DateTime.Now;
            ResourceInfo.EnqueueIfUnique(info);
        }

        /// <summary>
        /// Adds a subscription to the server
        /// </summary>
        /// <param name="sName">Name of subscription to add</param>
        /// <param name="active">The state of the subscription, if it is active or not</param>
        /// <param name="iUpdateRate"> the update rate that the subscription should perform at</param>
        /// <param name="bExists"> a boolean flag passed by reference that returns to indicate if the subscription already exists </param>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            bExists = false;
            ExcelSubsciption subscription = null;
            foreach (ExcelSubsciption sub in Subscriptions.Values)
            {
                // A subscription is reused only when both name and rate match; a name that matches
                // with a different rate creates a new object, and TryAdd then keeps the old one
                // under that key.
                if (sub.Name == sName && sub.UpdateRate == iUpdateRate)
                {
                    bExists = true;
                    subscription = sub;
                }
            }
            if (!bExists)
            {
                subscription = new ExcelSubsciption(this, sName, iUpdateRate);
                Subscriptions.TryAdd(subscription.Name, subscription);
            }
            return subscription;
        }

        /// <summary>
        /// Re Subscribes all the items that are currently in subscriptions.
        /// </summary>
        internal override void ReSubscribeItems()
        {
            // Subscriptions are cleared before the loop, and the loop throws on its first active
            // item, so a call with any active items ends in NotImplementedException. DoneConnect
            // makes this call whenever subscriptions exist.
            Subscriptions.Clear();
            int iipdaterate = 0;
            foreach (EItem item in ActiveItems.ToList())
            {
                iipdaterate = item.Properties.UpdateRate;
                throw new NotImplementedException("10/17/2016 item.Subscribe call was removed");
            }
        }

        /// <summary>
        /// Checks and logs an exception
        /// </summary>
        /// <param name="e">THe exception that needs to be logged</param>
        /// <param name="bSendMessage"> whether or not you need to send a message back to the user about this exception at this point.</param>
        /// <returns></returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            Debugging.LogTrace.WriteError("Full Error message for " + UserFriendlyName + ": " + Environment.NewLine + e.ToString());
            Resources.ResourceInfo info = new Resources.ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Error;
            // The HRESULT drives the switch that chooses the message.
            info.ErrorCode = (uint)Marshal.GetHRForException(e);
            switch (info.ErrorCode)
            {
                // RPC_E_SERVERCALL_RETRYLATER: Excel is refusing calls for the moment.
                case 0x8001010A:
                    // Excel is busy, e.g. the user is clicking inside it, changing a value or entering data.
                    info.Description = "This error occurs when Excel is busy performing an operation when OPC Expert attempted to communicate with it." + Environment.NewLine;
                    info.Description += "Clicking inside Excel, changing a value, or entering data can cause this error to occur.";
                    break;
                // This HRESULT can come from several exception types; only ExcelMissingException
                // gets the workbook-specific text.
                case 0x80131600:
                    if (e is ExcelMissingException)
                    {
                        info.Description = string.Format("Encountered an error connecting to the \"{0}\" workbook in {1}.", UserFriendlyName, Parent.UserFriendlyName);
                        info.Description += string.Format(Environment.NewLine + "Cause: The worksheet was likely deleted or closed.");
                        info.Description += string.Format(Environment.NewLine + "Suggested action: Reload the proper Excel save file with the \"{0}\" worksheet, or refresh the workbook to see updated list of worksheets.", UserFriendlyName);
                    }
                    else
                    {
                        info.Description += e.Message;
                    }
                    break;
                default:
                    // Codes not listed here take the base description and return early: nothing is
                    // enqueued here and bSendMessage is ignored.
                    info.Description += base.CheckException(e, false);
                    return info.Description;
            }

            ResourceInfo.EnqueueIfUnique(info);
            Debugging.LogTrace.WriteError("ExcelServer.cs CheckException method defines this error as: " + Environment.NewLine + info.Description);
            if (bSendMessage)
                SendMessage();
            return info.Description;
        }

        /// <summary>
        /// Removes a subscription from the server
        /// </summary>
        /// <param name="Subscription">The subscription that needs to be removed</param>

        public override void RemoveSubscription(ISubscription Subscription)
        {
            // Disabling the subscription ends its polling loop on the next check.
            RemoveDataChangedEvent(Subscription);
            UnSubscribeToItems(Subscription.Items.List, true);
        }

        /// <summary>
        /// Subscribes to the items in the list
        /// </summary>
        /// <param name="rItems"> List of items to subscribe to</param>
        /// <param name="iUpdateRate">iupdateRate of the subscription</param>
        /// <returns></returns>
        public override bool SubscribeToItems(List<EItem> rItems, ref int iUpdateRate)
        {
            bool bExists = true;
            // The subscription is named after its rate, so every call with the same rate shares
            // one subscription.
            ISubscription subscription = AddSubscription(iUpdateRate.ToString(), true, ref iUpdateRate, ref bExists);
            // A polling thread is started only for a subscription that is new; an existing one
            // already has a thread running.
            if (subscription != null)
            {
                subscription.Enable(true);
                subscription.AddItems(rItems);
                subscription.EnableItems(rItems, true);
                if (!bExists)
                    AddDataChangedEvent(subscription);
                // Items added to an existing subscription are read right away, which gives them a
                // value before the next poll.
                if (bExists)
                    rItems.ForEach(i => i.Read());
            }
            // Items are marked Asynchronous even when no subscription was returned.
            rItems.ForEach(i => i.State = EItem.ItemState.Asynchronous);
            // Except keeps ActiveItems free of duplicates when items are subscribed again.
            ActiveItems.AddRange(rItems.Except(ActiveItems));
            return true;
        }

        /// <summary>
        /// Unsubscribes the selected items from the server
        /// </summary>
        /// <param name="rItems">List of items to remove</param>
        /// <param name="bDeleteSubscription">Whether or not the subscription should be deleted if no items remain</param>
        public override void UnSubscribeToItems(List<EItem> rItems, bool bDeleteSubscription)
        {
            foreach (ExcelItem item in rItems)
            {
                try
                {
                    // First throws when no subscription holds the item; the empty catch skips that
                    // item, so the loop carries on with the rest.
                    if (Subscriptions.Values.First(s => s.Items.Contains(item)).Items.Remove(item))
                        item.State = EItem.ItemState.Disconnected;
                }
                catch
                { 
                }
            }
            if (bDeleteSubscription)
            {
                // ToList takes a snapshot so removing entries does not change the collection being
                // enumerated.
                foreach (ISubscription sub in Subscriptions.Values.Where(c => c.Items.Count == 0).ToList())
                {
                    ISubscription subs;
                    Subscriptions.TryRemove(sub.Name, out subs);
                }
            }

        }

        /// <summary>
        /// Returns child objects for the browse panel
        /// </summary>
        /// <returns></returns>
        public override List<Resource> Browse()
        {
            Debugging.LogTrace.WriteInfo("Entering Browse for ExcelServer");
            if (!Connected)
                Connect();
            // Connect can fail without throwing, so Connected is checked again before Excel is
            // used.
            if (!Connected)
                return new List<Resource>();
            // Books marked failed by ReInitializeCOMPointers are removed first, so a book that was
            // reopened under the same name is added again as new.
            DeleteAllFailedWorkbooks();
            try
            {

                foreach (Workbook wb in m_excel.Workbooks)
                {
                    // Books are matched by name, since COM references change across reconnects.
                    if (!WorkBookExists(wb))
                    {
                        ExcelBook b = new ExcelBook(this, wb, wb.Name);
                        Branches.Add(b.GetIdentifier(), b);
                    }
                }
            }
            catch (Exception)
            { }
            if (Branches.Count > 0 && AutoMonitorServer)
            {
                Debugging.LogTrace.WriteInfo("Found " + Branches.Count.ToString() + " Workbooks, starting monitoring of them");
                StartMonitoring();
            }
            List<Resource> rTemp = new List<Resource>();
            rTemp.AddRange(Branches.Values.Cast<Resource>());
            return rTemp;
        }

        /// <summary>
        /// Returns child objects for the browse panel
        /// </summary>
        /// <param name="rLevel">Level to use to browse</param>
        /// <returns></returns>
        public override List<Resource> Browse(Resource rLevel)
        {
            return Browse();
        }

        /// <summary>
        /// Calls Read() on all supplied items, and returns an item result for each item.
        /// </summary>
        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            List<ItemContainer> lReturn = new List<ItemContainer>();
            foreach (ExcelItem item in lItems)
            {
                // Every item is reported Good, whatever the outcome of its read.
                item.Read();
                lReturn.Add(new ItemContainer(item, Opc.Ua.StatusCodes.Good));
            }
            return lReturn;
        }

        public override bool StartMonitoring()
        {
            // Returns true right away when monitoring is already running.
            if (IsMonitoring)
                return IsMonitoring;
            try
            {
                foreach (ExcelBook b in Branches.Values.Cast<ExcelBook>())
                    b.SetClosedEvent();
                ServerThread = new Thread(Monitor);
                ServerThread.IsBackground = true;
                ServerThread.Start();
                // Events are turned on only after the thread has started; if this throws, the
                // thread keeps running while IsMonitoring is set to false.
                m_excel.EnableEvents = true;
                IsMonitoring = true;
            }
            catch (Exception e)
            {
                CheckException(e, false);
                IsMonitoring = false;
            }
            return IsMonitoring;
        }

        /// <summary>
        /// Method that is called when the user requests that they want to stop monitoring the
        /// current excel server.
        /// </summary>
        /// <returns>True on success</returns>
        public override bool StopMonitoring()
        {
            try
            {
                foreach (ExcelBook b in Branches.Values.Cast<ExcelBook>())
                    b.RemoveClosedEvent();
                IsMonitoring = false;
            }
            catch (Exception e)
            {
                CheckException(e, false);
                IsMonitoring = false;
            }
            return !IsMonitoring;
        }

        /// <summary>
        /// Handles a shutdown request from the server and disconnects from it
        /// </summary>
        /// <param name="sreason"></param>
        protected override void ServerShutdown(string sreason)
        {
            Resources.ResourceInfo info = new Resources.ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            info.Source = GetType().Name;
            info.MessageLevel = Resources.ResourceInfo.Level.Information;
            info.ErrorCode = 0x87000000;
            info.Description = "Received a disconnection request (shutdown event) from " + UserFriendlyName + " on " + Computer.UserFriendlyName + ".  Server says: \"" + sreason + "\"";
            ResourceInfo.EnqueueIfUnique(info);
            SendMessage();
            // The message is sent before Disconnect, which queues its own disconnected notice.
            Disconnect();
        }

        /// <summary>
        /// Adds a data changed event for the subscription
        /// </summary>
        /// <param name="subscription"></param>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            subscription.Enable(true);
            StartSyncReadThread(subscription);
        }

        /// <summary>
        /// Removes a dat changed event for the subscription
        /// </summary>
        /// <param name="subscription"></param>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            subscription.Enable(false);
        }

        /// <summary>
        /// Stops all excel synch threads
        /// </summary>
        private void StopSyncThreads()
        {
            foreach (var sub in Subscriptions.Values)
                sub.Enable(false);
        }

        /// <summary>
        /// Starts a sync thread for the given excel subscription
        /// </summary>
        /// <param name="sub"></param>
        private void StartSyncReadThread(ISubscription sub)
        {
            // A subscription built elsewhere is registered so StopSyncThreads can reach it.
            if (!Subscriptions.ContainsKey(sub.Name))
                Subscriptions.TryAdd(sub.Name, sub);
            //Start a synch read rate thread for each subcription.
            foreach (EItem item in sub.Items)
                item.State = EItem.ItemState.Asynchronous;
            // The thread is a foreground thread and ends only once the subscription is disabled,
            // emptied or disconnected.
            Thread SynchReadRateThread = new Thread(() => { SynchronousThread(sub); });
            SynchReadRateThread.Start();
        }

        /// <summary>
        /// The thread that reads the items of the subscription at its 
        /// specified rate
        /// </summary>
        /// <param name="sub"></param>
        private void SynchronousThread(ISubscription sub)
        {
            // All three conditions are checked only once per cycle, so it can take up to one
            // update rate in milliseconds before a stop is noticed.
            while (Connected && sub.Items.Count > 0 && sub.Enabled)
            {
				// Create copy of items; else if new item is added to subscription we get exception.
				var items = new List<EItem>(sub.Items);
				foreach (EItem item in items)
                {
                    item.Read();
                }
                // The sleep comes after the reads, so one cycle takes the update rate plus the
                // time the reads take.
                Thread.Sleep(sub.UpdateRate);
            }
            Debugging.LogTrace.WriteInfo("Ending updates for the " + sub.Name + " subscription");
        }

        /// <summary>
        /// This method is used for asynchronous operations
        /// </summary>
        private void Monitor()
        {
        }

        /// <summary>
        /// When connecting to the excel server, delete all workbooked that are in a failed state
        /// </summary>
        /// <returns>True on success</returns>
        private bool DeleteAllFailedWorkbooks()
        {
            // ToList takes a snapshot because Branches is changed inside the loop.
            foreach (EBranch b in Branches.Values.ToList())
            {
                if (b.BState == BaseState.Fail)
                {
                    b.Delete();
                    Branches.Remove(b.GetIdentifier());
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if the worksheet named sheetname exists
        /// </summary>
        /// <param name="sheetname"> worksheet to check for</param>
        /// <returns> the worksheet if found, null otherwise</returns>
        private ExcelSheet SheetExists(string sheetname)
        {
            foreach (KeyValuePair<string, EBranch> kv in Branches)
            {
                List<Resource> resources = kv.Value.EnumerateResources();
                foreach (Resource r in resources)
                {
                    // The first sheet with a matching name in any book is returned, so sheets with
                    // the same name in different books cannot be told apart.
                    if (r.UserFriendlyName == sheetname)
                        return r as ExcelSheet;
                }
            }
            return null;
        }

        /// <summary>
        /// get the active sheet from excel
        /// </summary>
        /// <returns></returns>
        private Worksheet GetActiveSheet()
        {
            return ((m_excel == null) ? null : m_excel.ActiveSheet as Worksheet);
        }

        /// <summary>
        /// Connects to excel, starting the process if it is not already open.
        /// This is done by trying to grab the Excel COM reference repeatedly (every second or so)
        /// until the application is started, then calling Connect().
        /// </summary>
        private void StartAndConnect()
        {
            Debugging.LogTrace.WriteInfo("Attempting to start the Excel process");
            // WaitForInputIdle waits only for the UI, so the loop below keeps polling until the
            // COM object is registered.
            var p = Process.Start("EXCEL.EXE");
            p.WaitForInputIdle();

            var retry = true;
            do
            {
                // There is no retry limit; if Excel never registers, this loop does not end.
                Thread.Sleep(1000);

                OnPropertyChanged(this, new PropertyChangedEventArgs("SetFocus"));
                try
                {
                    System.Object obj = Marshal.GetActiveObject("Excel.Application");
                    Debugging.LogTrace.WriteInfo("GetActiveObject complete");
                    // The reference is taken only to check that Excel is ready, then released;
                    // Connect takes its own.
                    Marshal.FinalReleaseComObject(obj);
                    retry = false;
                }
                catch
                {
                    Debugging.LogTrace.WriteInfo("Retrying to grab Excel reference");
                    retry = true;
                }
            } while (retry);
            Debugging.LogTrace.WriteInfo("Successfully grabbed reference");
            Connect();
        }
        /// <summary>
        /// Performs initialization steps that need to be performed upon successful connection to an Excel instance.
        /// </summary>
        private void DoneConnect()
        {
            if (m_excel != null)
            {
                Connected = true;
                State = ServerState.Asynchronous;
                // A hidden instance, for example one that was just started, is made visible so the
                // user can see it.
                if (!m_excel.Visible)
                {
                    m_excel.Visible = true;
                    OnPropertyChanged(this, new PropertyChangedEventArgs("SetFocus"));
                }
                // Old book wrappers point at the previous Excel instance and have to be rebound
                // before monitoring starts.
                if (Branches.Count > 0)
                    ReInitializeCOMPointers();
                if (Branches.Count > 0 && AutoMonitorServer)
                    StartMonitoring();

                // Reactivate the items still in the subscription. (We lost our connection to the server, hence lost our subsciption)
                if (Subscriptions.Count > 0)
                    ReSubscribeItems();
            }
            else
            {
                State = ServerState.Fail;
                Connected = false;
            }
        }

        /// <summary>
        /// On Excel disconnect/connect, the book references are no longer valid.
        /// This method is designed to find new workbook and worksheet references, and assign them to the workbooks.
        /// </summary>
        private void ReInitializeCOMPointers()
        {
            List<string> lsBooks = new List<string>();
            // reinitialize the items in the collection
            IEnumerator bl = m_excel.Workbooks.GetEnumerator();
            try
            {
                while (bl.MoveNext())
                {
                    Workbook book = (Workbook)bl.Current;
                    lsBooks.Add(book.Name);
                    if (Branches.Values.ToList().Exists(b => b.UserFriendlyName == book.Name))
                    {
                        (Branches.Values.First(b => b.UserFriendlyName == book.Name) as ExcelBook).ReInitializeCOMPointer(book);
                    }
                }
            }
            finally
            {
                // The COM enumerator is disposed even if reading a book throws.
                IDisposable disposable = bl as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

            //find Workbooks in OPCExpert that are not current, set them as failed
            foreach (KeyValuePair<string, EBranch> b in Branches)
            {
                if (!lsBooks.Contains(b.Value.UserFriendlyName))
                {
                    // Books missing from Excel are marked Fail; the next Browse deletes them.
                    b.Value.BState = Resource.BaseState.Fail;
                    b.Value.CheckException(new ExcelMissingException("Workbook not found."), false);
                }
                else
                    b.Value.BState = Resource.BaseState.None;
            }
        }

        /// <summary>
        /// Drop Method called when excel browse is selected and user drops in target
        /// Browse on excel sheet based on location of drop.
        /// </summary>
        /// <param name="oTarg">the location to browse from</param>
        private void DropBrowse(object oTarg)
        {
            Debugging.LogTrace.WriteInfo("DropBrowse Fired");
            Microsoft.Office.Interop.Excel.Range RangeTarg = oTarg as Microsoft.Office.Interop.Excel.Range;
            string name = null;
            // Relies on Excel having an active worksheet; a chart sheet or no sheet makes this a
            // null dereference.
            ExcelSheet sTemp = SheetExists(GetActiveSheet().Name);
            if (sTemp == null)
            {
                if (Branches.Count == 0)
                    Browse();
                foreach (KeyValuePair<string, EBranch> b in Branches)
                    b.Value.Browse();

                //sheet still does not exist?
                sTemp = SheetExists(GetActiveSheet().Name);
            }

            Debugging.LogTrace.WriteInfo("Grabbing Table Name..");
            if (sTemp != null)
                name = sTemp.GetCellName(RangeTarg.Column, RangeTarg.Row);

            if (name != null)
            {
                Debugging.LogTrace.WriteInfo("Found Name: " + name);
                if (sTemp != null)
                {
                    Debugging.LogTrace.WriteInfo("Browsing sheet with Name");
                    ExcelTable table = sTemp.Browse(name, RangeTarg) as ExcelTable;
                    // The cast result is used without a null check.
                    table.Browse();
                    OnPropertyChanged(table, new PropertyChangedEventArgs("ExcelDrop"));
                }
            }
            else
                Debugging.LogTrace.WriteInfo("Table name is null."); //Couldn't get a name for the given location in Excel.
        }

        /// <summary>
        /// Stops listening for a drop: Sheet_Change is unhooked from the active sheet and the drop
        /// counter is set to refcount.
        /// </summary>
        private void StopListenForDrop(int refcount)
        {
            idroprefcount = refcount;
            Worksheet sheet = GetActiveSheet();
            if (sheet != null)
                sheet.Change -= Sheet_Change;
        }

        /// <summary>
        /// this method is fired when the sheet changes
        /// </summary>
        /// <param name="Target"></param>
        private void Sheet_Change(Microsoft.Office.Interop.Excel.Range Target)
        {
            // Drop listening is stopped first so a single drop triggers only one browse.
            StopListenForDrop(0);
            // The flag blocks a second browse thread; it is never cleared in the code shown.
            if (!bdropbrowsing)
            {
                bdropbrowsing = true;
                Thread dropBrowseThread = new Thread(new ParameterizedThreadStart(DropBrowse));
                dropBrowseThread.IsBackground = true;
                dropBrowseThread.Start(Target);
            }
        }

        /// <summary>
        /// A function that returns the ExcelBook out of "Branches" collection
        /// based on the COM pointer passed. Needed because Excel COM pointers changes
        /// every time OPC Expert disconnects and re-connects, therefore we need to
        /// identify our workbook without using COM pointer.
        /// </summary>
        /// <param name="Wb"></param>
        /// <returns></returns>
        private ExcelBook GetWorkbookFromCOMPointer(Workbook Wb)
        {
            if (WorkBookExists(Wb))
                return Branches.Values.First(b => b.UserFriendlyName == Wb.Name) as ExcelBook;
            else
                return null;
        }

        /// <summary>
        /// A function to see if a given workbook exists in our ExcelServer collection below, return true if yes.
        /// </summary>
        /// <param name="book">The workbook you want to check.</param>
        /// <returns></returns>
        private bool WorkBookExists(Workbook book)
        {
            // Books are compared by name, because the COM references are not stable across
            // reconnects.
            return Branches.Values.ToList().Exists(b => b.UserFriendlyName == book.Name);
        }
}

}
