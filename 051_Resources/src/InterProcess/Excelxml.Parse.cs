/*
 * Reads comma-separated import files into items and places them in a tree of computers, servers
 * and a network, then returns every resource as one flat list. The two file parsers first seed a
 * table with the resources that already exist, read the whole file into memory through CsvHelper,
 * and map the header names to known columns. If bridge columns are present they hand the file to
 * the bridge parser; otherwise they check the mandatory columns and create the items row by row.
 * Rows that carry a calculation name are held back and turned into virtual items afterwards, and
 * errors on single rows become messages rather than exceptions. The third routine does the same
 * for lines that are already in memory and have no header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using static Resources.Extensions.Extensions;
using CsvHelper.Configuration;
using System.Globalization;


namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>
        /// Parses with the ExcelItemSetup pipeline (GetItems and CreateItem) rather than CsvFile
        /// records, and gives up to the ParseCSVFileOldAug parser when CsvHelper rejects the data.
        /// The results come back through the returned list and the two message lists. Missing
        /// mandatory columns and file errors are thrown instead.
        /// </summary>
        public static List<Resource> ParseCSVFileOldExcelItemSetup(EComputer localcomputer, ENetwork entirenetwork, string filename, out List<ResourceInfo> ErrorMessages, out List<ResourceInfo> WarningMessages)
        {
            // The lookup table that CreateItem and CreateVirtualItem extend by reference. Existing
            // computers and servers are seeded here so that rows naming them attach to them
            // instead of making duplicates.
            Dictionary<string, Resource> LocationToResource = new Dictionary<string, Resource>();
            ErrorMessages = new List<ResourceInfo>();
            WarningMessages = new List<ResourceInfo>();


            List<string> Headerrow = new List<string>();
            List<string> DataRow = new List<string>();
            List<CsvFile> PossibleItem = new List<CsvFile>();

            Excelxml ell = new Excelxml();
            string delimiter = null;

            string friendlyFileName = System.IO.Path.GetFileName(filename);

            // Only the local computer's key is lowercased; network computers are keyed by their
            // BrowsePath as it stands. Dictionary.Add throws on a repeated key, so every seeded
            // key must be distinct.
            LocationToResource.Add(localcomputer.BrowsePath.ToLower(), localcomputer as Resource);

            foreach (EServer Server in localcomputer.Servers)
            {
                // Servers are keyed by GetIdentifier, not BrowsePath. Virtual servers are left out
                // of the table.
                if (!(Server is EVirtualServer))
                    LocationToResource.Add(Server.GetIdentifier(), Server as Resource);
            }
            LocationToResource.Add(entirenetwork.BrowsePath, entirenetwork as Resource);

            foreach (EComputer computer in entirenetwork.Computers)
            {
                LocationToResource.Add(computer.BrowsePath, computer as Resource);
                foreach (EServer Server in computer.Servers)
                {
                    if (!(Server is EVirtualServer))
                        LocationToResource.Add(Server.GetIdentifier(), Server as Resource);
                }
            }


            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing. The contents are copied into memory so that the file
                    // handle is released before parsing.
                    using (System.IO.FileStream file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        file.CopyTo(ms);
                        {

                            // The reader starts with UTF-8 but honours a byte-order mark if the
                            // file has one.
                            using (System.IO.StreamReader stream = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8, true))
                            {

                                delimiter = DetectDelimiter(stream);


                                // Peek makes the reader fill its buffer, so CurrentEncoding
                                // reflects any byte-order mark that was detected.
                                stream.Peek();
                                var enc = stream.CurrentEncoding;

                                // Headers are lowercased and stripped of quote characters before
                                // matching, so "Source ItemID" and "\"source itemid\"" map to the
                                // same member. With MissingFieldFound set to null, columns absent
                                // from the file leave their fields unset instead of throwing.
                                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                                {
                                    PrepareHeaderForMatch = argas => argas.Header.ToLower().Trim(new[] { '\"' }),
                                    Delimiter = delimiter,
                                    TrimOptions = CsvHelper.Configuration.TrimOptions.InsideQuotes,
                                    NewLine = "\r\n",
                                    MissingFieldFound = null,
                                    HasHeaderRecord = true
                                };
                                using (var csv = new CsvHelper.CsvReader(stream, config))
                                {
                                    var RecordIs = false;

                                    while (csv.Read())
                                    {
                                        // On the first pass the raw record is stored before
                                        // GetRecord runs, so DataRow ends up one entry longer than
                                        // PossibleItem and begins with that first line. GetItems
                                        // receives both lists together and relies on this layout.
                                        if (!RecordIs)
                                        {
                                            DataRow.Add(csv.Parser.RawRecord.Trim(new char[] { '\r', '\n', ' ' }));
                                            RecordIs = true;
                                        }


                                        PossibleItem.Add(csv.GetRecord<CsvFile>());

                                        DataRow.Add(csv.Parser.RawRecord.Trim(new char[] { '\r', '\n', ' ' }));
                                    }

                                    // HeaderRecord is read only after the loop, once GetRecord has
                                    // consumed the header.
                                    Headerrow = csv.HeaderRecord.ToList();
                                }
                            }

                        }
                    }
                }
                Debugging.LogTrace.WriteInfo("Read line data from " + System.IO.Path.GetFileName(filename) + " and found " + PossibleItem.Count().ToString() + " rows");
            }
            catch (System.IO.IOException ex)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());
                throw ex;
            }
            catch (CsvHelper.BadDataException)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file using CSVHelper, unsuported encoder");
                try
                {
                    // CsvHelper rejected the bytes, so the same arguments go to the older parser.
                    // If that parser also fails, its error is replaced by an ArgumentException
                    // asking the user to save the file as UTF-8.
                    return ParseCSVFileOldAug(localcomputer, entirenetwork, filename, out ErrorMessages, out WarningMessages);
                }
                catch (Exception)
                {
                    throw new System.ArgumentException("Problem: OPC Expert is unable to process file " + filename + Environment.NewLine +
                        "Cause: OPC Expert does not support encoding type for file " + filename + Environment.NewLine +
                        "Suggested Action: Save above file using \"UTF-8\" encoding");
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());
                throw ex;
            }


            // The legacy header "source item type" is renamed in Headerrow before GetColumns runs,
            // so it maps to the Source Server Type column. A warning also says the file will be
            // renamed on its next write.
            foreach (string s in Headerrow)
                if (s.ToLower() == ("source item type"))
                {
                    Headerrow[Headerrow.IndexOf(s)] = "Source Server Type";
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Warning;
                    message.Description = "The field \"Source Item Type\" was found while parseing file \"" + friendlyFileName + "\"" +
                        Environment.NewLine + "\"Source Item Type\" is no longer supported and has been replaced with \"Source Server Type\"" +
                        Environment.NewLine + "The Field \"Source Item Type\" will be renamed the next time the file is written to";
                    message.ErrorCode = 0x80004010;
                    WarningMessages.Add(message);
                    // The break ends the enumeration straight after the list element is replaced;
                    // List<T> would throw if enumeration went on after that write. Only the first
                    // matching header is renamed.
                    break;
                }
            List<ExcelColumns.Column> Columns = GetColumns(Headerrow);

            // Bridge columns send the whole file to ParseBridgeCSVFile. The table built above is
            // discarded in that case.
            if (IsVirtualItems(Columns))//might actually be a bridge file
            {

                EVirtualServer sender = new EVirtualServer(localcomputer, "Bridge Server");
                localcomputer.Servers.Add(sender);
                // The fresh network replaces only this method's local parameter; the caller's
                // network object is not swapped out. The bridge server, however, is added to the
                // caller's local computer.
                entirenetwork = new ENetwork(null, "Entire Network");

                Debugging.LogTrace.WriteInfo("Found bridge parameters, switching to bridge parse");

                return ParseBridgeCSVFile(localcomputer, entirenetwork, filename, out ErrorMessages, out WarningMessages);
            }

            // Every missing mandatory column is collected first, so a single MissingFieldException
            // reports all of them, with one paragraph per field.
            var MissingfieldErrors = CheckForRequiredSingleItemHeaders(Columns);

            string ExceptionMessage = "";
            foreach (var MissingField in MissingfieldErrors)
            {
                var Mess = "Problem: Import file \"" + friendlyFileName + "\" does not contain mandatory field \"" + MissingField.ToFriendlyString() + "\"" + Environment.NewLine + Environment.NewLine +
                        "Cause: Field \"" + MissingField.ToFriendlyString() + "\" is necessary to uniquely identify an item" + Environment.NewLine + Environment.NewLine +
                        "Recomended action: Ensure file \"" + friendlyFileName + "\" includes field \"" + MissingField.ToFriendlyString() + "\"";
                Debugging.LogTrace.WriteError(Mess);
                ExceptionMessage = ExceptionMessage + Mess + Environment.NewLine;
            }
            if (MissingfieldErrors.Count > 0) throw new MissingFieldException(ExceptionMessage);


            List<ExcelItemSetup> Items = GetItems(Columns, PossibleItem, DataRow, delimiter);
            // Rows that failed in GetItems are split off and removed from Items, so only clean
            // rows reach CreateItem. The failed rows are kept to build error messages and to
            // decide on the clean export further down.
            List<ExcelItemSetup> ErrorParsingSomething = Items.Where(s => s.ErrorOccurred == true).ToList();
            Items.RemoveAll(s => s.ErrorOccurred == true);

            if (ErrorParsingSomething.Count > 0)
            {
                string allerrors = "";
                foreach (var error in ErrorParsingSomething)
                {
                    allerrors = allerrors + error.Errors + Environment.NewLine;
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Error;
                    // GetItems writes the placeholder "<friendlyFileName>" into its texts; it is
                    // replaced here by the file name without its directory.
                    message.Description = error.Errors.Replace("<friendlyFileName>", friendlyFileName);
                    message.ErrorCode = 0x80004009;
                    ErrorMessages.Add(message);
                }
                Debugging.LogTrace.WriteError("17051610 - There was an error trying to parse the csv file. Exception: " + allerrors);
            }

            // Warning rows stay in Items and are still created; they only add a message to
            // WarningMessages.
            List<ExcelItemSetup> WarningParsingSomething = Items.Where(s => s.WarningOccurred == true).ToList();
            if (WarningParsingSomething.Count > 0)
            {
                string allerrors = "";
                foreach (var error in WarningParsingSomething)
                {
                    allerrors = allerrors + error.Errors + Environment.NewLine;
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Warning;
                    message.Description = error.Warnings.Replace("<friendlyFileName>", friendlyFileName);
                    message.ErrorCode = 0x80004010;
                    WarningMessages.Add(message);
                }
                Debugging.LogTrace.WriteError("17051610 - There was an error trying to parse the csv file. Exception: " + allerrors);
            }


            // With no usable rows, the caller gets back just the seeded computers, servers and
            // network.
            if (Items.Count == 0) return LocationToResource.Values.ToList();

            Dictionary<EServer, List<EItem>> Mapping = new Dictionary<EServer, List<EItem>>();
            Dictionary<string, List<ExcelItemSetup>> bridgeitems = new Dictionary<string, List<ExcelItemSetup>>();
            List<EComputer> newcomputers = new List<EComputer>();

            foreach (var item in Items)
            {
                try
                {
                    // A calculation name other than "n/a" (in any letter case) marks a row as part
                    // of a virtual item. Such rows are grouped by the exact name and skip normal
                    // creation, for example two rows named "Sum1" form one group of two.
                    if (item.ItemColumns.ContainsKey(ExcelColumns.Column.CalculationName) && item.ItemColumns[ExcelColumns.Column.CalculationName].ToLower() != "n/a")
                    {

                        if (!bridgeitems.ContainsKey(item.ItemColumns[ExcelColumns.Column.CalculationName]))
                            bridgeitems.Add(item.ItemColumns[ExcelColumns.Column.CalculationName], new List<ExcelItemSetup>());
                        bridgeitems[item.ItemColumns[ExcelColumns.Column.CalculationName]].Add(item);
                        continue;

                    }
                    CreateItem(item, ref LocationToResource, entirenetwork);
                }

                catch (System.Exception ex)
                {
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Error;
                    // The message is chosen by which columns the row has. With no source or
                    // destination ProgID column the server could not have been identified; after
                    // that, a Port column points to serial settings, then AppID, and otherwise the
                    // source ProgID.
                    if (!(item.ItemColumns.ContainsKey(ExcelColumns.Column.SourceProgID) || item.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationProgID)))
                    {
                        message.Description = "OPC Expert could not create a server due to a missing or incorrect ProgID" + Environment.NewLine + "Exception: " + ex.Message;
                    }
                    else if (item.ItemColumns.ContainsKey(ExcelColumns.Column.Port))
                    {
                        message.Description = "OPC Expert had a problem trying to load the settings accoiated with Com Port: \"" + item.ItemColumns[ExcelColumns.Column.Port] + "\". Exception: " + ex.Message;
                    }
                    else if (item.ItemColumns.ContainsKey(ExcelColumns.Column.SourceAppID))
                    {
                        message.Description = "OPC Expert had a problem trying to create the server with the AppID: \"" + item.ItemColumns[ExcelColumns.Column.SourceAppID] + "\". Exception: " + ex.Message;
                    }
                    else
                    {
                        message.Description = "OPC Expert had a problem trying to create the server with the ProgID: \"" + item.ItemColumns[ExcelColumns.Column.SourceProgID] + "\". Exception: " + ex.Message;
                    }

                    Debugging.LogTrace.WriteError("OPC Expert could not create a server " + ex);
                    message.ErrorCode = 0x80004009;
                    ErrorMessages.Add(message);

                }

            }

            // Result_Locations starts with only the local computer and the network. It is passed
            // by reference together with the main table, so CreateVirtualItem can use the existing
            // resources and record what it builds.
            Dictionary<string, Resource> Result_Locations = new Dictionary<string, Resource>();
            Result_Locations.Add(localcomputer.BrowsePath.ToLower(), localcomputer as Resource);
            Result_Locations.Add(entirenetwork.BrowsePath, entirenetwork as Resource);

            foreach (KeyValuePair<string, List<ExcelItemSetup>> item in bridgeitems)
            {

                {
                    // Virtual items are built only after all regular items exist, so the groups
                    // can refer to items created from earlier or later rows.
                    CreateVirtualItem(item.Value, ref LocationToResource, ref Result_Locations, item.Key, entirenetwork, localcomputer);
                }

            }


            // The export gathers every EItem now in the table, which covers only the rows that
            // were created. The Empty and Unknown columns and repeated columns are dropped so that
            // the rewritten header holds only real columns.
            if (ErrorParsingSomething.Count > 0)
            {
                //for some reason the original Import file may have unworkabl errors, attempt to recreate the CSV file back with no errors
                List<EItem> nonErrorItems = new List<EItem>();
                foreach (var location in LocationToResource.Values)
                {
                    EItem item = location as EItem;
                    if (item != null)
                        nonErrorItems.Add(item);
                }
                Debugging.LogTrace.WriteInfo("Attempting to create CSV with all non-failed items");
                //remove dud headers
                Columns.RemoveAll(x => x == ExcelColumns.Column.Empty);
                Columns.RemoveAll(x => x == ExcelColumns.Column.Unknown);
                Columns = Columns.Distinct().ToList();

                // The name check here ignores letter case. The output is the bare name
                // "tempcsvfile_Clean.csv" with no directory, so it lands in the current working
                // directory.
                if (System.IO.Path.GetFileName(filename).ToLower() == "tempcsvfile.csv")
                {
                    //export        
                    ExportToCSV(Columns, nonErrorItems, System.IO.Path.GetFileNameWithoutExtension(filename) + "_Clean.csv");
                }

            }

            // The list holds the seeded resources together with everything that was created.
            return LocationToResource.Values.ToList();
        }

        /// <summary>
        /// The current CsvFile-based parser. It differs from the method above in how resources are
        /// keyed, in CsvHelper's NoEscape mode, in a single mandatory-column error, in
        /// CheckForCSVErrors and in optional progress reporting.
        /// </summary>
        public static List<Resource> ParseCSVFile(EComputer localcomputer, ENetwork entirenetwork, string filename, out List<ResourceInfo> ErrorMessages, out List<ResourceInfo> WarningMessages, CommonInterfaces.Modals.CustomProgressBar openThreadProgressBar = null)
        {
            // Keys are lowercased BrowsePaths, and each key is checked before adding, so a
            // computer or server that appears both locally and in the network is stored once. The
            // network key alone is added without lowercasing.
            Dictionary<string, Resource> LocationToResource = new Dictionary<string, Resource>();
            LocationToResource.Add(localcomputer.BrowsePath.ToLower(), localcomputer as Resource);

            foreach (EServer Server in localcomputer.Servers)
            {
                if (!(Server is EVirtualServer) && !LocationToResource.ContainsKey(Server.BrowsePath.ToLower()))
                    LocationToResource.Add(Server.BrowsePath.ToLower(), Server as Resource);
            }
            LocationToResource.Add(entirenetwork.BrowsePath, entirenetwork as Resource);

            foreach (EComputer computer in entirenetwork.Computers)
            {
                if (!LocationToResource.ContainsKey(computer.BrowsePath.ToLower()))
                {
                    LocationToResource.Add(computer.BrowsePath.ToLower(), computer as Resource);
                }
                foreach (EServer Server in computer.Servers)
                {
                    if (!LocationToResource.ContainsKey(Server.BrowsePath.ToLower()))
                    {
                        if (!(Server is EVirtualServer))
                            LocationToResource.Add(Server.BrowsePath.ToLower(), Server as Resource);
                    }
                }
            }


            ErrorMessages = new List<ResourceInfo>();
            WarningMessages = new List<ResourceInfo>();

            List<string> Headerrow = new List<string>();
            List<string> DataRow = new List<string>();
            List<CsvFile> PossibleItem = new List<CsvFile>();

            Excelxml ell = new Excelxml();
            string delimiter = null;

            string friendlyFileName = System.IO.Path.GetFileName(filename);

            Debugging.LogTrace.WriteInfo("Entering Exml ParseCSVFile");

            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (System.IO.FileStream file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        file.CopyTo(ms);
                        {
                            using (System.IO.StreamReader stream = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8, true))
                            {
                                delimiter = DetectDelimiter(stream);
                                stream.Peek();
                                var enc = stream.CurrentEncoding;

                                
                                // In NoEscape mode CsvHelper treats quote characters as plain
                                // text, so field values can still hold them. Each record is
                                // trimmed of quotes in the item loop below.
                                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                                {
                                    PrepareHeaderForMatch = argas => argas.Header.ToLower().Trim(new[] { '\"' }),
                                    Delimiter = delimiter,
                                    TrimOptions =  TrimOptions.InsideQuotes,
                                    NewLine = Environment.NewLine,
                                    MissingFieldFound = null,
                                    HasHeaderRecord = true,
                                    Mode = CsvHelper.CsvMode.NoEscape,
                                };
                                using (var csv = new CsvHelper.CsvReader(stream, config))
                                {
                                    var RecordIs = false;

                                    // This uses the same first-pass capture as the method above,
                                    // so DataRow leads with the first raw line and then holds one
                                    // line per record.
                                    while (csv.Read())
                                    {
                                        if (!RecordIs)
                                        {
                                            DataRow.Add(csv.Parser.RawRecord.Trim(new char[] { '\r', '\n', ' ' }));
                                            RecordIs = true;
                                        }

                                        PossibleItem.Add(csv.GetRecord<CsvFile>());

                                        DataRow.Add(csv.Parser.RawRecord.Trim(new char[] { '\r', '\n', ' ' }));
                                    }

                                    Headerrow = csv.HeaderRecord.ToList();
                                }
                            }
                        }
                    }
                }
                Debugging.LogTrace.WriteInfo("Read line data from " + System.IO.Path.GetFileName(filename) + " and found " + PossibleItem.Count().ToString() + " rows");

            }
            catch (System.IO.IOException ex)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());
                throw ex;
            }
            catch (CsvHelper.BadDataException)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file using CSVHelper, unsuported encoder");
                try
                {
                    return ParseCSVFileOldAug(localcomputer, entirenetwork, filename, out ErrorMessages, out WarningMessages);
                }
                catch (Exception)
                {
                    throw new System.ArgumentException("Problem: OPC Expert is unable to process file " + filename + Environment.NewLine +
                        "Cause: OPC Expert does not support encoding type for file " + filename + Environment.NewLine +
                        "Suggested Action: Save above file using \"UTF-8\" encoding");
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());
                throw ex;
            }
            

            // The temporary file is deleted once its contents are in memory, unless it holds bridge
            // columns, since the bridge parser rereads it from disk. This comparison is
            // case-sensitive, and a failed delete is only logged.
            if (friendlyFileName == "tempcsvfile.csv" && !IsVirtualItems(GetColumns(Headerrow)))
            {
                try
                {
                    System.IO.File.Delete(filename);
                }
                catch (Exception)
                {
                    Debugging.LogTrace.WriteError("Unable to delete tempcsvfile.csv");
                }
            }



            List<ExcelColumns.Column> Columns = GetColumns(Headerrow);


            if (IsVirtualItems(Columns))//might actually be a bridge file
            {
                // The bridge route matches the method above, and it also passes the progress bar
                // on.
                EVirtualServer sender = new EVirtualServer(localcomputer, "Bridge Server");
                localcomputer.Servers.Add(sender);
                entirenetwork = new ENetwork(null, "Entire Network");

                Debugging.LogTrace.WriteInfo("Found bridge parameters, switching to bridge parse");

                return ParseBridgeCSVFile(localcomputer, entirenetwork, filename, out ErrorMessages, out WarningMessages, openThreadProgressBar);
            }

            var missingfield = ""; bool bool_missingfield = false;
            // Only the first missing column is reported. A file needs either
            // SourceServerIdentifier or SourceProgID, and it needs SourceItemID. For example, a
            // header with SourceProgID but no SourceItemID throws with "SourceItemID", the enum
            // name.
            if (!Columns.Contains(ExcelColumns.Column.SourceServerIdentifier) && !Columns.Contains(ExcelColumns.Column.SourceProgID))
            {
                missingfield = ExcelColumns.Column.SourceServerIdentifier.ToString();
                bool_missingfield = true;
            }
            else if (!Columns.Contains(ExcelColumns.Column.SourceItemID))
            {
                missingfield = ExcelColumns.Column.SourceItemID.ToString();
                bool_missingfield = true;
            }
            if (bool_missingfield)
            {
                var Mess = "Problem: Import file \"" + friendlyFileName + "\" does not contain mandatory field \"" + missingfield + "\"" + Environment.NewLine + Environment.NewLine +
                  "Cause: Field \"" + missingfield + "\" is necessary to uniquely identify an item" + Environment.NewLine + Environment.NewLine +
                  "Recomended action: Ensure file \"" + friendlyFileName + "\" includes field \"" + missingfield + "\"" + Environment.NewLine;
                Debugging.LogTrace.WriteError(Mess);
                throw new MissingFieldException(Mess);
            }

            // The records are filtered by CheckForCSVErrors, which also fills both message lists
            // by reference. Only the records it returns go on to creation.
            PossibleItem = CheckForCSVErrors(Columns, PossibleItem, DataRow, delimiter, friendlyFileName, ref ErrorMessages, ref WarningMessages);

            Dictionary<EServer, List<EItem>> Mapping = new Dictionary<EServer, List<EItem>>();
            Dictionary<string, CsvBridgeFile> bridgeitems = new Dictionary<string, CsvBridgeFile>();
            List<EComputer> newcomputers = new List<EComputer>();

            int CurrentItem = 1;
            int TotalNumberItems = PossibleItem.Count();
            // LocationParents is static state shared across calls, so it is emptied before this
            // run creates items.
            LocationParents.Clear();

            double prevsetting = 0;
            double processednumber = 0;
            foreach (var item in PossibleItem)
            {
                if (openThreadProgressBar != null)
                {
                    // processednumber counts rows already handled, before this one, and the loop
                    // runs only when there are rows. The percentage is truncated: with 200 rows,
                    // row index 9 gives 4 and row index 10 gives 5.
                    double percentageComplete = (processednumber / TotalNumberItems);
                    int percentage = (int)(100 * percentageComplete);

                    // The label is refreshed only on rows whose truncated percentage is a multiple
                    // of 5 and differs from prevsetting, so rows at 0 percent never change it.
                    if (percentage % 5 == 0 && percentage != prevsetting)
                    {
                        openThreadProgressBar.SetLabel("Creating items... (Item " + processednumber + " of " + TotalNumberItems + ")");
                    }
                    processednumber++;
                }
                try
                {
                    item.Trim('\"');

                    // A calculation name other than "n/a" sends the row to the virtual-item set
                    // instead of normal creation.
                    if (item.CalculationName != null && item.CalculationName.ToLower() != "n/a")
                    {

                        if (!bridgeitems.ContainsKey(item.CalculationName))
                            bridgeitems.Add(item.CalculationName, new CsvBridgeFile());
                        // The entry is assigned rather than appended, so each calculation name
                        // keeps the CsvBridgeFile built from the latest row with that name.
                        bridgeitems[item.CalculationName] = item.toCsvBridgeFile();
                        continue;
                    }

                    // CreateSourceItem adds the item, and any computer or server it needs, to the
                    // shared table by reference.
                    CreateSourceItem(item, ref LocationToResource, entirenetwork);
                }
                catch (ArgumentNullException e)
                {
                    // An ArgumentNullException is reported by the row's item ID together with its
                    // inner exception; any other exception is reported by port, AppID or server
                    // identifier, in that order.
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Error;
                    message.Description = "OPC Expert had a problem trying to create an item with the ItemID: \"" + item.SourceItemID + "\". Exception: " + e.InnerException;

                    Debugging.LogTrace.WriteError("OPC Expert could not create a item " + e.InnerException);
                    message.ErrorCode = 0x80004009;
                    ErrorMessages.Add(message);

                }
                catch (System.Exception ex)
                {
                    ResourceInfo message = new ResourceInfo();
                    message.Source = "OPC Expert";
                    message.MessageLevel = ResourceInfo.Level.Error;
                    if (item.Port != null)
                    {
                        message.Description = "OPC Expert had a problem trying to load the settings accoiated with Com Port: \"" + item.Port + "\". Exception: " + ex.Message;
                    }
                    else if (item.SourceAppID != null)
                    {
                        message.Description = "OPC Expert had a problem trying to create the server with the AppID: \"" + item.SourceAppID + "\". Exception: " + ex.Message;
                    }
                    else
                    {
                        message.Description = "OPC Expert had a problem trying to create the server with the ProgID: \"" + item.SourceServerIdentifier + "\". Exception: " + ex.Message;
                    }

                    Debugging.LogTrace.WriteError("OPC Expert could not create a server " + ex);
                    message.ErrorCode = 0x80004009;
                    ErrorMessages.Add(message);

                }

            }

            // As in the method above, the virtual items are built last, against both the main
            // table and a second table seeded with the local computer and the network.
            Dictionary<string, Resource> Result_Locations = new Dictionary<string, Resource>();
            Result_Locations.Add(localcomputer.BrowsePath.ToLower(), localcomputer as Resource);
            Result_Locations.Add(entirenetwork.BrowsePath, entirenetwork as Resource);
            foreach (KeyValuePair<string, CsvBridgeFile> item in bridgeitems)
            {

                {
                    CreateVirtualItem(item.Value, ref LocationToResource, ref Result_Locations, item.Key, entirenetwork, localcomputer);
                }

            }


            // Any message from CheckForCSVErrors or from item creation triggers the clean export.
            // A failure here is only logged, so the parse result is still returned.
            if (ErrorMessages.Count() > 0)
            {
                //for some reason the original Import file may have unworkabl errors, attempt to recreate the CSV file back with no errors
                try
                {

                    List<EItem> nonErrorItems = new List<EItem>();
                    foreach (var location in LocationToResource.Values.ToList())
                    {
                        EItem item = location as EItem;
                        if (item != null)
                            nonErrorItems.Add(item);
                    }

                    Debugging.LogTrace.WriteImportantInfo("Attempting to create CSV with all non-failed items");
                    //remove dud headers
                    Columns.RemoveAll(x => x == ExcelColumns.Column.Empty);
                    Columns.RemoveAll(x => x == ExcelColumns.Column.Unknown);
                    Columns = Columns.Distinct().ToList();

                    // The export runs only for the temporary file name, matched without regard to
                    // case. Its output is "tempcsvfile_Clean.csv" in the current working
                    // directory.
                    if (System.IO.Path.GetFileName(filename).ToLower() == "tempcsvfile.csv")
                    {
                        //export        
                        ExportToCSV(Columns, nonErrorItems, System.IO.Path.GetFileNameWithoutExtension(filename) + "_Clean.csv");
                    }

                    Debugging.LogTrace.WriteImportantInfo("Succesfully created CSV file called: " + System.IO.Path.GetFileNameWithoutExtension(filename) + "_Clean.csv");
                       
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("Unable to create a clean CSV export file. \r\n Exception: " + ex);
                }
            }

            Debugging.LogTrace.WriteInfo("Exiting Exml ParseCSVFile");
            // The seeded resources are returned together with all the created and virtual items.
            return LocationToResource.Values.ToList();
        }

        /// <summary>
        /// Builds items from lines already in memory, which contain data only and no header. The
        /// columns default to RegularItemColumnsDefaultSaveConfig. Computers and servers already
        /// in the table (the local ones, listed again with the network) are skipped.
        /// </summary>
        public static List<Resource> ParseCSVStringList(List<string> cvLines, ENetwork entirenetwork, EComputer localcomputer, List<ExcelColumns.Column> excelColumns = null)
        {
            // Only created items reach this table. Rows are not filtered for errors, and an
            // exception from CreateItem reaches the caller.
            Dictionary<string, Resource> LocationToResource = new Dictionary<string, Resource>();
            List<List<string>> possibleItem = new List<List<string>>();
            if (excelColumns == null)
                excelColumns = ExcelColumns.RegularItemColumnsDefaultSaveConfig;
            string ExcelHeaderColumns = "";
            LocationToResource.Add(localcomputer.BrowsePath.ToLower(), localcomputer as Resource);

            foreach (EServer Server in localcomputer.Servers)
            {
                // Local servers are added with an unguarded Add on their BrowsePath as it stands,
                // while only the local computer's key is lowercased.
                if (!(Server is EVirtualServer))
                    LocationToResource.Add(Server.BrowsePath, Server as Resource);
            }
            LocationToResource.Add(entirenetwork.BrowsePath, entirenetwork as Resource);

            foreach (EComputer computer in entirenetwork.Computers)
            {
                // The guards skip local resources that appear again in the network's lists.
                if (!LocationToResource.ContainsKey(computer.BrowsePath))
                    LocationToResource.Add(computer.BrowsePath, computer as Resource);
                foreach (EServer Server in computer.Servers)
                {
                    if (!(Server is EVirtualServer) && !LocationToResource.ContainsKey(Server.BrowsePath))
                        LocationToResource.Add(Server.BrowsePath, Server as Resource);
                }
            }

            Debugging.LogTrace.WriteInfo("Finding row data from given CSV strings");

            //create a collumn header
            foreach (var col in excelColumns)
                ExcelHeaderColumns = ExcelHeaderColumns + col.ToString() + ",";

            // The header is the enum names joined by commas, for example
            // "SourceProgID,SourceItemID", with the trailing comma removed.
            ExcelHeaderColumns = ExcelHeaderColumns.Trim(new char[] { ',' });

            
            // Each line is split into fields, and every field is trimmed of spaces and of at most
            // one opening and one closing quote.
            for (int i = 0; i < cvLines.Count(); i++)
            {
                //for each column row im this line of data
                List<string> columnrows = CommonInterfaces.Utilities.CSVLineSplitter(cvLines[i]);
                for (int j = 0; j < columnrows.Count(); j++)
                {
                    // Spaces are trimmed first, so quotes that sit inside spaces are still found,
                    // for example " \"abc\" " becomes "abc".
                    columnrows[j] = columnrows[j].Trim(new char[] { ' ' });

                    // A field that is empty, or made only of quote characters, is left as it is.
                    // This check also keeps the [0] access below from running on an empty string.
                    if (columnrows[j].Trim(new char[] { '\"' }).Length ==0)
                    {
                        continue;
                    }

                    if (columnrows[j][0] == '\"')
                    {
                        columnrows[j] = columnrows[j].Remove(0, 1);
                    }
                    if(columnrows[j].EndsWith("\""))
                    {
                        columnrows[j] = columnrows[j].Remove(columnrows[j].Length - 1, 1);
                    }
                }

                possibleItem.Add(columnrows);
            }

            Debugging.LogTrace.WriteInfo("Finding useable data from given CSV strings");

            //insert the column header
            cvLines.Insert(0, ExcelHeaderColumns);

            // After the insert, the caller's list starts with the built header, so its lines are
            // one more than possibleItem, in the same layout the file parsers pass as DataRow. The
            // delimiter is always a comma here.
            List<ExcelItemSetup> Items = GetItemsOldAug(excelColumns, possibleItem, cvLines, ',');
            Debugging.LogTrace.WriteInfo("Creating new items");

            foreach (var item in Items)

                CreateItem(item, ref LocationToResource, entirenetwork);

            return LocationToResource.Values.ToList();
        }
    }

}
