using System.Collections.Generic;
using System.Text;

namespace Resources.InterProcess
{
    public partial class Excelxml
    {
        /// <summary>The longest CSV text one call returns (the UA servers' default string limit).</summary>
        public const int MaxCsvStringLength = 65535;

        /// <summary>
        /// The bridges and calculations as CSV text (a header of the default bridge save columns and one
        /// line an item), as many items as fit in <see cref="MaxCsvStringLength"/>; remaining is the count
        /// of items that did not fit.
        /// </summary>
        public static string ExportAsCsvBridgeStringCollection(List<EItem> items, ref int remaining)
        {
            List<ExcelColumns.Column> columns = ExcelColumns.BridgeItemColumnsDefaultSaveConfig;
            StringBuilder csvstring = new StringBuilder();
            AddHeaderFile(columns, csvstring);
            remaining = 0;
            for (int i = 0; i < items.Count; i++)
            {
                string line = items[i].GetCSV(columns);
                if (i > 0 && csvstring.Length + line.Length + 2 > MaxCsvStringLength)
                {
                    remaining = items.Count - i;
                    break;
                }
                csvstring.AppendLine(line);
            }
            return csvstring.ToString();
        }
    }
}
