/*
 * Checks records parsed from a delimited import file for header problems, duplicate rows and blank
 * fields, and turns the problems into user-facing messages. CheckForCSVErrors drops failing rows
 * and reports each problem through the ref ResourceInfo lists. GetItems returns one ExcelItemSetup
 * per record, with error and warning flags and text attached. Both methods check the header
 * columns once, on the first record, and change the caller's columns list so that repeated columns
 * become Unknown. They then build a duplicate key from each record's ID fields and sort blank
 * fields into mandatory (error) and optional (warning). The raw lines in referenceRows, with the
 * header at index 0, are used only to work out line and character positions for the messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Resources.Extensions;
using static Resources.Extensions.Extensions;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>
        /// Returns the records that have no error. A row whose duplicate key was already seen, or
        /// that has a blank mandatory field, is left out and gets one Error entry in ErrorMessages.
        /// A row with only a warning is kept and gets one Warning entry in WarningMessages. Every
        /// message is built with a "&lt;friendlyFileName&gt;" placeholder, which is replaced with
        /// friendlyFileName only when the ResourceInfo is created.
        /// </summary>
        private static List<CsvFile> CheckForCSVErrors(List<ExcelColumns.Column> columns, List<CsvFile> Rows, List<string> referenceRows, string sepKey, string friendlyFileName, ref List<ResourceInfo> ErrorMessages, ref List<ResourceInfo> WarningMessages)
        {
            // Maps each duplicate key to the row number of the record that first produced it. The
            // value is stored as headerOffset + 2 and is only quoted in messages and logs.
            Dictionary<string, int> dupliateFinder = new Dictionary<string, int>();
            bool headerChecked = false;
            bool DestinationExported = false;
            // Valid column kinds already met in the header; meeting one of them a second time
            // marks a duplicate header field.
            List<ExcelColumns.Column> SeenColumns = new List<ExcelColumns.Column>();
            // Positions of repeated header columns. The field loop skips these so that the first
            // column of that kind is the only one checked.
            List<int> duplicateColumnsIndex = new List<int>();
            var returnRows = new List<CsvFile>();
            // Counts records, 1 for the first one. Because the header sits at referenceRows[0],
            // referenceRows[headerOffset] is the raw text line of the current record.
            int headerOffset = 0;
            // Holds at most one warning per row. Once an error is set, later blank
            // fields in the same row are not checked, and both strings are reset after each row.
            string WarningString = "";
            string ErrorString = "";

            LogTrace.WriteInfo("Creating items from " + Rows.Count.ToString() + " found lines ");

            foreach (CsvFile record in Rows)
            {
                headerOffset++;
                // The header is checked only once. A header warning set here stays in
                // WarningString and is reported together with the first record.
                if (!headerChecked)
                {

                    for (int j = 0; j < columns.Count; j++)
                    {
                        if (columns[j] == ExcelColumns.Column.Unknown)
                        {
                            // Only the first character of sepKey is used to split the header.
                            // columnName[j] assumes the split yields the same number of fields as
                            // columns.
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });

                            // The character position is the index of the first literal comma at or
                            // after the name's first occurrence, minus the name's length, plus 2.
                            // The name is shown with spaces and double quotes trimmed.
                            WarningString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains field \"{0}\" in its header (line 1 and character {1}), which OPC Expert does not recognize", columnName[j].Trim(
                                ' ', '\u0022'),
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                - columnName[j].Length + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Remove field \"" + columnName[j].Trim(' ', '\u0022') + "\" from file \"<friendlyFileName>\"");
                        }
                        else if (columns[j] == ExcelColumns.Column.Empty)
                        {
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });

                            // Example header "A,,C" with an empty field at j = 1: columnName[1] is
                            // "", IndexOf("") gives 0, the first comma is at 1, and 1 + 2 = 3.
                            // That is the 1-based position of the second comma, where the empty
                            // field sits.
                            WarningString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains an empty field in its header (line 1 and character {0})",
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Fill in the missing field from file \"<friendlyFileName>\"");
                        }
                        else if (SeenColumns.Contains(columns[j]))
                        {
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });
                            // IndexOf(columnName[j]) finds the first occurrence of this text in
                            // the header line, so the position is taken from that occurrence.
                            WarningString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains an duplicate field \"{0}\" in its header (line 1 and character {1})",
                                columnName[j],
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Review csv file \"<friendlyFileName>\" and correct any dulpicate fields");
                            // The caller's list is changed here, so after this call the repeated
                            // column reads as Unknown to anything else that uses the same list.
                            columns[j] = ExcelColumns.Column.Unknown;
                            duplicateColumnsIndex.Add(j);
                        }
                        else
                        {
                            // The test looks at the whole columns list, not just the columns seen
                            // so far. It becomes true at the first valid column whenever both
                            // DestinationProgID and DestinationItemID appear anywhere in the
                            // header.
                            if (columns.Contains(ExcelColumns.Column.DestinationProgID) && columns.Contains(ExcelColumns.Column.DestinationItemID))
                                DestinationExported = true;
                            SeenColumns.Add(columns[j]);
                        }

                    }
                    headerChecked = true;
                }


                string dupString;


                // The duplicate key joins the ID fields with sepKey. SourceComputer and
                // DestinationComputer are added only when those columns exist. Example: with
                // sepKey ",", no computer or destination columns, SourceItemID "T1", SourceProgID
                // "P" and SourceServerIdentifier "S", the key is "T1,P,S".
                if (columns.Contains(ExcelColumns.Column.SourceComputer))
                {
                    if (DestinationExported)
                    {
                        if (columns.Contains(ExcelColumns.Column.DestinationComputer))
                            dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceServerIdentifier + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID + sepKey + record.SourceComputer + sepKey + record.DestinationComputer;

                        else dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceServerIdentifier + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID + sepKey + record.SourceComputer;
                    }
                    else
                        dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceServerIdentifier + sepKey + record.SourceComputer;
                }
                else if (DestinationExported)
                    dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceServerIdentifier + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID;
                else
                    dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceServerIdentifier;



                // The first record with a given key is kept. Each later one is reported as an
                // error and skipped before its fields are checked.
                if (dupliateFinder.ContainsKey(dupString))
                {
                    // The current row is quoted as headerOffset + 1, and the earlier row by the
                    // number stored for it in dupliateFinder.
                    ErrorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine
                                + String.Format("Cause: The record on row (line) {0} uses the same Source ID and ProgID as the record on row (line) {1} and was not imported as a result", headerOffset + 1, dupliateFinder[dupString])
                                + Environment.NewLine + Environment.NewLine + "Suggested Action: Remove the duplicate data and import the file again");

                    // When destination IDs are part of the key, the message text is replaced with
                    // a version that names both source and destination IDs.
                    if (DestinationExported)
                        ErrorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine
                    + String.Format("Cause: The record on row (line) {0} uses the same Source and Destination IDs (itemID and ProgID) as the record on row (line) {1} and was not imported as a result", headerOffset + 1, dupliateFinder[dupString])
                    + Environment.NewLine + Environment.NewLine + "Suggested Action: Remove the duplicate data and import the file again");


                    ResourceInfo csvError = new ResourceInfo();
                    csvError.Source = "OPC Expert";
                    csvError.MessageLevel = ResourceInfo.Level.Error;
                    csvError.Description = ErrorString.Replace("<friendlyFileName>", friendlyFileName);
                    // Every ResourceInfo built in this method uses this same ErrorCode, for both
                    // errors and warnings.
                    csvError.ErrorCode = 0x80000009;
                    ErrorMessages.Add(csvError);


                    LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 2).ToString() + " (Duplicate of " + dupliateFinder[dupString].ToString() + ")");

                    // ErrorString is cleared here because the continue skips the reset at the end
                    // of the loop.
                    ErrorString = "";
                    continue;
                }
                else
                {
                    // The key is stored before the field checks run. A row later rejected for a
                    // blank field therefore still makes any later copy of it count as a duplicate.
                    dupliateFinder.Add(dupString, headerOffset + 2);
                }

                // Checks each field of the record. Only blank fields (null or empty) lead to
                // messages; filled fields need no further work here.
                for (int j = 0; j < columns.Count; j++)
                {

                    // Repeated header columns were already reported, so their values are not
                    // checked again.
                    if (duplicateColumnsIndex.Contains(j))
                    {
                        continue;
                    }
                    if (columns[j] == ExcelColumns.Column.Unknown || columns[j] == ExcelColumns.Column.Empty)
                    {
                        continue;
                    }
                    // GetValueFromRecord returns the record's value for the column kind, and that
                    // value alone decides whether the field is blank.
                    var tempField = record.GetValueFromRecord(columns[j]);
                    if (String.IsNullOrEmpty(tempField))
                    {
                        var totalLineLocation = 0;
                        // Finds the 1-based character where the blank field starts in the raw
                        // line. For the last column it is one past the line's end. For the first
                        // column it is 1. Otherwise it is 2 plus the index of the separator after
                        // the last occurrence of the previous column's value. Example: line "a,,c"
                        // with j = 1 blank: "a" is at 0, the separator is at 1, and the result is
                        // 3.
                        if (columns.Count - 1 == j)
                            totalLineLocation = referenceRows[headerOffset].Length + 1;
                        else if (j != 0)
                            totalLineLocation = 2 + referenceRows[headerOffset].IndexOf(sepKey, referenceRows[headerOffset].LastIndexOf(record.GetValueFromRecord(columns[j - 1])));
                        else
                            totalLineLocation = 1;

                        if (ErrorString == "")
                        {
                            if (columns[j] == ExcelColumns.Column.Unknown || columns[j] == ExcelColumns.Column.Empty)
                                continue;
                            else if (columns[j] != ExcelColumns.Column.SourceItemID &&
                                        columns[j] != ExcelColumns.Column.SourceServerIdentifier &&
                                        columns[j] != ExcelColumns.Column.DestinationItemID &&
                                        columns[j] != ExcelColumns.Column.DestinationServerIdentifier
                                        )
                            {
                                // A blank SourceProgID is an error only when
                                // SourceServerIdentifier is also blank. Otherwise the continue
                                // skips the warning check below, so the blank field produces no
                                // message at all.
                                if (columns[j] == ExcelColumns.Column.SourceProgID)
                                    if (String.IsNullOrEmpty(record.SourceServerIdentifier))
                                    {
                                        ErrorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty. ", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + "OPC Expert was not able to import this record because field \"" + columns[j].ToFriendlyString() + "\" is mandatory"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \"" + columns[j].ToFriendlyString() + "\"");
                                        LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 1).ToString() + " (No ProgID/Item ID was found)");
                                    }
                                    else
                                        continue;

                                // A blank DestinationProgID is an error only when both
                                // DestinationServerIdentifier and DestinationAppID are blank.
                                // Otherwise it is skipped with no message.
                                if (columns[j] == ExcelColumns.Column.DestinationProgID)
                                    if (String.IsNullOrEmpty(record.DestinationServerIdentifier) && String.IsNullOrEmpty(record.DestinationAppID))
                                    {
                                        ErrorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty. ", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + "OPC Expert was not able to import this record because field \"" + columns[j].ToFriendlyString() + "\" is mandatory"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \"" + columns[j].ToFriendlyString() + "\"");
                                        LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 1).ToString() + " (No ProgID/Item ID was found)");
                                    }
                                    else
                                        continue;


                                // Blank fields of the listed kinds are accepted silently. Any
                                // other blank field sets the row's warning, unless a warning is
                                // already set. A SourceProgID that just set an error also reaches
                                // this check, but the error takes precedence when the row is
                                // reported.
                                if (
                                    columns[j] != ExcelColumns.Column.SourceAppID &&
                                    columns[j] != ExcelColumns.Column.SourceItemLocation &&
                                    columns[j] != ExcelColumns.Column.DestinationAppID &&
                                    columns[j] != ExcelColumns.Column.Value &&
                                    columns[j] != ExcelColumns.Column.ModbusBackendInterfacee &&
                                    columns[j] != ExcelColumns.Column.ModbusAddress &&
                                    columns[j] != ExcelColumns.Column.Port &&
                                    WarningString == ""
                                            )
                                {
                                    WarningString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty.", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + " OPC Expert automatically set this field to a default value. Note this is only a warning and not an error because field \"" + columns[j].ToFriendlyString() + "\" is optional"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure OPC Expert’s choice is appropriate");
                                }

                            }
                            else
                            {
                                // This branch handles the four ID columns. The else-if belongs to
                                // the first test, so a non-empty SourceAppID excuses a blank in
                                // any of the four. A blank SourceServerIdentifier is also excused
                                // by a non-empty SourceProgID.
                                if (columns[j] == ExcelColumns.Column.SourceServerIdentifier && !String.IsNullOrEmpty(record.SourceProgID))
                                    continue;
                                else if (!String.IsNullOrEmpty(record.SourceAppID))
                                    continue;

                                // In the same way, a non-empty DestinationAppID excuses a blank in
                                // any of the four ID columns. A blank DestinationServerIdentifier
                                // is also excused by a non-empty DestinationProgID.
                                if (columns[j] == ExcelColumns.Column.DestinationServerIdentifier && !String.IsNullOrEmpty(record.DestinationProgID))
                                    continue;
                                else if (!String.IsNullOrEmpty(record.DestinationAppID))
                                    continue;

                                // This point is reached only when none of the excusing values is
                                // present, which makes the blank ID field a mandatory-field error
                                // that rejects the row.
                                ErrorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty. ", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + "OPC Expert was not able to import this record because field \"" + columns[j].ToFriendlyString() + "\" is mandatory"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \"" + columns[j].ToFriendlyString() + "\"");
                                LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 1).ToString() + " (No ProgID/Item ID was found)");
                            }


                        }



                    }
                }

                // The row is logged as created whenever SourceItemID is filled, even if the error
                // check below then rejects it.
                if (!String.IsNullOrEmpty(record.SourceItemID))
                    LogTrace.WriteInfo("Created record from Row: " + (headerOffset + 2).ToString() + " (" + record.SourceItemID + ")");


                // An error takes precedence: the row is left out of the result and any warning for
                // it is dropped unreported.
                if (!String.IsNullOrEmpty(ErrorString))
                {
                    ResourceInfo Enable = new ResourceInfo();
                    Enable.Source = "OPC Expert";
                    Enable.MessageLevel = ResourceInfo.Level.Error;
                    Enable.Description = ErrorString.Replace("<friendlyFileName>", friendlyFileName);
                    Enable.ErrorCode = 0x80000009;
                    ErrorMessages.Add(Enable);

                }
                else if (!String.IsNullOrEmpty(WarningString))
                {
                    ResourceInfo Homeserver = new ResourceInfo();
                    Homeserver.Source = "OPC Expert";
                    Homeserver.MessageLevel = ResourceInfo.Level.Warning;
                    Homeserver.Description = WarningString.Replace("<friendlyFileName>", friendlyFileName);
                    Homeserver.ErrorCode = 0x80000009;
                    WarningMessages.Add(Homeserver);

                    // A warning is reported but does not stop the row from being returned.
                    returnRows.Add(record);

                }
                else
                    returnRows.Add(record);

                // Both strings are cleared so that the next record starts with no carried-over
                // message.
                ErrorString = "";
                WarningString = "";

            }

            // The log reports the number of input rows, not the number of rows returned.
            LogTrace.WriteInfo("Returning after parsing " + Rows.Count().ToString() + " Rows");

            return returnRows;

        }


        /// <summary>
        /// Builds one ExcelItemSetup for every record, including rejected ones, so the caller must
        /// check ErrorOccurred and WarningOccurred. The checks follow CheckForCSVErrors, with these
        /// differences. The duplicate key leaves out SourceServerIdentifier. A repeated header
        /// column is an error. A blank SourceItemID, SourceProgID, DestinationItemID or
        /// DestinationProgID is always an error, with no exemptions. Message text keeps the
        /// "&lt;friendlyFileName&gt;" placeholder unreplaced.
        /// </summary>
        static List<ExcelItemSetup> GetItems(List<ExcelColumns.Column> columns, List<CsvFile> Rows, List<string> referenceRows, string sepKey)
        {
            // One entry per input record, in input order.
            List<ExcelItemSetup> setups = new List<ExcelItemSetup>();
            Dictionary<string, int> dupliateFinder = new Dictionary<string, int>();
            bool headerChecked = false;
            bool DestinationExported = false;
            List<ExcelColumns.Column> SeenColumns = new List<ExcelColumns.Column>();
            List<int> duplicateColumnsIndex = new List<int>();
            int headerOffset = 0;

            LogTrace.WriteInfo("Creating items from " + Rows.Count.ToString() + " found lines ");

            foreach (var record in Rows)
            {
                // A new setup is made for each record, so the flags and strings belong to one row.
                // Header messages land on the first record's setup.
                ExcelItemSetup itemSetup = new ExcelItemSetup();
                headerOffset++;
                if (!headerChecked)
                {

                    for (int j = 0; j < columns.Count; j++)
                    {
                        if (columns[j] == ExcelColumns.Column.Unknown)
                        {
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });
                            // Setting WarningOccurred on the first record's setup also stops that
                            // row's blank-field warnings from being recorded later, because the
                            // warning check requires the flag to be false.
                            itemSetup.WarningOccurred = true;

                            string warningString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains field \"{0}\" in its header (line 1 and character {1}), which OPC Expert does not recognize", columnName[j].Trim(
                                ' ', '\u0022'),
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                - columnName[j].Length + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Remove field \"" + columnName[j].Trim(' ', '\u0022') + "\" from file \"<friendlyFileName>\"");
                            itemSetup.SetWarningString(warningString);

                        }
                        else if (columns[j] == ExcelColumns.Column.Empty)
                        {
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });
                            itemSetup.WarningOccurred = true;

                            string warningString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains an empty field in its header (line 1 and character {0})",
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Fill in the missing field from file \"<friendlyFileName>\"");
                            itemSetup.SetWarningString(warningString);
                        }
                        else if (SeenColumns.Contains(columns[j]))
                        {
                            var columnName = referenceRows[0].Split(new[] { sepKey[0] });
                            // Here a repeated header column is an error on the first record's
                            // setup. Because blank-field checks run only while ErrorOccurred is
                            // false, that row's blank fields then produce no further messages.
                            itemSetup.ErrorOccurred = true;

                            string errorString = String.Format(String.Format("Problem: Import file \"<friendlyFileName>\" contains an duplicate field \"{0}\" in its header (line 1 and character {1})",
                                columnName[j],
                                referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(columnName[j]))
                                + 2
                                ) + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)" + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Review csv file \"<friendlyFileName>\" and correct any dulpicate fields");
                            itemSetup.SetErrorString(errorString);
                            // As in CheckForCSVErrors, the caller's list is changed so that the
                            // repeated column reads as Unknown.
                            columns[j] = ExcelColumns.Column.Unknown;
                            duplicateColumnsIndex.Add(j);
                        }
                        else
                        {
                            // This test looks at the whole list, as in the other method.
                            if (columns.Contains(ExcelColumns.Column.DestinationProgID) && columns.Contains(ExcelColumns.Column.DestinationItemID))
                                DestinationExported = true;
                            SeenColumns.Add(columns[j]);
                        }

                    }
                    headerChecked = true;

                }


                string dupString;

                // Example: with sepKey ",", no computer or destination columns, SourceItemID "T1"
                // and SourceProgID "P", the key is "T1,P". Rows that differ only in
                // SourceServerIdentifier therefore count as duplicates here, though not in
                // CheckForCSVErrors.
                if (columns.Contains(ExcelColumns.Column.SourceComputer))
                {
                    if (DestinationExported)
                    {
                        if (columns.Contains(ExcelColumns.Column.DestinationComputer))
                            dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID + sepKey + record.SourceComputer + sepKey + record.DestinationComputer;

                        else dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID + sepKey + record.SourceComputer;
                    }
                    else
                        dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.SourceComputer;
                }
                else if (DestinationExported)
                    dupString = record.SourceItemID + sepKey + record.SourceProgID + sepKey + record.DestinationItemID + sepKey + record.DestinationProgID;
                else
                    dupString = record.SourceItemID + sepKey + record.SourceProgID;



                // A duplicate row is still added to setups, carrying the error and an empty
                // ItemColumns.
                if (dupliateFinder.ContainsKey(dupString))
                {
                    itemSetup.ErrorOccurred = true;
                    var errorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine
                                + String.Format("Cause: The record on row (line) {0} uses the same Source ID and ProgID as the record on row (line) {1} and was not imported as a result", headerOffset + 1, dupliateFinder[dupString])
                                + Environment.NewLine + Environment.NewLine + "Suggested Action: Remove the duplicate data and import the file again");

                    if (DestinationExported)
                        errorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with duplicate information" + Environment.NewLine + Environment.NewLine
                    + String.Format("Cause: The record on row (line) {0} uses the same Source and Destination IDs (itemID and ProgID) as the record on row (line) {1} and was not imported as a result", headerOffset + 1, dupliateFinder[dupString])
                    + Environment.NewLine + Environment.NewLine + "Suggested Action: Remove the duplicate data and import the file again");


                    itemSetup.SetErrorString(errorString);
                    setups.Add(itemSetup);
                    LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 2).ToString() + " (Duplicate of " + dupliateFinder[dupString].ToString() + ")");

                    continue;
                }
                else
                {
                    // As in the other method, the key is stored before field checks, so even a row
                    // that fails later blocks its copies.
                    dupliateFinder.Add(dupString, headerOffset + 2);
                }



                // Fills ItemColumns with the non-blank fields and records at most one blank-field
                // warning and one error for the row.
                for (int j = 0; j < columns.Count; j++)
                {

                    // Unlike CheckForCSVErrors, Unknown and Empty columns are not skipped before
                    // the blank check. A blank one can raise a warning, and a filled one goes into
                    // ItemColumns.
                    if (duplicateColumnsIndex.Contains(j))
                    {
                        continue;
                    }
                    var tempField = record.GetValueFromRecord(columns[j]);
                    if (String.IsNullOrEmpty(tempField))
                    {
                        // Same position calculation as in CheckForCSVErrors. Example: line "a,,c"
                        // with j = 1 blank gives 3.
                        var totalLineLocation = 0;
                        if (columns.Count - 1 == j)
                            totalLineLocation = referenceRows[headerOffset].Length + 1;
                        else if (j != 0)
                            totalLineLocation = 2 + referenceRows[headerOffset].IndexOf(sepKey, referenceRows[headerOffset].LastIndexOf(record.GetValueFromRecord(columns[j - 1])));
                        else
                            totalLineLocation = 1;

                        // Only the first warning and the first error in a row are recorded. After
                        // an error, blank fields are skipped without any message.
                        if (!itemSetup.ErrorOccurred)
                        {
                            // These four kinds are mandatory. Every other kind is either allowed
                            // blank silently or warned about.
                            if (columns[j] != ExcelColumns.Column.SourceItemID &&
                                        columns[j] != ExcelColumns.Column.SourceProgID &&
                                        columns[j] != ExcelColumns.Column.DestinationItemID &&
                                        columns[j] != ExcelColumns.Column.DestinationProgID
                                        )
                            {
                                // The listed kinds may be blank with no message. Any other blank
                                // kind warns once per row.
                                if (
                                    columns[j] != ExcelColumns.Column.SourceAppID &&
                                    columns[j] != ExcelColumns.Column.SourceItemLocation &&
                                    columns[j] != ExcelColumns.Column.DestinationAppID &&
                                    columns[j] != ExcelColumns.Column.Value &&
                                    columns[j] != ExcelColumns.Column.ModbusBackendInterfacee &&
                                    columns[j] != ExcelColumns.Column.ModbusAddress &&
                                    columns[j] != ExcelColumns.Column.Port &&
                                    !itemSetup.WarningOccurred
                                            )
                                {
                                    itemSetup.WarningOccurred = true;
                                    string warningString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty.", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + " OPC Expert automatically set this field to a default value. Note this is only a warning and not an error because field \"" + columns[j].ToFriendlyString() + "\" is optional"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure OPC Expert’s choice is appropriate");
                                    itemSetup.SetWarningString(warningString);
                                }

                            }
                            else
                            {
                                // A blank mandatory field marks the row as failed. The setup is
                                // still returned, with whatever fields were collected up to this
                                // column.
                                itemSetup.ErrorOccurred = true;
                                string errorString = String.Format("Problem: Import file \"<friendlyFileName>\" includes a record with a blank field" + Environment.NewLine + Environment.NewLine
                                            + String.Format("Cause: Field \"{0}\" (line {1} and character {2}) is empty. ", columns[j].ToFriendlyString(), headerOffset + 1, totalLineLocation)
                                            + "OPC Expert was not able to import this record because field \"" + columns[j].ToFriendlyString() + "\" is mandatory"
                                            + Environment.NewLine + Environment.NewLine
                                            + "Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \"" + columns[j].ToFriendlyString() + "\"");
                                itemSetup.SetErrorString(errorString);

                                LogTrace.WriteError("Could not create record from Row: " + (headerOffset + 1).ToString() + " (No ProgID/Item ID was found)");
                            }
                        }

                        // Blank fields never enter ItemColumns, so a missing key means the field
                        // was blank or its column was a repeat.
                        continue;
                    }

                    // Dictionary.Add throws on a repeated key. Valid kinds are unique after the
                    // header pass because repeats are skipped, so only Unknown and Empty can occur
                    // more than once. For those, the first value is kept.
                    if ((columns[j] == ExcelColumns.Column.Unknown || columns[j] == ExcelColumns.Column.Empty) && itemSetup.ItemColumns.ContainsKey(columns[j]))
                        continue;

                    itemSetup.ItemColumns.Add(columns[j], tempField);
                }

                // Added whether or not an error occurred, so every record yields exactly one
                // setup.
                setups.Add(itemSetup);
                // The log quotes the row as headerOffset + 2, the same numbering stored in
                // dupliateFinder.
                if (itemSetup.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID))
                    LogTrace.WriteInfo("Created record from Row: " + (headerOffset + 2).ToString() + " (" + itemSetup.ItemColumns[ExcelColumns.Column.SourceItemID] + ")");


            }

            // Every record adds exactly one setup, so this count equals Rows.Count.
            LogTrace.WriteInfo("Returning after parsing " + setups.Count().ToString() + " Rows");

            return setups;

        }

    }
}
