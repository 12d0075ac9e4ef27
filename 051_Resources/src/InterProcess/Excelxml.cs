/*
 * Reads and writes item lists as spreadsheet data: an Excel 2003 XML workbook is built from items,
 * item-map CSV files are read into ItemMap records, and older-layout CSV import files are parsed
 * into resources. The import path seeds a dictionary with the known computers, servers and
 * network, reads a header line and raw rows, and checks for required columns. It then turns rows
 * into items, groups rows that share a calculation name into virtual items, and returns every
 * resource in the dictionary. Files whose headers carry bridge columns are handed to the bridge
 * parser.
 */
using CommonInterfaces;
using Debugging;
using Microsoft.VisualBasic.FileIO;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using Debugging;
using System.ComponentModel;
using CommonInterfaces;
using System.Linq;
using System.Xml.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using System.Windows.Forms;
using Resources.Extensions;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {

        /// <summary>
        /// sample from MSDN to read Excel 2003 spreadsheet in code
        /// </summary>
        public void OpenFromFile()
        {
            // Loads "Dxml.xml" from the current working directory and prints it: each worksheet's
            // name, then each row's cells separated by tabs, with a blank line after every
            // worksheet.
            XDocument xdoc = XDocument.Load("Dxml.xml");
            // Every element and attribute name is built as ss plus a local name, so only nodes in
            // that namespace match.
            foreach (XElement worksheet in xdoc.Root.Elements(ss + "Worksheet"))
            {
                Console.WriteLine("Worksheet: {0}",
                    worksheet.Attribute(ss + "Name").Value);
                // Only the first Table element of each worksheet is read, and its rows are taken
                // in document order.
                foreach (XElement row in
                    worksheet.Element(ss + "Table").Elements(ss + "Row"))
                {
                    foreach (XElement cell in row.Elements(ss + "Cell"))
                    {
                        // XElement.Value joins all descendant text, so a cell's nested Data text
                        // is what gets printed.
                        Console.Write("{0}\t", cell.Value);
                    }
                    Console.WriteLine();
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Builds the whole workbook in memory and returns it unsaved. The column set is chosen
        /// once for the entire list, so a single EVirtualItem switches every row, including regular
        /// items, to the bridge layout.
        /// </summary>
        public static XDocument BuildFile(List<EItem> Items)
        {
            bool HasVirtualItems = Items.Exists(i => i is EVirtualItem);
            List<ExcelColumns.Column> Columns = new List<ExcelColumns.Column>();
            if (HasVirtualItems)
            {
                Columns = ExcelColumns.BridgeColumns;
            }
            else
            {
                Columns = ExcelColumns.RegularItemColumns;
            }
            // The declaration is set as a property rather than added as a node, and the header row
            // is added first so it becomes the table's first Row.
            XDocument ss = new XDocument();
            XElement Workbook = CreateWorkBook();
            XElement Worksheet = CreateWorkSheet();
            XElement Table = CreateTable();
            ss.Declaration = CreateDeclaration();
            Table.Add(CreateColumnRow(Columns));
            foreach (var item in Items)
            {
                // A virtual item with N inputs where N > 1 gives N rows. Row 0 comes from the
                // virtual item itself, and rows 1..N-1 come from InputItems[i] with the owning
                // virtual item passed alongside. For example, 3 inputs make 3 rows, while 0 or 1
                // input makes a single row.
                if (item is EVirtualItem)
                {
                    if ((item as EVirtualItem).InputItems.Count() > 1)
                    {
                        for (int i = 0; i < (item as EVirtualItem).InputItems.Count(); i++)
                        {
                            if (i == 0)
                                Table.Add(CreateItem(Columns, item));
                            else
                                Table.Add(CreateCSVVirtualItem(Columns, (item as EVirtualItem).InputItems[i] as EItem, item as EVirtualItem));
                        }
                    }
                    else
                        Table.Add(CreateItem(Columns, item));
                }
                else
                {
                    Table.Add(CreateItem(Columns, item));
                }
            }
            // The nesting runs table into worksheet into workbook into document, so the workbook
            // ends up as the document root.
            Worksheet.Add(Table);
            Workbook.Add(Worksheet);
            ss.Add(Workbook);
            return ss;
        }

        /// <summary>
        /// Builds an item ID from a map. With no ProgID it is Input alone. With a ProgID and an
        /// empty or local computer it is ProgID, separator, Input. Otherwise the computer is
        /// prefixed as well. For example, with separator "|", computer "Plant2" (not local), ProgID
        /// "A.B" and input "Tag1", the result is "Plant2|A.B|Tag1".
        /// </summary>
        public static string ConcatItemIDMapString(ItemMap itemmap, string separator)
        {
            if (string.IsNullOrEmpty(itemmap.ServerProgID))
                return itemmap.Input;
            else
            {
                if (string.IsNullOrEmpty(itemmap.Computer) || Utilities.IsLocalNameOrIp(itemmap.Computer))
                    return itemmap.ServerProgID + separator + itemmap.Input;
                else
                    return itemmap.Computer + separator + itemmap.ServerProgID + separator + itemmap.Input;
            }
        }

        /// <summary>
        /// Rewrites each parsed map's Input in place to the concatenated ID and returns those same
        /// objects. A missing or empty file yields an empty list. Because Input is overwritten,
        /// running ConcatItemIDMapString on the result again would prefix the IDs a second time.
        /// </summary>
        public static List<ItemMap> GetTextReplacements(out List<ResourceInfo> errors, out List<ResourceInfo> warnings, string itemmapfilepath, string Separator)
        {
            var retVal = new List<ItemMap>();
            List<ItemMap> maps = Excelxml.ParseCSVItemMapFile(itemmapfilepath, out errors, out warnings);
            if (maps.Count > 0)
            {
                foreach (var item in maps)
                {
                    item.Input = Excelxml.ConcatItemIDMapString(item, Separator);
                    retVal.Add(item);
                }
            }
            return retVal;
        }

        /// <summary>
        /// A file that does not exist returns an empty list with empty message lists and no error.
        /// Records are bound to ItemMap by CsvHelper using invariant culture. Any failure is
        /// logged, added as an Error entry and shown in a message box, and the list returned stays
        /// empty because retVal is only assigned after all records are read.
        /// </summary>
        public static List<ItemMap> ParseCSVItemMapFile(string filename, out List<ResourceInfo> ErrorMessages, out List<ResourceInfo> WarningMessages)
        {
            var retVal = new List<ItemMap>();
            ErrorMessages = new List<ResourceInfo>();
            WarningMessages = new List<ResourceInfo>();
            if (!System.IO.File.Exists(filename))
                return retVal;
            try
            {

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs))
                using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                {
                    // GetRecords is lazy, so ToList must consume all rows here, before the reader
                    // and stream are disposed.
                    retVal = csv.GetRecords<ItemMap>().ToList();
                }
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(ex.ToString());
                ErrorMessages.Add(new ResourceInfo() { MessageLevel = ResourceInfo.Level.Error, Description = ex.Message });
                System.Windows.Forms.MessageBox.Show($"An error ocurred loading the item map file: {Environment.NewLine}{Environment.NewLine}{ex.Message}");
            }

            return retVal;
        }

        #region OldAug2023Parsing



        /// <summary>
        /// Seeds RetVal with the local computer, keyed by its lowercased browse path, and with the
        /// network and each network computer, keyed by browse path as is. Servers that are not
        /// virtual are keyed by identifier. Dictionary.Add throws on a repeated key, so every
        /// seeded path and identifier must be distinct. Created items are added to the same
        /// dictionary, and all of its values are returned.
        /// </summary>
        public static List<Resource> ParseCSVFileOldAug(EComputer localcomputer, ENetwork entirenetwork, string filename, out List<ResourceInfo> ErrorMessages, out List<ResourceInfo> WarningMessages)
        {
            var RetVal = new Dictionary<string, Resource>();
            ErrorMessages = new List<ResourceInfo>();
            WarningMessages = new List<ResourceInfo>();
            var FileHeaders = new List<string>();
            var RawRows = new List<List<string>>();
            var LineInfo = new List<string>();
            // Stays char.MinValue until the header line sets it, and is later passed to
            // GetItemsOldAug.
            char DelimiterChar = char.MinValue;

            RetVal.Add(localcomputer.BrowsePath.ToLower(), localcomputer);
            foreach (var item in localcomputer.Servers)
            {
                if (!(item is EVirtualServer))
                    RetVal.Add(item.GetIdentifier(), item);
            }
            RetVal.Add(entirenetwork.BrowsePath, entirenetwork);
            foreach (EComputer comp in entirenetwork.Computers)
            {
                RetVal.Add(comp.BrowsePath, comp);
                foreach (EServer server in comp.Servers)
                {
                    if (!(server is EVirtualServer))
                        RetVal.Add(server.GetIdentifier(), server);
                }
            }


            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader s2 = new StreamReader(fs))
                {
                    bool FirstLine = true;
                    // TextFieldParser serves only as a line reader here: ReadLine returns raw
                    // lines, and the loop ends once PeekChars finds no more input.
                    using (TextFieldParser tfp = new TextFieldParser(s2))
                    {
                        tfp.TextFieldType = FieldType.Delimited;
                        tfp.HasFieldsEnclosedInQuotes = false;
                        tfp.TrimWhiteSpace = false;
                        while (tfp.PeekChars(1) != null)
                        {
                            string line = tfp.ReadLine();

                            if (FirstLine)
                            {
                                // The delimiter is the first of comma, semicolon, dash, period and
                                // tab found anywhere in the header. For example,
                                // "Server.Item<tab>Name" picks '.' because period is checked
                                // before tab. A header with none of these throws
                                // MissingFieldException.
                                if (line.Contains(","))
                                    DelimiterChar = ',';
                                else if (line.Contains(";"))
                                    DelimiterChar = ';';
                                else if (line.Contains("-"))
                                    DelimiterChar = '-';
                                else if (line.Contains("."))
                                    DelimiterChar = '.';
                                else if (line.Contains("\t"))
                                    DelimiterChar = '\t';
                                else
                                    throw new System.MissingFieldException("Problem: OPC Expert could not parse the CSV file due to unreconized or undefined seperators" + Environment.NewLine + Environment.NewLine + "Suggested Action: Make sure the CSV file is using one of the following supported seperators:\n\tComma(,)\n\tSemicolon(;)\n\tPeriod(.)\n\tDash(-)\n\tTab\n\t");

                                // Headers are split on the bare delimiter with no quote handling,
                                // then trimmed of spaces and double quotes at both ends, so `"Item
                                // ID" ` becomes `Item ID`.
                                var Heads = line.Split(DelimiterChar).ToList();
                                for (int i = 0; i < Heads.Count(); i++)
                                {
                                    Heads[i] = Heads[i].Trim(new[] { ' ', '\"' });
                                }
                                FileHeaders = Heads.ToList();

                                FirstLine = false;
                                // LineInfo keeps the header at index 0, so RawRows[k] comes from
                                // LineInfo[k + 1].
                                LineInfo.Add(line);
                                LogTrace.WriteInfo($"Found {FileHeaders.Count()} headers useing \"{DelimiterChar}\" as a seperator");
                            }
                            else
                            {
                                List<string> dataColumns = Interfaces.BreakdownLine(line, DelimiterChar);

                                for (int i = 0; i < dataColumns.Count(); i++)
                                {
                                    // Each cell is trimmed of spaces, then loses one leading and
                                    // one trailing quote, so `  "Tag 1" ` becomes `Tag 1`. Cells
                                    // that are empty or hold only quotes, such as `""`, are left
                                    // as they are. The length check ensures that indexing [0]
                                    // below has a character to read.
                                    dataColumns[i] = dataColumns[i].Trim(new[] { ' ' });
                                    if (dataColumns[i].Trim(new[] { '\"' }).Length == 0)
                                    {
                                        //Safe guard if you only use '"' with some columns
                                    }
                                    else
                                    {
                                        if (dataColumns[i][0] == '\"')
                                            dataColumns[i] = dataColumns[i].Remove(0, 1);
                                        if (dataColumns[i].EndsWith("\""))
                                            dataColumns[i] = dataColumns[i].Remove(dataColumns[i].Length - 1, 1);
                                    }
                                }

                                // One trailing empty cell is dropped when a row has more cells
                                // than there are headers. For example, "a,b," under two headers
                                // splits into three cells and keeps "a" and "b".
                                if (FileHeaders.Count() < dataColumns.Count())
                                {
                                    if (dataColumns[dataColumns.Count() - 1] == "")
                                    {
                                        var dcList = dataColumns.ToList();
                                        dcList.RemoveAt(dcList.Count() - 1);
                                        dataColumns = dcList;
                                    }
                                }
                                RawRows.Add(dataColumns);
                                LineInfo.Add(line);
                            }
                        }
                    }
                }
                LogTrace.WriteInfo("Read line data from " + Path.GetFileName(filename) + " and found " + (RawRows as IEnumerable<List<string>>).Count().ToString() + " rows");
            }
            catch (System.IO.IOException exIO)
            {
                LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + exIO.ToString());
                throw exIO;
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("An error occurred processing the " + filename + " file:" + Environment.NewLine + ex.ToString());
                throw ex;
            }

            // A file named tempcsvfile.csv is deleted once its lines are in memory, unless it holds
            // bridge columns, since the bridge parser rereads it. A failed delete is only logged.
            if (Path.GetFileName(filename) == "tempcsvfile.csv" && !IsVirtualItems(GetColumns(FileHeaders)))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception)
                {
                    LogTrace.WriteError("Unable to delete tempcsvfile.csv");
                }
            }

            // GetColumns maps the header names to ExcelColumns values, and the mapped set drives
            // both the bridge check and the required-header check.
            var fileCols = GetColumns(FileHeaders);

            string fileNameOnly = Path.GetFileName(filename);

            if (IsVirtualItems(fileCols))
            {
                // On the bridge path, the seeded RetVal is discarded. A new local computer named
                // after this machine, holding one virtual "Bridge Server", and a new network are
                // passed on, and the bridge parser reassigns both message lists.
                localcomputer = new EComputer(null, System.Environment.MachineName);

                var server = new EVirtualServer(localcomputer, "Bridge Server");
                localcomputer.Servers.Add(server);
                entirenetwork = new ENetwork(null, "Entire Network");

                LogTrace.WriteInfo("Found bridge parameters");
                // The bridge parser reopens the file by name.
                return ParseBridgeCSVFile(localcomputer, entirenetwork, filename, out ErrorMessages, out WarningMessages);
            }

            // Every missing required header is logged separately, then all of them are thrown
            // together in one MissingFieldException, so a file lacking two fields reports both.
            var MissingFileColumns = CheckForRequiredSingleItemHeaders(fileCols);
            string MissingHeadersMessage = "";
            foreach (var item in MissingFileColumns)
            {
                var MissingHeaderMessage = $"Problem: Import file \"{fileNameOnly}\" does not contain mandatory field \"{item.ToFriendlyString()}\"" + Environment.NewLine + Environment.NewLine + $"Cause: Field \"{item.ToFriendlyString()}\" is necessary to uniquely identify an item" + Environment.NewLine + Environment.NewLine + $"Recomended action: Ensure file \"{fileNameOnly}\" includes field \"{item.ToFriendlyString()}\"";
                LogTrace.WriteError(MissingHeaderMessage);
                MissingHeadersMessage += MissingHeaderMessage + Environment.NewLine;
            }
            if (MissingFileColumns.Count > 0)
            {
                throw new System.MissingFieldException(MissingHeadersMessage);
            }

            // Rows flagged ErrorOccurred are removed from AllItems but kept in terrors for
            // reporting. Rows with warnings stay in AllItems and are still created.
            List<ExcelItemSetup> AllItems = GetItemsOldAug(fileCols, RawRows, LineInfo, DelimiterChar);
            List<ExcelItemSetup> terrors = (AllItems.Where(s => s.ErrorOccurred)).ToList();
            AllItems.RemoveAll(s => s.ErrorOccurred);

            if (terrors.Count > 0)
            {
                string allitemsErrors = "";
                foreach (var ie in terrors)
                {
                    allitemsErrors += ie.Errors + Environment.NewLine;

                    ResourceInfo info = new ResourceInfo();
                    info.Source = "OPC Expert";
                    info.MessageLevel = ResourceInfo.Level.Error;
                    // The <friendlyFileName> placeholder is replaced with the file name without
                    // its directory.
                    info.Description = ie.Errors.Replace("<friendlyFileName>", fileNameOnly);
                    info.ErrorCode = 0x80000009;
                    ErrorMessages.Add(info);
                }
                LogTrace.WriteError("17051610 - There was an error trying to parse the csv file. Exception: " + allitemsErrors);
            }

            List<ExcelItemSetup> warnings = AllItems.Where(s => s.WarningOccurred).ToList();
            if (warnings.Count > 0)
            {
                string allitemsWarnings = "";
                foreach (var ie in warnings)
                {
                    allitemsWarnings += ie.Errors + Environment.NewLine;
                    ResourceInfo info = new ResourceInfo();
                    info.Source = "OPC Expert";
                    info.MessageLevel = ResourceInfo.Level.Warning;

                    info.Description = ie.Warnings.Replace("<friendlyFileName>", fileNameOnly);

                    info.ErrorCode = 0x80000010;
                    WarningMessages.Add(info);
                }
                LogTrace.WriteError("17051610 - There was an error trying to parse the csv file. Exception: " + allitemsWarnings);
            }

            // When every row failed, only the seeded resources are returned, the error list is
            // already filled, and no cleaned CSV is written.
            if (AllItems.Count == 0)//All items failed to parse
                return RetVal.Values.ToList();

            // Rows are grouped by their CalculationName value, compared with case, and each group
            // becomes one virtual item. Rows without that column, or whose value is "n/a" in any
            // case, are created directly. For example, "Avg1", "Avg1" and "N/A" give one group of
            // two rows and one plain item.
            Dictionary<string, List<ExcelItemSetup>> VirtualItemDict = new Dictionary<string, List<ExcelItemSetup>>();
            foreach (var item in AllItems)
            {
                try
                {
                    if (item.ItemColumns.ContainsKey(ExcelColumns.Column.CalculationName) && item.ItemColumns[ExcelColumns.Column.CalculationName].ToLower() != "n/a")
                    {
                        if (!VirtualItemDict.ContainsKey(item.ItemColumns[ExcelColumns.Column.CalculationName]))
                            VirtualItemDict.Add(item.ItemColumns[ExcelColumns.Column.CalculationName], new List<ExcelItemSetup>());
                        VirtualItemDict[item.ItemColumns[ExcelColumns.Column.CalculationName]].Add(item);
                    }
                    else
                    {
                        CreateItem(item, ref RetVal, entirenetwork);
                    }

                }
                catch (Exception ex)
                {
                    ResourceInfo info = new ResourceInfo();
                    info.Source = "OPC Expert";
                    info.MessageLevel = ResourceInfo.Level.Error;
                    if (!item.ItemColumns.ContainsKey(ExcelColumns.Column.SourceProgID) || !item.ItemColumns.ContainsKey(ExcelColumns.Column.DestinationProgID))
                    {
                        info.Description = "OPC Expert could not create a server due to a missing or incorrect ProgID" + Environment.NewLine + "Exception: " + ex.Message;
                    }
                    else if (item.ItemColumns.ContainsKey(ExcelColumns.Column.SourceAppID))
                    {
                        info.Description = "OPC Expert had a problem trying to create the server with the AppID: \"" + item.ItemColumns[ExcelColumns.Column.SourceAppID] + "\". Exception: " + ex.Message;
                    }
                    else
                    {
                        info.Description = "OPC Expert had a problem trying to create the server with the ProgID: \"" + item.ItemColumns[ExcelColumns.Column.SourceProgID] + "\". Exception: " + ex.Message;
                    }
                    LogTrace.WriteError("OPC Expert could not create a server " + ex);
                    info.ErrorCode = 0x80000009;
                    ErrorMessages.Add(info);
                }
            }

            // This dictionary is separate from RetVal, seeded only with the local computer and
            // network under the same key rules, and the same instance is passed by ref to every
            // CreateVirtualItem call.
            Dictionary<string, Resource> CreatedResources = new Dictionary<string, Resource>();
            CreatedResources.Add(localcomputer.BrowsePath.ToLower(), localcomputer);
            CreatedResources.Add(entirenetwork.BrowsePath, entirenetwork);

            foreach (var virtualitem in VirtualItemDict)
            {
                CreateVirtualItem(virtualitem.Value, ref RetVal, ref CreatedResources, virtualitem.Key, entirenetwork, localcomputer);
            }

            // When some rows failed and the file is named tempcsvfile.csv (compared without case
            // here, unlike the delete check above), every EItem in RetVal is exported to
            // "tempcsvfile_Clean.csv". That path is relative, so it resolves against the current
            // working directory.
            if (terrors.Count > 0)
            {
                List<EItem> GoodItems = new List<EItem>();
                foreach (Resource item in RetVal.Values.ToList())
                {
                    if (item is EItem)
                        GoodItems.Add(item as EItem);
                }
                if (Path.GetFileName(filename).ToLower() == "tempcsvfile.csv")
                {
                    LogTrace.WriteInfo("Attempting to create CSV with all non-failed items");
                    ExportToCSV(fileCols, GoodItems, Path.GetFileNameWithoutExtension(filename) + "_Clean.csv");

                }
            }
            // The returned list mixes the seeded computers, servers and network with the created
            // items, in dictionary order.
            return RetVal.Values.ToList();
        }

        #endregion


    }
}
