/*
 * Defines the row types that CsvHelper maps CSV columns onto: bridge rows, tag list rows and
 * serial port settings. Every column is optional, and most accept several header spellings.
 * CsvBridgeFile and CsvFile hold nearly the same source and destination columns as strings and
 * convert into each other field by field. The conversion renames the source server type column
 * between SourceItemType and SourceServerType and drops columns that only one side copies. Both
 * types offer GetValueFromRecord, which reads a cell by ExcelColumns.Column, and Trim, which
 * strips a given character from the ends of cell text. CsvBridgeFile also works out whether a row
 * is a calculation and builds an identity string for it.
 */
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using CsvHelper;

using LiteInterfaces;
using Opc.Ua;
using RpnParser;
using Opc.Ua.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;


namespace Resources.InterProcess
{
    public partial class Excelxml
    {

        /// <summary>
        /// Members take the default underlying values 0 to 3 in declared order, so reordering them
        /// changes any integer that was stored or compared.
        /// </summary>
        public enum ExportType {  inputonly, outputonly, both, bridge }

        public partial class CsvBridgeFile
        {
            /// <summary>
            /// Optional lets CsvHelper read a file that lacks this column and leave the property
            /// null. When Name lists several headers, any one of them matches when reading, so
            /// different spellings of a sheet load into the same property.
            /// </summary>
            [Optional]
            [Name("Source AppID", "Source App ID")]
            public string SourceAppID { get; set; }
            [Optional]
            [Name("Source Server Name", "Source Server")]
            public string SourceServer { get; set; }
            [Optional]
            [Name("Source Item Name", "Source Item")]
            public string SourceItemName { get; set; }
            [Optional]
            [Name("Source Item Alias")]
            public string SourceItemAlias { get; set; }
            [Optional]
            [Name("Source Item Location")]
            public string SourceItemLocation { get; set; }
            /// <summary>
            /// The source server type is read from either of these headers but kept in
            /// SourceItemType. The comment in GetValueFromRecord and the rename in toCsvFile rely
            /// on that.
            /// </summary>
            [Optional]
            [Name("Source Server Type", "Source Item Type")]
            public string SourceItemType { get; set; }
            [Optional]
            [Name("Source DataType")]
            public string SourceDataType { get; set; }
            [Optional]
            [Name("Source Max Age", "Source MaxAge")]
            public string SourceMaxAge { get; set; }
            /// <summary>
            /// With no Name attribute, this property is matched to a header spelled the same as the
            /// property, as are Value, InputItem, Query, TableName, EnableOnAdd and the two state
            /// columns below.
            /// </summary>
            [Optional]
            public string Expression { get; set; }
            [Optional]

