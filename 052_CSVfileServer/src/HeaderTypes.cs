/*
 * Maps the column keys used in a configuration's ColumnIndexes to the header strings defined by
 * ItemXML.Headers, for the CSV header row.
 */
using System.Collections.Generic;

using CsvClassLibrary;

namespace CSVfileServer
{
    class HeaderTypes
    {

        /// <summary>
        /// Keys must match ColumnIndexes keys exactly; CreateTrueCsvHeader throws for any other
        /// key.
        /// </summary>
        public Dictionary<string, string> CsvHeaders = new Dictionary<string,string>();
        public HeaderTypes()
        {
            CsvHeaders.Add("ItemID", ItemXML.Headers.ItemID);
            CsvHeaders.Add("Name", ItemXML.Headers.Name);
            CsvHeaders.Add("DataType", ItemXML.Headers.DataType);
            CsvHeaders.Add("Path", ItemXML.Headers.Path);
            CsvHeaders.Add("Computer", ItemXML.Headers.Computer);
            CsvHeaders.Add("Server", ItemXML.Headers.Server);
            CsvHeaders.Add("Value", ItemXML.Headers.Value);
            CsvHeaders.Add("Writeable", ItemXML.Headers.Writeable);
            CsvHeaders.Add("Quality", ItemXML.Headers.Quality);
            CsvHeaders.Add("Timestamp", ItemXML.Headers.Timestamp);
            CsvHeaders.Add("Description", ItemXML.Headers.Description);

        }

    }
}
