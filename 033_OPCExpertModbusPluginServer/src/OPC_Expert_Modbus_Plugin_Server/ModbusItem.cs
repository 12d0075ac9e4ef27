using PlugIn;
using PlugIn.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using static OPC_Expert_Modbus_Plugin_Server.ModbusItem;
using Resources;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using ItemContainer = PlugIn.ItemContainer;

namespace OPC_Expert_Modbus_Plugin_Server
{
    //This is the implementation of IDeviceItem.
    //It can represent any item from a device (simple type, array, structs).
    [XmlRoot(ElementName = "Item")]
    public class ModbusItem : IDeviceItem, IXmlSerializable
    {
        /// <summary>
        /// The four Modbus data areas; Unknown is the zero default for a new item.
        /// </summary>
        public enum BackendInterfaceType
        {
            Unknown = 0,
            Coils, // Read/Write single bit discretes
            DiscretesInput, // Readonly Single Bit Discretes 
            HoldingRegisters, // Read/Write 16bit registers
            InputRegisters //ReadOnly 16bit Registers
        }

        /// <summary>
        /// Keys are lowercase, so lookups must lower-case the area name first.
        /// </summary>
        static public Dictionary<string, BackendInterfaceType> Mappings = new Dictionary<string, BackendInterfaceType>()
        {
            { "coils", BackendInterfaceType.Coils },
            { "discretes input", BackendInterfaceType.DiscretesInput },
            { "holding registers" , BackendInterfaceType.HoldingRegisters },
            { "input registers", BackendInterfaceType.InputRegisters },
        };

        /// <summary>
        /// Single-letter area codes; keys are uppercase and match either case.
        /// </summary>
        static public Dictionary<string, BackendInterfaceType> LetterMappings = new Dictionary<string, BackendInterfaceType>(StringComparer.OrdinalIgnoreCase)
        {
            { "C", BackendInterfaceType.Coils },
            { "D", BackendInterfaceType.DiscretesInput },
            { "H" , BackendInterfaceType.HoldingRegisters },
            { "I", BackendInterfaceType.InputRegisters },
        };

        public BackendInterfaceType BackendInterface;

        public bool Enabled { get; set; }
        //We only support variables here.
        public ChildType Type { get => ChildType.Leaf; set { } }


        //Properties that make up this item.
        public string ItemID { get; set; }
        public string Name { get; set; }
        public PlugIn.ItemProperties Properties { get; set; } = new PlugIn.ItemProperties();

        /// <summary>
        /// Counts references; DecreaseRef never drops it below zero.
        /// </summary>
        public int Refs { get; set; } = 0;

        //Here you  can set the prefered ScanDataType of this item; i.e. use byte arrays instad of json array when possible.
        public Type PreferedItemType { get; set; } = typeof(string);

        //Here you can add child items if this is an complex object. You can make up any model you want in the OPC-E Connect server.
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();


        //Define if this item has its own type definition in the XML definition file.
        public uint TypeDefinition { get; set; } = 0;

       
        #region Verbose constructor
        /// <summary>
        /// Sets StatusCode to 0 so a new item starts as good with no value yet.
        /// </summary>
        public ModbusItem(ModbusDevice server, Resources.EItem item, string id, string name, List<int> addressList, BackendInterfaceType backendInterface) : base()
        {
            //Create the item with default values.
            Server = server;
            EItem = item;
            ItemID = id;
            Name = name;
            Addresses = addressList;
            BackendInterface = backendInterface;
            this.Properties.StatusCode = 0;
        }

        public ModbusItem(ModbusDevice server, string id, string name, List<int> addressList, BackendInterfaceType backendInterface) : base()
        {
            //Create the item with default values.
            Server = server;
            ItemID = id;
            Name = name;
            Addresses = addressList;
            BackendInterface = backendInterface;
            this.Properties.StatusCode = 0;
        }


        /// <summary>
        /// Single-address items are stored as a one-element address list.
        /// </summary>
        public ModbusItem(ModbusDevice server, Resources.EItem item, string id, string name, int address, BackendInterfaceType backendInterface) : this(server, item, id, name, new List<int> { address }, backendInterface)
        {
        }
        //Initialize this item with ItemProperties
        public ModbusItem(ModbusDevice server, Resources.EItem item, string id, string name, List<int> addressList, BackendInterfaceType backendInterface, PlugIn.ItemProperties properties) : this(server, item, id, name, addressList,backendInterface)
        {
            // StatusCode is forced back to 0 after the copy, so a bad status in the initial
            // properties is dropped.
            SetProperties(properties);
            this.Properties.StatusCode = 0;
        }
        #endregion

        #region ServerData
        public ModbusDevice Server { get; set; }

        public Resources.EItem EItem { get; set; }
        #endregion

        #region Server Specific data
        public List<int> Addresses { get; set; } = new List<int>();
        /// <summary>
        /// Another name for ItemID; setting either changes both.
        /// </summary>
        public string ServerID { get => ItemID; set => ItemID = value; }
        #endregion

        #region Method Calls