            [Name("Update Rate")]
            public string UpdateRate { get; set; }
            [Optional]
            [Name("Destination Computer")]
            public string DestinationComputer { get; set; }
            [Optional]
            [Name("Destination Prog ID", "Destination ProgID")]
            public string DestinationProgID { get; set; }
            [Optional]
            [Name("Destination Item ID")]
            public string DestinationItemID { get; set; }
            /// <summary>
            /// toCsvFile does not copy this value, so it is lost when a bridge row becomes a
            /// CsvFile. CsvFile.toCsvBridgeFile does not fill it either.
            /// </summary>
            [Optional]
            [Name("Destination Server Identifier", "Destination ServerIdentifier", "Destination Server ID")]
            public string DestinationServerIdentifier { get; set; }
            [Optional]
            [Name("Destination Server Name", "Destination Server")]
            public string DestinationServer { get; set; }
            [Optional]
            [Name("Destination AppID", "Destination App ID")]
            public string DestinationAppID { get; set; }
            [Optional]
            [Name("Destination Item Name", "Destination Item")]
            public string DestinationItemName { get; set; }
            [Optional]
            [Name("Destination Item Alias")]
            public string DestinationItemAlias { get; set; }
            [Optional]
            [Name("Destination Item Location")]
            public string DestinationItemLocation { get; set; }
            /// <summary>
            /// Accepts both spellings here, while CsvFile accepts only "Destination Data Type". A
            /// sheet headed "Destination DataType" therefore fills this property but not the
            /// CsvFile one.
            /// </summary>
            [Optional]
            [Name("Destination Data Type", "Destination DataType")]
           public string DestinationDataType { get; set; }
            [Optional]
            [Name("Destination Server Type", "Destination Item Type")]
            public string DestinationItemType { get; set; }
            [Optional]
            [Name("Destination Max Age", "Destination MaxAge")]
            public string DestinationMaxAge { get; set; }
            [Optional]
            [Name("Calculation Name")]
            public string CalculationName { get; set; }
            [Optional]
            [Name("Input Aliases")]
            public string InputAliases { get; set; }
            [Optional]
            public string Value { get; set; }
            [Optional]
            [Name("Quality")]
            public string Quality { get; set; }
            /// <summary>
            /// This type accepts three timestamp headers, including "Timestamp", and CsvFile
            /// accepts only the last two. A sheet headed "Timestamp" loads a time here but leaves
            /// CsvFile.TimeStamp null.
            /// </summary>
            [Optional]
            [Name("Timestamp", "Time Stamp", "TimeStamp")]
            public string TimeStamp { get; set; }
            [Optional]
            public string InputItem { get; set; }
            [Optional]
            public string Query { get; set; }
            [Optional]
            public string TableName { get; set; }
            [Optional]
            public string EnableOnAdd { get; set; }
            /// <summary>
            /// SubscriptionState and ServerState exist only on this type. Neither conversion method
            /// nor Trim touches them, so they keep the text as read and do not survive a trip
            /// through CsvFile.
            /// </summary>
            [Optional]
            public string SubscriptionState { get; set; }
            [Optional]
            public string ServerState { get; set; }
            /// <summary>
            /// Computed from CalculationName and never stored. Ignore keeps CsvHelper from reading
            /// or writing it as a column.
            /// </summary>
            [Optional]
            [Ignore]
            public bool CalculationItem
            {
                get
                {
                    // Blank or whitespace names and "n/a" in any letter case count as no
                    // calculation. For example, "N/A" gives false, "  " gives false and "Calc1"
                    // gives true. The null and whitespace test runs first, so ToLower is never
                    // called on null.
                    return !string.IsNullOrWhiteSpace(CalculationName)&&CalculationName.ToLower()!="n/a";
                }
            }

            /// <summary>
            /// Gives a string that identifies the row. A calculation row is identified by its name
            /// alone; any other row is identified by all of its property values joined together.
            /// </summary>
            internal string CreateUniqueID()
            {
                // Two calculation rows with the same CalculationName get the same ID here, however
                // much their other columns differ.
                if (CalculationItem) return CalculationName;

                StringBuilder sb = new StringBuilder();
                // Reflection walks every public instance property of CsvBridgeFile, so a newly
                // added property changes the IDs of all non-calculation rows.
                foreach (PropertyInfo property in typeof(CsvBridgeFile).GetProperties())
                {
                    // StringBuilder.Append appends nothing for a null value, and values are joined
                    // with no separator. The bool CalculationItem is also a property and is always
                    // false on this path, so it adds "False". For example, SourceServer "Srv" and
                    // SourceItemName "Tag1" with other columns null give "Srv", "Tag1" and "False"
                    // run together in property order.
                    sb.Append(property.GetValue(this));
                }
                return sb.ToString();
            }

