/*
 * Represents one Modbus data point: a run of addresses in one of the four Modbus tables on a
 * slave, reached through the server's MasterDictionary entry for SlaveKey. The constructor takes
 * the host from the slave key and asks the server for a connection if none is registered under
 * that key. Read reconnects when needed, reads the table, shapes the raw bits or registers into a
 * value according to PreferedItemType and the Force/UseDecimalType flags, and stores the result
 * with a status code through SetProperties. SetValue and every SetProperties overload set
 * PendingPropertyUpdate, which the subscription uses to decide what to report.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Xml.Schema;
using System.Xml;
using PlugIn;
using EasyModbus;
using System.Linq;
using Debugging;

namespace OPC_Expert_Modbus_Plugin_Server
{
    [XmlRoot(ElementName = "Item")]
    public class ModbusMasterItem : IDeviceItem, IXmlSerializable
    {
        /// <summary>
        /// The numbers 1 to 4 match the Modbus read function codes for each table; Unknown (0)
        /// sends Read into its default branch.
        /// </summary>
        public enum BackendInterfaceType { DiscretesInput = 2, Coils = 1, InputRegisters = 4, HoldingRegisters = 3, Unknown = 0 }

        public enum ModbusConnectionType { TCP, RTU, ASCII };

        public ModbusMasterItem.BackendInterfaceType BackendInterface;

        /// <summary>
        /// Keys are lower-case full table names; the one-letter keys in LetterMappings are upper
        /// case and match either case.
        /// </summary>
        public static Dictionary<string, BackendInterfaceType> Mappings = new Dictionary<string, BackendInterfaceType>() { 
            { "coils", BackendInterfaceType.Coils }, 
            { "discretes input", BackendInterfaceType.DiscretesInput }, 
            { "holding registers", BackendInterfaceType.HoldingRegisters }, 
            { "input registers", BackendInterfaceType.InputRegisters } 
        };
        public static Dictionary<string, BackendInterfaceType> LetterMappings = new Dictionary<string, BackendInterfaceType>(StringComparer.OrdinalIgnoreCase) { 
            { "C", BackendInterfaceType.Coils }, 
            { "D", BackendInterfaceType.DiscretesInput }, 
            { "H", BackendInterfaceType.HoldingRegisters }, 
            { "I", BackendInterfaceType.InputRegisters } 
        };
        public bool Enabled { get; set; }

        /// <summary>
        /// Always reports Item; assignments are ignored.
        /// </summary>
        public ChildType Type {
            get => ChildType.Item;
            set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }

        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;

        public Type PreferedItemType { get; set; } = typeof(string);

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// Read uses the first entry as the start address and the count as the quantity, so the
        /// addresses are treated as consecutive: {100, 101} reads two values starting at 100. With
        /// an empty list Addresses[0] throws, which Read's general catch turns into a bad status
        /// and a disabled item.
        /// </summary>
        public List<int> Addresses { get; set; } = new List<int>();

        public string IPAddress { get; private set; } = "127.0.0.1";
        public int Port { get; private set; } = 502;

        public ModbusConnectionType ConnectionType { get; private set; } = ModbusConnectionType.TCP;

        /// <summary>
        /// UseDecimalType makes 2- and 4-register reads come back as float or double whatever the
        /// preferred type; ForceString and ForceBool override the preferred type the same way.
        /// </summary>
        public bool UseDecimalType = false;
        public bool ForceString = false;
        public bool ForceBool = false;

        public ModbusMasterItem(ModbusMasterDevice server, string slaveKey, string id, string name, List<int> addressList, BackendInterfaceType backendInterface)
        {
            Server = server;
            ItemID = id;
            Name = name;
            Addresses = addressList;
            BackendInterface = backendInterface;
            Properties.StatusCode = 0x0;

            // Discrete inputs and input registers are read-only tables; Read also sets Writeable
            // for each table on every read.
            if (BackendInterface == BackendInterfaceType.DiscretesInput || BackendInterface == BackendInterfaceType.InputRegisters)
                Properties.Writeable = false;

            try
            {
                // Only the part before the first ':' is used and Port stays 502: "host:1502" gives
                // IPAddress "host" and Port 502.
                IPAddress = slaveKey.Split(':').First();
                Port = 502;
            }
            catch (Exception)
            {
                // Split throws only when slaveKey is null, and then the item falls back to the
                // loopback defaults.
                IPAddress = "127.0.0.1"; Port = 502;
            }
            SlaveKey = slaveKey;

            // A connection is requested only when no entry exists for this key; Read indexes
            // MasterDictionary[SlaveKey] and so needs an entry under that key by then.
            if (!Server.MasterDictionary.ContainsKey(SlaveKey))
            {
                Server.CreateSlaveConnection(IPAddress, Port);
            }
        }

        /// <summary>
        /// Single-address items always use the default loopback slave key.
        /// </summary>
        public ModbusMasterItem(ModbusMasterDevice server, string id, string name, int address, BackendInterfaceType backendInterface) : this(server, "127.0.0.1:502", id, name, new List<int>() { address }, backendInterface) { }
        public ModbusMasterItem(ModbusMasterDevice server, string id, string name, List<int> addressList, BackendInterfaceType backendInterface, ItemProperties properties)
            : this(server, "127.0.0.1:502", id, name, addressList, backendInterface)
        {
            SetProperties(properties);
            // The status is reset to 0 after the copied properties are applied.
            Properties.StatusCode = 0X0;
        }

        #region used fields

        public ModbusMasterDevice Server { get; set; }
        /// <summary>
        /// Alias for ItemID; setting either changes both.
        /// </summary>
        public string ServerID { get => ItemID; set => ItemID = value; }

        public string SerialPortName { get; private set; }
        public System.IO.Ports.SerialPort serialPort { get; private set; }
        public int SlaveID { get; private set; }
        public string SlaveKey { get; private set; }

        #endregion

        public void AddValueToQueue(object value)
        {
        }

        public List<IDeviceChild> Browse() => Children.Values.ToList();

        public int DecreaseRef()
        {
            // The count never goes below zero.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            short v = 0;
            if (value is short) short.TryParse(value.ToString(), out v);

            // An ItemProperties value is copied field by field; any other value is stored as-is
            // with the current local time and status 0.
            if (value is ItemProperties item)
            {
                Properties.Value = item.Value;
                Properties.StatusCode = item.StatusCode;
                Properties.SourceTimestamp = item.SourceTimestamp;
                Properties.ResultID = 0;
            }
            else
            {
                Properties.SourceTimestamp = DateTime.Now;
                Properties.StatusCode = 0x0;
                Properties.Value = value;
                Properties.ResultID = 0;
            }
            // Flags the change so the next poll tick reports this item instead of reading it.
            Properties.PendingPropertyUpdate = true;
        }

        public void SetProperties(ItemContainer container)
        {
            Properties.Value = container.Value;
            Properties.StatusCode = container.StatusCode;
            Properties.ServerTimestamp = container.ServerTimeStamp;
            Properties.SourceTimestamp = container.SourceTimeStamp;
            Properties.StatusCode = container.StatusCode;
            Properties.PendingPropertyUpdate = true;
        }

        public void SetProperties(ItemProperties properties)
        {
            Properties.Value = properties.Value;
            Properties.ServerTimestamp = properties.ServerTimestamp;
            Properties.SourceTimestamp = properties.SourceTimestamp;
            Properties.ResultID = properties.ResultID;
            Properties.StatusCode = properties.StatusCode;
            Properties.DataType = properties.DataType;
            Properties.PendingPropertyUpdate = true;
        }

        public void SetProperties(Resources.ItemProperties properties)
        {
            // Converts to the PlugIn properties type and hands off to the overload above, which
            // sets the pending flag.
            PlugIn.ItemProperties ip = new ItemProperties();
            ip.Value = properties.Value;
            ip.StatusCode = properties.StatusCode.Code;
            ip.ServerTimestamp = properties.ServerTimestamp;
            ip.SourceTimestamp = properties.SourceTimestamp;
            ip.ResultID = properties.ResultID;
            ip.StatusCode = (uint)properties.StatusCode;
            ip.DataType = properties.DataType;
            this.SetProperties(ip);
        }

        public bool SetType(string typeString)
        {
            // Matching ignores case and surrounding spaces: " Float " becomes "float" and selects
            // typeof(float).
            switch (typeString.ToLower().Trim())
            {
                case "byte":
                case "system.byte":
                    {
                        PreferedItemType = typeof(byte);
                        break;
                    }
                case "int":
                case "system.int":
                case "system.int32":
                case "int32":
                    {
                        PreferedItemType = typeof(int);
                        break;
                    }
                case "short":
                case "system.short":
                case "int16":
                case "system.int16":
                    {
                        PreferedItemType = typeof(short);
                        break;
                    }
                case "long":
                case "system.long":
                case "int64":
                case "system.int64":
                case "nint":
                case "system.nint":
                    {
                        PreferedItemType = typeof(long);
                        break;
                    }
                case "string":
                case "system.string":
                    {
                        PreferedItemType = typeof(string);
                        break;
                    }
                case "char":
                case "system.char":
                    {
                        PreferedItemType = typeof(char);
                        break;
                    }
                case "bool":
                case "system.bool":
                case "boolean":
                case "system.boolean":
                case "bit":
                case "system.bit":
                    {
                        PreferedItemType = typeof(bool);
                        break;
                    }
                case "single":
                case "system.single":
                case "float":
                case "system.float":
                case "float32":
                case "system.float32":
                    {
                        PreferedItemType = typeof(float);
                        break;
                    }
                case "double":
                case "system.double":
                // "decimal" maps to double, the type GetRegistersValue pairs with 4-register
                // reads.
                case "decimal":
                case "system.decimal":
                case "float64":
                case "system.float64":
                    {
                        PreferedItemType = typeof(double);
                        break;
                    }
                // Unknown names fall back to string for bit tables and short for register tables,
                // return false and are not logged.
                default:
                    {
                        if (BackendInterface == BackendInterfaceType.Coils || BackendInterface == BackendInterfaceType.DiscretesInput)
                            PreferedItemType = typeof(string);
                        else
                            PreferedItemType = typeof(short);
                        return false;
                    }
            }
            Utilities.WriteLog("Changed prefered Itemtype of " + ItemID + " to " + PreferedItemType.ToString());
            return true;
        }

        public bool Read()
        {
            var properties = new ItemProperties();
            try
            {


                // In RTU mode several items can share one master, so the master's unit identifier
                // is switched to this item's SlaveID before each read.
                if (this.ConnectionType == ModbusConnectionType.RTU && this.Server.MasterDictionary[this.SlaveKey].UnitIdentifier != (byte)SlaveID)
                {
                    this.Server.MasterDictionary[this.SlaveKey].UnitIdentifier = (byte)SlaveID;
                }

                // A reconnect is tried only when this slave's master is disconnected and the
                // server itself reports connected.
                if (!Server.MasterDictionary[SlaveKey].Connected && Server.Connected)
                {
                    try
                    {
                        Server.MasterDictionary[SlaveKey].Connect();
                        if (Server.MasterDictionary[SlaveKey].Connected)
                            properties.StatusCode = 0;
                        else
                        {
                            // A failed reconnect keeps the last value and timestamps, marks status
                            // 0x80AD0000 and returns without reading.
                            properties.StatusCode = 0x80AD0000;
                            properties.Value = Properties.Value;
                            properties.ServerTimestamp = Properties.ServerTimestamp;
                            properties.SourceTimestamp = Properties.SourceTimestamp;
                            properties.ResultID = Properties.ResultID;
                            properties.DataType = Properties.DataType;
                            SetProperties(properties);
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        // An exception while connecting carries over only the timestamps, not the
                        // value, ResultID or DataType.
                        properties.StatusCode = 0x80AD0000;
                        properties.ServerTimestamp = Properties.ServerTimestamp;
                        properties.SourceTimestamp = Properties.SourceTimestamp;
                        SetProperties(properties);
                        return true;
                    }

                }

                switch (BackendInterface)
                {
                    case BackendInterfaceType.Coils:
                        // One bit becomes a bool; several bits become a string of '0' and '1'
                        // characters.
                        bool[] coilbits = Server.MasterDictionary[SlaveKey].ReadCoils(Addresses[0], Addresses.Count());
                        if (coilbits.Count() == 1)
                        {
                            properties.Value = coilbits[0];
                            properties.DataType = typeof(bool);
                        }
                        else
                        {
                            // Three coils read as {true, false, true} give "101".
                            properties.Value = BinaryStringFromBits(coilbits);
                            properties.DataType = typeof(string);
                        }
                        properties.Writeable = true;
                        break;
                    case BackendInterfaceType.DiscretesInput:
                        bool[] discretebits = Server.MasterDictionary[SlaveKey].ReadDiscreteInputs(Addresses[0], Addresses.Count());
                        if (discretebits.Count() == 1)
                        {
                            properties.Value = discretebits[0];
                            properties.DataType = typeof(bool);
                        }
                        else
                        {
                            properties.Value = BinaryStringFromBits(discretebits);
                            properties.DataType = typeof(string);
                        }
                        properties.Writeable = false;
                        break;
                    case BackendInterfaceType.HoldingRegisters:
                        Int32[] holdingregisters = Server.MasterDictionary[SlaveKey].ReadHoldingRegisters(Addresses[0], Addresses.Count());
                        properties.Value = GetRegistersValue(holdingregisters);
                        // DataType follows the converted value; a null value makes GetType throw,
                        // which lands in the general catch below.
                        properties.DataType = properties.Value.GetType();
                        properties.Writeable = true;
                        break;
                    case BackendInterfaceType.InputRegisters:
                        Int32[] inputregisters = Server.MasterDictionary[SlaveKey].ReadInputRegisters(Addresses[0], Addresses.Count());
                        properties.Value = GetRegistersValue(inputregisters);
                        properties.DataType = properties.Value.GetType();
                        properties.Writeable = false;
                        break;
                    default:
                        Debugging.LogTrace.WriteError("Could not read from item " + this.ItemID + " due to an invalid or missing backend type.");
                        properties.Value = null;
                        properties.StatusCode = 0x80740000;
                        properties.SourceTimestamp = DateTime.Now;
                        SetProperties(properties);
                        return true;
                }

                // Good status and a fresh timestamp are set only after a table read completes.
                properties.StatusCode = 0;
                properties.ResultID = 0;
                properties.SourceTimestamp = DateTime.Now;

            }
            catch (System.IO.IOException)
            {
                // An I/O failure drops the slave connection and keeps the previous value, so
                // clients see the last value with status 0x80AD0000.
                Server.MasterDictionary[SlaveKey].Disconnect();
                properties.StatusCode = 0x80AD0000;
                properties.Value = Properties.Value;
                properties.ServerTimestamp = Properties.ServerTimestamp;
                properties.SourceTimestamp = Properties.SourceTimestamp;
                properties.ResultID = Properties.ResultID;
                properties.DataType = Properties.DataType;
            }
            catch (Exception)
            {
                properties.StatusCode = 0x80000000;
                properties.SourceTimestamp = DateTime.Now;
                // Disabling stops polling of this item, because the subscription's timer only
                // reads enabled items, until it is enabled again.
                this.Enabled = false;
            }

            // Every path that gets this far stores its result through SetProperties, which flags
            // it as pending.
            SetProperties(properties);

            return true;
        }

        /// <summary>
        /// Bits are written in array order, so the first address ends up as the leftmost character.
        /// </summary>
        private string BinaryStringFromBits(bool[] bits)
        {
            var builder = new System.Text.StringBuilder();

            for (int i = 0; i < bits.Length; i++)
                if (bits[i])
                    builder.Append('1');
                else
                    builder.Append('0');

            return builder.ToString();
        }

        private bool CheckIDforIP(string browsePath)
        {
            // Takes the first dotted group of four 1–3 digit numbers and stores it in IPAddress;
            // the size of each group is not checked against 255.
            var regex = new System.Text.RegularExpressions.Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
            var matches = regex.Matches(browsePath);
            if (matches.Count == 0) return false;
            IPAddress = matches[0].ToString();
            return true;
        }

        private bool[] BitsFromBinaryString(string binary)
        {
            bool[] array = new bool[binary.Length];

            for (int i = 0; i < binary.Length; i++)
            {
                if (i > Addresses.Count) break;
                if (binary[i] == '0' || binary[i] == ' ') array[i] = false;
                else array[i] = true;
            }
            return array;
        }

        private object GetRegistersValue(Int32[] registers)
        {

            try
            {
                // The register count chooses the value's shape; the preferred type and flags
                // choose among the options for that count.
                switch (registers.Length)
                {
                    case 1:
                        // One register gives a string of two characters, a bool that is true when
                        // nonzero, or a signed 16-bit value, where 65535 becomes -1.
                        if (PreferedItemType == typeof(string) || ForceString) return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
                        else if (PreferedItemType == typeof(bool) || ForceBool)
                        {
                            if ((Int16)registers[0] == 0) return false;
                            return true;
                        }
                        else return (Int16)registers[0];
                    case 2:
                        // Two registers give a 4-character string, a float, or a 32-bit integer.
                        if (PreferedItemType == typeof(string) || ForceString) return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
                        else if (PreferedItemType == typeof(float) || UseDecimalType) return ModbusClient.ConvertRegistersToFloat(registers);
                        else return ModbusClient.ConvertRegistersToInt(registers);
                    case 4:
                        // Four registers give an 8-character string, a double, or a 64-bit
                        // integer.
                        if (PreferedItemType == typeof(string) || ForceString) return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
                        else if (PreferedItemType == typeof(double) || UseDecimalType) return ModbusClient.ConvertRegistersToDouble(registers);
                        else return ModbusClient.ConvertRegistersToLong(registers);
                    default:
                        // An empty read logs the problem and returns null.
                        if(registers.Length == 0)
                        {
                            Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine + "Cause: An odd number of addresses have been given to this item, while OPC Expert was expecting an even number of addresses" + Environment.NewLine + "Suggested Action: Make sure either to seperate given addresses to indiviual items or have an even number of addresses");
                            return null; //Prevent from breaking, return empty value
                        }
                        else
                        {
                            // Counts of 3 or 5 and more are always returned as text; Read later
                            // replaces this DataType with the one it derives from the returned
                            // value.
                            Properties.DataType = typeof(string);
                            return ModbusClient.ConvertRegistersToString(registers, 0, registers.Length * 2);
                        }
                }
            }catch(Exception e0)
            {
                // Conversion exceptions are logged and the method returns null.
                Debugging.LogTrace.WriteError("Problem: Could not pull from given addresses" + Environment.NewLine + "Cause: " + e0);
            }
            return null; //Prevent from breaking, return empty value
        }

        #region Xml Serialization

        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable answer when no schema is supplied.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {

        }

        public void WriteXml(XmlWriter writer)
        {

        }

        #endregion
    }
}
