/*
 * Turns parsed CSV import data into the resource tree and the per-row item setups used by the
 * Excelxml import. CreateOriginalItems walks each bridge record and fills in missing type,
 * location and name fields on the record itself. It then finds or creates the computer, server and
 * branches that form the item's parent chain and attaches an active, enabled item beneath them.
 * GetItemsOldAug checks the header once, then checks each data row's cell count, a duplicate key
 * built from its identifying columns, and its blank fields. It produces exactly one ExcelItemSetup
 * per row, with warnings or errors attached. The tree builder reuses parents by searching the list
 * it is building, so records that share a computer or server share one node.
 */
using CommonInterfaces;
using CsvClassLibrary;
using Debugging;
using Resources.Extensions;
using Resources.InterProcess;
using RpnParser;
using SparkplugBDataExchange;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {


        /// <summary>
        /// Builds the flat resource list for an import, with each newly created resource placed
        /// after its parents. Bridge records are changed in place as missing fields are derived.
        /// Returns null, discarding everything built so far, as soon as a server cannot be created
        /// for any record.
        /// </summary>
        private static List<Resource> CreateOriginalItems(ENetwork entirenetwork, EComputer localcomputer, List<CsvBridgeFile> bridgeitems)
        {
            // Seeding with the network and local computer lets later records find the local
            // computer by browse path instead of creating a second node for it.
            var newItemList = new List<Resource> { entirenetwork, localcomputer };

            foreach (CsvBridgeFile bridge in bridgeitems)
            {
                string computer = "";
                string serverprogid = "";

                // If a Mqtt Item ID, then set the correct SourceItemType on the csv record.
                if (string.IsNullOrEmpty(bridge.SourceItemType) && !string.IsNullOrEmpty(bridge.SourceProgID) && bridge.SourceProgID.Contains(":"))
                {
                    string[] sourceProgIDSplit = bridge.SourceProgID.Split(':');
                    // Example: a ProgID of "broker:1883" or "broker:8883" is split into a host
                    // part and a port part and gets the MqttItem type name, which the computer
                    // resolution below then uses to take the host.
                    if (sourceProgIDSplit.Count() == 2 && sourceProgIDSplit[1].Equals("1883") || sourceProgIDSplit[1].Equals("8883"))
                    {
                        bridge.SourceItemType = typeof(MqttItem).FullName;
                    }
                }
                if (!string.IsNullOrEmpty(bridge.SourceComputer))
                {
                    //"SourceComputer" is expected to be either "localhost" or "" for Local, and "hostname" or "@hostname" for remote (Same as the CLI)
                    computer = bridge.SourceComputer;
                }
                else if (!string.IsNullOrWhiteSpace(bridge.SourceItemType) && bridge.SourceItemType.ToLower() == typeof(MqttItem).FullName.ToLower() && !string.IsNullOrWhiteSpace(bridge.SourceProgID))
                {
                    //if its mqtt or has the classpath to that type
                    computer = bridge.SourceProgID.Split(':').FirstOrDefault();
                }
                else if (!string.IsNullOrWhiteSpace(bridge.SourceProgID) && Uri.TryCreate(bridge.SourceProgID, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri)
                {
                    //if its a well formatted uri like http://hostname/path or opc.tcp://hostname:4843/AN_OPCUA_ADDRESS
                    computer = uri.Host;
                }
                else
                {
                    computer = "localhost";
                }

                //If its localhost replace it with the actual name for clarity
                if (computer.ToLower() == "localhost")
                {
                    // The comparison ignores case, so "LocalHost" is also replaced before the
                    // computer lookup below.
                    computer = Environment.MachineName;
                }

                serverprogid = bridge.SourceProgID;
                // Holds the deepest parent found so far; it stays null when the record has no
                // ProgID and is then passed to CheckForItemBridge as null.
                Resource cachedParentA = null;

                //we either found a computer already existing or we created a new one
                EComputer cparent = newItemList.FirstOrDefault(r => r.BrowsePath.ToLower() == computer.ToLower()) as EComputer;
                // A new computer is registered both with the network and in the returned list, so
                // later records with the same name, compared case-insensitively, reuse it.
                if (cparent == null)
                {
                    cparent = new EComputer(entirenetwork, computer);
                    entirenetwork.Computers.Add(cparent);
                    newItemList.Add(cparent);
                }

                if (!string.IsNullOrWhiteSpace(serverprogid))
                {
                    // Four lookups are tried in order, each limited to servers on this computer
                    // and comparing case-insensitively: ProgID among servers already in the list,
                    // ProgID among the computer's servers, Url among the computer's servers, then
                    // Url among servers in the list. A ProgID match wins over a Url match.
                    EServer cserver = (EServer)newItemList.Where(r => r is EServer).FirstOrDefault(s =>
                            (s as EServer).ProgID.ToLower() == serverprogid.ToLower() && (s as EServer).Computer.BrowsePath.ToLower() == computer.ToLower())
                        ?? cparent.Servers.Where(r => r != null).FirstOrDefault(s => s.ProgID.ToLower() == serverprogid.ToLower() && s.Computer.BrowsePath.ToLower() == computer.ToLower())
                        ?? cparent.Servers.Where(r => r != null).FirstOrDefault(s => s.Url.ToLower() == serverprogid.ToLower() && s.Computer.BrowsePath.ToLower() == computer.ToLower())
                        ?? (EServer)newItemList.Where(r => r is EServer).FirstOrDefault(s => (s as EServer).Url.ToLower() == serverprogid.ToLower() && (s as EServer).Computer.BrowsePath.ToLower() == computer.ToLower());

                    if (cserver == null)
                    {
                        // A server is created only when no lookup matched; if creation fails, the
                        // whole method returns null rather than skipping this one record.
                        cserver = CreateServer(cparent, bridge, true);
                        if (cserver == null)
                            return null; //this only occurs if the progid is invalid (similar DA/UA/ACC), or the destination was blank (typical of import)
                        // Virtual servers still join the returned list and become the item's
                        // parent, but they are not added to the computer's Servers. Later records
                        // therefore reach them only through the list lookups.
                        if (!(cserver is EVirtualServer))
                        {
                            cparent.Servers.Add(cserver);

                            // Flags the computer as having servers once its first non-virtual
                            // server is attached.
                            if (cparent.State != EComputer.ComputerState.ServerArePresent)
                                cparent.State = EComputer.ComputerState.ServerArePresent;
                        }
                        newItemList.Add(cserver);
                    }
                    // The server is the item's parent unless branches are found below it.
                    cachedParentA = cserver;

                    #region ensure mqtt items assign its sourceitemtype if it only uses hostname

                    //due to some csv template files still using mqtt:ProgID don't append mode will not
                    //apply the source item type correctly
                    if (cserver is RestApiServer && string.IsNullOrWhiteSpace(bridge.SourceItemType))
                    {
                        // A REST API server implies REST API items when the record names no type.
                        // This must run before the location step below, which reads
                        // SourceItemType.
                        bridge.SourceItemType = typeof(RestApiItem).FullName;
                    }

                    // Derives a missing location from the item ID, using the MQTT rule or the REST
                    // API rule depending on the type. Other types keep an empty location and get
                    // no branches.
                    if (string.IsNullOrWhiteSpace(bridge.SourceItemLocation))
                    {
                        if (!string.IsNullOrWhiteSpace(bridge.SourceItemType))
                        {
                            if (bridge.SourceItemType.ToLower() == typeof(MqttItem).FullName.ToLower())
                            {
                                if (!string.IsNullOrWhiteSpace(bridge.SourceItemID))
                                {
                                    bridge.SourceItemLocation = MqttItem.ItemIDToLocation(bridge.SourceItemID);
                                }
                            }
                            if (bridge.SourceItemType.ToLower() == typeof(RestApiItem).FullName.ToLower())
                            {
                                if (!string.IsNullOrWhiteSpace(bridge.SourceItemID))
                                {
                                    bridge.SourceItemLocation = RestApiItem.GetSourceItemLocation(bridge.SourceItemID);
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(bridge.SourceItemLocation))
                    {
                        // CheckForBranches returns the branches for the location path; each one
                        // not yet listed is added once, and the last one returned becomes the
                        // item's parent.
                        List<EBranch> newCBranches = CheckForBranches(cserver, bridge.SourceItemLocation, false);
                        foreach (EBranch cbranch in newCBranches)
                        {
                            if (!newItemList.Contains(cbranch)) newItemList.Add(cbranch);
                            cachedParentA = cbranch;
                        }
                    }
                    // A missing name is derived from the item ID with the REST API rule, whatever
                    // the item type is.
                    if (string.IsNullOrWhiteSpace(bridge.SourceItemName))
                    {
                        if (!string.IsNullOrWhiteSpace(bridge.SourceItemID))
                        {
                            bridge.SourceItemName = RestApiItem.GetItemSourceName(bridge.SourceItemID);
                        }
                    }

                    #endregion ensure mqtt items assign its sourceitemtype if it only uses hostname
                }

                // An item is created even for records without a ProgID, with a null parent. Each
                // item is added without a duplicate check, so the list gets one item per record.
                EItem locitem = CheckForItemBridge(cachedParentA, bridge, updateca: true);

                locitem.Active = true;
                locitem.Enabled = true;
                newItemList.Add(locitem);
            }
            // The list holds the seeded network and computer, followed by each new node in
            // creation order.
            return newItemList;
        }

        /// <summary>
        /// Validates parsed CSV rows and turns each into an ExcelItemSetup. columns gives the
        /// meaning of each index, Rows holds the split data rows, and referenceRows holds the raw
        /// lines with the header at index 0. So data row i is raw line i+1 and file line i+2. Rows
        /// with problems carry error text instead of being dropped. columns is changed in place
        /// when duplicate headers are relabelled.
        /// </summary>
        private static List<ExcelItemSetup> GetItemsOldAug(List<ExcelColumns.Column> columns, List<List<string>> Rows, List<string> referenceRows, char sepKey)
        {
            var itemSetups = new List<ExcelItemSetup>();
            // Maps each row key to the file line where it was first seen, for use in the duplicate
            // message.
            var foundKeys = new Dictionary<string, int>();
            bool headerChecked = false;
            bool hasDestination = false;
            // Columns already seen in the header. Unknown and Empty never enter it, so repeats of
            // those are not reported as duplicates.
            var knownColumns = new List<ExcelColumns.Column>();
            // Indexes of repeated header columns; their cells are skipped when filling
            // ItemColumns.
            var duplicateColumnIndexes = new List<int>();

            LogTrace.WriteInfo("Creating items from " + Rows.Count + " found lines ");
            foreach (List<string> row in Rows)
            {
                var setup = new ExcelItemSetup();
                int rowIndex = Rows.IndexOf(row);
                string key;

                // The header is checked once, while the first row is handled, so header warnings
                // and errors are attached to the first row's setup.
                if (!headerChecked)
                {
                    for (int col = 0; col < columns.Count; col++)
                    {
                        if (columns[col] == ExcelColumns.Column.Unknown)
                        {
                            // The raw header is split again with the separator so the message can
                            // quote the field's original text.
                            string[] headerFields = referenceRows[0].Split(sepKey);
                            setup.WarningOccurred = true;
                            string warning = string.Format($"Problem: Import file \"<friendlyFileName>\" contains field \"{headerFields[col].Trim(' ', '"')}\" in its header (line 1 and character {referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(headerFields[col])) - headerFields[col].Length + 2}), which OPC Expert does not recognize"
                                + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"
                                + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Remove field \"" + headerFields[col].Trim(' ', '"') + "\" from file \"<friendlyFileName>\"");
                            setup.SetWarningString(warning);
                        }
                        else if (columns[col] == ExcelColumns.Column.Empty)
                        {
                            string[] headerFields = referenceRows[0].Split(sepKey);
                            setup.WarningOccurred = true;
                            string warning = string.Format($"Problem: Import file \"<friendlyFileName>\" contains an empty field in its header (line 1 and character {referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(headerFields[col])) + 2}"
                                + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"
                                + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Fill in the missing field from file \"<friendlyFileName>\"");
                            setup.SetWarningString(warning);
                        }
                        else if (knownColumns.Contains(columns[col]))
                        {
                            string[] headerFields = referenceRows[0].Split(sepKey);
                            setup.ErrorOccurred = true;
                            string error = string.Format($"Problem: Import file \"<friendlyFileName>\" contains an duplicate field \"{headerFields[col].Trim(' ', '"')}\" in its header (line 1 and character {referenceRows[0].IndexOf(",", referenceRows[0].IndexOf(headerFields[col])) + 2}"
                                + Environment.NewLine + Environment.NewLine
                                + "Cause: OPC Expert’s valid fields are available through the main menu at (File -> Import/Export -> Export CSV)"
                                + Environment.NewLine + Environment.NewLine
                                + "Recommended action: Review csv file \"<friendlyFileName>\" and correct any dulpicate fields");
                            setup.SetErrorString(error);
                            // Relabelling the repeat as Unknown keeps the cell lookup and the key
                            // below reading only the first column with that label.
                            columns[col] = ExcelColumns.Column.Unknown;
                            duplicateColumnIndexes.Add(col);
                        }
                        else
                        {
                            // Destination fields count toward the key only when both the
                            // destination ProgID and ItemID columns exist.
                            if (columns.Contains(ExcelColumns.Column.DestinationProgID) && columns.Contains(ExcelColumns.Column.DestinationItemID)) hasDestination = true;
                            knownColumns.Add(columns[col]);
                        }
                    }
                    headerChecked = true;
                }

                // Rows with missing or extra cells get an error setup and are never keyed, so they
                // cannot make later rows look like duplicates.
                if (row.Count < columns.Count)
                {
                    setup.ErrorOccurred = true;
                    string error = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item that does not have all required columns entered"
                        + Environment.NewLine + Environment.NewLine
                        + $"Cause: Item located on row (line) {rowIndex + 2} does not have all of its expected fields filled"
                        + Environment.NewLine + Environment.NewLine
                        + "Suggested Action: Fill in the missing information for this item and import the file again");
                    setup.SetErrorString(error);
                    itemSetups.Add(setup);
                    LogTrace.WriteError("Could not create item from Row: " + (rowIndex + 2) + " (mismatch of number of columns)");
                }
                else if (row.Count > columns.Count)
                {
                    setup.ErrorOccurred = true;
                    string error = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item with extra information"
                        + Environment.NewLine + Environment.NewLine
                        + $"Cause: Item located on row (line) {rowIndex + 2} and character {referenceRows[rowIndex + 1].LastIndexOf(row[row.Count - 1])} contains information OPC Expert is unable to categorize because OPC Expert only expects {columns.Count} fields (columns) and this item has {row.Count} fields"
                        + Environment.NewLine + Environment.NewLine
                        + "Recommended action: Remove all extra information for this item and import the file again");
                    setup.SetErrorString(error);
                    itemSetups.Add(setup);
                    LogTrace.WriteError("Could not create item from Row: " + (rowIndex + 2) + " (mismatch of number of columns)");
                }
                else
                {
                    // Reads the cell under the first column with that label. Relabelled duplicates
                    // are therefore never read here; a column the rows do not have reads as null.
                    Func<ExcelColumns.Column, string> cell = column => columns.Contains(column) ? row[columns.IndexOf(column)] : null;
                    // Key parts are joined with the file's own separator. Example with only source
                    // columns and separator ',': item ID "Tag1" and ProgID "Srv.1" give the key
                    // "Tag1,Srv.1". A missing column adds an empty part, since string.Join writes
                    // null as empty.
                    string separator = sepKey.ToString();

                    if (columns.Contains(ExcelColumns.Column.SourceComputer))
                    {
                        if (hasDestination)
                        {
                            if (columns.Contains(ExcelColumns.Column.DestinationComputer))
                                key = string.Join(separator, cell(ExcelColumns.Column.SourceItemID), cell(ExcelColumns.Column.SourceProgID), cell(ExcelColumns.Column.DestinationItemID), cell(ExcelColumns.Column.DestinationProgID), cell(ExcelColumns.Column.SourceComputer), cell(ExcelColumns.Column.DestinationComputer));
                            else
                                key = string.Join(separator, cell(ExcelColumns.Column.SourceItemID), cell(ExcelColumns.Column.SourceProgID), cell(ExcelColumns.Column.DestinationItemID), cell(ExcelColumns.Column.DestinationProgID), cell(ExcelColumns.Column.SourceComputer));
                        }
                        else
                        {
                            key = string.Join(separator, cell(ExcelColumns.Column.SourceItemID), cell(ExcelColumns.Column.SourceProgID), cell(ExcelColumns.Column.SourceComputer));
                        }
                    }
                    else if (hasDestination)
                    {
                        key = string.Join(separator, cell(ExcelColumns.Column.SourceItemID), cell(ExcelColumns.Column.SourceProgID), cell(ExcelColumns.Column.DestinationItemID), cell(ExcelColumns.Column.DestinationProgID));
                    }
                    else
                    {
                        key = string.Join(separator, cell(ExcelColumns.Column.SourceItemID), cell(ExcelColumns.Column.SourceProgID));
                    }

                    // A repeated key is reported against the first line that used it, and the
                    // row's fields are not copied.
                    if (foundKeys.ContainsKey(key))
                    {
                        setup.ErrorOccurred = true;
                        string error = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item with duplicate information"
                            + Environment.NewLine + Environment.NewLine
                            + $"Cause: The item on row (line) {rowIndex + 2} uses the same Source ID and ProgID as the item on row (line) {foundKeys[key]} and was not imported as a result"
                            + Environment.NewLine + Environment.NewLine
                            + "Suggested Action: Remove the duplicate data and import the file again");
                        if (hasDestination)
                            error = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item with duplicate information"
                                + Environment.NewLine + Environment.NewLine
                                + $"Cause: The item on row (line) {rowIndex + 2} uses the same Source and Destination IDs (itemID and ProgID) as the item on row (line) {foundKeys[key]} and was not imported as a result"
                                + Environment.NewLine + Environment.NewLine
                                + "Suggested Action: Remove the duplicate data and import the file again");
                        setup.SetErrorString(error);
                        itemSetups.Add(setup);
                        LogTrace.WriteError("Could not create item from Row: " + (rowIndex + 2) + " (Duplicate of " + foundKeys[key] + ")");
                    }
                    else
                    {
                        // The stored value is the file line number; for example, data row 0 is
                        // stored as 2.
                        foundKeys.Add(key, rowIndex + 2);
                        for (int col = 0; col < columns.Count; col++)
                        {
                            // Skipping relabelled repeats means ItemColumns.Add below never
                            // receives a known column twice.
                            if (duplicateColumnIndexes.Contains(col))
                                continue;

                            // Only null or empty cells count as blank; cells holding only
                            // whitespace are kept as values.
                            if (string.IsNullOrEmpty(row[col]))
                            {
                                int position;
                                // The one-based character position of the blank cell in the raw
                                // line. It is one past the line's end for the last cell, the
                                // position after the previous cell's separator otherwise, or 1 for
                                // the first cell.
                                if (row.Count - 1 == col)
                                    position = referenceRows[rowIndex + 1].Length + 1;
                                else if (col != 0)
                                    position = referenceRows[rowIndex + 1].IndexOf(sepKey, referenceRows[rowIndex + 1].LastIndexOf(row[col - 1])) + 2;
                                else
                                    position = 1;

                                string friendlyName = columns[col].ToFriendlyString();
                                // A blank source or destination ItemID or ProgID is an error; any
                                // other blank field is only a warning. The setup is added either
                                // way, with the matching flag set.
                                if (columns[col] != ExcelColumns.Column.SourceItemID && columns[col] != ExcelColumns.Column.SourceProgID && columns[col] != ExcelColumns.Column.DestinationItemID && columns[col] != ExcelColumns.Column.DestinationProgID)
                                {
                                    setup.WarningOccurred = true;
                                    string warning = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item with a blank field"
                                        + Environment.NewLine + Environment.NewLine
                                        + $"Cause: Field \"{friendlyName}\" (line {rowIndex + 2} and character {position}) is empty. OPC Expert automatically set this field to a default value. Note this is only a warning and not an error because field \"{friendlyName}\" is optional"
                                        + Environment.NewLine + Environment.NewLine
                                        + "Recommended action: Review \"<friendlyFileName>\" and ensure OPC Expert’s choice is appropriate");
                                    setup.SetWarningString(warning);
                                }
                                else
                                {
                                    setup.ErrorOccurred = true;
                                    string error = string.Format("Problem: Import file \"<friendlyFileName>\" includes an item with a blank field"
                                        + Environment.NewLine + Environment.NewLine
                                        + $"Cause: Field \"{friendlyName}\" (line {rowIndex + 2} and character {position}) is empty. OPC Expert was not able to import this item because field \"{friendlyName}\" is mandatory"
                                        + Environment.NewLine + Environment.NewLine
                                        + "Recommended action: Review \"<friendlyFileName>\" and ensure to enter information for field \"" + friendlyName + "\"");
                                    setup.SetErrorString(error);
                                    LogTrace.WriteError("Could not create item from Row: " + (rowIndex + 2) + " (No ProgID/Item ID was found)");
                                }
                            }
                            else
                            {
                                // Unknown and Empty columns can appear more than once. Only the
                                // first value for each is kept, which also keeps the dictionary
                                // Add from throwing on a repeated key.
                                if ((columns[col] == ExcelColumns.Column.Unknown || columns[col] == ExcelColumns.Column.Empty) && setup.ItemColumns.ContainsKey(columns[col]))
                                    continue;
                                setup.ItemColumns.Add(columns[col], row[col]);
                            }
                        }
                        itemSetups.Add(setup);
                        // A row with a blank source item ID logs an empty ID.
                        string sourceItemId = setup.ItemColumns.ContainsKey(ExcelColumns.Column.SourceItemID) ? setup.ItemColumns[ExcelColumns.Column.SourceItemID] : "";
                        LogTrace.WriteInfo("Created item from Row: " + (rowIndex + 2) + " (" + sourceItemId + ")");
                    }
                }
            }
            // The count always equals Rows.Count, because every branch above adds exactly one
            // setup.
            LogTrace.WriteInfo("Returning after parsing " + itemSetups.Count() + " Rows");
            return itemSetups;
        }
    }
}
