/*
 * Writes item updates into MySQL: live values go to an Items table, updated per ID with CASE
 * expressions, and/or to every row of RealTimeData, while history goes to a configured table plus
 * a StoreAndForward message ID. ParseItemUpdate turns a comma-separated line into an
 * ItemContainer. Three WriteLive overloads accept containers, ItemInformation (through LiveUpdate)
 * or UAItem, and WriteHistory batches history through CreateSQLQuery. None of these writers runs
 * SQL itself: under oWriteLock each places its text in _CurrentQuery with _CurrentSQLConnection
 * and polls until that field is cleared, so only one query is pending at a time.
 */
using Debugging;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using System.Xml.Schema;
using System.Xml.Serialization;
using CommonInterfaces;
using static CommonInterfaces.Interfaces;
using Xi.Contracts.Constants;
using Expert_Server_Configuration;
using Resources.InterProcess;
using System.IO;


namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        /// <summary>
        /// Turns one comma-separated update line into an ItemContainer, or returns null for a line
        /// it cannot use. The expected fields, in order, are name, value, quality, timestamp,
        /// message ID and server type.
        /// </summary>
        private ItemContainer ParseItemUpdate(string line)
        {
            ItemContainer returnValue;
            try
            {
                // Rejects null or empty lines, lines with fewer than three commas, and the column
                // header line. For example, "A,1,2" has two commas and yields null.
                if (String.IsNullOrEmpty(line) || line.Count(c => c == ',') < 3 || line == "Name, Value, Quality, Timestamp, MessageID") return null;
            }
            catch (IOException ihoEx)
            {
                LogTrace.WriteError("A IOException occurred in the ParseItemUpdate: " + ihoEx.ToString());
                return null;
            }
            catch (OutOfMemoryException omEx)
            {
                LogTrace.WriteError("A OutOfMemoryException occurred in the ParseItemUpdate: " + omEx.ToString());
                throw omEx;
            }

            if (!line.Contains(',')) return null;
            // Indexes 0 to 5 require SplitLineInformation to return six entries. A shorter list
            // throws here, outside both try blocks, so that exception reaches the caller.
            List<string> vals = SplitLineInformation(line, 6);
            string name = vals[0];
            string value = vals[1];
            string quality = vals[2];
            string timestamp = vals[3];
            string messageid = vals[4];
            string servertype = vals[5];
            // Names not registered in Items are dropped, except the wildcard "*". That becomes a
            // container with a null item, an empty value and quality 0, carrying only the
            // timestamp, message ID and server type.
            if (!Items.ContainsKey(name))
            {
                if (name == "*")
                {
                    return new ItemContainer(null, "", 0, DateTime.Parse(timestamp), int.Parse(messageid), servertype);
                }
                else
                {
                    return null;
                }
            }
            try
            {
                // When "*" is itself a key in Items, it gets a fresh SQLItem rather than the
                // registered item.
                if (name == "*")
                {
                    return new ItemContainer(new SQLItem(), "", 0, DateTime.Parse(timestamp), int.Parse(messageid), servertype);
                }
                EItem item = null;
                item = Items[name];
                // Appending "Z" makes DateTime.Parse treat the text as UTC and return it converted
                // to local time.
                DateTime sourcetimestamp = DateTime.Parse(timestamp + "Z");
                // Quality must parse as an unsigned integer. A negative or non-numeric quality, or
                // a bad message ID or timestamp, throws, and the catch-all below turns that into a
                // null result.
                returnValue = new ItemContainer(item, value, uint.Parse(quality), sourcetimestamp, int.Parse(messageid), servertype);

            }
            catch (MissingMemberException ex)
            {

                // MissingMemberException is rethrown instead of being turned into null, so it is
                // the one failure type that leaves this block.
                throw ex;
            }
            catch (Exception)
            {
                returnValue = null;
            }

            return returnValue;
        }


        /// <summary>
        /// Entry point for live values arriving as ItemInformation. oWriteLiveLock serialises
        /// callers, so one batch finishes building and handing over its SQL before the next begins.
        /// Returns the items that WriteLive updated.
        /// </summary>
        public List<EItem> LiveUpdate(List<Expert_Server_Configuration.ItemInformation> liveitems)
        {
            lock (oWriteLiveLock)
            {
                List<EItem> ItemsWritten = new List<EItem>();
                List<ItemContainer> valuestowrite = new List<ItemContainer>();

                Debug.WriteLine("Number of live items in the sql server update: " + liveitems.Count.ToString());

                List<EItem> Items = this.WriteLive(liveitems);

                return Items;
            }
        }

        /// <summary>
        /// Writes the value of each container to whichever live tables bAliasTable and
        /// bRealTimeTable enable, and returns the containers' items in input order, duplicates
        /// included. When the input is empty or _Connected is false, nothing is written and an
        /// empty list is returned.
        /// </summary>
        private List<EItem> WriteLive(List<ItemContainer> ItemValues)
        {
            List<EItem> ItemsWritten = new List<EItem>();
            Console.WriteLine("22103101 - " + ItemValues.Count().ToString());
            LogTrace.WriteMethodLog(true, "SQLArchiveServer.WriteLive");


            List<EItem> vItems = new List<EItem>();

            MySqlConnection _SQLConnection = this._SQLConnection;

            if (ItemValues.Count() == 0 || !_Connected)
            {
                return new List<EItem>();
            }

            Dictionary<string, string> RealTimeTableItems = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableValues = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableSets = new Dictionary<string, string>();
            List<ExcelHistoryValue> lExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();

            Dictionary<string, string> AliasTableValues = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableQuality = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableTimestamp = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableAlias = new Dictionary<string, string>();
            int iCounter = 0;
            // Each dictionary is keyed by alias, so when an alias appears twice the later
            // container replaces the earlier fragment. Only the last value per alias reaches the
            // query, while ItemsWritten still lists the item both times.
            foreach (ItemContainer Container in ItemValues)
            {
                iCounter += 1;
                ItemsWritten.Add(Container.Item);
                if (bAliasTable)
                {
                    // Each fragment is one WHEN branch of a CASE on the ID column, matching the
                    // alias and producing GetValueAsString's quoted-form value. Quality and
                    // timestamp are wrapped in single quotes as strings.
                    string value = " WHEN ID = '" + Container.Item.Alias + "' THEN " + GetValueAsString(Container.Value, true);
                    string Quality = " WHEN ID = '" + Container.Item.Alias + "' THEN '" + Container.GetQuality().ToString() + "'";
                    string Timestamp = " WHEN ID = '" + Container.Item.Alias + "' THEN '" + GetItemTime(Container.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string AliasEnd = "'" + Container.Item.Alias + "'";
                    if (!AliasTableValues.ContainsKey(Container.Item.Alias)) AliasTableValues.Add(Container.Item.Alias, value);
                    else AliasTableValues[Container.Item.Alias] = value;
                    if (!AliasTableQuality.ContainsKey(Container.Item.Alias)) AliasTableQuality.Add(Container.Item.Alias, Quality);
                    else AliasTableQuality[Container.Item.Alias] = Quality;
                    if (!AliasTableTimestamp.ContainsKey(Container.Item.Alias)) AliasTableTimestamp.Add(Container.Item.Alias, Timestamp);
                    else AliasTableTimestamp[Container.Item.Alias] = Timestamp;
                    if (!AliasTableAlias.ContainsKey(Container.Item.Alias)) AliasTableAlias.Add(Container.Item.Alias, AliasEnd);
                    else AliasTableAlias[Container.Item.Alias] = AliasEnd;
                    if (iCounter == 1000)
                    {
                        iCounter = 0;
                    }
                }

                // For the realtime table each alias is a column name in backticks.
                // RealTimeTableSets holds "`alias` = value," pieces that are joined into one SET
                // list below.
                if (bRealTimeTable)
                {

                    if (!RealTimeTableItems.ContainsKey(Container.Item.Alias)) RealTimeTableItems.Add(Container.Item.Alias, "");
                    if (!RealTimeTableValues.ContainsKey(Container.Item.Alias)) RealTimeTableValues.Add(Container.Item.Alias, "");
                    if (!RealTimeTableSets.ContainsKey(Container.Item.Alias)) RealTimeTableSets.Add(Container.Item.Alias, "");
                    RealTimeTableItems[Container.Item.Alias] = "`" + Container.Item.Alias + "`,";
                    RealTimeTableValues[Container.Item.Alias] = GetValueAsString(Container.Value, false) + ",";
                    RealTimeTableSets[Container.Item.Alias] = "`" + Container.Item.Alias + "` = " + GetValueAsString(Container.Value, false) + ",";
                }
            }

            string sCompleteQuery = "";
            if (bAliasTable)
            {
                string sValueStringAliasBuilder = "";
                string sQualityStringAliasBuilder = "";
                string sTimestampStringAliasBuilder = "";
                string sAliasStringAliasBuilder = "";
                foreach (string sAliasValue in AliasTableValues.Values)
                    sValueStringAliasBuilder += sAliasValue + " ";
                foreach (string sAliasQuality in AliasTableQuality.Values)
                    sQualityStringAliasBuilder += sAliasQuality + " ";
                foreach (string sAliasTimestamp in AliasTableTimestamp.Values)
                    sTimestampStringAliasBuilder += sAliasTimestamp + " ";
                foreach (string sAliasAlias in AliasTableAlias.Values)
                    sAliasStringAliasBuilder += sAliasAlias + ",";
                // Drops the trailing comma of the ID list, so "'A','B'," becomes "'A','B'". At
                // least one alias exists here because empty input returned earlier.
                sAliasStringAliasBuilder = sAliasStringAliasBuilder.Remove(sAliasStringAliasBuilder.Length - 1, 1);

                // One UPDATE sets Value, Quality and TimeStamp through CASE on ID and is limited
                // to the listed IDs, each of which has a WHEN in every CASE. Unlike the other
                // overloads, the table name is not qualified with UserFriendlyName, so it resolves
                // against the connection's current database.
                sCompleteQuery = @"UPDATE Items SET Value = CASE" + sValueStringAliasBuilder + @"
                                       ELSE ID
                                       END
" + "                        , Quality = CASE" + sQualityStringAliasBuilder + @"
                                       ELSE ID
                                       END
" + "                        , TimeStamp = CASE" + sTimestampStringAliasBuilder + @"
                                       ELSE ID
                                       END
                                       WHERE ID IN(" + sAliasStringAliasBuilder + ");";


            }

            if (bRealTimeTable)
            {
                string sRealTimeQuery = "";
                foreach (string sSetString in RealTimeTableSets.Values.ToList())
                {
                    sRealTimeQuery += sSetString;
                }
                sRealTimeQuery = sRealTimeQuery.Remove(sRealTimeQuery.Length - 1);
                // Appended after any Items statement so both go out as one batch. There is no
                // WHERE clause, so every RealTimeData row receives the new column values plus
                // TimeStamp set to the current time, not the items' source times. For example,
                // aliases A and B give "`A` = x,`B` = y,TimeStamp = '...'".
                sCompleteQuery += "Update " + UserFriendlyName + ".RealTimeData Set " + sRealTimeQuery + ",TimeStamp = '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }
            // Hands the SQL over through the shared fields _CurrentSQLConnection,
            // _bWaitingForResponse and _CurrentQuery, then blocks, polling every 100 ms, until
            // _CurrentQuery is reset to an empty string. Holding oWriteLock across the wait stops
            // other writers from overwriting the pending query, and the wait has no timeout. If
            // neither table flag is set, the query is empty and the loop ends at once.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sCompleteQuery;
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }
            LogTrace.WriteMethodLog(false, "MySQLArchiveServer.WriteLive");
            return ItemsWritten;
        }

        /// <summary>
        /// Same statement building as the ItemContainer overload, but each entry is keyed by
        /// DestinationAlias and must exist in Items as an SQLItem. A missing key throws
        /// KeyNotFoundException before any SQL is handed over, and items earlier in the list keep
        /// the properties already set on them.
        /// </summary>
        private List<EItem> WriteLive(List<Expert_Server_Configuration.ItemInformation> ItemValues)
        {
            List<EItem> ItemsWritten = new List<EItem>();
            Console.WriteLine("22103101 - " + ItemValues.Count().ToString());
            

            List<EItem> vItems = new List<EItem>();

            MySqlConnection _SQLConnection = this._SQLConnection;

            if (ItemValues.Count() == 0 || !_Connected)
            {
                return new List<EItem>();
            }

            Dictionary<string, string> RealTimeTableItems = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableValues = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableSets = new Dictionary<string, string>();
            List<ExcelHistoryValue> lExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();

            Dictionary<string, string> AliasTableValues = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableQuality = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableTimestamp = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableAlias = new Dictionary<string, string>();
            int iCounter = 0;
            foreach (Expert_Server_Configuration.ItemInformation Container in ItemValues)
            {
                iCounter += 1;
                SQLItem oThisItem = Items[Container.DestinationAlias] as SQLItem;
                var properties = oThisItem.Properties;
                // Must run before the fragments below, because quality and timestamp are read back
                // from the item's just-updated properties.
                SetItemProperties(oThisItem, Container);
                ItemsWritten.Add(oThisItem);
                if (bAliasTable)
                {

                    // The SQL value comes from SourceValue, whereas SetItemProperties stored the
                    // converted DestinationValue on the item; these are different fields of
                    // ItemInformation.
                    string value = " WHEN ID = '" + Container.DestinationAlias + "' THEN " + GetValueAsString(Container.SourceValue, true);
                    string Quality = " WHEN ID = '" + Container.DestinationAlias + "' THEN '" + oThisItem.Properties.GetQuality().ToString() + "'";
                    string Timestamp = " WHEN ID = '" + Container.DestinationAlias + "' THEN '" + GetItemTime(oThisItem.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string AliasEnd = "'" + Container.DestinationAlias + "'";
                    if (!AliasTableValues.ContainsKey(Container.DestinationAlias)) AliasTableValues.Add(Container.DestinationAlias, value);
                    else AliasTableValues[Container.DestinationAlias] = value;
                    if (!AliasTableQuality.ContainsKey(Container.DestinationAlias)) AliasTableQuality.Add(Container.DestinationAlias, Quality);
                    else AliasTableQuality[Container.DestinationAlias] = Quality;
                    if (!AliasTableTimestamp.ContainsKey(Container.DestinationAlias)) AliasTableTimestamp.Add(Container.DestinationAlias, Timestamp);
                    else AliasTableTimestamp[Container.DestinationAlias] = Timestamp;
                    if (!AliasTableAlias.ContainsKey(Container.DestinationAlias)) AliasTableAlias.Add(Container.DestinationAlias, AliasEnd);
                    else AliasTableAlias[Container.DestinationAlias] = AliasEnd;
                    if (iCounter == 1000)
                    {
                        iCounter = 0;
                    }
                }

                if (bRealTimeTable)
                {

                    if (!RealTimeTableItems.ContainsKey(Container.DestinationAlias)) RealTimeTableItems.Add(Container.DestinationAlias, "");
                    if (!RealTimeTableValues.ContainsKey(Container.DestinationAlias)) RealTimeTableValues.Add(Container.DestinationAlias, "");
                    if (!RealTimeTableSets.ContainsKey(Container.DestinationAlias)) RealTimeTableSets.Add(Container.DestinationAlias, "");
                    RealTimeTableItems[Container.DestinationAlias] = "`" + Container.DestinationAlias + "`,";
                    RealTimeTableValues[Container.DestinationAlias] = GetValueAsString(Container.SourceValue, false) + ",";
                    RealTimeTableSets[Container.DestinationAlias] = "`" + Container.DestinationAlias + "` = " + GetValueAsString(Container.SourceValue, false) + ",";
                }
            }

            string sCompleteQuery = "";
            if (bAliasTable)
            {
                string sValueStringAliasBuilder = "";
                string sQualityStringAliasBuilder = "";
                string sTimestampStringAliasBuilder = "";
                string sAliasStringAliasBuilder = "";
                foreach (string sAliasValue in AliasTableValues.Values)
                    sValueStringAliasBuilder += sAliasValue + " ";
                foreach (string sAliasQuality in AliasTableQuality.Values)
                    sQualityStringAliasBuilder += sAliasQuality + " ";
                foreach (string sAliasTimestamp in AliasTableTimestamp.Values)
                    sTimestampStringAliasBuilder += sAliasTimestamp + " ";
                foreach (string sAliasAlias in AliasTableAlias.Values)
                    sAliasStringAliasBuilder += sAliasAlias + ",";
                sAliasStringAliasBuilder = sAliasStringAliasBuilder.Remove(sAliasStringAliasBuilder.Length - 1, 1);

                sCompleteQuery = @"UPDATE " + UserFriendlyName + ".Items SET Value = CASE" + sValueStringAliasBuilder + @"
                                       ELSE ID
                                       END
" + "                        , Quality = CASE" + sQualityStringAliasBuilder + @"
                                       ELSE ID
                                       END
" + "                        , TimeStamp = CASE" + sTimestampStringAliasBuilder + @"
                                       ELSE ID
                                       END
                                       WHERE ID IN(" + sAliasStringAliasBuilder + ");";


            }

            if (bRealTimeTable)
            {
                string sRealTimeQuery = "";
                foreach (string sSetString in RealTimeTableSets.Values.ToList())
                {
                    sRealTimeQuery += sSetString;
                }
                sRealTimeQuery = sRealTimeQuery.Remove(sRealTimeQuery.Length - 1);
                sCompleteQuery += "Update " + UserFriendlyName + ".RealTimeData Set " + sRealTimeQuery + ",TimeStamp = '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }
            // Same handoff and unbounded wait as in the other WriteLive overloads.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sCompleteQuery;
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }
            LogTrace.WriteMethodLog(false, "MySQLArchiveServer.WriteLive");
            return ItemsWritten;
        }

        /// <summary>
        /// Copies value, quality and timestamp from ItemInformation onto the item's Properties and
        /// stores them back with SetProperties. The value is converted to the item's own DataType.
        /// SourceQuality must parse as uint and DestinationTimeStamp as a date, with no "Z"
        /// appended as in ParseItemUpdate. A parse failure propagates through WriteLive and
        /// LiveUpdate, since neither catches it.
        /// </summary>
        private void SetItemProperties(SQLItem sqlitem, ItemInformation iteminformation)
        {
            var properties = sqlitem.Properties;
            properties.Value = ConvertValueToType(sqlitem.Properties.DataType, iteminformation.DestinationValue);
            properties.SetQuality(uint.Parse(iteminformation.SourceQuality));
            properties.SourceTimestamp = DateTime.Parse(iteminformation.DestinationTimeStamp);
            sqlitem.SetProperties(properties);
        }

        /// <summary>
        /// Stores the four callback delegates on the instance, each replacing whatever was set
        /// before.
        /// </summary>
        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage requestLastMessage, dRealtimeUpdate realtimeupdate)
        {
            this.historyrequest = historyrequest;
            this.realtimerequest = realtimerequest;
            this.realtimeupdate = realtimeupdate;
            this.requestLastMessage = requestLastMessage;
        }

        /// <summary>
        /// Builds history inserts for a batch of containers and hands them over through the same
        /// _CurrentQuery mechanism as WriteLive. Returns false without writing when the list is
        /// empty or the connection is null or not open. Otherwise it returns true, including when
        /// bHistoricalTable is off and the resulting query is empty.
        /// </summary>
        private bool WriteHistory(List<ItemContainer> ItemValues)
        {
            bool returnValue = true;
            LogTrace.WriteMethodLog(true, "SQLArchiveServer.WriteItems");


            List<EItem> vItems = new List<EItem>();

            MySqlConnection _SQLConnection = this._SQLConnection;

            if (ItemValues.Count() == 0)
            {
                return false;
            }

            StringBuilder sRealTimeQuery = new StringBuilder();
            Dictionary<string, string> HistoricalTableItems = new Dictionary<string, string>();
            Dictionary<string, string> HistoricalTableValues = new Dictionary<string, string>();
            List<ExcelHistoryValue> lExcelHistoryValues = new List<ExcelHistoryValue>();
            ItemContainer GroupContainer = ItemValues[0];
            int iCounter = 0;
            List<ItemContainer> CurrentBatch = new List<ItemContainer>();
            if (_SQLConnection == null)
            {
                LogTrace.WriteError("The SQL server does not currently have a connection to the database.");
                return false;
            }
            if (_SQLConnection.State != ConnectionState.Open)
            {
                LogTrace.WriteError("The SQL server connection is not open: " + _SQLConnection.State.ToString());
                // A connection that is not open also switches State to Reconnecting before this
                // batch is abandoned.
                State = EServer.ServerState.Reconnecting;
                return false;
            }

            StringBuilder sCompleteQuery = new StringBuilder();
            int iCounter2 = 0;
            foreach (ItemContainer Container in ItemValues)
            {
                // iCounter2 counts every container, including those whose alias is null, and it
                // drives the 1000-tuple flush in row mode.
                iCounter2 += 1;

                if (bHistoricalTable)
                {
                    if (!bHistoricalExcelFriendly)
                    {
                        if (Container.Item.Alias != null)
                        {
                            // Row mode: each container with an alias adds one
                            // "('alias',value,'quality','time')," tuple. CreateSQLQuery later
                            // trims the final comma and wraps the tuples in a single INSERT.
                            sRealTimeQuery.Append("('" +
                            Container.Item.Alias + "'," +
                            GetValueAsString(Container.Value, true) + ", '" +
                            Container.GetQuality().ToString() + "', '" +
                            GetItemTime(Container.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'" +
                            "),");
                            // When the counter reaches 1000, the pending tuples become one INSERT,
                            // plus a StoreAndForward update carrying this container's MessageID,
                            // and a fresh builder starts.
                            if (iCounter2 == 1000)
                            {
                                sCompleteQuery.Append(CreateSQLQuery(lExcelHistoryValues, sRealTimeQuery, Container.MessageID));
                                sRealTimeQuery = new StringBuilder();
                                iCounter2 = 0;
                            }

                        }
                    }
                    else
                    {
                        // Excel-friendly mode writes one row per group, with a column per alias.
                        // Containers with an alias fill the current group, and a container whose
                        // item alias is null marks a group boundary.
                        if (Container.Item.Alias != null)
                        {
                            // Containers with this quality code are left out of the group
                            // entirely.
                            if (Container.GetQuality() == 0x80000037) continue;
                            if (!HistoricalTableItems.ContainsKey(Container.Item.Alias)) HistoricalTableItems.Add(Container.Item.Alias, "");
                            if (!HistoricalTableValues.ContainsKey(Container.Item.Alias)) HistoricalTableValues.Add(Container.Item.Alias, "");
                            // Within a group the last value for an alias wins. The strings keep a
                            // trailing comma for CreateSQLQuery to trim.
                            HistoricalTableItems[Container.Item.Alias] = "`" + Container.Item.Alias + "`,";
                            HistoricalTableValues[Container.Item.Alias] = GetValueAsString(Container.Value, false) + ",";                            
                        }
                        else if (Container.Item.Alias == null)
                        {
                            // The first boundary with nothing collected only records itself as the
                            // group header. _GroupContainer is a field, so values collected before
                            // the first boundary in this call are stamped with the header left
                            // over from an earlier call.
                            if (HistoricalTableItems.Count() == 0)
                            {
                                _GroupContainer = Container;
                                continue;
                            }
                            // Closes the current group with the previous boundary as its header,
                            // whose SourceTimeStamp becomes the row's TimeStamp, then makes this
                            // boundary the next header. For example, M1, A, B, M2, C yields a row
                            // (A,B) at M1's time here, and after the loop a row (C) at M2's time.
                            lExcelHistoryValues.Add(new ExcelHistoryValue(HistoricalTableItems.Values.ToList(), HistoricalTableValues.Values.ToList(), _GroupContainer));
                            HistoricalTableItems.Clear();
                            HistoricalTableValues.Clear();
                            _GroupContainer = Container;
                            // Each time 1000 finished groups accumulate, they are turned into SQL
                            // and cleared. The row-mode builder passed alongside is empty in this
                            // mode and is replaced afterwards.
                            if (lExcelHistoryValues.Count() == 1000)
                            {
                                sCompleteQuery.Append(CreateSQLQuery(lExcelHistoryValues, sRealTimeQuery, Container.MessageID));
                                sRealTimeQuery = new StringBuilder();
                                lExcelHistoryValues.Clear();
                            }
                        }
                    }
                }
            }
            // Adds the group still open when the list ends.
            if (HistoricalTableItems.Count() != 0) lExcelHistoryValues.Add(new ExcelHistoryValue(HistoricalTableItems.Values.ToList(), HistoricalTableValues.Values.ToList(), _GroupContainer));

            // The final StoreAndForward MessageID is the last container's. When nothing is
            // pending, CreateSQLQuery is not called, so no StoreAndForward update is produced for
            // this batch.
            if (lExcelHistoryValues.Count() > 0 || sRealTimeQuery.ToString() != "")
                sCompleteQuery.Append(CreateSQLQuery(lExcelHistoryValues, sRealTimeQuery, ItemValues[ItemValues.Count() - 1].MessageID));
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sCompleteQuery.ToString();
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
                // Clears the waiting flag once _CurrentQuery has been reset, unlike the WriteLive
                // overloads.
                _bWaitingForResponse = false;
            }

            return returnValue;
        }


        /// <summary>
        /// Turns pending history data into SQL for UserFriendlyName.TableName. When
        /// bStoreAndForwardTable is set, it appends an UPDATE that sets MessageID to iMessageID on
        /// every StoreAndForward row. Returns an empty string when both flags are off.
        /// </summary>
        private string CreateSQLQuery(List<ExcelHistoryValue> ExcelHistoryValues, StringBuilder sHistoricalTableQuery, int iMessageID)
        {
            string sFinalQuery = "";
            {
                if (bHistoricalTable)
                {
                    if (!bHistoricalExcelFriendly)
                    {
                        // Row mode expects the builder to end with a comma, which is removed; an
                        // empty builder would make Remove throw. For example, "('A',v,'q','t'),"
                        // becomes "Insert INTO db.T Values('A',v,'q','t');".
                        sFinalQuery = "Insert INTO " + UserFriendlyName + "." + TableName + " Values" +
                            sHistoricalTableQuery.ToString().Remove(sHistoricalTableQuery.ToString().Length - 1, 1) + ";";
                    }
                    else
                    {
                        foreach (ExcelHistoryValue groupings in ExcelHistoryValues)
                        {
                            string sValuesList = "";
                            foreach (string sValue in groupings._GroupValues)
                                sValuesList += sValue;

                            // Groups are only built from a non-empty HistoricalTableItems, so each
                            // one has at least one entry whose trailing comma can be trimmed.
                            sValuesList = sValuesList.Remove(sValuesList.Length - 1);
                            string sItemsList = "";
                            foreach (string sItem in groupings._GroupItems)
                                sItemsList += sItem;


                            sItemsList = sItemsList.Remove(sItemsList.Length - 1);
                            // Excel mode appends one INSERT per group to the caller's builder,
                            // listing the group's columns plus TimeStamp. For example, items
                            // "`A`," and "`B`," with values "v1," and "v2," give "(`A`,`B`,
                            // TimeStamp) Values(v1,v2, 'time')". That is why the caller replaces
                            // its builder after each call.
                            sHistoricalTableQuery.Append("Insert INTO " + UserFriendlyName + "." + TableName + " (" + sItemsList + ", TimeStamp) Values(" + sValuesList + ", '" + GetItemTime(groupings._GroupContainer.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'); ");
                        }
                        sFinalQuery = sHistoricalTableQuery.ToString();
                    }
                }
                if (bStoreAndForwardTable)
                {
                    sFinalQuery += "Update " + UserFriendlyName + ".StoreAndForward Set MessageID = " + iMessageID.ToString() + "; ";
                }

            }
            return sFinalQuery;
        }


        /// <summary>
        /// Live-write variant for UAItem input: copies each UAItem's Properties onto the matching
        /// SQLItem and writes value, quality and source timestamp from those properties. Duplicate
        /// handling, statement building and the handoff match the ItemContainer overload, with the
        /// Items table qualified by UserFriendlyName.
        /// </summary>
        private List<EItem> WriteLive(List<UAItem> ItemValues)
        {
            List<EItem> ItemsWritten = new List<EItem>();
            Console.WriteLine("22103101 - " + ItemValues.Count().ToString());
            LogTrace.WriteMethodLog(true, "SQLArchiveServer.WriteLive");


            List<EItem> vItems = new List<EItem>();

            MySqlConnection _SQLConnection = this._SQLConnection;

            if (ItemValues.Count() == 0 || !_Connected)
            {
                return new List<EItem>();
            }

            Dictionary<string, string> RealTimeTableItems = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableValues = new Dictionary<string, string>();
            Dictionary<string, string> RealTimeTableSets = new Dictionary<string, string>();
            List<ExcelHistoryValue> lExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();

            Dictionary<string, string> AliasTableValues = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableQuality = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableTimestamp = new Dictionary<string, string>();
            Dictionary<string, string> AliasTableAlias = new Dictionary<string, string>();
            int iCounter = 0;
            foreach (UAItem Container in ItemValues)
            {
                iCounter += 1;
                SQLItem oThisItem = Items[Container.Alias] as SQLItem;
                // The item is updated before any SQL is handed over. If an alias later in the list
                // is missing from Items, the KeyNotFoundException leaves earlier items already
                // updated.
                oThisItem.SetProperties(Container.Properties);
                ItemsWritten.Add(oThisItem);
                if (bAliasTable)
                {
                    string value = " WHEN ID = '" + Container.Alias + "' THEN " + GetValueAsString(Container.Properties.Value, true);
                    string Quality = " WHEN ID = '" + Container.Alias + "' THEN '" + Container.Properties.GetQuality().ToString() + "'";
                    string Timestamp = " WHEN ID = '" + Container.Alias + "' THEN '" + GetItemTime(Container.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string AliasEnd = "'" + Container.Alias + "'";
                    if (!AliasTableValues.ContainsKey(Container.Alias)) AliasTableValues.Add(Container.Alias, value);
                    else AliasTableValues[Container.Alias] = value;
                    if (!AliasTableQuality.ContainsKey(Container.Alias)) AliasTableQuality.Add(Container.Alias, Quality);
                    else AliasTableQuality[Container.Alias] = Quality;
                    if (!AliasTableTimestamp.ContainsKey(Container.Alias)) AliasTableTimestamp.Add(Container.Alias, Timestamp);
                    else AliasTableTimestamp[Container.Alias] = Timestamp;
                    if (!AliasTableAlias.ContainsKey(Container.Alias)) AliasTableAlias.Add(Container.Alias, AliasEnd);
                    else AliasTableAlias[Container.Alias] = AliasEnd;
                    if (iCounter == 1000)
                    {
                        iCounter = 0;
                    }
                }

                if (bRealTimeTable)
                {

                    if (!RealTimeTableItems.ContainsKey(Container.Alias)) RealTimeTableItems.Add(Container.Alias, "");
                    if (!RealTimeTableValues.ContainsKey(Container.Alias)) RealTimeTableValues.Add(Container.Alias, "");
                    if (!RealTimeTableSets.ContainsKey(Container.Alias)) RealTimeTableSets.Add(Container.Alias, "");
                    RealTimeTableItems[Container.Alias] = "`" + Container.Alias + "`,";
                    RealTimeTableValues[Container.Alias] = GetValueAsString(Container.Properties.Value, false) + ",";
                    RealTimeTableSets[Container.Alias] = "`" + Container.Alias + "` = " + GetValueAsString(Container.Properties.Value, false) + ",";
                }
            }

            string sCompleteQuery = "";
            if (bAliasTable)
            {
                string sValueStringAliasBuilder = "";
                string sQualityStringAliasBuilder = "";
                string sTimestampStringAliasBuilder = "";
                string sAliasStringAliasBuilder = "";
                foreach (string sAliasValue in AliasTableValues.Values)
                    sValueStringAliasBuilder += sAliasValue + " ";
                foreach (string sAliasQuality in AliasTableQuality.Values)
                    sQualityStringAliasBuilder += sAliasQuality + " ";
                foreach (string sAliasTimestamp in AliasTableTimestamp.Values)
                    sTimestampStringAliasBuilder += sAliasTimestamp + " ";
                foreach (string sAliasAlias in AliasTableAlias.Values)
                    sAliasStringAliasBuilder += sAliasAlias + ",";
                sAliasStringAliasBuilder = sAliasStringAliasBuilder.Remove(sAliasStringAliasBuilder.Length - 1, 1);

                sCompleteQuery = @"UPDATE " + UserFriendlyName + ".Items SET Value = CASE" + sValueStringAliasBuilder + @"
                                           ELSE ID
                                           END
" + "                            , Quality = CASE" + sQualityStringAliasBuilder + @"
                                           ELSE ID
                                           END
" + "                            , TimeStamp = CASE" + sTimestampStringAliasBuilder + @"
                                           ELSE ID
                                           END
                                           WHERE ID IN(" + sAliasStringAliasBuilder + ");";


            }

            if (bRealTimeTable)
            {
                string sRealTimeQuery = "";
                foreach (string sSetString in RealTimeTableSets.Values.ToList())
                {
                    sRealTimeQuery += sSetString;
                }
                sRealTimeQuery = sRealTimeQuery.Remove(sRealTimeQuery.Length - 1);
                sCompleteQuery += "Update " + UserFriendlyName + ".RealTimeData Set " + sRealTimeQuery + ",TimeStamp = '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sCompleteQuery;
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }
            LogTrace.WriteMethodLog(false, "SQLArchiveServer.WriteLive");
            return ItemsWritten;
        }

        /// <summary>
        /// Checks whether the account in sTempConnectionstring can create databases by creating
        /// sDataBaseName, confirming it through SHOW DATABASES and dropping it again. Results are
        /// reported only through the ref parameters, which are set in one direction: bFoundDatabase
        /// only to true, bReturn only to false, bFoundError only to true. The caller must therefore
        /// initialise them first.
        /// </summary>
        public static void CreateDatabase(string sTempConnectionstring, string sDataBaseName, ref bool bFoundDatabase, ref string sErrorMessage, ref bool bReturn, ref bool bFoundError)
        {
            try
            {
                using (MySqlConnection sandbox2 = new MySqlConnection(sTempConnectionstring))
                {
                    // Wraps the name in backticks and doubles any backtick inside it, following
                    // MySQL identifier quoting, because the name is concatenated into the
                    // statements. For example, a`b becomes `a``b`.
                    string sQuotedName = "`" + sDataBaseName.Replace("`", "``") + "`";
                    sandbox2.Open();
                    MySqlCommand command = new MySqlCommand("create database " + sQuotedName, sandbox2);
                    MySqlDataReader reader = command.ExecuteReader();
                    // Closing and reopening releases the reader left open by the CREATE command,
                    // since a connection serves only one open reader at a time.
                    sandbox2.Close();
                    sandbox2.Open();

                    string checktext = "SHOW DATABASES;";
                    command = new MySqlCommand(checktext, sandbox2);
                    reader = command.ExecuteReader();
                    // Scans every column of every row of every result set, comparing names without
                    // regard to case, and the breaks stop at the first match.
                    do
                    {
                        while (reader.Read())
                        {
                            List<string> temp = new List<string>();
                            for (int z = 0; z < reader.FieldCount; z++)
                            {
                                string lookup = reader[z].ToString();
                                if (reader[z].ToString().ToLower() == sDataBaseName.ToLower())
                                {
                                    bFoundDatabase = true;
                                    break;
                                }
                            }
                            if (bFoundDatabase) break;
                        }
                        if (bFoundDatabase) break;
                    } while (reader.NextResult());
                    // A match means the create worked, so the test database is dropped again; the
                    // reopen first releases the SHOW DATABASES reader.
                    if (bFoundDatabase)
                    {
                        sandbox2.Close();
                        sandbox2.Open();
                        var whilecommand = new MySqlCommand("drop database " + sQuotedName, sandbox2);
                        whilecommand.ExecuteNonQuery();
                    }
                    else
                    {
                        // The create raised no error but the name was not listed, which is
                        // reported as a failure.
                        bReturn = false;
                        bFoundError = true;
                        sErrorMessage = "Failed to create the database \"" + sDataBaseName + "\"";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including CREATE DATABASE failing because the name already
                // exists, clears bReturn and passes the server's message back. bFoundError is set
                // only when the message contains the permission-denied text.
                bReturn = false;
                sErrorMessage = ex.Message;
                if (ex.Message.Contains("CREATE DATABASE permission denied"))
                {
                    bFoundError = true;
                }
            }
        }

        /// <summary>
        /// Opens and immediately disposes a connection. Success returns silently, and any failure
        /// surfaces as the exception thrown by Open.
        /// </summary>
        public static void AttemptConnection(string sTempConnectionstring)
        {
            using (MySqlConnection sandbox2 = new MySqlConnection(sTempConnectionstring))
            {
                sandbox2.Open();
            }
        }


    }

}
