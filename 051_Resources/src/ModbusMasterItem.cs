using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using EasyModbus;

namespace Resources
{
    /// <summary>
    /// One value on a slave of a ModbusMasterServer: a run of addresses in one Modbus table, read
    /// and written through the server's ModbusClient for the item's SlaveKey ("host:port" for TCP,
    /// the COM port name for RTU).
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class ModbusMasterItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// The values are the Modbus table numbers: 1 coils, 2 discrete inputs, 3 holding
        /// registers, 4 input registers.
        /// </summary>
        public enum BackendInterfaceType { Unknown = 0, Coils = 1, DiscretesInput = 2, HoldingRegisters = 3, InputRegisters = 4 }

        public enum ModbusConnectionType { TCP, RTU }

        public static Dictionary<string, BackendInterfaceType> Mappings = new Dictionary<string, BackendInterfaceType>()
        {
            { "coils", BackendInterfaceType.Coils },
            { "discretes input", BackendInterfaceType.DiscretesInput },
            { "holding registers", BackendInterfaceType.HoldingRegisters },
            { "input registers", BackendInterfaceType.InputRegisters }
        };

        public static Dictionary<string, BackendInterfaceType> LetterMappings = new Dictionary<string, BackendInterfaceType>()
        {
            { "C", BackendInterfaceType.Coils },
            { "D", BackendInterfaceType.DiscretesInput },
            { "H", BackendInterfaceType.HoldingRegisters },
            { "I", BackendInterfaceType.InputRegisters }
        };

        public BackendInterfaceType BackendInterface { get; set; } = BackendInterfaceType.Unknown;
        public List<int> Addresses { get; set; } = new List<int>();
        public ModbusConnectionType ConnectionType { get; private set; } = ModbusConnectionType.TCP;
        public string IPAddress { get; private set; } = "127.0.0.1";
        public int Port { get; private set; } = 502;
        public string SerialPortName { get; private set; }
        public byte SlaveID { get; private set; } = 1;

        /// <summary>
        /// The serial port an RTU item was made with, for the item dialog to show its settings.
        /// </summary>
        [NonSerialized]
        public SerialPort serialPort;

        public bool UseDecimalType = false;
        public bool ForceString = false;
        public bool ForceBool = false;

        /// <summary>
        /// The key of the slave connection in ModbusMasterServer.MasterDictionary.
        /// </summary>
        public string SlaveKey => ConnectionType == ModbusConnectionType.TCP ? IPAddress + ":" + Port.ToString() : SerialPortName;

        private ModbusClient Client => (Server as ModbusMasterServer)?.MasterDictionary.TryGetValue(SlaveKey, out ModbusClient client) == true ? client : null;

        /// <summary>
        /// For the XmlSerializer of ModbusMasterServer.ReadXml; ReadXml fills the item.
        /// </summary>
        public ModbusMasterItem() : base(null, null) { }

        /// <summary>
        /// A TCP slave item. The id starts with the slave as "host:port" (the item dialog's
        /// "host:port Holding Registers 10-11"), or holds its IPv4 address; the port defaults to 502.
        /// </summary>
        public ModbusMasterItem(Resource parent, string addresses, string backend, string id) : this(parent, ParseAddresses(addresses), backend, id) { }

        public ModbusMasterItem(Resource parent, int address, string backend, string id) : this(parent, new List<int> { address }, backend, id) { }

