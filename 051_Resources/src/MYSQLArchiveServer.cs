/*
 * Builds and runs the MySQL statements behind an archive server. It creates the database and its
 * tables (alias items, real-time values, historical values, servers, store-and-forward and a table
 * of example queries), registers item aliases, drops tables and databases, and browses stored
 * aliases into items. Nearly every statement goes through one handoff: under oWriteLock a method
 * sets _CurrentSQLConnection and _CurrentQuery, sleeps in 100 ms steps until _CurrentQuery is
 * empty again, and then reads _iAffectedRows or, when _bReadQuery was set, the rows in
 * _CurrentRead. _bWaitingForResponse is raised around each handoff. ExecuteReader instead runs a
 * command directly on the connection it is given. Most methods log failures rather than throw
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using static CommonInterfaces.Interfaces;
using MySqlConnector;
using Resources.Extensions;
using Resources.InterProcess;

using Debugging;
namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IBufferedWrite, IForward, IXmlSerializable
    {
        #region Add Row To Alias Table

        /// <summary>
        /// this is to add rows to the aliases table so we can find items in a many to one or one to many server 
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sServerAlias"></param>
        public void AddRowToAliasTable(EItem item, string sServerAlias)
        {

            // This outer catch only sees failures raised before the inner try, for example when
            // _SQLConnection itself is null. Failures inside the inner try are logged by the inner
            // catch.
            try
            {
                // Without an open connection the item gets no row and its Alias is left exactly as
                // it was.
                if (_SQLConnection.State != ConnectionState.Open)
                {
                    return;
                }

                try
                {
                    string newAliasName = "";
                    bool bNew = true;

                    //create a new name for this item as the name is not unique, and a new name to the itemname column
                    if (item.Alias == null)
                    {
                        // Gives the item a base name for the insert below. Every retry suffix is
                        // built from this value, so it must be set before the loop.
                        item.Alias = item.UserFriendlyName;
                    }
                    #region sql

                    try
                    {
                        LogTrace.WriteInfo("userfriendlyname: " + UserFriendlyName);
                        LogTrace.WriteInfo("item.BrowsePath: " + item.BrowsePath);
                        LogTrace.WriteInfo("item.Server.Alias: " + sServerAlias);
                        // The lookup matches on Path and Server ID rather than on ID. The same
                        // browse path registered under two server aliases therefore has two
                        // separate rows. Both values are passed through EscapeSqlValue, and
                        // UserFriendlyName is used as the database prefix of the Items table.
                        string sQuery =
                            "SELECT ID, Name, Path, `Server ID` FROM " + UserFriendlyName + ".Items WHERE Path='" + EscapeSqlValue(item.BrowsePath) + "' and `Server ID`='" + EscapeSqlValue(sServerAlias) + "'";
                        LogTrace.WriteInfo("17050304 - Sending a query to SQL. " + sQuery);
                        LogTrace.WriteInfo("sQuery: " + sQuery);
                        var sID = "";
                        var sItemName = "";
                        var sItemPath = "";
                        var sServerAliasRow = "";

                        List<List<string>> resultList = new List<List<string>>();

                        // The lock serialises this handoff with every other query the class
                        // issues. _bReadQuery asks for the result rows in _CurrentRead rather than
                        // only an affected-row count.
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bReadQuery = true;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                            // ToList makes a fresh list from _CurrentRead while the lock is still
                            // held, so the rows are taken before any later query can be issued.
                            resultList = _CurrentRead.ToList();

                            // Only the first row is used. Its columns arrive in SELECT order (ID,
                            // Name, Path, Server ID) and are trimmed. With no rows, all four
                            // strings stay empty.
                            foreach (var assetAttributes in resultList)
                            {
                                sID = assetAttributes[0].Trim();
                                sItemName = assetAttributes[1].Trim();
                                sItemPath = assetAttributes[2].Trim();
                                sServerAliasRow = assetAttributes[3].Trim();
                                break;
                            }

                            _bWaitingForResponse = false;
                        }

                        // The row is compared against the inputs again, so an empty result falls
                        // through to the insert. When a row is found, its stored ID becomes the
                        // item's Alias and nothing is written.
                        if (sItemPath == item.BrowsePath && sServerAliasRow == sServerAlias)
                        {
                            LogTrace.WriteInfo("The item trying to be added to the alias table was already there. Item: " + item.BrowsePath);
                            newAliasName = sID;
                            item.Alias = sID;
                            return;
                        }
                        LogTrace.WriteInfo("21081302 - The item was not found in the sql database.");
                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("21072603 - There was an exception trying to read the servers table. Exception: " + e.Message);
                        // Rethrown so the enclosing catch logs it a second time and the insert
                        // below is skipped entirely.
                        throw e;
                    }
                    bool bIsBeingWritten = true;
                    // x counts attempts. The first retry appends " 2", the next " 3", and so on.
                    int x = 1;
                    if (item.UserFriendlyName == null) LogTrace.WriteError("the item userfriendly name is null");
                    // The first attempt uses the alias unchanged, for example "Pump". If that
                    // insert affects no row, the next attempt is "Pump 2".
                    newAliasName = item.Alias;
                    while (bIsBeingWritten)
                    {
                        // create the write query
                        var sCreateQuery = "";
                        // The insert stores the candidate alias as ID, plus the original name,
                        // browse path, server alias and data type name. Value, Quality and
                        // TimeStamp get a single space as placeholders. If Properties or DataType
                        // is null, the exception is caught below and the method returns without
                        // writing.
                        try
                        {
                            // insert the data

                            sCreateQuery = "Insert INTO Items (ID, Name, Path, `Server ID`, Value, Quality, TimeStamp, DataType) Values('" + EscapeSqlValue(newAliasName) + "','" + EscapeSqlValue(item.GetOriginalName) + "','" + EscapeSqlValue(item.BrowsePath) + "','" + EscapeSqlValue(sServerAlias) + "',' ',' ',' ','" + EscapeSqlValue(item.Properties.DataType.ToString()) + "') ";

                        }
                        catch (Exception e)
                        {
                            LogTrace.WriteError("21072112 - There was a problem trying to create the query to send to SQL. Exception: " + e.Message);
                            return;
                        }


                        #region write data

                        // Each attempt is a separate handoff. The outcome is judged only by
                        // _iAffectedRows, read while the lock is still held.
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sCreateQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                            // A positive count means the row was stored and the loop ends. Zero is
                            // treated as the candidate name being taken, and another name is
                            // tried.
                            if (_iAffectedRows > 0)
                            {
                                _bWaitingForResponse = false;
                                bIsBeingWritten = false;
                            }
                            else
                            {
                                _bWaitingForResponse = false;
                                // On a lost connection the retry loop ends by returning, and
                                // item.Alias keeps its previous value.
                                if (_bLostQueryConnection)
                                {
                                    return;
                                }
                                x++;
                                bNew = true;
                                // The suffix is always appended to item.Alias, not to the last
                                // candidate. Names therefore go "Pump 2", "Pump 3" rather than
                                // "Pump 2 3".
                                newAliasName = item.Alias + " " + x.ToString();
                                LogTrace.WriteError("21072713 - Changing the alias as there were no rows affected by the query: " + sCreateQuery);
                            }
                        }

                        #endregion
                    }

                    #endregion
                    // set the alias so that in the write method the correct one is being used
                    if (bNew)
                    {
                        // bNew is set true at the start and on every retry and is never cleared.
                        // Every path that reaches here therefore stores the accepted candidate as
                        // the item's alias, which later writes use.
                        item.Alias = newAliasName;
                    }
                }
                catch (Exception e)
                {
                    // This catches the rethrown lookup exception as well as any failure in the
                    // insert loop. The item keeps whatever alias it had at that moment.
                    LogTrace.WriteError("21081205 - There was an exception in addrowtoaliastable. Exception: " + e.Message);
                }

            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081206 - There was an exception in addrowtoaliastable. Exception: " + e.Message);

            }
        }

        /// <summary>
        /// Escapes a value so that it can be placed inside a quoted SQL string literal.
        /// </summary>
        private static string EscapeSqlValue(string sValue)
        {
            // Backslashes are doubled and single quotes are doubled, so it's\ok becomes it''s\\ok.
            // A null input returns null, and string concatenation then renders it as nothing.
            return sValue == null ? null : sValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Escapes a name so that it can be placed inside a backtick quoted SQL identifier.
        /// </summary>
        private static string EscapeSqlIdentifier(string sName)
        {
            // Only backticks are doubled, for example a`b becomes a``b. Callers add the
            // surrounding backticks themselves.
            return sName == null ? null : sName.Replace("`", "``");
        }
        #endregion

        #region Create Items Table
        /// <summary>
        /// Create the archive items table.
        /// </summary>
        /// <param name="_items">The items whose columns are used by the excel friendly historian table.</param>
        /// <param name="valuecolumnsize">The size of the value columns.</param>
        public void CreateTable(List<EItem> _items, int valuecolumnsize)
        {
            // This outer catch covers the connection-state check, for example when _SQLConnection
            // is null.
            try
            {
                if (_SQLConnection.State != ConnectionState.Open)
                {
                    return;
                }

                // sTempTableName holds the name used for the existence checks. TableName ends up
                // holding the backtick-quoted form used in CREATE TABLE.
                var sTempTableName = TableName;

                try
                {
                    // The name is first checked as stored. Only if it is not found is it
                    // normalised and checked again, so a table that exists under either form is
                    // not recreated.
                    if (CheckIfTableExists(sTempTableName) == false)
                    {
                        // A bare name is wrapped in backticks, so Historical Data becomes
                        // `Historical Data` and the TableName property itself changes. For an
                        // already quoted name, the first and last characters are stripped for the
                        // second check. An empty TableName throws at the index and the error is
                        // logged.
                        if (TableName[0] != '`')
                            TableName = "`" + sTempTableName + "`";
                        else
                        {
                            sTempTableName = sTempTableName.Remove(0, 1);
                            sTempTableName = sTempTableName.Remove(sTempTableName.Length - 1, 1);
                        }

                        if (CheckIfTableExists(sTempTableName) == false)
                        {
                            string sQuery = "";

                            #region Append StringBuilder

                            // Alarm-and-event sources get a fixed six-column layout. Only the
                            // Message column is sized by valuecolumnsize; the other five are
                            // varchar(100).
                            if (bAESource)
                            {
                                sQuery = "use " + UserFriendlyName + ";\r\n                            create table\t" + TableName + "\r\n                            (\r\n                                `Event Time`  varchar(100) NOT NULL,\r\n                                `Severity`  varchar(100) NOT NULL,\r\n                                `Source`  varchar(100) NOT NULL,\r\n                                `Condition`  varchar(100) NOT NULL,\r\n                                `Message`  varchar(" + valuecolumnsize.ToString() + ") NOT NULL,\r\n                                `Ack Req`  varchar(100) NOT NULL\r\n                            )";
                            }
                            else
                            {
                                // There are two historical layouts. The narrow one stores one row
                                // per value (ID, Value, Quality, TimeStamp). The Excel-friendly
                                // one stores one column per item plus a TimeStamp.
                                if (bHistoricalTable)
                                {
                                    if (!bHistoricalExcelFriendly)
                                    {
                                        sQuery = "use " + UserFriendlyName + ";\r\n                            create table\t" + TableName + "\r\n                            (\r\n                                ID varchar(100) NOT NULL,\r\n                                Value  varchar(" + valuecolumnsize.ToString() + ") NOT NULL,\r\n                                Quality  varchar(100) NOT NULL,\r\n                                TimeStamp datetime NOT NULL\r\n\r\n                            )";
                                    }
                                    else
                                    {
                                        // With no items the wide layout has no columns, so the
                                        // method returns before creating anything, including the
                                        // useful-queries table.
                                        if (_items != null && _items.Count > 0)
                                        {
                                            string s = "";
                                            // Each column's SQL type comes from the lower-cased
                                            // .NET type name of the item. For example, an Int32
                                            // item aliased Flow gives `Flow` INT NULL. Single,
                                            // Byte, SByte and unmatched types become
                                            // varchar(valuecolumnsize). Every column ends with a
                                            // comma so TimeStamp can follow.
                                            foreach (var sItem in _items)
                                            {
                                                // The alias is escaped for use inside backticks, so
                                                // an alias containing a backtick still yields one
                                                // column name.
                                                var sColumn = EscapeSqlIdentifier(sItem.Alias);
                                                switch (sItem.Properties.DataType.Name.ToLower())
                                                {
                                                    case "datetime":
                                                        s = s + "`" + sColumn + "` DATETIME NULL,";
                                                        break;
                                                    case "byte":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "sbyte":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "int32":
                                                        s = s + "`" + sColumn + "` INT NULL,";
                                                        break;
                                                    case "uint32":
                                                        s = s + "`" + sColumn + "` INT NULL,";
                                                        break;
                                                    case "int16":
                                                        s = s + "`" + sColumn + "` INT NULL,";
                                                        break;
                                                    case "uint16":
                                                        s = s + "`" + sColumn + "` INT NULL,";
                                                        break;
                                                    case "int64":
                                                        s = s + "`" + sColumn + "` BIGINT NULL,";
                                                        break;
                                                    case "uint64":
                                                        s = s + "`" + sColumn + "` BIGINT UNSIGNED NULL,";
                                                        break;
                                                    case "single":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "double":
                                                        s = s + "`" + sColumn + "` FLOAT(38) NULL,";
                                                        break;
                                                    case "char":
                                                        s = s + "`" + sColumn + "` CHAR(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "boolean":
                                                        s = s + "`" + sColumn + "` BIT NULL,";
                                                        break;
                                                    case "object":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "eventnotification":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "string":
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                    case "decimal":
                                                        s = s + "`" + sColumn + "` DECIMAL(38) NULL,";
                                                        break;
                                                    default:
                                                        s = s + "`" + sColumn + "` varchar(" + valuecolumnsize.ToString() + ") NULL,";
                                                        break;
                                                }
                                            }

                                            // Item columns come first and the non-null TimeStamp
                                            // column last, for example (`Flow` INT NULL,TimeStamp
                                            // datetime NOT NULL).
                                            sQuery = "use " + UserFriendlyName + ";\r\n                            create table\t" + TableName + "(" + s + "TimeStamp datetime NOT NULL)";
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                // This runs before this table's own CREATE statement, for every
                                // non-AE path that reaches this point.
                                CreateUsefulQueriesTable();
                            }
                            #endregion

                            // Same handoff as the other methods. The affected-row count is not
                            // checked here, so the outcome of the CREATE is not reported.
                            lock (oWriteLock)
                            {
                                _CurrentSQLConnection = _SQLConnection;
                                _bWaitingForResponse = true;
                                _CurrentQuery = sQuery;
                                while (_CurrentQuery != "") Thread.Sleep(100);

                            }
                            _bWaitingForResponse = false;

                        }



                    }
                }
                catch (Exception e)
                {

                    // The message names CreateTable, so it tells the log reader which method
                    // failed.
                    LogTrace.WriteError("Caught an exception in the CreateTable(). Exception: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the CreateTable(). Exception: " + e.ToString());
            }
        }
        #endregion
        #region Create RealTime Table
        /// <summary>
        /// Rebuilds RealTimeData from scratch. Any existing table is dropped, a table with one
        /// column per item plus TimeStamp is created, and then a single starting row is inserted:
        /// '0' for decimal items, '' for every other item, and the current time as the timestamp.
        /// </summary>
        public void CreateRealTimeTable(EItem item, List<EItem> _items, string sGroupName, int iValColSize)
        {
            try
            {
                // This early return also skips the drop, so an existing RealTimeData table is left
                // unchanged while disconnected.
                if (_SQLConnection.State != ConnectionState.Open)
                {
                    return;
                }

                // The table name is fixed, so every call replaces the same table whatever group
                // name is passed.
                var tableName = "RealTimeData";

                try
                {
                    // The table is dropped so its columns match the current _items. A drop that
                    // did not take effect is logged, and creation is still attempted.
                    if (CheckIfTableExists(tableName))
                    {
                        DeleteTable(tableName);
                        if (CheckIfTableExists(tableName)) LogTrace.WriteError("21031801 - There was a problem trying to delete the table: " + tableName);
                    }

                    // Trim is applied only for this test. The fixed name has no backticks, so it
                    // is always wrapped here.
                    if (tableName.Trim()[0] != '`')
                        tableName = "`" + tableName + "`";
                    string sQuery = "";
                    // An AESource item turns bAESource on for this server object, not just for
                    // this call, and the flag is never cleared in this method. It therefore also
                    // steers later CreateTable calls.
                    if (item != null)
                        if (item is AESource)
                            bAESource = true;
                    if (bAESource)
                    {
                    }

                    else
                    {
                        if (_items != null)
                        {
                            string s = "";
                            foreach (var sItem in _items)
                            {
                                // This type mapping differs from CreateTable: Single and Double
                                // both become FLOAT(38), and "bool" is accepted alongside
                                // "boolean". Aliases are placed between backticks as they are.
                                switch (sItem.Properties.DataType.Name.ToLower())
                                {
                                    case "datetime":
                                        s = s + "`" + sItem.Alias + "` DATETIME NULL,";
                                        break;
                                    case "byte":
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "sbyte":
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "int32":
                                        s = s + "`" + sItem.Alias + "` INT NULL,";
                                        break;
                                    case "uint32":
                                        s = s + "`" + sItem.Alias + "` INT NULL,";
                                        break;
                                    case "int16":
                                        s = s + "`" + sItem.Alias + "` INT NULL,";
                                        break;
                                    case "uint16":
                                        s = s + "`" + sItem.Alias + "` INT NULL,";
                                        break;
                                    case "int64":
                                        s = s + "`" + sItem.Alias + "` BIGINT NULL,";
                                        break;
                                    case "uint64":
                                        s = s + "`" + sItem.Alias + "` BIGINT UNSIGNED NULL,";
                                        break;
                                    case "single":
                                    case "double":
                                        s = s + "`" + sItem.Alias + "` FLOAT(38) NULL,";
                                        break;
                                    case "char":
                                        s = s + "`" + sItem.Alias + "` CHAR(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "boolean":
                                    case "bool":
                                        s = s + "`" + sItem.Alias + "` BIT NULL,";
                                        break;
                                    case "object":
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "eventnotification":
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "string":
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                    case "decimal":
                                        s = s + "`" + sItem.Alias + "` DECIMAL(38) NULL,";
                                        break;
                                    default:
                                        s = s + "`" + sItem.Alias + "` varchar(" + iValColSize.ToString() + ") NULL,";
                                        break;
                                }
                            }

                            // The resulting column layout is the same shape as the Excel-friendly
                            // historical table: item columns, then TimeStamp datetime NOT NULL.
                            sQuery = "use " + UserFriendlyName + ";\r\n                            create table\t" + tableName + "(" + s + "TimeStamp datetime NOT NULL)";
                        }


                    }

                    // The CREATE statement is handed off under the lock. Its result is not
                    // inspected before the seed row is written.
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sQuery;
                        while (_CurrentQuery != "") Thread.Sleep(100);

                    }
                    _bWaitingForResponse = false;

                    // The seed row lists columns in the same order as _items. For items Flow
                    // (Decimal) and Name (String) it builds (`Flow`,`Name`,TimeStamp) with values
                    // ('0','','<time>').
                    if (_items != null)
                    {
                        // now put in all the items
                        string iQuery = "";
                        string sQueryCols = "";
                        string sQueryVals = "";
                        foreach (var sItem in _items)
                        {
                            sQueryCols = sQueryCols + "`" + sItem.Alias + "`,";
                            if (sItem.Properties.DataType == typeof(decimal))
                                sQueryVals += "'0',";
                            else
                                sQueryVals += "'',";

                        }
                        // These two calls strip the trailing commas. An empty _items list leaves
                        // both strings empty, so Remove throws and the catch below logs it.
                        sQueryCols = sQueryCols.Remove(sQueryCols.Length - 1);
                        sQueryVals = sQueryVals.Remove(sQueryVals.Length - 1);
                        sQueryCols += ",TimeStamp";
                        // The timestamp text comes from GetItemTime using ItemLocalChoice and
                        // ItemTimeChoice, which SetUpTableOptions sets.
                        sQueryVals = sQueryVals + ",'" + GetItemTime(DateTime.Now, ItemLocalChoice, ItemTimeChoice) + "'";
                        // The database-qualified name is used, so the insert does not depend on
                        // the connection's current database.
                        iQuery = iQuery + "Insert INTO " + UserFriendlyName + "." + tableName + " (" + sQueryCols + ") Values(" + sQueryVals + "); ";
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = iQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                        }
                        _bWaitingForResponse = false;
                    }
                }
                catch (Exception e)
                {

                    // The message names CreateSetUpTable even though the failure comes from
                    // CreateRealTimeTable.
                    LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the CreateRealTimeTable(). Exception: " + e.ToString());
            }
        }

        #endregion
        #region Create Useful Queries Table

        /// <summary>
        /// Creates UsefulQueries once, with two varchar(1000) columns, and fills it with three
        /// example statements. If the table already exists, nothing is created or inserted.
        /// </summary>
        public void CreateUsefulQueriesTable()
        {

            try
            {
                var tableName = "UsefulQueries";

                try
                {
                    if (CheckIfTableExists(tableName) == false)
                    {
                        // The USE prefix points the connection at this server's database. The
                        // INSERT statements that follow rely on that, because they name the table
                        // without a database prefix.
                        string sQuery = "use " + UserFriendlyName + "; create table " + tableName + "(Description  varchar(1000) NOT NULL,Query  varchar(1000) NOT NULL)";

                        // Each of the four statements runs in its own lock, so another thread's
                        // query can run between them.
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                        }
                        _bWaitingForResponse = false;

                        // The stored text is data and is never executed here. Doubled single
                        // quotes store as single quotes inside the value, and the bracketed names
                        // are only text.
                        sQuery = "Insert INTO " + tableName + " (Description, Query) Values(\r\n    'Show all available values, qualities, and timestamps for a specific item'\r\n    ,'/****** Show all available values, qualities, and timestamps for a specific item  ******/\r\n        SELECT [Items].Name, [HistoricalData].Value, [HistoricalData].Quality, [HistoricalData].TimeStamp\r\n        FROM [Items]\r\n        INNER JOIN [HistoricalData]\r\n        ON [Items].ID = [HistoricalData].ID\r\n        WHERE [Items].Name = ''NameOfSpecificItemGoesHere''\r\n    ORDER BY [HistoricalData].TimeStamp desc');";
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                        }
                        _bWaitingForResponse = false;

                        // This second example row describes clearing all rows of a table while
                        // keeping the table itself.
                        sQuery = "Insert INTO " + tableName + " (Description, Query) Values(\r\n    'Delete all data from a table without deleting the table itself'\r\n    ,'/****** Delete all data (rows) from a table without deleting the table itself (BE CAREFUL!!!) ******/\r\n        DELETE FROM [HistoricalData]');";
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                        }
                        _bWaitingForResponse = false;

                        // This third example row describes deleting one item's rows; ''0001''
                        // stores as a quoted sample item name.
                        sQuery = "Insert INTO " + tableName + " (Description, Query) Values(\r\n    'Delete all data associated with a specific item from HistoryData table'\r\n    ,'/****** Delete all data associated with a specific item from HistoryData table (BE CAREFUL!!!) ******/\r\n        DELETE FROM [HistoricalData] WHERE [HistoricalData].Name = ''0001''');";
                        lock (oWriteLock)
                        {
                            _CurrentSQLConnection = _SQLConnection;
                            _bWaitingForResponse = true;
                            _CurrentQuery = sQuery;
                            while (_CurrentQuery != "") Thread.Sleep(100);

                        }
                        _bWaitingForResponse = false;
                    }


                }
                catch (Exception e)
                {

                    // The inner and outer handlers log the same message; the outer one covers
                    // failures outside the table-exists block.
                    LogTrace.WriteError("Caught an exception in the CreateUsefulQueries(). Exception: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the CreateUsefulQueries(). Exception: " + e.ToString());
            }
        }


        #endregion

        #region Delete Table

        /// <summary>
        /// The table name is inserted unchanged, so callers must quote it if needed; "RealTimeData"
        /// gives DROP TABLE RealTimeData;. No result is checked here. CreateRealTimeTable confirms
        /// the drop afterwards with CheckIfTableExists.
        /// </summary>
        public void DeleteTable(string sTableName)
        {
            // Failures are logged, not thrown, so callers learn nothing about the outcome from
            // this method.
            try
            {
                string sQuery = "DROP TABLE " + sTableName + ";";
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);

                }
                _bWaitingForResponse = false;

            }
            catch (Exception e)
            {
                LogTrace.WriteError("Caught an exception in the DeleteTable(). Exception: " + e.ToString());
            }
        }
        #endregion



        #region Create Store and Forward Table

        /// <summary>
        /// Creates a one-column table keyed by MessageID and, only when the table was newly
        /// created, seeds it with a row whose MessageID is 0.
        /// </summary>
        public void CreateStoreAndForwardTable(string newTableName)
        {
            if (_SQLConnection.State != ConnectionState.Open)
            {
                return;
            }

            try
            {
                // An existing table is left as it is, and no seed row is added.
                if (CheckIfTableExists(newTableName) == false)
                {
                    var sSetupQuery = "";



                    // MessageID is the primary key, so each message ID can occupy only one row.
                    sSetupQuery = "use " + UserFriendlyName + ";\r\n                        create table " + newTableName + "\r\n                        (\r\n                            MessageID varchar(100) NOT NULL primary key\r\n                        )";
                    // create a query and get out
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sSetupQuery;
                        while (_CurrentQuery != "") Thread.Sleep(100);

                    }
                    _bWaitingForResponse = false;

                    //create a temporary row
                    var sTempQuery = "Insert INTO " + UserFriendlyName + ".StoreAndForward (MessageID) Values(0);";
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sTempQuery;
                        while (_CurrentQuery != "") Thread.Sleep(100);

                    }
                }
            }
            catch (Exception e)
            {

                LogTrace.WriteError("Caught an exception in the CreateStoreAndForwardTable(). Exception: " + e.ToString());
            }
        }
        #endregion

        #region Create Servers Table
        /// <summary>
        /// Creates an Servers Table.
        /// </summary>
        public void CreateServersTable(string newTableName)
        {
            // Servers table setup is skipped entirely while the connection is not open.
            if (_SQLConnection.State != ConnectionState.Open)
            {
                return;
            }

            try
            {
                if (CheckIfTableExists(newTableName) == false)
                {
                    var sSetupQuery = "";



                    // ServerID is the primary key, so each server ID can have only one row.
                    // Separator is quoted with backticks.
                    sSetupQuery = "use " + UserFriendlyName + ";\r\n                        create table " + newTableName + "\r\n                        (\r\n                            ServerID varchar(200) NOT NULL primary key,\r\n                            Computer varchar(50) NOT NULL,\r\n                            ProgID varchar(200) NOT NULL,\r\n                            GUID varchar(200) NOT NULL,\r\n                            Description varchar(200) NOT NULL,\r\n                            `Separator` varchar(50) NOT NULL\r\n                        )";
                    //create a query and get out
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sSetupQuery;
                        while (_CurrentQuery != "") Thread.Sleep(100);

                    }
                    _bWaitingForResponse = false;

                }
            }
            catch (Exception e)
            {

                LogTrace.WriteError("Caught an exception in the CreateServersTable(). Exception: " + e.ToString());
            }
        }
        #endregion

        #region Create Alias Table
        /// <summary>
        /// Creates an Alias Table.
        /// </summary>
        public void CreateAliasTable(string newTableName, int iValColSize)
        {
            // Alias table setup is skipped entirely while the connection is not open.
            if (_SQLConnection.State != ConnectionState.Open)
            {
                return;
            }

            try
            {
                if (CheckIfTableExists(newTableName) == false)
                {
                    var sSetupQuery = "";



                    // ID is the primary key, so a second row with the same ID is not stored.
                    // AddRowToAliasTable treats zero affected rows as a taken name and retries
                    // with a suffix. Server ID contains a space and needs backticks. Value is
                    // sized by iValColSize, and every column except ID is nullable.
                    sSetupQuery = "use " + UserFriendlyName + ";\r\n                        create table " + newTableName + "\r\n                        (\r\n                            ID varchar(200) NOT NULL primary key,\r\n                            `Server ID`  varchar(200) NULL,\r\n                            Path varchar(200) NULL,\r\n                            Name varchar(200) NULL,\r\n                            Value  varchar(" + iValColSize.ToString() + ") NULL,\r\n                            Quality  varchar(100) NULL,\r\n                            TimeStamp datetime NULL,\r\n                            DataType varchar(100) NULL\r\n                        )";
                    //create a query and get out
                    lock (oWriteLock)
                    {
                        _CurrentSQLConnection = _SQLConnection;
                        _bWaitingForResponse = true;
                        _CurrentQuery = sSetupQuery;
                        while (_CurrentQuery != "") Thread.Sleep(100);

                    }
                    _bWaitingForResponse = false;


                }
            }
            catch (Exception e)
            {

                LogTrace.WriteError("Caught an exception in the CreateSetUpTable(). Exception: " + e.ToString());
            }
        }
        #endregion

        #region Database
        /// <summary>
        /// Delete a database from the sql server.
        /// </summary>
        /// <param name="db">The name of the database.</param>
        public bool DeleteDatabase(string db, MySqlConnection _SQLConn)
        {
            // Before the drop, each subscription item whose server's UserFriendlyName equals db is
            // deleted, and its subscription is removed. Items are copied with ToList, so Delete
            // can change the collection while it is walked. A subscription with several matching
            // items has RemoveSubscription called once per item.
            try
            {
                foreach (var subscription in this.Subscriptions.Values)
                {
                    foreach (var eItem in subscription.Items.ToList())
                    {
                        if (eItem.Server.UserFriendlyName == db)
                        {
                            eItem.Delete();
                            this.RemoveSubscription(subscription);
                        }

                    }
                }

                // The database name is used as given, without quoting.
                var sQuery = "drop database " + db;

                // This handoff uses the caller's connection rather than _SQLConnection. It returns
                // true only for a positive affected-row count, and _bWaitingForResponse is reset
                // before either return.
                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);
                    if (_iAffectedRows > 0)
                    {
                        _bWaitingForResponse = false;
                        return true;
                    }
                    else
                    {
                        _bWaitingForResponse = false;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081207 - There was an exception in delete database. Exception: " + e.Message);

                return false;
            }
        }

        #endregion

        #region Set Up Table Options 
        /// <summary>
        /// Only copies the options into fields. CreateTable reads bHistoricalTable and
        /// bHistoricalExcelFriendly, and CreateRealTimeTable reads the time choices, so this must
        /// run before them to take effect.
        /// </summary>
        public void SetUpTableOptions(bool _RealTimeTable, bool _HistoricalTable, bool _AliasTable, bool _ExcelFriendlyHistorian, TimeChoice _ItemTimeChoice, bool _ItemLocalChoice, int _iValueColSize,bool _bReplaceNullValues)
        {
            bRealTimeTable = _RealTimeTable;
            bHistoricalTable = _HistoricalTable;
            bHistoricalExcelFriendly = _ExcelFriendlyHistorian;
            bAliasTable = _AliasTable;
            ItemTimeChoice = _ItemTimeChoice;
            ItemLocalChoice = _ItemLocalChoice;
            ValueColumnSize = _iValueColSize;
            bReplaceNullValues = _bReplaceNullValues;
        }

        #endregion
        /// <summary>
        /// Create a database on the sql server.
        /// </summary>
        /// <param name="sDataBaseName">The name of the database.</param>
        public bool CreateDatabase(string sDataBaseName, MySqlConnection _SQLConn)
        {
            // tReturn stays false on any exception, so callers see false both for a failed
            // statement and for zero affected rows.
            var tReturn = false;
            try
            {
                // The database name is used as given, without quoting.
                var sQuery = "create database " + sDataBaseName;

                lock (oWriteLock)
                {
                    // The caller's connection is handed to the worker rather than _SQLConnection.
                    _CurrentSQLConnection = _SQLConn;
                    _bWaitingForResponse = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);

                }
                // A nonzero _iAffectedRows counts as success. The count is read after the lock has
                // been released.
                if (_iAffectedRows == 0)
                    tReturn = false;
                else
                    tReturn = true;

                _bWaitingForResponse = false;
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081208 - There was an exception in create database. Exception: " + e.Message);
                tReturn = false;
            }
            return tReturn;
        }

        #region helper functions

        #region read

        /// <summary>
        /// Executes a query that should return a table of results
        /// </summary>
        /// <param name="sQuery"></param>
        /// <param name="Conn"></param>
        /// <returns></returns>
        public List<List<string>> ExecuteReader(string sQuery, MySqlConnection Conn)
        {
            // Runs the command directly on Conn, bypassing the handoff. It reads every row of
            // every result set, using the do/while over NextResult, and stores each column with
            // GetString, so a row is a list of strings in column order.
            var returnTable = new List<List<string>>();
            try
            {
                LogTrace.WriteInfo("17050301 - Sending a query to SQL. " + sQuery);
                var readCommand = new MySqlCommand(sQuery, Conn);
                using (var reader = readCommand.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            var itemValues = new List<string>();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                itemValues.Add(reader.GetString(i));
                            }
                            returnTable.Add(itemValues);
                        }
                    } while (reader.NextResult());
                }
            }
            catch (Exception e)
            {
                // If the connection is no longer open, State moves to Reconnecting unless it is
                // already there. With an open connection, only a NullReferenceException triggers
                // reconnecting; other errors are just logged.
                if (Conn.State != ConnectionState.Open)
                {
                    if (State != ServerState.Reconnecting)
                    {
                        LogTrace.WriteError("21072601.11 - Setting SQL Server state to reconnecting. Failed to read to SQL and the state is " + Conn.State.ToString() + ". Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                        State = ServerState.Reconnecting;
                    }
                    else
                        LogTrace.WriteError("21072601.12 - Failed to read to SQL and the state is already in a reconnecting state. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                }
                else
                {
                    if (e is NullReferenceException)
                    {

                        LogTrace.WriteError("21081281 - Failed to write to SQL and the state is open. Null reference exception so we are reconnecting. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);
                        State = ServerState.Reconnecting;
                    }
                    else
                        LogTrace.WriteError("21072601.13 - Failed to read to SQL and the state is open. Query: " + sQuery + ". Exception: " + e.Message + ". StackTrace: " + Environment.StackTrace);



                }
                // Rows read before the failure are discarded. Callers get an empty list, the same
                // as for a query that returns no rows.
                returnTable = new List<List<string>>();
            }
            return returnTable;
        }
     
        #endregion

        #endregion
        /// <summary>
        /// The subscription is cast with as. A non-SQLSubscription becomes null, the += then throws
        /// NullReferenceException, and the handler logs it, calls CheckException and sets the
        /// server to Reconnecting.
        /// </summary>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            LogTrace.WriteInfo("Adding DataChanged event to the " + UserFriendlyName + " Server");

            var hdaSubscription = subscription as SQLSubscription;
            try
            {
                hdaSubscription.DataChanged += SubscriptionDataChanged;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("17070701 - There was an error trying to add the datachanged event to the " + UserFriendlyName + " Server. Exception: " + ex.Message);
                CheckException(ex);
                this.State = EServer.ServerState.Reconnecting;
                return;
            }
            LogTrace.WriteInfo("Finished adding DataChanged event to the " + UserFriendlyName + " Server");
        }

        /// <summary>
        /// Reuses an existing subscription with the same name and update rate and sets bExists.
        /// Otherwise it creates a new one and reports its actual update rate back through
        /// iUpdateRate. bExists is only ever set to true, so a caller that passes true gets any
        /// match found, or null.
        /// </summary>
        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            SQLSubscription newSubscription = null;
            LogTrace.WriteInfo("Adding Subscription to the " + UserFriendlyName + " Server");

            try
            {
                foreach (var existingSubscription in base.Subscriptions.Values)
                {
                    // If several subscriptions match, the last one found is returned.
                    if (existingSubscription.Name == sName && existingSubscription.UpdateRate == iUpdateRate)
                    {
                        bExists = true;
                        newSubscription = (SQLSubscription)existingSubscription;
                    }
                }

                if (bExists == false)
                {
                    try
                    {


                        newSubscription = new SQLSubscription((EServer)this, sName, iUpdateRate)
                        {
                            Enabled = active,
                            UpdateRate = iUpdateRate,
                            Name = sName
                        };

                    }
                    catch (Exception e)
                    {
                        LogTrace.WriteError("Caught an exception in AddSubscription, exception: " + e.ToString());
                    }
                    // If construction failed, newSubscription is null and this line throws. The
                    // outer catch then calls CheckException and returns null.
                    iUpdateRate = newSubscription.UpdateRate;
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("21081210 - There was an exception in add subscription. Exception: " + e.Message);
                CheckException(e, false);
                return null;
            }

            if (bExists == false)
            {
                // TryAdd is keyed by name only. If a subscription with the same name but a
                // different update rate is already registered, the add fails and the new
                // subscription is returned unregistered.
                Subscriptions.TryAdd(newSubscription.Name, newSubscription);
            }
            LogTrace.WriteInfo("Finished adding Subscription to the " + UserFriendlyName + " Server");

            return newSubscription;
        }

        /// <summary>
        /// Tries Connect once; if the connection is still not open, returns the cached Items
        /// without querying. Otherwise it reads Name, Alias and Path rows from the Alias table. For
        /// each alias it adds an expert SQLItem whose Query fetches Value, TimeStamp, Quality and
        /// DataType from Items by ID.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open)
            {
                Connect();
            }
            List<Resource> returnItems = new List<Resource>();
            if (_SQLConnection == null || _SQLConnection.State != ConnectionState.Open)
            {
                returnItems.AddRange(Items.Values.Cast<Resource>().ToList());

                return returnItems;
            }
            try
            {



                string sQuery =
                    "select Name, Alias, Path from " + UserFriendlyName + ".Alias";

                List<List<string>> resultList = new List<List<string>>();

                lock (oWriteLock)
                {
                    _CurrentSQLConnection = _SQLConnection;
                    _bWaitingForResponse = true;
                    // _bReadQuery requests the result rows, which are then copied from
                    // _CurrentRead while the lock is held.
                    _bReadQuery = true;
                    _CurrentQuery = sQuery;
                    while (_CurrentQuery != "") Thread.Sleep(100);

                    resultList = _CurrentRead.ToList();
                    // With no rows the cache is left unchanged and HasItems is not touched.
                    if (resultList != null && resultList.Count() > 0)
                    {
                        foreach (var assetAttributes in resultList)
                        {
                            // Columns are read in SELECT order. Name and Path are read but not
                            // used to build the item; the alias alone identifies it.
                            var sItemName = assetAttributes[0];
                            var sAlias = assetAttributes[1];
                            var sPath = assetAttributes[2];

                            var testItem = new SQLItem(this, sAlias);
                            testItem.Query = "select Value, TimeStamp, Quality, DataType from Items where ID = '" + EscapeSqlValue(sAlias) + "'";
                            testItem.bExpertSQLItem = true;
                            testItem.Alias = sAlias;
                            // Items are keyed by GetItemIdentifier. An existing entry is kept, so
                            // browsing again does not add duplicates or replace earlier items.
                            if (!Items.ContainsKey(testItem.GetItemIdentifier()))
                                Items.Add(testItem.GetItemIdentifier(), testItem);
                            HasItems = true;
                        }
                    }

                    _bWaitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                // A failure here is logged, and the cached items are still returned below.
                LogTrace.WriteError(
                    "Could not connect to sSymbolQuery database because: " + e.Message);
            }
            // The result always contains the whole cache, including items added by earlier calls,
            // not only the rows from this query.
            returnItems.AddRange(Items.Values.Cast<Resource>().ToList());

            return returnItems;
        }
    }
}
