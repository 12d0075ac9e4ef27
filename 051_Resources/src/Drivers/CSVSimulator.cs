/*
 * Replays an archive of CSV files, reached through a FileManager, either as timed playback or as
 * history reads for single items. In playback, Initialize opens the current file and builds one
 * CSVSubscription per subscription in the archive's header. ReadNextSubscriptionUpdate then parses
 * a '*' group line and the item lines under it into one update and pushes it onto UpdateQueue, and
 * a 10 ms timer hands each queued update to its subscription once its shifted timestamp is due.
 * History reads go back to the first file, look for the item's records in its own item-history
 * files and in the mixed archive, and gather the values between a start and an end time. These
 * paths share the two StreamReaders, the queue and the file manager's current-file position, so
 * each one resets or repositions them before reading, and Initialize must run before playback
 * starts.
 */
using CommonInterfaces;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Debugging;
using Resources.InterProcess;

namespace Resources.Drivers
{
    public partial class CSVSimulator : IDisposable, IQuery
    {
        
        /// <summary>
        /// Reader over one item's file in its "Item History" folder. MoveToNextItemFile and
        /// SetSpeedFile replace it, and every read from an item file advances this one shared
        /// position.
        /// </summary>
        [NonSerialized]
        private StreamReader CSVItemReadDocument;
        /// <summary>
        /// Reader over the main archive file the file manager has selected. Every playback, seek
        /// and history method reads through this one reader, so a read in one method moves the
        /// position seen by all the others.
        /// </summary>
        [NonSerialized]
        private StreamReader CSVReadDocument;
        /// <summary>
        /// Wall-clock time at StartSimulation minus the timestamp of the update then at the head of
        /// the queue. Adding it to an archived timestamp gives the moment that update is due; for
        /// example, with an offset of 5 h, an update stamped 2 s after the first one fires 2 s
        /// after the start.
        /// </summary>
        private TimeSpan m_simoffset;
        [NonSerialized()]
        private System.Timers.Timer m_simulationtimer;
        private CSVBundleServer m_server;
        private CSVSettings m_settings;
        private FileManager m_filemanager;
        /// <summary>
        /// The last update with Set true that FileSearchForTime met at or before the searched time.
        /// </summary>
        private CSVItem.ItemUpdate LastGooditemupdate;
                
        /// <summary>
        /// False when no timer exists, which is the case after the settings-only constructor.
        /// </summary>
        public bool Running { get { return m_simulationtimer?.Enabled ?? false; } }
        /// <summary>
        /// Set by ReadRawUpdates when a read returns no line, and cleared again by SeekToUpdate.
        /// </summary>
        public bool EndOfArchive { get; private set; } = false;
        /// <summary>
        /// The playback archive's server, item count and first update, read in Initialize.
        /// </summary>
        public HeaderInformation HeaderInfo;
        public List<EItem> Items { get; private set; } = new List<EItem>();

        /// <summary>
        /// Serializes HistoryRead calls, since each one resets and moves the shared readers and the
        /// file index.
        /// </summary>
        private object oReadingLock = new object();

        /// <summary>
        /// One entry per subscription listed in the archive's header, built by Initialize. Queued
        /// updates are routed to an entry by matching its Alias against the update's
        /// SubscriptionID.
        /// </summary>
        private readonly List<CSVSubscription> m_subscriptions = new List<CSVSubscription>();
        /// <summary>
        /// Client-facing subscriptions, at most one per update rate, handed out by AddSubscription.
        /// </summary>
        private List<SimulationSubscription> m_UpdateSubscriptions = new List<SimulationSubscription>();

        [NonSerialized]
        private SafeQueue<CSVSubscription.SubscriptionUpdate> UpdateQueue = new SafeQueue<CSVSubscription.SubscriptionUpdate>();

        /// <summary>
        /// Held by the timer handler so that overlapping Elapsed callbacks, which
        /// System.Timers.Timer can raise on pool threads, don't peek and dequeue at the same time.
        /// </summary>
        private object m_updatelock = new object();

        /// <summary>
        /// Incremented each time an item line is parsed or a file is listed in the item-history
        /// folder.
        /// </summary>
        private int icount = 0;

        /// <summary>
        /// Reuses the server's FileManager when it has one.
        /// </summary>
        public CSVSimulator(CSVBundleServer server)
        {
            m_server = server;
            m_settings = m_server.Settings;
            // When the server has no FileManager, one is built from the settings' FilePath.
            if (m_server.FileManager != null)
                m_filemanager = m_server.FileManager;
            else
            {
                m_filemanager = new FileManager(m_settings.FilePath, m_settings);
            }

            // The timer polls the queue every 10 ms, so an update fires up to about 10 ms after it
            // is due. It is not started here; StartSimulation enables it.
            m_simulationtimer = new System.Timers.Timer();
            m_simulationtimer.Elapsed += Simulationtimer_Elapsed;
            m_simulationtimer.Interval = 10;
            Items = new List<EItem>();
        }

        /// <summary>
        /// Builds no timer and keeps no server, so Running reports false and the failure path in
        /// Initialize skips the server-state update.
        /// </summary>
        public CSVSimulator(CSVSettings settings)
        {
            m_settings = settings;
            // A played-back archive's files are in the folder named as its header (FilePath) without ".oea".
            m_filemanager = new FileManager(m_settings.Mode == Mode.Playback ? Path.ChangeExtension(m_settings.FilePath, null) : m_settings.FilePath, m_settings);
        }