        public ModbusMasterItem(Resource parent, List<int> addresses, string backend, string id) : base(parent, null)
        {
            ConnectionType = ModbusConnectionType.TCP;
            Match hostport = Regex.Match(id ?? "", @"^\s*([^:\s]+):(\d+)");
            Match ip = Regex.Match(id ?? "", @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
            if (hostport.Success)
            {
                IPAddress = hostport.Groups[1].Value;
                Port = int.Parse(hostport.Groups[2].Value);
            }
            else if (ip.Success)
                IPAddress = ip.Value;
            Initialize(addresses, backend);
        }

        /// <summary>
        /// An RTU slave item on a serial port.
        /// </summary>
        public ModbusMasterItem(Resource parent, string addresses, string backend, string comPort, byte slaveID) : this(parent, ParseAddresses(addresses), backend, comPort, slaveID) { }

        public ModbusMasterItem(Resource parent, List<int> addresses, string backend, SerialPort port, byte slaveID) : this(parent, addresses, backend, port?.PortName, slaveID)
        {
            serialPort = port;
        }

        public ModbusMasterItem(Resource parent, List<int> addresses, string backend, string comPort, byte slaveID) : base(parent, null)
        {
            ConnectionType = ModbusConnectionType.RTU;
            SerialPortName = comPort;
            SlaveID = slaveID;
            Initialize(addresses, backend);
        }

        private void Initialize(List<int> addresses, string backend)
        {
            Addresses = addresses ?? new List<int>();
            BackendInterface = ParseBackend(backend);
            ItemProperties props = Properties;
            // Discrete inputs and input registers are read-only in Modbus.
            props.Writeable = BackendInterface == BackendInterfaceType.Coils || BackendInterface == BackendInterfaceType.HoldingRegisters;
            SetProperties(props);
            string name = BackendInterface.ToString() + " " + string.Join(",", Addresses);
            UserFriendlyName = name;
            BrowsePath = (Parent == null ? "" : Parent.BrowsePath + DirectoryPathSeparator) + SlaveKey + DirectoryPathSeparator + name;
            if (Parent != null) DirectoryPath.AddRange(Parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        /// <summary>
        /// Addresses as "5", "5,6,7" or "5-7".
        /// </summary>
        public static List<int> ParseAddresses(string addresses)
        {
            var list = new List<int>();
            foreach (string part in (addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] range = part.Split('-');
                if (range.Length == 2 && int.TryParse(range[0].Trim(), out int from) && int.TryParse(range[1].Trim(), out int to))
                    for (int a = from; a <= to; a++) list.Add(a);
                else if (int.TryParse(part.Trim(), out int address))
                    list.Add(address);
            }
            return list;
        }

        /// <summary>
        /// A table by name ("holding registers"), by letter ("H") or by enum name.
        /// </summary>
        public static BackendInterfaceType ParseBackend(string backend)
        {
            string text = (backend ?? "").Trim();
            if (Mappings.TryGetValue(text.ToLower(), out BackendInterfaceType byname)) return byname;
            if (LetterMappings.TryGetValue(text.ToUpper(), out BackendInterfaceType byletter)) return byletter;
            return Enum.TryParse(text, true, out BackendInterfaceType parsed) ? parsed : BackendInterfaceType.Unknown;
        }

        /// <summary>
        /// Reads the addresses from the slave. A single coil or input gives a bool, several a
        /// string of 0 and 1; registers give short, int/float or long/double by their count, or a
        /// string. A slave that does not answer gives bad quality with the last value kept.
        /// </summary>
        public override ItemProperties Read()
        {
            ItemProperties props = Properties;
            ModbusClient client = Client;
            try
            {
                if (client == null || Addresses.Count == 0) throw new InvalidOperationException("No slave connection or address for " + BrowsePath);
                if (ConnectionType == ModbusConnectionType.RTU) client.UnitIdentifier = SlaveID;
                if (!client.Connected) client.Connect();
                switch (BackendInterface)
                {
                    case BackendInterfaceType.Coils:
                        props.Value = BitsValue(client.ReadCoils(Addresses[0], Addresses.Count));
                        break;
                    case BackendInterfaceType.DiscretesInput:
                        props.Value = BitsValue(client.ReadDiscreteInputs(Addresses[0], Addresses.Count));
                        break;
                    case BackendInterfaceType.HoldingRegisters:
                        props.Value = RegistersValue(client.ReadHoldingRegisters(Addresses[0], Addresses.Count));
                        break;
                    case BackendInterfaceType.InputRegisters:
                        props.Value = RegistersValue(client.ReadInputRegisters(Addresses[0], Addresses.Count));
                        break;
                    default:
                        throw new InvalidOperationException("No Modbus table for " + BrowsePath);
                }
                props.DataType = props.Value?.GetType();
                props.SetQuality(192u);
                props.ResultID = 0;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Could not read Modbus item " + BrowsePath + ": " + e.Message);
                props.SetQuality(0u);
                props.ResultID = -1;
            }
            props.SourceTimestamp = DateTime.Now;
            SetProperties(props);
            return Properties;
        }

        /// <summary>
        /// Writes the value to the addresses: coils take a bool or a string of 0 and 1, holding
        /// registers a number or string converted like Read converts it back.
        /// </summary>
        public override ItemProperties Write(object value)
        {
            ItemProperties props = Properties;
            ModbusClient client = Client;
            try
            {
                if (client == null || Addresses.Count == 0) throw new InvalidOperationException("No slave connection or address for " + BrowsePath);
                if (ConnectionType == ModbusConnectionType.RTU) client.UnitIdentifier = SlaveID;
                if (!client.Connected) client.Connect();
                switch (BackendInterface)
                {
                    case BackendInterfaceType.Coils:
                        if (Addresses.Count == 1) client.WriteSingleCoil(Addresses[0], Convert.ToBoolean(value));
                        else client.WriteMultipleCoils(Addresses[0], value.ToString().Take(Addresses.Count).Select(c => c == '1').ToArray());
                        break;
                    case BackendInterfaceType.HoldingRegisters:
                        client.WriteMultipleRegisters(Addresses[0], ToRegisters(value));
                        break;
                    default:
                        throw new InvalidOperationException(BackendInterface.ToString() + " are read-only");
                }
                props.Value = value;
                props.SourceTimestamp = DateTime.Now;
                props.SetQuality(192u);
                props.ResultID = 0;
            }
            catch (Exception e)
            {
                Debugging.LogTrace.WriteError("Could not write Modbus item " + BrowsePath + ": " + e.Message);
                props.ResultID = -1;
            }
            SetProperties(props);
            return Properties;
        }

        private static object BitsValue(bool[] bits)
        {
            if (bits.Length == 1) return bits[0];
            return new string(bits.Select(b => b ? '1' : '0').ToArray());
        }

        private object RegistersValue(int[] registers)
        {
            if (ForceString) return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
            switch (registers.Length)
            {
                case 1:
                    if (ForceBool) return (short)registers[0] != 0;
                    return (short)registers[0];
                case 2:
                    return UseDecimalType ? (object)ModbusClient.ConvertRegistersToFloat(registers) : ModbusClient.ConvertRegistersToInt(registers);
                case 4:
                    return UseDecimalType ? (object)ModbusClient.ConvertRegistersToDouble(registers) : ModbusClient.ConvertRegistersToLong(registers);
                default:
                    return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
            }
        }

        private int[] ToRegisters(object value)
        {
            if (ForceString || value is string && !double.TryParse((string)value, out _))
                return ModbusClient.ConvertStringToRegisters(value.ToString());
            switch (Addresses.Count)
            {
                case 1:
                    return new int[] { ForceBool ? (Convert.ToBoolean(value) ? 1 : 0) : Convert.ToInt16(value) };
                case 2:
                    return UseDecimalType ? ModbusClient.ConvertFloatToRegisters(Convert.ToSingle(value)) : ModbusClient.ConvertIntToRegisters(Convert.ToInt32(value));
                case 4:
                    return UseDecimalType ? ModbusClient.ConvertDoubleToRegisters(Convert.ToDouble(value)) : ModbusClient.ConvertLongToRegisters(Convert.ToInt64(value));
                default:
                    return ModbusClient.ConvertStringToRegisters(value.ToString());
            }
        }

        public override object ShallowCopy()
        {
            return MemberwiseClone();
        }

        #region Serialization
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            UserFriendlyName = reader.GetAttribute("Name");
            Alias = reader.GetAttribute("Alias");
            BrowsePath = reader.GetAttribute("ID");
            ConnectionType = (ModbusConnectionType)Enum.Parse(typeof(ModbusConnectionType), reader.GetAttribute("ConnectionType"));
            IPAddress = reader.GetAttribute("IPAddress");
            Port = int.Parse(reader.GetAttribute("Port"));
            SerialPortName = reader.GetAttribute("SerialPort");
            SlaveID = byte.Parse(reader.GetAttribute("SlaveID"));
            Addresses = ParseAddresses(reader.GetAttribute("Addresses"));
            BackendInterface = ParseBackend(reader.GetAttribute("BackendInterface"));
            UseDecimalType = bool.Parse(reader.GetAttribute("UseDecimalType"));
            ForceString = bool.Parse(reader.GetAttribute("ForceString"));
            ForceBool = bool.Parse(reader.GetAttribute("ForceBool"));
            ItemProperties props = Properties;
            props.Writeable = BackendInterface == BackendInterfaceType.Coils || BackendInterface == BackendInterfaceType.HoldingRegisters;
            SetProperties(props);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("ID", BrowsePath);
            writer.WriteAttributeString("ConnectionType", ConnectionType.ToString());
            writer.WriteAttributeString("IPAddress", IPAddress);
            writer.WriteAttributeString("Port", Port.ToString());
            writer.WriteAttributeString("SerialPort", SerialPortName ?? "");
            writer.WriteAttributeString("SlaveID", SlaveID.ToString());
            writer.WriteAttributeString("Addresses", string.Join(",", Addresses));
            writer.WriteAttributeString("BackendInterface", BackendInterface.ToString());
            writer.WriteAttributeString("UseDecimalType", UseDecimalType.ToString());
            writer.WriteAttributeString("ForceString", ForceString.ToString());
            writer.WriteAttributeString("ForceBool", ForceBool.ToString());
        }
        #endregion
    }
}
