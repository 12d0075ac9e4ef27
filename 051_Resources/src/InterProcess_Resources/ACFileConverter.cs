using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Resources.InterProcess_Resources
{
    public static class ACFileConverter
    {
        /// <summary>
        /// Prefix and suffix wrap every generated formula; GetJSONItem strips exactly these
        /// strings, before it removes the quotes, so changing them breaks the reverse
        /// conversion.
        /// </summary>
        private static string DefaultResolvePrefix = "ifError(ifNull(";
        private static string DefaultResolveSufix = ", alarmk(-1,\"lastval\")), alarmk(-1,\"lastval\"))";

        /// <summary>
        /// Method Converting JSON file content to CSV file
        /// </summary>
        /// <param name="filepath">Absolute file path for JSON file</param>
        public static void JSONfileToCSV(string filepath)
        {
            List<JACItem> readItems = ParseACJSON(filepath);
            List<CsvCalculationFile> items = new List<CsvCalculationFile>();
            if (readItems == null)
            {
                Debugging.LogTrace.WriteError("24112004 - ACFileConverter failed to parse file " + filepath + " - given file was not a correctlly formated JSON ");
                return;
            }
            foreach (JACItem read in readItems)
            {
                items.Add(GetCalcRecord(read));
            }
            // Drops items whose formula could not be built, so that only usable records reach the
            // CSV.
            items.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.Formula));
            if (items.Count > 0)
            {
                try
                {
                    SaveFileDialog resulted_record = new SaveFileDialog();
                    resulted_record.Filter = "csv files (*.csv)|*.csv";
                    resulted_record.FileName = "OPC Expert AC CSV test savefile";
                    if (resulted_record.ShowDialog() == DialogResult.OK)
                    {
                        CsvCalculationFile.WriteToCSV(resulted_record.FileName, items);
                    }
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("24111803 - Unable to save CSV file: \r\n" + ex.Message);
                }

            }
        }

        /// <summary>
        /// Method Converting CSV file content to JSON file
        /// </summary>
        /// <param name="filepath">Absolute file path for CSV file</param>
        public static void CSVfileToJSON(string filepath)
        {
            List<JACItem> items = new List<JACItem>();
            List<CsvCalculationFile> readItems = ParseCalculationCSV(filepath);
            foreach (CsvCalculationFile read in readItems)
            {
                items.Add(GetJSONItem(read));
            }
            if (items.Count > 0)
            {
                try
                {
                    // The first serialisation's result is discarded; any exception it raises
                    // reaches the catch before the dialog opens.
                    items.JsonParse();
                    SaveFileDialog resulted_record = new SaveFileDialog();
                    resulted_record.Filter = "JSON files (*.json)|*.json";
                    resulted_record.FileName = "OPC Expert AC JSON test savefile";
                    if (resulted_record.ShowDialog() == DialogResult.OK)
                    {
                        System.IO.File.WriteAllText(resulted_record.FileName, items.JsonParse());
                    }
                }
                catch (Exception ex)
                {
                    Debugging.LogTrace.WriteError("24111803 - Unable to save CSV file: \r\n" + ex.Message);
                }

            }
        }

        /// <summary>
        /// Parse loadable Action Correlation JSON to JSON Action Correlation Items
        /// </summary>
        /// <param name="filepath">Path to AC Json file to load</param>
        /// <returns>List of JSON Action Correlation Items</returns>
        private static List<JACItem> ParseACJSON(string filepath)
        {
            string FileContent = "";
            using (var reader = new StreamReader(filepath))
            {
                FileContent = reader.ReadToEnd();
            }
            List<JACItem> items;
            if (FileContent.JsonTryParseTo(out items))
                return items;
            else
            {
                Debugging.LogTrace.WriteError("24112003 - ACFileConverter failed to parse file " + filepath + " - given file was not JSON file");
                return null;
            }
        }

        /// <summary>
        /// Convert JSON Action Correlation Item to Calculation record
        /// </summary>
        /// <param name="item">JSON Action Correlation item to convert</param>
        /// <returns>CSV Calculation record of the given Action Correlation item</returns>
        private static CsvCalculationFile GetCalcRecord(JACItem item)
        {
            System.Text.StringBuilder Formula = new System.Text.StringBuilder();
            CsvCalculationFile resulted_record = new CsvCalculationFile();
            // Changes the source item in place: "number" becomes "Int32", and any name that does
            // not resolve as a System type, the way the calculation record resolves it, becomes "String".
            if (item.DataType.ToLower() == "number") item.DataType = "Int32"; // this is old OLD OPC Expert data type name
            if (Type.GetType("System." + item.DataType, false, true) == null) item.DataType = "String"; // in case we do not recognize the type, we settle for possibly most used type
            if (IsValidComparison(item.Mode))
                Formula.Append("if(Item(\"" + item.ItemID + "\") " + item.Mode + " \"" + item.Threshold + "\", *, alarmk(\"" + item.AlarmID + "\", \"" + item.Severity + "\"))");
            if (item.Conditions != null)
            {
                foreach (JConditions condition in item.Conditions)
                {
                    if (IsValidComparison(condition.ConditionMode))
                    {
                        // This alarm id is not quoted, unlike the id in the top-level rule.
                        System.Text.StringBuilder tempFormula = new System.Text.StringBuilder("if(Item(\"" + item.ItemID + "\") " + condition.ConditionMode + " \"" + condition.ConditionThreshold + "\", *, alarmk(" + item.AlarmID + ", \"" + condition.ConditionSeverity + "\"))");
                        if (Formula.Length == 0) Formula.Append(tempFormula.ToString());
                        else Formula.Replace("*", tempFormula.ToString());
                    }
                    else
                        Debugging.LogTrace.WriteWarning("24112002 - ACFileConverter.GetCalcRecord(JACItem item) was unable to create formula for " + condition.ConditionName + " - no valid mode was given");
                }
            }
            // Any "*" still left becomes the no-alarm fallback, so a formula for one rule reads
            // if(cond, alarmk("0","none"), alarmk(id, sev)).
            Formula.Replace("*", "alarmk(\"0\",\"none\")");
            if (string.IsNullOrEmpty(Formula.ToString()))
            {
                Debugging.LogTrace.WriteError("24112001 - ACFileConverter.GetCalcRecord(JACItem item) was unable to create formula for " + item.Name + " - resulted formula was empty");
                return null;
            }
            else
            {
                resulted_record.Formula = DefaultResolvePrefix + Formula.ToString() + DefaultResolveSufix;
                resulted_record.Name = item.Name;
                resulted_record.UpdateRate = item.UpdateRate;
                resulted_record.DataType = item.DataType;
                return resulted_record;
            }
        }

        /// <summary>
        /// Converts Calculation record item to JSON Action Correlation item
        /// </summary>
        /// <param name="record">Calculation recory to convert</param>
        /// <returns>JSON Action Correlation item of given Calculation record</returns>
        private static JACItem GetJSONItem(CsvCalculationFile record)
        {
            JACItem resulted_item = new JACItem();
            if (record.DataType.ToLower() == "int") record.DataType = "NUMBER"; // this was an old data type of OPC Expert
            resulted_item.DataType = record.DataType.ToUpper();
            resulted_item.Name = record.Name;
            resulted_item.UpdateRate = record.UpdateRate;
            resulted_item.Enabled = true;
            // Once the wrapper and quotes are removed, the formula is split on commas, so an item
            // id or threshold that contains a comma breaks the parse.
            string Formula = record.Formula.Replace(DefaultResolvePrefix, string.Empty).Replace(DefaultResolveSufix, string.Empty).Replace("\"", string.Empty);
            // Matches a comparison operator bounded by whitespace or a quote; the longer operators
            // are listed first so "<=" or "<>" is not read as "<".
            string RegexPattern = @"[\s\""](?><=|>=|<>|<|>|==|=|!=)[\s\""]";
            string[] formula_split = Formula.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            List<JConditions> temp_conditions = new List<JConditions>();
            List<string> temp_severities = new List<string>();
            for (int i = 0; i < formula_split.Length; i++)
            {
                if (formula_split[i].Replace(" ", string.Empty).StartsWith("if(Item("))
                {
                    JConditions condition = new JConditions();
                    string[] temp = System.Text.RegularExpressions.Regex.Split(formula_split[i], RegexPattern);
                    var match = System.Text.RegularExpressions.Regex.Match(formula_split[i], RegexPattern);
                    if (!match.Success)
                        continue;
                    condition.ConditionMode = (match.Value).Trim(new char[] { '(', ')', '\"', ' ' });
                    if (temp.Length > 1)
                    {
                        resulted_item.ItemID = temp.First().Replace("if(Item(", string.Empty).Trim(new char[] { ')' });
                        condition.ConditionThreshold = temp.Last().Trim(new char[] { ')' });
                        temp_conditions.Add(condition);
                    }
                }
                else if (formula_split[i].ToLower().Replace(" ", string.Empty).StartsWith("alarmk("))
                {
                    // Every alarmk segment overwrites AlarmID, so the last one wins, and that
                    // includes the fallback "0".
                    resulted_item.AlarmID = formula_split[i].Replace("alarmk(", string.Empty).Trim(new char[] { '(', ')', '\"', ' ' });
                }
                else
                {
                    temp_severities.Add(formula_split[i].Trim(new char[] { '(', ')', '\"', ' ' }));
                }
            }
            // The fallback "none" comes before the real severities in comma order, so it is
            // dropped when severities outnumber conditions.
            if (temp_conditions.Count < temp_severities.Count)
                temp_severities.RemoveAt(0);
            bool first = true;
            for (int i = 0; i < temp_conditions.Count; i++)
            {
                // The first condition fills the top-level Mode, Threshold and Severity, and the
                // rest become Conditions, mirroring GetCalcRecord.
                if (first)
                {
                    resulted_item.Severity = temp_severities[i];
                    resulted_item.Mode = temp_conditions[i].ConditionMode;
                    resulted_item.Threshold = temp_conditions[i].ConditionThreshold;
                    first = false;
                }
                else
                {
                    if (resulted_item.Conditions == null)
                        resulted_item.Conditions = new List<JConditions>();
                    JConditions tempCondition = temp_conditions[i];
                    tempCondition.ConditionSeverity = temp_severities[i];
                    resulted_item.Conditions.Add(tempCondition);
                }
            }
            return resulted_item;
        }

        /// <summary>
        /// Read AC CSV items
        /// </summary>
        private static List<CsvCalculationFile> ParseCalculationCSV(string CSVFile)
        {
            List<CsvCalculationFile> items = new List<CsvCalculationFile>();
            // A missing or unreadable file gives an empty list, so no dialog is shown.
            if (File.Exists(CSVFile))
            {
                try
                {
                    // Parse the CSV file indicated by the full CSV file name(with path)
                    List<ResourceInfo> version;
                    List<ResourceInfo> info;
                    items = Excelxml.ParsePluginCalculationCSV(CSVFile, out version, out info);
                }
                catch (Exception e)
                {
                    Debugging.LogTrace.WriteError("24111801 - OPC Expert failed and could not open \"" + Path.GetFileName(CSVFile) + "\".  This file is either corrupt or incorrect type.  The error is: " + Environment.NewLine + e.ToString());
                }
            }
            return items;
        }

        /// <summary>
        /// Only these exact operator strings are accepted; anything else, or null or empty, yields
        /// no formula branch.
        /// </summary>
        private static bool IsValidComparison(string comparionString)
        {
            if (string.IsNullOrEmpty(comparionString))
                return false;
            switch (comparionString)
            {
                case ">":
                case "<":
                case "<=":
                case ">=":
                case "=":
                case "==":
                case "!=":
                case "<>":
                    return true;
            }
            return false;
        }
    }
}