        /// <summary>
        /// Runs on each timer tick and, under m_updatelock, replays at most the head of the queue.
        /// If the head is due, it is passed to its subscription, dequeued, and the next update is
        /// read (and enqueued) from the archive; if it is not yet due, the tick does nothing.
        /// </summary>
        private void Simulationtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_updatelock)
            {
                if (UpdateQueue.Count > 0)
                {
                    CSVSubscription.SubscriptionUpdate update = UpdateQueue.Peek();
                    // The update's SubscriptionID is matched against the Alias that Initialize
                    // took from the header.
                    CSVSubscription subscription = m_subscriptions.FirstOrDefault(s => s.Alias == update.SubscriptionID);
                    if (subscription == null)
                    {
                        // The end-of-archive marker stops the timer and is left in the queue, so
                        // later ticks can't read past the end.
                        if (update.SubscriptionID == "-1")
                        {
                            StopSimulation();
                            return;
                        }
                    }
                    else
                    {
                        // An update is due once its archived timestamp plus m_simoffset is at or
                        // before the current UTC time; otherwise the handler returns and leaves
                        // the head for a later tick.
                        int result = DateTime.Compare(update.Timestamp + m_simoffset, DateTime.UtcNow);
                        if (result == 0 || result < 0)
                        {
                            subscription?.OnDataChange(update, update.Items);
                        }
                        else
                            return;
                    }
                    // An update whose ID matches no subscription and isn't "-1" reaches this point
                    // as well, so it is dropped without being delivered.
                    UpdateQueue.Dequeue();
                    // Reading the next update enqueues it, so the queue stays one step ahead of
                    // what has been replayed.
                    ReadNextSubscriptionUpdate();
                }
            }
        }

        /// <summary>
        /// Opens the file manager's current file for reading. In playback it also loads the header,
        /// builds the subscriptions and queues the first update; in the other modes it only keeps a
        /// copy of the given items.
        /// </summary>
        public void Initialize(List<EItem> items)
        {
            FileStream filestream = null;
            List<xmlComputer> computers = null;
            try
            {
                Debugging.LogTrace.WriteInfo(this.GetType().Namespace + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": Initialize the CSV File attached to the CSV Server and also initialize all items that will be part of the simulation simulation");
                // The file manager is initialized only when it isn't yet, or when it reports
                // itself empty.
                if (!m_filemanager.Initialized || m_filemanager.IsEmpty)
                    m_filemanager.Initialize(false);
                // If no file is returned, CSVReadDocument keeps whatever value it had, and later
                // reads depend on it.
                filestream = m_filemanager.GetCurrentFile(FileAccess.Read);
                if (filestream != null)
                    CSVReadDocument = new StreamReader(filestream);
                // The archive's header is read here too, so that one that can't be read is reported as its files are.
                if (m_settings.Mode == Mode.Playback)
                    computers = CSVBundleServer.LoadCSVItems(m_settings.FilePath);
            }
            catch (Exception e)
            {
                // On a failure to open or to load the header, the server (if there is one) is told
                // and set to Fail, the stream and reader are closed, and no subscriptions or
                // HeaderInfo are set up.
                if (m_server != null)
                {
                    m_server.CheckException(e);
                    m_server.State = EServer.ServerState.Fail;
                }
                if (filestream != null)
                    filestream.Close();
                CSVReadDocument?.Close();
                return;
            }

            if (m_settings.Mode == Mode.Playback)
            {

                
                // items must not be null in playback, since its count goes into the header
                // information.
                HeaderInfo.NumberOfItems = items.Count;
                HeaderInfo.Serverinfo = new Utilities.ServerInfo();
                foreach (xmlComputer computer in computers)
                {
                    foreach (xmlServer xmlserver in computer.Servers)
                    {
                        // When the header lists several servers, each one overwrites the
                        // description and ProgID, so the last one listed wins.
                        HeaderInfo.Serverinfo.Description = xmlserver.Parameters[xmlServer.ParameterConstants.Name];
                        HeaderInfo.Serverinfo.ProgID = xmlserver.GetIdentifier;
                        foreach (xmlSubscription xmlsubscription in xmlserver.Subscriptions)
                        {
                            // UpdateRate is parsed with Int32.Parse outside the try block, so a
                            // non-numeric rate in the header throws out of Initialize.
                            CSVSubscription subscription = new CSVSubscription((EServer)m_server, xmlsubscription.Parameters[xmlSubscription.ParameterConstants.Name], Int32.Parse(xmlsubscription.Parameters[xmlSubscription.ParameterConstants.UpdateRate]))
                            {
                                Alias = xmlsubscription.Parameters[xmlSubscription.ParameterConstants.Alias]
                            };

                            foreach (xmlItem item in xmlsubscription.Items)
                            {
                                // An archived item is matched to a live item only when its name,
                                // alias and ID all equal the item's UserFriendlyName, Alias and
                                // BrowsePath. When nothing matches, FirstOrDefault yields null and
                                // null is added to the subscription.
                                EItem eitem = items.FirstOrDefault(i => item.Parameters[xmlItem.ParameterConstants.Name] == i.UserFriendlyName && item.Parameters[xmlItem.ParameterConstants.Alias] == i.Alias && item.Parameters[xmlItem.ParameterConstants.ID] == i.BrowsePath);
                                subscription.Items.Add(eitem);
                            }
                            
                            // The server tells its listeners (the client's lists) of the replayed values, as of its own subscriptions'.
                            m_server?.AddDataChangedEvent(subscription);
                            m_subscriptions.Add(subscription);
                        }
                    }

                }
                
                // Reading the first update also pushes it onto UpdateQueue, so StartSimulation
                // finds a head to take its offset from.
                HeaderInfo.FirstSubscriptionUpdate = ReadNextSubscriptionUpdate();
                
            }
            else
            {
                // Outside playback, a null list leaves Items as it was.
                if (items != null)
                    Items = new List<EItem>(items);
            }

        }

        /// <summary>
        /// Collects the items of a branch tree depth-first: a branch's own items come first, then
        /// those of each sub-branch in the order the dictionary enumerates them.
        /// </summary>
        public List<EItem> ReturnItems(EBranch _Branch)
        {
            List<EItem> _Items = new List<EItem>();
            
            foreach (var item in _Branch.Items)
            {
                _Items.Add(item.Value);
            }
            foreach (var branch in _Branch.Branches)
            {
                _Items.AddRange(ReturnItems(branch.Value));
            }
            return _Items;
        }

        /// <summary>
        /// Skips to the next '*' group line, parses it into a SubscriptionUpdate, adds every
        /// following item line up to the next '*' line, enqueues the result and returns it. At the
        /// end of a file it moves on to the next file; at the end of the archive it enqueues and
        /// returns a "-1" marker.
        /// </summary>
        private CSVSubscription.SubscriptionUpdate ReadNextSubscriptionUpdate()
        {
            
            string text = null;
            try
            {
                // Reads forward until a line starting with '*' or until the end of the stream; a
                // null line also keeps the loop going until the end of the stream.
                text = CSVReadDocument.ReadLine();

                while (text?.FirstOrDefault() != '*' && !CSVReadDocument.EndOfStream)
                {
                    text = CSVReadDocument.ReadLine();
                }

            }
            catch (IOException err)
            {
                LogTrace.WriteError("A IOException occurred in the CSVSimulator: " + err.ToString());
                // An I/O error returns a default-constructed update that is not enqueued.
                return new CSVSubscription.SubscriptionUpdate();
            }
            catch (OutOfMemoryException err)
            {
                throw err;
            }

            string[] subscriptionupdate = null;
            if (!String.IsNullOrEmpty(text))
                subscriptionupdate = text.Split(',');
            else
            {
                // An empty or missing line at the end of the stream means this file is used up: a
                // next file is opened and read recursively, or, when there is none, the "-1"
                // marker is queued.
                if (CSVReadDocument.EndOfStream)
                {
                    if (MoveToNextFile())
                    {
                        return ReadNextSubscriptionUpdate();
                    }
                    else
                    {
                        CSVSubscription.SubscriptionUpdate update = new CSVSubscription.SubscriptionUpdate("-1");
                        UpdateQueue.Enqueue(update);
                        return update;
                    }

                }
            }

            // Fields of the group line by position: 1 is the subscription ID, 3 the timestamp and
            // 4 an integer. For "*, S1, x, <time>, 42" the ID is "S1" and the integer 42.
            CSVSubscription.SubscriptionUpdate returnupdate = new CSVSubscription.SubscriptionUpdate(subscriptionupdate[1].Trim(), DateTime.Parse(subscriptionupdate[3].Trim()), Int32.Parse(subscriptionupdate[4].Trim()));
            // Peek looks at the next character without consuming it, so the loop stops before the
            // next '*' line and leaves it for the next call.
            while (CSVReadDocument.Peek() != '*' && !CSVReadDocument.EndOfStream)
            {
                CSVItem.ItemUpdate itemupdate = ReadNextItemUpdate(null);
                // Each item's timestamp is passed through the ItemTimestamp setting together with
                // the group timestamp, which decides which of the two the update keeps.
                itemupdate.Timestamp = m_settings.ItemTimestamp.GetTimeStamp(itemupdate.Timestamp, returnupdate.Timestamp);
                returnupdate.Items.Add(itemupdate);
            }
            UpdateQueue.Enqueue(returnupdate);
            return returnupdate;
        }
        
        /// <summary>
        /// Positions the main archive at the file from which reading for _item should start. It
        /// reads the first record with the item's alias in each file, and stops at the first file
        /// where that record is later than _time. It then resets and steps forward to the chosen
        /// file, one file earlier when possible, so the record in force at _time is read too.
        /// </summary>
        private void FileSearchForTime(EItem _item, DateTime _time)
        {
            bool bSearching = true;
            bool bInFile = true;
            bool bItemFile = false;

            string currentFile = m_filemanager.GetCurrentFile();
            int iIndex = -1;
            string sIndex = "-1";

            do
            {
                // The inner loop reads until the first update whose alias equals the item's; any
                // other alias keeps it reading.
                bSearching = true;
                bInFile = true;
                do
                {
                    CSVItem.ItemUpdate itemupdate = ReadNextItemUpdate(_item);
                    if (itemupdate.Alias == _item.Alias)
                    {
                        // A record after _time ends the whole search and marks its file as holding
                        // later data.
                        if (itemupdate.Timestamp > _time)
                        {
                            iIndex = m_filemanager.CurrentFileIndex;
                            sIndex = m_filemanager.CurrentFileIndex.ToString();
                            bSearching = false;
                            bInFile = false;
                            bItemFile = true;
                        }
                        else
                        {
                            // A record at or before _time only ends the scan of this file; the
                            // file index is kept as a fallback, and the update is remembered if
                            // Set is true.
                            iIndex = m_filemanager.CurrentFileIndex;
                            bInFile = false;
                            if (itemupdate.Set)
                                LastGooditemupdate = itemupdate;
                        }
                    }
                    
                } while (bInFile);

                if (bSearching)
                {
                    // When moving on leaves the current file name unchanged, there are no more
                    // files and the search stops.
                    MoveToNextFile();
                    string _newFile = m_filemanager.GetCurrentFile();
                    if (currentFile != _newFile)
                    {
                        currentFile = _newFile;
                    }
                    else
                    {
                        bSearching = false;
                    }
                }
            } while (bSearching);

            // Goes back to the first file so that MoveToNextFile can walk forward to the recorded
            // index.
            ResetToStart(false);
            if (iIndex != -1 && bItemFile)
            {
                // Stepping back one file keeps the record just before _time, which may sit at the
                // end of the previous file. For example, a later record found in file 3 makes
                // reading start at file 2; in file 0 there is no earlier file.
                if (iIndex != 0)
                    iIndex--;
                bool _bMove = true;
                do
                {
                    if (iIndex == m_filemanager.CurrentFileIndex)
                    {
                        _bMove = false;
                    }
                    else
                    {
                        MoveToNextFile();
                    }
                    
                } while (_bMove);
            }
            else if (iIndex != -1 && !bItemFile)
            {
                bool _bMove = true;
                do
                {
                    if (iIndex == m_filemanager.CurrentFileIndex)
                    {
                        _bMove = false;
                    }
                    else
                    {
                        MoveToNextFile();
                    }

                } while (_bMove);
            }
            else
            {
                // No record for the item was found in any file, so the position moves to the end
                // of the archive.
                m_filemanager.MoveFileIndexToEnd();
            }

        }
        /// <summary>
        /// Opens a file as the item-file reader, with sharing that still lets other handles read,
        /// write or delete it. A failure is logged, and the previous reader stays in place.
        /// </summary>
        private void SetSpeedFile(string sFile)
        {
            try
            {
                CSVItemReadDocument = new StreamReader(new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));
            }
            catch (Exception _e)
            {
                LogTrace.WriteError("21052602 - There was a problem trying to set the speed read csv file. Exception: " + _e.Message);
                
            }
        }
        /// <summary>
        /// Finds the item-history file from which to read values at _time, and returns its index.
        /// It reads the first usable record of each file from index 0 on and stops at the first one
        /// later than _time, then steps back one file. Example: first records at 1:00, 2:00 and
        /// 3:00 in files 0, 1 and 2 with _time 2:30 stop at index 2 and return 1; with _time 4:00
        /// the search runs out at index 3 and returns 2.
        /// </summary>
        private int FileSearchForTimeItemFile(EItem _item, DateTime _time, ref int iIndex)
        {
            bool bSearching = true;
            bool bInFile = true;
            MoveToNextItemFile(_item,ref iIndex);//Set index to first Item File

            do
            {
                bSearching = true;
                bInFile = true;
                do
                {
                    CSVItem.ItemUpdate itemupdate = ReadNextItemUpdateInItemFile(_item,ref iIndex);
                    if (itemupdate.Timestamp > _time)
                    {
                        bSearching = false;
                        bInFile = false;
                        continue;
                    }
                    else
                    {
                        bInFile = false;
                    }

                } while (bInFile);

                if (bSearching)
                {
                    // Moves on to the next file; when no such file exists the search ends with
                    // iIndex one past the last file.
                    iIndex++;
                    if (!MoveToNextItemFile(_item,ref iIndex))
                    {
                        bSearching = false;
                    }
                }
            } while (bSearching);
            // Reopens the previous file, so the returned index and CSVItemReadDocument both point
            // at it.
            if (iIndex != 0)
            {
                iIndex--;
                MoveToNextItemFile(_item, ref iIndex);//Set index to first Item File
            }

            return iIndex;
        }

        /// <summary>
        /// Returns the next raw line of the main archive, continuing into the next file when one is
        /// used up. It returns null on an I/O error, when the next file is missing, or at the end
        /// of the archive; an empty line that isn't at the end of a stream is returned as an empty
        /// string.
        /// </summary>
        private string ReadNextRawUpdate()
        {
            string text = null;
            try
            {
                // With no reader, it waits one second and throws FileNotFoundException; that is an
                // IOException, so the catch below logs it and null is returned.
                if (CSVReadDocument == null)
                {
                    Thread.Sleep(1000);
                    throw new FileNotFoundException("No file found for simulator");
                }
                text = CSVReadDocument.ReadLine();
            }
            catch (IOException err)
            {
                LogTrace.WriteError("A IOException occurred in the CSVSimulator: " + err.ToString());
                return null;
            }
            catch (OutOfMemoryException err)
            {
                throw err;
            }

            // Only an empty read at the end of the stream counts as the end of the file.
            if (String.IsNullOrEmpty(text) && CSVReadDocument.EndOfStream)
            {
                if (MoveToNextFile())
                {
                    // When the file manager flags the next file as missing, null is returned
                    // instead of recursing.
                    if (m_filemanager.FileMissing)
                    {
                        return null;
                    }
                    else
                        return ReadNextRawUpdate();
                }
                else
                {
                    CSVItem.ItemUpdate itemupdate = new CSVItem.ItemUpdate(true);
                    itemupdate.Alias = "-1";
                    if (!itemupdate.Set)
                    {
                        LogTrace.WriteInfo("18042701 - update is not set, returning.");
                    }

                    return null;
                }
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Reads the next record of the item's history files. These lines hold value, quality, a
        /// sub-timestamp, a timestamp and a message ID, but no alias, so the alias is taken from
        /// _item. At the end of a file it increments iIndex and continues in the next file; when
        /// none is left it returns a Set update whose alias is "-1".
        /// </summary>
        private CSVItem.ItemUpdate ReadNextItemUpdateInItemFile(EItem _item, ref int iIndex)
        {
            string text = null;
            try
            {
                // Without an open item file, a default-constructed update is returned.
                if (CSVItemReadDocument == null)
                {
                    return new CSVItem.ItemUpdate();
                }
                text = CSVItemReadDocument.ReadLine();

                // Skips empty lines, lines with fewer than three commas, the file title, '*' group
                // lines and the column header row, but stops at the end of the stream, so the last
                // line read may still be one of these.
                while ((String.IsNullOrEmpty(text) || text.Count(c => c == ',') < 3 || text == m_filemanager.FileTitle || text.StartsWith("*") || text == "Value, Quality, SubTimestamp, TimeStamp, MessageID") && !CSVItemReadDocument.EndOfStream)
                {
                    text = CSVItemReadDocument.ReadLine();
                }
            }
            catch (IOException err)
            {
                 LogTrace.WriteError("A IOException occurred in the CSVSimulator: " + err.ToString());
                return new CSVItem.ItemUpdate();
            }
            catch (OutOfMemoryException err)
            {
                throw err;
            }

            // When the file is used up, the caller's index moves on as well, so callers see which
            // file is now open.
            if (String.IsNullOrEmpty(text) && CSVItemReadDocument.EndOfStream)
            {
                iIndex = iIndex + 1;
                if (MoveToNextItemFile(_item,ref iIndex))
                {
                    return ReadNextItemUpdateInItemFile(_item,ref iIndex);
                }
                else
                {
                    CSVItem.ItemUpdate itemupdate = new CSVItem.ItemUpdate(true);
                    itemupdate.Alias = "-1";
                    if (!itemupdate.Set)
                    {
                        LogTrace.WriteInfo("21052101 - update is not set, returning.");
                    }

                    return itemupdate;
                }
            }
            else
            {
                // The split must produce exactly the number of columns that the HeaderFormat
                // setting expects; a line with fewer or more columns is logged and gives a default
                // update.
                List<string> itemparameters = Interfaces.SplitLineInformationWithoutAlias(text, 4);
                CSVItem.ItemUpdate itemupdate = new CSVItem.ItemUpdate();
                if (itemparameters.Count < m_settings.HeaderFormat.ColumnNumber)
                {
                    LogTrace.WriteError("Splitting the line failed.  We have less columns than expected: " + text);
                    LogTrace.WriteError(String.Join(Environment.NewLine, itemparameters.ToArray()));
                    return new CSVItem.ItemUpdate();
                }
                else if (itemparameters.Count > m_settings.HeaderFormat.ColumnNumber)
                {
                    LogTrace.WriteError("Splitting the line failed.  We have more columns than expected: " + text);
                    LogTrace.WriteError(String.Join(Environment.NewLine, itemparameters.ToArray()));
                    return new CSVItem.ItemUpdate();
                }
                else
                {
                    // Positions follow the column header text above: 0 value, 1 quality, 3
                    // timestamp and 4 message ID; column 2, the sub-timestamp, isn't read.
                    string alias = _item.Alias;
                    string value = itemparameters[0];
                    string quality = itemparameters[1];
                    string timestamp = itemparameters[3];

                    icount++;
                    try
                    {
                        // A timestamp or message ID that fails to parse gives a default update
                        // instead of an exception.
                        itemupdate = new CSVItem.ItemUpdate(alias, value, quality, DateTime.Parse(timestamp), Int32.Parse(itemparameters[4]));
                    }
                    catch (Exception)
                    {

                        itemupdate = new CSVItem.ItemUpdate();
                    }
                    return itemupdate;
                }
            }
        }

        /// <summary>
        /// Reads the next item line of the main archive and parses it into an ItemUpdate. With
        /// _Item given, it skips lines whose opening characters differ from the item's alias. At
        /// the end of a file it moves to the next file; it returns a placeholder when that file is
        /// missing, and a Set "-1" update at the end of the archive.
        /// </summary>
        private CSVItem.ItemUpdate ReadNextItemUpdate(EItem _Item)
        {
            string text = null;
            // Stays at the default value unless a '*' line is met during this call.
            DateTime grouptimestamp = new DateTime();
            try
            {
                bool bSkipLine = false;
                do
                {
                    text = CSVReadDocument.ReadLine();

                    // A '*' group line is never returned; its field 3 becomes the group timestamp
                    // for the lines that follow in the same call.
                    if (!String.IsNullOrEmpty(text) && text.StartsWith("*"))
                    {
                        
                        List<string> groupupdateparameters = Interfaces.SplitLineInformation(text, 4);
                        grouptimestamp = DateTime.Parse(groupupdateparameters[3]);
                    }

                    // A line is skipped when it is empty, has fewer than three commas, is the file
                    // title, is a '*' line or is the column header row, unless the stream has
                    // ended; in that case the last line read is handled as it is.
                    bSkipLine = (String.IsNullOrEmpty(text) || text.Count(c => c == ',') < 3 || text == m_filemanager.FileTitle || text.StartsWith("*") || text == "Name, Value, Quality, Timestamp") && !CSVReadDocument.EndOfStream;

                    if (!bSkipLine)
                    {
                        try
                        {
                            // Only the first Alias.Length characters are compared, and lines no
                            // longer than the alias aren't filtered, so callers still compare the
                            // parsed alias with the item's.
                            if (text != null && _Item != null)
                            {
                                if (text.Length > _Item.Alias.Length)
                                {
                                    bSkipLine = text.Substring(0, _Item.Alias.Length) != _Item.Alias;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        
                    }
                } while (bSkipLine);
            }
            catch (IOException err)
            {
                LogTrace.WriteError("A IOException occurred in the CSVSimulator: " + err.ToString());
                return new CSVItem.ItemUpdate();
            }
            catch (OutOfMemoryException err)
            {
                throw err;
            }

            // A line that is empty or missing at the end of the stream ends this file.
            if (string.IsNullOrEmpty(text) && CSVReadDocument.EndOfStream)
            {
                if (MoveToNextFile())
                {
                    if (m_filemanager.FileMissing)
                    {
                        // This placeholder carries the file manager's missing-file name as its
                        // alias and a default timestamp; SearchingforvaluesinMixedFile renames it
                        // to the item's alias.
                        return new CSVItem.ItemUpdate(m_filemanager.sFileMissing, "0", "54", new DateTime(), -1);
                    }
                    else
                        return ReadNextItemUpdate(_Item);
                }
                else
                {
                    // The "-1" alias on an update with Set true is what the history searches test
                    // for to stop at the end of the archive.
                    CSVItem.ItemUpdate itemupdate = new CSVItem.ItemUpdate(true);
                    itemupdate.Alias = "-1";
                    if (!itemupdate.Set)
                    {
                        LogTrace.WriteInfo("18042701 - update is not set, returning.");
                    }

                    return itemupdate;

                }
            }
            else
            {
                // Fields by position: alias, value, quality, timestamp and message ID; the count
                // must match HeaderFormat.ColumnNumber exactly.
                List<string> itemparameters = Interfaces.SplitLineInformation(text, 5);
                CSVItem.ItemUpdate itemupdate = new CSVItem.ItemUpdate();
                if (itemparameters.Count < m_settings.HeaderFormat.ColumnNumber)
                {
                    LogTrace.WriteError("Splitting the line failed.  We have less columns than expected: " + text);
                    LogTrace.WriteError(String.Join(Environment.NewLine, itemparameters.ToArray()));
                    return new CSVItem.ItemUpdate();
                }
                else if (itemparameters.Count >m_settings.HeaderFormat.ColumnNumber)
                {
                    LogTrace.WriteError("Splitting the line failed.  We have more columns than expected: " + text);
                    LogTrace.WriteError(String.Join(Environment.NewLine, itemparameters.ToArray()));
                    return new CSVItem.ItemUpdate();
                }
                else
                {
                    string alias = itemparameters[0];
                    string value = itemparameters[1];
                    string quality = itemparameters[2];
                    string timestamp = itemparameters[3];
                    string messageid = itemparameters[4];
                    icount++;
                    try
                    {
                        DateTime localdatetime = DateTime.Parse(timestamp);
                        // SpecifyKind only labels the parsed time as UTC; it doesn't convert it.
                        localdatetime = DateTime.SpecifyKind(localdatetime, DateTimeKind.Utc);
                        // With bReadGroupUpdateTime, the line's own time is replaced by the time
                        // of the last '*' line read in this call, which is the default DateTime
                        // when no '*' line came before it.
                        if (m_settings.bReadGroupUpdateTime)
                            localdatetime = grouptimestamp;
                        itemupdate = new CSVItem.ItemUpdate(alias, value, quality, localdatetime, Int32.Parse(messageid));
                    }
                    catch (Exception)
                    {

                        itemupdate = new CSVItem.ItemUpdate();
                    }
                    return itemupdate;
                }
            }
        }

        /// <summary>
        /// Opens the next archive file when the file choice writes to several files, and returns
        /// whether reading can go on. Single-file choices return false because there is no next
        /// file. Any other choice returns true without changing the reader.
        /// </summary>
        private bool MoveToNextFile()
        {
            FileStream filestream;
            switch (m_settings.FileChoice)
            {
                case FileChoices.AppendFile:
                case FileChoices.OverwriteFile:
                case FileChoices.UseItemFileSearching:
                    return false;
                    
                case FileChoices.CreateNewEveryTime:
                case FileChoices.CreateNewTimeLimit:
                case FileChoices.CreateNewSizeLimit:
                    // The old reader is closed only once a next file has been opened; when none
                    // exists, it stays open at its end.
                    filestream = m_filemanager.GetNextFile(FileAccess.Read);
                    if (filestream != null)
                    {
                        CSVReadDocument?.Close();
                        CSVReadDocument = new StreamReader(filestream);
                    }
                    else
                        return false;
                    break;
                    
                default:
                    break;

            }
            return true;
        }

        /// <summary>
        /// Refreshes the list of the item's history files, then opens the file at iIndex in that
        /// list as CSVItemReadDocument. It returns false, keeping the old reader, when no file
        /// exists at that index.
        /// </summary>
        private bool MoveToNextItemFile(EItem _Item, ref int iIndex)
        {
            RebuildSpeedFileReference(_Item);
            FileStream filestream;
            filestream =  m_filemanager.GetNextItemFile(FileAccess.Read,_Item,iIndex);
                    if (filestream != null)
                    {
                        CSVItemReadDocument?.Close();
                        CSVItemReadDocument = new StreamReader(filestream);
                    }
                    else
                        return false;
            return true;
        }

        /// <summary>
        /// Rebuilds the file manager's list of the item's history files, keyed by the folder path
        /// "&lt;files directory&gt;\Item History\&lt;alias&gt;". Files are added sorted by full
        /// path, each with a default start time, after any old list for that folder is cleared.
        /// When the folder doesn't exist, SpeedFiles is left unchanged.
        /// </summary>
        private void RebuildSpeedFileReference(EItem _Item)
        {
            
            if (System.IO.Directory.Exists(m_filemanager.GetFilesDirectory() + @"\" + "Item History" + @"\" + _Item.Alias))
            {
                string sPath = m_filemanager.GetFilesDirectory() + @"\" + "Item History" + @"\" + _Item.Alias;
                string[] files = System.IO.Directory.GetFiles(sPath, "*.csv");
                files = files.OrderBy((string f) => f).ToArray();
                if (m_filemanager.SpeedFiles.ContainsKey(sPath))
                    m_filemanager.SpeedFiles[sPath].Clear();


                if (files.Count() != 0)
                {
                    foreach (var file in files)
                    {
                        DateTime _start = new DateTime();
                        icount++;
                        
                        if (!m_filemanager.SpeedFiles.ContainsKey(sPath))
                        {
                            m_filemanager.SpeedFiles.Add(sPath, new List<FileManager.FileTime>());
                        }
                        if (!m_filemanager.SpeedFiles[sPath].Exists(f => f.File == file))
                        {
                            m_filemanager.SpeedFiles[sPath].Add(new FileManager.FileTime(file,_start));
                        }
                        
                    }
                }
            }
        }

        #region IQuery Implementation
        /// <summary>
        /// Hands out one SimulationSubscription per update rate: a request with a rate already in
        /// use returns that subscription with exists set true and ignores the new name. A new
        /// subscription gets Items_CollectionChanged attached to its item collection, once, when it
        /// is created.
        /// </summary>
        public ISubscription AddSubscription(string name, int updaterate, ref bool exists)
        {
            
            SimulationSubscription existingsubscription = m_UpdateSubscriptions.FirstOrDefault(s => s.UpdateRate == updaterate);
            if (existingsubscription == null)
            {
                existingsubscription = new SimulationSubscription(name,updaterate);
                m_UpdateSubscriptions.Add(existingsubscription);
                existingsubscription.Items.CollectionChanged += Items_CollectionChanged;
                exists = false;
            }
            else
                exists = true;

            return existingsubscription;
        }

        public void RemoveSubscription(IServer subscription)
        {
            
        }


        /// <summary>
        /// Returns the subscription already made for the same update rate, or null; it never
        /// creates one and leaves exists as it is.
        /// </summary>
        public ISubscription AddDataChangedEvent(ISubscription subscription, ref bool exists)
        {
            
            SimulationSubscription existingsubscription = m_UpdateSubscriptions.FirstOrDefault(s => s.UpdateRate == subscription.UpdateRate);
            return existingsubscription;



        }
        public void RemoveDataChangedEvent(ISubscription subscription)
        {
            
        }

        /// <summary>
        /// Keeps the archived subscriptions in line with what a client subscription holds. Each
        /// added item is added to the archived subscription that has an item with the same alias,
        /// and that subscription's DataChanged is wired to the client subscription whose collection
        /// raised the event. Removed items are taken out of their archived subscription.
        /// </summary>
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    List<ISubscription> updatedsubscriptions = new List<ISubscription>();
                    foreach (EItem item in e.NewItems)
                    {
                        // Each added item's alias has to belong to an archived subscription;
                        // FirstOrDefault yields null otherwise, and the next line uses the result.
                        CSVSubscription subscription = m_subscriptions.FirstOrDefault(s => s.Items.Exists(i => i.Alias == item.Alias));
                        subscription.AddItems(new List<EItem>() { item });
                        updatedsubscriptions.Add(subscription);
                    }

                    // Distinct keeps an archived subscription that gained several items in one
                    // event from being wired more than once for that event.
                    updatedsubscriptions = updatedsubscriptions.Distinct().ToList();
                   

                    // sender is the Items collection that raised the event; this handler is
                    // attached only to collections of subscriptions in m_UpdateSubscriptions, so
                    // First finds it.
                    SimulationSubscription updatesubscription = m_UpdateSubscriptions.First(s => s.Items == sender);
                    foreach (var sub in updatedsubscriptions)
                    {
                        sub.DataChanged += updatesubscription.OnDataChange;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:

                    updatedsubscriptions = new List<ISubscription>();
                    foreach (EItem item in e.OldItems)
                    {
                        CSVSubscription subscription = m_subscriptions.FirstOrDefault(s => s.Items.Exists(i => i.Alias == item.Alias));
                        subscription.RemoveItems(new List<EItem>() { item });
                        updatedsubscriptions.Add(subscription);
                    }

                    updatedsubscriptions = updatedsubscriptions.Distinct().ToList();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;

            }
        }
        public void RemovedataChangedEvent(ISubscription subscription)
        {
           
        }


        #endregion

        /// <summary>
        /// Returns playback to the first archive file: it stops the timer, empties the queue,
        /// closes the reader and reopens the file manager's first file. With readfirstupdate, the
        /// first group update is read and queued. When no file can be opened, CSVReadDocument keeps
        /// the closed reader.
        /// </summary>
        public void ResetToStart(bool readfirstupdate)
        {
            if (Running)
                StopSimulation();
            UpdateQueue.Clear();

            if (CSVReadDocument != null)
            {
                CSVReadDocument?.Close();
            }

            m_filemanager.ResetToStart();

            FileStream filestream = m_filemanager.GetCurrentFile(FileAccess.Read);
            if (filestream != null)
            {
                CSVReadDocument = new StreamReader(filestream);
                if (readfirstupdate)
                    ReadNextSubscriptionUpdate();
            }
        }

        /// <summary>
        /// Starts or resumes playback from the head of the queue, resetting to the first update
        /// when the queue is empty. Because the offset is taken from the current head each time,
        /// after a stop the head fires on the next tick and the rest keep their archived spacing.
        /// </summary>
        public void StartSimulation()
        {
            if (UpdateQueue.Count == 0)
                ResetToStart(true);

            CSVSubscription.SubscriptionUpdate subscriptionupdate = UpdateQueue.Peek();
            m_simoffset = DateTime.UtcNow - subscriptionupdate.Timestamp;
            m_simulationtimer.Enabled = true;
        }

        /// <summary>
        /// Moves playback to the first group update stamped at or after time, leaving it alone at
        /// the head of the queue; each read enqueues after the queue is cleared. Example: with
        /// updates at 10:00, 10:05 and 10:10, seeking to 10:03 leaves 10:05 at the head and returns
        /// true. An unset first update resets to the start and returns false.
        /// </summary>
        public bool SeekToTime(DateTime time)
        {
            if (Running)
                StopSimulation();
            CSVSubscription.SubscriptionUpdate subscriptionupdate;
            
                if (UpdateQueue.Count > 0)
                    subscriptionupdate = UpdateQueue.Peek();
                else
                    subscriptionupdate = ReadNextSubscriptionUpdate();

                if (!subscriptionupdate.Set)
                {
                    ResetToStart(true);
                    subscriptionupdate = UpdateQueue.Peek();
                    return false;
                }
                while (subscriptionupdate.Set && subscriptionupdate.Timestamp < time)
                {
                    UpdateQueue.Clear();
                    subscriptionupdate = ReadNextSubscriptionUpdate();
                }
            
            if (subscriptionupdate.Set)
            {

                return true;

            }
            return false;
        }
        
        /// <summary>
        /// Moves the raw reader just past the line whose message ID reaches iMessageID, so that the
        /// next ReadRawUpdates starts after it. The ID is taken from the last comma field of each
        /// line, the column header row is skipped, and the first line read is discarded. With lines
        /// carrying IDs 3, 4 and 5 and a target of 5, reading stops after the line with 5. The
        /// method returns true in every case.
        /// </summary>
        public bool SeekToUpdate(int iMessageID)
        {
            EndOfArchive = false;
            if (Running)
                StopSimulation();
            ResetToStart(false);

            string text = ReadNextRawUpdate();
             int _messageid = 0;
            while (_messageid < iMessageID)
            {
                text = ReadNextRawUpdate();
                if (text != null)
                    // Name, Value, Quality, Timestamp,MessageID
                    if (text != "Name, Value, Quality, Timestamp, MessageID")
                        _messageid = Int32.Parse(text.Split(',').Last());
            }
            
            return true;
        }

        public Queue<string> ReadRawUpdates(int count)
        {
            Queue<string> returnqueue = new Queue<string>();
            for (int i = 0; i < count; i++)
            {
                string updateline = ReadNextRawUpdate();
                if (updateline != null)
                    updateline = updateline + "," + Path.GetFileName(m_filemanager.GetCurrentFile());
                returnqueue.Enqueue(updateline);
                if (updateline == null)
                {
                    EndOfArchive = true;
                    break;
                }
            }


            
            return returnqueue;
        }

        /// <summary>
        /// Positions the main archive for _item and returns its first regular update at or after
        /// time. _Previtemupdate receives the last regular update before time, or any
        /// special-quality update met in between. An update that is not Set resets to the start and
        /// returns a blank update with Set true.
        /// </summary>
        public CSVItem.ItemUpdate SeekToItemTime(DateTime time,EItem _item, ref CSVItem.ItemUpdate _Previtemupdate)
        {
            CSVItem.ItemUpdate itemupdate;
            CSVItem.ItemUpdate specialupdate = new CSVItem.ItemUpdate(true);
                      
            if (Running)
                StopSimulation();
            ResetToStart(false);
            // FileSearchForTime picks the starting file, one earlier than the first later record
            // when possible, so the update in force before time is still met.
            FileSearchForTime(_item, time);
            while (true)
            {
                // Corrupted entries are skipped; leading special-quality updates are recorded as
                // the previous update until a regular one appears.
                itemupdate = ReadNextItemUpdate(_item);
                if (itemupdate.CorruptedEntry)
                    continue;
                if (!itemupdate.Set)
                {
                    ResetToStart(false);
                    return new CSVItem.ItemUpdate(true);
                }
                if (!itemupdate.IsSpecialQuality)
                    break;
                else
                {
                    specialupdate = itemupdate;
                    _Previtemupdate = itemupdate;
                }

            }

            _Previtemupdate = itemupdate;
            // Reading goes on while updates are before time; the queue is cleared on every step so
            // that no playback updates are left in it.
            while (itemupdate.Set && itemupdate.Timestamp < time)
            {
                UpdateQueue.Clear();
                itemupdate = ReadNextItemUpdate(_item);
                // Updates with a default timestamp, such as failed parses or the missing-file
                // placeholder, don't replace the previous update.
                if (itemupdate.Timestamp != default(DateTime))
                {
                    if (!itemupdate.IsSpecialQuality && itemupdate.Timestamp < time)
                        _Previtemupdate = itemupdate;
                    else if (itemupdate.IsSpecialQuality)
                        _Previtemupdate = itemupdate;
                }

                // Special-quality updates right after a regular one are taken in here too, so the
                // loop returns the first regular update that follows them.
                while (itemupdate.IsSpecialQuality)//If there is a special Update in behind the item update we want to catch it.  It will then be replayed
                {
                    specialupdate = itemupdate;
                    itemupdate = ReadNextItemUpdate(_item);
                    if (itemupdate.Timestamp == default(DateTime))
                        continue;
                    if (!itemupdate.IsSpecialQuality && itemupdate.Timestamp < time)
                        _Previtemupdate = itemupdate;
                    else if(itemupdate.IsSpecialQuality)
                        _Previtemupdate = itemupdate;
                }
            }
            return itemupdate;
        }

        /// <summary>
        /// Stops the ticks only; the queue and the reader position are kept, so StartSimulation
        /// resumes from the same head.
        /// </summary>
        public void StopSimulation()
        {
            m_simulationtimer.Enabled = false;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads history for several items with the same details. When no reader exists yet, the
        /// simulator is first initialized with its own Items. The value cap is set to 50000,
        /// whatever the caller asked for. An item whose read throws gets an empty result, so the
        /// result list has one entry per item, in order. Closing the reader at the end doesn't
        /// matter to the next call, because HistoryRead reopens the first file each time.
        /// </summary>
        public List<HistoricalValues> HistoryFileRead(List<EItem> Items, HistoryReadDetails _details, bool processed)
        {
            List<HistoricalValues> _returnValues = new List<HistoricalValues>();
            if (CSVReadDocument == null)
            {
                Initialize(this.Items);
            }
            _details.Maxvaluestoreturn = 50000;
            foreach (var item in Items)
            {
                try
                {
                    _returnValues.Add(HistoryRead(item, _details,processed));
                }
                catch (Exception)
                {
                    _returnValues.Add(new HistoricalValues(item));
                    continue;
                }
            }
            CSVReadDocument?.Close();
            return _returnValues;
        }

        /// <summary>
        /// Reads a single item's raw history, with neither the 50000 cap nor the initialization of
        /// the list version.
        /// </summary>
        public HistoricalValues HistoryFileRead(EItem Item, HistoryReadDetails _details)
        {
           
            return HistoryRead(Item, _details, false); 
        }

        /// <summary>
        /// Builds one item's history between the detail's start and end times. It resets to the
        /// first file, finds the item's first record in its history files and in the main archive,
        /// and reads from the history files only when the start comes before the main archive's
        /// first record. It then reads the main archive when the end comes after that record, and
        /// finally drops entries that repeat the previous one.
        /// </summary>
        public HistoricalValues HistoryRead(EItem Item, HistoryReadDetails _details, bool _bProcessed)
        {

            lock (oReadingLock)
            {
                HistoricalValues _returnValues = new HistoricalValues(Item);

                if (Running)
                    StopSimulation();
                ResetToStart(false);

                DateTime _historystrt = _details.StartTime;
                DateTime _historyend = _details.EndTime;

                bool _bItemFiles = false;
                CSVItem.ItemUpdate _ItemFileFoundRecord = new CSVItem.ItemUpdate();
                // Finds the first record in the item-history files (reported through the ref
                // arguments) and the first regular record in the main archive (returned).
                CSVItem.ItemUpdate _firstfounditemupdate = ReturnFirstTimeStamp(Item, ref _bItemFiles, ref _ItemFileFoundRecord);
                
                //If there is no records tell the client that there is no records so Aggregation doesn't occur.
                if (_firstfounditemupdate.Timestamp == default(DateTime) && !_bItemFiles)
                {
                    return new HistoricalValues(Item);
                }

                // When start and end both fall on the one specific calendar day tested here, only
                // the main archive's first record is returned.
                if (_details.StartTime.Year == 2000 && _details.StartTime.Month == 1 && _details.StartTime.Day == 1 && _details.EndTime.Year == 2000 && _details.EndTime.Month == 1 && _details.EndTime.Day == 1)
                {
                    ItemContainer ic = new ItemContainer(Item,_firstfounditemupdate.Value,UInt32.Parse(_firstfounditemupdate.Quality),_firstfounditemupdate.Timestamp);
                    _returnValues.Updates.Add(ic);
                    return _returnValues;
                }

                
                bool _bStartTimeBeforeFirstFoundTime = false;
                bool _bEndTimeAfterFirstFoundTime = false;
                // A default timestamp means the main archive holds no record for the item, which
                // counts as the start coming before it.
                if (_firstfounditemupdate.Timestamp == default(DateTime) || _historystrt < _firstfounditemupdate.Timestamp)
                    _bStartTimeBeforeFirstFoundTime = true;
                if (_firstfounditemupdate.Timestamp != default(DateTime) && _historyend > _firstfounditemupdate.Timestamp)
                    _bEndTimeAfterFirstFoundTime = true;
                // A zero-length range returns a single value, preferring the item-file record when
                // one exists.
                if (_historystrt == _historyend)
                {
                    ItemContainer ic;
                    if (_bItemFiles)
                        ic = new ItemContainer(Item, _ItemFileFoundRecord.Value, UInt32.Parse(_ItemFileFoundRecord.Quality), _ItemFileFoundRecord.Timestamp);
                    else
                        ic = new ItemContainer(Item, _firstfounditemupdate.Value, UInt32.Parse(_firstfounditemupdate.Quality), _firstfounditemupdate.Timestamp);

                    _returnValues.Updates.Add(ic);
                    return _returnValues;
                }
                // Only the part of the range before the main archive's first record can live in
                // the item files, so they are searched only in that case.
                if (_bStartTimeBeforeFirstFoundTime)
                {
                    if (_bItemFiles)
                    {
                        SearchingforvaluesinItemFile(Item, _details, ref _returnValues, _bProcessed);

                    }
                }
                
                if (_bEndTimeAfterFirstFoundTime)//If the end time is after the first found record, we can set that as the start of our history records
                {
                    if (_returnValues.Updates.Count < _details.Maxvaluestoreturn)//If we are dealing with too many records, skip
                    {
                        SearchingforvaluesinMixedFile(Item, _details, ref _returnValues, _bProcessed);
                    }
                }
                
                // Marks each entry that repeats the one before it in value (compared as strings,
                // or as the same reference), source time and status code. Three identical entries
                // in a row keep only the first.
                List<ItemContainer> _returnItemContainers = new List<ItemContainer>();
                ItemContainer rPrev = null;
                foreach (var ic in _returnValues.Updates)
                {
                    if (rPrev != null)
                    {
                        if (rPrev.Value != null && ic.Value != null && ic.Value.ToString() == rPrev.Value.ToString() && ic.SourceTimeStamp == rPrev.SourceTimeStamp && ic.StatusCode == rPrev.StatusCode)
                            _returnItemContainers.Add(ic);
                        else if (rPrev != null && ic.Value == rPrev.Value && ic.SourceTimeStamp == rPrev.SourceTimeStamp && ic.StatusCode == rPrev.StatusCode)
                            _returnItemContainers.Add(ic);
                    }
                    rPrev = ic;
                }

                foreach (var item in _returnItemContainers)
                {
                    _returnValues.Updates.Remove(item);
                }
                
                

                return _returnValues;
            }
        }

        /// <summary>
        /// Reads the first record of the item's history file at index 0 and reports it through the
        /// ref arguments when its timestamp isn't the default. It then scans the main archive for
        /// the first update that is Set, has the item's alias, and is neither special-quality nor
        /// corrupted. Exceptions in either part are swallowed, so the method returns whatever it
        /// had found by then.
        /// </summary>
        private CSVItem.ItemUpdate ReturnFirstTimeStamp (EItem _item, ref bool bItemFiles, ref CSVItem.ItemUpdate _ItemFilesFoundRecord) 
        {
            CSVItem.ItemUpdate _firstTime = new CSVItem.ItemUpdate();
            bool bSearching = true;
            bItemFiles = false;
            _ItemFilesFoundRecord = new CSVItem.ItemUpdate();

            try
            {
                #region Initialize
                    //Move the speed file reference to the first Item folder setting index to 0
                int iIndex = 0;
                // Index 0 selects the first file of the item's history folder.
                MoveToNextItemFile(_item,ref iIndex);
                //Read the first update to see if it is different than the first update in the primary csv file
                CSVItem.ItemUpdate _itemFirstUpdate = ReadNextItemUpdateInItemFile(_item,ref iIndex);
                if (_itemFirstUpdate.Timestamp != default(DateTime))
                {
                    bItemFiles = true;
                    _ItemFilesFoundRecord = _itemFirstUpdate;
                }
                #endregion

            }
            catch (Exception)
            {


            }
            try
            {
                do
                {
                    // Each read consumes the main archive, leaving the reader just after the first
                    // matching record; HistoryRead's later searches reposition it themselves.
                    CSVItem.ItemUpdate _itemupdate = ReadNextItemUpdate(_item);
                    if(_itemupdate.Set && _itemupdate.Alias == _item.Alias && !_itemupdate.IsSpecialQuality && !_itemupdate.CorruptedEntry)
                    {
                        _firstTime = _itemupdate;
                        bSearching = false;
                    }
                    else if (CSVReadDocument.EndOfStream)
                    {
                        return new CSVItem.ItemUpdate();
                    }
                    
                } while (bSearching);
            }
            catch (Exception)
            {
                    
                
            }
            return _firstTime;
        }
        
        #region Searching

        /// <summary>
        /// Adds the item's values between start and end, read from its history files, to
        /// collection. It opens the file chosen by FileSearchForTimeItemFile and rewinds it, skips
        /// records before start and adds each later record up to the end time. When processed or
        /// ReturnBounds is set, the first record read and the first record past the end are also
        /// added as bounds. Any exception ends the search, keeping what has been collected.
        /// </summary>
        private void SearchingforvaluesinItemFile(EItem Item, HistoryReadDetails _details, ref HistoricalValues collection, bool bProcessed)
        {
            CSVItem.ItemUpdate _lastUpdate = new CSVItem.ItemUpdate(true);
            CSVItem.ItemUpdate _PreviousitemUpdate = new CSVItem.ItemUpdate(true);
            int iIndex = 0;
            try
            {
                int _iSetFileIndex = FileSearchForTimeItemFile(Item, _details.StartTime, ref iIndex);

                if (CSVItemReadDocument == null)
                    return;
                // FileSearchForTimeItemFile leaves the reader part-way through the file. Rewinding
                // the stream alone would leave stale text in the StreamReader's buffer, so the
                // buffer is discarded too.
                CSVItemReadDocument.BaseStream.Position = 0;
                CSVItemReadDocument.DiscardBufferedData();

                _lastUpdate = ReadNextItemUpdateInItemFile(Item, ref iIndex);
                //For Playback we need all of the special qualities, so that aggregation doesn't kick in instead of playback
                //When playback aggregates, it plays back the special update, listens to the Good Server update, aggregates,
                //listens for special updates...wash rinse repeat for every special update in the archive.  This slows 
                //down playback to a halt.
                if (bProcessed || _details.ReturnBounds)
                {
                    try
                    {
                        if (_lastUpdate.Value != null)
                        {
                            //The first value needs to have the correct status code, since it can flip flop a bunch of times if it doesnt
                            bool _bContinue = false;

                            ItemContainer ic = new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                            // Quality is compared as text with the Code of each of two fixed
                            // status codes; for either one, a second entry with the fixed quality
                            // 20 and the last collected value (or this update's value when nothing
                            // has been collected) is added as well.
                            if (_lastUpdate.Quality == new StatusCode(2147483702u).Code.ToString())
                            {
                                object dataValue = _lastUpdate.Value;
                                if (collection.Updates.Count > 0)
                                    dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                                ItemContainer ic2 = new ItemContainer(null, dataValue, 20u, _lastUpdate.Timestamp);
                                collection.Updates.Add(ic2);
                            }
                            else if (_lastUpdate.Quality == new StatusCode(2147483703u).Code.ToString())
                            {
                                object dataValue = _lastUpdate.Value;
                                if (collection.Updates.Count > 0)
                                    dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                                ItemContainer ic2 = new ItemContainer(null, dataValue, 20u, _lastUpdate.Timestamp);
                                collection.Updates.Add(ic2);

                            }
                            else
                            {
                                object _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _lastUpdate.Value.ToString(), _lastUpdate.Value);
                                ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                                if (Item.Properties.UseStatusCode)
                                    ic.StatusCode = new StatusCode(UInt32.Parse(_lastUpdate.Quality));
                            }
                            
                            collection.Updates.Add(ic);
                        }
                    }
                    catch (Exception)
                    {
                        collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                    }

                }
                if (bProcessed)
                {
                    while (_lastUpdate.IsSpecialQuality)
                    {
                        _lastUpdate = ReadNextItemUpdate(Item);
                    }
                }
                if (_iSetFileIndex != -1)
                {
                    // Records before the start time are read past; the "-1" end marker stops this
                    // in case the files run out first.
                    while (_lastUpdate.Timestamp < _details.StartTime)
                    {

                        _lastUpdate = ReadNextItemUpdateInItemFile(Item, ref iIndex);
                        if (_lastUpdate.Alias == "-1")//shouldn't hit
                            break;
                    }
                    //Special Updates (Good Status to Close Special to Close.
                    List<ItemContainer> _SpecUpdates = new List<ItemContainer>();
                    // Special-quality records found after an update are held in _SpecUpdates and
                    // added at the start of the next pass, after the update that preceded them.
                    do
                    {
                        if (_SpecUpdates.Count > 0)
                        {
                            collection.Updates.AddRange(_SpecUpdates);
                            _SpecUpdates.Clear();
                        }
                        if (_lastUpdate.Alias == "-1")
                            break;
                        if (_lastUpdate.Set)
                        {
                            try
                            {
                                object _convertedvalue = null;
                                // An empty value, or the text "null", is stored as a null value
                                // without conversion.
                                if (_lastUpdate.Value != null && _lastUpdate.Value.ToString() != "null" && _lastUpdate.Value.ToString() != "")
                                    _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _lastUpdate.Value.ToString(), _lastUpdate.Value);
                                ItemContainer ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                                if (Item.Properties.UseStatusCode)
                                    ic.StatusCode = new StatusCode(UInt32.Parse(_lastUpdate.Quality));

                                collection.Updates.Add(ic);
                            }
                            catch (Exception)
                            {
                                collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                            }

                            // The cap applies only to raw reads; processed reads collect every
                            // value in the range.
                            if (collection.Updates.Count > _details.Maxvaluestoreturn && !bProcessed)//If we are dealing with too many records, break
                            {
                                break;
                            }
                        }
                        _lastUpdate = ReadNextItemUpdateInItemFile(Item, ref iIndex);
                        while (_lastUpdate.IsSpecialQuality)
                        {
                            // Only special-quality records carrying this item's alias are kept;
                            // the others are read past.
                            if (_lastUpdate.Alias == Item.Alias)
                                _SpecUpdates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                            _lastUpdate = ReadNextItemUpdateInItemFile(Item, ref iIndex);
                        }

                        // The first record past the end time is added only as a bound, and its
                        // timestamp then ends the loop.
                        if (_lastUpdate.Timestamp > _details.EndTime )
                        {
                            if (bProcessed || _details.ReturnBounds)
                            {
                                try
                                {
                                    if (_lastUpdate.Value != null)
                                    {

                                        object _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _lastUpdate.Value.ToString(), _lastUpdate.Value);
                                        ItemContainer ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                                        if (Item.Properties.UseStatusCode)
                                            ic.StatusCode = new StatusCode(UInt32.Parse(_lastUpdate.Quality));

                                        collection.Updates.Add(ic);
                                    }
                                }
                                catch (Exception)
                                {
                                    collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                                }
                            }
                        }

                    } while (_lastUpdate.Timestamp <= _details.EndTime);
                    // Clears any updates left in the playback queue after the history read.
                    UpdateQueue.Clear();
                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Adds the item's values from the main archive between start and end to collection.
        /// SeekToItemTime supplies the first update at or after start and the one before it; the
        /// latter is added as a bound when processed or ReturnBounds is set. The loop then adds
        /// each regular update up to the end time, turns some special-quality records into extra
        /// entries, and stops at the end marker, at the cap for raw reads, or at an update that is
        /// not Set once values exist.
        /// </summary>
        private void SearchingforvaluesinMixedFile(EItem Item, HistoryReadDetails _details, ref HistoricalValues collection, bool bProcessed)
        {
            CSVItem.ItemUpdate _lastUpdate = new CSVItem.ItemUpdate(true);
            CSVItem.ItemUpdate _PreviousitemUpdate = new CSVItem.ItemUpdate(true);

            // SeekToItemTime also resets and repositions the shared reader, so this search starts
            // from the file it selects.
            _lastUpdate = SeekToItemTime(_details.StartTime, Item, ref _PreviousitemUpdate);

            if (bProcessed || _details.ReturnBounds)
            {
                try
                {
                    if (_PreviousitemUpdate.Value != null)
                    {
                        //The first value needs to have the correct status code, since it can flip flop a bunch of times if it doesnt
                        bool _bContinue = false;

                        ItemContainer ic = new ItemContainer(null, _PreviousitemUpdate.Value, UInt32.Parse(_PreviousitemUpdate.Quality), _PreviousitemUpdate.Timestamp);
                        if (_PreviousitemUpdate.Quality == new Opc.Ua.StatusCode(2147483702u).Code.ToString())
                        {
                            object dataValue = _PreviousitemUpdate.Value;
                            if (collection.Updates.Count > 0)
                                dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                            ItemContainer ic2 = new ItemContainer(null, dataValue, 20u, _PreviousitemUpdate.Timestamp);
                        }
                        else if (_PreviousitemUpdate.Quality == new Opc.Ua.StatusCode(2147483703u).Code.ToString())
                        {
                            object dataValue = _PreviousitemUpdate.Value;
                            if (collection.Updates.Count > 0)
                                dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                            ItemContainer ic2 = new ItemContainer(null, dataValue, 20u, _PreviousitemUpdate.Timestamp);

                        }
                        else
                        {
                            object _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _PreviousitemUpdate.Value.ToString(), _lastUpdate.Value);
                            ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_PreviousitemUpdate.Quality), _PreviousitemUpdate.Timestamp);
                            if (Item.Properties.UseStatusCode)
                                ic.StatusCode = new StatusCode(UInt32.Parse(_PreviousitemUpdate.Quality));
                        }

                        collection.Updates.Add(ic);
                    }
                }
                catch (Exception)
                {
                    collection.Updates.Add(new ItemContainer(null, _PreviousitemUpdate.Value, UInt32.Parse(_PreviousitemUpdate.Quality), _PreviousitemUpdate.Timestamp));

                }

            }
            // For processed reads, special-quality updates right after the seek are read past
            // before values are collected.
            if (bProcessed)
            {
                while (_lastUpdate.IsSpecialQuality)
                {
                    _lastUpdate = ReadNextItemUpdate(Item);
                }
            }

            // Set when the last entry added came from a special-quality record, so that the next
            // regular update can remove it.
            bool _bBadQualitySet = false;
            List<ItemContainer> _SpecUpdates = new List<ItemContainer>();
            do
            {
                if (_lastUpdate.Alias == "-1")//Corrupted Archive
                {
                      break;
                }
                // The missing-file placeholder is renamed to the item's alias, so it is stored
                // like a record of this item.
                if (_lastUpdate.Alias == m_filemanager.sFileMissing)
                    _lastUpdate.Alias = Item.Alias;
                if (_lastUpdate.Alias != Item.Alias)
                {
                }
                else if (_lastUpdate.Set)
                {
                    try
                    {
                        // The text "null" is stored as it is, without type conversion.
                        if (_lastUpdate.Value.ToString() == "null")
                        {
                            collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));
                        }
                        else
                        {
                            object _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _lastUpdate.Value.ToString(), _lastUpdate.Value);
                            ItemContainer ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                            if (Item.Properties.UseStatusCode)
                                ic.StatusCode = new StatusCode(UInt32.Parse(_lastUpdate.Quality));
                            bool bException = false;
                            // When the entry before the special one has the same source time as
                            // this update, the special entry is removed and this update isn't
                            // added. For example, entries X at t5 and special S, followed by an
                            // update at t5, leave only X.
                            if (_bBadQualitySet == true)//This section is to fix Historian reject issue when a data point that was rejected resolves into a till normal update.
                            {
                                _bBadQualitySet = false;
                                if (collection.Updates.Count > 1)
                                {
                                    if (collection.Updates[collection.Updates.Count - 2].SourceTimeStamp == ic.SourceTimeStamp)
                                    {
                                        collection.Updates.RemoveAt(collection.Updates.Count - 1);
                                        bException = true;
                                    }
                                }
                            }

                            if (!bException)
                                collection.Updates.Add(ic);
                        }
                    }
                    catch (Exception)
                    {
                        collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                    }
                    if (collection.Updates.Count > _details.Maxvaluestoreturn && !bProcessed)//If we are dealing with too many records, break
                    {
                        break;
                    }
                }
                else
                {
                    // An update that is not Set ends the search once at least one value has been
                    // collected; before that, it is read past.
                    if (collection.Updates.Count != 0 && _lastUpdate.Alias != "-1")
                    {
                        break;
                    }
                }
                
                _lastUpdate = ReadNextItemUpdate(Item);

                // Special-quality records that follow an update are collected before the end-time
                // check, so a range ending on them still includes them.
                while (_lastUpdate.IsSpecialQuality)
                {
                    if (_lastUpdate.Alias == Item.Alias)
                        _SpecUpdates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                        _lastUpdate = ReadNextItemUpdate(Item);
                }
                // Only the first collected record that carries one of the two fixed status codes
                // becomes an entry, holding the last collected value and that status code; the
                // others are dropped when the list is cleared.
                if (_SpecUpdates.Count > 0)
                {
                    foreach (ItemContainer _specContainer in _SpecUpdates)
                    {
                        if (_specContainer.StatusCode.Code == new Opc.Ua.StatusCode(2147483702u).Code)
                        {
                            _bBadQualitySet = true;
                            object dataValue = _specContainer.Value;
                            if (collection.Updates.Count > 0)
                                dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                            ItemContainer ic = new ItemContainer(_specContainer.Item, dataValue, 20u, _specContainer.SourceTimeStamp);
                            ic.StatusCode = new StatusCode(_specContainer.StatusCode.Code);
                            collection.Updates.Add(ic);
                            break;
                        }
                        else if (_specContainer.StatusCode == new Opc.Ua.StatusCode(2147483703u).Code)
                        {
                            _bBadQualitySet = true;
                            object dataValue = _specContainer.Value;
                            if (collection.Updates.Count > 0)
                                dataValue = collection.Updates[collection.Updates.Count - 1].Value;
                            // For the second status code, the source time is that of the last
                            // collected entry, not the special record's own time.
                            ItemContainer ic = new ItemContainer(_specContainer.Item, dataValue, 20u, collection.Updates[collection.Updates.Count - 1].SourceTimeStamp);
                            ic.StatusCode = new StatusCode(_specContainer.StatusCode.Code);
                            collection.Updates.Add(ic);
                            break;
                        }
                    }

                    _SpecUpdates.Clear();
                }

                // The first update past the end time is added only as a bound when processed or
                // ReturnBounds is set, and its timestamp then ends the loop.
                if (_lastUpdate.Timestamp > _details.EndTime)
                {
                    if (bProcessed || _details.ReturnBounds)
                    {
                        try
                        {
                            if (_lastUpdate.Value != null)
                            {
                                object _convertedvalue = Interfaces.ConvertValueToType(Item.Properties.DataType.Name, _lastUpdate.Value.ToString(), _lastUpdate.Value);
                                ItemContainer ic = new ItemContainer(null, _convertedvalue, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp);
                                if (Item.Properties.UseStatusCode)
                                    ic.StatusCode = new StatusCode(UInt32.Parse(_lastUpdate.Quality));
                                collection.Updates.Add(ic);
                            }
                        }
                        catch (Exception)
                        {
                            collection.Updates.Add(new ItemContainer(null, _lastUpdate.Value, UInt32.Parse(_lastUpdate.Quality), _lastUpdate.Timestamp));

                        }
                    }
                }
            } while (_lastUpdate.Timestamp <= _details.EndTime);
            // Clears any updates left in the playback queue after the history read.
            UpdateQueue.Clear();
        }

        #endregion

    }
}
