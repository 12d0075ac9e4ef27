/*
 * Copies archived history into a CSV file named after its directory and acts as a forward target
 * that ignores live and item updates. SetRequestMethods must supply the history delegate before
 * Initialize is called. Initialize runs StartCopySim, which pulls blocks of ten raw lines through
 * that delegate and appends each block to the file. The copy stops when a block comes back empty
 * or starts with null.
 */
using Resources.Drivers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Resources.InterProcess
{
    public class CSVClient : IForward
    {
        string newdirectory;
        string filepath;
        CSVSimulator csvreader;
        internal dHistoryRequest historyrequest;
        dRequestLastMessage requestLastMessage;
        public CSVClient(string newdirectory)
        {
            this.newdirectory = newdirectory;
            // The file is named after the directory's last segment, so a directory data\Plant
            // gives data\Plant\Plant.csv.
            filepath = Path.Combine(newdirectory,Path.GetFileName(newdirectory)) + ".csv";
        }

        public bool Initialize(Dictionary<string, EItem> items, int lastknownmessagenumbersent)
        {
            if (Directory.Exists(newdirectory))
            {
            }
            else
            {
                // When the directory is new, the CSV file is created right after it. Close
                // releases the handle that File.Create leaves open, so later appends can open the
                // file.
                Directory.CreateDirectory(newdirectory); //This is to protect against failure, but normally should succeed prior.

                File.Create(Path.Combine(newdirectory,Path.GetFileName(newdirectory)) + ".csv").Close();
            }
            if(!File.Exists(filepath))
            {
                File.Create(filepath).Close();
            }
            // Blocks until the history copy ends, pausing one second between blocks, so Initialize
            // returns only after the copy and then reports true.
            StartCopySim(lastknownmessagenumbersent, -1);

            return true;
        }

        public void SetRequestMethods(dHistoryRequest historyrequest,dRequestLastMessage requestLastMessage)
        {
            this.historyrequest = historyrequest;
            this.requestLastMessage = requestLastMessage;
        }

        /// <summary>
        /// Drains the caller's queue, ends each entry with a line break and appends them all in one
        /// write. An empty queue appends nothing.
        /// </summary>
        public void WriteHistory(Queue<string> historyupdate)
        {
            Debug.WriteLine("Number of updates: " + historyupdate.Count.ToString());
            string filelines="";
            while (historyupdate.Count > 0)
            {
                var update = historyupdate.Dequeue();
                Debug.WriteLine(update);
                filelines = filelines + update + Environment.NewLine;
            }
            File.AppendAllText(filepath,filelines);
        }

        private void StartCopySim(int messagestart, int messageend)
        {
            Queue<string> historyupdate = new Queue<string>();
            // The first call passes false so the source seeks to messagestart. Later calls pass
            // true to continue after the previous block.
            historyupdate = historyrequest(messagestart, messageend,10,false);
            while (historyupdate.Count > 0 && historyupdate.Peek() != null)
            {
                WriteHistory(historyupdate);
                historyupdate= historyrequest(messagestart,messageend,10,true);
                System.Threading.Thread.Sleep(1000);
            }
            Debug.WriteLine("Finished history copy.");

        }

        #region IForward Methods
        /// <summary>
        /// The forward-interface members do nothing here: new items are ignored, uninitializing is
        /// a no-op and live updates return an empty list.
        /// </summary>
        public void NewItems(Dictionary<EItem, EItem> forwarditems)
        {
        }

        public void UnInitialize()
        {
        }

        public List<ItemContainer> LiveUpdate(Queue<string> liveitemupdates)
        {
            return new List<ItemContainer>();
        }

        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage lastmessagerequest)
        {
            SetRequestMethods(historyrequest, lastmessagerequest);
        }

        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage lastmessagerequest, dRealtimeUpdate realtimeupdate)
        {
            SetRequestMethods(historyrequest, lastmessagerequest);
        }
        #endregion
    }
}
