using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CsvClassLibrary.Rules;

namespace CsvClassLibrary
{
    public class CsvRuleManager
    {
        // This function writes a log
        public static void WriteLog(string message)
        {
            ClassLibraryLog.Write("CsvRuleManager: " + message);
        }

        // This function applies a rule collection to a csv file
        public static List<List<string>> ApplyRuleCollection(string path, List<Rule> rules)
        {
            // Create an OpenSourceRule
            OpenSourceRule f = new OpenSourceRule(path);

            // Apply the rule collection
            return ApplyRuleCollection(f, rules);
        }

        // This function applies a rule collection to a csv file
        public static List<List<string>> ApplyRuleCollection(OpenSourceRule open, List<Rule> rules)
        {
            // Apply the first rule
            List<List<string>> sample = ApplyRule(new List<List<string>>(), open); 

            // Apply the rest of the rules
            for (int i = 0; i < rules.Count; i++)
            {
                // Each rule receives the output of the previous one, so the order of the list
                // determines the result.
                sample = ApplyRule(sample, rules[i]);
            }

            return sample;
        }

        // This function applies a rule collection to a csv file
        public static List<List<string>> ApplyRuleCollection(List<Rule> rules)
        {
            // Get the open rule
            OpenSourceRule open = rules.First() as OpenSourceRule;

            // If the open rule is not null, apply the rule collection with the open rule
            if (open != null)
            {
                // A leading open rule is applied first, so the remaining rules see the file's
                // rows.
                return ApplyRuleCollection(open, rules.Skip(1).ToList());
            }

            // Otherwise, apply the rule collection without the open rule
            return ApplyRuleCollection(rules, false);
        }

        // This function applies a rule collection to a csv file
        public static List<List<string>> ApplyRuleCollection(List<Rule> rules, bool timestamp)
        {
            // Without an open rule, the rules start from an empty sample and the timestamp flag is
            // not used.
            List<List<string>> sample = new List<List<string>>();

            // Apply the rules
            for (int i = 0; i < rules.Count; i++)
            {
                sample = ApplyRule(sample, rules[i]);
            }

            return sample;
        }


        // This function applies a rule to a csv file
        private static List<List<string>> ApplyRule(List<List<string>> sample, Rule rule)
        {
            // Rules are dispatched by their Type string rather than their class; an unknown name
            // leaves the sample unchanged. Folder rules are cast to OpenSourceRule.
            switch (rule.Type)
            {
                case "OpenSourceRule":
                    return ApplyOpenSourceFileRule((OpenSourceRule)rule);
                case "OpenSourceFolderRule":
                    return ApplyOpenSourceFolderRule((OpenSourceRule)rule);
                case "SetDelimiterRule":
                    return ApplySetDelimiterRule(sample, (SetDelimiterRule)rule);
                case "SearchAndReplaceRule":
                    return ApplySearchAndReplaceRule(sample, (SearchAndReplaceRule)rule);
                case "FilterDataRule":
                    return ApplyFilterDataRule(sample, (FilterDataRule)rule);
                case "SetColumnRule":
                    return ApplySetColumnRule(sample, (SetColumnRule)rule);
                case "SetTimestampRule":
                    return ApplySetTimestampRule(sample, (SetTimestampRule)rule);
                case "SetDataTypeRule":
                    return ApplySetDataTypeRule(sample, (SetDataTypeRule)rule);
                case "TransposeRule":
                    return ApplyTransposeRule(sample, (TransposeRule)rule);
                case "LineNumberColumnRule":
                    return ApplyLineNumberColumnRule(sample, (LineNumberColumnRule)rule);
                case "SetHeaderRowRule":
                    return ApplyHeaderRowRuleList(sample, (SetHeaderRowRule)rule);
                case "ExcelFormatRule":
                    return ApplySetExcelFormatRule(sample, (SetExcelFormatRule)rule);
                default:
                    return sample;
            }
        }

