/*
 * Feeds live and historical tag values into SQL Server tables, and adds table columns when new
 * items appear. LiveUpdate queues incoming CSV-style lines. ExecuteLiveThread drains them and
 * keeps the latest line per item, and LiveInnerReading and PushLive turn them into batched UPDATE
 * statements. CatchUpHistory pulls older lines through the historyrequest delegate, parses them
 * with ParseItemUpdate, hands them to WriteHistory and records its position with WriteLastMessage.
 * Every statement goes through one shared handoff: under oWriteLock a method sets
 * _CurrentSQLConnection, _bWaitingForResponse and _CurrentQuery, polls until _CurrentQuery is
 * emptied, then reads _iAffectedRows. The Items dictionary, keyed by alias, decides which lines
 * are recognised and which columns exist.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using static CommonInterfaces.Interfaces;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Resources.InterProcess;
using Expert_Server_Configuration;
using System.Xml.Serialization;
using Opc.Ae;
using Opc.Ua;
using Debugging;

namespace Resources
{
    public partial class SQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        /// <summary>
        /// Builds SQLItems for the given items whose aliases are not yet in Items and adds matching
        /// columns to the HistoricalData table (Excel-friendly historical mode only) and to the
        /// RealTimeData table. The new items are registered only when no ALTER failed and the
        /// server is connected.
        /// </summary>
        public void ReInitializeItemAddedNEWItemInfo(List<UAItem> _PossibleNewItems)
        {
            LogTrace.WriteImportantInfo("22102001 - ReInitialized called from new ItemAdded - " + _PossibleNewItems.Count().ToString()
                + ". Current Items: " + Items.Count().ToString());
            bool bError = false;
            // New items are grouped by their source server, and both ALTER statements and the
            // final registration walk this same set.
            Dictionary<EServer, List<EItem>> ListNewItems = new Dictionary<EServer, List<EItem>>();
            foreach (UAItem item in _PossibleNewItems)
            {

                // The item's Value is read as browse-path text; a null Value passes null on to
                // GetItemInformation.
                string sBrowsePath = item.Properties.Value?.ToString();


                ItemInformation item_info = ItemInformation.GetItemInformation(sBrowsePath);

                // Items is keyed by alias, so an item whose DestinationAlias already exists is
                // skipped and gets no new column.
                if (!Items.ContainsKey(item_info.DestinationAlias))
                {
                    // The table name is copied from the first entry of Items, so Items must be
                    // non-empty and that entry must be an SQLItem; otherwise ElementAt throws, or
                    // the 'as' cast yields null and reading Settings throws.
                    SQLItem _NewSQLItem = new SQLItem(this, item_info.SourceName, item_info.SourceItemID, (Items.ElementAt(0).Value as SQLItem).Settings.TableName, item.Properties);
                    _NewSQLItem.Alias = item_info.DestinationAlias;
                    if (!ListNewItems.ContainsKey(item.Server)) ListNewItems.Add(item.Server, new List<EItem>());
                    ListNewItems[item.Server].Add(_NewSQLItem);
                }
            }

            // In the other historical layout, WriteHistory writes the alias inside each row tuple
            // rather than as a column name, so only the Excel-friendly layout gets per-item
            // columns here.
            if (bHistoricalTable)
            {
                if (bHistoricalExcelFriendly)
                {

                    string sCreateHistoryColumns = "ALTER TABLE History.dbo.HistoricalData ADD ";


                    foreach (KeyValuePair<EServer, List<EItem>> _Server in ListNewItems)
                    {
                        foreach (EItem _Item in _Server.Value)
                        {
                            // The column type is chosen from the lower-cased CLR type name. For
                            // example, a Double item with alias Flow adds "[Flow] FLOAT(38)
                            // NULL,". Every integer width maps to INT, Byte and SByte map to
                            // varchar, and unknown types fall to the varchar default of
                            // ValueColumnSize characters.
                            switch (_Item.Properties.DataType.Name.ToLower())
                            {
                                case "datetime":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] DATETIME NULL,";
                                    break;
                                case "byte":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "sbyte":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "int32":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "uint32":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "int16":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "uint16":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "int64":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "uint64":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] INT NULL,";
                                    break;
                                case "single":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] FLOAT(38) NULL,";
                                    break;
                                case "double":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] FLOAT(38) NULL,";
                                    break;
                                case "char":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] CHAR(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "boolean":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] BIT NULL,";
                                    break;
                                case "bool":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] BIT NULL,";
                                    break;
                                case "object":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "eventnotification":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "string":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                                case "decimal":
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] DECIMAL(38) NULL,";
                                    break;
                                default:
                                    sCreateHistoryColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                    break;
                            }
                        }
                    }
                    // Drops the trailing comma of the last column clause, so two items give
                    // "...ADD [A] INT NULL,[B] BIT NULL". With no new items the string still ends
                    // in the prefix's space, and that space is what gets removed.
                    sCreateHistoryColumns = sCreateHistoryColumns.Remove(sCreateHistoryColumns.Length - 1, 1);
                    // Holding oWriteLock for the whole wait keeps only one query pending at a
                    // time, so no other writer can replace _CurrentQuery before it has been
                    // consumed.
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;                        
                        _bWaitingForResponse = true;
                        // The wait ends only once _CurrentQuery has been emptied by whatever
                        // consumes it. There is no timeout, so this thread blocks until then.
                        _CurrentQuery = sCreateHistoryColumns.ToString();
                        while (_CurrentQuery != "") Thread.Sleep(100);
                        // A value of -1 in _iAffectedRows is taken as a failed statement. bError
                        // then stops the new items from being registered, although the
                        // RealTimeData ALTER below still runs.
                        if (_iAffectedRows == -1)
                        {
                            _bWaitingForResponse = false;
                            bError = true;
                        }
                        else _bWaitingForResponse = false;
                    }
                }
            }

            if (bRealTimeTable)
            {
                // Uses the same type mapping as for HistoricalData, but RealTimeData gets the
                // columns whenever the real-time table is enabled, whatever the Excel-friendly
                // setting.
                string sCreateRealtimeColumns = "ALTER TABLE History.dbo.RealTimeData ADD ";
                foreach (KeyValuePair<EServer, List<EItem>> _Server in ListNewItems)
                {
                    foreach (EItem _Item in _Server.Value)
                    {
                        switch (_Item.Properties.DataType.Name.ToLower())
                        {
                            case "datetime":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] DATETIME NULL,";
                                break;
                            case "byte":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                            case "sbyte":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                            case "int32":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "uint32":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "int16":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "uint16":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "int64":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "uint64":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] INT NULL,";
                                break;
                            case "single":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] FLOAT(38) NULL,";
                                break;
                            case "double":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] FLOAT(38) NULL,";
                                break;
                            case "char":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] CHAR(" + ValueColumnSize + ") NULL,";
                                break;
                            case "boolean":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] BIT NULL,";
                                break;
                            case "bool":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] BIT NULL,";
                                break;
                            case "object":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                            case "eventnotification":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                            case "string":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                            case "decimal":
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] DECIMAL(38) NULL,";
                                break;
                            default:
                                sCreateRealtimeColumns += "[" + _Item.Alias + "] varchar(" + ValueColumnSize + ") NULL,";
                                break;
                        }
                    }
                }
                sCreateRealtimeColumns = sCreateRealtimeColumns.Remove(sCreateRealtimeColumns.Length - 1, 1);
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = sCreateRealtimeColumns.ToString();
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    // A failure here also sets bError, so items are added only when every enabled
                    // ALTER reported a row count other than -1.
                    if (_iAffectedRows == -1)
                    {
                        _bWaitingForResponse = false;
                        bError = true;
                    }
                    else _bWaitingForResponse = false;
                }
            }
            if (!bError)
            {
                // Items are registered under their Alias only while connected. When disconnected,
                // the columns may already exist but the items stay out of Items, so a later call
                // treats them as new again.
                if (Connected)
                {
                    foreach (KeyValuePair<EServer, List<EItem>> _Server in ListNewItems)
                    {
                        foreach (EItem _Item in _Server.Value)
                            Items.Add(_Item.Alias, _Item);
                    }
                }
            }
        }

        /// <summary>
        /// Reconnects, then runs the catch-up loop from the message ID returned by
        /// CheckForLastMessageID. CatchUpHistory returns only when bInitialized turns false or when
        /// historical storage is off.
        /// </summary>
        private void CatchUpThread()
        {
            Reconnect(0);
            CatchUpHistory(CheckForLastMessageID());
        }

        //This Catchup History will update local history from live values, data will be written to the database.
        private void CatchUpHistory(int startmessage)
        {
            // Each pass fetches a batch of lines from startmessage and writes them. startmessage
            // advances only when the write succeeded and the connection is still up, so a failed
            // batch is requested again on the next pass.
            while (bInitialized)
            {
                try
                {
                    if (_Connected)
                    {
                        // The source's newest message ID. It is compared with startmessage to
                        // detect a reset source, and it becomes the new start position when a
                        // batch yields no values.
                        long iCurrentLastMessageID = requestLastMessage.Invoke();
                        string sFileName = "";
                        if (iCurrentLastMessageID == 0 && startmessage > 1)
                        {
                            //Backup or databse messed up so we will Catchup from 0
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = _SQLConnection;
                                _bWaitingForResponse = true;                                
                                // The delete targets the History database while the insert targets
                                // the UserFriendlyName database. No row count is checked, and
                                // startmessage drops to 0 regardless of the outcome.
                                _CurrentQuery = "delete from History.dbo.StoreAndForward; Insert INTO " + UserFriendlyName + ".dbo.StoreAndForward (MessageID,FileName) Values(0,'');";
                                while (_CurrentQuery != "") Thread.Sleep(100);
                                _bWaitingForResponse = false;
                                startmessage = 0;
                            }
                        }
                        // Requests lines from startmessage, with the other arguments fixed at -1,
                        // 10000 and false. A null or empty queue, or one whose first line is null,
                        // is skipped, and the loop waits and asks again.
                        Queue<string> _CatchUpHistory = historyrequest.Invoke(startmessage, -1, 10000, false);
                        bool bError = false;
                        if (_CatchUpHistory != null && _CatchUpHistory.Count > 0)
                        {
                            if (_CatchUpHistory.Peek() != null)
                            {
                                List<ItemContainer> _Values = new List<ItemContainer>();

                                // Lines named "*" parse into containers with no item. Their
                                // timestamp is kept here and stamped as ServerTimeStamp on every
                                // item line that follows, until the next "*" line; item lines
                                // before the first "*" get DateTime's default value.
                                DateTime _HistoryServerTimeStamp = new DateTime();
                                foreach (string line in _CatchUpHistory)
                                {
                                    if (line != null)
                                    {
                                        try
                                        {
                                            ItemContainer _Container = ParseItemUpdate(line);
                                            if (_Container != null && _Container.Item != null)
                                            {
                                                _Container.ServerTimeStamp = _HistoryServerTimeStamp;
                                                _Values.Add(_Container);
                                            }
                                            else if (_Container != null)
                                                _HistoryServerTimeStamp = _Container.SourceTimeStamp;
                                            // The file name follows the last line processed and is
                                            // null if that line did not parse. This is the name
                                            // WriteLastMessage stores when the batch has no
                                            // values.
                                            sFileName = _Container != null ? _Container.CSVFileName : null;
                                            if (_Container == null)
                                            {
                                                //To check this further, if this prints out weirdly, it means that an item HAS accidentally been found
                                                LogTrace.WriteError("24110701 - There was an error trying to catch up History, an item was found that we do not have in our configuration yet from live. Details of message: " + line);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A single line that throws abandons the whole batch:
                                            // nothing is written and startmessage stays, so the
                                            // same batch is fetched again on the next pass.
                                            bError = true;
                                            LogTrace.WriteError("22100701 - There was an error trying to catch up History, an item was found that we do not have in our configuration yet from live. Exception: " + ex.Message +
                                                ". Details of message: " + line);
                                            break;
                                        }
                                    }
                                }
                                if (!bError && _Values.Count > 0)
                                {
                                    // The next request starts from the MessageID of the last
                                    // written value; for example, values with IDs 101 to 250 set
                                    // startmessage to 250.
                                    if (WriteHistory(_Values) && _Connected)
                                    {
                                        //Succeeded
                                        startmessage = _Values[_Values.Count - 1].MessageID;
                                    }
                                }
                                else if (!bError && _Values.Count == 0)
                                {
                                    // A batch holding only markers or unknown items writes no
                                    // values. It still saves the source's newest ID and the last
                                    // file name, then moves startmessage there so those lines are
                                    // not requested again.
                                    WriteLastMessage(iCurrentLastMessageID, sFileName);
                                    if (_Connected)
                                        startmessage = (int)iCurrentLastMessageID;
                                }
                            }
                        }
                        //Let the database write rest
                        Thread.Sleep(1000);
                        // With HistoricalData disabled, the loop ends after its first connected
                        // pass, so catch-up runs once; while disconnected it keeps polling every
                        // 100 ms.
                        if (!bHistoricalTable)
                        {
                            LogTrace.WriteImportantInfo("22112401 - We are not storing Historical Data.");
                            return;
                        }
                    }
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    // Any exception in a pass is logged, and the loop retries after a second with
                    // the same startmessage.
                    LogTrace.WriteError("There was an error trying to catch up History. Exception: " + ex.Message);
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        //Function that describes the structure of ITEM,Value,QUALITY,TimeStamp,MessageID and converts that into a datatype ItemContainer
        private ItemContainer ParseItemUpdate(string line)
        {
            // Returns a container for a known item, a container with a null item for a "*" marker,
            // or null for anything else; callers tell these apart through Item.
            ItemContainer _Container;
            try
            {
                bool bAssertTrue;
                // A line is rejected when it is empty, has fewer than three commas, or equals the
                // CSV header text. For example, "A,1,0" has two commas and gives null.
                if (!string.IsNullOrEmpty(line) && line.Count(c => c == ',') >= 3 && line != "Name, Value, Quality, Timestamp, MessageID") //Identified that 1% chance we might have an InComingRequest Backup with framesize of 1... to be changed in the future we will have to make this more reliable.
                    bAssertTrue = false;
                else bAssertTrue = true;

                if (bAssertTrue)
                {
                    return null;
                }
            }
            catch (IOException ex)
            {
                // An IOException becomes a null result, while an OutOfMemoryException (below) is
                // logged and rethrown to the caller.
                LogTrace.WriteError("A IOException occurred in the ParseItemUpdate: " + ex.ToString());
                return null;
            }
            catch (OutOfMemoryException ex)
            {
                LogTrace.WriteError("A OutOfMemoryException occurred in the ParseItemUpdate: " + ex.ToString());
                throw ex;
            }

            if (!line.Contains(','))
            {
                _Container = null;
            }
            else
            {
                // The six fields are used in order as item name, value, quality, timestamp,
                // message ID and CSV file name. For a line such as
                // "Pump1,3.2,0,<time>,57,log.csv", that gives item Pump1, value "3.2", quality 0
                // and MessageID 57.
                List<string> _Descriptors = SplitLineInformation(line, 6);
                string _QualityItem = _Descriptors[0];
                string _Value = _Descriptors[1];
                string _TagQuality = _Descriptors[2];
                string _TimeStamp = _Descriptors[3];
                string _MessageID = _Descriptors[4];
                string _CSVFileName = _Descriptors[5];

                // Names not in Items are dropped except "*", which becomes a marker container with
                // no item, an empty value and quality 0. Its timestamp is parsed without the "Z"
                // suffix used for item lines.
                if (!Items.ContainsKey(_QualityItem))
                {
                    //Adding * handling here
                    if (_QualityItem == "*") //We are looking for a time to start backup of written historical data from
                    {
                        _Container = new ItemContainer((EItem)null, "", 0, DateTime.Parse(_TimeStamp), Int32.Parse(_MessageID),_CSVFileName);
                    }
                    else
                        _Container = null;
                }
                else
                {
                    try
                    {
                        // If Items itself has a "*" key, the marker gets a blank SQLItem instead
                        // of null, so CatchUpHistory treats it as a value rather than as a
                        // timestamp marker.
                        if (_QualityItem == "*")
                        {
                            _Container = new ItemContainer((EItem)new SQLItem(), "", 0, DateTime.Parse(_TimeStamp), Int32.Parse(_MessageID),_CSVFileName);
                        }
                        else
                        {
                            EItem Item = null;
                            Item = Items[_QualityItem];
                            // The appended Z makes DateTime.Parse read the time as UTC. A quality
                            // that is not a UInt32, a bad time or a bad message ID throws here and
                            // becomes null in the catch below.
                            DateTime _RealTimeStamp = DateTime.Parse(_TimeStamp + "Z");
                            _Container = new ItemContainer(Item, _Value, UInt32.Parse(_TagQuality), _RealTimeStamp, Int32.Parse(_MessageID),_CSVFileName);
                        }
                    }
                    catch (MissingMemberException ex)
                    {
                        // MissingMemberException is passed on to the caller instead of being
                        // turned into null.
                        throw ex;
                    }
                    catch (Exception)
                    {
                        //A current item, that should not be read might be, we should make selecting the values tfrom CSV more robust, to avoid erros being caught
                        _Container = null;
                    }
                }
            }
            return _Container;
        }
        
        //From live this function receives items that are in a certain order, adds them to the UI and queue's them up on the local Live DB.
        public List<ItemContainer> LiveUpdate(Queue<string> livelineupdates)
        {
            // Queues the incoming lines for ExecuteLiveThread and returns one container per known
            // item; the database writes happen later on that thread.
            List<ItemContainer> livecontainer = new List<ItemContainer>();
            // oLiveLock guards _LiveLineUpdates against ExecuteLiveThread, which drains it under
            // the same lock. ToArray copies the lines, so the caller's queue is left unchanged.
            lock (oLiveLock)
            {
                // Multiple Lines of Item Updates
                foreach (string lineupdate in livelineupdates.ToArray())
                    _LiveLineUpdates.Enqueue(lineupdate);
            }
            //Before operation happen we add these items into the UI
            if (Connected)
            {
                // While connected, every item in Items is returned, not just those named in the
                // lines: each gets StatusCode 0, quality 192 and source time set to now. When not
                // connected, the list is empty and the items are untouched.
                foreach (EItem _Item in Items.Values)
                {
                    livecontainer.Add(new ItemContainer(_Item, (StatusCode)0));
                    _Item.Properties.SetQuality(192u);
                    _Item.Properties.SourceTimestamp = DateTime.UtcNow;
                }
            }     
            return livecontainer;
        }

        //Thread specific function that executes Livereading at an interval
        public void ExecuteLiveThread()
        {
            // Runs until aborted. Every 100 ms or so it moves queued lines into _TempLiveItems and
            // writes them through LiveInnerReading.
            try
            {
                _ExecuteLiveThreadBool = true;
                while (true)
                {
                    lock (oLiveLock)
                    {
                        // Lines are keyed by their first field, so only the latest line per item
                        // survives a cycle. For example, "A,1,..." followed by "A,2,..." leaves
                        // only the second for writing.
                        while (_LiveLineUpdates.Count() > 0)
                        {
                            string lineupdate = _LiveLineUpdates.Dequeue();
                            string[] updates = SplitLineInformation(lineupdate, 5).ToArray();
                            _TempLiveItems[updates[0]] = updates;
                        }

                    }
                    // The write runs outside oLiveLock, so LiveUpdate can keep queuing lines while
                    // the database call waits.
                    LiveInnerReading();
                    // Cleared after each write, so a cycle's values are written once whether or
                    // not the write succeeded.
                    _TempLiveItems.Clear();
                    Thread.Sleep(100);
                }
            }
            catch (ThreadAbortException)
            {
                // On abort the thread reference is dropped; the finally block clears the running
                // flag on any exit.
                _ExecuteLiveThread = null;
            }
            finally
            {
                _ExecuteLiveThreadBool = false;
            }
        }

        //Live Inner Reading will communicate with the SQLDatabase and write 
        public List<EItem> LiveInnerReading()
        {
            // Turns the current _TempLiveItems into alias-table and real-time-table updates in
            // batches of 200, and returns the items whose properties were set.
            List<EItem> LiveUpdateList = new List<EItem>();
            try
            {
                // bWritingLive stays true while this runs and is reset in finally on every return
                // path, including the early ones.
                bWritingLive = true;
                //Read and Write current values from TempLiveLineUpdates
                //Inner Live Loop again this time loop through different items, to find SourceUpdates
                if (_TempLiveItems.Count() == 0 || !_Connected)
                {
                    return new List<EItem>();
                }

                // With neither target table enabled nothing is written, and SetItemProperties is
                // not applied either, so item properties are not refreshed.
                if (!bAliasTable && !bRealTimeTable)
                {
                    return new List<EItem>();
                }

                Dictionary<string, string> _LatestRealTimeTableQueryAliasItem = new Dictionary<string, string>();
                Dictionary<string, string> _LatestRealTimeTableQueryAliasValues = new Dictionary<string, string>();
                Dictionary<string, string> _GroupUpdate = new Dictionary<string, string>();

                //Alias Query Elements
                Dictionary<string, string> _LatestAliasTableQueryValues = new Dictionary<string, string>();
                Dictionary<string, string> _LatestAliasTableQueryQualities = new Dictionary<string, string>();
                Dictionary<string, string> _LatestAliasTableQueryTimeStamps = new Dictionary<string, string>();
                Dictionary<string, string> _LatestAliasTableQueryWhereClause = new Dictionary<string, string>();

                // iForeach counts every entry, including the "*" and unknown ones skipped below,
                // so a batch can hold fewer than 200 real updates.
                int iForeach = 0;
                foreach (KeyValuePair<string, string[]> tempitem in _TempLiveItems)
                {
                    iForeach++;
                    string[] updates = tempitem.Value;
                    if (updates[0] == "*") //0 ITEM ID, 1 VALUE, 2 QUALITY, 3 TIMESTAMP, 4 MESSAGEID
                    {
                        continue; //Just skip this one, do not create the item, create it only for historical registration in UpdateHistory
                    }
                    if (!Items.ContainsKey(updates[0]))
                    {
                        continue; //Added because item might not be there.
                    }

                    //Get SQLItem we need DatabaseAlias from it!
                    SQLItem SQLItem = (SQLItem)Items[updates[0]];

                    //Set the item Properties, SQLItem casted as a regular Item and added to a list
                    SetItemProperties(SQLItem, updates);
                    LiveUpdateList.Add(SQLItem);
                    if (bAliasTable)
                    {
                        // Builds the CASE branches for the Items table, keyed by DatabaseAlias.
                        // The value is formatted by GetValueAsString with true, while quality and
                        // time are quoted. If two item IDs share a DatabaseAlias, the later one's
                        // fragments replace the earlier ones.
                        string sValue = " WHEN ID = '" + SQLItem.Settings.DatabaseAlias + "' THEN " + GetValueAsString(SQLItem.Properties.Value, true);
                        string sQuality = " WHEN ID = '" + SQLItem.Settings.DatabaseAlias + "' THEN '" + SQLItem.Properties.GetQuality() + "'";
                        string sTimeStamp = " WHEN ID = '" + SQLItem.Settings.DatabaseAlias + "' THEN '" + GetItemTime(SQLItem.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                        string sWhereBuilder = "'" + SQLItem.Settings.DatabaseAlias + "'";
                        if (!_LatestAliasTableQueryValues.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestAliasTableQueryValues.Add(SQLItem.Settings.DatabaseAlias, sValue);
                        else _LatestAliasTableQueryValues[SQLItem.Settings.DatabaseAlias] = sValue;
                        if (!_LatestAliasTableQueryQualities.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestAliasTableQueryQualities.Add(SQLItem.Settings.DatabaseAlias, sQuality);
                        else _LatestAliasTableQueryQualities[SQLItem.Settings.DatabaseAlias] = sQuality;
                        if (!_LatestAliasTableQueryTimeStamps.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestAliasTableQueryTimeStamps.Add(SQLItem.Settings.DatabaseAlias,sTimeStamp);
                        else _LatestAliasTableQueryTimeStamps[SQLItem.Settings.DatabaseAlias] = sTimeStamp;
                        if (!_LatestAliasTableQueryWhereClause.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestAliasTableQueryWhereClause.Add(SQLItem.Settings.DatabaseAlias, sWhereBuilder);
                        else _LatestAliasTableQueryWhereClause[SQLItem.Settings.DatabaseAlias] = sWhereBuilder;

                    }
                    //Real Time Table Query Elements
                    if (bRealTimeTable)
                    {
                        if (!_LatestRealTimeTableQueryAliasItem.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestRealTimeTableQueryAliasItem.Add(SQLItem.Settings.DatabaseAlias, "");
                        if (!_LatestRealTimeTableQueryAliasValues.ContainsKey(SQLItem.Settings.DatabaseAlias)) _LatestRealTimeTableQueryAliasValues.Add(SQLItem.Settings.DatabaseAlias, "");
                        if (!_GroupUpdate.ContainsKey(SQLItem.Settings.DatabaseAlias)) _GroupUpdate.Add(SQLItem.Settings.DatabaseAlias, "");
                        // Real-time fragments use the alias as a column name, so alias Flow gives
                        // "[Flow] = <value>," in _GroupUpdate. Only _GroupUpdate is handed on to
                        // PushLive.
                        _LatestRealTimeTableQueryAliasItem[SQLItem.Settings.DatabaseAlias] = "[" + SQLItem.Settings.DatabaseAlias + "],";
                        _LatestRealTimeTableQueryAliasValues[SQLItem.Settings.DatabaseAlias] = GetValueAsString(SQLItem.Properties.Value, false) + ",";
                        _GroupUpdate[SQLItem.Settings.DatabaseAlias] = "[" + SQLItem.Settings.DatabaseAlias + "] = " + GetValueAsString(SQLItem.Properties.Value, false) + ",";
                    }
                    //End of Item updates read here.

                    if (iForeach == 200)
                    {
                        // Flushes every 200 entries; for example, 450 entries give pushes after
                        // 200 and 400, then a final push of 50 after the loop. The alias
                        // dictionaries are replaced here but _GroupUpdate is not, so later
                        // real-time updates in the same call repeat the earlier columns.
                        PushLive(_LatestAliasTableQueryValues, _LatestAliasTableQueryQualities, _LatestAliasTableQueryTimeStamps, _LatestAliasTableQueryWhereClause, _GroupUpdate);
                        _LatestRealTimeTableQueryAliasItem = new Dictionary<string, string>();
                        _LatestAliasTableQueryValues = new Dictionary<string, string>();
                        _LatestAliasTableQueryQualities = new Dictionary<string, string>();
                        _LatestAliasTableQueryTimeStamps = new Dictionary<string, string>();
                        _LatestAliasTableQueryWhereClause = new Dictionary<string, string>();
                        iForeach = 0;
                    }
                }

                // Pushes the final partial batch with whatever the dictionaries still hold.
                if (iForeach > 0)
                {
                    PushLive(_LatestAliasTableQueryValues, _LatestAliasTableQueryQualities, _LatestAliasTableQueryTimeStamps, _LatestAliasTableQueryWhereClause, _GroupUpdate);
                }


            }
            catch (Exception)
            {                
            }
            finally
            {
                bWritingLive = false;
            }
            // The empty catch lets control reach this return, so the items collected before any
            // exception are still returned.
            return LiveUpdateList;
        }

        /// <summary>
        /// Combines the alias-table and real-time-table updates into one batch string and submits
        /// it through the shared handoff. The method returns once _CurrentQuery has been emptied;
        /// _iAffectedRows is not read.
        /// </summary>
        private void PushLive(Dictionary<string, string> _LatestAliasTableQueryValues, Dictionary<string, string> _LatestAliasTableQueryQualities, Dictionary<string, string> _LatestAliasTableQueryTimeStamps, Dictionary<string, string> _LatestAliasTableQueryWhereClause, Dictionary<string, string> _GroupUpdate)
        {
            // Combine All Queries from GroupInnerQuerys, Alias Tables and RealTime Tables
            string _CompleteQuery = "";

            //BIG QUERY BUILD OF ALIAS TABLE
            if (bAliasTable)
            {
                // Fragments are joined with spaces, and the WHERE list with commas, with its last
                // comma removed. With bAliasTable set, this needs at least one alias, since Remove
                // on an empty string throws.
                string __WhenStateValues = "";
                string __WhenStateQualities = "";
                string __WhenStateTimeStamps = "";
                string __WhereStatementValues = "";
                foreach (string valuesUpdate in _LatestAliasTableQueryValues.Values)
                    __WhenStateValues += valuesUpdate + " ";
                foreach (string qualityUpdate in _LatestAliasTableQueryQualities.Values)
                    __WhenStateQualities += qualityUpdate + " ";
                foreach (string timestampUpdate in _LatestAliasTableQueryTimeStamps.Values)
                    __WhenStateTimeStamps += timestampUpdate + " ";
                foreach (string whereClauseUpdate in _LatestAliasTableQueryWhereClause.Values)
                    __WhereStatementValues += whereClauseUpdate + ",";
                __WhereStatementValues = __WhereStatementValues.Remove(__WhereStatementValues.Length - 1, 1);
                // For aliases A and B this yields UPDATE <db>.dbo.Items SET Value = CASE WHEN ID =
                // 'A' THEN <a> WHEN ID = 'B' THEN <b> ELSE ID END, Quality = CASE ... END,
                // TimeStamp = CASE ... END WHERE ID IN('A','B'); so each listed row gets all three
                // columns in one statement.
                _CompleteQuery = "UPDATE " + UserFriendlyName + ".dbo.Items SET Value = CASE" + __WhenStateValues +
                    @"
                                       ELSE ID
                                       END
                        , Quality = CASE" + __WhenStateQualities +
                    @"
                                       ELSE ID
                                       END
                        , TimeStamp = CASE" + __WhenStateTimeStamps +
                    @"
                                       ELSE ID
                                       END
                                       WHERE ID IN(" + __WhereStatementValues + ");";
            }
            //END BIG BUILD of ALIAS TABLE QUERIES

            //BIG QUERY BUILD of REAL TIME TABLE
            if (bRealTimeTable)
            {
                // Joins the "[alias] = value," fragments and drops the final comma. The statement
                // has no WHERE clause, so every row of RealTimeData gets these values and the
                // time.
                string _GroupQuery = "";

                foreach (string _Item in _GroupUpdate.Values.ToList())
                {
                    _GroupQuery += _Item;
                }

                //Remove last comma
                _GroupQuery = _GroupQuery.Remove(_GroupQuery.Length - 1);

                // The time written is DateTime.Now formatted through GetItemTime, not the items'
                // own source times.
                _CompleteQuery += "Update " + UserFriendlyName + ".dbo.RealTimeData Set " + _GroupQuery + @",TimeStamp = '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'" + "; ";
            }
            //END BIG BUILD of REAL TIME TABLE QUERY

            //Single Query Update the DB. (Historical is written by the Server       
            lock (oWriteLock)
            {
                // Both statements go out as one query; oWriteLock is held until _CurrentQuery has
                // been emptied.
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = _CompleteQuery;
                while (_CurrentQuery != "") Thread.Sleep(100);
            }
        }

        //This function is very important, it allows us to return back to a certain messageID on a CSV file whenever the server is live
        //This allows for History to pickup where it left off. (Why do we need to return back to the certain message and start there, because when we start catchup History the values in the Live CSV are "current", so all values are written with the same timestamp)
        private bool WriteLastMessage(long iMessageID, string sFileName)
        {
            // Always returns true: bAllSucceeded never changes, and _iAffectedRows is not read.
            bool bAllSucceeded = true;
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                // Sets the stored position on every StoreAndForward row. A null file name is
                // written as an empty string, and single quotes are doubled so the name stays
                // inside its SQL literal.
                _CurrentQuery = "Update " + UserFriendlyName + ".dbo.StoreAndForward Set MessageID = " + iMessageID + ", FileName = '" + (sFileName ?? "").Replace("'", "''") + "'";
                while (_CurrentQuery != "") Thread.Sleep(100);
                _bWaitingForResponse = false;
            }
            return bAllSucceeded;
        }

        //Stored Procedure USING bulk instert which GETS UPDATED as opposed to a table..
        //Log Table History is updated from the other function in the Server Implementation.
        private bool WriteHistory(List<ItemContainer> ItemValues)
        {
            // Builds every history statement for the batch into sbHistory and submits them as one
            // query. Returns false if the batch is empty, the connection is missing or not open,
            // or the executor reports -1.
            bool bAllSucceeded = true;
            SqlConnection __SQlCon = _SQLConnection;

            if (ItemValues.Count == 0)
            {
                return false;
            }
            StringBuilder _TimeQueryBuilderArchive = new StringBuilder();
            StringBuilder _ValueQueryBuilderRowLevel = new StringBuilder();
            StringBuilder _HistoricalTableBuilder = new StringBuilder();

            Dictionary<string, string> _GroupInnerQueryAliasItem = new Dictionary<string, string>();
            Dictionary<string, string> _GroupInnerQueryAliasValues = new Dictionary<string, string>();

            List<ExcelHistoryValue> _ExcelTypeHistoryValues = new List<ExcelHistoryValue>();


            // These checks return before any statement is built. A connection that exists but is
            // not open also switches State to Reconnecting, and either way CatchUpHistory keeps
            // its position and retries.
            if (__SQlCon == null)
            {
                LogTrace.WriteError("The SQL server does not currently have a connection to the database.");
                return false;;
            }
            if (__SQlCon.State != ConnectionState.Open) {
                LogTrace.WriteError("The SQL server connection is not open: " + __SQlCon.State.ToString());
                State = ServerState.Reconnecting;
                return false;
            }
            StringBuilder sbHistory = new StringBuilder();



            // Three counters drive separate flush points, each reached at 1000: iForeach for value
            // rows, iComplicated for 51-field condition rows and iAlias for 17-field event rows.
            // Each flush turns one builder into SQL through CreateSQLQuery.
            string sFileName = "";
            int iForeach = 0;
            int iAlias = 0;
            int iComplicated = 0;            
            foreach (ItemContainer HistoryItem in ItemValues)
            {
                // sFileName ends as the file name of the last item and is passed to every
                // CreateSQLQuery call made after it is read.
                sFileName = HistoryItem.CSVFileName;

                //COMPLICATED HISTORY RECORD
                string sAlias = ((HistoryItem.Item as SQLItem).Settings.DatabaseAlias);



                // sAlias comes from casting each item to SQLItem, so every container here must
                // carry an SQLItem. In Excel-friendly mode, a null DatabaseAlias is what marks
                // group boundaries.
                if (bHistoricalTable)
                {
                    if (!bHistoricalExcelFriendly)
                    {
                        if (sAlias != null)
                        {
                            // Plain values become one row each, such as ('Flow',<value>,
                            // '<quality>', '<time>'),. The time is the source or the server
                            // timestamp depending on bTimeStampChoiceSource.
                            if (HistoryItem.Item.Properties.DataType != typeof(EventNotification) &&
                            HistoryItem.Item.Properties.DataType != typeof(Opc.Ua.LimitAlarmState) &&
                            HistoryItem.Item.Properties.DataType != typeof(Opc.Ua.ConditionState))
                            {
                                _HistoricalTableBuilder.Append("('" + sAlias + "'," + GetValueAsString(HistoryItem.Value, true) + ", '" + HistoryItem.GetQuality() + "', '" + GetItemTime(bTimeStampChoiceSource ? HistoryItem.SourceTimeStamp : HistoryItem.ServerTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'),");
                                iForeach++;
                            }
                            //Get out Event History in here - we can always do an update
                            else if (HistoryItem.Item.Properties.DataType != typeof(EventNotification))
                            {
                                //Event Notification has already been serialized at the DAClient
                                //This Event Notification carries multiple tables in, tables are separated by -->> symbol.
                                string sSerialized = HistoryItem.Value.ToString();
                                // Reached for LimitAlarmState and ConditionState values. The
                                // serialized text is escaped and split on "->", and only a split
                                // of exactly 51 parts becomes a row, though iComplicated counts
                                // every non-empty value.
                                if (sSerialized != "")
                                {
                                    string sSerializedFix = sSerialized.Replace("'", "''");
                                    string[] eventList = sSerializedFix.Split(new String[] { "->" }, StringSplitOptions.None);
                                    if (eventList.Count() == 51)
                                    {
                                        //Drop event in the main section, since it can't be references accuratelly, there is no meaning to it
                                     
                                        _TimeQueryBuilderArchive.Append("('"+ eventList[0]
                                                                         + "', '" + eventList[1]
                                                                         + "', '" + eventList[2]
                                                                         + "', '" + eventList[3]
                                                                         + "', '" + eventList[4]
                                                                         + "', '" + eventList[5]
                                                                         + "', '" + eventList[6]
                                                                         + "', '" + eventList[7]
                                                                         + "', '" + eventList[8]
                                                                         + "', '" + eventList[9]
                                                                         + "', '" + eventList[10]
                                                                         + "', '" + eventList[11]
                                                                         + "', '" + eventList[12]
                                                                         + "', '" + eventList[13]
                                                                         + "', '" + eventList[14]
                                                                         + "', '" + eventList[15]
                                                                         + "', '" + eventList[16]
                                                                         + "', '" + eventList[17]
                                                                         + "', '" + eventList[18]
                                                                         + "', '" + eventList[19]
                                                                         + "', '" + eventList[20]
                                                                         + "', '" + eventList[21]
                                                                         + "', '" + eventList[22]
                                                                         + "', '" + eventList[23]
                                                                         + "', '" + eventList[24]
                                                                         + "', '" + eventList[25]
                                                                         + "', '" + eventList[26]
                                                                         + "', '" + eventList[27]
                                                                         + "', '" + eventList[28]
                                                                         + "', '" + eventList[29]
                                                                         + "', '" + eventList[30]
                                                                         + "', '" + eventList[31]
                                                                         + "', '" + eventList[32]
                                                                         + "', '" + eventList[33]
                                                                         + "', '" + eventList[34]
                                                                         + "', '" + eventList[35]
                                                                         + "', '" + eventList[36]
                                                                         + "', '" + eventList[37]
                                                                         + "', '" + eventList[38]
                                                                         + "', '" + eventList[39]
                                                                         + "', '" + eventList[40]
                                                                         + "', '" + eventList[41]
                                                                         + "', '" + eventList[42]
                                                                         + "', '" + eventList[43]
                                                                         + "', '" + eventList[44]
                                                                         + "', '" + eventList[45]
                                                                         + "', '" + eventList[46]
                                                                         + "', '" + eventList[47]
                                                                         + "', '" + eventList[48]
                                                                         + "', '" + eventList[49]
                                                                         + "', '" + eventList[50]
                                                                         + "'),");
                                    }
                                    iComplicated++;                                    
                                }
                            }
                            else
                            {

                                //When the Server Items has multiple events it are written together
                                //Only Condition Notifications should be written together the rest should be ignored
                                //We currently don't have a model to write down this but currently all events for Server will be ignored except Condition Class ones which will write 
                                //both single and partial notifications
                                //So one single source will create multiple notifications

                                string[] eventList = HistoryItem.Value.ToString().Split(new String[] { "-->>" }, StringSplitOptions.None);

                                // EventNotification values hold several events separated by
                                // "-->>". Each event is escaped and split on "->", and only a
                                // 17-part split becomes a row, with its first field parsed as a
                                // DateTime and reformatted by GetItemTime. iAlias counts every
                                // event, kept or not.
                                foreach (string item in eventList)
                                {
                                    string sSerializedFix = item.Replace("'", "''");
                                    string[] singleEvent = sSerializedFix.Split(new String[] { "->" }, StringSplitOptions.None);
                                    if (singleEvent.Count() == 17)
                                    {
                                        _ValueQueryBuilderRowLevel.Append("('" + GetItemTime(DateTime.Parse(singleEvent[0]), ItemLocalChoice, ItemTimeChoice)
                                                                + "','" + singleEvent[1]
                                                                + "', '" + singleEvent[2]
                                                                + "', '" + singleEvent[3]
                                                                + "', '" + singleEvent[4]
                                                                + "', '" + singleEvent[5]
                                                                + "', '" + singleEvent[6]
                                                                + "', '" + singleEvent[7]
                                                                + "', '" + singleEvent[8]
                                                                + "', '" + singleEvent[9]
                                                                + "', '" + singleEvent[10]
                                                                + "', '" + singleEvent[11]
                                                                + "', '" + singleEvent[12]
                                                                + "', '" + singleEvent[13]
                                                                + "', '" + singleEvent[14]
                                                                + "', '" + singleEvent[15]
                                                                + "', '" + singleEvent[16]
                                                                + "'),");
                                    }
                                    iAlias++;                                    
                                }
                            }

                            // One notification can add several events to iAlias, so the count can
                            // pass 1000 without ever equalling it; those rows then wait for the
                            // final flush after the loop. These flushes use the MessageID of the
                            // batch's last item.
                            if (iAlias == 1000)
                            {
                                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _ValueQueryBuilderRowLevel, iMessageID: ItemValues[ItemValues.Count - 1].MessageID, bComplicatedEvent: true, sFileName:sFileName));
                                _ValueQueryBuilderRowLevel = new StringBuilder();
                                iAlias = 0;
                            }
                            if (iComplicated == 1000)
                            {
                                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _TimeQueryBuilderArchive, iMessageID: ItemValues[ItemValues.Count - 1].MessageID, sFileName: sFileName));
                                _TimeQueryBuilderArchive = new StringBuilder();
                                iComplicated = 0;
                            }

                            // Value rows flush with the current item's MessageID rather than the
                            // batch's last one.
                            if (iForeach == 1000)
                            {
                                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _HistoricalTableBuilder, iMessageID: HistoryItem.MessageID, bComplicatedEvent: false, sFileName: sFileName));
                                _HistoricalTableBuilder = new StringBuilder();
                                iForeach = 0;
                            }
                        }
                    }
                    else
                    {
                        // Excel-friendly mode builds one row per group. Each aliased item adds a
                        // column name and a value, a later value for the same alias replaces the
                        // earlier, and items whose quality is 2147483703 are left out entirely.
                        if (sAlias != null && HistoryItem.GetQuality() != 2147483703u)
                        {

                            //We need a hash table representation for the current item

                            if (!_GroupInnerQueryAliasItem.ContainsKey(sAlias)) _GroupInnerQueryAliasItem.Add(sAlias, "");
                            if (!_GroupInnerQueryAliasValues.ContainsKey(sAlias)) _GroupInnerQueryAliasValues.Add(sAlias, "");
                            _GroupInnerQueryAliasItem[sAlias] = "[" + sAlias + "],";
                            _GroupInnerQueryAliasValues[sAlias] = GetValueAsString(HistoryItem.Value, false) + ",";
                            // _GroupContainer is a field, so it carries over between calls.
                            // Aliased items also reassign it, so the container saved with a group
                            // is that group's last aliased item, not the item that opened it.
                            _GroupContainer = HistoryItem;
                        }
                        /* Add item with no alias that might not be directly part of the Adapter */
                        else if (sAlias == null)
                        {
                            // An item without an alias closes the current group. When no group is
                            // open yet there is nothing to close, so the item is only tracked as
                            // the container.
                            if (_GroupInnerQueryAliasItem.Count() == 0)
                            {
                                //First run so do nothing.
                                _GroupContainer = HistoryItem;
                                continue;
                            }                            
                            //New context block, we store previous context block in arrays and we add the current one in
                            _ExcelTypeHistoryValues.Add(new ExcelHistoryValue(_GroupInnerQueryAliasItem.Values.ToList(), _GroupInnerQueryAliasValues.Values.ToList(), _GroupContainer));
                            _GroupInnerQueryAliasItem.Clear();
                            _GroupInnerQueryAliasValues.Clear();
                            _GroupContainer = HistoryItem;
                            // Every 1000 groups, the list is turned into SQL and cleared.
                            if (_ExcelTypeHistoryValues.Count() == 1000)
                            {
                                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _HistoricalTableBuilder, iMessageID: HistoryItem.MessageID, bComplicatedEvent: false, sFileName: sFileName));
                                _HistoricalTableBuilder = new StringBuilder();
                                _ExcelTypeHistoryValues.Clear();
                            }
                        }                    
                    }
                }
            }
            // Adds the group still open at the end so its values are not lost.
            if (_GroupInnerQueryAliasItem.Count() != 0)
                _ExcelTypeHistoryValues.Add(new ExcelHistoryValue(_GroupInnerQueryAliasItem.Values.ToList(), _GroupInnerQueryAliasValues.Values.ToList(), _GroupContainer));
            // The remaining rows are flushed in order: value rows or Excel groups, then 51-field
            // condition rows, then 17-field event rows, all carrying the batch's last MessageID.
            if (_ExcelTypeHistoryValues.Count() > 0 || _HistoricalTableBuilder.ToString() != "")
                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _HistoricalTableBuilder, iMessageID: ItemValues[ItemValues.Count-1].MessageID, bComplicatedEvent: false, sFileName: sFileName));
            if (_TimeQueryBuilderArchive.ToString() != "")
                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _TimeQueryBuilderArchive, iMessageID: ItemValues[ItemValues.Count-1].MessageID, sFileName: sFileName));
            if (_ValueQueryBuilderRowLevel.ToString() != "")
                sbHistory.Append(CreateSQLQuery(ExcelHistoryValues: _ExcelTypeHistoryValues, sb: _ValueQueryBuilderRowLevel, iMessageID: ItemValues[ItemValues.Count - 1].MessageID, bComplicatedEvent: true, sFileName: sFileName));

            // All statements go out as one query. If nothing was built, _CurrentQuery is set to
            // empty, the wait ends at once and the method returns true.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sbHistory.ToString();
                while (_CurrentQuery != "") Thread.Sleep(100);
                // -1 counts as failure only when something was sent; CatchUpHistory then keeps its
                // start position and requests the batch again.
                if (sbHistory.Length > 0 && _iAffectedRows == -1) bAllSucceeded = false;
                _bWaitingForResponse = false;
            }
            return bAllSucceeded;
        }
    }
}
