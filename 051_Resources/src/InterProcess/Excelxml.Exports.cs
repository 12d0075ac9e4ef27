using CsvHelper;
using Resources.InterProcess_Resources;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace Resources.InterProcess
{
    /// <summary>
    /// The exports of records the client builds itself: item records, the Modbus slave server's item
    /// file and the serial port settings.
    /// </summary>
    public partial class Excelxml
    {
        /// <summary>The serial port file ParseSerialPorts reads: in the program's folder.</summary>
        public static string SerialPortsFileName => Path.Combine(DataPool.ExcecutableDirectory, "Serial Ports.csv");

        /// <summary>
        /// Writes item records with their column names as the header. Columns no record fills are left out: with the
        /// destination and calculation ones the file would be read as bridges and calculations (IsVirtualItems). Lines end
        /// as LoadFile's reader (ParseCSVFile) expects them.
        /// </summary>
        public static void ExportToCSV(List<CsvFile> records, string filename)
        {
            using (StreamWriter writer = new StreamWriter(filename))
            using (CsvWriter csv = new CsvWriter(writer, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture) { NewLine = System.Environment.NewLine }))
            {
                var map = new CsvHelper.Configuration.DefaultClassMap<CsvFile>();
                map.AutoMap(CultureInfo.InvariantCulture);
                foreach (var property in typeof(CsvFile).GetProperties().Where(p => records.TrueForAll(r => p.GetValue(r) == null)))
                    map.Map(typeof(CsvFile), property).Ignore();
                csv.Context.RegisterClassMap(map);
                csv.WriteRecords(records);
            }
        }

        /// <summary>Writes the Modbus slave server's item file (its folder is created when missing).</summary>
        public static bool ExportToCSVModbusSlave(List<CsvModbusSlaveFile> records, string filename)
        {
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            return CsvModbusSlaveFile.Write(filename, records);
        }

        /// <summary>Writes the settings of the serial ports (Com Port, Baud Rate, Parity, Stopbits).</summary>
        public static void ExportSerialPorts(List<SerialPort> ports, string filename = null)
        {
            var records = new List<SerialPortFile>();
            foreach (SerialPort port in ports)
                records.Add(new SerialPortFile { ComPort = port.PortName, BaudRate = port.BaudRate.ToString(), Parity = port.Parity.ToString(), Stopbits = port.StopBits.ToString() });
            using (StreamWriter writer = new StreamWriter(filename ?? SerialPortsFileName))
            using (CsvWriter csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.WriteRecords(records);
            }
        }
    }
}
