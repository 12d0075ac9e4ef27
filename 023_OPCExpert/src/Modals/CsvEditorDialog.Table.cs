using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Resources.InterProcess;

namespace OPCExpert.Modals
{
    public partial class CsvEditorDialog
    {
        /// <summary>
        /// Splits CSV text (for example a server method's answer) into rows of fields. Without a
        /// delimiter it is detected from the text as a file's is.
        /// </summary>
        private static List<List<string>> GetCsvTableFromString(string csv, string delimiter)
        {
            var table = new List<List<string>>();
            if (string.IsNullOrEmpty(csv))
                return table;
            if (string.IsNullOrEmpty(delimiter))
            {
                using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(csv))))
                    delimiter = Excelxml.DetectDelimiter(reader);
            }
            char separator = string.IsNullOrEmpty(delimiter) ? ',' : delimiter[0];
            foreach (string line in csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l.Length > 0))
                table.Add(CustomControl.SplitLine(line, separator).ToList());
            return table;
        }
    }
}