            /// <summary>
            /// Lets callers read a cell by column enum rather than by property name. Columns this
            /// type does not map fall to the default and give null, unlike
            /// CsvFile.GetValueFromRecord, which gives an empty string.
            /// </summary>
            public string GetValueFromRecord(ExcelColumns.Column Sw)
            {
                switch (Sw)
                {
                    case ExcelColumns.Column.SourceComputer:
                        return SourceComputer;

                    case ExcelColumns.Column.SourceServerAlias:
                        return SourceServer;

                    case ExcelColumns.Column.SourceProgID:
                        return SourceProgID;

                    case ExcelColumns.Column.SourceAppID:
                        return SourceAppID;

                    case ExcelColumns.Column.SourceItemName:
                        return SourceItemName;

                    case ExcelColumns.Column.SourceItemAlias:
                        return SourceItemAlias;

                    case ExcelColumns.Column.SourceItemID:
                        return SourceItemID;

                    case ExcelColumns.Column.SourceItemLocation:
                        return SourceItemLocation;


                    // The ServerType columns are held in the ItemType properties, as the
                    // constructor fills them.
                    case ExcelColumns.Column.SourceServerType:
                        return SourceItemType;

                    case ExcelColumns.Column.SourceDataType:
                        return SourceDataType;

                    case ExcelColumns.Column.SourceMaxAge:
                        return SourceMaxAge;

                    case ExcelColumns.Column.DestinationComputer:
                        return DestinationComputer;

                    case ExcelColumns.Column.DestinationProgID:
                        return DestinationProgID;

                    case ExcelColumns.Column.DestinationAppID:
                        return DestinationAppID;
                    	 case ExcelColumns.Column.DestinationServerAlias:
                        return DestinationServer;

                    case ExcelColumns.Column.DestinationItemName:
                        return DestinationItemName;

                    case ExcelColumns.Column.DestinationItemAlias:
                        return DestinationItemAlias;


                    // SourceServerIdentifier, DestinationServerIdentifier, Port and the Modbus
                    // columns have no case in this switch, so asking for them returns null even
                    // when the property holds text.
                    case ExcelColumns.Column.DestinationItemID:
                        return DestinationItemID;

                    case ExcelColumns.Column.DestinationItemLocation:
                        return DestinationItemLocation;

                    case ExcelColumns.Column.DestinationServerType:
                        return DestinationItemType;

                    case ExcelColumns.Column.DestinationDataType:
                        return DestinationDataType;

                    case ExcelColumns.Column.DestinationMaxAge:
                        return DestinationMaxAge;

                    case ExcelColumns.Column.Expression:
                        return Expression;
                    case ExcelColumns.Column.InputAliases:
                        return InputAliases;

                    case ExcelColumns.Column.InputItem:
                        return InputItem;

                    case ExcelColumns.Column.CalculationName:
                        return CalculationName;

                    case ExcelColumns.Column.Query:
                        return Query;

                    case ExcelColumns.Column.UpdateRate:
                        return UpdateRate;

                    case ExcelColumns.Column.Value:
                        return Value;

                    case ExcelColumns.Column.Quality:
                        return Quality;

                    case ExcelColumns.Column.Timestamp:
                        return TimeStamp;

                    case ExcelColumns.Column.EnableOnAdd:
                        return EnableOnAdd;

                    // Callers must be ready for null, both from this default and from any mapped
                    // property whose column was absent in the file.
                    default:
                        return null;
                }
            }
            /// <summary>
            /// Removes every leading and trailing occurrence of trimChar from the listed fields,
            /// and the ?. leaves null fields null. For example, Trim('"') turns "\"Tag1\"" into
            /// "Tag1" but leaves an inner quote in place. InputAliases, InputItem, EnableOnAdd,
            /// SubscriptionState and ServerState are not in the list and keep their text as read.
            /// </summary>
            public void Trim(char trimChar)
            {
                this.SourceAppID = SourceAppID?.Trim(trimChar);
                this.SourceServerIdentifier = SourceServerIdentifier?.Trim(trimChar);
                this.DestinationServerIdentifier = DestinationServerIdentifier?.Trim(trimChar);
                this.SourceComputer = SourceComputer?.Trim(trimChar);
                this.SourceDataType = SourceDataType?.Trim(trimChar);
                this.SourceItemAlias = SourceItemAlias?.Trim(trimChar);
                this.SourceItemID = SourceItemID?.Trim(trimChar);
                this.SourceItemLocation = SourceItemLocation?.Trim(trimChar);
                this.SourceItemName = SourceItemName?.Trim(trimChar);
                this.SourceItemType = SourceItemType?.Trim(trimChar);
                this.SourceProgID = SourceProgID?.Trim(trimChar);
                this.SourceServer = SourceServer?.Trim(trimChar);
                this.SourceMaxAge = SourceMaxAge?.Trim(trimChar);
                

                this.DestinationMaxAge = DestinationMaxAge?.Trim(trimChar);
                this.TableName = TableName?.Trim(trimChar);
                this.TimeStamp = TimeStamp?.Trim(trimChar);
                this.Value = Value?.Trim(trimChar);
                this.Quality = Quality?.Trim(trimChar);
                this.Query = Query?.Trim(trimChar);
                this.UpdateRate = UpdateRate?.Trim(trimChar);


                this.CalculationName = CalculationName?.Trim(trimChar);
                this.DestinationAppID = DestinationAppID?.Trim(trimChar);
                this.DestinationComputer = DestinationComputer?.Trim(trimChar);
                this.DestinationDataType = DestinationDataType?.Trim(trimChar);
                this.DestinationItemAlias = DestinationItemAlias?.Trim(trimChar);
                this.DestinationItemID = DestinationItemID?.Trim(trimChar);
                this.DestinationItemLocation = DestinationItemLocation?.Trim(trimChar);
                this.DestinationItemName = DestinationItemName?.Trim(trimChar);
                this.DestinationItemType = DestinationItemType?.Trim(trimChar);
                this.DestinationProgID = DestinationProgID?.Trim(trimChar);
                this.DestinationServer = DestinationServer?.Trim(trimChar);
                this.Expression = Expression?.Trim(trimChar);
            }