        // This function opens a txt file and extracts the csv data
        private static List<List<string>> ApplyOpenSourceFileRuleInner(string path)
        {
            // Read the file
            List<List<string>> sample = new List<List<string>>();

            // Check if the path is relative
            try
            {
                // A relative path is resolved against the folder holding this assembly, not the
                // working directory. The File.Exists check below tests the resolved path.
                if (!Path.IsPathRooted(path))
                {
                    // First use dll plus relative path
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    UriBuilder uri = new UriBuilder(codeBase);
                    string assembly = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
                    assembly += "\\";
                    path = Path.Combine(assembly, path);
                }

                // Check if the file exists
                if (!File.Exists(path))
                {
                    return sample;
                }

                // Open the file
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Each line is stored as a single cell; SetDelimiterRule must run
                            // before any rule that expects columns.
                            sample.Add(new List<string> { line });
                        }
                    }
                }

                // Next rule expects the first row to be the header
                sample.Insert(0, new List<string> { "" });

                return sample;
            }
            catch (UnauthorizedAccessException e)
            {
                // Access errors are rethrown with the resolved path, while any other read failure
                // is logged and returns what was read so far.
                throw new Exception(String.Format("UnauthorizedAccessException: {0}, InnerException: {1}", path, e.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplyOpenSourceFileRule: " + e.Message);
                return sample;
            }
        }

        // This function opens a txt file and extracts the csv data
        private static List<List<string>> ApplyOpenSourceFileRule(OpenSourceRule rule)
        {
            return ApplyOpenSourceFileRuleInner(rule.GetFile());
        }

        // This function opens a txt file and extracts the csv data
        private static List<List<string>> ApplyOpenSourceFolderRule(OpenSourceRule rule)
        {
            string path = rule.Path;

            // Exact file name given: combine folder, name and extension
            if(rule.Filter == OpenSourceRule.FilterType.Exact && !string.IsNullOrEmpty(rule.FilterString) && !string.IsNullOrEmpty(rule.Extension))
            {
                path = Path.Combine(path, rule.GetExactFileName());
            }
            else
            {
                if (!Directory.Exists(path))
                {
                    // Return empty list
                    return new List<List<string>>();
                }

                // Get the directory info
                DirectoryInfo directory = new DirectoryInfo(path);

                // Get the files
                List<FileInfo> files;
                // Latest sorts newest first by creation time, so the filters below pick the most
                // recently created match.
                if (rule.Latest == true)
                {
                    files = directory.GetFiles().OrderByDescending(x => x.CreationTime).ToList();
                }
                else
                {
                    files = directory.GetFiles().ToList();
                }

                var filterFunction = default(Predicate<FileInfo>);

                if (!string.IsNullOrEmpty(rule.FilterString))
                {
                    // Search for content
                    switch (rule.Filter)
                    {
                        case OpenSourceRule.FilterType.StartsWith:
                            filterFunction = f => f.Name.StartsWith(rule.FilterString);
                            break;
                        case OpenSourceRule.FilterType.EndsWith:
                            filterFunction = f => f.Name.EndsWith(rule.FilterString);
                            break;
                        case OpenSourceRule.FilterType.Contains:
                            filterFunction = f => f.Name.Contains(rule.FilterString);
                            break;
                    }
                }

                bool includeExtension = !string.IsNullOrEmpty(rule.Extension);
                string extension = includeExtension && !rule.Extension.StartsWith(".") ? "." + rule.Extension : rule.Extension;

                // The Exact filter lands here with no predicate: it matches the name without its
                // extension, and the extension is checked only when one is given.
                if (filterFunction == null)
                {
                    if (!string.IsNullOrEmpty(rule.FilterString))
                    {
                        for (int i = 0; i < files.Count; i++)
                        {
                            var noExtensionFileName = System.IO.Path.GetFileNameWithoutExtension(files[i].Name);
                            if (noExtensionFileName != rule.FilterString)
                            {
                                continue;
                            }

                            if (!includeExtension)
                            {
                                path = files[i].FullName;
                                break;
                            }

                            if (files[i].Extension != extension)
                            {
                                continue;
                            }

                            path = files[i].FullName;
                            break;
                        }
                    }
                    else
                    {
                        // Take first file
                        path = files.FirstOrDefault()?.FullName;
                    }
                }
                else
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Get the file
                        FileInfo file = files[i];

                        // The extension, given with or without its dot, is compared exactly,
                        // letter case included.
                        if (includeExtension)
                        {
                            if (extension != file.Extension)
                            {
                                continue;
                            }
                        }

                        // Check if the file name matches the filter
                        if (filterFunction(file))
                        {
                            path = file.FullName;
                            break;
                        }
                    }
                }
            }

            // Every unresolved case ends in an empty list with no placeholder header, which later
            // header-based rules do not expect.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                // Return empty list
                return new List<List<string>>();
            }
            else
            {
                return ApplyOpenSourceFileRuleInner(path);
            }
        }

        // This function applies the set delimiter rule
        private static List<List<string>> ApplySetDelimiterRule(List<List<string>> sample, SetDelimiterRule rule)
        {
            try
            {
                string delimiter = rule.Delimiter;

                if (string.IsNullOrEmpty(delimiter))
                {
                    return sample;
                }

                // Split the data by the delimiter
                sample = sample.Select(row => row.FirstOrDefault().Split(new string[] { delimiter }, StringSplitOptions.None).ToList()).ToList();

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplySetDelimiterRule: " + e.Message);
                return sample;
            }
        }

        // This function gets the maximum amount of columns in the csv data
        public static int GetMaxColumns(List<List<string>> sample)
        {
            // With only a header row or less, at least one column is reported. The first row is
            // treated as the header and left out of the count.
            if (sample.Count < 2)
            {
                return 1;
            }
            return sample.Skip(1).OrderByDescending(list => list.Count).First().Count;
        }

        // This function creates a header row
        private static List<string> CreateHeaderRow(List<List<string>> sample)
        { 
            // The caller's header is skipped here, and GetMaxColumns skips one more row, so the
            // first data row is left out of the count.
            var data = sample.Skip(1).ToList();
            List<string> headerRow = new List<string>(); ;

            // Get max columns
            int maxColumns = GetMaxColumns(data);

            // Create the header row
            for (int i = 0; i < maxColumns; i++)
            {
                headerRow.Add("");
            }

            return headerRow;
        }

        // This function applies the search and replace rule
        private static List<List<string>> ApplySearchAndReplaceRule(List<List<string>> sample, SearchAndReplaceRule rule)
        {
            try
            {
                Axis axis = rule.Axis;
                Range from_to_column_row = rule.Range;
                string search = rule.Search;
                string replace = rule.Replace;
                bool sensitive_or_lower_case = rule.CaseSensitive;

                // The header is held aside so searches never change it, then put back on top.
                List<string> Header = sample.First();
                sample = sample.Skip(1).ToList();

                switch (axis)
                {
                    case Axis.Column:
                        sample = ColumnSAR(sample, from_to_column_row, search, replace, sensitive_or_lower_case);
                        break;
                    case Axis.Row:
                        sample = RowSAR(sample, from_to_column_row, search, replace, sensitive_or_lower_case);
                        break;
                    case Axis.Table:
                        sample = TableSAR(sample, search, replace, sensitive_or_lower_case);
                        break;
                }

                sample.Insert(0, Header);

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplySearchAndReplaceRule: " + e.Message);
                return sample;
            }
        }

        // This function searches and replaces the rows
        private static List<List<string>> RowSAR(List<List<string>> data, Range range, string search, string replace, bool sensitive)
        {
            // Range.From is one-based. Range is a struct, so the decrement changes only this
            // copy and not the rule's Range. With From=2, To=4,
            // data rows 1 through 3 (zero-based) are searched.
            range.From--;
            int final_row;
            final_row = range.To > data.Count ? data.Count : range.To;

            for (int i = range.From; i < final_row; i++)
            {
                for (int j = 0; j < data[i].Count; j++)
                {
                    if (sensitive && data[i][j] == search)
                    {
                        data[i][j] = replace;
                    }
                    else if (!sensitive && data[i][j].ToLower() == search.ToLower())
                    {
                        data[i][j] = replace;
                    }
                }
            }
            return data;
        }

        // This function searches and replaces the columns
        private static List<List<string>> ColumnSAR(List<List<string>> data, Range range, string search, string replace, bool sensitive)
        {
            range.From--;
            int final_row;
            // The column limit comes from the first data row only; a shorter later row is
            // searched up to its own length.
            int first_count = data.Count > 0 ? data[0].Count : 0;
            final_row = range.To > first_count ? first_count : range.To;

            for (int i = 0; i < data.Count; i++)
            {
                for (int j = range.From; j < final_row && j < data[i].Count; j++)
                {
                    if (sensitive && data[i][j] == search)
                    {
                        data[i][j] = replace;
                    }
                    else if (!sensitive && data[i][j].ToLower() == search.ToLower())
                    {
                        data[i][j] = replace;
                    }
                }
            }
            return data;
        }

        // This function searches and replaces the table
        private static List<List<string>> TableSAR(List<List<string>> data, string search, string replace, bool sensitive)
        {
            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < data[i].Count; j++)
                {
                    if (sensitive && data[i][j] == search)
                    {
                        data[i][j] = replace;
                    }
                    else if (!sensitive && data[i][j].ToLower() == search.ToLower())
                    {
                        data[i][j] = replace;
                    }
                }
            }
            return data;
        }

        // This function applies the filter data rule
        private static List<List<string>> ApplyFilterDataRule(List<List<string>> sample, FilterDataRule rule)
        {
            try
            {
                Axis axis = rule.Axis;
                Range from_to = rule.Range;
                bool keep = rule.Keep;
                bool before_last_line = rule.BeforeLastLine;

                if (axis == Axis.Column)
                {
                    sample = SelectColumns(sample, from_to, keep);
                }
                else if (axis == Axis.Row)
                {
                    // The row filter works on a copy of the outer list, but the row lists inside
                    // it are still shared.
                    sample = SelectRow(sample.ToList(), from_to, keep, before_last_line);
                }

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplyFilterDataRule: " + e.Message);
                return sample;
            }
        }

        // This function selects a column
        private static List<List<string>> SelectColumns(List<List<string>> sample, Range range, bool keep)
        {
            // Range is a struct, so this decrement changes only this copy and not the rule's
            // Range. With From=2 and To=3, keep
            // returns columns 1 and 2 (zero-based) of every row, header included.
            range.From--;

            if (keep)
            {
                return sample.Select(row =>
                {
                    int length = range.To - range.From;
                    return row.Skip(range.From).Take(length).ToList();
                }).ToList();
            }
            else
            {
                return sample.Select(row =>
                {
                    int length = range.To - range.From;
                    // This removes the columns from the existing row lists in place, so any
                    // outside reference to those rows sees the change too.
                    row.RemoveRange(range.From, length);
                    return row;
                }).ToList();
            }
        }

        // This function selects a row
        private static List<List<string>> SelectRow(List<List<string>> sample, Range range, bool keep, bool last)
        {
            if(keep)
            {
                var headerRow = sample.First();

                // Rows are one-based counts of data rows after the header. With From=2 and To=4,
                // three rows are kept starting at the second data row.
                int length = range.To - range.From + 1;
                int start = range.From - 1 < 0 ? 0 : range.From - 1;

                if (last)
                {
                    // When keeping before the last line, the length depends on the start and the row
                    // count instead of a fixed span.
                    length = sample.Count - 1 - start - 1;
                }

                // Remove the header row from the data
                sample = sample.Skip(1).Skip(start).Take(length).ToList();

                // Add header row back to the data
                sample.Insert(0, headerRow);

                return sample;

            }
            else
            {
               
                int length = range.To - range.From + 1;

                if (last)
                {
                    int start = range.From - 1 < 0 ? 0 : range.From - 1;
                    length = sample.Count - 1 - start - 1;
                }

                // Range.From is used here as a zero-based index into the full list, header
                // included, unlike the keep branch.
                sample.RemoveRange(range.From, length);

                return sample;
            }

        }

        // This function applies the set column rule
        private static List<List<string>> ApplySetColumnRule(List<List<string>> sample, SetColumnRule rule)
        {
            try
            {
                // Extend the sample to the range
                while (rule.Range.From >= sample.First().Count)
                {
                    while (sample.First().Count - 1 != rule.Range.From)
                    {
                        sample.First().Add("");
                    }
                }

                // Set the column to the attribute e.g. Value
                sample[0][rule.Range.From] = rule.Attribute;

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplySetColumnRule: " + e.Message);
                return sample;
            }
        }

        // This function applies the set timestamp rule
        private static List<List<string>> ApplySetTimestampRule(List<List<string>> sample, SetTimestampRule rule)
        {
            try
            {
                // The format has no zero padding on month or day and uses ':' before the
                // milliseconds, so 5 March 2024 13:04:05.007 becomes "2024-3-5T13:04:05:007".
                string timestampFormat = "yyyy-M-dTHH:mm:ss:fff";
                // Source true stamps every row with the current UTC time; otherwise the last write
                // time of the rule's file is used, also in UTC.
                DateTime time = rule.Source ? System.DateTime.UtcNow : File.GetLastWriteTimeUtc(rule.FilePath);
                string timestamp = time.ToString(timestampFormat);

                if (!rule.UTC)
                {
                    // The local form is derived from the same instant, so both options name the
                    // same moment and differ only in offset.
                    timestamp = time.ToLocalTime().ToString(timestampFormat);
                }

                // Check if timestamp header exists
                var index = sample.First().IndexOf(AttributeTypes.Timestamp);

                if (index < 0)
                {
                    // Add timestamp header
                    sample[0].Add(ItemXML.Headers.Timestamp);
                    for (int i = 1; i < sample.Count; i++)
                    {
                        sample[i].Add(timestamp);
                    }
                }
                else
                {
                    // Add timestamp to each row
                    foreach (var row in sample.Skip(1))
                    {
                        // Rows shorter than the header keep their length and receive no timestamp,
                        // so an IndexOutOfRange error cannot be raised here.
                        if(index < row.Count)
                        {
                            row[index] = timestamp;
                        }
                    }
                }

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplySetTimestampRule: " + e.Message);
                return sample;
            }
        }

        // This function applies the set data type rule
        private static List<List<string>> ApplySetDataTypeRule(List<List<string>> sample, SetDataTypeRule rule)
        {
            try
            {
                var value_index = sample.First().IndexOf(AttributeTypes.Value);
                var datatype_index = sample.First().IndexOf(AttributeTypes.DataType);

                if (value_index < 0 || datatype_index < 0)
                {
                    return sample;
                }

                foreach (var row in sample.Skip(1))
                {
                    // Every cell is a string, so this always writes "System.String"; the null
                    // branch is never taken.
                    var type = row[value_index].GetType();
                    row[datatype_index] = (type == null) ? "System.String" : type.ToString();
                }

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplySetDataTypeRule: " + e.Message);
                return sample;
            }
        }

        // This function applies the transpose rule
        private static List<List<string>> ApplyTransposeRule(List<List<string>> sample, TransposeRule rule)
        {
            try
            {
                if (rule.Flip)
                {
                    sample = FlipAxis(sample.ToList(), rule.Axis);
                }
                else {
                    sample = Transpose(sample.ToList());
                }

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplyTransposeRule: " + e.Message);
                return sample;
            }
        }

        // This function flips the axis of the csv data
        private static List<List<string>> FlipAxis(List<List<string>> sample, Axis axis)
        {
            if (axis == Axis.Row)
            {
                for (int i = 0; i < sample.Count; i++)
                {
                    // Row flip reverses the cells of each row in place; column flip reverses the
                    // row order, so the header ends up last.
                    sample[i].Reverse();
                }
                return sample;
            }
            else if (axis == Axis.Column)
            {
                sample.Reverse();
                return sample;
            }
            else
            {
                return sample;
            }
        }


        // This function transposes the csv data
        private static List<List<string>> Transpose(List<List<string>> sample)
        {
            // Transpose the csv data (rows become columns and columns become rows)
            List<List<string>> transposedList = sample
                .SelectMany(inner => inner.Select((item, index) => new { item, index }))
                .GroupBy(i => i.index, i => i.item)
                .Select(g => g.ToList())
                .ToList();
            return transposedList;
        }

        // This function applies the line number column rule
        private static List<List<string>> ApplyLineNumberColumnRule(List<List<string>> sample, LineNumberColumnRule rule)
        {
            try
            {
                List<string> headerRow = sample.First();

                // Remove the header row from the data
                sample = sample.Skip(1).ToList();

                if (rule.Axis == Axis.Row)
                {
                    // Create a new column
                    List<string> column = new List<string>();

                    // The new first data row holds 1..n, where n is the widest row's width, so
                    // each column gets a number. An empty data set makes First throw, and the
                    // catch returns the sample without its header.
                    int maxCellsCount = sample.OrderByDescending(cells => cells.Count).First().Count;

                    for (int i = 0; i < maxCellsCount; i++)
                    {
                        column.Add((i + 1).ToString());
                    }

                    // Insert the column
                    sample.Insert(0, column);
                }
                else if (rule.Axis == Axis.Column)
                {
                    // A blank header cell keeps the header aligned with the number column added to
                    // every data row.
                    headerRow.Insert(0, "");

                    for (int i = 0; i < sample.Count; i++)
                    {
                        sample[i].Insert(0, (i + 1).ToString());
                    }
                }

                sample.Insert(0, headerRow);

                return sample;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                WriteLog("ApplyLineNumberColumnRule: " + e.Message);
                return sample;
            }
        }

        // This function applies the header row rule
        private static List<List<string>> ApplyHeaderRowRuleList(List<List<string>> sample, SetHeaderRowRule rule)
        {
            var pos = rule.Range.From;

            // The position counts from zero over the whole list, so From=1 selects the first line
            // read from the file.
            if (sample == null || pos >= sample.Count)
            {
                return sample;
            }

            // Move the row at 'pos' to the top
            List<string> rowToMove = sample[pos];
            sample.RemoveAt(pos);

            // When the top row is the empty placeholder written on open, the moved row replaces
            // it. Otherwise the moved row is stacked above the existing top row.
            if (sample[0].All(i => string.IsNullOrEmpty(i)))
            {
                sample[0] = rowToMove;
            }
            else
            {
                sample.Insert(0, rowToMove);
            }

            return sample;
        }

        // This function applies the excel format rule
        private static List<List<string>> ApplySetExcelFormatRule(List<List<string>> sample, SetExcelFormatRule rule)
        {
            List<List<string>> result = new List<List<string>>();
            // Range.From is one-based here and is not modified, unlike the filter and search
            // rules.
            int timestampCol = rule.Range.From - 1;
            DateTime? systemTime = null;

            switch (rule.TimeType)
            {
                case SetExcelFormatRule.Timestamp.SystemTime:
                    systemTime = DateTime.Now;
                    break;
                case SetExcelFormatRule.Timestamp.FileTime:
                    // FileTime uses the file's last access time in local time, unlike
                    // SetTimestampRule, which uses the last write time.
                    systemTime = new FileInfo(rule.OpenSourceRule.GetFile()).LastAccessTime;
                    break;
            }

            result.Add(new List<string>() { AttributeTypes.Timestamp, AttributeTypes.Name, AttributeTypes.Value });

            Dictionary<int, string> headerCellColumns = new Dictionary<int, string>();
            // This dictionary is cleared at the start of each row, so a row with fewer cells
            // emits only its own values.
            Dictionary<string, string> dataCellColumns = new Dictionary<string, string>();

            for (int r = 0; r < sample.Count; r++)
            {
                List<string> row = sample[r];
                string timestampCell = systemTime?.ToString();
                dataCellColumns.Clear();

                for (int c = 0; c < row.Count; c++)
                {
                    string cell = row[c];

                    if (r == 0)
                    {
                        headerCellColumns[c] = cell;
                        continue;
                    }

                    // if element in timestamp column, then set as timestamp
                    if (rule.TimeType == SetExcelFormatRule.Timestamp.Column && c == timestampCol)
                    {
                        // Only with TimeType Column does a column supply the timestamp; with the
                        // other types the column is treated as ordinary data.
                        timestampCell = cell;
                        continue;
                    }

                    // otherwise, save as dataCellColumns with column name as key and cell as value
                    if (headerCellColumns.TryGetValue(c, out string colName))
                    {
                        dataCellColumns[colName] = cell;
                    }
                }

                if (r == 0)
                {
                    continue; // skip first record
                }

                // only save if there's a timestamp
                if (string.IsNullOrEmpty(timestampCell))
                {
                    // Rows with an empty timestamp cell produce no records at all.
                    continue;
                }

                // SystemTime and FileTime are passed in in different formats e.g. 2023-07-17T23:59:17.2008627+02:00 vs 17/07/2023 23:59:17
                if (rule.TimeType != SetExcelFormatRule.Timestamp.Column)
                {
                    if (DateTime.TryParse(timestampCell, out var time))
                    {
                        time = rule.Zone == SetExcelFormatRule.Timezone.UTC ? time.ToUniversalTime() : time.ToLocalTime();
                        // The round trip through DateTime.ToString uses the current culture, so
                        // the output format depends on the machine's culture.
                        timestampCell = time.ToString();
                    }
                }

                foreach (var item in dataCellColumns)
                {
                    // One row of width n becomes up to n output records of the form (timestamp,
                    // column name, value). Cells without a header name are dropped.
                    result.Add(new List<string>() { timestampCell, item.Key, item.Value });
                }

            }

            return result;
        }
    }
}
