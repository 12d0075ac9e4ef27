using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data.SqlClient;
#if !NEW_PROTOTYPE_SYSTEM
#endif
using System.Threading;
using System.Xml.Schema;
using static CommonInterfaces.Interfaces;
using StatusCodes = Opc.Ua.StatusCodes;
#if NEW_PROTOTYPE_SYSTEM
using NCDataConnections;
#endif

namespace Resources
{
    // ReSharper disable once InconsistentNaming
    public partial class SQLArchiveServer : EServer, IBufferedWrite, InterProcess.IForward, IXmlSerializable
    {
        public override List<ItemContainer> WriteItems(List<ItemContainer> ItemValues)
        {
            if (Environment.StackTrace.ToString().ToLower().Contains("synchronize"))
            {

            }
            List<Resources.EItem> items = new List<Resources.EItem>();
            SqlConnection con = _SQLConnection;

            if (ItemValues.Count() == 0)
            {
                return ItemValues;
            }

            Dictionary<string, string> updateQuery = new Dictionary<string, string>();
            Dictionary<string, string> csvQuery = new Dictionary<string, string>();
            Dictionary<string, string> csvQuery2 = new Dictionary<string, string>();
            Dictionary<string, string> csvQuery3 = new Dictionary<string, string>();
            Dictionary<string, string> csvQuery4 = new Dictionary<string, string>();
            StringBuilder insertQuery = new StringBuilder();
            StringBuilder realTimeQuery = new StringBuilder();
            StringBuilder resultQuery = new StringBuilder();
            Dictionary<string, string> csvHistorical1 = new Dictionary<string, string>();
            Dictionary<string, string> csvHistorical2 = new Dictionary<string, string>();
            Dictionary<string, string> csvHistorical3 = new Dictionary<string, string>();
            Dictionary<string, string> csvHistoricalNames = new Dictionary<string, string>();
            Dictionary<string, string> csvHistoricalNamesValues = new Dictionary<string, string>();
            Dictionary<string, string> csvHistoricalValues = new Dictionary<string, string>();

            ItemContainer first = ItemValues[0];
            string sQuery = "";
            //A counter showing how many items writes we've executed
            int counter = 0;
            List<ItemContainer> WrittenItems = new List<ItemContainer>();

            if (con == null)
            {
                Debugging.LogTrace.WriteError("The SQL server does not currently have a connection to the database.");
                ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.BadServerNotConnected);
                return ItemValues;
            }
            else if (con.State != System.Data.ConnectionState.Open)
            {
                Debugging.LogTrace.WriteError("The SQL server connection is not open: " + con.State.ToString());
                ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.BadServerNotConnected);
                this.State = ServerState.Reconnecting;
                return ItemValues;
            }

