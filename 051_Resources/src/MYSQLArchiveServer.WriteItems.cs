/*
 * Writes a batch of item values to a MySQL database and reports each item's outcome through
 * Item.Properties.ResultID, 0 for written and 1 for failed. Server flags pick the SQL that is
 * produced: custom per-item queries, event inserts, historical rows, a single wide row per write,
 * a CASE-based update of an Items table and an update of a RealTimeData row. In the historical and
 * alias paths, statements build up in StringBuilders and in dictionaries keyed by alias. They are
 * flushed each time 1000 containers are queued and once more for the remainder. Each flush places
 * the SQL text in the shared _CurrentQuery field under oWriteLock and polls until that field is
 * emptied, then reads _iAffectedRows, where -1 marks every input item failed and ends the call.
 */
using System;
using System.Linq;
using System.Configuration;

using System.Collections.Generic;
using System.Text;
using System.Threading;

using System.Xml.Serialization;
using static CommonInterfaces.Interfaces;
using System.Data.SqlClient;
using Opc.Ua;
using System.Configuration.Provider;
using MySqlConnector;
using Resources.InterProcess;
using System.Reflection.Emit;

namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        public override List<ItemContainer> WriteItems(List<ItemContainer> ItemValues)
        {
            // Entry trace; the matching exit trace at the end runs only when the method does not
            // return early, either here or from inside a flush.
            Debugging.LogTrace.WriteMethodLog(true, "SQLArchiveServer.WriteItems");
            // Empty input comes back unchanged without any connection checks, which also keeps the
            // ItemValues[0] read below from throwing.
            if (ItemValues.Count() == 0)
            {
                return ItemValues;
            }
            // Every check below, including those in the catch block, uses this local copy rather
            // than reading _SQLConnection again.
            MySqlConnection con = _SQLConnection;
            // dValue, dQuality and dTime hold per-alias WHEN clauses for the Items-table update,
            // and dID holds the quoted IDs for its WHERE list. Keying by alias means a later
            // container for the same alias replaces the earlier fragment, so each alias appears
            // once per batch.
            Dictionary<string, string> dTable = new Dictionary<string, string>();
            Dictionary<string, string> dValue = new Dictionary<string, string>();
            Dictionary<string, string> dQuality = new Dictionary<string, string>();
            Dictionary<string, string> dTime = new Dictionary<string, string>();
            Dictionary<string, string> dID = new Dictionary<string, string>();
            // sbInsert collects the historical-table statement, sbRealTime the RealTimeData update
            // and sbQueries the text actually handed over for execution; all three are replaced
            // with new builders after each flush.
            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbRealTime = new StringBuilder();
            StringBuilder sbQueries = new StringBuilder();
            // These dictionaries hold wide-row fragments shared by the Excel-friendly historical
            // insert and the real-time update: the column name, the value, and `alias` = value,
            // each ending in a comma that is trimmed when they are joined. They are not cleared
            // during the call, so later flushes still include aliases seen in earlier batches.
            Dictionary<string, string> dHColumns = new Dictionary<string, string>();
            Dictionary<string, string> dHValues = new Dictionary<string, string>();
            Dictionary<string, string> dHUpdates = new Dictionary<string, string>();
            // The first container supplies the server name for the historical insert header and
            // the timestamp written into the RealTimeData update.
            ItemContainer parent = ItemValues[0];
            string sQueryStatement = "";
            // Holds the containers queued in the current batch. Its count drives the 1000-item
            // flush, and only its members are marked good after a flush succeeds.
            List<ItemContainer> SuccessfulWrite = new List<ItemContainer>();

            // Without a connection object, every item gets ResultID 1 and the list is returned;
            // State is left unchanged.
            if (con == null)
            {
                Debugging.LogTrace.WriteError("The SQL server does not currently have a connection to the database.");
                ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
                return ItemValues;
            }

            // A connection that exists but is not open also fails every item, and in addition
            // switches State to Reconnecting.
            if (con.State != System.Data.ConnectionState.Open)
            {
                Debugging.LogTrace.WriteError("The SQL server connection is not open: " + con.State.ToString());
                ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
                State = ServerState.Reconnecting;
                return ItemValues;
            }

            try
            {
                // Besides the open state, the Connected flag must be true; otherwise the else
                // branch near the end fails every item without building any SQL.
                if (con.State == System.Data.ConnectionState.Open && Connected)
                {
                    // In custom mode, only items that are SQLItem and have a WriteQuery
                    // contribute; each one's generated query for its value is appended in input
                    // order.
                    if (CustomDB == true)
                    {
                        String sQuery = "";
                        foreach (ItemContainer ic in ItemValues)
                        {
                            if (ic.Item is SQLItem && (ic.Item as SQLItem).WriteQuery != null)
                            {
                                // The generated pieces are joined with nothing in between, so each
                                // piece has to carry its own statement terminator.
                                sQuery = sQuery + (ic.Item as SQLItem).GenerateWriteQuery(ic.Value);
                            }
                        }

                        sbQueries.Append(sQuery);
                    }
                    else
                    {
                        // In event mode, each container whose value is a List<ItemVQT> is expanded
                        // into one INSERT per VQT, built from the first EventNotification in that
                        // VQT's array. Source, condition and message are escaped with
                        // MySqlHelper.EscapeString, and a null message is written as an empty
                        // string.
                        if (bAESource)
                        {
                            Debugging.LogTrace.WriteInfo("21062122 - " + ItemValues.Count.ToString());
                            foreach (ItemContainer ic in ItemValues)
                            {
                                if (ic.Value is List<ItemVQT>)
                                {
                                    Debugging.LogTrace.WriteInfo("21062123 - " + (ic.Value as List<ItemVQT>).Count.ToString());
                                    foreach (ItemVQT vqt in (ic.Value as List<ItemVQT>))
                                    {
                                        // The array length is logged before element 0 is read; an
                                        // empty array makes the next line throw, and the exception
                                        // is handled by the outer catch.
                                        Debugging.LogTrace.WriteInfo("21062124 - " + (vqt.Value as Opc.Ae.EventNotification[]).Length.ToString());
                                        Opc.Ae.EventNotification en = (vqt.Value as Opc.Ae.EventNotification[])[0];
                                        sbQueries.Append("Insert INTO " + UserFriendlyName + "." + TableName + " (`Event Time`, Severity, Source, Condition, Message, `Ack Req`) Values('" + en.Time.ToString() + "', '" + en.Severity.ToString() + "', '" + MySqlHelper.EscapeString(en.SourceID.ToString()) + "', '" + MySqlHelper.EscapeString(en.ConditionName.ToString()) + "', '" + MySqlHelper.EscapeString(en.Message ?? "") + "', '" + en.AckRequired.ToString() + "'); ");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The non-Excel-friendly historical mode builds one multi-row INSERT.
                            // This header is followed by one ('alias', value, 'quality', 'time'),
                            // tuple per container; for containers A and B the text reads header
                            // (A…),(B…), and the flush turns the final comma into a semicolon.
                            if (bHistoricalTable && bHistoricalExcelFriendly == false)
                            {
                                sbInsert.Append("Insert INTO " + parent.Item.Server.UserFriendlyName + "." + TableName + " (ID, Value, Quality, TimeStamp) Values ");
                            }
                            if (bHistoricalTable || bAliasTable)
                            {
                                // With bReplaceNullValues, every configured item starts out as
                                // remaining and is struck off when a container for it arrives.
                                // Whatever is left after the input loop is written from its
                                // current Properties, so each configured item is written in this
                                // call. Without the flag the list stays empty and the second loop
                                // does nothing.
                                List<EItem> lRemainingItems = new List<EItem>();
                                if (bReplaceNullValues)
                                    lRemainingItems = Items.Values.ToList();
                                foreach (ItemContainer ic in ItemValues)
                                {
                                    if (lRemainingItems.Contains(ic.Item))
                                        lRemainingItems.Remove(ic.Item);
                                    // Every container is queued up front; its ResultID becomes 0
                                    // only after the flush that contains it reports a result other
                                    // than -1.
                                    SuccessfulWrite.Add(ic);
                                    if (bHistoricalTable)
                                    {
                                        if (bHistoricalExcelFriendly == false)
                                        {
                                            // The alias is escaped for the string literal,
                                            // GetValueAsString supplies the value text, and
                                            // GetItemTime formats the source timestamp according
                                            // to ItemLocalChoice and ItemTimeChoice.
                                            sbInsert.Append("('" + MySqlHelper.EscapeString(ic.Item.Alias) + "'," + GetValueAsString(ic.Value, true) + ", '" + ic.GetQuality().ToString() + "', '" + CommonInterfaces.Interfaces.GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'),");

                                        }
                                        else
                                        {
                                            // The Excel-friendly layout uses one column per alias
                                            // in a single row. Adding an empty entry first and
                                            // then assigning lets a repeated alias overwrite its
                                            // earlier value, so the last container for an alias in
                                            // the call wins.
                                            if (!dHColumns.ContainsKey(ic.Item.Alias))
                                                dHColumns.Add(ic.Item.Alias, "");
                                            if (!dHValues.ContainsKey(ic.Item.Alias))
                                                dHValues.Add(ic.Item.Alias, "");
                                            if (!dHUpdates.ContainsKey(ic.Item.Alias))
                                                dHUpdates.Add(ic.Item.Alias, "");
                                            dHColumns[ic.Item.Alias] = "`" + ic.Item.Alias + "`,";
                                            dHValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                            dHUpdates[ic.Item.Alias] = "`" + ic.Item.Alias + "` = " + GetValueAsString(ic.Value, false) + ",";
                                        }

                                    }
                                    // The real-time row uses the same three dictionaries, so when
                                    // both flags are set the entries are written twice with
                                    // identical text.
                                    if (bRealTimeTable)
                                    {
                                        if (!dHColumns.ContainsKey(ic.Item.Alias))
                                            dHColumns.Add(ic.Item.Alias, "");
                                        if (!dHValues.ContainsKey(ic.Item.Alias))
                                            dHValues.Add(ic.Item.Alias, "");
                                        if (!dHUpdates.ContainsKey(ic.Item.Alias))
                                            dHUpdates.Add(ic.Item.Alias, "");
                                        dHColumns[ic.Item.Alias] = "`" + ic.Item.Alias + "`,";
                                        dHValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                        dHUpdates[ic.Item.Alias] = "`" + ic.Item.Alias + "` = " + GetValueAsString(ic.Value, false) + ",";
                                    }
                                    // If the source timestamp's second is above 50, for example
                                    // 10:15:55, the item's stored SourceTimestamp is reset to
                                    // default(DateTime). This changes the item itself; the CASE
                                    // time built below still uses the container's own timestamp.
                                    if (bAliasTable)
                                    {
                                        EItem i = ic.Item;
                                        if (ic.SourceTimeStamp.Second > 50)
                                            i.Properties.SourceTimestamp = default(DateTime);

                                        String sInsert = "Update " + ic.Item.Server.UserFriendlyName + ".Items Set Value = " + GetValueAsString(i.Properties.Value, true) + ", Quality = '" + i.Properties.GetQuality().ToString() +
                            "', TimeStamp = '" + CommonInterfaces.Interfaces.GetItemTime(i.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "' Where ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "';";
                                        if (!dTable.ContainsKey(ic.Item.Alias))
                                            dTable.Add(ic.Item.Alias, sInsert);
                                        else
                                            dTable[ic.Item.Alias] = sInsert;

                                        // These are the CASE fragments for one alias: the value
                                        // comes from the container, the quality from the item's
                                        // Properties and the time from the container's source
                                        // timestamp. sID is the quoted alias for the WHERE ID IN
                                        // list.
                                        String sValue = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN " + GetValueAsString(ic.Value, true);
                                        String sQuality = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN '" + i.Properties.GetQuality() + "'";
                                        String sTime = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN '" + CommonInterfaces.Interfaces.GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'";
                                        String sID = "'" + MySqlHelper.EscapeString(ic.Item.Alias) + "'";
                                        if (!dValue.ContainsKey(ic.Item.Alias)) dValue.Add(ic.Item.Alias, sValue); else dValue[ic.Item.Alias] = sValue;
                                        if (!dQuality.ContainsKey(ic.Item.Alias)) dQuality.Add(ic.Item.Alias, sQuality); else dQuality[ic.Item.Alias] = sQuality;
                                        if (!dTime.ContainsKey(ic.Item.Alias)) dTime.Add(ic.Item.Alias, sTime); else dTime[ic.Item.Alias] = sTime;
                                        if (!dID.ContainsKey(ic.Item.Alias)) dID.Add(ic.Item.Alias, sID); else dID[ic.Item.Alias] = sID;
                                    }
                                    // At exactly 1000 queued containers, everything built so far
                                    // is turned into SQL and executed. A call with 2500 containers
                                    // therefore flushes at 1000 and 2000 and leaves 500 for the
                                    // final block after the loops.
                                    if (SuccessfulWrite.Count() == 1000)
                                    {
                                        if (bRealTimeTable)
                                        {
                                            // The `alias` = value fragments are joined and the
                                            // last comma dropped, so `A` = x,`B` = y, becomes `A`
                                            // = x,`B` = y. The result forms one UPDATE of
                                            // RealTimeData, with no WHERE clause, stamped with the
                                            // parent container's time.
                                            String sConcat = "";
                                            foreach (String s in (dHUpdates.Values.ToList()))
                                            {
                                                sConcat = sConcat + s;
                                            }
                                            sConcat = sConcat.Remove(sConcat.Length - 1);
                                            sbRealTime.Append("Update " + UserFriendlyName + ".RealTimeData Set " + sConcat + ",TimeStamp = '" + GetItemTime(parent.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                                        }
                                        // For the Excel-friendly insert, column names and values
                                        // are each joined and trimmed of their last comma. The row
                                        // is stamped with the current time rather than a source
                                        // timestamp.
                                        if (bHistoricalTable && bHistoricalExcelFriendly)
                                        {
                                            string ssValues = "";
                                            foreach (String s in (dHValues.Values.ToList())) ssValues = ssValues + s;
                                            ssValues = ssValues.Remove(ssValues.Length - 1);
                                            string ssColumns = "";
                                            foreach (String s in (dHColumns.Values.ToList())) ssColumns = ssColumns + s;
                                            ssColumns = ssColumns.Remove(ssColumns.Length - 1);
                                            sbInsert.Append("Insert INTO " + UserFriendlyName + "." + TableName + " (" + ssColumns + ", TimeStamp) Values(" + ssValues + ", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'); ");
                                        }
                                        sQueryStatement = "";
                                        // Builds one UPDATE of the Items table. For aliases A and
                                        // B it reads SET Value = CASE WHEN ID = 'A' THEN … WHEN ID
                                        // = 'B' THEN … ELSE ID END, the same for Quality and
                                        // TimeStamp, then WHERE ID IN('A','B'). Trimming the ID
                                        // list's last character requires dID to be non-empty.
                                        if (bAliasTable)
                                        {
                                            String sValues = "";
                                            foreach (String s in (dTable.Values)) sValues = sValues + s;
                                            String val = ""; String q = ""; String time = ""; String id = "";
                                            foreach (String s in (dValue.Values)) val = val + s + " ";
                                            foreach (String s in (dQuality.Values)) q = q + s + " ";
                                            foreach (String s in (dTime.Values)) time = time + s + " ";
                                            foreach (String s in (dID.Values)) id = id + s + ",";
                                            id = id.Remove(id.Length - 1, 1);
                                                sQueryStatement = "UPDATE " + UserFriendlyName + ".Items SET Value = CASE" + val + @"
                                                   ELSE ID
                                                   END
                                    , Quality = CASE" + q + @"
                                                   ELSE ID
                                                   END
                                    , TimeStamp = CASE" + time + @"
                                                   ELSE ID
                                                   END
                                                   WHERE ID IN(" + id + ");";
                                        }
                                        // The last character of the historical text is replaced
                                        // with a semicolon; in the multi-row form that character
                                        // is the comma after the last tuple.
                                        if (bHistoricalTable)
                                        {
                                            sbInsert = sbInsert.Remove(sbInsert.Length - 1, 1);
                                            sbInsert.Append(";");
                                        }
                                        // The alias update comes first and the historical insert
                                        // second, and both are handed over as a single text.
                                        sbQueries.Append(sQueryStatement + sbInsert);

                                        if (sbQueries.ToString() != "")
                                        {
                                            // Holding oWriteLock lets only one writer at a time
                                            // use the shared fields. The polling loop ends only
                                            // when _CurrentQuery is set back to an empty string
                                            // outside this method, after which _iAffectedRows
                                            // holds the outcome; until then the thread waits in
                                            // 100 ms sleeps.
                                            lock (oWriteLock)
                                            {
                                                _CurrentSQLConnection = _SQLConnection;
                                                _bWaitingForResponse = true;
                                                _CurrentQuery = sbQueries.ToString();
                                                while (_CurrentQuery != "")
                                                    Thread.Sleep(100);
                                                Debugging.LogTrace.WriteInfo("21041213 - affected rows " + _iAffectedRows.ToString() + Environment.NewLine + Environment.NewLine + sbQueries.ToString());
                                                // A result of -1 counts as failure. Every container
                                                // in the input, including those from batches already
                                                // committed, gets ResultID 1, and the method returns
                                                // without processing the remaining containers.
                                                if (_iAffectedRows == -1)
                                                {
                                                    _bWaitingForResponse = false;
                                                    ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
                                                    return ItemValues;
                                                }
                                                _bWaitingForResponse = false;
                                            }
                                        }
                                        // Only after a successful hand-off are the batch's items
                                        // set to good quality and ResultID 0.
                                        foreach (ItemContainer i in SuccessfulWrite)
                                        {
                                            i.Item.Properties.SetQuality((uint)Opc.Da.qualityBits.good);
                                            i.Item.Properties.ResultID = 0;
                                        }
                                        // Per-batch state is reset and sbInsert is restarted with
                                        // a fresh multi-row header, so the next batch's tuples can
                                        // follow its Values keyword.
                                        SuccessfulWrite.Clear();
                                        dTable.Clear();
                                        dValue.Clear();
                                        dQuality.Clear();
                                        dTime.Clear();
                                        dID.Clear();
                                        sbInsert = new StringBuilder();
                                        sbRealTime = new StringBuilder();
                                        sbQueries = new StringBuilder();

                                        if (bHistoricalTable && bHistoricalExcelFriendly == false)
                                            sbInsert.Append("; Insert INTO " + parent.Item.Server.UserFriendlyName + "." + TableName + " (ID, Value, Quality, TimeStamp) Values ");
                                    }
                                }
                                // This second pass covers configured items that received no
                                // container. Each is wrapped in a new ItemContainer built from its
                                // current value, quality and source timestamp. It then goes
                                // through the same steps and the same 1000-count flush as the
                                // input containers, continuing the count left by the first loop.
                                foreach (EItem item in lRemainingItems)
                                {
                                    ItemContainer ic = new ItemContainer(item, item.Properties.Value, item.Properties.GetQuality(), item.Properties.SourceTimestamp);
                                    SuccessfulWrite.Add(ic);
                                    if (bHistoricalTable)
                                    {
                                        if (bHistoricalExcelFriendly == false)
                                        {
                                            sbInsert.Append("('" + MySqlHelper.EscapeString(ic.Item.Alias) + "'," + GetValueAsString(ic.Value, true) + ", '" + ic.GetQuality().ToString() + "', '" + CommonInterfaces.Interfaces.GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'),");

                                        }
                                        else
                                        {
                                            if (!dHColumns.ContainsKey(ic.Item.Alias))
                                                dHColumns.Add(ic.Item.Alias, "");
                                            if (!dHValues.ContainsKey(ic.Item.Alias))
                                                dHValues.Add(ic.Item.Alias, "");
                                            if (!dHUpdates.ContainsKey(ic.Item.Alias))
                                                dHUpdates.Add(ic.Item.Alias, "");
                                            dHColumns[ic.Item.Alias] = "`" + ic.Item.Alias + "`,";
                                            dHValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                            dHUpdates[ic.Item.Alias] = "`" + ic.Item.Alias + "` = " + GetValueAsString(ic.Value, false) + ",";
                                        }

                                    }
                                    if (bRealTimeTable)
                                    {
                                        if (!dHColumns.ContainsKey(ic.Item.Alias))
                                            dHColumns.Add(ic.Item.Alias, "");
                                        if (!dHValues.ContainsKey(ic.Item.Alias))
                                            dHValues.Add(ic.Item.Alias, "");
                                        if (!dHUpdates.ContainsKey(ic.Item.Alias))
                                            dHUpdates.Add(ic.Item.Alias, "");
                                        dHColumns[ic.Item.Alias] = "`" + ic.Item.Alias + "`,";
                                        dHValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                        dHUpdates[ic.Item.Alias] = "`" + ic.Item.Alias + "` = " + GetValueAsString(ic.Value, false) + ",";
                                    }
                                    if (bAliasTable)
                                    {
                                        EItem i2 = ic.Item;
                                        // The same seconds rule as for input containers applies
                                        // here; the CASE value is read from the item's Properties,
                                        // which is also where the container's value came from.
                                        if (ic.SourceTimeStamp.Second > 50)
                                            i2.Properties.SourceTimestamp = default(DateTime);

                                        String sInsert = "Update " + ic.Item.Server.UserFriendlyName + ".Items Set Value = " + GetValueAsString(i2.Properties.Value, true) + ", Quality = '" + i2.Properties.GetQuality().ToString() +
                            "', TimeStamp = '" + CommonInterfaces.Interfaces.GetItemTime(i2.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "' Where ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "';";
                                        if (!dTable.ContainsKey(ic.Item.Alias))
                                            dTable.Add(ic.Item.Alias, sInsert);
                                        else
                                            dTable[ic.Item.Alias] = sInsert;

                                        String sValue = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN " + GetValueAsString(i2.Properties.Value, true);
                                        String sQuality = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN '" + i2.Properties.GetQuality() + "'";
                                        String sTime = " WHEN ID = '" + MySqlHelper.EscapeString(ic.Item.Alias) + "' THEN '" + CommonInterfaces.Interfaces.GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'";
                                        String sID = "'" + MySqlHelper.EscapeString(ic.Item.Alias) + "'";
                                        if (!dValue.ContainsKey(ic.Item.Alias)) dValue.Add(ic.Item.Alias, sValue); else dValue[ic.Item.Alias] = sValue;
                                        if (!dQuality.ContainsKey(ic.Item.Alias)) dQuality.Add(ic.Item.Alias, sQuality); else dQuality[ic.Item.Alias] = sQuality;
                                        if (!dTime.ContainsKey(ic.Item.Alias)) dTime.Add(ic.Item.Alias, sTime); else dTime[ic.Item.Alias] = sTime;
                                        if (!dID.ContainsKey(ic.Item.Alias)) dID.Add(ic.Item.Alias, sID); else dID[ic.Item.Alias] = sID;
                                    }
                                    // This flush matches the first loop's flush line for line, and
                                    // the final block below repeats it again, so the three copies
                                    // have to stay in step.
                                    if (SuccessfulWrite.Count() == 1000)
                                    {
                                        if (bRealTimeTable)
                                        {
                                            String sConcat = "";
                                            foreach (String s in (dHUpdates.Values.ToList()))
                                            {
                                                sConcat = sConcat + s;
                                            }
                                            sConcat = sConcat.Remove(sConcat.Length - 1);
                                            sbRealTime.Append("Update " + UserFriendlyName + ".RealTimeData Set " + sConcat + ",TimeStamp = '" + GetItemTime(parent.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                                        }
                                        if (bHistoricalTable && bHistoricalExcelFriendly)
                                        {
                                            string ssValues = "";
                                            foreach (String s in (dHValues.Values.ToList())) ssValues = ssValues + s;
                                            ssValues = ssValues.Remove(ssValues.Length - 1);
                                            string ssColumns = "";
                                            foreach (String s in (dHColumns.Values.ToList())) ssColumns = ssColumns + s;
                                            ssColumns = ssColumns.Remove(ssColumns.Length - 1);
                                            sbInsert.Append("Insert INTO " + UserFriendlyName + "." + TableName + " (" + ssColumns + ", TimeStamp) Values(" + ssValues + ", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'); ");
                                        }
                                        sQueryStatement = "";
                                        if (bAliasTable)
                                        {
                                            String sValues = "";
                                            foreach (String s in (dTable.Values)) sValues = sValues + s;
                                            String val = ""; String q = ""; String time = ""; String id = "";
                                            foreach (String s in (dValue.Values)) val = val + s + " ";
                                            foreach (String s in (dQuality.Values)) q = q + s + " ";
                                            foreach (String s in (dTime.Values)) time = time + s + " ";
                                            foreach (String s in (dID.Values)) id = id + s + ",";
                                            id = id.Remove(id.Length - 1, 1);
                                            sQueryStatement = "UPDATE " + UserFriendlyName + ".Items SET Value = CASE" + val + @"
                                                   ELSE ID
                                                   END
                                    , Quality = CASE" + q + @"
                                                   ELSE ID
                                                   END
                                    , TimeStamp = CASE" + time + @"
                                                   ELSE ID
                                                   END
                                                   WHERE ID IN(" + id + ");";
                                        }
                                        if (bHistoricalTable)
                                        {
                                            sbInsert = sbInsert.Remove(sbInsert.Length - 1, 1);
                                            sbInsert.Append(";");
                                        }
                                        sbQueries.Append(sQueryStatement + sbInsert);

                                        if (sbQueries.ToString() != "")
                                        {
                                            lock (oWriteLock)
                                            {
                                                _CurrentSQLConnection = _SQLConnection;
                                                _bWaitingForResponse = true;
                                                _CurrentQuery = sbQueries.ToString();
                                                    while (_CurrentQuery != "")
                                                        Thread.Sleep(100);
                                                Debugging.LogTrace.WriteInfo("21041213 - affected rows " + _iAffectedRows.ToString() + Environment.NewLine + Environment.NewLine + sbQueries.ToString());
                                                if (_iAffectedRows == -1)
                                                {
                                                    _bWaitingForResponse = false;
                                                    ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
                                                    return ItemValues;
                                                }
                                                _bWaitingForResponse = false;
                                            }
                                        }
                                        // Marks the items in this batch good, including the
                                        // wrapped remaining items, through their Item references.
                                        foreach (ItemContainer i in SuccessfulWrite)
                                        {
                                            i.Item.Properties.SetQuality((uint)Opc.Da.qualityBits.good);
                                            i.Item.Properties.ResultID = 0;
                                        }
                                        SuccessfulWrite.Clear();
                                        dTable.Clear();
                                        dValue.Clear();
                                        dQuality.Clear();
                                        dTime.Clear();
                                        dID.Clear();
                                        sbInsert = new StringBuilder();
                                        sbRealTime = new StringBuilder();
                                        sbQueries = new StringBuilder();

                                        if (bHistoricalTable && bHistoricalExcelFriendly == false)
                                            sbInsert.Append("; Insert INTO " + parent.Item.Server.UserFriendlyName + "." + TableName + " (ID, Value, Quality, TimeStamp) Values ");
                                    }
                                }
                            }
                        }
                    }

                    // The final flush handles the containers still queued after the loops, which
                    // number fewer than 1000.
                    if (SuccessfulWrite.Count() > 0)
                    {
                        if (bRealTimeTable)
                        {
                            String sConcat = "";
                            foreach (String s in (dHUpdates.Values.ToList()))
                            {
                                sConcat = sConcat + s;
                            }
                            sConcat = sConcat.Remove(sConcat.Length - 1);
                            sbRealTime.Append("Update " + UserFriendlyName + ".RealTimeData Set " + sConcat + ",TimeStamp = '" + GetItemTime(parent.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                        }
                        if (bHistoricalTable && bHistoricalExcelFriendly)
                        {
                            string ssValues = "";
                            foreach (String s in (dHValues.Values.ToList())) ssValues = ssValues + s;
                            string ssColumns = "";
                            foreach (String s in (dHColumns.Values.ToList())) ssColumns = ssColumns + s;

                            // With bReplaceNullValues, any configured item that has no column yet
                            // is appended with its current value, and each such value is also
                            // logged at error level.
                            if (bReplaceNullValues)
                            {
                                foreach (EItem i in Items.Values)
                                {
                                    if (!dHValues.ContainsKey(i.Alias))
                                    {
                                        string sActval = GetValueAsString(i.Properties.Value, false);
                                        Debugging.LogTrace.WriteError("22040502 - " + sActval);
                                        ssValues = ssValues + sActval + ",";
                                        ssColumns = ssColumns + "`" + i.Alias + "`,";
                                    }
                                }
                            }
                            // The comma trim needs at least one column; in this path every queued
                            // container has added one, and SuccessfulWrite is non-empty here.
                            ssValues = ssValues.Remove(ssValues.Length - 1);
                            ssColumns = ssColumns.Remove(ssColumns.Length - 1);
                            sbInsert.Append("Insert INTO " + UserFriendlyName + "." + TableName + " (" + ssColumns + ", TimeStamp) Values(" + ssValues + ", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'); ");
                        }
                        sQueryStatement = "";
                        if (bAliasTable)
                        {
                            String sValues = "";
                            foreach (String s in (dTable.Values)) sValues = sValues + s;
                            String val = ""; String q = ""; String time = ""; String id = "";
                            foreach (String s in (dValue.Values)) val = val + s + " ";
                            foreach (String s in (dQuality.Values)) q = q + s + " ";
                            foreach (String s in (dTime.Values)) time = time + s + " ";
                            foreach (String s in (dID.Values)) id = id + s + ",";
                            id = id.Remove(id.Length - 1, 1);
                            sQueryStatement = "UPDATE " + UserFriendlyName + ".Items SET Value = CASE" + val + @"
                                                   ELSE ID
                                                   END
                                    , Quality = CASE" + q + @"
                                                   ELSE ID
                                                   END
                                    , TimeStamp = CASE" + time + @"
                                                   ELSE ID
                                                   END
                                                   WHERE ID IN(" + id + ");";
                        }
                        if (bHistoricalTable)
                        {
                            sbInsert = sbInsert.Remove(sbInsert.Length - 1, 1);
                            sbInsert.Append(";");
                        }
                        sbQueries.Append(sQueryStatement + sbInsert);

                        if (sbQueries.ToString() != "")
                        {
                            // This is the same hand-off as inside the loops, without the
                            // affected-rows trace.
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = _SQLConnection;
                                _bWaitingForResponse = true;
                                _CurrentQuery = sbQueries.ToString();
                                    while (_CurrentQuery != "")
                                        Thread.Sleep(100);
                                // A result of -1 again fails every input container and returns
                                // early.
                                if (_iAffectedRows == -1)
                                {

                                    _bWaitingForResponse = false;
                                    ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
                                    return ItemValues;
                                }
                                _bWaitingForResponse = false;
                            }
                        }
                        foreach (ItemContainer i in SuccessfulWrite)
                        {
                            i.Item.Properties.SetQuality((uint)Opc.Da.qualityBits.good);
                            i.Item.Properties.ResultID = 0;
                        }
                        SuccessfulWrite.Clear();
                    }


                    // The real-time update is handed over separately after all other statements,
                    // and its result is not compared with -1. When sbRealTime is empty,
                    // _CurrentQuery is set to an empty string and no wait happens.
                    try
                    {
                        if (bRealTimeTable)
                        {
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = _SQLConnection;
                                _bWaitingForResponse = true;
                                _CurrentQuery = sbRealTime.ToString();
                                if (_CurrentQuery != "" && bRealTimeTable)
                                    while (_CurrentQuery != "")
                                        Thread.Sleep(100);
                            }
                            _bWaitingForResponse = false;

                        }
                    }
                    catch (Exception e)
                    {
                        // The message is logged together with the pending real-time text and the
                        // exception is rethrown, so the outer catch handles it as well.
                        Debugging.LogTrace.WriteError("21081216 - There was an exception writeitems. Exception: " + e.Message + sbRealTime);
                        throw e;
                    }
                }
                else
                    ItemValues.ForEach(iv => iv.Item.Properties.ResultID = 1);
            }
            catch (Exception e)
            {
                // While the connection is still open the failure is only logged and items keep
                // whatever ResultID they already had; otherwise every input item is set to bad
                // quality and ResultID 1.
                if (con.State == System.Data.ConnectionState.Open)
                {
                    Debugging.LogTrace.WriteError("21081217 - There was an exception writeitems. Exception: " + e.Message);
                }
                else
                {
                    Debugging.LogTrace.WriteError("21081218 - There was an exception writeitems. Exception: " + e.Message);
                    foreach (ItemContainer ic in ItemValues)
                    {
                        ic.Item.Properties.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                        ic.Item.Properties.ResultID = 1;
                    }
                    // Here only a server currently in the Asynchronous state is moved to
                    // Reconnecting.
                    if (State == ServerState.Asynchronous)
                    {
                        if (!(con.State == System.Data.ConnectionState.Open))
                        {
                            if (State != ServerState.Reconnecting)
                                State = ServerState.Reconnecting;
                        }
                    }
                }

                // Logs the full exception along with the pending query text.
                Debugging.LogTrace.WriteError("17050310 - There was a problem trying to write to SQL. Exception: " + e.ToString() + Environment.NewLine + Environment.NewLine + sbQueries);
                // A NullReferenceException also logs the connection's properties one by one and
                // ends with State set to Reconnecting, whatever the connection state checked
                // above.
                if (e is NullReferenceException)
                {
                    Debugging.LogTrace.WriteError("21063001 - The exception was a NullReferenceException. Checking the Properties:");
                    if (con == null)
                        Debugging.LogTrace.WriteError("DBConnection is null");
                    else
                        Debugging.LogTrace.WriteError("DBConnection is " + con.ToString());
                    // The connection string is rebuilt through MySqlConnectionStringBuilder with
                    // its Password replaced before it is logged.
                    if (con.ConnectionString == null)
                        Debugging.LogTrace.WriteError("ConnectionString is null");
                    else
                        Debugging.LogTrace.WriteError("ConnectionString is " + new MySqlConnectionStringBuilder(con.ConnectionString) { Password = "" }.ConnectionString);
                    if (con.Container == null)
                        Debugging.LogTrace.WriteError("Container is null");
                    else
                        Debugging.LogTrace.WriteError("Container is " + con.Container.ToString());
                    if (con.DataSource == null)
                        Debugging.LogTrace.WriteError("DataSource is null");
                    else
                        Debugging.LogTrace.WriteError("DataSource is " + con.DataSource.ToString());
                    if (con.Database == null)
                        Debugging.LogTrace.WriteError("Database is null");
                    else
                        Debugging.LogTrace.WriteError("Database is " + con.Database.ToString());
                    if (con.ServerVersion == null)
                        Debugging.LogTrace.WriteError("ServerVersion is null");
                    else
                        Debugging.LogTrace.WriteError("ServerVersion is " + con.ServerVersion.ToString());
                    if (con.Site == null)
                        Debugging.LogTrace.WriteError("Site is null");
                    else
                        Debugging.LogTrace.WriteError("Site is " + con.Site.ToString());
                    Debugging.LogTrace.WriteError("SQL State = " + con.State.ToString());
                    if (State != ServerState.Reconnecting)
                    {
                        Debugging.LogTrace.WriteError("Setting SQL to reconnect.");
                        State = ServerState.Reconnecting;
                    }
                }
            }
            Debugging.LogTrace.WriteMethodLog(false, "SQLArchiveServer.WriteItems");
            // Normal completion returns the same list; each item's outcome is carried in its
            // Properties.ResultID and quality.
            return ItemValues;
        }
    }
}