            /// <summary>
            /// Builds a new CsvFile by copying each shared column; the strings themselves are
            /// shared, not re-created. SourceItemType lands in SourceServerType because the two
            /// types name that column differently.
            /// </summary>
            public CsvFile toCsvFile()
            {
                CsvFile returnValue = new CsvFile();
                returnValue.SourceAppID = SourceAppID;
                returnValue.SourceComputer = SourceComputer;
                returnValue.SourceDataType = SourceDataType;
                returnValue.SourceItemAlias = SourceItemAlias;
                returnValue.SourceItemID = SourceItemID;
                returnValue.SourceItemLocation = SourceItemLocation;
                returnValue.SourceItemName = SourceItemName;
                // Here the bridge's item type property, which holds the server type, moves into
                // CsvFile's SourceServerType. DestinationItemType keeps the same name on both
                // sides.
                returnValue.SourceServerType = SourceItemType;
                returnValue.SourceProgID = SourceProgID;
                returnValue.SourceServer = SourceServer;
                returnValue.SourceMaxAge = SourceMaxAge;
                returnValue.TableName = TableName;
                returnValue.TimeStamp = TimeStamp;
                returnValue.Value = Value;
                returnValue.Quality = Quality;
                returnValue.Query = Query;
               
                returnValue.UpdateRate = UpdateRate;
                returnValue.CalculationName = CalculationName;
                returnValue.DestinationAppID = DestinationAppID;
                returnValue.DestinationComputer = DestinationComputer;
                returnValue.DestinationDataType = DestinationDataType;
                returnValue.DestinationItemAlias = DestinationItemAlias;
                returnValue.DestinationItemID = DestinationItemID;
                returnValue.DestinationItemLocation = DestinationItemLocation;
                returnValue.DestinationItemName = DestinationItemName;
                returnValue.DestinationItemType = DestinationItemType;
                returnValue.DestinationProgID = DestinationProgID;
                returnValue.DestinationServer = DestinationServer;
                returnValue.DestinationMaxAge = DestinationMaxAge;
                returnValue.Expression = Expression;
                // Neither server identifier, nor InputAliases, InputItem or EnableOnAdd, is
                // copied. Port and the Modbus fields stay null, and CalculationItem stays false on
                // the result whatever CalculationName holds.
                returnValue.CalculationName = CalculationName;
                return returnValue;
             }