        //Returning the browse structure required by the UA server.
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        //Decrease the Ref counter of this item.
        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        //Increase the Ref counter of this item.
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void AddValueToQueue(object value)
        {
        }
        //Set the value this value
        //Called by several places tp set the values either from plugin.dll or somewhere in this plugin.
        public void SetValue(object value)
        {
            // This parse result is never used and has no effect on what is stored.
            short simpleValue;
            if (value is Int16)
                short.TryParse(value.ToString(), out simpleValue);

            // An ItemProperties value is copied field by field, keeping its own timestamp and
            // status; any other value is stored as-is with local time and good status.
            if(value is PlugIn.ItemProperties sp)
            {
                this.Properties.Value = sp.Value;
                this.Properties.StatusCode = sp.StatusCode;
                this.Properties.SourceTimestamp = sp.SourceTimestamp;
                this.Properties.ResultID = 0;
            }
            else
            {
                this.Properties.SourceTimestamp = System.DateTime.Now;
                this.Properties.StatusCode = 0;
                this.Properties.Value = value;
                this.Properties.ResultID = 0;
            }
            // Marks the item so the next poll reports it as changed.
            this.Properties.PendingPropertyUpdate = true;
        }

        //Set the value of this item using an ItemContainer (From Plugin.dll)
        public void SetProperties(ItemContainer container)
        {

            this.Properties.Value = container.Value;
            this.Properties.StatusCode = container.StatusCode;
            this.Properties.ServerTimestamp = container.ServerTimeStamp;
            this.Properties.SourceTimestamp = container.SourceTimeStamp;
            this.Properties.StatusCode = container.StatusCode;
            this.Properties.PendingPropertyUpdate = true;
        }

        //Set the value of this item using itemproperties (From PlugIn.dll)
        public void SetProperties(PlugIn.ItemProperties properties)
        {

            this.Properties.Value = properties.Value;
            this.Properties.StatusCode = properties.StatusCode;
            this.Properties.ServerTimestamp = properties.ServerTimestamp;
            this.Properties.SourceTimestamp = properties.SourceTimestamp;
            this.Properties.ResultID = properties.ResultID;
            this.Properties.StatusCode = properties.StatusCode;
            this.Properties.DataType = properties.DataType;
            this.Properties.PendingPropertyUpdate = true;
        }

        //Set the value of this item using itemproperties (From Resource.dll)
        public void SetProperties(Resources.ItemProperties properties)
        {

            PlugIn.ItemProperties prop = new PlugIn.ItemProperties();
            prop.Value = properties.Value;
            prop.StatusCode = properties.StatusCode.Code;
            prop.ServerTimestamp = properties.ServerTimestamp;
            prop.SourceTimestamp = properties.SourceTimestamp;
            prop.ResultID = properties.ResultID;
            // The second StatusCode assignment, a cast of the whole status, overrides the Code set
            // above.
            prop.StatusCode = (uint)properties.StatusCode;
            prop.DataType = properties.DataType;

            SetProperties(prop);
        }
        //Set the prefered item type from a type name; falls back to a default type for unknown names.
        public bool SetType(string typeString)
        {
            // Input is matched case-insensitively after trimming; a null string throws here.
            typeString = typeString.ToLower().Trim();
            switch (typeString)
            {
                case "byte":
                case "system.byte":
                    this.PreferedItemType = typeof(byte);
                    break;
                case "int":
                case "system.int":
                case "system.int32":
                case "int32":
                    this.PreferedItemType = typeof(Int32);
                    break;
                case "short":
                case "system.short":
                case "int16":
                case "system.int16":
                    this.PreferedItemType = typeof(Int16);
                    break;
                case "long":
                case "system.long":
                case "int64":
                case "system.int64":
                case "nint":
                case "system.nint":
                    this.PreferedItemType = typeof(Int64);
                    break;
                case "string":
                case "system.string":
                    this.PreferedItemType = typeof(String);
                    break;
                case "char":
                case "system.char":
                    this.PreferedItemType = typeof(char);
                    break;
                case "bool":
                case "system.bool":
                case "boolean":
                case "system.boolean":
                case "bit":
                case "system.bit":
                    this.PreferedItemType = typeof(bool);
                    break;
                case "single":
                case "system.single":
                case "float":
                case "system.float":
                case "float32":
                case "system.float32":
                    this.PreferedItemType = typeof(float);
                    break;
                case "double":
                case "system.double":
                // Decimal names map to double, so values beyond double precision lose digits.
                case "decimal":
                case "system.decimal":
                case "float64":
                case "system.float64":
                    this.PreferedItemType = typeof(double);
                    break;
                default:
                    // Unknown names fall back by area: strings for bit areas and Int16 for 16-bit
                    // registers; false tells the caller the name was not recognised.
                    if (this.BackendInterface == BackendInterfaceType.Coils || this.BackendInterface == BackendInterfaceType.DiscretesInput)
                        this.PreferedItemType = typeof(string);
                    else
                        this.PreferedItemType = typeof(Int16);
                    return false;
            }
            // Only recognised names are logged.
            Utilities.WriteLog("Changed prefered Itemtype of " + this.ItemID + " to " + this.PreferedItemType.ToString());
            return true;
        }

        public void Read()
        {
        }



        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public void WriteXml(XmlWriter writer)
        {

        }
        #endregion IXmlSerializable
    }
}
