using CsvHelper;
using Debugging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Resources.InterProcess
{
    /// <summary>
    /// The CSV helpers the import and export pieces of Excelxml call: delimiter detection, the
    /// bridge-file parse, the CSV exports and the item lookups by record.
    /// </summary>
    public partial class Excelxml
    {
        /// <summary>
        /// The first candidate found in the header line wins, in list order. The reader is rewound
        /// afterwards, so a CsvReader on it starts at the header again.
        /// </summary>
        public static string DetectDelimiter(StreamReader reader)
        {
            var possibleDelimiters = new List<string> { ",", "-", "\t", ";", "|", "." };
            reader.BaseStream.Position = 0;
            reader.DiscardBufferedData();
            var header = reader.ReadLine() ?? "";
            reader.BaseStream.Position = 0;
            reader.DiscardBufferedData();
            foreach (var d in possibleDelimiters)
            {
                if (header.Contains(d))
                    return d;
            }
            throw new FormatException("Cannot find a valid delimiter, OPC Expert reconizes the following as vaild delimiters: \",\", \";\", \"\\t\", \"|\", \".\", \"-\"");
        }

        /// <summary>
        /// A file with destination or calculation columns holds bridges and calculations, not
        /// plain items.
        /// </summary>
        private static bool IsVirtualItems(List<ExcelColumns.Column> columns)
        {
            return columns.Exists(c => ExcelColumns.NewBridgeColumns.Contains(c) || c == ExcelColumns.Column.CalculationName);
        }

        /// <summary>
        /// Reads a bridge file and builds its network, computers, servers, branches and items, and
        /// the bridges of its rows.
        /// </summary>
        private static List<Resource> ParseBridgeCSVFile(EComputer localcomputer, ENetwork entirenetwork, string filename, out List<ResourceInfo> ErrorMessages, out List<ResourceInfo> WarningMessages, CommonInterfaces.Modals.CustomProgressBar openThreadProgressBar = null)
        {
            openThreadProgressBar?.SetLabel("Reading the bridge file...");
            List<CsvBridgeFile> bridgeitems = LoadBridgeCsvFile(filename, out ErrorMessages, out WarningMessages);
            // The reader keeps the quotes of quoted fields.
            bridgeitems.ForEach(b => b.Trim('\"'));
            openThreadProgressBar?.SetLabel("Creating the bridged items...");
            List<Resource> sources = CreateOriginalItems(entirenetwork, localcomputer, bridgeitems);
            if (sources == null) return null;
            // One bridge a row on the local computer's virtual server; a row without a calculation
            // name is named by its line.
            Dictionary<string, Resource> bridges = new Dictionary<string, Resource>();
            Dictionary<string, Resource> inputs = new Dictionary<string, Resource> { { localcomputer.BrowsePath.ToLower(), localcomputer }, { entirenetwork.BrowsePath, entirenetwork } };
            for (int i = 0; i < bridgeitems.Count; i++)
                CreateVirtualItem(bridgeitems[i], ref bridges, ref inputs, string.IsNullOrWhiteSpace(bridgeitems[i].CalculationName) ? "Bridge " + (i + 1) : bridgeitems[i].CalculationName, entirenetwork, localcomputer);
            return sources.Concat(bridges.Values).ToList();
        }

        /// <summary>
        /// Writes a header of the columns' names and one line a item.
        /// </summary>
        public static void ExportToCSV(List<ExcelColumns.Column> columns, List<EItem> items, string filename)
        {
            StringBuilder csvstring = new StringBuilder();
            AddHeaderFile(columns, csvstring);
            foreach (EItem item in items)
                csvstring.AppendLine(item.GetCSV(columns));
            File.WriteAllText(filename, csvstring.ToString());
        }

        /// <summary>
        /// Writes bridges and calculations: with bHeader a new file with its header, otherwise the
        /// lines are appended to the file.
        /// </summary>
        public static void ExportToCSVBridge(List<ExcelColumns.Column> columns, List<EItem> items, string filename, bool bHeader)
        {
            StringBuilder csvstring = new StringBuilder();
            if (bHeader) AddHeaderFile(columns, csvstring);
            foreach (EItem item in items)
                csvstring.AppendLine(item.GetCSV(columns));
            if (bHeader) File.WriteAllText(filename, csvstring.ToString());
            else File.AppendAllText(filename, csvstring.ToString());
        }

        /// <summary>
        /// Writes bridge records with their column names as the header.
        /// </summary>
        public static void ExportToCSVBridge(List<CsvBridgeFile> records, string filename)
        {
            using (StreamWriter writer = new StreamWriter(filename))
            using (CsvWriter csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.WriteRecords(records);
            }
        }

        private static EItem CheckForItem(Resource parent, CsvFile csvItem, bool bSource)
        {
            return CheckForItem(parent, GetItemColumns(csvItem.GetValueFromRecord, bSource), bSource);
        }

        private static EItem CheckForItemBridge(Resource parent, CsvBridgeFile bridgeitem, bool updateca)
        {
            // The CsvFile layout reads each server type and data type column from its own field.
            return CheckForItem(parent, bridgeitem.toCsvFile(), updateca);
        }

        /// <summary>
        /// The record's filled columns; the item ID column of the side asked for is always there.
        /// </summary>
        private static Dictionary<ExcelColumns.Column, string> GetItemColumns(Func<ExcelColumns.Column, string> getvalue, bool bSource)
        {
            var columns = new Dictionary<ExcelColumns.Column, string>();
            foreach (ExcelColumns.Column column in Enum.GetValues(typeof(ExcelColumns.Column)))
            {
                string value = getvalue(column);
                if (!string.IsNullOrEmpty(value)) columns[column] = value;
            }
            var idcolumn = bSource ? ExcelColumns.Column.SourceItemID : ExcelColumns.Column.DestinationItemID;
            if (!columns.ContainsKey(idcolumn)) columns[idcolumn] = "";
            return columns;
        }

        /// <summary>
        /// The serial ports of a serial port file (Com Port, Baud Rate, Parity, Stopbits); without
        /// a file, the ones ExportSerialPorts saved, else this computer's ports with their default
        /// settings.
        /// </summary>
        public static List<SerialPort> ParseSerialPorts(string filename)
        {
            List<SerialPort> ports = new List<SerialPort>();
            try
            {
                filename = filename ?? (File.Exists(SerialPortsFileName) ? SerialPortsFileName : null);
                if (filename == null)
                {
                    foreach (string name in SerialPort.GetPortNames())
                        ports.Add(new SerialPort(name));
                    return ports;
                }
                using (StreamReader reader = new StreamReader(filename))
                using (CsvReader csv = new CsvReader(reader, CultureInfo.InvariantCulture))
                {
                    foreach (SerialPortFile record in csv.GetRecords<SerialPortFile>())
                    {
                        if (string.IsNullOrWhiteSpace(record.ComPort)) continue;
                        SerialPort port = new SerialPort(record.ComPort.Trim());
                        if (int.TryParse(record.BaudRate, out int baudrate)) port.BaudRate = baudrate;
                        if (Enum.TryParse(record.Parity, true, out Parity parity)) port.Parity = parity;
                        if (Enum.TryParse(record.Stopbits, true, out StopBits stopbits)) port.StopBits = stopbits;
                        ports.Add(port);
                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError("The serial ports could not be read: " + e.Message);
                return null;
            }
            return ports;
        }

        /// <summary>
        /// Reads a plug-in server's calculation file.
        /// </summary>
        public static List<CsvCalculationFile> ParsePluginCalculationCSV(string path, out List<ResourceInfo> errorMessages, out List<ResourceInfo> warningMessages)
        {
            return LoadCalculationCsvFile(path, out errorMessages, out warningMessages);
        }
    }
}