            /// <summary>
            /// Converts a list in order, one CsvFile per bridge row, and returns a new list. An
            /// empty input gives an empty list, while a null list or a null element throws
            /// NullReferenceException when it is enumerated or converted.
            /// </summary>
            public static List<CsvFile> toCsvFiles(List<CsvBridgeFile> csvBridgeFiles)
            {
                List<CsvFile> returnValue = new List<CsvFile>();
                foreach (CsvBridgeFile cbf in csvBridgeFiles)
                    returnValue.Add(cbf.toCsvFile());
                return returnValue;
            }
        }

        /// <summary>
        /// Tag list row with the same source and destination columns as CsvBridgeFile, plus Port
        /// and two Modbus columns. It also accepts a narrower set of header spellings for a few
        /// columns.
        /// </summary>
        public class CsvFile
        {
            /// <summary>
            /// SourceComputer, SourceProgID, SourceServerIdentifier and SourceItemID are declared
            /// here with their headers. "Source ProgID" appears twice in the Name list, which
            /// matches the same header as listing it once.
            /// </summary>
            [Optional]
            [Name("Source Computer")]
            public string SourceComputer { get; set; }
            [Optional]
            [Name("Source ProgID", "Source ProgID", "Source Prog ID")]
            public string SourceProgID { get; set; }
            [Optional]
            [Name("Source Server Identifier", "Source ServerIdentifier", "Source Server ID")]
            public string SourceServerIdentifier { get; set; }
            [Optional]
            [Name("Source Item ID")]
            public string SourceItemID { get; set; }
            [Optional]
            [Name("Source AppID", "Source App ID")]
            public string SourceAppID { get; set; }
            [Optional]
            [Name("Source Server Name", "Source Server")]
            public string SourceServer { get; set; }
            [Optional]
            [Name("Source Item Name")]
            public string SourceItemName { get; set; }
            [Optional]
            [Name("Source Item Alias")]
            public string SourceItemAlias { get; set; }
            [Optional]
            [Name("Source Item Location")]
            public string SourceItemLocation { get; set; }
            /// <summary>
            /// CsvFile names this property SourceServerType where CsvBridgeFile uses
            /// SourceItemType. The conversion methods map one to the other.
            /// </summary>
            [Optional]
            [Name("Source Server Type", "Source Item Type")]
            public string SourceServerType { get; set; }
            [Optional]
            [Name("Source DataType")]
            public string SourceDataType { get; set; }
            [Optional]
            [Name("Source Max Age", "Source MaxAge")]
            public string SourceMaxAge { get; set; }
            [Optional]
            public string Expression { get; set; }
            [Optional]