            try
            {
                if (con.State == System.Data.ConnectionState.Open && Connected)
                {
                    if (CustomDB)
                    {
                        string iwq = "";
                        foreach (ItemContainer ic in ItemValues)
                        {
                            if (ic.Item is SQLItem && (ic.Item as SQLItem).WriteQuery != null)
                            {
                                iwq += (ic.Item as SQLItem).GenerateWriteQuery(ic.Value);
                            }
                        }
                        resultQuery.Append(iwq);
                    }
                    else
                    {
                        try
                        {

                        }
                        catch (Exception ex)
                        {
                            Debugging.LogTrace.WriteError("21040501 - Exception in SQL WriteItems: " + ex.Message);
                        }

                        bool bReplaceValues = false;
                        if (bHistoricalTable && !bHistoricalExcelFriendly)
                            insertQuery.Append("Insert INTO " + first.Item.Server.UserFriendlyName + ".dbo." + TableName + " (ID, Value, Quality, TimeStamp) Values ");

                        if (bHistoricalTable || bAliasTable)
                        {
                            List<EItem> MissingItems = new List<EItem>();
                            if (bReplaceNullValues)
                                MissingItems = Items.Values.ToList();
                            foreach (ItemContainer ic in ItemValues)
                            {
                                if (MissingItems.Contains(ic.Item))
                                    MissingItems.Remove(ic.Item);
                                WrittenItems.Add(ic);
                                if (bHistoricalTable)
                                {
                                    if (!bHistoricalExcelFriendly)
                                        insertQuery.Append(@"('" + ic.Item.Alias + "'," + GetValueAsString(ic.Value, true) + @", '" + ic.GetQuality().ToString() + @"', '" + GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'),");
                                    else
                                    {
                                        if (!csvHistorical1.ContainsKey(ic.Item.Alias))
                                            csvHistorical1.Add(ic.Item.Alias, "");
                                        if (!csvHistorical2.ContainsKey(ic.Item.Alias))
                                            csvHistorical2.Add(ic.Item.Alias, "");
                                        if (!csvHistorical3.ContainsKey(ic.Item.Alias))
                                            csvHistorical3.Add(ic.Item.Alias, "");


                                        csvHistoricalNames[ic.Item.Alias] = "[" + ic.Item.Alias + @"],";
                                        csvHistoricalValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                        csvHistoricalNamesValues[ic.Item.Alias] = "[" + ic.Item.Alias + @"] = " + GetValueAsString(ic.Value, false) + @",";
                                    }
                                }
                                if (bRealTimeTable)
                                {
                                    if (!csvHistoricalNames.ContainsKey(ic.Item.Alias))
                                        csvHistoricalNames.Add(ic.Item.Alias, "");
                                    if (!csvHistoricalValues.ContainsKey(ic.Item.Alias))
                                        csvHistoricalValues.Add(ic.Item.Alias, "");
                                    if (!csvHistoricalNamesValues.ContainsKey(ic.Item.Alias))
                                        csvHistoricalNamesValues.Add(ic.Item.Alias, "");

                                    csvHistoricalNames[ic.Item.Alias] = "[" + ic.Item.Alias + @"],";
                                    csvHistoricalValues[ic.Item.Alias] = GetValueAsString(ic.Value, false) + ",";
                                    csvHistoricalNamesValues[ic.Item.Alias] = "[" + ic.Item.Alias + @"] = " + GetValueAsString(ic.Value, false) + @",";
                                }
                                if (bAliasTable)
                                {
                                    EItem hell = ic.Item;
                                    DateTime aliasTime = hell.Properties.SourceTimestamp;
                                    if (ic.SourceTimeStamp.Second > 50)
                                    {
                                        aliasTime = new DateTime();
                                    }
                                    string cThis = "Update " + ic.Item.Server.UserFriendlyName + ".dbo.Items Set Value = " + GetValueAsString(hell.Properties.Value, true) + ", Quality = '" + hell.Properties.GetQuality().ToString() + @"', TimeStamp = '" + GetItemTime(aliasTime, ItemLocalChoice, ItemTimeChoice) + @"' Where ID = '" + ic.Item.Alias + "';";
                                    if (!updateQuery.ContainsKey(ic.Item.Alias))
                                        updateQuery.Add(ic.Item.Alias, cThis);
                                    else
                                        updateQuery[ic.Item.Alias] = cThis;

                                    string csvQueryString = " WHEN ID = '" + ic.Item.Alias + @"' THEN " + GetValueAsString(ic.Value, true);
                                    string csvQueryString2 = " WHEN ID = '" + ic.Item.Alias + @"' THEN '" + hell.Properties.GetQuality().ToString() + @"'";
                                    string csvQueryString3 = @" WHEN ID = '" + ic.Item.Alias + @"' THEN '" + GetItemTime(ic.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + @"'";
                                    string csvQueryString4 = "'" + ic.Item.Alias + @"'";
                                    if (!csvQuery.ContainsKey(ic.Item.Alias))
                                        csvQuery.Add(ic.Item.Alias, csvQueryString);
                                    else
                                        csvQuery[ic.Item.Alias] = csvQueryString;
                                    if (!csvQuery2.ContainsKey(ic.Item.Alias))
                                        csvQuery2.Add(ic.Item.Alias, csvQueryString2);
                                    else
                                        csvQuery2[ic.Item.Alias] = csvQueryString2;
                                    if (!csvQuery3.ContainsKey(ic.Item.Alias))
                                        csvQuery3.Add(ic.Item.Alias, csvQueryString3);
                                    else
                                        csvQuery3[ic.Item.Alias] = csvQueryString3;
                                    if (!csvQuery4.ContainsKey(ic.Item.Alias))
                                        csvQuery4.Add(ic.Item.Alias, csvQueryString4);
                                    else
                                        csvQuery4[ic.Item.Alias] = csvQueryString4;

                                }
                                if (WrittenItems.Count() == 1000)
                                {
                                    if (bRealTimeTable)
                                    {
                                        string queryNamesValues = "";
                                        foreach (string name in csvHistoricalNamesValues.Values.ToList().ToList())
                                        {
                                            queryNamesValues += name;
                                        }
                                        queryNamesValues = queryNamesValues.Remove(queryNamesValues.Length - 1);
                                        resultQuery.Append(@"Update " + UserFriendlyName + ".dbo.RealTimeData Set " + queryNamesValues + ",TimeStamp = '" + GetItemTime(first.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                                    }

                                    if (bHistoricalTable && bHistoricalExcelFriendly)
                                    {
                                        if (!bRealTimeTable)
                                        { }
                                        string csvValues = "";
                                        foreach (string value in csvHistoricalValues.Values.ToList())
                                            csvValues += value;
                                        csvValues = csvValues.Remove(csvValues.Length - 1);
                                        string csvNames = "";
                                        foreach (string name in csvHistoricalNames.Values.ToList())
                                            csvNames += name;
                                        csvNames = csvNames.Remove(csvNames.Length - 1);

                                        insertQuery.Append("Insert INTO " + UserFriendlyName + ".dbo." + TableName + " (" + csvNames + ", TimeStamp) Values(" + csvValues + @", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + @"'); ");

                                    }
                                    sQuery = "";
                                    if (bAliasTable)
                                    {
                                        string cT = "";
                                        foreach (string Prop in updateQuery.Values) cT += Prop;
                                        string csvClause = "";
                                        string csvClause2 = "";
                                        string csvClause3 = "";
                                        string csvClause4 = "";
                                        foreach (string cs in csvQuery.Values)
                                            csvClause = csvClause + cs + " ";
                                        foreach (string cs2 in csvQuery2.Values)
                                            csvClause2 = csvClause2 + cs2 + " ";
                                        foreach (string cs3 in csvQuery3.Values)
                                            csvClause3 = csvClause3 + cs3 + " ";
                                        foreach (string cs4 in csvQuery4.Values)
                                            csvClause4 = csvClause4 + cs4 + ",";
                                        csvClause4 = csvClause4.Remove(csvClause4.Length - 1, 1);
                                        sQuery = @"UPDATE " + UserFriendlyName + @".dbo.Items SET Value = CASE" + csvClause + @"
                                               ELSE ID
                                               END
                                , Quality = CASE" + csvClause2 + @"
                                               ELSE ID
                                               END
                                , TimeStamp = CASE" + csvClause3 + @"
                                               ELSE ID
                                               END
                                               WHERE ID IN(" + csvClause4 + ");";
                                    }
                                    if (bHistoricalTable)
                                    {
                                        insertQuery = insertQuery.Remove(insertQuery.Length - 1, 1);
                                        insertQuery.Append(";");
                                    }
                                    resultQuery.Append(sQuery + insertQuery.ToString());

                                    if (resultQuery.ToString() != "")
                                    {
                                        lock (oWriteLock)
                                        {
                                            _CurrentSQLConnection = this._SQLConnection;
                                            _bWaitingForResponse = true;
                                            _CurrentQuery = resultQuery.ToString();
                                            while (_CurrentQuery != "")
                                                Thread.Sleep(100);
                                            Debugging.LogTrace.WriteInfo("21041213 - affected rows " + this._iAffectedRows.ToString() + Environment.NewLine + Environment.NewLine + resultQuery.ToString());
                                            if (this._iAffectedRows == -1)
                                            {
                                                _bWaitingForResponse = false;
                                                ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.Bad);
                                                return ItemValues;
                                            }
                                            _bWaitingForResponse = false;
                                        }
                                    }
                                    foreach (ItemContainer wic in WrittenItems)
                                    {
                                        wic.Item.Properties.SetQuality(192);
                                        wic.Item.Properties.ResultID = ResultIDs.S_OK;
                                    }
                                    WrittenItems.Clear();
                                    updateQuery.Clear();
                                    csvQuery.Clear();
                                    csvQuery2.Clear();
                                    csvQuery3.Clear();
                                    csvQuery4.Clear();
                                    insertQuery = new StringBuilder();
                                    realTimeQuery = new StringBuilder();
                                    resultQuery = new StringBuilder();
                                    if (bHistoricalTable && !bHistoricalExcelFriendly)
                                        insertQuery.Append("; Insert INTO " + first.Item.Server.UserFriendlyName + ".dbo." + TableName + " (ID, Value, Quality, TimeStamp) Values ");
                                }
                                counter++;
                            }
                            foreach (var ic in MissingItems)
                            {
                                ItemContainer cd = new ItemContainer(ic, ic.Properties.Value, ic.Properties.GetQuality(), ic.Properties.SourceTimestamp);
                                WrittenItems.Add(cd);
                                if (bHistoricalTable)
                                {
                                    if (!bHistoricalExcelFriendly)
                                        insertQuery.Append(@"('" + cd.Item.Alias + "'," + GetValueAsString(cd.Value, true) + @", '" + cd.GetQuality().ToString() + @"', '" + GetItemTime(cd.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'),");
                                    else
                                    {
                                        if (!csvHistorical1.ContainsKey(cd.Item.Alias))
                                            csvHistorical1.Add(cd.Item.Alias, "");
                                        if (!csvHistorical2.ContainsKey(cd.Item.Alias))
                                            csvHistorical2.Add(cd.Item.Alias, "");
                                        if (!csvHistorical3.ContainsKey(cd.Item.Alias))
                                            csvHistorical3.Add(cd.Item.Alias, "");


                                        csvHistoricalNames[cd.Item.Alias] = "[" + cd.Item.Alias + @"],";
                                        csvHistoricalValues[cd.Item.Alias] = GetValueAsString(cd.Value, false) + ",";
                                        csvHistoricalNamesValues[cd.Item.Alias] = "[" + cd.Item.Alias + @"] = " + GetValueAsString(cd.Value, false) + @",";
                                    }
                                }
                                if (bRealTimeTable)
                                {
                                    if (!csvHistoricalNames.ContainsKey(cd.Item.Alias))
                                        csvHistoricalNames.Add(cd.Item.Alias, "");
                                    if (!csvHistoricalValues.ContainsKey(cd.Item.Alias))
                                        csvHistoricalValues.Add(cd.Item.Alias, "");
                                    if (!csvHistoricalNamesValues.ContainsKey(cd.Item.Alias))
                                        csvHistoricalNamesValues.Add(cd.Item.Alias, "");

                                    csvHistoricalNames[cd.Item.Alias] = "[" + cd.Item.Alias + @"],";
                                    csvHistoricalValues[cd.Item.Alias] = GetValueAsString(cd.Value, false) + ",";
                                    csvHistoricalNamesValues[cd.Item.Alias] = "[" + cd.Item.Alias + @"] = " + GetValueAsString(cd.Value, false) + @",";
                                }
                                if (bAliasTable)
                                {
                                    EItem hell = cd.Item;
                                    DateTime aliasTime = hell.Properties.SourceTimestamp;
                                    if (cd.SourceTimeStamp.Second > 50)
                                    {
                                        aliasTime = new DateTime();
                                    }
                                    string cThis = "Update " + cd.Item.Server.UserFriendlyName + ".dbo.Items Set Value = " + GetValueAsString(hell.Properties.Value, true) + ", Quality = '" + hell.Properties.GetQuality().ToString() + @"', TimeStamp = '" + GetItemTime(aliasTime, ItemLocalChoice, ItemTimeChoice) + @"' Where ID = '" + cd.Item.Alias + "';";
                                    if (!updateQuery.ContainsKey(cd.Item.Alias))
                                        updateQuery.Add(cd.Item.Alias, cThis);
                                    else
                                        updateQuery[cd.Item.Alias] = cThis;

                                    string csvQueryString = " WHEN ID = '" + cd.Item.Alias + @"' THEN " + GetValueAsString(hell.Properties.Value, true);
                                    string csvQueryString2 = " WHEN ID = '" + cd.Item.Alias + @"' THEN '" + hell.Properties.GetQuality().ToString() + @"'";
                                    string csvQueryString3 = @" WHEN ID = '" + cd.Item.Alias + @"' THEN '" + GetItemTime(cd.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + @"'";
                                    string csvQueryString4 = "'" + cd.Item.Alias + @"'";
                                    if (!csvQuery.ContainsKey(cd.Item.Alias))
                                        csvQuery.Add(cd.Item.Alias, csvQueryString);
                                    else
                                        csvQuery[cd.Item.Alias] = csvQueryString;
                                    if (!csvQuery2.ContainsKey(cd.Item.Alias))
                                        csvQuery2.Add(cd.Item.Alias, csvQueryString2);
                                    else
                                        csvQuery2[cd.Item.Alias] = csvQueryString2;
                                    if (!csvQuery3.ContainsKey(cd.Item.Alias))
                                        csvQuery3.Add(cd.Item.Alias, csvQueryString3);
                                    else
                                        csvQuery3[cd.Item.Alias] = csvQueryString3;
                                    if (!csvQuery4.ContainsKey(cd.Item.Alias))
                                        csvQuery4.Add(cd.Item.Alias, csvQueryString4);
                                    else
                                        csvQuery4[cd.Item.Alias] = csvQueryString4;

                                }
                                if (WrittenItems.Count() == 1000)
                                {
                                    if (bRealTimeTable)
                                    {
                                        string queryNamesValues = "";
                                        foreach (string name in csvHistoricalNamesValues.Values.ToList().ToList())
                                        {
                                            queryNamesValues += name;
                                        }
                                        queryNamesValues = queryNamesValues.Remove(queryNamesValues.Length - 1);
                                        resultQuery.Append(@"Update " + UserFriendlyName + ".dbo.RealTimeData Set " + queryNamesValues + ",TimeStamp = '" + GetItemTime(first.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                                    }

                                    if (bHistoricalTable && bHistoricalExcelFriendly)
                                    {
                                        if (!bRealTimeTable)
                                        { }
                                        string csvValues = "";
                                        foreach (string value in csvHistoricalValues.Values.ToList())
                                            csvValues += value;
                                        csvValues = csvValues.Remove(csvValues.Length - 1);
                                        string csvNames = "";
                                        foreach (string name in csvHistoricalNames.Values.ToList())
                                            csvNames += name;
                                        csvNames = csvNames.Remove(csvNames.Length - 1);

                                        insertQuery.Append("Insert INTO " + UserFriendlyName + ".dbo." + TableName + " (" + csvNames + ", TimeStamp) Values(" + csvValues + @", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + @"'); ");

                                    }
                                    sQuery = "";
                                    if (bAliasTable)
                                    {
                                        string cT = "";
                                        foreach (string Prop in updateQuery.Values) cT += Prop;
                                        string csvClause = "";
                                        string csvClause2 = "";
                                        string csvClause3 = "";
                                        string csvClause4 = "";
                                        foreach (string cs in csvQuery.Values)
                                            csvClause = csvClause + cs + " ";
                                        foreach (string cs2 in csvQuery2.Values)
                                            csvClause2 = csvClause2 + cs2 + " ";
                                        foreach (string cs3 in csvQuery3.Values)
                                            csvClause3 = csvClause3 + cs3 + " ";
                                        foreach (string cs4 in csvQuery4.Values)
                                            csvClause4 = csvClause4 + cs4 + ",";
                                        csvClause4 = csvClause4.Remove(csvClause4.Length - 1, 1);
                                        sQuery = @"UPDATE " + UserFriendlyName + @".dbo.Items SET Value = CASE" + csvClause + @"
                                               ELSE ID
                                               END
                                , Quality = CASE" + csvClause2 + @"
                                               ELSE ID
                                               END
                                , TimeStamp = CASE" + csvClause3 + @"
                                               ELSE ID
                                               END
                                               WHERE ID IN(" + csvClause4 + ");";
                                    }
                                    if (bHistoricalTable)
                                    {
                                        insertQuery = insertQuery.Remove(insertQuery.Length - 1, 1);
                                        insertQuery.Append(";");
                                    }
                                    resultQuery.Append(sQuery + insertQuery.ToString());

                                    if (resultQuery.ToString() != "")
                                    {
                                        lock (oWriteLock)
                                        {
                                            _CurrentSQLConnection = this._SQLConnection;
                                            _bWaitingForResponse = true;
                                            _CurrentQuery = resultQuery.ToString();
                                            while (_CurrentQuery != "")
                                                Thread.Sleep(100);
                                            Debugging.LogTrace.WriteInfo("21041213 - affected rows " + this._iAffectedRows.ToString() + Environment.NewLine + Environment.NewLine + resultQuery.ToString());
                                            if (this._iAffectedRows == -1)
                                            {
                                                _bWaitingForResponse = false;
                                                ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.Bad);
                                                return ItemValues;
                                            }
                                            _bWaitingForResponse = false;
                                        }
                                    }
                                    foreach (ItemContainer wic in WrittenItems)
                                    {
                                        wic.Item.Properties.SetQuality(192);
                                        wic.Item.Properties.ResultID = ResultIDs.S_OK;
                                    }
                                    WrittenItems.Clear();
                                    updateQuery.Clear();
                                    csvQuery.Clear();
                                    csvQuery2.Clear();
                                    csvQuery3.Clear();
                                    csvQuery4.Clear();
                                    insertQuery = new StringBuilder();
                                    realTimeQuery = new StringBuilder();
                                    resultQuery = new StringBuilder();
                                    if (bHistoricalTable && !bHistoricalExcelFriendly)
                                        insertQuery.Append("; Insert INTO " + first.Item.Server.UserFriendlyName + ".dbo." + TableName + " (ID, Value, Quality, TimeStamp) Values ");
                                }
                                counter++;
                            }
                        }
                    }
                    if (WrittenItems.Count() > 0)
                    {
                        if (bRealTimeTable)
                        {
                            string queryNamesValues = "";
                            foreach (string name in csvHistoricalNamesValues.Values.ToList().ToList())
                            {
                                queryNamesValues += name;
                            }
                            queryNamesValues = queryNamesValues.Remove(queryNamesValues.Length - 1);
                            realTimeQuery.Append(@"Update " + UserFriendlyName + ".dbo.RealTimeData Set " + queryNamesValues + ",TimeStamp = '" + GetItemTime(first.SourceTimeStamp, ItemLocalChoice, ItemTimeChoice) + "'; ");
                        }

                        if (bHistoricalTable && bHistoricalExcelFriendly)
                        {
                            if (!bRealTimeTable)
                            { }
                            string csvValues = "";
                            foreach (string value in csvHistoricalValues.Values.ToList())
                                csvValues += value;
                            string csvNames = "";
                            foreach (string name in csvHistoricalNames.Values.ToList())
                                csvNames += name;
                            if (bReplaceNullValues)
                            {
                                foreach (EItem ei in this.Items.Values)
                                {
                                    if (!csvHistoricalValues.ContainsKey(ei.Alias))
                                    {
                                        string s = GetValueAsString(ei.Properties.Value, false);
                                        Debugging.LogTrace.WriteError("22040502 - " + s);
                                        csvValues += s + ",";
                                        csvNames += "[" + ei.Alias + @"],";
                                    }
                                }
                            }

                            csvValues = csvValues.Remove(csvValues.Length - 1);
                            csvNames = csvNames.Remove(csvNames.Length - 1);
                            insertQuery.Append("Insert INTO " + UserFriendlyName + ".dbo." + TableName + " (" + csvNames + ", TimeStamp) Values(" + csvValues + @", '" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + @"'); ");

                        }
                        sQuery = "";
                        if (bAliasTable)
                        {
                            string cT = "";
                            foreach (string Prop in updateQuery.Values) cT += Prop;
                            string csvClause = "";
                            string csvClause2 = "";
                            string csvClause3 = "";
                            string csvClause4 = "";
                            foreach (string cs in csvQuery.Values)
                                csvClause = csvClause + cs + " ";
                            foreach (string cs2 in csvQuery2.Values)
                                csvClause2 = csvClause2 + cs2 + " ";
                            foreach (string cs3 in csvQuery3.Values)
                                csvClause3 = csvClause3 + cs3 + " ";
                            foreach (string cs4 in csvQuery4.Values)
                                csvClause4 = csvClause4 + cs4 + ",";
                            csvClause4 = csvClause4.Remove(csvClause4.Length - 1, 1);
                            sQuery = @"UPDATE " + UserFriendlyName + @".dbo.Items SET Value = CASE" + csvClause + @"
                                               ELSE ID
                                               END
                                , Quality = CASE" + csvClause2 + @"
                                               ELSE ID
                                               END
                                , TimeStamp = CASE" + csvClause3 + @"
                                               ELSE ID
                                               END
                                               WHERE ID IN(" + csvClause4 + ");";
                        }
                        if (bHistoricalTable)
                        {
                            insertQuery = insertQuery.Remove(insertQuery.Length - 1, 1);
                            insertQuery.Append(";");
                        }
                        resultQuery.Append(sQuery + insertQuery.ToString());

                        if (resultQuery.ToString() != "")
                        {
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = this._SQLConnection;
                                _bWaitingForResponse = true;
                                _CurrentQuery = resultQuery.ToString();
                                while (_CurrentQuery != "")
                                    Thread.Sleep(100);
                                if (this._iAffectedRows == -1)
                                {
                                    _bWaitingForResponse = false;
                                    ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.Bad);
                                    return ItemValues;
                                }
                                _bWaitingForResponse = false;
                            }
                        }
                        foreach (ItemContainer ic in WrittenItems)
                        {
                            ic.Item.Properties.SetQuality(192);
                            ic.Item.Properties.ResultID = ResultIDs.S_OK;
                        }
                        WrittenItems.Clear();
                    }

                    try
                    {
                        if (bRealTimeTable)
                        {
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = this._SQLConnection;
                                _bWaitingForResponse = true;
                                _CurrentQuery = realTimeQuery.ToString();
                                while (_CurrentQuery != "")
                                    Thread.Sleep(100);
                            }
                            _bWaitingForResponse = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugging.LogTrace.WriteError("21081216 - There was an exception writeitems. Exception: " + ex.Message + realTimeQuery.ToString());
                        throw ex;
                    }
                }
                else
                    ItemValues.ForEach(iv => iv.Item.Properties.ResultID = ResultIDs.Item.E_FAIL);
            }
            catch (Exception k)
            {
                if (con.State == System.Data.ConnectionState.Open)
                {
                    Debugging.LogTrace.WriteError("21081217 - There was an exception writeitems. Exception: " + k.Message);
                    ItemValues.ForEach(iv => iv.StatusCode = StatusCodes.Bad);
                }
                else
                {
                    Debugging.LogTrace.WriteError("21081218 - There was an exception writeitems. Exception: " + k.Message);
                    foreach (ItemContainer ic in ItemValues)
                    {
                        ic.Item.Properties.SetQuality((uint)Opc.Da.Quality.Bad.QualityBits);
                        ic.Item.Properties.ResultID = ResultIDs.Item.E_FAIL;
                    }

                    if (State == ServerState.Asynchronous)
                    {
                        if (con.State != System.Data.ConnectionState.Open)
                        {
                            if (State != ServerState.Reconnecting)
                                State = ServerState.Reconnecting;
                        }
                    }
                }
                Debugging.LogTrace.WriteError("17050310 - There was a problem trying to write to SQL. Exception: " + k.ToString() + Environment.NewLine + Environment.NewLine + resultQuery.ToString());

                if (k is NullReferenceException)
                {
                    Debugging.LogTrace.WriteError("21063001 - The exception was a NullReferenceException. Checking the Properties:");
                    if (con == null)
                        Debugging.LogTrace.WriteError("DBConnection is null");
                    else
                        Debugging.LogTrace.WriteError("DBConnection is " + con.ToString());
                    if (con.ConnectionString == null)
                        Debugging.LogTrace.WriteError("ConnectionString is null");
                    else
                        Debugging.LogTrace.WriteError("ConnectionString is set");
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
                    if (con.WorkstationId == null)
                        Debugging.LogTrace.WriteError("WorkstationId is null");
                    else
                        Debugging.LogTrace.WriteError("WorkstationId is " + con.WorkstationId.ToString());
                    Debugging.LogTrace.WriteError("SQL State = " + con.State.ToString());
                    if (State != ServerState.Reconnecting)
                    {
                        Debugging.LogTrace.WriteError("Setting SQL to reconnect.");
                        State = ServerState.Reconnecting;
                    }

                }
            }

            return ItemValues;
        }
    }
}
