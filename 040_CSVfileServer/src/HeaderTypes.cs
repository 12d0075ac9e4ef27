using CsvClassLibrary;
using System.Collections.Generic;

namespace CSVfileServer
{
    /// <summary>
    /// HeaderTypes contains dictionary for true header ids used in CsvReader and ConfigurationManager classes.
    /// </summary>
    class HeaderTypes
    {
        /// <summary>
        /// Dictionary for True Header ids.
        /// </summary>
        public Dictionary<string, string> CsvHeaders = new Dictionary<string, string>();
        /// <summary>
        /// Constructor for Headers. CsvHeaders keys are header fields while it's value are the true header names.
        /// </summary>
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