            [Name("Update Rate")]
            public string UpdateRate { get; set; }
            [Optional]
            [Name("Destination Computer")]
            public string DestinationComputer { get; set; }
            [Optional]
            [Name("Destination Prog ID", "Destination ProgID")]
            public string DestinationProgID { get; set; }
            [Optional]
            [Name("Destination Item ID")]
            public string DestinationItemID { get; set; }
            [Optional]
            [Name("Destination Server Identifier", "Destination ServerIdentifier", "Destination Server ID")]
            public string DestinationServerIdentifier { get; set; }
            [Optional]
            [Name("Destination Server Name", "Destination Server")]
            public string DestinationServer { get; set; }
            [Optional]
            [Name("Destination AppID", "Destination App ID")]
            public string DestinationAppID { get; set; }
            [Optional]
            [Name("Destination Item Name", "Destination Item")]
            public string DestinationItemName { get; set; }
            [Optional]
            [Name("Destination Item Alias")]
            public string DestinationItemAlias { get; set; }
            [Optional]
            [Name("Destination Item Location")]
            public string DestinationItemLocation { get; set; }
            /// <summary>
            /// Only "Destination Data Type" and, two properties below, "Destination Item Type" are
            /// accepted. CsvBridgeFile also accepts the DataType and Server Type spellings.
            /// </summary>
            [Optional]
            [Name("Destination Data Type")]
            public string DestinationDataType { get; set; }
            [Optional]
            [Name("Destination Item Type")]
            public string DestinationItemType { get; set; }
            [Optional]
            [Name("Destination Max Age", "Destination MaxAge")]
            public string DestinationMaxAge { get; set; }
            [Optional]
            [Name("Calculation Name")]
            public string CalculationName { get; set; }
            [Optional]
            [Name("Input Aliases")]
            public string InputAliases { get; set; }
            [Optional]
            public string Value { get; set; }
            [Optional]
            [Name("Quality")]
            public string Quality { get; set; }
            /// <summary>
            /// "Timestamp" as a single word with a small s is not in this list, though
            /// CsvBridgeFile accepts it.
            /// </summary>
            [Optional]
            [Name("Time Stamp","TimeStamp")]
            public string TimeStamp { get; set; }
            [Optional]
            public string InputItem { get; set; }
            [Optional]
            public string Query { get; set; }
            [Optional]
            public string TableName { get; set; }
            [Optional]
            public string EnableOnAdd { get; set; }
           
            /// <summary>
            /// A plain settable flag, unlike the computed one in CsvBridgeFile. Ignore keeps it out
            /// of CSV reading and writing, so it stays false unless code sets it.
            /// </summary>
            [Ignore]
            public bool CalculationItem { get; set; }

            /// <summary>
            /// Port and the two Modbus columns exist only on this type and are dropped by
            /// toCsvBridgeFile.
            /// </summary>
            [Optional]
            public string Port { get; set; }
            /// <summary>
            /// Reads either the long header or the short alternative given here, into the same
            /// string property.
            /// </summary>
            [Optional]
            [Name("Modbus Address", "MSA")]
            public string ModbusAddress { get; set; }
            [Optional]
            [Name("Modbus Backend Interface", "MBD")]
            public string ModbusBackendInterface { get; set; }

