/*
 * Checks imported CSV rows and builds Excel XML export output. GetColumns turns header text into
 * ExcelColumns.Column values, keeping the header's order and length. The two CheckFor methods list
 * the required columns that the header lacks. GetItems checks the header once, then checks every
 * record, and returns one ExcelItemSetup per record with its warnings or errors. It also narrows
 * the caller's row list to the records that had no error. The Create methods return loose
 * Workbook, Worksheet, Table and Row elements in the Excel XML spreadsheet layout, and
 * AddHeaderFile writes a comma-separated CSV header line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using OpcRcw.Comn;
using CsvHelper;
using Debugging;
using Resources.Extensions;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>
        /// Builds one ExcelItemSetup per record in Rows. Duplicate and erroneous records are
        /// included, so every problem reaches the caller. The header is checked during the first
        /// record, so header warnings and errors land on the first item. referenceRows must hold
        /// the raw header line at index 0, followed by one raw line per record in the same order as
        /// Rows, because messages index it by record number. sepKey[0] is the field separator, and
        /// the whole sepKey also joins the parts of each record's identity key.
        /// </summary>
        private static List<ExcelItemSetup> GetItems(List<ExcelColumns.Column> columns, ref List<CsvBridgeFile> Rows, List<string> referenceRows, string sepKey)
        {
            List<string> sHeaders = new List<string>();
            List<ExcelItemSetup> eis_all_this_csv = new List<ExcelItemSetup>();
            // Maps each record's identity key to the row number stored for it, so a later
            // duplicate can name the earlier row.
            Dictionary<string, int> GeneratedKeys = new Dictionary<string, int>();
            // Makes the header checks run only once, on the first pass through the loop.
            bool bPassedHeaders = false;
            // Picks whether the identity key and the duplicate message include the destination
            // item and ProgID.
            bool bBridgeView = true;
            // Header columns accepted so far; a column that appears here again is treated as a
            // duplicate.
            List<ExcelColumns.Column> usedcolumns = new List<ExcelColumns.Column>();
            // Records whose item ended with no error; it replaces Rows at the end if any record
            // failed.
            List<CsvBridgeFile> validcsv = new List<CsvBridgeFile>();
            // Header positions whose column was a duplicate; values at these positions are ignored
            // for every record.
            List<int> faultycolumns = new List<int>();

            // Counts records from 1, so referenceRows[iRow] is the raw text of the current record,
            // since index 0 is the header.
            int iRow = 0;
            LogTrace.WriteInfo("Creating items from " + Rows.Count.ToString() + " found lines ");
            
            #region Create Items

            foreach (CsvBridgeFile sRow in Rows)
            {
                ExcelItemSetup item = new ExcelItemSetup();
                iRow++;

                string hashKey;
                if (!bPassedHeaders)
                {
                    #region add column head warnings if refRow[0] is not equal column header

                    // columns is index-aligned with the split header line, so columns[i] and
                    // splitRow0[i] describe the same header cell.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i] == ExcelColumns.Column.Unknown)
                        {
                            // Position example: for the header A,Foo,B, Foo is found at index 2
                            // and the next comma at 5, giving 5 - 3 + 2 = 4.
                            string[] splitRow0 = referenceRows[0].Split(sepKey[0]);
                            
                            item.WarningOccurred = true;
                            string allPossible = string.Join(Environment.NewLine,Enum.GetNames(typeof(ExcelColumns.Column)));
                            // The unrecognised name is trimmed of spaces and double quotes before
                            // it goes into the message. <friendlyFileName> stays literal text in
                            // the message.
                            string warningDetails = string.Format(
                                string.Format(
                                    "Problem: Import file \"<friendlyFileName>\" contains field \"{0}\" in its header (line 1 and character {1}), which OPC Expert does not recognize"+Environment.NewLine+Environment.NewLine+"Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"+Environment.NewLine+Environment.NewLine+"Recommended action: Remove field \"{0}\" from file \"<friendlyFileName>\"", 
                                    splitRow0[i].Trim(new char[] { ' ', '"' }), referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(splitRow0[i])) - splitRow0[i].Length + 2));
                            item.SetWarningString(warningDetails);
                        }
                        else if (columns[i] == ExcelColumns.Column.Empty)
                        {
                            // An empty header cell only warns; its values are still read for each
                            // record under the Empty column.
                            string[] splitRow0 = referenceRows[0].Split(sepKey[0]);
                            
                            item.WarningOccurred = true;
                            string allPossible = string.Join(Environment.NewLine,Enum.GetNames(typeof(ExcelColumns.Column)));
                            // Position is the index of the comma after the empty cell's match,
                            // plus 2.
                            string warningDetails = string.Format(
                                string.Format(
                                    "Problem: Import file \"<friendlyFileName>\" contains an empty field in its header (line 1 and character {0})"+Environment.NewLine+Environment.NewLine+"Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"+Environment.NewLine+Environment.NewLine+"Recommended action: Fill in the missing field from file \"<friendlyFileName>\"", referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(splitRow0[i])) + 2));
                            item.SetWarningString(warningDetails);
                        }
                        else if (usedcolumns.Contains(columns[i]))
                        {
                            string[] splitRow0 = referenceRows[0].Split(sepKey[0]);
                            
                            // A repeated header is an error on the first item, not a warning.
                            item.ErrorOccurred = true;
                            string allPossible = string.Join(Environment.NewLine,Enum.GetNames(typeof(ExcelColumns.Column)));
                            string warningDetails = string.Format(
                                string.Format("Problem: Import file \"<friendlyFileName>\" contains an duplicate field \"{0}\" in its header (line 1 and character {1})"+Environment.NewLine+Environment.NewLine+"Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"+Environment.NewLine+Environment.NewLine+"Recommended action: Review csv file \"<friendlyFileName>\" and correct any dulpicate fields", splitRow0[i], referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(splitRow0[i])) + 2));
                            item.SetErrorString(warningDetails);
                            // Rewrites the entry in the caller's columns list to Unknown, so the
                            // caller also sees the repeat as unrecognised. The index is added to
                            // faultycolumns so later loops skip it.
                            columns[i] = ExcelColumns.Column.Unknown;
                            faultycolumns.Add(i);
                        }
                        else
                        {
                            if (columns.Contains(ExcelColumns.Column.DestinationProgID) && columns.Contains(ExcelColumns.Column.DestinationItemID))
                                bBridgeView = true;
                            // Only columns that pass every check count as used, so a later repeat
                            // of an accepted column is what gets flagged.
                            usedcolumns.Add(columns[i]);
                        }
                    }
                    // Set after the loop so the header block is never entered again, even for
                    // later records.
                    bPassedHeaders = true;

                    #endregion
                }

                // Builds the record's identity from its IDs joined by sepKey. Computer names are
                // added only when those columns exist. Example with bBridgeView and no computer
                // columns: Tag1, Srv.1, Tag2, Srv.2 and sep "," give "Tag1,Srv.1,Tag2,Srv.2".
                if (columns.Contains(ExcelColumns.Column.SourceComputer))
                    if (bBridgeView)
                        if (columns.Contains(ExcelColumns.Column.DestinationComputer))
                            hashKey = sRow.SourceItemID + sepKey + sRow.SourceProgID + sepKey + sRow.DestinationItemID + sepKey + sRow.DestinationProgID + sepKey + sRow.SourceComputer + sepKey + sRow.DestinationComputer;
                        else
                            hashKey = sRow.SourceItemID + sepKey + sRow.SourceProgID + sepKey + sRow.DestinationItemID + sepKey + sRow.DestinationProgID + sepKey + sRow.SourceComputer;
                    else
                        hashKey = sRow.SourceItemID + sepKey + sRow.SourceProgID + sepKey + sRow.SourceComputer;
                else
                    if (bBridgeView)
                    hashKey = sRow.SourceItemID + sepKey + sRow.SourceProgID + sepKey + sRow.DestinationItemID + sepKey + sRow.DestinationProgID;
                else
                    hashKey = sRow.SourceItemID + sepKey + sRow.SourceProgID;


                // A repeated key marks the item as an error and adds it to the result, then skips
                // all value checks for that record. An unseen key is stored with the number iRow +
                // 2.
                if (GeneratedKeys.ContainsKey(hashKey))
                {
                    item.ErrorOccurred = true;
                    // Example: if records 1 and 3 share a key, record 1 stored 3, and the message
                    // for record 3 reads row 4 against row 3.
                    string errorDetails = string.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine + "Cause: The record on row (line) {0} uses the same Source ID and ProgID as the record on row (line) {1} and was not imported as a result"+Environment.NewLine+Environment.NewLine+"Suggested Action: Remove the duplicate data and import the file again", iRow + 1, GeneratedKeys[hashKey]);
                    if (bBridgeView)
                        errorDetails = string.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine + "Cause: The record on row (line) {0} uses the same Source and Destination IDs (itemID and ProgID) as the record on row (line) {1} and was not imported as a result"+Environment.NewLine+Environment.NewLine+"Suggested Action: Remove the duplicate data and import the file again", iRow + 1, GeneratedKeys[hashKey]);
                    item.SetErrorString(errorDetails);
                    eis_all_this_csv.Add(item);
                    LogTrace.WriteError("Could not create record from Row: " + (iRow + 2).ToString() + " (Duplicate of " + GeneratedKeys[hashKey].ToString() + ")");
                    continue;
                }
                else
                    GeneratedKeys.Add(hashKey, iRow + 2);


                // Checks each cell of the record against its header column. Blank cells produce
                // messages, and filled cells are stored in item.ItemColumns.
                for (int i = 0; i < columns.Count; i++)
                {
                    // Values under a repeated header column are dropped, so each real column
                    // appears at most once in ItemColumns.
                    if (faultycolumns.Contains(i))
                        continue;
                    // A null or empty value is treated as a blank field.
                    string sValue = sRow.GetValueFromRecord(columns[i]);
                    if (string.IsNullOrEmpty(sValue))
                    {
                        // 1-based character position of the blank cell in the raw record line,
                        // used only in messages.
                        int errorPosition = 0;
                        if (columns.Count - 1 == i)
                        {
                            // Last column: one past the line length. Example: "a,b," has length 4,
                            // so the result is 5.
                            errorPosition = referenceRows[iRow].Length + 1;
                        }
                        else if(i!= 0)
                        {
                            // Middle column: finds the previous column's value, then the separator
                            // after it, and adds 2. Example: "a,,c" with column 1 blank finds "a"
                            // at 0 and the comma at 1, giving 3.
                            errorPosition = 2+ referenceRows[iRow].IndexOf(sepKey, referenceRows[iRow].LastIndexOf(sRow.GetValueFromRecord(columns[i - 1])));
                        }
                        else
                        {
                          // A blank first column is reported at character 1.
                          errorPosition = 1;
                        }
                        // Blank-field messages are added only while the item has no error yet.
                        // After the first problem on a row, further blank optional fields are
                        // not reported, but a blank mandatory field is still flagged as an error
                        // unless the row already has one.
                        if (!item.ErrorOccurred)
                        if (columns[i] != ExcelColumns.Column.SourceItemID && columns[i] != ExcelColumns.Column.SourceProgID
                            && columns[i] != ExcelColumns.Column.DestinationItemID && columns[i] != ExcelColumns.Column.DestinationProgID)
                        {
                            // Blank SourceAppID, SourceItemLocation, DestinationAppID and Value
                            // add no message. Other blank optional fields add a warning only if
                            // the item has no warning yet.
                            if(!item.WarningOccurred && columns[i] != ExcelColumns.Column.SourceAppID && columns[i] != ExcelColumns.Column.SourceItemLocation
                                && columns[i] != ExcelColumns.Column.DestinationAppID && columns[i] != ExcelColumns.Column.Value)
                            {
                                item.WarningOccurred = true;
                                string warningDetails = string.Format(string.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine + "Cause: Field \"{0}\" (line {1} and character {2}) is empty.", columns[i].ToFriendlyString(), iRow + 1, errorPosition) + " OPC Expert automatically set this field to a default value. Note this is only a warning and not an error because field \"" + columns[i].ToFriendlyString() + "\" is optional"+Environment.NewLine+Environment.NewLine+"Recommended action: Review \"<friendlyFileName>\" and ensure OPC Expert’s choice is appropriate");
                                item.SetWarningString(warningDetails);
                            }
                        }
                        else
                        {
                            // A blank SourceItemID, SourceProgID, DestinationItemID or
                            // DestinationProgID makes the record an error, which leaves it out of
                            // validcsv.
                            item.ErrorOccurred = true;
                            string errorDetails = string.Format(string.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine + "Cause: Field \"{0}\" (line {1} and character {2}) is empty. ",columns[i].ToFriendlyString(), iRow + 1, errorPosition)+"OPC Expert was not able to import this record because field \"" + columns[i].ToFriendlyString() + "\" is mandatory"+Environment.NewLine+Environment.NewLine+"Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \""+columns[i].ToFriendlyString()+"\"");
                            item.SetErrorString(errorDetails);
                            LogTrace.WriteError("Could not create record from Row: " + (iRow + 1).ToString() + " (No ProgID/Item ID was found)");
                        }
                    }
                    else
                    {
                        // Unknown and Empty can come from several header cells, but a Dictionary
                        // key can be added only once. The first value is kept, and later ones are
                        // skipped so Add does not throw.
                        if ((columns[i] == ExcelColumns.Column.Unknown || columns[i] == ExcelColumns.Column.Empty) && item.ItemColumns.ContainsKey(columns[i]))
                            continue;
                        item.ItemColumns.Add(columns[i], sValue);
                    }
                }

                // Every record that reaches here is returned. Warnings alone do not stop a record
                // from counting as valid.
                eis_all_this_csv.Add(item);
                if (!item.ErrorOccurred)
                    validcsv.Add(sRow);
                // Logged only when the source item ID had a non-blank value.
                if (item.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID))
                    LogTrace.WriteInfo("Created record from Row: " + (iRow + 2).ToString() + " (" + item.ItemColumns[ExcelColumns.Column.SourceItemID] + ")");
            }

            #endregion

            LogTrace.WriteInfo("Returning after parsing " + eis_all_this_csv.Count().ToString() + " Rows");

            // Rows is reassigned only if at least one record had an error. The caller's variable
            // then refers to a new list with the error-free records in their original order.
            if (validcsv.Count() < Rows.Count())
                Rows = validcsv;
            return eis_all_this_csv;
        }

        private static ExcelItemSetup GrabItemInfo(List<string> Cells, int[] ColIndexes)
        {
            ExcelItemSetup rowInformation = new ExcelItemSetup();

            foreach (string s in Cells)
            {
            }

            return rowInformation;
        }

        /// <summary>
        /// Returns the single-item required columns that are absent from columns. An empty result
        /// means all are present.
        /// </summary>
        private static List<ExcelColumns.Column> CheckForRequiredSingleItemHeaders(List<ExcelColumns.Column> columns)
        {
            // Works on a copy so the shared RegularItemColumnsNew list is not changed.
            List<ExcelColumns.Column> MissingHeaders = new List<ExcelColumns.Column>(ExcelColumns.RegularItemColumnsNew);

            #region check for missing headers

            foreach (ExcelColumns.Column WhatWeHave in columns)
            {
                // Remove drops only the first match and ignores columns that are not required, so
                // extra or repeated header columns do not matter.
                MissingHeaders.Remove(WhatWeHave);
            }

            return MissingHeaders;
            #endregion
        }

        /// <summary>
        /// Same check as CheckForRequiredSingleItemHeaders, but against the bridge column set
        /// NewBridgeColumns.
        /// </summary>
        private static List<ExcelColumns.Column> CheckForRequiredBridgeHeaders(List<ExcelColumns.Column> columns)
        {
            List<ExcelColumns.Column> MissingHeaders = new List<ExcelColumns.Column>(ExcelColumns.NewBridgeColumns);

            #region check for missing headers

            foreach (ExcelColumns.Column WhatWeHave in columns)
            {
                MissingHeaders.Remove(WhatWeHave);
            }

            return MissingHeaders;
            #endregion
        }

        /// <summary>
        /// Maps each header string to a Column, returning a list of the same length and order as
        /// scolumns. GetItems relies on that alignment.
        /// </summary>
        private static List<ExcelColumns.Column> GetColumns(List<string> scolumns)
        {
            List<ExcelColumns.Column> columns = new List<ExcelColumns.Column>();

            // Lowercased copy of the Mappings keys for case-insensitive lookup. If two keys differ
            // only in case, Add throws an ArgumentException.
            Dictionary<string, ExcelColumns.Column> lowertofriendly = new Dictionary<string, ExcelColumns.Column>();

            foreach (string s in ExcelColumns.Mappings.Keys)
                lowertofriendly.Add(s.ToLower(), ExcelColumns.Mappings[s]);

            foreach (string s in scolumns)
            {
                // The string is only lowercased before lookup, not trimmed. So text with extra
                // spaces or quotes falls through to Empty or Unknown.
                if (lowertofriendly.ContainsKey(s.ToLower()))
                    columns.Add(lowertofriendly[s.ToLower()]);
                else if (s.Trim() == "")
                {
                    // Blank or all-whitespace header text becomes Empty, which GetItems reports as
                    // a warning.
                    columns.Add(ExcelColumns.Column.Empty);
                }
                else
                    columns.Add(ExcelColumns.Column.Unknown);
            }
            return columns;
        }

        private static XDeclaration CreateDeclaration()
        {
            // XML version 1.0 with empty strings for encoding and standalone.
            XDeclaration oDeclaration = new XDeclaration("1.0", string.Empty, string.Empty);
            return oDeclaration;
        }

        private static XElement CreateWorkBook()
        {
            // Root element with x and ss prefix declarations. The default-namespace attribute
            // matches the element's own namespace, so children created as ns + name serialize
            // without a prefix.
            XElement oWorkbook = new XElement(ns + "Workbook",
                                        new XAttribute(XNamespace.Xmlns + "x", x.NamespaceName),
                                        new XAttribute(XNamespace.Xmlns + "ss", ss.NamespaceName),
                                        new XAttribute(XName.Get("xmlns", ""), ns.NamespaceName)
                                        );
            return oWorkbook;
        }

        private static XElement CreateWorkSheet()
        {
            XElement oWorkSheet = new XElement(ns + "Worksheet");

            // The sheet name is written as an ss:Name attribute.
            oWorkSheet.SetAttributeValue(ss + "Name", "ExpertSheet");

            return oWorkSheet;
        }

        private static XElement CreateTable()
        {
            XElement oTable = new XElement(ns + "Table");

            return oTable;
        }

        /// <summary>
        /// Header row with one String cell per column, holding ToFriendlyString of each, in the
        /// order given.
        /// </summary>
        private static XElement CreateColumnRow(List<ExcelColumns.Column> sCells)
        {
            XElement oRow = new XElement(ns + "Row");

            var sCols = new List<string>();
            sCells.ForEach(t => sCols.Add(t.ToFriendlyString()));

            foreach (string sCell in sCols)
            {
                XElement oCell = new XElement(ns + "Cell");
                XElement oData = new XElement(ns + "Data");

                oData.SetAttributeValue(ss + "Type", "String");
                oData.SetValue(sCell);

                oCell.Add(oData);
                oRow.Add(oCell);
            }

            return oRow;
        }

        /// <summary>
        /// Sets the "Data" node... 
        /// </summary>
        private static void SetxData(XElement xData, string sValue)
        {
            // XElement.SetValue throws on null, so a null value is written as the literal text
            // "null" instead.
            if (sValue == null)
                xData.SetValue("null");
            else
                xData.SetValue(sValue);
        }

        /// <summary>
        /// Builds one data Row for item, with cells in the order of cols. Source columns come from
        /// item, and most destination columns are the literal "N/A". Expression, CalculationName,
        /// DestinationItemID and DestinationDataType read vItem, so vItem must be non-null whenever
        /// cols holds any of them. InputAliases and any column without a case add no cell, so the
        /// row then has fewer cells than cols.
        /// </summary>
        private static XElement CreateCSVVirtualItem(List<ExcelColumns.Column> cols, EItem item, EVirtualItem vItem)
        {
            XElement oRow = new XElement(ns + "Row");

            // AutoFitHeight 0 is written as an ss attribute on the row.
            oRow.SetAttributeValue(ss + "AutoFitHeight", 0);

            XElement oCell = null;
            XElement oData = null;

            foreach (ExcelColumns.Column col in cols)
            {
                switch (col)
                {

                    case ExcelColumns.Column.SourceComputer:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // Uses the browse path of the item's server computer.
                        SetxData(oData, item.Server.Computer.BrowsePath);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationComputer:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;
                    case ExcelColumns.Column.SourceServerAlias:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Server.Description);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationServerAlias:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;
                    case ExcelColumns.Column.SourceProgID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Server.GetProgIDIdentifier());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationProgID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceAppID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Server.AppID.ToString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationAppID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceItemLocation:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        string sItemLocation = "";
                        // For a virtual item, the location comes from its first input item if that
                        // input is an EItem. Otherwise the cell is "N/A".
                        if (item is EVirtualItem)
                        {
                            if ((item as EVirtualItem).InputItems.Count() > 0 && (item as EVirtualItem).InputItems[0] is EItem)
                            {
                                foreach (BrowseObject part in ((item as EVirtualItem).InputItems[0] as EItem).DirectoryPath)
                                {
                                    // Only branch parts (OPC, virtual or UA) count toward the
                                    // location. Example: Plant, then Line1, then a leaf gives
                                    // "Plant->Line1->".
                                    if (part.ResourceType == typeof(OPCBranch) || part.ResourceType == typeof(VirtualBranch) || part.ResourceType == typeof(UABranch))
                                        sItemLocation += part.Name + "->";
                                }
                                // Strips the trailing "->". Example: "Plant->Line1->" becomes
                                // "Plant->Line1". With no branch parts, the location stays the
                                // empty string.
                                if (sItemLocation.Length > 2)
                                    sItemLocation = sItemLocation.Remove(sItemLocation.Length - 2, 2);
                            }
                            else
                                sItemLocation = "N/A";
                        }
                        else
                        {
                            foreach (BrowseObject part in item.DirectoryPath)
                            {
                                if (part.ResourceType == typeof(OPCBranch) || part.ResourceType == typeof(VirtualBranch) || part.ResourceType == typeof(UABranch))
                                    sItemLocation += part.Name + "->";
                            }
                            if (sItemLocation.Length > 2)
                                sItemLocation = sItemLocation.Remove(sItemLocation.Length - 2, 2);
                        }
                        SetxData(oData, sItemLocation);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationItemLocation:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceItemName:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.UserFriendlyName);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationItemName:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.UpdateRate:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Properties.UpdateRate.ToString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.Value:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Properties.GetValueAsString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.Quality:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // Writes GetQuality() directly, without the null substitution that
                        // SetxData applies.
                        oData.SetValue(item.Properties.GetQuality());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.Timestamp:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // ToLongTimeString keeps only the time of day in the current culture, so
                        // the date part is not exported.
                        SetxData(oData, item.Properties.SourceTimestamp.ToLongTimeString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceServerType:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // Writes the name of the value's data type, not the item class.
                        SetxData(oData, item.Properties.DataType.Name);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationServerType:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.Expression:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, vItem.OriginalExpression);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceItemID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // UA items are identified by their node ID text; other items by their
                        // browse path.
                        if(item is UAItem)
                            SetxData(oData, (item as UAItem).Item.NodeId.ToString());
                        else
                            SetxData(oData, item.BrowsePath);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationItemID:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // With no destination item the cell is "N/A"; otherwise the same
                        // UA-or-browse-path rule as the source applies.
                        if(vItem.DestinationItem==null)
                            SetxData(oData, "N/A");
                        else
                        {
                            if (vItem.DestinationItem is UAItem)
                                SetxData(oData, (vItem.DestinationItem as UAItem).Item.NodeId.ToString());
                            else
                                SetxData(oData, vItem.DestinationItem.BrowsePath);
                        }

                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceItemAlias:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, item.Alias);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationItemAlias:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, "N/A");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.SourceDataType:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // Full CLR type name of the item object itself.
                        SetxData(oData, item.GetType().ToString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.DestinationDataType:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, vItem.DestinationItem == null ? "N/A" : vItem.DestinationItem.GetType().ToString());
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.CalculationName:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        SetxData(oData, vItem.UserFriendlyName);
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.InputItem:
                        oCell = new XElement(ns + "Cell");
                        oData = new XElement(ns + "Data");
                        oData.SetAttributeValue(ss + "Type", "String");
                        // Every row built here marks InputItem as "true".
                        SetxData(oData, "true");
                        oCell.Add(oData);
                        oRow.Add(oCell);
                        break;

                    case ExcelColumns.Column.InputAliases:

                        break;
                }
            }

            return oRow;
        }

        /// <summary>
        /// Appends one CSV header line of the friendly column names, separated by commas regardless
        /// of any other separator in use.
        /// </summary>
        private static void AddHeaderFile(List<ExcelColumns.Column> columnstouse, StringBuilder csvstring)
        {
            List<ExcelColumns.Column> cols = columnstouse;

            string comma = ",";

            foreach (ExcelColumns.Column col in cols)
            {
                csvstring.Append(col.ToFriendlyString() + comma);
            }
            // Drops the trailing comma. With an empty column list nothing was appended, so this
            // removes the builder's previous last character, or throws ArgumentOutOfRangeException
            // if the builder is empty.
            csvstring.Remove(csvstring.Length - 1, 1);
            csvstring.AppendLine();
        }

    }
}
