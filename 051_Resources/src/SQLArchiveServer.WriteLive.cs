/*
 * Turns batches of live item updates into SQL text for two live tables and hands that text to a
 * shared write slot, and also holds static helpers that test SQL connectivity, database creation
 * and database contents. Each WriteLive variant updates the matching SQLItem in Items, keys its
 * SQL fragments by destination alias, builds an UPDATE on the Items table and/or on RealTimeData,
 * then, under oWriteLock, stores the text in _CurrentQuery and polls until that field is empty
 * again. The static helpers open their own connections from a connection string and report results
 * through ref flags and messages. NewItems records source-to-destination forwarding pairs, and
 * SetRequestMethods stores the callbacks used for history and real-time requests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using CommonInterfaces;
using System.Text;
using System.Linq;
using System.Xml.Schema;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using System.Data;
using Resources.InterProcess;
using Debugging;
using Opc.Ua;
using static System.Collections.Specialized.BitVector32;

// Server
namespace Resources
{
    public partial class SQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        /// <summary>
        /// Options type that serializes under the root element "ServerOptions" while adding
        /// SQL-specific settings to the base options.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "ServerOptions")]
        public class SqlArchiveServerOptions : ServerOptions
        {
            /// <summary>
            /// Declared with new, so this property hides the base one, and code working through a
            /// SqlArchiveServerOptions reference, including XML serialization of this type, uses
            /// this one.
            /// </summary>
            public new string CredentialsLocation { get; set; }
            /// <summary>
            /// Defaults to false when the option is absent from the serialized data.
            /// </summary>
            public bool ReadFromSQL { get; set; } = false;
        }

        #region Create Historical Query

        /// <summary>
        /// Chooses the insert target from bComplicatedEvent: null writes to TableNameAC, true to
        /// TableNameAE, and false to TableName only when bHistoricalTable is set; with false and
        /// bHistoricalTable off, the insert part stays empty. For the first three branches, sb must
        /// hold row tuples each ending in a comma: "(1,'a'),(2,'b')," becomes "Insert INTO Db.dbo.T
        /// Values(1,'a'),(2,'b');".
        /// </summary>
        private string CreateSQLQuery(List<ExcelHistoryValue> ExcelHistoryValues, StringBuilder sb, int iMessageID, string sFileName, bool? bComplicatedEvent = null)
        {
            StringBuilder sHistoricalTableQuery = sb;
            bool? aeValues = bComplicatedEvent;
            string sSQLQuery = "";
            if (aeValues == null)
            {
                // The final character of the builder, the trailing comma, is stripped. An empty
                // builder makes Remove start at index -1, which throws
                // ArgumentOutOfRangeException.
                sSQLQuery = "Insert INTO " + UserFriendlyName + ".dbo." + TableNameAC + " Values" + sHistoricalTableQuery.ToString().Remove(sHistoricalTableQuery.ToString().Length - 1, 1) + ";";
            }
            else
            {
                // The cast is safe here because the null case was handled in the branch above.
                if ((bool)aeValues)
                {
                    sSQLQuery = "Insert INTO " + UserFriendlyName + ".dbo." + TableNameAE + " Values" + sHistoricalTableQuery.ToString().Remove(sHistoricalTableQuery.ToString().Length - 1, 1) + ";";
                }
                else
                {

                    // Both checks must pass before anything is written to the plain historical
                    // table; otherwise this branch leaves the query empty.
                    if (bHistoricalTable)
                    {
                        if (!bHistoricalExcelFriendly)
                        {
                            // Same tuple list as the other tables, but in bulk form with no column
                            // list, so every tuple must match TableName's column order.
                            sSQLQuery = "Insert INTO " + UserFriendlyName + ".dbo." + TableName + " Values" + sHistoricalTableQuery.ToString().Remove(sHistoricalTableQuery.ToString().Length - 1, 1) + ";";
                        }
                        else
                        {
                            // Excel-friendly layout writes one INSERT per group with an explicit
                            // column list. Each entry in _GroupItems and _GroupValues carries its
                            // own trailing comma, so items "[A]," "[B]," and values "1," "2,"
                            // become "([A],[B], TimeStamp) Values(1,2, '<time>')".
                            foreach (ExcelHistoryValue excelHistoryValue in ExcelHistoryValues)
                            {
                                string sValuesString = "";
                                foreach (string sValue in excelHistoryValue._GroupValues)
                                    sValuesString += sValue;
                                // Drops the last comma of the joined values. A group with no
                                // values gives an empty string here, and Remove(-1) throws.
                                sValuesString = sValuesString.Remove(sValuesString.Length - 1);
                                string sItemsString = "";
                                foreach (string sItem in excelHistoryValue._GroupItems)
                                    sItemsString += sItem;
                                sItemsString = sItemsString.Remove(sItemsString.Length - 1);
                                // Statements are appended to the builder passed in as sb, so
                                // whatever it already holds stays at the front of the final text.
                                // The row time comes from the group container's ServerTimeStamp,
                                // formatted by GetItemTime.
                                sHistoricalTableQuery.Append("Insert INTO " + UserFriendlyName + ".dbo." + TableName + " (" + sItemsString + ", TimeStamp) Values(" + sValuesString + ", '" + Interfaces.GetItemTime(excelHistoryValue._GroupContainer.ServerTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'); ");
                            }
                            // Each appended INSERT ends in "; ", so the statements are already
                            // separated when the whole builder becomes the query.
                            sSQLQuery = sHistoricalTableQuery.ToString();
                        }
                    }
                }

            }
            // The StoreAndForward update is appended straight after the insert text, which ends in
            // ";" or "; ", so it runs as its own statement in the same batch.
            if (bStoreAndForwardTable)
            {
                // Has no WHERE clause, so every row of StoreAndForward receives this MessageID and
                // FileName.
                sSQLQuery += "Update " + UserFriendlyName + ".dbo.StoreAndForward Set MessageID = " + iMessageID + ", FileName = '" + sFileName + "'";
            }


            // May be an empty string when no table branch applied and store-and-forward is off.
            return sSQLQuery;
        }



        #endregion

        #region SQL Write Functions. Function used to write an updated value(s).
        /// <summary>
        /// Writes a collection of values and qualities/TimeStamps to a list.
        /// </summary>
        /// <param name="ItemValues">The item values as a list of EnhancedItem items.</param>
        private List<EItem> WriteLiveNew(List<UAItem> ItemValues)
        {
            // The UAItem's Properties.Value, as text, is the key passed to
            // ItemInformation.GetItemInformation. The SQLItem named by that record's
            // DestinationAlias receives the source value, quality and timestamp, and is then added
            // to the returned list.
            List<EItem> items = new List<EItem>();

            Console.WriteLine("22103101 - " + ItemValues.Count());

            List<EItem> returnvalues = new List<EItem>();

            SqlConnection LocalConnection = _SQLConnection;

            // With an empty batch or no live connection, nothing is updated or queued and an empty
            // list is returned.
            if (ItemValues.Count() == 0  ||  !_Connected)
            { 
                return new List<EItem>();
            }

            // All per-batch fragments are keyed by destination alias, so an alias that appears
            // twice in one batch keeps only its last value in the SQL, while the item list still
            // gets both entries.
            Dictionary<string, string> updatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> updatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> updatecombinedstrings = new Dictionary<string, string>();
            List<ExcelHistoryValue> _ExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();
            // One dictionary per column of the Items table (Value, Quality, TimeStamp) plus one
            // for the WHERE list; all use the same keys, so the four CASE/IN lists cover the same
            // aliases.
            Dictionary<string, string> aliasupdatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatequalitystrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewherestrings = new Dictionary<string, string>();

            Dictionary<string, string> aliasupdatefulltzstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewheretzstrings = new Dictionary<string, string>();

            int i = 0;
            foreach (UAItem itemvalue in ItemValues)
            {
                i++;

                //get item from alias
                string alias = itemvalue.Properties.Value?.ToString();

                // The lookup key is whatever Properties.Value holds; with a null value the call
                // receives null.
                Expert_Server_Configuration.ItemInformation iteminformation = Expert_Server_Configuration.ItemInformation.GetItemInformation(alias);

                // Items is indexed by the destination alias, not by the incoming UAItem's own
                // alias.
                SQLItem item = Items[iteminformation.DestinationAlias] as SQLItem;

                ItemProperties properties = item.Properties;

                //update item
                properties.Value = iteminformation.SourceValue;
                // Quality arrives as text and must parse as an unsigned integer. A FormatException
                // here ends the whole call; items earlier in the batch keep their new properties,
                // but no SQL is queued.
                properties.SetQuality(uint.Parse(iteminformation.SourceQuality));
                // Parsed with the current culture's date rules, so the text format must match the
                // machine's culture.
                properties.SourceTimestamp = DateTime.Parse(iteminformation.SourceTimeStamp);
                // Writes the changed properties back so the item in Items reflects the new value
                // before it is forwarded.
                item.SetProperties(properties);

                //add item to forward items
                items.Add(item);

                if (bAliasTable)
                {
                    // Builds one CASE arm per alias. GetValueAsString is called with true for the
                    // Items table, whereas the RealTimeData fragments below pass false. Quality
                    // and timestamp arms are always wrapped in single quotes.
                    string sLineValue = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN " + GetValueAsString(iteminformation.SourceValue, true);
                    string sLineQuality = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN '" + iteminformation.SourceQuality + "'";
                    string sLineTimeStamp = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN '" + Interfaces.GetItemTime(item.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string ssLineID = "'" + iteminformation.DestinationAlias + "'";

                    // Add-or-replace, so a repeated alias overwrites its earlier arm instead of
                    // producing two WHEN clauses for one ID.
                    if (!aliasupdatevaluestrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatevaluestrings.Add(iteminformation.DestinationAlias, sLineValue);
                    else
                        aliasupdatevaluestrings[iteminformation.DestinationAlias] = sLineValue;

                    if (!aliasupdatequalitystrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatequalitystrings.Add(iteminformation.DestinationAlias, sLineQuality);
                    else
                        aliasupdatequalitystrings[iteminformation.DestinationAlias] = sLineQuality;

                    if (!aliasupdatetimestampsstrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatetimestampsstrings.Add(iteminformation.DestinationAlias, sLineTimeStamp);
                    else
                        aliasupdatetimestampsstrings[iteminformation.DestinationAlias] = sLineTimeStamp;

                    if (!aliasupdatewherestrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatewherestrings.Add(iteminformation.DestinationAlias, ssLineID);
                    else
                        aliasupdatewherestrings[iteminformation.DestinationAlias] = ssLineID;

                    if (i == 1000)
                    {
                        i = 0;
                    }
                }

                // RealTimeData holds one column per alias, so each item becomes a "[alias] =
                // value," assignment; aliases A=1 and B=2 produce "[A] = 1,[B] = 2,".
                if (bRealTimeTable)
                {
                    if (!updatevaluestrings.ContainsKey(iteminformation.DestinationAlias)) updatevaluestrings.Add(iteminformation.DestinationAlias, "");
                    if (!updatetimestampsstrings.ContainsKey(iteminformation.DestinationAlias)) updatetimestampsstrings.Add(iteminformation.DestinationAlias, "");
                    if (!updatecombinedstrings.ContainsKey(iteminformation.DestinationAlias)) updatecombinedstrings.Add(iteminformation.DestinationAlias, "");
                    // Only the combined dictionary is read when the statement is assembled below.
                    updatevaluestrings[iteminformation.DestinationAlias] = "[" + iteminformation.DestinationAlias + "]" + ",";
                    updatetimestampsstrings[iteminformation.DestinationAlias] = GetValueAsString(iteminformation.SourceValue, false) + ",";
                    updatecombinedstrings[iteminformation.DestinationAlias] = "[" + iteminformation.DestinationAlias + "] = " + GetValueAsString(iteminformation.SourceValue, false) + ",";
                }
            }

            // Starts empty; the Items update sets it and the RealTimeData update appends to it. If
            // neither table flag is set it stays empty, and the wait loop below ends at once
            // because the slot already reads as empty.
            string sFullSQLQuery = "";

            if (bAliasTable)
            {
                string sAliasUpdateValuesQuery = "";
                string sAliasUpdateQualityQuery = "";
                string sAliasUpdateTimesQuery = "";
                string sAliasUpdateWhereQuery = "";

                // Each arm is followed by a space so adjacent WHEN clauses stay separated.
                foreach (string s in aliasupdatevaluestrings.Values)
                    sAliasUpdateValuesQuery += s + " ";

                foreach (string s in aliasupdatequalitystrings.Values)
                    sAliasUpdateQualityQuery += s + " ";

                foreach (string s in aliasupdatetimestampsstrings.Values)
                    sAliasUpdateTimesQuery += s + " ";

                foreach (string s in aliasupdatewherestrings.Values)
                    sAliasUpdateWhereQuery += s + ",";

                // Strips the trailing comma: "'A','B'," becomes "'A','B'". The list is never empty
                // here because a non-empty batch with bAliasTable set adds at least one alias.
                sAliasUpdateWhereQuery = sAliasUpdateWhereQuery.Remove(sAliasUpdateWhereQuery.Length - 1, 1);

                // One UPDATE sets three columns through CASE on ID, limited by WHERE ID IN to the
                // batch's aliases. Because the CASE arms and the IN list share the same keys,
                // every row matched by the WHERE hits a WHEN arm. For alias A with value 5 and
                // quality 192: Value = CASE WHEN ID = 'A' THEN 5 ELSE ID END, Quality = CASE WHEN
                // ID = 'A' THEN '192' ... WHERE ID IN('A');
                sFullSQLQuery = "UPDATE " + UserFriendlyName + ".dbo.Items SET Value = CASE" + sAliasUpdateValuesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , Quality = CASE" + sAliasUpdateQualityQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , TimeStamp = CASE" + sAliasUpdateTimesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                                       WHERE ID IN(" + sAliasUpdateWhereQuery + ");";
            }

            if (bRealTimeTable)
            {
                string combinedstrings = "";
                foreach (string s in updatecombinedstrings.Values.ToList())
                    combinedstrings += s;

                // Removes the last comma so the list can be followed by ",TimeStamp = ...".
                combinedstrings = combinedstrings.Remove(combinedstrings.Length - 1);

                // The row timestamp is the current time at build, not the items' source
                // timestamps. There is no WHERE, so every row in RealTimeData is updated.
                sFullSQLQuery += "Update " + UserFriendlyName + ".dbo.RealTimeData Set " + combinedstrings + ",TimeStamp = '" + Interfaces.GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }


            // The lock serializes batches: the connection, waiting flag and query text form one
            // shared slot, and a second caller blocks on the lock until the first batch's query
            // has been cleared.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sFullSQLQuery;
                // Polls every 100 ms with no timeout while still holding the lock, so this thread
                // and any other writer wait until _CurrentQuery is set back to "".
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }

            // Returns the same SQLItem instances held in Items, in input order, including one
            // entry per repeated alias.
            return items;
        }

        /// <summary>
        /// Writes a collection of values and qualities/TimeStamps to a list.
        /// </summary>
        /// <param name="ItemValues">The item values as a list of EnhancedItem items.</param>
        private List<EItem> WriteLive(List<UAItem> ItemValues)
        {
            // Unlike WriteLiveNew, the UAItem's own Alias selects the SQLItem, and its whole
            // Properties object is applied as is; the quality and timestamp in the SQL come from
            // those properties.
            List<EItem> items = new List<EItem>();

            Console.WriteLine("22103101 - " + ItemValues.Count());

            List<EItem> returnvalues = new List<EItem>();

            SqlConnection LocalConnection = _SQLConnection;

            // Empty input or a dropped connection returns an empty list without touching any item.
            if (ItemValues.Count() == 0 || !_Connected)
            {
                return new List<EItem>();
            }

            // Fragment dictionaries are keyed by itemvalue.Alias, so the last update for an alias
            // in the batch wins in the SQL text.
            Dictionary<string, string> updatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> updatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> updatecombinedstrings = new Dictionary<string, string>();
            List<ExcelHistoryValue> _ExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();
            Dictionary<string, string> aliasupdatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatequalitystrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewherestrings = new Dictionary<string, string>();

            Dictionary<string, string> aliasupdatefulltzstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewheretzstrings = new Dictionary<string, string>();

            int i = 0;
            foreach (UAItem itemvalue in ItemValues)
            {
                // Counts the items processed in this batch.
                i++;

                //get item from alias
                SQLItem item = Items[itemvalue.Alias] as SQLItem;

                //update item
                item.SetProperties(itemvalue.Properties);

                //add item to forward items
                items.Add(item);

                if (bAliasTable)
                {
                    // The value arm uses the incoming property value, and the quality arm uses
                    // GetQuality() on the incoming properties.
                    string sLineValue = " WHEN ID = '" + itemvalue.Alias + "' THEN " + GetValueAsString(itemvalue.Properties.Value, true);
                    string sLineQuality = " WHEN ID = '" + itemvalue.Alias + "' THEN '" + itemvalue.Properties.GetQuality() + "'";
                    string sLineTimeStamp = " WHEN ID = '" + itemvalue.Alias + "' THEN '" + Interfaces.GetItemTime(itemvalue.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string ssLineID = "'" + itemvalue.Alias + "'";

                    // Replacing an existing key keeps one WHEN arm per ID, so the CASE never
                    // carries two arms for the same alias.
                    if (!aliasupdatevaluestrings.ContainsKey(itemvalue.Alias))
                        aliasupdatevaluestrings.Add(itemvalue.Alias, sLineValue);
                    else
                        aliasupdatevaluestrings[itemvalue.Alias] = sLineValue;

                    if (!aliasupdatequalitystrings.ContainsKey(itemvalue.Alias))
                        aliasupdatequalitystrings.Add(itemvalue.Alias, sLineQuality);
                    else
                        aliasupdatequalitystrings[itemvalue.Alias] = sLineQuality;

                    if (!aliasupdatetimestampsstrings.ContainsKey(itemvalue.Alias))
                        aliasupdatetimestampsstrings.Add(itemvalue.Alias, sLineTimeStamp);
                    else
                        aliasupdatetimestampsstrings[itemvalue.Alias] = sLineTimeStamp;

                    if (!aliasupdatewherestrings.ContainsKey(itemvalue.Alias))
                        aliasupdatewherestrings.Add(itemvalue.Alias, ssLineID);
                    else
                        aliasupdatewherestrings[itemvalue.Alias] = ssLineID;

                    if (i == 1000)
                    {
                        i = 0;
                    }
                }

                // Builds the per-alias assignment for the wide RealTimeData row; for alias T with
                // value 3 the stored fragment is "[T] = 3,".
                if (bRealTimeTable)
                {
                    if (!updatevaluestrings.ContainsKey(itemvalue.Alias)) updatevaluestrings.Add(itemvalue.Alias, "");
                    if (!updatetimestampsstrings.ContainsKey(itemvalue.Alias)) updatetimestampsstrings.Add(itemvalue.Alias, "");
                    if (!updatecombinedstrings.ContainsKey(itemvalue.Alias)) updatecombinedstrings.Add(itemvalue.Alias, "");
                    updatevaluestrings[itemvalue.Alias] = "[" + itemvalue.Alias + "]" + ",";
                    updatetimestampsstrings[itemvalue.Alias] = GetValueAsString(itemvalue.Properties.Value, false) + ",";
                    updatecombinedstrings[itemvalue.Alias] = "[" + itemvalue.Alias + "] = " + GetValueAsString(itemvalue.Properties.Value, false) + ",";
                }
            }

            // Remains empty when both bAliasTable and bRealTimeTable are off; the empty text then
            // passes through the write slot without waiting.
            string sFullSQLQuery = "";

            if (bAliasTable)
            {
                string sAliasUpdateValuesQuery = "";
                string sAliasUpdateQualityQuery = "";
                string sAliasUpdateTimesQuery = "";
                string sAliasUpdateWhereQuery = "";

                foreach (string s in aliasupdatevaluestrings.Values)
                    sAliasUpdateValuesQuery += s + " ";

                foreach (string s in aliasupdatequalitystrings.Values)
                    sAliasUpdateQualityQuery += s + " ";

                foreach (string s in aliasupdatetimestampsstrings.Values)
                    sAliasUpdateTimesQuery += s + " ";

                foreach (string s in aliasupdatewherestrings.Values)
                    sAliasUpdateWhereQuery += s + ",";

                // Guaranteed non-empty because every processed item adds its alias when
                // bAliasTable is on.
                sAliasUpdateWhereQuery = sAliasUpdateWhereQuery.Remove(sAliasUpdateWhereQuery.Length - 1, 1);

                // Same CASE-based multi-row update as in WriteLiveNew, so a change to its shape
                // has to be made in each WriteLive variant.
                sFullSQLQuery = "UPDATE " + UserFriendlyName + ".dbo.Items SET Value = CASE" + sAliasUpdateValuesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , Quality = CASE" + sAliasUpdateQualityQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , TimeStamp = CASE" + sAliasUpdateTimesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                                       WHERE ID IN(" + sAliasUpdateWhereQuery + ");";
            }

            if (bRealTimeTable)
            {
                string combinedstrings = "";
                foreach (string s in updatecombinedstrings.Values.ToList())
                    combinedstrings += s;

                // A batch with bRealTimeTable on always holds at least one fragment, so this
                // Remove always has a character to strip.
                combinedstrings = combinedstrings.Remove(combinedstrings.Length - 1);

                // Appended after the Items update; that statement ends in ";" so the two run as
                // separate statements in one text.
                sFullSQLQuery += "Update " + UserFriendlyName + ".dbo.RealTimeData Set " + combinedstrings + ",TimeStamp = '" + Interfaces.GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }

            // Holds oWriteLock across the wait so only this batch's text sits in _CurrentQuery
            // until it is cleared.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sFullSQLQuery;
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }

            // The returned items are the updated Items entries, ready to be forwarded.
            return items;
        }

        /// <summary>
        /// Processing function for a collection of values and qualities/TimeStamps to a list.
        /// </summary>
        /// <param name="ItemValues">The item values as a list of EnhancedItem items.</param>
        private List<EItem> WriteLive(List<Expert_Server_Configuration.ItemInformation> ItemValues)
        {
            // Variant fed directly with ItemInformation records; the SQLItem is found by
            // DestinationAlias and updated through SetItemProperties. Value, quality and timestamp
            // are then written to SQL.
            List<EItem> items = new List<EItem>();

            Console.WriteLine("22103101 - " + ItemValues.Count());

            List<EItem> returnvalues = new List<EItem>();

            SqlConnection LocalConnection = _SQLConnection;

            // Returns an empty list without building SQL when there is nothing to write or no
            // connection.
            if (ItemValues.Count() == 0 || !_Connected)
            {
                return new List<EItem>();
            }

            Dictionary<string, string> updatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> updatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> updatecombinedstrings = new Dictionary<string, string>();
            List<ExcelHistoryValue> _ExcelHistoryValues = new List<ExcelHistoryValue>();
            StringBuilder sHistoricalTableQuery = new StringBuilder();
            Dictionary<string, string> aliasupdatevaluestrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatequalitystrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatetimestampsstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewherestrings = new Dictionary<string, string>();

            Dictionary<string, string> aliasupdatefulltzstrings = new Dictionary<string, string>();
            Dictionary<string, string> aliasupdatewheretzstrings = new Dictionary<string, string>();

            int i = 0;
            foreach (Expert_Server_Configuration.ItemInformation iteminformation in ItemValues)
            {
                // Incremented once per record in the batch.
                i++;

                //get item from alias
                SQLItem item = Items[iteminformation.DestinationAlias] as SQLItem;

                ItemProperties properties = item.Properties;

                //update item
                SetItemProperties(item,iteminformation);

                //add item to forward items
                items.Add(item);

                if (bAliasTable)
                {
                    // The value arm uses SourceValue, while the item itself was given
                    // DestinationValue above. Quality and timestamp arms are read back from the
                    // item after the update.
                    string sLineValue = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN " + GetValueAsString(iteminformation.SourceValue, true);
                    string sLineQuality = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN '" + item.Properties.GetQuality() + "'";
                    string sLineTimeStamp = " WHEN ID = '" + iteminformation.DestinationAlias + "' THEN '" + Interfaces.GetItemTime(item.Properties.SourceTimestamp, ItemLocalChoice, ItemTimeChoice) + "'";
                    string ssLineID = "'" + iteminformation.DestinationAlias + "'";

                    // Keyed by DestinationAlias; a later record for the same alias replaces the
                    // earlier arm.
                    if (!aliasupdatevaluestrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatevaluestrings.Add(iteminformation.DestinationAlias, sLineValue);
                    else
                        aliasupdatevaluestrings[iteminformation.DestinationAlias] = sLineValue;

                    if (!aliasupdatequalitystrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatequalitystrings.Add(iteminformation.DestinationAlias, sLineQuality);
                    else
                        aliasupdatequalitystrings[iteminformation.DestinationAlias] = sLineQuality;

                    if (!aliasupdatetimestampsstrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatetimestampsstrings.Add(iteminformation.DestinationAlias, sLineTimeStamp);
                    else
                        aliasupdatetimestampsstrings[iteminformation.DestinationAlias] = sLineTimeStamp;

                    if (!aliasupdatewherestrings.ContainsKey(iteminformation.DestinationAlias))
                        aliasupdatewherestrings.Add(iteminformation.DestinationAlias, ssLineID);
                    else
                        aliasupdatewherestrings[iteminformation.DestinationAlias] = ssLineID;

                    if (i == 1000)
                    {
                        i = 0;
                    }
                }

                // The RealTimeData assignment also takes SourceValue, formatted with
                // GetValueAsString(..., false).
                if (bRealTimeTable)
                {
                    if (!updatevaluestrings.ContainsKey(iteminformation.DestinationAlias)) updatevaluestrings.Add(iteminformation.DestinationAlias, "");
                    if (!updatetimestampsstrings.ContainsKey(iteminformation.DestinationAlias)) updatetimestampsstrings.Add(iteminformation.DestinationAlias, "");
                    if (!updatecombinedstrings.ContainsKey(iteminformation.DestinationAlias)) updatecombinedstrings.Add(iteminformation.DestinationAlias, "");
                    updatevaluestrings[iteminformation.DestinationAlias] = "[" + iteminformation.DestinationAlias + "]" + ",";
                    updatetimestampsstrings[iteminformation.DestinationAlias] = GetValueAsString(iteminformation.SourceValue, false) + ",";
                    updatecombinedstrings[iteminformation.DestinationAlias] = "[" + iteminformation.DestinationAlias + "] = " + GetValueAsString(iteminformation.SourceValue, false) + ",";
                }
            }

            // Built the same way as in the other variants: alias-table UPDATE first, then the
            // RealTimeData UPDATE appended.
            string sFullSQLQuery = "";

            if (bAliasTable)
            {
                string sAliasUpdateValuesQuery = "";
                string sAliasUpdateQualityQuery = "";
                string sAliasUpdateTimesQuery = "";
                string sAliasUpdateWhereQuery = "";

                foreach (string s in aliasupdatevaluestrings.Values)
                    sAliasUpdateValuesQuery += s + " ";

                foreach (string s in aliasupdatequalitystrings.Values)
                    sAliasUpdateQualityQuery += s + " ";

                foreach (string s in aliasupdatetimestampsstrings.Values)
                    sAliasUpdateTimesQuery += s + " ";

                foreach (string s in aliasupdatewherestrings.Values)
                    sAliasUpdateWhereQuery += s + ",";

                // Removes the comma after the last quoted ID before it goes into the IN list.
                sAliasUpdateWhereQuery = sAliasUpdateWhereQuery.Remove(sAliasUpdateWhereQuery.Length - 1, 1);

                // One UPDATE covering all aliases in the batch, with one CASE per column.
                sFullSQLQuery = "UPDATE " + UserFriendlyName + ".dbo.Items SET Value = CASE" + sAliasUpdateValuesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , Quality = CASE" + sAliasUpdateQualityQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                        , TimeStamp = CASE" + sAliasUpdateTimesQuery + "\r\n                                       ELSE ID\r\n                                       END\r\n                                       WHERE ID IN(" + sAliasUpdateWhereQuery + ");";
            }

            if (bRealTimeTable)
            {
                string combinedstrings = "";
                foreach (string s in updatecombinedstrings.Values.ToList())
                    combinedstrings += s;

                // Strips the trailing comma from the last "[alias] = value," fragment.
                combinedstrings = combinedstrings.Remove(combinedstrings.Length - 1);

                // Uses DateTime.Now for the row time, so the write time rather than a source
                // timestamp is stored.
                sFullSQLQuery += "Update " + UserFriendlyName + ".dbo.RealTimeData Set " + combinedstrings + ",TimeStamp = '" + Interfaces.GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'; ";
            }


            // Same hand-off as the other variants: publish the text, then wait in 100 ms steps
            // until it has been cleared.
            lock (oWriteLock)
            {
                _CurrentSQLConnection = _SQLConnection;
                _bWaitingForResponse = true;
                _CurrentQuery = sFullSQLQuery;
                while (_CurrentQuery != "")
                    Thread.Sleep(100);
            }

            // The list mirrors the input order of ItemValues.
            return items;
        }

        /// <summary>
        /// Applies one split update line: index 1 is the value, index 2 the quality, index 3 the
        /// timestamp, and index 0 is not read here. A line with fewer than four fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void SetItemProperties(SQLItem sqlitem, string[] lineupdate)
        {
            ItemProperties properties = sqlitem.Properties;
            // The text value is converted to the item's configured DataType, so the stored value
            // keeps the item's type rather than a string.
            properties.Value = Interfaces.ConvertValueToType(sqlitem.Properties.DataType, lineupdate[1]);
            properties.SetQuality(uint.Parse(lineupdate[2]));
            // ToLocalTime treats a parsed time with no offset (Kind Unspecified) as UTC and shifts
            // it by the local offset, so a text that was already local moves by that offset.
            properties.SourceTimestamp = DateTime.Parse(lineupdate[3]).ToLocalTime();
            sqlitem.SetProperties(properties);
        }

        /// <summary>
        /// Used by the ItemInformation write path; the value comes from DestinationValue converted
        /// to the item's DataType.
        /// </summary>
        private void SetItemProperties(SQLItem sqlitem, Expert_Server_Configuration.ItemInformation iteminformation)
        {
            ItemProperties properties = sqlitem.Properties;
            properties.Value = Interfaces.ConvertValueToType(sqlitem.Properties.DataType, iteminformation.DestinationValue);
            // Quality must be numeric text; uint.Parse throws FormatException on anything else,
            // including an empty string.
            properties.SetQuality(uint.Parse(iteminformation.SourceQuality));
            // No ToLocalTime here, unlike the string-array overload, so the parsed time is kept as
            // it was read.
            properties.SourceTimestamp = DateTime.Parse(iteminformation.DestinationTimeStamp);
            sqlitem.SetProperties(properties);
        }

        #endregion

        #region Web Page Methods - Create Database / Create or Update / Check SQL Connection / Check SQL Database / Return SQL Database Items
        /// <summary>
        /// Checks whether a database can be created in the sql instance by creating it and dropping it again.
        /// </summary>
        /// <param name="sTempConnectionstring">The specified connection string used to create the database.</param>
        /// <param name="sDataBaseName">The specified database name.</param>
        public static void CreateDatabase(string sTempConnectionstring, string sDataBaseName, ref bool bFoundDatabase, ref string sErrorMessage, ref bool bReturn, ref bool bFoundError)
        {
            // All outcomes go through the ref parameters. bReturn and bFoundError are only ever
            // set in one direction here and bFoundDatabase only to true, so the caller sets their
            // starting values.
            try 
            {
                using (SqlConnection sqlConn = new SqlConnection(sTempConnectionstring))
                {

                    sqlConn.Open();

                    // The name is bracket-quoted with any "]" doubled, so "a]b" becomes [a]]b] and
                    // stays a single identifier.
                    SqlCommand comm = new SqlCommand("create database [" + sDataBaseName.Replace("]", "]]") + "]", sqlConn);
                    int success = comm.ExecuteNonQuery();

                    //close connection
                    sqlConn.Close();

                    // The same connection object is opened again before the existence check, after
                    // being closed above.
                    sqlConn.Open();

                    // Looks the database up by name with a parameter, so this check needs no
                    // bracket escaping.
                    string sSQLReturnString = "SELECT database_id FROM sys.databases WHERE Name = @Name";
                    SqlCommand sqlCmd = new SqlCommand(sSQLReturnString, sqlConn);
                    sqlCmd.Parameters.AddWithValue("@Name", sDataBaseName);
                    SqlDataReader reader = sqlCmd.ExecuteReader();

                    // Reads the first column of the first row it finds, sets bFoundDatabase, and
                    // then breaks out of the column, row and result-set loops in turn.
                    do
                    {
                        while (reader.Read())
                        {
                            //create a new list for the table
                            List<string> _Databaseitems = new List<string>();

                            //add all information in line to header
                            for (int loc = 0; loc < reader.FieldCount; loc++)
                            {
                                int success1 = (int)reader.GetInt32(loc);
                                bFoundDatabase = true;
                                break;
                            }
                            if (bFoundDatabase)
                                break;
                        }
                        if (bFoundDatabase)
                            break;
                    }
                    while (reader.NextResult());

                    reader.Close();

                    // Finding the new database proves CREATE DATABASE worked; it is dropped right
                    // away so the test leaves nothing behind.
                    if (bFoundDatabase)
                    {
                        // Drop database
                        comm = new SqlCommand("drop database [" + sDataBaseName.Replace("]", "]]") + "]", sqlConn);
                        success = comm.ExecuteNonQuery();
                    }
                    else
                    {
                        // Creation reported no error, yet the database was not found by name, so
                        // this is reported as a failure.
                        bReturn = false;
                        bFoundError = true;
                        sErrorMessage = "Failed to create the database \"" + sDataBaseName + "\"";
                    }
                }
            }
            catch (Exception ex) 
            {
                bReturn = false;
                sErrorMessage = ex.Message;
                // Only a permission-denied message sets bFoundError; any other failure, such as
                // the database already existing, just sets bReturn to false and passes on the raw
                // message.
                if (ex.Message.Contains("CREATE DATABASE permission denied"))
                {
                    bFoundError = true;
                }
            }
        }
        /// <summary>
        /// Attempts to return the database items.
        /// </summary>
        /// <param name="sTempConnectionstring">The specified connection string.</param>
        /// <param name="sDataBaseName">The specified database name under which the items exist.</param>
        /// <returns>A string containing a csv string table of item information.</returns>
        public static string ReturnDatabaseItems(string sTempConnectionstring, string sDataBaseName, ref string sErrorMessage, ref bool bFoundError)
        {
            // The CSV starts with a fixed header; each Items row adds one line of computer, ProgID
            // and item path.
            string sCreateCSV = "Source Computer,Source ProgID,Source Item ID" + Environment.NewLine;
            try 
            {
                using (SqlConnection sqlConn = new SqlConnection(sTempConnectionstring))
                {

                    sqlConn.Open();

                    //========================
                    // Get ItemID to ServerID
                    //========================
                    List<string> sMultipleValues = new List<string>();
                    // The database name is bracket-quoted with "]" doubled, and rows are read in
                    // ID order so CSV lines follow that order.
                    string sSQLReturnString = string.Format("SELECT [Server ID], Path FROM [" + sDataBaseName.Replace("]", "]]") + "].[dbo].[Items] order by ID");
                    SqlCommand sqlCmd = new SqlCommand(sSQLReturnString, sqlConn);
                    SqlDataReader reader = sqlCmd.ExecuteReader();

                    do
                    {
                        while (reader.Read())
                        {
                            // Joins Server ID and Path with the marker "sqlexpertparse" so they
                            // can be split apart below. GetString throws on a NULL column, which
                            // sends the whole call to the catch block.
                            sMultipleValues.Add(reader.GetString(0) + "sqlexpertparse" + reader.GetString(1));
                        }
                    }
                    while (reader.NextResult());

                    reader.Close();

                    //=========================
                    // Get ServerID to ComputerList
                    //=========================

                    Dictionary<string, List<string>> sServerComputers = new Dictionary<string, List<string>>();

                    // Second pass: maps each ServerID to a two-element list of Computer then
                    // ProgID.
                    string sSQLReturnString2 = "SELECT ServerID, Computer, ProgID  FROM [" + sDataBaseName.Replace("]", "]]") + "].[dbo].[Servers];";
                    sqlCmd = new SqlCommand(sSQLReturnString2, sqlConn);
                    reader = sqlCmd.ExecuteReader();

                    do
                    {
                        while (reader.Read())
                        {
                            // Only the first row for a ServerID is kept; a later duplicate is
                            // logged and ignored.
                            if (!sServerComputers.ContainsKey(reader.GetString(0)))
                            {
                                sServerComputers.Add(reader.GetString(0), new List<string>());
                                sServerComputers[reader.GetString(0)].Add(reader.GetString(1));
                                sServerComputers[reader.GetString(0)].Add(reader.GetString(2));
                            }
                            else
                            {
                                LogTrace.WriteError("22121602 - There was an error reading the sql servers table");
                            }
                        }
                    } while (reader.NextResult());

                    foreach (string s in sMultipleValues)
                    {
                        // Splits the stored pair back into the server id at index 0 and the item
                        // path at index 1.
                        string[] loopVals = s.Split(new string[] { "sqlexpertparse" }, StringSplitOptions.None);

                        KeyValuePair<string, List<string>> computerlist;

                        // First throws InvalidOperationException when an item's server id has no
                        // Servers row, which makes the method return "".
                        computerlist = sServerComputers.First(t => t.Key == loopVals[0]);

                        // Example: Items row ("S1","Tag.A") with Servers row ("S1","PC1","Prog.1")
                        // adds the line "PC1,Prog.1,Tag.A".
                        sCreateCSV += computerlist.Value[0] + "," + computerlist.Value[1] + "," + loopVals[1] + Environment.NewLine;
                    }


                }
            }
            catch (Exception ex)
            {

                // Any failure returns an empty string, not even the header, and leaves
                // sErrorMessage and bFoundError as they were.
                return "";
            }

            return sCreateCSV;
        }

        /// <summary>
        /// Opens and closes an sql connection using the given connection string; throws if no connection can be established.
        /// </summary>
        /// <param name="sTempConnectionstring">The connection string used to attempt a connection.</param>
        public static void AttemptConnection(string sTempConnectionstring)
        {
            // Exceptions from Open reach the caller unchanged; using closes the connection once it
            // has opened.
            using (SqlConnection sqlConn = new SqlConnection(sTempConnectionstring))
            {
                sqlConn.Open();
            }
        }

        /// <summary>
        /// Tries to open the connection; on failure it sorts the error into login or permission
        /// problems, a closed port, a refused connection, or an unreachable host, and writes a
        /// readable message and bFoundError.
        /// </summary>
        public static void CheckSqlConnection(string sPort, string sComputer, string sTempConnectionstring, ref string sErrorMessage, ref bool bReturn, ref bool bFoundError)
        {
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(sTempConnectionstring))
                {
                    sqlConn.Open();
                    // bReturn is set to true only here, once Open has succeeded.
                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                bReturn = false;
                // The logged connection string has its password removed through RemovePassword.
                LogTrace.WriteError("20110901 - Failed connection to: " + RemovePassword(sTempConnectionstring) + Environment.NewLine + Environment.NewLine + ex.Message);
                sErrorMessage = ex.Message;
                // Matches fixed substrings of the server's message; the match is case-sensitive,
                // so text differing only in letter case falls through to the port checks.
                if (sErrorMessage.Contains("Login failed for user"))
                {//"Login Failed for user" !!! "Opc Expert <" case sensitive
                    bFoundError = true;
                }
                else if (sErrorMessage.Contains("authorized"))
                {//User ... is not a member of the sysadmins  database!!!!
                    bFoundError = true;
                }
                else if (sErrorMessage.Contains("permissions to create table"))
                {
                    bFoundError = true;
                }
                else
                {
                    bool bFoundConnection = false;
                    
                    //scan if the port is open (still does not guarantee it's SQL but will help clarify the issue)
                    List<int> lPorts = new List<int>();
                    // int.Parse throws if sPort is not a number; since this runs inside the catch
                    // block, that exception reaches the caller.
                    int iTempPort = int.Parse(sPort);

                    lPorts.Add(iTempPort);
                    string sComputerScan = sComputer;
                    ComputerPortScan tempScan = new ComputerPortScan(sComputerScan, lPorts);

                    // The returned list is treated as the open ports; an empty list means the
                    // single probed port did not answer.
                    List<int> lOpenPorts = tempScan.StartAsyncPortChecks();

                    if (lOpenPorts.Count() == 0)
                    {
                        // The scanner's error text for this port replaces the SQL exception
                        // message, so the refused-connection test below checks the scanner's
                        // wording.
                        string sPortScanErrorMessage = tempScan.dErrorMessages[iTempPort];
                        //'the scan has failed
                        bReturn = false;
                        LogTrace.WriteError("22010801 - Checking the port " + lPorts[0].ToString() + " on computer " + sComputer + " failed.");
                        sErrorMessage = sPortScanErrorMessage;
                    }
                    else
                    {
                        bFoundConnection = true;
                    }

                    // When the port answered, the message points at the instance name instead, and
                    // bFoundError is left unchanged.
                    if (bFoundConnection)
                    {
                        sErrorMessage = "The SQL Server could not be reached however the port did successfully responded. Please confirm that the SQL instance is correct.";
                    }
                    else
                    {
                        // A refused connection means the host was reached but nothing listened, so
                        // the hint is to start SQL Server.
                        if (sErrorMessage.Contains("No connection could be made because the target machine actively refused it"))
                        {
                            bFoundError = true;
                            sErrorMessage = "Problem: OPC Expert was able to reach \"" + sComputer + "\" on port " + sPort + ", but SQL server is not listening on this port" + Environment.NewLine + Environment.NewLine + "Cause: SQL server (or one of its services) is not running" + Environment.NewLine + Environment.NewLine + "Suggested action: Start SQL server";
                        }
                        else
                        {
                            sErrorMessage = "Problem: OPC Expert was unable to connect to \"" + sComputer + "\" on port " + sPort;

                            // A ping separates a host that is alive but filtered from one that
                            // does not answer at all.
                            Ping myPing = new Ping();
                            PingReply reply = null;
                            try
                            {
                                // Send throws for problems such as a name that cannot be resolved;
                                // the catch treats that the same as no reply.
                                reply = myPing.Send(sComputer);
                                if (reply.Status == IPStatus.Success)
                                {
                                    sErrorMessage += ", but \"" + sComputer + "\" did respond to a Ping request (so it is alive).";
                                    sErrorMessage += Environment.NewLine + "Cause: A firewall is blocking communication.";
                                }
                                else
                                {
                                    sErrorMessage += ". Also, \"" + sComputer + "\" did not respond to a Ping request.";
                                    sErrorMessage += Environment.NewLine + "Cause: The most common issue is a firewall is blocking communication.";
                                }
                            }
                            catch (Exception ex2)
                            {
                                sErrorMessage += ". Also, and \"" + sComputer + "\" did not respond to a Ping request.";
                                sErrorMessage += Environment.NewLine + Environment.NewLine + "Cause: The most common issue is a firewall is blocking communication.";
                            }
                            // The firewall suggestion is added whatever the ping outcome was.
                            sErrorMessage += Environment.NewLine + Environment.NewLine + "Suggested action: Either add a port exception for port " + sPort + " or deactivate <turn off> the firewall to \"" + sComputer + "\" ";
                            bFoundError = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the connection string without its Password key so it can be written to the log.
        /// </summary>
        private static string RemovePassword(string sConnectionString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(sConnectionString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                // A string the builder cannot parse gives an empty string, so the raw text is
                // never returned.
                return "";
            }
        }

        /// <summary>
        /// Checks whether or not an sql database exists in the established sql instance.
        /// </summary>
        /// <param name="sTempConnectionstring">The connection string used to establish a sql instance.</param>
        /// <param name="sDatabaseName">The database name to check in the sql instance.</param>
        /// <param name="bFoundDatabase">Set to true if the database exists in the current sql instance.</param>
        public static void CheckSqlDatabase(string sTempConnectionstring, string sDatabaseName, ref bool bFoundDatabase)
        {
            // Every exception is swallowed, so on any failure bFoundDatabase keeps the value the
            // caller passed in.
            try
            {
                using (SqlConnection sqlConn = new SqlConnection(sTempConnectionstring))
                {
                    sqlConn.Open();

                    string sSQLReturnString = "SELECT database_id FROM sys.databases WHERE Name = @Name";
                    SqlCommand sqlCmd = new SqlCommand(sSQLReturnString, sqlConn);
                    sqlCmd.Parameters.AddWithValue("@Name", sDatabaseName);
                    SqlDataReader reader = sqlCmd.ExecuteReader();

                    // Stops at the first value found; a matching name gives exactly one row, so
                    // one read decides the result.
                    do
                    {
                        while (reader.Read())
                        {
                            //create a new list for the table
                            List<string> _Databaseitems = new List<string>();

                            //add all information in line to header
                            for (int loc = 0; loc < reader.FieldCount; loc++)
                            {
                                int success = (int)reader.GetInt32(loc);
                                bFoundDatabase = true;
                                break;
                            }
                            if (bFoundDatabase)
                                break;
                        }
                        if (bFoundDatabase)
                            break;
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception ex)
            {

            }

        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Each pair maps a source item (key) to its destination item (value).
        /// </summary>
        public void NewItems(Dictionary<EItem, EItem> forwarditems)
        {
            foreach (KeyValuePair<EItem, EItem> sourcedestitems in forwarditems)
            {
                //save source alias
                if (!_InputInformation.ContainsKey(sourcedestitems.Key.Server))
                    _InputInformation.Add(sourcedestitems.Key.Server, new List<EItem>());

                // Source items are grouped by their Server and appended on every call, so the same
                // item sent twice is listed twice.
                _InputInformation[sourcedestitems.Key.Server].Add(sourcedestitems.Key);

                //save destination alias
                if (!m_inputitemlookup.ContainsKey(sourcedestitems.Key.Alias))
                    m_inputitemlookup[sourcedestitems.Key.Alias] = sourcedestitems.Value;
            }

            // Runs after both lookups are updated, with the same pairs.
            ReInitializeItemAdded(forwarditems);
        }

        #endregion

        #region DeviceClasses

        public void UnInitialize()
        {
            // The flag is cleared before Disconnect runs.
            bInitialized = false;
            this.Disconnect();
        }

        #endregion

        /// <summary>
        /// Stores the four callbacks; each call replaces all of them, including with null if null
        /// is passed.
        /// </summary>
        public void SetRequestMethods(dHistoryRequest historyrequest, dRealtimeRequest realtimerequest, dRequestLastMessage requestLastMessage, dRealtimeUpdate realtimeupdate)
        {
            this.historyrequest = historyrequest;
            this.realtimerequest = realtimerequest;
            this.realtimeupdate = realtimeupdate;
            this.requestLastMessage = requestLastMessage;
        }
    }
}