            /// <summary>
            /// Same column lookup as CsvBridgeFile.GetValueFromRecord, but unmapped columns give an
            /// empty string rather than null. Expression, InputAliases, InputItem, CalculationName
            /// and Query have no case here, so they also give "" even when set.
            /// </summary>
            public string GetValueFromRecord(ExcelColumns.Column Sw)
            {
                switch (Sw)
                {
                    case ExcelColumns.Column.SourceComputer:
                        return SourceComputer;
                    case ExcelColumns.Column.SourceServerAlias:
                        return SourceServer;

                    case ExcelColumns.Column.SourceProgID:
                        return SourceProgID;

                    case ExcelColumns.Column.SourceAppID:
                        return SourceAppID;

                    case ExcelColumns.Column.SourceItemName:
                        return SourceItemName;

                    case ExcelColumns.Column.SourceItemAlias:
                        return SourceItemAlias;

                    case ExcelColumns.Column.SourceItemID:
                        return SourceItemID;

                    case ExcelColumns.Column.SourceItemLocation:
                        return SourceItemLocation;

                    case ExcelColumns.Column.SourceServerType:
                        return SourceServerType;

                    case ExcelColumns.Column.SourceDataType:
                        return SourceDataType;

                    // Unlike the bridge lookup, this one maps both server identifier columns.
                    case ExcelColumns.Column.SourceServerIdentifier:
                        return SourceServerIdentifier;

                    case ExcelColumns.Column.SourceMaxAge:
                        return SourceMaxAge;



                    case ExcelColumns.Column.DestinationComputer:
                        return DestinationComputer;
                    	 case ExcelColumns.Column.DestinationServerAlias:
                        return DestinationServer;

                    case ExcelColumns.Column.DestinationProgID:
                        return DestinationProgID;

                    case ExcelColumns.Column.DestinationAppID:
                        return DestinationAppID;

                    case ExcelColumns.Column.DestinationItemName:
                        return DestinationItemName;

                    case ExcelColumns.Column.DestinationItemAlias:
                        return DestinationItemAlias;

                    case ExcelColumns.Column.DestinationItemID:
                        return DestinationItemID;

                    case ExcelColumns.Column.DestinationItemLocation:
                        return DestinationItemLocation;

                    case ExcelColumns.Column.DestinationServerType:
                        return DestinationItemType;

                    case ExcelColumns.Column.DestinationDataType:
                        return DestinationDataType;

                    case ExcelColumns.Column.DestinationServerIdentifier:
                        return DestinationServerIdentifier;

                    case ExcelColumns.Column.DestinationMaxAge:
                        return DestinationMaxAge;
                    //Values
                    case ExcelColumns.Column.UpdateRate:
                        return UpdateRate;

                    case ExcelColumns.Column.Value:
                        return Value;

                    case ExcelColumns.Column.Quality:
                        return Quality;

                    case ExcelColumns.Column.Timestamp:
                        return TimeStamp;
                    case ExcelColumns.Column.EnableOnAdd:
                        return EnableOnAdd;

                    // The Modbus backend case uses the enum member spelled
                    // ModbusBackendInterfacee, and it returns the ModbusBackendInterface property.
                    case ExcelColumns.Column.Port:
                        return Port;

                    case ExcelColumns.Column.ModbusBackendInterfacee:
                        return ModbusBackendInterface;

                    case ExcelColumns.Column.ModbusAddress:
                        return ModbusAddress;



                    // Returning "" means a caller cannot tell a missing mapping from an empty
                    // cell.
                    default:
                        return "";
                }
            }

            /// <summary>
            /// Reverse of CsvBridgeFile.toCsvFile: SourceServerType goes back into SourceItemType.
            /// A round trip from CsvFile to bridge and back loses the server identifiers,
            /// InputAliases, InputItem, EnableOnAdd, Port and the Modbus columns.
            /// </summary>
            public CsvBridgeFile toCsvBridgeFile()
            {
                CsvBridgeFile returnValue = new CsvBridgeFile();
                returnValue.SourceAppID = SourceAppID;
                returnValue.SourceComputer = SourceComputer;
                returnValue.SourceDataType = SourceDataType;
                returnValue.SourceItemAlias = SourceItemAlias;
                returnValue.SourceItemID = SourceItemID;
                returnValue.SourceItemLocation = SourceItemLocation;
                returnValue.SourceItemName = SourceItemName;
                // The bridge keeps the server type in its item type property; the bridge lookup
                // reads it back from there for SourceServerType.
                returnValue.SourceItemType = SourceServerType;
                returnValue.SourceProgID = SourceProgID;
                returnValue.SourceServer = SourceServer;
                returnValue.SourceMaxAge = SourceMaxAge;
                returnValue.DestinationMaxAge = DestinationMaxAge;
                returnValue.TableName = TableName;
                returnValue.TimeStamp = TimeStamp;
                returnValue.Value = Value;
                returnValue.Quality = Quality;
                returnValue.Query = Query;
                returnValue.UpdateRate = UpdateRate;
                returnValue.CalculationName = CalculationName;
                returnValue.DestinationAppID = DestinationAppID;
                returnValue.DestinationComputer = DestinationComputer;
                returnValue.DestinationDataType = DestinationDataType;
                returnValue.DestinationItemAlias = DestinationItemAlias;
                returnValue.DestinationItemID = DestinationItemID;
                returnValue.DestinationItemLocation = DestinationItemLocation;
                returnValue.DestinationItemName = DestinationItemName;
                returnValue.DestinationItemType = DestinationItemType;
                returnValue.DestinationProgID = DestinationProgID;
                returnValue.DestinationServer = DestinationServer;
                returnValue.Expression = Expression;
                returnValue.CalculationName = CalculationName;
                return returnValue;
            }

            /// <summary>
            /// Strips every leading and trailing trimChar from the listed fields and leaves nulls
            /// as null. InputAliases, InputItem, EnableOnAdd, Port and the Modbus fields are left
            /// as read.
            /// </summary>
            public void Trim(char trimChar)
            {
                this.SourceAppID = SourceAppID?.Trim(trimChar);
                this.SourceServerIdentifier = SourceServerIdentifier?.Trim(trimChar);
                this.DestinationServerIdentifier = DestinationServerIdentifier?.Trim(trimChar);
                this.SourceComputer = SourceComputer?.Trim(trimChar);
                this.SourceDataType = SourceDataType?.Trim(trimChar);
                this.SourceItemAlias = SourceItemAlias?.Trim(trimChar);
                this.SourceItemID = SourceItemID?.Trim(trimChar);
                this.SourceItemLocation = SourceItemLocation?.Trim(trimChar);
                this.SourceItemName = SourceItemName?.Trim(trimChar);
                this.SourceServerType = SourceServerType?.Trim(trimChar);
                this.SourceProgID = SourceProgID?.Trim(trimChar);
                this.SourceServer = SourceServer?.Trim(trimChar);
                this.SourceMaxAge = SourceMaxAge?.Trim(trimChar);
                this.DestinationMaxAge = DestinationMaxAge?.Trim(trimChar);
                this.TableName = TableName?.Trim(trimChar);
                this.TimeStamp = TimeStamp?.Trim(trimChar);
                this.Value = Value?.Trim(trimChar);
                this.Quality = Quality?.Trim(trimChar);
                this.Query = Query?.Trim(trimChar);
                this.UpdateRate = UpdateRate?.Trim(trimChar);
                this.CalculationName = CalculationName?.Trim(trimChar);
                this.DestinationAppID = DestinationAppID?.Trim(trimChar);
                this.DestinationComputer = DestinationComputer?.Trim(trimChar);
                this.DestinationDataType = DestinationDataType?.Trim(trimChar);
                this.DestinationItemAlias = DestinationItemAlias?.Trim(trimChar);
                this.DestinationItemID = DestinationItemID?.Trim(trimChar);
                this.DestinationItemLocation = DestinationItemLocation?.Trim(trimChar);
                this.DestinationItemName = DestinationItemName?.Trim(trimChar);
                this.DestinationItemType = DestinationItemType?.Trim(trimChar);
                this.DestinationProgID = DestinationProgID?.Trim(trimChar);
                this.DestinationServer = DestinationServer?.Trim(trimChar);
                this.Expression = Expression?.Trim(trimChar);
            }

            /// <summary>
            /// Converts each CsvFile in order into a new list of bridge rows. An empty list gives
            /// an empty result, and a null list or element throws NullReferenceException.
            /// </summary>
            public static List<CsvBridgeFile> toCsvBridgeFiles(List<CsvFile> csvFiles)
            {
                List<CsvBridgeFile> returnValue = new List<CsvBridgeFile>();
                foreach (CsvFile cf in csvFiles)
                    returnValue.Add(cf.toCsvBridgeFile());
                return returnValue;
            }

        }
        /// <summary>
        /// Serial line settings read from CSV. All four values stay as text, so any check or
        /// conversion to numbers or enums happens wherever they are used.
        /// </summary>
        public class SerialPortFile
        {
            /// <summary>
            /// Like the other record types, every column is optional. A missing column leaves the
            /// property null, and Parity has no Name attribute, so it matches a header spelled
            /// "Parity".
            /// </summary>
            [Optional]
            [Name("Com Port")]
            public string ComPort { get; set; }
            [Optional]
            [Name("Baud Rate")]
            public string BaudRate { get; set; }
            [Optional]
            public string Parity { get; set; }
            [Optional]
            [Name("Stopbits")]
            public string Stopbits { get; set; }

        }
    }
}
